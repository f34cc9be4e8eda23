// Stand-in for TNet's TcpProtocol: one framed TCP connection (4-byte length + serialized object[] message).
using System;
using System.Net.Sockets;

namespace TNet
{
internal class TcpLink
{
	public const int MaxFrame = 4 * 1024 * 1024;

	readonly TcpClient tcp;
	readonly NetworkStream stream;
	readonly object sendLock = new object();
	volatile bool closed;

	public TcpLink (TcpClient tcp)
	{
		this.tcp = tcp;
		tcp.NoDelay = true;
		stream = tcp.GetStream();
	}

	public bool isOpen { get { return !closed; } }

	public bool Send (params object[] msg)
	{
		if (closed) return false;
		byte[] body = Serialization.ToBytes(msg);
		try
		{
			lock (sendLock)
			{
				stream.Write(BitConverter.GetBytes(body.Length), 0, 4);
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

	/// <summary>Blocks for the next message; null once the connection is closed.</summary>
	public object[] Receive ()
	{
		try
		{
			byte[] head = ReadExact(4);
			if (head == null) return null;
			int len = BitConverter.ToInt32(head, 0);
			if (len < 0 || len > MaxFrame) { Close(); return null; }
			byte[] body = ReadExact(len);
			return body == null ? null : Serialization.FromBytes(body) as object[];
		}
		catch (Exception)
		{
			Close();
			return null;
		}
	}

	byte[] ReadExact (int n)
	{
		byte[] buf = new byte[n];
		int got = 0;
		while (got < n)
		{
			int r = stream.Read(buf, got, n - got);
			if (r <= 0) { Close(); return null; }
			got += r;
		}
		return buf;
	}

	public void Close ()
	{
		if (closed) return;
		closed = true;
		try { tcp.Close(); } catch (Exception) { }
	}
}
}
