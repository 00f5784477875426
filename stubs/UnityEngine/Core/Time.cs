// Stand-in for UnityEngine.Time (frame clock advanced by EngineRuntime.RunFrame).
namespace UnityEngine
{
    public static class Time
    {
        internal static double now, unscaledNow, fixedNow, levelLoadAt;
        internal static float frameDelta, unscaledFrameDelta;
        internal static bool inFixedStep;

        internal static void Reset()
        {
            now = unscaledNow = fixedNow = levelLoadAt = 0;
            frameDelta = unscaledFrameDelta = 0f;
            inFixedStep = false;
            frameCount = 0;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }

        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float unscaledDeltaTime => inFixedStep ? fixedUnscaledDeltaTime : unscaledFrameDelta;
        public static float time => (float)timeAsDouble;
        public static double timeAsDouble => inFixedStep ? fixedNow : now;
        public static float unscaledTime => (float)unscaledNow;
        public static double unscaledTimeAsDouble => unscaledNow;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => timeScale > 0f ? fixedDeltaTime / timeScale : 0f;
        public static float fixedTime => (float)fixedNow;
        public static double fixedTimeAsDouble => fixedNow;
        public static float timeScale { get; set; } = 1f;
        public static float timeSinceLevelLoad => (float)(timeAsDouble - levelLoadAt);
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Here realtimeSinceStartup is the frame clock's unscaled time, so it stays fixed within a
        /// frame. In Unity it reads real elapsed time and keeps advancing during a frame.
        /// </summary>
        public static float realtimeSinceStartup => (float)unscaledNow;
        public static double realtimeSinceStartupAsDouble => unscaledNow;
    }
}
