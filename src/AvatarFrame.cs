/*
 * Shows an avatar or a monster icon inside a frame, with optional check, mask and favorite marks,
 * a top label, a button toggle and horizontal mirroring. Each setter stores its value in a field
 * and updates the widget if it exists. Widgets are found only in awakeWindow, so values set
 * earlier are kept and applied there. The icon is loaded through a DownloadIconForUITexture
 * component, which is added to the icon texture when first needed.
 */
using UnityEngine;

/**
 * アバター(またはモンスター)のアイコンを表示するフレーム.
 * GUIManager.CreateAvatarFrameで"AvatarFrame"プレハブに付けられます.
 */
public class AvatarFrame : PrefabWindowBase
{
	/**
	 * ビューモード列挙型.
	 */
	public enum ViewMode
	{
		normal_e,					//!< 通常モード
	};

	ViewMode						viewMode			= ViewMode.normal_e;	//!< ビューのモード.
	uint							avatarId			= 0;					//!< アバターID.
	uint							monsterId			= 0;					//!< モンスターID(アバターの代わりに表示).
	/// <summary>
	/// Chooses which of avatarId and monsterId setIcon uses. Whichever of AvatarId or MonsterId was
	/// set last wins.
	/// </summary>
	bool							isMonsterIcon		= false;				//!< モンスターアイコンを表示中.
	bool							isCheck				= false;				//!< 選択フラグ.
	bool							isMask				= false;				//!< マスクフラグ.
	bool							isMyFavorite		= false;				//!< マイフェイバリットフラグ.
	bool							isActiveButton		= true;					//!< ボタン有効フラグ.
	bool							isMirror			= false;				//!< 左右反転フラグ.
	string							topLabelString		= null;					//!< 上部の文字列.

	DownloadIconForUITexture		downloadIcon		= null;					//!< アイコン画像ダウンロード
	UITexture						iconUITexture		= null;					//!< アイコンUITexture
	UISprite						frameSprite			= null;					//!< フレームUISprite
	UISprite						checkSprite			= null;					//!< チェック枠UISprite
	UISprite						maskSprite			= null;					//!< マスクUISprite
	UISprite						iconMyFavorite		= null;					//!< マイフェイバリットUISprite
	UILabel							topLabel			= null;					//!< 上部のUILabel
	ImageButton						imageButton			= null;					//!< ボタン
	/// <summary>
	/// Captured on wake so Mirror flips from the original scale instead of flipping an already
	/// flipped one.
	/// </summary>
	Vector3							iconScale			= Vector3.one;			//!< 反転前のアイコンのスケール

	/// <summary>
	/// Stays false until awakeWindow runs. Until then setIcon and setViewMode do nothing.
	/// </summary>
	private bool					awake				= false;

	protected override void awakeWindow()
	{
		// Must be set before the values are applied below, or setIcon and setViewMode would return
		// without effect.
		awake = true;

		// ウィジェットを取得.
		iconUITexture	= getWidget<UITexture>("AvatarChara");
		frameSprite		= getWidget<UISprite>("frame");
		checkSprite		= getWidget<UISprite>("check_icon00");
		maskSprite		= getWidget<UISprite>("mask");
		iconMyFavorite	= getWidget<UISprite>("icon_myfavorite");
		topLabel		= getWidget<UILabel>("top_label");
		imageButton		= gameObject.GetComponent<ImageButton>();
		if(iconUITexture) {
			iconScale = iconUITexture.transform.localScale;
		}

		// 起動前に設定された値を反映する.
		if(frameSprite) {
			frameSprite.enabled = true;
		}
		// Applies the stored values through the setters. setViewMode runs last and sets the check,
		// mask and favorite sprites once more.
		setIcon();
		Check		= isCheck;
		Mask		= isMask;
		MyFavorite	= isMyFavorite;
		ActiveButton = isActiveButton;
		Mirror		= isMirror;
		TopLabelString = topLabelString;
		setViewMode(viewMode);
	}

	/**
	 *	表示中のIDでアイコンを読み込む.
	 */
	private void setIcon()
	{
		if(!awake) {
			return;
		}
		// An id of 0 means nothing to show.
		uint id = isMonsterIcon ? monsterId : avatarId;
		if(0 == id) {
			// 未設定なら古いアイコンを消す
			if(null != downloadIcon) {
				downloadIcon.releaseIcon();
			}
			if(iconUITexture) {
				iconUITexture.enabled = false;
			}
			return;
		}

		AddIconComponent();
		// With no icon texture no component can be added, so the icon is skipped.
		if(null == downloadIcon) {
			return;
		}
		if(isMonsterIcon) {
			// マスターデータのアイコンIDを優先(なければモンスターIDそのもの)
			MonsterData.Info info = MonsterData.GetMonster(id);
			// Suppose monster 12 has a master entry with icon 340: icon 340 is loaded. If monster
			// 12 has no entry, icon 12 is loaded.
			downloadIcon.entryIcon(Resource.Icon.Group.monster_e, (null != info) ? (uint)info.icon : id);
		} else {
			downloadIcon.entryIcon(Resource.Icon.Group.avatar_e, id);
		}
	}

	/**
	 *	DownloadIconForUITextureをアイコンのテクスチャに付ける.
	 */
	private void AddIconComponent()
	{
		if(null == downloadIcon && iconUITexture) {
			downloadIcon = iconUITexture.gameObject.GetComponent<DownloadIconForUITexture>();
			if(!downloadIcon) {
				downloadIcon = iconUITexture.gameObject.AddComponent<DownloadIconForUITexture>();
				// Only a newly added component is initialized. An existing one is used as it is.
				downloadIcon.CallInitialize();
			}
		}
	}

	/**
	 *	モードに合わせて表示を切り替える.
	 */
	private void setViewMode(ViewMode mode)
	{
		if(!awake) {
			return;
		}
		// normal_e is the only mode, so any other value changes nothing.
		switch(mode) {
		case ViewMode.normal_e:
			if(frameSprite) {
				frameSprite.enabled = true;
			}
			if(checkSprite) {
				checkSprite.enabled = isCheck;
			}
			if(maskSprite) {
				maskSprite.enabled = isMask;
			}
			if(iconMyFavorite) {
				iconMyFavorite.enabled = isMyFavorite;
			}
			break;
		}
	}

	#region Setter Getter

	/**
	 *	ビュー用のモード.
	 */
	public ViewMode FrameViewMode {
		get { return viewMode; }
		set {
			viewMode = value;
			setViewMode(viewMode);
		}
	}

	/**
	 *	アバターID. 設定するとアバターのアイコンを表示します.
	 */
	public uint AvatarId {
		get { return avatarId; }
		set {
			avatarId = value;
			isMonsterIcon = false;
			setIcon();
		}
	}

	/**
	 *	モンスターID. 設定するとアバターの代わりにモンスターのアイコンを表示します.
	 */
	public uint MonsterId {
		get { return monsterId; }
		set {
			monsterId = value;
			isMonsterIcon = true;
			setIcon();
		}
	}

	/**
	 *	フレンドの情報. フレンドのアバターを表示します.
	 */
	public FriendData.Info Info {
		set {
			// Null info clears the icon through setIcon's id-0 path.
			AvatarId = (null != value) ? (uint)value.avatarId : 0;
		}
	}

	/**
	 *	アイコンのテクスチャ.
	 */
	public UITexture CharaIcon {
		get { return iconUITexture; }
	}

	/**
	 *	チェック表示.
	 */
	public bool Check {
		get { return isCheck; }
		set {
			isCheck = value;
			if(checkSprite) {
				checkSprite.enabled = isCheck;
			}
		}
	}

	/**
	 *	マスク表示.
	 */
	public bool Mask {
		get { return isMask; }
		set {
			isMask = value;
			if(maskSprite) {
				maskSprite.enabled = isMask;
			}
		}
	}

	/**
	 *	マイフェイバリット表示.
	 */
	public bool MyFavorite {
		get { return isMyFavorite; }
		set {
			isMyFavorite = value;
			if(iconMyFavorite) {
				iconMyFavorite.enabled = isMyFavorite;
			}
		}
	}

	/**
	 *	ボタン有効無効.
	 */
	public bool ActiveButton {
		get { return isActiveButton; }
		set {
			isActiveButton = value;
			if(imageButton) {
				// Disables the ImageButton component, not the object, so the frame stays visible.
				imageButton.enabled = value;
			}
		}
	}

	/**
	 *	アイコンの左右反転.
	 */
	public bool Mirror {
		get { return isMirror; }
		set {
			isMirror = value;
			if(iconUITexture) {
				Vector3 scl = iconScale;
				// Only the sign of x changes. A scale of (2,2,1) becomes (-2,2,1), and turning
				// mirroring off gives (2,2,1) even if the captured x was negative.
				scl.x = isMirror ? -Mathf.Abs(scl.x) : Mathf.Abs(scl.x);
				iconUITexture.transform.localScale = scl;
			}
		}
	}

	/**
	 *	フレーム上部の文字列. 空なら非表示.
	 */
	public string TopLabelString {
		get { return topLabelString; }
		set {
			topLabelString = value;
			if(topLabel) {
				topLabel.text = (null != value) ? value : string.Empty;
				// Null text is written as empty, and the label is hidden whenever the text is null
				// or empty.
				topLabel.enabled = !string.IsNullOrEmpty(value);
			}
		}
	}

	#endregion
}
