// Stand-in for UnityEngine.Time (Unity 4 engine): game clock advanced by the player loop, a fixed step per frame.
namespace UnityEngine
{
    public sealed class Time
    {
        internal static float s_Time, s_DeltaTime, s_FixedTime, s_Realtime;
        internal static int s_FrameCount;
        internal static bool s_InFixed;

        public static float time => s_InFixed ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixed ? fixedDeltaTime : s_DeltaTime;
        public static float fixedTime => s_FixedTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// No setter here; in Unity maximumDeltaTime can be set.
        /// </summary>
        public static float maximumDeltaTime { get; } = 0.3333333f;
        public static float realtimeSinceStartup => s_Realtime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount => s_FrameCount;
        public static int renderedFrameCount => s_FrameCount;
        public static int captureFramerate { get; set; }

        internal static void BeginFrame(float frameTime)
        {
            s_FrameCount++;
            s_Realtime += frameTime;
            s_DeltaTime = Mathf.Min(frameTime, maximumDeltaTime) * timeScale;
            s_Time += s_DeltaTime;
        }

        internal static void ResetClock()
        {
            s_Time = s_DeltaTime = s_FixedTime = s_Realtime = 0f;
            s_FrameCount = 0;
            s_InFixed = false;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
