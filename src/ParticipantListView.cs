/// <summary>
/// Sorts participant rows by total damage, highest first, with null entries last, then gives rank
/// badges to the top places before the base sort runs. Tied damage shares one rank and the
/// following rank is skipped. For damages 500, 500, 300, 200, the first two get rank 1 and the
/// third gets rank 3. The loop ends once rank passes 3, so the fourth row is left unassigned. With
/// three-way ties at the top, only those three are ranked.
/// </summary>
public class ParticipantListView : EventListViewBase {

	public override void execSort() {

		int count	= listItemInfos.Count;

		listItemInfos.Sort( sortByDamage );

		if( 0 < count ) {
			int rank	= 1;
			int	index	= 0;
			for( rank = 1; rank <= 3; ++rank ) {
				ParticipantListItemInfo	info = getInfo( index++ );
				if( null == info ) {
					break;
				}
				info.Rank = rank;

				ulong	damage	= info.TotalDamage;
				int		diff	= 0;
				while( (index < count) && (damage == getInfo(index).TotalDamage) ) {
					info = getInfo( index++ );
					info.Rank = rank;
					++diff;
				}
				rank	+= diff;
			}
		}

		base.execSort();
	}


	private ParticipantListItemInfo getInfo(int index) { 
		if( 0 > index ) {
			return null;
		}
		if( index >= listItemInfos.Count ) {
			return null;
		}	
		return listItemInfos[index] as ParticipantListItemInfo;
	}

	private int sortByDamage(ListItemInfo left, ListItemInfo right) {
		ParticipantListItemInfo	leftInfo	= left as ParticipantListItemInfo;
		ParticipantListItemInfo	rightInfo	= right as ParticipantListItemInfo;
		if( (null == leftInfo) && (null == rightInfo) ) {
			return 0;
		}
		if( null == rightInfo ) {
			return -1;
		}
		if( null == leftInfo ) {
			return 1;
		}

		ObneRix.Event.Raid.ParticipantInfo	leftRaid	= leftInfo.ItemInfo;
		ObneRix.Event.Raid.ParticipantInfo	rightRaid	= rightInfo.ItemInfo;
		if( (null == leftRaid) && (null == rightRaid) ) {
			return 0;
		}
		if( null == rightRaid ) {
			return -1;
		}
		if( null == leftRaid ) {
			return 1;
		}
		
		if( leftRaid.totalDamage == rightRaid.totalDamage ) {
			return 0;
		}
		if( leftRaid.totalDamage >= rightRaid.totalDamage ) {
			return -1;
		}

		return 1;
	}
}
