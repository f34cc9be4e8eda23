using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace Lib
{
	/// <summary>
	/// Base of the classes that are saved with BinaryFormatter and read back by later versions.
	/// Every instance field is written under its own name. Reading fills the fields whose name and
	/// type still match, and hands every other entry to unknownField, so a class can convert data
	/// from an older layout.
	/// </summary>
	[Serializable]
	public abstract class SerializationBase : ISerializable
	{
		private const BindingFlags FIELD_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// 型ごとのフィールド一覧(派生クラス側が先)
		private static readonly Dictionary<Type, Dictionary<string, FieldInfo>> _fieldCache = new Dictionary<Type, Dictionary<string, FieldInfo>>();

		protected SerializationBase()
		{
		}

		/// <summary>
		/// Deserialization constructor. The field initializers have already run; Initialize sets the
		/// defaults, then the stored values are put over them.
		/// </summary>
		protected SerializationBase(SerializationInfo info, StreamingContext context)
		{
			Initialize();

			Dictionary<string, FieldInfo> fields = getFields(GetType());
			foreach (SerializationEntry entry in info)
			{
				FieldInfo field;
				if (fields.TryGetValue(entry.Name, out field) && isAssignable(field.FieldType, entry))
				{
					field.SetValue(this, entry.Value);
				}
				else
				{
					unknownField(entry);
				}
			}
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			foreach (FieldInfo field in getFields(GetType()).Values)
			{
				info.AddValue(field.Name, field.GetValue(this), field.FieldType);
			}
		}

		/// <summary>
		/// デフォルト値の設定
		/// </summary>
		protected abstract void Initialize();

		/// <summary>
		/// Called for a stored entry that has no field of the same name and type any more.
		/// </summary>
		protected virtual void unknownField(SerializationEntry entry)
		{
			UnityEngine.Debug.LogWarning(string.Format("{0}: unknown field \"{1}\" ({2}) skipped", GetType().Name, entry.Name, entry.ObjectType));
		}

		private static bool isAssignable(Type fieldType, SerializationEntry entry)
		{
			if (entry.Value == null)
			{
				// null は参照型にしか入らない
				return !fieldType.IsValueType || Nullable.GetUnderlyingType(fieldType) != null;
			}
			return fieldType.IsInstanceOfType(entry.Value);
		}

		private static Dictionary<string, FieldInfo> getFields(Type type)
		{
			lock (_fieldCache)
			{
				Dictionary<string, FieldInfo> fields;
				if (_fieldCache.TryGetValue(type, out fields))
				{
					return fields;
				}

				fields = new Dictionary<string, FieldInfo>();
				// A base-class field hidden by a derived field of the same name is not stored.
				for (Type t = type; t != null && t != typeof(SerializationBase); t = t.BaseType)
				{
					foreach (FieldInfo field in t.GetFields(FIELD_FLAGS))
					{
						if (field.IsNotSerialized || fields.ContainsKey(field.Name))
						{
							continue;
						}
						fields.Add(field.Name, field);
					}
				}
				_fieldCache.Add(type, fields);
				return fields;
			}
		}
	}
}
