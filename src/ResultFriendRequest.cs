/*
 * Runs the friend-request screen shown after a battle as a phase machine that UpdateScene polls
 * every frame. Nearly every transition happens in a callback, which writes `phase`: the dialog
 * buttons, the packet result, the network error sub-scene and the title bar back button. Choosing
 * to send posts RequestFriend with the helper's gameuser_id. On success a send dialog appears; on
 * failure checkApiError shows a message or hands the packet to NetworkErrorHandler. StartScene
 * must fill `param` before the first update, because both dialog builders read param.mHelper.
 */
using ObneRix.Event;

/// <summary>
/// リザルトのフレンド申請画面.
/// </summary>
public class ResultFriendRequest : SceneBase {
	/// <summary>
	/// Scene input read through getIO. mHelper supplies the nickname, the id that is sent and the
	/// leader that is displayed. mTopInfo supplies the title bar and the avatar status switched
	/// while monster details are open.
	/// </summary>
	public class Param {
		public ModeQuestMenu.Param mTopInfo;
		public HelperData.Info mHelper;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="topInfo">クエスト選択のパラメータ.</param>
		/// <param name="helperInfo">選択したサポートの情報.</param>
		public Param(ModeQuestMenu.Param topInfo, HelperData.Info helperInfo) {
			this.mTopInfo = topInfo;
			this.mHelper = helperInfo;
		}
	}

	/// <summary>
	/// フレンド申請のステート.
	/// </summary>
	private enum Phase {
		Init_e = 0,
		WaitInput_e,
		FriendRequestMonsterInfo_e,
		FriendSendMonsterInfo_e,
		WaitFriendRequestSend_e,
		FriendRequestSend_e,
		Result_e,
		ToTitle_e,
		ToTitleWait_e,
		Exit_e
	};

	public const string apiName = "RequestFriend";
	private Phase phase;
	/// <summary>
	/// Created in AwakeScene with getFriendRequestDelegate as its callback, so every post made by
	/// this scene reports back to that method.
	/// </summary>
	private PacketBase packet;

	private DialogBase friendCheckDialog;
	private DialogBase friendSendDialog;

	/// <summary>
	/// Key of the check dialog. A subclass can replace it in AwakeScene before calling the base,
	/// because CreateFriendCheckDialog reads it again each time it rebuilds the dialog.
	/// </summary>
	protected string dialogFriendName = "DialogFriendCheckAtBattleResult";
	private Param param;

	private HelperData.Info mHelper;
	/// <summary>
	/// Set when friendSelectMonsterDelegate enters the monster detail sub-scene;
	/// closeFriendMonsterInfo calls Exit on it and clears it.
	/// </summary>
	private MonsterDisplay monsDispScene;

	/// <summary>
	/// アウェイク.
	/// </summary>
	protected override void AwakeScene() {
		packet = gameObject.AddComponent<PacketBase>();
		packet.Delegate = getFriendRequestDelegate;
		phase = Phase.Init_e;
	}

	/// <summary>
	/// 開始.
	/// </summary>
	protected override void StartScene() {
		// Resetting to Init_e here means the check dialog is built on the first update that
		// follows, after param is available.
		param = getIO<ResultFriendRequest.Param>();
		phase = Phase.Init_e;
	}

	/// <summary>
	/// 更新.
	/// </summary>
	protected override void UpdateScene() {
		switch (phase) {
		case Phase.Init_e:
			// The dialog is built once and the phase moves straight on. WaitInput_e then idles
			// until friendChedkButtonDelegate chooses exit or send.
			CreateFriendCheckDialog();
			phase = Phase.WaitInput_e;
			break;
		case Phase.WaitInput_e:
			break;
		// Both detail phases idle until the title bar back button calls closeFriendMonsterInfo.
		case Phase.FriendRequestMonsterInfo_e:
		case Phase.FriendSendMonsterInfo_e:
			break;
		case Phase.WaitFriendRequestSend_e:
			// friendRequestReq itself switches to Result_e, so the next frame does not post again.
			// Result_e then idles until getFriendRequestDelegate or an error dialog moves on.
			friendRequestReq();
			break;
		case Phase.Result_e:
			break;
		case Phase.ToTitle_e:
			// Starts a 1.0 fade and waits, so the change to the Boot scene happens only once
			// sceneIsFadeEnd reports true.
			sceneSetFadeOut(1.0f);
			phase = Phase.ToTitleWait_e;
			break;
		case Phase.ToTitleWait_e:
			if (sceneIsFadeEnd()) {
				sceneChange("Boot");
			}
			break;
		case Phase.Exit_e:
			sceneExit(new EndResult(0));
			break;
		}
	}

	/// <summary>
	/// デストロイ.
	/// </summary>
	protected override void DestroyScene() {
		// The bool test skips dialog fields that were never assigned.
		if ( friendCheckDialog ) {
			friendCheckDialog.Close(true, 0.15f, false);
		}
		if (friendSendDialog) {
			friendSendDialog.Close(true, 0.15f, false);
		}
	}

	/// <summary>
	/// モンスター詳細画面を閉じた.
	/// </summary>
	public void closeFriendMonsterInfo() {
		// Restores the dialog that was open before the details were shown. Check returns to
		// WaitInput_e; send returns to FriendRequestSend_e. In any other phase no dialog is
		// rebuilt.
		if ( null != monsDispScene ) {
			monsDispScene.Exit();
			monsDispScene = null;
		}
		switch(phase) {
		case ResultFriendRequest.Phase.FriendRequestMonsterInfo_e:
			CreateFriendCheckDialog();
			phase = ResultFriendRequest.Phase.WaitInput_e;
			break;
		case ResultFriendRequest.Phase.FriendSendMonsterInfo_e:
			CreateFriendSendDialog();
			phase = ResultFriendRequest.Phase.FriendRequestSend_e;
			break;
		}
	}

	/// <summary>
	/// フレンド申請ダイアログ作成.
	/// </summary>
	private void CreateFriendCheckDialog()
	{
		// The helper's nickname goes in as the dialog parameter, and "check" is the key passed
		// back to the button callback.
		friendCheckDialog = sceneDialogBox(dialogFriendName, friendChedkButtonDelegate, "check", param.mHelper.nickname);

		AdditionalSender friendMessage = null;
		// The attached sender control shows the helper and a monster button. Its "check" key tells
		// friendSelectMonsterDelegate which dialog to restore afterwards.
		friendMessage = friendCheckDialog.CreateAdditionalControl<AdditionalSender>();
		friendMessage.HelperInfo = param.mHelper;
		friendMessage.EnabledMessage = true;
		friendMessage.SetMonsterButtonDelegate(friendSelectMonsterDelegate, "check");
		sceneSetLayer(friendMessage.gameObject, 11);
	}

	/// <summary>
	/// フレンド申請ダイアログ作成.
	/// </summary>
	private void CreateFriendSendDialog()
	{
		// The send dialog has no nickname parameter, and its single handler exits on any button.
		friendSendDialog = sceneDialogBox("FriendSend", friendSendButtonDelegate, "send");

		AdditionalSender friendMessage = null;
		friendMessage = friendSendDialog.CreateAdditionalControl<AdditionalSender>();
		friendMessage.HelperInfo = param.mHelper;
		friendMessage.EnabledMessage = true;
		friendMessage.SetMonsterButtonDelegate(friendSelectMonsterDelegate, "send");
		sceneSetLayer(friendMessage.gameObject, 11);
	}

	/// <summary>
	/// フレンド申請詳細ダイアログの入力.
	/// </summary>
	/// <param name="instance"></param>
	/// <param name="key"></param>
	/// <param name="buttonIdx"></param>
	private void friendChedkButtonDelegate(DialogBoxBase instance, string key, int buttonIdx) {
		// Button 0 exits without sending. Button 1 queues the request for the next update. Any
		// other index leaves the phase unchanged.
		switch ( buttonIdx ) {
		case 0:
			phase = Phase.Exit_e;
			break;
		case 1:
			phase = Phase.WaitFriendRequestSend_e;
			break;
		}
	}

	private void friendSendButtonDelegate(DialogBoxBase instance, string key, int buttonIdx) {
		phase = Phase.Exit_e;
	}

	/// <summary>
	/// フレンド申請通信. 
	/// </summary>
	private void friendRequestReq() {
		// Resets the packet before adding the single gameuser_id parameter. The server-access call
		// made here is matched by sceneExitServerAccess in getFriendRequestDelegate.
		packet.InitPacket();
		packet.SetParam("gameuser_id", param.mHelper.gameuserId);
		packet.post(apiName);
		sceneEnterServerAccess();
		phase = Phase.Result_e;
	}

	/// <summary>
	/// フレンド申請結果を受け取る.
	/// </summary>
	private void getFriendRequestDelegate(PacketBase.Result resultCode, string result_data) {
		// Leaves server access first, so the indicator ends before any dialog or sub-scene opens.
		sceneExitServerAccess();
		
		if (resultCode != PacketBase.Result.success_e) {
			// The phase stays on the idle Result_e while the error dialog or NetworkErrorHandler
			// decides where to go next.
			phase = Phase.Result_e;
			checkApiError(resultCode, result_data);
		} else {
			CreateFriendSendDialog();
			phase = Phase.FriendRequestSend_e;
		}
	}

	/// <summary>
	/// The invalid state and invalid param codes show an error number taken from
	/// ApiErrorCodeFactory for the last API name. The friend-limit and friend-status codes show
	/// fixed messages. Every other code enters NetworkErrorHandler, whose end is handled in
	/// EndSubSceneNotify.
	/// </summary>
	private void checkApiError(PacketBase.Result resultCode, string result_data) {
		switch (resultCode) {
		case PacketBase.Result.invalid_state_e:
			sceneDialogBox("errSendRequestFailureWithErrorNum", errorDialogDelegate, "invalidStateError", ApiErrorCodeFactory.GetErrorCode(packet.latestApiName, resultCode));
			break;
		case PacketBase.Result.invalid_param_e:
			sceneDialogBox("errSendRequestFailureWithErrorNum", errorDialogDelegate, "invalidParamError", ApiErrorCodeFactory.GetErrorCode(packet.latestApiName, resultCode));
			break;
		case PacketBase.Result.friend_max_value_e:
			// Both limit cases share the key "friend max value" but use different texts: this one
			// for the user's own limit, the next for the target's.
			sceneDialogBox("registrationCountIsMax", errorDialogDelegate, "friend max value", string.Empty);
			break;
		case PacketBase.Result.friend_max_value_target_e:
			sceneDialogBox("friendApprovalMax", errorDialogDelegate, "friend max value", string.Empty);
			break;
		case PacketBase.Result.friend_status_friend_e:
			sceneDialogBox("friendStatusFriend", errorDialogDelegate, "friend_status_friend", string.Empty);
			break;
		case PacketBase.Result.friend_status_waiting_e:
			sceneDialogBox("friendStatusWaiting", errorDialogDelegate, "friend_status_waiting", string.Empty);
			break;
		case PacketBase.Result.friend_status_request_e:
			sceneDialogBox("friendStatusRequest", errorDialogDelegate, "friend_status_request", string.Empty);
			break;
		default:
			entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
	}

	private void errorDialogDelegate(DialogBoxBase dlg, string key, int buttonIdx) {
		// Only button 0 exits. Other indices leave the scene waiting in Result_e.
		if (buttonIdx == 0) {
			phase = Phase.Exit_e;
		}
	}

	/// <summary>
	/// サブシーン終了.
	/// </summary>
	/// <param name="endScene">終了したサブシーン情報.</param>
	/// <param name="result">サブシーンの終了理由.</param>
	protected override void EndSubSceneNotify(SceneBase endScene, EndResult result) {
		// Only NetworkErrorHandler endings are acted on. Cancel exits, and Return rebuilds the
		// check dialog so the user can try again. Other end codes and other sub-scenes change
		// nothing.
		System.Type sceneType = endScene.GetType();
		int endCode = result.EndCode;

		if (sceneType == typeof(NetworkErrorHandler)) {
			if (endCode == (int)NetworkErrorHandler.EndCode.Cancel_e) {
				// フレンド情報なしでリトライした場合(ありえない)
				phase = Phase.Exit_e;
			}
			// 続行
			else if ( endCode == (int)NetworkErrorHandler.EndCode.Return_e ) {
				CreateFriendCheckDialog();
				phase = Phase.WaitInput_e;
			}
		}
	}

	/// <summary>
	/// モンスター選択
	/// </summary>
	/// <param name="key">親から渡されたキー情報</param>
	private bool friendSelectMonsterDelegate(UIMessage instance, string key, AdditionalSender sender) {
		// 見たいモンスターの情報がない場合は、何もしない
		if (null == sender.HelperInfo) {	// ありえない
			// Returning false opens nothing and keeps the current phase.
			return false;
		}

		// モンスター詳細画面へ飛ぶ
		MonsterDisplay.Param monsDispSceneParam = new MonsterDisplay.Param(sender.HelperInfo.leader, true, 0, null, 0, true, 0, false);
		// Opens the details for the helper's leader monster and hides the avatar while they are
		// shown.
		monsDispScene = entrySubScene<MonsterDisplay>(monsDispSceneParam);
		param.mTopInfo.status.AvatarEnabled = false;

		// The dialog's key records which dialog closeFriendMonsterInfo must rebuild. An unknown
		// key ends the scene.
		switch (key) {
		case "check":
			phase = Phase.FriendRequestMonsterInfo_e;break;
		case "send":
			phase = Phase.FriendSendMonsterInfo_e;break;
		default:	// ありえない
			phase = Phase.Exit_e;
			break;
		}

		// ここで使われていたダイアログとかフッターを消しておく
		switch(phase) {
		case Phase.FriendRequestMonsterInfo_e:
		case Phase.FriendSendMonsterInfo_e:
			// Shows a back button wired to titleButtonDelegate. Both dialogs are closed because
			// one of them is rebuilt on return.
			param.mTopInfo.titleBar.SetButtonString(MenuTitleBar.Button.left_e, MenuTitleBar.Kind.back_e);
			param.mTopInfo.titleBar.SetButtonVisible(MenuTitleBar.Button.left_e, true);
			param.mTopInfo.titleBar.OnClickHandler = titleButtonDelegate;
			if ( friendCheckDialog ) {
				friendCheckDialog.Close(true, 0.15f, false);
			}
			if ( friendSendDialog ) {
				friendSendDialog.Close(true, 0.15f, false);
			}
			break;
		}
		// Returns true even when an unknown key set Exit_e.
		return true;
	}

	/// <summary>
	/// タイトルバーのボタン.
	/// </summary>
	/// <param name="buttonSide">ボタン位置.</param>
	private bool titleButtonDelegate(MenuTitleBar.Button buttonSide) {
		// Only the left button closes the details, hides itself, unhooks the handler and returns
		// true. The right button returns false.
		bool isAlways = false;
		switch (buttonSide) {
		case MenuTitleBar.Button.left_e:
			closeFriendMonsterInfo();
			param.mTopInfo.titleBar.SetButtonVisible(MenuTitleBar.Button.left_e, false);
			param.mTopInfo.titleBar.OnClickHandler = null;
			isAlways = true;
			break;
		case MenuTitleBar.Button.right_e:
			break;
		}

		return isAlways;
	}
}
