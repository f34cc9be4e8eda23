/*
 * Holds the helper data for one list entry; the list view assigns it to a HelperListItem row.
 */
using UnityEngine;

/**
 * ListViewの表示オブジェクトデータクラス
 * 　リストビューはこのデータクラスを利用してItemInfo、ListItemの更新を行う
 */
public class HelperListItemInfo : ListItemInfo
{
    private HelperData.Info hInfo = null;

    public HelperListItemInfo()
        : base()
    {
    }

    public HelperData.Info HelperInfo
    {
        get { return hInfo; }
        set { hInfo = value; }
    }
}
