/*
 * Sends the key/value pairs from the SetParam IO to the "DebugSetUserData" server API. The
 * account's gameuser_id goes first, followed by one paramN entry per pair. On response it decodes
 * any returned user info, applies stamina locally, and ends the scene.
 */
using UnityEngine;
using System.Collections.Generic;

public class DebugSetUserData : SceneBase {
	//通信クラス
	private ServerApi serverApi = null;


	public class SetParam
	{
		private	List<KeyValuePair<string, uint>>	param = new List<KeyValuePair<string, uint>>();

		public	void AddParam( string key, uint value)
		{
			KeyValuePair<string, uint>	pair = new KeyValuePair<string, uint>( key, value);
			param.Add( pair);
		}

		public	KeyValuePair<string, uint>[]	GetParam()
		{
			return param.ToArray();
		}
	}



	protected override void AwakeScene()
	{
		//API接続
		serverApi	= gameObject.AddComponent< ServerApi>();
		serverApi.Callback	= this.setUserDataDelegate;
	}


	protected override void StartScene()
	{
		//パラメータ取得
		KeyValuePair<string, uint>[] param	= getIO< DebugSetUserData.SetParam>().GetParam();

		//サーバーへ送るパラメーター作成
		KeyValuePair<string, string>[] send_param = new KeyValuePair<string, string>[ param.Length + 1];

		//アカウント
		SystemData.AccountInfo	account_info	= SystemData.Account;
		int set_param_no	= 1;
		// Slot 0 is reserved for the account ID, so added pairs start at param1.
		send_param[ 0]	= new KeyValuePair<string, string>( "gameuser_id", account_info.gameuser_id);

		//追加パラメータ
		foreach( KeyValuePair<string, uint> p in param)
		{
			// Each pair is sent as "key@value". For example the pairs ("coin", 500) and ("level",
			// 10) become param1 = "coin@500" and param2 = "level@10".
			send_param[ set_param_no]	= new KeyValuePair<string, string>( "param" + set_param_no.ToString(), p.Key + "@" + p.Value.ToString());
			set_param_no ++;
		}

		//API送信
		serverApi.post<ServerAccess.Result>("DebugSetUserData", send_param, false, ServerApi.Protocol.Plain_e);
	}

	protected override void UpdateScene()
	{
	}

	//サーバーデータ送信データ
	private void setUserDataDelegate(ServerAccess.Result responce)
	{
		Debug.Log( responce.result_data);

		// ユーザ情報の更新(なぜかサーバーからUserData.Info状態に帰ってきていないので、再度JsonDecode(gotQuestTopResult4やHomeMainPageの値取得参考)
		if( !responce.result_data.Equals( "[]"))
		{
			UserData.Info info = serverApi.JsonDecode<UserData.Info>( responce.result_data);
			// A stamina of 0 is treated as no value, so local stamina is left alone.
			if( info.nowStamina != 0)
			{
				//スタミナはリアルタイムで回復するパラメータのためAPIでは更新できず特別処理を行う
				UserData.NowStamina				= info.nowStamina;	//自然回復分を無視して代入しているため、最終更新日時は常に進めていく
				UserData.RefreshLastUpdateStaminaDate();
			}
		}

		sceneExit(new SceneBase.EndResult(0));
	}
}
