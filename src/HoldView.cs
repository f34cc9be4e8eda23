/*
 * Shows the held tetrimino and turns clicks on the hold area into a hold input. The constructor
 * derives a hit rectangle and a draw origin from the given object's transform, creates a hidden
 * disabled-hold sprite, and subscribes to hold-changed and hold-state messages. A hold-changed
 * message copies the held piece into the shared hold data and draws it with a shift that depends
 * on its type. A hold-state message sets both the enabled flag and the disabled sprite, and clicks
 * send the hold input only while enabled.
 */
using UnityEngine;
using DRASANEX.ObnerixCore;

public class HoldView : ClickableView
{
	private TetriminoHold mHold;
	private bool	mIsEnable;
	private Rect button_rect;
	private Vector2 hold_mino;
	private GameObject	mHoldDisable;
	
	public HoldView(ObnerixBase main,TetriminoHold hold,GameObject obj )
		: base(main)
	{
		mHold = hold;
		mIsEnable = true;
		Vector3 p;
		Vector3 s;

		// With a null object the rectangle and draw origin stay zero, so no point passes the hit
		// test.
		if (obj != null)
		{
			p = obj.transform.localPosition;
			s = obj.transform.localScale;
			// Moves the centre-based local position to a top-left origin by adding 320 to x and
			// flipping y around 480, then pads the rectangle 16 left, 42 up, 32 wider and 50
			// taller. Position (0,0) with scale (64,64) gives x 272, y 406, size 96 by 114.
			button_rect = new Rect(p.x + 320.0f - s.x / 2 - 16, -p.y + 480.0f - s.y / 2 - 42, s.x+32, s.y+50);

			hold_mino.x = p.x + main.HoldMinoDrawPosition.x;
			hold_mino.y = p.y + main.HoldMinoDrawPosition.y;
		}
		if (mBase != null)
		{
			ObnerixMain	containBase = mBase as ObnerixMain;
			if( main != null ) {
				mHoldDisable = containBase.CreateHoldButtonDisable( -253.0f, 77.0f, -10.0f );
				if( mHoldDisable != null ) {
					UISprite	uisprite = mHoldDisable.GetComponent<UISprite>();
					if( uisprite != null ) {
						uisprite.depth = 5;
					}
					VersionUtility.SetActive( mHoldDisable, false );
				}
			}
		}

		ObnerixCoreMessaging.GetServer().AddHandler(this, (int)MessageTypes.MSG_HOLD_TETRAMINO_NOTIFY, false);
		ObnerixCoreMessaging.GetServer().AddHandler(this, (int)MessageTypes.MSG_NOTIFY_HOLD_STATE, false );
	}

	public override bool HandleMessage(int messageId, object pMessage)
	{
		bool processDone = false;
		switch (messageId)
		{
			case (int)MessageTypes.MSG_HOLD_TETRAMINO_NOTIFY:
				UpdateHoldTetrimino();
				processDone = true;
				break;
			case (int)MessageTypes.MSG_NOTIFY_HOLD_STATE:
				if( pMessage != null ) {
					MessageParam<bool> tMessage = (MessageParam<bool>)pMessage;
					// A true parameter means hold is disabled, so the flag is its negation while
					// the disabled sprite is shown for true.
					mIsEnable = tMessage.Param == false;
					DisplayHoldDisable( tMessage.Param );
				}
				processDone = true;
				break;
		}
		return processDone;
	}
	public override void Update(int param)
	{
		switch (param)
		{
			case (int)GameParts.TetriminoHold:
				clearHoldBlock();
				break;
		}
	}
	
	// ホールドテトリミノをクリックしたかどうか判定する.
	protected override bool IsPointerHittingView(int x, int y)
	{
		Vector3 inputPos = UICamera.currentCamera.ScreenToWorldPoint(new Vector3((float)x, (float)y));
		Vector3 baseScreenPos = ConvertWorldToBaseScreenPos(inputPos);

		// Half-open test: the min edges count as inside, the max edges do not.
		if (baseScreenPos.x >= button_rect.xMin && baseScreenPos.x < button_rect.xMax && baseScreenPos.y >= button_rect.yMin && baseScreenPos.y < button_rect.yMax)
		{
			Debug.Log("HoldView.IsPointerHittingView : CONV WORLD POS" + baseScreenPos);
			return true;
		}
		
		return false;
	}
	
	public override void OnPointerClick()
	{
		Debug.Log("HoldView.OnPointerClick: ");
		
		if( mIsEnable ) {
			MessageParam<int> tMessage = new MessageParam<int>( (int)DataInput.InputID.EID_HOLD_PIECE );
			ObnerixCoreMessaging.GetServer().MessageSend((int)MessageTypes.MSG_DATA_INPUT,tMessage);
		}
	}
	
	private void UpdateHoldTetrimino()
	{
		//何も持っていなかったら、表示しない
		if ( mHold.GetTetriminoType() == TetriminoId.Type.typeInvalid)
			return;
			
		mBase.CurrentHoldData.type = (int)mHold.GetTetriminoType();
		mBase.CurrentHoldData.rot = 0;
		mBase.CurrentHoldData.color = mHold.GetTetriminoInfo().color;

		int shiftx = 0;
		int shifty = 0;
		
		int smallwidth = mBase.SmallBlockDrawWidth;
		int smallheigth = mBase.SmallBlockDrawHeight;
		
		// Types 0, 1 and 4 shift y by one small block height, 2 and 3 do not shift, 5 shifts x
		// back half a block width, and 6 shifts x back and y forward by half a block; with
		// 32-pixel blocks, type 6 moves by -16, 16.
		switch(mBase.CurrentHoldData.type)
		{
			case 0:
				shiftx= 0;	shifty=smallheigth;
				break;
			case 1:
				shiftx= 0;	shifty=smallheigth;
				break;
			case 2:
				shiftx=0;	shifty=0;
				break;
			case 3:
				shiftx=0;	shifty=0;
				break;
			case 4:
				shiftx=0;	shifty=smallheigth;
				break;
			case 5:
				shiftx= -smallwidth /2;//4*32 = 128…8列目が入っているため、1列下げる
				shifty=0;
				break;
			case 6:
				shiftx= -smallwidth /2;			//描画を行の半分くらい左にシフト
				shifty=smallheigth /2;//塗られていない部分を上にシフト
				break;
		}
		//表示描画
		drawDropSmall(mBase.Hold_buf,mBase.CurrentHoldData.type,mBase.CurrentHoldData.rot ,(int)hold_mino.x + shiftx ,(int)hold_mino.y + shifty,mBase.CurrentHoldData.color);

	}
	
	/// <summary>
	/// Writes -1 into each cell of the 4 by 4 small grid at the hold origin; Update runs it when it
	/// receives the TetriminoHold part.
	/// </summary>
	private void clearHoldBlock()
	{		
		for( int py = 0 ; py < 4 ; py ++ )
		{
			for( int px = 0 ; px < 4 ; px ++ )
			{			
				changeDropSmall( mHold_buf , (int)hold_mino.x, (int)hold_mino.y, px, py, -1);
			}
		}
	}
	
	// ホールドの無効状態を表示する.
	private void DisplayHoldDisable( bool enable ) {
		if( mHoldDisable != null ) {
			VersionUtility.SetActive( mHoldDisable, enable );
		}
	}

	// ホールドが使用可能か.
	public bool IsHoldEnable() {
        return mIsEnable;
    }
}
