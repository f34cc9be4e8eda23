// The host: builds the start-up scene, then runs frames at Configure.FPS until Application.Quit,
// handing typed commands from standard input to the engine stand-in.
//   tap PATH     OnPress/OnClick on the object at PATH, through UICamera (PATH#N: the Nth at PATH)
//   hold PATH    a long touch on the object at PATH (PATH#N as for tap): pressed, held for 0.5 s of
//                frames, then released
//   touch X Y    a touch at the point X,Y of the 640x960 layout from its top left: began one frame,
//                ended the next (Input.touches, as the device gives them)
//   key NAME     a key (a KeyCode name) pressed for one frame
//   wait N       run N frames before the next command
//   screen       print what the screen shows: each active object's path with its label or sprite
//   quit         Application.Quit
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string server = "http://127.0.0.1:8980/";
			string save = Path.Combine(Path.GetTempPath(), "obnerix-host");
			bool debugPage = false;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--debug-page") debugPage = true;
				else if (i + 1 == args.Length) break;
				else if (args[i] == "--server") server = args[++i];
				else if (args[i] == "--save") save = args[++i];
			}
			Directory.CreateDirectory(save);
			StartupScene.Build(server, save, "Boot", debugPage);

			BlockingCollection<string> commands = new BlockingCollection<string>();
			Thread reader = new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null) commands.Add(line);
			});
			reader.IsBackground = true;
			reader.Start();

			int waitFrames = 0;
			Stopwatch clock = Stopwatch.StartNew();
			while (!EngineHost.QuitRequested)
			{
				string command;
				while (waitFrames == 0 && held == null && commands.TryTake(out command))
				{
					waitFrames = Run(command.Trim());
				}
				if (waitFrames > 0) waitFrames--;

				EngineHost.RunFrame();
				if (held != null && (heldFor += Time.deltaTime) >= HoldSeconds) Release();
				if (touched.HasValue) EngineHost.SetTouches(new UnityEngine.Touch(1, touched.Value, TouchPhase.Ended));
				touched = null;

				Configure configure = AccessInstance<Configure>.access();
				int fps = (configure != null && configure.FPS > 0) ? configure.FPS : 30;
				int sleep = (int)(1000 / fps - clock.ElapsedMilliseconds);
				if (sleep > 0) Thread.Sleep(sleep);
				clock.Restart();
			}
			return 0;
		}

		/// <summary>Runs one command; returns the frames to run before the next one.</summary>
		public static int Run(string command)
		{
			string[] words = command.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) return 0;
			string arg = words.Length > 1 ? words[1].Trim() : string.Empty;
			switch (words[0])
			{
			case "tap":
				if (!Tap(arg)) Console.WriteLine("no active object at " + arg);
				return 1;
			case "hold":
				if (!Hold(arg)) Console.WriteLine("no active object at " + arg);
				return 0;
			case "touch":
				string[] xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				Touch(float.Parse(xy[0]), float.Parse(xy[1]));
				return 2;
			case "key":
				KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), arg, true);
				EngineHost.PressKey(key);
				EngineHost.ReleaseKey(key);
				return 1;
			case "wait":
				return int.Parse(arg);
			case "screen":
				Console.Write(Screen());
				return 0;
			case "quit":
				Application.Quit();
				return 0;
			default:
				Console.WriteLine("commands: tap PATH, hold PATH, touch X Y, key NAME, wait N, screen, quit");
				return 0;
			}
		}

		/// <summary>A tap on the object at path, as UICamera delivers a touch: press, release, click.</summary>
		public static bool Tap(string path)
		{
			GameObject target = Resolve(path);
			if (target == null || !target.activeInHierarchy) return false;
			UICamera.Notify(target, "OnPress", true);
			UICamera.Notify(target, "OnPress", false);
			UICamera.Notify(target, "OnClick", null);
			return true;
		}

		private static Vector2? touched;

		/// <summary>A touch at x,y of the layout from its top left, began now; the frame after, the loop ends it.</summary>
		public static void Touch(float x, float y)
		{
			Transform top = SceneBase._nguiTop.transform;
			Vector3 world = top.TransformPoint(new Vector3(x - SceneBase._screen.designWidth / 2, SceneBase._screen.designHeight / 2 - y, 0));
			touched = Resolve("/UI_Root/Camera").GetComponent<Camera>().WorldToScreenPoint(world);
			EngineHost.SetTouches(new UnityEngine.Touch(1, touched.Value, TouchPhase.Began));
		}

		/// <summary>UIMessage counts a press held 0.35 s (the frames' deltaTime) as a long press; a hold lasts a little longer.</summary>
		private const float HoldSeconds = 0.5f;
		private static GameObject held;
		private static float heldFor;

		/// <summary>A long touch on the object at path: pressed now, released once its frames have run HoldSeconds.</summary>
		public static bool Hold(string path)
		{
			GameObject target = Resolve(path);
			if (target == null || !target.activeInHierarchy) return false;
			UICamera.Notify(target, "OnPress", true);
			held = target;
			heldFor = 0f;
			return true;
		}

		/// <summary>The held touch let go, as UICamera ends a touch on the object it was pressed on.</summary>
		private static void Release()
		{
			UICamera.Notify(held, "OnPress", false);
			UICamera.Notify(held, "OnClick", null);
			held = null;
		}

		/// <summary>
		/// The active object at a path as `screen` prints it. A name may hold '/' itself (the game names
		/// an instance after its resource id, e.g. "Home/WidgetQuest"), so segments are joined as needed.
		/// A trailing '/' names a child with an empty name (a list row named after missing data).
		/// "PATH#N" is the Nth active object at PATH, where objects share a name and a touch tells
		/// them apart by their place on the screen.
		/// </summary>
		public static GameObject Resolve(string path)
		{
			int mark = path.LastIndexOf('#'), nth;
			if (mark < 0 || !int.TryParse(path.Substring(mark + 1), out nth)) nth = 1;
			else path = path.Substring(0, mark);
			string[] parts = path.TrimStart('/').Split('/');
			foreach (GameObject root in EngineHost.RootObjects)
			{
				Transform found = Resolve(root.transform, parts, 0, ref nth);
				if (found != null) return found.gameObject;
			}
			return null;
		}

		private static Transform Resolve(Transform node, string[] parts, int index, ref int nth)
		{
			for (int n = index + 1; n <= parts.Length; n++)
			{
				if (node.name != string.Join("/", parts, index, n - index)) continue;
				if (n == parts.Length) return node.gameObject.activeInHierarchy && --nth == 0 ? node : null;
				for (int i = 0; i < node.childCount; i++)
				{
					Transform found = Resolve(node.GetChild(i), parts, n, ref nth);
					if (found != null) return found;
				}
			}
			return null;
		}

		/// <summary>Each active object's path, with the text of its label or the name of its sprite.</summary>
		public static string Screen()
		{
			StringBuilder text = new StringBuilder();
			foreach (GameObject root in EngineHost.RootObjects)
			{
				Describe(root.transform, "/" + root.name, text);
			}
			return text.ToString();
		}

		private static void Describe(Transform node, string path, StringBuilder text)
		{
			if (!node.gameObject.activeSelf) return;
			UILabel label = node.GetComponent<UILabel>();
			UISprite sprite = node.GetComponent<UISprite>();
			if (label != null && label.enabled) text.AppendLine(path + " \"" + label.text + "\"");
			else if (sprite != null && sprite.enabled) text.AppendLine(path + " [" + sprite.spriteName + "]");
			for (int i = 0; i < node.childCount; i++)
			{
				Transform child = node.GetChild(i);
				Describe(child, path + "/" + child.name, text);
			}
		}
	}
}
