/*
 * Runs one server API call named by the caller, shows its result in a dialog, then ends the scene
 * with end code 1. The API name comes from TransitionParam in StartScene; the first UpdateScene
 * posts the request through the PacketBase added in AwakeScene. PrivilegeAPIDelegate either builds
 * the dialog text or hands failures to NetworkErrorHandler. The phase field links the callbacks to
 * the per-frame loop: resultDialogDelegate and EndSubSceneNotify move it forward, and UpdateScene
 * finishes the exit once the dialog is gone.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SystemMenuPrivilegeAPI : ModeQuestMenu
{
	// -------------------------------------------------------------------------
	//! 開始シーンへの遷移情報.
	// -------------------------------------------------------------------------
	public class TransitionParam
	{
		/// <summary>
		/// Posted as the endpoint name, and also compared against "GetVersionInfo" to choose how
		/// the response is turned into text.
		/// </summary>
		public string apiName;

		public TransitionParam(string apiName)
		{
			this.apiName = apiName;
		}
	}

	//! APIの処理状態.
	private enum Phase
	{
		First_e,			//!< 開始直後.
		APIWait_e,			//!< API処理待ち.
		DialogWait_e,		//!< ダイアログ待ち.
		WaitExit_e,			//!< ダイアログ処理終了後.
		Exit_e,				//!< 終了.
	};

	/// <summary>
	/// Created once in AwakeScene; it carries the request, and on failure the same object is passed
	/// to NetworkErrorHandler.
	/// </summary>
	private PacketBase packet;
	
	/// <summary>
	/// Starts at First_e because that is the enum's zero value, so the first UpdateScene sends the
	/// request.
	/// </summary>
	private Phase phase;
	private string apiName;

	/// <summary>
	/// The result dialog; WaitExit_e polls this until it becomes null, so the scene does not exit
	/// while the dialog still exists.
	/// </summary>
	private DialogBase waitDialog;

	//!< バージョン情報.
	[Serializable]
	private class VersionInfo
	{
		public int id;
		public string name = string.Empty;
		public string version = string.Empty;
	}
	
	//! バージョン情報を示すJSONを扱うためのクラス.
	[Serializable]
	private class PrivilegeAPIResult_GetVersionInfo
	{
		public List<VersionInfo> versionList;		//!< サーバから取得したバージョン情報.
		public int versionNum;						//!< サーバから取得したバージョン数.
	}

	// -------------------------------------------------------------------------
	//! 開始.
	// -------------------------------------------------------------------------
	protected override void AwakeScene()
	{
		packet = this.gameObject.AddComponent<PacketBase>();
	}

	// -------------------------------------------------------------------------
	//! 開始.
	// -------------------------------------------------------------------------
	protected override void StartScene()
	{
		// The scene requires a TransitionParam as its IO, and the API name stays fixed for the
		// scene's lifetime.
		TransitionParam transParam = this.getIO<TransitionParam>();
		this.apiName = transParam.apiName;
	}

	// -------------------------------------------------------------------------
	//! 更新.
	// -------------------------------------------------------------------------
	protected override void UpdateScene()
	{
		switch (this.phase)
		{
		case Phase.First_e:
			// This runs only once, because CallPrivilegeAPI moves the phase to APIWait_e.
			CallPrivilegeAPI();
			break;
		case Phase.APIWait_e:
			break;
		case Phase.DialogWait_e:
			break;
		case Phase.WaitExit_e:
			if (null == this.waitDialog) {
				this.phase = Phase.Exit_e;
			}
			break;
		case Phase.Exit_e:
			// Reached after the dialog is gone, after an empty result, or after
			// NetworkErrorHandler returns -1.
			this.sceneExit(new EndResult(1));
			break;
		}
	}

	// -------------------------------------------------------------------------
	//! 終了.
	// -------------------------------------------------------------------------
	protected override void DestroyScene()
	{}

	private void CallPrivilegeAPI()
	{
		// The delegate is set before post so the response is routed to PrivilegeAPIDelegate.
		this.packet.Delegate = this.PrivilegeAPIDelegate;
		this.packet.InitPacket();
		this.packet.post(this.apiName, false, false);
		
		this.phase = Phase.APIWait_e;
	}

	// -------------------------------------------------------------------------
	//! APIコールバック.
	// -------------------------------------------------------------------------
	private void PrivilegeAPIDelegate(PacketBase.Result resultCode, string result_data)
	{
		Debug.Log(result_data);

		switch (resultCode)
		{
		case PacketBase.Result.success_e:
			{
				// For any API other than GetVersionInfo, or when decoding yields no list, the raw
				// response text is shown unchanged.
				string result_message = result_data;

				switch (this.apiName)
				{
				case "GetVersionInfo":
				{
					// Example: an entry with name "a", id 3 and version "1.2", whose local version
					// is "1.1", yields "a:3", "1.2" and "1.1", each line with its own color tag. A
					// blank line follows the entry.
					PrivilegeAPIResult_GetVersionInfo data = this.packet.Server.JsonDecode<PrivilegeAPIResult_GetVersionInfo>(result_data);
					if ((null != data) && (null != data.versionList)) {
						result_message = string.Empty;
						foreach (VersionInfo versionInfo in data.versionList) {
							result_message += "[ffff00]" + versionInfo.name + "[00ff00]:" + versionInfo.id + "\n";
							result_message += "[ffffff]" + versionInfo.version + "\n";

							// When no local version is found, only the server's line is added.
							// When one is found, a matching local version gets a different color
							// tag from a differing one.
							string mdDataVersion = GetMasterData.getLocalVersionFromServerKey(versionInfo.name, versionInfo.id);
							if (!string.IsNullOrEmpty(mdDataVersion)) {
								if (mdDataVersion == versionInfo.version) {
									result_message += "[a0a0a0]" + mdDataVersion + "\n";
								} else {
									result_message += "[ff0000]" + mdDataVersion + "\n";
								}
							}
							result_message += "\n";
						}
					}
					break;
				}
				default:
					break;
				}
				
				// An empty text skips the dialog, for example when GetVersionInfo returns an empty
				// list or another API returns an empty body.
				if (string.IsNullOrEmpty(result_message))
				{
					this.phase = Phase.Exit_e;
				}
				else
				{
					this.waitDialog = this.sceneDialogBox("CommonBigDialog", this.resultDialogDelegate, null, result_message);
					this.phase = Phase.DialogWait_e;
				}
				break;
			}
		default:
			// The phase stays at APIWait_e, so the scene idles until EndSubSceneNotify reacts to
			// the handler's end code.
			this.entrySubScene<NetworkErrorHandler>(this.packet);
			break;
		}
	}
	
	// -------------------------------------------------------------------------
	//! サブシーンからの戻り通知.
	// -------------------------------------------------------------------------
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		Type endSceneType = endScene.GetType();
		int endCode = result.EndCode;

		// Only end code -1 from NetworkErrorHandler ends the scene; any other result leaves the
		// phase unchanged.
		if (endSceneType == typeof(NetworkErrorHandler) &&
		    endCode == -1)
		{
			this.phase = Phase.Exit_e;
		}
	}

	// -------------------------------------------------------------------------
	//! ダイアログの結果を捌く
	// -------------------------------------------------------------------------
	private void resultDialogDelegate(DialogBoxBase instance, string key, int idx)
	{
		// The dialog is closed here, and WaitExit_e then waits for the reference to become null
		// before exiting.
		if(null != this.waitDialog) {
			this.waitDialog.Close(true);
		}
		this.phase = Phase.WaitExit_e;
	}
}
