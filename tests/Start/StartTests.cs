using Tests.Support;
using UnityEngine;
using Xunit;

namespace Tests.Start
{
	public class StartTests
	{
		/// <summary>
		/// From the start-up scene as the host builds it: Boot shows the terms and the title, the
		/// player is registered and logged in against the game server stand-in, the master data is
		/// loaded, and the game changes scene to the home screen, where the player's own data shows. The
		/// login bonus is given once a day: a second login the same day gets none.
		/// </summary>
		[Fact]
		public void GameStartsFromBootstrapToTheHomeScreen()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				SceneController scenes = Play.Start(server);

				Assert.True(Play.ToHome());
				Assert.Equal("ModeQuest", scenes.CurrentScene.GetType().Name);
				Assert.NotNull(scenes.CurrentScene.GetComponentInChildren<HomeTop>());
				Assert.Equal("100000000001", SystemData.Account.gameuser_id);
				Assert.Contains(Play.Gui + "CommonView/status/name \"Player\"", Host.Program.Screen());
				// the day's login bonus: the stamp sheet, the total and continued login bonuses (gold 300 + 1000)
				Assert.Contains("LoginStampSheet", Play.Closed);
				Assert.Contains("LoginBonusAccumulate/DialogPanel/button00", Play.Closed);
				Assert.Contains("LoginBonusContinue/DialogPanel/button00", Play.Closed);
				Assert.Contains(Play.Gui + "CommonView/status/coin \"6300\"", Host.Program.Screen());

				// a second login the same day, on the same device, gets none
				string save = EngineHost.PersistentDataPath;
				EngineHost.Reset();
				EngineHost.FixedFrameDelta = 0f;
				Frames.NewProcess();
				Host.StartupScene.Build(server.BaseUrl, save);
				Assert.True(Play.TapWhenShown(Play.Gui + "title/TitleMenu/TapToStart"));
				Assert.True(Play.PassLogin());
				Assert.DoesNotContain("LoginStampSheet", Play.Closed);
				Assert.DoesNotContain("LoginBonusAccumulate/DialogPanel/button00", Play.Closed);
				Assert.Equal(6300u, UserData.info.money);
			}
		}

		/// <summary>
		/// The home buttons' messages: when every message is out of its period, none is picked to show.
		/// </summary>
		[Fact]
		public void NoHomeButtonMessageIsPickedWhenAllAreOutOfTheirPeriod()
		{
			ObneRix.DateTime past = new ObneRix.DateTime { date = "2000-01-01 00:00:00" };
			var list = new System.Collections.Generic.List<ObneRix.DataStream.ServerData.Home.ButtonInfo>();
			for (int i = 0; i < 3; i++) list.Add(new ObneRix.DataStream.ServerData.Home.ButtonInfo { message = "m" + i, endDate = past });
			object widget = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(HomeWidget_Quest));
			System.Reflection.MethodInfo find = typeof(HomeWidget_ButtonBase).GetMethod("findButtonInfo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			Assert.Equal(-1, (int)find.Invoke(widget, new object[] { list, 0 }));
		}
	}
}
