/*
 * Keeps app-wide settings in static fields and saves them as five separately versioned binary
 * files: account with purchases, an app id with secret code, options, tutorial progress and
 * transient state. loadData reads each file in turn and turns whichever saved class it finds into
 * the in-memory info objects. It then pushes option values into the sound, touch, effect and
 * battle code. Account, extra-id, purchase and state changes write their file at once, and so do
 * the Option, Tutorial and State setters, while session, version and privilege values stay in
 * memory only. Older saved classes are converted on load, and an old account file is rewritten in
 * the current layout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ObneRix;

public partial class SystemData : DataCache
{
	/// <summary>
	/// Each version string is written with its file by dataSave. Only convertVersionSystemEx
	/// compares a loaded version against its constant, and it still keeps the loaded data when they
	/// differ.
	/// </summary>
	public const string systemDataVer = "0.8.7";
	public const string systemExDataVer = "0.14.14";
	public const string optionDataVer = "0.4.2";
	public const string tutorialDataVer = "0.4.2";
	public const string stateDataVer = "0.16.16";

	/// <summary>
	/// File names passed to DataCache, each paired with one version string above and one save
	/// method below.
	/// </summary>
	public static string systemDataFile = "ObneRix.sys";
	public static string systemExDataFile = "ObneRixEx.sys";
	public static string optionDataFile = "Option.sys";
	public static string tutorialDataFile = "Tutorial.sys";
	public static string stateDataFile = "State.sys";

	/// <summary>
	/// Runtime copy of the account; the field holding it is null until setAccountData runs or a
	/// system file is loaded.
	/// </summary>
	public sealed class AccountInfo
	{
		public string app_id = string.Empty;
		public string gameuser_id = string.Empty;
		public string password = string.Empty;
	}

	public sealed class SystemExInfo
	{
		public string app_id = string.Empty;
		public string secret_code = string.Empty;
	}

	/// <summary>
	/// A purchase is identified by providerId and productId together. Lookups only match the
	/// provider id in Constant.appProviderId.
	/// </summary>
	public sealed class PaymentInfo
	{
		public int providerId;
		public string productId = string.Empty;
	}

	/// <summary>
	/// Set by setSessionData and never written to disk; convertVersionSystem replaces it with an
	/// empty instance on every system file load.
	/// </summary>
	public sealed class SessionInfo
	{
		public string session_id = string.Empty;
		public string session_id2 = string.Empty;
	}
	
	/// <summary>
	/// Filled from the first three elements given to setVersionInfo and set back to null by
	/// clearVersionInfo; not persisted.
	/// </summary>
	public sealed class VersionInfo
	{
		public string session_info0 = string.Empty;
		public string session_info1 = string.Empty;
		public string session_info2 = string.Empty;
	}

	/// <summary>
	/// Mirrors Option_v042 field for field. saveOptionData and convertVersionOption copy every
	/// field, so a new option has to be added in all three places.
	/// </summary>
	public sealed class OptionInfo
	{
		public bool enableSe = true;
		public bool enableBGM = true;
		public int modeTouch = 0;
		public int modeEffect = 0;
		public bool battleSpeed = false;
		public bool battleCamera = false;
		public bool sendBattleData = true;
		public bool screenCycle = true;
		public bool flickStackRelease = true;
		public bool notification = true;
		public bool cycleDirection = false;
		public bool beginnerAssist = true;
	}

	/// <summary>
	/// Mirrors Tutorial_v042; any added field also has to be listed in saveTutorialData and
	/// convertVersionTutorial.
	/// </summary>
	public sealed class TutorialInfo
	{
		// forceMission の段階(1～4、5は終了)
		public const int FORCE_MISSION_A = 1;
		public const int FORCE_MISSION_B = 2;
		public const int FORCE_MISSION_C = 3;
		public const int FORCE_MISSION_D = 4;

		public int normalMap;
		public int eventMap;
		public int formation;
		public int combine;
		public int evolution;
		public int raid;
		public int swipe;
		public int questConfirm;
		public int selectMonsterId;
		public string nickname = string.Empty;
		public int selectAvatarId;
		public int tutorialPhase;
		public System.DateTime saveTime;
		public bool topOut;
		public string resumeAppId = string.Empty;
		public int forceCombine;
		/// <summary>
		/// Starts at the finished stage, so a fresh install or an unrecognised tutorial file skips
		/// the forced missions; Tutorial_v042 uses the same default.
		/// </summary>
		public int forceMission = 5;
		public List<int> partnerMonsterIdList = new List<int>();
		public int questDeckCheck;
		public int confirmBeginnerAssist =0;
	}
	
	/// <summary>
	/// Saved as State_v02424. On load, each field is filled only if the saved object is, or derives
	/// from, the class that carries it, so absent fields keep these defaults.
	/// </summary>
	public sealed class StateInfo
	{
		public bool _newHaveMonster;
		public int _newHaveMonsterNum;
		public bool _newDiscoveryMonster;
		public bool _newInformation;
		public bool _termsOfServiceAgree;
		public int _notificationId;
		public string _prevNotifyDate = string.Empty;
		public string _newGachaVersion = string.Empty;
		public List<uint> _cashCachaIdList = new List<uint>();
		public bool _noStartBattleResponse;
		public HelperData.Info _noStartBattleHelper;
		public bool _notCallCheckRaidEvent;
		public bool _newEvolutionMaterial;
		public string _continueBattleKey = string.Empty;
		public int _continueBattleCount;
		public string _modelChangeCode = string.Empty;
		public bool _noModelChange;
		public bool _modelChangeDone;
		public string _pvpRequestId = string.Empty;
		public string _pvpRequestArenaId = string.Empty;
		public string _pvpRequestOpponentId = string.Empty;
		public bool _showAboutMultiPlay;
		public bool _isCoopQuest;
		public string _newsIds = string.Empty;
		public string _newsStoryIds = string.Empty;
		public string _newsSpecialIds = string.Empty;
		public string _newsMonsterIds = string.Empty;
		public string _newsGachaIds = string.Empty;
		public string _newsShopIds = string.Empty;
		public string _newsFriendIds = string.Empty;
		public string _newsSystemIds = string.Empty;
	}

	/// <summary>
	/// Null means no account is known; loadData only publishes the app id and checks the extra data
	/// when this is set.
	/// </summary>
	private static AccountInfo account = null;
	private static SystemExInfo systemEx = new SystemExInfo();
	private static List<PaymentInfo> payment = new List<PaymentInfo>();
	private static SessionInfo session = new SessionInfo();
	/// <summary>
	/// Held only in memory through PrivilegeInfo.
	/// </summary>
	private static string privilege = null;
	private static VersionInfo version = new VersionInfo();
	private static OptionInfo option = new OptionInfo();
	private static TutorialInfo tutorial = new TutorialInfo();
	private static StateInfo state = new StateInfo();
	private static uint versionDifference = 0;

	/// <summary>
	/// Loads the five files in a fixed order and returns true in every case, even when files are
	/// missing or unrecognised. The system file has to be read before the extra-id file, because
	/// the extra data is checked against the account's app id. Options are applied to sound, touch,
	/// effect and battle settings right after they are read.
	/// </summary>
	public static bool loadData()
	{
		bool ret = true;
		SaveData data;

		// Every load passes the same 1024*4096 (4194304) value. A null result skips conversion, so
		// the static field keeps its initial value.
		data = DataCache.dataLoad(systemDataFile, TargetDir.Document_e, 1024*4096);
		if (data != null) {
			convertVersionSystem(data);
		}

		if (account != null) {
			ObneRix.DataStream.ServerData.UserDataBase.appId = account.app_id;
		}

		data = DataCache.dataLoad(systemExDataFile, TargetDir.Document_e, 1024*4096);
		if (data != null) {
			convertVersionSystemEx(data);
		}

		// If the extra data names a different app id, it is replaced with the account's id and an
		// empty secret code and saved at once. Example: extra id "a" and account id "b" leave
		// extra id "b" with an empty secret code.
		if (account != null && systemEx.app_id != account.app_id) {
			setSystemExData(account.app_id, string.Empty);
		}

		data = DataCache.dataLoad(optionDataFile, TargetDir.Document_e, 1024*4096);
		if (data != null) {
			convertVersionOption(data);
		}

		// Turns BGM off while device music is playing. This change stays in memory and reaches the
		// option file only through a later option save.
		if (PluginInterface.IsiPodMusicPlaying()) {
			option.enableBGM = false;
		}

		SoundManager.enabledSe = option.enableSe;
		SoundManager.enabledBGM = option.enableBGM;
		// Only the Swipe value selects swipe control; OneTouch and any other stored number fall
		// through to one-touch.
		switch((SystemMenuOptionSetting.TouchMode)option.modeTouch) {
			case SystemMenuOptionSetting.TouchMode.Swipe:
				ObnerixMain.isOneTouch = false;
				break;
			case SystemMenuOptionSetting.TouchMode.OneTouch:
			default:
				ObnerixMain.isOneTouch = true;
				break;
		}

		ScreenTouchEffect.ChangeEffect((ScreenTouchEffect.EffectMode)option.modeEffect);

		BattleQuest.isSendBattleData = option.sendBattleData;

		data = DataCache.dataLoad(tutorialDataFile, TargetDir.Document_e, 1024*4096);
		if (data != null) {
			convertVersionTutorial(data);
		}

		data = DataCache.dataLoad(stateDataFile, TargetDir.Document_e, 1024*4096);
		if (data != null) {
			convertVersionState(data);
		}

		return ret;
	}

	/// <summary>
	/// Linear search for a record carrying this app's provider id and the given product id; records
	/// saved under another provider id never count.
	/// </summary>
	public static bool IsPurchased(string productId)
	{
		PaymentInfo paymentInfo = payment.Find(delegate (PaymentInfo info) {
			return info.providerId == Constant.appProviderId && productId == info.productId;
		});

		return null != paymentInfo;
	}

	/// <summary>
	/// Removes the first matching record only, then rewrites the system file even when nothing
	/// matched.
	/// </summary>
	public static void ClearPurchased(string productId)
	{
		PaymentInfo paymentInfo = payment.Find(delegate (PaymentInfo info) {
			return info.providerId == Constant.appProviderId && productId == info.productId;
		});
		if (paymentInfo != null) {
			payment.Remove(paymentInfo);
		}

		saveSystemData();
	}

	/// <summary>
	/// Writes account and purchases as Save_v087. With no purchases the payment array stays null,
	/// which convertVersionSystem accepts on load.
	/// </summary>
	private static bool saveSystemData()
	{
		SystemDataDefine.Save_v087 saveInfo = new SystemDataDefine.Save_v087();
		saveInfo.account.app_id = account.app_id;
		saveInfo.account.gameuser_id = account.gameuser_id;
		saveInfo.account.password = account.password;

		int paymentNum = payment.Count;
		if (paymentNum > 0) {
			saveInfo.payment = new SystemDataDefine.PaymentData_v087[paymentNum];
			for (int i=0; i<paymentNum; ++i) {
				saveInfo.payment[i] = new SystemDataDefine.PaymentData_v087();
				saveInfo.payment[i].providerId = payment[i].providerId;
				saveInfo.payment[i].productId = payment[i].productId;
			}
		}

		// The system and extra-id saves pass true as the last dataSave argument, while the option,
		// tutorial and state saves pass false.
		return DataCache.dataSave(systemDataFile, systemDataVer, saveInfo, TargetDir.Document_e, true);
	}

	private static bool saveSystemExData()
	{
		SystemDataDefine.SystemExData saveInfo = new SystemDataDefine.SystemExData(systemEx.app_id, systemEx.secret_code);
		return DataCache.dataSave(systemExDataFile, systemExDataVer, saveInfo, TargetDir.Document_e, true);
	}

	private static bool saveOptionData()
	{
		SystemDataDefine.Option_v042 saveOption = new SystemDataDefine.Option_v042();
		saveOption.enableSe = option.enableSe;
		saveOption.enableBGM = option.enableBGM;
		saveOption.modeTouch = option.modeTouch;
		saveOption.modeEffect = option.modeEffect;
		saveOption.battleSpeed = option.battleSpeed;
		saveOption.battleCamera = option.battleCamera;
		saveOption.sendBattleData = option.sendBattleData;
		saveOption.screenCycle = option.screenCycle;
		saveOption.flickStackRelease = option.flickStackRelease;
		saveOption.notification = option.notification;
		saveOption.cycleDirection = option.cycleDirection;
		saveOption.beginnerAssist = option.beginnerAssist;

		return DataCache.dataSave(optionDataFile, optionDataVer, saveOption, TargetDir.Document_e, false);
	}

	private static bool saveTutorialData()
	{
		SystemDataDefine.Tutorial_v042 saveData = new SystemDataDefine.Tutorial_v042();
		saveData.normalMap = tutorial.normalMap;
		saveData.eventMap = tutorial.eventMap;
		saveData.formation = tutorial.formation;
		saveData.combine = tutorial.combine;
		saveData.evolution = tutorial.evolution;
		saveData.raid = tutorial.raid;
		saveData.swipe = tutorial.swipe;
		saveData.questConfirm = tutorial.questConfirm;
		saveData.selectMonsterId = tutorial.selectMonsterId;
		saveData.nickname = tutorial.nickname;
		saveData.selectAvatarId = tutorial.selectAvatarId;
		saveData.tutorialPhase = tutorial.tutorialPhase;
		saveData.saveTime = tutorial.saveTime;
		saveData.topOut = tutorial.topOut;
		saveData.resumeAppId = tutorial.resumeAppId;
		saveData.forceCombine = tutorial.forceCombine;
		saveData.forceMission = tutorial.forceMission;
		// Assigns the same List instance, so the saved object and the live tutorial share one
		// list.
		saveData.partnerMonsterIdList = tutorial.partnerMonsterIdList;
		saveData.questDeckCheck = tutorial.questDeckCheck;
		saveData.confirmBeginnerAssist = tutorial.confirmBeginnerAssist;

		return DataCache.dataSave(tutorialDataFile, tutorialDataVer, saveData, TargetDir.Document_e, false);
	}

	private static bool saveStateData()
	{
		// Loading dispatches on the saved object's class rather than the version string, so this
		// class decides which fields come back.
		SystemDataDefine.State_v02424 saveInfo = new SystemDataDefine.State_v02424();
		saveInfo._newHaveMonster = state._newHaveMonster;
		saveInfo._newHaveMonsterNum = state._newHaveMonsterNum;
		saveInfo._newDiscoveryMonster = state._newDiscoveryMonster;
		saveInfo._newInformation = state._newInformation;
		saveInfo._newsIds = state._newsIds;
		saveInfo._newsStoryIds = state._newsStoryIds;
		saveInfo._newsSpecialIds = state._newsSpecialIds;
		saveInfo._newsMonsterIds = state._newsMonsterIds;
		saveInfo._newsGachaIds = state._newsGachaIds;
		saveInfo._newsShopIds = state._newsShopIds;
		saveInfo._newsFriendIds = state._newsFriendIds;
		saveInfo._newsSystemIds = state._newsSystemIds;
		saveInfo._termsOfServiceAgree = state._termsOfServiceAgree;
		saveInfo._notificationId = state._notificationId;
		saveInfo._prevNotifyDate = state._prevNotifyDate;
		saveInfo._newGachaVersion = state._newGachaVersion;
		saveInfo._cashCachaIdList = state._cashCachaIdList;
		saveInfo._noStartBattleResponse = state._noStartBattleResponse;
		saveInfo._noStartBattleHelper = state._noStartBattleHelper;
		saveInfo._notCallCheckRaidEvent = state._notCallCheckRaidEvent;
		saveInfo._newEvolutionMaterial = state._newEvolutionMaterial;
		saveInfo._continueBattleKey = state._continueBattleKey;
		saveInfo._continueBattleCount = state._continueBattleCount;
		saveInfo._modelChangeCode = state._modelChangeCode;
		saveInfo._noModelChange = state._noModelChange;
		saveInfo._modelChangeDone = state._modelChangeDone;
		saveInfo._pvpRequestId = state._pvpRequestId;
		saveInfo._pvpRequestArenaId = state._pvpRequestArenaId;
		saveInfo._pvpRequestOpponentId = state._pvpRequestOpponentId;
		saveInfo._showAboutMultiPlay = state._showAboutMultiPlay;
		saveInfo._isCoopQuest = state._isCoopQuest;

		return DataCache.dataSave(stateDataFile, stateDataVer, saveInfo, TargetDir.Document_e, false);
	}

	public static void clearAccountData()
	{
		account = null;
		saveSystemData();
	}

	/// <summary>
	/// Creates the account on first use and publishes the app id to UserDataBase, as loadData does.
	/// It then rewrites the system file together with the current purchases.
	/// </summary>
	public static void setAccountData(string app_id, string gameuser_id, string password)
	{
		if (account == null) {
			account = new AccountInfo ();
		}
		account.app_id = app_id;
		account.gameuser_id = gameuser_id;
		account.password = password;
		ObneRix.DataStream.ServerData.UserDataBase.appId = account.app_id;

		saveSystemData ();
	}

	/// <summary>
	/// Overwrites both values and saves at once; loadData calls this with an empty secret code when
	/// the app ids disagree.
	/// </summary>
	public static void setSystemExData(string app_id, string secret_code)
	{
		systemEx.app_id = app_id;
		systemEx.secret_code = secret_code;

		saveSystemExData ();
	}

	//アプリ名と購入したかどうかの関連 追加
	public static void addPaymentProduct(string productId)
	{
		PaymentInfo paymentInfo = payment.Find(delegate (PaymentInfo info) {
			return info.providerId == Constant.appProviderId && productId == info.productId;
		});
		if (paymentInfo == null) {
			paymentInfo = new PaymentInfo();
			paymentInfo.providerId = Constant.appProviderId;
			paymentInfo.productId = productId;
			payment.Add(paymentInfo);
			saveSystemData();
		}
	}

	/// <summary>
	/// Memory only. A later loadData replaces session with an empty instance, so values set here
	/// before loading are lost.
	/// </summary>
	public static void setSessionData(string session_id, string session_id2)
	{
		if (session == null) {
			session = new SessionInfo ();
		}
		session.session_id = session_id;
		session.session_id2 = session_id2;
	}

	public static void setVersionInfo(string[] version_info)
	{
		if (version == null) {
			version = new VersionInfo ();
		}
		// A shorter array changes nothing, and extra elements are ignored; for {"x","y","z","w"}
		// the fields become "x", "y" and "z".
		if (version_info.Length >= 3) {
			version.session_info0 = version_info [0];
			version.session_info1 = version_info [1];
			version.session_info2 = version_info [2];
		}
	}

	/// <summary>
	/// Sets the fields to null rather than empty strings, so readers see null after clearing.
	/// </summary>
	public static void clearVersionInfo()
	{
		if (version != null) {
			version.session_info0 = null;
			version.session_info1 = null;
			version.session_info2 = null;
		}
	}

	/// <summary>
	/// Resets the battle-start and PvP data and, by default, the continue data, then saves state.
	/// PvP ids become null while the continue key becomes empty; passing false keeps the continue
	/// key and count.
	/// </summary>
	public static void clearStartBattleInfo(bool isClearContinue = true)
	{
		if (state != null) {
			state._noStartBattleResponse = false;
			state._noStartBattleHelper = null;

			// PVP情報リセット
			state._pvpRequestId = null;
			state._pvpRequestArenaId = null;
			state._pvpRequestOpponentId = null;
			state._isCoopQuest = false;

			if (isClearContinue) {
				// コンティニュー情報リセット
				state._continueBattleKey = string.Empty;
				state._continueBattleCount = 0;
			}

			saveStateData();
		}
	}

	/// <summary>
	/// Stores the three PvP ids and saves state at once; clearStartBattleInfo sets them back to
	/// null.
	/// </summary>
	public static void setPvPRequestInfo(string requestId, string arenaId, string opponentId)
	{
		if (state != null) {
			state._pvpRequestId = requestId;
			state._pvpRequestArenaId = arenaId;
			state._pvpRequestOpponentId = opponentId;

			saveStateData();
		}
	}
	
	/// <summary>
	/// Empties all eight news id strings and saves state.
	/// </summary>
	public static void clearNewsIds()
	{
		if (state != null) {
			state._newsIds = string.Empty;
			state._newsStoryIds = string.Empty;
			state._newsSpecialIds = string.Empty;
			state._newsMonsterIds = string.Empty;
			state._newsGachaIds = string.Empty;
			state._newsShopIds = string.Empty;
			state._newsFriendIds = string.Empty;
			state._newsSystemIds = string.Empty;
			saveStateData();
		}
	}

	public static string AppVersion
	{
		get {
			return Constant.appVersion;
		}
	}

	public static string AppVersionType
	{
		get {
			return Constant.appVersionType;
		}
	}

	public static AccountInfo Account
	{
		get {
			return account;
		}
	}

	public static SystemExInfo SystemEx
	{
		get {
			return systemEx;
		}
	}

	public static SessionInfo Session
	{
		get { return session; }
	}

	public static string PrivilegeInfo
	{
		get { return privilege; }
		set { privilege = value; }
	}

	public static VersionInfo Version
	{
		get { return version; }
	}

	public static uint VersionDiffrence
	{
		get { return versionDifference; }
	}

	/// <summary>
	/// The getter returns the live object and does not save. Field changes made on it reach the
	/// option file only when an object is assigned through this setter.
	/// </summary>
	public static OptionInfo Option
	{
		get {
			return option;
		}
		set {
			option = value;
			saveOptionData();
		}
	}

	/// <summary>
	/// Only this setter writes the tutorial file; edits to the returned object persist only after
	/// reassigning it here.
	/// </summary>
	public static TutorialInfo Tutorial
	{
		get {
			return tutorial;
		}
		set {
			tutorial = value;
			saveTutorialData();
		}
	}

	/// <summary>
	/// Field changes on the returned object are saved by this setter or by the next state-saving
	/// method, such as clearNewsIds or setPvPRequestInfo.
	/// </summary>
	public static StateInfo State
	{
		get {
			return state;
		}
		set {
			state = value;
			saveStateData();
		}
	}

	// System
	private static void convertVersionSystem(SaveData savedata)
	{
		// Replaces account and session and clears purchases before checking the class. As a
		// result, account is non-null after any system file load, even when the class is
		// unrecognised.
		object loadedObject = deserialize(savedata.data);

		account = new AccountInfo();
		session = new SessionInfo();
		payment.Clear();
		if (loadedObject is SystemDataDefine.Save_v087) {
			SystemDataDefine.Save_v087 loadInfo = loadedObject as SystemDataDefine.Save_v087;
			account.app_id = loadInfo.account.app_id;
			account.gameuser_id = loadInfo.account.gameuser_id;
			account.password = loadInfo.account.password;

			if (loadInfo.payment != null) {
				PaymentInfo info;
				foreach(SystemDataDefine.PaymentData_v087 p in loadInfo.payment) {
					info = new PaymentInfo();
					info.providerId = p.providerId;
					info.productId = p.productId;
					payment.Add(info);
				}
			}

		} else if (loadedObject is SystemDataDefine.Save_v042) {
			// The older layout carries no purchases. Its account is copied, and the file is
			// rewritten at once as Save_v087, so the next load takes the first branch.
			SystemDataDefine.Save_v042 loadInfo = loadedObject as SystemDataDefine.Save_v042;
			account.app_id = loadInfo.account.app_id;
			account.gameuser_id = loadInfo.account.gameuser_id;
			account.password = loadInfo.account.password;

			saveSystemData();
		} else {
			// An unrecognised class leaves the freshly created empty account and an empty purchase
			// list in place.
			Debug.LogError("unsupport binary version: [ version:{0}, class:{1} ]", savedata.version, loadedObject);
		}
	}

	private static void convertVersionSystemEx(SaveData savedata)
	{
		SystemDataDefine.SystemExData loadInfo = deserialize(savedata.data) as SystemDataDefine.SystemExData;

		if (systemEx == null) {
			systemEx = new SystemExInfo();
		}
		systemEx.app_id = loadInfo.app_id;
		systemEx.secret_code = loadInfo.secret_code;

		// A differing version string is only logged; the loaded id and secret code have already
		// been applied.
		if (systemExDataVer != savedata.version) {
			Debug.LogError("unsupport system ex data version: {0}", savedata.version);
		}
	}

	private static void convertVersionOption(SaveData savedata)
	{
		object loadedObject = deserialize(savedata.data);

		// Starts from defaults, so an unrecognised class yields default options rather than the
		// previous ones; loadData applies them to the game either way.
		option = new OptionInfo ();
		if (loadedObject is SystemDataDefine.Option_v042) {
			SystemDataDefine.Option_v042 loadOption = loadedObject as SystemDataDefine.Option_v042;
			option.enableSe = loadOption.enableSe;
			option.enableBGM = loadOption.enableBGM;
			option.modeTouch = loadOption.modeTouch;
			option.modeEffect = loadOption.modeEffect;
			option.battleSpeed = loadOption.battleSpeed;
			option.battleCamera = loadOption.battleCamera;
			option.sendBattleData = loadOption.sendBattleData;
			option.screenCycle = loadOption.screenCycle;
			option.flickStackRelease = loadOption.flickStackRelease;
			option.notification = loadOption.notification;
			option.cycleDirection = loadOption.cycleDirection;
			option.beginnerAssist = loadOption.beginnerAssist;
		} else {
			Debug.LogError("unsupport option version: {0}", loadedObject);
		}
	}

	private static void convertVersionTutorial(SaveData savedata)
	{
		object loadedObject = deserialize(savedata.data);

		// Starts from defaults, so an unrecognised class resets tutorial progress, including
		// forceMission back to the finished stage.
		tutorial = new TutorialInfo ();
		if (loadedObject is SystemDataDefine.Tutorial_v042) {
			SystemDataDefine.Tutorial_v042 loadData = loadedObject as SystemDataDefine.Tutorial_v042;
			tutorial.normalMap = loadData.normalMap;
			tutorial.eventMap = loadData.eventMap;
			tutorial.formation = loadData.formation;
			tutorial.combine = loadData.combine;
			tutorial.evolution = loadData.evolution;
			tutorial.raid = loadData.raid;
			tutorial.swipe = loadData.swipe;
			tutorial.questConfirm = loadData.questConfirm;
			tutorial.selectMonsterId = loadData.selectMonsterId;
			tutorial.nickname = loadData.nickname;
			tutorial.selectAvatarId = loadData.selectAvatarId;
			tutorial.tutorialPhase = loadData.tutorialPhase;
			tutorial.saveTime = loadData.saveTime;
			tutorial.topOut = loadData.topOut;
			tutorial.resumeAppId = loadData.resumeAppId;
			tutorial.forceCombine = loadData.forceCombine;
			tutorial.forceMission = loadData.forceMission;
			tutorial.partnerMonsterIdList = loadData.partnerMonsterIdList;
			tutorial.questDeckCheck = loadData.questDeckCheck;
			tutorial.confirmBeginnerAssist = loadData.confirmBeginnerAssist;
		} else {
			Debug.LogError("unsupport tutorial version: {0}", loadedObject);
		}
	}

	private static void convertVersionState(SaveData savedata)
	{
		object loadedObject = deserialize(savedata.data);

		// Reset to defaults first. The checks below are separate ifs, so an object of a later
		// class passes every check for the classes it derives from, and each block copies the
		// fields added there. For a State_v01616 object, the v01616, v01515, v056 and v055 blocks
		// all run.
		state = new StateInfo ();
		if (loadedObject is SystemDataDefine.State_v053) {
			Debug.Log("**************************************** Load binary version: [ version:{0}, class:{1} ]", savedata.version, loadedObject);
			SystemDataDefine.State_v053 loadInfo = loadedObject as SystemDataDefine.State_v053;
			state._newHaveMonster = loadInfo._newHaveMonster;
			state._newHaveMonsterNum = loadInfo._newHaveMonsterNum;
			state._newDiscoveryMonster = loadInfo._newDiscoveryMonster;
			state._newInformation = loadInfo._newInformation;
			state._termsOfServiceAgree = loadInfo._termsOfServiceAgree;
		}

		if (loadedObject is SystemDataDefine.State_v054) {
			Debug.Log("**************************************** Load binary version: [ version:{0}, class:{1} ]", savedata.version, loadedObject);
			SystemDataDefine.State_v054 loadInfo = loadedObject as SystemDataDefine.State_v054;
			state._notificationId = loadInfo._notificationId;
			state._prevNotifyDate = loadInfo._prevNotifyDate;
			state._newGachaVersion = loadInfo._newGachaVersion;
			state._cashCachaIdList = loadInfo._cashCachaIdList;
		}

		if (loadedObject is SystemDataDefine.State_v055) {
			Debug.Log("**************************************** Load binary version: [ version:{0}, class:{1} ]", savedata.version, loadedObject);
			SystemDataDefine.State_v055 loadInfo = loadedObject as SystemDataDefine.State_v055;
			state._noStartBattleResponse = loadInfo._noStartBattleResponse;
		}

		if (loadedObject is SystemDataDefine.State_v056) {
			Debug.Log("**************************************** Load binary version: [ version:{0}, class:{1} ]", savedata.version, loadedObject);
			SystemDataDefine.State_v056 loadInfo = loadedObject as SystemDataDefine.State_v056;
			state._noStartBattleHelper = loadInfo._noStartBattleHelper;
			state._notCallCheckRaidEvent = loadInfo._notCallCheckRaidEvent;
			state._newEvolutionMaterial = loadInfo._newEvolutionMaterial;
			state._continueBattleKey = loadInfo._continueBattleKey;
			state._continueBattleCount = loadInfo._continueBattleCount;
			state._modelChangeCode = loadInfo._modelChangeCode;
			state._noModelChange = loadInfo._noModelChange;
			state._modelChangeDone = loadInfo._modelChangeDone;
		}

		if (loadedObject is SystemDataDefine.State_v01515) {
			Debug.Log("**************************************** Load binary version: [ version:{0}, class:{1} ]", savedata.version, loadedObject);
			SystemDataDefine.State_v01515 loadInfo = loadedObject as SystemDataDefine.State_v01515;
			state._pvpRequestId = loadInfo._pvpRequestId;
			state._pvpRequestArenaId = loadInfo._pvpRequestArenaId;
			state._pvpRequestOpponentId = loadInfo._pvpRequestOpponentId;
		}

		if (loadedObject is SystemDataDefine.State_v01616) {
			Debug.Log("**************************************** Load binary version: [ version:{0}, class:{1} ]", savedata.version, loadedObject);
			SystemDataDefine.State_v01616 loadInfo = loadedObject as SystemDataDefine.State_v01616;
			state._newsIds = loadInfo._newsIds;
			state._newsStoryIds = loadInfo._newsStoryIds;
			state._newsSpecialIds = loadInfo._newsSpecialIds;
			state._newsMonsterIds = loadInfo._newsMonsterIds;
			state._newsGachaIds = loadInfo._newsGachaIds;
			state._newsShopIds = loadInfo._newsShopIds;
			state._newsFriendIds = loadInfo._newsFriendIds;
			state._newsSystemIds = loadInfo._newsSystemIds;
			state._showAboutMultiPlay = loadInfo._showAboutMultiPlay;
		}

		if (loadedObject is SystemDataDefine.State_v02424) {
			Debug.Log("**************************************** Load binary version: [ version:{0}, class:{1} ]", savedata.version, loadedObject);
			SystemDataDefine.State_v02424 loadInfo = loadedObject as SystemDataDefine.State_v02424;
			// The co-op flag is read only from this class, so any other saved class leaves it
			// false.
			state._isCoopQuest = loadInfo._isCoopQuest;
		}
	}
}

namespace SystemDataDefine
{	
	/// <summary>
	/// Used by both Save_v042 and Save_v087, which lets convertVersionSystem copy the account the
	/// same way from either layout.
	/// </summary>
	[Serializable]
	public sealed class AccountData_v042
	{
		public string app_id = string.Empty;
		public string gameuser_id = string.Empty;
		public string password = string.Empty;
	}

	/// <summary>
	/// One stored purchase; saveSystemData writes one per PaymentInfo, and convertVersionSystem
	/// reads them back in the same order.
	/// </summary>
	[Serializable]
	public sealed class PaymentData_v087
	{
		public int providerId;
		public string productId = string.Empty;
	}

	/// <summary>
	/// Current system file layout; payment is null when no purchases were saved.
	/// </summary>
	[Serializable()]
	public class Save_v087
	{
		public AccountData_v042 account = new AccountData_v042();
		public PaymentData_v087[] payment;
	}

	/// <summary>
	/// Has a serialization-info constructor for reading and a two-value constructor used by
	/// saveSystemExData. The Initialize override resets both values to empty strings.
	/// </summary>
	[Serializable()]
	public sealed class SystemExData : Lib.SerializationBase
	{
		public string app_id = string.Empty;
		public string secret_code = string.Empty;
		public SystemExData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
		public SystemExData(string _app_id, string _secret_code)
		{
			app_id = _app_id;
			secret_code = _secret_code;
		}
		protected override void Initialize()
		{
			app_id			= string.Empty;
			secret_code		= string.Empty;
		}
	}

	/// <summary>
	/// Tutorial file layout whose defaults match TutorialInfo, including forceMission 5.
	/// </summary>
	[Serializable()]
	public class Tutorial_v042
	{
		public int normalMap;
		public int eventMap;
		public int formation;
		public int combine;
		public int evolution;
		public int raid;
		public int swipe;
		public int questConfirm;
		public int selectMonsterId;
		public string nickname = string.Empty;
		public int selectAvatarId;
		public int tutorialPhase;
		public System.DateTime saveTime;
		public bool topOut;
		public string resumeAppId = string.Empty;
		public int forceCombine;
		public int forceMission = 5;
		public List<int> partnerMonsterIdList = new List<int>();
		public int questDeckCheck;
		public int confirmBeginnerAssist = 0;
	}

	/// <summary>
	/// Older system layout holding only an account; convertVersionSystem copies it and rewrites the
	/// file as Save_v087.
	/// </summary>
	[Serializable()]
	public class Save_v042
	{
		public AccountData_v042 account = new AccountData_v042();
	}

	/// <summary>
	/// Abstract, so only derived classes are ever saved. It holds the notification and gacha fields
	/// that the State_v054 block of convertVersionState copies.
	/// </summary>
	[Serializable()]
	public abstract class State_v054 : State_v053
	{
		public int _notificationId = 0;
		public string _prevNotifyDate = string.Empty;
		public string _newGachaVersion = string.Empty;
		public List<uint> _cashCachaIdList = new List<uint>();

		public State_v054() {}
		public State_v054(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
	}

	/// <summary>
	/// Abstract layer holding the helper, raid, evolution, continue and model-change fields that
	/// the State_v056 block copies.
	/// </summary>
	[Serializable()]
	public abstract class State_v056 : State_v055
	{
		public HelperData.Info _noStartBattleHelper;
		public bool _notCallCheckRaidEvent = false;
		public bool _newEvolutionMaterial = false;
		public string _continueBattleKey = string.Empty;
		public int _continueBattleCount = 0;
		public string _modelChangeCode = string.Empty;
		public bool _noModelChange = false;
		public bool _modelChangeDone = false;

		public State_v056() {}
		public State_v056(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
	}

	/// <summary>
	/// Concrete state class. Its serialization constructor defers to the base, and the
	/// parameterless one calls an Initialize override that does nothing, so the field initialisers
	/// stay.
	/// </summary>
	[Serializable()]
	public class State_v01515 : State_v056
	{
		public string _pvpRequestId = string.Empty;
		public string _pvpRequestArenaId = string.Empty;
		public string _pvpRequestOpponentId = string.Empty;
		public State_v01515()
		{
			Initialize();
		}
		public State_v01515(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
		/// <summary>
		/// Empty override, so whatever the base hands to this method is ignored by this class.
		/// </summary>
		protected override void unknownField(System.Runtime.Serialization.SerializationEntry entry) {}
		protected override void Initialize() {}
	}

	/// <summary>
	/// Adds the news ids and the multi-play flag. Its constructors and overrides behave like those
	/// of State_v01515.
	/// </summary>
	[Serializable()]
	public class State_v01616 : State_v01515
	{
		public bool _showAboutMultiPlay;
		public string _newsIds = string.Empty;
		public string _newsStoryIds = string.Empty;
		public string _newsSpecialIds = string.Empty;
		public string _newsMonsterIds = string.Empty;
		public string _newsGachaIds = string.Empty;
		public string _newsShopIds = string.Empty;
		public string _newsFriendIds = string.Empty;
		public string _newsSystemIds = string.Empty;
		public State_v01616()
		{
			Initialize();
		}
		public State_v01616(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
		protected override void unknownField(System.Runtime.Serialization.SerializationEntry entry) {}
		protected override void Initialize() {}
	}
}
