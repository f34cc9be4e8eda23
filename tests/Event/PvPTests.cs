using System;
using System.IO;
using DRASANEX.ObnerixCore;
using Tests.Battle;
using Tests.Support;
using Xunit;

namespace Tests.Event
{
	public class PvPTests
	{
		private const string Gui = Play.Gui;

		/// <summary>
		/// The PvP event from the quest screen: its map node opens the arena list, an arena the
		/// opponents GetPvPMatchingList picked, and the deck check of both decks starts the battle
		/// (StartPvPBattle, the arena's stamina taken); the battle against the opponent's deck is
		/// fought with the engine's keys until the opponent falls, EndPvPBattle sends the win, the
		/// server pays its ranking and battle points and money, and the PvP result screen shows
		/// what it answered.
		/// </summary>
		[Fact]
		public void PvPBattleIsWonAndItsPointsReachTheServerAndTheResultScreen()
		{
			using (GameServerProcess server = new GameServerProcess("--event pvp"))
			{
				SceneController scenes = Play.Start(server);
				Assert.True(Play.ToHome());
				Assert.Null(Play.TapInTurn("CommonView/menu/button_quest", "uiTop_QuestTop/QuestMap/MAP_000/node_battle",
					"uiTop_ObneRix.Event.PvPEventTop/ListView/000", "uiTop_ObneRix.Event.PvPSelectOpponent/ListView/002"));
				string deckCheck = Gui + "uiTop_ObneRix.Event.PvPQuestDeckCheck/PvPDeckCheck/deck_opponent/";
				Assert.True(Frames.RunUntil(() => Host.Program.Screen().Contains(deckCheck + "nickname \"Stranger\""), 60, Play.FrameMs));
				uint stamina = UserData.NowStamina;
				Assert.True(Play.TapWhenShown(Gui + "CommonView/title/button_determine"));

				// the battle seeds its numbers from the clock once loaded: fixed seeds instead
				Assert.True(Frames.RunUntil(() => scenes.CurrentScene is ModeObnerixQuestPvP, 60, Play.FrameMs));
				ModeObnerixQuestPvP mode = (ModeObnerixQuestPvP)scenes.CurrentScene;
				Assert.Equal(stamina - 2, UserData.NowStamina);
				Assert.True(Frames.RunUntil(() => mode.MainTurn == ModeObnerixQuest.Turn.QuestStart_e));
				RandomGenerator.Initialize(7u);
				UnityEngine.Random.InitState(7);
				Assert.True(Frames.RunUntil(() => mode.MainTurn == ModeObnerixQuest.Turn.Battle_e));
				ObnerixMain main = ObnerixMainAccessor.Main;
				BattleQuestPvP battle = mode.GetComponentInChildren<BattleQuestPvP>();
				PuzzlePlayer player = new PuzzlePlayer(main);
				uint money = UserData.GetStatus().money;
				Assert.True(Frames.RunUntil(() =>
				{
					player.Step();
					return mode.MainTurn == ModeObnerixQuest.Turn.Quest_Clear_End_e || main.getEngineState() == ObnerixCore.State.stateTopOut;
				}, 180));
				Assert.Equal(ModeObnerixQuest.Turn.Quest_Clear_End_e, mode.MainTurn);
				Assert.True(0 < battle.HeroHP);

				// the tips after the win, then EndPvPBattle and the PvP result: the win's money and points, as the server paid them
				Assert.True(Frames.RunUntil(() => Host.Program.Tap(Gui + "Tips/DialogPanel/button00"), 60, Play.FrameMs));
				Assert.True(Frames.RunUntil(() => scenes.CurrentScene is ModeQuest && null != scenes.CurrentScene.GetComponentInChildren<ResultPvP>(), 60, Play.FrameMs));
				Assert.Equal(money + 200, UserData.GetStatus().money);
				string result = Gui + "uiTop_ResultPvP/Event/PvP/PvPResult/";
				Assert.True(Frames.RunUntil(() => Host.Program.Screen().Contains(result + "Reward/GoldV \"200\""), 60, Play.FrameMs));
				// the ranking points: 1000 held, 30 won; the battle points: 100 won, 100 more to the next reward
				Assert.True(Play.TapWhenShown(Gui + "CommonView/title/button_determine"));
				Assert.True(Frames.RunUntil(() => Host.Program.Screen().Contains(result + "Score/GetRankingPoint/point \"+30\"")
					&& Host.Program.Screen().Contains(result + "Score/NowRankingPoint/point \"1030\"")
					&& Host.Program.Screen().Contains(result + "Score/GetScore/point \"100\""), 60, Play.FrameMs));
			}
		}

		/// <summary>
		/// A lost PvP battle given up: with a short time limit the opponent's turns bring the hero
		/// down, and the continue dialog offers to go on for crystals; giving up asks to confirm,
		/// whose first answer goes back to the offer; confirmed, EndPvPBattle sends the loss and
		/// the PvP result screen shows the ranking points lost and the give-up's battle points
		/// (retireBp); closed, it goes back to the PvP event top with the points the server counted,
		/// not to the title (the opponent's deck gave the battle no dummy monster).
		/// </summary>
		[Fact]
		public void LostPvPBattleIsGivenUpAndItsLossReachesTheResultScreen()
		{
			using (GameServerProcess server = new GameServerProcess("--event pvp"))
			{
				SceneController scenes = Play.Start(server);
				Assert.True(Play.ToHome());
				Assert.Null(Play.TapInTurn("CommonView/menu/button_quest", "uiTop_QuestTop/QuestMap/MAP_000/node_battle",
					"uiTop_ObneRix.Event.PvPEventTop/ListView/000", "uiTop_ObneRix.Event.PvPSelectOpponent/ListView/000",
					"CommonView/title/button_determine"));
				Assert.True(Frames.RunUntil(() => scenes.CurrentScene is ModeObnerixQuestPvP, 60, Play.FrameMs));
				ModeObnerixQuestPvP mode = (ModeObnerixQuestPvP)scenes.CurrentScene;
				Assert.True(Frames.RunUntil(() => mode.MainTurn == ModeObnerixQuest.Turn.Battle_e));
				ObnerixMain main = ObnerixMainAccessor.Main;
				Assert.True(Frames.RunUntil(() => main.getEngineState() == ObnerixCore.State.stateFalling));
				main.setMaxBattleTimer(1f);

				string offer = Gui + "doYouContinuePvP/DialogPanel/", retire = Gui + "doYouRetirePvPWhenGameOver/DialogPanel/";
				Assert.True(Frames.RunUntil(() => Host.Program.Resolve(offer + "button00") != null, 120, Play.FrameMs));
				Assert.Equal(0u, mode.GetComponentInChildren<BattleQuestPvP>().HeroHP);
				Assert.True(Play.TapWhenShown(offer + "button00"));
				Assert.True(Play.TapWhenShown(retire + "button00"));
				Assert.True(Play.TapWhenShown(offer + "button00"));
				Assert.True(Play.TapWhenShown(retire + "button01"));

				// EndPvPBattle's loss: 1000 ranking points held, 10 lost; the give-up's 10 battle points won
				Assert.True(Frames.RunUntil(() => scenes.CurrentScene is ModeQuest && null != scenes.CurrentScene.GetComponentInChildren<ResultPvP>(), 60, Play.FrameMs));
				string result = Gui + "uiTop_ResultPvP/Event/PvP/PvPResult/";
				Assert.True(Play.TapWhenShown(Gui + "CommonView/title/button_determine"));
				Assert.True(Frames.RunUntil(() => Host.Program.Screen().Contains(result + "Score/GetRankingPoint/point \"-10\"")
					&& Host.Program.Screen().Contains(result + "Score/NowRankingPoint/point \"990\"")
					&& Host.Program.Screen().Contains(result + "Score/GetScore/point \"10\""), 60, Play.FrameMs));

				// the result closed: the PvP event top with the server's points, not the title
				Assert.True(Play.TapWhenShown(Gui + "CommonView/title/button_determine"));
				string info = Gui + "uiTop_ObneRix.Event.PvPEventTop/Event_MyInformation/";
				Assert.True(Frames.RunUntil(() => Host.Program.Screen().Contains(info + "count_top \"990unitOfRankingPoint\"")
					&& Host.Program.Screen().Contains(info + "count_center \"10unitOfBattlePoint\""), 60, Play.FrameMs));
				Assert.Null(Host.Program.Resolve(Gui + "updateToTitle"));
			}
		}

		/// <summary>
		/// The PvP battle's time limit: when the battle timer runs out (BattleTimer sends the
		/// time-up, ObnerixMain.TimeupProcess answers it) with no stack to release, the opponent
		/// takes its turn, and after it the board falls again and the timer restarts, turn after
		/// turn, rather than the board staying stopped. A time-up with a line in the stock
		/// releases it (TopOutAttack): the stock's attack reaches the opponent.
		/// </summary>
		[Fact]
		public void PvPBattleGoesOnWhenItsTimeRunsOut()
		{
			// an arena where the hero takes a tenth of the damage: the opponent's turns do not bring it down within the test
			string seed = Path.Combine(Path.GetTempPath(), "obnerix-pvp-" + Guid.NewGuid().ToString("N") + ".json");
			File.WriteAllText(seed, File.ReadAllText(Path.Combine(Host.StartupScene.FindRepo(), "stubs", "GameServer", "gamedata.json"))
				.Replace("\"dmgRate\": 1.0,", "\"dmgRate\": 0.1,"));
			using (GameServerProcess server = new GameServerProcess("--event pvp --data \"" + seed + "\""))
			{
				SceneController scenes = Play.Start(server);
				Assert.True(Play.ToHome());
				Assert.Null(Play.TapInTurn("CommonView/menu/button_quest", "uiTop_QuestTop/QuestMap/MAP_000/node_battle",
					"uiTop_ObneRix.Event.PvPEventTop/ListView/000", "uiTop_ObneRix.Event.PvPSelectOpponent/ListView/000",
					"CommonView/title/button_determine"));
				Assert.True(Frames.RunUntil(() => scenes.CurrentScene is ModeObnerixQuestPvP, 60, Play.FrameMs));
				ModeObnerixQuestPvP mode = (ModeObnerixQuestPvP)scenes.CurrentScene;
				Assert.True(Frames.RunUntil(() => mode.MainTurn == ModeObnerixQuest.Turn.Battle_e));
				ObnerixMain main = ObnerixMainAccessor.Main;
				BattleQuestPvP battle = mode.GetComponentInChildren<BattleQuestPvP>();
				Assert.True(main.isBattleTimerMode());
				Assert.True(Frames.RunUntil(() => main.getEngineState() == ObnerixCore.State.stateFalling));
				// a short limit: each time-up with no stack stops the board for the opponent's turn, after which it falls again
				main.setMaxBattleTimer(2f);
				for (int turn = 0; turn < 3; turn++)
				{
					Assert.True(Frames.RunUntil(() => main.getEngineState() == ObnerixCore.State.statePause, 20));
					Assert.True(Frames.RunUntil(() => battle.State == BattleQuest.Battle.Idle_e && main.getEngineState() == ObnerixCore.State.stateFalling, 20));
				}

				// lines cleared into the stock with time to spare, then the time runs out with the stock held
				main.setMaxBattleTimer(60f);
				PuzzlePlayer player = new PuzzlePlayer(main);
				Assert.True(Frames.RunUntil(() =>
				{
					player.Step();
					return 1 <= main.getLineStockCount() && main.IsDropEnableFalling;
				}, 60));
				player.Release();
				uint opponentHp = battle.AllEnemyHp;
				main.setMaxBattleTimer(2f);
				bool released = false;
				Assert.True(Frames.RunUntil(() =>
				{
					released |= main.getEngineState() == ObnerixCore.State.stateReleaseLineStack;
					return released && 0 == main.getLineStockCount() && battle.AllEnemyHp < opponentHp;
				}, 20));
				Assert.True(0 < battle.HeroHP);
			}
			File.Delete(seed);
		}
	}
}
