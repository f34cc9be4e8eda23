using Tests.Support;
using UnityEngine;
using Xunit;

namespace Tests.Start
{
	public class StartTests
	{
		private const string Gui = "/UI_Root/Camera/Anchor/GUI Root/";
		// Frames as on a device at 60 fps: the game's fades and waits count frames and time both.
		private const int FrameMs = 16;

		/// <summary>
		/// From the start-up scene as the host builds it: Boot shows the terms and the title, the
		/// player is registered and logged in against the game server stand-in, the master data is
		/// loaded, and the game changes scene to the home screen, where the player's own data shows.
		/// </summary>
		[Fact]
		public void GameStartsFromBootstrapToTheHomeScreen()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				string save = Frames.Fresh();
				// Requests time out by game time: the frames follow the real clock.
				EngineHost.FixedFrameDelta = 0f;
				Frames.NewProcess();
				Host.StartupScene.Build(server.BaseUrl, save);
				SceneController scenes = AccessInstance<Configure>.accessGO().GetComponent<SceneController>();

				Assert.True(TapWhenShown(Gui + "termsOfService/DialogPanel/Terms/button_agree"));
				Assert.True(TapWhenShown(Gui + "title/TitleMenu/TapToStart"));
				Assert.True(TapWhenShown(Gui + "LoginBonusFriendPoint/DialogPanel/button00"));
				Assert.True(TapWhenShown(Gui + "GachaNews/DialogPanel/button00"));

				Assert.True(Frames.RunUntil(() => Host.Program.Resolve(Gui + "uiTop_HomeTop/HomeWidget_Quest") != null, 60, FrameMs));
				Assert.Equal("ModeQuest", scenes.CurrentScene.GetType().Name);
				Assert.NotNull(scenes.CurrentScene.GetComponentInChildren<HomeTop>());
				Assert.Equal("100000000001", SystemData.Account.gameuser_id);
				Assert.Contains(Gui + "CommonView/status/name \"Player\"", Host.Program.Screen());
			}
		}

		/// <summary>Taps the object once it has been on the screen for a second, as a player would.</summary>
		private static bool TapWhenShown(string path)
		{
			if (!Frames.RunUntil(() => Host.Program.Resolve(path) != null, 60, FrameMs)) return false;
			int frames = 0;
			Frames.RunUntil(() => ++frames >= 60, 10, FrameMs);
			return Host.Program.Tap(path);
		}
	}
}
