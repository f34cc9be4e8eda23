/*
 * Drives an event information screen with an optional ranking view through a phase value. Entry
 * builds the scroll view, tab buttons and bottom buttons; start loads a top banner if needed and
 * then the event image, both through GetBanner sub-scenes whose results arrive in
 * EndSubSceneNotify, where the phase tells the two loads apart. Once the image is set the view
 * eases in, and per-frame updates then scroll it and track the banner height. Tab clicks switch
 * between the view and the ranking scene, and the back button or the ranking scene's end leads to
 * exit after the ease-out.
 */
namespace ObneRix.Event
{
	using UnityEngine;

	public abstract class EventInformationBase : EventBase
	{
		#region 定数
		private const string TITLE_NAME = "title_event";
		private const float TAB_BUTTON_HEIGHT = 72f;
		private const string DETAIL_NEWS_DIALOG_KEY = "EventNewsDialog";
		private readonly Rect INPUT_RECT = new Rect( 0, -30f, 640f, 612f );
		#endregion

		#region 独自型定義
		/// <summary>画面遷移で受け渡しされるパラメータ</summary>
		public class InfoParam {
			public EventInfo eventInfo;
			public MenuId menuId;

			/// <summary>コンストラクタ</summary>
			public InfoParam( EventInfo ei, MenuId mid )
			{
				this.eventInfo = ei;
				this.menuId = mid;
			}
		}

		public enum MenuId {
			information_e = 0,
			rankingAll_e,
			rankingFriend_e,
		}

		/// <summary>
		/// The normal path runs banner load, image load, ease-in, input; ranking and dialog are
		/// side states, and exit waits for the ease-out. The default value 0 is wait_BannerLoad_e,
		/// the phase in effect while a missing banner is fetched.
		/// </summary>
		private enum Phase : int {
			wait_BannerLoad_e = 0,
			wait_ImageLoad_e,
			wait_EasingIn_e,
			wait_Input_e,
			disp_Ranking_e,
			disp_Dialog_e,
			exit_e,
		}

		private enum TabMenu : int {
			menu_Event_e = 0,
			menu_FriendRank_e,
			menu_AllRank_e,
		}
		#endregion

		#region 非公開変数
		private GameObject prefabGo;
		private GameObject tabBtnGo;
		private GameObject underTabGo;
		private EventInformationView infoView;
		private MenuInput input;
		private ToggleButtonGroup tabButtons;
		private EventRankingBase rankingScene;

		private Phase phase;
		/// <summary>
		/// Tab row position with no banner; updateUIPosition offsets from it, so it must be read
		/// after setMultiAspect moves the row.
		/// </summary>
		private Vector3 tabBtnDefPos;
		private TabMenu currentMenu;

		private EventInfo eventInfo;
		#endregion

		#region
		/// <summary>コンストラクタ</summary>
		protected EventInformationBase()
			: base()
		{
		}
		#endregion

		#region プロパティ
		/// <summary>
		/// Subclasses supply the GetBanner path and the file names; a null or empty BannerName
		/// skips the banner load.
		/// </summary>
		protected virtual string ImagePath {
			get { return( null ); }
		}

		protected virtual string BannerName {
			get { return( null ); }
		}

		protected virtual string PictureName {
			get { return( null ); }
		}
		#endregion

		#region 関数
		/// <summary>シーンに遷移してきた際の処理</summary>
		protected override void eventEntryScene()
		{
			// A missing parameter leaves eventInfo null, which the layout code treats as an
			// information-only event.
			EventInformationBase.InfoParam param = this.getIO<EventInformationBase.InfoParam>();

			this.eventInfo = (param == null) ? null : param.eventInfo;

			this.enterTitleBar( EventInformationBase.TITLE_NAME, true, false, titleButtonDelegate );
			ModeQuestMenu.titleBar.SetButtonString( MenuTitleBar.Button.left_e, MenuTitleBar.Kind.back_e );

			// 派生クラス固有のデータの初期化
			this.initialize();

			// Home画面のUI表示
			this.createHomeUI();

			// 下部タブボタンUI表示
			this.createUnderTabUI();

			// デザインの位置補正のために解像度のタイプを調べて補正
			this.setMultiAspect();
		}

		/// <summary>Home画面のUI表示</summary>
		private void createHomeUI()
		{
			this.prefabGo = this.loadEventUI( EventPrefab.GetInformation() );
			this.tabBtnGo = this.loadEventUI( EventPrefab.GetTabButton() );
			this.sceneAddObject( this.prefabGo, this.tabBtnGo );
			this.tabBtnGo.layer = 8;
			this.tabButtons = this.tabBtnGo.GetComponent<ToggleButtonGroup>();
			this.tabButtons.BindMessage( this.tabBtnGo );
			this.tabButtons.ClickHandler = this.clickTabButtonHandler;
			// Selects the event tab and sets currentMenu to match, so the highlighted tab and the
			// menu state start in step.
			this.tabButtons.ChangeCurrent( "event" );
			this.tabBtnDefPos = this.tabBtnGo.transform.localPosition;
			this.currentMenu = TabMenu.menu_Event_e;

			if ( ( this.eventInfo == null ) || !( this.eventInfo.isEventType_Ranking() ) ) {
				// 情報のみのイベントならタブボタンは非表示にする
				VersionUtility.SetActive( this.tabBtnGo, false );
			}

			Transform infoTf = this.prefabGo.transform.Find( "EventInfo" );
			// The view is added at runtime and initialised at once, since its texture setter needs
			// the UITexture found during initialisation.
			this.infoView = infoTf.gameObject.AddComponent<EventInformationView>();
			this.infoView.CallInitialize();
			this.infoView.FPS = SceneBase._config.FPS;
			
			this.input = this.prefabGo.AddComponent<MenuInput>();
			this.input.InputRect = this.INPUT_RECT;
			// Drags go to the view's MoveDelta, which ignores them while the view is disabled.
			this.input.OnDraged = this.onDragInput;
		}

		/// <summary>開始シーンに遷移してきた際の処理</summary>
		protected override void eventStartScene()
		{
			// Tabs and UI stay disabled until the image has loaded and eased in, or its load
			// fails.
			this.tabButtons.isButtonEnabled = false;
			this.allUIEnabled( false );
			ModeQuestMenu.ticker.setMessage( string.Empty );

			this.rankingScene = this.createRankingScene();
			this.rankingScene.SetOffset( EventInformationBase.TAB_BUTTON_HEIGHT );
			this.rankingScene.OnTransitionMonster = this.viewMonsterDisplayDeleate;

			string bannerName = this.BannerName;
			string imageName = this.PictureName;

			if ( !string.IsNullOrEmpty( bannerName ) ) {
				EventBase.Banner banner = EventBase.getBanner( bannerName );

				// A banner already held in EventBase is shown at once and the image load starts;
				// otherwise the banner is fetched first and the phase keeps wait_BannerLoad_e, so
				// EndSubSceneNotify treats that result as the banner.
				if ( banner != null ) {
					// 使いまわしバナーはここで表示して同時にテクスチャロードも開始
					this.setBanner( banner );
					this.showBanner( true );
					this.updateUIPosition();

					this.loadEventImage( imageName );
					this.phase = Phase.wait_ImageLoad_e;
				} else {
					// LoadBannerの実行
					GetBanner.Param gbp = new GetBanner.Param();

					gbp.filename = bannerName;
					gbp.path = this.ImagePath;

					this.entrySubScene<GetBanner>( gbp );
				}
			}
			else {
				// No banner name: clear any banner and go straight to the image load.
				this.setBanner( null );

				this.loadEventImage( imageName );
				this.phase = Phase.wait_ImageLoad_e;
			}
		}

		/// <summary>下部ボタンUI表示</summary>
		protected virtual void createUnderTabUI()
		{
			this.underTabGo = this.loadEventUI( EventPrefab.GetButtonUnder() );

			// Without the prefab the buttons are neither added nor configured.
			if ( null == this.underTabGo ) {
				return;
			}

			if ( ( this.eventInfo == null ) || !( this.eventInfo.isEventType_Ranking() ) ) {
				// 情報のみのイベントならタブボタンは非表示にする
				Transform leftTf = this.underTabGo.transform.FindChild( "button_left" );
				Transform centerTf = this.underTabGo.transform.FindChild( "button_center" );
				Transform rightTf = this.underTabGo.transform.FindChild( "button_right" );

				if ( null != leftTf ) {
					VersionUtility.SetActive( leftTf.gameObject, false );
				}

				// With the left button hidden, the other two are centred in each half; for a
				// design width of 640 they sit at x = -160 and x = 160.
				if ( null != centerTf ) {
					Vector3 pos = centerTf.localPosition;
					pos.x = -SceneBase._screen.designWidth / 4;
					centerTf.localPosition = pos;
				}

				if ( null != rightTf ) {
					Vector3 pos = rightTf.localPosition;
					pos.x = SceneBase._screen.designWidth / 4;
					rightTf.localPosition = pos;
				}
			}

			this.sceneAddObject( this.prefabGo, this.underTabGo );
			this.underTabGo.layer = 8;
			this.setEventHandler( this.underTabGo, this.clickUnderTabButtonHandler );

			this.setUnderTabButton( true );
		}

		/// <summary>下部タブボタンに表示するテキストを設定</summary>
		protected virtual void setUnderTabButton( bool sw )
		{
			if ( this.underTabGo != null ) {
				VersionUtility.SetActive( this.underTabGo, sw );
			}

			// The left button is configured only for ranking events; for others it was deactivated
			// in createUnderTabUI and stays so.
			if ( sw ) {
				if ( ( this.eventInfo != null ) && ( this.eventInfo.isEventType_Ranking() ) ) {
					// タブボタン表示のパターンは「お知らせ・ランクインガイド」と「お知らせのみ」
					this.setUnderTabButtonOnce( "button_left", 0 );
				}

				this.setUnderTabButtonOnce( "button_center", 1 );
				this.setUnderTabButtonOnce( "button_right", 2 );
			}
		}

		/// <summary>下部タブボタンに表示するテキストを設定(１つだけ)</summary>
		protected virtual void setUnderTabButtonOnce(string buttonName , int buttonIdx)
		{
			if ( null == this.underTabGo ) {
				return;
			}

			Transform buttonTf = this.underTabGo.transform.Find( buttonName );

			if ( null == buttonTf ) {
				return;
			}

			
			ButtonInfo info = this.getButtonInfo( buttonIdx );

			bool enableSw = false;

			if ( ( info != null ) && ( info.IsAvailable == true ) ) {
				enableSw = true;
			} else {
				enableSw = false;
			}

			VersionUtility.SetActive( buttonTf.gameObject, enableSw );

			if ( enableSw ) {
				// テキスト設定
				UILabel label = buttonTf.GetComponentInChildren<UILabel>();

				if ( label != null ) {
					label.text = info.title;
				}
			}
		}

		/// <summary>
		/// Indices 0, 1 and 2 map to the left, center and right buttons here and in
		/// clickUnderTabButtonHandler; the null returned here hides every button unless a subclass
		/// supplies available ButtonInfo.
		/// </summary>
		protected virtual ButtonInfo getButtonInfo( int buttonIdx )
		{
			return( null );
		}
		#endregion

		/// <summary> イベント情報&amp;お知らせ画面の初期化処理 </summary>
		protected abstract void initialize();

		/// <returns> ランキング画面 </returns>
		protected abstract EventRankingBase createRankingScene();

		/// <summary>ドラッグ操作入力処理</summary>
		private void onDragInput(Vector2 delta)
		{
			this.infoView.MoveDelta = delta;
		}

		/// <summary>更新シーンに遷移してきた際の処理</summary>
		protected override void eventUpdateScene()
		{
			switch ( this.phase ) {
				case Phase.wait_BannerLoad_e:
				case Phase.wait_ImageLoad_e:
					break;

				// Moves on to input as soon as the view reports a tween, enabling the tabs and UI.
				case Phase.wait_EasingIn_e:
					if ( this.infoView.IsTween ) {
						this.allUIEnabled( true );
						this.tabButtons.isButtonEnabled = true;
						this.phase = Phase.wait_Input_e;
					}

					break;
				
				case Phase.wait_Input_e:
					// Scrolling and banner tracking run every frame here, so a banner change moves
					// the tabs and the scroll limits without further calls.
					this.infoView.UpdatePosition();
					this.updateUIPosition();
					break;

				case Phase.disp_Ranking_e:
					this.updateUIPosition();
					break;

				case Phase.disp_Dialog_e:
					break;

				// Ends the menu only once no tween is running, so the ease-out started by the back
				// button plays out first.
				case Phase.exit_e:
					if ( this.infoView.IsTween == true ) {
						break;
					}

					this.menuExit( new EndResult(0) );
					break;
			}
		}

		/// <summary>イベント画像のロード</summary>
		private void loadEventImage( string filename )
		{
			GetBanner.Param gbp = new GetBanner.Param();

			gbp.path = this.ImagePath;
			gbp.filename = filename;

			this.entrySubScene<GetBanner>( gbp );
		}

		/// <summary>イベント画像のロード後の処理</summary>
		private void setEventImage( Texture2D tex )
		{
			// The texture setter must come first, since InitPosition reads the texture it stores.
			this.infoView.ImageTexture = tex;
			this.infoView.InitPosition();
		}

		/// <summary>トップバナーのオフセットからView部分のUIのオフセット位置を更新</summary>
		private void updateUIPosition()
		{
			// トップバナーのオフセットがある場合、タブボタン/お知らせ画像の位置を調整する
			float bannerHeight = ( EventBase.activeBanner == null ) ? 0f : EventBase.activeBanner.size.y;

			// Example: a 100-high banner moves the tab row 100 down from its default and raises
			// the view's upper scroll limit by 100; with no active banner both use 0.
			Vector3 offset = Vector3.zero;
			offset.y = bannerHeight;

			if ( this.infoView != null ) {
				this.infoView.BannerHeight = bannerHeight;
			}

			if ( this.tabBtnGo != null ) {
				this.tabBtnGo.transform.localPosition = this.tabBtnDefPos - offset;
			}
		}

		/// <summary>マルチアス比対応</summary>
		protected override void setMultiAspect()
		{
			// Aspect adjustment moves the tab row, so its default position is re-read afterwards.
			SceneBase._screen.setMultiAspectTop( this.tabBtnGo );
			SceneBase._screen.setMultiAspectBottom( this.underTabGo );

			if ( this.tabBtnGo != null ) {
				// 初期座標更新
				this.tabBtnDefPos = this.tabBtnGo.transform.localPosition;
			}

			if ( this.infoView != null ) {
				// The screen offset reaches the view's scroll limits and its ease-in start.
				this.infoView.OffsetY = SceneBase._screen.offsetY;
			}
		}

		/// <summary>タブボタン非表示</summary>
		protected virtual void viewMonsterDisplayDeleate()
		{
			VersionUtility.SetActive( this.tabButtons.gameObject, false );
		}

		#region UI Event Controllers
		// タイトルバーデリゲート
		protected override bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
		{
			bool result = false;

			if ( buttonSide == MenuTitleBar.Button.left_e ) {	// 戻るボタン
				// Back only acts in the input and ranking phases; during loads, the ease-in wait,
				// a dialog or exit it returns false.
				if ( this.phase == Phase.wait_Input_e ) {
					result = true;
					this.infoView.easingOutView();
					this.phase = Phase.exit_e;
				} else if ( this.phase == Phase.disp_Ranking_e ) {
					if ( this.rankingScene != null ) {
						result = true;

						// Leaving a monster display restores the tabs and reselects the tab
						// matching currentMenu before the ranking scene leaves that display.
						if ( this.rankingScene.IsViewMonsterDisplay ) {
							this.allUIEnabled( true );
							VersionUtility.SetActive( this.tabButtons.gameObject, true );
							this.tabButtons.isButtonEnabled = true;

							string tabBtnKey = null;

							if ( this.currentMenu == TabMenu.menu_Event_e ) {
								tabBtnKey = "event";
							} else if ( this.currentMenu == TabMenu.menu_FriendRank_e ) {
								tabBtnKey = "friend";
							} else if ( this.currentMenu == TabMenu.menu_AllRank_e ) {
								tabBtnKey = "total";
							}

							if ( tabBtnKey != null ) {
								this.tabButtons.ChangeCurrent( tabBtnKey );
							}
							
							this.rankingScene.ExitMonsterDisplay();
						} else {
							result = this.rankingScene.ExitFromInfomation();
						}
					}
				}
			}

			return( result );
		}

		// タブボタンデリゲート
		protected virtual bool clickTabButtonHandler(string name)
		{
			bool result = false;

			// Tab clicks are ignored while any dialog is open.
			if ( this.sceneDialogCount() > 0 ) {
				// ダイアログが表示中はなにもしない
				return false;
			}

			switch ( name ) {
				case "event":
					// 詳細画面に切り替え
					result = this.rankingScene.SetRankingMode( EventRankingBase.RankingMode.none_e );

					// Each switch is applied only when the ranking scene accepts the mode, so a
					// refused change leaves phase and currentMenu as they were.
					if ( result ) {
						this.showBanner( true );
						this.updateUIPosition();
						this.infoView.easingInView();
						this.infoView.enabled = true;
						this.setUnderTabButton( true );
						ModeQuestMenu.ticker.setMessage( string.Empty );

						this.currentMenu = TabMenu.menu_Event_e;
						this.phase = Phase.wait_Input_e;
					}
					break;
				case "friend":
					//ランキング画面に切り替え
					result = this.rankingScene.SetRankingMode( EventRankingBase.RankingMode.friend_e );

					if ( result ) {
						this.infoView.easingOutView();
						// Disabled so drags are dropped while the ranking is shown.
						this.infoView.enabled = false;
						this.setUnderTabButton( false );

						this.currentMenu = TabMenu.menu_FriendRank_e;
						this.phase = Phase.disp_Ranking_e;
					}
					break;
				case "total":
					//ランキング画面に切り替え
					result = this.rankingScene.SetRankingMode( EventRankingBase.RankingMode.all_e );

					if ( result ) {
						this.infoView.easingOutView();
						this.infoView.enabled = false;
						this.setUnderTabButton( false );

						this.currentMenu = TabMenu.menu_AllRank_e;
						this.phase = Phase.disp_Ranking_e;
					}
					break;
			} // switch

			if ( result ) {
				this.allUIEnabled( true );
			}

			return( result );
		}

		protected virtual bool clickUnderTabButtonHandler( UIMessage instance, object obj )
		{
			ButtonInfo info = null;
			bool result = false;

			// Names match the buttons set up in setUnderTabButton; any other name finds no info
			// and returns false.
			switch ( instance.name ) {
				case "button_left":
					info = this.getButtonInfo( 0 );
					break;

				case "button_center":
					info = this.getButtonInfo( 1 );
					break;

				case "button_right":
					info = this.getButtonInfo( 2 );
					break;
			} // switch

			if ( ( info != null ) && ( info.IsAvailable == true ) ) {
				// The dialog shows info.message, and the title is written afterwards into the
				// label at DialogPanel/Title if one exists.
				DialogBase dialog = this.sceneDialogBox( EventInformationBase.DETAIL_NEWS_DIALOG_KEY, this.dialogDelegate, null, info.message );

				if ( null != dialog ) {
					// タイトル設定
					Transform titleTf = dialog.transform.Find( "DialogPanel/Title" );
					UILabel title = ( titleTf == null ) ? null : titleTf.GetComponent<UILabel>();

					if ( title != null ) {
						title.text = info.title;
					}
					// disp_Dialog_e stops scroll updates and the disabled view drops drags until
					// dialogDelegate runs.
					this.phase = Phase.disp_Dialog_e;

					if ( this.infoView != null ) {
						this.infoView.enabled = false;
					}

					result = true;
				}
			}

			return result;
		}

		private void dialogDelegate( DialogBoxBase instance, string key, int idx )
		{
			// Any dialog button restores input, since the index is not checked.
			if ( this.infoView != null ) {
				this.infoView.enabled = true;
			}

			if ( this.tabButtons != null ) {
				this.tabButtons.isButtonEnabled = true;
			}

			this.allUIEnabled( true );
			this.phase = Phase.wait_Input_e;
		}
		#endregion

		#region コールバック関数
		protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
		{
			System.Type type = endScene.GetType();
			
			if ( type ==  typeof( GetBanner ) ) {
				// May be null; only the image branch reads it, while the banner branch passes the
				// raw result on.
				GetBanner.Result gbResult = result as GetBanner.Result;

				// Both loads use GetBanner, so the phase decides whether this result is the banner
				// or the image.
				if ( phase == Phase.wait_BannerLoad_e ) {

					this.getBannerHandler( result );

					EventBase.Banner banner = EventBase.getBanner( this.BannerName );

					if ( banner != null ) {
						this.setBanner( banner );
						this.showBanner( true );
					}

					// The image load follows the banner load whether or not a banner was found.
					this.loadEventImage( this.PictureName );
					this.phase = Phase.wait_ImageLoad_e;

				} else if ( phase == Phase.wait_ImageLoad_e ) {
					// イベント情報ロード
					if ( ( gbResult == null ) || ( gbResult.Texture == null ) ) {
						// A failed image skips the ease-in and opens input at once; UpdatePosition
						// then does nothing without a texture.
						this.allUIEnabled( true );
						this.tabButtons.isButtonEnabled = true;
						this.phase = Phase.wait_Input_e;
					} else {
						this.setEventImage( gbResult.Texture );

						EventInformationBase.InfoParam param = this.getIO<EventInformationBase.InfoParam>();

						// A ranking menuId opens on that tab: the click handler switches modes,
						// ChangeCurrent syncs the highlighted tab, and the return skips the
						// ease-in.
						if ( ( param != null ) && ( param.menuId != EventInformationBase.MenuId.information_e ) ) {
							// 指定されたランキング表示から開始
							string tabBtnKey = null;

							switch ( param.menuId ) {
								case EventInformationBase.MenuId.rankingAll_e:
									tabBtnKey = "total";
									break;
								case EventInformationBase.MenuId.rankingFriend_e:
									tabBtnKey = "friend";
									break;
							}

							if ( tabBtnKey != null ) {
								this.clickTabButtonHandler( tabBtnKey );
								this.tabButtons.ChangeCurrent( tabBtnKey );
								this.tabButtons.isButtonEnabled = true;
								return;
							}
						}	

						// 開始演出
						this.infoView.easingInView();
						this.phase = Phase.wait_EasingIn_e;
					}
				}
			} else if ( endScene is EventRankingBase ) {
				// 終了処理
				this.phase = Phase.exit_e;
			}
		}
		#endregion
	}
}
