/*
 * Lays out and scrolls a ranking list whose item infos wrap RankingUser records. InsertMargin
 * shifts each item down by the total spaceHeight of the users above it, then moves the bottom
 * margin object by the full total. MoveToCenterWithGameuserId finds an item through
 * FindItemInfoWithGameuserId and scrolls it to the middle of the clip area. Cell spacing is the
 * quest list prefab's margin plus a fixed allowance for the rank sprite.
 */
using UnityEngine;

/// <summary>
/// イベントランキングリスト ビュー
/// </summary>
public class EventRankingListView : EventListViewBase
{
    public const int RANK_SPRITE_BASE_HEIGHT = 24;

    public void InsertMargin()
    {
        int space = 0;
        foreach (EventListItemInfoBase<ObneRix.Event.RankingUser> itemInfo in listItemInfos)
        {
            if (itemInfo == null) { continue; }

            ObneRix.Event.RankingUser info = itemInfo.ItemInfo;
            if (info == null) { continue; }

            // The offset is applied before this user's height is added, so the first item keeps
            // its place. With heights 10 and 20, the first item moves 0, the second moves -10, and
            // marginBottom moves -30.
            itemInfo.AddOffsetY(space);

            space -= info.spaceHeight;
        }

        if (marginBottom != null)
        {
            Transform tt = marginBottom.transform;
            Vector3 pos  = tt.localPosition;
            pos.y += space;
            tt.localPosition = pos;
        }
    }

    public bool MoveToCenterWithGameuserId(string gameuserId)
    {
        EventListItemInfoBase<ObneRix.Event.RankingUser> find_item = this.FindItemInfoWithGameuserId(gameuserId);
        Vector3 vec = this.ScrollPosition;
        if (find_item == null ||
            null == this.DragPanel)
        {
            return false;
        }

        // clipRange.w is taken as the visible height of the panel.
        float pos_y = this.clipRange.w;

        // Centers the item: for an item at y -500 and a clip height of 400, the scroll y becomes
        // 500 - 200 = 300. A negative result means the item already lies in the upper half of the
        // first screen, so the scroll is left alone and false is returned.
        vec.y = -find_item.LocalPosition.y - pos_y * 0.5f;
        if (vec.y < 0f)
        {
            return false;
        }

        this.ScrollPosition = vec;
        // After the jump, the scrollbars are refreshed and the position is clamped to the content
        // bounds, so items near the end may stop short of center.
        this.DragPanel.UpdateScrollbars(true);
        this.DragPanel.RestrictWithinBounds(true);
        return true;
    }

    public EventListItemInfoBase<ObneRix.Event.RankingUser> FindItemInfoWithGameuserId(string gameuserId)
    {
        if (null == this.listItemInfos)
        {
            return null;
        }

        foreach (EventListItemInfoBase<ObneRix.Event.RankingUser> item in this.listItemInfos)
        {
            ObneRix.Event.RankingUser user_data = item.ItemInfo;
            if (user_data == null) { continue; }

            // The first item whose user id matches wins. Items without user data are skipped.
            if (gameuserId == user_data.gameuserId)
            {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// セル間マージン算出
    /// </summary>
    /// <returns>ランク表示分を含めたマージン</returns>
    protected override int getCellHeightMargin()
    {
        ResourceManager resourceManager = Singleton<ResourceManager>.GetInstance();
        GameObject propertyObj = resourceManager.LoadObject("Prefabs/UI/Quest/", "QuestListViewProperty") as GameObject;
        QuestListViewProperty property = propertyObj.GetComponent<QuestListViewProperty>();
        int cellMargin = property._cellMargin;
        // For example, a prefab margin of 8 gives 8 + 24 = 32 between cells.
        return cellMargin + RANK_SPRITE_BASE_HEIGHT;
    }
}
