/*
 * Holds one monster model's settings and the records that carry an attack and its effects through
 * a battle. The component keeps a skeleton, a sound ID and timing, an aura flag, and three
 * PerformanceData slots. AttackData.SetBattleAttack turns those slots into EffectData entries,
 * each timed by its slot's fireTime plus the attack's Delay. The ...ForCoop classes mirror
 * AttackData, EffectData and AddSkillData in a serializable form: Vector3 values become float
 * arrays of three and object references become int indices. Their Set... methods copy fields
 * between the two forms, and copying into the live form leaves the object references null or
 * unchanged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MonsterModelData : MonoBehaviour {

	/// <summary>
	/// Sets the length of the EffectData array that SetBattleAttack builds, and equals the number
	/// of Performance members before Max_e, so each effect slot maps to one performance.
	/// </summary>
	public const int BATTACK_E_MAX = 3;			// バトルモーションの強化回数
	public int uniqId;
	/// <summary>
	/// Skeleton values are the keys MonsterMotionManager uses to load, cache and release animation
	/// clips.
	/// </summary>
	public Skeleton skelId = Skeleton.Only1_e;
	public int seID;
	public float seTiming;
	public bool aura;
	/// <summary>
	/// Indexed by Performance values; SetBattleAttack reads indices 0 to 2 and always reads the
	/// Sub1_e entry's fireTime, so all three entries must be non-null.
	/// </summary>
	public PerformanceData [] performance = new PerformanceData[3];
	
	// パフォーマンス
	public enum Performance
	{
		Attack1_e = 0,
		Attack2_e,
		Sub1_e,	
		Max_e
	};

	public enum PartyGroup
	{
		Hero_e = 0,
		Enemy_e,
		Other_e,
		Friend_e
	};

	public enum Skeleton
	{
		/// <summary>
		/// The enum starts at 1, so the default value 0 matches no member, which is why skelId is
		/// set to Only1_e explicitly.
		/// </summary>
		Only1_e = 1,
		Only2_e,
		Parson1_e,
		Parson2_e,
		Parson3_e,
		Quadruped1_e,
		Quadruped2_e,
		Dragon1_e,
		Bird1_e
	};
	
	public MonsterModelData()
	{
	}

	/// <summary>
	/// Maps an index to the matching Performance member name, for example 2 gives "Sub1_e"; only 0
	/// to 2 are valid, and any other number throws IndexOutOfRangeException.
	/// </summary>
	static public string GetPerformanceName(int number)
	{
		string[] PERFORMANCE_NAME = { "Attack1_e", "Attack2_e", "Sub1_e" };
		return PERFORMANCE_NAME[number];
	}
	
	[System.Serializable]
	public class PerformanceData 
	{
		public bool isUse;
		public string effectName = string.Empty;
		public int attr;
		public EffectPlayer.TargetType type;
		public PartyGroup targetGroup = PartyGroup.Other_e;
		public Vector3 pos = Vector3.zero;
		public Vector3 angle = Vector3.zero;
		/// <summary>
		/// 0.4 is only the initial value; Clear sets fireTime to 0, not back to 0.4.
		/// </summary>
		public float fireTime = 0.4f;
		public int effectID;
		
		public PartyGroup Myself
		{
			get; set;
		}
		
		public float CountTime
		{
			get; set;
		}
		public bool isCancel
		{
			get; set;
		}
		
		// パフォーマンスのデータを初期化する
		public void Clear()
		{
			// Resets only the fields; the Myself, CountTime and isCancel properties keep their
			// current values.
			isUse = false;
			effectName = string.Empty;
			attr = 0;
			type = EffectPlayer.TargetType.Other_e;
			targetGroup = PartyGroup.Other_e;
			pos = Vector3.zero;
			angle = Vector3.zero;
			fireTime = 0f;
			effectID = 0;
		}
	};

	// エフェクト管理用
	public class EffectData 
	{
		public int		Type { get; set; }							// 攻撃タイプ
		public int		Attr{ get; set; }							// 属性
		public int		Attack{ get; set; }							// バトルレベルに依存した攻撃値
		public float	Magni{ get; set; }							// 属性による倍率用
		public bool		IsUse{ get; set; }							// 使用中フラグ
		public string	EffectName{ get; set; }
		public Vector3	Pos{ get; set; }							// Effectの発生位置
		public Vector3	Angle{ get; set; }							// Effectの発生角度
		public EffectPlayer.State State{ get; set; }				// 状態設定を生成と使用に分けている
		public EffectPlayer.TargetType PType{ get; set; }
		public PartyGroup TargetGroup{ get; set; }
		public PartyGroup Myself{ get; set; }
		public object Target{ get; set; }
		public float FireTime{ get; set; }
		public UInt64 Damage{ get; set; }
		public UInt64 PreDamage{ get; set; }
		public string AddMessage{ get; set; }
		public bool DamageMotion{ get; set; }
		public bool isCancel{ get; set; }
		public int EffectID{ get; set; }
		public bool ActiveAlive{ get; set; }		// 死亡時の表示（死亡が出現になる場合もある）
		
		/// <summary>
		/// Only AddMessage and ActiveAlive are given values here, so EffectName and Target start as
		/// null until a Set... method runs.
		/// </summary>
		public EffectData()
		{
			AddMessage = string.Empty;
			ActiveAlive = false;
		}
		
		/// <summary>
		/// Builds an effect from one performance slot, where type is the slot index when called
		/// from SetBattleAttack; FireTime is the slot's fireTime plus delay, for example 0.4 + 0.25
		/// gives 0.65. Combat values are zeroed, and Target is not touched, so it keeps whatever it
		/// held before.
		/// </summary>
		public void SetPerformance( int type , float delay , PerformanceData data )
		{
			Type = type;
			Attr = data.attr;
			Attack = 0;
			Magni = 0f;
			IsUse = false;
			EffectName = data.effectName;
			Pos = data.pos;
			Angle = data.angle;
			State = EffectPlayer.State.None_e;
			PType = data.type;
			TargetGroup = data.targetGroup;
			Myself = data.Myself;
			FireTime = data.fireTime + delay;
			Damage = 0;
			PreDamage = 0;
			AddMessage = string.Empty;
			DamageMotion = false;
			isCancel = false;
			EffectID = data.effectID;
			ActiveAlive = false;
		}
		
		/// <summary>
		/// Copies every property; Target is a reference, so the copy and the source point to the
		/// same object, while Pos and Angle are Vector3 structs and are copied by value.
		/// </summary>
		public void SetData(EffectData data )
		{
			Type = data.Type;
			Attr = data.Attr;
			Attack = data.Attack;
			Magni = data.Magni;
			IsUse = data.IsUse;
			EffectName = data.EffectName;
			Pos = data.Pos;
			Angle = data.Angle;
			State =  data.State;
			PType = data.PType;
			TargetGroup = data.TargetGroup;
			Myself = data.Myself;
			Target = data.Target;
			FireTime = data.FireTime;
			Damage = data.Damage;
			PreDamage = data.PreDamage;
			AddMessage = data.AddMessage;
			DamageMotion = data.DamageMotion;
			isCancel = data.isCancel;
			EffectID = data.EffectID;
			ActiveAlive = data.ActiveAlive;
		}
		
		/// <summary>
		/// Rebuilds Pos and Angle from element 0 to 2 of each array, so both arrays need at least
		/// three elements; the incoming TargetIndex is not read, and Target is left as it was.
		/// </summary>
		public void SetCoopData(EffectDataForCoop data)
		{
			Type = data.Type;
			Attr = data.Attr;
			Attack = data.Attack;
			Magni = data.Magni;
			IsUse = data.IsUse;
			EffectName = data.EffectName;
			Pos = new Vector3(data.Pos[0],data.Pos[1],data.Pos[2]);
			Angle = new Vector3(data.Angle[0], data.Angle[1], data.Angle[2]);
			State =  data.State;
			PType = data.PType;
			TargetGroup = data.TargetGroup;
			Myself = data.Myself;
			FireTime = data.FireTime;
			Damage = data.Damage;
			PreDamage = data.PreDamage;
			AddMessage = data.AddMessage;
			DamageMotion = data.DamageMotion;
			isCancel = data.isCancel;
			EffectID = data.EffectID;
			ActiveAlive = data.ActiveAlive;
		}
		
		public void SetNotUse()
		{
			IsUse = true;
		}
	}
	
	// 最初にJSONにセットするクラス
	[System.Serializable] 
	public class EffectDataForCoop
	{
		public int		Type { get; set; }							// 攻撃タイプ
		public int		Attr{ get; set; }							// 属性
		public int		Attack{ get; set; }							// バトルレベルに依存した攻撃値
		public float	Magni{ get; set; }							// 属性による倍率用
		public bool		IsUse{ get; set; }							// 使用中フラグ
		public string	EffectName{ get; set; }
		public float[]	Pos{ get; set; }							// Effectの発生位置
		public float[]	Angle{ get; set; }							// Effectの発生角度
		public EffectPlayer.State State{ get; set; }				// 状態設定を生成と使用に分けている
		public EffectPlayer.TargetType PType{ get; set; }
		public PartyGroup TargetGroup{ get; set; }
		public PartyGroup Myself{ get; set; }
		public int TargetIndex{ get; set; }
		public float FireTime{ get; set; }
		public UInt64 Damage{ get; set; }
		public UInt64 PreDamage{ get; set; }
		public string AddMessage{ get; set; }
		public bool DamageMotion{ get; set; }
		public bool isCancel{ get; set; }
		public int EffectID{ get; set; }
		public bool ActiveAlive{ get; set; }		// 死亡時の表示（死亡が出現になる場合もある）

		public EffectDataForCoop()
		{
			AddMessage = string.Empty;
			ActiveAlive = false;
		}
	
		/// <summary>
		/// Flattens Pos and Angle into x, y, z arrays; the Target object has no counterpart here,
		/// and TargetIndex is not set, so it stays at its default of 0.
		/// </summary>
		public void SetEffectData(EffectData data )
		{
			Type = data.Type;
			Attr = data.Attr;
			Attack = data.Attack;
			Magni = data.Magni;
			IsUse = data.IsUse;
			EffectName = data.EffectName;
			Pos = new float[]{data.Pos.x, data.Pos.y, data.Pos.z};
			Angle = new float[]{data.Angle.x, data.Angle.y, data.Angle.z};
			State =  data.State;
			PType = data.PType;
			TargetGroup = data.TargetGroup;
			Myself = data.Myself;
			FireTime = data.FireTime;
			Damage = data.Damage;
			PreDamage = data.PreDamage;
			AddMessage = data.AddMessage;
			DamageMotion = data.DamageMotion;
			isCancel = data.isCancel;
			EffectID = data.EffectID;
			ActiveAlive = data.ActiveAlive;
		}
		
		public void SetNotUse()
		{
			IsUse = true;
		}
	}
	
	// 攻撃用のデータクラス
	public class AttackData
	{
		public uint Attack{ get; set; }						// バトルレベルに依存した攻撃値
		public uint Attr{ get; set; }						// 属性
		public bool IsUse{ get; set; }						// 使用中フラグ
		public int Type{ get; set; }						// 攻撃タイプ
		public int Turn { get; set; }						// 何ターン攻撃か、このターンが0になったら攻撃を行う
		public float Delay { get; set; }			 		// 攻撃時の遅延時間
		public ulong Damage { get; set; }					// ダメージ
		public float Magni { get; set; }					// 属性倍率
		public object MySelf { get; set; }					// モデルの自分のパーティ
		public PartyGroup MyGroup{ get; set;}				// 自分のグループ
		public MonsterModel Target{ get; set;}				// 相手のポインタ
		public PartyGroup TargetGroup{ get; set; }			// 相手のグループ
		public float CountTime { get; set; }				// エフェクトの発動までのカウンタ
		public bool IsCancel { get; set; }					// キャンセルフラグ
		public float SeTiming { get;  set; }				// SEの発動のタイミング
		public EffectData[] data;							// エフェクトを表示するデータ
		public List<AddSkillData> addSkillDataList;			// 追加スキルのデータリスト
		
		// コンストラクタ
		public AttackData()
		{
			// Clear leaves data and addSkillDataList null, so SetAddSkillData, SetDamage,
			// SetAddMessage and SetTarget all need those to be created first.
			Clear();
		}
		
		// クリア
		public void Clear()
		{
			Attack = 0;					// バトルレベルに依存した攻撃値
			Attr = 0;					// 属性
			IsUse = false;				// 使用中フラグ
			// The attack type starts as BATTLE_ATTACK (4), not 0.
			Type = BATTLE_ATTACK;		// 攻撃タイプ
			Turn = 0;					// 何ターン攻撃か、このターンが0になったら攻撃を行う
			Delay = 0;			 		// 攻撃時の遅延時間
			Damage = 0;					// ダメージ
			Magni = 0;					// 属性倍率
			MySelf = null;				// モデルの自分のパーティ
			MyGroup = PartyGroup.Other_e;	// 自分のグループ
			Target = null;				// 相手のポインタ
			TargetGroup = PartyGroup.Other_e;	// 相手のグループ
			CountTime = 0;				// エフェクトの発動までのカウンタ
			IsCancel = false;			// キャンセルフラグ
			SeTiming = 0;				// SEの発動のタイミング
			data = null;
			addSkillDataList = null;
		}
		
		// ノーマル攻撃の時のセット
		public void SetBattleAttack( PerformanceData[] pd )
		{
			// Always allocates a fresh array of three effects; Delay should be set before this
			// call, because it is added into every used slot's FireTime.
			data = new EffectData[BATTACK_E_MAX];
			for(int i=0; i<BATTACK_E_MAX; ++i)
			{
				data[i] = new EffectData();
				if( i <= (int)Performance.Sub1_e && pd[i].isUse)
				{
					// IsUse is set to true if at least one slot is in use; if no slot is in use,
					// it keeps its earlier value.
					IsUse = true;
					data[i].SetPerformance( i , Delay, pd[i]);
				}
				else
				{
					data[i].SetNotUse();	// 使用しない為
				}
			}
			// The SE timing comes from the Sub1_e slot's fireTime even when that slot is not used,
			// and Delay is not added to it.
			SeTiming = pd[(int)Performance.Sub1_e].fireTime;
		}
		
		// 独自データ版のセット（↑が上書きされる）
		public void SetData( AttackData ad )
		{
			// IsUse is set to true whatever the source holds.
			Attack = ad.Attack;					
			Attr = ad.Attr;					
			IsUse = true;				
			Type = ad.Type;				
			Turn = ad.Turn;					
			Delay = ad.Delay;			 		
			Damage = ad.Damage;					
			Magni = ad.Magni;					
			MySelf = ad.MySelf;					
			MyGroup = ad.MyGroup;				
			Target = ad.Target;				
			TargetGroup = ad.TargetGroup;			
			CountTime = ad.CountTime ;				
			IsCancel = ad.IsCancel;			
			SeTiming = ad.SeTiming;
			
			// Each effect is copied into its own new EffectData, but their Target references still
			// point to the same objects; ad.data must be non-null.
			data = new EffectData[ad.data.Length];
			for(int i=0; i<ad.data.Length; ++i)
			{
				data[i] = new EffectData();
				data[i].SetData( ad.data[i] );
			}
			// The source's skill list is not copied; the target gets a new empty list, so
			// SetAddSkillData works after this call.
			addSkillDataList = new List<AddSkillData>();
		}
		
		// 独自データ版のセット（↑が上書きされる）
		public void SetCoopData( AttackDataForCoop ad )
		{
			// Copies only the scalar fields, because the serialized form holds indices instead of
			// references.
			Attack = ad.Attack;					
			Attr = ad.Attr;					
			IsUse = ad.IsUse;				
			Type = ad.Type;				
			Turn = ad.Turn;					
			Delay = ad.Delay;			 		
			Damage = ad.Damage;					
			Magni = ad.Magni;					
			MyGroup = ad.MyGroup;				
			TargetGroup = ad.TargetGroup;			
			CountTime = ad.CountTime ;				
			IsCancel = ad.IsCancel;			
			SeTiming = ad.SeTiming;					
			// MySelf, Target, data and addSkillDataList are all left null here, so SetDamage,
			// SetAddMessage and SetTarget would throw until SetEffectData supplies an array.
			MySelf = null;					
			Target = null;				
			data = null;
			addSkillDataList = null;
		}
	
		/// <summary>
		/// Appends one extra skill entry with IsUse left false; the list is null after Clear and
		/// SetCoopData, so only SetData creates it.
		/// </summary>
		public void SetAddSkillData(UInt64 power, UInt64 dstPower, UInt32 attr, AddSkillData.AddSkillType type, object mySelf, PartyGroup myGroup, object target, PartyGroup targetGroup)
		{
			AddSkillData addData = new AddSkillData();
			addData.Power		= power;
			addData.DstPower	= dstPower;	
			addData.Attr		= attr;	
			addData.Type		= type;	
			addData.MySelf		= mySelf;	
			addData.MyGroup		= myGroup;	
			addData.Target		= target;	
			addData.TargetGroup = targetGroup;	
			addSkillDataList.Add( addData );
		}
		
		// エフェクトに対するダメージのセット
		public void SetDamage( int n , UInt64 damage , UInt64 preDamage )
		{
			// n indexes the effect array, so it must be below data.Length, which is 0 to 2 after
			// SetBattleAttack.
			data[n].Damage = damage;
			data[n].PreDamage = preDamage;
		}
		
		// エフェクトに対する通常メッセージの追加
		public void SetAddMessage( int n , string addMessage )
		{
			data[n].AddMessage = addMessage;
		}
		
		// エフェクトに対するデータのセット
		public void SetEffectData( EffectData[] ed )
		{
			// Stores the caller's array itself, so later changes through SetDamage or SetTarget
			// are visible to the caller as well.
			data = ed;
		}
		
		// 相手のパーティ対策として敵のパーティのポインタをセットする
		public void SetTarget( object model )
		{
			// A null model is ignored; otherwise every effect gets the model and that model's
			// Group. The cast throws if the model is not a MonsterModel, and AttackData's own
			// Target and TargetGroup are not changed.
			if( model != null )
			{
				for(int i=0; i<data.Length; ++i)
				{
					data[i].Target = model;
					data[i].TargetGroup = ((MonsterModel)model).Group;
				}
			}
		}
	}
	
	// 最初にJSONにセットするクラス
	[System.Serializable] 
	public class AttackDataForCoop
	{
		public UInt32 Attack{ get; set; }						// バトルレベルに依存した攻撃値
		public UInt32 Attr{ get; set; }							// 属性
		public bool IsUse{ get; set; }							// 使用中フラグ
		public int Type{ get; set; }							// 攻撃タイプ
		public int Turn { get; set; }							// 何ターン攻撃か、このターンが0になったら攻撃を行う
		public float Delay { get; set; }			 			// 攻撃時の遅延時間
		public UInt64 Damage { get; set; }						// ダメージ
		public float Magni { get; set; }						// 属性倍率
		public int MySelfIndex { get; set; }					// モデルの自分のパーティ
		public PartyGroup MyGroup{ get; set;}					// 自分のグループ
		public int TargetIndex { get; set; }					// 相手のインデックス
		public PartyGroup TargetGroup{ get; set; }				// 相手のグループ
		public float CountTime { get; set; }					// エフェクトの発動までのカウンタ
		public bool IsCancel { get; set; }						// キャンセルフラグ
		public float SeTiming { get;  set; }					// SEの発動のタイミング
		public EffectDataForCoop[] effectDataList;				// エフェクトを表示するデータ
		public List<AddSkillDataForCoop> addSkillDataList;		// 追加スキルのデータリスト
		
		// コンストラクタ
		public AttackDataForCoop()
		{
			Clear();
		}

		// クリア
		public void Clear()
		{
			Attack = 0;					// バトルレベルに依存した攻撃値
			Attr = 0;					// 属性
			IsUse = false;				// 使用中フラグ
			Type = BATTLE_ATTACK;		// 攻撃タイプ
			Turn = 0;					// 何ターン攻撃か、このターンが0になったら攻撃を行う
			Delay = 0;			 		// 攻撃時の遅延時間
			Damage = 0;					// ダメージ
			Magni = 0;					// 属性倍率
			MySelfIndex = 0;				// モデルの自分のパーティ
			MyGroup = PartyGroup.Other_e;	// 自分のグループ
			TargetIndex = 0;				// 相手のインデックス
			TargetGroup = PartyGroup.Other_e;	// 相手のグループ
			CountTime = 0;				// エフェクトの発動までのカウンタ
			IsCancel = false;			// キャンセルフラグ
			SeTiming = 0;				// SEの発動のタイミング
			effectDataList = null;
			addSkillDataList = null;
		}
		
		/// <summary>
		/// Copies the scalar fields only; MySelfIndex, TargetIndex, effectDataList and
		/// addSkillDataList are not touched and stay as they were, null or 0 after Clear.
		/// </summary>
		public void SetAttackData( AttackData aData )
		{
			Attack			= aData.Attack;
			Attr			= aData.Attr;
			IsUse			= aData.IsUse;		
			Type			= aData.Type;						
			Turn			= aData.Turn;		
			Delay			= aData.Delay;			 	
			Damage			= aData.Damage;	
			Magni			= aData.Magni;	
			MyGroup			= aData.MyGroup;			
			TargetGroup		= aData.TargetGroup;								
			CountTime		= aData.CountTime;		
			IsCancel		= aData.IsCancel;
			SeTiming		= aData.SeTiming;		
		}
	}

	// リストクラス。ModelManagerから書き込みするのに必要
	[System.Serializable]
	public class AttackDataForCoopList
	{
		public List<AttackDataForCoop> attackDataList;
	}

	// 追加スキルダメージ
	public class AddSkillData
	{
		public enum AddSkillType
		{
			Damage_e = 0,
			Recovery_e,
		}
		
		public UInt64 Power { get; set;}					// 攻撃力
		public UInt64 DstPower { get; set;}					// ダメージ
		public UInt32 Attr { get; set;}						// 属性
		public bool IsUse { get; set;}						// 使用フラグ
		public AddSkillType Type { get; set;}				// 種類
		public object MySelf { get; set; }					// モデルの自分のパーティ
		public PartyGroup MyGroup{ get; set;}				// 自分のグループ
		public object Target{ get; set;}					// 相手のポインタ
		public PartyGroup TargetGroup{ get; set; }			// 相手のグループ
		
		public AddSkillData()
		{
			Clear();
		}
		
		public void Clear()
		{
			Power		=  0;								// 攻撃力
			DstPower	=  0;								// ダメージ
			Attr		=  0;								// 属性
			IsUse		= false;							// 使用フラグ
			Type		= AddSkillType.Damage_e;				// 種類
			MySelf		= null;								// モデルの自分のパーティ
			MyGroup		= PartyGroup.Other_e;				// 自分のグループ
			Target		= null;								// 相手のポインタ
			TargetGroup = PartyGroup.Other_e;				// 相手のグループ
		}
		
		/// <summary>
		/// Copies values only; MySelf and Target are not reset here, so they keep their earlier
		/// values, and the incoming indices are not read.
		/// </summary>
		public void SetCoopData( AddSkillDataForCoop data )
		{
			Power		= data.Power;
			DstPower	= data.DstPower;
			Attr		= data.Attr;
			IsUse		= data.IsUse;
			Type		= data.Type;
			MyGroup		= data.MyGroup;
			TargetGroup = data.TargetGroup;
		}
	}	
	
	// 最初にJSONにセットするクラス
	[System.Serializable] 
	public class AddSkillDataForCoop
	{
		public UInt64 Power { get; set;}					// 攻撃力
		public UInt64 DstPower { get; set;}					// ダメージ
		public UInt32 Attr { get; set;}						// 属性
		public bool IsUse { get; set;}						// 使用フラグ
		public AddSkillData.AddSkillType Type { get; set;}	// 種類
		public int MySelfIndex { get; set; }				// モデルの自分のパーティ
		public PartyGroup MyGroup{ get; set;}				// 自分のグループ
		public int TargetIndex{ get; set;}					// 相手のインデックス
		public PartyGroup TargetGroup{ get; set; }			// 相手のグループ
		
		public AddSkillDataForCoop()
		{
			Clear();
		}
		
		public void Clear()
		{
			Power		=  0;								// 攻撃力
			DstPower	=  0;								// ダメージ
			Attr		=  0;								// 属性
			IsUse		= false;							// 使用フラグ
			Type		= AddSkillData.AddSkillType.Damage_e;		// 種類
			MySelfIndex	= 0;								// モデルの自分のパーティ
			MyGroup		= PartyGroup.Other_e;				// 自分のグループ
			TargetIndex = 0;								// 相手のインデックス
			TargetGroup = PartyGroup.Other_e;				// 相手のグループ
		}
		
		/// <summary>
		/// The MySelf and Target objects are not carried over, and MySelfIndex and TargetIndex are
		/// not set here.
		/// </summary>
		public void SetAddSkillData(AddSkillData sData)
		{
			Power		= sData.Power;
			DstPower	= sData.DstPower;
			Attr		= sData.Attr;
			IsUse		= sData.IsUse;
			Type		= sData.Type;
			MyGroup		= sData.MyGroup;
			TargetGroup = sData.TargetGroup;
		}
	}
	
	// SKILLのタイプ
	public const int SKILL_FIGHT		= 1;
	public const int SKILL_SHOT			= 2;
	public const int SKILL_MAGIC		= 3;
	/// <summary>
	/// Both AttackData.Clear and AttackDataForCoop.Clear use this as the default attack type.
	/// </summary>
	public const int BATTLE_ATTACK		= 4;
	public const int BATTLE_STACK		= 5;
	public const int ETC				= 99;
}
