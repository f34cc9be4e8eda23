/*
 * Shows another player's pending friend request and lets the user reject or accept it, then sends
 * that reply to the server. StartScene builds an optional detail panel and binds its buttons.
 * Button and title-bar callbacks only set _phase, and on the next frame UpdateScene turns each
 * wait phase into the matching dialog or sub scene. Dialog answers call friendRegistReq, which
 * posts the reply and holds _phase in a waiting state until getFriendRegistDelegate receives the
 * result. The scene ends through Exit_e with END_CODE_NORMAL, or with END_CODE_API_MAINTENANCE
 * when the network error handler ends with code 3.
 */
using UnityEngine;
using System;

public class FriendRegist : SceneBase
{
	private const float _scale = 0.04f;
	public const int END_CODE_NORMAL = 0;
	public const int END_CODE_API_MAINTENANCE = -1;
	/// <summary>
	/// Input read through getIO. mTopInfo supplies the shared title bar, main menu and status
	/// objects, mInfo is the requesting player, and isShowInfo decides whether the detail panel is
	/// built.
	/// </summary>
	public class Param
	{
		public ModeQuestMenu.Param mTopInfo;
		public FriendData.Info mInfo;
		public bool isShowInfo;
		public Param( ModeQuestMenu.Param topInfo, FriendData.Info info, bool showInfo, int dummy = 0 )
		{
			mTopInfo = topInfo;
			mInfo = info;
			isShowInfo = showInfo;
		}
	};
	/// <summary>
	/// Phases named wait... fire once. UpdateScene opens the dialog or sub scene and moves to the
	/// next name, which then idles until a callback changes it. The field starts at MakeScene_e,
	/// the enum's first value.
	/// </summary>
	enum Phase
	{
		MakeScene_e,
		Display_e,
		waitFriendRefuseDlg_e,
		FriendRefuseDlg_e,
		waitFriendRegistDlg_e,
		FriendRegistDlg_e,
		waitFriendRefuse_e,
		waitFriendRegist_e,
		waitFriendRefuseCompleteDlg_e,
		FriendRefuseCompleteDlg_e,
		waitFriendRegistCompleteDlg_e,
		FriendRegistCompleteDlg_e,
		waitFriendMaxDlg_e,
		FriendMaxDlg_e,
		waitMonsterDisplay_e,
		MonsterDisplay_e,

		waitExit_e,
		Exit_e,
		Abort_e,
	};
	Phase _phase;
	FriendData.Info _mInfo;
	/// <summary>
	/// Stays null when isShowInfo is false, so the panel, its tween controller and _messRoot are
	/// then never created.
	/// </summary>
	GameObject _detailObject;
	FriendAvatarDetailWindow _avatarDetailWindow = null;
	FriendMonsterDetailWindow _monsterDetailWindow = null;
	MonsterDisplay _monsDispScene = null;

	TweenController _tweenController;
	UIMessageRoot _messRoot;
	Vector3 _statOffset;
	PacketBase packet;

	/// <summary>
	/// When StartTween reports that close tween 2 started, the scene waits for finishedCloseTween.
	/// Otherwise it hides the panel and goes straight to Exit_e. This relies on _tweenController,
	/// which StartScene creates only when the panel is shown.
	/// </summary>
	public void Exit()
	{
		if (_tweenController.StartTween(2, new UITweener.OnFinished(finishedCloseTween))) {
			_phase = Phase.waitExit_e;
		} else {
			if (_detailObject != null) {
				VersionUtility.SetActive(_detailObject, false);
			}
			_phase = Phase.Exit_e;
		}
	}
	protected override void AwakeScene()
	{
		// The packet component is created here so its result delegate is wired before any request
		// can be posted.
		packet = gameObject.AddComponent<PacketBase>();
		packet.Delegate = getFriendRegistDelegate;
	}
	protected override void StartScene()
	{
		Param param = getIO<Param>();
		_mInfo = param.mInfo;
		initTitleBar();
		// Everything below builds the detail panel. Without it the scene has no buttons of its
		// own, and only the title bar's back button acts.
		if (getIO<Param>().isShowInfo) {
			_detailObject = _guiMng.InstantiateUI("FriendDetail");

			Transform avatar_transform = _detailObject.transform.Find("avatar");
			Transform monster_detail_transform = _detailObject.transform.Find("monster_detail");

			Transform left_button_transform = _detailObject.transform.Find("left_button");
			Transform right_button_transform = _detailObject.transform.Find("right_button");

			// Each child is looked up by name and skipped when missing, so a prefab lacking a part
			// still loads.
			if (avatar_transform) {
				_avatarDetailWindow = avatar_transform.gameObject.AddComponent<FriendAvatarDetailWindow>();
				_avatarDetailWindow.Info = _mInfo;
			}
			if (monster_detail_transform) {
				_monsterDetailWindow = monster_detail_transform.gameObject.AddComponent<FriendMonsterDetailWindow>();
				_monsterDetailWindow.Info = _mInfo;
			}

			if (left_button_transform) {
				Transform left_str_transform = left_button_transform.Find( "string" );
				if( left_str_transform ){
					UILabel left_str_label = left_str_transform.GetComponent<UILabel>();
					if( left_str_label ){
						left_str_label.text = TxtLib.getStringWithEnumWithKey( TxtLib.Lib.ButtonLib, "reject" );
					}
				}
			}
			if (right_button_transform) {
				Transform right_str_transform = right_button_transform.Find( "string" );
				if( right_str_transform ){
					UILabel right_str_label = right_str_transform.GetComponent<UILabel>();
					if( right_str_label ){
						right_str_label.text = TxtLib.getStringWithEnumWithKey( TxtLib.Lib.ButtonLib, "addFriend" );
					}
				}
			}

			// Tween 0 opens the panel; Exit later uses tween 2 to close it.
			_tweenController = _detailObject.AddComponent<TweenController>();
			_tweenController.StartTween(0, null);

			// Every ImageButton under the panel reports to imageButtonDelegate. The returned root
			// is what allUIEnabled toggles to block input during dialogs and requests.
			_messRoot = UIMessageManager.BindButtonMessage<ImageButton>(null, _detailObject, imageButtonDelegate, null, null, null);
			setMultiAspect();
		}
	}
	protected override void UpdateScene()
	{
		switch (_phase) {
		// On the first frame after StartScene this re-enables input and starts accepting button
		// presses.
		case Phase.MakeScene_e:
			allUIEnabled(true);
			_phase = Phase.Display_e;
			break;
		case Phase.Display_e:
			break;
		// Opens the reject confirmation with the requester attached through an AdditionalSender on
		// layer 11, then waits in FriendRefuseDlg_e for friendRefuseDlgDelegate.
		case Phase.waitFriendRefuseDlg_e:
			{
				DialogBase dlg = sceneDialogBox("doYouDenialFriendRequest", friendRefuseDlgDelegate);
				AdditionalSender add = dlg.CreateAdditionalControl<AdditionalSender>();
				add.FriendInfo = _mInfo;
				sceneSetLayer(add.gameObject, 11);
				_phase = Phase.FriendRefuseDlg_e;
			}
			break;
		case Phase.FriendRefuseDlg_e:
			break;
		case Phase.waitFriendRegistDlg_e:
			{
				DialogBase dlg = sceneDialogBox("doYouRequestFriend", friendRegistDlgDelegate);
				AdditionalSender add = dlg.CreateAdditionalControl<AdditionalSender>();
				add.FriendInfo = _mInfo;
				sceneSetLayer(add.gameObject, 11);
				_phase = Phase.FriendRegistDlg_e;
			}
			break;
		case Phase.FriendRegistDlg_e:
			break;
		case Phase.waitFriendRefuse_e:
			break;
		case Phase.waitFriendRegist_e:
			break;
		case Phase.waitFriendRefuseCompleteDlg_e:
			sceneDialogBox("deniedFriendRequest", friendRefuseCompleteDelegate);
			_phase = Phase.FriendRefuseCompleteDlg_e;
			break;
		case Phase.FriendRefuseCompleteDlg_e:
			break;
		case Phase.waitFriendRegistCompleteDlg_e:
			sceneDialogBox("registrationFriend", friendRegistCompleteDelegate);
			_phase = Phase.FriendRegistCompleteDlg_e;
			break;
		case Phase.FriendRegistCompleteDlg_e:
			break;
		case Phase.waitFriendMaxDlg_e:
			sceneDialogBox("registrationCountIsMax", friendMaxDlgDelegate);
			_phase = Phase.FriendMaxDlg_e;
			break;
		case Phase.FriendMaxDlg_e:
			break;
		// Opens the requester's leader monster in a MonsterDisplay sub scene, hides the panel and
		// enables the title bar's back button, which backClick uses to return.
		case Phase.waitMonsterDisplay_e:
			{
				_monsDispScene = entrySubScene<MonsterDisplay>(
					new MonsterDisplay.Param(_mInfo.leader, true));
				_phase = Phase.MonsterDisplay_e;

				getIO<Param>().mTopInfo.titleBar.SetButtonEnable( MenuTitleBar.Button.left_e, true );
				VersionUtility.SetActive(_detailObject, false);
			}
			break;
		case Phase.MonsterDisplay_e:
			break;
				
		case Phase.Exit_e:
			sceneExit(new EndResult(END_CODE_NORMAL));
			break;
		// Waits for the fade to finish before changing to the Boot scene.
		case Phase.Abort_e:
			if (!sceneIsFadeEnd()) {
				break;
			}
			sceneChange("Boot", true);
			break;
		}
	}
	protected override void DestroyScene()
	{
		if (_detailObject != null)
			GameObject.Destroy(_detailObject);
	}
	/// <summary>
	/// Presses are ignored while exiting, so a second back tap cannot restart Exit. Otherwise the
	/// left button goes to backClick and the right one to decideClick, which always answers false.
	/// </summary>
	bool titleButtonDelegate(MenuTitleBar.Button buttonSide )
	{
		bool isFlow = false;
		
		switch( _phase ){
		case Phase.waitExit_e:
		case Phase.Exit_e:
			return true;
		default:
			break;
		}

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
	/// Presses are acted on only in Display_e; in any other phase they are swallowed by returning
	/// true. The OK sound plays for every press that gets past that check, even for names not
	/// matched below.
	/// </summary>
	bool imageButtonDelegate(UIMessage instance, object obj)
	{
		GameObject btnObject = instance.gameObject;

		switch( _phase ){
		case Phase.waitExit_e:
		case Phase.Exit_e:
			return true;
		default:
			break;
		}
		if (_phase != Phase.Display_e)
			return true;

		switch (btnObject.name) {
		case "left_button":
			_phase = Phase.waitFriendRefuseDlg_e;
			break;
		case "right_button":
			// Accepting is stopped up front when the friend list is full. With 50 friends and
			// maxFriend 50 the comparison fails, and the max dialog opens instead of the
			// confirmation.
			if( FriendData.GetFriendNum() < UserData.info.maxFriend ){
				_phase = Phase.waitFriendRegistDlg_e;
			}
			else {
				_phase = Phase.waitFriendMaxDlg_e;
			}
			break;
		case "MonsterFrame":
		case "detail":
			_phase = Phase.waitMonsterDisplay_e;
			break;
		default:
			break;
		}
		SoundManager.PlaySE( SoundManager.SEID.ok_e );
		return true;
	}
	/// <summary>
	/// Button index 0 cancels and returns to Display_e. Any other index sends the reply with
	/// consent false, which is the reject path.
	/// </summary>
	void friendRefuseDlgDelegate(DialogBoxBase instance, string key, int idx)
	{
		if (idx == 0) {
			allUIEnabled(true);
			_phase = Phase.Display_e;
		} else {
			friendRegistReq(false);
		}
	}
	void friendRegistDlgDelegate(DialogBoxBase instance, string key, int idx)
	{
		if (idx == 0) {
			allUIEnabled(true);
			_phase = Phase.Display_e;
		} else {
			friendRegistReq(true);
		}
	}
	void friendRefuseCompleteDelegate(DialogBoxBase instance, string key, int idx)
	{
		_phase = Phase.Exit_e;
	}
	void friendRegistCompleteDelegate(DialogBoxBase instance, string key, int idx)
	{
		_phase = Phase.Exit_e;
	}
	void friendMaxDlgDelegate(DialogBoxBase instance, string key, int idx)
	{
		allUIEnabled(true);
		_phase = Phase.Display_e;
	}
	public const string apiName = "ReplyRequestFriend";
	/// <summary>
	/// Handles the server reply for ReplyRequestFriend. Both friend-limit results show a dialog and
	/// return to Display_e without touching local friend data. Other failures hand the packet to
	/// NetworkErrorHandler, whose end is handled in EndSubSceneNotify. On success, the current
	/// waiting phase tells which reply finished.
	/// </summary>
	void getFriendRegistDelegate(PacketBase.Result resultCode, string result_data)
	{
		sceneExitServerAccess();
		
		switch (resultCode) {
		case PacketBase.Result.friend_max_value_e:
			sceneDialogBox("registrationCountIsMax", delegate(DialogBoxBase dlg, string key, int buttonIdx) {
				allUIEnabled(true);
				_phase = Phase.Display_e;
			}, "friend max value", new string[]{""});
			break;
		case PacketBase.Result.friend_max_value_target_e:
			sceneDialogBox("CantApproveFriend", delegate(DialogBoxBase dlg, string key, int buttonIdx) {
				allUIEnabled(true);
				_phase = Phase.Display_e;
			}, "friend max value", new string[]{""});
			break;
		default:
			if (resultCode != PacketBase.Result.success_e) {
				entrySubScene<NetworkErrorHandler>(packet);
				return;
			}
			allUIEnabled(true);
			// A reject removes the received request, then falls through to lower the friend badge
			// by one and call sceneExitServerAccess a second time.
			if (_phase == Phase.waitFriendRefuse_e) {
				_phase = Phase.waitFriendRefuseCompleteDlg_e;
				FriendData.RemoveReceive(_mInfo);
			} else if (_phase == Phase.waitFriendRegist_e) {
				_phase = Phase.waitFriendRegistCompleteDlg_e;
				_mInfo.flag |= 1u;
				FriendData.AddFriend(_mInfo);
				FriendData.RemoveReceive(_mInfo);
				break;
			}
			getIO<Param>().mTopInfo.mainMenu.addBadgeNumber(MainMenu.Button.button_friend, -1);
			sceneExitServerAccess();
			break;
		}
	}
	/// <summary>
	/// Only NetworkErrorHandler results are acted on. Code -1 leaves through Exit_e with
	/// END_CODE_NORMAL, and code 3 exits at once with END_CODE_API_MAINTENANCE. Any other code
	/// leaves _phase as it was.
	/// </summary>
	protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
	{
		Type type = endScene.GetType();
		int endCode = result.EndCode;
		
		if (type == typeof(NetworkErrorHandler)) {
			if (endCode == -1) {
				allUIEnabled(true);
				_phase = Phase.Exit_e;
			} else if (endCode == 3) {
				allUIEnabled(true);
				sceneExit(new EndResult(END_CODE_API_MAINTENANCE));
			}
		}
	}
	/// <summary>
	/// Callback for the close tween started in Exit; it hides the panel so the next UpdateScene
	/// ends the scene.
	/// </summary>
	void finishedCloseTween(UITweener tween)
	{
		if (_detailObject != null) {
			VersionUtility.SetActive(_detailObject, false);
		}
		_phase = Phase.Exit_e;
	}
	/// <summary>
	/// Disables input and posts ReplyRequestFriend with the requester's gameuser_id and consent "1"
	/// for accept or "2" for reject. The waiting phase it sets lets getFriendRegistDelegate tell
	/// the two replies apart.
	/// </summary>
	void friendRegistReq(bool bConsent)
	{
		allUIEnabled(false);
		packet.InitPacket();

		packet.SetParam("gameuser_id", _mInfo.gameuserId);
		if (bConsent) {
			packet.SetParam("consent", "1");
			packet.post(apiName);
			sceneEnterServerAccess();
			_phase = Phase.waitFriendRegist_e;
		} else {
			packet.SetParam("consent", "2");
			packet.post(apiName);
			sceneEnterServerAccess();
			_phase = Phase.waitFriendRefuse_e;
		}
	}
	/// <summary>
	/// Configures the shared title bar: back on the left, right button hidden and disabled.
	/// Registering titleButtonDelegate routes its clicks to this scene.
	/// </summary>
	void initTitleBar()
	{
		Param param = getIO<Param>();

		param.mTopInfo.titleBar.Title = "title_friend_regist";
		param.mTopInfo.titleBar.OnClickHandler = titleButtonDelegate;
		param.mTopInfo.titleBar.SetButtonString( MenuTitleBar.Button.left_e, MenuTitleBar.Kind.back_e );
		param.mTopInfo.titleBar.SetButtonVisible( MenuTitleBar.Button.left_e, true );
		param.mTopInfo.titleBar.SetButtonVisible( MenuTitleBar.Button.right_e, false );
		param.mTopInfo.titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, false );
	}
	/// <summary>
	/// From the monster view, back closes the MonsterDisplay sub scene, shows the panel again and
	/// returns to Display_e. From any other phase it starts Exit. Both paths return true.
	/// </summary>
	bool backClick()
	{
		bool isFlow = false;
		switch( _phase ) {
		case Phase.waitMonsterDisplay_e:
		case Phase.MonsterDisplay_e:
			if (_monsDispScene != null ) {
				_monsDispScene.Exit();
				_monsDispScene = null;
			}
			if (_detailObject != null) {
				VersionUtility.SetActive(_detailObject, true);
			}
			allUIEnabled( true );
			_phase = Phase.Display_e;
			isFlow = true;
			break;
		default:
			Exit();
			isFlow = true;
			break;
		}

		return isFlow;
	}
	bool decideClick()
	{
		return false;
	}
	/// <summary>
	/// Toggles input on the panel buttons, the title bar's left button, the main menu and the
	/// status avatar together. _messRoot is checked on its own because it is null when no panel was
	/// built; the rest are skipped if getIO returns no Param.
	/// </summary>
	void allUIEnabled(bool flg)
	{
		Param param = getIO<Param>();
		if( _messRoot != null ){
			_messRoot.IsEnabled = flg;
		}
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
	protected override void setMultiAspect()
	{
		_screen.setMultiAspectChildTop(_detailObject);
	}
}
