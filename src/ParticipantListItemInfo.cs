/*
 * Wraps a raid participant for the list, keyed by game user id, with total damage (0 when empty)
 * and an assignable rank.
 */
using static ObneRix.Event.Raid;


public class ParticipantListItemInfo : EventListItemInfoBase<ParticipantInfo> {

	private int rank;

	public override string InfoName {
		get {
			return (null == itemInfo) ? string.Empty : itemInfo.gameuserId;
		}
	}

	public int Rank {
		get { return rank; }
		set { rank = value; }
	}

	public ulong TotalDamage {
		get { return (null == itemInfo) ? 0 : itemInfo.totalDamage; }
	}
}
