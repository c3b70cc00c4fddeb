// Stand-in for Unity's UnityEngine.Time. The stand-in's frames advance a fixed frame time
// (UnityEngine.StandIn.Player.FrameTime), not the wall clock; timeScale scales it, and fixed steps
// of fixedDeltaTime follow the scaled time. Inside FixedUpdate, time and deltaTime are the fixed
// values, as in Unity.
using System;

namespace UnityEngine
{
    public class Time
    {
        internal static double s_Time;
        internal static double s_UnscaledTime;
        internal static double s_FixedTime;
        internal static double s_Realtime;
        static float s_DeltaTime;
        static float s_UnscaledDeltaTime;
        static float s_FixedDeltaTime = 0.02f;
        static float s_TimeScale = 1f;
        static int s_FrameCount;
        static bool s_InFixedStep;
        static int s_FixedStepsThisFrame;

        public static float time { get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); } }
        public static float deltaTime { get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; } }
        public static float unscaledTime { get { return (float)s_UnscaledTime; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
        public static float fixedTime { get { return (float)s_FixedTime; } }
        public static float realtimeSinceStartup { get { return (float)s_Realtime; } }
        public static int frameCount { get { return s_FrameCount; } }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = Math.Max(value, 0.0001f); }
        }

        public static float fixedUnscaledDeltaTime
        {
            get { return s_TimeScale > 0f ? s_FixedDeltaTime / s_TimeScale : s_FixedDeltaTime; }
        }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set
            {
                if (value < 0f || value > 100f)
                {
                    Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100.");
                    return;
                }
                s_TimeScale = value;
            }
        }

        internal static void BeginFrame(float frameTime)
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = frameTime;
            s_DeltaTime = frameTime * s_TimeScale;
            s_Time += s_DeltaTime;
            s_UnscaledTime += frameTime;
            s_Realtime += frameTime;
            s_FixedStepsThisFrame = 0;
        }

        /// <summary>Starts the next fixed step if scaled time has reached it (at most 16 a frame).</summary>
        internal static bool BeginFixedStep()
        {
            if (s_FixedTime + s_FixedDeltaTime > s_Time + 1e-6) return false;
            // After 16 steps in one frame, the rest of the lag is dropped by moving fixed time up
            // to scaled time; Unity limits catch-up through Time.maximumDeltaTime instead of a
            // step count.
            if (++s_FixedStepsThisFrame > 16)
            {
                s_FixedTime = s_Time;
                return false;
            }
            s_FixedTime += s_FixedDeltaTime;
            s_InFixedStep = true;
            return true;
        }

        internal static void EndFixedStep() { s_InFixedStep = false; }

        internal static void Reset()
        {
            s_Time = s_UnscaledTime = s_FixedTime = s_Realtime = 0;
            s_DeltaTime = s_UnscaledDeltaTime = 0f;
            s_FixedDeltaTime = 0.02f;
            s_TimeScale = 1f;
            s_FrameCount = 0;
            s_InFixedStep = false;
        }
    }
}
