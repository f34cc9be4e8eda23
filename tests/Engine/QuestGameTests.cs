using System.Collections.Generic;
using DRASANEX.ObnerixCore;
using DRASANEX.ObnerixQuest;
using UnityEngine;
using Xunit;

namespace Tests.Engine
{
	/// <summary>
	/// The jobs of the quest engine, built and driven as the battle screen does.
	/// </summary>
	public class QuestGameTests
	{
		/// <summary>
		/// Two I pieces moved to the walls (the second turned half round first) and hard-dropped
		/// fill the bottom row: the line is cleared, reported for the attack and laid down as one
		/// stock row at the bottom.
		/// </summary>
		[Fact]
		public void PlacedPiecesClearALineIntoTheStack()
		{
			BattleScreen screen = BattleScreen.Open(7u);
			screen.Piece(TetriminoId.Type.typeI);
			screen.Key(KeyCode.LeftArrow, 4);
			screen.Key(KeyCode.UpArrow);
			Assert.True(screen.RunToNextPiece());
			Assert.Equal("......../####....", screen.Rows(1, 0));
			Assert.Empty(screen.All<LineClearInfo>(1048));

			screen.Piece(TetriminoId.Type.typeI);
			screen.Key(KeyCode.Keypad1, 2);
			screen.Key(KeyCode.RightArrow, 4);
			screen.Key(KeyCode.UpArrow);
			Assert.True(screen.RunToNextPiece());

			Assert.Equal("......../========", screen.Rows(1, 0));
			Assert.Equal(1, ((QuestMatrix)screen.Engine.Matrix).LineCount);
			LineClearInfo fix = Assert.Single(screen.All<LineClearInfo>(1048));
			Assert.Equal(1, fix.LineCount);
			Assert.Equal((Coloring.ID)TetriminoId.Type.typeI, fix.CurrentColor);
			List<TetriminoLockedDownInfo> locked = screen.All<TetriminoLockedDownInfo>(1038);
			TetriminoResult result = locked[locked.Count - 1].GetTetriminoResult();
			Assert.Equal(1, result.mLineClearedCount);
			Assert.True(result.mHardDropped);
			Assert.Single(screen.All<QuestEngine.CompletionInfo>(1117));
		}

		/// <summary>
		/// A puzzle skill from the battle (ChangeSkillMode with the skill's id) stops the piece,
		/// clears the two lowest rows of the field, lets the rest fall and hands the piece back.
		/// </summary>
		[Fact]
		public void PuzzleSkillFromTheBattleClearsTheBottomRows()
		{
			BattleScreen screen = BattleScreen.Open(11u);
			SkillData.Info skill = new SkillData.Info();
			skill.skillId = 9001;
			skill.effectType1 = (int)SkillData.SkillType.ClearBottom_e;
			skill.effectRandom1 = 2;
			List<SkillData.Info> skills = new List<SkillData.Info>(SkillData.GetAllSkill());
			skills.RemoveAll(info => info.skillId == skill.skillId);
			skills.Add(skill);
			SkillData.Data table = new SkillData.Data();
			table.skillList = skills.ToArray();
			SkillData.InitData(table, false);
			screen.Row(0, 7);
			screen.Row(1, 0);
			screen.Row(2, 3);
			TetriminoId.Type falling = screen.Engine.TetriminoManager.GetTetriminoType();

			ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixMessage.ChangeSkillMode, new PuzzleSkillGenInfo(9001, 2));
			Assert.True(screen.Engine.IsUsingSkill());
			Assert.True(screen.RunUntil(() => screen.Engine.GetState() == ObnerixCore.State.stateFalling));

			Assert.Equal("......../......../###.####", screen.Rows(2, 0));
			Assert.Null(screen.Engine.PuzzleSkillManager.CurrentSkill);
			Assert.Equal(falling, screen.Engine.TetriminoManager.GetTetriminoType());
		}

		/// <summary>
		/// A battle saved while the queue is one short (the AI's hold search takes a piece without
		/// refilling) saves the pieces held, once each and in order, and leaves the queue as it was.
		/// </summary>
		[Fact]
		public void QueueOneShortIsSavedInOrder()
		{
			BattleScreen screen = BattleScreen.Open(5u);
			screen.Engine.Queue.ForceDequeue();
			System.Func<List<int>> held = () =>
			{
				List<int> types = new List<int>();
				QueueIterator<sTetriminoInfo> it = TetriminoQueue.NewIterator(screen.Engine.Queue);
				while (it.HasNext())
				{
					types.Add((int)it.GetNext().tetriminoType);
				}
				return types;
			};
			List<int> before = held();
			PuzzleData.ObnerixPlayInfo playInfo = new PuzzleData.ObnerixPlayInfo();
			screen.Engine.Queue.Save(playInfo);
			Assert.Equal(before, playInfo.queueType.ConvertAll(info => info.type));
			Assert.Equal(before, held());
		}

		/// <summary>
		/// The marathon's and co-op's AI move selectors, torn down with the engine, detach their
		/// evaluators and end without throwing.
		/// </summary>
		[Fact]
		public void AIMoveSelectorsTearDown()
		{
			BattleScreen screen = BattleScreen.Open(3u);
			// their decision trees load through the game's resource manager
			Host.StartupScene.Build("http://127.0.0.1:1/", EngineHost.PersistentDataPath, string.Empty);
			new AIMarathonMoveSelector(screen.Engine).Destruct();
			new AISimpleMoveSelector(screen.Engine).Destruct();
		}
	}
}
