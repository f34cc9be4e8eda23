/*
 * Fetches campaign data from the server, one request kind at a time, for each kind whose bit is
 * set in Param. UpdateScene calls request for the current kind, which either skips to the next
 * kind or posts that kind's API and waits. commonDelegate then runs the kind's parser on success
 * and advances. After the last kind the scene exits with code 0; a network failure hands control
 * to NetworkErrorHandler, and a cancel there changes to the Boot scene.
 */
using System.Collections.Generic;
using ObneRix.DataStream.ServerData.Shop;
using UnityEngine;

using PairString = System.Collections.Generic.KeyValuePair<string, string>;

public class GetCampaign : SceneBase
{
	public class Param
	{
		public Param(params Request[] kinds)
		{
			getFlag = 0;
			foreach (var kind in kinds)
			{
				AddRequest(kind);
			}
		}
		public int Flag
		{
			get { return getFlag; }
		}
		public void AddRequest(Request kind)
		{
			// Each kind sets bit (kind & 31), so ShopSaleInfo_e (0) sets the value 1.
			getFlag |= (1 << ((int)kind & 31));
		}
		public void SubRequest(Request kind)
		{
			getFlag &= ~(1 << ((int)kind & 31));
		}

		private int getFlag;
	}

	/// @brief 取得するキャンペーン情報
	public enum Request {
		ShopSaleInfo_e = 0,					///< Shop情報(セール)
	};

	// API成功時にresultを解釈して処理するメソッド
	private delegate bool ApiCallback(ServerAccess.Result result);

	//シーケンス
	private Phase phase;


	/// サーバAPI実行スクリプト
	private PacketBase serverApi;
	private ApiCallback apiCallback;	// API成功時にresultを解釈して処理するメソッド

	// 取り扱い予定の情報要求フラグ
	private int getFlag;
	// 取り扱い予定の情報要求種類
	private int reqKind;
	/// <summary>
	/// Number of Request values; reqKind runs from 0 up to this, so with one kind a single step
	/// reaches exit_e.
	/// </summary>
	private int maxFlagNum;

	// 処理フェイズ
	private enum Phase
	{
		request_e,
		wait_e,
		exit_e,
	};

	
	//通常処理
	//! awake
	protected override void AwakeScene()
	{
		//サーバー通信用スクリプト取得
		serverApi = gameObject.AddComponent<PacketBase>();
		serverApi.DelegateResult = new PacketBase.DelegateWithResult(commonDelegate);
	}

	//! start
	protected override void StartScene()
	{
		Param param = this.getIO<Param>();
		// Without Param the scene exits on the next update; otherwise phase keeps its default
		// request_e and kind 0 is handled first.
		if (param == null)
		{
			Debug.LogError("GetCampaign:Invalid argument (need Param)");
			phase = Phase.exit_e;	// error
			return;
		}
		getFlag = param.Flag;
		maxFlagNum = System.Enum.GetValues(typeof(Request)).Length;
		Debug.Log("GetCampaign: getFlag {0}", getFlag);
	}
	
	//! update main
	protected override void UpdateScene()
	{
		switch (phase)
		{
		case Phase.request_e:	// 要求
			request();
			break;
		case Phase.wait_e:	// 通信待ち
			break;
		case Phase.exit_e:    //成功
			sceneExit(new EndResult(0));
			break;
		}
	}
	
	
	//! @brief シーン廃棄の処理を記述する。
	protected override void DestroyScene()
	{
		// 処理はなし
	}
	
	
	//! 通信後処理（ショップ情報(セール)取得成功時にコール)
	private bool getShopSaleInfo(ServerAccess.Result result)
	{
		ShopSaleInfo.SetSaleInfo(
			serverApi.Server.JsonDecode<ShopInfo>(result.result_data).saleInfo);
		return true;
	}

	// 次の情報要求へ
	private void nextKind()
	{
		++reqKind;

		// 次の種類がない場合は終了する
		phase = (reqKind == maxFlagNum)? Phase.exit_e : Phase.request_e;
	}

	private void request()
	{
		// A kind that was not requested is skipped; with a zero flag every kind is skipped and the
		// scene exits.
		if ((getFlag & (1 << reqKind)) == 0)
		{
			nextKind();
			return;
		}

		switch ((Request)reqKind)
		{
		// ショップ情報(セール)
		case Request.ShopSaleInfo_e:
			{
				callGetApi("GetShopSaleInfo", getShopSaleInfo,
					makeParam("provider_id", ObneRix.Constant.appProviderId));
				break;
			}
		default:
			break;
		}
	}
	
	//サーバーへのGET通信用ルーチン
	//@param apiName: API名称(API_URLに連結してリクエストする文字列)
	//@param method:  成功/対処可能な失敗時にコールされるデリゲート
	//@param args:    リクエストに必要な引数
	private void callGetApi(string apiName, ApiCallback method, params PairString[] args)
	{
		apiCallback = method;
		serverApi.DelegateResult = new PacketBase.DelegateWithResult(commonDelegate);
		serverApi.InitPacket();
		if (args != null){
			foreach (PairString parm in args){
				serverApi.SetParam(parm.Key, parm.Value);
			}
		}
		serverApi.post(apiName, false, false);
		
		//通信待ち
		phase = Phase.wait_e;
	}

	//!	通信制御
	private void commonDelegate(PacketBase.Result resultCode, ServerAccess.Result result)
	{
		switch (resultCode)
		{
		// 成功
		case PacketBase.Result.success_e:
			// If the parser returns false, phase stays wait_e and no further kind is requested.
			if (apiCallback(result))
			{
				nextKind();
			}
			break;

		// 通信等の失敗
		default:
			// 通信エラーハンドラを呼んで終了する
			entrySubScene<NetworkErrorHandler>(serverApi);
			break;
		}
	}

	//! サブシーン終了時の処理を記述する。
	//  本シーン中では、サーバAPI通信中などに処理を中止してリセット(タイトルサーバ接続)に戻る場合があるため、
	//  適切なタイミングでスマホの状況をチェックし、既にリセット(タイトルサーバ接続)に戻っていたら本シーンを終了する
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		System.Type type = endScene.GetType();
		int r = result.EndCode;
		if (type == typeof(NetworkErrorHandler))
		{
			// Only a cancel is acted on here; other end codes leave this scene in wait_e.
			if (r == (int)NetworkErrorHandler.EndCode.Cancel_e) // resetにならなかった場合は直接シーンに戻る。
			{
				sceneChange("Boot");
			}
		}
	}

	//----------------------------------------------------

	// PairStringを簡易に作る
	private PairString makeParam(string key, int value)
	{
		return makeParam(key, value.ToString());
	}

	// PairStringを簡易に作る
	private PairString makeParam(string key, string value)
	{
		return new PairString(key, value);
	}
};
