/*
 * A Unity component base class that builds request parameters, sends them through a ServerApi
 * component it adds to its own GameObject, and turns the server's result_info string into a Result
 * code and a Status. Callers fill _param with InitPacket and SetParam, then call post. post saves
 * the API name, parameters and transport options so retry can resend them, and routes the reply to
 * responceDelegate. Login and ReLogin build their own parameter lists and route the reply to
 * loginDelegate instead, which stores session and version data and then switches the callback
 * back. Both handlers end in callDelegate, which runs the responcePacket hook and then one caller
 * delegate; subclasses join the Unity lifecycle through the virtual *Packet hooks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PacketBase : MonoBehaviour {
    #region 外部公開用
	/// <summary>
	/// Codes with explicit values 0 to 107 that responceDelegate and loginDelegate choose from the
	/// server's result_info string. Most members are named after the string they come from, but not
	/// all: for example "max_value" becomes friend_max_value_e and "server_error" becomes
	/// unknown_error_e. So match on the strings in the switch statements, not on these names.
	/// </summary>
	public enum Result {
        // ====結果====
        success_e               = 0,
        same_version_e          = 1,
        need_fix_e              = 2,    // 修正データが必要（版数問題）
        need_money_e            = 3,
        need_point_e            = 4,
        need_stamina_e          = 5,
        need_monster_e          = 6,
        need_paid_point_e       = 7,
        need_user_level_e       = 8,

        invalid_continue_point_e = 9,   // まだ継続できない
        continue_limit_e        = 10,   // 今日は継続不可能
        lock_e                  = 11,   // ロック中
        not_found_e             = 12,   // データなし

        invalid_state_e         = 13,   // ユーザステートが不正（継続スキップする場合就いてしまったとはここで帰ってくる）
        invalid_param_e         = 14,   // パラメータエラー
        invalid_session_e       = 15,   // セッションエラー
        invalid_session_key_e   = 16,   // セッションキーエラー
        invalid_version_e       = 17,   // バージョンエラー
        account_lock_e          = 18,   // アカウントロック中
        no_event_e              = 19,   // 開催中のイベントなし
        event_not_found_e       = 20,   // 参加するイベントが存在しない
        boss_encount_e          = 21,   // 見つけたイベント
        negative_e              = 22,   // 断られた
        end_matching_e          = 23,   // 他のユーザからリクエストあり
        on_battle_e             = 24,   // バトル中
        end_battle_hunted_e     = 25,   // 討伐した
        end_battle_timeout_e    = 26,   // 失敗
        end_battle_e            = 27,   // ボスがいなくなった
        
		payment_processed_e     = 28,   // exchange_idについて処理中です
		errors_e                = 29,	// CPからのエラー

        time_out_e              = 30,   // サーバから返答がない為、処理を中断する
        helper_selected_e       = 31,
        no_request_e            = 32,
        helper_not_found_e      = 33,
        invalid_helper_e        = 34,
        not_discoverer_e        = 35,
        no_update_e             = 36,
        network_error_e         = 37,
        user_not_found_e        = 38,
        boss_not_found_e        = 39,
        data_not_found_e        = 40,
        friend_max_value_e      = 41,
        friend_max_value_target_e = 42,
        already_register_e      = 43,
        unknown_error_e         = 44,
        no_need_e               = 45,
        invalid_stamina_e       = 46,   // 使用したスタミナ量が不正
        invalid_event_version_e = 47,   // イベントバージョン不正(イベント終了)
        invalid_user_data_e     = 48,   // ユーザの情報が不正(ホスト系API)
        invalid_term_e          = 49,   // 期間不正（パッケージガチャ）
        invalid_step_e          = 50,   // ステップ不正（購入済み）
        invalid_master_data_e   = 51,   // サーバのマスターと合致しない
        cost_short_e            = 52,   // PSP報酬交換での消費が足りない
        invalid_monster_data_e  = 53,   // Helperが不正
        no_message_e            = 54,   // メッセージ不在
        need_monster_level_e    = 55,
        failed_access_e         = 56,  // gree_com情報の更新失敗
        invalid_response_e      = 57,   // Javascript実行のレスポンスが不正
        invalid_status_e        = 58,   // 処理が実行できないステータス
        unknown_productid_e     = 59,   // 存在しない商品ID
        limited_max_monster_e   = 60,   // 配置上限
        no_battle_e	            = 61,   // バトル中ではない場合
        need_deck_cost_e        = 62,   // コストが足りない
        invalid_paid_cost_e     = 63,   // 報酬交換の消費が不正
        max_event_stamina_e     = 64,   // イベントP最大値

        initialized_e           = 65,   // イベント初期化完了
        attachment_data_found_e = 66,   // プリセント受け取りデータ無し
        used_e                  = 67,   // 使用済み
        start_date_e            = 68,   // 交換期間前
        expiration_e            = 69,   // 次回発行日まで使用不可
        miss_lock_e             = 70,   // ロック解除失敗
        invalid_type_e          = 71,   // 足りないアイテムが間違っている
        invalid_type_limit_e    = 72,   // 足りないアイテムの数が間違っている
        no_profit_e             = 73,   // 報酬無し
        busy_e                  = 74,   // 混み合っています
        maintenance_e           = 75,   // ゲーム内メンテナンス
        api_maintenance_e       = 76,   // APIメンテナンス
        invalid_ip_e            = 77,   // IP
        out_of_range_e          = 78,   // sid範囲外
        gacha_data_not_found_e  = 79,   // ガチャ情報無し
        rarity_data_not_found_e = 80,   // 抽出レアリティ無し
        duplication_id_e        = 81,   // 重複処理
        check_interval_e        = 82,   // 抽選ウェイト
        space_short_e           = 83,   // BOX空き容量不足
        out_of_stock_e          = 84,   // 在庫切れ
        invalid_unlock_deck_e   = 85,   // 拡張BOXが解放不可能
        invalid_code_e          = 86,   // コードが不正
        main_slot_equipment_e   = 87,   // メインスロットに装備がある
        sub_slot_monster_e      = 88,   // サブスロットにモンスターがある
        helper_leader_equipment_e = 89, // ヘルパーのリーダースキルが装備スキル
        invalid_old_code_e      = 90,   // 旧コードが不正
        same_user_e             = 91,   // 引継ぎ元と引継ぎ先が同じ
        found_e                 = 92,   // データあり
        miss_lock_to_e          = 93,   // 引継ぎ先のロック解除失敗
        miss_lock_from_e        = 94,   // 引継ぎ元のロック解除失敗
        miss_lock_code_e        = 95,   // コード一致数のロック解除失敗
        opponent_not_found_e    = 96,   // 選んだ対戦相手が存在しない
        arena_info_not_found_e  = 97,   // AIが選ばれなかった
        friend_status_friend_e   = 98,  // フレンド申請失敗ステータス
        friend_status_waiting_e  = 99,  // フレンド申請失敗ステータス
        friend_status_request_e  = 100, // フレンド申請失敗ステータス
        check_retry_e           = 101,  // リトライ判定されている
        no_retry_e              = 102,  // リトライ不可能
        mismatch_count_e        = 103,  // 回数整合性が取れない
        invalid_user_condition_e = 104, // ユーザ条件を満たしていない
        empty_e                 = 105,

        // ====それ以外====
        no_responce_e           = 106,
        /// <summary>
        /// No server string maps to waiting_e. It is the initial _result and the value ClearPacket
        /// resets to, so it marks a packet that has not been answered yet.
        /// </summary>
        waiting_e               = 107,
	};

    // リクエストメソッド
    public const string REQUEST_METHOD_GET = "GET";
    public const string REQUEST_METHOD_POST = "POST";
    /// <summary>
    /// checkRequestMethod returns NONE while _lastApi is null or empty, that is, before any request
    /// has been recorded.
    /// </summary>
    public const string REQUEST_METHOD_NONE = "NONE";

    // 結果キー
    public const string KEY_UNKNOWN_ERROR = "unknownError";
    /// <summary>
    /// Several of these constants are also case labels in the response switches below (for example
    /// KEY_END_MATCHING, KEY_LOCK, KEY_MAINTENANCE and the friend status keys). Editing their text
    /// changes which server string is recognised.
    /// </summary>
    public const string KEY_TIMEOUT = "timeOut";
    public const string KEY_INVALID_SESSION = "invalidSessionKey";
    public const string KEY_INVALID_VERSION = "invalidVersion";
    public const string KEY_NETWORK_ERROR = "networkError";
    public const string KEY_INVALID_STATE = "invalidStateError";
    public const string KEY_INVALID_PARAM = "invalidParamError";
    public const string KEY_NOT_FOUND_ERROR = "not found";
    public const string KEY_FRIEND_MAX_VALUE = "friend max value";
    public const string KEY_ALREADY_REGISTER = "already register";
    public const string KEY_NO_EVENT = "not event";
    public const string KEY_NO_BATTLE = "not battle";
    public const string KEY_EVENT_NOT_FOUND = "event not found";
    public const string KEY_USER_NOT_FOUND = "user not found";
    public const string KEY_BOSS_NOT_FOUND = "boss not found";
    public const string KEY_HELPER_SELECTED = "helper selected";
    public const string KEY_END_BATTLE = "end battle";
    public const string KEY_HELPER_NOT_FOUND = "helper not found";
    public const string KEY_INVALID_MASTER_DATA = "invalid_master_data";
    public const string KEY_INVALID_TERM = "invalid_term";
    public const string KEY_INVALID_STEP = "invalid_step";
    public const string KEY_NOT_DISCOVER = "not_discover";
    public const string KEY_PAYMENT_FAILED = "paymentFaild";
    public const string KEY_ACCOUNT_LOCK = "account_lock";
    public const string KEY_LOCK = "lock";
    public const string KEY_BUSY = "server_busy";
    public const string KEY_MAINTENANCE = "maintenance";
    public const string KEY_API_MAINTENANCE = "api_maintenance";
    public const string KEY_FORCE_LOGIN_FAILED = "force_login_failed";
    public const string KEY_RAID_BATTLE_TIMEOUT = "end_battle_timeout";
    public const string KEY_END_MATCHING = "end_matching";
    public const string KEY_FRIEND_STATUS_FRIEND = "friend_status_friend";
    public const string KEY_FRIEND_STATUS_REQUEST = "friend_status_request";
    public const string KEY_FRIEND_STATUS_WAITING = "friend_status_waiting";

    // エラーテキスト拡張キー
    public const string KEY_EX_ERROR_TEXT_GOTO_TITLE = "_exGotoTitle";
    public const string KEY_EX_ERROR_TEXT_RETRY = "_exRetry";
    public const string KEY_EX_ERROR_TEXT_TRY_RETRY = "_exTryRetry";
    public const string KEY_EX_ERROR_TEXT_PREV_SCENE = "_exPrevScene";
    public const string KEY_EX_ERROR_TEXT_CONTINUE = "_exContinue";
    #endregion

    #region ステータス定義
    // 実行ステータス
    public enum Status {
        /// <summary>
        /// Response handlers set complete_e when the server answered normally, even for game-level
        /// refusals such as need_money_e. They set error_e for failed requests and abort_e for
        /// session, version, maintenance and some data errors. The login_* values are set by Login,
        /// ReLogin and loginDelegate.
        /// </summary>
        idle_e,
        request_e,
        waiting_e,
        complete_e,
        error_e,
        login_e,            // ログイン
        relogin_e,          // リログイン
        login_wait_e,       // ログイン待機
        login_complete_e,   // ログイン完了
        getUserData_e,
        getUserData_wait_e,
        getUserData_complete_e,
        abort_e,
    };
    #endregion

    #region メソッド定義
    // デリゲートの定義
    public delegate void DelegateMethod(Result resultCode, string result_data);

    // 結果付きデリゲートの定義
    public delegate void DelegateWithResult(Result resultCode, ServerAccess.Result result);
    #endregion

    #region パラメータ定義
    // 現在のステータス
    protected Status _status = Status.idle_e;

    // 直前にコールされたリクエストポスト用のAPI記録（即時再送用）
    private string _lastApi = null;
    /// <summary>
    /// post, Login and ReLogin save these together with _lastApi so retry can resend with the same
    /// transport choice and timeout handling. Login and ReLogin do not touch _lastProcessCallback.
    /// </summary>
    private bool _lastNonSSL = false;
    private bool _isIgnoreTimeout = false;
    private ServerApi.ProcessCallback _lastProcessCallback = null;
    /// <summary>
    /// This is a reference to the same list object as _param at send time, not a copy. It survives
    /// ClearPacket because ClearPacket assigns a new list instead of clearing the old one.
    /// Parameters added after post without a ClearPacket in between would still land in this list.
    /// </summary>
    private List<KeyValuePair<string, string>> _lastParam = null;

    // ネットワークエラーハンドラ用
    public string lastResultInfo
    {
        // Returns the raw result_info string of the most recent reply handled by responceDelegate.
        // loginDelegate does not update it, so after a login it still holds the previous general
        // reply.
        get
        {
            return _lastResultInfo;
        }
    }
    /// <summary>
    /// Starts empty. Note that an empty result_info is also the success string in responceDelegate,
    /// so an empty value alone cannot tell "no reply yet" from "last reply succeeded".
    /// </summary>
    protected string _lastResultInfo = string.Empty;
    #endregion

    #region サーバ用パラメータ定義
    // ポストデータ用パラメータリスト
    private List<KeyValuePair<string, string>> _param = new List<KeyValuePair<string, string>>();

    // ネットワークインターフェース
    private ServerApi _server = null;

    // 実行結果
    private Result _result = Result.waiting_e;

    // デリゲート
    private DelegateMethod _delegate = null;
    /// <summary>
    /// When both delegates are set, callDelegate invokes only this one, so setting it silences
    /// Delegate.
    /// </summary>
    private DelegateWithResult _delegateWithRes = null;
    private bool _isForceInvalidVersion = false;

    /// <summary>
    /// Set and cleared by enterNetworkErrorHandler and exitNetworkErrorHandler. debugCheckCallAPI
    /// treats it, like a busy ServerApi, as a previous request still being processed.
    /// </summary>
    private bool _enterNetworkErrorHandler = false;

    // プッシュ通知の期限切れ(リモート)
    public static readonly int[] _notifyDatelist    = {    2,            5,             15,             30 };
    /// <summary>
    /// The three arrays are parallel by index; index 0 pairs 2 with "2days" and "2daysVal".
    /// NotLoginNotification walks this key list to cancel scheduled notifications.
    /// </summary>
    public static readonly string[] _notifyKeylist  = { "2days",     "5days",      "15days",       "30days" };
    public static readonly string[] _notifyValues   = { "2daysVal",  "5daysVal",   "15daysVal",    "30daysVal" };

    // プッシュ通知の期限切れ(ローカル)
    public static readonly string[] _notifyOldKeylist = { "4days", "1week", "2week" };
    public bool ForceInvalidVersion
    {
        get { return _isForceInvalidVersion; }
        set { _isForceInvalidVersion = value; }
    }
    #endregion

    #region 継承側用実行関数
    // Gameobject.Awakeから呼ばれます

    protected virtual void awakePacket() { }
    // Gameobject.Startから呼ばれます
    protected virtual void startPacket() { }
    // Gameobject.Updateから呼ばれます
    protected virtual void updatePacket() { }
    // Gameobject.OnDestroyから呼ばれます
    protected virtual void destroyPacket() { }
    // レスポンス受信時に呼ばれます
    protected virtual void responcePacket(Result resultCode, string result_data) { }
    #endregion

    #region 外部開放用関数（クリア/セット/ゲット）
    // パケットデータクリア
    public void ClearPacket()
    {
        // Resetting to waiting_e marks the packet as unanswered until a response handler
        // overwrites it.
        _result = Result.waiting_e;

        // A new list is assigned rather than calling Clear, so the list already saved in
        // _lastParam for retry keeps its contents.
        _param = new List<KeyValuePair<string, string>>();
    }

    // パケット初期化
    public void InitPacket()
    {
        SystemData.AccountInfo accountInfo = SystemData.Account;
        ClearPacket();
        // InitPacket starts a fresh parameter list with app_id, session_id and kpi_platform, so it
        // must be called before any request-specific SetParam calls or those would be discarded.
        SetParam("app_id", accountInfo.app_id);

        // session_id is added with a null value; SetParam stores it as given.
        SetParam("session_id", null);
        SetParam("kpi_platform", "android");
        // Adds ignore_svc=1 when in battle or when the no-start-battle-response flag is set.
        // createLoginParam and createReloginParam use the same condition, so ordinary, login and
        // relogin requests carry it alike.
        if (NetworkErrorHandler.isBattle || SystemData.State._noStartBattleResponse)
        {
            SetParam("ignore_svc", 1);
        }

    }

    // パラメータをセット
    public KeyValuePair<string, string> SetParam(string key, string value)
    {
        // SetParam always appends and never replaces. Setting the same key twice sends both pairs,
        // and GetParam then returns the first one.
        KeyValuePair<string, string> parameter = new KeyValuePair<string, string>(key, value);
        _param.Add(parameter);
        return parameter;
    }

    // パラメータをセット
    public KeyValuePair<string, string> SetParam(string key, int value)
    {
        // The numeric overloads only convert with ToString, so SetParam("count", 42) stores the
        // pair ("count", "42").
        return SetParam(key, value.ToString());
    }

    // パラメータをセット
    public KeyValuePair<string, string> SetParam(string key, uint value)
    {
        return SetParam(key, value.ToString());
    }

    // パラメータをセット
    public KeyValuePair<string, string> SetParam(string key, ulong value)
    {
        return SetParam(key, value.ToString());
    }

    // パラメータを取得
    public KeyValuePair<string, string>[] GetParams()
    {
        return _param.ToArray();
    }
    /// <summary>
    /// Linear search that returns the first value stored for the key. It returns string.Empty when
    /// the key is absent, so a missing key and a key set to "" look the same; a key stored with
    /// null returns null.
    /// </summary>
    public string GetParam(string key)
    {
        foreach (KeyValuePair<string, string> kvp in _param)
        {
            if (kvp.Key == key)
            {
                return kvp.Value;
            }
        }

        return string.Empty;
    }
    /// <summary>
    /// Removes only the first pair with this key and returns true, leaving any duplicates in place.
    /// It returns immediately after Remove, so the list is not enumerated again after being
    /// changed.
    /// </summary>
    public bool RemoveParam(string key)
    {
        foreach (KeyValuePair<string, string> kvp in _param)
        {
            if (kvp.Key == key)
            {
                _param.Remove(kvp);
                return true;
            }
        }

        return false;
    }
    #endregion


    /// <summary>
    /// If the ServerApi still reports an access in progress, or the error handler flag is set, this
    /// logs the previous and the new API names and pauses the editor with Debug.Break.
    /// </summary>
    private void debugCheckCallAPI(string api)
    {
        if (_server.IsAccess || _enterNetworkErrorHandler)
        {
            Debug.LogError("Processing the previous running. last:{0} now:{1}", _lastApi, api);
            Debug.Break();
        }
    }

    // ネットワーク通信開始
    public void post(string api, bool isNonSSL = false, bool isIgnoreTimeout = false, ServerApi.ProcessCallback processCallback = null, bool retry = false)
    {
        // 保存
        _lastApi = api;
        // Saving before the send lets retry resend exactly this request. The parameters go out as
        // a GetParams array snapshot, while _lastParam keeps the live list.
        _lastParam = _param;
        _lastNonSSL = isNonSSL;
        _isIgnoreTimeout = isIgnoreTimeout;
        _lastProcessCallback = processCallback;
        // The callback is reassigned on every post because Login and ReLogin point it at
        // loginDelegate.
        _server.Callback = responceDelegate;
        // isNonSSL selects Plain_e; otherwise the request uses SSL_e.
        _server.post<ServerAccess.Result>(api, GetParams(), isIgnoreTimeout, isNonSSL ? ServerApi.Protocol.Plain_e : ServerApi.Protocol.SSL_e, processCallback);
        // Stays waiting_e until responceDelegate replaces it with complete_e, error_e or abort_e.
        _status = Status.waiting_e;
    }

    // ログイン
    public void Login(bool isAuthorize=false)
    {
        // Any parameters already set are discarded; createLoginParam fills the fresh list with
        // credentials, version and device data.
        ClearPacket();
        createLoginParam(_param, isAuthorize);
		// Recording the login API and its parameters means retry from an error handler resends the
		// login itself.
		_lastApi = _loginApi;
        _lastParam = _param;
        _lastNonSSL = false;
        _isIgnoreTimeout = false;
        // loginDelegate handles this reply and sets the callback back to responceDelegate before
        // calling delegates.
        _server.Callback = loginDelegate;
        // Login always uses SSL, never ignores timeouts and passes no process callback.
        _server.post<ServerAccess.Result>(_loginApi, _param.ToArray(), false, ServerApi.Protocol.SSL_e, null);
        _status = Status.login_e;
    }

    // リログイン
    public void ReLogin()
    {
        // ReLogin authenticates with the stored session ids from createReloginParam instead of the
        // account password.
        ClearPacket();
        createReloginParam(_param);
		_lastApi = _reloginApi;
        _lastParam = _param;
        _lastNonSSL = false;
        _isIgnoreTimeout = false;
        _server.Callback = loginDelegate;
        _server.post<ServerAccess.Result>(_reloginApi, _param.ToArray(), false, ServerApi.Protocol.SSL_e, null);
        // relogin_e lasts until loginDelegate sets login_complete_e, error_e or abort_e.
        _status = Status.relogin_e;
    }

    // ログインAPI取得
    private const string _loginApi = "Login";
    /// <summary>
    /// Both API names are also written to _lastApi, so checkRequestMethod and retry treat login
    /// calls like any other request.
    /// </summary>
    private const string _reloginApi = "Relogin";
    private const string _comeBackMsgKey = "ComeBackMessage";
    public string LoginApi
    {
        get
        {
            return _loginApi;
        }
    }

	// 直前のAPIでリトライ（エラーハンドラで使用）
	public void retry()
	{
		// retry restores _param from _lastParam. Anything built with ClearPacket or InitPacket
		// since the last send is dropped in favour of the saved list.
		Debug.Log("retry: " + _lastApi);
        _param = _lastParam;

        // post saves the same values again, so repeated retries keep resending the same request.
        post(_lastApi, _lastNonSSL, _isIgnoreTimeout, _lastProcessCallback, true);
	}

    // GETリクエストAPIを集めた
    public string checkRequestMethod()
    {
        // Null or empty means no request has been recorded yet.
        if (string.IsNullOrEmpty(_lastApi))
        {
            return REQUEST_METHOD_NONE;
        }
        else if (APIName.checkGetAPI(_lastApi))
        {
            // APIName.checkGetAPI decides which API names count as GET; every other recorded name
            // is reported as POST.
            return REQUEST_METHOD_GET;
        }
        return REQUEST_METHOD_POST;
    }

    /// <summary>
    /// The setter is public, so callers can reset the state, for example back to idle_e; Update
    /// takes no action for any value.
    /// </summary>
    public Status status
    {
        get
        {
            return _status;
        }
        set
        {
            _status = value;
        }
    }

    /// <summary>
    /// The setter lets callers override the code that the response handlers stored.
    /// </summary>
    public Result result
    {
        get
        {
            return _result;
        }
        set
        {
            _result = value;
        }
    }

    /// <summary>
    /// This is the ServerApi component added in Awake; it is null before Awake runs.
    /// </summary>
    public ServerApi Server
    {
        get
        {
            return _server;
        }
    }

    /// <summary>
    /// callDelegate passes this delegate only result_data, and calls it only when DelegateResult is
    /// null.
    /// </summary>
    public DelegateMethod Delegate
    {
        get
        {
            return _delegate;
        }
        set
        {
            _delegate = value;
        }
    }

    public DelegateWithResult DelegateResult
    {
        get
        {
            return _delegateWithRes;
        }
        set
        {
            _delegateWithRes = value;
        }
    }

    /// <summary>
    /// Writing this changes what retry resends and what checkRequestMethod reports.
    /// </summary>
    public string latestApiName
    {
        get
        {
            return _lastApi;
        }
        set
        {
            _lastApi = value;
        }
    }

    // GameObject.Awake
    private void Awake()
    {
        // インターフェースを起動
        _server = gameObject.AddComponent<ServerApi>();

        // デリゲートを登録
        _server.Callback = responceDelegate;

        // awakePacket runs after _server exists and has its callback, so subclasses can already
        // use Server there.
        awakePacket();
    }

    // GameObject.Start
    private void Start()
    {
        startPacket();
    }

    // GameObject.Update
    private void Update()
    {
        // No case does any work; status changes happen in post, Login, ReLogin and the two
        // response handlers.
        switch (_status)
        {
            case Status.idle_e:         // 規定値
                break;
            case Status.request_e:      // リクエスト前
                break;
            case Status.waiting_e:      // リクエスト完了（サーバからの応答待ち）
                break;
            case Status.complete_e:     // レスポンス完了
                break;
        }

        // updatePacket runs every frame whatever the status is.
        updatePacket();

    }

    // GameObject.OnDestroy
    private void OnDestroy()
    {
        // destroyPacket lets subclasses release their own resources when the GameObject is
        // destroyed.
        destroyPacket();
    }


    #region ロケール・言語識別・プッシュ通知関連nn

    /// <summary>
    /// makePushNotificationId fixes the locale to "jpn" and decodes the device token bytes as UTF-8
    /// into pushID, leaving it empty when there is no token. It sets the type to "android",
    /// prefixed with "!" when the notification option is off, giving "!android" while the token is
    /// still sent.
    /// </summary>
    public void makePushNotificationId(out string pushID, out string pushIDType, out string localeISO639)
    {
        localeISO639 = "jpn";       // 日本語固定で
        pushID = string.Empty;
        pushIDType = string.Empty;

        // プッシュ通知ID書きだし処理を追加
        byte[] pushDevID = PluginInterface.GetDeviceToken();
        pushIDType = "android";
        // A null or zero-length token leaves pushID as string.Empty rather than null.
        if (pushDevID != null && pushDevID.Length > 0)
        {
            pushID = System.Text.Encoding.UTF8.GetString(pushDevID);
        }

        if (!string.IsNullOrEmpty(pushIDType))
        {
            if (!SystemData.Option.notification)
            {
                // The "!" prefix is how the login request reports that the user turned
                // notifications off.
                pushIDType = "!" + pushIDType;
            }
        }
    }
    #endregion


    #region パラメータ作成

    // ログインパラメータ作成
    private void createLoginParam(List<KeyValuePair<string, string>> param, bool isAuthorize=false)
    {
        string localeISO639 = null;
        string pushID = null;
        string pushIDType = null;
        // makePushNotificationId overwrites all three locals, so their null initial values are
        // never sent.
        makePushNotificationId(out pushID, out pushIDType, out localeISO639);

        SystemData.AccountInfo accountInfo = SystemData.Account;                // アカウント情報
        // Login sends the account's app_id, gameuser_id and password; createReloginParam sends
        // session ids instead.
        param.Add(new KeyValuePair<string, string>("app_id", accountInfo.app_id));
        param.Add(new KeyValuePair<string, string>("gameuser_id", accountInfo.gameuser_id));
        param.Add(new KeyValuePair<string, string>("password", accountInfo.password));

        // The version is AppVersion plus "*", followed by session_info1 unless isAuthorize is
        // true. With AppVersion "2.1" an authorize login sends "2.1*", and a normal login sends
        // "2.1*" followed by session_info1.
        string version = SystemData.AppVersion+"*";  // バージョン
        string version_type = SystemData.AppVersionType;                        // バージョンタイプ
        if (!isAuthorize)
        {
            version += SystemData.Version.session_info1;
        }
        // Here ignore_svc is added directly as the string "1", the same value InitPacket produces
        // through the int overload.
        if (NetworkErrorHandler.isBattle || SystemData.State._noStartBattleResponse)
        {
            param.Add(new KeyValuePair<string, string>("ignore_svc", "1"));
        }
        param.Add(new KeyValuePair<string, string>("version", version));
        param.Add(new KeyValuePair<string, string>("version_type", version_type));
        param.Add(new KeyValuePair<string, string>("locale_iso639", localeISO639));     // ロケール
        param.Add(new KeyValuePair<string, string>("push_id", pushID));                 // プッシュ通知用
        param.Add(new KeyValuePair<string, string>("push_id_type", pushIDType));        // プッシュ通知用


        // The model and OS strings are ASCII-encoded and then Base64-encoded, so "Pixel" is sent
        // as "UGl4ZWw=". Characters outside ASCII become '?' before encoding.
        byte[] modelArray = System.Text.Encoding.ASCII.GetBytes(SystemInfo.deviceModel);
        byte[] osArray = System.Text.Encoding.ASCII.GetBytes(SystemInfo.operatingSystem);

        string modelBase64 = Convert.ToBase64String(modelArray, 0, modelArray.Length);
        string osBase64 = Convert.ToBase64String(osArray, 0, osArray.Length);

        param.Add(new KeyValuePair<string, string>("device_model", modelBase64));
        param.Add(new KeyValuePair<string, string>("device_os", osBase64));

        // Debug builds add one extra parameter with value "1".
        if (Debug.isDebugBuild)
        {
            param.Add(new KeyValuePair<string, string>("efcvh_cvjme", "1"));
        }

        // If FileManager returns a stored error report, its bytes are sent Base64-encoded as
        // error_report. loginDelegate deletes that file after a successful login and on
        // server_error or unknown failures, so other failures resend it on the next login.
        byte[] fileLog = Singleton<FileManager>.GetInstance().GetApprovalErrorReportFile();
        if(fileLog!=null)
        {
            string logBase64 = Convert.ToBase64String(fileLog, 0, fileLog.Length);
            param.Add(new KeyValuePair<string, string>("error_report", logBase64));
        }
    }

    // リログインパラメータ作成
    private void createReloginParam(List<KeyValuePair<string, string>> param)
    {
        // Relogin needs both session ids that loginDelegate saved through setSessionData after an
        // earlier successful login.
        SystemData.AccountInfo account = SystemData.Account;    // アカウント情報
        SystemData.SessionInfo session = SystemData.Session;    // セッション情報

        param.Add(new KeyValuePair<string, string>("app_id", account.app_id));
        param.Add(new KeyValuePair<string, string>("session_id", session.session_id));
        param.Add(new KeyValuePair<string, string>("session_id2", session.session_id2));
        if (NetworkErrorHandler.isBattle || SystemData.State._noStartBattleResponse)
        {
            param.Add(new KeyValuePair<string, string>("ignore_svc", "1"));
        }
    }
    #endregion

    #region デリゲート
    // レスポンスが帰ってきたら呼ばれる
    private void responceDelegate(ServerAccess.Result responce)
    {
       

        // isCallback is true here, so every reply reaches callDelegate.
        bool isCallback = true;

        Debug.Log(responce.result_info);
        // Debug builds dump debug info when the server sent it; otherwise they log the raw data,
        // except for the GetMonsterList and GetSkillList replies.
        if (Debug.isDebugBuild)
        {
            if (!string.IsNullOrEmpty(responce.result_info_debug))
            {
                responce.dump();
            }
            else if (!_lastApi.Equals("GetMonsterList") && !_lastApi.Equals("GetSkillList") && responce.result_data != null)
            {
                Debug.Log(responce.result_data);
            }
        }

        // Stored before mapping, so handlers invoked from callDelegate can already read it through
        // lastResultInfo.
        _lastResultInfo = responce.result_info;

        // Each recognised string sets both _result and _status. A complete_e status means the
        // request finished and _result carries the game outcome; error_e and abort_e signal
        // failures of different severity. Strings are matched exactly and case-sensitively.
        switch (responce.result_info)
        {
            // An empty result_info is the only string that yields success_e.
            case "":
                _result = Result.success_e;
                _status = Status.complete_e;
                break;
            case "same_version":
                _result = Result.same_version_e;
                _status = Status.complete_e;
                break;
            case "invalid_session":
                _result = Result.invalid_session_e;
                _status = Status.abort_e;
                break;
            case "invalid_ip":                // インバリッドIP
                _result = Result.invalid_ip_e;
                _status = Status.abort_e;
                break;
            case "invalid_session_key":
                _result = Result.invalid_session_key_e;
                _status = Status.abort_e;
                break;
            case "invalid_version":
                _result = Result.invalid_version_e;
                _status = Status.abort_e;
                break;
            case "invalid_param":             // パラメータが不正
                _result = Result.invalid_param_e;
                _status = Status.error_e;
                break;
            case "time_out":
                _result = Result.time_out_e;
                _status = Status.error_e;
                break;
            // "not_reachable" and "network_error" both map to network_error_e, so callers cannot
            // tell them apart by code, only through lastResultInfo.
            case "not_reachable":
                _result = Result.network_error_e;
                _status = Status.error_e;
                break;
            case "network_error":
                _result = Result.network_error_e;
                _status = Status.error_e;
                break;
            // A server-side error is reported to callers as unknown_error_e, the same code used
            // for unrecognised strings.
            case "server_error":
                _result = Result.unknown_error_e;
                _status = Status.error_e;
                break;
            case "no_event":
                _result = Result.no_event_e;
                _status = Status.complete_e;
                break;
            case KEY_END_MATCHING:
                _result = Result.end_matching_e;
                _status = Status.complete_e;
                break;
            case "event_not_found":
                _result = Result.event_not_found_e;
                _status = Status.complete_e;
                break;
            case "boss_encount":
                _result = Result.boss_encount_e;
                _status = Status.complete_e;
                break;
            case "end_battle_hunted":
                _result = Result.end_battle_hunted_e;
                _status = Status.complete_e;
                break;
            case KEY_RAID_BATTLE_TIMEOUT:
                _result = Result.end_battle_timeout_e;
                _status = Status.complete_e;
                break;
            case "end_battle":
                _result = Result.end_battle_e;
                _status = Status.complete_e;
                break;
            case "negative":
                _result = Result.negative_e;
                _status = Status.complete_e;
                break;
            // "negative_message" produces the same negative_e as "negative"; lastResultInfo keeps
            // the distinction.
            case "negative_message":
                _result = Result.negative_e;
                _status = Status.complete_e;
                break;
            case "initialized":
                _result = Result.initialized_e;
                _status = Status.complete_e;
                break;
            case "invalid_continue_point":
                _result = Result.invalid_continue_point_e;
                _status = Status.complete_e;
                break;
            case "not_found":
                _result = Result.not_found_e;
                _status = Status.complete_e;
                break;
            // Two server strings share limited_max_monster_e.
            case "limited_max_monster":
            case "over_max_monster":
                _result = Result.limited_max_monster_e;
                _status = Status.complete_e;
                break;
            case "invalid_state":
                _result = Result.invalid_state_e;
                _status = Status.error_e;
                break;
            case "no_need":
                _result = Result.no_need_e;
                _status = Status.complete_e;
                break;
            case "need_money":
                _result = Result.need_money_e;
                _status = Status.complete_e;
                break;
            case "need_point":
                _result = Result.need_point_e;
                _status = Status.complete_e;
                break;
            case "need_stamina":
                _result = Result.need_stamina_e;
                _status = Status.complete_e;
                break;
            case "need_monster":
                _result = Result.need_monster_e;
                _status = Status.complete_e;
                break;
            case "need_monster_level":
                _result = Result.need_monster_level_e;
                _status = Status.complete_e;
                break;
            case "need_paid_point":
                _result = Result.need_paid_point_e;
                _status = Status.complete_e;
                break;
            case "continue_limit":
                _result = Result.continue_limit_e;
                _status = Status.complete_e;
                break;
            case "need_user_level":
                _result = Result.need_user_level_e;
                _status = Status.complete_e;
                break;
            case "cost_short":
                _result = Result.cost_short_e;
                _status = Status.complete_e;
                break;
            case "on_battle":
                _result = Result.on_battle_e;
                _status = Status.complete_e;
                break;
            case "no_battle":
                _result = Result.no_battle_e;
                _status = Status.complete_e;
                break;
            case "no_update":
                _result = Result.no_update_e;
                _status = Status.complete_e;
                break;
            case "payment_processed":
                _result = Result.payment_processed_e;
                _status = Status.complete_e;
                break;
            case "errors":
                _result = Result.errors_e;
                _status = Status.complete_e;
                break;
            case "helper_selected":
                _result = Result.helper_selected_e;
                _status = Status.complete_e;
                break;
            case "helper_not_found":
                _result = Result.helper_not_found_e;
                _status = Status.complete_e;
                break;
            case "invalid_helper":
                _result = Result.invalid_helper_e;
                _status = Status.error_e;
                break;
            case "no_request":
                _result = Result.no_request_e;
                _status = Status.complete_e;
                break;
            case "not_discoverer":
                _result = Result.not_discoverer_e;
                _status = Status.complete_e;
                break;
            case "boss_not_found":
                _result = Result.boss_not_found_e;
                _status = Status.abort_e;
                break;
            case "user_not_found":
                _result = Result.user_not_found_e;
                _status = Status.error_e;
                break;
            case "data_not_found":
                _result = Result.data_not_found_e;
                _status = Status.abort_e;
                break;
            // The friend-limit codes come from the short strings "max_value" and
            // "max_value_target".
            case "max_value":
                _result = Result.friend_max_value_e;
                _status = Status.error_e;
                break;
            case "max_value_target":
                _result = Result.friend_max_value_target_e;
                _status = Status.error_e;
                break;
            case "already_register":
                _result = Result.already_register_e;
                _status = Status.error_e;
                break;
            case "invalid_stamina":
                _result = Result.invalid_stamina_e;
                _status = Status.error_e;
                break;
            case "invalid_event_version":
                _result = Result.invalid_event_version_e;
                _status = Status.error_e;
                break;
            case "invalid_user_data":
                _result = Result.invalid_user_data_e;
                _status = Status.error_e;
                break;
            case KEY_INVALID_TERM:
                _result = Result.invalid_term_e;
                _status = Status.error_e;
                break;
            case KEY_INVALID_STEP:
                _result = Result.invalid_step_e;
                _status = Status.error_e;
                break;
            case KEY_INVALID_MASTER_DATA:
                _result = Result.invalid_master_data_e;
                _status = Status.error_e;
                break;
            case "invalid_monster_data":
                _result = Result.invalid_monster_data_e;
                _status = Status.error_e;
                break;
            case "no_message":
                _result = Result.no_message_e;
                _status = Status.complete_e;
                break;
            case "failed_access":
                _result = Result.failed_access_e;
                _status = Status.error_e;
                break;
            case "invalid_response":
                _result = Result.invalid_response_e;
                _status = Status.error_e;
                break;
            case "invalid_status":
                _result = Result.invalid_status_e;
                _status = Status.error_e;
                break;
            case "unknown_productid":
                _result = Result.unknown_productid_e;
                _status = Status.error_e;
                break;
            case "invalid_paid_cost":
                _result = Result.invalid_paid_cost_e;
                _status = Status.error_e;
                break;
            case "max_event_stamina":
                _result = Result.max_event_stamina_e;
                _status = Status.complete_e;
                break;
            case "no_profit":
				_result = Result.no_profit_e;
                _status = Status.complete_e;
				break;
			case "used":
				_result = Result.used_e;
				_status = Status.complete_e;
				break;
			case "start_date":
				_result = Result.start_date_e;
				_status = Status.complete_e;
				break;
            case "expiration":
                _result = Result.expiration_e;
                _status = Status.complete_e;
                break;
			case "miss_lock":
				_result = Result.miss_lock_e;
                _status = Status.complete_e;
				break;
			case "invalid_type":
				_result = Result.invalid_type_e;
                _status = Status.complete_e;
				break;
			case "invalid_type_limit":
				_result = Result.invalid_type_limit_e;
                _status = Status.complete_e;
				break;
			case "need_deck_cost":
				_result = Result.need_deck_cost_e;
                _status = Status.complete_e;
				break;
            case "busy":
                _result = Result.busy_e;
                _status = Status.error_e;
                break;
            case KEY_MAINTENANCE:            // ゲーム内メンテナンス
                _result = Result.maintenance_e;
                _status = Status.abort_e;
                break;
            case KEY_API_MAINTENANCE:        // APIメンテナンス
                _result = Result.api_maintenance_e;
                _status = Status.abort_e;
                break;
            case "need_fix":
                _result = Result.need_fix_e;
                _status = Status.complete_e;
                break;
            // This case expects spaces in "out of range", unlike the underscore style of most
            // keys.
            case "out of range":                            // sid範囲外
                _result = Result.out_of_range_e;
                _status = Status.abort_e;
                break;
            case "gacha_data_not_found":                    // ガチャ情報が不正
                _result = Result.gacha_data_not_found_e;
                _status = Status.abort_e;
                break;
            case "rarity_data_not_found":                   // 抽出されたレアリティが不正
                _result = Result.rarity_data_not_found_e;
                _status = Status.abort_e;
                break;
            case "duplication_id":             // 重複処理
                _result = Result.duplication_id_e;
                _status = Status.abort_e;
                break;
            case "check_interval":                  // 抽選ウェイト
                _result = Result.check_interval_e;
                _status = Status.complete_e;
                break;
            case "space_short":                     // BOX空き容量不足
                _result = Result.space_short_e;
                _status = Status.abort_e;
                break;
            case "out_of_stock":
                _result = Result.out_of_stock_e;    // 在庫切れ
                _status = Status.complete_e;
                break;
            case "invalid_unlock_deck":             // 拡張BOXが解放不可能
                _result = Result.invalid_unlock_deck_e;
                _status = Status.abort_e;
                break;
            case "attachment_data_found":           // プレゼント受け取りデータ無し
                _result = Result.attachment_data_found_e;
                _status = Status.error_e;
                break;
            case "invalid_code":                    // コードが不正
                _result = Result.invalid_code_e;
                _status = Status.complete_e;
                break;
            case "main_slot_equipment":             // メインスロットに装備がある
                _result = Result.main_slot_equipment_e;
                _status = Status.complete_e;
                break;
            case "sub_slot_monster":                // サブスロットにモンスターがある
                _result = Result.sub_slot_monster_e;
                _status = Status.complete_e;
                break;
            case "helper_leader_equipment":         // ヘルパーのリーダースキルが装備スキル
                _result = Result.helper_leader_equipment_e;
                _status = Status.complete_e;
                break;
            case "invalid_old_code":                // 旧コードが不正
                _result = Result.invalid_old_code_e;
                _status = Status.complete_e;
                break;
            case "same_user":                       // 引継ぎ元と引継ぎ先が同じ
                _result = Result.same_user_e;
                _status = Status.complete_e;
                break;
            case "found":                           // データあり
                _result = Result.found_e;   
                _status = Status.complete_e;
                break;
            case "miss_lock_to":                    // 引継ぎ先のロック解除失敗
                _result = Result.miss_lock_to_e;   
                _status = Status.complete_e;
                break;
            case "miss_lock_from":                  // 引継ぎ元のロック解除失敗
                _result = Result.miss_lock_from_e;   
                _status = Status.complete_e;
                break;
            case "miss_lock_code":                  // コード一致数のロック解除失敗
                _result = Result.miss_lock_code_e;   
                _status = Status.complete_e;
                break;
            case "opponent_not_found":              // 選んだ対戦相手が存在しない
                _result = Result.opponent_not_found_e;
                _status = Status.complete_e;
                break;
            case "arena_info_not_found":             // AIが見つからなかった
                _result = Result.arena_info_not_found_e;
                _status = Status.complete_e;
                break;
            case KEY_FRIEND_STATUS_FRIEND:
                _result = Result.friend_status_friend_e;
                _status = Status.complete_e;
                break;
            case KEY_FRIEND_STATUS_WAITING:
                _result = Result.friend_status_waiting_e;
                _status = Status.complete_e;
                break;
            case KEY_FRIEND_STATUS_REQUEST:
                _result = Result.friend_status_request_e;
                _status = Status.complete_e;
                break;
            case "check_retry":    // リトライ判定
                _result = Result.check_retry_e;
                _status = Status.error_e;
                break;
            case "no_retry":    // リトライ不可
                _result = Result.no_retry_e;
                _status = Status.error_e;
                break;
            case "mismatch_count":    // 回数不整合
                _result = Result.mismatch_count_e;
                _status = Status.error_e;
                break;
            case "invalid_user_condition":    // ユーザ状態不正
                _result = Result.invalid_user_condition_e;
                _status = Status.error_e;
                break;
            case "empty"://どこのAPIで返ってきてるか詳しく知りたい時はログ見てください
                _result = Result.empty_e;
                _status = Status.complete_e;
                break;
            // The spelling "no_responce" must match the server string exactly.
            case "no_responce":
                _result = Result.no_responce_e;
                _status = Status.error_e;
                break;

            // "unknown" and any string not listed above log result_info and error_info and become
            // unknown_error_e with error_e. A new server string therefore lands here until a case
            // is added for it.
            case "unknown":
            default:
                Debug.LogError(responce.result_info);
                Debug.LogError("Error: " + responce.error_info);
                _result = Result.unknown_error_e;
                _status = Status.error_e;
                break;
        }


        if(isCallback)
        {
            // Delegates receive the mapped _result together with the whole response object.
            callDelegate(_result, responce);
        }
    }
    
    // ログイン用レスポンスが帰ってきたら呼ばれる
    private void loginDelegate(ServerAccess.Result responce)
    {
        bool isCallback = true;         // デフォルトはコールバックする
        // retResult carries the code handed to delegates. The success branch sets only retResult
        // and _status, leaving _result unchanged.
        Result retResult;

        // Login replies branch on IsSuccess rather than mapping result_info first; result_info is
        // only consulted on failure.
        if (responce.IsSuccess)
        {
            if (Debug.isDebugBuild)
            {
                if (!string.IsNullOrEmpty(responce.result_info_debug))
                {
                    responce.dump();
                }
                else
                {
                    Debug.Log(responce.result_data);
                }
            }
            // The stored error report was attached by createLoginParam, so it is deleted once the
            // login succeeds.
            Singleton<FileManager>.GetInstance().RemoveApprovalErrorReportFile(); // エラーレポートの書き出しについて許可されていればリクエストはきているし、きてなくてもローカル通信には成功している
            // Session ids are saved only when session_id is non-empty, so a reply without one
            // keeps the previous session for ReLogin.
            if (!string.IsNullOrEmpty(responce.session_id))
            {
                SystemData.setSessionData(responce.session_id, responce.session_id2);
            }

            // setVersionInfo runs only when the reply includes version_info.
            if (responce.version_info != null)
            {
                string[] version_info = responce.version_info;
                SystemData.setVersionInfo(version_info);
            }

            // privilege_info is copied unconditionally, so a reply without it replaces any earlier
            // value.
            SystemData.PrivilegeInfo = responce.privilege_info;


            _status = Status.login_complete_e;
            retResult = Result.success_e;

            // When the reply carries a login date, it becomes the shared server date and any
            // scheduled "not logged in" notifications are cancelled.
            if (responce.login_date != null)
            {
                ObneRix.DateTime.ServerDate = responce.login_date;
                NotLoginNotification(responce.login_date.Parse());
            }

        }
        else
        {
            // The login failure mapping differs from responceDelegate: it recognises "lock" and
            // "account_lock", and an unrecognised string aborts (abort_e) instead of ending in
            // error_e.
            Debug.LogError(responce.result_info);
            bool isRemoveApprovalCrashLog = false;
            switch (responce.result_info)
            {
                case KEY_LOCK:
                    _result = Result.lock_e;
                    _status = Status.abort_e;
                    break;
                case "not_found":
                    _result = Result.not_found_e;
                    _status = Status.abort_e;
                    break;
                case "invalid_version":
                    _result = Result.invalid_version_e;
                    _status = Status.abort_e;
                    break;
                case "invalid_session":
                    _result = Result.invalid_session_e;
                    _status = Status.abort_e;
                    break;
                case "invalid_session_key":
                    _result = Result.invalid_session_key_e;
                    _status = Status.abort_e;
                    break;
                case "time_out":
                    _result = Result.time_out_e;
                    _status = Status.error_e;
                    break;
                case "network_error":
                    _result = Result.network_error_e;
                    _status = Status.error_e;
                    break;
                case "server_error":
                    _result = Result.unknown_error_e;
                    _status = Status.error_e;
                    // For server errors the stored error report is deleted as well, like after a
                    // success.
                    isRemoveApprovalCrashLog = true;
                    break;
                case KEY_ACCOUNT_LOCK:
                    _result = Result.account_lock_e;
                    _status = Status.abort_e;
                    break;
                case "busy":
                    _result = Result.busy_e;
                    _status = Status.error_e;
                    break;
                case KEY_MAINTENANCE:
                    _result = Result.maintenance_e;
                    _status = Status.abort_e;
                    break;
                case KEY_API_MAINTENANCE:
                    _result = Result.api_maintenance_e;
                    _status = Status.abort_e;
                    break;
                case "no_responce":
                    _result = Result.no_responce_e;
                    _status = Status.error_e;
                    break;
                case "unknown":
                default:
                    _result = Result.unknown_error_e;
                    _status = Status.abort_e;
                    // Unknown failures also delete the report; every other failure keeps it, so
                    // the next login attaches it again.
                    isRemoveApprovalCrashLog = true;
                    break;
            }
            retResult = _result;

            if (isRemoveApprovalCrashLog == true)
            {
                Singleton<FileManager>.GetInstance().RemoveApprovalErrorReportFile(); // 許可ステータスを戻すためにイレーズ
            }
        }


        if(isCallback)
        {
            // The general handler is restored before delegates run, so a request issued from
            // inside a delegate is not handled as a login reply.
            _server.Callback = responceDelegate;
            callDelegate(retResult, responce);

        }
    }

    // 共通デリゲート実行関数
    private void callDelegate(Result result, ServerAccess.Result responce)
    {
        // The subclass hook responcePacket always runs first with result_data. After it, at most
        // one caller delegate runs: DelegateResult if set, otherwise Delegate.
        responcePacket(result, responce.result_data);

        if (_delegateWithRes != null)
        {
            _delegateWithRes(result, responce);
        }
        else if (_delegate != null)
        {
            _delegate(result, responce.result_data);
        }
    }
    #endregion

    #region プッシュ通知管理
    // 登録済みの未ログイン通知を取り消す
    private void NotLoginNotification(DateTime loginDate)
    {
        // NotLoginNotification cancels the scheduled local notification under each of the three
        // old keys and then each of the four current keys. Keys with nothing scheduled are
        // skipped.
        int index;
        int length = _notifyKeylist.Length;
        string key = string.Empty;
        foreach (string oldkey in _notifyOldKeylist)
        {
            if (LocalNotificationHelper.CheckScheduledNotification(oldkey))
            {
                LocalNotificationHelper.CancelLocalNotification(oldkey);
            }
        }

        for (index = 0; index < length; ++index)
        {
            key = _notifyKeylist[index];
            if (LocalNotificationHelper.CheckScheduledNotification(key))
            {
                LocalNotificationHelper.CancelLocalNotification(key);
            }
        }
    }
    #endregion


    /// <summary>
    /// While this flag is set, debugCheckCallAPI reports a new request as overlapping one still in
    /// progress.
    /// </summary>
    public void enterNetworkErrorHandler()
    {
        _enterNetworkErrorHandler = true;
    }

    /// <summary>
    /// Clearing the flag lets debugCheckCallAPI accept new requests again once the error handler is
    /// done.
    /// </summary>
    public void exitNetworkErrorHandler()
    {
        _enterNetworkErrorHandler = false;
    }
}
