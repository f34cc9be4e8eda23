using Tests.Support;
using UnityEngine;
using Xunit;

namespace Tests.Start
{
	public class TakeoverTests
	{
		/// <summary>
		/// The account move: the old device issues its id and move code in the system menu's model
		/// change; a new device (a new game process with its own save, its own account at first)
		/// types them into the title's model-change dialog, confirms the player the server finds,
		/// and after the reboot reaches the home screen as the old player (the same game user id);
		/// the old device, started again, is refused at login (errMesLoginNotFound).
		/// </summary>
		[Fact]
		public void NewDeviceTakesOverTheOldAccountFromTheTitle()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				Play.Start(server);
				Assert.True(Play.ToHome());
				Assert.Null(Play.TapInTurn("uiTop_HomeTop/HomeWidget_System/Home/WidgetSystem",
					"uiTop_SystemMenuTop/SystemMenuListView/Model change",
					"uiTop_SystemMenuModelChange/DialogModelChangeForSystem/Window/issue/button_issue"));
				Assert.True(Frames.RunUntil(() => !string.IsNullOrEmpty(SystemData.State._modelChangeCode), 10, Play.FrameMs));
				string oldId = SystemData.Account.gameuser_id, uid = UserData.info.viewUserUid, code = SystemData.State._modelChangeCode;
				string oldSave = EngineHost.PersistentDataPath;

				Play.Start(server);
				Assert.True(Play.TapWhenShown(Play.Gui + "termsOfService/DialogPanel/Terms/button_agree"));
				Assert.True(Play.TapWhenShown(Play.Gui + "title/ModelChangeButton4Title/button_modelChange"));
				Assert.NotEqual(oldId, SystemData.Account.gameuser_id);
				string input = Play.Gui + "ModelChangeTitleInput/DialogPanel/";
				Assert.True(Play.TapWhenShown(input + "ModelChangeInput/InputId"));
				Type(uid);
				Assert.True(Host.Program.Tap(input + "ModelChangeInput/InputPw"));
				Type(code);
				Assert.True(Play.TapWhenShown(input + "button01"));
				Assert.True(Play.TapWhenShown(Play.Gui + "ModelChangeTitleConfirm/DialogPanel/button01"));

				// the game reboots: the title goes and comes back, now without the model-change button
				Assert.True(Frames.RunUntil(() => null == Host.Program.Resolve(Play.Gui + "title/TitleMenu/TapToStart"), 60, Play.FrameMs));
				Assert.True(Play.TapWhenShown(Play.Gui + "title/TitleMenu/TapToStart"));
				Assert.True(SystemData.State._modelChangeDone);
				Assert.True(Play.PassLogin());
				Assert.Equal(oldId, SystemData.Account.gameuser_id);
				Assert.Equal(oldId, UserData.info.gameuserId);

				// the old device, started again, is refused: its account has moved
				EngineHost.Reset();
				EngineHost.FixedFrameDelta = 0f;
				Frames.NewProcess();
				Host.StartupScene.Build(server.BaseUrl, oldSave);
				Assert.True(Play.TapWhenShown(Play.Gui + "errMesLoginNotFound/DialogPanel/button00"));
			}
		}

		// Types digits and lower-case letters into the focused field, a key a frame.
		private static void Type(string text)
		{
			foreach (char c in text)
			{
				KeyCode key = char.IsDigit(c) ? KeyCode.Alpha0 + (c - '0') : KeyCode.A + (c - 'a');
				EngineHost.PressKey(key);
				Frames.RunUntil(() => true);
				EngineHost.ReleaseKey(key);
				Frames.RunUntil(() => true);
			}
		}
	}
}
