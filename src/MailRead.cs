/*
 * Shows one received mail and handles its attachments, read status, deletion and reply. StartScene
 * takes the mail from Param and uses a cached message or fetches it, then claims attachments and
 * marks the mail read on the server before UpdateScene builds the mail dialog. All requests share
 * one PacketBase; each request method sets the packet's Delegate before posting, so the matching
 * handler gets the response and sets the next phase. Dialog buttons lead to delete confirmation, a
 * reply through a MailEdit sub-scene, or exit, and sub-scene results come back through
 * EndSubSceneNotify.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MailRead : SceneBase 
{
	/// <summary>
	/// Input for the scene; mMailInfo identifies the mail by mailDataId and carries its sender,
	/// type and read status.
	/// </summary>
	public class Param
	{
		public ModeQuestMenu.Param mTopInfo;

		public	FriendData.MailInfo		mMailInfo;
		public	bool			isShowInfo;

		/// <summary>
		///  コンストラクタ.
		/// </summary>
		public Param( 
					 ModeQuestMenu.Param topInfo,
					 FriendData.MailInfo mailinfo,
					 bool			showInfo,
					 int			dummy = 0	// parameter重複エラー回避のためのダミー引数
					 )
		{
			mTopInfo = topInfo;
			mMailInfo = mailinfo;
			isShowInfo = showInfo;
		}
	}

	private const float _scale = 0.04f;

	/**  呼び出しAPI名. */
	public const string apiName 		= "GetMailMessageData";
	public const string apiNameDelete	= "DeleteMail";
	public const string apiNameStatus	= "UpdateMailStatus";
	/// <summary>
	/// Each name is posted with the mail id in an ids parameter; UpdateMailStatus also sends the
	/// read status value.
	/// </summary>
	public const string apiNameAcceptData	= "AcceptMailAttachmentData";

	public const int END_CODE_API_MAINTENANCE = -1;
	public const int END_CODE_NORMAL = 0;

	//==============================.
	// Phase.
	//==============================.

	/** 状態. */
	private enum Phase
	{
		/// <summary>
		/// MakeScene_e, MailAcceptData_e, MailUpdate_e and MailDelete_e mark a request in flight,
		/// and errorDialogDelegate uses them to choose which request to retry. DisplayAcceptFiled_e
		/// shows the mail after the monster limit stopped the claim; in it deletion is refused and
		/// the read status is not updated.
		/// </summary>
		MakeScene_e,
		MailAcceptData_e,
		MailUpdate_e,
		Display_e,
		DisplayAcceptFiled_e,
		waitMailDeleteDlg_e,
		MailDeleteDlg_e,
		waitMailDelete_e,
		MailDelete_e,
		waitMailReply_e,
		MailReply_e,
		Exit_e,
		Abort_e
	}

	//==============================.
	// Phase.
	//==============================.
	
	/** フェーズ	*/
	private Phase _phase = Phase.MakeScene_e;
	FriendData.MailInfo	_mailinfo;
	FriendData.MailMessageList			_mailmessageList;
	FriendData.MailMessage				_mailmessage;
	FriendData.MailAttachmentDataList	_mailattachmentList;
	FriendData.MailAttachmentInfo		_mailattachmentInfo;

	//==============================.
	// Property.
	//==============================.
	
	DialogBase  _mailReadDialog;

	// オフセット値.
	UnityEngine.Vector3	_statOffset = UnityEngine.Vector3.zero;


	// ネットワーク用.
	private PacketBase packet;
	
	/// <summary>
	/// Built on first use in errorDialogDelegate and shared by all instances: 0 means exit or
	/// retry, 1 means abort to the Boot scene.
	/// </summary>
	private static Dictionary<string,int> errorKeyIndex;

	public	void Exit()
	{
		if ( _mailReadDialog != null ) {
			_mailReadDialog.Close(true, 0.15f, false);
		}

		// Exit_e makes UpdateScene end the scene with END_CODE_NORMAL.
		_phase = Phase.Exit_e;
		
	}

	protected override void AwakeScene()
	{
		// ネットワーク用.
		packet = this.gameObject.AddComponent< PacketBase >();
		// Handler for the first fetch; later requests replace it.
		packet.Delegate = getMailDelegate;
	}

	protected override void StartScene()
	{
		MailRead.Param		myIO = getIO<Param>();

		_mailinfo = myIO.mMailInfo;

		mailGetReq();
		initTitleBar();
	}
	
	protected override void UpdateScene()
	{
		switch(_phase){
		case Phase.MakeScene_e:
			break;
		case Phase.MailAcceptData_e:
			break;
		case Phase.MailUpdate_e:
			break;


		case Phase.DisplayAcceptFiled_e:
			// Unity's null test makes the dialog get built once; passing false leaves the read
			// status and badge alone because the attachment claim did not finish.
			if( !_mailReadDialog ){
				createMailDialog(false);
			}
			break;

		case Phase.Display_e:

			if( !_mailReadDialog ){
				createMailDialog();
			}
			break;


		case Phase.waitMailDeleteDlg_e:
			// The confirmation opens once and the phase moves on; mailDeleteDelegate chooses what
			// follows.
			sceneDialogBox( "doYouDelMail", mailDeleteDelegate );
			_phase = Phase.MailDeleteDlg_e;
			break;

		case Phase.MailDeleteDlg_e:
			break;
	
		case Phase.waitMailDelete_e:
			// mailDeleteReq sets MailDelete_e, so the request is posted only once.
			mailDeleteReq();
			break;

		case Phase.MailDelete_e:
			break;
		
		case Phase.waitMailReply_e:
			// replyMail sets MailReply_e before entering MailEdit, so it runs only once.
			replyMail();
			break;

		case Phase.MailReply_e:
			break;

		
		case Phase.Exit_e:
			sceneExit( new EndResult( END_CODE_NORMAL ) );
			break;

		case Phase.Abort_e:
			if ( ! sceneIsFadeEnd() ) {
				break;
			}
			sceneChange( "Boot", true );
			break;
		}
	}

	protected override void DestroyScene()
	{
		if( _mailReadDialog != null ){
			UnityEngine.Object.Destroy(_mailReadDialog.gameObject);
		}
	}


	/// <summary>
	/// サブシーン終了通知.
	/// </summary>
	/// <param name="endScene">終了したシーン</param>
	/// <param name="result">終了した結果</param>
	protected override void EndSubSceneNotify( SceneBase endScene, EndResult result)
	{
		System.Type			type = endScene.GetType();
		int	end_code = result.EndCode;

		// From NetworkErrorHandler, -1 closes normally and 3 exits with the maintenance code; any
		// other code changes nothing.
		if( type == typeof(NetworkErrorHandler) ){
			if ( end_code == END_CODE_API_MAINTENANCE ){
				_phase = Phase.Exit_e;
			}
			else if( end_code == 3 ){
				sceneExit( new EndResult( END_CODE_API_MAINTENANCE ) );
			}
		}
		else if( type == typeof(MailEdit) && end_code == MailEdit.END_CODE_API_MAINTENANCE ){
			sceneExit( new EndResult( END_CODE_API_MAINTENANCE ) );
		}
		// 添付データ取得結果に応じて必要であれば
		//受信した添付データを適用後ステータスを更新する.
		else if( type == typeof(GetUserData) ){
			// GetUserData is entered only after a monster attachment, so this continues on to the
			// status update.
			mailUpdateReq();
		}
		else{
			// MailEdit reconfigures the shared title bar, so it is set up again before returning
			// to Display_e.
			initTitleBar();
			// もと暗にもどる.
			_phase = Phase.Display_e;
		}
	}
	
	/**
	 * 戻るボタン.
	 */
	private bool backClick()
	{
		bool is_accept = false;
		switch(_phase){
		case Phase.Display_e:
		case Phase.DisplayAcceptFiled_e:
			_phase = Phase.Exit_e;
			is_accept = true;
			break;
		}
		return is_accept;
	}
	
	/// <summary>
	/// Returns false in every phase, so a right button press is never accepted; initTitleBar also
	/// hides that button.
	/// </summary>
	private bool decideClick()
	{
		bool is_accept = false;
		switch(_phase){
		case Phase.Display_e:
			break;
		}
		return is_accept;
	}

	/**
	 * タイトルのボタン処理の共通窓口.
	 */ 
	private bool titleButtonDelegate( MenuTitleBar.Button buttonSide)
	{
		bool is_accept = false;

		switch ( buttonSide )
		{
			case MenuTitleBar.Button.left_e:
				is_accept = backClick();
				break;
	
			case MenuTitleBar.Button.right_e:
				is_accept = decideClick();
				break;
		}

		return is_accept;
	}
		

	private void imageButtonDelegate( DialogBoxBase instance, string key, int buttonIdx)
	{
		switch(_phase){
		case Phase.Display_e:
		case Phase.DisplayAcceptFiled_e:
			// Button 0 deletes, 2 replies, and 1 or any other index exits; SetCancelIndex(1) in
			// createMailDialog makes cancel exit too.
			switch ( buttonIdx )
			{
			case 0:
				if( _phase != Phase.DisplayAcceptFiled_e ){
					_phase = Phase.waitMailDeleteDlg_e;
				}
				else{
					// 添付が取得出来てないのでメールが消せない事をお知らせ.
					sceneDialogBox("errDeleteMsgRecieveNotYet");
				}
				break;
			case 2:
				_phase = Phase.waitMailReply_e;
				break;
			case 1:
			default:
				_phase = Phase.Exit_e;
				break;
			}
			break;
		}
	}

	
	/**
	 *	メール削除の確認DIalogBOX.
	 */
	private void mailDeleteDelegate( DialogBoxBase instance,string key,int idx )
	{
		// Index 0 keeps the mail and returns to Display_e; any other index goes on to delete.
		if( idx == 0 )
		{
			_phase = Phase.Display_e;
		}
		else
		{
			// 削除する
			_phase = Phase.waitMailDelete_e;
		}
	}
	

	/**
	 * Message:メール本文取得結果(Web API).
	 */ 
	void getMailDelegate( PacketBase.Result resultCode, string result_data)
	{
		sceneExitServerAccess();

		switch( resultCode )
		{
		case PacketBase.Result.success_e:
			// Only the first message of the list is used and cached in FriendData, so a later
			// mailGetReq for this id skips the fetch.
			_mailmessageList = packet.Server.JsonDecode<FriendData.MailMessageList>( result_data );
			if( _mailmessageList != null ){
				if( 0 < _mailmessageList.mailMessageDataNum ){
					_mailmessage = _mailmessageList.mailMessageDataList[0];
					FriendData.AddMailMessage( _mailmessage );
				}
			}

			//=================================.
			// 添付を受け取る.
			mailAcceptDataReq();
			break;

		case PacketBase.Result.data_not_found_e:
			createMailNotFoundDialog();
			break;

		default:
			// 共通エラーハンドリングSceneを呼び出す.
			entrySubScene<NetworkErrorHandler>( packet );
			break;
		}
	}

	/**
	 * Message:添付データ受け取り結果(Web API).
	 */ 
	void getMailAcceptDataDelegate( PacketBase.Result resultCode, string result_data)
	{
		sceneExitServerAccess();

		switch( resultCode )
		{
		case PacketBase.Result.success_e:
		{
			_mailattachmentList= packet.Server.JsonDecode<FriendData.MailAttachmentDataList>( result_data );
			_mailattachmentInfo = null;
			bool		hasChangeStatus = false;
			for( int i = 0; i < _mailattachmentList.mailAttachmentDataNum; i++ ){
				_mailattachmentInfo = _mailattachmentList.mailAttachmentDataList[i];
				MailRead.Param		myIO = getIO<Param>();

				if( _mailattachmentInfo == null ){
					continue;
				}

				// Each attachment carries its own JSON in data, decoded separately; entries that
				// are null or fail to decode are skipped.
				FriendData.MailAttachmentData   mailData = packet.Server.JsonDecode<FriendData.MailAttachmentData>(_mailattachmentInfo.data);
				if( mailData == null ){
					continue;
				}

				switch(mailData.type){
				// Points and gold are added to local user data, e.g. money 100 plus an attachment
				// point of 50 gives 150, and shown in the status bar; free points are not shown
				// there.
				case ManagementPrize.PRIZE_TYPE_PAID_PT:
					UserData.info.paidPoint = UserData.info.paidPoint + mailData.point;
					myIO.mTopInfo.status.CrystalMino = UserData.info.paidPoint;
					break;
				case ManagementPrize.PRIZE_TYPE_FREE_PT:
					UserData.info.freePoint = UserData.info.freePoint + mailData.point;
					break;
				case ManagementPrize.PRIZE_TYPE_GOLD:
					UserData.info.money = UserData.info.money + mailData.point;
					myIO.mTopInfo.status.Money = UserData.info.money;
					break;
				case ManagementPrize.PRIZE_TYPE_MONSTER:
					// Without monster data the error is logged and Debug.Break pauses the editor;
					// hasChangeStatus is not set for that entry.
					if(_mailattachmentInfo.monsterData == null)
					{
						Debug.LogError("メールのモンスター情報が取得できません。\n");
						Debug.Break();
					}
					else
					{
						UserMonsterData.CheckAddedNewMonster(_mailattachmentInfo.monsterData.id, _mailattachmentInfo.monsterData.monsterId, true);
						myIO.mTopInfo.mainMenu.setBadgeNumber(MainMenu.Button.button_monster, SystemData.State._newHaveMonsterNum );
						hasChangeStatus = true;
					}
					break;
				}
			}

			// A new monster needs the monster data reloaded first; GetUserData's end in
			// EndSubSceneNotify then calls mailUpdateReq.
			if (hasChangeStatus)
			{
				GetUserData.Param		param = new GetUserData.Param();
				param.AddRequest(GetUserData.Request.UserMonsterData_e);
				
				entrySubScene<GetUserData>(param);
			}
			else
			{
				mailUpdateReq();
			}
			break;
		}

		// Without attachment data the mail is still marked read.
		case PacketBase.Result.data_not_found_e:
			mailUpdateReq();
			break;

		case PacketBase.Result.limited_max_monster_e:
			// The monster limit stops the claim; after the dialog the mail is shown in
			// DisplayAcceptFiled_e without updating its status.
			createMaxMonsterDialog();
			break;

		default:
			// 共通エラーハンドリングSceneを呼び出す.
			entrySubScene<NetworkErrorHandler>( packet );
			break;
		}
	}
	
	
	
	
	/**
	 * Message:メール削除結果(Web API).
	 */ 
	void getMailDeleteDelegate( PacketBase.Result resultCode, string result_data)
	{
		sceneExitServerAccess();

		switch( resultCode )
		{
		case PacketBase.Result.success_e:
			// The cached message is dropped, and for a mail still unread the friend badge and
			// unread count are lowered. createMailDialog(true) sets the status to read, so this
			// applies only where the status was not updated there.
			FriendData.RemoveMailMessage( _mailmessage.mailDataId );
			// 消したらデジタルメールのアラートが消えてる
			if( _mailinfo.status != (int)MailListItemInfo.MailStatus.read_e ){
				MailRead.Param		myIO = getIO<Param>();
				myIO.mTopInfo.mainMenu.addBadgeNumber(MainMenu.Button.button_friend, -1);
				if( 0< FriendData.GetUnreadMailNum() ){
					FriendData.SetUnreadMailNum( FriendData.GetUnreadMailNum()-1  );
				}
			}
			_phase = Phase.Exit_e;
			break;

		case PacketBase.Result.data_not_found_e:
			createMailNotFoundDialog();
			break;

		case PacketBase.Result.attachment_data_found_e:
			// The server refuses to delete a mail whose attachments are still unclaimed; the
			// dialog then exits.
			createMailAttachmentDataFoundDialog();
			break;

		default:
			// 共通エラーハンドリングSceneを呼び出す.
			entrySubScene<NetworkErrorHandler>( packet );
			break;
		}
	}

	/**
	 * エラーDialogのコールバック.
	 */
	private void errorDialogDelegate( DialogBoxBase dlg, string key, int buttonIdx )
	{
		if( errorKeyIndex == null)
		{
			errorKeyIndex = new Dictionary<string, int>(4)
			{ {"timeOut", 0}, {"networkError", 0}, {"invalidVersion", 1}, {"unknownError", 1} };
		}
		int value;
		if( key != null && errorKeyIndex.TryGetValue(key, out value) )
		{
			switch( value )
			{
			case 0:
				// For timeout and network errors, button 0 exits with code 0 and any other button
				// retries whichever request the current phase marks, e.g. MailUpdate_e retries
				// mailUpdateReq.
				if( buttonIdx == 0 )
				{
					sceneExit( new EndResult( 0 ) );
				}
				//=========================.
				else if( _phase == MailRead.Phase.MailDelete_e )
				{
					mailDeleteReq();
				}
				//=========================.
				else if( _phase == MailRead.Phase.MailAcceptData_e )
				{
					mailAcceptDataReq();
				}
				//=========================.
				else if( _phase == MailRead.Phase.MailUpdate_e )
				{
					mailUpdateReq();
				}
				//=========================.
				else if( _phase == MailRead.Phase.MakeScene_e )
				{
					mailGetReq();
				}
				break;

			case 1:
				// For version and unknown errors, button 0 starts a fade-out and sets Abort_e,
				// which goes to Boot once the fade ends.
				if( buttonIdx == 0 )
				{
					sceneSetFadeOut( 1.0f );
					_phase = Phase.Abort_e;
				}
				break;
			}
		}
	}


	/**
	 * Message:ステータス更新結果(Web API).
	 */ 
	void getMailStatusDelegate( PacketBase.Result resultCode, string result_data)
	{
		sceneExitServerAccess();

		switch( resultCode )
		{
		case PacketBase.Result.success_e:
			// Status updated on the server; UpdateScene now builds the dialog.
			_phase = Phase.Display_e;
			break;
	
		case PacketBase.Result.data_not_found_e:
			createMailNotFoundDialog();
			break;

		default:
			// 共通エラーハンドリングSceneを呼び出す.
			entrySubScene<NetworkErrorHandler>( packet );
			break;
		}
	}

	/**
	 * Message:メール取得.
	 */ 
	void mailGetReq()
	{
		// Example: for a message already cached this session, a read mail is shown at once and an
		// unread one has its attachments claimed first.
		_mailmessage = FriendData.GetMailMessage(_mailinfo.mailDataId);
		if( _mailmessage == null ){
				packet.InitPacket();
				packet.Delegate = getMailDelegate;
				packet.SetParam( "ids", _mailinfo.mailDataId.ToString() );
				packet.post( apiName );
				sceneEnterServerAccess();
				_phase = Phase.MakeScene_e;
		}
		else{
			//=====================.
			// 既読かどうか.
			if( _mailinfo.status == (int)MailListItemInfo.MailStatus.read_e ){
				_phase = Phase.Display_e;
			}
			else{
				// 添付データ取得.
				mailAcceptDataReq();
			}
		}
	}

	/**
	 * Message:ステータス更新.
	 */ 
	void mailUpdateReq()
	{
		packet.InitPacket();
		packet.Delegate = getMailStatusDelegate;
		packet.SetParam( "ids", _mailinfo.mailDataId.ToString() );
		// The status is sent as the integer value of read_e.
		packet.SetParam("status", ((int)MailListItemInfo.MailStatus.read_e).ToString() );
		packet.post( apiNameStatus );
		sceneEnterServerAccess();
		_phase = Phase.MailUpdate_e;
	}

	/**
	 * Message:添付データ受け取り(Web API).
	 */ 
	void mailAcceptDataReq()
	{
		packet.InitPacket();
		packet.Delegate = getMailAcceptDataDelegate;
		packet.SetParam( "ids", _mailinfo.mailDataId.ToString() );
		packet.post( apiNameAcceptData );
		sceneEnterServerAccess();
		_phase = Phase.MailAcceptData_e;
	}
	
	/**
	 * Message:メール削除(Web API).
	 */ 
	void mailDeleteReq()
	{
		packet.InitPacket();
		packet.Delegate = getMailDeleteDelegate;
		packet.SetParam( "ids", _mailinfo.mailDataId.ToString() );
		packet.post( apiNameDelete );
		sceneEnterServerAccess();

		_phase = Phase.MailDelete_e;
	}


	/**
	 * 返信.
	 */ 
	void replyMail()
	{
		_phase = Phase.MailReply_e;

		MailRead.Param		myIO = getIO<Param>();

		// メールに返信する.
		entrySubScene<MailEdit>( new MailEdit.Param( myIO.mTopInfo, _mailinfo, true ));
		return;
	}


	//	メールダイアログを作成する.
	private void createMailDialog( bool updateStatus=true )
	{
		FriendData.Info		friendinfo = null;

		Debug.Log( "type {0} message {1}", _mailinfo.type, _mailmessage.message );
		// Mail types other than the four listed create no dialog, and _mailReadDialog stays null.
		switch( (MailListItemInfo.MailTypes)_mailinfo.type )
		{
		case MailListItemInfo.MailTypes.management_e:
		case MailListItemInfo.MailTypes.serial_code_e:
			// 運営.
			_mailReadDialog = sceneDialogBox( "mailReadFromAdmin", imageButtonDelegate, null, _mailmessage.message);
			_mailReadDialog.AddOptionTextToTitle( _mailinfo.nickname );
			{
				AdditionalAdministrator		a = _mailReadDialog.CreateAdditionalControl<AdditionalAdministrator>();
				a.MailInfo = _mailinfo;
			}
			break;

		case MailListItemInfo.MailTypes.game_system_e:
			// System mail text goes through FriendData.ConvertSystemMailText; admin and serial
			// code mail show the raw message.
			_mailReadDialog = sceneDialogBox( "mailReadFromAdmin", imageButtonDelegate, null, FriendData.ConvertSystemMailText( _mailmessage.message ) );
			_mailReadDialog.AddOptionTextToTitle( _mailinfo.nickname );
			{
				AdditionalAdministrator		a = _mailReadDialog.CreateAdditionalControl<AdditionalAdministrator>();
				a.MailInfo = _mailinfo;
			}
			break;

		case MailListItemInfo.MailTypes.friend_e:
			// フレンド.
			_mailReadDialog = sceneDialogBox( "mailRead", imageButtonDelegate, null, _mailmessage.message );

			// フレンド登録してあればそっちのニックネームにする.
			{
				// The name from the friend list is used in place of the name stored in the mail.
				friendinfo = FriendData.GetFriend( _mailinfo.gameuserId );
				if( friendinfo != null )
				{
					_mailReadDialog.AddOptionTextToTitle( friendinfo.nickname );
				}
				else
				{
					_mailReadDialog.AddOptionTextToTitle( _mailinfo.nickname );
				}
			}
			{
				// 送信者情報.
				AdditionalSender		s = _mailReadDialog.CreateAdditionalControl<AdditionalSender>();
				s.MailInfo = _mailinfo;
			}

			break;
		}

		if( _mailReadDialog != null ){
			_mailReadDialog.SetCancelIndex(1);
		}

		// ステータス更新.
		if( updateStatus ){
			// Marking read locally lowers the friend badge by one, and the unread count by one
			// only when it is above 0, so 0 stays 0.
			if( _mailinfo.status != (int)MailListItemInfo.MailStatus.read_e ){
				MailRead.Param		myIO = getIO<Param>();
				myIO.mTopInfo.mainMenu.addBadgeNumber(MainMenu.Button.button_friend, -1);
				
				_mailinfo.status = (int)MailListItemInfo.MailStatus.read_e;
				
				if( 0< FriendData.GetUnreadMailNum() ){
					FriendData.SetUnreadMailNum( FriendData.GetUnreadMailNum()-1  );
				}
			}
		}
	}

	///	タイトルバーの設定.
	private void initTitleBar()
	{
		MailRead.Param		myIO = getIO<Param>();

		//===============================.
		// タイトルバー.
		//===============================.
		myIO.mTopInfo.titleBar.Title = "title_mail_check" ;
		myIO.mTopInfo.titleBar.OnClickHandler = titleButtonDelegate;
		myIO.mTopInfo.titleBar.SetButtonString( MenuTitleBar.Button.left_e, MenuTitleBar.Kind.back_e);
		myIO.mTopInfo.titleBar.SetButtonVisible( MenuTitleBar.Button.left_e, true );
		// The right button is hidden and disabled, as this scene has no right-button action.
		myIO.mTopInfo.titleBar.SetButtonVisible( MenuTitleBar.Button.right_e, false );
		myIO.mTopInfo.titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, false );
	}

	//==================================================.
	//  Present Not Found Dialog.
	//==================================================.
	private void createMailNotFoundDialog()
	{
		sceneDialogBox(
					"errMaiMessageNotFound",
					(DialogBoxBase dlg, string key, int buttonIdx) => {
						// Any button on this dialog exits the scene.
						_phase = Phase.Exit_e;
					}, 
					"", "");
	}

	//==================================================.
	//  Attachment Data Found Dialog.
	//==================================================.
	private void createMailAttachmentDataFoundDialog()
	{
		sceneDialogBox(
					"errDeleteMsgRecieveNotYet",
					(DialogBoxBase dlg, string key, int buttonIdx) => {
						_phase = Phase.Exit_e;
					}, 
					"", "");
	}

	//==================================================.
	//  Max Monster Dialog.
	//==================================================.
	private void createMaxMonsterDialog()
	{
		sceneDialogBox(
					"errMailOverMaxMonster",
					(DialogBoxBase dlg, string key, int buttonIdx) => {
						// Any button shows the mail in DisplayAcceptFiled_e rather than exiting.
						_phase = Phase.DisplayAcceptFiled_e;
					}, 
					"", "");
	}
}
