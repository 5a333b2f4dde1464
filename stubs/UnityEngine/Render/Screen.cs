// Stand-in for the Unity engine: Screen (a fixed 1920x1080 window unless a host changes it). Headless; no drawing.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;

        /// <summary>Changes the reported screen size (hosts and tests use this too); Engine.Reset restores 1920x1080.</summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        internal static void ResetToDefault() { width = 1920; height = 1080; fullScreen = true; }
    }
}
