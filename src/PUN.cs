/*
 * Wraps Photon networking for one client. Connect installs a pool that builds synchronized objects
 * from a class name, then starts the connection. The room methods pass straight through to
 * PhotonNetwork, and Close tears everything down. Synchronized objects join serializeObjectList
 * through addSerializeObject and leave it through removeSerializeObject, and that list is the only
 * state the lookup methods read. Each lookup filters the list by type and live network
 * registration, sorts it by PlayerID, and then picks the local, host or given player's object.
 * memberFixed is plain state that is cleared whenever a room is entered or left.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;

/// <summary>
/// マッチングサーバー（Photon）との窓口
/// ルームの作成・参加・検索、同期オブジェクト（PUNSerializeObject）の生成と検索を行う
/// </summary>
public class PUN : MonoBehaviour, PUNCallbacks
{
	/// <summary>同期オブジェクトの登録リスト</summary>
	private List<PUNSerializeObject> serializeObjectList = new List<PUNSerializeObject>();

	/// <summary>メンバー確定済みか（確定後に入ってきたプレイヤーは切断する）</summary>
	private bool memberFixed = false;

	/// <summary>
	/// 同期オブジェクトはプレハブではなく、クラス名からその場で組み立てる
	/// </summary>
	private class SerializeObjectPool : IPunPrefabPool
	{
		public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
		{
			// prefabId is the full type name that instantiate<T> sends. It is resolved only within
			// PUN's own assembly, and any type that is not a PUNSerializeObject yields null
			// instead of an object.
			Type type = typeof(PUN).Assembly.GetType(prefabId);
			if (null == type || !typeof(PUNSerializeObject).IsAssignableFrom(type))
			{
				Debug.LogError("PUN: unknown serialize object " + prefabId);
				return null;
			}
			GameObject go = new GameObject(prefabId);
			go.transform.position = position;
			go.transform.rotation = rotation;
			// PhotonViewを先に付け、同期オブジェクトのAwakeで所有者を判定できるようにする
			go.AddComponent<PhotonView>();
			go.AddComponent(type);
			return go;
		}

		public void Destroy(GameObject gameObject)
		{
			UnityEngine.Object.Destroy(gameObject);
		}
	}

	/// <summary>
	/// 接続を開始する（ロビーへ自動で入る）
	/// </summary>
	public void Connect()
	{
		// Set on every Connect so that network instantiation always goes through the class-name
		// pool.
		PhotonNetwork.PrefabPool = new SerializeObjectPool();
		PhotonNetwork.autoJoinLobby = true;
		if (null != UserData.info && !string.IsNullOrEmpty(UserData.info.gameuserId))
		{
			PhotonNetwork.playerName = UserData.info.gameuserId;
		}
		// 接続先の環境ごとにルームを分ける
		PhotonNetwork.ServerEnvType envType = PhotonNetwork.ServerEnvType.Sandbox;
		// The env type's enum name becomes the version string, and Photon only matches clients
		// with the same version. Sandbox is used when no Configure is available.
		Configure configure = AccessInstance<Configure>.access();
		if (null != configure)
		{
			envType = configure.photonServerEnvType;
		}
		if (PhotonNetwork.offlineMode)
		{
			PhotonNetwork.offlineMode = false;
		}
		if (!PhotonNetwork.connected)
		{
			PhotonNetwork.ConnectUsingSettings(envType.ToString());
		}
	}

	/// <summary>
	/// 同期オブジェクトを全て破棄して切断する
	/// </summary>
	public void Close()
	{
		destoryAll();
		if (PhotonNetwork.connected || PhotonNetwork.offlineMode)
		{
			PhotonNetwork.Disconnect();
		}
	}

	// ==========================================================
	// 状態

	public bool IsConnected
	{
		get { return PhotonNetwork.connected; }
	}

	public bool IsJoinedLobby
	{
		get { return PhotonNetwork.insideLobby; }
	}

	public bool IsJoinedRoom
	{
		get { return PhotonNetwork.inRoom; }
	}

	/// <summary>ホスト（マスタークライアント）か</summary>
	public bool IsHost
	{
		get { return PhotonNetwork.isMasterClient; }
	}

	public Room Room
	{
		get { return PhotonNetwork.room; }
	}

	/// <summary>ルームの人数</summary>
	public int PlayerCount
	{
		get
		{
			Room room = PhotonNetwork.room;
			return (null != room) ? room.playerCount : 0;
		}
	}

	/// <summary>ルームに参加しているプレイヤー数</summary>
	public int JoinedPlayerNum
	{
		// Unlike PlayerCount, this reads the current player list; both give 0 outside a room.
		get { return PhotonNetwork.inRoom ? PhotonNetwork.playerList.Length : 0; }
	}

	/// <summary>自分のプレイヤーID</summary>
	public int NetUniqueID
	{
		get { return PhotonNetwork.player.ID; }
	}

	public bool MemberFixed
	{
		get { return memberFixed; }
		set { memberFixed = value; }
	}

	// ==========================================================
	// ルーム

	public bool CreateRoom(string roomName, int maxPlayer, Hashtable customRoomProperties, string[] propsToListInLobby, bool isVisible, bool isOpen)
	{
		RoomOptions options = new RoomOptions();
		// Clamped because the option is a byte, so 300 becomes 255 and -1 becomes 0.
		options.maxPlayers = (byte)Mathf.Clamp(maxPlayer, 0, 255);
		options.customRoomProperties = customRoomProperties;
		options.customRoomPropertiesForLobby = propsToListInLobby;
		options.isVisible = isVisible;
		options.isOpen = isOpen;
		return PhotonNetwork.CreateRoom(roomName, options, TypedLobby.Default);
	}

	public bool JoinRoom(string roomName)
	{
		return PhotonNetwork.JoinRoom(roomName);
	}

	/// <summary>
	/// ロビーに公開したプロパティが一致する部屋へランダムに参加する
	/// </summary>
	public bool JoinRandomRoom(Hashtable roomFilter)
	{
		// The 0 leaves the expected maximum player count unfiltered, so only the properties in
		// roomFilter restrict the match.
		return PhotonNetwork.JoinRandomRoom(roomFilter, 0);
	}

	/// <summary>
	/// プレイヤー名でオンライン状態と参加中の部屋を問い合わせる（結果はOnUpdatedFriendList）
	/// </summary>
	public bool findFriends(string[] friendNames)
	{
		return PhotonNetwork.FindFriends(friendNames);
	}

	public List<FriendInfo> getFriend()
	{
		return PhotonNetwork.Friends;
	}

	/// <summary>
	/// 切断する
	/// </summary>
	public void Disconnect(DisconnectCause cause)
	{
		Debug.Log("PUN Disconnect : " + cause);
		PhotonNetwork.Disconnect();
	}

	public void OnJoinedRoom()
	{
		// 新しい部屋ではメンバーは未確定
		memberFixed = false;
	}

	public void OnLeftRoom()
	{
		memberFixed = false;
	}

	// ==========================================================
	// 同期オブジェクト

	/// <summary>
	/// 同期オブジェクトを全員の画面に生成する
	/// </summary>
	public GameObject instantiate<T>() where T : PUNSerializeObject
	{
		// The full type name is the prefab ID that SerializeObjectPool resolves back to T.
		return PhotonNetwork.Instantiate(typeof(T).FullName, Vector3.zero, Quaternion.identity, 0);
	}

	/// <summary>
	/// 同期オブジェクトを生成してそのコンポーネントを返す
	/// </summary>
	public T instantiateWithComponent<T>() where T : PUNSerializeObject
	{
		GameObject go = instantiate<T>();
		// Null when the network instantiate yields no object, for instance when the pool rejects
		// the type.
		if (null == go)
		{
			return null;
		}
		return go.GetComponent<T>();
	}

	/// <summary>
	/// この端末にある同期オブジェクトを全て破棄する
	/// At once: Close disconnects right after, offline that calls OnDisconnectedFromPhoton at once,
	/// and a scene's lost-connection fallback must then find its objects gone.
	/// </summary>
	public void destoryAll()
	{
		// Works on a copy and clears the registry first. Destroying an object runs its OnDestroy,
		// which calls removeSerializeObject and would otherwise change the list during the loop.
		List<PUNSerializeObject> list = new List<PUNSerializeObject>(serializeObjectList);
		serializeObjectList.Clear();
		foreach (PUNSerializeObject obj in list)
		{
			if (null != obj)
			{
				DestroyImmediate(obj.gameObject);
			}
		}
	}

	public void addSerializeObject(PUNSerializeObject obj)
	{
		// Keeps each object at most once, so a repeated registration from Awake and Update adds
		// nothing.
		if (!serializeObjectList.Contains(obj))
		{
			serializeObjectList.Add(obj);
		}
	}

	public void removeSerializeObject(PUNSerializeObject obj)
	{
		serializeObjectList.Remove(obj);
	}

	/// <summary>
	/// 指定クラスの同期オブジェクトをプレイヤーID順で取得する
	/// 破棄済み・ネットワークから外れたものは含まない
	/// </summary>
	public List<T> getSerializeObjectListByClassType<T>() where T : PUNSerializeObject
	{
		List<T> list = new List<T>();
		foreach (PUNSerializeObject obj in serializeObjectList)
		{
			// The as cast drops objects of other classes, while subclasses of T are kept.
			T item = obj as T;
			if (null == item || null == item.photonView)
			{
				continue;
			}
			// Keeps an object only while Photon still maps its view ID to this very view, which
			// drops views that were removed from the network but not yet destroyed.
			if (PhotonView.Find(item.photonView.viewID) != item.photonView)
			{
				continue;
			}
			list.Add(item);
		}
		// Owners 3, 1 and 2 come out in the order 1, 2, 3. An ID overridden with setPlayerID is
		// sorted by the override.
		list.Sort(delegate(T a, T b) { return a.PlayerID.CompareTo(b.PlayerID); });
		return list;
	}

	/// <summary>
	/// 自分の同期オブジェクトを取得する
	/// </summary>
	public T getMySerializeObjectByClassType<T>() where T : PUNSerializeObject
	{
		return getSerializeObjectListByClassType<T>().Find(delegate(T obj) { return obj.isMine; });
	}

	/// <summary>
	/// ホストの同期オブジェクトを取得する
	/// </summary>
	public T getHostSerializeObjectByClassType<T>() where T : PUNSerializeObject
	{
		return getSerializeObjectListByClassType<T>().Find(delegate(T obj)
		{
			PhotonPlayer owner = obj.photonView.owner;
			return null != owner && owner.isMasterClient;
		});
	}

	/// <summary>
	/// プレイヤーIDを指定して同期オブジェクトを取得する
	/// </summary>
	public T getSerializeObjectByClassTypeWithPlayerID<T>(int playerID) where T : PUNSerializeObject
	{
		// Matches the effective PlayerID, so an override set by setPlayerID is matched rather than
		// the owner's ID; the result is null if none matches.
		return getSerializeObjectListByClassType<T>().Find(delegate(T obj) { return obj.PlayerID == playerID; });
	}
}
