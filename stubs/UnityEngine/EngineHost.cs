// Engine stand-in: the host-facing control (one frame at a time, the object registry, paths, input for the next frame).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class EngineHost
	{
		static readonly List<GameObject> s_Objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<Object> s_DestroyQueue = new List<Object>();
		static readonly List<KeyValuePair<float, Object>> s_TimedDestroy = new List<KeyValuePair<float, Object>>();
		static long s_Order;
		static bool s_Dirty;
		static string s_PendingLevel;
		static AsyncOperation s_PendingLevelOp;

		static string s_Root = Path.Combine(Path.GetTempPath(), "unity-standin");
		static string s_ResourcesFolder;
		static string s_PersistentDataPath;
		static string s_DataPath;
		static string s_StreamingAssetsPath;
		static string s_TemporaryCachePath;

		/// <summary>Set by Application.Quit; the host ends its loop.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>When true a message method that throws stops the frame (for tests); by default it is logged as in the engine.</summary>
		public static bool RethrowExceptions { get; set; }

		/// <summary>When above 0 every frame lasts exactly this many seconds instead of following the real clock.</summary>
		public static float FixedFrameDelta { get; set; }

		public static bool IsDebugBuild { get; set; } = true;

		/// <summary>What Application.platform answers; a desktop player by default.</summary>
		public static RuntimePlatform Platform { get; set; } = DefaultPlatform();

		public static SystemLanguage Language { get; set; } = DefaultLanguage();

		public static NetworkReachability Reachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>Application.version.</summary>
		public static string Version { get; set; } = "1.0";

		/// <summary>The URLs Application.OpenURL was given.</summary>
		public static IList<string> OpenedUrls
		{
			get { return Application.OpenedUrls; }
		}

		/// <summary>Names the level the host starts in (index 0).</summary>
		public static void SetFirstLevel(string name)
		{
			Application.SetFirstLevel(name);
		}

		public static string ResourcesFolder
		{
			get { return s_ResourcesFolder ?? Path.Combine(s_Root, "Resources"); }
			set { s_ResourcesFolder = value; }
		}

		public static string PersistentDataPath
		{
			get { return s_PersistentDataPath ?? Path.Combine(s_Root, "persistent"); }
			set { s_PersistentDataPath = value; PlayerPrefs.Unload(); }
		}

		public static string DataPath
		{
			// an editor-like data path ends in "/Assets"; the game cuts that off to find the app folder
			get { return s_DataPath ?? Path.Combine(s_Root, "Assets"); }
			set { s_DataPath = value; }
		}

		public static string StreamingAssetsPath
		{
			get { return s_StreamingAssetsPath ?? Path.Combine(DataPath, "StreamingAssets"); }
			set { s_StreamingAssetsPath = value; }
		}

		public static string TemporaryCachePath
		{
			get { return s_TemporaryCachePath ?? Path.Combine(s_Root, "cache"); }
			set { s_TemporaryCachePath = value; }
		}

		static SystemLanguage DefaultLanguage()
		{
			// Only these nine two-letter culture codes are mapped, and every other UI culture
			// answers English. Unity's Application.systemLanguage reports many more languages,
			// such as Dutch or Polish, under their own values.
			string n = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
			switch (n)
			{
				case "ja": return SystemLanguage.Japanese;
				case "zh": return SystemLanguage.Chinese;
				case "ko": return SystemLanguage.Korean;
				case "fr": return SystemLanguage.French;
				case "de": return SystemLanguage.German;
				case "es": return SystemLanguage.Spanish;
				case "it": return SystemLanguage.Italian;
				case "pt": return SystemLanguage.Portuguese;
				case "ru": return SystemLanguage.Russian;
			}
			return SystemLanguage.English;
		}

		static RuntimePlatform DefaultPlatform()
		{
			if (OperatingSystem.IsWindows())
				return RuntimePlatform.WindowsPlayer;
			if (OperatingSystem.IsMacOS())
				return RuntimePlatform.OSXPlayer;
			// the game knows no Linux player; its desktop paths follow the Windows player's
			return RuntimePlatform.WindowsPlayer;
		}

		public static void SetScreenSize(int width, int height)
		{
			Screen.s_Width = width;
			Screen.s_Height = height;
		}

		// ---- input for the next frame ----

		public static void SetMousePosition(Vector3 position)
		{
			Input.QueueMousePosition(position);
		}

		public static void SetMouseButton(int button, bool down)
		{
			Input.QueueButton(Input.MouseKey(button), down);
		}

		public static void SetTouches(params Touch[] touches)
		{
			Input.QueueTouches(touches);
		}

		public static void PressKey(KeyCode key)
		{
			Input.QueueButton(key, true);
		}

		public static void ReleaseKey(KeyCode key)
		{
			Input.QueueButton(key, false);
		}

		// ---- registry ----

		internal static long NextOrder()
		{
			return ++s_Order;
		}

		internal static void Register(GameObject go)
		{
			go.m_CreationOrder = NextOrder();
			s_Objects.Add(go);
		}

		internal static void RegisterBehaviour(MonoBehaviour mb)
		{
			s_Behaviours.Add(mb);
		}

		internal static IEnumerable<GameObject> AllGameObjects()
		{
			for (int i = 0; i < s_Objects.Count; i++)
			{
				GameObject go = s_Objects[i];
				if (!go.m_Destroyed)
					yield return go;
			}
		}

		/// <summary>The live root objects, in creation order.</summary>
		public static IEnumerable<GameObject> RootObjects
		{
			get
			{
				List<GameObject> roots = new List<GameObject>();
				foreach (GameObject go in s_Objects)
				{
					if (!go.m_Destroyed && ReferenceEquals(go.m_Transform.m_Parent, null))
						roots.Add(go);
				}
				return roots;
			}
		}

		internal static IEnumerable<Object> EnumerateSceneObjects(Type type, bool includeInactive)
		{
			bool wantGo = type.IsAssignableFrom(typeof(GameObject)) && type != typeof(object);
			bool wantComponents = typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object);
			foreach (GameObject go in s_Objects.ToArray())
			{
				if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy))
					continue;
				if (wantGo)
					yield return go;
				if (wantComponents)
				{
					foreach (Component c in go.m_Components.ToArray())
					{
						if (!c.m_Destroyed && type.IsInstanceOfType(c))
							yield return c;
					}
				}
			}
		}

		// ---- destruction ----

		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (t > 0f)
			{
				s_TimedDestroy.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
				return;
			}
			if (obj.m_DestroyPending)
				return;
			obj.m_DestroyPending = true;
			s_DestroyQueue.Add(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (!Object.IsAlive(obj))
				return;
			GameObject go = obj as GameObject;
			if (!ReferenceEquals(go, null))
			{
				DestroyGameObject(go, true);
				return;
			}
			Component c = obj as Component;
			if (!ReferenceEquals(c, null))
			{
				// A Transform is skipped without any message. Unity also refuses to destroy a
				// Transform, but it logs an error saying so.
				if (c is Transform)
					return;
				DestroyComponent(c);
				if (!ReferenceEquals(c.m_GameObject, null))
					c.m_GameObject.m_Components.Remove(c);
				return;
			}
			obj.m_Destroyed = true;
		}

		static void DestroyGameObject(GameObject go, bool detach)
		{
			go.m_DestroyPending = true;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (!c.m_Destroyed)
					DestroyComponent(c);
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				if (!child.m_GameObject.m_Destroyed)
					DestroyGameObject(child.m_GameObject, false);
			}
			go.m_Destroyed = true;
			go.m_Transform.m_Destroyed = true;
			if (detach && !ReferenceEquals(go.m_Transform.m_Parent, null))
			{
				go.m_Transform.m_Parent.m_Children.Remove(go.m_Transform);
				go.m_Transform.m_Parent = null;
			}
			s_Dirty = true;
		}

		static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (!ReferenceEquals(mb, null))
			{
				if (mb.m_Running)
					Lifecycle.Disable(mb);
				mb.StopAllCoroutines();
				Invokes.Cancel(mb, null);
				if (mb.m_Awoken)
					Lifecycle.Call(mb, "OnDestroy");
				s_Dirty = true;
			}
			c.m_Destroyed = true;
		}

		static void ProcessDestroyQueue()
		{
			if (s_TimedDestroy.Count > 0)
			{
				float now = Time.time;
				for (int i = 0; i < s_TimedDestroy.Count; i++)
				{
					if (s_TimedDestroy[i].Key <= now)
					{
						ScheduleDestroy(s_TimedDestroy[i].Value, 0f);
						s_TimedDestroy.RemoveAt(i);
						i--;
					}
				}
			}
			// OnDestroy may destroy more; those go too
			int guard = 0;
			while (s_DestroyQueue.Count > 0 && guard++ < 100)
			{
				Object[] batch = s_DestroyQueue.ToArray();
				s_DestroyQueue.Clear();
				foreach (Object o in batch)
					DestroyNow(o);
			}
		}

		static void Compact()
		{
			if (!s_Dirty)
				return;
			s_Dirty = false;
			s_Objects.RemoveAll(go => go.m_Destroyed);
			s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
		}

		// ---- levels ----

		internal static AsyncOperation RequestLevel(string name)
		{
			s_PendingLevel = name ?? string.Empty;
			s_PendingLevelOp = new AsyncOperation();
			return s_PendingLevelOp;
		}

		// an "empty" level: every root that is not kept across loads goes
		static void LoadPendingLevel()
		{
			if (s_PendingLevel == null)
				return;
			string level = s_PendingLevel;
			AsyncOperation op = s_PendingLevelOp;
			s_PendingLevel = null;
			s_PendingLevelOp = null;
			foreach (GameObject root in RootObjects)
			{
				if (!root.m_DontDestroyOnLoad)
					DestroyGameObject(root, true);
			}
			ProcessDestroyQueue();
			Compact();
			Application.SetLoadedLevel(level);
			Time.LevelLoaded();
			int index = Application.loadedLevel;
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (!mb.m_Destroyed && mb.m_Running)
					Lifecycle.Call(mb, "OnLevelWasLoaded", typeof(int), index);
			}
			if (op != null)
				op.SetDone();
		}

		// ---- the frame ----

		static void StartPending()
		{
			for (int i = 0; i < s_Behaviours.Count; i++)
			{
				MonoBehaviour mb = s_Behaviours[i];
				if (mb.m_Started || !mb.m_Running || mb.m_Destroyed)
					continue;
				mb.m_Started = true;
				CallStart(mb, "Start");
			}
		}

		static void CallStart(MonoBehaviour mb, string name)
		{
			object r = Lifecycle.Call(mb, name);
			// Start may be a coroutine
			if (r is System.Collections.IEnumerator e && Object.IsAlive(mb))
				mb.StartCoroutine(e);
		}

		static void CallAll(string name)
		{
			MonoBehaviour[] snapshot = s_Behaviours.ToArray();
			foreach (MonoBehaviour mb in snapshot)
			{
				if (!mb.m_Started || !mb.m_Running || mb.m_Destroyed)
					continue;
				if (Lifecycle.FindLifecycle(mb.GetType(), name) == null)
					continue;
				Lifecycle.Call(mb, name);
			}
		}

		/// <summary>Runs one frame of the engine.</summary>
		public static void RunFrame()
		{
			// Unlike a Unity frame, this frame has no physics step, no rendering and no OnGUI
			// call. A frame only runs FixedUpdate, Update and LateUpdate, resumes coroutines, runs
			// Invoke calls, handles destruction and loads pending levels.
			Time.BeginFrame(FixedFrameDelta);
			Input.BeginFrame();

			StartPending();
			for (int i = 0; Time.NextFixedStep(i); i++)
			{
				Time.s_InFixedStep = true;
				try
				{
					CallAll("FixedUpdate");
				}
				finally
				{
					Time.s_InFixedStep = false;
				}
				Coroutines.Resume(false, true);
				StartPending();
			}
			CallAll("Update");
			Coroutines.Resume(false, false);
			Invokes.Run();
			StartPending();
			CallAll("LateUpdate");
			Coroutines.Resume(true, false);
			ProcessDestroyQueue();
			LoadPendingLevel();
			Compact();

			Input.EndFrame();
		}

		public static void SendApplicationPause(bool paused)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (!mb.m_Destroyed && mb.m_Running)
					Lifecycle.Call(mb, "OnApplicationPause", typeof(bool), paused);
			}
		}

		public static void SendApplicationFocus(bool focused)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (!mb.m_Destroyed && mb.m_Running)
					Lifecycle.Call(mb, "OnApplicationFocus", typeof(bool), focused);
			}
		}

		internal static void SendApplicationQuit()
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (!mb.m_Destroyed && mb.m_Awoken)
					Lifecycle.Call(mb, "OnApplicationQuit");
			}
		}

		/// <summary>For tests: every object is destroyed, the stand-in's statics are cleared, Time restarts.</summary>
		public static void Reset()
		{
			bool rethrow = RethrowExceptions;
			RethrowExceptions = false;
			try
			{
				foreach (GameObject root in RootObjects)
					DestroyGameObject(root, true);
			}
			finally
			{
				RethrowExceptions = rethrow;
			}
			foreach (GameObject go in s_Objects)
			{
				go.m_Destroyed = true;
				foreach (Component c in go.m_Components)
					c.m_Destroyed = true;
			}
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_DestroyQueue.Clear();
			s_TimedDestroy.Clear();
			s_PendingLevel = null;
			s_PendingLevelOp = null;
			s_Dirty = false;
			Coroutines.Clear();
			Invokes.Clear();
			Time.Reset();
			Input.Reset();
			Application.Reset();
			PlayerPrefs.Unload();
			Resources.Clear();
			Screen.Reset();
			QuitRequested = false;
		}
	}
}
