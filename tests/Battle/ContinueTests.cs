using System;
using System.IO;
using System.Linq;
using Tests.Support;
using UnityEngine;
using Xunit;

namespace Tests.Battle
{
	public class ContinueTests
	{
		private const string Gui = Play.Gui;

		// home -> quest -> its first mission -> a helper -> the deck check -> the quest battle
		private static bool ToBattle(SceneController scenes)
		{
			return Play.TapWhenShown(Gui + "uiTop_HomeTop/HomeWidget_Quest/Home/WidgetQuest")
				&& Play.TapWhenShown(Gui + "uiTop_QuestTop/QuestMap/MAP_000/rootNode/iconNode/node01")
				&& Play.TapWhenShown(Gui + "uiTop_QuestTop/MissionListView/")
				&& Play.TapWhenShown(Gui + "uiTop_QuestTop/HelperListView/000/select_button")
				&& Play.TapWhenShown(Gui + "Help/HelpBase/DialogPanel/return")
				&& Play.TapWhenShown(Gui + "tutorialQuestDeckCheck/DialogPanel/button00")
				&& Play.TapWhenShown(Gui + "CommonView/title/button_determine")
				&& Frames.RunUntil(() => scenes.CurrentScene is ModeObnerixQuest
					&& ((ModeObnerixQuest)scenes.CurrentScene).MainTurn == ModeObnerixQuest.Turn.Battle_e, 60, Play.FrameMs);
		}

		// pieces hard-dropped where they fall: the field tops out again and again and, with the enemies' attacks, the hero falls
		private static bool Lose(string until)
		{
			int frame = 0;
			return Frames.RunUntil(() =>
			{
				if (0 == ++frame % 2) EngineHost.PressKey(KeyCode.UpArrow);
				else EngineHost.ReleaseKey(KeyCode.UpArrow);
				Host.Program.Tap(Gui + "tutorialTopOut/DialogPanel/button00");
				return Host.Program.Resolve(until) != null;
			}, 240, Play.FrameMs);
		}

		/// <summary>
		/// A lost quest battle continued: the field tops out until the hero's HP is gone, the
		/// continue dialog offers to go on for crystals, ContinueBattle pays them to the server, and
		/// the hero revives to fight on: a hard-dropped piece locks on the field, and the battle is
		/// then given up from the pause menu to the quest screen.
		/// </summary>
		[Fact]
		public void LostBattleIsContinuedForCrystals()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				SceneController scenes = Play.Start(server);
				Assert.True(Play.ToHome());
				Assert.True(ToBattle(scenes));
				ModeObnerixQuest mode = (ModeObnerixQuest)scenes.CurrentScene;
				BattleQuest battle = mode.GetComponentInChildren<BattleQuest>();
				uint crystals = UserData.ClippedPaidPoint;

				string offer = Gui + "doYouContinueWithRequireCountWithCurrentCount/DialogPanel/";
				Assert.True(Lose(offer + "button01"));
				Assert.Equal(0u, battle.HeroHP);
				Assert.True(Play.TapWhenShown(offer + "button01"));
				Assert.True(Frames.RunUntil(() => mode.MainTurn == ModeObnerixQuest.Turn.Battle_e && 0 < battle.HeroHP, 60, Play.FrameMs));
				Assert.Equal(crystals - 5, UserData.ClippedPaidPoint);

				// play goes on: a piece hard-dropped locks on the field
				ObnerixMain main = ObnerixMainAccessor.Main;
				int blocks = Blocks(main), frame = 0;
				Assert.True(Frames.RunUntil(() =>
				{
					if (0 == ++frame % 2) EngineHost.PressKey(KeyCode.UpArrow);
					else EngineHost.ReleaseKey(KeyCode.UpArrow);
					return Blocks(main) != blocks;
				}, 30, Play.FrameMs));
				EngineHost.ReleaseKey(KeyCode.UpArrow);
				Assert.Null(Play.TapInTurn("ObnerixMainPanel/pauseButton", "PauseMenu/DialogPanel/button00", "doYouRetire/DialogPanel/button01"));
				Assert.True(Frames.RunUntil(() => scenes.CurrentScene is ModeQuest
					&& Host.Program.Resolve(Gui + "uiTop_QuestTop/MissionListView/") != null, 60, Play.FrameMs));
				Assert.Equal(0, UserData.BattleId);
			}
		}

		/// <summary>
		/// A quest battle given up from the pause menu: first the option window (the battle's
		/// option button) switches the battle speed, which the options keep, and its return lets
		/// the battle go on; the pause menu's retire asks doYouRetire, whose "no" lets the battle go
		/// on; asked again and confirmed, EndBattle ends the battle at the server and the quest
		/// screen's missions show again.
		/// </summary>
		[Fact]
		public void QuestBattleIsGivenUpFromThePauseMenu()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				SceneController scenes = Play.Start(server);
				Assert.True(Play.ToHome());
				Assert.True(ToBattle(scenes));
				ModeObnerixQuest mode = (ModeObnerixQuest)scenes.CurrentScene;
				ObnerixMain main = ObnerixMainAccessor.Main;
				Assert.NotEqual(0, UserData.BattleId);

				string pause = Gui + "ObnerixMainPanel/pauseButton", retire = Gui + "doYouRetire/DialogPanel/";
				Assert.False(SystemData.Option.battleSpeed);
				Assert.Null(Play.TapInTurn("ObnerixMainPanel/pauseMenuOptionButton", "ObnerixMainPanel/DialogGameOption/Window/button_BS_fast",
					"ObnerixMainPanel/DialogGameOption/button_return"));
				Assert.True(Frames.RunUntil(() => !main.isPause && main.IsDropEnableFalling, 60, Play.FrameMs));
				Assert.True(SystemData.Option.battleSpeed);

				Assert.True(Play.TapWhenShown(pause));
				Assert.True(Play.TapWhenShown(Gui + "PauseMenu/DialogPanel/button00"));
				Assert.True(Play.TapWhenShown(retire + "button00"));
				// the count down after the pause, then the pieces fall again
				Assert.True(Frames.RunUntil(() => !main.isPause && main.IsDropEnableFalling, 60, Play.FrameMs));
				Assert.Equal(ModeObnerixQuest.Turn.Battle_e, mode.MainTurn);

				Assert.True(Play.TapWhenShown(pause));
				Assert.True(Play.TapWhenShown(Gui + "PauseMenu/DialogPanel/button00"));
				Assert.True(Play.TapWhenShown(retire + "button01"));
				Assert.True(Frames.RunUntil(() => scenes.CurrentScene is ModeQuest
					&& Host.Program.Resolve(Gui + "uiTop_QuestTop/MissionListView/") != null, 60, Play.FrameMs));
				Assert.Equal(0, UserData.BattleId);
			}
		}

		/// <summary>
		/// Stamina recovered for crystals: with one stamina left, choosing a mission that costs three
		/// offers the recovery, RecoveryStamina asks its cost and buys it from the server, and the
		/// quest screen goes on to the helpers with the stamina full and the crystals taken.
		/// </summary>
		[Fact]
		public void ShortStaminaIsRecoveredForCrystals()
		{
			string seed = Path.Combine(Path.GetTempPath(), "obnerix-stamina-" + Guid.NewGuid().ToString("N") + ".json");
			File.WriteAllText(seed, File.ReadAllText(Path.Combine(Host.StartupScene.FindRepo(), "stubs", "GameServer", "gamedata.json"))
				.Replace("\"nowStamina\": 20,", "\"nowStamina\": 1,")
				.Replace("\"lastUpdateStaminaDate\": \"2020-01-01 00:00:00\"", "\"lastUpdateStaminaDate\": \"" + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + "\""));
			using (GameServerProcess server = new GameServerProcess("--data \"" + seed + "\""))
			{
				SceneController scenes = Play.Start(server);
				Assert.True(Play.ToHome());
				Assert.Equal(1u, UserData.NowStamina);
				uint crystals = UserData.ClippedPaidPoint;
				Assert.Null(Play.TapInTurn("uiTop_HomeTop/HomeWidget_Quest/Home/WidgetQuest",
					"uiTop_QuestTop/QuestMap/MAP_000/rootNode/iconNode/node01", "uiTop_QuestTop/MissionListView/",
					"errQuestNotStartCauseNoStaminaCancelOK/DialogPanel/button01", "doYouHeal/DialogPanel/button01",
					"fullHeal/DialogPanel/button00"));
				Assert.True(Frames.RunUntil(() => Host.Program.Resolve(Gui + "uiTop_QuestTop/HelperListView/000/select_button") != null, 60, Play.FrameMs));
				Assert.Equal(UserData.MaxStamina, UserData.NowStamina);
				Assert.Equal(crystals - 5, UserData.ClippedPaidPoint);
			}
			File.Delete(seed);
		}

		/// <summary>
		/// A quest battle resumed after the game was quit in it: the battle saved as it went, and on
		/// the next start Boot finds the save, ResumeBattle loads it and the battle goes on where it
		/// stopped, with the same battle, hero HP and pieces on the field.
		/// </summary>
		[Fact]
		public void QuitBattleIsResumedOnTheNextStart()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				SceneController scenes = Play.Start(server);
				Assert.True(Play.ToHome());
				Assert.True(ToBattle(scenes));
				ModeObnerixQuest mode = (ModeObnerixQuest)scenes.CurrentScene;
				ObnerixMain main = ObnerixMainAccessor.Main;
				// a few pieces hard-dropped, then a second's rest for the battle to save itself
				int frame = 0, idle = 0;
				Assert.True(Frames.RunUntil(() =>
				{
					if (0 == ++frame % 2 && Blocks(main) < 8) EngineHost.PressKey(KeyCode.UpArrow);
					else EngineHost.ReleaseKey(KeyCode.UpArrow);
					return 8 <= Blocks(main) && 60 < ++idle;
				}, 60, Play.FrameMs));
				int battleId = UserData.BattleId;
				int blocks = Blocks(main);
				uint hp = mode.GetComponentInChildren<BattleQuest>().HeroHP;
				Assert.True(0 < blocks);

				// the game is quit and started again on the same device
				string save = EngineHost.PersistentDataPath;
				EngineHost.Reset();
				EngineHost.FixedFrameDelta = 0f;
				Frames.NewProcess();
				Host.StartupScene.Build(server.BaseUrl, save);
				scenes = AccessInstance<Configure>.accessGO().GetComponent<SceneController>();
				Assert.True(Frames.RunUntil(() => scenes.CurrentScene is ModeObnerixQuest
					&& ((ModeObnerixQuest)scenes.CurrentScene).MainTurn == ModeObnerixQuest.Turn.Battle_e, 60, Play.FrameMs));
				mode = (ModeObnerixQuest)scenes.CurrentScene;
				Assert.True(mode.isResumeBattle);
				Assert.Equal(battleId, BattleInfo.Param.BattleId);
				Assert.Equal(blocks, Blocks(ObnerixMainAccessor.Main));
				Assert.Equal(hp, mode.GetComponentInChildren<BattleQuest>().HeroHP);
			}
		}

		// the blocks standing on the field
		private static int Blocks(ObnerixMain main)
		{
			return main.Field_buf.Cast<ObnerixBase.ObnerixField>().Count(cell => cell != null && cell.color >= 0);
		}
	}
}
