// Stand-in for Unity's Debug (UnityEngine): writes to the console; tests can listen through Debug.Logged.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Writes each log call to the console as one prefixed line, then raises Logged; context
    /// arguments are ignored.
    /// </summary>
    public static class Debug
    {
        private static readonly object _lock = new object();

        // Raised with every line written (warnings and errors carry their "Warning: "/"Error: " prefix).
        public static event Action<string> Logged;

        /// <summary>
        /// Fixed false here; Unity gives true in the Editor.
        /// </summary>
        public static bool isDebugBuild => false;

        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Error: ", exception);
        public static void LogException(Exception exception, Object context) => Write("Error: ", exception);

        public static void Assert(bool condition, object message = null)
        {
            if (!condition)
            {
                Write("Error: ", "Assertion failed" + (message != null ? ": " + message : ""));
            }
        }

        private static void Write(string prefix, object message)
        {
            var line = prefix + (message?.ToString() ?? "Null");
            lock (_lock)
            {
                Console.WriteLine(line);
            }
            Logged?.Invoke(line);
        }
    }
}
