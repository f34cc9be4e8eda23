/*
 * Runs one quest battle as a per-frame state machine over Turn, coordinating a BattleQuest
 * sub-scene (combat, models, scenarios) with an ObnerixMain sub-scene (the puzzle board).
 * AwakeScene creates and cross-links the two. StartScene takes either a fresh QuestParam or saved
 * resume data and waits for GetQuestScenario to finish. UpdateScene then walks through loading,
 * the opening scenario, stage starts, battle, next-stage loads, clear or defeat, and exit, and
 * each frame it also reacts to battle.State, refreshes BattleInfo and tries any save registered
 * through SaveRegist. On resume the saved BattlePhase picks both the visuals (ResumeLookAndFeel)
 * and the follow-up turn (ResumeNextTurn), and many steps are virtual so subclasses can change the
 * flow.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using DRASANEX.ObnerixCore;
using ObneRix;

public class ModeObnerixQuest : SceneBase
{
	//========================定数========================

	protected const float WAIT_DIE_TIME_OUT = 10.0f; //! HeroDieBeforeWaitの最低処理時間

	//救援ヒーロー最大数.
	protected const int REINFORCEMENTS_HERO_MAX = 4;

	//========================ターン種別========================

	//! ターン種別
	public enum Turn
	{
		/// <summary>
		/// UpdateScene dispatches on these values every frame. Values with no case there, such as
		/// HeroDie_e or Revival_e, do nothing in that switch and are left by callbacks:
		/// heroRevivalEnd, the HeroRevivalWait_e battle state, or dialog handlers.
		/// </summary>
		Stop_e,				//! 初期化用

		/// <summary>
		/// In this turn UpdateScene returns at once, skipping the battle-state switch and the save
		/// check, until EndSubSceneNotify sees GetQuestScenario end and sets Load_e.
		/// </summary>
		LoadText_e,			//! ローディング用テキスト読み込み待ち.
		Load_e,				//! 再開データを読み込む
		LoadingData,		//! クエストデータ読み込み
		LoadWait_e,			//! モンスターデータ読み込み

		FirstScenarioCheck_e,//! 冒頭演出があるか確認
		IntroductionBefore_e,//! 最初のシナリオが始まるまでの待ち
		QuestStart_e,		//! 開始時の移動アニメーション作成待ち
		QuestStartWait_e,	//! クエスト開始→Battle開始までの待ち

		NextStart_e,        //! ステージ開始時の移動アニメーション作成待ち
		NextStartWait_e,    //! ネクストステージ開始時の移動シーケンス待ち

		Battle_e,			//! 戦闘中

		NextStageLoad_e,        //! 次ステージのデータを要求
		NextStageServerWait_e,  //! 次ステージのサーバ応答待ち
		NextStageLoadWait_e,    //! 次ステージのデータ読み込み待ち

		Quest_Clear_Start_e, //! バトルクリア時の移動アニメーションを作成
		Quest_Clear_End_e,   //! クエスト クリア時の移動アニメーションを作成

		HeroDieBefore_e,	//! 味方達が死ぬ前の演出

		HeroDie_e,			//! 味方が死んだ
		Revival_e,			//! プレイヤー復活
		FadeOutClear_e,		//! クエストクリア後のフェードアウト

		FadeOutGameOver_e,	//! クエスト失敗後のフェードアウト
		ScenarioText_e,		//! クエストのシナリオが始まった
		BossScenarioTextWait_e,	//!< ボス時シナリオスタートまでの待ち
        EndBattle_e,		//「もどる」などでEndSceneに戻ったあとの待ち.
        TutorialEndScenario_e, //! のちに消去： チュートリアルエンディング用演出
		TutorialExit_e,		//! のちに消去： チュートリアル中に抜けた場合の待ち

        ExitWithFadeWait_e,	//! フェードが終わって素直にExitする場合.
		Exit_e,				//! シーン遷移
		Abort_e,			//! もう何もできない.Bootに戻る.
		ToTitle_e,			//! 「タイトルへ」指示をうけ、フェードアウトを開始した。
		ToTitleWait_e,		//! フェードアウトが終わるのをまつ。

		ToQuest_e,			//! 「クエストへ」指示をうけ、フェードアウトを開始した。
		ToQuestWait_e,		//! クエストへに入るフェードアウトが終わるのをまつ。

		ResumeFadeInWait_e,

		EnemyPreemptiveAttack_e,//! 敵が先制攻撃を選んだ.

		BossScenarioAfterCountWait_e,	//!< ボス時ステージ開始のカウントダウンを次のTurnで開始する

		WiFiBattleResult_e,	//リザルト画面.

		WiFiBattleErrorExit_e,

		WiFiWatchMode_e,	// 観戦モード.

		WaitMultiPvPEndBattle_e,

        EscapeEnemy_e,      //!< モブ旅で敵が逃げ出した

		AsyncPhoton_e,		//!< Photonの同期待ち.ルームから出るなど.
		WaitPartyInit_e,	//!< PartyBuilderのProgressに合わせて、ゲームが進む

		WaitStageStart_e,	//!< ステージ番号付きのダイアログの表示を待つ
		WaitDialog_e,		//!< ダイアログを待つ
    }

	// 制御用スキル遷移用シグナル.
	public enum Signal
	{
		/// <summary>
		/// Passed to battle.SendSignal. QuestClear_e is sent when the final stage's enemies are
		/// gone, HeroLose_e when the party falls, and NextStart_e when counting resumes after a
		/// stage start.
		/// </summary>
		HeroWin_e,
		HeroLose_e,
		QuestClear_e,
		QuestFailure_e,
		NextStart_e,
	}

    /// <summary>
    /// Argument read by StartScene through getIO. A non-null resumeData selects the resume path,
    /// and param is then ignored in favour of resumeData.param.
    /// </summary>
    public class SceneParam
    {
        public QuestParam param;
        public BattleInfo.Data resumeData;

        public List<QuestDeckCheckViewCoop.FriendUserNameData> friendUserNameList;
        //!< クエスト開始時点でパーティにいるプレイヤー
        public int coopPlayerCountAtStart;
    }

    //========================パーティ========================

    //! 味方
    protected MonsterModel.TmpMonsterStatus[] mainHero;
    /// <summary>
    /// Rearguard statuses. They stay null when the deck has no rearguards, because
    /// LoadTeam_HeroFriend allocates this array only for a nonzero count. mainHero holds the
    /// leader, the vanguards and the friend.
    /// </summary>
    protected MonsterModel.TmpMonsterStatus[] subHero;
    /// <summary>
    /// Built from questParam.Reinforcements on a fresh start or taken from resumeData, and handed
    /// to battle in Loading.
    /// </summary>
    protected MonsterModel.TmpMonsterStatus[] reinforcementsHero;

    /// <summary>
    /// Zero-based index of the current stage. The final stage is reached when questParam.StageNum
    /// == stageCount + 1; with StageNum 3, the boss stage is stageCount 2. It is incremented in
    /// NextStageLoad_e and restored by SetLoadParam on resume.
    /// </summary>
    public int stageCount = 0;

    //========================オブジェクト========================

    //! 戦闘横オブジェクト
    protected BattleQuest battle;
    /// <summary>
    /// Puzzle board sub-scene. AwakeScene links it with battle in both directions before loading
    /// the board, and DestroyScene removes it and sets it to null, which DefaultCancel checks for.
    /// </summary>
    protected ObnerixMain sceneObjObnerixMain;
    protected GameObject nguiBase;

	//========================装備========================

	// 装備品を管理するクラス.
	protected MonsterEquipment equipment = new MonsterEquipment();

    //! ユーザ情報
    protected UserData.Info userInfo;
    /// <summary>
    /// Refreshed from questParam.QuestMonsterList by Loading and again at each NextStageLoad_e.
    /// </summary>
    protected QuestMonsterData tmpData;

    /// <summary>
    /// Non-null only when the scene was started from saved data. Its phase drives
    /// ResumeLookAndFeel, ResumeNextTurn and CreateResumeState, and its cp can be updated by
    /// endContinueSceneNotifyByInvalidCP.
    /// </summary>
    protected BattleInfo.Data resumeData;

    protected QuestParam questParam;
    /// <summary>
    /// nowStageId and nextStageId advance together in NextStageLoad_e: nowStageId takes
    /// nextStageId, and nextStageId is then looked up from the new current stage's NextStageId.
    /// </summary>
    protected string nowStageId = null;
    protected string nextStageId = null;
    //終了したときに再開する場所を指定するための情報, 基本的はnullでModeHomeに戻るだけでよい.
    protected ModeQuest.SceneArgument returnParam = null;

	//! ターン制御
    public Turn turn = Turn.Load_e;
    /// <summary>
    /// The turn that EndScenario switches to once the scenario playing in ScenarioText_e finishes.
    /// Every place that starts a scenario sets it before changing turn to ScenarioText_e.
    /// </summary>
    protected Turn ScenarioNextTurn = Turn.Load_e;
    /// <summary>
    /// Passed to ModeQuest as the result-menu parameter on a win. endBattleSceneNotify fills this
    /// same object later, after FadeOutClear_e has already handed it over.
    /// </summary>
    protected Result.Data battleResult = new Result.Data();

	//! コンティニューに必要なクリスタル数
	public int requireCrystalCountForContinue = 10;

	/// <summary>
	/// リーダースキルエナウンス、ここでエナウンスをかけます
	/// </summary>
	private LeaderSkillAnnounce leaderSkillLeader = null;
	private LeaderSkillAnnounce leaderSkillFriend = null;

    /// <summary>
    /// Last scenario text fetched with GetScenarioData, with ${COUNT} already replaced, and handed
    /// to battle.StartScenario.
    /// </summary>
    protected string scenarioData;

    /// <summary>
    /// True when resumeData exists and its phase is past LoadBefore_e. It chooses ResumeTeam over
    /// LoadTeam, the resume branch in LoadWait_e, and the saved counters in SetLoadParam.
    /// </summary>
    public bool isResumeBattle = false;
	/// <summary>
	/// Component added to this GameObject by SetLoadParam. It holds stage, party and user info, is
	/// refreshed each frame by updateBattleInfo, and builds the save data in
	/// CreateTemporarySaveData.
	/// </summary>
	protected BattleInfo battleInfo;
    //セーブする必要があるかどうか.
    protected BattleInfo.BattlePhase savePhase = BattleInfo.BattlePhase.EnterFalling_e;
    //次に再開する場所.
    protected BattleInfo.BattlePhase resumePhase = BattleInfo.BattlePhase.Stop_e;
    /// <summary>
    /// Set by SaveRegist and SaveForceRegist. SaveCheck clears it only when it actually writes, so
    /// a save blocked by the current state is retried on later frames.
    /// </summary>
    protected bool necessarySave = false;
	//! コンティニュー回数
	protected int continueCount = 0;
    //クリア回数.シナリオで利用.
    protected uint clearCount = 0;

    // HeroDieBeforeのTurnのTimeout用 .
	protected float waitDieTimeoutTimer = 0.0f;

	//! 敵バルーンのフェードイン予約フラグ.
	protected bool isReserveFadeInEnemyBalloon = false;

	/// <summary>
	/// Loaded in AwakeScene and passed both to the board load and to battle.LoadBattle.
	/// DestroyScene only drops the reference.
	/// </summary>
	protected UIAtlas obnerixAtlas = null;

	/// <summary>
	/// Static so that SetDebugBattleInfoFlag can request the condition dialog without an instance.
	/// UpdateDebugMode consumes the flag once, in debug mode only.
	/// </summary>
	private static bool debugBattleInfoFlag = false;

	/// <summary>
	/// Non-null while the debug condition dialog is open. UpdateScene skips whole frames during
	/// that time, and debugDialogDelegate clears it on close.
	/// </summary>
	private DialogBase debugDialog;

	//======================環境 From Board======================

	public QuestParam QuestParam { get { return questParam; } }

	//======================処理========================

	public Turn MainTurn { get { return turn; } set { turn = value; } }
    public int ContinueCount { get { return continueCount; } }

    /// <summary>
    /// The overridable Entry methods create the battle and board sub-scenes first, so both exist
    /// before the set calls cross-link them. The board load runs last, after the links and the
    /// atlas are in place.
    /// </summary>
    protected override void AwakeScene()
    {
        gameObject.layer = 9;
        EntryBattleScene();
        continueResetRetryParam(true);

        nguiBase = _guiMng.CreatePanel("ModeObnerixQuestBase", _uiSysRoot).gameObject;

		obnerixAtlas = _resMng.LoadAtlas("quest_pazzle");

		SoundManager.InitBattle();
		SoundManager.LoadPuzzleSE();

        EntryObnerixScene();
        sceneObjObnerixMain.setBattleQuest(battle);
        battle.setObnerixMain(sceneObjObnerixMain);
		sceneObjObnerixMain.setModeObnerixQuest(this);
		battle.setModeObnerixQuest(this);

		sceneObjObnerixMain.LoadObnerixMain(obnerixAtlas);
    }

    protected virtual void continueResetRetryParam(bool resume)
    {
        ContinueBattle.resetRetryParam(resume);
    }

    /// <summary>
    /// Hook for subclasses to adjust the quest parameters. StartScene passes both the fresh
    /// parameter and the resumed one through it.
    /// </summary>
    protected virtual QuestParam makeQuestParam(QuestParam baseQuestParam)
    {
        return baseQuestParam;
    }

    /// <summary>
    /// Picks the fresh or the resume source, then asks GetQuestScenario for this quest's scenario
    /// text and parks in LoadText_e. Loading only starts once EndSubSceneNotify sees that sub-scene
    /// end.
    /// </summary>
    protected override void StartScene()
    {
        var param = this.getIO<SceneParam>();
        if (param.resumeData != null)
        {
			//配置情報の更新
            resumeData = param.resumeData;
			questParam = makeQuestParam(resumeData.param);
			userInfo = resumeData.userInfo;

			this.setBlackFadeIn(0);

			//再開戦闘かを判定
			if(resumeData.phase == BattleInfo.BattlePhase.LoadBefore_e){
				// A save taken at LoadBefore_e loads like a fresh start, although questParam and
				// userInfo still come from the save.
				this.isResumeBattle = false;
			}
			else{
				this.isResumeBattle = true;
			}
        }
        else
        {
            questParam = makeQuestParam(param.param);
			userInfo = UserData.GetStatus();
        }

        //味方のスキル取得ボタンを表示できるかどうかのセット
        battle.setQuestParam(QuestParam);

		// The second argument is false here. The sub-scene's end is what moves turn on to Load_e.
		entrySubScene<GetQuestScenario>(
		new GetQuestScenario.GetParam(questParam.QuestId, false)
		);
		turn = Turn.LoadText_e;
    }

	/// <summary>
	/// Returns true so UpdateScene skips the whole frame while a debug dialog is open. Outside
	/// debug builds, or with debug commands disabled, it returns false before touching the flag.
	/// </summary>
	protected bool UpdateDebugMode()
	{
		if (!EnableDebugMode()) {
			return false;
		}

		if (debugBattleInfoFlag) {
			DebugShowConditionDialog();
			debugBattleInfoFlag = false;
		}

		if (isDebugDialogWait()) {
			return true;
		}

		return false;
	}

    /// <summary>
    /// Each frame runs three stages: the turn switch advances the quest flow, the battle-state
    /// switch reacts to what the battle reports, and then battleInfo is refreshed and a pending
    /// save is tried. The debug-mode return and the LoadText_e return skip all three stages, the
    /// save check included.
    /// </summary>
    protected override void UpdateScene()
    {
		if (UpdateDebugMode()) {
			return;
		}

        switch (turn)
        {
        case Turn.AsyncPhoton_e:
            AsyncPhoton();
            break;
		case Turn.LoadText_e:
			return;
        // Load_e and LoadingData each last a single frame. SetLoadParam fixes the stage ids and
        // counters, then Loading builds the party, starts the battle-loading coroutine and moves
        // on to LoadWait_e.
        case Turn.Load_e:
			//道中の敵情報確保.
			SetLoadParam();
			turn = Turn.LoadingData;
			break;
        case Turn.LoadingData:
			Loading();
			break;
        // This class does nothing in this turn; it stays here until other code changes turn.
        case Turn.WaitPartyInit_e:
            break;
		case Turn.LoadWait_e:
			// Polled every frame until the coroutine started in Loading reports the battle
			// initialised.
			if (battle.IsInit)
			{
                // Boss music plays when the loaded stage is the last one. A resume with StageNum 3
                // and stageCount 2 hears the boss track; stageCount 0 or 1 gets the event or
                // normal track, depending on the quest category.
                if (questParam.StageNum != stageCount + 1)
                {
					//BGMを再生
			        SoundManager.PlayBGM(questParam.Category == QuestCategory.Event_e ? SoundManager.BGMID.BattleEvent_e : SoundManager.BGMID.BattleNormal_e);
                }
                else
                {
                    SoundManager.PlayBGM(SoundManager.BGMID.BattleBoss_e);
                }

				// Runs before the resume branch, so battleInfo already has its models and user
				// data when the saved conditions are applied.
				CreateBattleInfo();

                //再開できる場所だった場合は直さない.
                if(isResumeBattle){
                    battle.SetResumeData(resumeData);
                    // SetCondition runs again after SetResumeData so that battleInfo picks up the
                    // hero and enemy conditions restored from the save.
                    SetCondition();

                    sceneObjObnerixMain.Load(resumeData.obnerixInfo);
                }
                else{
                    // 初回ロード時のみ乱数を初期化する。
                    RandomGenerator.Initialize();

                    //通常の開始は特に何もしない.
                    SaveRegist(BattleInfo.BattlePhase.FirstLoaded_e);
                }

                // A resume jumps to the turn that matches the saved phase. A fresh start always
                // checks for an opening scenario first.
                if (isResumeBattle) {
                    ResumeLookAndFeel(resumeData.phase);
                }
                else {
					turn = Turn.FirstScenarioCheck_e;
                }
			}
			break;

		// Type 2 selects the introduction scenario. Without one, the party plays its entrance at
		// once and QuestStart_e waits for the fade. With one, heroes and enemies are hidden and
		// IntroductionBefore_e plays the scenario first. Both paths start a one-second fade-in.
		case Turn.FirstScenarioCheck_e:// 冒頭のシナリオを流す
			//0フェーズのシナリオがあるかないかを確認する
			if(!IsScenarioData(questParam.QuestId, questParam.MissionId, this.nowStageId, 2)){
				//0フェーズのシナリオがないならゲームスタート演出
				battle.PlayMoveAnimWithPause();
				battle.ChangeHeroIdle();
				battle.ShowHeroShadow();
				this.turn = Turn.QuestStart_e;
			}else{
                //冒頭のシナリオが流れる際にはゲーム開始時の移動演出が始まる前に、イメージ像と影をけしてプレイヤーキャラクタの移動演出がきれいに見えるようにする
                //まず、キャラクタは表示しないようにしておく
				battle.PlayCameraAnim(1);
                battle.HideHero();
				battle.HideEnemy();
				this.turn = Turn.IntroductionBefore_e;
			}
			this.sceneSetFadeIn(1.0f);
			break;

		case Turn.IntroductionBefore_e://! 最初のシナリオまでの待ち
			//フェードをまつ
			if(this.sceneIsFadeEnd()){
                SetTouchScreenEffect(false);

				//この画面に切り替わったタイミングでフェードを解除しクエストクリア時の文字をPanelTopから見えるようにする
				sceneObjObnerixMain.SetBlackScreen(true);
                // When this scenario ends, EndScenario plays the move animation and continues in
                // QuestStart_e, which then checks separately for the stage-start scenario.
                scenarioData = GetScenarioData(questParam.QuestId, questParam.MissionId, nowStageId, 2);
				battle.StartScenario(scenarioData);
				this.ScenarioNextTurn = Turn.QuestStart_e;
				this.turn = Turn.ScenarioText_e;
				// Registering this phase lets a resume from here replay from FirstScenarioCheck_e,
				// as ResumeLookAndFeel does for ScenarioIntro_e.
				SaveRegist(BattleInfo.BattlePhase.ScenarioIntro_e);
			}
			break;

		//次のステージ.
		case Turn.NextStageLoad_e:
			// The stage ids advance before counting up. For stages A→B→C with now A and next B,
			// this gives now B and next C; the lookup uses the old nextStageId, which is the new
			// current stage.
			nowStageId = nextStageId;
			nextStageId = questParam.getStageInfo(nextStageId).NextStageId;
			battleInfo.StageID = nowStageId;
			battleInfo.NextStageID = nextStageId;
			Singleton<KPIManager>.GetInstance().SetValue("stageId",nowStageId);

			//モンスター情報
			tmpData = GetQuestMonsterData();

			// stageCount must be incremented before SetStageData and the time-limit setup read the
			// new stage.
			stageCount++;
			battle.SetStageData(stageCount);
            SetStageExtendInfo();//ステージのデータからの追加情報入力

			//次のクエストのロード開始
			battle.SendMessage("LoadNextQuest", stageCount);

			turn = Turn.NextStageLoadWait_e;
			break;

		//次のステージをロード待ち
		case Turn.NextStageLoadWait_e:
			// Once the next stage is initialised, its models are copied into battleInfo and the
			// phase is recorded as NextLoaded_e. SetLoadParam adds one to stageCount for that
			// phase, and ResumeLookAndFeel restarts at NextStart_e.
			if(battle.IsInit){
                SetBattleInfoMonster();

				//次のフェーズへ移動する.
				turn = Turn.NextStart_e;
                SaveRegist(BattleInfo.BattlePhase.NextLoaded_e);
			}
			break;

		case Turn.QuestStart_e: //・クエスト開始時の移動アニメーション作成待ち
			ProcessQuestStart();
			break;

		// Polled every frame. EndScenario runs only once, because it moves turn away from
		// ScenarioText_e.
		case Turn.ScenarioText_e:
			//シナリオ再生が終わっているか
			if(!battle.IsScenario()){
                EndScenario();
			}

			break;

		case Turn.QuestStartWait_e: //クエスト開始→Battle開始までの待ち
			// The battle starts only after the camera and model animations have ended and the
			// board reports IsDropEnableFalling. The mino area is set before the battle state is
			// reset to idle.
			if(battle.IsCameraAnimEnd() &&
               battle.IsModelsAnimEnd() &&
               sceneObjObnerixMain.IsDropEnableFalling) {
                SetMinoArea();
				//ステートの初期化.
				battle.ChangeStateIdle();
				battle.AttackCountStartAll(false);
				battle.BattleStart();

                turn = Turn.Battle_e;

                // Turn is set to Battle_e first because PreemptiveAI may replace it with
                // EnemyPreemptiveAttack_e. Passing false means the NextStart_e signal is not sent
                // at the first stage.
                this.PreemptiveAI(false);

				// クエスト開始演出終了時のイベント
				QuestStartFinishedEvent();
            }
			break;

			//次ステージ開始.
		case Turn.NextStart_e:
			{
				// Runs in a single frame. It resets the models and positions, then starts the boss
				// entrance for the final stage. The stage-start scenario (type 0) decides whether
				// the countdown starts now or after the scenario.
				battle.CountUpStep();
				battle.ChangeModelsIdle();
				battle.HideEnemyBalloon();
                battle.ObjectReposition();
                battle.ShowShadow();
				NextStart();

				//攻撃時のAI抽選を中断するためAI抽選をNextStart,QuestStart時にも行うように処理を修正.

				//最終ステージになったら.
                //ボスのエントランスに移動。
                battle.LotteryAiPreemptive();
                if (questParam.StageNum == stageCount + 1)
                {
                    battle.MovePerformanceStart();
                    battle.StartBossEmergence();
                    SoundManager.PlayBGM(SoundManager.BGMID.BattleBoss_e);
                    // Without a boss scenario, the countdown starts together with the entrance and
                    // NextStartWait_e waits for it. With one, the scenario is held back in
                    // BossScenarioTextWait_e until the entrance animations end.
                    if (!IsScenarioData(questParam.QuestId, questParam.MissionId, nowStageId, 0))
                    {
                        sceneObjObnerixMain.StartCountDown();
                        turn = Turn.NextStartWait_e;
                    }
                    else
                    {
                        //この画面に切り替わったタイミングでフェードを解除しクエストクリア時の文字をPanelTopから見えるようにする
                        sceneObjObnerixMain.SetBlackScreen(true);

                        //ボス時のシナリオは演出が終わった後にテクスチャとり込みをする
                        turn = Turn.BossScenarioTextWait_e;
                    }
                }
                else
                {
                    // 0フェーズのシナリオがない場合.
                    if (!IsScenarioData(questParam.QuestId, questParam.MissionId, nowStageId, 0))
                    {
                        battle.MovePerformanceStart();
                        sceneObjObnerixMain.StartCountDown();
                        turn = Turn.NextStartWait_e;
                    }
                        // まずはシナリオを再生.
                        // シナリオが終わったらNextStart_eを呼び出す.
                    else
                    {
                        scenarioData = GetScenarioData(questParam.QuestId, questParam.MissionId, nowStageId, 0);

                        //この画面に切り替わったタイミングでフェードを解除しクエストクリア時の文字をPanelTopから見えるようにする
                        sceneObjObnerixMain.SetBlackScreen(true);

                        battle.StartScenario(scenarioData);
						ScenarioNextTurn = Turn.NextStartWait_e;
						turn = Turn.ScenarioText_e;
						SaveRegist(BattleInfo.BattlePhase.ScenarioBefore_e);
                    }
                }
			}
            break;
        case Turn.BossScenarioTextWait_e: //ボス時シナリオスタートまでの待ち
			//フェードをまつ
			if(battle.IsCameraAnimEnd() && battle.IsModelsAnimEnd()){
                SetMinoArea();//ボスエントランスからシナリオに移動してきた時点でエリア確定にするので、ここでエリア作成
				
                scenarioData = GetScenarioData(questParam.QuestId, questParam.MissionId, nowStageId, 0);
                battle.ChangeStateIdle();

				battle.StartScenario(scenarioData);
				// After the boss scenario, EndScenario sends NextStart_e and goes straight to
				// Battle_e when no preemptive attack is pending. Otherwise it goes to
				// BossScenarioAfterCountWait_e.
				ScenarioNextTurn = Turn.BossScenarioAfterCountWait_e;
				turn = Turn.ScenarioText_e;
				SaveRegist(BattleInfo.BattlePhase.ScenarioBefore_e);
			}
			break;
		case Turn.NextStartWait_e:
			WaitNextStart();
			break;

		case Turn.Battle_e: //戦闘中
			//ヒーローの状態によってターンを制御.
			// ヒーローが死ぬまでの流れは勝利時と同じだが イベントが違うだけ
			break;

			//クエストクリア
            case Turn.Quest_Clear_Start_e:
				// Waits for the clear camera animation. Type 1 is the clear scenario; after it,
				// EndScenario shows the tips dialog itself instead of DoQuestEnd.
				if(!battle.IsPlayCameraAnim()){
                    // シナリオがある場合はシナリオ再生して, シナリオ終了時にクリア演出開始.
                    if (!IsScenarioData(questParam.QuestId, questParam.MissionId, nowStageId, 1))
                    {
                        DoQuestEnd();
                        // Clear_e is registered after DoQuestEnd. A resume at this phase reaches
                        // DoQuestClear through ResumeNextTurn.
                        SaveRegist(BattleInfo.BattlePhase.Clear_e);
					}
                    else
                    {
                        scenarioData = GetScenarioData(questParam.QuestId, questParam.MissionId, nowStageId, 1);
                        battle.StartScenario(scenarioData);
                        this.ScenarioNextTurn = Turn.Quest_Clear_End_e;
                        this.turn = Turn.ScenarioText_e;
						SaveRegist(BattleInfo.BattlePhase.ScenarioClear_e);
					}
				}
                break;

			//クエストクリア画面.
			case Turn.Quest_Clear_End_e:
				// Waits for the tips dialog; DialogOnClick's YES in this turn starts the fade to
				// FadeOutClear_e.
				break;

			//クエストクリア時のフェードアウト.
			case Turn.FadeOutClear_e:
				//フェードアウトが終わっているかどうか
				if(sceneIsFadeEnd())
				{
					//クエスト情報画面へ戻る.
					returnParam = new ModeQuest.SceneArgument();
					// The win goes back to ModeQuest's result menu, but only after QuestEndBattle
					// ends: endBattleSceneNotify then fills battleResult and switches to Exit_e,
					// which uses this returnParam.
					returnParam.awakeMenu = ModeQuest.MenuId.Result_e;
					returnParam.menuParam = battleResult;
					UserQuestData.QuestSelectAutoTransition = true;

					// KPIデータセット.(バトル結果=Win,totalHp,nowHp)
					Singleton<KPIManager>.GetInstance().SetValue("battleResult","Win");
					Singleton<KPIManager>.GetInstance().SetValue("totalHp",(int)battle.GetHeroTotalMaxHp());
					Singleton<KPIManager>.GetInstance().SetValue("nowHp",(int)battle.HeroHP);
					//終了処理をしてもどる.
					this.entryEndBattleScene(true);

					turn = Turn.EndBattle_e;
				}
				break;

            //! クエスト失敗時のフェードアウト.
            case Turn.FadeOutGameOver_e:
                //フェードアウトが終わっているかどうか
                if(sceneIsFadeEnd())
                {
                    ProcessLoseBattle();
                }
                break;

			// Returns to Battle_e once the battle is idle again and CheckUsePreemptiveAIInfo
			// reports nothing left to run.
			case Turn.EnemyPreemptiveAttack_e:
                if (battle.State == BattleQuest.Battle.Idle_e)
                {
                    if (!battle.CheckUsePreemptiveAIInfo())
                    {
                        turn = Turn.Battle_e;
                    }
                }
                break;

			// Reached when a boss scenario ends with a preemptive attack pending. Once pieces can
			// fall, counting restarts, and PreemptiveAI(true) sends NextStart_e and may switch to
			// EnemyPreemptiveAttack_e after turn is set here.
			case Turn.BossScenarioAfterCountWait_e:
				if (sceneObjObnerixMain.IsDropEnableFalling) {
					battle.AttackCountStartAll(false);
					battle.ClearAutoReleaseFlg();
					PreemptiveAI(true);
					turn = Turn.Battle_e;
				}
				break;

			// CheckStageStart is empty in this class, so this turn only moves on if a subclass or
			// other code changes it.
			case Turn.WaitStageStart_e:
				CheckStageStart();
				break;

			//戦後処理
			case Turn.EndBattle_e:
				//終了を待つ
				break;

			case Turn.ExitWithFadeWait_e:
				if(sceneIsFadeEnd()){
					ProcessExit("ModeQuest", returnParam);
				}
				break;

			//戻る
			case Turn.Exit_e:
				// Changes scene without a fade. This turn is reached only from
				// endBattleSceneNotify, after returnParam has been set for the outcome.
				ProcessExit("ModeQuest", returnParam);
				break;

			case Turn.Abort_e:
				ProcessExit("Boot");
				break;

			case Turn.ToTitle_e:
                this.sceneSetFadeOut(1.0f);
				turn = Turn.ToTitleWait_e;
				break;
			case Turn.ToTitleWait_e:
				if(this.sceneIsFadeEnd()){
					//ベースへ
					ProcessExit("Boot");
				}
				break;

			// After a resume fade-in, ResumeNextTurn picks the turn from the saved phase, and the
			// touch effect stays off during battle.
			case Turn.ResumeFadeInWait_e:
				if(sceneIsFadeEnd()){
					ResumeNextTurn();
                    SetTouchScreenEffect(false);
				}
				break;

			default:
				break;
        }

		// The die-wait timer builds up only over consecutive frames in HeroDieBefore_e; any frame
		// in another state resets it to zero.
		if (this.battle.State != BattleQuest.Battle.HeroDieBefore_e) {
			////////////////////////////Die前ループ警告のTimeOutInit.
			this.waitDieTimeoutTimer = 0.0f;
		}

		// Runs after the turn switch on every frame, whatever the turn, so states reported by the
		// battle are handled even during waits.
		switch(this.battle.State)
		{
		case BattleQuest.Battle.Idle_e:
       		ProcessBattleStateIdle();
			break;

		case BattleQuest.Battle.HeroDieBefore_e:	//味方死亡前の状態通知バトルの状態が変わった
            ProcessHeroDieBefore();
            break;

        case BattleQuest.Battle.HeroDie_e:
        case BattleQuest.Battle.HeroRevival_e:
			break;

		// Once the revival animations end, heroes and board are restored and turn goes back to
		// Battle_e.
		case BattleQuest.Battle.HeroRevivalWait_e:
			if(battle.IsCameraAnimEnd() && battle.IsModelsAnimEnd())
			{
				//モデルが復活しているので影をつける.
				battle.RevivalHeroContinue();

				sceneObjObnerixMain.RevivalContinue();

				//状態を戻す.
				turn = Turn.Battle_e;
			}
			break;

		case BattleQuest.Battle.Move_e:
			break;

		case BattleQuest.Battle.EnemyDieWait_e:
			break;

		case BattleQuest.Battle.Quest_Clear_e:
				break;

		// Polled every frame in this state. NextStageCheck does nothing while a next-stage load is
		// already running.
		case BattleQuest.Battle.VictoryEnd_e:
			NextStageCheck();
			break;

        default:
            break;
        }

		updateBattleInfo();

		// Runs last, so a SaveRegist made earlier in this frame can be written in the same frame
		// if SaveCheck's conditions allow.
		SaveCheck();
    }

	/// <summary>
	/// Copies the battle's live counters, HPs and stacks, plus the continue count, into battleInfo
	/// every frame, so the save data built later reflects the current frame.
	/// </summary>
	protected virtual void updateBattleInfo()
	{
		//battleInfoの更新.
		battleInfo.UpdateInfo(
			battle.State,
			battle.DState,
			battle.pazzleTurnCount,
			battle.battleTurnCount,
			battle.HeroHP,
			battle.AllEnemyHp,
			battle.StackMagni,
			battle.StackPTurn,
			battle.AttackTarget,
			continueCount);
	}

	/// <summary>
	/// Opens ContinueBattle with this battle id and the current cost; endContinueSceneNotify
	/// handles its end code.
	/// </summary>
	protected virtual void entryContinueScene()
	{
		entrySubScene<ContinueBattle>(new ContinueBattle.SceneParam(questParam.BattleId,requireCrystalCountForContinue));
	}

    /// <summary>
    /// Tears down what AwakeScene built: the UI panel, both sub-scenes and the puzzle sounds. It
    /// then turns the touch effect back on and releases the shared monster model and motion
    /// resources.
    /// </summary>
    protected override void DestroyScene()
    {
		if(nguiBase != null){
	        Destroy(nguiBase);
		}

        if (sceneObjObnerixMain != null)
        {
            removeSubScene(sceneObjObnerixMain);
            sceneObjObnerixMain = null;
        }
        if (battle != null)
        {
            removeSubScene(battle);
        }
        battle = null;

		if (obnerixAtlas != null) {
			obnerixAtlas = null;
		}
			
		SoundManager.ReleasePuzzleSE();
		SoundManager.QuitBattle();

        SetTouchScreenEffect(true);

		Singleton<MonsterObjectManager>.GetInstance().ReleaseResource();
		Singleton<MonsterMotionManager>.GetInstance().ReleaseResource();
    }

    /// <summary>
    /// Dispatches on the type of the sub-scene that ended. End-battle scenes first discard the
    /// battle saves and record the quest selection, then go through endBattleSceneNotify. Every
    /// ended scene is offered to endContinueSceneNotify, which only reacts to ContinueBattle. The
    /// mino purchase reopens the continue dialog, and the scenario fetch releases LoadText_e.
    /// </summary>
    protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
    {
        System.Type endSceneType = endScene.GetType();

        // QuestEndBattle is matched with is, so its subclasses count too; the other two types must
        // match exactly.
        if (endScene is QuestEndBattle || endSceneType == typeof(QuestEndPvPBattle) || endSceneType == typeof(QuestCoopQuestRecoveryStamina))
        {
			this.InitBackToQuestMode();

            endBattleSceneNotify(endScene, result);

			//予約したKPIのBattleデータの反映.
			Singleton<KPIManager>.GetInstance().EndReserveBattleData();

			//予約したKPIのパズル内容データの反映.
			Singleton<AchievementCountManager>.GetInstance().EndReservePazzleTechniqueInfo();
		}

        endContinueSceneNotify(endScene, result);

        if (endSceneType == typeof(BuyMinoFromContinue))
        {
			CreateContinueDialog();
        }

        if (endSceneType == typeof(GetQuestScenario))
        {
			turn = Turn.Load_e;
        }
    }

    /// <summary>
    /// A loss passes battle id 0 instead of the quest's battle id.
    /// </summary>
    protected virtual void entryEndBattleScene(bool isWin)
    {
        entrySubScene<QuestEndBattle>(new QuestEndBattle.Param(isWin ? questParam.BattleId : 0));
    }

    /// <summary>
    /// EndCode 0 means the end-battle scene completed. battleResult gets the quest data, plus the
    /// reward fields only when the sub-scene returned battleInfo, and Exit_e leaves with the
    /// returnParam set by FadeOutClear_e or ProcessLoseBattle. -2 returns to quest selection, -1
    /// aborts to Boot, and any other code leaves turn unchanged.
    /// </summary>
    protected virtual void endBattleSceneNotify(SceneBase endScene, EndResult result)
    {
        if (result.EndCode == 0)
        {
            var Result = result as QuestEndBattle.Result;
			// A code 0 whose result is not a QuestEndBattle.Result is logged and aborts to Boot.
			if(Result == null)
			{
				Debug.LogError("result instance is not QuestEndBattle ({0})", result);
				this.turn = Turn.Abort_e;
				return;
			}

            this.battleResult.oldStatus = userInfo;
            this.battleResult.quest = questParam.QuestInfo;
            this.battleResult.mission = questParam.MissionInfo;
            this.battleResult.helper = questParam.HelperInfo;

            if(Result.battleInfo != null){
                this.battleResult.isMaxFriend = Result.battleInfo.isMaxFriend;
                this.battleResult.newStatus = Result.battleInfo.status;
                this.battleResult.getExp = Result.battleInfo.getExp;
                this.battleResult.getMoney = Result.battleInfo.getMoney;
                this.battleResult.getPaidPoint = Result.battleInfo.getPaidPoint;
                this.battleResult.getMonsNum = Result.battleInfo.monsterNum;
                this.battleResult.getMonsList = Result.battleInfo.monsterList;
            }

            this.turn = Turn.Exit_e;
        }
        else if (result.EndCode == -2)
        {
            returnParam = new ModeQuest.SceneArgument();
            returnParam.awakeMenu = ModeQuest.MenuId.Quest_e;
            returnParam.menuParam = null;
            UserQuestData.QuestSelectAutoTransition = true;
            this.turn = Turn.Exit_e;
        }
        else if (result.EndCode == -1) //中断
        {
            this.turn = Turn.Abort_e;
        }
    }

    /// <summary>
    /// Acts only for ContinueBattle. Code 0 revives, 2 goes to the mino purchase, 3 takes a changed
    /// cost, and any other code shows the continue dialog again.
    /// </summary>
    protected virtual void endContinueSceneNotify(SceneBase endScene, EndResult result)
    {
        Type embScene = endScene.GetType();
        if (embScene == typeof(ContinueBattle))
        {
            //成功した場合
	        switch (result.EndCode)
	        {
			case 0:
		        endContinueSceneNotifyNormal();
		        break;

			case 2:
				endContinueSceneNotifyByMino();
				break;

			case 3:
				endContinueSceneNotifyByInvalidCP();
				break;

			default:
				this.CreateContinueDialog();
				break;
			}
		}
	}

    /// <summary>
    /// Revives the party and moves to Revival_e. It then refreshes userInfo from UserData and
    /// copies it into battleInfo, adjusts KPI, and registers a Revival_e save; SaveCheck clears the
    /// stored retry key once that save succeeds.
    /// </summary>
    protected virtual void endContinueSceneNotifyNormal()
    {
		battle.changeHeroRevival();
		this.turn = Turn.Revival_e;

		//サウンド再生
		SoundManager.PlayJingle(SoundManager.JingleID.continue_e);


		//ユーザ情報を更新
		userInfo = UserData.GetStatus();
		battleInfo.UserDataClone = userInfo;
        Singleton<KPIManager>.GetInstance().CountUp("resultOfContinue");
        //アベレージのデータを二重に使わないように打ち消しをいれる
        Singleton<KPIManager>.GetInstance().SetAvgAdjust(false);
        
		SaveRegist(BattleInfo.BattlePhase.Revival_e);
    }

	/// <summary>
	/// Called every frame in QuestStart_e and acts only after the fade ends. It shows the party,
	/// shadows and enemy aura, then branches on the stage-start scenario (type 0). Without one, the
	/// entrance, leader-skill announcement and countdown start and QuestStartWait_e waits for them.
	/// With one, the scenario plays first and EndScenario starts those effects. Either way the
	/// preemptive draw is made here.
	/// </summary>
	protected virtual void ProcessQuestStart(){
		// フェードアウトが終わっているかどうか
		if (sceneIsFadeEnd()) {
            battle.VisibleHero(false);
			battle.ShowHeroShadow();
			battle.ChangeModelsIdle();

			battle.HideEnemyBalloon();

			//敵のシャドウを表示し、アニメーションをスタート
			battle.ShowEnemyShadow();
			battle.ShowEnemyAura();

            // シナリオ演出をするか、通常のスタート
            if (!IsScenarioData(questParam.QuestId, questParam.MissionId, nowStageId, 0))
            {
                //ゲームスタート演出
                battle.MovePerformanceStart();
				sceneObjObnerixMain.StartLeaderSkillAnnounce();
				// 事前先制攻撃の抽選.
				battle.LotteryAiPreemptive();

                //ゲームスタート カウントダウン
                sceneObjObnerixMain.StartCountDown();
                turn = Turn.QuestStartWait_e;
            }
            else
            {
                scenarioData = GetScenarioData(questParam.QuestId, questParam.MissionId, nowStageId, 0);

				sceneObjObnerixMain.SetBlackScreen(true);

                battle.StartScenario(scenarioData);
                // 事前先制攻撃の抽選.
                battle.LotteryAiPreemptive();
                this.ScenarioNextTurn = Turn.QuestStartWait_e;
                this.turn = Turn.ScenarioText_e;
				SaveRegist(BattleInfo.BattlePhase.ScenarioBefore_e);
            }
            SetTouchScreenEffect(false);
        }
	}

	/// <summary>
	/// Checks for a win or a loss whenever the battle is idle. If the party is wiped but the last
	/// stage's enemies are also gone, the quest still counts as cleared; otherwise battle state and
	/// turn are forced to HeroDieBefore_e. With the party alive, gone enemies only signal a clear
	/// on the last stage, and earlier stages only enter enemy-die mode here.
	/// </summary>
	protected virtual void ProcessBattleStateIdle()
	{
		//ヒーローが死んでいるか
        //敵がいなくなったらクエストクリア～。
		//ボスがいるなら必ず勝利条件
		if(this.isReserveFadeInEnemyBalloon) {
            battle.FadeInEnemyBalloon();
			this.isReserveFadeInEnemyBalloon = false;
		}

		if (!battle.CheckHeroAliveOriginal())
		{
			//最終ステージ時敵が全滅していたら. (タイムアウトや触手, 仲間だけ死んだ場合は除外)
			if ( (!battle.CheckEnemyAliveOriginal()) && (questParam.StageNum == stageCount + 1) )
			{
				battle.SetEnemyDieMode();

				//MonsterLibraly追加チェック
				this.entryMonsterLibraly();

				battle.SendSignal(Signal.QuestClear_e);
			}
			else // 敵がフェードアウト中に味方が全滅する場合もあるので.
			{
				battle.state = BattleQuest.Battle.HeroDieBefore_e;
				turn = Turn.HeroDieBefore_e;
				battle.SendSignal(Signal.HeroLose_e);
			}
		}
		else if (!battle.CheckEnemyAliveOriginal()) //敵がやられた場合.
		{
			battle.SetEnemyDieMode();

			if (questParam.StageNum == stageCount + 1)
			{
				//MonsterLibraly追加チェック
				this.entryMonsterLibraly();

				battle.SendSignal(Signal.QuestClear_e);
			}
		}

	}

	/// <summary>
	/// Inside the timeout window it returns early while any hero is alive or the heroes are not
	/// idle. Past it, it logs and goes ahead. It then switches to HeroDie_e and offers a continue:
	/// with no stored retry key the continue dialog opens, otherwise ContinueBattle is entered
	/// directly. At 60 fps the window is about 600 frames.
	/// </summary>
	protected virtual void ProcessHeroDieBefore()
	{
		this.waitDieTimeoutTimer += Time.deltaTime;
		if (WAIT_DIE_TIME_OUT > this.waitDieTimeoutTimer) {
			if (battle.CheckHeroAlive()) {
				//まだ生存している.
				return;
			}
			if (!battle.CheckHeroIdle()) {
				//チェイン中でまだ倒れるタイミングじゃない.
				return;
			}
		}
		else {
			//10秒経ってもゲームがoverにならないのであきらめる.
			Debug.LogError ("HeroDieBefore Timeout");
		}
		this.waitDieTimeoutTimer = 0.0f;

		battle.state = BattleQuest.Battle.HeroDie_e;
		turn = Turn.HeroDie_e;

		//モデルが消えたらキャラクターは非表示にする
		battle.ChangeHeroDie();

		SystemData.StateInfo systemState = SystemData.State;
		// A null key and an empty key both count as having no stored retry.
		if (systemState._continueBattleKey == null || systemState._continueBattleKey == string.Empty) {
			CreateContinueDialog();
		} else {
			entryContinueScene();
		}

		//負けのジングル.
		SoundManager.PlayJingle(SoundManager.JingleID.lose_e,false);
	}

	/// <summary>
	/// Handles both retire and defeat, told apart by CheckHeroAliveOriginal. A wiped party passes a
	/// questLose_e transition with an attribute so the quest top can report the loss, and KPI
	/// records Lose. A retire with heroes alive records Retire and passes no transition. The stored
	/// retry key and count are cleared before the end-battle scene starts.
	/// </summary>
	protected virtual void ProcessLoseBattle()
	{
        QuestTop.TransitionParam trParam = null;

        //全滅で終わった場合は、クエストトップに戻ったときに全滅ポップアップが出せるように情報を渡す
        if (!battle.CheckHeroAliveOriginal()) {
            trParam = new QuestTop.TransitionParam();
			trParam.kind = QuestTop.TransitionParam.Kind.questLose_e;
			trParam.attr = battle.getAttributeFromQuestMaxHp();
        }

        returnParam = new ModeQuest.SceneArgument();
        returnParam.awakeMenu = ModeQuest.MenuId.Quest_e;
        returnParam.menuParam = trParam;
        UserQuestData.QuestSelectAutoTransition = true;
		//KPIの結果をセット(retire / lose)
        if(battle.CheckHeroAliveOriginal()){
			Singleton<KPIManager>.GetInstance().SetValue("battleResult","Retire");
        }else{
			Singleton<KPIManager>.GetInstance().SetValue("battleResult","Lose");
        }
		Singleton<KPIManager>.GetInstance().SetValue("totalHp",(int)battle.GetHeroTotalMaxHp());
		Singleton<KPIManager>.GetInstance().SetValue("nowHp",(int)battle.HeroHP);
		//リトライ用の格納データを削除しておく
		SystemData.StateInfo systemState = SystemData.State;
		systemState._continueBattleKey = string.Empty;
		systemState._continueBattleCount = 0;
		SystemData.State = systemState;
		this.entryEndBattleScene(false);
		turn = Turn.EndBattle_e;
	}

    /// <summary>
    /// The touch effect is turned back on before the scene change, matching DestroyScene.
    /// </summary>
    protected virtual void ProcessExit(string nextMenu, ModeQuest.SceneArgument param = null)
    {
        SetTouchScreenEffect(true);
        sceneChange(nextMenu, true, param);
    }

	/// <summary>
	/// BuyMinoFromContinue gets this scene. When it ends, EndSubSceneNotify reopens the continue
	/// dialog.
	/// </summary>
	protected void endContinueSceneNotifyByMino()
	{
		entrySubScene<BuyMinoFromContinue>(new BuyMinoFromContinue.SubParam(this));
	}

	/// <summary>
	/// Takes the new cost from ContinueBattle.changePoint and writes it into the resume data and
	/// BattleInfo. It registers a Lose_e save so a later resume sees the new cost, then asks again.
	/// </summary>
	protected void endContinueSceneNotifyByInvalidCP()
	{
		getContinueChangePoint();
		if (resumeData != null) {
			resumeData.cp = requireCrystalCountForContinue;
		}
		BattleInfo.ChangeContinuePoint(requireCrystalCountForContinue);
		SaveRegist(BattleInfo.BattlePhase.Lose_e);
		CreateContinueDialog();
	}

	protected virtual void getContinueChangePoint()
	{
		requireCrystalCountForContinue = ContinueBattle.changePoint;
	}

	protected virtual void EntryBattleScene()
	{
		battle = entrySubScene<BattleQuest>();
	}

	protected virtual void EntryObnerixScene()
	{
		sceneObjObnerixMain = entrySubScene<ObnerixMain>();
	}

	protected virtual string GenerateTips()
	{
		TipsGenerator generator = new TipsGenerator();
		generator.init();
		string tips = generator.GenerateTips(userInfo.level);
		return tips;
	}

	/// <summary>
	/// Copies the current clipped paid points into userInfo and forces a Lose_e save, even when
	/// Lose_e is already the registered phase.
	/// </summary>
	public void SaveContinuePoint()
	{
		userInfo.ClippedPaidPoint = UserData.info.ClippedPaidPoint;
		SaveForceRegist(BattleInfo.BattlePhase.Lose_e);
	}

    //! createContinueDialogに渡すかどうかはすべてこいつを使って制御する
	protected virtual void DialogOnClick(DialogBoxBase instance, string key, int buttonIdx)
	{
        // Shared by the continue and tips dialogs, so a button's effect depends on the current
        // turn. YES in HeroDie_e opens the retire question, in Quest_Clear_End_e it fades out
        // towards the clear result, and anywhere else it fades towards the game-over path. NO only
        // matters in HeroDie_e, where it opens ContinueBattle.
        int idx = buttonIdx;

        // 「はい」
		if (idx == (int)DialogOnClickButtonID.YES) {
			switch (turn) {
			case Turn.HeroDie_e:
				sceneDialogBoxRetireGameOver();
				break;
			case Turn.Quest_Clear_End_e:
				sceneSetFadeOut(1.0f);
				turn = Turn.FadeOutClear_e;
				break;
			case Turn.EscapeEnemy_e:
				sceneSetFadeOut(1.0f);
				turn = Turn.FadeOutGameOver_e;
				break;
			default:
		        sceneSetFadeOut(1.0f);
		        turn = Turn.FadeOutGameOver_e;
				break;
			}
		}

        // 「いいえ」
        if (idx == (int)DialogOnClickButtonID.NO) {
            switch (turn) {
            case Turn.HeroDie_e:
                entryContinueScene();
                break;
            default:
                break;
            }
        }
	}

	protected virtual void sceneDialogBoxRetireGameOver(){
		sceneDialogBox("doYouRetireWhenGameOver", DoYouRetireDelegate);
	}

	/// <summary>
	/// YES shows the continue dialog again. NO fades out, and FadeOutGameOver_e then calls
	/// ProcessLoseBattle.
	/// </summary>
	protected virtual void DoYouRetireDelegate(DialogBoxBase instance, string key, int buttonIdx)
	{
		if (buttonIdx == (int)DialogOnClickButtonID.YES) {

			//コンティニュー確認ダイアログを表示する
			CreateContinueDialog();
		}

		if (buttonIdx == (int)DialogOnClickButtonID.NO) {
			//モードホームに戻るフェードを開始
			sceneSetFadeOut(1.0f);
			turn = Turn.FadeOutGameOver_e;
		}
	}

	/// <summary>
	/// Only the leader and the friend get an announcement, as Main_e and Sub_e; every other post is
	/// ignored.
	/// </summary>
	protected virtual void SetLeaderSkillAnnounce(
		MonsterModel.PartyPost post,
		UserMonsterData.Info monster,
		int leaderSkillId)
	{
		switch (post) {
		case MonsterModel.PartyPost.Leader_e:
            sceneObjObnerixMain.SetLeaderSkillAnnounce(
				ObnerixMain.LeaderSkillAnnounceType.Main_e,
				monster, leaderSkillId);
			break;
		case MonsterModel.PartyPost.Friend_e:
            sceneObjObnerixMain.SetLeaderSkillAnnounce(
				ObnerixMain.LeaderSkillAnnounceType.Sub_e,
				monster, leaderSkillId);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Returns the leader skill of the first mainHero entry tagged Leader_e. It returns 0 when the
	/// party is not built yet or has no leader; null entries are skipped.
	/// </summary>
	private int GetLeaderSkillID(){
		int skillId = 0;
		if (mainHero == null) {
			return skillId;
		}
		foreach(MonsterModel.TmpMonsterStatus monster in mainHero){
			if(monster == null){
				continue;
			}
			if(monster.postTag == MonsterModel.PartyPost.Leader_e){
				skillId = monster.skillIdLeader;
				break;
			}
		}
		return skillId;
	}

	/// <summary>
	/// Same search as GetLeaderSkillID, for the Friend_e entry.
	/// </summary>
	protected virtual int GetFriendSkillID(){
		int skillId = 0;
		if (mainHero == null) {
			return skillId;
		}
		foreach(MonsterModel.TmpMonsterStatus monster in mainHero){
			if(monster == null){
				continue;
			}
			if(monster.postTag == MonsterModel.PartyPost.Friend_e){
				skillId = monster.skillIdLeader;
				break;
			}
		}
		return skillId;
	}

	protected virtual void LoadTeam()
	{
		//ヒーロ側読み込み
		LoadTeam_HeroFriend();
		//エネミー側読み込み
		LoadTeam_Enemy();
	}

	/// <summary>
	/// Makes two passes over the deck, indexed by party post. The first counts main members (leader
	/// and vanguards) and sub members (rearguards) to size the arrays. The second builds each
	/// status, adds equipment to deck mains and bonuses to everyone, and records KPI slots. The
	/// friend is appended last to mainHero, so a leader, two vanguards, one rearguard and a friend
	/// give mainHero length 4 with the friend at index 3, and subHero length 1.
	/// </summary>
	protected virtual void LoadTeam_HeroFriend()
	{
		//ユーザ状態を取得
		UserMonsterData.Info[] deck = questParam.DeckMonster;
		int deckMainNum = 0;
		int deckSubNum = 0;

		//人数カウント.
		for (int i = 0;
			(deck != null) && (i < deck.Length); i++) { 
			if(deck[i]!=null){
				switch(i){
				case (int)MonsterModel.PartyPost.Leader_e:
				case (int)MonsterModel.PartyPost.Vanguard1_e:
				case (int)MonsterModel.PartyPost.Vanguard2_e:
				case (int)MonsterModel.PartyPost.Vanguard3_e:
					deckMainNum++;
					break;					
				case (int)MonsterModel.PartyPost.Rearguard1_e:
				case (int)MonsterModel.PartyPost.Rearguard2_e:
				case (int)MonsterModel.PartyPost.Rearguard3_e:
				case (int)MonsterModel.PartyPost.Rearguard4_e:
					deckSubNum++;
					break;
				default:
					break;
				}
			}
		}


		//フレンドは1キャラなのでプラス
		if (null != questParam.FriendMonsterInfo) {
				deckMainNum++;
		}

		mainHero = new MonsterModel.TmpMonsterStatus[deckMainNum];

		//0以上の人数が入ってたら、人数だけ枠を作る
		if (deckSubNum != 0) {
			subHero = new MonsterModel.TmpMonsterStatus[deckSubNum];
		}


		int index = 0;
		int subIndex = 0;

		//パーティのメンバーモンスター数分だけ
		for (int i = 0;
			(deck != null) && (i < deck.Length); i++) { 
			if(deck[i]!=null){
			switch (i) {
			case (int)MonsterModel.PartyPost.Leader_e:
			case (int)MonsterModel.PartyPost.Vanguard1_e:
			case (int)MonsterModel.PartyPost.Vanguard2_e:
			case (int)MonsterModel.PartyPost.Vanguard3_e:

				//編成結果を取得する
				mainHero [index] = CreateHeroData (deck [i], i, false);

					SetLeaderSkillAnnounce ((MonsterModel.PartyPost)i, deck [i],
						mainHero[index].skillIdLeader);
					//KPIデータ.
					Singleton<KPIManager>.GetInstance().SetMainSlot(i,
													(int)mainHero[index].id,
													deck[i].level,
													(int)mainHero[index].skillLvUse,
													mainHero[index].skillIdUse,mainHero[index].skillIdLeader,
													(int)mainHero[index].maxHp,
													(int)mainHero[index].attack,
													(int)mainHero[index].defense);

				// Equipment is looked up by index, the member's position in mainHero. The friend
				// and the reinforcements get no equipment.
				EquipmentStatusUpdateMain(mainHero[index], index);
					BonusMonsterStatusUpdateMain(mainHero[index]);

				index++;
				break;

			case (int)MonsterModel.PartyPost.Rearguard1_e:
			case (int)MonsterModel.PartyPost.Rearguard2_e:
			case (int)MonsterModel.PartyPost.Rearguard3_e:
			case (int)MonsterModel.PartyPost.Rearguard4_e:

				//サブは配列
				subHero [subIndex] = CreateHeroData (deck [i], i, true);
				//KPIデータ.
					Singleton<KPIManager>.GetInstance().SetSubSlot(i-4,//0オリジン.
													(int)subHero[subIndex].id,
													deck[i].level,
													(int)subHero[subIndex].skillLvUse,
													subHero[subIndex].skillIdUse,
													-1,
													(int)deck[i].getMainHP(0.0f),//サブなのでフルHP.
													(int)deck[i].getMainAttack(0.0f),
													(int)deck[i].getMainDefence(0.0f) );
					BonusMonsterStatusUpdateSub(subHero[subIndex]);

				subIndex++;
				break;

			default:
				break;
				}
			}
		}
		//フレンドのモデル配置
		//フレンドが選ばれていたら
		if (null != questParam.FriendMonsterInfo) {
			//モンスターに関するデータを取得
			mainHero [index] = CreateHeroData (questParam.FriendMonsterInfo, MonsterModel.PartyPost.Friend_e, false);
			SetLeaderSkillAnnounce (MonsterModel.PartyPost.Friend_e, questParam.FriendMonsterInfo,
						mainHero[index].skillIdLeader);

			//KPIデータ.
			Singleton<KPIManager>.GetInstance().SetMainSlot(index,
                                            (int)mainHero[index].id,
                                            questParam.FriendMonsterInfo.level,
											(int)mainHero[index].skillLvUse,
											mainHero[index].skillIdUse,mainHero[index].skillIdLeader,
											(int)mainHero[index].maxHp,
											(int)mainHero[index].attack,
											(int)mainHero[index].defense);
			
			BonusMonsterStatusUpdateMain(mainHero[index]);

			
		}

        // Each reinforcement is built from its entry's leader, with the loop index as its post. It
        // gets bonuses but no equipment, and no more than REINFORCEMENTS_HERO_MAX entries are
        // built.
        if (questParam.ReinforcementsCount > 0)
        {
            reinforcementsHero = new MonsterModel.TmpMonsterStatus[questParam.ReinforcementsCount];
            for (int i = 0; i < questParam.ReinforcementsCount && i < REINFORCEMENTS_HERO_MAX; ++i)
            {
                reinforcementsHero[i] = CreateHeroData(questParam.Reinforcements[i].leader, i, false);
				BonusMonsterStatusUpdateMain(reinforcementsHero[i]);
            }
        }



	}

	protected virtual void LoadTeam_Enemy(){
		//エネミーのload 現時点ではロード中にモンスターデータは変更されないため
		//データのロードは行わず、ローディング中は最低限のステータス設定だけを行っている
	}

	/// <summary>
	/// Restores the party from resumeData without applying equipment or bonuses here. Each main
	/// hero's hp is set to original. Non-friend members get a fresh UserMonsterData.Info filled
	/// from master data so the leader-skill announcements can be rebuilt, and empty model ids are
	/// filled in from master data.
	/// </summary>
	public virtual void ResumeTeam()
	{
		//Bottomで切り出して渡したので設定するだけ.
		mainHero = resumeData.hero;
		subHero = resumeData.subHero;
        reinforcementsHero = resumeData.reinforcementsHero;
		
		for (int i = 0; i < mainHero.Length; i++) {
			//HPを現在のHP値から.
			mainHero [i].hp = mainHero [i].original;
			UserMonsterData.Info monster;

			//フレンドかどうか.
			if (MonsterModel.PartyPost.Friend_e == mainHero [i].postTag) {
				monster = questParam.FriendMonsterInfo;
			} else {
				monster = new UserMonsterData.Info ();
				monster.monsterId = mainHero [i].id;
				monster.mstData = MonsterData.GetMonster (monster.monsterId);
				monster.skillIdLeader = mainHero [i].skillIdLeader;
			}
			SetLeaderSkillAnnounce (mainHero [i].postTag, monster, mainHero[i].skillIdLeader);

			//モデルID作成.
			if (string.IsNullOrEmpty (mainHero [i].modelID)) {
				mainHero [i].modelID = GetSafetyModelId (mainHero [i].id);
			}
		}

        if (reinforcementsHero != null)
        {
            for (int i = 0; i < reinforcementsHero.Length; ++i)
            {
                //モデルID作成.
                if (string.IsNullOrEmpty(reinforcementsHero[i].modelID))
                {
                    reinforcementsHero[i].modelID = GetSafetyModelId(reinforcementsHero[i].id);
                }
            }
        }
    }


	/// <summary>
	/// Falls back to the literal "empty" when the id is not in master data.
	/// </summary>
	private string GetSafetyModelId(uint id){
		MonsterData.Info info = MonsterData.GetMonster (id);
		if (null == info) {
			return "empty";
		}
		return info.modelId;
	}

	/// <summary>
	/// Converts the deck index to a PartyPost through Utility.ToEnum and forwards to the main
	/// overload.
	/// </summary>
	private MonsterModel.TmpMonsterStatus CreateHeroData(UserMonsterData.Info info,int index,bool isSub)
	{
		return CreateHeroData(info, (MonsterModel.PartyPost)(int)ObneRix.Utility.ToEnum(index, typeof(MonsterModel.PartyPost)), isSub);
	}

	/// <summary>
	/// 装備の設定.
	/// </summary>
	/// <param name="status">Status.</param>
	private void EquipmentStatusUpdateMain(MonsterModel.TmpMonsterStatus status, int index)
	{
		EquipmentStatusUpdateMain(equipment, status, index);
	}

	/// <summary>
	/// 装備の設定.
	/// </summary>
	protected void EquipmentStatusUpdateMain(MonsterEquipment equip, MonsterModel.TmpMonsterStatus status, int index)
	{
		// 装備での加算(攻撃力).
		status.attack += equip.GetAttackEffectAt(index);

		// 装備での加算(防御力).
		status.defense += equip.GetDefenseEffectAt(index);

		// 装備での加算(HP).
		uint equipHp = equip.GetHPEffectAt(index);
		// Equipment HP is added to mstMaxHp, maxHp, hp and original alike, so a 1000 HP member
		// with +200 reads 1200 in each.
		status.mstMaxHp += equipHp;
		status.maxHp += equipHp;
		status.hp += equipHp;

		//リザルトの問題からmsterHpを変えると装備系のHpが減っていく不具合を解消
		status.original += equipHp;


		//スキル ためるスピードを早くする装備の計算.
		float dropSkill = equip.GetSkillDropEffectAt(index);

		//メインの場合のみ計算するようにする.
		if (dropSkill > 0.0f) {
			// A skill-charge bonus applies only when isSkillTimeMax() holds. It passes the skill's
			// firstTurn, or -1 when the skill is not found.
			if (status.isSkillTimeMax ()) {
				/////////////スキル効果で最初からスキルがたまっている場合は再設定.
				var skillInfo = SkillData.GetSkill(status.skillIdUse);
				var firstTurn = skillInfo == null ? -1 :skillInfo.firstTurn;
				status.addSkillTimeMax (-dropSkill, true,firstTurn);
			}
		}
	}


	/// <summary>
	/// The quest bonus is applied first, then the event bonus for point events, so both rates
	/// multiply. Attack 1000 with a quest MAIN_ATK of 1.5 and an event MAIN_ATK of 2.0 ends at
	/// 3000.
	/// </summary>
	protected virtual void BonusMonsterStatusUpdateMain(MonsterModel.TmpMonsterStatus status)
	{
		QuestBonusMonsterStatusUpdateCommon(status, "MAIN_");

        if (questParam.IsPointEvent)
        {
            EventBonusMonsterStatusUpdateCommon(status, "MAIN_");
        }
	}

	protected virtual void BonusMonsterStatusUpdateSub(MonsterModel.TmpMonsterStatus status)
	{
		QuestBonusMonsterStatusUpdateCommon(status, "SUB_");

		if (questParam.IsPointEvent)
		{
			EventBonusMonsterStatusUpdateCommon(status, "SUB_");
		}
	}

	/// <summary>
	/// Looks up per-monster rates under keyPrefix plus ATK, DEF or HP; a missing monster,
	/// dictionary or key leaves the stat unchanged. Each product is cast back to uint, which drops
	/// the fraction: attack 999 at rate 1.1 becomes 1098. An HP rate scales all four HP fields
	/// together.
	/// </summary>
	protected void QuestBonusMonsterStatusUpdateCommon(MonsterModel.TmpMonsterStatus status, string keyPrefix)
	{
		QuestMonsterBonusData.Info bonus = QuestMonsterBonusData.GetMonsterBonusData(status.id);
		if (bonus == null)
		{
			return;
		}

		if (bonus.battleStatusRateDict == null)
		{
			return;
		}

		float rate = 1.0f;
		string key = null;

		key = keyPrefix + "ATK";
		if (bonus.battleStatusRateDict.TryGetValue(key, out rate))
		{
			status.attack = (uint)(status.attack * rate);
		}

		key = keyPrefix + "DEF";
		if (bonus.battleStatusRateDict.TryGetValue(key, out rate))
		{
			status.defense = (uint)(status.defense * rate);
		}

		key = keyPrefix + "HP";
		if (bonus.battleStatusRateDict.TryGetValue(key, out rate))
		{
			status.mstMaxHp = (uint)(status.mstMaxHp * rate);
			status.maxHp = (uint)(status.maxHp * rate);
			status.hp = (uint)(status.hp * rate);
			status.original = (uint)(status.original * rate);
		}
	}

	/// <summary>
	/// Same rules as QuestBonusMonsterStatusUpdateCommon, but the rates come from
	/// EventMonsterBonusData.
	/// </summary>
	protected void EventBonusMonsterStatusUpdateCommon(MonsterModel.TmpMonsterStatus status, string keyPrefix)
	{
		EventMonsterBonusData.Info bonus = EventMonsterBonusData.GetMonsterBonusData(status.id);
		if (bonus == null)
		{
			return;
		}

		if (bonus.battleStatusRateDict == null)
		{
			return;
		}

		float rate = 1.0f;
		string key = null;
		
		key = keyPrefix + "ATK";
		if (bonus.battleStatusRateDict.TryGetValue(key, out rate))
		{
			status.attack = (uint)(status.attack * rate);
		}

		key = keyPrefix + "DEF";
		if (bonus.battleStatusRateDict.TryGetValue(key, out rate))
		{
			status.defense = (uint)(status.defense * rate);
		}

		key = keyPrefix + "HP";
		if (bonus.battleStatusRateDict.TryGetValue(key, out rate))
		{
			status.mstMaxHp = (uint)(status.mstMaxHp * rate);
			status.maxHp = (uint)(status.maxHp * rate);
			status.hp = (uint)(status.hp * rate);
			status.original = (uint)(status.original * rate);
		}
	}

	/// <summary>
	/// This and the two enemy hooks below are empty in this class; a subclass can apply equipment
	/// and bonuses to enemies through them.
	/// </summary>
	public virtual void InitEnemyEquipment(QuestMonsterData.StageInfoBase stageInfo){

	}

	public virtual void EquipmentStatusUpdateEnemy(MonsterModel.TmpMonsterStatus status, int index){

	}

	public virtual void BonusMonsterStatusUpdateEnemy(MonsterModel.TmpMonsterStatus status)
	{

	}

	//! スキルボタンのためにスキルが使用可能になるまでのTurn数を取得
	public static float CalcSkillTimeMax(SkillData.Info skillInfo, uint skillLvUse) {
		//スキルID もしくは スキルのTurnが0の場合は-1
		float skillTurn;
		// Returns -1 for a missing skill or a zero turn. Otherwise each skill level above 1 takes
		// one turn off, with a floor of 1: turn 8 at level 3 gives 6, and at level 10 gives 1.
		if (skillInfo != null && skillInfo.turn != 0) {
			skillTurn = skillInfo.turn;
		}
		else {
			return -1;
		}
		//skilllvが最大の場合-1する
		skillTurn -= (skillLvUse - 1);

		if (skillTurn <= 0)
			skillTurn = 1;

		return skillTurn;
	}

	/// <summary>
	/// 戦闘HP、攻撃力の確定処理を行う
	/// </summary>
	protected virtual MonsterModel.TmpMonsterStatus CreateHeroData(UserMonsterData.Info info, MonsterModel.PartyPost group, bool isSub)
	{
		MonsterModel.TmpMonsterStatus ret = new MonsterModel.TmpMonsterStatus();

		var skill = SkillData.GetSkill(info.SkillUseID);

		//現状ではモンスター図鑑に対応するモンスターが無いので、ゾンビが編成されたものを置き換える.
		if (!MonsterData.ContainsMonster(info.monsterId) || !MonsterData.ContainsMonster(info.mstData.monsterId))
		{
			info.mstData.initDummy();
			info.monsterId = info.mstData.monsterId;
			info.attack = info.mstData.getAttackPoint(1);
			info.defense = info.mstData.getDefensePoint(1);
			info.hp = info.mstData.getHitPoint(1);
		}

		ret.id = info.monsterId;
		ret.modelID = info.mstData.modelId;
		// Main and sub members use different stat formulas (getMain* against getSub*), and the HP
		// result seeds all four HP fields.
		ret.mstMaxHp = isSub == false ? info.getMainHP(0.0f) : info.getSubHP(0.0f);
		ret.maxHp = ret.mstMaxHp;
		ret.hp = ret.mstMaxHp;
		ret.original = ret.mstMaxHp;
		ret.attack = isSub == false ? info.getMainAttack(0.0f) : info.getSubAttack(0.0f);
		ret.defense = isSub == false ? info.getMainDefence(0.0f) : info.getSubDefence(0.0f);
		ret.attackTime = 9999;
		ret.attr = info.mstData.attribute;
		// Skill ids that are zero or below are stored as 0 through the CheckEneble checks, and a
		// zero use skill sets the skill time to -1.
		ret.skillIdLeader = CheckEnebleHeroLeaderSkill(info.SkillIdLeader)? info.SkillIdLeader : 0;
		ret.skillIdUse = CheckEnebleHeroSkill(info.SkillUseID)? info.SkillUseID : 0;
		ret.skillLvUse = info.skillLvUse;
		if (ret.skillIdUse != 0) {
			if (skill != null) {
				ret.setSkillTimeMax (CalcSkillTimeMax (skill, ret.skillLvUse),true, skill.firstTurn);
			} else {
				ret.setSkillTimeMax (CalcSkillTimeMax (skill, ret.skillLvUse),true,-1);
			}
		} else {
			ret.setSkillTimeMax (-1.0f,true,-1);
		}

		ret.scale = info.mstData.scale;
		ret.postTag = group;
		ret.countType = 0;
		// The four type slots are filled only when monsterType has room for them.
		if (ret.monsterType.Length >= 4) {
			ret.monsterType [0] = info.mstData.type1;
			ret.monsterType [1] = info.mstData.type2;
			ret.monsterType [2] = info.mstData.type3;
			ret.monsterType [3] = info.mstData.invisibleType1;
		}

		//特性の設定.
		ret.passiveSkillIdList = info.mstData.skillIdPassiveList;

        ret.arousal = info.arousal;
        ret.arousalMax = info.mstData.arousalMax;

		return ret;
	}

	/// <summary>
	/// Any positive id counts as enabled; subclasses can narrow this, as SetTimeLimit also relies
	/// on it.
	/// </summary>
	protected virtual bool CheckEnebleHeroLeaderSkill(int skillId)
	{
		if (skillId <= 0) {
			return false;
		}
		return true;
	}

	protected virtual bool CheckEnebleHeroSkill(int skillId)
	{
		if (skillId <= 0) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Called from outside to leave Revival_e once the revival has finished.
	/// </summary>
	public void heroRevivalEnd()
	{
		turn = Turn.Battle_e;
	}

    /// <summary>
    /// True during any of the next-stage turns. NextStageCheck uses it so that polling in
    /// VictoryEnd_e does not start a second load.
    /// </summary>
    protected bool IsNextLoad()
    {
        switch (turn)
        {
            default:
                return false;

            case Turn.NextStageLoad_e:
            case Turn.NextStageServerWait_e:
            case Turn.NextStageLoadWait_e:
                return true;
        }
    }

	public virtual bool IsTutorial()
	{
		return false;
	}

    //キャラクタはtetrisMainで管理されているので、ターンの変更だけ行えばよい。
    protected virtual void EndScenario()
    {
        // 元に戻しとく. ターン戻します.
        switch (ScenarioNextTurn)
        {
		// Starts whatever the scenario held back, chosen by ScenarioNextTurn, then switches turn
		// to it. For BossScenarioAfterCountWait_e with no preemptive attack pending, it resumes
		// counting and targets Battle_e directly. For Quest_Clear_End_e it shows the tips dialog
		// and puts the battle into Quest_Clear_e.
		case Turn.QuestStart_e:
			battle.PlayMoveAnimWithPause();
			break;
		case Turn.QuestStartWait_e:
			// ゲームスタート演出
			battle.MovePerformanceStart();
			sceneObjObnerixMain.StartLeaderSkillAnnounce();

			// ゲームスタート カウントダウン
			sceneObjObnerixMain.StartCountDown();
			break;

        case Turn.NextStartWait_e:
            // ゲームスタート演出
            battle.MovePerformanceStart();
            sceneObjObnerixMain.StartCountDown();
			break;

        case Turn.BossScenarioAfterCountWait_e:
			if (!battle.CheckUsePreemptiveAIInfo()) {
				battle.AttackCountStartAll(false);
				battle.SendSignal(Signal.NextStart_e);
				ScenarioNextTurn = Turn.Battle_e;
			}

			//ゲームスタート演出
			sceneObjObnerixMain.StartCountDown();
			break;

        case Turn.NextStageLoad_e:
            break;
        //クエストクリア演出などが入る.
            case Turn.Quest_Clear_End_e:
                // The dialog's background sprite is switched off after creation; DialogOnClick's
                // YES in Quest_Clear_End_e then starts the clear fade-out.
                string str = GenerateTips();
                DialogBase dialog = sceneDialogBox("Tips", DialogOnClick, null, str);
                ((UISprite)dialog.transform.Find("background").GetComponent<UISprite>()).enabled = false;

				battle.State = BattleQuest.Battle.Quest_Clear_e;

			break;
        }

		this.turn = ScenarioNextTurn;
    }

    /// <summary>
    /// Public way to retire, with the same fade as DialogOnClick's default. ProcessLoseBattle
    /// follows once the fade ends and records Retire while heroes are alive.
    /// </summary>
    public virtual void RequestRetire()
    {
		sceneSetFadeOut(1.0f);
        turn = Turn.FadeOutGameOver_e;
    }

    protected QuestMonsterData GetQuestMonsterData()
    {
        QuestMonsterData retData = null;

        retData = questParam.QuestMonsterList;

        return retData;
    }

    /// <summary>
    /// シナリオのkeyを作成する
    /// </summary>
    /// <returns>The scenario data key.</returns>
    /// <param name="questId">Quest identifier.</param>
    /// <param name="missionId">Mission identifier.</param>
    /// <param name="stageId">Stage identifier.</param>
    /// <param name="type">
    /// 0(Scenario)
    /// 1(ScenarioClear)
    /// 2(Introduction)
    /// </param>
    /// <param name="missionClearCount">クリア回数</param>
    private string GetScenarioDataKey(string questId, string missionId, string stageId, int type, uint missionClearCount)
    {
        //"${COUNT}/${CLEAR}" を参照
        {
            // First choice is a -Ref entry, whose text CommonUtility.GetQuestLocalizedRefInfo
            // reads against the clear count. The parsed result can name another key outright, or
            // replace the count used below with maxClearCount, which becomes 0 when it is null.
            var key = string.Format("{0}-{1}-{2}-{3}-Ref", questId, missionId, stageId, type);
            if (LocalizedData.ContainsText(LocalizedData.Category.QuestScenario, key))
            {
                uint? maxClearCount;
                string refKey;
                var result = CommonUtility.GetQuestLocalizedRefInfo(LocalizedData.GetText(LocalizedData.Category.QuestScenario,key), missionClearCount, out maxClearCount, out refKey);
                if (result)
                {
                    if (refKey != null)
                    {
                        return refKey;
                    }
                    //クリア回数のキーをmaxClearCountの値に変更
                    missionClearCount = maxClearCount ?? 0;
                }
            }
        }
        
        // ${COUNT}が付いていればそのシナリオを再生
        {
            // Second choice is a key ending in the clear count. Quest Q, mission M, stage S, type
            // 0 after 2 clears gives Q-M-S-0-2.
            var key = string.Format("{0}-{1}-{2}-{3}-{4}", questId, missionId, stageId, type, missionClearCount);
            if (LocalizedData.ContainsText(LocalizedData.Category.QuestScenario, key))
            {
                return key;
            }
        }
        
        // ${CLEAR}が付いていてクリア回数が1回以上ならclearのシナリオを再生
        if (0 < missionClearCount)
        {
            // Third choice, tried only after at least one clear, is the -Clear variant.
            var key = string.Format("{0}-{1}-{2}-{3}-Clear", questId, missionId, stageId, type);
            if (LocalizedData.ContainsText(LocalizedData.Category.QuestScenario, key))
            {
                return key;
            }
        }

        // Last comes the plain key, returned even when it has no text; IsScenarioData then reports
        // false for it.
        return string.Format("{0}-{1}-{2}-{3}", questId, missionId, stageId, type);
    }

    /// <summary>
    /// Replaces ${COUNT} with the clearCount field, not the possibly capped count used to choose
    /// the key.
    /// </summary>
    private string ReplaceScenario(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        return text.Replace("${COUNT}", clearCount.ToString());
    }

    protected string GetScenarioData(string questId, string missionId, string stageId, int type)
    {
        return ReplaceScenario(LocalizedData.GetText(LocalizedData.Category.QuestScenario, GetScenarioDataKey(questId, missionId, stageId, type, clearCount)));
    }

    /// <summary>
    /// Resolves the key exactly as GetScenarioData does, so the two agree on whether a scenario
    /// plays and which one.
    /// </summary>
    protected bool IsScenarioData(string questId, string missionId, string stageId, int type)
    {
        return LocalizedData.ContainsText(LocalizedData.Category.QuestScenario, GetScenarioDataKey(questId, missionId, stageId, type, clearCount));
    }

    //コンティニュー確認ダイヤログを作成する関数
    //コンティニュー用に呼ぶ前に必ずサウンドを切ること！
    protected virtual void CreateContinueDialog(bool reset = true)
    {
        // Shows the required count next to the user's clipped paid points. Both buttons go to
        // DialogOnClick, which acts on the current turn.
        uint clipCount = userInfo.ClippedPaidPoint;
		sceneDialogBox("doYouContinueWithRequireCountWithCurrentCount",DialogOnClick,null,requireCrystalCountForContinue.ToString(), clipCount.ToString());
    }

    /// <summary>
    /// Registers with KPI the id of every stage index from 0 to StageNum - 1 that has stage info.
    /// Only a fresh start calls this.
    /// </summary>
    private void SetStageIdList()
    {
        for (int i = 0; i < questParam.StageNum; ++i)
        {
            if (questParam.getStageInfo(i) != null)
            {
            Singleton<KPIManager>.GetInstance().AddStageId(questParam.getStageInfo(i).StageId);
            }
        }
    }

    protected virtual void SetStageExtendInfo()
    {
        SetTimeLimit();
    }

    /// <summary>
    /// A positive BattleTimeLimit turns timer mode on, and zero or less leaves it off. The limit is
    /// then extended by effectRandom1 of each MaxBattleTimeUp_e skill nested under the leader's and
    /// the friend's leader skills: limit 60 with one such skill of 10 gives 70.
    /// </summary>
    protected void SetTimeLimit()
    {
        float limitSec = questParam.getStageInfo(nowStageId).BattleTimeLimit;

		bool timeLimit = (limitSec > 0f);
		sceneObjObnerixMain.SetTimerMode(timeLimit);

        if(timeLimit)
		{
			SkillData.Info nestSkillInfo;
			List<SkillData.Info> skillInfoList;

			//仲間のスキル時間加算計算用.
			nestSkillInfo = SkillData.GetSkill(GetLeaderSkillID());
            skillInfoList = battle.getNestSkillList(nestSkillInfo);
			if (skillInfoList != null) {
				foreach (var s in skillInfoList) {
					if (!this.CheckEnebleHeroLeaderSkill (s.skillId)) {
						continue;
					}
					if (s != null) {
						if (s.effectType1 == (int)SkillData.SkillType.MaxBattleTimeUp_e) {
							limitSec += s.effectRandom1;
						}
					}
				}
			}

			nestSkillInfo = SkillData.GetSkill(GetFriendSkillID());
			skillInfoList = battle.getNestSkillList(nestSkillInfo);
			if (skillInfoList != null) {
				foreach (var s in skillInfoList) {
					if (!this.CheckEnebleHeroLeaderSkill (s.skillId)) {
						continue;
					}
					if (s != null) {
						if (s.effectType1 == (int)SkillData.SkillType.MaxBattleTimeUp_e) {
							limitSec += s.effectRandom1;
						}
					}
				}
			}



            sceneObjObnerixMain.setMaxBattleTimer(limitSec);
        }
    }

    /// <summary>
    /// Hands the current stage's mino area and reset flag to the board. It runs as each stage's
    /// battle begins, and before a boss scenario plays.
    /// </summary>
    protected void SetMinoArea()
    {
		sceneObjObnerixMain.SetMinoData(questParam.getStageInfo(nowStageId).MinoAreaData, questParam.getStageInfo(nowStageId).ResetMinoArea);
    }

    /// <summary>
    /// Adds the BattleInfo component and fixes the stage ids and counters. On resume stageCount is
    /// the saved step minus one, plus one more when the save was taken at NextLoaded_e, so step 2
    /// saved at NextLoaded_e gives stageCount 2. A fresh start takes the start stage, the quest's
    /// continue cost and the user's clear count.
    /// </summary>
    protected virtual void SetLoadParam()
    {
		battleInfo = this.gameObject.AddComponent<BattleInfo>();

	    if (isResumeBattle)
	    {
		    nowStageId = resumeData.stageId;
		    nextStageId = resumeData.nextId;
		    requireCrystalCountForContinue = resumeData.cp;
		    // The NextLoaded_e save is registered after stageCount++ in NextStageLoad_e, so the
		    // extra increment below restores that count.
		    stageCount = resumeData.step - 1;
		    continueCount = resumeData.continueCount;
            clearCount = resumeData.clearCount;
            //NEXT読み込みの最中だった場合にはstageCountの値を1多くする.
		    if (resumeData.phase == BattleInfo.BattlePhase.NextLoaded_e)
		    {
			    stageCount++;
		    }
	    }
	    else
	    {
		    nowStageId = questParam.StartStage.StageId;
		    nextStageId = questParam.StartStage.NextStageId;
			requireCrystalCountForContinue = questParam.ContinuePoint;
			clearCount = UserQuestData.GetClearQuestMissionCount(questParam.QuestId, questParam.MissionId);

            SetStageIdList();
	    }
    }

	protected virtual void AsyncPhoton()
	{

	}

	protected virtual void WaitPhoton()
	{

	}

	/// <summary>
	/// Equipment slots are set from the deck before the party is built, because LoadTeam_HeroFriend
	/// applies equipment by index. Heroes and user stats then go to battle, the stage extras such
	/// as the time limit are applied, and the LoadBattle coroutine starts with the start stage's
	/// background. LoadWait_e polls battle.IsInit until it finishes.
	/// </summary>
	protected virtual void Loading()
	{
        tmpData = GetQuestMonsterData();

		uint atk;
		uint hp;
		uint def;

		if(null != questParam){
			UserMonsterData.Info[] deck = questParam.DeckMonster;
			
			if (deck != null) {
				for(int i = 0, max = deck.Length;i < max;i++){
					equipment.SetSlotMonster(i, deck[i]);
				}
			}
		}
		equipment.InitStatus();

		//モンスター
		if(isResumeBattle)
		{
            ResumeTeam();
		}
		else
		{
			LoadTeam();
		}

		battle.SetStageData(stageCount);

		battleInfo.StageID = nowStageId;
		battleInfo.NextStageID = nextStageId;
		Singleton<KPIManager>.GetInstance().SetValue("stageId",nowStageId);//end

		//プレイヤー情報をバトルクエストに渡して所有しておいてもらう
		atk = userInfo.getAttackPoint();
		hp = userInfo.getHitPoint();
		def = userInfo.getDefensePoint();

		battle.SetHeroData(mainHero, hp, atk, def);
		battle.SetSubHeroData(subHero);
        battle.SetReinforcementsHeroData(this.reinforcementsHero);

		SetStageExtendInfo();//ステージのデータからの追加情報入力

		// ステージ情報のロード
		StartCoroutine(battle.LoadBattle(obnerixAtlas,questParam.StartStage.BgId));
		turn = Turn.LoadWait_e;
    }

    /// <summary>
    /// Does nothing when no Configure instance or ScreenTouchEffect component can be reached.
    /// </summary>
    protected void SetTouchScreenEffect(bool enable) {
        // Configureへアクセスできないシーンだと取得できない
        Configure config = AccessInstance<Configure>.access();
        if (null != config) {
            ScreenTouchEffect touch = config.GetComponent<ScreenTouchEffect>();
            if (touch != null) {
                touch.SetEnable(enable);
            }
        }
    }

	/// <summary>
	/// The stage starts only after the camera and model animations have ended and the board reports
	/// IsDropEnableFalling.
	/// </summary>
	protected virtual void WaitNextStart()
	{
		if(battle.IsCameraAnimEnd() &&
		   battle.IsModelsAnimEnd())
		{
			if (sceneObjObnerixMain.IsDropEnableFalling) {
				DoNextStart();
	        }
		}
	}

	/// <summary>
	/// Turn is set to Battle_e before PreemptiveAI(true), which sends NextStart_e and may replace
	/// the turn with EnemyPreemptiveAttack_e.
	/// </summary>
	public virtual void DoNextStart(){
		SetMinoArea();
		//ステートの初期化.
		battle.ChangeStateIdle();
		battle.AttackCountStartAll(false);
		battle.ClearAutoReleaseFlg();

		turn = Turn.Battle_e;

		//先制攻撃抽選.
		this.PreemptiveAI(true);
	}

	/// <summary>
	/// Puts the battle and the turn into the clear sequence. Quest_Clear_Start_e then waits for the
	/// camera before the clear scenario or DoQuestEnd.
	/// </summary>
	public virtual void DoQuestClear()
	{
		battle.State = BattleQuest.Battle.Quest_Clear_e;
        // クエストクリア演出始まり
		turn = Turn.Quest_Clear_Start_e;
		battle.ChangeQuestClear();

        #region // 特定の背景上にそのまま表示を行うための処理（見づらいなら別途再考）
        // When both objects are found, the clear background takes the puzzle background's x, y and
        // scale with z set to 0; otherwise nothing moves.
        GameObject bgCP = GameObject.Find("questClear/background");
        // この時点での生成対象
        GameObject bgPuzzle = GameObject.Find("obnerixMain/BackGround");
        // アタッチ予定先の存在とGO,具体的なトランスフォーム調整処理（）
        if (bgPuzzle != null && bgCP != null)
        {
            Vector3 posPuzzle = bgPuzzle.transform.localPosition;
            bgCP.transform.localPosition = new Vector3(posPuzzle.x, posPuzzle.y, 0);
            bgCP.transform.localScale = bgPuzzle.transform.localScale;
        }
        #endregion

        //勝利のジングル再生
        SoundManager.PlayJingle(SoundManager.JingleID.win_e, false);
	}

	/// <summary>
	/// The final stage leads to quest clear. Earlier stages go straight to NextStageLoad_e, or
	/// first play the type 1 scenario and load afterwards through ScenarioNextTurn. The IsScenario
	/// check stops repeated polling in VictoryEnd_e from restarting a scenario that is already
	/// playing.
	/// </summary>
	protected virtual void NextStageCheck()
	{
        if (!this.IsNextLoad())
        {
            // 最終ステージの場合
            if (questParam.StageNum == stageCount + 1)
            {
                DoQuestClear();
            }
            else
            {
                // 次のステージのロードの前に、シナリオがあれば再生してから
                if (!IsScenarioData(questParam.QuestId, questParam.MissionId, nowStageId, 1))
                {
                    turn = Turn.NextStageLoad_e;
                }
                else if (!battle.IsScenario())
                {
                    scenarioData = GetScenarioData(questParam.QuestId, questParam.MissionId, nowStageId, 1);

                    //この画面に切り替わったタイミングでフェードを解除しクエストクリア時の文字をPanelTopから見えるようにする
                    sceneObjObnerixMain.SetBlackScreen(true);

                    battle.StartScenario(scenarioData);
                    ScenarioNextTurn = Turn.NextStageLoad_e;
                    turn = Turn.ScenarioText_e;
					SaveRegist(BattleInfo.BattlePhase.ScenarioAfter_e);
                }
            }
        }
	}

	/// <summary>
	/// Shows the tips dialog and waits in Quest_Clear_End_e until DialogOnClick acts on it.
	/// </summary>
	public virtual void DoQuestEnd()
	{
        string str = GenerateTips();
        DialogBase dialog = sceneDialogBox("Tips", DialogOnClick, null, str);
        ((UISprite)dialog.transform.Find("background").GetComponent<UISprite>()).enabled = false;

		//演出終わり、ベースのモンスター配置.
		battle.ChangeQuestEnd();
		turn = Turn.Quest_Clear_End_e;
	}

    //! 再開したときに何を再生すればいいかを指定する
    protected virtual void ResumeLookAndFeel(BattleInfo.BattlePhase ps)
    {
        // Prepares the visuals for the saved phase and picks the first turn. Early phases replay
        // from FirstScenarioCheck_e, NextLoaded_e goes straight to NextStart_e, and Win_e resumes
        // the battle at once. Most other phases wait in ResumeFadeInWait_e, where ResumeNextTurn
        // finishes the job, and unknown phases fall back to FirstScenarioCheck_e.
        switch (ps)
        {
		case BattleInfo.BattlePhase.LoadBefore_e://検証
		case BattleInfo.BattlePhase.FirstLoaded_e://検証
		case BattleInfo.BattlePhase.ScenarioIntro_e:
		case BattleInfo.BattlePhase.ScenarioBefore_e:
			sceneObjObnerixMain.SetBlackScreen(true);
			this.turn = Turn.FirstScenarioCheck_e;
            break;
		case BattleInfo.BattlePhase.ScenarioAfter_e:
			battle.PlayIdleAnim ();
			battle.ChangeHeroIdle();
			this.sceneObjObnerixMain.PlayEndFrameBlackScreen();

			this.sceneSetFadeIn(1.0f);
			this.turn = Turn.ResumeFadeInWait_e;

            break;
		case BattleInfo.BattlePhase.ScenarioClear_e:
		case BattleInfo.BattlePhase.Clear_e:
			battle.HideEnemy ();
			battle.PlayIdleAnim ();
			this.sceneObjObnerixMain.PlayEndFrameBlack();

			this.sceneSetFadeIn(1.0f);
			this.turn = Turn.ResumeFadeInWait_e;

            break;
		case BattleInfo.BattlePhase.NextLoaded_e:
			battle.PlayMoveAnimWithPause();
			this.sceneSetFadeIn(1.0f);
			this.turn = Turn.NextStart_e;
            break;
		case BattleInfo.BattlePhase.Win_e:
			battle.PlayIdleAnim ();
			battle.ChangeModelsIdle ();
			battle.ShowHeroShadow ();

			battle.VisibleEnemyByIsDeadTurn ();

            sceneObjObnerixMain.PlayEndFrameBlack();

			//ゲームアナウンス
			this.sceneSetFadeIn(1.0f);
			this.turn = Turn.Battle_e;
			battle.State = BattleQuest.Battle.Idle_e;

            break;
		case BattleInfo.BattlePhase.Lose_e:
			battle.PlayIdleAnim ();
			battle.ChangeModelsIdle ();
			battle.ShowShadow ();

			battle.ShowEnemyAura ();

			//ゲームアナウンス
			this.sceneSetFadeIn(1.0f);
			this.turn = Turn.ResumeFadeInWait_e;

            break;
		case BattleInfo.BattlePhase.EnterFalling_e:
		case BattleInfo.BattlePhase.EnemyPreemptive_e:
		case BattleInfo.BattlePhase.HeroSkillEnd_e:
			battle.PlayIdleAnim ();
			battle.ChangeModelsIdle ();
			battle.ShowShadow ();

        	//モンスターの足元のライトエフェクトを表示
			battle.ShowEnemyAura ();

			//ゲームスタート.
			this.sceneSetFadeIn(1.0f);
			this.turn = Turn.ResumeFadeInWait_e;

            break;
        case BattleInfo.BattlePhase.Revival_e:
            //フェードクリアコールバック.
            sceneSetFadeIn(1.0f);
			battle.ChangeModelsIdle ();
			battle.ShowShadow ();
			battle.ShowEnemyAura ();
            battle.PlayRevivalAnimWithPause();
			//ゲーム再開待ちに移行する.
            turn = Turn.ResumeFadeInWait_e;
			break;

        default:
			this.turn = Turn.FirstScenarioCheck_e;
            break;
        }
    }

    //! 再開するとき、次にどのターンに移行すればいいのか
    protected virtual void ResumeNextTurn()
    {
        // Second half of a resume, run after the fade-in and keyed on the same saved phase that
        // ResumeLookAndFeel used.
        switch (resumeData.phase) {
        case BattleInfo.BattlePhase.ScenarioAfter_e:
            NextStageCheck();
            break;
        case BattleInfo.BattlePhase.ScenarioClear_e:
        case BattleInfo.BattlePhase.Clear_e:
            DoQuestClear();
			turn = Turn.Quest_Clear_Start_e;
            break;
        case BattleInfo.BattlePhase.NextLoaded_e:
            //フェードクリアコールバック.
            turn = Turn.NextStart_e;
            break;
        case BattleInfo.BattlePhase.Win_e:
            this.turn = Turn.Battle_e;
            this.battle.State = BattleQuest.Battle.Idle_e;
            break;
        case BattleInfo.BattlePhase.Lose_e:
			battle.FadeInEnemyBalloon();
            this.turn = Turn.Battle_e;
            this.battle.State = BattleQuest.Battle.Idle_e;
            break;
        case BattleInfo.BattlePhase.Revival_e:
			battle.changeHeroRevival();

            //フェードクリアコールバック.
            SoundManager.PlayJingle(SoundManager.JingleID.continue_e);
			this.turn = Turn.Revival_e;
			// The enemy balloon fade-in is held until the battle's first idle frame after revival.
			this.isReserveFadeInEnemyBalloon = true;
            break;

		case BattleInfo.BattlePhase.EnterFalling_e:
		case BattleInfo.BattlePhase.EnemyPreemptive_e:
		case BattleInfo.BattlePhase.HeroSkillEnd_e:
			//ゲームアナウンス
			battle.FadeInEnemyBalloon();
			this.sceneObjObnerixMain.StartCountDown ();
			this.turn = Turn.Battle_e;
            this.battle.State = BattleQuest.Battle.Idle_e;
            break;
        }
    }

	/// <summary>
	/// Discards every reserved BattleInfo save and records the quest's category, id and mission as
	/// the quest selection.
	/// </summary>
	protected void InitBackToQuestMode(){

		// BattleInfoの予約したセーブは破棄する
		BattleInfo.AllRemoveSaveData();

		UserQuestData.SetQuestSelectInfo(
			questParam.Category,
			questParam.QuestId,
			questParam.MissionId);
	}

	/// <summary>
	/// The board state is captured into playInfo first and passed to battleInfo.CreateSaveData
	/// together with the battle's values.
	/// </summary>
	public void CreateTemporarySaveData()
	{
		PuzzleData.ObnerixPlayInfo playInfo = new PuzzleData.ObnerixPlayInfo();
		sceneObjObnerixMain.Save(playInfo);

		battleInfo.CreateSaveData(
							playInfo,
							battle.Miracle,
							battle.Aggressive,
							battle.TetriBonus);
	}

	public virtual bool Save()
	{
		return BattleInfo.Save();
	}

	/// <summary>
	/// Registering the phase that is already pending is ignored, so callers that repeat every frame
	/// register only once. SaveCheck writes the registered phase later.
	/// </summary>
	public virtual void SaveRegist(BattleInfo.BattlePhase bp)
	{
        //同じ状態を入力された場合はスルー.
        if (this.savePhase == bp)
        {
            return;
        }
        else if (this.resumePhase == bp)
		{
            this.resumePhase = BattleInfo.BattlePhase.Stop_e;
			return;
		}

		this.savePhase = bp;
		this.necessarySave = true;
    }

	public virtual void SaveForceRegist(BattleInfo.BattlePhase bp)
	{
		this.savePhase = bp;
		this.necessarySave = true;
    }

	/// <summary>
	/// Writes the registered save only when it is allowed. An EnterFalling_e save waits for battle
	/// idle, no save is written during countdown or escape turns, and the board must agree through
	/// checkCanSave. necessarySave stays set while blocked, so the save is retried each frame. A
	/// successful Revival_e save also clears the stored retry key.
	/// </summary>
	public virtual bool SaveCheck()
	{
		if (!this.necessarySave) {
			return false;
		}

		//落下開始時は自分の落下終了待ちのため不必要.
		if (savePhase == BattleInfo.BattlePhase.EnterFalling_e && battle.State != BattleQuest.Battle.Idle_e) {
			return false;
		}

		//カウント中ではないとき.
		if (turn == Turn.QuestStartWait_e || turn == Turn.NextStartWait_e || turn == Turn.BossScenarioAfterCountWait_e || turn == Turn.EscapeEnemy_e) {
			return false;
		}

		if (null != sceneObjObnerixMain && !sceneObjObnerixMain.checkCanSave()) {
			return false;
		}

		this.necessarySave = false;


		//オートセーブの保存が子クラスのオーバーライドで上書きされてしまう可能性があるので、まずはオートセーブの保存。
        BattleInfo.SetPhase(this.savePhase);
		CreateTemporarySaveData();

		bool saveResult = this.Save();

        //Revival後Permanentの保存が成功してたら、リトライ用の配列を初期化する
		if (saveResult && this.savePhase == BattleInfo.BattlePhase.Revival_e) {
			//リトライ用の格納データを削除しておく
			SystemData.StateInfo systemState = SystemData.State;
			systemState._continueBattleKey = string.Empty;
			systemState._continueBattleCount = 0;
			SystemData.State = systemState;
		}

		return saveResult;
	}

	protected void BattleInfoUpdate()
	{
		if (battleInfo != null) {
			battleInfo.UpdateText ();
		}
	}
	
	//! インフォテキストクラスにデータを渡す処理
	protected virtual void CreateBattleInfo()
	{		
		//モンスター以外の関連データをコピーする
		battleInfo.Type = BattleInfo.BattleType.normal_e;
		// Called from LoadWait_e once the battle is initialised. It fills type, quest, conditions,
		// models and user data before Init builds the info view.
		battleInfo.QuestMst = this.questParam;

		SetCondition();
        SetBattleInfoMonster();
        SetBattleInfoUserStatus();
		battleInfo.Init(nguiBase, _config, battle.BTInfo);
	}

	protected virtual void SetCondition()
	{
		battleInfo.HeroCondition = battle.HeroCondition;
		battleInfo.HeroLeader = battle.HeroLeader;

		battleInfo.EnemyCondition = battle.EnemyCondition;
		battleInfo.EnemyLeader = battle.EnemyLeader;
	}

	//! モンスター情報をバトルインフォに渡す
	protected virtual void SetBattleInfoMonster()
	{
		battleInfo.HeroModel = battle.HeroModel;
		battleInfo.EnemyModel = battle.EnemyModel;
		battleInfo.SubHero = subHero;
		battleInfo.ReinforcementsModel = battle.ReinforcementsModel;
	}

    //! ユーザーステータス情報をバトルインフォに渡す
	protected void SetBattleInfoUserStatus()
	{
		battleInfo.UserDataClone = userInfo;
	}

    //! ステージが再開位置のときの再生フェーズを取得.
    public ObnerixCore.State CreateResumeState(PuzzleData.ObnerixPlayInfo playInfo) {

        // Chooses the board state to resume in. Early phases generate a new piece;
        // ScenarioBefore_e at stage 0 always generates. Later phases keep falling if a valid
        // current piece was saved and generate otherwise. Revival_e gives stateInvalid, and every
        // other phase uses the saved engine state.
        switch (resumeData.phase) {

			case BattleInfo.BattlePhase.Stop_e:
				case BattleInfo.BattlePhase.LoadBefore_e://検証
				case BattleInfo.BattlePhase.FirstLoaded_e://検証
				case BattleInfo.BattlePhase.ScenarioIntro_e:
					return ObnerixCore.State.stateGenerate;

            case BattleInfo.BattlePhase.ScenarioBefore_e:
            if (stageCount == 0) {
                // ステージ1の場合.
                return ObnerixCore.State.stateGenerate;
            }
            else {
                // ステージ2以降の場合.
                if (playInfo.currentTetrimino == null ||
                    playInfo.currentTetrimino.type == TetriminoId.Type.typeInvalid) {
                    // ミノがない場合.
                    return ObnerixCore.State.stateGenerate;
                }
                else {
                    // ミノがある場合.
                    return ObnerixCore.State.stateFalling;
                }
            }

            case BattleInfo.BattlePhase.ScenarioAfter_e:
            case BattleInfo.BattlePhase.EnterFalling_e:
            case BattleInfo.BattlePhase.NextLoaded_e:
            case BattleInfo.BattlePhase.Win_e:
				//以下ステートが共通です.
                if (playInfo.currentTetrimino == null || playInfo.currentTetrimino.type == TetriminoId.Type.typeInvalid) {
                    // ミノがない場合.
                    return ObnerixCore.State.stateGenerate;
                }
                else {
                    // ミノがある場合.
                    return ObnerixCore.State.stateFalling;
                }
		case BattleInfo.BattlePhase.Revival_e:
			//0の場合はまだエフェクトスキル発動待ちの状態を示す.
			return ObnerixCore.State.stateInvalid;

		case BattleInfo.BattlePhase.ScenarioClear_e:
		case BattleInfo.BattlePhase.Battle_e:
		case BattleInfo.BattlePhase.Lose_e:
		case BattleInfo.BattlePhase.Clear_e:
				//それぞれのタイミングで保存したものが入る.
				return (ObnerixCore.State)playInfo.engineState;

            default:
				return (ObnerixCore.State)playInfo.engineState;

        }
    }

	protected void entryMonsterLibraly()
	{
		if (null != questParam.FriendMonsterInfo) {
			// Only the friend's monster is checked, and a set 0x2 bit in the result only writes a
			// log line.
			int result = UserMonsterData.CheckAddedNewMonster (0, questParam.FriendMonsterInfo.mstData.monsterId, false);
			if ((result & 0x2) == 0x2) {
				Debug.Log ("******************************* モンスター図鑑に追加された !");
			}
        }
    }

	/// <summary>
	/// Delegates cancel handling to the board, and returns false before the board exists or after
	/// it is removed.
	/// </summary>
	public override bool DefaultCancel()
	{
		if (null == sceneObjObnerixMain) {
			return false;
		}
		return sceneObjObnerixMain.DefaultCancel ();
	}

    protected virtual void CheckStageStart()
    {
    }

	/// <summary>
	/// 先制攻撃の決定.
	/// true:先制攻撃中、false:先制攻撃抽選無し.
	/// </summary>
	public virtual bool PreemptiveAI(bool isNextStart)
	{
		//Nextの場合はここでカウントの再開をする.
		if (isNextStart) {
			battle.SendSignal (Signal.NextStart_e);
		}

		// If preemptive AI info exists but the skill fails to start, the AI info and skill list
		// are cleared and false is returned, leaving turn as the caller set it.
		if (battle.CheckUsePreemptiveAIInfo())
		{
            battle.BossWaningSetActive(false);
			battle.SetPreemptiveEnemySkill();
			if (battle.DoEnemyPreemptiveSkillStart()) {
				ObnerixCoreMessaging.GetServer().MessageSend(1091, null);
            	turn = Turn.EnemyPreemptiveAttack_e;
				return true;
			}
			battle.ClearEnemyAIInfo();
			battle.ClearEnemySkillUseList();
        }
		return false;
	}

	protected virtual void NextStart()
	{

	}

	//クエスト開始演出終了時に呼ばれる
	protected virtual void QuestStartFinishedEvent()
	{

	}


	public static void SetDebugBattleInfoFlag()
	{
		debugBattleInfoFlag = true;
	}

	public bool isDebugDialogWait()
	{
		return null != debugDialog;
	}

	public void DebugShowConditionDialog()
	{
		// Shows battleInfo's full text in a dialog. The guard keeps a second one from opening, and
		// closing it clears debugDialog, which lets UpdateScene run again.
		if (null == battleInfo || !EnableDebugMode () || isDebugDialogWait ()) {
			return;
		}

		string[] message = new string[1];
		message [0] = battleInfo.GetAllViewText ("[208020]――――――――――――――――――――――[ffffff]");
		debugDialog = sceneDialogBox ("CommonBigDialog", debugDialogDelegate, null, message);
	}

	/// <summary>
	/// Needs both a debug build and the config's debug-command switch.
	/// </summary>
	private bool EnableDebugMode()
	{
		if (!Debug.isDebugBuild) {
			return false;
		}
		return _config.EnableDebugCommand;
	}

	private void debugDialogDelegate(DialogBoxBase instance , string key, int idx){
		debugDialog = null;
	}
}
