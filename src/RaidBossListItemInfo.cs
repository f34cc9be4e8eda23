/*
 * Keys raid boss rows by raidBossRealId as a string, or empty.
 */
using static ObneRix.Event.Raid;


public class RaidBossListItemInfo : EventListItemInfoBase<RaidBossInfo> {

	public override string InfoName {
		get {
			return (null == itemInfo) ? string.Empty : ""+itemInfo.raidBossRealId;
		}
	}
}
