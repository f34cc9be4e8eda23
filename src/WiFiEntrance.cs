/*
 * Runs the WiFi play entrance screen: it builds the UI with localized labels and, when a lobby was
 * already joined, goes straight into the host or client lobby sub scene. Otherwise it shows the
 * about dialog on the first visit and eases the UI in. A Phase value drives updateScene. Ease and
 * dialog callbacks set it back to start_e, which redoes the title, ticker and input-focus setup.
 * Button handlers create the lobby, check WiFi and ease out into sub scenes. The end codes of
 * those sub scenes decide whether to return here, enter the client lobby or leave. Practice sets
 * solo mode, fades out and exits with code 2.
 */
using UnityEngine;


public class WiFiEntrance : WiFiSceneBase
{
	#region constant
	
	const string BUTTON_NAME_CREATE = "Button_create";
	const string BUTTON_NAME_SELECT = "Button_select";
	const string BUTTON_NAME_ABOUT = "Button_about";
	const string BUTTON_NAME_PRACTICE = "Button_practice";
	const string BUTTON_NAME_HELP = "ButtonUnder";
	
	#endregion
	
	

	#region private members

	Phase phase;
	Texture aboutTex;
	
	#endregion
	
	
	
	#region methods

	protected override void startupScene()
	{
		// When the UI fails to load, only the handler binding and labels are skipped; the lobby
		// checks still run.
		Transform trs = createWiFiUI("Entrance", AdjustAspect.none_e);
		if( null != trs ) {
			bindEventHandler(trs.gameObject);
			
			setLabelText(trs, "Label_explain", TxtLib.getStringWithEnumWithKey(TxtLib.Lib.WiFiMenuLib, "entranceExplain"), 0f);
			setLabelText(trs, BUTTON_NAME_CREATE + "/label", TxtLib.getStringWithEnumWithKey(TxtLib.Lib.WiFiMenuLib, "entranceButtonHost"), 0f);
			setLabelText(trs, BUTTON_NAME_SELECT + "/label", TxtLib.getStringWithEnumWithKey(TxtLib.Lib.WiFiMenuLib, "entranceButtonClient"), 0f);
			setLabelText(trs, BUTTON_NAME_ABOUT + "/label", TxtLib.getStringWithEnumWithKey(TxtLib.Lib.WiFiMenuLib, "entranceButtonAbout"), 0f);
			setLabelText(trs, BUTTON_NAME_PRACTICE + "/label", TxtLib.getStringWithEnumWithKey(TxtLib.Lib.WiFiMenuLib, "entranceButtonPractice"), 0f);
		}
		
		// Without a lobby object the scene exits at once with end code 100.
		if( null == multiLobby ) {
			exitWiFiScene(new EndResult(100), false);
			return;
		}

		MultiPlayLobby.LobbyData reentryData = multiLobby.GetJoinedLobbyData();
		// No joined lobby data means a fresh entry. The flag is written back to SystemData.State,
		// so the about dialog opens automatically only on the first visit.
		if( null == reentryData ) {
			SystemData.StateInfo state = SystemData.State;
			if( state._showAboutMultiPlay == false) {
				createAboutDialog();
				state._showAboutMultiPlay = true;
				SystemData.State = state;
			}
			
			setTitleButtonVisible(MenuTitleBar.Button.right_e, true);
			startWithEaseIn(EaseDirection.forward_e);
		}
		else {
			// On re-entry the UI is shifted 640 units left with no ease-out, and phase goes
			// straight to execute_e, skipping start_e's title and focus setup.
			_uiTrs.localPosition = Vector3.right * -640.0f;
			
			if (multiLobby.isHost)
				entrySubScene<WiFiLobbyHost>(reentryData);
			else
				entrySubScene<WiFiLobbyClient>(reentryData);

			phase = Phase.execute_e;
		}
	}
	
	protected override void updateScene()
	{
		switch( phase )
		{
		// start_e does the one-time setup after each ease-in or dialog close, then idles in
		// execute_e.
		case Phase.start_e:
			setTitleText("wifiEntrance");
			setTickerMessage("wifiSelectMenu");
			
			getInputFocus();
		
			phase = Phase.execute_e;
			break;
		case Phase.execute_e:
			break;
		case Phase.startPractice_e:
			// Waits until the fade started by the practice button has finished before exiting.
			if(!sceneIsFadeEnd())return;
			exitWiFiScene(new EndResult(2), false);
			break;
		}

	}
	
	protected override void exitScene()
	{
	}
		
	
	// 子シーンが終了したときのハンドラ
	protected override bool endSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		bool bActived = false;
		int	EndCode = result.EndCode;
		
		// Negative end codes are left unhandled and return false.
		if (0 > EndCode) {
			return false;
		}
			
		// Code 0 from any sub scene means back out: the lobby is destroyed and the entrance eases
		// back in from the other direction.
		if (0 == EndCode) {
			destroyMultiPlayLobby();
			setTitleButtonVisible(MenuTitleBar.Button.right_e, true);
			startWithEaseIn(EaseDirection.backward_e);
			bActived = true;
		}
		else if (endScene is WiFiLobbyBase) {
			bActived = endLobbySceneHandler(result);
		}
		else if (endScene is WiFiLobbySelect) {
			bActived = endSelectSceneHandler(result);
		}
		
		return bActived;
	}
	
	protected override bool onTitleLeftButtonHandler()
	{
		exitWithEaseOut(new EndResult(0), EaseDirection.backward_e);
		return true;
	}
	
	protected override bool onTitleRightButtonHandler()
	{
		setTitleButtonVisible(MenuTitleBar.Button.right_e, false);
		// The help sub scene is entered only after the ease-out callback, with the right title
		// button hidden.
		easeOutUI(EaseDirection.forward_e, (ut) => entrySubScene<WiFiHelp>() );
		
		return true;
	}

	protected override bool onClickHandler(UIMessage instance, object param)
	{
		bool	bConsumed = false;
		
		switch( instance.name ) {
			case BUTTON_NAME_CREATE:
				// The OK sound plays and the click is consumed even when the WiFi check fails and
				// no lobby is created.
				if( checkWiFiConnection() ) {
					// ロビーを作成
					createMultiPlayLobby("MPLobby");
					// 画面外に行かせる
					setTitleButtonVisible(MenuTitleBar.Button.right_e, false);
					easeOutUI(EaseDirection.forward_e, (ut) => entrySubScene<WiFiLobbyHost>() );
				}
				
				SoundManager.PlaySE(SoundManager.SEID.ok_e);
				bConsumed = true;
				break;
			case BUTTON_NAME_SELECT:
				if( checkWiFiConnection() ) {
					// ロビーを作成
					createMultiPlayLobby("MPLobby");
					// 画面外に行かせる
					setTitleButtonVisible(MenuTitleBar.Button.right_e, false);
					easeOutUI(EaseDirection.forward_e, (ut) => entrySubScene<WiFiLobbySelect>() );
				}
				
				SoundManager.PlaySE(SoundManager.SEID.ok_e);
				bConsumed = true;
				break;
			// Practice skips the WiFi check; solo mode makes IsError skip its disconnection
			// checks.
			case BUTTON_NAME_PRACTICE:
			{
					// ロビーを作成
					createMultiPlayLobby("MPLobby");
					
					// 内部でスイッチ情報参照しています
					setBattleBg(null);
					
					if( null != multiLobby ) {
						multiLobby.UpdateMyPlayerData(MultiPlayLobby.mydata);
					}
					
					SoundManager.PlaySE(SoundManager.SEID.decide_e);
					phase = Phase.startPractice_e;
					NetWiFiObjectUtil.SetSoloMode(true);
					
					this.sceneSetFadeOut(0.5f);
					
					bConsumed = true;
			}
				break;
			case BUTTON_NAME_ABOUT:
				createAboutDialog();
				bConsumed = true;
				break;
		}
		
		return bConsumed;
	}
	
	void startWithEaseIn(EaseDirection easeDir)
	{
		phase = Phase.easeWait_e;
		// Input waits in easeWait_e until the ease-in callback moves phase to start_e.
		easeInUI(easeDir, (ut) => phase = Phase.start_e);
	}
	
	// 子シーンが戻ってきたときのハンドラ
	bool endLobbySceneHandler(SceneBase.EndResult result)
	{
		bool bActived = true;
		int	EndCode = result.EndCode;
		
		switch( EndCode ) {
			// Code 2 is passed straight through to exitWiFiScene.
			case 2: // 用途別に意味が違う
				exitWiFiScene(result);
				break;
			default:
				bActived = false;
				break;
		}
		return bActived;
	}
	
	// 子シーンが戻ってきたときのハンドラ
	bool endSelectSceneHandler(SceneBase.EndResult result)
	{
		bool bActived = true;
		int	EndCode = result.EndCode;
		
		switch( EndCode ) {
			case 1:
			{
				// After selection ends with code 1, the joined lobby data decides the next step.
				// If it is missing, a lobby-lost error is shown, and closing the dialog eases the
				// entrance back in.
				MultiPlayLobby.LobbyData picked = null == multiLobby ? null : multiLobby.GetJoinedLobbyData();
				if( null != picked ) {
					entrySubScene<WiFiLobbyClient>(picked);
				}
				else {
					this.sceneDialogBox(DLG_KEY_ERR_WIFI_COMMON, (DialogBoxBase dlg, string key, int idx) => startWithEaseIn(EaseDirection.forward_e), null, WIFI_ERR_CODE_LOBBY_LOST);
				}
				break;
			}
			default:
				bActived = false;
				break;
		}
		return bActived;
	}
	
	bool checkWiFiConnection()
	{
		if( PluginInterface.IsNetworkReachableWiFi() ) {
			// 接続検出
		}
		else {
			// 接続していないので
			destroyMultiPlayLobby ();
			
			// エラー表示
			this.sceneDialogBox(	DLG_KEY_ERR_WIFI_NO_CONNECT,
									(DialogBoxBase dlg, string key, int buttonIdx) => phase = Phase.start_e,
									null,
									WIFI_ERR_CODE_UNAVAILABLE);
			// The phase stays at dialog_e until closing the dialog sets start_e.
			phase = Phase.dialog_e;
			return false;
		}
		
		return true;
	}
	
	void createAboutDialog()
	{
		DialogBase dialog
			= this.sceneDialogBox(	DLG_KEY_ABOUT_WIFI_PLAY,
			                      	(DialogBoxBase dlg, string key, int buttonidx) => {
										// The about texture is released when the dialog closes. If
										// no dialog was created, phase resets at once and nothing
										// is loaded.
										if (null != aboutTex) {
											_resMng.ReleaseObject( aboutTex );
											aboutTex = null;
										}
										phase = Phase.start_e;
									});
		if( null == dialog) {
			phase = Phase.start_e;
			return;
		}

		GameObject obj = dialog.AdditionalObject;
		UITexture aboutTexMesh = (null != obj ? obj.GetComponentInChildren<UITexture>() : null);
		UILabel aboutMessage = (null != obj ? obj.GetComponentInChildren<UILabel>() : null);
		if (null != aboutTexMesh) {
			aboutTex = _resMng.LoadTexture("UI/Images/", "AboutWiFiPlay");
			aboutTexMesh.mainTexture = aboutTex;
		}
		if ( null != aboutMessage) {
			aboutMessage.text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.WiFiMenuLib, DLG_KEY_ABOUT_WIFI_PLAY);
		}
	}
	
	enum Phase
	{
		start_e			= 0,
		execute_e		= 1,
		startPractice_e	= 2,
		easeWait_e		= 3,
		dialog_e		= 4,
	}
	
	#endregion
}
