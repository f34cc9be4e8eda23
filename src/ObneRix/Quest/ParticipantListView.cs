namespace ObneRix.Quest {
/// <summary>
/// Raid participant list: largest damage first, ranks 1 to 3 given by damage (ties share a rank
/// and push the next one down).
/// </summary>
public class ParticipantListView : RaidListViewBase {
	public override void execSort() {
		listItemInfos.Sort( sortByDamage );

		int count	= listItemInfos.Count;
		int index	= 0;
		for( int rank = 1; rank <= 3 && index < count; ) {
			ParticipantListItemInfo	info	= getInfo( index++ );
			if( null == info ) {
				break;
			}
			info.Rank	= rank;
			int	same	= 1;
			while( ( index < count ) && ( null != getInfo( index ) ) && ( info.TotalDamage == getInfo( index ).TotalDamage ) ) {
				getInfo( index++ ).Rank	= rank;
				++same;
			}
			rank	+= same;
		}
		// 4位以下は順位なし
		for( ; index < count; ++index ) {
			ParticipantListItemInfo	info	= getInfo( index );
			if( null != info ) {
				info.Rank	= 0;
			}
		}

		base.execSort();
	}

	private ParticipantListItemInfo getInfo( int index ) {
		if( ( 0 > index ) || ( index >= listItemInfos.Count ) ) {
			return null;
		}
		return listItemInfos[index] as ParticipantListItemInfo;
	}

	/// <summary>
	/// Larger damage first, entries without info last.
	/// </summary>
	private int sortByDamage( ListItemInfo x, ListItemInfo y ) {
		ParticipantListItemInfo	left	= x as ParticipantListItemInfo;
		ParticipantListItemInfo	right	= y as ParticipantListItemInfo;
		bool	hasLeft		= ( null != left ) && ( null != left.Info );
		bool	hasRight	= ( null != right ) && ( null != right.Info );
		if( !hasLeft || !hasRight ) {
			return ( hasLeft == hasRight ) ? 0 : ( hasLeft ? -1 : 1 );
		}
		return right.TotalDamage.CompareTo( left.TotalDamage );
	}
}
}
