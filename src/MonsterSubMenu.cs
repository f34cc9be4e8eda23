/*
 * Base for monster-list sub menus. It owns the monster list view and the select-screen labels and
 * builds the list with a default sort. It routes the select-screen buttons and the list tap and
 * long press into virtual hooks that subclasses override. All of these routes are ignored while a
 * scene dialog is open. It tracks at most one sort dialog, and cleanup destroys that dialog and
 * the list view.
 */
using UnityEngine;

public class MonsterSubMenu : ModeQuestMenu
{
	// モンスターリスト
	protected MonsterListView mlView;
	// ソート補助ダイアログ
	protected GameObject sortDialogGO = null;

	/// <summary>
	/// Labels found by path in initMonsterSelectUI; null until it runs.
	/// </summary>
	protected UILabel selLeftButton;
	protected UILabel sortButtonLabel;
	protected UILabel monsterNumLabel;
	protected UILabel sortOrderButtonLabel;

	/// <summary>
	/// Text keys indexed by the value initSortButton derives from mlView.sort, e.g. hp_e gives
	/// index 2, "sortByHP".
	/// </summary>
	protected static readonly string[] SORT_BTN_NAME =
	{
		"sortByGetDate",
		"sortByAttribute",
		"sortByHP",
		"sortBySkill",
		"sortByAttack",
		"sortByDefense",
		"sortByCost",
		"sortByRare",
		"sortByArousal",
		"sortByLv",
	};


	/// <summary>
	/// モンスター選択画面で左ボタンクリック
	/// </summary>
	/// <returns>trueならUI表示状態を変化させる</returns>
	protected virtual bool clickLeftButtonInMonsterSelect() { return false; }

	/// <summary>
	/// モンスター選択画面で右ボタンクリック
	/// </summary>
	/// <returns>trueならUI表示状態を変化させる</returns>
	protected virtual bool clickRightButtonInMonsterSelect()
	{
		// Opens the sort dialog and returns true.
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		createSortDialog();

		return true;
	}

	protected virtual bool clickRightButton2InMonsterSelect()
	{
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		// Flips ascending and descending, then sorts again in the new order.
		chengeSortMode(mlView.ModeS);
		mlView.execSort();
		return false;
	}

	/// <summary>
	/// モンスター選択中にリストをクリック
	/// </summary>
	/// <param name="instance"></param>
	/// <param name="item"></param>
	/// <returns>trueならUI表示状態を変化させる</returns>
	protected virtual bool clickInMonsterListView(UIMessage instance, ListViewItem item){ return false; }
	/// <summary>
	/// モンスター選択中にリストをロングクリック
	/// </summary>
	/// <param name="instance"></param>
	/// <param name="item"></param>
	/// <returns>trueならUI表示状態を変化させる</returns>
	protected virtual bool longPressInMonsterListView(UIMessage instance, ListViewItem item){ return false; }
	
	/// <summary>
	/// ソートダイアログを終了。
	/// </summary>
	/// <param name="sort">選択ソートタイプ。キャンセルの場合はkCanceledの値が入る</param>
	protected virtual void didFinishSortDialog( MonsterListView.SortType sort ) {}

	/// <summary>
	/// モンスター選択リスト生成
	/// </summary>
	/// <param name="itemPrefabType">アイテム</param>
	/// <param name="eventEnabled">イベント表示</param>
	/// <param name="questEnabled">クエスト必要アイテム表示</param>
	/// <param name="isSortDeckMonster">パーティ編成中を先頭ソートか</param>
	/// <returns></returns>
	protected virtual MonsterListView createMonsterListView(MonsterListItem.ItemPrefabType itemPrefabType, bool eventEnabled, bool questEnabled, bool isSortDeckMonster = true, bool enableLongPress=true)
	{
		mlView = createListView<MonsterListView>(10f);
		// A Material prefab switches the list to the material combine mode with material sorting.
		mlView.Mode = MonsterListView.ListMode.Full_e; 
		mlView.name = "MonsterView";
		mlView.ItemPrefabType = itemPrefabType;
		mlView.isSortDeckMonster=isSortDeckMonster;
		mlView.EventIconEnabled = eventEnabled;
		mlView.QuestIconEnabled = questEnabled;
		if(mlView.ItemPrefabType == MonsterListItem.ItemPrefabType.Material) {
			mlView.Mode=MonsterListView.ListMode.MaterialCombineList_e;
			mlView.isSortMaterial=true;
		}

		// デフォでスキル
		if (mlView.sort == 0) {
			// A sort value of 0 is replaced by skill sorting before the first UpdateList.
			mlView.sort = MonsterListView.SortType.skill_e;
		}
		mlView.UpdateList();

		if(enableLongPress) {
			// The long-press handler is registered only when enableLongPress is true.
			mlView.SetEventHandler(onClickInMonsterIcon, onLongPressInMonsterIcon, true);
		} else {
			mlView.SetEventHandler(onClickInMonsterIcon, null, true);
		}

		return mlView;
	}

	protected virtual void initSortButton( )
	{
		// The label is updated only if it was found. number_e shares index 3 with skill_e, and an
		// unknown value logs an error, pauses the editor and falls back to index 0. The sort-order
		// button is set up from mlView.ModeS in every case.
		if ( sortButtonLabel )
		{
			int btnStringIndex = 0;
			switch( mlView.sort ) {
				case MonsterListView.SortType.getDate_e:
					btnStringIndex = 0;
					break;
				case MonsterListView.SortType.attribute_e:
					btnStringIndex = 1;
					break;
				case MonsterListView.SortType.hp_e:
					btnStringIndex = 2;
					break;
				case MonsterListView.SortType.skill_e:
					btnStringIndex = 3;
					break;
				case MonsterListView.SortType.attack_e:
					btnStringIndex = 4;
					break;
				case MonsterListView.SortType.defense_e:
					btnStringIndex = 5;
					break;
				case MonsterListView.SortType.cost_e:
					btnStringIndex = 6;
					break;
				case MonsterListView.SortType.rare_e:
					btnStringIndex = 7;
					break;
				case MonsterListView.SortType.arousal_e:
					btnStringIndex = 8;
					break;
				case MonsterListView.SortType.lv_e:
					btnStringIndex = 9;
					break;
				case MonsterListView.SortType.number_e:
					btnStringIndex = 3;
					break;
				default:
					Debug.LogError("不明なソート順(" + mlView.sort + ")を検知しました。");
					Debug.Break();
					break;
			}
			sortButtonLabel.text = TxtLib.getStringWithEnumWithKey( TxtLib.Lib.MonsterMenuLib, SORT_BTN_NAME[btnStringIndex] );
		}
		initSortOrder(mlView.ModeS);
	}
	
	
	public void initSortOrder(MonsterListView.SortMode m)
	{
		setButtonSortOrder(m);
	}


	/// <summary>
	/// ソートダイアログ生成
	/// </summary>
	/// <returns>ソートオブジェクト</returns>
	protected virtual GameObject createSortDialog()
	{
		// GameObject生成
		GameObject dialog = SceneBase._guiMng.InstantiateUI("DialogSort", SceneBase._uiSysRoot.transform);

		// DialogSort取得
		DialogSortBase dso = dialog.AddComponent<DialogSort>();
		// 終了ハンドラ
		dso.SetFinishDelegate(sortDialogDelegate);
		// 開始時のソートは、現状のソートタイプ。
		dso.ActiveSortType = mlView.sort;
		// ダイアログのオープン
		dso.Open();

		if ( null != sortDialogGO )
		{
			Destroy( sortDialogGO );
		}

		sortDialogGO = dialog;
		
		return dialog;
	}

	protected void checkAndDestroySortDialog()
	{
		if ( null != sortDialogGO )
		{
			Destroy( sortDialogGO );
			// Cleared so later checks and cleanup do not destroy it twice.
			sortDialogGO = null;
		}
	}
	
	/// <summary>
	/// モンスター選択画面UI作成
	/// </summary>
	protected GameObject initMonsterSelectUI () {
		GameObject selectHome = loadUI("monster_select");

		// Every ImageButton under the root sends its clicks to selectButtonDelegate, which tells
		// them apart by object name.
		createButtonMessage<ImageButton>(selectHome);
		// ハンドラセット
		setEventHandler(selectHome, UIMessage.Event.OnClick, selectButtonDelegate);

		Transform t = selectHome.transform;
		sortButtonLabel = findComponent<UILabel>(t, "button_sort/Label");
		selLeftButton = findComponent<UILabel>(t, "button_left/Label");
		sortOrderButtonLabel = findComponent<UILabel>(t, "button_sort_order/Label");
		// The root-level "Label" shows the monster count.
		monsterNumLabel = findComponent<UILabel>(t, "Label");

		// マルチアスペクト対応
		SceneBase._screen.setMultiAspectTop (selectHome);

		return selectHome;
	}
	/// <summary>
	/// モンスター所持数
	/// </summary>
	protected void setMonsterNum(int num, int max)
	{
		// Shown as count over maximum, e.g. 35 and 100 give "35/100".
		monsterNumLabel.text = string.Format ("{0}/{1}", num, max);
	}
	/// <summary>
	/// モンスター選択状態の切り替え
	/// </summary>
	/// <param name="sw"></param>
	protected void setSelectVisible (GameObject selHome, bool sw) {
		// Null-safe variant: a missing root or list view is simply skipped.
		if (null != selHome) {
			VersionUtility.SetActive(selHome, sw);
			enabledEvent(selHome, sw);
		}
		if (null != mlView) {
			mlView.IsVisible = sw;
		}
	}
	/// <summary>
	/// モンスター選択状態の切り替え
	/// </summary>
	protected void setSelectUIButtonVisible (GameObject selHome, bool leftSw, bool rightSw) {
		// Only the left and sort buttons are toggled; the sort-order button is left alone.
		Transform buttonTrans = selHome.transform.Find ("button_left");
		if (null != buttonTrans) {
			VersionUtility.SetActive(buttonTrans.gameObject, leftSw);
		}
		buttonTrans = selHome.transform.Find ("button_sort");
		if (null != buttonTrans) {
			VersionUtility.SetActive(buttonTrans.gameObject, rightSw);
		}
	}


	/// <summary>
	/// タップしたミニマン
	/// </summary>
	/// <param name="item"></param>
	/// <param name="dialogKey"></param>
	/// <param name="onFinish"></param>
	/// <param name="key"></param>
	/// <returns></returns>
	protected DialogBase createMonsterDialog
	(
		MonsterListItem item,
		string dialogKey,
		DialogBoxBase.OnFinish onFinish,
		string key = null
	)
	{
		// モンスター情報取得
		MonsterListItemInfo mlItemInfo = item.ItemInfo;

		// An item without info opens no dialog and returns null.
		if(mlItemInfo==null) {
			return null;
		}

		UserMonsterData.Info minfo = mlItemInfo.Info;
		
		// ダイアログ表示
		DialogBase db = sceneDialogBox(dialogKey, onFinish, key);

		// 追加Object UI追加
		var amonster = db.CreateAdditionalControl<AdditionalMonster> ();
		// The layer is set before the monster data is filled in.
		sceneSetLayer(amonster.gameObject, 11);
		amonster.Monster = minfo;
		amonster.ItemInfo = mlItemInfo;

		return db;
	}

	/// <summary> 現在のソート順を見て、ボタンのテキストとモードを設定する。
	/// </summary>
	protected void setButtonSortOrder(MonsterListView.SortMode m)
	{
		// Writes the mode to the list and the matching text key to the label, then Localize
		// refreshes the text; any other mode only re-localizes.
		UILocalize localize = sortOrderButtonLabel.GetComponent<UILocalize>();
		
		switch( m )
		{
		case MonsterListView.SortMode.ascending_e:
			mlView.ModeS = MonsterListView.SortMode.ascending_e;
			localize.key = "SortOrderAsc";
			break;
			
		case MonsterListView.SortMode.descending_e:
			mlView.ModeS = MonsterListView.SortMode.descending_e;
			localize.key = "SortOrderDesc";
			break;
		}
		
		localize.Localize();
	}
	
	/// <summary> アッセンディングとデスセンディングの変更ボタンと、
	/// 		実際のソート順の設定を行う。
	/// </summary>
	protected void chengeSortMode(MonsterListView.SortMode m)
	{
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		// A ModeS of 0 switches to descending; any other value switches to ascending.
		if( mlView.ModeS == 0 )
		{
			setButtonSortOrder( MonsterListView.SortMode.descending_e );
		}else{
			setButtonSortOrder( MonsterListView.SortMode.ascending_e );
		}
	}
	
	protected bool selectButtonDelegate(UIMessage instance, object obj)
	{
		GameObject buttonObject = instance.gameObject;
		bool result = false;
		
		// ダイアログが出ていたらすべての操作完了
		if (sceneDialogCount() == 0)
		{
			if (buttonObject.name.Equals("button_left"))			// 左ボタン
			{
				result = clickLeftButtonInMonsterSelect();
			}
			else if (buttonObject.name.Equals("button_sort"))	// 右ボタン1
			{
				result = clickRightButtonInMonsterSelect();
			}
			else if (buttonObject.name.Equals("button_sort_order"))	// 右ボタン2
			{
				result = clickRightButton2InMonsterSelect();
			}
		}
		return result;
	}

	/// <summary>
	/// ソートダイアログデリゲート
	/// </summary>
	protected virtual void sortDialogDelegate( MonsterListView.SortType sort )
	{
		// Cleared first because the dialog is closing itself; none_e means cancel, so the sort is
		// applied and its label updated only for a real choice, while didFinishSortDialog always
		// runs.
		sortDialogGO = null;

		// 選択が行われたら。
		if( sort != MonsterListView.SortType.none_e )
		{
			mlView.sort = sort;
			mlView.execSort();

			// ソートボタン
			initSortButton();
		}
		didFinishSortDialog( sort );
	}

	protected virtual bool onClickInMonsterIcon(UIMessage instance, ListViewItem item)
	{
		// ダイアログ出現中はダイアログ操作のみ可能
		if (sceneDialogCount() > 0)  {
			return false;
		}
		
		return clickInMonsterListView(instance, item);
	}

	protected virtual bool onLongPressInMonsterIcon(UIMessage instance, ListViewItem item)
	{
		// ダイアログ出現中はダイアログ操作のみ可能
		if (sceneDialogCount() > 0)  {
			return false;
		}

		return longPressInMonsterListView( instance, item );
	}
	
	/// <summary>
	/// モンスター詳細コールバック
	/// </summary>
	protected virtual void onInitMonsterDispCompleteDelegate()
	{
		// Re-enables the left title button once the detail view has finished setting up.
		ModeQuestMenu.titleBar.SetButtonEnable (MenuTitleBar.Button.left_e, true);
	}

	/// <summary>
	/// Destroys the sort dialog and the list view and clears both fields.
	/// </summary>
	protected void cleanup()
	{
		// ソートダイアログをクリア
		if ( null != sortDialogGO ) {
			Destroy( sortDialogGO );
			sortDialogGO=null;
		}

		if(mlView!=null) {
			Destroy(mlView);
			mlView=null;
		}
	}
}
