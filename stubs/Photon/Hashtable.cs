// Stand-in for the Photon client library's ExitGames.Client.Photon.Hashtable (a Dictionary that answers null for a missing key).
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	/// <summary>
	/// Property table used for room and player properties and RPC data.
	/// </summary>
	public class Hashtable : Dictionary<object, object>
	{
		public Hashtable() : base() { }

		public Hashtable(int x) : base(x) { }

		public new object this[object key]
		{
			get
			{
				object ret;
				TryGetValue(key, out ret);
				return ret;
			}
			set { base[key] = value; }
		}

		public object Clone()
		{
			Hashtable ret = new Hashtable();
			foreach (KeyValuePair<object, object> pair in this)
			{
				ret[pair.Key] = pair.Value;
			}
			return ret;
		}

		public override string ToString()
		{
			List<string> list = new List<string>();
			foreach (KeyValuePair<object, object> pair in this)
			{
				list.Add(pair.Key + "=" + pair.Value);
			}
			return "{" + string.Join(", ", list.ToArray()) + "}";
		}
	}
}
