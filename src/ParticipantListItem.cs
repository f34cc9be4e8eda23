/*
 * Displays one raid participant row with nickname, total damage, avatar, leader monster and two
 * status icons. It also shows a rank badge, or highlights the current player's own row when no
 * rank is set. updateItemContents reads the ParticipantInfo bound to the row and the
 * ParticipantListItemInfo that carries the rank assigned by ParticipantListView.
 */
using UnityEngine;
using static ObneRix.Event.Raid;

public class ParticipantListItem : EventListItemBase {

	private const int MAX_ICON_STATUS = 2;

	private UILabel damageLabel;
	private UISprite rankSpr;
	private	ParticipantInfo partInfo	= null;
	private UISprite[]			iconStatus	= new UISprite[MAX_ICON_STATUS];


	/// <summary>
	/// Finds the rank badge and status icons and hides them all, so a row shows nothing until
	/// updateItemContents lights what applies.
	/// </summary>
	protected override void postAwakeItem() {
		damageLabel	= findComponent<UILabel>("damage");
		rankSpr		= findComponent<UISprite>("rank_base");
		if( null != rankSpr ) {
			rankSpr.enabled	= false;
		}
		for( int i = 0; i < MAX_ICON_STATUS; ++i ) {
			// The icons are found by the names icon_status1 and icon_status2.
			iconStatus[i]	= findComponent<UISprite>(string.Format( "icon_status{0}", i+1 ));
			iconStatus[i].enabled	= false;
		}
		createButtonMessage<ImageButton>( base.gameObject, null, itemLongPressDelegate );
	}


	protected override void updateItemContents() {
		partInfo = getInfo<ParticipantInfo>();
		if( null == partInfo ) {
			return;
		}

		// Initialises the leader monster data before it is handed to the monster frame below.
		UserMonsterData.InitMonsterInfo( partInfo.leader );		

		setNameLabel( partInfo.nickname, 0f );
		setLabelCommaSeparated( damageLabel, partInfo.totalDamage, 126, null );

		if( null != avatarFrame )
			avatarFrame.AvatarId	= (uint)partInfo.avatarId;

		if( null != monsterFrame )
			monsterFrame.Info	= partInfo.leader;

		// Icon 0 shows the Discoverer_e flag and icon 1 the MVP_e flag; each is tested on its
		// own, so both can be lit at once.
		if( null != iconStatus ) {
			ParticipantFlags	pFlag	= (ParticipantFlags)partInfo.flag;
			iconStatus[0].enabled	= (ParticipantFlags.Discoverer_e == (pFlag & ParticipantFlags.Discoverer_e));
			iconStatus[1].enabled	= (ParticipantFlags.MVP_e == (pFlag & ParticipantFlags.MVP_e));
		}

		ParticipantListItemInfo _itemInfo	= itemInfo as ParticipantListItemInfo;
		if( null != _itemInfo ) {
			// A positive rank from ParticipantListView sets a medal badge. An unranked row reuses
			// the badge as "color_you" only when its game user id matches the logged-in account.
			if( 0 < _itemInfo.Rank ) {
				Rank	= _itemInfo.Rank;
			} else if( null != rankSpr ) {
				if( partInfo.gameuserId == SystemData.Account.gameuser_id ) {
					rankSpr.enabled	= true;
					rankSpr.spriteName	= "color_you";
				} else {
					rankSpr.enabled	= false;
				}
			}
		}
	}


		
	public	ParticipantInfo	Info {
		get { return getInfo<ParticipantInfo>(); }
		set { setInfo<ParticipantInfo>(value); }
	}

	/// <summary>
	/// Ranks 1 to 3 pick the gold, silver or bronze badge sprite; any other value hides the badge.
	/// </summary>
	public int Rank {
		set {
			if( null != rankSpr ) {
				rankSpr.enabled	= true;
				switch( value ) {
				case 1:	rankSpr.spriteName	= "color_1st";	break;
				case 2:	rankSpr.spriteName	= "color_2nd";	break;
				case 3:	rankSpr.spriteName	= "color_3rd";	break;
				default:
					rankSpr.enabled	= false;
					break;
				}
			}
		}
	}
}
