/*
 * Removes single minos from the topmost mino row, alternating between a leftward and a rightward
 * scan from the middle column, with one removal attempt every 100 ms. Apply runs once to notify
 * observers. CutMinos then repeats until mCutCount minos are removed, the top row is -1, or only
 * the line stack remains, and at that point returns stateFalling and marks the skill done. When
 * the top row changes between ticks, both scan positions reset to the middle.
 */
using System;
using DRASANEX.ObnerixCore;
using UnityEngine;

namespace DRASANEX.ObnerixQuest
{
  public class PuzzleSkillClearTop : PuzzleSkillBase
  {
    private PuzzleSkillClearTop.InternalState mState;
    private int mCutCount;
    private int mCount;
    private int mCenterColumns;
    private int mLeftColumns;
    private int mRightColumns;
    private bool mIsLeft;
    private int mCurrentTopRow;
    private int mElapsed;

    public PuzzleSkillClearTop(
      SkillData.Info info,
      int attribute,
      QuestEngine engine)
      : base(info.effectType1, info.skillId, attribute, engine)
    {
      this.mState = PuzzleSkillClearTop.InternalState.Apply;
      // This is the integer half of the column count, for example 5 for 10 columns. Both scans
      // start here, so either side can examine the middle column.
      this.mCenterColumns = this.mMatrix.GetNumColumns() / 2;
      this.mCutCount = (int) info.effectRandom1;
      this.mCount = 0;
      this.mLeftColumns = this.mCenterColumns;
      this.mRightColumns = this.mCenterColumns;
      this.mIsLeft = true;
      this.mCurrentTopRow = MatrixUtils.GetTopMinoRow(this.mMatrix);
      this.mElapsed = 0;
    }

    public override ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs)
    {
      ObnerixCore.ObnerixCore.State state = ObnerixCore.ObnerixCore.State.statePuzzleSkill;
      switch (this.mState)
      {
        case PuzzleSkillClearTop.InternalState.Apply:
          state = this.Apply(deltaTimeMs);
          break;
        case PuzzleSkillClearTop.InternalState.Cut:
          state = this.CutMinos(deltaTimeMs);
          break;
      }
      return state;
    }

    private ObnerixCore.ObnerixCore.State Apply(int deltaTimeMs)
    {
      this.mMatrix.NotifyObservers(12);
      this.mState = PuzzleSkillClearTop.InternalState.Cut;
      return ObnerixCore.ObnerixCore.State.statePuzzleSkill;
    }

    public ObnerixCore.ObnerixCore.State CutMinos(int deltaTimeMs)
    {
      ObnerixCore.ObnerixCore.State state = ObnerixCore.ObnerixCore.State.statePuzzleSkill;
      int topMinoRow = MatrixUtils.GetTopMinoRow(this.mMatrix);
      bool isOnlyLineStackInMatrix = QuestMatrixUtils.IsOnlyLineStackInMatrix(this.mMatrix);
      if (topMinoRow != -1 && !isOnlyLineStackInMatrix)
      {
        this.mElapsed += deltaTimeMs;
        if (this.mElapsed >= 100)
        {
          // Once a row is emptied the top row moves, and the scans restart from the middle for the
          // new row.
          if (this.mCurrentTopRow != topMinoRow)
          {
            this.mLeftColumns = this.mCenterColumns;
            this.mRightColumns = this.mCenterColumns;
            this.mIsLeft = true;
            this.mCurrentTopRow = topMinoRow;
          }
          if (this.mIsLeft)
          {
            int num = 0;
            // Scans leftward from the last left position, skipping empty cells and stock minos.
            // num counts the skipped cells so the next left scan starts at the removed cell. For
            // example, starting from column 5 with 5 empty and 4 filled, column 4 is cleared and
            // mLeftColumns becomes 4.
            for (int mLeftColumns = this.mLeftColumns; mLeftColumns >= 0; --mLeftColumns)
            {
              Mino at = this.mMatrix.GetAt(mLeftColumns, this.mCurrentTopRow);
              if (at != null && at.GetMinoType() != MinoType.Type.stock)
              {
                this.mMatrix.SetAt((Mino) null, mLeftColumns, this.mCurrentTopRow);
                ++this.mCount;
                this.mLeftColumns -= num;
                // The effect position is the column and the row plus 1, the same offset the
                // explosion skill uses.
                PuzzleSkillEffectInfo effectInfo = new PuzzleSkillEffectInfo(3, (object) new Vector2((float) mLeftColumns, (float) (this.mCurrentTopRow + 1)));
                ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1109, effectInfo);
                SoundManager.PlaySE(SoundManager.SEID.stock_open_effect_e, 1f, 1f, 0.0f);
                break;
              }
              ++num;
            }
            // The side flips whether or not a mino was removed, so a side with nothing to cut
            // still uses up one 100 ms tick.
            this.mIsLeft = false;
          }
          else
          {
            int num = 0;
            for (int mRightColumns = this.mRightColumns; mRightColumns < this.mMatrix.GetNumColumns(); ++mRightColumns)
            {
              Mino at = this.mMatrix.GetAt(mRightColumns, this.mCurrentTopRow);
              if (at != null && at.GetMinoType() != MinoType.Type.stock)
              {
                this.mMatrix.SetAt((Mino) null, mRightColumns, this.mCurrentTopRow);
                ++this.mCount;
                // Mirrors the left scan: the right start position advances by the number of
                // skipped cells.
                this.mRightColumns += num;
                PuzzleSkillEffectInfo effectInfo = new PuzzleSkillEffectInfo(3, (object) new Vector2((float) mRightColumns, (float) (this.mCurrentTopRow + 1)));
                ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1109, effectInfo);
                SoundManager.PlaySE(SoundManager.SEID.stock_open_effect_e, 1f, 1f, 0.0f);
                break;
              }
              ++num;
            }
            this.mIsLeft = true;
          }
          this.mMatrix.NotifyObservers(10);
          this.mElapsed = 0;
        }
      }
      // Checked on every call, so a top row of -1 or a matrix holding only the line stack ends the
      // skill on the first CutMinos call.
      if (this.mCount >= this.mCutCount || topMinoRow == -1 || isOnlyLineStackInMatrix)
      {
        if (this.mEngine != null)
          this.mEngine.ReturnToFallingState();
        state = ObnerixCore.ObnerixCore.State.stateFalling;
        this.IsDone = true;
      }
      return state;
    }

    private enum InternalState
    {
      Apply,
      Cut,
    }
  }
}
