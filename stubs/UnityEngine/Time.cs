// Stand-in for the engine's UnityEngine.Time (engine stand-in): frame times from the real clock, scaled by timeScale.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public sealed class Time
	{
		static Stopwatch s_Clock = Stopwatch.StartNew();
		static double s_LastFrameReal;
		static float s_Time;
		static float s_DeltaTime;
		static float s_UnscaledTime;
		static float s_UnscaledDeltaTime;
		static float s_FixedTime;
		static float s_LevelLoadTime;
		static int s_FrameCount;
		internal static bool s_InFixedStep;

		public static float time
		{
			get { return s_InFixedStep ? s_FixedTime : s_Time; }
		}

		public static float deltaTime
		{
			get { return s_InFixedStep ? fixedDeltaTime : s_DeltaTime; }
		}

		public static float unscaledTime
		{
			get { return s_UnscaledTime; }
		}

		public static float unscaledDeltaTime
		{
			get { return s_UnscaledDeltaTime; }
		}

		public static float smoothDeltaTime
		{
			// This stub returns the last frame's scaled delta unchanged, unlike Unity, which gives
			// a smoothed value over recent frames.
			get { return s_DeltaTime; }
		}

		public static float fixedTime
		{
			get { return s_FixedTime; }
		}

		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static float maximumDeltaTime { get; set; } = 1f / 3f;

		public static float timeScale { get; set; } = 1f;

		public static int frameCount
		{
			get { return s_FrameCount; }
		}

		public static int renderedFrameCount
		{
			// This stub counts every frame, the same as frameCount, while Unity counts only frames
			// that were actually rendered.
			get { return s_FrameCount; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)s_Clock.Elapsed.TotalSeconds; }
		}

		public static float timeSinceLevelLoad
		{
			get { return s_Time - s_LevelLoadTime; }
		}

		internal static void BeginFrame(float fixedFrameDelta)
		{
			double now = s_Clock.Elapsed.TotalSeconds;
			float real = fixedFrameDelta > 0f ? fixedFrameDelta : (float)(now - s_LastFrameReal);
			s_LastFrameReal = now;
			if (s_FrameCount == 0 && fixedFrameDelta <= 0f)
				real = Math.Min(real, 0.02f);
			if (real < 0f)
				real = 0f;
			s_UnscaledDeltaTime = real;
			s_UnscaledTime += real;
			float scaled = Math.Min(real, maximumDeltaTime) * timeScale;
			s_DeltaTime = scaled;
			s_Time += scaled;
			s_FrameCount++;
		}

		// moves fixed time one step if it is behind the frame time (at most 50 steps a frame)
		internal static bool NextFixedStep(int stepsSoFar)
		{
			if (fixedDeltaTime <= 0f)
				return false;
			if (stepsSoFar >= 50)
			{
				s_FixedTime = s_Time;
				return false;
			}
			if (s_FixedTime + fixedDeltaTime > s_Time)
				return false;
			s_FixedTime += fixedDeltaTime;
			return true;
		}

		internal static void LevelLoaded()
		{
			s_LevelLoadTime = s_Time;
		}

		internal static void Reset()
		{
			s_Clock = Stopwatch.StartNew();
			s_LastFrameReal = 0;
			s_Time = 0f;
			s_DeltaTime = 0f;
			s_UnscaledTime = 0f;
			s_UnscaledDeltaTime = 0f;
			s_FixedTime = 0f;
			s_LevelLoadTime = 0f;
			s_FrameCount = 0;
			s_InFixedStep = false;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
			maximumDeltaTime = 1f / 3f;
		}
	}
}
