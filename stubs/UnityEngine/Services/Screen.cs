// Stand-in for UnityEngine.Screen and UnityEngine.SleepTimeout (Unity engine, absent here).
namespace UnityEngine
{
    public static class Screen
    {
        private static int screenWidth = 1024;
        private static int screenHeight = 768;
        private static float screenDpi = 132f;

        public static int width { get { return screenWidth; } }
        public static int height { get { return screenHeight; } }
        public static float dpi { get { return screenDpi; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            screenWidth = width;
            screenHeight = height;
        }

        // Stand-in only: the host/tests choose what dpi answers (0 = unknown, as Unity on some devices).
        public static void SetDpi(float value) { screenDpi = value; }

        internal static void ResetState()
        {
            screenWidth = 1024;
            screenHeight = 768;
            screenDpi = 132f;
            sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}
