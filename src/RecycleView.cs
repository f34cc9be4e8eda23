/*
 * Handles a recycle button. A click inside its hit rectangle sends one of two recycle messages,
 * chosen by the one-touch flag, and incoming cancel or flick-confirm messages play a sound. The
 * flag is set in the constructor and can be replaced through the write-only property, and it is
 * read anew at each click.
 */
using UnityEngine;

//=================================================================================
/**
リサイクルView
*/
//=================================================================================
public class RecycleView : ClickableView {

	private Rect				button_rect;	// ボタンの接触範囲
	private bool				mIsOneTouch;	// ワンタッチリサイクルか

	//====================================================================
	/**
	コンストラクタ
	@param main メイン
	*/
	//====================================================================
    public RecycleView(ObnerixMain main, bool isOneTouch): base(main) {

		mIsOneTouch = isOneTouch;

		// メッセージハンドラ設定
		DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().AddHandler(this, 1009, false);	// リサイクルキャンセル受け取り
		DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().AddHandler(this, 1058, false);	// リサイクルフリック確定受け取り
    }

	public bool		IsOneTouch {

		set {

			mIsOneTouch = value;
		}
	}

	// メッセージハンドラ.
	public override bool	HandleMessage( int messageId, object pMessage ) {

		bool			ret = false;

		switch( messageId ) {

		// Both registered messages play the same sound and leave ret false, so the handler reports
		// neither as handled.
		case 1009:			/** リサイクルキャンセル. */
			SoundManager.PlaySE( SoundManager.SEID.block_turn_e );
			break;

		case 1058:			/** リサイクルフリック確定. */

			SoundManager.PlaySE( SoundManager.SEID.block_turn_e );
			break;
		}

		return ret;
	}

	//====================================================================
	/**
	リサイクルクールタイム表示の塗りつぶし量を変える
	@param obj 対象オブジェクト
	@param rate 経過率
	*/
	//====================================================================
	void changeRotate(GameObject obj, int x, int y, float rate) {
		
		// 1.0-0.0で変更するので回転方向を変更.
		rate = 1.0f - rate;
		
		// The fill is the inverse of the elapsed rate, so the cooldown indicator empties as time
		// passes; for example, rate 0.25 gives a fill of 0.75.
		obj.GetComponent<UIFilledSprite>().fillAmount = rate;			// スプライト用のコンポーネント.
	}

	//====================================================================
	/**
	ヒットチェック
	@param x/y 調査座標
	@return true:ヒット false:ヒットせず
	*/
	//====================================================================
	protected override bool IsPointerHittingView(int x, int y) {

		// Maps the screen point to world space with the current UI camera, then into base screen
		// coordinates, the space the button rectangle is compared in.
		Vector3		v3 = UICamera.currentCamera.ScreenToWorldPoint(new Vector3(x, y));
		Vector3		pos = ConvertWorldToBaseScreenPos(v3);

		// Minimum edges are inclusive and maximum edges exclusive, so two rectangles sharing an
		// edge never both claim the same point.
		if(	pos.x >= button_rect.xMin && pos.x < button_rect.xMax &&
			pos.y >= button_rect.yMin && pos.y < button_rect.yMax ) {

			Debug.Log( "RecycleView.IsPointerHittingView : CONV WORLD POS"+pos );
			return true;
		}

		return false;
	}

	//=============================================================
	/**
	クリック.
	*/
	//=============================================================
	public override void OnPointerClick() {

		// ワンタッチリサイクルはフリック確定、フリックリサイクルは単独選択.
		if( mIsOneTouch == true ) {
			// リサイクルフリック確定送信.
			DRASANEX.ObnerixCore.MessageParam<DRASANEX.ObnerixCore.RecycleParameter.Id> p = new DRASANEX.ObnerixCore.MessageParam<DRASANEX.ObnerixCore.RecycleParameter.Id>( DRASANEX.ObnerixCore.RecycleParameter.Id.flickNone );
			// One-touch mode commits the recycle at once with no flick direction; the other mode
			// only sends a selection of index 0.
			DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend( 1008, p );			// MSG_RECYCLE_FLICK_FINALIZE.
		}
		else {
			// リサイクルキュー選択送信.
			DRASANEX.ObnerixCore.MessageParam<int> p = new DRASANEX.ObnerixCore.MessageParam<int>( 0 );
			DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend( 1001, p );			// MSG_RECYCLE_SELECT.
		}
	}
}
