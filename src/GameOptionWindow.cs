/*
 * Runs an options window whose settings come in on/off button pairs. initComponent adds a
 * TweenController and routes button messages to pauseMenuOptionDelegate. It then reads
 * SystemData.Option, enables the frame on the button that matches each stored value, and plays
 * tween 0. A click on either button of a pair goes through pauseMenuOptionDelegate_Item. That
 * method moves the frame to the clicked button, lets a per-option callback write the value, and
 * stores the option info back. The return button plays tween 2, and when it finishes
 * OnCloseHandler is called. Update colors the BGM label red while SoundManager reports BGM as not
 * playable.
 */
using System;
using UnityEngine;
/// <summary>
/// オプションウィンドウ.
/// </summary>
public class GameOptionWindow : ComponentBase
{
    /// <summary>
    /// TweenAnimation出力用.
    /// </summary>
    private TweenController pauseMenuOptionTwnCtrl;
    /// <summary>
    /// BGLUILabel.
    /// </summary>
    private UILabel bgmStringUILabel;
    /// <summary>
    /// label_base_color.
    /// </summary>
    private Color label_color = Color.white;
    /// <summary>
    /// label_effectColor.
    /// </summary>
    private Color label_effectColor = Color.white;
    /// <summary>
    /// EFFECT_COLOR.
    /// </summary>
    private Color EFFECT_COLOR = new Color(0.390625f, 0.234375f, 0.234375f);
    /// <summary>
    /// last_enabledBGM.
    /// </summary>
    private int lastEnabledBGM = -1;

    /// <summary>
    /// close_Handler.
    /// </summary>
    public Action OnCloseHandler { get; set; }

    /// <summary>
    /// PauseMenuOptionButtonSetVisible.
    /// </summary>
    /// <param name="buttonName">ボタン名.</param>
    /// <param name="flg">フラグ.</param>
    public void PauseMenuOptionButtonSetVisible(string buttonName, bool flg)
    {
        // GameObject.Find searches the whole scene by name and returns only active objects. The
        // matching caption is found through the "string_" prefix.
        GameObject ob = GameObject.Find(buttonName);

        if (null != ob)
        {
            VersionUtility.SetActive(ob, flg);
        }

        ob = GameObject.Find("string_" + buttonName);

        if (null != ob)
        {
            VersionUtility.SetActive(ob, flg);
        }
    }

    /// <summary>
    /// UIのWindowで初期化.
    /// </summary>
    protected override void initComponent()
    {
        // The controller is added at runtime. In the code shown, tween 0 is the opening animation
        // and tween 2 the closing one.
        pauseMenuOptionTwnCtrl = this.gameObject.AddComponent<TweenController>();
        UIMessageRoot messageRoot = UIMessageManager.BindButtonMessage<ImageButton>(null, this.gameObject, this.pauseMenuOptionDelegate, null, "PauseMenuOption", "button_return");
        messageRoot.IsEnabled = true;
        bgmStringUILabel = null;
        label_color = Color.white;
        label_effectColor = Color.white;
        // The label's starting colors are saved so Update can restore them after showing it in
        // red.
        GameObject ob = GameObject.Find(name + "Window/string_bgm");
        if (null != ob)
        {
            bgmStringUILabel = ob.GetComponent<UILabel>();
            if (null != bgmStringUILabel)
            {
                label_color = bgmStringUILabel.color;
                label_effectColor = bgmStringUILabel.effectColor;
            }
        }

        // SystemDataから反映してみる
        SystemData.OptionInfo info = SystemData.Option;
        // A modeTouch value of 0 means one touch. This matches the delegate, which writes 0 when
        // one touch is chosen.
        bool isTouchModeSimple = (0 == info.modeTouch) ? true : false;
        // Only the stored choice of each pair gets its frame enabled here; the partner's frame is
        // not touched.
        pauseMenuOptionButtonFrameSetVisible((info.enableBGM)
                                                ? "button_on_bgm"
                                                : "button_off_bgm", true);

        pauseMenuOptionButtonFrameSetVisible((info.enableSe)
                                                ? "button_on_se"
                                                : "button_off_se", true);

        pauseMenuOptionButtonFrameSetVisible((isTouchModeSimple)
                                                ? "button_one touch"
                                                : "button_swipe", true);
        pauseMenuOptionButtonFrameSetVisible((info.battleSpeed)
                                                ? "button_BS_fast"
                                                : "button_BS_normal", true);

        pauseMenuOptionButtonFrameSetVisible((info.battleCamera)
                                                ? "button_BC_simple"
                                                : "button_BC_normal", true);

        pauseMenuOptionButtonFrameSetVisible((info.screenCycle)
                                                ? "button_SC_full"
                                                : "button_SC_right", true);

        // This condition and the next are negated, but false still maps to the first-named button:
        // false gives "button_CD_normal" and "button_SR_touch".
        pauseMenuOptionButtonFrameSetVisible(!info.cycleDirection
                                                ? "button_CD_normal"
                                                : "button_CD_reverse", true);

        pauseMenuOptionButtonFrameSetVisible((!info.flickStackRelease)
                                                ? "button_SR_touch"
                                                : "button_SR_flick", true);

        // The opening tween is started with no finish callback.
        pauseMenuOptionTwnCtrl.StartTween(0, null, false);
    }

    /// <summary>
    /// 更新.
    /// </summary>
    private void Update()
    {
        // lastEnabledBGM starts at -1, so the first frame always applies a color. After that, a
        // color is applied only when the playable state changes.
        if (null != bgmStringUILabel)
        {
            int enabled = (SoundManager.enabledPlayableBGM) ? 1 : 0;
            if (lastEnabledBGM != enabled)
            {
                lastEnabledBGM = enabled;
                if (enabled == 1)
                {
                    bgmStringUILabel.color = label_color;
                    bgmStringUILabel.effectColor = label_effectColor;
                }
                else
                {
                    // While BGM cannot be played, the label is red with the darker effect color.
                    bgmStringUILabel.color = Color.red;
                    bgmStringUILabel.effectColor = EFFECT_COLOR;
                }
            }
        }
    }

    /// <summary>
    /// ポーズメニューオプションボタンの枠表示.
    /// </summary>
    /// <param name="buttonName">ボタン名.</param>
    /// <param name="flg">フラグ.</param>
    private void pauseMenuOptionButtonFrameSetVisible(string buttonName, bool flg)
    {
        GameObject pauseMenuOptionButton = GameObject.Find(buttonName);

        if (pauseMenuOptionButton != null)
        {
            // Both the frame sprite and its TweenColor are toggled, so a hidden frame also stops
            // animating its color.
            Transform transform = pauseMenuOptionButton.transform.FindChild("frame");

            if (transform != null)
            {
                UISlicedSprite dataCheckedIconSprite = transform.GetComponent<UISlicedSprite>();

                if (dataCheckedIconSprite != null)
                {
                    dataCheckedIconSprite.enabled = flg;
                }

                TweenColor tweenColor = transform.GetComponent<TweenColor>();

                if (tweenColor != null)
                {
                    tweenColor.enabled = flg;
                }
            }
        }
    }

    /// <summary>
    /// ボタン表示.
    /// </summary>
    /// <returns>The options.</returns>
    /// <param name="trueName">真.</param>
    /// <param name="falseName">偽.</param>
    /// <param name="callback">コールバック</param>
    /// <param name="name">名前.</param>
    private bool pauseMenuOptionDelegate_Item(string trueName, string falseName,
        OptionSetDelegate callback, string name)
    {
        // true である方を残す操作
        bool flg = (trueName == name);

        // flg is true only when the clicked name is trueName. For example, clicking
        // "button_off_bgm" gives false, which hides the "button_on_bgm" frame and shows the
        // "button_off_bgm" frame. The method returns the same flag.
        pauseMenuOptionButtonFrameSetVisible(trueName, flg);
        pauseMenuOptionButtonFrameSetVisible(falseName, !flg);

        // オプション系はSystemDataで管理
        SystemData.OptionInfo info = SystemData.Option;
        // The callback writes flg into info, and info is then assigned back to SystemData.Option.
        callback(flg, info);
        SystemData.Option = info;
        SoundManager.PlaySE(SoundManager.SEID.ok_e);
        return flg;
    }

    /// <summary>
    /// オプションの設定Delegate
    /// </summary>
    private delegate void OptionSetDelegate(bool val, SystemData.OptionInfo optionInfo);

    /// <summary>
    /// ポーズメニューオプションデリゲート.
    /// </summary>
    /// <returns>結果</returns>
    /// <param name="instance">インスタンス</param>
    /// <param name="obj">オブジェクト.</param>
    private bool pauseMenuOptionDelegate(UIMessage instance, object obj)
    {
        // The name of the clicked object selects the case, and both buttons of a pair share one
        // case.
        string name = instance.name;
        switch (name)
        {
            case "button_off_bgm":
            case "button_on_bgm":
                // Choosing on calls forceEnabledBGM, and choosing off sets enabledBGM to false,
                // beyond the value stored in the options.
                if (pauseMenuOptionDelegate_Item("button_on_bgm", "button_off_bgm",
                    delegate(bool val, SystemData.OptionInfo optionInfo)
                    {
                        optionInfo.enableBGM = val;
                    },
                    name))
                {
                    SoundManager.forceEnabledBGM();

                }else{
                    SoundManager.enabledBGM = false;
                }
                break;
            case "button_off_se":
            case "button_on_se":
                pauseMenuOptionDelegate_Item("button_on_se", "button_off_se",
                    delegate(bool val, SystemData.OptionInfo optionInfo)
                    {
                        optionInfo.enableSe = val;
                        // The SE setting is also applied to SoundManager right away.
                        SoundManager.enabledSe = val;
                    },
                    name);
                break;
            case "button_swipe":
            // The space in "button_one touch" is part of the object name and must match the scene.
            case "button_one touch":
                pauseMenuOptionDelegate_Item("button_one touch", "button_swipe",
                    delegate(bool val, SystemData.OptionInfo optionInfo)
                    {
                        // Choosing one touch stores 0 and sets ObnerixMain.isOneTouch, matching
                        // the check in initComponent.
                        optionInfo.modeTouch = val ? 0 : 1;
                        ObnerixMain.isOneTouch = val;
                    },
                    name);
                break;
            case "button_BS_fast":
            case "button_BS_normal":
                pauseMenuOptionDelegate_Item("button_BS_fast", "button_BS_normal",
                    delegate(bool val, SystemData.OptionInfo optionInfo)
                    {
                        optionInfo.battleSpeed = val;
                    },
                    name);
                break;
            case "button_BC_simple":
            case "button_BC_normal":
                pauseMenuOptionDelegate_Item("button_BC_simple", "button_BC_normal",
                    delegate(bool val, SystemData.OptionInfo optionInfo)
                    {
                        optionInfo.battleCamera = val;
                    },
                    name);
                break;
            case "button_SC_full":
            case "button_SC_right":
                pauseMenuOptionDelegate_Item("button_SC_full", "button_SC_right",
                    delegate(bool val, SystemData.OptionInfo optionInfo)
                    {
                        optionInfo.screenCycle = val;
                    },
                    name);
                break;
            case "button_CD_reverse":
            case "button_CD_normal":
                // "button_CD_reverse" is the true button, so cycleDirection being true means
                // reverse.
                pauseMenuOptionDelegate_Item("button_CD_reverse", "button_CD_normal",
                    delegate(bool val, SystemData.OptionInfo optionInfo)
                    {
                        optionInfo.cycleDirection = val;
                    },
                    name);
                break;
            case "button_SR_flick":
            case "button_SR_touch":
                // "button_SR_flick" is the true button, so flickStackRelease being true means
                // flick.
                pauseMenuOptionDelegate_Item("button_SR_flick", "button_SR_touch",
                    delegate(bool val, SystemData.OptionInfo optionInfo)
                    {
                        optionInfo.flickStackRelease = val;
                    },
                    name);
                break;

            case "button_return":
                // If the closing tween has already started, repeated return taps are ignored. This
                // keeps the close from restarting.
                if (pauseMenuOptionTwnCtrl.CheckStartedTween(2))
                { // 予防
                    break;
                }
                // optionCloseDelegate runs when tween 2 finishes.
                pauseMenuOptionTwnCtrl.StartTween(2, this.optionCloseDelegate, false);
                SoundManager.PlaySE(SoundManager.SEID.cancel_e);
                break;
        }

        // The message root is re-enabled after every message, including names no case handles.
        instance.Root.IsEnabled = true;
        return true;
    }

    /// <summary>
    /// オプションクローズDelegate.
    /// </summary>
    /// <param name="tween">TweenAnimation.</param>
    private void optionCloseDelegate(UITweener tween)
    {
        // When no handler is set, closing does nothing further.
        if (OnCloseHandler != null)
        {
            OnCloseHandler();
        }
    }
}
