/*
 * Plays a fresh game from the start-up scene into a quest battle, wins it, then stops the server
 * so the result cannot be sent, and taps through the dialogs that follow. Seeding both random
 * generators once the quest reaches its first scenario check keeps the puzzle play repeatable.
 */
using DRASANEX.ObnerixCore;
using Tests.Battle;
using Tests.Support;
using UnityEngine;
using Xunit;

namespace Tests.Data
{
	public class ErrorDialogTests
	{
		/// <summary>
		/// A won battle whose result cannot be sent: EndBattle's lost connection asks to retry or
		/// cancel; cancelling a win asks first whether to leave without the result, where no asks
		/// to retry again and yes leaves the battle for the title.
		/// </summary>
		[Fact]
		public void WonBattleWhoseResultCannotBeSentAsksBeforeLeavingIt()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				string save = Frames.Fresh();
				Frames.NewProcess();
				Host.StartupScene.Build(server.BaseUrl, save);
				SceneController scenes = AccessInstance<Configure>.accessGO().GetComponent<SceneController>();
				Assert.True(Frames.RunUntil(() => Host.Program.Resolve(Play.Gui + "termsOfService/DialogPanel/Terms/button_agree") != null, 60, 10));
				new GameObject("BattleEntry").AddComponent<BattleEntry>();
				Assert.True(Frames.RunUntil(() => scenes.CurrentScene is ModeObnerixQuest, 60, 10));
				ModeObnerixQuest mode = (ModeObnerixQuest)scenes.CurrentScene;
				Assert.True(Frames.RunUntil(() => mode.MainTurn == ModeObnerixQuest.Turn.FirstScenarioCheck_e));
				RandomGenerator.Initialize(7u);
				UnityEngine.Random.InitState(7);
				Assert.True(Frames.RunUntil(() => mode.MainTurn == ModeObnerixQuest.Turn.Battle_e));
				ObnerixMain main = ObnerixMainAccessor.Main;
				PuzzlePlayer player = new PuzzlePlayer(main);
				// Steps the puzzle player each frame until the quest is cleared or the board tops
				// out; the next assert rejects a top-out.
				Assert.True(Frames.RunUntil(() =>
				{
					player.Step();
					return mode.MainTurn == ModeObnerixQuest.Turn.Quest_Clear_End_e || main.getEngineState() == ObnerixCore.State.stateTopOut;
				}, 120));
				Assert.Equal(ModeObnerixQuest.Turn.Quest_Clear_End_e, mode.MainTurn);
				// Stopping the server here means sending the win fails with a lost connection.
				server.Dispose();

				Assert.True(Play.TapWhenShown(Play.Gui + "Tips/DialogPanel/button00"));
				string waitMinute = Play.Gui + "waitMinute/DialogPanel/", leave = Play.Gui + "errMesEndBattleYesNo/DialogPanel/";
				// button00 cancels the retry dialog, which for a win opens the leave question.
				Assert.True(Play.TapWhenShown(waitMinute + "button00"));
				// Answering no brings the retry dialog back.
				Assert.True(Play.TapWhenShown(leave + "button00"));
				Assert.True(Play.TapWhenShown(waitMinute + "button00"));
				Assert.Same(mode, scenes.CurrentScene);
				// Answering yes leaves the battle.
				Assert.True(Play.TapWhenShown(leave + "button01"));
				Assert.True(Frames.RunUntil(() => scenes.CurrentScene is Boot, 60, Play.FrameMs));
			}
		}
	}
}
