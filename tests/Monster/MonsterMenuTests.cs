using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Tests.Support;
using UnityEngine;
using Xunit;

namespace Tests.Monster
{
	public class MonsterMenuTests
	{
		private const string Combine = Play.Gui + "uiTop_MonsterTop/uiTop_MonsterCombine/";
		private const string Sell = Play.Gui + "uiTop_MonsterTop/uiTop_MonsterSell/";
		private const string Evolution = Play.Gui + "uiTop_MonsterTop/uiTop_MonsterEvolutionList/";
		private const string Material = Play.Gui + "uiTop_MonsterTop/uiTop_MaterialEvolutionList/";
		private const string Edit = Play.Gui + "uiTop_MonsterTop/uiTop_MonsterEdit/";

		/// <summary>
		/// The monster menu's power-up, from the home screen: the base monster (level 3, in the team)
		/// and one monster outside every team as its material are picked, the power-up is confirmed,
		/// CombineMonster answers, its effect and the result detail play, and the screen returns to
		/// the power-up home. The base has the level and exp the server answered, the fed monster is
		/// gone and the coins shown are paid: 100 × base level per material plus 1% of the materials'
		/// exp (the material here: level 2 and 100 more); the exp given is the one the window shows.
		/// The material's skill is the base's (same combineType, below the skill's limitLv), so the
		/// skill level rises by one, and GetMonsterData answers the new skill level.
		/// </summary>
		[Fact]
		public void PowerUpFeedsAMonsterToTheBaseAndTheServerRaisesItsLevelAndSkill()
		{
			JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(Host.StartupScene.FindRepo(), "stubs", "GameServer", "gamedata.json")));
			data["monsters"][3]["exp"] = 100;
			data["monsters"][3]["level"] = 2;
			string seed = Path.Combine(Path.GetTempPath(), "obnerix-combine-" + Guid.NewGuid().ToString("N") + ".json");
			File.WriteAllText(seed, data.ToJsonString());
			using (GameServerProcess server = new GameServerProcess("--data \"" + seed + "\""))
			{
				SceneController scenes = Play.Start(server);
				Assert.True(Play.ToHome());

				Assert.Null(Play.TapInTurn("CommonView/menu/button_monster", "uiTop_MonsterTop/SystemMenuListView/Power-up",
					"tutorialCombineStep1/DialogPanel/button00"));
				Assert.Equal(5, UserMonsterData.NumMonsters);
				uint money = UserData.Money;

				// the base: the first of the list (the team comes first), monster 3
				Assert.True(Play.TapWhenShown(Combine + "monster_gousei_main/WindowBefore/monster"));
				Assert.True(Play.TapWhenShown(Combine + "ListView/000"));
				Assert.True(Play.TapWhenShown(Play.Gui + "Monster/DialogPanel/button02"));
				Assert.True(Play.TapWhenShown(Play.Gui + "tutorialCombineStep2/DialogPanel/button00"));
				// the material: the last of the list, outside every team
				Assert.True(Play.TapWhenShown(Combine + "monster_gousei_main/button_allselect"));
				Assert.True(Play.TapWhenShown(Combine + "ListView/004"));
				Assert.Null(Play.TapInTurn("CommonView/title/button_determine", "tutorialCombineStep3/DialogPanel/button00"));
				Assert.True(Frames.RunUntil(() => Host.Program.Screen().Contains(Combine + "monster_gousei_main/WindowCoinExp/labelCoin \"302\""), 60, Play.FrameMs));
				Assert.Contains(Combine + "monster_gousei_main/WindowCoinExp/labelExp \"100\"", Host.Program.Screen());
				Assert.Null(Play.TapInTurn("CommonView/title/button_determine", "doYouCompose/DialogPanel/button01"));

				// the result detail, then back to the power-up home
				Assert.True(Frames.RunUntil(() => Host.Program.Resolve(Play.Gui + "monster_detail/level") != null, 60, Play.FrameMs));
				Assert.True(Play.TapWhenShown(Play.Gui + "CommonView/title/button_return"));
				Assert.True(Frames.RunUntil(() => Host.Program.Resolve(Combine + "monster_gousei_main/button_allselect") != null, 60, Play.FrameMs));
				// the list, rebuilt while the detail showed, answers: the next material is picked from it (100 × level 4)
				Assert.True(Play.TapWhenShown(Combine + "monster_gousei_main/button_allselect"));
				Assert.True(Play.TapWhenShown(Combine + "ListView/003"));
				Assert.True(Play.TapWhenShown(Play.Gui + "CommonView/title/button_determine"));
				Assert.True(Frames.RunUntil(() => Host.Program.Screen().Contains(Combine + "monster_gousei_main/WindowCoinExp/labelCoin \"400\""), 60, Play.FrameMs));

				UserMonsterData.Info baseMonster = UserMonsterData.GetMonster(3);
				Assert.Equal(4, baseMonster.level);
				Assert.Equal(100, baseMonster.exp);
				Assert.Equal(2u, baseMonster.skillLvUse);
				Assert.Equal(4, UserMonsterData.NumMonsters);
				Assert.Equal(money - 302u, UserData.Money);
				Assert.Equal("ModeQuest", scenes.CurrentScene.GetType().Name);

				// the server's monster 3, as GetMonsterData answers it
				JsonElement stored = Play.ServerAnswer(UserMonsterData.apiName).GetProperty("monsterList").EnumerateArray().First(m => m.GetProperty("id").GetInt64() == 3);
				Assert.Equal(2, stored.GetProperty("skillLvUse").GetInt64());
			}
		}

		/// <summary>
		/// The monster menu's sale, from the home screen: a monster outside every team is checked in
		/// the list and sold; SellMonster answers the price and the monsters left, and the list and
		/// the coins show them.
		/// </summary>
		[Fact]
		public void SaleRemovesTheMonsterAndPaysItsPrice()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				Play.Start(server);
				Assert.True(Play.ToHome());

				Assert.True(Play.TapWhenShown(Play.Gui + "CommonView/menu/button_monster"));
				Assert.True(Play.TapWhenShown(Play.Gui + "uiTop_MonsterTop/SystemMenuListView/Sell"));
				Assert.True(Play.TapWhenShown(Sell + "ListView/004"));
				uint money = UserData.Money;
				Assert.True(Play.TapWhenShown(Play.Gui + "CommonView/title/button_determine"));
				Assert.True(Play.TapWhenShown(Play.Gui + "MonsterSell/DialogPanel/button01"));

				Assert.True(Frames.RunUntil(() => UserMonsterData.NumMonsters == 4, 60, Play.FrameMs));
				Assert.Null(UserMonsterData.GetMonster(4));
				Assert.Equal(money + 50u, UserData.Money);
				Assert.True(Frames.RunUntil(() => Host.Program.Resolve(Sell + "monster_select/Label") != null
					&& Host.Program.Screen().Contains(Sell + "monster_select/Label \"4/100\""), 60, Play.FrameMs));
			}
		}

		/// <summary>
		/// The monster menu's material evolution, from the home screen: the special material (monster 4)
		/// is picked; its evolution (base monster 1 and one monster 2, both outside every team) is
		/// confirmed in its dialog, EvolutionCombineMonster answers and the result dialog shows; the base
		/// is now monster 4, the material is gone and the coins are paid.
		/// </summary>
		[Fact]
		public void MaterialEvolutionIsConfirmedAndTurnsTheBaseIntoTheMaterialMonster()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				Play.Start(server);
				Assert.True(Play.ToHome());

				Assert.True(Play.TapWhenShown(Play.Gui + "CommonView/menu/button_monster"));
				Assert.True(Play.TapWhenShown(Play.Gui + "uiTop_MonsterTop/SystemMenuListView/Evolution material"));
				// the count the player has (after a colour mark while the player can make it)
				Func<string, bool> possessed = count => Host.Program.Screen().Split('\n').Any(line => line.StartsWith(Material + "004/possessed ") && line.EndsWith(count + "\""));
				Assert.True(Frames.RunUntil(() => possessed("0"), 60, Play.FrameMs));
				uint money = UserData.Money;
				Assert.True(Play.TapWhenShown(Material + "004"));
				Assert.True(Play.TapWhenShown(Play.Gui + "MaterialCombineConfirm/DialogPanel/button01"));
				Assert.True(Play.TapWhenShown(Play.Gui + "MaterialCombineResult/DialogPanel/button00"));

				Assert.True(Frames.RunUntil(() => possessed("1"), 60, Play.FrameMs));
				Assert.Equal(4u, UserMonsterData.GetMonster(4).monsterId);
				Assert.Null(UserMonsterData.GetMonster(5));
				Assert.Equal(money - 300u, UserData.Money);
			}
		}

		/// <summary>
		/// The material evolution's list sorted again keeps its clip window: a second sort leaves the
		/// window where the first one put it.
		/// </summary>
		[Fact]
		public void MaterialListSortedAgainKeepsItsClipWindow()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				Play.Start(server);
				Assert.True(Play.ToHome());

				Assert.Null(Play.TapInTurn("CommonView/menu/button_monster", "uiTop_MonsterTop/SystemMenuListView/Evolution material"));
				Assert.True(Frames.RunUntil(() => Host.Program.Screen().Contains(Material + "004/"), 60, Play.FrameMs));
				MonsterListView list = UnityEngine.Object.FindObjectOfType<MaterialEvolutionList>().GetComponent<MonsterListView>();
				Vector4 clip = list.ClipRange;
				list.execSort();
				Assert.Equal(clip, list.ClipRange);
			}
		}

		/// <summary>
		/// The monster menu's evolution, from the home screen: the evolution list's first row (monster 1,
		/// in the team, whose one material, another monster 1 outside every team, is at hand) is opened,
		/// the evolution is confirmed, EvolutionCombineMonster answers and the result detail shows the
		/// evolved monster. On the server the base is now monster 6 and the material is gone, and the
		/// coins are paid.
		/// </summary>
		[Fact]
		public void EvolutionTurnsTheBaseIntoItsEvolvedMonsterAndUsesUpTheMaterial()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				Play.Start(server);
				Assert.True(Play.ToHome());

				Assert.Null(Play.TapInTurn("CommonView/menu/button_monster", "uiTop_MonsterTop/SystemMenuListView/Evolution",
					"tutorialEvolutionStep1/DialogPanel/button00"));
				uint money = UserData.Money;
				Assert.True(Play.TapWhenShown(Evolution + "EvolutionListView/000"));
				Assert.Null(Play.TapInTurn("tutorialEvolutionStep2/DialogPanel/button00", "CommonView/title/button_determine",
					"doYouCompose/DialogPanel/button01"));
				Assert.True(Frames.RunUntil(() => Host.Program.Screen().Contains(Play.Gui + "monster_detail/name \"Monster 6\""), 60, Play.FrameMs));
				Assert.Equal(money - 500u, UserData.Money);

				// the server's monsters, as GetMonsterData answers them
				var monsters = new System.Collections.Generic.Dictionary<long, long>();
				foreach (JsonElement m in Play.ServerAnswer(UserMonsterData.apiName).GetProperty("monsterList").EnumerateArray())
				{
					monsters[m.GetProperty("id").GetInt64()] = m.GetProperty("monsterId").GetInt64();
				}
				Assert.Equal(6, monsters[1]);
				Assert.False(monsters.ContainsKey(4));
				Assert.Equal(4, monsters.Count);
			}
		}

		/// <summary>
		/// The monster menu's team edit, from the home screen: a monster outside the team (monster 5) is
		/// picked for the empty slot 4 and the cost follows; monster 1 is taken out of slot 2 with the
		/// select list's remove button; Return saves the team (ChangeDeck), and the server's deck is the new one.
		/// </summary>
		[Fact]
		public void TeamEditPlacesAMonsterAndTheServerKeepsTheTeam()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				Play.Start(server);
				Assert.True(Play.ToHome());

				Func<string, bool> cost = text => Host.Program.Screen().Contains(Edit + "monsterEdit/monster_formation/status/cost \"" + text + "\"");
				Assert.Null(Play.TapInTurn("CommonView/menu/button_monster", "uiTop_MonsterTop/SystemMenuListView/Team"));
				Assert.True(Frames.RunUntil(() => cost("11/30"), 60, Play.FrameMs));
				Assert.True(Play.TapWhenShown(Edit + "monsterEdit/monster_formation/main_monster4"));
				Assert.True(Play.TapWhenShown(Edit + "ListView/000"));
				Assert.True(Frames.RunUntil(() => cost("14/30"), 60, Play.FrameMs));
				Assert.True(Play.TapWhenShown(Edit + "monsterEdit/monster_formation/main_monster2"));
				Assert.True(Play.TapWhenShown(Edit + "monster_select/button_left"));
				Assert.True(Frames.RunUntil(() => cost("11/30"), 60, Play.FrameMs));
				Assert.Null(Play.TapInTurn("CommonView/title/button_return", "editFormationSave/DialogPanel/button01"));
				Assert.True(Frames.RunUntil(() => Host.Program.Resolve(Play.Gui + "uiTop_MonsterTop/SystemMenuListView/Team") != null, 60, Play.FrameMs));

				// the server's deck, as GetUserData answers it
				JsonElement deck = Play.ServerAnswer(UserData.apiName).GetProperty("deckList")[0];
				Assert.Equal(new long[] { 3, 0, 2, 5, 0, 0, 0, 0 }, Enumerable.Range(1, 8).Select(i => deck.GetProperty("deck" + i).GetInt64()));
			}
		}

		/// <summary>
		/// The monster lists' sort dialog, from the team edit's select list: the level key is picked, the
		/// list is sorted again (the level 3 monster first) and the key is kept for the other lists.
		/// </summary>
		[Fact]
		public void SortDialogSortsTheListByTheKeyPicked()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				Play.Start(server);
				Assert.True(Play.ToHome());

				Assert.Null(Play.TapInTurn("CommonView/menu/button_monster", "uiTop_MonsterTop/SystemMenuListView/Team",
					"uiTop_MonsterTop/uiTop_MonsterEdit/monsterEdit/monster_formation/main_monster4"));
				Assert.True(Frames.RunUntil(() => Host.Program.Screen().Contains(Edit + "ListView/000/attribute [attribute_water]"), 60, Play.FrameMs));
				Assert.Null(Play.TapInTurn("uiTop_MonsterTop/uiTop_MonsterEdit/monster_select/button_sort", "DialogSort/button_lv"));
				Assert.True(Frames.RunUntil(() => Host.Program.Screen().Contains(Edit + "ListView/000/attribute [attribute_ground]"), 60, Play.FrameMs));

				Assert.Null(Play.TapInTurn("CommonView/title/button_return", "CommonView/title/button_return", "uiTop_MonsterTop/SystemMenuListView/Sell"));
				Assert.True(Frames.RunUntil(() => Host.Program.Screen().Contains(Sell + "monster_select/button_sort/Label \"sortByLv\""), 60, Play.FrameMs));
			}
		}
	}
}
