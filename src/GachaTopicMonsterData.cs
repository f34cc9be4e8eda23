using System;
using System.Text;
using System.Collections.Generic;
using ObneRix;
using ObneRix.DataStream.ServerData;
using LitJson;

public class GachaTopicMonsterData : DataCache
{
	public const string apiName = "GetGachaTopicMonsterList";
	
	private const string _filename = "GachaTopicMonsterList.dat";
	private const string _dataVersion = "0.12.12";
	
	private static string _version = string.Empty;
	
	private static Dictionary<int, List<Info>> _topicDic = new Dictionary<int, List<Info>>();
	
	private static DataCache.AsyncState _stateObject = new DataCache.AsyncState();
	
	[Serializable]
	public class Info
	{
		public uint gachaId;
		public int topicGroup;
		public uint monsterId;
		public uint displaySec;
		public string bannerImageFile;
		public uint sort;
		public ObneRix.DateTime createDate;
		public ObneRix.DateTime updateDate;
		public string comment;
		
		public Info(){}
		
		public string ToJson()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("{");
			builder.Append("\"gachaId\":" + gachaId + ",");
			builder.Append("\"topicGroup\":" + topicGroup + ",");
			builder.Append("\"monsterId\":" + monsterId + ",");
			builder.Append("\"displaySec\":" + displaySec + ",");
			builder.Append("\"bannerImageFile\":\"" + bannerImageFile + "\",");
			builder.Append("\"sort\":" + sort + ",");
			builder.Append("\"comment\":\"" + comment + "\",");
			if(createDate != null){
				builder.Append("\"createDate\":" + createDate.ToJson() + ",");
			}
			if(updateDate != null){
				builder.Append("\"updateDate\":" + updateDate.ToJson());			
			}
			builder.Append("}");
			return builder.ToString();
		}
	}

	[Serializable]
	public class Data : MasterDataBase
	{
		public int gachaTopicMonsterNum;
		public Info[] gachaTopicMonsterList;
		
		public Data() : base(){}
		public Data(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
		
		public string ToJson()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("{");
			builder.Append("\"gachaTopicMonsterNum\":" + gachaTopicMonsterNum + ",");
			builder.Append("\"gachaTopicMonsterList\":" + ListToJson());
			builder.Append("}");
			return builder.ToString();
		}

		private string ListToJson()
		{
			if(gachaTopicMonsterList == null || gachaTopicMonsterList.Length <= 0){
				return "null";
			}
			int count = gachaTopicMonsterList.Length;
			StringBuilder builder = new StringBuilder();
			builder.Append("[");
			for(int i = 0; i < count; i++)
			{
				Info gachaTopicMonster = gachaTopicMonsterList[i];
				if(gachaTopicMonster == null){
					continue;
				}
				builder.Append(gachaTopicMonster.ToJson());
				if(i != count - 1){
					builder.Append(",");
				}
			}
			builder.Append("]");
			return builder.ToString();
		}
	}

	public static string Version
	{
		get
		{
			return _version;
		}
	}

	public static Info[] GetGachaTopicMonster(int topicGroup)
	{
		List<Info> list;
		Info[] array = null;
		if(_topicDic.TryGetValue(topicGroup, out list)) {
			array = list.ToArray();
		}
		return array;
	}

	public static Info[] GetAllGachaTopicMonster()
	{
		int pos   = 0;
		int total = 0;
		foreach (var item in _topicDic.Values)
		{
			if (item == null) { continue; }
			total += item.Count;
		}
		Info[] array = new Info[total];
		
		pos = 0;
		foreach (var item in _topicDic.Values)
		{
			if (item == null) { continue; }
			for (int i = 0, imax = item.Count; i < imax; i++)
			{
				array[pos++] = item[i];
			}
		}
		return array;
	}
	
	public static int GetGachaTopicMonsterSortNum(int topicGroup, uint sortNum)
	{
		int count = 0;
		List<Info> list;
		if(_topicDic.TryGetValue(topicGroup, out list)){
			foreach(Info info in list){
				if(sortNum == info.sort){
					++count;
				}
			}
		}
		return count;
	}

	public static void InitData(Data data)
	{	
		data = data.ConvertDeflate<Data>();
		
		_version = data.version;
		
		_topicDic.Clear();
		addData(data);
		
		DataCache.dataSave(_filename, _dataVersion, data, DataCache.TargetDir.LibraryCaches_e, false);
	}

	private static void addData(Data data)
	{
		List<Info> list;
		Info[] gachaTopicMonsterInfo = data.gachaTopicMonsterList;
		for(int i = 0; i < gachaTopicMonsterInfo.Length; i++)
		{			
			Info info = gachaTopicMonsterInfo[i];
			
			if(!_topicDic.TryGetValue(info.topicGroup, out list)) {
				list = new List<Info>();
				_topicDic[info.topicGroup] = list;
			}
			
			if (null == list)
			{
				Debug.Log("Group( {0} ) is null", info.topicGroup);
				continue;
			}
			
			var ret = list.Find(a => a != null && info.monsterId == a.monsterId);
			if(ret != null)
			{
				Debug.LogError("GachaTopicMonsterData: topicGroup {0} monsterId {1} is already", info.topicGroup, info.monsterId);
			}else{
				list.Add(info);
			}
		}
	}

	public static bool load()
	{
		DataCache.SaveData save;
		Data data = null;

		save = (DataCache.SaveData)DataCache.dataLoad(_filename, DataCache.TargetDir.LibraryCaches_e, 4194304);
		if (null == save)
		{
			return false;
		}

		if (save.version.Equals(_dataVersion))
		{
			data = DataCache.deserialize(save.data) as Data;
		}
		
		if (null == data)
		{
			return false;
		}

		InitData(data);
		return true;
	}

	public static bool loadAsync()
	{
		return DataCache.dataLoadAsync(_filename, DataCache.TargetDir.LibraryCaches_e, _stateObject);
	}
	
	public static int waitload()
	{
		DataCache.SaveData save;
		Data data = null;

		if (false == DataCache.waitLoadAsync(_stateObject))
		{
			return 0;
		}

		save = (DataCache.SaveData)DataCache.dataLoadAsyncEnd(_stateObject);
		if (null == save)
		{
			return -1;
		}

		if (save.version.Equals(_dataVersion))
		{
			data = DataCache.deserialize(save.data) as Data;
		}

		if (null == data)
		{
			return -1;
		}

		InitData(data);
		return 1;
	}

#if DEBUG || DEVELOPMENT_BUILD
	public static void BreakData(Dictionary<string, bool> checkList)
	{
		if( null == checkList || checkList.Count <= 0 || Debug.isDebugBuild == false )
		{
			return;
		}
		
		System.Random random = new System.Random();
		Info[] infos = GetAllGachaTopicMonster();
		Info info = null;
		
		int num = infos.Length;
		bool check = false;
		for( int i = 0; i < num;i++ )
		{
			info = infos[i];
			if( checkList.TryGetValue( "topicGroup", out check ) )
			{
				if( check ) { info.topicGroup = random.Next(0, 10000 ); }
			}
			if( checkList.TryGetValue( "monsterId", out check ) )
			{
				if( check ) { info.monsterId = (uint)random.Next(0, 10000 ); }
			}
			if( checkList.TryGetValue( "displaySec", out check ) )
			{
				if( check ) { info.displaySec = (uint)random.Next(0, 10000 ); }
			}
			if( checkList.TryGetValue( "bannerImageFile", out check ) )
			{
				if( check ) { info.bannerImageFile = null; }
			}
			if( checkList.TryGetValue( "sort", out check ) )
			{
				if( check ) { info.sort = (uint)random.Next(0, 10000 ); }
			}
			if( checkList.TryGetValue( "comment", out check ) )
			{
				if( check ) { info.comment = null; }
			}
		}
		
		Data data = new Data();
		data.gachaTopicMonsterList = infos;
		data.gachaTopicMonsterNum = num;
		
		_topicDic.Clear();
		addData(data);
	}
#endif
	
	public static void Apply(string json)
	{
		Data data = JsonMapper.ToObject<Data>(json);
		if(data != null && data.gachaTopicMonsterList != null)
		{
			InitData(data);
		}
	}
	
	public static string ToJson()
	{
		if(_topicDic == null){
			return string.Empty;
		}
		
		Data data = new Data();
		
		data.gachaTopicMonsterList = GetAllGachaTopicMonster();
		data.gachaTopicMonsterNum = data.gachaTopicMonsterList.Length;
		return data.ToJson();
	}
}
