/*
 * Drives a title bar that has a title label, two background sprites and two buttons, left
 * "button_return" and right "button_determine". Awake builds a BarItem for each button found,
 * caches their animations and binds a message root. Its click handler calls OnClickHandler with
 * the side pressed and then plays the sound tied to the Kind last assigned to that side. Each Kind
 * indexes the buttons table for a localization key and sound id, and GetButtonStringKind reverses
 * this by searching for the key. Per-side visibility and enablement, together with the two
 * animation flags, decide when the button animations play or stop.
 */
using UnityEngine;


/// <summary>
/// メニューのタイトルバー.
/// </summary>
public class MenuTitleBar : MonoBehaviour
{
    /// <summary>
    /// メニューの左右.
    /// </summary>
    public enum Button
    {
        /// <summary>左.</summary>
        left_e = 0,

        /// <summary>右.</summary>
        right_e,
    }

    /// <summary>
    /// メニューのボタンのSEID.
    /// </summary>
    private enum ButtonSEID
    {
        /// <summary>何も鳴らさない.</summary>
        none_e,

        /// <summary>決定.</summary>
        ok_e,

        /// <summary>キャンセル.</summary>
        cancel_e,

        /// <summary>始動.</summary>
        decide_e,
    }

    /// <summary>
    /// ボタンの一覧.
    /// </summary>
    public enum Kind
    {
        /// <summary>戻る.</summary>
        back_e,

        /// <summary>決定する.</summary>
        determine_e,

        /// <summary>始動する.</summary>
        decide_e,

        /// <summary>次.</summary>
        next_e,

        /// <summary>合成.</summary>
        composition_e,

        /// <summary>スタート.</summary>
        start_e,

        /// <summary>検索.</summary>
        search_e,

        /// <summary>送信.</summary>
        send_e,

        /// <summary>設定.</summary>
        setting_e,

        /// <summary>売却.</summary>
        sell_e,

        /// <summary>もう一度.</summary>
        onemore_e,

        /// <summary>リクエスト.</summary>
        request_e,

        /// <summary>詳細.</summary>
        detail_e,

        /// <summary>参加者.</summary>
        participant_e,

        /// <summary>すべて受け取る.</summary>
        allReceipt_e,

        /// <summary>お知らせ.</summary>
        news_e,

        /// <summary>決算.</summary>
        settlement_e,

        /// <summary>累計.</summary>
        total_e,

        /// <summary>日別.</summary>
        daily_e,

        /// <summary>ホーム.</summary>
        home_e,

        /// <summary>リトライ.</summary>
        retry_e,

        /// <summary>獲得.</summary>
        gain_e,

        /// <summary>ヘルプ.</summary>
        help_e,

        /// <summary>捕獲情報.</summary>
        captureInfo_e,

        /// <summary>ヘルパー選択無し.</summary>
        noHelper_e,

        /// <summary>チーム選択へ.</summary>
        selectTeam_e,

        /// <summary>退出する.</summary>
        exitRoom_e,
    }

    /// <summary>
    /// タイトルバーの左右のボタンのコールバックデリゲートプロパティ.
    /// </summary>
    public delegate bool OnClick(Button pushSide);

    /// <summary>
    /// ボタンの定義.
    /// </summary>
    private struct ButtonDefine
    {
        /// <summary>
        /// The localization key shown on the button. Several Kinds share a key and differ only by
        /// sound; for example, determine_e and decide_e both use "Determine".
        /// </summary>
        public string key;
        public ButtonSEID seId;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public ButtonDefine(string kind, ButtonSEID seid)
        {
            key = kind;
            seId = seid;
        }
    }

    /// <summary>
    /// バーの情報.
    /// </summary>
    private class BarItem
    {
        //-------------------
        public GameObject go;
        /// <summary>
        /// Component references are filled once in setTitleRoot. The enabled and visible setters
        /// use them without null checks.
        /// </summary>
        public ImageButton btnImg;
        public UIMessage btnMsg;
        public UILabel btnStr;
        public UILocalize locale;
        public ButtonSEID seId;
        public UISprite btnSpr;

        /// <summary>
        /// Starts false, but setTitleRoot sets each created item to true right away.
        /// </summary>
        private bool _enabled = false;
        private bool _isVisible = true;

        //-------------------------------

        /// <summary>
        /// バー有効フラグが設定された時の処理. (MessageBarの set とも）.
        /// </summary>
        public bool enabled
        {
            get
            {
                return _enabled;
            }

            set
            {
                _enabled = value;
                // The image button and the message component are switched together, so they always
                // match _enabled.
                btnImg.enabled = value;
                btnMsg.enabled = value;
            }
        }

        /// <summary>
        /// ボタン表示状態フラグ.
        /// </summary>
        public bool visible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                _isVisible = value;
                // Only toggles the GameObject's active state. SetButtonVisible also sets enabled
                // to the same value.
                VersionUtility.SetActive(go, value);
            }
        }
    }

    /// <summary>
    /// タイトルバーの高さ.
    /// </summary>
    public const float TITLE_BAR_HEIGHT = 96.0f;

    // 使用される可能性のあるスプライトの最大枚数.
    private const int MAX_BAR_SPRITE = 2;
    /// <summary>
    /// Child names looked up in setTitleRoot. The left sprite goes to _barSprite[0] and the right
    /// one to _barSprite[1].
    /// </summary>
    private const string BAR_LEFT_OBJECT_NAME = "background_left";
    private const string BAR_RIGHT_OBJECT_NAME = "background_right";

    // タイトルラベル.
    private UILabel _titleLabel = null;

    // 現在のタイトル.
    private string _nowTitleKey = null;

    // ボタンのコールバックデリゲート.
    private OnClick _clickDelegate = null;

    /// <summary>
    /// The order must match the Kind enum, because SetButtonString indexes this array by (int)kind
    /// and GetButtonStringKind turns an index back into a Kind. A Kind without an entry here would
    /// index out of range.
    /// </summary>
    private readonly ButtonDefine[] buttons = new ButtonDefine[]
    {
        new ButtonDefine("Return", ButtonSEID.cancel_e),
        new ButtonDefine("Determine", ButtonSEID.ok_e),
        new ButtonDefine("Determine", ButtonSEID.decide_e),
        new ButtonDefine("Next", ButtonSEID.ok_e),
        new ButtonDefine("Composition", ButtonSEID.ok_e),
        new ButtonDefine("Start", ButtonSEID.decide_e),
        new ButtonDefine("Search", ButtonSEID.decide_e),
        new ButtonDefine("Send", ButtonSEID.decide_e),
        new ButtonDefine("Settings", ButtonSEID.ok_e),
        new ButtonDefine("Sell", ButtonSEID.ok_e),
        new ButtonDefine("OneMore", ButtonSEID.none_e),
        new ButtonDefine("Request", ButtonSEID.decide_e),
        new ButtonDefine("Detail", ButtonSEID.ok_e),
        new ButtonDefine("Participant", ButtonSEID.ok_e),
        new ButtonDefine("AllReceipt", ButtonSEID.ok_e),
        new ButtonDefine("Announce", ButtonSEID.ok_e),
        new ButtonDefine("Settlement", ButtonSEID.ok_e),
        new ButtonDefine("Total", ButtonSEID.ok_e),
        new ButtonDefine("Daily", ButtonSEID.ok_e),
        new ButtonDefine("Home", ButtonSEID.cancel_e),
        new ButtonDefine("Retry", ButtonSEID.ok_e),
        new ButtonDefine("Gain", ButtonSEID.ok_e),
        new ButtonDefine("Help", ButtonSEID.ok_e),
        new ButtonDefine("CaptureInformation", ButtonSEID.ok_e),
        new ButtonDefine("NoHelper", ButtonSEID.ok_e),
        new ButtonDefine("SelectTeam", ButtonSEID.ok_e),
        new ButtonDefine("ExitRoom", ButtonSEID.ok_e),
    };

    /// <summary>
    /// Index 0 is the left button ("button_return") and index 1 the right ("button_determine"),
    /// matching the Button values. A slot stays null if that child is missing.
    /// </summary>
    private BarItem[] _barItem = new BarItem[2];
    private UISprite[] _barSprite = new UISprite[2];

    private Animation _determineAnim = null; // 決定ボタンのアニメーション
    private Animation _determineAnimLeft = null; // 左のボタンのアニメーション

    private UIMessageRoot _messRoot = null;

    // アニメーションフラグ
    private bool _isBtnAnimEnable = true;
    /// <summary>
    /// Left animation is off by default and the right one is on; setTitleRoot reads both flags when
    /// it first plays the animations.
    /// </summary>
    private bool _isBtnLeftAnimEnable = false;

    #region マーカー.
    private Transform _marker = null;
    #endregion

    //　デフォルトの色
    private UnityEngine.Color32 _defaultTitleTextColor;

    #region 定数
    /// <summary>
    /// Labels are reset to these scales before each AdjustTextWidth call, so every text change
    /// starts fitting from the same base scale.
    /// </summary>
    private readonly Vector3 _btnStrScale = new Vector3(37.0f, 37.0f, 1.0f);
    private readonly Vector3 _titleLabelScale = new Vector3(48.0f, 48.0f, 1.0f);
    #endregion

    /// <summary>
    /// 左右のボタンの有効・無効を設定する.
    /// </summary>
    public void SetButtonEnable(Button btn, bool isEnable)
    {
        int num = (int)btn;
        BarItem item = _barItem[num];
        item.enabled = isEnable;
        // Enabling also makes the side visible, which replays its animation when the flag allows.
        // Disabling only stops the animation and leaves the button shown.
        if (isEnable == true)
        {
            // Enabling either side turns the whole message root on; no path here turns it off.
            _messRoot.IsEnabled = true;
            SetButtonVisible(btn, true);
        }
        else
        {
            if (btn == Button.right_e)
            {
                _determineAnim.Stop();
            }
            else if (btn == Button.left_e)
            {
                _determineAnimLeft.Stop();
            }
        }
    }

    /// <summary>
    /// 左右のボタンの有効・無効を設定する.
    /// </summary>
    public void SetButtonEnable(bool enabledLeft, bool enabledRight)
    {
        // The left side is always applied before the right.
        SetButtonEnable(Button.left_e, enabledLeft);
        SetButtonEnable(Button.right_e, enabledRight);
    }

    /// <summary>
    /// 左右のボタンをまとめて有効・無効にする.
    /// </summary>
    public void SetButtonEnable(bool isEnable)
    {
        SetButtonEnable(isEnable, isEnable);
    }

    /// <summary>
    /// 左右のボタンの有効状態を取得.
    /// </summary>
    public bool IsButtonEnable(Button btn)
    {
        return _barItem[(int)btn].enabled;
    }

    /// <summary>
    /// 左右のボタンの表示・非表示を設定する.
    /// </summary>
    public void SetButtonVisible(Button btn, bool isVisible)
    {
        BarItem item = _barItem[(int)btn];
        item.visible = isVisible; // 描画制御
        // Hiding a side also disables it, and showing it re-enables it, so visible and enabled
        // match after this call.
        item.enabled = isVisible; // 解釈制御

        if (isVisible == true)
        {
            if (item.enabled == true)
            {
                _messRoot.IsEnabled = true;
            }
            // Animations are restarted when a side is shown but not stopped when it is hidden.
            if (btn == Button.right_e)
            {
                if (_isBtnAnimEnable)
                {
                    _determineAnim.Play();
                }
            }
            else if (btn == Button.left_e && _isBtnLeftAnimEnable)
            {
                _determineAnimLeft.Play();
            }
        }
    }

    /// <summary>
    /// 左右のボタンの有効・無効を設定する.
    /// </summary>
    public void SetButtonVisible(bool isLeftVisible, bool isRightVisible)
    {
        SetButtonVisible(Button.left_e, isLeftVisible);
        SetButtonVisible(Button.right_e, isRightVisible);
    }

    /// <summary>
    /// 左右のボタンの表示状態を取得.
    /// </summary>
    public bool IsButtonVisible(Button btn)
    {
        return _barItem[(int)btn].visible;
    }

    /// <summary>
    /// 左右のどちらかのボタンの文字を設定する.
    /// </summary>
    public void SetButtonString(Button btn, Kind kind)
    {
        BarItem item = _barItem[(int)btn];
        // The label key and the sound id both come from the same table row. Localize then
        // refreshes the label text for the new key.
        item.locale.key = buttons[(int)kind].key;
        item.seId = buttons[(int)kind].seId;
        item.locale.Localize();

        // The scale is reset, then the text is fitted to a width of 100.
        item.btnStr.transform.localScale = _btnStrScale;
        ObneRix.Utility.AdjustTextWidth(item.btnStr, 100.0f);
    }

    /// <summary>
    /// ボタンの文字に対応する種類.
    /// </summary>
    public MenuTitleBar.Kind GetButtonStringKind(Button btn)
    {
        int iBtn = (int)btn;
        // Out-of-range values skip the search and fall through to back_e.
        if (0 <= iBtn && iBtn < System.Enum.GetValues(typeof(Button)).Length)
        {
            string key = _barItem[iBtn].locale.key;
            for (int i = 0, size = buttons.Length; i < size; i++)
            {
                // The first matching key wins. A side set to decide_e therefore reports
                // determine_e, because both use "Determine" and determine_e comes first.
                if (key == buttons[i].key)
                {
                    return (Kind)System.Enum.ToObject(typeof(Kind), i);
                }
            }
            Debug.LogError("button not found:{0} (current locale key:{1})", btn.ToString(), key);
        }
        // Returned both when btn is out of range and when the label's key matches no table entry.
        return MenuTitleBar.Kind.back_e;
    }

    /// <summary>
    /// 現在のタイトルを取得したり、再設定する.
    /// </summary>
    public string Title
    {
        get
        {
            return _nowTitleKey;
        }

        set
        {
            // A null title is stored as the key "empty". The displayed text is then looked up in
            // MenuTitleLib with that key.
            _nowTitleKey = value ?? "empty";
            TitleText = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.MenuTitleLib, _nowTitleKey);
        }
    }

    /// <summary>
    /// タイトルラベルの文字列を取得したり、設定する.
    /// </summary>
    public string TitleText
    {
        get
        {
            return (null != _titleLabel) ? _titleLabel.text : string.Empty;
        }

        set
        {
            // Without a title label, text assignments are ignored and the getter returns an empty
            // string.
            if (null == _titleLabel)
            {
                return;
            }

            _titleLabel.text = value ?? string.Empty;
            _titleLabel.transform.localScale = _titleLabelScale;
            // The text is fitted to the label's own lineWidth after the scale reset.
            ObneRix.Utility.AdjustTextWidth(_titleLabel, _titleLabel.lineWidth);
        }
    }

    /// <summary>
    /// タイトルバーのボタンのコールバックデリゲートを設定する.
    /// </summary>
    public OnClick OnClickHandler
    {
        get
        {
            return this._clickDelegate;
        }

        set
        {
            this._clickDelegate = value;
        }
    }

    /// <summary>
    /// マーカーを取得する.
    /// </summary>
    public Transform Marker
    {
        get
        {
            return _marker;
        }
    }

    /// <summary>
    /// タイトルバーのタイトルを非表示にする.
    /// </summary>
    public void SetTitleVisible(bool isVisible)
    {
        // Hiding the title leaves the bar sprites unchanged, but showing it also shows them.
        _titleLabel.enabled = isVisible;
        if (isVisible == true)
        {
            setVisibleBarOnly(true);
        }
    }

    #region タイトルテキストカラーのセット
    /// <summary>
    /// タイトルテキストのカラーセット
    /// </summary>
    public void SetTitleTextColor(UnityEngine.Color32 color)
    {
        _titleLabel.color = color;
    }

    /// <summary>
    /// タイトルテキストのカラーリセット
    /// </summary>
    public void ResetTitleTextColor()
    {
        // The default color is captured in setTitleRoot. It keeps its zero default if the "string"
        // child was not found.
        _titleLabel.color = _defaultTitleTextColor;
    }
    #endregion

    /// <summary>
    /// タイトルバー全体を表示・非表示を設定する.
    /// </summary>
    public void SetTitleBarVisible(bool isVisible)
    {
        _titleLabel.enabled = isVisible;
        setVisibleBarOnly(isVisible);
    }

    /// <summary>
    /// タイトルバーの横幅を取得する.
    /// </summary>
    public Vector2 GetTitleBarSize()
    {
        Vector2 size = Vector2.zero;
        if (_barSprite != null && _barSprite.Length > 0)
        {
            // The size is taken from the left background sprite's localScale, x and y.
            Vector3 i = _barSprite[0].transform.localScale;
            size.Set(i.x, i.y);
        }
        return size;
    }

    /// <summary>
    /// 左ボタンの色を赤に変更する.
    /// </summary>
    public void SetLeftButtonColorRed()
    {
        // The normal sprite, the pressed sprite and the sprite currently shown are all changed, so
        // the new color appears immediately on the left button.
        _barItem[0].btnImg.normalSprite = "button_red_normal";
        _barItem[0].btnImg.pressedSprite = "button_red_active";
        _barItem[0].btnSpr.spriteName = "button_red_normal";
    }

    /// <summary>
    /// 左ボタンの色を青に変更する.
    /// </summary>
    public void SetLeftButtonColorBlue()
    {
        _barItem[0].btnImg.normalSprite = "button_blue_normal";
        _barItem[0].btnImg.pressedSprite = "button_blue_active";
        _barItem[0].btnSpr.spriteName = "button_blue_normal";
    }

    /// <summary>
    /// 決定ボタンアニメーションのフラグ　影響はアニメーションのない状態で描画する
    /// </summary>
    public bool ButtonAnimationEnabled
    {
        set
        {
            _isBtnAnimEnable = value;

            // The flag is always stored. It is applied now only when the right button is both
            // visible and enabled; otherwise the next SetButtonVisible call uses it.
            if(_determineAnim != null)
            {
                if(IsButtonVisible(Button.right_e) && IsButtonEnable(Button.right_e))
                {
                    if (_isBtnAnimEnable)
                    {
                        _determineAnim.Play();
                    }
                    else
                    {
                        _determineAnim.Stop();
                    }
                }
            }
        }

        get
        {
            return _isBtnAnimEnable;
        }
    }

    /// <summary>
    /// 左のボタンアニメーションのフラグ　影響はアニメーションのない状態で描画する
    /// </summary>
    public bool ButtonLeftAnimationEnabled
    {
        set
        {
            _isBtnLeftAnimEnable = value;

            // Same rule as the right side, applied to the left button and its own flag.
            if (_determineAnimLeft != null)
            {
                if (IsButtonVisible(Button.left_e) && IsButtonEnable(Button.left_e))
                {
                    if (_isBtnLeftAnimEnable)
                    {
                        _determineAnimLeft.Play();
                    }
                    else
                    {
                        _determineAnimLeft.Stop();
                    }
                }
            }
        }

        get
        {
            return _isBtnLeftAnimEnable;
        }
    }

    /// <summary>
    /// タイトルバー.
    /// </summary>
    public bool Hide
    {
        get
        {
            return !VersionUtility.IsActiveSelf(gameObject);
        }
        set
        {
            VersionUtility.SetActiveSelf(gameObject, !value);
        }
    }

    /// <summary>
    /// タイトルバー配下のファミコン風オブジェクトに対するコンポーネント設定.
    /// </summary>
    private void setTitleRoot(GameObject obj)
    {
        // The array order gives the Button index: "button_return" is left (0) and
        // "button_determine" is right (1).
        string[] s = { "button_return", "button_determine" };

        Transform tr = obj.transform;
        Transform ltr;

        // マーカー
        _marker = tr.Find("marker");

        ltr = tr.Find(BAR_LEFT_OBJECT_NAME);
        // The background children are looked up without null checks, so both must exist under the
        // object.
        _barSprite[0] = ltr.GetComponent<UISprite>();

        ltr = tr.Find(BAR_RIGHT_OBJECT_NAME);
        _barSprite[1] = ltr.GetComponent<UISprite>();

        // タイトルラベル.
        ltr = tr.Find("string");
        // The title label is optional; every title property depends on whether it was found.
        if (null != ltr)
        {
            _titleLabel = ltr.GetComponent<UILabel>();
            _defaultTitleTextColor = _titleLabel.color;
        }

        // バーのボタン.
        {
            GameObject go;
            BarItem btn;

            for (int i = 0; i < MAX_BAR_SPRITE;++i)
            {
                ltr = tr.Find(s[i]);
                if (null == ltr)
                {
                    // A missing button leaves its _barItem slot null.
                    continue;
                }

                go = ltr.gameObject;

                btn = new BarItem();
                btn.go = go;
                btn.btnImg = go.GetComponent<ImageButton>();
                btn.btnMsg = go.GetComponent<UIMessage>();
                btn.btnStr = ltr.Find("string").gameObject.GetComponent<UILabel>();
                btn.locale = btn.btnStr.gameObject.GetComponent<UILocalize>();
                // A UIMessage is added and initialized when the button lacks one, so btnMsg is
                // never null afterwards.
                if (btn.btnMsg == null)
                {
                    btn.btnMsg = go.AddComponent<UIMessage>();
                    btn.btnMsg.CallInitialize();
                }
                // Each found button starts enabled.
                btn.enabled = true;
                btn.btnSpr = go.GetComponentInChildren<UISprite>();

                _barItem[i] = btn;

                // ボタンのアニメーションを再生する.
                if (i == 0)
                {
                    go = ltr.gameObject;
                    // Initial playback follows the flags as they are at Awake, so by default only
                    // the right animation runs.
                    _determineAnimLeft = go.GetComponent<UnityEngine.Animation>();
                    if (_isBtnLeftAnimEnable)
                    {
                        _determineAnimLeft.Play();
                    }
                }
                else if (i == 1)
                {
                    go = ltr.gameObject;
                    _determineAnim = go.GetComponent<UnityEngine.Animation>();
                    if (_isBtnAnimEnable)
                    {
                        _determineAnim.Play();
                    }
                }
            }
        }

        // メッセージルートの生成.
        _messRoot = UIMessageManager.BindButtonMessage<ImageButton>(
            null,
            obj,
            new UIMessage.EventHandler(onButtonClick),
            null,
            kMessageRegistIdentifier,   // cancelキーは共通
            "button_return",            // キャンセルを呼んだ時に反応するキーは共通
            -1);
    }

    /// <summary>
    /// バーを非表示にするが、タイトル文字はそのままにしたい時に使用する.
    /// </summary>
    private void setVisibleBarOnly(bool isVisible)
    {
        if (_barSprite == null)
        {
            Debug.LogError("_barSprite is null");
            return;
        }

        foreach (UISprite item in _barSprite)
        {
            if (null == item)
            {
                continue;
            }

            item.enabled = isVisible;
        }
    }

    /// <summary>
    /// MonoBehaviour.Awake override.
    /// </summary>
    private void Awake()
    {
        setTitleRoot(gameObject);
    }

    private void OnDestroy()
    {
        // The cancel registration uses the same identifier the message root was bound with, which
        // is why that identifier must be unique.
        UIMessageManager.UnregisterCancel(kMessageRegistIdentifier);
    }

    /// <summary>
    /// タイトルバー内ボタンのクリック.
    /// </summary>
    private bool onButtonClick(UIMessage instance, object obj)
    {
        GameObject go = instance.gameObject;

        ButtonSEID seId = ButtonSEID.none_e;
        bool useSE = false;

        // With no delegate set, a click plays no sound and reports false.
        if (_clickDelegate == null)
        {
            return false;
        }

        // Dispatch is by GameObject name. Any other name leaves the sound as none_e and the result
        // false.
        switch (go.name)
        {
            case "button_return":
                seId = _barItem[(int)Button.left_e].seId;
                useSE = _clickDelegate(Button.left_e);
                break;

            case "button_determine":
                seId = _barItem[(int)Button.right_e].seId;
                useSE = _clickDelegate(Button.right_e);
                break;
        }
        
        // The sound is chosen by the side's assigned Kind and plays whatever the delegate
        // returned.
        switch (seId)
        {
            case ButtonSEID.none_e:
                break;

            case ButtonSEID.ok_e:
                SoundManager.PlaySE(SoundManager.SEID.ok_e);
                break;

            case ButtonSEID.cancel_e:
                SoundManager.PlaySE(SoundManager.SEID.cancel_e);
                break;

            case ButtonSEID.decide_e:
                SoundManager.PlaySE(SoundManager.SEID.decide_e);
                break;
        }

        // The delegate's result is passed back to the message system unchanged.
        return useSE;
    }

    /// <summary>ユニークに一致している必要のあるメッセージのタグ用、 グローバルであるここで定義しておこう</summary>
    private const string kMessageRegistIdentifier = "MenuTitleBar";
}
