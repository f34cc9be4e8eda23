/*
 * Names an opponent list entry by its nickname, or empty without info.
 */
using UnityEngine;

public class OpponentListItemInfo : EventListItemInfoBase<ObneRix.Event.PvP.OpponentInfo>
{
    public override string InfoName
    {
        get
        {
            return (null == itemInfo) ? string.Empty : itemInfo.nickname;
        }
    }
}
