// Stand-in for TNet's GameClient and TNManager: the client side of the loopback game server (connect, channels, player data, created objects, RFCs) and TNet's callbacks.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace TNet
{
/// <summary>Calls a TNet callback by name on every active MonoBehaviour that has it.</summary>
public static class UnityTools
{
	public static void Broadcast (string methodName, params object[] args)
	{
		if (args == null) args = new object[0];
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour)))
		{
			MonoBehaviour mb = o as MonoBehaviour;
			if (mb != null) Invoke(mb, methodName, args);
		}
	}

	internal static bool Invoke (MonoBehaviour mb, string methodName, object[] args)
	{
		for (System.Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name != methodName || !Fits(m.GetParameters(), args)) continue;
				try { m.Invoke(mb, args.Length == 0 ? null : args); }
				catch (TargetInvocationException e) { Debug.LogError(methodName + " on " + mb.GetType().Name + " failed: " + e.InnerException); }
				return true;
			}
		}
		return false;
	}

	internal static bool Fits (ParameterInfo[] ps, object[] args)
	{
		if (ps.Length != args.Length) return false;
		for (int i = 0; i < ps.Length; ++i)
		{
			if (args[i] == null) { if (ps[i].ParameterType.IsValueType) return false; }
			else if (!ps[i].ParameterType.IsInstanceOfType(args[i])) return false;
		}
		return true;
	}
}

/// <summary>Connection to one game server. Packets are read on a thread and handled in ProcessPackets.</summary>
public class GameClient
{
	public Player player = new Player();
	public List<Player> players = new List<Player>();

	TcpLink mLink;
	readonly ConcurrentQueue<object[]> mIncoming = new ConcurrentQueue<object[]>();
	bool mConnected = false;
	bool mTrying = false;
	bool mJoining = false;
	bool mInChannel = false;
	int mHostID = 0;
	int mChannelID = 0;

	public bool isConnected { get { return mConnected; } }
	public bool isTryingToConnect { get { return mTrying; } }
	public bool isJoiningChannel { get { return mJoining; } }
	public bool isInChannel { get { return mInChannel; } }
	public int hostID { get { return mInChannel ? mHostID : player.id; } }
	public int channelID { get { return mChannelID; } }
	public int playerID { get { return player.id; } }

	public Player GetPlayer (int id)
	{
		if (id == player.id) return player;
		foreach (Player p in players) if (p.id == id) return p;
		return null;
	}

	public void Connect (IPEndPoint externalIP, IPEndPoint internalIP)
	{
		Disconnect();
		IPEndPoint ep = internalIP ?? externalIP;
		// This stub tries only loopback endpoints, preferring internalIP over externalIP. Any
		// other address fails at once: the OnNetworkConnect(false, message) callback arrives on
		// the next ProcessPackets. TNet itself connects to remote servers.
		if (ep == null || !IPAddress.IsLoopback(ep.Address))
		{
			mIncoming.Enqueue(new object[] { "__failed", "Only loopback addresses can be reached" });
			return;
		}
		mTrying = true;
		TcpClient tcp = new TcpClient(ep.AddressFamily);
		try
		{
			tcp.Connect(ep);
		}
		catch (Exception e)
		{
			mTrying = false;
			mIncoming.Enqueue(new object[] { "__failed", e.Message });
			return;
		}
		TcpLink link = new TcpLink(tcp);
		mLink = link;
		Thread t = new Thread(() =>
		{
			while (true)
			{
				object[] msg = link.Receive();
				if (msg == null)
				{
					mIncoming.Enqueue(new object[] { "__closed", link });
					return;
				}
				mIncoming.Enqueue(msg);
			}
		});
		t.IsBackground = true;
		t.Name = "TNetClient";
		t.Start();
		link.Send("hello", player.name, player.data);
	}

	public void Disconnect ()
	{
		if (mLink == null) return;
		mLink.Close();
		mLink = null;
		bool was = mConnected;
		ResetState();
		if (was) mIncoming.Enqueue(new object[] { "__disconnected" });
	}

	void ResetState ()
	{
		mConnected = false;
		mTrying = false;
		mJoining = false;
		mInChannel = false;
		mHostID = 0;
		players.Clear();
	}

	public void JoinChannel (int channelID, string levelName, bool persistent, int playerLimit, string password)
	{
		if (!mConnected || mJoining) return;
		mJoining = true;
		mLink.Send("join", channelID, password ?? string.Empty, levelName ?? string.Empty, persistent, playerLimit);
	}

	public void LeaveChannel ()
	{
		if (!mConnected || !mInChannel) return;
		mLink.Send("leave");
	}

	/// <summary>Sends this player's data to the others in the channel.</summary>
	public void SyncPlayerData ()
	{
		if (mConnected) mLink.Send("pdata", player.data);
	}

	internal void SendCreate (string path, bool persistent)
	{
		if (mConnected && mInChannel) mLink.Send("create", path, persistent);
	}

	internal void SendRFC (uint objID, int rfcID, string funcName, Target target, object[] args)
	{
		if (mConnected) mLink.Send("rfc", objID, rfcID, funcName ?? string.Empty, (int)target, args ?? new object[0]);
	}

	internal void SendDestroy (uint objID)
	{
		if (mConnected) mLink.Send("destroy", objID);
	}

	/// <summary>Handles what arrived since the last frame and raises TNet's callbacks.</summary>
	public void ProcessPackets ()
	{
		object[] msg;
		int budget = 1000;
		while (budget-- > 0 && mIncoming.TryDequeue(out msg))
		{
			try { Process(msg); }
			catch (Exception e) { Debug.LogError("TNet packet " + msg[0] + " failed: " + e); }
		}
	}

	void Process (object[] msg)
	{
		switch ((string)msg[0])
		{
			case "__failed":
				UnityTools.Broadcast("OnNetworkConnect", false, (string)msg[1]);
				break;
			case "__closed":
				if (msg[1] != mLink) break;
				mLink = null;
				ResetState();
				UnityTools.Broadcast("OnNetworkDisconnect");
				break;
			case "__disconnected":
				UnityTools.Broadcast("OnNetworkDisconnect");
				break;
			case "welcome":
				player.id = (int)msg[1];
				mTrying = false;
				mConnected = true;
				UnityTools.Broadcast("OnNetworkConnect", true, (string)null);
				break;
			case "joined":
			{
				mChannelID = (int)msg[1];
				mHostID = (int)msg[2];
				players.Clear();
				foreach (object o in (object[])msg[3])
				{
					object[] e = (object[])o;
					Player p = new Player((string)e[1]);
					p.id = (int)e[0];
					p.data = e[2];
					players.Add(p);
				}
				mInChannel = true;
				break;
			}
			case "joindone":
				mJoining = false;
				UnityTools.Broadcast("OnNetworkJoinChannel", true, (string)null);
				break;
			case "joinfailed":
				mJoining = false;
				UnityTools.Broadcast("OnNetworkJoinChannel", false, (string)msg[1]);
				break;
			case "left":
				mInChannel = false;
				players.Clear();
				TNObject.DestroyAllNetworked();
				UnityTools.Broadcast("OnNetworkLeaveChannel");
				break;
			case "playerjoined":
			{
				Player p = new Player((string)msg[2]);
				p.id = (int)msg[1];
				p.data = msg[3];
				players.Add(p);
				UnityTools.Broadcast("OnNetworkPlayerJoin", p);
				break;
			}
			case "playerleft":
			{
				Player p = GetPlayer((int)msg[1]);
				if (p != null && p != player) players.Remove(p);
				UnityTools.Broadcast("OnNetworkPlayerLeave", p);
				break;
			}
			case "sethost":
				mHostID = (int)msg[1];
				break;
			case "pdata":
			{
				Player p = GetPlayer((int)msg[1]);
				if (p != null && p != player) p.data = msg[2];
				break;
			}
			case "create":
				TNManager.CreateLocal((uint)msg[1], (int)msg[2], (string)msg[3]);
				break;
			case "owner":
			{
				TNObject obj = TNObject.Find((uint)msg[1]);
				if (obj != null) obj.ownerID = (int)msg[2];
				break;
			}
			case "destroy":
			{
				TNObject obj = TNObject.Find((uint)msg[1]);
				if (obj != null) obj.DestroyLocal();
				break;
			}
			case "rfc":
			{
				TNObject obj = TNObject.Find((uint)msg[1]);
				if (obj == null)
				{
					Debug.LogWarning("TNet: RFC for unknown object " + msg[1]);
					break;
				}
				obj.Execute((int)msg[2], (string)msg[3], (object[])msg[4]);
				break;
			}
		}
	}
}

/// <summary>TNet's entry point: one client, the local player and the calls the game makes.</summary>
public class TNManager : MonoBehaviour
{
	static TNManager mInstance;
	static GameClient mClient = new GameClient();
	internal static UdpLink udpLink;

	static void EnsureInstance ()
	{
		if (mInstance != null) return;
		GameObject go = new GameObject("_TNManager");
		DontDestroyOnLoad(go);
		mInstance = go.AddComponent<TNManager>();
	}

	public static GameClient client { get { return mClient; } }
	public static bool isConnected { get { return mClient.isConnected; } }
	public static bool isTryingToConnect { get { return mClient.isTryingToConnect; } }
	public static bool isJoiningChannel { get { return mClient.isJoiningChannel; } }
	public static bool isInChannel { get { return mClient.isInChannel; } }
	public static bool isHosting { get { return !isConnected || mClient.hostID == mClient.playerID; } }
	public static int playerID { get { return mClient.playerID; } }
	public static int hostID { get { return mClient.hostID; } }
	public static Player player { get { return mClient.player; } }
	public static List<Player> players { get { return mClient.players; } }

	public static string playerName
	{
		get { return mClient.player.name; }
		set { mClient.player.name = value; }
	}

	/// <summary>This player's data; setting it sends it to the others.</summary>
	public static object playerData
	{
		get { return mClient.player.data; }
		set
		{
			mClient.player.data = value;
			mClient.SyncPlayerData();
		}
	}

	public static void Connect (IPEndPoint externalIP, IPEndPoint internalIP)
	{
		EnsureInstance();
		mClient.Connect(externalIP, internalIP);
	}

	public static void Disconnect ()
	{
		TNObject.DestroyAllNetworked();
		mClient.Disconnect();
	}

	public static void JoinChannel (int channelID, string levelName, bool persistent, int playerLimit, string password)
	{
		EnsureInstance();
		mClient.JoinChannel(channelID, levelName, persistent, playerLimit, password);
	}

	public static void LeaveChannel () { mClient.LeaveChannel(); }

	/// <summary>Binds this client's UDP port on loopback (the lobby client's requests then go out from it).</summary>
	public static bool StartUDP (int udpPort)
	{
		StopUDP();
		udpLink = UdpLink.Open(udpPort, null);
		return udpLink != null;
	}

	public static void StopUDP ()
	{
		if (udpLink != null) udpLink.Close();
		udpLink = null;
	}

	/// <summary>Creates the object (Resources path) for everyone in the channel, or only here when offline.</summary>
	public static void Create (string path, bool persistent)
	{
		EnsureInstance();
		if (isConnected && isInChannel) mClient.SendCreate(path, persistent);
		else CreateLocal(0, playerID, path);
	}

	internal static GameObject CreateLocal (uint objID, int owner, string path)
	{
		GameObject prefab = Resources.Load(path) as GameObject;
		GameObject go = prefab != null ? (GameObject)Instantiate(prefab) : null;
		string typeName = path.Substring(path.LastIndexOf('/') + 1);
		if (go == null) go = new GameObject(typeName);
		TNObject tno = go.GetComponent<TNObject>();
		if (tno == null) tno = go.AddComponent<TNObject>();
		tno.uid = objID;
		tno.ownerID = owner;
		tno.Register();
		// A placeholder without its script gets the behaviour the path names.
		if (go.GetComponent<TNBehaviour>() == null)
		{
			System.Type t = typeof(TNManager).Assembly.GetType(typeName);
			if (t != null && typeof(TNBehaviour).IsAssignableFrom(t)) go.AddComponent(t);
		}
		return go;
	}

	void Update ()
	{
		mClient.ProcessPackets();
	}

	void OnDestroy ()
	{
		if (mInstance == this) mInstance = null;
	}
}
}
