// Stand-in for TNet's Serialization (BinaryWriter.WriteObject / BinaryReader.ReadObject): a small reflection serializer, also used by the Photon stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using SList = System.Collections.Generic.List<System.Reflection.FieldInfo>;
using System.IO;
using System.Reflection;

namespace TNet
{
/// <summary>
/// Writes and reads values of any shape the game sends: primitives, strings, enums, DateTime, arrays,
/// lists, dictionaries and plain classes or structs (by their instance fields).
/// </summary>

public static class Serialization
{
	const byte T_NULL = 0, T_BOOL = 1, T_BYTE = 2, T_SHORT = 3, T_INT = 4, T_LONG = 5, T_FLOAT = 6,
		T_DOUBLE = 7, T_STRING = 8, T_BYTES = 9, T_ARRAY = 10, T_LIST = 11, T_DICT = 12, T_ENUM = 13,
		T_DATETIME = 14, T_OBJECT = 15, T_USHORT = 16, T_UINT = 17, T_ULONG = 18, T_SBYTE = 19, T_CHAR = 20,
		T_DECIMAL = 21, T_CUSTOM = 22;

	const int MaxDepth = 64;

	/// <summary>
	/// Optional hooks for values that must not travel as they are (for example a player object sent
	/// as its id). toWire returns a replacement or null; fromWire turns it back.
	/// </summary>

	public static Func<object, object> toWire;
	public static Func<object, object> fromWire;

	static readonly Dictionary<string, Type> mTypes = new Dictionary<string, Type>();
	static readonly Dictionary<Type, FieldInfo[]> mFields = new Dictionary<Type, FieldInfo[]>();

	public static byte[] ToBytes (object obj)
	{
		MemoryStream ms = new MemoryStream();
		BinaryWriter w = new BinaryWriter(ms);
		w.WriteObject(obj);
		w.Flush();
		return ms.ToArray();
	}

	public static object FromBytes (byte[] data)
	{
		if (data == null || data.Length == 0) return null;
		BinaryReader r = new BinaryReader(new MemoryStream(data));
		return r.ReadObject();
	}

	public static void WriteObject (this BinaryWriter w, object obj) { Write(w, obj, 0); }

	public static object ReadObject (this BinaryReader r) { return Read(r, 0); }

	/// <summary>A count or other int: one byte below 255, else 255 and the full int.</summary>
	public static void WriteInt (BinaryWriter w, int val)
	{
		if (val >= 0 && val < 255) w.Write((byte)val);
		else { w.Write((byte)255); w.Write(val); }
	}

	public static int ReadInt (BinaryReader r)
	{
		byte b = r.ReadByte();
		return (b < 255) ? b : r.ReadInt32();
	}

	static void Write (BinaryWriter w, object obj, int depth)
	{
		if (depth > MaxDepth) throw new InvalidOperationException("Object graph too deep to serialize");

		if (obj != null && toWire != null)
		{
			object rep = toWire(obj);
			if (rep != null)
			{
				w.Write(T_CUSTOM);
				Write(w, rep, depth + 1);
				return;
			}
		}

		if (obj == null) { w.Write(T_NULL); return; }
		Type t = obj.GetType();

		if (t.IsEnum)
		{
			w.Write(T_ENUM);
			w.Write(TypeName(t));
			w.Write(System.Convert.ToInt64(obj));
			return;
		}

		switch (Type.GetTypeCode(t))
		{
			case TypeCode.Boolean: w.Write(T_BOOL); w.Write((bool)obj); return;
			case TypeCode.Byte: w.Write(T_BYTE); w.Write((byte)obj); return;
			case TypeCode.SByte: w.Write(T_SBYTE); w.Write((sbyte)obj); return;
			case TypeCode.Int16: w.Write(T_SHORT); w.Write((short)obj); return;
			case TypeCode.UInt16: w.Write(T_USHORT); w.Write((ushort)obj); return;
			case TypeCode.Int32: w.Write(T_INT); w.Write((int)obj); return;
			case TypeCode.UInt32: w.Write(T_UINT); w.Write((uint)obj); return;
			case TypeCode.Int64: w.Write(T_LONG); w.Write((long)obj); return;
			case TypeCode.UInt64: w.Write(T_ULONG); w.Write((ulong)obj); return;
			case TypeCode.Single: w.Write(T_FLOAT); w.Write((float)obj); return;
			case TypeCode.Double: w.Write(T_DOUBLE); w.Write((double)obj); return;
			case TypeCode.Decimal: w.Write(T_DECIMAL); w.Write((decimal)obj); return;
			case TypeCode.Char: w.Write(T_CHAR); w.Write((ushort)(char)obj); return;
			case TypeCode.String: w.Write(T_STRING); w.Write((string)obj); return;
			case TypeCode.DateTime:
				w.Write(T_DATETIME);
				w.Write(((DateTime)obj).ToBinary());
				return;
		}

		if (t == typeof(byte[]))
		{
			byte[] b = (byte[])obj;
			w.Write(T_BYTES);
			w.Write(b.Length);
			w.Write(b);
			return;
		}

		if (t.IsArray)
		{
			Array a = (Array)obj;
			w.Write(T_ARRAY);
			w.Write(TypeName(t.GetElementType()));
			w.Write(a.Length);
			foreach (object o in a) Write(w, o, depth + 1);
			return;
		}

		if (obj is IDictionary)
		{
			IDictionary d = (IDictionary)obj;
			w.Write(T_DICT);
			w.Write(TypeName(t));
			w.Write(d.Count);
			foreach (DictionaryEntry e in d)
			{
				Write(w, e.Key, depth + 1);
				Write(w, e.Value, depth + 1);
			}
			return;
		}

		if (obj is IList)
		{
			IList l = (IList)obj;
			w.Write(T_LIST);
			w.Write(TypeName(t));
			w.Write(l.Count);
			foreach (object o in l) Write(w, o, depth + 1);
			return;
		}

		// Plain class or struct: every instance field, base classes included.
		w.Write(T_OBJECT);
		w.Write(TypeName(t));
		FieldInfo[] fields = GetFields(t);
		w.Write(fields.Length);
		foreach (FieldInfo f in fields)
		{
			w.Write(f.Name);
			Write(w, f.GetValue(obj), depth + 1);
		}
	}

	static object Read (BinaryReader r, int depth)
	{
		if (depth > MaxDepth) throw new InvalidOperationException("Object graph too deep to deserialize");
		byte tag = r.ReadByte();

		switch (tag)
		{
			case T_NULL: return null;
			case T_BOOL: return r.ReadBoolean();
			case T_BYTE: return r.ReadByte();
			case T_SBYTE: return r.ReadSByte();
			case T_SHORT: return r.ReadInt16();
			case T_USHORT: return r.ReadUInt16();
			case T_INT: return r.ReadInt32();
			case T_UINT: return r.ReadUInt32();
			case T_LONG: return r.ReadInt64();
			case T_ULONG: return r.ReadUInt64();
			case T_FLOAT: return r.ReadSingle();
			case T_DOUBLE: return r.ReadDouble();
			case T_DECIMAL: return r.ReadDecimal();
			case T_CHAR: return (char)r.ReadUInt16();
			case T_STRING: return r.ReadString();
			case T_DATETIME: return DateTime.FromBinary(r.ReadInt64());
			case T_BYTES:
			{
				int n = r.ReadInt32();
				return r.ReadBytes(n);
			}
			case T_ENUM:
			{
				Type t = FindType(r.ReadString());
				long v = r.ReadInt64();
				return t != null ? Enum.ToObject(t, v) : (object)v;
			}
			case T_CUSTOM:
			{
				object rep = Read(r, depth + 1);
				return fromWire != null ? fromWire(rep) : rep;
			}
			case T_ARRAY:
			{
				Type et = FindType(r.ReadString()) ?? typeof(object);
				int n = r.ReadInt32();
				Array a = Array.CreateInstance(et, n);
				for (int i = 0; i < n; ++i) a.SetValue(ConvertTo(Read(r, depth + 1), et), i);
				return a;
			}
			case T_LIST:
			{
				Type lt = FindType(r.ReadString());
				int n = r.ReadInt32();
				IList l = (lt != null ? Activator.CreateInstance(lt, true) : new System.Collections.Generic.List<object>()) as IList;
				Type et = ElementType(lt);
				for (int i = 0; i < n; ++i) l.Add(ConvertTo(Read(r, depth + 1), et));
				return l;
			}
			case T_DICT:
			{
				Type dt = FindType(r.ReadString());
				int n = r.ReadInt32();
				IDictionary d = (dt != null ? Activator.CreateInstance(dt, true) : new Dictionary<object, object>()) as IDictionary;
				Type kt = typeof(object), vt = typeof(object);
				if (dt != null)
				{
					for (Type b = dt; b != null; b = b.BaseType)
					{
						if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(Dictionary<,>))
						{
							kt = b.GetGenericArguments()[0];
							vt = b.GetGenericArguments()[1];
							break;
						}
					}
				}
				for (int i = 0; i < n; ++i)
				{
					object k = ConvertTo(Read(r, depth + 1), kt);
					object v = ConvertTo(Read(r, depth + 1), vt);
					d[k] = v;
				}
				return d;
			}
			case T_OBJECT:
			{
				Type t = FindType(r.ReadString());
				int n = r.ReadInt32();
				object obj = null;
				if (t != null)
				{
					obj = t.IsValueType ? Activator.CreateInstance(t) :
						System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
					ConstructorInfo ci = t.IsValueType ? null : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
					if (ci != null)
					{
						try { obj = ci.Invoke(null); } catch (Exception) { }
					}
				}
				for (int i = 0; i < n; ++i)
				{
					string name = r.ReadString();
					object v = Read(r, depth + 1);
					if (obj == null) continue;
					FieldInfo f = FindField(t, name);
					if (f != null) f.SetValue(obj, ConvertTo(v, f.FieldType));
				}
				return obj;
			}
		}
		throw new InvalidDataException("Unknown serialized tag " + tag);
	}

	static object ConvertTo (object v, Type to)
	{
		if (v == null || to == null || to == typeof(object) || to.IsInstanceOfType(v)) return v;
		try
		{
			if (to.IsEnum) return Enum.ToObject(to, System.Convert.ToInt64(v));
			if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(to)) return System.Convert.ChangeType(v, to);
		}
		catch (Exception) { }
		return v;
	}

	static Type ElementType (Type lt)
	{
		if (lt == null) return typeof(object);
		for (Type b = lt; b != null; b = b.BaseType)
			if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) return b.GetGenericArguments()[0];
		return typeof(object);
	}

	static string TypeName (Type t) { return t.AssemblyQualifiedName; }

	static Type FindType (string name)
	{
		lock (mTypes)
		{
			Type t;
			if (mTypes.TryGetValue(name, out t)) return t;
			t = Type.GetType(name, false);
			if (t == null)
			{
				string plain = name.Split(',')[0];
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					t = a.GetType(plain, false);
					if (t != null) break;
				}
			}
			mTypes[name] = t;
			return t;
		}
	}

	static FieldInfo[] GetFields (Type t)
	{
		lock (mFields)
		{
			FieldInfo[] list;
			if (mFields.TryGetValue(t, out list)) return list;
			SList fields = new SList();
			for (Type b = t; b != null && b != typeof(object) && b != typeof(ValueType); b = b.BaseType)
			{
				foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)) continue;
					fields.Add(f);
				}
			}
			list = fields.ToArray();
			mFields[t] = list;
			return list;
		}
	}

	static FieldInfo FindField (Type t, string name)
	{
		foreach (FieldInfo f in GetFields(t)) if (f.Name == name) return f;
		return null;
	}
}
}
