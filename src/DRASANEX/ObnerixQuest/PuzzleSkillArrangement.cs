/*
 * Runs an arrangement skill as a two-phase state machine driven by UpdateState. The Apply phase
 * runs once: it clears rows above the matrix centre line, packs minos toward column 0 in up to a
 * configured number of rows, and queues sprite moves. The Sideslip phase then releases one queued
 * sprite per 100 ms and returns to the falling state once the global sprite manager reports no
 * mino sprites. The phase, the sprite queue and the elapsed counter carry over between frames.
 */
using System.Collections.Generic;
using UnityEngine;
using static DRASANEX.ObnerixCommon.ObnerixUtils;
using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixQuest
{
    public class PuzzleSkillArrangement : PuzzleSkillBase
    {

		private const int mSideSlipTime = 100;
		
		private InternalState mState;

		// ms.
		private int mElapsed;
		/// <summary>
		/// Maximum number of rows that Apply packs, taken from effectRandom1 and truncated to int.
		/// </summary>
		private int mApplyLines;
		
		// 調査用
		private int mCurrentRow;
		/// <summary>
		/// Next target column while packing a row; it is reset to 0 at the start of each row.
		/// </summary>
		private int mColumn;
		private List<MinoSpriteManager.MinoSpriteData> mMinoSpriteList;

        public PuzzleSkillArrangement(SkillData.Info info, int attribute, QuestEngine engine)
            : base (info.effectType1, info.skillId, attribute, engine)
        {
			mState = InternalState.Apply;
			mElapsed = 0;
			mApplyLines = (int)info.effectRandom1;
        }

        public override ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs)
        {
            ObnerixCore.State res = ObnerixCore.State.statePuzzleSkill;

            switch (mState)
            {
                case InternalState.Apply:
                    res = Apply(deltaTimeMs);
                    break;
                case InternalState.Sideslip:
                    res = SideSlipLines(deltaTimeMs);
                    break;             
                default:
                    break;
            }
            return res;
        }

		private ObnerixCore.State Apply(int deltaTimeMs)
		{
            ObnerixCore.State res = ObnerixCore.State.statePuzzleSkill;

			mMinoSpriteList = new List<MinoSpriteManager.MinoSpriteData>();


			// This marks the skill done when the matrix is cleared or holds only line stacks, but
			// the packing below still runs in the same call and the phase still moves to Sideslip.
			mMatrix.NotifyObservers((int)QuestEvent.DirtyAll);
            if (mMatrix.IsAllCleared() || QuestMatrixUtils.IsOnlyLineStackInMatrix(mMatrix))
            {
                if (mEngine != null)
                {
                    mEngine.ReturnToFallingState();
                }

                res = ObnerixCore.State.stateFalling;
                IsDone = true;
            }


			// 現在の中心線を取得する
			int matrixCenterRow = mMatrix.GetNumRows() / 2 - 1;

			int currentRow = MatrixUtils.GetTopMinoRow(mMatrix);
            int appliedLine = 0;
			int columns = mMatrix.GetNumColumns();

			// Clears rows from the top mino row down to just above the centre. With 20 rows the
			// centre is 20/2-1 = 9, so a top row of 12 clears rows 12, 11 and 10, and currentRow
			// ends at 9.
			for (; currentRow > matrixCenterRow; currentRow--)
            {
                mMatrix.ClearLine(currentRow);
            }

			// Walks rows downward, counting only rows in which something moved. It stops after
			// mApplyLines such rows or below row 0.
			for (int row = currentRow; row >= 0 && appliedLine < mApplyLines; row--)
            {
			
				bool isApplied = false;

				mColumn = 0;
				for (int column = 0; column < columns && appliedLine < mApplyLines; column++)
                {
					Mino mino = mMatrix.GetAt(column, row);
					if (mino == null)
					{
						continue;
					}

                    if (mino.GetMinoType() == MinoType.Type.stock)
                    {
                        continue;
                    }

					// A mino already in the target column stays and advances the target. For
					// example, minos at columns 0, 2 and 5 keep 0, move 2 to 1 and move 5 to 2.
					// Empty cells and stock minos are skipped and take no target.
					if (column == mColumn)
					{
						mColumn++;
						continue;
					}

                    if (row > matrixCenterRow)
                    {
						// どんどん落とす。
						mMatrix.SetAt(null, column, row);
						mMatrix.SetAt(mino, mColumn, row);
                    }
                    else
                    {
						// エフェクトで動かす。
						MinoSpriteManager.MinoSpriteData md = new MinoSpriteManager.MinoSpriteData ();
						md.color = (int)mino.GetColor ();
						// Sprite positions use row + 1 while endMatrix uses the row itself;
						// SideSlipLines subtracts 1 again when clearing the source cell.
						md.startPos = new Vector2(column, row + 1);
						md.endPos = new Vector2(mColumn, row + 1);
						md.endMatrix = new Vector2(mColumn, row);
						md.speed = 200.0f;
						md.accell = 1200.0f;
						md.life = 2.0f;
						md.endEffect = 1;
						md.playSE = true;
						mMinoSpriteList.Add (md);

					}

					isApplied = true;
					mColumn++;
                }

				if (isApplied)
				{
					appliedLine++;
				}
			}
            mState = InternalState.Sideslip;

			return res;
		}

		private ObnerixCore.State SideSlipLines(int deltaTimeMs)
		{
			ObnerixCore.State res = ObnerixCore.State.statePuzzleSkill;

			// The counter drops by 100 after each release, so at most one sprite leaves per call.
			// A 250 ms frame after a release gives -100+250 = 150, so it releases and keeps 50 for
			// the next frame.
			mElapsed += deltaTimeMs;
			if (mElapsed >= 0)
			{
				mElapsed -= mSideSlipTime;

				if (mMinoSpriteList.Count > 0)
				{
					MinoSpriteManager.MinoSpriteData data = mMinoSpriteList [0];
					// Empties the source cell so the mino exists only as the spawned sprite.
					mMatrix.SetAt (null, (int)data.startPos.x, (int)(data.startPos.y) - 1);

                    PuzzleSkillEffectInfo commandParam = new PuzzleSkillEffectInfo(PuzzleSkillManager.PuzzleSkillType.SPAWN_SPRITE, data);
                    ObnerixCoreMessaging.GetServer().MessageSend((int)QuestMessage.PuzzleSkillEffectRequest, commandParam); 
					
					mMinoSpriteList.Remove (data);
					SoundManager.PlaySE (SoundManager.SEID.stock_open_effect_e);
                }
            }

			if(Singleton<MinoSpriteManager>.GetInstance().MinoSprites == 0)
			{
                res = ObnerixCore.State.stateFalling;

				if (mEngine != null)
				{
					mEngine.ReturnToFallingState();
				}
			}

			mMatrix.NotifyObservers((int)QuestEvent.DirtyBricks);

			return res;
		}

		#region enum

		private enum InternalState
		{
			Apply,
            Sideslip,
		}

		#endregion
    }
}
