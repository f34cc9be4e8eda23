// Stand-in for Photon PUN's PhotonView: network identity of a GameObject (view id, owner), its RPCs and the components it serializes.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class PhotonView : Photon.MonoBehaviour
{
	public int ownerId;
	public int group = 0;
	public int prefixBackup = -1;
	public int instantiationId;
	public bool isRuntimeInstantiated;
	public Component observed;
	public List<Component> ObservedComponents;
	public ViewSynchronization synchronization = ViewSynchronization.UnreliableOnChange;
	public OnSerializeTransform onSerializeTransformOption = OnSerializeTransform.PositionAndRotation;
	public OnSerializeRigidBody onSerializeRigidBodyOption = OnSerializeRigidBody.All;
	public OwnershipOption ownershipTransfer = OwnershipOption.Fixed;

	internal object[] instantiationDataField;

	private int viewIdField = 0;

	public int viewID
	{
		get { return this.viewIdField; }
		set
		{
			bool registered = this.viewIdField != 0;
			if (registered)
			{
				PhotonNetwork.UnregisterView(this);
			}
			this.ownerId = value / PhotonNetwork.MAX_VIEW_IDS;
			this.viewIdField = value;
			if (value != 0)
			{
				PhotonNetwork.RegisterView(this);
			}
		}
	}

	public object[] instantiationData
	{
		get { return this.instantiationDataField; }
		set { this.instantiationDataField = value; }
	}

	public bool isSceneView
	{
		get { return this.ownerId == 0; }
	}

	/// <summary>The player who controls this view; null for a scene view or a player who left.</summary>
	public PhotonPlayer owner
	{
		get { return PhotonPlayer.Find(this.ownerId); }
	}

	public int OwnerActorNr
	{
		get { return this.ownerId; }
	}

	public bool isOwnerActive
	{
		get { return this.ownerId != 0 && PhotonNetwork.GetPlayer(this.ownerId) != null; }
	}

	/// <summary>True when this client controls the view (a scene view belongs to the master client).</summary>
	public bool isMine
	{
		get
		{
			// Only a scene view falls to the master client here, while PUN also gives the master
			// client views whose owner has left the room.
			return (this.ownerId == PhotonNetwork.player.ID) || (this.isSceneView && PhotonNetwork.isMasterClient);
		}
	}

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		PhotonNetwork.RPC(this, methodName, target, null, parameters);
	}

	public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
	{
		PhotonNetwork.RPC(this, methodName, PhotonTargets.Others, targetPlayer, parameters);
	}

	/// <summary>Components whose OnPhotonSerializeView runs for this view.</summary>
	internal List<IPunObservable> GetObservables()
	{
		List<IPunObservable> list = new List<IPunObservable>();
		if (this.ObservedComponents != null)
		{
			foreach (Component c in this.ObservedComponents)
			{
				IPunObservable o = c as IPunObservable;
				if (o != null && !list.Contains(o))
				{
					list.Add(o);
				}
			}
		}
		IPunObservable single = this.observed as IPunObservable;
		if (single != null && !list.Contains(single))
		{
			list.Add(single);
		}
		return list;
	}

	/// <summary>Runs the named [PunRPC] method on the components of this GameObject.</summary>
	internal void ExecuteRpc(string methodName, object[] args, PhotonPlayer sender, double timestamp)
	{
		if (args == null)
		{
			args = new object[0];
		}
		bool found = false;
		foreach (UnityEngine.MonoBehaviour mb in this.GetComponents<UnityEngine.MonoBehaviour>())
		{
			if (mb == null)
			{
				continue;
			}
			for (Type t = mb.GetType(); t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != methodName || !m.IsDefined(typeof(PunRPC), true))
					{
						continue;
					}
					object[] call = MatchArgs(m.GetParameters(), args, new PhotonMessageInfo(sender, timestamp, this));
					if (call == null)
					{
						continue;
					}
					found = true;
					try
					{
						m.Invoke(mb, call);
					}
					catch (TargetInvocationException e)
					{
						Debug.LogError("RPC " + methodName + " failed: " + e.InnerException);
					}
					break;
				}
				if (found)
				{
					break;
				}
			}
		}
		if (!found)
		{
			Debug.LogError("PhotonView with ID " + this.viewID + " has no method \"" + methodName + "\" marked with the [PunRPC] attribute that takes " + args.Length + " argument(s).");
		}
	}

	static object[] MatchArgs(ParameterInfo[] ps, object[] args, PhotonMessageInfo info)
	{
		bool withInfo = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
		if (ps.Length != args.Length && !withInfo)
		{
			return null;
		}
		object[] call = new object[ps.Length];
		for (int i = 0; i < args.Length; i++)
		{
			Type pt = ps[i].ParameterType;
			object a = args[i];
			if (a == null)
			{
				if (pt.IsValueType)
				{
					return null;
				}
			}
			else if (!pt.IsInstanceOfType(a))
			{
				// Each argument must already be of its parameter's type, so an enum parameter does
				// not accept a value of its underlying integer type, which PUN allows.
				return null;
			}
			call[i] = a;
		}
		if (withInfo)
		{
			call[ps.Length - 1] = info;
		}
		return call;
	}

	/// <summary>A view built by PhotonNetwork.Instantiate takes its id here, before the other components wake.</summary>
	protected internal void Awake()
	{
		int pending = PhotonNetwork.TakePendingViewId();
		if (pending != 0)
		{
			this.viewID = pending;
			this.instantiationId = pending;
			this.isRuntimeInstantiated = true;
		}
	}

	protected internal void OnDestroy()
	{
		if (this.viewIdField != 0)
		{
			PhotonNetwork.UnregisterView(this);
		}
	}

	public static PhotonView Get(Component component)
	{
		return component.GetComponent<PhotonView>();
	}

	public static PhotonView Get(GameObject gameObj)
	{
		return gameObj.GetComponent<PhotonView>();
	}

	public static PhotonView Find(int viewID)
	{
		return PhotonNetwork.GetPhotonView(viewID);
	}

	public override string ToString()
	{
		return string.Format("View ({3}){0} on {1} {2}", this.viewID, (this.gameObject != null) ? this.gameObject.name : "GO==null", (this.isSceneView) ? "(scene)" : string.Empty, this.prefixBackup);
	}
}
