/*
 * Drives one effect object made of a particle system and legacy Animation components, which Init
 * finds once and which are then started, paused, resumed, stopped or hidden together. Each frame
 * the owner calls UpdateEffect. It either moves the object in a straight line, over half a second,
 * to a point set by SetState, or, in the cling state set by ChangeCling, snaps it to a target
 * model's position axis by axis and then applies an offset and a rotation. The offsets, the
 * per-axis cling types and the placement type are looked up in priority order: an individual entry
 * matching the model ID, then a skeleton entry, then the component defaults. Static tables map
 * effect prefab file names to IDs and sound effect IDs. The lifetime checks (IsPlay, IsAlive, the
 * Unity Update hook and UpdateNegativeTime) let owners reclaim finished or stuck effects.
 */
using UnityEngine;

/// <summary>
/// Init must run before SetSpeed, IsAlive or NoneActive, because those loop over anims without
/// testing it for null; Play, Pause, Resume, Stop and IsPlay test it first.
/// </summary>
public class EffectPlayer : MonoBehaviour
{
	/// <summary>
	/// Per-model override, chosen when id equals the model ID passed to the lookup methods; it wins
	/// over any Skeleton entry and over the defaults.
	/// </summary>
	[System.Serializable]
	public class Individual
	{
		/// <summary>
		/// Compared after the unsigned model ID is widened to long, so a negative value here never
		/// matches.
		/// </summary>
		public int		id;					//	IDでの個別指定
		/// <summary>
		/// Only returned by IsClingFlg; the lookup methods pick this entry by id whether or not the
		/// flag is set.
		/// </summary>
		public bool		flg = false;		// trueだったら常に個別に従う
		public EffectPlayer.Type	type = EffectPlayer.Type.Root_e;	// 表示位置タイプ
		public Vector3	pos = Vector3.zero;	// 位置
		public Vector3	angle = Vector3.zero;	// 角度
		/// <summary>
		/// Three entries, indexed by TARGET_X, TARGET_Y and TARGET_Z, each naming which model point
		/// supplies that axis while clinging.
		/// </summary>
		public Type[]	clingType = new Type[3];// 追従タイプ
	}
	/// <summary>
	/// Override chosen by skeleton kind; consulted only when no Individual entry matched the model
	/// ID.
	/// </summary>
	[System.Serializable]
	public class Skeleton
	{
		public bool		flg = false;		// trueだったら常に個別に従う
		public EffectPlayer.Type	type = EffectPlayer.Type.Root_e;	// 表示位置タイプ
		/// <summary>
		/// Matched with == against the skeleton passed to the lookup methods; the first matching
		/// entry in array order wins.
		/// </summary>
		public MonsterModelData.Skeleton sk = MonsterModelData.Skeleton.Only1_e;	// スケルトン指定
		public Vector3	pos = Vector3.zero;	// 位置
		public Vector3	angle = Vector3.zero;	// 角度
		public Type[]	clingType = new Type[3];// 追従タイプ
	}

	[System.Serializable]
	public enum TargetType
	{
		Target_e = 0,		// 攻撃対象の1体目
		My_e,				// 攻撃主
		Other_e,			// 攻撃主以外
		Debug_Effect_Play_e,// デバッグ用 全Effect再生
	}
	[System.Serializable]
	public enum Type
	{
		Root_e = 0,		// ルート
		Center_e,		// 中心点
		Hip_e,			// 腰
		Breast_e,		// 胸
		Hand_R_e,		// 右手
		World,			// ワールド(Effect登録時を原点とする)
		Debug_Effect_Play_e,// デバッグ用 全Effect再生

		Error_e,
	}

	/// <summary>
	/// Fallback for IsClingFlg when neither an Individual nor a Skeleton entry matches.
	/// </summary>
	public bool						defaltFlg;							// defaltTypeを優先させる場合はtrue
	public EffectPlayer.Type		defaltType = EffectPlayer.Type.Root_e;	// 表示位置タイプ
	/// <summary>
	/// Searched front to back by every lookup method before the skeleton array; a null array skips
	/// this step.
	/// </summary>
	public Individual[]				individual = new Individual[1];		// 個別指定
	public Skeleton[]				skeleton = new Skeleton[1];			// スケルトン指定(個別指定が優先)
	public Vector3					defaltPos = Vector3.zero;			// 位置
	public Vector3					defaltAngle = Vector3.zero;			// 角度
	/// <summary>
	/// Default per-axis cling types returned by GetClingTarget; the array itself is returned, so
	/// whoever keeps it sees later edits to its elements.
	/// </summary>
	public Type[]					clingType = new Type[3];			// 追従タイプ

	/// <summary>
	/// Only TargetStraight_e and Cling_e do work in UpdateEffect; the other values leave the object
	/// where it is.
	/// </summary>
	public enum State
	{
		Stop_e = 0,
		None_e = 1,
		Hit_e = 2,
		TargetStraight_e = 3,
		Cling_e = 4,
	}
	/// <summary>
	/// Axis indexes into the three-element cling type arrays, also passed to GetPositionByType to
	/// say which coordinate to return.
	/// </summary>
	public const int		TARGET_X = 0;
	public const int		TARGET_Y = 1;
	public const int		TARGET_Z = 2;
	/// <summary>
	/// Starts as None_e, so a fresh player does nothing in UpdateEffect until SetState or
	/// ChangeCling is called.
	/// </summary>
	private State			state = State.None_e;		// EffectState
	/// <summary>
	/// Holds the array chosen by GetClingTarget at the last ChangeCling; it is the same array
	/// object as the matching entry or the default.
	/// </summary>
	public Type[]			clingPosType = new Type[3];	// 追従タイプ
	public MonsterModel		Target{ get; set; }			// 追従するModel
	public Vector3			StartPos{ get; set; }		// 移動の始点
	public Vector3			TargetPos{ get; set; }		// 移動の終点
	/// <summary>
	/// Reused on each cling update to build the local position one axis at a time before it is
	/// written to the transform.
	/// </summary>
	public Vector3			clingPos = Vector3.zero;	// 追従しているPosition
	private ParticleSystem	parent;						// particle
	private Animation[]		anims;						// animation childrens
	private Animation		myAnim;						// animation
	/// <summary>
	/// Set true when a straight move reaches its end; cleared by Play.
	/// </summary>
	private bool			isComp;						// 処理終了フラグ
	/// <summary>
	/// Seconds added only in the straight-move state; only Play resets it, so SetState alone does
	/// not restart the move timing.
	/// </summary>
	private float			countTime;					// 演出再生時間
	/// <summary>
	/// Fraction of the straight move from 0 to 1, clamped once countTime reaches 0.5.
	/// </summary>
	private float			progress;					// 進行度
	private bool			isPause;
	/// <summary>
	/// Particle time recorded by Pause and written back by Resume.
	/// </summary>
	private float			pParentTime;
	/// <summary>
	/// Allocated in Pause with one slot per entry in anims; Resume reads it back by the same index.
	/// </summary>
	private float[]			pauseAnimTime;
	private float			pauseMyAnimTime;
	/// <summary>
	/// Seconds accumulated by UpdateNegativeTime while deadCheck is on; reset by Play, by Resume
	/// and after each completed check.
	/// </summary>
	private float			negativeTime;
	private bool			isDeadObject;
	/// <summary>
	/// When true, the Update hook hides the object once nothing plays, and IsAlive reports false
	/// while it is inactive.
	/// </summary>
	private bool			activeAlive;
	/// <summary>
	/// Enables the dead-object timer in UpdateNegativeTime; IsDeadObject also requires it.
	/// </summary>
	private bool			deadCheck;

	/// <summary>
	/// Seconds of accumulated frame time between liveness checks in UpdateNegativeTime.
	/// </summary>
	private const float		DEAD_NEGATIVE_TIME = 30.0f;		// 負の時間

	// Log用に、攻撃MHIDと、SE名を関連付け
	public static readonly string[][]	ATTACK_EFCT_NAME = new string[][]{	// attackID = index
		new string[]{ "eff_b11_001_01" }, 																// [0]
		new string[]{ "eff_b12_001_01" },  																// [1]
		new string[]{ "eff_b13_001_01" },  																// [2]
		new string[]{ "eff_b14_001_01" },  																// [3]
		new string[]{ "eff_b15_001_01" },  																// [4]
		new string[]{ "eff_b16_001_01", "eff_b16_001_02" },  											// [5]
		new string[]{ "eff_b17_001_01" },																// [6]
	};

	// MHID(=index) と SEID の紐付け
	public static readonly SoundManager.SEID[] 	ATTACK_EFCT_SE = new SoundManager.SEID[]{
		SoundManager.SEID.rock_e,			// [0] rock
		SoundManager.SEID.ice_e,			// [1] water
		SoundManager.SEID.fire_e,			// [2] fire
		SoundManager.SEID.thunder_e,		// [3] thunder
		SoundManager.SEID.darkness_e,		// [4] dark
		SoundManager.SEID.light_e,			// [5] light
		SoundManager.SEID.magic_attack_e,	// [6] other_offensive
	};

	/// <summary>
	/// Row of pfbInfoTable: effect ID, prefab file name, resident flag and the sound effect ID that
	/// GetSeID returns for it.
	/// </summary>
	public struct EffectPrefabInfo
	{
		public int					id;
		public string				filename;
		public bool					resident;
		public SoundManager.SEID	sdid;

		public EffectPrefabInfo( int id , string filename , bool resident , SoundManager.SEID sdid )
		{
			this.id = id;
			this.filename = filename;
			this.resident = resident;
			this.sdid = sdid;
		}
	}

	/// <summary>
	/// エフェクトのSEを再生するのに必要なエフェクトの中身の情報
	/// プレハブのファイル名とID、SEIDをまとめたデータです
	/// </summary>
	/// <remarks>
	/// pfbInfoTableの装飾フラグは設計側の要望でtrueになってたり処理上falseになってたり滅茶苦茶です
	/// なんでこんな実装なのかも、装飾フラグもよくわからんのでそのまま放置です
	/// ここから↓を一般化できるように設計し直すのは大変だし他も巻き込むので※とりあえずやめます
	/// </remarks>
	public static readonly EffectPrefabInfo[] pfbInfoTable = new EffectPrefabInfo[] {
		// New Effect
		// ID		origin									resident	SEの鳴る/鳴らないを切り替えたいときはここ↓を編集
		new EffectPrefabInfo(0,		string.Empty,										false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(1,		"eff_a01_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(2,		"eff_a10_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(3,		"eff_a11_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(4,		"eff_a12_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(5,		"eff_b01_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(6,		"eff_b02_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(7,		"eff_b03_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(8,		"eff_b11_001_01",									true,		SoundManager.SEID.rock_e),
		new EffectPrefabInfo(9,		"eff_b12_001_01",									true,		SoundManager.SEID.ice_e),
		new EffectPrefabInfo(10,	"eff_b13_001_01",									true,		SoundManager.SEID.fire_e),
		new EffectPrefabInfo(11,	"eff_b14_001_01",									true,		SoundManager.SEID.thunder_e),
		new EffectPrefabInfo(12,	"eff_b15_001_01",									true,		SoundManager.SEID.darkness_e),
		new EffectPrefabInfo(13,	"eff_b16_001_01",									true,		SoundManager.SEID.light_e),
		new EffectPrefabInfo(14,	"eff_b16_001_02",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(15,	"eff_b17_001_01",									true,		SoundManager.SEID.magic_attack_e),
		new EffectPrefabInfo(16,	"eff_b21_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(17,	"eff_b22_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(18,	"eff_b23_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(19,	"eff_b24_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(20,	"eff_b25_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(21,	"eff_b26_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(22,	"eff_b26_001_02",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(23,	"eff_b27_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(24,	"eff_b51_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(25,	"eff_b52_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(26,	"eff_b53_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(27,	"eff_b54_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(28,	"eff_b55_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(29,	"eff_b56_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(30,	"eff_b57_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(31,	"eff_b61_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(32,	"eff_b62_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(33,	"eff_b63_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(34,	"eff_b64_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(35,	"eff_b65_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(36,	"eff_b66_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(37,	"eff_b67_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(38,	"eff_b71_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(39,	"eff_b72_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(40,	"eff_b73_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(41,	"eff_b74_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(42,	"eff_b75_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(43,	"eff_b76_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(44,	"eff_b77_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(45,	"eff_b81_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(46,	"eff_b82_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(47,	"eff_b83_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(48,	"eff_b84_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(49,	"eff_b85_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(50,	"eff_b86_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(51,	"eff_b87_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(52,	"eff_b90_001_01",									true,		SoundManager.SEID.sword_L_e),
		new EffectPrefabInfo(53,	"eff_b91_001_01",									true,		SoundManager.SEID.sword_L_e),
		new EffectPrefabInfo(54,	"eff_b92_001_01",									true,		SoundManager.SEID.sword_L_e),
		new EffectPrefabInfo(55,	"eff_c01_001_01",									false,		SoundManager.SEID.damage_LL_e),
		new EffectPrefabInfo(56,	"eff_c10_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(57,	"eff_c11_001_01",									false,		SoundManager.SEID.magic_charge_e),
		new EffectPrefabInfo(58,	"eff_c12_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(59,	"eff_c13_001_01",									false,		SoundManager.SEID.magic_attack_e),
		new EffectPrefabInfo(60,	"eff_c70_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(61,	"eff_c71_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(62,	"eff_c72_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(63,	"eff_c73_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(64,	"eff_c74_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(65,	"eff_c75_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(66,	"eff_c76_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(67,	"eff_c80_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(68,	"eff_c81_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(69,	"eff_c82_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(70,	"eff_c83_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(71,	"eff_c84_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(72,	"eff_c85_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(73,	"eff_c86_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(74,	"eff_c20_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(75,	"eff_c20_001_01",									false,		SoundManager.SEID.attack_start_e),
		new EffectPrefabInfo(76,	"eff_c21_001_01",									false,		SoundManager.SEID.magic_charge_e),
		new EffectPrefabInfo(77,	"eff_c22_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(78,	"eff_c23_001_01",									false,		SoundManager.SEID.swatdown_e),
		new EffectPrefabInfo(79,	"eff_c24_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(80,	"eff_c25_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(81,	"eff_c30_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(82,	"eff_c31_001_01",									false,		SoundManager.SEID.magic_charge_e),
		new EffectPrefabInfo(83,	"eff_c32_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(84,	"eff_c33_001_01",									false,		SoundManager.SEID.magic_attack_e),
		new EffectPrefabInfo(85,	"eff_dr20_001_01",									false,		SoundManager.SEID.hyper_breath_e),
		new EffectPrefabInfo(86,	"eff_c40_001_01",									false,		SoundManager.SEID.heal_M_e),
		new EffectPrefabInfo(87,	"eff_c50_001_01",									false,		SoundManager.SEID.parameter_up_e),
		new EffectPrefabInfo(88,	"eff_c51_001_01",									false,		SoundManager.SEID.parameter_up_e),
		new EffectPrefabInfo(89,	"eff_c52_001_01",									false,		SoundManager.SEID.parameter_up_e),
		new EffectPrefabInfo(90,	"eff_c60_001_01",									false,		SoundManager.SEID.parameter_down_e),
		new EffectPrefabInfo(91,	"eff_c61_001_01",									false,		SoundManager.SEID.parameter_down_e),
		new EffectPrefabInfo(92,	"eff_c62_001_01",									false,		SoundManager.SEID.parameter_down_e),
		new EffectPrefabInfo(93,	"eff_c63_001_01",									false,		SoundManager.SEID.parameter_down_e),
		new EffectPrefabInfo(94,	"eff_d01_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(95,	"eff_d02_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(96,	"eff_d20_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(97,	"eff_e01_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(98,	"eff_f01_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(99,	"eff_g01_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(100,	"eff_h01_001_01",									false,		SoundManager.SEID.bite_e),
		new EffectPrefabInfo(101,	"eff_j01_001_01",									false,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(102,	"eff_k01_001_01",									false,		SoundManager.SEID.fire_shot_e),
		new EffectPrefabInfo(103,	"eff_dr11_001_01",									false,		SoundManager.SEID.rock_breath_e),
		new EffectPrefabInfo(104,	"eff_dr12_001_01",									false,		SoundManager.SEID.water_breath_e),
		new EffectPrefabInfo(105,	"eff_dr13_001_01",									false,		SoundManager.SEID.fire_breath_e),
		new EffectPrefabInfo(106,	"eff_dr14_001_01",									false,		SoundManager.SEID.wind_breath_e),
		new EffectPrefabInfo(107,	"eff_dr15_001_01",									false,		SoundManager.SEID.dark_breath_e),
		new EffectPrefabInfo(108,	"eff_dr16_001_01",									false,		SoundManager.SEID.light_breath_e),
		new EffectPrefabInfo(109,	"eff_dr17_001_01",									false,		SoundManager.SEID.all_breath_e),

		// Effect ADD IDs 2014.05.15(木)
		new EffectPrefabInfo(110,	"eff_a02_001_01",									false,		SoundManager.SEID.none_e),

		// Effect ADD IDs 2014.05.20(火)
		new EffectPrefabInfo(111,	"eff_m01_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(112,	"eff_m02_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(113,	"eff_m04_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(114,	"eff_m05_001_01",									true,		SoundManager.SEID.none_e),

		// Effect ADD IDs 2014.08.23(土)
		new EffectPrefabInfo(111,	"eff_m06_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(112,	"eff_m07_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(113,	"eff_m09_001_01",									true,		SoundManager.SEID.none_e),
		new EffectPrefabInfo(114,	"eff_m10_001_01",									true,		SoundManager.SEID.none_e),
	};

	/// <summary>
	/// effectIDに対応するSEIDを返します
	/// </summary>
	/// <remarks>
	/// MonsterActionPlayer.Attack.Play() の(はじめに配置したエフェクトを再生するときに鳴らす) いつものSE で使用される
	/// (動作テストより、ダメージSE(hit)は 前述のエフェクトを除けば、継続中のエフェクト再生中に鳴るもの以外は使用しなくても問題なさそう)
	/// </remarks>
	public static SoundManager.SEID GetSeID( string effectName )
	{
		// Linear scan in table order, so the first row with this file name wins: "eff_c20_001_01"
		// appears at IDs 74 and 75, and this overload returns none_e from row 74. A null name
		// matches nothing and falls through to none_e.
		for ( int i = 0 ; i < pfbInfoTable.Length ; ++i ) {
			if ( pfbInfoTable[i].filename.Equals( effectName ) ) {
				return pfbInfoTable[i].sdid;
			}
		}
		return SoundManager.SEID.none_e;
	}
	public static SoundManager.SEID GetSeID( int id )
	{
		// Matches on the id field rather than the array index; for the same file, GetSeID(75)
		// returns attack_start_e. The first matching row wins here too.
		for ( int i = 0 ; i < pfbInfoTable.Length ; ++i ) {
			if ( pfbInfoTable[i].id == id ) {
				return pfbInfoTable[i].sdid;
			}
		}
		return SoundManager.SEID.none_e;
	}

	/// <summary>
	/// filenameに対応するIDを返します
	/// </summary>
	public static int GetEffectID( string effectName )
	{
		// Returns 0 when nothing matches, which is also the ID of the first row, so the result
		// alone cannot tell a miss from that row.
		for ( int i = 0 ; i < pfbInfoTable.Length ; ++i ) {
			if ( pfbInfoTable[i].filename.Equals( effectName ) ) {
				return pfbInfoTable[i].id;
			}
		}
		return 0;
	}

	//------------------------------------------------------------------------
	//
	//	コンポーネント
	//
	//------------------------------------------------------------------------
	#region releases

	//************************************************************************
	//	Init
	//************************************************************************
	public void Init()
	{
		// Each reference is cached once; later methods test parent and myAnim for null, so an
		// effect may lack either component.
		parent = GetComponent<ParticleSystem>();
		anims = VersionUtility.GetComponentsInChildren<Animation>(this);
		myAnim = GetComponent<Animation>();
	}

	//************************************************************************
	//	Update
	//************************************************************************
	public void UpdateEffect()
	{
		// ポーズ中の場合は処理をしない
		if ( isPause ) {
			// While paused nothing advances, including countTime, so a straight move continues
			// from where it stopped after Resume.
			return;
		}

		// ステートチェンジ
		switch ( state ) {
			case State.None_e:	// 状態が無い場合は処理を抜ける
			{

			}
			break;
			//------------------
			//
			//	目標に向けて直進
			//
			//------------------
			case State.TargetStraight_e:
			{
				//	加算
				countTime += Time.deltaTime;

				//	進行度を計算
				progress = Mathf.Min( ( countTime / 0.5f ), 1.0f );	// とりあえず0.5倍速で調整

				//	補間移動
				transform.position = Vector3.Lerp( StartPos , TargetPos , progress );

				//	スキル完了
				if ( (0.5f) <= countTime ) {
					// Example: at 60 frames per second (deltaTime about 0.0167) progress reaches
					// 0.6 after 18 frames, and this branch fires around frame 30, when countTime
					// reaches 0.5 and progress is already clamped to 1, leaving the object on
					// TargetPos.
					isComp = true;
					// Returning to None_e stops further lerping; isComp stays true until the next
					// Play.
					state = State.None_e;
				}
			}
			break;
			//------------------
			//
			//	対象に追従
			//
			//------------------
			case State.Cling_e:
			{
				// 追従処理
				ClingReposition();
			}
			break;
		}
	}

	public void SetSpeed( float fSpeed )
	{
		for ( int i = 0 ; i < anims.Length ; ++i ) {
			// Changes only the clip each Animation has assigned as its clip; particles keep their
			// own speed.
			anims[i][anims[i].clip.name].speed = fSpeed;
		}
		if ( myAnim != null ) {
			myAnim[myAnim.clip.name].speed = fSpeed;
		}
	}

	public void Play()
	{
		// Resume first so saved times and speeds are restored and isPause is cleared before the
		// restart below.
		if ( isPause ) {	// ポーズフラグの種類
			Resume();
		}

		enabled = true;
		isComp = false;
		countTime = 0.0f;
		negativeTime = 0.0f;

		VersionUtility.SetActive( gameObject , true );
		if ( parent != null ) {
			VersionUtility.SetActive( parent.gameObject , false );
			VersionUtility.SetActive( parent.gameObject , true );
			// Play(true) also starts child particle systems.
			parent.Play(true);
		}

		if ( anims != null ) {
			for ( int i = 0 ; i < anims.Length ; ++i ) {
				anims[i].Play();
			}
		}
		if ( myAnim != null ) {
			myAnim.Play();
		}
	}
	public void ChangeCling( State _state , MonsterModel model , uint id , MonsterModelData.Skeleton  sk )
	{
		// The state is set to whatever is passed, so the object follows the model only when _state
		// is Cling_e.
		Target = model;
		state = _state;
		// ClingReposition looks up offsets with Target.ID and Target.SkelID, so id and sk should
		// be the same values; otherwise axis types from one entry mix with offsets from another.
		clingPosType = GetClingTarget( id , sk );
	}
	public void ClingReposition()
	{
		// No movement while the model is missing or reports IsStop; the object keeps its last
		// placement.
		if ( Target == null || Target.IsStop() ) {
			return;
		}

		clingPos.x = Target.GetPositionByType( clingPosType[ TARGET_X ] , TARGET_X );
		clingPos.y = Target.GetPositionByType( clingPosType[ TARGET_Y ] , TARGET_Y );
		clingPos.z = Target.GetPositionByType( clingPosType[ TARGET_Z ] , TARGET_Z );
		// Written as localPosition, so the values are relative to the parent transform, while the
		// rotation below is set in world space.
		transform.localPosition = clingPos;

		// Face along the model's forward vector first, because the Translate and Rotate that
		// follow work in the object's own space. Example: an offset of (0,0,1) then moves the
		// effect one unit ahead of the model.
		SetRotate(Quaternion.LookRotation(Target.GetForward()));
		Translate( GetCorrectionPosition( Target.ID , Target.SkelID ) );
		Rotate( GetCorrectionRotation( Target.ID , Target.SkelID ) );
	}
	/// <summary>
	/// ステート切り替え（座標指定系)
	/// </summary>
	/// <param name="_state">State.</param>
	/// <param name="_targetPos">Target position.</param>
	public void SetState( State _state , Vector3 _targetPos )
	{
		state = _state;

		// The start is the current world position, so place the object before calling this.
		StartPos = transform.position;
		TargetPos = _targetPos;

		switch ( state ) {
			case State.TargetStraight_e:
			{
				// Only the straight move turns to face the target; other states just record the
				// two points.
				RotateTarget( TargetPos );
			}
			break;
		}
	}
	/// <summary>
	/// ステート切り替え（状態指定系)
	/// </summary>
	/// <param name="_state">State.</param>
	public void SetState( State _state )
	{
		// Leaves StartPos, TargetPos and countTime untouched.
		state = _state;
	}
	public void Stop()
	{
		// Stop neither disables nor hides the object; NoneActive does both.
		if ( parent != null ) {
			parent.Stop();
		}
		if ( anims != null ) {
			for ( int i = 0 ; i < anims.Length ; ++i ) {
				anims[i].Stop();
				if ( isPause ) {
					anims[i][anims[i].clip.name].speed = 1.0f;
				}
			}
		}

		if ( myAnim != null ) {
			myAnim.Stop();
			if ( isPause ) {
				myAnim[myAnim.clip.name].speed = 1.0f;
			}
		}

		// This clears the flag. Animation speeds that Pause set to 0 are restored to 1.0,
		// and the object stays enabled and active.
		isPause = false;
	}
	public void Pause()
	{
		// Nothing is recorded when already paused, so a second Pause cannot overwrite the saved
		// times; when nothing plays it also returns early, leaving isPause false.
		if ( isPause || !IsPlay() ) {
			return;
		}

		if ( parent != null ) {
			pParentTime = parent.time;
			// Particles are paused in place, while the animations below are frozen by zero speed
			// rather than stopped.
			parent.Pause();
		}
		if ( anims != null ) {
			// A fresh array on each pause, sized to the current anims.
			pauseAnimTime = new float[anims.Length];
			for ( int i = 0 ; i < anims.Length ; ++i ) {
				pauseAnimTime[i] = anims[i][anims[i].clip.name].time;
				anims[i][anims[i].clip.name].speed = 0.0f;
			}
		}
		if ( myAnim != null ) {
			pauseMyAnimTime = myAnim[myAnim.clip.name].time;
			myAnim[myAnim.clip.name].speed = 0.0f;
		}
		isPause = true;
	}
	public void PauseNotVisible()
	{
		Pause();

		// The object is hidden even if Pause returned early; then isPause stays false, Resume
		// returns at once, and only Play or a direct SetActive shows the object again.
		VersionUtility.SetActive( gameObject , false );
	}
	public void Resume()
	{
		if ( !isPause ) {
			return;
		}

		// Reactivate first, since PauseNotVisible may have hidden the object.
		VersionUtility.SetActive( gameObject , true );

		if ( parent != null ) {
			parent.time = pParentTime;
			// Each child particle system gets the same saved time as the root.
			foreach ( ParticleSystem ps in VersionUtility.GetComponentsInChildren<ParticleSystem>( parent ) ) {
				ps.time = pParentTime;
			}
			// Speeds are forced to 1 here and for the animations below, so a rate set earlier with
			// SetSpeed is not restored.
			parent.playbackSpeed = 1.0f;
			parent.Play(true);
		}
		if ( anims != null ) {
			for ( int i = 0 ; i < anims.Length ; ++i ) {
				anims[i][anims[i].clip.name].time = pauseAnimTime[i];
				anims[i][anims[i].clip.name].speed = 1.0f;
			}
		}
		if ( myAnim != null ) {
			myAnim[myAnim.clip.name].time = pauseMyAnimTime;
			myAnim[myAnim.clip.name].speed = 1.0f;
		}
		isPause = false;
		// Resuming counts as activity, so the dead-object timer starts over.
		negativeTime = 0.0f;
	}
	public void SetPosition(Vector3 pos)
	{
		transform.position = pos;
	}
	public void SetLocalPosition(Vector3 pos)
	{
		transform.localPosition = pos;
	}
	public void SetRotate(Quaternion angle)
	{
		transform.rotation = angle;
	}
	public void Translate(Vector3 vec3)
	{
		// Uses Space.Self by default, so the vector is read along the object's rotated axes.
		transform.Translate(vec3);
	}
	public void Rotate(Vector3 angle)
	{
		// Euler degrees, applied in the object's own space.
		transform.Rotate( angle );

	}
	public bool IsPlay()
	{
		// Uses isPlaying for each component; unlike IsAlive, it ignores the enabled and active
		// state and any particles still fading after the system stopped.
		if ( parent != null && parent.isPlaying ) {
			return true;
		}
		if ( anims != null ) {
			for ( int i = 0 ; i < anims.Length ; ++i ) {
				if ( anims[i].isPlaying ) {
					return true;
				}
			}
		}
		if ( myAnim != null && myAnim.isPlaying ) {
			return true;
		}
		return false;
	}
	/// <summary>
	/// 子供も検索して生きているか確認する
	/// </summary>
	/// <returns><c>true</c>, if alive was ised, <c>false</c> otherwise.</returns>
	public bool IsAlive()
	{
		// A component disabled by NoneActive always reads as dead.
		if ( !enabled ) {
			return false;
		}
		// alive指定されていて、非アクティブならfalse
		if ( activeAlive && !VersionUtility.IsActive(gameObject) ) {
			return false;
		}

		// ParticleSystem.IsAlive also counts children and live particles, so an effect stays alive
		// while its last particles fade.
		if ( parent != null && parent.IsAlive() ) {
			return true;
		}
		for ( int i = 0 ; i < anims.Length ; ++i ) {
			if ( anims[i].isPlaying ) {
				return true;
			}
		}

		if ( myAnim != null && myAnim.isPlaying ) {
			return true;
		}

		// 誰も未生存でなかった
		return false;
	}
	public void NoneActive()
	{
		if ( parent != null ) {
			// Stop(true) also stops child particle systems.
			parent.Stop(true);
		}

		// Animation
		for ( int i = 0 ; i < anims.Length ; ++i ) {
			anims[i].Stop();
		}
		if ( myAnim != null ) {
			myAnim.Stop();
		}

		// Disabling stops Unity from calling Update, and IsAlive reports false until Play enables
		// the component again.
		enabled = false;
		VersionUtility.SetActive( gameObject , false );
		isPause = false;
	}
	/// <summary>
	/// Placement type lookup with the same priority as the other lookups. Example: for model ID 7,
	/// an Individual entry with id 7 is returned even if a Skeleton entry also matches sk.
	/// </summary>
	public EffectPlayer.Type GetType( uint id , MonsterModelData.Skeleton sk )
	{
		// 個別指定
		if ( individual != null ) {
			for ( int i = 0 ; i < individual.Length ; ++i ) {
				if ( individual[i].id == (long)id ) {
					return individual[i].type;
				}
			}
		}

		// スケルトン指定
		if ( skeleton != null ) {
			for ( int i = 0 ; i < skeleton.Length ; ++i ) {
				if ( skeleton[i].sk == sk ) {
					return skeleton[i].type;
				}
			}
		}

		// デフォルトを返す
		return defaltType;
	}

	/// <summary>
	/// Offset used by the Translate in ClingReposition, read in the object's local axes after it
	/// faces the model.
	/// </summary>
	public Vector3 GetCorrectionPosition( uint id , MonsterModelData.Skeleton sk )
	{
		// 個別指定
		if ( individual != null ) {
			for ( int i = 0 ; i < individual.Length ; ++i ) {
				if ( individual[i].id == (long)id ) {
					return individual[i].pos;
				}
			}
		}

		// スケルトン指定
		if ( skeleton != null ) {
			for ( int i = 0 ; i < skeleton.Length ; ++i ) {
				if ( skeleton[i].sk == sk ) {
					return skeleton[i].pos;
				}
			}
		}

		// デフォルトを返す
		return defaltPos;
	}

	/// <summary>
	/// Euler angles used by the Rotate in ClingReposition after the object faces the model.
	/// </summary>
	public Vector3 GetCorrectionRotation( uint id , MonsterModelData.Skeleton sk )
	{
		// 個別指定
		if ( individual != null ) {
			for ( int i = 0 ; i < individual.Length ; ++i ) {
				if ( individual[i].id == (long)id ) {
					return individual[i].angle;
				}
			}
		}

		// スケルトン指定
		if ( skeleton != null ) {
			for ( int i = 0 ; i < skeleton.Length ; ++i ) {
				if ( skeleton[i].sk == sk ) {
					return skeleton[i].angle;
				}
			}
		}

		// デフォルトを返す
		return defaltAngle;
	}

	/// <summary>
	/// Returns the stored array itself, which ChangeCling keeps in clingPosType.
	/// </summary>
	public EffectPlayer.Type[] GetClingTarget( uint id , MonsterModelData.Skeleton sk )
	{
		// 個別指定
		if ( individual != null ) {
			for ( int i = 0 ; i < individual.Length ; ++i ) {
				if ( individual[i].id == (long)id ) {
					return individual[i].clingType;
				}
			}
		}

		// スケルトン指定
		if ( skeleton != null ) {
			for ( int i = 0 ; i < skeleton.Length ; ++i ) {
				if ( skeleton[i].sk == sk ) {
					return skeleton[i].clingType;
				}
			}
		}

		// デフォルトを返す
		return clingType;
	}

	public bool IsClingFlg( uint id , MonsterModelData.Skeleton sk )
	{
		// 個別指定
		if ( individual != null ) {
			for ( int i = 0 ; i < individual.Length ; ++i ) {
				if ( individual[i].id == (long)id ) {
					return individual[i].flg;
				}
			}
		}

		// スケルトン指定
		if ( skeleton != null ) {
			for ( int i = 0 ; i < skeleton.Length ; ++i ) {
				if ( skeleton[i].sk == sk ) {
					return skeleton[i].flg;
				}
			}
		}

		// デフォルトを返す
		return defaltFlg;
	}
	//------------------------------------------------------------------------
	//
	//	内部関数
	//
	//------------------------------------------------------------------------

	/// <summary>
	/// ターゲットに対しての回転
	/// </summary>
	private void RotateTarget( Vector3 target )
	{
		//	回転値取得
		transform.rotation = Quaternion.LookRotation( target - transform.position );
	}

	/// <summary>
	/// Unity calls this each frame while the component is enabled and the object is active; it acts
	/// only when activeAlive is set, hiding the object once no particle or animation plays. Once
	/// hidden, Unity stops calling it, so only Play or Resume shows the object again.
	/// </summary>
	void Update()
	{
		if ( activeAlive ) {
			if ( !IsPlay() ) {
				if ( VersionUtility.IsActive( gameObject ) ) {
					VersionUtility.SetActive( gameObject , false );
				}
			}
		}
	}

	/// <summary>
	/// 負の状態のチェック
	/// </summary>
	public bool UpdateNegativeTime()
	{
		// With deadCheck off, the flag is cleared on each call and the timer does not advance.
		if ( !deadCheck ) {
			isDeadObject = false;
			return false;
		}

		negativeTime += Time.deltaTime;
		// Example: at a deltaTime of 0.02 it takes 1500 calls to reach 30 seconds; until then
		// every call returns false.
		if ( DEAD_NEGATIVE_TIME > negativeTime ) {
			isDeadObject = false;
			return false;
		}
		else {
			// The liveness check runs only at the threshold; its result is returned and the timer
			// restarts, so a live effect is checked again every 30 seconds.
			if ( IsAlive() ) {
				isDeadObject = false;
			}
			else {
				isDeadObject = true;
			}
		}
		negativeTime = 0.0f;

		return isDeadObject;
	}

	public bool IsComp{ get { return isComp; } }
	public bool ActiveAlive
	{
		set { activeAlive = value; }
		get { return activeAlive; }
	}
	public bool DeadCheck
	{
		set{ deadCheck = value; }
		get{ return deadCheck; }
	}
	public bool IsDeadObject
	{
		// Stays false once deadCheck is turned off, even if the last check found the object dead.
		get{ return isDeadObject && deadCheck; }
	}
	#endregion
}
