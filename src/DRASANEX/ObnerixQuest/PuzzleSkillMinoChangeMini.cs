/*
 * Turns the next several pieces into typeM pieces colored by the skill attribute, counting one
 * turn per generated piece until mMinimizeTurnNum is reached. UpdateState and Initialize do no
 * work, and PrepareTetriminoQueue does all of it. It parks the current piece in the queue's
 * storage, swaps in a typeM piece and pushes up to three more into the queue while turns remain.
 * It then tops the queue up from storage and, if the queue is still not full, with freshly made
 * pieces. Resume restores used turns from saved data, so only the rest are generated.
 */
using UnityEngine;
using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixQuest
{
	/// <summary>
	/// ミニテトリミノ系のスキル実装クラス
	/// </summary>
	public class PuzzleSkillMinoChangeMini : PuzzleSkillBase, IQueueSkill
	{
		/// <summary>
		/// 内部状態
		/// </summary>
		enum InternalState
		{
			Apply,
			Update,
		}
		private int mMinimizeTurnNum;
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="info">スキル情報</param>
		/// <param name="attribute">テトリミノの色</param>
		/// <param name="engine">クエストエンジンのインスタンス</param>
		public PuzzleSkillMinoChangeMini(SkillData.Info info,
		                                 int attribute,
		                                 QuestEngine engine)
			: base(info.effectType1, info.skillId, attribute, engine)
		{
			mMinimizeTurnNum = (int)info.effectRandom1;
		}
		
		/// <summary>
		/// 状態の更新
		/// </summary>
		/// <returns>遷移する状態</returns>
		public override ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs)
		{
			ObnerixCore.ObnerixCore.State state = ObnerixCore.ObnerixCore.State.statePuzzleSkill;
			return state;
		}
		
		/// <summary> 
		/// こいつもまだ使わない
		/// </summary>
		public override void Initialize()
		{
		}
		/// <summary>
		/// テトリミノキューフルを使ったため、キューを補完しつつ
		/// Initialize()とUpdateState()に分けて処理していたのを
		/// 1つにまとめた
		/// </summary>
		/// <returns> 次のステート </returns>
		public ObnerixCore.ObnerixCore.State PrepareTetriminoQueue()
		{
			QuestTetriminoQueue oQueue = (QuestTetriminoQueue)mEngine.Queue;
			sTetriminoInfo info = mEngine.GetTetriminoManager().GetTetriminoInfo();
			// Clearing storage first leaves only the piece being replaced in it before
			// StorageQueueTetrimino runs.
			oQueue.ClearStorageQueue();
			oQueue.AddStorageQueue(info);
			oQueue.StorageQueueTetrimino();
			ObnerixCore.ObnerixCore.State state =
				mEngine.ChangeCurrentTetriminoForSkill(Generate(TetriminoId.Type.typeInvalid));
			const int nStackMax = 3;
			// The current-piece swap has already used one turn. With a limit of 2, one more piece
			// is queued; with 5, three are queued and one turn remains.
			for(int i = 0; i < nStackMax && mTurnCount < mMinimizeTurnNum; ++i)
			{
				oQueue.GetQueue().Enqueue(Generate(TetriminoId.Type.typeInvalid));
			}
			
			if (!oQueue.GetQueue().IsFull())
			{
				// FillBackFromQueueStorageしたところでQueueが
				// ある程度空いていたのでFillを実行
				oQueue.FillBackFromQueueStorage();
			}

			// キューを補完しておく
			if (!oQueue.GetQueue().IsFull())
			{
				// FillBackFromQueueStorageしても
				// Queueが空いていたので、新しくTetriminoを生成してFill
				oQueue.Fill();
			}
			
			// Update goes out only after the queue is final, so listeners see the refilled queue.
			ObnerixCoreMessaging.GetServer().MessageSend(
				(int) MessageTypes.Update, null);
			return state;
		}
		
		/// <summary>
		/// テトリミノ情報作成処理
		/// </summary>
		/// <returns>テトリミノ情報</returns>
		public sTetriminoInfo Generate(TetriminoId.Type initialType)
		{
			// initialType is not used. Every call yields a typeM piece, counts one turn and sets
			// mIsDone once the limit is reached.
			sTetriminoInfo info = new sTetriminoInfo(TetriminoId.Type.typeM);
			info.color = mAttribute;
			mTurnCount++;
			
			if(mMinimizeTurnNum <= mTurnCount)
			{
				mIsDone = true;
			}
			
			return info;
		}
		
		/// <summary>
		/// レジュームメッセージに対するハンドラ登録
		/// </summary>
		public override void Resume(object data)
		{
			// 残りターンだけ復帰する
			if (data != null)
			{
				PuzzleData.PuzzleSkillInfo info = data as PuzzleData.PuzzleSkillInfo;
				if (info != null)
				{
					mId = info.id;
					mType = (SkillData.SkillType) info.type;
					mTurnCount = info.turn;
					mAttribute = info.attribute;
				}
			}
			
			Debug.LogWarning("PuzzleSkillMinoChangeMini.Resume:" + this.mTurnCount + " / " + this.mMinimizeTurnNum);
		}
	}
}
