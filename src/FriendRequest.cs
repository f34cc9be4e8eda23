/*
 * Sends a friend request to a player found by search and reports how it ended. StartScene opens a
 * confirmation dialog showing the player's nickname. Its OK button sets WaitFriendRequestSend_e,
 * and UpdateScene then posts RequestFriend once and waits in FriendRequestSend_e.
 * getFriendRequestDelegate opens the sent dialog on success, or shows an error and ends the scene.
 * The monster buttons in either dialog close it and open a MonsterDisplay sub scene, and going
 * back rebuilds the dialog. The scene ends with its Result value cast to int as the end code.
 */
using UnityEngine;

/*!
 * @brief フレンド申請
 */
public class FriendRequest : SceneBase {

	/// <summary>
	/// mInfo is the search result whose gameuserId is posted and whose nickname and leader fill the
	/// dialogs.
	/// </summary>
	public class Param
	{
		public ModeQuestMenu.Param mTopInfo;
		public FriendData.SearchResult mInfo;
		public bool isShowInfo;
		/*! @brief コンストラクタ */
		public Param( ModeQuestMenu.Param topInfo, FriendData.SearchResult info, bool showInfo, int dummy = 0 )
		{
			mTopInfo = topInfo;
			mInfo = info;
			isShowInfo = showInfo;
		}
	};

	// トゥイーンの方向
	public enum EaseDirection
	{
		forward_e,
		backward_e,
	};

	// 状態の定義
	public enum Phase
	{
		makeWindow_e,
		Display_e,
		WaitFriendRequestSend_e,
		FriendRequestSend_e,
		FriendRequestMonsterInfo_e,
		FriendSendMonsterInfo_e,
		Result_e,

		Exit_e,
		abort_e,
	};

	/// <summary>
	/// Cast to int for the end code: success 0, cancel 1, failure 2.
	/// </summary>
	public enum Result
	{
		SuccessFriendRequest_e,
		CancelRequest_e,
		FaildRequest_e,
	};

	Phase phase;	// 状態
	Param param;
	DialogBase friendCheckDialog;
	DialogBase friendSendDialog;

	/// <summary>
	/// Set only while a monster view opened from a dialog is on screen; backClick exits it and
	/// clears the field.
	/// </summary>
	MonsterDisplay monsDispScene = null;
	PacketBase packet;
	Result result;

	// 初期化
	protected override void AwakeScene()
	{
		packet = gameObject.AddComponent<PacketBase>();
		packet.Delegate = getFriendRequestDelegate;
	}

	/// <summary>
	/// The check dialog is built before the title bar is set, and the phase goes straight to
	/// Display_e, skipping makeWindow_e.
	/// </summary>
	protected override void StartScene()
	{
		param = getIO<Param>();

		CreateFriendCheckDialog();
		initTitleBar();

		phase = Phase.Display_e;
	}

	protected override void UpdateScene()
	{
		switch (phase) {
		case Phase.makeWindow_e:
			break;
		case Phase.Display_e:
			break;
		// friendRequestReq moves the phase on to FriendRequestSend_e, so this branch posts only
		// once.
		case Phase.WaitFriendRequestSend_e:
			friendRequestReq();
			break;
		case Phase.FriendRequestSend_e:
			break;
		case Phase.Exit_e:
			sceneExit(new EndResult((int)result));
			break;
		case Phase.abort_e:
			if (!sceneIsFadeEnd()) {
				break;
			}
			sceneChange("Boot", true);
			break;
		}
	}

	/// <summary>
	/// Closes any dialog still referenced so it does not outlive the scene.
	/// </summary>
	protected override void DestroyScene()
	{
		if (friendCheckDialog) {
			friendCheckDialog.Close();
		}
		if (friendSendDialog) {
			friendSendDialog.Close();
		}
	}

	/// <summary>
	/// A NetworkErrorHandler ending with -1 ends this scene as a failure; its other codes are
	/// ignored. Any other sub scene ending, such as the MonsterDisplay, rebuilds the dialog
	/// matching the phase. After the switch the phase is set to Display_e in every case, and the
	/// title bar is reset.
	/// </summary>
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		System.Type type = endScene.GetType();
		int endCode = result.EndCode;

		if (type == typeof(NetworkErrorHandler)) {
			if (endCode == -1) {
				allUIEnabled(true);
				this.result = Result.FaildRequest_e;
				phase = Phase.Exit_e;
			}
			return;
		}

		switch (phase) {
		case Phase.FriendRequestMonsterInfo_e:
			CreateFriendCheckDialog();
			phase = Phase.Display_e;
			break;
		case Phase.FriendSendMonsterInfo_e:
			CreateFriendSendDialog();
			phase = Phase.FriendRequestSend_e;
			break;
		default:
			phase = Phase.Display_e;
			break;
		}
		phase = Phase.Display_e;
		initTitleBar();
	}

	// コールバック関数
	bool titleButtonDelegate( MenuTitleBar.Button buttonSide )
	{
		bool isFlow = false;
		switch (buttonSide) {
		case MenuTitleBar.Button.left_e:
			isFlow = backClick();
			break;

		case MenuTitleBar.Button.right_e:
			isFlow = decideClick();
			break;
		}
		return isFlow;
	}

	/// <summary>
	/// In the confirmation dialog, index 0 cancels and ends the scene, and index 1 asks UpdateScene
	/// to send the request. Other indexes do nothing.
	/// </summary>
	void friendChedkButtonDelegate(DialogBoxBase instance, string key, int buttonIdx)
	{
		switch (buttonIdx) {
		case 0://キャンセル
			result = Result.CancelRequest_e;
			phase = Phase.Exit_e;
			break;
		case 1://OK
			phase = Phase.WaitFriendRequestSend_e;
			break;
		}
	}

	/// <summary>
	/// Any button on the sent dialog ends the scene as a success.
	/// </summary>
	void friendSendButtonDelegate(DialogBoxBase instance, string key, int buttonIdx)
	{
		result = Result.SuccessFriendRequest_e;
		phase = Phase.Exit_e;
	}

	/// <summary>
	/// Handles the monster button inside either dialog. It returns false without acting when the
	/// sender has no search result. Otherwise it opens MonsterDisplay for the leader, and the key
	/// records which dialog to restore. It then shows the back button and closes both dialogs. An
	/// unknown key marks the request cancelled and ends the scene.
	/// </summary>
	bool friendSelectMonsterDelegate(UIMessage instance, string key, AdditionalSender sender)
	{
		if (sender.SearchResultInfo == null)
			return false;
		monsDispScene = entrySubScene<MonsterDisplay>(new MonsterDisplay.Param(sender.SearchResultInfo.leader, true));
		switch (key) {
		case "check":
			phase = Phase.FriendRequestMonsterInfo_e;
			break;
		case "send":
			phase = Phase.FriendSendMonsterInfo_e;
			break;
		default:
			result = Result.CancelRequest_e;
			phase = Phase.Exit_e;
			break;
		}
		switch (phase) {
		case Phase.FriendRequestMonsterInfo_e:
		case Phase.FriendSendMonsterInfo_e:
			{
				param.mTopInfo.titleBar.SetButtonString( MenuTitleBar.Button.left_e, MenuTitleBar.Kind.back_e );
				param.mTopInfo.titleBar.SetButtonVisible( MenuTitleBar.Button.left_e, true );
				param.mTopInfo.titleBar.OnClickHandler = titleButtonDelegate;
				if (friendCheckDialog)
					friendCheckDialog.Close();
				if (friendSendDialog)
					friendSendDialog.Close();
			}
			break;
		}
		return true;
	}

	// server-kun通信コールバック
	public const string apiName = "RequestFriend";
	/// <summary>
	/// Handles the server reply for RequestFriend. Limit and existing-relationship results each
	/// show their own dialog and end as FaildRequest_e. invalid_state and invalid_param show an
	/// error dialog with the code from ApiErrorCodeFactory, and any other failure goes to
	/// NetworkErrorHandler. Success re-enables input and opens the sent dialog.
	/// </summary>
	void getFriendRequestDelegate(PacketBase.Result resultCode, string result_data)
	{
		sceneExitServerAccess();

		switch (resultCode) {
		case PacketBase.Result.friend_max_value_e:
			sceneDialogBox("registrationCountIsMax", delegate(DialogBoxBase dlg, string key, int buttonIdx) {
				result = Result.FaildRequest_e;
				phase = Phase.Exit_e;
			}, "friend max value", new string[]{""});
			break;
		case PacketBase.Result.friend_max_value_target_e:
			sceneDialogBox("friendApprovalMax", delegate(DialogBoxBase dlg, string key, int buttonIdx) {
				result = Result.FaildRequest_e;
				phase = Phase.Exit_e;
			}, "friend max value", new string[]{""});
			break;
		case PacketBase.Result.friend_status_friend_e:
			sceneDialogBox( "friendStatusFriend", delegate(DialogBoxBase dlg, string key, int buttonIdx){
				result = Result.FaildRequest_e;
				phase = Phase.Exit_e;
			}, "friend_status_friend", new string[]{ "" } );
			break;
		case PacketBase.Result.friend_status_waiting_e:
			sceneDialogBox( "friendStatusWaiting", delegate(DialogBoxBase dlg, string key, int buttonIdx){
				result = Result.FaildRequest_e;
				phase = Phase.Exit_e;
			}, "friend_status_waiting", new string[]{ "" } );
			break;
		case PacketBase.Result.friend_status_request_e:
			sceneDialogBox( "friendStatusRequest", delegate(DialogBoxBase dlg, string key, int buttonIdx){
				result = Result.FaildRequest_e;
				phase = Phase.Exit_e;
			}, "friend_status_request", new string[]{ "" } );
			break;
		default:
			if (resultCode != PacketBase.Result.success_e) {
				if (resultCode == PacketBase.Result.invalid_state_e
				    || resultCode == PacketBase.Result.invalid_param_e) {
					sceneDialogBox("errSendRequestFailureWithErrorNum", delegate(DialogBoxBase instance, string key, int buttonIdx) {
						// Only button 0 finishes here; input stays disabled until then.
						if (buttonIdx == 0) {
							allUIEnabled(true);
							phase = Phase.Exit_e;
							result = Result.FaildRequest_e;
						}
					}, "", new string[]{ ApiErrorCodeFactory.GetErrorCode( packet.latestApiName, resultCode ) });
				} else {
					entrySubScene<NetworkErrorHandler>(packet);
				}
				break;
			}
			allUIEnabled(true);
			CreateFriendSendDialog();
			break;
		}
	}

	/*!
	 * @brief 画面左下のボタンのコールバック
	 * @return 成功ならtrueを返す
	 */
	bool backClick()
	{
		bool isFlow = false;
		// Any open monster view is closed first, whatever the phase.
		if ( monsDispScene != null ) {
			monsDispScene.Exit();
			monsDispScene = null;
		}
		// From Display_e, back cancels the request; from a monster view it restores the dialog it
		// came from. Other phases, such as waiting for the server, return false and change nothing
		// else.
		switch (phase) {
		case Phase.Display_e:
			result = Result.CancelRequest_e;
			phase = Phase.Exit_e;
			isFlow = true;
			break;
		case Phase.FriendRequestMonsterInfo_e:
			CreateFriendCheckDialog();
			phase = Phase.Display_e;
			isFlow = true;
			break;
		case Phase.FriendSendMonsterInfo_e:
			CreateFriendSendDialog();
			phase = Phase.FriendRequestSend_e;
			isFlow = true;
			break;
		}

		return isFlow;
	}

	/*!
	 * @brief 画面右下のボタンのコールバック
	 * @return 成功ならtrueを返す
	 */
	bool decideClick( )
	{
		return false;
	}

	void initTitleBar()
	{
		param.mTopInfo.titleBar.Title = "title_friend_search";
		param.mTopInfo.titleBar.OnClickHandler = titleButtonDelegate;
		param.mTopInfo.titleBar.SetButtonString( MenuTitleBar.Button.left_e, MenuTitleBar.Kind.back_e );
		param.mTopInfo.titleBar.SetButtonVisible( MenuTitleBar.Button.left_e, true );
		param.mTopInfo.titleBar.SetButtonVisible( MenuTitleBar.Button.right_e, false );
		param.mTopInfo.titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, false );
	}

	/// <summary>
	/// Disables input, posts the searched player's gameuser_id to RequestFriend and waits in
	/// FriendRequestSend_e until getFriendRequestDelegate runs.
	/// </summary>
	void friendRequestReq()
	{
		allUIEnabled(false);
		packet.InitPacket();

		packet.SetParam("gameuser_id", param.mInfo.gameuserId);
		packet.post(apiName);
		sceneEnterServerAccess();
		phase = Phase.FriendRequestSend_e;
	}

	/// <summary>
	/// Each dialog builder attaches an AdditionalSender on layer 11 that carries the search result.
	/// It routes the monster button to friendSelectMonsterDelegate with key "check" or "send", and
	/// that key decides which dialog is rebuilt on return.
	/// </summary>
	void CreateFriendCheckDialog()
	{
		friendCheckDialog = sceneDialogBox("DialogFriendCheckAtSearchResult", friendChedkButtonDelegate, "check", new string[] { param.mInfo.nickname });
		AdditionalSender additionalController = null;
		additionalController = friendCheckDialog.CreateAdditionalControl<AdditionalSender>();
		additionalController.SearchResultInfo = param.mInfo;
		additionalController.SetMonsterButtonDelegate(friendSelectMonsterDelegate, "check");
		sceneSetLayer(additionalController.gameObject, 11);
	}

	void CreateFriendSendDialog()
	{
		friendSendDialog = sceneDialogBox("FriendSend", friendSendButtonDelegate, "send", new string[] { });
		AdditionalSender additionalController = null;
		additionalController = friendSendDialog.CreateAdditionalControl<AdditionalSender>();
		additionalController.SearchResultInfo = param.mInfo;
		additionalController.SetMonsterButtonDelegate(friendSelectMonsterDelegate, "send");
		sceneSetLayer(additionalController.gameObject, 11);
	}

	/// <summary>
	/// Toggles the title bar's left button, the main menu and the status avatar of the shared top
	/// info together; nothing happens if getIO returns no Param.
	/// </summary>
	void allUIEnabled(bool flg)
	{
		Param param = getIO<Param>();
		if (param == null)
			return;
		if( param.mTopInfo.titleBar != null ){
			param.mTopInfo.titleBar.SetButtonEnable( MenuTitleBar.Button.left_e, flg );
		}
		if( param.mTopInfo.mainMenu != null ){
			param.mTopInfo.mainMenu.ButtonEnabled = flg;
		}
		if( param.mTopInfo.status != null ){
			param.mTopInfo.status.AvatarEnabled = flg;
		}
	}
}
