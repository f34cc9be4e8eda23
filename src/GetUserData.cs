/*
 * Fetches a chosen set of user data kinds from the server one at a time, in Request enum order,
 * and stores each in its game-side holder. A Param bit mask picks the kinds, and every kind is
 * fetched when no Param is given. UpdateScene drives the phases: request posts the current kind or
 * skips it, commonDelegate runs that kind's callback on success and advances through nextKind, and
 * the scene exits with 0 after the last kind. Network failures open NetworkErrorHandler, and its
 * end code -1 sends the game to the Boot scene.
 */
using UnityEngine;

/// <summary>
/// ユーザデータ取得処理
/// </summary>
public class GetUserData : SceneBase
{
	/// <summary>
	/// データ取得フラグ.
	/// </summary>
	public class Param
	{
		private int getFlag;

		/// <summary>
		/// Each kind sets bit (int)k &amp; 0x1F, which keeps the shift within 0 to 31.
		/// FriendTopData_e, value 3, sets 8, and repeated kinds set the same bit only once.
		/// </summary>
		public Param(params Request[] kind)
		{
			this.getFlag = 0;

			foreach(Request k in kind)
			{
				this.getFlag |= (1 << ((int)k & 0x1F));
			}
		}

		/// <summary>
		/// An empty Param has no bits set, so every kind is skipped and the scene exits without any
		/// request.
		/// </summary>
		public Param()
		{
			this.getFlag = 0;
		}

		/// <summary>
		/// フラグ一覧を読む.
		/// </summary>
		public int Flag
		{
			get { return this.getFlag; }
		}

		/// <summary>
		/// データ取得フラグ追加.
		/// </summary>
		/// <param name="kind">フラグ</param>
		public void AddRequest(Request kind)
		{
			this.getFlag |= (1 << ((int)kind & 0x1F));
		}

		/// <summary>
		/// データ取得フラグ削除.
		/// </summary>
		/// <param name="kind">フラグ</param>
		public void SubRequest(Request kind)
		{
			// Clears the kind's bit; clearing a bit that is not set changes nothing.
			this.getFlag &= ~(1 << ((int)kind & 0x1F));
		}
	};



	/// <summary>
	/// 進行段階.
	/// </summary>
	private enum Phase
	{
		/// <summary>
		/// request_e is the first member, so a new scene begins by handling the first kind.
		/// </summary>
		request_e,		// 要求送信.
		wait_e,			// 要求完了待ち.
		exit_e			// 終了.
	};

	/// <summary>
	/// 要求種別.
	/// </summary>
	public enum Request
	{
		UserData_e,				// 配信基礎データ.
		UserMonsterData_e,		// 配信モンスターリスト.
		UserQuestData_e,		// クエストリスト.
		FriendTopData_e,		// フレンド情報.
		MonsterLibraryData_e,	// モンスター図鑑.
		AchievementData_e,		// 実績.
	};

	/// <summary>
	/// コールバック.
	/// </summary>
	/// <returns>true:取得成功、false:取得失敗</returns>
	delegate bool ApiCallback(ServerAccess.Result result);



	/// <summary>
	/// データ
	/// </summary>
	private Phase						phase;
	/// <summary>
	/// Starts at UserData_e, value 0, and only moves forward through nextKind.
	/// </summary>
	private Request						reqKind;
	private PacketBase					serverApi;
	/// <summary>
	/// Handler for the reply to the current request, set by callGetApi before each post.
	/// </summary>
	private ApiCallback					apiCallback;
	/// <summary>
	/// Number of Request members, six here; reqKind reaching this value means every kind is done.
	/// </summary>
	private int							maxKind;
	private int							getFlag;





	/// <summary>
	/// 初期化.
	/// </summary>
	protected override void AwakeScene()
	{
		// サーバーアクセス処理を生成.
		this.serverApi = gameObject.AddComponent<PacketBase>();
		this.serverApi.DelegateResult = new PacketBase.DelegateWithResult(this.commonDelegate);
		this.maxKind = System.Enum.GetValues(typeof(Request)).Length;
	}



	/// <summary>
	/// 開始.
	/// </summary>
	protected override void StartScene()
	{
		GetUserData.Param	param	= this.getIO<GetUserData.Param>();

		if(param == null)
		{
			// With no Param, every kind is selected: for six kinds the mask is (1 << 6) - 1 = 63,
			// covering bits 0 to 5.
			this.getFlag = (1 << this.maxKind) - 1;
		}
		else
		{
			this.getFlag = param.Flag;
		}

		Debug.Log("GetUserData: getFlag {0}", this.getFlag);
	}



	/// <summary>
	/// 更新.
	/// </summary>
	protected override void UpdateScene()
	{
		switch (this.phase)
		{
		case Phase.request_e:	// 要求送信.
			// request either posts one API call and moves to wait_e, or skips an unselected kind,
			// so each skipped kind takes one update.
			this.request();
			break;

		case Phase.wait_e:		// 要求完了待ち.
			break;

		case Phase.exit_e:		// 終了.
			sceneExit(new EndResult(0));
			break;
		}
	}

	

	/// <summary>
	/// リソース破棄.
	/// </summary>
	protected override void DestroyScene()
	{
	}


	
	/// <summary>
	/// ユーザデータ取得.
	/// </summary>
	private bool getUserDataResult(ServerAccess.Result result)
	{

		// 受信データから配信基礎データをセット.
		UserData.InitData(result.result_data, result.session_key);
		TeamTotalPower.InitTotalPower(UserData.TeamTotalPower);

		// A missing nickname stops the whole sequence. The phase goes to exit, and the false
		// return keeps commonDelegate from advancing, so later kinds are not fetched.
		if (UserData.info.nickname == null)
		{
			this.phase = Phase.exit_e;
			return false;
		}

		return true;
	}



	/// <summary>
	/// ユーザモンスターデータ取得.
	/// </summary>
	private bool getUserMonsterDataResult(ServerAccess.Result result)
	{
		// GetUserMonster.
		UserMonsterData.List list = this.serverApi.Server.JsonDecode<UserMonsterData.List>(result.result_data);

		// 受信データから配信モンスターリストをセット.
		UserMonsterData.SetMonsterData(list, result.session_key, true);
		return true;
	}



	/// <summary>
	/// クエストデータ取得.
	/// </summary>
	private bool getUserQuestDataResult(ServerAccess.Result result)
	{
		// GetUserQuest.
		UserQuestData.List list = this.serverApi.Server.JsonDecode<UserQuestData.List>(result.result_data);

		// 受信データからクエストリストをセット.
		UserQuestData.SetQuestData(list);
		return true;
	}



	/// <summary>
	/// フレンドTopデータ取得.
	/// </summary>
	private bool getFriendTopDataResult(ServerAccess.Result result)
	{
		// GetFriendTopData.
		FriendData.TopData	top	= this.serverApi.Server.JsonDecode<FriendData.TopData>(result.result_data);

		// 受信データからフレンド情報をセット.
		FriendData.SetFriendTop(top);
		return true;
	}



	/// <summary>
	/// モンスター図鑑データ取得.
	/// </summary>
	private bool getMonsterLibraryDataResult(ServerAccess.Result result)
	{
		// 再取得時は、取得時に通知が立っていたかどうかをクリア
		MonsterLibraryDiscoveryFlagLocal.setReacquisitionServer(false);

		UserMonsterData.Library	list	= this.serverApi.Server.JsonDecode<UserMonsterData.Library>(result.result_data);

		// A null achievementMonsterList skips storing. An exception while storing is logged and
		// Debug.Break is called, yet the method still returns true and the sequence continues.
		if (list.achievementMonsterList != null)
		{
			try
			{
				// 受信データからモンスター図鑑情報をセット.
				UserMonsterData.SetMonsterLibraryFromServer(list);
			}
			catch (System.Exception e)
			{
				Debug.Log("モンスター図鑑の取得に失敗しました。\"" + e.Message + "\"");
				Debug.Break();
			}
		}

		return true;
	}



	/// <summary>
	/// 実績データ取得.
	/// </summary>
	private bool getAchievementDataResult(ServerAccess.Result result)
	{
		// GetAchievementMissionData.
		AchievementData.List	list	= this.serverApi.Server.JsonDecode<AchievementData.List>(result.result_data);

		// 受信データから実績情報をセット.
		AchievementData.SetAchievementMissionData(list);
		return true;
	}



	/// <summary>
	/// 次の要求に進む.
	/// </summary>
	private void nextKind()
	{
		// 次のデータを要求するために判定種別を進める.
		this.reqKind = (Request)(this.reqKind + 1);
		// Depends on Request values running from 0 without gaps; after AchievementData_e, value 5,
		// reqKind becomes 6 and the scene moves to exit.
		this.phase = (int)this.reqKind == this.maxKind ? Phase.exit_e : Phase.request_e;
	}



	/// <summary>
	/// サーバーアクセス.
	/// </summary>
	private void request()
	{
		// An unselected kind advances without a server call.
		if ((this.getFlag & (1 << (int)this.reqKind)) == 0)
		{
			this.nextKind();
			return;
		}
		
		switch (this.reqKind)
		{
		case Request.UserData_e:
			// データ取得リクエストAPI.
			this.callGetApi(UserData.apiName, this.getUserDataResult);
			break;
		
		case Request.UserMonsterData_e:
			// モンスター配信リストのデータ取得リクエストAPI.
			this.callGetApi(UserMonsterData.apiName, this.getUserMonsterDataResult);
			break;

		case Request.UserQuestData_e:
			// クエストリストのデータ取得リクエストAPI.
			this.callGetApi("GetQuestData", this.getUserQuestDataResult);
			break;

		case Request.FriendTopData_e:
			// フレンド情報取得リクエストAPI.
			this.callGetApi("GetFriendTopData", this.getFriendTopDataResult);
			break;

		case Request.MonsterLibraryData_e:
			// モンスター図鑑情報取得リクエストAPI.
			this.callGetApi(UserMonsterData.apiNameAchievementMonsterData, this.getMonsterLibraryDataResult);
			break;

		case Request.AchievementData_e:
			// 実績リストのデータ取得リクエストAPI.
			this.callGetApi("GetAchievementMissionData", this.getAchievementDataResult);
			break;
		}
	}



	/// <summary>
	/// アクセスAPI.
	/// </summary>
	/// <param name="apiName">API名</param>
	private void callGetApi(string apiName, ApiCallback method)
	{
		// delegate
		this.apiCallback = method;

		// アクセス処理を生成.
		this.serverApi.DelegateResult = new PacketBase.DelegateWithResult(this.commonDelegate);

		// api.
		this.serverApi.InitPacket();
		// The phase waits until commonDelegate handles the reply, so UpdateScene posts no further
		// request in the meantime.
		this.serverApi.post(apiName);

		this.phase = Phase.wait_e;
	}



	/// <summary>
	/// 取得情報のAPI共通レスポンス.
	/// </summary>
	/// <param name="resultCode">処理結果</param>
	/// <param name="result">取得データ</param>
	private void commonDelegate(PacketBase.Result resultCode, ServerAccess.Result result)
	{
		// On failure the phase stays wait_e, so nothing more is requested while the error handler
		// runs.
		switch (resultCode)
		{
		case PacketBase.Result.success_e:	// 正常受信.

			// 取得処理が成功した場合、次の要求に進む.
			if(this.apiCallback(result) == true)
			{
				this.nextKind();
			}

			break;

		default:
			// 例外処理.
			this.entrySubScene<NetworkErrorHandler>(this.serverApi);
			break;
		}
	}



	/// <summary>
	/// 子シーン終了コール.
	/// </summary>
	/// <param name="endScene">終了したシーンオブジェクト</param>
	/// <param name="result">終了結果</param>
	protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
	{
		System.Type endSceneType = endScene.GetType();	// 終了したシーンのタイプ検索用

		if (endSceneType == typeof(NetworkErrorHandler))
		{
			switch (result.EndCode)
			{
			// End code -1 moves to the Boot scene and resets NetworkErrorHandler.isBattle; this
			// method handles no other code.
			case -1:		// Bootへ飛ぶ.
				this.sceneChange("Boot", true);
				NetworkErrorHandler.isBattle = false;
				break;
			}
		}
	}
}
