/*
 * Connects a Matrix board to the ObnerixBase drawing. It registers as the Matrix's observer and as
 * a handler on the ObnerixCoreMessaging server for mode changes, board and piece changes, skill
 * effects and one-touch ghost messages. Matrix notifications come in through Update and messages
 * through HandleMessage. Both end in calls on mBase that redraw the board or show and hide the
 * back, front and shadow layers. The current MatrixViewMode decides whether the falling piece and
 * one-touch drop candidates may show. Release detaches the view from the Matrix.
 */
using UnityEngine;
using DRASANEX.ObnerixCore;

/// <summary>
/// パズル画面の盤面の表示. 盤面(Matrix)の変化を受けて、ObnerixBaseの描画バッファに描き直します.
/// パズルスキルは、裏(盤面)と表(落下中のミノ)の表示と、表示のモードを切り替えます.
/// </summary>
public class MatrixView : CommonBaseView, IObserver
{
	/// <summary>
	/// 盤面の通知(Matrix.NotifyObservers)のうち、この表示への指示.
	/// </summary>
	public enum NotificationType
	{
		/// <summary>
		/// Redraw is 18, so ShowBack and ShowFront follow as 19 and 20. Update compares them with
		/// the Matrix's notification parameter.
		/// </summary>
		Redraw = 18,		// すべて描き直す
		ShowBack,			// 盤面を出す
		ShowFront,			// 落下中のミノを出す
	}

	/// <summary>
	/// 表示のモード: 通常と、盤面のミノを選ぶ時(落下中のミノを消す).
	/// </summary>
	public enum MatrixViewMode
	{
		Normal = 0,
		Hopper,
	}

	// ワンタッチ操作の落下候補: 候補を1つ出す、列を選んだ時の候補(ほかは消す)、すべて消す
	private const int MSG_ONETOUCH_GHOST = 1068;
	private const int MSG_ONETOUCH_GHOST_SELECTED = 1069;
	private const int MSG_ONETOUCH_GHOST_CLEAR = 1070;

	// MatrixThumbnailなどが送る、表示をやり直す通知
	private const int UPDATE_RESET_VIEW = (int)UpdateNotification.Id.gameStateReady;

	private Matrix mMatrix;
	private MatrixViewMode mMode = MatrixViewMode.Normal;
	private SystemMenuOptionSetting.TouchMode mTouchMode;

	public MatrixView(ObnerixBase main, Matrix matrix) : base(main)
	{
		mMatrix = matrix;
		// With a null matrix, the view is driven only by messages.
		if (null != mMatrix)
		{
			mMatrix.AddObserver(this);
		}
		ObnerixCoreMessaging.GetServer().AddHandler(this, (int)MessageTypes.PuzzleChangeMatrixView, false);
		ObnerixCoreMessaging.GetServer().AddHandler(this, (int)ObnerixCoreMessage.Id.MatrixChanged, false);
		ObnerixCoreMessaging.GetServer().AddHandler(this, (int)ObnerixCoreMessage.Id.TetriminoChanged, false);
		ObnerixCoreMessaging.GetServer().AddHandler(this, (int)ObnerixCoreMessage.Id.eIdPuzzleSkillEffect, false);
		ObnerixCoreMessaging.GetServer().AddHandler(this, MSG_ONETOUCH_GHOST, false);
		ObnerixCoreMessaging.GetServer().AddHandler(this, MSG_ONETOUCH_GHOST_SELECTED, false);
		ObnerixCoreMessaging.GetServer().AddHandler(this, MSG_ONETOUCH_GHOST_CLEAR, false);
	}

	public MatrixViewMode Mode { get { return mMode; } }

	public override bool HandleMessage(int messageId, object pMessage)
	{
		switch (messageId)
		{
		case (int)MessageTypes.PuzzleChangeMatrixView:
			{
				// Messages that carry no MatrixViewMode parameter are ignored, but still return
				// true.
				MessageParam<MatrixViewMode> param = pMessage as MessageParam<MatrixViewMode>;
				if (null != param)
				{
					ChangeMode(param.Param);
				}
			}
			return true;
		case (int)ObnerixCoreMessage.Id.eIdPuzzleSkillEffect:
			{
				// ミノのスプライトを飛ばすスキル(ほかのエフェクトはEffectViewが出す)
				DRASANEX.ObnerixQuest.PuzzleSkillEffectInfo info = pMessage as DRASANEX.ObnerixQuest.PuzzleSkillEffectInfo;
				// Only effects whose skillData is a MinoSpriteData make a sprite. Other payloads
				// are dropped.
				MinoSpriteManager.MinoSpriteData data = (null != info) ? info.skillData as MinoSpriteManager.MinoSpriteData : null;
				if (null != data)
				{
					Singleton<MinoSpriteManager>.GetInstance().CreateMinoSprite(data);
				}
			}
			return false;
		case MSG_ONETOUCH_GHOST:
		case MSG_ONETOUCH_GHOST_SELECTED:
			{
				ObnerixMain main = mBase as ObnerixMain;
				OneInputControlGhost ghost = pMessage as OneInputControlGhost;
				// Candidates are drawn only in Normal mode. A selected ghost clears the earlier
				// candidates first, so it alone remains.
				if (null != main && null != ghost && mMode == MatrixViewMode.Normal)
				{
					if (messageId == MSG_ONETOUCH_GHOST_SELECTED)
					{
						main.ClearDropCandidates();
					}
					main.DrawDropCandidate(ghost);
				}
			}
			return false;
		case MSG_ONETOUCH_GHOST_CLEAR:
			{
				ObnerixMain main = mBase as ObnerixMain;
				if (null != main)
				{
					main.ClearDropCandidates();
				}
			}
			return false;
		case (int)ObnerixCoreMessage.Id.MatrixChanged:
		case (int)ObnerixCoreMessage.Id.TetriminoChanged:
			// Any change to the board or the piece redraws the whole board.
			mBase.RedrawMatrix();
			return false;
		}
		return false;
	}

	/// <summary>
	/// 盤面の通知: 表示の指示ならそのとおりに、ほかは描き直します.
	/// </summary>
	public override void Update(int param)
	{
		switch (param)
		{
		case (int)NotificationType.ShowBack:
			mBase.SetFieldBackVisible(true);
			break;
		case (int)NotificationType.ShowFront:
			// In Hopper mode a ShowFront notification hides the front, so the falling piece stays
			// off.
			mBase.SetFieldFrontVisible(mMode == MatrixViewMode.Normal);
			break;
		case UPDATE_RESET_VIEW:
		case (int)NotificationType.Redraw:
		// Any parameter not listed, UPDATE_RESET_VIEW among them, redraws everything.
		default:
			mBase.RedrawMatrix();
			break;
		}
	}

	/// <summary>
	/// 表示のモードを変えます. 選ぶモードでは落下中のミノを消します.
	/// </summary>
	public void ChangeMode(MatrixViewMode mode)
	{
		mMode = mode;
		// The visibility is set before the redraw, so the redraw already reflects the new mode.
		mBase.SetFieldFrontVisible(mode == MatrixViewMode.Normal);
		mBase.RedrawMatrix();
	}

	/// <summary>
	/// 操作方法: ワンタッチでは落下候補を出すのでゴーストを出しません.
	/// </summary>
	public void ChangeTouchMode(SystemMenuOptionSetting.TouchMode touchMode)
	{
		mTouchMode = touchMode;
		// The shadow is hidden only in OneTouch mode; every other mode shows it.
		mBase.SetShadowVisible(touchMode != SystemMenuOptionSetting.TouchMode.OneTouch);
		mBase.RedrawMatrix();
	}

	/// <summary>
	/// フィールドの1マス(行0が上)の色を変えます(観戦の盤面など).
	/// </summary>
	public void changeField(int x, int y, int color)
	{
		mBase.changeField(x, y, color);
	}

	public override void Release()
	{
		if (null != mMatrix)
		{
			// The view unregisters and drops its reference, so later Release calls skip this step.
			mMatrix.RemoveObserver(this);
			mMatrix = null;
		}
		base.Release();
	}
}
