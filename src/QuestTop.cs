using System;
using System.Collections.Generic;

using ObneRix;
using ObneRix.Event;

using UnityEngine;

/**
 * クエスト関連統合シーン
 */
public class QuestTop : ModeQuestMenu
{
    /** 初心者向けアシスト機能表示パネル表示条件 | 初心者向けアシスト機能の表示条件 */
    const int BEGINNER_ASSIST_DIALOG_LEVEL = 15;
    /**
     * シーン遷移クラス 遷移時に渡します
     * */
    public class TransitionParam
    {
        public enum Kind {
            questLose_e = 0,
        }
        // リザルトが出る前に遷移戻しを行うためのパラメータ
        public Kind kind;
        /// <summary>
        /// Block attribute that generateTips formats into the localized key attr_{attr}. For
        /// example, attr 3 looks up attr_3, and when that text splits on '|' into at least two
        /// parts, the part after the first '|' becomes the tip shown in the battle-lose dialog.
        /// </summary>
        public int attr;    // ブロック属性
        public System.Object param;
    }
    /** 強制的に選択させるクエスト情報クラス リザルト後のおすすめクエストからのループ用 */
    public class ForceSelectQuest
    {
        public QuestCategory category;   //!< クエストカテゴリ
        /// <summary>
        /// StartScene checks this id with UserQuestData.IsQuestEnable. An enabled id is stored as
        /// the selected quest with auto transition turned on. Otherwise only the category is
        /// stored, with an empty quest id, so the map opens without a forced target.
        /// </summary>
        public string questId;
        public string missionId;
        public string raidId;
        public ObneRix.Event.Raid.RaidBossInfo raidBossInfo;
        /// <summary>
        /// The constructor does not set this flag, so it starts as false. checkForceCancel and
        /// forceOpenNews read it, and each clears it once it has acted, so one ForceSelectQuest
        /// object forces the news open at most once.
        /// </summary>
        public bool forceOpenNews;
        
        /// <summary>
        /// Every parameter has a default, so new ForceSelectQuest() targets the normal category
        /// with empty quest, mission and raid ids and no raid boss.
        /// </summary>
        public ForceSelectQuest(
            QuestCategory category = QuestCategory.Normal_e,
            string questId = "",
            string missionId = "",
            string raidId = "",
            ObneRix.Event.Raid.RaidBossInfo raidBossInfo = null)
        {
            this.category = category;
            this.questId = questId;
            this.missionId = missionId;
            this.raidId = raidId;
            this.raidBossInfo = raidBossInfo;
        }
    }
    /**
     * 状態一覧
     */
    public enum Phase
    {
        /// <summary>
        /// The startup phases run in declaration order, from getUserQuestData_e down to
        /// checkCapacity_e. waitEarlyClearBonus_e does nothing in UpdateScene and is left only when
        /// earlyClearBonusDataPostDelegate sets checkCapacity_e after a successful reply.
        /// </summary>
        getUserQuestData_e,     ///< ユーザークエストデータ取得
        getEventInfo_e,         ///< イベント情報取得
        waitEventInfoReceive_e, ///< イベント情報受信待ち
        getEarlyClearBonus_e,   ///< 早解きボーナス情報取得
        waitEarlyClearBonus_e,  ///< 早解きボーナス情報受信待ち
        /// <summary>
        /// This phase lasts one frame. It opens the event top when eventTransParam is set,
        /// otherwise the quest map, and then offers the beginner-assist dialog.
        /// </summary>
        checkCapacity_e,        ///< 容量チェック
        selectQuest_e,          ///< クエスト選択済み
        selectMission_e,        ///< ミッション選択
        selectCoopRoomMode_e,   ///< ルームモード選択
        selectHelper_e,         ///< 助っ人選択
        selectEvent_e,          ///< イベントクエスト選択
        selectClearUser_e,      ///< クエストクリアユーザー選択
        /// <summary>
        /// viewMonster_e, check_deck_e and matchingCoopRoom_e have empty cases in UpdateScene. They
        /// are left only through title-bar buttons, list delegates or sub-scene results handled in
        /// EndSubSceneNotify.
        /// </summary>
        viewMonster_e,          ///< クリアユーザーのモンスター閲覧
        check_deck_e,           ///< デッキ確認
        matchingCoopRoom_e,     ///< ルームマッチング中
        executeQuest_e,         ///< クエスト実行
        waitExecuteQuest_e,     ///< クエスト実行待ち(確認)
        fadeOut_e,              ///< クエスト開始フェードアウト
        fadeOutWait_e,          ///< クエスト開始フェードアウト待ち
        dispFriendUserInfo_e,   ///< 助っ人ユーザー情報確認
        dispFriendMonsterInfo_e,///< 助っ人モンスター確認
        toHome_e,               ///< HOMEに戻る
        toHomeWait_e,           ///< HOMEに戻る待ち
        toTitle_e,              ///< タイトルに戻る
        toTitleWait_e,          ///< タイトルに戻る待ち
        toTitleDialogWait_e,    ///< タイトルに戻る確認用ダイアログ待ち
        login_e,                ///< ログイン開始
        loginWait_e,            ///< ログイン待ち
        getUserData_e,          ///< ユーザーデータ取得
        getUserDataWait_e,      ///< ユーザーデータ取得待ち
        errGetUserData_e,       ///< ユーザーデータ取得失敗
        resultFadeOutWait_e,    ///< リザルト表示フェードアウト待ち
        error_e,                ///< エラー
    }

    /** ポップアップ(確認画面)結果コード */
    public enum Result
    {
        /// <summary>
        /// Values are passed as end codes to menuExit. toHome_e is value 0, and EndSubSceneNotify
        /// also treats that value as the success code of a start-battle sub-scene; any other code
        /// there is an error.
        /// </summary>
        toHome_e,           ///< HOMEへ戻る
        toSell_e,           ///< 売却画面へ
        toCombine_e,        ///< 合成画面へ
        toTeamEdit_e,       ///< チーム編集画面へ
        toSlotExtend_e,     ///< スロット拡張画面へ
        toBuyMino_e,        ///< ミノール購入画面へ
        toGacha_e,          ///< ガチャ画面へ
        close_e,            ///< 閉じる
    }

    /// <summary>
    /// Scales given to the top and bottom margin items that initListView adds to each of the three
    /// list views.
    /// </summary>
    private static readonly Vector3 LIST_MARGIN_TOP = new Vector3(0, 28, 1);
    private static readonly Vector3 LIST_MARGIN_BOTTOM = new Vector3(0, 0, 1);
    // 共闘モードのタイトルテキストの色
    private static readonly UnityEngine.Color32 COOP_TITLE_TEXT_COLOR = new UnityEngine.Color32(0xFF, 0x22, 0xB0, 0xFF);

    /** 告知メッセージのキー */
    private static readonly string[] _announceKey = new string[] {
        "selectQuest",      // クエスト選択
        "selectMission",    // ミッション選択
        "selectHelper",     // 助っ人選択
        "selectTeam",       // チーム選択
        "selectTeamCoop",   // チーム選択
        "newEvent",         // イベント追加
        "clearUser",        // クリアユーザー選択
        "coopRoomMode",     // 共闘モード選択
    };
    
    /** エラー時のダイアログキー */
    private static readonly string[] _errDialogKey = new string[] {
        string.Empty,                       // none
        "errQuestNotStartCauseNoLeader",    // not_leader_e
        "errQuestNotStartCauseNoDeck",      // deck_empty_e
        "errQuestNotStartCauseMonsterCount",// monster_over_e
        "errQuestNotStartCauseMonsterCount",// monster_over_quest_e
        "errQuestNotStartCauseNoStaminaClose",  // need_stamina_e
        "errQuestNotStartCauseCostOver",    // cost_over_e
        "errPrevBattleFailure",             // battle_already_e
        "errPrevBattleFailure",             // on_battle_e
        "errMsgAlreadyEndBattle",           // end_battle_hunted_e
        "errQuestNotStartCauseTimeOver",    // time_over_e
        "errStartQuestFailure",             // invalid_state_e
        "errConsistencyFailure",            // unknown_error_e
        "errMsgTimeoutEndBattle",           // end_battle_timeout_e
        "errQuestNotStartCauseInvalidHelper",//invalid_helper_e
        "errQuestSelectCauseTimeOver",      // select_time_over_e
        "errMainSlotEquipmentInQuest",      // invalid_deck_main_e
        "errSubSlotMonsterInQuest",         // invalid_deck_sub_e
        "errMainHelperEquipmentInQuest",    // helper_leader_equipment_e
        "pvpArenaInfoNotFound",             // arena_info_not_found_e
        "pvpOpponentNotFound",              // opponent_not_found_e
        "errConditionInQuest",              // invalid_user_condition_e
    };

    /** Tipsの区切り文字 */
    private static readonly char[] _tipsSeparator = new char[] { '|' };

    /** Tips種別ごとのキーの接頭辞 */
    private static readonly string[] _tipsPrefix = new string[] { "attr_", "exclusive_", "normal_" };
    
    /** エラーの情報クラス */
    class Error
    {
        /// <summary>
        /// Order matters: setError indexes _errDialogKey with (int)code, so each member must sit at
        /// the same position as its dialog key. For example, need_stamina_e is 5 and maps to
        /// errQuestNotStartCauseNoStaminaClose. A new member needs a new key at the same index.
        /// </summary>
        public enum Code
        {
            none_e = 0,
            not_leader_e,             // リーダー情報なし
            deck_empty_e,             // デッキ情報なし
            monster_over_e,           // モンスターの個数上限オーバー
            monster_over_quest_e,     // クエスト時のモンスターの個数上限オーバー
            need_stamina_e,           // スタミナ不足で開始不可
            cost_over_e,              // コスト上限オーバー
            battle_already_e,         // バトルが終了していない為、新しいバトルを開始できない
            on_battle_e,              // すでに他のバトルが継続中の為、新しいバトルを開始できない
            end_battle_hunted_e,      // バトル終了時に討伐済みを返された
            time_over_e,              // クエストの時間外
            invalid_state_e,          // サーバー状態整合性欠如のエラー
            unknown_error_e,          // それ以外のエラー
            end_battle_timeout_e,     // バトル終了時にルーム退室タイムアウトを返された
            invalid_helper_e,         // クエスト時の助っ人が無効だった時
            select_time_over_e,       // クエストの選択時の時間外
            invalid_deck_main_e,      // チームメインスロットに装備不可能モンスター
            invalid_deck_sub_e,       // チームサブスロットに装備不可能モンスター
            helper_leader_equipment_e, // 助っ人リーダースロットに助っ人不可能な装備
            arena_info_not_found_e,   // 参照したアリーナ情報がない
            opponent_not_found_e,     // 対戦ユーザー情報がない
            invalid_user_condition_e, // ユーザー条件により受注不可
        }

        public Code errCode;
    }

    /** アナウンス番号の列挙型 */
    private enum AnnounceID
    {
        /// <summary>
        /// setAnnounce indexes _announceKey with this value, so the order must match that array.
        /// For example, SelTeamCoop_e is 4 and selects selectTeamCoop.
        /// </summary>
        SelQuest_e,             // クエスト選択
        SelMission_e,           // ミッション選択
        SelFriend_e,            // 助っ人選択
        SelTeam_e,              // デッキ確認
        SelTeamCoop_e,          // デッキ確認(共闘モード)
        NewEvent_e,             // イベントクエスト
        SelClearUser_e,         // クリアユーザー選択
        CoopRoomMode_e,         // 共闘モード選択
    }

    /** 画面遷移の方向の列挙型 */
    public enum EaseDirection
    {
        /// <summary>
        /// easeInListView and easeOutListView read the shared easeDir field, so callers set it
        /// first. An ease-out sends the list to x -640 for forward and to x 640 for backward.
        /// </summary>
        forward_e,
        backward_e
    }

    /** リストビュー要素のプレハブデータ */
    public enum ListPrefab
    {
        /// <summary>
        /// AwakeScene loads one UI prefab per member, using the member name from ToString as the
        /// resource name, and stores it at the member's int value in listItemPrefab. Renaming a
        /// member therefore changes which prefab is loaded.
        /// </summary>
        MissionList = 0,        // クエスト一覧
        Helper,                 // 助っ人リスト
        ClearUserList,          // クリアユーザーリスト
    }

    /** スタートバトルの種別 */
    enum StartBattleKind
    {
        /// <summary>
        /// Set in createDeckCheckView, in StartScene for a resent request, and in the PvP branch of
        /// EndSubSceneNotify. StartQuestBattle picks the start sub-scene from it, and fadeOutWait_e
        /// picks the battle scene. normal_e and coop_e send the same QuestStartBattle request.
        /// </summary>
        normal_e = 0,
        raid_e,
        pvp_e,
        coop_e,     ///< 共闘クエスト
    }
    
    /** クエストのカテゴリ */
    private ObneRix.QuestCategory   nowCategory = QuestCategory.Normal_e;

    /// <summary>
    /// Filled from the start-battle response and passed into QuestParam. The value stays -1 until a
    /// normal or PvP start succeeds; a raid start does not change it.
    /// </summary>
    private int                     continuePoint = -1;
    private int                     continueLimitNum = -1;

    /// <summary>
    /// easeInListView sets this to the list it slides in, and easeOutListView clears it. Exit puts
    /// the exiting list back, so that Bye can wait until its IsTweening turns false.
    /// </summary>
    private ListViewBase            activeLV;                 ///< アクティブなリストビュー
    private MissionListView         mlView;                 ///< クエスト一覧用リストビュー
    private HelperListView          hlView;                 ///< 助っ人一覧用リストビュー
    private ClearUserListView       clView;                 ///< クリアユーザー一覧用リストビュー
    private QuestDeckCheckView      deckView;               ///< 出撃一覧表示用
    private MonsterFrame            monsterFrame;

    private MonsterDisplay          monsDispScene;          ///< モンスター情報表示用
    private FriendDetail            friendDetailScene;      ///< 助っ人詳細表示用

    private EaseDirection           easeDir;

    private Error                   error = new Error();    ///< エラー中

    /// <summary>
    /// Indexed by (int)ListPrefab. AwakeScene fills it before any list item is created, and
    /// makeMissionList, createHelperListItem and createClearUserListItem pass their prefab from it.
    /// </summary>
    private UnityEngine.Object[]    listItemPrefab;         ///< リストアイテムのプレハブ

    private ClearDeckView           clearDeckView;          ///< クリアデッキ表示

    private CoopQuestBackground     coopPlayBackObject;     ///< 共闘用背景

    private QuestMap                questMap;               ///< クエストマップスクリプト
    
    private Phase                   phase;                  ///< 現在のフェーズ
    /// <summary>
    /// Each to... helper resets this to 0 before changing phase. The selection methods then count
    /// it up as their request finishes. toSelectHelper(true) sets it straight to 2, which only
    /// updates items in an already loaded helper list without a new request.
    /// </summary>
    private int                     phaseStep;              ///< 現在のフェーズのステップ

    /// <summary>
    /// Set from each successful start response. The normal path also writes it to
    /// UserData.BattleId, which StartScene reads to resend a start request whose reply was lost.
    /// startBattleErrorHandler passes it when ending a raid after code 3.
    /// </summary>
    private int                     battleId;               ///< クエスト実行時のバトルID
    private QuestData.Info          selQuest;               ///< クエストの情報
    private MissionData.Info        selMission;             ///< ミッションの情報
    private HelperData.Info         selHelper;              ///< クエスト実行時の助っ人
    /// <summary>
    /// Built by makeReinforcements and passed to the raid start data. It stays null unless a boss
    /// event with combo reinforcement is active.
    /// </summary>
    private HelperData.Info[]       selReinforce;           ///< クエスト実行時の加勢助っ人
    /// <summary>
    /// A non-null value makes isTransitionEvent true. That changes the title, the deck view mode,
    /// the back target and the battle kind.
    /// </summary>
    private ObneRix.Event.EventInfo  selEvent;               ///< 選択したイベント情報
    
    private QuestMonsterData.StageInfoBase[] qMonsList      ///< クエスト実行時のクエスト時モンスターリスト
                                                = null;

    private StartBattleKind         startBattleKind;        ///< スタートバトルの種別

    private ClearUserData.Info      clearUserInfo;          ///< クリアユーザー情報

    /// <summary>
    /// Shared page counter for the map tutorials and the quest-confirm tutorial. Each window's
    /// close callback calls its show method again, which raises the counter to pick the next page.
    /// After the last page, the default case marks the tutorial as seen in SystemData.Tutorial.
    /// </summary>
    private int                     mapTutorialCount = 0;                       ///< チュートリアル表示番号
    private ImageWindow             tutorialWindow;                             ///< チュートリアル用のウインドウ
    
    /** お知らせダイアログ */
    private DialogBase dialog = null;

    /** 解説を見るで呼ばれたか(挙動を変える) */
    private bool isShowSolution = false;

    // イベント取得シーン
    private GetEventInfo getEventScene = null;

    /// <summary>
    /// Set from the raid top result. fadeOutWait_e passes a gutsMagni of 4 when it is exactly 3 and
    /// 1 for any other value. clearSelectedEvent resets it to 0.
    /// </summary>
    private uint useGuts = 0;   ///< 加勢モンスター用ボーナスゲージ|加勢を使う量
    private ObneRix.Event.Raid.RaidBossInfo selectRaidBossInfo = null;     ///< 選択した討伐ボス情報
    /// <summary>
    /// A PvP battle starts, and isTransitionEvent counts as true, only when both the arena id and
    /// the opponent id are non-empty.
    /// </summary>
    private string selectArenaId = null;                ///< 選択したアリーナ情報
    private string selectOpponentId = null;             ///< 選択した対戦ユーザー情報

    /** 遷移戻し時のシーン終了用変数 */
    private ModeQuest.SceneArgument resultParam = null;

    /** 遷移パラメータ */
    private EventTransitionParam eventTransParam;

    /// <summary>
    /// Rebuilt by setTitleBar for the current category. A non-empty _newsLog adds the news button,
    /// and checkForceCancel and forceOpenNews require a non-null cache before forcing news open.
    /// </summary>
    private SystemMenuNewInfoDataCache.NewInfoCache newInfoCache = null;

    /** 早解きボーナス情報データ */
    private EarlyClearBonus.EarlyClearBonusInfo[] earlyClearBonusList = null;

    /** ニュース表示ティッカー開始待ち時間 */
    private float earlyClearBonusTickerWait = 0;

    /** 早解きボーナス表示文字列インデックス */
    private int earlyClearBonusIndex = 0;

    /** ルームモード選択表示オブジェクト */
    private UnityEngine.GameObject selectCoopRoomModeObj = null;
    /** ルームモード選択表示オブジェクトのイージング用スクリプト */
    private EaseInOut selectCoopRoomModeEase = null;

    /** ルームモード選択表示オブジェクトのフレンドのみルーム作成ボタンのタッチリスナ */
    private UIMessageRoot selectCoopRoomModeFriendUIMes = null;
    /** ルームモード選択表示オブジェクトのフリー参加ルーム作成ボタンのタッチリスナ */
    private UIMessageRoot selectCoopRoomModeFreeUIMes = null;
    /** 確認ダイアログフラグ */
    private bool warningCoopDialogFlag = false;

    /** クエスト開始時に組んでいるスロット数 */
    private int coopPlayerCountAtStart = 0;
    
    /// <summary>
    /// One PacketBase shared by the early-clear bonus, clear-deck and friend-list requests. Each
    /// caller sets Delegate and DelegateResult and calls InitPacket before posting, so the reply
    /// reaches that caller's callback.
    /// </summary>
    protected PacketBase packet;

    /** 現在呼び出し中のAPI名 */
    private string currentApiName = string.Empty;

    /** 選択した共闘ルームモード */
    private MatchingPUNObject.ModeType selectCoopRoomModeType = MatchingPUNObject.ModeType.Free_e;

    /** フレンドユーザー名リスト */
    private List<QuestDeckCheckViewCoop.FriendUserNameData> friendUserNameList = new List<QuestDeckCheckViewCoop.FriendUserNameData>();

    /** イベント情報 */
    private static ObneRix.Event.EventInfo eventInfo = null;
    /** 討伐イベント情報 */
    private static ObneRix.Event.Raid.RaidEventList raidEventList = null;
    /** PvPイベント情報 */
    private static ObneRix.Event.PvP.PvPEventList pvpEventList = null;
    /** 初回起動か */
    private static bool firstBoot = true;

    /// <summary>
    /// Prepares the scene: loads the list prefabs, builds the hidden coop backdrop, cleans up PUN
    /// state, clears any event selection and the static event info, registers the event-info
    /// sub-scene, creates and slides in the list views, and adds the packet component.
    /// listItemPrefab must be filled before any list item is created from it.
    /// </summary>
    protected override void AwakeScene()
    {
        CommonUtility.ClearAllIdleTimerDisabled();

        // ●リストビューの要素 プレファブを読み込む -----------------------------
        // 列挙型の数（配列の数）だけ作る
        Array enumData = Enum.GetValues(typeof(ListPrefab));
        // One slot per ListPrefab member. The members are 0, 1 and 2 with no gaps, so (int)loadNum
        // is always a valid index.
        listItemPrefab = new UnityEngine.Object[enumData.Length];
    
        foreach (ListPrefab loadNum in enumData) {
            listItemPrefab[(int)loadNum]
                = Singleton<GUIManager>.GetInstance().LoadUI(loadNum.ToString());
        }
        // --------------------------------------------------------------------
        
        // 共闘背景オブジェクト作成
        {
            UnityEngine.GameObject playBackObj =  SceneBase._guiMng.InstantiateUI("Quest/CoopPlayBack",_uiTrs);
            // The backdrop starts disabled. setCoopBackground turns it on when a coop quest's
            // missions are shown and off again when toSelectQuest runs.
            coopPlayBackObject = playBackObj.AddComponent<CoopQuestBackground>();
            coopPlayBackObject.SetOffsetY(SceneBase._screen.offsetY);
            coopPlayBackObject.SetEnable(false);
        }

        PUNManager punManager = SingletonGO<PUNManager>.GetInstance();
        punManager.Cleanup();

        // eventInfo, raidEventList, pvpEventList and firstBoot are static and outlive this
        // instance. Clearing the selection here and nulling eventInfo below makes each new entry
        // forget the event chosen on an earlier visit.
        clearSelectedEvent();

        // 現在シーンで保有しているイベント情報を削除する
        eventInfo = null;

        // Kept so that UpdateScene can start and poll the event fetch and DefaultCancel can
        // forward cancel presses to it.
        getEventScene = entrySubScene<GetEventInfo>();
        getEventScene.ClearEventInfo();

        createListView();
        easeInUI();

        // Added here so it exists before UpdateScene reaches getEarlyClearBonus_e, which posts
        // through it.
        packet = gameObject.AddComponent<PacketBase>();

        _isSaveOption = false;
    }
    
    /// <summary>
    /// Sets the first phase and reads the menu option. An EventTransitionParam or a raid
    /// TransitionParam sends the later capacity check to the event top. A QuestTop.TransitionParam
    /// opens the battle-lose solution dialog. A ForceSelectQuest presets the quest selection.
    /// Finally, a battle start whose reply was lost is resent, which moves phase to
    /// waitExecuteQuest_e and bypasses the startup fetches.
    /// </summary>
    protected override void StartScene()
    {
        // 基準クエスト情報
        initTitleBar("title_questlist", titleButtonDelegate);

        phase = Phase.getUserQuestData_e;

        ModeQuestMenu.Param param = getIO<Param>();
        object mOption = param.option;

        // Null unless the option itself is an EventTransitionParam. The raid branch below can also
        // fill it, together with the preselected boss.
        eventTransParam = mOption as EventTransitionParam;

        // 復帰時のパラメータ格納
        if (eventTransParam == null) {
            ModeQuest.SceneArgument menuParam = mOption as ModeQuest.SceneArgument;
            if (menuParam != null) {
                if (menuParam.menuParam is ObneRix.Event.Raid.TransitionParam) {
                    ObneRix.Event.Raid.TransitionParam raidParam = menuParam.menuParam as ObneRix.Event.Raid.TransitionParam;

                    eventTransParam = raidParam;
                    selectRaidBossInfo = raidParam.raidBossInfo;

                } else if (menuParam.menuParam is QuestTop.TransitionParam) {
                    transitionProc(menuParam.menuParam as QuestTop.TransitionParam);
                } else if (menuParam.menuParam is ForceSelectQuest) {
                    ForceSelectQuest forceSelectQuest = menuParam.menuParam as ForceSelectQuest;
                    // A quest that is still enabled is preset with QuestSelectAutoTransition
                    // turned on; selectQuest reads this to move straight on to missions or to aim
                    // the map. A disabled quest keeps only its category.
                    if (UserQuestData.IsQuestEnable(forceSelectQuest.questId)) {
                        UserQuestData.QuestSelectAutoTransition = true;
                        UserQuestData.SetQuestSelectInfo( forceSelectQuest.category, forceSelectQuest.questId, string.Empty );
                    } else {
                        UserQuestData.SetQuestSelectInfo(forceSelectQuest.category, string.Empty, string.Empty);
                    }
                }
            }
        }

        playMainMenuBGM();
        allUIEnabled(false);

        if (MasterDataManager.DummyUsedOrInvalidData) {
            // バージョンの不一致が認められた場合は速やかにタイトルへ戻る。
            invalidVersionExitToTitle();
        }

        // バトル開始要求をしたが通信失敗した場合はバトル開始要求を行う
        SystemData.StateInfo stateInfo = SystemData.State;
        // A non-zero BattleId together with _noStartBattleResponse means a start request was sent
        // but its reply never arrived. Solo play resends it with the stored id; coop play discards
        // the stored start info instead.
        if (stateInfo._noStartBattleResponse && UserData.BattleId != 0) {
            if (!stateInfo._isCoopQuest)
            {
                // ----------------------------------------------
                // 不明なバトルIDでの開始要求の為、ソロプレイの場合のみバトル開始リクエスト

                QuestStartBattle.Param param2 = new QuestStartBattle.Param();
                startBattleKind = StartBattleKind.normal_e;
                currentApiName = "StartBattle";

                // Only battleId is sent, and selQuest and selMission are still null.
                // EndSubSceneNotify therefore rebuilds them from the quest and mission ids in the
                // reply and takes the helper saved in SystemData.State.
                param2.battleId = UserData.BattleId;

                entrySubScene<QuestStartBattle>(param2);
                phase = Phase.waitExecuteQuest_e;
            } else {
                // 共闘クエスト時はバトル開始情報を削除する
                SystemData.clearStartBattleInfo(true);
            }
        } else if (!string.IsNullOrEmpty(stateInfo._pvpRequestId)) {
            // PvPバトル開始要求をしたが通信失敗した場合はバトル開始要求を行う
            QuestStartPvPBattle.Param param2 = new QuestStartPvPBattle.Param();
            // The PvP retry reuses the arena, opponent and request ids kept in SystemData.State.
            // They stay there until EndSubSceneNotify clears them after BattleInfo.Save succeeds.
            startBattleKind = StartBattleKind.pvp_e;
            currentApiName = "StartPvPBattle";
            param2.arenaId = stateInfo._pvpRequestArenaId;
            param2.opponentId = stateInfo._pvpRequestOpponentId;
            param2.requestId = stateInfo._pvpRequestId;
            entrySubScene<QuestStartPvPBattle>(param2);
            phase = Phase.waitExecuteQuest_e;
        }
    }
    
    /// <summary>
    /// Called once per frame. Each case either does one step and changes phase, or polls and breaks
    /// until its condition holds. Cases with no body wait for a button delegate, a packet callback
    /// or a sub-scene result to change phase.
    /// </summary>
    protected override void UpdateScene()
    {
        switch(phase)
        {
            case Phase.getUserQuestData_e:

                // Quest data is refetched when its cached copy has expired, and monster-library
                // data when it must be reacquired; only the needed requests are added. The scene
                // pauses while GetUserData runs, and its end in EndSubSceneNotify moves on to
                // getEventInfo_e.
                bool checkServerUpdate = UserQuestData.CheckUpdateTime();
                if (checkServerUpdate || MonsterLibraryDiscoveryFlagLocal.isReacquisitionServer() == true) {
                    GetUserData.Param userParam = new GetUserData.Param();
                    if (checkServerUpdate == true) {
                        userParam.AddRequest( GetUserData.Request.UserQuestData_e );
                    }
                    if (MonsterLibraryDiscoveryFlagLocal.isReacquisitionServer() == true) {
                        userParam.AddRequest(GetUserData.Request.MonsterLibraryData_e);
                    }

                    entrySubScene<GetUserData>(userParam);
                    scenePause();
                } else {
                    phase = Phase.getEventInfo_e;
                }
                break;
                
            case Phase.getEventInfo_e:
                // シーン実行
                getEventScene.StartGetEventInfo(!isShowSolution);

                phase = Phase.waitEventInfoReceive_e;
                break;
                
            case Phase.waitEventInfoReceive_e:
                // A null result means the fetch is still running, so this case runs again on the
                // next frame.
                GetEventInfo.EventResult eventResult = getEventScene.CheckGetEventInfo();

                if (eventResult == null) {
                    // 続行
                    break;
                }

                // 結果を受け取った
                bool receiveEventInfo = true;
                // NO_EVENT clears the local statics and the shared Raid and PvP stores. NO_UPDATE
                // keeps the lists already held. Every other code, including TO_EVENT, takes the
                // lists from the result.
                switch (eventResult.endCode) {
                    case GetEventInfo.END_CODE_NO_EVENT:
                        // イベント無し
                        eventInfo = null;
                        raidEventList = null;
                        pvpEventList = null;
                        ObneRix.Event.Raid.SetRaidEventList(null, null);
                        ObneRix.Event.PvP.SetPvPEventList(null, null);
                        receiveEventInfo = false;
                        break;

                    case GetEventInfo.END_CODE_NO_UPDATE:
                        receiveEventInfo = false;
                        break;

                    // The player chose the event screen (boss appearance dialog), so the scene goes
                    // back to the event top once the load finishes.
                    case GetEventInfo.END_CODE_TO_EVENT:
                        eventTransParam = new EventTransitionParam{menuId = EventTransitionParam.MenuId.BackToEventTop_e};
                        break;
                }

                if (receiveEventInfo) {
                    eventInfo = eventResult.eventInfo;
                    raidEventList = eventResult.raidEventList;
                    pvpEventList = eventResult.pvpEventList;
                }

                // Every end code continues with the early-clear bonus fetch, so the ticker data is
                // requested on every entry.
                phase = Phase.getEarlyClearBonus_e;

                break;
            case Phase.getEarlyClearBonus_e:
                // sceneEnterServerAccess is skipped while isShowSolution is true, as in the list
                // and clear-deck requests. sceneExitServerAccess in the callback runs either way.
                if (!isShowSolution) {
                    sceneEnterServerAccess();
                }

                // The shared packet gets its callback before posting.
                // earlyClearBonusDataPostDelegate sets checkCapacity_e only on success, so phase
                // stays at waitEarlyClearBonus_e until a reply arrives.
                packet.Delegate = new PacketBase.DelegateMethod( earlyClearBonusDataPostDelegate );
                packet.DelegateResult = null;

                packet.InitPacket();
                packet.post("GetEarlyClearBonusData");

                phase = Phase.waitEarlyClearBonus_e;
                break;
            
            // This case has no body: the packet callback moves phase on. On failure, the
            // NetworkErrorHandler sub-scene takes over.
            case Phase.waitEarlyClearBonus_e:
                break;

            // 容量チェック
            case Phase.checkCapacity_e:
                // This case runs for one frame, because toEventTop and toSelectQuest both change
                // phase. UI is re-enabled only on the event path; the map path re-enables it as
                // the map loads.
                if ( eventTransParam != null ) {
                    allUIEnabled(true);

                    toEventTop();

                } else {
                    toSelectQuest();
                }
                // Runs after either branch. dispConfirmBegginerAssistDialog raises its counter on
                // the first qualifying call, so the dialog is offered at most once.
                dispConfirmBegginerAssistDialog();
                break;
                
            // クエスト選択
            case Phase.selectQuest_e:
                selectQuest();
                break;

            // ミッション選択
            case Phase.selectMission_e:
                selectMission();
                break;
                
            // 助っ人選択
            case Phase.selectHelper_e:
                selectHelper();
                break;

            // 共闘モード選択
            case Phase.selectCoopRoomMode_e:
                selectCoopRoomMode();
                break;

            // イベントクエスト選択
            case Phase.selectEvent_e:
                selectEventProc();
                break;

            // クエストクリアユーザー選択
            case Phase.selectClearUser_e:
                selectClearUser();
                break;

            // クリアユーザーのモンスター閲覧
            case Phase.viewMonster_e:
                break;

            // デッキ確認
            case Phase.check_deck_e:
                break;

            // マッチ待機
            case Phase.matchingCoopRoom_e:
                break;

            // クエスト実行
            case Phase.executeQuest_e:
                StartQuestBattle();
                break;

            // クエスト実行
            case Phase.waitExecuteQuest_e:
                break;

            // クエスト開始 フェードアウト
            case Phase.fadeOut_e:
                // A half-second fade before the battle scene change. fadeOutWait_e polls
                // sceneIsFadeEnd until it is done.
                sceneSetFadeOut(0.50f);
                phase = Phase.fadeOutWait_e;
                break;
                
            // クエスト開始 フェードアウト待ち
            case Phase.fadeOutWait_e:
                if (!sceneIsFadeEnd()) {
                    break;
                }

                SceneBase._config.DropTimer = 600;  // ドロップしたブロックボードが6秒で消えるように

                // BattleInfo.Param holds the data that EndSubSceneNotify saved just before setting
                // fadeOut_e. Each battle kind changes to its own scene. The raid kind also passes
                // guts, max guts, escape time, multiplier and finisher flag.
                switch (startBattleKind)
                {
                    case StartBattleKind.normal_e:
                        ModeObnerixQuest.SceneParam obnerixParam = new ModeObnerixQuest.SceneParam();
                        obnerixParam.param = BattleInfo.Param;
                        sceneChange("ModeObnerixQuest", true, obnerixParam);
                        break;

                    case StartBattleKind.pvp_e:
                        ModeObnerixQuest.SceneParam obnerixPvPParam = new ModeObnerixQuest.SceneParam();
                        obnerixPvPParam.param = BattleInfo.Param;
                        sceneChange("ModeObnerixQuestPvP", true, obnerixPvPParam);
                        break;

                    case StartBattleKind.raid_e:
                        ModeObnerixQuestRaid.SceneParam obnerixRaidParam = new ModeObnerixQuestRaid.SceneParam();
                        obnerixRaidParam.param = BattleInfo.Param;
                        obnerixRaidParam.guts = useGuts;
                        // Both raidEventList and selectRaidBossInfo are dereferenced here.
                        // StartQuestBattle checked that both are non-null before sending the raid
                        // start request that led here.
                        obnerixRaidParam.maxGuts = raidEventList.maxEventStamina;
                        obnerixRaidParam.escapeTime = selectRaidBossInfo.escapeTime;

                        // useGuts of exactly 3 gives a multiplier of 4; 0, 1, 2 or any other value
                        // gives 1.
                        if (useGuts == 3)
                        {
                            obnerixRaidParam.gutsMagni = 4;
                        }
                        else
                        {
                            obnerixRaidParam.gutsMagni = 1;
                        }


                        // False only when the raid allows discoverers alone to finish the boss and
                        // the chosen boss was not discovered by this user.
                        obnerixRaidParam.isFinisher = checkEnableFinish();
                        sceneChange("ModeObnerixQuestRaid", true, obnerixRaidParam);
                        break;

                    case StartBattleKind.coop_e:
                        {
                            ModeObnerixQuest.SceneParam coopParam = new ModeObnerixQuest.SceneParam();
                            coopParam.param = BattleInfo.Param;
                            // The friend names from getFriendUserListDelegate and the player count
                            // reported by MatchingCoopRoom are handed to the coop battle scene.
                            coopParam.friendUserNameList = friendUserNameList;
                            coopParam.coopPlayerCountAtStart = coopPlayerCountAtStart;
                            sceneChange("ModeObnerixQuestCoop", true, coopParam);
                        }
                        break;
                        
                    default:
                        Debug.LogError("unknown StartBattleKind:{0} ({1})", startBattleKind.ToString(), (int)startBattleKind);
                        break;
                }

                //------------------------------
                // バトル開始画面に行く前に次開始時に開始判定にならない様に"バトル開始し掛け"情報を落とす
                SystemData.clearStartBattleInfo(false);

                //モデルのリソース破棄
                Singleton<MonsterObjectManager>.GetInstance().ReleaseResource();
                // Monster model and motion resources are released after the scene change has been
                // requested and the start info cleared. This case is reached once, because
                // sceneChange ends the scene.
                Singleton<MonsterMotionManager>.GetInstance().ReleaseResource();
                break;

            // 助っ人ユーザー情報確認
            case Phase.dispFriendUserInfo_e:
                break;

            // 助っ人モンスター情報確認
            case Phase.dispFriendMonsterInfo_e:
                break;
                
            // HOMEに戻る
            case Phase.toHome_e:
                // Exit starts every ease-out without waiting. toHomeWait_e then polls Bye until
                // all of them have finished.
                Exit();
                phase = Phase.toHomeWait_e;
                break;

            // HOMEに戻る待ち
            case Phase.toHomeWait_e:
                if (!Bye()) {
                    break;
                }
                // Reached only once Bye has returned true, which has already called Terminate. The
                // menu then exits with toHome_e.
                menuExit(new SceneBase.EndResult((int)Result.toHome_e));
                break;

            // タイトルに戻る
            case Phase.toTitle_e:
                // A one-second fade. toTitleWait_e re-enables the UI and changes to the Boot scene
                // once the fade has ended.
                sceneSetFadeOut(1.0f);
                phase = Phase.toTitleWait_e;
                break;
                
            // タイトルに戻る待ち
            case Phase.toTitleWait_e:
                if (sceneIsFadeEnd()) {
                    allUIEnabled(true);
                    sceneChange("Boot");
                }
                break;

            // タイトルに戻る待ち
            case Phase.toTitleDialogWait_e:
                break;
                
            // ログイン開始
            case Phase.login_e:
                entrySubScene<Login>();
                phase = Phase.loginWait_e;
                break;

            // ログイン開始待ち
            case Phase.loginWait_e:
                break;
            
            case Phase.resultFadeOutWait_e:
                // リザルトでエラーが出る場合にIsEnded()が信用出来ないので、ここでシーンを始末しないといけない
                if( sceneIsFadeEnd() && resultParam != null ) { 
                    sceneChange("ModeQuest", false, resultParam );
                }
                break;

            // エラー
            case Phase.error_e:
                break;
        }
    }

    /**
     * キャンセルキーデリゲート
     * @return 処理消化顕示
     */
    public override bool DefaultCancel()
    {
        // Returns true only when the event-info sub-scene consumed the cancel press; otherwise it
        // returns false.
        if (null != getEventScene
            && getEventScene.DefaultCancel())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Disables map input while the menu is paused, and ResumeMenu re-enables it. Both do nothing
    /// before the map exists.
    /// </summary>
    public override void PauseMenu()
    {
        if (null != questMap) {
            questMap.SetMapViewEnabled(false);
        }
    }

    public override void ResumeMenu()
    {
        if (null != questMap) {
            questMap.SetMapViewEnabled(true);
        }
    }

    /// デバッグ強制クエストスルー
    /// クエストのミッション選択を強制的にスルーします
    public bool DebugForceCloseMissionList()
    {
        // Acts only in debug builds and only during mission selection. It slides the mission list
        // back, re-enables UI and returns to quest selection, returning true only when it did so.
        if (!Debug.isDebugBuild) {
            return false;
        }

        if (phase != Phase.selectMission_e) {
            return false;
        }

        easeDir = EaseDirection.backward_e;
        easeOutListView(mlView);
        allUIEnabled(true);
        toSelectQuest();

        return true;
    }

    /// <summary>
    /// Starts the ease-out of each part that is open: the map, the active list, the event top, the
    /// deck views and the coop mode panel. It does not wait and always returns true; Bye reports
    /// completion.
    /// </summary>
    public override bool Exit()
    {
        if (null != questMap)
            questMap.Exit();

        if (null != activeLV) {
            easeDir = EaseDirection.backward_e;
            ListViewBase exitingLV = activeLV;
            easeOutListView(exitingLV);
            activeLV = exitingLV;
        }

        EventTopBase eventScene = getSubScene<EventTopBase>();
        if (null != eventScene) {
            eventScene.Exit();
        }

        if (null != deckView) {
            deckView.easeOutUI();
        }

        if (null != clearDeckView) {
            clearDeckView.easeOutUI();
        }

        // The coop mode panel slides down, and the ease reference is dropped so it is not eased
        // out a second time. DestroyScene destroys the panel object itself.
        if (null != selectCoopRoomModeEase) {
            selectCoopRoomModeEase.down();
            selectCoopRoomModeEase.playEaseOut();
            selectCoopRoomModeEase = null;
        }

        return true;
    }

    /// <summary>
    /// Returns false while the map has not ended, the active list is still tweening or the event
    /// top is not done. Only when all three are finished does it call Terminate and return true, so
    /// toHomeWait_e keeps polling each frame.
    /// </summary>
    public override bool Bye()
    {
        if (null != questMap && !questMap.IsEnded()) {
            return false;
        }
        
        if (null != activeLV && activeLV.IsTweening) {
            return false;
        }

        EventTopBase eventScene = getSubScene<EventTopBase>();
        if (null != eventScene && !eventScene.Bye()) {
            return false;
        }

        Terminate();

        return true;
    }

    /// <summary>
    /// Destroys the tutorial window and the coop mode panel. It also restores the shared title
    /// bar's text color and button animation, which toSelectMission and the other selection steps
    /// change.
    /// </summary>
    protected override void DestroyScene()
    {
        base.DestroyScene();

        // チュートリアルウィンドウの始末
        if (null != tutorialWindow) {
            GameObject.Destroy( tutorialWindow.gameObject );
            tutorialWindow = null;
        }

        if (null != selectCoopRoomModeObj) {
            UnityEngine.GameObject.Destroy(selectCoopRoomModeObj);
        }

        ModeQuestMenu.titleBar.ResetTitleTextColor();
        ModeQuestMenu.titleBar.ButtonAnimationEnabled = true;
    }
    
    // 前画面へ戻る
    protected void returnPrevScene()
    {
        // Slides away the list that the current phase shows, or closes the monster display. In
        // every case it then re-enables UI and returns to quest selection.
        if (phase == Phase.selectHelper_e) {
            // クエスト確認画面から
            easeDir = EaseDirection.backward_e;
            easeOutListView(hlView);
        }
        else if (phase == Phase.selectMission_e) {
            // 助っ人かミッション確認画面から
            easeDir = EaseDirection.backward_e;
            easeOutListView(mlView);
        }
        else if (phase == Phase.viewMonster_e && null != monsDispScene) {
            // モンスター詳細はクイック表示なのでフェードアウトはない
            monsDispScene.Exit();
            monsDispScene = null;
        }
        
        allUIEnabled( true );
        toSelectQuest();
    }

    //===============================================
    // override
    //===============================================
    protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
    {
        // Dispatches on the ended sub-scene's type: battle starts, battle ends, stamina recovery,
        // network errors, user data fetch, deck check, event tops, image dialogs, clear deck and
        // coop matching. Most branches set phase or call a to... helper, so the next UpdateScene
        // frame continues from there.
        Type type = endScene.GetType();
        int endCode = result.EndCode;

        // バトル開始からの帰還
        if (endScene is StartBattleBase)
        {
            StartBattleBase.Result res = result as StartBattleBase.Result;
            if (null == res) {
                setError( Error.Code.unknown_error_e );
                return;
            }

            // A start-battle sub-scene reports success with Result.toHome_e, which is 0. Any other
            // end code is a server result code, which startBattleErrorHandler turns into an error
            // or a step back.
            if (endCode != (int)Result.toHome_e) {
                allUIEnabled( true );
                startBattleErrorHandler(type, endCode);
            } else {
                QuestParam questParam = new QuestParam();

                QuestMonsterData questMonsData = new QuestMonsterData();

                // The current deck's monsters are looked up once and passed into QuestParam by
                // each battle kind.
                UserMonsterData.Info[] deckMonsterInfo = UserMonsterData.GetMonsters(UserData.GetDeck(-1));

                // ●バトルを開始する
                if (type == typeof(QuestStartBattle)) {

                    QuestStartBattle.StartBattle startBattle = res.battleInfo as QuestStartBattle.StartBattle;
                    if (null == startBattle) {
                        setError( Error.Code.unknown_error_e );
                        return;
                    }

                    // Continue data and stage monsters come from the reply. The battle id is also
                    // stored in UserData so that a lost reply can be resent by StartScene.
                    battleId = startBattle.battleId;
                    qMonsList = startBattle.stageList;
                    continuePoint = startBattle.continuePoint;
                    continueLimitNum = startBattle.continueLimitNum;

                    UserData.BattleId = battleId;

                    // クエスト/助っ人情報が抜けてるよ
                    if (null == selQuest) {
                        // selQuest is null after StartScene resent a lost start. Quest, mission
                        // and category are then rebuilt from the ids in the reply, and the helper
                        // from the copy saved by friendSelectItemDelegate. Missing ids or unknown
                        // data end in unknown_error_e.
                        if (null == startBattle.questId || null == startBattle.missionId) {
                            setError( Error.Code.unknown_error_e );
                            return;
                        }

                        nowCategory = (ObneRix.QuestCategory)QuestData.getCategory(startBattle.questId);
                        selQuest = QuestData.getQuestInfo(startBattle.questId);
                        selMission = MissionData.getMissionInfo(startBattle.questId, startBattle.missionId);

                        // ここで選択してる助っ人を検索できないので退避済みのユーザー情報を。
                        SystemData.StateInfo stateInfo = SystemData.State;
                        selHelper = stateInfo._noStartBattleHelper;
                        if (null == selQuest || null == selMission) {
                            setError( Error.Code.unknown_error_e );
                            return;
                        }
                    }

                    // The stamina values in the reply replace the local ones and reschedule the
                    // full-stamina notification.
                    consumeStamina(startBattle.nowStamina, startBattle.maxStamina, startBattle.lastUpdateStaminaDate);

                    // Stores the chosen quest and mission as the current selection, which
                    // selectQuest reads back when the map is built on a later visit.
                    UserQuestData.SetQuestSelectInfo( nowCategory, selQuest.questId, selMission.missionId );

                    // True only when event info exists and lists this quest id.
                    bool isEvent = eventInfo != null && eventInfo.checkValidEventInfo(selQuest.questId);

                    BattleInfo.BattleType bType = BattleInfo.BattleType.normal_e;
                    questMonsData.initData(qMonsList);
                    // A coop battle gets a null helper and the coop_e battle type; a solo battle
                    // passes selHelper with the normal type.
                    if (selQuest != null && selQuest.isCoop() == true) {
                        questParam.initParam(battleId, nowCategory, selQuest, selMission, null,
                                            questMonsData, continuePoint, deckMonsterInfo, continueLimitNum, isEvent);
                        bType = BattleInfo.BattleType.coop_e;
                    } else {
                        questParam.initParam(battleId, nowCategory, selQuest, selMission, selHelper,
                                        questMonsData, continuePoint, deckMonsterInfo, continueLimitNum, isEvent);
                    }
                    BattleInfo.CreateTmpData(bType, UserData.GetStatus(), questParam);
                    BattleInfo.Save();
                } else if (type == typeof(QuestStartRaidBattle)) {

                    QuestStartRaidBattle.StartRaidBattle startRaid = res.battleInfo as QuestStartRaidBattle.StartRaidBattle;
                    if (null == startRaid) {
                        setError( Error.Code.unknown_error_e );
                        return;
                    }

                    battleId = startRaid.battleId;
                    qMonsList = startRaid.stageList;

                    questMonsData.initData(qMonsList);

                    questParam.initRaidParam(battleId, selHelper, selReinforce,
                                        questMonsData, deckMonsterInfo);
                    // Raid data also records useGuts, the raid id and the raid's max event
                    // stamina. Unlike the normal and PvP paths, no stamina is applied here.
                    BattleInfo.CreateTmpData(BattleInfo.BattleType.raid_e, UserData.GetStatus(), questParam, useGuts, raidEventList.raidId, raidEventList.maxEventStamina);
                    BattleInfo.Save();
                } else if (type == typeof(QuestStartPvPBattle)) {
                        
                    QuestStartPvPBattle.StartPvPBattle startPvP = res.battleInfo as QuestStartPvPBattle.StartPvPBattle;
                    if (null == startPvP) {
                        setError( Error.Code.unknown_error_e );
                        return;
                    }

                    battleId = startPvP.battleId;
                    qMonsList = startPvP.stageList;
                    continuePoint = startPvP.continuePoint;

                    consumeStamina(startPvP.nowStamina, startPvP.maxStamina, startPvP.lastUpdateStaminaDate);

                    questMonsData.initData(qMonsList);
                    questParam.initPvPParam(battleId, nowCategory,
                                            questMonsData, continuePoint, deckMonsterInfo,
                                            startPvP.arenaInfo, startPvP.opponentData ,  startPvP.retireBp );
                    BattleInfo.CreateTmpData(BattleInfo.BattleType.PvP_e, UserData.GetStatus(), questParam);

                    // The stored PvP request is cleared only when the save succeeds. After a
                    // failed save it remains, so StartScene resends it on the next entry.
                    if (BattleInfo.Save()) {
                        SystemData.setPvPRequestInfo(null, null, null);
                    }
                } else {
                    Debug.LogError("unknown start battle type:{0}", type);
                    setError( Error.Code.unknown_error_e );
                    return;
                }

                UserQuestData.ClearLastUpdate();

                // KPI and achievement tracking start before the scene change, and the user's level
                // before the battle is recorded.
                KPIManager kpi = Singleton<KPIManager>.GetInstance();
                kpi.StartReserveBattleData();
                kpi.SetValue("beforeUserRank", (int)UserData.info.level);
                Singleton<AchievementCountManager>.GetInstance().StartReservePazzleTechniqueInfo();


                // Set only after the battle data has been saved. fadeOut_e then leads to the
                // battle scene change on the following frames.
                NetworkErrorHandler.isBattle = true;
                phase = Phase.fadeOut_e;
            }
        } else if (type == typeof(QuestEndBattle)  ||
                   type == typeof(QuestEndRaidBattle)  ||
                   type == typeof(QuestEndPvPBattle)
        ) {
            // ●バトル終了からの帰還
            // やり直し
            StartQuestBattle();
        } else if(type == typeof(RecoveryStamina)) {
            // スタミナ回復
            switch(endCode)
            {
                // キャンセル
                case (int)RecoveryStamina.Result.none_e:
                    // Cancelling recovery forgets the chosen mission, so the next tap picks
                    // afresh.
                    selMission = null;
                    allUIEnabled( true );
                    break;

                // ミノール不足
                case (int)RecoveryStamina.Result.need_paidpoint_e:
                    scenePause();
                    sceneDialogBox("errShortageMino", (dlg, key, buttonIdx) => {
                        // contMinoを再取得した方がいいだろう
                        ModeQuestMenu.userStatus.Status = UserData.info;
                        menuExit(new SceneBase.EndResult((int)Result.toBuyMino_e));
                    }, null, string.Empty);
                    break;

                // 回復成功
                case (int)RecoveryStamina.Result.recovery_e:
                // 「ゲージ回復薬」を使用した場合
                case (int)RecoveryStamina.Result.recovery_by_item_e:

                    // After recovery the flow continues as if the mission had just been chosen:
                    // the helper list for solo quests, room mode for coop quests.
                    easeDir = EaseDirection.forward_e;
                    allUIEnabled( true );

                    if (!selQuest.isCoop()) {
                        toSelectHelper(false);
                    } else {
                        toSelectCoopRoomMode();
                    }
                    easeOutListView(mlView);
                    break;

                // やり直し
                case (int)RecoveryStamina.Result.invalid_session_key_e:
                    // invalid_session_key_e refreshes the displayed status from UserData before
                    // going back to quest selection.
                    easeDir = EaseDirection.backward_e;
                    easeOutListView(mlView);
                    allUIEnabled( true );
                    ModeQuestMenu.userStatus.Status = UserData.info;
                    toSelectQuest();
                    break;

                // 閉じる
                case (int)RecoveryStamina.Result.no_need_e:
                    easeDir = EaseDirection.backward_e;
                    easeOutListView(mlView);
                    allUIEnabled( true );
                    toSelectQuest();
                    break;
            }
        } else if (type == typeof(NetworkErrorHandler)) {
            // Refreshed_e re-enters the phase whose request is named by currentApiName. Any other
            // API name leaves phase unchanged.
            if (endCode == (int)NetworkErrorHandler.EndCode.Refreshed_e) {
                if (currentApiName == "GetMissionList") {
                    // ミッション選択やりなおし

                    phase = Phase.selectMission_e;
                } else if (currentApiName == "GetHelperList") {
                    // ヘルパー選択やりなおし

                    phase = Phase.selectHelper_e;
                } else if (currentApiName == "GetQuestClearUserList") {
                    // クリアユーザー選択やりなおし

                    phase = Phase.selectClearUser_e;
                }
            } else if (endCode == (int)NetworkErrorHandler.EndCode.Cancel_e
                    || endCode == (int)NetworkErrorHandler.EndCode.Return_e) {
                // Cancel and Return both step back through returnPrevScene.
                returnPrevScene();
            }
        } else if ((endScene.GetType()) == typeof(GetUserData)) {
            // ユーザー情報取得から帰還
            sceneResume();

            // GetUserData is entered both at startup and from questDontExecDelegate, which sets
            // error_e first, so phase tells the two apart.
            switch (phase) {
                // ユーザーデータ取得完了
                case Phase.getUserQuestData_e:
                    // firstBoot is static, so this notification is scheduled once per application
                    // run, not once per visit to the scene.
                    if( firstBoot == true ) {
                        //--------------------------------
                        // ●スタミナが全快時の通知を設定する(初回のみ)
                        SetStaminaNotification();
                        firstBoot = false;
                    }

                    phase = Phase.getEventInfo_e;
                    break;
                // ルーム内にいて、エラーハンドラから帰ってきた時はsetErrorを通っていなくて
                // データ取得出来てないので取得する
                case Phase.error_e:
                    // Refreshes the status and empties the lists and the monster display so stale
                    // entries are not shown again, then fetches event info again.
                    ModeQuestMenu.userStatus.Status = UserData.info;

                    // コードが同じくエラーにひっかかないようにする（同じダイアログが出る事が無いようにする)
                    if (null != mlView) {
                        mlView.removeItemAll();
                    }
                    
                    if (null != hlView) {
                        hlView.removeItemAll();
                    }

                    if (null != monsDispScene) {
                        monsDispScene.Exit();
                        monsDispScene = null;
                    }

                    phase = Phase.getEventInfo_e;
                    break;

                default:
                    Debug.LogError("QuestTop: unknown phase [ {0} ]", phase.ToString());
                    break;

            }

        } else {
            
            // ●助っ人ユーザー情報からの帰還
            if (type == typeof(MonsterDisplay)) {
                // The deck check view is rebuilt only when the monster display was opened from the
                // deck check; showDeckCheck closes the display instead of building the view.
                if (phase == Phase.check_deck_e) { //戦わない人セレクトから帰還
                    createDeckCheckView();
                }
            }
            else if (type == typeof(QuestDeckCheckView) || type == typeof(QuestDeckCheckViewCoop)) {
                // StartBattle_e sets the quest-confirm or event title and starts the battle kind
                // that createDeckCheckView chose.
                if (endCode == (int)QuestDeckCheckView.Result.StartBattle_e) {

                    // クエスト確認を遷移していた場合
                    if (!isTransitionEvent()) {
                        initTitleBar("title_quest_comfirm", titleButtonDelegate);

                    // イベント確認を遷移していた場合
                    } else {
                        initTitleBar("title_event", titleButtonDelegate);
                    }

                    StartQuestBattle();
                }
                else if (endCode == (int)QuestDeckCheckView.Result.ToMatchingCoopRoom_e) {
                    toMatchingCoopRoom();
                }
                else if (endCode == (int)QuestDeckCheckView.Result.ToSellMoster_e) {
                    menuExit(new SceneBase.EndResult((int)Result.toSell_e));
                }
                else if (endCode == (int)QuestDeckCheckView.Result.ToCombine_e) {
                    menuExit(new SceneBase.EndResult((int)Result.toCombine_e));
                }
                else if (endCode == (int)QuestDeckCheckView.Result.ToSlotExtend_e) {
                    menuExit(new SceneBase.EndResult((int)Result.toSlotExtend_e));
                }
                else if (endCode == (int)QuestDeckCheckView.Result.ToTeamEdit_e) {
                    menuExit(new SceneBase.EndResult((int)Result.toTeamEdit_e));
                }
                else if (endCode == (int)QuestDeckCheckView.Result.ToQuest_e) {
                    allUIEnabled( true );
                    toSelectQuest();
                }
                else if (endCode == (int)QuestDeckCheckView.Result.ToCoopRoomMode_e) {
                    // 新しくルームを作成する。

                    initTitleBar("title_coop_play", titleButtonDelegate, true);
                    easeDir = EaseDirection.backward_e;
                    toSelectCoopRoomMode();
                }
                else {
                    // Any other end code steps back. With no helpers it goes to the event top or
                    // the mission list. Otherwise it slides the helper list back in at step 2
                    // without a new request.
                    if (HelperData.GetHelperNum() == 0) {
                        easeDir = EaseDirection.backward_e;
                        if (isTransitionEvent()) {
                            // イベントの場合はイベントトップに戻る。
                            toEventTop();

                        } else if (selMission != null) {
                            toSelectMission(); // 助っ人がいないときは前画面に戻る
                            setTitleBar(nowCategory);
                        }
                    }
                    else {
                        // A mission with a user condition gets a no-helper button on the right of
                        // the title bar.
                        if (selMission != null && !string.IsNullOrEmpty(selMission.userConditionId) == true) {
                            initTitleBar("title_helper", titleButtonDelegate, true, true);
                            ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.noHelper_e);
                        } else {
                            initTitleBar("title_helper", titleButtonDelegate, true);
                        }

                        allUIEnabled( true );
                        easeDir = EaseDirection.backward_e;
                        toSelectHelper(true);   // 助っ人を選択しなおす
                    }
                }
            }
            // イベントトップのシーンから戻ってきた場合
            else if (endScene is EventTopBase) {
                
                // The raid and PvP lists may have changed inside the event top, so the statics and
                // the map are refreshed from the shared stores.
                raidEventList = ObneRix.Event.Raid.GetRaidEventList();
                pvpEventList = ObneRix.Event.PvP.GetPvPEventList();

                if( null != questMap ) {
                    questMap.SetRaidEventList( raidEventList );
                    questMap.SetPvPEventList( pvpEventList );
                }

                // 一時保管
                ObneRix.Event.EventInfo tmpSelEvent = selEvent;

                // 現在情報消す
                clearSelectedEvent();

                // 保管してたのを復帰させる
                selEvent = tmpSelEvent;

                // Starts true. The branches that move on to helper selection, a PvP battle,
                // mission selection or a menu exit clear it, so the quest map is not reopened
                // under them.
                bool changeSceneFlag = true;
                switch(endCode)
                {
                    case (int)EventTopBase.EventTopResult.none_e:
                        {
                            // レイドだった場合
                            if (type == typeof(ObneRix.Event.RaidEventTop))
                            {
                                RaidEventTop.RaidTopReturn raidParam = (result as RaidEventTop.RaidTopReturn);
                                if (null != raidParam)
                                {
                                    // clearSelectedEvent above has already nulled the boss. A
                                    // result that is not a RaidTopReturn therefore leaves no boss,
                                    // and the map is reopened.
                                    selectRaidBossInfo = raidParam.selectedBoss;
                                    useGuts = raidParam.useGuts;
                                }

                                // クエストに入った
                                if (selectRaidBossInfo != null)
                                {
                                    changeSceneFlag = false;

                                    easeDir = EaseDirection.forward_e;
                                    toSelectHelper();
                                }
                            }
                            // PvPだった場合
                            else if (type == typeof(ObneRix.Event.PvPEventTop))
                            {
                                PvPEventTop.PvPTopReturn pvpParam = (result as PvPEventTop.PvPTopReturn);
                                if (null != pvpParam)
                                {
                                    // Each id becomes null when its object is missing, so
                                    // StartQuestBattle is reached only when both are set.
                                    selectArenaId = (null == pvpParam.selectedArena ? null : pvpParam.selectedArena.arenaId);
                                    selectOpponentId = (null == pvpParam.opponentInfo ? null : pvpParam.opponentInfo.gameuserId);
                                }

                                // 対戦ユーザー特定できたらPvPバトル開始
                                if (!string.IsNullOrEmpty(selectArenaId) && !string.IsNullOrEmpty(selectOpponentId))
                                {
                                    changeSceneFlag = false;

                                    startBattleKind = StartBattleKind.pvp_e;
                                    StartQuestBattle();
                                }
                            }
                            else if (type == typeof(ObneRix.Event.SpecialQuestTop))
                            {
                                ObneRix.Event.SpecialQuestTop.SpecialTopReturn eventParam = (result as ObneRix.Event.SpecialQuestTop.SpecialTopReturn);
                                // A chosen special quest goes through selectQuestDecide. When none
                                // was chosen, the category and the stored selection fall back to
                                // normal.
                                selQuest = null == eventParam ? null : eventParam.questInfo;
                                if (null == selQuest)
                                {
                                    nowCategory = QuestCategory.Normal_e;
                                    UserQuestData.SetQuestSelectInfo(nowCategory, string.Empty, string.Empty);
                                }
                                else
                                {
                                    changeSceneFlag = false;
                                    selectQuestDecide(selQuest);
                                }
                            }
                        }
                        break;
                    case (int)EventTopBase.EventTopResult.toBuyMino_e :
                        // Leaving for the currency purchase closes this menu with close_e.
                        changeSceneFlag = false; 
                        menuExit(new SceneBase.EndResult( (int)Result.close_e )); 
                        break ;
                    // After a user-data update the status is refreshed. changeSceneFlag stays
                    // true, so the quest map is reopened.
                    case (int)EventTopBase.EventTopResult.toUpdateUserData_e :
                        allUIEnabled(true);
                        ModeQuestMenu.userStatus.Status = UserData.info; 
                        break ;
                }

                // フラグが立っていたらシーンチェンジ
                if(changeSceneFlag == true) {
                    if( null != questMap ) {
                        questMap.SetMapViewActiveRecursively( true );
                    }
                    nowCategory = QuestCategory.Normal_e;
                    toSelectQuest();
                }
                // eventTransParam is dropped so that later capacity checks open the quest map
                // instead of the event top.
                eventTransParam = null; // Create参照用データを落としておく
            }
            // ダイアログコンバータからの帰還
            else if (type == typeof(ImageDialogConverter)) {
                if (phase == Phase.selectMission_e) {
                    // During mission selection the converted text opens the capture-info banner;
                    // elsewhere it opens the announce dialog. When no dialog opens, UI is
                    // re-enabled here, because no dialog close will do it.
                    if( !createCaptureInfoDialog((result as ImageDialogConverter.Result),1) == true )
                    {
                        allUIEnabled(true);
                    }
                }
                else {
                    if( !createAnnounceDialog((result as ImageDialogConverter.Result),1) == true )
                    {
                        allUIEnabled(true);
                    }
                }
            // クリアユーザー詳細からの帰還
            } else if (type == typeof(ClearDeckView)) {
                // Returning from the clearing-deck view slides the clear user list back in without
                // a new request.
                initTitleBar("title_clear_user", titleButtonDelegate, true);
                
                easeDir = EaseDirection.backward_e;
                easeInListView(clView);
                allUIEnabled(true);

            // マッチング画面からの帰還
            } else if (type == typeof(MatchingCoopRoom)) {
                // When the result is not a PlayerCountResult, the earlier player count is kept.
                MatchingCoopRoom.PlayerCountResult result2 = result as MatchingCoopRoom.PlayerCountResult;
                switch (endCode) {
                    // 開始
                    case (int)MatchingCoopRoom.Result.StartBattle_e:
                        {
                            if (result2 != null) {
                                coopPlayerCountAtStart = result2.coopPlayerCountAtStart;
                            }
                            StartQuestBattle();

                        }
                        break;

                    // 編成確認
                    case (int)MatchingCoopRoom.Result.QuestDeckCheck_e:
                        showDeckCheck();
                        break;

                    // 抜ける
                    case (int)MatchingCoopRoom.Result.SelectCoopRoomMode_e:
                    // 部屋が無くなったので基本的に最初から。
                        toSelectCoopRoomMode();
                        break;
                }
            }
        }
    }

    //===============================================
    // クエスト選択
    //===============================================
    // クエスト選択へ
    void toSelectQuest()
    {
        // Resets the event choice and the coop backdrop. It then refetches quest data if the cache
        // has expired; otherwise it reactivates and resets the map and moves to selectQuest_e or
        // selectEvent_e according to nowCategory.
        clearSelectedEvent();
        // 共闘モードの背景を非表示にする
        setCoopBackground(false);

        phaseStep = 0;

        // クエストの選択状態かどうか戻す
        ModeQuestMenu.titleBar.ResetTitleTextColor();
        if( UserQuestData.CheckUpdateTime() ) {
            // ユーザークエスト情報ストアが無くてクエスト情報切れてる
            phase = Phase.getUserQuestData_e;
        } else {
            if( null != questMap ) {
                questMap.SetMapViewActiveRecursively( true );
                questMap.Reset();
                questMap.SetFade(0.0f);
                questMap.SetMonsterFade(1);
            }
            setTitleBar(nowCategory);
            // A category other than Normal, Event or Special leaves phase unchanged.
            switch(nowCategory) {
                case QuestCategory.Normal_e:
                    phase = Phase.selectQuest_e;
                    break;
                case QuestCategory.Event_e:
                case QuestCategory.Special_e:
                    phase = Phase.selectEvent_e;
                    break;
            }
        }

    }

    // ミッション選択へ
    void toSelectMission()
    {
        // Coop quests get the coop title and its color. Button animation stays off until
        // toEventTop or DestroyScene turns it back on.
        clearSelectedEvent();
        phaseStep = 0;
        if (null != selQuest && selQuest.isCoop())
        {
            ModeQuestMenu.titleBar.Title = "title_coop_play";
            ModeQuestMenu.titleBar.SetTitleTextColor(COOP_TITLE_TEXT_COLOR);
        }
        else
        {
            ModeQuestMenu.titleBar.Title = "title_questlist";
            ModeQuestMenu.titleBar.ResetTitleTextColor();
        }
        ModeQuestMenu.titleBar.ButtonAnimationEnabled = false;
        phase = Phase.selectMission_e;
    }

    // 助っ人選択へ
    // isBack : true :back from brankSceen
    void toSelectHelper(bool isBack = false)
    {
        // isBack true reuses the loaded helper list: step 2 only updates items, and the list
        // slides in at once. false starts a new helper request at step 0.
        if (isBack == true) {
            phaseStep = 2;
            easeInListView(hlView);
            allUIEnabled( true );
        } else {
            phaseStep = 0;
        }
        ModeQuestMenu.titleBar.ButtonAnimationEnabled = false;
        phase = Phase.selectHelper_e;
    }

    // 共闘モード選択へ
    void toSelectCoopRoomMode()
    {
        // The panel and its two button listeners are created on first use and kept. Exit and the
        // back button drop only the ease reference, which is looked up again here.
        if (null == selectCoopRoomModeObj) {
            selectCoopRoomModeObj = SceneBase._guiMng.InstantiateUI("SelectCoopRoomMode");
            SceneBase._screen.setMultiAspectChildTop(selectCoopRoomModeObj);
        }

        if (null != selectCoopRoomModeObj) {
            if (null == selectCoopRoomModeEase) {
                selectCoopRoomModeEase = selectCoopRoomModeObj.GetComponentInChildren<EaseInOut>();
            }

            // フレンドのみルーム作成ボタンのタッチリスナはここで生成する
            if (null == selectCoopRoomModeFriendUIMes) {
                UnityEngine.Transform friendTf = selectCoopRoomModeObj.transform.Find("friends_only");
                if (null != friendTf) {
                    ImageButton imgBtn = (friendTf.gameObject).GetComponent<ImageButton>();
                    if (null != imgBtn) {
                        selectCoopRoomModeFriendUIMes = UIMessageManager.BindButtonMessage<ImageButton>( null, (imgBtn.gameObject), new UIMessage.EventHandler(selectCoopRoomModeFriendOnlyDelegate) );
                    }
                }
            }

            // フリー参加ルーム作成ボタンのタッチリスナはここで生成する
            if (null == selectCoopRoomModeFreeUIMes) {
                UnityEngine.Transform friendTf = selectCoopRoomModeObj.transform.Find("free");
                if (null != friendTf) {
                    ImageButton imgBtn = (friendTf.gameObject).GetComponent<ImageButton>();
                    if (null != imgBtn) {
                        selectCoopRoomModeFreeUIMes = UIMessageManager.BindButtonMessage<ImageButton>( null, (imgBtn.gameObject), new UIMessage.EventHandler(selectCoopRoomModeFreeDelegate) );
                    }
                }
            }
        }

        if (null != selectCoopRoomModeEase) {
            selectCoopRoomModeEase.playEaseIn();
        }

        phaseStep = 0;
        ModeQuestMenu.titleBar.ButtonAnimationEnabled = false;

        initTitleBar("title_coop_mode", titleButtonDelegate, true);

        setAnnounce(AnnounceID.CoopRoomMode_e);

        // Set ahead of the friend-list request that either room-mode button posts.
        currentApiName = "GetFriendUserList";
        phase = Phase.selectCoopRoomMode_e;
    }
    
    // クエストクリアユーザー選択へ
    void toSelectClearUser()
    {
        phaseStep = 0;
        phase = Phase.selectClearUser_e;
    }

    void toEventTop()
    {
        // Hides the right title button. selectEventProc opens the matching event sub-scene on the
        // next frame, at step 0.
        phaseStep = 0;
        ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);
        ModeQuestMenu.titleBar.ButtonAnimationEnabled = true;
        phase = Phase.selectEvent_e;
    }

    // クエスト開始マッチング
    void toMatchingCoopRoom()
    {
        // Stores this user's matching data in the PUN serialized object, if one exists, before
        // entering the matching sub-scene with the quest, mission and event info.
        allUIEnabled(false);
        // モード情報をUserDataに詰め込み

        PUNManager punManager = SingletonGO<PUNManager>.GetInstance();
        PUN pun = punManager.GetPUN();
        if (null != pun) {
            MatchingPUNObject matchingObj = pun.getMySerializeObjectByClassType<MatchingPUNObject>();

            if (null != matchingObj) {
                matchingObj.setMatchingUserData();
            }
        }

        MatchingCoopRoom.SubParam param = new MatchingCoopRoom.SubParam();
        param.quest = selQuest;
        param.mission = selMission;
        param.eventInfo = eventInfo;
        entrySubScene<MatchingCoopRoom>(param);
        phase = Phase.matchingCoopRoom_e;
    }

    /// <summary>
    /// Step 0 builds the map or jumps to a preset special quest. Step 1 waits for the map and then
    /// shows the ticker and the tutorial or news. Step 2 polls the map status every frame until the
    /// player picks a quest or event, or switches map.
    /// </summary>
    void selectQuest()
    {
        switch(phaseStep)
        {
            case 0:
                // A preset special quest that still exists, is still enabled and has auto
                // transition on goes straight to missions. Otherwise toSelectQuest runs, which
                // with nowCategory now Special leads to selectEvent_e.
                if (UserQuestData.SelectCategory == QuestCategory.Special_e)
                {
                    string specialQuestId = UserQuestData.GetSelectQuestId(QuestCategory.Special_e);
                    nowCategory = QuestCategory.Special_e;
                    selQuest = string.IsNullOrEmpty(specialQuestId) ? null : QuestData.getQuestInfo(specialQuestId);
                    if (null == selQuest || !UserQuestData.QuestSelectAutoTransition)
                    {
                        toSelectQuest();
                        break;
                    }
                    if (!UserQuestData.IsQuestEnable(selQuest.questId))
                    {
                        toSelectQuest();
                        break;
                    }


                    toSelectMission();
                }
                else
                {
                    // クエストマップ
                    if (null == questMap)
                    {
                        // The map is created only while questMap is null. Later returns reuse it
                        // through the Reset in toSelectQuest.
                        GameObject obj = SceneBase._guiMng.CreatePanel( "QuestMap", _uiTop ).gameObject;
                        obj.layer = 10;

                        // 指定クエストにどこかにカーソルを持つ場合の為にQuestInfoが必要
                        System.Object dirOveride = null;

                        // 初期の選択状態を復帰
                        nowCategory = QuestCategory.Normal_e;
                        string questId = UserQuestData.GetSelectQuestId(nowCategory);
                        if (!string.IsNullOrEmpty(questId)) {
                            selQuest = QuestData.getQuestInfo(questId);

                            // キャンセルしてるモードならNULL 解放して無い場合は判定無し
                            if (null == dirOveride) {
                                // dirOveride becomes the saved quest only when auto transition is
                                // on and that quest is not yet cleared; in every other case the
                                // map receives null.
                                if (!UserQuestData.QuestSelectAutoTransition) {
                                    dirOveride = null;
                                } else if (null != selQuest && UserQuestData.IsQuestCleared(selQuest.questId)) {
                                    dirOveride = null;
                                } else {
                                    dirOveride = selQuest;
                                }
                            }
                        }

                        if (null == selQuest) {
                            // With no saved quest id, or an id that resolves to null, the latest
                            // quest becomes the map's starting point.
                            selQuest = UserQuestData.GetLatestQuest(1);
                        }

                        questMap = obj.AddComponent<QuestMap>();
                        questMap.CallInitialize();
                        questMap.SetMapBounds( ModeQuestMenu.commonView.GameAreaBounds );
                        questMap.InitQuestMap( selQuest, dirOveride, eventInfo, raidEventList, allUIEnabled, checkForceCancel() );


                        // Auto transition is consumed here, so it applies to one map build only.
                        UserQuestData.QuestSelectAutoTransition = false;

                        // タイトルバーの設定
                        setTitleBar(QuestCategory.Normal_e);
                    }

                    ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.left_e, MenuTitleBar.Kind.home_e);
                    ModeQuestMenu.mainMenu.ButtonEnabled    = true;
                    ModeQuestMenu.userStatus.AvatarEnabled      = true;
                    phaseStep++;
                }
                break;

            case 1:
                // Waits until the map is running or asks for a forced reload.
                if( questMap.IsExec() == false && questMap.IsForceReload() == false) {
                    break;
                }
                // The ticker restarts from the first early-clear bonus entry each time the map
                // becomes ready.
                earlyClearBonusTickerWait = 0;
                earlyClearBonusIndex = 0;
                SetQuestTopTickerMessage();

                // showTutorialDialog returns true only in the deck-check phase, so here it returns
                // false and forceOpenNews runs.
                bool isShowTutorialDialog = showTutorialDialog();
                if (!isShowTutorialDialog) {
                    forceOpenNews();
                }

                ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, true);
                phaseStep++;
                break;

            case 2:
                QuestMap.Status status = questMap.GetStatus();

                updateTitleBar(status.category);

                // nowCategory follows the map's current tab. updateTitleBar above compares against
                // the old value, so the title and news are rebuilt only on a change.
                nowCategory = status.category;

                // A normal-map switch restarts through toSelectQuest, which resets phaseStep to 0.
                if (nowCategory == QuestCategory.Normal_e && questMap.IsChangeMap()) {
                    toSelectQuest();
                }
                else
                if (nowCategory == QuestCategory.Special_e)
                {
                    // Once the special map has ended, it is destroyed, and toSelectQuest leads to
                    // selectEvent_e because the category is Special.
                    if (questMap.IsEnded())
                    {
                        UnityEngine.Object.Destroy(questMap.gameObject);
                        toSelectQuest();
                    }
                }
                else {
                    // 早解きボーナス情報のティッカー表示
                    updateEarlyClearBonusTicker();

                    // Nothing happens while no target is selected or the map is still scrolling.
                    if(null == status.selectInfo || true == status.isMoving ) {
                        break;
                    }
                    // 選択クエスト情報を次シーンへ送る
                    questMap.SetFade(0.5f);
                    questMap.SetMonsterFade(0);
                    questMap.VisibleUI(false);

                    // イベント
                    if (status.selectInfo is EventInfo)
                    {
                        // A valid event destroys the map and opens the event top. selEvent stays
                        // set, so isTransitionEvent is true for the following steps.
                        selEvent = status.selectInfo as EventInfo;
                        if (null == selEvent || !selEvent.isEventType_Valid())
                        {
                            toSelectQuest();
                        }
                        else
                        {
                            // クエスト選択画面シーン状態を解放
                            GameObject.Destroy(questMap.gameObject);

                            // エントリーしたEventID -> EventNoでシーンロード
                            toEventTop();
                        }
                    }
                    else if (status.selectInfo is QuestData.Info)
                    {
                        selectQuestDecide(status.selectInfo as QuestData.Info);
                    }
                    else
                    {
                        // An unknown selection type resets the map and restarts from step 0.
                        Debug.LogError("unknown select type : {0}", status.selectInfo.GetType().FullName);
                        questMap.Reset();
                        phaseStep = 0;
                    }



                }
                break;
        }
    }
    
    /// <summary>
    /// Adds frame time and moves to the next bonus message once more than 10 seconds have passed.
    /// Nothing happens while no bonus list has been received.
    /// </summary>
    private void updateEarlyClearBonusTicker() {

        if (null != earlyClearBonusList) {
            earlyClearBonusTickerWait += UnityEngine.Time.deltaTime;

            const float DISPLAY_INTERVAL = 10.0f;

            // The comparison is strict, so at 60 fps the message changes on the first frame past
            // 10.0 seconds, and the wait then restarts at zero.
            if (DISPLAY_INTERVAL < earlyClearBonusTickerWait) {
                earlyClearBonusTickerWait = 0;

                earlyClearBonusIndex++;
                SetQuestTopTickerMessage();
            }
        }
    }

    /// <summary>
    /// Starting at earlyClearBonusIndex, searches the bonus list circularly for the first entry
    /// that is running now and has text, and shows it. When no entry qualifies, the plain
    /// quest-selection announcement is shown instead.
    /// </summary>
    private void SetQuestTopTickerMessage() {

        string text = string.Empty;

        if (null != earlyClearBonusList) {

            // Wraps an index that has run past the end; for example, index 3 in a three-entry list
            // becomes 0.
            if (earlyClearBonusList.Length <= earlyClearBonusIndex) { 
                earlyClearBonusIndex = 0;
            }

            int searchIndex = earlyClearBonusIndex;

            do {
                if (null != earlyClearBonusList[searchIndex]
                    && null != earlyClearBonusList[searchIndex].startDate
                    && null != earlyClearBonusList[searchIndex].endDate
                    ) {
                    System.DateTime startDate = earlyClearBonusList[searchIndex].startDate.Parse();
                    System.DateTime endDate = earlyClearBonusList[searchIndex].endDate.Parse();
                    System.DateTime nowDate = ObneRix.DateTime.AdjustUtcNow;
                    // A bonus with firstNum above 0 counts as finished once nowCount reaches it;
                    // its end text then shows firstNum. Otherwise the running text shows the
                    // remaining count; for example, firstNum 100 and nowCount 37 replace [num]
                    // with 63.
                    int viewNum = 0;
                    // Only entries whose start and end dates enclose the adjusted UTC time,
                    // inclusive at both ends, produce text.
                    if (startDate <= nowDate && nowDate <= endDate) {
                        // 開催中

                        if (0 < earlyClearBonusList[searchIndex].firstNum
                            && earlyClearBonusList[searchIndex].firstNum <= earlyClearBonusList[searchIndex].nowCount) {
                            // 終了した場合
                            text = earlyClearBonusList[searchIndex].tickerTextEnd;

                            viewNum = earlyClearBonusList[searchIndex].firstNum;

                        } else {
                            text = earlyClearBonusList[searchIndex].tickerTextBeing;

                            viewNum = (earlyClearBonusList[searchIndex].firstNum - earlyClearBonusList[searchIndex].nowCount);
                        }

                        if (null == text) {
                            text = string.Empty;
                        }

                        text = text.Replace("[num]", viewNum.ToString());
                    }
                }

                // When this entry gave no text, the search moves to the next one. Coming back to
                // the starting index ends the loop with the text still empty.
                if (string.IsNullOrEmpty(text)) {
                    searchIndex++;
                    if (earlyClearBonusList.Length <= searchIndex) {
                        searchIndex = 0;
                    }

                    if (searchIndex == earlyClearBonusIndex) {
                        break;
                    }
                }
            } while (string.IsNullOrEmpty(text));

            // Keeps the index of the shown entry, so the next tick starts after it.
            earlyClearBonusIndex = searchIndex;
        }

        // Empty text means no bonus is running, so the quest-selection announcement replaces the
        // ticker.
        if (string.IsNullOrEmpty(text)) {
            setAnnounce(AnnounceID.SelQuest_e);
        } else {
            ModeQuestMenu.ticker.setMessageWithoutKey(text);
        }
    }

    //===============================================
    // ミッションを選択する状態
    //===============================================
    void selectMission()
    {
        // Step 0 requests the mission list. Step 1 waits for it, then builds the list, sets the
        // backdrop and the capture-info button. Step 2 has no case and waits for a list delegate
        // or title button.
        switch(phaseStep)
        {
            // ミッションリスト取得開始
            case 0:
                initMissionList();
                phaseStep++;
                break;
                
            // ミッションリスト取得待ち
            case 1:
                if( mlView.IsLoading ) {
                    break;
                }

                ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.left_e, MenuTitleBar.Kind.back_e);

                if (mlView.status == PacketBase.Status.complete_e) {
                    sceneExitServerAccess();

                    MissionData.Data missionData = mlView.getMissionList(selQuest.questId);
                    makeMissionList(missionData);

                    allUIEnabled( true );

                    //背景の切り替え
                    if (null != selQuest && selQuest.isCoop()) {
                        setCoopBackground(true);
                    } else {
                        setCoopBackground(false);
                    }

                    // checkForceCancel can return true here and clear forceOpenNews, which opens
                    // the capture-info text at once.
                    initQuestCaptureInformationButton( selQuest, checkForceCancel() );

                    phaseStep++;

                }
                else if (mlView.status == PacketBase.Status.error_e) {
                    // On error, phase is parked in error_e and NetworkErrorHandler decides. Its
                    // Refreshed_e end returns to selectMission_e through currentApiName.
                    sceneExitServerAccess();
                    phase = Phase.error_e;
                    
                    entrySubScene<NetworkErrorHandler>(mlView);
                }

                break;
        }
    }

    //===============================================
    // 助っ人（サポート者）選択する状態
    //===============================================
    void selectHelper()
    {
        // Step 0 requests helpers, step 1 builds the list or skips to the deck check, and step 2
        // updates the visible items every frame.
        switch(phaseStep)
        {
            // 助っ人リスト取得開始
            case 0:
                initHelperList();
                phaseStep++;
                break;
                
            // 助っ人リスト取得待ち
            case 1: 
                if( hlView.IsLoading ) {
                    break;
                }

                if (hlView.status == PacketBase.Status.complete_e) {
                    sceneExitServerAccess();
                    allUIEnabled( true );

                    // With no helpers, the list is skipped and the deck check opens without a
                    // helper.
                    if (HelperData.GetHelperNum() == 0) {

                        selHelper = null;
                        showDeckCheck();

                    } else {
                        makeHelperList(HelperData.GetHelpers());
                        phaseStep++;
                    }
                }
                else if (hlView.status == PacketBase.Status.error_e) {
                    sceneExitServerAccess();
                    phase = Phase.error_e;
                    
                    entrySubScene<NetworkErrorHandler>(hlView);
                }
                break;
                
            case 2:
                // Updates the visible list items every frame while the helper list is shown.
                hlView.listItemUpdate();
                break;
        }
    }

    //===============================================
    // ルームモード選択する状態
    //===============================================
    void selectCoopRoomMode()
    {
        // Re-enables UI on the first frame only. The room mode is chosen through the two panel
        // button delegates.
        switch(phaseStep)
        {
            case 0:
                allUIEnabled(true);
                phaseStep++;
                break;

            case 1:
                break;
        }
    }

    //===============================================
    // イベントクエスト選択する状態
    //===============================================
    void selectEventProc()
    {
        // Step 0 opens the right event sub-scene once. Step 1 only advances the special-quest
        // ticker. The sub-scene's end returns through EndSubSceneNotify.
        switch(phaseStep)
        {
        case 0:
            QuestMonsterBonusData.clearQuestId();
            if (nowCategory == QuestCategory.Special_e)
            {
                earlyClearBonusTickerWait = 0;
                earlyClearBonusIndex = 0;
                SetQuestTopTickerMessage();

                ObneRix.Event.SpecialQuestTop.SpecialTopParam param = new ObneRix.Event.SpecialQuestTop.SpecialTopParam();
                if (null != selQuest)
                {
                    param.isBack = (2 == selQuest.category); //探索中の場合遷移元は探索クエストへの戻りを考慮
                }
                entrySubScene<ObneRix.Event.SpecialQuestTop>(param);
            }
            else
            {
                // イベント時の情報調査 開始
                if (null == eventInfo || !eventInfo.isEventType_Valid())
                {
                    // Missing or invalid event info falls back to normal quest selection.
                    nowCategory = QuestCategory.Normal_e;
                    toSelectQuest();
                    break;
                }

                // PvPの場合の処理
                if (eventInfo.isEventType_PvP())
                {
                    ObneRix.Event.PvPEventTop.PvPTopParam param = new ObneRix.Event.PvPEventTop.PvPTopParam();
                    param.selectedArenaId = null;
                    param.eventInfo = eventInfo;
                    entrySubScene<ObneRix.Event.PvPEventTop>(param);
                }
                // レイドボス/ポイントの場合の処理
                else if (eventInfo.isEventType_Boss() || eventInfo.isEventType_Point())
                {
                    selMission = null;   // 一応、通常のクエストで最後にフラグが残ってる病対策
                    ObneRix.Event.RaidEventTop.RaidTopParam param = new ObneRix.Event.RaidEventTop.RaidTopParam();
                    // The raid top receives any boss and transition parameter preset by
                    // StartScene.
                    param.selectedBoss = selectRaidBossInfo;
                    param.transParam = eventTransParam;
                    param.eventInfo = eventInfo;
                    entrySubScene<ObneRix.Event.RaidEventTop>(param);
                }
                else
                {
                    Debug.LogError("unknown event type:{0}", eventInfo.eventType);
                    toSelectQuest();
                    break;
                }
            }
            

            // The map view is switched off while an event sub-scene is open. toSelectQuest and
            // EndSubSceneNotify switch it back on.
            if (null != questMap) {
                questMap.SetMapViewActiveRecursively( false );
            }

            phaseStep++;
            break;

        case 1:
            if (nowCategory == QuestCategory.Special_e)
            {
                updateEarlyClearBonusTicker();
            }
            break;
        }
    }

    //===============================================
    // クリアユーザー選択する状態
    //===============================================
    void selectClearUser()
    {
        // Same three-step flow as selectHelper, for the users who cleared the chosen mission.
        switch(phaseStep)
        {
            // クリアユーザーリスト取得開始
            case 0:
                initClearUserList();
                phaseStep++;
                break;
                
            // クリアユーザーリスト取得待ち
            case 1:
                if( clView.IsLoading ) {
                    break;
                }

                ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.left_e, MenuTitleBar.Kind.back_e);

                if (clView.status == PacketBase.Status.complete_e) {
                    sceneExitServerAccess();
                    allUIEnabled( true );

                    // With no clearing users, a dialog returns to mission selection. phaseStep
                    // still advances to 2, so the list is not requested again.
                    if (ClearUserData.GetClearUserNum() == 0) {
                        sceneDialogBox("quest_clear_not_found", (instance, key, buttonIdx) => {
                            easeDir = EaseDirection.backward_e;
                            toSelectMission();
                        }, string.Empty, string.Empty);
                    } else {
                        makeClearUserList(ClearUserData.GetClearUsers());
                    }
                    phaseStep++;
                }
                else if (clView.status == PacketBase.Status.error_e) {
                    sceneExitServerAccess();
                    phase = Phase.error_e;
                    
                    entrySubScene<NetworkErrorHandler>(clView);
                }
                break;
                
            case 2:
                clView.listItemUpdate();
                break;
        }
    }

    // ミッションリスト作成
    public void makeMissionList(MissionData.Data mission)
    {
        // Null data logs an error and exits the scene without building a list.
        if (mission == null)
        {
            Debug.LogError("Mission is null");
            Exit();
            return;
        }

        MissionData.Info[] missionInfo = mission.missionList;

        mlView.removeItemAll();
        MissionListItem item;

        int count = 0;

        // The clear-player button is hidden on every item of a coop quest.
        bool isCoop = null != selQuest && selQuest.isCoop();

        // missionInfoに問い合わせて、
        // それぞれの質問ボタン用のリストアイテムを作り、リストビューに追加
        foreach(MissionData.Info info in missionInfo)
        {
            // Disabled missions are skipped and not counted.
            if (!UserQuestData.IsMissionEnabled(info.questId, info.missionId))
            {
                continue;
            }

            item = mlView.createItem<MissionListItem>(info.missionName, listItemPrefab[(int)ListPrefab.MissionList]);
            item.cleared = UserQuestData.IsMissionCleared(info.questId, info.missionId);
            item.ClickDelegate = missionSelectItemDelegate;
            item.ClearPlayerButton = clearPlayerDelegate;
            item.EnableClearPlayerButton = !isCoop;
            item.MissionInfo = info;

            count++;
        }

        // With no enabled mission, a dialog returns to quest selection, and phase is parked in
        // error_e, whose case does nothing, until then.
        if (0 == count) {
            sceneDialogBox("no_mission", (instance, key, buttonIdx) => {
                toSelectQuest();
            }, string.Empty, string.Empty);
            phase = Phase.error_e;
            return;
        }

        // The list is sorted after all items are added. The title bar then shows back but not
        // next.
        mlView.execSort();

        setAnnounce(AnnounceID.SelMission_e);
        ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.left_e, true);
        ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);
        ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, true);

        mlView.ScrollPosition = Vector3.zero;
        easeInListView(mlView);
    }

    // 助っ人リスト作成
    void makeHelperList(HelperData.Info[] helper)
    {
        // Creates one info record per helper, then binds list items only to the records inside the
        // panel's visible range; the rest are bound by the list view while scrolling.
        hlView.removeItemInfoAll();

        HelperListItemInfo itemInfo;
        // 助っ人情報のリストビューアイテムに情報を埋め込んでぶら下げる
        foreach(HelperData.Info info in helper)
        {
            itemInfo = null;
            // The key is the running record count in three digits plus the nickname; for example,
            // the third helper named abc gets 002abc.
            itemInfo = hlView.createItemInfo<HelperListItemInfo>(hlView.ItemInfoCount.ToString("000") + info.nickname);

            if (null != itemInfo) {
                itemInfo.HelperInfo = info;
            }
        }
        // 項目のソート
        hlView.repositionItem();


        // 見える範囲決定
        hlView.ResetListItems();

        Vector4 clipRange = hlView.Panel.clipRange;

        // The visible band is the clip center y plus and minus half the clip height. For example,
        // y 0 and height 600 give top 300 and bottom -300.
        float top = clipRange.y + clipRange.w * 0.50f;
        float btm = clipRange.y + clipRange.w * -0.50f;

        HelperListItem hlItem;
        foreach(ListItemInfo info in hlView.getItemInfos()) {
            HelperListItemInfo hlItemInfo = (HelperListItemInfo)info;
            hlItem = null;
            if (null != hlItemInfo) {
                if( hlItemInfo.IsRange( top, btm ) == true ) {
                    hlItem = hlView.getEmptyListItem();

                    // 空が無かったら範囲検索で
                    if( null == hlItem && true == hlView.CheckListItemNum() ) {
                        hlItem = createHelperListItem();
                    }

                    if( null != hlItem ) {
                        hlItem.ItemInfo = hlItemInfo;
                    }
                }
            }
        }

        setAnnounce(AnnounceID.SelFriend_e);

        // A mission with a user condition also gets a no-helper button on the right.
        if (null != selMission && !string.IsNullOrEmpty(selMission.userConditionId) == true) {
            initTitleBar("title_helper", titleButtonDelegate, true, true);
            ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.noHelper_e);
        } else {
            initTitleBar("title_helper", titleButtonDelegate, true);
        }
        
        hlView.ScrollPosition = Vector3.zero;
        easeInListView(hlView);
    }

    /**
     * @brief   クリアユーザーリストの作成
     * @param [in]  userData    ユーザーデータ情報
     */
    private void makeClearUserList(ClearUserData.Info[] userData)
    {
        // Builds the clear user list the same way as makeHelperList: keyed info records, then
        // items bound to the records in the visible band.
        clView.removeItemInfoAll();

        ClearUserListItemInfo itemInfo;
        // クリアユーザー情報のリストビューアイテムに情報を埋め込んでぶら下げる
        foreach (ClearUserData.Info info in userData) {
            itemInfo = null;
            itemInfo = clView.createItemInfo<ClearUserListItemInfo>(clView.ItemInfoCount.ToString("000") + info.nickname);
            
            if (null != itemInfo) {
                itemInfo.ClearUserInfo = info;
            }
        }

        clView.repositionItem();


        clView.ResetListItems();

        Vector4 clipRange = clView.Panel.clipRange;

        float top = clipRange.y + clipRange.w * 0.50f;
        float btm = clipRange.y + clipRange.w * -0.50f;

        ClearUserListItem cuItem;
        foreach (ListItemInfo info in clView.getItemInfos()) {

            ClearUserListItemInfo userItemInfo = (ClearUserListItemInfo)info;

            cuItem = null;
            if (null != userItemInfo) {
                if (userItemInfo.IsRange(top, btm) == true) {

                    cuItem = clView.getEmptyListItem();

                    // 空が無かったら範囲検索で
                    if (null == cuItem && true == clView.CheckListItemNum()) {
                        cuItem = createClearUserListItem();
                    }

                    if (null != cuItem) {
                        cuItem.ItemInfo = userItemInfo;
                    }
                }
            }
        }

        setAnnounce(AnnounceID.SelClearUser_e);
        initTitleBar("title_clear_user", titleButtonDelegate, true);

        clView.ScrollPosition = Vector3.zero;
        easeInListView(clView);
    }

    // 告知文をセット
    void setAnnounce(AnnounceID aid)
    {
        // The enum value indexes _announceKey directly.
        ModeQuestMenu.ticker.setMessage(_announceKey[(int)aid]);
    }

    /// <summary>
    /// Switches the menu background type and toggles the coop backdrop. Enabling passes _easeTime
    /// scaled by FPS over 60; for example, FPS 30 halves it.
    /// </summary>
    void setCoopBackground(bool isenable)
    {
        if (null == coopPlayBackObject) {
            return ;
        }

        if (null != ModeQuestMenu._backgroundMino) {                // メニュー背景画像更新

            ModeQuestMenu._backgroundMino.SetType(isenable ? BackgroundMino.Type.Coop_e : BackgroundMino.Type.Normal_e);
        }

        if (isenable == true) {
            coopPlayBackObject.SetEnable(true, 0.0f, 1.0f, _easeTime * (SceneBase._config.FPS / 60f));
        }else
        {
            coopPlayBackObject.SetEnable(false);
        }
    }

    /// <summary>
    /// Returns true only when the deck-check phase shows the quest-confirm tutorial, which happens
    /// while its counter in SystemData.Tutorial is still 0.
    /// </summary>
    bool showTutorialDialog()
    {
        SystemData.TutorialInfo tutorialInfo = SystemData.Tutorial;

        // ●クエスト選択
        if (phase == Phase.selectQuest_e) {
            
        }
        // ●デッキ確認
        else if (phase == Phase.check_deck_e) {
            
            if (tutorialInfo.questConfirm == 0) {
                mapTutorialCount = 0;
                showQuestConfirmTutorialDialog();
                return true;
            }
            
        }
        
        return false;
    }

    /// <summary>
    /// Shows the map tutorial pages one at a time: each window's close callback calls back in here,
    /// and mapTutorialCount picks the next page. Normal maps have three pages and special maps two.
    /// </summary>
    void showMapTutorialDialog()
    {
        SystemData.TutorialInfo tutorialInfo = SystemData.Tutorial;
        QuestMap.Status status = questMap.GetStatus();
        if (null == status) {
            return;
        }
        if (status.category == QuestCategory.Normal_e && tutorialInfo.normalMap == 0) {

            switch (mapTutorialCount) {
                case 0:
                    // クエスト選択マップの基本操作
                    ++ mapTutorialCount;
                    ModeQuestMenu.mainMenu.ButtonEnabled = false;
                    ModeQuestMenu.userStatus.AvatarEnabled = false;
                    tutorialWindow = ImageWindow.CreateImageDialgWindow( TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogTitleLib, "NormalMapTutorial01"),
                                                            TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogMainLib, "NormalMapTutorial01"),
                                                            "map_tutorial01", openFinishedTutorial, closeFinishedTutorial );
                    break;


                case 1:
                    // 巣の説明
                    ++ mapTutorialCount;
                    ModeQuestMenu.mainMenu.ButtonEnabled = false;
                    ModeQuestMenu.userStatus.AvatarEnabled = false;
                    tutorialWindow = ImageWindow.CreateImageDialgWindow( TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogTitleLib, "NormalMapTutorial02"),
                                                            TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogMainLib, "NormalMapTutorial02"),
                                                            "map_tutorial02", openFinishedTutorial, closeFinishedTutorial );
                    break;


                case 2:
                    // クエストの説明
                    ++ mapTutorialCount;
                    ModeQuestMenu.mainMenu.ButtonEnabled = false;
                    ModeQuestMenu.userStatus.AvatarEnabled = false;
                    tutorialWindow = ImageWindow.CreateImageDialgWindow( TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogTitleLib, "NormalMapTutorial03"),
                                                            TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogMainLib, "NormalMapTutorial03"),
                                                            "map_tutorial03", openFinishedTutorial, closeFinishedTutorial );
                    break;


                // Past the last page the tutorial counter is raised and saved, so these pages are
                // not shown again, and map input and menus are re-enabled.
                default:
                    tutorialInfo.normalMap++;
                    SystemData.Tutorial = tutorialInfo;
                    
                    questMap.SetMapViewEnabled(true);
                    allUIEnabled(true);
                    ModeQuestMenu.mainMenu.ButtonEnabled = true;
                    ModeQuestMenu.userStatus.AvatarEnabled = true;
                    break;
            }
        } else if (status.category == QuestCategory.Special_e && tutorialInfo.eventMap == 0) {
            switch (mapTutorialCount) {
            case 0:
                // イベントクエスト選択マップの基本操作
                ++mapTutorialCount;
                ModeQuestMenu.mainMenu.ButtonEnabled = false;
                ModeQuestMenu.userStatus.AvatarEnabled = false;
                tutorialWindow = ImageWindow.CreateImageDialgWindow(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogTitleLib, "EventMapTutorial01"),
                                                        TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogMainLib, "EventMapTutorial01"),
                                                        "map_tutorial04", openFinishedTutorial, closeFinishedTutorial);
                break;

            case 1:
                // 探索クエストの挑戦時間と諸注意
                ++mapTutorialCount;
                ModeQuestMenu.mainMenu.ButtonEnabled = false;
                ModeQuestMenu.userStatus.AvatarEnabled = false;
                tutorialWindow = ImageWindow.CreateImageDialgWindow(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogTitleLib, "EventMapTutorial02"),
                                                        TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogMainLib, "EventMapTutorial02"),
                                                        "map_tutorial05", openFinishedTutorial, closeFinishedTutorial);
                break;

            default:
                tutorialInfo.eventMap++;
                SystemData.Tutorial = tutorialInfo;

                questMap.SetMapViewEnabled(true);
                allUIEnabled(true);
                ModeQuestMenu.mainMenu.ButtonEnabled = true;
                ModeQuestMenu.userStatus.AvatarEnabled = true;
                break;
            }
        }
    }

    /// <summary>
    /// Shows the single quest-confirm page and, once it closes, saves the raised counter and
    /// re-enables UI.
    /// </summary>
    void showQuestConfirmTutorialDialog()
    {
        SystemData.TutorialInfo tutorialInfo = SystemData.Tutorial;
        
        if (tutorialInfo.questConfirm == 0) {
            switch (mapTutorialCount) {
                case 0:
                    // クエスト確認画面の基本操作
                    ++ mapTutorialCount;
                    ModeQuestMenu.mainMenu.ButtonEnabled = false;
                    ModeQuestMenu.userStatus.AvatarEnabled = false;
                    tutorialWindow = ImageWindow.CreateImageDialgWindow( TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogTitleLib, "QuestConfirmTutorial01"),
                                                            TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogMainLib, "QuestConfirmTutorial01"),
                                                            "help_0309_01", openFinishedTutorial, closeFinishedQuestConfirmTutorial );
                    break;

                default:
                    tutorialInfo.questConfirm++;
                    SystemData.Tutorial = tutorialInfo;
                    
                    if( null != questMap ) {
                        questMap.SetMapViewEnabled(true);
                    }
                    allUIEnabled(true);
                    ModeQuestMenu.mainMenu.ButtonEnabled = true;
                    ModeQuestMenu.userStatus.AvatarEnabled = true;
                    break;
            }
        }
    }
    
    /// <summary>
    /// Blocks map input while a tutorial window is open.
    /// </summary>
    void openFinishedTutorial( ImageWindow window )
    {
        if( null != questMap ) {
            questMap.SetMapViewEnabled(false);
        }
    }
    
    void closeFinishedTutorial( ImageWindow window )
    {
        showMapTutorialDialog();
    }
    
    void closeFinishedQuestConfirmTutorial( ImageWindow window )
    {
        showQuestConfirmTutorialDialog();
    }

    /// <summary>
    /// True when the entry option asked for forced news. During mission selection it also consumes
    /// the flag; elsewhere it is true only when news data exists, and it leaves the flag for
    /// forceOpenNews.
    /// </summary>
    bool checkForceCancel()
    {
        ModeQuestMenu.Param param = getIO<Param>();
        ModeQuest.SceneArgument menuParam = param.option as ModeQuest.SceneArgument;
        if (null != menuParam) {
            ForceSelectQuest forceSelectQuest = menuParam.menuParam as ForceSelectQuest;
            if (null != forceSelectQuest && forceSelectQuest.forceOpenNews) {
                if (phase == Phase.selectMission_e) {
                    forceSelectQuest.forceOpenNews = false;
                    return true;
                }
                if (newInfoCache != null) {
                    return true;
                }
            }
        }
        return false;
    }

    /** お知らせを強制的に表示する */
    private void forceOpenNews()
    {
        // Opens the news once when a ForceSelectQuest asked for it. The flag is cleared even when
        // there was no news to show.
        ModeQuestMenu.Param param = getIO<Param>();
        ModeQuest.SceneArgument menuParam = param.option as ModeQuest.SceneArgument;
        if (null != menuParam) {
            ForceSelectQuest forceSelectQuest = menuParam.menuParam as ForceSelectQuest;
            if (null != forceSelectQuest && forceSelectQuest.forceOpenNews) {

                if (newInfoCache != null)
                {
                    createAnnounceWindow( newInfoCache._newsLog );
                    allUIEnabled(false);
                }
                forceSelectQuest.forceOpenNews = false;
            }
        }
    }

    /// <summary>
    /// Defaults to allowing the finishing blow. It is denied only when the raid has
    /// DISCOVERER_IS_FINISHER and the chosen boss was not discovered by this user.
    /// </summary>
    bool checkEnableFinish()
    {
        bool retFlag = true;

        if (null == raidEventList || null == raidEventList.exParam || null == selectRaidBossInfo) {
            return retFlag;
        }

        //発見者のみとどめを刺せるかの判定
        bool containsFinisher = raidEventList.IsContainsExParam( "DISCOVERER_IS_FINISHER" );
        if ( containsFinisher && false == selectRaidBossInfo.IsDiscoverer ) {
            retFlag = false;
        }

        return retFlag;
    }

    // タイトルのボタンデリゲート
    bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
    {
        // The left button acts as back for the current phase, and the right button as next, news,
        // capture info or start. Returns true when the press was handled.
        bool result = false;

        switch(buttonSide)
        {
            // 戻るボタン
            case MenuTitleBar.Button.left_e:
                easeDir = EaseDirection.backward_e;

                switch(phase) {
                    // Back from quest selection leaves for home through toHome_e.
                    case Phase.selectQuest_e:
                        phase = Phase.toHome_e;
                        result = true;
                        break;

                    // ミッション選択からクエスト選択
                    case Phase.selectMission_e:
                        easeOutListView(mlView);
                        toSelectQuest();
                        ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.left_e, false);
                        result = true;
                        break;
                        
                    // 助っ人選択からミッション選択 or イベントトップ
                    case Phase.selectHelper_e:
                        easeOutListView(hlView);
                        if (isTransitionEvent()) {
                            toEventTop();   // イベントから来てたらイベントに戻る
                        } else if (null != selMission) {
                            toSelectMission();
                        } else {
                            toSelectQuest();
                        }
                        result = true;
                        break;
                        
                    // 共闘モード選択からミッション選択 or クエスト選択
                    case Phase.selectCoopRoomMode_e:
                        // Back from room mode slides the panel right and drops the ease reference,
                        // so it is looked up again on the next visit.
                        if (null != selectCoopRoomModeEase) {
                            selectCoopRoomModeEase.right();
                            selectCoopRoomModeEase.playEaseOut();
                            selectCoopRoomModeEase = null;
                        }

                        if (null != selMission) {
                            toSelectMission();
                        } else {
                            toSelectQuest();
                        }
                        break;

                    
                    // クリアユーザー選択からミッション選択
                    case Phase.selectClearUser_e:
                        easeOutListView(clView);
                        if (null != selMission) {
                            toSelectMission();
                        } else {
                            toSelectQuest();
                        }
                        result = true;
                        break;
                    
                    // 助っ人モンスター詳細から助っ人選択
                    case Phase.viewMonster_e:
                        if (null != monsDispScene) {
                            monsDispScene.Exit();
                            monsDispScene = null;
                        }
                        toSelectHelper(true);
                        ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.determine_e);
                        ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);
                        result = true;
                        break;

                    // 助っ人ユーザー情報から助っ人選択
                    case Phase.dispFriendUserInfo_e:
                    case Phase.dispFriendMonsterInfo_e:
                        if (null != monsDispScene) {
                            monsDispScene.Exit();
                            monsDispScene = null;
                        }
                        if (null != friendDetailScene) {
                            friendDetailScene.Exit();
                            friendDetailScene = null;
                        }
                        easeDir = EaseDirection.forward_e;
                        toSelectHelper(true);
                        ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.determine_e);
                        result = true;
                        break;
                }
                break;

            // 次へボタン
            case MenuTitleBar.Button.right_e:
                switch(phase) {
                    // クエスト選択
                    case Phase.selectQuest_e:
                        // The news button is ignored until the map is running and fully loaded.
                        if (null == questMap || !questMap.IsExec() || !questMap.IsLoadComplete()) {
                            // クエスト選択状態中でない場合に押されたらなんもしない
                            result = false;
                        } else {
                            // 更新情報を画像ダイヤログで表示
                            if (null != newInfoCache) {
                                createAnnounceWindow(newInfoCache._newsLog);
                            } else {
                                Localization localize = Localization.instance;
                                string text = string.Empty;
                                if (null != localize) {
                                    text = localize.Get("AnnounceError");
                                }
                                createAnnounceWindow(text);
                            }
                            result = true;
                        
                            questMap.SetMapViewEnabled( false );
                        }
                        break;

                    // ミッション選択
                    case Phase.selectMission_e:
                        if( createQuestCaptureInformation(selQuest, true) == true )
                        {
                            result = true;
                        }
                        break;

                    // 助っ人選択
                    case Phase.selectHelper_e:
                        // Right in helper selection means going without a helper. Reinforcements
                        // are still picked from the whole helper list.
                        selHelper = null;
                        selReinforce = makeReinforcements(null);
                        easeDir = EaseDirection.forward_e;
                        easeOutListView(hlView);
                        showDeckCheck();
                        result = true;
                        break;

                    // 助っ人モンスター詳細
                    case Phase.viewMonster_e:
                        // ユーザー情報閲覧でHELPER選択ではなく遷移した場合はこの仕様
                        showDeckCheck();
                        result = true;
                        break;

                    // 助っ人ユーザー情報
                    case Phase.dispFriendUserInfo_e:
                    // 助っ人モンスター情報
                    case Phase.dispFriendMonsterInfo_e:
                        showDeckCheck();
                        result = true;
                        break;

                    // デッキ確認
                    case Phase.check_deck_e:
                        // Start from the deck check goes through startQuest, which checks the deck
                        // first.
                        startQuest();
                        result = true;
                        break;
                }
                break;
        }
        
        return result;
    }

    // 早解きボーナスをサーバーから取得時のコールバック関数
    private void earlyClearBonusDataPostDelegate(PacketBase.Result resultCode, string result_data)
    {
        // Keeps the bonus list only when the reply reports at least one bonus, so a reply with
        // zero bonuses leaves any earlier list in place. Success always moves to checkCapacity_e;
        // any failure hands the packet to NetworkErrorHandler.
        sceneExitServerAccess();

        switch (resultCode) {
            case PacketBase.Result.success_e:
            {
                EarlyClearBonus.EarlyClearBonusData earlyClearBonusData = packet.Server.JsonDecode<EarlyClearBonus.EarlyClearBonusData>(result_data);

                // 取得出来た情報を保持する
                if (null != earlyClearBonusData
                    && 0 < earlyClearBonusData.earlyClearBonusNum
                    )
                {
                    earlyClearBonusList = earlyClearBonusData.earlyClearBonusList;
                }

                phase = Phase.checkCapacity_e;
            }
                break;

            default:
                entrySubScene<NetworkErrorHandler>(packet);
                break;
        }
    }

    public bool clearPlayerDelegate( UIMessage instance, ListViewItem item)
    {
        // Remembers the mission whose clearing users are requested, then slides the mission list
        // out.
        MissionListItem mlItem = item as MissionListItem;
        selMission = mlItem.MissionInfo;
        
        easeDir = EaseDirection.forward_e;
        toSelectClearUser();
        SoundManager.PlaySE(SoundManager.SEID.ok_e);
        easeOutListView(mlView);

        return true;
    }

    public bool clearUserSelectItemDelegate( UIMessage instance, ListViewItem item)
    {
        // Requests the chosen user's clearing deck with the quest, mission and user ids.
        // clearDeckPostDelegate then opens ClearDeckView with the returned slots.
        SoundManager.PlaySE(SoundManager.SEID.ok_e);
        easeDir = EaseDirection.forward_e;
        easeOutListView(clView);

        if (null == selMission) {
            toSelectQuest();    // ありえないエラー…
            return true;
        }

        ClearUserListItem itemUser = item as ClearUserListItem;
        clearUserInfo = itemUser.ClearUserInfo;

        allUIEnabled(false);
        if (!isShowSolution) {
            sceneEnterServerAccess();
        }

        packet.Delegate = new PacketBase.DelegateMethod( clearDeckPostDelegate );
        packet.DelegateResult = null;

        packet.InitPacket();
        packet.SetParam("quest_id", selMission.questId);
        packet.SetParam("mission_id", selMission.missionId);
        packet.SetParam("clear_gameuser_id", clearUserInfo.gameuserId);

        packet.post("GetQuestClearDeck");

        return true;
    }
    
    private void clearDeckPostDelegate(PacketBase.Result resultCode, string result_data) {
        sceneExitServerAccess();

        switch (resultCode) {
            
            case PacketBase.Result.success_e:
                allUIEnabled(true);
                
                // The slot list is handed to ClearDeckView as the option of the shared menu param.
                ClearDeck.ClearDeckData clearDeckData = packet.Server.JsonDecode<ClearDeck.ClearDeckData>(result_data);
                ModeQuestMenu.Param param = getIO<Param>();
                param.option = clearDeckData.slotList;
                
                clearDeckView = entrySubScene<ClearDeckView>(param);
                clearDeckView.ClearUserInfo = clearUserInfo;
                
                break;
                
            default:
                entrySubScene<NetworkErrorHandler>(packet);
                break;
        }
    }
    
    // ミッション選択Item
    public bool missionSelectItemDelegate( UIMessage instance, ListViewItem item)
    {
        // Rejects a quest that expired after the list was built, then compares the required
        // stamina with the current stamina. Too little opens a dialog whose wording depends on
        // whether even full stamina would be enough.
        MissionListItem mlItem = item as MissionListItem;
        uint mino = UserData.NowStamina;
        MissionData.Info missionInfo = mlItem.MissionInfo;
        // アクセスタイミングがちょっと遅っかった
        if (!UserQuestData.IsQuestEnable(missionInfo.questId))
        {
            easeOutListView(mlView);
            setError(Error.Code.select_time_over_e);
            return false;
        }
        selMission = missionInfo;

        // エネルギー不足なら何もしない/決定音を鳴らさない
        if( mlItem.RequireStamina > mino ) {
            allUIEnabled(false);
            // For example, need 30, now 10 and max 50 give the cancel/OK dialog, which offers
            // recovery; need 60 with max 50 gives the close-only dialog.
            if ((float)missionInfo.requireStamina > Mathf.Max((float)UserData.MaxStamina, mino))
            {
                sceneDialogBox("errQuestNotStartCauseNoStaminaClose", needStaminaDelegate);
            }
            else
            {
                sceneDialogBox("errQuestNotStartCauseNoStaminaCancelOK", needStaminaDelegate);
            }
            
            return false;
        }
        
        // 助っ人選択へ
        easeDir = EaseDirection.forward_e;

        if (false == selQuest.isCoop()) {
            toSelectHelper();
        } else {
            
            toSelectCoopRoomMode();
        }
        SoundManager.PlaySE(SoundManager.SEID.ok_e);
        easeOutListView(mlView);
        
        return true;
    }
    
    // 助っ人選択
    private bool friendSelectItemDelegate( UIMessage instance, ListViewItem item)
    {
        // Ignored unless in helper selection. Reinforcements are chosen without this helper, and
        // the helper is saved in SystemData.State so that a resent start can restore it.
        HelperListItem hItem = item as HelperListItem;
        HelperData.Info helperInfo = hItem.HelperInfo;
        if (phase != Phase.selectHelper_e) {
            return false;
        }
        
        selReinforce = makeReinforcements(helperInfo);
        // 助っ人情報を初期化
        selHelper = helperInfo;

        // 退避処理 助っ人情報は検索すると引けなくなるのでここでどうにか
        SystemData.StateInfo stateInfo = SystemData.State;
        stateInfo._noStartBattleHelper = selHelper;
        SystemData.State = stateInfo;

        // 次の状態へ
        easeDir = EaseDirection.forward_e;
        showDeckCheck();
        SoundManager.PlaySE(SoundManager.SEID.ok_e);
        easeOutListView(hlView);
        
        return true;
    }
    
    // 助っ人 アバターステータス
    private bool friendSelectAvatarDelegate( UIMessage instance, ListViewItem item)
    {
        if (phase != Phase.selectHelper_e) {
            return false;
        }
        return false;
    }

    // 助っ人 モンスター選択
    private bool friendSelectMonsterDelegate( UIMessage instance, ListViewItem item)
    {
        // Opens the monster display for the helper's leader and parks phase in
        // dispFriendMonsterInfo_e, which the title buttons leave.
        HelperListItem hItem = item as HelperListItem;
        HelperData.Info helperInfo = hItem.HelperInfo;
        if (phase != Phase.selectHelper_e) {
            return false;
        }

        easeDir = EaseDirection.backward_e;
        easeOutListView(hlView);
        monsDispScene = entrySubScene<MonsterDisplay>(new MonsterDisplay.Param(helperInfo.leader, true));
        ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, true);
        phase = Phase.dispFriendMonsterInfo_e;

        return true;
    }
    
    // クエストの開始条件を満たさず、開始出来ない
    private void questDontExecDelegate( DialogBoxBase instance, string key, int idx )
    {
        // スタミナ不足のみユーザーデータを取得し直す
        if( key ==  _errDialogKey[(int)Error.Code.need_stamina_e] ) {
            // The key equals the need-stamina dialog key only for that error, so only it refetches
            // user data. Phase error_e routes the end of GetUserData back to getEventInfo_e.
            GetUserData.Param userParam = new GetUserData.Param();
            userParam.AddRequest( GetUserData.Request.UserData_e );
            entrySubScene<GetUserData>(userParam);
            phase = Phase.error_e;
        }
        // それ以外はクエスト情報取得からやり直す
        else {
            // Every other error clears the lists and the monster display and restarts from the
            // quest data fetch.
            if (null != mlView) {
                mlView.removeItemAll();
            }
            if (null != hlView) {
                hlView.removeItemAll();
            }
            if (null != monsDispScene) {
                monsDispScene.Exit();
                monsDispScene = null;
            }
            phase = Phase.getUserQuestData_e;
        }
    }

    // イベント終了時に遷移してきた場合はイベントトップに戻る
    private void raidDontExecDelegate(DialogBoxBase instance, string key, int idx)
    {
        // Forgets the boss so that the event top offers a fresh choice.
        selectRaidBossInfo = null;
        
        toEventTop();
    }
    
    // スタミナがない場合の判定
    private void needStaminaDelegate( DialogBoxBase instance, string key, int idx )
    {
        // Button 1 opens stamina recovery; any other button cancels the mission choice.
        if( idx == 1 ) {
            entrySubScene<RecoveryStamina>();
        }
        else {
            selMission = null;   // 一応、通常のクエストで最後にフラグが残ってる病対策
            allUIEnabled( true );
        }
    }
    
    // MONSTER SLOT FULL時のデリゲート
    private void slotOverDialogDelegate( DialogBoxBase instance, string key, int idx )
    {
        // The button index maps to close, sell, combine or slot extend; close resumes the scene
        // and steps back.
        switch(idx)
        {
            // close, モンスター選択に戻る
            case 0:
                sceneResume();
                returnPrevScene();
                break;

            // モンスター売却
            case 1:
                menuExit(new SceneBase.EndResult( (int)Result.toSell_e ));
                break;
                
            // モンスター合成
            case 2:
                menuExit(new SceneBase.EndResult( (int)Result.toCombine_e ));
                break;

            // スロット拡張
            case 3:
                menuExit(new SceneBase.EndResult( (int)Result.toSlotExtend_e ));
                break;
        }
    }

    private bool selectCoopRoomModeFriendOnlyDelegate(UIMessage instance, object obj)
    {
        // The mode is recorded before the shared request, because getFriendUserListDelegate checks
        // it.
        selectCoopRoomModeType = MatchingPUNObject.ModeType.FriendOnly_e;
        return selectCoopRoomModeDelegateBase(instance, obj);
    }

    private bool selectCoopRoomModeFreeDelegate(UIMessage instance, object obj)
    {
        selectCoopRoomModeType = MatchingPUNObject.ModeType.Free_e;
        return selectCoopRoomModeDelegateBase(instance, obj);
    }

    private bool selectCoopRoomModeDelegateBase(UIMessage instance, object obj)
    {

        // Both room modes fetch the friend list. It returns false.
        packet.Delegate = new PacketBase.DelegateMethod( getFriendUserListDelegate );
        packet.DelegateResult = null;

        packet.InitPacket();

        packet.post("GetFriendUserList");

        sceneEnterServerAccess();
        allUIEnabled(false);
        SoundManager.PlaySE(SoundManager.SEID.ok_e);

        return false;
    }

    private void getFriendUserListDelegate(PacketBase.Result resultCode, string result_data) {
        sceneExitServerAccess();

        switch (resultCode) {
            
            case PacketBase.Result.success_e:
                
                QuestDeckCheckViewCoop.FriendUserNameList friendUserNameListBase = packet.Server.JsonDecode<QuestDeckCheckViewCoop.FriendUserNameList>(result_data);

                // The list is replaced rather than appended, and stays empty when the reply has no
                // friends.
                this.friendUserNameList.Clear();
                if (friendUserNameListBase != null && friendUserNameListBase.friendUserList != null) {
                    this.friendUserNameList.AddRange(friendUserNameListBase.friendUserList);
                }

                //0件なら失敗
                if (selectCoopRoomModeType == MatchingPUNObject.ModeType.FriendOnly_e && 0 >= this.friendUserNameList.Count)
                {
                    // Friends-only rooms need at least one friend. The dialog re-enables UI and
                    // leaves the room-mode panel open.
                    sceneDialogBox("errCoopFriendListEmpty", (instance, key, buttonIdx) =>
                    {
                        allUIEnabled(true);
                    }, string.Empty, string.Empty);
                    break;
                }

                // On success the panel slides left and the deck check opens with the fetched
                // names.
                if (null != selectCoopRoomModeEase) {
                    selectCoopRoomModeEase.left();
                    selectCoopRoomModeEase.playEaseOut();
                    selectCoopRoomModeEase = null;
                }

                easeDir = EaseDirection.forward_e;
                allUIEnabled(false);
                showDeckCheck();

                break;
            
            default:
                entrySubScene<NetworkErrorHandler>(packet);
                break;
        }
    }

    void updateTitleBar(QuestCategory nextCategory)
    {
        // Rebuilds the title only when the category changes, so selectQuest's per-frame call does
        // not reload news every frame.
        if (nextCategory != nowCategory) {
            setTitleBar(nextCategory);
        }
    }

    void setTitleBar(QuestCategory category)
    {
        // Max_e stands for no news menu; only the Normal and Special categories load news.
        SystemMenuNewInfoDataCache.NewsMenuId menuId = SystemMenuNewInfoDataCache.NewsMenuId.Max_e;
        switch (category) {
            case QuestCategory.Normal_e:
                menuId = SystemMenuNewInfoDataCache.NewsMenuId.StoryQuest_e;
                break;

            case QuestCategory.Special_e:
                menuId = SystemMenuNewInfoDataCache.NewsMenuId.SpecialQuest_e;
                break;
        }


        if (menuId != SystemMenuNewInfoDataCache.NewsMenuId.Max_e) {
            // A stored cache is used when it loads. Otherwise a new one is created and registered
            // as the shared cache. Either way, GetNews then updates it for this menu.
            if (SystemMenuNewInfoDataCache.LoadData(menuId)) {
                newInfoCache = SystemMenuNewInfoDataCache.getNewInfoCache((int)menuId);
            } else {
                newInfoCache = new SystemMenuNewInfoDataCache.NewInfoCache();
                SystemMenuNewInfoDataCache.newInfoCache = newInfoCache;
            }
            newInfoCache = GetNews.UpdateNewsInfo(newInfoCache, menuId);
        } else {
            newInfoCache = new SystemMenuNewInfoDataCache.NewInfoCache();
        }

        // A non-empty news log adds a news button, which stays disabled while the map is missing
        // or still loading.
        if (null != newInfoCache._newsLog && 0 < newInfoCache._newsLog.Length) {
            initTitleBar("title_questlist", titleButtonDelegate, false, true);
            ModeQuestMenu.titleBar.ButtonAnimationEnabled = false;
            ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.news_e);

            // 読み込み中はボタン無効
            if (null == questMap || !questMap.IsExec() || !questMap.IsLoadComplete()) {
                ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);
            }
        } else {
            initTitleBar("title_questlist", titleButtonDelegate, false, false);
        }

    }

    /**
     * @brief リストビューの生成
     */
    void createListView()
    {
        // リストビュー作成
        mlView = createListView<MissionListView>(0f);
        // Each list view gets its margins and starts disabled. The helper and clear-user views
        // also receive their item factories.
        initListView(mlView);
        
        // 助っ人リストビュー作成
        hlView = createListView<HelperListView>(0f);
        initListView(hlView);

        // 助っ人リストビューのリストアイテム生成クラスをセット
        hlView.setHelperListViewRange(this.createHelperListItem);


        // クリアユーザーリストビュー作成
        clView = createListView<ClearUserListView>(0f);
        initListView(clView);

        // クリアユーザーリストビューのリストアイテム生成クラスをセット
        clView.setClearUserListViewRange(this.createClearUserListItem);
    }

    /**
     * @brief   HelperListItemの生成
     * @return                  HelperListItemのコントローラー
     */
    HelperListItem createHelperListItem()
    {
        // Builds one helper list item. MonsterFrame's static flags are set only while the item is
        // created, then reset to false.
        bool eventFlag = false;
        bool staminaFlag = true;
        if (isTransitionEvent()) {
            eventFlag = true;
        } else if (null != eventInfo && null != selQuest && eventInfo.isEventType_Valid()) {
            eventFlag = eventInfo.checkValidEventInfo(selQuest.questId);
        }

        // ボスの時は加勢場はチャレンジ不可能
        if (isTransitionEvent() && null != eventInfo && eventInfo.isEventType_Boss() ) {
            staminaFlag = false;
        }

        // eventFlag is true when coming from an event, or when the selected quest belongs to a
        // valid event.
        MonsterFrame.EventEnabled = eventFlag;
        MonsterFrame.QuestEnabled = staminaFlag;

        HelperListItem hlItem = hlView.createItem<HelperListItem>(hlView.ItemCount.ToString("000"), listItemPrefab[(int)ListPrefab.Helper]);

        hlItem.UserConditionId  = null == selMission ? string.Empty : selMission.userConditionId;
        hlItem.SelectButton     = friendSelectItemDelegate;
        hlItem.SelectAvatar     = friendSelectAvatarDelegate;
        hlItem.SelectMonster    = friendSelectMonsterDelegate;

        // Reset right after creation so that later frames are not built with these flags.
        MonsterFrame.EventEnabled = false;
        MonsterFrame.QuestEnabled = false;

        return hlItem;
    }

    ClearUserListItem createClearUserListItem()
    {
        // Keyed by the three-digit item count. Each item calls clearUserSelectItemDelegate on
        // click.
        ClearUserListItem cuItem = clView.createItem<ClearUserListItem>(clView.ItemCount.ToString("000"), listItemPrefab[(int)ListPrefab.ClearUserList]);
        cuItem.ClickDelegate = clearUserSelectItemDelegate;

        return cuItem;
    }

    // リストビューを初期化する
    void initListView(ListViewBase listView)
    {
        // Lists start disabled and not draggable. A top and a bottom margin item get fixed scales.
        listView.enabled = false;
        listView.DragPanel.enabled = false;
        
        MarginListItem marginItem;
       
        marginItem = listView.createMarginTop<MarginListItem>("Top");
        marginItem.widgetScale = LIST_MARGIN_TOP;
       
        marginItem = listView.createMarginBottom<MarginListItem>("Bottom");
        marginItem.widgetScale = LIST_MARGIN_BOTTOM;
    }

    // ミッションリストを初期化する
    MissionListView initMissionList()
    {
        // currentApiName tells the network error handling which step to retry.
        currentApiName = "GetMissionList";
        mlView.loadMissionListReq(UserQuestData.MissionVersion, selQuest.questId);
        
        // 今選んでいるクエストのモンスターボーナス情報をリセットして、今選んでいるクエストのモンスターボーナスだけ立てる
        QuestMonsterBonusData.clearQuestId();
        // Only the selected quest keeps its monster bonus flag.
        QuestMonsterBonusData.setQuestId(selQuest.questId);
        
        allUIEnabled( false );
        if (!isShowSolution) {
            sceneEnterServerAccess();
        }

        return mlView;
    }
    
    // 助っ人リストを初期化する
    HelperListView initHelperList()
    {
        currentApiName = "GetHelperList";
        hlView.loadHelperListReq();
        
        allUIEnabled( false );
        if (!isShowSolution) {
            sceneEnterServerAccess();
        }
        
        return hlView;
    }

    /**
     * @brief   クリアユーザーリストを初期化する
     * @return  クリアユーザーリストのリストビュー
     */
    ClearUserListView initClearUserList()
    {
        currentApiName = "GetQuestClearUserList";
        // The request is scoped to the chosen mission, which must be set first.
        clView.MissonInfo = selMission;
        clView.loadClearUserListReq();
        
        allUIEnabled( false );
        if (!isShowSolution) {
            sceneEnterServerAccess();
        }
        
        return clView;
    }

    // ミッション一覧のクエスト攻略情報ボタン設定
    bool initQuestCaptureInformationButton( QuestData.Info qInfo, bool isDispDialog = false)
    {
        // Adds the capture-info button only when localized capture text exists for the quest.
        if( createQuestCaptureInformation( qInfo, isDispDialog ) == false ) {
            return false;
        }

        ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.captureInfo_e);
        ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, true);

        return true;
    }

    bool createCaptureInfoDialog( ImageDialogConverter.Result convertResult, int buttonNum = 1)
    {
        // Only one banner at a time: returns false when there is no conversion result or a banner
        // is already open.
        if (null == convertResult || null != bannerWindow ) {
            return false;
        }

        bannerWindow = BannerWindow.CreateBannerWindow("CaptureInformation", convertResult.elementList,null,null,buttonNum);

        bannerWindow.Delegate = this.announceDialogDelegate;
        
        return true;
    }

    protected override bool announceDialogDelegate(UIMessage instance, object obj)
    {
        // Closes the banner and restores the map and UI. A button other than return may then map
        // to another menu; monster details opened from the mission list receive the current quest
        // id.
        if (null != bannerWindow) {
            bannerWindow.Close();
            bannerWindow = null;
        }

        OnCloseAnnounceDialog(instance, obj);
        if (null != instance && instance.name != "return") {
            // 指定画面遷移か閉じる
            ModeQuest.SceneArgument menuParam = ModeQuest.GetChangeMenuParamFromString(instance.name, this.GetType());
            if (null != menuParam) {
                if (menuParam.menuParam is MonsterDetailFromNews.SubParam && phase == Phase.selectMission_e) {
                    (menuParam.menuParam as MonsterDetailFromNews.SubParam).stringParam1 = selQuest.questId;
                }
                menuExit(new ModeQuest.ReturnParam(menuParam.awakeMenu, menuParam.menuParam, ModeQuest.ReturnParam.CHANGE_MENU_FROM_PARAM));
                return true;
            }
        }
        
        return false;
    }
    
    // クエストの決定
    bool selectQuestDecide(QuestData.Info qinfo)
    {
        // Checks again at the moment of choice; a quest that has expired goes to
        // select_time_over_e.
        if (!UserQuestData.IsQuestEnable(qinfo.questId))
        {
            setError(Error.Code.select_time_over_e);
            return false;
        }
        clearSelectedEvent();
        selQuest = qinfo;
        easeDir = EaseDirection.forward_e;
        SoundManager.PlaySE(SoundManager.SEID.ok_e);

        // The coop network warning is shown once per scene instance, and mission selection follows
        // when it closes.
        if (null != selQuest && selQuest.isCoop() && !warningCoopDialogFlag) 
        {
            sceneDialogBox("warningCoopNetwork", (instance, key, buttonIdx) =>
            {
                toSelectMission();

            }, string.Empty, string.Empty);
            warningCoopDialogFlag = true;
        }
        else
        {
            toSelectMission();
        }

        return true;
    }

    /** クエスト開始 */
    void startQuest()
    {
        // Closes any monster display before checking the deck.
        if (null != monsDispScene) {
            monsDispScene.Exit();
            monsDispScene = null;
        }

        // A zero first slot gives not_leader_e. Otherwise the loop below finds a non-zero slot,
        // moves to executeQuest_e and locks the menus.
        ulong[] deck = UserData.GetDeck( -1 );
        if( deck[0] == 0 ) {
            setError(Error.Code.not_leader_e);
            return;
        }

        for( uint i = 0; i < deck.Length; ++i ) {
            if( deck[i] != 0 ) {
                // ●クエスト開始へ
                phase = Phase.executeQuest_e;
                ModeQuestMenu.mainMenu.ButtonEnabled = false;
                ModeQuestMenu.userStatus.AvatarEnabled = false;
                return;
            }
        }

        // デッキがねぇ
        setError(Error.Code.deck_empty_e);
        return;
    }

    // デッキ確認状態
    void showDeckCheck()
    {
        // An open monster display is closed instead of building the view. Its end in
        // EndSubSceneNotify then builds the view, because phase is check_deck_e by then.
        if (null != monsDispScene) {
            monsDispScene.Exit();
            monsDispScene = null;
        } else {
            createDeckCheckView();
        }

        phase = Phase.check_deck_e;

        // デッキ確認 初めて開いた場合
        showTutorialDialog();
    }

    void createDeckCheckView()
    {
        // Coop quests not entered from an event use the coop view with room mode and friend names;
        // all others use the normal view with the helper.
        if (false == isTransitionEvent() && selQuest.isCoop() == true) {
            QuestDeckCheckViewCoop.SubParam param = new QuestDeckCheckViewCoop.SubParam();
            param.quest = selQuest;
            param.mission = selMission;
            param.modeType = selectCoopRoomModeType;
            param.friendUserNameList = friendUserNameList;
            deckView = entrySubScene<QuestDeckCheckViewCoop>(param);
            setAnnounce(AnnounceID.SelTeamCoop_e);


        } else {
            deckView = entrySubScene<QuestDeckCheckView>(getIO<ModeQuestMenu.Param>());

            // クエスト開始へ
            setAnnounce(AnnounceID.SelTeam_e);

            deckView.HelperInfo = selHelper;
        }

        deckView.Parent = _uiTrs;
        deckView.EventInfo = eventInfo;

        // Also fixes startBattleKind: normal or coop according to the quest, or raid when coming
        // from an event.
        if (false == isTransitionEvent()) {
            deckView.QuestInfo = selQuest;
            deckView.MissionInfo = selMission;
            deckView.Mode = QuestDeckCheckView.ViewMode.Quest_e;

            if (false == selQuest.isCoop()) {
                startBattleKind = StartBattleKind.normal_e;
            } else {
                startBattleKind = StartBattleKind.coop_e;
            }
        } else {
            deckView.Mode = QuestDeckCheckView.ViewMode.Raid_e;
            deckView.UseGuts = useGuts;
            startBattleKind = StartBattleKind.raid_e;

            if (null != selectRaidBossInfo) {
                string name = selectRaidBossInfo.BossName;
                // The boss label is the name plus " Lv" plus the level; for example, level 12
                // appends " Lv12".
                deckView.RaidBossName = name + " Lv" + selectRaidBossInfo.level.ToString();
            }
        }

        

        ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, true);
        ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.start_e);
        ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, true);
    }

    /**
     * @brief お知らせ画像ダイアログの作成
     */
    void createAnnounceWindow(string announce)
    {
        // The text is converted in an ImageDialogConverter sub-scene, whose end opens the dialog
        // in EndSubSceneNotify.
        ImageDialogConverter.Param param = new ImageDialogConverter.Param();

        param.originalText = announce;

        entrySubScene<ImageDialogConverter>( param );
    }

    bool createQuestCaptureInformation( QuestData.Info qInfo, bool isDispDialog )
    {
        // クエスト情報取得
        if( null == qInfo || string.IsNullOrEmpty(qInfo.questId) ) {
            return false;
        }

        string captureInformationText
            = LocalizedData.GetText(1500,
                                    qInfo.questId,
                                    true);

        // A missing quest id or empty capture text returns false without any dialog.
        if (string.IsNullOrEmpty(captureInformationText)) {
            return false;
        }

        // 更新情報を画像ダイヤログで表示
        if( isDispDialog ) {
            createAnnounceWindow( captureInformationText );
        }

        return true;
    }

    /** 加勢する助っ人を選ぶ */
    HelperData.Info[] makeReinforcements(HelperData.Info ignoreHelper)
    {
        // Only boss events with USE_COMBO pick reinforcements. The count comes from the current
        // combo percent and is capped by the helper count, minus one when a helper is excluded.
        // For example, a count of 3 with five helpers and one chosen stays 3; with three helpers
        // it becomes 2.
        HelperData.Info[] reinforceList = null;
        bool containsCombo = false;
        int reinforceCount = 0;
        if (null != eventInfo && eventInfo.isEventType_Boss() && null != raidEventList) {
            containsCombo = raidEventList.IsContainsExParam("USE_COMBO");
            reinforceCount = ObneRix.Event.Raid.GetReinforceCount(raidEventList.CalcNowComboPercent());
        }
        if (containsCombo && 0 < reinforceCount) {


            if (null == ignoreHelper) {
                reinforceCount = Mathf.Min(reinforceCount, hlView.ItemInfoCount);
            } else {
                reinforceCount = Mathf.Min(reinforceCount, hlView.ItemInfoCount - 1);
            }

            reinforceList = new HelperData.Info[reinforceCount];

            int count = 0;
            int index = 0;
            while (count < reinforceCount) {
                
                // Helpers are taken in list order, skipping the excluded one.
                HelperData.Info info = hlView.GetHelperInfoWithIndex(index++);
                if (null != ignoreHelper && info == ignoreHelper) {
                    continue;
                }

                reinforceList[count++] = info;
            }
        }

        return reinforceList;
    }

    /**
     * @brief   エラー情報の設定
     * @param [in]  errCode     エラーのコード
     */
    void setError(Error.Code code)
    {
        // Stores the code, parks phase in error_e and shows the matching dialog. time_over_e and
        // invalid_helper_e also set getUserQuestData_e right away, and unknown_error_e shows no
        // dialog and only refetches.
        string dialogKey = _errDialogKey[(int)code];
        error.errCode = code;
        phase = Phase.error_e;

        switch(code)
        {
            case Error.Code.need_stamina_e:
                sceneDialogBox(dialogKey, questDontExecDelegate, dialogKey, string.Empty, string.Empty);
                break;

            // A leftover battle is ended first. Its end in EndSubSceneNotify retries the battle
            // start.
            case Error.Code.battle_already_e:
                entrySubScene<QuestEndBattle>( new QuestEndBattle.Param() );
                break;

            case Error.Code.monster_over_e:
                sceneDialogBox("MonsterFull", slotOverDialogDelegate, string.Empty, string.Empty);
                break;

            case Error.Code.monster_over_quest_e:
                sceneDialogBox("MonsterFullQuest", slotOverDialogDelegate, string.Empty, string.Empty);
                break;

            case Error.Code.invalid_state_e:
                sceneDialogBox(dialogKey, questDontExecDelegate, string.Empty, string.Empty);
                break;

            case Error.Code.on_battle_e:
                sceneDialogBox(dialogKey, raidDontExecDelegate, string.Empty, string.Empty);
                break;

            case Error.Code.end_battle_hunted_e:
                sceneDialogBox(dialogKey, raidDontExecDelegate, string.Empty, string.Empty);
                break;

            case Error.Code.end_battle_timeout_e:
                sceneDialogBox(dialogKey, raidDontExecDelegate, string.Empty, string.Empty);
                break;

            case Error.Code.time_over_e:
                sceneDialogBox(dialogKey, questDontExecDelegate, string.Empty, string.Empty);
                phase = Phase.getUserQuestData_e;
                break;

            case Error.Code.invalid_helper_e:
                sceneDialogBox(dialogKey, questDontExecDelegate, string.Empty, string.Empty);
                phase = Phase.getUserQuestData_e;
                break;

            // Invalid deck errors pause the scene and then send the user to team edit.
            case Error.Code.invalid_deck_main_e:
            case Error.Code.invalid_deck_sub_e:
                scenePause();
                sceneDialogBox(dialogKey, (dlg, key, idx) => {
                    menuExit(new SceneBase.EndResult((int)Result.toTeamEdit_e));
                }, string.Empty, string.Empty);
                break;

            case Error.Code.cost_over_e:
                sceneDialogBox(dialogKey, questDontExecDelegate, string.Empty, string.Empty);
                break;

            case Error.Code.invalid_user_condition_e:
                sceneDialogBox(dialogKey, questDontExecDelegate, string.Empty, string.Empty);
                break;

            case Error.Code.unknown_error_e:
                phase = Phase.getUserQuestData_e;
                break;

            default:
                sceneDialogBox(dialogKey, questDontExecDelegate, string.Empty, string.Empty);
                break;
        }
        
   }

    // クエスト開始に失敗した際の手続き
    void startBattleErrorHandler(Type endType, int code)
    {
        // Maps server result codes from a start-battle scene to errors. Code 3 depends on the
        // scene type, code 30 returns raids to helper selection, and code 29 slides the shown list
        // back.
        switch(code)
        {
            case 1:
                setError(Error.Code.need_stamina_e);
                break;

            case 2:
                setError(Error.Code.cost_over_e);
                break;

            case 3:
                if (typeof(QuestStartBattle) == endType) {
                    setError(Error.Code.time_over_e);
                } else if (typeof(QuestStartRaidBattle) == endType) {
                    // A raid returning code 3 ends the raid battle with the stored battle id
                    // instead of showing an error.
                    entrySubScene<QuestEndRaidBattle>(new QuestEndRaidBattle.Param(battleId, raidEventList == null ? string.Empty : raidEventList.raidId, true, 0, null));
                } else {
                    setError(Error.Code.invalid_state_e);
                }
                break;
                
            case 9:
                setError(Error.Code.invalid_helper_e);
                break;

            case 6:
                setError(Error.Code.monster_over_e);
                break;

            case 7:
                setError(Error.Code.monster_over_quest_e);
                break;

            case 10:
                setError(Error.Code.invalid_deck_main_e);
                break;

            case 11:
                setError(Error.Code.invalid_deck_sub_e);
                break;
            
            case 12:
                setError(Error.Code.helper_leader_equipment_e);
                break;

            // 時間外
            case 30:
                if (typeof(QuestStartRaidBattle) == endType) {
                    easeDir = EaseDirection.forward_e;
                    toSelectHelper();
                    ModeQuestMenu.titleBar.SetButtonVisible(true, false);
                } else {
                    toSelectQuest();
                }
                break;

            case 8:
                ModeQuestMenu.userStatus.Status = UserData.info;
                toSelectQuest();
                break;

            case 5:
                invalidVersionExitToTitle();
                break;

            case 13://参加ユーザーが見つからない
            case 14://異常なバトル状態
                setError(Error.Code.end_battle_hunted_e);
                break;
                    
            case 15: // クエストルーム退室できなかった
                setError(Error.Code.end_battle_timeout_e);
                break;
            case 25:
                setError(Error.Code.arena_info_not_found_e);
                break;
            case 26:
                setError(Error.Code.opponent_not_found_e);
                break;
            case 28:
                setError(Error.Code.invalid_user_condition_e);
                break;
            case 29: // 取得したモンスター数が受けているミッション時に指定された許容数を超えています。
                if (phase == Phase.selectHelper_e) {
                    // 助っ人選択
                    easeDir = EaseDirection.backward_e;
                    easeOutListView(hlView);
                }
                else if (phase == Phase.selectMission_e) {
                    // ミッション選択
                    easeDir = EaseDirection.backward_e;
                    easeOutListView(mlView);
                }

                allUIEnabled( true );
                toSelectQuest();
                break;
        }

        // Any open monster display is closed, whatever the code.
        if (null != monsDispScene) {
            monsDispScene.Exit();
            monsDispScene = null;
        }
    }

    // ミッションリストをイージングインさせる
    void easeInListView(ListViewBase listView)
    {
        // Forward passes positions at x 640 and x 0, backward at x -640 and x 0; z is fixed at 20.
        // The duration is _easeTime times FPS over 60, so at FPS 60 it is unchanged.
        if (null == listView) {
            return ;
        }
        Vector3 OrigPos;
        Vector3 startPos;
        if (EaseDirection.forward_e == easeDir) {
            OrigPos = new Vector3(640, listView.Position.y, 20);
            startPos = OrigPos + new Vector3(-640, 0, 0);
        } else {
            OrigPos = new Vector3(-640, listView.Position.y, 20);
            startPos = OrigPos + new Vector3(640, 0, 0);
        }
        // ヘッダーフッターリストは有効に
        ModeQuestMenu.mainMenu.ButtonEnabled = true;
        ModeQuestMenu.userStatus.AvatarEnabled = true;

        // The menus are re-enabled as the list slides in, and the list becomes activeLV.
        listView.easeIn(OrigPos, startPos, _easeTime * ( SceneBase._config.FPS / 60f ) );
        activeLV = listView;
    }
    
    void easeOutListView(ListViewBase listView)
    {
        if (null == listView || null == listView.listTransform) {
            return ;
        }
        
        // The target x is -640 for forward and 640 for backward, keeping the current y. The menus
        // are disabled during the slide.
        Vector3 orgPos = listView.listTransform.localPosition;
        Vector3 endPos;
        if (EaseDirection.forward_e == easeDir) {
            endPos = new Vector3(-640, orgPos.y, 20);
        } else {
            endPos = new Vector3(640, orgPos.y, 20);
        }
        // ヘッダーフッターリストは無効に
        ModeQuestMenu.mainMenu.ButtonEnabled = false;
        ModeQuestMenu.userStatus.AvatarEnabled = false;

        // activeLV is cleared at the start of the ease-out; Exit sets it back, so Bye waits for the
        // slide-out.
        listView.easeOut(endPos, _easeTime * ( SceneBase._config.FPS / 60f ) );
        activeLV = null;
    }
    
    void easeInFinishDelegate(ListViewBase listView)
    {
        allUIEnabled(true);
    }

    /**
     * @brief   クエストを開始する
     */
    void StartQuestBattle()
    {
        // Disables UI, checks the data the chosen kind needs and enters its start sub-scene.
        // Missing data logs an error and returns to the map or event top without reaching
        // waitExecuteQuest_e.
        allUIEnabled(false);

        switch (startBattleKind) {
        case StartBattleKind.normal_e:
        {
            if (selQuest == null || selMission == null)
            {
                Debug.LogError("quest info is null:{0}, {1}", selQuest, selMission);
                toSelectQuest();
                return;
            }

            QuestStartBattle.Param param = new QuestStartBattle.Param();
            currentApiName = "StartBattle";
            param.selQuest = selQuest;
            param.selMission = selMission;
            param.helper = selHelper;
            entrySubScene<QuestStartBattle>(param);
        }
        break;

        case StartBattleKind.raid_e:
        {
            if (null == raidEventList || null == selectRaidBossInfo)
            {
                Debug.LogError("raid info is null:{0}, {1}", raidEventList, selectRaidBossInfo);
                toEventTop();
                return;
            }

            currentApiName = "StartRaidBattle";
            QuestStartRaidBattle.Param raidParam = new QuestStartRaidBattle.Param();
            raidParam.raidId = raidEventList.raidId;
            raidParam.raidBossRealId = selectRaidBossInfo.raidBossRealId;
            raidParam.eventStamina = useGuts;
            raidParam.helper = selHelper;
            entrySubScene<QuestStartRaidBattle>(raidParam);
        }
        break;

        case StartBattleKind.pvp_e:
        {
            if (string.IsNullOrEmpty(selectArenaId) || string.IsNullOrEmpty(selectOpponentId))
            {
                Debug.LogError("PvP info is null:{0}, {1}", selectArenaId, selectOpponentId);
                toEventTop();
                return;
            }
            currentApiName = "StartPvPBattle";
            QuestStartPvPBattle.Param pvpParam = new QuestStartPvPBattle.Param();
            pvpParam.arenaId = selectArenaId;
            pvpParam.opponentId = selectOpponentId;
            entrySubScene<QuestStartPvPBattle>(pvpParam);
        }
        break;

        case StartBattleKind.coop_e:
        {
            if (selQuest == null || selMission == null)
            {
                Debug.LogError("quest info is null:{0}, {1}", selQuest, selMission);
                toSelectQuest();
                return;
            }

            // Coop sends the same QuestStartBattle request as normal play; EndSubSceneNotify tells
            // them apart with selQuest.isCoop.
            QuestStartBattle.Param param = new QuestStartBattle.Param();
            currentApiName = "StartBattle";
            param.selQuest = selQuest;
            param.selMission = selMission;
            param.helper = selHelper;
            entrySubScene<QuestStartBattle>(param);
        }
        break;
        }

        // EndSubSceneNotify moves on when the start sub-scene ends.
        phase = Phase.waitExecuteQuest_e;
    }
    
    // 強制的に終了してよい系のエラー(タイトルに戻る)
    void toExit(Error.Code code)
    {
        scenePause();
        sceneDialogBox(_errDialogKey[(int)code], (dlg, key, buttonIdx) => {
            sceneResume();
            phase = Phase.toTitle_e;
        });
    }

    // UI全体を有効にする
    void allUIEnabled(bool flg)
    {
        // Toggles every list, menu, title button and room-mode button together.
        if (null != mlView) {
            mlView.EventEnabled = flg;
        }
        if (null != hlView) {
            hlView.EventEnabled = flg;
        }
        if (null != clView) {
            clView.EventEnabled = flg;
        }
        if (null != ModeQuestMenu.mainMenu) {
            ModeQuestMenu.mainMenu.ButtonEnabled = flg;
        }
        if (null != ModeQuestMenu.titleBar) {
            // Title buttons are toggled only while visible, so hidden buttons keep their state.
            if( ModeQuestMenu.titleBar.IsButtonVisible( MenuTitleBar.Button.left_e ) ) {                
                ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, flg);
            }
            if( ModeQuestMenu.titleBar.IsButtonVisible( MenuTitleBar.Button.right_e ) ) {                
                ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, flg);
            }
        }
        if (null != ModeQuestMenu.userStatus) {
            ModeQuestMenu.userStatus.AvatarEnabled = flg;
        }

        // 共闘モード選択表示オブジェクトのボタンの有効状態
        if (null != selectCoopRoomModeFriendUIMes) {
            selectCoopRoomModeFriendUIMes.IsEnabled = flg;
        }
        if (null != selectCoopRoomModeFreeUIMes) {
            selectCoopRoomModeFreeUIMes.IsEnabled = flg;
        }
    }
    

    private void dispConfirmBegginerAssistDialog() {
        
        // The counter is raised before the option is checked, so the prompt is considered once
        // even when assist is already off.
        SystemData.TutorialInfo tutorialInfo = SystemData.Tutorial;

        if (tutorialInfo.confirmBeginnerAssist == 0
            && UserData.Level >= BEGINNER_ASSIST_DIALOG_LEVEL
            ) {

            tutorialInfo.confirmBeginnerAssist++;
            SystemData.Tutorial = tutorialInfo;

            SystemData.OptionInfo opt = SystemData.Option;
            if (opt.beginnerAssist == true) {

                sceneDialogBox("confirmBegginerAssist", confirmBegginerAssistDelegate );
            }
        }
    }

    void confirmBegginerAssistDelegate(DialogBoxBase instance, string key, int idx) {
        SystemData.OptionInfo opt = SystemData.Option;
        // Button 0 keeps assist on; any other button turns it off.
        if (idx == 0) {
            opt.beginnerAssist = true;
        } else {
            opt.beginnerAssist = false;
        }

        SystemData.Option = opt;
    }
 
    private void consumeStamina(uint nowStamina, uint maxStamina, ObneRix.DateTime lastUpdateDate) {
        // Server stamina values replace the local ones before the notification is rescheduled.
        UserData.NowStamina = nowStamina;
        UserData.MaxStamina = maxStamina;
        UserData.LastUpdateStaminaDate = lastUpdateDate;

        //--------------------------------
        // ●スタミナが全快時の通知を設定する
        SetStaminaNotification();
    }

    private void SetStaminaNotification() {
        // Nothing is scheduled at full stamina. Otherwise the full time is the last update plus
        // the missing stamina times the seconds per stamina point; for example, 20 missing at 180
        // seconds each gives 3600 seconds later.
        uint maxStamina = UserData.MaxStamina;
        uint nowStamina = UserData.NowStamina;
        if( maxStamina <= nowStamina ) {
            return;
        }

        uint needStamina = maxStamina - nowStamina;
        System.DateTime nowDate = UserData.LastUpdateStaminaDate.Parse();
        // An existing StaminaMax notification is cancelled before the new one is entered.
        System.DateTime fullStaminaDate = nowDate.AddSeconds(needStamina * UserData.HealSecPerStamina);
        if( LocalNotificationHelper.CheckScheduledNotification( "StaminaMax" ) ) {
            LocalNotificationHelper.CancelLocalNotification( "StaminaMax" );
        }

        string orgMes = fullStaminaDate.ToString();

        string stminaNotifyMassage =
            LocalizedData.GetText( 1300,
                                   LocalizedData.COMMON_KEY_NOTIFY_STAMINA,
                                   false );

        LocalNotificationHelper.EntryLocalNotification( "StaminaMax",
                                                        orgMes,
                                                        stminaNotifyMassage,
                                                        fullStaminaDate );
    }

    /**
     * @brief   イベント情報をクリアする
     */
    void clearSelectedEvent()
    {
        // Clears every field that makes isTransitionEvent true, and useGuts as well.
        selEvent = null;
        selectRaidBossInfo = null;
        selectArenaId = null;
        selectOpponentId = null;

        useGuts = 0;
    }
    
    // チュートリアル
    private enum Tutorial
    {
        Step0,
    };

    /// <summary>
    /// True once the current phase's step counter has reached 2.
    /// </summary>
    public bool PhaseStepFix {
        get { return (phaseStep == 2); }
    }
    
    private void transitionProc(QuestTop.TransitionParam param) {
        // Opens the battle-lose solution dialog with a tip. isShowSolution is set while it is
        // open, which skips the server-access calls in the fetches.
        if (null == param) {
            return;
        }


        // ダイアログを出して「答え」を表示する
        dialog = sceneDialogBox("battleLoseSolution", null);
        if (null != dialog) {
            // 追加ボタンの構築
            AdditionalBattleLoseSolution control = dialog.CreateAdditionalControl<AdditionalBattleLoseSolution>();
            // デリゲートを指定
            control.Delegate = this.DialogBattleLoseSolutionCallback;

            // 状態設定
            isShowSolution = true;

            // メッセージ作成
            string tips = generateTips( param );
            // When no attribute or weighted tip was found, TipsGenerator picks one for the user's
            // level.
            if (string.IsNullOrEmpty(tips)) {
                TipsGenerator generator = new TipsGenerator();
                generator.init();
                tips = generator.GenerateTips(UserData.Level);
            }
            control.Message = tips;
        }
    }

    // コールバック
    bool DialogBattleLoseSolutionCallback(UIMessage instance, object obj) {
        // Each known button closes the dialog. Team, strength and gacha exit the menu; ok
        // re-enables the map and the special quest UI.
        bool finish = false;

        {
            string name = instance.name;
            switch (name) {
            case "button_team":
                // チーム編集へ
                sceneDialogClose(dialog, 0);
                menuExit(new SceneBase.EndResult((int)Result.toTeamEdit_e));
                finish = true;
                break;
            case "button_strength":
                // 戦力強化へ
                sceneDialogClose(dialog, 0);
                menuExit(new SceneBase.EndResult((int)Result.toCombine_e));
                finish = true;
                break;
            case "button_gacha":
                // ガチャへ
                sceneDialogClose(dialog, 0);
                menuExit(new SceneBase.EndResult((int)Result.toGacha_e));
                finish = true;
                break;
            case "button_ok":
                // 閉じる
                sceneDialogClose(dialog, 0);
                finish = true;

                allUIEnabled( true );
                if( null != questMap ) {
                    questMap.SetButtonEnable( true );
                }

                SpecialQuestTop seScene = getSubScene<SpecialQuestTop>();
                if (null != seScene) {
                    seScene.SetUIEnabled();
                }
                break;
            }
        }

        // Cleared on every press, including an unknown button name that returns false.
        isShowSolution = false;
        return finish;
    }

    /**
     * @brief   属性の答えからTipsを生成
     * @param [in]      param           クエストパラメータ
     * @return  生成したTips
     */
    private string generateTips(QuestTop.TransitionParam param) {
        string tips;

        // The attribute type reads attr_{attr} and takes the text after the first '|'; for
        // example, 1|Use fire gives Use fire. If that fails, the exclusive list is used.
        QuestTop.TipsType tipsType = selectTipsType();
        if (QuestTop.TipsType.attr_e == tipsType) {
            tips = LocalizedData.GetText(900, string.Format("attr_{0}", param.attr), false);
            if (!string.IsNullOrEmpty(tips)) {
                string[] words = tips.Split(_tipsSeparator);
                if(2 <= words.Length) {
                    return words[1];
                }
            }
            tipsType = QuestTop.TipsType.exclusive_e;
        }

        int divisor = 0;
        List<QuestTop.TipsPair> tipsList = makeTipsList(tipsType, out divisor);
        if(null == tipsList) {
            return string.Empty;
        }

        // Weighted pick: rnd is in the range from 0 up to, but not including, divisor, and each
        // numerator is subtracted in turn. For example, numerators 5, 3 and 2 with rnd 6 pick the
        // second message. An empty list gives an empty string.
        int rnd = UnityEngine.Random.Range(0, divisor);
        foreach (TipsPair pair in tipsList) {
            if (rnd < pair.numerator) {
                return pair.message;
            }
            rnd -= pair.numerator;
        }
        return string.Empty;
    }

    /**
     * @brief   表示するTipsの種別を決める
     * @return  種別
     */
    private QuestTop.TipsType selectTipsType() {
        // The default weights are 40, 40 and 20 for attribute, exclusive and normal. Each numeric
        // field of the apportion text replaces its default, and only replaced weights count toward
        // divisor.
        string tmp = LocalizedData.GetText(900, "apportion", false);
        if (string.IsNullOrEmpty(tmp)) {
            return QuestTop.TipsType.exclusive_e;
        }

        string[] words = tmp.Split(_tipsSeparator);
        int length = (null == words ? 0 : words.Length);

        int apportion;
        int[] occurrence = new int[] { 40, 40, 20 };
        int divisor = 0;
        QuestTop.TipsType result = QuestTop.TipsType.attr_e;
        // For example, 50|30 sets attr to 50 and exclusive to 30 with divisor 80, while normal
        // keeps 20.
        for (int index = 0; index < occurrence.Length && index < length; index++) {
            if (int.TryParse(words[index], out apportion)) {
                occurrence[index] = apportion;
                divisor += occurrence[index];
            }
        }

        int rnd = UnityEngine.Random.Range(0, divisor);
        // Subtracts each weight while rnd is above it. For example, weights 40, 40 and 20 with rnd
        // 55 give exclusive, since 55 minus 40 is 15, which is not above 40.
        while (rnd > occurrence[(int)result]) {
            rnd -= occurrence[(int)result];
            result++;
            if (occurrence.Length <= (int)result) {
                break;
            }
        }
        return result;
    }

    /**
     * @brief   Tipsの一覧を生成する
     * @param [in,out]  divisor     分子の合計が入る
     * @return  生成したリスト
     */
    private List<QuestTop.TipsPair> makeTipsList(QuestTop.TipsType type, out int divisor) {
        // Collects every localized text with the type's prefix, each in numerator|message form.
        // Empty entries, entries without a separator and entries with a non-numeric numerator are
        // skipped, and divisor sums the numerators kept.
        List<QuestTop.TipsPair> tipsList = null;
        divisor = 0;

        QuestTop.TipsPair pair;
        pair.numerator = 0;
        pair.message = string.Empty;
        // A type outside the enum returns null.
        if ((int)type < Enum.GetValues(typeof(QuestTop.TipsType)).Length ) {
            string[] tips = LocalizedData.GetTextWithPrefix(900, _tipsPrefix[(int)type]);
            tipsList = new List<QuestTop.TipsPair>(null == tips ? 0 : tips.Length);

            foreach (string tip in (tips ?? new string[0])) {
                if (string.IsNullOrEmpty(tip)) {
                    continue;
                }

                string[] pairs = tip.Split(_tipsSeparator);
                if (pairs.Length < 2) {
                    Debug.LogError("makeTipsList:{0} And too short.", tip);
                    continue;
                }

                // pair is a struct reused for each entry; List.Add stores a copy, so later entries
                // do not change earlier ones.
                if (!int.TryParse(pairs[0], out pair.numerator)) {
                    Debug.LogError("makeTipsList:{0} is not numeric type.", pairs);
                    continue;
                }

                pair.message = pairs[1];

                divisor += pair.numerator;
                    tipsList.Add(pair);
            }
        }
        return tipsList;
    }

    /** @brief お知らせダイアログを閉じた時の処理 */
    protected override void OnCloseAnnounceDialog(UIMessage instance, object obj)
    {
        // Restores map input and UI after any announce dialog closes.
        if (null != questMap) {
            questMap.SetMapViewEnabled(true);
            questMap.Reset();
        }

        allUIEnabled(true);
    }

    private void invalidVersionExitToTitle() {
        // Clears the dummy-data flag, parks phase and pauses. Closing the dialog resumes and moves
        // to toTitle_e, which fades out and changes to Boot.
        MasterDataManager.ClearDummyUsed();
        //================================================
        //クリティカルエラー ユーザー通知後、タイトルへ戻る

        phase = Phase.toTitleDialogWait_e;
        scenePause();
        sceneDialogBox("updateToTitle", (dlg, key, buttonIdx) => {
            sceneResume();
            phase = Phase.toTitle_e;
        }, "invalidVersion", string.Empty);
    }

    /**
     * @brief   遷移元がイベントかどうか
     * @return  遷移元がイベントかどうか
     */
    private bool isTransitionEvent() {
        // Any chosen event, raid boss or complete PvP pair counts as coming from an event;
        // clearSelectedEvent resets them all.
        if (null != selEvent) {
            return true;
        }

        if (null != selectRaidBossInfo) {
            return true;
        }

        if (!string.IsNullOrEmpty(selectArenaId) && !string.IsNullOrEmpty(selectOpponentId)) {
            return true;
        }

        return false;
    }

    /** @brief Tipsの種別 */
    private enum TipsType {
        /// <summary>
        /// Values index _tipsPrefix and the default weights in selectTipsType, so the order must
        /// match both.
        /// </summary>
        attr_e = 0,             // 属性
        exclusive_e = 1,        // 属性以外
        normal_e = 2,           // 汎用
    }

    /** @brief Tipsと割合の対 */
    private struct TipsPair {
        /// <summary>
        /// numerator is this tip's weight within its type's divisor.
        /// </summary>
        public int numerator;   // 分子
        public string message;  // メッセージ
    }


}
