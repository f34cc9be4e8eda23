/*
 * Ends an account takeover on the server. StartScene reads the uid and password from the Param
 * passed in and posts them to the "EndTakeover" endpoint. The reply arrives in
 * EndTakeoverDelegate. On success, the returned game user id is written into the stored account
 * data before the scene exits with the result code. Listed takeover failures exit with their code,
 * and any other result hands the packet to a NetworkErrorHandler sub-scene.
 */
using System;

public partial class EndTakeOver : SceneBase
{
	public class Param
	{
		public string uid;

		public string password;

		public bool isTestMode;

		/// <summary>
		/// testMode defaults to true, so callers must pass false explicitly to omit the test_mode
		/// flag from the request.
		/// </summary>
		public Param(string id, string pw, bool testMode = true)
		{
			uid = id;
			password = pw;
			isTestMode = testMode;
		}
	}

	private PacketBase packet;

	public EndTakeOver()
	{
	}

	protected override void AwakeScene()
	{
		packet = base.gameObject.AddComponent<PacketBase>();
	}

	protected override void StartScene()
	{
		// The format string is "{0:D12}", so a uid of "12345" becomes "000000012345". A uid that
		// does not parse as a long leaves text empty, and the empty string is what gets sent.
		string format = "{0:D" + 12.ToString() + "}";
		string text = string.Empty;
		long result = 0;
		if (long.TryParse(getIO<Param>().uid, out result))
		{
			text = string.Format(format, result);
		}
		endTakeOverRequest(text, getIO<Param>().password, getIO<Param>().isTestMode);
	}

	protected override void EndSubSceneNotify(SceneBase endScene, EndResult er)
	{
		Type type = endScene.GetType();
		if (type == typeof(NetworkErrorHandler))
		{
		}
	}

	private void endTakeOverRequest(string id, string passward, bool isTestMode)
	{
		// The delegate must be set before post, since EndTakeoverDelegate is what calls
		// sceneExitServerAccess to balance this call.
		sceneEnterServerAccess();
		packet.Delegate = EndTakeoverDelegate;
		packet.InitPacket();
		packet.SetParam("uid", id);
		packet.SetParam("code", passward);
		if (isTestMode)
		{
			packet.SetParam("test_mode", 1);
		}
		packet.post("EndTakeover");
	}

	private void EndTakeoverDelegate(PacketBase.Result resultCode, string result_data)
	{
		sceneExitServerAccess();
		ResultEndTakeover resultEndTakeover = null;
		if (result_data != null)
		{
			resultEndTakeover = packet.Server.JsonDecode<ResultEndTakeover>(result_data);
		}
		switch (resultCode)
		{
		case PacketBase.Result.success_e:
		{
			// AccountInfo is modified and then passed field by field to setAccountData, which
			// persists the new gameuser_id alongside the existing app_id and password.
			SystemData.AccountInfo account = SystemData.Account;
			account.gameuser_id = resultEndTakeover.gameuserId;
			SystemData.setAccountData(account.app_id, account.gameuser_id, account.password);
			sceneExit(new EndResult((int)resultCode));
			break;
		}
		case PacketBase.Result.same_user_e:
		case PacketBase.Result.found_e:
		case PacketBase.Result.miss_lock_to_e:
		case PacketBase.Result.miss_lock_from_e:
		case PacketBase.Result.miss_lock_code_e:
		case PacketBase.Result.not_found_e:
		case PacketBase.Result.expiration_e:
			sceneExit(new EndResult((int)resultCode));
			break;
		default:
			entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
	}
}
