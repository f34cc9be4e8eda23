/*
 * Runs at boot and picks the server call from the saved account. With no account it sends
 * CreateAccount, with only an app_id it sends FixCreateAccount with that id, and with a full
 * account it goes straight to login. Creation posts through a PacketBase added on wake, stores the
 * returned account and then runs Login as a sub-scene. EndSubSceneNotify turns the end codes of
 * Login and NetworkErrorHandler into this scene's ResultCode.
 */
using System;
using UnityEngine;

/// <summary>
/// アカウント認証(Bootのサブシーン).
/// 端末にアカウントがなければサーバで作成(CreateAccount)して保存し、作成途中(app_idのみ)なら
/// 作成をやり直し(FixCreateAccount)、そのあとログインします.
/// 終了コードはSceneBase.ResultCodeです.
/// </summary>
public class AuthorizeAccount : SceneBase
{
	/// <summary>
	/// CreateAccount/FixCreateAccountの結果(result_data).
	/// </summary>
	[Serializable]
	public class ResultCreateAccount
	{
		public string app_id;
		public string gameuser_id;
		public string password;
	}

	private const string CreateAccountApi = "CreateAccount";
	private const string FixCreateAccountApi = "FixCreateAccount";

	/// <summary>
	/// Added in AwakeScene, so StartScene and every request depend on AwakeScene having run first.
	/// </summary>
	private PacketBase packet;

	protected override void AwakeScene()
	{
		packet = base.gameObject.AddComponent<PacketBase>();
	}

	protected override void StartScene()
	{
		SystemData.AccountInfo account = SystemData.Account;
		// A null account or an empty app_id means nothing was ever created, so the request is sent
		// with an empty app_id.
		if (null == account || string.IsNullOrEmpty(account.app_id))
		{
			createAccountRequest(CreateAccountApi, string.Empty);
		}
		else if (string.IsNullOrEmpty(account.gameuser_id) || string.IsNullOrEmpty(account.password))
		{
			// app_idだけが残っている(作成の途中で終わった)ので、そのapp_idで作成をやり直す
			createAccountRequest(FixCreateAccountApi, account.app_id);
		}
		else
		{
			loginRequest();
		}
	}

	/// <summary>
	/// アカウント作成の要求. 応答はcreateAccountDelegateで受け、サーバアクセスを抜けます.
	/// </summary>
	private void createAccountRequest(string api, string appId)
	{
		string localeISO639;
		string pushID;
		string pushIDType;
		// Fills all three out values before any parameter is set.
		packet.makePushNotificationId(out pushID, out pushIDType, out localeISO639);

		// Server access is entered here and left at the start of createAccountDelegate, so each
		// post has one enter and one exit.
		sceneEnterServerAccess();
		packet.Delegate = createAccountDelegate;
		packet.ClearPacket();
		packet.SetParam("app_id", appId);
		packet.SetParam("kpi_platform", "android");
		// The version is sent with an asterisk appended.
		packet.SetParam("version", SystemData.AppVersion + "*");
		packet.SetParam("version_type", SystemData.AppVersionType);
		packet.SetParam("locale_iso639", localeISO639);
		packet.SetParam("push_id", pushID);
		packet.SetParam("push_id_type", pushIDType);
		// Device model and OS are sent Base64-encoded.
		packet.SetParam("device_model", toBase64(SystemInfo.deviceModel));
		packet.SetParam("device_os", toBase64(SystemInfo.operatingSystem));
		packet.post(api);
	}

	private static string toBase64(string text)
	{
		// ASCII encoding turns characters outside ASCII into a substitute byte instead of failing.
		// A null text becomes an empty string, which encodes to "".
		byte[] bytes = System.Text.Encoding.ASCII.GetBytes((null != text) ? text : string.Empty);
		return Convert.ToBase64String(bytes, 0, bytes.Length);
	}

	private void createAccountDelegate(PacketBase.Result resultCode, string result_data)
	{
		// Server access is left first, for every result, including errors handed to
		// NetworkErrorHandler.
		sceneExitServerAccess();
		switch (resultCode)
		{
		case PacketBase.Result.success_e:
			{
				ResultCreateAccount account = null;
				if (!string.IsNullOrEmpty(result_data))
				{
					account = packet.Server.JsonDecode<ResultCreateAccount>(result_data);
				}
				// A success reply without app_id or gameuser_id ends the scene with
				// AccountNotFoundServer_e. The password is not checked here.
				if (null == account || string.IsNullOrEmpty(account.app_id) || string.IsNullOrEmpty(account.gameuser_id))
				{
					Debug.LogError("CreateAccount: no account in result");
					sceneExit(new EndResult(ResultCode.AccountNotFoundServer_e));
					break;
				}
				// 端末に保存してからログインする(新しいアカウントに問い合わせ用コードはまだない)
				SystemData.setAccountData(account.app_id, account.gameuser_id, account.password);
				SystemData.setSystemExData(account.app_id, string.Empty);
				loginRequest();
			}
			break;
		default:
			// The handler gets the same packet so it can resend it. Its end code comes back
			// through EndSubSceneNotify.
			entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
	}

	/// <summary>
	/// ログイン. 認証からのログインとしてLoginをサブシーンで起動します.
	/// </summary>
	private void loginRequest()
	{
		Login.Param param = new Login.Param();
		param.fromAuthlizeAccount = true;
		// Marks a fresh login coming from account authorization, not a re-login.
		param.reloginFlag = false;
		entrySubScene<Login>(param);
	}

	protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
	{
		Type type = endScene.GetType();
		int code = result.EndCode;
		if (type == typeof(Login))
		{
			// Loginの終了コードは応答の結果コード
			switch ((PacketBase.Result)code)
			{
			case PacketBase.Result.success_e:
				sceneExit(new EndResult(ResultCode.Success_e));
				break;
			case PacketBase.Result.invalid_version_e:
				NetworkErrorHandler.isInvalidVersion = true;
				sceneExit(new EndResult(ResultCode.InvalidVersion_e));
				break;
			case PacketBase.Result.not_found_e:
				sceneExit(new EndResult(ResultCode.AccountNotFoundServer_e));
				break;
			// Any other Login result sends boot back to a restart.
			default:
				sceneExit(new EndResult(ResultCode.Restart_e));
				break;
			}
		}
		else if (type == typeof(NetworkErrorHandler))
		{
			// 0は再送中(応答はcreateAccountDelegateへ来る)
			if (0 == code)
			{
				// Server access is entered again, because createAccountDelegate leaves it once
				// more when the resent reply arrives.
				sceneEnterServerAccess();
				return;
			}
			if (4 == code)
			{
				// バージョン不正: タイトルでメニューを押したときに更新を促す
				NetworkErrorHandler.isInvalidVersion = true;
				sceneExit(new EndResult(ResultCode.InvalidVersion_e));
				return;
			}
			sceneExit(new EndResult(ResultCode.Restart_e));
		}
	}
}
