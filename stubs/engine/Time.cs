// Stand-in for Unity's Time (UnityEngine): advances only with EngineLoop.RunFrame, so runs are deterministic.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time, s_unscaledTime, s_realtime;
        internal static float s_deltaTime, s_unscaledDeltaTime;
        internal static int s_frameCount;

        public static float time => (float)s_time;
        public static double timeAsDouble => s_time;
        public static float deltaTime => s_deltaTime;
        public static float unscaledTime => (float)s_unscaledTime;
        public static float unscaledDeltaTime => s_unscaledDeltaTime;
        public static float realtimeSinceStartup => (float)s_realtime;
        public static double realtimeSinceStartupAsDouble => s_realtime;
        public static int frameCount => s_frameCount;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Equals time here; Unity's fixedTime advances in steps of fixedDeltaTime.
        /// </summary>
        public static float fixedTime => (float)s_time;
        /// <summary>
        /// Not smoothed here; Unity smooths deltaTime over recent frames.
        /// </summary>
        public static float smoothDeltaTime => s_deltaTime;
        public static float timeSinceLevelLoad => (float)s_time;

        internal static void Advance(float dt)
        {
            s_frameCount++;
            s_unscaledDeltaTime = dt;
            s_deltaTime = dt * timeScale;
            s_time += s_deltaTime;
            s_unscaledTime += dt;
            s_realtime += dt;
        }

        internal static void ResetAll()
        {
            s_time = s_unscaledTime = s_realtime = 0;
            s_deltaTime = s_unscaledDeltaTime = 0f;
            s_frameCount = 0;
            timeScale = 1f;
        }
    }
}
