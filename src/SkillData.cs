/*
 * Holds the skill master table in memory as a static cache keyed by skillId, plus a per-group
 * index derived from it, and answers lookups and rule checks against both. Rows arrive through
 * InitData, either from a server Data object, from JSON via Apply, or from the local cache file
 * via load or the loadAsync and waitload pair. InitData always rebuilds the group index right
 * after filling the table. Only InitData with bSave true writes the cache file, stamped with
 * _dataVersion, and the load paths reject any file whose stamp differs. The Check methods either
 * test bits of Info.useFlag or switch on Info.effectType1 as a SkillType number, and BreakData, in
 * debug builds only, scrambles chosen fields and rebuilds both tables.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

public partial class SkillData : DataCache
{
	public const string apiName = "GetSkillList";
	/// <summary>
	/// Cache file name shared by dataSave in InitData and by dataLoad and dataLoadAsync, all under
	/// TargetDir.LibraryCaches_e.
	/// </summary>
	private const string _filename = "SkillList.dat";
	/// <summary>
	/// Version stamp written with the cache file; load and waitload accept a saved file only when
	/// its version string equals this one exactly, so changing it makes every older cache fail to
	/// load and return false or -1.
	/// </summary>
	private const string _dataVersion = "0.25.25";

	/// <summary>
	/// Bit values combined in Info.useFlag, with each Check method testing one bit; for example a
	/// useFlag of 0x44 (Leader_e | Passive_e) makes CheckLearderSkill and CheckPassiveSkill return
	/// true while CheckTurnType returns false.
	/// </summary>
	public enum SkillFlag {
		None_e     	= 0,
		Player_e  	= 0x1,
		Npc_e    	= 0x2,
		Leader_e  	= 0x4,
		Use_e   	= 0x8,
		Support_e 	= 0x10,
		TurnType_e 	= 0x20,
		Passive_e 	= 0x40,
		ShowPopup_e	= 0x80,
		FixTarget_e = 0x100,
	}

	/// <summary>
	/// These numbers are stored as plain ints in Info.effectType1 and compared in the switch checks
	/// below, so the numeric value of each member is what data and checks depend on, and
	/// renumbering one would change how stored rows are read. Invalid_e and End_e appear only in
	/// CheckEnableEnemySkillCoop and have no entry in CoopPriorityList.
	/// </summary>
	public enum SkillType {
		Status_e 				= 1,
		MinoGrow_e 				= 2,
		Iaid_e 					= 3,
		Irash_e 				= 4,
		ClearBottom_e 			= 5,
		ChainClear_e 			= 6,
		FixHole_e 				= 7,
		Compressor_e 			= 8,
		Darkness_e 				= 9,
		HideNext_e 				= 10,
		HoldBan_e 				= 11,
		TurnBan_e 				= 12,
		DamageMyAttack_e 		= 13,
		Recovery_e 				= 14,
		Samurai_e 				= 15,
		Guts_e 					= 16,
		AttackDelay_e 			= 17,
		SkillDelay_e 			= 18,
		DamageConstant_e 		= 19,
		Poison_e 				= 20,
		Regeneration_e 			= 21,
		ShiftLeft_e 			= 22,
		AutoDrop_e 				= 23,
		Arrangement_e 			= 24,
		MinoChangeBest_e 		= 25,
		MinoOHeal_e 			= 26,
		MinoLHeal_e 			= 27,
		MinoZHeal_e 			= 28,
		MinoSHeal_e 			= 29,
		MinoTHeal_e 			= 30,
		MinoJHeal_e 			= 31,
		GravityBomb_e 			= 32,
		Toughness_e 			= 33,
		Revenge_e 				= 34,
		LongStack_e 			= 35,
		SpeedStack_e 			= 36,
		SpecialStack_e 			= 37,
		Counter_e 				= 38,
		Reflect_e 				= 39,
		BloodDinner_e 			= 40,
		Drain_e 				= 41,
		Survive_e 				= 42,
		Resurrection_e 			= 43,
		HighSpeedDrop_e			= 44,
		Rage_e 					= 45,
		NarrowArea_e 			= 46,
		WideArea_e 				= 47,
		MinoChangeMini_e 		= 48,
		ShieldAura_e 			= 49,
		Berserker_e 			= 50,
		DangerClose_e 			= 51,
		Miracle_e 				= 52,
		Aggressive_e 			= 53,
		SlowDrop_e 				= 54,
		ObnerixBonus_e 			= 55,
		LateHero_e 				= 56,
		Dummy57_e 				= 57,
		Dummy58_e 				= 58,
		MinoCrash_e 			= 59,
		MinoRain_e 				= 60,
		HeavyMino_e 			= 61,
		Explosion_e 			= 62,
		AddDamage_e 			= 63,
		Dummy64_e 				= 64,
		PowerAttack_e 			= 65,
		Sacrifice_e 			= 66,
		ClearTop_e 				= 67,
		MinoChangeT_e 			= 68,
		MinoChangeO_e 			= 69,
		MinoChangeS_e 			= 70,
		MinoChangeZ_e 			= 71,
		MinoChangeJ_e 			= 72,
		MinoChangeL_e 			= 73,
		MinoGravity_e 			= 74,
		MinoStop_e 				= 75,
		ArmorPierceMyAtk_e 		= 76,
		AreaOfEffect_e 			= 77,
		Tank_e 					= 78,
		BadMinoRain_e			= 79,
		Meteor_e				= 80,
		ZigZag_e				= 81,
		MinoTower_e				= 82,
		Split_e					= 83,
		BattleTimeUp_e			= 84,
		MaxBattleTimeUp_e		= 85,
		BattleTimeDown_e		= 86,
		GravityAttack_e			= 87,
		BindPreemptiveSkill_e	= 88,
		BindEnemySkill_e		= 89,
		QuickAttack_e			= 90,
		SomeAttrAttack_e		= 91,
		AllAttrAttack_e			= 92,
		QuickAttackConst_e		= 93,
		End_e 					= 94,

		Invalid_e				= -1,
	}

	/// <summary>
	/// Category returned by getCoopPriority; None_e is produced only as the fallback for a type
	/// missing from CoopPriorityList.
	/// </summary>
	public enum CoopPriority {
		Buff_e   = 0,
		Heal_e   = 1,
		Tank_e   = 2,
		Damage_e = 3,
		None_e   = 4,
	}

	/// <summary>
	/// Maps every SkillType from Status_e through QuickAttackConst_e to a priority: Recovery_e
	/// gives Heal_e, Tank_e gives Tank_e, DamageMyAttack_e and DamageConstant_e give Damage_e, and
	/// all others give Buff_e. Invalid_e and End_e are absent, so getCoopPriority yields None_e for
	/// them.
	/// </summary>
	public static Dictionary<SkillType, CoopPriority> CoopPriorityList = new Dictionary<SkillType, CoopPriority>
	{
		{ SkillType.Status_e				, CoopPriority.Buff_e },					
		{ SkillType.MinoGrow_e				, CoopPriority.Buff_e },					
		{ SkillType.Iaid_e					, CoopPriority.Buff_e },					
		{ SkillType.Irash_e					, CoopPriority.Buff_e },					
		{ SkillType.ClearBottom_e			, CoopPriority.Buff_e },			 		 
		{ SkillType.ChainClear_e			, CoopPriority.Buff_e },			 		 
		{ SkillType.FixHole_e				, CoopPriority.Buff_e },			 		 
		{ SkillType.Compressor_e			, CoopPriority.Buff_e },			 		 
		{ SkillType.Darkness_e				, CoopPriority.Buff_e },			 		 
		{ SkillType.HideNext_e				, CoopPriority.Buff_e },			 		 
		{ SkillType.HoldBan_e				, CoopPriority.Buff_e },			 		 
		{ SkillType.TurnBan_e				, CoopPriority.Buff_e },			 		 
		{ SkillType.DamageMyAttack_e		, CoopPriority.Damage_e },		 		 
		{ SkillType.Recovery_e				, CoopPriority.Heal_e },				 	 
		{ SkillType.Samurai_e				, CoopPriority.Buff_e },			 		 
		{ SkillType.Guts_e					, CoopPriority.Buff_e },					 
		{ SkillType.AttackDelay_e			, CoopPriority.Buff_e },			 		 
		{ SkillType.SkillDelay_e			, CoopPriority.Buff_e },			 		 
		{ SkillType.DamageConstant_e		, CoopPriority.Damage_e },		 		 
		{ SkillType.Poison_e				, CoopPriority.Buff_e },					 
		{ SkillType.Regeneration_e			, CoopPriority.Buff_e },			 		 
		{ SkillType.ShiftLeft_e				, CoopPriority.Buff_e },			 		
		{ SkillType.AutoDrop_e				, CoopPriority.Buff_e },			 		
		{ SkillType.Arrangement_e			, CoopPriority.Buff_e },			 		
		{ SkillType.MinoChangeBest_e		, CoopPriority.Buff_e },			 		 
		{ SkillType.MinoOHeal_e				, CoopPriority.Buff_e },			 		
		{ SkillType.MinoLHeal_e				, CoopPriority.Buff_e },			 		
		{ SkillType.MinoZHeal_e				, CoopPriority.Buff_e },			 		
		{ SkillType.MinoSHeal_e				, CoopPriority.Buff_e },			 		
		{ SkillType.MinoTHeal_e				, CoopPriority.Buff_e },			 		
		{ SkillType.MinoJHeal_e				, CoopPriority.Buff_e },			 		
		{ SkillType.GravityBomb_e			, CoopPriority.Buff_e },			 		 
		{ SkillType.Toughness_e				, CoopPriority.Buff_e },			 		
		{ SkillType.Revenge_e				, CoopPriority.Buff_e },					 
		{ SkillType.LongStack_e				, CoopPriority.Buff_e },			 		
		{ SkillType.SpeedStack_e			, CoopPriority.Buff_e },			 		
		{ SkillType.SpecialStack_e			, CoopPriority.Buff_e },			 		
		{ SkillType.Counter_e				, CoopPriority.Buff_e },			 		 
		{ SkillType.Reflect_e				, CoopPriority.Buff_e },			 		 
		{ SkillType.BloodDinner_e			, CoopPriority.Buff_e },			 		 
		{ SkillType.Drain_e					, CoopPriority.Buff_e },			 		 
		{ SkillType.Survive_e				, CoopPriority.Buff_e },			 		 
		{ SkillType.Resurrection_e			, CoopPriority.Buff_e },			 		
		{ SkillType.HighSpeedDrop_e			, CoopPriority.Buff_e },		 		 
		{ SkillType.Rage_e					, CoopPriority.Buff_e },			 		
		{ SkillType.NarrowArea_e			, CoopPriority.Buff_e },			 		
		{ SkillType.WideArea_e				, CoopPriority.Buff_e },			 		
		{ SkillType.MinoChangeMini_e		, CoopPriority.Buff_e },			 		
		{ SkillType.ShieldAura_e			, CoopPriority.Buff_e },			 		
		{ SkillType.Berserker_e				, CoopPriority.Buff_e },			 		
		{ SkillType.DangerClose_e			, CoopPriority.Buff_e },			 		
		{ SkillType.Miracle_e				, CoopPriority.Buff_e },			 		
		{ SkillType.Aggressive_e			, CoopPriority.Buff_e },			 		
		{ SkillType.SlowDrop_e				, CoopPriority.Buff_e },			 		
		{ SkillType.ObnerixBonus_e			, CoopPriority.Buff_e },			 		
		{ SkillType.LateHero_e				, CoopPriority.Buff_e },		 					
		{ SkillType.Dummy57_e				, CoopPriority.Buff_e },				 	 
		{ SkillType.Dummy58_e				, CoopPriority.Buff_e },				 	 
		{ SkillType.MinoCrash_e				, CoopPriority.Buff_e },			 		
		{ SkillType.MinoRain_e				, CoopPriority.Buff_e },			 		
		{ SkillType.HeavyMino_e				, CoopPriority.Buff_e },			 		
		{ SkillType.Explosion_e				, CoopPriority.Buff_e },			 		 
		{ SkillType.AddDamage_e				, CoopPriority.Buff_e },			 		
		{ SkillType.Dummy64_e				, CoopPriority.Buff_e },					 
		{ SkillType.PowerAttack_e			, CoopPriority.Buff_e },			 		
		{ SkillType.Sacrifice_e				, CoopPriority.Buff_e },			 		
		{ SkillType.ClearTop_e				, CoopPriority.Buff_e },			 		 
		{ SkillType.MinoChangeT_e			, CoopPriority.Buff_e },			 		
		{ SkillType.MinoChangeO_e			, CoopPriority.Buff_e },			 		
		{ SkillType.MinoChangeS_e			, CoopPriority.Buff_e },			 		
		{ SkillType.MinoChangeZ_e			, CoopPriority.Buff_e },			 		
		{ SkillType.MinoChangeJ_e			, CoopPriority.Buff_e },			 		
		{ SkillType.MinoChangeL_e			, CoopPriority.Buff_e },			 		 
		{ SkillType.MinoGravity_e			, CoopPriority.Buff_e },			 		
		{ SkillType.MinoStop_e				, CoopPriority.Buff_e },			 		
		{ SkillType.ArmorPierceMyAtk_e		, CoopPriority.Buff_e },		 		 
		{ SkillType.AreaOfEffect_e			, CoopPriority.Buff_e },			 		
		{ SkillType.Tank_e					, CoopPriority.Tank_e },					 
		{ SkillType.BadMinoRain_e			, CoopPriority.Buff_e },			 		
		{ SkillType.Meteor_e				, CoopPriority.Buff_e },			 		
		{ SkillType.ZigZag_e				, CoopPriority.Buff_e },			 		 
		{ SkillType.MinoTower_e				, CoopPriority.Buff_e },			 		
		{ SkillType.Split_e					, CoopPriority.Buff_e },			 		
		{ SkillType.BattleTimeUp_e			, CoopPriority.Buff_e },			 		
		{ SkillType.MaxBattleTimeUp_e		, CoopPriority.Buff_e },			 		
		{ SkillType.BattleTimeDown_e		, CoopPriority.Buff_e },			 		
		{ SkillType.GravityAttack_e			, CoopPriority.Buff_e },			 		
		{ SkillType.BindPreemptiveSkill_e	, CoopPriority.Buff_e },			 		
		{ SkillType.BindEnemySkill_e		, CoopPriority.Buff_e },			 		
		{ SkillType.QuickAttack_e			, CoopPriority.Buff_e },			 		
		{ SkillType.SomeAttrAttack_e		, CoopPriority.Buff_e },			 		
		{ SkillType.AllAttrAttack_e			, CoopPriority.Buff_e },			 		
		{ SkillType.QuickAttackConst_e		, CoopPriority.Buff_e },			 			
	};

	//----------------------------- Member

	[Serializable]
	public class Info
	{
		/// <summary>
		/// One skill row. Instances are shared by reference between _data, the group lists and
		/// every array the getters return, so changing a field on a returned row changes the cached
		/// row; skillId is the key in _data.
		/// </summary>
		public int   skillId;
		public string skillName;
		public int	 skillRank;
		public int	 skillIcon;
		/// <summary>
		/// Bitmask of SkillFlag values read by CheckLearderSkill, CheckPassiveSkill, CheckTurnType
		/// and CheckShowPopupSkill.
		/// </summary>
		public int	 useFlag;
		public int	 veffect;
		public int   target;
		public int   turn;
		public int	 firstTurn;
		public int   icon;
		/// <summary>
		/// Rarity level; GetRareUpSkill looks for a row exactly one higher within the same
		/// combineType.
		/// </summary>
		public int   rare;
		public int	 productionId;
		/// <summary>
		/// Holds a SkillType number; every switch-based Check method reads this field and no other
		/// effect type field.
		/// </summary>
		public int   effectType1;
		public int   effectParam1_1;
		public int   effectParam1_2;
		public int   effectParam1_3;
		public int   effectParam1_4;
		public int   effectParam1_5;
		public float effectRandom1;
		public float effectRandom1CoopHero;
		public float effectRandom1CoopEnemy;
		public string effectOwType;
		public int   effectOwRank;
		public int   effectOl;
		/// <summary>
		/// Rows sharing this value form one family for GetSkillByCombineType and GetRareUpSkill.
		/// </summary>
		public int   combineType;
		/// <summary>
		/// Key for the localized description returned by InfomationStr.
		/// </summary>
		public int   detailId;
		public int   limitLv;
		public int   nestSkillId;

		/// <summary>
		/// Zero means the row belongs to no group; makeGroupData indexes every other value.
		/// </summary>
		public int	 skillGroupId;
		/// <summary>
		/// Weight summed per group into GroupData.TotalRate; for example rates 0.25 and 0.75 in one
		/// group give a total of 1.0.
		/// </summary>
		public float skillGroupRate;

		/// <summary>
		/// Localized name looked up by skillId; the skillName field is not consulted here.
		/// </summary>
		public string Name
		{
			get
			{
				return LocalizedData.GetText(LocalizedData.Category.SkillName, skillId.ToString());
			}
		}

		public string InfomationStr
		{
			get
			{
				return LocalizedData.GetText(LocalizedData.Category.SkillInfo, detailId.ToString());
			}
		}
	};

	[Serializable]
	public class Data : ObneRix.DataStream.ServerData.MasterDataBase
	{
		/// <summary>
		/// Row count; BreakData and ToJson set it to the array length, while InitData reads only
		/// skillList.
		/// </summary>
		public int   skillNum;
		public Info[] skillList;

		/// <summary>
		/// Parameterless constructor used by BreakData, ToJson and JsonMapper.ToObject in Apply.
		/// </summary>
		public Data(){}
		/// <summary>
		/// Deserialization constructor that hands the serialized state to MasterDataBase.
		/// </summary>
		public Data(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{}
	}
	

	/// <summary>
	/// Version string of the last data passed to InitData, exposed through Version; empty until
	/// then, and BreakData leaves it unchanged.
	/// </summary>
	private static string    _version = string.Empty;
	/// <summary>
	/// Skill rows keyed by skillId; InitData and BreakData clear and refill it, and every lookup
	/// reads it.
	/// </summary>
	private static Dictionary<int, Info> _data = new Dictionary<int, Info>();
	/// <summary>
	/// Group index derived from _data by makeGroupData; it has to be rebuilt whenever _data is
	/// refilled or GetSkillGroup would return rows that are no longer in the table.
	/// </summary>
	private static Dictionary<int, GroupData> _groupData = new Dictionary<int, GroupData>();
	/// <summary>
	/// Single shared handle: loadAsync starts a read into it and waitload finishes the read from
	/// it.
	/// </summary>
	private static AsyncState       _stateObject = new AsyncState();

	/// <summary>
	/// Per-group bucket built by makeGroupData, holding the rows of one skillGroupId in insertion
	/// order plus the running sum of their skillGroupRate.
	/// </summary>
	private class GroupData
	{
		private float _totalRate;
		private List<Info> _data = new List<Info>();

		public GroupData()
		{
		}

		public List<Info> Data
		{
			get { return _data; }
		}

		public float TotalRate
		{
			get { return _totalRate; }
		}

		/// <summary>
		/// Ignores null; otherwise appends and adds the rate, so TotalRate stays equal to the sum
		/// over Data.
		/// </summary>
		public void addData(Info info)
		{
			if (info == null)
				return;

			_data.Add(info);
			_totalRate += info.skillGroupRate;
		}
	}

	/// <summary>
	/// Returns the cached row, or null when skillId is not loaded, which includes every id before
	/// any data has been initialized.
	/// </summary>
	public static Info GetSkill(int skillId)
	{
		Info info = null;

		if (_data.ContainsKey(skillId))
		{
			info = _data[skillId];
		}

		return info;
	}

	/// <summary>
	/// Result has one entry per input id, in input order, with null where an id is unknown; for
	/// example ids {5, 999} with only 5 loaded give {row 5, null}, and a repeated id repeats the
	/// same row.
	/// </summary>
	public static Info[] GetSkill(int[] skillIds)
	{
		List<Info> list = new List<Info>();

		foreach (int id in skillIds)
		{
			list.Add(GetSkill(id));
		}

		return list.ToArray();
	}

	/// <summary>
	/// New array of all rows in dictionary enumeration order; the array is a fresh copy but the
	/// rows are the cached instances.
	/// </summary>
	public static Info[] GetAllSkill()
	{
		Dictionary<int, Info>.ValueCollection col = _data.Values;
		Info[] data = new Info[col.Count];
		col.CopyTo(data, 0);
		return data;
	}

	/// <summary>
	/// New array of the currently loaded skillIds.
	/// </summary>
	public static int[] GetSkillIds()
	{
		Dictionary<int, Info>.KeyCollection col = _data.Keys;
		int[] data = new int[col.Count];
		col.CopyTo(data, 0);
		return data;
	}

	/// <summary>
	/// Takes a skillId, not a combineType. Returns null for an unknown id; otherwise every row
	/// whose combineType matches, including the requested row itself, so a known id yields at least
	/// one element.
	/// </summary>
	public static Info[] GetSkillByCombineType(int skillId)
	{
		Info		info = GetSkill(skillId);
		List<Info>	list = new List<Info>();

		if (info == null) return null;
		foreach (KeyValuePair<int, Info> pair in _data)
		{
			if (pair.Value.combineType == info.combineType)
				list.Add(pair.Value);
		}

		return list.ToArray();
	}

	/// <summary>
	/// Searches the combineType family of skillId for a row whose rare is exactly one higher; for
	/// example skill 100 with rare 2 and skill 101 with rare 3 in the same family returns 101.
	/// Returns skillId unchanged when no such row exists or the id is unknown, and -1 for -1; if
	/// several rows qualify, the first in enumeration order wins.
	/// </summary>
	public static int GetRareUpSkill(int skillId)
	{
		if (skillId == -1) return -1;

		Info info = GetSkill(skillId);
		Info[] skills;
		skills = GetSkillByCombineType(skillId);
		// Null here means skillId is not loaded, so the return also keeps the loop below from
		// reading info while it is null.
		if (skills == null) return skillId;

		foreach (Info skill in skills)
		{
			if (skill.rare == (info.rare + 1))
				return skill.skillId;
		}

		return skillId;
	}

	/// <summary>
	/// Replaces the whole table: the argument is passed through ConvertDeflate, its version becomes
	/// _version, and _data is cleared before refilling, so no row from an earlier load survives.
	/// When a skillId appears twice, the first row is kept and an error is logged for each later
	/// one.
	/// </summary>
	public static void InitData(Data data, bool bSave = true)
	{
		data = data.ConvertDeflate<Data>();
		_version = data.version;
		_data.Clear();

		foreach(Info info in data.skillList)
		{
			if (_data.ContainsKey(info.skillId))
			{
				Debug.LogError("SkillData: skillId " + info.skillId + " is already");
			}
			else
			{
	            _data.Add(info.skillId, info);
			}
		}

		// Must run after the fill loop because the group index is built from _data.
		makeGroupData();

		if (bSave)
		{
			// Saves the converted data stamped with _dataVersion so a later load accepts it; load
			// and waitload pass false so the file they just read is not written back.
			dataSave(_filename, _dataVersion, data, TargetDir.LibraryCaches_e);
		}
	}

    /// <summary>
    /// Synchronous cache load: returns false when there is no saved file, when its version differs
    /// from _dataVersion, or when it does not deserialize to Data; on success the rows go through
    /// InitData without saving.
    /// </summary>
    public static bool load()
    {
		SaveData savedata;
		Data     skillListData = null;

		savedata = dataLoad(_filename, TargetDir.LibraryCaches_e);
		if (savedata == null)
		{
			return false;
		}

		bool bSave = false;
		// 最新バージョンのデータではない場合は次へ
		if (savedata.version.Equals(_dataVersion))
		{
			skillListData = deserialize(savedata.data) as Data;
		}
		// Also covers the version mismatch, since skillListData stays null when the branch above
		// is skipped.
		if (skillListData == null)
		{
			return false;
		}

		InitData(skillListData, bSave);
		return true;
    }

	/// <summary>
	/// Starts reading the cache file into _stateObject; waitload has to be called afterward to
	/// finish it and fill the table.
	/// </summary>
	public static bool loadAsync()
	{
		return dataLoadAsync(_filename, TargetDir.LibraryCaches_e, _stateObject);
	}

	/// <summary>
	/// Completes the read started by loadAsync. Returns 0 when waitLoadAsync reports false, -1 when
	/// there is no saved data, the version differs or the data does not cast to Data, and 1 after
	/// InitData has filled the table without saving.
	/// </summary>
	public static int waitload()
	{
		SaveData savedata;
		Data     skillListData = null;

		if (waitLoadAsync(_stateObject) == false)
		{
			return 0;
		}
		savedata = dataLoadAsyncEnd(_stateObject);
		if (savedata == null)
		{
			return -1;
		}

		bool bSave = false;
		// 最新バージョンのデータではない場合は次へ
		if (savedata.version.Equals(_dataVersion))
		{
			skillListData = deserialize(savedata.data) as Data;
		}
		if (skillListData == null)
		{
			return -1;
		}
		InitData(skillListData, bSave);
		return 1;
	}

	/// <summary>
	/// True only when the Leader_e bit (0x4) is set in useFlag; false for null.
	/// </summary>
	public static bool CheckLearderSkill(Info info)
	{
		if (info == null)
			return false;
		return ((info.useFlag&(int)SkillFlag.Leader_e) != 0);
	}

	/// <summary>
	/// An unknown id yields false because GetSkill returns null for it.
	/// </summary>
	public static bool CheckLearderSkill(int skillID)
	{
		Info info = GetSkill(skillID);
		return CheckLearderSkill(info);
	}

	/// <summary>
	/// True only when the Passive_e bit (0x40) is set; false for null.
	/// </summary>
	public static bool CheckPassiveSkill(Info info)
	{
		if (info == null)
			return false;
		return ((info.useFlag&(int)SkillFlag.Passive_e) != 0);
	}

	/// <summary>
	/// Tests the TurnType_e bit (0x20); false for null.
	/// </summary>
	public static bool CheckTurnType(Info info)
	{
		if (info == null)
			return false;
		return ((info.useFlag&(int)SkillFlag.TurnType_e) != 0);
	}

	public static bool CheckTurnType(int skillID)
	{
		Info info = GetSkill(skillID);
		return CheckTurnType(info);
	}

	/// <summary>
	/// Tests the ShowPopup_e bit (0x80); false for null.
	/// </summary>
	public static bool CheckShowPopupSkill(Info info)
	{
		if( info == null ) return false;
		return ((info.useFlag&(int)SkillFlag.ShowPopup_e) != 0);
	}
	//------------------------------------------

	public static void BreakData(Dictionary<string, bool> checkList)
	{
		// Does nothing for a null or empty checkList or outside a debug build. Otherwise each
		// checkList key that is present with the value true overwrites that field of every cached
		// row with a random value in [-10000, 10000), or with null for effect_ow_type; because
		// GetAllSkill returns the cached instances, the changes land in the live rows.
		if (checkList == null || checkList.Count <= 0) return;
		if (Debug.isDebugBuild == false) return;

		// 乱数生成
		System.Random rand = new System.Random();
		Info[] skills = GetAllSkill();
		Info skill = null;
		int skillLen = skills.Length;
		bool breakflag = false;
		for (int i=0;i<skillLen;i++)
		{
			skill = skills[i];
			// Every key is checked again for each row, so a true flag scrambles that field in all
			// rows, each with its own random draw.
			if (checkList.TryGetValue("skill_id", out breakflag))
			{
				if (breakflag) skill.skillId = rand.Next(-10000,10000);
			}
			if (checkList.TryGetValue("use_flag", out breakflag))
			{
				if (breakflag) skill.useFlag = rand.Next(-10000,10000);
			}
			if (checkList.TryGetValue("target", out breakflag))
			{
				if (breakflag) skill.target = rand.Next(-10000,10000);
			}
			if (checkList.TryGetValue("turn", out breakflag))
			{
				if (breakflag) skill.turn = rand.Next(-10000,10000);
			}
			if (checkList.TryGetValue("first_turn", out breakflag))
			{
				if (breakflag) skill.firstTurn = rand.Next(-10000,10000);
			}
			if (checkList.TryGetValue("icon", out breakflag))
			{
				if (breakflag) skill.icon = rand.Next(-10000,10000);
			}
			if (checkList.TryGetValue("rare", out breakflag))
			{
				if (breakflag) skill.rare = rand.Next(-10000,10000);
			}
			if (checkList.TryGetValue("production_id", out breakflag))
			{
				if (breakflag) skill.productionId = rand.Next(-10000,10000);
			}
			if (checkList.TryGetValue("effect_type1", out breakflag))
			{
				if (breakflag) skill.effectType1 = rand.Next(-10000,10000);
			}
			if (checkList.TryGetValue("effect_param1_1", out breakflag))
			{
				if (breakflag) skill.effectParam1_1 = rand.Next(-10000,10000);
			}
			if (checkList.TryGetValue("effect_param1_2", out breakflag))
			{
				if (breakflag) skill.effectParam1_2 = rand.Next(-10000,10000);
			}
			if (checkList.TryGetValue("effect_param1_3", out breakflag))
			{
				if (breakflag) skill.effectParam1_3 = rand.Next(-10000,10000);
			}
			if (checkList.TryGetValue("effect_param1_4", out breakflag))
			{
				if (breakflag) skill.effectParam1_4 = rand.Next(-10000,10000);
			}
			if (checkList.TryGetValue("effect_param1_5", out breakflag))
			{
				if (breakflag) skill.effectParam1_5 = rand.Next(-10000,10000);
			}
			if (checkList.TryGetValue("skill_rank", out breakflag))
			{
				if (breakflag) skill.skillRank = rand.Next(-10000,10000);
			}
			if (checkList.TryGetValue("skill_icon", out breakflag))
			{
				if (breakflag) skill.skillIcon = rand.Next(-10000,10000);
			}
			if (checkList.TryGetValue("veffect", out breakflag))
			{
				if (breakflag) skill.veffect = rand.Next(-10000,10000);
			}

			if (checkList.TryGetValue("effect_ow_type", out breakflag))
			{
				// This field is a string, so it is cleared to null instead of receiving a number.
				if (breakflag) skill.effectOwType = null;
			}
			if (checkList.TryGetValue("effect_ow_rank", out breakflag))
			{
				if (breakflag) skill.effectOwRank = rand.Next(-10000,10000);
			}
			if (checkList.TryGetValue("effect_ol", out breakflag))
			{
				if (breakflag) skill.effectOl = rand.Next(-10000,10000);
			}
			if (checkList.TryGetValue("combine_type", out breakflag))
			{
				if (breakflag) skill.combineType = rand.Next(-10000,10000);
			}
		}

		Data dt = new Data();
		dt.skillList = skills;
		dt.skillNum = skillLen;

		// Rebuilds _data from the mutated rows; when random skillIds collide only the first row
		// per id is kept, without logging, so the row count can shrink. Nothing is saved and
		// _version is unchanged.
		_data.Clear();

		foreach(Info info in dt.skillList)
		{
			if (_data.ContainsKey(info.skillId) == false)
			{
				_data.Add(info.skillId, info);
			}
		}

		// Regrouping drops any group members lost to id collisions above.
		makeGroupData();
	}

	/// <summary>
	/// Loads rows from a JSON string through InitData without writing the cache; JSON that maps to
	/// null or carries no skillList leaves the current table untouched.
	/// </summary>
	public static void Apply(string json)
	{
		Data data = JsonMapper.ToObject<Data>(json);
		if (data != null && data.skillList != null)
		{
			InitData(data, false);
		}
	}

	/// <summary>
	/// Serializes the current rows as one Data object whose skillNum equals the row count, in
	/// dictionary enumeration order; returns an empty string when nothing is loaded.
	/// </summary>
	public static string ToJson()
	{
		if (_data == null || _data.Count <= 0) return string.Empty;

		Data data = new Data();
		int count = _data.Count;
		data.skillNum = count;
		data.skillList = new Info[count];
		Dictionary<int, Info>.ValueCollection col = _data.Values;
		col.CopyTo(data.skillList, 0);

		return JsonMapper.ToJson(data);
	}

	/// <summary>
	/// Number of distinct skillIds currently loaded.
	/// </summary>
	public static int GetSkillIDCount()
	{
		return _data.Count;	
	}

	//----------------------------------------------------------

	public static string Version
	{
		get { return _version; }
	}

	/// <summary>
	/// True once at least one row is loaded.
	/// </summary>
	public static bool IsValidData
	{
		get { return (_data != null && 0 < _data.Count); }
	}

	/// <summary>
	/// Rebuilds _groupData from scratch out of _data; rows with skillGroupId 0 are skipped, and
	/// each other id gets one GroupData holding its rows in enumeration order and their rate sum.
	/// </summary>
	private static void makeGroupData()
	{
		_groupData.Clear();

		foreach (Info info in _data.Values)
		{
			if (info.skillGroupId == 0)
				continue;

			int groupId = info.skillGroupId;

			if (_groupData.ContainsKey(groupId))
			{
				_groupData[groupId].addData(info);
			}
			else
			{
				GroupData data = new GroupData();
				data.addData(info);
				_groupData.Add(groupId, data);
			}
		}
	}

	/// <summary>
	/// Returns a new array of the group's rows and their rate sum through totalRate; group 0 or an
	/// unknown group gives an empty array and totalRate 0, never null. For example a group of rows
	/// with rates 0.5 and 0.25 returns both rows and totalRate 0.75.
	/// </summary>
	public static Info[] GetSkillGroup(int groupId, out float totalRate)
	{
		totalRate = 0.0f;

		if (groupId == 0)
			return new Info[0];

		if (!_groupData.ContainsKey(groupId))
			return new Info[0];

		GroupData data = _groupData[groupId];
		totalRate = data.TotalRate;

		return data.Data.ToArray();
	}

	/// <summary>
	/// Allow-list on effectType1: true for the 34 listed types, false for any other value,
	/// including numbers with no SkillType member, and false for null.
	/// </summary>
	public static bool CheckPazzleSkill(Info info)
	{
		if (info == null)
			return false;
		switch (info.effectType1)
		{
			case (int)SkillType.Iaid_e:
			case (int)SkillType.Irash_e:
			case (int)SkillType.ClearBottom_e:
			case (int)SkillType.ChainClear_e:
			case (int)SkillType.FixHole_e:
			case (int)SkillType.Compressor_e:
			case (int)SkillType.Darkness_e:
			case (int)SkillType.HideNext_e:
			case (int)SkillType.HoldBan_e:
			case (int)SkillType.ShiftLeft_e:
			case (int)SkillType.AutoDrop_e:
			case (int)SkillType.Arrangement_e:
			case (int)SkillType.MinoChangeBest_e:
			case (int)SkillType.NarrowArea_e:
			case (int)SkillType.WideArea_e:
			case (int)SkillType.MinoChangeMini_e:
			case (int)SkillType.SlowDrop_e:
			case (int)SkillType.MinoCrash_e:
			case (int)SkillType.MinoRain_e:
			case (int)SkillType.HeavyMino_e:
			case (int)SkillType.Explosion_e:
			case (int)SkillType.ClearTop_e:
			case (int)SkillType.MinoChangeT_e:
			case (int)SkillType.MinoChangeO_e:
			case (int)SkillType.MinoChangeS_e:
			case (int)SkillType.MinoChangeZ_e:
			case (int)SkillType.MinoChangeJ_e:
			case (int)SkillType.MinoChangeL_e:
			case (int)SkillType.MinoGravity_e:
			case (int)SkillType.BadMinoRain_e:
			case (int)SkillType.Meteor_e:
			case (int)SkillType.ZigZag_e:
			case (int)SkillType.MinoTower_e:
			case (int)SkillType.Split_e:
				return true;
		}
		return false;
	}

	/// <summary>
	/// Narrower allow-list of 25 types, each also accepted by CheckPazzleSkill; the nine types only
	/// in the wider check (Iaid_e, Irash_e, Darkness_e, HideNext_e, HoldBan_e, AutoDrop_e,
	/// SlowDrop_e, HeavyMino_e and Explosion_e) return false here.
	/// </summary>
	public static bool CheckPazzleSkillForMinoArea(Info info)
	{
		if (info == null)
			return false;
		
		switch (info.effectType1)
		{
			case (int)SkillType.ClearBottom_e:
			case (int)SkillType.ChainClear_e:
			case (int)SkillType.FixHole_e:
			case (int)SkillType.Compressor_e:
			case (int)SkillType.ShiftLeft_e:
			case (int)SkillType.Arrangement_e:
			case (int)SkillType.MinoChangeBest_e:
			case (int)SkillType.NarrowArea_e:
			case (int)SkillType.WideArea_e:
			case (int)SkillType.MinoChangeMini_e:
			case (int)SkillType.MinoCrash_e:
			case (int)SkillType.MinoRain_e:
			case (int)SkillType.ClearTop_e:
			case (int)SkillType.MinoChangeT_e:
			case (int)SkillType.MinoChangeO_e:
			case (int)SkillType.MinoChangeS_e:
			case (int)SkillType.MinoChangeZ_e:
			case (int)SkillType.MinoChangeJ_e:
			case (int)SkillType.MinoChangeL_e:
			case (int)SkillType.MinoGravity_e:
			case (int)SkillType.BadMinoRain_e:
			case (int)SkillType.Meteor_e:
			case (int)SkillType.ZigZag_e:
			case (int)SkillType.MinoTower_e:
			case (int)SkillType.Split_e:
				return true;
		}
		return false;
	}

	/// <summary>
	/// Accepts any non-null row except AttackDelay_e (17); CheckEnableHeroSkillPvP applies the
	/// identical rule.
	/// </summary>
	public static bool CheckEnableHeroLeaderSkillPvP(SkillData.Info info)
	{
		if (info == null)
			return false;

		if (info.effectType1 == (int)SkillData.SkillType.AttackDelay_e) {
			return false;
		}

		return true;
	}

	public static bool CheckEnableHeroSkillPvP(SkillData.Info info)
	{
		if (info == null) {
			return false;
		}

		if (info.effectType1 == (int)SkillData.SkillType.AttackDelay_e) {
			return false;
		}

		return true;
	}
	
	// 味方スキルが使えるかチェック
	static public bool CheckEnableHeroSkillCoop(SkillData.Info info)
	{
		// Deny-list: the listed types return false and every other value returns true, so a number
		// with no SkillType member, such as 0 or 200, is allowed; only null is refused before the
		// switch.
		if (info == null)
			return false;
		
		switch (info.effectType1)
		{
			case (int)SkillData.SkillType.MinoGrow_e:
			case (int)SkillData.SkillType.Iaid_e:
			case (int)SkillData.SkillType.Irash_e:
			case (int)SkillData.SkillType.ClearBottom_e:
			case (int)SkillData.SkillType.ChainClear_e:
			case (int)SkillData.SkillType.FixHole_e:
			case (int)SkillData.SkillType.Compressor_e:
			case (int)SkillData.SkillType.Darkness_e:
			case (int)SkillData.SkillType.HideNext_e:
			case (int)SkillData.SkillType.HoldBan_e:
			case (int)SkillData.SkillType.TurnBan_e:
			case (int)SkillData.SkillType.Guts_e:
			case (int)SkillData.SkillType.AttackDelay_e:
			case (int)SkillData.SkillType.SkillDelay_e:
			case (int)SkillData.SkillType.ShiftLeft_e:
			case (int)SkillData.SkillType.AutoDrop_e:
			case (int)SkillData.SkillType.Arrangement_e:
			case (int)SkillData.SkillType.MinoChangeBest_e:
			case (int)SkillData.SkillType.LongStack_e:
			case (int)SkillData.SkillType.SpeedStack_e:
			case (int)SkillData.SkillType.SpecialStack_e:
			case (int)SkillData.SkillType.HighSpeedDrop_e:
			case (int)SkillData.SkillType.NarrowArea_e:
			case (int)SkillData.SkillType.WideArea_e:
			case (int)SkillData.SkillType.MinoChangeMini_e:
			case (int)SkillData.SkillType.SlowDrop_e:
			case (int)SkillData.SkillType.Dummy57_e:
			case (int)SkillData.SkillType.MinoCrash_e:
			case (int)SkillData.SkillType.MinoRain_e:
			case (int)SkillData.SkillType.HeavyMino_e:
			case (int)SkillData.SkillType.Explosion_e:
			case (int)SkillData.SkillType.Dummy64_e:
			case (int)SkillData.SkillType.ClearTop_e:
			case (int)SkillData.SkillType.MinoChangeT_e:
			case (int)SkillData.SkillType.MinoChangeO_e:
			case (int)SkillData.SkillType.MinoChangeS_e:
			case (int)SkillData.SkillType.MinoChangeZ_e:
			case (int)SkillData.SkillType.MinoChangeJ_e:
			case (int)SkillData.SkillType.MinoChangeL_e:
			case (int)SkillData.SkillType.MinoGravity_e:
			case (int)SkillData.SkillType.MinoStop_e:
			case (int)SkillData.SkillType.BadMinoRain_e:
			case (int)SkillData.SkillType.Meteor_e:
			case (int)SkillData.SkillType.ZigZag_e:
			case (int)SkillData.SkillType.MinoTower_e:
			case (int)SkillData.SkillType.Split_e:
			case (int)SkillData.SkillType.BattleTimeUp_e:
			case (int)SkillData.SkillType.MaxBattleTimeUp_e:
			case (int)SkillData.SkillType.BattleTimeDown_e:
			case (int)SkillData.SkillType.BindPreemptiveSkill_e:
			case (int)SkillData.SkillType.BindEnemySkill_e:
				return false;
			default:
				return true;
		}
	}

	// 敵スキルが使えるかチェック
	static public bool CheckEnableEnemySkillCoop(SkillData.Info info)
	{
		// Deny-list like the hero check, but it also lists Invalid_e and End_e, so -1 and 94 are
		// refused while unlisted values such as Status_e, Darkness_e or 0 pass.
		if (info == null)
			return false;
		
		switch (info.effectType1)
		{
			case (int)SkillData.SkillType.Invalid_e:
			case (int)SkillData.SkillType.MinoGrow_e:
			case (int)SkillData.SkillType.Iaid_e:
			case (int)SkillData.SkillType.Compressor_e:
			case (int)SkillData.SkillType.Guts_e:
			case (int)SkillData.SkillType.AttackDelay_e:
			case (int)SkillData.SkillType.SkillDelay_e:
			case (int)SkillData.SkillType.AutoDrop_e:
			case (int)SkillData.SkillType.MinoChangeBest_e:
			case (int)SkillData.SkillType.MinoOHeal_e:
			case (int)SkillData.SkillType.MinoLHeal_e:
			case (int)SkillData.SkillType.MinoZHeal_e:
			case (int)SkillData.SkillType.MinoSHeal_e:
			case (int)SkillData.SkillType.MinoTHeal_e:
			case (int)SkillData.SkillType.MinoJHeal_e:
			case (int)SkillData.SkillType.GravityBomb_e:
			case (int)SkillData.SkillType.Toughness_e:
			case (int)SkillData.SkillType.Revenge_e:
			case (int)SkillData.SkillType.LongStack_e:
			case (int)SkillData.SkillType.SpeedStack_e:
			case (int)SkillData.SkillType.SpecialStack_e:
			case (int)SkillData.SkillType.Counter_e:
			case (int)SkillData.SkillType.Reflect_e:
			case (int)SkillData.SkillType.BloodDinner_e:
			case (int)SkillData.SkillType.Survive_e:
			case (int)SkillData.SkillType.Resurrection_e:
			case (int)SkillData.SkillType.HighSpeedDrop_e:
			case (int)SkillData.SkillType.Rage_e:
			case (int)SkillData.SkillType.ShieldAura_e:
			case (int)SkillData.SkillType.Berserker_e:
			case (int)SkillData.SkillType.DangerClose_e:
			case (int)SkillData.SkillType.Miracle_e:
			case (int)SkillData.SkillType.Aggressive_e:
			case (int)SkillData.SkillType.ObnerixBonus_e:
			case (int)SkillData.SkillType.LateHero_e:
			case (int)SkillData.SkillType.Dummy57_e:
			case (int)SkillData.SkillType.MinoCrash_e:
			case (int)SkillData.SkillType.AddDamage_e:
			case (int)SkillData.SkillType.Dummy64_e:
			case (int)SkillData.SkillType.PowerAttack_e:
			case (int)SkillData.SkillType.MinoStop_e:
			case (int)SkillData.SkillType.AreaOfEffect_e:
			case (int)SkillData.SkillType.Tank_e:
			case (int)SkillData.SkillType.BattleTimeUp_e:
			case (int)SkillData.SkillType.MaxBattleTimeUp_e:
			case (int)SkillData.SkillType.BattleTimeDown_e:
			case (int)SkillData.SkillType.BindPreemptiveSkill_e:
			case (int)SkillData.SkillType.BindEnemySkill_e:
			case (int)SkillData.SkillType.QuickAttack_e:
			case (int)SkillData.SkillType.SomeAttrAttack_e:
			case (int)SkillData.SkillType.AllAttrAttack_e:
			case (int)SkillData.SkillType.QuickAttackConst_e:
			case (int)SkillData.SkillType.End_e:
				return false;
			default:
				return true;
		}
	}

	// 敵のリーダースキルが使えるかチェック
	static public bool CheckEnableEnemyLeaderSkill(SkillData.Info info)
	{
		// Allow-list of just Status_e and Regeneration_e; every other type, and null, gives false.
		if (info == null)
			return false;

		switch (info.effectType1)
		{
			case (int)SkillData.SkillType.Status_e:
			case (int)SkillData.SkillType.Regeneration_e:
				return true;
			default:
				return false;
		}
	}

	// 敵スキルが使えるかチェック
	static public bool CheckEnableEnemySkill(SkillData.Info info)
	{
		// Allow-list of 20 types; any other effectType1, and null, gives false.
		if (info == null)
			return false;
		
		switch (info.effectType1)
		{
			case (int)SkillData.SkillType.Status_e:
			case (int)SkillData.SkillType.Darkness_e:
			case (int)SkillData.SkillType.HideNext_e:
			case (int)SkillData.SkillType.HoldBan_e:
			case (int)SkillData.SkillType.DamageMyAttack_e:
			case (int)SkillData.SkillType.Recovery_e:
			case (int)SkillData.SkillType.DamageConstant_e:
			case (int)SkillData.SkillType.Poison_e:
			case (int)SkillData.SkillType.Regeneration_e:
			case (int)SkillData.SkillType.Drain_e:
			case (int)SkillData.SkillType.NarrowArea_e:
			case (int)SkillData.SkillType.WideArea_e:
			case (int)SkillData.SkillType.MinoRain_e:
			case (int)SkillData.SkillType.ArmorPierceMyAtk_e:
			case (int)SkillData.SkillType.Tank_e:
			case (int)SkillData.SkillType.BadMinoRain_e:
			case (int)SkillData.SkillType.Meteor_e:
			case (int)SkillData.SkillType.ZigZag_e:
			case (int)SkillData.SkillType.MinoTower_e:
			case (int)SkillData.SkillType.Split_e:
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// Falls back to None_e for types without an entry in CoopPriorityList, such as Invalid_e,
	/// End_e or a cast number like (SkillType)200.
	/// </summary>
	static public CoopPriority getCoopPriority(SkillType skillType)
	{
		if (!CoopPriorityList.ContainsKey(skillType)) return CoopPriority.None_e;
		return CoopPriorityList[skillType];
	}

}
