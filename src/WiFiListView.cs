/*
 * Holds the per-row data for the WiFi menu's lobby and player lists and binds that data to
 * reusable row widgets. WiFiListItemInfo is filled from a lobby record or a player record through
 * its write-only LobbyData and PlayerData properties. Each of these first resets the row with
 * Clear and then derives IsEnabled. setListViewRange registers listItemInfoUpdate as the view's
 * binding callback. That callback reuses a recyclable WiFiListItemBase or creates one through the
 * stored factory delegate, up to 20 widgets. ClearUsedFlag and RemoveUnusedItem together drop
 * every row whose IsUsed flag was not set back to true between the two calls.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// WiFiメニュー シーン専用リストビュー.
/// </summary>
public class WiFiListItemInfo : ListItemInfo {

	#region Property
	/// <summary> enbleであるか</summary>
	public bool IsEnabled {
		get; set;
	}
	/// <summary> ロビー名</summary>
	public string LobbyName {
		get; set;
	}
	/// <summary> GameUserId</summary>
	public string GameuserId {
		get; set;
	}
	/// <summary> Nickname</summary>
	public string Nickname {
		get; set;
	}
	/// <summary> AvaterId</summary>
	public uint AvatarId {
		get; set;
	}
	/// <summary> MonsterId</summary>
	public uint MonsterId {
		get; set;
	}
	/// <summary> 状態</summary>
	public int State {
		get {
			return _state;
		}
		set {
			_state = value;
		}
	}
	int _state;

	/// <summary> 使用中であるか</summary>
	public bool IsUsed {
		get; set;
	}

	/// <summary> 待ち部屋名</summary>
	public string RoomName {
		get; set;
	}
	/// <summary> 最大ユーザ数</summary>
	public int MaxPlayer {
		get; set;
	}
	/// <summary> ユーザ数</summary>
	public int NumPlayer {
		get; set;
	}
	/// <summary> 再生中であるか</summary>
	public bool IsPlaying {
		get; set;
	}
	/// <summary> ホストであるか</summary>
	public bool IsHost {
		get; set;
	}
	/// <summary> 自分であるか</summary>
	public bool IsMyself {
		get; set;
	}
	/// <summary> ハンデ（相性の良さ）レベル</summary>
	public int Handicap {
		get; set;
	}
	#endregion

	#region Method
	/// <summary>リストアイテム更新</summary>
	public void UpdateContents() {
		//プロパティ全更新
		WiFiListItemBase _listItem = ListItem as WiFiListItemBase;
		// Rows not currently bound to a WiFiListItemBase widget are skipped, whether no widget is
		// assigned or the widget is another type.
		if( null == _listItem ) {
			return;
		}
		_listItem.UpdateContents();
	}
	// clear
	public void Clear() {
		// Resets the displayed values but leaves IsUsed, IsPlaying, IsHost and IsMyself untouched,
		// so a reused info keeps its role flags and its used mark.
		LobbyName = string.Empty;
		GameuserId = string.Empty;
		Nickname = string.Empty;
		AvatarId = 0U;
		MonsterId = 0U;
		Handicap = 0;
		RoomName = string.Empty;
		MaxPlayer = 0;
		NumPlayer = 0;
		State = 0;
		IsEnabled = false;
	}
	#endregion

	#region ProperyAsMethod
	// ロビーデータ
	public MultiPlayLobby.LobbyData LobbyData {
		set {
			// Resets first, so a null record leaves an empty, disabled row rather than values from
			// the previous lobby.
			Clear();
			if( null == value ) {
				return;
			}
			this.LobbyName = value.lobbyName;
			this.GameuserId = value.hostGamePlayerId;
			this.Nickname = value.hostNickname;
			this.AvatarId = ( uint )value.hostAvatarId;
			this.MonsterId = ( uint )value.hostMonsterId;
			this.MaxPlayer = value.maxPlayer;
			this.NumPlayer = value.numPlayer;
			this.State = value.state;

			// プレイ中は使えない
			this.IsPlaying = !(0 == value.state);
			// 部屋に入れない時（満員、プレイ中）
			this.IsEnabled = ( false == IsPlaying && value.numPlayer < value.maxPlayer );
		}
	}
	// プレイヤーデータ
	public MultiPlayLobby.LobbyPlayerData PlayerData {
		set {
			// Clear does not reset IsMyself or IsHost, so callers must set those flags before
			// assigning PlayerData for the check below to see them.
			Clear();
			if( null == value ) {
				return;
			}
			this.GameuserId = value.playerId;
			this.Nickname = value.nickname;
			this.AvatarId = ( uint )value.avatarId;
			this.MonsterId = ( uint )value.monsterId;
			this.State = value.state;

			// The own row or the host row stays enabled for any state up to 2, including 0 and
			// negative values. Other players' rows are enabled only in state 1.
			if( IsMyself || IsHost ) {
				this.IsEnabled = ( 2 >= value.state ); // 1:参加中, 2:観戦中
			} else {
				this.IsEnabled = ( 1 == value.state ); // 1:参加中
			}
		}
	}
	#endregion
};

/// <summary>
/// WiFiメニュー シーン専用リストビュー.
/// </summary>
public class WiFiListView : ListViewBase
{
	#region Constant
	/// <summary>
	/// Each row is 144 units tall and at most 20 row widgets are created, so the default view range
	/// is 144 × 20 = 2880.
	/// </summary>
	protected const int CELL_HEIGHT = 144;
	protected const int LIST_ITEM_MAX = 20;
	#endregion

	#region Type
	// メッセージアイテム生成
	public delegate WiFiListItemBase CreateListItem(WiFiListView listView);
	#endregion

	#region Field
	// リストアイテム生成Function
	protected CreateListItem createListItemDelegate = null;
	#endregion

	#region Method

	/// <summary>
	/// Both sorting entry points only re-lay the infos at the fixed 144-unit cell pitch.
	/// </summary>
	public override void execSort() {
		repositionItemInfo(CELL_HEIGHT);
	}

	/// <summary>
	/// 並び替え.
	/// </summary>
	public void repositionItem() {
		repositionItemInfo(CELL_HEIGHT);
	}

	/// <summary>
	/// リストビュー範囲の設定.
	/// </summary>
	/// <param name="createItemFunc">項目を生成する関数.</param>
	public void setListViewRange(CreateListItem createItemFunc = null) {
		// 範囲の高さはセルの大きさを使用して求める.
		createListItemDelegate = createItemFunc;
		// The range height comes from the virtual getViewRangeHeight, so subclasses can change it,
		// and listItemInfoUpdate becomes the callback that binds infos to widgets. With no
		// factory, rows are shown only on widgets already in listItems.
		setViewRange(this.getViewRangeHeight(LIST_ITEM_MAX), listItemInfoUpdate);
	}

	/// <summary>
	///  リストアイテム数チェック
	/// </summary>
	public bool CheckListItemNum() {
		// Counts widgets, not infos. Returns true while fewer than 20 widgets exist, or when the
		// widget list has not been created yet.
		if(listItems != null) {
			return listItems.Count < LIST_ITEM_MAX;
		} else {
			return true;
		}
	}

	/// <summary>
	///  空行、差分行Margin調整
	/// </summary>
	/// <param name="sizeX">横比率</param>
	/// <param name="sizeY">縦比率</param>
	public void SetMarginSize(float sizeX, float sizeY) {
		// Applies the same scale to the top and bottom margin widgets, keeping z at 1; either
		// margin may be absent.
		MarginListItem item = marginTop;
		if(null != item) {
			item.widgetScale = new Vector3( sizeX, sizeY, 1.0f );
		}
		item = marginBottom;
		if(null != item) {
			item.widgetScale = new Vector3( sizeX, sizeY, 1.0f );
		}
	}
	#endregion

	#region PropertyAsAccessor
	/// <summary> リストアイテム情報 </summary>
	public WiFiListItemInfo this[int index] {
		get {
			// Returns null rather than throwing for a missing list, an out-of-range index, or an
			// entry that is not a WiFiListItemInfo. Only the range case is logged.
			if( null == listItemInfos ) {
				return null;
			}
			if( index < 0 ||listItemInfos.Count <= index ) {
				Debug.LogError("Out of range:{index = {0}, count = {1}", index, listItemInfos.Count);
				return null;
			}
			return listItemInfos[index] as WiFiListItemInfo;
		}
	}
	#endregion

	//=====================================================================//
	// WiFiListView固有の機能
	//=====================================================================//

	#region WiFiListView Method

	/// <summary> 全てのアイテムを未使用に設定 </summary>
	public void ClearUsedFlag() {
		// Unlike the indexer, this assumes listItemInfos exists; null entries are skipped.
		foreach( WiFiListItemInfo wifiInfo in listItemInfos ) {
			if( null == wifiInfo ) {
				continue;
			}
			wifiInfo.IsUsed = false;
		}
	}
	/// <summary> 未使用のアイテムを削除 </summary>
	public bool RemoveUnusedItem() {
		WiFiListItemInfo item;
		bool removedFlag = false;

		// Walks from the end so that removing an entry does not shift the indices still to be
		// visited. For example, with used flags [true, false, false], index 2 and then index 1 are
		// removed and true is returned.
		for( int i = listItemInfos.Count - 1; 0 <= i; --i ) {
			item = listItemInfos[ i ] as WiFiListItemInfo;
			if( null != item && false == item.IsUsed ) {
				removeItemInfo( listItemInfos[i] );
				removedFlag = true;
			}
		}
		return removedFlag;
	}
	/// <summary> 指定アイテム取得 </summary>
	/// <param name="itemInfoName">アイテム名</param>
	public WiFiListItemInfo GetItemInfo(string itemInfoName) {
		// Returns the first info whose itemName matches, or null when nothing matches or the match
		// is another info type.
		return listItemInfos.Find(
			i=> { return ( itemInfoName == i.itemName ); } ) as WiFiListItemInfo;
	}
	protected override void listHandleDestroy()
	{
		// must be override.
	}
	#endregion

	//=====================================================================//
	// enumerator
	//=====================================================================//
	#region Enumerator
	public IEnumerator GetEnumerator() {
		// A public GetEnumerator lets callers iterate the view's infos with foreach directly.
		return listItemInfos.GetEnumerator();
	}

	#endregion

	#region Binding

	private void listItemInfoUpdate(ListItemInfo itemInfo, bool order) {
		WiFiListItemBase _listItem = null;
		//minを基準にする為に見つかるまで前からが(0 < maxY)、見つかるまで後ろから削除(0 >= maxY).
		if(null != itemInfo) {
			// order picks the search direction: the first recyclable widget from the front when
			// true, the last one from the back when false.
			if(order) {
				_listItem = listItems.Find(
					obj=> { return obj.CanBeRecycled; } ) as WiFiListItemBase;
			}
			else {
				_listItem = listItems.FindLast(
					obj=> { return obj.CanBeRecycled; } ) as WiFiListItemBase;
			}
			// A new widget is made only when nothing can be recycled, a factory is set and fewer
			// than 20 widgets exist. InitContents runs once on it, with the info that caused its
			// creation. While 20 widgets are all busy, the info stays unbound.
			if(null != createListItemDelegate && null == _listItem) {
				if(CheckListItemNum()) {
					_listItem = createListItemDelegate(this);
					// 固定Inforamation作成
					if( null != _listItem ) {
						_listItem.InitContents( itemInfo as WiFiListItemInfo );
					}
				}
			}
			// コンテンツ更新
			if( null != _listItem ) {
				// Recycled and newly created widgets alike receive the info here, which is how a
				// widget switches to showing another row.
				_listItem.ItemInfo = itemInfo as WiFiListItemInfo;
			}
		}
	}

	/// <summary>
	/// Height for itemNum rows; for example, 20 rows give 2880.
	/// </summary>
	protected virtual int getViewRangeHeight(int itemNum) {
		return (CELL_HEIGHT * itemNum);
	}
	#endregion
}
