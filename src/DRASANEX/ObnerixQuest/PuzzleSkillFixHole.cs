/*
 * Fills up to a configured number of empty board cells with random-coloured blocks, then clears
 * any lines that formed and turns them into line stack. After that it hands control back to the
 * falling piece. UpdateState is called each frame and dispatches on mState, which moves from Apply
 * to FillMino to Eliminate, then either finishes or passes through PushStack. Apply picks all
 * target cells in one call and queues flying sprites for them, and FillMino releases those sprites
 * one at a time. Eliminate and PushStack share mLineClearInfo and the engine's LineClearCount, and
 * each step returns statePuzzleSkill until the skill ends with stateFalling and IsDone set.
 */
using System.Collections.Generic;
using UnityEngine;
using DRASANEX.ObnerixCommon;
using DRASANEX.ObnerixCore;


namespace DRASANEX.ObnerixQuest
{
	public class PuzzleSkillFixHole : PuzzleSkillBase
	{
		private const int mFillTime = 240;

		private enum InternalState
		{ 
			Apply = 0,
			FillMino,
			Eliminate,
			PushStack
		}
		/// <summary>
		/// Apply has to run first, because the later steps read the lists and the clear info it
		/// builds.
		/// </summary>
		private InternalState mState = InternalState.Apply;
		/// <summary>
		/// Truncated from effectRandom1. At 0, Apply selects nothing and FillMino moves to
		/// Eliminate as soon as the sprite manager is idle.
		/// </summary>
		private int mRepairHoleNum;
		/// <summary>
		/// Cells chosen by Apply, with the column in mX and the row in mY; row 0 is the bottom.
		/// </summary>
		private List<ObnerixUtils.Coord2i> mSelectGaps;
		private int mElapsed;
		private LineClearInfo mLineClearInfo = null;
		private int mTrimCount = 0;
		private int mStackTimer = 0;
		/// <summary>
		/// Sprites not yet released by FillMino; each release removes the first entry.
		/// </summary>
		private List<MinoSpriteManager.MinoSpriteData> mMinoSpriteList;
		private int mEndTime;

		public PuzzleSkillFixHole(SkillData.Info info, int attribute, QuestEngine engine)
			: base((SkillData.SkillType)info.effectType1, info.skillId, attribute, engine)
		{
			mSelectGaps = new List<ObnerixUtils.Coord2i>();
			mState = InternalState.Apply;
			mRepairHoleNum = (int)info.effectRandom1;
			mElapsed = 0;
			mLineClearInfo = null;
			mTrimCount = 0;
			mStackTimer = 0;
		}

		public override ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs)
		{
			ObnerixCore.ObnerixCore.State nextState = ObnerixCore.ObnerixCore.State.statePuzzleSkill;

			switch (mState)
			{
				case InternalState.Apply: nextState = Apply(deltaTimeMs); break;
				case InternalState.FillMino: nextState = FillMino(deltaTimeMs); break;
				case InternalState.Eliminate: nextState = Eliminate(deltaTimeMs); break;
				case InternalState.PushStack: nextState = PushStack(deltaTimeMs); break;
			}

			return nextState;
		}

		/// <summary>
		/// Picks mRepairHoleNum cells in three tiers. Tier one is true holes. Tier two, used only
		/// if the holes run short, is open cells above each column's stack. Tier three fills rows
		/// above topRow left to right, up to maxHeight. Example: 5 cells wanted, 2 holes and 2 open
		/// cells found, so tier three adds (0, topRow+1).
		/// </summary>
		private ObnerixCore.ObnerixCore.State Apply(int deltaTimeMs)
		{
			List<ObnerixUtils.Coord2i> hvHoleList = new List<ObnerixUtils.Coord2i>();
			mSelectGaps = new List<ObnerixUtils.Coord2i>();

			int searchNum = 0;
			// The search is capped at half the matrix height, so a taller stack is only examined
			// up to this row.
			int maxHeight = mMatrix.GetNumRows() / 2;
			int matrixWidth = mMatrix.GetNumColumns();
			
			List<ObnerixUtils.Coord2i> highFillList = new List<ObnerixUtils.Coord2i>();
			
			int topRow = MatrixUtils.GetTopMinoRow(mMatrix);
			
			if (topRow > maxHeight)
			{
				topRow = maxHeight;
			}

			for (int i = 0; i <= topRow; ++i)
			{
				for (int j = 0; j < mMatrix.GetNumColumns(); ++j)
				{
					Mino mino = mMatrix.GetAt(j, i);
					// A cell counts as a hole only if it is empty and a block sits higher in its
					// own column.
					if (mino == null && i < MatrixUtils.GetTopMinoRowInTargetColumn(mMatrix, j))
					{
						// hole.
						hvHoleList.Add(new ObnerixUtils.Coord2i(j, i));
					}
				}
			}

			// The shuffle swaps each position with a random index anywhere in the list. With no
			// holes, num is 0, the loop does not run and the modulo by zero is never reached.
			int num = hvHoleList.Count;

			ObnerixCore.ObnerixRandom random = new ObnerixRandom();

			// シャッフル
			for (int i = 0; i < num; ++i)
			{
				ObnerixUtils.Coord2i tempCoord = hvHoleList[i];
				int index = (int)random.Rand() % num;
				hvHoleList[i] = hvHoleList[index];
				hvHoleList[index] = tempCoord;
			}

			// searchNum counts the cells taken, and the loop stops when either the holes or the
			// wanted count run out.
			for (int i = 0; i < hvHoleList.Count && searchNum < mRepairHoleNum; ++i, ++searchNum)
			{
				mSelectGaps.Add(hvHoleList[i]);
			}

			if (searchNum < mRepairHoleNum)
			{
				// 足りない分は高い位置の穴から（積み途中で）埋めるようにしよう。
				for (int col = 0; col < mMatrix.GetNumColumns(); ++col)
				{
					// Cells from just above this column's top block up to topRow are open spaces
					// rather than holes.
					int stackIndex = MatrixUtils.GetTopMinoRowInTargetColumn(mMatrix, col);
					for (int i = stackIndex + 1;  i <= topRow; ++i)
					{
						highFillList.Add(new ObnerixUtils.Coord2i(col, i));
					}
				}

				// Sorts the lowest row first, then left to right, so the lowest spaces fill first.
				highFillList.Sort(
					delegate(ObnerixUtils.Coord2i c1, ObnerixUtils.Coord2i c2)
					{
						if (c1.mY != c2.mY)
						{
							return c1.mY - c2.mY; // 低いほうを前に
						}
						return c1.mX - c2.mX; // 左の列を前に
				});

				for (int i = 0; i < highFillList.Count && searchNum < mRepairHoleNum; ++i, ++searchNum)
				{
					mSelectGaps.Add(highFillList[i]);
				}
			}

			if (searchNum < mRepairHoleNum)
			{
				// まだ足りない場合穴以外で埋める
				for (int row = topRow + 1; row <= maxHeight && searchNum < mRepairHoleNum; ++row)
				{
					// searchNum rises per column here, so filling can stop mid-row. Rows run up to
					// and including maxHeight.
					for (int col = 0; col < matrixWidth && searchNum < mRepairHoleNum; ++col, ++searchNum)
					{
						mSelectGaps.Add(new ObnerixUtils.Coord2i(col, row));
					}
				}
			}

			// シャッフル
			num = mSelectGaps.Count;
			// This second shuffle mixes the tiers, so sprites are released in random order rather
			// than holes first.
			random = new ObnerixCore.ObnerixRandom();
			for (int i = 0; i < num; ++i)
			{
				ObnerixUtils.Coord2i tempCoord = mSelectGaps[i];
				int index = (int)random.Rand() % num;
				mSelectGaps[i] = mSelectGaps[index];
				mSelectGaps[index] = tempCoord;
			}

			mMinoSpriteList = new List<MinoSpriteManager.MinoSpriteData>();
			for (int i = 0; i < num; ++i)
			{
				ObnerixUtils.Coord2i targetCoord = mSelectGaps[i];

				// Cells below maxHeight get an animated sprite instead of being written now. A
				// cell in row maxHeight itself, which tier three can pick, gets its block set
				// directly in the matrix.
				if (targetCoord.mY < maxHeight)
				{
                    // 順番に出すようにした。
					MinoSpriteManager.MinoSpriteData spriteData = new MinoSpriteManager.MinoSpriteData();
					spriteData.color = (int)(UnityEngine.Random.value * 7.0f);
					spriteData.startPos = new Vector2(mSelectGaps[i].mX, (float)(mSelectGaps[i].mY + 1));
					spriteData.endPos = new Vector2(mSelectGaps[i].mX, (float)(mSelectGaps[i].mY + 1));
					spriteData.playSE = true;
					// startPos begins equal to endPos, so this loop always draws at least once. It
					// repeats until the random start point is 3 or more cells from the target.
					while ((spriteData.startPos - spriteData.endPos).magnitude < 3.0f)
					{
						spriteData.startPos = new Vector2((int)(UnityEngine.Random.value * (matrixWidth - 1)), (int)(UnityEngine.Random.value * (maxHeight) + 1.0f));
					}
					// endMatrix holds the board cell, while endPos sits one row higher, at mY + 1.
					spriteData.endMatrix = new Vector2(mSelectGaps[i].mX, mSelectGaps[i].mY);
					spriteData.speed = 200.0f;
					spriteData.accell = 1200.0f;
					spriteData.life = 2.0f;
					spriteData.endEffect = 1;
					spriteData.turnSpeed = UnityEngine.Random.value * 5.0f + (8.0f * ((UnityEngine.Random.value > 0.5f) ? 1 : -1));
					spriteData.fadeInTime = 0.4f;
					spriteData.startScale = 2.0f;
					spriteData.endScale = 1.0f;
					mMinoSpriteList.Add(spriteData);
				}
				else
				{
					// The piece type is Random.value * 7 truncated to an int.
					Mino mino = MinoFactory.Create(new sTetriminoInfo { tetriminoType = (TetriminoId.Type)(int)(UnityEngine.Random.value * 7.0f) }, Orientation.Type.first);
					mMatrix.SetAt(mino, mSelectGaps[i].mX, mSelectGaps[i].mY);
				}
			}

			// Sent after all direct writes to the matrix; FillMino then starts with a zeroed
			// timer.
			mMatrix.NotifyObservers((int)MatrixStatus.StatusFlag.needResetView);
			mState = InternalState.FillMino;
			mElapsed = 0;
			return ObnerixCore.ObnerixCore.State.statePuzzleSkill;
		}

		public ObnerixCore.ObnerixCore.State FillMino(int deltaTimeMs)
		{
			ObnerixCore.ObnerixCore.State nextState = ObnerixCore.ObnerixCore.State.statePuzzleSkill;

			mElapsed += deltaTimeMs;

            // mElapsed starts at 0, so the first sprite goes out on the first call. Each release
            // subtracts 100, so at most one sprite goes per call. Example: with 16 ms frames, 16
            // drops to -84, and the next release comes on the seventh call, when the value reaches
            // 12.
            if (mElapsed >= 0)
            {
                // とりあえず、ブロック埋まる速さ
                mElapsed -= 100;
                if (mMinoSpriteList.Count > 0)
                {
                    MinoSpriteManager.MinoSpriteData endingMino = mMinoSpriteList[0];
                    PuzzleSkillEffectInfo effectInfo = new PuzzleSkillEffectInfo((int)MinoSpriteManager.Type.Normal, endingMino);
                    ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessaging.AuraEffectMessage.StartEffect, effectInfo);

                    mMinoSpriteList.Remove(endingMino);
                }

            }
            // Moves on only when nothing is queued and the sprite manager has no live sprites, so
            // elimination waits for every flying block to finish.
            if(mMinoSpriteList.Count == 0 && Singleton<MinoSpriteManager>.GetInstance().MinoSprites == 0)
			{
				mState = InternalState.Eliminate;
			}
			
			mMatrix.NotifyObservers((int)MatrixStatus.StatusFlag.needCheckClearable);
			return nextState;
		}
		
		
		/// <summary>
		/// Runs one line-clear pass using the skill's attribute as the colour. If any line clears,
		/// the count is stored on the engine for PushStack. Otherwise the skill ends here and
		/// returns stateFalling.
		/// </summary>
		private ObnerixCore.ObnerixCore.State Eliminate(int deltaTimeMs)
		{
			ObnerixCore.ObnerixCore.State nextState = ObnerixCore.ObnerixCore.State.statePuzzleSkill;

			mLineClearInfo = new LineClearInfo();
			mLineClearInfo.CurrentColor = (Coloring.ID)mAttribute;
			mLineClearInfo.CurrentState = mEngine.GetState();
			if(QuestMatrixUtils.Eliminate(mMatrix, ref mLineClearInfo) > 0)
			{
				mEngine.LineClearCount = mLineClearInfo.LineCount;
				mState = InternalState.PushStack;
			}
			else
			{
				if(mEngine != null)
				{
					mEngine.ReturnToFallingState();
				}
				nextState = ObnerixCore.ObnerixCore.State.stateFalling;
				mLineClearInfo = null;
				IsDone = true;
			}

			mMatrix.NotifyObservers((int)MatrixStatus.StatusFlag.needCheckClearable);
			
			// snipe系スキル対策
			if (mEngine != null)
			{
				mEngine.mScoreSystem.ResetListner();
			}
			
			return nextState;
		}
		
		/// <summary>
		/// Advances one trim step every 100 ms. It finishes when TrimLineStack returns true or once
		/// the step count reaches LineClearCount; for example, 2 cleared lines end by the second
		/// step, about 200 ms. It then fills the stack with the cleared count in light blue, stores
		/// the colour as StackAttribute and returns stateFalling.
		/// </summary>
		private ObnerixCore.ObnerixCore.State PushStack(int deltaTimeMs)
		{
			ObnerixCore.ObnerixCore.State nextState = ObnerixCore.ObnerixCore.State.statePuzzleSkill;

			mStackTimer += deltaTimeMs;
			if (mStackTimer >= 100)
			{
				mStackTimer -= 100;
				++mTrimCount;
				if (mMatrix.TrimLineStack(mLineClearInfo.TopRow) || mTrimCount >= mEngine.LineClearCount)
				{
					mMatrix.FillLineStack((int)mLineClearInfo.GetNumberOfLineCleared(), Coloring.ID.lightBlue);
					
					ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessaging.StackEffectMessage.FinishStackEffect, null);
					if (mEngine != null)
					{
						mEngine.ReturnToFallingState();
						mEngine.LineClearCount = 0;
						mEngine.StackAttribute = (int)mLineClearInfo.CurrentColor;
					}
					mStackTimer = 0;
					mTrimCount = 0;
					nextState = ObnerixCore.ObnerixCore.State.stateFalling;
					mLineClearInfo = null;
					IsDone = true;
				}
				
				mMatrix.NotifyObservers((int)MatrixStatus.StatusFlag.needCheckClearable);
			}
			
			return nextState;
		}
	}
}
