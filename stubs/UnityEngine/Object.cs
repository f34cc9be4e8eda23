// Stand-in for the engine's UnityEngine.Object (engine stand-in): names, ids, Destroy, Instantiate, Find, null-on-destroy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextInstanceID = 0;

		internal string m_Name;
		internal int m_InstanceID;
		// true once the object is really gone (end of frame after Destroy, or DestroyImmediate)
		internal bool m_Destroyed;
		// Destroy was called; the object goes at the end of the frame
		internal bool m_DestroyPending;

		public Object()
		{
			m_InstanceID = --s_NextInstanceID;
		}

		// a component shares its GameObject's name
		public string name
		{
			get
			{
				Component c = this as Component;
				if (!ReferenceEquals(c, null) && !ReferenceEquals(c.m_GameObject, null))
					return c.m_GameObject.name;
				return m_Name ?? string.Empty;
			}
			set
			{
				Component c = this as Component;
				if (!ReferenceEquals(c, null) && !ReferenceEquals(c.m_GameObject, null))
					c.m_GameObject.m_Name = value;
				else
					m_Name = value;
			}
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return m_InstanceID;
		}

		public override int GetHashCode()
		{
			return m_InstanceID;
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
				return false;
			return CompareBaseObjects(this, other as Object);
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		internal static bool IsAlive(Object o)
		{
			return !ReferenceEquals(o, null) && !o.m_Destroyed;
		}

		static bool CompareBaseObjects(Object a, Object b)
		{
			bool aNull = !IsAlive(a);
			bool bNull = !IsAlive(b);
			if (aNull && bNull)
				return true;
			if (aNull || bNull)
				return false;
			return ReferenceEquals(a, b);
		}

		public static bool operator ==(Object x, Object y)
		{
			return CompareBaseObjects(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !CompareBaseObjects(x, y);
		}

		public static implicit operator bool(Object exists)
		{
			return IsAlive(exists);
		}

		// ---- destruction ----

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (!IsAlive(obj))
				return;
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			EngineHost.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyImmediate(obj, false);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (!IsAlive(obj))
				return;
			// allowDestroyingAssets is ignored here. Unity refuses to destroy an asset unless that
			// flag is true.
			EngineHost.DestroyNow(obj);
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void DestroyObject(Object obj, float t)
		{
			Destroy(obj, t);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (ReferenceEquals(go, null))
			{
				Component c = target as Component;
				if (!ReferenceEquals(c, null))
					go = c.gameObject;
			}
			if (!IsAlive(go))
				return;
			// Unity keeps the whole root of the object
			go.transform.root.gameObject.m_DontDestroyOnLoad = true;
		}

		// ---- instantiate ----

		public static Object Instantiate(Object original)
		{
			return Cloner.Clone(original, null, false, Vector3.zero, Quaternion.identity, null, false);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Clone(original, null, true, position, rotation, null, false);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return Cloner.Clone(original, parent, true, position, rotation, null, true);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return Instantiate(original, parent, false);
		}

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return Cloner.Clone(original, parent, false, Vector3.zero, Quaternion.identity, null, instantiateInWorldSpace);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation, parent);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, parent, false);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Instantiate((Object)original, parent, worldPositionStays);
		}

		// shallow copy used by the cloner for objects that are not GameObjects/Components
		internal Object ShallowCopy()
		{
			Object copy = (Object)MemberwiseClone();
			copy.m_InstanceID = --s_NextInstanceID;
			copy.m_Destroyed = false;
			copy.m_DestroyPending = false;
			return copy;
		}

		internal static int NewInstanceID()
		{
			return --s_NextInstanceID;
		}

		// ---- find ----

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in EngineHost.EnumerateSceneObjects(type, false))
				return o;
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		// As Unity: an array of the asked type, so `as GameObject[]` holds
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> list = new List<Object>();
			foreach (Object o in EngineHost.EnumerateSceneObjects(type, false))
				list.Add(o);
			Object[] found = (Object[])Array.CreateInstance(type, list.Count);
			list.CopyTo(found);
			return found;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in EngineHost.EnumerateSceneObjects(typeof(T), false))
				list.Add((T)o);
			return list.ToArray();
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> list = new List<Object>();
			foreach (Object o in EngineHost.EnumerateSceneObjects(type, true))
				list.Add(o);
			return list.ToArray();
		}
	}
}
