// Stand-in for TNet's TNObject, TNBehaviour, RFC attribute and Target: a networked object's id and owner, and its remote function calls.
using System;
using System.Reflection;
using UnityEngine;

namespace TNet
{
/// <summary>Who receives a remote function call.</summary>
public enum Target
{
	All,
	AllSaved,
	Others,
	OthersSaved,
	Host,
	Broadcast,
	Admin,
}

/// <summary>Marks a method that can be called remotely, by id (1-254) or by its name.</summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public class RFC : Attribute
{
	public int id = 0;

	public RFC () { }

	public RFC (int rid) { id = rid; }
}

public class TNObject : MonoBehaviour
{
	static readonly System.Collections.Generic.Dictionary<uint, TNObject> mDictionary = new System.Collections.Generic.Dictionary<uint, TNObject>();

	public uint uid = 0;
	public int ownerID = 0;

	/// <summary>True when this client controls the object.</summary>
	public bool isMine { get { return ownerID == TNManager.playerID; } }

	internal void Register ()
	{
		if (uid != 0) mDictionary[uid] = this;
	}

	public static TNObject Find (uint tnID)
	{
		TNObject obj;
		mDictionary.TryGetValue(tnID, out obj);
		return obj;
	}

	/// <summary>Removes every object that came from the network (leaving a channel or disconnecting).</summary>
	internal static void DestroyAllNetworked ()
	{
		foreach (TNObject obj in new System.Collections.Generic.List<TNObject>(mDictionary.Values))
		{
			if (obj != null) obj.DestroyLocal();
		}
		mDictionary.Clear();
	}

	/// <summary>Removes the object for everyone (only here when offline).</summary>
	public void DestroySelf ()
	{
		if (uid != 0 && TNManager.isConnected && TNManager.isInChannel) TNManager.client.SendDestroy(uid);
		else DestroyLocal();
	}

	internal void DestroyLocal ()
	{
		if (uid != 0) mDictionary.Remove(uid);
		Destroy(gameObject);
	}

	void OnDestroy ()
	{
		TNObject obj;
		if (uid != 0 && mDictionary.TryGetValue(uid, out obj) && obj == this) mDictionary.Remove(uid);
	}

	public void Send (byte rfcID, Target target, params object[] objs) { SendRFC(rfcID, null, target, objs); }

	public void Send (string rfcName, Target target, params object[] objs) { SendRFC(0, rfcName, target, objs); }

	/// <summary>Same as Send; on loopback the reliable connection is also the quick one.</summary>
	public void SendQuickly (byte rfcID, Target target, params object[] objs) { SendRFC(rfcID, null, target, objs); }

	public void SendQuickly (string rfcName, Target target, params object[] objs) { SendRFC(0, rfcName, target, objs); }

	void SendRFC (int rfcID, string rfcName, Target target, object[] objs)
	{
		if (TNManager.isConnected && TNManager.isInChannel && uid != 0)
		{
			TNManager.client.SendRFC(uid, rfcID, rfcName, target, objs);
		}
		else if (target == Target.All || target == Target.AllSaved || (target == Target.Host && TNManager.isHosting))
		{
			Execute(rfcID, rfcName, objs);
		}
	}

	/// <summary>Runs the [RFC] method with this id (or name) on the object's behaviours.</summary>
	internal void Execute (int rfcID, string funcName, object[] args)
	{
		if (args == null) args = new object[0];
		foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
		{
			if (mb == null) continue;
			for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					RFC attr = (RFC)Attribute.GetCustomAttribute(m, typeof(RFC));
					if (attr == null) continue;
					bool match = rfcID != 0 ? attr.id == rfcID : m.Name == funcName;
					if (!match || !UnityTools.Fits(m.GetParameters(), args)) continue;
					try { m.Invoke(mb, args); }
					catch (TargetInvocationException e) { Debug.LogError("RFC " + m.Name + " failed: " + e.InnerException); }
					return;
				}
			}
		}
		Debug.LogWarning("TNet: no RFC " + (rfcID != 0 ? rfcID.ToString() : funcName) + " on " + name);
	}
}

/// <summary>A MonoBehaviour with quick access to its TNObject.</summary>
public abstract class TNBehaviour : MonoBehaviour
{
	TNObject mTNO;

	public TNObject tno
	{
		get
		{
			if (mTNO == null) mTNO = GetComponent<TNObject>();
			return mTNO;
		}
	}

	/// <summary>Destroys the networked object this behaviour sits on, for everyone.</summary>
	public void DestroySelf ()
	{
		tno.DestroySelf();
	}
}
}
