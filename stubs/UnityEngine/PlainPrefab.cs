// Engine stand-in: reads the project's plain prefab files (<path>.prefab, JSON: a GameObject tree and its components' values), as the engine deserialises a prefab.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
	internal static class PlainPrefab
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly JsonDocumentOptions s_Options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

		// the prefab as an asset (outside the scene, no lifecycle); a file that cannot be read gives a blank placeholder
		internal static GameObject Read(string name, byte[] data)
		{
			JsonDocument doc;
			try
			{
				doc = JsonDocument.Parse(data, s_Options);
			}
			catch (JsonException e)
			{
				Debug.LogError("Prefab '" + name + "' is not valid JSON: " + e.Message);
				return GameObject.CreateAsset(name);
			}
			using (doc)
			{
				try
				{
					return Build(doc.RootElement, name);
				}
				catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is KeyNotFoundException)
				{
					Debug.LogError("Prefab '" + name + "' cannot be read: " + e.Message);
					return GameObject.CreateAsset(name);
				}
			}
		}

		static GameObject Build(JsonElement rootElement, string name)
		{
			// first the objects and their components, then the values (so that paths inside the prefab resolve)
			List<KeyValuePair<Component, JsonElement>> values = new List<KeyValuePair<Component, JsonElement>>();
			GameObject root = Build(rootElement, null, name, values);
			foreach (KeyValuePair<Component, JsonElement> kv in values)
			{
				string where = Where(kv.Key.m_GameObject) + " " + kv.Key.GetType().Name;
				foreach (JsonProperty p in kv.Value.EnumerateObject())
				{
					if (p.Name != "type")
						SetMember(kv.Key, p.Name, p.Value, root, where);
				}
			}
			return root;
		}

		static string Where(GameObject go)
		{
			string s = go.m_Name;
			for (Transform t = go.m_Transform.m_Parent; !ReferenceEquals(t, null); t = t.m_Parent)
				s = t.m_GameObject.m_Name + "/" + s;
			return "Prefab '" + s + "'";
		}

		static GameObject Build(JsonElement e, Transform parent, string defaultName, List<KeyValuePair<Component, JsonElement>> values)
		{
			JsonElement n;
			string name = e.TryGetProperty("name", out n) && n.ValueKind == JsonValueKind.String ? n.GetString() : defaultName;
			GameObject go = GameObject.CreateAsset(name);
			if (!ReferenceEquals(parent, null))
				go.m_Transform.SetParentSilently(parent);
			// components added along by [RequireComponent] are taken by a later entry of the same type
			HashSet<Component> listed = new HashSet<Component>();
			foreach (JsonProperty p in e.EnumerateObject())
			{
				switch (p.Name)
				{
					case "name":
						break;
					case "active":
						go.m_ActiveSelf = p.Value.GetBoolean();
						break;
					case "layer":
						go.layer = p.Value.GetInt32();
						break;
					case "tag":
						go.tag = p.Value.GetString();
						break;
					case "position":
						go.m_Transform.localPosition = (Vector3)Convert(p.Value, typeof(Vector3), null, Where(go));
						break;
					case "rotation":
						go.m_Transform.localRotation = (Quaternion)Convert(p.Value, typeof(Quaternion), null, Where(go));
						break;
					case "scale":
						go.m_Transform.localScale = (Vector3)Convert(p.Value, typeof(Vector3), null, Where(go));
						break;
					case "components":
						foreach (JsonElement c in p.Value.EnumerateArray())
						{
							Component comp = AddListed(go, c, listed);
							if (!ReferenceEquals(comp, null))
								values.Add(new KeyValuePair<Component, JsonElement>(comp, c));
						}
						break;
					case "children":
						foreach (JsonElement c in p.Value.EnumerateArray())
							Build(c, go.m_Transform, "GameObject", values);
						break;
					default:
						Debug.LogWarning(Where(go) + ": unknown key '" + p.Name + "'");
						break;
				}
			}
			return go;
		}

		static Component AddListed(GameObject go, JsonElement c, HashSet<Component> listed)
		{
			JsonElement tn;
			string typeName = c.TryGetProperty("type", out tn) ? tn.GetString() : null;
			Type type = typeName == null ? null : Lifecycle.FindTypeByName(typeName);
			if (type == null || type.IsAbstract)
			{
				Debug.LogWarning(Where(go) + ": unknown component type '" + typeName + "'");
				return null;
			}
			Component comp = null;
			foreach (Component have in go.m_Components)
			{
				if (have.GetType() == type && !listed.Contains(have))
				{
					comp = have;
					break;
				}
			}
			if (ReferenceEquals(comp, null))
				comp = go.AddComponent(type);
			listed.Add(comp);
			return comp;
		}

		// a public or [SerializeField] field of that name, else a settable property
		static void SetMember(object target, string name, JsonElement value, GameObject root, string where)
		{
			Type type = target.GetType();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Declared);
				// A public field marked [NonSerialized] still passes this test and is set here,
				// unlike Unity's serializer, which skips such fields.
				if (f != null && !f.IsLiteral && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
				{
					f.SetValue(target, Convert(value, f.FieldType, root, where + "." + name));
					return;
				}
			}
			// Falling back to a settable property goes beyond Unity, whose serializer writes only
			// fields and never calls property setters. A JSON key can therefore set a value here
			// that a real prefab could not.
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				PropertyInfo p = t.GetProperty(name, Declared);
				if (p != null && p.GetIndexParameters().Length == 0 && p.GetSetMethod() != null)
				{
					try
					{
						p.SetValue(target, Convert(value, p.PropertyType, root, where + "." + name));
					}
					catch (TargetInvocationException e)
					{
						Debug.LogWarning(where + "." + name + ": " + (e.InnerException ?? e).Message);
					}
					return;
				}
			}
			Debug.LogWarning(where + ": no member '" + name + "'");
		}

		static float[] Floats(JsonElement e)
		{
			float[] f = new float[e.GetArrayLength()];
			int i = 0;
			foreach (JsonElement x in e.EnumerateArray())
				f[i++] = x.GetSingle();
			return f;
		}

		static float At(float[] f, int i, float otherwise)
		{
			return i < f.Length ? f[i] : otherwise;
		}

		// the JSON value as the member's type; what cannot be read gives the type's default and a warning
		static object Convert(JsonElement e, Type t, GameObject root, string where)
		{
			Type under = Nullable.GetUnderlyingType(t);
			if (e.ValueKind == JsonValueKind.Null)
				return t.IsValueType && under == null ? Activator.CreateInstance(t) : null;
			if (under != null)
				t = under;
			try
			{
				if (t == typeof(string))
					return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
				if (t == typeof(bool))
					return e.ValueKind == JsonValueKind.Number ? e.GetDouble() != 0 : e.GetBoolean();
				if (t.IsEnum)
					return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
				if (t.IsPrimitive || t == typeof(decimal))
				{
					long l;
					object num = e.TryGetInt64(out l) ? (object)l : e.GetDouble();
					return System.Convert.ChangeType(num, t, CultureInfo.InvariantCulture);
				}
				if (e.ValueKind == JsonValueKind.Array && t.IsValueType && t.Namespace == "UnityEngine")
				{
					float[] f = Floats(e);
					if (t == typeof(Vector2))
						return new Vector2(At(f, 0, 0f), At(f, 1, 0f));
					if (t == typeof(Vector3))
						return new Vector3(At(f, 0, 0f), At(f, 1, 0f), At(f, 2, 0f));
					if (t == typeof(Vector4))
						return new Vector4(At(f, 0, 0f), At(f, 1, 0f), At(f, 2, 0f), At(f, 3, 0f));
					if (t == typeof(Quaternion))
						return Quaternion.Euler(At(f, 0, 0f), At(f, 1, 0f), At(f, 2, 0f));
					if (t == typeof(Color))
						return new Color(At(f, 0, 0f), At(f, 1, 0f), At(f, 2, 0f), At(f, 3, 1f));
					if (t == typeof(Color32))
						return new Color32((byte)At(f, 0, 0f), (byte)At(f, 1, 0f), (byte)At(f, 2, 0f), (byte)At(f, 3, 255f));
					if (t == typeof(Rect))
						return new Rect(At(f, 0, 0f), At(f, 1, 0f), At(f, 2, 0f), At(f, 3, 0f));
				}
				if (typeof(Object).IsAssignableFrom(t) && e.ValueKind == JsonValueKind.Object)
					return Reference(e, t, root, where);
				if (t.IsArray && e.ValueKind == JsonValueKind.Array)
				{
					Type et = t.GetElementType();
					Array a = Array.CreateInstance(et, e.GetArrayLength());
					int i = 0;
					foreach (JsonElement x in e.EnumerateArray())
						a.SetValue(Convert(x, et, root, where + "[" + i + "]"), i++);
					return a;
				}
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && e.ValueKind == JsonValueKind.Array)
				{
					Type et = t.GetGenericArguments()[0];
					IList l = (IList)Activator.CreateInstance(t);
					int i = 0;
					foreach (JsonElement x in e.EnumerateArray())
						l.Add(Convert(x, et, root, where + "[" + i++ + "]"));
					return l;
				}
				// a plain serialisable class or struct: its members by name
				if (e.ValueKind == JsonValueKind.Object && !typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
				{
					// No [Serializable] attribute is asked for here, unlike Unity, which leaves a
					// plain class or struct without that attribute out of serialisation.
					object o = t.IsValueType ? Activator.CreateInstance(t) : CreateInstance(t);
					foreach (JsonProperty p in e.EnumerateObject())
						SetMember(o, p.Name, p.Value, root, where);
					return o;
				}
			}
			catch (Exception ex) when (ex is FormatException || ex is InvalidOperationException || ex is ArgumentException || ex is OverflowException || ex is InvalidCastException)
			{
				Debug.LogWarning(where + ": " + ex.Message);
				return t.IsValueType ? Activator.CreateInstance(t) : null;
			}
			Debug.LogWarning(where + ": cannot read " + e.ValueKind + " as " + t.Name);
			return t.IsValueType ? Activator.CreateInstance(t) : null;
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

		// {"path": "child/sub"} inside the same prefab (optionally with "type" to pick one component),
		// or {"resource": "Atlas/Foo"} through Resources.Load
		static Object Reference(JsonElement e, Type t, GameObject root, string where)
		{
			JsonElement v;
			if (e.TryGetProperty("resource", out v))
			{
				Object o = Resources.Load(v.GetString(), t);
				if (ReferenceEquals(o, null))
					Debug.LogWarning(where + ": no resource '" + v.GetString() + "' of type " + t.Name);
				return o;
			}
			if (!e.TryGetProperty("path", out v) || ReferenceEquals(root, null))
			{
				Debug.LogWarning(where + ": a reference needs \"path\" or \"resource\"");
				return null;
			}
			Transform found = root.m_Transform.Find(v.GetString());
			if (ReferenceEquals(found, null))
			{
				Debug.LogWarning(where + ": no object at path '" + v.GetString() + "'");
				return null;
			}
			Type want = t;
			JsonElement tn;
			if (e.TryGetProperty("type", out tn))
			{
				Type named = Lifecycle.FindTypeByName(tn.GetString());
				if (named != null && t.IsAssignableFrom(named))
					want = named;
			}
			if (want == typeof(GameObject) || want == typeof(Object))
				return found.m_GameObject;
			if (typeof(Component).IsAssignableFrom(want))
			{
				Component c = found.m_GameObject.GetComponent(want);
				if (ReferenceEquals(c, null))
					Debug.LogWarning(where + ": '" + v.GetString() + "' has no " + want.Name);
				return c;
			}
			Debug.LogWarning(where + ": a path cannot give a " + t.Name);
			return null;
		}
	}
}
