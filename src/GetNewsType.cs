/// <summary>
/// メニュー別お知らせ取得処理
/// </summary>
public class GetNewsType : GetNews
{
	/// <summary>
	/// シーン開始.
	/// </summary>
	protected override void StartScene()
	{
		// Enters the waiting state that getNewsDelegate leaves with sceneExitServerAccess.
		sceneEnterServerAccess();

		GetNews.SceneParam	param	= getIO<GetNews.SceneParam>();

		packet.InitPacket();
		// With a SceneParam, the menu comes from it and type_flag is that menu's single bit, so a
		// menu value of 3 sends 8. Without one, menuId keeps its current value and no type_flag is
		// sent.
		if (param != null)
		{
			menuId	= param.type;
			packet.SetParam("type_flag", 1u << (int)menuId);
		}

		string	newsIds;

		// キャッシュが残っている場合のみ既読のお知らせIDを送る
		if (SystemMenuNewInfoDataCache.LoadDataFileExists(menuId))
		{
			// Read IDs come from the menu-specific state field that GetNewsIds picks for menuId.
			newsIds	= GetNewsIds(menuId);
		}
		else
		{
			newsIds	= string.Empty;
		}

		// news_ids is added after the menu is resolved because both the cache check and the ID
		// lookup depend on menuId.
		packet.SetParam("news_ids", newsIds);
		packet.post("GetNews");
	}



	/// <summary>
	/// お知らせ取得レスポンス.
	/// </summary>
	/// <param name="resultCode">結果コード</param>
	/// <param name="result_data">取得データ</param>
	protected override void getNewsDelegate(PacketBase.Result resultCode, string result_data)
	{
		sceneExitServerAccess();

		switch (resultCode)
		{
		case PacketBase.Result.success_e:	// 正常受信.
			{
				// Same flow as the base handler; success data goes to this class's SetNewsInfo
				// override, which stores the cache under the menu.
				GetNews.GetNewsResultEx	newsResult	= packet.Server.JsonDecode<GetNews.GetNewsResultEx>(result_data);
				bool					isSet		= false;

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
				// The server has no news for this menu, so an empty cache keeps the menu's
				// previous read IDs. SetStateInfo then writes the same IDs back, so for the
				// default menu CheckNewNews compares equal lists and the unread flag becomes
				// false.
				SystemMenuNewInfoDataCache.NewInfoCache	cache	= new SystemMenuNewInfoDataCache.NewInfoCache();

				cache._newsNum		= 0;
				cache._newsIds		= GetNewsIds(menuId);
				cache._newsLog		= string.Empty;
				cache._newsId		= null;
				cache._title		= null;
				cache._message		= null;
				cache._url			= null;
				cache._order		= null;
				cache._endDate		= null;

				SystemMenuNewInfoDataCache.setNewInfoCache(cache, (int)menuId);
				SetStateInfo(cache);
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
	/// 受信したお知らせをメニュー別キャッシュへ設定.
	/// </summary>
	/// <param name="newsNum">お知らせ件数</param>
	/// <param name="newsList">お知らせ一覧</param>
	/// <returns>true:設定した</returns>
	protected override bool SetNewsInfo(int newsNum, GetNews.GetNewsResult[] newsList)
	{
		SystemMenuNewInfoDataCache.NewInfoCache	cache	= new SystemMenuNewInfoDataCache.NewInfoCache();

		// Same validation as the base: an empty or mismatched list returns false and stores
		// nothing.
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

		// Unexpired items fill their slots and are joined into '*'-separated IDs, as in
		// GetNews.SetNewsInfo.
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
					cache._message[i]	= GetNews.Decode(newsList[i].message);
					cache._endDate[i]	= newsList[i].endDate;
				}
			}
		}

		cache._newsLog	= GetNews.CreateNewsMessage(cache._title, cache._message);
		// The cache is stored under this scene's menu index, and the IDs are saved to that menu's
		// state field.
		SystemMenuNewInfoDataCache.setNewInfoCache(cache, (int)menuId);
		SetStateInfo(cache);

		return true;
	}



	/// <summary>
	/// メニュー別の既読お知らせIDを保存.
	/// </summary>
	/// <param name="newInfoCache">お知らせキャッシュ</param>
	private void SetStateInfo(SystemMenuNewInfoDataCache.NewInfoCache newInfoCache)
	{
		// A null cache leaves the state untouched.
		if (newInfoCache == null)
		{
			return;
		}

		SystemData.StateInfo	state	= SystemData.State;
		string					oldIds	= string.Empty;

		// Each listed menu replaces only its own read-ID field. Only the default branch, used for
		// any other menu value, updates _newsIds and recomputes _newInformation with CheckNewNews.
		switch (menuId)
		{
		case SystemMenuNewInfoDataCache.NewsMenuId.StoryQuest_e:
			oldIds					= state._newsStoryIds;
			state._newsStoryIds		= newInfoCache._newsIds;
			break;

		case SystemMenuNewInfoDataCache.NewsMenuId.SpecialQuest_e:
			oldIds					= state._newsSpecialIds;
			state._newsSpecialIds	= newInfoCache._newsIds;
			break;

		case SystemMenuNewInfoDataCache.NewsMenuId.Monster_e:
			oldIds					= state._newsMonsterIds;
			state._newsMonsterIds	= newInfoCache._newsIds;
			break;

		case SystemMenuNewInfoDataCache.NewsMenuId.Gacha_e:
			oldIds					= state._newsGachaIds;
			state._newsGachaIds		= newInfoCache._newsIds;
			break;

		case SystemMenuNewInfoDataCache.NewsMenuId.Friend_e:
			oldIds					= state._newsFriendIds;
			state._newsFriendIds	= newInfoCache._newsIds;
			break;

		case SystemMenuNewInfoDataCache.NewsMenuId.Shop_e:
			oldIds					= state._newsShopIds;
			state._newsShopIds		= newInfoCache._newsIds;
			break;

		case SystemMenuNewInfoDataCache.NewsMenuId.System_e:
			oldIds					= state._newsSystemIds;
			state._newsSystemIds	= newInfoCache._newsIds;
			break;

		default:
			oldIds					= state._newsIds;
			state._newsIds			= newInfoCache._newsIds;
			state._newInformation	= CheckNewNews(state._newsIds, oldIds);
			break;
		}

		// The changed state is written back through the SystemData.State setter.
		SystemData.State	= state;
	}



	/// <summary>
	/// メニュー別の既読お知らせIDを取得.
	/// </summary>
	/// <param name="menu">メニュー種別</param>
	/// <returns>既読お知らせID一覧</returns>
	private string GetNewsIds(SystemMenuNewInfoDataCache.NewsMenuId menu)
	{
		SystemData.StateInfo	state	= SystemData.State;
		string					newsIds	= string.Empty;

		// Uses the same menu-to-field mapping as SetStateInfo, so IDs read before a request come
		// from the field written after it; unmatched menus fall back to _newsIds.
		switch (menu)
		{
		case SystemMenuNewInfoDataCache.NewsMenuId.StoryQuest_e:
			newsIds	= state._newsStoryIds;
			break;

		case SystemMenuNewInfoDataCache.NewsMenuId.SpecialQuest_e:
			newsIds	= state._newsSpecialIds;
			break;

		case SystemMenuNewInfoDataCache.NewsMenuId.Monster_e:
			newsIds	= state._newsMonsterIds;
			break;

		case SystemMenuNewInfoDataCache.NewsMenuId.Gacha_e:
			newsIds	= state._newsGachaIds;
			break;

		case SystemMenuNewInfoDataCache.NewsMenuId.Friend_e:
			newsIds	= state._newsFriendIds;
			break;

		case SystemMenuNewInfoDataCache.NewsMenuId.Shop_e:
			newsIds	= state._newsShopIds;
			break;

		case SystemMenuNewInfoDataCache.NewsMenuId.System_e:
			newsIds	= state._newsSystemIds;
			break;

		default:
			newsIds	= state._newsIds;
			break;
		}

		return newsIds;
	}
}
