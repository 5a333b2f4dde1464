// Stand-in for the Unity engine: Time. Every frame is exactly Engine.FrameSeconds of unscaled time, so a run
// repeats exactly; realtimeSinceStartup follows that clock too. Headless; no drawing.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time, s_unscaledTime, s_levelLoadTime;
        static float s_deltaTime = Engine.FrameSeconds, s_unscaledDeltaTime = Engine.FrameSeconds;
        static float s_timeScale = 1f, s_fixedDeltaTime = 0.02f;
        static int s_frameCount;

        /// <summary>Scaled seconds since the start (at the start of this frame).</summary>
        public static float time => (float)s_time;
        public static float deltaTime => s_deltaTime;
        public static float unscaledTime => (float)s_unscaledTime;
        public static float unscaledDeltaTime => s_unscaledDeltaTime;
        public static float realtimeSinceStartup => (float)s_unscaledTime;
        public static float timeSinceLevelLoad => (float)(s_time - s_levelLoadTime);
        public static int frameCount => s_frameCount;

        /// <summary>Scales deltaTime from the next frame on; 0 freezes scaled time. Negative values are ignored.</summary>
        public static float timeScale
        {
            get => s_timeScale;
            set { if (value >= 0f) s_timeScale = value; else Debug.LogError("Time.timeScale cannot be negative."); }
        }

        public static float fixedDeltaTime { get => s_fixedDeltaTime; set => s_fixedDeltaTime = value > 0f ? value : s_fixedDeltaTime; }

        internal static void Advance()
        {
            s_frameCount++;
            s_unscaledDeltaTime = Engine.FrameSeconds;
            s_deltaTime = Engine.FrameSeconds * s_timeScale;
            s_time += s_deltaTime;
            s_unscaledTime += Engine.FrameSeconds;
        }

        internal static void LevelLoaded() => s_levelLoadTime = s_time;

        internal static void Reset()
        {
            s_time = s_unscaledTime = s_levelLoadTime = 0.0;
            s_deltaTime = s_unscaledDeltaTime = Engine.FrameSeconds;
            s_timeScale = 1f;
            s_fixedDeltaTime = 0.02f;
            s_frameCount = 0;
        }
    }
}
