// Stand-in for TNet's lobby parts: UdpProtocol-like UDP link, UdpLobbyServer, LobbyServerLink, TNLobbyClient and TNUdpLobbyClient (server discovery over UDP on loopback).
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace TNet
{
/// <summary>A UDP socket on loopback with a receive thread; datagrams are serialized object[] messages.</summary>
internal class UdpLink
{
	public const int MaxDatagram = 60000;

	readonly UdpClient udp;
	public readonly ConcurrentQueue<object[]> received = new ConcurrentQueue<object[]>();
	public readonly ConcurrentQueue<IPEndPoint> senders = new ConcurrentQueue<IPEndPoint>();
	public Action<IPEndPoint, object[]> onReceive;
	volatile bool closed;

	UdpLink (UdpClient udp) { this.udp = udp; }

	public int port { get { return ((IPEndPoint)udp.Client.LocalEndPoint).Port; } }

	/// <summary>Binds the port (0 = any free one); null when the port is taken.</summary>
	public static UdpLink Open (int port, Action<IPEndPoint, object[]> handler)
	{
		UdpClient u;
		try
		{
			// The socket binds to loopback only, where TNet's UdpProtocol listens on every
			// interface, so nothing on another machine can reach it.
			u = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
		}
		catch (SocketException)
		{
			return null;
		}
		UdpLink link = new UdpLink(u);
		link.onReceive = handler;
		Thread t = new Thread(link.ReceiveLoop);
		t.IsBackground = true;
		t.Name = "TNetUdp";
		t.Start();
		return link;
	}

	void ReceiveLoop ()
	{
		while (!closed)
		{
			try
			{
				IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
				byte[] data = udp.Receive(ref from);
				if (data.Length > MaxDatagram) continue;
				object[] msg = Serialization.FromBytes(data) as object[];
				if (msg == null || msg.Length == 0) continue;
				if (onReceive != null) onReceive(from, msg);
				else
				{
					senders.Enqueue(from);
					received.Enqueue(msg);
				}
			}
			catch (SocketException)
			{
				if (closed) return;
			}
			catch (ObjectDisposedException)
			{
				return;
			}
			catch (Exception)
			{
				// A malformed datagram is dropped.
			}
		}
	}

	public void Send (IPEndPoint to, params object[] msg)
	{
		// Datagrams to a non-loopback address are dropped without notice, whereas TNet's
		// UdpProtocol sends to any endpoint.
		if (closed || !IPAddress.IsLoopback(to.Address)) return;
		byte[] data = Serialization.ToBytes(msg);
		if (data.Length > MaxDatagram) return;
		try { udp.Send(data, data.Length, to); } catch (Exception) { }
	}

	public void Close ()
	{
		if (closed) return;
		closed = true;
		try { udp.Close(); } catch (Exception) { }
	}
}

/// <summary>Small helpers for the addresses TNet works with; here everything is on loopback.</summary>
public static class Tools
{
	public delegate void OnResolvedIPs (IPAddress local, IPAddress ext);

	public static IPAddress localAddress = IPAddress.Loopback;
	public static IPAddress externalAddress = IPAddress.Loopback;

	/// <summary>Resolves the local and external addresses (both loopback on this machine).</summary>
	public static void ResolveIPs (OnResolvedIPs del)
	{
		localAddress = IPAddress.Loopback;
		externalAddress = IPAddress.Loopback;
		if (del != null) del(localAddress, externalAddress);
	}

	public static long now { get { return DateTime.UtcNow.Ticks / 10000; } }

	internal static string Format (IPEndPoint ep) { return ep.Address + ":" + ep.Port; }

	internal static IPEndPoint Parse (string s)
	{
		int i = s.LastIndexOf(':');
		return new IPEndPoint(IPAddress.Parse(s.Substring(0, i)), int.Parse(s.Substring(i + 1)));
	}

	/// <summary>The lobby and game hosts setting (TNET_HOST); only loopback addresses are accepted.</summary>
	internal static IPAddress HostSetting ()
	{
		string s = Environment.GetEnvironmentVariable("TNET_HOST");
		IPAddress a;
		if (string.IsNullOrEmpty(s) || !IPAddress.TryParse(s, out a)) return IPAddress.Loopback;
		if (!IPAddress.IsLoopback(a))
		{
			Debug.LogError("TNET_HOST '" + s + "' is not a loopback address; 127.0.0.1 is used.");
			return IPAddress.Loopback;
		}
		return a;
	}
}

/// <summary>Lobby server over UDP: game servers register themselves, lobby clients ask for the list.</summary>
public class UdpLobbyServer : LobbyServer
{
	readonly ServerList mList = new ServerList();
	UdpLink mUdp;
	int mPort;

	public override int port { get { return mUdp != null ? mPort : 0; } }
	public override bool isActive { get { return mUdp != null; } }
	public override bool isError { get { return false; } }

	public override bool Start (int listenPort)
	{
		Stop();
		mUdp = UdpLink.Open(listenPort, OnReceive);
		mPort = listenPort;
		return mUdp != null;
	}

	public override void Stop ()
	{
		if (mUdp != null) mUdp.Close();
		mUdp = null;
		mList.Clear();
	}

	public override void AddServer (string name, int playerCount, IPEndPoint internalAddress, IPEndPoint externalAddress)
	{
		mList.Add(name, playerCount, internalAddress, externalAddress, Tools.now);
	}

	public override void RemoveServer (IPEndPoint internalAddress, IPEndPoint externalAddress)
	{
		mList.Remove(internalAddress, externalAddress);
	}

	void OnReceive (IPEndPoint from, object[] msg)
	{
		try
		{
			switch (msg[0] as string)
			{
				case "add":
					AddServer((string)msg[1], (int)msg[2], Tools.Parse((string)msg[3]), Tools.Parse((string)msg[4]));
					break;
				case "remove":
					RemoveServer(Tools.Parse((string)msg[1]), Tools.Parse((string)msg[2]));
					break;
				case "list":
				{
					mList.Cleanup(Tools.now);
					System.Collections.Generic.List<object> entries = new System.Collections.Generic.List<object>();
					lock (mList.list)
					{
						foreach (ServerList.Entry e in mList.list)
							entries.Add(new object[] { e.name, e.playerCount, Tools.Format(e.internalAddress), Tools.Format(e.externalAddress) });
					}
					mUdp.Send(from, "servers", entries.ToArray());
					break;
				}
			}
		}
		catch (Exception) { }
	}
}

/// <summary>A game server's registration with the lobby (kept fresh every few seconds).</summary>
public class LobbyServerLink
{
	readonly IPEndPoint mLobby;
	UdpLink mUdp;
	long mNextSend;
	IPEndPoint mInternal;

	public LobbyServerLink (IPEndPoint lobby)
	{
		mLobby = lobby;
		mUdp = UdpLink.Open(0, null);
	}

	public bool isActive { get { return mUdp != null; } }

	public void SendUpdate (GameServer server)
	{
		if (mUdp == null || !server.isActive) return;
		mInternal = new IPEndPoint(Tools.localAddress, server.tcpPort);
		string ep = Tools.Format(mInternal);
		mUdp.Send(mLobby, "add", server.name, server.playerCount, ep, ep);
		mNextSend = Tools.now + 3000;
	}

	internal void Tick (GameServer server)
	{
		if (Tools.now >= mNextSend) SendUpdate(server);
	}

	public void Stop ()
	{
		if (mUdp == null) return;
		if (mInternal != null)
		{
			string ep = Tools.Format(mInternal);
			mUdp.Send(mLobby, "remove", ep, ep);
		}
		mUdp.Close();
		mUdp = null;
	}
}

/// <summary>Base of the lobby clients: the list of known servers, kept up to date by a subclass.</summary>
public abstract class TNLobbyClient : MonoBehaviour
{
	public string remoteAddress;
	public int remotePort = ParsePort(Environment.GetEnvironmentVariable("TNET_LOBBY_PORT"), 5129);

	public static ServerList knownServers = new ServerList();
	public static bool isActive = false;

	static int ParsePort (string s, int fallback)
	{
		int p;
		return (!string.IsNullOrEmpty(s) && int.TryParse(s, out p) && p > 0 && p < 65536) ? p : fallback;
	}
}

/// <summary>Asks the lobby at loopback:remotePort for its server list once a second.</summary>
public class TNUdpLobbyClient : TNLobbyClient
{
	UdpLink mOwn;
	long mNextSend = 0;

	UdpLink link
	{
		get
		{
			UdpLink shared = TNManager.udpLink;
			if (shared != null) return shared;
			if (mOwn == null) mOwn = UdpLink.Open(0, null);
			return mOwn;
		}
	}

	void OnEnable ()
	{
		isActive = true;
		mNextSend = 0;
	}

	void OnDisable ()
	{
		isActive = false;
		if (mOwn != null) mOwn.Close();
		mOwn = null;
	}

	void Update ()
	{
		UdpLink l = link;
		if (l == null) return;
		long time = Tools.now;
		if (time >= mNextSend)
		{
			mNextSend = time + 1000;
			// remoteAddress is never read: the request always goes to the TNET_HOST loopback
			// address, whereas TNet's client sends to remoteAddress, or broadcasts on the LAN when
			// it is empty.
			l.Send(new IPEndPoint(Tools.HostSetting(), remotePort), "list");
		}
		Drain(l, time);
		if (l != mOwn && mOwn != null) Drain(mOwn, time);
	}

	static void Drain (UdpLink l, long time)
	{
		object[] msg;
		IPEndPoint from;
		while (l.received.TryDequeue(out msg))
		{
			l.senders.TryDequeue(out from);
			if ((msg[0] as string) != "servers") continue;
			ServerList fresh = new ServerList();
			foreach (object o in (object[])msg[1])
			{
				object[] e = (object[])o;
				fresh.Add((string)e[0], (int)e[1], Tools.Parse((string)e[2]), Tools.Parse((string)e[3]), time);
			}
			lock (knownServers.list)
			{
				knownServers.list.Clear();
				foreach (ServerList.Entry e in fresh.list) knownServers.list.Add(e);
			}
		}
	}
}
}
