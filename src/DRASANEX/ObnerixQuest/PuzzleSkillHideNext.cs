/*
 * Hides the next-piece preview for a set number of drops. Starting or resuming the skill sends a
 * hide message through the core messaging server. Each drop counted by DropCountUp advances
 * mTurnCount, and once that count reaches the limit from the skill data, StopApplying sends the
 * matching show message and marks the skill done. The inherited turn counter is the only progress
 * kept, so Resume restores it before sending the hide message again.
 */
using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixQuest
{
    //====================================================================================================
    //
    //! スキル：ネクスト非表示 
    //
    //====================================================================================================
    public class PuzzleSkillHideNext : PuzzleSkillBase
    {
        private enum InternalState {
            Apply,
            Update,
        }

        //! ネクスト非表示スキル適用のターンカウント
        int mApplyTurnNum;

        //!コンストラクタ
        public PuzzleSkillHideNext(SkillData.Info info,int attribute,QuestEngine engine) :
            base(info.effectType1,info.skillId,attribute,engine)
        {

            // The cast truncates toward zero, so an effectRandom1 of 3.9 gives a limit of three
            // drops; a limit of zero or less ends the skill on the first drop.
            mApplyTurnNum = (int)info.effectRandom1;
        }

        //====================================================================================================
        //! スキル適用動作 
        //
        // @param[in] param 指定して同期させる時の同期対象情報
        // @return           次のステート 
        //====================================================================================================
        public override ObnerixCore.ObnerixCore.State StartApplying(System.Object param)
        {
            UnityEngine.Debug.LogWarning("PuzzleSkillHideNext.StartApplying:" + mTurnCount + " / " + mApplyTurnNum);

            // The state returned by Apply is discarded, and the caller is sent to stateFalling so
            // play goes on with the preview hidden.
            Apply(0);
            return ObnerixCore.ObnerixCore.State.stateFalling;
        }

        public override void StopApplying()
        {
            UnityEngine.Debug.LogWarning("PuzzleSkillHideNext.StopApplying:" + mTurnCount + " / " + mApplyTurnNum);

            //ネクスト非表示を解除
            ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCore.ObnerixCoreMessage.Id.messageSkillHideNext,new MessageParam<bool>(false));

            mIsDone = true;
        }

        public override ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs)
        {
            // There is no per-frame work, so the skill reports statePuzzleSkill whenever it is
            // polled; its effect comes from StartApplying and DropCountUp instead.
            ObnerixCore.ObnerixCore.State	state = ObnerixCore.ObnerixCore.State.statePuzzleSkill;

            return	state;
        }

        //====================================================================================================
        //
        //! スキル適用動作 
        //
        // @return           次のステート 
        //====================================================================================================
        ObnerixCore.ObnerixCore.State Apply(int deltaTimeMs)
        {
            //ネクストを非表示にする
            ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCore.ObnerixCoreMessage.Id.messageSkillHideNext,new MessageParam<bool>(true));

            return	ObnerixCore.ObnerixCore.State.stateGenerate; 
        }

        //====================================================================================================
        //
        //! ドロップカウント加算処理 
        //
        // @param     なし 
        // @return    なし 
        //====================================================================================================
        public override void DropCountUp()
        {
            mTurnCount++;

            // With a limit of 3, the third drop raises mTurnCount from 2 to 3, and this branch
            // shows the preview again.
            if( mTurnCount >= mApplyTurnNum ){
                StopApplying(); 
            }
        }

        //リジューム時の復元処理
        public override void Resume( System.Object data )
        {
            if( data != null )
            {
                PuzzleData.PuzzleSkillInfo info = data as PuzzleData.PuzzleSkillInfo;
                if( null != info ) {
                    mId = info.id;
                    mType = (SkillData.SkillType)info.type;
                    mTurnCount = info.turn;
                    mAttribute = info.attribute;

                    // mApplyTurnNum is not part of the saved info and keeps its constructor value,
                    // so a resumed skill ends after the remaining drops; the hide message is sent
                    // again so the preview is hidden after the resume.
                    Apply(0);
                }
            }
        }
    }
}
