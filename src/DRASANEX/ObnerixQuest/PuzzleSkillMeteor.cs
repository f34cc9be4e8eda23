/*
 * Holds two skills that change the board or the falling piece, each run by repeated UpdateState
 * calls that return the next core state. The meteor skill collects the occupied cells between each
 * column's top mino and the board's lowest mino row, shuffles them and keeps the first mSelectNum.
 * It clears picked cells in the upper half at once and queues falling sprites aimed at the ones in
 * the lower half. Later updates release one sprite per 100 ms, then hand control back to the
 * falling state once no sprites remain. The mino-change skill swaps the current tetrimino to
 * random shapes ten times, 120 ms apart, then settles on the shape and color given by the skill's
 * effect type.
 */
using UnityEngine;
using System.Collections.Generic;
using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixQuest
{
	/// <summary>
	/// 隕石スキル適用のパラメータクラス
	/// </summary>
	public class MeteorSelectedInfo
	{
		/// <summary>
		/// 列番号
		/// </summary>
		public int Colomn;
		
		/// <summary>
		/// 行番号
		/// </summary>
		public int Row;
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public MeteorSelectedInfo()
		{
			// -1 marks a cell not yet chosen; Apply itself only uses the two-argument constructor.
			Colomn = -1;
			Row = -1;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="col">列番号</param>
		/// <param name="row">行番号</param>
		public MeteorSelectedInfo(int col, int row)
		{
			Colomn = col;
			Row = row;
		}
	}

	/// <summary>
	/// 隕石スキルの実装
	/// </summary>
	public class PuzzleSkillMeteor : PuzzleSkillBase
	{
		/// <summary>
		/// 内部状態
		/// </summary>
		enum InternalState
		{
			Apply,
			Eliminate,
		}
		
		/// <summary>
		/// 現在の状態
		/// </summary>
		private InternalState mState;
		
		/// <summary>
		/// 選ばれたミノ一覧
		/// </summary>
		private List<MeteorSelectedInfo> mSelectedMinos;
		
		/// <summary>
		/// ダイアログ
		/// </summary>
		private DialogBase mDialog;
		
		/// <summary>
		/// 選択されたミノの数
		/// </summary>
		private int mSelectNum;

		/// <summary>
		/// 経過時間（ms)
		/// </summary>
		private int mElapsed;

		/// <summary>
		/// ミノの色
		/// </summary>
		private int mSelectColor;

		/// <summary>
		/// ミノスプライトリスト
		/// </summary>
		private List<MinoSpriteManager.MinoSpriteData> mMinoSpriteList;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="info">スキル情報</param>
		/// <param name="attribute">属性</param>
		/// <param name="engine">クエストエンジンのインスタンス</param>
		public PuzzleSkillMeteor(SkillData.Info info, int attribute, QuestEngine engine)
			: base(info.effectType1, info.skillId, attribute, engine)
		{
			mSelectedMinos = new List<MeteorSelectedInfo>();
			// Number of cells to pick. Zero or less leaves the selection empty, because the fill
			// loop in Apply breaks before adding anything.
			mSelectNum = (int)info.effectRandom1;

			int color = (int)ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4);
			// Converted values of zero or less become -1, and others shift down by one, so 3
			// becomes 2. The result is copied into the color of every meteor sprite.
			mSelectColor = (color <= 0 ? -1 : color - 1); 
		}

		/// <summary>
		/// デストラクタ
		/// </summary>
		public override void Destruct()
		{
			if (mSelectedMinos != null)
			{
				mSelectedMinos.Clear();
				mSelectedMinos = null;
			}
			
			Debug.Log("PuzzleSkillMeteor.Destruct: @@@@@@@@@@@@@@@@@@@  ");
		}

		/// <summary>
		/// 状態の更新
		/// </summary>
		/// <returns>遷移する状態</returns>
		public override ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs)
		{
			ObnerixCore.ObnerixCore.State state = ObnerixCore.ObnerixCore.State.statePuzzleSkill;

			// The constructor never sets mState, so it starts at the enum default, Apply. Apply
			// then switches it to Eliminate, so Apply runs once and every later call eliminates.
			switch (mState)
			{
			    case InternalState.Apply:
					state = Apply(deltaTimeMs);
					break;
				case InternalState.Eliminate:
					state = EliminateMinos(deltaTimeMs);
					break;
			}
			
			return state;
		}
		
		/// <summary>
		/// 適用処理
		/// </summary>
		/// <returns>遷移する状態</returns>
		private ObnerixCore.ObnerixCore.State Apply(int deltaTimeMs)
		{
			// 再描画
			mMatrix.NotifyObservers((int) MatrixView.NotificationType.Redraw);
			
			// マトリクスの縦横を取得しておく
			var rowNum = mMatrix.GetNumRows();
			var columnNum = mMatrix.GetNumColumns();

			// ミノの一番下の行を取得
			int minoBottomRow = DRASANEX.ObnerixCore.MatrixUtils.GetBottomMinoRow(mMatrix);
			
			// すべてのミノを探索
			var minoList = new List<MeteorSelectedInfo>();
			// Rows grow upward: each column is walked from its topmost mino down, and the walk
			// stops below the board-wide lowest mino row. Every non-null cell in that span becomes
			// a candidate, and a negative top row means the column is empty and is skipped.
			for (int iCol = 0; iCol < columnNum; ++iCol)
			{
				int topRowInColumn = DRASANEX.ObnerixCore.MatrixUtils.GetTopMinoRowInTargetColumn(mMatrix, iCol);
				if (topRowInColumn >= 0)
				{
					for (int iRow = topRowInColumn; iRow >= 0; --iRow)
					{
						// 最下部より下は調べない
						if (iRow < minoBottomRow)
						{
							break;
						}
						
						// 探索
						var mino = mMatrix.GetAt(iCol, iRow);
						if (mino != null)
						{
							minoList.Add(new MeteorSelectedInfo(iCol, iRow));
						}
					}
				}
			}

			// シャッフルしてから選択する
			var rand = new DRASANEX.ObnerixCore.ObnerixRandom();
			// Each index is swapped with a random one across the whole list. Because ObnerixRandom
			// is used, the pick follows the engine's random source and not UnityEngine.Random.
			for (int i = 0; i < minoList.Count; ++i)
			{
				var temp = minoList[i];
				// The modulo keeps the swap index in range; for example, with 5 candidates a draw
				// of 17 swaps with index 2.
				var swapIndex = (int)rand.Rand() % minoList.Count;
				minoList[i] = minoList[swapIndex];
				minoList[swapIndex] = temp;
			}
			
			// 見つけたものから選択してリストに格納
			mSelectedMinos.Clear();
			// After the shuffle, the first mSelectNum entries form a random pick. With fewer
			// candidates than mSelectNum, every candidate is used.
			foreach (MeteorSelectedInfo info in minoList)
			{
				// 選ばれた数が上限になったら抜ける
				if (mSelectedMinos.Count >= mSelectNum)
				{
					break;
				}
				// リストに登録
				mSelectedMinos.Add(info);
			}
			
			// A new list is built here; EliminateMinos releases its entries front to back.
			mMinoSpriteList = new List<MinoSpriteManager.MinoSpriteData>();
			
			for (int i = 0; i < mSelectedMinos.Count; ++i)
			{
				// Rows below rowNum / 2 get an animated sprite, and the rest are cleared right
				// away in the else branch. With 20 rows, rows 0 to 9 animate and rows 10 and up
				// vanish at once.
				if (mSelectedMinos[i].Row < rowNum / 2)
				{
					// マトリクスの下半分の場合
					MinoSpriteManager.MinoSpriteData msd = new MinoSpriteManager.MinoSpriteData();
					
					// ミノの色
					msd.color = mSelectColor;
					
					// ミノの開始位置
					msd.startPos = new Vector2(mSelectedMinos[i].Colomn, mSelectedMinos[i].Row + 1);
					// Start and end both begin one row above the target cell, at distance zero, so
					// the loop below always runs at least once.
					msd.endPos = new Vector2(mSelectedMinos[i].Colomn, mSelectedMinos[i].Row + 1);
					
					// 効果音を鳴らすかどうか
					msd.playSE = true;
					
					// Redraws a random start until it lies at least 3 cells from the target. x
					// comes from 0 up to columnNum - 1, and y from 1 up to about rowNum / 2 + 1.
					while ((msd.startPos - msd.endPos).magnitude < 3)
					{
						// ミノの開始位置を3ブロック以上距離が離れるまで動かし続ける
						msd.startPos = new Vector2((int)(Random.value * (columnNum - 1)),
						                           (int)(Random.value * (rowNum/2) + 1));
					}
					
					// ミノの終了位置
					msd.endMatrix = new Vector2(mSelectedMinos[i].Colomn, mSelectedMinos[i].Row);
	
					// 終了エフェクト
					msd.endEffect = 3;
					
					// 速度
					msd.speed = 200;
					
					// 加速度
					msd.accell = 200 * 6;
					
					// 寿命
					msd.life = 2;
					
					// 方向
					msd.turnSpeed = Random.value * 5 + 8 *
					                (Random.value > 0.5f ? +1 : -1);
					
					// フェードイン
					msd.fadeInTime = 0.4f;
					
					// スケール
					msd.startScale = 2f;
					msd.endScale = 1.0f;
					
					// turnSpeed is Random.value * 5 plus either 8 or -8, so a sprite spins at 8 to
					// 13 one way or -8 to -3 the other.
					mMinoSpriteList.Add(msd);
				}
				else
				{
					// 上半分に入っていればそのまま消す
					mMatrix.SetAt(null, mSelectedMinos[i].Colomn, mSelectedMinos[i].Row);
				}
			}

			// Lower-half cells are still in the matrix at this point; only their sprites have been
			// queued.
			mState = InternalState.Eliminate;
			
			return ObnerixCore.ObnerixCore.State.statePuzzleSkill;
		}

		/// <summary>
		/// ミノ消去処理
		/// </summary>
		/// <returns>遷移する状態</returns>
		private ObnerixCore.ObnerixCore.State EliminateMinos(int deltaTimeMs)
		{
			var nextState = ObnerixCore.ObnerixCore.State.statePuzzleSkill;

			// 時間を進める
			mElapsed += deltaTimeMs;
			
			// mElapsed starts at 0, so the first sprite goes out on the first Eliminate call. Each
			// release puts the timer 100 ms in debt; with 16 ms frames it goes -84, -68 and so on,
			// and the next release comes six calls later.
			if (mElapsed >= 0)
			{
				// タイマー更新
				mElapsed -= 100;
				
				// Sprites leave in list order, one per passing tick.
				if (mMinoSpriteList.Count > 0)
				{
					// どんどん削除していく
					var minoSpriteData = mMinoSpriteList[0];
					
					// エフェクトインスタンス作成
					var param = new PuzzleSkillEffectInfo(4, minoSpriteData);
					ObnerixCoreMessaging.GetServer().MessageSend(
						(int)MessageTypes.PuzzleSpriteGenerate, param);
					
					// リストからも削除
					mMinoSpriteList.Remove(minoSpriteData);
				}
			}
			
			// 再描画
			mMatrix.NotifyObservers((int) MatrixView.NotificationType.ShowBack);

			// ミノスプライトが消えたら効果終了
			if (mMinoSpriteList.Count == 0 && Singleton<MinoSpriteManager>.GetInstance().MinoSprites == 0)
			{
				// 通常のマトリクスに復活
				ObnerixCoreMessaging.GetServer().MessageSend(
					(int)MessageTypes.PuzzleChangeMatrixView,
					new MessageParam<MatrixView.MatrixViewMode>(MatrixView.MatrixViewMode.Normal));
				
				// 非表示になったので再描画
				mMatrix.NotifyObservers((int) MatrixView.NotificationType.ShowBack);
				mMatrix.NotifyObservers((int) MatrixView.NotificationType.ShowFront);
				
				// 演出終了
				mElapsed = 0;
				// Finishing needs both the pending list to be empty and the sprite manager to
				// report no live sprites, so the skill waits out sprites still in flight. If every
				// pick was in the upper half, this can happen on the first Eliminate call.
				mIsDone = true;
			
				// 落下ステートに戻す
				if (mEngine != null)
		    		mEngine.ReturnToFallingState();
		    
		    	// スキル終了
				mSelectedMinos.Clear();
				
				// The caller gets stateFalling alongside ReturnToFallingState, so it leaves the
				// skill state.
				nextState = ObnerixCore.ObnerixCore.State.stateFalling;
			}
			return nextState;
		}
	}

	/// <summary>
	/// ミノ（テトリミノ）系のスキル実装クラス
	/// </summary>
	public class PuzzleSkillMinoChange : PuzzleSkillBase
	{
		/// <summary>
		/// Values are matched against info.effectType1, which the constructor casts directly. Any
		/// other value makes both converters below return their invalid entries.
		/// </summary>
		private enum MinoChangeType
		{
			typeT = 68,
			typeO = 69,
			typeS = 70,
			typeZ = 71,
			typeJ = 72,
			typeL = 73
		};

		/// <summary>
		/// 内部状態
		/// </summary>
		enum InternalState
		{
			Change,
		}
		/// <summary>
		/// Change is the only state, so every update runs ChangeTetrimino.
		/// </summary>
		private InternalState mState;

		private MinoChangeType mChangeType;

		private float mTimeElapsed;

		private int mChangeCount;

		private int mLastType;
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="info">スキル情報</param>
		/// <param name="attribute">属性</param>
		/// <param name="engine">クエストエンジンのインスタンス</param>
		public PuzzleSkillMinoChange(SkillData.Info info, int attribute, QuestEngine engine)
			: base(info.effectType1, info.skillId, attribute, engine)
		{
			mState = InternalState.Change;
			mChangeType = (MinoChangeType) info.effectType1;
			mTimeElapsed = 0;
			mChangeCount = 0;
			mLastType = 0;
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
				case InternalState.Change:
					state = ChangeTetrimino(deltaTimeMs);
					break;
			}

			return state;
		}
		
		/// <summary>
		/// テトリミノ変換処理
		/// </summary>
		/// <returns>遷移する状態</returns>
		public ObnerixCore.ObnerixCore.State ChangeTetrimino(int deltaTimeMs)
		{
			ObnerixCore.ObnerixCore.State state = ObnerixCore.ObnerixCore.State.statePuzzleSkill;
			
			// mTimeElapsed is 0 only before the first update with a positive delta, because later
			// steps subtract 120 only from values above 120. So the sound plays once.
			if (mTimeElapsed == 0){
				// 初めに拡大縮小の効果音
				SoundManager.PlaySE(SoundManager.SEID.decide_e,1.0f,1.0f,0);
			}
			
			mTimeElapsed += deltaTimeMs;
			if (mTimeElapsed > 120)
			{
				// Ten random steps run first, and the eleventh tick past 120 ms applies the final
				// shape, so the effect lasts a little over 1.3 seconds. Leftover time carries into
				// the next step.
				if (mChangeCount < 10)
				{
					// まだ演出が続くので、経過時間を繰り越す
					mTimeElapsed -= 120;
					mChangeCount ++;
					
					// テトリミノ情報作成
					sTetriminoInfo info = mEngine.GetTetriminoManager().GetTetriminoInfo();
					// Random.value * 7 + 1 picks a type from 1 to 7. A repeat of the last type is
					// bumped by one and wraps from 8 to 1; for example, last 7 and draw 7 gives 1,
					// so the shape visibly changes each step.
					int ran = (int)(Random.value * 7 + 1);
					if (ran == mLastType)
					{
						ran++;
						if (ran == 8)
						{
							ran = 1;
						}
					}
					mLastType = ran;
					info.tetriminoType = (TetriminoId.Type)ran;
					info.color = (int) ConvertSkillTypeToTetriminoColor(mChangeType);
					
					// 解放
					mEngine.ChangeCurrentTetriminoForSkill(info);

					// 表示を元に戻す
					int nMessageType = (mEngine.TouchMode ==  SystemMenuOptionSetting.TouchMode.Swipe) ?
								(int)MessageTypes.PuzzleChangeSkillTextureMode : (int)MessageTypes.ShowMiniHopper;
					ObnerixCoreMessaging.GetServer().MessageSend( nMessageType, null);
				}
				else
				{
					// 演出終了
					sTetriminoInfo info = mEngine.GetTetriminoManager().GetTetriminoInfo();
					info.tetriminoType = ConvertSkillTypeToTetriminoType(mChangeType);
					info.color = (int) ConvertSkillTypeToTetriminoColor(mChangeType);
					// Only this final change returns the engine's state to the caller; the ten
					// random steps discard theirs.
					state = mEngine.ChangeCurrentTetriminoForSkill(info);
					mIsDone = true;
				}
			}
			
			return state;
		}
		
		/// <summary>
		/// スキルタイプからテトリミノタイプ変換
		/// </summary>
		/// <returns>スキルのタイプ</returns>
		/// <param name="skillType">スキルタイプ</param>
		private TetriminoId.Type ConvertSkillTypeToTetriminoType(MinoChangeType skillType)
		{
			// Any skill type not listed stays typeInvalid.
			TetriminoId.Type type = TetriminoId.Type.typeInvalid;
			
			switch (skillType)
			{
			    case MinoChangeType.typeT:
					type = TetriminoId.Type.typeT;
					break;
				case MinoChangeType.typeO:
					type = TetriminoId.Type.typeO;
				    break;
				case MinoChangeType.typeS:
					type = TetriminoId.Type.typeS;
				    break;
				case MinoChangeType.typeZ:
					type = TetriminoId.Type.typeZ;
				    break;
				case MinoChangeType.typeJ:
					type = TetriminoId.Type.typeJ;
				    break;
				case MinoChangeType.typeL:
					type = TetriminoId.Type.first;
				    break;
			}
			
			return type;
		}
		
		/// <summary>
		/// スキルタイプからテトリミノ色タイプ変換
		/// </summary>
		/// <returns>テトリミノの色タイプ</returns>
		/// <param name="skillType">スキルタイプ</param>
		private Coloring.ID ConvertSkillTypeToTetriminoColor(MinoChangeType skillType)
		{
			Coloring.ID type = Coloring.ID.invalid;
				
			switch (skillType)
			{
			    case MinoChangeType.typeT:
					type = Coloring.ID.purple;
					break;
				case MinoChangeType.typeO:
					type = Coloring.ID.yellow;
				    break;
				case MinoChangeType.typeS:
					type = Coloring.ID.green;
				    break;
				case MinoChangeType.typeZ:
					type = Coloring.ID.red;
				    break;
				case MinoChangeType.typeJ:
					type = Coloring.ID.darkBlue;
				    break;
				case MinoChangeType.typeL:
					type = Coloring.ID.first;
				    break;
			}
			
			return type;
		}
	}
}
