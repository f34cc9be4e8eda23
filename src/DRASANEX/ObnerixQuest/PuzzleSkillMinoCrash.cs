/*
 * Lets the player pick board cells, whose minos are then destroyed one at a time. The constructor
 * registers the skill for PuzzleSkillSelectMino messages, and Destruct removes that registration.
 * Prepare shows a selection dialog, passing this skill, OnMinoSelectFinish and the pick count, and
 * switches the view to the hopper. The skill then idles in SelectWait while HandleMessage toggles
 * picked cells in mSelectedMinos. Reaching mSelectNum picks or the dialog's finish callback moves
 * it to Eliminate, which clears one picked cell every 100 ms with an effect, then restores the
 * normal view and returns to the falling state.
 */
using UnityEngine;
using System.Collections.Generic;
using DRASANEX.ObnerixCommon;
using DRASANEX.ObnerixCore;
using DRASANEX.Messaging;

namespace DRASANEX.ObnerixQuest
{
	/// <summary>
	/// インベーダー盤面のテトリミノ1つを選択するための情報を格納するクラス
	/// </summary>
	public class MinoCrashSelectedInfo
	{
		/// <summary>
		/// 新しく追加するか、削除するか
		/// </summary>
		public bool isAdd;
		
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
		public MinoCrashSelectedInfo()
		{
			// isAdd tells PuzzleSkillSelectChanged receivers whether the cell was just selected
			// (true) or deselected (false).
			isAdd = false;
			Colomn = -1;
			Row = -1;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="add">追加にするかどうか？</param>
		/// <param name="col">列番号</param>
		/// <param name="row">行番号</param>
		public MinoCrashSelectedInfo(bool add, int col, int row)
		{
			isAdd = add;
			Colomn = col;
			Row = row;
		}
	}

	/// <summary>
	/// ミノ弾適用ダイアログに渡す情報のクラス
	/// </summary>
	public class MinoCrashDialogInfo
	{
		/// <summary>
		/// Sent with PuzzleSkillShowMinoDialog. It carries the skill, the callback the dialog
		/// reports back through, and the pick limit.
		/// </summary>
		public PuzzleSkillMinoCrash puzzleSkill;
		public DialogBoxBase.OnFinish finishDelegate;
		public int selectNum;
		
		public MinoCrashDialogInfo(PuzzleSkillMinoCrash skill,
		                           DialogBoxBase.OnFinish finish,
		                           int select)
		{
			puzzleSkill = skill;
			finishDelegate = finish;
			selectNum = select;
		}
	}

	/// <summary>
	/// インベーダーで敵のブロックを消す魅せ演出スキルの実装
	/// </summary>
	public class PuzzleSkillMinoCrash : PuzzleSkillBase, IHandler
	{
		/// <summary>
		/// 内部状態
		/// </summary>
		enum InternalState
		{
			Prepare,
			SelectWait,
			Eliminate,
		}
		
		/// <summary>
		/// 現在の状態
		/// </summary>
		private InternalState mState;
		
		/// <summary>
		/// 選ばれたミノ一覧
		/// </summary>
		private List<MinoCrashSelectedInfo> mSelectedMinos;
		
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
		/// コンストラクタ
		/// </summary>
		/// <param name="info">スキル情報</param>
		/// <param name="attribute">属性</param>
		/// <param name="engine">クエストエンジンのインスタンス</param>
		public PuzzleSkillMinoCrash(SkillData.Info info, int attribute, QuestEngine engine)
			: base(info.effectType1, info.skillId, attribute, engine)
		{
			mSelectedMinos = new List<MinoCrashSelectedInfo>();
			mDialog = null;
			// Pick limit. Zero or less means the very first pick already reaches it in
			// HandleMessage.
			mSelectNum = (int)info.effectRandom1;
			
			// From here until Destruct removes it, HandleMessage receives PuzzleSkillSelectMino
			// messages.
			ObnerixCoreMessaging.GetServer().AddHandler(this,
			                                           (int) MessageTypes.PuzzleSkillSelectMino,
			                                           false);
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
			
			// この状態で、ステートを離れることはないが、念のため
			ObnerixCoreMessaging.GetServer().RemoveHandler(this,
			                                              (int) MessageTypes.PuzzleSkillSelectMino);
			
			Debug.Log("PuzzleSkillMinoCrash.Destruct: @@@@@@@@@@@@@@@@@@@  ");
		}

		/// <summary>
		/// 状態の更新
		/// </summary>
		/// <returns>遷移する状態</returns>
		public override ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs)
		{
			ObnerixCore.ObnerixCore.State state = ObnerixCore.ObnerixCore.State.statePuzzleSkill;

			// The constructor never sets mState, so it starts at Prepare, the enum default.
			// SelectWait does nothing here; only HandleMessage or OnMinoSelectFinish move it on.
			switch (mState)
			{
			    case InternalState.Prepare:
					state = Prepare(deltaTimeMs);
					break;
				case InternalState.SelectWait:
					break;
				case InternalState.Eliminate:
					state = EliminateMinos(deltaTimeMs);
					break;
			}

			return state;
		}

		/// <summary>
		/// 準備処理
		/// </summary>
		/// <returns>遷移する状態</returns>
		private ObnerixCore.ObnerixCore.State Prepare(int deltaTimeMs)
		{
			// スキル選択ダイアログを表示
			ObnerixCoreMessaging.GetServer().MessageSend(
				(int) MessageTypes.PuzzleSkillShowMinoDialog,
				new MinoCrashDialogInfo(this, OnMinoSelectFinish, mSelectNum)
				                            );
			
			// ホッパーを表示
			ObnerixCoreMessaging.GetServer().MessageSend(
					(int) MessageTypes.PuzzleChangeMatrixView,
					new MessageParam<MatrixView.MatrixViewMode>(MatrixView.MatrixViewMode.Hopper));

			// 再描画
			mMatrix.NotifyObservers((int) MatrixView.NotificationType.Redraw);
			
			// Prepare runs once. The hopper view stays until EliminateMinos finishes.
			mState = InternalState.SelectWait;
			return ObnerixCore.ObnerixCore.State.statePuzzleSkill;
		}

		/// <summary>
		/// ミノ消去処理
		/// </summary>
		/// <returns>遷移する状態</returns>
		private ObnerixCore.ObnerixCore.State EliminateMinos(int deltaTimeMs)
		{
			// 時間を進める
			mElapsed += deltaTimeMs;

			// 選ばれたリストがない場合は遷移しない
			if(mSelectedMinos == null)
			{
				// A null list, as Destruct leaves it, returns stateFalling without setting mIsDone
				// or calling ReturnToFallingState.
				return ObnerixCore.ObnerixCore.State.stateFalling;
			}
			
			// Each removal waits a full 100 ms. With 16 ms frames, the first cell goes on the
			// seventh call and 12 ms carries over.
			if (mElapsed >= 100)
			{
				// タイマー更新
				mElapsed -= 100;
				
				if (mSelectedMinos.Count > 0)
				{
					// どんどん削除していく
					MinoCrashSelectedInfo info = mSelectedMinos[0];
					// Cells are taken in the order they were picked, and a cell is cleared only
					// when both its column and row are valid.
					if (mMatrix.IsValidColumnIndex(info.Colomn) &&
					    mMatrix.IsValidRowIndex(info.Row))
					{
						// ミノをマトリクスから削除
						mMatrix.SetAt(null, info.Colomn, info.Row);
						
						// エフェクトインスタンス作成
						PuzzleSkillEffectInfo param = new PuzzleSkillEffectInfo(3, new Vector2(info.Colomn, info.Row + 1.0f));
						ObnerixCoreMessaging.GetServer().MessageSend(
							(int) MessageTypes.PuzzleSpriteGenerate, param);
						
						// リストからも削除
						mSelectedMinos.Remove(info);
						
						// 再描画
						mMatrix.NotifyObservers((int) MatrixView.NotificationType.ShowBack);
					}
				}
				else
				{
					// 通常のマトリクスに復活
					ObnerixCoreMessaging.GetServer().MessageSend(
						(int) MessageTypes.PuzzleChangeMatrixView,
						new MessageParam<MatrixView.MatrixViewMode>(MatrixView.MatrixViewMode.Normal));

					// 再描画
					mMatrix.NotifyObservers((int) MatrixView.NotificationType.ShowBack);
					mMatrix.NotifyObservers((int) MatrixView.NotificationType.ShowFront);
					
					// 演出終了
					mElapsed = 0;
					// This branch runs on the tick after the last removal, so an empty selection
					// ends after one 100 ms tick.
					mIsDone = true;
				
					// 落下ステートに戻す
					if (mEngine != null)
			    		mEngine.ReturnToFallingState();
			    
			    	// スキル終了
					mSelectedMinos.Clear();
					return ObnerixCore.ObnerixCore.State.stateFalling;
				}
			}
			return ObnerixCore.ObnerixCore.State.statePuzzleSkill;
		}
		
		/// <summary>
		/// ミノ選択完了時に呼ばれるデリゲート
		/// </summary>
		/// <param name="instance">ダイアログ</param>
		/// <param name="key">キー</param>
		/// <param name="buttonIdx">選ばれたボタンのインデックス</param>
		public void OnMinoSelectFinish(DialogBoxBase instance, string key, int buttonIdx)
		{
			// Any button, whatever buttonIdx is, starts elimination with the cells picked so far,
			// possibly none.
			mState = InternalState.Eliminate;
		}
		
		/// <summary>
		/// ミノ選択のコールバック
		/// </summary>
		/// <returns>処理したらtrue</returns>
		/// <param name="messageId">メッセージID</param>
		/// <param name="pMessage">
		///  選択された行・列のタプル
		/// </param>
		public bool HandleMessage(int messageId, object pMessage)
		{
			bool isProcessed = false;
			switch (messageId)
			{
			    case (int) MessageTypes.PuzzleSkillSelectMino:
			    {
					// 消す演出中はマトリクスを弄らない
					if(mState == InternalState.Eliminate)
					{
						// Picks that arrive during elimination get false and leave the list
						// unchanged.
						return false;
					}
					
					if (pMessage != null)
					{
						ObnerixCommon.ObnerixUtils.Coord2i selected = (ObnerixCommon.ObnerixUtils.Coord2i) pMessage;
						if(mSelectedMinos == null)
						{
							// Once Destruct has nulled the list, a pick only closes the dialog and
							// starts elimination, which then ends at once.
							Singleton<GUIManager>.GetInstance().DestroyDialog(mDialog);
							mDialog = null;
							mState = InternalState.Eliminate;
							return true;
						}

						// 対象のminoを探索
						MinoCrashSelectedInfo info = mSelectedMinos.
							Find(delegate(MinoCrashSelectedInfo _info)
						     	{
								 	// Picking a cell already in the list deselects it, so the list
								 	// never holds the same coordinates twice.
								 	return ((_info.Colomn == selected.mX) &&
								         	(_info.Row == selected.mY));
							    }
							);
						if(info != null)
						{
							// Minoが存在していたので削除
							mSelectedMinos.Remove(info);
							info.isAdd = false;
							ObnerixCoreMessaging.GetServer().MessageSend(
								(int) MessageTypes.PuzzleSkillSelectChanged,
								info);
						}
						else
						{
							// Minoが存在しなかった場合は新規作成してリストに追加
							MinoCrashSelectedInfo newInfo =
								new MinoCrashSelectedInfo(true, selected.mX, selected.mY);
							mSelectedMinos.Add(newInfo);

							// With mSelectNum 3, the third distinct pick closes the dialog and
							// starts elimination without sending PuzzleSkillSelectChanged for that
							// cell. Each earlier pick sends one.
							if (mSelectedMinos.Count >= mSelectNum)
							{
								// 選択しきったらダイアログを消す
								Singleton<GUIManager>.GetInstance().DestroyDialog(mDialog);
								mDialog = null;
								mState = InternalState.Eliminate;
							}
							else
							{
								ObnerixCoreMessaging.GetServer().MessageSend(
									(int) MessageTypes.PuzzleSkillSelectChanged,
									newInfo);
							}
						}
					}
					
					// A null message is still reported as handled.
					isProcessed = true;
					break;
			    }
			}
			
			return isProcessed;
		}
		
		/// <summary>
		/// ダイアログ
		/// </summary>
		public DialogBase Dialog
		{
			// Set from outside, since this class never creates the dialog itself. HandleMessage
			// destroys it through GUIManager once selection ends.
			set {mDialog = value;}
		}
	}
}
