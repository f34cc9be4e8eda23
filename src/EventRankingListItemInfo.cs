/// <summary>
/// イベントランキングリスト アイテム情報
/// </summary>
public class EventRankingListItemInfo : EventListItemInfoBase<ObneRix.Event.RankingUser>
{
    public override string InfoName
    {
        // Yields the ranked user's gameuserId as this item's name, or an empty string while no
        // user record is attached.
        get { return (itemInfo == null) ? string.Empty : itemInfo.gameuserId; }
    }
}
