// Stand-in for the engine's UnityEngine.Screen (engine stand-in): a screen size the host sets, orientation and sleep settings.
using System;

namespace UnityEngine
{
	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5,
		Landscape = 3,
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	public sealed class Screen
	{
		internal static int s_Width = 640;
		internal static int s_Height = 1136;

		internal static void Reset()
		{
			s_Width = 640;
			s_Height = 1136;
			orientation = ScreenOrientation.Portrait;
			sleepTimeout = SleepTimeout.SystemSetting;
		}

		public static int width
		{
			get { return s_Width; }
		}

		public static int height
		{
			get { return s_Height; }
		}

		public static float dpi { get; set; } = 326f;

		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		public static bool autorotateToPortrait { get; set; } = true;
		public static bool autorotateToPortraitUpsideDown { get; set; } = true;
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;

		public static bool fullScreen { get; set; } = true;

		public static bool showCursor { get; set; } = true;

		public static Resolution currentResolution
		{
			get { return new Resolution { width = s_Width, height = s_Height, refreshRate = 60 }; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			// The new size takes effect at once here; Unity applies a resolution change at the end
			// of the current frame.
			s_Width = width;
			s_Height = height;
			fullScreen = fullscreen;
		}
	}
}
