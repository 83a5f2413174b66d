using UnityEngine;

/// <summary>
/// The engine's vibration behind one call per pattern; the engine has a single pattern, so light
/// and heavy differ only in name. Nothing vibrates where the device cannot.
/// </summary>
public static class VibroWrapper
{
    public static bool IsVibroAvailable()
    {
        return SystemInfo.supportsVibration;
    }

    public static void PlayVibroLight()
    {
        Vibrate();
    }

    public static void PlayVibroHeavy()
    {
        Vibrate();
    }

    private static void Vibrate()
    {
        if (IsVibroAvailable())
        {
            Handheld.Vibrate();
        }
    }
}
