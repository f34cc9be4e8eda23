/*
 * Shows a search window where the player enters another user's numeric id, which is sent to
 * SearchUserFromUid as a twelve-digit zero-padded "user_uid". UpdateScene drives a phase machine.
 * In Display_e the decide button is enabled only for all-digit input, and waitFriendSearch_e posts
 * the request once. The reply handler then shows a not-found dialog, opens the FriendRequest sub
 * scene with the found user, or hands the packet to NetworkErrorHandler. Sub scene endings bring
 * the window back to Display_e, and Exit plays a close tween before the menu is left. Image
 * buttons also copy the player's own id to the clipboard and call PluginInterface.LaunchAppStore.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//----------------------------------------------------------------------------
/*!
	@brief	フレンド検索
*/
//----------------------------------------------------------------------------
public class FriendSearch : ModeQuestMenu
{
	public const string apiName = "SearchUserFromUid";
	public enum EaseDirection
	{
		forward_e,	//!< 前進
		backward_e,	//!< 後退
	}

	//! フェーズ
	public enum Phase
	{
		makeWindow_e,		//!< Window生成
		Display_e,	//!< ウィンドウ表示
		waitFriendSearch_e,	//!< フレンド検索待ち
		FriendSearch_e,	//!< フレンド検索
		waitSearchError_e,	//<! エラー表示待ち
		SearchError_e,	//!< 検索エラー
		waitFriendRequest_e,	//!< リクエスト待ち
		FriendRequest_e,// フレンドリクエスト
		waitExit_e, //<! トゥイーンによるexit待ち
		Exit_e,		//!< 退出
		Abort_e,		//!< 中断
	}

	//-------------------------------------------------------------------------------
	private Phase phase = Phase.makeWindow_e;
	//------
	GameObject _FriendSearchObject = null;
	FriendSearchWindow _FriendSearchWindow = null;

	DialogBoxBase _ErrorDialog = null;

	//-------------------------------------------------------------------------------
	TweenController _tweenController;	// トゥイーン管理

	/// <summary>
	/// Last submitted search text. It is restored into the field when a search is not found or a
	/// friend request is not completed.
	/// </summary>
	private string _inputStr = string.Empty;
	/*!
		@brief	exit
		exit処理
	*/
	public override bool Exit()
	{
		// Tween 2 is started as the close animation. If it starts, the phase waits until
		// finishedCloseTween sets Exit_e; otherwise the menu exits on the next update.
		if(_tweenController.StartTween(2, finishedCloseTween)) {
			phase = Phase.waitExit_e;
		}
		else {
			phase = Phase.Exit_e;
		}
		return true;
	}

	// -------------------------------------------------------------------------------
	PacketBase packet = null;
	// -------------------------------------------------------------------------------
	/*!
		@brief	生成
	*/
	protected override void AwakeScene()
	{
		packet = gameObject.AddComponent<PacketBase>();
		packet.Delegate = getFriendSearchDelegate;
	}
	/*!
		@brief	開始
	*/
	protected override void StartScene()
	{
		//--Window生成
		createUI();
		//--title bar
		initTitleBar();
	}
	/*!
		@brief	更新
	*/
	protected override void UpdateScene()
	{
		switch(phase) {
		case Phase.makeWindow_e:
			break;
		case Phase.Display_e:
			//-入力がない場合は、決定ボタンを選択できない。
			if(0 < _FriendSearchWindow.InputLength && System.Text.RegularExpressions.Regex.IsMatch(_FriendSearchWindow.InputText, "^[0-9]+$")){
				titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, true);
			}
			else if(0==_FriendSearchWindow.InputLength) {
				titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);
			}
			else {
				titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);
			}
			break;
		case Phase.waitFriendSearch_e:
			//---
			friendSearchReq();
			break;
		case Phase.FriendSearch_e:
			break;
		case Phase.waitFriendRequest_e:
			break;
		case Phase.FriendRequest_e:
			break;
		case Phase.waitSearchError_e:
			// Waits until the error dialog is null or destroyed. SearchError_e then returns to
			// Display_e on the next update.
			if(!_ErrorDialog) {
				phase = Phase.SearchError_e;
			}
			break;
		case Phase.SearchError_e:
			phase = Phase.Display_e;
			break;
		case Phase.Exit_e:
			menuExit(new SceneBase.EndResult((int)FriendTop.Result.none_e));
			break;
		case Phase.Abort_e:
			if(!sceneIsFadeEnd()) {
				break;
			}
			sceneChange("Boot", true);
			break;
		}
	}
	/*!
		@brief	消失
	*/
	protected override void DestroyScene()
	{
	}
	//-------------------------------------------------------------------------------
	/*!
		@brief	サブシーン終了通知
		@param	endScene	終了したサブシーン
		@param	result		終了値
	*/
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		int code = result.EndCode;
		Type endType = endScene.GetType();
		if(endType==typeof(NetworkErrorHandler)) {
			// Cancel or Return after a network error leaves the menu. Other endings keep the
			// current phase.
			if(code==(int)NetworkErrorHandler.EndCode.Cancel_e || code==(int)NetworkErrorHandler.EndCode.Return_e) {
				phase = Phase.Exit_e;
			}
		}
		else if(endType==typeof(FriendRequest))
		{
			_FriendSearchWindow.Hide = false;
			allUIEnabled(true);
			phase = Phase.Display_e;
			initTitleBar();
			enabledEvent(_FriendSearchObject, true);
			// After a request is sent, the field is cleared. Otherwise the last search text is put
			// back.
			if(code==(int)FriendRequest.Result.SuccessFriendRequest_e) {
				_inputStr = string.Empty;
				_FriendSearchWindow.InputText = string.Empty;
			}
			else {
				_FriendSearchWindow.InputText = _inputStr;
			}
		}
		else {
			_FriendSearchWindow.Hide = false;
			allUIEnabled(true);
			phase = Phase.Display_e;
			initTitleBar();
			enabledEvent(_FriendSearchObject, true);
		}
	}
	/*!
		@brief	タイトルバーボタンイベント
		@param	buttonSide ボタン種類
		@return	true 入力を処理した
	*/
	bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
	{
		bool ret = false;

		switch(phase) {
		// Presses during the closing tween or exit are ignored.
		case Phase.waitExit_e:
		case Phase.Exit_e:
			return false;
		}

		switch(buttonSide) {
		case MenuTitleBar.Button.left_e:
			ret = backClick();
			break;
		case MenuTitleBar.Button.right_e:
			ret = decideClick();
			break;
		}
		return ret;
	}

	/// <summary>
	/// Shared by all instances and built on first use. It maps button object names to the cases
	/// below.
	/// </summary>
	private static Dictionary<string, int> buttonNameIndex;
	/*!
		@brief	イメージボタンイベント
		@param	instance ボタンイベント指定
		@param	obj ボタンデータ
		@return	true 入力を処理した
	*/
	bool imageButtonDelegate(UIMessage instance, object obj)
	{
		GameObject obj2 = instance.gameObject;
		bool ret = false;

		switch(phase) {
		case Phase.waitExit_e:
		case Phase.Exit_e:
			return false;
		}

		// Image buttons act only while the window is displayed and waiting for input.
		switch(phase) {
		case Phase.Display_e:
		break;
		default:
		return ret;
		}

		string key2 = obj2.name;
		int wkValue;
		if (key2 != null) {
			if(buttonNameIndex == null) {
				Dictionary<string, int> mapping = new Dictionary<string, int>(3);
				mapping.Add("search", 0);
				mapping.Add("copy", 1);
				mapping.Add("website", 2);
				buttonNameIndex = mapping;
			}

			if(buttonNameIndex.TryGetValue(key2, out wkValue))
			{
				switch(wkValue)
				{
				case 0: // search
					// UpdateScene posts the search on its next run.
					phase = Phase.waitFriendSearch_e;
					ret = true;
					break;
				case 1: // copy
					// Copies the player's own displayed id, then shows a confirmation whose close
					// re-enables input.
					PluginInterface.SetClipboardString("gameuser_id", UserData.info.viewUserUid);
					ret = true;
					sceneDialogBox("completeClipboardCopy", delegate(DialogBoxBase dlg, string key, int buttonIdx){
						allUIEnabled(true);
					}, null);
					break;
				case 2: // website
					PluginInterface.LaunchAppStore("com.example.game.app");
					break;
				}
			}
		}
		return ret;
	}
	//-------------------------------------------------------------------------------
	void getFriendSearchDelegate(PacketBase.Result resultCode, string result_data)
	{
		sceneExitServerAccess();
		// The window is hidden while a dialog or sub scene shows the result.
		_FriendSearchWindow.Hide = true;

		switch(resultCode)
		{
		case PacketBase.Result.not_found_e:
		case PacketBase.Result.invalid_param_e:
			// Not-found and invalid-parameter replies reopen the window with the previous input
			// once the dialog closes.
			_ErrorDialog = sceneDialogBox("errFriendNotFoundWithErrorNum", delegate(DialogBoxBase dlg, string key, int buttonIdx){
				_FriendSearchWindow.Hide = false;
				phase = Phase.Display_e;
				allUIEnabled(true);
				enabledEvent(_FriendSearchObject, true);
				_FriendSearchWindow.InputText = _inputStr;
			}, string.Empty, string.Empty);
			break;
		case PacketBase.Result.success_e:
			phase = Phase.waitFriendRequest_e;
			FriendData.SearchResult result = packet.Server.JsonDecode<FriendData.SearchResult>(result_data);
			if(result != null){
				// Prepares the found user's leader monster data before FriendRequest shows it.
				UserMonsterData.InitMonsterInfo(result.leader);
				entrySubScene<FriendRequest>(new FriendRequest.Param(getIO<Param>(), result, true));
			}
			else{
				enabledEvent(_FriendSearchObject, true);
			}
			break;
		default:
			// NetworkErrorHandler takes the failed packet, and UpdateScene waits in
			// waitSearchError_e.
			phase = Phase.waitSearchError_e;
			entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
	}
	//-------------------------------------------------------------------------------
	void finishedCloseTween(UITweener tween)
	{
		phase = Phase.Exit_e;
	}
	//-------------------------------------------------------------------------------
	void allUIEnabled(bool flg)
	{
		// 様々な入力を制御するぜ
		Param currentSceneIO = getIO<Param>();
		// Returns without any change when no scene parameters are set.
		if(currentSceneIO == null) {
			return;
		}
		if(null!=_FriendSearchObject) {
			enabledEvent(_FriendSearchObject, flg);
		}
		if(currentSceneIO.titleBar != null) {
			currentSceneIO.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, flg);
			// Disabling also turns off the decide button. Enabling leaves that button to
			// UpdateScene, which turns it on only for valid input.
			if(!flg) {
				currentSceneIO.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, flg);
			}
		}
		if(currentSceneIO.mainMenu != null) {
			currentSceneIO.mainMenu.ButtonEnabled = flg;
		}
		if(currentSceneIO.status != null) {
			currentSceneIO.status.AvatarEnabled = flg;
		}
	}
	//-------------------------------------------------------------------------------
	bool backClick()
	{
		Exit();
		return true;
	}

	bool decideClick()
	{
		bool ret = false;

		switch(phase) {
		case Phase.Display_e:
			phase = Phase.waitFriendSearch_e;
			// The decide button is turned off at once, so a second press cannot start another
			// search.
			getIO<ModeQuestMenu.Param>().titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);	// 他も同じくやってるのでここでもボタンOFF。
			ret = true;
			break;
		}
		return ret;
	}
	//-------------------------------------------------------------------------------
	void createUI()
	{
		_FriendSearchObject = SceneBase._guiMng.InstantiateUI("DialogFriendSearch", _uiTop.transform);

		createButtonMessage<ImageButton>(_FriendSearchObject);
		setEventHandler(_FriendSearchObject, UIMessage.Event.OnClick, imageButtonDelegate);

		var window = _FriendSearchObject.transform.Find("Window");
		if(window) {
			Transform[] childs = VersionUtility.GetComponentsInChildren<Transform>(window);
			foreach(var c in childs) {
				// Prefixes nested names with their parent's name. For example, a child "Label"
				// under Window/search becomes "search_Label", while direct children of Window keep
				// their names.
				if(window != c && c.parent && c.parent.name != window.name) {
					c.name = c.parent.name + '_' + c.name;
				}
			}
			_FriendSearchWindow = window.gameObject.AddComponent<FriendSearchWindow>();
		}

		_tweenController = _FriendSearchObject.AddComponent<TweenController>();
		_tweenController.StartTween(0, null);	// ID0 : 拡縮アニメ始動
		//-----
		allUIEnabled(true);
		// The window is ready for input once the open tween is started.
		phase = Phase.Display_e;

		setMultiAspect();
	}
	//-------------------------------------------------------------------------------
	void initTitleBar()
	{
		initTitleBar("title_friend_search", titleButtonDelegate, true, true);
		// The decide button starts off and shows the search label. UpdateScene enables it once the
		// input is valid.
		titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);
		titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.search_e);
	}
	//--//
	void friendSearchReq()
	{
		//------

		_inputStr = _FriendSearchWindow.InputText;
		//Input欄の入力値は0埋め12桁に。
		//例：1 -> “000000000001”
		string PID_FORMAT = "{0:D" + 12.ToString() + "}";
		string inputString = string.Empty;
		long inputNum = 0;
		// If parsing fails, for example on empty text or a number too large for long, inputString
		// stays empty and is posted as is.
		if(long.TryParse(_inputStr, out inputNum)) {
			inputString = string.Format(PID_FORMAT, inputNum);
		}

		packet.InitPacket();
		packet.SetParam("user_uid", inputString);
		packet.post(apiName, false, false);

		//-----
		sceneEnterServerAccess();
		// Leaving waitFriendSearch_e stops the next update from posting again.
		phase = Phase.FriendSearch_e;
	}
	//-------------------------------------------------------------------------------
	protected override void setMultiAspect()
	{
		// The window exists only if createUI found a "Window" child.
		if(null != _FriendSearchWindow)
		{
			SceneBase._screen.setMultiAspectChildTop(_FriendSearchWindow.gameObject);
		}
	}
	//-------------------------------------------------------------------------------
}
