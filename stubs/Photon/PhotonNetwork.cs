// Stand-in for Photon PUN's PhotonNetwork: connects to the loopback relay (PhotonRelay), rooms, properties, Instantiate, RPCs, view serialization and the PUN callbacks.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonNetwork
{
	/// <summary>Which Photon application the client connects to; the stand-in keeps them apart by game version.</summary>
	public enum ServerEnvType
	{
		Sandbox,
		RELEASE_MODE,
	}

	public const string versionPUN = "1.x-standin";
	public const int MAX_VIEW_IDS = 1000;

	/// <summary>Relay address (a setting: PHOTON_RELAY_HOST / PHOTON_RELAY_PORT). Only loopback addresses are used.</summary>
	public static string relayHost = Environment.GetEnvironmentVariable("PHOTON_RELAY_HOST") ?? "127.0.0.1";
	/// <summary>
	/// The client only ever connects over TCP to a relay on this machine, while PUN connects to the
	/// server named in its server settings.
	/// </summary>
	public static int relayPort = ParsePort(Environment.GetEnvironmentVariable("PHOTON_RELAY_PORT"), 5055);

	/// <summary>
	/// This level is stored but not read here, whereas in PUN it sets how much the library logs.
	/// </summary>
	public static PhotonLogLevel logLevel = PhotonLogLevel.ErrorsOnly;
	public static bool autoJoinLobby = true;
	public static bool autoCleanUpPlayerObjects = true;
	/// <summary>
	/// This rate is stored but not read here, whereas in PUN it sets how often queued messages go
	/// out; only sendRateOnSerialize paces anything in this class.
	/// </summary>
	public static int sendRate = 20;
	public static int sendRateOnSerialize = 10;
	public static IPunPrefabPool PrefabPool;
	public static string gameVersion { get; set; }

	static PhotonRelayLink link;
	static readonly ConcurrentQueue<object[]> incoming = new ConcurrentQueue<object[]>();
	static readonly List<object[]> outgoing = new List<object[]>();
	static bool connectedToRelay;
	static bool connectingToRelay;
	static bool insideLobbyField;
	static bool offlineModeField;
	static Room currentRoom;
	static readonly PhotonPlayer localPlayer = new PhotonPlayer(true, -1, string.Empty);
	static readonly Dictionary<int, PhotonPlayer> players = new Dictionary<int, PhotonPlayer>();
	static int masterClientId = -1;
	static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
	static int lastViewSubId;
	static int pendingViewId;
	static List<FriendInfo> friendList;
	static bool fetchingFriends;
	static readonly Dictionary<int, byte[]> lastSerialized = new Dictionary<int, byte[]>();
	static float nextSerializeTime;
	static readonly DateTime timeBase = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	static PhotonNetwork()
	{
		// A PhotonPlayer travels as its actor number and becomes the receiver's own player object again.
		Func<object, object> prevTo = TNet.Serialization.toWire;
		Func<object, object> prevFrom = TNet.Serialization.fromWire;
		TNet.Serialization.toWire = o =>
		{
			PhotonPlayer p = o as PhotonPlayer;
			if (p != null)
			{
				return new object[] { "__PhotonPlayer", p.ID };
			}
			return prevTo != null ? prevTo(o) : null;
		};
		TNet.Serialization.fromWire = o =>
		{
			object[] a = o as object[];
			if (a != null && a.Length == 2 && "__PhotonPlayer".Equals(a[0]))
			{
				return GetPlayer((int)a[1]);
			}
			return prevFrom != null ? prevFrom(o) : o;
		};
	}

	static int ParsePort(string s, int fallback)
	{
		int p;
		if (!string.IsNullOrEmpty(s) && int.TryParse(s, out p) && p > 0 && p < 65536)
		{
			return p;
		}
		return fallback;
	}

	// ------------------------------------------------------------------
	// State

	public static bool connected
	{
		get { return offlineModeField || (connectedToRelay && link != null && link.IsOpen); }
	}

	public static bool connecting
	{
		get { return connectingToRelay; }
	}

	public static bool insideLobby
	{
		get { return !offlineModeField && connected && insideLobbyField; }
	}

	public static bool inRoom
	{
		get { return currentRoom != null; }
	}

	public static Room room
	{
		get { return currentRoom; }
	}

	public static PhotonPlayer player
	{
		get { return localPlayer; }
	}

	internal static int MasterClientId
	{
		get { return inRoom ? masterClientId : -1; }
	}

	public static PhotonPlayer masterClient
	{
		get { return GetPlayer(MasterClientId); }
	}

	public static bool isMasterClient
	{
		get { return inRoom && masterClientId == localPlayer.ID; }
	}

	public static bool isNonMasterClientInRoom
	{
		get { return inRoom && !isMasterClient; }
	}

	public static PhotonPlayer[] playerList
	{
		get
		{
			List<PhotonPlayer> list = new List<PhotonPlayer>(players.Values);
			list.Sort((a, b) => a.ID.CompareTo(b.ID));
			return list.ToArray();
		}
	}

	public static PhotonPlayer[] otherPlayers
	{
		get
		{
			List<PhotonPlayer> list = new List<PhotonPlayer>();
			foreach (PhotonPlayer p in playerList)
			{
				if (!p.isLocal)
				{
					list.Add(p);
				}
			}
			return list.ToArray();
		}
	}

	public static string playerName
	{
		get { return localPlayer.name; }
		set
		{
			string v = value ?? string.Empty;
			if (v == localPlayer.name)
			{
				return;
			}
			localPlayer.InternalSetName(v);
			if (connectedToRelay && link != null)
			{
				link.Send(new object[] { "name", v });
			}
		}
	}

	public static List<FriendInfo> Friends
	{
		get { return friendList; }
	}

	public static bool isMessageQueueRunning { get; set; } = true;

	/// <summary>Seconds on a clock shared by the processes of this machine.</summary>
	public static double time
	{
		// This comes from the local UTC clock, counted from a fixed base, whereas PUN's time
		// follows the server's timestamp.
		get { return (DateTime.UtcNow - timeBase).TotalSeconds; }
	}

	public static bool offlineMode
	{
		get { return offlineModeField; }
		set
		{
			if (value == offlineModeField)
			{
				return;
			}
			if (value)
			{
				// A live connection is dropped quietly so play goes on alone.
				CloseLink();
				LocalCleanupRoom();
				offlineModeField = true;
				insideLobbyField = false;
				EnsureHandler();
				SendMonoMessage("OnConnectedToMaster");
			}
			else
			{
				LocalCleanupRoom();
				offlineModeField = false;
			}
		}
	}

	// ------------------------------------------------------------------
	// Connection

	/// <summary>Connects to the relay (starting it here if no other host runs it) and joins the lobby.</summary>
	public static bool ConnectUsingSettings(string gameVersion)
	{
		if (offlineModeField)
		{
			return true;
		}
		if (link != null && link.IsOpen)
		{
			Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'.");
			return false;
		}
		PhotonNetwork.gameVersion = gameVersion;
		EnsureHandler();
		IPAddress address = RelayAddress();
		connectingToRelay = true;
		try
		{
			// The relay is started or reached over TCP, while PUN reads its server settings and
			// connects over UDP by default.
			PhotonRelay.EnsureRunning(address, relayPort);
			TcpClient tcp = new TcpClient(address.AddressFamily);
			tcp.Connect(address, relayPort);
			link = new PhotonRelayLink(tcp);
		}
		catch (Exception e)
		{
			Debug.LogWarning("Photon relay " + address + ":" + relayPort + " not reachable: " + e.Message);
			link = null;
			incoming.Enqueue(new object[] { "__connectfailed" });
			return true;
		}
		PhotonRelayLink myLink = link;
		Thread t = new Thread(() =>
		{
			while (true)
			{
				object[] msg = myLink.Receive();
				if (msg == null)
				{
					incoming.Enqueue(new object[] { "__lost", myLink });
					return;
				}
				incoming.Enqueue(msg);
			}
		});
		t.IsBackground = true;
		t.Name = "PhotonClient";
		t.Start();
		link.Send(new object[] { "hello", localPlayer.name, gameVersion });
		return true;
	}

	static IPAddress RelayAddress()
	{
		IPAddress address;
		if (!IPAddress.TryParse(relayHost, out address) || !IPAddress.IsLoopback(address))
		{
			Debug.LogError("Photon relay host '" + relayHost + "' is not a loopback address; 127.0.0.1 is used.");
			address = IPAddress.Loopback;
		}
		return address;
	}

	public static void Disconnect()
	{
		if (offlineModeField)
		{
			offlineModeField = false;
			bool wasInRoom = inRoom;
			LocalCleanupRoom();
			if (wasInRoom)
			{
				SendMonoMessage("OnLeftRoom");
			}
			SendMonoMessage("OnDisconnectedFromPhoton");
			return;
		}
		if (link == null)
		{
			return;
		}
		CloseLink();
		bool hadRoom = inRoom;
		LocalCleanupRoom();
		// As on the real service, the callbacks of an online disconnect come with the next frame.
		incoming.Enqueue(new object[] { "__disconnected", hadRoom });
	}

	static void CloseLink()
	{
		SendOutgoing();
		if (link != null)
		{
			link.Close();
		}
		link = null;
		connectedToRelay = false;
		connectingToRelay = false;
		insideLobbyField = false;
		fetchingFriends = false;
	}

	// ------------------------------------------------------------------
	// Rooms

	public static bool CreateRoom(string roomName)
	{
		return CreateRoom(roomName, new RoomOptions(), null);
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (roomOptions == null)
		{
			roomOptions = new RoomOptions();
		}
		if (offlineModeField)
		{
			if (inRoom)
			{
				Debug.LogError("CreateRoom failed. In offline mode you still have to leave a room to enter another.");
				return false;
			}
			EnterOfflineRoom(roomName, roomOptions);
			return true;
		}
		if (!connected || inRoom || !insideLobbyField)
		{
			Debug.LogError("CreateRoom failed. Client is not on Master Server or not yet ready to call operations.");
			return false;
		}
		link.Send(new object[] { "create", roomName, roomOptions.maxPlayers, roomOptions.isVisible, roomOptions.isOpen,
			roomOptions.customRoomProperties ?? new Hashtable(), roomOptions.customRoomPropertiesForLobby ?? new string[0] });
		return true;
	}

	public static bool JoinRoom(string roomName)
	{
		if (offlineModeField)
		{
			if (inRoom)
			{
				return false;
			}
			EnterOfflineRoom(roomName, new RoomOptions());
			return true;
		}
		if (!connected || inRoom || !insideLobbyField || string.IsNullOrEmpty(roomName))
		{
			Debug.LogError("JoinRoom failed. Client is not on Master Server or not yet ready to call operations.");
			return false;
		}
		link.Send(new object[] { "join", roomName });
		return true;
	}

	public static bool JoinRandomRoom()
	{
		return JoinRandomRoom(null, 0);
	}

	public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
	{
		if (offlineModeField)
		{
			if (inRoom)
			{
				return false;
			}
			EnterOfflineRoom("offline room", new RoomOptions());
			return true;
		}
		if (!connected || inRoom || !insideLobbyField)
		{
			Debug.LogError("JoinRandomRoom failed. Client is not on Master Server or not yet ready to call operations.");
			return false;
		}
		link.Send(new object[] { "random", expectedCustomRoomProperties ?? new Hashtable(), expectedMaxPlayers });
		return true;
	}

	public static bool LeaveRoom()
	{
		if (offlineModeField)
		{
			LocalCleanupRoom();
			SendMonoMessage("OnLeftRoom");
			return true;
		}
		if (!inRoom || link == null)
		{
			return false;
		}
		Post(new object[] { "leave" });
		return true;
	}

	static void EnterOfflineRoom(string roomName, RoomOptions options)
	{
		currentRoom = new Room(string.IsNullOrEmpty(roomName) ? "offline room" : roomName);
		currentRoom.InternalSet(currentRoom.name, options.isOpen, options.isVisible, options.maxPlayers,
			options.customRoomProperties != null ? (Hashtable)options.customRoomProperties.Clone() : new Hashtable());
		currentRoom.propertiesListedInLobby = options.customRoomPropertiesForLobby ?? new string[0];
		players.Clear();
		localPlayer.InternalSetId(1);
		players[1] = localPlayer;
		masterClientId = 1;
		lastViewSubId = 0;
		SendMonoMessage("OnCreatedRoom");
		SendMonoMessage("OnJoinedRoom");
	}

	/// <summary>Asks which of the named players are online and in which room (answer: OnUpdatedFriendList).</summary>
	public static bool FindFriends(string[] friendsToFind)
	{
		if (offlineModeField || link == null || !connectedToRelay || fetchingFriends || friendsToFind == null)
		{
			return false;
		}
		fetchingFriends = true;
		return link.Send(new object[] { "friends", friendsToFind });
	}

	/// <summary>The master client makes another player leave the room.</summary>
	public static bool CloseConnection(PhotonPlayer kickPlayer)
	{
		if (!connected || !isMasterClient || kickPlayer == null || kickPlayer.isLocal)
		{
			return false;
		}
		if (offlineModeField)
		{
			return false;
		}
		return Post(new object[] { "close", kickPlayer.ID });
	}

	/// <summary>Room property changes go to the relay, which tells every player (offline: applied here).</summary>
	internal static void SendRoomState(Hashtable props, string[] listed, object open, object visible)
	{
		if (currentRoom == null)
		{
			return;
		}
		if (offlineModeField)
		{
			ApplyRoomProps(props);
			if (listed != null)
			{
				currentRoom.propertiesListedInLobby = listed;
			}
			if (props != null)
			{
				SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", props);
			}
			return;
		}
		if (link != null)
		{
			Post(new object[] { "roomprops", props, listed, open, visible });
		}
	}

	static void ApplyRoomProps(Hashtable props)
	{
		if (props == null)
		{
			return;
		}
		foreach (KeyValuePair<object, object> pair in props)
		{
			if (pair.Value == null)
			{
				currentRoom.customProperties.Remove(pair.Key);
			}
			else
			{
				currentRoom.customProperties[pair.Key] = pair.Value;
			}
		}
	}

	public static void SetPlayerCustomProperties(Hashtable customProperties)
	{
		SetPlayerCustomProperties(localPlayer, customProperties);
	}

	internal static void SetPlayerCustomProperties(PhotonPlayer target, Hashtable props)
	{
		if (!target.isLocal || props == null)
		{
			return;
		}
		if (!offlineModeField && inRoom && link != null)
		{
			Post(new object[] { "playerprops", props.Clone() });
			return;
		}
		MergePlayerProps(target, props);
	}

	static void MergePlayerProps(PhotonPlayer p, Hashtable props)
	{
		foreach (KeyValuePair<object, object> pair in props)
		{
			if (pair.Value == null)
			{
				p.customProperties.Remove(pair.Key);
			}
			else
			{
				p.customProperties[pair.Key] = pair.Value;
			}
		}
	}

	public static PhotonPlayer GetPlayer(int id)
	{
		PhotonPlayer p;
		players.TryGetValue(id, out p);
		return p;
	}

	// ------------------------------------------------------------------
	// Views, Instantiate, RPC

	internal static void RegisterView(PhotonView view)
	{
		views[view.viewID] = view;
	}

	internal static void UnregisterView(PhotonView view)
	{
		PhotonView v;
		if (views.TryGetValue(view.viewID, out v) && v == view)
		{
			views.Remove(view.viewID);
		}
		lastSerialized.Remove(view.viewID);
	}

	public static PhotonView GetPhotonView(int viewID)
	{
		PhotonView v;
		views.TryGetValue(viewID, out v);
		return v;
	}

	internal static int TakePendingViewId()
	{
		int id = pendingViewId;
		pendingViewId = 0;
		return id;
	}

	public static int AllocateViewID()
	{
		int owner = localPlayer.ID;
		for (int i = 0; i < MAX_VIEW_IDS - 1; i++)
		{
			lastViewSubId = (lastViewSubId % (MAX_VIEW_IDS - 1)) + 1;
			int id = owner * MAX_VIEW_IDS + lastViewSubId;
			if (!views.ContainsKey(id))
			{
				return id;
			}
		}
		throw new Exception("AllocateViewID() failed. User " + owner + " is out of view IDs.");
	}

	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group)
	{
		return Instantiate(prefabName, position, rotation, group, null);
	}

	/// <summary>Builds the object here and on every other player (also players who join later).</summary>
	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
	{
		if (!connected || !inRoom)
		{
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + (connected ? "Connected" : "Disconnected"));
			return null;
		}
		int viewId = AllocateViewID();
		// The others hear of the object before any RPC its Awake sends.
		if (!offlineModeField)
		{
			SendEvent(0, -1, true, viewId, new object[] { "inst", prefabName, viewId, position, rotation, group, data });
		}
		GameObject go = DoInstantiate(prefabName, viewId, position, rotation, group, data, localPlayer);
		if (go == null && !offlineModeField && link != null)
		{
			Post(new object[] { "uncache", viewId });
			SendEvent(0, -1, false, viewId, new object[] { "destroy", viewId });
		}
		return go;
	}

	static GameObject DoInstantiate(string prefabName, int viewId, Vector3 position, Quaternion rotation, int group, object[] data, PhotonPlayer sender)
	{
		GameObject go = null;
		pendingViewId = viewId;
		try
		{
			if (PrefabPool != null)
			{
				go = PrefabPool.Instantiate(prefabName, position, rotation);
			}
			else
			{
				GameObject prefab = Resources.Load(prefabName) as GameObject;
				if (prefab == null)
				{
					Debug.LogError("PhotonNetwork error: Could not Instantiate the prefab [" + prefabName + "].");
					return null;
				}
				go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
			}
		}
		finally
		{
			pendingViewId = 0;
		}
		if (go == null)
		{
			return null;
		}
		PhotonView view = go.GetComponent<PhotonView>();
		if (view == null)
		{
			view = go.AddComponent<PhotonView>();
		}
		if (view.viewID != viewId)
		{
			view.viewID = viewId;
			view.instantiationId = viewId;
			view.isRuntimeInstantiated = true;
		}
		view.group = group;
		view.instantiationData = data;
		PhotonMessageInfo info = new PhotonMessageInfo(sender, time, view);
		foreach (UnityEngine.MonoBehaviour mb in go.GetComponents<UnityEngine.MonoBehaviour>())
		{
			InvokeByName(mb, "OnPhotonInstantiate", new object[] { info });
		}
		return go;
	}

	public static void Destroy(PhotonView targetView)
	{
		if (targetView == null)
		{
			return;
		}
		Destroy(targetView.gameObject);
	}

	/// <summary>Removes a networked object here and on every other player (owner or master client only).</summary>
	public static void Destroy(GameObject targetGo)
	{
		if (targetGo == null)
		{
			return;
		}
		PhotonView view = targetGo.GetComponent<PhotonView>();
		if (view == null)
		{
			Debug.LogError("Destroy(targetPhotonView) failed, cause targetPhotonView is null.");
			return;
		}
		if (!offlineModeField && !(view.isMine || isMasterClient))
		{
			Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor masterClient taking over for owner who left: " + view);
			return;
		}
		if (!offlineModeField && inRoom && link != null)
		{
			Post(new object[] { "uncache", view.viewID });
			SendEvent(0, -1, false, view.viewID, new object[] { "destroy", view.viewID });
		}
		LocalDestroy(view);
	}

	static void LocalDestroy(PhotonView view)
	{
		UnregisterView(view);
		GameObject go = view.gameObject;
		if (PrefabPool != null)
		{
			PrefabPool.Destroy(go);
		}
		else
		{
			UnityEngine.Object.Destroy(go);
		}
	}

	internal static void RPC(PhotonView view, string methodName, PhotonTargets target, PhotonPlayer player, object[] args)
	{
		if (view == null || view.viewID == 0)
		{
			Debug.LogError("Illegal view ID for RPC " + methodName);
			return;
		}
		if (!inRoom)
		{
			Debug.LogWarning("RPC method '" + methodName + "' not sent: the client is not in a room.");
			return;
		}
		object[] payload = new object[] { "rpc", view.viewID, methodName, args ?? new object[0] };
		if (player != null)
		{
			if (player.isLocal)
			{
				view.ExecuteRpc(methodName, args, localPlayer, time);
			}
			else if (!offlineModeField)
			{
				SendEvent(3, player.ID, false, view.viewID, payload);
			}
			return;
		}
		switch (target)
		{
			case PhotonTargets.All:
			case PhotonTargets.AllBuffered:
				if (!offlineModeField)
				{
					SendEvent(0, -1, target == PhotonTargets.AllBuffered, view.viewID, payload);
				}
				view.ExecuteRpc(methodName, args, localPlayer, time);
				break;
			case PhotonTargets.AllViaServer:
			case PhotonTargets.AllBufferedViaServer:
				if (offlineModeField)
				{
					view.ExecuteRpc(methodName, args, localPlayer, time);
				}
				else
				{
					SendEvent(1, -1, target == PhotonTargets.AllBufferedViaServer, view.viewID, payload);
				}
				break;
			case PhotonTargets.Others:
			case PhotonTargets.OthersBuffered:
				if (!offlineModeField)
				{
					SendEvent(0, -1, target == PhotonTargets.OthersBuffered, view.viewID, payload);
				}
				break;
			case PhotonTargets.MasterClient:
				if (isMasterClient)
				{
					view.ExecuteRpc(methodName, args, localPlayer, time);
				}
				else if (!offlineModeField)
				{
					SendEvent(2, -1, false, view.viewID, payload);
				}
				break;
		}
	}

	/// <summary>
	/// As in PUN, room operations and events go out with the next PhotonHandler update, after it has
	/// handled what came in: no answer to them is handled in the frame that sent them.
	/// </summary>
	static bool Post(object[] msg)
	{
		outgoing.Add(msg);
		return true;
	}

	static void SendOutgoing()
	{
		if (link != null)
		{
			foreach (object[] msg in outgoing)
			{
				link.Send(msg);
			}
		}
		outgoing.Clear();
	}

	static void SendEvent(int mode, int actor, bool cache, int viewId, object[] payload)
	{
		if (link != null)
		{
			Post(new object[] { "event", mode, actor, cache, viewId, payload });
		}
	}

	// ------------------------------------------------------------------
	// Per-frame work (called by PhotonHandler)

	static void EnsureHandler()
	{
		if (PhotonHandler.instance != null)
		{
			return;
		}
		GameObject go = new GameObject("PhotonMono");
		UnityEngine.Object.DontDestroyOnLoad(go);
		PhotonHandler.instance = go.AddComponent<PhotonHandler>();
	}

	internal static void Service()
	{
		int budget = 500;
		object[] msg;
		while (isMessageQueueRunning && budget-- > 0 && incoming.TryDequeue(out msg))
		{
			try
			{
				Dispatch(msg);
			}
			catch (Exception e)
			{
				Debug.LogError("Photon message " + msg[0] + " failed: " + e);
			}
		}
		if (inRoom && !offlineModeField && Time.realtimeSinceStartup >= nextSerializeTime)
		{
			nextSerializeTime = Time.realtimeSinceStartup + 1f / Math.Max(1, sendRateOnSerialize);
			SerializeViews();
		}
		SendOutgoing();
	}

	static void SerializeViews()
	{
		foreach (PhotonView view in new List<PhotonView>(views.Values))
		{
			if (view == null || !view.isMine || view.synchronization == ViewSynchronization.Off)
			{
				continue;
			}
			List<IPunObservable> obs = view.GetObservables();
			if (obs.Count == 0)
			{
				continue;
			}
			PhotonStream stream = new PhotonStream(true, null);
			PhotonMessageInfo info = new PhotonMessageInfo(localPlayer, time, view);
			foreach (IPunObservable o in obs)
			{
				o.OnPhotonSerializeView(stream, info);
			}
			if (stream.Count == 0)
			{
				continue;
			}
			object[] data = stream.ToArray();
			// Every mode but Unreliable skips a send whose serialized bytes match the last send
			// exactly, whereas PUN's ReliableDeltaCompressed sends only the values that changed.
			if (view.synchronization != ViewSynchronization.Unreliable)
			{
				byte[] bytes = TNet.Serialization.ToBytes(data);
				byte[] last;
				if (lastSerialized.TryGetValue(view.viewID, out last) && Equal(last, bytes))
				{
					continue;
				}
				lastSerialized[view.viewID] = bytes;
			}
			SendEvent(0, -1, false, view.viewID, new object[] { "ser", view.viewID, data });
		}
	}

	static bool Equal(byte[] a, byte[] b)
	{
		if (a.Length != b.Length)
		{
			return false;
		}
		for (int i = 0; i < a.Length; i++)
		{
			if (a[i] != b[i])
			{
				return false;
			}
		}
		return true;
	}

	static void Dispatch(object[] msg)
	{
		switch (msg[0] as string)
		{
			case "__connectfailed":
				connectingToRelay = false;
				SendMonoMessage("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
				break;
			case "__lost":
				if (msg[1] != link)
				{
					break;
				}
				CloseLink();
				bool hadRoom = inRoom;
				LocalCleanupRoom();
				SendMonoMessage("OnConnectionFail", DisconnectCause.DisconnectByServerLogic);
				if (hadRoom)
				{
					SendMonoMessage("OnLeftRoom");
				}
				SendMonoMessage("OnDisconnectedFromPhoton");
				break;
			case "__disconnected":
				if ((bool)msg[1])
				{
					SendMonoMessage("OnLeftRoom");
				}
				SendMonoMessage("OnDisconnectedFromPhoton");
				break;
			case "welcome":
				connectingToRelay = false;
				connectedToRelay = true;
				insideLobbyField = autoJoinLobby;
				SendMonoMessage("OnConnectedToPhoton");
				SendMonoMessage(autoJoinLobby ? "OnJoinedLobby" : "OnConnectedToMaster");
				break;
			case "joined":
				OnJoined((object[])msg[1], (object[])msg[2], (int)msg[3], (bool)msg[4]);
				break;
			case "playerjoined":
			{
				if (!inRoom)
				{
					break;
				}
				PhotonPlayer p = new PhotonPlayer(false, (int)msg[1], msg[2] as string);
				players[p.ID] = p;
				SendMonoMessage("OnPhotonPlayerConnected", p);
				break;
			}
			case "playerleft":
				OnPlayerLeft((int)msg[1], (int)msg[2]);
				break;
			case "roomprops":
			{
				if (!inRoom)
				{
					break;
				}
				object[] state = (object[])msg[1];
				SetRoomState(state);
				Hashtable changed = msg[2] as Hashtable;
				if (changed != null)
				{
					SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", changed);
				}
				break;
			}
			case "playerprops":
			{
				PhotonPlayer p = GetPlayer((int)msg[1]);
				Hashtable props = msg[2] as Hashtable;
				if (p != null && props != null)
				{
					MergePlayerProps(p, props);
					SendMonoMessage("OnPhotonPlayerPropertiesChanged", new object[] { p, props });
				}
				break;
			}
			case "event":
				OnEvent((int)msg[1], (object[])msg[2]);
				break;
			case "left":
				LocalCleanupRoom();
				insideLobbyField = autoJoinLobby;
				SendMonoMessage("OnLeftRoom");
				if (connected)
				{
					SendMonoMessage(autoJoinLobby ? "OnJoinedLobby" : "OnConnectedToMaster");
				}
				break;
			case "createfailed":
				SendMonoMessage("OnPhotonCreateRoomFailed", new object[] { msg[1], msg[2] });
				break;
			case "joinfailed":
				SendMonoMessage("OnPhotonJoinRoomFailed", new object[] { msg[1], msg[2] });
				break;
			case "randomfailed":
				SendMonoMessage("OnPhotonRandomJoinFailed", new object[] { msg[1], msg[2] });
				break;
			case "friends":
			{
				fetchingFriends = false;
				List<FriendInfo> list = new List<FriendInfo>();
				foreach (object o in (object[])msg[1])
				{
					object[] e = (object[])o;
					FriendInfo f = new FriendInfo();
					f.Name = e[0] as string;
					f.IsOnline = (bool)e[1];
					f.Room = e[2] as string;
					list.Add(f);
				}
				friendList = list;
				SendMonoMessage("OnUpdatedFriendList");
				break;
			}
			case "kick":
				LeaveRoom();
				break;
		}
	}

	static void SetRoomState(object[] state)
	{
		currentRoom.name = state[0] as string;
		currentRoom.InternalSet(currentRoom.name, (bool)state[1], (bool)state[2], Convert.ToByte(state[3]), (state[4] as Hashtable) ?? new Hashtable());
		currentRoom.propertiesListedInLobby = (state[5] as string[]) ?? new string[0];
		masterClientId = (int)state[6];
	}

	static void OnJoined(object[] state, object[] roomPlayers, int myActor, bool created)
	{
		insideLobbyField = false;
		currentRoom = new Room(state[0] as string);
		players.Clear();
		localPlayer.InternalSetId(myActor);
		players[myActor] = localPlayer;
		foreach (object o in roomPlayers)
		{
			object[] p = (object[])o;
			int id = (int)p[0];
			if (id != myActor)
			{
				players[id] = new PhotonPlayer(false, id, p[1] as string);
			}
		}
		SetRoomState(state);
		lastViewSubId = 0;
		if (created)
		{
			SendMonoMessage("OnCreatedRoom");
		}
		SendMonoMessage("OnJoinedRoom");
	}

	static void OnPlayerLeft(int actor, int newMaster)
	{
		if (!inRoom)
		{
			return;
		}
		PhotonPlayer p = GetPlayer(actor);
		players.Remove(actor);
		if (autoCleanUpPlayerObjects)
		{
			foreach (PhotonView v in new List<PhotonView>(views.Values))
			{
				if (v != null && v.ownerId == actor && v.isRuntimeInstantiated)
				{
					LocalDestroy(v);
				}
			}
		}
		bool switched = newMaster != masterClientId;
		masterClientId = newMaster;
		if (p != null)
		{
			SendMonoMessage("OnPhotonPlayerDisconnected", p);
		}
		if (switched)
		{
			SendMonoMessage("OnMasterClientSwitched", GetPlayer(newMaster));
		}
	}

	static void OnEvent(int sender, object[] payload)
	{
		if (!inRoom || payload == null || payload.Length == 0)
		{
			return;
		}
		PhotonPlayer from = GetPlayer(sender);
		switch (payload[0] as string)
		{
			case "inst":
			{
				int viewId = (int)payload[2];
				if (views.ContainsKey(viewId))
				{
					break;
				}
				DoInstantiate(payload[1] as string, viewId, (Vector3)payload[3], (Quaternion)payload[4], (int)payload[5], payload[6] as object[], from);
				break;
			}
			case "rpc":
			{
				PhotonView view = GetPhotonView((int)payload[1]);
				if (view == null)
				{
					Debug.LogWarning("Received RPC \"" + payload[2] + "\" for viewID " + payload[1] + " but this PhotonView does not exist!");
					break;
				}
				view.ExecuteRpc(payload[2] as string, payload[3] as object[], from, time);
				break;
			}
			case "ser":
			{
				PhotonView view = GetPhotonView((int)payload[1]);
				if (view == null)
				{
					break;
				}
				PhotonStream stream = new PhotonStream(false, payload[2] as object[]);
				PhotonMessageInfo info = new PhotonMessageInfo(from, time, view);
				foreach (IPunObservable o in view.GetObservables())
				{
					o.OnPhotonSerializeView(stream, info);
				}
				break;
			}
			case "destroy":
			{
				PhotonView view = GetPhotonView((int)payload[1]);
				if (view != null)
				{
					LocalDestroy(view);
				}
				break;
			}
		}
	}

	/// <summary>Leaving a room removes every networked object of it from this client.</summary>
	static void LocalCleanupRoom()
	{
		foreach (PhotonView v in new List<PhotonView>(views.Values))
		{
			if (v != null && v.isRuntimeInstantiated)
			{
				LocalDestroy(v);
			}
		}
		currentRoom = null;
		players.Clear();
		masterClientId = -1;
		localPlayer.InternalSetId(-1);
		lastSerialized.Clear();
	}

	// ------------------------------------------------------------------
	// Callbacks

	/// <summary>Calls the named PUN callback on every active MonoBehaviour that has it.</summary>
	internal static void SendMonoMessage(string methodName, params object[] args)
	{
		UnityEngine.Object[] all = UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.MonoBehaviour));
		foreach (UnityEngine.Object o in all)
		{
			UnityEngine.MonoBehaviour mb = o as UnityEngine.MonoBehaviour;
			if (mb != null)
			{
				InvokeByName(mb, methodName, args);
			}
		}
	}

	static void InvokeByName(UnityEngine.MonoBehaviour mb, string methodName, object[] args)
	{
		for (Type t = mb.GetType(); t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name != methodName)
				{
					continue;
				}
				ParameterInfo[] ps = m.GetParameters();
				object[] call;
				if (ps.Length == 0)
				{
					call = null;
				}
				else if (ps.Length == 1 && args != null && args.Length == 1 && (args[0] == null || ps[0].ParameterType.IsInstanceOfType(args[0])))
				{
					call = args;
				}
				else if (ps.Length == 1 && args != null && ps[0].ParameterType == typeof(object[]))
				{
					call = new object[] { args };
				}
				else
				{
					continue;
				}
				try
				{
					m.Invoke(mb, call);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogError(methodName + " on " + mb.GetType().Name + " failed: " + e.InnerException);
				}
				return;
			}
		}
	}
}

/// <summary>Runs PhotonNetwork's per-frame work: incoming messages, callbacks and view serialization.</summary>
public class PhotonHandler : UnityEngine.MonoBehaviour
{
	internal static PhotonHandler instance;

	protected void Update()
	{
		PhotonNetwork.Service();
	}

	protected void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
