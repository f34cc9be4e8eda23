using System;
using System.Linq;
using DRASANEX.ObnerixCore;
using DRASANEX.ObnerixQuest;
using Tests.Support;
using UnityEngine;
using Xunit;

namespace Tests.Battle
{
	public class QuestBattleTests
	{
		private const string Gui = "/UI_Root/Camera/Anchor/GUI Root/";
		// Requests time out by game time (a fixed 1/30 s a frame here): while the game waits for the
		// server, a frame lasts at least this long.
		private const int FrameMs = 10;

		/// <summary>
		/// The quest battle started as the quest screen starts it, after Boot has logged the player in.
		/// </summary>
		private static ModeObnerixQuest StartQuestBattle(GameServerProcess server)
		{
			string save = Frames.Fresh();
			Frames.NewProcess();
			Host.StartupScene.Build(server.BaseUrl, save);
			SceneController scenes = AccessInstance<Configure>.accessGO().GetComponent<SceneController>();
			// Boot has logged in once it asks for the terms, or shows the title when they were agreed.
			Assert.True(Frames.RunUntil(() => Host.Program.Resolve(Gui + "termsOfService/DialogPanel/Terms/button_agree") != null
				|| Host.Program.Resolve(Gui + "title/TitleMenu/TapToStart") != null, 60, FrameMs));
			new GameObject("BattleEntry").AddComponent<BattleEntry>();
			Assert.True(Frames.RunUntil(() => scenes.CurrentScene is ModeObnerixQuest, 60, FrameMs));
			return (ModeObnerixQuest)scenes.CurrentScene;
		}

		/// <summary>
		/// A story quest battle started as the quest screen starts it, after Boot has logged the
		/// player in: the pieces placed with the engine's keys clear lines into the stock, its
		/// release hurts the enemies, both stages are won, EndBattle is sent and the quest screen
		/// shows the result it answered.
		/// </summary>
		[Fact]
		public void QuestBattleIsWonAndItsRewardReachesTheResultScreen()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				ModeObnerixQuest mode = StartQuestBattle(server);
				SceneController scenes = AccessInstance<Configure>.accessGO().GetComponent<SceneController>();
				UserData.Info before = UserData.GetStatus();
				uint level = before.level, exp = before.exp, money = before.money;
				// the battle seeds its numbers (and so the pieces) from the clock once loaded: fixed seeds instead
				Assert.True(Frames.RunUntil(() => mode.MainTurn == ModeObnerixQuest.Turn.FirstScenarioCheck_e));
				RandomGenerator.Initialize(7u);
				UnityEngine.Random.InitState(7);
				Assert.True(Frames.RunUntil(() => mode.MainTurn == ModeObnerixQuest.Turn.Battle_e));

				ObnerixMain main = ObnerixMainAccessor.Main;
				BattleQuest battle = mode.GetComponentInChildren<BattleQuest>();
				PuzzlePlayer player = new PuzzlePlayer(main);
				uint enemyHp = battle.AllEnemyHp;
				int stock = 0;
				bool hurt = false;
				Assert.True(0 < enemyHp);
				// the leader's frame: its skill's turns left count down with the turns, its gauge fills, its charged skill's icon shows
				Transform leader = Host.Program.Resolve(Gui + "BattlePBase/MonsterFrame").transform;
				UILabel turns = leader.Find("turnLabel").GetComponent<UILabel>();
				UIFilledSprite gauge = leader.Find("SkillGauge").GetComponent<UIFilledSprite>();
				int turnsAtStart = int.Parse(turns.text), fewest = turnsAtStart;
				float filled = gauge.fillAmount;
				bool charged = false;
				Assert.True(turns.enabled && 0f == filled);
				Assert.True(Frames.RunUntil(() =>
				{
					player.Step();
					if (turns.enabled) fewest = Math.Min(fewest, int.Parse(turns.text));
					filled = Math.Max(filled, gauge.fillAmount);
					charged |= leader.Find("skill_icon").GetComponent<UISprite>().enabled;
					stock = Math.Max(stock, main.getLineStockCount());
					hurt |= 0 == mode.stageCount && battle.EnemyModel.Sum(enemy => (long)enemy.HP) < enemyHp;
					return mode.MainTurn == ModeObnerixQuest.Turn.Quest_Clear_End_e || main.getEngineState() == ObnerixCore.State.stateTopOut;
				}, 120));
				Assert.Equal(ModeObnerixQuest.Turn.Quest_Clear_End_e, mode.MainTurn);
				Assert.True(2 <= stock);
				Assert.True(hurt);
				Assert.Equal(1, mode.stageCount);
				Assert.True(0 < battle.HeroHP);
				Assert.True(fewest < turnsAtStart && 0f < filled && charged);

				// the tips after the clear, then EndBattle and back to the quest screen with the result
				Assert.True(Frames.RunUntil(() => Host.Program.Tap(Gui + "Tips/DialogPanel/button00"), 60, FrameMs));
				Assert.True(Frames.RunUntil(() => scenes.CurrentScene is ModeQuest && null != scenes.CurrentScene.GetComponentInChildren<Result>(), 60, FrameMs));
				UserData.Info after = UserData.GetStatus();
				Assert.True(level < after.level && exp < after.exp && money < after.money);
				string reward = Gui + "uiTop_Result/Quest/QuestResult/";
				Assert.True(Frames.RunUntil(() => Host.Program.Screen().Contains(reward + "GoldV \"" + (after.money - money) + "\"")
					&& Host.Program.Screen().Contains(reward + "ExpV \"" + (after.exp - exp) + "\""), 60, FrameMs));
			}
		}

		/// <summary>
		/// A puzzle skill in the quest battle that moves a block (ShiftLeft) flies it over the field
		/// as a mino sprite, which shows, lands the block in the lowest empty cell on the left and
		/// goes, and the piece falls again.
		/// </summary>
		[Fact]
		public void PuzzleSkillFliesItsBlockAsAMinoSpriteThatLands()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				ModeObnerixQuest mode = StartQuestBattle(server);
				Assert.True(Frames.RunUntil(() => mode.MainTurn == ModeObnerixQuest.Turn.Battle_e
					&& ObnerixMainAccessor.Main.getEngineState() == ObnerixCore.State.stateFalling));
				SkillData.Info skill = new SkillData.Info();
				skill.skillId = 9002;
				skill.effectType1 = (int)SkillData.SkillType.ShiftLeft_e;
				skill.effectRandom1 = 1;
				SkillData.Data table = new SkillData.Data();
				table.skillList = SkillData.GetAllSkill().Append(skill).ToArray();
				SkillData.InitData(table, false);
				ObnerixMain main = ObnerixMainAccessor.Main;
				Matrix matrix = main.Engine.Matrix;
				for (int col = 2; col < 8; col++) matrix.AddMinoAt((int)MinoType.Type.normal, col, 0);
				matrix.AddMinoAt((int)MinoType.Type.normal, 7, 1);

				bool shown = false;
				ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixMessage.ChangeSkillMode, new PuzzleSkillGenInfo(9002, 0));
				Assert.True(Frames.RunUntil(() =>
				{
					shown |= Host.Program.Screen().Contains("/MinoSprites/MinoSprite [");
					return shown && main.getEngineState() == ObnerixCore.State.stateFalling;
				}, 20));
				Assert.Equal(0, Singleton<MinoSpriteManager>.GetInstance().MinoSprites);
				Assert.Null(matrix.GetAt(7, 1));
				Assert.NotNull(matrix.GetAt(0, 0));
			}
		}
	}
}
