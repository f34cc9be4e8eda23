/*
 * Runs the client side of the lobby. The time-limit popup is greyed and disabled because it only
 * mirrors the host's choice, and a bottom button toggles this player between Idle and Ready. Lobby
 * info is refreshed on the prepare frame and on every execute frame, and the base class starts the
 * battle when the host's state reaches the start range.
 */
using UnityEngine;

public class WiFiLobbyClient : WiFiLobbyBase
{
	private ImageButton readyButton;
	private UILabel buttonLabel;

	private struct ButtonInfo
	{
		public string normalName;
		public string activeName;
	}

	/// <summary>
	/// Entry 0, blue, is used while Idle under the "ready" label; entry 1, red, is used otherwise
	/// under "cancel".
	/// </summary>
	private static readonly ButtonInfo[] BUTTON_INFO_TABLE
		= new ButtonInfo[]
	{
		new ButtonInfo()
		{
			normalName= "button_blue_normal.psd",
			activeName= "button_blue_active.psd",
		},
		new ButtonInfo()
		{
			normalName= "button_red_normal.psd",
			activeName= "button_red_active.psd",
		}
	};

	protected override void startupLobby()
	{
		EnablePopup= false;

		if(null != timeLimit)
		{
			UISprite timeLimitButton= findComponent<UISprite>(timeLimit.transform, "sprite");
			if(null != timeLimitButton)
			{
				timeLimitButton.spriteName= "button_gray.psd";
			}
		}

		Transform uiWiFiButtonUnder= createWiFiUI("ButtonUnder", AdjustAspect.bottom_e);
		if(null != uiWiFiButtonUnder)
		{
			bindEventHandler(uiWiFiButtonUnder.gameObject);
			buttonLabel = findComponent<UILabel> (uiWiFiButtonUnder, "label");
			readyButton= uiWiFiButtonUnder.GetComponent<ImageButton>();
		}
		
		setTickerMessage("wifiRoomClient");
	}
	
	protected override bool prepareLobby()
	{
		updateLobbyInfo();
		setButton();
		return true;
	}
	
	protected override void updateLobby()
	{
		updateLobbyInfo();
	}

	/// <summary>
	/// Leaving is refused once this player is no longer Idle.
	/// </summary>
	protected override bool onTitleLeftButtonHandler()
	{
		if(null != myPlayerData && myPlayerData.state != (int)MultiPlayLobby.PlayerState.Idle_e)
		{
			return false;
		}

		showExitDialog(DLG_KEY_CONFIRM_EXIT_LOBBY);
		return true;
	}

	/// <summary>
	/// Idle becomes Ready. Ready becomes Idle unless the host is already in GameInit_e, so
	/// cancelling is impossible once the start has begun. The method always returns false.
	/// </summary>
	protected override bool onClickHandler(UIMessage instance, System.Object param)
	{
		if(null == myPlayerData)
		{
			return false;
		}
		
		MultiPlayLobby.LobbyPlayerData hostPlayerData= this.getHostPlayerData();
		// With no host data, the host state counts as NULL_e, which lets a cancel go through.
		int hostState= (null == hostPlayerData)? (int)(MultiPlayLobby.PlayerState.NULL_e) : hostPlayerData.state;
		if(myPlayerData.state == (int)MultiPlayLobby.PlayerState.Idle_e)
		{
			setPlayerState(MultiPlayLobby.PlayerState.Ready_e);
			SoundManager.PlaySE(SoundManager.SEID.ok_e);
		}
		else if(hostState != (int)MultiPlayLobby.PlayerState.GameInit_e)
		{
			setPlayerState(MultiPlayLobby.PlayerState.Idle_e);
			SoundManager.PlaySE(SoundManager.SEID.cancel_e);
		}

		setButton();

		return false;
	}


	/// <summary>
	/// Updates the label, the button sprites, and the title back button, which is enabled only
	/// while Idle.
	/// </summary>
	private void setButton()
	{
		if(null == buttonLabel || null == myPlayerData)
		{
			return;
		}

		bool isReadyState= ((int)MultiPlayLobby.PlayerState.Idle_e == myPlayerData.state);
		
		string textKey = isReadyState? "ready" : "cancel";
		buttonLabel.text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.ButtonLib, textKey);

		if(null != readyButton)
		{
			int infoIndex= isReadyState? 0 : 1;
			readyButton.normalSprite= BUTTON_INFO_TABLE[infoIndex].normalName;
			readyButton.pressedSprite= BUTTON_INFO_TABLE[infoIndex].activeName;
			readyButton.disableSprite= BUTTON_INFO_TABLE[infoIndex].normalName;
			readyButton.Reset();
		}
		
		_titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, isReadyState);
	}

}
