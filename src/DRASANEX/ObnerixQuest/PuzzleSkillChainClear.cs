/*
 * Runs a follow-up effect after a line clear. Eliminated records the cleared block's top and
 * bottom rows and how many neighbouring rows to clear on each side, and UpdateState then steps
 * through three timed phases. Explosion clears rows outward from both ends of the block one ring
 * per 240 ms, PushStack trims and refills the line stack, and Gravity drops lines until settled,
 * then reports stateCompletion. The skill can stay active across turns: DropCountUp counts turns
 * and marks it done at mApplyTurnNum, and each Eliminated call resets the phase state so a new
 * line clear restarts the sequence.
 */
using DRASANEX.ObnerixCore;
using UnityEngine;

namespace DRASANEX.ObnerixQuest
{
  public class PuzzleSkillChainClear : PuzzleSkillBase, IEliminatedSkill
  {
    /// <summary>
    /// Milliseconds between successive rings of row clears in Explosion.
    /// </summary>
    private const int mExplosionTiem = 240;
    
    private PuzzleSkillChainClear.BigBangSkillState mState;
    private ObnerixCore.LineClearInfo mLineClearInfo;

    private int mAdjacentLineNum;
    private int mApplyTurnNum;

    private int mElapsed;
    private int mGravitationTimer;
    private int mCount;
    private int mTrimCount;

    private int mStackTimer;
    /// <summary>
    /// Index 0 holds how many rows to clear at row index plus the step count, index 1 how many at
    /// row index minus it; filled by GetClearLine from mAdjacentLineNum.
    /// </summary>
    private int[] mUpperLowerClearNum = new int[2];
    /// <summary>
    /// Index 0 is the cleared block's TopRow and index 1 its BottomRow, copied from the
    /// LineClearInfo in Eliminated.
    /// </summary>
    private int[] mTopBottomRows = new int[2];

    public PuzzleSkillChainClear(SkillData.Info info, int attribute, QuestEngine engine) : base(info.effectType1, info.skillId, attribute, engine)
    {
      this.mState = PuzzleSkillChainClear.BigBangSkillState.Explosion;
      this.mLineClearInfo = (ObnerixCore.LineClearInfo) null;
      this.mAdjacentLineNum = (int) info.effectRandom1;
      this.mApplyTurnNum = info.effectParam1_3;
      this.mElapsed = 0;
      this.mGravitationTimer = 0;
      // The step count starts at 1 so the first ring clears the rows directly next to the cleared
      // block.
      this.mCount = 1;
      this.mTrimCount = 0;
      this.mStackTimer = 0;
    }

    public void Eliminated(ObnerixCore.LineClearInfo info)
    {
      this.mState = PuzzleSkillChainClear.BigBangSkillState.Explosion;
      this.mElapsed = 0;
      this.mGravitationTimer = 0;
      this.mTrimCount = 0;
      this.mStackTimer = 0;
      this.mCount = 1;
      // The timers and phase are reset before this check, so a null or empty clear still resets
      // them but keeps the previous row data and clear counts.
      if (info == null || (int) info.GetNumberOfLineCleared() <= 0)
        return;
      mLineClearInfo = info;
      // This colour is later written to the engine's StackAttribute in PushStack.
      mLineClearInfo.CurrentColor = Coloring.ID.lightBlue;
      mTopBottomRows[0] = info.TopRow;
      mTopBottomRows[1] = info.BottomRow;
      GetClearLine(mAdjacentLineNum, ref mUpperLowerClearNum);
    }

    /// <summary>
    /// Counts one turn per drop; reaching mApplyTurnNum marks the skill done, and OnGravitationOver
    /// checks the same limit.
    /// </summary>
    public override void DropCountUp()
    {
      UnityEngine.Debug.LogWarning($"PuzzleSkillChainClear:{mTurnCount} / {mApplyTurnNum}");
      mTurnCount++;
      if(mTurnCount >= mApplyTurnNum)
      {
        UnityEngine.Debug.LogWarning($"PuzzleSkillChainClear:{mTurnCount} / {mApplyTurnNum}");
        mIsDone = true;
      }
    }

    public override ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs)
    {
      ObnerixCore.ObnerixCore.State state = ObnerixCore.ObnerixCore.State.statePuzzleSkill;
      switch (this.mState)
      {
        case PuzzleSkillChainClear.BigBangSkillState.Explosion:
          state = this.Explosion(deltaTimeMs);
          break;
        case PuzzleSkillChainClear.BigBangSkillState.PushStack:
          state = this.PushStack(deltaTimeMs);
          break;
        case PuzzleSkillChainClear.BigBangSkillState.Gravity:
          state = this.Gravity(deltaTimeMs);
          break;
      }
      return state;
    }

    public override void Resume(object data)
    {
      if (data == null)
        return;
      PuzzleData.PuzzleSkillInfo puzzleSkillInfo = data as PuzzleData.PuzzleSkillInfo;
      if (puzzleSkillInfo == null)
        return;
      this.mId = puzzleSkillInfo.id;
      this.mType = (SkillData.SkillType) puzzleSkillInfo.type;
      this.mTurnCount = puzzleSkillInfo.turn;
      this.mAttribute = puzzleSkillInfo.attribute;
    }

    private ObnerixCore.ObnerixCore.State Explosion(int deltaTimeMs)
    {
      ObnerixCore.ObnerixCore.State state = ObnerixCore.ObnerixCore.State.statePuzzleSkill;
      this.mElapsed += deltaTimeMs;
      if (this.mElapsed >= PuzzleSkillChainClear.mExplosionTiem)
      {
        this.mElapsed -= PuzzleSkillChainClear.mExplosionTiem;
        int row1 = this.mTopBottomRows[0] + this.mCount;
        if (this.mUpperLowerClearNum[0] >= this.mCount)
          this.ClearLineWithEffect(row1);
        int row2 = this.mTopBottomRows[0] - this.mCount;
        if (this.mUpperLowerClearNum[1] >= this.mCount)
          this.ClearLineWithEffect(row2);
        int row3 = this.mTopBottomRows[1] + this.mCount;
        // Rows around BottomRow are skipped when they match a row already handled around TopRow,
        // so a one-row clear (TopRow equal to BottomRow) is not cleared twice per ring.
        if (row3 != row1 && row3 != row2 && this.mUpperLowerClearNum[0] >= this.mCount)
          this.ClearLineWithEffect(row3);
        int row4 = this.mTopBottomRows[1] - this.mCount;
        if (row4 != row1 && row4 != row2 && this.mUpperLowerClearNum[1] >= this.mCount)
          this.ClearLineWithEffect(row4);
        ++this.mCount;
        this.mMatrix.NotifyObservers(10);
      }
      // This is checked on every call. Index 0 is never smaller than index 1 in GetClearLine's
      // table, so it bounds both sides. With rank 3 (2 and 1), rings 1 and 2 clear rows and ring 3
      // clears nothing. mCount then reaches 4, which exceeds 3, and the skill moves on to
      // PushStack.
      if (this.mUpperLowerClearNum[0] + 1 < this.mCount)
        this.mState = PuzzleSkillChainClear.BigBangSkillState.PushStack;
      return state;
    }

    private ObnerixCore.ObnerixCore.State PushStack(int deltaTimeMs)
    {
      ObnerixCore.ObnerixCore.State state = ObnerixCore.ObnerixCore.State.statePuzzleSkill;
      this.mStackTimer += deltaTimeMs;
      if (this.mStackTimer >= 100)
      {
        this.mStackTimer -= 100;
        ++this.mTrimCount;
        // TrimLineStack is called first on every 100 ms tick. The phase ends when it returns true
        // or after as many ticks as the engine's LineClearCount, whichever comes first.
        if (this.mMatrix.TrimLineStack(this.mTopBottomRows[0]) || this.mTrimCount >= this.mEngine.LineClearCount)
        {
          this.mStackTimer = 0;
          // Refills the stack with one light-blue line per line cleared, then resets
          // LineClearCount so the next clear counts from zero.
          this.mMatrix.FillLineStack((int) this.mLineClearInfo.GetNumberOfLineCleared(), Coloring.ID.lightBlue);
          this.mEngine.LineClearCount = 0;
          this.mTrimCount = 0;
          this.mEngine.StackAttribute = (int) this.mLineClearInfo.CurrentColor;
          this.mState = PuzzleSkillChainClear.BigBangSkillState.Gravity;
        }
        this.mMatrix.NotifyObservers(10);
      }
      return state;
    }

    private ObnerixCore.ObnerixCore.State Gravity(int deltaTimeMs)
    {
      ObnerixCore.ObnerixCore.State state = ObnerixCore.ObnerixCore.State.statePuzzleSkill;
      this.mGravitationTimer += deltaTimeMs;
      if (this.mGravitationTimer >= this.GetCurrentGravityTimePerRow())
      {
        this.mGravitationTimer -= this.GetCurrentGravityTimePerRow();
        if (QuestMatrixUtils.ApplyLineGravity(this.mMatrix))
          state = this.OnGravitationOver();
        this.mMatrix.NotifyObservers(2);
      }
      return state;
    }

    /// <summary>
    /// Splits rank n from 1 to 10 into ceil(n/2) rows for index 0 and floor(n/2) rows for index 1;
    /// for example, 5 gives 3 and 2. Any other rank gives 0 and 0, so Explosion clears nothing. A
    /// null array is replaced by a new two-element one.
    /// </summary>
    private void GetClearLine(int rank, ref int[] lines)
    {
      if (lines == null)
        lines = new int[2];
      switch (rank)
      {
        case 1:
          lines[0] = 1;
          lines[1] = 0;
          break;
        case 2:
          lines[0] = 1;
          lines[1] = 1;
          break;
        case 3:
          lines[0] = 2;
          lines[1] = 1;
          break;
        case 4:
          lines[0] = 2;
          lines[1] = 2;
          break;
        case 5:
          lines[0] = 3;
          lines[1] = 2;
          break;
        case 6:
          lines[0] = 3;
          lines[1] = 3;
          break;
        case 7:
          lines[0] = 4;
          lines[1] = 3;
          break;
        case 8:
          lines[0] = 4;
          lines[1] = 4;
          break;
        case 9:
          lines[0] = 5;
          lines[1] = 4;
          break;
        case 10:
          lines[0] = 5;
          lines[1] = 5;
          break;
        default:
          lines[0] = 0;
          lines[1] = 0;
          break;
      }
    }

    private void ClearLineWithEffect(int row)
    {
      // Rows outside the matrix, rows matching the stock pattern and empty rows are left alone and
      // send no effect message.
      if (!this.mMatrix.IsValidRowIndex(row) || MatrixAnalyser.AnalyseRow(this.mMatrix, row, MatrixAnalyser.RowPattern.rowPatternStock) || MatrixAnalyser.AnalyseRow(this.mMatrix, row, MatrixAnalyser.RowPattern.rowPatternEmpty))
        return;
      this.mMatrix.ClearLine(row);
      // Effect kind 0 with the row index is sent on message 1109, as in the other line-clearing
      // skills.
      PuzzleSkillEffectInfo effectInfo = new PuzzleSkillEffectInfo(0, new MessageParam<int>(row));
      ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1109, effectInfo);
    }

    private int GetCurrentGravityTimePerRow()
    {
      return 100;
    }

    private ObnerixCore.ObnerixCore.State OnGravitationOver()
    {
      // Reaching stateCompletion does not end the skill by itself. It is marked done only once the
      // turn count has reached mApplyTurnNum; otherwise it waits for the next Eliminated call.
      if (this.mTurnCount >= this.mApplyTurnNum)
        this.mIsDone = true;
      this.mLineClearInfo = (ObnerixCore.LineClearInfo) null;
      return ObnerixCore.ObnerixCore.State.stateCompletion;
    }

    public enum BigBangSkillState
    {
      Explosion,
      PushStack,
      Gravity,
    }

    private enum RowName
    {
      Top,
      Bottom,
    }
  }
}
