using Tests.Support;
using Xunit;

namespace Tests.Shop
{
	public class ShopTests
	{
		/// <summary>
		/// From the home screen's shop: the monster box is expanded with crystals the player has
		/// (the server's seed), so the crystals go down by the server's price and the box grows by
		/// five; then a crystal purchase goes to the store, which answers unpaid, and the game shows
		/// its cancel dialog with the crystals unchanged.
		/// </summary>
		[Fact]
		public void MonsterBoxIsExpandedWithCrystalsAndAnUnpaidPurchaseIsCancelled()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				SceneController scenes = Play.Start(server);
				Assert.True(Play.ToHome());
				uint crystals = UserData.ClippedPaidPoint, box = UserData.MaxMonster;
				Assert.True(0 < crystals);

				Assert.Null(Play.TapInTurn("CommonView/menu/button_shop", "uiTop_ShopTop/ShopTop/extend_stock",
					"doYouExpandRoom/DialogPanel/button01", "RoomExpandDone/DialogPanel/button00"));
				Assert.Equal(box + 5, UserData.MaxMonster);
				Assert.True(UserData.ClippedPaidPoint < crystals);
				crystals = UserData.ClippedPaidPoint;
				Assert.Contains(Play.Gui + "CommonView/status/crystalmino \"" + crystals + "\"", Host.Program.Screen());

				Assert.Null(Play.TapInTurn("uiTop_ShopTop/ShopTop/buy_mino", "uiTop_BuyMino/BuyMinoListView/crystal_10/buy",
					"canceled/DialogPanel/button00"));
				Assert.Equal(crystals, UserData.ClippedPaidPoint);
				Assert.IsType<ModeQuest>(scenes.CurrentScene);
			}
		}

		/// <summary>
		/// From the home screen's system widget: the system menu's settings turn the sound effects
		/// off, and the setting is saved: the option file holds it.
		/// </summary>
		[Fact]
		public void SoundEffectsAreTurnedOffInTheSystemMenuAndSaved()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				Play.Start(server);
				Assert.True(Play.ToHome());
				Assert.True(SystemData.Option.enableSe);

				Assert.Null(Play.TapInTurn("uiTop_HomeTop/HomeWidget_System/Home/WidgetSystem",
					"uiTop_SystemMenuTop/SystemMenuListView/Settings", "uiTop_SystemMenuOptionSetting/ListView/option/se/button_on_se"));
				Assert.True(Frames.RunUntil(() => Host.Program.Resolve(Play.Gui + "uiTop_SystemMenuOptionSetting/ListView/option/se/button_off_se") != null, 10, Play.FrameMs));
				Assert.False(SoundManager.enabledSe);

				string version;
				SystemDataDefine.Option_v042 saved = (SystemDataDefine.Option_v042)Tests.Data.SaveFiles.Read(SystemData.optionDataFile, out version);
				Assert.False(saved.enableSe);
			}
		}
	}
}
