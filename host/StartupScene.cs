// Does the Unity host's part: what the start-up scene holds, the Configure object with its
// settings and the Bootstrap object with its first scene. Fields are set before the objects wake,
// as a scene load sets them.
using System.IO;
using UnityEngine;

namespace Host
{
	public static class StartupScene
	{
		/// <summary>
		/// Points the engine stand-in at its folders and builds the start-up scene. server is the game
		/// server stand-in's base address, for example "http://127.0.0.1:8980/"; debugPage is the
		/// scene's Configure.isDebugPage (the system menu's debug page).
		/// </summary>
		public static void Build(string server, string saveFolder, string firstScene = "Boot", bool debugPage = false)
		{
			string repo = FindRepo();
			// The game runs as on an Android device: its save folders sit under persistentDataPath.
			EngineHost.Platform = RuntimePlatform.Android;
			EngineHost.ResourcesFolder = Path.Combine(repo, "assets", "Resources");
			EngineHost.PersistentDataPath = saveFolder;
			EngineHost.TemporaryCachePath = Path.Combine(saveFolder, "cache");
			EngineHost.DataPath = Path.Combine(repo, "assets");
			EngineHost.StreamingAssetsPath = Path.Combine(repo, "assets", "StreamingAssets");
			Directory.CreateDirectory(EngineHost.TemporaryCachePath);
			EngineHost.SetFirstLevel("Bootstrap");

			GameObject configureObject = new GameObject(typeof(Configure).FullName);
			configureObject.SetActive(false);
			Configure configure = configureObject.AddComponent<Configure>();
			// The connect-URL file on the server names the game server and the download URLs.
			configure.connectFileURL = server.TrimEnd('/') + "/connect/";
			configure.serverURL = new System.Uri(server).Authority;
			configure.downloadURL = server.TrimEnd('/') + "/download";
			configure.isUseSSL = false;
			configure.showFPS = false;
			configure.isDebugPage = debugPage;
			configureObject.AddComponent<ScreenSetting>();
			configureObject.SetActive(true);

			// The UI root with its cameras, which GUIManager finds by path.
			GameObject uiRoot = new GameObject("UI_Root");
			uiRoot.layer = 8;
			uiRoot.AddComponent<UIRoot>();
			GameObject uiCamera = AddChild(uiRoot, "Camera");
			Camera camera = uiCamera.AddComponent<Camera>();
			camera.orthographic = true;
			camera.orthographicSize = 1f;
			camera.cullingMask = 1 << 8;
			uiCamera.AddComponent<UICamera>();
			AddChild(uiCamera, "Anchor");
			AddChild(uiRoot, "BackCamera").AddComponent<Camera>();
			GameObject frontCamera = AddChild(uiRoot, "FrontCamera");
			frontCamera.AddComponent<Camera>();
			frontCamera.AddComponent<FrontCamera>();

			GameObject bootstrapObject = new GameObject("Bootstrap");
			bootstrapObject.SetActive(false);
			Bootstrap bootstrap = bootstrapObject.AddComponent<Bootstrap>();
			bootstrap.firstScene = firstScene;
			bootstrapObject.SetActive(true);
		}

		private static GameObject AddChild(GameObject parent, string name)
		{
			GameObject child = new GameObject(name);
			child.layer = parent.layer;
			child.transform.parent = parent.transform;
			return child;
		}

		/// <summary>The checkout's top folder: the one that holds Obnerix.slnx.</summary>
		public static string FindRepo()
		{
			foreach (string start in new[] { System.AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
			{
				for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					if (File.Exists(Path.Combine(dir.FullName, "Obnerix.slnx"))) return dir.FullName;
				}
			}
			return Directory.GetCurrentDirectory();
		}
	}
}
