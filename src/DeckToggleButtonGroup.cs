/*
 * Slides a row of numbered deck buttons sideways when there are more decks than fit on screen.
 * InitializeMoveHandler binds the drag handler and the left and right arrow buttons, and
 * InitializeUI hides unused buttons and sets where the row starts. Each arrow click adds one
 * button width to a pending offset, btnMoveValue. updatePos spends that offset at most 26 units
 * per call, clamps the row between its two ends and shows or hides the arrows. A drag moves the
 * row directly and clears any pending offset.
 */
using UnityEngine;

using ObneRix;

public class DeckToggleButtonGroup : ToggleButtonGroup
{
	private const int BUTTON_WIDTH	= 106;
	private const int MAX_FIX_VIEW_DECK_NUM	= 6;
	private const int SLIDE_VIEW_DECK_NUM	= 5;
	private const int BUTTON_MOVE_SPEED = 26;
	private const int BUTTON_CENTER_NUM = 2;	// 真ん中は最大枠の3番目
	
    public static readonly string[] NumBtnName = {
        "button_1",
        "button_2",
        "button_3",
        "button_4",
        "button_5",
        "button_6",

        "button_7",
        "button_8",
        "button_9",
        "button_10",
    };
	// ボタンを動かすのに必要

	private Transform	btnGroupBase;
    private int btnMoveValue;
	
	private GameObject	leftButton;
	private GameObject	rightButton;
	
	private GameObject	selectBtn;
	
	private UIMessageRoot leftButtonMesRoot;
	private UIMessageRoot rightButtonMesRoot;

	// デッキ移動用
	public void InitializeMoveHandler()
	{
		// Dragging the row is handled by OnDragNumberBtn.
		DragHandler = OnDragNumberBtn;
		ChangeCurrentFlag = true;
		
		// Leftと＋Rightのボタン
		Transform	selectBtnT	= transform.Find("select_button");
		// Each arrow button is bound only if its transform exists under "select_button"; a missing
		// one leaves its GameObject and message root null.
		if (null != selectBtnT)
		{
			selectBtn 	= selectBtnT.gameObject;
			Transform	leftBtn 	= selectBtnT.Find("Button_Left");
			Transform	rightBtn	= selectBtnT.Find("Button_Right");
			
			if (null != leftBtn)
			{
				leftButton = leftBtn.gameObject;
				leftButtonMesRoot = UIMessageManager.BindButtonMessage<ImageButton>(null, leftButton, onLeftButtonClick);
			}
			if (null != rightBtn)
			{
				rightButton = rightBtn.gameObject;
				rightButtonMesRoot = UIMessageManager.BindButtonMessage<ImageButton>(null, rightButton, onRightButtonClick);
			}
		}
		
		int deckMaxNum	= UserData.DeckMaxNum;
		
        btnGroupBase			= transform.Find("button_base");
        // Drag input is bound only when there are more than six decks; with six or fewer the row
        // never scrolls.
        if (MAX_FIX_VIEW_DECK_NUM < deckMaxNum)
        {
        	BindDragMessage(btnGroupBase.gameObject);
        }
    }



	// デッキボタンの初期化
	// ※スワイプ機能がついて、表示するボタン数、位置が可変に。
	public void InitializeUI(int currentIdx)
	{
		int deckMaxNum	= UserData.DeckMaxNum;
		
		// 予めスロットボタンを非表示にしておく
		int sum = GetButtonCount();
		// Buttons from index deckMaxNum up to the button count are hidden, so with 4 decks buttons
		// 5 and up are hidden. The indexes are looked up in NumBtnName, which has 10 entries.
		for (int i = deckMaxNum; i < sum; ++i) {
            SetActiveButton(NumBtnName[i], false);
		}
		
		if (null != btnGroupBase)
		{
			Vector3 vec	= btnGroupBase.localPosition;
			
			// 固定スワイプ機能（なし）
			if (MAX_FIX_VIEW_DECK_NUM >= deckMaxNum)
			{
				// 真ん中しか表示しないように
				if (null != selectBtn)
				{
					VersionUtility.SetActive(selectBtn, false);
				}
				
				// 横幅の半分移動
				int halfNum	= SLIDE_VIEW_DECK_NUM - deckMaxNum;
				// Centers the row. For 4 decks halfNum is 1 and the row moves right by 53; for 6
				// decks halfNum is -1 and it moves left by 53.
				float moveX	= BUTTON_WIDTH * (halfNum / 2f);
				vec.x	+= (float)(moveX);
			}
			else
			{
				// 開始ベースを決める
				int moveBtnNum	= BUTTON_CENTER_NUM - currentIdx;
				// Places the current deck in slot 2 of the visible frame. For currentIdx 0 the row
				// moves right by 212; for currentIdx 4 it moves left by 212.
				vec.x	+= (float)(moveBtnNum * BUTTON_WIDTH);
				
				// 各ボタンの表示非表示
				updatePos();
			}
			btnGroupBase.localPosition	= vec;
		}
	}
	
	
	// 表示ボタン
	public void updatePos()
	{
		if (null == btnGroupBase)
		{
			return;
		}
		
		int deckMaxNum	= UserData.DeckMaxNum;
		if (MAX_FIX_VIEW_DECK_NUM >= deckMaxNum)
		{
			return;
		}
		
		
		Vector3 pos	= btnGroupBase.localPosition;
		
		// 移動する スピード調整用
		int moveValue	= Mathf.Abs(btnMoveValue);
		// Caps each step at 26 units, so a pending offset of -106 takes five calls to use up: 26,
		// 26, 26, 26, then 2.
		int moveNum		= BUTTON_MOVE_SPEED;
		
		if (moveValue < moveNum)
		{
			moveNum	= moveValue;
		}
		
		if (btnMoveValue < 0)
		{
			pos.x	-= moveNum;
			btnMoveValue	+= moveNum;
		}
		else if (0 < btnMoveValue)
		{
			pos.x	+= moveNum;
			btnMoveValue	-= moveNum;
		}
		
		
		// 端から端まででエンド
		int beginX	= 0;
		// With 10 decks endX is (5 - 10) * 106 = -530, so the row's x stays between -530 and 0.
		int endX	= (SLIDE_VIEW_DECK_NUM - deckMaxNum) * BUTTON_WIDTH;
		// レフトバットン非表示
		if (endX >= pos.x)
		{
			pos.x	= endX;
			VersionUtility.SetActive(leftButton, false);
			VersionUtility.SetActive(rightButton, true);
		}
		// ライトボタン非表示
		else if (beginX <= pos.x)
		{
			pos.x	= beginX;
			VersionUtility.SetActive(leftButton, true);
			VersionUtility.SetActive(rightButton, false);
		}
		// 移動中は両方表示
		else
		{
			VersionUtility.SetActive(leftButton, true);
			VersionUtility.SetActive(rightButton, true);
		}
		
		// 設定！
		btnGroupBase.localPosition	= pos;
	}
	
	
	
	
	
	// 数字ボタンを動かした！
	private bool OnDragNumberBtn(string name, object param)
	{
		if (null == btnGroupBase)
		{
			return false;
		}
		
		// The drag parameter must be a Vector2; a value of any other type makes this cast throw.
		Vector2 move	= (Vector2)param;
		
		Vector3	pos	= btnGroupBase.localPosition;
		pos.x	+= move.x;
		btnGroupBase.localPosition	= pos;
		
		// 動したし戻しておく
		ResetMoveValue();
		return false;
	}



	// 左ボタン
	private bool onLeftButtonClick(UIMessage instance, object obj)
	{
		// Each click adds a full button width in the negative direction; several quick clicks add
		// up.
		btnMoveValue	-= BUTTON_WIDTH;
	    SoundManager.PlaySE(SoundManager.SEID.ok_e);
		return false;
	}

	// 右ボタン
	private bool onRightButtonClick(UIMessage instance, object obj)
	{
		btnMoveValue	+= BUTTON_WIDTH;
	    SoundManager.PlaySE(SoundManager.SEID.ok_e);
		
		return false;
	}
	
	


	// 表示調整用の数値をクリアする
	public void ResetMoveValue()
	{
		btnMoveValue	= 0;
	}
	
	
	
	// ボタン全体の有効無効
	// キーガードになった場合ボタンも押せなくするのに使う
	public void setButtonEnabled(bool flag)
	{
	    // Only the two arrow buttons are switched here; the numbered buttons are left as they are.
	    if (leftButtonMesRoot != null)
	    {
			leftButtonMesRoot.IsEnabled = flag;
	    }
	    
	    if (rightButtonMesRoot != null)
	    {
			rightButtonMesRoot.IsEnabled = flag;
	    }
	}
}
