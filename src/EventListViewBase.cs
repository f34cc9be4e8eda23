/*
 * Provides a fixed-height, recycling list view for event screens on top of ListViewBase. The row
 * pitch is the constant 120 plus a margin read from a QuestListViewProperty component on a loaded
 * prefab. The visible range is that pitch times 10. Callers first call setListViewRange with a
 * factory delegate. The base then calls listItemInfoUpdate for each item info it lays out, which
 * reuses a recyclable item or asks the factory for a new one while fewer than 10 exist. execSort
 * and repositionItem both lay out the item infos again at the same pitch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//  イベント汎用ListViewBase
public class EventListViewBase : ListViewBase
{
    // 新しいリストビューはテクスチャベースなので、セルの高さは固定になります。
    protected const int cellHeight = 120;       // リストビューアイテムの高さ
    /// <summary>
    /// Caps how many item instances listItemInfoUpdate will create, and sets the view height to
    /// this many rows; with a margin of 0 the height is 120 * 10 = 1200.
    /// </summary>
    protected const int listItemMax = 10;       // 表示上ヒットするアイテム数
    // リストビューアイテム作成用のデリゲート
    public delegate EventListItemBase CreateListItem(EventListViewBase listView);
    /// <summary>
    /// Set by setListViewRange; while null, listItemInfoUpdate only reuses existing items and never
    /// creates new ones.
    /// </summary>
    protected CreateListItem createListItemDelegate;

    //===================================================================
    // ListViewBase実装
    //===================================================================

    //------------------------------------------
    // ソート
    //------------------------------------------
    public override void execSort()
    {
        int addMargin = getCellHeightMargin();
        // The pitch handed to repositionItemInfo is cell height plus margin, e.g. 120 + 8 = 128
        // per row.
        repositionItemInfo(cellHeight + addMargin);
    }

    /// <summary>
    /// Same relayout as execSort, callable from outside; used after item infos are inserted or
    /// removed directly.
    /// </summary>
    public virtual void repositionItem()
    {
        int addMargin = getCellHeightMargin();
        // ItemInfoから再構築
        repositionItemInfo(cellHeight + addMargin);
    }


    //------------------------------------------
    // リストの表示範囲をセット
    //------------------------------------------
    public void setListViewRange(CreateListItem createItemFunc = null)
    {
        // デリゲートを更新
        createListItemDelegate = createItemFunc;
        // リストの表示範囲を設定
        setViewRange(getViewRangeHeight(listItemMax), listItemInfoUpdate);
    }
    // リストアイテムの数がMAXかどうか
    public bool CheckListItemNum()
    {
        // Returns true while the count is still below the cap, so true means another item may be
        // created; a null item list counts as room available.
        if (listItems != null)
            return listItems.Count < listItemMax;
        else
            return true;
    }

    //------------------------------------------
    // リストのサイズの設定
    //------------------------------------------
    public void SetMarginSize(float sizeX, float sizeY)
    {
        MarginListItem marginItem = null;

        // Top and bottom margin items get the same scale with Z fixed at 1; either one may be null
        // and is then skipped.
        marginItem = marginTop;
        if (null != marginItem) {
            marginItem.widgetScale = new Vector3(sizeX, sizeY, 1f);
        }

        marginItem = marginBottom;
        if (null != marginItem) {
            marginItem.widgetScale = new Vector3(sizeX, sizeY, 1f);
        }
    }

    //===================================================================
    // ListViewBaseの拡張
    //===================================================================

    //------------------------------------------
    // リストの解体
    //------------------------------------------
    protected override void listHandleDestroy()
    {
    }
    public IEnumerator GetEnumerator()
    {
        // Enumerates the item infos (layout data), not the item instances.
        return listItemInfos.GetEnumerator();
    }

    //===================================================================
    // 内部処理
    //===================================================================

    //------------------------------------------
    // ListItemInfoの計算が走った時にListItemのインスタンスを更新するデリゲート内部処理
    //------------------------------------------
    private void listItemInfoUpdate(ListItemInfo itemInfo, bool order)
    {
        EventListItemBase tmpItem = null;
        // A null info is ignored, leaving every item untouched.
        if (itemInfo != null)
        {
            // 順方向か、逆方向か
            if (order)
            {
                // A true order takes the first recyclable item from the front of the list, and
                // false takes the last one from the back.
                tmpItem = listItems.Find((ListViewItem obj) => { return obj.CanBeRecycled; }) as EventListItemBase;
            }
            else
            {
                tmpItem = listItems.FindLast((ListViewItem obj) => { return obj.CanBeRecycled; }) as EventListItemBase;
            }

            // デリゲートがあるときのみ新規作成（非同期にする時のための布石）
            // リストアイテムの数がMAXでない時のみ新規作成
            if (createListItemDelegate != null && tmpItem == null && CheckListItemNum())
            {
                // リストに追加はデリゲートの中で行う
                tmpItem = createListItemDelegate(this);
            }

            // With no recyclable item and no creation allowed (no delegate, or already at 10
            // items), the info stays without an instance.
            if (tmpItem != null)
            {
                // Assigning ItemInfo binds the reused or newly created item to this data.
                tmpItem.ItemInfo = itemInfo;
            }
        }
    }

    //------------------------------------------
    // プロパティから、リストビューアイテムのマージン値を取得（定型的な取得方法ではないので、よしなに置き換えて）
    //------------------------------------------
    protected virtual int getCellHeightMargin()
    {
        int margin = 0;

        // The prefab is loaded through the ResourceManager singleton on every call, and the margin
        // is its component's _cellMargin field.
        ResourceManager instance = Singleton<ResourceManager>.GetInstance();
        GameObject loadObject = instance.LoadObject("Prefabs/UI/Quest/", "QuestListViewProperty") as GameObject;

        QuestListViewProperty componet = loadObject.GetComponent<QuestListViewProperty>();

        margin = componet._cellMargin;

        loadObject = null;

        return margin;
    }

    //------------------------------------------
    // リストビューの表示高さを取得
    //------------------------------------------
    protected virtual int getViewRangeHeight(int itemNum)
    {
        int addMargin = getCellHeightMargin();

        // For example, with a margin of 8 and itemNum 10 the height is (120 + 8) * 10 = 1280.
        return (cellHeight + addMargin) * itemNum;
    }
}
