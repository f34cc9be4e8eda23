/*
 * Records per-quest KPI values under the string keys declared below, writing them with the base
 * class's SetValue and reading them with GetValue, and copies them into serializable snapshot
 * objects for sending and saving. StartReserveBattleData clears everything and raises the check
 * flag. During the battle, SetMainSlot, SetOpponentMainSlot, AddStageId and the count and damage
 * methods update keyed values; the per-stat setters only change a slot that was already stored.
 * GetBattleContinueInfo and GetBattleEndInfo refresh their snapshot from the keys and return
 * EncodeData's string only while the flag is set, otherwise an empty string. The Save methods hand
 * out the snapshot objects, and Load takes them back and pushes the end-of-quest fields into the
 * keys again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class KPIManager : AnalyticsManager<KPIManager>
{
	/// <summary>
	/// Keys for the base class's key store. SetBattleEndInfo reads each value back under the same
	/// key, so a value stored under a misspelled key never reaches the snapshot.
	/// </summary>
	public const					string				STAGE_ID                    = "stageId";                    //開始したステージ(先頭に空文字付き)
	public const					string				BATTLE_RESULT               = "battleResult";               //クエスト結果
	public const					string				RESULT_OF_CONTINUE          = "resultOfContinue";           //コンティニュー回数
	public const					string				BEFORE_USER_RANK            = "beforeUserRank";             //クエスト前のユーザランク
	public const					string				HIGHEST_OBNERIX_BONUS        = "highestObnerixBonus";         //一番高かったテトリスのボーナス
	public const					string				TOTAL_STACK_RELEASE         = "totalStackRelease";          //スタックリリース回数
	public const					string				TOTAL_OBNERIX_BONUS          = "totalObnerixBonus";           //テトリスのボーナス合計
	public const					string				MAIN_SLOT_1                 = "mainSlot1";                  //メインスロット1
	public const					string				MAIN_SLOT_2                 = "mainSlot2";                  //メインスロット2
	public const					string				MAIN_SLOT_3                 = "mainSlot3";                  //メインスロット3
	public const					string				MAIN_SLOT_4                 = "mainSlot4";                  //メインスロット4
	public const					string				MAIN_SLOT_HELPER            = "mainSlotHelper";             //助っ人スロット
	public const					string				SUB_SLOT_1                  = "subSlot1";                   //サブスロット1
	public const					string				SUB_SLOT_2                  = "subSlot2";                   //サブスロット2
	public const					string				SUB_SLOT_3                  = "subSlot3";                   //サブスロット3
	public const					string				SUB_SLOT_4                  = "subSlot4";                   //サブスロット4
	public const					string				SKILL_1                     = "skill1";                     //スキル1(メインスロット)
	public const					string				SKILL_2                     = "skill2";                     //スキル2(メインスロット)
	public const					string				SKILL_3                     = "skill3";                     //スキル3(メインスロット)
	public const					string				SKILL_4                     = "skill4";                     //スキル4(メインスロット)
	public const					string				SKILL_HELPER                = "skillHelper";                //スキル5(助っ人スロット)
	public const					string				TOTAL_STACK_DAMAGE          = "totalStackDamage";           //合計スタックダメージ
	public const					string				TOTAL_STACK_DAMAGE_ULONG    = "totalStackDamageULong";      //合計スタックダメージULONG
	public const					string				TOTAL_DAMAGE_FROM_ENEMY     = "totalDamageFromEnemy";       //被ダメージ(毒やトップアウトダメージ含む)
	public const					string				TOTAL_DAMAGE_FROM_ENEMY_ULONG     = "totalDamageFromEnemyULong";       //被ダメージ(毒やトップアウトダメージ含む)
	public const					string				TOTAL_HP                    = "totalHp";                    //最大HP
	public const					string				NOW_HP                      = "nowHp";                      //現在HP
	public const					string				STAGE_ID_ARRAY              = "stageIdArray";               //開始したステージのID(配列)
	public const					string				BATTLE_TIME                 = "battleTime";                 //戦闘経過時間
	public const					string				OBNERIX_PLAY_TIME            = "obnerixPlayTime";             //テトリスプレイ時間
	public const					string				TOTAL_STACK_LINE            = "totalStackLine";             //合計スタックライン数
	public const					string				OPPONENT_MAIN_SLOT_1        = "opponentMainSlot1";          //敵のメインスロット1
	public const					string				OPPONENT_MAIN_SLOT_2        = "opponentMainSlot2";          //敵のメインスロット2
	public const					string				OPPONENT_MAIN_SLOT_3        = "opponentMainSlot3";          //敵のメインスロット3
	public const					string				OPPONENT_MAIN_SLOT_4        = "opponentMainSlot4";          //敵のメインスロット4
	public const					string				OPPONENT_SUB_SLOT_1         = "opponentSubSlot1";           //敵のサブスロット1
	public const					string				OPPONENT_SUB_SLOT_2         = "opponentSubSlot2";           //敵のサブスロット2
	public const					string				OPPONENT_SUB_SLOT_3         = "opponentSubSlot3";           //敵のサブスロット3
	public const					string				OPPONENT_SUB_SLOT_4         = "opponentSubSlot4";           //敵のサブスロット4
	public const					string				OPPONENT_SKILL_1            = "opponentSkill1";             //敵のスキル1(メインスロット)
	public const					string				OPPONENT_SKILL_2            = "opponentSkill2";             //敵のスキル2(メインスロット)
	public const					string				OPPONENT_SKILL_3            = "opponentSkill3";             //敵のスキル3(メインスロット)
	public const					string				OPPONENT_SKILL_4            = "opponentSkill4";             //敵のスキル4(メインスロット)
	/// <summary>
	/// Result strings kept next to the keys; SetBattleEndInfo copies whatever string is stored
	/// under BATTLE_RESULT, so nothing here restricts the result to these three values.
	/// </summary>
	public const					string				WIN				            = "Win";						//勝ち
	public const					string				LOSE				        = "Lose";                       //負け
	public const					string				RETIRE				        = "Retire";                     //リタイア

	/// <summary>
	/// Its check flag decides whether GetBattleContinueInfo and GetBattleEndInfo return encoded
	/// data at all. Its stageIdList is the running list that AddStageId republishes as an array.
	/// </summary>
	private							BattleCheckData     _battleCheckData;		//クエスト開始～クエスト終了～再開までのデータ	
	private							BattleContinueInfo	_battleContinueInfo;	//コンティニュー分のデータ
	private							BattleEndInfo       _battleEndInfo;			//クエスト終了時のデータ
	/// <summary>
	/// When true, GetAvgTime and GetAvgLine divide by one more than the release count.
	/// ClearBattleEndInfo sets it back to false.
	/// </summary>
	private							bool                _avgAdjust = false;		//平均値調整フラグ

	/// <summary>
	/// The slot index passed to SetMainSlot, SetMainSlotHp and the other main-slot setters picks
	/// the key here. Index 4 is the helper slot, so valid indexes are 0 to 4.
	/// </summary>
	private				readonly	string[] 			mainSlotKey = { MAIN_SLOT_1, MAIN_SLOT_2, MAIN_SLOT_3, MAIN_SLOT_4, MAIN_SLOT_HELPER };
	private				readonly	string[]			subSlotKey = { SUB_SLOT_1, SUB_SLOT_2, SUB_SLOT_3, SUB_SLOT_4 };
	/// <summary>
	/// Kept parallel to mainSlotKey: the same index names a slot and its skill, which lets
	/// SetMainSlot store both with one index.
	/// </summary>
	private				readonly	string[]			skillKey = { SKILL_1, SKILL_2, SKILL_3, SKILL_4, SKILL_HELPER	};
	/// <summary>
	/// The opponent arrays have four entries and no helper, so opponent methods accept indexes 0 to
	/// 3 only.
	/// </summary>
	private				readonly	string[] 			opponentMainSlotKey = { OPPONENT_MAIN_SLOT_1, OPPONENT_MAIN_SLOT_2, OPPONENT_MAIN_SLOT_3, OPPONENT_MAIN_SLOT_4 };
	private				readonly	string[]			opponentSubSlotKey = { OPPONENT_SUB_SLOT_1, OPPONENT_SUB_SLOT_2, OPPONENT_SUB_SLOT_3, OPPONENT_SUB_SLOT_4 };
	private				readonly	string[]			opponentSkillKey = { OPPONENT_SKILL_1, OPPONENT_SKILL_2, OPPONENT_SKILL_3, OPPONENT_SKILL_4 };

	
	/// <summary>
	/// Per-quest marker object. Its flag is private and is only reachable through SetCheckFlag and
	/// IsStart.
	/// </summary>
	[System.Serializable]
	public class BattleCheckData
	{
		private			bool			checkFlag;
		public	List<string>			stageIdList;

		public BattleCheckData()
		{		
			// A new object always starts with the flag down, so anything that replaces it,
			// including ClearAllData, also stops encoded output until the flag is raised again.
			SetCheckFlag(false);
			stageIdList = new List<string>();
			stageIdList.Clear();
		}

		/// <summary>
		/// Only StartReserveBattleData raises the flag. A new instance is the only other way the
		/// flag changes, and that lowers it.
		/// </summary>
		public void	SetCheckFlag( bool value )
		{
			checkFlag = value;
		}

		/// <summary>
		/// True between StartReserveBattleData and the next clear, or when a loaded object was
		/// saved with the flag up.
		/// </summary>
		public bool IsStart()
		{
			return checkFlag;
		}
	}

	/// <summary>
	/// Snapshot for a continue. SetBattleContinueInfo fills only stageId, from the STAGE_ID key.
	/// </summary>
	[System.Serializable]
	public class BattleContinueInfo
	{
		public			string		stageId;
	}
		
	/// <summary>
	/// Stats of one team or opponent slot, built by the slot setters and stored whole under a slot
	/// key.
	/// </summary>
	[System.Serializable]
	public class SlotData
	{
		public			int 		monsterId;					//モンスターID		
		public			int 		level;						//レベル
		public			int 		skillLevel;					//スキルレベル
		public			int			useSkillId;					//使用スキルID
		public			int			leaderSkillId;				//リーダースキルID
		public			int 		hp;							//最大HP
		public			int 		attack;						//攻撃力			
		public			int 		defense;					//守備力

		/// <summary>
		/// Every field starts at 0, so a slot that was never set still logs and encodes as zeros
		/// rather than being absent.
		/// </summary>
		public SlotData()
		{
			initialize
			(
				0,	//int 		idVal, 
				0,    //int 		levelVal, 	
				0,	//int 		skillLevelVal, 		
				0,	//int			useSkillIdVal,				
				0,	//int			leaderSkillIdVal,			
				0,  //int 		hpVal, 					
				0,	//int 		attackVal, 				
				0	//int 		defenseVal 				
			);
		}

		/// <summary>
		/// Argument order matches the slot setters' parameters one for one, and the id argument
		/// goes into monsterId.
		/// </summary>
		public SlotData
		(
			int 		idVal, 
			int 		levelVal, 	
			int 		skillLevelVal, 		
			int			useSkillIdVal,				
			int			leaderSkillIdVal,			
			int 		hpVal, 					
			int 		attackVal, 				
			int 		defenseVal 				
		)
		{
			initialize(idVal, levelVal, skillLevelVal, useSkillIdVal, leaderSkillIdVal, hpVal, attackVal, defenseVal);
		}

		/// <summary>
		/// Shared by both constructors so the field assignments are written once.
		/// </summary>
		private void initialize
		(
			int 		idVal, 
			int 		levelVal, 	
			int 		skillLevelVal, 		
			int			useSkillIdVal,				
			int			leaderSkillIdVal,			
			int 		hpVal, 					
			int 		attackVal, 				
			int 		defenseVal 				
		)
		{
			monsterId   			= idVal;	
			level       			= levelVal; 
			skillLevel      		= skillLevelVal;	
			useSkillId          	= useSkillIdVal;		
			leaderSkillId       	= leaderSkillIdVal;	
			hp          			= hpVal;	
			attack      			= attackVal;		
			defense     			= defenseVal;
		}
	}

	/// <summary>
	/// Per-skill counters. useCount is raised by the CountUp methods and totalDamageULong by the
	/// AddDamage methods; the int totalDamage is only emptied by ConvertData.
	/// </summary>
	[System.Serializable]
	public class SkillData
	{
		public			int 		skillId = 0;				//スキルID
		public			int			useCount = 0;				//使用回数
		public			int			totalDamage = 0;			//与ダメージ
		public			ulong		totalDamageULong = 0;		//与ダメージULong

		public SkillData()
		{
			initialize(0);
		}

		/// <summary>
		/// Use count and damage always start at zero, so a new SkillData for a slot discards what
		/// the slot's skill had gathered.
		/// </summary>
		public SkillData(int id)
		{
			initialize(id);
		}

		/// <summary>
		/// Resets every counter, not only the id, so both constructors yield an empty tally.
		/// </summary>
		private void initialize(int id)
		{
			skillId = id;
			useCount = 0;
			totalDamage = 0;
			totalDamageULong = 0;
		}
	}

	/// <summary>
	/// Snapshot of the quest's result. SetBattleEndInfo overwrites all of it from the keys except
	/// the int totals totalStackDamage and totalDamageFromEnemy, which no key feeds.
	/// </summary>
	[System.Serializable]
	public class BattleEndInfo
	{
		public			string							battleResult;						//Win or Lose（勝ちor負け or リタイアのとき）
		public			int 							resultOfContinue;					//コンティニュー回数
		public			int 							beforeUserRank;						//クエスト前のユーザランク
		public			int 							highestObnerixBonus;					//一番高かったテトリスのボーナス
		public			int 							totalStackRelease;					//スタックリリース回数
		public			int 							totalObnerixBonus;					//テトリスのボーナス合計
		public			SlotData						mainSlot1;							//メインスロット1
		public			SlotData						mainSlot2;							//メインスロット2
		public			SlotData						mainSlot3;							//メインスロット3
		public			SlotData						mainSlot4;							//メインスロット4
		public			SlotData						mainSlotHelper;						//助っ人スロット
		public			SlotData						subSlot1;							//サブスロット1
		public			SlotData						subSlot2;							//サブスロット2
		public			SlotData						subSlot3;							//サブスロット3
		public			SlotData						subSlot4;							//サブスロット4
		public			SkillData						skill1;								//スキル1(メインスロット1)
		public			SkillData						skill2;								//スキル2(メインスロット2)
		public			SkillData						skill3;								//スキル3(メインスロット3)
		public			SkillData						skill4;								//スキル4(メインスロット4)
		public			SkillData						skillHelper;						//スキル5(助っ人スロット)
		public			int								totalStackDamage;					//合計スタックダメージ→Int型のデータを1プレイごとに送ったら桁が足りなくなる可能性が高い		
		public			ulong							totalStackDamageULong;				//上記が送れないときにこちらを使う
		public			int 							totalDamageFromEnemy;				//被ダメージ(毒やトップアウトダメージ含む)
		public			ulong							totalDamageFromEnemyULong;			//被ダメージ(毒やトップアウトダメージ含む)
		public			int 							totalHp;							//最大HP
		public			int 							nowHp;								//現在HP
		public			string							stageId;							//現在(終了時)のステージID
		public			string[]						stageIdArray;						//開始したステージID
		public			float 							battleTime;							//戦闘経過時間
		public			float							obnerixPlayTime;						//テトリスプレイ時間
		public			int 							totalStackLine;						//合計スタックライン数
		public			SlotData						opponentMainSlot1;					//敵のメインスロット1
		public			SlotData						opponentMainSlot2;					//敵のメインスロット2
		public			SlotData						opponentMainSlot3;					//敵のメインスロット3
		public			SlotData						opponentMainSlot4;					//敵のメインスロット4
		public			SlotData						opponentSubSlot1;					//敵のサブスロット1
		public			SlotData						opponentSubSlot2;					//敵のサブスロット2
		public			SlotData						opponentSubSlot3;					//敵のサブスロット3
		public			SlotData						opponentSubSlot4;					//敵のサブスロット4
		public			SkillData						opponentSkill1;						//敵のスキル1(メインスロット)
		public			SkillData						opponentSkill2;						//敵のスキル2(メインスロット)
		public			SkillData						opponentSkill3;						//敵のスキル3(メインスロット)
		public			SkillData						opponentSkill4;						//敵のスキル4(メインスロット)

		/// <summary>
		/// Fills every reference field with an empty object, so a fresh snapshot has no nulls. A
		/// later SetBattleEndInfo can still set them to null when a key is missing.
		/// </summary>
		public			BattleEndInfo()
		{
			battleResult = string.Empty;
			resultOfContinue = 0;
			beforeUserRank = 0;
			highestObnerixBonus = 0;
			totalStackRelease = 0;
			totalObnerixBonus = 0;
			mainSlot1 = new SlotData();
			mainSlot2 = new SlotData();
			mainSlot3 = new SlotData();
			mainSlot4 = new SlotData();
			mainSlotHelper = new SlotData();
			subSlot1 = new SlotData();
			subSlot2 = new SlotData();
			subSlot3 = new SlotData();
			subSlot4 = new SlotData();
			skill1 = new SkillData();
			skill2 = new SkillData();
			skill3 = new SkillData();
			skill4 = new SkillData();
			skillHelper = new SkillData();
			totalStackDamage = 0;
			totalStackDamageULong = 0;
			totalDamageFromEnemy = 0;
			totalDamageFromEnemyULong = 0;
			totalHp = 0;
			nowHp = 0;
			stageId = string.Empty;
			// The default array holds one empty string rather than no entries.
			stageIdArray = new string[] { string.Empty };
			battleTime = 0;
			obnerixPlayTime = 0;
			totalStackLine = 0;
			opponentMainSlot1 = new SlotData();
			opponentMainSlot2 = new SlotData();
			opponentMainSlot3 = new SlotData();
			opponentMainSlot4 = new SlotData();
			opponentSubSlot1 = new SlotData();
			opponentSubSlot2 = new SlotData();
			opponentSubSlot3 = new SlotData();
			opponentSubSlot4 = new SlotData();
			opponentSkill1 = new SkillData();
			opponentSkill2 = new SkillData();
			opponentSkill3 = new SkillData();
			opponentSkill4 = new SkillData();
		}
	}	

	/// <summary>
	/// Resets only the three snapshot objects; unlike ClearAllData it does not call ClearData.
	/// </summary>
	protected override void initialize()
	{
		ClearBattleCheckData();
		ClearBattleContinueInfo();
		ClearBattleEndInfo();
	}

	//KPIのデータを全て削除
	private void ClearAllData()
	{
		// The check data is replaced first, which lowers the flag; StartReserveBattleData relies
		// on this running before it raises the flag.
		ClearBattleCheckData();
		ClearBattleContinueInfo();
		ClearBattleEndInfo();
		// Also clears the base class's data, so values set through SetValue before this call do
		// not carry into the next quest.
		ClearData();
	}

	/// <summary>
	/// Copies the current STAGE_ID value into the continue snapshot. The getter, the Save method
	/// and ShowLog all call it first, so they see the latest stage.
	/// </summary>
	private void SetBattleContinueInfo()
	{
		// The snapshot can be null after Load receives a null object, so it is recreated before
		// being written.
		if (_battleContinueInfo == null)
		{
			_battleContinueInfo = new BattleContinueInfo();
		}

		//ダイアログ表示直前のデータをコンティニュー用クラスにコピー
		_battleContinueInfo.stageId						=  GetValue(STAGE_ID)                               != null	?	GetValue(STAGE_ID)			       as string		:	null;
	}

	/// <summary>
	/// Overwrites the end snapshot from the keys. A missing key gives null for reference fields and
	/// 0 for numbers, replacing the constructor's defaults.
	/// </summary>
	private void SetBattleEndInfo()
	{
		if (_battleEndInfo == null)
		{
			_battleEndInfo = new BattleEndInfo();
		}
		
		// With "as", a value of the wrong type becomes null instead of throwing.
		_battleEndInfo.battleResult						=  GetValue(BATTLE_RESULT)						    != null	?	GetValue(BATTLE_RESULT)			         as string											: null;
		// The direct casts here expect the value under each key to be of the field's exact type. A
		// missing key falls back to 0.
		_battleEndInfo.resultOfContinue					=  GetValue(RESULT_OF_CONTINUE)					    != null	?  (int)	GetValue(RESULT_OF_CONTINUE)				 				:	0;
		_battleEndInfo.beforeUserRank					=  GetValue(BEFORE_USER_RANK)                       != null	?	(int)	GetValue(BEFORE_USER_RANK)                                    :	0;
		_battleEndInfo.highestObnerixBonus				=  GetValue(HIGHEST_OBNERIX_BONUS)                   != null	?	(int)	GetValue(HIGHEST_OBNERIX_BONUS)                                :	0;
		_battleEndInfo.totalStackRelease				=  GetValue(TOTAL_STACK_RELEASE)                    != null	?	(int)	GetValue(TOTAL_STACK_RELEASE)                                 :	0;
		_battleEndInfo.totalObnerixBonus					=  GetValue(TOTAL_OBNERIX_BONUS)                     != null	?	(int)	GetValue(TOTAL_OBNERIX_BONUS)                                  :	0;
		// Slot and skill fields take the stored objects themselves, so the snapshot and the key
		// store may then refer to the same instances.
		_battleEndInfo.mainSlot1						=  GetValue(MAIN_SLOT_1)                            != null	?	GetValue(MAIN_SLOT_1)                      as SlotData            										: null;
		_battleEndInfo.mainSlot2						=  GetValue(MAIN_SLOT_2)                            != null	?	GetValue(MAIN_SLOT_2)                      as SlotData											: null;
		_battleEndInfo.mainSlot3						=  GetValue(MAIN_SLOT_3)                            != null	?	GetValue(MAIN_SLOT_3)                      as SlotData											: null;
		_battleEndInfo.mainSlot4						=  GetValue(MAIN_SLOT_4)                            != null	?	GetValue(MAIN_SLOT_4)                      as SlotData											: null;
		_battleEndInfo.mainSlotHelper					=  GetValue(MAIN_SLOT_HELPER)                       != null	?	GetValue(MAIN_SLOT_HELPER)                 as SlotData											: null;
		_battleEndInfo.subSlot1							=  GetValue(SUB_SLOT_1)                             != null	?	GetValue(SUB_SLOT_1)                       as SlotData											: null;
		_battleEndInfo.subSlot2							=  GetValue(SUB_SLOT_2)                             != null	?	GetValue(SUB_SLOT_2)                       as SlotData											: null;
		_battleEndInfo.subSlot3							=  GetValue(SUB_SLOT_3)                             != null	?	GetValue(SUB_SLOT_3)                       as SlotData											: null;
		_battleEndInfo.subSlot4							=  GetValue(SUB_SLOT_4)                             != null	?	GetValue(SUB_SLOT_4)                       as SlotData											: null;
		_battleEndInfo.skill1							=  GetValue(SKILL_1)                                != null	?	GetValue(SKILL_1)                          as SkillData										: null;
		_battleEndInfo.skill2							=  GetValue(SKILL_2)                                != null	?	GetValue(SKILL_2)                          as SkillData										: null;
		_battleEndInfo.skill3							=  GetValue(SKILL_3)                                != null	?	GetValue(SKILL_3)                          as SkillData										: null;
		_battleEndInfo.skill4							=  GetValue(SKILL_4)                                != null	?	GetValue(SKILL_4)                          as SkillData										: null;
		_battleEndInfo.skillHelper						=  GetValue(SKILL_HELPER)                           != null	?	GetValue(SKILL_HELPER)                     as SkillData										: null;
		// Only the ulong damage keys are read. The int totalStackDamage and totalDamageFromEnemy
		// fields keep whatever value the snapshot already had.
		_battleEndInfo.totalStackDamageULong			=  GetValue(TOTAL_STACK_DAMAGE_ULONG)				!= null ? (ulong) GetValue(TOTAL_STACK_DAMAGE_ULONG)												: 0;
		_battleEndInfo.totalDamageFromEnemyULong		=  GetValue(TOTAL_DAMAGE_FROM_ENEMY_ULONG)			!= null ? (ulong) GetValue(TOTAL_DAMAGE_FROM_ENEMY_ULONG)											: 0;		
		_battleEndInfo.totalHp							=  GetValue(TOTAL_HP)										!= null ? (int) GetValue(TOTAL_HP)																: 0;
		_battleEndInfo.nowHp							=  GetValue(NOW_HP)											!= null ? (int) GetValue(NOW_HP)																: 0;
		// Holds the stage currently under STAGE_ID, while the array below holds every stage added
		// through AddStageId since the last clear.
		_battleEndInfo.stageId							=  GetValue(STAGE_ID)                                       != null	? GetValue(STAGE_ID)			           as string											: null;										
		_battleEndInfo.stageIdArray						=  GetValue(STAGE_ID_ARRAY)							        != null	? GetValue(STAGE_ID_ARRAY)				   as string[]										: null;	                                    
		_battleEndInfo.battleTime						=  GetValue(BATTLE_TIME)									!= null	? (float) GetValue(BATTLE_TIME)																	: 0;
		_battleEndInfo.obnerixPlayTime					=  GetValue(OBNERIX_PLAY_TIME)                               != null	? (float) GetValue(OBNERIX_PLAY_TIME)							                                : 0;
		_battleEndInfo.totalStackLine					=  GetValue(TOTAL_STACK_LINE)                               != null	? (int) GetValue(TOTAL_STACK_LINE)								                                : 0;

		_battleEndInfo.opponentMainSlot1				=  GetValue(OPPONENT_MAIN_SLOT_1)							!= null	? GetValue(OPPONENT_MAIN_SLOT_1)            as SlotData										: null;
		_battleEndInfo.opponentMainSlot2				=  GetValue(OPPONENT_MAIN_SLOT_2)							!= null	? GetValue(OPPONENT_MAIN_SLOT_2)            as SlotData										: null;
		_battleEndInfo.opponentMainSlot3				=  GetValue(OPPONENT_MAIN_SLOT_3)							!= null	? GetValue(OPPONENT_MAIN_SLOT_3)            as SlotData										: null;
		_battleEndInfo.opponentMainSlot4				=  GetValue(OPPONENT_MAIN_SLOT_4)							!= null	? GetValue(OPPONENT_MAIN_SLOT_4)            as SlotData										: null;
		_battleEndInfo.opponentSubSlot1					=  GetValue(OPPONENT_SUB_SLOT_1)							!= null	? GetValue(OPPONENT_SUB_SLOT_1)             as SlotData										: null;										
		_battleEndInfo.opponentSubSlot2					=  GetValue(OPPONENT_SUB_SLOT_2)							!= null	? GetValue(OPPONENT_SUB_SLOT_2)             as SlotData										: null;										
		_battleEndInfo.opponentSubSlot3					=  GetValue(OPPONENT_SUB_SLOT_3)							!= null	? GetValue(OPPONENT_SUB_SLOT_3)             as SlotData										: null;										
		_battleEndInfo.opponentSubSlot4					=  GetValue(OPPONENT_SUB_SLOT_4)							!= null	? GetValue(OPPONENT_SUB_SLOT_4)             as SlotData										: null;										
		_battleEndInfo.opponentSkill1					=  GetValue(OPPONENT_SKILL_1)								!= null	? GetValue(OPPONENT_SKILL_1)                as SkillData										    : null;										
		_battleEndInfo.opponentSkill2					=  GetValue(OPPONENT_SKILL_2)								!= null	? GetValue(OPPONENT_SKILL_2)                as SkillData										    : null;										
		_battleEndInfo.opponentSkill3					=  GetValue(OPPONENT_SKILL_3)                               != null	? GetValue(OPPONENT_SKILL_3)                as SkillData										    : null;                                        
		_battleEndInfo.opponentSkill4					=  GetValue(OPPONENT_SKILL_4)                               != null	? GetValue(OPPONENT_SKILL_4)                as SkillData										    : null;										           
	}

	/// <summary>
	/// Restores a loaded end snapshot into the key store, so counting after a reload continues from
	/// the saved totals instead of from zero.
	/// </summary>
	private void LoadAllData()
	{
		// Load may pass a null snapshot; then no key is touched and the store keeps whatever it
		// already held.
		if (_battleEndInfo == null)
		{
			return;
		}

		// Null fields are passed through as they are, so a slot that was null when saved is stored
		// as null, and the per-stat setters will then skip it.
		SetValue(BATTLE_RESULT			   		, _battleEndInfo.battleResult);				   		
		SetValue(RESULT_OF_CONTINUE		   		, _battleEndInfo.resultOfContinue);		   		
		SetValue(BEFORE_USER_RANK		   		, _battleEndInfo.beforeUserRank);			   		
		SetValue(HIGHEST_OBNERIX_BONUS	   		, _battleEndInfo.highestObnerixBonus);		   		
		SetValue(TOTAL_STACK_RELEASE	   		, _battleEndInfo.totalStackRelease);		   		
		SetValue(TOTAL_OBNERIX_BONUS		   		, _battleEndInfo.totalObnerixBonus);		   		
		SetValue(MAIN_SLOT_1			   		, _battleEndInfo.mainSlot1);				   		
		SetValue(MAIN_SLOT_2			   		, _battleEndInfo.mainSlot2);				   		
		SetValue(MAIN_SLOT_3			   		, _battleEndInfo.mainSlot3);				   		
		SetValue(MAIN_SLOT_4			   		, _battleEndInfo.mainSlot4);				   		
		SetValue(MAIN_SLOT_HELPER                                   , _battleEndInfo.mainSlotHelper);                               
		SetValue(SUB_SLOT_1			                                , _battleEndInfo.subSlot1);                                     
		SetValue(SUB_SLOT_2			                                , _battleEndInfo.subSlot2);                                     
		SetValue(SUB_SLOT_3			                                , _battleEndInfo.subSlot3);                                     
		SetValue(SUB_SLOT_4			                                , _battleEndInfo.subSlot4);                                     
		SetValue(SKILL_1			                                , _battleEndInfo.skill1);                                       
		SetValue(SKILL_2			                                , _battleEndInfo.skill2);                                       
		SetValue(SKILL_3			                                , _battleEndInfo.skill3);                                       
		SetValue(SKILL_4			                                , _battleEndInfo.skill4);                                       
		SetValue(SKILL_HELPER                                       , _battleEndInfo.skillHelper);                                       
		// The damage totals are restored from the ulong fields under the ulong keys, which are the
		// keys SetBattleEndInfo reads.
		SetValue(TOTAL_STACK_DAMAGE_ULONG		, _battleEndInfo.totalStackDamageULong);		   		
		SetValue(TOTAL_DAMAGE_FROM_ENEMY_ULONG	, _battleEndInfo.totalDamageFromEnemyULong);   		
		SetValue(TOTAL_HP				   		, _battleEndInfo.totalHp);					   		
		SetValue(NOW_HP							, _battleEndInfo.nowHp);								
		SetValue(STAGE_ID				   		, _battleEndInfo.stageId);					   		
		SetValue(STAGE_ID_ARRAY					, _battleEndInfo.stageIdArray);								
		SetValue(BATTLE_TIME					, _battleEndInfo.battleTime);						
		SetValue(OBNERIX_PLAY_TIME		   		, _battleEndInfo.obnerixPlayTime);				   		
		SetValue(TOTAL_STACK_LINE                                   , _battleEndInfo.totalStackLine);                               
		SetValue(OPPONENT_MAIN_SLOT_1                               , _battleEndInfo.opponentMainSlot1);                            
		SetValue(OPPONENT_MAIN_SLOT_2                               , _battleEndInfo.opponentMainSlot2);                            
		SetValue(OPPONENT_MAIN_SLOT_3                               , _battleEndInfo.opponentMainSlot3);                            
		SetValue(OPPONENT_MAIN_SLOT_4                               , _battleEndInfo.opponentMainSlot4);                            
		SetValue(OPPONENT_SUB_SLOT_1                                , _battleEndInfo.opponentSubSlot1);                             
		SetValue(OPPONENT_SUB_SLOT_2                                , _battleEndInfo.opponentSubSlot2);                             
		SetValue(OPPONENT_SUB_SLOT_3                                , _battleEndInfo.opponentSubSlot3);                             
		SetValue(OPPONENT_SUB_SLOT_4                                , _battleEndInfo.opponentSubSlot4);                             
		SetValue(OPPONENT_SKILL_1                                   , _battleEndInfo.opponentSkill1);                               
		SetValue(OPPONENT_SKILL_2                                   , _battleEndInfo.opponentSkill2);                               
		SetValue(OPPONENT_SKILL_3                                   , _battleEndInfo.opponentSkill3);                                
		SetValue(OPPONENT_SKILL_4                                   , _battleEndInfo.opponentSkill4);                               

		// Runs after all SetValue calls and changes only _battleEndInfo and the skill objects it
		// refers to.
		ConvertData();
	}

	//Int型の値をULong型に変換
	private void ConvertData()
	{
		// Moves damage totals from the int fields into the ulong fields of _battleEndInfo.
		if (_battleEndInfo == null)
		{
			return;
		}

		// Example: totalStackDamage 1200 sets totalStackDamageULong to 1200 and the int to 0. The
		// ulong value is replaced, not added to, and a second call finds 0 and leaves it alone.
		// Zero or negative ints are skipped, so no negative number is cast to ulong.
		if (_battleEndInfo.totalStackDamage > 0)
		{
			_battleEndInfo.totalStackDamageULong = (ulong)_battleEndInfo.totalStackDamage;
			_battleEndInfo.totalStackDamage = 0;
		}

		if (_battleEndInfo.totalDamageFromEnemy > 0)
		{
			_battleEndInfo.totalDamageFromEnemyULong = (ulong)_battleEndInfo.totalDamageFromEnemy;
			_battleEndInfo.totalDamageFromEnemy = 0;
		}

		// Each skill is null-checked because SetBattleEndInfo or a loaded snapshot can leave a
		// skill field null.
		if (_battleEndInfo.skill1 != null && _battleEndInfo.skill1.totalDamage > 0)
		{
			_battleEndInfo.skill1.totalDamageULong = (ulong)_battleEndInfo.skill1.totalDamage;
			_battleEndInfo.skill1.totalDamage = 0;
		}
		if (_battleEndInfo.skill2 != null && _battleEndInfo.skill2.totalDamage > 0)
		{
			_battleEndInfo.skill2.totalDamageULong = (ulong)_battleEndInfo.skill2.totalDamage;
			_battleEndInfo.skill2.totalDamage = 0;
		}
		if (_battleEndInfo.skill3 != null && _battleEndInfo.skill3.totalDamage > 0)
		{
			_battleEndInfo.skill3.totalDamageULong = (ulong)_battleEndInfo.skill3.totalDamage;
			_battleEndInfo.skill3.totalDamage = 0;
		}
		if (_battleEndInfo.skill4 != null && _battleEndInfo.skill4.totalDamage > 0)
		{
			_battleEndInfo.skill4.totalDamageULong = (ulong)_battleEndInfo.skill4.totalDamage;
			_battleEndInfo.skill4.totalDamage = 0;
		}
		
		// The opponent skills are converted in the same way. The helper skill has no step here, so
		// its int totalDamage is left as it is.
		if (_battleEndInfo.opponentSkill1 != null && _battleEndInfo.opponentSkill1.totalDamage > 0)
		{
			_battleEndInfo.opponentSkill1.totalDamageULong = (ulong)_battleEndInfo.opponentSkill1.totalDamage;
			_battleEndInfo.opponentSkill1.totalDamage = 0;
		}
		if (_battleEndInfo.opponentSkill2 != null && _battleEndInfo.opponentSkill2.totalDamage > 0)
		{
			_battleEndInfo.opponentSkill2.totalDamageULong = (ulong)_battleEndInfo.opponentSkill2.totalDamage;
			_battleEndInfo.opponentSkill2.totalDamage = 0;
		}
		if (_battleEndInfo.opponentSkill3 != null && _battleEndInfo.opponentSkill3.totalDamage > 0)
		{
			_battleEndInfo.opponentSkill3.totalDamageULong = (ulong)_battleEndInfo.opponentSkill3.totalDamage;
			_battleEndInfo.opponentSkill3.totalDamage = 0;
		}
		if (_battleEndInfo.opponentSkill4 != null && _battleEndInfo.opponentSkill4.totalDamage > 0)
		{
			_battleEndInfo.opponentSkill4.totalDamageULong = (ulong)_battleEndInfo.opponentSkill4.totalDamage;
			_battleEndInfo.opponentSkill4.totalDamage = 0;
		}
	}

	//KPIのデータを保持するためのバッファ保存開始
	public void StartReserveBattleData()
	{
		// Begins a quest's tracking: every snapshot and the key store are cleared, and then the
		// flag is raised.
		ClearAllData();
		// Must follow ClearAllData, because that call replaces the check data with a new object
		// whose flag is false.
		_battleCheckData.SetCheckFlag(true);
	}

	//KPIのデータを保持するためのバッファ保存終了
	public void EndReserveBattleData()
	{
		// After this the flag is down, so both Get methods return empty strings until
		// StartReserveBattleData is called again.
		ClearAllData();
	}

	//クエストに行ったかチェックするためのデータ削除
	public void ClearBattleCheckData()
	{
		// A new object also drops the stage list that AddStageId built.
		_battleCheckData = new BattleCheckData();
	}

	//KPIのコンティニュー用のデータ削除
	public void ClearBattleContinueInfo()
	{
		// Starts with an empty stageId, but the next SetBattleContinueInfo replaces it with the
		// STAGE_ID value or null.
		_battleContinueInfo = new BattleContinueInfo();
		_battleContinueInfo.stageId		= string.Empty;
	}

	//KPIコンティニュー用のデータを取得
	public string GetBattleContinueInfo()
	{
		// Stays empty whenever the check data is missing or the flag is down.
		string data = string.Empty;

		//コンティニュー前の最新のデータ取得
		SetBattleContinueInfo();

		// The continue snapshot was just created if missing, so only a null check data, possible
		// after Load, can end here.
		if (_battleCheckData == null || _battleContinueInfo == null)
		{
			return data;
		}

		// Encoding happens only for a quest started with StartReserveBattleData, or for a loaded
		// check object whose flag is up.
		if (_battleCheckData.IsStart())
		{
			data = EncodeData(_battleContinueInfo);
		}

		return data;
	}

	//KPIデータをクリア
	public void ClearBattleEndInfo()
	{
		// Resets the averaging flag along with the snapshot, so a new quest starts unadjusted.
		_battleEndInfo = new BattleEndInfo();
		_avgAdjust = false;
	}

	//KPIデータを取得
	public string GetBattleEndInfo()
	{
		// As with the continue data, the result is empty unless the check flag is up.
		string data = string.Empty;

		//クエスト終了時の最新のデータ取得
		SetBattleEndInfo();

		// _battleEndInfo cannot be null after SetBattleEndInfo; a null _battleCheckData after Load
		// can end here.
		if (_battleCheckData == null || _battleEndInfo == null)
		{
			return data;
		}

		// The whole snapshot is encoded, including the int damage fields left at whatever value
		// they had.
		if (_battleCheckData.IsStart())
		{
			data = EncodeData(_battleEndInfo);
		}

		return data;
	}

	//戦闘経過時間を取得
	public float GetBattleTime()
	{
		// Reads the snapshot, not the BATTLE_TIME key, so the value is from the last
		// SetBattleEndInfo or Load rather than the live key.
		if (_battleEndInfo == null)
		{
			return 0;
		}

		return _battleEndInfo.battleTime;
	}

	//メインスロット設定
	public void SetMainSlot(int slot, int id, int level, int skillLevel, int useSkillId, int leaderSkillId, int hp, int attack, int defense)
	{
		// Checks both arrays so that one index is valid for the slot key and its skill key; 0 to 4
		// pass, and 4 is the helper.
		if (slot < 0 || slot >= mainSlotKey.Length || slot >= skillKey.Length)
		{
			return;
		}

		// Replaces the slot with new stats, so values set earlier through SetMainSlotHp and the
		// like are lost.
		SetValue(mainSlotKey[slot],	 	new SlotData(id, level, skillLevel, useSkillId, leaderSkillId, hp, attack, defense));
		// A new SkillData with the slot's skill id also resets that skill's use count and damage
		// to zero, so set a slot before counting its skill.
		SetValue(skillKey[slot],	 	new SkillData(useSkillId));
	}

	/// <summary>
	/// Changes one stat of an existing main slot; index range is 0 to 4, as in SetMainSlot.
	/// </summary>
	public void SetMainSlotHp(int slot, int hp)
	{
		if (slot < 0 || slot >= mainSlotKey.Length)
		{
			return;
		}

		// A missing key or a value that is not a SlotData gives null here.
		SlotData slotData = GetValue(mainSlotKey[slot])			as SlotData;

		// Without a prior SetMainSlot for this index there is nothing to update, and the call does
		// nothing.
		if (slotData != null)
		{
			slotData.hp = hp;
			// Writing back under the same key keeps the store up to date however it holds the
			// object.
			SetValue(mainSlotKey[slot], slotData);
		}
	}

	public void SetMainSlotAttack(int slot, int attack)
	{
		if (slot < 0 || slot >= mainSlotKey.Length)
		{
			return;
		}

		SlotData slotData = GetValue(mainSlotKey[slot])			as SlotData;

		if (slotData != null)
		{
			slotData.attack = attack;
			SetValue(mainSlotKey[slot], slotData);
		}
	}

	public void SetMainSlotDefense(int slot, int defense)
	{
		if (slot < 0 || slot >= mainSlotKey.Length)
		{
			return;
		}

		SlotData slotData = GetValue(mainSlotKey[slot])			as SlotData;

		if (slotData != null)
		{
			slotData.defense = defense;
			SetValue(mainSlotKey[slot], slotData);
		}
	}

	/// <summary>
	/// Only the slot is stored; sub slots have no skill entry, and valid indexes are 0 to 3.
	/// </summary>
	public void SetSubSlot(int slot, int id, int level, int skillLevel, int useSkillId, int leaderSkillId, int hp, int attack, int defense)
	{
		if (slot < 0 || slot >= subSlotKey.Length)
		{
			return;
		}
		
		SetValue(subSlotKey[slot], 		new SlotData(id, level, skillLevel, useSkillId, leaderSkillId, hp, attack, defense));
	}

	/// <summary>
	/// Like SetMainSlot for the opponent side, with four slots and no helper; it also resets that
	/// slot's opponent skill tally.
	/// </summary>
	public void SetOpponentMainSlot(int slot, int id, int level, int skillLevel, int useSkillId, int leaderSkillId, int hp, int attack, int defense)
	{
		// Both opponent arrays have four entries, so indexes 0 to 3 pass.
		if (slot < 0 || slot >= opponentMainSlotKey.Length || slot >= opponentSkillKey.Length)
		{
			return;
		}

		// Replaces any earlier opponent slot, including stats set through the opponent per-stat
		// setters.
		SetValue(opponentMainSlotKey[slot],	 	new SlotData(id, level, skillLevel, useSkillId, leaderSkillId, hp, attack, defense));
		SetValue(opponentSkillKey[slot],	 	new SkillData(useSkillId));
	}

	/// <summary>
	/// The opponent per-stat setters follow the same rule as the main ones: they only change a slot
	/// already stored by SetOpponentMainSlot.
	/// </summary>
	public void SetOpponentMainSlotHp(int slot, int hp)
	{
		if (slot < 0 || slot >= opponentMainSlotKey.Length)
		{
			return;
		}

		SlotData slotData = GetValue(opponentMainSlotKey[slot])			as SlotData;

		if (slotData != null)
		{
			slotData.hp = hp;
			SetValue(opponentMainSlotKey[slot], slotData);
		}
	}

	public void SetOpponentMainSlotAttack(int slot, int attack)
	{
		if (slot < 0 || slot >= opponentMainSlotKey.Length)
		{
			return;
		}

		SlotData slotData = GetValue(opponentMainSlotKey[slot])			as SlotData;

		if (slotData != null)
		{
			slotData.attack = attack;
			SetValue(opponentMainSlotKey[slot], slotData);
		}
	}

	public void SetOpponentMainSlotDefense(int slot, int defense)
	{
		if (slot < 0 || slot >= opponentMainSlotKey.Length)
		{
			return;
		}

		SlotData slotData = GetValue(opponentMainSlotKey[slot])			as SlotData;

		if (slotData != null)
		{
			slotData.defense = defense;
			SetValue(opponentMainSlotKey[slot], slotData);
		}
	}

	/// <summary>
	/// Sub slots of the opponent use indexes 0 to 3 and store no skill entry.
	/// </summary>
	public void SetOpponentSubSlot(int slot, int id, int level, int skillLevel, int useSkillId, int leaderSkillId, int hp, int attack, int defense)
	{
		if (slot < 0 || slot >= opponentSubSlotKey.Length)
		{
			return;
		}

		SetValue(opponentSubSlotKey[slot], 		new SlotData(id, level, skillLevel, useSkillId, leaderSkillId, hp, attack, defense));
	}

	/// <summary>
	/// Index 4 counts the helper's skill.
	/// </summary>
	public void CountUpSkillUse(int slot)
	{
		if (slot < 0 || slot >= skillKey.Length)
		{
			return;
		}

		// The SkillData exists only after SetMainSlot for this index or a Load that restored it.
		SkillData skillData = GetValue(skillKey[slot])			as SkillData;

		// Missing skill data makes the call do nothing, so uses counted before SetMainSlot are not
		// recorded.
		if (skillData != null)
		{
			skillData.useCount++;
			SetValue(skillKey[slot], skillData);
		}
	}

	public void CountUpOpponentSkillUse(int slot)
	{
		if (slot < 0 || slot >= opponentSkillKey.Length)
		{
			return;
		}

		SkillData skillData = GetValue(opponentSkillKey[slot])			as SkillData;

		if (skillData != null)
		{
			skillData.useCount++;
			SetValue(opponentSkillKey[slot], skillData);
		}
	} 

	/// <summary>
	/// Damage accumulates in the ulong field only; the int totalDamage is not touched.
	/// </summary>
	public void AddSkillDamage(int slot, ulong damage)
	{
		if (slot < 0 || slot >= skillKey.Length)
		{
			return;
		}
		
		SkillData skillData = GetValue(skillKey[slot])			as SkillData;
		
		if (skillData != null)
		{
			// Example: 4,000,000,000 added twice gives 8,000,000,000, which a 32-bit int field
			// could not hold.
			skillData.totalDamageULong += damage;
			SetValue(skillKey[slot], skillData);
		}
	}

	/// <summary>
	/// Same rule on the opponent side, with indexes 0 to 3.
	/// </summary>
	public void AddOpponentSkillDamage(int slot, ulong damage)
	{
		if (slot < 0 || slot >= opponentSkillKey.Length)
		{
			return;
		}
		
		SkillData skillData = GetValue(opponentSkillKey[slot])			as SkillData;
		
		if (skillData != null)
		{
			skillData.totalDamageULong += damage;
			SetValue(opponentSkillKey[slot], skillData);
		}
	}

	/// <summary>
	/// Appends a stage and republishes the full list as an array under STAGE_ID_ARRAY.
	/// </summary>
	public void AddStageId(string stageId)
	{
		// Does nothing when the check data or its list is null, which can follow a Load with such
		// data.
		if (_battleCheckData != null && _battleCheckData.stageIdList != null)
		{
			// Duplicates and null ids are appended as given; nothing is filtered.
			_battleCheckData.stageIdList.Add(stageId);
			// A new array is built on every call, so the keyed value is a copy and later Adds do
			// not change it until stored again.
			SetValue(STAGE_ID_ARRAY, _battleCheckData.stageIdList.ToArray());
		}
	}

	/// <summary>
	/// Called with no argument it turns the adjustment on; ClearBattleEndInfo turns it off.
	/// </summary>
	public void SetAvgAdjust(bool flg = true)
	{
		_avgAdjust = flg;
	}
	
	/// <summary>
	/// Average Obnerix play time per stack release, in whole units of the stored time.
	/// </summary>
	public int GetAvgTime()
	{
		// Either key missing gives 0 rather than a partial result.
		if (GetValue(OBNERIX_PLAY_TIME) == null || GetValue(TOTAL_STACK_RELEASE) == null)
		{
			return 0;
		}
		
		// FloorToInt drops the fraction first: a stored 95.7 becomes 95.
		int avgTime = Mathf.FloorToInt((float)GetValue(OBNERIX_PLAY_TIME));

		int stackRelease = (int)GetValue(TOTAL_STACK_RELEASE);

		// With zero releases there is no division, and the whole floored time is returned.
		if (stackRelease > 0)
		{
			// The adjustment adds one to the divisor.
			int adjustVal = (_avgAdjust) ? 1 : 0;

			// Example: time 95, releases 4: unadjusted 95 / 4 = 23 with integer division; adjusted
			// 95 / 5 = 19.
			avgTime = avgTime / (stackRelease + adjustVal);
		}

		return avgTime;
	}

	/// <summary>
	/// Average stack lines per stack release, truncated to an int.
	/// </summary>
	public int GetAvgLine()
	{
		if (GetValue(TOTAL_STACK_LINE) == null || GetValue(TOTAL_STACK_RELEASE) == null)
		{
			return 0;
		}
		
		// Both values are cast straight to int, so each key must hold an int.
		int totalStackLine = (int)GetValue(TOTAL_STACK_LINE);
		
		int stackRelease = (int)GetValue(TOTAL_STACK_RELEASE);
		
		// With zero releases the total line count is returned unchanged.
		if (stackRelease > 0)
		{
			int adjustVal = (_avgAdjust) ? 1 : 0;

			// Example: 37 lines over 4 releases gives 9; with the adjustment, 37 / 5 gives 7.
			totalStackLine = totalStackLine / (stackRelease + adjustVal);
		}

		return totalStackLine;
	}

	//保存するデータを取得
	public BattleCheckData SaveBattleCheckData()
	{
		// Returns the live object without refreshing anything, so changes the caller makes to it
		// affect this manager.
		return _battleCheckData;
	}

	//保存するデータを取得
	public BattleContinueInfo SaveBattleContinueInfo()
	{
		//保存する直前の最新のデータを取得
		SetBattleContinueInfo();

		// Refreshed from the STAGE_ID key first; the returned object is the manager's own
		// instance.
		return _battleContinueInfo;
	}

	//保存するデータを取得
	public BattleEndInfo SaveBattleEndInfo()
	{
		//保存する直前の最新のデータを取得
		SetBattleEndInfo(); 

		// The snapshot is refreshed first, so it reflects the keys at this moment, and the
		// returned instance is still shared with the manager.
		return _battleEndInfo;
	}

	//読み込んだデータを代入
	public void Load(BattleCheckData battleCheckData, BattleContinueInfo battleContinueInfo, BattleEndInfo battleEndInfo)
	{
		// The objects are kept as given, not copied, and any of them may be null.
		_battleCheckData = battleCheckData;
		_battleContinueInfo = battleContinueInfo;
		_battleEndInfo = battleEndInfo;
		// Only the end snapshot is pushed back into the keys; the continue snapshot's stageId is
		// not written to STAGE_ID here.
		LoadAllData();
	}

	/// <summary>
	/// Writes the current KPI values to the Unity console for checking.
	/// </summary>
	public void ShowLog()
	{
		Debug.Log("************[KPI DATA]************");

		// Refreshes the continue snapshot, so calling this also changes what
		// SaveBattleContinueInfo would return.
		SetBattleContinueInfo(); 
		if (_battleContinueInfo != null)
		{
			Debug.Log("stageId:" + _battleContinueInfo.stageId);
		}
	
		// Refreshes the end snapshot from the keys, overwriting any loaded values that have not
		// been pushed back.
		SetBattleEndInfo(); 
		if (_battleEndInfo != null)
		{
			Debug.Log("クエスト結果:" 					+ _battleEndInfo.battleResult);
			Debug.Log("コンティニュー回数:" 			+ _battleEndInfo.resultOfContinue);
			Debug.Log("クエスト前のユーザランク:" 		+ _battleEndInfo.beforeUserRank);
			Debug.Log("一番高かったテトリスのボーナス:" 	+ _battleEndInfo.highestObnerixBonus);
			Debug.Log("スタックリリース回数:" 			+ _battleEndInfo.totalStackRelease);
			Debug.Log("合計スタックライン数:" 			+ _battleEndInfo.totalStackLine);
			Debug.Log("テトリスのボーナス合計:" 			+ _battleEndInfo.totalObnerixBonus);
            if (_battleEndInfo.mainSlot1 != null)
			    Debug.Log("メインスロット1 モンスターID:" +_battleEndInfo.mainSlot1.monsterId + " レベル:" + _battleEndInfo.mainSlot1.level + " スキルレベル:" + _battleEndInfo.mainSlot1.skillLevel
				          + " スキルID:" + _battleEndInfo.mainSlot1.useSkillId + " リーダースキルID:" + _battleEndInfo.mainSlot1.leaderSkillId
					      + " 最大HP:" + _battleEndInfo.mainSlot1.hp + " 攻撃力:" + _battleEndInfo.mainSlot1.attack + " 守備力:" + _battleEndInfo.mainSlot1.defense);
            if (_battleEndInfo.mainSlot2 != null)
			    Debug.Log("メインスロット2 モンスターID:" +_battleEndInfo.mainSlot2.monsterId + " レベル:" + _battleEndInfo.mainSlot2.level + " スキルレベル:" + _battleEndInfo.mainSlot2.skillLevel
				          + " スキルID:" + _battleEndInfo.mainSlot2.useSkillId + " リーダースキルID:" + _battleEndInfo.mainSlot2.leaderSkillId
					      + " 最大HP:" + _battleEndInfo.mainSlot2.hp + " 攻撃力:" + _battleEndInfo.mainSlot2.attack + " 守備力:" + _battleEndInfo.mainSlot2.defense);
            if (_battleEndInfo.mainSlot3 != null)
			    Debug.Log("メインスロット3 モンスターID:" +_battleEndInfo.mainSlot3.monsterId + " レベル:" + _battleEndInfo.mainSlot3.level + " スキルレベル:" + _battleEndInfo.mainSlot3.skillLevel
				          + " スキルID:" + _battleEndInfo.mainSlot3.useSkillId + " リーダースキルID:" + _battleEndInfo.mainSlot3.leaderSkillId
					      + " 最大HP:" + _battleEndInfo.mainSlot3.hp + " 攻撃力:" + _battleEndInfo.mainSlot3.attack + " 守備力:" + _battleEndInfo.mainSlot3.defense);
            if (_battleEndInfo.mainSlot4 != null)
			    Debug.Log("メインスロット4 モンスターID:" +_battleEndInfo.mainSlot4.monsterId + " レベル:" + _battleEndInfo.mainSlot4.level + " スキルレベル:" + _battleEndInfo.mainSlot4.skillLevel
				          + " スキルID:" + _battleEndInfo.mainSlot4.useSkillId + " リーダースキルID:" + _battleEndInfo.mainSlot4.leaderSkillId
					      + " 最大HP:" + _battleEndInfo.mainSlot4.hp + " 攻撃力:" + _battleEndInfo.mainSlot4.attack + " 守備力:" + _battleEndInfo.mainSlot4.defense);
            if (_battleEndInfo.mainSlotHelper != null)
			    Debug.Log("助っ人 モンスターID:" +_battleEndInfo.mainSlotHelper.monsterId + " レベル:" + _battleEndInfo.mainSlotHelper.level + " スキルレベル:" + _battleEndInfo.mainSlotHelper.skillLevel
				          + " スキルID:" + _battleEndInfo.mainSlotHelper.useSkillId + " リーダースキルID:" + _battleEndInfo.mainSlotHelper.leaderSkillId
					      + " 最大HP:" + _battleEndInfo.mainSlotHelper.hp + " 攻撃力:" + _battleEndInfo.mainSlotHelper.attack + " 守備力:" + _battleEndInfo.mainSlotHelper.defense);
            if (_battleEndInfo.subSlot1 != null)
			    Debug.Log("サブスロット1 モンスターID:" +_battleEndInfo.subSlot1.monsterId + " レベル:" + _battleEndInfo.subSlot1.level + " スキルレベル:" + _battleEndInfo.subSlot1.skillLevel
				          + " スキルID:" + _battleEndInfo.subSlot1.useSkillId + " リーダースキルID:" + _battleEndInfo.subSlot1.leaderSkillId
					      + " 最大HP:" + _battleEndInfo.subSlot1.hp + " 攻撃力:" + _battleEndInfo.subSlot1.attack + " 守備力:" + _battleEndInfo.subSlot1.defense);
            if (_battleEndInfo.subSlot2 != null)
			    Debug.Log("サブスロット2 モンスターID:" +_battleEndInfo.subSlot2.monsterId + " レベル:" + _battleEndInfo.subSlot2.level + " スキルレベル:" + _battleEndInfo.subSlot2.skillLevel
				          + " スキルID:" + _battleEndInfo.subSlot2.useSkillId + " リーダースキルID:" + _battleEndInfo.subSlot2.leaderSkillId
					      + " 最大HP:" + _battleEndInfo.subSlot2.hp + " 攻撃力:" + _battleEndInfo.subSlot2.attack + " 守備力:" + _battleEndInfo.subSlot2.defense);
            if (_battleEndInfo.subSlot3 != null)
			    Debug.Log("サブスロット3 モンスターID:" +_battleEndInfo.subSlot3.monsterId + " レベル:" + _battleEndInfo.subSlot3.level + " スキルレベル:" + _battleEndInfo.subSlot3.skillLevel
				          + " スキルID:" + _battleEndInfo.subSlot3.useSkillId + " リーダースキルID:" + _battleEndInfo.subSlot3.leaderSkillId
					      + " 最大HP:" + _battleEndInfo.subSlot3.hp + " 攻撃力:" + _battleEndInfo.subSlot3.attack + " 守備力:" + _battleEndInfo.subSlot3.defense);
            if (_battleEndInfo.subSlot4 != null)
			    Debug.Log("サブスロット4 モンスターID:" +_battleEndInfo.subSlot4.monsterId + " レベル:" + _battleEndInfo.subSlot4.level + " スキルレベル:" + _battleEndInfo.subSlot4.skillLevel
				          + " スキルID:" + _battleEndInfo.subSlot4.useSkillId + " リーダースキルID:" + _battleEndInfo.subSlot4.leaderSkillId
					      + " 最大HP:" + _battleEndInfo.subSlot4.hp + " 攻撃力:" + _battleEndInfo.subSlot4.attack + " 守備力:" + _battleEndInfo.subSlot4.defense);
            // Damage is logged from the ulong field, where AddSkillDamage accumulates it.
            if (_battleEndInfo.skill1 != null)
			    Debug.Log("スロット1のスキル スキルID:" + _battleEndInfo.skill1.skillId + " 使用回数:" + _battleEndInfo.skill1.useCount + " 合計ダメージ:" + _battleEndInfo.skill1.totalDamageULong);
            if (_battleEndInfo.skill2 != null)
			    Debug.Log("スロット2のスキル スキルID:" + _battleEndInfo.skill2.skillId + " 使用回数:" + _battleEndInfo.skill2.useCount + " 合計ダメージ:" + _battleEndInfo.skill2.totalDamageULong);
            if (_battleEndInfo.skill3 != null)
			    Debug.Log("スロット3のスキル スキルID:" + _battleEndInfo.skill3.skillId + " 使用回数:" + _battleEndInfo.skill3.useCount + " 合計ダメージ:" + _battleEndInfo.skill3.totalDamageULong);
            if (_battleEndInfo.skill4 != null)
			    Debug.Log("スロット4のスキル スキルID:" + _battleEndInfo.skill4.skillId + " 使用回数:" + _battleEndInfo.skill4.useCount + " 合計ダメージ:" + _battleEndInfo.skill4.totalDamageULong);
            if (_battleEndInfo.skillHelper != null)
			    Debug.Log("助っ人のスキル スキルID:" + _battleEndInfo.skillHelper.skillId + " 使用回数:" + _battleEndInfo.skillHelper.useCount + " 合計ダメージ:" + _battleEndInfo.skillHelper.totalDamageULong);
			// Only the ulong damage totals are logged; the int fields are not shown.
			Debug.Log("合計スタックダメージ:" 			+ _battleEndInfo.totalStackDamageULong);
			Debug.Log("被ダメージ(毒やトップアウトダメージ含む):" 	+ _battleEndInfo.totalDamageFromEnemyULong);
			Debug.Log("最大HP:" 						+ _battleEndInfo.totalHp);
			Debug.Log("現在HP:" 						+ _battleEndInfo.nowHp);
			Debug.Log("現在stageId:" 					+ _battleEndInfo.stageId);
			// Null when the STAGE_ID_ARRAY key was missing at the last refresh.
			if (_battleEndInfo.stageIdArray != null)
			{
				for(int i=0; i < _battleEndInfo.stageIdArray.Length; i++)
				{
					Debug.Log("ステージID[" + i + "]:"		+ _battleEndInfo.stageIdArray[i]);
				}
			}
			Debug.Log("戦闘経過時間:" 					+ _battleEndInfo.battleTime);
			Debug.Log("テトリスプレイ時間:" 				+ _battleEndInfo.obnerixPlayTime);
            // Opponent slots and skills are logged in the same form as the team's own.
            if (_battleEndInfo.opponentMainSlot1 != null)
			    Debug.Log("敵のメインスロット1 モンスターID:" +_battleEndInfo.opponentMainSlot1.monsterId + " レベル:" + _battleEndInfo.opponentMainSlot1.level + " スキルレベル:" + _battleEndInfo.opponentMainSlot1.skillLevel
				          + " スキルID:" + _battleEndInfo.opponentMainSlot1.useSkillId + " リーダースキルID:" + _battleEndInfo.opponentMainSlot1.leaderSkillId
					      + " 最大HP:" + _battleEndInfo.opponentMainSlot1.hp + " 攻撃力:" + _battleEndInfo.opponentMainSlot1.attack + " 守備力:" + _battleEndInfo.opponentMainSlot1.defense);
            if (_battleEndInfo.opponentMainSlot2 != null)
			    Debug.Log("敵のメインスロット2 モンスターID:" +_battleEndInfo.opponentMainSlot2.monsterId + " レベル:" + _battleEndInfo.opponentMainSlot2.level + " スキルレベル:" + _battleEndInfo.opponentMainSlot2.skillLevel
				          + " スキルID:" + _battleEndInfo.opponentMainSlot2.useSkillId + " リーダースキルID:" + _battleEndInfo.opponentMainSlot2.leaderSkillId
					      + " 最大HP:" + _battleEndInfo.opponentMainSlot2.hp + " 攻撃力:" + _battleEndInfo.opponentMainSlot2.attack + " 守備力:" + _battleEndInfo.opponentMainSlot2.defense);
            if (_battleEndInfo.opponentMainSlot3 != null)
			    Debug.Log("敵のメインスロット3 モンスターID:" +_battleEndInfo.opponentMainSlot3.monsterId + " レベル:" + _battleEndInfo.opponentMainSlot3.level + " スキルレベル:" + _battleEndInfo.opponentMainSlot3.skillLevel
				          + " スキルID:" + _battleEndInfo.opponentMainSlot3.useSkillId + " リーダースキルID:" + _battleEndInfo.opponentMainSlot3.leaderSkillId
					      + " 最大HP:" + _battleEndInfo.opponentMainSlot3.hp + " 攻撃力:" + _battleEndInfo.opponentMainSlot3.attack + " 守備力:" + _battleEndInfo.opponentMainSlot3.defense);
            if (_battleEndInfo.opponentMainSlot4 != null)
			    Debug.Log("敵のメインスロット4 モンスターID:" +_battleEndInfo.opponentMainSlot4.monsterId + " レベル:" + _battleEndInfo.opponentMainSlot4.level + " スキルレベル:" + _battleEndInfo.opponentMainSlot4.skillLevel
				          + " スキルID:" + _battleEndInfo.opponentMainSlot4.useSkillId + " リーダースキルID:" + _battleEndInfo.opponentMainSlot4.leaderSkillId
					      + " 最大HP:" + _battleEndInfo.opponentMainSlot4.hp + " 攻撃力:" + _battleEndInfo.opponentMainSlot4.attack + " 守備力:" + _battleEndInfo.opponentMainSlot4.defense);
            if (_battleEndInfo.opponentSubSlot1 != null)
			    Debug.Log("敵のサブスロット1 モンスターID:" +_battleEndInfo.opponentSubSlot1.monsterId + " レベル:" + _battleEndInfo.opponentSubSlot1.level + " スキルレベル:" + _battleEndInfo.opponentSubSlot1.skillLevel
				          + " スキルID:" + _battleEndInfo.opponentSubSlot1.useSkillId + " リーダースキルID:" + _battleEndInfo.opponentSubSlot1.leaderSkillId
					      + " 最大HP:" + _battleEndInfo.opponentSubSlot1.hp + " 攻撃力:" + _battleEndInfo.opponentSubSlot1.attack + " 守備力:" + _battleEndInfo.opponentSubSlot1.defense);
            if (_battleEndInfo.opponentSubSlot2 != null)
			    Debug.Log("敵のサブスロット2 モンスターID:" +_battleEndInfo.opponentSubSlot2.monsterId + " レベル:" + _battleEndInfo.opponentSubSlot2.level + " スキルレベル:" + _battleEndInfo.opponentSubSlot2.skillLevel
				          + " スキルID:" + _battleEndInfo.opponentSubSlot2.useSkillId + " リーダースキルID:" + _battleEndInfo.opponentSubSlot2.leaderSkillId
					      + " 最大HP:" + _battleEndInfo.opponentSubSlot2.hp + " 攻撃力:" + _battleEndInfo.opponentSubSlot2.attack + " 守備力:" + _battleEndInfo.opponentSubSlot2.defense);
            if (_battleEndInfo.opponentSubSlot3 != null)
			    Debug.Log("敵のサブスロット3 モンスターID:" +_battleEndInfo.opponentSubSlot3.monsterId + " レベル:" + _battleEndInfo.opponentSubSlot3.level + " スキルレベル:" + _battleEndInfo.opponentSubSlot3.skillLevel
				          + " スキルID:" + _battleEndInfo.opponentSubSlot3.useSkillId + " リーダースキルID:" + _battleEndInfo.opponentSubSlot3.leaderSkillId
					      + " 最大HP:" + _battleEndInfo.opponentSubSlot3.hp + " 攻撃力:" + _battleEndInfo.opponentSubSlot3.attack + " 守備力:" + _battleEndInfo.opponentSubSlot3.defense);
            if (_battleEndInfo.opponentSubSlot4 != null)
			    Debug.Log("敵のサブスロット4 モンスターID:" +_battleEndInfo.opponentSubSlot4.monsterId + " レベル:" + _battleEndInfo.opponentSubSlot4.level + " スキルレベル:" + _battleEndInfo.opponentSubSlot4.skillLevel
				          + " スキルID:" + _battleEndInfo.opponentSubSlot4.useSkillId + " リーダースキルID:" + _battleEndInfo.opponentSubSlot4.leaderSkillId
					      + " 最大HP:" + _battleEndInfo.opponentSubSlot4.hp + " 攻撃力:" + _battleEndInfo.opponentSubSlot4.attack + " 守備力:" + _battleEndInfo.opponentSubSlot4.defense);
            if (_battleEndInfo.opponentSkill1 != null)
			    Debug.Log("スロット1のスキル スキルID:" + _battleEndInfo.opponentSkill1.skillId + " 使用回数:" + _battleEndInfo.opponentSkill1.useCount + " 合計ダメージ:" + _battleEndInfo.opponentSkill1.totalDamageULong);
            if (_battleEndInfo.opponentSkill2 != null)
			    Debug.Log("スロット2のスキル スキルID:" + _battleEndInfo.opponentSkill2.skillId + " 使用回数:" + _battleEndInfo.opponentSkill2.useCount + " 合計ダメージ:" + _battleEndInfo.opponentSkill2.totalDamageULong);
            if (_battleEndInfo.opponentSkill3 != null)
			    Debug.Log("スロット3のスキル スキルID:" + _battleEndInfo.opponentSkill3.skillId + " 使用回数:" + _battleEndInfo.opponentSkill3.useCount + " 合計ダメージ:" + _battleEndInfo.opponentSkill3.totalDamageULong);
            if (_battleEndInfo.opponentSkill4 != null)
			    Debug.Log("スロット4のスキル スキルID:" + _battleEndInfo.opponentSkill4.skillId + " 使用回数:" + _battleEndInfo.opponentSkill4.useCount + " 合計ダメージ:" + _battleEndInfo.opponentSkill4.totalDamageULong);
		}

		// Closing separator marks the end of one dump in the console.
		Debug.Log("**********************************");
	}
}
