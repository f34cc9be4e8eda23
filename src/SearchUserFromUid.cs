/*
 * Looks up a user by uid. StartScene zero-pads the uid from Param to 12 digits and posts it to
 * "SearchUserFromUid". SearchDelegate then ends the scene with a Result whose EndCode is the
 * packet result. userInfo is filled only when a success reply decodes to a non-null SearchResult.
 * Not-found and invalid-parameter codes also exit normally, while any other code passes the packet
 * to a NetworkErrorHandler sub-scene.
 */
using System;

public class SearchUserFromUid : SceneBase
{
	public class Param
	{
		public string uid;

		public Param(string id)
		{
			uid = id;
		}
	}

	public class Result : EndResult
	{
		public FriendData.SearchResult userInfo;

		public Result()
			: base(0)
		{
		}
	}

	private PacketBase packet;

	/// <summary>
	/// A single instance is reused for every exit path, so only EndCode and, on success, userInfo
	/// are set on it.
	/// </summary>
	private Result result = new Result();

	public SearchUserFromUid()
	{
	}

	protected override void AwakeScene()
	{
		packet = base.gameObject.AddComponent<PacketBase>();
	}

	protected override void StartScene()
	{
		// This yields "{0:D12}", so "42" is sent as "000000000042". A non-numeric uid sends an
		// empty string.
		string format = "{0:D" + 12.ToString() + "}";
		string text = string.Empty;
		long result = 0;
		if (long.TryParse(getIO<Param>().uid, out result))
		{
			text = string.Format(format, result);
		}
		SearchRequest(text);
	}

	protected override void EndSubSceneNotify(SceneBase endScene, EndResult er)
	{
		Type type = endScene.GetType();
		if (type == typeof(NetworkErrorHandler))
		{
		}
	}

	private void SearchRequest(string gameUserId)
	{
		sceneEnterServerAccess();
		packet.Delegate = SearchDelegate;
		packet.InitPacket();
		packet.SetParam("user_uid", gameUserId);
		packet.post("SearchUserFromUid");
	}

	private void SearchDelegate(PacketBase.Result resultCode, string result_data)
	{
		sceneExitServerAccess();
		switch (resultCode)
		{
		case PacketBase.Result.not_found_e:
			result.EndCode = (int)resultCode;
			sceneExit(result);
			break;
		case PacketBase.Result.success_e:
		{
			FriendData.SearchResult searchResult = packet.Server.JsonDecode<FriendData.SearchResult>(result_data);
			// A null decode still exits with the success code, but userInfo is left null, so
			// callers must check it.
			if (searchResult != null)
			{
				result.EndCode = (int)resultCode;
				result.userInfo = searchResult;
				sceneExit(result);
				break;
			}
			result.EndCode = (int)resultCode;
			sceneExit(result);
			break;
		}
		case PacketBase.Result.invalid_param_e:
			result.EndCode = (int)resultCode;
			sceneExit(result);
			break;
		default:
			entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
	}
}
