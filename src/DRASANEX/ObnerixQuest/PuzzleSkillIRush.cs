using System.Collections;
using System.Collections.Generic;
using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixQuest
{
    //====================================================================================================
    //
    //! スキル Iラッシュ
    //
    //====================================================================================================
    public class PuzzleSkillIRush : PuzzleSkillBase, IQueueSkill
    {
        private enum InternalState {
            Apply,
            Update,
        }
        InternalState mState;

        //! Iラッシュ適用のターンカウント
        int mRushTurnNum;

        //!コンストラクタ
        public PuzzleSkillIRush(SkillData.Info info,int attribute,QuestEngine engine) :
            base(info.effectType1,info.skillId,attribute,engine)
        {
            mState = InternalState.Apply;

            // The limit counts generated pieces, not drops.
            this.mRushTurnNum = info.effectParam1_3;
        }

        //====================================================================================================
        //! スキル適用動作 
        //
        // @return           次のステート 
        //====================================================================================================
        public override ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs)
        {
            // Both internal states leave the result at statePuzzleSkill; the queue rewrite happens
            // in PrepareTetriminoQueue.
            ObnerixCore.ObnerixCore.State	state = ObnerixCore.ObnerixCore.State.statePuzzleSkill;

            switch ( mState )
            {
                case InternalState.Apply:
                {
                    break;
                }
                case InternalState.Update:
                {
                    break;
                }
            }
            
            return	state;
        }

        public override void Initialize()
        {
        }

        public ObnerixCore.ObnerixCore.State PrepareTetriminoQueue()
        {
            QuestTetriminoQueue queue = (QuestTetriminoQueue)mEngine.Queue;

            List<sTetriminoInfo> candidate = new List<sTetriminoInfo>();
            // Draining the queue first lets it be rebuilt in its original order, with only the
            // chosen entries replaced.
            while (!queue.GetQueue().IsEmpty()) {
                sTetriminoInfo next = queue.GetQueue().Dequeue();
                candidate.Add(next);
            }

            //ネクストキューの数でループ
            for (int i = 0; i < candidate.Count && mTurnCount < mRushTurnNum; ++i)
            {
                candidate[i] = Generate(TetriminoId.Type.typeInvalid);
            }

            // Only the first three candidates go back; any further dequeued pieces are not
            // enqueued again.
            for (int i = 0; i < 3 && i < candidate.Count; i++) {
                queue.GetQueue().Enqueue(candidate[i]);
            }

            // When the queue is not full after the candidates go back, Fill is asked to top it up
            // before the redraw.
            if (!queue.GetQueue().IsFull()) {
                queue.Fill();
            }
            //ネクスト表示を更新
            ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCore.ObnerixCoreMessage.Id.messageViewUpdateNext,null);

            mState = InternalState.Update;

            return	ObnerixCore.ObnerixCore.State.stateFalling; 
        }

        public ObnerixCore.sTetriminoInfo Generate(TetriminoId.Type initialType)
        {
            ObnerixCore.sTetriminoInfo info = new ObnerixCore.sTetriminoInfo( TetriminoId.Type.typeI );
            mTurnCount++;
            if( mRushTurnNum <= mTurnCount ){
                mIsDone = true; 
            }

            return info;
        }

        public override void Resume( System.Object data )
        {
            if( data != null ) 
            {
                PuzzleData.PuzzleSkillInfo info = data as PuzzleData.PuzzleSkillInfo;
                if( null != info ) {
                    mId = info.id;
                    mType = (SkillData.SkillType)info.type;
                    // Restoring mTurnCount keeps the rush from starting over; mRushTurnNum is not
                    // in the saved info and keeps its constructor value.
                    mTurnCount = info.turn;
                    mAttribute = info.attribute;
                }
            }
        }

    }
}
