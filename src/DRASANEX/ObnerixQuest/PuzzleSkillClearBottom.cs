/*
 * Clears up to mClearLines rows from the bottom of the placed stack one at a time, then lets lines
 * fall and hands control back to the falling state. Apply runs once to notify observers and record
 * how many placed rows sit out of display. ClearLine then removes the lowest mino row every 500 ms
 * while rows beyond that count remain and the limit is not reached. Gravity applies line gravity
 * every 100 ms until it reports settled.
 */
using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixQuest
{
  public class PuzzleSkillClearBottom : PuzzleSkillBase
  {
    private PuzzleSkillClearBottom.InternalState mState;
    private int mGravitationTimer;
    private int mElapsed;
    private int mClearLines;
    private int mClearLineCount;
    private int mOutOfDisplayLines;

    public PuzzleSkillClearBottom(
      SkillData.Info info,
      int attribute,
      QuestEngine engine)
      : base(info.effectType1, info.skillId, attribute, engine)
    {
      this.mState = PuzzleSkillClearBottom.InternalState.Apply;
      this.mGravitationTimer = 0;
      this.mElapsed = 0;
      this.mClearLines = (int) info.effectRandom1;
      this.mClearLineCount = 0;
    }

    public override ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs)
    {
      ObnerixCore.ObnerixCore.State state = ObnerixCore.ObnerixCore.State.statePuzzleSkill;
      switch (this.mState)
      {
        case PuzzleSkillClearBottom.InternalState.Apply:
          state = this.Apply(deltaTimeMs);
          break;
        case PuzzleSkillClearBottom.InternalState.ClearLine:
          state = this.ClearLine(deltaTimeMs);
          break;
        case PuzzleSkillClearBottom.InternalState.Gravity:
          state = this.Gravity(deltaTimeMs);
          break;
      }
      return state;
    }

    private ObnerixCore.ObnerixCore.State Apply(int deltaTimeMs)
    {
      this.mMatrix.NotifyObservers(12);
      this.mOutOfDisplayLines = QuestMatrixUtils.GetPlacedOutOfLineRowCount(this.mMatrix);
      // A negative count is clamped to 0 so it cannot inflate the placed-row count checked in
      // ClearLine.
      if (this.mOutOfDisplayLines < 0)
        this.mOutOfDisplayLines = 0;
      this.mState = PuzzleSkillClearBottom.InternalState.ClearLine;
      return ObnerixCore.ObnerixCore.State.statePuzzleSkill;
    }

    private ObnerixCore.ObnerixCore.State ClearLine(int deltaTimeMs)
    {
      ObnerixCore.ObnerixCore.State state = ObnerixCore.ObnerixCore.State.statePuzzleSkill;
      // Once no rows beyond the out-of-display count remain, or mClearLines rows have been
      // cleared, the next call moves straight to Gravity; with mClearLines of 0 nothing is
      // cleared.
      if (QuestMatrixUtils.GetPlacedMinoRowCount(this.mMatrix) - this.mOutOfDisplayLines > 0 && this.mClearLineCount < this.mClearLines)
      {
        this.mElapsed += deltaTimeMs;
        if (this.mElapsed >= 500)
        {
          int bottomMinoRow = MatrixUtils.GetBottomMinoRow(this.mMatrix);
          this.mMatrix.ClearLine(bottomMinoRow);
          this.mMatrix.NotifyObservers(10);
          PuzzleSkillEffectInfo effectInfo = new PuzzleSkillEffectInfo(0, new MessageParam<int>(bottomMinoRow));
          ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1109, effectInfo);
          ++this.mClearLineCount;
          // Elapsed time is reset to 0 rather than reduced, so any surplus past 500 ms is dropped.
          this.mElapsed = 0;
        }
      }
      else
        this.mState = PuzzleSkillClearBottom.InternalState.Gravity;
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

    private int GetCurrentGravityTimePerRow()
    {
      return 100;
    }

    private ObnerixCore.ObnerixCore.State OnGravitationOver()
    {
      this.mGravitationTimer = 0;
      if (this.mEngine != null)
        this.mEngine.ReturnToFallingState();
      // Marks the skill done and returns stateFalling; the engine is told to return to falling
      // only when it is present.
      this.IsDone = true;
      return ObnerixCore.ObnerixCore.State.stateFalling;
    }

    private enum InternalState
    {
      Apply,
      ClearLine,
      Gravity,
    }
  }
}
