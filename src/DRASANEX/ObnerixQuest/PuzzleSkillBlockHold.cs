/*
 * Turns block hold on through a SetBlockHold message when the skill is applied or resumed. It
 * turns hold off once the drops counted by DropCountUp reach the configured number. StartApplying
 * returns the falling state at once and UpdateState never changes state, so the skill ends only
 * through StopApplying, which also marks it done.
 */
using UnityEngine;
using static DRASANEX.ObnerixCommon.ObnerixUtils;
using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixQuest
{
	public class PuzzleSkillBlockHold : PuzzleSkillBase
	{
        private int mApplyTurnNum;

        public PuzzleSkillBlockHold(SkillData.Info info, int attribute, QuestEngine engine)
            : base (info.effectType1, info.skillId, attribute, engine)
        {
            // Drop limit taken from effectRandom1; zero or less ends the skill on the first drop.
            mApplyTurnNum = (int)info.effectRandom1;
        }
        
        public override ObnerixCore.ObnerixCore.State StartApplying(object param)
		{
			Apply(0);
			return ObnerixCore.State.stateFalling;
		}

        public override void StopApplying()
        {
			ObnerixCoreMessaging.CoreServer server = ObnerixCoreMessaging.GetServer ();
			server.MessageSend ((int)QuestMessage.SetBlockHold, new MessageParam<bool> (false));
            mIsDone = true;
        }

		public override ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs)
		{
			ObnerixCore.State res = ObnerixCore.State.statePuzzleSkill;

			return res;
		}

		private ObnerixCore.State Apply(int deltaTimeMs)
		{
			ObnerixCoreMessaging.CoreServer server = ObnerixCoreMessaging.GetServer ();
			server.MessageSend ((int)QuestMessage.SetBlockHold, new MessageParam<bool> (true));

			return ObnerixCore.State.stateGenerate;
		}

        private enum InternalState
        {
            Apply,
            Update,
        }

        public override void DropCountUp()
        {
            mTurnCount++;
            if (mTurnCount >= mApplyTurnNum)
            {
                StopApplying();
            }
        }

		/// <summary>
		/// Restores id, type, attribute and the drops already counted from saved info, then sends
		/// hold on again. Null data, or data of another type, is ignored.
		/// </summary>
		public override void Resume (object data)
		{
			if (data != null)
			{
				PuzzleData.PuzzleSkillInfo info = data as PuzzleData.PuzzleSkillInfo;
				if (info != null)
				{
					mId = info.id;
					mType = (SkillData.SkillType)info.type;
					mTurnCount = info.turn;
					mAttribute = info.attribute;

					Apply (0);
				}
			}
		}
	}
}
