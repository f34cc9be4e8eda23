/*
 * Holds a RankingUser as list item info. InfoName gives its gameuserId, or an empty string when
 * nothing is stored, and Info reads it back through GetInfo.
 */
using UnityEngine;
using ObneRix.Event;

//=============================================================================
// class RankingListItemInfo :
//=============================================================================
public class RankingListItemInfo : RaidListItemInfoBase
{
	//-----------------------------------------------------
	public override string InfoName {
		get{ return ( null != itemInfo ) ? Info.gameuserId : string.Empty; }
	}
	//-----------------------------------------------------
	public RankingUser Info {
		get{ return GetInfo<RankingUser>(); }
		set{ itemInfo = value; }
	}
}
