/*
 * Lets the player choose an avatar from a list, confirm it with the title bar's right button, and
 * send it to the server. AwakeScene adds a PacketBase component, builds the list and sets the
 * phase to SelectStart_e. UpdateScene then refreshes the list and enables the UI. Tapping an item
 * stores the ID and enables the determine button. Pressing it posts "SelectAvatar" and waits for
 * selectAvatarPostDelegate. On success, the callback writes the returned ID into the list,
 * userStatus and UserData, and the next UpdateScene exits the menu. The back button instead writes
 * a MenuTop_e change request into the StatusParam passed in through InParam.
 */
using System;
using UnityEngine;

/** <summary>
 * 妹カスタマイズ
 * </summary>
 */
public class AvatarMenu : ModeQuestMenu
{
	public enum Result
	{
		toQuest_e,
	};

	public enum EModePhase
	{
		SelectStart_e = 0,
		Execute_e,
		WaitSelectAvatar_e,
		Back_e,

		EndSelectAvatar_e,     // アバター選択完了
		Exit_e,
	};

	public class InParam
	{
		public SystemMenu.StatusParam mStatusParam;		// ステータスパラメータ
		public InParam( SystemMenu.StatusParam statusParam, int dummy=0 )
		{
			mStatusParam = statusParam;
		}
	};

	/// <summary> 選択時webAPI引数 </summary>
	[Serializable]
	public class ResultSelectAvatar {
		/// <summary> 選択アバター </summary>
		public int selectId;

		// <summary> 引数無しコンストラクタ </summary>
		public ResultSelectAvatar(){}
	};

	/// <summary> アバター一覧 </summary>
	protected AvatarListView mlView;

	/// <summary> アバター選択API名 </summary>
	static readonly public string apiNameSelectAvatar = "SelectAvatar";	// 選択許可API

	/// <summary> 新規アバター選択位置 </summary>
	protected uint nNewAvatarIndex;

	/// <summary> 通信パケット </summary>
	protected PacketBase packet;

	/// <summary> 選択中アバターID </summary>
	protected uint selectAvatarId;

	/// <summary> 画面モード </summary>
	protected EModePhase eModePhase = EModePhase.Execute_e;

	/** <summary>
	 * 画面モード
	 * </summary>
	 */
	public EModePhase ModePhase { get { return eModePhase; } }

	/// <summary>
	/// The packet component must exist before decideAvatar runs. SelectStart_e makes the first
	/// UpdateScene refresh the list.
	/// </summary>
	protected override void AwakeScene()
	{
		this.packet = this.gameObject.AddComponent<PacketBase>();

		eModePhase = EModePhase.SelectStart_e;
		createAvatarListView();
	}

	protected override void StartScene()
	{
		setTitleBar();
	}

	protected override void DestroyScene()
	{
		// Reverses setUIEnabled, which turned AvatarEnabled off when the list was first shown.
		if (userStatus != null)
		{
			userStatus.AvatarEnabled = true;
		}
	}

	protected override void UpdateScene()
	{
		switch (this.eModePhase)
		{
		// Runs only on the first update after AwakeScene, because it moves straight on to
		// Execute_e.
		case EModePhase.SelectStart_e:
			this.mlView.UpdateList();
			setUIEnabled();
			this.eModePhase = EModePhase.Execute_e;
			break;

		// Set only by a successful SelectAvatar reply. Moving to Exit_e, which has no case here,
		// stops menuExit from being called again on later frames.
		case EModePhase.EndSelectAvatar_e:		// アバター選択完了
			menuExit(new EndResult((int)Result.toQuest_e));
			this.eModePhase = EModePhase.Exit_e;
			break;
		}
	}

	/** <summary>
	 * タイトルバー設定
	 * </summary>
	 */
	protected virtual void setTitleBar()
	{
		initTitleBar("title_avatar_setting", titleButtonDelegate, true, true);
		titleBar.SetButtonString(MenuTitleBar.Button.left_e, MenuTitleBar.Kind.back_e);
		titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.determine_e);
		// Determine stays disabled until doSelectAvatar enables it after an item is tapped.
		titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);
	}

	/** <summary>
	 * アバターリスト生成
	 * </summary>
	 */
	protected void createAvatarListView()
	{
		this.mlView = base.createListView<AvatarListView>( 0.0f );
		this.mlView.SelItemDelegate = this.selectItemDelegate;
	}

	/** <summary>
	 * タイトルボタンハンドラ
	 * </summary>
	 * <param name="buttonSide">左右</param>
	 */
	protected virtual bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
	{
		switch (buttonSide)
		{
		case MenuTitleBar.Button.left_e:	// 戻る
			setButtonStatusParam();
			break;

		case MenuTitleBar.Button.right_e:	// 決定
			// selectAvatarId starts at 0 and only doSelectAvatar sets it, so 0 means no item has
			// been tapped yet.
			if (this.selectAvatarId > 0)
			{
				decideAvatar(this.selectAvatarId);
			}
			break;
		}

		// Either press disables both buttons. Only doSelectAvatar enables the right one again.
		titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, false);
		titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);
		return true;
	}

	/** <summary>
	 * アバター選択時処理
	 * </summary>
	 * 
	 * <param name="instance">UIMessage</param>
	 * <param name="item">ListViewのアイテム</param>
	 */
	protected bool selectItemDelegate(UIMessage instance, ListViewItem item)
	{
		// The tapped item's AvatarIconIndex is used as the avatar ID sent to the server.
		AvatarListItem aitem = item as AvatarListItem;
		uint nAvatarID = aitem.AvatarIconIndex;
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		doSelectAvatar(nAvatarID);
		return true;
	}

	/** <summary>
	 * アバターを選択
	 * </summary>
	 * <param name="uAvatarID">アバターのID</param>
	 */
	protected virtual void doSelectAvatar(uint uAvatarID)
	{
		this.selectAvatarId = uAvatarID;

		this.mlView.SetSelectedAvatarId( uAvatarID );
		titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, true);
		this.mlView.EventEnabled = true;

		if (mainMenu != null)
		{
			// While a selection is pending, the main menu buttons that setUIEnabled turned on are
			// switched off.
			mainMenu.ButtonEnabled = false;
		}
	}

	/** <summary>
	 * アバターを決定
	 * </summary>
	 * <param name="uAvatarID">アバターのID</param>
	 */
	protected virtual void decideAvatar(uint uAvatarID)
	{
		// アバターの選択結果を確認
		this.packet.Delegate = selectAvatarPostDelegate;
		// The callback is set before posting, so the reply reaches selectAvatarPostDelegate.
		this.packet.InitPacket();
		this.packet.SetParam("avatar_id", uAvatarID.ToString() );
		this.packet.post(apiNameSelectAvatar, false, false);
		// UpdateScene has no case for WaitSelectAvatar_e, so the scene idles until the callback
		// changes the phase.
		this.eModePhase = EModePhase.WaitSelectAvatar_e;
	}

	/** <summary>
	 * アバター選択時コールバック
	 * </summary>
	 * <param name="resultCode">api結果コード</param>
	 * <param name="result_data">api返り値</param>
	 */
	private void selectAvatarPostDelegate(PacketBase.Result resultCode, string result_data)
	{
		switch (resultCode)
		{
		case PacketBase.Result.success_e:
			// 新規アバターの選択結果を取得する
			ResultSelectAvatar rsa = null;
			// The stored ID is the selectId in the server reply, not the ID that was requested.
			rsa = this.packet.Server.JsonDecode< ResultSelectAvatar >(result_data);
			// 選択成功？
			avatarSelectResult(true, (uint)rsa.selectId);
			this.eModePhase = EModePhase.EndSelectAvatar_e;
			break;

		default: // 失敗？
			// The phase stays WaitSelectAvatar_e and both title buttons stay disabled.
			entrySubScene<NetworkErrorHandler>( this.packet);
			break;
		}

	}

	/** <summary>
	 * パラメータセット
	 * </summary>
	 */
	private void setButtonStatusParam()
	{
		// Only the back button reaches this. It records MenuTop_e as the mode to change to and
		// MenuChange_e as the phase.
		InParam inParam = getIO<InParam>();
		var sp = inParam.mStatusParam;
		// 結果をパラメータにセットする
		sp.m_eChangeTo = SystemMenu.ESystemMenuMode.MenuTop_e;
		sp.m_eModePhase = SystemMenu.EModePhase.MenuChange_e;
	}

	/** <summary>
	 * アバター設定結果
	 * </summary> 
	 * <param name="bResult">true:ok</param>
	 * <param name="uNewAvatarID">アバターのあたらしいID</param>
	 */
	protected virtual void avatarSelectResult(bool bResult, uint uNewAvatarID)
	{
		// The only call passes true; false changes nothing.
		if (bResult)
		{
			this.mlView.SetSelectedAvatarId( uNewAvatarID );
			userStatus.AvatarId = uNewAvatarID;
			UserData.info.avatarId = uNewAvatarID;
		}
	}

	/** <summary>
	 * UI許可設定
	 * </summary>
	 */
	private void setUIEnabled()
	{
		if (userStatus != null)
		{
			userStatus.AvatarEnabled = false;
		}
		if (mainMenu != null)
		{
			mainMenu.ButtonEnabled = true;
		}
	}

	private void OnClickSetPoint(GameObject item)
	{
	}
}
