// Plays the game as a player would, from the start-up scene the host builds.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;
using Xunit;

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
				&& PassLogin();
		}

		/// <summary>The close buttons of the login dialogs (login bonuses, friend points, news), below the GUI root.</summary>
		public static readonly string[] LoginDialogs =
		{
			"LoginStampBonus/DialogPanel/button00", "LoginBonusAccumulate/DialogPanel/button00", "LoginBonusContinue/DialogPanel/button00",
			"LoginBonusFriendPoint/DialogPanel/button00", "GachaNews/DialogPanel/button00", "Dialoges/BannerDialog2/DialogPanel/RightButton",
		};

		/// <summary>The login dialogs PassLogin closed last.</summary>
		public static List<string> Closed;

		/// <summary>Closes each login dialog that shows (the stamp sheet by a touch once it has stamped) until the home screen.</summary>
		public static bool PassLogin()
		{
			Closed = new List<string>();
			return Frames.RunUntil(() =>
			{
				foreach (string dialog in LoginDialogs)
				{
					if (Host.Program.Resolve(Gui + dialog) == null || !TapWhenShown(Gui + dialog)) continue;
					Closed.Add(dialog);
					Frames.RunUntil(() => Host.Program.Resolve(Gui + dialog) == null, 5, FrameMs);
				}
				if (Host.Program.Resolve(Gui + "uiTop_LoginBonus/LoginStampSheet") != null)
				{
					Closed.Add("LoginStampSheet");
					Frames.RunUntil(() => false, 1.5, FrameMs);
					EngineHost.PressKey(KeyCode.Mouse0);
					Frames.RunUntil(() => true);
					EngineHost.ReleaseKey(KeyCode.Mouse0);
				}
				return Host.Program.Resolve(Gui + "uiTop_HomeTop/HomeWidget_Quest") != null;
			}, 120, FrameMs);
		}

		/// <summary>The server's answer to the API posted (e.g. GetMonsterData's monsterList).</summary>
		public static JsonElement ServerAnswer(string api)
		{
			ServerAccess.Result answer = null;
			PacketBase packet = new GameObject("Packet").AddComponent<PacketBase>();
			packet.DelegateResult = (code, result) => answer = result;
			packet.InitPacket();
			packet.post(api);
			Assert.True(Frames.RunUntil(() => answer != null, 30, Play.FrameMs));
			return JsonDocument.Parse(answer.result_data).RootElement;
		}
	}
}
