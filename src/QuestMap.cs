/*
 * Drives a Unity quest-map screen as a phase machine stepped once per frame in Update.
 * InitQuestMap only records the start quest and sets the load phase. Update then fades to black,
 * reloads the map and icon asset bundles, builds story nodes, route lines, map-change and event
 * nodes and the leader monster, waits for every monster to load, fades in and enables input.
 * Clicks go through questClickEventHandler, which walks the leader along the prev/next node chain,
 * switches map or records an event or special selection in the shared Status object that callers
 * poll. Exit and forced reloads run their own fade-out and map-change phase chains, and the static
 * view rectangle, reload flag and load counter are shared by every instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using ObneRix;
using ObneRix.Event;

/// <summary>
/// クエストマップ
/// </summary>
public class QuestMap : InitializedObjectBase
{
	//--------------------------------------------------------------------------
	//	const
	//--------------------------------------------------------------------------
	
	// フェードタイム
	private const float FADE_TIME = 0.3f;
	// マップノードMax数
	private const int MAX_MAP_NODE = 13;
	// スペシャルチェック時間
	private const float SPECIAL_CHECK_SECONDS = 60.0f;
	// リーダーモンスターのオフセット
	private const float LEADER_Z_OFFSET = -50f;
	// クエストモンスターのオフセット
	private const float MONSTER_Z_OFFSET = -20f;
	// モンスター初期スケール
	private const float NODE_MONSTER_DEFAULT_SCALE = 1.0f;
	// マップ移動ノード名
	private const string	NODENAME_NEXTMAP	= "nodeNextMap";
	/// <summary>
	/// getNode compares only the text before the first ':' of a template name, so a template named
	/// "nodePrevMap:xyz" matches this id, and createMapChangeNode uses the "xyz" part as the icon
	/// name.
	/// </summary>
	private const string	NODENAME_PREVMAP	= "nodePrevMap";
	// イベントノード名
	private const string	NODENAME_RAID		= "node_raid";
	/// <summary>
	/// The three event ids double as the GameObject names that createEventNode assigns.
	/// getQuestMapNodeWithNodeId and the click handler's switch match them by exact string.
	/// </summary>
	private const string	NODENAME_PVP		= "node_battle";
	private const string	NODENAME_SPECIAL	= "node_special";
	// ロードカウンター
	private const int UNLOAD_UNUSED_ASSETS_LOAD_COUNTER = 6;	
	
	//--------------------------------------------------------------------------
	//	variable
	//--------------------------------------------------------------------------
	// フェーズ
	private Phase phase = Phase.idle_e;
	// ロード中フラグ
	private bool isLoading = false;
	// 画面状態通知
	private UIEnabled uiEnabledDelegate = null;
	// 状態
	private Status status = new Status();
	// クエスト情報
	private QuestInfo questInfo = new QuestInfo();
	// 画面情報
	private ScreenSetting screen = null;
	// ノード場所の矩形
	private static Rect MAP_VIEW_RECT = new Rect(0f, 0f, 640f, 640f);
	// ルートノードの場所
	private Transform rootNode = null;
	// アイコンリソースノード
	private Transform iconRoot = null;
	// —リソース
	private QuestMapResource mapResource = null;
	/// <summary>
	/// Both bundles are loaded by loadProc and handed back to AssetBundleManager in
	/// releaseMapResource before each reload and on destroy.
	/// </summary>
	private QuestIconResource iconResource = null;
	/// <summary>
	/// Instance of the map prefab. It parents rootNode, and therefore the leader, the routes and
	/// the icons; event nodes are parented to it directly.
	/// </summary>
	private GameObject questMap = null;
	/// <summary>
	/// Added in InitializeObject and kept disabled except in exec_e when nothing is selected. Reset
	/// and fade-in turn it on; moves, map changes and event clicks turn it off.
	/// </summary>
	private QuestMapInput mapInput = null;
	private QuestMapView mapView = null;
	/// <summary>
	/// The leader is also an entry of mapMonsters, so it receives the same per-frame
	/// UpdatePosition, fades and load checks as node monsters.
	/// </summary>
	private QuestMapMonster leaderMonster = null;
	private QuestMapFade mapFade = null;
	/// <summary>
	/// Receives the button messages bound to every QuestMapNode in initMapResource. It stays
	/// disabled until the fade-in phase decides whether input is allowed.
	/// </summary>
	private UIMessageRoot messRoot = null;
	// ノードのリスト
	private List<QuestMapNode> nodeList = new List<QuestMapNode>(MAX_MAP_NODE);
	// クエストリスト
	private QuestMapList questList = new QuestMapList();
	// 配置モンスターリスト
	private List<QuestMapMonster> mapMonsters = new List<QuestMapMonster>();
	// Button押し続けた時のMessageRootインスタンス
	private UIMessageRoot messSpeedBoost = null;
	// モンスター速度変更用のモンスターのデフォルト設定
	private static readonly Vector3 MONSTER_SCALE = new Vector3( 10f, 10f, 1f );
	// RAIDBOSSラベルコンポーネント
	private UILabel raidBossLabel = null;
	// 現在イベントのノードコンポーネント
	private QuestMapNodeEvent  currentEventNode 	= null;
	// EDITキーの解析に使用する区切り
	private static readonly char[] NODENAME_SEPARATOR = new char[] { ':' };
	// アンロードカウンター
	private static int loadCounter = 0;
	//--------------------------------------------------------------------------
	//	property
	//--------------------------------------------------------------------------
	/// <summary>
	/// 強制的に配置することが出来るノードの数を取得/設定する
	/// </summary>
	public static int ForceSetAlreadyNodeCount
	{
		// Read by initQuestList to decide whether a repeated nodeId may be placed again. 0 means
		// duplicates are rejected with a warning.
		get { return forceSetAlreadyNodeCount; }
		set {
			forceSetAlreadyNodeCount = value;
			// Negative values are clamped, so setting -3 stores 0 and restores the plain duplicate
			// check.
			if( 0 > forceSetAlreadyNodeCount ) {
				forceSetAlreadyNodeCount = 0;
			}
		}
	}
	/// <summary>
	/// リロード中か？
	/// </summary>
	public static bool ForceReload
	{
		// Static, so a request made while no map exists is seen by the next instance. exec_e
		// consumes it and enters forceReload_e, and load_e clears it so a fresh load never
		// triggers a reload.
		get
		{
			return forceReload;
		}
		set
		{
			forceReload = value;
		}
	}
	/// <summary>
	/// Static backing fields: their values outlive any single QuestMap instance.
	/// </summary>
	private static int	forceSetAlreadyNodeCount = 0;
	private static bool	forceReload = false;
	
	//--------------------------------------------------------------------------
	//	public method
	//--------------------------------------------------------------------------
	/// <summary>
	/// QuestMapのステータスを返します
	/// </summary>
	/// <returns>ステータス</returns>
	public Status GetStatus()
	{
		// Status is a class, so callers get the live object and see later changes to category,
		// selection and movement without calling again.
		return status;
	}
	/// <summary>
	/// QuestMapを初期化
	/// </summary>
	/// <param name="quest">初期位置クエスト情報</param>
	/// <param name="selectedInfo">AP消費対象解放クエスト情報</param>
	/// <param name="eventInfo">選択されているイベント</param>
	/// <param name="raidEventList">Raidイベントリスト</param>
	/// <param name="uiEnabled">画面の制御を行うデリゲート</param>
	/// <param name="isInputCancel">強制的に入力をキャンセルするかどうか</param>
	public void InitQuestMap( QuestData.Info quest, object selectedInfo, EventInfo eventInfo, ObneRix.Event.Raid.RaidEventList raidEventList, UIEnabled uiEnabled, bool isInputCancel = false )
	{
		// 初期化
		questInfo.category = QuestCategory.Normal_e;
		// Nothing is loaded here; setting phase to load_e makes the next Update release the old
		// map and start loading questInfo.mapId.
		questInfo.currentQuest = quest;
		// A null quest or an empty mapId falls back to "MAP_000".
		questInfo.mapId = ( quest != null && !String.IsNullOrEmpty( quest.mapId ) ) ? quest.mapId : "MAP_000";
		questInfo.eventInfo = eventInfo;
		questInfo.raidEventList = raidEventList;
		// A null selectedInfo leaves any earlier selection in place. A non-null one also keeps
		// input disabled after the fade-in, as the fadeIn_e step checks selectInfo.
		if( selectedInfo != null )
		{
			status.selectInfo = selectedInfo;
		}
		status.category = QuestCategory.Normal_e;
		// When true, fadeIn_e leaves buttons and scrolling disabled even with no selection.
		status.forceInputCancel = isInputCancel;
		uiEnabledDelegate = uiEnabled;
		phase = Phase.load_e;
	}
	/// <summary>
	/// RAIDイベント情報をセットする
	/// </summary>
	/// <param name="raidEventList">Raidイベントリスト</param>
	public void SetRaidEventList( ObneRix.Event.Raid.RaidEventList raidEventList )
	{
		// Only updates a raid node that initEvent already created. When the event was PvP, out of
		// period or invalid, no such node exists and the call does nothing.
		QuestMapNodeEventRaid node = this.getQuestMapNodeWithNodeId( NODENAME_RAID ) as QuestMapNodeEventRaid;
		
		if( null == node ) {
			return;
		}
		
		// Passes the EventInfo stored by InitQuestMap, so only the raid list changes.
		node.SetRaidEvent( questInfo.eventInfo, raidEventList );
	}
	/// <summary>
	/// PvPイベント情報をセットする
	/// </summary>
	/// <param name="pvpEventList">PvPイベントリスト</param>
	public void SetPvPEventList( ObneRix.Event.PvP.PvPEventList pvpEventList )
	{
		// Same rule as the raid setter: without an existing PvP node the new list is dropped.
		QuestMapNodeEventPvP node = this.getQuestMapNodeWithNodeId( NODENAME_PVP ) as QuestMapNodeEventPvP;
		
		if( null == node ) {
			return;
		}
		
		node.SetPvPEvent( questInfo.eventInfo, pvpEventList );
	}
	/// <summary>
	/// マップの表示範囲調整を行います
	/// </summary>
	/// <param name="bounds">表示範囲矩形</param>
	public void SetMapBounds( Bounds bounds )
	{
		// Writes the static rectangle shared by all instances. Its x/y hold the bounds centre,
		// matching the (centre x, centre y, width, height) order initMapResource builds for
		// clipRange, and later loads clip to it.
		MAP_VIEW_RECT.x = bounds.center.x;
		MAP_VIEW_RECT.y = bounds.center.y;
		MAP_VIEW_RECT.width = bounds.size.x;
		MAP_VIEW_RECT.height = bounds.size.y;
		// mapInput and mapFade come from InitializeObject, so this must run after initialisation.
		mapInput.InputRect = MAP_VIEW_RECT;
		mapFade.SetRect( MAP_VIEW_RECT );
		// Resizes the press collider to the new width and height.
		this.initMapViewCollision();
	}
	/// <summary>
	/// QuestMapをリセットします
	/// </summary>
	public void Reset()
	{
		// changeMap leaves the phase in changeMap_e, which Update never leaves by itself. Calling
		// Reset there turns it into load_e, and the next frame loads the map id changeMap stored.
		if( phase == Phase.changeMap_e )
		{
			// マップロード中の再入はロード要求に戻して終了
			phase = Phase.load_e;
			return;
		}
		questInfo.category = QuestCategory.Normal_e;
		status.category = QuestCategory.Normal_e;
		status.selectInfo = null;
		status.isMoving = false;
		// messRoot and mapInput are assumed to exist here, so Reset needs InitializeObject to have
		// run.
		messRoot.IsEnabled = true;
		mapInput.enabled = true;
		this.VisibleUI( true );
	}
	/// <summary>
	/// ボタンのEnableを設定
	/// </summary>
	/// <param name="sw">有効:true / 無効:false</param>
	public void SetButtonEnable( bool sw )
	{
		if( messRoot == null ) {
			return;
		}
		messRoot.IsEnabled = sw;
	}
	/// <summary>
	/// UIの表示 / 非表示
	/// </summary>
	/// <param name="isVisible">表示状態</param>
	public void VisibleUI( bool isVisible )
	{
		// Only the raid, PvP and special event nodes are affected; missing nodes and nodes without
		// a UIPanel are skipped, and story nodes stay visible.
		string[] nodeName = new string[]{ NODENAME_RAID, NODENAME_PVP, NODENAME_SPECIAL };
		
		foreach( string targetNodeName in nodeName ) {
			QuestMapNodeEvent evNode = this.getQuestMapNodeWithNodeId( targetNodeName ) as QuestMapNodeEvent;
			if( null == evNode ) {
				continue;
			}
			
			UIPanel panel = evNode.gameObject.GetComponent<UIPanel>();
			if( panel != null ) {
				panel.enabled = isVisible;
			}
		}
	}
	/// <summary>
	/// 読み込み完了を返します
	/// </summary>
	/// <returns>読み込み完了：false / 終了：true</returns>
	public bool IsLoadComplete()
	{
		// isLoading is only true while loadProc waits, so this is also true before any load has
		// started.
		return !this.isLoading;
	}
	/// <summary>
	/// クエストマップクエストが処理中かを返します
	/// </summary>
	/// <returns>
	///  処理中:false / 待機中:true	
	/// </returns>
	public bool IsExec()
	{
		// True only in exec_e, the phase in which the map is interactive and refreshed each frame.
		return phase == Phase.exec_e;
	}
	/// <summary>
	/// リロード状態を取得する
	/// </summary>
	/// <returns>
	///  リロード状態:false / 待機中:true	
	/// </returns>
	public bool IsForceReload()
	{
		// True from the moment a reload is taken from ForceReload until questChange moves on to
		// changeMap_e.
		return ( phase == Phase.forceReload_e || phase == Phase.forceReloadWait_e );
	}
	/// <summary>
	/// マップ切り替え中かどうかの取得
	/// </summary>
	/// <returns>マップ切り替え中ならtrue</returns>
	public bool IsChangeMap()
	{
		return phase == Phase.changeMap_e;
	}
	/// <summary>
	/// クエスト終了確認
	/// </summary>
	/// <returns>終了していたら:true / 処理中:false</returns>
	public bool IsEnded()
	{
		return ( phase == Phase.end_e );
	}
	/// <summary>
	/// モンスターを移動させる
	/// </summary>
	/// <param name="questId">目的ポイントのクエストID</param>
	public void SetTargetPosition( string questId )
	{
		// Looks up only story nodes by quest id. The leader moves straight there without a route,
		// and status.isMoving is updated later by exec_e from leaderMonster.IsMove. An unknown id
		// does nothing.
		QuestMapNode target = nodeList.Find( ( qmn ) => {
			QuestMapNodeStory story = qmn as QuestMapNodeStory;
			if( story == null ) {
				return false;
			}
			return ( questId == story.QuestId );
		} );
		
		if( target != null && this.leaderMonster != null ) {
			this.leaderMonster.MoveTo( target.transform.localPosition );
		}
	}
	/// <summary>
	/// BG画像のフェード情報を設定する
	/// </summary>
	/// <param name="fromAlpha">フェード元の透明度</param>
	/// <param name="toAlpha">フェード先の透明度</param>
	/// <param name="duration">時間</param>
	public void SetFade( float fromAlpha, float toAlpha, float duration )
	{
		// Both overloads ignore the call when the fade component has not been created yet.
		if( this.mapFade != null ) {
			this.mapFade.SetFade( fromAlpha, toAlpha, duration );
		}
	}
	/// <summary>
	/// BG画像のフェード情報を設定する
	/// </summary>
	/// <param name="toAlpha">フェード先の透明度</param>
	/// <param name="duration">時間</param>
	public void SetFade( float toAlpha, float duration = QuestMap.FADE_TIME )
	{
		if( this.mapFade != null ) {
			this.mapFade.SetFade( toAlpha, duration );
		}
	}
	/// <summary>
	/// クエストマップのスクロール処理と当たり判定を設定する
	/// </summary>
	/// <param name="flag">有効にする場合は:true / 無効にする場合はfalse</param>
	public void SetMapViewEnabled( bool flag )
	{
		if( this.mapView != null ) {
			this.mapView.enabled = flag;
		}
	}
	/// <summary>
	/// クエストマップのスクロールを含むGameObject全体を表示
	/// </summary>
	/// <param name="flag">表示する場合は:true / 非表示にする場合:false</param>
	public void SetMapViewActiveRecursively( bool flag )
	{
		if( this.mapView != null ) {
			// Hides or shows the whole rootNode object, including icons, routes and the leader,
			// whereas SetMapViewEnabled only toggles the view component.
			VersionUtility.SetActive( this.mapView.gameObject, flag );
		}
	}
	/// <summary>
	/// モンスターのフェードを設定する
	/// </summary>
	/// <param name="targetAlpha">フェード先の透明度</param>
	public void SetMonsterFade( float targetAlpha )
	{
		foreach( QuestMapMonster monster in this.mapMonsters ) {
			// Uses a fixed 0.25 s duration, and the leader is included because it lives in
			// mapMonsters.
			monster.FadeTo( targetAlpha, 0.25f );
		}
	}
	/// <summary>
	/// QuestMapを終了処理開始
	/// </summary>
	public void Exit()
	{
		// 背景カメラのタッチ処理を初期化
		GUIManager gm = Singleton<GUIManager>.GetInstance();
		// Turns off the back-camera touch that Start turned on and fades to opaque. exit_e waits
		// for that fade, destroys the map UI, fades back out and ends in end_e, which IsEnded
		// reports.
		gm.SetBackCameraEventReceive( false );
		this.SetFade( 1.0f, QuestMap.FADE_TIME );
		phase = Phase.exit_e;
	}
	
	//--------------------------------------------------------------------------
	//	private method
	//--------------------------------------------------------------------------
	/// <summary>
	/// nodeIdからノードを取得
	/// </summary>
	/// <param name="nodes">ノード</param>
	/// <param name="nodeId">ノードID</param>
	/// <returns>ノードがあればノード / なければnull</returns>
	private Transform getNode( Transform[] nodes, string nodeId )
	{
		// Returns the first transform whose name, up to the first ':', equals nodeId. For example
		// "nodeNextMap:arrow" matches "nodeNextMap".
		return Array.Find( nodes, ( p ) => {
			string[] separateNodeId = p.name.Split( NODENAME_SEPARATOR );
			if( separateNodeId == null ) {
				return false;
			}
			return separateNodeId[ 0 ] == nodeId;
		} );
	}
	/// <summary>
	/// ストーリーノード情報を取得
	/// </summary>
	/// <param name="questId">クエストインデックス</param>
	/// <returns>ノードがあればノード / なければnull</returns>
	private QuestMapNodeStory getQuestMapNode( string questId )
	{
		// Only QuestMapNodeStory entries are considered, in list order. Nodes inserted at the head
		// by a forced duplicate are found before older ones with the same quest id.
		return this.nodeList.Find( ( qmn ) => {
			QuestMapNodeStory story = qmn as QuestMapNodeStory;
			if( story == null ) {
				return false;
			}
			return ( questId == story.QuestId );
		} ) as QuestMapNodeStory;
	}
	/// <summary>
	/// nodeIdからノードを取得
	/// </summary>
	/// <param name="nodeId">ノードID</param>
	/// <returns>ノードがあればノード / なければnull</returns>
	private QuestMapNode getQuestMapNodeWithNodeId( string nodeId )
	{
		// Compares the full GameObject name. Story icons carry their template's full name,
		// map-change icons are renamed to the part before ':', and event nodes carry the
		// NODENAME_* constants.
		return this.nodeList.Find( ( qmn ) => {
			return ( null != qmn ) ? ( nodeId == qmn.name ) : false;
		} );
	}
	/// <summary>
	/// nodeIdからノードリストを取得(#1583 対応)
	/// </summary>
	/// <param name="nodeId">ノードID</param>
	/// <returns>ノードがあればノード / なければnull</returns>
	private List<QuestMapNode> getQuestMapNodeListsWithNodeId( string nodeId )
	{
		// List.FindAll returns an empty list when nothing matches. initQuestList uses the count to
		// limit how many nodes may share one id.
		return this.nodeList.FindAll( ( qmn ) => {
			return ( null != qmn ) ? ( nodeId == qmn.name ) : false;
		} );
	}
	/// <summary>
	/// モンスターを移動させる
	/// </summary>
	/// <param name="route">ルート</param>
	private void setMonsterMove( QuestMapNode[] route )
	{
		// An empty route, such as a click on the quest the leader already stands on, skips the
		// move. MoveTime is reset to 1 here, while a press on the view sets it to 2.
		if( route != null && route.Length > 0 && this.leaderMonster != null ) {
			this.leaderMonster.MoveWithRoute( route );
			this.status.isMoving = true;
			messSpeedBoost.IsEnabled = true;
			this.leaderMonster.MoveTime = 1f;
		}
		// Recentring and disabling map input happen even when the leader does not move, so the map
		// stays locked after any quest click until Reset.
		this.mapView.IsAdjustCenter = true;
		this.mapInput.enabled = false;
	}
	/// <summary>
	/// リーダーの位置を設定
	/// </summary>
	private void setLeaderPosition()
	{
		// The leader goes to the current quest's node. Failing that, it goes to a quest chosen by
		// category. Failing that, it sits at the origin with a null Node, and loadEnd_e then
		// registers it with no node.
		Vector3 pos = Vector3.zero;
		QuestMapNode node = null;
		
		if( this.questInfo.currentQuest != null )
		{
			node = this.getQuestMapNode( this.questInfo.currentQuest.questId );
		}
		// クエストノードがない場合
		if( node == null )
		{
			// 選択倉庫のクエスト情報から推測
			switch( this.questInfo.category )
			{
			case QuestCategory.Normal_e:
				this.questInfo.currentQuest = QuestData.getLastQuest( 1 );
				break;
			case QuestCategory.Special_e:
				this.questInfo.currentQuest = UserQuestData.GetDayOfWeekToday( 2 );
				break;
			case QuestCategory.Event_e:
				break;
			default:
				Debug.LogError( "unknown category {0} ({1})", this.questInfo.category.ToString(), (int)this.questInfo.category );
				return;
			}
			// クエストノードがある場合は設定
			if( this.questInfo.currentQuest != null )
			{
				node = this.getQuestMapNode( this.questInfo.currentQuest.questId );
			}
		}
		
		// リーダーに設定
		if( node != null )
		{
			pos = node.transform.localPosition;
		}
		if( this.leaderMonster != null )
		{
			this.leaderMonster.Position = pos;
			this.leaderMonster.Node = node;
		}
	}
	/// <summary>
	/// スペシャルクエストの情報を確認する
	/// </summary>
	private void checkSpecialQuest()
	{
		// 現在選択されているクエストがスペシャルなら処理を行わない
		if( this.questInfo.category == QuestCategory.Special_e )
		{
			return;
		}
		// 規定の時間に達していない場合は処理を行わない
		this.questInfo.specialCheckTime += UnityEngine.Time.deltaTime;
		if( this.questInfo.specialCheckTime < QuestMap.SPECIAL_CHECK_SECONDS )
		{
			return;
		}
		// Subtracting keeps the overshoot, so a total of 60.02 leaves 0.02 and the period does not
		// drift. loadEnd_e presets the timer to 60 so the first call checks at once.
		this.questInfo.specialCheckTime -= QuestMap.SPECIAL_CHECK_SECONDS;
		
		QuestMapNodeSpecial nodeSp = this.getQuestMapNodeWithNodeId( NODENAME_SPECIAL ) as QuestMapNodeSpecial;
		if( null != nodeSp ) {
			// The special node shows its new mark only while a special-category quest that has not
			// been played exists.
			nodeSp.IsNew = this.questList.IsExistsNotPlayQuestWithCategory( ObneRix.QuestCategory.Special_e );
		}
	}
	/// <summary>
	/// マップを変更開始
	/// </summary>
	/// <param name="mapId">マップID</param>
	private void changeMap( string mapId )
	{
		// Input is locked and the screen fades to black. The phase then stays in changeMap_e until
		// Reset or InitQuestMap switches it to load_e, which loads this map id.
		this.mapInput.enabled = false;
		this.messRoot.IsEnabled = false;
		this.questInfo.mapId = mapId;
		this.questList.CurrentMapId = mapId;
		this.phase = Phase.changeMap_e;
		this.SetFade( 1.0f, QuestMap.FADE_TIME );
	}
	/// <summary>
	/// マップリソースをロード開始
	/// </summary>
	private void loadMapResource()
	{
		// The coroutine is started by name so that loadProc can stop itself with
		// StopCoroutine("loadProc").
		this.StartCoroutine( "loadProc" );
	}
	/// <summary>
	/// マップリソースを解放
	/// </summary>
	private void releaseMapResource()
	{
		// Destroys node objects first, then the map object with everything under rootNode. The
		// leader reference and mapMonsters are cleared only when a map object still existed, and
		// bundles are released last.
		AssetBundleManager abm = SingletonGO<AssetBundleManager>.GetInstance();
		
		foreach( var node in this.nodeList )
		{
			if( node == null || node.gameObject == null )
			{
				continue;
			}
			UnityEngine.Object.Destroy( node.gameObject );
		}
		this.nodeList.Clear();
		if( this.questMap != null )
		{
			UnityEngine.Object.Destroy( this.questMap );
			this.questMap = null;
			this.leaderMonster = null;
			this.mapMonsters.Clear();
		}
		
		if( this.mapResource != null )
		{
			abm.releaseAssetBundle( this.mapResource );
			this.mapResource = null;
		}
		if( this.iconResource != null )
		{
			abm.releaseAssetBundle( this.iconResource );
			this.iconResource = null;
		}
	}
	/// <summary>
	/// リソースロードコルーチン
	/// </summary>
	/// <returns>終了コード</returns>
	private IEnumerator loadProc()
	{
		// isLoading is raised before the bundle requests so that IsLoadComplete holds the
		// loadMapResource_e phase until both are ready.
		AssetBundleManager abm = SingletonGO<AssetBundleManager>.GetInstance();
		
		this.isLoading = true;
		// マップリソースをロード
		mapResource = abm.loadQuestMapResource( questInfo.mapId );
		iconResource = abm.loadQuestIconResource( "QuestMapIcon" );
		
		// When either bundle cannot be obtained the flag is cleared at once, so the phase machine
		// goes on, and initMapResource logs an error when mapResource is null.
		if( mapResource == null || iconResource == null )
		{
		    isLoading = false;
		    this.StopCoroutine( "loadProc" );
		    yield return null;
		}
		else
		{
			// ロード完了まで待つ.
			while( !mapResource.isComplete || !iconResource.isComplete )
			{
			    yield return null;
			}
		}
		
		this.isLoading = false;
	}
	/// <summary>
	/// UIのクリーンアップ
	/// </summary>
	private void cleanupUI()
	{
		// Removes the map through GUIManager and drops the reference, so a later
		// releaseMapResource finds no map object to destroy.
		GUIManager gm = Singleton<GUIManager>.GetInstance();
		
		if( questMap != null )
		{
			gm.DestroyUI( questMap );
		}
		questMap = null;
	}
	/// <summary>
	/// マップリソース初期設定
	/// </summary>
	private void initMapResource()
	{
	    // The build order matters. rootNode must exist before the view, iconRoot before the quest
	    // list, nodes before initMapNode links them, and nodes before the leader is placed on one.
	    // Scroll limits come after all content, and buttons are bound last so every created node
	    // gets the click handler.
	    if( this.mapResource == null )
		{
	        Debug.LogError("mapResource is null");
	        return;
	    }

        this.questMap = this.mapResource.createObject();
        if( questMap == null )
		{
            Debug.LogError( "error" );
            Debug.Break();
            return;
        }

        // Assigning transform.parent keeps the world position, so the prefab's local position is
        // read first and restored after reparenting.
        var pos = this.questMap.transform.localPosition;
        var panel = this.questMap.GetComponent<UIPanel>();

        this.questMap.transform.parent = this.transform;
        this.questMap.transform.localPosition = pos;
        this.questMap.transform.localScale = Vector3.one;

        // The map is clipped to MAP_VIEW_RECT; a UIPanel is added when the prefab lacks one.
        if( panel == null )
		{
            panel = this.questMap.AddComponent<UIPanel>();
        }

        if( panel != null )
		{
            Vector4 clipRange = new Vector4(MAP_VIEW_RECT.x, MAP_VIEW_RECT.y, MAP_VIEW_RECT.width, MAP_VIEW_RECT.height);
            panel.clipping = UIDrawCall.Clipping.AlphaClip;
            panel.clipRange = clipRange;
        }

        // The prefab must contain a direct child named "rootNode", which carries the view
        // component and parents the leader.
        this.rootNode = this.questMap.transform.Find( "rootNode" );
        this.mapView = this.rootNode.gameObject.AddComponent<QuestMapView>();
        this.mapView.CallInitialize();
        this.mapView.ViewRect = QuestMap.MAP_VIEW_RECT;
        // The view ignores events while any dialog is open or while UIMessageManager reports input
        // disabled, for example during the loading image.
        mapView.SetEnableExCallback( new QuestMapView.EnableExCallback( ( questMapView ) => {
        	if( Singleton<GUIManager>.GetInstance().GetDialogCount() != 0 ) {
        		return false;
        	}
        	// loadimageが生成されているときはイベント生成しない
        	if( !Singleton<UIMessageManager>.GetInstance().IsEnabledInput ) {
        		return false;
        	}
        	return true;
        } ) );
        this.mapInput.EventReceiver = this.mapView.gameObject;
        this.iconRoot = this.rootNode.Find( "iconNode" );
        this.initQuestList();
        // Only the normal category links story nodes and draws routes. Special maps such as the
        // one questChange loads get nodes but no chain.
        if( this.questInfo.category == QuestCategory.Normal_e ) {
        	this.initMapNode();
        }
        this.initLeaderMonster();
        this.initEvent();

        if( this.questInfo.category == QuestCategory.Normal_e ) {
        	// Normal maps allow zooming from 0.66 to 1.5, other categories only from 0.85 to 1.25.
        	this.mapView.SetScaleMinMax( 0.66f, 1.5f );
        } else {
        	this.mapView.SetScaleMinMax( 0.85f, 1.25f );
        }
        this.mapView.CalcScrollLimit();
        // Clamps the position taken from the leader into the newly computed scroll limits.
        this.mapView.AdjustScrollLimit( this.mapView.Position );
        
        UIMessageManager.BindButtonMessage<QuestMapNode>( messRoot, questMap, this.questClickEventHandler );
        this.messRoot.IsEnabled = false;
	}
	/// <summary>
	/// クエストリストを初期化
	/// </summary>
	private void initQuestList()
	{
		Transform node;
		// Template transforms under iconNode supply names and positions only. New icons are
		// created beside them, and the templates are destroyed at the end. The array is taken
		// before any icon is created, so the new icons are not in it.
		Transform[] nodeArray = VersionUtility.GetComponentsInChildren<Transform>(this.iconRoot);
		
		this.questList.InitQuestList(
			this.questInfo.category, this.questInfo.mapId,
			(info) => {
				// 設定可能な場所を探す
				node = this.getNode( nodeArray, info.nodeId );
				if( node == null ) {
					return;
				}
				// すでに設定されているかチェック
				bool forceSetAlready = false;
				
				// When duplicates are allowed, existing nodes with this id are moved to world x =
				// -10 and the new node goes to the list head. With a count of 1, the first
				// duplicate finds 1 node and is placed, while the second finds 2 > 1 and is
				// skipped.
				if( 0 < ForceSetAlreadyNodeCount ) {
					// ノードが確定されていて強引に表示するならば、
					List<QuestMapNode> targetList = this.getQuestMapNodeListsWithNodeId( info.nodeId );
					if( null != targetList && 0 < targetList.Count ) {
						// ノードの配置数が範囲を超えている場合は配置しない
						if( targetList.Count > ForceSetAlreadyNodeCount ) {
							return;
						}
						// 取得したノードをレイヤー座標を移動させる
						foreach( QuestMapNode movable in targetList ) {
							movable.transform.position = new Vector3( -10.0f, 0, movable.transform.position.z );
						}
						forceSetAlready = true;
					}
				}else
				if( null != this.getQuestMapNodeWithNodeId( info.nodeId ) ) {
					Debug.LogWarning( "{0} already exists [ questId:{1}, questName:{2} ]", info.nodeId, info.questId, info.Name );
					return;
				}
				// ノードを生成
				this.createQuestMapNode( node, info, ( this.questInfo.category == QuestCategory.Normal_e ), forceSetAlready );
			}
		);
		
		if( this.questInfo.category == QuestCategory.Normal_e ) {
			// 次のマップへのノードの確認
			{
				// The next-map node appears only when the quest after this map's last quest is
				// enabled. The previous-map node appears whenever an earlier quest exists.
				QuestData.Info info = this.questList.GetNextQuest( this.questList.GetLastQuestId( null ) );
				if( info != null && UserQuestData.IsQuestEnable(info.questId) ) {
					node = this.getNode( nodeArray, NODENAME_NEXTMAP );
					if( node != null ) {
						this.createMapChangeNode( node, info, false );
					}
				}
			}
			// 前のマップへのノードの確認
			{
				QuestData.Info info = this.questList.GetPrevQuest( this.questList.GetFirstQuestId( null ) );
				if( info != null ) {
					node = this.getNode( nodeArray, NODENAME_PREVMAP );
					if( node != null ) {
						this.createMapChangeNode( node, info, true );
					}
				}
			}
		}
		
		// 作成ノードを削除
		foreach( Transform child in nodeArray )
		{
			if( child.name != "iconNode" ) {
				UnityEngine.Object.Destroy( child.gameObject );
			}
		}
	}
	/// <summary>
	/// マップ情報を初期化
	/// </summary>
	private void initMapNode()
	{
		int clearedQuestCount = this.questList.ClearCount;
		var arrowSetting = QuestMapNodeStory.GetArrowSetting();
		// The guide arrow appears only while no quest on this map list is cleared (and the
		// configured maximum is above 0), and it goes on the quest at index 0.
		if( arrowSetting != null && clearedQuestCount < arrowSetting.maxQuestClearCount && clearedQuestCount == 0 ) {
			QuestData.Info arrowQuestInfo = this.questList.GetQuestAtIndex(clearedQuestCount);
			if( arrowQuestInfo != null ) {
				QuestMapNodeStory questMapNode = this.getQuestMapNode( arrowQuestInfo.questId );
				if( questMapNode != null ) {
					questMapNode.SetArrow();
				}
			}
		}
		
		// Links each story node to its neighbours on the same map only, so routes never cross into
		// another map. Map-change nodes are left unlinked.
		foreach( var node in this.nodeList )
		{
			QuestMapNodeStory story = node as QuestMapNodeStory;
			if( story == null )
			{
				continue;
			}
			// マップ移動ノードは何もしない
			if( node.name == NODENAME_NEXTMAP || node.name == NODENAME_PREVMAP )
			{
				continue;
			}
			// 次のクエストオブジェクトを取得
			var info = this.questList.GetNextQuest( story.QuestId );
			if( info != null && info.mapId == this.questInfo.mapId )
			{
				story.nextQuest = this.getQuestMapNode( info.questId );
			}
			info = this.questList.GetPrevQuest( story.QuestId );
			if( info != null && info.mapId == this.questInfo.mapId )
			{
				story.prevQuest = this.getQuestMapNode( info.questId );
			}

			// ルートを生成
			if( story.nextQuest != null )
			{
				// The route is active when the next quest is enabled, gray otherwise.
				var routeObject = this.iconResource.createIcon( story.nextQuest.Enabled? "questmap_way_active" : "questmap_way_gray" );

				var route = routeObject.transform;
				// The sprite starts at this node, is stretched to the distance and rotated towards
				// the next node. For vec = (100, -100) the length is about 141.4, Angle gives 45,
				// the dot with up is negative, so the rotation is 315°, pointing down-right.
				var vec = story.nextQuest.transform.localPosition - node.transform.localPosition;
				float magnitude = vec.magnitude;
				float angle = Vector3.Angle( Vector3.right, vec );
				var route_scale = new Vector3( magnitude, route.localScale.y * 2, 1 );
				if( Vector3.Dot( Vector3.up, vec ) < 0)
				{
					angle = 360 - angle;
				}
				
				route.parent = this.iconRoot;
				route.localRotation = Quaternion.Euler(0, 0, angle);
				route.localPosition = node.transform.localPosition;
				route.localScale = route_scale;
			
				story.nextRoute = routeObject;
				// Both ends share the same route object, so either node can reach it.
				story.nextQuest.prevRoute = routeObject;
			}
		}
	}
	/// <summary>
	/// 代表キャラクターを設定
	/// </summary>
	private void initLeaderMonster()
	{
		// Special maps have no leader; the leader is rebuilt from the first monster of the deck on
		// every load.
		if( this.questInfo.category == QuestCategory.Special_e )
		{
			return;	// スペシャル処理
		}
		// リーダーデッキをセット
		var deck = UserMonsterData.GetMonster( UserData.GetDeck( deckId: -1 )[0] );

		// すでに配置しているリーダーモンスターを削除
		if( this.leaderMonster != null )
		{
			// The old leader is taken out of mapMonsters before destruction so that per-frame
			// updates never touch a destroyed object.
			this.mapMonsters.Remove(this.leaderMonster);
			UnityEngine.Object.Destroy( this.leaderMonster.gameObject );
		}

		// 新しいリーダーを生成
		float modelScale = LocalizedData.GetSystemParameterFloat( LocalizedData.SYSTEM_PARAM_KEY_LEADER_MONSTER_SCALE, 1.0f );
		// A missing deck monster gives id 0; the scale comes from a system parameter with 1.0 as
		// default.
		this.leaderMonster = this.createMapMonster( null, deck != null ? deck.monsterId : (uint)0, modelScale );
		// The view follows the leader and starts centred on its final position.
		this.mapView.LookAtTarget = this.leaderMonster;
		this.setLeaderPosition();
		this.mapView.Position = this.leaderMonster.Position;
	}
	/// <summary>
	/// 特殊処理
	/// </summary>
	private void initEvent()
	{
		EventInfo eventInfo = this.questInfo.eventInfo;
		
		// The special node is created for every category. Raid or PvP nodes are added only when
		// the event is in period and valid, and any valid non-PvP event is treated as raid.
		initSpecialQuest();
		
		if( eventInfo == null ) { return; }
		
		// 更新対象のイベント情報であるか
		if( eventInfo.checkConditionEventPeriod() && eventInfo.isEventType_Valid() ) {
			if( eventInfo.isEventType_PvP() ) {
				initPvPEvent( eventInfo );
			} else {
				initRaidEvent( questInfo.raidEventList );
			}
		}
	}
	/// <summary>
	/// スペシャルクエスト追加
	/// </summary>
	private void initSpecialQuest() {
		this.createSpecialQuestNode();
	}
	/// <summary>
	/// レイド追加
	/// </summary>
	/// <param name="raidList">レイドイベントリスト</param>
	private void initRaidEvent( ObneRix.Event.Raid.RaidEventList raidList ) {
		if( raidList != null ) {
			createRaidBossNode( raidList );
		}
	}
	/// <summary>
	/// PvP追加
	/// </summary>
	/// <param name="ei">イベント情報</param>
	private void initPvPEvent( EventInfo ei ) {
		if( ei == null ) {
			return;
		}
		// ボスデータ取得
		ObneRix.Event.PvP.PvPEventList pvpEventList = ObneRix.Event.PvP.GetPvPEventList();
		
		if( pvpEventList != null ) {
			createPvPEventNode( ei, pvpEventList );
		}
	}
	/// <summary>
	/// Viewの当たり判定設定
	/// </summary>
	private void initMapViewCollision() {
		// A box collider covering the whole view rect forwards presses to a separate message root.
		// Exec_e enables it only while the leader moves or the fade is visible on normal maps, and
		// a press sets the leader's MoveTime to 2.
		BoxCollider cl;
		UIMessage msg;
		
		cl = this.collider as BoxCollider;
		msg = this.gameObject.GetComponent<UIMessage>();
		if( cl == null ) {
			cl = this.gameObject.AddComponent<BoxCollider>();
		}
		// The root and message component are created once and reused when SetMapBounds calls this
		// again to resize the collider.
		if( this.messSpeedBoost == null ) {
			this.messSpeedBoost = this.gameObject.AddComponent<UIMessageRoot>();
			this.messSpeedBoost.CallInitialize();
		}
		if( msg == null ) {
			msg = this.gameObject.AddComponent<UIMessage>();
			msg.CallInitialize();
			msg.Root = this.messSpeedBoost;
		}
		
		cl.center = Vector3.zero;
		cl.size = new Vector3( QuestMap.MAP_VIEW_RECT.width, QuestMap.MAP_VIEW_RECT.height, 1f );
		cl.enabled = true;
		
		msg.SetEventHandler( UIMessage.Event.OnPress, this.viewPressDelegate );
		this.messSpeedBoost.AddMessage( msg );
	}
	/// <summary>
	/// クエストノードを作成
	/// </summary>
	/// <param name="node">ノード</param>
	/// <param name="info">クエスト情報</param>
	/// <returns>クエストノード</returns>
	private QuestMapNodeStory createQuestMapNode( Transform node, QuestData.Info info, bool isShowDisabled, bool insertHead )
	{
		GameObject iconObject;
		Transform icon = null;
		string buttonName;
		
		// Enabled and cleared are read from user data; uncleared enabled quests also get a scale
		// animation on normal maps.
		var enabled = UserQuestData.IsQuestEnable(info.questId);
		var cleared = UserQuestData.IsQuestCleared(info.questId);
		
		// アイコンを作成
		if( enabled || isShowDisabled )
		{
			buttonName = info.buttonName;
			// Without a usable button asset the icon falls back to "questicon_blue" for an enabled
			// uncleared quest, and "questicon_red" for a cleared quest or a shown locked one.
			if( string.IsNullOrEmpty( buttonName ) || 
				!this.iconResource.IsContainsAsset( buttonName ) )
			{
				buttonName = string.Format( "{0}icon_{1}", "quest",
					(enabled && !cleared)? "blue" : "red" );
			}
			
			icon = this.createMapIcon( node, buttonName );
		    if (icon == null) {
		        return null;
		    }
		}
		
		// A locked quest with isShowDisabled false gets no icon and no node.
		if( icon == null )
		{
			return null;
		}
		
		iconObject = icon.gameObject;
		
		// クエストノードにアイコンを設定
		var story = iconObject.AddComponent<QuestMapNodeStory>();
		story.CallInitialize();
		story.SetQuest( info, true, this.questInfo.eventInfo, this.iconResource );
		// insertHead is true only for forced duplicates, so the newest duplicate is found first by
		// getQuestMapNode.
		if( insertHead ) {
			this.nodeList.Insert( 0, story );
		} else {
			this.nodeList.Add( story );
		}
		
		if( questInfo.category == QuestCategory.Normal_e ) {
			if( enabled && !cleared ) {
				story.StartScaleAnimation();
			}
		}
		
		// クエスト名
		if( enabled )
		{
			// Tries a left-pivot "questname" child of the template, then a centred
			// "questname_center" child. Locked quests get no label.
			UILabel quest_name = createNameLabel( node, iconObject, "questname", info.Name, UIWidget.Pivot.Left);
			if( null == quest_name ) {
				quest_name = createNameLabel( node, iconObject, "questname_center", info.Name, UIWidget.Pivot.Center);
			}
			story.SetQuestLabel( quest_name );
		}
		
		// モンスター
		if( info.monsterId > 0)
		{
			createMapMonster(story, info.monsterId, info.modelScale );
		}
		
		return story;
	}
	/// <summary>
	/// マップ変更ノードを作成
	/// </summary>
	/// <param name="node">ノード</param>
	/// <param name="quest">移動先のクエスト情報</param>
	/// <param name="prevNode">前のマップへのノードならtrue</param>
	/// <returns>クエストノード</returns>
	private QuestMapNodeStory createMapChangeNode( Transform node, QuestData.Info quest, bool prevNode )
	{
		Transform icon;
		// The part before ':' becomes the node name, so clicks match NODENAME_NEXTMAP or
		// NODENAME_PREVMAP exactly. The part after it is the icon, e.g. "nodeNextMap:arrow" gives
		// icon "arrow".
		string[] separateNodeId = node.name.Split( NODENAME_SEPARATOR );
		QuestMapNodeStory story = null;
		
		if( separateNodeId.Length == 0 ) { return null; }
		
		icon = this.createMapIcon( node, ( separateNodeId.Length >= 2 ) ? separateNodeId[ 1 ] : String.Empty );
		if( icon != null )
		{
			icon.name = separateNodeId[ 0 ];
			
			story = icon.gameObject.AddComponent<QuestMapNodeStory>();
			story.CallInitialize();
			story.SetQuest( quest, false, this.questInfo.eventInfo, this.iconResource );
			if( prevNode )
			{
				// The previous-map node is always enabled; the next-map node keeps whatever state
				// SetQuest gave it.
				story.Enabled = true;
			}
			// The map name comes from localized text keyed by the target map id and is inserted
			// into the "goToMapWithMapName" format; no label is made when the text is empty.
			string text = LocalizedData.GetText( 1300, quest.mapId, false );
			if( !String.IsNullOrEmpty( text ) ) {
				text = String.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.QuestMenuLib, "goToMapWithMapName" ), text );
				createNameLabel( node, icon.gameObject, "mapname", text, UIWidget.Pivot.Center );
			}
		}
		if( story != null ) {
			this.nodeList.Add( story );
		}
		
		return story;
	}
	/// <summary>
	/// イベントノード作成
	/// </summary>
	/// <param name="iconName">アイコン名</param>
	/// <param name="nodeName">ノード名</param>
	/// <param name="isFixPosition">false:リソースの位置に固定/true:リソースが固定する位置に置く</param>
	/// <typeparam name="T">クエストノード</typeparam>
	/// <returns>生成したノード</returns>
	private T createEventNode<T>( string iconName, string nodeName, bool isFixPosition ) where T : QuestMapNodeEvent
	{
		// Event icons keep their prefab position, plus screen.offsetY when that is positive. With
		// isFixPosition they are parented to the map object rather than to rootNode, which carries
		// the view component.
		GameObject iconObject;
		Transform node;
		Vector3 pos = Vector3.zero, scale;
		T target = null;
		
		if( string.IsNullOrEmpty( iconName ) || string.IsNullOrEmpty( nodeName ) ) {
			return null;
		}
		
		iconObject = this.iconResource.createIcon( iconName );
		if( iconObject == null )
		{
			Debug.LogError( "QuestMap:icon name not found [ {0} ]", iconName );
			return null;
		}
		
		node = iconObject.transform;
		pos = node.localPosition;
		// Position and scale are saved before reparenting because the parent change alters the
		// local values.
		scale = node.localScale;
		if( this.screen != null && this.screen.offsetY > 0 ) {
			pos.y += this.screen.offsetY;
		}
		
		if( isFixPosition ) {
			node.parent = this.questMap.transform;
		}
		node.name = nodeName;
		node.localPosition = pos;
		node.localScale = scale;
		
		target = iconObject.AddComponent<T>();
		target.CallInitialize();
		target.Enabled = true;
		this.nodeList.Add( target );
		
		return target;
	}
	/// <summary>
	/// スペシャルクエスト
	/// </summary>
	/// <returns>生成したノード</returns>
	private QuestMapNodeEvent createSpecialQuestNode() {
		QuestMapNodeSpecial node = null;
		
		// Shares createEventNode's checks, so a missing "Mapicon_Special" asset only logs and
		// returns null.
		node = createEventNode<QuestMapNodeSpecial>( "Mapicon_Special", NODENAME_SPECIAL, true );
		if( null == node ) {
			return null;
		}
		
		return node;
	}
	/// <summary>
	/// RAIDボス
	/// </summary>
	/// <param name="raidEventList">レイドイベントリスト</param>
	/// <returns>生成したノード</returns>
	private QuestMapNodeEvent createRaidBossNode( ObneRix.Event.Raid.RaidEventList raidEventList ) {
		QuestMapNodeEventRaid node = null;
		
		// The label is cleared first so that a failed creation leaves no stale label for
		// refreshNode to update.
		raidBossLabel = null;
		
		if( raidEventList == null ) {
			return null;
		}
		
		node = createEventNode<QuestMapNodeEventRaid>( "raidicon", NODENAME_RAID, true );
		if( null == node ) {
			return null;
		}
		
		node.SetRaidEvent( questInfo.eventInfo, raidEventList );
		// Keeping the label and node lets refreshNode copy NodeLabelText into the label every exec
		// frame.
		raidBossLabel = ObneRix.Event.Raid.createRaidNameIcon( node.transform, node.NodeLabelText );
		currentEventNode = node;
		
		// 他プレイヤー表示の為に台座表示
		if( raidEventList != null ) {
			float modelScale = LocalizedData.GetSystemParameterFloat( LocalizedData.SYSTEM_PARAM_KEY_RAID_BOSS_SCALE, NODE_MONSTER_DEFAULT_SCALE );
			// A monster id of 0 or less is replaced by 1, so a raid node always shows a monster.
			createMapMonster( node, raidEventList.monsterId <= 0 ? 1 : raidEventList.monsterId, modelScale );
		}
		
		return node;
	}
	/// <summary>
	/// PvP配置
	/// </summary>
	/// <param name="eventInfo">イベント情報</param>
	/// <param name="pvpEventList">PvPイベントリスト</param>
	/// <returns>生成したノード</returns>
	private QuestMapNodeEvent createPvPEventNode( EventInfo eventInfo, ObneRix.Event.PvP.PvPEventList pvpEventList ) {
		QuestMapNodeEventPvP node = null;
		
		raidBossLabel = null;
		
		if( pvpEventList == null ) {
			return null;
		}
		
		// PvP uses the same "raidicon" asset and raid name label as raid; a monster is added only
		// for a positive id.
		node = createEventNode<QuestMapNodeEventPvP>( "raidicon", NODENAME_PVP, true );
		if( null == node ) {
			return null;
		}
		
		node.SetPvPEvent( eventInfo, pvpEventList );
		raidBossLabel = ObneRix.Event.Raid.createRaidNameIcon( node.transform, node.NodeLabelText );
		currentEventNode = node;
		
		// 他プレイヤー表示の為に台座表示
		if( pvpEventList != null ) {
			if( 0 < pvpEventList.monsterId ) {
				float modelScale = LocalizedData.GetSystemParameterFloat( LocalizedData.SYSTEM_PARAM_KEY_RAID_BOSS_SCALE, NODE_MONSTER_DEFAULT_SCALE );
				createMapMonster( node, pvpEventList.monsterId, modelScale );
			}
		}
		
		return node;
	}
	
	/// <summary>
	/// マップアイコンを作成
	/// </summary>
	/// <param name="node">ノード</param>
	/// <param name="iconName">アイコン名</param>
	/// <returns>アイコン</returns>
	private Transform createMapIcon( Transform node, string iconName )
	{
		// The icon is placed under iconRoot at the template's position and given the template's
		// full name, which later lookups and click handling rely on.
		var iconObject = this.iconResource.createIcon(iconName);
		if (iconObject == null)
		{
			Debug.LogError("QuestMap:icon name not found [ {0} ]", iconName);
			return null;
		}
		
		var icon = iconObject.transform;
		var scale = icon.localScale;
		icon.parent = this.iconRoot;
		icon.name = node.name;
		icon.localPosition = node.localPosition;
		icon.localScale = scale;
		return icon;
	}
	/// <summary>
	/// モンスター作成
	/// </summary>
	/// <param name="node">ノード</param>
	/// <param name="monsterId">モンスターID</param>
	/// <param name="modelScale">モデルのスケール</param>
	/// <returns>クエストモンスター</returns>
	private QuestMapMonster createMapMonster( QuestMapNode node, uint monsterId, float modelScale = 1.0f )
	{
		// A null node builds the leader under rootNode with scale MONSTER_SCALE × modelScale, e.g.
		// 1.2 gives (12, 12, 1.2). Node monsters are created by the node itself, and their
		// near-zero scales become 1.
		QuestMapMonster monster;
		
		// クエストのリーダー生成
		if( node == null )
		{
			GameObject monsterObject = new GameObject( "monster" );
			Transform monsterObjectTransform = monsterObject.transform;
			
			// 生成
			monster = monsterObject.AddComponent<QuestMapMonster>();
			monster.CallInitialize();
			monsterObjectTransform.parent = this.rootNode;
			monsterObjectTransform.localScale = MONSTER_SCALE * modelScale;
			monsterObjectTransform.localPosition = Vector3.zero;
			// 設定
			monster.MonsterId = monsterId;
			monster.Position = Vector3.zero;
			monster.Scale = Vector3.one;
			monster.ZOffset = QuestMap.LEADER_Z_OFFSET;
		}
		else
		{
			// 最低限のスケールを保証
			if( float.Epsilon >= Mathf.Abs( modelScale ) ) {
				modelScale = NODE_MONSTER_DEFAULT_SCALE;
			}
			
			monster = node.CreateMonster( monsterId, Vector3.zero, MONSTER_SCALE * modelScale );
			monster.ZOffset = QuestMap.MONSTER_Z_OFFSET;
			monster.Node = node;
		}
		
		// Every monster, leader included, is tracked so Update can wait for its loading and move
		// it each frame.
		this.mapMonsters.Add( monster );
		return monster;
	}
	/// <summary>
	/// ルートを作成
	/// </summary>
	/// <param name="targetNode">目的地ノード</param>
	/// <returns>ルート</returns>
	private QuestMapNode[] createRouteForTarget( QuestMapNodeStory targetNode )
	{
		// Follows prevQuest or nextQuest links from the current quest's node and collects every
		// node after the start, including the target. From order 3 to order 5 this gives [node4,
		// node5]. Equal orders give an empty array, and no current node gives just the target.
		List< QuestMapNode > route = new List< QuestMapNode >();
		QuestMapNodeStory node = this.getQuestMapNode( this.questInfo.currentQuest.questId );
		if( node == null )
		{
			return new QuestMapNode[]{ targetNode };
		}

		if(targetNode.QuestInfo.questOrder < this.questInfo.currentQuest.questOrder)
		{
			do
			{
				node = node.prevQuest;
				route.Add( node );
			}while( node.QuestId != targetNode.QuestId);
		}
		else if(targetNode.QuestInfo.questOrder > this.questInfo.currentQuest.questOrder)
		{
			do
			{
				node = node.nextQuest;
				route.Add( node );
			}while( node.QuestId != targetNode.QuestId);
		}
		
		return route.ToArray();
	}
	/// <summary>
	/// クエスト名表示ラベルを作成
	/// </summary>
	/// <param name="node">親ノード</param>
	/// <param name="parent">ラベル表示先GameObject</param>
	/// <param name="nodeName">ラベル名</param>
	/// <param name="text">ラベルに表示する文字列</param>
	/// <param name="pivot">ラベルに適用するPivot</param>
	/// <returns>生成したUILabelコンポーネント</returns>
	private UILabel createNameLabel( Transform node, GameObject parent, string nodeName, string text, UIWidget.Pivot pivot)
	{
		// The label position comes from a child of the template with this name. When that child is
		// missing, null is returned, which lets createQuestMapNode try the centred variant.
		Transform labelNode = node.Find( nodeName );
		UILabel label = null;
		
		if( labelNode != null )
		{
			label = Singleton<GUIManager>.GetInstance().CreateLabel( labelNode.name, parent, labelNode.localPosition, text, pivot );
		}
		
		if( label != null )
		{
			// All quest and map labels share the outline distance, colour and scale from the raid
			// settings.
			label.effectDistance = ObneRix.Event.Raid.QUESTNAME_DISTANCE;
			label.effectColor    = ObneRix.Event.Raid.QUESTNAME_EFFECTCOLOR;
			label.transform.localScale = ObneRix.Event.Raid.QUESTNAME_FONTSIZE;
		}
		
		return label;
	}
	/// <summary>
	/// クエスト名表示ラベルを作成
	/// </summary>
	/// <param name="parent">ラベル表示先GameObject</param>
	/// <param name="text">ラベルに表示する文字列(L)</param>
	/// <param name="pivot">ラベルに適用するPivot</param>
	/// <returns>生成したUILabelコンポーネント</returns>
	private UILabel createNameLabel( GameObject parent, string text, UIWidget.Pivot pivot )
	{
		// Without a template child the position is left to GUIManager.CreateLabel; the same
		// outline settings are applied.
		UILabel label = Singleton<GUIManager>.GetInstance().CreateLabel( parent, text, pivot );
		
		if( label != null )
		{
			label.effectDistance = ObneRix.Event.Raid.QUESTNAME_DISTANCE;
			label.effectColor    = ObneRix.Event.Raid.QUESTNAME_EFFECTCOLOR;
			label.transform.localScale = ObneRix.Event.Raid.QUESTNAME_FONTSIZE;
		}
		
		return label;
	}
	
	/// <summary>
	/// クエストボタンを押したときのイベントハンドラ
	/// </summary>
	/// <param name="instance">Messageインスタンス</param>
	/// <param name="obj">押したボタンの情報</param>
	/// <returns>
	/// 処理済み:true / 未処理:false
	/// </returns>
	private bool questClickEventHandler( UIMessage instance, object obj )
	{
		// The clicked message's GameObject name is the node id; an unknown name returns false so
		// the message stays unhandled.
		QuestMapNode node = this.getQuestMapNodeWithNodeId( instance.name );
		QuestMapNode[] route = null;

		if( node == null )
		{
			return false;
		}

		if(node is QuestMapNodeEvent)
		{
			QuestMapNodeEvent eventNode = node as QuestMapNodeEvent;
			
			switch( node.name ) {
			// Raid and PvP clicks store the event in Status and lock input; the map itself does
			// not change phase.
			case QuestMap.NODENAME_RAID:
			case QuestMap.NODENAME_PVP:
				this.questInfo.category = ObneRix.QuestCategory.Event_e;
				this.status.category = this.questInfo.category;
				this.status.selectInfo = eventNode.EventInfo;
				this.mapInput.enabled = false;
				break;
			case QuestMap.NODENAME_SPECIAL:
				this.questInfo.category = ObneRix.QuestCategory.Special_e;
				this.status.category = this.questInfo.category;
				this.status.selectInfo = null;
				// A special click records the special category and starts the exit fade, ending in
				// end_e.
				this.Exit();
				break;
			default:
				break;
			}

			SoundManager.PlaySE(SoundManager.SEID.ok_e);
			return true;
		}

		QuestMapNodeStory story = node as QuestMapNodeStory;
		if( story == null )
		{
			return false;
		}

		// マップ移動ノードの場合
		if(QuestMap.NODENAME_NEXTMAP == node.name || QuestMap.NODENAME_PREVMAP == node.name)
		{
			// A map-change click starts the fade and records the new map. The next map begins at
			// its first quest and the previous map at its last; a target on the current map is
			// ignored.
			if(questInfo.mapId != story.MapId)
			{
				this.changeMap(story.MapId);
				this.questInfo.currentQuest = (QuestMap.NODENAME_NEXTMAP == node.name) ? this.questList.GetFirstQuest() : this.questList.GetLastQuest();
				SoundManager.PlaySE(SoundManager.SEID.ok_e);
				return true;
			}
			return false;
		}
		// The route is computed before currentQuest changes, because createRouteForTarget starts
		// from the current quest.
		route = this.createRouteForTarget(story);
		this.questInfo.category = QuestCategory.Normal_e;
		this.questInfo.currentQuest = story.QuestInfo;
		this.status.selectInfo = story.QuestInfo;
		this.status.category = this.questInfo.category;
		this.setMonsterMove(route);
		
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		return true;
	}
	/// <summary>
	/// クエストカテゴリ—切り替え
	/// </summary>
	/// <param name="category">切り替え先のカテゴリー</param>
	private void questChange(ObneRix.QuestCategory category)
	{
		// Special and Event both switch to the special category and load "MAP_999". Normal
		// restores the last selected quest, then the saved selection, then the latest quest, and
		// loads that quest's map.
		switch(category)
		{
		case QuestCategory.Special_e:
		case QuestCategory.Event_e:
			this.questInfo.category = QuestCategory.Special_e;
			this.status.category = this.questInfo.category;
			this.changeMap( "MAP_999" );
			break;
		case QuestCategory.Normal_e:
			this.questInfo.category = QuestCategory.Normal_e;
			var prevQuest = this.questInfo.lastSelectedQuest;
			
			if( prevQuest == null )
			{
				string selectedQuestId = UserQuestData.GetSelectQuestId( category );
				this.questInfo.currentQuest = !String.IsNullOrEmpty( selectedQuestId ) ? QuestData.getQuestInfo( selectedQuestId ) : UserQuestData.GetLatestQuest( (int)category );
			}
			else
			{
				this.questInfo.currentQuest = prevQuest;
			}

			this.status.category = this.questInfo.category;
			if( this.questInfo.currentQuest != null )
			{
				this.changeMap( this.questInfo.currentQuest.mapId );
			}
			else
			{
				Debug.LogError( "current Quest is null" );
				// With no quest to show, the UI delegate is told to re-enable the screen.
				if( this.uiEnabledDelegate != null )
				{
					this.uiEnabledDelegate( true );
				}
			}
			break;
		default:
			Debug.LogError( "Quest category error:{0} ( {1} )", category.ToString(), (int)category );
			Debug.Break();
			break;
		}
	}
	/// <summary>
	/// Viewのプレス式典遅延
	/// </summary>
	/// <param name="instance">Messageインスタンス</param>
	/// <param name="obj">押したボタンの情報</param>
	/// <returns>
	/// 処理済み:true / 未処理:false
	/// </returns>
	private bool viewPressDelegate( UIMessage instance, object obj ) {
		
		// Returns false so the press is not consumed. setMonsterMove later resets MoveTime to 1.
		if( this.leaderMonster != null ) {
			this.leaderMonster.MoveTime = 2f;
		}
		
		return false;
	}
	/// <summary>
	/// Viewのプレス式解除遅延
	/// </summary>
	/// <param name="instance">Messageインスタンス</param>
	/// <param name="obj">押したボタンの情報</param>
	/// <returns>
	/// 処理済み:true / 未処理:false
	/// </returns>
	private bool viewReleaseDelegate( UIMessage instance, object obj ) {
		
		if( this.leaderMonster != null ) {
			this.leaderMonster.MoveTime = 1f;
		}
		
		return false;
	}

	/// <summary>
	/// 状態情報
	/// </summary>
	public class Status
	{
		/// <summary>
		/// クエストカテゴリー
		/// </summary>
		public QuestCategory	category;		//	クエストカテゴリー
		/// <summary>
		/// 選択情報
		/// </summary>
		public object			selectInfo;		//	選択情報
		/// <summary>
		/// 移動中か
		/// </summary>
		public bool				isMoving;		//	移動中か
		/// <summary>
		/// 強制状態
		/// </summary>
		public bool				forceInputCancel;	//	強制状態
	}
	/// <summary>
	/// フェーズ
	/// </summary>
	private enum Phase
	{
		/// <summary>
		/// Update's normal chain is load_e → loadMapResource_e → loadMonsterResource_e → loadEnd_e
		/// → fadeIn_e → exec_e. Exit runs exit_e → endFade_e → end_e, and a reload runs
		/// forceReload_e → forceReloadWait_e → changeMap_e.
		/// </summary>
		idle_e,					//	初期
		load_e,					//	読み込み中
		loadMapResource_e,		//	リソースロード
		loadMonsterResource_e,	//	リソースロード
		loadEnd_e,				//	ロード終了
		fadeIn_e,				//	フェードイン
		exec_e,					//	ユーザ操作
		changeMap_e,			//	マップ変更
		exit_e,					//	終了開始
		endFade_e,				//	終了フェードイン
		end_e,					//	終了
		forceReload_e,			//	リロード
		forceReloadWait_e,		//	リロード待機
	}

	/// <summary>
	/// クエストの情報
	/// </summary>
	private struct QuestInfo
	{
		public QuestCategory	category;		//	クエストカテゴリ
		public string			mapId;			//	マップID
		public QuestData.Info	currentQuest;	//	現在クエスト
		public QuestData.Info	lastSelectedQuest;	//	最後に選択したクエスト
		/// <summary>
		/// Seconds accumulated by checkSpecialQuest; the remainder carries over after each 60 s
		/// check.
		/// </summary>
		public float			specialCheckTime;	//	スペシャルクエスト存在チェック時間
		public EventInfo		eventInfo;
		public ObneRix.Event.Raid.RaidEventList	raidEventList;
	}
	
	/// <summary>
	/// 画面状態通知Delegate
	/// </summary>
	/// <param name="sw">
	/// 表示するならtrue / 隠すならfalse
	/// </param>
	public delegate void UIEnabled( bool sw );

	//--------------------------------------------------------------------------
	//	private method
	//--------------------------------------------------------------------------
	/// <summary>
	/// ユニティ開始
	/// </summary>
	protected override void InitializeObject() {
		// Creates the fade overlay, the button root, the input handler and the press collider once
		// per object. mapInput starts disabled and the fade hidden until a load begins.
		GameObject fadeObj = Singleton<GUIManager>.GetInstance().CreateFade( this.gameObject, Color.black, Vector3.zero, Vector3.zero );
		
		this.messRoot = this.gameObject.AddComponent<UIMessageRoot>();
		this.messRoot.CallInitialize();
		this.mapInput = this.gameObject.AddComponent<QuestMapInput>();
		this.mapInput.CallInitialize();
		this.mapFade = fadeObj.AddComponent<QuestMapFade>();
		this.mapFade.CallInitialize();
		// ScreenSetting is optional; without it createEventNode applies no vertical offset.
		GameObject configObj = AccessInstance<Configure>.accessGO();
		if( configObj != null ) {
			this.screen = configObj.GetComponent<ScreenSetting>();
		}
		this.mapInput.enabled = false;
		this.mapInput.InputRect = MAP_VIEW_RECT;
		this.mapFade.SetRect( MAP_VIEW_RECT );
		this.mapFade.IsVisible = false;
		// Preloaded story-node data is unloaded again in OnDestroy.
		QuestMapNodeStory.PreloadQuestMapNode();
		this.initMapViewCollision();
	}
	/// <summary>
	/// Start
	/// </summary>
	private void Start()
	{
		// 背景カメラのタッチ処理を初期化
		GUIManager gm = Singleton<GUIManager>.GetInstance();
		// Enabled for the lifetime of the map; Exit and OnDestroy turn it off again.
		gm.SetBackCameraEventReceive( true );
	}
	/// <summary>
	/// ユニティ更新
	/// </summary>
	private void Update()
	{
		// フェーズ設定
		switch(this.phase)
		{
		case Phase.idle_e:
			break;
		case Phase.load_e:
			// Clears any pending reload, fades to black, drops the previous map and bundles and
			// starts loadProc.
			ForceReload = false;
			mapFade.SetFade( 1.0f, QuestMap.FADE_TIME );
			this.releaseMapResource();
			this.loadMapResource();
			this.phase = Phase.loadMapResource_e;
			break;
		case Phase.loadMapResource_e:
			// Building starts only when both the bundles and the fade-out are finished, so the
			// rebuild happens behind a black screen.
			if( !this.IsLoadComplete() || !this.mapFade.IsFadeEnd )
			{
				break;
			}
			// テスト処理
			if( ++QuestMap.loadCounter > QuestMap.UNLOAD_UNUSED_ASSETS_LOAD_COUNTER ) {
				ResourceManager rm = Singleton<ResourceManager>.GetInstance();
				rm.UnloadAssets();
				QuestMap.loadCounter = 0;
			}
			// 初期オブジェクト設定
			this.initMapResource();
			// 表示完了はリソースが揃ってから
			this.phase = Phase.loadMonsterResource_e;
			break;
		case Phase.loadMonsterResource_e:
			// Returning instead of breaking waits another frame until every tracked monster
			// reports loaded.
			foreach( QuestMapMonster monster in this.mapMonsters )
			{
				if( monster != null && !monster.IsLoadComplete() )
				{
					return;
				}
			}
			this.phase = Phase.loadEnd_e;
			break;
		case Phase.loadEnd_e:
			// Presetting the timer to 60 makes the special-quest check run immediately before the
			// fade-in.
			this.questInfo.specialCheckTime = SPECIAL_CHECK_SECONDS;
			this.checkSpecialQuest();
			this.mapFade.SetFade( 0.0f, FADE_TIME );
			if( this.leaderMonster != null && 
				this.leaderMonster.Node != null )
			{
				// Registers the leader with the node it was placed on; a leader without a node is
				// not registered.
				this.leaderMonster.Node.EntryMobileMonster( this.leaderMonster );
			}
			this.phase = Phase.fadeIn_e;
			break;
		case Phase.fadeIn_e:
			if( !this.mapFade.IsFadeEnd )
			{
				break;
			}
			// Input stays locked when something is already selected or when the caller forced
			// cancellation. The UI delegate is still told the screen is ready.
			if( this.status.selectInfo != null || this.status.forceInputCancel )
			{
				this.messRoot.IsEnabled = false;
				this.mapInput.enabled = false;
			}
			else
			{
				this.messRoot.IsEnabled = true;
				this.mapInput.enabled = true;
			}
			
			// 画面操作可能にする
			if( this.uiEnabledDelegate != null )
			{
				this.uiEnabledDelegate( true );
			}
			
			this.phase = Phase.exec_e;
			break;
		case Phase.exec_e:
			// 最適化に対応
			this.refreshNode();
			
			// リロードが必要クエストか？
			if( ForceReload )
			{
				ForceReload = false;
				this.phase = Phase.forceReload_e;
			}
			else
			{
				foreach( var monster in this.mapMonsters )
				{
					monster.UpdatePosition();
				}
				if( this.mapView != null ) {
					this.mapView.UpdatePosition();
				}
				// A missing leader counts as not moving.
				this.status.isMoving = ( this.leaderMonster == null )? false: this.leaderMonster.IsMove;
				// 移動中もしくはフェード中かつ通常クエスト時はViewの押下を受け付ける
				base.collider.enabled = ( this.status.isMoving || this.mapFade.NowAlpha > 0.0f ) && ObneRix.QuestCategory.Normal_e == this.status.category;
				this.checkSpecialQuest();
			}
			break;
		case Phase.changeMap_e:
			break;
		case Phase.exit_e:
			// 終了時の演出
			if( !this.mapFade.IsFadeEnd )
			{
				break;
			}
			// Uiのクリーンアップ
			this.cleanupUI();
			// Once the fade to black has ended, the map UI is destroyed and the overlay fades back
			// out before end_e.
			this.SetFade( 0.0f, QuestMap.FADE_TIME );
			this.phase = Phase.endFade_e;
			break;
		case Phase.endFade_e:
			if( !this.mapFade.IsFadeEnd )
			{
				break;
			}
			this.phase = Phase.end_e;
			break;
		case Phase.end_e:
			// 終了
			break;
		case Phase.forceReload_e:
			// リロードステップ(QuestTopが存在した場合は消すだけ)
			QuestTop questTop = UnityEngine.Object.FindObjectOfType( typeof( QuestTop ) ) as QuestTop;
			if( null != questTop ) {
				questTop.DebugForceCloseMissionList();
			}
			this.phase = Phase.forceReloadWait_e;
			break;
		case Phase.forceReloadWait_e:
			// リロード待機ステップ(QuestTopの_Step == 0になるまで待機)
			questTop = UnityEngine.Object.FindObjectOfType( typeof( QuestTop ) ) as QuestTop;
			// The questTop variable declared in the previous case is reused, since all cases of a
			// switch share one scope. Without a QuestTop, or once PhaseStepFix holds, the current
			// category is reloaded through questChange.
			if( null == questTop ) {
				this.questChange( this.questInfo.category );
			} else {
				if( questTop.PhaseStepFix ) {
					this.questChange( this.questInfo.category );
				}
			}
			break;
		default:
			break;
		}
	}
	/// <summary>
	/// 最適化に対応
	/// </summary>
	private void refreshNode()
	{
		// リフレッシュ
		if( questInfo.eventInfo != null && questInfo.eventInfo.optimize() ) {
			// Nodes are refreshed only on frames where the event's optimize() reports true.
			foreach( var node in nodeList ) {
				node.refreshNode();
			}
		}
		
		// Raidボスの情報更新
		if( null != raidBossLabel && null != currentEventNode ) {
			// Copies the current event node's label text every frame so the raid or PvP name stays
			// current.
			raidBossLabel.text = currentEventNode.NodeLabelText;
		}
	}
	
	/// <summary>
	/// 終了
	/// </summary>
	private void OnDestroy()
	{
		// Undoes Start's back-camera setting, destroys the UI, unloads the story-node data
		// preloaded in InitializeObject and releases the remaining nodes and bundles.
		GUIManager gm = Singleton<GUIManager>.GetInstance();
		gm.SetBackCameraEventReceive( false );
		this.cleanupUI();
		QuestMapNodeStory.UnloadQuestMapNode();
		this.releaseMapResource();
	}
}
