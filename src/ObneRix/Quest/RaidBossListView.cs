using System;
using static ObneRix.Event.Raid;

namespace ObneRix.Quest {
/// <summary>
/// Raid boss list (bosses still open and the history): newest discovery first.
/// </summary>
public class RaidBossListView : RaidListViewBase {
	public override void execSort() {
		listItemInfos.Sort( sortByDiscoverDateTime );
		base.execSort();
	}

	/// <summary>
	/// Newest start date first; entries without info go last.
	/// </summary>
	private int sortByDiscoverDateTime( ListItemInfo x, ListItemInfo y ) {
		RaidBossInfo	left	= ( x is RaidBossListItemInfo ) ? ( (RaidBossListItemInfo)x ).Info : null;
		RaidBossInfo	right	= ( y is RaidBossListItemInfo ) ? ( (RaidBossListItemInfo)y ).Info : null;
		if( ( null == left ) && ( null == right ) ) {
			return 0;
		}
		if( null == right ) {
			return -1;
		}
		if( null == left ) {
			return 1;
		}
		return right.startDate.Parse().CompareTo( left.startDate.Parse() );	// 降順
	}
}
}
