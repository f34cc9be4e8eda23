/*
 * Turns a darkness effect on and off through message 1116 and keeps it for mApplyTurnNum drops.
 * StartApplying and Resume send true. StopApplying sends false and marks the skill done, and
 * DropCountUp marks it done once the turn count reaches the limit. UpdateState does nothing.
 */
using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixQuest
{
  public class PuzzleSkillDarkness : PuzzleSkillBase
  {
    private int mApplyTurnNum;

    public PuzzleSkillDarkness(SkillData.Info info, int attribute, QuestEngine engine) : base(info.effectType1, info.skillId, attribute, engine)
    {
      this.mApplyTurnNum = (int) info.effectRandom1;
    }

    public override ObnerixCore.ObnerixCore.State StartApplying(object param)
    {
      // Apply's returned state is ignored here; the caller always gets stateFalling.
      this.Apply(0);
      return ObnerixCore.ObnerixCore.State.stateFalling;
    }

    public override void StopApplying()
    {
      ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1116, new MessageParam<bool>(false));
      this.mIsDone = true;
    }

    public override ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs)
    {
      return ObnerixCore.ObnerixCore.State.statePuzzleSkill;
    }

    private ObnerixCore.ObnerixCore.State Apply(int deltaTimeMs)
    {
      ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1116, new MessageParam<bool>(true));
      return ObnerixCore.ObnerixCore.State.stateGenerate;
    }

    public override void DropCountUp()
    {
      ++this.mTurnCount;
      if (this.mTurnCount < this.mApplyTurnNum)
        return;
      this.mIsDone = true;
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
      // Resending the true message restores the effect after the saved turn count is reloaded.
      this.Apply(0);
    }

    private enum InternalState
    {
      Apply,
      Update,
    }
  }
}
