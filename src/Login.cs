/*
 * Sends the login request for the login scene and ends the scene with the request's result code.
 * StartScene attaches a PacketBase component whose callback is loginDelegate, then sends either a
 * normal login or, when the parameter asks for it, a re-login. On success the server's privilege
 * info is parsed into a static dictionary that outlives the scene. A not_found result switches to
 * ModeExitApp. Any other code hands the packet to NetworkErrorHandler, whose end code decides how
 * the scene exits.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// シーン：ログイン画面
/// </summary>
public class Login : SceneBase
{
	// パブリック系型定義
	#region
	/// <summary>
	/// パラメータ パケット メソッド定義
	/// </summary>
	public class Param
	{
		public bool fromAuthlizeAccount;
		public bool reloginFlag;
		public Param() {
			fromAuthlizeAccount = false;
			reloginFlag = false;
		}
	};
	#endregion

	// プロテクド変数
	/// <summary> パケットメソッド定義 </summary>
	protected PacketBase				packet;
	protected string[]                  version_info;
	protected bool fromAuthlizeAcountFlg = false;
	/// <summary>
	/// Because this is static, it keeps the privilege data of the last successful login after this
	/// scene is destroyed. It stays null until a success arrives with a non-null response.
	/// </summary>
	private static Dictionary<string, Dictionary<string,string>> lastPrivilegeInfo = null;

	public bool FromAuthlizeAccount {
		get {
			return fromAuthlizeAcountFlg;
		}
	}
	
	public static Dictionary<string, Dictionary<string,string>> LastPrivilegeInfo {
		get {
			return lastPrivilegeInfo;
		}
	}

	/// <summary> シーン開始処理 </summary>
	protected override void StartScene()
	{ 
		packet = base.gameObject.AddComponent<PacketBase>();
		packet.DelegateResult = loginDelegate;

		Param param = getIO<Param>();

		// A missing parameter is treated as a normal login with fromAuthlizeAccount false. The
		// re-login path also leaves that flag false.
		if (param != null) {
			if (param.reloginFlag == false) {
				fromAuthlizeAcountFlg = param.fromAuthlizeAccount;
				loginReq();
			}else{
				reloginReq();
			}
		}
		else{
			loginReq();
		}
	}

	/// <summary> シーン破棄処理 </summary>
	protected override void DestroyScene()
	{
		if (fromAuthlizeAcountFlg) {
			sceneExitServerAccess();
		}
	}

	protected void loginReq(){
		// When the login comes from account authorisation, server-access mode is entered before
		// the request and left again in loginDelegate once the response arrives.
		if(fromAuthlizeAcountFlg){
			sceneEnterServerAccess();
			packet.Login (true);
		}else{
			packet.Login (false);
		}
	}
	public void callSceneEnterServerAccess()
	{
		if (fromAuthlizeAcountFlg) {
			sceneEnterServerAccess();
		}
	}
	protected void reloginReq()
	{
		packet.ReLogin();
	}

	/// <summary> ログイン終了処理 </summary>
	protected void loginExit(PacketBase.Result retCode)
	{
		Debug.Log("Login exit: code {0}", retCode.ToString());
		sceneExit(new SceneBase.EndResult((int)retCode));
	}

	/// <summary> ログインコールバック </summary>
	protected void loginDelegate(PacketBase.Result resultCode, ServerAccess.Result result)
	{
		if (fromAuthlizeAcountFlg) {
			sceneExitServerAccess();
		}
		switch (resultCode) {
		case PacketBase.Result.success_e:	// 成功
			if(result != null){
				lastPrivilegeInfo = ServerAccess.parsePrivilegeInfo(result.privilege_info);
			}
			loginExit (resultCode);
			break;
		case PacketBase.Result.not_found_e:
			ModeExitApp.setDialogKey ("errMesLoginNotFound");
			this.sceneChange ("ModeExitApp", true, null);
			break;
		
		// その他(エラー)
		default:
			this.entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
	}

	/// <summary> サブシーンから現在のシーンに返る  呼び出した相手から戻り値の受け取りを行う  </summary>
	/// <param name="result">戻り値</param>
	/// <param name="endScene">終了報告をしてきたシーンの参照ポインタ</param>
	protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
	{
		System.Type type = endScene.GetType();

		int code = result.EndCode;
		if (type == typeof(NetworkErrorHandler))
		{
			// End codes -1 and 2 exit with the code the packet last recorded, and code 1 exits as
			// invalid_version_e. Any other code leaves the scene running.
			if (code == -1 || code == 2) {
				loginExit(packet.result);
			}
			else if (code == 1){	// Invalid Version		
				loginExit(PacketBase.Result.invalid_version_e);
			}
		}
	}

	/// <summary>
	/// 内部のバージョンの3番目の数字をサーバのバージョンの数字に置き換える
	/// </summary>
	/// <returns>修正した文字列</returns>
	/// <param name="inner">内部のバージョン（アプリケーション情報）.</param>
	/// <param name="server">サーバのバージョンチェック時に通信したバージョン情報.</param>
	protected string makeOverWriteVersion(string inner, string server)
	{
		string[] innerSplit = inner.Split('.');
		string[] serverSplit = server.Split('.');
		
		if(innerSplit == null || innerSplit.Length < 3 || serverSplit == null || serverSplit.Length < 3) {
			return string.Empty;
		}
		
		string ret = string.Empty;
		int length = innerSplit.Length;
		for (int ii = 0; ii < length ; ++ii) {
			if(ii == 2){
				ret += serverSplit[ii];
			}else{
				ret += innerSplit[ii];
			}
			if (ii != length - 1)	
				ret += ".";
		}
		return ret;
	}

	protected void dialogDelegate(DialogBoxBase dlg, string key, int buttonIdx)
	{
		if (buttonIdx == 0)
			loginExit( PacketBase.Result.not_found_e );
	}
}
