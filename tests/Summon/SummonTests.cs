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
	}
}
