/*
 * Base class for serializable master data that is held in encoded form through CryptBase and
 * turned into JSON-mapped objects on demand.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using LitJson;

using ObneRix.DataStream.ServerData.Gacha;
using ObneRix.DataStream.ServerData.Shop;
using MiniJSON;

namespace ObneRix.DataStream.ServerData
{
	[Serializable]
	public abstract class MasterDataBase : CryptBase
	{
		public string version = string.Empty;

		public MasterDataBase() : base()
		{

		}
		public MasterDataBase(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}

		protected override void Initialize()
		{
		}
		
		/// <summary>
		/// Json形式への変換
		/// </summary>
		public T ConvertDeflate<T>()
			where T : MasterDataBase
		{
			// Without dataStream, the object is returned as is, cast to T. Otherwise decode
			// receives the string "version dataSize", for example "12 3456", and its result is
			// mapped with LitJson into a new T that takes over this version.
			var ret = this as T;
			if (dataStream != null)
			{
				string str = string.Format("{0} {1}", version, dataSize);
				string json = decode(str);
				
				// An empty decode result clears version and returns null instead of this object.
				if (!string.IsNullOrEmpty(json))
				{
					ret = JsonMapper.ToObject<T>(json);
					if (ret != null)
					{
						ret.version = version;
					}
				}
				else
				{
					Debug.LogError("json is Empty");
					version = string.Empty;
					return null;
				}
				json = null;
				GC.Collect();
			}
			
			return ret;
		}
	}
}
