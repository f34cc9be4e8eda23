/*
 * Shows one row of the helper list: the helper's name, level, total power, avatar and leader
 * monster. Rows are filled through ItemInfo, which links the row to a HelperListItemInfo and
 * passes its HelperInfo to the setter that fills the widgets. AwakeItem finds the widgets and
 * swaps the "avatar" and "monster" child objects for frames made by GUIManager. It also routes
 * clicks and long presses to the three EventHandler properties.
 */
using UnityEngine;
using System.Collections.Generic;

public class HelperListItem : ListViewItem {

    private UISprite baseSpr = null;
    private AvatarFrame avatarFrame = null;
    private MonsterFrame monsterFrame = null;
    private UILabel playerName = null;
    private UILabel rank = null;
    private UILabel totalPowerLabel = null;

    private HelperData.Info hInfo = null;
    private EventHandler buttonSelDelegate = null;
    private EventHandler avatarSelDelegate = null;
    private EventHandler monsterSelDelegate = null;

    /// <summary>
    /// Must be set before HelperInfo for its condition check to affect the monster frame.
    /// </summary>
    private string userConditionId = null;

    public HelperListItem()
        : base()
    {
    }

    /**
	 * 選択ボタンを無効化．
	 * 
	 * タッチしても反応しなくなる．
	 */
    public void DisableSelctButton()
    {
        // Hides both sprites of the select button and moves the rank label to z = -1.
        findComponent<UISprite>("select_button/Background").enabled = false;
        findComponent<UISprite>("select_button/string").enabled = false;
        rank.transform.localPosition = new Vector3(rank.transform.localPosition.x,rank.transform.localPosition.y, -1.0f);
    }

	protected override void AwakeItem()
    {
        GUIManager guiMng = Singleton<GUIManager>.GetInstance();
        Transform item = gameObject.transform;
        Transform childT;

        // A UIPanel already on the item is removed before the drag object and collision are built.
        UIPanel panel = gameObject.GetComponent<UIPanel>();
        if (panel != null) {
            Destroy(panel);
        }
        createDragObject<ImageButton>();

        //アイコン＋顔アイコン＋背景
        baseSpr = findComponent<UISprite>("Background");
        playerName = findComponent<UILabel>("name");
        rank = findComponent<UILabel>("rank");
        totalPowerLabel = findComponent<UILabel>("totalpower/totalpower");
        UILabel totalPowerString = findComponent<UILabel>("totalpower/string_total");
        if(null != totalPowerString)
        {
            totalPowerString.text = Localization.instance.Get("TotalPower");
        }

        childT = item.Find("avatar");
        // The frame is built from the "avatar" child, and that child is destroyed afterwards. The
        // same pattern is used for "monster" below.
        avatarFrame = guiMng.CreateAvatarFrame(item, childT);
        avatarFrame.gameObject.AddComponent<UIDragPanelContents>();
        avatarFrame.ActiveButton = false;
        if (childT != null) { Destroy(childT.gameObject); }

        childT = item.Find("monster");
        monsterFrame = guiMng.CreateMonsterFrame<MonsterFrame>(item, childT);
        monsterFrame.FrameViewMode = MonsterFrame.ViewMode.helper_e;
        monsterFrame.gameObject.AddComponent<UIDragPanelContents>();
        if (childT != null) { Destroy(childT.gameObject); }

        // A collision box is created only when none exists, sized from the background sprite's
        // local scale, truncated to int.
        if (box == null) {
            Vector3 scale = baseSpr.transform.localScale;
            createCollision((int)scale.x, (int)scale.y, baseSpr.pivot);
        }

        createButtonMessage<ImageButton>(gameObject, new UIMessage.EventHandler(itemClickDelegate), new UIMessage.EventHandler(itemLongPressDelegate));
    }

    protected override void StartItem()
    {
    }

	protected override void DestroyItem()
    {
    }

    /**
     * ヘルパー情報をセット
     */
    public HelperData.Info HelperInfo
    {
        get { return hInfo; }
        set
        {
            hInfo = value;
            // A null value clears the reference only; the labels and frames keep what they last
            // showed.
            if (hInfo == null) { return; }

            playerName.text = hInfo.nickname;
            rank.text = hInfo.level.ToString();

            TeamTotalPower.SetLabelTotalPower(totalPowerLabel, hInfo.totalPower);

            uint avatarId = hInfo.avatarId;
            avatarFrame.AvatarId = avatarId;
            // The favorite mark is set only for helpers of type 1.
            avatarFrame.MyFavorite = (hInfo.type == 1);
            avatarFrame.TopLabelString = string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.QuestMenuLib, "freePoint"), hInfo.freePoint);

            monsterFrame.Info = hInfo.leader;
            // A leader that may not go in the main slot gets a red, tweened frame effect.
            if (hInfo.leader != null && !hInfo.leader.mstData.SpecialParam_IsAvailableMainSlot()) {
                monsterFrame.SetFrameEffect(true, Color.red);
                setTweenEnabled(monsterFrame.FrameEffect, true);
            }
            if (!string.IsNullOrEmpty(userConditionId)) {
                List<string> failedMessages = null;
                // The red effect is applied only when the condition fails with both flag values,
                // true and false.
                if (!MissionUserConditionData.checkCondition(userConditionId, hInfo.leader, ref failedMessages, true)
                    && !MissionUserConditionData.checkCondition(userConditionId, hInfo.leader, ref failedMessages, false)) {
                    monsterFrame.SetFrameEffect(true, Color.red);
                    setTweenEnabled(monsterFrame.FrameEffect, true);
                }
            }
        }
    }

    public override UIWidget VisibleWidget
    {
        get { return baseSpr; }
    }

    /**
	 * 選択ハンドラー．
	 *
	 * アバターアイコン選択イベント
	 */
    public EventHandler SelectAvatar
    {
        get { return avatarSelDelegate; }
        set { avatarSelDelegate = value; }
    }

    /**
	 * 選択ハンドラー．
	 *
	 * モンスター選択イベント
	 */
    public EventHandler SelectMonster
    {
        get { return monsterSelDelegate; }
        set { monsterSelDelegate = value; }
    }

    /**
	 * 選択ハンドラー．
	 *
	 * 選択ボタン選択イベント
	 */
    public EventHandler SelectButton
    {
        get { return buttonSelDelegate; }
        set { buttonSelDelegate = value; }
    }

    public HelperListItemInfo ItemInfo
    {
        get
        {
            return itemInfo as HelperListItemInfo;
        }
        set
        {
            // The old info's back reference is cleared first, so one info never points at two
            // rows.
            if (itemInfo != null)
            {
                itemInfo.ListItem = null;
            }

            itemInfo = value;

            if (itemInfo != null)
            {
                itemInfo.ListItem = this;
                // An assigned row is marked not recyclable, so the list view skips it when looking
                // for a free row.
                CanBeRecycled = false;
                HelperListItemInfo cii = itemInfo as HelperListItemInfo;
                HelperInfo = (cii != null) ? cii.HelperInfo : null;
                transform.localPosition = itemInfo.LocalPosition;
            }
            else
            {
                HelperInfo = null;
            }
        }
    }

    public string UserConditionId
    {
        get { return userConditionId; }
        set { userConditionId = value; }
    }

    private bool itemClickDelegate(UIMessage instance, System.Object obj)
    {
        bool ret = false;

        // 影響を受けるのは選択ボタンだけ
        if ("select_button" != instance.name) { return ret; }

        if (buttonSelDelegate != null)
        {
            ret = buttonSelDelegate(instance, this);
        }

        return ret;
    }

    private bool itemLongPressDelegate(UIMessage instance, System.Object obj)
    {
        EventHandler evHandler = null;
        bool ret = false;

        // A long press on the avatar or monster frame plays the OK sound even when no handler is
        // set.
        if ("AvatarFrame" == instance.name) {
            evHandler = avatarSelDelegate;
            SoundManager.PlaySE(SoundManager.SEID.ok_e);
        } else if ("MonsterFrame" == instance.name) {
            evHandler = monsterSelDelegate;
            SoundManager.PlaySE(SoundManager.SEID.ok_e);
        }

        if (evHandler != null) {
            ret = evHandler(instance, this);
        }

        return ret;
    }

    // 光るエフェクトのTween
    private void setTweenEnabled(UISprite targetSprite, bool sw)
    {
        // Sprites without a TweenAlpha are left alone.
        if (null == targetSprite) {
            return;
        }
        TweenAlpha tween = targetSprite.GetComponent<TweenAlpha>();
        if (tween != null) {
            tween.enabled = sw;
        }
    }
}
