/*
 * Runs the host side of the lobby. prepareLobby steps through naming, creating and accepting
 * joins, and returns true only once a lobby exists, which lets the base class start the ease-in.
 * When lobby data came in at startup, creation is skipped. On each execute frame the host
 * refreshes lobby info and enables the start button only when at least two players are present and
 * every non-host is Ready; pressing it calls startBattle.
 */
using UnityEngine;
using System.Collections.Generic;

public class WiFiLobbyHost : WiFiLobbyBase
{
	private enum LobbyPhase
	{
		makeLobbyName_e,
		createLobby_e,
		acceptingJoin_e,
		dialog_e,
	}

	/// <summary>
	/// Starts at makeLobbyName_e, the enum's default value, unless startupLobby finds existing
	/// lobby data.
	/// </summary>
	private LobbyPhase lobbyPhase;
	private ImageButton startButton;
	private string lobbyName;

	protected override void startupLobby()
	{
		Transform uiWiFiButtonUnder= createWiFiUI("ButtonUnder", AdjustAspect.bottom_e);
		if(null != uiWiFiButtonUnder)
		{
			bindEventHandler(uiWiFiButtonUnder.gameObject);
			setLabelText(uiWiFiButtonUnder, "label", TxtLib.getStringWithEnumWithKey(TxtLib.Lib.ButtonLib, "start"), 0.0f);
			startButton = uiWiFiButtonUnder.GetComponent<ImageButton>();
			if(null != startButton)
			{
				// Disabled until checkConfrontStart finds every guest Ready.
				startButton.enabled = false;
			}
		}

		MultiPlayLobby.LobbyPlayerData mydata= MultiPlayLobby.mydata;
		if(string.IsNullOrEmpty(mydata.nickname) && mydata.monsterId == 0)
		{
			setDefaultMonsterIdIndex();
		}

		if(null != lobbyData)
		{
			setLobbyState(MultiPlayLobby.LobbyState.Idle_e);
			lobbyPhase = LobbyPhase.acceptingJoin_e;
		}

		setTickerMessage("wifiRoomHost");
	}

	protected override bool prepareLobby()
	{
		bool isComplete= false;
		
		switch(lobbyPhase)
		{
		case LobbyPhase.makeLobbyName_e:
			initCreateLobby();
			lobbyName= createLobbyName();
			lobbyPhase= LobbyPhase.createLobby_e;
			break;
		case LobbyPhase.createLobby_e:
			// Retries on each frame while creation fails without an error; on error it shows a
			// dialog and parks in dialog_e, which this switch does nothing for.
			if(createLobby(lobbyName))
			{
				updateLobbyInfo();
				lobbyPhase= LobbyPhase.acceptingJoin_e;
			}
			else if(isError)
			{
				lobbyPhase= LobbyPhase.dialog_e;
				sceneDialogBox(DLG_KEY_ERR_CREATE_LOBBY
					, couldNotCreateWiFiLobbyDelegate
					, null
					, string.Empty
				);
			}
			break;
		case LobbyPhase.acceptingJoin_e:
			setBattleBg(null);
			isComplete= true;
			break;
		}
		
		return isComplete;
	}

	protected override void updateLobby()
	{
		updateLobbyInfo();
		checkConfrontStart();
	}

	/// <summary>
	/// Button 1 reloads the lobby manager and then restarts naming; button 2 exits and opens help;
	/// any other button exits.
	/// </summary>
	private void couldNotCreateWiFiLobbyDelegate(DialogBoxBase dialog, string key, int buttonIdx)
	{
		switch(buttonIdx)
		{
		case 0:
		default:
			exitWithEaseOut(new EndResult(SceneEndCode.Back_e), EaseDirection.backward_e);
			break;

		case 1:
			StartCoroutine(reloadMultiPlayLobby(() => {lobbyPhase = LobbyPhase.makeLobbyName_e;}));
			break;

		case 2:
			exitWithEaseOut(new EndResult(SceneEndCode.Back_e), EaseDirection.backward_e);
			openHelpPage();
			break;
		}
	}

	protected override bool onTitleLeftButtonHandler()
	{
		showExitDialog(DLG_KEY_CONFIRM_END_LOBBY);
		return true;
	}
	
	protected override bool onClickHandler(UIMessage instance, System.Object param)
	{
		if(null == startButton || !startButton.enabled)
		{
			return false;
		}

		return startBattle();
	}

	private void checkConfrontStart()
	{
		if(null == startButton)
		{
			return;
		}

		bool isEnableStart= true;

		// A lobby with one player or none cannot start.
		if(1 >= playerCount)
		{
			isEnableStart= false;
		}

		if(null == multiLobby)
		{
			return;
		}
		
		// Starts at 1 to skip the host in slot 0; the first guest that is not Ready disables the
		// start.
		for(int idx= 1; idx < playerCount; ++idx)
		{
			MultiPlayLobby.LobbyPlayerData playerData= multiLobby.GetPlayerData(idx);
			bool isReady= (null != playerData && playerData.state == (int)MultiPlayLobby.PlayerState.Ready_e);
			if(!isReady)
			{
				isEnableStart= false;
				break;
			}
		}

		// Writes only when the value changes.
		if(isEnableStart != startButton.enabled)
		{
			startButton.enabled= isEnableStart;
		}
	}
	
	// 新規ロビー作成

	private string createLobbyName()
	{
		if(null == multiLobby)
		{
			return string.Empty;
		}

		// 現在のロビーの情報を集める
		int lobbyCount = multiLobby.LobbyCount;
		Dictionary<string, MultiPlayLobby.LobbyData> lobbyMap= new Dictionary<string, MultiPlayLobby.LobbyData>(lobbyCount);
		for(int idx = 0; idx < lobbyCount; ++idx)
		{
			MultiPlayLobby.LobbyData lobbyData= multiLobby.GetLobbyData(idx);
			if(null == lobbyData)
			{
				continue;
			}
			lobbyMap[lobbyData.lobbyId]= lobbyData;
		}

		// 被っていないルーム名を作成
		int MAX_LOBBY_COUNT = 100;
		// Tries Lobby:1, Lobby:2 and onward up to Lobby:99, and takes the first unused name. If
		// Lobby:1 and Lobby:2 exist, it returns Lobby:3; if all 99 are taken, it returns null.
		int idx2 = 1;
		string newLobbyName;
		do
		{
			newLobbyName= string.Format("Lobby:{0}", idx2);
			if(!lobbyMap.ContainsKey(newLobbyName))
			{
				break;
			}
			++idx2;
			newLobbyName= null;
		} while(idx2 < MAX_LOBBY_COUNT);

		return newLobbyName;
	}
}
