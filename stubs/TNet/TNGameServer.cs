// Stand-in for TNet's GameServer, Channel and TNServerInstance: a TCP game server on loopback with channels, player data, created objects and RFCs.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace TNet
{
/// <summary>A channel: the players in it, its host and the objects and saved RFCs a newcomer receives.</summary>
public class Channel
{
	internal class Created
	{
		public uint objID;
		public int owner;
		public string path;
		public bool persistent;
	}

	internal class SavedRFC
	{
		public uint objID;
		public int rfcID;
		public string funcName;
		public object[] args;
		public int sender;
	}

	public int id;
	public string password = string.Empty;
	public string level = string.Empty;
	public bool persistent = false;
	public int playerLimit = 65535;
	public List<TcpPlayer> players = new List<TcpPlayer>();
	public TcpPlayer host;
	internal List<Created> created = new List<Created>();
	internal List<SavedRFC> rfcs = new List<SavedRFC>();
	internal uint nextObjID = 0;
}

/// <summary>
/// Game server: accepts players over TCP; its state changes only in Update (the host's main thread), so
/// the game may read mPlayers directly.
/// </summary>
public class GameServer : FileServer
{
	public string name = "Game Server";
	public List<TcpPlayer> mPlayers = new List<TcpPlayer>();
	public LobbyServerLink lobbyLink;

	readonly System.Collections.Generic.Dictionary<int, Channel> mChannels = new System.Collections.Generic.Dictionary<int, Channel>();
	readonly ConcurrentQueue<object[]> mIncoming = new ConcurrentQueue<object[]>();
	TcpListener mListener;
	int mTcpPort = 0;
	int mPlayerCounter = 0;
	const int MaxPlayers = 32;

	public int tcpPort { get { return mListener != null ? mTcpPort : 0; } }
	public bool isActive { get { return mListener != null; } }
	public int playerCount { get { return mPlayers.size; } }

	public bool Start (int tcpPort)
	{
		Stop();
		try
		{
			mListener = new TcpListener(Tools.HostSetting(), tcpPort);
			mListener.Start(MaxPlayers);
		}
		catch (Exception e)
		{
			Debug.LogError("TNet GameServer: " + e.Message);
			mListener = null;
			return false;
		}
		mTcpPort = tcpPort;
		TcpListener l = mListener;
		Thread t = new Thread(() => AcceptLoop(l));
		t.IsBackground = true;
		t.Name = "TNetServer";
		t.Start();
		return true;
	}

	void AcceptLoop (TcpListener l)
	{
		while (true)
		{
			TcpClient c;
			try { c = l.AcceptTcpClient(); }
			catch (Exception) { return; }
			TcpPlayer p = new TcpPlayer();
			p.link = new TcpLink(c);
			mIncoming.Enqueue(new object[] { "__connect", p });
			Thread t = new Thread(() =>
			{
				while (true)
				{
					object[] msg = p.link.Receive();
					if (msg == null)
					{
						mIncoming.Enqueue(new object[] { "__disconnect", p });
						return;
					}
					mIncoming.Enqueue(new object[] { "__msg", p, msg });
				}
			});
			t.IsBackground = true;
			t.Start();
		}
	}

	public void Stop ()
	{
		if (lobbyLink != null) lobbyLink.Stop();
		if (mListener == null) return;
		try { mListener.Stop(); } catch (Exception) { }
		mListener = null;
		foreach (TcpPlayer p in mPlayers.ToArray()) p.link.Close();
		mPlayers.Clear();
		mChannels.Clear();
		object[] dummy;
		while (mIncoming.TryDequeue(out dummy)) { }
	}

	/// <summary>Handles what the players sent since the last call.</summary>
	public void Update ()
	{
		if (mListener == null) return;
		object[] item;
		int budget = 1000;
		while (budget-- > 0 && mIncoming.TryDequeue(out item))
		{
			TcpPlayer p = (TcpPlayer)item[1];
			switch ((string)item[0])
			{
				case "__connect":
					if (mPlayers.size >= MaxPlayers) { p.link.Close(); break; }
					p.id = ++mPlayerCounter;
					mPlayers.Add(p);
					break;
				case "__disconnect":
					LeaveChannel(p);
					mPlayers.Remove(p);
					break;
				case "__msg":
					try { Handle(p, (object[])item[2]); }
					catch (Exception e) { Debug.LogWarning("TNet GameServer: bad packet from " + p + ": " + e.Message); }
					break;
			}
		}
		if (lobbyLink != null) lobbyLink.Tick(this);
	}

	void Handle (TcpPlayer p, object[] msg)
	{
		// Messages are serialized object arrays named by a string, not TNet's binary packets, so a
		// real TNet client cannot talk to this server.
		switch ((string)msg[0])
		{
			case "hello":
				p.name = (msg[1] as string) ?? "Guest";
				p.data = msg[2];
				p.link.Send("welcome", p.id);
				break;
			case "join":
				JoinChannel(p, (int)msg[1], (string)msg[2], (string)msg[3], (bool)msg[4], (int)msg[5]);
				break;
			case "leave":
				LeaveChannel(p);
				p.link.Send("left");
				break;
			case "pdata":
				p.data = msg[1];
				if (p.channel != null) Broadcast(p.channel, p, "pdata", p.id, p.data);
				break;
			case "create":
			{
				Channel ch = p.channel;
				if (ch == null) break;
				Channel.Created c = new Channel.Created();
				c.objID = ++ch.nextObjID;
				c.owner = p.id;
				c.path = (string)msg[1];
				c.persistent = (bool)msg[2];
				ch.created.Add(c);
				Broadcast(ch, null, "create", c.objID, c.owner, c.path);
				break;
			}
			case "rfc":
				ForwardRFC(p, (uint)msg[1], (int)msg[2], (string)msg[3], (int)msg[4], (object[])msg[5]);
				break;
			case "destroy":
			{
				Channel ch = p.channel;
				if (ch == null) break;
				uint objID = (uint)msg[1];
				RemoveObject(ch, objID);
				Broadcast(ch, null, "destroy", objID);
				break;
			}
		}
	}

	void JoinChannel (TcpPlayer p, int channelID, string password, string level, bool persistent, int playerLimit)
	{
		if (p.channel != null && p.channel.id == channelID) return;
		Channel ch;
		if (!mChannels.TryGetValue(channelID, out ch))
		{
			ch = new Channel();
			ch.id = channelID;
			ch.password = password ?? string.Empty;
			ch.level = level ?? string.Empty;
			ch.persistent = persistent;
			ch.playerLimit = playerLimit;
			mChannels[channelID] = ch;
		}
		else if (ch.password != (password ?? string.Empty))
		{
			p.link.Send("joinfailed", "Wrong password");
			return;
		}
		else if (ch.players.size >= ch.playerLimit)
		{
			p.link.Send("joinfailed", "The channel is full");
			return;
		}
		LeaveChannel(p);
		p.channel = ch;
		ch.players.Add(p);
		if (ch.host == null) ch.host = p;

		System.Collections.Generic.List<object> others = new System.Collections.Generic.List<object>();
		foreach (TcpPlayer o in ch.players)
			if (o != p) others.Add(new object[] { o.id, o.name, o.data });
		p.link.Send("joined", ch.id, ch.host.id, others.ToArray());
		foreach (Channel.Created c in ch.created) p.link.Send("create", c.objID, c.owner, c.path);
		foreach (Channel.SavedRFC r in ch.rfcs) p.link.Send("rfc", r.objID, r.rfcID, r.funcName, r.args, r.sender);
		p.link.Send("joindone");
		Broadcast(ch, p, "playerjoined", p.id, p.name, p.data);
	}

	void LeaveChannel (TcpPlayer p)
	{
		Channel ch = p.channel;
		if (ch == null) return;
		p.channel = null;
		ch.players.Remove(p);
		if (ch.host == p) ch.host = ch.players.size > 0 ? ch.players[0] : null;
		Broadcast(ch, null, "playerleft", p.id);

		// The leaving player's objects go away, unless persistent: those pass to the host.
		foreach (Channel.Created c in ch.created.ToArray())
		{
			if (c.owner != p.id) continue;
			if (c.persistent && ch.host != null)
			{
				c.owner = ch.host.id;
				Broadcast(ch, null, "owner", c.objID, c.owner);
			}
			else
			{
				RemoveObject(ch, c.objID);
				Broadcast(ch, null, "destroy", c.objID);
			}
		}
		if (ch.host != null) Broadcast(ch, null, "sethost", ch.host.id);
		if (ch.players.size == 0 && !ch.persistent) mChannels.Remove(ch.id);
	}

	static void RemoveObject (Channel ch, uint objID)
	{
		foreach (Channel.Created c in ch.created.ToArray()) if (c.objID == objID) ch.created.Remove(c);
		foreach (Channel.SavedRFC r in ch.rfcs.ToArray()) if (r.objID == objID) ch.rfcs.Remove(r);
	}

	void ForwardRFC (TcpPlayer p, uint objID, int rfcID, string funcName, int target, object[] args)
	{
		Channel ch = p.channel;
		if (ch == null) return;
		Target t = (Target)target;
		object[] msg = new object[] { "rfc", objID, rfcID, funcName, args, p.id };
		foreach (TcpPlayer o in ch.players)
		{
			bool send;
			switch (t)
			{
				case Target.Others:
				case Target.OthersSaved: send = o != p; break;
				case Target.Host: send = o == ch.host; break;
				default: send = true; break;
			}
			if (send) o.link.Send(msg);
		}
		if (t == Target.AllSaved || t == Target.OthersSaved)
		{
			foreach (Channel.SavedRFC r in ch.rfcs.ToArray())
				if (r.objID == objID && r.rfcID == rfcID && r.funcName == funcName) ch.rfcs.Remove(r);
			Channel.SavedRFC s = new Channel.SavedRFC();
			s.objID = objID;
			s.rfcID = rfcID;
			s.funcName = funcName;
			s.args = args;
			s.sender = p.id;
			ch.rfcs.Add(s);
		}
	}

	static void Broadcast (Channel ch, TcpPlayer except, params object[] msg)
	{
		foreach (TcpPlayer o in ch.players) if (o != except) o.link.Send(msg);
	}
}

/// <summary>
/// Runs a game server (and, when its port is free, the lobby) inside this app, on a "_Server" object.
/// </summary>
public class TNServerInstance : MonoBehaviour
{
	public enum Type
	{
		Lan,
		Udp,
		Tcp,
	}

	static TNServerInstance mInstance;
	GameServer mGame = new GameServer();
	LobbyServer mLobby;
	bool mError = false;

	static TNServerInstance instance
	{
		get
		{
			if (mInstance == null)
			{
				GameObject go = new GameObject("_Server");
				mInstance = go.AddComponent<TNServerInstance>();
				DontDestroyOnLoad(go);
			}
			return mInstance;
		}
	}

	public static bool isActive { get { return mInstance != null && mInstance.mGame.isActive; } }

	public static bool isError { get { return mInstance != null && mInstance.mError; } }

	public static string serverName
	{
		get { return mInstance != null ? mInstance.mGame.name : null; }
		set { instance.mGame.name = value; }
	}

	public static int playerCount { get { return mInstance != null ? mInstance.mGame.playerCount : 0; } }

	public static GameServer game { get { return instance.mGame; } }

	public static LobbyServer lobby { get { return mInstance != null ? mInstance.mLobby : null; } }

	/// <summary>
	/// Starts the game server on tcpPort and registers it with the lobby on lobbyPort (starting the lobby
	/// here if no other app runs it). udpPort and openPort have no use on loopback.
	/// </summary>
	public static bool Start (int tcpPort, int udpPort, int lobbyPort, string fileName, Type type, bool openPort)
	{
		return instance.StartLocal(tcpPort, lobbyPort, type);
	}

	bool StartLocal (int tcpPort, int lobbyPort, Type type)
	{
		StopLocal();
		mError = false;
		if (!mGame.Start(tcpPort))
		{
			mError = true;
			return false;
		}
		if (lobbyPort > 0)
		{
			// In TNet a Tcp type starts a TCP lobby server; here only the UDP lobby exists, so
			// with Tcp no lobby is started, yet the game server still registers over UDP with
			// whatever listens on lobbyPort.
			if (type != Type.Tcp)
			{
				UdpLobbyServer l = new UdpLobbyServer();
				if (l.Start(lobbyPort)) mLobby = l;
			}
			mGame.lobbyLink = new LobbyServerLink(new IPEndPoint(Tools.HostSetting(), lobbyPort));
			mGame.lobbyLink.SendUpdate(mGame);
		}
		return true;
	}

	public static void Stop ()
	{
		if (mInstance != null) mInstance.StopLocal();
	}

	void StopLocal ()
	{
		mGame.Stop();
		mGame.lobbyLink = null;
		if (mLobby != null) mLobby.Stop();
		mLobby = null;
	}

	void Update ()
	{
		// TNet's game server handles packets on its own thread; this one handles them only here,
		// once per frame, so nothing is processed while this object is disabled.
		mGame.Update();
	}

	void OnDestroy ()
	{
		StopLocal();
		if (mInstance == this) mInstance = null;
	}
}
}
