// Stand-in for the Unity engine: Time, advanced by Engine.Step.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time, s_UnscaledTime, s_Realtime;
        static float s_DeltaTime, s_UnscaledDeltaTime, s_SmoothDeltaTime, s_TimeScale = 1f;
        static int s_FrameCount;

        public static float time => (float)s_Time;
        public static float deltaTime => s_DeltaTime;
        public static float unscaledTime => (float)s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static float realtimeSinceStartup => (float)s_Realtime;
        public static float smoothDeltaTime => s_SmoothDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount => s_FrameCount;
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = value < 0f ? 0f : value; }

        internal static void Advance(float dt)
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = dt;
            // No cap here, unlike Unity, which limits deltaTime to maximumDeltaTime.
            s_DeltaTime = dt * s_TimeScale;
            s_SmoothDeltaTime = s_SmoothDeltaTime == 0f ? s_DeltaTime : s_SmoothDeltaTime * 0.8f + s_DeltaTime * 0.2f;
            s_Time += s_DeltaTime;
            s_UnscaledTime += dt;
            // This advances only by each step's dt, unlike Unity, where realtimeSinceStartup
            // follows the wall clock.
            s_Realtime += dt;
        }

        internal static void ResetTime()
        {
            s_Time = s_UnscaledTime = s_Realtime = 0;
            s_DeltaTime = s_UnscaledDeltaTime = s_SmoothDeltaTime = 0f;
            s_TimeScale = 1f;
            s_FrameCount = 0;
            fixedDeltaTime = 0.02f;
        }
    }
}
