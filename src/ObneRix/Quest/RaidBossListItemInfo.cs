using static ObneRix.Event.Raid;

namespace ObneRix.Quest {
/// <summary>
/// Raid list entry for one boss (boss list and history). The key is the boss's real id as a string.
/// </summary>
public class RaidBossListItemInfo : RaidListItemInfoBase {
	public override string InfoName {
		get { return ( null == Info ) ? string.Empty : Info.raidBossRealId.ToString(); }
	}

	public RaidBossInfo Info {
		get { return GetInfo<RaidBossInfo>(); }
		set { ItemInfo = value; }
	}
}
}
