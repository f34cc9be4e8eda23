/*
 * Looks up one app by id and country with the iTunes lookup API and keeps the raw response text,
 * or the error string, in _result. Exec starts the coroutine; callers poll state until it becomes
 * complete_e or error_e and then read result.
 */
using UnityEngine;
using System.Collections;

public class VersionCheck : MonoBehaviour {

	// 応答データ
	[System.Serializable]
	public class Result
	{
		public int resultCount;
		public byte[] results;
	}

	// 状態
	public enum State
	{
		idle_e,
		access_e,
		complete_e,
		error_e,
	}

	// API URL
	private const string apiURL = "https://itunes.apple.com/";
	private const string lookUpApi = "lookup";

	private WWW _www = null;
	private State _state = State.idle_e;
	public string _result = null;
	
	public State state
	{
		get {return _state;}
	}

	public string result
	{
		get {return _result;}
	}

	//=============================================================================
	// 通信処理開始
	public void Exec(string storeID, string lang)
	{
		StartCoroutine (lookupByID (storeID, lang));
	}

	void Awake() {
	}

	// ID指定でのルックアップ
	private IEnumerator lookupByID(string id, string lang)
	{
		// For id 123 and lang "jp" the query becomes "lookup?id=123&country=jp&entity=software"
		// after apiURL.
		string url = string.Format ("{0}{1}?id={2}&country={3}&entity={4}",new object[]{ apiURL, lookUpApi, id, lang, "software"});

		bool retry = false;
		_result = null;
		_state = State.access_e;
		do {
			Debug.Log("Try: {0}", url);
			_www = new WWW (url);
			// Yielding the WWW resumes the coroutine once the download has finished.
			yield return _www;

			if (null != _www.error) {
				_result = _www.error;
				_state = State.error_e;
			} else if (!_www.isDone) {
				retry = true;
			} else {
				_result = _www.text;
				_state = State.complete_e;
			}
			// Each attempt's WWW is disposed after its outcome has been copied into _result and
			// _state.
			VersionUtility.WWWDispose (_www);
		} while(retry);
		Debug.Log(_result);
	}
}
