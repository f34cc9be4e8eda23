/*
 * Caches the team skill trigger conditions in memory, keyed by teamId. Data comes from a server
 * response, from the local cache file read synchronously or in the background, or from JSON. Each
 * path ends in InitData, which fills the dictionary and rebuilds skillNodeList, a tree of the
 * condition types sorted in descending order. GetTeamSkillId checks a team's five types against
 * every condition, and the lookups return null or empty results until InitData has run.
 */
using System;
using System.Collections.Generic;
using LitJson;
using ObneRix.DataStream.ServerData;

/// <summary>
/// チーム(スキル)発動条件のマスタデータを扱うクラス
/// </summary>
public class TeamSkillConditionData : DataCache
{
	/// <summary>
	/// Node of the type tree: nextNode maps a type value to the index of the child node in
	/// skillNodeList, and skillIdList holds the skills whose sorted five-type path ends at this
	/// node.
	/// </summary>
	public class SkillNode
	{
		public int								a;					// 使用してない
		public List <int>						skillIdList = new List <int>();
		public Dictionary<int, int>					nextNode = new Dictionary<int, int>();
	}

	//-------------------------

	/// <summary>
	/// getTeamSkillConditionList API名
	/// </summary>
	public const string apiName = "GetTeamSkillConditionList";

	/// <summary>
	/// Number of type slots in each condition; GetTeamSkillId also requires at least this many team
	/// entries.
	/// </summary>
	public const int TYPE_MAX = 5;

	//-------------------------

	private const string _filename = "TeamSkillConditionList.dat";
	/// <summary>
	/// Version written to the cache file; load and waitload ignore a cache whose version differs.
	/// </summary>
	private const string _dataVersion = "0.6.3";
	/// <summary>
	/// Version from the data last passed to InitData, exposed through Version.
	/// </summary>
	private static string _version = string.Empty;

	private static Dictionary <int, Info> _data = new Dictionary<int, Info>();

	/// <summary>
	/// Holds the background load started by loadAsync until waitload collects it, so loadAsync must
	/// be called first.
	/// </summary>
	private static AsyncState _stateObject = new AsyncState();


	/// <summary>
	/// Index 0 is always the root; CreateTypeTree clears and refills the list each time InitData
	/// runs.
	/// </summary>
	public static List<SkillNode> skillNodeList = new List<SkillNode>();


	/// <summary>
	/// 指定したIDのスキル発動条件を返す
	/// </summary>
	/// <param name="teamSkillId">The team skill identifier.</param>
	public static	Info	GetTeamSkillConditionInfo (int teamSkillId)
	{
		Info result = null;

		if( _data.ContainsKey(teamSkillId) == true)		result = _data[teamSkillId];

		return result;
	}

	/// <summary>
	/// マスタデータ内のすべてのチームスキル（名前を除く）を返す。
	/// </summary>
	/// <returns>マスタデータ内のチームスキル</returns>
	public static	Info[]	GetAllTeamSkill ()
	{
		Dictionary<int, Info>.ValueCollection collection = _data.Values;
		Info[] results = new Info[collection.Count];
		collection.CopyTo(results, 0);

		return results;
	}

	/// <summary>
	/// チームの属性からチームスキルIDを割り出す
	/// </summary>
	/// <param name="typeList">チームの属性。この場合タイプ</param>
	public static int	[] GetTeamSkillId (int [] typeList)
	{
		// Bit k set means typeList[k] has already satisfied a slot of the current condition and
		// cannot satisfy another one.
		int j = 0;// 配列(チェック用)
		int efficient = 0; // 占める枠(スキルを満たしている属性の数)
		// このスキルで達成されているかどうか
		bool result = false;

		List <int> skillIdList = new List<int>(); // チームスキルIDのリスト

		// typeList の要素が TYPE_MAXに満たない場合はチームスキルが無いので早期リターン
		if( typeList.Length < TYPE_MAX) return skillIdList.ToArray();

		// マスタデータの条件に合致した数を取得。
		foreach( var info in _data.Values )
		{
			j = 0;// 配列(チェック用)
			efficient = 0; // 占める枠(スキルを満たしている属性の数)

			// A condition matches when each of its five slots is either 0 or equal to a distinct
			// team type. For example, condition [3,3,0,0,0] against team [3,5,3,1,2]: slot 0 takes
			// k=0 (j=1), slot 1 skips k=0 and takes k=2 (j=5), and the zeros count directly, so
			// efficient reaches 5.
			int [] teamSkillConditionTypeList = new int [TYPE_MAX];

			teamSkillConditionTypeList [0] = info.monsterTypeCategoryId1;
			teamSkillConditionTypeList [1] = info.monsterTypeCategoryId2;
			teamSkillConditionTypeList [2] = info.monsterTypeCategoryId3;
			teamSkillConditionTypeList [3] = info.monsterTypeCategoryId4;
			teamSkillConditionTypeList [4] = info.monsterTypeCategoryId5;

			for (int i = 0; i < TYPE_MAX; i++)
			{
				for (int k = 0; k < TYPE_MAX; k++)
				{
					// Reset for each team entry tried, so it reports only whether the current slot
					// found a match.
					result = false;

					// 条件が0の枠は常に一致になる
					if( teamSkillConditionTypeList [i] == 0 )
					{
						// A 0 slot is satisfied without setting a bit, so it never uses up a team
						// entry.
						efficient++;
						result = true;
						break;
					}

					// bitが0 = typeList [k] がまだ使われていない
					// 条件に含まれるか
					if( ((j >> k) & 1) == 0 &&
					      teamSkillConditionTypeList [i] == typeList [k] ){
			
						j += 1 << k;
						efficient++;
						result = true;
						break;
					}
				}// end for

				// The first unmatched slot stops the check with efficient below TYPE_MAX; with
				// team [3,5,1,1,2], slot 1 of the example finds no second 3.
				if( result == false) break; // 見つからなかった	
			}//end for

			// 見つかった
			if( efficient >= TYPE_MAX)
			{
				// IDのチェック
				if( ! skillIdList.Contains(info.skillId) ) skillIdList.Add(info.skillId);
			}

		}//end foreach

		return skillIdList.ToArray();

	}// end method


	/// <summary>
	/// チームスキル発動条件データを初期化する
	/// </summary>
	/// <param name="data">チーム発動スキル条件データ</param>
	/// <param name="bSave">ローカルキャッシュに保存するならtrue.</param>
	public static void InitData(Data data, bool bSave = true)
	{
		// The rest of the method uses the converted object, and that object is also what gets
		// written to the cache.
		data = data.ConvertDeflate <Data>();

		_version = data.version;

		_data.Clear();

		foreach(Info info in data.conditionList)
		{
			// If a teamId is repeated, the first entry is kept and the later ones are logged and
			// skipped.
			if (_data.ContainsKey(info.teamId) == true)
			{
				Debug.LogError("AvatarData: teamId " + info.teamId + " is already");
				continue;
			}
			_data.Add(info.teamId, info);
		}

		// Runs after _data is filled, because the tree is built only from the dictionary's values.
		CreateTypeTree();

		if (bSave == true)
		{
			// load and waitload pass false, so data just read from the cache is not written back.
			dataSave(_filename, _dataVersion, data, DataCache.TargetDir.LibraryCaches_e, false);
		}
	}

	/// <summary>
	/// チームスキル発動条件のタイプを降順に並べた木構造を構築する。
	/// 最終ノードに該当するスキルIDを持たせる。
	/// </summary>
	private static	void	CreateTypeTree ()
	{
		if(_data == null)	return;

		skillNodeList.Clear();

		// 状態0
		skillNodeList.Add(new SkillNode());

		foreach( var info in _data.Values )
		{
			// Sorting in descending order makes the path independent of slot order: [0,2,5,0,2]
			// becomes [5,2,2,0,0], giving the path root, 5, 2, 2, 0, 0, and zero slots are edges
			// like any other type.
			int [] tempList = new int[TYPE_MAX];

			tempList [0] = info.monsterTypeCategoryId1;
			tempList [1] = info.monsterTypeCategoryId2;
			tempList [2] = info.monsterTypeCategoryId3;
			tempList [3] = info.monsterTypeCategoryId4;
			tempList [4] = info.monsterTypeCategoryId5;
			
			// マスタの並びを変えても大丈夫なようにしておく
			Array.Sort(tempList);
			Array.Reverse(tempList);

			SkillNode currentNode = skillNodeList [0];

			for (int typeListIndex = 0; typeListIndex < tempList.Length; typeListIndex++)
			{
				if( !currentNode.nextNode.ContainsKey ( tempList [typeListIndex] ))
				{
					// A new child takes the next free index, then its node is appended, so the
					// stored index always points at that node.
					currentNode.nextNode[tempList[typeListIndex]]
						= skillNodeList.Count;

					skillNodeList.Add(new SkillNode());
				}

				if( typeListIndex < tempList.Length )
				{
					currentNode = skillNodeList [ currentNode.nextNode[tempList [typeListIndex]]];
				}
			}

			// Conditions with the same sorted types end at the same node, which collects their
			// distinct skill ids.
			if( ! currentNode.skillIdList.Contains(info.skillId))
					currentNode.skillIdList.Add(info.skillId);

		}

	}


	/// <summary>
	/// ローカルキャッシュからチームスキル発動条件のデータをロードする。
	/// </summary>
	public static bool load()
	{ 
		SaveData	saveData	= dataLoad(_filename, DataCache.TargetDir.LibraryCaches_e, 4194304);

		if (saveData == null)	return false;
		
		bool	bSave	= false;

		Data	data	= null;

		// A missing or mismatched version leaves data null, and the method returns false without
		// touching the cached state.
		if (saveData.version.Equals(_dataVersion) == true)
		{
			data	= deserialize(saveData.data) as Data;
		}
		if (data == null)	return false;

		InitData(data, bSave);

		return true;
	}

	/// <summary>
	/// ローカルキャッシュからのチームスキル発動条件データの読み込みをバックグラウンドで実行する。
	/// </summary>
	public static bool loadAsync()
	{ 
		return dataLoadAsync(_filename, DataCache.TargetDir.LibraryCaches_e, _stateObject);
	}

	/// <summary>
	/// ローカルキャッシュからのチームスキル発動条件データの読み込みをバックグラウンドで実行し、完了を待つ。
	/// </summary>
	public static int waitload()
	{ 
		// Returns 0 when waitLoadAsync reports false, -1 when the load gives no data, a different
		// version or data that does not deserialize, and 1 after InitData.
		if (waitLoadAsync(_stateObject) == false)	return 0;
		
		bool		bSave	= false;

		SaveData	saveData	= dataLoadAsyncEnd(_stateObject);
		if (saveData == null)	return -1;

		Data		data		= null;

		if (saveData.version.Equals(_dataVersion) == true)
		{	data	= deserialize(saveData.data) as Data;	}
		if (data == null)	return -1;

		InitData(data, bSave);

		return 1;
	}

	//-------

	/// <summary>
	/// 通信エラー確認用。指定した項目の値を書き換える（デバッグビルドのみ）。
	/// </summary>
	public static void BreakData(System.Collections.Generic.Dictionary<string, bool> checkList)
	{
		if (checkList == null || checkList.Count <= 0)	return;

		if (_data == null)	return;

		// Runs only in debug builds, and only when there are keys to apply and data to change.
		if (Debug.isDebugBuild == false)	return;
		
		// The array holds the same Info objects that are in _data, so the assignments below change
		// the stored entries themselves.
		Info[] infos = GetAllTeamSkill();
		if (infos == null)	return;

		bool	value	= false;

		System.Random	rnd		= new System.Random();

		int	listNum	= infos.Length;
		for (int i = 0; i < listNum; i++)
		{
			if (checkList.TryGetValue("teamId", out value) == true)
			{
				// listNum + i gives each entry a distinct new teamId that is at least the entry
				// count.
				if (value == true)	{	infos[i].teamId					= listNum + i;	}
			}

			if (checkList.TryGetValue("skillId", out value) == true)
			{
				// For each key set to true in checkList, that field gets a random value from 0 to
				// 9999 in every entry; keys that are missing or false leave the field as it is.
				if (value == true)	{	infos[i].skillId				= rnd.Next(0, 10000);	}
			}

			if (checkList.TryGetValue("monsterTypeCategoryId1", out value) == true)
			{
				if (value == true)	{	infos[i].monsterTypeCategoryId1	= rnd.Next(0, 10000);	}
			}

			if (checkList.TryGetValue("monsterTypeCategoryId2", out value) == true)
			{
				if (value == true)	{	infos[i].monsterTypeCategoryId2	= rnd.Next(0, 10000);	}
			}

			if (checkList.TryGetValue("monsterTypeCategoryId3", out value) == true)
			{
				if (value == true)	{	infos[i].monsterTypeCategoryId3	= rnd.Next(0, 10000);	}
			}

			if (checkList.TryGetValue("monsterTypeCategoryId4", out value) == true)
			{
				if (value == true)	{	infos[i].monsterTypeCategoryId4	= rnd.Next(0, 10000);	}
			}

			if (checkList.TryGetValue("monsterTypeCategoryId5", out value) == true)
			{
				if (value == true)	{	infos[i].monsterTypeCategoryId5	= rnd.Next(0, 10000);	}
			}

		}
		
		// Rebuilds the dictionary under the possibly changed teamIds; a repeated id keeps the
		// first entry and skips the rest without logging.
		_data.Clear();

		foreach(Info info in infos)
		{
			if (_data.ContainsKey(info.teamId) == true)	continue;
			
			_data.Add(info.teamId, info);

		}
	}

	/// <summary>
	/// Applys the string.通信エラー再現用。
	/// </summary>
	/// <param name="json">Json.</param>
	public static void Apply(string json)
	{
		Data data = JsonMapper.ToObject <Data> (json);
		// JSON without a condition list is ignored and the current data is kept; otherwise the
		// parsed data replaces it without being saved to the cache.
		if (data == null || data.conditionList == null) return;
		
		InitData(data, false);
	}


	/// <summary>
	/// 通信エラー再現用 Json化
	/// </summary>
	public static string ToJson()
	{
		// Returns an empty string when nothing is loaded; otherwise it returns the entries in a
		// Data object with the count set to the number of entries.
		if (_data == null || _data.Count <= 0)
		{
		    return string.Empty;
		}
		
		Data data				= new Data();
		
		int	listNum				= _data.Count;
		
		data.conditionNum		= listNum;

		data.conditionList		= new Info[listNum];
		
		Dictionary<int, Info>.ValueCollection collection = _data.Values;

		collection.CopyTo (data.conditionList, 0);
		
		return JsonMapper.ToJson (data);
	}

	/// <summary>
	/// チームスキル発動条件の数を返す
	/// </summary>
	public static int GetTeamSkillIDCount()
	{
		return _data.Count;
	}

	/// <summary>
	/// データのバージョン
	/// </summary>
	public static string Version
	{
		get { return _version; }
	}

	//----------------

	[Serializable]
	public class Info
	{
		/// <summary>
		/// チームスキルID
		/// </summary>
		public int					teamId;

		//-----

		/// <summary>
		/// 発動条件を満たしたときに発動するスキルのID
		/// </summary>
		public int					skillId;
				
		/// <summary>
		/// The five condition type slots; 0 in a slot matches any team type in GetTeamSkillId.
		/// </summary>
		public int					monsterTypeCategoryId1;
		public int					monsterTypeCategoryId2;
		public int					monsterTypeCategoryId3;
		public int					monsterTypeCategoryId4;
		public int					monsterTypeCategoryId5;

		public string				questId;
		public string				missionId;
	}

	[Serializable]
	public class Data : MasterDataBase
	{
		public int					conditionNum;
		public Info[]				conditionList;

		public	Data() {}
		/// <summary>
		/// Serialization constructor, which hands the stored values to MasterDataBase.
		/// </summary>
		public	Data(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
				 : base(info, context) {}
	}
}
