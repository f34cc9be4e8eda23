/*
 * Runs the summon screen as a per-frame state machine: UpdateScene switches on phase, local steps
 * advance it directly, and the Wait phases are left only when a server callback or a finished
 * sub-scene sets the next phase. On entry the gacha list comes from the cache or the GetGachaList
 * API, then news and banner images load, then a pending retry summon is checked before the
 * selection view takes input. Choosing a gacha opens a confirm dialog built from its cost type;
 * confirming posts the summon, refetches the user's monsters, plays the SummonShowTime2 sub-scene
 * and pages through each result with animated rarity stars. Retry summons loop through
 * GetNextRetryGacha until SelectRetryGacha fixes the result. Every API post here goes through the
 * one PacketBase, whose callback is reassigned before each post, and dialog choices come back
 * through delegates keyed by the DLG_KEY_ strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using ObneRix.DataStream.ServerData.Gacha;

/// <summary>
/// Members such as titleBar, ticker, mainMenu, userStatus, the sceneDialogBox and entrySubScene
/// helpers and menuExit are not declared here, so they come from ModeQuestMenu or a class above it.
/// </summary>
public class SummonTop : ModeQuestMenu
{
	/// <summary>
	/// 画面遷移先メニュー
	/// </summary>
	public enum Menu
	{
		None_e,
		Announce_e,
	}

	/// <summary>
	/// Each member is cast to int and wrapped in an EndResult passed to menuExit, so the numeric
	/// order is the exit code the caller receives; reordering members changes which destination a
	/// code means.
	/// </summary>
	public enum Result
	{
		toSell_e,			// モンスター売却
		toCombine_e,		// モンスター合成
		toShop_e,			// ショップ
		toSlotExtend_e,		// モンスター拡張
		toMail_e,			// メール
		toRetryGetUser_e,	// ユーザーデータの再取得
		toQuest_e,			// クエストへ
		toHome_e,			// おうちへ
	}

	/// <summary>
	/// 画面遷移パラメータ
	/// </summary>
	public class SubParam
	{
		public Menu initialMenu;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="menu">最初に表示するメニュー</param>
		public SubParam( Menu menu = Menu.None_e ) { initialMenu = menu; }
	}

	/// <summary>
	/// The order matters: GetSummonList_e and GetGachaNews_e advance with phase++, so each must
	/// stay directly before its Wait phase. Phases commented as waiting do nothing in UpdateScene
	/// and are left only when a callback, a dialog delegate or EndSubSceneNotify assigns a new
	/// phase.
	/// </summary>
	protected enum Phase
	{
		GetSummonList_e,                        // サモン一覧取得
		WaitGetSummonList_e,                    // "

		GetGachaNews_e,                         // ガチャお知らせ取得

		WaitGetGachaNews_e,                     // ガチャお知らせ取得

		GetRetrySummon_e,                       // リトライ召喚状態をチェック
		WaitGetRetrySummon_e,                   // リトライ召喚状態をチェック

		InitGachaTopicMonster_e,				// 画面の初期化
		WaitMoveSelectSummon_e,                 // 画面の移動終わり待ち
		SelectSummon_e,                         // サモン選択
		ShowSummonDetail_e,                     // サモン詳細表示
		SlotFull_e,                             // スロットが一杯です
		ConfirmSummon_e,                        // サモン確認
		/// <summary>
		/// The confirm dialog only sets this phase; UpdateScene then switches to SummonExecute_e
		/// before calling startSummon, so the AlphaGacha request is posted once from the update
		/// loop rather than from inside the dialog callback.
		/// </summary>
		StartSummon_e,                          // サモン開始（連打対策用）
		SummonExecute_e,                        // サモン実行
		StartNextRetrySummon_e,					// 次回分のリトライサモン開始（連打対策）
		NextRetrySummonExecute_e,				// 次回分のリトライサモン実行
		WaitExecute_e,                          // サモン終了待ち
		WaitGetUserMonsterData_e,               // ユーザーデータ取得待ち
		WaitProduction_e,                       // ガチャ演出待ち
		/// <summary>
		/// Entered right after initDispResult, whose phase = DispResult_e is overwritten here; on
		/// the next tick MonsterFrame.EventEnabled and QuestEnabled are turned off before
		/// DispResult_e starts.
		/// </summary>
		SetMonsterFrameTokkouEnable_e,          // 実行中にタップした時に演出が消えるのを防ぐため、結果セット後に必殺が表示されるようにする
		DispResult_e,                           // リザルト表示
		/// <summary>
		/// Set by dialogDelegate after it starts the GetUserData sub-scene; the phase is left when
		/// EndSubSceneNotify sees GetUserData end and calls toSelectSummon.
		/// </summary>
		CheckApiError_e,						// UserApi情報取得後、失敗した場合のエラーチェック
		/// <summary>
		/// Set by checkDialogDelegate after it starts a one-second fade; once the fade ends,
		/// processingAfterFading changes to the Boot scene.
		/// </summary>
		FadeOut_e,								// ブート画面へのフェード
		Return_e,                               // モード終了
	}

	/// <summary>
	/// 各リザルト表示時の状態
	/// </summary>
	protected enum DispResultPhase
	{
		/// <summary>
		/// initDispResult picks Retry_e when the result has maxRetryCount above zero;
		/// gachaSelectRetryPostDelegate switches to Result_e once a retry result is fixed while
		/// results are shown. titleButtonDelegate uses it to decide whether the buttons open retry
		/// dialogs.
		/// </summary>
		Retry_e,	// リトライ付きリザルト
		Result_e,	// リザルト
	}

	/// <summary>
	/// Length of both the big and small star arrays built in setRarityIcon. A rarity splits into
	/// rare / 5 big stars and rare % 5 small ones, and rare % 5 is at most 4, so the small array
	/// has a slot for every small star.
	/// </summary>
	private const int	_rarityStarMax			= 4;							// レアリティ星マーク最大表示個数
	/// <summary>
	/// Horizontal distance between neighbouring star centres; getRarityIconViewStartPos uses it to
	/// centre the row on x = 0.
	/// </summary>
	private const float	_iconSpace				= 54f;
	/// <summary>
	/// Passed with GACHA_NEWS_CLIP_H as the second and fourth arguments of SetClipRange on the news
	/// dialog in gachaGetNewsDelegate.
	/// </summary>
	private const float	GACHA_NEWS_CLIP_Y		= -32f;
	private const float GACHA_NEWS_CLIP_H		= 480f;

	/// <summary>
	/// Upper bound for SystemData.State._cashCachaIdList; after cashGachaId finishes the list holds
	/// at most this many ids.
	/// </summary>
	private const int					GACHA_CACHE_MAX = 50;

	/// <summary>
	/// The DLG_KEY_ values are passed as the key of sceneDialogBox and compared in dialogDelegate
	/// to decide what a button press does, so each key must stay distinct.
	/// </summary>
	private const string DLG_KEY_GET_USER_DATA			= "getUserData";
	/// <summary>
	/// Used both as the dialog path and as the key when the news dialog opens, so renaming it
	/// changes which dialog is loaded.
	/// </summary>
	private const string DLG_KEY_GACHA_NEWS				= "GachaNews";
	/// <summary>
	/// Like DLG_KEY_GET_GIFT_RETRY, this is both the dialog path and the routing key for the reward
	/// dialog shown on the last result page.
	/// </summary>
	private const string DLG_KEY_GET_GIFT				= "GetGachaGift";
	/// <summary>
	/// Also the API name getGachaList posts, so changing this string changes the request as well as
	/// the routing of the empty-list dialog.
	/// </summary>
	private const string DLG_KEY_GET_GACHA_LIST			= "GetGachaList";
	private const string DLG_KEY_INVALID_TERM			= "InvalidTerm";
	private const string DLG_KEY_INVALID_STEP			= "InvalidStep";
	private const string DLG_KEY_GET_GIFT_RETRY			= "GetGachaGiftRetry";
	private const string DLG_KEY_RETRY_GAIN				= "RetryGain";
	private const string DLG_KEY_RETRY_GAIN_LAST		= "RetryGainLast";
	private const string DLG_KEY_RETRY					= "Retry";
	private const string DLG_KEY_GAIN					= "Gain";
	private const string DLG_KEY_GAIN_LAST				= "GainLast";
	private const string DLG_KEY_NO_RETRY				= "NoRetry";
	private const string DLG_KEY_MISMATCH_COUNT			= "MismatchCount";
	/// <summary>
	/// Passed by gachaPostDelegate to createMonsterFullDialog; when the slot-full dialog is
	/// cancelled with this key, slotOverDialogDelegate refetches the list instead of restoring
	/// prePhase.
	/// </summary>
	private const string DLG_KEY_TO_GET_LIST			= "toGetList";
	private const string DLG_KEY_DRAW_NOT_FOUND			= "DrawNotFound";

	/// <summary>
	/// Selectors for dispRetryDialog, compared only inside this class; any value other than
	/// RETRY_DLG_RETRY_GAIN and RETRY_DLG_RETRY falls into the gain-confirm branch.
	/// </summary>
	private const string RETRY_DLG_RETRY_GAIN			= "RetryDialogRetryGain";
	private const string RETRY_DLG_RETRY				= "RetryDialogRetry";
	private const string RETRY_DLG_GAIN					= "RetryDialogGain";

	/// <summary>
	/// makeGiftList indexes this by the reward type, clamped to 0 through Length - 1, and writes
	/// the entry as six upper-case hex digits in brackets ahead of the reward line.
	/// </summary>
	private static uint[] GIFT_COLOR_TABLE = { 0x0ffffff, 0x088ecff, 0x088ff88, 0x0ffff88, 0x0ff8888, 0x0ffcc88, };

	/// <summary>現在のフェーズ</summary>
	protected Phase					phase						= Phase.GetSummonList_e;
	/// <summary>前バトルフェーズ</summary>
	protected Phase					prePhase					= Phase.SelectSummon_e;
	/// <summary>リザルト時のフェーズ</summary>
	protected DispResultPhase		dispResultPhase;
	/// <summary>API電文</summary>
	protected PacketBase			packet;
	/// <summary>レアリティ星の表示更新間隔</summary>
	public float _updateTimeForRarityIcon = 0.2f;

	//--------------------------------------------------

	/// <summary>ガチャ情報</summary>
	protected GachaList.Info		selGachaInfo;
	/// <summary>リザルト</summary>
	protected GachaResultList		_result;
	/// <summary>現在選択しているリザルトページ</summary>
	protected uint					_resultPage;
	/// <summary>ガチャニュース</summary>
	private GachaNewsEx				news						= null;
	/// <summary>ニュースバナー</summary>
	private Texture2D				newsBanner;
	/// <summary>ガチャ情報バナー辞書</summary>
	protected Dictionary<string, Texture2D> gachaBannerDic = new Dictionary<string, Texture2D>();
	/// <summary>お知らせバナーコントロール</summary>
	private AdditionalGachaBanner	gachaBanner;
	/// <summary>ダイアログを伴う召喚に関する処理でモンスター上限を超え、一時モンスター売却を行った場合にリスト再取得を行うかどうか</summary>
	private bool					isNeedReloadList			= false;
	/// <summary>スコア画面表示id</summary>
	protected uint					detailId					= 0;
	/// <summary>モンスター表示</summary>
	protected MonsterDisplay		monsDisp;

	/// <summary>取得したモンスター</summary>
	protected UserMonsterData.Info	getMonsterInfo;
	/// <summary>レアリティ星オブジェクト</summary>
	private GameObject				rarePanel;
	/// <summary>レアリティ星オブジェクト(大)</summary>
	private GameObject[]			rare_b;
	/// <summary>レアリティ星オブジェクト(小)</summary>
	private GameObject[]			rare_s;
	/// <summary>モンスターレアリティ</summary>
	private int						_monsterRarity				= 0;
	/// <summary>表示の更新時間</summary>
	private float					_timeForRareIcon;
	/// <summary>演出進行</summary>
	private int						_rareIconViewIndex;
	/// <summary>オーラエフェクトをリクエストしたかどうかのフラグ</summary>
	protected bool					_bAuraEffect				= false;
	/// <summary>ステップアップ</summary>
	private GameObject				stepup;
	/// <summary>ガチャ選択ビュー</summary>
	protected SummonGachaSelect		gachaSelect;

	/// <summary>ガチャ演出シーン</summary>
	private SummonShowTime2			_summonShowTime				= null;
	/// <summary>ガチャ演出が終わったかどうか (_summonShowTime が破棄された時にfalseに、終わったらtrueにする)</summary>
	protected bool					_summonShowTimeFinish;
	/// <summary>
	/// Set from the cost type and the single-or-multiple count in selectSummonClickCommon, or from
	/// the result count in gachaNextRetryPostDelegate; createShowTime passes it to the show-time
	/// scene, and initDispResult and setTitleButtonEnable choose button labels and point sources
	/// from it.
	/// </summary>
	protected SummonShowTime2.GachaType _gachaType;

	/// <summary>ガチャ情報リスト</summary>
	private GachaList.Info[]		infoList					= null;
	/// <summary>ガチャ情報バナーURLリスト</summary>
	private string					newsBannerURL;
	/// <summary>リトライ回数</summary>
	private int						retryCount					= 0;

	// ====================================================================================================
	// システム
	// ====================================================================================================

	/// <summary>
	/// 開始
	/// </summary>
	protected override void AwakeScene()
	{
		// モンスターボーナス解除（もっと早いタイミングでもいいけど、昔の特別召喚予定地はこんな感じで書いてたので合わせてる）
		QuestMonsterBonusData.clearQuestId();
		// Runs right after clearQuestId, so the bonus data ends up with an empty quest id before
		// anything on this screen runs.
		QuestMonsterBonusData.setQuestId( string.Empty );

		// The single packet component every API call in this class uses; it is added here in
		// AwakeScene so it exists before the first UpdateScene tick posts a request.
		packet = gameObject.AddComponent<PacketBase>();
	}

	/// <summary>
	/// 開始
	/// </summary>
	protected override void StartScene()
	{
		// チッカー
		ticker.setMessage( "gacha" );

		// タイトルバー
		initTitleBarWithHide( "title_gacha", titleButtonDelegate, true, false );
		// The left button shows the home label; while the phase is SelectSummon_e, pressing it
		// sets Return_e, which exits with toHome_e.
		titleBar.SetButtonString( MenuTitleBar.Button.left_e, MenuTitleBar.Kind.home_e );

		// The IO parameter this scene received is forwarded unchanged to the selection view
		// sub-scene.
		ModeQuestMenu.Param param	= getIO<ModeQuestMenu.Param>();
		gachaSelect					= entrySubScene<SummonGachaSelect_ScrollView>( param );
		// The four callbacks are how the selection view reports taps back into this class; each
		// can change phase or open dialogs, so they must be wired before the view starts taking
		// input.
		gachaSelect.SelectDelegate			= selectSummonClick;
		gachaSelect.SelectBannerDelegate	= selectBannerClick;
		gachaSelect.SelectIButtonDelegate	= selectIButtonClick;
		gachaSelect.SelectTabButtonDelegate = selectTabButtonClick;

		// ガチャリストリクエストリクエスト判定初期化
		GachaList.ClearUpdateDate();

		// Input stays off while the startup chain of list, news, banner and retry requests runs.
		allUIEnabled( false );
	}

	/// <summary>
	/// 更新
	/// </summary>
	protected override void UpdateScene()
	{
		// Each case runs once per frame. Cases that only break are waiting for a server callback,
		// a dialog delegate or EndSubSceneNotify to change phase.
		switch ( phase ) {
		case Phase.GetSummonList_e:
			// When the cached list is stale, post GetGachaList; phase++ moves to
			// WaitGetSummonList_e and gachaGetListDelegate moves on to GetGachaNews_e.
			if ( GachaList.IsNeedListUpdate ) {
				getGachaList();
				phase++;
				break;
			}
			else {
				// Cached path: a non-empty list gets the same id caching and badge update as a
				// fresh server response, without a request.
				infoList = GachaList.GetGachaList();
				if ( ( infoList != null ) && ( 0 < infoList.Length ) ) {

					// キャッシュガチャIDを更新
					cashGachaId();

					// 召喚バッジ更新
					ModeQuestMenu.mainMenu.updateBadgeNumber();

					phase = Phase.GetGachaNews_e;
					break;
				}
				else {
					// An empty or missing list pauses the scene and shows a dialog whose key makes
					// dialogDelegate exit to the quest menu.
					scenePause();

					sceneDialogBox( "GachaDataNotFound", dialogDelegate, DLG_KEY_GET_GACHA_LIST, string.Empty );
				}
			}
			break;
		case Phase.WaitGetSummonList_e:
			// API電文待ち中
			break;

		case Phase.GetGachaNews_e:
			// phase++ moves to WaitGetGachaNews_e. That phase is not left by the news callback but
			// by EndSubSceneNotify when the GetBanner sub-scene the callback starts has ended.
			getGachaNews();
			phase++;
			break;
		
		case Phase.WaitGetGachaNews_e:
			// API電文待ち中
			break;

		case Phase.GetRetrySummon_e:
			// リトライ召喚チェック開始
			startRetrySummon();
			// gachaRetryPostDelegate moves on to InitGachaTopicMonster_e whether or not a retry
			// summon is pending.
			phase = Phase.WaitGetRetrySummon_e;
			break;

		case Phase.WaitGetRetrySummon_e:
			// API電文待ち中
			break;

		case Phase.InitGachaTopicMonster_e:
			if (gachaSelect != null) {
				// The banner dictionary is handed over before the view is initialised, so list and
				// detail banners can use textures from the GetBanner step.
				gachaSelect.SetBannerList( gachaBannerDic );
				// A non-zero detailId, set by the info button, opens straight into that gacha's
				// detail instead of the list.
				if ( detailId > 0 ) {
					gachaSelect.InitGachaDetailSelect( detailId );
				}
				else {
					gachaSelect.InitGachaSelect();
				}
			}
			phase = Phase.WaitMoveSelectSummon_e;
			break;

		case Phase.WaitMoveSelectSummon_e:
			// 特定条件でダイアログが表示されている要素以外はもう操作待ち状態
			if ( ( 0 >= sceneDialogCount() ) && !IsServerAccess ) {
				if (gachaSelect != null) {
					easeInUI();
					setCommonViewVisible( true );
				}
				// The detail view is kept when a detail was requested, so after a list reload the
				// user comes back to the same detail.
				if ( detailId > 0 ) {
					phase = Phase.ShowSummonDetail_e;
				}
				else {
					phase = Phase.SelectSummon_e;
				}
			}
			break;

		case Phase.SelectSummon_e:
			// 操作待ち状態
			break;

		case Phase.ShowSummonDetail_e:
			// 操作待ち状態
			break;

		case Phase.SlotFull_e:
			// ダイアログ操作待ち
			break;

		case Phase.ConfirmSummon_e:
			// ダイアログ操作待ち
			break;

		case Phase.StartSummon_e:
			// Phase moves on before the request is posted, so the next frame is SummonExecute_e
			// and startSummon runs only once for this entry.
			phase = Phase.SummonExecute_e;

			if ( gachaSelect != null ) {
				gachaSelect.UnsetScrollView();
			}

			startSummon();
			break;

		case Phase.SummonExecute_e:
			// サモン中
			break;

		case Phase.StartNextRetrySummon_e:
			phase = Phase.NextRetrySummonExecute_e;

			if ( gachaSelect != null ) {
				gachaSelect.UnsetScrollView();
			}

			// Clearing monsDisp makes the next initDispResult build a new MonsterDisplay and hide
			// the ticker and menu again instead of reusing the previous result display.
			if (monsDisp != null) GameObject.Destroy(monsDisp.gameObject);
			monsDisp = null;

			hideRareStarAndStep();		// ここで星を消しておかないと、問題が発生する（サモン画面変わっても星が残ってしまう）
			// Ticker and menu were hidden by initDispResult for the result display; they are shown
			// again while the next retry summon runs.
			ticker.Hide = false;
			mainMenu.Hide = false;
			easeOutUI();

			// 次回分のリトライ召喚をリクエスト
			startNextRetrySummon();
			break;

		case Phase.NextRetrySummonExecute_e:
			// サモン中
			break;

		// getMonsterData sets WaitGetUserMonsterData_e straight away, so this case issues the
		// request only once.
		case Phase.WaitExecute_e:
			// ユーザーデータをサーバからも再取得
			getMonsterData();
			break;

		case Phase.WaitGetUserMonsterData_e:
			break;

		case Phase.WaitProduction_e:
			// 演出終了待ち
			if ( _summonShowTimeFinish ) {
				// The flag is set by onFinish. Paging restarts at the first result, e.g. a
				// ten-result summon is shown from index 0 to 9.
				_resultPage = 0;
				initDispResult();      // リザルト「表示」へ
				setWhiteFadeIn( 0.0f );
				// Overrides the DispResult_e that initDispResult just set. Because the phase was
				// still WaitProduction_e inside initDispResult, the MonsterFrame flags it turned
				// on were left on; SetMonsterFrameTokkouEnable_e turns them off one tick later.
				phase = Phase.SetMonsterFrameTokkouEnable_e;
			}
			break;
	
		case Phase.SetMonsterFrameTokkouEnable_e:
			MonsterFrame.EventEnabled = false;
			MonsterFrame.QuestEnabled = false;
			phase = Phase.DispResult_e;
			break;
		
		case Phase.DispResult_e:
			// Runs every frame while results are shown, because the rarity stars light one at a
			// time on a timer and the aura is requested only after the last star's animation
			// stops.
			dispResult();
			break;

		case Phase.CheckApiError_e:
			// UserApi情報取得完了を待つのみ、個別のエラーチェックなどは不要
			break;

		case Phase.FadeOut_e:
			// Reached only from checkDialogDelegate's No branch, which started the fade.
			if ( sceneIsFadeEnd() ) {
				// フェードアウト終了
				processingAfterFading();
			}
			break;

		case Phase.Return_e:
			// Set by the left title button while the list is shown.
			menuExit( new EndResult( (int)Result.toHome_e ) );
			break;
		}
	}

	/// <summary>
	/// 終了時処理
	/// </summary>
	protected override void DestroyScene()
	{
		// The base clean-up runs first, then this scene's own textures, stars and banners are
		// released.
		base.DestroyScene();

		// リソース削除
		if ( null != newsBanner ) {
			// The news banner texture came from the GetBanner result and is held only by this
			// field, so it is destroyed here.
			GameObject.Destroy( newsBanner );
			newsBanner = null;
		}

		// タイトルバーの演出をリセット
		titleBar.ButtonAnimationEnabled = true;
		// Undoes the blue, animated left button that initDispResult sets for retry results, so the
		// title bar is left in its plain state.
		titleBar.ButtonLeftAnimationEnabled = false;
		titleBar.SetLeftButtonColorRed();

		// 星アイコンの消去
		hideRareStarAndStep();

		// ガチャバナーの破棄
		destroyBanner();
		
		// マネージャの解放
		Bye();
	}

	/// <summary>
	/// シーン終了要求
	/// </summary>
	/// <returns></returns>
	public override bool Exit()
	{
		// Shows the common views again in case the scene exits while the show-time scene had them
		// hidden.
		setCommonViewVisible( true );

		return base.Exit();
	}

	/// <summary>
	/// タイトルバーのデリゲート
	/// </summary>
	/// <param name="buttonSide"></param>
	protected virtual bool titleButtonDelegate( MenuTitleBar.Button buttonSide )
	{
		// Becomes true only when a press was handled; the return value reports it and, when true,
		// assets are unloaded at the end.
		bool execute = false;
		
		switch ( buttonSide ) {
		case MenuTitleBar.Button.left_e:
			// On the list the left button leaves the mode; on a detail it goes back to the list by
			// clearing detailId and restarting the selection view.
			if ( phase == Phase.SelectSummon_e ) {
				phase = Phase.Return_e;
				execute = true;
			}
			else if ( phase == Phase.ShowSummonDetail_e ) {
				detailId = 0;
				phase = Phase.SelectSummon_e;
				gachaSelect.InitGachaSelect();
				gachaSelect.SelectStart();
				execute = true;
			}
			else if ( phase == Phase.DispResult_e ) {
				//--------------------------------------------------
				// リトライ付きのリザルトならリトライ確認ダイアログ
				if ( dispResultPhase == DispResultPhase.Retry_e ) {
					// On a result that still allows retries the left button is the retry button,
					// so it asks for confirmation instead of leaving.
					dispRetryDialog( RETRY_DLG_RETRY );
				}
				//--------------------------------------------------
				// 通常のリザルト画面なら、モンスター表示をやめて選択に戻る
				else {
					// Plain result: remove the star objects and the monster display, show the
					// selection view and reload the list from GetSummonList_e.
					hideRareStarAndStep();
					gachaSelect.setVisible(true);
					initHomeUILayout();
					phase = Phase.GetSummonList_e;
					execute = true;
				}
			}
			break;
		case MenuTitleBar.Button.right_e:
			// Right button on results: while the current page is before the last index, e.g. page
			// 3 of gachaList.Length 10, it advances one page; on the last page it either confirms
			// a retry gain or offers one more summon.
			if ( phase == Phase.DispResult_e ) {
				// 次のモンスターがあれば表示
				if ( _resultPage < _result.gachaList.Length - 1 ) {
					hideRareStarAndStep();
	
					_resultPage++;
					initDispResult();
					execute = true;
				}
				else {
					//--------------------------------------------------
					// リトライ付きのリザルトなら獲得確認ダイアログ
					if ( dispResultPhase == DispResultPhase.Retry_e ) {
						// Last page of a retry result: the right button asks to keep this result
						// through the gain dialog.
						dispRetryDialog( RETRY_DLG_GAIN );
					}
					else {
						hideRareStarAndStep();
						initHomeUILayout();
						// A step-up gacha returns its next step in nextGachaInfo, so one more
						// summon uses that step rather than the one just drawn.
						if ( _result.nextGachaInfo != null ) {
							selGachaInfo = _result.nextGachaInfo;
						}
						// Runs the same cost check and confirm dialog as tapping a gacha in the
						// list.
						if ( selectSummonClickCommon( DLG_KEY_TO_GET_LIST ) == false ) {
							return false;
						}
						execute = true;
					}
				}
			}
			break;
		default:
			// Any other button value is only logged and leaves execute false.
			Debug.LogError( "不明なタイトルボタンタイプ( " + buttonSide + " )を検出しました。" );
			break;
		}

		if ( execute ) {
			// Assets are unloaded after any handled press, since each of these moves to a
			// different screen state.
			Singleton<ResourceManager>.GetInstance().UnloadAssets();
		}
		return execute;
	}

	/// <summary>
	/// おうちの見た目初期化
	/// </summary>
	private void initHomeUILayout()
	{
		//--------------------------------------------------
		// おうち画面に戻ったのでモンスター表示を削除
		if ( monsDisp != null ) {
			// Leaving the result display, so the monster display is destroyed; a later
			// initDispResult will create a new one.
			GameObject.Destroy( monsDisp.gameObject );
			monsDisp = null;
		}

		//--------------------------------------------------
		// UI表示

		setCommonViewVisible( true );

		// Both title bar buttons are hidden and disabled while the selection view is shown.
		titleBar.SetButtonEnable( MenuTitleBar.Button.left_e, false );
		titleBar.SetButtonVisible( MenuTitleBar.Button.left_e, false );
		titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, false );
		titleBar.SetButtonVisible( MenuTitleBar.Button.right_e, false );
	}

	/// <summary>
	/// モンスター枠いっぱいダイアログ表示
	/// </summary>
	/// <returns>ダイアログ（dlg.Path == "MonsterFull"）</returns>
	/// <param name="key">Key.</param>
	private DialogBase createMonsterFullDialog( string key = null )
	{
		// slotOverDialogDelegate handles the choice. A key of DLG_KEY_TO_GET_LIST makes Cancel
		// reload the list; any other key returns to prePhase.
		DialogBase dlg = sceneDialogBox( "MonsterFull", slotOverDialogDelegate, key );

		if ( dlg != null ) {
			// prePhase and phase change only when the dialog actually opened, so a failed open
			// leaves the current phase untouched.
			prePhase = phase;
			phase = Phase.SlotFull_e;
		}
		return dlg;
	}

	/// <summary>
	/// ガチャ確認ダイアログ表示
	/// </summary>
	/// <param name="gachaInfoIn"></param>
	private bool confirmStartGacha( GachaList.Info gachaInfoIn )
	{
		// The out values below are filled by one of the three getGachaSetting methods chosen by
		// costType; for any other cost type they stay null and zero.
		string	dlgKey			= null;				// ダイアログの鍵
		string	message			= null;				// ダイアログに表示するメッセージ
		string	unitFormat		= null;				// 年季の単位部分
		uint	cost			= gachaInfoIn.cost;	// コスト
		uint	costType		= gachaInfoIn.costType;
		uint	havePoint		= 0;				// 現在チケット等の所持量
		DialogBase dlg			= null;				// 表示するダイアログ

		// The left button stays disabled while a dialog from this method is pending;
		// toSelectSummon turns it back on when the list is not reloaded.
		titleBar.SetButtonEnable( MenuTitleBar.Button.left_e, false );

		//----------------------------------------------------------------------
		// 割引の時は現在のガチャの割引後の料金にコストを補正
		//----------------------------------------------------------------------

		if ( gachaInfoIn.isDiscount == true ) {
			// With a discount the compared and displayed cost is the discounted one, e.g. cost 300
			// and discountCost 150 compare the user's points against 150.
			cost = (uint)gachaInfoIn.discountCost;
		}

		//----------------------------------------------------------------------
		// 在庫回数0
		//----------------------------------------------------------------------
		if ( selGachaInfo.userStockCount == 0 ) {
			// A stock count of zero on the selected gacha shows an out-of-stock dialog with no
			// key, so dialogDelegate's final branch returns to the selection view. Returning false
			// makes selectSummonClickCommon show the selection view again.
			sceneDialogBox( "errOutOfStock", dialogDelegate );
			prePhase = phase;
			phase = Phase.ConfirmSummon_e;
			return false;
		}

		// Cost type 0, 1 and 2 pick the message, unit format and current holding; the ticket
		// variant can leave dlgKey null when the ticket is unknown.
		switch ( costType ) {
		//======================================================================
		// 無料フレンドポイント
		//======================================================================
		case 0:
			getGachaSettingFreePoint( gachaInfoIn, out dlgKey, out message, out unitFormat, out havePoint );
			break;

		//======================================================================
		// 有料クリスタミノ
		//======================================================================
		case 1:
			getGachaSettingPaidPoint( gachaInfoIn, out dlgKey, out message, out unitFormat, out havePoint );
			break;

		//======================================================================
		// お年季
		//======================================================================
		case 2:
			getGachaSettingTicket( gachaInfoIn, out dlgKey, out message, out unitFormat, out havePoint );
			break;
		}

		//======================================================================
		// ポイントの不足
		//======================================================================
		if ( havePoint < cost ) {
			// Not enough points, e.g. cost 50 with 30 held: a shortage dialog replaces the confirm
			// dialog, chosen by cost type.
			switch ( costType ) {
			case 0:		// 無料フレンドポイント
				dlg = sceneDialogBox( "FriendGachaShort", confirmDialogDelegate, null, string.Empty );
				break;
			
			case 1:		// 有料クリスタミノ
				// Paid gachas use different shortage dialogs for a single draw and for multiple
				// draws; both route to gachaShortDialogDelegate, which can open the shop.
				if ( gachaInfoIn.dischargeNumber == 1 ) {
					dlg = sceneDialogBox( "RareGachaShort", gachaShortDialogDelegate );
				}
				else {
					dlg = sceneDialogBox( "TenGachaShort", gachaShortDialogDelegate );
				}
				break;
			
			case 2:		// お年季
				dlg = sceneDialogBox( "TicketGachaShort", confirmDialogDelegate, null, string.Empty );
				break;
			}
		}
		//======================================================================
		// 購入確認
		//======================================================================
		else {
			// A null dlgKey, which happens when the ticket lookup failed or the cost type is
			// unknown, leaves dlg null.
			if ( dlgKey != null ) {
				dlg = sceneDialogBox( dlgKey, confirmDialogDelegate );
			}
		}

		//======================================================================
		if ( dlg == null ) {
			// No dialog could be shown, so the list is marked for reload and toSelectSummon goes
			// back to GetSummonList_e.
			isNeedReloadList = true;
			toSelectSummon();
			return false;
		}

		// おすすめガチャスクロールビューの無効化
		if ( gachaSelect != null ) {
			// The selection view stops taking taps while a confirm or shortage dialog is open.
			gachaSelect.SetSelectUIEnable( false );
		}

		// タイトルにガチャ名表示
		dlg.AddOptionTextToTitle( new string[] { LocalizedData.GetText( 800, gachaInfoIn.name ) } );

		// コストとかの表示
		AdditionalGacha ag = dlg.CreateAdditionalControl<AdditionalGacha>();
		// Unit format, cost, holding and message are copied into the dialog's added control, which
		// shows them in the dialog body.
		ag.UnitFormat	= unitFormat;
		ag.Cost			= cost;
		ag.Have			= havePoint;
		ag.Message		= message;

		if ( gachaInfoIn.isDiscount == true ) {
			// Both the original and the discounted cost go to the control, and the message shows
			// the remaining discount count, if any, plus a cost-before-and-after line.
			ag.setDiscountValue( gachaInfoIn.cost, (uint)gachaInfoIn.discountCost );

			// ディスカウント表示
			string discountMessage = string.Empty;

			// ユーザ所持割引額の表示
			if ( gachaInfoIn.discountUserCount > 0 ) {
				discountMessage += string.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "salesSystemMessWithDiscountCount" ), gachaInfoIn.discountUserCount );
			}

			// A → B
			discountMessage += string.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "salesSystemMessWithDiscountCostWithCost" ), gachaInfoIn.GetCostWithUnit( false ), gachaInfoIn.GetCostWithUnit( true ) );

			ag.DisscountMessage = discountMessage;
		}
		// 割引はないけど、割引所持回数はある
		else if ( gachaInfoIn.userStockCount > 0 ) {
			// Without a discount, a positive remaining stock count is still shown in the discount
			// message slot.
			ag.DisscountMessage = string.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "salesSystemMessWithDiscountStock" ), gachaInfoIn.userStockCount );
		}

		// ステップアップ情報を入れておく
		if ( gachaInfoIn.stepGroup != null ) {
			// Step-up gachas also show their step number and limit date.
			ag.setStepInfo( gachaInfoIn.stepNumber, gachaInfoIn.limitDate );
		}

		// The confirming phase remembers the previous one; toSelectSummon and slot-full Cancel
		// return to prePhase.
		prePhase = phase;
		phase = Phase.ConfirmSummon_e;

		return true;
	}

	/// <summary>
	/// 無料フレンドポイントのガチャ設定を獲得する
	/// </summary>
	/// <param name="info">情報</param>
	/// <param name="dlgKey">使用するメッセージの鍵（Dlg_Object_MessageBox.xlsxから）</param>
	/// <param name="message">ダイアログに表示するメッセージ</param>
	/// <param name="unitFormat">年季の単位部分</param>
	/// <param name="havePoint">現在チケット等の所持量</param>
	private void getGachaSettingFreePoint( GachaList.Info info, out string dlgKey, out string message, out string unitFormat, out uint havePoint )
	{
		// Single-draw and multi-draw gachas share the dialog key; only the message format differs.
		// With retries the retry limit is {0} and the count {1}; without retries the count is {0}.
		if ( info.dischargeNumber == 1 ) {		// 単発時
			dlgKey = "FriendGacha";
			if ( info.maxRetryCount > 0 ) {
				// {0}=リトライ回数上限
				message = string.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "friendGachaMessageRetry" ), info.maxRetryCount );
			}
			else {
				message = string.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "friendGachaMessage" ) );
			}
		}
		else {									// その他
			dlgKey = "FriendGacha";
			// {0}=リトライ回数上限, {1}=件数
			if ( info.maxRetryCount > 0 ) {
				message = string.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "friendGachaMessageWithCountRetry" ), info.maxRetryCount, info.dischargeNumber );
			}
			else {
				message = string.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "friendGachaMessageWithCount" ), info.dischargeNumber);
			}
		}
		// 単位書式
		unitFormat		= TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "gachaPointUnitFormatWithCost" );
		// Free points are compared against the cost in confirmStartGacha.
		havePoint		= UserData.info.freePoint;
	}

	/// <summary>
	/// 有料クリスタミノのガチャ設定を獲得する
	/// </summary>
	/// <param name="info">情報</param>
	/// <param name="dlgKey">使用するメッセージの鍵（Dlg_Object_MessageBox.xlsxから）</param>
	/// <param name="message">ダイアログに表示するメッセージ</param>
	/// <param name="unitFormat">年季の単位部分</param>
	/// <param name="havePoint">現在チケット等の所持量</param>
	private void getGachaSettingPaidPoint( GachaList.Info info, out string dlgKey, out string message, out string unitFormat, out uint havePoint )
	{
		// Single and multiple draws use different dialogs here. The message shows info.cost, the
		// undiscounted cost; the discounted figure is shown separately by confirmStartGacha.
		if ( info.dischargeNumber == 1 ) {		// 単発時
			dlgKey = "RareGacha";
			// {0}=かかるコスト, {1}=リトライ回数上限
			if ( info.maxRetryCount > 0 ) {
				message = string.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "rareGachaMessageWithCostRetry" ), info.cost, info.maxRetryCount );
			}
			else {
				message = string.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "rareGachaMessageWithCost" ), info.cost );
			}
		}
		else {									// その他
			dlgKey = "TenGacha";
			// {0}=かかるコスト, {1}=リトライ回数上限, {2}=件数
			if ( info.maxRetryCount > 0 ) {
				message = string.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "rareGachaMessageWithCostWithCountRetry" ), info.cost, info.maxRetryCount, info.dischargeNumber );
			}
			else {
				message = string.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "rareGachaMessageWithCostWithCount" ), info.cost, info.dischargeNumber );
			}
		}

		// 単位書式
		unitFormat		= TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "gachaCrystalMinoUnitFormatWithCost" );
		// The clipped paid point value is what the cost is compared against.
		havePoint		= UserData.ClippedPaidPoint;
	}

	/// <summary>
	/// お年季のガチャ設定を獲得する
	/// </summary>
	/// <param name="info">情報</param>
	/// <param name="dlgKey">使用するメッセージの鍵（Dlg_Object_MessageBox.xlsxから）</param>
	/// <param name="message">ダイアログに表示するメッセージ</param>
	/// <param name="unitFormat">年季の単位部分</param>
	/// <param name="havePoint">現在チケット等の所持量</param>
	private void getGachaSettingTicket( GachaList.Info info, out string dlgKey, out string message, out string unitFormat, out uint havePoint )
	{
		// お年季
		Gacha.Ticket ticket	= GachaList.GetGachaTicket( info.ticketId );

		// The outs are set first because a missing ticket returns early, and C# requires every out
		// to be assigned; the null dlgKey then makes confirmStartGacha reload the list.
		dlgKey	= null;
		message	= null;
		unitFormat	= null;
		havePoint = 0;

		// チケットが見つかんないのでエラー処理
		if ( ticket == null ) {
			Debug.LogError( "ticket not found [ ticketId:{0} ]", info.ticketId );
			return;
		}
		
		string		msgKey;
		string		msgFormat;

		if ( info.dischargeNumber == 1 ) {		// 単発時
			dlgKey = "TicketGacha";
			// The first key is built from the ticket's nameId and the generic text key is passed
			// as the second argument of getStringWithEnumWithKeyPriority.
			msgKey = string.Format( "{0}GachaMessageWithName", ticket.nameId );
			if ( info.maxRetryCount > 0 ) {
				msgFormat = TxtLib.getStringWithEnumWithKeyPriority( TxtLib.Lib.GachaMenuLib, msgKey, "ticketGachaMessageWithNameRetry" );
			}
			else {
				msgFormat = TxtLib.getStringWithEnumWithKeyPriority( TxtLib.Lib.GachaMenuLib, msgKey, "ticketGachaMessageWithName" );
			}
		}
		else {									// その他
			dlgKey = "TicketGacha";
			msgKey = string.Format( "{0}GachaMessageWithNameWithCount", ticket.nameId );
			if ( info.maxRetryCount > 0 ) {
				msgFormat = TxtLib.getStringWithEnumWithKeyPriority( TxtLib.Lib.GachaMenuLib, msgKey, "ticketGachaMessageWithNameWithCountRetry" );
			}
			else {
				msgFormat = TxtLib.getStringWithEnumWithKeyPriority( TxtLib.Lib.GachaMenuLib, msgKey, "ticketGachaMessageWithNameWithCount" );
			}
		}
		// Format arguments: ticket name as {0}, then with retries the retry limit as {1} and the
		// count as {2}; without retries the count is {1}.
		if ( info.maxRetryCount > 0 ) {
			message = string.Format( msgFormat, ticket.Name, info.maxRetryCount, info.dischargeNumber );
		}
		else {
			message = string.Format( msgFormat, ticket.Name, info.dischargeNumber );
		}
		
		unitFormat	= ticket.UnitFormat;
		// A negative ticket stock is treated as zero so the cast to uint cannot wrap to a large
		// holding.
		havePoint	= (uint)( ( 0 <= ticket.stockCount ) ? ticket.stockCount : 0 ); 
	}

	/// <summary>
	/// ガチャ選択デリゲート (おすすめガチャ)
	/// </summary>
	/// <param name="gachaInfo"></param>
	/// <returns></returns>
	private bool selectSummonClick( GachaList.Info gachaInfo )
	{
		// selGachaInfo is overwritten even when the argument is null; the false return then
		// reports the tap as not handled.
		selGachaInfo = gachaInfo;

		// gachaInfoがnull
		if ( selGachaInfo == null ) {
			return false;
		}
		//--------------------------------------------------
		// 星を出していたら残ってしまうオブジェクトを削除
		if ( monsDisp != null ) {
			// A monster display left over from a previous result is destroyed before the confirm
			// flow starts.
			GameObject.Destroy( monsDisp.gameObject );
			monsDisp = null;
		}
		//------------------------------

		if ( selectSummonClickCommon( null ) == false ) {
			return true;
		}

		// The OK sound plays after the confirm flow, since selectSummonClickCommon returns true in
		// every case.
		SoundManager.PlaySE( SoundManager.SEID.ok_e );

		return true;
	}

	/// <summary>
	/// ガチャ選択デリゲート (バナー版おすすめガチャ)
	/// </summary>
	/// <param name="gachaInfo"></param>
	/// <returns></returns>
	private bool selectBannerClick( GachaList.Info gachaInfo )
	{
		// Banner taps skip the confirm dialog and go straight to the list of monsters that can be
		// drawn, fetched by the startGetSummonDrawList coroutine.
		selGachaInfo = gachaInfo;

		// gachaInfoがnull
		if ( selGachaInfo == null ) {
			return false;
		}
		//--------------------------------------------------
		// 星を出していたら残ってしまうオブジェクトを削除
		if ( monsDisp != null ) {
			GameObject.Destroy( monsDisp.gameObject );
			monsDisp = null;
		}
		//------------------------------
		easeOutUI();

		// API経由で抽選対象の一覧を取得
		StartCoroutine( "startGetSummonDrawList" );
		
		return true;
	}

	/// <summary>
	/// ガチャ詳細ボタンデリゲート
	/// </summary>
	/// <param name="id"></param>
	private void selectIButtonClick( uint id )
	{
		// UpdateScene does nothing in ShowSummonDetail_e; the detail stays until the left title
		// button or a tab press clears detailId.
		detailId = id;
		phase = Phase.ShowSummonDetail_e;
	}

	/// <summary>
	/// タブボタンデリゲート
	/// </summary>
	private void selectTabButtonClick()
	{
		// Tab presses always drop any detail and restart the plain list view.
		detailId = 0;
		phase = Phase.SelectSummon_e;
		gachaSelect.InitGachaSelect();
		gachaSelect.SelectStart();
	}

	/// <summary>
	/// ガチャ選択デリゲートの共通処理
	/// </summary>
	/// <param name="dlgKey"></param>
	private bool selectSummonClickCommon( string dlgKey )
	{
		// Picks the show-time type from cost type and draw count, e.g. cost type 1 with
		// dischargeNumber 10 gives RareGacha10_e and with 1 gives RareGacha_e. Unknown cost types
		// log an error and fall back to the single friend type.
		switch ( selGachaInfo.costType ) {
		//--------------------------------------------------
		// 無料フレンドポイント
		case 0:
			_gachaType = ( selGachaInfo.dischargeNumber != 1 ) ? SummonShowTime2.GachaType.FriendGacha10_e : SummonShowTime2.GachaType.FriendGacha_e;
			break;

		//--------------------------------------------------
		// 有料クリスタミノ
		case 1:
			_gachaType = ( selGachaInfo.dischargeNumber != 1 ) ? SummonShowTime2.GachaType.RareGacha10_e : SummonShowTime2.GachaType.RareGacha_e;
			break;

		//--------------------------------------------------
		// お年季
		case 2:
			_gachaType = ( selGachaInfo.dischargeNumber != 1 ) ? SummonShowTime2.GachaType.TicketGacha10_e : SummonShowTime2.GachaType.TicketGacha_e;
			break;

		//--------------------------------------------------
		default:
			Debug.LogError( "unknown cost type [ gachaId:{0}, costType:{1} ]", selGachaInfo.gachaId, selGachaInfo.costType );
			_gachaType = SummonShowTime2.GachaType.FriendGacha_e;
			break;
		}

		// When no confirm dialog was opened, the selection view is made visible and selectable
		// again.
		if ( confirmStartGacha( selGachaInfo ) == false ) {
			easeInUI();
		}

		return true;
	}

	/// <summary>
	/// 確認ダイアログデリゲート
	/// </summary>
	/// <param name="instance"></param>
	/// <param name="key"></param>
	/// <param name="idx"></param>
	private void confirmDialogDelegate( DialogBoxBase instance, string key, int idx )
	{
		// キャンセル対応
		if ( idx == 0 ) {
			// サモン画面に戻る
			toSelectSummon();
		}
		else if ( idx == 1 ) {
			// API経由で抽選対象の一覧を取得
			easeOutUI();
			// Button 1 opens the list of monsters that can be drawn for this gacha instead of
			// summoning.
			StartCoroutine( "startGetSummonDrawList" );
		}
		else {
			// Any other button starts the summon: the dialog's own sound is muted so only the
			// decide sound plays, and phase StartSummon_e hands the request to UpdateScene.
			instance.IsPlaySE = false;
			easeOutUI();
			SoundManager.PlaySE( SoundManager.SEID.decide_e );

			// サモン開始連打対策
			phase = Phase.StartSummon_e;
		}
	}

	/// <summary>
	/// サモン抽選対象リストを取得
	/// </summary>
	/// <returns>The get summon drop list.</returns>
	IEnumerator startGetSummonDrawList()
	{
		// Polls every 0.05 seconds until the dialog that triggered this closes, so the request and
		// the sub-scene start only once no dialog is open.
		while ( sceneDialogCount() >= 1 ) {
			yield return new WaitForSeconds( 0.05f );
		}
		// Input stays off and the server access state is entered until gachaDrawListPostDelegate
		// runs.
		allUIEnabled( false );
		sceneEnterServerAccess();
		
		// The callback is rebound on the shared packet before InitPacket and the parameters, as
		// every request in this class does.
		packet.Delegate			= gachaDrawListPostDelegate;
		packet.DelegateResult	= null;
		packet.InitPacket();
		
		packet.SetParam("gacha_id", selGachaInfo.gachaId);

		packet.post("GetGachaDrawList", false, false);
	}
	
	/// <summary>
	/// サモン候補リストを取得したあとの処理
	/// </summary>
	/// <param name="resultCode">Result code.</param>
	/// <param name="result_data">Result data.</param>
	void gachaDrawListPostDelegate( PacketBase.Result resultCode, string result_data )
	{
		// Server access ends on every result code, before the switch.
		sceneExitServerAccess();
		switch (resultCode) {
		case PacketBase.Result.success_e:	//成功
			allUIEnabled( true );
			
			// 抽選対象リストをデコード
			GachaDrawList	dmList		= packet.Server.JsonDecode<GachaDrawList>( result_data );
			// The selection view's scroll view is released before the draw list sub-scene is
			// entered on top of this scene.
			gachaSelect.UnsetScrollView();
			
			// 抽選対象リスト画面へ
			SummonDrawMonsterList.DrawMonsterParam param = new SummonDrawMonsterList.DrawMonsterParam();
			param.drawList = dmList.drawList;
			param.gachaInfo = selGachaInfo;
			// When the draw list sub-scene ends, EndSubSceneNotify restores the title bar and
			// returns to the list or a reload.
			entrySubScene<SummonDrawMonsterList>( new SummonDrawMonsterList.InParam( getIO<Param>(), param ) );
			break;
		
		case PacketBase.Result.data_not_found_e:
			// The data_not_found_e dialog key makes dialogDelegate only turn input back on.
			sceneDialogBox( "GachaDrawDataNotFound", dialogDelegate, DLG_KEY_DRAW_NOT_FOUND, string.Empty );
			break;
		
		default:
			entrySubScene<NetworkErrorHandler>( packet );
			break;
		}
	}

	/// <summary>
	/// スロットオーバー、ダイアログ
	/// </summary>
	/// <param name="instance"></param>
	/// <param name="key"></param>
	/// <param name="idx"></param>
	private void slotOverDialogDelegate( DialogBoxBase instance, string key, int idx )
	{
		// Button 0 cancels and resumes the scene; buttons 1, 2 and 3 leave the mode for selling,
		// combining or slot expansion.
		switch ( idx ) {
		case 0:		// Cancel
			// Cancel after a slot-full response from the summon API reloads the list; cancel from
			// any other caller returns to the phase saved in prePhase.
			if ( !string.IsNullOrEmpty( key ) && ( key == DLG_KEY_TO_GET_LIST ) ) {
				phase = Phase.GetSummonList_e;
			}
			else {
				phase = prePhase;
			}
			// The scene is resumed and input turned back on after Cancel.
			sceneResume();
			allUIEnabled( true );
			break;

		case 1:
			menuExit( new EndResult( (int)Result.toSell_e ) );
			break;

		case 2:
			menuExit( new EndResult( (int)Result.toCombine_e ) );
			break;

		case 3:
			menuExit( new EndResult( (int)Result.toSlotExtend_e ) );
			break;
		}
	}

	/// <summary>
	/// ガチャ ポイント不足ダイアログ
	/// </summary>
	/// <param name="instance"></param>
	/// <param name="key"></param>
	/// <param name="idx"></param>
	private void gachaShortDialogDelegate( DialogBoxBase instance, string key, int idx )
	{
		// キャンセル対応
		if ( idx == 0 ) {
			// サモン画面に戻る
			toSelectSummon();
		}
		else if ( idx == 1 ) {
			// 抽選対象リストへ
			easeOutUI();
			// Button 1 on a shortage dialog opens the draw list, like the confirm dialog's button
			// 1.
			StartCoroutine( "startGetSummonDrawList" );
		}
		else {
			// Any button other than 0 and 1 leaves the mode for the shop.
			menuExit( new EndResult( (int)Result.toShop_e ) );
		}
	}

	/// <summary>
	/// Dispatches on the key given when the dialog was opened; idx is the pressed button, whose
	/// meaning depends on the dialog. Dialogs opened with no key, or with one not listed, reach the
	/// final else and return to the selection view.
	/// </summary>
	private void dialogDelegate( DialogBoxBase instance, string key, int idx )
	{
		if ( key == DLG_KEY_GET_USER_DATA ) {
			// ポイントなど、ユーザデータ再取得
			GetUserData.Param param = new GetUserData.Param();
			// After a cost shortage response the user data is fetched again; phase CheckApiError_e
			// waits until EndSubSceneNotify sees GetUserData finish.
			param.AddRequest( GetUserData.Request.UserData_e );
			entrySubScene<GetUserData>( param );

			phase = Phase.CheckApiError_e;
		}
		else if ( key == DLG_KEY_GACHA_NEWS ) {
			// The news dialog closed, so its banner control is dropped; EndSubSceneNotify skips
			// assigning the news texture when this is null.
			gachaBanner = null;
		}
		else if ( key == DLG_KEY_GET_GIFT ) {
			// Button 1 on the reward dialog leaves for mail; the monster display's controls,
			// turned off while the dialog was up, are turned back on.
			if ( idx == 1 ) {
				// メール
				menuExit( new EndResult( (int)Result.toMail_e ) );
			}
			
			if ( monsDisp != null ) {
				monsDisp.IsControlEnabled = true;
			}
		}
		else if ( key == DLG_KEY_GET_GIFT_RETRY ) {
			if ( monsDisp != null ) {
				monsDisp.IsControlEnabled = true;
			}
		}
		else if ( key == DLG_KEY_GET_GACHA_LIST ) {
			// クエストへ
			menuExit( new EndResult( (int)Result.toQuest_e ) );
		}
		else if ( key == DLG_KEY_INVALID_TERM ) {
			// An expired term or step means the chosen gacha no longer exists as shown, so detail
			// mode is dropped and the list is fetched again from the server.
			easeInUI();
			// 期間切れの場合はガチャリスト再取得
			detailId = 0;
			getGachaList();
		}
		else if ( key == DLG_KEY_INVALID_STEP ) {
			easeInUI();
			// ステップ切れの場合はガチャリスト再取得
			detailId = 0;
			getGachaList();
		}
		//--------------------------------------------------
		// はい、いいえ
		//--------------------------------------------------
		else if ( key == DLG_KEY_RETRY_GAIN ) {
			// Retry-or-gain dialog: button 1 keeps the current result through SelectRetryGacha;
			// any other button asks for the next retry through the StartNextRetrySummon_e phase.
			instance.IsPlaySE = false;
			SoundManager.PlaySE( SoundManager.SEID.decide_e );

			// 獲得
			if ( idx == 1 ) {
				startSelectRetrySummon();
			}
			// リトライ
			else {
				phase = Phase.StartNextRetrySummon_e;	// リトライサモン開始（連打対策）
			}
		}
		//--------------------------------------------------
		// OKのみ
		//--------------------------------------------------
		else if ( key == DLG_KEY_RETRY_GAIN_LAST ) {
			// Last-retry dialog only has OK, which keeps the current result.
			instance.IsPlaySE = false;
			SoundManager.PlaySE( SoundManager.SEID.decide_e );

			// ダイアログのOK
			startSelectRetrySummon();
		}
		//--------------------------------------------------
		else if ( key == DLG_KEY_RETRY ) {
			//--------------------------------------------------
			// はい
			if ( idx == 1 ) {
				// Retry confirm yes starts the next retry; no only turns input back on, which
				// dispRetryDialog had turned off.
				instance.IsPlaySE = false;
				SoundManager.PlaySE( SoundManager.SEID.decide_e );

				phase = Phase.StartNextRetrySummon_e;	// リトライサモン開始（連打対策）
			}
			//--------------------------------------------------
			// いいえ
			else {
				allUIEnabled( true );
			}
		}
		//--------------------------------------------------
		else if ( key == DLG_KEY_GAIN ) {
			//--------------------------------------------------
			// はい
			if ( idx == 1 ) {
				// Gain confirm yes fixes the result; no only turns input back on.
				instance.IsPlaySE = false;
				SoundManager.PlaySE( SoundManager.SEID.decide_e );

				// ダイアログのはい（画面から選択）
				startSelectRetrySummon();
			}
			//--------------------------------------------------
			// いいえ
			else {
				allUIEnabled( true );
			}
		}
		//--------------------------------------------------
		// OKのみ
		//--------------------------------------------------
		else if ( key == DLG_KEY_GAIN_LAST ) {
			// Last gain dialog only has OK, which fixes the result.
			instance.IsPlaySE = false;
			SoundManager.PlaySE( SoundManager.SEID.decide_e );

			// ダイアログのOK（画面から選択）
			startSelectRetrySummon();
		}
		//--------------------------------------------------
		// リトライできない場合は、表示を戻してガチャリストを再取得
		else if ( key == DLG_KEY_NO_RETRY ) {
			// When no retry is possible or the counts no longer match, the result display is
			// cleared, the title bar reset and the list fetched again.
			hideRareStarAndStep();
			initHomeUILayout();
			titleBar.SetLeftButtonColorRed();
			titleBar.ButtonLeftAnimationEnabled = false;
			getGachaList();
		}
		else if ( key == DLG_KEY_MISMATCH_COUNT ) {
			hideRareStarAndStep();
			initHomeUILayout();
			titleBar.SetLeftButtonColorRed();
			titleBar.ButtonLeftAnimationEnabled = false;
			getGachaList();
		}
		else if ( key == DLG_KEY_DRAW_NOT_FOUND )
		{
			// The draw list could not be found; input is turned back on and the phase left as it
			// was.
			allUIEnabled( true );
		}
		else {

			//--------------------------------------------------
			// 星を出していたら残ってしまうオブジェクトを削除
			if ( monsDisp != null ) {
				// Fallback for keyless dialogs such as out of stock or shortage of the needed
				// point: the monster display is exited, input turned back on and the selection
				// view restored.
				monsDisp.Exit();
				monsDisp = null;
			}
			//------------------------------

			titleBar.SetButtonVisible( false, false );
			allUIEnabled( true );

			// toSelectSummon reloads the list when isNeedReloadList is set, otherwise it returns
			// to prePhase.
			toSelectSummon();
		}
	}

	//--------------------------------------------------
	// あかるみのかのうせいありありのため
	// できるだけ共通化して対処

	/// <summary>
	/// サモンリスト取得API電文レスポンス
	/// </summary>
	/// <param name="resultCode">API結果</param>
	/// <param name="result_data">API受信データ</param>
	void gachaGetListDelegate( PacketBase.Result resultCode, string result_data )
	{
		// Server access ends first; the reload flag is cleared and the summon badge's new mark
		// removed after the switch, whatever the result.
		sceneExitServerAccess();
		switch ( resultCode ) {
		//--------------------------------------------------
		case PacketBase.Result.success_e:
			// The decoded list replaces the GachaList data and is saved to the cache, so the next
			// entry can use the cached path in GetSummonList_e.
			GachaList.Data data = packet.Server.JsonDecode<GachaList.Data>( result_data );
			GachaList.InitData( data );
			GachaList.Save();	// キャッシュに保存

			// データがnull
			if ( ( data.gachaList == null ) || ( 0 >= data.gachaList.Length ) ) {
				// A successful response with no gachas shows the same dialog as an empty cache,
				// whose key exits to the quest menu.
				sceneDialogBox( "GachaDataNotFound", dialogDelegate, DLG_KEY_GET_GACHA_LIST, string.Empty );
			}
			else {
				// Same steps as the cached path in UpdateScene: keep infoList, update the id cache
				// and the badge, then fetch news.
				infoList = GachaList.GetGachaList();

				// キャッシュガチャIDを更新
				cashGachaId();

				// 召喚バッジ更新
				ModeQuestMenu.mainMenu.updateBadgeNumber();

				phase = Phase.GetGachaNews_e;
			}
			break;

		//--------------------------------------------------
		case PacketBase.Result.same_version_e:
			//--------------------------------------------------
			infoList = GachaList.GetGachaList();

			// キャッシュガチャIDを更新
			cashGachaId();

			// same_version_e means the cached list is current, so it is reused without decoding.
			phase = Phase.GetGachaNews_e;
			break;
			
		//--------------------------------------------------
		default:
			// Other results hand the packet to NetworkErrorHandler; EndSubSceneNotify picks the
			// next phase from its end code.
			entrySubScene<NetworkErrorHandler>( packet );
			break;
		}

		// Cleared on every outcome, so the next toSelectSummon does not reload again unless a
		// summon sets the flag.
		isNeedReloadList = false;

		// 召喚バッジ消去
		ModeQuestMenu.mainMenu.setBadgeNew( MainMenu.Button.button_gacha, false );
	}

	/// <summary>
	/// ガチャバナーリクエスト
	/// </summary>
	/// <param name="newsURL">お知らせバナーURL</param>
	private void requestBanner( string newsURL )
	{
		// リクエストするバナーファイル名を格納したリスト
		List<string> requestFilelist = new List<string>();

		// リクエストリストに追加
		if ( string.IsNullOrEmpty( newsURL ) == false ) {
			// The news banner URL, when present, is requested along with every list and detail
			// banner file name.
			requestFilelist.Add( newsURL );
		}
		// Kept even when null; EndSubSceneNotify looks the news texture up by this name and skips
		// the lookup when it is empty.
		newsBannerURL = newsURL;

		// Old banner textures are destroyed only when a list exists to replace them.
		if (( infoList != null ) && (0 < infoList.Length) ) {
			for ( int loop = 0; loop < infoList.Length; loop++ ) {
				// バナー画像を追加
				if ( string.IsNullOrEmpty( infoList[ loop ].bannerImageFile ) == false ) {
					string bannerImageFileName = infoList[ loop ].bannerImageFile;
					requestFilelist.Add( bannerImageFileName );
				}
				// 詳細バナー画像を追加
				if ( string.IsNullOrEmpty( infoList[ loop ].bannerDetailImageFile ) == false ) {
					string bannerDetailImageFileName = infoList[ loop ].bannerDetailImageFile;
					requestFilelist.Add( bannerDetailImageFileName );
				}
			}

			// ガチャバナー破棄
			destroyBanner();
		}

		// ガチャバナーリクエスト
		GetBanner.Param banner		= new GetBanner.Param();
		banner.filenames			= requestFilelist.ToArray();
		// When GetBanner ends, EndSubSceneNotify moves WaitGetGachaNews_e on to GetRetrySummon_e
		// and stores the textures, so this request is what lets startup continue.
		entrySubScene<GetBanner>( banner );
	}

	/// <summary>
	/// ガチャニュース取得処理
	/// </summary>
	/// <param name="resultCode"></param>
	/// <param name="result_data"></param>
	void gachaGetNewsDelegate( PacketBase.Result resultCode, string result_data )
	{
		sceneExitServerAccess();
		switch ( resultCode ) {
		//--------------------------------------------------
		case PacketBase.Result.success_e:
			// The news id is stored in UserData and sent back as news_ids by the next
			// getGachaNews.
			news = packet.Server.JsonDecode< GachaNewsEx >( result_data );
			news.Convert();
			UserData._gachaNewsId = news.NewsId;

			// バナー取得
			requestBanner( news.Url );

			// お知らせ表示
			DialogBase dlg = sceneDialogBox( DLG_KEY_GACHA_NEWS, dialogDelegate, DLG_KEY_GACHA_NEWS, news.Message );
			// The news dialog shows the message; the added banner control receives the texture
			// once GetBanner returns.
			dlg.SetClipRange( 0, GACHA_NEWS_CLIP_Y, 0, GACHA_NEWS_CLIP_H );

			gachaBanner = dlg.CreateAdditionalControl< AdditionalGachaBanner >();
			break;

		//--------------------------------------------------
		case PacketBase.Result.same_version_e:
		// No new news is not an error: banners are still requested with no news URL so list
		// banners load and the phase chain continues.
		case PacketBase.Result.no_update_e:
		case PacketBase.Result.no_message_e:
			// バナーがあったら、バナー取得
			requestBanner( null );
			break;

		//--------------------------------------------------
		default:
			// On an error no banner request is made, so startup stays in WaitGetGachaNews_e until
			// NetworkErrorHandler ends and EndSubSceneNotify sets a new phase.
			entrySubScene<NetworkErrorHandler>( packet );
			break;
		}
	}
	
	/// <summary>
	/// ガチャ結果取得処理
	/// </summary>
	/// <param name="resultCode"></param>
	/// <param name="result_data"></param>
	void gachaPostDelegate( PacketBase.Result resultCode, string result_data )
	{
		// Any response to a summon marks the list for reload, since stock, discount or step counts
		// may have changed on the server.
		sceneExitServerAccess();
		isNeedReloadList = true;

		switch ( resultCode ) {
		//----------------------------------------------------------------------
		// ポイントが足りないので、ダイアログ出して終わる
		case PacketBase.Result.cost_short_e:
		{
			// コストタイプ別
			switch ( selGachaInfo.costType ) {
			// Shortage responses open a dialog whose key makes dialogDelegate fetch the user data
			// again; the ticket variant also passes the ticket name to the dialog.
			case 0: sceneDialogBox( "errShortageFriendPoint", dialogDelegate, DLG_KEY_GET_USER_DATA, string.Empty ); break;
			case 1: sceneDialogBox( "errShortageMino", dialogDelegate, DLG_KEY_GET_USER_DATA, string.Empty ); break;
			case 2: sceneDialogBox( "errShortageTicket", dialogDelegate, DLG_KEY_GET_USER_DATA, selGachaInfo.TicketName, string.Empty ); break;
			default:
				Debug.LogError( "unknown cost type [ id:{0}, costType:{1} ]", selGachaInfo.gachaId, selGachaInfo.costType );
				break;
			}
		}
			break;
	
		//--------------------------------------------------
		// スロットがいっぱい
		case PacketBase.Result.space_short_e:
			// A full monster box uses DLG_KEY_TO_GET_LIST, so cancelling reloads the list instead
			// of returning to the confirm phase.
			createMonsterFullDialog( DLG_KEY_TO_GET_LIST );
			break;

		//--------------------------------------------------
		// 在庫切れ
		case PacketBase.Result.out_of_stock_e:
			// Out of stock uses no key, so closing the dialog returns to the selection view
			// through dialogDelegate's final branch.
			sceneDialogBox( "errOutOfStock", dialogDelegate );
			break;

		//--------------------------------------------------
		// 選択していたガチャの期間期限切れ
		case PacketBase.Result.invalid_term_e:
			// Expired term and expired step open dialogs whose keys make dialogDelegate drop
			// detail mode and fetch the list again.
			sceneDialogBox( "errMesGachaInvalidTerm", dialogDelegate, DLG_KEY_INVALID_TERM, string.Empty );
			break;

		//--------------------------------------------------
		// 選択していたガチャのSTEP番号期限切れ
		case PacketBase.Result.invalid_step_e:
			sceneDialogBox( "errMesGachaInvalidStep", dialogDelegate, DLG_KEY_INVALID_STEP, string.Empty );
			break;

		//--------------------------------------------------
		default:
		{
			// Success and need_point_e are handled in this inner switch; other codes go to
			// NetworkErrorHandler.
			switch ( resultCode ) {
			//----------------------------------------------------------------------
			// ガチャ成功
			case PacketBase.Result.success_e:
			{
				// "GachaResultList"でデシリアライズ
				_result = packet.Server.JsonDecode<GachaResultList>(result_data);

				// retryCount from the server is the value sent back as retry_count by the next
				// retry request.
				retryCount = _result.retryCount;

				// 残りポイントを反映
				if (selGachaInfo != null) {
					// The remaining point count returned by the server replaces the user's holding
					// for the cost type of this gacha.
					updateRemainPoint(selGachaInfo, _result.point);
				}

				// リトライがないやつだけここでモンスター情報追加
				if ( _result.maxRetryCount == 0 ) {
					// Only summons without retries add their monsters to the new-monster check
					// here; for retry summons this happens in gachaSelectRetryPostDelegate once a
					// result is fixed.
					for ( int loop = 0; loop < _result.gachaNum; loop++ ) {
						// 召喚されたキャラクターが見たことあるかどうかをチェック＆フラグ追加
						UserMonsterData.CheckAddedNewMonster( _result.gachaList[ loop ].id, _result.gachaList[ loop ].monsterId, true );
					}
					// メニューバッジモンスターに新規召喚をセット
					mainMenu.setBadgeNumber( MainMenu.Button.button_monster, SystemData.State._newHaveMonsterNum );	
				}

				// メニューバッジガチャ
				uint freePoint	= GachaList.GetGachaCost( GachaList.CostType.freePoint_e );
				// The badge shows how many free summons the current free points afford, e.g. 250
				// points and a cost of 100 give 2; a cost of 0 gives 0 and avoids a division by
				// zero.
				ModeQuestMenu.mainMenu.setBadgeNumber( MainMenu.Button.button_gacha,
					( 0 >= freePoint )	? 0 : (int)( UserData.FreePoint / freePoint ) );

				// ガチャリストリクエスト判定有効化
				GachaList.ClearUpdateDate();

				// ガチャ回数更新
				GachaList.SetUserCount( _result.gachaId, _result.userStockCount, _result.discountUserCount );

				// ステップアップ時を考慮して、ガチャ情報も更新
				GachaList.AddGachaInfo( _result.nextGachaInfo );

				// WaitExecute_e makes UpdateScene fetch the user's monsters before the show-time
				// scene starts.
				phase = Phase.WaitExecute_e;
			}
				break;

			//----------------------------------------------------------------------
			// 必要ポイント不足
			case PacketBase.Result.need_point_e:
				// need_point_e shows the friend point shortage dialog with no key, so it returns
				// to the selection view.
				sceneDialogBox( "errShortageFriendPoint", dialogDelegate, null, string.Empty );
				break;

			//----------------------------------------------------------------------
			default:
			{
				entrySubScene<NetworkErrorHandler>( packet );
			}
				break;
			}
		}
			break;
		}
	}

	/// <summary>
	/// ガチャリトライ確認API通知時
	/// </summary>
	/// <param name="resultCode"></param>
	/// <param name="result_data"></param>
	void gachaRetryPostDelegate( PacketBase.Result resultCode, string result_data )
	{
		// Startup check for a retry summon left pending: success reopens the retry-or-gain dialog
		// for the stored result, no_retry_e continues startup without it.
		sceneExitServerAccess();
		switch ( resultCode ) {
		//--------------------------------------------------
		// 成功
		case PacketBase.Result.success_e:
			// "GachaResultList"でデシリアライズ
			_result = packet.Server.JsonDecode<GachaResultList>( result_data );

			// The stored retry count is what GetNextRetryGacha or SelectRetryGacha sends back when
			// the user answers the dialog.
			retryCount = _result.retryCount;

			// リトライ可能ならダイアログを表示
			dispRetryDialog( RETRY_DLG_RETRY_GAIN );
			// InitGachaTopicMonster_e builds the selection view, and WaitMoveSelectSummon_e waits
			// for the retry dialog to close before taking input.
			phase = Phase.InitGachaTopicMonster_e;
			break;

		//--------------------------------------------------
		// リトライ実行なし
		case PacketBase.Result.no_retry_e:
			// リトライ無しの場合は何もせずそのまま初期化
			phase = Phase.InitGachaTopicMonster_e;
			break;

		//--------------------------------------------------
		default:
			entrySubScene<NetworkErrorHandler>( packet );
			break;
		}
	}

	/// <summary>
	/// ガチャリトライ次回分確認API通知時
	/// </summary>
	/// <param name="resultCode"></param>
	/// <param name="result_data"></param>
	void gachaNextRetryPostDelegate( PacketBase.Result resultCode, string result_data )
	{
		// Server access ends on every result; no_retry_e and mismatch_count_e open dialogs that
		// clear the result display and reload the list.
		sceneExitServerAccess();
		switch ( resultCode ) {
		//--------------------------------------------------
		// リトライできない
		case PacketBase.Result.no_retry_e:
			// リトライできないダイアログを表示
			sceneDialogBox( "errMesGachaNoRetry", dialogDelegate, DLG_KEY_NO_RETRY, string.Empty );
			break;

		//--------------------------------------------------
		// カウントが一致しない
		case PacketBase.Result.mismatch_count_e:
			sceneDialogBox( "errMesGachaMismatchCount", dialogDelegate, DLG_KEY_MISMATCH_COUNT, string.Empty );
			break;

		//--------------------------------------------------
		// 成功
		case PacketBase.Result.success_e:
			// "GachaResultList"でデシリアライズ
			_result = packet.Server.JsonDecode<GachaResultList>( result_data );

			// Gacha type comes from the result size since the selection may not be known here,
			// e.g. ten results with cost type 2 give TicketGacha10_e.
			retryCount = _result.retryCount;

			// コストタイプ別
			switch ( _result.costType ) {
			case 0:
				_gachaType = ( _result.gachaList.Length != 1 ) ? SummonShowTime2.GachaType.FriendGacha10_e : SummonShowTime2.GachaType.FriendGacha_e;
				break;
			case 1:
				_gachaType = ( _result.gachaList.Length != 1 ) ? SummonShowTime2.GachaType.RareGacha10_e : SummonShowTime2.GachaType.RareGacha_e;
				break;
			case 2:
				_gachaType = ( _result.gachaList.Length != 1 ) ? SummonShowTime2.GachaType.TicketGacha10_e : SummonShowTime2.GachaType.TicketGacha_e;
				break;
			default:
				Debug.LogError( "unknown cost type [ costType:{1} ]", _result.costType );
				_gachaType = SummonShowTime2.GachaType.FriendGacha_e;
				break;
			}

			// WaitExecute_e fetches the user's monsters and then plays the show-time scene for the
			// new retry result.
			phase = Phase.WaitExecute_e;
			break;

		//--------------------------------------------------
		default:
			entrySubScene<NetworkErrorHandler>( packet );
			break;
		}
	}

	/// <summary>
	/// ガチャリトライ獲得確定API通知時
	/// </summary>
	/// <param name="resultCode"></param>
	/// <param name="result_data"></param>
	void gachaSelectRetryPostDelegate( PacketBase.Result resultCode, string result_data )
	{
		// Server access ends on every result; the error cases clear the result display and reload
		// the list through dialogDelegate.
		sceneExitServerAccess();
		switch ( resultCode ) {
		//--------------------------------------------------
		// リトライできない
		case PacketBase.Result.no_retry_e:

			// リトライできないダイアログを表示
			sceneDialogBox( "errMesGachaNoRetry", dialogDelegate, DLG_KEY_NO_RETRY, string.Empty );
			break;

		//--------------------------------------------------
		// カウントが一致しない
		case PacketBase.Result.mismatch_count_e:

			// カウントが一致しないダイアログを表示
			sceneDialogBox( "errMesGachaMismatchCount", dialogDelegate, DLG_KEY_MISMATCH_COUNT, string.Empty );
			break;

		//--------------------------------------------------
		// 成功
		case PacketBase.Result.success_e:
			// Used as the loop index for the new-monster check below.
			int i;

			// UI操作許可
			allUIEnabled( true );

			// Only when results are on screen does the title bar switch to back and one-more and
			// the result phase become a plain result; when fixed from the startup retry dialog
			// nothing is displayed.
			if ( phase == Phase.DispResult_e ) {
				titleBar.SetButtonString( MenuTitleBar.Button.right_e, MenuTitleBar.Kind.onemore_e );
				titleBar.SetButtonString( MenuTitleBar.Button.left_e, MenuTitleBar.Kind.back_e );

				titleBar.SetLeftButtonColorRed();
				titleBar.ButtonLeftAnimationEnabled = false;

				// リザルト画面

				dispResultPhase = DispResultPhase.Result_e;

				// ボタンの有効無効
				setTitleButtonEnable();
			}

			// "GachaResultList"でデシリアライズ
			_result = packet.Server.JsonDecode<GachaResultList>( result_data );

			// The fixed retry result is added to the user's monster list here, since retry summons
			// skip that step in gachaPostDelegate.
			addResultMonsterData( _result.gachaList );

			//--------------------------------------------------
			// 召喚したモンスターを見たことがあるかどうかをチェック
			for ( i = 0; i < _result.gachaNum; i++ ) {
				// 召喚されたキャラクターが見たことあるかどうかをチェック＆フラグ追加
				UserMonsterData.CheckAddedNewMonster( _result.gachaList[i].id, _result.gachaList[i].monsterId, true );
			}
			// メニューバッジモンスターに新規召喚をセット
			mainMenu.setBadgeNumber( MainMenu.Button.button_monster, SystemData.State._newHaveMonsterNum );
			break;

		//--------------------------------------------------
		default:
			entrySubScene<NetworkErrorHandler>( packet );
			break;
		}
	}

	/// <summary>
	/// サモンで獲得したモンスター取得API通知時
	/// </summary>
	/// <param name="resultCode"></param>
	/// <param name="result"></param>
	void monsterPostDelegate( PacketBase.Result resultCode, ServerAccess.Result result )
	{
		// Uses the DelegateResult signature, which also carries the session key passed to
		// SetMonsterData.
		sceneExitServerAccess();
		switch ( resultCode ) {
		//--------------------------------------------------
		case PacketBase.Result.success_e:
			UserMonsterData.List list = packet.Server.JsonDecode<UserMonsterData.List>( result.result_data );
			// The user's monster list is replaced with the server copy before the show-time scene
			// starts, and the phase waits for the show-time scene to finish.
			UserMonsterData.SetMonsterData( list, result.session_key, true );

			// 演出開始
			createShowTime();
			phase = Phase.WaitProduction_e;
			break;

		//--------------------------------------------------
		case PacketBase.Result.network_error_e:
			// Network error, timeout and invalid session each open a dialog whose key tells
			// errorDialogDelegate which case it is.
			sceneDialogBox( "waitMinute", errorDialogDelegate, "networkError", string.Empty );
			break;

		//--------------------------------------------------
		case PacketBase.Result.time_out_e:
			sceneDialogBox( "networkTimeOutCancelRetry", errorDialogDelegate, "timeOut", string.Empty );
			break;

		//--------------------------------------------------
		case PacketBase.Result.invalid_session_key_e:
			sceneDialogBox( "errMesGachaInvalidSessionKey", errorDialogDelegate, "invalidSessionKey", string.Empty );
			break;

		//--------------------------------------------------
		default:
			entrySubScene<NetworkErrorHandler>( packet );
			break;
		}
	}

	/// <summary>
	/// エラーが発生した場合のダイアログ処理
	/// </summary>
	/// <param name="dlg"></param>
	/// <param name="key"></param>
	/// <param name="buttonIdx"></param>
	void errorDialogDelegate( DialogBoxBase dlg, string key, int buttonIdx )
	{
		// Button 0 on an invalid session starts Login; on other errors it asks whether to give up
		// waiting. Any other button retries the same packet.
		if ( buttonIdx == 0 ) {
			//--------------------------------------------------
			// セッションキーが無効な場合にはログインし直し
			if ( key == "invalidSessionKey" ) {
				entrySubScene<Login>();
			}
			//--------------------------------------------------
			// それ以外は問い合わせ。
			else {
				// コストタイプ別
				string word = string.Empty;
				// The cost type comes from the selected gacha, or from the last result when no
				// gacha is selected.
				uint costType = ( selGachaInfo != null ) ? selGachaInfo.costType : (uint)_result.costType;
				switch ( costType ) {
				case 0: word = TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "freePointName" ); break;	// フレンドポイント
				case 1: word = TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "paidPointName" ); break;		// クリスタミノ
				// Ticket summons name the ticket; when the name is missing, the generic ticket
				// name text is used.
				case 2: word = ( selGachaInfo != null ) ? GachaList.GetGachaTicketName( selGachaInfo.ticketId ) : null;	// お年季
					if ( string.IsNullOrEmpty( word ) ) {
						word = TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "gachaTicketName" );	// （取得できない時）お年季
					}
					break;
				default:
					Debug.LogError( "unknown cost type [ costType:{0} ]", costType );
					break;
				}
				// The confirm dialog carries the original key, so checkDialogDelegate can reopen
				// the matching error dialog.
				sceneDialogBox( "errMesGachaYesNo", checkDialogDelegate, key, word );
			}
		}
		else {
			// リトライ
			sceneEnterServerAccess();
			// Server access is re-entered before the retry, because the packet's callback will
			// leave it again.
			packet.retry();
			return;
		}
	}

	/// <summary>
	/// 本当にサモンの結果を受け取るかどうか
	/// </summary>
	/// <param name="dlg"></param>
	/// <param name="key"></param>
	/// <param name="buttonIdx"></param>
	void checkDialogDelegate( DialogBoxBase dlg, string key, int buttonIdx )
	{
		// Yes
		if ( buttonIdx == 0 ) {
			// Button 0 goes back to the error dialog that led here, keyed the same way;
			// invalidSessionKey never arrives because errorDialogDelegate sends it to Login.
			if ( key == "networkError" ) {
				sceneDialogBox( "waitMinute", errorDialogDelegate, "networkError", string.Empty );
			}
			else if ( key == "timeOut" ) {
				sceneDialogBox( "networkTimeOutCancelRetry", errorDialogDelegate, "timeOut", string.Empty );
			}
			return;
		}
		// No
		else {
			// Any other button gives up: a one-second fade-out starts and FadeOut_e changes to the
			// Boot scene when it ends.
			sceneSetFadeOut( 1f );
			phase = Phase.FadeOut_e;
			return;
		}
	}

	/// <summary>
	/// ガチャリスト取得処理
	/// </summary>
	private void getGachaList()
	{
		// ガチャリクエスト
		// api call
		packet.Delegate			= gachaGetListDelegate;
		// The cached list version is sent, so the server can answer same_version_e when the cache
		// is current.
		packet.DelegateResult	= null;
		packet.InitPacket();

		// バージョンを送る
		packet.SetParam("version", GachaList.Version);

		// post
		packet.post( DLG_KEY_GET_GACHA_LIST , false , false );

		// 通信待ちセット
		sceneEnterServerAccess();
	}

	/// <summary>
	/// ガチャニュース取得
	/// </summary>
	private void getGachaNews()
	{
		// api call
		packet.Delegate			= gachaGetNewsDelegate;
		// The stored news id is sent, so the server can answer no_update_e or no_message_e when
		// nothing new exists.
		packet.DelegateResult	= null;
		packet.InitPacket();

		// 既読ニュースIDを送る
		packet.SetParam("news_ids", UserData._gachaNewsId);

		// post
		packet.post( "GetGachaNews" );
		
		// 通信待ちセット
		sceneEnterServerAccess();
	}


	/// <summary>
	/// ガチャIDキャッシュ処理
	/// </summary>
	private void cashGachaId()
	{
		// infoListがnull
		if ( infoList == null ) {
			// Ids move to the end when seen again and the oldest entries drop first, e.g. a full
			// list of 50 and two new ids: the first is appended to give 51, the second removes
			// index 0 before appending, and the trim loop below cuts the list back to 50.
			return;
		}

		// The list lives in SystemData.State and is created on first use.
		SystemData.StateInfo state = SystemData.State;
		if ( state._cashCachaIdList == null ) {
			state._cashCachaIdList = new List<uint>();
		}
		List<uint> cashGachaIdList = state._cashCachaIdList;

		//--------------------------------------------------
		// 取得したガチャリストのIDをキャッシュに反映
		for ( int loop = 0; loop < infoList.Length; loop++ ) {
			// 重複チェック
			if (cashGachaIdList.Contains( infoList[ loop ].gachaId ) ) {
				// 重複していた場合そのIDを削除し末尾に追加
				cashGachaIdList.Remove( infoList[ loop ].gachaId );
				cashGachaIdList.Add( infoList[ loop ].gachaId );
			}
			else {
				// キャッシュ最大数を超えた場合
				if ( cashGachaIdList.Count > GACHA_CACHE_MAX ) {
					// 最古キャッシュを破棄
					cashGachaIdList.RemoveAt( 0 );
				}
				// 新規追加
				cashGachaIdList.Add( infoList[ loop ].gachaId );
			}
		}

		// キャッシュが最大かとうか
		if( cashGachaIdList.Count > GACHA_CACHE_MAX ) {
			// 最大超えた分を古いものから消す
			int loopMax = cashGachaIdList.Count - GACHA_CACHE_MAX;
			for ( int loop = 0; loop < loopMax; loop++ )
			{
				// 最古キャッシュを破棄
				cashGachaIdList.RemoveAt( 0 );
			}
		}

		// The state is assigned back through SystemData.State so the changed list is stored.
		SystemData.State = state;
	}

	/// <summary>
	/// ガチャバナー破棄
	/// </summary>
	private void destroyBanner()
	{
		// Null entries, for files GetBanner could not load, are skipped; the dictionary is cleared
		// after all textures are destroyed.
		foreach (Texture2D texture in gachaBannerDic.Values) {
			// nullの場合は消さない
			if( null == texture ) {
				continue;
			}
			UnityEngine.Object.Destroy( texture );
		}
		gachaBannerDic.Clear();
	}

	/// <summary>
	/// Shows the selection view, then either reloads the list when a summon or failed dialog set
	/// isNeedReloadList, or re-enables the left button and returns to the phase saved in prePhase.
	/// </summary>
	private void toSelectSummon()
	{
		easeInUI();
		if ( isNeedReloadList ) {
			phase = Phase.GetSummonList_e;
		}
		else {
			titleBar.SetButtonEnable( MenuTitleBar.Button.left_e, true );
			phase = prePhase;
		}
	}

	/// <summary>
	/// サモン実行前処理
	/// </summary>
	protected virtual void startSummon()
	{
		// Input is off until the result display enables the title buttons.
		allUIEnabled( false );

		// エフェクト終了フラグ初期化
		_summonShowTimeFinish = false;

		// サーバーチェック開始
		sceneEnterServerAccess();

		// gachaPostDelegate handles the response and sets WaitExecute_e on success.
		packet.Delegate			= gachaPostDelegate;
		packet.DelegateResult	= null;
		packet.InitPacket();
		
		// ガチャID送付
		packet.SetParam("gacha_id", selGachaInfo.gachaId);

		//－－－－－－－－－－－－－－－－－－

		packet.post( "AlphaGacha" );
		// The previous result is cleared once the request is posted.
		_result = null;
	}

	/// <summary>
	/// 初回リトライ召喚 
	/// </summary>
	protected virtual void startRetrySummon()
	{
		// サーバーチェック開始
		sceneEnterServerAccess();

		// No parameters are sent; the server reports whether a retry summon is pending.
		packet.Delegate			= gachaRetryPostDelegate;
		packet.DelegateResult	= null;
		packet.InitPacket();

		packet.post( "GetRetryGacha" );
	}

	/// <summary>
	/// 次回リトライ召喚 
	/// </summary>
	protected virtual void startNextRetrySummon()
	{
		allUIEnabled( false );

		// エフェクト終了フラグ初期化
		_summonShowTimeFinish = false;

		// サーバーチェック開始
		sceneEnterServerAccess();

		// retry_count is the count from the last result, and gachaNextRetryPostDelegate sets the
		// new result and gacha type.
		packet.Delegate			= gachaNextRetryPostDelegate;
		packet.DelegateResult	= null;
		packet.InitPacket();

		//------------------------------
		// リトライ回数を送信
		packet.SetParam("retry_count", retryCount);

		packet.post( "GetNextRetryGacha" );
		// The previous result is cleared once the request is posted.
		_result = null;
	}

	/// <summary>
	/// リトライ召喚の結果を確定 
	/// </summary>
	protected virtual void startSelectRetrySummon()
	{
		// Fixes the current retry result with the stored retry count; gachaSelectRetryPostDelegate
		// adds the monsters to the user's list.
		allUIEnabled( false );

		// サーバーチェック開始
		sceneEnterServerAccess();

		packet.Delegate			= gachaSelectRetryPostDelegate;
		packet.DelegateResult	= null;
		packet.InitPacket();

		//------------------------------
		// リトライ回数を送信
		packet.SetParam("retry_count", retryCount);

		packet.post( "SelectRetryGacha" );
	}

	/// <summary>
	/// 演出生成
	/// エフェクト演出シーンに引数(最高レアリティのモンスターのレアリティによって変える)を渡して演出を開始する。
	/// </summary>
	protected void createShowTime()
	{
		// The show-time scene's rarity type becomes the highest among all results.
		MonsterData.Info			monsterInfo	= null;
		SummonShowTime2.RarityType	rareType	= SummonShowTime2.RarityType.Normal_e;

		SummonShowTime2.Param param = new SummonShowTime2.Param( 0, _gachaType );

		//--------------------------------------------------
		// サモンした中で一番高いレアリティのモンスターを取得する

		if ( _result != null && _result.gachaList != null ) {
			// Monsters missing from the master data are skipped, and the RarityType enum values
			// are compared with >, so a later enum value counts as higher.
			foreach (GachaResult mon in _result.gachaList) {
				monsterInfo = MonsterData.GetMonster( mon.monsterId );
				if ( monsterInfo == null ) continue;					// マスタに無いモンスターは判定から除外
				rareType = SummonShowTime2.GetRarityType( monsterInfo.rare );
				if ( rareType > param._rareType ) {
					param._rareType = rareType;
				}
			}
		}

		//--------------------------------------------------
		// 演出開始
		_summonShowTime = entrySubScene<SummonShowTime2>( param );
		// onFinish sets the flag WaitProduction_e waits for; the common views stay hidden until
		// then.
		_summonShowTime.SetFinishDelegate( onFinish );

		// ガチャ演出開始前に常設UIをすべて非表示
		setCommonViewVisible( false );
	}

	/// <summary>
	/// 演出終了通知
	/// </summary>
	public void onFinish()
	{
		// ガチャ演出が終わったので常設UIを再表示
		setCommonViewVisible( true );

		// インスタンス破棄
		GameObject.Destroy( _summonShowTime );
		// The field is cleared after the component is destroyed so nothing refers to it.
		_summonShowTime = null;

		// WaitProduction_e sees this and moves on to the result display.
		_summonShowTimeFinish = true;
	}

	/// <summary>
	/// モンスターリスト取得
	/// </summary>
	private void getMonsterData()
	{
		// 通信待ちセット
		sceneEnterServerAccess();

		// The packet is reset before the callbacks are set; Delegate is cleared so that only
		// monsterPostDelegate handles the response.
		packet.InitPacket();
		packet.Delegate = null;
		packet.DelegateResult = monsterPostDelegate;
		packet.post( UserMonsterData.apiName, false, false );

		// Set right away so WaitExecute_e runs only once.
		phase = Phase.WaitGetUserMonsterData_e;
	}

	/// <summary>
	/// 残りポイントを反映
	/// </summary>
	private void updateRemainPoint(GachaList.Info info, uint point)
	{
		// Writes the remaining points returned by the summon into the user's holding for the
		// gacha's cost type; a missing ticket is skipped.
		switch (info.costType) {
		case 0:	// 無料フレンドポイント
			UserData.FreePoint = point;
			break;
		case 1:	// 有料クリスタミノ
			UserData.ClippedPaidPoint = point;
			break;
		case 2:	// お年季
			Gacha.Ticket ticket = info.GetTicket();
			if ( ticket != null ) {
				ticket.stockCount = (int)point;
			}
			break;
		default:
			Debug.LogError( "Unknown cost type [ gachaId:{0}, costType:{1} ]", info.gachaId, info.costType );
			break;
		}
	}

	/// <summary>
	/// 結果表示の初期化
	/// </summary>
	protected virtual void initDispResult()
	{
		// Shows the current result page, reusing the monster display after the first page.
		if (_result == null || _result.gachaList == null) {
			Debug.LogWarning( "Result is Null" );
			return;
		}
		// _resultPage must be below gachaList.Length; the right button only advances while it is.
		GachaResult getMonsterData	=  _result.gachaList[ _resultPage ];

		// Title buttons are disabled until setTitleButtonEnable runs, which happens once the
		// monster display reports its setup is done.
		titleBar.SetButtonVisible( MenuTitleBar.Button.left_e, false );
		titleBar.SetButtonEnable( MenuTitleBar.Button.left_e, false );
		titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, false );

		//--------------------------------------------------
		// リトライ付の場合はリトライボタンにする
		if ( _result.maxRetryCount > 0 ) {
			// Retry-capable results turn the left button into a blue, animated retry button; plain
			// results show a red back button.
			dispResultPhase = DispResultPhase.Retry_e;
			titleBar.SetButtonString( MenuTitleBar.Button.left_e, MenuTitleBar.Kind.retry_e );
			titleBar.SetLeftButtonColorBlue();
			titleBar.ButtonLeftAnimationEnabled = true;
		}
		else {
			dispResultPhase = DispResultPhase.Result_e;
			titleBar.SetButtonString( MenuTitleBar.Button.left_e, MenuTitleBar.Kind.back_e );
			titleBar.SetLeftButtonColorRed();
			titleBar.ButtonLeftAnimationEnabled = false;
		}

		// The result fields are copied into a user monster record, and InitMonsterInfo runs on it
		// before its mstData is read for the rarity below.
		getMonsterInfo				= new UserMonsterData.Info();
		getMonsterInfo.id			= getMonsterData.id;
		getMonsterInfo.uid			= getMonsterData.uid;			
		getMonsterInfo.monsterId	= getMonsterData.monsterId;
		getMonsterInfo.level		= getMonsterData.level;
		getMonsterInfo.skillIdLeader= getMonsterData.skillIdLeader;
		getMonsterInfo.skillIdUse	= getMonsterData.skillIdUse;
		getMonsterInfo.skillLvUse	= getMonsterData.skillLvUse;
		UserMonsterData.InitMonsterInfo(getMonsterInfo);
		
		int kind		= MonsterDisplay.CheckAddEffect( getMonsterInfo );
		// The frame flags are turned on; on later pages, where the phase is already DispResult_e,
		// they are turned off again straight away.
		MonsterFrame.EventEnabled = true;
		MonsterFrame.QuestEnabled = true;

		//----------------------------------------------------------------------
		// 初回リザルト出力
		//----------------------------------------------------------------------
		if( monsDisp == null ) {

			//--------------------------------------------------
			// チッカー、メニューを隠す
			ticker.Hide = true;
			// On the first page the ticker and menu are hidden and the avatar disabled while the
			// monster display initialises.
			mainMenu.Hide = true;

			//--------------------------------------------------
			// モンスター表示の初期化中はアバター隠す
			monsDisp = entrySubScene<MonsterDisplay>( new MonsterDisplay.Param( getMonsterInfo, true, 0, onInitMonsterDispCompleteDelegate, kind, false) );
			userStatus.AvatarEnabled = false;
		}
		else {
			// Later pages reuse the existing display with the new monster.
			monsDisp.SetUserMonsterDataInfo(getMonsterInfo);
		}

		//--------------------------------------------
		// 結果表示中であれば無効に戻す
		if ( phase == Phase.DispResult_e ) {
			MonsterFrame.EventEnabled = false;
			MonsterFrame.QuestEnabled = false;
		}

		//--------------------------------------------------
		// おめでとう！
		SoundManager.PlaySE( SoundManager.SEID.gacha_result_e );

		//--------------------------------------------------
		// ステータス更新
		userStatus.Status = UserData.info;

		//--------------------------------------------------
		// もう一度召喚/獲得/次へ
		//--------------------------------------------------
		// 単発
		switch ( _gachaType ) {
		// Single draws show gain for retry results and one more otherwise; multiple draws show
		// next until the last page, then the same choice.
		case SummonShowTime2.GachaType.FriendGacha_e:
		case SummonShowTime2.GachaType.RareGacha_e:
		case SummonShowTime2.GachaType.TicketGacha_e:
			// もう一度召喚
			if ( _result.maxRetryCount > 0 ) {
				titleBar.SetButtonString( MenuTitleBar.Button.right_e, MenuTitleBar.Kind.gain_e );
			}
			else {
				titleBar.SetButtonString( MenuTitleBar.Button.right_e, MenuTitleBar.Kind.onemore_e );
			}
			break;

		//--------------------------------------------------
		// １０件
		case SummonShowTime2.GachaType.RareGacha10_e:
		case SummonShowTime2.GachaType.FriendGacha10_e:
		case SummonShowTime2.GachaType.TicketGacha10_e:
			// 次へ
			if ( _resultPage < _result.gachaList.Length - 1 ) {
				titleBar.SetButtonString( MenuTitleBar.Button.right_e, MenuTitleBar.Kind.next_e );
			}
			else {
				// もう一度召喚
				if ( _result.maxRetryCount > 0 ) {
					titleBar.SetButtonString( MenuTitleBar.Button.right_e, MenuTitleBar.Kind.gain_e );
				}
				else {
					titleBar.SetButtonString( MenuTitleBar.Button.right_e, MenuTitleBar.Kind.onemore_e );
				}
			}
			break;
		default:
			Debug.LogError("不明なガチャタイプ( {0} )を検出しました。", _gachaType.ToString());
			// An unknown gacha type also pauses the editor.
			Debug.Break();
			break;
		}

		//--------------------------------------------------
		// レアリティをUIに反映
		this.setRarityIcon( getMonsterInfo.mstData.rare );

		//--------------------------------------------------
		// オーラエフェクトは星の演出が終わってから出す
		_bAuraEffect = false;
		// The aura is held back; dispResult requests it once every star has lit.
		monsDisp.ReqAuraEffect( false );

		//--------------------------------------------------
		// ステップアップガチャ確認
		//--------------------------------------------------
		if (_resultPage == _result.gachaNum - 1) {
			// Only on the last page, e.g. page 9 of 10: a step-up gacha whose next step number is
			// higher shows the step-up object and vibrates.
			if ( _result.nextGachaInfo != null ) {
				bool isUpStep = ( _result.nextGachaInfo.stepNumber > selGachaInfo.stepNumber );

				// 演出
				stepup = SceneBase._resMng.CreateObject( "Prefabs/UI/stepupgacha/", "Widgetstepup" );

				//--------------------------------------------------
				// ステップが上がった場合だけ
				if ( isUpStep && stepup != null ) {
					// The prefab's local position and scale are restored after it is added under
					// the UI root.
					Vector3 localPos = stepup.transform.localPosition;
					Vector3 localScale = stepup.transform.localScale;

					this.sceneAddObject( SceneBase._uiSysRoot, stepup );
					sceneSetLayer( stepup, 8 );

					stepup.transform.localPosition = localPos;
					stepup.transform.localScale = localScale;
					SceneBase._screen.setMultiAspectTop( stepup );

					Handheld.Vibrate();
				}
			}

			// 獲得物表示
			string giftMessage = this.makeGiftList( _result );
			// Rewards, if any, open a dialog; the retry variant keeps the monster display's
			// controls off until dialogDelegate turns them back on.
			if ( !string.IsNullOrEmpty( giftMessage ) ) {
				if ( _result.maxRetryCount > 0 ) {
					sceneDialogBox( DLG_KEY_GET_GIFT_RETRY, dialogDelegate, DLG_KEY_GET_GIFT_RETRY, giftMessage );
				}
				else {
					sceneDialogBox( DLG_KEY_GET_GIFT, dialogDelegate, DLG_KEY_GET_GIFT, giftMessage );
				}

				// ダイアログ表示中はモンスター表示の操作を無効
				if ( monsDisp != null ) {
					monsDisp.IsControlEnabled = false;
				}
			}
		}

		// Places the star panel for the screen's aspect.
		this.setMultiAspect();	// レアリティ星は４：３なので

		// The caller in WaitProduction_e overwrites this on the first page; later pages stay in
		// DispResult_e.
		phase = Phase.DispResult_e;
	}

	/// <summary>
	/// リトライダイアログ表示
	/// </summary>
	/// <param name="dlg"></param>
	private void dispRetryDialog( string dlg )
	{
		// Input is off until a dialog button is pressed; dialogDelegate turns it back on for the
		// no answers.
		allUIEnabled( false );

		//--------------------------------------------------
		// 属性とレアリティと名前で、ダイアログで使える文字列を作る
		string	word = string.Empty;
		int		rare = 0;
		List<UserMonsterData.Info> newMonster = new List<UserMonsterData.Info>();
		newMonster.Clear();

		//--------------------------------------------------
		// 1体ずつ属性・レアリティ・名前を取ってきて作ってく
		for ( int loop = 0; loop < _result.gachaNum; loop++ ) {
			// Each result adds a line with attribute text, rarity text and the name in brackets,
			// and the highest rarity is tracked for the title.
			MonsterData.Info monster = MonsterData.GetMonster( _result.gachaList[loop].monsterId );
			if ( rare < monster.rare ) {
				rare = monster.rare;
			}
			string attr = ObneRixAttr.GetString( monster.attribute );
			string rarity = string.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "rareIcon" ), monster.rare );
			word += attr + rarity + "【" + LocalizedData.GetText( 100, _result.gachaList[loop].monsterId.ToString() ) + "】\n";

			// icon生成用に
			newMonster.Add( new UserMonsterData.Info() { monsterId = _result.gachaList[ loop ].monsterId, mstData = monster } );
		}

		//--------------------------------------------------
		// 最高レアリティによってタイトルを変える
		string gachaRareTitle = string.Empty;
		// The title depends on the highest rarity: 6 gives the low title, 7 or 8 the middle, 9 or
		// more the high one; below 6 there is no title and no blank line.
		if ( rare == 6 ) {
			gachaRareTitle = TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "minRareTitle" );
		}
		else if ( ( 7 <= rare ) && ( rare <= 8 ) ) {
			gachaRareTitle = TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "middleRareTitle" );
		}
		else if ( 9 <= rare ) {
			gachaRareTitle = TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "highRareTitle" );
		}
		if ( !string.IsNullOrEmpty( gachaRareTitle ) ) {
			gachaRareTitle += "\n\n";
		}

		//--------------------------------------------------
		// ダイアログ
		DialogBase _dlg = null;
		// Retries left, e.g. a limit of 3 with 1 used gives 2; at 0 the last-chance dialogs are
		// used.
		int retryRemain = _result.maxRetryCount - _result.retryCount;
		// More than ten results use dialog names with the 15Num suffix.
		string formatNum = _result.gachaNum <= 10 ? string.Empty : "15Num";

		// リトライ／獲得選択ダイアログ
		if ( dlg == RETRY_DLG_RETRY_GAIN ) {
			//--------------------------------------------------
			// 現在のリトライカウントを見て、まだリトライできるか
			if ( retryRemain > 0 ) {
				// With retries left the dialog offers retry or gain and shows the remaining count;
				// otherwise only gain remains.
				_dlg = sceneDialogBox( "RetrySummonRetryGainConfirm" + formatNum, dialogDelegate, DLG_KEY_RETRY_GAIN, gachaRareTitle + word, retryRemain.ToString() );
			}
			else {
				_dlg = sceneDialogBox( "RetrySummonRetryGainLast" + formatNum, dialogDelegate, DLG_KEY_RETRY_GAIN_LAST, gachaRareTitle + word );
			}
		}
		else if ( dlg == RETRY_DLG_RETRY ) {
			//--------------------------------------------------
			// 無条件ではい/いいえダイアログ
			_dlg = sceneDialogBox( "RetrySummonRetryConfirm" + formatNum, dialogDelegate, DLG_KEY_RETRY, gachaRareTitle + word, retryRemain.ToString() );
		}
		// 獲得確認ダイアログ
		else {
			//--------------------------------------------------
			// 現在のリトライカウントを見て、まだリトライできるか
			if ( retryRemain > 0 ) {
				_dlg = sceneDialogBox( "RetrySummonGainConfirm" + formatNum, dialogDelegate, DLG_KEY_GAIN, gachaRareTitle + word );
			}
			else {
				_dlg = sceneDialogBox( "RetrySummonGainLast" + formatNum, dialogDelegate, DLG_KEY_GAIN_LAST, gachaRareTitle + word );
			}
		}

		// The same monster list fills the dialog's icon grid.
		setMonsterIcon( _dlg, newMonster );
	}

	/// <summary>
	/// リトライガチャで召喚した結果のモンスター情報追加
	/// </summary>
	/// <param name="resultList"></param>
	private void addResultMonsterData( GachaResult[] resultList )
	{
		if ( resultList == null ) {
			return;
		}
		// Each result is converted and added to the user's monster list.
		foreach ( GachaResult resultInfo in resultList ) {
			// UserMonsterData.Infoに変換
			UserMonsterData.Info getMonsterData	= new UserMonsterData.Info();
			getMonsterData.id				= resultInfo.id;
			getMonsterData.uid				= resultInfo.uid;			
			getMonsterData.monsterId		= resultInfo.monsterId;
			getMonsterData.level			= resultInfo.level;
			getMonsterData.skillIdLeader	= resultInfo.skillIdLeader;
			getMonsterData.skillIdUse		= resultInfo.skillIdUse;
			getMonsterData.skillLvUse		= resultInfo.skillLvUse;
			// ユーザーモンスターリストに追加
			UserMonsterData.AddMonsterData( getMonsterData );
		}
	}

	/// <summary>
	/// ダイアログにモンスターアイコンを表示
	/// </summary>
	/// <param name="dialog"></param>
	/// <param name="mList"></param>
	private void setMonsterIcon( DialogBase dialog, List<UserMonsterData.Info> mList )
	{
		// モンスター表示ビューが用意されているか？
		Transform	trans	= dialog.AdditionalObject.transform.Find("grid");
		// Dialogs without a grid child get no icons; the icon component is added to the grid when
		// it is missing.
		if ( trans == null ) {
			return;
		}

		// なければ作る
		AdditionalMonsterRetry icons = trans.GetComponent< AdditionalMonsterRetry >();
		if ( icons == null ) {
			icons = trans.gameObject.AddComponent< AdditionalMonsterRetry >();
		}
		// モンスター情報を渡して終わり
		icons.setMonster( mList.ToArray() );
	}

	/// <summary>
	/// ガチャプレゼント表示メッセージ生成
	/// </summary>
	/// <param name="result"></param>
	private string makeGiftList( GachaResultList result )
	{
		// Returns null without a result, an empty string when nothing matches, and otherwise one
		// line per reward; the caller shows a dialog only for a non-empty string.
		if ( (result == null) || (result.gachaList == null) ) {
			return null;
		}

		// 報酬ギフトがなかったら表示しない。
		StringBuilder	sb				= new StringBuilder();

		// 対象のガチャの報酬を取得
		GachaList.RewardDictionary	rdic	= GachaList.GetGachaReward( result.gachaId );

		// 報酬設定があれば
		if ( ( rdic != null ) && ( 0 < rdic.Count ) && ( result.rewardIds != null ) ) {
			// Only reward ids found in this gacha's reward table produce lines.
			foreach ( int id in result.rewardIds ) {
				GachaList.RewardInfo	reward;

				if ( rdic.TryGetValue( id, out reward ) ) {
					string	line		= string.Empty;
					string	key			= string.Empty;
					int		iconType	= 0;
					// Point and gold rewards format their quantity into a text key; monster
					// rewards use the monster's name; ticket rewards use the ticket's name with
					// its count. Other types produce no line.
					switch ( reward.type ) {
					// クリスタミノ
					case (int)GachaList.RewardInfo.Type.paidPoint_e:		// 1
						key		= "paidPointNameWithQuantity";
						break;
					// フレンドポイント
					case (int)GachaList.RewardInfo.Type.freePoint_e:		// 2
						key		= "freePointNameWithQuantity";
						break;
					// ゼニー
					case (int)GachaList.RewardInfo.Type.gold_e:		// 3
						key		= "goldNameWithQuantity";
						break;
					// モンスター
					case (int)GachaList.RewardInfo.Type.monster_e:	// 4
						line	= MonsterData.GetMonster( reward.monsterInfo.monsterId ).Name;
						break;
					// お年季
					case (int)GachaList.RewardInfo.Type.ticket_e:	// 5
						Gacha.Ticket	ticket	= GachaList.GetGachaTicket( reward.ticketId );
						if ( ticket != null ) {
							line	= ticket.GetNameWithUnitCount( reward.quantity );
						}
						break;
					}
					if ( !string.IsNullOrEmpty( key ) ) {
						line	= string.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, key ), reward.quantity );
					}
					if ( !string.IsNullOrEmpty( line ) ) {
						// Example: a reward of type 3 uses table index 3; a type above the last
						// index uses the last entry.
						iconType	= Mathf.Clamp( reward.type, 0, GIFT_COLOR_TABLE.Length - 1 );
						sb.AppendFormat( "[{0:X6}]{1}", GIFT_COLOR_TABLE[ iconType ], line );
						sb.Append( "\n" );
					}
				}
			}
		}

		return sb.ToString();
	}

	/// <summary>
	/// レアリティ、大小表示の初期位置を計算する
	/// </summary>
	/// <param name="rare"></param>
	/// <param name="startPosX"></param>
	/// <param name="bigCount"></param>
	/// <param name="smallCount"></param>
	private void getRarityIconViewStartPos( int rare, out float startPosX, out int bigCount, out int smallCount )
	{
		// Splits the rarity into groups of five and a remainder, then centres the row on x = 0.
		// Rarity 7 gives 1 big and 2 small, an odd sum of 3, so the first star sits at -54 and the
		// row is -54, 0, 54. Rarity 6 gives a sum of 2, an even count, so the start is -54 + 27 =
		// -27 and the row is -27, 27.
		bigCount		= rare / 5;
		smallCount		= rare % 5;
		int bigSmallSum	= bigCount + smallCount;
		if ( (bigSmallSum & 1) == 1 ) {
			startPosX = (bigSmallSum / 2) * -_iconSpace;
		}
		else {
			startPosX = (bigSmallSum / 2) * -_iconSpace + ( _iconSpace / 2 );
		}
	}

	/// <summary>
	/// モンスター表示初期化完了時の通知
	/// </summary>
	public virtual void onInitMonsterDispCompleteDelegate()
	{
		// Called by the monster display once its setup is done, so the title buttons are enabled
		// only when the result can be seen.
		setTitleButtonEnable();
	}

	/// <summary>
	/// タイトルボタンの有効無効を設定する
	/// </summary>
	private void setTitleButtonEnable()
	{
		bool bShowBackBtn = false;

		if ( this.selGachaInfo != null ) {
			uint point;
			// The current holding for the summon's cost type is compared against the discounted or
			// full cost to decide whether one more summon is allowed.
			uint cost = ( selGachaInfo.isDiscount == false )
				? selGachaInfo.cost
				: (uint)selGachaInfo.discountCost;

			switch ( this._gachaType ) {
			case SummonShowTime2.GachaType.FriendGacha_e:
			case SummonShowTime2.GachaType.FriendGacha10_e:
				   point = UserData.info.freePoint;
				break;
			case SummonShowTime2.GachaType.RareGacha_e:
			case SummonShowTime2.GachaType.RareGacha10_e:
				   point = UserData.info.paidPoint;
				break;
			case SummonShowTime2.GachaType.TicketGacha_e:
			case SummonShowTime2.GachaType.TicketGacha10_e:
				Gacha.Ticket ticket = selGachaInfo.GetTicket();
				point = (uint)( ( ticket == null ) ? 0 : ticket.stockCount );
				break;
			default:
				   point = 0;
				   Debug.LogError("不明なガチャタイプ( {0} )を検出しました。", this._gachaType.ToString());
				   Debug.Break();
				break;
			}

			// Single draws, and the last page of multiple draws: the back button appears for a
			// plain result or a retry result with retries left; the right button is always enabled
			// for retry results, otherwise only when a next gacha exists and the holding covers
			// the cost, e.g. 40 held against 50 disables it.
			titleBar.SetButtonVisible( MenuTitleBar.Button.right_e, true );
			switch ( this._gachaType ) {
			//--------------------------------------------------
			// もう一度召喚か何かだから、もう一度引けるか？
			case SummonShowTime2.GachaType.FriendGacha_e:
			case SummonShowTime2.GachaType.RareGacha_e:
			case SummonShowTime2.GachaType.TicketGacha_e:
				// リザルト表示状態、もしくはリトライガチャ表示中でカウントマックスでなければバックボタンはつける
				if ( (dispResultPhase == DispResultPhase.Result_e) || ( (dispResultPhase == DispResultPhase.Retry_e) && (_result.retryCount < _result.maxRetryCount) ) ) {
					bShowBackBtn = true;
				}
				// リトライ付のガチャの場合
				if ( _result.maxRetryCount > 0 ) {
					// 常にできるようにする
					titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, true );
				}
				else {
					titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, (_result.nextGachaInfo != null) && ( point >= cost ) ? true : false );
				}
				break;

			//--------------------------------------------------
			// 次へすすむ状態
			case SummonShowTime2.GachaType.RareGacha10_e:
			case SummonShowTime2.GachaType.FriendGacha10_e:
			case SummonShowTime2.GachaType.TicketGacha10_e:
				if ( _resultPage < _result.gachaList.Length - 1 ) {
					titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, true );
				}
				else {
					// リザルト表示状態、もしくはリトライガチャ表示中でカウントマックスでなければバックボタンはつける
					if ( (dispResultPhase == DispResultPhase.Result_e) || ( (dispResultPhase == DispResultPhase.Retry_e) && (_result.retryCount < _result.maxRetryCount) ) ) {
						bShowBackBtn = true;
					}
					// リトライ付のガチャの場合
					if ( _result.maxRetryCount > 0 ) {
						// 常にできるようにする
						titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, true );
					}
					else {
						titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, (_result.nextGachaInfo != null) && ( point >= cost ) ? true : false );
					}
				}
				break;
			default:
				bShowBackBtn = true;
				titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, false );
				Debug.LogError("不明なガチャタイプ( {0} )を検出しました。", this._gachaType.ToString());
				Debug.Break();
				break;
			}
		}
		else {		// クエストからのレアリティ演出
			// Without a selected gacha the right button is enabled on pages before the last; on
			// the last page it stays enabled only for retry results.
			titleBar.SetButtonVisible( MenuTitleBar.Button.right_e, true );
			if ( _resultPage < _result.gachaList.Length - 1 ) {
				titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, true );
			}
			else {
				if ( this.dispResultPhase == DispResultPhase.Retry_e ) {
					titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, true );
				}
				else if ( this.dispResultPhase == DispResultPhase.Result_e ) {
					titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, false );
				}

				// リザルト表示状態、もしくはリトライガチャ表示中でカウントマックスでなければバックボタンはつける
				if ( (dispResultPhase == DispResultPhase.Result_e) || ( (dispResultPhase == DispResultPhase.Retry_e) && (_result.retryCount < _result.maxRetryCount) ) ) {
					bShowBackBtn = true;
				}
			}
		}

		// The left button and the avatar follow the same decision.
		titleBar.SetButtonVisible( MenuTitleBar.Button.left_e, bShowBackBtn );
		titleBar.SetButtonEnable( MenuTitleBar.Button.left_e, bShowBackBtn );

		// アバター表示ON
		userStatus.AvatarEnabled = bShowBackBtn;
	}

	/// <summary>
	/// ガチャリザルト表示
	/// </summary>
	private void dispResult()
	{
		// With no result an error dialog clears the display and returns to the list reload.
		if (_result == null || _result.gachaList == null) {
			scenePause();
			sceneDialogBox( "errMesInvalidMasterData", (instance, key, idx) => {
				//--------------------------------------------------
				// 星を出していたら残ってしまうオブジェクトを削除
				if ( monsDisp != null ) {
					GameObject.Destroy( monsDisp.gameObject );
					monsDisp = null;
				}

				//--------------------------------------------------
				// 星とステップアップの削除
				hideRareStarAndStep();

				//--------------------------------------------------
				// UI表示
				setCommonViewVisible( true );
				titleBar.SetButtonEnable( MenuTitleBar.Button.left_e, false );
				titleBar.SetButtonVisible( MenuTitleBar.Button.left_e, false );
				titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, false );
				titleBar.SetButtonVisible( MenuTitleBar.Button.right_e, false );

				phase = Phase.GetSummonList_e;
				sceneResume();
			}, string.Empty, string.Empty );
			return;
		}

		//--------------------------------------------------
		// 更新時間調整
		float timeCurrent = Time.time;
		// A star lights once more than _updateTimeForRarityIcon seconds have passed since the last
		// one.
		float timeOffset = timeCurrent - _timeForRareIcon;

		if ( timeOffset > _updateTimeForRarityIcon ) {

			//--------------------------------------------------
			// レアリティが足りない?
			if ( _rareIconViewIndex < _monsterRarity ) {

				int bigCount;
				int smallCount;
				float sPosX;
				// Each step shows index + 1 stars, e.g. for rarity 7: steps 1 to 4 show small
				// stars, step 5 turns them into one big star, steps 6 and 7 add small stars after
				// it.
				this.getRarityIconViewStartPos( (_rareIconViewIndex + 1), out sPosX, out bigCount, out smallCount );

				//--------------------------------------------------
				// 大
				int cnt;
				// Shown stars are moved into the centred row; unused slots are hidden.
				for ( cnt = 0; cnt < bigCount; cnt++ ) {
					Vector3 pos = rare_b[cnt].transform.localPosition;
					pos.x = sPosX;
					rare_b[cnt].transform.localPosition = pos;
					VersionUtility.SetActive( rare_b[cnt], true );
					sPosX += _iconSpace;
				}

				for ( cnt = bigCount; cnt < rare_b.Length; cnt++ ) {
					if ( rare_b[cnt] != null ) {
						VersionUtility.SetActive( rare_b[cnt], false );
					}
				}

				//--------------------------------------------------
				// 小
				for ( cnt = 0; cnt < smallCount; cnt++ ) {
					Vector3 pos = rare_s[cnt].transform.localPosition;
					pos.x = sPosX;
					rare_s[cnt].transform.localPosition = pos;
					VersionUtility.SetActive( rare_s[cnt], true );
					sPosX += _iconSpace;
				}

				for ( cnt = smallCount; cnt < rare_s.Length; cnt++ ) {
					if ( rare_s[cnt] != null ) {
						VersionUtility.SetActive( rare_s[cnt], false );
					}
				}

				// The timer restarts and the step count moves on.
				_timeForRareIcon = timeCurrent;
				_rareIconViewIndex++;
			}
			//--------------------------------------------------
			// 最大?オーラを出さなきゃ。
			else {
				//--------------------------------------------------
				// オーラをリクエスト済みじゃない場合
				if ( !_bAuraEffect ) {
					int bigCount;
					int smallCount;
					float sPosX;
					// At the last step the aura waits until the last big and the last small star's
					// animations have stopped.
					this.getRarityIconViewStartPos( _rareIconViewIndex, out sPosX, out bigCount, out smallCount );

					//--------------------------------------------------
					// 星が点灯し終わったかどうかをチェックする
					bool isPlayingBig;
					if ( bigCount > 0 ) {
						Transform aTrans = rare_b[ bigCount - 1 ].transform.FindChild( "icon_rea_ster" );
						Animation aAnim = aTrans.gameObject.GetComponent<Animation>();
						isPlayingBig = aAnim.isPlaying;
					}
					else {
						isPlayingBig = false;
					}

					bool isPlayingSmall;
					if ( smallCount > 0 ) {
						Transform aTrans = rare_s[ smallCount - 1 ].transform.FindChild( "icon_rea_ster" );
						Animation aAnim = aTrans.gameObject.GetComponent<Animation>();
						isPlayingSmall = aAnim.isPlaying;
					}
					else {
						isPlayingSmall = false;
					}

					//--------------------------------------------------
					// 両方ともアニメーションしていない場合
					if ( isPlayingBig == false && isPlayingSmall == false ) {
						// オーラエフェクトを登場
						_bAuraEffect = monsDisp.ReqAuraEffect( true );
					}
				}
			}
		}
	}

	/// <summary>
	/// 星マークと、ステップアップガチャ関連のオブジェクトを削除する
	/// </summary>
	protected void hideRareStarAndStep()
	{
		//--------------------------------------------------
		// 星削除

		if ( rare_b != null ) {
			// Star objects go back through the resource manager and the arrays become null, so
			// calling this twice is harmless.
			for ( int loop = 0; loop < rare_b.Length; loop++ ) {
				if ( rare_b[ loop ] != null ) {
					SceneBase._resMng.ReleaseObject( rare_b[ loop ] );
					rare_b[ loop ] = null;
				}
			}
			rare_b = null;
		}

		if ( rare_s != null ) {
			for ( int loop = 0; loop < rare_s.Length; loop++ ) {
				if ( rare_s[ loop ] != null ) {
					SceneBase._resMng.ReleaseObject( rare_s[ loop ] );
					rare_s[ loop ] = null;
				}
			}
			rare_s = null;
		}

		// The star panel and step-up object are destroyed and cleared.
		if ( rarePanel != null ) {
			Destroy( rarePanel );
			rarePanel = null;
		}

		//--------------------------------------------------
		// ステップアップガチャ削除

		if ( stepup != null ) {
			Destroy( stepup );
			stepup = null;
		}
	}

	/// <summary>
	/// レアリティ表示
	/// </summary>
	/// <param name="rare"></param>
	protected void setRarityIcon( int rare )
	{
		// Previous stars are removed before a new set is built for this rarity.
		hideRareStarAndStep();

		//--------------------------------------------------
		// 星パネル作る

		rarePanel = SceneBase._guiMng.CreateObject( "rarePanel" );

		Transform t = rarePanel.transform;
		t.localPosition = new Vector3( 0, 0, 5 );
		t.localScale = new Vector3( 1, 1, 1 );

		int bigCount;
		int smallCount;
		float sPosX;
		this.getRarityIconViewStartPos( rare, out sPosX, out bigCount, out smallCount );

		int bigSmallSum = bigCount + smallCount;
		if ( (bigSmallSum & 1) == 1 ) {
			sPosX = (bigSmallSum / 2) * -_iconSpace;
		}
		else {
			sPosX = (bigSmallSum / 2) * -_iconSpace + ( _iconSpace / 2 );
		}

		int cnt;
		//--------------------------------------------------
		// 大星作る

		// 星はとりあえず４つ
		rare_b = new GameObject[_rarityStarMax];
		// Four big and then four small stars are created inactive in one row; dispResult moves and
		// shows them one step at a time.
		for( cnt = 0; cnt < _rarityStarMax; cnt++ ) {
			rare_b[cnt] = SceneBase._resMng.CreateObject( "Prefabs/UI/", "Gacha_ReaStarBig" );

			Transform t_b = rare_b[cnt].transform;

			// Prefabの状態を取得する
			Vector3 scale = t_b.localScale;
			Vector3 pos = t_b.localPosition;
			pos.x = sPosX;

			// 同じの作る
			sceneAddObject( rarePanel, rare_b[cnt] );
			// Layer 8 is set on each star, and the prefab's scale and position are reapplied after
			// reparenting.
			rare_b[cnt].layer = 8;
			rare_b[cnt].transform.localScale = scale;
			rare_b[cnt].transform.localPosition = pos;
			VersionUtility.SetActive( rare_b[cnt], false );
			sPosX += _iconSpace;
		}

		//--------------------------------------------------
		// 小星作る

		// 星はとりあえず４つ
		rare_s = new GameObject[_rarityStarMax];
		for ( cnt = 0; cnt < _rarityStarMax; cnt++ ) {
			rare_s[cnt] = SceneBase._resMng.CreateObject( "Prefabs/UI/", "Gacha_ReaStarSmall" );

			Transform t_s = rare_s[cnt].transform;

			// Prefabの状態を取得する
			Vector3 scale = t_s.localScale;
			Vector3 pos = t_s.localPosition;
			pos.x = sPosX;

			// 同じの作る
			sceneAddObject( rarePanel, rare_s[cnt] );
			rare_s[cnt].layer = 8;
			rare_s[cnt].transform.localScale = scale;
			rare_s[cnt].transform.localPosition = pos;
			VersionUtility.SetActive( rare_s[cnt], false );
			sPosX += _iconSpace;
		}

		//--------------------------------------------------
		// 表示進行の初期化
		_monsterRarity = rare;
		// Animation starts from zero with the timer reset, so the first star appears after the
		// update interval.
		_rareIconViewIndex = 0;
		_timeForRareIcon = Time.time;
	}

	/// <summary>
	/// サブシーン終了時処理
	/// </summary>
	/// <param name="endScene"></param>
	/// <param name="result"></param>
	protected override void EndSubSceneNotify( SceneBase endScene, SceneBase.EndResult result )
	{
		// Dispatches on the type of the sub-scene that ended.
		Type type = endScene.GetType();

		// ネットワークエラー
		if ( type == typeof(NetworkErrorHandler) ) {
			int ret = result.EndCode;
			//--------------------------------------------------
			// リトライの場合は画面初期化からやり直す
			if ( ret == (int)NetworkErrorHandler.EndCode.Refreshed_e ) {
				// A refreshed network error restarts from the selection view setup; return and
				// cancel disable input and reload the list, and cancel also restores the displayed
				// user status.
				phase = Phase.InitGachaTopicMonster_e;
			}
			//--------------------------------------------------
			// ガチャエラー、キャンセル
			else if ( ( ret == (int)NetworkErrorHandler.EndCode.Return_e )
				|| ( ret == (int)NetworkErrorHandler.EndCode.Cancel_e ) ) {
				allUIEnabled( false );

				if ( ret == (int)NetworkErrorHandler.EndCode.Cancel_e ) {
					// ステータスを戻す
					userStatus.Status = UserData.info;
				}
				GachaList.ClearUpdateDate();
				phase = Phase.GetSummonList_e;
			}
		}
		//--------------------------------------------------
		// ログインし直したのでユーザー情報再取得
		else if ( type == typeof(Login) ) {
			// After a new login both user data and the monster list are fetched again.
			GetUserData.Param param = new GetUserData.Param();
			param.AddRequest( GetUserData.Request.UserData_e );
			param.AddRequest( GetUserData.Request.UserMonsterData_e );
			entrySubScene<GetUserData>( param );
		}
		//--------------------------------------------------
		// ユーザー情報再取得終わった。
		else if ( type == typeof(GetUserData) ) {
			//--------------------------------------------------
			// UIを押下可能にして、有料石数を更新する
			this.allUIEnabled( true );

			// The paid point display is refreshed and the selection view is restored.
			userStatus.CrystalMino = UserData.ClippedPaidPoint;
			toSelectSummon();
		}
		//--------------------------------------------------
		// バナーを取得した
		else if ( type == typeof(GetBanner) ) {
			GetBanner.Result bannerResult = result as GetBanner.Result;

			// Banner results are only used during startup; the phase moves on before any early
			// return, so a failed banner load still continues startup.
			if ( phase == Phase.WaitGetGachaNews_e ) {
				phase = Phase.GetRetrySummon_e;

				//--------------------------------------------------
				// 取得に失敗したら何もしない
				if ( bannerResult == null ) {
					return;
				}

				Dictionary<string, GetBanner.ResultParam> resultParamList = bannerResult.resultParamDic;
				if ( 0 >= resultParamList.Count ) {
					return;
				}

				//--------------------------------------------------
				// お知らせ画像を差し替え
				if ( !string.IsNullOrEmpty( newsBannerURL ) && resultParamList.ContainsKey( newsBannerURL ) ) {
					// The news texture is kept so DestroyScene can destroy it, and it is shown
					// only if the news dialog is still open.
					Texture2D newsTexture = resultParamList[ newsBannerURL ].texture;

					newsBanner = newsTexture;
					if ( ( null != gachaBanner ) && ( null != newsTexture ) ) {
						gachaBanner.Texture = newsTexture;
					}
				}

				//--------------------------------------------------
				// ガチャバナー画像をリストで差し替え
				if ( infoList != null ) {
					foreach ( GachaList.Info item in infoList ) {
						if ( !string.IsNullOrEmpty( item.bannerImageFile ) && resultParamList.ContainsKey( item.bannerImageFile ) ) {
							Texture2D gachaTexture = resultParamList[ item.bannerImageFile ].texture;

							// Textures are stored by file name for InitGachaTopicMonster_e to pass
							// to the selection view.
							gachaBannerDic[ item.bannerImageFile ] = gachaTexture;
						}
						if ( !string.IsNullOrEmpty( item.bannerDetailImageFile ) && resultParamList.ContainsKey( item.bannerDetailImageFile ) ) {
							Texture2D gachaTexture = resultParamList[ item.bannerDetailImageFile ].texture;

							gachaBannerDic[ item.bannerDetailImageFile ] = gachaTexture;
						}
					}
				}
			}
		}
		//--------------------------------------------------
		// 画像ダイアログ
		else if ( type == typeof(ImageDialogConverter) ) {
			// Input comes back when no announce dialog is created.
			if ( !createAnnounceDialog( ( result as ImageDialogConverter.Result ), 1 ) ) {
				allUIEnabled( true );
			}
		}
		//--------------------------------------------------
		// 抽選対象リストから戻ってきた
		else if ( type == typeof(SummonDrawMonsterList) ) {
			//--------------------------------------------------
			// 押下を不可に
			allUIEnabled( false );
		
			//--------------------------------------------------
			// ガチャメニューに戻ってきた

			// ヘッダのみ出現
			ticker.setMessage( "gacha" );
			// The title bar, ticker and selection view are rebuilt after the draw list, then the
			// list is reloaded or the view set up again.
			initTitleBarWithHide( "title_gacha", titleButtonDelegate, false, false );
			titleBar.SetButtonString( MenuTitleBar.Button.left_e, MenuTitleBar.Kind.home_e );

			// 全てのUIの出現
			easeInUI();
			
			if ( isNeedReloadList ) {
				phase = Phase.GetSummonList_e;
			}
			else {
				phase = Phase.InitGachaTopicMonster_e;
			}
		}
		else if ( type == typeof(SummonGachaSelect_ScrollView) ) {
			// A return value from the selection view ends this mode with that value.
			ModeQuest.ReturnParam reallyResult = result as ModeQuest.ReturnParam;
			if ( reallyResult != null ) {
				menuExit( reallyResult );
			}
		}
	}

	/// <summary>
	/// フェードアウト後の処理
	/// </summary>
	protected virtual void processingAfterFading()
	{
		// Moves to the Boot scene.
		sceneChange( "Boot" ,true);
	}

	/// <summary>
	/// サモンで使用するUIの押下制御
	/// </summary>
	/// <param name="flg"></param>
	protected void allUIEnabled( bool flg )
	{
		if ( mainMenu != null ) {
			mainMenu.ButtonEnabled = flg;
		}
		if ( titleBar != null ) {
			// Title bar buttons change only when visible, so hidden buttons stay disabled.
			if ( titleBar.IsButtonVisible( MenuTitleBar.Button.left_e ) ) {
				titleBar.SetButtonEnable( MenuTitleBar.Button.left_e, flg );
			}
			if ( titleBar.IsButtonVisible( MenuTitleBar.Button.right_e ) ) {
				titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, flg );
			}
		}
		if ( gachaSelect != null ) {
			gachaSelect.SetSelectUIEnable( flg );
		}
		// ユーザステータス
		if ( userStatus != null ) {
			userStatus.AvatarEnabled = flg;
		}
		if ( monsDisp != null ) {
			monsDisp.IsControlEnabled = flg;
		}
	}

	/// <summary>
	/// キャンセルキー押下時処理
	/// </summary>
	/// <returns></returns>
	public override bool DefaultCancel()
	{
		// During the show-time scene the cancel key goes to that scene; on results it acts as the
		// right button, only when that button is visible and enabled.
		switch ( phase ) {
		//--------------------------------------------------
		// 演出中は演出側にキャンセルを渡す
		case Phase.WaitProduction_e:
			if ( _summonShowTime != null ) {
				_summonShowTime.DefaultCancel();
			}
			return true;

		//--------------------------------------------------
		// 結果表示中は右ボタンと同じ処理
		case Phase.DispResult_e:
			if ( titleBar != null && titleBar.IsButtonVisible( MenuTitleBar.Button.right_e ) && titleBar.IsButtonEnable( MenuTitleBar.Button.right_e ) ) {
				titleButtonDelegate( MenuTitleBar.Button.right_e );
			}
			return true;

		default:
			return base.DefaultCancel();
		}
	}

	/// <summary>
	/// カレントガチャを選択できるようにする
	/// </summary>
	public override void easeInUI()
	{
		// Shows the selection view and restarts its selection.
		if ( gachaSelect != null ) {
			gachaSelect.setVisible( true );
			gachaSelect.SelectStart();
		}
	}

	/// <summary>
	/// カレントガチャを選択できないようにする
	/// </summary>
	public override void easeOutUI()
	{
		// Hides the selection view and stops its selection.
		if ( gachaSelect != null ) {
			gachaSelect.setVisible( false );
			gachaSelect.SelectStop();
		}
	}

	/// <summary>
	/// マルチアスペック対応
	/// </summary>
	protected override void setMultiAspect()
	{
		// Applies the top aspect to the star panel.
		SceneBase._screen.setMultiAspectTop( rarePanel);
	}

	/// <summary>
	/// 抽選対象リスト表示中かどうかを判断する
	/// </summary>
	public override bool isRecallSameMenu()
	{
		// True while the draw list sub-scene is present.
		SummonDrawMonsterList dml = this.getSubScene<SummonDrawMonsterList>( false );
		return ( dml != null );
	}
}
