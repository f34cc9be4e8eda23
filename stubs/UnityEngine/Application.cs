// Stand-in for the engine's UnityEngine.Application (engine stand-in): platform, paths the host sets, levels, URL, quit.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		OSXWebPlayer = 3,
		OSXDashboardPlayer = 4,
		WindowsWebPlayer = 5,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		PS3 = 9,
		XBOX360 = 10,
		Android = 11,
		NaCl = 12,
		LinuxPlayer = 13,
		FlashPlayer = 15,
		LinuxEditor = 16,
		WebGLPlayer = 17,
		MetroPlayerX86 = 18,
		MetroPlayerX64 = 19,
		MetroPlayerARM = 20,
		WP8Player = 21,
		BB10Player = 22,
		TizenPlayer = 23,
	}

	public enum SystemLanguage
	{
		Afrikaans = 0,
		Arabic = 1,
		Basque = 2,
		Belarusian = 3,
		Bulgarian = 4,
		Catalan = 5,
		Chinese = 6,
		Czech = 7,
		Danish = 8,
		Dutch = 9,
		English = 10,
		Estonian = 11,
		Faroese = 12,
		Finnish = 13,
		French = 14,
		German = 15,
		Greek = 16,
		Hebrew = 17,
		Hungarian = 18,
		Icelandic = 19,
		Indonesian = 20,
		Italian = 21,
		Japanese = 22,
		Korean = 23,
		Latvian = 24,
		Lithuanian = 25,
		Norwegian = 26,
		Polish = 27,
		Portuguese = 28,
		Romanian = 29,
		Russian = 30,
		SerboCroatian = 31,
		Slovak = 32,
		Slovenian = 33,
		Spanish = 34,
		Swedish = 35,
		Thai = 36,
		Turkish = 37,
		Ukrainian = 38,
		Vietnamese = 39,
		ChineseSimplified = 40,
		ChineseTraditional = 41,
		Unknown = 42,
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2,
	}

	public delegate void LogCallback(string condition, string stackTrace, LogType type);

	public sealed class Application
	{
		static string s_LoadedLevelName = string.Empty;
		static int s_LoadedLevel;
		static readonly Dictionary<string, int> s_LevelIndex = new Dictionary<string, int>();
		static readonly List<string> s_OpenedUrls = new List<string>();

		public static event LogCallback logMessageReceived;

		internal static void Reset()
		{
			s_LoadedLevelName = string.Empty;
			s_LoadedLevel = 0;
			s_LevelIndex.Clear();
			s_OpenedUrls.Clear();
			targetFrameRate = -1;
			runInBackground = false;
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback cb = logMessageReceived;
			if (cb != null)
				cb(condition, stackTrace, type);
		}

		public static RuntimePlatform platform
		{
			get { return EngineHost.Platform; }
		}

		public static bool isEditor
		{
			get
			{
				RuntimePlatform p = EngineHost.Platform;
				return p == RuntimePlatform.OSXEditor || p == RuntimePlatform.WindowsEditor || p == RuntimePlatform.LinuxEditor;
			}
		}

		public static bool isMobilePlatform
		{
			get { return EngineHost.Platform == RuntimePlatform.IPhonePlayer || EngineHost.Platform == RuntimePlatform.Android; }
		}

		public static bool isPlaying
		{
			// isPlaying is always true in this stub, while Unity returns false in the editor
			// outside play mode.
			get { return true; }
		}

		public static string dataPath
		{
			get { return EngineHost.DataPath; }
		}

		public static string persistentDataPath
		{
			get { return EngineHost.PersistentDataPath; }
		}

		public static string streamingAssetsPath
		{
			get { return EngineHost.StreamingAssetsPath; }
		}

		public static string temporaryCachePath
		{
			get { return EngineHost.TemporaryCachePath; }
		}

		public static int targetFrameRate { get; set; } = -1;

		public static bool runInBackground { get; set; }

		public static SystemLanguage systemLanguage
		{
			get { return EngineHost.Language; }
		}

		public static NetworkReachability internetReachability
		{
			get { return EngineHost.Reachability; }
		}

		public static string version
		{
			get { return EngineHost.Version; }
		}

		public static string unityVersion
		{
			get { return "4.6.9f1"; }
		}

		public static int loadedLevel
		{
			get { return s_LoadedLevel; }
		}

		public static string loadedLevelName
		{
			get { return s_LoadedLevelName; }
		}

		public static bool isLoadingLevel
		{
			// isLoadingLevel is always false here, while Unity reports true while a level load is
			// under way.
			get { return false; }
		}

		internal static void SetLoadedLevel(string name)
		{
			s_LoadedLevelName = name;
			int index;
			if (!s_LevelIndex.TryGetValue(name, out index))
			{
				// loadedLevel numbers levels in the order this stub first meets their names, not
				// by their place in the build settings as in Unity. A new name gets one more than
				// the number of names already known.
				index = s_LevelIndex.Count + 1;
				s_LevelIndex[name] = index;
			}
			s_LoadedLevel = index;
		}

		internal static void SetFirstLevel(string name)
		{
			s_LevelIndex[name] = 0;
			s_LoadedLevelName = name;
			s_LoadedLevel = 0;
		}

		static string LevelName(int index)
		{
			foreach (KeyValuePair<string, int> kv in s_LevelIndex)
			{
				if (kv.Value == index)
					return kv.Key;
			}
			return "Level" + index;
		}

		// the level is loaded at the end of the current frame, as in the engine
		public static void LoadLevel(string name)
		{
			EngineHost.RequestLevel(name);
		}

		public static void LoadLevel(int index)
		{
			EngineHost.RequestLevel(LevelName(index));
		}

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			return EngineHost.RequestLevel(levelName);
		}

		public static AsyncOperation LoadLevelAsync(int index)
		{
			return EngineHost.RequestLevel(LevelName(index));
		}

		public static void OpenURL(string url)
		{
			// No browser is opened, unlike Unity. The URL is only recorded in OpenedUrls and
			// logged.
			s_OpenedUrls.Add(url);
			Debug.Log("Application.OpenURL: " + url);
		}

		internal static IList<string> OpenedUrls
		{
			get { return s_OpenedUrls; }
		}

		public static void Quit()
		{
			if (EngineHost.QuitRequested)
				return;
			EngineHost.QuitRequested = true;
			EngineHost.SendApplicationQuit();
			PlayerPrefs.Save();
		}

		[Obsolete("Application.RegisterLogCallback is deprecated. Use Application.logMessageReceived instead.")]
		public static void RegisterLogCallback(LogCallback handler)
		{
			logMessageReceived = handler;
		}
	}
}
