/*
 * Shows one raid participant as a list row. AwakeItem looks up the child widgets and builds the
 * avatar and leader-monster frames once. SetInfo repaints them for whichever participant the row
 * is given, so a reused row changes only through SetInfo. The rank comes from the row's
 * ParticipantListItemInfo, and long presses on the avatar or monster frame go to the matching
 * selection delegate.
 */
using UnityEngine;
using ObneRix.Event;
using static ObneRix.Event.Raid;

namespace ObneRix.Quest {
/// <summary>
/// Raid list row for one participant: name, total damage, avatar, leader monster, discoverer and
/// MVP icons, and the rank plate (top three, or "you" for the local player's own row).
/// </summary>
public class ParticipantListItem : RaidListItemBase {
	private const int MAX_ICON_STATUS = 2;

	private UISprite		baseSpr		= null;
	private UILabel			nameLabel	= null;
	private UILabel			damageLabel	= null;
	private UISprite		rankSpr		= null;
	private UISprite[]		iconStatus	= new UISprite[MAX_ICON_STATUS];
	private AvatarFrame		avatarFrame	= null;
	private MonsterFrame	monsterFrame	= null;
	private ParticipantInfo	partInfo	= null;

	//-----------------------------------------------------
	protected override void AwakeItem() {
		createDragObject();
		baseSpr		= findComponent<UISprite>( "background" );
		nameLabel	= findComponent<UILabel>( "name" );
		damageLabel	= findComponent<UILabel>( "damage" );
		rankSpr		= findComponent<UISprite>( "rank_base" );
		if( null != rankSpr ) {
			// The rank plate and both status icons start hidden; SetInfo and setRank turn on only
			// the ones that apply.
			rankSpr.enabled	= false;
		}
		for( int i = 0; i < MAX_ICON_STATUS; ++i ) {
			iconStatus[i]	= findComponent<UISprite>( string.Format( "icon_status{0}", i + 1 ) );
			if( null != iconStatus[i] ) {
				iconStatus[i].enabled	= false;
			}
		}

		avatarFrame	= createAvatarFrame( "PlayerFrame_node" );
		if( null != avatarFrame ) {
			avatarFrame.ActiveButton	= true;
		}
		// EventEnabled is switched on only around createMonsterFrame and off again right after;
		// RaidBossListItem wraps its boss frame the same way.
		MonsterFrame.EventEnabled = true;
		monsterFrame	= createMonsterFrame( "MonsterFrame_node" );
		if( null != monsterFrame ) {
			monsterFrame.FrameViewMode	= MonsterFrame.ViewMode.helper_e;
			monsterFrame.ActiveButton	= true;
		}
		MonsterFrame.EventEnabled = false;

		// Long presses anywhere on the row reach itemLongPressDelegate, which decides what to do
		// by the pressed object's name.
		createButtonMessage<ImageButton>( gameObject, null, itemLongPressDelegate );
	}
	//-----------------------------------------------------
	protected override void DestroyItem() {
	}
	//-----------------------------------------------------
	public override UIWidget VisibleWidget {
		get { return baseSpr; }
	}
	//-----------------------------------------------------
	public ParticipantInfo Info {
		get { return partInfo; }
		set { SetInfo( value ); }
	}
	//-----------------------------------------------------
	public override object GetInfo() {
		return partInfo;
	}
	//-----------------------------------------------------
	public override void SetInfo( object info ) {
		partInfo	= info as ParticipantInfo;
		if( null == partInfo ) {
			// A null or non-ParticipantInfo value clears partInfo but leaves the widgets showing
			// the previous participant.
			return;
		}

		UserMonsterData.InitMonsterInfo( partInfo.leader );

		if( null != nameLabel ) {
			nameLabel.text	= partInfo.nickname;
		}
		if( null != damageLabel ) {
			// Shown with thousands separators and squeezed horizontally when wider than 126; for
			// example, 98765 becomes "98,765".
			Utility.SetLabelCommaSeparatedNumString( damageLabel, partInfo.totalDamage, 126, null );
		}
		if( null != avatarFrame ) {
			avatarFrame.AvatarId	= (uint)partInfo.avatarId;
		}
		if( null != monsterFrame ) {
			monsterFrame.Info	= partInfo.leader;
		}

		// 発見者とMVPはそれぞれ別に点く
		ParticipantFlags	pFlag	= (ParticipantFlags)partInfo.flag;
		if( null != iconStatus[0] ) {
			// Each bit is tested on its own, so a flag with both Discoverer_e and MVP_e set lights
			// both icons.
			iconStatus[0].enabled	= ( ParticipantFlags.Discoverer_e == ( pFlag & ParticipantFlags.Discoverer_e ) );
		}
		if( null != iconStatus[1] ) {
			iconStatus[1].enabled	= ( ParticipantFlags.MVP_e == ( pFlag & ParticipantFlags.MVP_e ) );
		}

		ParticipantListItemInfo	listInfo	= ItemInfo as ParticipantListItemInfo;
		// Without a ParticipantListItemInfo the rank is 0, which falls to setRank's default case.
		int	rank	= ( null != listInfo ) ? listInfo.Rank : 0;
		setRank( rank, partInfo.gameuserId == SystemData.Account.gameuser_id );
	}
	//-----------------------------------------------------
	/// <summary>
	/// 1位から3位は順位の色、それ以外は自分の行だけ "color_you".
	/// </summary>
	private void setRank( int rank, bool isMine ) {
		if( null == rankSpr ) {
			return;
		}
		// The top three ranks win over the own-row check. Rank 2 on the player's row shows
		// "color_2nd"; rank 5 shows "color_you" on the player's row and nothing on other rows.
		switch( rank ) {
		case 1:	rankSpr.spriteName	= "color_1st";	rankSpr.enabled	= true;	break;
		case 2:	rankSpr.spriteName	= "color_2nd";	rankSpr.enabled	= true;	break;
		case 3:	rankSpr.spriteName	= "color_3rd";	rankSpr.enabled	= true;	break;
		default:
			rankSpr.spriteName	= "color_you";
			rankSpr.enabled		= isMine;
			break;
		}
	}
	//-----------------------------------------------------
	private bool itemLongPressDelegate( UIMessage instance, object obj ) {
		ListViewItem.EventHandler	action	= null;
		if( "AvatarFrame" == instance.name ) {
			action	= avatarSelDelegate;
		}
		else if( "MonsterFrame" == instance.name ) {
			action	= monsterSelDelegate;
		}
		// Any other pressed object returns false without playing the sound.
		if( null == action ) {
			return false;
		}
		SoundManager.PlaySE( SoundManager.SEID.ok_e );
		// The row itself is passed as the second argument, so the delegate can read Info from it.
		return action( instance, this );
	}
}
}
