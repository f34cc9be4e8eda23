/*
 * Fetches a quest's clear user list from the server and shows it in a list of recycled rows.
 * loadClearUserListReq posts the request for the mission set through MissonInfo. responcePacket
 * decodes the reply, stores it and sets status to complete or error. setClearUserListViewRange
 * sizes the view for ten rows and registers clearUserItemInfoUpdate, which binds each entry to a
 * free row or a newly created one.
 */
using UnityEngine;
using System;

public class ClearUserListView : ListViewBase
{

	/// <summary>
	/// Base row height before the margin from the property prefab is added.
	/// </summary>
	const int		cellHeight	= 130; 
	const int		listItemMax	= 10;		//リストビューアイテムの最大数
	
	public delegate ClearUserListItem CreateListItem();

	//クリアユーザー情報を受け取るデータクラス
	ClearUserData.Data	clearUserData;

	//リストビューアイテムを作る時に使う
	CreateListItem			_createListItem = null;
	
	/// <summary>
	/// データを取得中かどうか
	/// </summary>
	bool isLoading = false;
	public bool IsLoading
	{
		get{ return isLoading; }
	}
	
	/// <summary>
	/// サーバー問い合わせをおこなう際は必ず設定します
	/// </summary>
	MissionData.Info missionInfo;
	public MissionData.Info MissonInfo
	{
		get{ return missionInfo; }
		set{ missionInfo = value; }
	}

	//クリアユーザー情報の取得始めに呼び出します
	public void loadClearUserListReq(){
		InitPacket();

		// Without a mission the request is posted with no quest or mission parameters.
		if (missionInfo != null)
		{
			SetParam("quest_id", missionInfo.questId);
			SetParam("mission_id", missionInfo.missionId);
		}
		post("GetQuestClearUserList");
		status = Status.waiting_e;
	}
	
    public void repositionItem()
    {
        int cellMargin = getCellHeightMargin();
        // Row pitch is cellHeight plus the prefab margin; for example, a margin of 10 gives 140.
        repositionItemInfo(cellHeight + cellMargin);
    }

    private int getViewRangeHeight(int itemNum)
    {
        int cellMargin = getCellHeightMargin();
        // With listItemMax at 10 and a margin of 10 this gives 1400.
        return (cellHeight + cellMargin) * itemNum;
    }

    private int getCellHeightMargin()
    {
        int cellMargin = 0;

        ResourceManager resourceMgr = Singleton<ResourceManager>.GetInstance();

        // The property prefab is loaded on every call, and it must exist and carry
        // ClearUserListViewProperty for the margin to be read.
        GameObject resource = resourceMgr.LoadObject("Prefabs/UI/", "ClearUserListViewProperty") as GameObject;

        ClearUserListViewProperty cellHeightSetting = resource.GetComponent<ClearUserListViewProperty>();

        cellMargin = cellHeightSetting._cellMargin;

        resource = null;

        return cellMargin;
    }
	
	public void setClearUserListViewRange(CreateListItem createItemFunc = null)
	{
		_createListItem = createItemFunc;
		setViewRange(getViewRangeHeight(listItemMax), new ItemInfoUpdate(clearUserItemInfoUpdate));
	}
	
	public void ResetListItems()
	{
		removeItemAll();
	}

	public ClearUserListItem getEmptyListItem()
	{
		// An empty row is one whose ItemInfo is null; rows of other types never match.
		return (listItems != null) ? listItems.Find(obj => {
			ClearUserListItem item = obj as ClearUserListItem;
			return (item == null) ? false : item.ItemInfo == null;
		}) as ClearUserListItem : null;
	}
	public bool CheckListItemNum()
	{
		// Returns true when no row list exists yet, so creating a row is still allowed.
		return (listItems != null) ? listItems.Count < listItemMax : true;
	}

	public ClearUserData.Info[] getClearUserList()
	{
		// Stays null until a successful reply has been decoded in responcePacket.
		return clearUserData.userList;
	}

	/// <summary>
	/// When order is true the first recyclable row is picked, otherwise the last. A new row is
	/// created only when none is recyclable, a factory was given and fewer than ten rows exist;
	/// otherwise the entry stays without a row. Entries that are not ClearUserListItemInfo are
	/// ignored.
	/// </summary>
	void clearUserItemInfoUpdate(ListItemInfo itemInfo, bool order)
	{
		ClearUserListItem freeListItem = null;
		ClearUserListItemInfo clearUserListItemInfo = itemInfo as ClearUserListItemInfo;
		if( null != clearUserListItemInfo ) {
			if( order ){
				freeListItem = listItems.Find(obj => obj.CanBeRecycled) as ClearUserListItem;
			}
			else{
				freeListItem = listItems.FindLast(obj => obj.CanBeRecycled) as ClearUserListItem;
			}

			if(_createListItem != null 
			   && freeListItem == null
			   && CheckListItemNum()
			   )
			{
				freeListItem = _createListItem();
			}

			if (null != freeListItem)
			{
				freeListItem.ItemInfo = clearUserListItemInfo;
			}
		}
	}
	//ビューが生成される時に呼ばれます
	protected override void listHandleAwake()
	{
		listView.name = "ClearUserListView";
	}
	
	//ビューが開放される時に呼ばれます
	protected override void listHandleDestroy()
	{
	}

	//パケットからの返事を受け取るメソッド待ち受け
	protected override void responcePacket(PacketBase.Result resultCode, string result_data)
	{
		switch ((Result)resultCode) {
		case Result.success_e:
			// The decoded list is kept here and also handed to ClearUserData.
			clearUserData = Server.JsonDecode<ClearUserData.Data>(result_data);
			ClearUserData.SetClearUserData(clearUserData);
			status = Status.complete_e;
			break;
		default:
			status = Status.error_e;
			break;
		}
		
		// Cleared whatever the result.
		isLoading = false;
	}
}
