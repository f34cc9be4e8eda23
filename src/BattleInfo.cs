/*
 * Keeps a snapshot of the running battle so it can be written to storage and restored, and draws a
 * text panel of battle details while debugging. Each BattleInfo component holds current values in
 * its properties, which callers fill through UpdateInfo and direct assignment. CreateSaveData
 * copies those values into one static Data object inside SaveData. That object is shared by every
 * component and by the static wrappers, and it is written or read through the DataCache helpers.
 * One of the Init methods must run before FixedUpdate or the debug label do any work. Load copies
 * a stored Data back into the shared object and also pushes parts of it into the KPI, achievement,
 * user and session singletons.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// Instance members describe one live battle; static members all forward to the single shared
/// SaveData state, so they work even when no BattleInfo component exists.
/// </summary>
public class BattleInfo : MonoBehaviour
{
	//表示モード設定
	public enum ViewMode
	{
		none_e = 0	,	//表示しない
		/// <summary>
		/// hero1_e through herof_e must stay consecutive, because GetViewMode subtracts hero1_e to
		/// get an array index; herof_e gives index 4, the fifth HeroModel entry.
		/// </summary>
		hero1_e		,	//味方の１番目
		hero2_e		,	//味方の２番目
		hero3_e		,	//味方の３番目
		hero4_e		,	//味方の４番目
		herof_e		,	//フレンド
		/// <summary>
		/// enemy1_e through enemy5_e must stay consecutive for the same reason; enemy3_e minus
		/// enemy1_e gives index 2.
		/// </summary>
		enemy1_e	,	//敵の１番目
		enemy2_e	,	//敵の２番目
		enemy3_e	,	//敵の３番目
		enemy4_e	,	//敵の４番目
		enemy5_e	,	//敵の５番目
		heroCondition_e	,	//味方のバフ
		enemyCondition_e	,	//敵のバフ
		questParam1_e ,	//クエスト関係の情報１
		questParam2_e ,	//クエスト関係の情報２
		helpInfo_e ,	//フレンド情報
		battle_e	,	//バトル情報
	};
	/// <summary>
	/// Last value FixedUpdate applied, so a change to the public debugMode field goes through the
	/// DebugMode setter only once.
	/// </summary>
	private ViewMode preDebugMode = ViewMode.none_e;						//表示モード選択時の前値
	public ViewMode debugMode = ViewMode.none_e;						//表示モード
	/// <summary>
	/// Last value FixedUpdate applied, so a change to debugViewFlag goes through the DebugView
	/// setter only once.
	/// </summary>
	private bool preDebugViewFlag = false;						//前フレームとのデバッグテキスト表示フラグの比較用
	public bool debugViewFlag = false;							//デバッグテキスト表示フラグ
	/// <summary>
	/// Only Init and InitRaid assign this; after InitCoop it keeps its earlier value, which is null
	/// on a fresh component, and GetBattleInfoText checks for that.
	/// </summary>
	private BattleTreasureInfo bti = null;									//お宝情報
	
	/// <summary>
	/// Set as the last step of each Init method; until then label and _config are still null, so
	/// FixedUpdate and SetDebugText return at once.
	/// </summary>
	private bool isInit = false;									//初期化フラグ
	
    private Configure _config;										//コンフィグ
	private GUIManager guiMng = null;								//GUIManager
	private UILabel label = null;									//デバッグ用UILabel
	
	/// <summary>
	/// Each physics step this polls the inspector-editable public fields and applies any change
	/// through the property setters, which refresh the label.
	/// </summary>
	private void FixedUpdate()
	{
		if(!isInit) return;
		
		// While the console setting is off, the label is blanked every step and the change checks
		// are skipped. Edits made meanwhile are applied on the first step after the console is
		// turned back on.
		if(!_config.isShowConsole) {
			label.text = string.Empty;
			return;
		}
		
		if(preDebugViewFlag != debugViewFlag) {
			DebugView = debugViewFlag;
			preDebugViewFlag = debugViewFlag;
		}
		
		if(preDebugMode != debugMode) {
			DebugMode = debugMode;
			preDebugMode = debugMode;
		}
	}
	
    /// <summary>
    /// Type, QuestMst and SubHero must already be set on this instance, since their values are
    /// passed to the shared Data here. QuestMst must not be null, because Data.Init reads its
    /// ContinuePoint.
    /// </summary>
    public void Init(GameObject parent, Configure c, BattleTreasureInfo bti)
    {
		this._config = c;
		this.bti = bti;
		
        guiMng = Singleton<GUIManager>.GetInstance();
        // The label is created under the given parent with a top-left pivot and an x/y scale of
        // 18. It starts empty until SetDebugText fills it.
        label = guiMng.CreateLabel("DebugLabel", parent, new Vector3(-320, 480, 0), string.Empty, UIWidget.Pivot.TopLeft);
			label.transform.localScale = new Vector3(18,18,1);
		
		// Writes into the shared static Data, replacing type, quest, continue point and sub
		// monsters on whatever data was loaded or left there before.
		BattleInfo.SaveData.Init(this.Type, this.QuestMst, this.SubHero);
		
		isInit = true;
    }
	
	/// <summary>
	/// Same as Init, plus the raid values. The startRaidBossHp array is stored as the same array
	/// object, not copied.
	/// </summary>
	public void InitRaid(GameObject parent, Configure c, BattleTreasureInfo bti, uint[] startRaidBossHp
							, uint guts, uint maxGuts, uint gutsMagni, bool isFinisher)
    {
		this._config = c;
		this.bti = bti;
		
        guiMng = Singleton<GUIManager>.GetInstance();
        label = guiMng.CreateLabel("DebugLabel", parent, new Vector3(-320, 480, 0), string.Empty, UIWidget.Pivot.TopLeft);
			label.transform.localScale = new Vector3(18,18,1);
		
		BattleInfo.SaveData.InitRaid(Type, QuestMst, SubHero, startRaidBossHp, guts, maxGuts, gutsMagni, isFinisher);

		isInit = true;
    }
	
	/// <summary>
	/// Writes only the battle type to the shared data. The quest, continue point and sub monsters
	/// there stay as they were, and bti is not assigned.
	/// </summary>
	public void InitCoop( GameObject parent ,Configure c )
	{
		this._config = c ;
		
		guiMng = Singleton<GUIManager>.GetInstance() ;
		label = guiMng.CreateLabel("DebugLabel" , parent ,new Vector3(-320,480,0),string.Empty,UIWidget.Pivot.TopLeft) ;
		label.transform.localScale = new Vector3(18,18,1) ;
		
		BattleInfo.SaveData.InitCoop( this.Type );
		
		isInit = true ;
	}
	
	public void UpdateText()
	{
		SetDebugText();
	}
	
	/// <summary>
	/// Copies the per-turn values that CreateSaveData reads later. Callers that omit continueCount
	/// reset ContinueCount to 0.
	/// </summary>
	public void UpdateInfo(BattleQuest.Battle state, BattleQuest.Battle dState, int pt, int bt, uint hp, uint ehp
							, float sMagni, int spt, int atTarget, int continueCount = 0)
	{
		BattleState = state;
		DeadBState = dState;
		PazzleTurn = pt;
		BattleTurn = bt;
		HeroHp = hp;
		AllEnemyHp = ehp;
		SMagni = sMagni;
		StackPTurn = spt;
		AttackTarget = atTarget;
		ContinueCount = continueCount;
		SetDebugText();
	}
	
	/// <summary>
	/// Reads this instance's properties at call time, so UpdateInfo and the model and condition
	/// properties must be current, and mc, ac and tbc must be non-null. The snapshot stays in
	/// memory until Save writes it.
	/// </summary>
	public void CreateSaveData(PuzzleData.ObnerixPlayInfo tpi
								, MiracleCombo mc, AggressiveCombo ac, ObnerixBonusCombo tbc)
	{
		BattleInfo.SaveData.Create(UserDataClone, StageID, NextStageID , BattleState, DeadBState, PazzleTurn, BattleTurn, HeroHp, HeroModel, EnemyModel, ReinforcementsModel
			, HeroCondition, HeroLeader, AllEnemyHp, EnemyCondition, EnemyLeader, bti, tpi, SMagni, mc.transformLineComboData(), ac.transformLineComboData(), StackPTurn, AttackTarget, tbc.transformLineComboData(), ContinueCount);
	}

	/// <summary>
	/// Static, so it can record battle type, user and quest before any BattleInfo component is set
	/// up.
	/// </summary>
	public static void CreateTmpData(BattleInfo.BattleType type, UserData.Info uInfo, QuestParam qp)
	{
		BattleInfo.SaveData.CreateTmpData(type, uInfo, qp);
	}

	public static void CreateTmpData(BattleInfo.BattleType type, UserData.Info uInfo, QuestParam qp, uint guts, string rid, uint maxGuts)
	{
		BattleInfo.SaveData.CreateTmpData(type, uInfo, qp, guts, rid, maxGuts);
	}
	
	////////////////////////////////////////////////////////////////////////////////////
	///Public Method
	////////////////////////////////////////////////////////////////////////////////////
    public static bool Save()
    {
		// SaveData.Save also resets the load counter and deletes the sub file before writing the
		// main file.
		return BattleInfo.SaveData.Save();
    }

    public static bool Load()
    {
		// On false, Error tells why. After an AppVersion_e failure the shared data has already
		// been replaced by the file contents.
		return BattleInfo.SaveData.Load();
    }
	
    public static BattleInfo.Data GetData()
    {
		// Returns the live shared instance; changes made through it are what the next Save writes.
		return BattleInfo.SaveData.GetData() ;
	}

	public static void SetPhase(BattleInfo.BattlePhase bp)
	{
		BattleInfo.SaveData.SetPhase(bp);
	}

	public static void DebugShowData()
	{
		BattleInfo.SaveData.DebugShow();
	}
	
	////////////////////////////////////////////////////////////////////////////////////
	///Tekigi
	////////////////////////////////////////////////////////////////////////////////////
	//タイプ
	public enum BattleType
	{
		normal_e,	//通常バトル
		raid_e,		//レイドバトル
		PvP_e,		//PvP
		coop_e,		//協力
	}
	public BattleType Type
	{
		get;
		set;
	}
	//ステージＩＤ
	public string StageID
	{
		get;
		set;
	}
	//次のステージＩＤ(フレンド戦のステージ遷移用)
	public string NextStageID
	{
		get;
		set;
	}
	//バトル状態
	public BattleQuest.Battle BattleState
	{
		get;
		set;
	}
	//死んだ直後のバトル状態
	public BattleQuest.Battle DeadBState
	{
		get;
		set;
	}
	//クエストパラメータ
	public QuestParam QuestMst
	{
		get;
		set;
	}
	//パズルターン
	public int PazzleTurn
	{
		get;
		set;
	}
	//バトルターン
	public int BattleTurn
	{
		get;
		set;
	}
	//主人公ＨＰ
	public uint HeroHp
	{
		get;
		set;
	}
	//敵たち総合ＨＰ
	public uint AllEnemyHp
	{
		get;
		set;
	}
	//ユーザー情報
	public UserData.Info UserDataClone
	{
		get;
		set;
	}
	//味方モンスター情報
	public MonsterModel[] HeroModel
	{
		get;
		set;
	}
	//敵モンスター情報
	public MonsterModel[] EnemyModel
	{
		get;
		set;
	}
	// サブモンスターの情報
	public MonsterModel.TmpMonsterStatus[] SubHero
	{
		get;
		set;
	}
	//増援モンスター情報
	public MonsterModel[] ReinforcementsModel
	{
		get;
		set;
	}
	//味方コンディション
	public TeamCondition HeroCondition
	{
		get;
		set;
	}
	//味方リーダー
	public TeamCondition HeroLeader
	{
		get;
		set;
	}
	//敵コンディション
	public TeamCondition EnemyCondition
	{
		get;
		set;
	}
	//敵リーダー
	public TeamCondition EnemyLeader
	{
		get;
		set;
	}
	//蓄積されているパズルターンの倍率
	public float SMagni
	{
		get;
		set;
	}
	//蓄積されていたパズルターン
	public int StackPTurn
	{
		get;
		set;
	}
	//攻撃対象(スキルの対象主体では無い)
	public int AttackTarget
	{
		get;
		set;
	}
	//連続攻撃回数
	public int ContinueCount
	{
		get;
		set;
	}
	/// <summary>
	/// デバッグ表示モードの取得/設定
	/// </summary>
	public ViewMode DebugMode
	{
		get { return debugMode; }
		// Rebuilds the label at once with the new mode; FixedUpdate routes inspector changes of
		// debugMode through here.
		set {
			debugMode = value;
			SetDebugText();
		} 
	}
	
	/// <summary>
	/// デバッグ表示の取得/設定
	/// </summary>
	public bool DebugView
	{
		get { return debugViewFlag; }
		set {
			// The false branch writes label directly, so this setter may only be used after one of
			// the Init methods has created the label.
			if(value) {
				debugViewFlag = true;
				SetDebugText();
			}
			else {
				debugViewFlag = false;
				label.text = string.Empty;
			}
		}
	}

	/// <summary>
	/// Every member is static, so all BattleInfo instances read and write one Data object. File
	/// access goes through dataSave, dataLoad, deleteFile, renameFile and existsFile inherited from
	/// DataCache, and always targets the LibraryCaches_e directory.
	/// </summary>
	private class SaveData : DataCache
	{
		/// <summary>
		/// Load increments loadCount before checking it, so five attempts pass and the sixth fails
		/// with LoadLimit_e. The count stays there until Save, Remove or ClearLoadCount sets it
		/// back to zero.
		/// </summary>
		private const int	LOAD_LIMIT		= 5;				//ロードリミット
		private const string fileName = "BattleData";			//セーブデータのファイル名
		private const string subFileName = "SubBattleData";		//サブセーブデータのファイル名
		/// <summary>
		/// Stored with each save and compared exactly in Load; changing it makes every older file
		/// load as DontUse_e.
		/// </summary>
		private const string dataVersion = "0.1.1";				//データのバージョン
		private static string loadVersion = string.Empty;		//ロードされたバージョン
		private static BattleInfo.Data data = new BattleInfo.Data();//セーブデータ
		public static int loadCount = 0;						//ロードした回数
		/// <summary>
		/// Selects whether Load reads the main file or the sub file; only ChangeLoadSubData changes
		/// it.
		/// </summary>
		private static bool isLoadSub = false;
		/// <summary>
		/// Load writes this only when it fails; a successful Load leaves whatever value was there
		/// before.
		/// </summary>
		private static BattleInfo.ErrorCode error = BattleInfo.ErrorCode.None_e;
		
		//ロードしたバージョン
		public static string Version
		{
			get {
				return loadVersion;
			}
		}

		public static string NickName
		{
			get { return data.userInfo.nickname; }
		}

		public static uint AvatarId
		{
			get { return data.userInfo.avatarId; }
		}

		public static QuestParam Param
		{
			get { return data.param; }
		}

		public static string RaidID
		{
			get { return data.raidId; }
		}

		public static BattleInfo.ErrorCode Error
		{
			get { return error; }
			set { error = value; }
		}

		public static bool IsLoadSub
		{
			get { return isLoadSub; }
		}

		public static void Init(BattleType type, QuestParam qp, MonsterModel.TmpMonsterStatus[] sub)
		{
			data.Init(type, qp, sub);
		}

		public static void InitRaid(BattleType type, QuestParam qp, MonsterModel.TmpMonsterStatus[] sub, uint[] startRaidBossHp
			, uint guts, uint maxGuts, uint gatsMagni, bool isFinisher)
		{
			data.InitRaid(type, qp, sub, startRaidBossHp, guts, maxGuts, gatsMagni, isFinisher);
		}

		public static void InitCoop(BattleType type)
		{
			data.InitCoop(type);
		}

		////////////////////////////////////////////////////////////////////////////////////
		///Public Method
		////////////////////////////////////////////////////////////////////////////////////
		// セーブ
		public static bool Save()
		{
			// Stamps the running app version so a later Load can compare it. Because the sub file
			// is deleted first, only the main file remains after a save.
			data.appVersion = ObneRix.Constant.appVersion;
			loadCount = 0;
			DeleteSubData();
			return dataSave(fileName, dataVersion, data, TargetDir.LibraryCaches_e, false);
		}

		public static bool SaveNotCountClear()
		{
			// Same as Save except loadCount is kept, so earlier load attempts still count toward
			// LOAD_LIMIT.
			data.appVersion = ObneRix.Constant.appVersion;
			DeleteSubData();
			return dataSave(fileName, dataVersion, data, TargetDir.LibraryCaches_e, false);
		}
		
		//ロード
        public static bool Load()
        {
			SaveData dt;
			Data est = null;
			
			// Counted before any check, so attempts that end in NotFound_e or DontUse_e also use
			// up the limit.
			loadCount++;
			
			if(loadCount > LOAD_LIMIT) {
				error = ErrorCode.LoadLimit_e;
				return false;
			}
			
			if(!isLoadSub) {
				dt = dataLoad(fileName, TargetDir.LibraryCaches_e);
			}
			else {
				dt = dataLoad(subFileName, TargetDir.LibraryCaches_e);
			}
			
			if(dt == null) {
				error = ErrorCode.NotFound_e;
				return false;
			}
			
			// A version string that differs leaves est null, so it is reported as DontUse_e, the
			// same as data that fails to deserialize.
			if(dt.version.Equals(dataVersion)) {
				est = deserialize(dt.data) as Data;
			}
			
			if(est == null) {
				error = ErrorCode.DontUse_e;
				return false;
			}
			
			// SetData runs before the app version check, so the shared data and the singletons it
			// updates are already changed even when Load then returns false with AppVersion_e.
			data.SetData(est);
			
			if(est.appVersion != ObneRix.Constant.appVersion) {
				error = ErrorCode.AppVersion_e;
				Debug.Log(string.Concat("appVersion:", est.appVersion, " now:", ObneRix.Constant.appVersion));
				return false;
			}
			
			return true;
        }

		//非同期ロード
        public static bool LoadAsync()
        {
			return false ;
        }
		
		//非同期ロード待ち
        public static int Waitload()
        {
			return 0 ;
        }

		//削除
		public static bool Remove()
		{
			// Deletes only the main file; the sub file and the in-memory data are left alone.
			loadCount = 0;
			return deleteFile(fileName, TargetDir.LibraryCaches_e);
		}
		public static bool Rename()
		{
			// Moves the main save to the sub file name, which is where Load reads when isLoadSub
			// is true.
			return renameFile(fileName, TargetDir.LibraryCaches_e, subFileName, TargetDir.LibraryCaches_e);
		}
		public static void Create(UserData.Info uInfo, string stgId, string nextStgId
									, BattleQuest.Battle bs, BattleQuest.Battle dbs
									, int pt, int bt, uint hp, MonsterModel[] h, MonsterModel[] e, MonsterModel[] rh
									, TeamCondition hc, TeamCondition hlc
									, uint ehp, TeamCondition ec, TeamCondition elc
									, BattleTreasureInfo bi
									, PuzzleData.ObnerixPlayInfo tpi
									, float sMagni, LineComboData miracle, LineComboData aggressive
									, int spt, int atTarget, LineComboData tetribonus, int continueCount)
		{
			data.Create(uInfo, stgId, nextStgId, bs, dbs, pt, bt, hp, h, e, rh, hc, hlc
							, ehp, ec, elc, bi, tpi, sMagni, miracle, aggressive, spt, atTarget, tetribonus, continueCount);
		}
		
		public static void CreateTmpData(BattleType type, UserData.Info uInfo, QuestParam qp)
		{
			data.CreateTmpData(type, uInfo, qp);
		}

		public static void CreateTmpData(BattleType type, UserData.Info uInfo, QuestParam qp, uint guts, string rid, uint maxGuts)
		{
			data.CreateTmpData(type, uInfo, qp, guts, rid, maxGuts);
		}
		
		public static BattleInfo.Data GetData()
		{
			return data;
		}

		public static void SetPhase(BattleInfo.BattlePhase bp)
		{
			data.phase = bp;
		}
		
		public static void SetLatestSessionInfo()
		{
			data.SetLatestSessionInfo();
		}
		
		/// <summary>
		/// Resets only the in-memory data; no file is touched.
		/// </summary>
		public static void Clear()
		{
			data.Clear();
		}

		public static void ChangeContinuePoint(int point)
		{
			// Overrides the value Init and InitRaid took from the quest's ContinuePoint.
			data.cp = point;
		}

		public static bool ExistsSubData()
		{
			return existsFile(subFileName, TargetDir.LibraryCaches_e);
		}
		
		public static void DeleteSubData()
		{
			deleteFile(subFileName, TargetDir.LibraryCaches_e);
		}
		
		public static void ChangeLoadSubData(bool flg)
		{
			isLoadSub = flg;
		}
		
		/// <summary>
		/// Clears memory, deletes the main file (which also zeroes loadCount), then deletes the sub
		/// file.
		/// </summary>
		public static void AllRemoveSaveData()
		{
			Clear();
			Remove();
			DeleteSubData();
		}
		
		public static void DebugShow()
		{
			data.DebugShow();
		}
	}

	/// <summary>
	/// Reasons Load can fail, read through the static Error property.
	/// </summary>
	public enum ErrorCode
	{
		None_e,
		NotFound_e,		//見つからなかった
		DontUse_e,		//使用できないデータ
		DataVesion_e,	//データバージョン
		AppVersion_e,	//アプリバージョン
		LoadLimit_e,	//ロードを試みた回数がリミットを超えた
	}
	
	//バトルフェイズ
	public enum BattlePhase
	{
		Stop_e,				//停止中
		LoadBefore_e,		//読み込む前
		FirstLoaded_e,		//最初の読込終了
		ScenarioIntro_e,	//シナリオイントロ再生中
		ScenarioBefore_e,	//戦闘前シナリオ再生中
		ScenarioAfter_e,	//戦闘後シナリオ再生中
		ScenarioClear_e,	//クリアシナリオ再生中
		Move_e,				//移動フェイズ
		Battle_e,			//戦闘フェイズ
		EnterFalling_e,		//落ちてくるの中
		NextLoaded_e,		//次のシーン読み込み終了
		Win_e,				//勝利フェーズ
		Lose_e,				//敗北フェーズ
		Clear_e,			//ステージクリアフェーズ
		Revival_e,			//復活演出フェイズ
		EnemyPreemptive_e,	//敵先制攻撃演出フェイズ
		HeroSkillEnd_e,		//味方連続攻撃終了演出
	}
	
	////////////////////////////////////////////////////////////////////////////////////
	///ゲッターセッター
	////////////////////////////////////////////////////////////////////////////////////
	//サブデータを読み込むか
	public static bool IsLoadSub
	{
		get { return SaveData.IsLoadSub; }
	}

	public static ErrorCode Error
	{
		get { return SaveData.Error; }
	}

	// クエストパラメータ
	public static QuestParam Param
	{
		get { return SaveData.Param; }
	}

	public static string RaidID
	{
		get { return SaveData.RaidID; }
	}
	
	public static bool ExistsSubData()
	{
		return SaveData.ExistsSubData();
	}
	
	public static bool Rename()
	{
		return SaveData.Rename();
	}
	
	public static void Clear()
	{
		SaveData.Clear();
	}
	
	public static void ChangeLoadSubData(bool flg)
	{
		SaveData.ChangeLoadSubData(flg);
	}
	
	public static bool SaveNotCountClear()
	{
		return SaveData.SaveNotCountClear();
	}
	
	public static void SetLatestSessionInfo()
	{
		SaveData.SetLatestSessionInfo();
	}
	
	public static void AllRemoveSaveData()
	{
		SaveData.AllRemoveSaveData();
	}
	
	public static void DeleteSubData()
	{
		SaveData.DeleteSubData();
	}
	
	public static bool Remove()
	{
		return SaveData.Remove();
	}
	
	/// <summary>
	/// Lets Load be tried again after reaching LOAD_LIMIT without saving or deleting anything.
	/// </summary>
	public static void ClearLoadCount()
	{
		SaveData.loadCount = 0;
	}
	
	public static void ChangeContinuePoint(int point)
	{
		SaveData.ChangeContinuePoint(point);
	}
	
	/// <summary>
	/// Serializable form of a saved battle. Field initializers run in both constructors; only the
	/// parameterless one calls Initialize, while the deserialization constructor leaves field
	/// values to the base class.
	/// </summary>
	[System.Serializable]
	public class Data : Lib.SerializationBase
	{
		//スーパーコンストラクタ
		public Data() : base()
		{
			Initialize();
		}
		
		//スーパーコンストラクタ
		public Data(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
		
		//初期化
		protected override void Initialize()
		{
			//データ初期化
			phase = BattlePhase.LoadBefore_e;
			// Sets the same starting values the field initializers give, except that phase,
			// battleType and both states are set explicitly here.
			battleType = BattleType.normal_e;
			state = BattleQuest.Battle.Stop_e;
			deadState = BattleQuest.Battle.Stop_e;
			isFinisher = true;
			clearCount = 0;
		}
		
		public BattlePhase phase = BattlePhase.LoadBefore_e;
		public BattleType battleType;							//タイプ(普通、レイドバトル…など)
		public BattleQuest.Battle state;						//状態
		public BattleQuest.Battle deadState;					//死んだ直後の状態
		public QuestParam param;								//クエスト情報
		public string stageId = string.Empty;					//ステージＩＤ
		public string nextId = string.Empty;					//次のステージＩＤ(フレンド戦で使用)
		public int pazzle;										//パズルターン
		public int battle;										//戦闘ターン
		/// <summary>
		/// Default 10, replaced from the quest by Init and InitRaid and restored to 10 by Clear.
		/// SetData does not copy it, so a loaded file keeps the current cp.
		/// </summary>
		public int cp = 10;										//コンティニューに必要なゴールドの値
		public uint heroHp;										//主人公ＨＰ
		public MonsterModel.TmpMonsterStatus[] hero;			//味方モンスター
		public MonsterModel.TmpMonsterStatus[] enemy;			//敵モンスター
		public MonsterModel.TmpMonsterStatus[] subHero;			//サブモンスター
		public MonsterModel.TmpMonsterStatus[] reinforcementsHero;	//増援モンスター
		public UserData.Info userInfo;							//プレイヤー情報
		public TeamCondition heroCon;							//味方コンディション
		public TeamCondition heroLCon;							//味方のリーダー
		public uint allEnemyHp;									//敵全員合わせたＨＰ
		public TeamCondition enemyCon;							//敵コンディション
		public TeamCondition enemyLCon;							//敵のリーダー
		public uint coin;										//お金
		public uint treasure;									//お宝の数
		public int maxstep;										//ステージ数
		public int step;										//今のステージ数
		public PuzzleData.ObnerixPlayInfo obnerixInfo;			//ゲーム進行情報
		public float stackMagni;								//パズル貯蓄ターン
		public LineComboData miracleCmb = new LineComboData();	//チェインコンボ
		public LineComboData aggressiveCmb = new LineComboData();	//チェインコンボ
		public LineComboData tetribonusCmb = new LineComboData();	//ボーナスコンボ
		public int stackPassageTurn;							//蓄積蓄積ターン
		public int attackTarget;								//攻撃対象
		public string appVersion = string.Empty;				//アプリバージョン
		public string[] session_info;							//セッションＩＤ
		/// <summary>
		/// Five slots by default; InitRaid replaces it with the caller's array, whatever its
		/// length.
		/// </summary>
		public uint[] startRaidBossHp = new uint[5];			//最初のレイドボスのＨＰ(孵化後、味方と共に進行状態を戻すため)
		public uint guts = 1;									//ガッツゲージの値
		public uint maxGuts = 3;								//ガッツゲージの最大値
		public string raidId = string.Empty;					//レイドＩＤ
		/// <summary>
		/// Filled by Create and CreateTmpData from KPIManager; SetData hands them back to
		/// KPIManager.Load instead of keeping them on this object.
		/// </summary>
		public KPIManager.BattleCheckData kpiCheckData = null;
		public KPIManager.BattleContinueInfo kpiBattleContinueData = null;
		public KPIManager.BattleEndInfo kpiBattleEndData = null;
		public AchievementCountManager.PazzleTechniqueInfo achievementPazzleData = null;
		/// <summary>
		/// Holds the RandomGenerator.RandomInstance object captured at Create or CreateTmpData.
		/// SetData copies it only into this field.
		/// </summary>
		public RandomGenerator.RandomManager randomManager = null;
		public uint gutsMagni = 1;	//ガッツの倍率
		public bool isFinisher = true; //フィニッシャー経由か
		public int continueCount; //連撃ターン継続回数
		public uint clearCount = 0;	//	サブクエストのクリアカウント

		public void Init(BattleType type, QuestParam qp, MonsterModel.TmpMonsterStatus[] sub)
		{
			this.battleType = type;
			this.param = qp;
			// qp must be non-null, since its ContinuePoint is read right away.
			cp = this.param.ContinuePoint ;
			subHero = sub;
		}

		public void InitRaid(BattleType type, QuestParam qp, MonsterModel.TmpMonsterStatus[] sub, uint[] startHp, uint g, uint mg, uint magni, bool isFinisher)
		{
			this.battleType = type;
			this.param = qp;
			cp = this.param.ContinuePoint ;
			subHero = sub;
			startRaidBossHp = startHp;
			guts = g;
			maxGuts = mg;
			gutsMagni = magni;
			this.isFinisher = isFinisher;
		}

		public void InitCoop(BattleType type)
		{
			this.battleType = type;
		}
		
		/// <summary>
		/// Copies a deserialized Data field by field into this shared instance. Any new field must
		/// be added here, and to Clear and Create or CreateTmpData as needed, or it is lost on
		/// load; cp and the KPI and achievement fields are not kept on this object.
		/// </summary>
		public void SetData(Data d)
		{
			phase = d.phase ;
			battleType = d.battleType;
			state = d.state;
			deadState = d.deadState;
			param = d.param;
			stageId = d.stageId;
			nextId = d.nextId;
			pazzle = d.pazzle;
			battle = d.battle;
			heroHp = d.heroHp;
			hero = d.hero;
			enemy = d.enemy;
			subHero = d.subHero;
			reinforcementsHero = d.reinforcementsHero;
			userInfo = d.userInfo;
			heroCon = d.heroCon;
			heroLCon = d.heroLCon;
			allEnemyHp = d.allEnemyHp;
			enemyCon = d.enemyCon;
			enemyLCon = d.enemyLCon;
			coin = d.coin;
			treasure = d.treasure;
			maxstep = d.maxstep;
			step = d.step;
			subHero = d.subHero;
			// Requires the loaded userInfo to be non-null, since its name and avatar are pushed
			// into UserData right after the copy.
			UserData.NickName = userInfo.nickname;
			UserData.AvatarId = userInfo.avatarId;
			obnerixInfo = d.obnerixInfo;
			stackMagni = d.stackMagni;
			miracleCmb = d.miracleCmb;
			aggressiveCmb = d.aggressiveCmb;
			tetribonusCmb = d.tetribonusCmb;
			stackPassageTurn = d.stackPassageTurn;
			attackTarget = d.attackTarget;
			appVersion = d.appVersion;
			session_info = d.session_info;
			startRaidBossHp = d.startRaidBossHp;
			guts = d.guts;
			maxGuts = d.maxGuts;
			raidId = d.raidId;
			gutsMagni = d.gutsMagni;
			isFinisher = d.isFinisher;
			
			// Restores the KPI and achievement counters saved with the battle into their singleton
			// managers.
			Singleton<KPIManager>.GetInstance().Load(d.kpiCheckData, d.kpiBattleContinueData, d.kpiBattleEndData) ;

			Singleton<AchievementCountManager>.GetInstance().Load(d.achievementPazzleData);
			randomManager = d.randomManager;
			continueCount = d.continueCount ;
			clearCount = d.clearCount;
			// 読み込み時のサニタイズ
			if( heroCon != null) heroCon.Normalize() ;
			if( heroLCon != null) heroLCon.Normalize() ;
			if( enemyCon != null) enemyCon.Normalize() ;
			if( enemyLCon != null) enemyLCon.Normalize() ;
			// セッション情報
			if (d.session_info != null && d.session_info.Length >= 3) {
				SystemData.Version.session_info0 = d.session_info[0] == null ? string.Empty : d.session_info[0];
				SystemData.Version.session_info1 = d.session_info[1] == null ? string.Empty : d.session_info[1];
				SystemData.Version.session_info2 = d.session_info[2] == null ? string.Empty : d.session_info[2];
			}
		}
		
		/// <summary>
		/// Takes a snapshot of the live battle. Monsters and conditions are cloned, so later
		/// changes to the running battle do not alter the snapshot, while the combo data and
		/// obnerixInfo keep the passed references. h, e, the four conditions and bi must not be
		/// null; rh may be null, and then the reinforcementsHero array from before is kept.
		/// </summary>
		public void Create(UserData.Info uInfo, string stgId, string nextStgId
							, BattleQuest.Battle bs, BattleQuest.Battle dbs
							, int pt, int bt, uint hp, MonsterModel[] h, MonsterModel[] e, MonsterModel[] rh
							, TeamCondition hc, TeamCondition hlc
							, uint ehp, TeamCondition ec, TeamCondition elc
							, BattleTreasureInfo bi, PuzzleData.ObnerixPlayInfo tpi, float sMagni
							, LineComboData miracle, LineComboData aggressive, int spt, int atTarget, LineComboData tetribonus, int continueCnt)
		{
			userInfo = uInfo;
			stageId = stgId;
			nextId = nextStgId;
			state = bs;
			deadState = dbs;
			pazzle = pt;
			battle = bt;
			heroHp = hp;
			hero = new MonsterModel.TmpMonsterStatus[h.Length];
			for(int i = 0; i < hero.Length; ++i) {
				hero[i] = h[i].CloneStatus();
			}
			enemy = new MonsterModel.TmpMonsterStatus[e.Length];
			for(int i = 0; i < enemy.Length; ++i) {
				enemy[i] = e[i].CloneStatus();
			}
			if(rh != null) {
				reinforcementsHero = new MonsterModel.TmpMonsterStatus[rh.Length];
				for(int i = 0; i < reinforcementsHero.Length; ++i) {
					reinforcementsHero[i] = rh[i].CloneStatus();
				}
			}
			heroCon = hc.Clone();
			heroLCon = hlc.Clone();
			allEnemyHp = ehp;
			enemyCon = ec.Clone();
			enemyLCon = elc.Clone();
			coin = bi.Coin;
			treasure = bi.Treasure;
			maxstep = bi.MaxStep;
			step = bi.Step;
			obnerixInfo = tpi;
			stackMagni = sMagni;
			miracleCmb = miracle;
			aggressiveCmb = aggressive;
			tetribonusCmb = tetribonus;
			stackPassageTurn = spt;
			attackTarget = atTarget;
			// Stamped here as well as in Save, so a snapshot that is never saved still carries the
			// running version.
			appVersion = ObneRix.Constant.appVersion;
			
			// KPI state is captured together with the battle state; SetData passes it back to
			// KPIManager when the file is loaded.
			KPIManager kpiManager = Singleton<KPIManager>.GetInstance() ;
			kpiCheckData = kpiManager.SaveBattleCheckData() ;
			kpiBattleContinueData = kpiManager.SaveBattleContinueInfo() ;
			kpiBattleEndData = kpiManager.SaveBattleEndInfo() ;

			achievementPazzleData = Singleton<AchievementCountManager>.GetInstance().SavePazzleTechniqueInfo();
			randomManager = RandomGenerator.RandomInstance;
			continueCount = continueCnt ;
		}
		
		/// <summary>
		/// Records only the identity fields of a battle before it starts; battle, monster and
		/// condition fields keep their previous values.
		/// </summary>
		public void CreateTmpData(BattleType type, UserData.Info uInfo, QuestParam qp)
		{
			battleType = type;
			userInfo = uInfo;
			param = qp;
			appVersion = ObneRix.Constant.appVersion;
			
			KPIManager kpiManager = Singleton<KPIManager>.GetInstance() ;
			kpiCheckData = kpiManager.SaveBattleCheckData() ;
			kpiBattleContinueData = kpiManager.SaveBattleContinueInfo() ;
			kpiBattleEndData = kpiManager.SaveBattleEndInfo() ;
			
			achievementPazzleData = Singleton<AchievementCountManager>.GetInstance().SavePazzleTechniqueInfo();
			randomManager = RandomGenerator.RandomInstance;
			// With a null qp, clearCount keeps its previous value instead of being looked up.
			if( null != qp ) {
				clearCount = UserQuestData.GetClearQuestMissionCount( qp.QuestId, qp.MissionId );
			}
			
			SetLatestSessionInfo();
		}

		/// <summary>
		/// Raid variant of CreateTmpData; it also records guts, maxGuts and the raid ID.
		/// </summary>
		public void CreateTmpData(BattleType type, UserData.Info uInfo, QuestParam qp, uint g, string rid, uint mg)
		{
			battleType = type;
			userInfo = uInfo;
			param = qp;
			appVersion = ObneRix.Constant.appVersion;
			guts = g;
			raidId = rid;
			maxGuts = mg;
			
			KPIManager kpiManager = Singleton<KPIManager>.GetInstance() ;
			kpiCheckData = kpiManager.SaveBattleCheckData() ;
			kpiBattleContinueData = kpiManager.SaveBattleContinueInfo() ;
			kpiBattleEndData = kpiManager.SaveBattleEndInfo() ;
			
			achievementPazzleData = Singleton<AchievementCountManager>.GetInstance().SavePazzleTechniqueInfo();
			randomManager = RandomGenerator.RandomInstance;
			if( null != qp ) {
				clearCount = UserQuestData.GetClearQuestMissionCount( qp.QuestId, qp.MissionId );
			}
			
			SetLatestSessionInfo();
		}
		
		public void SetPhase(BattlePhase bp)
		{
			phase = bp;
		}
		
		public void SetLatestSessionInfo()
		{
			// Makes a three-slot array only when none exists; an existing array is reused and only
			// its first three entries are overwritten.
			if (session_info == null) {
				session_info = new string[3];
			}

			// セッション情報
			session_info[0] = SystemData.Version.session_info0;
			session_info[1] = SystemData.Version.session_info1;
			session_info[2] = SystemData.Version.session_info2;
		}
		
		/// <summary>
		/// Puts every field back to the same defaults as the field initializers (cp 10, guts 1,
		/// maxGuts 3, five raid HP slots) with new combo objects. gutsMagni and isFinisher are not
		/// reset here.
		/// </summary>
		public void Clear()
		{
			phase = BattlePhase.LoadBefore_e;
			battleType = BattleType.normal_e;
			state = BattleQuest.Battle.Stop_e;
			deadState = BattleQuest.Battle.Stop_e;
			param = null;
			pazzle = 0;
			battle = 0;
			heroHp = 0;
			hero = null;
			enemy = null;
			subHero = null;
			reinforcementsHero = null;
			userInfo = null;
			heroCon = null;
			heroLCon = null;
			allEnemyHp = 0;
			enemyCon = null;
			enemyLCon = null;
			coin = 0;
			treasure = 0;
			maxstep = 0;
			step = 0;
			stageId = string.Empty;
			nextId = string.Empty;
			cp = 10;
			obnerixInfo = null;
			stackMagni = 0;
			miracleCmb = new LineComboData();
			aggressiveCmb = new LineComboData();
			tetribonusCmb = new LineComboData();
			stackPassageTurn = 0;
			attackTarget = 0;
			appVersion = string.Empty;
			session_info = null;
			startRaidBossHp = new uint[5];
			guts = 1;
			maxGuts = 3;
			raidId = string.Empty;
			kpiCheckData = null;
			kpiBattleContinueData = null;
			kpiBattleEndData = null;
			achievementPazzleData = null;
			randomManager = null;
			continueCount = 0;
			clearCount = 0;
		}
		
		public void DebugShow()
		{
		}
	}
	
	/// <summary>
	/// Serializable combo record; Create gets one from each combo object's transformLineComboData.
	/// </summary>
	[System.Serializable]
	public class LineComboData
	{
		public int skillId;
		public int combo;
		public float rate;
	}
	
	/// <summary>
	/// Joins every view's text in enum order, with lineText as a separator. The separator is added
	/// at the start of the step after a view that produced text. Views A, empty, B give "A\n",
	/// lineText, "\n", "B\n", and nothing is added after the last view.
	/// </summary>
	public string GetAllViewText(string lineText)
	{
		string ret = string.Empty;
		string preText = string.Empty;

		// Enumを回してデバッグテキスト群を取得
		foreach(int i in System.Enum.GetValues(typeof(ViewMode)))
		{
			// preText still holds the previous view's text at this point, which is why the
			// separator goes in before the current view is fetched.
			if(!string.IsNullOrEmpty(preText)) {
				ret += lineText + "\n";
			}
			preText = GetViewMode( (ViewMode)i );
			if(string.IsNullOrEmpty(preText)) continue;
			
			ret += preText;
			if(preText.Length > 0 && preText[preText.Length-1] != '\n') {
				ret += "\n";
			}
		}
		
		return ret;
	}
	
	//画面に表示するテキストを作成する
	private void SetDebugText()
	{
		// label and _config stay null until an Init method finishes, so nothing may be touched
		// before then.
		if(!isInit) return;
		if(!DebugView) label.text = string.Empty;
		if(!_config.isShowConsole) return;
		
		label.text = GetViewMode( debugMode );
	}
	
	/// <summary>
	/// The bracketed hex codes are NGUI color tags: the title shows in light green, and [ffffff]
	/// brings the following text back to white.
	/// </summary>
	private string GetDebugTextTitle(string text)
	{
		if(string.IsNullOrEmpty(text)) return string.Empty;
		return "[aaffaa]●" + text + "[ffffff]";
	}
	
	private string GetEmptyText()
	{
		return "[6060a0]" + "なし" + "[ffffff]";
	}
	
	/// <summary>
	/// Pass color false inside a block that already has a color; the colored forms end with
	/// [ffffff], which would turn the rest of that block white.
	/// </summary>
	private string GetBooleanText(bool val, bool color=true)
	{
		if(color) {
			if(val) return "[8080ff]" + "はい" + "[ffffff]";
			return "[ff8080]" + "いいえ" + "[ffffff]";
		}
		else {
			return val ? "はい" : "いいえ";
		}
	}
	
	private string GetTextWithEmpty(string text)
	{
		if(string.IsNullOrEmpty(text)) return GetEmptyText();
		return text;
	}
	
	// デバッグ表示できるかどうか
	private bool EnableDebugMode()
	{
		// Every view returns empty text unless this is a development build and the configuration
		// allows debug commands.
		if(!Debug.isDebugBuild) return false;
		
		if(null == _config)	return false;
		return _config.EnableDebugCommand;
	}
	
	//背景色とやらを除外したいけど、困難なのでしばらくそのまま
	private string GetViewMode(ViewMode viewMode)
	{
		if(!EnableDebugMode()) {
			return string.Empty;
		}

		switch(viewMode)
		{
		case ViewMode.none_e:
			return string.Empty;
			
		case ViewMode.hero1_e:
		case ViewMode.hero2_e:
		case ViewMode.hero3_e:
		case ViewMode.hero4_e:
        case ViewMode.herof_e:
			// Turns the view mode into an array index, for example hero2_e minus hero1_e gives 1.
			// The length check makes a missing slot produce empty text instead of an error.
			int heroNo = (int)viewMode - (int)ViewMode.hero1_e;
			if(HeroModel != null && heroNo < HeroModel.Length) {
				return GetDebugTextTitle("味方[" + (heroNo+1) + "]")
						+ "\n" + GetMonsterInfoText(HeroModel[heroNo]);
			}
			else {
				return string.Empty;
			}
			
		case ViewMode.enemy1_e:
		case ViewMode.enemy2_e:
		case ViewMode.enemy3_e:
		case ViewMode.enemy4_e:
		case ViewMode.enemy5_e:
			int enemyNo = (int)viewMode - (int)ViewMode.enemy1_e;
			if(EnemyModel != null && enemyNo < EnemyModel.Length) {
				return GetDebugTextTitle("敵[" + (enemyNo+1) + "]")
						+ "\n" + GetMonsterInfoText(EnemyModel[enemyNo]);
			}
			else {
				return string.Empty;
			}
			
		case ViewMode.heroCondition_e:
			// This view requires HeroModel to be non-null, and it collects each monster's passive
			// condition into one list for GetConditionInfoText.
			TeamCondition[] heroPassiveCondition = new TeamCondition[HeroModel.Length];
			for(int i = 0; i < HeroModel.Length; ++i) {
				heroPassiveCondition[i] = HeroModel[i].PassiveCondition;
			}
			return GetDebugTextTitle("味方のバフ情報")
						+ "\n" + GetConditionInfoText(HeroCondition, HeroLeader, heroPassiveCondition);
			
		case ViewMode.enemyCondition_e:
			TeamCondition[] enemyPassiveCondition = new TeamCondition[EnemyModel.Length];
			for(int i = 0; i < EnemyModel.Length; ++i) {
				enemyPassiveCondition[i] = EnemyModel[i].PassiveCondition;
			}
			return GetDebugTextTitle("敵のバフ情報")
						+ "\n" + GetConditionInfoText(EnemyCondition, EnemyLeader, enemyPassiveCondition);
			
		case ViewMode.questParam1_e:
			return GetQuestParam1Text();
			
		case ViewMode.questParam2_e:
			return GetQuestParam2Text();
			
		case ViewMode.helpInfo_e:
			return GetHeloInfoText();
			
		case ViewMode.battle_e:
			return GetBattleInfoText();
			
		default:
			return string.Empty;
		}
	}
	
	// モデルからスキル情報を取得する(付与設定が-1だったらデフォルトの設定にする)
	private SkillData.Info GetSkillWithDefault(bool leader, int skillId, uint monsterId)
	{
		// A skill ID of -1 means the monster's default skill: the leader or use skill from the
		// monster master data. When the monster is not in the master data, the result is null.
		if(skillId == -1) {
			MonsterData.Info mdata = MonsterData.GetMonster(monsterId);
			if(mdata == null) return null;
			skillId = leader ? mdata.skillIdLeader : mdata.skillIdUse;
		}
		return SkillData.GetSkill(skillId);
	}

	private string GetMonsterInfoText(MonsterModel model)
	{
		// model must be non-null; missing master data or skills are shown with the empty marker
		// instead of failing.
		SkillData.Info leaderSkill = GetSkillWithDefault(true, model.SkillIdLeadear, model.ID);
		SkillData.Info useSkill = GetSkillWithDefault(false, model.SkillID, model.ID);
		MonsterData.Info mdata = MonsterData.GetMonster(model.ID);
	
		string ret = string.Empty;
		ret += "モンスター　　　　:" + (mdata == null ? GetEmptyText() : mdata.Name) + "(ID:"+model.ID+")\n";
		ret += "モデル　　　　　　:" + GetTextWithEmpty(model.ModelID) + "\n";
		ret += "ＨＰ　　　　　　　:" + model.OriginalHP + "/" + model.MaxHP + "\n";
		ret += "攻撃力　　　　　　:" + model.Attack + "\n";
		ret += "防御力　　　　　　:" + model.Defense + "\n";
		ret += "役職　　　　　　　:" + model.PostTag + "\n";
		ret += "攻撃ウエイト　　　:" + model.AttackWait + "\n";
		ret += "属性　　　　　　　:" + ObneRixAttr.GetString(model.Attr) + "\n";
		ret += "リーダースキル　　:" + (leaderSkill == null ? GetEmptyText() : leaderSkill.Name + "(" + leaderSkill.skillId + ")") + "\n";
		ret += "使用スキル　　　　:" + (useSkill == null ? GetEmptyText() : useSkill.Name + "(" + useSkill.skillId + ")") + "\n";
		ret += "使用スキルレベル　:" + model.SkillLvUse + "\n";
		ret += "最大スキル時間　　:" + model.SkillTimeMax + "\n";
		ret += "スキル時間　　　　:" + model.SkillTime + "\n";
		ret += "スケール　　　　　:" + model.MasterScale + "\n";
		ret += "お金　　　　　　　:" + model.Money + "\n";
		ret += "オーラ　　　　　　:" + GetBooleanText(model.Aura) + "\n";
		ret += "スキルグループ　　:" + GetTextWithEmpty(model.AiActId);
		return ret;
	}
	
	// 属性のビットテキスト
	private string GetAttrBitText(int attr)
	{
		// Zero or negative masks show the empty marker, so only positive bit masks are split into
		// names.
		if(0 >= attr ) return GetEmptyText();
		
		string ret = string.Empty;
		
		// Takes one set bit per pass, lowest first. For attr 6 (binary 110), the first pass clears
		// bit 2 to leave 4 and isolates 2 by XOR; the second pass isolates 4 and leaves 0, which
		// ends the loop.
		for(int attrBit = attr;attrBit != 0;attrBit = attr)
		{
			attr = attrBit & (attrBit - 1);
			string text = ObneRixAttr.GetString(ObneRixAttr.ConvertAttrToOld((uint)(attrBit ^ attr)));
			if(string.IsNullOrEmpty(text)) continue;
			
			if(!string.IsNullOrEmpty(ret)) ret += " ";
			text = text.Replace("属性", string.Empty);
			ret += text;
		}
		
		return ret;
	}
	
	// 常駐効果の情報テキスト(単一)
	private string GetTermConditionInfoText(int no, TeamCondition.Condition val)
	{
		// When the skill is not found, the name falls back to the empty marker while the raw skill
		// ID is still printed.
		SkillData.Info skillInfo = SkillData.GetSkill(val.skillId);
		
		string ret = "  [ffff00]" + "・" + no + " " + (skillInfo == null ? GetEmptyText() : skillInfo.Name)
						+ "(ID:" + val.skillId + ")[ffffff]\n";
		ret += "        属性　　:" + GetAttrBitText(val.attr) + "\n";
		ret += "        弱点属性:" + GetAttrBitText(val.weakAttr) + "\n";
		ret += "        威力　　:" + val.power + "\n";
		ret += "        タイプ　:" + (val.advantage ? "[8080ff]有利" : "[ff8080]不利") + "[ffffff]\n";
		ret += "        ターン　:" + (val.turnType ? "[ffff80]ドロップ" : "[ff8080]スタック") + "[ffffff]\n";
		ret += "        上書き　:" + val.effectOwType + ", " + val.effectOwRank + "\n"; //効果上書き値
		ret += "        種類　　:" + BattleQuest.DebugGetSkillTypeText(skillInfo)
					+ "(ID:"+val.condition+")\n";
		ret += "        [808080]IC:" + val.icon;                //uiの参照は表示専用
		ret += " BT:" + val.turn;                               //バトル中ターン
		ret += " PC:" + val.pazzleCondi;                        //条件のパズルID
		ret += " PT:" + val.pazzleTurn;                         //連発ターン
		ret += "\n";
		ret += "        SU:" + GetBooleanText(val.skipUpdate, false); //更新スキップするかどうか
		ret += " EX:" + val.exParam1;
		ret += " SS:" + val.useSkillSlot + "[ffffff]"; //使用スキルスロット番号 0==Skill1,1==Skill2,2==Skill3
		
		return ret;
	}
	
	// 常駐効果の情報テキスト
	private string GetConditionInfoTextOne(TeamCondition condition, out int count)
	{
		string ret = string.Empty;
		count = 0;
		// Scans the fixed range of slots 0 to 29 and lists only enabled slots with a nonzero
		// condition. Numbering uses the running count, so the shown numbers are 1, 2, 3 even when
		// slots are skipped.
		for(int i = 0; i < 30; ++i) {
			TeamCondition.Condition term = condition.GetCondition(i);
			if(!term.enable || term.condition == 0) {
				continue;
			}
			count++;
			ret += GetTermConditionInfoText(count, term) + "\n";
		}
		return ret;
	}
	
	// 常駐効果の情報テキスト
	private string GetConditionInfoText(TeamCondition condition, TeamCondition leader, TeamCondition[] passiveList)
	{
		// Legend for the short codes printed on the gray line of each entry by
		// GetTermConditionInfoText.
		string ret = "[808080]説明 IC:アイコン BT:演出用ターン\n";
		ret += "　　 PC:パズルコンディション PT:パズルターン\n";
		ret += "　　 SU:更新スキップ EX:拡張パラメータ\n";
		ret += "　　 SS:使用スキルスロット[ffffff]\n";
		
		// スキルの常駐効果
		if(condition != null) {
			ret += "[8080ff]【使用スキル効果】[ffffff]\n";
			int count = 0;
			ret += GetConditionInfoTextOne(condition, out count);
			if(count == 0) {
				ret += "　　" + GetEmptyText() + "\n";
			}
		}

		// リーダースキルの常駐効果
		if(leader != null) {
			ret += "[8080ff]【リーダースキル効果】[ffffff]\n";
			int count = 0;
			ret += GetConditionInfoTextOne(leader, out count);
			if(count == 0) {
				ret += "　　" + GetEmptyText() + "\n";
			}
		}

		// パッシブスキルの常駐効果
		if(passiveList != null && 0 < passiveList.Length) {
			// passiveCount goes up even for null or empty entries, so each shown section number
			// matches the monster's place in the list; [null, X] shows X as number 2. Sections
			// with no active conditions are left out entirely.
			int passiveCount = 0;
			foreach(TeamCondition passive in passiveList) {
				passiveCount++;
				if(passive == null) continue;
				string passiveText = "[8080ff]【パッシブスキル効果 " + passiveCount + "】[ffffff]\n";
				int count = 0;
				passiveText += GetConditionInfoTextOne(passive, out count);
				if(count != 0) {
					ret += passiveText;
				}
			}
		}
		
		return ret;
	}
	
	//基本情報１
	private string GetQuestParam1Text()
	{
		// Returns empty when no quest is set; the quest and mission names appear only when their
		// info objects exist.
		if(QuestMst == null) return string.Empty;
	
		string ret = GetDebugTextTitle("クエスト基本情報") + "\n";
		ret += "カテゴリー　　:" + QuestMst.Category + "\n";
		ret += "クエストＩＤ　:" + GetTextWithEmpty(QuestMst.QuestId) + "\n";
		if(QuestMst.QuestInfo != null) {
			ret += "クエスト名　　:" + GetTextWithEmpty(QuestMst.QuestInfo.Name) + "\n";
		}
		ret += "ミッションＩＤ:" + GetTextWithEmpty(QuestMst.MissionId) + "\n";
		if(QuestMst.MissionInfo != null) {
			ret += "ミッション名　:" + GetTextWithEmpty(QuestMst.MissionInfo.getNameFromQuestMission(QuestMst.QuestId,QuestMst.MissionId)) + "\n";
		}
		ret += "バトルＩＤ　　:" + QuestMst.BattleId + "\n";
		ret += "ステージ数　　:" + QuestMst.StageNum + "\n";
		
		return ret;
	}
	
	//基本情報２
	private string GetQuestParam2Text()
	{
		if(QuestMst == null) return string.Empty;
	
		string ret = GetDebugTextTitle("ミッションデータ") + "\n";
		if(QuestMst.MissionInfo != null) {
			ret += "ミッション名　　　　:" + GetTextWithEmpty(QuestMst.MissionInfo.getNameFromQuestMission(QuestMst.QuestId,QuestMst.MissionId)) + "\n";
			ret += "クエストＩＤ　　　　:" + GetTextWithEmpty(QuestMst.MissionInfo.questId) + "\n";
			ret += "ミッションＩＤ　　　:" + GetTextWithEmpty(QuestMst.MissionInfo.missionId) + "\n";
			ret += "解放クエストＩＤ　　:" + GetTextWithEmpty(QuestMst.MissionInfo.unlockQuestId) + "\n";
			ret += "解放ミッションＩＤ　:" + GetTextWithEmpty(QuestMst.MissionInfo.unlockMissionId) + "\n";
			ret += "必要スタミナ　　　　:" + QuestMst.MissionInfo.requireStamina + "\n";
			ret += "並び順　　　　　　　:" + QuestMst.MissionInfo.missionOrder + "\n";
			ret += "開始ステージＩＤ　　:" + GetTextWithEmpty(QuestMst.MissionInfo.startStageId) + "\n";
			ret += "デフォルトミッション:" + GetBooleanText(QuestMst.MissionInfo.defaultMission) + "\n";
			ret += "初回クリア報酬　　　:" + QuestMst.MissionInfo.firstClearBooty + "個\n";
			ret += "ステージ数　　　　　:" + QuestMst.MissionInfo.stageNum + "\n";
		}
		else {
			ret += GetEmptyText();
		}
		
		return ret;
	}
	
	//フレンド情報
	private string GetHeloInfoText()
	{
		// With no helper, only the title and the empty marker are shown.
		if(QuestMst == null) return string.Empty;
		
		SkillData.Info useSkill = null;
	
		string ret = GetDebugTextTitle("フレンド情報") + "\n";
		if(QuestMst.HelperInfo == null) {
			ret += GetEmptyText() + "\n";
			return ret;
		}
		
		ret += "ゲームユーザーＩＤ:" + GetTextWithEmpty(QuestMst.HelperInfo.gameuserId) + "\n";
		ret += "ニックネーム　　　:" + GetTextWithEmpty(QuestMst.HelperInfo.nickname) + "\n";
		ret += "アバターＩＤ　　　:" + QuestMst.HelperInfo.avatarId + "\n";
		ret += "ユーザーＵＩＤ　　:" + GetTextWithEmpty(QuestMst.HelperInfo.viewUserUid) + "\n";
		ret += "レベル　　　　　　:" + QuestMst.HelperInfo.level + "\n";
		ret += "タイプ　　　　　　:" + QuestMst.HelperInfo.type + "\n";
		ret += "ポイント　　　　　:" + QuestMst.HelperInfo.freePoint + "\n";
		
		// When HelperInfo is present, FriendMonsterInfo is read without a null check, so it must
		// be set too; the friend's name is shown only if the monster is in the master data.
		uint monsterId = QuestMst.FriendMonsterInfo.monsterId;
		MonsterData.Info mdata = MonsterData.GetMonster(monsterId);
		ret += "\n";
		ret += GetDebugTextTitle("フレンドリーダー情報") + "\n";
		ret += "モンスター　　　　:"
					+ (mdata == null ? GetEmptyText() : QuestMst.FriendMonsterInfo.Name) + "(ID:" + monsterId + ")\n";
		ret += "レベル　　　　　　:" + QuestMst.FriendMonsterInfo.level + "\n";
		ret += "経験値　　　　　　:" + QuestMst.FriendMonsterInfo.exp + "\n";
		SkillData.Info leaderSkill = GetSkillWithDefault(true, QuestMst.FriendMonsterInfo.skillIdLeader, monsterId);
		ret += "リーダースキル　　:"
					+ (leaderSkill == null ? GetEmptyText() : GetTextWithEmpty(leaderSkill.Name) + "(" + leaderSkill.skillId + ")") + "\n";
		useSkill = GetSkillWithDefault(false, QuestMst.FriendMonsterInfo.SkillUseID, monsterId);
		ret += "使用スキル　　　　:"
					+ (useSkill == null ? GetEmptyText() : GetTextWithEmpty(useSkill.Name) + "(" + useSkill.skillId + ")") + "\n";
		ret += "ＨＰ　　　　　　　:" + QuestMst.FriendMonsterInfo.getMainHP() + "\n";
		ret += "攻撃力　　　　　　:" + QuestMst.FriendMonsterInfo.getMainAttack() + "\n";
		ret += "防御力　　　　　　:" + QuestMst.FriendMonsterInfo.getMainDefence() + "\n";
		
		return ret;
	}
	
	//バトル情報
	private string GetBattleInfoText()
	{
		string ret = GetDebugTextTitle("バトル情報") + "\n";
		ret += "ステータス　　　　　:" + BattleState + "\n";
		ret += "パズルドロップターン:" + PazzleTurn + "\n";
		ret += "演出ドロップターン　:" + BattleTurn + "\n";
		// Stage, treasure and coin lines appear only when treasure info was given to Init or
		// InitRaid.
		if(bti != null) {
			ret += "ステージ数　　　　　:" + bti.Step + "/" + bti.MaxStep + "\n";
			ret += "お宝数　　　　　　　:" + bti.Treasure + "\n"; 
			ret += "お金　　　　　　　　:" + bti.Coin + "\n"; 
		}
		
		return ret;
	}
}

// EOF
