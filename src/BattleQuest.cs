/*
 * Holds the battle scene's tuning constants, asset path prefixes, per-battle state fields and
 * their accessors, plus the scene's wake-up setup. AwakeScene fetches the shared managers from
 * their singletons and creates five SecureValueMove counters: hero HP, user attack, user defense,
 * user HP and total enemy HP. Each counter is registered in _secureValueList. The HP, attack and
 * defense properties read those counters back and yield 0 when a counter reports an invalid value.
 * AwakeScene also resets the hero and enemy team conditions, and StartScene is an empty override.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

public partial class BattleQuest : SceneBase {

	/// <summary>
	/// Equals the starting value of the static battleField_y (288f), which can change at runtime
	/// while this constant cannot.
	/// </summary>
	public const Int32 BATTLE_FIELD_DEF_H = 288;

	/// <summary>
	/// Integer codes 0 to 8 for the kinds of skill target; skillTargetType starts at -1, which lies
	/// outside this range.
	/// </summary>
	protected const Int32 SKILLT_NONE = 0;
	protected const Int32 SKILLT_HERO_TEAM = 1;
	protected const Int32 SKILLT_HERO_SINGLE = 2;
	protected const Int32 SKILLT_ENEMY_TEAM = 3;
	protected const Int32 SKILLT_ENEMY_SINGLE = 4;
	protected const Int32 SKILLT_PAZZLE = 5;
	protected const Int32 SKILLT_SELF = 6;
	protected const Int32 SKILLT_TARGET_7 = 7;
	protected const Int32 SKILLT_TARGET_8 = 8;
	/// <summary>
	/// SKILL_SSHORT_TIME and SKILL_MSHORT_TIME hold the same value (2.4f), so code choosing between
	/// them gets equal timings.
	/// </summary>
	protected const Single SKILL_TIME = 4.0f;
	protected const Single SKILL_FSHORT_TIME = 2.2f;
	protected const Single SKILL_SSHORT_TIME = 2.4f;
	protected const Single SKILL_MSHORT_TIME = 2.4f;
	/// <summary>
	/// StackTable below has 13 rows, indices 0 to 12.
	/// </summary>
	private const Int32 STACKLINE_TABLE_MAX = 14;
	protected const Int32 MODEL_MAX = 5;
	public const Single CUTIN_TIME = 2.25f;
	/// <summary>
	/// These folder prefixes each end in a slash, so an effect name such as SHADOW_NAME can be
	/// appended directly to form a resource path.
	/// </summary>
	public const String BATTLE_EFFECT_PATH = "test_Effects/Battle/Prefabs/Particle/";
	private const String OBNERIX_EFFECT_PATH = "test_Effects/Obnerix/Prefabs/Particle/";
	protected const String COMMON_EFFECT_PATH = "test_Effects/Cmn/Prefabs/Particle/";
	public const String SHADOW_EFFECT_PATH = "test_Effects/Battle/Prefabs/ModelsB/";
	protected const String TREASURE_PATH = "Prefabs/Object/SenrihinBox/";
	public const String SHADOW_NAME = "eff_a01_001_01";
	protected const String DIE_SMOKE_NAME = "eff_b03_001_01";
	protected const String AURA_NAME = "eff_b02_001_01";
	protected const String TARGET_MARKER_NAME = "eff_a02_001_01";
	protected const String CONFETTI4_NAME = "eff_kf04_001_01";
	protected const String CONFETTI5_NAME = "eff_kf05_001_01";
	protected const String CONFETTI6_NAME = "eff_kf06_001_01";
	protected const String SKILL_STOCK_EFFECT = "eff_sf01_001_01";
	private const Single FADEIN_TIME = 2.0f;
	private const Single FADE_CHANGE_TIME = 0.15f;
	private const Single REINFORCEMENTS_ATTACK_DELAY = 0.01f;
	private const Single REINFORCEMENTS_DAMAGE_DELAY = 0.30f;
	private const Single REINFORCEMENTS_ATTACK_END_DELAY = 1.3f;
	private const Single ENEMY_ATTACK_DELAY = 0.40000004f;
	/// <summary>
	/// Both factors are 1.00, so scaling a damage value by either leaves it unchanged.
	/// </summary>
	public const Single DAMAGE_ADJUST_ATTACK = 1.00f;
	public const Single DAMAGE_ADJUST_SKILL = 1.00f;

	/// <summary>
	/// Row i splits a total into entries of at most 1.5, with the remainder in the last entry. For
	/// rows 0 to 11 the total is 0.5 * (i + 1); for example, row 4 is {1.5, 1.0}, totalling 2.5.
	/// The last row instead holds five 1.5 entries, totalling 7.5.
	/// </summary>
	private readonly Single[][] StackTable = {
		new[]{0.5f},
		new[]{1f},
		new[]{1.5f},
		new[]{1.5f, 0.5f},
		new[]{1.5f, 1.0f},
		new[]{1.5f, 1.5f},
		new[]{1.5f, 1.5f, 0.5f},
		new[]{1.5f, 1.5f, 1.0f},
		new[]{1.5f, 1.5f, 1.5f},
		new[]{1.5f, 1.5f, 1.5f, 0.5f},
		new[]{1.5f, 1.5f, 1.5f, 1.0f},
		new[]{1.5f, 1.5f, 1.5f, 1.5f},
		new[]{1.5f, 1.5f, 1.5f, 1.5f, 1.5f}
	};

	public const Int32 PARTY_DISPLAY = 4;
	private const Single ATTACK_FADE_TIME = 0.5f;
	protected const Single SAFE_DAMAGE = 1f;
	/// <summary>
	/// 999999999999 exceeds UInt32's maximum of 4294967295, so this cap needs UInt64, as does
	/// heroTotalDamage.
	/// </summary>
	protected const UInt64 MAX_DAMAGE = 999999999999;
	protected const UInt32 BERSERKERSKILL_DEF_RATE = 10;
	private const Single BOSS_WARNING_FADE_RATE = 5f;

	/// <summary>
	/// The two points differ only in y, by 80 units (360 to 440), so a move from HERO_POP_FROM to
	/// HERO_POP_TO is straight up.
	/// </summary>
	private readonly Vector3 HERO_POP_FROM = new Vector3(-220.0f, 360.0f, 40.0f);
	private readonly Vector3 HERO_POP_TO = new Vector3(-220.0f, 440.0f, 40.0f);
	protected List<IconResource> iconRes = new List<IconResource>();
	protected List<BGResource> bgRes = new List<BGResource>();
	protected List<GameObject> bgStage = new List<GameObject>();
	protected MayaCamera mayaCamera;
	protected Camera mainCamera;
	protected ControledCamera conCamera;
	protected ModelsParent modelsParent;
	/// <summary>
	/// Static, so every BattleQuest instance shares it; each AwakeScene overwrites it with the
	/// ScreenSetting size.
	/// </summary>
	protected static Vector2 screenSize;
	protected String bgID = "BG_001";
	protected BGResource bgResMortal;
	protected GameObject bgMortal;
	private GameObject simpleLight;
	public Battle deadState;
	public Battle state;
	private HeroRevivalPhase heroRevivalPhase;
	private Single phaseTime;
	/// <summary>
	/// Sized 5 to match MODEL_MAX and the five entries in HERO_POS_NAME and ENEMY_POS_NAME.
	/// </summary>
	private Quaternion[] heroOriginalRotation = new Quaternion[5];
	private Quaternion[] enemyOriginalRotation = new Quaternion[5];

	protected List<ISecureBase> _secureValueList = new List<ISecureBase>();
	protected Boolean isInit;
	protected Boolean isPause;
	protected Boolean isBattle;
	protected Boolean isEnterFalling;
	protected ObnerixMain sceneObnerixMain;
	protected ModeObnerixQuest sceneModeObnerixQuest;
	public Int32 battleTurnCount;
	public Int32 pazzleTurnCount;
	protected MonsterModel.TmpMonsterStatus[] tmpHeroData;
	protected MonsterModel.TmpMonsterStatus[] tmpReinforcementsHeroData;
	private Int32 currentStageNo;
	private QuestMonsterData questData;
	protected QuestMonsterData.Monster[] monsters;
	protected Animation[] charaAnims;
	private int[] heroList;
	/// <summary>
	/// heroCondition and heroLeader are separate objects built for the same Hero_e group;
	/// AwakeScene clears both.
	/// </summary>
	protected TeamCondition heroCondition = new TeamCondition(MonsterModelData.PartyGroup.Hero_e);
	protected TeamCondition heroLeader = new TeamCondition(MonsterModelData.PartyGroup.Hero_e);
	protected TeamSkillCondition heroTeamSkill = new TeamSkillCondition(MonsterModelData.PartyGroup.Hero_e);
	protected UInt64 heroTotalDamage;
	protected String addDamageMessage = String.Empty;
	protected QuestParam questParam;
	private Boolean isLastCamera;
	protected GUIManager guiMng;
	protected MonsterMotionManager motionMng;
	protected MonsterObjectManager monsModelMng;
	protected AssetBundleManager assetBundleMng;
	public GameObject nguiPBase;
	public GameObject nguiBBase;
	public GameObject nguiABase;
	protected UIFont skillFont;
	protected UIAtlas obnerixAtlas;
	protected UIAtlas[] atlas;
	protected UIAtlas iconAtlas;
	protected UISlicedSprite hpBack;
	protected UISprite hpCenter;
	protected MonsterModel[] heroModel;
	/// <summary>
	/// Stays null until AwakeScene assigns it, so the HeroHP property throws if read before the
	/// scene wakes. The other sec_ fields follow the same rule.
	/// </summary>
	protected SecureValueMove<UInt32> sec_heroHp;
	protected UInt32 heroHpOld;
	protected Single heroDelayCount;
	protected SecureValueMove<UInt32> sec_userAttack;
	protected SecureValueMove<UInt32> sec_userDefense;
	protected SecureValueMove<UInt32> sec_userHp;
	protected HeroHpCounter heroHpCounter;
	protected GameObject heroHpLabelUI;
	protected HpGuage heroHpGuage;
	private String[] heroEffect;
	protected UISlicedSprite heroHpBack;
	protected MonsterFrameBattle[] monsterFrame;
	protected Int32 stackAttr;
	protected Single stackAttackRate;
	private Int32 comboCount;
	private Single stackBonusValue;
	protected Int32 currentStackAttackerIndex;
	private Boolean isFriendDisplay;

	protected MonsterModel[] reinforcementsModel;
	protected Int32 enemyCount;
	protected MonsterModel[] enemyModel;
	private Single enemyDelayCount;
	protected SecureValueMove<UInt32> sec_allEnemyHp;
	protected EnemyHpBarManger enemyHpMng;
	protected Int32 attackTarget;
	protected Boolean nextEnemySkill;

	protected GameObject cutinPrefab;
	protected SkillCutIn skillCutin;
	protected MonsterModel skillModel;
	protected BattleSkillData skillPerData;
	protected MonsterModel[] skillTarget;
	public Single countTime;
	protected Single skillEndTime;

	protected ScenarioText scenarioData;
	protected ScenarioTextManager scenarioTextManager;

	protected ScenarioEndDelegate scenarioEndDelegate;

	protected GameObject buffParentUI;
	protected BattleBuffParent buffParent;

	private GameObject bossWarning;
	private TweenPosition[] bwwPos;
	private TweenPosition[] bwsPos;
	private UISprite[] bossWarningSprites;
	private Single bossWarningFadeAlpha;
	private Boolean bossWarningFadeOut;

	private Single stackTime;
	protected Int32 stackCount;
	protected Int32 attrAtkCount;
	protected Int32 attrCount;
	protected Int32 autoStackRelease;
	private Int32 stackPassageTurn;
	protected Single mStackReleaseMagni;
	protected MonsterModel mStackModel;
	protected Int32 mStackReleaseCount;

	// ここから味方増援用

	protected Int32 reinforcementsCount;

	// ここまで味方増援用

	protected List<Int32> mStackIndexList = new List<Int32>();
	protected List<Int32> mStackSlotList = new List<Int32>();
	protected List<Int32> mReinforcementsSlotList = new List<Int32>();

	protected MiracleCombo mMiracleCombo = new MiracleCombo();
	protected AggressiveCombo mAggressiveCombo = new AggressiveCombo();
	protected ObnerixBonusCombo mTetriBonusCombo = new ObnerixBonusCombo();

	protected BattleSeManager seManager;
	protected BattleShakeManager shakeManager;
	protected BattleTreasureInfo treasureInfo = new BattleTreasureInfo();

	protected Object loadTreasure;
	protected Object loadMoneyPop;

	protected GameObject clearUI;

	protected Single deltaTime;
	protected Single lastHitTime;
	protected MonsterModel.TmpMonsterStatus[] subMonster;

	protected PopupLabelManager plMng;

	public Boolean isDebug;

	protected DebugDamageData heroDame = new DebugDamageData();

	public Boolean isAttack;
	public Boolean isStack;
	protected Boolean isRandom = true;
	public Boolean isSubSe = true;
	public Boolean isStackSe = true;
	public Boolean isEffectSe = true;
	public Boolean isDamageSe = true;
	public Int32 debugStack = 1;
	public Int32 debugStackAttr = 1;
	protected Object loadCountBalloon;

	private Boolean isRaidBattle;
	protected Boolean isFinishEscape;

	private UInt32 startRaidBossHp;

	// レイドボス警報表示準備
	protected BossAlertMask alertMask = new BossAlertMask();
	private GameObject beginnerAutoSkillEffect;
	protected Vector3 BEGINNER_AUTO_SKILL_EFFECT_POS_SKILL_DIALOG = new Vector3(240, -130, -250);
	private Vector3 BEGINNER_AUTO_SKILL_EFFECT_POS_USE_SKILL = new Vector3(202, -232, -50);
	private Single beginnerAutoSkillEffectTimeCount;
	private Vector3 beginnerAutoSkillEffectScale;
	private UISprite beginnerAutoSkillEffectSprite;
	private Boolean isActiveBeginnerAutoSkillEffect;
	private Boolean isActiveBeginnerAutoSkillEffectManualFade;
	private const Single BEGINNER_AUTO_SKILL_EFFECT_SHOW_TIME = 0.4f;
	private const Single BEGINNER_AUTO_SKILL_EFFECT_FADE_START = 2;
	private const Single BEGINNER_AUTO_SKILL_EFFECT_FADE_TIME = 0.3f;

	private List<String> effectList = new List<String>();
	protected List<Object> loadEffects = new List<Object>();
	protected List<MonsterModelData.AttackData> playData = new List<MonsterModelData.AttackData>();
	protected List<String> removeEffect = new List<String>();
	protected EffectCache effectCache = new EffectCache();

	/// <summary>
	/// Public and mutable, but FOVN_SIN is computed once when the type initialises. Changing
	/// FIELD_OF_VIEW_N later does not update FOVN_SIN.
	/// </summary>
	public static Int32 FIELD_OF_VIEW_N = 30;

	/// <summary>
	/// With the default of 30 degrees this is sin(30°) = 0.5.
	/// </summary>
	public static Single FOVN_SIN = Mathf.Sin(FIELD_OF_VIEW_N * Mathf.Deg2Rad);

	/// <summary>
	/// Index 0 to 3 map to PL1 to PL4, and index 4 maps to PL0, so the slot named PL0 sits at the
	/// end.
	/// </summary>
	public static readonly String[] HERO_POS_NAME = { "PL1_position", "PL2_position", "PL3_position", "PL4_position", "PL0_position" };

	/// <summary>
	/// Index i maps to EN(i + 1)_position; getSafeTransformFromNameIndex guards the index range.
	/// </summary>
	public static readonly String[] ENEMY_POS_NAME = { "EN1_position", "EN2_position", "EN3_position", "EN4_position", "EN5_position" };

	/// <summary>
	/// Eight rows of effect names; row 5 is the only one holding two names, so callers must not
	/// assume one name per row.
	/// </summary>
	public static readonly String[][] hitEffectName = {
		new[]{"eff_b11_001_01"},
		new[]{"eff_b12_001_01"},
		new[]{"eff_b13_001_01"},
		new[]{"eff_b14_001_01"},
		new[]{"eff_b15_001_01"},
		new[]{"eff_b16_001_01", "eff_b16_001_02"},
		new[]{"eff_b17_001_01"},
		new[]{"eff_b01_001_01"},
	};

	/// <summary>
	/// Static and writable, so a change made by one battle persists for later ones until it is
	/// reset.
	/// </summary>
	public static Single battleField_y = 288f;

	public static Single battle_bottom_y = 192f;

	protected List<MonsterModel[]> coopSkillModelList = new List<MonsterModel[]>();

	protected MonsterModelData.PartyGroup skillGroup = MonsterModelData.PartyGroup.Other_e;

	protected MonsterModelData.PartyGroup skillTargetGroup = MonsterModelData.PartyGroup.Other_e;

	/// <summary>
	/// Both start at -1, which matches no skill target code and no array slot, until a skill is
	/// chosen.
	/// </summary>
	protected Int32 skillTargetType = -1;
	protected Int32 skillUseSlot = -1;
	protected TeamCondition enemyCondition = new TeamCondition(MonsterModelData.PartyGroup.Enemy_e);
	protected TeamCondition enemyLeader = new TeamCondition(MonsterModelData.PartyGroup.Enemy_e);
	protected TeamSkillCondition enemyTeamSkill = new TeamSkillCondition(MonsterModelData.PartyGroup.Enemy_e);
	protected List<Int32> bindPreemptiveEnemyList = new List<Int32>();
	/// <summary>
	/// Sized for five enemies, like enemyOriginalRotation.
	/// </summary>
	protected EnemyBalloon[] enemyBallon = new EnemyBalloon[5];
	protected List<MonsterModel> mEnemySkillUseModels = new List<MonsterModel>();
	protected TeamCondition emptyCondition = new TeamCondition(MonsterModelData.PartyGroup.Other_e);

	protected Dictionary<String, MonsterFrameBattle> monsterFrameCache = new Dictionary<string, MonsterFrameBattle>();

	public static Boolean isSendBattleData = true;

	/// <summary>
	/// Defaults: guts 1, maxGuts 3, gutsMagni 1. The Guts setter does not compare against MaxGuts,
	/// so any limit must be applied by the caller.
	/// </summary>
	private UInt32 guts = 1;
	private UInt32 maxGuts = 3;
	private UInt32 gutsMagni = 1;
	private Boolean isFinisher = true;

	public Boolean IsRaidBattle {
		get {
			return this.isRaidBattle;
		}
		set {
			this.isRaidBattle = value;
		}
	}

	public UInt32 Guts {
		get {
			return this.guts;
		}
		set {
			this.guts = value;
		}
	}

	public UInt32 MaxGuts {
		get {
			return this.maxGuts;
		}
		set {
			this.maxGuts = value;
		}
	}

	public UInt32 GutsMagni {
		get {
			return this.gutsMagni;
		}
		set {
			this.gutsMagni = value;
		}
	}

	public Boolean IsFinisher {
		get {
			return this.isFinisher;
		}
		set {
			this.isFinisher = value;
		}
	}

	/// <summary>
	/// Returns the array itself rather than a copy, so callers that change its elements change this
	/// scene's models.
	/// </summary>
	public MonsterModel[] HeroModel {
		get {
			return this.heroModel;
		}
	}

	public MonsterModel[] ReinforcementsModel {
		get {
			return this.reinforcementsModel;
		}
	}

	public MonsterModel[] EnemyModel {
		get {
			return this.enemyModel;
		}
	}

	public Int32[] HeroList {
		get {
			return this.heroList;
		}
		set {
			this.heroList = value;
		}
	}

	/// <summary>
	/// Logs each new state to the console only in a debug build when the config's isShowConsole
	/// flag is set. Writing the state field directly skips this log.
	/// </summary>
	public Battle State {
		get {
			return this.state;
		}
		set {
			this.state = value;
			if (Debug.isDebugBuild && SceneBase._config.isShowConsole) {
				Debug.Log(value);
			}
		}
	}

	public Battle DState {
		get {
			return this.deadState;
		}
		set {
			this.deadState = value;
		}
	}

	public Camera BCamera {
		get {
			return this.mainCamera;
		}
	}

	public Boolean IsInit {
		get {
			return this.isInit;
		}
	}

	public TeamCondition HeroCondition {
		get {
			return this.heroCondition;
		}
	}

	public TeamCondition HeroLeader {
		get {
			return this.heroLeader;
		}
	}

	public TeamSkillCondition HeroTeamSkill {
		get {
			return this.heroTeamSkill;
		}
	}

	public TeamCondition EnemyCondition {
		get {
			return this.enemyCondition;
		}
	}

	public TeamCondition EnemyLeader {
		get {
			return this.enemyLeader;
		}
	}

	public TeamSkillCondition EnemyTeamSkill {
		get {
			return this.enemyTeamSkill;
		}
	}

	/// <summary>
	/// Returns 0 instead of the stored value when IsValidValue reports false. The setter writes
	/// straight to the counter, so it needs AwakeScene to have run first.
	/// </summary>
	public UInt32 HeroHP {
		get {
			return this.sec_heroHp.IsValidValue() ? this.sec_heroHp.Value : 0;
		}
		set {
			this.sec_heroHp.Value = value;
		}
	}

	public UInt32 AllEnemyHp {
		get {
			return this.sec_allEnemyHp.IsValidValue() ? this.sec_allEnemyHp.Value : 0;
		}
		set {
			this.sec_allEnemyHp.Value = value;
		}
	}

	public UInt32 UserAttack {
		get {
			return this.sec_userAttack.IsValidValue() ? this.sec_userAttack.Value : 0;
		}
		set {
			this.sec_userAttack.Value = value;
		}
	}

	public UInt32 UserDefense {
		get {
			return this.sec_userDefense.IsValidValue() ? this.sec_userDefense.Value : 0;
		}
		set {
			this.sec_userDefense.Value = value;
		}
	}

	public UInt32 UserHP {
		get {
			return this.sec_userHp.IsValidValue() ? this.sec_userHp.Value : 0;
		}
		set {
			this.sec_userHp.Value = value;
		}
	}

	public BattleTreasureInfo BTInfo {
		get {
			return this.treasureInfo;
		}
	}

	/// <summary>
	/// Read-only view of mStackReleaseMagni; nothing here writes that field.
	/// </summary>
	public Single StackMagni {
		get {
			return this.mStackReleaseMagni;
		}
	}

	public MiracleCombo Miracle {
		get {
			return this.mMiracleCombo;
		}
	}

	public AggressiveCombo Aggressive {
		get {
			return this.mAggressiveCombo;
		}
	}

	public ObnerixBonusCombo TetriBonus {
		get {
			return this.mTetriBonusCombo;
		}
	}

	public Int32 StackPTurn {
		get {
			return this.stackPassageTurn;
		}
	}

	/// <summary>
	/// Virtual, so a derived scene can change how the current target is read or set.
	/// </summary>
	public virtual Int32 AttackTarget {
		get {
			return this.attackTarget;
		}
		set {
			this.attackTarget = value;
		}
	}

	public UInt32 StartRaidBossHP {
		get {
			return this.startRaidBossHp;
		}
	}

	/// <summary>
	/// Falls back to index 0 after logging an error when the index is out of range; for example,
	/// index 5 or -1 returns the EN1_position child. Transform.Find returns null when modelsParent
	/// has no child of that name, and it throws if modelsParent is still null.
	/// </summary>
	protected Transform getSafeTransformFromNameIndex(int index) {
		if (0 > index || ENEMY_POS_NAME.Length <= index) {
			Debug.LogError("Invalid ENEMY_POS_NAME");
			index = 0;
		}

		return this.modelsParent.transform.Find(ENEMY_POS_NAME[index]);
	}

	/// <summary>
	/// Runs before StartScene. It must create the SecureValueMove counters before anything reads
	/// the HP, attack or defense properties, because those properties dereference the counters.
	/// </summary>
	protected override void AwakeScene() {
		// Caches the managers from their singletons, so later code uses these fields rather than
		// looking the managers up again.
		this.guiMng = Singleton<GUIManager>.GetInstance();
		this.motionMng = Singleton<MonsterMotionManager>.GetInstance();
		this.monsModelMng = Singleton<MonsterObjectManager>.GetInstance();
		this.assetBundleMng = SingletonGO<AssetBundleManager>.GetInstance();
		// Each line assigns the new counter to its field and adds that same instance to
		// _secureValueList in one expression. Each counter starts at 0 and gets its own
		// constant-returning delegate.
		this._secureValueList.Add(this.sec_heroHp = new SecureValueMove<uint>(() => { return 0x4F93C920; }, 0));
		this._secureValueList.Add(this.sec_userAttack = new SecureValueMove<uint>(() => { return 0x53F62EF8; }, 0));
		this._secureValueList.Add(this.sec_userDefense = new SecureValueMove<uint>(() => { return 0xF0944769; }, 0));
		this._secureValueList.Add(this.sec_userHp = new SecureValueMove<uint>(() => { return 0x345A2901; }, 0));
		this._secureValueList.Add(this.sec_allEnemyHp = new SecureValueMove<uint>(() => { return 0x2A1A7D1D; }, 0));

		// Puts the scene's root object on layer 9; Unity cameras and physics filter by layer, so
		// this affects which of them see the object.
		base.gameObject.layer = 9;

		// Requires the config object to carry a ScreenSetting component; otherwise component is
		// null and the next line throws.
		ScreenSetting component = SceneBase._config.GetComponent<ScreenSetting>();
		screenSize = component.ScreenSize;

		// Clears attack data, and resets team conditions below, so nothing from an earlier use of
		// this object carries into the new battle.
		playData.Clear();
		// Adds a fresh BattleSeManager component to this object on each AwakeScene call.
		seManager = base.gameObject.AddComponent<BattleSeManager>();

		this.heroCondition.Clear();
		this.enemyCondition.Clear();
		this.heroLeader.Clear();
		this.enemyLeader.Clear();

		// Marks the debug damage record as belonging to the hero side.
		this.heroDame.attacker = MonsterModelData.PartyGroup.Hero_e;
	}

	/// <summary>
	/// Left empty; since it does not call base.StartScene, the base class's start logic does not
	/// run through this override.
	/// </summary>
	protected override void StartScene() {
	}
}
