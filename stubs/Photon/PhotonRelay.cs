// Stand-in for the Photon cloud: a small room relay on loopback (TCP) that the first running host starts and the others join.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;

/// <summary>
/// One framed TCP link (4-byte length + serialized object[] message), used by both the relay and the client.
/// </summary>
internal class PhotonRelayLink
{
	public const int MaxFrame = 8 * 1024 * 1024;

	readonly TcpClient tcp;
	readonly NetworkStream stream;
	readonly object sendLock = new object();
	volatile bool closed;

	public PhotonRelayLink(TcpClient tcp)
	{
		this.tcp = tcp;
		this.tcp.NoDelay = true;
		this.stream = tcp.GetStream();
	}

	public bool IsOpen
	{
		get { return !closed; }
	}

	public bool Send(object[] msg)
	{
		if (closed)
		{
			return false;
		}
		byte[] body = TNet.Serialization.ToBytes(msg);
		byte[] head = BitConverter.GetBytes(body.Length);
		try
		{
			lock (sendLock)
			{
				stream.Write(head, 0, 4);
				stream.Write(body, 0, body.Length);
			}
			return true;
		}
		catch (Exception)
		{
			Close();
			return false;
		}
	}

	/// <summary>Blocks for the next message; null when the link is closed.</summary>
	public object[] Receive()
	{
		try
		{
			byte[] head = ReadExact(4);
			if (head == null)
			{
				return null;
			}
			int len = BitConverter.ToInt32(head, 0);
			if (len < 0 || len > MaxFrame)
			{
				Close();
				return null;
			}
			byte[] body = ReadExact(len);
			if (body == null)
			{
				return null;
			}
			return TNet.Serialization.FromBytes(body) as object[];
		}
		catch (Exception)
		{
			Close();
			return null;
		}
	}

	byte[] ReadExact(int n)
	{
		byte[] buf = new byte[n];
		int got = 0;
		while (got < n)
		{
			int r = stream.Read(buf, got, n - got);
			if (r <= 0)
			{
				Close();
				return null;
			}
			got += r;
		}
		return buf;
	}

	public void Close()
	{
		if (closed)
		{
			return;
		}
		closed = true;
		try { tcp.Close(); } catch (Exception) { }
	}
}

/// <summary>
/// The relay: keeps connected players, their rooms (properties, master client, cached events) and
/// answers friend look-ups. It never runs game logic; events are passed on as they are.
/// </summary>
internal class PhotonRelay
{
	const int MaxClients = 64;

	class Client
	{
		public PhotonRelayLink link;
		public string name = string.Empty;
		public RelayRoom room;
		public int actor = -1;
	}

	class CachedEvent
	{
		public int sender;
		public int viewId;
		public object payload;
	}

	class RelayRoom
	{
		public string name;
		public bool open = true;
		public bool visible = true;
		public byte maxPlayers;
		public Hashtable props = new Hashtable();
		public string[] listed = new string[0];
		public int master;
		public int nextActor = 1;
		public List<Client> players = new List<Client>();
		public List<CachedEvent> cache = new List<CachedEvent>();
	}

	static PhotonRelay instance;

	readonly TcpListener listener;
	readonly object gate = new object();
	readonly List<Client> clients = new List<Client>();
	readonly Dictionary<string, RelayRoom> rooms = new Dictionary<string, RelayRoom>();

	PhotonRelay(TcpListener listener)
	{
		this.listener = listener;
	}

	/// <summary>Starts the relay in this process unless one already listens on the address.</summary>
	public static void EnsureRunning(IPAddress address, int port)
	{
		lock (typeof(PhotonRelay))
		{
			if (instance != null)
			{
				return;
			}
			TcpListener l = new TcpListener(address, port);
			try
			{
				l.Start();
			}
			catch (SocketException)
			{
				// Another host already runs the relay on this port.
				return;
			}
			instance = new PhotonRelay(l);
			Thread t = new Thread(instance.AcceptLoop);
			t.IsBackground = true;
			t.Name = "PhotonRelay";
			t.Start();
		}
	}

	void AcceptLoop()
	{
		while (true)
		{
			TcpClient tcp;
			try
			{
				tcp = listener.AcceptTcpClient();
			}
			catch (Exception)
			{
				return;
			}
			Client c = new Client();
			c.link = new PhotonRelayLink(tcp);
			lock (gate)
			{
				if (clients.Count >= MaxClients)
				{
					c.link.Close();
					continue;
				}
				clients.Add(c);
			}
			Thread t = new Thread(() => ClientLoop(c));
			t.IsBackground = true;
			t.Name = "PhotonRelayClient";
			t.Start();
		}
	}

	void ClientLoop(Client c)
	{
		while (true)
		{
			object[] msg = c.link.Receive();
			if (msg == null || msg.Length == 0)
			{
				break;
			}
			try
			{
				lock (gate)
				{
					Handle(c, msg);
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("[PhotonRelay] " + e.Message);
			}
		}
		lock (gate)
		{
			LeaveRoom(c);
			clients.Remove(c);
		}
		c.link.Close();
	}

	void Handle(Client c, object[] msg)
	{
		string op = msg[0] as string;
		switch (op)
		{
			case "hello":
				c.name = (msg[1] as string) ?? string.Empty;
				c.link.Send(new object[] { "welcome" });
				break;
			case "name":
				c.name = (msg[1] as string) ?? string.Empty;
				break;
			case "create":
				Create(c, msg[1] as string, Convert.ToByte(msg[2]), (bool)msg[3], (bool)msg[4], msg[5] as Hashtable, msg[6] as string[]);
				break;
			case "join":
				Join(c, msg[1] as string);
				break;
			case "random":
				JoinRandom(c, msg[1] as Hashtable, Convert.ToByte(msg[2]));
				break;
			case "leave":
				LeaveRoom(c);
				c.link.Send(new object[] { "left" });
				break;
			case "roomprops":
				RoomProps(c, msg[1] as Hashtable, msg[2] as string[], msg[3], msg[4]);
				break;
			case "playerprops":
				if (c.room != null)
				{
					Broadcast(c.room, null, new object[] { "playerprops", c.actor, msg[1] });
				}
				break;
			case "event":
				Event(c, (int)msg[1], (int)msg[2], (bool)msg[3], (int)msg[4], msg[5]);
				break;
			case "uncache":
				if (c.room != null)
				{
					int viewId = (int)msg[1];
					c.room.cache.RemoveAll(e => e.viewId == viewId);
				}
				break;
			case "friends":
				Friends(c, msg[1] as string[]);
				break;
			case "close":
				if (c.room != null && c.room.master == c.actor)
				{
					Client target = c.room.players.Find(p => p.actor == (int)msg[1]);
					if (target != null)
					{
						target.link.Send(new object[] { "kick", c.actor });
					}
				}
				break;
		}
	}

	void Create(Client c, string name, byte maxPlayers, bool visible, bool open, Hashtable props, string[] listed)
	{
		if (c.room != null)
		{
			c.link.Send(new object[] { "createfailed", ErrorCode.OperationNotAllowedInCurrentState, "Already in a room" });
			return;
		}
		if (string.IsNullOrEmpty(name))
		{
			name = Guid.NewGuid().ToString();
		}
		if (rooms.ContainsKey(name))
		{
			c.link.Send(new object[] { "createfailed", ErrorCode.GameIdAlreadyExists, "A game with the specified id already exists." });
			return;
		}
		RelayRoom r = new RelayRoom();
		r.name = name;
		r.maxPlayers = maxPlayers;
		r.visible = visible;
		r.open = open;
		r.props = props ?? new Hashtable();
		r.listed = listed ?? new string[0];
		rooms[name] = r;
		Enter(c, r, true);
	}

	void Join(Client c, string name)
	{
		RelayRoom r;
		if (c.room != null || name == null || !rooms.TryGetValue(name, out r))
		{
			c.link.Send(new object[] { "joinfailed", ErrorCode.GameDoesNotExist, "Game does not exist" });
			return;
		}
		short code = CanEnter(r);
		if (code != ErrorCode.Ok)
		{
			c.link.Send(new object[] { "joinfailed", code, code == ErrorCode.GameFull ? "Game full" : "Game closed" });
			return;
		}
		Enter(c, r, false);
	}

	void JoinRandom(Client c, Hashtable filter, byte maxPlayers)
	{
		if (c.room == null)
		{
			foreach (RelayRoom r in rooms.Values)
			{
				if (!r.visible || CanEnter(r) != ErrorCode.Ok)
				{
					continue;
				}
				if (maxPlayers != 0 && r.maxPlayers != maxPlayers)
				{
					continue;
				}
				if (!Matches(r, filter))
				{
					continue;
				}
				Enter(c, r, false);
				return;
			}
		}
		c.link.Send(new object[] { "randomfailed", ErrorCode.NoRandomMatchFound, "No match found" });
	}

	/// <summary>Only properties listed for the lobby can be matched, as on the real service.</summary>
	static bool Matches(RelayRoom r, Hashtable filter)
	{
		if (filter == null)
		{
			return true;
		}
		foreach (KeyValuePair<object, object> pair in filter)
		{
			string key = pair.Key as string;
			if (key == null || Array.IndexOf(r.listed, key) < 0 || !r.props.ContainsKey(key))
			{
				return false;
			}
			if (!Equals(Normalize(r.props[key]), Normalize(pair.Value)))
			{
				return false;
			}
		}
		return true;
	}

	static object Normalize(object v)
	{
		if (v != null && (v.GetType().IsEnum || v is byte || v is short || v is int || v is long))
		{
			return Convert.ToInt64(v);
		}
		return v;
	}

	static short CanEnter(RelayRoom r)
	{
		if (!r.open)
		{
			return ErrorCode.GameClosed;
		}
		if (r.maxPlayers != 0 && r.players.Count >= r.maxPlayers)
		{
			return ErrorCode.GameFull;
		}
		return ErrorCode.Ok;
	}

	void Enter(Client c, RelayRoom r, bool created)
	{
		c.room = r;
		c.actor = r.nextActor++;
		r.players.Add(c);
		if (r.players.Count == 1)
		{
			r.master = c.actor;
		}
		List<object> players = new List<object>();
		foreach (Client p in r.players)
		{
			players.Add(new object[] { p.actor, p.name });
		}
		c.link.Send(new object[] { "joined", RoomState(r), players.ToArray(), c.actor, created });
		Broadcast(r, c, new object[] { "playerjoined", c.actor, c.name });
		foreach (CachedEvent e in r.cache)
		{
			c.link.Send(new object[] { "event", e.sender, e.payload });
		}
	}

	static object[] RoomState(RelayRoom r)
	{
		return new object[] { r.name, r.open, r.visible, r.maxPlayers, r.props, r.listed, r.master };
	}

	void LeaveRoom(Client c)
	{
		RelayRoom r = c.room;
		if (r == null)
		{
			return;
		}
		r.players.Remove(c);
		r.cache.RemoveAll(e => e.sender == c.actor);
		c.room = null;
		int left = c.actor;
		c.actor = -1;
		if (r.players.Count == 0)
		{
			rooms.Remove(r.name);
			return;
		}
		if (r.master == left)
		{
			int lowest = int.MaxValue;
			foreach (Client p in r.players)
			{
				lowest = Math.Min(lowest, p.actor);
			}
			r.master = lowest;
		}
		Broadcast(r, null, new object[] { "playerleft", left, r.master });
	}

	void RoomProps(Client c, Hashtable props, string[] listed, object open, object visible)
	{
		RelayRoom r = c.room;
		if (r == null)
		{
			return;
		}
		if (props != null)
		{
			foreach (KeyValuePair<object, object> pair in props)
			{
				if (pair.Value == null)
				{
					r.props.Remove(pair.Key);
				}
				else
				{
					r.props[pair.Key] = pair.Value;
				}
			}
		}
		if (listed != null)
		{
			r.listed = listed;
		}
		if (open is bool)
		{
			r.open = (bool)open;
		}
		if (visible is bool)
		{
			r.visible = (bool)visible;
		}
		Broadcast(r, null, new object[] { "roomprops", RoomState(r), props });
	}

	void Event(Client c, int mode, int targetActor, bool cache, int viewId, object payload)
	{
		RelayRoom r = c.room;
		if (r == null)
		{
			return;
		}
		object[] msg = new object[] { "event", c.actor, payload };
		foreach (Client p in r.players)
		{
			bool send = false;
			switch (mode)
			{
				case 0: send = p != c; break;
				case 1: send = true; break;
				case 2: send = p.actor == r.master; break;
				case 3: send = p.actor == targetActor; break;
			}
			if (send)
			{
				p.link.Send(msg);
			}
		}
		if (cache)
		{
			CachedEvent e = new CachedEvent();
			e.sender = c.actor;
			e.viewId = viewId;
			e.payload = payload;
			r.cache.Add(e);
		}
	}

	void Friends(Client c, string[] names)
	{
		List<object> list = new List<object>();
		if (names != null)
		{
			foreach (string n in names)
			{
				Client f = clients.Find(x => x.name == n && x.link.IsOpen);
				list.Add(new object[] { n, f != null, (f != null && f.room != null) ? f.room.name : string.Empty });
			}
		}
		c.link.Send(new object[] { "friends", list.ToArray() });
	}

	static void Broadcast(RelayRoom r, Client except, object[] msg)
	{
		foreach (Client p in r.players.ToArray())
		{
			if (p != except)
			{
				p.link.Send(msg);
			}
		}
	}
}
