// Stand-in for the engine's UnityEngine.GameObject (engine stand-in): components, activation, tags, Find, messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_DontDestroyOnLoad;
		// false for an asset (a prefab from Resources or a bundle): it takes no part in the scene
		internal bool m_InScene;
		internal long m_CreationOrder;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, true)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			if (components != null)
			{
				foreach (Type t in components)
					AddComponent(t);
			}
		}

		internal GameObject(string name, bool inScene)
		{
			m_Name = name;
			m_InScene = inScene;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (inScene)
				EngineHost.Register(this);
		}

		// a prefab-like asset: not in the scene, no lifecycle; Instantiate copies it into the scene
		internal static GameObject CreateAsset(string name)
		{
			return new GameObject(name, false);
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		/// <summary>
		/// Any int is stored as the layer, whereas Unity accepts only 0 to 31 and logs an error for
		/// other values.
		/// </summary>
		public int layer { get; set; }

		public string tag
		{
			get { return m_Tag; }
			// Any string is accepted as a tag, and null or empty becomes "Untagged". Unity accepts
			// only tags defined in the project and reports an error for any other tag.
			set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		public bool CompareTag(string tag)
		{
			// This is plain string equality, so a tag that is not defined simply gives false here,
			// while Unity logs an error for it.
			return m_Tag == tag;
		}

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				Transform t = m_Transform;
				while (!ReferenceEquals(t, null))
				{
					if (!t.m_GameObject.m_ActiveSelf)
						return false;
					t = t.m_Parent;
				}
				return true;
			}
		}

		// the scene lifecycle runs only for live scene objects that are active in the hierarchy
		internal bool IsLiveAndActive
		{
			get { return m_InScene && !m_Destroyed && activeInHierarchy; }
		}

		[Obsolete("GameObject.active is obsolete. Use GameObject.SetActive(), GameObject.activeSelf or GameObject.activeInHierarchy.")]
		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
				return;
			bool before = IsLiveAndActive;
			m_ActiveSelf = value;
			bool after = IsLiveAndActive;
			if (before != after)
				Lifecycle.ActivationChanged(this, after);
		}

		[Obsolete("gameObject.SetActiveRecursively() is obsolete. Use GameObject.SetActive(), which is now inherited by children.")]
		public void SetActiveRecursively(bool state)
		{
			foreach (Transform t in m_Transform.m_Children.ToArray())
				t.m_GameObject.SetActiveRecursively(state);
			SetActive(state);
		}

		// ---- components ----

		public Component AddComponent(Type componentType)
		{
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type " + componentType);
				return null;
			}
			if (componentType == typeof(Transform))
				return m_Transform;
			// [RequireComponent]: the required components that are missing come first
			foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type need in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
				{
					if (need != null && !need.IsAbstract && GetComponent(need) == null)
						AddComponent(need);
				}
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			if (c is MonoBehaviour mb)
			{
				mb.m_CreationOrder = EngineHost.NextOrder();
				if (m_InScene)
				{
					EngineHost.RegisterBehaviour(mb);
					if (IsLiveAndActive)
						Lifecycle.AwakeAndEnable(mb);
				}
			}
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(string className)
		{
			Type t = Lifecycle.FindTypeByName(className);
			return t == null ? null : AddComponent(t);
		}

		public Component GetComponent(Type type)
		{
			if (type == null)
				return null;
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && type.IsInstanceOfType(c))
					return c;
			}
			return null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && Lifecycle.TypeNameMatches(c.GetType(), type))
					return c;
			}
			return null;
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			CollectComponents(type, list);
			return list.ToArray();
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && c is T t)
					list.Add(t);
			}
			return list.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			results.AddRange(GetComponents<T>());
		}

		internal void CollectComponents(Type type, List<Component> list)
		{
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && type.IsInstanceOfType(c))
					list.Add(c);
			}
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentInChildren(type, false);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				return null;
			Component c = GetComponent(type);
			if (c != null)
				return c;
			foreach (Transform child in m_Transform.m_Children)
			{
				if (child.m_Destroyed)
					continue;
				c = child.m_GameObject.GetComponentInChildren(type, includeInactive);
				if (c != null)
					return c;
			}
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T), false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, list);
			return list.ToArray();
		}

		internal void CollectInChildren(Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !m_ActiveSelf)
				return;
			CollectComponents(type, list);
			foreach (Transform child in m_Transform.m_Children)
			{
				if (!child.m_Destroyed)
					child.m_GameObject.CollectInChildren(type, includeInactive, list);
			}
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			// an inactive start object still gives nothing unless includeInactive (as in Unity)
			if (!includeInactive && !activeInHierarchy)
				return new T[0];
			List<Component> list = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, list);
			T[] result = new T[list.Count];
			for (int i = 0; i < list.Count; i++)
				result[i] = (T)(object)list[i];
			return result;
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			results.AddRange(GetComponentsInChildren<T>(includeInactive));
		}

		public void GetComponentsInChildren<T>(List<T> results)
		{
			GetComponentsInChildren<T>(false, results);
		}

		public Component GetComponentInParent(Type type)
		{
			Transform t = m_Transform;
			while (!ReferenceEquals(t, null))
			{
				if (t.m_GameObject.activeInHierarchy)
				{
					Component c = t.m_GameObject.GetComponent(type);
					if (c != null)
						return c;
				}
				t = t.m_Parent;
			}
			return null;
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
		{
			List<Component> list = new List<Component>();
			Transform t = m_Transform;
			while (!ReferenceEquals(t, null))
			{
				if (includeInactive || t.m_GameObject.activeInHierarchy)
					t.m_GameObject.CollectComponents(type, list);
				t = t.m_Parent;
			}
			return list.ToArray();
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			Component[] cs = GetComponentsInParent(typeof(T), includeInactive);
			T[] result = new T[cs.Length];
			for (int i = 0; i < cs.Length; i++)
				result[i] = (T)(object)cs[i];
			return result;
		}

		// shortcuts of the old engine API
		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public Animation animation
		{
			get { return GetComponent<Animation>(); }
		}

		// ---- messages ----

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = Lifecycle.SendMessageTo(this, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void SendMessageUpwards(string methodName)
		{
			SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, object value)
		{
			SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options)
		{
			SendMessageUpwards(methodName, null, options);
		}

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			Transform t = m_Transform;
			while (!ReferenceEquals(t, null))
			{
				received |= Lifecycle.SendMessageTo(t.m_GameObject, methodName, value);
				t = t.m_Parent;
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = Broadcast(methodName, parameter);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		bool Broadcast(string methodName, object parameter)
		{
			bool received = Lifecycle.SendMessageTo(this, methodName, parameter);
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				if (!child.m_Destroyed)
					received |= child.m_GameObject.Broadcast(methodName, parameter);
			}
			return received;
		}

		// ---- find ----

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			if (name.IndexOf('/') < 0)
			{
				foreach (GameObject go in EngineHost.AllGameObjects())
				{
					if (go.m_Name == name && go.activeInHierarchy)
						return go;
				}
				return null;
			}
			bool rooted = name[0] == '/';
			string path = rooted ? name.Substring(1) : name;
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			string rest = slash < 0 ? null : path.Substring(slash + 1);
			foreach (GameObject go in EngineHost.AllGameObjects())
			{
				if (go.m_Name != first)
					continue;
				if (rooted && !ReferenceEquals(go.m_Transform.m_Parent, null))
					continue;
				Transform found = string.IsNullOrEmpty(rest) ? go.m_Transform : go.m_Transform.Find(rest);
				if (found != null && found.m_GameObject.activeInHierarchy)
					return found.m_GameObject;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectWithTag(tag);
		}

		/// <summary>
		/// A tag that is not defined just matches nothing here and gives null (or an empty array in
		/// FindGameObjectsWithTag), while Unity throws a UnityException for it.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in EngineHost.AllGameObjects())
			{
				if (go.m_Tag == tag && go.activeInHierarchy)
					return go;
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in EngineHost.AllGameObjects())
			{
				if (go.m_Tag == tag && go.activeInHierarchy)
					list.Add(go);
			}
			return list.ToArray();
		}
	}
}
