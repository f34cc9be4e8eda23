using static ObneRix.Event.Raid;

namespace ObneRix.Quest {
/// <summary>
/// Raid list entry for one participant, with the rank ParticipantListView.execSort gives it
/// (1 to 3, or 0 outside the top three).
/// </summary>
public class ParticipantListItemInfo : RaidListItemInfoBase {
	private int rank;

	public override string InfoName {
		get { return ( null == Info ) ? string.Empty : Info.gameuserId; }
	}

	public ParticipantInfo Info {
		get { return GetInfo<ParticipantInfo>(); }
		set { ItemInfo = value; }
	}

	public int Rank {
		get { return rank; }
		set { rank = value; }
	}

	/// <summary>
	/// 0 when no info is set, so an empty entry sorts as zero damage.
	/// </summary>
	public ulong TotalDamage {
		get { return ( null == Info ) ? 0 : Info.totalDamage; }
	}
}
}
