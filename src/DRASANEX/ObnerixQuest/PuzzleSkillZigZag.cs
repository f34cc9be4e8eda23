/*
 * Puzzle skill that packs blocks sideways in alternating directions. Apply clears rows above the
 * lower half, then scans downward from the top block row. In each scanned row it plans moves that
 * push the non-stock blocks together: toward column 0 on even rows and toward the last column on
 * odd rows. It stops after mApplyLines rows that actually had a move. SideSlipLines then launches
 * one planned move every 100 ms, emptying the source cell and broadcasting the move as an effect.
 * It returns to falling once the sprite manager reports no sprites.
 */
using System.Collections.Generic;
using UnityEngine;
using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixQuest
{
	// ジグザグ MMORPG ZigZag----------------------------------------
	public class PuzzleSkillZigZag : PuzzleSkillBase
	{
		// スキル内部ステート
		enum InternalState
		{
			Apply = 0,
			Sideslip,
		};
		/// <summary>
		/// Spacing in ms between successive launched moves.
		/// </summary>
		private const int mSideSlipTime = 100; //横滑り完了時間

		private InternalState mState;
		/// <summary>
		/// Time budget for launches. It starts at 0, so the first move launches on the first tick.
		/// </summary>
		private int mElapsed;

		/// <summary>
		/// Maximum number of rows that may be packed, taken from effectRandom1.
		/// </summary>
		private int mApplyLines;
		private int mCurrentRow;
		/// <summary>
		/// Planned moves, filled in Apply and consumed in order by SideSlipLines.
		/// </summary>
		private List<MinoSpriteManager.MinoSpriteData> mMinoSpriteList;


		//********************************************************************
		public PuzzleSkillZigZag(SkillData.Info info, int attribute, QuestEngine engine)
			: base(info.effectType1, info.skillId, attribute, engine)
		{
			mState = InternalState.Apply;
			mElapsed = 0;
			mApplyLines = (int)info.effectRandom1;
		}

		//********************************************************************
		// 状態を更新する
		public override ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs)
		{
			ObnerixCore.State state = ObnerixCore.State.statePuzzleSkill;

			switch (mState)
			{
					case InternalState.Apply:		//generate mino moves
					state = this.Apply(deltaTimeMs);
					break;

					case InternalState.Sideslip:	//show mino moves
					state = this.SideSlipLines(deltaTimeMs);
					break;
			}

			return state;

		}

		//********************************************************************
		// スキル発動
		private ObnerixCore.State Apply(int deltaTimeMs)
		{
			ObnerixCore.State state = ObnerixCore.State.statePuzzleSkill;

			mMinoSpriteList = new List<MinoSpriteManager.MinoSpriteData>();
			this.mMatrix.NotifyObservers(Matrix.Update.updateLineStackBeingReleased);

			// An empty board, or one holding only stock lines, sends the engine back to falling
			// and marks the skill done.
			if (this.mMatrix.IsAllCleared() || QuestMatrixUtils.IsOnlyLineStackInMatrix(this.mMatrix))
			{
				if (this.mEngine != null)
				{
					this.mEngine.ReturnToFallingState();
				}

				state = ObnerixCore.State.stateFalling;
				IsDone = true;
			}

			// find the starting point
			int maxRows = this.mMatrix.GetNumRows() / 2 - 1;
			int here = MatrixUtils.GetTopMinoRow(this.mMatrix);
			int processedCount = 0;
			var numberOfColumns = this.mMatrix.GetNumColumns();

			//first clear any 'upper' rows that are not in the top half of the matrix
			for (; here > maxRows; here--)
			{
				this.mMatrix.ClearLine(here);
			}

			// But let's not start higher than the maxRows just in case there is one
			// mino in the top row but not the one in the middle of the line
			//生成那些没有超过格子一半的块
			for (int row = here; row >= 0 && processedCount < mApplyLines; row--)
			{
				bool anyMinoMoved = false;
				int vector = 0;
				int col = 0;
				// The direction alternates by row parity. col is the next target cell and is
				// advanced by SetMinoMovement.
				if (row % 2 == 0)
				{
					vector = 1;
					col = 0;
					for (int column = col; column < numberOfColumns; column++)
					{
						if (SetMinoMovement(column, row, vector, ref col))
						{
							anyMinoMoved = true;
						}
					}
				}
				else
				{
					vector = -1;
					col = numberOfColumns - 1;
					for (int column = col; column >= 0; column--)
					{
						if (SetMinoMovement(column, row, vector, ref col))
						{
							anyMinoMoved = true;
						}
					}
				}

				// Only rows where a block actually moves count toward mApplyLines, so rows that
				// are already packed do not use up the limit.
				if (anyMinoMoved)
				{
					processedCount++;
				}
			}

			mState = InternalState.Sideslip;
			return state;
		}
		//范围赋值
		private bool SetMinoMovement(int startColumn, int row, int moveVector, ref int curentColumn)
		{
			// Empty and stock cells are skipped without advancing the target, and a block already
			// at the target only advances it. For example, on an even row with blocks at 0, 2 and
			// 5, block 0 stays, 2 moves to 1 and 5 moves to 2.
			Mino mino = this.mMatrix.GetAt(startColumn, row);

			if (mino == null)
			{
				return false;
			}
			if (mino.GetMinoType() == MinoType.Type.stock)
			{
				return false;
			}
			if (startColumn == curentColumn)
			{
				curentColumn = curentColumn + moveVector;
				return false;
			}

			MinoSpriteManager.MinoSpriteData md = new MinoSpriteManager.MinoSpriteData();
			md.color = (int)mino.GetColor();
			// Sprite positions use row + 1, while endMatrix uses the real row where the block
			// lands.
			md.startPos = new Vector2(startColumn, row + 1);
			md.endPos = new Vector2(curentColumn, row + 1);
			md.endMatrix = new Vector2(curentColumn, row);
			md.speed = 200.0f;
			md.accell = 1200.0f;
			md.life = 2.0f;
			md.endEffect = 1;
			md.playSE = true;

			mMinoSpriteList.Add(md);
			curentColumn = curentColumn + moveVector;
			return true;
		}
		//移动块
		private ObnerixCore.State SideSlipLines(int deltaTimeMs)
		{
			ObnerixCore.State state = ObnerixCore.State.statePuzzleSkill;

			this.mElapsed += deltaTimeMs;
			// Each launch costs 100 ms of budget, so it is at most one launch per call, spaced by
			// the accumulated frame time.
			if (this.mElapsed >= 0)
			{
				this.mElapsed -= mSideSlipTime;

				if (mMinoSpriteList.Count > 0)
				{
					MinoSpriteManager.MinoSpriteData info = mMinoSpriteList[0];

					// The source cell is emptied by undoing the +1 row offset. The effect message
					// carries the planned move.
					mMatrix.SetAt(null, (int)info.startPos.x, (int)info.startPos.y - 1);

					PuzzleSkillEffectInfo effectInfo = new PuzzleSkillEffectInfo(SkillData.SkillType.ZigZag_e, info);
					ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessage.Id.eIdPuzzleSkillEffect, effectInfo);

					mMinoSpriteList.Remove(info);

					SoundManager.PlaySE(SoundManager.SEID.stock_open_effect_e, 1.0f, 1.0f, 0.0f);
				}
			}

			// 終了したか？
			var msm = Singleton <MinoSpriteManager>.GetInstance();
			// The skill ends once no sprites remain in the manager.
			if(msm.MinoSprites == 0)
			{
				if (this.mEngine != null)
				{
					this.mEngine.ReturnToFallingState();
				}

				state = ObnerixCore.State.stateFalling;
			}

			// 最終結果の盤面を表示
			this.mMatrix.NotifyObservers(Matrix.Update.Field);

			return state;
		}

	}
}
