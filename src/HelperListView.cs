/*
 * A list view for helpers. It loads the helper list from the server, and it reuses or creates up
 * to 10 HelperListItem rows for the entries on screen. loadHelperListReq posts "GetHelperList".
 * responcePacket then stores the decoded data and sets the status, and IsLoading stays true until
 * that reply arrives. Row height is 130 plus a margin read from a prefab on every call.
 */
using UnityEngine;

public class HelperListView : ListViewBase
{
    //1つのセルの絶対サイズ：高さ130
    private const int cellHeight = 130;

    //最大数
    private const int listItemMax = 10;

    public delegate HelperListItem CreateListItem();

    private HelperData.Data helperData = null;
    private bool isLoading = false;

	// インスタンス作成コールバック
	private CreateListItem _createListItem = null;

    public HelperListView()
        : base()
    {
    }

    public bool IsLoading
    {
        get { return isLoading; }
    }

    // ヘルパー一覧取得
    public void loadHelperListReq()
    {
        InitPacket();
        isLoading = true;
        // The status is set to waiting after the post call.
        post("GetHelperList", false, false, null, false);
        status = PacketBase.Status.waiting_e;
    }

    //要素の位置更新 再読み込み時 Start〜
    public void repositionItem()
    {
        int cellHeightMargin = getCellHeightMargin();
        repositionItemInfo(cellHeight + cellHeightMargin);
    }

    // ListView初期化（リスト描画範囲・オブジェクト更新コールバック設定)
    public void setHelperListViewRange(CreateListItem createItemFunc = null)
    {
        _createListItem = createItemFunc;

        setViewRange(getViewRangeHeight(listItemMax), helperItemInfoUpdate);
    }

	// アイテム全削除
	public void ResetListItems()
	{
		removeItemAll();
	}

	// 使用すべきListItemを返します。新規作成されるときは、設定されていない
	// ListItemを探し利用している。
	public HelperListItem getEmptyListItem()
	{
		return (listItems != null) ? (listItems.Find(obj => (((obj as HelperListItem) != null) && ((obj as HelperListItem).ItemInfo == null))) as HelperListItem) : null;
	}

	public bool CheckListItemNum()
    {
		// True while fewer than 10 rows exist, or when no row list exists yet.
		return (listItems != null) ? (listItems.Count < listItemMax) : true;
    }

    // ヘルパーデータを取得
    public HelperData.Info GetHelperInfoWithIndex(int index)
    {
        if (listItemInfos == null) { return null; }
        if (index < 0 || listItemInfos.Count <= index) { return null; }

        HelperListItemInfo itemInfo = listItemInfos[index] as HelperListItemInfo;
        return (itemInfo != null) ? itemInfo.HelperInfo : null;
    }

    // ヘルパー一覧情報を取得
    public HelperData.Info[] getHelperList()
    {
        // Returns the data from the last successful load. It is null if no load has succeeded yet.
        return helperData.helperList;
    }

    private void helperItemInfoUpdate(ListItemInfo itemInfo, bool order)
    {
        HelperListItem resultListItem = null;
        HelperListItemInfo helperListItemInfo = itemInfo as HelperListItemInfo;
        if (helperListItemInfo != null)
        {
            if (order)
            {
                // When order is true the first recyclable row is reused; when false, the last one.
                resultListItem = listItems.Find(
                    obj => obj.CanBeRecycled) as HelperListItem;
            }
            else
            {
				resultListItem = listItems.FindLast(
                    obj => obj.CanBeRecycled) as HelperListItem;
            }
            // A new row is created only when a creation callback was given, no row is free and
            // fewer than 10 rows exist. Otherwise the entry stays without a row.
            if ((_createListItem != null) && (resultListItem == null) && CheckListItemNum()) {
                resultListItem = _createListItem();
            }
            if (resultListItem != null) {
                resultListItem.ItemInfo = helperListItemInfo;
            }
        }
    }

    protected override void listHandleAwake()
    {
        listView.name = "HelperListView";
    }

    protected override void listHandleDestroy()
    {
    }

    protected override void responcePacket(PacketBase.Result resultCode, string result_data)
    {
        switch (resultCode)
        {
            case PacketBase.Result.success_e:
                helperData = Server.JsonDecode<HelperData.Data>(result_data);
                HelperData.SetHelperData(helperData);
                status = PacketBase.Status.complete_e;
                break;
            // The same version keeps the previously loaded helperData and still counts as
            // complete.
            case PacketBase.Result.same_version_e:
                status = PacketBase.Status.complete_e;
                break;
            default:
                status = PacketBase.Status.error_e;
                break;
        }

        isLoading = false;
    }

    // リスト全体の高さを取得
    private int getViewRangeHeight(int itemNum)
    {
        int cellHeightMargin = getCellHeightMargin();

        //画像数から描画する高さを決める
        return (cellHeight + cellHeightMargin) * itemNum;
    }

    // セル間隔を取得
    private int getCellHeightMargin()
    {
        int cellMargin = 0;

        ResourceManager rm = Singleton<ResourceManager>.GetInstance();
        // The margin is read from the FriendListViewProperty component on the
        // "FriendListViewProperty" prefab under Prefabs/UI/, loaded again on each call.
        GameObject obj = rm.LoadObject("Prefabs/UI/", "FriendListViewProperty") as GameObject;
        FriendListViewProperty test = obj.GetComponent<FriendListViewProperty>();
        cellMargin = test._cellMargin;
        obj = null;
        return cellMargin;
    }

}
