/*
 * Shows the pending friend requests the player has received, and lets them open a request's detail
 * or its leader monster. Start-up either asks the list view to fetch the friend list or reuses
 * cached data. Once that fetch completes, the mail list is posted and its result fills the list.
 * Tapping an item records it in currentItem, sets the phase and slides the list out. The ease-out
 * callback then opens the FriendRegist or MonsterDisplay sub scene according to that phase. When a
 * sub scene ends, the list is rebuilt and slid back in, or the menu exits.
 */
using UnityEngine;
using System;

//----------------------------------------------------------------------------
/*!
	@brief	申請中フレンド一覧
*/
//----------------------------------------------------------------------------
public class FriendRequestList : ModeQuestMenu
{
	//! イーズ指定方向
	public enum EaseDirection
	{
		forward_e,	//!< 前進
		backward_e,	//!< 後退
	}

	//! フェーズ
	public enum Phase
	{
		waitFriendListReceive_e,	//!< 受信待ち
		waitMailListReceive_e,		//<!受信待ち
		selectFriend_e, 		//!< フレンド選択
		viewFriendRegist_e, 	//!< フレンド詳細
		viewMonsterDisplay_e,	//!< モンスター詳細表示
		loginWait_e,	//!< ログイン情報受信待ち
		waitError_e,	//!<ネッワーク通信エラー
		abort_e,		//!< 中断
	}

	//-------------------------------------------------------------------------------

	UnityEngine.Object listItemPrefab = null;
	/// <summary>
	/// Friend count panel shown beside the list. It is hidden while the list slides out and shown
	/// again when a sub scene returns.
	/// </summary>
	GameObject _FriendTotalObject = null;
	MonsterDisplay _monsDispScene = null;

	/// <summary>
	/// Name of the last request started. EndSubSceneNotify resumes after a network error refresh
	/// only when this is "GetFriendList".
	/// </summary>
	private string currentApiName = string.Empty;

	//-------------------------------------------------------------------------------
	FriendListItem currentItem = null;
	//-------------------------------------------------------------------------------
	Phase phase = Phase.waitFriendListReceive_e;
	//-------------------------------------------------------------------------------
	FriendListView flView = null;
	//-------------------------------------------------------------------------------
	EaseDirection easeDir = EaseDirection.forward_e;
	//-------------------------------------------------------------------------------
	PacketBase packetMail = null;
	//-------------------------------------------------------------------------------
	/*!
		@brief	生成
	*/
	protected override void AwakeScene()
	{
		// The packet starts with getMailListDelegate as its handler. GetMailList replaces it with
		// GetMailListDelegate before each post.
		packetMail = gameObject.AddComponent<PacketBase>();
		packetMail.Delegate = getMailListDelegate;
		//------
		listItemPrefab = Singleton<GUIManager>.GetInstance().LoadUI("FriendApplied");
		// The total panel must exist before createUI, which parents it and fills its label, and
		// before setMultiAspect, which lays it out.
		_FriendTotalObject = SceneBase._guiMng.InstantiateUI("FriendTotal", null);

		createUI();
		setMultiAspect();
	}

	/*!
		@brief	開始
	*/
	protected override void StartScene()
	{
		initTitleBar();
		//------
		initFriendRegistList();
	}
	/*!
		@brief	更新
	*/
	protected override void UpdateScene()
	{
		// フェーズ別処理実行
		switch (phase) {
		case Phase.waitFriendListReceive_e:
			// Polls the status the list view sets for its own friend list request. The mail list
			// is requested only after this completes, so the two calls always run in that order.
			if(flView && flView.status == PacketBase.Status.complete_e)
			{
				GetMailList();
				phase = Phase.waitMailListReceive_e;
			}
			else if(flView && flView.status == PacketBase.Status.error_e)
			{
				sceneExitServerAccess();
				phase = Phase.waitError_e;
				// The error handler gets the list view as the failed request. A Refreshed_e end
				// then puts the phase back here so polling resumes.
				entrySubScene<NetworkErrorHandler>(flView);
			}
			break;
		case Phase.waitMailListReceive_e:
			break;
		case Phase.selectFriend_e:
			// Per-frame update of the visible rows, run only while the list is interactive.
			flView.listItemUpdate();
			break;
		case Phase.viewFriendRegist_e:
			break;
		case Phase.viewMonsterDisplay_e:
			break;
		case Phase.loginWait_e:
			break;
		case Phase.waitError_e:
			break;
		case Phase.abort_e:
			// Waits for the fade to finish before switching to the Boot scene.
			if(!sceneIsFadeEnd()) {
				break;
			}
			sceneChange("Boot", true);
			break;
		}
	}
	void GetMailList()
	{
		// Input stays off until the response arrives. On an error result it stays off until the
		// error handler ends.
		allUIEnabled(false);
		sceneEnterServerAccess();
		packetMail.InitPacket();
		packetMail.Delegate = GetMailListDelegate;
		currentApiName = "GetMailList";
		// The reply arrives in GetMailListDelegate, which moves the phase from
		// waitMailListReceive_e to selectFriend_e.
		packetMail.post("GetMailList", false, false);
	}
	void GetMailListDelegate(PacketBase.Result resultCode, string result_data)
	{
		sceneExitServerAccess();
		switch(resultCode)
		{
		case PacketBase.Result.success_e:
			allUIEnabled(true);
			FriendData.MailList mailList = packetMail.Server.JsonDecode<FriendData.MailList>(result_data);
			FriendData.SetMailData(mailList);
			makeFriendRequestList(FriendData.GetReceives());
			phase = Phase.selectFriend_e;
			break;
		// The server reports the data as unchanged, so the list is built from the mail data
		// already stored in FriendData.
		case PacketBase.Result.same_version_e:
			allUIEnabled(true);
			makeFriendRequestList(FriendData.GetReceives());
			phase = Phase.selectFriend_e;
			break;
		default:
			entrySubScene<NetworkErrorHandler>(packetMail);
			break;
		}
	}
	//-------------------------------------------------------------------------------
	/*!
		@brief	消失
	*/
	protected override void DestroyScene()
	{
		//------
		if(_FriendTotalObject) {
			Destroy(_FriendTotalObject);
		}
	}
	//-------------------------------------------------------------------------------
	/*!
		@brief	サブシーン終了通知
	*/
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		int code = result.EndCode;
		Type endType = endScene.GetType();

		ticker.setMessage("friendApplierList");
		if(endType==typeof(NetworkErrorHandler))
		{
			if(code==(int)NetworkErrorHandler.EndCode.Cancel_e || code==(int)NetworkErrorHandler.EndCode.Return_e)
			{
				allUIEnabled(true);
				menuExit(new SceneBase.EndResult((int)FriendTop.Result.none_e));
			}
			else if(code==(int)NetworkErrorHandler.EndCode.Refreshed_e && currentApiName=="GetFriendList")
			{
				// Setting this phase makes UpdateScene poll the list view's status again.
				this.phase = Phase.waitFriendListReceive_e;
			}
			return;
		}
		// A maintenance result from the detail scene leaves the menu instead of rebuilding the
		// list.
		if(endType == typeof(FriendRegist) && code == FriendRegist.END_CODE_API_MAINTENANCE) {
			allUIEnabled(true);
			menuExit(new SceneBase.EndResult((int)FriendTop.Result.none_e));
			return;
		}

		// Every other ending rebuilds the list, either refetching or reusing cached data. It also
		// shows the total panel again after easeOutListView hid it.
		initFriendRegistList();
		initTitleBar();
		VersionUtility.SetActive(_FriendTotalObject, true);
	}
	void makeFriendRequestList(FriendData.Info[] friend)
	{
		// Old entries are cleared so that rebuilding after each sub scene does not duplicate rows.
		flView.removeItemInfoAll();

		foreach(FriendData.Info info in friend)
		{
			// リストデータ生成
			FriendListItemInfo listItemInfo = null;
			// Keys join the current entry count, padded to three digits, with the nickname. For
			// example, the fourth entry for nickname "abc" gets "003abc", so equal nicknames still
			// get distinct keys.
			listItemInfo = flView.createItemInfo<FriendListItemInfo>(flView.ItemInfoCount.ToString("000") + info.nickname);
			if(listItemInfo != null) {
				listItemInfo.FriendInfo = info;
			}
		}
		{
			MarginListItem margin = flView.createMarginTop<MarginListItem>("Top");
			margin.widgetScale = new UnityEngine.Vector3(50, 44, 1);	// 表示サイズ修正(NGUI調整値)
			margin = flView.createMarginBottom<MarginListItem>("Bottom");
			margin.widgetScale = new UnityEngine.Vector3(50, 50, 1);	// 表示サイズ修正(NGUI調整値)
			// サイズ、位置修正
			flView.repositionItem();
			flView.ResetListItems();
			// リストアイテムを生成
			foreach(FriendListItemInfo wk in flView.getItemInfos())
			{
				FriendListItem listItem = null;
				if(wk != null) {
					// Rows left from an earlier build are reused first. A new row is created only
					// when none is free and CheckListItemNum allows more.
					listItem = flView.getEmptyListItem();
					if(listItem == null && flView.CheckListItemNum()) {
						// listItem生成
						listItem = flView.createItem<FriendListItem>(flView.ItemCount.ToString("000"), listItemPrefab);
						// 項目選択イベントハンドラ登録
						listItem.ClickDelegate = friendSelectItemDelegate;
						// Handlers are attached only when a row is created, so reused rows keep
						// the ones set when they were first made.
						listItem.SelectAvatar = friendSelectAvatarDelegate;
						listItem.SelectMonster = friendSelectMonsterDelegate;
						listItem.SelectDetail = friendSelectDetailDelegate;
					}
					if(listItem!=null) {
						// listItem間の相互リンク
						listItem.ItemInfo = wk;
					}
				}
			}
			// The total label is refreshed, then the list slides in. easeInFinishDelegate
			// re-enables input once the slide ends.
			initFriendTotalLabel();
			easeInListView(flView);
		}
	}
	//--
	bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
	{
		switch(buttonSide) {
		case MenuTitleBar.Button.left_e:
			backClick();
			break;
		case MenuTitleBar.Button.right_e:
			decideClick();
			break;
		}
		// Every title bar press is reported as handled.
		return true;
	}
	bool friendSelectItemDelegate(UIMessage instance, ListViewItem item)
	{
		// A tap on the row body reports not handled and changes nothing here. Only the avatar,
		// monster and detail taps move on.
		return false;
	}
	bool friendSelectAvatarDelegate(UIMessage instance, ListViewItem item)
	{
		// The as cast gives null for items that are not FriendListItem. In that case
		// easeOutFinishDelegate opens nothing.
		currentItem = item as FriendListItem;
		ticker.setMessage("selectFriendship");

		easeDir = EaseDirection.forward_e;
		phase = Phase.viewFriendRegist_e;
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		// The detail scene opens only in easeOutFinishDelegate, after this slide finishes.
		easeOutListView(flView);
		return true;
	}
	bool friendSelectMonsterDelegate(UIMessage instance, ListViewItem item)
	{
		currentItem = item as FriendListItem;
		phase = Phase.viewMonsterDisplay_e;
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		easeOutListView(flView);
		return true;
	}
	bool friendSelectDetailDelegate(UIMessage instance, ListViewItem item)
	{
		currentItem = item as FriendListItem;
		ticker.setMessage("selectFriendship");

		easeDir = EaseDirection.forward_e;
		phase = Phase.viewFriendRegist_e;
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		easeOutListView(flView);
		return true;
	}
	void easeOutFinishDelegate(ListViewBase listView)
	{
		// Stops here when the selected item could not be cast to FriendListItem.
		if(currentItem == null) {
			return;
		}
		switch(phase) {
		case Phase.viewFriendRegist_e:
			// 詳細へ移動
			entrySubScene<FriendRegist>(new FriendRegist.Param(getIO<Param>(), currentItem.FriendInfo, true));
			break;
		case Phase.viewMonsterDisplay_e:
			// モンスター詳細
			titleBar.SetButtonEnable(true, false);
			// The scene is kept so backClick can close it directly.
			_monsDispScene = entrySubScene<MonsterDisplay>(new MonsterDisplay.Param(currentItem.FriendInfo.leader, true));
			break;
		}
	}
	void getMailListDelegate(PacketBase.Result resultCode, string result_data)
	{
		sceneExitServerAccess();
		switch(resultCode)
		{
		case PacketBase.Result.success_e:
			FriendData.MailList mailList = packetMail.Server.JsonDecode<FriendData.MailList>(result_data);
			FriendData.SetMailData(mailList);
			// The packet is marked complete only on success or unchanged data. Other results go to
			// NetworkErrorHandler instead.
			packetMail.status = PacketBase.Status.complete_e;
			break;
		case PacketBase.Result.same_version_e:
			packetMail.status = PacketBase.Status.complete_e;
			break;
		default:
			entrySubScene<NetworkErrorHandler>(packetMail);
			break;
		}
	}
	void easeInListView(ListViewBase listView)
	{
		listView.DragPanel.UpdateScrollbars(true);
		listView.DragPanel.RestrictWithinBounds(true);
		Vector3 pos = listView.listTransform.localPosition;
		Vector3 start;
		Vector3 goal;
		if(easeDir == EaseDirection.forward_e)
		{
			// A forward slide starts one screen width to the right at x 640 and ends at x 0. A
			// backward slide starts at -640 and also ends at 0. Both keep the current y.
			start = new Vector3(640, pos.y, 0);
			goal = start + new Vector3(-640, 0, 0);
		}
		else
		{
			start = new Vector3(-640, pos.y, 0);
			goal = start + new Vector3(640, 0, 0);
		}
		listView.ClipRange = listView.Panel.clipRange;
		// Duration is scaled by FPS/60. For example, at 30 FPS the configured time is halved.
		listView.easeIn(start, goal, _easeTime * (SceneBase._config.FPS / 60.0f), easeInFinishDelegate);
	}
	void easeInFinishDelegate(ListViewBase listView)
	{
		allUIEnabled(true);
	}
	void easeOutListView(ListViewBase listView)
	{
		Vector3 pos = listView.listTransform.localPosition;
		Vector3 goal;
		if(easeDir == EaseDirection.forward_e)
		{
			// A forward slide-out moves the list off to the left at x -640; a backward one moves
			// it right to x 640.
			goal = new Vector3(-640, pos.y, 0);
		}
		else
		{
			goal = new Vector3(640, pos.y, 0);
		}
		listView.easeOut(goal, _easeTime * (SceneBase._config.FPS / 60.0f), easeOutFinishDelegate);
		//----
		VersionUtility.SetActive(_FriendTotalObject, false);
	}
	//-------------------------------------------------------------------------------
	// 戻る
	void backClick()
	{
		// 詳細モンスター詳細表示
		switch(phase) {
			case Phase.viewMonsterDisplay_e:
				// モンスター詳細
				if(_monsDispScene) {
					// The monster view is closed directly without a list ease-in, so input is
					// re-enabled here.
					_monsDispScene.Exit();
					_monsDispScene = null;
				}
				allUIEnabled(true);
				phase = Phase.selectFriend_e;
				break;
				default:
				// In any other phase, Back leaves the menu with no result.
				menuExit(new SceneBase.EndResult((int)FriendTop.Result.none_e));
				break;
		}

	}
	//-------------------------------------------------------------------------------
	// 決定
	void decideClick()
	{
	}
	//-------------------------------------------------------------------------------
	void createUI()
	{
		createFriendRequestListView();
	}
	//-------------------------------------------------------------------------------
	// 交友リスト作成
	void createFriendRequestListView()
	{
		flView = createListView<FriendListView>(0);
		if(flView) {
			// The view is disabled here and filled later by makeFriendRequestList.
			flView.enabled = false;
			flView.setFriendListViewRange(null);
			if(_FriendTotalObject) {
				// Puts the total panel under the parent of the UI root, then fills its label.
				SceneBase._guiMng.SetParent(_uiTop.transform.parent.gameObject, _FriendTotalObject);
				initFriendTotalLabel();
			}
		}
	}
	//-------------------------------------------------------------------------------
	// 交友リスト作成
	FriendListView initFriendRegistList()
	{
		// When the interval check passes, the friend list is requested and UpdateScene waits on
		// it. Otherwise the cached received requests are shown at once.
		if(FriendData.CheckRequestListInterval())
		{
			allUIEnabled(false);
			currentApiName = "GetFriendList";
			flView.loadFriendListReq();
			phase = Phase.waitFriendListReceive_e;
			sceneEnterServerAccess();
		}
		else
		{
			makeFriendRequestList(FriendData.GetReceives());
			phase = Phase.selectFriend_e;
		}
		return flView;
	}
	//-------------------------------------------------------------------------------
	// ヘッダ初期化
	void initTitleBar()
	{
		initTitleBar("title_friend_applied", titleButtonDelegate, true, false);
		// The right title bar button stays off on this screen.
		titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);
	}
	void initFriendTotalLabel()
	{
		UILabel label = findComponent<UILabel>(_FriendTotalObject.transform, "Label");
		// Shows the friend count over the maximum, each padded to three digits. For example, 5 of
		// 100 gives "005/100".
		label.text = FriendData.GetFriendNum().ToString("000") + "/" + UserData.MaxFriend.ToString("000");
	}
	void setMonsterInfo(UserMonsterData.Info info)
	{
	}
	//-------
	void allUIEnabled(bool flg)
	{
		// Each part is skipped when absent, so this can run before the title bar, list or menus
		// exist.
		if(titleBar != null) {
			titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, flg);
		}

		if(flView != null) {
			flView.EventEnabled = flg;
		}

		if(mainMenu != null) {
			mainMenu.ButtonEnabled = flg;
		}

		if(userStatus != null) {
			userStatus.AvatarEnabled = flg;
		}
	}
	//-------------------------------------------------------------------------------
	protected override void setMultiAspect()
	{
		SceneBase._screen.setMultiAspectTop(_FriendTotalObject);
	}
}
