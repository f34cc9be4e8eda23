// Drives the engine stand-in's frames for the tests.
using System;
using System.IO;
using UnityEngine;

namespace Tests.Support
{
	public static class Frames
	{
		/// <summary>A clean engine with its own save folder.</summary>
		public static string Fresh()
		{
			EngineHost.Reset();
			string save = Path.Combine(Path.GetTempPath(), "obnerix-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(save);
			EngineHost.PersistentDataPath = save;
			EngineHost.TemporaryCachePath = Path.Combine(save, "cache");
			Directory.CreateDirectory(EngineHost.TemporaryCachePath);
			EngineHost.FixedFrameDelta = 1f / 30f;
			return save;
		}

		/// <summary>Runs frames until the condition holds; false if it never did within the time.</summary>
		public static bool RunUntil(Func<bool> condition, double seconds = 60)
		{
			DateTime until = DateTime.UtcNow.AddSeconds(seconds);
			while (DateTime.UtcNow < until)
			{
				EngineHost.RunFrame();
				if (condition()) return true;
			}
			return false;
		}
	}
}
