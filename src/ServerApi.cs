/*
 * Wraps named server API calls on top of ServerAccess. post replaces null parameter values with
 * empty strings and starts a coroutine that builds the URL and form, waits until ServerAccess is
 * free, hands over the request and mirrors its progress until it ends. The result reaches the
 * caller through the Callback property by way of didFinishRequest. The static serverAccess must be
 * set through InitServerApi before any post, and isAccess runs from post until the result arrives.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ServerApi : MonoBehaviour {

	// データの処理用コールバック
	public delegate WWWForm ProcessCallback(out string outDebugLog, KeyValuePair<string, string>[] param, SystemData.SessionInfo session);
	public delegate void PostCallback(ServerAccess.Result responce);

	public enum Protocol {
		Plain_e,
		SSL_e,

	}

	private static ServerAccess serverAccess;

	/// <summary>
	/// A "session_id" entry's own value is ignored: the current session's id is sent in its place
	/// and masked in the log, while every other pair is sent and logged as given.
	/// </summary>
	public static WWWForm DefaultProcessDelegate(out string outDebugLog, KeyValuePair<string, string>[] param, SystemData.SessionInfo session)
	{
		WWWForm form = new WWWForm();
		string debugLog = string.Empty;
		foreach (KeyValuePair<string, string> p in param)
		{
			if ("session_id" == p.Key) {
				form.AddField ("session_id", session.session_id);
				debugLog +="session_id : ***, ";
			}else{
				form.AddField (p.Key, p.Value);
				debugLog +=p.Key+" : "+p.Value+", ";
			}
		}
		outDebugLog = debugLog;
		return form;
	}
	
	public static void InitServerApi(ServerAccess sa)
	{
		serverAccess = sa;
	}

	protected float progress = 0f;
	private Configure config;
	private string serverURL;
	private PostCallback callback;
	private bool isExec;

	public string	lastApiName;

	public void post<T>(string api, KeyValuePair<string, string>[] param, bool isIgnoreTimeout = false, Protocol protocol = Protocol.SSL_e, ProcessCallback processCallback = null)
		where T : ServerAccess.Result
	{
		bool isSSL = true;

		// 値がnullのやつをstring.Emptyに修正
		if (null != param) {
			// KeyValuePair is a struct, so a null value is fixed by replacing the whole element.
			for(int i=0, n=param.Length; i<n; i++) {
				if(null == param[i].Value) {
					param[i] = new KeyValuePair<string, string>(param[i].Key, string.Empty);
				}
			}
		}
		isAccess = true;
		StartCoroutine(execPost<T>(api, param, isIgnoreTimeout, isSSL, processCallback));
	}

	private IEnumerator execPost<T>(string api, KeyValuePair<string, string>[] param, bool isIgnoreTimeout, bool isSSL = false, ProcessCallback processCallback = null) 
	where T : ServerAccess.Result
	{
		WWWForm form = null;
		isExec = true;
		lastApiName = api;

		// Waits frame by frame while any request holds the ServerAccess mutex.
		while(!ServerAccess.CanExecPost) {
			yield return 0;
		}

		// For api "login" the URL is the scheme, then serverURL, then "/index.php?api=login".
		string url = (isSSL ? "https://" : "http://") + serverURL + "/index.php?api=" + api;

		//セッション情報
		SystemData.SessionInfo session = SystemData.Session;

		string dbgLog = string.Empty;

		//リクエスト作成
		if (null != param)
		{
			if (null != processCallback) {
				form = processCallback(out dbgLog, param, session);
			} else {
				form = DefaultProcessDelegate(out dbgLog, param, session);
			}
		}

		//通信開始
		while (!serverAccess.PostRequest<T>(url, form, new ServerAccess.DidFinishRequest(didFinishRequest), isIgnoreTimeout)) {
			Debug.Log(string.Format("====================== API {0} is pending... ======================", api));
			yield return 0;
		}

		if(!string.IsNullOrEmpty(dbgLog)) {
			Debug.Log("ServerAccess:API={0}, params={1}", api, dbgLog);
		}

		// Polls each frame, copying ServerAccess's download progress into wwwProgress.
		while(serverAccess.IsExec) {
			progress = serverAccess.Progress;
		  	yield return 0;
		}

		isExec = false;
		isAccess = false;
	}

	/// <summary>
	/// Stops only this object's coroutines; a request already handed to ServerAccess still
	/// finishes, and its result is dropped because callback is now null.
	/// </summary>
	public void cancel() {
		StopAllCoroutines ();
		callback = null;
		Debug.Log ("----------------------- cancel");
	}

	/// <summary>
	/// Any parse exception is logged and turned into a null result.
	/// </summary>
	public T JsonDecode<T>(string json) where T: class {
		try {
			return LitJson.JsonMapper.ToObject<T>(json);
		} catch (System.Exception exc) {
			Debug.LogError(exc.ToString());
			return null;
		}
	}

	private void didFinishRequest(ServerAccess.Result result) {
		isAccess = false;
		// タイミングによっては callback が null になる場合がある。
		if (this != null && null != callback) {
			callback(result);
		}
	}

	public PostCallback Callback {
		get { 
			return callback;
		}
		set {
			callback = value;
		}
	}

	public float wwwProgress {
		get{ 
			return progress;
		}
	}
	
	//リクエスト
	//アクセス
	private bool isAccess = false;
	public bool IsAccess{
		get{
			return isAccess;
		}
	}

	void Awake() {

		// serverURL is read once here, so later changes to the configuration are not picked up.
		config = AccessInstance<Configure>.access();
        serverURL = config.serverURL;
	}

	void OnDestroy() {
		if (isExec) {
			Debug.LogWarning("----------- API {0} discarded execute --------", lastApiName);
		}
	}
}
