/*
 * Runs one HTTP request at a time in a coroutine and turns every outcome into a Result handed to a
 * callback: unreachable network, debug-forced failures, timeout, transport error, empty or
 * non-JSON body, or JSON decode failure. A static _mutex is set when execPost starts and cleared
 * in _endConnection, so PostRequest refuses new work while a request runs. The timeout is static
 * and adaptive, and a session key taken from parsed responses is kept statically and sent with the
 * next form. Update keeps the idle timer disabled while requests run and for a short time after.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using System;
using System.Collections.Generic;

public class ServerAccess : SingletonGO<ServerAccess>
{

	//コールバック
	public delegate void DidFinishRequest(Result result);

	private const float minTimeout = 60.0f;
	private const float maxTimeout = 180.0f;
	/// <summary>
	/// Added after each timeout, so successive timeouts allow 60, 90, 120, 150 and then 180
	/// seconds.
	/// </summary>
	private const float timeoutDelta = 30.0f;

	private static string _sessionKey = string.Empty;
	/// <summary>
	/// Static, so a timeout lengthened during one request also applies to later requests.
	/// </summary>
	private static float _timeoutTime = minTimeout;
	private const int DEBUG_INFO_SIZE_MAX = 100;

	public Status status = Status.Idle_e;
	protected bool isExec = false;
	protected float progress = 0.0f;
	/// <summary>
	/// While set, the wait loop in execPost keeps looping after the download finishes, so the
	/// request ends as time_out unless the timeout is ignored.
	/// </summary>
	public bool forceTimeout = false;
	public bool forceNetError = false;
	/// <summary>
	/// Checked only in debug builds; this instance flag is cleared after one use, while the static
	/// forceInvalidVersionDebug stays set.
	/// </summary>
	public bool forceInvalidVersion = false;
	public bool forceNotReachability = false;
	public static bool forceInvalidVersionDebug = false;

	public static bool IsNetworkReachable() {
		return PluginInterface.IsNetworkReachable ();
	}

	private static bool _mutex = false;

	/// <summary>
	/// Countdown in seconds that Update uses to delay re-enabling the idle timer.
	/// </summary>
	private static float _execTimer = 0.0f;

	private Configure _config;

	private Configure getConfigure() {
		if (null == _config) {
			_config = AccessInstance<Configure>.access ();
		}
		return _config;
	}

    //非同期処理開始
    public bool PostRequest<T>(string url, WWWForm form, DidFinishRequest callback, bool isIgnoreTimeout) where T : Result
    {
		// A busy call is refused rather than queued; ServerApi retries on each frame until this
		// returns true.
		if (_mutex) {
			return false;
		}
		
		// StartCoroutine runs execPost up to its first yield at once, so _mutex is already true
		// here and a second call in the same frame is refused.
		StartCoroutine (execPost<T> (url, form, callback, isIgnoreTimeout));

        return true;
    }

	public static bool CanExecPost {
		get {
			return !_mutex;
		}
	}

	public bool IsExec {
		get {
			return isExec;
		}
	}

	public float Progress {
		get {
			return progress;
		}
	}

	private IEnumerator execPost<T>(string url, WWWForm form, DidFinishRequest callback, bool isIgnoreTimeout) where T : Result
	{
		Result responce = null;
		bool isTimeout = false;

		// Both flags must be set before the first yield, so PostRequest and CanExecPost see the
		// busy state immediately.
		_mutex = true;
		isExec = true;
		yield return 0;

		// The body always ends with yield break, so this runs at most once, like an if.
		while (!IsNetworkReachable() || forceNotReachability) {
			responce = new Result(Result.codeFailed, "not_reachable");
			_endConnection(responce, callback);
			yield break;
		}

		if(Debug.isDebugBuild) {
            if (forceInvalidVersion || forceInvalidVersionDebug)
            {
				forceInvalidVersion = false;
				responce = new Result(Result.codeFailed, "invalid_version");
				_endConnection(responce, callback);
				yield break;
			}
		}
		
		Configure config = getConfigure ();
		if (forceNetError || config.isRandomNetErrorRate ()) {
			responce = new Result(Result.codeFailed, "network_error");
			_endConnection(responce, callback);
			yield break;
		}
		// The session key goes only with a form; a request without a form carries none.
		if(null != form) {
			form.AddField("session_key", SessionKey);
		}

		// With a form Unity's WWW sends a POST, without one a GET.
		WWW www = (null != form)? new WWW(url,form):new WWW(url);

		Debug.Log ("www : " + www.url);

		//タイムアウトの初期化
		progress = 0.0f;
		float start = Time.time;
		while (!www.isDone || forceTimeout) { 
			//プログレスバー更新
			progress = www.progress;
			// Once the elapsed time reaches _timeoutTime the request is abandoned; the check runs
			// once per frame.
			if (false == isIgnoreTimeout && _timeoutCheck(start)) {
				VersionUtility.WWWDispose(www);
				www = null;
				isTimeout = true;
				break;
			} else {
				yield return 0;
			}
		}
		// Called for every request that reached the download stage, including timed-out ones, so
		// the timeout can drop back after a fast request.
		_resetTimeout (start);
        if (isTimeout)
        {
            responce = new Result(Result.codeFailed, "time_out");
        }
		else if (null != www.error)
		{
			responce = new Result(Result.codeFailed, "network_error");
			responce.result_data = www.error;
			Debug.LogError(www.error);
        }
		else if (!www.isDone) 
		{
			responce = new Result(Result.codeFailed, "not_complete");
			Debug.LogError("WWW not complete");
        }
		else if (string.IsNullOrEmpty(www.text))
		{
			responce = new Result(Result.codeFailed, "no_responce");
        }
        else if (www.text.StartsWith("{\"result")) {

			// JSONかどうか調査する。

			Exception errExc = null;

			try
			{
				responce = JsonMapper.ToObject<T>(www.text);
			}
			catch(Exception exc)
			{
				errExc = exc;
				Debug.LogError(errExc.ToString());
			}
			finally {
				// The stored session key changes only when a parsed response carries a non-empty
				// one; on a parse failure the old key stays and network_error is returned.
				if (null != responce && !string.IsNullOrEmpty (responce.session_key)) {
					SessionKey = responce.session_key;
				} else if (null == responce) {
					responce = new Result(Result.codeFailed, "network_error");
					Debug.LogError("ServerAccess:json decode error:{0}", www.text);
				}
			}
		}
		else
		{
			responce = new Result(Result.codeFailed, "server_error");
			responce.result_data = www.text;
		}

		// Debug info is collected only when the configuration is not on the product server.
		if (!config.isProductServerURL() && null != responce && !string.IsNullOrEmpty (responce.result_info_debug)) {
			addDebugInfo(responce.result_info_debug);
		}

		_endConnection (responce, callback);
		yield break;
	}

	private static List<string> _debugInfoList = null;
	/// <summary>
	/// Newest entries go to index 0; trimming happens before the insert and only when Count is
	/// above 100, so the list tops out at 101 entries.
	/// </summary>
	private static void addDebugInfo(string debugInfo)
	{
		if (null == _debugInfoList) {
			_debugInfoList = new List<string>();
		}
		if (DEBUG_INFO_SIZE_MAX < _debugInfoList.Count) {
			_debugInfoList.RemoveAt(_debugInfoList.Count - 1);
		}
		_debugInfoList.Insert (0, debugInfo);
	}

	/// <summary>
	/// Returns null until the first entry is added, and otherwise the live list itself.
	/// </summary>
	public static List<string> getDebugInfoList() {
		return _debugInfoList;
	}

	/// <summary>
	/// Example: with _timeoutTime at 60, a check at 61 s after start returns true and raises the
	/// value to 90 for later requests; at 180 it stays put.
	/// </summary>
	private bool _timeoutCheck(float start)
	{
		//タイムアウト判定
		if (Time.time - start >= _timeoutTime)
		{
			if (maxTimeout > _timeoutTime) {
				_timeoutTime = Mathf.Min(_timeoutTime+timeoutDelta, maxTimeout);
			}
			
			return true;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// A request that finishes within 60 s restores the minimum; a slower one, including one that
	/// just timed out, keeps the raised value.
	/// </summary>
	private void _resetTimeout(float start)
	{
		float ap = Time.time - start;
		if (minTimeout >= ap)
		{
			_timeoutTime = minTimeout;
		}
	}
	
	/// <summary>
	/// Subclasses can return false to let exceptions from the callback propagate out of the
	/// coroutine.
	/// </summary>
	protected virtual bool enableTrapException() {
		return true;
	}

	protected virtual void OnException(Exception e) {
		SceneBase.NotifyExceptionToErrorReportScene (e);
	}

	/// <summary>
	/// Single exit of execPost; every path must reach it, because it is what clears _mutex. The
	/// callback runs only when its Target is non-null, so only instance-method delegates are
	/// called, but the flags are cleared either way.
	/// </summary>
	private void _endConnection(Result responce, DidFinishRequest callback) 
	{
		if (null != callback.Target)
		{
			if(enableTrapException()) {
				// エラー捕獲あり
				try {
					callback(responce);
					if(Debug.isDebugBuild) {
						SceneBase.DebugRaiseException("Net", false); // debug code.
					}
				}
				catch(Exception exc) {
					Debug.LogError("Raised Exception!!!");
					Debug.LogError(exc.ToString());
					OnException(exc);
				}
			} else {
				// エラー捕獲なし。応答コールバックが末端でどんなエラーを出しても捕まえられない。
				callback(responce);
				if(Debug.isDebugBuild) {
					SceneBase.DebugRaiseException("Net", false); // debug code.
				}
			}
		}

		// Cleared only after the callback returns, so a PostRequest made inside the callback is
		// refused.
		isExec = false;
		_mutex = false;
		CommonUtility.IdleTimerDisabledWithId("ServerAccess", false);
	}

	public static string SessionKey {
		get {
			lock (_sessionKey) {
				return _sessionKey;
			}
		}
		private set {
			lock (_sessionKey) {
				_sessionKey = value;
			}
		}
	}

	/**
	 * Parse PrivilegeInfo in json
	 * Example: "request_path=secure:/secure_module/noads|bundle:data_check/ota_noads.xml&request_path=open:/open_module/charge_page&freecoin_ratio=0.5"
	 * --> dics[0] = request_path, dics[1]["secure"] = "/secure_module/noads", dics[1]["bundle"] = "data_check/ota_noads.xml"
	 * --> dics[1]["open"] = "/open_module/charge_page"
	 * --> dics[1]["freecoin_ratio"] = 0.5
	 */ 
	/// <summary>
	/// 権限情報の解析でValue=Pairのとき。
	/// </summary>
	/// <returns><c>true</c>, if privilege info in_ value was parsed, <c>false</c> otherwise.</returns>
	/// <param name="key">Key.</param>
	/// <param name="param">Parameter.</param>
	/// <param name="delimiter_Value">Delimiter_ value.</param>
	private static bool parsePrivilegeInfoIn_Value(Dictionary<string,string> dic, string key, string param, char[] delimiter_Value)
	{
		// Splits at the first delimiter only, so "a:b:c" yields key "a" and value "b:c"; a
		// duplicate key makes dic.Add throw ArgumentException.
		if(null == delimiter_Value) {
			return false;
		}
		string []values = param.Split (delimiter_Value, 2);
		if(1 >= values.Length) {
			return false;
		}

		dic.Add (values[0].Trim(), values[1].Trim());
		return true;
	}

	/// <summary>
	/// Splits on '|', then each part at its first '=', the value on '&amp;', and each item at its
	/// first ':'. Example: "a=x:1&amp;y|b" gives dics["a"] = {"x":"1", "0":"y"} and dics["b"] =
	/// null. A repeated outer key throws from dics.Add.
	/// </summary>
	public static Dictionary<string, Dictionary<string,string>> parsePrivilegeInfo(string info) {
		if (string.IsNullOrEmpty (info))
			return null;

		char[] delimiter_Key = new char[]{'|'};
		char[] delimiter_Value = new char[]{'='};
		char[] delimiter_Param = new char[]{'&'};
		char[] delimiter_SubValue = new char[]{':'};

		Dictionary<string, Dictionary<string,string>> dics = new Dictionary<string, Dictionary<string, string>> ();
		string[] keys = info.Split (delimiter_Key);
		foreach (string key in keys) {
			string []keyAndValue = key.Split (delimiter_Value, 2);
			string keyL = keyAndValue[0].Trim();
			if(1 >= keyAndValue.Length) {
				dics.Add (keyL, null);
				continue;
			}

			Dictionary<string, string> dicParams = new Dictionary<string, string>();
			int index = 0;
			string[] values = (keyAndValue [1]).Split (delimiter_Param);
			foreach (string value in values) {
				if(parsePrivilegeInfoIn_Value(dicParams, keyL, value, delimiter_SubValue)) {
					continue;
				}

				// Items with no ':' are keyed "0", "1", … in order; index counts only those items.
				dicParams.Add (index.ToString(), value.Trim ());
				index++;
			}

			dics.Add (keyL, dicParams);
		}

		return dics;
	}

	// サーバーから返ってくる応答
	[Serializable]
	public class Result
	{
		public const string codeSuccess = "1";
		public const string codeFailed = "0";
		public string result = string.Empty;
		public string result_info = string.Empty;
		public string result_data = string.Empty;
		public string result_info_debug = string.Empty;
		public string error_info = string.Empty;
		public string session_id = string.Empty;
		public string session_id2 = string.Empty;
		public string session_key = string.Empty;

		// v4.0.0以降は、権限情報を持つ、現在は有料アイテム関連。
		// フォーマットは、wiki参照。
		public int result_code = 0;
		public string privilege_info;

		// セキュアモジュールのバージョンが違うときはここにMD5とパスが返ってくる。
		public String[] version_info;

		// 「/open_module/login」応答でのみデータが入る。
		public ObneRix.DateTime login_date;

		/// <summary>
		/// Parameterless constructor used by JsonMapper when it builds T from the response.
		/// </summary>
		public Result() {}

		public Result(String code, String info) {
			this.result = code;
			this.result_info = info;
		}

		public bool IsSuccess {
			get {
				// Only the exact string "1" counts as success; the default empty result counts as
				// failure.
				return codeSuccess.Equals(result);
			}
		}

		public void dump() {
			string msg = string.Format("result:{0}, result_info:{1}, result_data:{2}, result_info_debug:{3}, error_info:{4}, session_key:{5}, session_id:{6}, session_id2:{7}"
			        , new object[]{ result, result_info, result_data, result_info_debug, error_info, session_key, session_id, session_id2 });
			if("1".Equals(result)) {
				Debug.Log (msg);
			} else {
				Debug.LogWarning(msg);
			}
		}
	}

	public enum Status
	{
		Idle_e,		  //	待機
		Request_e,    //	リクエスト中
		Success_e,    //	成功
		Failed_e,     //	失敗
		NetworkError_e, // ネットワークエラー
		TimeOut_e     //	タイムアウト
    }

    private enum Times {
        /// <summary>
        /// Read by Update as seconds.
        /// </summary>
        IDLE_TIMER_DISABLE_OFF_TIME = 10,
	};

	/// <summary>
	/// アプリ起動時の処理.
	/// </summary>
	void Awake () {
	}

	/// <summary>
	/// シーンに追加された時の処理.
	/// </summary>
	void Start () {
		_execTimer = 0.0f;
	}

	/// <summary>
	/// 更新時の処理.
	/// </summary>
	void Update () {
		if (IsExec) {
			// The disable call is made only when the countdown stood at zero, so it is sent once
			// per busy period; after that each busy frame just refills the timer to 10.
			if (0.0f >= _execTimer) {
				CommonUtility.IdleTimerDisabledWithId ("ServerAccess", true);
			}
			_execTimer = (float)Times.IDLE_TIMER_DISABLE_OFF_TIME;
		}
		else {
			// After a request ends, the timer counts down by frame time and re-enables idling when
			// it reaches zero.
			if (0.0f < _execTimer) {
				_execTimer -= Time.deltaTime;
				if (0.0f >= _execTimer) {
					CommonUtility.IdleTimerDisabledWithId ("ServerAccess", false);
				}
			}
		}
	}

	void OnDestroy()
	{
		_execTimer = 0.0f;
    }
}
