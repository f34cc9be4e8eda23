/*
 * Turns pointer touches into emoticon requests by testing them against four fixed rectangles in
 * base-screen coordinates. Initialize fills the rectangle table. SetMultiAspect then stretches
 * three of the rectangles and stores a vertical offset. IsPointerHittingView converts the touch
 * point, then records the matched action and its coordinates, which OnPointerClick later passes to
 * the main object. A touch outside every area sends a cancel instead. The main object decides on
 * each test whether input is accepted at all, and whether areas other than the emoticon button
 * count.
 */
using System.Collections.Generic;

using UnityEngine;

using DRASANEX.ObnerixCore;

public class EmoticonView : ClickableView
{
    public enum ActionID : int
    {
        EmoticonButton_e = 0,
        PrevPage_e = 1,
        NextPage_e = 2,
        SelectEmoticon_e = 3,
        None_e = -1,
    }

    /// <summary>
    /// Keyed by ActionID cast to int. Initialize adds the entries, so it must run only once,
    /// because Dictionary.Add throws on a duplicate key.
    /// </summary>
    private Dictionary<int, Rect> touchAreaList = new Dictionary<int, Rect>();

    /// <summary>
    /// Last matched action and its position, kept from the hit test until OnPointerClick reads
    /// them; they start as None_e and 0,0.
    /// </summary>
    private int touchAction;
    private int touchX;
    private int touchY;

    private const float BUTTON_LEFT = 0.0f;
    private const float BUTTON_TOP = 0.0f;
    private const float BUTTON_WIDTH = 72.0f;
    private const float BUTTON_HEIGHT = 96.0f;
		
    private const float PREV_LEFT = 0.0f;
    private const float PREV_TOP = 96.0f;
    private const float PREV_WIDTH = 72.0f;
    private const float PREV_HEIGHT = 184.0f;

    /// <summary>
    /// The areas tile a 640-wide strip: the button and prev areas share the left 72 units, select
    /// spans 72 to 568, and next takes the right 72.
    /// </summary>
    private const float NEXT_LEFT = 568.0f;
    private const float NEXT_TOP = 0.0f;
    private const float NEXT_WIDTH = 72.0f;
    private const float NEXT_HEIGHT = 280.0f;

    private const float SELECT_LEFT = 72.0f;
    private const float SELECT_TOP = 0.0f;
    private const float SELECT_WIDTH = 496.0f;
    private const float SELECT_HEIGHT = 280.0f;

    private float offset;

    private ObnerixMain mMain;

    public EmoticonView(ObnerixMain main)
        : base(main)
    {
        mMain = main;
        touchAction = (int)ActionID.None_e;
        touchX = 0;
        touchY = 0;
    }

    // Override.
    public override void Initialize()
    {
        base.Initialize();

        touchAreaList.Add( (int)ActionID.EmoticonButton_e, new Rect(BUTTON_LEFT, BUTTON_TOP, BUTTON_WIDTH, BUTTON_HEIGHT));
        touchAreaList.Add((int)ActionID.PrevPage_e, new Rect(PREV_LEFT, PREV_TOP, PREV_WIDTH, PREV_HEIGHT));
        touchAreaList.Add((int)ActionID.NextPage_e, new Rect(NEXT_LEFT, NEXT_TOP, NEXT_WIDTH, NEXT_HEIGHT));
        touchAreaList.Add((int)ActionID.SelectEmoticon_e, new Rect(SELECT_LEFT, SELECT_TOP, SELECT_WIDTH, SELECT_HEIGHT));
    }

    public override bool HandleMessage(int messageId, object pMessage)
    {
        bool processDone = false;

        return processDone;
    }

    public override void Update(int param)
    {
    }

    protected override bool IsPointerHittingView(int x, int y)
    {
        // エモーティコンの送信が許可されていない.
        if (!mMain.CanEmoticonInput())
        {
            return false;
        }

        // Screen pixels go through the UI camera to world space, then into the base screen space
        // that the rectangles use.
        Vector3 inputPos = UICamera.currentCamera.ScreenToWorldPoint(new Vector3((float)x, (float)y));
        Vector3 baseScreenPos = ConvertWorldToBaseScreenPos(inputPos);

        // タッチ範囲内をクリックした.
        if (checkTouchArea(baseScreenPos))
        {
            return true;
        }

        // タッチ範囲外をクリックした.
        mMain.SendEmoticonCancel();

        return false;
    }

    public override void OnPointerClick()
    {
        mMain.SendEmoticonRequest(touchAction, touchX, touchY);
    }

    public override void OnPointerClickDown()
    {
        // 押下状態に対する処理は無し.
    }

    // タッチ箇所がタッチ範囲内かどうか判定する.
    private bool checkTouchArea(Vector3 inputPos)
    {
        bool result = false;

        // The stored offset is added to y before testing; with offset 40, a touch at y 250 is
        // tested at 290, which is inside select stretched to 320 but would miss the unstretched
        // 280.
        Vector3 convPos = new Vector3(inputPos.x, inputPos.y + offset, inputPos.z);

        // タッチ範囲内をクリックした
        foreach (var checkArea in touchAreaList)
        {
            if (checkArea.Value.Contains(convPos))
            {
                // 選択中以外ならエモーティコンボタン入力以外は実行不可
                if (checkArea.Key != (int)ActionID.EmoticonButton_e && !mMain.CanEmoticonSelect())
                {
                    // Skipping instead of returning lets the remaining areas still be checked.
                    continue;
                }

                result = true;

                touchAction = checkArea.Key;
                // The saved coordinates include the offset, so the request carries the shifted y.
                touchX = CommonUtility.SafeFloatToInt(convPos.x);
                touchY = CommonUtility.SafeFloatToInt(convPos.y);
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Stores the offset and grows the prev, next and select heights by it, leaving the button area
    /// unchanged. Each call adds to the current heights, so two calls with 40 stretch them by 80
    /// while offset stays 40. Areas not yet added by Initialize are skipped.
    /// </summary>
    public void SetMultiAspect(int offset)
    {
        this.offset = (float)offset;

        if (touchAreaList.ContainsKey((int)ActionID.PrevPage_e))
        {
            Rect prev_rect = touchAreaList[(int)ActionID.PrevPage_e];
            prev_rect.height = prev_rect.height + offset;
            touchAreaList[(int)ActionID.PrevPage_e] = prev_rect;
        }

        if (touchAreaList.ContainsKey((int)ActionID.NextPage_e))
        {
            Rect next_rect = touchAreaList[(int)ActionID.NextPage_e];
            next_rect.height = next_rect.height + offset;
            touchAreaList[(int)ActionID.NextPage_e] = next_rect;
        }

        if (touchAreaList.ContainsKey((int)ActionID.SelectEmoticon_e))
        {
            Rect select_rect = touchAreaList[(int)ActionID.SelectEmoticon_e];
            select_rect.height = select_rect.height + offset;
            touchAreaList[(int)ActionID.SelectEmoticon_e] = select_rect;
        }
    }

    public override bool IsAllowPause()
    {
        return true;
    }
}
