/*
 * Shows one player row in the WiFi menu: a frame on the local player's row, a status message
 * chosen from the player state, and a handicap star selector that only the local player can
 * change. The selector is added at wake-up and kept disabled. Each contents update enables it on
 * the own row only. There it reads touch input while the player is in state 0; otherwise it
 * mirrors the handicap stored in the row's info.
 */
using UnityEngine;

/// <summary>
/// WiFiメニュー シーン専用アイテム(プレイヤー選択画面).
/// </summary>
public class WiFiPlayerListItem : WiFiListItemBase {
	protected UISprite frameSprite;
	protected WiFiSelectHandicap handicap;

	public WiFiPlayerListItem() : base() {
	}
	/// <summary>
	/// Copies the stored handicap into the selector when the widget is first created for a row.
	/// </summary>
	public override void InitContents(WiFiListItemInfo info) {
		if(null != handicap && null != info) {
			handicap.Handicap = info.Handicap;
		}
	}

	/// <summary>
	/// Awakes the item.
	/// </summary>
	protected override void postAwakeItem() {
		// 選択枠
		frameSprite = findComponent<UISprite>(cachedTrs, "Sprite_frame");
		if(null != frameSprite) {
			frameSprite.enabled = false;
		}
		// ハンデ設定タッチパネル
		Transform node = cachedTrs.Find("Node_handicap");
		if(null != node) {
			// アマ、プロ表示
			UILabel label = findComponent<UILabel>(node, "Label_ama");
			if(null != label) {
				setLabel(label, TxtLib.getStringWithEnumWithKey(TxtLib.Lib.WiFiMenuLib, "handicapMin"));
			}
			label = findComponent<UILabel>(node, "Label_pro");
			if(null != label) {
				setLabel(label, TxtLib.getStringWithEnumWithKey(TxtLib.Lib.WiFiMenuLib, "handicapMax"));
			}
			// ハンデ選択するパネル[星５] <- 一番面積広いだろ、一旦全押しに設定
			handicap = node.gameObject.AddComponent<WiFiSelectHandicap>();
			// The selector is initialised as soon as it is added, then disabled until
			// updateItemContents finds the own row.
			handicap.CallInitialize();
			handicap.enabled = false;
		}

		// アバタータッチ　コールバック
		if(null != avatarFrame) {
			// Tapping the avatar calls iconClickDelegate; the button is only active on rows that
			// hold a player id.
			createButtonMessage<ImageButton>(avatarFrame.gameObject, iconClickDelegate); //、ホスト固定のためButtonでよし
		}
	}

	protected override void updateItemContents() {
		WiFiListItemInfo _info = itemInfo as WiFiListItemInfo;
		string msg		= string.Empty;
		string dataName = "waitingForJoin"; //参加待ち
		bool isWaiting	= false;
		if(null == _info) {
			return;
		}
		// 自分ならば表示
		frameSprite.enabled = _info.IsMyself;
		// アバター操作不可
		avatarFrame.ActiveButton = false == string.IsNullOrEmpty(_info.GameuserId);
		// An empty GameuserId marks an open slot, which keeps the waitingForJoin text. Otherwise,
		// state 0 shows waitingForReturn and allows handicap editing, states 1 and 2 show
		// waitingForStart, and any other state shows waitingForReturn without editing.
		if(false == string.IsNullOrEmpty(_info.GameuserId)) {
			// 状態更新
			switch(_info.State) {
			case 0: // 0:待機中
				dataName = "waitingForReturn"; //戻るの選択待ち
				isWaiting = true;
				break;
			case 1:
			case 2: // 1:参加中, 2:待機中
				dataName = "waitingForStart"; //対戦開始待ち
				break;
			default:
				dataName = "waitingForReturn"; //戻るの選択待ち
				break;
			};
		}

		// dataName is non-empty on every path above, so a message is always looked up.
		if(false == string.IsNullOrEmpty(dataName)) {
			msg = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.WiFiMenuLib, dataName);
		}
		setLabel(notAvailableLabel, msg);

		if(null != handicap) {
			if(handicap.enabled != _info.IsMyself) {
				handicap.enabled = _info.IsMyself;
			}
			// 自分かつアクティブで戻る選択の場合のみ更新
			if(handicap.enabled && isWaiting != false) {
				handicap.UpdateHandicap();
				_info.Handicap = handicap.Handicap;
			} else {
				handicap.Handicap = _info.Handicap;
			}
		}
	}
}
