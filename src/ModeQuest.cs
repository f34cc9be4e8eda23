/*
 * Hosts the main menu tabs (home, quest, monster, summon, friend, shop, system) plus the result,
 * tutorial and detail screens, each run as a sub-scene. UpdateScene drives a phase machine: it
 * fetches user data, updates badges, picks the first menu in branchFirstMenu (optionally after a
 * news fetch), and then sits in Execute_e. Every menu switch goes through changeMenu, which
 * records the target and may start login bonus and news sub-scenes. changeMenuProc then waits for
 * the old menu to finish, for those sub-scenes and for asset unloading, and forwardMenu creates
 * the new menu. EndSubSceneNotify maps each finished sub-scene's end code to the next menu, a
 * login retry or a full restart. GetChangeMenuParamFromString turns link strings into the same
 * SceneArgument used to start the scene.
 */
using System;
using System.Linq;
using ObneRix;
using UnityEngine;

/// <summary>
/// モードクエストシーンクラス.
/// </summary>
public class ModeQuest : SceneBase
{
	////////////////////////////////////////////////////////////////
	////////////////////////////////////////////////////////////////
	/// <summary>
	/// メニュー.
	/// </summary>
	public enum MenuId
	{
		None_e,			///< 不明.
		Home_e,			///< ホーム.
		Quest_e,		///< クエスト.
		Monster_e,		///< モンスター.
		Summon_e,		///< 召喚.
		Friend_e,		///< フレンド.
		Shop_e,			///< ショップ.
		System_e,		///< システム.
		/// <summary>
		/// The four result ids are the ones listed in resultMenuIDs. When the scene wakes into one
		/// of them, the monster and friend data requests are skipped, EndServerConnect_e is
		/// skipped, and the start-up news fetch is skipped.
		/// </summary>
		Result_e,		///< ストーリークエスト リザルト.
		RaidResult_e,	///< ボス戦 リザルト.
		PvPResult_e,    ///< PVP リザルト.
		CoopResult_e,	///< 協力プレイ リザルト.
		GameFirst_e,	///< はじめに.
		Title_e,		///< タイトル.
		MonsterDetail_e,	///< モンスター詳細(FromNewsMessege).
	};

	/// <summary>
	/// 今回のメニューパラメータ.
	/// </summary>
	public class SceneArgument
	{
		/// <summary>
		/// Untyped payload that is passed unchanged to changeMenu as the option, and from there
		/// into ModeQuestMenu.Param.option for the menu that forwardMenu creates.
		/// </summary>
		public object menuParam = null;			///< メニュー情報.
		/// <summary>
		/// Defaults to Home_e, so a SceneArgument built with the empty constructor opens the home
		/// menu.
		/// </summary>
		public ModeQuest.MenuId awakeMenu = ModeQuest.MenuId.Home_e;	///< 起動メニュー.

		/// <summary>
		/// デフォルトコンストラクタ.
		/// </summary>
		public SceneArgument(){}

		/// <summary>
		/// 値有りコンストラクタ.
		/// </summary>
		/// <param name="menuId">メニューID</param>
		/// <param name="param">複数のメニューでやりとりされる任意のパラメータ</param>
		public SceneArgument( ModeQuest.MenuId menuId, object param )
		{
			this.awakeMenu = menuId;
			this.menuParam = param;
		}
	}
	/// <summary>
	/// リターンパラメータ.
	/// </summary>
	public class ReturnParam : EndResult
	{
		/// <summary>
		/// When QuestTop, SummonTop, FriendTop, MonsterTop, ShopTop or SystemMenu ends with this
		/// code, EndSubSceneNotify casts the result to ReturnParam and opens sceneArg.awakeMenu
		/// with sceneArg.menuParam. If the cast fails, it goes to Home_e instead.
		/// </summary>
		public const int	CHANGE_MENU_FROM_PARAM	= -555;		///< 「-555」ならメニューの遷移を行う.

		/// <summary>
		/// The constructor replaces this default, so sceneArg is not null after construction.
		/// </summary>
		public ModeQuest.SceneArgument	sceneArg = new ModeQuest.SceneArgument();	///< 起動メニュー情報

		/// <summary>
		/// 値有りコンストラクタ.
		/// </summary>
		/// <param name="menuId">メニューID</param>
		/// <param name="param">複数のメニューでやりとりされる任意のパラメータ</param>
		/// <param name="code">シーン終了時に渡す情報</param>
		public ReturnParam( ModeQuest.MenuId menuId, object param, int code )
		:
			base( code )
		{
			this.sceneArg = new ModeQuest.SceneArgument( menuId, param );
		}
	}
	/// <summary>
	/// リンク遷移情報管理クラス.
	/// </summary>
	public class LinkArgument
	{
		/// <summary>
		/// Stays empty when the input is null or empty, or when the first decode returns null.
		/// GetChangeMenuParamFromString then falls into its default case and opens Home_e.
		/// </summary>
		string	linkMenu	= string.Empty;		///< こちらのメニューに遷移して初期表示を行う.
		System.Collections.Generic.Dictionary<string, string> menuParam;			///< メニューの表示制御

		/// <summary>
		/// The first decode is called with '|' and this character, and the second with subPerser
		/// and '='. For a link such as "shop:menu=x", this yields the key "shop" whose value
		/// "menu=x" is decoded again into the pair menu → x.
		/// </summary>
		char	mainPerser	= ':';	///< 区分する
		char	subPerser	= '&';		///< 属性を判別する

		/// <summary>
		/// リンク遷移情報管理クラスのコンストラクタ.
		/// </summary>
		public LinkArgument( string linkData )
		{
			if( string.IsNullOrEmpty( linkData ) == true )
			{
				return;
			}

			// メインの区分ではデコードする
			System.Collections.Generic.Dictionary<string, string> mainPerse = CommonUtility.decodeGeneralStrOptionParam( linkData, '|', mainPerser );

			// パラメータ指定が不正の場合は終了
            if (mainPerse == null)
			{
                return;
			}

			// リンク先遷移はキー
			linkMenu	= mainPerse.First().Key;

			// フラグ参照はデフォルトを考慮する
			if(linkMenu != "url")
			{
				menuParam	= CommonUtility.decodeGeneralStrOptionParam( mainPerse.First().Value, subPerser, '=' );
			}
			else
			{
				menuParam	= mainPerse;
			}
		}

		public string LinkMenu
		{
			get { return linkMenu; }
		}
		public System.Collections.Generic.Dictionary<string, string> MenuParam
		{
			get 
			{ 
				// 指定がない場合はからのものを返却
				if( menuParam == null )
				{
					// A fresh empty dictionary is returned on each call, so callers can use
					// ContainsKey without a null check. Anything added to it is not kept.
					return new System.Collections.Generic.Dictionary<string, string>();
				}

				// 単なるGetで返却
				return menuParam;
			}
		}
	}

	////////////////////////////////////////////////////////////////
	////////////////////////////////////////////////////////////////
	private const string	COMMON_VIEW_PATH	= "CommonView";
	/// <summary>
	/// Used by IsResultMenuId, which in turn backs IsAwakeResult and the login bonus skip in
	/// showLoginBonus.
	/// </summary>
	private readonly MenuId[] resultMenuIDs = new MenuId[] {
		MenuId.Result_e, MenuId.CoopResult_e,
		MenuId.RaidResult_e, MenuId.PvPResult_e
	};

	/// <summary>
	/// フェーズ.
	/// </summary>
	private enum ModePhase
	{
		First_e,				///< 開始.
		GetUserData_e,			///< ユーザデータ取得.
		WaitGetUserData_e,		///< ユーザデータ取得待ち.
		GetNewsData_e,			///< NEWSデータ取得.
		ReLoadNewsData_e,		///< NEWSデータ再取得.
		WaitGetNewsData_e,		///< NEWSデータ取得待ち.
		EndServerConnect_e,		///< サーバー接続終了.
		FadeIn_e,				///< フェードイン.
		Execute_e,				///< 実行.
		MenuChange_e,			///< メニュー変更.
		WaitUnloadAssets_e,		///< 未使用アセットの解放待ち.
		RetryLogin_e,			///< ログインリトライ.
		WaitRetryLogin_e,		///< ログインリトライ中.
		RetryGetUser_e,			///< ユーザデータ取得リトライ.
		WaitRetryGetUserData_e,	///< ユーザデータ取得リトライ中.
		FadeOut_e,				///< フェードアウト待ち.
		TitleBack_e,			///< タイトルへ戻るへの条件設定.
	};

	/// <summary>
	/// メニュー情報.
	/// </summary>
	private class MenuInfo
	{
		public MenuId current;				///< 現在.
		public MenuId next;					///< 次.
		public ModeQuestMenu menuScene;		///< シーンオブジェクト.
	}

	/// <summary>
	/// ニュース取得データ.
	/// </summary>
	[Serializable]
	private class GetNewsResult
	{
		public UInt64 newsId = 0;
		public ObneRix.DateTime endDate;
		public string	message	= string.Empty;
		public string	title	= string.Empty;
		public string	url		= string.Empty;
	}

	/// <summary>
	/// ニュース取得データ拡張用.
	/// </summary>
	[Serializable]
	private class GetNewsResultEx
	{
		public int newsNum;
		public GetNewsResult[] newList;
	}

#pragma warning disable 0414
	/// <summary>
	/// UpdateScene switches on this every frame. The Wait phases, and WaitRetryLogin_e which has no
	/// case, do nothing. They are left only when EndSubSceneNotify reacts to the finished
	/// sub-scene.
	/// </summary>
	private ModePhase	phase									= ModePhase.First_e;
#pragma warning restore 0414
	/// <summary>
	/// Last news check time per news menu, indexed by (int)NewsMenuId, so those ids must stay below
	/// 8. StartScene sets every slot to MinValue so the first check for each type always fetches.
	/// </summary>
	private System.DateTime [] preCheckTimeNews	= new System.DateTime[8];

	/// <summary>
	/// Both flags make changeMenuProc return early, holding the menu switch until EndSubSceneNotify
	/// clears them.
	/// </summary>
	private bool		isNowLoginBonus							= false;			///< ログボを表示中か.
	private bool		isGetMenuNews							= false;			///< ニュース情報を取得中か.

	private GameObject	background								= null;
	private GameObject	backgroundMino							= null;
	private GameObject	ui										= null;
	/// <summary>
	/// Loaded in AwakeScene and released in DestroyScene.
	/// </summary>
	private IconResource		emptyIcon								= null;	///< なし情報.

	/// <summary>
	/// Also overwritten by restartPhase and by branchFirstMenu for a pending battle, so it names
	/// whichever menu changeAwakeMenu should open next.
	/// </summary>
	private MenuId			awakeMenuId								= MenuId.Home_e;	///< AP起動時だけ存在する初期表示メニューID.
	private ModeQuest.MenuInfo	menuInfo;							///< メニュー情報.
	/// <summary>
	/// Written by changeMenu and copied into param.option by forwardMenu.
	/// </summary>
	private System.Object	menuOption								= null;				///< メニュー変更情報.
	/// <summary>
	/// pauseTime is game realtime and pauseDate is UTC wall-clock time. On resume, PauseApplication
	/// compares how far each has moved.
	/// </summary>
	private float			pauseTime								= 0.0f;				///< スリープした時間.
	private System.DateTime		pauseDate;											///< スリープした時間.
	/// <summary>
	/// Extra slack subtracted in getNewsType. It is set in StartScene to a random 30–89 seconds,
	/// since Random.Range with int bounds excludes the upper bound.
	/// </summary>
	private TimeSpan		timerInterval							= new TimeSpan();	///< 定期チェック感覚.

	private CommonView		commonView								= null;				///< 共通UI.
	private UserStatus		status									= null;				///< 共通UIのステータス.
	private MainMenu		mainMenu								= null;				///< 共通UIのメニュー.
	private MenuTitleBar	titleBar								= null;				///< 共通UIのタイトルバー.
	private TickerMessage	ticker									= null;				///< 共通UIのニュース.
	private bool 			isSpecialQuestNewsLoad					= false;			///< SpecialQuestのNEWS読み込み状態.

	/// <summary>
	/// Filled when MonsterTop, ShopTop, SystemMenu or SummonTop asks for a retry. After a
	/// successful re-login and user data fetch, EndSubSceneNotify uses the type to reopen that menu
	/// and the stored EndCode to rebuild its sub-mode.
	/// </summary>
	private System.Type		retryScene								= null;				///< リトライするメニュー.
	private SceneBase.EndResult retryEndResult						= null;				///< リトライするメニューへの受け渡し情報

	/// <summary>
	/// Set from outside through MonsterEditScene. While it is non-null, onMenuClick stores the
	/// pressed button and asks the scene to close its dialog instead of switching.
	/// ModeBranchFromDialog later replays the stored button.
	/// </summary>
	private MonsterEdit	monsterEditScene							= null;				///< モンスター編成のシーンスクリプト(残留ダイアログのキャンセル)

	private MainMenu.Button	selectButton							= MainMenu.Button.button_home;	///< キャンセルは

	/// <summary>
	/// Set to the LoginBonus sub-scene by showLoginBonus and cleared whenever any sub-scene ends.
	/// DefaultCancel forwards back presses to it only during MenuChange_e.
	/// </summary>
	private SceneBase		cancelableSubScene						= null;				///< デフォルトキャンセル可能なサブシーン.

	/// <summary>
	/// Holds the whole SceneArgument after StartScene, but only the bare param after restartPhase.
	/// The first menu therefore receives a different kind of object depending on the path.
	/// </summary>
	private object			awakeMenuParam							= null;				///< AP起動時だけ存在する初期表示メニュー情報.

	///<  ユーザーステータスの非表示を設定する
	public bool UserStatusHide
	{
		get
		{
			// Reports hidden only when the status object exists and is inactive. Without a status
			// it reports visible.
			return	null != status && !VersionUtility.IsActive(status.gameObject);
		}
		set
		{
			if (null != status)
			{
				VersionUtility.SetActive(status.gameObject, !value);
			}
		}
	}

	///<  メインメニューの押せる押せないを設定する
	public bool MainMenuEnabled
	{
		set
		{
			if (null != mainMenu)
			{
				mainMenu.ButtonEnabled = value;
			}
		}
	}

	/// <summary>
	/// タイトルバーの非表示を設定する
	/// </summary>
	public bool TitleHide
	{
		get
		{
			return	null != titleBar && titleBar.Hide;
		}
		set
		{
			if (null != titleBar)
			{
				titleBar.Hide = value;
			}
		}
	}

	/// <summary>
	/// タイトルバーのプロパティを設定する
	/// </summary>
	public MenuTitleBar TitleBar
	{
		/// <summary>
		/// プロパティによるタイトルバーの取得
		/// </summary>
		get
		{
			return	titleBar;
		}

		/// <summary>
		/// プロパティによるタイトルバーの設定
		/// </summary>
		set
		{
			titleBar = value;
		}
	}

	/// <summary>
	/// ティッカーの非表示を設定する
	/// </summary>
	public bool TickerMessageHide
	{
		get
		{
			return ticker != null && ticker.Hide;
		}
		set
		{
			if (null != ticker)
			{
				ticker.Hide = value;
			}
		}
	}

	public MonsterEdit MonsterEditScene
	{
		get
		{
			return	monsterEditScene;
		}
		set
		{
			monsterEditScene = value;
		}
	}

	/// <summary>
	/// チュートリアルか
	/// </summary>
	public bool IsTutorial()
	{
		// True only while the GameFirst menu is the current one.
		return ( menuInfo.current == MenuId.GameFirst_e );
	}

	private bool IsResultMenuId(MenuId mid)
	{
		// Linear check over the four result ids.
		return Array.Exists(resultMenuIDs, (id)=>{ return id == mid; });
	}

	private bool IsAwakeResult()
	{
		return IsResultMenuId(awakeMenuId);
	}

	////////////////////////////////////////////////////////////////
	////////////////////////////////////////////////////////////////
	/// SceneBase override.
	////////////////////////////////////////////////////////////////
	////////////////////////////////////////////////////////////////
	/// <summary>
	/// シーン開始前のデータ構築.
	/// </summary>
	protected override void AwakeScene()
	{
		// The background is created first because backgroundMino is parented under it. If the
		// background fails to load, backgroundMino stays null.
		background	= _guiMng.InstantiateUI("CommonView_back");
		if( null != background )
		{
			backgroundMino	= _guiMng.InstantiateUI("BackgroundMino", background.transform);
		}
		emptyIcon	= AssetBundleManager.GetInstance().loadIconResource(Resource.Icon.Group.monster_e, 0);

		// モンスターリスト項目prefabをロードしておく
		MonsterListItem.LoadPrefab();

		// The CommonView component is added at runtime. The status, title bar, menu and ticker
		// references below are read from it, so they must come after AddComponent.
		ui	= _guiMng.InstantiateUI(COMMON_VIEW_PATH);
		this.commonView = ui.AddComponent<CommonView>();

		// 属性参照	
		this.status		= commonView.Status;
		// These cached references are handed to every menu through ModeQuestMenu.Param in
		// forwardMenu.
		this.titleBar	= commonView.TitleBar;
		this.mainMenu	= commonView.Menu;
		this.ticker		= commonView.Ticker;

		// マルチアスペクト対応
		if( 0 < _screen.offsetY )
		{
			// Runs only for a positive offsetY. It moves the background sides and shifts the
			// common view.
			setMultiAspect();
		}

		// 属性設定.
		this.mainMenu.Delegate	= onMenuClick;

		// 共通ＩＦ. 
		status.AvatarEnabled							= false;
		// The menu buttons, avatar and title bar buttons start disabled. branchFirstMenu
		// re-enables the buttons and avatar only for a user who already has a nickname.
		mainMenu.ButtonEnabled							= false;
		titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, false);
		titleBar.SetButtonVisible(MenuTitleBar.Button.left_e, false);
		titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);

		// Static, shared state on ModeQuestMenu. DestroyScene clears it again.
		ModeQuestMenu.SetCommonView(this.commonView);
		ModeQuestMenu.SetBackgroundMino(backgroundMino);

		// 各種データ構築.
		menuInfo						= new ModeQuest.MenuInfo();
		// None_e marks that no menu has been shown yet. Combined with next, it also lets
		// onMenuClick and forwardMenu tell the first switch from later ones.
		menuInfo.current = MenuId.None_e;
	}

	/// <summary>
	/// シーン開始.
	/// </summary>
	protected override void StartScene()
	{
		// Assumes the scene was started with a SceneArgument. branchFirstMenu reads the same
		// argument again later.
		ModeQuest.SceneArgument	args	= getIO<ModeQuest.SceneArgument>();

		awakeMenuId		= args.awakeMenu;
		// The whole argument is kept rather than args.menuParam. The first menu opened through
		// changeAwakeMenu therefore gets the SceneArgument itself as its option.
		awakeMenuParam	= args;	// パラメーターが渡されていた場合は保持する

		// BGMを流す
		SoundManager.PlayBGM(SoundManager.BGMID.ModeQuest_e, true);
		// For example, Range(30, 90) can give 45, so each news type waits roughly one hour plus 45
		// seconds before it is fetched again by elapsed time.
		timerInterval	= new TimeSpan(0, 0, UnityEngine.Random.Range(30, 90));
		for(int i = 0; i < preCheckTimeNews.Length; ++i)
		{
			preCheckTimeNews[i] = System.DateTime.MinValue;
		}

		// The fade is set to zero here. FadeIn_e later calls sceneSetFadeIn(1.0f) once the first
		// menu has been chosen.
		_guiMng.setFade(0.0f, 0.0f);
	}

	/// <summary>
	/// シーン更新.
	/// </summary>
	protected override void UpdateScene()
	{
		// Most cases either start a sub-scene and move to a wait phase, or do nothing until
		// EndSubSceneNotify changes the phase.
		switch( phase )
		{
			case ModePhase.First_e:
				// The phase is set to WaitGetUserData_e in the same frame the fetch starts.
				// Monster and friend data are requested only when the scene is not waking into a
				// result screen.
				phase	= ModePhase.GetUserData_e;

				GetUserData.Param param	= new GetUserData.Param();
				param.AddRequest(GetUserData.Request.UserData_e);
				if ( !IsAwakeResult())
				{
					param.AddRequest(GetUserData.Request.UserMonsterData_e);
					param.AddRequest(GetUserData.Request.FriendTopData_e);
				}
				this.entrySubScene<GetUserData>(param);
				phase	= ModePhase.WaitGetUserData_e;
				break;
			// Reached when GameFirst ends with code 1. It builds the same request as First_e.
			case ModePhase.GetUserData_e:
				phase	= ModePhase.GetUserData_e;

				GetUserData.Param param_	= new GetUserData.Param();
				param_.AddRequest(GetUserData.Request.UserData_e);
				if ( !IsAwakeResult())
				{
					param_.AddRequest(GetUserData.Request.UserMonsterData_e);
					param_.AddRequest(GetUserData.Request.FriendTopData_e);
				}
				this.entrySubScene<GetUserData>(param_);
				phase	= ModePhase.WaitGetUserData_e;
				break;
			case ModePhase.WaitGetUserData_e:
				break;

			// Updates the menu badges and ends the server-access state before moving on to choose
			// the first menu.
			case ModePhase.EndServerConnect_e:
				// 各種通知(インタビュー
				this.setNewArrival();

				sceneExitServerAccess();

				phase	= ModePhase.FadeIn_e;
				break;

			// branchFirstMenu always replaces FadeIn_e with MenuChange_e or GetNewsData_e, so this
			// case runs once.
			case ModePhase.FadeIn_e:
				branchFirstMenu();

				sceneSetFadeIn(1.0f);
				break;

			// Every GetNews end code leads to changeAwakeMenu(false), which also runs the login
			// bonus and per-menu news checks.
			case ModePhase.GetNewsData_e:
				this.entrySubScene<GetNews>(new GetNews.SceneParam(SystemMenuNewInfoDataCache.NewsMenuId.News_e));
				phase	= ModePhase.WaitGetNewsData_e;
				break;

			case ModePhase.WaitGetNewsData_e:
				break;

			case ModePhase.Execute_e:
				// 実行中.
				break;

			// changeMenuProc runs every frame until it hands over to WaitUnloadAssets_e.
			case ModePhase.MenuChange_e:
				changeMenuProc();
				break;

			/// メニュー遷移前のユーティリティ側のメモリ解放確認を待つ
			case ModePhase.WaitUnloadAssets_e:
				// Creating the next menu waits until the resource manager reports that no unload
				// is running.
				if( !SceneBase._resMng.isExecUnload() )
				{
					forwardMenu();
				}
				break;

			// If Login ends with code 0, the phase goes to RetryGetUser_e. Any other code fades
			// out and returns to Boot.
			case ModePhase.RetryLogin_e:
				this.entrySubScene<Login>();
				phase	= ModePhase.WaitRetryLogin_e;
				break;

			// Unlike the start-up fetch, this one is entered without a request parameter.
			case ModePhase.RetryGetUser_e:
				this.entrySubScene<GetUserData>();
				phase	= ModePhase.WaitRetryGetUserData_e;
				break;

			case ModePhase.WaitRetryGetUserData_e:
				break;

			// FadeOut_e follows a failed retry login, and TitleBack_e follows the Title_e menu in
			// forwardMenu. Both return to Boot once the fade completes.
			case ModePhase.FadeOut_e:
				if ( sceneIsFadeEnd() )
				{
					sceneChange("Boot", true);
				}
				break;
			case ModePhase.TitleBack_e:
				// 外で、「モードを戻します」とボタンが押されたらTitleBackに来る
				if ( sceneIsFadeEnd() )
				{
					sceneChange("Boot", true);
				}
				break;
		}
	}

	/// <summary>
	/// 召喚するかのダイアログ表示
	/// </summary>
	protected void showCombineSelectDialog()
	{
		// 合成するかのダイアログを開く
		DialogBoxBase.OnFinish cbOnFinish = delegate (DialogBoxBase instance, string key, int buttonIdx)
		{
			// The scene is resumed whatever was chosen. Only the three combine choices open the
			// monster menu in their mode; any other index just closes the dialog.
			sceneResume();
			switch (buttonIdx)
			{
			case (int)CombineSelectDialog.Selection.Normal_e:
				changeMenu( MenuId.Monster_e, new MonsterTop.SubParam(MonsterTop.EditMode.Combine_e));
				break;
			case (int)CombineSelectDialog.Selection.Evolution_e:
				changeMenu( MenuId.Monster_e, new MonsterTop.SubParam(MonsterTop.EditMode.EvolutionCombine_e));
				break;
			case (int)CombineSelectDialog.Selection.Material_e:
				changeMenu( MenuId.Monster_e, new MonsterTop.SubParam(MonsterTop.EditMode.MaterialCombine_e));
				break;
			default:
				break;
			}
		};

		DialogBase dlg = sceneDialogBox("combineSelect", cbOnFinish, string.Empty, new string[0]);
		if( null != dlg )
		{
			// A cancel index of -1 is set on the dialog, which then closes only through one of its
			// buttons.
			dlg.SetCancelIndex(-1);
		}
	}

	/// <summary>
	/// サブシーンに抜けるイベント
	/// </summary>
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		// Cleared for every ending sub-scene, so a back press during MenuChange_e only reaches a
		// LoginBonus started after this point.
		System.Type type	= endScene.GetType();
		cancelableSubScene	= null;

		// リトライ中に通信失敗したら
		if (type == typeof(GetUserData))
		{
			// Refreshes the status bar from UserData.info after every GetUserData, whatever the
			// phase.
			updateUserData();
			switch (phase)
			{
				// On the start-up fetch, a wake into a result screen goes straight to FadeIn_e and
				// skips the badge update and sceneExitServerAccess.
				case ModePhase.WaitGetUserData_e:
					if  ( IsAwakeResult() )
					{
						phase = ModePhase.FadeIn_e;	// ≒loadFixationDataからの移行コード
					}
					else
					{
						phase = ModePhase.EndServerConnect_e;	// ≒loadFixationDataからの移行コード
					}

					break;
				// After a retry login, the menu that asked for the retry is reopened only when the
				// fetch ends with code 0. The stored EndCode is converted back to a ShopTop menu
				// or a MonsterTop edit mode; SummonTop and SystemMenu reopen without a parameter.
				case ModePhase.WaitRetryGetUserData_e:
					if (result.EndCode == 0)
					{
						if (retryScene == typeof(ShopTop))
						{
							changeMenu( MenuId.Shop_e, new ShopTop.SubParam( (ShopTop.Menu)ObneRix.Utility.ToEnum( retryEndResult.EndCode, typeof(ShopTop.Menu) ) ) );
						}
						else if (retryScene == typeof(MonsterTop))
						{
							changeMenu( MenuId.Monster_e, new MonsterTop.SubParam( (MonsterTop.EditMode)ObneRix.Utility.ToEnum( retryEndResult.EndCode, typeof(MonsterTop.EditMode) ) ) );
						}
						else if (retryScene == typeof(SummonTop))
						{
							changeMenu( MenuId.Summon_e );
						}
						else if (retryScene == typeof(SystemMenu))
						{
							changeMenu( MenuId.System_e );
						}
					}
					break;
				default:
					// A GetUserData ending in any other phase continues into EndServerConnect_e.
					phase = ModePhase.EndServerConnect_e;	// ≒loadFixationDataからの移行コード
					break;
			}
		}
		else if (type == typeof(GetNews))
		{
			// Every end code, including busy and loading codes, falls through to the same
			// changeAwakeMenu(false).
			switch(result.EndCode)
			{
			case (int)ResultCode.NEWS_STATUS_LOAD_OK:		///< 取得OK.
			case (int)ResultCode.NEWS_STATUS_LOAD_ERROR:	///< 取得エラー
			case (int)ResultCode.NEWS_STATUS_LOAD_NOTHING:	///< 取得エラー
				this.changeAwakeMenu(false);
				break;
			case (int)ResultCode.NEWS_STATUS_LOAD_BUSY:		///< 他Newsデータ取得中.
			case (int)ResultCode.NEWS_STATUS_LOAD_ING:		///< 自Newsデータ取得中.
			default:
				this.changeAwakeMenu(false);
				break;
			}
		}
		else if (type == typeof(GetNewsType))
		{
			// When heading to Quest_e, the story quest fetch ends first and toggles the flag to
			// true, so the special quest news is requested next. When that request ends, the flag
			// toggles back to false and isGetMenuNews is cleared. If getNewsType declines to
			// fetch, the wait ends at once.
			switch(result.EndCode)
			{
			case (int)ResultCode.NEWS_STATUS_LOAD_OK:		///< 取得OK.
			case (int)ResultCode.NEWS_STATUS_LOAD_NOTHING:	///< 取得なし
				if(this.menuInfo != null && this.menuInfo.next == MenuId.Quest_e)
				{
					this.isSpecialQuestNewsLoad	= !this.isSpecialQuestNewsLoad;
				}
				if(!this.isSpecialQuestNewsLoad)
				{
					this.isGetMenuNews = false;
				}
				else
				{
					if(!this.getNewsType(SystemMenuNewInfoDataCache.NewsMenuId.SpecialQuest_e))
					{
						this.isGetMenuNews = false;
					}
				}
				break;
			default:
				// The flag is always false after the first if, so any other end code clears
				// isGetMenuNews and ends the wait.
				if(isSpecialQuestNewsLoad)
				{
					this.isSpecialQuestNewsLoad	= false;
				}
				if(!this.isSpecialQuestNewsLoad)
				{
					this.isGetMenuNews = false;
				}
				else
				{
					if(!this.getNewsType(SystemMenuNewInfoDataCache.NewsMenuId.SpecialQuest_e))
					{
						this.isGetMenuNews = false;
					}
				}
				break;
			}
		}
		else if (type == typeof(LoginBonus))
		{
			// Clearing this lets changeMenuProc continue. A ReturnParam result replaces the
			// pending target with a new changeMenu call.
			this.isNowLoginBonus = false;
			ReturnParam retParam	= result as ReturnParam;
			if( retParam != null )
			{
				changeMenu( retParam.sceneArg.awakeMenu, retParam.sceneArg.menuParam );
			}
		}
		else if (type == typeof(HomeTop))
		{
			ReturnParam retParam	= result as ReturnParam;
			if( retParam != null )
			{
				changeMenu( retParam.sceneArg.awakeMenu, retParam.sceneArg.menuParam );
			}
		}
		else if (type == typeof(QuestTop))
		{
			// End codes with no case here start no menu change.
			switch (result.EndCode)
			{
				// 直前のメニューに遷移
				case (int)HeaderMenu.CloseType.Back_e:
					changeMenu(MenuId.Home_e);
					break;

				// 中間地点に戻る
				case (int)HeaderMenu.CloseType.Return_e:
					changeMenu(MenuId.Quest_e);
					break;

				// モンスター売却
				case (int)QuestTop.Result.toSell_e:
					changeMenu( MenuId.Monster_e, new MonsterTop.SubParam(MonsterTop.EditMode.Sell_e) );
					break;

				// モンスター配合
				case (int)QuestTop.Result.toCombine_e:
					this.showCombineSelectDialog();
					break;

				// モンスター編成
				case (int)QuestTop.Result.toTeamEdit_e:
					changeMenu( MenuId.Monster_e, new MonsterTop.SubParam(MonsterTop.EditMode.Formation_e) );
					break;

				// 増築
				case (int)QuestTop.Result.toSlotExtend_e:
					changeMenu( MenuId.Shop_e, new ShopTop.SubParam(ShopTop.Menu.ExtendStock_e) );
					break;

				// ミノ購入
				case (int)QuestTop.Result.toBuyMino_e:
					changeMenu( MenuId.Shop_e, new ShopTop.SubParam(ShopTop.Menu.BuyMino_e) );
					break;

				// ガチャ召喚
				case (int)QuestTop.Result.toGacha_e:
					changeMenu( MenuId.Summon_e );
					break;

				// 前シーンに戻る場合
				case ModeQuest.ReturnParam.CHANGE_MENU_FROM_PARAM:
					ReturnParam retParam	= result as ReturnParam;
					if( retParam != null )
					{
						changeMenu( retParam.sceneArg.awakeMenu, retParam.sceneArg.menuParam );
					}
					else
					{
						changeMenu( MenuId.Home_e );
					}
					break;
			}
		}
		else if (type == typeof(SummonTop))
		{
			switch (result.EndCode)
			{
				// モンスター売却
				case (int)SummonTop.Result.toSell_e:
					changeMenu( MenuId.Monster_e, new MonsterTop.SubParam(MonsterTop.EditMode.Sell_e) );
					break;

				// モンスター配合
				case (int)SummonTop.Result.toCombine_e:
					this.showCombineSelectDialog();
					break;

				// 増築
				case (int)SummonTop.Result.toSlotExtend_e:
					changeMenu( MenuId.Shop_e, new ShopTop.SubParam(ShopTop.Menu.ExtendStock_e) );
					break;

				// ミノ購入
				case (int)SummonTop.Result.toShop_e:
					changeMenu( MenuId.Shop_e, new ShopTop.SubParam(ShopTop.Menu.BuyMino_e) );
					break;

				// メール
				case (int)SummonTop.Result.toMail_e:
					changeMenu( MenuId.Friend_e, new FriendTop.SubParam(FriendTop.EditMode.Mail_e) );
					break;

				// ガチャが偏りすぎて引けない
				case (int)SummonTop.Result.toRetryGetUser_e:
					// menuInfo.current is set to the retried menu before the RetryLogin_e,
					// RetryGetUser_e and reopen sequence that UpdateScene and the GetUserData
					// branch above carry out.
					this.retryScene				= type;
					this.retryEndResult			= result;
					this.menuInfo.current		= MenuId.Summon_e;
					this.phase					= ModePhase.RetryLogin_e;
					break;

				// クエストに移動
				case (int)SummonTop.Result.toQuest_e:
					changeMenu( MenuId.Quest_e );
					break;

				// ホームに移動
				case (int)SummonTop.Result.toHome_e:
					changeMenu( MenuId.Home_e );
					break;

				// 前シーンに戻る場合
				case ModeQuest.ReturnParam.CHANGE_MENU_FROM_PARAM:
					ReturnParam retParam	= result as ReturnParam;
					if( retParam != null )
					{
						changeMenu( retParam.sceneArg.awakeMenu, retParam.sceneArg.menuParam );
					}
					else
					{
						changeMenu( MenuId.Home_e );
					}
					break;
			}
		}
		else if (type == typeof(FriendTop))
		{
			switch (result.EndCode)
			{
				// 直前のメニューに遷移
				case (int)HeaderMenu.CloseType.Back_e:
					changeMenu(MenuId.Home_e);
					break;

				// 中間地点に戻る
				case (int)HeaderMenu.CloseType.Return_e:
					// なし
					break;

				// モンスター売却
				case (int)FriendTop.Result.toSell_e:
					changeMenu( MenuId.Monster_e, new MonsterTop.SubParam(MonsterTop.EditMode.Sell_e) );
					break;

				// モンスター配合
				case (int)FriendTop.Result.toCombine_e:
					this.showCombineSelectDialog();
					break;

				// 増築
				case (int)FriendTop.Result.toSlotExtend_e:
					changeMenu( MenuId.Shop_e, new ShopTop.SubParam(ShopTop.Menu.ExtendStock_e) );
					break;

				// 前シーンに戻る場合
				case ModeQuest.ReturnParam.CHANGE_MENU_FROM_PARAM:
					ReturnParam retParam	= result as ReturnParam;
					if( retParam != null )
					{
						changeMenu( retParam.sceneArg.awakeMenu, retParam.sceneArg.menuParam );
					}
					else
					{
						changeMenu( MenuId.Home_e );
					}
					break;
			}
		}
		else if( endScene is Result )
		{
			// Matched with `is`, so any Result subclass takes this branch. restartPhase reruns the
			// whole start-up fetch before opening the chosen menu.
			Result.TransitionResult	trans	= result as Result.TransitionResult;
			if( trans != null )
			{
				switch( trans.EndCode )
				{
					// フレンドメニューへ
					case (int)Result.TransitionResult.TransitionID.TRANSITION_FRIEND:
						FriendTop.SubParam	fsp	= new FriendTop.SubParam(FriendTop.EditMode.Mail_e);
						restartPhase( MenuId.Friend_e, fsp );
						break;

					// クエスト選択へ
					case (int)Result.TransitionResult.TransitionID.TRANSITION_STORY_QUEST:
					case (int)Result.TransitionResult.TransitionID.TRANSITION_SPECIAL_QUEST:
						restartPhase( MenuId.Quest_e, trans.transParam );
						break;

					// ホーム、ボス戦チュートリアル結果
					default:
						// Home is chosen only when forceMission is not 5 and transParam is neither
						// a Raid nor a PvP transition param. Otherwise the quest menu opens with
						// transParam.
						SystemData.TutorialInfo info = SystemData.Tutorial;
						if (	info.forceMission != 5
							&&	!( trans.transParam is  ObneRix.Event.Raid.TransitionParam	)
							&&	!( trans.transParam is  ObneRix.Event.PvP.TransitionParam	)
						)
						{
							restartPhase(MenuId.Home_e);
						}
						else
						{
							restartPhase( MenuId.Quest_e, trans.transParam );
						}
						break;
				}
			}
			else
			{
				// 結果処理時エラー時に紛れるパス.
				restartPhase( MenuId.Quest_e );
			}
		}
		else if( type == typeof(GameFirst) )
		{
			// Resetting current to None_e lets forwardMenu treat the next switch as the first one.
			// Code 1 restarts the user data fetch, which leads back through EndServerConnect_e and
			// branchFirstMenu. Other codes change nothing here.
			menuInfo.current = MenuId.None_e;
			if( result.EndCode == 1 )
			{
				phase = ModePhase.GetUserData_e;
				titleBar.SetTitleVisible(true);
			}
		}
		// モンスターリスト
		else if (type == typeof(MonsterTop))
		{
			// Positive codes other than the return code start a login retry. Negative codes other
			// than CHANGE_MENU_FROM_PARAM cause no change.
			if (result.EndCode == ModeQuest.ReturnParam.CHANGE_MENU_FROM_PARAM)
			{
				ReturnParam retParam	= result as ReturnParam;
				if( retParam != null )
				{
					changeMenu( retParam.sceneArg.awakeMenu, retParam.sceneArg.menuParam );
				}
				else
				{
					changeMenu(MenuId.Home_e);
				}
			}
			else if (result.EndCode == 0)
			{
				changeMenu(MenuId.Home_e);
			}
			else if (result.EndCode > 0)
			{
				// 正常に終了できないエラー時のリトライ.
				this.retryScene				= type;
				this.retryEndResult			= result;
				this.menuInfo.current		= MenuId.Monster_e;
				this.phase					= ModePhase.RetryLogin_e;
			}
		}
		else if (type == typeof(Prologue))
		{
			VersionUtility.SetActive(ui, true);
			VersionUtility.SetActive(background, true);
			VersionUtility.SetActive(backgroundMino, true);

			changeMenu(MenuId.GameFirst_e);
		}
		// ログイン
		else if (type == typeof(Login))
		{
			if ( result.EndCode == 0 )
			{
				this.phase = ModePhase.RetryGetUser_e;
			}
			else
			{
				sceneSetFadeOut(1.0f);
				phase = ModePhase.FadeOut_e;
			}
		}
		// ショップ
		else if (type == typeof(ShopTop))
		{
			if (result.EndCode == ModeQuest.ReturnParam.CHANGE_MENU_FROM_PARAM)
			{
				ReturnParam retParam	= result as ReturnParam;
				if( retParam != null )
				{
					changeMenu( retParam.sceneArg.awakeMenu, retParam.sceneArg.menuParam );
				}
				else
				{
					changeMenu(MenuId.Home_e);
				}
			}
			else if (result.EndCode == 0)
			{
				changeMenu(MenuId.Home_e);
			}
			else if (result.EndCode > 0)
			{
				// 正常に終了できないエラー時のリトライ.
				this.retryScene				= type;
				this.retryEndResult			= result;
				this.menuInfo.current		= MenuId.Shop_e;
				this.phase					= ModePhase.RetryLogin_e;
			}
		}
		// システムメニュー
		else if (type == typeof(SystemMenu))
		{
			// Code 15 goes home, and codes 0 to 8 start a login retry. Any other code causes no
			// change.
			if (result.EndCode == ModeQuest.ReturnParam.CHANGE_MENU_FROM_PARAM)
			{
				ReturnParam retParam	= result as ReturnParam;
				if( retParam != null )
				{
					changeMenu( retParam.sceneArg.awakeMenu, retParam.sceneArg.menuParam );
				}
				else
				{
					changeMenu(MenuId.Home_e);
				}
			}
			else if (result.EndCode == 15)
			{
				this.changeMenu(MenuId.Home_e);
			}
			else if (0 <= result.EndCode && result.EndCode <= 8)
			{
				// 正常に終了できないエラー時のリトライ.
				this.retryScene				= type;
				this.retryEndResult			= result;
				this.menuInfo.current		= MenuId.System_e;
				this.phase					= ModePhase.RetryLogin_e;
			}
		}
		// システムのお知らせ
		else if (type == typeof(SystemMenuNewInfo))
		{
			ReturnParam retParam	= result as ReturnParam;
			if( retParam != null )
			{
				changeMenu( retParam.sceneArg.awakeMenu, retParam.sceneArg.menuParam );
			}
		}
		else if (type == typeof(MonsterDetailFromNews))
		{
			// Codes 1 to 9 select a destination, and anything else goes home. The quest cases wrap
			// a ForceSelectQuest in a SceneArgument, the same shape GetChangeMenuParamFromString
			// builds for "story" and "special".
			switch (result.EndCode)
			{
				// ログボ
				case 1:
					// Setting this makes the showLoginBonus call inside changeMenu start the
					// LoginBonus sub-scene.
					SceneBase._config.LoginBonusCheck = true;
					changeMenu(MenuId.Home_e);
					break;
				// 通常クエスト
				case 2:
				{
					// Only the special quest case below copies a quest id from the Output result.
					// This normal quest case opens with the category and forceOpenNews set.
					ModeQuest.SceneArgument	nextScene = new SceneArgument();
					var param = new QuestTop.ForceSelectQuest(QuestCategory.Normal_e, string.Empty, string.Empty, string.Empty);
					param.category	= QuestCategory.Normal_e;
					param.forceOpenNews	= true;
					nextScene.menuParam = param;

					changeMenu(MenuId.Quest_e, nextScene);
					break;
				}
				// 特殊クエスト
				case 3:
				{
					ModeQuest.SceneArgument	nextScene = new SceneArgument();
					var param = new QuestTop.ForceSelectQuest(QuestCategory.Normal_e, string.Empty, string.Empty, string.Empty);
					param.category	= QuestCategory.Special_e;
					param.forceOpenNews	= true;
					MonsterDetailFromNews.Output setParam	= result as MonsterDetailFromNews.Output;
					if( setParam != null )
					{
						param.questId	= setParam.stringParam1;
					}
					nextScene.menuParam = param;

					changeMenu(MenuId.Quest_e, nextScene);
					break;
				}
				// モンスター編集
				case 4:
					changeMenu(MenuId.Monster_e, new MonsterTop.SubParam(MonsterTop.EditMode.Announce_e));
					break;
				// 召喚
				case 5:
					changeMenu(MenuId.Summon_e, new SummonTop.SubParam(SummonTop.Menu.Announce_e));
					break;
				// ショップ
				case 6:
					changeMenu(MenuId.Shop_e, new ShopTop.SubParam(ShopTop.Menu.Announce_e));
					break;
				// フレンド
				case 7:
					changeMenu(MenuId.Friend_e, new FriendTop.SubParam(FriendTop.EditMode.Announce_e));
					break;
				// システムのお知らせ一覧
				case 8:
					changeMenu(MenuId.System_e, new SystemMenu.StatusParam(SystemMenu.ESystemMenuMode.NewInfo_e));
					break;
				// システム
				case 9:
					changeMenu(MenuId.System_e, new SystemMenu.StatusParam(SystemMenu.ESystemMenuMode.Announce_e));
					break;
				// Default TOPページ
				default:
					changeMenu(MenuId.Home_e);
					break;
			}
		}
		else if (type == typeof(NetworkErrorHandler))
		{
			// Clears the static battle flag once the error handler finishes.
			NetworkErrorHandler.isBattle = false;
		}
		else if (type == typeof (GetServerTime))
		{
			// Balances the scenePause made in PauseApplication when a clock mismatch started
			// GetServerTime.
			sceneResume();
		}
	}

	/// <summary>
	/// データ解放.
	/// </summary>
	protected override void DestroyScene()
	{
		// The static references on ModeQuestMenu are cleared before the objects are destroyed, and
		// the fields are nulled afterwards.
		AssetBundleManager.GetInstance().releaseAssetBundle(emptyIcon);
	
		// モンスターリスト項目prefabのアンロード
		MonsterListItem.ClearPrefab();

		ObneRix.Event.EventBase.CleanupBanner();

		ModeQuestMenu.ClearCommonView();
		ModeQuestMenu.ClearBackgroundMino();

		_guiMng.DestroyUI(this.ui);
		_guiMng.DestroyUI(backgroundMino);
		_guiMng.DestroyUI(background);

		ui								= null;
		backgroundMino					= null;
		background						= null;
	}

	/// <summary>
	/// スリープ及び復帰時に呼ばれます.
	/// </summary>
	/// <param name="isPause">スリープに入ったか.</param>
	protected override void PauseApplication(bool isPause)
	{
		// サブシーン等にフック
		if( null != menuInfo.menuScene && menuInfo.menuScene.OnPauseHandler(isPause) )
		{
			// フックした側で処理するため戻る
			return;
		}

		// スリープに入った場合
		if( isPause == true )
		{
			// 時間記録を開始.
			pauseTime = Time.realtimeSinceStartup;
			// The pause is stamped with the realtime clock and System.DateTime.UtcNow, while the
			// resume reads ObneRix.DateTime.UtcNow.
			pauseDate = System.DateTime.UtcNow;

			ObneRix.DateTime.SaveLastDateTime();
			return;
		}

		// 復帰した場合はゲーム経過時間と比較して時間チェック
		else
		{
			//  現在時間.
			float	nowTime	= Time.realtimeSinceStartup;
			// Example: 60 s of realtime passed but the UTC clock moved 120 s. The 60 s gap is at
			// least 1 s, so GetServerTime is entered and the scene paused, unless a GetServerTime
			// sub-scene is already running.
			System.DateTime	nowDate	= ObneRix.DateTime.UtcNow;

			// ゲーム内で進んだ時間
			TimeSpan realPassed = TimeSpan.FromSeconds( nowTime - pauseTime );
			// 現在時間で進んだ時間
			TimeSpan appPassed	= nowDate - pauseDate;

			// 時間がずれてるか.
			if( Math.Abs( ( appPassed - realPassed ).TotalSeconds ) >= 1.0d )
			{
				// 既に時間チェック中シーンがあったら裏ではぞく
				if ( this.getSubScene<GetServerTime>(false) != null )
				{
					return;
				}
				SceneBase	tempScene	= this.getSubScene<GetServerTime>(false);
				if( tempScene != null )
				{
					removeSubScene( tempScene );
				}

				// 時間補正取得.
				this.entrySubScene<GetServerTime>();
				scenePause();
			}
		}
	}

	/// <summary>
	/// マルチアスペクト対応.
	/// </summary>
	protected override void setMultiAspect()
	{
		// Both side background pieces get offsetY added to their y position and their y scale. For
		// offsetY 40, a piece at y 0 with scale y 1 ends at y 40 with scale y 41.
		float	offset_y	= _screen.offsetY;

		if( null != this.commonView )
		{
			this.commonView.SetOffsetY( offset_y );
		}

		Transform back_left	= background.transform.Find( "background_left" );
		Transform back_right = background.transform.Find( "background_right" );
		if ( null != back_left && null != back_right )
		{
			back_left.localPosition	= new Vector3( back_left.localPosition.x, back_left.localPosition.y + offset_y, back_left.localPosition.z );
			back_left.localScale	= new Vector3( back_left.localScale.x, back_left.localScale.y + offset_y, back_left.localScale.z );
			back_right.localPosition= new Vector3( back_right.localPosition.x, back_right.localPosition.y + offset_y, back_right.localPosition.z );
			back_right.localScale	= new Vector3( back_right.localScale.x, back_right.localScale.y + offset_y, back_right.localScale.z );
		}
	}

	/// <summary>
	/// メニュー変更時.
	/// </summary>
	/// <returns>The click.</returns>
	/// <param name="kind">Kind.</param>
	/// <param name="item">Item.</param>
	private bool onMenuClick( MainMenu.Button kind, GameObject item  )
	{
		// 同じメニュー、リザルトではない
		if( menuInfo.current == getMenuIdFromButton(kind) &&
            null != menuInfo.menuScene && !menuInfo.menuScene.isRecallSameMenu() )
		{
			// 反応しない.
			return false;
		}

		// Clicks are ignored while the tutorial is current and in any phase other than Execute_e,
		// so a switch cannot start mid-transition. The method returns true only when a menu change
		// began.
		bool	change_menu	= false;

		// 読み込み完了していないときは何もしない.
		if( menuInfo.current != MenuId.GameFirst_e	)
		{
			if( phase == ModePhase.Execute_e )
			{
				SoundManager.PlaySE(SoundManager.SEID.ok_e);

				// モンスター編集画面の残留ダイアログがあるときは調整.
				if( null != monsterEditScene )
				{
					// The click is remembered and deferred: the monster edit dialog is closed
					// first, and ModeBranchFromDialog later replays selectButton.
					selectButton = kind;

					// 残留ダイアログを削除.
					monsterEditScene.DestroyEditFormationDialog( 1 );

					return	false;
				}

				// メニュー遷移が決まった
				ModeBranch(kind);
				change_menu	= true;
			}
		}
		return	change_menu;
	}

	/// <summary>
	/// Buttonからメニューを取得
	/// </summary>
	/// <returns>The click.</returns>
	/// <param name="kind">Kind.</param>
	private MenuId getMenuIdFromButton( MainMenu.Button kind )
	{
		// Buttons without a mapping give None_e, which ModeBranch ignores.
		MenuId	change_menu	= MenuId.None_e;

		switch( kind )
		{
		case MainMenu.Button.button_home:
			change_menu	= MenuId.Home_e;
			break;
		case MainMenu.Button.button_quest:
			change_menu	= MenuId.Quest_e;
			break;
		case MainMenu.Button.button_monster:
			change_menu	= MenuId.Monster_e;
			break;
		case MainMenu.Button.button_gacha:
			change_menu	= MenuId.Summon_e;
			break;
		case MainMenu.Button.button_shop:
			change_menu	= MenuId.Shop_e;
			break;
		case MainMenu.Button.button_friend:
			change_menu	= MenuId.Friend_e;
			break;
		case MainMenu.Button.button_system:
			change_menu	= MenuId.System_e;
			break;
		}

		return change_menu ;
	}

	/// <summary>
	/// ボタンによって選択されたメニューに遷移する
	/// </summary>
	/// <param name="kind">Kind.</param>
	private void ModeBranch( MainMenu.Button kind )
	{
		// ModeBranch funnels every button press into changeMenu. It is also the path
		// ModeBranchFromDialog replays a deferred click through.
		MenuId	change_menu	= getMenuIdFromButton( kind );

		// 開始イニシャライズ時、タイトル.
		if( change_menu != MenuId.None_e )
		{
			// メニュー変更.
			changeMenu( change_menu );
		}
	}

	/// <summary>
	/// メニュー変更.
	/// </summary>
	/// <param name="next">次メニュー.</param>
	private void changeMenu( MenuId next, System.Object option = null, bool changeMenuOnly = false )
	{
		// 次の処理に行く前に終了処理を挟む.
		if( null != menuInfo.menuScene && menuInfo.menuScene.Exit() )
		{
			// 戻るボタン拒否
			titleBar.OnClickHandler = null;
		}

		// ティッカーメッセージをおさめる.
		ticker.setMessage(string.Empty);

		// 変更予約
		menuInfo.next	= next;
		// Only the target and option are recorded here. The old menu is removed and the new one
		// created over later frames by changeMenuProc and forwardMenu.
		menuOption		= option;

		// 変更へ
		phase			= ModePhase.MenuChange_e;

		// 戻るを無効にして、ボタンが押されないようにする
		titleBar.SetButtonVisible(false, false);

		// メニューのみ遷移でない場合は通知系も行う
		if(!changeMenuOnly)
		{
			// ログインボーナスチェック
			this.showLoginBonus();

			// News情報チェック
			this.getMenuNews();
		}
	}

	/// <summary>
	/// メニュー変更用プロセス.
	/// </summary>
	private void changeMenuProc( )
	{
		//  メニュー解放
		if( null != menuInfo.menuScene )
		{
            // This runs on every frame until Bye returns true. The method returns right after
            // removing the menu, so the flag checks below start on a later frame.
            if (menuInfo.menuScene.Bye())
            {
                removeSubScene( menuInfo.menuScene );
                menuInfo.menuScene = null;
            }
            return;
		}

		// ログインボーナスがあるなら行う
		if( this.isNowLoginBonus )
		{
			// The switch waits here until EndSubSceneNotify clears the flag when LoginBonus ends.
			return	;
		}

		// News情報取得
		if( this.isGetMenuNews )
		{
			return;
		}

		// 各種通知(インタビュー
		this.setNewArrival();

		// Badges are refreshed just before the unload wait, after the old menu is gone and any
		// login bonus or news has finished.
		callUnloadUnusedAssets();
	}

	/// <summary>
	/// ユーティリティのメモリ解放を呼び出す
	/// </summary>
	void callUnloadUnusedAssets()
	{
		/// 次のメニュー遷移がクエストの場合はでかいメモリを消しておく
		if( menuInfo.next == ModeQuest.MenuId.Quest_e )
		{
			// Only a switch to the quest menu starts an asset unload; every target still passes
			// through WaitUnloadAssets_e.
			SceneBase._resMng.UnloadAssets();
		}

		// 待ちに行く
		phase	= ModePhase.WaitUnloadAssets_e;
	}

	/// <summary>
	/// メニュー遷移
	/// </summary>
	void forwardMenu()
	{
		// Stays null when next has no case, such as None_e, and the null is then stored as
		// menuScene.
		ModeQuestMenu	next	= null;

		ModeQuestMenu.Param		param	= new ModeQuestMenu.Param();
		param.status	= this.status;
		param.mainMenu	= this.mainMenu;
		param.titleBar	= this.titleBar;
		param.ticker	= this.ticker;
		param.option	= this.menuOption;

		// 引き継ぎのreturn;複数行ある場合は{}記載.
		switch ( menuInfo.next )
		{
		case MenuId.Home_e:
			next	= this.entrySubScene<HomeTop>(param);
			break;
		case MenuId.Quest_e:
			next	= this.entrySubScene<QuestTop>(param);
			break;
		case MenuId.Monster_e:
			next	= this.entrySubScene<MonsterTop>(param);
			break;
		case MenuId.Summon_e:
			next	= this.entrySubScene<SummonTop>(param);
			break;
		case MenuId.Friend_e:
			next	= this.entrySubScene<FriendTop>(param);
			break;
		case MenuId.Shop_e:
			next	= this.entrySubScene<ShopTop>(param);
			break;
		case MenuId.System_e:
			next	= this.entrySubScene<SystemMenu>(param);
			break;

		case MenuId.Result_e:
			next	= this.entrySubScene<Result>(param);
			break;
		case MenuId.RaidResult_e:
			next	= this.entrySubScene<ResultRaid>(param);
			break;
		case MenuId.PvPResult_e:
			next	= this.entrySubScene<ResultPvP>(param);
			break;
		case MenuId.CoopResult_e:
			next	= this.entrySubScene<ResultCoop>(param);
			break;

		case MenuId.GameFirst_e:
			next	= this.entrySubScene<GameFirst>(param);
			break;
		// Returns before menuInfo is updated, so current keeps the previous id while the fade to
		// Boot runs.
		case MenuId.Title_e:
			// sceneChangeはここまで来ないと発生しないので下記フェードまでSkipしないように
			// 以外は条件を増す度に増していくか、改善が必要
			phase			= ModePhase.TitleBack_e;
			sceneSetFadeOut(0.5f);
			return;
		case MenuId.MonsterDetail_e:
			next	= this.entrySubScene<MonsterDetailFromNews>(param);
			break;
		}

		// Every branch of this check sets Execute_e.
		if (this.menuInfo.current != MenuId.None_e)
		{
			this.phase	= ModePhase.Execute_e;
		}
		else
		{
			if (menuInfo.next != MenuId.GameFirst_e)
			{
				this.phase	= ModePhase.Execute_e;
			}
			else
			{
				this.phase	= ModePhase.Execute_e;
			}
		}
		// next is reset to None_e. getNextMenuNews and the special quest toggle only see a real
		// target between changeMenu and this point.
		menuInfo.menuScene	= next;
		menuInfo.current	= menuInfo.next;
		menuInfo.next		= MenuId.None_e;
		param				= null;
	}

	/// <summary>
	/// 展開メニューの選択
	/// </summary>
	void branchFirstMenu()
	{
		// Reads the original scene argument, not the param stored by restartPhase.
		ModeQuest.SceneArgument	args	= getIO<ModeQuest.SceneArgument>();

		SystemData.StateInfo	state	= SystemData.State;
		// A user without a nickname always goes to GameFirst. On the first tutorial with no menu
		// parameter, the main UI is hidden; the Prologue end handler shows it again.
		if( UserData.info.nickname == null )
		{
			// チュートリアル初回チェック
			if (args.menuParam == null && GameFirst.isTutorialFirst(true))
			{
				VersionUtility.SetActive(background, false);
				VersionUtility.SetActive(backgroundMino, false);
				VersionUtility.SetActive(ui, false);
			}
			// 初回プロローグシーンへ
			changeMenu( MenuId.GameFirst_e, args );
		}
		else
		{
			// The state is copied out, changed and assigned back. The same pattern is used in
			// resetStartBattleData.
			state._modelChangeDone	= true;
			SystemData.State		= state;

			mainMenu.ButtonEnabled	= true;
			status.AvatarEnabled	= true;

			// A pending battle forces the quest menu with changeMenuOnly, so no login bonus or
			// news check runs and the battle flags are left untouched.
			if (state._noStartBattleResponse && UserData.BattleId != 0)
			{
				awakeMenuId = MenuId.Quest_e;
				changeAwakeMenu(true);
			}
			else if (IsAwakeResult() || (!string.IsNullOrEmpty(state._pvpRequestId) && !string.IsNullOrEmpty(state._pvpRequestArenaId) && !string.IsNullOrEmpty(state._pvpRequestOpponentId)))
			{
				// A result wake, or a PvP request with all three ids set, clears the battle flags
				// and opens the awake menu without the notification checks.
				resetStartBattleData();

				// リザルトから戻る場合
				this.changeAwakeMenu(true);
			}
			else
			{
				// Otherwise the start-up news is fetched, and its end handler opens the awake menu
				// with the login bonus and news checks enabled.
				resetStartBattleData();

				// 起動時のNEWS取得へ
				this.phase	= ModePhase.GetNewsData_e;
			}
		}
	}

	/// <summary>
	/// 通知を行うべき要素の変更に呼び出します
	/// </summary>
	void setNewArrival()
	{
		this.mainMenu.updateBadgeNumber();
	}

	void resetStartBattleData()
	{
		// Clears both battle flags so a later branchFirstMenu does not treat the battle as still
		// pending.
		SystemData.StateInfo state = SystemData.State;
		state._noStartBattleResponse = false;
		state._isCoopQuest = false;
		SystemData.State = state;
	}

	////////////////////////////////////////////////////////////////
	// インターフェイス.
	////////////////////////////////////////////////////////////////
	/// <summary>
	/// ボタンからのダイアログで選択してメニューに遷移する
	/// </summary>
	public void ModeBranchFromDialog()
	{
		// Replays the button stored by onMenuClick when the monster edit dialog deferred it.
		ModeBranch(selectButton);
	}

	/// <summary>
	/// リンク文字列からメニュー遷移パラメータへ転換
	/// </summary>
	static public SceneArgument GetChangeMenuParamFromString(string linkParam, System.Type parentMenuType = null)
	{
		// 与えられた文字列からの汎用リンク文字列情報を作る
		ModeQuest.LinkArgument arg = new ModeQuest.LinkArgument(linkParam);

		// Each link key sets awakeMenu and, where needed, a menuParam shaped the way
		// EndSubSceneNotify and the menus expect.
		ModeQuest.SceneArgument	awakeParam	= new ModeQuest.SceneArgument();
		switch (arg.LinkMenu)
		{
		// ホーム
		case "home":
			awakeParam.awakeMenu = ModeQuest.MenuId.Home_e;
			break;
		// ストーリークエスト
		case "story":
			// The ForceSelectQuest is wrapped in an inner SceneArgument. quest_id and mission_id
			// are copied only when present and non-empty.
			awakeParam.awakeMenu = ModeQuest.MenuId.Quest_e;

			ModeQuest.SceneArgument	nextScene = new SceneArgument();
			var param = new QuestTop.ForceSelectQuest(QuestCategory.Normal_e, string.Empty, string.Empty, string.Empty);
			param.category	= QuestCategory.Normal_e;
			if (arg.MenuParam.ContainsKey("quest_id") && !string.IsNullOrEmpty(arg.MenuParam["quest_id"]))
			{
				param.questId	= arg.MenuParam["quest_id"];
			}
			if (arg.MenuParam.ContainsKey("mission_id") && !string.IsNullOrEmpty(arg.MenuParam["mission_id"]))
			{
				param.missionId	= arg.MenuParam["mission_id"];
			}
			nextScene.menuParam = param;
			awakeParam.menuParam	= nextScene;

			break;
		// 特殊クエスト
		case "special":
			awakeParam.awakeMenu = ModeQuest.MenuId.Quest_e;

			ModeQuest.SceneArgument	nextScene_2 = new SceneArgument();
			var param_2 = new QuestTop.ForceSelectQuest(QuestCategory.Normal_e, string.Empty, string.Empty, string.Empty);
			param_2.category	= QuestCategory.Special_e;
			if (arg.MenuParam.ContainsKey("quest_id") && !string.IsNullOrEmpty(arg.MenuParam["quest_id"]))
			{
				param_2.questId	= arg.MenuParam["quest_id"];
			}
			if (arg.MenuParam.ContainsKey("mission_id") && !string.IsNullOrEmpty(arg.MenuParam["mission_id"]))
			{
				param_2.missionId	= arg.MenuParam["mission_id"];
			}

			nextScene_2.menuParam = param_2;
			awakeParam.menuParam	= nextScene_2;
			break;
		// イベント
		case "event":
			// Event links go to the quest menu with a transition param asking to return to the
			// event top.
			awakeParam.awakeMenu = ModeQuest.MenuId.Quest_e;
			var event_param = new ObneRix.Event.EventTransitionParam();
			event_param.menuId = ObneRix.Event.EventTransitionParam.MenuId.BackToEventTop_e;
			awakeParam.menuParam = event_param;
			break;
		// モンスター
		case "monster":
			// An "id" key opens the detail screen with the calling menu type; without it the
			// monster menu opens, with an edit mode only when "menu" is given.
			if( arg.MenuParam.ContainsKey("id") )
			{
				awakeParam.awakeMenu	= ModeQuest.MenuId.MonsterDetail_e;
				awakeParam.menuParam	= new MonsterDetailFromNews.SubParam(arg.MenuParam["id"], parentMenuType);
			}
			else
			{
				awakeParam.awakeMenu = ModeQuest.MenuId.Monster_e;
				if( arg.MenuParam.ContainsKey("menu") )
				{
					awakeParam.menuParam = new MonsterTop.SubParam(MonsterTop.GetEditModeFromString(arg.MenuParam["menu"]));
				}
			}
			break;
		// 召喚
		case "gacha":
			awakeParam.awakeMenu = ModeQuest.MenuId.Summon_e;
			break;
		// フレンド
		case "friend":
			awakeParam.awakeMenu = ModeQuest.MenuId.Friend_e;
			if( arg.MenuParam.ContainsKey("menu") )
			{
				awakeParam.menuParam	= new FriendTop.SubParam(FriendTop.GetEditModeFromString(arg.MenuParam["menu"]));
			}
			break;
		// ショップ
		case "shop":
			awakeParam.awakeMenu = ModeQuest.MenuId.Shop_e;
			if( arg.MenuParam.ContainsKey("menu") )
			{
				awakeParam.menuParam	= new ShopTop.SubParam(ShopTop.GetMenuFromString(arg.MenuParam["menu"]));
			}
			break;
		// システム
		case "system":
			awakeParam.awakeMenu = ModeQuest.MenuId.System_e;
			if( arg.MenuParam.ContainsKey("menu") )
			{
				var	menu	= ( SystemMenu.GetMenuFromString(arg.MenuParam["menu"]) );
				awakeParam.menuParam=  new SystemMenu.StatusParam( menu );
			}
			break;
		// 外部URL遷移
		case "url":
			// The browser is opened here and null is returned, so callers get no menu to switch to
			// for url links.
			if( arg.MenuParam.ContainsKey("url") )
			{
				UnityEngine.Application.OpenURL( "http://"+arg.MenuParam["url"] );
			}
			awakeParam	= null;
			break;
		// タイトルへ
		case "title":
			awakeParam.awakeMenu = ModeQuest.MenuId.Title_e;
			break;

		// 定義されていない場合はホームへ遷移.
		default:
			// Also reached for an empty or unparsed link, because LinkMenu is then empty.
			Debug.LogWarning("登録されていないメニューへの遷移です。:"+arg.LinkMenu);
			awakeParam.awakeMenu = ModeQuest.MenuId.Home_e;
			break;
		}

		return awakeParam;
	}

	/// <summary>
	/// プレイヤー情報を更新する
	/// </summary>
	public void updateUserData()
	{
		// Copies the current user info into the status bar. EndSubSceneNotify calls this after
		// every GetUserData.
		this.status.Status = UserData.info;
	}

	/// <summary>
	/// メイン画面の表示非表示切り替え
	/// </summary>
	public void setMainUiVisible(bool visible)
	{
		// Shows or hides the common UI, background and backgroundMino together, the same three
		// objects branchFirstMenu hides and the Prologue handler restores.
		VersionUtility.SetActive(ui, visible);
		VersionUtility.SetActive(background, visible);
		VersionUtility.SetActive(backgroundMino, visible);
	}

	/// <summary>
	/// メニュー遷移する
	/// </summary>
	/// <param name="changeMenuOnly">メニューのみ遷移するか.</param>
	private void changeAwakeMenu(bool changeMenuOnly)
	{
		// シーン再スタート時に現在の動作モードにより自動遷移を行う
		this.changeMenu(awakeMenuId, awakeMenuParam, changeMenuOnly);
	}

	/// <summary>
	/// シーンリザルトなどでメニューを再構築する
	/// </summary>
	/// <param name="menuId">MenuId.</param>
	private void restartPhase(ModeQuest.MenuId menuId, System.Object param = null)
	{
		// シーン再スタート時に現在の動作モードにより自動遷移を行う
		this.awakeMenuId	= menuId;
		// Going back to First_e reruns the user data fetch and branchFirstMenu, which then opens
		// this menu through changeAwakeMenu. changeAwakeMenu reuses awakeMenuId and
		// awakeMenuParam, with changeMenuOnly deciding whether the login bonus and news checks
		// run.
		this.awakeMenuParam = param;
		this.phase			= ModePhase.First_e;
	}

	/// <summary>
	/// Newsデータ取得
	/// </summary>
	private bool getNextMenuNews()
	{
		// Home, results, tutorial and detail targets have no news type and return false, so no
		// news wait is set for them.
		bool ret = false;

		if(this.menuInfo != null)
		{
			// Each tab maps to its own news type. A quest switch also chains the special quest
			// type from EndSubSceneNotify.
			switch(this.menuInfo.next)
			{
			case ModeQuest.MenuId.Quest_e:
				ret = this.getNewsType(SystemMenuNewInfoDataCache.NewsMenuId.StoryQuest_e);	// クエスト.
				break;
			case ModeQuest.MenuId.Monster_e:
				ret = this.getNewsType(SystemMenuNewInfoDataCache.NewsMenuId.Monster_e);	// モンスター.
				break;
			case ModeQuest.MenuId.Summon_e:
				ret = this.getNewsType(SystemMenuNewInfoDataCache.NewsMenuId.Gacha_e);		// ガチャ.
				break;
			case ModeQuest.MenuId.Friend_e:
				ret = this.getNewsType(SystemMenuNewInfoDataCache.NewsMenuId.Friend_e);		// フレンド.
				break;
			case ModeQuest.MenuId.Shop_e:
				ret = this.getNewsType(SystemMenuNewInfoDataCache.NewsMenuId.Shop_e);		// ショップ.
				break;
			case ModeQuest.MenuId.System_e:
				ret = this.getNewsType(SystemMenuNewInfoDataCache.NewsMenuId.System_e);	// システム.
				break;
			default:
				break;
			}
		}
		return	ret;
	}

	/// <summary>
	/// Newsデータ取得
	/// </summary>
	private bool getNewsType(SystemMenuNewInfoDataCache.NewsMenuId type)
	{
		// 1時間経過、又は時間帯が変わった
		if ( (ObneRix.DateTime.AdjustUtcNow - this.preCheckTimeNews[(int)type] - this.timerInterval).TotalHours > 1.0d ||
			 this.preCheckTimeNews[(int)type].Hour != ObneRix.DateTime.AdjustUtcNow.Hour )
		{
			// The fetch runs when the time since the last check, minus timerInterval, exceeds one
			// hour, or when the hour has changed. Example: last 10:50, now 11:05 → the hour
			// differs and it fetches; now 10:58 → no. A MinValue slot always fetches. The time is
			// recorded when the fetch starts.
			this.entrySubScene<GetNewsType>(new GetNews.SceneParam(type));
			this.preCheckTimeNews[(int)type] = ObneRix.DateTime.AdjustUtcNow;
			return true;
		}
		return false;
	}

	/// <summary>
	/// ログインボーナスチェック.
	/// </summary>
	private void showLoginBonus()
	{
		// Result screens and GameFirst never show the login bonus.
		bool isNotCheck = false;
		if(this.IsResultMenuId(this.menuInfo.next))
		{
			isNotCheck	= true;
		}
		else if(this.menuInfo.next == MenuId.GameFirst_e)
		{
			isNotCheck	= true;
		}

		// Whether LoginBonusCheck is cleared is left to LoginBonus. This method only starts it and
		// marks it for DefaultCancel and changeMenuProc.
		if( SceneBase._config.LoginBonusCheck && !isNotCheck )
		{
			Debug.Log( "+++ ログインボーナスチェック +++" );

			this.cancelableSubScene = this.entrySubScene<LoginBonus>(this.mainMenu);
			this.isNowLoginBonus = true;
		}
	}

	/// <summary>
	/// NEWS情報チェック.
	/// </summary>
	private void getMenuNews()
	{
		// Only sets the flag. EndSubSceneNotify clears it when the GetNewsType chain finishes.
		if( this.getNextMenuNews() )
		{
			this.isGetMenuNews = true;
		}
	}

	/// <summary>
	/// Handles the platform back action and returns true when it was consumed.
	/// </summary>
	public override bool DefaultCancel()
	{
		// メニュー選択中かつ、シーン終了中以外.
		if (this.phase == ModePhase.MenuChange_e)
		{
			// During a menu switch, only a LoginBonus sub-scene can consume the back press.
			if (null != this.cancelableSubScene && this.cancelableSubScene.DefaultCancel())
			{
				return true;
			}
			return	false;
		}
		// Start-up, fetch, unload and fade phases swallow nothing, so the caller's default
		// handling applies.
		if ( this.phase != ModePhase.Execute_e )
		{
			return false;
		}

		// The current menu's sub-scene gets the first chance to handle back. Home has no case
		// here.
		SceneBase nextScene	= null;
		switch(this.menuInfo.current)
		{
		case MenuId.Result_e:
			nextScene = this.getSubScene<Result>(false);
			break;
		case MenuId.RaidResult_e:
			nextScene = this.getSubScene<ResultRaid>(false);
			break;
		case MenuId.PvPResult_e:
			nextScene = this.getSubScene<ResultPvP>(false);
			break;
		case MenuId.CoopResult_e:
			nextScene = this.getSubScene<ResultCoop>(false);
			break;
		case MenuId.GameFirst_e:
			nextScene = this.getSubScene<GameFirst>(false);
			break;
		case MenuId.System_e:
			nextScene = this.getSubScene<SystemMenu>(false);
			break;
		case MenuId.Quest_e:
			nextScene = this.getSubScene<QuestTop>(false);
			break;
		case MenuId.Monster_e:
			nextScene = this.getSubScene<MonsterTop>(false);
			break;
		case MenuId.Summon_e:
			nextScene = this.getSubScene<SummonTop>(false);
			break;
		case MenuId.Friend_e:
			nextScene = this.getSubScene<FriendTop>(false);
			break;
		case MenuId.Shop_e:
			nextScene = this.getSubScene<ShopTop>(false);
			break;
		case MenuId.MonsterDetail_e:
			nextScene = this.getSubScene<MonsterDetailFromNews>(false);
			break;
		}

		// A menu that handles back itself stops the fallback below.
		if(!(null == nextScene) && nextScene.DefaultCancel())
		{
			return true;
		}

		// キャンセル動作も無効
		if(null != this.mainMenu && !this.mainMenu.ButtonEnabled)
		{
			// While the menu buttons are disabled, as before branchFirstMenu enables them, back is
			// not consumed.
			return false;
		}

		// 領域動作不要.
		if(menuInfo.current != MenuId.Home_e)
		{
			// Away from home, back acts like pressing the home button. That press can still be
			// deferred by the monster edit dialog.
			this.onMenuClick(MainMenu.Button.button_home, null);
		}
		else
		{
			// ホームに戻ってキャンセル
			PluginInterface.GotoHome();
		}
		// True is returned even when onMenuClick declined the switch.
		return true;
	}
}
