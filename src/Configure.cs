/*
 * Holds app-wide settings as a MonoBehaviour that survives scene loads, and forces them to release
 * values in non-debug builds. Awake builds two scrambled flags, applies the static download
 * override, copies ReleaseParam into the fields for non-debug builds and decides whether debug
 * commands stay on. Start then applies the frame rate. Each Update re-checks that a non-debug
 * build still holds the release values and shuts the app down if not, re-scrambles the protected
 * flags, and reopens the login bonus check an hour after ResetLoginBonusTimer. The getSafe and
 * isSafe accessors hide development values whenever isReleaseMode is true.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


/// <summary>
/// アプリケーション設定
/// </summary>
public class Configure : MonoBehaviour
{
	/// <summary>
	/// isProductServerURL compares serverURL with this constant, and serverURL starts out equal to
	/// it.
	/// </summary>
	public const string productServerURL	= "api.game-server.example";
	/// <summary>
	/// Has no initializer. Non-debug builds get true from setReleaseParam, and compareReleaseParam
	/// then requires it to stay true.
	/// </summary>
	public bool isUseSSL;

	// リリース版の状態
	private class ReleaseParam {
		/// <summary>
		/// Every non-debug build is forced to these values. setReleaseParam copies each one into
		/// the matching field and compareReleaseParam checks each one, so a value added here must
		/// be added to both methods.
		/// </summary>
		public const int    FPS				= 30;
		public const bool	isUseSSL		= true;
		public const bool	isTestDraw		= false;
		public const bool	isUsePackFile	= true;
		public const bool	EnableDebugManager	= false;
		public const string debugManagerString	= "";
		public const bool	isDebugPage		= false;
		public const bool	isLargePuzzleSize = false;
		public const bool	isStopFallingMino = false;
		public const bool	isDying			= false;
		public const bool	isSkillFree		= false;
		public const int	devSkillId		= -1;
		public const string devSkillName		= "none";
		public const int	devLeaderSkillId	= -1;
		public const string devLeaderSkillName	= "none";
		public const int	devPassiveSkillId	= -1;
		public const string devPassiveSkillName	= "none";
		public const bool	useEnemySkill	= false;
		public const bool	useEnemySkill100Per	= false;
		public const string debugApiParam			= "";
		public const bool	isMailDispFullDateTime	= false;
		public const bool	enableRandomBattleData	= false;
		public const bool	enableESCDownMode		= false;
		public const float	randomNetErrorRate100	= 0f;
		public const string debugDataPath			= "";
	}


	/// <summary>
	/// While this equals productServerURL, isReleaseMode is true even in debug builds. Only a
	/// different value lets a debug build leave release mode.
	/// </summary>
	public string serverURL					= productServerURL;
	/// <summary>
	/// Awake replaces this when the static overwriteDownloadURL is non-empty.
	/// </summary>
	public string downloadURL				= "http://contents.game-server.example";
	//無圧縮単体アセットバンドルは原則フルパスで指定する
	public string downloadSecondaryURL		= string.Empty;
	public string downloadVersionURL		= string.Empty;
	public string connectFileURL			= string.Empty;
	
	/// <summary>
	/// Start applies this as Application.targetFrameRate, after Awake may have reset it to
	/// ReleaseParam.FPS.
	/// </summary>
	public int FPS							= 30;
	public bool showFPS						= true;
	public bool isTestDraw					= false;
	public bool isUsePackFile				= false;
	/// <summary>
	/// Backing store for EnableDebugManager, held as a ScrambleBoolFalse rather than a plain bool.
	/// It is created in Awake, so the property must not be used before Awake runs.
	/// </summary>
	private ScrambleBoolFalse secure_EnableDebugManager;
	public bool EnableDebugManager {
		get { return secure_EnableDebugManager.IsData(); }
		set { secure_EnableDebugManager.SetData(value); }
	}
	public string debugManagerString		= string.Empty;
	public bool isDebugPage					= false;
	public bool isLargePuzzleSize			= false;
	public bool isStopFallingMino			= false;
	public bool isDying						= false;
	public bool isSkillFree					= false;
	/// <summary>
	/// -1 means no development skill. getSafeDevSkillId returns -1 in release mode whatever this
	/// field holds.
	/// </summary>
	public int  devSkillId					= -1;
	public string devSkillName				= "none";
	public int	devLeaderSkillId			= -1;
	public string devLeaderSkillName		= "none";
	public int devPassiveSkillId			= -1;
	public string devPassiveSkillName		= "none";
	public bool useEnemySkill				= false;
	public int useEnemySkillNum				= 0;
	public bool useEnemySkill100Per			= false;
	public bool isShowConsole				= false;
	public bool isEnableDebugApiParam		= false;
	public string debugApiParam				= "XDEBUG_SESSION_START=ECLIPSE_DBGP";
	public string deviceName;
	public int DropTimer					= 900;
	public string useEnemyAIGroupNum		= string.Empty;
	public bool isEnemySkillOrderRandom		= true;
	/// <summary>
	/// Static, so the value is shared across instances and scenes. Awake always sets it to true.
	/// </summary>
	public static bool isLogoSkip;
	public string systemDataFile			= "ObneRix.sys";
	public float autoStackReleaseTime		= 5f;
	public bool isEnableSSLCheck			= false;
	public bool isEnableSSLRootCheck		= false;
	
	/// <summary>
	/// The time the login bonus window was last reset. Update measures whole hours from it while
	/// loginBonusCheck is false.
	/// </summary>
	private DateTime prevLoginBonusDateTime = ObneRix.DateTime.AdjustUtcNow;
	/// <summary>
	/// True means the login bonus may be counted. ResetLoginBonusTimer clears it and Update sets it
	/// again after a whole hour.
	/// </summary>
	private bool loginBonusCheck			= true;
	public bool isMailDispFullDateTime		= false;	// trueは開発・検証用。有効にするとリリースNGのスイッチ
	public bool enableRandomBattleData		= false;	// trueは開発・検証用。有効にするとリリースNGのスイッチ
	public bool enableESCDownMode			= false;	// trueは開発・検証用。有効にするとリリースNGのスイッチ
	/// <summary>
	/// The chance in percent used by isRandomNetErrorRate. At 0 or below it never triggers, and at
	/// 100 or above it always does.
	/// </summary>
	public float randomNetErrorRate100		= 0.0f;		// リリースNGのスイッチ
	public string debugDataPath				= string.Empty;
	private ScrambleBoolFalse secure_EnableDebugCommand;
	public bool EnableDebugCommand {
		get { return secure_EnableDebugCommand.IsData(); }
		set { secure_EnableDebugCommand.SetData(value); }
	}
	/// <summary>
	/// Read only in Awake. Outside release mode it seeds EnableDebugCommand; in release mode it is
	/// forced to false.
	/// </summary>
	public bool bootEnableDebugCommand		= false;
	public bool enablePaymentForceProduct	= false;
	public bool tapDEDamage					= false;

	public PhotonNetwork.ServerEnvType photonServerEnvType = PhotonNetwork.ServerEnvType.Sandbox;

	/// <summary>
	/// Update re-scrambles every flag in this list on each frame. Awake adds both secure flags.
	/// </summary>
	private List<BaseScrambleBool> secureList = new List<BaseScrambleBool>();
	
	
	//============================================================================
	/// <summary>
	/// 初期化処理
	/// </summary>
	//============================================================================
	private void Awake ()
	{
		PluginInterface.Awake ();
		// Both scrambled flags must exist before setReleaseParam and the EnableDebugCommand
		// assignment below, because those go through properties that dereference them.
		secure_EnableDebugManager = new ScrambleBoolFalse ( () => { return 861777608u; }, false );
		secure_EnableDebugCommand = new ScrambleBoolFalse ( () => { return 497437803u; }, false );
		secureList.Add ( secure_EnableDebugManager );
		secureList.Add ( secure_EnableDebugCommand );
		isLogoSkip = true;
		
		// Hides the FPS display when the current scene is named Bootstrap. The one-element array
		// makes this a single comparison.
		System.Array.ForEach( new string[] { "Bootstrap" }, loadedLevelName =>
		{
			if (loadedLevelName == Application.loadedLevelName)
			{
				showFPS = false;
			}
		});
		
		// overwriteDownloadURL is static, so a value set before this component wakes takes
		// priority over the serialized downloadURL. A null or empty value keeps the default.
		if( false == string.IsNullOrEmpty( overwriteDownloadURL ) )		// オーバーライドされていたら設定
		{
			downloadURL = overwriteDownloadURL;
		}
		
		deviceName = PluginInterface.GetDeviceName();
		
		// Non-debug builds overwrite every debug-sensitive field with ReleaseParam, whatever was
		// serialized.
		if (Debug.isDebugBuild == false)
		{
			setReleaseParam();
		}
		
		// isReleaseMode is also true in a debug build pointed at productServerURL, so debug
		// commands are switched off there as well.
		if( isReleaseMode() ) {
			bootEnableDebugCommand = false;
			EnableDebugCommand = false;
		} else {
			EnableDebugCommand = bootEnableDebugCommand;
		}

		// Keeps this settings object alive across scene loads.
		DontDestroyOnLoad (gameObject);
		
	}
	
	/// <summary>
	/// Copies each ReleaseParam value into its field. EnableDebugManager goes through the scrambled
	/// property.
	/// </summary>
	protected void setReleaseParam()
	{
		FPS							= ReleaseParam.FPS;
		isUseSSL					= ReleaseParam.isUseSSL;
		isTestDraw					= ReleaseParam.isTestDraw;
		isUsePackFile				= ReleaseParam.isUsePackFile;
		EnableDebugManager			= ReleaseParam.EnableDebugManager;
		debugManagerString			= ReleaseParam.debugManagerString;
		isDebugPage					= ReleaseParam.isDebugPage;
		isLargePuzzleSize			= ReleaseParam.isLargePuzzleSize;
		isStopFallingMino			= ReleaseParam.isStopFallingMino;
		isDying						= ReleaseParam.isDying;
		isSkillFree					= ReleaseParam.isSkillFree;
		devSkillId					= ReleaseParam.devSkillId;
		devSkillName				= ReleaseParam.devSkillName;
		devLeaderSkillId			= ReleaseParam.devLeaderSkillId;
		devLeaderSkillName			= ReleaseParam.devLeaderSkillName;
		devPassiveSkillId			= ReleaseParam.devPassiveSkillId;
		devPassiveSkillName			= ReleaseParam.devPassiveSkillName;
		useEnemySkill				= ReleaseParam.useEnemySkill;
		useEnemySkill100Per			= ReleaseParam.useEnemySkill100Per;
		debugApiParam				= ReleaseParam.debugApiParam;
		isMailDispFullDateTime		= ReleaseParam.isMailDispFullDateTime;
		enableRandomBattleData		= ReleaseParam.enableRandomBattleData;
		enableESCDownMode			= ReleaseParam.enableESCDownMode;
		randomNetErrorRate100		= ReleaseParam.randomNetErrorRate100;
		debugDataPath				= ReleaseParam.debugDataPath;
	}

	/// <summary>
	/// Returns false at the first field that differs from ReleaseParam and true only when all of
	/// them match. It checks exactly the fields that setReleaseParam writes.
	/// </summary>
	protected bool compareReleaseParam()
	{
		if (FPS != ReleaseParam.FPS)								{return false;}
		if (isUseSSL != ReleaseParam.isUseSSL)						{return false;}
		if (isTestDraw != ReleaseParam.isTestDraw)					{return false;}
		if (isUsePackFile != ReleaseParam.isUsePackFile)			{return false;}
		if (EnableDebugManager != ReleaseParam.EnableDebugManager)	{return false;}
		if (debugManagerString != ReleaseParam.debugManagerString)	{return false;}
		if (isDebugPage != ReleaseParam.isDebugPage)				{return false;}
		if (isLargePuzzleSize != ReleaseParam.isLargePuzzleSize)	{return false;}
		if (isStopFallingMino != ReleaseParam.isStopFallingMino)	{return false;}
		if (isDying != ReleaseParam.isDying)						{return false;}
		if (isSkillFree != ReleaseParam.isSkillFree)				{return false;}
		if (devSkillId != ReleaseParam.devSkillId)					{return false;}
		if (devSkillName != ReleaseParam.devSkillName)				{return false;}
		if (devLeaderSkillId != ReleaseParam.devLeaderSkillId)		{return false;}
		if (devLeaderSkillName != ReleaseParam.devLeaderSkillName)	{return false;}
		if (devPassiveSkillId != ReleaseParam.devPassiveSkillId)	{return false;}
		if (devPassiveSkillName != ReleaseParam.devPassiveSkillName)	{return false;}
		if (useEnemySkill != ReleaseParam.useEnemySkill)			{return false;}
		if (useEnemySkill100Per != ReleaseParam.useEnemySkill100Per)	{return false;}
		if (debugApiParam != ReleaseParam.debugApiParam)			{return false;}
		if (isMailDispFullDateTime != ReleaseParam.isMailDispFullDateTime)	{return false;}
		if (enableRandomBattleData != ReleaseParam.enableRandomBattleData)	{return false;}
		if (enableESCDownMode != ReleaseParam.enableESCDownMode)	{return false;}
		if (randomNetErrorRate100 != ReleaseParam.randomNetErrorRate100)	{return false;}
		if (debugDataPath != ReleaseParam.debugDataPath)			{return false;}
		
		return true;
	}
	
	public bool isProductServerURL()
	{
		return productServerURL == serverURL;
	}
	
	public bool isReleaseMode()
	{
		// True in any non-debug build, and in a debug build whose serverURL equals
		// productServerURL.
		return isProductServerURL() || !Debug.isDebugBuild;
	}
	
	public bool isSafeSkillFree()
	{
		// In release mode, skills are always reported as not free, whatever isSkillFree holds.
		if (isReleaseMode())
		{
			return false;
		}
		return isSkillFree;
	}
	
	public int getSafeDevSkillId()
	{
		if (isReleaseMode())
		{
			// -1 is the release value of devSkillId, so callers see the same result a release
			// build would give.
			return -1;
		}
		return devSkillId;
	}
	
	public int getSafeDevLeaderSkillId()
	{
		if (isReleaseMode())
		{
			// Same rule as getSafeDevSkillId, applied to the leader skill id.
			return -1;
		}
		return devLeaderSkillId;
	}
	
	public int getSafeDevPassiveSkillId()
	{
		if (isReleaseMode())
		{
			// Same rule again, applied to the passive skill id.
			return -1;
		}
		return devPassiveSkillId;
	}
	
	//============================================================================
	/// <summary>
	/// ゲーム開始前
	/// </summary>
	//============================================================================
	private void Start ()
	{
		// Read here rather than in Awake, so the value already reflects any release overwrite done
		// in Awake.
		Application.targetFrameRate = FPS;
		SystemData.loadData();
		Debug.Log("targetFrameRate = "+FPS);
	}
	
	//============================================================================
	/// <summary>
	/// 不正なデバッグパラメータチェック
	/// </summary>
	//============================================================================
	private void checkDebugParam()
	{
		// Debug builds may change any value freely. Only non-debug builds are checked.
		if (Debug.isDebugBuild)
		{
			return;
		}
		
		if (compareReleaseParam())
		{
			return;
		}
		
		// A mismatch means a release value was changed at runtime. The values are restored, the
		// application is asked to quit, this object is destroyed and an empty scene is loaded.
		setReleaseParam();

		Application.Quit();

		UnityEngine.Object.Destroy(this.gameObject);
		Application.LoadLevel("EmptyScene");
	}
	
	//============================================================================
	/// <summary>
	/// アップデート
	/// </summary>
	//============================================================================
	private void Update ()
	{
		// Runs every frame, so a changed release value is caught on the next frame after the
		// change.
		checkDebugParam();

		// スクランブル値の定期更新
		foreach (BaseScrambleBool secureBool in secureList) {
			secureBool.Scramble (); // 解析対策含め呼びまくるので、Update負荷は考えない
		}

		// ログインボーナス計上用 1時間ごとに更新できる判定からはじく
		if( false == loginBonusCheck ) {
			// Whole hours are truncated. After 59 minutes diffHour is 0 and the check stays
			// closed; after 60 minutes it is 1 and the check reopens. A clock that moves back an
			// hour or more also gives a non-zero value.
			TimeSpan dt = ObneRix.DateTime.AdjustUtcNow - prevLoginBonusDateTime;
			int diffHour = (int)dt.TotalHours;
			if( 0 != diffHour ) {
				loginBonusCheck = true;
			}
		}
	}
	
	/// <summary>
	/// Closes the login bonus check and starts the one-hour wait that Update measures.
	/// </summary>
	public void ResetLoginBonusTimer() {
		loginBonusCheck				= false;
		prevLoginBonusDateTime		= ObneRix.DateTime.AdjustUtcNow;
	}

	public bool LoginBonusCheck {
		get {
			return loginBonusCheck;
		}
		set {
			loginBonusCheck			= value;
		}
	}
	
	
	public bool isRandomNetErrorRate() {
		// The percent rate is scaled to parts per million. For example, 2.5 becomes 25000 and is
		// compared with a random value from 0 to 999999, so about 25000 of every 1000000 calls
		// return true.
		if( 0 >= randomNetErrorRate100 ) {
			return false;
		} else if( 100.0f <= randomNetErrorRate100 ) {
			return true;
		}
		int rand = getRandom ().Next( 1000000 );
		return ( (int)(randomNetErrorRate100 * 10000)) > rand;
	}
	
	private System.Random random;
	/// <summary>
	/// Creates one System.Random on first use and reuses it, so repeated calls draw from a single
	/// sequence.
	/// </summary>
	private System.Random getRandom()
	{
		if( null == random ) {
			random = new System.Random();
		}
		return random;
	}

	/// <summary>
	/// Static override read once in Awake. It must be set before this component's Awake to take
	/// effect.
	/// </summary>
	public static string overwriteDownloadURL		= string.Empty;
	
	/// <summary>
	/// キャッシュファイル容量制限オーバー通知（warning用）
	/// </summary>
	/// <param name="filename">ファイル名</param>
	/// <param name="filesize">ファイルサイズ</param>
	/// <param name="limitsize">サイズ制限</param>
	public void DidFilesizeWarning( string filename, int filesize, int limitsize ) {
		// Logged as an error in every build. Only the dialog below depends on the mode.
		Debug.LogError( "{0} file size warning [ size:{1} / limit:{2} ]", filename, filesize, limitsize );

		// Releaseビルドではダイアログ出さない
		if( isReleaseMode() ) {
			return;
		}

		// Queues the cacheFileSizeLimitOver dialog with the file name, the size and the limit as
		// string arguments.
		Singleton<GUIManager>.GetInstance().AddDialog( "cacheFileSizeLimitOver", null, null, new string[] { filename, filesize.ToString(), limitsize.ToString() } );

	}
	
}
