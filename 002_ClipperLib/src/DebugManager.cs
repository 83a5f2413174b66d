/*
 * Static wrappers that pass any message object unchanged to Unity's Debug.Log, Debug.LogWarning
 * and Debug.LogError, so game logging can be changed in one place.
 */
using UnityEngine;

/// <summary>
/// Game-wide logging over Debug.
/// </summary>
public static class DebugManager
{
    public static void Log(object message)
    {
        Debug.Log(message);
    }

    public static void LogWarning(object message)
    {
        Debug.LogWarning(message);
    }

    public static void LogError(object message)
    {
        Debug.LogError(message);
    }
}
