/*
 * Runs the friend present menu. It gets the friend list from the server when FriendData's interval
 * check allows it, fetches the mail list, and then shows the friends in a PresentListView; without
 * a server request it builds the list from cached data. Each row can open the friend's details,
 * open the leader monster, or send a present. UpdateScene drives a Phase state machine: callbacks
 * and row delegates mostly just change phase, and the next update performs the request or opens
 * the dialog. Two PacketBase components on the same GameObject handle the present post and
 * GetMailList, and currentApiName records the last request for the retry path.
 */
using UnityEngine;

public class FriendPresent : ModeQuestMenu
{
	public const string apiName = "FriendPresent";
	
	/// <summary>
	/// Normal path: waitPresentListReceive_e (only when the server is asked) →
	/// waitMailListReceive_e → selectPresent_e → waitPresentReceive_e → PresentReceive_e →
	/// waitPresentCompleteDlg_e → PresentCompleteDlg_e, after which closing the dialog exits the
	/// menu.
	/// </summary>
	public enum Phase {
		waitPresentListReceive_e = 0,
		waitMailListReceive_e,
		selectPresent_e,
		waitPresentReceive_e,
		PresentReceive_e,
		waitPresentCompleteDlg_e,
		PresentCompleteDlg_e,
		viewFriendInfo_e,
		viewMonsterDisplay_e,
		waitError_e,
		abort_e,
	};

	/// <summary>
	/// Slide direction for the list; the shown code only ever sets forward_e, which is also the
	/// field's default.
	/// </summary>
	public enum EaseDirection {
		forward_e,
		backward_e,
	};

	private UnityEngine.Object       listItemPrefab;
	private UnityEngine.GameObject	_FriendTotalObject;
	private MonsterDisplay			_monsDispScene;		// モンスター詳細
	
	private Phase               phase;
	private PresentListView     plView;
	private EaseDirection       easeDir;
	private FriendData.Info		_finfo;
	private string              currentApiName = "";
	private PacketBase			packet;
	private PacketBase			packetMail;
	
	protected override void AwakeScene()
	{
		// Each packet gets its own callback: packet handles the present post, packetMail the mail
		// list.
		packet = gameObject.AddComponent<PacketBase>();
		packet.Delegate = getFriendPresentDelegate;

		packetMail = gameObject.AddComponent<PacketBase>();
		packetMail.Delegate = getMailListDelegate;

		// Row prefab, cloned by makePresentList when no empty row can be reused.
		listItemPrefab = Singleton<GUIManager>.GetInstance().LoadUI(apiName);

		// The friend count object must exist before createUI, which reparents it and fills its
		// label.
		_FriendTotalObject	=	_guiMng.InstantiateUI( "FriendTotal", null );
		
		createUI();
		setMultiAspect();
	}
	
	protected override void StartScene()
	{
		initTitleBar();
		// initPresentList sets the first phase.
		initPresentList();
	}
	
	protected override void UpdateScene()
	{
		switch(phase)
		{
		case Phase.waitPresentListReceive_e:
			// plView runs the friend list request itself, and this phase polls its status every
			// frame. On completion the mail list is requested; the list itself is only built once
			// the mail list arrives in getMailListDelegate.
			if( plView && plView.status == PacketBase.Status.complete_e )
			{
				// MailListを要求する
				sceneExitServerAccess();
				currentApiName = "GetMailList";
				packetMail.InitPacket();
				packetMail.post( "GetMailList", false, false, null, false );
				phase = Phase.waitMailListReceive_e;
				break;
			}
			if( plView && plView.status == PacketBase.Status.error_e )
			{
				phase = Phase.waitError_e;
				sceneExitServerAccess();
				entrySubScene<NetworkErrorHandler>( plView );
			}
			break;
		// Waiting phases do nothing here; callbacks move them on.
		case Phase.waitMailListReceive_e:
			break;
		case Phase.selectPresent_e:
			plView.listItemUpdate();
			break;
		// Entered from friendPresentSelectDelegate's row choice; friendPresentReq posts once and
		// moves the phase to PresentReceive_e, so the post is not repeated on the next frame.
		case Phase.waitPresentReceive_e:
			friendPresentReq();
			break;
		case Phase.PresentReceive_e:
			break;
		// The dialog is opened once and the phase is advanced immediately, otherwise it would
		// reopen every frame; closing it exits the menu.
		case Phase.waitPresentCompleteDlg_e:
			sceneDialogBox("presentFriendWithTargetName", friendPresentCompleteDelegate,null,new string[]{_finfo.nickname});
			phase = Phase.PresentCompleteDlg_e;
			break;
		case Phase.PresentCompleteDlg_e:
			break;
		case Phase.viewFriendInfo_e:
			break;
		case Phase.waitError_e:
			break;
		// Waits for the fade to end before switching to the Boot scene.
		case Phase.abort_e:			
			if( ! this.sceneIsFadeEnd() ){
				break;
			}			
			sceneChange( "Boot" , true , null );
			break;			
		}
	}

	protected override void DestroyScene()
	{
		// The friend count object was created separately by InstantiateUI in AwakeScene, so it is
		// destroyed explicitly.
		if(_FriendTotalObject)	Destroy(_FriendTotalObject);
	}

	//---------------------------------------------------------------------------//
	// サブシーン終了時の復帰（シーンの型で判別する）//
	//---------------------------------------------------------------------------//
	protected override void EndSubSceneNotify( SceneBase endScene, SceneBase.EndResult result )
	{
		// Network errors: Return and Cancel both leave the menu. Retry only resets the phase when
		// the friend list request failed, so polling of plView resumes. Retries of the present or
		// mail requests, and any other code, return without changing phase.
		System.Type endSceneType = endScene.GetType();
		int code = result.EndCode;
		sceneResume();
		
		if( endSceneType == typeof( NetworkErrorHandler ) )
		{
			if( code == (int)NetworkErrorHandler.EndCode.Return_e )
			{
				menuExit( new SceneBase.EndResult( 0 ) );
				return;
			}
			
			if( code == (int)NetworkErrorHandler.EndCode.Cancel_e )
			{
				menuExit( new SceneBase.EndResult( 0 ) );
				return;
			}
			
			if( code == (int)NetworkErrorHandler.EndCode.Retry_e && currentApiName == "GetFriendList" )
			{
				phase = Phase.waitPresentListReceive_e;				
				return;
			}
			return;
		}
		
		// FriendDetail reporting a deleted friend exits the menu. Every other return,
		// MonsterDisplay included, rebuilds the list and title bar and shows the friend count that
		// easeOutListView hid.
		if( endSceneType == typeof( FriendDetail ) )
		{
			if( code == (int)FriendDetail.ExitCode.FRIEND_DELETE )
			{
				menuExit( new SceneBase.EndResult( 0 ) );
				return;
			}
		}
		
		initPresentList();
		initTitleBar();
		VersionUtility.SetActive(_FriendTotalObject,true);
	}

	private void makePresentList( FriendData.Info[] friend )	//!< リストアイテムの作成
	{
		plView.removeItemInfoAll();
		
		// リストの基礎データ作成
		for( int i = 0; i < friend.Length; i++ )
		{
			FriendListItemInfo info = null;
			// Item info keys start with the current info count padded to three digits, followed by
			// the nickname.
			info = plView.createItemInfo<FriendListItemInfo>( plView.ItemInfoCount.ToString( "000" ) + friend[i].nickname );
			
			if( info != null )
			{
				info.FriendInfo = friend[i];
			}
		}
		
		{
			// Top and bottom margin items pad the list by 44 and 50 in y.
			MarginListItem	m = plView.createMarginTop<MarginListItem>( "Top" );
			m.widgetScale = new Vector3( 50.0f, 44.0f, 1.0f );
			m = plView.createMarginBottom<MarginListItem>("Bottom");
			m.widgetScale = new Vector3( 50.0f, 50.0f, 1.0f );
		}
		
		plView.repositionItem();
		plView.ResetListItems();
		
		// Rows are reused: an empty row is taken first, and a new one is made from listItemPrefab
		// only if CheckListItemNum allows it. Delegates are wired only when a row is created. When
		// neither gives a row, that info gets no row here.
		foreach( FriendListItemInfo info in plView.getItemInfos() )
		{
			PresentListItem fit = null;
			
			if( info != null )
			{
				fit = plView.getEmptyListItem();
				// なければつくる
				if( fit == null && plView.CheckListItemNum() )
				{
					fit = plView.createItem<PresentListItem>( plView.ItemCount.ToString("000"), listItemPrefab );
					fit.ClickDelegate = friendSelectItemDelegate;
					fit.SelectAvatar  = friendSelectAvatarDelegate;
					fit.SelectMonster = friendSelectMonsterDelegate;
					fit.SelectPresent = friendSelectPresentDelegate;
				}
				
				if( fit != null )
				{
					fit.ItemInfo = info;
				}
			}
		}

		initFriendTotalLabel();
		// The list slides in, and easeInFinishDelegate unlocks the UI when the slide ends.
		easeInListView( plView );
	}

	/// <summary>
	/// The right button is hidden in initTitleBar, and decideClick returns false anyway.
	/// </summary>
	private bool titleButtonDelegate( MenuTitleBar.Button buttonSide )
	{
		bool next = false;
		switch(buttonSide)
		{
		case MenuTitleBar.Button.left_e:
			next = backClick();
			break;
		case MenuTitleBar.Button.right_e:
			next = decideClick();
			break;
		}
		return next;
	}

	/// <summary>
	/// Tapping a row outside its avatar, monster or present parts does nothing.
	/// </summary>
	private bool friendSelectItemDelegate( UIMessage instance, ListViewItem item )
	{
		return false;
	}
	
	private bool friendSelectAvatarDelegate( UIMessage instance, ListViewItem item )
	{
		// Each row delegate ignores taps outside selectPresent_e, so a second tap during a slide
		// or a request does nothing.
		if(phase != Phase.selectPresent_e)		return false;
		
		PresentListItem i = item as PresentListItem;

		_finfo = i.Info;
		easeDir = EaseDirection.forward_e;
		// The phase is set before the slide so that easeOutListViewFinish knows which sub-scene to
		// open.
		phase = Phase.viewFriendInfo_e;
		easeOutListView( plView );

		return true;
	}

	private bool friendSelectMonsterDelegate( UIMessage instance, ListViewItem item )
	{
		if(phase != Phase.selectPresent_e)		return false;
		
		PresentListItem i = item as PresentListItem;
		
		_finfo = i.Info;
		phase = Phase.viewMonsterDisplay_e;
		easeOutListView( plView );

		return true;
	}
	
	private bool friendSelectPresentDelegate( UIMessage instance, ListViewItem item )
	{
		if(phase != Phase.selectPresent_e)		return false;
		
		PresentListItem i = item as PresentListItem;
		FriendData.Info f = i.Info;
		
		SoundManager.PlaySE( SoundManager.SEID.decide_e , 1f, 1f, 0f ) ;
		
		_finfo = f;
		// The post happens on the next UpdateScene, through friendPresentReq.
		phase = Phase.waitPresentReceive_e;

		return true;
	}

	private void easeInListView( ListViewBase listView )
	{
		listView.DragPanel.UpdateScrollbars(true);
		listView.DragPanel.RestrictWithinBounds(true);
		
		Vector3 src = listView.listTransform.localPosition;

		Vector3 from;
		Vector3 to;
		// Forward slides the list in from x 640 to 0, backward from -640 to 0; y is kept.
		if( easeDir == EaseDirection.forward_e )
		{
			from = new Vector3( 640, src.y, 0.0f );
			to   = from + new Vector3( -640 , 0, 0 );
		}else{
			from = new Vector3( -640, src.y, 0.0f );
			to   = from + new Vector3( 640 , 0, 0 );
		}

		listView.ClipRange = listView.Panel.clipRange;
		// The duration passed is _easeTime × FPS / 60, for example half of _easeTime at 30 FPS.
		listView.easeIn( from , to, _easeTime * ( _config.FPS / 60.0f ),easeInFinishDelegate );
	}

	private void easeInFinishDelegate( ListViewBase listView )
	{
		allUIEnabled(true);
	}

	private void easeOutListView( ListViewBase listView )
	{
		Vector3 listPos = listView.listTransform.localPosition;
		
		Vector3 from;
		if( easeDir == EaseDirection.forward_e )
		{
			from = new Vector3( -640, listPos.y, 0.0f );
		}
		else
		{
			from = new Vector3( 640, listPos.y, 0.0f );
		}
		
		listView.easeOut( from, _easeTime * (_config.FPS / 60.0f), easeOutListViewFinish );
		// The friend count stays hidden while a sub-scene is open; EndSubSceneNotify shows it
		// again.
		VersionUtility.SetActive(_FriendTotalObject,false);
		
	}

	private void easeOutListViewFinish( ListViewBase listView )
	{
		// Nothing opens unless a friend has been chosen.
		if( _finfo == null )
		{
			return;
		}
		if(phase == Phase.viewMonsterDisplay_e)
		{
			allUIEnabled(true);
			// The UI is unlocked before MonsterDisplay opens, so the back button works there;
			// backClick closes it.
			_monsDispScene = entrySubScene<MonsterDisplay>( new MonsterDisplay.Param( _finfo.leader, true, 0, null, 0, true, 0 ) );
		}else if(phase == Phase.viewFriendInfo_e){

			entrySubScene<FriendDetail>(new FriendDetail.Param( getIO<ModeQuestMenu.Param>(), _finfo, true, 0));
		}
	}

	private void friendPresentCompleteDelegate(DialogBoxBase instance, string key, int idx)
	{
		menuExit( new SceneBase.EndResult( 0 ) );
	}

	private void getFriendPresentDelegate( PacketBase.Result resultCode, string result_data)
	{
		sceneExitServerAccess();
		
		switch(resultCode)
		{
		case PacketBase.Result.success_e:
			phase = Phase.waitPresentCompleteDlg_e;
			// Success marks the present as sent in FriendData and leaves the completion dialog to
			// UpdateScene.
			FriendData.SetPresentStatus( 1u );
			break;
		case PacketBase.Result.already_register_e:
			allUIEnabled(true);
			// The already-sent error and the user level error each show a dialog, and only button
			// index 0 exits the menu.
			sceneDialogBox("errMsgAleadyRegister", delegate(DialogBoxBase instance, string key, int idx)
			{
				if( idx == 0 )  menuExit( new SceneBase.EndResult( 0 ) );
			},string.Empty,new string[]{string.Empty});
			break;
		case PacketBase.Result.need_user_level_e:
			allUIEnabled(true);
			sceneDialogBox("errMsgNeedUserLevelbyPresent", delegate(DialogBoxBase instance, string key, int idx)
			{
				if( idx == 0 )  menuExit( new SceneBase.EndResult( 0 ) );
			},string.Empty,new string[]{string.Empty});

			break;
		default:
			// Any other result goes to NetworkErrorHandler, whose end code is handled in
			// EndSubSceneNotify.
			entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
	}

	private void getMailListDelegate( PacketBase.Result resultCode, string result_data )
	{
		sceneExitServerAccess();
		
		switch( resultCode )
		{
		case PacketBase.Result.success_e:
			{
				allUIEnabled(true);
				// The mail list JSON is decoded and stored before the list is built, and
				// packetMail's status is then set to complete by hand.
				FriendData.MailList mailTmp = packetMail.Server.JsonDecode<FriendData.MailList>( result_data );
				FriendData.SetMailData( mailTmp );
			}
			packetMail.status = PacketBase.Status.complete_e;
			makePresentList( FriendData.GetFriends() );
			phase = Phase.selectPresent_e;
			break;
		default:
			entrySubScene<NetworkErrorHandler>( packetMail );
			break;
		}
	}

	private bool backClick()
	{		
		bool next=false;
		switch( phase )
		{
		// Back from the monster view closes that sub-scene and returns true; from any other phase
		// it leaves the menu and returns false.
		case Phase.viewMonsterDisplay_e:
			if( _monsDispScene )
			{
				_monsDispScene.Exit();
				_monsDispScene = null;
			}
			phase = Phase.selectPresent_e;
			next = true;
			break;
		default:
			menuExit( new SceneBase.EndResult( 0 ) );
			break;
		}
		return next;
	}

	private bool decideClick()
	{	return false;
	}

	private void friendPresentReq()
	{
		allUIEnabled(false);

		currentApiName = apiName;
		packet.InitPacket();
		// The chosen friend's gameuserId is the only parameter sent.
		packet.SetParam("present_user_id", _finfo.gameuserId);
		packet.post( apiName, false, false, null, false );

		sceneEnterServerAccess();
		phase = Phase.PresentReceive_e;
	}

	private void createUI()
	{
		createPresentListView();
	}

	private void createPresentListView()
	{
		plView = createListView<PresentListView>( 0.0f );
		
		if( plView )
		{
			// The list view starts disabled.
			plView.enabled = false;
			plView.setFriendListViewRange();
			
			if(_FriendTotalObject)
			{
				_guiMng.SetParent(_uiTop.transform.parent.gameObject,_FriendTotalObject);
				initFriendTotalLabel();
			}
		}
	}

	private PresentListView initPresentList()
	{
		// When FriendData allows a new request, the list is fetched from the server with the UI
		// locked. Otherwise the cached friends are shown at once and the mail list is not
		// requested.
		if(FriendData.CheckRequestListInterval()){
			allUIEnabled(false);
			currentApiName = "GetFriendList";
			plView.loadPresentListReq();
			phase = Phase.waitPresentListReceive_e;
			sceneEnterServerAccess();
		}
		else{	
			makePresentList( FriendData.GetFriends() );
			phase = Phase.selectPresent_e;
		}
		return plView;
	}

	private void initTitleBar()
	{
		// The right (decide) button is hidden, since decideClick does nothing.
		initTitleBar( "title_present", titleButtonDelegate, true, false );
		
		// 決定ボタンを非表示にする
		ModeQuestMenu.titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, false );
	}

	private void initFriendTotalLabel()
	{
		UILabel total = this.findComponent<UILabel>(_FriendTotalObject.transform,"Label");
		// For example, 12 friends with a limit of 50 shows "012/050".
		total.text = FriendData.GetFriendNum().ToString("000")+"/"+UserData.MaxFriend.ToString("000");
	}

	private void allUIEnabled( bool flg )
	{
		// Locks or unlocks the back button, row events, main menu buttons and avatar together; any
		// of them that is null is skipped.
		if(titleBar != null)		titleBar.SetButtonEnable( MenuTitleBar.Button.left_e, flg );
		if(plView != null)			plView.EventEnabled = flg;
		if(mainMenu != null)		mainMenu.ButtonEnabled = flg;
		if(userStatus != null)		userStatus.AvatarEnabled = flg;
	}

	protected override void setMultiAspect()
	{
		// Lays out the friend count object against the top of the screen.
		_screen.setMultiAspectTop(_FriendTotalObject);
	}

}
