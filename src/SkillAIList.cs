/*
 * Holds a static table of skill AI entries keyed by id. The table is filled by InitData from a
 * list, from the local cache file (load, or loadAsync followed by polling waitload), or from JSON
 * through Apply, and ToJson writes it back out. InitData always seeds ids NORMAL_ID and PVP_ID
 * with fixed entries before adding loaded ones. The id and actId lookups return clones and fall
 * back to one default entry when nothing matches. GetAIDataByLottery filters an actId's entries by
 * HP percent or attack count, can narrow them to the lowest priority value, pads the total weight
 * up to 100 with a blank entry, and draws one entry by weight.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using ObneRix.DataStream.ServerData;

public class SkillAIList : DataCache
{
	public const int NORMAL_ID = 0;
	public const int PVP_ID = 200000000;
	public const string apiName = "GetSkillAIList";
	private const string _filename = "SkillBattle.dat";
	private const string _dataVersion = "0.6.3";

	/// <summary>
	/// Set only when InitData receives a non-null list after conversion, so it keeps its previous
	/// value otherwise.
	/// </summary>
	private static string _version = string.Empty;

	public static string Version
	{
		get
		{
			return _version;
		}
	}

	[Serializable]
	public class Info : Lib.SerializationBase
	{
		public int id;
		public string actId;
		public int type;
		public int max;
		public int min;
		public int skillId;
		public int weight;
		public string exParam_1;
		public int exTurn_1;
		public int priority;

		public Info() { }

		public Info(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Builds a blank entry whose fields are all -1 or empty and that carries only a weight;
		/// GetAIDataByLottery adds one to pad a draw whose weights total under 100.
		/// </summary>
		public Info(int w)
		{
			id = -1;
			actId = string.Empty;
			type = -1;
			max = -1;
			min = -1;
			skillId = -1;
			weight = w;
			exParam_1 = string.Empty;
			exTurn_1 = 0;
			priority = 0;
		}

		protected override void Initialize()
		{

		}

		/// <summary>
		/// If actId arrives as an Int32, it is stored as that number's decimal string; any other
		/// entry passed here is ignored.
		/// </summary>
		protected override void unknownField(SerializationEntry entry)
		{
			if (entry.Name == "actId")
			{
				if (entry.ObjectType == typeof(Int32))
				{
					actId = entry.Value.ToString();
				}
			}
		}

		/// <summary>
		/// This is a shallow copy, but every field is a value type or a string, so changing the
		/// copy never changes the stored entry.
		/// </summary>
		public Info Clone()
		{
			return MemberwiseClone() as Info;
		}
	}

	public class Type
	{
		public const int PREEMPTIVE_ATK = 1;//先制攻撃
		public const int PERCENTAGE_RANGE_HP = 2;//残RHP割合
		public const int NUM_RANGE_ATK = 3;//攻撃回数
	}

	[Serializable]
	public class List : MasterDataBase
	{
		public int skillAINum;
		public Info[] skillAIList;

		public List() { }

		public List(SerializationInfo info, StreamingContext context) : base(info, context){}
	}

	/// <summary>
	/// Keyed by Info.id after InitData, which means the two fixed entries are always present;
	/// BreakData rebuilds it keyed by skillId instead.
	/// </summary>
	private static Dictionary<int, Info> _list = new Dictionary<int, Info>();

	public static int Length
	{
		get
		{
			return _list.Count;
		}
	}

	/// <summary>
	/// Returns the stored objects themselves, not clones, so writing to them changes the table,
	/// which BreakData relies on.
	/// </summary>
	public static Info[] GetAllAIData()
	{
		var keyValues = _list.Values;
		var data = new Info[keyValues.Count];
		keyValues.CopyTo(data, 0);
		return data;
	}

	public static Info[] GetAIDataByActID(string actId)
	{
		List<Info> infoList = new List<Info>();

		foreach (Info info in _list.Values)
		{
			if (info.actId == actId)
			{
				infoList.Add(info.Clone());
			}
		}
		// The result is never empty: if nothing matches, it is a single default entry (HP 0 to
		// 100, weight 100).
		if (infoList.Count == 0)
		{
			infoList.Add(CreateDummyInfo());
		}

		return infoList.ToArray();
	}

	public static Info GetAIDataByID(int id)
	{
		if (!_list.ContainsKey(id))
		{
			return CreateDummyInfo();
		}

		return _list[id].Clone();
	}

	public static Info[] GetAIDataIgnorePreemptive(string actId)
	{
		List<Info> infoList = new List<Info>();

		foreach (Info info in _list.Values)
		{
			// Same as GetAIDataByActID, except that preemptive-attack entries are left out of the
			// candidates.
			if (info.actId == actId && info.type != Type.PREEMPTIVE_ATK)
			{
				infoList.Add(info.Clone());
			}
		}
		if (infoList.Count == 0)
		{
			infoList.Add(CreateDummyInfo());
		}

		return infoList.ToArray();
	}

	public static Info GetAIDataForDebug(string group)
	{
		Info[] infoList = GetAIDataByActID(group);
		if (infoList == null)
		{
			return null;
		}

		// No seed is passed, so the global Unity random state is not reset here.
		Info returnInfo = LotteryByWeight(infoList);

		return returnInfo;
	}

	/// <summary>
	/// ActIdに存在するスキルAIのリストをMonsterModelと攻撃回数で渡されたものと比較し、条件を満たす倍率の情報をランダムに返す
	/// <para> model		: バトル中のモンスターのモデル </para>
	/// <para> atkNum		: 攻撃回数 </para>
	/// <para> usePriority	: 攻撃の優先度を利用するか　デフォルトはfalse </para>
	/// <para> usePriority=falseの場合				：条件に合ったものを全部持ったリストから乱数で持ってくる </para>
	/// <para> usePriority=trueの場合				：条件に合ったものの中から最小のpriority値を持ったスキルAIのリストをつくる </para>
	/// <para> 							:それらから乱数で持ってくる </para>
	/// </summary>
	public static Info GetAIDataByLottery(string actId, MonsterModel model, int atkNum, bool usePriority = false, int seed = -1)
	{
		// If actId has no non-preemptive entries, the default entry becomes the only candidate,
		// and its 0 to 100 HP range matches any HP percent.
		Info[] infoList = GetAIDataIgnorePreemptive(actId);
		if (infoList == null)
		{
			return null;
		}

		List<Info> preLotList = new List<Info>(); //抽選に使用するリスト
		List<Info> priorityList = new List<Info>(); //usePriorityがtrueの場合に利用
		List<Info> calcList = null;

		Info returnInfo = null;
		Info tempInfo = null;

		int infoCount = infoList.Length;
		int weightNude = 0; //重みの空き具合

		int val = 0;

		for (int i = 0; i < infoCount; i++)
		{
			tempInfo = infoList[i];

			val = 0; //評価値

			// Type 2 compares the HP percent, truncated: OriginalHP 350 with MaxHP 1000 gives 35.
			// Type 3 compares atkNum. Any other type keeps val at 0, so it passes only when min <=
			// 0 <= max.
			switch (tempInfo.type) //条件ごとに今どれだけ離れているかを算出 < 満たしていればこのルーチンで傾ける < 満たしていなければ値をはみ出ているかどうか
			{
				case 2:     //残HPを用いる場合
					val = (int)((float)model.OriginalHP/(float)model.MaxHP*100.0f);
					break;
				case 3:     //攻撃回数を用いる場合
					val = atkNum;
					break;
				default:    //例外は処理しない
					break;
			}

			// Both bounds are inclusive: an entry with min 0 and max 10 accepts 10 but rejects 11.
			if (tempInfo.min <= val && tempInfo.max >= val) //該当値より倍率が大きい物をリストに格納
			{
				preLotList.Add(tempInfo);
			}

		}

		// Callers must handle null here, which happens when no candidate's range contains its
		// value.
		if (preLotList.Count == 0)
		{
			return null;
		}

		int priorityTarget;

		// Takes two passes: the first finds the smallest priority value and the second keeps every
		// entry with that value. For priorities 2, 1, 1, the two entries with priority 1 are kept.
		if (usePriority) //優先度を用いる場合は値が最も低い (＝優先度が高い) ものを持っていき、それから乱数で持ってこれるようにする
		{
			infoCount = preLotList.Count;
			priorityTarget = preLotList[0].priority;

			for (int i = 1; i < infoCount; i++)
			{
				tempInfo = preLotList[i];
				if (priorityTarget > tempInfo.priority)
				{
					priorityTarget = tempInfo.priority;
				}
			}

			for (int i = 0; i < infoCount; i++)
			{
				tempInfo = preLotList[i];
				if (tempInfo.priority == priorityTarget)
				{
					priorityList.Add(tempInfo);
				}
			}
		}

		// calcList refers to the chosen list itself, so the padding entry added below goes into
		// that list.
		calcList = usePriority ? priorityList : preLotList;

		foreach (Info info in calcList)
		{
			weightNude += info.weight;
		}

		// If the weights are 40 and 30, the total is 70, so a blank entry of weight 30 is added;
		// when it wins, the caller gets skillId -1. A total of 100 or more gets no padding.
		if (weightNude < 100)  //重みの合計が100未満であることが確定した場合, 倍率1倍の物を抽選に加えて減らす(プラスする)
		{
			calcList.Add(new Info(100 - weightNude));
		}

		returnInfo = LotteryByWeight(calcList.ToArray(), seed);

		return returnInfo;
	}

	/// <summary>
	/// Draws a ticket and walks the entries, subtracting each weight until an entry's weight
	/// reaches the remaining ticket. With weights 40, 30, 30, ticket 55 passes the first entry (55
	/// - 40 = 15), and the second entry (30 &gt;= 15) is returned.
	/// </summary>
	private static Info LotteryByWeight(Info[] infoList, int seed = -1)
	{
		int i;
		int infoCount = infoList.Length;
		int tickets = 0;
		int maxTickets = 0;
		Info returnInfo = null;

		foreach (var info in infoList)
		{
			maxTickets += info.weight;
		}

        // A non-negative seed resets Unity's global random state, which makes the draw repeatable
        // and also affects every other user of UnityEngine.Random.
        if (seed >= 0) UnityEngine.Random.seed = seed;
		// The int overload excludes the upper bound, so the ticket lies in 1..maxTickets-1 when
		// maxTickets is above 1.
		tickets = UnityEngine.Random.Range(1, maxTickets);

		for (i = 0; i < infoCount; i++)
		{
			if (infoList[i].weight < tickets)
			{
				tickets -= infoList[i].weight;
			}
			else
			{
				returnInfo = infoList[i];
				break;
			}
		}

		return returnInfo;
	}

	public static void InitData(List list, bool bSave = true)
	{
		// The data is marked valid before conversion, so IsValidData is true even when the
		// conversion yields null.
		_validData = true;

		list = list.ConvertDeflate<List>();

		if (list == null)
		{
			_list.Clear();

			_list.Add(NORMAL_ID, CreateDummyInfo());
			_list.Add(PVP_ID, CreatePvPInfo());

			return;
		}

		_version = list.version;
		_list.Clear();

		_list.Add(NORMAL_ID, CreateDummyInfo());
		_list.Add(PVP_ID, CreatePvPInfo());

		foreach (Info info in list.skillAIList)
		{
			// Any loaded entry whose id is already present is logged and skipped. This covers ids
			// 0 and PVP_ID, so the fixed entries always win, as does the first of any repeated id.
			if (_list.ContainsKey(info.id))
			{
				Debug.LogError("SkillAIList: id " + info.id + " is already");
				continue;
			}

			_list.Add(info.id, info);
		}

		if (bSave)
		{
			// The cache is saved under _dataVersion, and load and waitload accept a cached file
			// only if its version matches this one.
			dataSave(_filename, _dataVersion, list, TargetDir.LibraryCaches_e, false);
		}
	}

	/// <summary>
	/// Returns false if the file is missing, its version differs from _dataVersion, or
	/// deserialization fails. It passes false for saving so that InitData does not rewrite the
	/// cache it just read.
	/// </summary>
	public static bool load()
	{
		SaveData save = dataLoad(_filename, TargetDir.LibraryCaches_e, 4194304);
		if (save == null)
		{
			return false;
		}

		List list = null;
		bool isLocalSave = false;

		// ファイルバージョンが一致する場合のみローカルデータを使用
		if (save.version.Equals(_dataVersion))
		{
			list = DataCache.deserialize(save.data) as List;
		}

		// 読み込み失敗
		if (list == null)
		{
			return false;
		}

		// 初期化
		InitData(list, isLocalSave);

		return true;
	}

	static private AsyncState _stateObject = new AsyncState();

	/// <summary>
	/// Starts reading the cache into _stateObject; waitload must then be polled with the same
	/// shared state until it stops returning 0.
	/// </summary>
	public static bool loadAsync()
	{
		return dataLoadAsync(_filename, TargetDir.LibraryCaches_e, _stateObject);
	}

	// -1:Error or EOF, 0:Now Loading, 1:OK.
	public static int waitload()
	{
		// Returns 0 while the read is still in progress. Once it finishes, the same version and
		// deserialization checks as load decide between -1 and 1.
		if (waitLoadAsync(_stateObject) == false)
		{
			return 0;
		}

		DataCache.SaveData save = dataLoadAsyncEnd(_stateObject);
		if (save == null)
		{
			return -1;
		}

		List list = null;
		bool isLocalSave = false;

		// ファイルバージョンが一致する場合のみローカルデータを使用
		if (save.version.Equals(_dataVersion))
		{
			list = DataCache.deserialize(save.data) as List;
		}

		// 読み込み失敗
		if (list == null)
		{
			return -1;
		}

		// 初期化
		InitData(list, isLocalSave);

		return 1;
	}

	/// <summary>
	/// デバッグ用に無理矢理データ改変
	/// </summary>
	/// <param name="checkList">項目名と改変するかどうか</param>
	public static void BreakData(Dictionary<string, bool> checkList)
	{
		// Nothing changes unless checkList has entries and this is a debug build.
		if (checkList == null) return;
		if (checkList.Count <= 0) return;

		if (!Debug.isDebugBuild) return;

		System.Random rand = new System.Random();

		Info[] infoArray = GetAllAIData();
		Info info;
		int count = infoArray.Length;

		bool doFlag = false;

		int i;
		for (i = 0; i < count; i++)
		{
			info = infoArray[i];

			// Each key that is present and true replaces that field with a random value in
			// -10000..9999. The stored entries are changed in place because GetAllAIData returns
			// them directly.
			if (checkList.TryGetValue("id", out doFlag))
			{
				if (doFlag)
				{
					info.id = rand.Next(-10000, 10000);
				}
			}
			if (checkList.TryGetValue("act_Id", out doFlag))
			{
				if (doFlag)
				{
					info.actId = rand.Next(-10000, 10000).ToString();
				}
			}
			if (checkList.TryGetValue("type", out doFlag))
			{
				if (doFlag)
				{
					info.type = rand.Next(-10000, 10000);
				}
			}
			if (checkList.TryGetValue("max", out doFlag))
			{
				if (doFlag)
				{
					info.max = rand.Next(-10000, 10000);
				}
			}
			if (checkList.TryGetValue("min", out doFlag))
			{
				if (doFlag)
				{
					info.min = rand.Next(-10000, 10000);
				}
			}
			if (checkList.TryGetValue("skillId", out doFlag))
			{
				if (doFlag)
				{
					info.skillId = rand.Next(-10000, 10000);
				}
			}
			if (checkList.TryGetValue("weight", out doFlag))
			{
				if (doFlag)
				{
					info.weight = rand.Next(-10000, 10000);
				}
			}
		}

		List tempList = new List();
		tempList.skillAIList = infoArray;
		tempList.skillAINum = count;

		// The table is rebuilt keyed by skillId, and only the first entry for each skillId is
		// kept. The two fixed entries are not re-added under their own ids.
		_list.Clear();
		foreach (Info reInfo in tempList.skillAIList)
		{
			if (!_list.ContainsKey(reInfo.skillId))
			{
				_list.Add(reInfo.skillId, reInfo);
			}
		}
	}

	public static void Apply(string json)
	{
		// JSON that parses to null, or that lacks skillAIList, leaves the table unchanged. Valid
		// input is applied without writing the cache.
		List list = LitJson.JsonMapper.ToObject<List>(json);
		if (list != null && list.skillAIList != null)
		{
			InitData(list, false);
		}
	}

	public static string ToJson()
	{
		if (_list == null)
		{
			return string.Empty;
		}

		// The snapshot includes the two fixed entries, so applying it again with Apply logs their
		// ids as duplicates and skips them.
		List list = new List();
		list.skillAIList = GetAllAIData();
		list.skillAINum = list.skillAIList.Length;

		return LitJson.JsonMapper.ToJson(list);
	}

	private static bool _validData = false;
	public static bool IsValidData
	{
		get
		{
			// True once InitData has run, or whenever the table has any entries.
			return _validData || (_list != null && 0 < _list.Count);
		}
	}

	/// <summary>
	/// Fallback entry covering HP 0 to 100 with weight 100. When it is the only candidate in a
	/// draw, every ticket selects it.
	/// </summary>
	private static Info CreateDummyInfo()
	{
		Info dmyInfo = new Info();

		dmyInfo.id = 0;
		dmyInfo.actId = string.Empty;
		dmyInfo.type = Type.PERCENTAGE_RANGE_HP;
		dmyInfo.max = 100;
		dmyInfo.min = 0;
		dmyInfo.skillId = 0;
		dmyInfo.weight = 100;
		dmyInfo.exParam_1 = string.Empty;
		dmyInfo.exTurn_1 = 0;
		dmyInfo.priority = 1;

		return dmyInfo;
	}

	/// <summary>
	/// The same as the default entry except for its id, PVP_ID, and its skillId of -1.
	/// </summary>
	private static Info CreatePvPInfo()
	{
		Info pvpInfo = new Info();

		pvpInfo.id = PVP_ID;
		pvpInfo.actId = string.Empty;
		pvpInfo.type = Type.PERCENTAGE_RANGE_HP;
		pvpInfo.max = 100;
		pvpInfo.min = 0;
		pvpInfo.skillId = -1;
		pvpInfo.weight = 100;
		pvpInfo.exParam_1 = string.Empty;
		pvpInfo.exTurn_1 = 0;
		pvpInfo.priority = 1;

		return pvpInfo;
	}

	/// <summary>
	/// Five sample HP entries whose weights total exactly 100 (40+30+20+5+5), so a draw over them
	/// needs no padding. Three of the entries match only at HP 0 to 10.
	/// </summary>
	private static Info[] CreateDummy()
	{
		Info[] dummyList = new Info[5];

		dummyList[0] = new Info();
		dummyList[0].id = 1;
		dummyList[0].actId = string.Empty;
		dummyList[0].type = Type.PERCENTAGE_RANGE_HP;
		dummyList[0].max = 100;
		dummyList[0].min = 0;
		dummyList[0].skillId = 0;
		dummyList[0].weight = 40;
		dummyList[0].exParam_1 = string.Empty;
		dummyList[0].exTurn_1 = 0;
		dummyList[0].priority = 1;

		dummyList[1] = new Info();
		dummyList[1].id = 2;
		dummyList[1].actId = string.Empty;
		dummyList[1].type = Type.PERCENTAGE_RANGE_HP;
		dummyList[1].max = 100;
		dummyList[1].min = 50;
		dummyList[1].skillId = 1;
		dummyList[1].weight = 30;
		dummyList[1].exParam_1 = string.Empty;
		dummyList[1].exTurn_1 = 0;
		dummyList[1].priority = 1;

		dummyList[2] = new Info();
		dummyList[2].id = 3;
		dummyList[2].actId = string.Empty;
		dummyList[2].type = Type.PERCENTAGE_RANGE_HP;
		dummyList[2].max = 10;
		dummyList[2].min = 0;
		dummyList[2].skillId = 6;
		dummyList[2].weight = 20;
		dummyList[2].exParam_1 = string.Empty;
		dummyList[2].exTurn_1 = 0;
		dummyList[2].priority = 1;

		dummyList[3] = new Info();
		dummyList[3].id = 4;
		dummyList[3].actId = string.Empty;
		dummyList[3].type = Type.PERCENTAGE_RANGE_HP;
		dummyList[3].max = 10;
		dummyList[3].min = 0;
		dummyList[3].skillId = 71;
		dummyList[3].weight = 5;
		dummyList[3].exParam_1 = string.Empty;
		dummyList[3].exTurn_1 = 0;
		dummyList[3].priority = 1;

		dummyList[4] = new Info();
		dummyList[4].id = 5;
		dummyList[4].actId = string.Empty;
		dummyList[4].type = Type.PERCENTAGE_RANGE_HP;
		dummyList[4].max = 10;
		dummyList[4].min = 0;
		dummyList[4].skillId = 180;
		dummyList[4].weight = 5;
		dummyList[4].exParam_1 = string.Empty;
		dummyList[4].exTurn_1 = 0;
		dummyList[4].priority = 1;

		return dummyList;
	}
}
