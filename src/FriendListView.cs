/*
 * Fetches the friend list from the server and shows it in a scrolling list of reused
 * FriendListItem cells. loadFriendListReq posts the request, and responcePacket stores the decoded
 * list and moves status to complete or error. setFriendListViewRange sizes the view for 15 rows
 * and installs friendItemInfoUpdate, which the base list calls to bind each ListItemInfo to a free
 * cell. When no cell is free, it creates new cells through the supplied factory until 15 exist.
 * execSort orders the infos by last login through sortLastLoginDate, in the direction set by
 * ModeS.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * FriendListViewクラス
 */
public class FriendListView : ListViewBase
{
	/// <summary>
	/// Row pitch is this height plus the prefab's _cellMargin, so a margin of 10 gives rows 140
	/// apart.
	/// </summary>
	private const int cellHeight = 130; // リストのセルの高さ
	/// <summary>
	/// Caps the cell count: CheckListItemNum stops creation at 15 cells, and the view range is
	/// sized for 15 rows.
	/// </summary>
	private const int listItemMax = 15; // リストアイテムの最大数

	/// <summary>
	/// Set only by a success response, and getFriendList dereferences it, so call getFriendList
	/// only after such a response has arrived.
	/// </summary>
	private FriendData.List friendList;
	private CreateListItem _createListItem;

	/**
	 * 作成メソッドデリゲート
	 */
	public delegate FriendListItem CreateListItem();

	/**
	 * ソート方法
	 */
	public enum SortMode
	{
		ascending_e = 0,	// 昇順
		descending_e,		// 降順
	}
	/// <summary>
	/// Descending by default, so the newest logins come first until ModeS is changed.
	/// </summary>
	private SortMode modeS = SortMode.descending_e;

	/**
	 * friend_list_req送信
	 */
	public void loadFriendListReq()
	{
		InitPacket();
		post("GetFriendList", false, false, null, false);
		// Marks the request as pending; responcePacket later moves status to complete_e or
		// error_e.
		status = PacketBase.Status.waiting_e;
	}

	/**
	 * friend_list_res取得
	 */
	public FriendData.Info[] getFriendList()
	{
		return friendList.friendList;
	}

	/**
	 * リストアイテムの配置をし直すためのメソッド
	 */
	public void repositionItem()
	{
		// セルのマージンをプロパティから適用
		int cellMargin = 0;
		ResourceManager rm = Singleton<ResourceManager>.GetInstance();
		// The margin is read from a temporary instance of the property prefab, which is destroyed
		// as soon as the value is copied.
		GameObject obj = rm.CreateObject("Prefabs/UI/", "FriendListViewProperty");
		FriendListViewProperty prop = obj.GetComponent<FriendListViewProperty>() ;
		cellMargin = prop._cellMargin;
		UnityEngine.Object.Destroy(obj);

		repositionItemInfo (cellHeight + cellMargin);
	}

	/**
	 * フレンドリスト専用のリスト個数によってRangeを設定する
	 */
	public void setFriendListViewRange(CreateListItem createItemFunc = null)
	{
		// With a null factory, missing cells are never created and only existing recyclable cells
		// are reused.
		_createListItem = createItemFunc;
		setViewRange(getViewRangeHeight(listItemMax), friendItemInfoUpdate);
	}


	/**
	 * アイテムの初期化を行う
	 */
	public void ResetListItems()
	{
		removeItemAll();
	}

	/**
	 * 空きリストアイテムの取得
	 */
	public FriendListItem getEmptyListItem() {
		if (null != listItems) {
			// Returns the first FriendListItem with no ItemInfo bound, skipping entries of other
			// types; it yields null when no cell is free.
			return listItems.Find(obj => {
				FriendListItem item = obj as FriendListItem;
				return (null == item) ? false : (item.ItemInfo == null) ;
			}) as FriendListItem;
		}
		return null;
	}

	/**
	 * リストアイテムの数
	 */
	public bool CheckListItemNum() {
		if (null != listItems) {
			// True while fewer than 15 cells exist, so 14 gives true and 15 gives false; a null
			// list also counts as having room.
			return (listItems.Count < listItemMax) ;
		}
		return true;
	}

	/**
	 * ソート実行
	 */
	public override void execSort()
	{
		listItemInfos.Sort(sortLastLoginDate);
	}

	/**
	 * ソート方法のゲッタ、セッタ
	 */
	public SortMode ModeS
	{
		get { return modeS; }
		set { modeS = value; }
	}

	/**
	 * ソート（最終ログイン日時）
	 */
	private int sortLastLoginDate(ListItemInfo x, ListItemInfo y)
	{
		FriendListItemInfo xInfo = x as FriendListItemInfo;
		FriendListItemInfo yInfo = y as FriendListItemInfo;
		FriendData.Info xfInfo = xInfo.FriendInfo;
		FriendData.Info yfInfo = yInfo.FriendInfo;

		// Infos without a FriendInfo sort ahead of all others in both modes.
		if (null == xfInfo && null == yfInfo) {
			return 0;
		}
		else if (null == xfInfo) {
			return -1;
		}
		else if (null == yfInfo) {
			return 1;
		}

		// In ascending mode, entries without a date come first, then older logins, and two undated
		// entries fall back to nickname order. For example, logins at 10:00 and 12:00 give a
		// negative result, which keeps 10:00 first.
		if (ModeS == SortMode.ascending_e)
		{
			// 両方日付が無い場合は名前で対戦する.
			if( xfInfo.lastLoginDate == null && yfInfo.lastLoginDate == null) {
				if( xfInfo.nickname != null && yfInfo.nickname != null) {
					return xfInfo.nickname.CompareTo(yfInfo.nickname);
				}
				return 0;
			}
			// xに無い場合は-1、yに無い場合は1を返す.
			else if( xfInfo.lastLoginDate == null) {
				return -1;
			}
			else if( yfInfo.lastLoginDate == null) {
				return 1;
			}
			DateTime xDt = xfInfo.lastLoginDate.LocalTime();
			return xDt.CompareTo(yfInfo.lastLoginDate.LocalTime());
		}
		else
		{
			// 両方日付が無い場合は名前で対戦する.
			if( xfInfo.lastLoginDate == null && yfInfo.lastLoginDate == null) {
				// Descending mode swaps the operands throughout: undated entries sort last,
				// nicknames run in reverse, and a 12:00 login comes before 10:00.
				if( yfInfo.nickname != null && xfInfo.nickname != null) {
					return yfInfo.nickname.CompareTo(xfInfo.nickname);
				}
				return 0;
			}
			// xに無い場合は1、yに無い場合は-1を返す.
			else if( xfInfo.lastLoginDate == null) {
				return 1;
			}
			else if( yfInfo.lastLoginDate == null) {
				return -1;
			}
			return yfInfo.lastLoginDate.LocalTime().CompareTo(xfInfo.lastLoginDate.LocalTime());
		}
	}

	/**
	 * リストアイテムのデータ更新
	 */
	private void friendItemInfoUpdate(ListItemInfo itemInfo, bool order)
	{
		FriendListItem listItem = null;
		FriendListItemInfo friendInfo = itemInfo as FriendListItemInfo;
		if (null != friendInfo) {
			if (order) {
				// order chooses which end to search from: true takes the first recyclable cell and
				// false takes the last.
				listItem = listItems.Find(obj => {
					return obj.CanBeRecycled;
				}) as FriendListItem;
			} else {
				listItem = listItems.FindLast(obj => {
					return obj.CanBeRecycled;
				}) as FriendListItem;
			}

			// フレンドのリスト作成
			if (null != _createListItem && null == listItem && CheckListItemNum()) {
				// A new cell is made only when none is recyclable, a factory is set and fewer than
				// 15 cells exist; otherwise the info stays unbound.
				listItem = _createListItem();
			}

			if (listItem != null) {
				listItem.ItemInfo = friendInfo;
			}
		}
	}

	/**
	 * リストハンドラ
	 */
	protected override void listHandleAwake(){
		listView.name = "FriendListView";
	}
	protected override void listHandleUpdate(){
	}
	protected override void listHandleDestroy(){
	}

	/**
	 * responcePacketデータ解析
	 */
	protected override void responcePacket(PacketBase.Result resultCode, string result_data)
	{
		switch (resultCode)
		{
		case PacketBase.Result.success_e:
			// The decoded list is kept for getFriendList and is also passed to
			// FriendData.SetFriendData.
			friendList = Server.JsonDecode<FriendData.List>(result_data);
			FriendData.SetFriendData(friendList);
			status = PacketBase.Status.complete_e;
			break;
		case PacketBase.Result.same_version_e:
			// same_version_e completes without decoding, which leaves friendList as it was.
			status = PacketBase.Status.complete_e;
			break;
		default:
			status = PacketBase.Status.error_e;
			break;
		}
	}

	/**
	 * リスト表示高さを取得
	 */
	private int getViewRangeHeight(int itemNum)
	{
		// セルのマージンをプロパティから適用
		int cellMargin = 0;
		ResourceManager rm = Singleton<ResourceManager>.GetInstance();
		GameObject obj = rm.LoadObject("Prefabs/UI/", "FriendListViewProperty") as GameObject;
		FriendListViewProperty prop = obj.GetComponent<FriendListViewProperty>() ;
		// With a margin of 10 and 15 items, the range is (130 + 10) * 15 = 2100.
		cellMargin = prop._cellMargin;

		// リストのセル高さ×要素数
		return (cellHeight + cellMargin) * itemNum;
	}
}
