/*
 * Sorts raid boss rows by one of two modes and then lays them out. byDiscoverDateTime_e puts the
 * newest start date first. byDiscovererFinish_e puts the player's own discoveries first, then
 * bosses whose restHp is not exactly 1, then those not yet joined. In both modes, rows without
 * info go last.
 */
using System;
using static ObneRix.Event.Raid;

public class RaidBossListView : EventListViewBase {

	public enum SortMode {
		byDiscoverDateTime_e	= 0,
		byDiscovererFinish_e
	}

	
	public SortMode	sortMode { get; set;	}


	public override void execSort() {
		Comparison<ListItemInfo>	compare	= null;
		switch( sortMode ) {
		case SortMode.byDiscoverDateTime_e:		compare = sortByDiscoverDateTime;	break;
		case SortMode.byDiscovererFinish_e:		compare = sortByDiscovererFinish;	break;
		default:																break;
		}
		
		if( null != compare ) {
			listItemInfos.Sort( compare );
		}
		
		// Rows are repositioned using 120 plus the cell height margin, whichever sort mode ran.
		int i = getCellHeightMargin();
		repositionItemInfo(120 + i);
	}

	protected override void listHandleAwake() {
		return;
	}
	protected override void listHandleDestroy() {
		return;
	}


	private int sortByDiscoverDateTime(ListItemInfo x, ListItemInfo y) {
		RaidBossListItemInfo	leftInfo	= x as RaidBossListItemInfo;
		RaidBossListItemInfo	rightInfo	= y as RaidBossListItemInfo;
		if( (null == leftInfo) && (null == rightInfo) ) {
			return 0;
		}
		if( null == rightInfo ) {
			return -1;
		}
		if( null == leftInfo ) {
			return 1;
		}

		RaidBossInfo	leftRaid	= leftInfo.ItemInfo;
		RaidBossInfo	rightRaid	= rightInfo.ItemInfo;
		if( (null == leftRaid) && (null == rightRaid) ) {
			return 0;
		}
		if( null == rightRaid ) {
			return -1;
		}
		if( null == leftRaid ) {
			return 1;
		}
		
		DateTime	leftTime	= leftRaid.startDate.Parse();
		DateTime	rightTime	= rightRaid.startDate.Parse();
		TimeSpan	diff		= leftTime - rightTime;

		// Negates the seconds difference to sort in descending order; for example, a left start 60
		// seconds newer gives -60, so it comes first.
		return -1 * (int)diff.TotalSeconds;	// 降順
	}

	/// <summary>
	/// Each comparison runs only when the one before it ties: discovery first, then rest HP, then
	/// participation.
	/// </summary>
	private int sortByDiscovererFinish(ListItemInfo x, ListItemInfo y) {
		int	result;
		RaidBossListItemInfo	leftInfo	= x as RaidBossListItemInfo;
		RaidBossListItemInfo	rightInfo	= y as RaidBossListItemInfo;
		if( sortComparisonNullCheck( leftInfo, rightInfo, out result ) ) {
			return result;
		}

		RaidBossInfo	leftRaid	= leftInfo.ItemInfo;
		RaidBossInfo	rightRaid	= rightInfo.ItemInfo;
		if( sortComparisonNullCheck( leftRaid, rightRaid, out result ) ) {
			return result;
		}
	
		result = comparisonByDiscovery( leftRaid, rightRaid );
		if( 0 != result ) {
			return result;
		}

		result = comparisonByRestHP( leftRaid, rightRaid );
		if( 0 == result ) {
			result = comparisonByParticipate( leftRaid, rightRaid );
		}
		return result;
	}

	private int comparisonByDiscovery( RaidBossInfo x, RaidBossInfo y ) {
		int		result	= 0;
		if( x.IsDiscoverer != y.IsDiscoverer ) {
			// The discoverer's boss sorts before others.
			result = (false == x.IsDiscoverer) ? 1 : -1;
		}
		return result;
	}
	private int comparisonByParticipate( RaidBossInfo x, RaidBossInfo y ) {
		int		result	= 0;
		if( x.participateFlag != y.participateFlag ) {
			// A boss not yet joined sorts before one already joined.
			result = (false == x.participateFlag) ? -1 : 1;
		}
		return result;
	}
	private int comparisonByRestHP( RaidBossInfo x, RaidBossInfo y ) {
		int	result = 0;
		// A restHp of exactly 1 sorts after any other value; two such bosses tie.
		if( (1 == x.restHp) && (1 == y.restHp) ) {
			result	= 0;
		} else if( 1 == x.restHp ) {
			result	= 1;
		} else if( 1 == y.restHp ) {
			result	= -1;
		}
		return result;
	}
}
