/*
 * Scroll-view screen that lists gacha series and shows the detail view for one gacha. It serves as
 * the data source, reading from seriesTable, and as the event observer for a SummonScrollView that
 * it builds in AwakeScene along with a render camera, an information button and rare/normal/trade
 * tabs. InitGachaSelect fills the table from the current tab type, and InitGachaDetailSelect fills
 * it from one id. Both reinitialise the view and leave the title bar's left button disabled until
 * SelectStart enables the UI. Each frame, UpdateScene refreshes the view and rescales it when the
 * camera size or aspect changes.
 */
using UnityEngine;
/// <summary>
/// SummonGachaSelectクラスを継承したスクロールビュー実装クラス
/// </summary>
public class SummonGachaSelect_ScrollView : SummonGachaSelect
						, IScrollViewEventObserver<GachaList.Info>
						, IScrollViewDataSource<Gacha.Series>
{
	//--------------------------------------------------
	// ガチャデータソース
	private Gacha.Series[] seriesTable;

	private SummonScrollView scrollView;	// スクロールビュー
	private SummonScrollView_Camera viewCamera;	// 描画用カメラ
	
	/// <summary>
	/// Last scale applied to the scroll view. Its start value of zero makes the first
	/// adjustScrollViewScale call apply a scale.
	/// </summary>
	private float adjustSize;	// 遠近カメラとの調整用スケール値
	/// <summary>
	/// Last aspect sent to UpdateClipArea. Setting it to zero forces the clip area to update on the
	/// next check.
	/// </summary>
	private float prevAspect;

	private GameObject tabButtonGo;
	private ToggleButtonGroup tabButtons;

	/// <summary>
	/// Tab index: 0 is rare, 1 is normal, 2 is trade. It is read when the series list is rebuilt.
	/// </summary>
	private uint currentGachaType;
	
	private UIMessageRoot newInfoMess;
	/// <summary>
	/// Filled by initInformationButton during AwakeScene. Both the announce window and the button
	/// callback read it.
	/// </summary>
	private SystemMenuNewInfoDataCache.NewInfoCache newInfoCache;

	//---------------------------------------------------------------------------------
	// インターフェースの実装
	//---------------------------------------------------------------------------------
	//----------------
	// データの個数返答
	int IScrollViewDataSource<Gacha.Series>.GetDataCount()
	{
		return (seriesTable == null)? 0: seriesTable.Length;
	}
	//----------------
	// データの取得
	Gacha.Series IScrollViewDataSource<Gacha.Series>.GetData( int index )
	{
		// An index outside the table, or a missing table, returns null instead of throwing.
		if( seriesTable == null || index < 0 || seriesTable.Length <= index ){
			return null;
		}
		return seriesTable[index];
	}
	
	//----------------
	// 入力の可否設定
	void IScrollViewEventObserver<GachaList.Info>.SetUIEnable( bool isEnable )
	{
		allUIEnabled( isEnable );
	}
	// 項目選択
	bool IScrollViewEventObserver<GachaList.Info>.OnSelectItem( GachaList.Info gachaInfo )
	{
		if( gachaSelectDelegate == null ){
			return false;
		}
		// Selection succeeds only when a callback is set and it returns true.
		if( gachaSelectDelegate(gachaInfo) == false ){
			return false;
		}
		return true;
	}

	bool IScrollViewEventObserver<GachaList.Info>.OnSelectBanner(GachaList.Info gachaInfo)
	{
		if( bannerSelectDelegate == null )
		{
			return false;
		}
		if ( bannerSelectDelegate(gachaInfo) == false )
		{
			return false;
		}
		return true;
	}

	// 詳細ボタン選択
	bool IScrollViewEventObserver<GachaList.Info>.OnSelectInformation( GachaList.Info gachaInfo )
	{
		if( gachaInfo == null ){
			return false;
		}
		
		uint checkBit = 1;
		// The loop multiplies three times by ten, so checkBit is 1000.
		for( int i=0; i<3; ++i ){ checkBit *= 10; }
		if( checkBit < 10 ){
			return false;
		}
		
		// Keeps the last three decimal digits of the id. For example, gachaId 12045 gives 45,
		// which is the id passed to the detail setup and to the callback.
		uint tmpId = gachaInfo.gachaId % checkBit;
		
		InitGachaDetailSelect( tmpId );
		SelectStart();
		
		// The detail list is rebuilt, so scrolling restarts from the top.
		scrollView.ClearScrollPosition();
		
		if (iButtonSelectDelegate != null)
		{
			iButtonSelectDelegate(tmpId);
		}
		// This handler reports false even after it has opened the detail view.
		return false;
	}
	
	//---------------------------------------------------------------------------------
	//----------------
	// セレクト処理開始
	public override void SelectStart()
	{
		// Re-enables the shared menu and the scroll, tab and info controls, including the left
		// title button that the Init methods leave disabled.
		allUIEnabled( true );
	}

	//----------------
	// セレクト処理終了
	public override void SelectStop()
	{
		SetSelectUIEnable( false );
	}

	//----------------
	// シリーズ一覧画面のセットアップ
	public override void InitGachaSelect()
	{
		// The list content depends on currentGachaType, which the tab handler sets.
		seriesTable = GachaList.GetGachaSeriesWithType( currentGachaType );
		if( scrollView != null ){
			scrollView.SetBannerDictionary(this.bannerDic);
			// The argument true builds the series list; the detail setup below passes false.
			scrollView.Initialize(true);
		}
		
		if( null != viewCamera )
		{
			VersionUtility.SetActive( viewCamera.gameObject, true );
		}
		
		// Moves the tab highlight back to match currentGachaType.
		changeCurrentTabButton();

		titleBar.SetButtonString( MenuTitleBar.Button.left_e, MenuTitleBar.Kind.home_e );
		titleBar.SetButtonVisible( MenuTitleBar.Button.left_e, true );
		// The button stays disabled until SelectStart, so it cannot be pressed while the view is
		// being set up.
		titleBar.SetButtonEnable( MenuTitleBar.Button.left_e, false );
	}

	// ガチャ詳細画面のセットアップ
	public override void InitGachaDetailSelect( uint id )
	{
		seriesTable = GachaList.GetGachaSeriesWithId( id );
		if( scrollView != null ){
			scrollView.SetBannerDictionary(this.bannerDic);
			scrollView.Initialize( false );
		}
		if( null != viewCamera )
		{
			VersionUtility.SetActive( viewCamera.gameObject, true );
		}
		
		changeCurrentTabButton();

		titleBar.SetButtonString( MenuTitleBar.Button.left_e, MenuTitleBar.Kind.back_e );
		titleBar.SetButtonVisible( MenuTitleBar.Button.left_e, true);
		titleBar.SetButtonEnable( MenuTitleBar.Button.left_e, false );
	}

	// 入力設定
	public override void SetSelectUIEnable( bool isEnable )
	{
		if( scrollView != null ){
			scrollView.SetInputEnable(isEnable);
			// Both taps and scrolling are blocked together.
			scrollView.MoveEnable = isEnable;
		}
		
		if( newInfoMess != null )
		{
			newInfoMess.IsEnabled = isEnable;
		}
		
		if( tabButtons != null )
		{
			tabButtons.isButtonEnabled = isEnable;
		}
	}
	
	//
	// スクロールビューを外す
	//
	public override void UnsetScrollView()
	{
		if( null != scrollView )
		{
			scrollView.Clear();
		}
		
		if( null != viewCamera )
		{
			VersionUtility.SetActive( viewCamera.gameObject, false );
		}
		
		// Turns off only this screen's own controls; the shared menu controls are left unchanged.
		this.SetSelectUIEnable(false);
	}
	
	//---------------------------------------------------------------------------------
	//----------------
	// 初期化

	//---------------------
	// シーンの初期化
	//======
	protected override void AwakeScene()
	{
		gameObject.layer = 14; // 3D は全部これでいいのかどうか。

		// スクロールビューの生成
		scrollView = createScrollView("ScrollView", transform);
		// Assigned before any update, because the view calls back into this object for data and
		// events.
		scrollView.DataSource = this;
		scrollView.EventObserver = this;
		
		// リスト領域設定
		if( null != commonView )
		{
			Bounds bounds = commonView.GameAreaBounds;
			Vector3 center = bounds.center;
			Vector3 size = bounds.size;
			// Keeps the game area's x and y centre but places the list at depth 500, with the size
			// unchanged.
			center.z = 500.0f;
			scrollView.MarginTop = 100.0f;
			bounds.center = center;
			bounds.size = size;
			scrollView.SetScrollArea(bounds);
		}

		// UI描画用カメラの生成
		GameObject go = SceneBase._guiMng.InstantiateUI( "Gacha/GachaCamera", transform );
		if( null != go )
		{
			viewCamera = go.AddComponent<SummonScrollView_Camera>();
			viewCamera.CallInitialize();
			VersionUtility.SetActive( go, false );
		}
		// Passes the camera's orthographic size with the design resolution, so the view can map
		// design units onto the camera.
		scrollView.SetScreenSize( SceneBase._screen.designWidth, SceneBase._screen.designHeight, viewCamera.GetOrthoSize() );


		// Bottom margin is 8, or 68 when the information button is shown (8 + 60).
		float backUpMarginBottom = 8.0f;

		// インフォメーションボタンの生成
		go = SceneBase._guiMng.InstantiateUI( "Gacha/GachaInformationButton", scrollView.transform );
		if( null != go ) {
			newInfoMess = UIMessageManager.BindButtonMessage<ImageButton>
														( 	null, go,
															new UIMessage.EventHandler( newInfoButtonDelegate ),
															null, null, null, 0 );

			if ( initInformationButton(go) ) {
				backUpMarginBottom += 60.0f;
			}

			// Moves the button down by the screen's vertical offset; offsets of zero or less are
			// ignored.
			this.setMultiResolutionOffset( go, SceneBase._screen.offsetY );
		}

		scrollView.MarginBottom = backUpMarginBottom;


		//=================
		// タブボタン生成
		
		tabButtonGo = SceneBase._guiMng.InstantiateUI( "Gacha/GachaTabButton", this._uiTop.transform );
		tabButtons = tabButtonGo.GetComponent<ToggleButtonGroup>();
		tabButtons.BindMessage(tabButtonGo);
		tabButtons.ClickHandler = this.clickTabButtonHandler;
		tabButtons.ChangeCurrent("rare");
		// Kept in step with the "rare" highlight above, using the same mapping as
		// changeCurrentTabButton.
		this.currentGachaType = 0;

		SceneBase._screen.setMultiAspectTop( tabButtonGo );

		//--------------------------------------------------
		adjustScrollViewScale();
	}

	//=================
	// シーンの開始
	//======
	protected override void StartScene()
	{
		Param param_ = this.getIO<Param>();
		if ( null != param_ ) {
			SummonTop.SubParam	cstarSortParam = param_.option as SummonTop.SubParam;
			if ( (null != cstarSortParam)
				&& (cstarSortParam.initialMenu == SummonTop.Menu.Announce_e)
				&& (null != this.newInfoCache) )
			{
				// Opens the announcements at once when the caller asked to start on the announce
				// menu and news data was loaded during AwakeScene.
				createAnnounceWindow( newInfoCache._newsLog );
			}
		}
	}

	//=================
	// シーンの更新
	//======
	protected override void UpdateScene()
	{
		if( null == scrollView ){
			return;
		}
		
		scrollView.UpdateView();
		// The scale and clip area are recomputed only when the camera's size or aspect has changed
		// since the last call.
		adjustScrollViewScale();
	}

	//=================
	// シーンの破棄
	//======
	protected override void DestroyScene()
	{
		base.DestroyScene();
		
		if( null != tabButtonGo ){
			UnityEngine.Object.Destroy( tabButtonGo );
			tabButtonGo = null;
		}

		// Leaves this screen's controls disabled once the scene is gone.
		SelectStop();
	}

	//終了イベント.
	protected override void EndSubSceneNotify
		( SceneBase endScene, SceneBase.EndResult result )
	{
		System.Type type = endScene.GetType();
		if ( typeof(ImageDialogConverter) == type ) {
			if ( !createAnnounceDialog
				( result as ImageDialogConverter.Result, 1 ) ) 
			{
				// A false result re-enables the UI here. After a dialog closes,
				// OnCloseAnnounceDialog re-enables it.
				allUIEnabled(true);
			}
		}
	}

	//ダイアログ破棄イベント.
	protected override void OnCloseAnnounceDialog( UIMessage instance, object param )
	{
		SetSelectUIEnable(true);
		allUIEnabled(true);
	}

	//------------------------------------------
	//
	//------------------------------------------
	// スクロールビューの生成
	private SummonScrollView createScrollView( string objName, Transform parent)
	{
		GameObject go		= new GameObject( objName );
		Transform  t		= go.transform;

		go.name		= objName;
		// The new object takes the parent's layer, or layer 0 when there is no parent.
		go.layer	= parent? parent.gameObject.layer: 0;

		t.parent			= parent;
		t.localPosition		= Vector3.zero;
		t.localScale		= Vector3.one;

		SummonScrollView sv = go.AddComponent<SummonScrollView>();

		return sv;
	}
	
	//------------------------
	// スクロールビューの拡大率調整
	private void adjustScrollViewScale()
	{
		if( null == scrollView ||
			null == viewCamera )
		{
			return;
		}

		float orthoSize = viewCamera.GetOrthoSize();
		float aspect = viewCamera.GetAspectRatio();
		
		// Compares the screen's height-to-width ratio with the design ratio. For example, with a
		// 640x1136 design on a 1080x2400 screen, (2400*640)/(1080*1136) is about 1.25, so the
		// effective height grows to about 1422. A ratio of 1 or less keeps the design height.
		float scharne = ((float)Screen.height * SceneBase._screen.designWidth) / ((float)Screen.width * SceneBase._screen.designHeight);
		float adjustHeight = (scharne > 1.0f)? SceneBase._screen.designHeight * scharne: SceneBase._screen.designHeight;

		// The scale maps the camera's full height (twice the ortho size) onto the effective
		// height. An ortho size of 568 with a height of 1136 gives 1.0.
		float newAdjust = (orthoSize * 2.0f) / adjustHeight;
		if( newAdjust != adjustSize )
		{
			Vector3 scale = Vector3.one * newAdjust;
			scrollView.transform.localScale = scale;
			adjustSize = newAdjust;
			// A new scale also forces the clip area to refresh below, even if the aspect is
			// unchanged.
			prevAspect = 0.0f;
		}
		
		if( aspect != prevAspect )
		{
			scrollView.UpdateClipArea( orthoSize, aspect );
			prevAspect = aspect;
		}
	}


	//
	//インフォメーションボタン生成.
	//
	private bool initInformationButton( GameObject infoBtn )
	{
		if ( SystemMenuNewInfoDataCache.LoadData(SystemMenuNewInfoDataCache.NewsMenuId.Gacha_e) ) {
			this.newInfoCache = SystemMenuNewInfoDataCache.getNewInfoCache( 4 );
		}
		else {
			this.newInfoCache = new SystemMenuNewInfoDataCache.NewInfoCache();
			// When loading fails, a fresh empty cache is created and also set as the shared cache.
			SystemMenuNewInfoDataCache.newInfoCache = this.newInfoCache;
		}

		this.newInfoCache = GetNews.UpdateNewsInfo( this.newInfoCache,
			SystemMenuNewInfoDataCache.NewsMenuId.Gacha_e );

		// The button is shown only when news entries exist, and the return value tells AwakeScene
		// whether to enlarge the bottom margin.
		if ( (null != this.newInfoCache._newsLog)
			&& (0 < this.newInfoCache._newsLog.Length) )
		{
			VersionUtility.SetActive( infoBtn, true );
			return true;
		}
		else {
			VersionUtility.SetActive( infoBtn, false );
			return false;
		}
	}

	private void createAnnounceWindow( string message )
	{
		ImageDialogConverter.Param param_ = new ImageDialogConverter.Param();
		param_.originalText = message;
		this.entrySubScene<ImageDialogConverter>( param_ );
	}

	//インフォメーションボタンコールバック.
	private bool newInfoButtonDelegate( UIMessage instance, object param )
	{
		// Input stays off while the announce sub scene is open; EndSubSceneNotify or
		// OnCloseAnnounceDialog turns it back on.
		SetSelectUIEnable(false);
		if ( this.newInfoCache != null ) {
			createAnnounceWindow( this.newInfoCache._newsLog );
		}
		else {
			// Without cached news, the window shows the localised "AnnounceError" text, or an
			// empty string when no localisation instance exists.
			Localization	localization	= Localization.instance;
			string			text			= string.Empty;

			if ( null != localization ) {
				text = localization.Get( "AnnounceError" );
			}

			createAnnounceWindow( text );
		}

		return true;
	}

	// タブ押下
	private bool clickTabButtonHandler( string name )
	{
		// An unknown name leaves the type and scroll position unchanged, but the callback below
		// still fires.
		switch( name )
		{
			case "rare":
				currentGachaType = 0;
				scrollView.ClearScrollPosition();
				break;
			case "normal":
				currentGachaType = 1;
				scrollView.ClearScrollPosition();
				break;
			case "trade":
				currentGachaType = 2;
				scrollView.ClearScrollPosition();
				break;
		};

		if( tabButtonSelectDelegate != null ){
			tabButtonSelectDelegate();
		}
		
		// Returns false even when a known tab was selected.
		return false;
	}

	// 現在のタブ
	private void changeCurrentTabButton()
	{
		// Any other value leaves the tab highlight as it was.
		switch( currentGachaType )
		{
			case 0: // レア
			tabButtons.ChangeCurrent("rare");
			break;
			
			case 1: // ノーマル
			tabButtons.ChangeCurrent("normal");
			break;
			
			case 2: // トレード
			tabButtons.ChangeCurrent("trade");
			break;
		}
	}
	
	//-------------------------
	// ボタンの座標調整
	private void setMultiResolutionOffset( GameObject go, float offsetY )
	{
		if( null == go || offsetY <= 0.0f )
		{
			return;
		}
		
		Transform t = go.transform;
		Vector3 p = t.localPosition;
		
		p.y -= offsetY;
		t.localPosition = p;
	}
}
