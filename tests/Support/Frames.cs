// Drives the engine stand-in's frames for the tests.
using System;
using System.IO;
using System.Reflection;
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

		/// <summary>
		/// Runs frames until the condition holds; false if it never did within the time. With
		/// frameMs, each frame lasts at least that long, as on a device (the host paces them so).
		/// </summary>
		public static bool RunUntil(Func<bool> condition, double seconds = 60, int frameMs = 0)
		{
			DateTime until = DateTime.UtcNow.AddSeconds(seconds);
			while (DateTime.UtcNow < until)
			{
				DateTime frameEnd = DateTime.UtcNow.AddMilliseconds(frameMs);
				EngineHost.RunFrame();
				if (condition()) return true;
				TimeSpan rest = frameEnd - DateTime.UtcNow;
				if (rest > TimeSpan.Zero) System.Threading.Thread.Sleep(rest);
			}
			return false;
		}

		/// <summary>
		/// The game starts in a new process: the managers Instance.Awake gets from Singleton are
		/// made anew rather than kept from an earlier test (their objects are gone), no master data
		/// is held in memory yet (its version is the empty one a new process starts with), and the
		/// statics an earlier game left are as a new process has them: Boot's one-time set-up not
		/// done, the installation's id read anew from its save folder, no battle running, no request under way, no account or saved data read, no puzzle message handlers.
		/// </summary>
		public static void NewProcess()
		{
			typeof(Boot).GetField("isFirstInit", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
			typeof(ServerAccess).GetField("_mutex", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
			typeof(PluginInterface).GetField("deviceId", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			NetworkErrorHandler.isBattle = false;
			Type battleSave = typeof(BattleInfo).GetNestedType("SaveData", BindingFlags.NonPublic);
			battleSave.GetField("data", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new BattleInfo.Data());
			battleSave.GetField("isLoadSub", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
			typeof(SystemData).GetField("account", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			foreach (string name in new string[] { "systemEx", "payment", "session", "version", "option", "tutorial", "state" })
			{
				FieldInfo saved = typeof(SystemData).GetField(name, BindingFlags.Static | BindingFlags.NonPublic);
				saved.SetValue(null, Activator.CreateInstance(saved.FieldType));
			}
			DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().AllRemoveHandler();
			foreach (Type type in typeof(Instance).Assembly.GetTypes())
			{
				FieldInfo version = type.GetField("_version", BindingFlags.Static | BindingFlags.NonPublic);
				if (typeof(DataCache).IsAssignableFrom(type) && null != version && version.FieldType == typeof(string) && !version.IsLiteral)
				{
					version.SetValue(null, string.Empty);
				}
				if (typeof(SingletonInterface).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters
					&& null != type.GetConstructor(Type.EmptyTypes))
				{
					typeof(Singleton<>).MakeGenericType(type).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
				}
			}
		}
	}
}
