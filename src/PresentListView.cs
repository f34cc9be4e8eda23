/*
 * Fetches the friend list and shows it as present-sending cells, reusing existing PresentListItem
 * objects. loadPresentListReq posts the friend list request, and responcePacket stores the result
 * through FriendData.SetFriendData without keeping a local copy. setFriendListViewRange sizes the
 * view for 15 rows and installs presentItemInfoUpdate. That method binds each friend info to a
 * recyclable cell and never creates new cells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * PresentListViewクラス
 */
public class PresentListView : ListViewBase
{
	private const int cellHeight = 130; // リストのセルの高さ
	/// <summary>
	/// Fixes the view height at 15 rows and the free-slot check at 15 cells.
	/// </summary>
	private const int listItemMax = 15; // リストアイテムの最大数

	/**
	 * friend_list_req送信
	 */
	public void loadPresentListReq()
	{
		InitPacket();
		post("GetFriendList", false, false, null, false);
		status = PacketBase.Status.waiting_e;
	}

	/**
	 * リストアイテムの配置をし直すためのメソッド
	 */
	public void repositionItem()
	{
		// セルのマージンをプロパティから適用
		int cellMargin = 0;
		ResourceManager rm = Singleton<ResourceManager>.GetInstance();
		GameObject obj = rm.CreateObject("Prefabs/UI/", "PresentListViewProperty");
		PresentListViewProperty prop = obj.GetComponent<PresentListViewProperty>() ;
		cellMargin = prop._cellMargin;
		// The temporary property instance is destroyed after its margin is copied.
		UnityEngine.Object.Destroy(obj);

		repositionItemInfo (cellHeight + cellMargin);
	}

	/**
	 * フレンドリスト専用のリスト個数によってRangeを設定する
	 */
	public void setFriendListViewRange()
	{
		setViewRange(getViewRangeHeight(listItemMax), presentItemInfoUpdate);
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
	public PresentListItem getEmptyListItem() {
		if (null != listItems) {
			return listItems.Find(obj => {
				PresentListItem item = obj as PresentListItem;
				// Returns the first PresentListItem with no info bound, or null when none is free
				// or no list exists.
				return (null == item) ? false : (item.ItemInfo == null) ;
			}) as PresentListItem;
		}
		return null;
	}

	/**
	 * リストアイテムの数
	 */
	public bool CheckListItemNum() {
		if (null != listItems) {
			// True when there are fewer than 15 cells or when no list exists.
			return (listItems.Count < listItemMax) ;
		}
		return true;
	}

	/**
	 * リストアイテムのデータ更新
	 */
	private void presentItemInfoUpdate(ListItemInfo itemInfo, bool order)
	{
		PresentListItem listItem = null;
		FriendListItemInfo presentInfo = itemInfo as FriendListItemInfo;
		if (null != presentInfo) {
			// true searches from the front for a recyclable cell and false from the back; when
			// none is free, the info stays unbound.
			if (order){
				listItem = listItems.Find(obj => {
					return obj.CanBeRecycled;
				}) as PresentListItem;
			} else {
				listItem = listItems.FindLast(obj => {
					return obj.CanBeRecycled;
				}) as PresentListItem;
			}
			if (listItem != null) {
				listItem.ItemInfo = presentInfo;
			}
		}
	}

	/**
	 * リストハンドラ
	 */
	protected override void listHandleAwake(){
		listView.name = "PresentListView";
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
			FriendData.List details = Server.JsonDecode<FriendData.List>(result_data);
			FriendData.SetFriendData(details);
			status = PacketBase.Status.complete_e;
			break;
		case PacketBase.Result.same_version_e:
			// same_version_e completes without decoding a new list.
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
		// With a margin of 10, the 15-row range is (130 + 10) * 15 = 2100.
		cellMargin = prop._cellMargin;

		// リストのセル高さ×要素数
		return (cellHeight + cellMargin) * itemNum;
	}
}
