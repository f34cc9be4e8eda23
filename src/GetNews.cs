/*
 * Requests the general news list from the server and turns the reply into the shared news cache
 * and read state. StartScene posts GetNews with the stored read IDs, and getNewsDelegate maps the
 * result code to one of the EndCode values, calling SetNewsInfo on success. SetNewsInfo keeps
 * unexpired items, expands each body with Decode, joins titles and bodies with CreateNewsMessage
 * and sets the unread flag through CheckNewNews. The static helpers UpdateNewsInfo and GetURL work
 * on an existing cache from outside the scene. Network failures go to a NetworkErrorHandler child
 * scene, whose end code decides whether this scene exits with EndCode_ERROR.
 */
using System.Collections.Generic;

/// <summary>
/// お知らせ取得処理
/// </summary>
public class GetNews : SceneBase
{
	/// <summary>
	/// 終了コード： エラー.
	/// </summary>
	public const int	EndCode_ERROR		= -1;

	/// <summary>
	/// 終了コード： 取得成功.
	/// </summary>
	public const int	EndCode_SUCCESS		= 1;

	/// <summary>
	/// 終了コード： 更新なし.
	/// </summary>
	public const int	EndCode_NO_UPDATE	= 2;

	/// <summary>
	/// 終了コード： お知らせなし.
	/// </summary>
	public const int	EndCode_NO_MESSAGE	= 3;

	/// <summary>
	/// Image tags in news text start with this marker and close with IMAGE_END_TAG;
	/// CreateNewsMessage and CheckImageEnd use the pair to leave out line breaks next to an image.
	/// </summary>
	private const string	IMAGE_START_TAG	= "[image";
	private const string	IMAGE_END_TAG	= "]";


	/// <summary>
	/// Created in AwakeScene with getNewsDelegate as its response handler, so StartScene can post
	/// at once; GetNewsType reuses the same packet.
	/// </summary>
	protected PacketBase								packet;
	/// <summary>
	/// This class's own methods never read it; GetNewsType sets it from SceneParam and uses it to
	/// key the per-menu cache and read IDs.
	/// </summary>
	protected SystemMenuNewInfoDataCache.NewsMenuId		menuId;



	/// <summary>
	/// シーンパラメータ.
	/// </summary>
	public class SceneParam
	{
		public SystemMenuNewInfoDataCache.NewsMenuId	type;

		/// <summary>
		/// Defaults to News_e, so a SceneParam built without arguments selects the general news
		/// menu.
		/// </summary>
		public SceneParam(SystemMenuNewInfoDataCache.NewsMenuId menuId = SystemMenuNewInfoDataCache.NewsMenuId.News_e)
		{
			type	= menuId;
		}
	}

	/// <summary>
	/// お知らせ１件分の受信データ.
	/// </summary>
	[System.Serializable]
	public class GetNewsResult
	{
		public int				order;
		/// <summary>
		/// SetNewsInfo drops any item whose endDate is null or earlier than
		/// ObneRix.DateTime.AdjustUtcNow.
		/// </summary>
		public ObneRix.DateTime	endDate;
		public string			newsId	= string.Empty;
		/// <summary>
		/// Compressed body in the "size:Base64" form that Decode expands.
		/// </summary>
		public string			message	= string.Empty;
		public string			title	= string.Empty;
		public string			url		= string.Empty;
	}

	/// <summary>
	/// お知らせ一覧の受信データ.
	/// </summary>
	[System.Serializable]
	public class GetNewsResultEx
	{
		/// <summary>
		/// SetNewsInfo rejects the whole reply when this count differs from newsList.Length.
		/// </summary>
		public int				newsNum;
		public GetNewsResult[]	newsList;
	}



	/// <summary>
	/// 初期化.
	/// </summary>
	protected override void AwakeScene()
	{
		packet			= gameObject.AddComponent<PacketBase>();
		packet.Delegate	= new PacketBase.DelegateMethod(getNewsDelegate);
	}



	/// <summary>
	/// シーン開始.
	/// </summary>
	protected override void StartScene()
	{
		// Marks the scene as waiting on the server; getNewsDelegate ends that with
		// sceneExitServerAccess before it handles the reply.
		sceneEnterServerAccess();

		SystemData.StateInfo	state	= SystemData.State;
		string					newsIds;

		// キャッシュが残っている場合のみ既読のお知らせIDを送る
		if (SystemMenuNewInfoDataCache.LoadDataFileExists(SystemMenuNewInfoDataCache.NewsMenuId.News_e))
		{
			newsIds	= state._newsIds;
		}
		else
		{
			newsIds	= string.Empty;
		}

		packet.InitPacket();
		packet.SetParam("news_ids", newsIds);
		// A fixed type_flag of 1; GetNewsType instead sends one bit per menu, 1u << menuId.
		packet.SetParam("type_flag", 1);
		packet.post("GetNews");
	}



	/// <summary>
	/// 更新.
	/// </summary>
	protected override void UpdateScene()
	{
	}



	/// <summary>
	/// リソース破棄.
	/// </summary>
	protected override void DestroyScene()
	{
	}



	/// <summary>
	/// 子シーン終了コール.
	/// </summary>
	/// <param name="endScene">終了したシーンオブジェクト</param>
	/// <param name="result">終了結果</param>
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		System.Type	endSceneType	= endScene.GetType();	// 終了したシーンのタイプ検索用

		if (endSceneType == typeof(NetworkErrorHandler))
		{
			// End code 0 from the error handler leaves this scene running; every other code ends
			// it with EndCode_ERROR.
			switch (result.EndCode)
			{
			case 0:
				break;

			default:
				sceneExit(new EndResult(EndCode_ERROR));
				break;
			}
		}
	}



	/// <summary>
	/// お知らせ取得レスポンス.
	/// </summary>
	/// <param name="resultCode">結果コード</param>
	/// <param name="result_data">取得データ</param>
	protected virtual void getNewsDelegate(PacketBase.Result resultCode, string result_data)
	{
		sceneExitServerAccess();

		switch (resultCode)
		{
		case PacketBase.Result.success_e:	// 正常受信.
			{
				// A null decode or a missing newsList skips SetNewsInfo, so the scene ends with
				// EndCode_NO_MESSAGE, the same as when SetNewsInfo rejects the counts.
				GetNewsResultEx	newsResult	= packet.Server.JsonDecode<GetNewsResultEx>(result_data);
				bool			isSet		= false;

				if (newsResult != null && newsResult.newsList != null)
				{
					isSet	= SetNewsInfo(newsResult.newsNum, newsResult.newsList);
				}

				sceneExit(new EndResult(isSet ? EndCode_SUCCESS : EndCode_NO_MESSAGE));
			}
			break;

		case PacketBase.Result.no_update_e:	// 更新なし.
			sceneExit(new EndResult(EndCode_NO_UPDATE));
			break;

		case PacketBase.Result.no_message_e:	// お知らせなし.
			{
				// The server has no news, so an empty cache is stored that still carries the
				// previous read IDs, and the unread flag is cleared.
				SystemData.StateInfo						state	= SystemData.State;
				SystemMenuNewInfoDataCache.NewInfoCache		cache	= new SystemMenuNewInfoDataCache.NewInfoCache();

				cache._newsNum		= 0;
				cache._newsIds		= state._newsIds;
				cache._newsLog		= string.Empty;
				cache._newsId		= null;
				cache._title		= null;
				cache._message		= null;
				cache._url			= null;
				cache._order		= null;
				cache._endDate		= null;

				state._newInformation	= false;
				// The changed state is written back through the SystemData.State setter.
				SystemData.State		= state;

				SystemMenuNewInfoDataCache.newInfoCache	= cache;
				sceneExit(new EndResult(EndCode_NO_MESSAGE));
			}
			break;

		default:
			// 例外処理.
			entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
	}



	/// <summary>
	/// 期限切れのお知らせを消してキャッシュを更新.
	/// </summary>
	/// <param name="data">お知らせキャッシュ</param>
	/// <param name="menu">メニュー種別</param>
	/// <returns>更新後のお知らせキャッシュ</returns>
	public static SystemMenuNewInfoDataCache.NewInfoCache UpdateNewsInfo(SystemMenuNewInfoDataCache.NewInfoCache data, SystemMenuNewInfoDataCache.NewsMenuId menu = SystemMenuNewInfoDataCache.NewsMenuId.News_e)
	{
		// A null cache or a negative count returns the input unchanged and stores nothing.
		if (data == null || data._newsNum < 0)
		{
			return data;
		}

		// Entries past their end date, or with no end date, keep their slot but lose their title
		// and message, so CreateNewsMessage skips them. The cache is then rebuilt and stored for
		// the given menu.
		for (int i = 0; i < data._newsNum; i++)
		{
			if (data._endDate[i] != null)
			{
				System.DateTime	now		= ObneRix.DateTime.AdjustUtcNow;
				System.DateTime	endDate	= data._endDate[i].Parse();

				if (now > endDate)
				{
					data._title[i]		= string.Empty;
					data._message[i]	= string.Empty;
					data._endDate[i]	= null;
				}
			}
			else
			{
				data._title[i]		= string.Empty;
				data._message[i]	= string.Empty;
				data._endDate[i]	= null;
			}
		}

		data._newsLog	= CreateNewsMessage(data._title, data._message);
		SystemMenuNewInfoDataCache.setNewInfoCache(data, (int)menu);

		return data;
	}



	/// <summary>
	/// お知らせのURLを取得.
	/// </summary>
	/// <param name="data">お知らせキャッシュ</param>
	/// <returns>URL（無い場合は公式サイト）</returns>
	public static string GetURL(SystemMenuNewInfoDataCache.NewInfoCache data)
	{
		// The official-site URL text is the fallback when the cache is missing or no item has a
		// URL.
		string	url	= TxtLib.getStringWithEnumWithKey(TxtLib.Lib.UrlLib, "UrlOfficialSite");

		if (data == null || data._newsNum < 0)
		{
			return url;
		}

		// Returns the first non-empty URL in array order; for example, slots [null, "", "u1",
		// "u2"] give "u1".
		for (int i = 0; i < data._newsNum; i++)
		{
			if (string.IsNullOrEmpty(data._url[i]) == false)
			{
				url	= data._url[i];
				break;
			}
		}

		return url;
	}



	/// <summary>
	/// タイトルと本文を連結して表示用テキストを作成.
	/// </summary>
	/// <param name="titles">タイトル一覧</param>
	/// <param name="messages">本文一覧</param>
	/// <returns>表示用テキスト</returns>
	protected static string CreateNewsMessage(string[] titles, string[] messages)
	{
		string	text	= string.Empty;

		// Null arrays, or arrays of different lengths, give an empty string.
		if (titles == null || messages == null || titles.Length != messages.Length)
		{
			return text;
		}

		// Empty titles and messages are skipped. A newline goes before each added piece unless the
		// text so far ends in an image tag or the piece starts with one. For example, titles ["A",
		// "[image1]"] and messages ["b", "c"] give "A\nb[image1]c".
		for (int i = 0; i < titles.Length; i++)
		{
			if (string.IsNullOrEmpty(titles[i]) == false)
			{
				// 画像タグの前後以外は改行を挟む
				if (string.IsNullOrEmpty(text) == false && CheckImageEnd(text) == false && titles[i].IndexOf(IMAGE_START_TAG) != 0)
				{
					text	+= "\n";
				}
				text	+= titles[i];
			}

			if (string.IsNullOrEmpty(messages[i]) == false)
			{
				if (string.IsNullOrEmpty(text) == false && CheckImageEnd(text) == false && messages[i].IndexOf(IMAGE_START_TAG) != 0)
				{
					text	+= "\n";
				}
				text	+= messages[i];
			}
		}

		return text;
	}



	/// <summary>
	/// テキストが画像タグで終わっているか.
	/// </summary>
	/// <param name="text">テキスト</param>
	/// <returns>true:画像タグで終わっている</returns>
	protected static bool CheckImageEnd(string text)
	{
		bool	isImageEnd	= false;

		if (string.IsNullOrEmpty(text))
		{
			return isImageEnd;
		}

		// The text counts as ending in an image tag only when it ends with "]" and its last "["
		// begins "[image". Because that marker itself starts with "[", the <= test holds only when
		// both indexes are equal: "x[image2]" is true and "[image1][b]" is false.
		if (text.EndsWith(IMAGE_END_TAG))
		{
			int	bracketIndex	= text.LastIndexOf("[");
			int	imageIndex		= text.LastIndexOf(IMAGE_START_TAG);

			if (imageIndex >= 0 && bracketIndex <= imageIndex)
			{
				isImageEnd	= true;
			}
		}

		return isImageEnd;
	}



	/// <summary>
	/// 圧縮された本文を展開.
	/// </summary>
	/// <param name="messages">「展開後サイズ:Base64データ」形式の文字列</param>
	/// <returns>展開した文字列</returns>
	public static string Decode(string messages)
	{
		// Null input gives an empty string.
		if (messages == null)
		{
			return string.Empty;
		}

		// Text before the first ':' is the expected inflated size and the rest is Base64. Without
		// a ':' after index zero, the whole string is treated as Base64 and its own length is used
		// as the size; a non-numeric prefix makes int.Parse throw.
		int		separator	= messages.IndexOf(':');
		int		dataSize;
		string	body;

		if (separator > 0)
		{
			dataSize	= int.Parse(messages.Substring(0, separator));
			body		= messages.Substring(separator + 1, messages.Length - separator - 1);
		}
		else
		{
			dataSize	= messages.Length;
			body		= messages;
		}

		byte[]	compressed	= System.Convert.FromBase64String(body);
		// The buffer holds one byte more than the expected size, and the final character of the
		// decoded string is cut off. For "hello" with size 5, the 6-byte buffer decodes to "hello"
		// plus a zero character, and "hello" is returned.
		byte[]	inflated	= new byte[dataSize + 1];
		int		readSize	= PluginInterface.GZInflate(inflated, compressed, compressed.Length, true);

		// A size mismatch is only logged and decoding carries on; only a read size of zero returns
		// an empty string.
		if (readSize != dataSize)
		{
			Debug.LogError("DataStream:There is a discrepancy in the data size.[ read:{0}, dataSize:{1} ]", readSize, dataSize);
		}

		if (readSize == 0)
		{
			return string.Empty;
		}

		string	text	= System.Text.Encoding.UTF8.GetString(inflated);
		return text.Substring(0, text.Length - 1);
	}



	/// <summary>
	/// 受信したお知らせをキャッシュへ設定.
	/// </summary>
	/// <param name="newsNum">お知らせ件数</param>
	/// <param name="newsList">お知らせ一覧</param>
	/// <returns>true:設定した</returns>
	protected virtual bool SetNewsInfo(int newsNum, GetNewsResult[] newsList)
	{
		SystemData.StateInfo						state	= SystemData.State;
		SystemMenuNewInfoDataCache.NewInfoCache		cache	= new SystemMenuNewInfoDataCache.NewInfoCache();

		// A zero or negative count, an empty list, or a count that disagrees with the list length
		// leaves the cache and state untouched and returns false.
		if (newsNum <= 0 || newsList == null || newsList.Length <= 0 || newsNum != newsList.Length)
		{
			return false;
		}

		cache._newsNum		= newsList.Length;
		cache._newsIds		= string.Empty;
		cache._newsLog		= string.Empty;
		cache._newsId		= new string[newsList.Length];
		cache._title		= new string[newsList.Length];
		cache._message		= new string[newsList.Length];
		cache._url			= new string[newsList.Length];
		cache._order		= new int[newsList.Length];
		cache._endDate		= new ObneRix.DateTime[newsList.Length];

		// Only items whose end date has not passed fill their slot; the other slots stay null or
		// zero. Accepted IDs are joined with '*', so IDs 10, 11 and 12 with 11 expired give
		// "10*12" and a null slot at index 1. True is returned even when every item has expired.
		for (int i = 0; i < newsList.Length; i++)
		{
			if (newsList[i].endDate != null)
			{
				System.DateTime	now		= ObneRix.DateTime.AdjustUtcNow;
				System.DateTime	endDate	= newsList[i].endDate.Parse();

				// 期限内のお知らせのみ設定
				if (now <= endDate)
				{
					if (cache._newsIds != string.Empty)
					{
						cache._newsIds	+= "*";
					}
					cache._newsIds		+= newsList[i].newsId;
					cache._newsId[i]	= newsList[i].newsId;
					cache._title[i]		= newsList[i].title;
					cache._message[i]	= Decode(newsList[i].message);
					cache._url[i]		= newsList[i].url;
					cache._order[i]		= newsList[i].order;
					cache._endDate[i]	= newsList[i].endDate;
				}
			}
		}

		cache._newsLog	= CreateNewsMessage(cache._title, cache._message);
		SystemMenuNewInfoDataCache.newInfoCache	= cache;

		// The previous read IDs are captured before they are replaced, so CheckNewNews can compare
		// the new list against them.
		string	oldIds			= state._newsIds;
		state._newsIds			= cache._newsIds;
		state._newInformation	= CheckNewNews(cache._newsIds, oldIds);
		SystemData.State		= state;

		return true;
	}



	/// <summary>
	/// 未読のお知らせがあるか.
	/// </summary>
	/// <param name="newIds">最新のお知らせID一覧</param>
	/// <param name="oldIds">既読のお知らせID一覧</param>
	/// <returns>true:未読あり</returns>
	protected bool CheckNewNews(string newIds, string oldIds)
	{
		char						separator	= '*';
		// Both ID strings are parsed by CommonUtility with '*' as the separator, and only the keys
		// of the results are compared.
		Dictionary<string, string>	newDic		= CommonUtility.decodeGeneralStrOptionParam(newIds, separator, '=');
		Dictionary<string, string>	oldDic		= CommonUtility.decodeGeneralStrOptionParam(oldIds, separator, '=');

		// Unread news exists when the new list has more entries or holds any key the old list
		// lacks. New keys {1, 2, 3} against old {1, 2} give true; new {1} against old {1, 2} gives
		// false.
		if (newDic.Count > oldDic.Count)
		{
			return true;
		}

		foreach (string key in newDic.Keys)
		{
			if (oldDic.ContainsKey(key) == false)
			{
				return true;
			}
		}

		return false;
	}
}
