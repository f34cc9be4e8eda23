/*
 * Lists PvP arenas sorted by each arena's order field, ascending, and lays them out again after
 * sorting.
 */
using System;
using UnityEngine;

public class PvPArenaListView : EventListViewBase
{
#region // @Override Methods

    /// <summary>
    /// 一覧表示前に任意の方法でソートを行います。
    /// </summary>
	public override void execSort()
	{
        // Sorts only when a list exists, then repositions with 120 plus the cell margin; e.g. a
        // margin of 8 passes 128.
        int cellHeightMargin = getCellHeightMargin();
        if (null != listItemInfos)
        {
            listItemInfos.Sort(sortByOrder);
        }
        repositionItemInfo(120 + cellHeightMargin);
    }

#endregion // @Override Methods

	protected override void listHandleAwake()
    {
    }

    protected override void listHandleDestroy()
    {
    }

#region // @Sort Methods

    /// <summary>
    /// Null wrappers or infos are ordered by sortComparisonNullCheck; otherwise the smaller order
    /// comes first, e.g. order 2 against 5 returns -1, and equal orders return 0.
    /// </summary>
    private int sortByOrder(ListItemInfo x, ListItemInfo y)
    {
        PvPArenaListItemInfo itemInfox = x as PvPArenaListItemInfo;
        PvPArenaListItemInfo itemInfoy = y as PvPArenaListItemInfo;

        int comparison = 0;
        if (sortComparisonNullCheck(itemInfox, itemInfoy, out comparison))
        {
            return comparison;
        }

        ObneRix.Event.PvP.PvPArenaInfo infox = itemInfox.ItemInfo;
        ObneRix.Event.PvP.PvPArenaInfo infoy = itemInfoy.ItemInfo;

        if (sortComparisonNullCheck(infox, infoy, out comparison))
        {
            return comparison;
        }

        if (infox.order == infoy.order)
        {
            return 0;
        }
        return (infox.order < infoy.order) ? -1 : 1;
    }

#endregion // @Sort Methods

}
