/*
 * Runs the first-launch tutorial as a phase machine: ChangePhase does each phase's one-time entry
 * work, UpdateScene polls fades and sends server requests, and EndSubSceneNotify reacts when
 * sub-scenes such as the prologue, monster list, monster display and avatar menu finish. Most
 * finished steps post a LogNotification through one shared PacketBase. prePhase records which step
 * finished, and FinishLogNotification uses it on success to choose the next phase and save
 * progress into SystemData.Tutorial. The battle steps switch to the GameFirstModeObnerixQuest
 * scene, and a later entry with a SceneArgument continues from the phase it carries.
 */
using UnityEngine;

using ObneRix;

using System.Text;
using System.Collections.Generic;

using System;

using com.adjust.sdk;

/// <summary>
/// 初回起動
/// </summary>
public class GameFirst : ModeQuestMenu
{
// - private
	private const string apiName = "InitGame";
	private const string apiCheckNickname = "CheckNickname";
	/// <summary>
	/// API used by every postLogNotification overload; the key sent with it comes from the
	/// NOTIFY_KEY constants, chosen per finished phase in postLogNotification(Phase).
	/// </summary>
	private const string apiKpiName = "LogNotification";
	private const string SCENARIO_SUBCATEGORY_TUTORIAL = "tutorial";
	private const string SCENARIO_KEY_TUTORIAL_END = "tutorial-scenario-end-0";
	private const string NOTIFY_KEY_TUTORIAL_START    = "TUTORIAL_START";
	private const string NOTIFY_KEY_TUTORIAL_PROLOGUE = "TUTORIAL_PROLOGUE";
	private const string NOTIFY_KEY_TUTORIAL_GACHA    = "TUTORIAL_GACHA";
	private const string NOTIFY_KEY_TUTORIAL_OBNERIX   = "TUTORIAL_OBNERIX";
	private const string NOTIFY_KEY_TUTORIAL_MONSTER  = "TUTORIAL_MONSTER";
	private const string NOTIFY_KEY_TUTORIAL_BATTLE   = "TUTORIAL_BATTLE";
	private const string NOTIFY_KEY_TUTORIAL_NAME   = "TUTORIAL_NAME";
	private const string NOTIFY_KEY_TUTORIAL_AVATAR   = "TUTORIAL_AVATAR";
	private const string NOTIFY_KEY_TUTORIAL_END      = "TUTORIAL_END";
	/// <summary>
	/// Looked up with GameObject.Find each time it is needed; the monster-select dialog, the
	/// nickname dialog and the end scenario window are all attached under this object.
	/// </summary>
	private const string UI_TOP = "GUI Root/uiTop_GameFirst";
	/// <summary>
	/// Fade lengths in seconds: the shorter one leads from monster detail into the battle tutorial,
	/// the longer one is used by InitFriend_e and ToTitle_e.
	/// </summary>
	private const float FADE_OUT_TIME_OBNERIX = 0.5f;
	private const float FADE_OUT_TIME_INIT = 1f;
	/// <summary>
	/// Position given to the end-of-tutorial scenario window in AtTheEnd_e.
	/// </summary>
	private const float SCENARIO_X = 1f;
	private const float SCENARIO_Y = 150f;
	private const float SCENARIO_Z = -160f;
	/// <summary>
	/// Enemy in both tutorial waves, filler for empty battle party slots, and the starting value of
	/// selectMonsterId.
	/// </summary>
	private const uint TUTORIAL_ENEMY_ID = 64;
	private const int TUTORIAL_ENEMY_INTERVAL = 1;
	/// <summary>
	/// Battle tutorial party size; changeObnerixQuest fills this many slots and then lists indices
	/// 0 to 3 literally, so the two must agree.
	/// </summary>
	private const int TUTORIAL_MONSTER_MAX = 4;
	private const string TUTORIAL_QUEST_ID = "tutorial";
	private const string TUTORIAL_MISSION_ID = "scenario";
	private const string TUTORIAL_QUEST_NAME = "クエスト_チュートリアル";
	private const string TUTORIAL_BG_ID = "BG_003";
	private const string ADJUST_EVENT_TUTORIAL_END = "ADJUST_EVENT_TOKEN";
	/// <summary>
	/// Stage IDs are chained through nextStageId in changeObnerixQuest. Only the first two become
	/// stages, so the third is referenced only as the second stage's next ID.
	/// </summary>
	private static readonly string[] TUTORIAL_STAGE_ID = { "S1", "S2", "S3" };

	/// <summary>
	/// Monster the player confirmed; restored on resume, saved by FinishLogNotification and sent as
	/// monster_id to InitGame.
	/// </summary>
	private uint selectMonsterId = TUTORIAL_ENEMY_ID;
	private PacketBase.Result result;
	private GameObject  uiOffset;
	private GameFirstMonsterSelect dialogMonsterSelect;
	private GameFirstNickName dialogNickName;
	private MonsterDisplay monsterDisplay;
	/// <summary>
	/// Filled from GetInitMonsterList in server order; index n belongs to the UI button named
	/// "monster" followed by n+1.
	/// </summary>
	private List<uint> monsterIdList = new List<uint>();
	private string nickname = string.Empty;
	/// <summary>
	/// Last nickname the server rejected, so the same text is not sent again.
	/// </summary>
	private string preNickname = string.Empty;
	private uint selectAvatarId = 0;
	private ScenarioTextManager scenarioTextManager;
	private ModeQuest modeQuestScene = null;
	private GetInitMonsterList.DataList tutorialMonsterList = null;
	/// <summary>
	/// Current phase, read by UpdateScene every frame. Some code sets it directly and skips
	/// ChangePhase's entry work on purpose.
	/// </summary>
	private Phase phase;
	/// <summary>
	/// Phase whose completion is being logged or retried; FinishLogNotification and the Login end
	/// handler branch on it.
	/// </summary>
	private Phase prePhase;
	DialogBase avatarDialog;
	/// <summary>
	/// One PacketBase shared by all requests. Each request replaces Delegate and calls InitPacket,
	/// so only one request can be in flight.
	/// </summary>
	PacketBase serverApi;

// - public

	/// <summary>
	/// フェーズ
	/// </summary>
	public enum Phase
	{
		/// <summary>
		/// Values are cast to int and stored in SystemData.Tutorial.tutorialPhase, so inserting or
		/// reordering members changes the meaning of saved progress. CheckResume treats 0
		/// (StartTutorial_e) as nothing to resume.
		/// </summary>
		StartTutorial_e = 0,
		Prologue_e,
		ObnerixTutorial_e,	/*チュートリアル１*/
		SelectMonster_e,	/*モンスター選択*/
		ShowMonsterDetail_e,	/*モンスター詳細*/
		BattleTutorial_e,	/*チュートリアル２*/
		NameEntry_e,		/*名前入力*/
		CheckNickname_e,	/*名前のチェック*/
		WaitCheckNickname_e,
		SelectAvatar_e,     /*アバター選択*/
		AtTheEnd_e,			/*チュートリアル終了シナリオ*/
		InitGame_e,
		WaitInitGame_e,
		InitFriend_e,
		WaitInitFriend_e,
		Confirm_e,			/*確認*/
		Exit_e,
		Login_e,
		LoginWait_e,
		ServerError_e,		/*通信エラー */
		WaitLogNotification_e,		/*ログ通知送信待ち */
		AddMonster_e,
		SetDeck_e,
		SetUserData_e,
		GachaTutorial_e,
		WaitGachaTutorial_e,
		GetText_e,
		GetInitMonsterList_e,
		ToTitle_e,			/*title画面へ戻る*/
		ToTitleWait_e,
	}
	/// <summary>
	/// シーンに渡されるパラメーター
	/// </summary>
	public class SceneArgument
	{
		/// <summary>
		/// Carried in ModeQuest.SceneArgument.menuParam when another scene re-enters the tutorial;
		/// PostStartScene copies monsterId and continues from tutorialPhase.
		/// </summary>
		public uint monsterId;
		public GameFirst.Phase tutorialPhase = Phase.Prologue_e;
	}

// - MonoBehaviour method
	/// <summary>
	/// 開始
	/// </summary>
	protected override void AwakeScene()
	{
		// Created before StartScene so that every request path, including resumed ones, has a
		// packet component.
		serverApi = base.gameObject.AddComponent<PacketBase>();

		// Optional; when found, its main UI is made visible after the prologue ends.
		GameObject obj = GameObject.Find("ModeQuest");
		if (obj != null)
		{
			modeQuestScene = obj.GetComponent<ModeQuest>();
		}
	}
	protected override void StartScene()
	{
		ModeQuestMenu.Param param = getIO<ModeQuestMenu.Param>();
		ModeQuest.SceneArgument arg = (ModeQuest.SceneArgument)((param == null) ? null : param.option);
		// Unwraps the entry parameters: Param.option holds a ModeQuest.SceneArgument, whose
		// menuParam holds this class's SceneArgument. Any null level gives a null result.
		GameFirst.SceneArgument tutorialStateParam = (GameFirst.SceneArgument)((arg == null) ? null : arg.menuParam);
		// The tutorial scenario text is loaded first; its flag is true only when no tutorial state
		// came with the entry. PostStartScene runs when this sub-scene ends.
		entrySubScene<GetQuestScenario>(new GetQuestScenario.GetParam(TUTORIAL_QUEST_ID, (tutorialStateParam == null)));
		// Holding phase: UpdateScene does nothing for GetText_e until the scenario sub-scene
		// reports its end.
		phase = Phase.GetText_e;
	}

	/// <summary>
	/// シナリオ開始後
	/// </summary>
	private void PostStartScene() {
		ModeQuestMenu.Param param = getIO<ModeQuestMenu.Param>();
		// Three entry paths: no option means a fresh start from the entry scene; an option without
		// tutorial state means a normal launch that may resume saved progress; tutorial state
		// means a return from the quest scene.
		if (param == null || param.option == null) {
			//エントリシーンから起動
			ChangePhase(Phase.StartTutorial_e);
		} else {
			ModeQuest.SceneArgument arg = (ModeQuest.SceneArgument)param.option;
			GameFirst.SceneArgument state = (GameFirst.SceneArgument)arg.menuParam;
			if (state==null) {
				//通常から起動
				if (CheckResume()) {
					//途中から再開
					SystemData.TutorialInfo tutorial = SystemData.Tutorial;
					// Restores the choices saved by FinishLogNotification and copies them into
					// UserData so later screens show the name and avatar already set.
					selectMonsterId = (uint)tutorial.selectMonsterId;
					nickname = tutorial.nickname;
					if (nickname != string.Empty) {
						UserData.info.nickname = nickname;
					}
					selectAvatarId = (uint)tutorial.selectAvatarId;
					if (selectAvatarId > 0) {
						//アバター登録済みにする
						UserData.info.avatarId = selectAvatarId;
					}
					// The saved phase is one FinishLogNotification stored, for example NameEntry_e
					// after the battle tutorial, so resuming runs that phase's entry work again.
					ChangePhase((Phase)tutorial.tutorialPhase);
				} else {
					//初めから始まる
					ChangePhase(Phase.StartTutorial_e);
				}
			} else {
				//TOPメニューから起動
				selectMonsterId = state.monsterId;
				// After the Obnerix or battle quest, the finished quest is logged first, and
				// FinishLogNotification then moves on. For example, BattleTutorial_e leads to
				// NameEntry_e. Any other phase is entered directly.
				switch (state.tutorialPhase) {
				case Phase.ObnerixTutorial_e:
					prePhase = state.tutorialPhase;
					postLogNotification(prePhase);
					break;
				case Phase.BattleTutorial_e:
					prePhase = state.tutorialPhase;
					postLogNotification(prePhase);
					break;
				default:
					ChangePhase(state.tutorialPhase);
					break;
				}
			}
		}
	}



	/// <summary>
	/// フェーズ切り替え
	/// </summary>
	private void ChangePhase(Phase nextPhase)
	{
		// Assigns phase before the switch because several branches call server helpers that assign
		// phase again; for those phases phase ends up as WaitLogNotification_e, not the requested
		// one.
		phase = nextPhase;

		switch(phase) {

		// The start is logged at once; FinishLogNotification then enters Prologue_e.
		case Phase.StartTutorial_e:
			prePhase = phase;
			postLogNotification(prePhase);
			break;
		case Phase.Prologue_e:
			entrySubScene<PrologueScenario>();
			break;
		case Phase.ObnerixTutorial_e:
			break;
		case Phase.GetInitMonsterList_e:
			entrySubScene<GetInitMonsterList>();
			break;
		case Phase.SelectMonster_e:
			// Builds the monster-select dialog from monsterIdList, so GetInitMonsterList must have
			// finished first. Clicks on its buttons go to MonsterSelectDelegate.
			sceneSetFadeIn(1f);

			ModeQuestMenu.titleBar.SetTitleVisible(true);
			ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.left_e, false);
			ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);
			ModeQuestMenu.titleBar.Title = "title_monster";

			dialogMonsterSelect = new GameFirstMonsterSelect();
			dialogMonsterSelect.SetPrefab(_resMng.CreateObject("Prefabs/UI/", "Tutorial_Monster_Select"));
			sceneAddObject(GameObject.Find(UI_TOP), dialogMonsterSelect.Model);
			sceneSetLayer(dialogMonsterSelect.Model, 8);
			dialogMonsterSelect.Init(monsterIdList);
			dialogMonsterSelect.SetVisible(true);
			createButtonMessage<ImageButton>(dialogMonsterSelect.Model);
			setEventHandler(dialogMonsterSelect.Model, UIMessage.Event.OnClick, MonsterSelectDelegate);

			// While the tutorial runs, main-menu clicks go to DisableClick.
			ModeQuestMenu.mainMenu.Delegate = DisableClick;

			break;

		case Phase.BattleTutorial_e:
			break;

		case Phase.NameEntry_e:
			//日本語名称入力画面
			HideStatus(true);
			ModeQuestMenu.titleBar.SetButtonVisible( MenuTitleBar.Button.left_e, false);
			ModeQuestMenu.titleBar.SetButtonVisible( MenuTitleBar.Button.right_e, false);
			// Nickname input goes through NicknameDelegate; HideStatus above creates the dialog
			// the first time.
			dialogNickName.Delegate = NicknameDelegate;
			break;

		case Phase.SelectAvatar_e:
			HideStatus(true);
			dialogNickName.HideNickname();
			if (avatarDialog != null) {
				sceneDialogClose(avatarDialog, 0);
				avatarDialog = null;
			}
			// Copies the status, menu, title bar and ticker references from this scene's own
			// parameters so the avatar sub-scene drives the same UI, with menu buttons and the
			// avatar turned off.
			ModeQuestMenu.Param param = new ModeQuestMenu.Param();
			param.status = getIO<ModeQuestMenu.Param>().status;
			param.mainMenu = getIO<ModeQuestMenu.Param>().mainMenu;
			param.titleBar = getIO<ModeQuestMenu.Param>().titleBar;
			param.ticker = getIO<ModeQuestMenu.Param>().ticker;
			param.mainMenu.ButtonEnabled = false;
			param.status.AvatarEnabled = false;
			// Cleared so no avatar counts as chosen until GameFirstAvatarMenu ends and its end
			// code becomes selectAvatarId.
			UserData.info.avatarId = 0;
			entrySubScene<GameFirstAvatarMenu>(param);
			break;
		case Phase.AtTheEnd_e:
			initUserStatus();
			if (dialogNickName != null) {
				dialogNickName.SetVisible(false);
			}
			ModeQuestMenu.titleBar.SetTitleVisible(false);
			ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.left_e, false);
			ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);
			ModeQuestMenu.titleBar.Title = "title_questlist";

			// With the debug manager on, the closing scenario is skipped and friend setup starts
			// at once.
			if (_config.EnableDebugManager) {
				//デバッグマネージャがあるときはシナリオ表示省略
			    ChangePhase(Phase.InitFriend_e);
			} else {
				// The closing scenario runs only if the localized text exists; touching or
				// skipping it ends in ScenarioEnd, which enters InitFriend_e.
				if (LocalizedData.ContainsText(1200, SCENARIO_KEY_TUTORIAL_END)) {
					//習得セリフがある場合
					scenarioTextManager = entrySubScene<ScenarioTextManager>();

					scenarioTextManager.InitWindow(GameObject.Find(UI_TOP));
					scenarioTextManager.SetText(LocalizedData.GetText(1200, SCENARIO_KEY_TUTORIAL_END, false));
					scenarioTextManager.SetTransDelegate(ScenarioTouch);
					scenarioTextManager.SetSkipDelegate(ScenarioSkip);
					scenarioTextManager.SetWindowPosition(new Vector3(SCENARIO_X, SCENARIO_Y, SCENARIO_Z));
				} else {
					//習得セリフがない場合
					ChangePhase(Phase.InitFriend_e);
				}
			}
			break;
		case Phase.InitFriend_e:
			// The fade started here is the one Exit_e later waits for; the friend request goes out
			// on the next UpdateScene without waiting for it.
			sceneSetFadeOut(FADE_OUT_TIME_INIT);
			break;
		case Phase.WaitInitGame_e:
			break;
		case Phase.Confirm_e:
			// Shows stamina again, since initUserStatus hid it, and logs the end of the tutorial;
			// its success leads to Exit_e.
			prePhase = phase;
			ModeQuestMenu.userStatus.setStaminaVisible(true);
			postLogNotification(prePhase);
			break;
		case Phase.Exit_e:
			break;
		case Phase.WaitLogNotification_e:
			break;
		case Phase.ServerError_e:
			break;
		}

	}


	/// <summary>
	/// Scene毎の処理
	/// </summary>
	protected override void UpdateScene()
	{
		switch (phase)
		{
		// Uses the string overload directly, which reaches WaitLogNotification_e through
		// ChangePhase, so the request is sent once per entry into this phase.
		case Phase.StartTutorial_e:
			prePhase = phase;
			postLogNotification(NOTIFY_KEY_TUTORIAL_START);
			break;
		case Phase.Prologue_e:
			break;
		case Phase.GachaTutorial_e:
			if (sceneIsFadeEnd())
			{
				changeGacha();
			}
			break;
		case Phase.WaitGachaTutorial_e:
			break;
		case Phase.ObnerixTutorial_e:
			if (sceneIsFadeEnd()) {
				changeObnerixQuest();
			}
			break;
		case Phase.SelectMonster_e:
			break;

		case Phase.GetInitMonsterList_e:
			break;
		case Phase.ShowMonsterDetail_e:
			// After the fade, the detail view is removed; its end notice, with phase still
			// ShowMonsterDetail_e, logs the chosen monster.
			if (sceneIsFadeEnd()) {
				removeSubScene(monsterDisplay);
			}
			break;

		// BattleTutorial_e and ObnerixTutorial_e both wait for the fade and then leave for the
		// quest scene; changeObnerixQuest reads phase to choose the mode.
		case Phase.BattleTutorial_e:
			if (sceneIsFadeEnd()) {
				changeObnerixQuest();
			}
			break;

		case Phase.NameEntry_e:
			/*名前入力画面*/
			if (dialogNickName.SubmitWaitTimer > 0) {
				// Counts down the dialog's submit delay by frame time; the dialog uses it while
				// the name is entered.
				dialogNickName.SubmitWaitTimer -= Time.deltaTime;
			}
			break;

		// NicknameDelegate sets this phase directly; postCheckNickname moves on to
		// WaitCheckNickname_e, so the request is sent once per submit.
		case Phase.CheckNickname_e:
			/*名前のチェック*/
			postCheckNickname(nickname);
			break;

		case Phase.WaitCheckNickname_e:
			break;

		case Phase.SelectAvatar_e:
			/*アバター選択*/
			break;

		case Phase.AtTheEnd_e:

			break;
		case Phase.InitGame_e:
			/*名前などの初期化*/
			serverInitGame();
			break;
		case Phase.WaitInitGame_e:
			break;
		// Reached after ChangePhase(InitFriend_e); serverInitFriend moves to WaitInitFriend_e, so
		// one request is sent.
		case Phase.InitFriend_e:
			/*フレンドを紐づける*/
			serverInitFriend();
			break;
		case Phase.WaitInitFriend_e:
			break;
		case Phase.Confirm_e:
			/*日本語名称、アバター、確認画面*/

			break;
		// Exits with success only after the fade begun in InitFriend_e has finished.
		case Phase.Exit_e:
			/*トップメニューに戻る*/
			if (sceneIsFadeEnd()) {
				sceneExit(new EndResult((int)SceneResult.SUCCESS));
			}
			break;
		// Enters the login sub-scene once and waits; its end restores prePhase in
		// EndSubSceneNotify.
		case Phase.Login_e:
			entrySubScene<Login>();
			phase = Phase.LoginWait_e;
			break;
		case Phase.LoginWait_e:
			break;
		case Phase.ServerError_e:
			break;
		// Fades out, then waits for the fade to end before changing to the Boot scene.
		case Phase.ToTitle_e:
			sceneSetFadeOut(FADE_OUT_TIME_INIT);
			phase = Phase.ToTitleWait_e;
			break;

		case Phase.ToTitleWait_e:
			if (sceneIsFadeEnd()) {
				sceneChange("Boot", true);
			}
			break;
		}
	}
	/// <summary>
	/// Dialogs are plain objects created in this class, so they are destroyed here if they were
	/// ever created.
	/// </summary>
	protected override void DestroyScene() {
		if (dialogMonsterSelect != null) {
			dialogMonsterSelect.Destroy();
		}
		if (dialogNickName != null) {
			dialogNickName.Destroy();
		}
	}

	/// <summary>
	/// Routes by the concrete type of the finished sub-scene. Most branches set prePhase and log,
	/// so the phase changes only after the log request succeeds.
	/// </summary>
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result) {
		Type endSceneType = ((object)endScene).GetType();
		int resultCode = result.EndCode;
		if (endSceneType == typeof(GetQuestScenario)) {
			//エントリシーンからの起動
			PostStartScene();
		}
		else if (endSceneType == typeof(GameFirstAvatarMenu)) {
			/*アバター登録*/
			selectAvatarId = (uint)result.EndCode;
			// The avatar menu's end code is taken as the chosen avatar id; prePhase is
			// SelectAvatar_e here, which FinishLogNotification turns into AtTheEnd_e.
			dialogNickName.HideTagString();
			prePhase = phase;
			postLogNotification(prePhase);
		}
		else if (endSceneType == typeof(GetInitMonsterList)) {
			// A missing result, list or item is skipped, so monsterIdList may end up shorter than
			// four; SelectMonster_e is entered in any case.
			GetInitMonsterList.Result getListResult = result as GetInitMonsterList.Result;
			if (getListResult != null) {
				tutorialMonsterList = getListResult.initMonsterList;
				if (tutorialMonsterList != null && tutorialMonsterList.dataList != null) {
					foreach(GetInitMonsterList.DataList.InitMonsterDataInfo item in tutorialMonsterList.dataList) {
						if (item != null) {
							monsterIdList.Add(item.monsterId);
						}
					}
				}
			}
			ChangePhase(Phase.SelectMonster_e);
		}
		else if (endSceneType == typeof(MonsterDisplay)) {
			//モンスターの表示が終了
			if (phase == Phase.ShowMonsterDetail_e) {
				//モンスター選択からの起動の場合
				//BattleTutorialが無い場合も考慮して、キーはmonster
				prePhase = phase;
				postLogNotification(prePhase);
			}
		}
		else if (endSceneType == typeof(PrologueScenario)) {
			//プロローグ
			if (modeQuestScene != null) {
				modeQuestScene.setMainUiVisible(true);
			}
			// Set explicitly because phase is still Prologue_e but is not read here;
			// FinishLogNotification then saves GetInitMonsterList_e as the resume point.
			prePhase = Phase.Prologue_e;
			postLogNotification(prePhase);
		}
		else if (endSceneType == typeof(GameFirstSummonTop))
		{
			//ガチャ
			prePhase = Phase.GachaTutorial_e;
			// postLogNotification(Phase) sends the monster key for the gacha step, and success
			// leads to BattleTutorial_e.
			postLogNotification(prePhase);
		}
		else if (endSceneType == typeof(Login))
		{
			//ログイン
			phase = prePhase;
			// After login, the request for a logging phase is sent again. For example, a failed
			// avatar log repeats with prePhase SelectAvatar_e. Other phases only get their value
			// back.
			switch (prePhase)
			{
			case Phase.StartTutorial_e:
			case Phase.Prologue_e:
			case Phase.ObnerixTutorial_e:
			case Phase.SelectMonster_e:
			case Phase.BattleTutorial_e:
			case Phase.WaitCheckNickname_e:
			case Phase.SelectAvatar_e:
			case Phase.Confirm_e:
			case Phase.GachaTutorial_e:
				postLogNotification(prePhase);
				break;
			default:
				phase = prePhase;
				break;
			}
		}
		else if (endSceneType == typeof(NetworkErrorHandler))
		{
			if (resultCode == -1)
			{

			}
		}
	}

	/// <summary>
	/// 初期ガチャ割り当て
	/// </summary>
	private void serverInitGame()
	{
		// Sends the player's collected choices in one request: nickname, avatar and monster.
		// Success or invalid_state leads to Confirm_e.
		serverApi.Delegate = initGamePostDelegate;
		serverApi.InitPacket();
		serverApi.SetParam("type", "0");
		serverApi.SetParam("nickname", nickname);
		serverApi.SetParam("avatar_id", selectAvatarId);
		serverApi.SetParam("monster_id", selectMonsterId);
        serverApi.post(apiName, false, false, null, false);
		// prePhase keeps InitGame_e while the reply is awaited.
		prePhase = phase;
		phase = Phase.WaitInitGame_e;
	}

	/// <summary>
	/// 名前のチェック
	/// </summary>
	/// <param name='nickname'>
	/// Nickname.
	/// </param>
	private void postCheckNickname(string nickname)
	{
		// Paired with sceneExitServerAccess in postCheckNicknameDelegate.
		sceneEnterServerAccess();
		serverApi.Delegate = postCheckNicknameDelegate;
		serverApi.InitPacket();
		serverApi.SetParam("nickname", nickname);
		serverApi.post(apiCheckNickname, false, false, null, false);
		// Recorded as CheckNickname_e, but the success handler overwrites prePhase with phase,
		// which by then is WaitCheckNickname_e.
		prePhase = Phase.CheckNickname_e;
		ChangePhase(Phase.WaitCheckNickname_e);
	}

	/// <summary>
	/// Base overload: the other overloads do the same with one extra parameter. Each ends in
	/// WaitLogNotification_e, and success runs FinishLogNotification.
	/// </summary>
	private void postLogNotification(string key)
	{
		serverApi.Delegate = postLogNotificationDelegate;
		serverApi.InitPacket();
		serverApi.SetParam("key", key);
		serverApi.post(apiKpiName, false, false, null, false);
		ChangePhase(Phase.WaitLogNotification_e);
	}

	private void postLogNotification(string key, string param)
	{
		serverApi.Delegate = postLogNotificationDelegate;
		serverApi.InitPacket();
		serverApi.SetParam("key", key);
		// Text is sent as Base64 of its UTF-16 little-endian bytes; for example "A" gives bytes 41
		// 00 and is sent as "QQA=".
		serverApi.SetParam("s_param2", System.Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(param)));
		serverApi.post(apiKpiName, false, false, null, false);
		ChangePhase(Phase.WaitLogNotification_e);
	}

	private void postLogNotification(string key, int param)
	{
		serverApi.Delegate = postLogNotificationDelegate;
		serverApi.InitPacket();
		serverApi.SetParam("key", key);
		// Numeric detail such as the monster or avatar id goes in i_param1.
		serverApi.SetParam("i_param1", param);
		serverApi.post(apiKpiName, false, false, null, false);
		ChangePhase(Phase.WaitLogNotification_e);
	}

	private void postLogNotification(Phase key)
	{
		// Maps a finished phase to its key and extra parameter. A phase without a case sends
		// nothing, so the scene stays where it is; sceneEnterServerAccess is still called.
		sceneEnterServerAccess();
		switch (key) {
		case Phase.StartTutorial_e:
			postLogNotification(NOTIFY_KEY_TUTORIAL_START);
			break;
		case Phase.Prologue_e:
			postLogNotification(NOTIFY_KEY_TUTORIAL_PROLOGUE);
			break;
		case Phase.GachaTutorial_e:
			postLogNotification(NOTIFY_KEY_TUTORIAL_MONSTER);
			break;
		case Phase.ObnerixTutorial_e:
			postLogNotification(NOTIFY_KEY_TUTORIAL_OBNERIX);
			break;
		// The monster step sends the monster key with the selected monster id.
		case Phase.ShowMonsterDetail_e:
			postLogNotification(NOTIFY_KEY_TUTORIAL_MONSTER, (int)selectMonsterId);
			break;
		case Phase.BattleTutorial_e:
			postLogNotification(NOTIFY_KEY_TUTORIAL_BATTLE);
			break;
		// Both name phases send the nickname, since the success path arrives with
		// WaitCheckNickname_e.
		case Phase.NameEntry_e:
		case Phase.WaitCheckNickname_e:
			postLogNotification(NOTIFY_KEY_TUTORIAL_NAME, nickname);
			break;
		case Phase.SelectAvatar_e:
			postLogNotification(NOTIFY_KEY_TUTORIAL_AVATAR, (int)selectAvatarId);
			break;
		case Phase.Confirm_e:			
			// The end of the tutorial is also reported to Adjust as an event before it is logged
			// to the server.
			AdjustEvent eventBegin = new AdjustEvent (ADJUST_EVENT_TUTORIAL_END);
			Adjust.trackEvent (eventBegin);
			postLogNotification(NOTIFY_KEY_TUTORIAL_END);
			break;
		}
	}

	/// <summary>
	///  フレンドの初期化
	/// </summary>
	private void serverInitFriend() {
		// Creates the packet component if it is missing, then waits in WaitInitFriend_e for
		// initFriendPostDelegate.
		if (serverApi == null) {
			serverApi = base.gameObject.AddComponent<PacketBase>();
		}
		serverApi.Delegate = initFriendPostDelegate;
		serverApi.InitPacket();
		serverApi.post("InitializeFriend", false, false, null, false);
		prePhase = phase;
		phase = Phase.WaitInitFriend_e;
	}

	/// <summary>
	/// ガチャへ
	/// </summary>
	private void changeGacha()
	{
		// phase changes before the sub-scene is entered, so UpdateScene does not start the gacha a
		// second time on a later frame.
		phase = Phase.WaitGachaTutorial_e;
		entrySubScene<GameFirstSummonTop>();
	}

	/// <summary>
	/// テトリスへ
	/// </summary>
	private void changeObnerixQuest()
	{
		// Builds every quest input locally, without a server request. The party exists only for
		// the battle tutorial; the Obnerix tutorial passes a null party.
		UserData.info.level = 1;

		UserMonsterData.Info[] monster = null;
		// Party from the saved partner list, filled with TUTORIAL_ENEMY_ID. For example, partners
		// [12, 30] give monsters 12, 30, the enemy id and the enemy id, with unique ids 1 to 4 and
		// level-1 stats where master data exists.
		if (phase == Phase.BattleTutorial_e)
		{
			UserData.info.maxMonster = 100;
			//ターゲットモンスター用意
			SystemData.TutorialInfo info = SystemData.Tutorial;
			monster = new UserMonsterData.Info[TUTORIAL_MONSTER_MAX];
			for (var i = 0; i < TUTORIAL_MONSTER_MAX; i++) {
				monster[i] = new UserMonsterData.Info();
				monster[i].id = (ulong)i + 1;
				if (i < info.partnerMonsterIdList.Count) {
					monster[i].monsterId = (uint)info.partnerMonsterIdList[i];
				}
				else {
					monster[i].monsterId = TUTORIAL_ENEMY_ID;
				}
				monster[i].level = 1;
				monster[i].skillIdUse = -1;
				monster[i].skillLvUse = 1;
				monster[i].mstData   = MonsterData.GetMonster(monster[i].monsterId);
				if (monster[i].mstData != null) {
					monster[i].attack  = monster[i].mstData.getAttackPoint(monster[i].level);
					monster[i].defense = monster[i].mstData.getDefensePoint(monster[i].level);
					monster[i].hp      = monster[i].mstData.getHitPoint(monster[i].level);
				}
			}
			// The party is registered as user monster data and deck1 is set, so the quest scene
			// can read it as the player's deck.
			UserMonsterData.List list = new UserMonsterData.List();
			list.monsterNum = TUTORIAL_MONSTER_MAX;
			list.monsterList = new UserMonsterData.Info[] {
				monster[0],
				monster[1],
				monster[2],
				monster[3],
			};
			UserMonsterData.SetMonsterData(list, string.Empty, false);
			UserData.info.deck1 = 1;
		}

		GameFirstModeObnerixQuest.Param p = new GameFirstModeObnerixQuest.Param();

		/*モンスターの初期化*/
		QuestMonsterData questMonsterData = new QuestMonsterData();
		// Two waves, each holding one level-1 TUTORIAL_ENEMY_ID in slot 1 with attack interval
		// TUTORIAL_ENEMY_INTERVAL, one wave for each of the two stages below.
		QuestMonsterData.Info[] questMonsterInfo = new QuestMonsterData.Info[2];
		questMonsterInfo[0] = new QuestMonsterData.Info();
		questMonsterInfo[0].bootyEx = "";
		questMonsterInfo[0].monsterNum = 1;
		questMonsterInfo[0].monsterList = new QuestMonsterData.Monster[1];
		questMonsterInfo[1] = new QuestMonsterData.Info();
		questMonsterInfo[1].bootyEx = "";
		questMonsterInfo[1].monsterNum = 1;
		questMonsterInfo[1].monsterList = new QuestMonsterData.Monster[1];
		questMonsterInfo[0].monsterList[0] = new QuestMonsterData.Monster();
		questMonsterInfo[0].monsterList[0].monsterId = TUTORIAL_ENEMY_ID;
		questMonsterInfo[0].monsterList[0].slot      = 1;
		questMonsterInfo[0].monsterList[0].level     = 1;
		questMonsterInfo[0].monsterList[0].atkInterval = TUTORIAL_ENEMY_INTERVAL;
		questMonsterInfo[1].monsterList[0] = new QuestMonsterData.Monster();
		questMonsterInfo[1].monsterList[0].monsterId = TUTORIAL_ENEMY_ID;
		questMonsterInfo[1].monsterList[0].slot      = 1;
		questMonsterInfo[1].monsterList[0].level     = 1;
		questMonsterInfo[1].monsterList[0].atkInterval = TUTORIAL_ENEMY_INTERVAL;
		questMonsterData.initData(questMonsterInfo);

		/*実行するクエスト*/
		p.param = new QuestParam();

		QuestData.Info questInfo = new QuestData.Info{
			questId = TUTORIAL_QUEST_ID,
		};

		// stageNum and the array length are both 2 and must match the two stage entries filled in
		// next.
		MissionData.Info missionInfo = new MissionData.Info{
			questId = TUTORIAL_QUEST_ID,
			missionId = TUTORIAL_MISSION_ID,
			startStageId = TUTORIAL_STAGE_ID[0],
			stageNum = 2,
			stageList = new MissionData.StageInfo[2],
		};
		missionInfo.stageList[0] = new MissionData.StageInfo{
			stageId = TUTORIAL_STAGE_ID[0],
			bgId = TUTORIAL_BG_ID,
			nextStageId = TUTORIAL_STAGE_ID[1],
		};
		missionInfo.stageList[1] = new MissionData.StageInfo{
			stageId = TUTORIAL_STAGE_ID[1],
			bgId = TUTORIAL_BG_ID,
			nextStageId = TUTORIAL_STAGE_ID[2],
		};

		// monster is null unless phase is BattleTutorial_e.
		p.param.initParam(0, ObneRix.QuestCategory.Normal_e, questInfo, missionInfo, null, questMonsterData, -1, monster, -1);

		switch (phase) {
		case Phase.ObnerixTutorial_e:
			p.mode = GameFirstModeObnerixQuest.TutorialMode.Obnerix_e;
			break;
		case Phase.BattleTutorial_e:
			p.mode = GameFirstModeObnerixQuest.TutorialMode.Battle_e;
			break;
		}
		// Sets the global drop timer before the scene change, presumably for the tutorial quest.
		_config.DropTimer = 600;
		sceneChange("GameFirstModeObnerixQuest", true, p);
	}

	/// <summary>ログ通知の送信終了</summary>
	private void FinishLogNotification()
	{
		// Runs only after a log request succeeds. Time and app id are stamped on every step, and
		// isTutorialFirst compares them later.
		SystemData.AccountInfo account = SystemData.Account;
		SystemData.TutorialInfo info = SystemData.Tutorial;

		info.saveTime = ObneRix.DateTime.UtcNow;
		info.resumeAppId = account.app_id;
		
		// prePhase chooses the next phase; only some steps store a resume point. For example,
		// ShowMonsterDetail_e saves only the monster id, so a restart from there resumes at the
		// phase stored earlier.
		switch (prePhase) {
		case Phase.StartTutorial_e:
			ChangePhase(Phase.Prologue_e);
			break;
		case Phase.Prologue_e:
			info.tutorialPhase = (int)Phase.GetInitMonsterList_e;
			ChangePhase(Phase.GetInitMonsterList_e);
			break;
		case Phase.GachaTutorial_e:
			ChangePhase(Phase.BattleTutorial_e);
			break;
		case Phase.ObnerixTutorial_e:
			info.tutorialPhase = (int)Phase.SelectMonster_e;
			ChangePhase(Phase.SelectMonster_e);
			break;
		case Phase.ShowMonsterDetail_e:
			info.selectMonsterId = (int)selectMonsterId;
			ChangePhase(Phase.BattleTutorial_e);
			break;
		case Phase.BattleTutorial_e:
			info.tutorialPhase = (int)Phase.NameEntry_e;
			ChangePhase(Phase.NameEntry_e);
			break;
		case Phase.NameEntry_e:
		case Phase.WaitCheckNickname_e:
			info.tutorialPhase = (int)Phase.SelectAvatar_e;
			info.nickname = nickname;
			ChangePhase(Phase.SelectAvatar_e);
			break;
		case Phase.SelectAvatar_e:
			info.tutorialPhase = (int)Phase.AtTheEnd_e;
			info.selectAvatarId = (int)selectAvatarId;
			ChangePhase(Phase.AtTheEnd_e);
			break;
		case Phase.Confirm_e:
			ChangePhase(Phase.Exit_e);
			break;
		}
		
		// Written back after the switch so the phase, name and ids set in the cases are stored
		// together with the stamps above.
		SystemData.Tutorial = info;
	}

	/// <summary>チュートリアルで更新するセーブ情報を初期化</summary>
	private void initTutorialData()
	{
		// Clears the per-feature tutorial progress values before InitGame; the app id is stamped
		// here as well.
		SystemData.AccountInfo account = SystemData.Account;
		SystemData.TutorialInfo info = SystemData.Tutorial;

		info.normalMap = 0;
		info.eventMap = 0;
		info.formation = 0;
		info.combine = 0;
		info.evolution = 0;
		info.raid = 0;
		info.swipe = 0;
		info.topOut = false;

		info.resumeAppId = account.app_id;
		
		SystemData.Tutorial = info;
	}

	/// <summary>チュートリアルのセーブデータから再開するか</summary>
	private bool CheckResume()
	{
		// A phase of 0 or less means nothing is saved. Progress older than a day or from another
		// app id is wiped.
		SystemData.TutorialInfo info = SystemData.Tutorial;
		if (info.tutorialPhase <= 0) {
			return false;
		}
		if (isTutorialFirst(false)) {
			ResetTutorialInfo();
			return false;
		}
		// チュートリアルガチャを終えてモンスター選択中で復帰
		if (info.tutorialPhase == (int)Phase.SelectMonster_e) {
			// A saved SelectMonster_e is also wiped and the tutorial starts over, because
			// monsterIdList is filled only on the way through GetInitMonsterList_e.
			ResetTutorialInfo();
			return false;
		}
		return true;
	}

	/// <summary>
	/// ステータス画面を隠す
	/// </summary>
	/// <param name='stringFlag'>
	/// String flag.
	/// </param>
	private void HideStatus(bool stringFlag = true) {
		// Creates the nickname dialog lazily, once, under UI_TOP. Both current callers pass true,
		// so the tag string is hidden elsewhere.
		if (dialogNickName == null) {
			GameObject resobj = _resMng.CreateObject("Prefabs/UI/", "Tutorial_NickName");
			ModeQuestMenu.titleBar.Title = "title_avatar_setting";
			dialogNickName = new GameFirstNickName();
			dialogNickName.SetPrefab(resobj);
			sceneAddObject(GameObject.Find(UI_TOP), dialogNickName.Model);
			sceneSetLayer(dialogNickName.Model, 8);
			dialogNickName.SetVisible(true);
			dialogNickName.Init();
			_screen.setMultiAspectTop(resobj);
		}
		if (stringFlag == false) {
			dialogNickName.HideTagString();
		}
	}

	/// <summary>
	/// Shows the header with the chosen name and avatar and zero currency at level 1; stamina stays
	/// hidden until Confirm_e.
	/// </summary>
	private void initUserStatus() {
		UserData.Info userInfo = new UserData.Info();
		userInfo.nickname = nickname;
		userInfo.avatarId = selectAvatarId;
		userInfo.exp = 0;
		userInfo.money = 0;
		userInfo.freePoint = 0;
		userInfo.paidPoint = 0;
		userInfo.level = 1;
		ModeQuestMenu.userStatus.Status = userInfo;
		ModeQuestMenu.userStatus.setStaminaVisible(false);
	}
	#region DELEGATE
	/// <summary>
	/// チュートリアル中は操作無効
	/// </summary>
	/// <returns>true</returns>
	/// <param name="kind">Kind.</param>
	/// <param name="item">Item.</param>
	private bool DisableClick(MainMenu.Button kind, GameObject item)
	{
		// Returns true for every button; the return value's meaning is set by MainMenu.
		return true;
	}

	/// <summary>
	///名前入力
	/// </summary>
	/// <param name='kind'>
	/// Kind.
	/// </param>
	/// <param name='item'>
	/// Item.
	/// </param>
	private void NicknameDelegate(UIMessage.Event kind, GameFirstNickName item)
	{
		// Acts on a click only while no name is being checked and the dialog allows submitting. A
		// valid name that differs from the last rejected one is stored and moves phase to
		// CheckNickname_e for UpdateScene to send.
		if (kind == UIMessage.Event.OnClick && !dialogNickName.DecideFlag  && (dialogNickName.SubmitWaitFlag == true)){
			SoundManager.PlaySE(SoundManager.SEID.decide_e, 1, 1, 0);
			if (dialogNickName.CheckNGWord() == true) {
				/*エラー時の通信は行わず、NGの表示状態のままでいる*/
				if (preNickname == dialogNickName.InputText()) {
					// Resubmitting the name the server already refused only shows the error again,
					// without a request.
					dialogNickName.ShowErrorMessage();
				}
				else {
					dialogNickName.DecideFlag = true;
					nickname = dialogNickName.InputText();
					phase = Phase.CheckNickname_e;
				}
			}
		}
	}

	/// <summary>
	///モンスター選択
	/// </summary>
	/// <param name='instance'>
	/// Instance.
	/// </param>
	/// <param name='obj'>
	/// Object.
	/// </param>
	private bool MonsterSelectDelegate(UIMessage instance, object obj)
	{
		// The button's object name gives the index: "monster1" to "monster4" map to 0 to 3. An
		// index past the received list is ignored.
		GameObject item = instance.gameObject;
		bool ret = false;
		int num = 0;
		switch (item.name) {
		case "monster1":
			num = 0;
			ret = true;
			break;
		case "monster2":
			num = 1;
			ret = true;
			break;
		case "monster3":
			num = 2;
			ret = true;
			break;
		case "monster4":
			num = 3;
			ret = true;
			break;
		}
		// Opens the detail view and saves the partner list at once, so the battle party survives
		// even if detail logging happens later.
		if (num < monsterIdList.Count) {
			showDetail(monsterIdList[num]);
			SystemData.TutorialInfo info = SystemData.Tutorial;
			// The chosen monster comes first in the partner list, followed by the extra monsters
			// listed for that choice. changeObnerixQuest takes the battle party from this list in
			// this order.
			info.partnerMonsterIdList = new List<int>();
			info.partnerMonsterIdList.Add((int)monsterIdList[num]);
			foreach (var addMonsterItem in tutorialMonsterList.dataList[num].addMonster) {
				if (addMonsterItem != null) {
					info.partnerMonsterIdList.Add((int)addMonsterItem.monsterId);
				}
			}
			SystemData.Tutorial = info;
		}
		return ret;
	}
	/// <summary>
	/// モンスター詳細表示ﾀｲﾄﾙバーボタンタップ
	/// </summary>
	/// <returns>true:成功</returns>
	/// <param name="buttonSide">Button side.</param>
	private bool MonsterDetailDelegate(MenuTitleBar.Button buttonSide)
	{
		// Title-bar handler installed by showDetail. Left (back) returns to the list; right
		// (determine) confirms the monster.
		switch (buttonSide)
		{
			// phase is still SelectMonster_e here, so the MonsterDisplay end notice posts nothing.
			case MenuTitleBar.Button.left_e:
				//詳細差し替え
				dialogMonsterSelect.setVisibleSubParts(true);
				ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.left_e, false);
				ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);
				removeSubScene(monsterDisplay);
				enabledEvent(dialogMonsterSelect.Model, true);
				break;
			// Only starts the fade; UpdateScene removes the display after the fade and the
			// selection is then logged.
			case MenuTitleBar.Button.right_e:
				phase = Phase.ShowMonsterDetail_e;
				ModeQuestMenu.mainMenu.ButtonEnabled = false;
				ModeQuestMenu.userStatus.AvatarEnabled = false;
				sceneSetFadeOut(FADE_OUT_TIME_OBNERIX);
				break;
		}
		// Both buttons are disabled after either choice so a second tap cannot act; showDetail
		// enables them again.
		ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, false);
		ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);
		return true;
	}
	/// <summary>
	/// シナリオタッチ
	/// </summary>
	/// <returns>false</returns>
	/// <param name="instance"></param>
	/// <param name="obj"></param>
	public bool ScenarioTouch(UIMessage instance, object obj)
	{
		// Touch returns true once the last page was showing, and then the scenario ends. Returning
		// false in both handlers is deliberate per the notes below.
		bool isNext = scenarioTextManager.Touch();

		//最終シナリオを表示していたら終了
		if (isNext) {
			ScenarioEnd();
		}

		//Collider消去など考慮してfalse返却
		return false;
	}

	/// <summary>
	/// シナリオスキップボタン
	/// </summary>
	/// <returns>false</returns>
	/// <param name="instance"></param>
	/// <param name="obj"></param>
	public bool ScenarioSkip(UIMessage instance, object obj)
	{
		ScenarioEnd();

		//Collider消去など考慮してfalse返却
		return false;
	}
	/// <summary>
	/// Shared by touch-to-end and skip: stops and removes the text manager, clears the reference,
	/// then continues to friend setup.
	/// </summary>
	protected void ScenarioEnd()
	{
		scenarioTextManager.End();
		removeSubScene(scenarioTextManager);
		scenarioTextManager = null;

		ChangePhase(Phase.InitFriend_e);
	}

	//新規ユーザー登録
	private void initGamePostDelegate(PacketBase.Result resultCode, string result_data) {
		// invalid_state is handled like success, so a registration that already happened still
		// leads on to Confirm_e. Other results go to NetworkErrorHandler.
		switch (resultCode) {
		case PacketBase.Result.success_e:
		case PacketBase.Result.invalid_state_e:
            SystemData.TutorialInfo tutorialInfo = SystemData.Tutorial;
            // Sets the forced combine and mission notices and turns on beginner assist for play
            // after the tutorial.
            tutorialInfo.forceCombine = (int)NoticeType.COMBINE.COMPLETE;
            tutorialInfo.forceMission = (int)NoticeType.MISSION.INCOMPLETE;
            SystemData.OptionInfo optionInfo = SystemData.Option;
            optionInfo.beginnerAssist = true;
            SystemData.Option = optionInfo;
            SystemData.Tutorial = tutorialInfo;
			ChangePhase(Phase.Confirm_e);
			break;
		default:
			entrySubScene<NetworkErrorHandler>(serverApi);
			break;
		}
	}
	/// <summary>
	/// Closes the server-access state opened in postCheckNickname before handling the reply.
	/// </summary>
	private void postCheckNicknameDelegate(PacketBase.Result resultCode, string result_data) {
		sceneExitServerAccess();
		switch (resultCode) {
		case PacketBase.Result.success_e:
			/*名前登録成功*/
			if (dialogNickName != null) {
				dialogNickName.HideErrorMessage();
				dialogNickName.HideNickname();
			}
			UserData.info.nickname = nickname;
			prePhase = phase;
			postLogNotification(prePhase);
			break;
		// On negative_e the name is rejected. The error is shown, DecideFlag is cleared so input
		// works again, and the name is kept in preNickname.
		case PacketBase.Result.negative_e:
			if (dialogNickName != null) {
				dialogNickName.ShowErrorMessage("StringNG");
				dialogNickName.DecideFlag = false;
			}
			preNickname = nickname;
			// Set directly so the dialog and its delegate stay as they are, without the entry work
			// of NameEntry_e running again.
			phase = Phase.NameEntry_e;
			break;
		default:
			entrySubScene<NetworkErrorHandler>(serverApi);
			break;
		}
	}
	/// <summary>
	/// Only success advances; other results hand serverApi to NetworkErrorHandler.
	/// </summary>
	public void postLogNotificationDelegate(PacketBase.Result resultCode, string result_data) {
		sceneExitServerAccess();
		switch (resultCode) {
		case PacketBase.Result.success_e:
			FinishLogNotification();
			break;
		default:
			entrySubScene<NetworkErrorHandler>(serverApi);
			break;
		}
	}
	/// <summary>
	/// initialized_e counts as success, so already linked friends do not block progress. The
	/// tutorial counters are reset before InitGame.
	/// </summary>
	public void initFriendPostDelegate(PacketBase.Result resultCode, string result_data) {
		switch (resultCode) {
		case PacketBase.Result.success_e:
		case PacketBase.Result.initialized_e:
			initTutorialData();
			ChangePhase(Phase.InitGame_e);
			break;
		default:
			entrySubScene<NetworkErrorHandler>(serverApi);
			break;
		}
	}

	/// <summary>
	/// Builds a level-1 display copy of the master monster with zero exp and level-1 skill, then
	/// switches the title bar to back and determine.
	/// </summary>
	private void showDetail(uint _monsterId) {
		MonsterData.Info mon =  MonsterData.GetMonster(_monsterId);
		UserMonsterData.Info monsterInfo = new UserMonsterData.Info();
		monsterInfo.id = 0;
		monsterInfo.uid = string.Empty;
		monsterInfo.monsterId = mon.monsterId;
		monsterInfo.level = 1;
		monsterInfo.exp = 0;
		monsterInfo.skillIdLeader = mon.skillIdLeader;
		monsterInfo.SkillUseID = mon.skillIdUse;
		monsterInfo.skillLvUse = 1u;
		monsterInfo.skillExpUse = 0u;
		monsterInfo.mstData = mon;
		monsterInfo.attack = monsterInfo.mstData.getAttackPoint(monsterInfo.level);
		monsterInfo.defense = monsterInfo.mstData.getDefensePoint(monsterInfo.level);
		monsterInfo.hp = monsterInfo.mstData.getHitPoint(monsterInfo.level);

		dialogMonsterSelect.setVisibleSubParts(false);
		ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.left_e, MenuTitleBar.Kind.back_e);
		ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.left_e, true);
		ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, true);
		ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.determine_e);
		ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, true);
		ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, true);
		// From here on, title-bar taps go to MonsterDetailDelegate.
		ModeQuestMenu.titleBar.OnClickHandler = MonsterDetailDelegate;

		selectMonsterId = _monsterId;
		// The viewed monster is recorded as the selection, so the last one viewed is the one
		// confirmed.
		monsterDisplay = entrySubScene<MonsterDisplay>(new MonsterDisplay.Param(monsterInfo, true));
	}
	/// <summary>
	/// Clears saved progress and choices and stamps the current time, so CheckResume returns false
	/// until the next step is saved.
	/// </summary>
	private void ResetTutorialInfo() {
		SystemData.TutorialInfo tutorial = SystemData.Tutorial;
		tutorial.tutorialPhase = 0;
		tutorial.selectMonsterId = 0;
		tutorial.nickname = string.Empty;
		tutorial.selectAvatarId = 0;
		tutorial.saveTime = ObneRix.DateTime.UtcNow;
		tutorial.resumeAppId = string.Empty;
		SystemData.Tutorial = tutorial;
	}
	#endregion
    #region ANDROID_BUTTON_CHANGE

    /// <summary>
    /// ご本家のｷｬﾝｾﾙﾎﾞﾀﾝ操作
    /// </summary>
    public override bool DefaultCancel()
    {
		// Back presses are forwarded only to the prologue or the summon sub-scene; the value
		// returned is true in every phase.
		SceneBase tutorialScene = null;
		switch (phase) {
		case Phase.Prologue_e:
			tutorialScene = this.getSubScene<PrologueScenario>(false);
			break;
		case Phase.WaitGachaTutorial_e:
			tutorialScene = this.getSubScene<GameFirstSummonTop>(false);
			break;
		default:
			break;
		}
		if (null != tutorialScene) {
			tutorialScene.DefaultCancel();
		}
		return true;
    }

    #endregion
    /// <summary>
    /// チュートリアル決定時刻の管理と、途中データから再開できるか
    /// </summary>
    public static bool isTutorialFirst(bool checkPhase) {
        // Returns true when saved tutorial data should be discarded. With checkPhase, a phase of 0
        // or SelectMonster_e also counts as not resumable.
        SystemData.AccountInfo account = SystemData.Account;
        SystemData.TutorialInfo info = SystemData.Tutorial;
		
		System.DateTime now = ObneRix.DateTime.UtcNow;
		// More than one day after the last save. For example, a save at 10:00 and a check at 10:01
		// the next day return true.
		if (System.DateTime.Compare(now, info.saveTime.AddDays(1.0F)) > 0) {
			return true;
		}
		
		// Data saved under another app id is never resumed.
		if (info.resumeAppId != account.app_id) {
			return true;
		}

		if (checkPhase) {
			if (info.tutorialPhase == 0 || info.tutorialPhase == (int)Phase.SelectMonster_e) {
				return true;
			}
		}

		return false;
}
}
