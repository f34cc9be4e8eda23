// Stand-in for TNet's ServerList: the game servers a lobby knows of (name, player count, addresses).
using System.Net;

namespace TNet
{
/// <summary>
/// Unlike TNet's ServerList, this one has no WriteTo or ReadFrom, so it is never serialized; the
/// lobby server builds its replies from the entries itself.
/// </summary>
public class ServerList
{
	public class Entry
	{
		public string name;
		public int playerCount;
		public IPEndPoint internalAddress;
		public IPEndPoint externalAddress;
		public long recordTime;
	}

	public List<Entry> list = new List<Entry>();

	public Entry Add (string name, int playerCount, IPEndPoint internalAddress, IPEndPoint externalAddress, long time)
	{
		lock (list)
		{
			for (int i = 0; i < list.size; ++i)
			{
				Entry e = list[i];
				if (e.internalAddress.Equals(internalAddress) && e.externalAddress.Equals(externalAddress))
				{
					e.name = name;
					e.playerCount = playerCount;
					e.recordTime = time;
					return e;
				}
			}
			Entry ent = new Entry();
			ent.name = name;
			ent.playerCount = playerCount;
			ent.internalAddress = internalAddress;
			ent.externalAddress = externalAddress;
			ent.recordTime = time;
			list.Add(ent);
			return ent;
		}
	}

	public Entry Remove (IPEndPoint internalAddress, IPEndPoint externalAddress)
	{
		lock (list)
		{
			for (int i = 0; i < list.size; ++i)
			{
				Entry e = list[i];
				if (e.internalAddress.Equals(internalAddress) && e.externalAddress.Equals(externalAddress))
				{
					list.RemoveAt(i);
					return e;
				}
			}
		}
		return null;
	}

	/// <summary>Drops entries not refreshed within the last 10 seconds (time in ms).</summary>
	public bool Cleanup (long time)
	{
		time -= 10000;
		bool changed = false;
		lock (list)
		{
			for (int i = 0; i < list.size; )
			{
				if (list[i].recordTime < time)
				{
					changed = true;
					list.RemoveAt(i);
				}
				else ++i;
			}
		}
		return changed;
	}

	public void Clear ()
	{
		lock (list) list.Clear();
	}
}
}
