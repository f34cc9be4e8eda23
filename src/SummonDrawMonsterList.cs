/*
 * Shows the monsters returned by a gacha draw as a sortable list and lets the player open a detail
 * view for any of them. EntryScene builds the list from the draw list carried in InParam, then
 * StartScene sets the title bar and ticker from the gacha info and enters the selection phase. The
 * phase field switches between the list and a MonsterDisplay sub-scene: a click or long press
 * opens the detail view, and the left title button returns to the list or exits the menu. Only the
 * selection phase drives per-frame list updates.
 */
using System.Text.RegularExpressions;

using UnityEngine;
using ObneRix.DataStream.ServerData.Gacha;

public class SummonDrawMonsterList : MonsterSubMenu {
    /// <summary>
    /// 渡された値.
    /// </summary>
    public class InParam
    {
        /// <summary>
        /// ModeQuestMenuから情報.
        /// </summary>
        public ModeQuestMenu.Param          mTopInfo;
        /// <summary>
        /// 召喚開始時に渡される情報.
        /// </summary>
        public DrawMonsterParam             mDrawMonsterParam;
        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="topInfo">ModeQuestMenuから情報.</param>
        /// <param name="drawMonsterParam">召喚開始時に渡される情報.</param>
        public         InParam(ModeQuestMenu.Param topInfo, DrawMonsterParam drawMonsterParam)
        {
            mTopInfo = topInfo;
            mDrawMonsterParam = drawMonsterParam;
        }
    }
    /// <summary>
    /// 召喚開始パラメタ.
    /// </summary>
    public class DrawMonsterParam
    {
        /// <summary>
        /// 召喚リスト.
        /// </summary>
        public DrawInfo[]                   drawList;
        /// <summary>
        /// ガチャ情報.
        /// </summary>
        public GachaList.Info   gachaInfo;
    }





    /// <summary>
    /// 表示フェーズ.
    /// </summary>
    public enum Phase
    {
        SelectMonster_e,    /// Select monster view
        DispMonster_e,      /// Monster detail view
    }
    /// <summary>
    /// Starts at the enum default, SelectMonster_e, and is set again by toSelectMonster and
    /// toMonsterDetail; UpdateScene reads it every frame.
    /// </summary>
    private Phase phase;
    /// <summary>
    /// Non-null only while the detail sub-scene is open; toSelectMonster exits it and clears this
    /// field.
    /// </summary>
    private MonsterDisplay dispMonster;

    /// <summary>
    /// Root of the selection UI created in AwakeScene; setSelectVisible shows or hides it together
    /// with the list and turns its events on or off.
    /// </summary>
    private GameObject selectHome;

    protected override void AwakeScene() {
        selectHome = initMonsterSelectUI();
        setSelectUIButtonVisible(selectHome, false, true);

    }

    protected override void EntryScene() {
        // createUI must come first, because initSortButton reads mlView.sort, which
        // createMonsterListView sets.
        createUI();
        initSortButton();
    }

    protected override void StartScene() {
        initTitleBar("title_gacha_draw", titleButtonDelegate, true, false);
        
        // ガチャ情報
        InParam inParam = getIO<InParam>();
        // Stays null if either InParam or its DrawMonsterParam is missing, and then the title and
        // ticker are left untouched.
        GachaList.Info gachaInfo = null;
        if (null != inParam) {
            DrawMonsterParam drawMonsterParam = inParam.mDrawMonsterParam;
            if (null != drawMonsterParam) {
                gachaInfo = drawMonsterParam.gachaInfo;
            }
        }

    	if (null!=gachaInfo)
    	{
    		string gachaItemTitle = SummonListItem.getGachaButtonTitle(gachaInfo);
    		// Removes bracketed alphanumeric tags, e.g. "Draw[ab12] A" becomes "Draw A"; only the
    		// title bar gets the stripped text, while the ticker below gets the raw title.
    		Regex regex = new Regex(@"\[[a-zA-Z0-9]*\]");
    		ModeQuestMenu.titleBar.TitleText = regex.Replace(gachaItemTitle, string.Empty);
			string[] messageParams = { gachaItemTitle };
            ModeQuestMenu.ticker.setMessage("summonDrawMonster", messageParams);
        }

        // Called last so the selection UI is visible and phase is set before the first
        // UpdateScene.
        toSelectMonster();

    }

    protected override void UpdateScene() {

        // In the detail phase nothing is updated here; the MonsterDisplay sub-scene owns the
        // screen.
        switch (phase) {
        case Phase.SelectMonster_e:
            mlView.listItemUpdate();
            break;
        case Phase.DispMonster_e:   break;
        }

    }

    protected override void DestroyScene() {
        cleanup();
    }

    protected override bool clickInMonsterListView(UIMessage instance, ListViewItem item) {
        // Click and long press do the same thing: the item's user monster info is passed to
        // toMonsterDetail.
        MonsterListItem monsterItem = item as MonsterListItem;                  // 選択リストアイテムを取得
        MonsterListItemInfo itemInfo = monsterItem.ItemInfo;                    // 選択リストアイテム情報を取得
        UserMonsterData.Info minfo = itemInfo.Info;                             // ユーザーモンスター情報取得
        toMonsterDetail(minfo);
        return true;
    }


    protected override bool longPressInMonsterListView(UIMessage instance, ListViewItem item) {
        MonsterListItem monsterItem = item as MonsterListItem;                  // 選択リストアイテムを取得
        MonsterListItemInfo itemInfo = monsterItem.ItemInfo;                    // 選択リストアイテム情報を取得
        UserMonsterData.Info minfo = itemInfo.Info;                             // ユーザーモンスター情報取得

        toMonsterDetail(minfo);
        return true;
    }

    protected override GameObject createSortDialog() {
        // The new dialog is created before any previous one is destroyed, and sortDialogGO is then
        // replaced, so only the newest dialog is kept.
        GameObject dialogGO = SceneBase._guiMng.InstantiateUI("DialogSortSummonDraw", SceneBase._uiSysRoot.transform);
        DialogSortBase dialog = dialogGO.AddComponent<DialogSortSummonDraw>();

        dialog.SetFinishDelegate(sortDialogDelegate);
        // The dialog opens on the list's current sort type.
        dialog.ActiveSortType = mlView.sort;
        dialog.Open();

        if (null != sortDialogGO) {
            Destroy(sortDialogGO);
        }
        sortDialogGO = dialogGO;
        return dialogGO;
    }
    protected override void initSortButton() {
        if (sortButtonLabel) {
            // Maps the sort type to an index into _sortBtnName, e.g. attack_e gives 4 and so
            // "sortByAttack"; an unknown type logs an error, pauses the editor and leaves the
            // index at 0.
            int labelByScheme = 0;
            switch (mlView.sort) {
            case MonsterListView.SortType.rare_e: {
                    labelByScheme = 0;
                }
                break;
            case MonsterListView.SortType.attribute_e: {
                    labelByScheme = 1;
                }
                break;
            case MonsterListView.SortType.@hp_e: {
                    labelByScheme = 2;
                }
                break;
            case MonsterListView.SortType.skill_e: {
                    labelByScheme = 3;
                }
                break;
            case MonsterListView.SortType.attack_e: {
                    labelByScheme = 4;
                }
                break;
            case MonsterListView.SortType.defense_e: {
                    labelByScheme = 5;
                }
                break;
            case MonsterListView.SortType.cost_e: {
                    labelByScheme = 6;
                }
                break;
            case MonsterListView.SortType.arousal_e: {
                    labelByScheme = 7;
                }
                break;
            default:
                Debug.LogError("不明なソート順(" + mlView.sort + ")を検知しました。");
                Debug.Break();
                break;
            }
            sortButtonLabel.text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.MonsterMenuLib, _sortBtnName[labelByScheme]);
        }
        // Runs even when there is no sort label.
        initSortOrder(mlView.ModeS);
    }
    /// <summary>
    /// The order must match the indices chosen in initSortButton.
    /// </summary>
    private static readonly string[] _sortBtnName = {
                                                        "sortByRare", "sortByAttribute", "sortByHP", "sortBySkill", "sortByAttack", "sortByDefense", "sortByCost", "sortByArousal"
                                                    };


    protected override void didFinishSortDialog(MonsterListView.SortType sort) {
        // Re-enables all UI whatever sort was picked.
        allUIEnabled(true);
    }


    protected override MonsterListView createMonsterListView(MonsterListItem.ItemPrefabType itemPrefabType, bool eventEnabled, bool questEnabled, bool isSortDeckMonster = true, bool enableLongPress = true) {
        mlView = this.createListView<MonsterListView>(10.0f);

        mlView.Mode = MonsterListView.ListMode.SummonMonsterList_e;

        mlView.name = "MonsterView";

        mlView.ItemPrefabType = itemPrefabType;
        mlView.isSortDeckMonster = isSortDeckMonster;
        mlView.EventIconEnabled = eventEnabled;
        mlView.QuestIconEnabled = questEnabled;

        // The sort is reset to rarity every time the list is created.
        mlView.sort = MonsterListView.SortType.rare_e; // ソート指定
        InParam inParam = getIO<InParam>();
        if (null != inParam) {
            DrawMonsterParam drawMonsterParam = inParam.mDrawMonsterParam;
            if (null != drawMonsterParam) {
                // The drawn monsters become the list contents; without a draw param, DrawList is
                // not assigned here.
                mlView.DrawList = drawMonsterParam.drawList;
            }
        }
        // Runs after DrawList is set, so the rebuilt list reflects the draw.
        mlView.UpdateList();
        // With enableLongPress false, no long-press handler is registered.
        if (true == enableLongPress) {
            mlView.SetEventHandler(onClickInMonsterIcon, onLongPressInMonsterIcon, false);
        } else {
            mlView.SetEventHandler(onClickInMonsterIcon, null, false);
        }

        mlView.listItemUpdate();

        return mlView;
    }

    private bool titleButtonDelegate(MenuTitleBar.Button buttonSide) {
        bool playSE = false;
        
        //  選択中のソートダイアログがあれば消去
        checkAndDestroySortDialog();
        
        // Only the left button is handled; any other button returns false.
        switch (buttonSide) {
        // From the detail view this returns to the list; from the list it leaves the menu with a
        // NON result.
        case MenuTitleBar.Button.left_e: {
                if (Phase.DispMonster_e == phase) {
                    toSelectMonster();
                } else {
                   menuExit(new SceneBase.EndResult(SceneBase.EndResult.RESULT.NON));
                }
                playSE = true;
            }
            break;
        }

        return playSE;
    }

    private void createUI() {
        // 表示するモンスター一覧
        MonsterFrame.EventEnabled = true;
        MonsterFrame.QuestEnabled = true;
        createMonsterListView(MonsterListItem.ItemPrefabType.TypeB, true, true);
        MonsterFrame.EventEnabled = false;
        MonsterFrame.QuestEnabled = false;
        // 所持モンスター数
        setMonsterNum(mlView.MonsterNum, mlView.MonsterNum);
    }

    private void setSelectVisible(bool sw) {
        VersionUtility.SetActive(selectHome, sw);
        enabledEvent(selectHome, sw);
        // Needs mlView, so this is only called after createUI has run.
        mlView.IsVisible = sw; // モンスター選択リスト
    }

    private void toSelectMonster() {
        // On the first call from StartScene no detail view is open, so this only shows the list.
        if (dispMonster != null) {
            dispMonster.Exit();
            dispMonster = null;
        }

        ModeQuestMenu.titleBar.SetButtonVisible(true, false);
        ModeQuestMenu.mainMenu.ButtonEnabled = true;
        ModeQuestMenu.userStatus.AvatarEnabled = true;
        
        setSelectVisible(true);

        phase = Phase.SelectMonster_e;
    }

    private void toMonsterDetail(UserMonsterData.Info minfo) {
        // In the detail view the left button stays usable as the back button and the right one is
        // hidden.
        ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, true);
        ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);

        // The list is hidden before the detail sub-scene is entered.
        setSelectVisible(false);

        dispMonster = entrySubScene<MonsterDisplay>(new MonsterDisplay.Param(minfo, true, 0, null, 0, true, 0, false));
        phase = Phase.DispMonster_e;
    }

    private void allUIEnabled(bool flg) {
        enabledEvent(selectHome, flg);

        // Each part is null-checked, and the method returns early if there is no title bar.
        if (null != mlView) {
            mlView.EventEnabled = flg;
        }
        if (null != ModeQuestMenu.mainMenu) {
            ModeQuestMenu.mainMenu.ButtonEnabled = flg;
        }
        if (null != ModeQuestMenu.userStatus) {
            ModeQuestMenu.userStatus.AvatarEnabled = flg;
        }
        if (null == ModeQuestMenu.titleBar) {
            return;
        }
        // The left button's enabled state is changed only while it is visible.
        if (ModeQuestMenu.titleBar.IsButtonVisible(MenuTitleBar.Button.left_e)) {
            ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, flg);
        }
    }
}
