/*
 * Names an arena list entry by its arena Name, or empty without info.
 */
using UnityEngine;

public class PvPArenaListItemInfo : EventListItemInfoBase<ObneRix.Event.PvP.PvPArenaInfo>
{
    public override string InfoName
    {
        get
        {
            return (null == itemInfo) ? string.Empty : itemInfo.Name;
        }
    }
}
