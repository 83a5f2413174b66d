// Stand-in for Unity's Screen, ScreenOrientation, SystemInfo and Handheld (UnityEngine): a portrait phone-sized screen
// whose values the host or a test may set.
namespace UnityEngine
{
    /// <summary>
    /// Stored values only: setting orientation rotates nothing, Vibrate only logs a message, and
    /// deviceModel is a fixed string.
    /// </summary>
    public enum ScreenOrientation
    {
        Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5,
        Landscape = LandscapeLeft
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 420f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;

        // The whole screen.
        public static Rect safeArea => new Rect(0, 0, width, height);
    }

    public static class SystemInfo
    {
        public static string deviceModel => "Linux Stand-in Device";
        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        public static bool supportsVibration { get; set; }
    }

    public static class Handheld
    {
        public static void Vibrate() => Debug.Log("Handheld.Vibrate");
    }
}
