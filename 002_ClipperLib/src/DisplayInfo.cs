/*
 * Screen metric helpers: the diagonal size in inches, a phone/tablet split at 6 inches, a cached
 * density read once from an Android Java class, and an aspect check.
 */
using UnityEngine;


public static class DisplayInfo
{
    /// <summary>
    /// Возвращает размер экрана в дюймах
    /// </summary>
    public static float GetScreenSize()
    {
        // A zero dpi falls back to 96. Example: 1080x1920 at 440 dpi gives a diagonal of about
        // 2203 px, about 5.0 inches, so the device counts as a phone.
        var dpi = Screen.dpi;
        if (Mathf.Abs(dpi) < 0.001f)
        {
            dpi = 96;
        }
        return Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / dpi;
    }

    public static bool IsTablet
    {
        get { return GetScreenSize() >= 6f; }
    }

    private static float s_density = -1;

    public static float Density
    {
        get
        {
            if (s_density < 0)
            {
                AndroidJavaClass metricsClass = new AndroidJavaClass("com.screen_tools.ScreenTools");
                s_density = metricsClass.CallStatic<float>("getScreenDensity");
            }
            return s_density;
        }
    }

    public static bool IsPhone
    {
        get { return !IsTablet; }
    }

    public static bool Check34Screen()
    {
        // True when width/height is at least 2/3: 1536x2048 (0.75) passes, 1080x1920 (0.5625) does
        // not.
        return ((float)Screen.width / Screen.height) >= 2.0f / 3;
    }
}
