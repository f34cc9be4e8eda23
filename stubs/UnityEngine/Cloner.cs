// Engine stand-in: Instantiate's deep copy of a GameObject hierarchy and its components' serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
		static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;

		internal static Object Clone(Object original, Transform parent, bool setPose, Vector3 position, Quaternion rotation, object unused, bool worldSpace)
		{
			if (!Object.IsAlive(original))
				throw new ArgumentException("The Object you want to instantiate is null.");

			GameObject srcGo = original as GameObject;
			Component srcComp = original as Component;
			if (ReferenceEquals(srcGo, null) && !ReferenceEquals(srcComp, null))
				srcGo = srcComp.m_GameObject;
			if (ReferenceEquals(srcGo, null))
			{
				// an asset (material, texture ...): a copy of its fields
				Object copy = original.ShallowCopy();
				copy.m_Name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CopyHierarchy(srcGo, null, map);
			clone.m_Name = srcGo.name + "(Clone)";
			foreach (KeyValuePair<object, object> kv in new List<KeyValuePair<object, object>>(map))
			{
				if (kv.Key is Component sc && !(sc is Transform))
					CopyFields(sc, (Component)kv.Value, sc.GetType(), map);
			}

			Transform t = clone.m_Transform;
			if (!ReferenceEquals(parent, null))
			{
				if (setPose)
				{
					t.SetParentSilently(parent);
					t.position = position;
					t.rotation = rotation;
				}
				else if (worldSpace)
				{
					Vector3 wp = srcGo.m_Transform.position;
					Quaternion wr = srcGo.m_Transform.rotation;
					t.SetParentSilently(parent);
					t.position = wp;
					t.rotation = wr;
				}
				else
					t.SetParentSilently(parent);
			}
			else if (setPose)
			{
				t.localPosition = position;
				t.localRotation = rotation;
			}

			// the copy enters the scene only now, complete: Awake / OnEnable as it becomes active
			EnterScene(clone);
			if (clone.IsLiveAndActive)
				Lifecycle.ActivationChanged(clone, true);

			if (!ReferenceEquals(srcComp, null))
				return (Object)map[srcComp];
			return clone;
		}

		static GameObject CopyHierarchy(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(src.m_Name, false);
			map[src] = go;
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.layer = src.layer;
			go.tag = src.tag;
			go.hideFlags = src.hideFlags;
			Transform st = src.m_Transform;
			Transform t = go.m_Transform;
			map[st] = t;
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			if (!ReferenceEquals(parent, null))
			{
				t.m_Parent = parent;
				parent.m_Children.Add(t);
			}
			foreach (Component c in src.m_Components)
			{
				if (c.m_Destroyed || c is Transform)
					continue;
				Component nc = (Component)CreateInstance(c.GetType());
				nc.m_GameObject = go;
				nc.hideFlags = c.hideFlags;
				if (c is Behaviour b)
					((Behaviour)nc).m_Enabled = b.m_Enabled;
				go.m_Components.Add(nc);
				map[c] = nc;
			}
			foreach (Transform child in st.m_Children)
			{
				if (!child.m_Destroyed)
					CopyHierarchy(child.m_GameObject, t, map);
			}
			return go;
		}

		static void EnterScene(GameObject go)
		{
			go.m_InScene = true;
			EngineHost.Register(go);
			foreach (Component c in go.m_Components)
			{
				if (c is MonoBehaviour mb)
				{
					mb.m_CreationOrder = EngineHost.NextOrder();
					EngineHost.RegisterBehaviour(mb);
				}
			}
			foreach (Transform child in go.m_Transform.m_Children)
				EnterScene(child.m_GameObject);
		}

		static object CreateInstance(Type t)
		{
			try
			{
				return Activator.CreateInstance(t, true);
			}
			catch (MissingMethodException)
			{
				return RuntimeHelpers.GetUninitializedObject(t);
			}
		}

		// ---- fields ----

		static bool IsEngineBookkeeping(Type declaring)
		{
			return declaring == typeof(Object) || declaring == typeof(Component) || declaring == typeof(Behaviour)
				|| declaring == typeof(MonoBehaviour) || declaring == typeof(GameObject) || declaring == typeof(Transform);
		}

		static bool HasAttribute(FieldInfo f, string name)
		{
			foreach (object a in f.GetCustomAttributes(true))
			{
				if (a.GetType().Name == name)
					return true;
			}
			return false;
		}

		// what the engine serializes: public fields and [SerializeField] ones, not [NonSerialized], not readonly/const;
		// the engine's own components (declared in this assembly) keep all their state
		static FieldInfo[] SerializedFields(Type type)
		{
			lock (s_Fields)
			{
				FieldInfo[] found;
				if (s_Fields.TryGetValue(type, out found))
					return found;
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					if (IsEngineBookkeeping(t))
						continue;
					bool engineType = t.Assembly == s_EngineAssembly;
					foreach (FieldInfo f in t.GetFields(Flags))
					{
						if (f.IsLiteral || f.IsInitOnly && !engineType)
							continue;
						if (f.IsNotSerialized)
							continue;
						if (typeof(Delegate).IsAssignableFrom(f.FieldType) && !engineType)
							continue;
						if (!engineType && !f.IsPublic && !HasAttribute(f, "SerializeField"))
							continue;
						list.Add(f);
					}
				}
				found = list.ToArray();
				s_Fields[type] = found;
				return found;
			}
		}

		static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in SerializedFields(type))
			{
				object v = f.GetValue(src);
				bool ok;
				object nv = CopyValue(v, f.FieldType, map, 0, f.DeclaringType.Assembly == s_EngineAssembly, out ok);
				if (ok)
					f.SetValue(dst, nv);
			}
		}

		// a copy of a field value; ok=false leaves the copy's own value (what the engine would not serialize)
		static object CopyValue(object v, Type declared, Dictionary<object, object> map, int depth, bool engineField, out bool ok)
		{
			ok = true;
			// A null field whose type is a plain serializable class stays null in the copy here,
			// whereas Unity's serializer gives such a field a new default instance in the clone.
			if (v == null)
				return null;
			Type vt = v.GetType();
			if (v is Object uo)
			{
				object mapped;
				if (map.TryGetValue(uo, out mapped))
					return mapped;
				return v;
			}
			if (vt.IsPrimitive || vt.IsEnum || v is string || v is decimal)
				return v;
			if (vt.IsValueType)
				return v;
			if (engineField && !(v is IList))
				return v;
			if (depth > 7)
			{
				ok = false;
				return null;
			}
			object done;
			if (map.TryGetValue(v, out done))
				return done;
			if (vt.IsArray)
			{
				Array a = (Array)v;
				// A multidimensional array in a script field is copied here, although Unity does
				// not serialize such arrays, so in Unity the clone keeps whatever value its own
				// construction gave that field.
				if (a.Rank != 1)
					return engineField ? v : a.Clone();
				Type et = vt.GetElementType();
				Array na = Array.CreateInstance(et, a.Length);
				map[v] = na;
				for (int i = 0; i < a.Length; i++)
				{
					bool eok;
					object e = CopyValue(a.GetValue(i), et, map, depth + 1, engineField, out eok);
					// elements the engine cannot serialize: the whole field is not serialized
					if (!eok)
					{
						ok = false;
						return null;
					}
					na.SetValue(e, i);
				}
				return na;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)v;
				IList nl = (IList)Activator.CreateInstance(vt, l.Count);
				map[v] = nl;
				Type et = vt.GetGenericArguments()[0];
				foreach (object item in l)
				{
					bool eok;
					object e = CopyValue(item, et, map, depth + 1, engineField, out eok);
					if (!eok)
					{
						ok = false;
						return null;
					}
					nl.Add(e);
				}
				return nl;
			}
			if (engineField)
				return v;
			if (vt.IsSerializable && !typeof(Delegate).IsAssignableFrom(vt) && !(v is IDictionary) && (vt.Namespace == null || !vt.Namespace.StartsWith("System")))
			{
				object nobj = CreateInstance(vt);
				// Recording the copy in map makes fields that shared one plain object keep sharing
				// a single copy in the clone, unlike Unity, which writes plain serializable
				// objects by value unless they are marked SerializeReference, and so gives each
				// field its own copy.
				map[v] = nobj;
				CopyFields(v, nobj, vt, map);
				return nobj;
			}
			// not something the engine serializes: the copy keeps its own
			ok = false;
			return null;
		}
	}
}
