// Stand-in for UnityEngine.Time (Unity engine, absent here): simulated frame time advanced by Engine.Step.
namespace UnityEngine
{
    public static class Time
    {
        private static float m_Time, m_UnscaledTime, m_LevelLoadTime, m_TimeScale = 1f;

        public static float time { get { return m_Time; } }
        public static float deltaTime { get { return Engine.DeltaTime * m_TimeScale; } }
        /// <summary>
        /// Returns the plain scaled delta, unlike Unity, which smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float unscaledTime { get { return m_UnscaledTime; } }
        public static float unscaledDeltaTime { get { return Engine.DeltaTime; } }
        /// <summary>
        /// Advances only with simulated frames, unlike Unity's wall-clock time since startup.
        /// </summary>
        public static float realtimeSinceStartup { get { return m_UnscaledTime; } }
        public static float timeSinceLevelLoad { get { return m_Time - m_LevelLoadTime; } }
        public static int frameCount { get { return Engine.FrameCount; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get { return m_TimeScale; }
            set { m_TimeScale = value < 0f ? 0f : value; }
        }

        internal static void Advance()
        {
            m_Time += deltaTime;
            m_UnscaledTime += Engine.DeltaTime;
        }

        internal static void LevelLoaded() { m_LevelLoadTime = m_Time; }

        internal static void ResetState()
        {
            m_Time = m_UnscaledTime = m_LevelLoadTime = 0f;
            m_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
