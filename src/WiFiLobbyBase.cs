/*
 * Runs the Wi-Fi multiplayer lobby screen that the host and client subclasses share. startupScene
 * builds a time-limit popup, a player list with one row per player slot, and the lobby title.
 * updateScene then steps a phase machine from prepare, through the ease-in, to execute, where the
 * subclass hook updateLobby and checkStartBattle run every frame. Dialogs park the phase in
 * dialog_e, and their callbacks return it to start_e, which takes input focus back. Once the
 * host's state enters the start range, the scene fades out and exits with a start-battle result. A
 * watchdog started at that point shows a timeout dialog if the exit has not happened within three
 * seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class WiFiLobbyBase : WiFiSceneBase
{
	/// <summary>
	/// Phases handled by updateScene; dialog_e and apiError_e have no case there, so nothing
	/// advances until a dialog callback or endSubSceneNotify sets start_e.
	/// </summary>
	protected enum Phase
	{
		prepare_e,
		start_e,
		execute_e,
		easeWait_e,
		dialog_e,
		exitWithFadeOut_e,
		apiError_e,
	}

	/// <summary>
	/// Compared with startWaitTime in checkWatchDog; reaching it shows the start-timeout dialog.
	/// </summary>
	private const float TIME_LIMIT_START		= 3.0f;		// タイムアウトの設定

	protected Phase phase;
	/// <summary>
	/// Watchdog state: set by startWatchDog, cleared by endWatchDog, and read every frame by
	/// checkWatchDog.
	/// </summary>
	private bool isStarted;
	private float startWaitTime;
	protected Object listItemPrefab;
	protected WiFiListView listView;
	protected GameObject timeLimitGO;
	protected UIPopupList timeLimit;
	protected WiFiListItemInfo selectedItemInfo;

	private const			string			INFINITY = "∞";
	/// <summary>
	/// Maps each popup label to a time limit; the infinity label maps to -1, which is also used
	/// when no host data exists. Keys fill the popup in startupScene, and setPopupValue maps a
	/// value back to its label.
	/// </summary>
	private static readonly	Dictionary<string, int>
							TIME_LIMIT
		= new Dictionary<string, int>()
	{
		{ INFINITY, -1 },
		{ "60", 60 },
		{ "120", 120 },
		{ "180", 180 },
	};
	
	protected string roomName = string.Empty;
	/// <summary>
	/// Cached by getJoinedLobbyData; when null at startup, the prepare phase fetches it.
	/// </summary>
	protected MultiPlayLobby.LobbyData lobbyData;
	protected MultiPlayLobby.LobbyPlayerData hostPlayerData;
	/// <summary>
	/// Set by updateLobbyPlayerList from the row whose index equals this player's ID; while null,
	/// the option and avatar handlers refuse to act.
	/// </summary>
	protected MultiPlayLobby.LobbyPlayerData myPlayerData;

	/// <summary>
	/// Hook called last in startupScene, after the list, popup and any startup lobby data are in
	/// place.
	/// </summary>
	protected virtual void startupLobby()
	{
	}

	/// <summary>
	/// Called every frame in prepare_e; returning false keeps the scene in that phase, so
	/// subclasses can spread setup over several frames.
	/// </summary>
	protected virtual bool prepareLobby()
	{
		return true;
	}

	/// <summary>
	/// Called every frame in execute_e, just before checkStartBattle.
	/// </summary>
	protected virtual void updateLobby()
	{
	}

	protected override bool IsPlaySE_TitleLeft
	{
		get
		{
			return false;
		}
	}

	protected override void startupScene()
	{
		// 画面の右からスライドインさせるためタイトルバーを画面端から離す
		_uiTrs.localPosition= Vector3.right * 640.0f;
		
		setTitleText(null);

		// 限界時間設定のポップアップメニュー
		Transform popup = createWiFiUI("TimeLimitPopup", AdjustAspect.none_e, _titleBar.transform);
		if(null != popup)
		{
			timeLimitGO = popup.gameObject;
			timeLimit = findComponent<UIPopupList>(popup, "popup");
		}

		if(null != timeLimit)
		{
			foreach(string key in TIME_LIMIT.Keys)
			{
				timeLimit.items.Add(key);
			}
		}
		
		listItemPrefab= loadWiFiPrefab("WiFiPlayerListItem");
		
		// One item info is created per slot, keyed by its index, so updateLobbyPlayerList can read
		// listView[idx] for indices 0 to PlayerMax-1.
		listView= createListView(10.0f);
		listView.setListViewRange(createPlayerListItem);
		for(int idx = 0, max= PlayerMax; idx < max; ++idx)
		{
			listView.createItemInfo<WiFiListItemInfo>(idx.ToString());
		}
		listView.repositionItem();
		listView.DragPanel.enabled= true;
		
		createPacket();

		setPlayerState(MultiPlayLobby.PlayerState.Idle_e);

		// When lobby data is passed in, the title, popup and rows are filled at once; otherwise
		// the prepare phase fetches the data.
		lobbyData = getIO<MultiPlayLobby.LobbyData>();
		if(null != lobbyData)
		{
			roomName = createRoomName(lobbyData.lobbyId);
			_titleBar.TitleText = roomName;
			setPopupValue(getLobbyTimeLimit());
			updateLobbyInfo();
			listView.listItemUpdate();
		}
		
		startupLobby();
	}

	protected override void updateScene()
	{
		switch(phase)
		{
		case Phase.prepare_e:
			if(!prepareLobby())
			{
				break;
			}

			// Fetches the joined lobby only if none is cached; a host's createLobby has already
			// filled it through getJoinedLobbyData.
			if(null == lobbyData)
			{
				getJoinedLobbyData();
			}
			if(null != lobbyData)
			{
				roomName = createRoomName(lobbyData.lobbyId);
				_titleBar.TitleText = roomName;
			}

			if(null != timeLimit)
			{
				// The handler only plays a sound; updateLobbySetting reads timeLimit.selection on
				// each update to pick up the choice.
				timeLimit.onSelectionChange = delegate (string item)
				{
					SoundManager.PlaySE(SoundManager.SEID.ok_e);
				};
			}

			// Moves to easeWait_e, and the tween's completion callback moves to start_e.
			startWithEaseIn();
			break;
		case Phase.start_e:
			// start_e lasts one frame: it takes input focus back, after the ease-in or a closed
			// dialog, and then runs the lobby.
			getInputFocus();
			phase= Phase.execute_e;
			break;
		case Phase.execute_e:
			updateLobby();
			checkStartBattle();
			break;
			
		case Phase.easeWait_e:
			break;

		case Phase.exitWithFadeOut_e:
			// Waits for the fade started in checkStartBattle; the watchdog is stopped first, so it
			// cannot fire during the exit.
			if(!sceneIsFadeEnd())
			{
				break;
			}

			endWatchDog();
			exitWiFiScene(new EndResult(SceneEndCode.StartBattle_e), false);
			break;
		}
		
		// Runs in every phase, so the timeout can still fire while fading or while a dialog is
		// open.
		checkWatchDog();

		if(null != listView)
		{
			listView.listItemUpdate();
		}
	}

	protected override void exitScene()
	{
		if(null != timeLimitGO)
		{
			Destroy(timeLimitGO);
		}
		// Leaves the lobby on any exit except the start-battle fade-out. A player with no nickname
		// has monsterId reset to 0 and sent before leaving.
		if(phase != Phase.exitWithFadeOut_e && null != multiLobby)
		{
			MultiPlayLobby.LobbyPlayerData mydata= MultiPlayLobby.mydata;
			if(string.IsNullOrEmpty(mydata.nickname))
			{
				mydata.monsterId= 0;
				multiLobby.UpdateMyPlayerData(mydata);
			}
			
			multiLobby.ExitLobby();
		}
	}

	/// <summary>
	/// Returns true only when the closed sub-scene is the network error handler; the lobby then
	/// resumes at start_e, and other sub-scenes do not restart it.
	/// </summary>
	protected override bool endSubSceneNotify(SceneBase endScene, EndResult result)
	{
		bool isRestart= false;
		if(endScene is NetworkErrorHandler)
		{
			phase= Phase.start_e;
			isRestart= true;
		}
		return isRestart;
	}

	/// <summary>
	/// Opens options only for an Idle player whose row is known; Ready or starting players get
	/// false.
	/// </summary>
	protected override bool onOptionButtonHandler(UIMessage instance)
	{
		if(null == myPlayerData)
		{
			return false;
		}

		if(myPlayerData.state != (int)MultiPlayLobby.PlayerState.Idle_e)
		{
			return false;
		}

		createOptionWindow(optionCloseDelegate);
		phase= Phase.dialog_e;

		return true;
	}

	private void optionCloseDelegate()
	{
		destroyOptionWindow();
		// If checkSwipeTutorial returns false, the lobby resumes at once; if it returns true, it
		// stays in dialog_e until the passed callback sets start_e.
		phase= (!checkSwipeTutorial(delegate(){phase= Phase.start_e;})) ? Phase.start_e : Phase.dialog_e;
	}

	/// <summary>
	/// With no row for this player yet, the main-game dialog opens without a state check; otherwise
	/// it opens only while Idle.
	/// </summary>
	protected override bool onBannerClickHandler(UIMessage instance)
	{
		if(null == myPlayerData)
		{
			return openDialogForMainGame();
		}

		bool enableGetMultiPlayUserData= myPlayerData.state == (int)MultiPlayLobby.PlayerState.Idle_e;
		if(!enableGetMultiPlayUserData)
		{
			return false;
		}

		return openDialogForMainGame();
	}

	/// <summary>
	/// Handles the record request made in avatarSelectCallback. On success it shows the selected
	/// player's wins and total battles (3 wins and 2 losses show 3 and 5), or zeros when the data
	/// is null. On error it goes to the network error handler, which returns through
	/// endSubSceneNotify.
	/// </summary>
	protected override void getMultiPvPUserDataHandler(GetMultiPvPUserData userData, bool isError)
	{
		int winCount= 0;
		int looseCount= 0;
		
		if(!isError)
		{
			if(null != userData)
			{
				winCount= userData.winCount;
				looseCount= userData.loseCount;
			}
			phase= Phase.dialog_e;
			sceneDialogBox(DLG_KEY_RECORD_OF_BATTLE
				, delegate(DialogBoxBase dlg, string key, int buttonIdx)
				{
					selectedItemInfo= null;
					phase= Phase.start_e;
				}
				, null
				, selectedItemInfo == null ? string.Empty : selectedItemInfo.Nickname
				, winCount.ToString()
				, (winCount + looseCount).ToString()
			);
		}
		else
		{
			entryNetworkErrorHandler();
			phase= Phase.apiError_e;
		}
	}

	protected void startWithEaseIn()
	{
		phase = Phase.easeWait_e;
		easeInUI(EaseDirection.forward_e, delegate(UITweener ut)
		{
			phase = Phase.start_e;
		});

	}

	/// <summary>
	/// Sets this player to GameInit_e, and the lobby too when this player is host, then starts the
	/// watchdog; clients see the host's state in checkStartBattle.
	/// </summary>
	protected bool startBattle()
	{
		if(null == multiLobby)
		{
			return false;
		}

		multiLobby.UpdateMyPlayerState(MultiPlayLobby.PlayerState.GameInit_e);
		setLobbyState(MultiPlayLobby.LobbyState.GameInit_e);
		startWatchDog();
		return true;
	}

	/// <summary>
	/// Button 0 resumes the lobby; any other button eases out with a Back result.
	/// </summary>
	protected void showExitDialog(string dlgKey)
	{
		destroyOptionWindow();
		phase= Phase.dialog_e;
		sceneDialogBox(dlgKey
			, (dialog, key, buttonIdx) =>
			{
				if(buttonIdx == 0)
				{
					phase= Phase.start_e;
				}
				else
				{
					exitWithEaseOut(new EndResult(SceneEndCode.Back_e), EaseDirection.backward_e);
				}
			}
			, null
			, roomName
		);
	}

	/// <summary>
	/// Every button exits with a Back result; option is shown in the dialog, and null becomes an
	/// empty string.
	/// </summary>
	protected void showDialogOneButton(string dlgKey, string option)
	{
		destroyOptionWindow();
		phase= Phase.dialog_e;
		sceneDialogBox(dlgKey
			, (dlg, key, buttonIdx) =>
			{
				exitWithEaseOut(new EndResult(SceneEndCode.Back_e), EaseDirection.backward_e);
			}
			, null
			, option ?? string.Empty
		);
	}

	/// <summary>
	/// Checks in order for a missing lobby manager, the host leaving, and lobby errors; any of
	/// these opens a closing dialog and skips the list refresh. The dialog sets dialog_e, so
	/// execute_e stops calling this.
	/// </summary>
	protected void updateLobbyInfo()
	{
		if(null == multiLobby)
		{
			showDialogOneButton(DLG_KEY_ERR_WIFI_COMMON, WIFI_ERR_CODE_MULTI_LOBBY);
			return;
		}
		
		if(isHostExit)
		{
			showDialogOneButton(DLG_KEY_END_LOBBY, roomName);
			return;
		}

		if(checkLobbyError())
		{
			return;
		}
		
		int pmax= PlayerMax;
		int pcnt= playerCount;
		int pId= multiLobby.GetMyPlayerID();
		
		updateLobbySetting();
		updateLobbyPlayerList(pmax, pcnt, pId);
	}

	/// <summary>
	/// Item names are the current count padded to three digits (the eighth item is "007"), and
	/// avatar taps go to avatarSelectCallback.
	/// </summary>
	protected WiFiPlayerListItem createPlayerListItem(WiFiListView lv)
	{
		WiFiPlayerListItem itemGO= lv.createItem<WiFiPlayerListItem>(lv.ItemCount.ToString("000"), listItemPrefab);
		itemGO.SelectAvatar= avatarSelectCallback;
		return itemGO;
	}

	// Accessor ----------------------------

	protected int playerCount				{get{return (null != multiLobby)? multiLobby.GetPlayerCount() : 0;}}
	/// <summary>
	/// Both properties count a missing lobby manager as an error or as the host having left.
	/// </summary>
	protected bool isError					{get{return (null == multiLobby) || multiLobby.isError;}}
	protected bool isHostExit				{get{return (null == multiLobby) || multiLobby.isHostExitLobby;}}

	protected void initCreateLobby()
	{
		if(null == multiLobby)
		{
			return;
		}
		multiLobby.InitCreateLobby();
	}

	/// <summary>
	/// Returns false when creation fails or no joined lobby is found yet; with no lobby manager it
	/// also eases out. The host's prepareLobby retries while this returns false and isError is not
	/// set.
	/// </summary>
	protected bool createLobby(string lobbyName)
	{
		if(null == multiLobby)
		{
			exitWithEaseOut(new EndResult(SceneEndCode.Back_e), EaseDirection.backward_e);
			return false;
		}

		if(!multiLobby.CreateLobby(lobbyName))
		{
			return false;
		}

		if(null == getJoinedLobbyData())
		{
			return false;
		}
		
		return true;
	}

	protected MultiPlayLobby.LobbyData getJoinedLobbyData()
	{
		// Also refreshes the cached lobbyData field, which updateScene reads.
		lobbyData= (null == multiLobby)? null : multiLobby.GetJoinedLobbyData();
		return lobbyData;
	}

	protected MultiPlayLobby.LobbyPlayerData getHostPlayerData()
	{
		return (null == multiLobby)? null : multiLobby.GetHostPlayerData();
	}
	
	/// <summary>
	/// Returns -1 (the infinity entry) when no host data is available.
	/// </summary>
	protected int getLobbyTimeLimit()
	{
		MultiPlayLobby.LobbyPlayerData hostPlayerData= this.getHostPlayerData();
		return (null == hostPlayerData)? TIME_LIMIT[INFINITY] : hostPlayerData.limitTime;
	}

	/// <summary>
	/// Does nothing unless this player is the lobby host.
	/// </summary>
	protected void setLobbyState(MultiPlayLobby.LobbyState state)
	{
		if(null != multiLobby && multiLobby.isHost)
		{
			multiLobby.SetLobbyState(state);
		}
	}
	
	protected void setPlayerState(MultiPlayLobby.PlayerState state)
	{
		if(null != multiLobby)
		{
			// The local mydata copy is updated too, so checks on MultiPlayLobby.mydata.state see
			// the new state immediately.
			MultiPlayLobby.mydata.state= (int)state;
			multiLobby.UpdateMyPlayerState(state);
		}
	}

	/// <summary>
	/// Runs every execute frame for host and client alike. A host state from GameInit_e up to, but
	/// not including, 4 plays the decide sound and starts the watchdog, then fades out over 0.5 s
	/// into exitWithFadeOut_e.
	/// </summary>
	protected void checkStartBattle()
	{
		MultiPlayLobby.LobbyPlayerData hostPlayerData= this.getHostPlayerData();
		if(null == hostPlayerData)
		{
			return;
		}
		
		if(hostPlayerData.state >= (int)MultiPlayLobby.PlayerState.GameInit_e &&
			4 > hostPlayerData.state)
		{
			SoundManager.PlaySE (SoundManager.SEID.decide_e);
			startWatchDog();
			phase= Phase.exitWithFadeOut_e;
			sceneSetFadeOut(0.5f);
		}
	}

	protected bool checkLobbyError()
	{
		// ロビー管理APIにエラーが生じていて、
		// ロビーが不正な状態になっている場合
		if(null == multiLobby)
		{
			showDialogOneButton(DLG_KEY_ERR_WIFI_COMMON, WIFI_ERR_CODE_MULTI_LOBBY);
			return true;
		}

		if(multiLobby.isError)
		{
			multiLobby.ExitLobby();
			showDialogOneButton(DLG_KEY_ERR_WIFI_COMMON, multiLobby.LastestError);
			return true;
		}
		
		// No players left means the lobby is gone, and the closing dialog shows the room name.
		if(0 >= playerCount)
		{
			multiLobby.ExitLobby();
			showDialogOneButton(DLG_KEY_END_LOBBY, roomName);
			return true;
		}
		
		return false;
	}
	
	// Wifiロビー画面限界プレイ時間の選択
	protected bool EnablePopup 	{set{if(null != timeLimit && null != timeLimit.collider) timeLimit.collider.enabled= value;}}

	/// <summary>
	/// Selects the first label whose value matches; an unmatched value such as 90 leaves the
	/// selection unchanged.
	/// </summary>
	protected void setPopupValue(int value)
	{
		if(null == timeLimit)
		{
			return;
		}

		foreach(KeyValuePair<string, int> kvp in TIME_LIMIT)
		{
			if(value == kvp.Value)
			{
				timeLimit.selection= kvp.Key;
				break;
			}
		}
	}

	/// <summary>
	/// The host shares its selected limit and its own BGId on every update; a client copies the
	/// host's BGId (the default when the host is missing) and shows the host's limit.
	/// </summary>
	private void updateLobbySetting()
	{
		if(null == timeLimit || null == multiLobby)
		{
			return;
		}
		
		hostPlayerData= multiLobby.GetHostPlayerData();
		int limitTime= (null == hostPlayerData)? -1 : hostPlayerData.limitTime;
		
		if(multiLobby.isHost)
		{
			// 時間制限を設定
			string key= timeLimit.selection;
			int value;
			// A selection that is not in the table skips sharing for this update.
			if(!TIME_LIMIT.TryGetValue(key, out value))
			{
				return;
			}
			
			multiLobby.SetHostShareData(value, MultiPlayLobby.mydata.BGId);
			limitTime= value;
		}
		else
		{
			// 設定を画面に反映する
			MultiPlayLobby.mydata.BGId= (null == hostPlayerData)? WIFI_DEFAULT_BG : hostPlayerData.BGId;
			setPopupValue(limitTime);
		}
	}

	private void updateLobbyPlayerList(int pmax, int pcnt, int pId)
	{
		WiFiListItemInfo itemInfo;
		WiFiListItemInfo myselfItemInfo= null;
		
		for(int idx = 0; idx < pmax; ++idx)
		{
			itemInfo= listView[idx];
			if(null == itemInfo)
			{
				continue;
			}
			
			// Slots at or beyond the player count get null data and show as empty, with default
			// values.
			MultiPlayLobby.LobbyPlayerData data= (idx >= pcnt)? null : multiLobby.GetPlayerData(idx);

			// Slot 0 is always marked as host.
			itemInfo.IsHost= (0 == idx);
			itemInfo.IsMyself= (idx == pId);
			itemInfo.PlayerData= data;

			if(itemInfo.IsMyself)
			{
				myPlayerData= data;
				myselfItemInfo= itemInfo;
			}

			string nickname= (null == data)? null : data.nickname;
			// Without a nickname, the avatar and monster come from slot defaults; the monster
			// default is given the data's monsterId, or 0 when there is no data.
			if(string.IsNullOrEmpty(nickname))
			{
				itemInfo.AvatarId= getDefaultAvatarId(idx);
				itemInfo.MonsterId= getDefaultMonsterId(idx, (null != data)? data.monsterId : 0);
			}
			// A null nickname becomes the numbered default name, so slot 2 shows 3; an empty
			// nickname stays empty.
			itemInfo.Nickname= nickname ?? string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.WiFiMenuLib, "defaultPlayerName"), (idx + 1));
			
			itemInfo.Handicap= (null == data)? 0 : data.handicap;
			itemInfo.UpdateContents();
		}

		if(null != myselfItemInfo)
		{
			// Sends this player's handicap as read from the server data for its row.
			multiLobby.UpdateMyPlayerHandicap(myselfItemInfo.Handicap);
		}

		// tagged 'SCROLLBUG'
		UIDrawCall.Clipping clipping= listView.Panel.clipping;
		// The saved clipping mode is set to None and then restored, which re-applies it.
		if(clipping != UIDrawCall.Clipping.None)
		{
			// Input.mousePositionの値によって描画が一時的にバグることがある
			listView.Panel.clipping= UIDrawCall.Clipping.None;
			listView.Panel.clipping= clipping;
		}
	}

	/// <summary>
	/// Button 0 resumes the lobby; any other button leaves for the main game.
	/// </summary>
	private bool openDialogForMainGame()
	{
		phase= Phase.dialog_e;
		sceneDialogBox(DLG_KEY_MOVE_TO_MAIN_GAME
			, delegate(DialogBoxBase dlg, string key, int buttonIdx)
			{
				if(buttonIdx == 0)
				{
					phase= Phase.start_e;
				}
				else
				{
					exitWiFiScene(new EndResult(SceneEndCode.MoveToMainGame_e), true);
				}
			}
			, null
		);

		return true;
	}

	/// <summary>
	/// Rejects the tap when this player is not Idle or the record request cannot be sent; otherwise
	/// it keeps the item for the record dialog and gives up input focus until the result arrives.
	/// </summary>
	private bool avatarSelectCallback(WiFiListItemInfo itemInfo)
	{
		if(null == itemInfo)
		{
			return false;
		}

		if(null != myPlayerData && myPlayerData.state != (int)MultiPlayLobby.PlayerState.Idle_e)
		{
			return false;
		}

		if(!getMultiPvPUserData(itemInfo.GameuserId))
		{
			return false;
		}

		selectedItemInfo= itemInfo;

		releaseInputFocus();
		
		return true;
	}

	private void startWatchDog()
	{
		isStarted= true;
		startWaitTime= 0.0f;
	}
	private void endWatchDog()
	{
		isStarted= false;
		startWaitTime= 0;
	}
	/// <summary>
	/// Adds frame time while the watchdog is started; at three seconds it stops the watchdog and
	/// shows the start-timeout dialog.
	/// </summary>
	private void checkWatchDog()
	{
		if(!isStarted)
		{
			return;
		}
		startWaitTime += Time.deltaTime;
		if(TIME_LIMIT_START <= startWaitTime)
		{
			endWatchDog();
			showDialogOneButton(DLG_KEY_ERR_WIFI_COMMON, WIFI_ERR_CODE_TIMEOUT_START);
		}
	}
}
