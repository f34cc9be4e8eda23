/*
 * Builds the achievement list for one mode, daily or normal. RefreshListView clears the list and
 * turns each valid status whose mission fits the mode into an AchievementListItemInfo. It then
 * recounts the tallies, picks the lowest-order mission as the tutorial target, sorts with the
 * chosen comparison and repositions the infos at a fixed pitch. listItemInfoUpdate binds rows
 * lazily, reusing recyclable AchievementListItem objects or calling createListItemDelegate for new
 * ones, up to listItemMax. Each list update also advances the flash alpha that all rows share.
 */
using UnityEngine;

public class AchievementListView : ListViewBase
{
	public delegate AchievementListItem CreateListItem(AchievementListView listView);
	public enum ListMode
	{
		daily_e = 0,
		normal_e,
	}

	public enum SortType
	{
		none_e = 0,
		default_e,
		new_e,
		cleared_e,
		completed_e,
		difficulty_e,
		type_e,
		progressUp_e,
		progressDown_e,
	}

	/// <summary>
	/// Rows are spaced cellHeight + getCellHeightMargin() = 120 units apart. listItemMax caps how
	/// many row objects are ever created.
	/// </summary>
	protected const int cellHeight = 112;
	protected const int listItemMax = 8;
	protected CreateListItem createListItemDelegate = null;

	private delegate bool ListModeJudge(AchievementInfo.Mission mission);

	private struct SortTemporary
	{
		public AchievementListItemInfo itemInfo1;
		public AchievementListItemInfo itemInfo2;
		public AchievementInfo.Mission mission1;
		public AchievementInfo.Mission mission2;
		public AchievementData.StatusData status1;
		public AchievementData.StatusData status2;
	}

	// メンバ変数
	protected SortType sortType = SortType.none_e;
	/// <summary>
	/// These tallies are rebuilt on every RefreshListView call and read through the properties
	/// below.
	/// </summary>
	protected int activeCount = 0;
	protected int clearCount = 0;
	protected int newCount = 0;
	protected int receivedCount = 0;
	protected int progressZeroCount = 0;
	protected int progressNotZeroCount = 0;

	/// <summary>
	/// Holds the achievement id that gets the tutorial arrow. setTutorialArrow writes it, and
	/// listItemInfoUpdate compares each row's id against it.
	/// </summary>
	protected uint tutorialMissionID = 0;

	#region プロパティ
	public int NewCount
	{
		get { return newCount; }
	}
	
	public int ActiveCount
	{
		get { return activeCount; }
	}
	
	public int ClearCount
	{
		get { return clearCount; }
	}
	
	public int ReceivedCount
	{
		get { return receivedCount; }
	}
	
	public int ProgressZeroCount
	{
		get { return progressZeroCount; }
	}
	
	public int ProgressNotZeroCount
	{
		get { return progressNotZeroCount; }
	}
	#endregion

	/// <summary>
	/// ListViewを更新する
	/// </summary>
	public void RefreshListView(ListMode mode, SortType sort)
	{
		// リストのモードを判定する処理の取得
		ListModeJudge judgeDelegate = null;
		// The mode only selects the filter. An unknown mode logs and returns before the list is
		// cleared.
		switch(mode)
		{
		case AchievementListView.ListMode.daily_e: judgeDelegate = judgeDaily; break;
		case AchievementListView.ListMode.normal_e: judgeDelegate = judgeNormal; break;
		default:
			Debug.LogError("unknown ListMode:{0}", (int)mode);
			return;
		}

		// リストアイテムをリセットする
		removeAll();
		
		// ユーザーが保持しているステータスデータリストを取得
		AchievementData.StatusData[] allStatusData = AchievementData.GetAllStatusData();

		// チュートリアルに出す新着マークをつける用の一時記憶
		AchievementListItemInfo targetItemInfo = null;
		AchievementInfo.Mission targetMission = null;

		// カウント初期化
		activeCount			= 0;
		clearCount			= 0;
		newCount			= 0;
		receivedCount		= 0;
		progressZeroCount	= 0;
		progressNotZeroCount = 0;

		// ユーザーが持っている実績条件を回す
		foreach(AchievementData.StatusData status in allStatusData)
		{
			// 実績条件がNullの場合はスルー
			if(null == status)
			{
				continue;
			}
			// 実績条件が無効な場合はスルー
			if(status.isInvalid)
			{
				continue;
			}
			// 実績条件取得
			AchievementInfo.Mission mission = AchievementInfo.GetMission(status.achievementId);
			// デイリーにあるかないか判定
			if(!judgeDelegate(mission))
			{
				continue;
			}

			// 新着表示取得
			bool isNewMission = AchievementState.IsNewMission(status.achievementId);
			bool isSkip = false;

			// 実績条件リストアイテム生成
			AchievementListItemInfo listItemInfo = createItemInfo<AchievementListItemInfo>();
			listItemInfo.StatusData = status;

			// A received row counts only as received and is left out of the progress tallies. Both
			// clear states count as active and cleared but never as new. Example: one received,
			// one cleared and one active row give receivedCount 1, activeCount 2 and clearCount 1,
			// plus two progress tallies.
			switch(status.status)
			{
			case AchievementData.STATUS_RECEIVED:
				++ receivedCount;
				isSkip = true;
				break;

			case AchievementData.STATUS_CLEARED:
			case AchievementData.STATUS_CONDITION_CLEAR:
				++ activeCount;
				++ clearCount;
				isNewMission = false;
				break;

			case AchievementData.STATUS_CONDITION_ACTIVE:
				++ activeCount;
				break;
			}	// switch(status.status)

			if(isNewMission)
			{
				++ newCount;
			}

			if(!isSkip)
			{
				if(0 == AchievementData.GetValue(mission.type, mission.subType))
				{
					++ progressZeroCount;
				}
				else
				{
					++ progressNotZeroCount;
				}
			}

			// チュートリアル用に順番が一番前になる条件を記憶
			if(null == targetMission || mission.order < targetMission.order)
			{
				targetMission = mission;
				targetItemInfo = listItemInfo;
			}
		}	// foreach(AchievementData.StatusData status in allStatusData)

		// チュートリアルの場合は優先的に新着表示をつける
		if(mode == ListMode.normal_e)
		{
			setTutorialArrow(targetItemInfo);
		}

		// ソートするものと表示順を決めておしまい
		sortType = sort;
		execSort();

		listItemUpdate();
	}

	/// <summary>
	/// With none_e or an unlisted value the order stays as built, but the rows are still
	/// repositioned.
	/// </summary>
	public override void execSort()
	{
		if(null == listItemInfos)
		{
			return;
		}

		System.Comparison<ListItemInfo> comp = null;
		switch(sortType)
		{
		case SortType.default_e		: comp = sortByDefault;		break;
		case SortType.new_e			: comp = sortByNew;			break;
		case SortType.cleared_e		: comp = sortByCleared;		break;
		case SortType.completed_e	: comp = sortByCompleted;	break;
		case SortType.difficulty_e	: comp = sortByDifficulty;	break;
		case SortType.type_e		: comp = sortByType;		break;
		case SortType.progressUp_e	: comp = sortByProgressAsc; break;
		case SortType.progressDown_e: comp = sortByProgressDesc; break;
		}

		if(null != comp)
		{
			listItemInfos.Sort(comp);
		}

		repositionItem();
	}

	public void repositionItem()
	{
		int cellHeightMargin = getCellHeightMargin();
		repositionItemInfo(cellHeight + cellHeightMargin);
	}

	public void setListViewRange(CreateListItem createItemFunc = null)
	{
		createListItemDelegate = createItemFunc;
		setViewRange(getViewRangeHeight(listItemMax), listItemInfoUpdate);
	}

	/// <summary>
	/// Returns true while fewer than listItemMax rows exist, or before the list exists, and so caps
	/// row creation in listItemInfoUpdate.
	/// </summary>
	public bool CheckListItemNum()
	{
		if (listItems == null)
			return true;
		return listItems.Count < listItemMax;
	}

	public void SetMarginSizeTop(float sizeX,float sizeY)
	{
		MarginListItem margin = marginTop;
		if(null != margin)
		{
			margin.widgetScale = new Vector3(sizeX,sizeY,1f);
		}
	}

	public void SetMarginSizeBottom(float sizeX,float sizeY)
	{
		MarginListItem margin = marginBottom;
		if(null != margin)
		{
			margin.widgetScale = new Vector3(sizeX,sizeY,1f);
		}
	}

	protected override void listHandleUpdate()
	{
		AchievementListItem.ProceedAlpha(Time.deltaTime);
	}

	protected override void listHandleDestroy()
	{
	}

	/// <summary>
	/// This view-range callback binds an info to a row. It reuses the first recyclable row when
	/// order is true and the last when false, and creates one only if none is free and the cap
	/// allows. With no row, the info stays unbound. The arrow flag is recomputed at bind time.
	/// </summary>
	private void listItemInfoUpdate(ListItemInfo itemInfo, bool order)
	{
		AchievementListItem item = null;
	
		// 初期化…すべてのアイテムが見える事はまずなく、
		// また最下層までスクロールすると下にあったやつが上に…的な
		// トンデモ仕様でこんがらがるので最初はちゃんと全部追加してあげる
		if(null != itemInfo)
		{
			if(order)
			{
				item = listItems.Find(obj => obj.CanBeRecycled) as AchievementListItem;
			}
			else
			{
				item = listItems.FindLast(obj => obj.CanBeRecycled) as AchievementListItem;
			}

			if(null != createListItemDelegate &&
			   null == item &&
				CheckListItemNum())
			{
				item = createListItemDelegate(this);
			}

			AchievementListItemInfo listItemInfo = itemInfo as AchievementListItemInfo;
			if(null != item && null != listItemInfo)
			{
				listItemInfo.IsTutorial = (listItemInfo.StatusData.achievementId == tutorialMissionID);
				item.ItemInfo = listItemInfo;
			}
		}
	}

	/// <summary>
	/// Collects both infos, statuses and missions and lets sortComparisonNullCheck decide any pair
	/// involving null. A true return means result is final.
	/// </summary>
	private bool sortPrepare(ListItemInfo x, ListItemInfo y, out SortTemporary tmp, out int result)
	{
		tmp.itemInfo1 = x as AchievementListItemInfo;
		tmp.itemInfo2 = y as AchievementListItemInfo;
		tmp.status1 = tmp.itemInfo1.StatusData;
		tmp.status2 = tmp.itemInfo2.StatusData;
		tmp.mission1 = AchievementInfo.GetMission(tmp.status1.achievementId);
		tmp.mission2 = AchievementInfo.GetMission(tmp.status2.achievementId);

		if(sortComparisonNullCheck(tmp.itemInfo1, tmp.itemInfo2, out result))
		{
			return true;
		}

		if(sortComparisonNullCheck(tmp.status1, tmp.status2, out result))
		{
			return true;
		}

		if(sortComparisonNullCheck(tmp.mission1, tmp.mission2, out result))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Received rows go after all others; the rest sort by ascending mission order. Example: a
	/// received row of order 1 against an active row of order 5 returns 1, so the active row comes
	/// first.
	/// </summary>
	private int sortByDefault(ListItemInfo x, ListItemInfo y)
	{
		int result = 0;
		SortTemporary tmp;
		if(sortPrepare(x, y, out tmp, out result))
		{
			return result;
		}

		// Compare with achievement status
		if(tmp.status1.status != tmp.status2.status)
		{
			if(AchievementData.STATUS_RECEIVED == tmp.status1.status)
			{
				return 1;
			}
			else if(AchievementData.STATUS_RECEIVED == tmp.status2.status)
			{
				return -1;
			}
		}

		return tmp.mission1.order - tmp.mission2.order;
	}

	private int sortByNew(ListItemInfo x, ListItemInfo y)
	{
		int result = 0;
		SortTemporary tmp;
		if(sortPrepare(x, y, out tmp, out result))
		{
			return result;
		}

		// Compare with new mission
		bool isNewMission1 = AchievementState.IsNewMission(tmp.status1.achievementId);
		bool isNewMission2 = AchievementState.IsNewMission(tmp.status2.achievementId);
		return comparisonBool(isNewMission1, isNewMission2, ref tmp, sortByDefault);
	}

	private int sortByCleared(ListItemInfo x, ListItemInfo y)
	{
		int result = 0;
		SortTemporary tmp;
		if(sortPrepare(x, y, out tmp, out result))
		{
			return result;
		}

		// Compare with cleared
		bool isCleared1 = tmp.status1.IsClear;
		bool isCleared2 = tmp.status2.IsClear;
		return comparisonBool(isCleared1, isCleared2, ref tmp, sortByDefault);
	}

	private int sortByCompleted(ListItemInfo x, ListItemInfo y)
	{
		int result = 0;
		SortTemporary tmp;
		if(sortPrepare(x, y, out tmp, out result))
		{
			return result;
		}

		// Compare with completed
		bool isComplete1 = (AchievementData.STATUS_RECEIVED == tmp.status1.status);
		bool isComplete2 = (AchievementData.STATUS_RECEIVED == tmp.status2.status);
		return comparisonBool(isComplete1, isComplete2, ref tmp, sortByDefault);
	}

	private int sortByDifficulty(ListItemInfo x, ListItemInfo y)
	{
		int result = 0;
		SortTemporary tmp;
		if(sortPrepare(x, y, out tmp, out result))
		{
			return result;
		}

		// Compare with difficulty
		if(tmp.mission1.difficulty == tmp.mission2.difficulty)
		{
			return (tmp.mission1.order - tmp.mission2.order);
		}
		else
		{
			return (tmp.mission1.difficulty - tmp.mission2.difficulty);
		}
	}

	private int sortByType(ListItemInfo x, ListItemInfo y)
	{
		int result = 0;
		SortTemporary tmp;
		if(sortPrepare(x, y, out tmp, out result))
		{
			return result;
		}

		// Compare with mission type
		if(tmp.mission1.type == tmp.mission2.type)
		{
			return (tmp.mission1.difficulty - tmp.mission2.difficulty);
		}
		else
		{
			return (tmp.mission1.type - tmp.mission2.type);
		}
	}

	private int sortByProgressAsc(ListItemInfo x, ListItemInfo y)
	{
		int result = 0;
		SortTemporary tmp;
		if(sortPrepare(x, y, out tmp, out result))
		{
			return result;
		}

		// Compare with progress
		int val1 = Mathf.Min(AchievementData.GetValue(tmp.mission1.type, tmp.mission1.subType), tmp.mission1.clearCondition);
		int val2 = Mathf.Min(AchievementData.GetValue(tmp.mission2.type, tmp.mission2.subType), tmp.mission2.clearCondition);
		if(val1 == val2)
		{
			return tmp.mission1.order - tmp.mission2.order;
		}
		else
		{
			return val1 - val2;
		}
	}

	private int sortByProgressDesc(ListItemInfo x, ListItemInfo y)
	{
		int result = 0;
		SortTemporary tmp;
		if(sortPrepare(x, y, out tmp, out result))
		{
			return result;
		}

		// Compare with progress
		int val1 = Mathf.Min(AchievementData.GetValue(tmp.mission1.type, tmp.mission1.subType), tmp.mission1.clearCondition);
		int val2 = Mathf.Min(AchievementData.GetValue(tmp.mission2.type, tmp.mission2.subType), tmp.mission2.clearCondition);
		if(val1 == val2)
		{
			return tmp.mission1.order - tmp.mission2.order;
		}
		else
		{
			return val2 - val1;
		}
	}

	/// <summary>
	/// A flagged row comes before an unflagged one, and two flagged rows compare by mission order.
	/// Two unflagged rows fall back to defaultMethod, so received rows still sink among them.
	/// </summary>
	private int comparisonBool(bool left, bool right, ref SortTemporary tmp, System.Comparison<ListItemInfo> defaultMethod)
	{
		if(!left && !right)
		{
			return defaultMethod(tmp.itemInfo1, tmp.itemInfo2);
		}
		else if(left && right)
		{
			return (tmp.mission1.order - tmp.mission2.order);
		}
		else if(left)
		{
			return -1;
		}
		else if(right)
		{
			return 1;
		}

		return 0;
	}

	/// <summary>
	/// 実績条件リストアイテム間の差分距離取得
	/// </summary>
	/// <returns>実績条件リストアイテム間の差分距離</returns>
	protected int getCellHeightMargin()
	{
		return 8;
	}

	/// <summary>
	/// This method can be overridden. By default it returns (112 + 8) × itemNum, for example 960
	/// for eight rows.
	/// </summary>
	protected virtual int getViewRangeHeight(int itemNum)
	{
		int cellHeightMargin = getCellHeightMargin();
		return ((cellHeight + cellHeightMargin) * itemNum);
	}


	/// <summary>
	/// ミッションがデイリーならtrue
	/// </summary>
	/// <returns><c>true</c>, if daily was judged, <c>false</c> otherwise.</returns>
	/// <param name="mission">Mission.</param>
	private bool judgeDaily(AchievementInfo.Mission mission)
	{
		// A mission that can't be found belongs to neither list, so its status is skipped in both
		// modes.
		if(null == mission || !mission.Type_IsDaily())
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// ミッションがノーマルならtrueを返す
	/// </summary>
	/// <returns><c>true</c>, if judge normal, <c>false</c> otherwise.</returns>
	/// <param name="mission">Mission.</param>
	private bool judgeNormal(AchievementInfo.Mission mission)
	{
		if(null == mission || mission.Type_IsDaily())
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// 矢印の設定を行なう
	/// </summary>
	/// <param name="info">Info.</param>
	private void setTutorialArrow(AchievementListItemInfo info)
	{
		if (info == null)
		{
			return ;
		}

		bool isTrueArrow = false;
		SystemData.TutorialInfo tutorial = SystemData.Tutorial;
		// In steps A, B and C the arrow is always shown. Once the target row is STATUS_CLEARED,
		// the step moves to D and is written back. In D the arrow shows only while the row is
		// cleared, and any other step sets the id to 0.
		switch(tutorial.forceMission)
		{
		case SystemData.TutorialInfo.FORCE_MISSION_A: case SystemData.TutorialInfo.FORCE_MISSION_B:
		case SystemData.TutorialInfo.FORCE_MISSION_C:
			isTrueArrow = true;
							
			if (info.StatusData.status == AchievementData.STATUS_CLEARED)
			{
				tutorial.forceMission = SystemData.TutorialInfo.FORCE_MISSION_D;
				SystemData.Tutorial = tutorial;
			}

			break;

		case SystemData.TutorialInfo.FORCE_MISSION_D:
			if (info.StatusData.status == AchievementData.STATUS_CLEARED)
			{
				isTrueArrow = true;
			}
			break;
		}
			
		if (isTrueArrow)
		{
			tutorialMissionID = info.StatusData.achievementId;
		}
		else
		{
			tutorialMissionID = 0;
		}
	}
}
