/*
 * Draws one special-quest list row: banner, name, difficulty, attribute icon, bonus badges, a
 * new-quest badge, a cooperative-play marker and a rotating line of text. updateItemContents
 * resets the row from its SpecialQuestListItemInfo through initQuestInfo. UpdateItem is the
 * per-frame path: it rotates the text, refreshes the banner and, for coop quests with bonus
 * parameters, blinks the badges against the coop label. The blink phase lives in static fields
 * shared by all rows and is advanced only by ProceedDelta, so every row blinks in step. Badge
 * objects are wrapped in BadgePrefab structs stored in an array indexed by BadgeKind.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SpecialQuestListItem : EventListItemBase
{
    /// <summary>
    /// Seconds each entry of the rotating text stays on screen.
    /// </summary>
    private const float NEXT_DISP_TIME = 3.0f;
    /// <summary>
    /// Keys looked up in the quest's extended parameters through GetExParamValue.
    /// </summary>
    private const string EX_PARAM_KEY_EXP = "EXP";
    private const string EX_PARAM_KEY_COIN = "MONEY";
    private const string EX_PARAM_KEY_DROP = "DROP";
    private const string EX_PARAM_KEY_STAMINA = "STAMINA";
    private const string EX_PARAM_KEY_TEXT = "TEXT";

    #region CONTROLLER
    /// <summary>
    /// BadgePrefab is a struct, so it must be changed through the array element itself; a local
    /// copy would drop the change.
    /// </summary>
    private BadgePrefab[] badgePrefab = new BadgePrefab[(int)BadgeKind.max_e];
    private UITexture bannerTexture;
    private UILabel levelLabel;
    private UILabel questNameLabel;
    private UISprite attrSprite;
    #endregion CONTROLLER
    #region USE_RESOURCE
    private Material useMaterial;
    #endregion USE_RESOURCE
    #region OTHER
    private bool availableExParam;
    /// <summary>
    /// MaxValue means the quest has no end time, and displayText then leaves out the remaining-time
    /// entry.
    /// </summary>
    private DateTime endDateTime = DateTime.MaxValue;
    // 協力クエ表示用
    private UISprite coopFrameSprite;
    private UILabel  coopStringLabel;
    // エフェクト
    private static float alphaSwitchTime;
    private static float badgeAlphaValue;
    private static float coopAlphaValue;
    /// <summary>
    /// Widgets of the four bonus badges whose alpha blinks. The new-quest badge is not included.
    /// </summary>
    private List<UIWidget> alphaWidgetBadge = new List<UIWidget>();
    private DisplayText dispText;
    private ISpecialQuestBanner bannerInterface;
    #endregion OTHER

    public static void ProceedDelta(float dt)
    {
        // Keeps a one-second cycle by subtracting one second once it is passed.
        alphaSwitchTime += dt;
        if(alphaSwitchTime > 1.0f)
        {
            alphaSwitchTime -= 1.0f;
        }

        float alpha = getFrequencyAlpha(alphaSwitchTime);
        // The badges take the positive part of the wave and the coop label the negative part, so
        // at most one of them is visible. At t = 0.1 the badges get 1 and coop 0; at t = 0.5 the
        // badges get 0 and coop 1.
        badgeAlphaValue = Mathf.Max( alpha, 0.0f);
        coopAlphaValue  = Mathf.Max(-alpha, 0.0f);
    }

    public ISpecialQuestBanner BannerInterface
    {
        set { bannerInterface = value; }
    }

    public QuestData.Info Info
    {
        get {return getInfo<QuestData.Info>();}
        set {setInfo<QuestData.Info>(value);}
    }

    protected bool BadgeExp
    {
        // Each badge setter writes through the array element, and it does nothing for a badge
        // whose object was never found.
        set { badgePrefab[(int)BadgeKind.exp_e].IsEnabled = value; }
    }
    protected bool BadgeCoin
    {
        set { badgePrefab[(int)BadgeKind.coin_e].IsEnabled = value; }
    }
    protected bool BadgeDrop
    {
        set { badgePrefab[(int)BadgeKind.drop_e].IsEnabled = value; }
    }
    protected bool BadgeStamina
    {
        set { badgePrefab[(int)BadgeKind.stamina_e].IsEnabled = value; }
    }
    protected bool BadgeNew
    {
        set { badgePrefab[(int)BadgeKind.new_e].IsEnabled = value; }
    }

    #region OVERRIDE_BUTTON_MESSAGE

    protected override void postAwakeItem()
    {
        // Without Node_icon, no badge is bound and every badge setter does nothing.
        Transform node = transform.Find("Node_icon");
        if(null != node)
        {
            badgePrefab[(int)BadgeKind.exp_e].SetObject(node.Find("bonus_exp"));
            badgePrefab[(int)BadgeKind.coin_e].SetObject(node.Find("bonus_coins"));
            badgePrefab[(int)BadgeKind.drop_e].SetObject(node.Find("bonus_drops"));
            badgePrefab[(int)BadgeKind.stamina_e].SetObject(node.Find("bonus_stamina"));
            badgePrefab[(int)BadgeKind.new_e].SetObject(node.Find("icon_new"));
            // アルファ制御によって明滅するウィジェットを登録
            alphaWidgetBadge.AddRange(badgePrefab[(int)BadgeKind.exp_e].GetWidgetArray());
            alphaWidgetBadge.AddRange(badgePrefab[(int)BadgeKind.coin_e].GetWidgetArray());
            alphaWidgetBadge.AddRange(badgePrefab[(int)BadgeKind.drop_e].GetWidgetArray());
            alphaWidgetBadge.AddRange(badgePrefab[(int)BadgeKind.stamina_e].GetWidgetArray());
        }
        nameLabel = findComponent<UILabel>("Label_text");
        levelLabel = findComponent<UILabel>("Label_level");
        questNameLabel = findComponent<UILabel>("Label_event_title");
        attrSprite = findComponent<UISprite>("Sprite_attribute");
        bannerTexture = findComponent<UITexture>("Texture_banner");
        coopFrameSprite = findComponent<UISprite>("Sprite_CoopPlayBase");
        coopStringLabel = findComponent<UILabel>("Label_CoopPlay");
        if(null != coopStringLabel)
        {
            coopStringLabel.text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.QuestMenuLib, "questCooperativePlay");
        }
        // The row starts with the coop marker and all badges hidden, until initQuestInfo decides
        // what to show.
        setEnableCoop(false);
        setBadgeVisible(false, false, false, false, false);
    }

    #endregion OVERRIDE_BUTTON_MESSAGE

    #region OTHER LOGIC

    protected override void UpdateItem()
    {
        SpecialQuestListItemInfo itemInfo = this.itemInfo as SpecialQuestListItemInfo;
        // Called every frame, so the text rotation and banner check run on every update.
        displayText();
        setBanner(itemInfo.BannerName, itemInfo.InfoName);
        QuestData.Info qInfo = Info;
        // Blinking runs only for coop quests with at least one bonus parameter. Otherwise the
        // alphas stay as initQuestInfo set them.
        if(null != qInfo && qInfo.isCoop() && availableExParam)
        {
            updateCoopItem();
        }
    }

    protected override void updateItemContents()
    {
        SpecialQuestListItemInfo itemInfo = this.itemInfo as SpecialQuestListItemInfo;
        if (itemInfo == null)
        {
            return;
        }
        initQuestInfo(itemInfo);
    }

    protected void displayText()
    {
        // Holds up to two entries: the remaining time first, then the TEXT parameter message.
        string[] dispView = new string[2];
        int registMess = 0;
        if(DateTime.MaxValue != endDateTime)
        {
            dispView[registMess++] = convertRemain(endDateTime);
        }

        if(!string.IsNullOrEmpty(dispText.message))
        {
            dispView[registMess++] = dispText.message;
        }

        // With neither entry present, the name label keeps its current text.
        if(0 >= registMess)
        {
            return;
        }

        // After initQuestInfo the index is -1, so entry 0 is shown at once. From then on the index
        // advances every NEXT_DISP_TIME seconds. With both entries the row shows the time, then
        // the message 3 seconds later, then the time again. With one entry the index stays at 0.
        if(0 <= dispText.index)
        {
            // NEXT_DISP_TIME秒間隔でDISP項目を変えていく
            if(!updateTime(ref dispText.time, NEXT_DISP_TIME))
            {
                return;
            }
            dispText.index = (dispText.index + 1) % registMess;
        }
        else
        {
            dispText.index = 0;
        }

        setNameLabel(dispView[dispText.index]);
    }

    protected string convertRemain(DateTime endTime)
    {
        // The largest nonzero unit wins. One day and 5 hours shows the day text with 1, 2 hours 30
        // minutes shows 2 and 30, 45 minutes shows the minute text, and 30 seconds shows the
        // ending-soon text. A negative span shows time over, and under one second but not yet
        // negative returns an empty string.
        TimeSpan remain = endTime - ObneRix.DateTime.AdjustUtcNow;
        // 日毎
        if(0 < remain.Days)
        {
            return string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.QuestMenuLib, "timeRemainWithDay"),
                                remain.Days);
        }
        // 時間＆分
        if(0 < remain.Hours)
        {
            return string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.QuestMenuLib, "timeRemainWithHourWithMinute"),
                                remain.Hours, remain.Minutes);
        }
        // 分
        if(0 < remain.Minutes)
        {
            return string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.QuestMenuLib, "timeRemainWithMinute"),
                                remain.Minutes);
        }
        // まもなく終了
        if(0 < remain.Seconds)
        {
            return string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.QuestMenuLib, "timeRemainEndSoon"));
        }
        if(0.0 > remain.TotalSeconds)
        {
            // 期限切れ
            return string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.QuestMenuLib, "timeOver"));
        }
        return string.Empty;
    }

    protected void updateCoopItem()
    {
        setBadgeAlpha(badgeAlphaValue);
        setCoopAlpha(coopAlphaValue);
    }

    protected static float getFrequencyAlpha(float t)
    {
        float x = 0.0f;
        // 切り替わり開始位置pointT1 / pointT2
        float pointT1 = 0.25f;
        float pointT2 = 0.75f;
        // 切り替えにかける時間幅
        float noiseWidth=  0.1f;
        // Sets x over the one-second cycle. x is 0 before 0.25, rises to 0.5 by 0.35, holds 0.5
        // until 0.75, rises to 1 by 0.85, and falls back to 0 afterwards. The cosine therefore
        // gives 1, then -1 from 0.35 to 0.75, then 1 again. At t = 0.3, x = 0.25 and the result is
        // 0.
        if(t < pointT1)
        {
            // 開始直後は0
            x = 0.0f;
        }
        else if(t < pointT1 + noiseWidth)
        { 
            x = Mathf.Lerp(0.0f, 0.5f, (t - pointT1) / noiseWidth);
        }
        else if(t < pointT2)
        {
            // 半分周期に単調
            x = 0.5f;
        }
        else if(t < pointT2 + noiseWidth)
        {
            x = Mathf.Lerp(0.5f, 1.0f, (t - pointT2) / noiseWidth);
        }
        return Mathf.Cos(2 * Mathf.PI * x);
    }

    protected void setBadgeAlpha(float alpha)
    {
        // Sets the same alpha on every registered bonus badge widget.
        alphaWidgetBadge.ForEach(w => w.alpha = alpha);
    }

    protected void setCoopAlpha(float alpha)
    {
        if(null != coopStringLabel)
        {
            coopStringLabel.alpha = alpha;
        }
    }

    protected void setEnableCoop(bool sw)
    {
        if(null != coopFrameSprite)
        {
            coopFrameSprite.enabled = sw;
        }
        if(null != coopStringLabel)
        {
            coopStringLabel.enabled = sw;
        }
    }

    private void initQuestInfo(SpecialQuestListItemInfo qItemInfo)
    {
        // 表示テキストを最初から開始
        dispText.index = -1;
        dispText.time  = 0.0f;
        // バッジ初期状態
        setBadgeVisible(false, false, false, false, false);
        // 名前ラベル初期表示
        setNameLabel(qItemInfo.InfoName);
        // 難易度表示
        setDifficulty(qItemInfo.MinDifficulty, qItemInfo.MaxDifficulty);
        // 属性表示
        setSpriteName(attrSprite, ObneRixAttr.GetAttributeAIconSpriteName((uint)qItemInfo.Attribute));
        // 拡張パラメータを持たないクエスト用
        availableExParam = false;
        string exParamValue;
        // Each bonus key that is present sets that badge's value and marks availableExParam.
        if(qItemInfo.GetExParamValue(EX_PARAM_KEY_DROP, out exParamValue))
        {
            // Only the part before the first '&' is shown on the drop badge.
            string[] arg = exParamValue.Split('&');
            setBadgeValue(BadgeKind.drop_e, arg[0]);
            availableExParam = true;
        }
        if(qItemInfo.GetExParamValue(EX_PARAM_KEY_STAMINA, out exParamValue))
        {
            setBadgeValue(BadgeKind.stamina_e, exParamValue);
            availableExParam = true;
        }
        if(qItemInfo.GetExParamValue(EX_PARAM_KEY_COIN, out exParamValue))
        {
            setBadgeValue(BadgeKind.coin_e, exParamValue);
            availableExParam = true;
        }
        if(qItemInfo.GetExParamValue(EX_PARAM_KEY_EXP, out exParamValue))
        {
            setBadgeValue(BadgeKind.exp_e, exParamValue);
            availableExParam = true;
        }
        // The new-quest badge is not in the blink list, so it stays steady.
        BadgeNew = UserQuestData.IsNewQuest(qItemInfo.QuestId);
        endDateTime = qItemInfo.EndDateTime;
        // The TEXT value becomes the rotating message. displayText skips it when it is null or
        // empty.
        qItemInfo.GetExParamValue(EX_PARAM_KEY_TEXT, out dispText.message);
        // バナー表示
        setBanner(qItemInfo.BannerName, qItemInfo.InfoName);
        setEnableCoop(qItemInfo.IsCoop);
        // Without bonus parameters the badges are hidden by alpha and the coop label is fully
        // shown. UpdateItem then skips the blink for this row.
        if(!availableExParam)
        {
            // 拡張項目が不足したクエスト項目に対する暫定描画
            setBadgeAlpha(0.0f);
            setCoopAlpha(1.0f);
        }
    }

    private bool updateTime(ref float nowTime, float dispTime)
    {
        // Carries the remainder over. For example, at 3.02 against 3.0 it returns true and leaves
        // 0.02.
        nowTime += Time.deltaTime;
        if(nowTime >= dispTime)
        {
            nowTime -= dispTime;
            return true;
        }
        return false;
    }

    private void setBanner(string bannerName, string emptyMess)
    {
        if(null == bannerTexture || null == bannerInterface)
        {
            return;
        }

        // If no banner has the given name, the default banner is used and questNameLabel shows
        // emptyMess (the quest name) instead. A named banner clears that label.
        Material newMtr = bannerInterface.GetBanner(bannerName);
        if(null == newMtr)
        {
            newMtr = bannerInterface.GetDefaultBanner();
            // 名前ラベル初期表示
            setLabel(questNameLabel, emptyMess);
        }
        else
        {
            setLabel(questNameLabel, string.Empty);
        }

        // The material is assigned only when it changes, since UpdateItem calls this on every
        // frame.
        if(newMtr == useMaterial)
        {
            return;
        }
        useMaterial = newMtr;
        bannerTexture.material = newMtr;
    }

    protected void setBadgeVisible(bool showExp, bool showCoin,
                                 bool showDrop, bool showStamina, bool showNew)
    {
        BadgeExp = showExp;
        BadgeCoin = showCoin;
        BadgeDrop = showDrop;
        BadgeStamina = showStamina;
        BadgeNew = showNew;
    }

    private void setBadgeValue(BadgeKind kind, string value)
    {
        int index = (int)kind;
        float tempValue;
        // The value is read in hundredths. "150" becomes 1.5 and shows "1.5", while "200" becomes
        // 2 and shows "2". Text that does not parse leaves the badge untouched, and hidden after
        // the reset.
        if(float.TryParse(value, out tempValue))
        {
            tempValue /= 100.0f;
            float remain = tempValue % 1.0f;
            badgePrefab[index].Text = (0.0f < remain) ? tempValue.ToString("#0.#") : tempValue.ToString("##");
            badgePrefab[index].IsEnabled = true;
        }
    }

    private void setDifficulty(int minDiff, int maxDiff)
    {
        string text = null;
        string diffKeyFormat = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.QuestMenuLib, "questDifficultyLocalizeKeyFormat");
        string minDiffText = LocalizedData.GetText(LocalizedData.Category.SpecialQuest, string.Format(diffKeyFormat, minDiff));
        string maxDiffText = LocalizedData.GetText(LocalizedData.Category.SpecialQuest, string.Format(diffKeyFormat, maxDiff));
        // Each level is turned into localized text through the key format. Min 2 and max 4 show a
        // range, and min 3 with max 3 (or min above max) shows the single min text. Min 0 or less
        // with min below max logs an error and leaves text null.
        if(0 < minDiff && minDiff < maxDiff)
        {
            // 範囲付きクエスト
            text = string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.QuestMenuLib, "questDifficultyFromMinToMax"),
                                minDiffText, maxDiffText);
        }
        else if(minDiff >= maxDiff)
        {
            // 単体クエスト
            text = string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.QuestMenuLib, "questDifficultySingle"),
                                 minDiffText);
        }
        else
        {
            // 不正な難易度
            Debug.LogError("invalid difficulty:min = {0}, max = {1}", minDiff, maxDiff);
        }

        // Both a null text and a missing localized entry clear the level label.
        if(string.IsNullOrEmpty(text))
        {
            Debug.LogError("minDifficulty key not found");
            setLabel(levelLabel, string.Empty);
            return;
        }
        setLabel(levelLabel, text);
    }
    #endregion OTHER LOGIC

    /// <summary>
    /// Indexes into badgePrefab. max_e gives the array length.
    /// </summary>
    private enum BadgeKind
    {
        exp_e = 0,
        coin_e,
        drop_e,
        stamina_e,
        new_e,
        max_e,
    }

    /// <summary>
    /// One badge: its object and the first label found under it. If SetObject never finds a node,
    /// Text, IsEnabled and GetWidgetArray do nothing or return nothing.
    /// </summary>
    private struct BadgePrefab
    {
        public GameObject go;
        public UILabel label;

        public void SetObject(Transform node)
        {
            if(null == node)
            {
                return;
            }
            label = node.GetComponentInChildren<UILabel>();
            go = node.gameObject;
        }

        public UIWidget[] GetWidgetArray()
        {
            if(null == go)
            {
                // An unbound badge adds no widgets to the blink list.
                return new UIWidget[0];
            }
            return go.GetComponentsInChildren<UIWidget>();
        }

        public string Text
        {
            set
            {
                if(null != label)
                {
                    label.text = value;
                }
            }
        }
        public float Value
        {
            set { Text = value.ToString(); }
        }
        public bool IsEnabled
        {
            set
            {
                if(null != go)
                {
                    VersionUtility.SetActive(go, value);
                }
            }
        }
    }

    /// <summary>
    /// State of the rotating text: index is -1 to restart, time counts toward the next switch, and
    /// message holds the TEXT parameter.
    /// </summary>
    private struct DisplayText
    {
        public int index;
        public float time;
        public string message;
    }
}
