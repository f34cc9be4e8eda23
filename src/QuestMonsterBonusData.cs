/*
 * Caches quest monster bonus entries and answers which bonus currently applies to a monster.
 * InitData, fed by load, waitload or Apply, decodes each entry's battleStatusRate and stores
 * entries by bonusId in _data. It also indexes the entries whose questId is "@ALL@" by monsterId
 * in _specialAllInfoList. setQuestId builds the quest-specific index _currentInfoList from _data,
 * so it must run after data is loaded. Lookups try the quest-specific index first and fall back to
 * the all-quest index, returning the first entry whose date window contains the current time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using QuestElem;
using ObneRix;

/////////////////////////////////////////////////////////////////////////////////
// クエスト時、指定したモンスターへのボーナスデータ
//-------------------------------------------------------------------------------
public class QuestMonsterBonusData : DataCache {
	[System.Serializable]
	public class Info {
		public int        bonusId;
		public string     questId; //クエストのうち特定のクエストのみ指定する場合に使用する
		public uint       monsterId;
		public ObneRix.DateTime   startDate;
		public ObneRix.DateTime   endDate;
		public string     battleStatusRate;
		/// <summary>
		/// Filled from battleStatusRate by InitData unless the entry already carries it, as JSON
		/// given to Apply may.
		/// </summary>
		public Dictionary<string , float> battleStatusRateDict; //ステータスバトルレートデータ
	}

	[System.Serializable]
	public class Data : ObneRix.DataStream.ServerData.MasterDataBase{
		public int           bonusNum;
		public Info[]        bonusList;

		public Data(){}
		public Data(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context): base (info, context){

		}
	}

	//GetQuestMonsterBonusList
	public const string apiName = "GetQuestMonsterBonusList";

	//------------ ボーナスステータスレートキーの定義
	public const string BATTLE_STATUS_RATE_KEY_MAIN_ATK = "MAIN_ATK";
	public const string BATTLE_STATUS_RATE_KEY_MAIN_DEF = "MAIN_DEF";
	public const string BATTLE_STATUS_RATE_KEY_MAIN_HP  = "MAIN_HP";
	public const string BATTLE_STATUS_RATE_KEY_SUB_ATK  = "SUB_ATK";
	public const string BATTLE_STATUS_RATE_KEY_SUB_DEF  = "SUB_DEF";
	public const string BATTLE_STATUS_RATE_KEY_SUB_HP   = "SUB_HP";
	public const string BATTLE_STATUS_RATE_KEY_ATK      = "ATK";
	public const string BATTLE_STATUS_RATE_KEY_DEF      = "DEF";
	public const string BATTLE_STATUS_RATE_KEY_HP       = "HP";
	public const string BATTLE_STATUS_RATE_KEY_MAIN_PREFIX  = "MAIN_";
	public const string BATTLE_STATUS_RATE_KEY_SUB_PREFIX   = "SUB_";

	//------------ クエスト限定キー
	public const string SPECIAL_ALL_QUEST_RATE_KEY = "@ALL@";


	/// <summary>
	/// Version of the last data passed to InitData, exposed through Version.
	/// </summary>
	private static string _version = string.Empty;

	//--------------------------------------------- data private
	private const string _filename    = "QuestMonsterBonusList.dat";

	/// <summary>
	/// A cache file is read back only when its stored version equals this string.
	/// </summary>
	private const string _dataVersion = "0.15.15";

	/// <summary>
	/// All entries by bonusId; the source for setQuestId, GetAllInfoList and ToJson.
	/// </summary>
	private static Dictionary<int, Info>   _data = new Dictionary<int, Info>();
	/// <summary>
	/// Shared between loadAsync and waitload, so loadAsync must start the read before waitload is
	/// called.
	/// </summary>
	private static DataCache.AsyncState    _stateObject = new DataCache.AsyncState();

	//----------- クエスト情報でモンスターを引く{key=>MonsterId, value=>QuestMonsterBonusDataInfoList
	private static Dictionary<uint , List<Info>>   _currentInfoList = new Dictionary<uint , List<Info>>();
	private static Dictionary<uint , List<Info>>   _specialAllInfoList = new Dictionary<uint , List<Info>>();


 
	public static void InitData(Data data, bool bSave = true) {
		data = data.ConvertDeflate<Data>();
		_version = data.version;

		// All three indexes are cleared, so a selection made by setQuestId is lost and must be
		// made again after a reload.
		_currentInfoList.Clear();
		_specialAllInfoList.Clear();
		_data.Clear();

		foreach (Info info in data.bonusList) {

			//battleStatusRate 解析
			if(info.battleStatusRateDict == null) {
				// The raw string is decoded with '|' and '=' as separators, and its values are
				// turned into floats.
				Dictionary<string , string> tmpDict = CommonUtility.decodeGeneralStrOptionParam(info.battleStatusRate , '|' , '=');
				info.battleStatusRateDict = CommonUtility.dictionaryValueToFloat(tmpDict);
			}

			//----------
			if (_data.ContainsKey(info.bonusId)) {
				// The first entry with a given bonusId is kept; later duplicates are skipped and
				// also stay out of the all-quest index.
				Debug.LogError("QuestMonsterBonusData: bonusId "+info.bonusId+" is already");
				continue;
			}

			//登録
			_data.Add(info.bonusId, info);

			//データ化
			if(SPECIAL_ALL_QUEST_RATE_KEY.Equals(info.questId)) {
				List<Info> infoList = null;
				// Entries for the same monster collect in one list in input order, which is the
				// order getInfoFromMonsterId checks them in.
				if (!_specialAllInfoList.TryGetValue(info.monsterId, out infoList)) {
					infoList = new List<Info>();
				}
      
				infoList.Add(info);
        _specialAllInfoList[info.monsterId] = infoList;
			}

		}
 
		if (bSave) {
			// Only data passed in with bSave true is written; load, waitload and Apply pass false.
			dataSave(_filename, _dataVersion, data, TargetDir.LibraryCaches_e, false);
		}
	}

	public static Info[] GetAllInfoList() {
		Dictionary<int, Info>.ValueCollection values = _data.Values;
		// A new array is returned, so changing it does not alter _data, though the Info objects
		// are shared. Order follows the dictionary's enumeration.
		Info[] info = new Info[values.Count];
		values.CopyTo(info, 0);

		return info;
	}

 
	public static bool load() {
		DataCache.SaveData sd;
		Data data = null;

		sd = dataLoad(_filename, TargetDir.LibraryCaches_e, 4194304);
		if (sd == null) {
			return false;
		}

		bool bSave = false;

		// A version mismatch leaves data null, so the cached file is rejected and false is
		// returned.
		if (sd.version.Equals(_dataVersion)) {
			data = deserialize(sd.data) as Data;
		}
		if (data == null) {
			return false;
		}
 
		InitData(data, bSave);

		return true;
	}

	public static bool loadAsync() {
		return dataLoadAsync(_filename, TargetDir.LibraryCaches_e, _stateObject);
	}

	/// <summary>
	/// Returns 0 when waitLoadAsync reports false, -1 when the result is missing or has another
	/// version, and 1 once the data is installed.
	/// </summary>
	public static int waitload() {
		DataCache.SaveData sd;
		Data data = null;

		if (!waitLoadAsync(_stateObject)) {
			return 0;
		}

		sd = dataLoadAsyncEnd(_stateObject);
		if (sd == null) {
			return -1;
		}

		bool bSave = false;

		if (sd.version.Equals(_dataVersion)) {
			data = deserialize(sd.data) as Data;
		}
		if (data == null) {
			return -1;
		}

		InitData(data, bSave);  
      
    return 1;
	}

  //--------------------------------------------- interface
  // クエストをセットした時点でのモンスターに対してのボーナスデータ構築
	public static void setQuestId(string questId="") {
    // Appends to _currentInfoList without clearing it, so a second call without clearQuestId adds
    // the same entries again. Entries without a questId are skipped. An empty argument admits
    // every entry with a questId; otherwise only exact matches are admitted.
    foreach(KeyValuePair<int , QuestMonsterBonusData.Info> tmp in _data) {
       if(string.IsNullOrEmpty(tmp.Value.questId)) {
         continue;
       }
       //---------
       //指定無しか指定有りかで判定
       if(!string.IsNullOrEmpty(questId) && !tmp.Value.questId.Equals(questId)) {
         continue;
       }

       //クエスト情報を取得出来ない物は無視
       QuestData.Info questInfo = QuestData.getQuestInfo(tmp.Value.questId);
  		 // Entries whose quest cannot be found through QuestData are left out of the index.
  		 if (questInfo == null) {
  			continue;
  		 }

       //-------------------------------------------------
       //登録
       List<Info> infoList = null;
       if (!_currentInfoList.TryGetValue(tmp.Value.monsterId, out infoList)) {
	     infoList = new List<Info>();
  	   }
       infoList.Add(tmp.Value);

       _currentInfoList[tmp.Value.monsterId] = infoList;
    }
	}

	public static void clearQuestId() {
		_currentInfoList.Clear ();
	}

 
	//ボーナス情報を渡す
	public static Info GetMonsterBonusData(uint monsterId) {
		Info info = null;

    //普通にクエストを指定して引いて来る
		info = getInfoFromMonsterId(_currentInfoList , monsterId);
    // A quest-specific match hides any all-quest entry for the same monster.
    if(info != null) {
       return info;
    }

    //今やっているクエストが対象外だった場合、全部有効のボーナスを引く。
		info = getInfoFromMonsterId(_specialAllInfoList , monsterId);
    if(info != null) {
       return info;
    }

    return null;
	}

  //メインモンスターの攻撃力レートを返す
	public static float GetMainBattleStatusRate(uint monsterId) {
		Info info = null;

    //普通にクエストを指定して引いて来る
		info = getInfoFromMonsterId(_currentInfoList , monsterId , BATTLE_STATUS_RATE_KEY_MAIN_ATK);
    if(info != null) {
       return info.battleStatusRateDict[BATTLE_STATUS_RATE_KEY_MAIN_ATK];
    }

    //今やっているクエストが対象外だった場合、全部有効のボーナスを引く。
		info = getInfoFromMonsterId(_specialAllInfoList , monsterId , BATTLE_STATUS_RATE_KEY_MAIN_ATK);
    if(info != null) {
       return info.battleStatusRateDict[BATTLE_STATUS_RATE_KEY_MAIN_ATK];
    }

    return 0.0f;
	}


  //サブモンスターの攻撃力レートを返す
	public static float GetSubBattleStatusRate(uint monsterId) {
		Info info = null;

    //普通にクエストを指定して引いて来る
		info = getInfoFromMonsterId(_currentInfoList , monsterId , BATTLE_STATUS_RATE_KEY_SUB_ATK);
    if(info != null) {
       return info.battleStatusRateDict[BATTLE_STATUS_RATE_KEY_SUB_ATK];
    }

    //今やっているクエストが対象外だった場合、全部有効のボーナスを引く。
		info = getInfoFromMonsterId(_specialAllInfoList , monsterId , BATTLE_STATUS_RATE_KEY_SUB_ATK);
    if(info != null) {
       return info.battleStatusRateDict[BATTLE_STATUS_RATE_KEY_SUB_ATK];
    }

    return 0.0f;
	}



	//--------------------------------------------------------
  //internal
	//--------------------------------------------------------
  //monster idからリストを引いて、該当する（期間内の物を）引く
	public static Info getInfoFromMonsterId(Dictionary<uint , List<Info>> infoList , uint monsterId , string checkKey="") {
		List<QuestMonsterBonusData.Info> list = null;
		if (infoList.TryGetValue(monsterId, out list)) {
			if(list == null)  {
			   return null;
			}

			foreach(Info info in list) {
				if(info == null) {
				  continue;
				}

				//特定ボーナスキーを検査する場合、キーが無ければスキップ
				if(!string.IsNullOrEmpty(checkKey) && !info.battleStatusRateDict.ContainsKey(checkKey)) {
				  continue;
				}

				//時間指定
				System.DateTime now = ObneRix.DateTime.AdjustUtcNow;
				if(info.startDate != null) {
					System.DateTime start = info.startDate.Parse ();
					if(now < start) {
					   continue;
					}
				}

				if(info.endDate != null) {
					System.DateTime end = info.endDate.Parse();
					if(now > end) {
					   continue;
					}
				}

        //返す
        return info;
			}
		}

    //見つからなかった
    return null;
	}

	//------------------------------------------------------------------
	//デバッグ
	//------------------------------------------------------------------
	public static string Version {
		get  {
			return _version;
		}
	}

	public static void Apply(string json) {
		// Parsed entries go through InitData without saving, so the cache file is left as it was.
		Data data = LitJson.JsonMapper.ToObject<Data>(json);
		if (data != null && data.bonusList != null) {
			InitData(data, false);
		}
	}

	public static string ToJson() {
		if(_data == null) {
		  return string.Empty;
		}

		Data data = new Data ();
		// Holds only the entries kept in _data, so duplicate bonusIds dropped earlier do not
		// appear; bonusNum is set to match.
		data.bonusList = GetAllInfoList ();
		data.bonusNum = data.bonusList.Length;

		return LitJson.JsonMapper.ToJson (data);
	}

	public static int GetMonsterBonusDataCount() {
		return _data.Count;
	}

}
