using System.Linq;
using Tests.Support;
using Xunit;

namespace Tests.Summon
{
	public class SummonTests
	{
		/// <summary>
		/// A summon from the home screen: the summon screen lists the gacha the server answers, the player
		/// draws the friend-point summon, its reveal plays to the result screen, and the drawn monster joins
		/// the player's monsters while the price is taken from the friend points.
		/// </summary>
		[Fact]
		public void AFriendPointSummonAddsTheDrawnMonsterAndTakesItsPrice()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				SceneController scenes = Play.Start(server);
				Assert.True(Play.ToHome());
				uint points = UserData.FreePoint;
				ulong[] had = UserMonsterData.GetMonsters().Select(m => m.id).ToArray();

				Assert.True(Play.TapWhenShown(Play.Gui + "CommonView/menu/button_gacha"));
				Assert.True(Play.TapWhenShown("/ModeQuest/SummonTop/SummonGachaSelect_ScrollView/ScrollView/list/001/UIBase/ButtonBase/1/gacha_point"));
				Assert.True(Play.TapWhenShown(Play.Gui + "FriendGacha/DialogPanel/button02"));
				// the result: the gift list over the drawn monster and its rarity stars
				Assert.True(Play.TapWhenShown(Play.Gui + "GetGachaGift/DialogPanel/button00"));
				Assert.NotNull(scenes.CurrentScene.GetComponentInChildren<MonsterDisplay>());
				Assert.NotNull(Host.Program.Resolve(Play.Gui + "rarePanel"));

				UserMonsterData.Info drawn = UserMonsterData.GetMonsters().Single(m => !had.Contains(m.id));
				Assert.Contains(drawn.monsterId, new uint[] { 3, 4, 5, 6 });
				Assert.Equal(points - 100, UserData.FreePoint);
			}
		}

		/// <summary>
		/// A summon with a retry (the normal tab's crystal gacha, maxRetryCount 1): the price is taken once, the retry draws again
		/// while the draw stays out of the player's monsters, no retry is offered once it is used, and the draw kept is the one
		/// monster that joins them.
		/// </summary>
		[Fact]
		public void ARetrySummonKeepsOnlyTheDrawChosenAfterItsRetry()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				Play.Start(server);
				Assert.True(Play.ToHome());
				uint crystals = UserData.ClippedPaidPoint;
				ulong[] had = UserMonsterData.GetMonsters().Select(m => m.id).ToArray();

				Assert.True(Play.TapWhenShown(Play.Gui + "CommonView/menu/button_gacha"));
				Assert.True(Play.TapWhenShown(Play.Gui + "uiTop_SummonGachaSelect_ScrollView/Gacha/GachaTabButton/normal"));
				Assert.True(Play.TapWhenShown("/ModeQuest/SummonTop/SummonGachaSelect_ScrollView/ScrollView/list/002/UIBase/ButtonBase/2/gacha_rare"));
				Assert.True(Play.TapWhenShown(Play.Gui + "RareGacha/DialogPanel/button02"));
				Assert.Null(Play.TapInTurn("GetGachaGiftRetry/DialogPanel/button00", "CommonView/title/button_return", "RetrySummonRetryConfirm/DialogPanel/button01"));
				Assert.True(Play.TapWhenShown(Play.Gui + "GetGachaGiftRetry/DialogPanel/button00"));
				Assert.True(Frames.RunUntil(() => Host.Program.Resolve(Play.Gui + "GetGachaGiftRetry") == null && Host.Program.Resolve(Play.Gui + "CommonView/title/button_determine") != null, 10, Play.FrameMs));
				Assert.Null(Host.Program.Resolve(Play.Gui + "CommonView/title/button_return"));
				Assert.Equal(had.Length, UserMonsterData.GetMonsters().Length);
				string shown = Host.Program.Resolve(Play.Gui + "monster_detail/name").GetComponent<UILabel>().text;

				Assert.Null(Play.TapInTurn("CommonView/title/button_determine", "RetrySummonGainLast/DialogPanel/button00"));
				Assert.True(Frames.RunUntil(() => UserMonsterData.GetMonsters().Length > had.Length, 10, Play.FrameMs));
				UserMonsterData.Info kept = UserMonsterData.GetMonsters().Single(m => !had.Contains(m.id));
				Assert.Equal("Monster " + kept.monsterId, shown);
				Assert.Equal(crystals - 5, UserData.ClippedPaidPoint);
			}
		}
	}
}
