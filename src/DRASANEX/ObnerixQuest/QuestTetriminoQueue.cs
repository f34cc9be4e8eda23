/*
 * Extends the piece queue so that each dequeue sends a message and refills from the generator, and
 * adds a side store for pieces. StorageQueueTetrimino drains the live queue into the store,
 * dropping invalid entries. While no queue skill is active, GenerateTetrimino hands stored pieces
 * back one per refill in their original order; FillBackFromQueueStorage instead moves them back at
 * once until the queue is full. While a skill is active, the skill manager's piece replaces the
 * generated one and stored pieces wait.
 */
using System;
using DRASANEX.ObnerixCore;
using System.Collections.Generic;

namespace DRASANEX.ObnerixQuest
{
    public class QuestTetriminoQueue : TetriminoQueue
    {
        private PuzzleSkillManager mPuzzleSkillManager;
        private System.Collections.Generic.Queue<sTetriminoInfo> mQueueStorage;

        public QuestTetriminoQueue (ITetriminoGenerator generator, int queueSize, PuzzleSkillManager manager) :
            base(generator, queueSize) {            
            mPuzzleSkillManager = manager;
            mQueueStorage = new System.Collections.Generic.Queue<sTetriminoInfo>();
        }
        public override sTetriminoInfo Dequeue() {

            sTetriminoInfo ret = mQueue.Dequeue();
            ObnerixCoreMessaging.GetServer().MessageSend(1034, null);
            Enqueue();
            return ret;
        }
        public override sTetriminoInfo GenerateTetrimino() {
            // The base piece is always generated first, even when the skill result or a stored
            // piece then replaces it.
            sTetriminoInfo ret = base.GenerateTetrimino();
            if( IsAppliedSkill() ) {
                ret = mPuzzleSkillManager.ExecQueueSkill( ret.tetriminoType );
            } 
			//退避キューにテトリミノがあったら取り出す Enqueue は GenerateTetriminoを呼ぶので QuestTetriminoQueue.GenerateTetrimino が再度呼ばれる
            else if( mQueueStorage.Count > 0 ) {
                ret = mQueueStorage.Dequeue();
            }
            return ret;
        }
        public DRASANEX.ObnerixCore.Queue<sTetriminoInfo> GetQueue() {
            return mQueue;
        }

        public void StorageQueueTetrimino() {
            while( !mQueue.IsEmpty() ) {
                sTetriminoInfo temp = mQueue.Dequeue();
                if( temp.tetriminoType != TetriminoId.Type.typeInvalid ) {
                    mQueueStorage.Enqueue( temp );
                    UnityEngine.Debug.LogWarning("QuestTetriminoQueue.StorageQueueTetrimino:" + temp.tetriminoType );
                }
            }
        }
        public void AddStorageQueue(sTetriminoInfo tetriminoInfo ) {
            if( mQueueStorage != null ) {
                mQueueStorage.Enqueue( tetriminoInfo );
                UnityEngine.Debug.LogWarning("QuestTetriminoQueue.AddStorageQueue:" + tetriminoInfo.tetriminoType );
            }
        }
        public void ClearStorageQueue() {
            if( mQueueStorage != null ) {
                mQueueStorage.Clear();
                UnityEngine.Debug.LogWarning("QuestTetriminoQueue.ClearStorageQueue:");
            }
        }
        public bool IsAppliedSkill() {
            // A queue built without a skill manager never applies a skill.
            return mPuzzleSkillManager != null && mPuzzleSkillManager.IsAppliedQueueSkill();
        }
        public void FillBackFromQueueStorage() {
            if( mQueueStorage == null ) {
                return;
            }
            while( !mQueue.IsFull() && mQueueStorage.Count > 0 ) {
                mQueue.Enqueue( mQueueStorage.Dequeue() );
            }
        }
    }
}
