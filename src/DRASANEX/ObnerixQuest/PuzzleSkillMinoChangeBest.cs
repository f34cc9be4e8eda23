/*
 * Replaces the current tetrimino with the shape that the engine's AI move selector finds best,
 * counting one turn per valid pick until mTurnNum turns are used. The constructor sets mState to
 * Apply, and nothing in this class changes it, so every UpdateState call runs Apply and swaps the
 * piece again. Resume restores the id, type, used turns and attribute from saved skill data; the
 * turn limit still comes from the constructor.
 */
using UnityEngine;
using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixQuest
{
	/// <summary>
	/// 最適化テトリミノ系のスキル実装クラス
	/// </summary>
	public class PuzzleSkillMinoChangeBest : PuzzleSkillBase, IGenerateSkill
	{
		/// <summary>
		/// 内部状態
		/// </summary>
		enum InternalState
		{
			Apply,
			Update,
		}
		private InternalState mState;
		private int mTurnNum;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="info">スキル情報</param>
		/// <param name="attribute">テトリミノの色</param>
		/// <param name="engine">クエストエンジンのインスタンス</param>
		public PuzzleSkillMinoChangeBest(SkillData.Info info, int attribute, QuestEngine engine)
			: base(info.effectType1, info.skillId, attribute, engine)
		{
			mState = InternalState.Apply;
			// Turn limit. A value of zero or less marks the skill done on the first pick.
			mTurnNum = (int)info.effectRandom1;
		}

		/// <summary>
		/// 状態の更新
		/// </summary>
		/// <returns>遷移する状態</returns>
		public override ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs)
		{
			ObnerixCore.ObnerixCore.State state = ObnerixCore.ObnerixCore.State.statePuzzleSkill;

			switch (mState)
			{
				case InternalState.Apply:
					state = Apply(deltaTimeMs);
			    	break;
				case InternalState.Update:
					break;
			}

			return state;
		}
		
		/// <summary>
		/// 適用処理
		/// </summary>
		/// <returns>遷移する状態</returns>
		public ObnerixCore.ObnerixCore.State Apply(int deltaTimeMs)
		{
			ObnerixCore.ObnerixCore.State state = ObnerixCore.ObnerixCore.State.statePuzzleSkill;

			// テトリミノ情報作成
			sTetriminoInfo info = mEngine.GetTetriminoManager().GetTetriminoInfo();
			info.tetriminoType = GetNextTetriminoType();
			
			// 解放
			state = mEngine.ChangeCurrentTetriminoForSkill(info);

			return state;
		}
		
		/// <summary>
		/// 次のテトリミノタイプ取得
		/// </summary>
		/// <returns>次テトリミノ</returns>
		public TetriminoId.Type GetNextTetriminoType()
		{
			// The manager's type is set to typeI before the AI search. A typeInvalid result counts
			// no turn but is still returned and written into the piece. For example, with mTurnNum
			// 3, the third valid pick sets mIsDone.
			mEngine.GetTetriminoManager().SetTetriminoType(TetriminoId.Type.typeI);
			TetriminoId.Type nNext
				= mEngine.GetAIMoveSelector().FindBestFitTetrimino();

			if(nNext != TetriminoId.Type.typeInvalid)
			{
				mTurnCount++;
			}

			if(mTurnNum <= mTurnCount)
			{
				mIsDone = true;
			}

			return nNext;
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
					// Restoring the used-turn count means only the remaining turns run; a limit of
					// 5 with 3 saved leaves 2.
					mTurnCount = info.turn;
					mAttribute = info.attribute;
				}
			}
		}
	}
}
