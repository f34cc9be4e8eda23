/*
 * Holds the enemy data for each stage of a quest and prepares it for battle. initData takes stage
 * objects (plain Info, StageRaid or StagePvP) and looks up master monster data for each Monster.
 * It then derives attack, defense, hp and scale through initParam, applies the overwriteParam and
 * skillCondition strings, and appends the stage to _stageList. The getters index _stageList by
 * stage number. For an index outside the list they return freshly built dummy objects instead of
 * throwing, and building them through initDummy logs an error and calls
 * MasterDataManager.SetDummyUsed.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using ObneRix;

namespace QuestElem {
[Serializable()]
public class QuestMonsterData : Lib.SerializationBase {
	[Serializable()]
	public class Monster : Lib.SerializationBase {
		public string actId = string.Empty;
		public uint monsterId;
		public int slot;
		public int level;
		public int skillId;
		public uint skillRank;
		public string skillCondition;
		public int atkInterval;
		public int skillIdLeader;
		public float scale;
		public uint money;
		public string overwriteParam;
		public uint aura;
		public uint enemyHp;
		public uint rate;
		public MonsterData.Info mstData;

		//for prototype
		public int arousal;

		//for quest-presenter
		public uint attack;
		public uint defense;
		public uint hp;

		//for raid boss
		public uint raidBossMaxHp;

		public Monster() {
		}

		public Monster(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		/// <summary>
		/// Copies a player-owned monster into quest form. With null info it returns before any
		/// field is set, so slot stays 0, mstData stays null and initParam is not run.
		/// </summary>
		public Monster(int slotNo, UserMonsterData.Info info) {
			if(info == null) {
				return;
			}

			slot = slotNo;
			monsterId = info.monsterId;
			level = info.level;
			skillId = info.skillIdUse;
			skillRank = info.skillLvUse;
			skillIdLeader = info.skillIdLeader;
			mstData = info.mstData;
			arousal = info.arousal;

			// Must come after the mstData, level and arousal copies, because the stats are
			// computed from them.
			initParam();
		}

		protected override void Initialize() {
		}

		protected override void unknownField(SerializationEntry entry)
		{
			// A serialized actId stored as an int does not match this string field, so it arrives
			// here; its text form is kept, so 12 becomes "12".
			if (entry.Name == "actId" && entry.ObjectType == typeof(int))
			{
				actId = entry.Value.ToString();
			}
		}

		/// <summary>
		/// Derives stats from master data at the current level and arousal. Without mstData,
		/// attack, defense, hp and scale keep their previous values. RaidBoss overrides this and
		/// ignores mstData.
		/// </summary>
		public virtual void initParam() {
			if(mstData != null) {
				//for quest-presenter
				attack = mstData.getAttackPoint(level , arousal);
				defense = mstData.getDefensePoint(level , arousal);
				hp = mstData.getHitPoint(level , arousal);
				scale = mstData.scale;
			}
		}

		/// <summary>
		/// Logs an error and marks dummy use globally; initDummySilent sets the same values without
		/// either side effect.
		/// </summary>
		public virtual void initDummy() {
			Debug.LogError("Dummy was used!!!");
			initDummySilent();
			MasterDataManager.SetDummyUsed();
		}

		/// <summary>
		/// Builds placeholder master data and sets attack, defense and hp to 1, so code reading
		/// them gets non-zero values; mstData points at the new placeholder.
		/// </summary>
		public virtual void initDummySilent() {
			MonsterData.Info info = new MonsterData.Info();
			info.initDummySilent();

			monsterId = info.monsterId;
			slot = 1;
			level = 1;
			skillId = info.skillIdLeader;
			skillRank = 0;
			skillCondition = string.Empty;
			atkInterval = 1;	//s
			scale = 1.0f;
			money = 0;
			overwriteParam = string.Empty;
			mstData = info;

			attack = 1;
			defense = 1;
			hp = 1;
			actId = string.Empty;
			
			//for prototype
			arousal = 0;
		}

		//指定したモンスターIDのデータをユーザーデータの形式に変換する
		public virtual UserMonsterData.Info makeUserMonsterData() {
			// Starts a fresh user record with id 0. Only monsterId, level and the three skill
			// fields are copied before UserMonsterData.InitMonsterInfo is called on it.
			UserMonsterData.Info info = new UserMonsterData.Info ();

			info.id = 0;

			info.monsterId = monsterId;
			info.level = level;
			info.skillIdUse = skillId;
			info.skillLvUse = skillRank;
			info.skillIdLeader = skillIdLeader;
			UserMonsterData.InitMonsterInfo (info);

			return info;
		}
	}

	[Serializable()]
	public class RaidBoss : Monster {
		public int raidBossId;
		public ulong raidBossRealId;
		public uint bossNameId;
		public string limitTime;
		
		public uint atk;
		public uint def;
		public uint maxHp;
		public uint restHp;
		public int bootyTextFlag;
		public uint exFlag;

		public RaidBoss() : base() {
		}

		public RaidBoss(SerializationInfo info, StreamingContext context) : base (info, context) {
		}

		protected override void Initialize() {
		}

		/// <summary>
		/// Takes stats straight from the server fields instead of mstData. With maxHp 10000 and
		/// restHp 4200, hp becomes 4200 and raidBossMaxHp 10000; scale is not touched here.
		/// </summary>
		public override void initParam () {
			attack = atk;
			defense = def;
			hp = restHp;
			raidBossMaxHp = maxHp;
		}

	}

	//クエストにあるステージ情報
	[Serializable()]
	public abstract class StageInfoBase {
		public uint exp;
		public uint money;
		public uint bootyId;
		public string bootyEx;
		public int monsterNum;
		public string exParam;
		//取得したドロップ品を算出(extendType=2の最後に使用)
		public int bootyMonsterId = -1;
		public int bootySlot = -1;
		public int bootyCategory = -1;

		protected StageInfoBase() {

		}

		/// <summary>
		/// Resets the reward fields and reports dummy use; subclasses call this first and then add
		/// their own dummy monsters.
		/// </summary>
		public virtual void initDummy() {

			Debug.LogError("Dummy was used!!!");

			exp = 0;
			money = 0;
			bootyEx = string.Empty;
			monsterNum = 1;
			exParam = string.Empty;
				
			MasterDataManager.SetDummyUsed();
		}

		/// <summary>
		/// Lets initData and the getters read the monsters of any stage kind as one Monster[].
		/// </summary>
		public abstract Monster[] GetMonsterList();
	}

	//クエストにあるステージ情報
	[Serializable()]
	public class Info : StageInfoBase {
		public Monster[] monsterList;

		public Info () {
		}

		public override Monster[] GetMonsterList() {
			return monsterList;
		}

		public override void initDummy() {

			base.initDummy();

			monsterList = new Monster[1];
			monsterList[0] = new Monster();
			monsterList[0].initDummy();
		}
	}

	//クエストにあるステージ情報
	[Serializable()]
	public class StageRaid : StageInfoBase {
		/// <summary>
		/// The RaidBoss[] is returned as Monster[] through array covariance, so
		/// getMonsterList&lt;RaidBoss&gt; can cast it back.
		/// </summary>
		public RaidBoss[] monsterList = null;
		
		public string bgId;
		public int bgmId;
		public int battleTimeLimit;

		public StageRaid() {
		}

		public override Monster[] GetMonsterList() {
			return monsterList;
		}
		
		public override void initDummy() {
			
			base.initDummy();
			
			monsterList = new RaidBoss[1];
			monsterList[0] = new RaidBoss();
			monsterList[0].initDummy();
			
			bgId = "bg_001";
			bgmId = 1;
			battleTimeLimit = 0;
		}
	}

	//クエストにあるステージ情報
	[Serializable()]
	public class StagePvP : Info {
		//味方ゲストモンスターリスト
		public Monster[] equipList;

		public string bgId;
		public int bgmId;
		
		public int stackAvgTime;
		public int stackAvgLine;

		public StagePvP() {
		}

		public override void initDummy() {
			
			base.initDummy();
			
			bgId = "bg_001";
			bgmId = 1;
			stackAvgTime = 0;
			stackAvgLine = 0;

			// Four dummy guest monsters are added on top of the single dummy enemy from
			// Info.initDummy.
			equipList = new Monster[4];
			for (int i = 0; i < 4; ++i) {
				equipList[i] = new Monster();
				equipList[i].initDummy();
			}
		}
	}

	/// <summary>
	/// Stages in the order initData appended them; the stage number used by every getter is an
	/// index into this list.
	/// </summary>
	List<StageInfoBase> _stageList = new List<StageInfoBase>();

	public QuestMonsterData() {
	}

	public QuestMonsterData(SerializationInfo info, StreamingContext context) : base (info, context) {
	}
	
	protected override void Initialize() {
		if(_stageList == null) {
			_stageList = new List<StageInfoBase>();
		}
	}

	protected override void unknownField(SerializationEntry entry)
	{
		// When _stageList was serialized as List<Info>, its type does not match this field, so the
		// items are copied in one by one; each Info is a StageInfoBase.
		if (entry.Name == "_stageList" && entry.ObjectType == typeof(List<QuestMonsterData.Info>))
		{
			Debug.Log("convert List<Info> => List<StageInfoBase>");
			var list = entry.Value as List<QuestMonsterData.Info>;
			if (list == null) {
				return;
			}

			foreach (var item in list) {
				_stageList.Add(item);
			}
		}
	}

	public int StageCount {
		get {
			return _stageList.Count;
		}
	}

	//指定したステージのモンスターのリストを返す
	public Monster[] getMonsterList(int stageNo) {
		// A negative or too-large stage number gives a one-element array holding a logged dummy
		// monster rather than an exception.
		if(0 > stageNo || _stageList.Count <= stageNo) {
			Monster[] retvalues = new Monster[1];
			retvalues[0] = new Monster();
			retvalues[0].initDummy();
			return retvalues;
		}

		return _stageList [stageNo].GetMonsterList();
	}

	public T[] getMonsterList<T>(int stageNo) where T : Monster, new() {
		if (0 > stageNo || _stageList.Count <= stageNo) {
			T[] retvalues = new T[1];
			retvalues[0] = new T();
			retvalues[0].initDummy();
			return retvalues;
		}
		
		// The as T[] cast yields null when the stored array does not fit T[], such as a plain
		// Info's Monster[] requested as RaidBoss[].
		return _stageList[stageNo].GetMonsterList() as T[];
	}

	//指定したステージの情報を返す
	public StageInfoBase getMonsterInfo(int stageNo) {
		// An out-of-range index always yields a new dummy Info, never a raid or PvP stage.
		if(0 > stageNo || _stageList.Count <= stageNo) {
			Info retInfo = new Info();
			retInfo.initDummy();
			return retInfo;
		}
		
		return _stageList[stageNo];
	}

	public T getStageInfo<T>(int stageNo) where T : StageInfoBase, new() {
		if (0 > stageNo || _stageList.Count <= stageNo) {
			T retInfo = new T();
			retInfo.initDummy();
			return retInfo;
		}
		
		// The as T cast yields null when the stage at that index is not a T.
		return _stageList[stageNo] as T;
	}

	public void clearStageList() {
		_stageList.Clear();
	}

	//モンスターデータをセット
	public void initData(StageInfoBase[] list) {
		// With random battle data enabled, the caller's list is ignored and replaced with 1 to 10
		// random stages.
		Configure config = AccessInstance<Configure>.access();
		if (config.enableRandomBattleData) {
			System.Random rnd = new System.Random();

			// Existing stages are cleared only in this branch; otherwise new stages are appended
			// to what _stageList already holds.
			clearStageList();

			int stageCount = rnd.Next(10)+1;
			list = new Info[stageCount];
			for(int stageNo=0; stageNo<stageCount; stageNo++) {
				Info stage = new Info();
				list[stageNo] = stage;

				stage.exp = (uint)rnd.Next(1000);
				stage.money = (uint)rnd.Next(1000);

				// Adding 1 to rnd.Next(5) gives 1 to 5 monsters; scale below is rnd.Next(100)
				// divided by 10, so 0.0 to 9.9.
				int monsterNum = rnd.Next (5)+1;
				stage.monsterNum = monsterNum;
				stage.monsterList = new Monster[monsterNum];
				for (int monsterNo=0; monsterNo<monsterNum; monsterNo++) {
					Monster monster = new Monster ();

					// initDummy must run first so that mstData exists before its modelId is set.
					monster.initDummy();

					monster.monsterId = (uint)rnd.Next (1000);
					monster.mstData.modelId = "mdl_" + string.Format ("{0:0000}", rnd.Next (1000));
					monster.slot = rnd.Next (10);
					monster.level = rnd.Next (5);
					monster.skillId = rnd.Next (1000);
					monster.skillRank = (uint)rnd.Next (100);
					monster.atkInterval = rnd.Next (3);
					monster.scale = (float)rnd.Next (100) / 10.0f;
					monster.money = (uint)rnd.Next (1000);
					monster.attack = (uint)rnd.Next (10);
					monster.defense = (uint)rnd.Next (10);
					monster.hp = (uint)rnd.Next (10);
					monster.arousal = 0;

					stage.monsterList [monsterNo] = monster;
				}

			}

		}

		foreach (StageInfoBase stageInfo in list) {
			foreach (var monsterInfo in stageInfo.GetMonsterList()) {
				if (monsterInfo == null) {
					continue;
				}

				//モンスターマスターおよび初期化
				monsterInfo.mstData = MonsterData.GetMonster(monsterInfo.monsterId);
				// With no master entry, a dummy is attached and stats are derived from it. The
				// continue then skips overwrite and skill-condition parsing for this monster.
				if(monsterInfo.mstData == null) {
					monsterInfo.mstData = new MonsterData.Info();
					monsterInfo.mstData.initDummy();
					monsterInfo.initParam();
					continue;
				}
				// Stats are derived before the overwrite below, since a later initParam would
				// replace the overwritten values.
				monsterInfo.initParam();

				//上書きステータス
				if(string.IsNullOrEmpty(monsterInfo.overwriteParam) == false) {
					// Recognised keys replace single stats and other keys are ignored; an ATK
					// entry of 300 replaces the computed attack with 300. uint.Parse throws on a
					// value that is not an unsigned integer. SCALE uses the invariant culture, so
					// a dot is the decimal separator on any device.
					KeyValuePair<string, string>[] param = ObneRix.Utility.DecodeStringParam(monsterInfo.overwriteParam);
					foreach (KeyValuePair<string, string> p in param) {
						switch (p.Key) {
						case "HP":
							monsterInfo.hp = uint.Parse (p.Value);
							break;
						case "ATK":
							monsterInfo.attack = uint.Parse (p.Value);
							break;
						case "DEF":
							monsterInfo.defense = uint.Parse (p.Value);
							break;
						case "SCALE":
							monsterInfo.scale = float.Parse (p.Value, System.Globalization.CultureInfo.InvariantCulture);
							break;
						case "AURA":
							monsterInfo.aura = uint.Parse (p.Value);
							break;
						}
					}
				}

				//アクションスキル発動条件
				if(string.IsNullOrEmpty(monsterInfo.skillCondition) == false ) {
					// ENEMY_HP and RATE values are parsed into enemyHp and rate; other keys are
					// ignored.
					KeyValuePair<string, string>[] param = ObneRix.Utility.DecodeStringParam(monsterInfo.skillCondition);
					foreach (KeyValuePair<string, string> p in param) {
						switch(p.Key) {
						case "ENEMY_HP":
							monsterInfo.enemyHp = uint.Parse(p.Value);
							break;
						case "RATE":
							monsterInfo.rate = uint.Parse(p.Value);
							break;
						}
					}
				}

			}
			// The stage is appended even when some of its monsters were null and skipped.
			this._stageList.Add (stageInfo);
		}

	}

}

}
