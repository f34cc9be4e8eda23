/*
 * Slows falling for a set number of turns: StartApplying sets the rate returned by
 * GetFallSpeedRate, and TurnCountUp marks the skill done once its turn limit is reached. Resume
 * rebuilds the skill from saved data.
 */
using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixQuest
{
	public class PuzzleSkillSlowDrop : PuzzleSkillBase, IFallSpeedSkill
	{
		private int   mLateSpeedLevel;
		private float mLateSpeed;
		private int   mApplyTurnNum;
		
		enum InternalState
		{
			Apply,
			Update
		}
		
		public PuzzleSkillSlowDrop( SkillData.Info info, int attribute, QuestEngine engine ) : base( info.effectType1, info.skillId, attribute, engine )
		{
			mLateSpeedLevel = (int)info.effectRandom1;
			mApplyTurnNum   = info.effectParam1_3;
			mLateSpeed		= 0.0f;
		}
		
		public override DRASANEX.ObnerixCore.ObnerixCore.State StartApplying( object param )
		{
			// Until this runs, GetFallSpeedRate returns 0.
			mLateSpeed = (float)mLateSpeedLevel;
			return DRASANEX.ObnerixCore.ObnerixCore.State.stateFalling;
		}
		
		public override void StopApplying()
		{
			mIsDone = true;
		}
		
		public override DRASANEX.ObnerixCore.ObnerixCore.State UpdateState( int deltaTimeMs )
		{
			DRASANEX.ObnerixCore.ObnerixCore.State state = DRASANEX.ObnerixCore.ObnerixCore.State.statePuzzleSkill;
			
			return state;
		}
		
		public override void TurnCountUp()
		{
			mTurnCount++;
			// A limit of 0 or less ends the skill on its first counted turn.
			if( mTurnCount >= mApplyTurnNum ){
				mIsDone = true;
			}
			
		}
		
		public float GetFallSpeedRate()
		{
			return mLateSpeed;
		}
	
		// Save/Load 用
		public	override void Resume(object  data)
		{
			if(data != null)
			{
				// Data that is not a PuzzleSkillInfo is ignored, so nothing is restored.
				PuzzleData.PuzzleSkillInfo	info= data as PuzzleData.PuzzleSkillInfo;
				if(info != null)
				{
					mId = info.id;
					mType = (SkillData.SkillType)info.type;
					mTurnCount = info.turn;
					mAttribute = info.attribute;
					// Restores the saved turn count before reapplying, so only the remaining turns
					// are still to run.
					StartApplying(null);
					DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend( 1122, null );
				}
			}
		}
	
	}
}
