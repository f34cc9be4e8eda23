/*
 * Runs the WiFi entrance scene: startupScene builds the lobby, common UI, banner and packet, then
 * updateScene steps through a phase machine from a log notification, through the user data fetch
 * and a fade-in, to the WiFiEntrance sub-scene. Sub-scene results come back through
 * endSubSceneNotify, which stores the next scene in nextSceneInfo and moves the phase to exit,
 * where the scene change happens after the fade. destroyScene reads the same nextSceneInfo to
 * decide whether the lobby and server survive. The order of the Phase members matters, because the
 * log callback advances the phase with ++.
 */
using System;
using UnityEngine;


/*===========================================================================*/
/*  WiFiモードのメインプログラム                                    */
/*===========================================================================*/
public class ModeWiFi : WiFiSceneBase
{
    /// <summary>
    /// Category and key used to look up the banner filename in the localized text.
    /// </summary>
    private const int LOCALIZE_CATEGORY = 1300;
    private const string WIFI_BANNER_KEY = "wifi_banner_name";

	/// <summary>
	/// Key sent with the LogNotification API call at scene start.
	/// </summary>
	private const string USER_LOGIN_MULTI_PVP = "USER_LOGIN_MULTI_PVP";

    // ============================================================
    // 変数
    // ============================================================
    // 基本フェーズ定義
    enum Phase{
        /// <summary>
        /// The field's default value is this first member, so the scene begins by sending the log
        /// notification; logNotificationDelegate does phase++, so waitSendLogNotification_e must
        /// stay directly before getUserData_e.
        /// </summary>
        sendLogNotification_e,
		waitSendLogNotification_e,
		getUserData_e,
		waitGetUserData_e,
		fadeInWait_e,
        
        start_e,
        execute_e,      // 待機中
        exit_e,
    };

	// シーン切り替え情報
	private struct SceneChangeInfo {
		/// <summary>
		/// Filled in by endSubSceneNotify, then read by the exit phase for the scene change and by
		/// destroyScene; isKeepLobby defaults to false, so the lobby is destroyed unless a branch
		/// sets it.
		/// </summary>
		public object param;
		public string scene;
		public bool isKeepLobby;
	};

    // 基本ワーク
    private Transform uiCommonView;
    private Transform uiCommonViewBack;
    private ModeWiFi.Phase phase;
    /// <summary>
    /// Texture owned by this scene once GetBanner returns it; destroyScene destroys it.
    /// </summary>
    private Texture2D loadedBanner;

	private SceneChangeInfo nextSceneInfo;

    // ============================================================
    // オーバーライド動作
    // ============================================================
    protected override bool IsTitleButtonEnable
    {
        get { return false; }
    }

    //------------------------------------------------------------
    // シーン初期化
    //【オーバーライド】
    //------------------------------------------------------------
    protected override void startupScene()
    {
		// The lobby created here outlives this scene only when nextSceneInfo.isKeepLobby is true.
		multiLobby = this.createMultiPlayLobby( "MPLobby" );

		uiCommonView	= createWiFiUI("CommonView",WiFiSceneBase.AdjustAspect.none_e);
		uiCommonViewBack = createWiFiUI("CommonView_back",WiFiSceneBase.AdjustAspect.none_e);
        
        // 画面に表示するテキストの言語データをセットアップ
        if( null != uiCommonView )
        {
            initCommonView( uiCommonView.gameObject );
            // （仮）タイトル文章
            this.setTitleText( "wifiEntrance" );

            // The banner is only handled when the common view exists: a non-empty localized
            // filename starts a GetBanner sub-scene, whose result arrives in endSubSceneNotify; a
            // missing or empty one shows the default banner at once.
            string bannerName = null;
            if ( LocalizedData.ContainsText(LOCALIZE_CATEGORY, WIFI_BANNER_KEY) )
            {
                bannerName = LocalizedData.GetText(LOCALIZE_CATEGORY, WIFI_BANNER_KEY) as string;
            }
            if ( !String.IsNullOrEmpty(bannerName) )
            {
				GetBanner.Param param = new GetBanner.Param();
				param.filename = bannerName;
				entrySubScene<GetBanner>(param);
            }
            else
            {
                setDefaultBanner();
            }
        }

        // 通信パケット作成
        this.createPacket();
        SoundManager.PlayBGM( SoundManager.BGMID.ModeQuest_e, true );
    }

    //------------------------------------------------------------
    // シーンメイン
    //【オーバーライド】
    //------------------------------------------------------------
    protected override void updateScene()
    {
        // The wait phases have no case, so nothing runs for them; they are left only by
        // logNotificationDelegate or endSubSceneNotify.
        switch( this.phase )
        {
		// The packet is initialised with its callback before parameters are set; the phase then
		// parks in waitSendLogNotification_e until logNotificationDelegate answers.
		case Phase.sendLogNotification_e:
			this.packetInitParam( this.logNotificationDelegate );
			this.packetSetParam( "key", USER_LOGIN_MULTI_PVP );
			this.packetCallAPI("LogNotification",false);
			this.phase = Phase.waitSendLogNotification_e;
			break;
		// Requests the user and monster data; when GetUserData ends, endSubSceneNotify fills the
		// lobby player data and starts the fade-in.
		case Phase.getUserData_e:{
			GetUserData.Param param = new GetUserData.Param(
				   new GetUserData.Request[]{
					   GetUserData.Request.UserData_e,
					   GetUserData.Request.UserMonsterData_e
					});
			entrySubScene<GetUserData>(param);
			this.phase = Phase.waitGetUserData_e;
			}break;

		// Polled every frame until the fade-in finishes, then the entrance sub-scene is started.
		case Phase.fadeInWait_e:
			if( false == this.sceneIsFadeEnd() )
			{
				break;
			}
			this.phase = Phase.start_e;
			break;

        case Phase.start_e:
			// サブシーン開始
            this.entrySubScene<WiFiEntrance>();
            this.phase = Phase.execute_e;
            break;
        case Phase.execute_e:
            // サブシーン終了待ち
            break;
        // Waits for any running fade to end, then changes to the scene recorded in nextSceneInfo;
        // the EndCode 2 and 3 branches enter this phase without starting a fade-out.
        case Phase.exit_e:
            if( false == sceneIsFadeEnd() )
            {
                break;
            }
			this.sceneChange( this.nextSceneInfo.scene, true, this.nextSceneInfo.param );
            break;
        }
    }

    //------------------------------------------------------------
    // シーン終了
    //【オーバーライド】
    //------------------------------------------------------------
    protected override void exitScene()
    {
    }

    //------------------------------------------------------------
    // シーン破棄
    //【オーバーライド】
    //------------------------------------------------------------
    protected override void destroyScene()
    {
		// Only the host path (EndCode 2) keeps the lobby and server alive for
		// ModeObnerixQuestWiFi.
		if (!this.nextSceneInfo.isKeepLobby) {
            this.destroyMultiPlayLobby();
			MultiPlayLobby.DestroyTNServerInstance( "_Server" );//サーバーを破棄
		}

        this.clearCommonView();

        this.clearFocusScene();

		// A Texture2D is a Unity object, so it has to be destroyed explicitly to release it.
		if( null != loadedBanner ) {
			UnityEngine.Object.Destroy(loadedBanner);
		}
		loadedBanner = null;
    }

    //------------------------------------------------------------
    // サブシーン終了
    //【オーバーライド】
    //------------------------------------------------------------
    protected override bool endSubSceneNotify(SceneBase endScene, SceneBase.EndResult result )
    {
        // Returning true marks the ended sub-scene as handled here; scene types not listed leave
        // it false.
        bool ret = false;

        // SERVERエラー時
        if( 0 > result.EndCode )
        {
            return false;
        }

        if( endScene is WiFiEntrance )
        {
			// EndCode 2 hosts a versus quest and keeps the lobby; 3 returns to quest select
			// through GetMasterData with the Home menu; any other non-negative code goes to Boot
			// after a 0.5 second fade-out.
			if( 2 == result.EndCode ) {
				// ホストになり対戦クエストへ
				ModeObnerixQuestWiFi.Param param = createObnerixSceneParam();
				this.nextSceneInfo.param = param;
				this.nextSceneInfo.scene = "ModeObnerixQuestWiFi";
				this.nextSceneInfo.isKeepLobby = true;
				this.phase = Phase.exit_e;
			}
			else if( 3 == result.EndCode ) {
				// クエスト選択へ戻る
				ModeQuest.SceneArgument param = new ModeQuest.SceneArgument();
				param.awakeMenu = ModeQuest.MenuId.Home_e;
				param.menuParam = null;

				this.nextSceneInfo.param = param;
				this.nextSceneInfo.scene = "GetMasterData";
				this.nextSceneInfo.isKeepLobby = false;
				this.phase = Phase.exit_e;
			}
			else {
                this.nextSceneInfo.param = null;
				this.nextSceneInfo.scene = "Boot";
				this.nextSceneInfo.isKeepLobby = false;
				this.exitWithFadeOut(0.5f);
			}
            ret = true;
        }
		else if( endScene is GetUserData ) {
			// Player data is set before the fade-in, so it is ready when the entrance sub-scene
			// starts.
			this.setLocalPlayerData();
			this.startFadeIn();
			ret = true;
		}
        else if( endScene is GetBanner )
        {
            // A result that is not a GetBanner.Result, or that has no texture, falls back to the
            // default banner.
            GetBanner.Result bannerResult = result as GetBanner.Result;
            loadedBanner = (bannerResult == null) ? null : bannerResult.Texture;

            if( null != loadedBanner )
            {
                setBannerImage( loadedBanner );
            }
            else
            {
                setDefaultBanner();
            }

            ret = true;
        }

        return ret;
    }

    // ============================================================
    // 基本動作
    // ============================================================
	private void startFadeIn(float fadeTime=0.5f) {
		sceneSetFadeIn(fadeTime);
        this.phase = Phase.fadeInWait_e;
	}
	private void exitWithFadeOut(float fadeTime=0.5f) {
		sceneSetFadeOut(fadeTime);
		this.phase = ModeWiFi.Phase.exit_e;
	}
	/// <summary>
	/// Copies the local account into the shared MultiPlayLobby.mydata, using the first deck entry
	/// as the player's monster; an empty nickname is stored as null with the default avatar 0, and
	/// a missing monster keeps the previously stored monsterId.
	/// </summary>
	private void setLocalPlayerData() {
		string nickname			= UserData.NickName;
		ulong[] deck			= UserData.GetDeck(-1);
		UserMonsterData.Info monster= UserMonsterData.GetMonster(deck[0]);

		MultiPlayLobby.LobbyPlayerData mydata		= MultiPlayLobby.mydata;
		SystemData.AccountInfo account	= SystemData.Account;
		mydata.playerId		= account.gameuser_id;
		mydata.nickname		= !String.IsNullOrEmpty(nickname)? nickname : null;
		mydata.avatarId		= !String.IsNullOrEmpty(nickname)? (int)UserData.AvatarId : (int)getDefaultAvatarId(0);
		mydata.monsterId	= (int)(monster != null? monster.monsterId : (uint)mydata.monsterId);
	}

	//------------------------------------------------------------
	// シーン切り替え情報作成
	//------------------------------------------------------------
	private ModeObnerixQuestWiFi.Param createObnerixSceneParam() {
		// Returns null without a lobby, and that null still goes to ModeObnerixQuestWiFi as its
		// parameter.
		if( null == multiLobby ) {
			return null;
		}

        // Builds the quest parameters: the local player fields one level 1 monster with id 0, and
        // the enemy side comes from the other lobby members, or from a dummy opponent when the
        // player is alone.
        MultiPlayLobby.LobbyPlayerData playData		= multiLobby.GetHostPlayerData();
		int myId							= multiLobby.GetMyPlayerID();
		int numPlayer						= multiLobby.GetPlayerCount();
		MultiPlayLobby.LobbyPlayerData myplData		= multiLobby.GetPlayerData( myId );

		UserMonsterData.Info[] monsterList= new UserMonsterData.Info[1];
		monsterList[0]= new UserMonsterData.Info();
		monsterList[0].id			= 0;
		monsterList[0].monsterId	= getPlayerMonsterId( myplData, myId );
		monsterList[0].level		= 1;
		UserMonsterData.InitMonsterInfo( monsterList[0] );

		// クエスト敵モンスター
		QuestMonsterData.Info cliantInfo;
		// With one player a two-slot dummy is made; for example, with myId 0 the loop skips player
		// 0 and creates one random default monster for player 1.
		if( numPlayer <= 1 ) {
			cliantInfo = makeDummyOpponentInfo( myId, 2 );
		}
		else {
			cliantInfo = makeOpponentInfo( myId, numPlayer );
		}

		QuestMonsterData questMonsterData		= new QuestMonsterData();
		QuestMonsterData.Info[] questMonsterDataList= new QuestMonsterData.Info[1];
		questMonsterDataList[0]	= cliantInfo;
		questMonsterData.initData( questMonsterDataList );

		ModeObnerixQuestWiFi.Param param	= new ModeObnerixQuestWiFi.Param();
		param.param	= new QuestParam();
		QuestData.Info qinfo		= new QuestData.Info();
		qinfo.questId				= WIFI_QUEST_ID;

		MissionData.Info minfo		= new MissionData.Info();
		minfo.questId				= WIFI_QUEST_ID;
		minfo.missionId				= WIFI_MISSION_ID;
		minfo.startStageId      	= WIFI_STAGE_ID;
		minfo.stageNum				= 1;
		minfo.stageList     		= new MissionData.StageInfo[1];
		minfo.stageList[0]  		= new MissionData.StageInfo();
		minfo.stageList[0].stageId	= WIFI_STAGE_ID;
		// Without a chosen background the default is used, and without host data the battle time
		// limit is -1.
		minfo.stageList[0].bgId		= !String.IsNullOrEmpty(MultiPlayLobby.mydata.BGId)? MultiPlayLobby.mydata.BGId : WIFI_DEFAULT_BG;
		minfo.stageList[0].battleTimeLimit = playData != null? playData.limitTime : -1;

		param.param.initParam(
			0, ObneRix.QuestCategory.Normal_e, qinfo,
			minfo, null, questMonsterData,
			-1, monsterList, -1, false
		);
		
		return param;
	}
	/// <summary>
	/// monsterNum serves as the running array index while the local player is skipped; for example,
	/// numPlayer 3 with myPlayerId 1 puts player 0 at index 0, slot 1 and player 2 at index 1, slot
	/// 3.
	/// </summary>
	private QuestMonsterData.Info makeOpponentInfo( int myPlayerId, int numPlayer ) {
		QuestMonsterData.Info cliantInfo		= new QuestMonsterData.Info();
		cliantInfo.bootyEx						= "";
		cliantInfo.monsterList					= new QuestMonsterData.Monster[numPlayer-1];
		for( int plId = 0; plId < numPlayer; plId++ ) {
			if( plId == myPlayerId ) {
				continue;
			}
			int questMonId = (cliantInfo.monsterNum++);
			MultiPlayLobby.LobbyPlayerData plData		= multiLobby.GetPlayerData( plId );
			QuestMonsterData.Monster p0monster 	= new QuestMonsterData.Monster();
			p0monster.monsterId					= getPlayerMonsterId( plData, plId );
			p0monster.slot						= questMonId*2 + 1;
			p0monster.level						= 1;
			p0monster.atkInterval				= 1;
			cliantInfo.monsterList[questMonId]	= p0monster;
		}
		return cliantInfo;
	}
	private QuestMonsterData.Info makeDummyOpponentInfo( int myPlayerId, int numPlayer ) {
		QuestMonsterData.Info cliantInfo		= new QuestMonsterData.Info();
		cliantInfo.bootyEx						= "";
		cliantInfo.monsterList					= new QuestMonsterData.Monster[numPlayer-1];
		for( int plId = 0; plId < numPlayer; plId++ ) {
			if( plId == myPlayerId ) {
				continue;
			}
			int questMonId = (cliantInfo.monsterNum++);
			QuestMonsterData.Monster monster 	= new QuestMonsterData.Monster();
			// Random.Range with int arguments excludes the maximum, so this picks 1 or 2.
			monster.monsterId					= getDefaultMonsterId( plId,
																	   UnityEngine.Random.Range( 1, 3 ) );
			monster.slot						= questMonId*2 + 1;
			monster.level						= 1;
			monster.atkInterval					= 1;
			cliantInfo.monsterList[questMonId]	= monster;
		}
		return cliantInfo;
	}
	/// <summary>
	/// With no lobby data a default monster is picked at random; a player without a nickname gets
	/// the default monster for their stored monsterId; otherwise their own monsterId is used as is.
	/// </summary>
	private uint getPlayerMonsterId( MultiPlayLobby.LobbyPlayerData plData, int playerId ) {
		uint monsterId	= 0;
		if( plData != null ) {
			if( String.IsNullOrEmpty( plData.nickname ) ) {
				monsterId	= getDefaultMonsterId( playerId, plData.monsterId );
			}
			else {
				monsterId	= (uint)plData.monsterId;
			}
		}
		else {
			monsterId	= getDefaultMonsterId( playerId,
											   UnityEngine.Random.Range( 1, 3 ) );
		}
		return monsterId;
	}

	// ログ送信通過通知レスポンス時コールバック
	private void logNotificationDelegate(PacketBase.Result result, string result_data) {
		switch (result) {
		case PacketBase.Result.success_e:	// 処理終了時の処理
			// Success moves waitSendLogNotification_e on to getUserData_e; on any other result the
			// phase stays waiting and the network error handler takes over.
			this.phase++;
			break;
		default:						// それ以外の処理
			//エラー処理を行う
			entryNetworkErrorHandler();
			break;
		}
	}

	//-----------------------------------------------------
	// 画面起動時の初期化用メソッド
	//-----------------------------------------------------
	protected override void AwakeScene() {
		// Calls EntryScene when the scene awakes.
		EntryScene();
	}

	//------------------------------------------------------------
	// 画面比率の調整
	//【オーバーライド】
	//------------------------------------------------------------
	protected override void setMultiAspect()
	{
		// An offset at or below float.Epsilon means there is no extra screen height, so nothing is
		// adjusted.
		float offsetY = _screen.offsetY;
		if( float.Epsilon >= offsetY )
		{
			return;
		}

		// 共通UI
		if( null != ModeWiFi._commonView )
		{
			ModeWiFi._commonView.SetOffsetY(offsetY);
		}

        // 背景表示
		if( null == uiCommonViewBack ) { return; }
		// Both background halves are moved and stretched in y by the same offset, and only when
		// both are found.
		Transform tLeft		= uiCommonViewBack.Find( "background_left" );
		Transform tRight	= uiCommonViewBack.Find( "background_right" );
		if( null != tLeft && null != tRight ) {
			tLeft.localPosition		= new Vector3( tLeft.localPosition.x, tLeft.localPosition.y+offsetY, tLeft.localPosition.z );
			tLeft.localScale		= new Vector3( tLeft.localScale.x, tLeft.localScale.y+offsetY, tLeft.localScale.z );
			tRight.localPosition	= new Vector3( tRight.localPosition.x, tRight.localPosition.y+offsetY, tRight.localPosition.z );
			tRight.localScale		= new Vector3( tRight.localScale.x, tRight.localScale.y+offsetY, tRight.localScale.z );
		}
	}
}
