/*
 * Lays out quest rows: execSort orders them with sortByOrder and then repositions them at a fixed
 * pitch of cellHeight plus a margin read from a prefab.
 */
using UnityEngine;

public class QuestListView : ListViewBase
{
    #region public members

    public bool IsLoading { get { return this.isLoading; } }

    /// <summary>
    /// Gets the margin by instantiating the QuestListViewProperty prefab, reading _cellMargin and
    /// destroying the instance, so a margin of 10 puts rows 130 units apart.
    /// </summary>
    public override void execSort()
    {
        this.listItems.Sort(this.sortByOrder);

        int cellMargin = 0;
        var resManager = Singleton<ResourceManager>.GetInstance();
        GameObject propertyObj = resManager.CreateObject("Prefabs/UI/Quest/", "QuestListViewProperty");
        var prop = propertyObj.GetComponent<QuestListViewProperty>();
        cellMargin = prop._cellMargin;
        Destroy(propertyObj);

        this.repositionItem(cellHeight + cellMargin);
    }

    #endregion // public members


    #region override methods

    protected override void listHandleAwake()
    {
        this.listView.name = "QuestListView";
    }

    protected override void listHandleDestroy()
    {
    }

    #endregion // override methods


    #region private members

    private const int cellHeight = 120;
    private bool isLoading = false;
    
    /// <summary>
    /// Higher questOrder sorts first, and items without QuestInfo go last. For example, x with
    /// order 5 against y with order 2 returns -3, which puts x first.
    /// </summary>
    int sortByOrder(ListViewItem x, ListViewItem y)
    {
        var xItem = x as QuestListItem;
        var yItem = y as QuestListItem;
        QuestData.Info xInfo = xItem.QuestInfo;
        QuestData.Info yInfo = yItem.QuestInfo;
        
        if (xInfo == null && yInfo == null)
        {
            return 0;
        }

        if (yInfo == null)
        {
            return -1;
        }

        if (xInfo == null)
        {
            return 1;
        }

        return yInfo.questOrder - xInfo.questOrder;
    }

    #endregion private members
}
