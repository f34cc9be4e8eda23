/*
 * Runs the battle-end step. It sends the battle result to the server and ends the scene with an
 * end code and optional battle info. AwakeScene attaches the PacketBase that StartScene later
 * posts through, so the two must run in that order. StartScene reads the battle id, runs the
 * subclass hook, then posts. endBattleDelegate receives every response, and the subclass's
 * endBattleHandler sees it first. Error replies lead through dialogs and their button delegates to
 * exitEndBattle, or to a retry via postEndBattle. CompressDelegate builds the form, and the bulky
 * fields go out compressed, encrypted and base64 encoded.
 */
using UnityEngine;
using System.Text;

public abstract partial class EndBattleBase<T> : SceneBase where T : class
{
	/** 戦闘を終了 */
	public const int END_CODE_NO_ERROR = 0;

	/** ユーザーの初期化が必要*/
	public const int END_CODE_TO_TITLE = -1;

	/** バトル開始前時点に戻す */
	public const int END_CODE_TO_QUEST = -2;

	/// <summary>
	/// Derived in StartScene as battleId != 0, so a missing parameter or a zero id counts as a
	/// loss.
	/// </summary>
	protected bool isWin = false;
	protected int battleId = 0;

	/// <summary>
	/// Created in AwakeScene; postEndBattle, jsonDecode and the error dialogs all read it, so none
	/// of them work before AwakeScene.
	/// </summary>
	private PacketBase packet = null;

	protected abstract string ApiName { get;}

	protected abstract bool endBattleHandler(PacketBase.Result resultCode, string result_data);

	/// <summary>
	/// One shared instance; each exitEndBattle call overwrites its fields before passing it to
	/// sceneExit.
	/// </summary>
	protected Result result = new Result();
	public class Result : SceneBase.EndResult
	{
		public T battleInfo = null;
		public Result() : base(0) { }
		public Result(int code) : base(code) {}
	}

	public class ParamBase
	{
		public int battleId = 0;
		public ParamBase() { battleId = 0; }
		public ParamBase(int bid) { battleId = bid; }
	}

	protected EndBattleBase(){}

	protected override void AwakeScene()
	{
		packet = gameObject.AddComponent<PacketBase>();
		packet.Delegate = endBattleDelegate;
	}

	// 継承側（下位クラス）での初期化
	protected virtual void startProcess() { }

	protected override void StartScene()
	{
		// With no chained parameter only an error is logged, so battleId stays 0 and the battle is
		// treated as a loss.
		ParamBase chainParam = this.getIO<ParamBase>();
		if (null == chainParam) {
			Debug.LogError("param is null");
		}
		else {
			battleId = chainParam.battleId;
		}
		isWin = (0 != battleId);
		// The subclass hook runs before postEndBattle, so anything it sets is in place when
		// apiSetParam fills the request.
		startProcess();

		postEndBattle();
	}

	// Guard関連の処理：サブクラスで呼ばれた通知を処理する
	virtual protected bool endSubSceneHandler(SceneBase endScene, EndResult result) { return false; }
	protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
	{
		System.Type endSceneType = endScene.GetType();
		int endCode = result.EndCode;

		// A subclass that returns true takes over the notice completely.
		if (endSubSceneHandler(endScene, result)) return;

		if (endSceneType == typeof(NetworkErrorHandler))
		{
			// A NetworkErrorHandler that ended with -1 or 2 sends this scene back to its
			// pre-battle state. Any other code from it is ignored here.
			if (END_CODE_TO_TITLE == endCode || 2 == endCode)
			{
				exitEndBattle(null, END_CODE_TO_QUEST);
			}
		}
	}

	protected JSON jsonDecode<JSON>(string text) where JSON : class
	{
		// Decoding goes through the packet's server object, so it needs AwakeScene to have run.
		return packet.Server.JsonDecode<JSON>(text);
	}

	// コードと戦闘情報を付けて、このシーンを終了させる
	protected void exitEndBattle(T battleInfo, int endCode)
	{
		result.battleInfo = battleInfo;
		result.EndCode = endCode;
		sceneExit(result);
	}

	//戦闘終了情報を送信
	protected virtual void postEndBattle()
	{
		// The packet is cleared first, so parameters from an earlier attempt are not carried into
		// a retry.
		packet.InitPacket();
		apiSetParam(packet);
		// CompressDelegate is passed in as the form builder, so the bulky fields set in
		// apiSetParam are packed before sending.
		packet.post(ApiName, false, false, CompressDelegate, false);
	}

	protected virtual void apiSetParam(PacketBase p)
	{
		int myBattleId = battleId;
		int falseBattleId;
		// Picks a random id in [1, int.MaxValue) that differs from the real one. On a loss
		// battleId is 0, so the first draw always passes.
		do{
			falseBattleId = Random.Range(1, int.MaxValue);
		}while(myBattleId == falseBattleId);

		// A win sends the real battle id; a loss sends the random one. Either way, the value goes
		// through encodeUserSelectableToken.
		p.SetParam("battle_id", encodeUserSelectableToken(isWin ? myBattleId : falseBattleId));

		float battleTime = 0.0f;
		int avgLine = Singleton<KPIManager>.GetInstance().GetAvgLine();
		int avgTime = Singleton<KPIManager>.GetInstance().GetAvgTime();
		// Battle time stays 0 unless the KPI manager reports a positive average line count and a
		// positive average time.
		if (avgLine > 0 && avgTime > 0)
		{
			battleTime = Singleton<KPIManager>.GetInstance().GetBattleTime();
		}
		p.SetParam("battle_time", battleTime.ToString());

		SystemData.OptionInfo optionInfo = SystemData.Option;
		// KPI details go out only when the user option allows it. battle_info below is always
		// sent.
		if (optionInfo.sendBattleData == true)
		{
			p.SetParam("kpi_info", Singleton<KPIManager>.GetInstance().GetBattleEndInfo());
		}

		if (_config.isShowConsole)
		{
			Singleton<KPIManager>.GetInstance().ShowLog();
		}

		p.SetParam("battle_info", Singleton<AchievementCountManager>.GetInstance().GetPazzleTechniqueInfo());

		if (_config.isShowConsole)
		{
			Singleton<AchievementCountManager>.GetInstance().ShowLog();
		}
	}

	protected void defaultNetworkErrorHandler()
	{
		entrySubScene<NetworkErrorHandler>(packet);
	}

	private void endBattleDelegate(PacketBase.Result resultCode, string result_data)
	{
		// The subclass gets first refusal; only responses it leaves unhandled reach the switch.
		if (endBattleHandler(resultCode, result_data)) return;

		switch (resultCode)
		{
		// Reaching this case means the subclass did not handle a success reply. The error is
		// logged, yet the scene still exits with END_CODE_NO_ERROR.
		case PacketBase.Result.success_e:
			Debug.LogError("{0} API not success handled", packet.latestApiName);
			exitEndBattle(null, END_CODE_NO_ERROR);
			break;
		case PacketBase.Result.no_event_e:
			// The battle flag on NetworkErrorHandler is cleared before the dialog, and any button
			// then returns to the quest.
			NetworkErrorHandler.isBattle = false;
			sceneDialogBox("errMsgNoEvent",
						delegate(DialogBoxBase dlg, string key, int buttonIdx)
						{
							exitEndBattle(null, END_CODE_TO_QUEST);
						},
						"not event",
						// error_code 
						ApiErrorCodeFactory.GetErrorCode(packet.latestApiName, resultCode));
			break;
		case PacketBase.Result.end_matching_e:
			NetworkErrorHandler.isBattle = false;
			sceneDialogBox("errMsgEndMatching",
						delegate(DialogBoxBase dlg, string key, int buttonIdx)
						{
							exitEndBattle(null, END_CODE_TO_QUEST);
						},
						"end_matching",
						// error_code 
						ApiErrorCodeFactory.GetErrorCode(packet.latestApiName, resultCode));
			break;
		case PacketBase.Result.time_out_e:
			// Timeout and network errors share errCancelRetryDelegate, which offers to give up or
			// to post again.
			sceneDialogBox("networkTimeOutCancelRetry",
						errCancelRetryDelegate,
						"timeOut",
						// error_code 
						ApiErrorCodeFactory.GetErrorCode(packet.latestApiName, resultCode));
			break;
		case PacketBase.Result.network_error_e:
			sceneDialogBox("waitMinute",
						errCancelRetryDelegate,
						"networkError",
						// error_code 
						ApiErrorCodeFactory.GetErrorCode(packet.latestApiName, resultCode));
			break;
		case PacketBase.Result.invalid_state_e:
			sceneDialogBox("errConsistencyFailure",
						delegate(DialogBoxBase dlg, string key, int buttonIdx)
						{
							// -1 equals END_CODE_TO_TITLE.
							exitEndBattle(null, -1);
						},
						"invalidStateError",
						// error_code 
						ApiErrorCodeFactory.GetErrorCode(packet.latestApiName, resultCode)
			);
			break;
		default:
			// Any other result is handed to a NetworkErrorHandler sub-scene, whose end code comes
			// back through EndSubSceneNotify.
			defaultNetworkErrorHandler();
			break;
		}
	}

	protected virtual void errCancelRetryDelegate(DialogBoxBase dlg, string key, int buttonIdx)
	{
		// Button 0 gives up and button 1 retries. A win gets a second confirmation before giving
		// up; a loss goes straight to the title.
		if (buttonIdx == 0) {

			// はいを押した
			if (isWin) {
				// 勝利時のみ
				sceneDialogBox("errMesEndBattleYesNo",
								errYesNoDelegate,
								key);
			}
			else {
				exitEndBattle(null, END_CODE_TO_TITLE);
			}
		} else if (buttonIdx == 1) {
			// またたいAPIリトライ
			postEndBattle();
		}
	}

	/// <summary>
	/// Button 1 returns to the title. Any other button re-shows the retry dialog for the packet's
	/// last result; for results other than timeout or network error, nothing is shown.
	/// </summary>
	protected virtual void errYesNoDelegate(DialogBoxBase dlg, string key, int buttonIdx)
	{
		if (buttonIdx == 1) {
			// タイトルに戻る
			exitEndBattle(null, END_CODE_TO_TITLE);
		}
		else {
			// 再送信
			// リトライ画面表示
			if (packet.result == PacketBase.Result.time_out_e) {
				// タイムアウト
				sceneDialogBox("networkTimeOutCancelRetry",
								errCancelRetryDelegate,
								"timeOut",
								// error_code 
								ApiErrorCodeFactory.GetErrorCode(packet.latestApiName, packet.result));
			} else if (packet.result == PacketBase.Result.network_error_e) {
				// ネットワークエラー
				sceneDialogBox("waitMinute",
								errCancelRetryDelegate,
								"networkError",
								// error_code 
								ApiErrorCodeFactory.GetErrorCode(packet.latestApiName, packet.result));
			}

		}
	}

	/// <summary>
	/// Builds the POST form from the parameter list and a debug log of what was sent. The session
	/// id value is taken from the session and masked in the log.
	/// </summary>
	protected virtual WWWForm CompressDelegate(out string outDebugLog, System.Collections.Generic.KeyValuePair<string, string>[] keyValueList, SystemData.SessionInfo session)
	{
		WWWForm wwwForm = new WWWForm();
		string debugLog = string.Empty;

		foreach(System.Collections.Generic.KeyValuePair<string, string> val in keyValueList)
		{
			if (val.Key == "session_id")
			{
				wwwForm.AddField("session_id", session.session_id);
				debugLog += "session_id : ***, ";
			}
			else if (val.Key == "kpi_info" || val.Key == "battle_info" || val.Key == "coop_play_info")
			{
				// The deflated output is written into a fixed 4096-byte buffer, and only the first
				// outSize bytes are encrypted and encoded.
				byte[] outData = new byte[4096];
				byte[] temp = System.Text.Encoding.UTF8.GetBytes(val.Value);
				int outSize = PluginInterface.GZDeflate(outData, temp, temp.Length, 3);
				// The data is encrypted in place with the session key before base64 encoding. The
				// log therefore shows only the encoded ciphertext.
				PackUtility.cryptDataFromKey(true, outData, 0, outSize, ServerAccess.SessionKey, true);
				string base64text = System.Convert.ToBase64String(outData, 0, outSize);
				wwwForm.AddField(val.Key, base64text);
				debugLog += val.Key + " : " + base64text + ", ";
			}
			else
			{
				wwwForm.AddField(val.Key, val.Value);
				debugLog += val.Key + " : " + val.Value + ", ";
			}
		}

		outDebugLog = debugLog;
		return wwwForm;
	}
}
