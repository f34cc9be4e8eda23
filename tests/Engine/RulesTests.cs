using System.Collections.Generic;
using DRASANEX.ObnerixCore;
using DRASANEX.ObnerixQuest;
using UnityEngine;
using Xunit;

namespace Tests.Engine
{
	/// <summary>
	/// The rules the battles rest on, played through the quest engine as the battle screen drives it.
	/// </summary>
	public class RulesTests
	{
		/// <summary>
		/// A T turned upright and pushed to the left wall is kicked one column out when it turns
		/// flat; caged in, a turn either way fails and leaves it where it was.
		/// </summary>
		[Fact]
		public void RotationKicksOffTheWallOrStaysWhenBlocked()
		{
			BattleScreen screen = BattleScreen.Open(3u);
			screen.Piece(TetriminoId.Type.typeT);
			screen.Key(KeyCode.Keypad1);
			screen.Key(KeyCode.LeftArrow, 5);
			Tetrimino t = screen.Engine.TetriminoManager.GetCurrentTetrimino(false);
			Assert.Equal(Orientation.Type.east, t.GetOrientation());
			Assert.Equal(0, t.GetExtremeCoord(Orientation.Type.west));

			screen.Key(KeyCode.Keypad1);
			Assert.Equal(Orientation.Type.south, t.GetOrientation());
			Assert.Equal(0, t.GetExtremeCoord(Orientation.Type.west));
			Assert.Equal(2, t.GetExtremeCoord(Orientation.Type.east));

			int[] before = new int[8];
			t.GetMinoCoords(before);
			int top = t.GetExtremeCoord(Orientation.Type.first);
			for (int row = top - 4; row <= top + 3; row++)
			{
				for (int col = 0; col < 8; col++)
				{
					bool piece = false;
					for (int m = 0; m < 4; m++)
					{
						piece |= before[m * 2] == col && before[m * 2 + 1] == row;
					}
					if (!piece)
					{
						screen.Engine.Matrix.AddMinoAt((int)MinoType.Type.normal, col, row);
					}
				}
			}
			screen.Key(KeyCode.Keypad1);
			screen.Key(KeyCode.Keypad3);
			int[] after = new int[8];
			t.GetMinoCoords(after);
			Assert.Equal(before, after);
			Assert.Equal(Orientation.Type.south, t.GetOrientation());
		}

		/// <summary>
		/// A T dropped upright into a slot and turned in at the bottom clears two lines; with the
		/// overhang making three corners around its centre it is a T-spin, with two it is none.
		/// </summary>
		[Fact]
		public void TSpinByTheCornerRule()
		{
			foreach (bool overhang in new bool[] { true, false })
			{
				BattleScreen screen = BattleScreen.Open(5u);
				screen.Row(0, 3);
				screen.Row(1, 2, 3, 4);
				if (overhang)
				{
					screen.Engine.Matrix.AddMinoAt((int)MinoType.Type.normal, 2, 2);
				}
				screen.Piece(TetriminoId.Type.typeT);
				screen.Key(KeyCode.Keypad1);
				EngineHost.PressKey(KeyCode.DownArrow);
				Assert.True(screen.RunUntil(() => screen.Engine.GetState() == ObnerixCore.State.stateLock));
				EngineHost.ReleaseKey(KeyCode.DownArrow);
				screen.Key(KeyCode.Keypad1);
				Assert.True(screen.RunToNextPiece());

				List<TetriminoLockedDownInfo> locked = screen.All<TetriminoLockedDownInfo>(1038);
				TetriminoResult result = locked[locked.Count - 1].GetTetriminoResult();
				Assert.Equal(2, result.mLineClearedCount);
				Assert.Equal(overhang ? RotationSpecialMove.Type.tSpin : RotationSpecialMove.Type.invalid, result.mRotationSpecialMove);
				Assert.Equal(overhang ? "..#...../========/========" : "......../========/========", screen.Rows(2, 0));
			}
		}

		/// <summary>
		/// Four-line clears in a row count up the combo and the second is back-to-back; a lock
		/// that clears nothing ends the combo (and is no back-to-back move), the next clear starts
		/// it again. The battle screen reads these off each piece's lock-down message.
		/// </summary>
		[Fact]
		public void ComboAndBackToBackAsTheScoreCountsThem()
		{
			BattleScreen screen = BattleScreen.Open(9u);
			foreach (int bottom in new int[] { 0, 4, -1, 8 })
			{
				if (bottom < 0)
				{
					screen.Piece(TetriminoId.Type.typeO);
				}
				else
				{
					for (int row = bottom; row < bottom + 4; row++)
					{
						screen.Row(row, 7);
					}
					screen.Piece(TetriminoId.Type.typeI);
					screen.Key(KeyCode.Keypad1);
					screen.Key(KeyCode.RightArrow, 5);
				}
				screen.Key(KeyCode.UpArrow);
				Assert.True(screen.RunToNextPiece());
			}

			List<TetriminoLockedDownInfo> locked = screen.All<TetriminoLockedDownInfo>(1038);
			Assert.Equal(new int[] { 4, 4, 0, 4 }, locked.ConvertAll(l => l.GetTetriminoResult().mLineClearedCount));
			Assert.Equal(new short[] { 1, 2, 0, 1 }, locked.ConvertAll(l => l.GetComboCount()));
			Assert.True(locked[1].IsABackToBackMove());
			Assert.False(locked[2].IsABackToBackMove());
			Assert.True(locked[3].IsABackToBackMove());
			Assert.Equal(12, ((QuestMatrix)screen.Engine.Matrix).LineCount);
		}

		/// <summary>
		/// A piece locked at the top blocks the next one from coming in: the quest's top-out tells
		/// the battle (which damages the party), clears the placed minos, keeps the stock and
		/// plays on. The first time, the top-out notice is shown and the engine waits for it.
		/// </summary>
		[Fact]
		public void TopOutClearsTheFieldAndPlaysOn()
		{
			foreach (bool noticeSeen in new bool[] { true, false })
			{
				BattleScreen screen = BattleScreen.Open(13u);
				SystemData.Tutorial.topOut = noticeSeen;
				((QuestMatrix)screen.Engine.Matrix).FillLineStack(1, Coloring.ID.lightBlue);
				for (int row = 1; row < 13; row++)
				{
					screen.Row(row, 0);
				}
				screen.Piece(TetriminoId.Type.typeO);
				screen.Key(KeyCode.UpArrow);
				if (!noticeSeen)
				{
					Assert.True(screen.RunUntil(() => screen.Count(1131) > 0));
					screen.Run(30);
					Assert.Equal(ObnerixCore.State.statePause, screen.Engine.GetState());
					Assert.Equal(".#######", screen.Rows(1, 1));
					SystemData.Tutorial.topOut = true;
					screen.Engine.HandleGameAction(1096u, 0);
				}
				Assert.True(screen.RunUntil(() => screen.Engine.GetState() == ObnerixCore.State.stateFalling));

				Assert.Equal(1, screen.Count(1029));
				Assert.Equal("......../......../========", screen.Rows(2, 0));
				Assert.Equal(1, ((QuestMatrix)screen.Engine.Matrix).LineCount);
				Assert.Equal(0, screen.Count(1033));
				Assert.False(screen.Engine.IsGameOver());
			}
		}

		/// <summary>
		/// A hero healed over its max HP (co-op heals up to twice the max) gains nothing from a heal
		/// capped at the max, its own or the one that follows the host's HP: 1500 of 1000 stays 1500.
		/// </summary>
		[Fact]
		public void CappedHealAboveMaxHpLeavesTheHp()
		{
			MonsterModel hero = new GameObject("Hero").AddComponent<MonsterModel>();
			hero.MaxHP = 1000u;
			hero.HP = 1500u;
			hero.OriginalHP = 1500u;
			Assert.Equal(0ul, hero.DoRecovery(100ul));
			Assert.Equal(1500u, hero.HP);
			Assert.Equal(0ul, hero.ForceRecovery(300ul));
			Assert.Equal(1500u, hero.OriginalHP);
			Assert.Equal(1500u, hero.HP);
			Object.Destroy(hero.gameObject);
		}

		/// <summary>
		/// A team skill state's clone keeps its own conditions: one cleared from the clone stays in
		/// the original.
		/// </summary>
		[Fact]
		public void TeamSkillCloneKeepsItsOwnConditions()
		{
			TeamSkillCondition team = new TeamSkillCondition(MonsterModelData.PartyGroup.Hero_e);
			team.conditionList.Add(new TeamCondition.Condition { skillId = 7, condition = 1 });
			TeamSkillCondition clone = team.CloneTeamSkill();
			clone.Clear();
			Assert.Single(team.conditionList);
			Assert.True(team.CheckCondition(1, false));
		}
	}
}
