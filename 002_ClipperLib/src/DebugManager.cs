using UnityEngine;

/// <summary>
/// Game-wide logging over Debug; safe to call from worker threads, as the lock keeps lines whole.
/// </summary>
public static class DebugManager
{
    private static readonly object _lock = new object();

    public static void Log(object message)
    {
        lock (_lock)
        {
            Debug.Log(message);
        }
    }

    public static void LogWarning(object message)
    {
        lock (_lock)
        {
            Debug.LogWarning(message);
        }
    }

    public static void LogError(object message)
    {
        lock (_lock)
        {
            Debug.LogError(message);
        }
    }
}
