/*
 * Renders one friend row in a scrolling list and routes taps on its parts to handlers set by the
 * owning screen. AwakeItem looks up the row's child widgets, builds avatar and monster frames
 * under the named anchors, adds a collider when none exists, and registers itemClickDelegate as
 * the button message handler. Assigning ItemInfo links the row and its data record both ways and
 * passes the record's friend data to FriendInfo. FriendInfo fills the labels and frames, or hides
 * the row when the data is null. Taps are dispatched by the touched object's name to one of five
 * handlers.
 */
using UnityEngine;

public class FriendListItem : ListViewItem
{
    public const int                    cellWidth = 528;        //  サイズ調整用
    public const int                    cellHeight = 103;

    #region member valiables

    private UISprite baseSpr;
    private AvatarFrame avatarFrame;
    private MonsterFrame monsterFrame;
    private UISprite newIcon;
    private UILabel playerName;
    private UILabel rank;
    private UILabel totalPowerLabel;

    /// <summary>
    /// Friend record currently shown; null means the row has been hidden by the FriendInfo setter.
    /// </summary>
    private FriendData.Info fInfo;

    /// <summary>
    /// Each handler below is called with the tap message and this row, and its bool return becomes
    /// the click result; a null handler makes that tap do nothing and return false.
    /// </summary>
    private ListViewItem.EventHandler avatarSelDelegate;            //  クリックした時の処理
    private ListViewItem.EventHandler monsterSelDelegate;           //  クリックした時の処理
    private ListViewItem.EventHandler mailSelDelegate;              //  メール処理
    private ListViewItem.EventHandler detailSelDelegate;            //  詳細処理

    #endregion

    #region functions

    // 起動
    protected override void AwakeItem()
    {
        GUIManager gui = Singleton<GUIManager>.GetInstance();
        Transform itemTrs = gameObject.transform;

        //  パネルスクリプトは使わないので、削除
        var pnl = gameObject.GetComponent<UIPanel>();
        if (pnl != null) {
            Destroy(pnl);
        }

        // box is inherited state, read here so that a collider is created below only when the
        // prefab has none.
        box = gameObject.GetComponent<BoxCollider>();

        //  ドラッグ用オブジェクト作成
        createDragObject<ImageButton>();

        //  コンポーネント設定
        baseSpr = findComponent<UISprite>("background");
        playerName = findComponent<UILabel>("name");
        rank = findComponent<UILabel>("rank");
        newIcon = findComponent<UISprite>("icon_NEW");

        avatarFrame = gui.CreateAvatarFrame(itemTrs, itemTrs.Find("avatar"));
        // UIDragPanelContents on each frame lets a drag that starts on the frame still scroll the
        // list.
        avatarFrame.gameObject.AddComponent<UIDragPanelContents>();

        monsterFrame = gui.CreateMonsterFrame<MonsterFrame>(itemTrs, itemTrs.Find("monster"));
        monsterFrame.gameObject.AddComponent<UIDragPanelContents>();

        // The caption child is optional and only gets localized text when present; the value label
        // is kept for FriendInfo to fill.
        UILabel text = findComponent<UILabel>("totalpower/string_total");
        if (null != text) {
            text.text = Localization.instance.Get("TotalPower");
        }
        totalPowerLabel = findComponent<UILabel>("totalpower/totalpower");

        //  あたり判定オブジェクトが付いていなかったら作る
        if (box == null && baseSpr != null) {
            // Collider size comes from the background sprite's local scale truncated to ints, e.g.
            // a scale of 528.6 x 103.4 gives 528 x 103, placed by the sprite's pivot.
            Vector3 scale = baseSpr.transform.localScale;
            createCollision((int)scale.x, (int)scale.y, baseSpr.pivot);
        }

        // All taps on the row's buttons arrive in itemClickDelegate, which picks a handler by
        // object name.
        createButtonMessage<ImageButton>(gameObject, itemClickDelegate);
    }

    //  終了
    protected override void DestroyItem()
    {
    }

    #endregion

    #region get/set

    public FriendData.Info FriendInfo
    {
        get
        {
            return fInfo;
        }

        set
        {
            // The value is stored before the null check, so the getter returns null for a hidden
            // row.
            fInfo = value;

            if( fInfo != null ) {
                // A non-null record reactivates the row, because an earlier null assignment may
                // have deactivated it.
                VersionUtility.SetActive( gameObject, true );
                playerName.text = fInfo.nickname;
                rank.text = fInfo.level.ToString();
                if( newIcon ) {
                    // Only bit 0 of flag decides the NEW icon: flag 3 shows it, flag 2 hides it.
                    if ((fInfo.flag & 0x01) == 0x01) {
                        VersionUtility.SetActive(newIcon.gameObject, true);
                    }else {
                        VersionUtility.SetActive(newIcon.gameObject, false);
                    }
                }
                TeamTotalPower.SetLabelTotalPower(totalPowerLabel, fInfo.totalPower);

                // avatarId is cast to uint; the monster frame then gets the whole record and the
                // leader's arousal measured against its master maximum.
                avatarFrame.AvatarId = (uint)fInfo.avatarId;
                monsterFrame.FriendInfo = fInfo;
                monsterFrame.SetArousal((int)fInfo.leader.arousal, fInfo.leader.mstData.arousalMax);
            } else {
                VersionUtility.SetActive( gameObject, false );
            }
        }
    }

    public override UIWidget VisibleWidget
    {
        // The background sprite stands in for the row's visible area; it is null if the prefab has
        // no 'background' child.
        get { return baseSpr; }
    }

    //  情報格納クラス
    public FriendListItemInfo ItemInfo
    {
        get
        {
            return itemInfo as FriendListItemInfo;
        }

        set
        {
            // The previous record is unlinked first, so it no longer points at this row after the
            // swap.
            if (itemInfo != null)
                itemInfo.ListItem = null;

            itemInfo = value;
            if (itemInfo != null) {
                itemInfo.ListItem = this;
                // A row bound to a record is flagged as not recyclable.
                CanBeRecycled = false;
                // A record that is not a FriendListItemInfo yields null here, which hides the row.
                this.FriendInfo = (itemInfo as FriendListItemInfo)?.FriendInfo;
                // The row moves to the position stored in the record, so the record holds the
                // layout.
                transform.localPosition = itemInfo.LocalPosition;

            } else {
                // Clearing ItemInfo also hides the row through the FriendInfo setter.
                this.FriendInfo = null;
            }
        }
    }

    //  アバターをクリックした時の処理を設定
    public ListViewItem.EventHandler SelectAvatar
    {
        get
        {
            return avatarSelDelegate;
        }

        set
        {
            avatarSelDelegate = value;
        }
    }

    //  モンスターをクリックした時の処理を設定
    public ListViewItem.EventHandler SelectMonster
    {
        get
        {
            return monsterSelDelegate;
        }

        set
        {
            monsterSelDelegate = value;
        }
    }

    //  メール処理を設定
    public ListViewItem.EventHandler SelectMail
    {
        get
        {
            return mailSelDelegate;
        }

        set
        {
            mailSelDelegate = value;
        }
    }

    //  詳細処理を設定
    public ListViewItem.EventHandler SelectDetail
    {
        get
        {
            return detailSelDelegate;
        }

        set
        {
            detailSelDelegate = value;
        }
    }
    #endregion

    #region event functions
    //  クリック時の処理
    private bool itemClickDelegate(UIMessage instance, object obj)
    {
        // The case is chosen by the tapped object's name: tapping an object named 'mail' calls
        // mailSelDelegate, and any name outside the five cases returns false.
        GameObject obj_msg = instance.gameObject;

        bool isPlaySE = false;

        switch (obj_msg.name) {
        //  リーダーアバタースプライトをタッチした
        case "AvatarFrame":
            if (avatarSelDelegate != null)
                isPlaySE = avatarSelDelegate(instance, this);
            break;

        //  リーダーモンスタースプライトをタッチした
        case "MonsterFrame":
            if (monsterSelDelegate != null)
                isPlaySE = monsterSelDelegate(instance, this);
            break;

        //  選択した時
        case "select_button":
            // select_button uses the base class click handler rather than a field of this class.
            if (onClickHandler != null)
                isPlaySE = onClickHandler(instance, this);
            break;

        //  メールボタンをタッチした
        case "mail":
            if (mailSelDelegate != null)
                isPlaySE = mailSelDelegate(instance, this);
            break;

        //  詳細ボタンをタッチした
        case "detail":
            if (detailSelDelegate != null)
                isPlaySE = detailSelDelegate(instance, this);
            break;
        }

        return isPlaySE;
    }
    #endregion
}
