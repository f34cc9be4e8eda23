/*
 * Makes sure the localized story text for one quest is cached, optionally checking its version
 * with the server first. StartScene loads the cached subcategory of category 1200 keyed by the
 * quest ID. It then either exits at once with END_CODE_NO_TEXT or END_CODE_EXISTS_TEXT based on
 * that load, or posts GetLocalizedTextList with the cached version. getLocalizedTextInfoDelegate
 * saves newer data, accepts a same-version reply as it is, or sends other results to
 * NetworkErrorHandler. A non-zero end code from that handler ends the scene with END_CODE_ERROR.
 */
using System;

public class GetQuestScenario : SceneBase
{
	/// <summary>
	/// 終了コード.
	/// </summary>
	public const int	END_CODE_ERROR			= -1;

	/// <summary>
	/// 終了コード： テキストファイル未取得.
	/// </summary>
	public const int	END_CODE_NO_TEXT		= 0;

	/// <summary>
	/// 終了コード： テキストファイル取得可能.
	/// </summary>
	public const int	END_CODE_EXISTS_TEXT	= 1;


	private PacketBase	packet	= null;



	/// <summary>
	/// パラメータ指定.
	/// </summary>
	public class GetParam
	{
		public string	questId;
		public bool		isServerAccess;

		/// <summary>
		/// パラメータを設定.
		/// </summary>
		/// <param name="qid">クエストＩＤ</param>
		/// <param name="is_server">サーバーへアクセスするかどうか</param>
		public GetParam(string qid, bool is_server)
		{
			isServerAccess	= is_server;
			questId			= qid;
		}
	}



	/// <summary>
	/// シーン開始.
	/// </summary>
	protected override void StartScene()
	{
		// A missing GetParam ends the scene with END_CODE_NO_TEXT without touching the cache or
		// the server.
		GetQuestScenario.GetParam	param	= getIO<GetQuestScenario.GetParam>();
		if (param == null)
		{
			// パラメータが取得できなかったので処理終了
			sceneExit(new EndResult(END_CODE_NO_TEXT));
			return;
		}

		string	questId		= param.questId;
		string	version;
		// version receives the cached text's version, which is sent with the server request.
		bool	isStoryText	= LocalizedData.LoadSubCategoryCache(1200, questId, out version);

		// テキストファイルのバージョン確認
		if (param.isServerAccess == true)
		{
			callGetLocalizedTextInfo(questId, version);
		}
		else
		{
			// 現状取得も含めた状態で見せるか、取得できてないか
			sceneExit(new EndResult((isStoryText == false) ? END_CODE_NO_TEXT : END_CODE_EXISTS_TEXT));
		}
	}



	/// <summary>
	/// 子シーン終了コール.
	/// </summary>
	/// <param name="endScene">終了したシーンオブジェクト</param>
	/// <param name="result">終了結果</param>
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		Type	endSceneType	= endScene.GetType();	// 終了したシーンのタイプ検索用


		if (typeof(NetworkErrorHandler) == endSceneType)
		{
			// End code 0 keeps the scene running; any other code exits with END_CODE_ERROR.
			switch (result.EndCode)
			{
			case 0:
				break;

			default:
				sceneExit(new EndResult(END_CODE_ERROR));
				break;
			}
		}
	}


	/// <summary>
	/// ローカライズ情報取得API
	/// </summary>
	/// <param name="subcategory">取得したいセーブデータIndex</param>
	/// <param name="version">取得したいSubCategoryのバージョン</param>
	private void callGetLocalizedTextInfo(string subcategory, string version)
	{
		// サーバーアクセス処理を生成.
		if (packet == null)
		{
			// The packet is created on first use and reused afterwards, with
			// getLocalizedTextInfoDelegate as its handler.
			packet					= gameObject.AddComponent<PacketBase>();
			packet.Delegate			= new PacketBase.DelegateMethod(getLocalizedTextInfoDelegate);
		}

		// ローカライズ情報取得API.
		packet.InitPacket();
		packet.SetParam("version", version);
		packet.SetParam("category", 1200);
		packet.SetParam("subcategory", subcategory);
		packet.post("GetLocalizedTextList", true, true);
	}


	/// <summary>
	/// ローカライズ情報を取得
	/// </summary>
	/// <param name="result">サーバーアクセス結果</param>
	/// <param name="result_data">サーバーアクセスで取得したJSONデータ 空の場合はnull</param>
	void getLocalizedTextInfoDelegate(PacketBase.Result result, string result_data)
	{
		// Stays END_CODE_NO_TEXT when a success reply is empty or the save fails.
		int		endResult	= END_CODE_NO_TEXT;

		switch (result)
		{
		case PacketBase.Result.success_e:
			// 最新のデータを受け取った場合は、データを保存する
			if (String.IsNullOrEmpty(result_data) == false)
			{
				LocalizedData.Category.Data	localData	= packet.Server.JsonDecode<LocalizedData.Category.Data>(result_data);

				if (LocalizedData.SaveSubCategoryCache(1200, localData))
				{
					endResult	= END_CODE_EXISTS_TEXT;
				}
			}
			break;

		case PacketBase.Result.same_version_e:
			// 今あるデータのバージョンと同じだった場合は、そのままつかう
			endResult	= END_CODE_EXISTS_TEXT;
			break;

		default:
			// 通信エラー又はデータ取得失敗
			SingletonGO<PUNManager>.GetInstance().Cleanup();
			// Returns without sceneExit; the error handler's end code decides the outcome through
			// EndSubSceneNotify.
			entrySubScene<NetworkErrorHandler>(packet);
			return;
		}

		sceneExit(new EndResult(endResult));
	}
}
