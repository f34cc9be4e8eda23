/*
 * Shows one ranking entry: nickname, rank, score, avatar and leader monster, plus marks for the
 * local player and the top three. AwakeItem looks up the child widgets and builds the frames once.
 * SetInfo then fills them from a RankingUser and ends by handing the rank to the Rank setter.
 * GameuserId is static and shared by every row, so it must be set before SetInfo for the local
 * player's row to be highlighted. Long presses on the avatar or monster frame play a sound and
 * forward to the matching selection delegate.
 */
using System;
using ObneRix.Event;

namespace ObneRix.Quest {
public class RankingListItem : RaidListItemBase {
	private enum StatusPos {
		up_e = 0,
		down_e,
		max_e,
	}

	private UISprite baseSpr;
	private UILabel nameLabel;
	private UILabel rankingLabel;
	private UILabel scoreLabel;
	private UILabel scoreLabelString;
	private UISprite plateSpr;
	/// <summary>
	/// Two slots: icon_status1 holds the local-player mark and icon_status2 the top-three medal.
	/// </summary>
	private UISprite[] statusSpr = new UISprite[(int)StatusPos.max_e];
	private AvatarFrame avatarFrame;
	private MonsterFrame monsterFrame;
	private RankingUser userInfo = null;
	private static string my_gameuserId = null;
	//-----------------------------------------------------
	override protected void AwakeItem() {
		createDragObject();
		baseSpr = findComponent<UISprite>("background");
		nameLabel = findComponent<UILabel>("name");
		rankingLabel = findComponent<UILabel>("rank");
		scoreLabel = findComponent<UILabel>("score");
		scoreLabelString = findComponent<UILabel>("string_score");

		plateSpr = findComponent<UISprite>("rank_base");
		// 一旦非表示
		plateSpr.enabled = false;
		
		avatarFrame = createAvatarFrame("PlayerFrame_node");
		avatarFrame.ActiveButton = false;
		
		// EventEnabled is a static switch that is set only around createMonsterFrame, so only this
		// frame shows the raid (event) bonus icons; the switch is cleared again straight after.
		MonsterFrame.EventEnabled = true;
		monsterFrame = createMonsterFrame("MonsterFrame_node");
		monsterFrame.FrameViewMode = MonsterFrame.ViewMode.helper_e;
		monsterFrame.ActiveButton = true;
		MonsterFrame.EventEnabled = false;

		for( int i = 0; i < (int)StatusPos.max_e; ++i) {
			UISprite spr = findComponent<UISprite>(string.Format("icon_status{0}", i+1));
			spr.enabled = false;
			statusSpr[i] = spr;
		}
		statusSpr[(int)StatusPos.up_e].spriteName = "icon_you";
		
		this.createButtonMessage<ImageButton>( gameObject, null, itemLongPressDelegate );
	}
	//-----------------------------------------------------
	override protected void UpdateItem() {
	}
	//-----------------------------------------------------
	override protected void DestroyItem() {
	}
	//-----------------------------------------------------
	public override object GetInfo() {
		return userInfo;
	}
	//-----------------------------------------------------
	public override void SetInfo(object info) {
		// Any argument that is not a RankingUser leaves userInfo null and returns at once, so the
		// row keeps whatever earlier info drew.
		userInfo = info as RankingUser;
		if( userInfo == null ) {
			return;
		}
		
		UserMonsterData.InitMonsterInfo(userInfo.leader);

		if( nameLabel != null ) {
			nameLabel.text = userInfo.nickname;
		}
		if( rankingLabel != null ) {
			//ランキングに１以下が含まれていたら
			if (0 > userInfo.rank)
			{
				rankingLabel.text = string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "outOfRange"), 10);
				Utility.AdjustTextWidth(rankingLabel, 246f);
			}
			else
			{
				Utility.SetLabelCommaSeparatedNumString(rankingLabel, userInfo.rank, 246);
			}
			
		}
		if( scoreLabel != null ) {
			Utility.SetLabelCommaSeparatedNumString(scoreLabel, userInfo.point, 246);
			scoreLabelString.enabled = true;
		}
		
		if( avatarFrame != null ) {
			avatarFrame.AvatarId = (uint)userInfo.avatarId;
		}
		if( monsterFrame != null ) {
			monsterFrame.Info = userInfo.leader;
		}
		
		// The plate is set to the local colour here, but Rank runs after this and replaces it for
		// ranks 1 to 3. A local player ranked 2nd therefore shows color_2nd.
		if (userInfo.gameuserId == my_gameuserId) {
			plateSpr.spriteName = "color_you";
			plateSpr.enabled = true;
			
			statusSpr[(int)StatusPos.up_e].enabled = true;
		} else {
			plateSpr.enabled = false;
			
			statusSpr[(int)StatusPos.up_e].enabled = false;
		}
		Rank = userInfo.rank;
	}
	//-----------------------------------------------------
	public static string GameuserId {
		set {
			my_gameuserId = value;
		}
	}
	public RankingUser Info {
		get{ return userInfo; }
		set{ SetInfo(value); }
	}
	//-----------------------------------------------------
	public override UIWidget VisibleWidget {
		get{
			return baseSpr;
		}
	}
	public int Rank {
		set {
			if (plateSpr != null) {
				UISprite sprite = statusSpr[(int)StatusPos.down_e];
				bool flg = false;
				// Only ranks 1 to 3 touch the plate. For any other rank the medal is hidden and
				// the plate keeps what SetInfo chose: hidden, or color_you for the local player.
				switch (value) {
					case 1:
						plateSpr.spriteName = "color_1st";
						sprite.spriteName = "icon_1st";
						flg = true;
						break;
					case 2:
						plateSpr.spriteName = "color_2nd";
						sprite.spriteName = "icon_2nd";
						flg = true;
						break;
					case 3:
						plateSpr.spriteName = "color_3rd";
						sprite.spriteName = "icon_3rd";
						flg = true;
						break;
					default:
						sprite.enabled = false;
						break;
				}
				if (flg) {
					plateSpr.enabled = true;
					sprite.enabled = true;
				}
			}
		}
	}
	//-----------------------------------------------------
	bool itemLongPressDelegate(UIMessage instance, object obj) {
		// Dispatches by the pressed frame's name; any other name returns false without a sound.
		var action = (ListViewItem.EventHandler)null;
		var ret = false;
		
		if ("AvatarFrame" == instance.name) {
			action = avatarSelDelegate;
			SoundManager.PlaySE(SoundManager.SEID.ok_e);
		} else if ("MonsterFrame" == instance.name) {
			action = monsterSelDelegate;
			SoundManager.PlaySE(SoundManager.SEID.ok_e);
		}
		
		if (action != null) {
			ret = action(instance, this);
		}
		return ret;
	}
}

}
