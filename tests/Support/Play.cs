// Plays the game as a player would, from the start-up scene the host builds.
using UnityEngine;

namespace Tests.Support
{
	public static class Play
	{
		public const string Gui = "/UI_Root/Camera/Anchor/GUI Root/";
		// Frames as on a device at 60 fps: the game's fades and waits count frames and time both.
		public const int FrameMs = 16;

		/// <summary>A new game process against the server, from the start-up scene; its scene controller.</summary>
		public static SceneController Start(GameServerProcess server)
		{
			string save = Frames.Fresh();
			// Requests time out by game time: the frames follow the real clock.
			EngineHost.FixedFrameDelta = 0f;
			Frames.NewProcess();
			Host.StartupScene.Build(server.BaseUrl, save);
			return AccessInstance<Configure>.accessGO().GetComponent<SceneController>();
		}

		/// <summary>Taps the object once it has been on the screen for a second, as a player would.</summary>
		public static bool TapWhenShown(string path)
		{
			if (!Frames.RunUntil(() => Host.Program.Resolve(path) != null, 60, FrameMs)) return false;
			int frames = 0;
			Frames.RunUntil(() => ++frames >= 60, 10, FrameMs);
			return Host.Program.Tap(path);
		}

		/// <summary>Taps the objects below the GUI root in turn, each when shown; the first that never was, or null.</summary>
		public static string TapInTurn(params string[] paths)
		{
			foreach (string path in paths)
			{
				if (!TapWhenShown(Gui + path)) return path;
			}
			return null;
		}

		/// <summary>Agrees to the terms, starts from the title, closes the login dialogs and waits for the home screen.</summary>
		public static bool ToHome()
		{
			return TapWhenShown(Gui + "termsOfService/DialogPanel/Terms/button_agree")
				&& TapWhenShown(Gui + "title/TitleMenu/TapToStart")
				&& TapWhenShown(Gui + "LoginBonusFriendPoint/DialogPanel/button00")
				&& TapWhenShown(Gui + "GachaNews/DialogPanel/button00")
				&& Frames.RunUntil(() => Host.Program.Resolve(Gui + "uiTop_HomeTop/HomeWidget_Quest") != null, 60, FrameMs);
		}
	}
}
