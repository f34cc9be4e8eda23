/*
 * Represents one player in a co-op matching room as a networked Photon object, and adds static
 * helpers that build the rooms themselves. The owner of each instance broadcasts its profile and
 * leader monster as a buffered RPC. Ready changes go to the master client first and are then
 * buffered to everyone, and each change refreshes the MatchingCoopRoom UI when that object was
 * found at Awake. Free rooms are created with a ladder of group values under "g_" keys computed
 * from a seed, but only "g_0" is listed in the lobby at first. In free mode the host's Update
 * lists one more group key every 60 seconds and mirrors the list and time into room properties so
 * that a new host can carry on in OnMasterClientSwitched, while friend-only rooms instead get a
 * name built from player name, quest, mission and retry count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ExitGames.Client.Photon;

/// <summary>
/// The group ladder holds MAX_MATCHING_GROUP entries: MAX_MATCHING_GROUP-1 quotients plus a closing
/// -1. GROUP_KEY_PREFIX marks the only property keys that the lobby-listing logic treats as groups.
/// </summary>
public class MatchingPUNObject :
	PUNSerializeObject
{
	// カスタムプロパティn以上でプロパティリスト更新
	private const int NEXT_ADD_PROPERTY = 60;
	// 最大再抽選回数
	private const int MAX_MATCHING_GROUP = 6;
	// 抽選用基数
	private const int SEED_DENOMINATOR_DEFAULT = 10000;
	// 検索キー
	private const string GROUP_KEY_PREFIX = "g_";
	// フレンドのみ部屋の先頭文字
	private	const string GAME_ID = "G0200_";
	// フレンドのみ部屋で名付ける際に使われる接続記号
	private	const string FRIEND_ONLY_ROOM_SEPARATOR = "-";


	// マッチング用ユーザデータ
	private FriendData.Info	userData;
	// マッチング相手選択画面オブジェクト
	private MatchingCoopRoom coopRoom;
	// Readyチェック
	private	bool	ready;
	// 開始時刻
	private	DateTime	startTime	= ObneRix.DateTime.AdjustUtcNow;
	// カスタムプロパティの追加時刻
	private	DateTime	addPropertyTime	= ObneRix.DateTime.AdjustUtcNow;
	// マッチング形態
	private	ModeType	modeType;
	// カスタムプロパティを追加する必要があるかチェック
	private	bool	isAddProperty;



	// カスタムプロパティキーリスト
	//--------------------------------------------------------
	// クエストID
	// ミッションID
	// ブラウザでみる場合にいるらしい
	// マッチング形態
	// 部屋作る日時
	// ルーム情報に表示させたい値リスト
	//--------------------------------------------------------
	public static readonly string[] DEFALUT_CUSTOM_ROOM_PROPERTIES_KEY_LIST = new string[]{
																							"qID",
																							"mId",
																							"s",
																							"m",
																							"d",
																							"p",
																						};

	// カスタムプロパティキーINDEX
	public enum CustomRoomPropertiesIndex{
		/// <summary>
		/// Each value is an index into DEFALUT_CUSTOM_ROOM_PROPERTIES_KEY_LIST through
		/// getPropertiesKey, so this order must stay in step with the array; e.g. modeType_e (3)
		/// maps to "m" and properties_e (5) maps to "p".
		/// </summary>
		questId_e = 0,
		missionId_e,
		serverURL_e,
		modeType_e,
		datetime_e,
		properties_e,
	}

	// マッチング形態
	public enum ModeType {
		/// <summary>
		/// Stored as the "m" room property; getModeType reads it back, and only Free_e turns on the
		/// periodic lobby-key additions.
		/// </summary>
		None_e = 0,
		FriendOnly_e,
		Free_e,
	}


	protected override void Awake()
	{
		// The base Awake runs first. Then getModeType reads the room mode, setting isAddProperty
		// for free rooms before any Update, and setMatchingUserData broadcasts the profile on the
		// owner's instance only.
		base.Awake();

		// GameObject から MatchingCoopRoomを取得
		GameObject go = GameObject.Find("MatchingCoopRoom");
		if( null != go ){
			// coopRoom stays null when no object named MatchingCoopRoom exists, and every UI
			// refresh in this class is then skipped.
			coopRoom = go.GetComponent<MatchingCoopRoom>();
		}

		// プロパティからマッチング形態を取得
		getModeType();
		// マッチング時に呼び出される
		setMatchingUserData();

		// エラー対策
		if(!PhotonNetwork.offlineMode){
			// Checked only online: when this client is host and the members are already marked
			// fixed, closeConnection_CMD is called right away.
			if(_pun.IsHost && _pun.MemberFixed){
				// 2人目が入ってるのに2人以上いた場合（エラー対策）
				closeConnection_CMD();
			}
		}
	}


	protected override void Update()
	{
		// updateProperties runs every frame after the base update, but most frames return early on
		// its flags or its timer check.
		base.Update();

		// カスタムプロパティ更新
		updateProperties();
	}


	// Printデバッグ
	//--------------------------------------------------
	public static void printRoomInfo(){

		// Returns without logging when there is no PUN instance or no current room; otherwise logs
		// the room state, then the custom properties and lobby-listed keys of that same room.
		PUNManager pnManager = SingletonGO<PUNManager>.GetInstance();
		PUN pun = pnManager.GetPUN();
		if( null == pun ){
			return;
		}

		Room room = pun.Room;
		if( null == room ){
			return;
		}

		Debug.Log( "<color=green>"+"name:"+room.name+"</color>" );
		Debug.Log( "<color=green>"+"isOpen:"+room.open+"</color>" );
		Debug.Log( "<color=green>"+"isVisible:"+room.visible+"</color>" );
		Debug.Log( "<color=green>"+"maxPlayers:"+room.maxPlayers+"</color>" );
		Debug.Log( "<color=green>"+"playerCount:"+room.playerCount+"</color>" );

		printCustomProperties();
		printPropertiesListedInLobby();
	}

	public static void printCustomProperties( Hashtable customProperties = null )
	{
		// With no table given, falls back to the current room's custom properties; if neither
		// exists, nothing is logged.
		if( null == customProperties ){
			PUNManager pnManager = SingletonGO<PUNManager>.GetInstance();
			PUN pun = pnManager.GetPUN();
			if( null != pun){
				Room room = pun.Room;
				if( null != room ){
					customProperties = room.customProperties;
				}
			}
		}
		if( null == customProperties){
			return;
		}

		string str = "CustomProperties ";
		if( null != customProperties ){
			string[] keyList = new String[customProperties.Keys.Count];
			customProperties.Keys.CopyTo(keyList, 0);
			List<string> list = new List<string>(keyList);
			// Keys are sorted so the log lists them in the same order on each call.
			list.Sort( delegate( string s1, string s2 ) { return string.Compare( s1, s2 ); } );

			foreach( string key in list ){
				str += key + ":" +customProperties[key].ToString()+" ";
			}
		}
		Debug.Log( "<color=green>"+str+"</color>" );
	}

	public static void printPropertiesListedInLobby( string[] propertiesListedInLobby = null )
	{
		// Same fallback as printCustomProperties, using the current room's lobby-listed keys.
		if( null == propertiesListedInLobby ){
			PUNManager pnManager = SingletonGO<PUNManager>.GetInstance();
			PUN pun = pnManager.GetPUN();
			if( null != pun){
				Room room = pun.Room;
				if( null != room ){
					propertiesListedInLobby = room.propertiesListedInLobby;
				}
			}
		}
		if( null == propertiesListedInLobby ){
			return;
		}

		String str = "PropertiesListedInLobby ";
		if( null != propertiesListedInLobby ){
			List<string> list = new List<string>(propertiesListedInLobby);
			list.Sort( delegate( string s1, string s2 ) { return string.Compare( s1, s2 ); } );

			foreach( string key in list ){
				str += key +" ";
			}
		}
		Debug.Log( "<color=green>"+str+"</color>" );
	}



	//--------------------------------------------------


	protected override void OnDestroy()
	{
		base.OnDestroy();

		// オブジェクト削除通知
		if( null != coopRoom ){
			// The coop room UI, when present, is told to redraw all its views as this object goes
			// away.
			coopRoom.updateAllView();
		}
	}


	// アクセサ
	//--------------------------------------------------

	// マッチング相手選択UI設定
	public MatchingCoopRoom	CoopRoom{
		get{ return coopRoom; }
		set{ coopRoom = value; }
	}

	// マッチング用ユーザデータ
	public FriendData.Info MatchingUserData {
		get { return userData; }
	}

	// マッチング形態
	public ModeType	Mode {
		get { return modeType; }
	}

	// 準備できたかチェック
	public bool	Ready {
		get {
			// The master client's own object always reports ready, whatever the stored flag; with
			// no owner the stored flag is returned.
			if( photonView.owner != null ){
				if( photonView.owner.isMasterClient ){
					// ホストはreadyを押したものとしておく
					return true;
				}
			}
			return ready;
		}
	}

	// 開始時刻
	public DateTime	StartTime{
		get{ return startTime; }
	}



	// マッチング相手との準備完了チェック
	public void	setReady_CMD( bool flag )
	{
		// Sent only to the master client, which settles the final value and rebroadcasts it, so a
		// non-master never sets the flag on other clients directly.
		photonView.RPC( "setReadyConfirm_RPC", PhotonTargets.MasterClient, flag );
	}

	[PunRPC]
	private	void setReadyConfirm_RPC( bool flag )
	{
		// 2人目が入ってるのに2人以上いた場合（エラー対策）
		if(_pun.IsHost && _pun.MemberFixed){
			// When this client is host and members are fixed, the request is ignored by
			// rebroadcasting the current value instead of the requested one.
			flag = ready;	//	値変更しない
		}

		// 他のデータはホストに合わせる
		photonView.RPC( "setReady_RPC", PhotonTargets.AllBuffered, flag );
	}

	/// <summary>
	/// Arrives through an AllBuffered RPC, so players who join later also receive it on arrival and
	/// every copy ends with the value the host approved.
	/// </summary>
	[PunRPC]
	private	void setReady_RPC( bool flag )
	{
		ready = flag;

		// 友達のバトルでは相手は必須
		if( null != coopRoom ){
			// Only the owner's instance tells the UI that its own ready is fixed; all instances
			// refresh the shown user data and the start button.
			if( isMine ){
				// 自分のReady
				coopRoom.readyFixed();
			}

			// マッチング相手選択UIの表示更新
			coopRoom.updateMatchingUserData();
			// バトル開始ボタンを更新
			coopRoom.updateGoButton();
		}
	}

	// バトル開始
	public void	go_CMD( DateTime datetime )
	{
		// Sent only to the owner of this object, so go_RPC runs on that single client with the
		// shared start time.
		photonView.RPC( "go_RPC", photonView.owner, datetime );
	}

	[PunRPC]
	private	void	go_RPC( DateTime datetime )
	{
		startTime = datetime;

		// 自分のReady
		if( isMine && null != coopRoom ){
			// goFixed is reached only on the owner, and only when the coop room UI was found.
			coopRoom.goFixed();
		}
	}


	// マッチング相手選択UIの表示用にユーザデータを設定
	public void	setMatchingUserData()
	{
		// Only the owning client builds and sends its profile; the buffered RPC then sets userData
		// on every copy, its own included.
		if( !isMine ){
			return;
		}

		FriendData.Info data = new FriendData.Info();
		data.gameuserId = UserData.info.gameuserId;
		data.viewUserUid = UserData.info.viewUserUid;
		data.nickname = UserData.info.nickname;
		data.level = UserData.info.level;
		data.avatarId = (int)UserData.info.avatarId;

		// 戦力
		data.totalPower = TeamTotalPower.GetCurrentTotalPower();

		// リーダー設定
		FriendData.MonsterInfo monsterInfo = new FriendData.MonsterInfo();
		// 現在選択されているチーム編成IDを取得
		ulong[] deckMonster = UserData.GetDeck();
		// リーダー指定
		UserMonsterData.Info leaderInfo = UserMonsterData.GetMonster( deckMonster[0] );
		// The leader is taken from slot 0 of the current deck, and its fields are cast into the
		// FriendData layout.
		monsterInfo.monsterId = (int)leaderInfo.monsterId;
		monsterInfo.level = (uint)leaderInfo.level;
		monsterInfo.exp = (uint)leaderInfo.exp;
		monsterInfo.skillIdLeader = leaderInfo.skillIdLeader;
		monsterInfo.skillIdUse = leaderInfo.skillIdUse;
		monsterInfo.skillLvUse = (int)leaderInfo.skillLvUse;
		monsterInfo.arousal = (uint)leaderInfo.arousal;
		// Master data is left null before sending; each receiver passes the leader to
		// UserMonsterData.InitMonsterInfo when the RPC arrives.
		monsterInfo.mstData = null;
		data.leader = monsterInfo;

		// 同じオブジェクトに関しては全員が同じデータ（ColorManagerなど）
		photonView.RPC( "setUPMatchingUserData_RPC", PhotonTargets.AllBuffered, data );
	}

	[PunRPC]
	private	void setUPMatchingUserData_RPC( FriendData.Info data )
	{
		// Runs on every client, late joiners included, because the call is buffered; the leader
		// goes through InitMonsterInfo before the data is stored and the UI refreshed.
		UserMonsterData.InitMonsterInfo( data.leader ); 
		userData = data;
		// 友達のバトルでは相手は必須
		if( null != coopRoom ){
			// マッチング相手選択UIの表示更新
			coopRoom.updateMatchingUserData();
			// バトル開始ボタンを更新
			coopRoom.updateGoButton();
		}
	}

	// ロビーで表示させるプロパティを一定時間ごとに追加
	private	void	updateProperties ()
	{
		// カスタムプロパティを追加する必要がない場合はスキップ
		if( !isAddProperty ){
			// isAddProperty is set only by getModeType for free rooms and is cleared once every
			// group key is listed, so all other rooms return here.
			return;
		}

		// ホストクライアントじゃない場合はスキップ
		if( !_pun.IsHost ){
			// Only the host edits the lobby list; other clients leave their timer alone until
			// OnMasterClientSwitched reloads it.
			return;
		}

		// プロパティの追加を挟む（まだ良い方法を思いつかないので速度優先で追加し続ける）
		Room room = _pun.Room;
		if( null == room.propertiesListedInLobby ){
			// 初期化されていない場合は終了
			return;
		}

		// カスタムプロパティが生成されていない場合は終了
		if( null == room.customProperties ){
			return;
		}

		// 前回更新から経過時間チェック
		TimeSpan progress = ObneRix.DateTime.AdjustUtcNow - addPropertyTime;
		// Seconds are truncated, e.g. 59.9 s counts as 59 and still returns early; the next key is
		// listed once 60 whole seconds have passed since addPropertyTime.
		int seconds = (int)progress.TotalSeconds;
		if( NEXT_ADD_PROPERTY > seconds ){
			return;
		}
		
		//--------------------------------------------------------

		// 既に登録されているプロパティINDEXリストを作成
		List<string>	usedKeyList = new List<string>();
		foreach( string s in room.propertiesListedInLobby ){
			// Collects only the group keys already in the lobby listing; default keys such as
			// "qID" are ignored.
			if( !s.StartsWith( GROUP_KEY_PREFIX ) ){
				continue;
			}

			usedKeyList.Add(s);
		}

		//--------------------------------------------------------
		// 登録するプロパティINDEX取得
		string	newKey = null;

		// プロパティ辞書一覧化
		string[] keyList = new String[room.customProperties.Keys.Count];
		room.customProperties.Keys.CopyTo(keyList, 0);
		List<string> list = new List<string>(keyList);
		// Sorting makes the lowest unlisted group key come next: after "g_0" comes "g_1", then
		// "g_2", one per pass.
		list.Sort( delegate( string s1, string s2 ) { return string.Compare( s1, s2 ); } );

		foreach( string key in list ){
			if( !key.StartsWith( GROUP_KEY_PREFIX ) ){
				continue;
			}

			// 使用中のフィルタIDはスキップ
			if( usedKeyList.Contains( key ) ){
				continue;
			}

			// 使用していないフィルターインデックス取得
			newKey = key;
			break;
		}
		if( null == newKey ){
			// これ以上追加するプロパティ無いので終了
			isAddProperty = false;
			// Every group key is already listed, so the flag is cleared and later frames return at
			// the first check.
			return;
		}
		
		//--------------------------------------------------------
		// カスタムプロパティ更新
		//--------------------------------------------------------

		// ロビーでプロパティを表示させる
		List<string>	propertiesListedInLobby = new List<string>(room.propertiesListedInLobby);
		propertiesListedInLobby.Add( newKey );
		// The listing keeps all earlier keys and appends one, exposing that key's group value to
		// the lobby as well.
		room.SetPropertiesListedInLobby( propertiesListedInLobby.ToArray() );

		// プロパティ追加時刻を今に更新
		addPropertyTime = ObneRix.DateTime.AdjustUtcNow;

		// カスタムプロパティに設定
		Hashtable customRoomProperties = room.customProperties;
		// The new list ("p") and time ("d") are copied into the room properties so that a new host
		// can restore them and keep the same 60-second cadence.
		customRoomProperties[ getPropertiesKey( CustomRoomPropertiesIndex.properties_e ) ] = propertiesListedInLobby.ToArray();
		customRoomProperties[ getPropertiesKey( CustomRoomPropertiesIndex.datetime_e ) ] = addPropertyTime;
		room.SetCustomProperties( customRoomProperties );
	}




	// モード形態を取得
	private void getModeType()
	{
		// カスタムプロパティを取得できない場合は処理しない
		Room	room = _pun.Room;
		// With no properties or no "m" key, modeType stays None_e and isAddProperty stays false.
		if( null == room.customProperties ){
			return ;
		}

		string key = getPropertiesKey( CustomRoomPropertiesIndex.modeType_e );
		if( !room.customProperties.ContainsKey( key ) ){
			return ;
		}
		// The stored value is unboxed as int before it is converted to ModeType.
		this.modeType = (ModeType)(int)room.customProperties[key];

		if( this.modeType == ModeType.Free_e ){
			isAddProperty = true;
		}
	}



	//--------------------------------------------------
	// control
	//--------------------------------------------------

	// ホストが変わった時に呼び出される
	public	void	OnMasterClientSwitched(PhotonPlayer newMasterClient)
	{
		// Only a free room that is still adding keys needs its timer and list moved to the new
		// host.
		if( !isAddProperty ){
			// 処理は終了
			return ;
		}
		
		// 新ホスト以外は処理しない
		if( _pun.NetUniqueID != newMasterClient.ID ){
			// Every client receives the switch; all but the new master client stop here.
			return ;
		}

		//--------------------------------------------------------

		// 既に登録されているプロパティINDEXリストを取得
		Room	room = _pun.Room;
		if( null == room ){
			// ルーム情報がない
			return ;
		}
		if( null == room.customProperties ){
			// カスタムプロパティがない
			return ;
		}

		// Reads the list and time the previous host last saved under "p" and "d", so the next
		// addition follows 60 seconds after that host's last one, not after the switch.
		string[] propertiesListedInLobby = (string[])room.customProperties[ getPropertiesKey( CustomRoomPropertiesIndex.properties_e ) ];
		addPropertyTime = (DateTime)room.customProperties[ getPropertiesKey( CustomRoomPropertiesIndex.datetime_e ) ];
		
		//--------------------------------------------------------
		// カスタムプロパティ更新
		//--------------------------------------------------------

		// ロビーでプロパティを表示させる
		room.SetPropertiesListedInLobby( propertiesListedInLobby );
	}




	//--------------------------------------------------
	// static func
	//--------------------------------------------------

	// マッチンググループ作成
	public static List<int> getMatchingGroupList( int seed, int denominatorBase = SEED_DENOMINATOR_DEFAULT  )
	{
		// Builds seed divided by 1, 2, ... 5 times denominatorBase, then -1; e.g. seed 25000 with
		// base 10000 gives 2, 1, 0, 0, 0, -1.
		List<int> list = new List<int>();
		int divisor = 0;//	割る値

		for( int i=0 ; i < MAX_MATCHING_GROUP-1 ; i++ ){
			divisor += denominatorBase;		//	１回目は除外

			// divisor is 0 only when denominatorBase is 0; the loop then adds 0 and stops before
			// dividing, giving [0, -1].
			if( divisor == 0 ){
				list.Add( 0 );
				break;
			}

			// 答えを保存
			int rstIndex = seed / divisor;
			list.Add( rstIndex );
		}
		// The closing -1 is always appended, so the list is never empty and its last entry differs
		// from any quotient of a non-negative seed.
		list.Add( -1 );

		return list;
	}

	// カスタムルームプロパティ作成:グループ指定
	public static Hashtable createCustomRoomProperties( ModeType mode, string questId, string missionId, int groupKeyIndex, int groupValue )
	{
		Hashtable customRoomProperties = createCustomRoomProperties( mode, questId, missionId );
		// Adds one group key on top of the base properties, e.g. index 2 with value 7 gives "g_2"
		// = 7.
		customRoomProperties.Add( createGroupKeyIndexString( groupKeyIndex ), groupValue );

		return customRoomProperties;
	}

	// カスタムルームプロパティ作成:グループ使用
	public static Hashtable createCustomRoomProperties( ModeType mode, string questId, string missionId, List<int> groupList )
	{
		Hashtable customRoomProperties = createCustomRoomProperties( mode, questId, missionId );
		for( int i=0 ; i < groupList.Count ; i++ ){
			// Entry i is stored under "g_i", so in a full list the closing -1 lands under "g_5".
			customRoomProperties.Add( createGroupKeyIndexString( i ), groupList[i] );
		}

		return customRoomProperties;
	}

	// カスタムルームプロパティ作成:基本
	public static Hashtable createCustomRoomProperties( ModeType mode, string questId, string missionId )
	{
		Hashtable customRoomProperties = new Hashtable();
		// Mode, quest and mission IDs are always set; Hashtable.Add throws on a duplicate key, so
		// callers adding entries must not reuse these keys.
		customRoomProperties.Add( getPropertiesKey(CustomRoomPropertiesIndex.modeType_e), mode );
		customRoomProperties.Add( getPropertiesKey(CustomRoomPropertiesIndex.questId_e), questId );
		customRoomProperties.Add( getPropertiesKey(CustomRoomPropertiesIndex.missionId_e), missionId );

		Configure configure = AccessInstance<Configure>.access();
		// The server URL ("s") is added only when a Configure instance exists and its environment
		// is not release.
		if (null != configure && PhotonNetwork.ServerEnvType.RELEASE_MODE != configure.photonServerEnvType)
		{
			// 通信環境確認用（IOSなら変更する）
			customRoomProperties.Add(getPropertiesKey(CustomRoomPropertiesIndex.serverURL_e), configure.serverURL);
		}

		return customRoomProperties;
	}

	// カスタムルームプロパティ作成:グループ指定
	public static string[] createPropsToListInLobby( int groupKeyIndex )
	{
		List<string>	customRoomPropertiesKeyList = new List<string>(DEFALUT_CUSTOM_ROOM_PROPERTIES_KEY_LIST);
		// Lists the six default keys plus one group key, e.g. index 0 adds "g_0".
		customRoomPropertiesKeyList.Add( createGroupKeyIndexString( groupKeyIndex ) );

		return customRoomPropertiesKeyList.ToArray();
	}

	// カスタムルームプロパティ作成:グループ使用
	public static string[] createPropsToListInLobby()
	{
		List<string>	customRoomPropertiesKeyList = new List<string>(DEFALUT_CUSTOM_ROOM_PROPERTIES_KEY_LIST);

		return customRoomPropertiesKeyList.ToArray();
	}




	// 検索キー
	public static string	createGroupKeyIndexString( int groupKeyIndex )
	{
		// e.g. 3 becomes "g_3"; these are the keys the lobby-listing logic matches by prefix.
		return GROUP_KEY_PREFIX + groupKeyIndex.ToString();
	}




	// 部屋作る（フリー部屋）
	public static bool createFreeRoom( PUN pun, int maxPlayer, string questId, string missionId, int seed, int denominatorBase = SEED_DENOMINATOR_DEFAULT )
	{
		if( null == pun ){
			return false;
		}

		List<int> groupList = getMatchingGroupList( seed, denominatorBase );
		return createFreeRoom( pun, maxPlayer, questId, missionId, groupList );
	}

	// 部屋作る（フリー部屋）
	public static bool createFreeRoom( PUN pun, int maxPlayer, string questId, string missionId, List<int> groupList )
	{
		if( null == pun ){
			return false;
		}

		// ロビーで検索に使うキー
		string[] propertiesListedInLobby = null;
		// An empty group list lists only the default keys; otherwise only "g_0" is listed at first
		// and updateProperties lists the rest one at a time.
		if( 0 >= groupList.Count ){
			//	キーなし（bool型）
			propertiesListedInLobby = createPropsToListInLobby();
		}else{
			//	グループ指定
			propertiesListedInLobby = createPropsToListInLobby( 0 );
		}

		// プロパティ
		Hashtable customRoomProperties = createCustomRoomProperties( ModeType.Free_e, questId, missionId, groupList );

		// プロパティ限定用キー登録
		customRoomProperties.Add( getPropertiesKey(CustomRoomPropertiesIndex.properties_e), propertiesListedInLobby );
		// The initial list under "p" and the creation time under "d" are the values
		// updateProperties and OnMasterClientSwitched read later.
		customRoomProperties.Add( getPropertiesKey(CustomRoomPropertiesIndex.datetime_e), ObneRix.DateTime.AdjustUtcNow );

		//--------------------------------------------------------

		pun.CreateRoom( null, maxPlayer, customRoomProperties, propertiesListedInLobby, true, true );

		// The room is created with a null name, unlike friend-only rooms; true only means
		// CreateRoom was called.
		return true;
	}

	// 部屋作る（フレンドのみ部屋）
	public static bool createFriendOnlyRoom( PUN pun, int maxPlayer, string questId, string missionId, int retryCount = 0 )
	{
		if( null == pun ){
			return false;
		}
		
		// プロパティ
		Hashtable customRoomProperties= createCustomRoomProperties( ModeType.FriendOnly_e, questId, missionId );

		// ロビーで検索に使うキー
		string[] propertiesListedInLobby = createPropsToListInLobby();

		// 部屋名
		string roomName = createFriendOnlyRoomName( questId, missionId, null, retryCount );
		// Null only when no player name is available, and the room is then not created.
		if( null == roomName ){
			// 不正
			return false;
		}

		//--------------------------------------------------------

		pun.CreateRoom( roomName, maxPlayer, customRoomProperties, propertiesListedInLobby, false, true );

		return true;
	}

	// フレンドのみ – 接続時の部屋名決定
	public static string createFriendOnlyRoomName( string questId, string missionId, string playerName=null, int retryCount=0 )
	{
		string roomName = string.Empty;

		// 引数チェック
		//--------------------------------------------------
		if( string.IsNullOrEmpty( playerName ) ){
			// 未設定の場合
			playerName = PhotonNetwork.playerName;
		}
		// Falls back to PhotonNetwork.playerName; if that is empty too, null is returned.
		if( string.IsNullOrEmpty( playerName ) ){
			// フレンドのみの部屋に入る場合は情報はあるはず
			return null;
		}

		// 作成
		//--------------------------------------------------
		playerName = playerName.StartsWith( GAME_ID, StringComparison.Ordinal ) ? playerName.Substring( GAME_ID.Length ) : playerName;
		// The "G0200_" prefix is removed when present, matched ordinally.
		List<string> dataList = new List<string>( new string[]{ playerName, questId, missionId } );
		if( 0 < retryCount ){
			// 再作成の場合
			dataList.Add( retryCount.ToString() );
		}
		// Parts are joined with "-", e.g. player "abc", quest "10", mission "3" and retry 2 give
		// "abc-10-3-2", while retry 0 gives "abc-10-3"; the name depends only on these inputs, so
		// another client passing the same values computes the same name.
		roomName = string.Join( FRIEND_ONLY_ROOM_SEPARATOR, dataList.ToArray() );

		return roomName;
	}




	public	static	string	getPropertiesKey( CustomRoomPropertiesIndex keyIndex ){
		// No range check is done here; the enum and the array both have six entries, so each index
		// maps to exactly one key.
		return DEFALUT_CUSTOM_ROOM_PROPERTIES_KEY_LIST[(int)keyIndex];
	}



	//--------------------------------------------------
}
