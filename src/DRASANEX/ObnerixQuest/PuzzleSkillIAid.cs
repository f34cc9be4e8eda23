using System.Collections;
using System.Collections.Generic;
using DRASANEX.ObnerixCore;
using System;

namespace DRASANEX.ObnerixQuest
{
    //====================================================================================================
    //
    //! スキル Iエイド
    //
    //====================================================================================================
    public class PuzzleSkillIAid : PuzzleSkillBase, IQueueSkill
    {
        private enum InternalState {
            Apply,
            Update,
        }
        InternalState mState;

        //! テトリミノ生成後の出現確率
        float mAidProbability;

        //! テトリミノ生成時の出現確率
        float mBasicProbability;

        //! テトリミノ生成時の出現率上昇確率
        float mIncreasedProbability;

        //! テトリミノを生成するターンカウント
        int mAidTurnNum;

        //! 分解能
        int mResolution;

        //! 出現させるテトリミノタイプ配列
        int[] mTypeArray;

        //!コンストラクタ
        public PuzzleSkillIAid(SkillData.Info info,int attribute,QuestEngine engine) :
            base(info.effectType1,info.skillId,attribute,engine)
        {
            mState = InternalState.Update;

            this.mAidProbability = info.effectRandom1;
            this.mAidTurnNum = info.effectParam1_3;

            mBasicProbability = 1f / 7f;
            mResolution = 700;
            mTypeArray = new int[mResolution];
            mIncreasedProbability = mBasicProbability + (mAidProbability / 100f);
            
            int aidTetriminoNum = ((int)Math.Floor((double)(mResolution * mIncreasedProbability)));
            int otherTetriminoNum = mResolution - aidTetriminoNum;
            int typeRatio = (int)Math.Floor((double)(otherTetriminoNum / 6f));

            int tetriminoIndex = 0;
            TetriminoId.Type[] typeArray = 
            {
                TetriminoId.Type.typeJ, TetriminoId.Type.first, TetriminoId.Type.typeO, TetriminoId.Type.typeS, 
                TetriminoId.Type.typeT, TetriminoId.Type.typeZ
            };
            //aidTetriminoNum以外からtypeRatio分ずつの数の6種類のテトリミノからなる配列を作る
            for (int i = 0; i < 6; i++) {
                for (int num = 0; num < typeRatio; num++) {
                    mTypeArray[tetriminoIndex++] = (int)typeArray[i];
                }
            }
            for (int i = tetriminoIndex; i < mResolution; i++) {
                mTypeArray[i] = (int)TetriminoId.Type.typeI;
            }
            mTypeArray.Shuffle();

            UnityEngine.Debug.LogWarning("スキルIエイド: " + mAidTurnNum + " / " + mBasicProbability + " / " + mAidProbability + " / " +  mIncreasedProbability + " / " +  mResolution + " / " + aidTetriminoNum + " / " + otherTetriminoNum);

        }

        //====================================================================================================
        //! スキル適用動作 
        //
        // @return           次のステート 
        //====================================================================================================
        public override ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs)
        {
            ObnerixCore.ObnerixCore.State	state = ObnerixCore.ObnerixCore.State.statePuzzleSkill;

            // Both internal states leave the result at statePuzzleSkill; the skill does its work
            // from PrepareTetriminoQueue.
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

            //ネクストキューの数でループ
            for (int i = 0; i < 3 && mTurnCount < mAidTurnNum; ++i)
            {
                // Slots are replaced in place, so the order and length of the queue stay the same.
                queue.GetQueue().Elements[i] = Generate(queue.GetQueue().Elements[i].tetriminoType);
            }

            //ネクスト表示を更新
            ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCore.ObnerixCoreMessage.Id.messageViewUpdateNext,null);

            mState = InternalState.Update;

            return	ObnerixCore.ObnerixCore.State.stateFalling; 
        }

        public ObnerixCore.sTetriminoInfo Generate(TetriminoId.Type initialType)
        {
            TetriminoId.Type type = initialType;
            if( initialType != TetriminoId.Type.typeI ){
                mTypeArray = mTypeArray.Shuffle();
                if (mTypeArray[0] == (int)TetriminoId.Type.typeI) {
                    type = (TetriminoId.Type)mTypeArray[0];
                }
            }
            ObnerixCore.sTetriminoInfo info = new ObnerixCore.sTetriminoInfo(type);

            // Each call counts as one aided piece, whether or not the type changed.
            mTurnCount++;
            if( mAidTurnNum <= mTurnCount ){
                mIsDone = true; 
            }
            UnityEngine.Debug.LogWarning("PuzzleSkillIRush.Generate:" + mTurnCount + "/ " + initialType + " => " + type);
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
                    // Only identity, type, turn count and attribute are restored; the table and
                    // the turn limit come from the constructor.
                    mTurnCount = info.turn;
                    mAttribute = info.attribute;
                }
            }
        }

    }
}
