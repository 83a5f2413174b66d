// Stand-in for Unity's Application, RuntimePlatform, NetworkReachability and SystemLanguage (UnityEngine):
// a Linux player whose folders live beside the program (persistent data path from GAME_PERSISTENT_PATH).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, tvOS = 31
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
        Hungarian = Hugarian
    }

    public static class Application
    {
        private static string _persistentDataPath;

        // Env var GAME_PERSISTENT_PATH, else <BaseDirectory>/persistent; tests may set it (null restores the default).
        public static string persistentDataPath
        {
            get
            {
                var path = _persistentDataPath
                    ?? Environment.GetEnvironmentVariable("GAME_PERSISTENT_PATH")
                    ?? Path.Combine(AppContext.BaseDirectory, "persistent");
                if (path.Length == 0)
                {
                    path = Path.Combine(AppContext.BaseDirectory, "persistent");
                }
                Directory.CreateDirectory(path);
                return path;
            }
            set { _persistentDataPath = value; }
        }

        public static string streamingAssetsPath
        {
            get
            {
                var path = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Unity's internetReachability and systemLanguage are read-only and come from the device,
        /// while here they are plain settable values that start at LAN and English.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isPlaying => true;
        public static string identifier => "com.standin.colorbynumber";
        public static string version => "1.0.0";
        public static string productName => "Color by Number";
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit() => Player.Quit();

        /// <summary>
        /// Only logs the URL, while Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL " + url);
    }
}
