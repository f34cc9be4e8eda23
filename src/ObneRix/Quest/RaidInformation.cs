/*
 * Shows an event's information screen: a draggable event image, an optional banner, a top tab row
 * that switches to friend or overall rankings, and a bottom row of up to three news buttons.
 * StartScene registers a RaidRanking child scene, then loads the banner (unless one is already
 * available) and the event image through GetBanner child scenes. EndSubSceneNotify uses the phase
 * field to tell the banner result from the image result, and after the image it either opens the
 * ranking tab requested by TransitionParam or eases the view in. UpdateScene advances the phase,
 * and the title bar's back button eases the view out and exits or steps back out of a ranking.
 */
using UnityEngine;

namespace ObneRix.Quest
{
	/// <summary>	イベント情報のScene	</summary>
	public class RaidInformation : RaidBase
	{
		/// <summary>	動的な遷移に使うパラメータ	</summary>
		public class TransitionParam
		{
			/// <summary>
			/// Read through getIO once the event image has loaded; rankingAll_e or rankingFriend_e
			/// opens that ranking tab, while information_e or no parameter keeps the event view.
			/// </summary>
			public MenuId menuId;
		}

		/// <summary>	自身で表示しているメニュー	</summary>
		public enum MenuId
		{
			information_e,			//!< 受け取ったイベント情報を表示
			rankingAll_e,			//!< 総合ランキングを表示	
			rankingFriend_e,		//!< 友人ランキングを表示
		}

		/// <summary>	シーン内の大別したフェーズ	</summary>
		private enum Phase
		{
			/// <summary>
			/// As the first member this is the value phase holds before any assignment, and
			/// StartScene relies on that when it starts a banner download without setting phase.
			/// </summary>
			wait_BannerLoad_e,		//!< バナー読込み待ち
			wait_ImageLoad_e,		//!< 本体の画像読込み待ち
			wait_EasingIn_e,		//!< 画面入るアニメ待ち
			wait_Input_e,			//!< 入力待ち
			disp_Ranking_e,			//!< ランキング表示中
			disp_Dialog_e,			//!< 下タブから開いたダイアログ表示中
			exit_e,					//!< 終了処理中
		}

		/// <summary>	メインメニューの画面	</summary>
		private enum TabMenu
		{
			/// <summary>
			/// titleButtonDelegate maps these back to the tab names "event", "friend" and "total"
			/// when it reselects a tab.
			/// </summary>
			menu_Event_e,			//!< イベント本体
			menu_FriendRank_e,		//!< 友人ランキング
			menu_AllRank_e,			//!< 総合ランキング
		}

		/// <summary>	Prefabのルートに付けたタイトル名	</summary>
		private const string TITLE_NAME = "title_event";

		/// <summary>
		/// Passed to the ranking child scene as its offset in StartScene.
		/// </summary>
		private const float TAB_BUTTON_HEIGHT = 72f;
		/// <summary>
		/// Area given to MenuInput in createHomeUI; drags inside it reach infoView through
		/// onDragInput.
		/// </summary>
		private readonly Rect INPUT_RECT = new Rect(0, -30, 640f, 612f);



		private GameObject prefabGo;			//!< Prefab
		private GameObject tabBtnGo;			//!< 上のタブUIGo
		private GameObject underTabGo;			//!< 下のタブUIGo
		private RaidInfomationView infoView;	//!< 画像の表示、ドラッグ等
		private MenuInput input;				//!< infoView用
		private ToggleButtonGroup tabButtons;	//!< 上のタブUI
		private RaidRanking rankingScene;		//!< 子Sceneの場合のインスタンス
		private Phase phase;					//!< フェーズ状態
		private ObneRix.Event.Raid.RaidEventList raidEventList;	//!< サーバーから受け取ったイベント情報
		/// <summary>
		/// updateUIPosition subtracts the banner height from this base position, so it is captured
		/// again after setMultiAspect moves the tabs.
		/// </summary>
		private Vector3 tabBtnDefPos;			//!< 上のタブGoの初期座標保持
		private TabMenu currentMenu;			//!< 現在選択中のタブ
		private ObneRix.Event.EventInfo eventInfo;	//!< 開催中のイベント情報
		/// <summary>
		/// Dialog key used by clickUnderTabButtonHandler to open a news dialog.
		/// </summary>
		private const string RAID_NEWS_DIALOG_KEY = "RaidNewsDialog";

		/// <summary>	Initialize	</summary>
		protected override void AwakeScene()
		{
			// The left title button shows as a back button, and titleButtonDelegate handles its
			// presses.
			initTitleBar( TITLE_NAME, titleButtonDelegate, true, false );
			ModeQuestMenu.titleBar.SetButtonString( MenuTitleBar.Button.left_e, MenuTitleBar.Kind.back_e );
			ModeQuestMenu.mainMenu.ButtonEnabled = true;

			// Fetched here, before StartScene reads bannerEventPage and pictureInfo and before the
			// bottom buttons read their button info.
			raidEventList = ObneRix.Event.Raid.GetRaidEventList();
		}

		/// <summary>	OpenScene	</summary>
		protected override void EntryScene()
		{
			// Must be set before both UI builders run, because each one hides ranking controls
			// when eventInfo is null or not a ranking event.
			eventInfo = ObneRix.Event.Raid.GetEventInfo();
			createHomeUI();
			createUnderTabUI();
			// Runs after both tab objects exist, so both can be moved for the screen aspect.
			setMultiAspect();
		}

		/// <summary>	上部に表示するTabUIとイベント情報を生成する	</summary>
		private void createHomeUI()
		{
			// EventInfo
			prefabGo = (GameObject)loadRaidUI( "RaidEvent_Infomation" );
			tabBtnGo = (GameObject)loadRaidUI( "Raidtabbutton" );
			sceneAddObject( prefabGo, tabBtnGo );

			// to be in UI_3D layer in main menu
			tabBtnGo.layer = 8;

			tabButtons = tabBtnGo.GetComponent<ToggleButtonGroup>();
			tabButtons.BindMessage( tabBtnGo );
			tabButtons.ClickHandler = clickTabButtonHandler;
			// Selects the event tab so the highlighted tab matches currentMenu.
			tabButtons.ChangeCurrent( "event" );
			tabBtnDefPos = tabBtnGo.transform.localPosition;

			currentMenu = TabMenu.menu_Event_e;

			// イベント体験中はランキングボタンを表示しない
			if( eventInfo == null || !eventInfo.isEventType_Ranking() )
			{
				// Hides the whole top tab row when there is no ranking event.
				VersionUtility.SetActive( tabBtnGo, false );
			}

			// create event information view
			Transform child = prefabGo.transform.Find( "EventInfo" );
			infoView = child.gameObject.AddComponent<RaidInfomationView>();
			infoView.CallInitialize();
			// The view takes its frame rate from the shared scene config.
			infoView.FPS = SceneBase._config.FPS;

			// create input view
			input = prefabGo.AddComponent<MenuInput>();
			input.InputRect = INPUT_RECT;
			// Drag deltas are handed to infoView.
			input.OnDraged = onDragInput;
		}

		/// <summary>	入場 </summary>
		protected override void StartScene()
		{
			// 表示順の為にここで初期化
			tabButtons.isButtonEnabled = false;
			// The UI and tabs stay disabled until easing in finishes in UpdateScene or the image
			// load fails in EndSubSceneNotify.
			allUIEnabled( false );
			ModeQuestMenu.ticker.setMessage( string.Empty );

			// subSceneEntry
			rankingScene = this.entrySubScene<RaidRanking>();
			rankingScene.SetRaidEventList( raidEventList );
			rankingScene.SetOffset( TAB_BUTTON_HEIGHT );
			rankingScene.OnTransitionMonster = viewMonsterDisplayDeleate;

			// バナーと本体画像のロード
			if( !string.IsNullOrEmpty( raidEventList.bannerEventPage ) )
			{
				RaidBase.Banner banner = getBanner( raidEventList.bannerEventPage );

				// When getBanner already returns a banner, the image load starts at once and the
				// phase moves straight to wait_ImageLoad_e.
				if( banner != null )
				{
					setBanner( banner );
					showBanner( true );
					updateUIPosition();
					loadEventImage( raidEventList.pictureInfo );
					phase = Phase.wait_ImageLoad_e;
				}
				else
				{
					// Otherwise the banner is downloaded first; phase keeps its default
					// wait_BannerLoad_e, so EndSubSceneNotify treats the first GetBanner result as
					// the banner.
					GetBanner.Param param = new GetBanner.Param();
					param.filename = raidEventList.bannerEventPage;
					param.path = "/banner_raid";
					this.entrySubScene<GetBanner>( param );
				}
			}
			else
			{
				// With no banner page, updateUIPosition uses a banner height of 0.
				setBanner( null );
				loadEventImage( raidEventList.pictureInfo );
				phase = Phase.wait_ImageLoad_e;
			}
		}

		/// <summary>	下部に表示する下部のTabUIを生成する </summary>
		private void createUnderTabUI()
		{
			underTabGo = (GameObject)loadRaidUI( "RaidtabbuttonUnder" );
			if( null == underTabGo )
			{
				// The scene continues without bottom buttons, and setUnderTabButton and
				// setUnderTabButtonOnce both check underTabGo for null.
				return;
			}

			// イベント体験中はボタン５を削除して左寄せ３つにする
			if ( eventInfo == null || !eventInfo.isEventType_Ranking() )
			{
				Transform leftTran   = underTabGo.transform.FindChild( "button_left" );
				Transform centerTran = underTabGo.transform.FindChild( "button_center" );
				Transform rightTran  = underTabGo.transform.FindChild( "button_right" );

				if ( null != leftTran )
				{
					VersionUtility.SetActive( leftTran.gameObject, false );
				}
				if ( null != centerTran )
				{
					Vector3 pos = centerTran.localPosition;
					// With the left button hidden, the center and right buttons are set to a
					// quarter of the design width either side of the middle; a designWidth of 640
					// gives x = -160 and x = 160.
					pos.x = - SceneBase._screen.designWidth / 4;
					centerTran.localPosition = pos;
				}
				if ( null != rightTran )
				{
					Vector3 pos = rightTran.localPosition;
					pos.x = SceneBase._screen.designWidth / 4;
					rightTran.localPosition = pos;
				}
			}

			sceneAddObject( prefabGo, underTabGo );

			// to be in UI_3D layer in main menu
			underTabGo.layer = 8;

			// Clicks on any bottom button go to clickUnderTabButtonHandler.
			setEventHandler( underTabGo, clickUnderTabButtonHandler );
			setUnderTabButton( true );
		}

		/// <summary>	起動している時にUIのLabelを設定する	</summary>
		private void setUnderTabButton( bool sw )
		{
			if( underTabGo != null )
			{
				VersionUtility.SetActive( underTabGo, sw );
			}

			// Only when showing are the buttons refreshed from the event list; hiding just
			// deactivates the whole row.
			if( sw )
			{
				// Index 0 is refreshed only for ranking events, so otherwise the left button stays
				// as createUnderTabUI left it.
				if ( eventInfo != null && eventInfo.isEventType_Ranking() )
				{
					setUnderTabButtonOnce( "button_left", 0 );
				}
				setUnderTabButtonOnce( "button_center", 1 );
				setUnderTabButtonOnce( "button_right", 2 );
			}
		}

		/// <summary>	Tab UIに情報を反映させる	</summary>
		/// <param name="buttonName">	アタッチしたボタン名	</param>
		/// <param name="buttonIdx">	ボタン名に合わせたインデックス	</param>
		private void setUnderTabButtonOnce( string buttonName, int buttonIdx )
		{
			Transform tran;
			ObneRix.Event.ButtonInfo info = null;
			bool isAvail = false;

			if( null == underTabGo )
			{
				return;
			}

			tran = underTabGo.transform.Find( buttonName );
			if( null == tran )
			{
				return;
			}

			if( raidEventList != null )
			{
				// Indices 0, 1 and 2 match left, center and right, the same mapping
				// clickUnderTabButtonHandler uses.
				info = raidEventList.GetButtonInfo( buttonIdx );
			}

			if( info != null && info.IsAvailable )
			{
				isAvail = true;
			}
			else
			{
				isAvail = false;
			}

			// A button with no info or with IsAvailable false is hidden; a visible one gets its
			// label text from info.title.
			VersionUtility.SetActive( tran.gameObject, isAvail );

			if( isAvail )
			{
				UILabel label = tran.GetComponentInChildren<UILabel>();

				if( label != null )
				{
					label.text = info.title;
				}
			}
		}

		/// <summary>	上下にドラッグさせる	</summary>
		/// <param name="delta">	移動量	</param>
		private void onDragInput( Vector2 delta )
		{
			// UpdateScene calls infoView.UpdatePosition only in wait_Input_e.
			infoView.MoveDelta = delta;
		}

		/// <summary>	Terminalize	</summary>
		protected override void DestroyScene()
		{
		}

		/// <summary>	Execution	</summary>
		protected override void UpdateScene()
		{
			// The two load phases do nothing here and wait for EndSubSceneNotify to move the phase
			// on.
			switch( phase )
			{
			case Phase.wait_BannerLoad_e:
				break;
			case Phase.wait_ImageLoad_e:
				break;
			case Phase.wait_EasingIn_e:
				// Once IsTween reports true, the UI and tabs are enabled and the scene waits for
				// input.
				if( infoView.IsTween == true )
				{
					allUIEnabled( true );
					// 表示順の為にここで初期化
					tabButtons.isButtonEnabled = true;
					phase = Phase.wait_Input_e;
				}
				break;
			case Phase.wait_Input_e:
				// Each frame during input the view is updated and the tabs follow the banner
				// height.
				infoView.UpdatePosition();
				updateUIPosition();
				break;
			case Phase.disp_Ranking_e:
				updateUIPosition();
				break;
			case Phase.disp_Dialog_e:
				break;
			case Phase.exit_e:
				// Reached from the back button after easingOutView; the scene keeps waiting while
				// IsTween is true and then exits with EndResult(0).
				if( infoView.IsTween == true )
				{
					break;
				}
				menuExit( new EndResult( 0 ) );
				break;
			};
		}

		/// <summary>	画像のロード依頼をかける	</summary>
		/// <param name="filename">	ファイル名	</param>
		private void loadEventImage( string filename )
		{
			GetBanner.Param param = new GetBanner.Param();
			param.path = "/banner_raid";
			param.filename = filename;
			// Uses the same path as the banner; EndSubSceneNotify sees phase wait_ImageLoad_e and
			// treats the result as the event image.
			entrySubScene<GetBanner>( param );
		}

		/// <summary>	イベント画像をセットする	</summary>
		/// <param name="tex">	ロードした画像データ	</param>
		private void setEventImage( Texture2D tex )
		{
			infoView.ImageTexture = tex;
			// The starting position is set after the texture is assigned.
			infoView.InitPosition();
		}

		/// <summary>	バナーの大きさで変位する座標を反映する	</summary>
		private void updateUIPosition()
		{
			// Worked example: a banner 100 high moves the tabs 100 below tabBtnDefPos, and
			// infoView gets BannerHeight 100; with no banner both use 0.
			float height = ( activeBanner != null ) ? activeBanner.size.y : 0f;
			Vector3 pos = Vector3.zero;
			pos.y = height;

			if( infoView != null )
			{
				infoView.BannerHeight = height;
			}
			if( tabBtnGo != null )
			{
				tabBtnGo.transform.localPosition = tabBtnDefPos - pos;
			}
		}

		/// <summary>	grid, panelを多画面比率に変位	</summary>
		protected override void setMultiAspect()
		{
			SceneBase._screen.setMultiAspectTop( tabBtnGo );
			SceneBase._screen.setMultiAspectBottom( underTabGo );

			if( tabBtnGo != null )
			{
				// Captures the aspect-adjusted position so that updateUIPosition offsets from it.
				tabBtnDefPos = tabBtnGo.transform.localPosition;
			}
			if( infoView != null )
			{
				infoView.OffsetY = SceneBase._screen.offsetY;
			}
		}

		#region ResponseMethods

		/// <summary>	ランキング側からモンスター表示を始める</summary>
		private void viewMonsterDisplayDeleate()
		{
			// Restored by titleButtonDelegate when the back button leaves the monster display.
			VersionUtility.SetActive( tabButtons.gameObject, false );
		}

		/// <summary>	buttonDelegate </summary>
		private bool titleButtonDelegate( MenuTitleBar.Button buttonSide )
		{
			// Returns true when the back press is handled; the right button and the other phases
			// return false.
			bool res = false;

			if( buttonSide == MenuTitleBar.Button.left_e )
			{
				if( phase == Phase.wait_Input_e )
				{
					res = true;
					// exit_e waits for this tween to finish before leaving the scene.
					infoView.easingOutView();
					phase = Phase.exit_e;
				}
				else if( phase == Phase.disp_Ranking_e )
				{
					res = true;
					if( rankingScene != null )
					{
						res = true;
						// Leaving the monster display restores the UI and tabs and reselects the
						// tab for currentMenu; otherwise the ranking is told to exit, and
						// EndSubSceneNotify sets exit_e whenever RaidRanking ends.
						if( rankingScene.IsViewMonsterDisplay == true )
						{
							allUIEnabled( true );
							VersionUtility.SetActive( tabButtons.gameObject, true );
							tabButtons.isButtonEnabled = true;

							string tabName = null;
							switch( currentMenu )
							{
							case TabMenu.menu_Event_e:
								tabName = "event";
								break;
							case TabMenu.menu_FriendRank_e:
								tabName = "friend";
								break;
							case TabMenu.menu_AllRank_e:
								tabName = "total";
								break;
							}
							if( tabName != null )
							{
								tabButtons.ChangeCurrent( tabName );
							}
							rankingScene.ExitMonsterDisplay();
						}
						else
						{
							rankingScene.ExitFromInfomation();
						}
					}
				}
			}

			return res;
		}

		/// <summary>	手前のTabButton Notify	</summary>
		/// <param name="name">	ボタン名	</param>
		private bool clickTabButtonHandler( string name )
		{
			bool res = false;

			// Tab clicks are ignored while any scene dialog is open.
			if( sceneDialogCount() > 0 )
			{
				return false;
			}

			switch( name )
			{
			case "event":
				// Each case asks the ranking child to switch mode first and changes this scene
				// only if that succeeds: the event tab brings back the banner, view and bottom
				// row, while the ranking tabs ease out and disable the view and hide the bottom
				// row.
				res = rankingScene.SetRankingMode( RaidRanking.RankingMode.none_e );
				if(res == true)
				{
					showBanner( true );
					updateUIPosition();
					infoView.easingInView();
					infoView.enabled = true;
					setUnderTabButton( true );
					ModeQuestMenu.ticker.setMessage( string.Empty );
					currentMenu = TabMenu.menu_Event_e;
					phase = Phase.wait_Input_e;
				}
				break;
			case "friend":
				res = rankingScene.SetRankingMode( RaidRanking.RankingMode.friend_e );
				if(res == true)
				{
					infoView.easingOutView();
					infoView.enabled = false;
					setUnderTabButton( false );
					currentMenu = TabMenu.menu_FriendRank_e;
					phase = Phase.disp_Ranking_e;
				}
				break;
			case "total":
				res = rankingScene.SetRankingMode( RaidRanking.RankingMode.all_e);
				if(res == true)
				{
					infoView.easingOutView();
					infoView.enabled = false;
					setUnderTabButton( false );
					currentMenu = TabMenu.menu_AllRank_e;
					phase = Phase.disp_Ranking_e;
				}
				break;
			}

			if( res == true)
			{
				// An unknown tab name or a refused switch returns false and leaves the UI
				// unchanged.
				allUIEnabled( true );
			}
			return res;
		}

		/// <summary>	下のTabButton Notify	</summary>
		/// <param name="instance">	アタッチされたUIBase	</param>
		/// <param name="obj">	ボタン内で指定したInt値が上がってくる</param>
		private bool clickUnderTabButtonHandler( UIMessage instance, object obj )
		{
			ObneRix.Event.ButtonInfo info = null;

			if( raidEventList == null )
			{
				return false;
			}

			// The button's object name picks info index 0, 1 or 2; obj is not used.
			switch( instance.name )
			{
			case "button_left":
				info = raidEventList.GetButtonInfo( 0 );
				break;
			case "button_center":
				info = raidEventList.GetButtonInfo( 1 );
				break;
			case "button_right":
				info = raidEventList.GetButtonInfo( 2 );
				break;
			}

			bool res = false;

			if( info != null && info.IsAvailable )
			{
				// The message becomes the dialog body, and the label at "DialogPanel/Title" gets
				// the button title.
				DialogBase dlg = (DialogBase)sceneDialogBox(
					RAID_NEWS_DIALOG_KEY, dialogDelegate, null,
					new string[] { info.message } );

				if( null != dlg )
				{
					Transform title = dlg.transform.Find( "DialogPanel/Title" );
					UILabel label = ( title != null ) ? title.GetComponent<UILabel>() : null;

					if( label != null )
					{
						label.text = info.title;
					}
					// UpdateScene does nothing in disp_Dialog_e, and infoView stays disabled until
					// dialogDelegate runs.
					phase = Phase.disp_Dialog_e;

					if( infoView != null )
					{
						infoView.enabled = false;
					}
					res = true;
				}
			}
			return res;
		}

		/// <summary>	閉じるボタン　入力待ちに戻す	</summary>
		private void dialogDelegate( DialogBoxBase instance, string key, int idx )
		{
			// Any button closes the dialog and returns the scene to wait_Input_e.
			if( infoView != null )
			{
				infoView.enabled = true;
			}
			if( tabButtons != null )
			{
				tabButtons.isButtonEnabled = true;
			}

			allUIEnabled( true );
			phase = Phase.wait_Input_e;
		}
		#endregion
		/// <summary>	子Sceneからの終了順	</summary>
		/// <param name="endScene">	終了した子Scene	</param>
		/// <param name="result">	終了Scene から返って来た結果	</param>
		protected override void EndSubSceneNotify( SceneBase endScene, EndResult result )
		{
			// GetBanner serves both the banner load and the image load, so the phase decides which
			// one finished.
			System.Type t = endScene.GetType();
			if( t == typeof( GetBanner ) )
			{
				GetBanner.Result bannerResult = result as GetBanner.Result;

				if( phase == Phase.wait_BannerLoad_e )
				{
					// getBanner is queried again after getBannerHandler has the result; if it
					// still returns null, the image loads with no banner.
					getBannerHandler( result );
					Banner banner = getBanner( raidEventList.bannerEventPage );
					if( banner != null )
					{
						setBanner( banner );
						showBanner( true );
					}
					loadEventImage( raidEventList.pictureInfo );
					phase = Phase.wait_ImageLoad_e;
				}
				else if( phase == Phase.wait_ImageLoad_e )
				{
					// On a failed image load, easing in is skipped and the UI and tabs are enabled
					// directly.
					if( bannerResult == null || bannerResult.Texture == null )
					{
						// エラー処理
						allUIEnabled( true );
						tabButtons.isButtonEnabled = true;
						phase = Phase.wait_Input_e;
					}
					else
					{
						setEventImage( bannerResult.Texture );
						TransitionParam param = getIO <TransitionParam>();

						// rankingAll_e maps to "total" and rankingFriend_e to "friend"; the
						// handler is called directly, ChangeCurrent syncs the highlighted tab, and
						// the return skips easing in.
						if( param != null && param.menuId != MenuId.information_e )
						{
							string tabName = null;

							switch( param.menuId )
							{
							case MenuId.rankingAll_e:
								tabName = "total";
								break;
							case MenuId.rankingFriend_e:
								tabName = "friend";
								break;
							}
							if( tabName != null )
							{
								clickTabButtonHandler( tabName );
								tabButtons.ChangeCurrent( tabName );
								tabButtons.isButtonEnabled = true;	// ランキング画面からの復帰が効かなくなるのでここでTabButtonを有効にする
								return;
							}
						}
						// Default path: ease the view in, then UpdateScene enables the UI once the
						// tween reports.
						infoView.easingInView();
						phase = Phase.wait_EasingIn_e;
					}
				}
			}
			else if( t == typeof( RaidRanking ) )
			{
				// When the ranking child ends, the scene exits through exit_e once infoView stops
				// tweening.
				phase = Phase.exit_e;
			}
		}
	}
}
