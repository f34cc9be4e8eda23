/*
 * Runs a lobby picker as a phase machine driven by updateScene. It waits up to one second for the
 * lobby list, eases in, then on each frame in execute_e refreshes the list and shows a dialog when
 * no lobby has room. Clicking an item starts the joinLobby coroutine, which polls the lobby until
 * joined and then waits for a player ID before leaving the scene with result 1. The option, banner
 * and dialog handlers move the phase to dialogWait_e, which pauses refreshing until a callback
 * sets start_e or waitList_e again.
 */
using System.Collections;

public class WiFiLobbySelect : WiFiSceneBase
{
	private enum Phase
	{
		waitList_e,
		start_e,
		execute_e,
		join_e,
		easeWait_e,
		dialogWait_e,
		joinError_e
	}

	private const float WAIT_LOBBY_LIST_TIME = 1f;

	private const float LOBBY_SYNC_TIME = 3f;

	private Phase phase;

	private float listWaitTime;

	private UnityEngine.Object listItemPrefab;

	private WiFiListView listView;

	protected override void startupScene()
	{
		_uiTrs.localPosition = UnityEngine.Vector3.right * 640f;
		listItemPrefab = loadWiFiPrefab("WiFiLobbyListItem");
		listView = createListView(30f);
		listView.DragPanel.enabled = true;
		listView.setListViewRange(createLobbyListItem);
		setTitleText("wifiLobbySelect");
		setTickerMessage("wifiSelectRoom");
	}

	protected override void updateScene()
	{
		switch (phase)
		{
		case Phase.waitList_e:
			// The wait only applies while a lobby object exists with no entries; if multiLobby is
			// null or already lists lobbies, the scene eases in at once.
			if (null != multiLobby && 0 >= multiLobby.LobbyCount)
			{
				listWaitTime += UnityEngine.Time.deltaTime;
				if (1f > listWaitTime)
				{
					break;
				}
			}
			refreshLobbyList();
			startWithEaseIn();
			break;
		case Phase.start_e:
			// start_e lasts one frame and takes input focus again before normal updates resume, so
			// each path back from a dialog passes through here.
			getInputFocus();
			phase = Phase.execute_e;
			break;
		case Phase.execute_e:
			refreshLobbyList();
			// This check runs every frame, so an empty list, or a list with no open lobby, brings
			// up the dialog right away.
			if (!checkLobbyAvailable())
			{
				showUnavailableDialog();
			}
			break;
		}
		if (null != listView)
		{
			listView.listItemUpdate();
		}
	}

	protected override void exitScene()
	{
	}

	protected override bool onTitleLeftButtonHandler()
	{
		exitWithEaseOut(new SceneBase.EndResult(0, null), WiFiSceneBase.EaseDirection.backward_e);
		return true;
	}

	protected override bool onOptionButtonHandler(UIMessage instance)
	{
		// Only accepted during execute_e, which blocks the option window while joining, easing or
		// showing a dialog.
		if (phase != Phase.execute_e)
		{
			return false;
		}
		createOptionWindow(delegate
		{
			destroyOptionWindow();
			// If checkSwipeTutorial shows a tutorial it returns true, and the phase stays
			// dialogWait_e until its callback sets start_e; otherwise the scene resumes at once.
			phase = ((!checkSwipeTutorial(delegate
			{
				phase = Phase.start_e;
			})) ? Phase.start_e : Phase.dialogWait_e);
		});
		phase = Phase.dialogWait_e;
		return true;
	}

	protected override bool onBannerClickHandler(UIMessage instance)
	{
		if (phase != Phase.execute_e)
		{
			return false;
		}
		phase = Phase.dialogWait_e;
		sceneDialogBox(DLG_KEY_MOVE_TO_MAIN_GAME, delegate(DialogBoxBase dlg, string key, int buttonIdx)
		{
			if (buttonIdx == 0)
			{
				phase = Phase.start_e;
			}
			else
			{
				exitWiFiScene(new SceneBase.EndResult(3, null));
			}
		});
		return true;
	}

	private void startWithEaseIn()
	{
		phase = Phase.easeWait_e;
		easeInUI(WiFiSceneBase.EaseDirection.forward_e, delegate
		{
			phase = Phase.start_e;
		});
	}

	private bool checkLobbyAvailable()
	{
		foreach (WiFiListItemInfo wiFiListItemInfo in listView)
		{
			// A lobby counts as open only when it has a free slot and its State is 0.
			if (wiFiListItemInfo != null && wiFiListItemInfo.NumPlayer < wiFiListItemInfo.MaxPlayer && wiFiListItemInfo.State == 0)
			{
				return true;
			}
		}
		return false;
	}

	private void showErrorDialog(string dlgKey, Phase nextPhase, string option = "")
	{
		destroyOptionWindow();
		phase = nextPhase;
		sceneDialogBox(dlgKey, delegate
		{
			exitWithEaseOut(new SceneBase.EndResult(0, null), WiFiSceneBase.EaseDirection.backward_e);
		}, null, option);
	}

	private void showUnavailableDialog()
	{
		destroyOptionWindow();
		sceneDialogBox(DLG_KEY_ERR_FIND_LOBBY, couldNotCreateWiFiLobbyDelegate);
		phase = Phase.dialogWait_e;
	}

	/// <summary>
	/// Button 1 reloads the lobby list and returns to waitList_e through
	/// reloadMultiPlayLobbyCallback, button 2 leaves and opens help, and any other button just
	/// leaves.
	/// </summary>
	private void couldNotCreateWiFiLobbyDelegate(DialogBoxBase dialog, string key, int buttonIdx)
	{
		switch (buttonIdx)
		{
		case 1:
			StartCoroutine(reloadMultiPlayLobby(reloadMultiPlayLobbyCallback));
			break;
		case 2:
			exitWithEaseOut(new SceneBase.EndResult(0, null), WiFiSceneBase.EaseDirection.backward_e);
			WiFiSceneBase.openHelpPage();
			break;
		default:
			exitWithEaseOut(new SceneBase.EndResult(0, null), WiFiSceneBase.EaseDirection.backward_e);
			break;
		}
	}

	private void refreshLobbyList()
	{
		if (null == multiLobby)
		{
			return;
		}
		int lobbyCount = multiLobby.LobbyCount;
		bool flag = false;
		// Items are marked and swept: all marks are cleared, each lobby still listed is marked by
		// name, then RemoveUnusedItem drops the rest.
		listView.ClearUsedFlag();
		for (int i = 0; i < lobbyCount; i++)
		{
			MultiPlayLobby.LobbyData lobbyData = multiLobby.GetLobbyData(i);
			if (lobbyData == null)
			{
				continue;
			}
			WiFiListItemInfo wiFiListItemInfo = listView.GetItemInfo(lobbyData.lobbyName);
			if (wiFiListItemInfo == null)
			{
				wiFiListItemInfo = listView.createItemInfo<WiFiListItemInfo>(lobbyData.lobbyName);
				flag = true;
			}
			wiFiListItemInfo.IsUsed = true;
			wiFiListItemInfo.LobbyData = lobbyData;
			wiFiListItemInfo.RoomName = WiFiSceneBase.createRoomName(lobbyData.lobbyId);
			string text = ((lobbyData == null) ? null : lobbyData.hostNickname);
			// A host without a nickname gets the default avatar and monster, and the default
			// player name formatted with 1.
			if (string.IsNullOrEmpty(text))
			{
				text = null;
				wiFiListItemInfo.AvatarId = WiFiSceneBase.getDefaultAvatarId(0);
				wiFiListItemInfo.MonsterId = WiFiSceneBase.getDefaultMonsterId(0, lobbyData.hostMonsterId);
			}
			wiFiListItemInfo.Nickname = text ?? string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.WiFiMenuLib, "defaultPlayerName"), 1);
			wiFiListItemInfo.UpdateContents();
		}
		// The list is sorted only when an item was added or removed, so value updates alone keep
		// the current order.
		if (listView.RemoveUnusedItem() || flag)
		{
			listView.execSort();
		}
	}

	private WiFiLobbyListItem createLobbyListItem(WiFiListView lv)
	{
		// Items are named by creation count in three digits, so the eighth item is "007".
		WiFiLobbyListItem wiFiLobbyListItem = lv.createItem<WiFiLobbyListItem>(lv.ItemCount.ToString("000"), listItemPrefab);
		wiFiLobbyListItem.ClickDelegate = lobbySelectCallback;
		return wiFiLobbyListItem;
	}

	private bool lobbySelectCallback(UIMessage instance, ListViewItem item)
	{
		WiFiLobbyListItem wiFiLobbyListItem = item as WiFiLobbyListItem;
		WiFiListItemInfo wiFiListItemInfo = ((!(null != wiFiLobbyListItem)) ? null : (wiFiLobbyListItem.ItemInfo as WiFiListItemInfo));
		// Clicks on empty or disabled entries are rejected and play no sound.
		if (wiFiListItemInfo == null || !wiFiListItemInfo.IsEnabled)
		{
			return false;
		}
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		StartCoroutine(joinLobby(wiFiListItemInfo.LobbyName));
		return true;
	}

	private IEnumerator joinLobby(string lobbyName)
	{
		// join_e has no case in updateScene, so list refreshing stops and the option and banner
		// handlers refuse input while joining.
		phase = Phase.join_e;
		MultiPlayLobby.mydata.handicap = 0;
		if (!multiLobby.JoinLobby(lobbyName, false))
		{
			showErrorDialog(DLG_KEY_ERR_FIND_LOBBY, Phase.joinError_e, string.Empty);
			yield break;
		}
		// Checks isError each frame until JoinLobbyWait reports the join is done.
		do
		{
			if (multiLobby.isError)
			{
				showErrorDialog(DLG_KEY_ERR_JOIN_LOBBY, Phase.joinError_e, multiLobby.LastestError);
				yield break;
			}
			yield return null;
		}
		while (!multiLobby.JoinLobbyWait());
		// After joining, the player ID must become nonzero within three seconds or a sync timeout
		// dialog is shown.
		float lobbySyncTimer = 3f;
		while (multiLobby.GetMyPlayerID() == 0)
		{
			lobbySyncTimer -= UnityEngine.Time.deltaTime;
			if (0f >= lobbySyncTimer)
			{
				showErrorDialog(DLG_KEY_ERR_WIFI_COMMON, Phase.joinError_e, WIFI_ERR_CODE_SYNC_TIMEOUT);
				yield break;
			}
			yield return null;
		}
		multiLobby.ClearError();
		if (string.IsNullOrEmpty(MultiPlayLobby.mydata.nickname))
		{
			WiFiSceneBase.setDefaultMonsterIdIndex();
		}
		phase = Phase.easeWait_e;
		exitWithEaseOut(new SceneBase.EndResult(1, null), WiFiSceneBase.EaseDirection.forward_e);
	}

	private void reloadMultiPlayLobbyCallback()
	{
		listWaitTime = 0f;
		phase = Phase.waitList_e;
	}
}
