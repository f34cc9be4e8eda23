/*
 * Shows the player's monsters as a scrolling grid of icons, with the contents picked by a list
 * mode and the order set by a chosen sort key. UpdateList loads one item info per monster for the
 * current mode and then calls execSort. execSort picks one of three layouts: the material grid, a
 * full sort, or deck monsters first. Each layout sorts or reorders the infos, gives each one a
 * grid position, places the top and bottom margins, and creates item objects only for infos inside
 * the panel's clip window. While scrolling, itemInfoUpdateDelegate binds infos to recyclable item
 * objects, up to listItemMax of them. Every position calculation divides by _maxPerLine, which
 * stays 0 until listHandleAwake sets it from the prefab's layout data or from fallback values.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonsterListView : ListViewBase
{

	/// <summary>
	/// Chooses what UpdateList loads. Checked_e loads nothing; it filters the current list down to
	/// its checked items. Null_e, like any value the switch does not list, yields an empty list.
	/// </summary>
	public enum ListMode
	{
		Null_e,
		Full_e,
		Material_e,
		TeamList_e,
		SellList_e,
		Checked_e,
		Library_e,
		MaterialCombineList_e,
		MainMonsterList_e,
		EquipMonsterList_e,
		SummonMonsterList_e,
	}

	/// <summary>
	/// Direction applied to the primary sort key through compareValue. The tie-breaks in
	/// compareRareLevelExp default to descending, and library comparers push disabled entries last
	/// in both directions.
	/// </summary>
	public enum SortMode
	{
		ascending_e, //!< 昇順
		descending_e, //!< 降順
	}

	/// <summary>
	/// マテリアル表示時の1列あたりの最大マテリアル数
	/// </summary>
	const int MATERIAL_LINE_MAX = 6;

	/// <summary>
	/// getSortMethod maps these to comparers. Only arousal_e and lv_e reach its second switch.
	/// getDate_e, max_e and none_e match no case and fall to the mode-based default. unknown_e
	/// shares max_e's value, so none_e and material_e follow it.
	/// </summary>
	public enum SortType
	{
		number_e,	//!< 図鑑No順
		getDate_e,	//!< 入手日時順
		attribute_e,//!< 属性順
		hp_e,		//!< HP順
		skill_e,	//!< アクティブスキル順
		attack_e,	//!< 攻撃力順
		defense_e,	//!< 防御力順
		cost_e,		//!< 合成コスト順
		rare_e,		//!< レア度順
		arousal_e,	//!< 覚醒段階順(分解画面用)
		lv_e,		//!< Lv順
		max_e,		//!< Max
		unknown_e	= max_e,
		none_e,	    //!< ソート無し
		material_e, //!< 図鑑No順(マテリアル表示)
	}

	public static UnityEngine.Vector3 defaultListViewPos = new Vector3(0f, -50f, 10f);
	ListMode mode = ListMode.Full_e;
	SortMode modeS = SortMode.descending_e;
	MonsterListItem.ItemPrefabType itemPrefabType = MonsterListItem.ItemPrefabType.Default;
	UIAtlas atlas;
	/// <summary>
	/// Refreshed from UserData.GetDeck(-1) on every UpdateList.
	/// </summary>
	ulong[] deckIds;


	ListViewItem.EventHandler onClickHandler;
	ListViewItem.EventHandler onLongPressHandler;
	/// <summary>
	/// When true, a click on an item whose info is disabled is dropped before the click handler
	/// runs; the long-press flag below does the same for long presses.
	/// </summary>
	bool handlerParamClick_checkEnabled = false;
	bool handlerParamLongPress_checkEnabled = false;

	// ベースモンスターと選択モンスターが「覚醒」できる場合
	UserMonsterData.Info baseBuf = null;

	public ListMode Mode
	{
		get { return mode; }
		set { mode = value; }
	}

	public SortMode ModeS
	{
		get { return modeS; }
		set { modeS = value; }
	}

	public MonsterListItem.ItemPrefabType ItemPrefabType
	{
		get { return itemPrefabType; }
		set { itemPrefabType = value; }
	}

	public UIAtlas Atlas
	{
		get { return atlas; }
		set { atlas = value; }
	}

	// 選択されている数
	public int NumChecked
	{
		get
		{
			// Counted fresh on every read by scanning all item infos; no running total is kept.
			int n = 0;
			foreach (MonsterListItemInfo item in listItemInfos)
			{
				if (item.IsChecked)
				{
					n++;
				}
			}
			return n;
		}
	}


	// モンスターのソートタイプ
	public SortType sort
	{
		get { return sortType; }
		set { sortType = value; }
	}

	// 表示モンスター数
	public int MonsterNum
	{
		get
		{
			// Counts every loaded info, including ones flagged disableInfo, unlike ShowItemCount.
			return listItemInfos.Count;
		}
	}

	// UI表示状態
	public bool isActive
	{
		get
		{
			return VersionUtility.IsActive(listView);
		}
		set
		{
			VersionUtility.SetActive(listView, value);
		}
	}

	/// <summary>
	/// Cap on live item objects, checked by CheckListItemNum. listHandleAwake replaces it with
	/// recyclingLineNum × maxPerLine when the prefab has layout data, and the material layout sets
	/// it to 7 × 6 = 42.
	/// </summary>
	int listItemMax = 25; // 同時にただしく表示出される個数
	/// <summary>
	/// Row count that getViewRangeHeight multiplies by the row spacing to size the scroll range.
	/// </summary>
	int listLineMax = 15; // 最大10行(予備に5行)


	private bool _isSortDeckMonster = true; // デッキに編成されたモンスターをソート対象にするか
	/// <summary>
	/// デッキに編成されたモンスターをソート対象に含めるかどうか （ソートしない場合は最終行に追加する）
	/// </summary>
	public bool isSortDeckMonster
	{
		get { return _isSortDeckMonster; }
		set { _isSortDeckMonster = value; }
	}

	/// <summary>
	/// マテリアルがスロットに入った時、一覧をソートするかどうか
	/// </summary>
	public bool isSortMaterial
	{
		get { return _isSortMaterial; }
		set
		{
			_isSortMaterial = value;
			// Material sorting repositions items on every sort, so the panel is told its widgets
			// are not static while this is on.
			listViewPanel.widgetsAreStatic = !_isSortMaterial;
		}
	}
	bool _isSortMaterial = false;


	/// <summary>
	/// Local position of the first cell; item i goes to column i % _maxPerLine and row i /
	/// _maxPerLine, each stepped by _nextItemOffset.
	/// </summary>
	Vector2 _listStartPos = new Vector2();
	Vector2 _nextItemOffset = new Vector2();

	int _maxPerLine = 0; //!< 1行に表示するアイテム数
	/// <summary>
	/// Number of loaded infos whose disableInfo is false; reset here, in UpdateList and in
	/// removeItemInfoAll.
	/// </summary>
	int _showItemCount = 0;
	public int ShowItemCount { get { return _showItemCount; } }

	// リストをクリアする
	public override void removeItemInfoAll()
	{
		base.removeItemInfoAll();
		_showItemCount = 0;
	}

	// ドローリスト
	ObneRix.DataStream.ServerData.Gacha.DrawInfo[] drawList = null;
	public ObneRix.DataStream.ServerData.Gacha.DrawInfo[] DrawList
	{
		set { drawList = value; }
		get { return drawList; }
	}

	// 中身を空に
	public void Clear()
	{
		// UpdateList follows this with removeItemInfoAll, which also resets ShowItemCount.
		removeItemAll();
	}

	public void SetPendingClearAll()
	{
		foreach (MonsterListItemInfo item in listItemInfos)
		{
			item.setPending(false, true, false, true);
		}
	}

	public void FixAllPending()
	{
		foreach (MonsterListItemInfo item in listItemInfos)
		{
			item.fixPending();
		}
	}

	// 選択状態をクリアする
	public void ClearCheck()
	{
		foreach (MonsterListItemInfo item in listItemInfos)
		{
			item.IsChecked = false;
		}
	}

	public void SetDisplayStatausMode(bool flg)
	{
		_dispMainStatus = flg;
		foreach (MonsterListItemInfo item in listItemInfos)
		{
			// Every item's DispStatus is set to flg, which is also the value applied later, when
			// rows are recycled.
			item.DispStatus = flg;
		}
	}

	private bool _dispMainStatus = true; // メインステータスを表示するか
	public void ClearDeck()
	{
		foreach (MonsterListItemInfo item in listItemInfos)
		{
			item.InDeck = false;
		}
	}

	public void SelectEnable(bool sw)
	{
		foreach (MonsterListItemInfo item in listItemInfos)
		{
			item.IsEnabled = sw;
		}
	}

	public void SelectEnableWithIgnore(bool sw, ulong[] ignore)
	{
		foreach (MonsterListItemInfo item in listItemInfos)
		{
			// Items whose id appears in ignore keep their current enabled state; each item does a
			// linear scan of ignore.
			if (System.Array.IndexOf<ulong>(ignore, item.Info.id) == -1)
			{
				item.IsEnabled = sw;
			}
		}
	}

	public void ClearEnable()
	{
		foreach (MonsterListItemInfo item in listItemInfos)
		{
			item.IsEnabled = true;
		}
	}

	public void ViewSellPrice(bool flag)
	{
		foreach (MonsterListItemInfo item in listItemInfos)
		{
			item.IsEnabled = true;
		}
	}
	public MonsterListItemInfo GetMonsterListItem(ulong id)
	{
		// An id of 0 returns null without searching; entries whose Info is null never match.
		if (0 == id) { return null; }
		return listItemInfos.Find(obj =>
		{
			MonsterListItemInfo mlItem = obj as MonsterListItemInfo;
			if (null != mlItem)
			{
				UserMonsterData.Info minfo = mlItem.Info;
				if (null != minfo)
				{
					return minfo.id == id;
				}
			}
			return false;
		}) as MonsterListItemInfo;
	}

	/// <summary>
	/// 素材モンスターに覚醒情報を設定
	/// </summary>
	/// <param name="binfo">ベースモンスター</param>
	public void SetCanArousal(UserMonsterData.Info binfo)
	{
		// キャッシュ
		baseBuf = binfo;

		// デッキにいないモンスター
		MonsterListItemInfo[] mInfos = GetNotAssignMonsterEx();
		// GetNotAssignMonsterEx returns null rather than an empty array when every listed monster
		// is in a deck. It also clears InDeck on each item it returns.
		if (mInfos == null)
		{
			return;
		}

		// Only non-deck items are flagged now. The cached base lets itemInfoUpdateDelegate repeat
		// the check each time a row is rebound, including for deck items.
		foreach (MonsterListItemInfo info in mInfos)
		{
			bool rt = UserMonsterData.checkCanArousal(binfo, info.Info);
			info.SetCanArousal(rt);
		}
	}

	/// <summary>
	/// 覚醒情報を全てクリア
	/// </summary>
	public void ClearAllCanArousal()
	{
		// キャッシュ
		baseBuf = null;

		// リスト内の全モンスター
		UserMonsterData.Info[] mInfos = GetMonsters();
		if (mInfos == null)
		{
			return;
		}

		foreach (UserMonsterData.Info info in mInfos)
		{
			// Each id is found again by a linear search, so this pass grows with the square of the
			// list length.
			MonsterListItemInfo item = GetMonsterListItem(info.id);
			item.SetCanArousal(false);
		}
	}
	public void SetEventHandler(ListViewItem.EventHandler clickHandler, ListViewItem.EventHandler longPressHandler,
								bool checkEnabledClick = true, bool checkEnabledLongPress = true)
	{
		// Items call these through handleSelectItemClick and handleSelectItemLongPress, which read
		// the fields on each event, so items created earlier also pick up new handlers.
		onClickHandler = clickHandler;
		onLongPressHandler = longPressHandler;
		handlerParamClick_checkEnabled = checkEnabledClick;
		handlerParamLongPress_checkEnabled = checkEnabledLongPress;
	}

	public void UpdateList()
	{
		UserMonsterData.Info[] uminfos = null;
		int num = 0;
		this._showItemCount = 0;
		// Checked_e keeps the existing items so the filter below can run on them; every other mode
		// starts from an empty view.
		if (mode != ListMode.Checked_e)
		{
			Clear();
		}
		deckIds = UserData.GetDeck(-1);
		switch (mode)
		{
			case ListMode.Full_e:
				// In this mode the count comes from NumMonsters, not from the array's length.
				num = UserMonsterData.NumMonsters;
				uminfos = UserMonsterData.GetMonsters();
				break;
			case ListMode.Material_e:
				uminfos = this.GetNotAssignMonster();
				num = uminfos.Length;
				break;
			case ListMode.TeamList_e:
				uminfos = this.GetNotAssignMonster();
				num = uminfos.Length;
				break;
			case ListMode.SellList_e:
				uminfos = this.GetNotAssignMonster();
				num = uminfos.Length;
				break;
			case ListMode.Checked_e:
				// Removing the unchecked items leaves only checked ones, whose checks are then
				// cleared. num stays 0, so no info is created and execSort only lays out what is
				// left.
				MonsterListItemInfo[] uncheckedItems = GetUncheckedMonster();
				foreach (MonsterListItemInfo item in uncheckedItems)
				{
					this.removeItemInfo(item);
				}
				foreach (MonsterListItemInfo item in listItemInfos)
				{
					item.IsChecked = false;
				}
				break;
			case ListMode.Library_e:
				uminfos = UserMonsterData.GetMonsterLibrary();
				num = uminfos.Length;
				break;
			case ListMode.MaterialCombineList_e:
				uminfos = this.GetMaterialMonster();
				num = uminfos.Length;
				break;
			case ListMode.MainMonsterList_e:
				uminfos = UserMonsterData.GetMonstersWithSlot(true, false);
				num = uminfos.Length;
				break;
			case ListMode.EquipMonsterList_e:
				uminfos = UserMonsterData.GetMonstersWithSlot(false, true);
				num = uminfos.Length;
				break;
			case ListMode.SummonMonsterList_e:
				uminfos = this.GetSummonMonster();
				num = uminfos.Length;
				break;
			// Null_e leaves uminfos null and num at 0, so the loop below creates nothing.
			default:
				break;
		}

		// Checked_e keeps the items that were just filtered.
		if (mode != ListMode.Checked_e)
		{
			this.removeItemInfoAll();
		}
		for (int i = 0; i < num; i++)
		{
			UserMonsterData.Info info = uminfos[i];
			if (info == null)
			{
				Debug.LogError("Invalid UserMonsterData Info");
				continue;
			}

			// Disabled entries are still created but not counted; 10 infos with 3 disabled give 10
			// items and a ShowItemCount of 7.
			if (!info.disableInfo)
			{
				this._showItemCount++;
			}

			this.createItemInfo(uminfos[i]);
		}
		// Sorting also computes positions and creates the visible item objects, so it has to run
		// after every info exists.
		this.execSort();
	}

	public UserMonsterData.Info[] GetMonsters()
	{
		// Array order follows the current sorted order of listItemInfos.
		var items = new UserMonsterData.Info[listItemInfos.Count];
		MonsterListItemInfo item;
		for (int i = 0, count = items.Length; i < count; i++)
		{
			item = listItemInfos[i] as MonsterListItemInfo;
			items[i] = item.Info;
		}
		return items;
	}

	public MonsterListItemInfo[] GetCheckedMonster()
	{
		List<MonsterListItemInfo> items = new List<MonsterListItemInfo>();
		listItemInfos.ForEach(obj =>
		{
			MonsterListItemInfo item = obj as MonsterListItemInfo;
			if (item != null)
			{
				if (item.IsChecked)
				{
					items.Add(item);
				}
			}
		});
		return items.ToArray();
	}

	public MonsterListItemInfo[] GetUncheckedMonster()
	{
		List<MonsterListItemInfo> items = new List<MonsterListItemInfo>();
		listItemInfos.ForEach(obj =>
		{
			MonsterListItemInfo item = obj as MonsterListItemInfo;
			if (item != null)
			{
				if (!item.IsChecked)
				{
					items.Add(item);
				}
			}
		});
		return items.ToArray();
	}

	// チーム未編成のモンスターを取得
	public UserMonsterData.Info[] GetNotAssignMonster()
	{
		// Gets every owned monster whose id is not in the current deck; the list is pre-sized to
		// the monster cap.
		UserMonsterData.Info[] mil = UserMonsterData.GetMonsterWithoutIds(UserData.GetDeck(-1));
		List<UserMonsterData.Info> umonsters = new List<UserMonsterData.Info>((int)UserData.MaxMonster);

		for (int i = 0; i < mil.Length; i++)
		{
			umonsters.Add(mil[i]);
		}

		return umonsters.ToArray();
	}

	// チーム未編成のモンスターを取得
	public MonsterListItemInfo[] GetNotAssignMonsterEx()
	{
		int i, j;
		ulong[] decks = UserData.GetDeck(-1);
		int deckLength = decks.Length;
		int count = listItemInfos.Count;
		MonsterListItemInfo itemInfo;
		bool flag;
		List<MonsterListItemInfo> umonsters = new List<MonsterListItemInfo>();

		// Scans the deck ids for each item. Items not found in any deck have InDeck cleared, and
		// SetAssignMonsterMark, which only ever sets the flag, depends on this.
		for (i = 0; i < count; i++)
		{
			itemInfo = listItemInfos[i] as MonsterListItemInfo;
			flag = false;
			for (j = 0; j < deckLength; j++)
			{
				if (null != itemInfo && itemInfo.Info.id == decks[j])
				{
					flag = true;
					break;
				}
			}
			if (!flag)
			{
				itemInfo.InDeck = false;
				umonsters.Add(itemInfo);
			}
		}
		if (umonsters.Count == 0)
		{
			return null;
		}
		return umonsters.ToArray();
	}

	// 選択モンスターを取得
	public MonsterListItemInfo[] GetAssignMonster()
	{
		int i, j;
		ulong[] decks = UserData.GetDeck(-1);
		int deckLength = decks.Length;
		int count = listItemInfos.Count;
		MonsterListItemInfo itemInfo;
		List<MonsterListItemInfo> umonsters = new List<MonsterListItemInfo>();

		for (i = 0; i < count; i++)
		{
			itemInfo = listItemInfos[i] as MonsterListItemInfo;
			// Results keep list order, not deck slot order; execSortWithoutDeckMonster reorders
			// them by slot.
			for (j = 0; j < deckLength; j++)
			{
				if (null != itemInfo && itemInfo.Info.id == decks[j])
				{
					umonsters.Add(itemInfo);
					break;
				}
			}
		}
		if (umonsters.Count == 0)
		{
			return null;
		}
		return umonsters.ToArray();
	}

	public MonsterListItemInfo GetItemWithId(ulong id)
	{
		return listItemInfos.Find(obj =>
		{
			MonsterListItemInfo monsterListItemInfo = obj as MonsterListItemInfo;
			return monsterListItemInfo != null ? monsterListItemInfo.Info.id == id : false;
		}) as MonsterListItemInfo;
	}

	public UserMonsterData.Info[] GetMaterialMonster()
	{
		EvolutionMaterialViewData.Info[] material = EvolutionMaterialViewData.GetEvolutionMaterialViewList(EvolutionMaterialViewData.Type.Normal_e);
		if (material == null)
		{
			return new UserMonsterData.Info[0];
		}

		var items = new List<UserMonsterData.Info>();
		foreach (var item in material)
		{
			// Only monsterId and mstData are filled, so id keeps its default. When both ids are 0,
			// sortByCreateDate breaks date ties by monsterId.
			items.Add(
				new UserMonsterData.Info()
				{
					monsterId = (uint)item.monsterId,
					mstData = MonsterData.GetMonster((uint)item.monsterId)
				}
			);
		}
		return items.ToArray();
	}

	public UserMonsterData.Info[] GetSummonMonster()
	{
		if (drawList == null)
		{
			return new UserMonsterData.Info[0];
		}

		var items = new List<UserMonsterData.Info>();
		foreach (var item in drawList)
		{
			// Draws with no master data are skipped, so the result can be shorter than drawList.
			var mstData = MonsterData.GetMonster(item.monsterId);
			if (mstData == null)
			{
				continue;
			}

			// Builds a preview at the master level cap and maximum stats with skill level 1, not
			// from an owned monster.
			items.Add(
				new UserMonsterData.Info()
				{
					monsterId = item.monsterId,
					mstData = mstData,
					level = mstData.limitLv,
					skillIdLeader = mstData.skillIdLeader,
					skillIdUse = mstData.skillIdUse,
					skillLvUse = 1,
					attack = (uint)mstData.atkMax,
					defense = (uint)mstData.defMax,
					hp = (uint)mstData.hpMax,
				});
		}
		return items.ToArray();
	}

	// ソート
	public override void execSort()
	{
		// The material layout takes priority over the deck setting. With isSortDeckMonster false,
		// only Full_e is sorted, because execSortWithoutDeckMonster returns early for other modes.
		if (_isSortMaterial)
		{
			// ソートしない場合は控えに表示する
			execSortMaterialMonster();
			return;
		}

		if (_isSortDeckMonster)
		{
			_execSort();
		}
		else
		{
			execSortWithoutDeckMonster();
		}
	}

	private System.Comparison<ListItemInfo> getSortMethod()
	{
		switch (sortType)
		{
			case SortType.number_e:
				return sortByNumber;
			case SortType.attribute_e:
				return sortByAttribute;
			case SortType.hp_e:
				return sortByHP;
			case SortType.skill_e:
				return sortBySkill;
			case SortType.attack_e:
				return sortByAttack;
			case SortType.defense_e:
				return sortByDefense;
			case SortType.cost_e:
				return sortByCost;
			case SortType.rare_e:
				return sortByRare;
			case SortType.material_e:
				return sortByNumber;
		}

		// Only arousal_e and lv_e, which lie above the first switch's cases, match here.
		if (SortType.arousal_e <= sortType)
		{
			switch (sortType)
			{
				case SortType.arousal_e:
					return sortByArousal;
				case SortType.lv_e:
					return sortByLv;
			}
		}

		// The default order is acquisition id, except in the library, which sorts by creation
		// date; getDate_e ends up here too.
		return (this.Mode != ListMode.Library_e) ? sortByHaveID : sortByCreateDate;
	}
	private void _execSort()
	{
		listItemInfos.Sort(getSortMethod());
		Vector3 p = Vector3.zero;
		// Both the margin object and its visible widget must exist, using Unity's object truth
		// test, before the top margin is moved to the width of one column and its own height.
		if (marginTop && marginTop.VisibleWidget)
		{
			float mTopHeight = marginTop.VisibleWidget.cachedTransform.localScale.y;
			p.x = _nextItemOffset.x;
			p.y = mTopHeight;
			marginTop.transform.localPosition = p;
		}
		for (int i = 0, count = listItemInfos.Count; i < count; i++)
		{
			// Example with the fallback layout (start -256,0; offset 120,-120; 5 per line): i = 7
			// is column 2, row 1, so x = 2×120 − 256 = −16 and y = −120.
			p.x = (i % _maxPerLine) * _nextItemOffset.x + _listStartPos.x;
			p.y = (i / _maxPerLine) * _nextItemOffset.y + _listStartPos.y;
			listItemInfos[i].LocalPosition = p;
		}

		// Placed half a row past the last item's y. With an empty list the loop never runs, so the
		// margin sits half a row from the top margin's y.
		if (marginBottom && marginBottom.VisibleWidget)
		{
			p.x = _nextItemOffset.x;
			p.y = p.y + _nextItemOffset.y * 0.5f;
			marginBottom.transform.localPosition = p;
		}

		// 表示用リストを作成(表示領域内のアイテム追加)
		float upper = Panel.clipRange.y + (Panel.clipRange.w * 0.5f);
		// upper and lower are the clip window's edges: center y plus or minus half its height. A
		// center of −300 and a height of 600 give 0 and −600.
		float lower = Panel.clipRange.y + (Panel.clipRange.w * -0.5f);
		MonsterListItemInfo item;
		bool found = false;
		List<MonsterListItemInfo> items = new List<MonsterListItemInfo>();
		// Items are in row order, so the in-range ones form one unbroken run; the loop stops at
		// the first out-of-range item after that run.
		foreach (ListItemInfo obj in getItemInfos())
		{
			item = obj as MonsterListItemInfo;
			if (item == null)
			{
				continue;
			}
			if (item.IsRange(upper, lower))
			{
				items.Add(item);
				found = true;
				continue;
			}
			if (found)
			{
				break;
			}
		}
		resetCreateListItems(items);
	}

	// デッキに編成されていないモンスターだけソートして、一番後ろに編成されているモンスターを表示
	private void execSortWithoutDeckMonster()
	{
		// Any other mode returns here without sorting or laying out anything.
		if (mode != ListMode.Full_e)
		{
			return;
		}

		ulong[] decks = UserData.GetDeck(-1);
		// --編成されていないモンスターをリスト表示 >
		MonsterListItemInfo[] mlitems = GetNotAssignMonsterEx();	// すべてソートさせる
		MonsterListItemInfo[] noSortItems = GetAssignMonster();	// 最後に表示
		// Must run after GetNotAssignMonsterEx has cleared InDeck on non-deck items, because this
		// call only sets the flag on deck items.
		SetAssignMonsterMark();
		// With no deck monsters, the list is marked but neither reordered nor laid out again.
		if (noSortItems == null)
		{
			Debug.LogWarning("デッキにモンスターが設定されていません");
			return;
		}

		// The list is rebuilt from the two partitions: sorted non-deck items first, and deck items
		// added afterwards.
		listItemInfos.Clear();
		int i, j, k;
		if (mlitems != null)
		{
			k = mlitems.Length;
			for (i = 0; i < k; i++)
			{
				listItemInfos.Add(mlitems[i]);
			}
			listItemInfos.Sort(getSortMethod());
		}
		k = noSortItems.Length;
		MonsterListItemInfo[] temp = new MonsterListItemInfo[k];
		int counter = 0;
		MonsterListItemInfo itemInfo = null;
		// Puts deck items into temp in deck slot order: the outer loop walks the slots and the
		// inner loop finds the item with that slot's id.
		for (i = 0; i < decks.Length; i++)
		{
			for (j = 0; j < k; j++)
			{
				if (decks[i] == noSortItems[j].Info.id)
				{
					temp[counter] = noSortItems[j];
					counter++;
					break;
				}
			}
		}
		// Inserting at index 0 from the last element back to the first places the deck items at
		// the head in slot order: temp A,B,C inserts C, then B, then A, which gives A,B,C followed
		// by the sorted non-deck items.
		for (i = k - 1; i >= 0; i--)
		{
			listItemInfos.Insert(0, temp[i]);
		}

		int count = listItemInfos.Count;
		Vector3 p = Vector3.zero;
		if (marginTop && marginTop.VisibleWidget)
		{
			float mTopHeight = marginTop.VisibleWidget.cachedTransform.localScale.y;
			p.x = _nextItemOffset.x;
			p.y = mTopHeight;
			marginTop.transform.localPosition = p;
		}
		for (i = 0; i < count; i++)
		{
			p.x = (i % _maxPerLine) * _nextItemOffset.x + _listStartPos.x;
			p.y = (i / _maxPerLine) * _nextItemOffset.y + _listStartPos.y;
			listItemInfos[i].LocalPosition = p;
		}

		if (marginBottom && marginBottom.VisibleWidget)
		{
			p.x = _nextItemOffset.x;
			p.y = p.y + _nextItemOffset.y * 0.5f;
			marginBottom.transform.localPosition = p;
		}

		// 表示用リストを作成(表示領域内のアイテム追加)
		float upper = Panel.clipRange.y + (Panel.clipRange.w * 0.5f);
		float lower = Panel.clipRange.y + (Panel.clipRange.w * -0.5f);
		bool found = false;
		List<MonsterListItemInfo> items = new List<MonsterListItemInfo>();
		for (i = 0; i < count; i++)
		{
			itemInfo = listItemInfos[i] as MonsterListItemInfo;
			if (itemInfo == null)
			{
				continue;
			}
			if (itemInfo.IsRange(upper, lower))
			{
				items.Add(itemInfo);
				found = true;
				continue;
			}
			if (found)
			{
				break;
			}
		}
		resetCreateListItems(items);
	}

	// マテリアル用ソート
	private void execSortMaterialMonster()
	{
		// 表示を7×6に変更
		bool toMaterialLayout = _maxPerLine != MATERIAL_LINE_MAX && _maxPerLine > 0;
		// Runs once. After the switch _maxPerLine is 6 and the guard is false, and a value of 0,
		// with no layout loaded yet, never switches.
		if (toMaterialLayout)
		{
			this._listStartPos.x = -252.0f;
			this._listStartPos.y = 8.0f;
			// The spacing is scaled so 6 columns fill the width that _maxPerLine columns used.
			// From 120 and −120 with 5 per line: x = 120×5/6 = 100, and y = −120×5/6 + 12 = −88.
			this._nextItemOffset.x = this._nextItemOffset.x * this._maxPerLine / MATERIAL_LINE_MAX;
			this._nextItemOffset.y = this._nextItemOffset.y * this._maxPerLine / MATERIAL_LINE_MAX + 12.0f;
			this._maxPerLine = MATERIAL_LINE_MAX;
			this.listLineMax = 7;
			// 7 rows × 6 columns, so at most 42 live item objects.
			this.listItemMax = this.listLineMax * this._maxPerLine;
		}
		// Recomputes the scroll range from the new row count and row spacing.
		this.setMonsterListViewRange();

		// 縦スクロール固定に変更
		Vector3 p = Vector3.zero;
		if (marginTop && marginTop.VisibleWidget)
		{
			p.x = _nextItemOffset.x;
			// Unlike the other layouts, the top margin is pinned at y = 0 rather than at its own
			// height.
			p.y = 0f;
			marginTop.transform.localPosition = p;
		}
		int i, count;
		for (i = 0, count = listItemInfos.Count; i < count; i++)
		{
			p.x = (i % _maxPerLine) * _nextItemOffset.x + _listStartPos.x;
			p.y = (i / _maxPerLine) * _nextItemOffset.y + _listStartPos.y;
			listItemInfos[i].LocalPosition = p;
		}

		if (marginBottom && marginBottom.VisibleWidget)
		{
			p.x = _nextItemOffset.x;
			p.y = p.y + _nextItemOffset.y * 0.5f;
			marginBottom.transform.localPosition = p;
		}

		// Each call resets the list's y position to 20.
		this.Position = new UnityEngine.Vector3(this.Position.x, 20.0f, this.Position.z);
		// The clip window is moved down by 150 and made 154 shorter once, on the call that
		// switches to the material layout, so later calls keep it.
		if (toMaterialLayout)
		{
			this.ClipRange = new Vector4(this.Panel.clipRange.x,
										 this.Panel.clipRange.y + 150.0f,
										 this.Panel.clipRange.z,
										 this.Panel.clipRange.w - 154.0f);
		}
		// Softens the clip edge by 16 vertically and 1 horizontally on every call.
		this.listViewPanel.clipSoftness = new Vector2(1, 16);

		// 表示用リストを作成(表示領域内のアイテム追加)
		float upper = Panel.clipRange.y + (Panel.clipRange.w * 0.5f);
		float lower = Panel.clipRange.y + (Panel.clipRange.w * -0.5f);
		MonsterListItemInfo item;
		bool found = false;
		List<MonsterListItemInfo> items = new List<MonsterListItemInfo>();
		foreach (ListItemInfo obj in getItemInfos())
		{
			item = obj as MonsterListItemInfo;
			if (item == null)
			{
				continue;
			}
			if (item.IsRange(upper, lower))
			{
				items.Add(item);
				found = true;
				continue;
			}
			if (found)
			{
				break;
			}
		}
		// Item objects are set up with material_e whatever sortType holds.
		resetCreateListItems(items, SortType.material_e);
	}

	/// <summary> 編成されているモンスターにマーキングする </summary>
	public void SetAssignMonsterMark()
	{
		// Flags every listed item whose id is in the all-deck dictionary; it never clears InDeck.
		Dictionary<ulong, int> dict = UserData.GetAllDeckIdDictionary();
		int i;
		MonsterListItemInfo itemInfo;

		for (i = 0; i < listItemInfos.Count; i++)
		{
			itemInfo = listItemInfos[i] as MonsterListItemInfo;
			if (itemInfo == null)
			{
				continue;
			}
			if (dict.ContainsKey(itemInfo.Info.id))
			{
				itemInfo.InDeck = true;
			}
		}
	}

	/// <summary>
	/// 検索オブジェクトの初期化
	/// </summary>
	protected override void listHandleAwake()
	{
		OrganizedListData org_data = null;
		if (null != MonsterListItem.GetPrefab(MonsterListItem.ItemPrefabType.Default))
		{
			GameObject itemPrefab = MonsterListItem.GetPrefab(MonsterListItem.ItemPrefabType.Default) as GameObject;
			org_data = itemPrefab.GetComponent<OrganizedListData>();
		}

		// Layout values come from the OrganizedListData on the Default prefab, even when
		// itemPrefabType is something else.
		if (org_data != null)
		{
			_listStartPos = org_data.ListStartPos;
			_nextItemOffset = org_data.NextItemOffset;
			_maxPerLine = org_data.maxPerLine;
			listLineMax = org_data.recyclingLineNum;
			listItemMax = listLineMax * _maxPerLine;
		}
		else
		{
			// Fallback when no layout data is found; listLineMax and listItemMax keep their
			// initial 15 and 25.
			_listStartPos.x = -256.0f;
			_listStartPos.y = 0;
			_nextItemOffset.x = 120;
			_nextItemOffset.y = -120;
			_maxPerLine = 5;
		}

		// Must follow the layout setup, because the range height is built from _nextItemOffset.y
		// and listLineMax.
		setMonsterListViewRange();

		var margin = createMarginTop<MarginListItem>("Top");
		margin.widgetScale = MARGIN_TOP_SIZE;

		margin = createMarginBottom<MarginListItem>("Bottom");
		margin.widgetScale = MARGIN_BOTTOM_SIZE;

		// Static until isSortMaterial is switched on.
		listViewPanel.widgetsAreStatic = true;

		// スキル名取得制御テーブル
		dicSkillNameForSort = new Dictionary<int, string>();
	}

	protected override void listHandleUpdate()
	{
	}

	protected override void listHandleDestroy()
	{
	}

	protected override void listHandleRemoveItem(ListViewItem item)
	{
	}

	static readonly Vector3 MARGIN_TOP_SIZE = new Vector3(100, 0, 1);
	static readonly Vector3 MARGIN_BOTTOM_SIZE = new Vector3(50, 20, 1);

	private MonsterListItemInfo createItemInfo(UserMonsterData.Info info)
	{
		if (info == null)
		{
			Debug.LogError("Invalid UserMonsterData Info");
			return null;
		}
		// The info is named after the monster id as text, and it copies the event and quest icon
		// flags as they are at creation time.
		MonsterListItemInfo item = this.createItemInfo<MonsterListItemInfo>(info.id.ToString());
		item.EventIconEnabled = this.EventIconEnabled;
		item.QuestIconEnabled = this.QuestIconEnabled;
		item.Info = info;
		return item;
	}

	private void resetCreateListItems(List<MonsterListItemInfo> items)
	{
		resetCreateListItems(items, sortType);
	}
	private void resetCreateListItems(List<MonsterListItemInfo> items, SortType sort)
	{
		// Every existing item object is dropped before the visible ones are created again.
		ResetListItems();
		foreach (MonsterListItemInfo item in items)
		{
			// Stops once listItemMax objects exist, and skips creation when the current prefab
			// type has no prefab.
			if (!CheckListItemNum())
			{
				break;
			}
			if (MonsterListItem.GetPrefab(itemPrefabType) == null)
			{
				continue;
			}
			// Objects are named by ItemCount padded to three digits, so 7 becomes "007".
			MonsterListItem itemobj = this.createItem<MonsterListItem>(this.ItemCount.ToString("000"), MonsterListItem.GetPrefab(itemPrefabType));
			itemobj.ViewMode = MonsterListItem.GetViewMode(itemPrefabType);
			this.setSelectItemEventHandler(itemobj);
			itemobj.ItemInfo = item;
			itemobj.changeViewStatus(sort);
		}
	}

	private void setSelectItemEventHandler(ListViewItem item)
	{
		item.ClickDelegate = handleSelectItemClick;
		item.LongPressDelegate = handleSelectItemLongPress;
	}
	private bool handleSelectItemCommon(UIMessage instance, ListViewItem item, ListViewItem.EventHandler eventHandler, bool checkEnabled)
	{
		MonsterListItem mitem = item as MonsterListItem;

		// The checks run in order: no handler, no icon, disabled while checking is on, or an icon
		// the panel does not see. Any failure returns false without playing a sound.
		if (eventHandler == null)
		{
			return false;
		}

		MonsterListItemInfo itemInfo = mitem.ItemInfo;

		if (null == mitem.MonsterIcon)
		{
			return false;
		}
		if (checkEnabled && !itemInfo.IsEnabled)
		{
			return false;
		}
		// A valid icon that the panel reports as not visible, such as one clipped out of the
		// scroll window, does not respond.
		if (mitem.ValidMonsterIcon && !this.listViewPanel.IsVisible(mitem.MonsterIcon))
		{
			return false;
		}

		// The confirm sound plays before the handler runs, whatever the handler returns.
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		return eventHandler(instance, item);
	}
	private bool handleSelectItemClick(UIMessage instance, ListViewItem item)
	{
		return handleSelectItemCommon(instance, item, this.onClickHandler, this.handlerParamClick_checkEnabled);
	}
	private bool handleSelectItemLongPress(UIMessage instance, ListViewItem item)
	{
		return handleSelectItemCommon(instance, item, this.onLongPressHandler, this.handlerParamLongPress_checkEnabled);
	}
	private bool notContainedDeck(ListViewItem item)
	{
		MonsterListItem mitem = item as MonsterListItem;
		foreach (ulong deckId in this.deckIds)
		{
			uint monsterId = (uint)deckId;
			if (monsterId > 0u && monsterId == mitem.MonsterInfo.id)
			{
				return false;
			}
		}
		return true;
	}

	//===================================
	// ソート関連
	//===================================
	static SortType sortType = SortType.getDate_e;

	/// <summary>
	/// キャラ番号でソート
	/// </summary>
	private int sortByNumber(ListItemInfo x, ListItemInfo y)
	{
		MonsterListItemInfo a = x as MonsterListItemInfo;
		MonsterListItemInfo b = y as MonsterListItemInfo;
		UserMonsterData.Info aInfo = a.Info;
		UserMonsterData.Info bInfo = b.Info;
		// In this and every other comparer that reads Info, an item without Info sorts before one
		// with Info.
		if (aInfo == null && bInfo == null)
		{
			return 0;
		}
		else if (aInfo == null)
		{
			return -1;
		}
		else if (bInfo == null)
		{
			return +1;
		}
		int result;
		// Only the master monster number is compared. Equal numbers return 0, and List.Sort is not
		// stable, so entries of the same monster can come out in any order.
		compareValue(aInfo.mstData.monsterId, bInfo.mstData.monsterId, ModeS, out result);
		return result;
	}

	// もっていないものを後ろに飛ばす
	private int sortByQuestion(UserMonsterData.Info x, UserMonsterData.Info y, SortMode mode)
	{
		// Entries flagged disableInfo go after enabled ones in descending mode. Two disabled
		// entries are ordered by monster number, and two enabled ones return 0 so the caller's key
		// decides.
		if (x.disableInfo && y.disableInfo)
		{
			return compareMonsterId(x, y, mode);
		}
		else if (x.disableInfo)
		{
			return (mode == SortMode.descending_e) ? 1 : -1;
		}
		else if (y.disableInfo)
		{
			return (mode == SortMode.descending_e) ? -1 : 1;
		}
		return 0;
	}

	/// <summary>
	/// 入手ID順
	/// </summary>
	private int sortByHaveID(ListItemInfo x, ListItemInfo y)
	{
		MonsterListItemInfo a = x as MonsterListItemInfo;
		MonsterListItemInfo b = y as MonsterListItemInfo;
		UserMonsterData.Info aInfo = a.Info;
		UserMonsterData.Info bInfo = b.Info;
		if (aInfo == null && bInfo == null)
		{
			return 0;
		}
		else if (aInfo == null)
		{
			return -1;
		}
		else if (bInfo == null)
		{
			return +1;
		}
		int result;
		// Every library comparer calls sortByQuestion with descending_e, so disabled entries go
		// last whatever ModeS is.
		if (mode == ListMode.Library_e)
		{
			result = sortByQuestion(aInfo, bInfo, SortMode.descending_e);
			if (result != 0)
			{
				return result;
			}
		}
		if (compareValue(aInfo.id, bInfo.id, ModeS, out result))
		{
			return result;
		}
		// The tie-break is monster number, then level, then exp, always descending and independent
		// of ModeS.
		return compareRareLevelExp(aInfo, bInfo);
	}

	/// <summary>
	/// 入手日時順
	/// </summary>
	private int sortByCreateDate(ListItemInfo x, ListItemInfo y)
	{
		MonsterListItemInfo a = x as MonsterListItemInfo;
		MonsterListItemInfo b = y as MonsterListItemInfo;
		UserMonsterData.Info aInfo = a.Info;
		UserMonsterData.Info bInfo = b.Info;
		if (aInfo == null && bInfo == null)
		{
			return 0;
		}
		else if (aInfo == null)
		{
			return -1;
		}
		else if (bInfo == null)
		{
			return +1;
		}
		int result;
		if (mode == ListMode.Library_e)
		{
			result = sortByQuestion(aInfo, bInfo, SortMode.descending_e);
			if (result != 0)
			{
				return result;
			}
		}
		// CreateDate is read from the item info, not from Info.
		if (compareValue(a.CreateDate, b.CreateDate, ModeS, out result))
		{
			return result;
		}

		// マテリアル表示で日付が同じ場合の対処
		if (aInfo.id == 0 && bInfo.id == 0)
		{
			// Two entries with id 0 and the same date are ordered by monsterId instead.
			compareValue(aInfo.monsterId, bInfo.monsterId, ModeS, out result);
			return result;
		}
		compareValue(aInfo.id, bInfo.id, ModeS, out result);
		return result;
	}

	/// <summary>
	/// 属性順
	/// </summary>
	private int sortByAttribute(ListItemInfo x, ListItemInfo y)
	{
		MonsterListItemInfo a = x as MonsterListItemInfo;
		MonsterListItemInfo b = y as MonsterListItemInfo;
		UserMonsterData.Info aInfo = a.Info;
		UserMonsterData.Info bInfo = b.Info;
		if (aInfo == null && bInfo == null)
		{
			return 0;
		}
		else if (aInfo == null)
		{
			return -1;
		}
		else if (bInfo == null)
		{
			return +1;
		}
		int result;
		if (mode == ListMode.Library_e)
		{
			// 属性でソートすると出現して困るものを並び替えるための追加処理
			result = sortByQuestion(aInfo, bInfo, SortMode.descending_e);
			if (result != 0)
			{
				return result;
			}
		}
		// Compares the ranks stored in _AttributeEx at each attribute's index, not the raw
		// attribute values. Attribute 3 has rank 0 and attribute 2 has rank 1, so ascending puts 3
		// before 2.
		if (compareValue(_AttributeEx[aInfo.mstData.attribute], _AttributeEx[bInfo.mstData.attribute], ModeS, out result))
		{
			return result;
		}
		return compareRareLevelExp(aInfo, bInfo);
	}


	/// <summary>
	/// 属性順 表示順序で並べるために属性の並びを変える
	/// </summary>
	private readonly static uint[] _AttributeEx = {
			7,	// 3:テツ
			3,	// 4:ノル
			1,	// 0:アカ
			0,	// 1:アオ
			2,	// 2:キ
			5,	// 5:ハル
			4,	// 6:ミズ
			6	// 7:メ
		};

	/// <summary>
	/// HP順
	/// </summary>
	private int sortByHP(ListItemInfo x, ListItemInfo y)
	{
		MonsterListItemInfo a = x as MonsterListItemInfo;
		MonsterListItemInfo b = y as MonsterListItemInfo;
		UserMonsterData.Info aInfo = a.Info;
		UserMonsterData.Info bInfo = b.Info;
		if (aInfo == null && bInfo == null)
		{
			return 0;
		}
		else if (aInfo == null)
		{
			return -1;
		}
		else if (bInfo == null)
		{
			return +1;
		}
		int result;
		if (mode == ListMode.Library_e)
		{
			result = sortByQuestion(aInfo, bInfo, SortMode.descending_e);
			if (result != 0)
			{
				return result;
			}
		}
		if (compareValue(aInfo.hp, bInfo.hp, ModeS, out result))
		{
			return result;
		}
		return compareRareLevelExp(aInfo, bInfo);
	}

	/// <summary>
	/// スキル順
	/// </summary>
	private int sortBySkill(ListItemInfo x, ListItemInfo y)
	{
		MonsterListItemInfo a = x as MonsterListItemInfo;
		MonsterListItemInfo b = y as MonsterListItemInfo;
		UserMonsterData.Info aInfo = a.Info;
		UserMonsterData.Info bInfo = b.Info;
		if (aInfo == null && bInfo == null)
		{
			return 0;
		}
		else if (aInfo == null)
		{
			return -1;
		}
		else if (bInfo == null)
		{
			return +1;
		}
		// Compares skill names after kana normalisation, using string.CompareTo, rather than skill
		// ids. The names are fetched and cached even when the library check settles the order.
		int skillIdA = aInfo.SkillUseID;
		int skillIdB = bInfo.SkillUseID;
		int result;
		string nameA = GetSkillNameForSort(skillIdA);
		string nameB = GetSkillNameForSort(skillIdB);
		if (mode == ListMode.Library_e)
		{
			result = sortByQuestion(aInfo, bInfo, SortMode.descending_e);
			if (result != 0)
			{
				return result;
			}
		}
		if (compareValue(nameA, nameB, ModeS, out result))
		{
			return result;
		}
		return compareRareLevelExp(aInfo, bInfo);
	}


	/// <summary>
	/// 攻撃力
	/// </summary>
	private int sortByAttack(ListItemInfo x, ListItemInfo y)
	{
		MonsterListItemInfo a = x as MonsterListItemInfo;
		MonsterListItemInfo b = y as MonsterListItemInfo;
		UserMonsterData.Info aInfo = a.Info;
		UserMonsterData.Info bInfo = b.Info;
		if (aInfo == null && bInfo == null)
		{
			return 0;
		}
		else if (aInfo == null)
		{
			return -1;
		}
		else if (bInfo == null)
		{
			return +1;
		}
		int result;
		if (mode == ListMode.Library_e)
		{
			result = sortByQuestion(aInfo, bInfo, SortMode.descending_e);
			if (result != 0)
			{
				return result;
			}
		}
		if (compareValue(aInfo.attack, bInfo.attack, ModeS, out result))
		{
			return result;
		}
		return compareRareLevelExp(aInfo, bInfo);
	}

	/// <summary>
	/// 防御力
	/// </summary>
	private int sortByDefense(ListItemInfo x, ListItemInfo y)
	{
		MonsterListItemInfo a = x as MonsterListItemInfo;
		MonsterListItemInfo b = y as MonsterListItemInfo;
		UserMonsterData.Info aInfo = a.Info;
		UserMonsterData.Info bInfo = b.Info;
		if (aInfo == null && bInfo == null)
		{
			return 0;
		}
		else if (aInfo == null)
		{
			return -1;
		}
		else if (bInfo == null)
		{
			return +1;
		}
		int result;
		if (mode == ListMode.Library_e)
		{
			result = sortByQuestion(aInfo, bInfo, SortMode.descending_e);
			if (result != 0)
			{
				return result;
			}
		}
		if (compareValue(aInfo.defense, bInfo.defense, ModeS, out result))
		{
			return result;
		}
		return compareRareLevelExp(aInfo, bInfo);
	}

	/// <summary>
	/// 売却額順
	/// </summary>
	private int sortByCost(ListItemInfo x, ListItemInfo y)
	{
		MonsterListItemInfo a = x as MonsterListItemInfo;
		MonsterListItemInfo b = y as MonsterListItemInfo;
		UserMonsterData.Info aInfo = a.Info;
		UserMonsterData.Info bInfo = b.Info;
		if (aInfo == null && bInfo == null)
		{
			return 0;
		}
		else if (aInfo == null)
		{
			return -1;
		}
		else if (bInfo == null)
		{
			return +1;
		}
		int result;
		if (mode == ListMode.Library_e)
		{
			result = sortByQuestion(aInfo, bInfo, SortMode.descending_e);
			if (result != 0)
			{
				return result;
			}
		}
		// Compares the master data's cost field.
		if (compareValue(aInfo.mstData.cost, bInfo.mstData.cost, ModeS, out result))
		{
			return result;
		}
		return compareRareLevelExp(aInfo, bInfo);
	}

	/// <summary>
	/// レア度順
	/// </summary>
	private int sortByRare(ListItemInfo x, ListItemInfo y)
	{
		MonsterListItemInfo a = x as MonsterListItemInfo;
		MonsterListItemInfo b = y as MonsterListItemInfo;
		UserMonsterData.Info aInfo = a.Info;
		UserMonsterData.Info bInfo = b.Info;
		if (aInfo == null && bInfo == null)
		{
			return 0;
		}
		else if (aInfo == null)
		{
			return -1;
		}
		else if (bInfo == null)
		{
			return +1;
		}
		int result;
		if (mode == ListMode.Library_e)
		{
			result = sortByQuestion(aInfo, bInfo, SortMode.descending_e);
			if (result != 0)
			{
				return result;
			}
		}
		if (compareValue(aInfo.mstData.rare, bInfo.mstData.rare, ModeS, out result))
		{
			return result;
		}
		return compareRareLevelExp(aInfo, bInfo);
	}

	/// <summary>
	/// 素材の並び
	/// </summary>
	private int sortByMaterial(ListItemInfo x, ListItemInfo y)
	{
		return 0;
	}


	/// <summary>
	/// 覚醒段階順
	/// </summary>
	private int sortByArousal(ListItemInfo x, ListItemInfo y)
	{
		MonsterListItemInfo a = x as MonsterListItemInfo;
		MonsterListItemInfo b = y as MonsterListItemInfo;
		UserMonsterData.Info aInfo = a.Info;
		UserMonsterData.Info bInfo = b.Info;
		if (aInfo == null && bInfo == null)
		{
			return 0;
		}
		else if (aInfo == null)
		{
			return -1;
		}
		else if (bInfo == null)
		{
			return +1;
		}

		// Monsters whose master arousalMax is 0 go last in both directions. If both are 0 they are
		// ordered by monster number, and a tie there falls through to the arousal keys.
		int result = sortByArousalMax(aInfo, bInfo, ModeS);
		if (result != 0) return result;

		// Current arousal stage first, then the master maximum, then the common tie-break.
		if (compareValue(aInfo.arousal, bInfo.arousal, ModeS, out result)) return result;

		if (compareValue(aInfo.mstData.arousalMax, bInfo.mstData.arousalMax, ModeS, out result)) return result;

		return compareRareLevelExp(aInfo, bInfo);
	}


	/// <summary>
	/// Lv順
	/// </summary>
	private int sortByLv(ListItemInfo x, ListItemInfo y)
	{
		MonsterListItemInfo a = x as MonsterListItemInfo;
		MonsterListItemInfo b = y as MonsterListItemInfo;
		UserMonsterData.Info aInfo = a.Info;
		UserMonsterData.Info bInfo = b.Info;
		if (aInfo == null && bInfo == null)
		{
			return 0;
		}
		else if (aInfo == null)
		{
			return -1;
		}
		else if (bInfo == null)
		{
			return +1;
		}

		int result;
		// Level is the only key here: there is no library handling and no tie-break, so equal
		// levels return 0.
		if (compareValue(aInfo.level, bInfo.level, ModeS, out result))
		{
			return result;
		}
		return 0;
	}


	private bool compareValue<T>(T x, T y, SortMode mode, out int result) where T : System.IComparable
	{
		// Descending swaps the operands: with hp 100 against 200, 200.CompareTo(100) = 1, so 100
		// is placed after 200.
		if (mode == SortMode.ascending_e)
			result = x.CompareTo(y);
		else
			result = y.CompareTo(x);
		// Returns true only when the pair differs, so callers can chain keys until one decides.
		if (result != 0)
		{
			return true;
		}
		return false;
	}
	private int compareMonsterId(UserMonsterData.Info x, UserMonsterData.Info y, SortMode mode)
	{
		// Same direction rule as compareValue, applied to master monster numbers.
		if (x.mstData.monsterId > y.mstData.monsterId)
		{
			return (mode == SortMode.ascending_e) ? 1 : -1;
		}
		else if (x.mstData.monsterId < y.mstData.monsterId)
		{
			return (mode == SortMode.ascending_e) ? -1 : 1;
		}
		return 0;
	}
	/// <summary>
	/// The mode defaults to descending, and the comparers never pass one, so this tie-break ignores
	/// ModeS.
	/// </summary>
	private int compareRareLevelExp(UserMonsterData.Info x, UserMonsterData.Info y, SortMode mode = SortMode.descending_e)
	{
		int result;
		if (compareValue(x.monsterId, y.monsterId, mode, out result))
		{
			return result;
		}
		if (compareValue(x.level, y.level, mode, out result))
		{
			return result;
		}
		if (compareValue(x.exp, y.exp, mode, out result))
		{
			return result;
		}
		return 0;
	}

	private int sortByArousalMax(UserMonsterData.Info x, UserMonsterData.Info y, SortMode mode)
	{
		if (x.mstData.arousalMax == 0 && y.mstData.arousalMax == 0)
		{
			return this.compareMonsterId(x, y, mode);
		}
		else if (x.mstData.arousalMax == 0)
		{
			// A monster with arousalMax 0 is placed after one with a non-zero maximum, whatever
			// the sort mode.
			return 1;
		}
		else if (y.mstData.arousalMax == 0)
		{
			return -1;
		}
		return 0;
	}




	// スクロール表示範囲の算出
	private int getViewRangeHeight(int itemNum)
	{
		// The spacing is cast to int before multiplying; −120 spacing × 15 rows gives a height of
		// 1800.
		return Mathf.Abs((int)_nextItemOffset.y * itemNum);
	}

	public void setMonsterListViewRange()
	{
		// Passes itemInfoUpdateDelegate together with the range height, so both are supplied on
		// every call.
		setViewRange(getViewRangeHeight(listLineMax), this.itemInfoUpdateDelegate);
	}


	// リストビューが初期化される度に表示内容をリセットする
	private void ResetListItems()
	{
		removeItemAll();
	}

	private List<ListViewItem> getEmptyListItems()
	{
		if (listItems == null)
		{
			return null;
		}

		// Collects the item objects that have no info bound; returns null if the item list has not
		// been created.
		List<ListViewItem> emptyItems = listItems.FindAll(obj =>
		{
			MonsterListItem mlitem = obj as MonsterListItem;
			return mlitem != null ? mlitem.ItemInfo == null : false;
		});
		return emptyItems;
	}

	/// <summary>
	/// The skill name cache is static and shared across instances; listHandleAwake replaces it with
	/// a new empty dictionary.
	/// </summary>
	public static Dictionary<int, string> dicSkillNameForSort = new Dictionary<int, string>(); // スキル取得権高速化
	/// ソート用スキル名
	/// ひらがなはカタカナに置き換えて返す
	private string GetSkillNameForSort(int id)
	{
		// A cached name is returned without looking up the skill again; a missing skill is cached
		// as an empty string.
		if (dicSkillNameForSort.ContainsKey(id))
		{
			return dicSkillNameForSort[id];
		}

		SkillData.Info skillInfo = SkillData.GetSkill(id);
		string ret = string.Empty;
		if (skillInfo != null && !string.IsNullOrEmpty(skillInfo.Name))
		{
			ret = skillInfo.Name;
		}

		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		char c;
		foreach (char ch in ret)
		{
			c = ch;
			// Shifts hiragana (U+3041–U+3096 and U+309D–U+309F) up by 0x60 to the matching
			// katakana, so U+3042 becomes U+30A2 and the two scripts sort together.
			if ((0x3041 <= c && c <= 0x3096) || (0x309D <= c && c <= 0x309F))
			{
				sb.Append((char)(c + 0x60));
			}
			else
			{
				sb.Append(c);
			}
		}
		string sortName = sb.ToString();

		// テーブル情報に格納
		dicSkillNameForSort.Add(id, sortName);

		// The name is stored in the cache before returning, so each id is converted only once per
		// dictionary.
		return sortName;
	}

	public bool CheckListItemNum()
	{
		// Before any items exist, creation is allowed only when the cap is positive.
		return (listItems != null) ? listItems.Count < this.listItemMax : 0 < this.listItemMax;
	}

	private void itemInfoUpdateDelegate(ListItemInfo itemInfo, bool order)
	{
		MonsterListItem itemObj = null;
		MonsterListItemInfo info = itemInfo as MonsterListItemInfo;
		if (null == info)
		{
			return;
		}
		// order picks the first recyclable object and !order picks the last, matching the end of
		// the list the view is scrolling toward.
		if (order)
		{
			itemObj = listItems.Find(obj =>
			{
				return obj.CanBeRecycled;
			}) as MonsterListItem;
		}
		else
		{
			itemObj = listItems.FindLast(obj =>
			{
				return obj.CanBeRecycled;
			}) as MonsterListItem;
		}

		bool isNewItem = false;

		if (itemObj == null)
		{
			// New objects are made only under the cap and when the current prefab type has a
			// prefab; otherwise the info stays unbound.
			if (this.CheckListItemNum() && MonsterListItem.GetPrefab(itemPrefabType) != null)
			{
				itemObj = this.createItem<MonsterListItem>(this.ItemCount.ToString("000"), MonsterListItem.GetPrefab(itemPrefabType));
				this.setSelectItemEventHandler(itemObj);
				isNewItem = true;
			}
		}

		if (itemObj != null)
		{
			// Applies the display mode last set by SetDisplayStatausMode to each rebound info.
			info.DispStatus = this._dispMainStatus;

			SortType inputSort = sortType;
			// In material mode the row uses the material view and material_e sorting, whatever
			// prefab type and sort are set.
			if (this._isSortMaterial)
			{
				itemObj.ViewMode = MonsterListItem.GetViewMode(MonsterListItem.ItemPrefabType.Material);
				inputSort = SortType.material_e;
			}

			itemObj.ItemInfo = info;
			itemObj.IconLoadWait = 0;
			// A new object gets full setup for the sort type, while a recycled one only refreshes
			// its status.
			if (isNewItem)
			{
				itemObj.changeViewStatus(inputSort);
			}
			else
			{
				itemObj.updateViewStatus();
			}

			// ベースモンスターがいる場合、覚醒できるかのフラグセット
			if (baseBuf != null)
			{
				// Repeats the arousal check against the base cached by SetCanArousal, so a rebound
				// row matches the current base; ClearAllCanArousal sets that base to null, which
				// stops the check.
				bool rt = UserMonsterData.checkCanArousal(baseBuf, info.Info);
				info.SetCanArousal(rt);
			}
		}
	}

	private bool eventEnabled = false;
	/// <summary>
	/// Copied into each item info by createItemInfo; infos created before a change keep the old
	/// value.
	/// </summary>
	public bool EventIconEnabled
	{
		get { return this.eventEnabled; }
		set { this.eventEnabled = value; }
	}
	private bool questEnabled = false;
	public bool QuestIconEnabled
	{
		get { return this.questEnabled; }
		set { this.questEnabled = value; }
	}
}
