// Stand-in for UnityEngine.Time (Unity engine runtime): the frame clock that UnityStandIn.Player advances.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        internal static float s_Time, s_DeltaTime, s_UnscaledTime, s_UnscaledDeltaTime, s_FixedTime;
        internal static float s_FixedDeltaTime = 0.02f;
        internal static float s_MaximumDeltaTime = 1f / 3f;
        internal static int s_FrameCount;
        internal static bool s_InFixedStep;
        static double s_RealBase;
        static readonly Stopwatch s_Real = Stopwatch.StartNew();
        static double s_RealAtFrameStart;
        static double s_LastReal;

        public static float time { get { return s_InFixedStep ? s_FixedTime : s_Time; } }
        public static float deltaTime { get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; } }
        public static float fixedTime { get { return s_FixedTime; } }
        public static int frameCount { get { return s_FrameCount; } }

        // Real time: the frame clock (real, or the deltas given to Player.RunFrame) plus the time spent in this frame.
        public static float realtimeSinceStartup
        {
            get
            {
                double t = s_RealBase + (s_Real.Elapsed.TotalSeconds - s_RealAtFrameStart);
                if (t < s_LastReal) t = s_LastReal;
                s_LastReal = t;
                return (float)t;
            }
        }

        internal static void BeginFrame(float dt)
        {
            if (dt < 0f) dt = 0f;
            s_FrameCount++;
            s_RealBase = System.Math.Max(s_RealBase + dt, s_LastReal);
            s_RealAtFrameStart = s_Real.Elapsed.TotalSeconds;
            float step = dt > s_MaximumDeltaTime ? s_MaximumDeltaTime : dt;
            s_UnscaledDeltaTime = dt;
            s_UnscaledTime += dt;
            // This has no time scale, so deltaTime is always the frame delta capped at
            // maximumDeltaTime. That is what Unity gives at timeScale 1.
            s_DeltaTime = step;
            s_Time += s_DeltaTime;
        }

        internal static void Reset()
        {
            s_Time = s_DeltaTime = s_UnscaledTime = s_UnscaledDeltaTime = s_FixedTime = 0f;
            s_FixedDeltaTime = 0.02f;
            s_FrameCount = 0;
            s_InFixedStep = false;
            s_RealBase = 0;
            s_LastReal = 0;
            s_RealAtFrameStart = s_Real.Elapsed.TotalSeconds;
        }
    }
}
