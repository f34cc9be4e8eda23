using System;
using System.Runtime.Serialization;
using System.Text;

namespace ObneRix.DataStream
{
	/// <summary>
	/// Server data that may arrive packed. A packed answer carries, instead of its own fields,
	/// dataStream: the UTF-8 JSON of the object, gzip-compressed (GZDeflate), masked with
	/// PackUtility.cryptDataFromKey(encrypt, ..., key, true) and written as Base64, and dataSize:
	/// the byte length of that JSON. The subclass chooses the key.
	/// </summary>
	[Serializable]
	public abstract class CryptBase : Lib.SerializationBase
	{
		public string dataStream = null;		// 圧縮・暗号化されたJSON(Base64)
		public int dataSize = 0;				// 展開後のJSONのバイト数

		public CryptBase() : base()
		{
		}

		public CryptBase(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		protected override void Initialize()
		{
			dataStream = null;
			dataSize = 0;
		}

		/// <summary>
		/// dataStreamをJSON文字列へ戻す
		/// </summary>
		/// <returns>The JSON, or an empty string when the stream is missing, is not Base64, or
		/// does not inflate to exactly dataSize bytes (wrong key or altered data).</returns>
		protected string decode(string key)
		{
			if (string.IsNullOrEmpty(dataStream) || dataSize <= 0)
			{
				return string.Empty;
			}

			byte[] packed;
			try
			{
				packed = Convert.FromBase64String(dataStream);
			}
			catch (FormatException)
			{
				UnityEngine.Debug.LogError("DataStream: not a Base64 string");
				return string.Empty;
			}

			PackUtility.cryptDataFromKey(false, packed, 0, packed.Length, key, true);

			// One spare byte shows a stream that is longer than dataSize.
			byte[] inflated = new byte[dataSize + 1];
			int readSize;
			try
			{
				readSize = PluginInterface.GZInflate(inflated, packed, packed.Length, true);
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError("DataStream: inflate failed. " + e.Message);
				return string.Empty;
			}

			if (readSize != dataSize)
			{
				UnityEngine.Debug.LogError(string.Format("DataStream:There is a discrepancy in the data size.[ read:{0}, dataSize:{1} ]", readSize, dataSize));
				return string.Empty;
			}
			return Encoding.UTF8.GetString(inflated, 0, readSize);
		}
	}
}
