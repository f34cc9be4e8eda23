/*
 * Shows one lobby row in the WiFi menu: the room name, the player count and, when the lobby cannot
 * be joined, the reason.
 */
using UnityEngine;

/// <summary>
/// WiFiメニュー シーン専用アイテム(子部屋選択画面).
/// </summary>
public class WiFiLobbyListItem : WiFiListItemBase
{
	#region Field
	protected UILabel lobbyNameLabel	= null;	// 子部屋名
	protected UILabel playerNumLabel	= null;	// 参加人数
	#endregion

	protected override void postAwakeItem() {
		// Labels are looked up under Node_lobby once after wake-up. If the node is missing, both
		// stay null and are skipped when the contents update.
		Transform node = cachedTrs.Find("Node_lobby");
		if( null != node ) {
			lobbyNameLabel	= findComponent<UILabel>(node, "Label_lobbyName");
			playerNumLabel	= findComponent<UILabel>(node, "Label_playerNum");
		}
	}
	protected override void updateItemContents() {
		WiFiListItemInfo _info = itemInfo as WiFiListItemInfo;
		if ( null == _info ) {
			return;
		}

		// 接続不可の状態
		if( null != collider && collider.enabled != _info.IsEnabled ) {
			collider.enabled = _info.IsEnabled;
		}
		if( false == _info.IsEnabled ) {
			string msg = string.Empty;
			// Full is checked before playing, so a full lobby that is also in play shows the limit
			// message. If neither applies, the label is set to empty.
			if( _info.NumPlayer >= _info.MaxPlayer ) {
				msg = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.WiFiMenuLib, "couldNotJoinRoomByLimit");
			} else if( 0 != _info.State ) {
				msg = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.WiFiMenuLib, "couldNotJoinRoomByPlaying");
			}
			setLabel( notAvailableLabel, msg );
		}

		if( null != lobbyNameLabel ) {
			setLabel( lobbyNameLabel, _info.RoomName );
		}

		if( null != playerNumLabel ) {
			// Shown as count/max, for example 3/4.
			setLabel( playerNumLabel, string.Format( "{0}/{1}", _info.NumPlayer, _info.MaxPlayer ) );
		}
	}

}
