/*
 * Lays out special-quest list entries top to bottom in rows of cellHeight, with optional top and
 * bottom margin widgets. Entries are sorted by questOrder, highest first. Each frame it advances
 * SpecialQuestListItem's shared timer by a quarter of the frame time.
 */
using UnityEngine;

public class SpecialQuestListView : EventListViewBase
{
    protected const  int   cellHeight               = 246;
    protected const  int   listItemMax              = 8;
    protected const  float ALPHA_SWITCH_SPEED       = 0.25f;

    /// <summary>
    /// ソート実行
    /// </summary>
    override public void execSort()
    {
        int margin = getCellHeightMargin();
        listItemInfos.Sort(sortByOrder);
        repositionItemInfo(cellHeight + margin);
    }
    /// <summary>
    /// アイテム再配置
    /// </summary>
    override public void repositionItem()
    {
        int margin = getCellHeightMargin();
        repositionItemInfo(cellHeight + margin);
    }
    /// <summary>
    /// レイアウト再配置
    /// </summary>
    /// <param name="ch">行幅</param>
    public void repositionItemInfo(int ch)
    {
        // Y位置算出
        float posY = 0.0f;
        float marginH = 0.0f;
        Vector3 pos = Vector3.zero;
        // The top margin sits at y 0, and its widget's y scale becomes the offset added to every
        // item.
        if (marginTop != null && marginTop.VisibleWidget != null)
        {
            // フレームからの高さを取得
            marginH = marginTop.VisibleWidget.cachedTransform.localScale.y;
            // 配置
            pos.y = (-posY);
            marginTop.transform.localPosition = pos;
        }

        for (int i = 0, size = listItemInfos.Count; i < size; i++)
        {
            // Example: with marginH 20, item 2 sits at y = -(2*246+20) = -512.
            posY = (i * cellHeight + marginH);
            pos.y = (-posY);
            listItemInfos[i].LocalPosition = pos;
        }
        if (marginBottom != null && marginBottom.VisibleWidget != null)
        {
            // The bottom margin goes one row below the last item. Three items with marginH 20 put
            // it at -758; with no items it sits at -246.
            posY += cellHeight;
            pos.y = (-posY);
            marginBottom.transform.localPosition = pos;
        }
   }

    /// <summary>
    /// 一覧ハンドラ更新
    /// </summary>
    override protected void listHandleUpdate()
    {
        SpecialQuestListItem.ProceedDelta(Time.deltaTime * ALPHA_SWITCH_SPEED);
    }

    /// <summary>
    /// ソート(表示順序)
    /// </summary>
    protected int sortByOrder(ListItemInfo x, ListItemInfo y)
    {
        QuestData.Info xInfo = (x as SpecialQuestListItemInfo).ItemInfo;
        QuestData.Info yInfo = (y as SpecialQuestListItemInfo).ItemInfo;

        // 比較(null含む)
        int result;
        // Nulls are ordered by sortComparisonNullCheck. Otherwise y minus x sorts by descending
        // order; for example, orders 3 and 5 give 2, so the quest with order 5 comes first.
        if (sortComparisonNullCheck(xInfo, yInfo, out result) == false)
        {
            // 表示順序で比較する(降順)
            result = yInfo.questOrder - xInfo.questOrder;
        }
        return result;
    }
}
