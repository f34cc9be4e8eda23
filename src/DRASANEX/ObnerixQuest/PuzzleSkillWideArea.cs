/*
 * Puzzle skill that temporarily widens the field and then restores it. ResizeToSkillField
 * snapshots up to 12x21 cells into mMinos, resizes the matrix to 12x42 and launches sprites that
 * fly the old blocks into the wide layout. ReturnToOrigin snapshots the wide board, resizes back
 * to 8x28, flies the central 8 columns home and fades out the rest. UpdateState then steps through
 * Finish, Eliminate and PushStack: it waits for sprites to finish, clears lines, and converts them
 * into a light-blue stock. The skill stays applied until the number of turns set by effectRandom1
 * has passed.
 */
using System;
using System.Collections.Generic;
using DRASANEX.ObnerixCore;
using UnityEngine;

namespace DRASANEX.ObnerixQuest
{
	// ワイドエリア MMORPG WideArea ----------------------------------------
	public class PuzzleSkillWideArea : PuzzleSkillAreaBase, IFieldSkill
	{
		public enum InternalState
		{
			Apply = 0,
			Finish,
			Eliminate,
			PushStack,
		};

		/// <summary>
		/// The sub-step run by UpdateState. The two resize methods and the state methods set it.
		/// </summary>
		private InternalState	mState;

		// 元に戻すために最初の盤面を保存しておくもの
		private Mino[,]        mMinos;

		/// <summary>
		/// Number of turns the skill lasts, taken from effectRandom1 and compared against
		/// mTurnCount.
		/// </summary>
		private int   mApplyTurnNum = 0;

		/// <summary>
		/// Created in Eliminate and read by PushStack. It is nulled when either step ends the
		/// skill.
		/// </summary>
		private LineClearInfo mLineClearInfo = null;
		/// <summary>
		/// Number of 100 ms trim steps done in PushStack so far.
		/// </summary>
		private int   mTrimCount = 0;
		/// <summary>
		/// Accumulates frame time in ms for the trim steps.
		/// </summary>
		private int   mStackTimer = 0;

		private delegate void _SetupMinoSprite(MinoSpriteManager.MinoSpriteData md, int col, int row);

		//********************************************************************
		public PuzzleSkillWideArea(SkillData.Info info, int attribute, QuestEngine engine)
			: base(info.effectType1, info.skillId, attribute, engine)
		{
			mState = InternalState.Apply;
			mApplyTurnNum = (int)info.effectRandom1;
			mMinos = new Mino[12, 21];
		}

		//********************************************************************
		// スキル初期化
		public override void Initialize()
		{
			//何もしない
		}

		//********************************************************************
		// 状態を更新する
		public override ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs)
		{
			// Any state without a case keeps the engine in statePuzzleSkill.
			ObnerixCore.State state = ObnerixCore.State.statePuzzleSkill;

			switch (mState)
			{
					case InternalState.Apply:
					state = this.Apply(deltaTimeMs);
					break;

					case InternalState.Finish:
					state = this.Finish(deltaTimeMs);
					break;

					case InternalState.Eliminate:
					state = this.Eliminate(deltaTimeMs);
					break;

					case InternalState.PushStack:
					state = this.PushStack(deltaTimeMs);
					break;
			}

			return state;
		}

		//********************************************************************
		// スキルフィールドにする
		ObnerixCore.State	FinishResize(InternalState state)
		{
			this.mMatrix.UpdateLineStackCount();
			this.mEngine.AIMoveSelector.Reset();
			ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessage.Id.eIdMatrixUpdate, null);
			this.mMatrix.NotifyObservers(Matrix.Update.Field);

			SoundManager.PlaySE(SoundManager.SEID.stock_open_L_e, 1.0f, 1.0f, 0.0f);
			ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessage.Id.eIdPlayQuakeStockDownEnd, null);
			this.mState = state;
			return ObnerixCore.State.statePuzzleSkill;
		}

		public ObnerixCore.ObnerixCore.State	ResizeToSkillField(int currentCol, int currentRow)
		{
			if(null == this.mMinos)
				return FinishResize(InternalState.Apply);

			// 新しいブロックの中で、今のブロックがどの位置になるか
			int colOffset = 6 - currentCol/2;
			if (colOffset < 0)
				colOffset = 0;

			for(int row = 0; row < currentRow; row++)	//ゲームオーバーの行まで
				for (int col = 0; col < currentCol; col++)	//一番右の列まで
				{
					mMinos[col + colOffset, row] = this.mMatrix.GetAt(col, row);
				}

			// Any width other than 8 is treated as the narrow 6-column layout for the sprite
			// geometry.
			bool isNormalField = (currentCol == 8) ;
			this.mMatrix.Resize(12, 42);
			ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessage.Id.eIdResizeField, new MessageParam<ObnerixMain.FieldType>(ObnerixMain.FieldType.Wide));
			this.mEngine.GetTetriminoManager().ResizeMatrix(this.mMatrix);

			// 実験：スキル前のブロックを使う
			var minoSpriteManager = Singleton<MinoSpriteManager>.GetInstance();
			int beforeCol = isNormalField ? 8/*ストックしたものが8x28の時*/ : 6/*ストックしたものが6x28の時*/ ;
			int fromRow = isNormalField ? 14 : 11;
			// Sprites start scaled to the old cell size, giving 12/8 = 1.5 for normal and 12/6 = 2
			// for narrow.
			float startScale = 12f/beforeCol;
			const float fadeTimeSec = 1.2f;
			Vector2 gridScale_From = isNormalField ? gridScale_Normal : gridScale_Narrow;
			Vector2 gridScale_To = gridScale_Wide;
			Vector2 gridPos_From = isNormalField ? gridPos_Normal : gridPos_Narrow;
			Vector2 gridPos_To = gridPos_Wide;
			// The start position maps back to the old grid by subtracting colOffset and flipping
			// the row against fromRow. The end position flips against row 21 in the wide grid.
			// Speed is distance / 1.2 s, so every sprite arrives in the same time.
			_SetupMinoSprite	SetupMinoSprite = (md, col, row) => {
				md.startPos = this.calcStartPos(gridPos_From, gridScale_From, col-colOffset, fromRow-row);
				md.endPos = calcEndPos(gridPos_To, gridScale_To, col, 21-row);
				md.speed = (md.endPos - md.startPos).magnitude / fadeTimeSec;	// いい感じに消えるように速度指定
				md.endMatrix = new Vector2(col, row);
				md.endEffect = 1;
				md.startScale = startScale;
				md.life = 2f;
				md.playSE = false;
			};

			for(int row = 0; row < 21; row++)	//ゲームオーバーの行まで
			{
				// A row counts as stock by its first copied cell, at column colOffset. It is then
				// drawn across all 12 columns in that cell's color, and the added edge columns
				// fade in.
				Mino mino = mMinos[colOffset, row];
				if(mino != null && mino.GetMinoType() == MinoType.Type.stock)
				{
					Coloring.ID color = mino.GetColor();
					// ストック行のみストックした時の行の長さ分だけ単色でフェードイン表示
					for (int col = 0; col < 12; col++)	//一番右の列まで
					{
						MinoSpriteManager.MinoSpriteData md = new MinoSpriteManager.MinoSpriteData();
						// ストック発動ブロック作成
						SetupMinoSprite(md, col, row);
						md.color = (int)color;
						md.setAsStack = true;

						if(col < colOffset || col > (12-colOffset-1))
						{
							md.startScale = startScale;
							md.fadeInTime = fadeTimeSec;
						}

						minoSpriteManager.CreateMinoSprite(md);
					}
				}
				else
				{
					// ストック行以外はストックした時の行の長さ分だけそのまま表示（マイナスの列は表示しない）
					for (int col = 0; col < 12; col++)	//一番右の列まで
					{
						if (mMinos[col, row] != null)
						{
							MinoSpriteManager.MinoSpriteData md = new MinoSpriteManager.MinoSpriteData();
							// ストック発動ブロック作成
							SetupMinoSprite(md, col, row);
							md.color = (int)mMinos[col, row].GetColor();
							minoSpriteManager.CreateMinoSprite(md);
						}
					}
				}
			}

			return FinishResize(InternalState.Apply);
		}

		//********************************************************************
		// スキル発動
		private ObnerixCore.State	Apply(int deltaTimeMs)
		{
			// ストック開放するまで待つ
			var minoSpriteManager = Singleton<MinoSpriteManager>.GetInstance();
			// Waits until the sprite manager reports zero sprites, which means every fly-in has
			// landed, before handing control back through ChangeCurrentTetriminoForSkill.
			if (minoSpriteManager.MinoSprites == 0)
			{
				// 元のタイミングで一番下に伝送する
				this.mMatrix.UpdateLineStackCount();
				this.mEngine.AIMoveSelector.Reset();
				this.mMatrix.NotifyObservers(Matrix.Update.Field);

				ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessage.Id.eIdPlayQuakeStockDownEnd, null);

				return this.mEngine.ChangeCurrentTetriminoForSkill(this.mEngine.GetTetriminoManager().GetTetriminoInfo());
			}
			else
			{
				// ブロックがブレている間はブレの表示をする
				this.mMatrix.NotifyObservers(Matrix.Update.updateLineStackBeingReleased);
				this.mMatrix.NotifyObservers(Matrix.Update.Field);

				return ObnerixCore.State.statePuzzleSkill;
			}
		}

		//********************************************************************
		// 盤面を元に戻す
		public ObnerixCore.ObnerixCore.State ReturnToOrigin(int deltaTimeMs)
		{
			if(mMinos == null)
				return FinishResize(InternalState.Finish);

			// Both sizes are clamped to the snapshot's 21x12 bounds.
			int oldRow = 21 > mMatrix.GetNumRows() ? mMatrix.GetNumRows() : 21;
			int oldNumCol = 12 > mMatrix.GetNumColumns() ? mMatrix.GetNumColumns() : 12;
			// The offset of the central 8 columns. With 12 columns it is 6 - 4 = 2, and it is
			// never negative.
			int col_offset = oldNumCol/2 - 4;
			if (col_offset < 0)
				col_offset = 0;

			var blocks = new List<BackupMinoColor>();
			for(int row = 0; row < oldRow; row++)	//ゲームオーバーの行まで
				for (int col = 0; col < oldNumCol; col++)	//一番右の列まで
				{
					mMinos[col,row] = mMatrix.GetAt(col,row);
				}

			// wideで作った時取り損なったブロックの色を保存しておく（左右1から4）
			for (int row = 0; row < 14; row++)	//store以外の行まで
				for (int col = 0; col < col_offset; col++)	//左の列4まで_col=3
				{
					Mino mino = mMatrix.GetAt(col,row);
					if(mino != null)
					{
						blocks.Add(new BackupMinoColor((int)mino.GetColor(), col-col_offset, row));
					}
					
					int endCol = oldNumCol-col-1;
					if (0 <= endCol )
					{
						mino = mMatrix.GetAt(endCol, row);
						if(mino != null)
						{
							blocks.Add(new BackupMinoColor((int)mino.GetColor(), endCol-col_offset, row));
						}
					}
				}

			// Every block in rows 14 and above is also listed to fade out. Only rows 0 to 13 fly
			// back into the 8x28 field.
			for (int row = 14; row < oldRow; row++)	//ゲームオーバーの行まで
				for (int col = 0; col < oldNumCol; col++)	//一番右の列まで
				{
					Mino mino = mMatrix.GetAt(col, row);
					if(null != mino)
					{
						blocks.Add(new BackupMinoColor((int)mino.GetColor(), col-col_offset, row));
					}
				}

			mMatrix.Resize(8, 28);
			ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessage.Id.eIdResizeField, new MessageParam<ObnerixMain.FieldType>(ObnerixMain.FieldType.Normal));
			mEngine.GetTetriminoManager().ResizeMatrix(mMatrix);

			// 実験：スキル前のブロックを使う
			var msm = Singleton<MinoSpriteManager>.GetInstance();
			const float startScale = 8f/12f;
			const float fadeTimeSec = 1.2f;
			Vector2 gridScale_From = gridScale_Wide;
			Vector2 gridScale_To = gridScale_Normal;
			Vector2 gridPos_From = gridPos_Wide;
			Vector2 gridPos_To = gridPos_Normal;
			_SetupMinoSprite	SetupMinoSprite = (md, col, row) => {
				md.startPos = calcStartPos(gridPos_From, gridScale_From, col+col_offset, 21-row);
				md.endPos = calcEndPos(gridPos_To, gridScale_To, col, 14-row);
				md.speed = (md.endPos - md.startPos).magnitude / fadeTimeSec;	// いい感じに消えるように速度指定
				md.startScale = startScale;
				md.life = 2f;
				md.playSE = false;
			};

			// Only the central 8 columns of rows 0 to 13 land in the matrix, each ending at its
			// same col and row.
			for(int row = 0; row < 14; row++)	//ゲームオーバーの行まで
				for(int col = 0; col < 8; col++)
				{
					if(mMinos[col + col_offset, row] != null)
					{
						MinoSpriteManager.MinoSpriteData md = new MinoSpriteManager.MinoSpriteData();
						// ストック発動ブロック作成
						SetupMinoSprite(md, col, row);
						md.color = (int)mMinos[col + col_offset, row].GetColor();
						md.endMatrix = new Vector2(col, row);
						md.endEffect = 1;
						msm.CreateMinoSprite(md);
					}
				}

			// 右と左のwideで残ったブロックをフェードアウトさせる
			blocks.ForEach(obj => {
				MinoSpriteManager.MinoSpriteData md = new MinoSpriteManager.MinoSpriteData();
				// ストック発動ブロック作成
				SetupMinoSprite(md, obj.col, obj.row);
				md.endMatrix = new Vector2(-1, -1);
				md.color = obj.color;
				md.fadeOutTime = fadeTimeSec;
				md.endEffect = 2;
				msm.CreateMinoSprite(md);
			});

			ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessage.Id.eIdPlayQuakeStockDownStartStep1, null);

			return FinishResize(InternalState.Finish);
		}

		//********************************************************************
		// ストック発動の表示処理
		private ObnerixCore.State	Finish(int deltaTimeMs)
		{
			// ストック開放するまで待つ
			var msm = Singleton<MinoSpriteManager>.GetInstance();
			// Waits for every return sprite to finish before moving on to line elimination.
			if (msm.MinoSprites == 0)
			{
				this.mMatrix.UpdateLineStackCount();
				this.mEngine.AIMoveSelector.Reset();
				this.mMatrix.NotifyObservers(Matrix.Update.Field);

				ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessage.Id.eIdPlayQuakeStockDownEnd, null);

				// magic skill end
				this.mState = InternalState.Eliminate;
				return ObnerixCore.State.statePuzzleSkill;
			}
			else
			{
				// ブロックがブレている間はブレの表示をする
				this.mMatrix.NotifyObservers(Matrix.Update.Field);

				return ObnerixCore.State.statePuzzleSkill;
			}
		}

		//********************************************************************
		// 盤面を消す
		private ObnerixCore.State	Eliminate(int deltaTimeMs)
		{
			ObnerixCore.State state = ObnerixCore.State.statePuzzleSkill;
			this.mLineClearInfo = new LineClearInfo();
			this.mLineClearInfo.CurrentColor = (Coloring.ID)this.mAttribute;
			this.mLineClearInfo.CurrentState = this.mEngine.GetState();

			if (QuestMatrixUtils.Eliminate(this.mMatrix, ref this.mLineClearInfo) <= 0)
			{
				// Line が消せないので後始末をして終わり
				if (this.mEngine != null)
				{
					this.mEngine.ReturnToFallingState();
				}

				state = this.mEngine.ChangeCurrentTetriminoForSkill(this.mEngine.GetTetriminoManager().GetTetriminoInfo());
				this.mLineClearInfo = null;
			}
			else
			{
				// ストックを作成
				this.mEngine.LineClearCount = this.mLineClearInfo.LineCount;
				this.mState = InternalState.PushStack;
			}

			this.mMatrix.NotifyObservers(Matrix.Update.Field);
			if (mEngine != null)
				mEngine.mScoreSystem.ResetListner();

			return state;
		}

		//********************************************************************
		// ストックを積み上げる
		private ObnerixCore.State PushStack(int deltaTimeMs)
		{
			ObnerixCore.State state = ObnerixCore.State.statePuzzleSkill;
			// Steps fire every kStackDeltaTimeMs (100 ms). Subtracting the interval keeps the
			// remainder; for example, a 130 ms frame leaves 30.
			this.mStackTimer += deltaTimeMs;
			if (this.mStackTimer >= QuestConstants.kStackDeltaTimeMs)
			{
				this.mStackTimer -= QuestConstants.kStackDeltaTimeMs;
				this.mTrimCount++;

				// The stock is finished when TrimLineStack reports done at the cleared top row, or
				// when the trim steps reach the engine's cleared-line count. It is then filled in
				// light blue, one line per cleared line.
				if (this.mMatrix.TrimLineStack(this.mLineClearInfo.TopRow) || (this.mTrimCount >= this.mEngine.LineClearCount))
				{
					this.mMatrix.FillLineStack((int)this.mLineClearInfo.GetNumberOfLineCleared(), Coloring.ID.lightBlue);
					ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessage.Id.eIdPlayQuakeStockDownEnd, null);
					if (this.mEngine != null)
					{
						this.mEngine.ReturnToFallingState();
						this.mEngine.LineClearCount = 0;
						this.mEngine.StackAttribute = (int)this.mLineClearInfo.CurrentColor;
					}
					this.mStackTimer = 0;
					this.mTrimCount = 0;
					state = this.mEngine.ChangeCurrentTetriminoForSkill(this.mEngine.GetTetriminoManager().GetTetriminoInfo());
					this.mLineClearInfo = null;
				}
				this.mMatrix.NotifyObservers(Matrix.Update.Field);
			}

			return state;
		}

		//********************************************************************
		// 状態管理===============================================================
		public override void TurnCountUp()
		{
			mTurnCount++;
		}

		/// <summary>
		/// For example, with mApplyTurnNum = 3 the skill ends on the third TurnCountUp. A value of
		/// 0 or less makes it end immediately.
		/// </summary>
		public override bool IsApplyEnd()
		{
			return mTurnCount >= mApplyTurnNum;
		}

		//********************************************************************
		// パラメータ設定
		public override void SetSkillParam(SkillData.Info info, int attribute)
		{
			base.SetSkillParam(info, attribute);

			// Re-arming resets the turn count and rereads the length from effectRandom1.
			mTurnCount = 0;
			mApplyTurnNum = (int)info.effectRandom1;
		}

		public override void Resume(object data)
		{
			// Only a PuzzleSkillInfo payload is applied, and anything else is ignored. The restore
			// sets the turn count but not mApplyTurnNum.
			if (data != null)
			{
				PuzzleData.PuzzleSkillInfo info = data as PuzzleData.PuzzleSkillInfo;
				if(info != null)
				{
					mId = info.id;
					mType = (SkillData.SkillType)info.type;
					mTurnCount = info.turn;
					mAttribute = info.attribute;
				}
			}
		}

	}
}
