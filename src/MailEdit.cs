/*
 * Runs a scene where the player writes a mail to one user and posts it to the server. StartScene
 * copies the recipient from Param, builds the edit dialog with a MailEditWindow and sets the
 * shared title bar, whose left button goes back and right button sends. UpdateScene drives the
 * phase field: it enables the send button only while there is text, and after a successful post it
 * shows a completion dialog and exits. The PacketBase added in AwakeScene reports every result to
 * getMailTransmissionDelegate. Other network errors go to a NetworkErrorHandler sub-scene, whose
 * end code is read in EndSubSceneNotify.
 */
using UnityEngine;
using System;

public class MailEdit : SceneBase 
{

	// ==== 定数宣言 ====.
	public const int	END_CODE_NORMAL = 0;
	public const int	END_CODE_API_MAINTENANCE = -1;

	private const float _scale = 0.04f;



	/**  呼び出しAPI名. */
	public const string apiName = "SendMail";





	/// <summary>
	/// Input handed to the scene through getIO; both constructors copy only the nickname and game
	/// user id, so the scene behaves the same when opened from a friend entry or from a received
	/// mail.
	/// </summary>
	public class Param
	{
		public ModeQuestMenu.Param mTopInfo;

		public	string		mNickName;
		public	string		mGameuserId;		// 返信をするユーザのゲームユーザＩＤ.

		public bool		isShowInfo;

		/// <summary>
		///  コンストラクタ.
		/// </summary>
		public Param( 
					 ModeQuestMenu.Param topInfo,
					 FriendData.Info	info,
					 bool			showInfo,
					 int			dummy = 0	// parameter重複エラー回避のためのダミー引数
					)
		{
			mTopInfo = topInfo;
			mNickName = info.nickname;
			mGameuserId = info.gameuserId;
			isShowInfo = showInfo;
		}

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
			mNickName = mailinfo.nickname;
			mGameuserId = mailinfo.gameuserId;
			isShowInfo = showInfo;
		}
	}

	//==============================.
	// Phase.
	//==============================.

	/** 状態. */
	private enum Phase
	{
		/// <summary>
		/// Only Display_e lets title-bar presses act; the phases after a post do nothing in
		/// UpdateScene until the network callback or a dialog callback moves the phase on.
		/// </summary>
		MakeScene_e,
		Display_e,
		waitMailTransmission_e,
		MailTransmission_e,
		waitMailTransmissionCompleteDlg_e,
		MailTransmissionCompleteDlg_e,
		waitExit_e,
		Exit_e,
		Abort_e
	}
	
	/** フェーズ	*/
	private Phase _phase = Phase.MakeScene_e;

	public	void Exit()
	{
		// Close tween 2 ends in finishedCloseTween, which destroys the dialog and sets Exit_e; if
		// StartTween returns false both happen at once, so the scene never waits in waitExit_e for
		// a tween that is not running.
		if( _tweenController.StartTween( 2, this.finishedCloseTween ) ){
			_phase = Phase.waitExit_e;
		} else {
			UnityEngine.Object.Destroy( _mailEditDialog.gameObject );
			_phase = Phase.Exit_e;
		}
	}

	

	string _gameuserId;
	string _nickname;
	/// <summary>
	/// Text the server last refused; decideClick will not resend while the input still equals it.
	/// </summary>
	string _preMailText;

	//==============================.
	// Instance.
	//==============================.
	DialogBase  _mailEditDialog;
	MailEditWindow  _mailEditWindow;


	TweenController _tweenController;
	

	// オフセット値.
	UnityEngine.Vector3	_statOffset = UnityEngine.Vector3.zero;


	// ネットワーク用.
	private PacketBase _packet;


	protected override void AwakeScene()
	{
		// ネットワーク用.
		_packet = this.gameObject.AddComponent< PacketBase >();
		// Every response on this packet reaches getMailTransmissionDelegate, since
		// mailTransmissionReq is the only request this scene posts.
		_packet.Delegate = getMailTransmissionDelegate;
	}

	protected override void StartScene()
	{
		MailEdit.Param		myIO = getIO<Param>();

		_nickname = myIO.mNickName;
		_gameuserId = myIO.mGameuserId;

		//===============================.
		// Dialog.
		//===============================.
		if( getIO<Param>().isShowInfo ){
			_mailEditDialog = _guiMng.CreateDialog( "MailEdit", null, null );
			_mailEditWindow = _mailEditDialog.gameObject.AddComponent<MailEditWindow>();

			// The NickName setter also writes the label that MailEditWindow.Awake looked up.
			_mailEditWindow.NickName = _nickname;
			_mailEditWindow.transform.localScale = Vector3.one;
		}

		//===============================.
		// TitleBar.
		//===============================.
		myIO.mTopInfo.titleBar.Title = "title_mail_editing";
		myIO.mTopInfo.titleBar.OnClickHandler = titleButtonDelegate;
		myIO.mTopInfo.titleBar.SetButtonString( MenuTitleBar.Button.left_e, MenuTitleBar.Kind.back_e);
		myIO.mTopInfo.titleBar.SetButtonVisible( MenuTitleBar.Button.left_e, true );
		myIO.mTopInfo.titleBar.SetButtonString( MenuTitleBar.Button.right_e, MenuTitleBar.Kind.send_e);
		myIO.mTopInfo.titleBar.SetButtonVisible( MenuTitleBar.Button.right_e, true );
		// The send button starts disabled; UpdateScene enables it once the input has text.
		myIO.mTopInfo.titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, false );
		_tweenController = _mailEditDialog.gameObject.AddComponent<TweenController>();
			_tweenController.StartTween( 0 );		// メール送信ではオープニングアニメを再生.
		

		// マルチ解像度対応.
		setMultiAspect();
	}

	protected override void UpdateScene()
	{
		switch(_phase){
		case Phase.MakeScene_e:
			// allUIEnabled(true) never enables the right button, so the send button stays under
			// the length check in Display_e.
			allUIEnabled(true);
			_phase = Phase.Display_e;
			break;

		case Phase.Display_e:
			// Checked every frame, e.g. typing one character enables send and deleting it disables
			// send again.
			if( 0 < _mailEditWindow.InputLength ){
				MailEdit.Param		myIO = getIO<Param>();
					myIO.mTopInfo.titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, true );
			}
			else{
				MailEdit.Param		myIO = getIO<Param>();
					myIO.mTopInfo.titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, false );
			}

			break;

		case Phase.waitMailTransmission_e:
			break;
		case Phase.MailTransmission_e:
			break;
		case Phase.waitMailTransmissionCompleteDlg_e:
			// The dialog is opened once and the phase moves on so it is not reopened next frame;
			// its callback sets Exit_e.
			sceneDialogBox("sendMsg", mailTransmissionCompleteDelegate );
			_phase = Phase.MailTransmissionCompleteDlg_e;
			break;

		case Phase.MailTransmissionCompleteDlg_e:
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
		if( _mailEditDialog != null ){
			UnityEngine.Object.Destroy(_mailEditDialog.gameObject);
		}
	}
	
	/**
	 * 戻るボタン.
	 */
	private bool backClick()
	{
		bool is_accept = false;

		// Back acts only in Display_e; while a send is pending the press is refused.
		switch(_phase){
		case Phase.Display_e:
			Exit();
			is_accept = true;
			break;
		}

		return is_accept;
	}
	
	private bool decideClick()
	{
		bool is_accept = false;

		switch(_phase){
		case Phase.Display_e:

			// 送信ボタンを押して良いか?.
			if( 0 < _mailEditWindow.InputLength ){
				// 前回送信したメッセージと同じかどうか.
				if( _preMailText != _mailEditWindow.InputText ){
					mailTransmissionReq();
					is_accept = true;
				}
			}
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
		switch(_phase){
		// While closing, presses are reported as handled without changing state, so a second back
		// press cannot start Exit again.
		case Phase.waitExit_e:
		case Phase.Exit_e:
			// 終了中.
			return true;			// 状態を変更しない
		default:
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
	}

	/**
	 *	送信完了 DialogBOX.
	 */
	private void mailTransmissionCompleteDelegate( DialogBoxBase instance,string key,int idx )
	{
			// 終了する.
			_phase = Phase.Exit_e;
	}

	/**
	 * Message:メール送信結果(Web API).
	 */ 
	void getMailTransmissionDelegate( PacketBase.Result resultCode, string result_data)
	{
		sceneExitServerAccess();

		switch( resultCode )
		{
		case PacketBase.Result.success_e:
			allUIEnabled(true);
			_phase = Phase.waitMailTransmissionCompleteDlg_e;
			break;

		// A refused message returns to editing: the send button and dialog hidden by
		// mailTransmissionReq are shown again, the refused text is stored in _preMailText, and the
		// error label appears.
		case PacketBase.Result.negative_e:
			allUIEnabled(true);
			_phase = Phase.Display_e;
			{
				getIO<Param>().mTopInfo.titleBar.SetButtonVisible( MenuTitleBar.Button.right_e, true );
				_preMailText = _mailEditWindow.InputText;
				
				if( _mailEditDialog != null ){
					_mailEditDialog.Hide = false;
				}
			}
			_mailEditWindow.ShowErrorMessage();
			break;

		default:
			// 共通エラーハンドリングSceneを呼び出す.
			entrySubScene<NetworkErrorHandler>( _packet );
			break;
		}
	}



	protected override void EndSubSceneNotify( SceneBase endScene, EndResult result)
	{
		System.Type			type = endScene.GetType();
		int	end_code = result.EndCode;

		// End code -1 closes this scene normally; 3 exits with END_CODE_API_MAINTENANCE so the
		// parent scene can react; any other code leaves the phase unchanged.
		if( type == typeof(NetworkErrorHandler) ){
			if ( end_code == END_CODE_API_MAINTENANCE ){
				allUIEnabled(true);
				_phase = Phase.Exit_e;
			}
			else if( end_code == 3 ){
				allUIEnabled(true);
				sceneExit( new EndResult( END_CODE_API_MAINTENANCE ) );
			}
		}

	}


	/**
	 * Message:メール送信要求(Web API).
	 */ 
	void mailTransmissionReq()
	{
		// The rest of the UI is disabled before posting so nothing else can be pressed while the
		// request is out.
		allUIEnabled(false);

		_packet.InitPacket();
		_packet.SetParam( "to", _gameuserId );
		_packet.SetParam( "subject", "" );
		_packet.SetParam( "message", _mailEditWindow.InputText );
		_packet.post( apiName );
		sceneEnterServerAccess();

		// The send button and dialog stay hidden until a refusal restores them; on success the
		// scene goes to its completion dialog instead.
		getIO<Param>().mTopInfo.titleBar.SetButtonVisible( MenuTitleBar.Button.right_e, false );
		// DIalog非表示.
		if( _mailEditDialog != null ){
			_mailEditDialog.Hide = true;
		}		
		
		_phase = Phase.waitMailTransmission_e;
		return;
	}

	/**
	 * クローズTweenのFinished郡.
	 */ 
	private void finishedCloseTween(UITweener tween)
	{
		if( _mailEditDialog != null ){
			UnityEngine.Object.Destroy(_mailEditDialog.gameObject);
		}
		
		_phase = Phase.Exit_e;
		return;
	}



	
	/**
	 * 全てのUIをEnableに出来る.
	 */
	private void allUIEnabled(bool flg)
	{
		Param myIO = getIO<Param>();

		if ( myIO == null ){
			return;
		}

		// The right button is only disabled here; enabling it is left to UpdateScene.
		if( myIO.mTopInfo.titleBar != null ){
			myIO.mTopInfo.titleBar.SetButtonEnable( MenuTitleBar.Button.left_e, flg );
			if( flg == false ){
				myIO.mTopInfo.titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, flg );
			}
		}
		if( myIO.mTopInfo.mainMenu != null)
		{
			myIO.mTopInfo.mainMenu.ButtonEnabled = flg;
		}
		if( myIO.mTopInfo.status != null )
		{
			myIO.mTopInfo.status.AvatarEnabled = flg;
		}
	}
	
	
	protected override void setMultiAspect() {
		if (null != _mailEditWindow) {
			_screen.setMultiAspectChildTop(_mailEditWindow.transform.gameObject);
		}
	}

}
