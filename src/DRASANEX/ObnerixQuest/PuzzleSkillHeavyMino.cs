/*
 * Makes the falling piece break through the blocks beneath it: each step clears the cells directly
 * under its four minos and moves it down one row. StartApplying only switches on the
 * drop-prediction effect and returns stateFalling. UpdateState runs the single Break step on a 250
 * ms timer until the piece is locked and the engine is handed stateEliminate. mCount tracks the
 * steps that actually broke blocks, and mBreakLineNum sets how many are needed before the piece
 * may stop on landing. Resume restores saved skill fields and runs StartApplying again.
 */
using DRASANEX.ObnerixCommon;
using DRASANEX.ObnerixCore;
using UnityEngine;

namespace DRASANEX.ObnerixQuest
{
	public class PuzzleSkillHeavyMino : PuzzleSkillBase
	{
		private const int mBreakTime = 250;

		private enum InternalState
		{
			Break = 0
		}
		private InternalState mState = InternalState.Break;
		/// <summary>
		/// Required number of block-breaking steps, truncated from effectRandom1.
		/// </summary>
		private int mBreakLineNum;
		private int mCount;
		private int mElapsed;
		/// <summary>
		/// Recomputed on each step. It becomes false when any mino has no valid row below it or
		/// sits above a line-stack row.
		/// </summary>
		private bool mCanBreak = true;

		public PuzzleSkillHeavyMino(SkillData.Info info, int attribute, QuestEngine engine)
			: base((SkillData.SkillType)info.effectType1, info.skillId, attribute, engine)
		{
			mState = InternalState.Break;
			mBreakLineNum = (int)info.effectRandom1;
			mCount = 0;
			mElapsed = 0;
		}

		/// <summary>
		/// With no current piece type, the skill is marked done at once. Otherwise it first sends a
		/// default DropTetriminoEffectInfo, then an enabled one in white carrying the skill type.
		/// Both paths return stateFalling.
		/// </summary>
		public override ObnerixCore.ObnerixCore.State  StartApplying(object param)
		{
			TetriminoId.Type tetriminoType = mEngine.GetTetriminoManager().GetTetriminoType();
			
			if (tetriminoType == TetriminoId.Type.typeInvalid)
			{
				mIsDone = true;
				return ObnerixCore.ObnerixCore.State.stateFalling;
			}

			// 前の状態に戻す意味でエフェクトを停止させる
			ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessaging.DropTetriminoMessage.StartPredictSprite, new DropTetriminoEffectInfo());

			// スキル発動を表すエフェクトを起動する
				
			ObnerixCoreMessaging.GetServer().MessageSend(
				(int)ObnerixCoreMessaging.DropTetriminoMessage.StartPredictSprite, 
				new DropTetriminoEffectInfo(
				true, 
				Color.white, 
				(int)mType));

			return ObnerixCore.ObnerixCore.State.stateFalling;
		}

		public override void  StopApplying()
		{
			// 前の状態に戻す意味でエフェクトを停止させる
			ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessaging.DropTetriminoMessage.StartPredictSprite, new DropTetriminoEffectInfo());
		}

		public override ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs)
		{
			ObnerixCore.ObnerixCore.State nextState = ObnerixCore.ObnerixCore.State.statePuzzleSkill;

			switch (mState)
			{
				case InternalState.Break:
					nextState = BreakMino(deltaTimeMs); break;
			}

			return nextState;
		}
		
		/// <summary>
		/// Example with mBreakLineNum 2: the piece drops one row every 250 ms. Steps that break
		/// something raise mCount and steps into empty rows do not. After the second counting step,
		/// the piece locks on the first step that leaves it unable to move down. It also locks
		/// without breaking when any mino has no valid row below or is above a line-stack row.
		/// </summary>
		private ObnerixCore.ObnerixCore.State BreakMino(int deltaTimeMs)
		{
			ObnerixCore.ObnerixCore.State nextState = ObnerixCore.ObnerixCore.State.statePuzzleSkill;
			
			mElapsed += deltaTimeMs;
			
			if (mElapsed >= mBreakTime)
			{
				mElapsed -= mBreakTime;

				Tetrimino currentTetrimino = mEngine.GetTetriminoManager().GetCurrentTetrimino(false);
				mCanBreak = true;
				
				if (currentTetrimino != null)
				{
					ObnerixUtils.Coord2i[] coords = new ObnerixUtils.Coord2i[4];
					
					// Stops at the first mino that fails. Coordinates after it stay unfilled, but
					// breaking is skipped in that case.
					for (Tetrimino.MinoID minoId = Tetrimino.MinoID.minoIDRoot; minoId < Tetrimino.MinoID.minoId_e && mCanBreak; ++minoId)
					{
						coords[(int)minoId].mX = currentTetrimino.GetMinoCol(minoId);
						coords[(int)minoId].mY = currentTetrimino.GetMinoRow(minoId);
						
						if (!mMatrix.IsValidRowIndex(coords[(int)minoId].mY - 1) ||
							MatrixAnalyser.AnalyseRow(mMatrix, coords[(int)minoId].mY - 1, MatrixAnalyser.RowPattern.rowPatternStock))
						{
							mCanBreak = false;
						}	
					}

					if (mCanBreak)
					{
						bool blockExist = false;
						
						// ブロックを砕く
						for (Tetrimino.MinoID minoId = Tetrimino.MinoID.minoIDRoot; minoId < Tetrimino.MinoID.minoId_e; ++minoId)
						{
							Mino mino = mMatrix.GetAt(coords[(int)minoId].mX, coords[(int)minoId].mY - 1);
							if (mino != null)	// ミノがあったらエフェクトを流して壊されたことを表現する
							{
								blockExist = true;
								// The effect is placed at the mino's own cell, one row above the
								// cell being cleared.
								PuzzleSkillEffectInfo effectInfo = new PuzzleSkillEffectInfo((int)MinoSpriteManager.Type.Break, 
									new Vector2(coords[(int)minoId].mX, coords[(int)minoId].mY));
								ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessaging.AuraEffectMessage.StartEffect, effectInfo);
							}
		
							// Cleared whether or not a block was there, so the move that follows
							// finds the cells empty.
							mMatrix.SetAt(null, coords[(int)minoId].mX, coords[(int)minoId].mY - 1);
						}
		
						// ミノを落とす
						AnvilMoveTetrimino(Orientation.Type.south);
						
						if (blockExist)
						{
							++mCount;
						}
					}
				}

				// 自然落下か、これ以上下にミノを動かすことができないなら、時間切れ終了
				if (!mCanBreak || (mCount >= mBreakLineNum && !mEngine.GetTetriminoManager().CanTranslate(Orientation.Type.south, 1)))
				{
					// Locks the piece where it stands, clears the current type and hands the
					// engine stateEliminate.
					mEngine.TetriminoManager.OnLocked(mEngine.GetMatrix());
					mEngine.TetriminoManager.SetTetriminoType(TetriminoId.Type.typeInvalid);
					mIsDone = true;
					nextState = ObnerixCore.ObnerixCore.State.stateEliminate;
				}

				mMatrix.NotifyObservers((int)MatrixStatus.StatusFlag.needCheckClearable);
			}
			
			return nextState;
		}
		
		// @fn   			bool AnvilMoveTetrimino(Orientation::Type orientation)
		// @param	param0	移動方向
		// @retval	ret0	成否
		// @brief			普通に移動させると直前に接地したかどうか分からなくなるので。。
		private bool AnvilMoveTetrimino(Orientation.Type orientation)
		{
			bool ret = false;
			
			TetriminoManager tetriminoManager = mEngine.GetTetriminoManager();
			// Moves one row through Translate and reports success or failure by message. Success
			// also requests a view update.
			if (tetriminoManager.Translate(orientation, 1))
			{
				ret = true;

				ObnerixCoreMessaging.GetServer().MessageSend(
					(int)ObnerixCoreMessaging.TetriminoMessage.MoveTetriminoSuccess,
					orientation);
				mMatrix.NotifyObservers((int)MatrixStatus.StatusFlag.needUpdate);
			}
			else
			{
				ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessaging.TetriminoMessage.MoveTetriminoFail, null);
			}
			
			return ret;
		}

		/// <summary>
		/// Does nothing unless data is a PuzzleData.PuzzleSkillInfo. Otherwise it copies the id,
		/// type, turn count and attribute, then calls StartApplying(null), which restores the
		/// effect or ends the skill if no piece is falling. mCount and mElapsed are not restored.
		/// </summary>
		public override void Resume(object data)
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

					StartApplying(null);
				}
			}
		}
	}
}
