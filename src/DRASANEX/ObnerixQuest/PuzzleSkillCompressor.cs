/*
 * Removes rows from the top of the line stack, one per 100 ms, up to mCompressionLineNum rows.
 * Apply notifies observers once and moves to Compress. Each tick then clears the top stack line,
 * applies line gravity at once, and sends the effect and message 1117. When no stack line is found
 * above row 0 or the limit is reached, the number compressed is added to the engine's count and
 * control returns to the falling state.
 */
using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixQuest
{
  public class PuzzleSkillCompressor : PuzzleSkillBase
  {
    private PuzzleSkillCompressor.InternalState mState;
    private int mCompressionLineNum;
    private int mCompCount;
    private int mGravitationTimer;

    public PuzzleSkillCompressor(
      SkillData.Info info,
      int attribute,
      QuestEngine engine)
      : base(info.effectType1, info.skillId, attribute, engine)
    {
      this.mState = PuzzleSkillCompressor.InternalState.Apply;
      this.mCompressionLineNum = (int) info.effectRandom1;
      this.mCompCount = 0;
    }

    public override ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs)
    {
      ObnerixCore.ObnerixCore.State state = ObnerixCore.ObnerixCore.State.statePuzzleSkill;
      switch (this.mState)
      {
        case PuzzleSkillCompressor.InternalState.Apply:
          state = this.Apply(deltaTimeMs);
          break;
        case PuzzleSkillCompressor.InternalState.Compress:
          state = this.Compress(deltaTimeMs);
          break;
      }
      return state;
    }

    private ObnerixCore.ObnerixCore.State Apply(int deltaTimeMs)
    {
      this.mMatrix.NotifyObservers(12);
      this.mState = PuzzleSkillCompressor.InternalState.Compress;
      return ObnerixCore.ObnerixCore.State.statePuzzleSkill;
    }

    private ObnerixCore.ObnerixCore.State Compress(int deltaTimeMs)
    {
      bool flag = false;
      ObnerixCore.ObnerixCore.State state = ObnerixCore.ObnerixCore.State.statePuzzleSkill;
      this.mGravitationTimer += deltaTimeMs;
      if (this.mGravitationTimer >= this.GetCurrentGravityTimePerRow())
      {
        this.mGravitationTimer -= this.GetCurrentGravityTimePerRow();
        int topStackLineRow = MatrixUtils.GetTopStackLineRow(this.mMatrix);
        // A top stack row of 0 or less ends the skill, as does reaching the limit; a limit of 0
        // ends it on the first tick with nothing compressed.
        if (topStackLineRow > 0 && this.mCompressionLineNum > this.mCompCount)
        {
          this.mMatrix.ClearLine(topStackLineRow);
          QuestMatrixUtils.ApplyLineGravity(this.mMatrix);
          // The effect is reported at the cleared row minus 1 and is sent after gravity has
          // already been applied.
          PuzzleSkillEffectInfo effectInfo1 = new PuzzleSkillEffectInfo(0, new MessageParam<int>(topStackLineRow - 1));
          ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1109, effectInfo1);
          ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1117, null);
          ++this.mCompCount;
          this.mMatrix.NotifyObservers(10);
        }
        else
          flag = true;
      }
      if (flag)
      {
        if (this.mEngine != null)
        {
          // When the engine is null the count is not recorded, but the skill still finishes and
          // returns stateFalling.
          this.mEngine.AddCompressStackCount(this.mCompCount);
          this.mEngine.ReturnToFallingState();
        }
        this.mGravitationTimer = 0;
        state = ObnerixCore.ObnerixCore.State.stateFalling;
        this.IsDone = true;
      }
      return state;
    }

    private int GetCurrentGravityTimePerRow()
    {
      return 100;
    }

    private enum InternalState
    {
      Apply,
      Compress,
    }
  }
}
