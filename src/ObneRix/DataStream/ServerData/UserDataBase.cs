using System;
using System.Runtime.Serialization;
using LitJson;

namespace ObneRix.DataStream.ServerData
{
	/// <summary>
	/// Base of the per-user answers (user status, monster list, battle start data). A packed
	/// answer is keyed with the session key of that answer and the account's app id, so it only
	/// opens for the session and account it was made for.
	/// </summary>
	[Serializable]
	public abstract class UserDataBase : CryptBase
	{
		/// <summary>
		/// 端末のアカウントID(SystemDataが設定する). Not public, so LitJson does not write it
		/// into the JSON of the data classes.
		/// </summary>
		internal static string appId = string.Empty;

		public UserDataBase() : base()
		{
		}

		public UserDataBase(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Unpacks dataStream into a new T. An answer that is not packed is returned as it is.
		/// </summary>
		/// <returns>null when the packed data does not open with this key (DATA不正).</returns>
		public T ConvertDeflate<T>(string session_key)
			where T : UserDataBase
		{
			if (dataStream == null)
			{
				return this as T;
			}

			string json = decode(string.Format("{0} {1}", session_key, appId));
			if (string.IsNullOrEmpty(json))
			{
				UnityEngine.Debug.LogError("UserDataBase: invalid data stream");
				return null;
			}

			T ret = null;
			try
			{
				ret = JsonMapper.ToObject<T>(json);
			}
			catch (JsonException e)
			{
				UnityEngine.Debug.LogError("UserDataBase: " + e.Message);
			}
			return ret;
		}
	}
}
