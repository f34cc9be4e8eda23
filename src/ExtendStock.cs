/*
 * Extends the player's monster stock through two server calls on one shared PacketBase. AwakeScene
 * requests the cost for extendNum, and its response stores the cost and limit, then moves to
 * CreateDialog_e. UpdateScene drives each phase per frame: it opens a confirm or shortage dialog,
 * posts the purchase on confirm, and shows the result dialog after success. Shortage paths exit
 * with END_RESULT_TO_BUY_MINO, and unexpected results hand off to a NetworkErrorHandler sub-scene.
 * The main menu is disabled at start and re-enabled on the exit paths.
 */
using UnityEngine;
using System;
using ObneRix;

// モンスターストック拡張シーン
public class ExtendStock : SceneBase
{
	#region 定義
	// リソース画面結果
	private enum Result
	{
		/// <summary>
		/// Values index _resultDialogKey through showDialog, so the order here must match that
		/// array entry for entry.
		/// </summary>
		none_e = 0,
		success_e,					// 成功
		unknown_error_e,			// 謎のエラー
		time_out_e,					// タイムアウトエラー
		invalid_state_e,			// 現在のステートでは実行できないコマンド
		invalid_param_e,			// パラメーター異常
		invalid_session_key_e,		// 不正のセッションキーです
		invalid_version_e,			// 不正なバージョンです
		network_error_e,			// 通信エラー
		need_paidpoint_e,			// 足りないパームポイント
	};

	private enum Phase
	{
		/// <summary>
		/// UpdateScene acts only in the creating, extending, result, exit and title phases; the
		/// rest wait for dialog or server callbacks.
		/// </summary>
		Init_e = 0,					// 初期化
		CreateDialog_e,				// 確認ダイアログ作成
		WaitInput_e,				// 入力待ち
		ExtendMaxMonster_e,			// モンスターストック拡張
		WaitExtendMaxMonster_e,		// モンスターストック拡張通信待ち
		Result_e,					// 結果表示
		Exit_e,						// 終了
		ToTitle_e,					// タイトルへ戻る
		ToTitleWait_e,				// タイトルへ戻るまで待ち
	};

	private const uint		EXTEND_NUM = 5;
	/// <summary>
	/// End code that sends the caller to the crystal purchase flow.
	/// </summary>
	private const int		END_RESULT_TO_BUY_MINO = 9;
	private const string	API_NAME_GET_COST = "GetExtensionMaxMonsterPaidCost";
	private const string	API_NAME_BUY_EXTENSION = "BuyExtensionMaxMonster";
	#endregion


	#region 変数
	private PacketBase		packet;					// 通信用ワーク
	private Phase			phase;					// シーンフェイズ
	private uint			monsterLimit;			// モンスターストック上限
	private uint			extendCost;				// モンスターストック拡張費用
	private UserStatus		userStatus;				// ユーザーステータス
	private DialogBase		dialog;
	private ExtendMaxMonsterResult				result;		// 拡張結果
	private GetExtendMaxMonsterPaidCostResult	costResult;	// 拡張費用取得結果
	/// <summary>
	/// Starts at 5 and is lowered to the remaining room when the stock is near monsterLimit.
	/// </summary>
	private uint			extendNum = 5;			// モンスターストック拡張数

	private static readonly string[] _resultDialogKey = new string[]{
		string.Empty,
		"bought",				// クリスタル購入完了（Success）
		"errCallSupport",		// プラットフォームエラーなど(未定義エラー)
		"networkTimeOutCancelRetry",	// タイムアウトしたとき
		"errMesUnknownBack",	// エラー（できません系）
		"errMesUnknownBack",	// エラー（でできません系）
		"errLinkDeadPrevBtn",	// 決められた日付になるまでは使用できません
		"updateToTitle",		// バージョンが古いです
		"waitMinute",			// アカウントロックでリトライを待たださるとき
		"errShortageMino",		// クリスタルが足りません
	};

	[Serializable]
	private class GetExtendMaxMonsterPaidCostResult
	{
		public uint		paidCost;		// 拡張費用
		public uint		limitMaxMonster; // モンスター上限
	}

	[Serializable]
	private class ExtendMaxMonsterResult
	{
		public uint		maxMonster;		// モンスターストック上限
		public uint		paidPoint;		// クリスタル数
		public uint		extensionCount; // 拡張数
		public uint		paidCost;		// 消費クリスタル数
		public uint		limitMaxMonster;// モンスター上限
	}
	#endregion


	#region 外部実装
	protected override void AwakeScene()
	{
		// PacketBaseクラスの設定
		this.packet = this.gameObject.AddComponent<PacketBase>();

		// ２回め以降は、サーバからの応答で変更するため、１回のみでいい
		GetExtendMaxMonsterPaidCost(extendNum);

		// The status object is looked up by name and stays null when absent.
		GameObject	__go = GameObject.Find("status");
		if (__go != null)
		{
			userStatus = __go.GetComponent<UserStatus>();
		}

		phase = Phase.Init_e;

		return;
	}

	protected override void StartScene()
	{
		this.mainMenuEnabled(false);
		// シーン開始直後に呼ばれる
	}

	protected override void UpdateScene()
	{
		switch (phase)
		{
		case Phase.Init_e:						// 初期化
			break;						// do nothing

		case Phase.CreateDialog_e:				// 確認ダイアログ作成
			// The dialog method switches to WaitInput_e right away, so the dialog is built only
			// once.
			CreateConfirmDialog();
			break;

		case Phase.WaitInput_e:					// 入力待ち
			break;						// do nothing

		case Phase.ExtendMaxMonster_e:
			ExtendMaxMonster();
			break;

		case Phase.WaitExtendMaxMonster_e:		// 拡張通信待ち
			break;						// do nothing

		case Phase.Result_e:					// 結果表示
			CreateResultDialog();
			break;

		case Phase.Exit_e:						// 終了
			this.mainMenuEnabled(true);
			this.sceneExit(new SceneBase.EndResult(0));
			break;

		case Phase.ToTitle_e:
			// Fades out over one second, then the next phase switches to Boot once the fade ends.
			this.sceneSetFadeOut(1.0f);
			this.phase = Phase.ToTitleWait_e;
			break;

		case Phase.ToTitleWait_e:			// タイトルへ戻るまで待ち
			if (this.sceneIsFadeEnd() == true)
			{
				this.sceneChange("Boot", true, null);
			}
			break;
		}	//switch (phase)
	}
	
	protected override void DestroyScene()
	{
		if (dialog != null)
		{
			dialog.Close(true, 0.15f, false);
			dialog = null;
		}
	}
	#endregion


	#region 内部実装
	// 確認ダイアログ作成
	private void CreateConfirmDialog()
	{
		// 必要なクリスタル数が足りていない場合
		if(UserData.ClippedPaidPoint < extendCost)
		{
			// Argument order differs between the two dialogs: max 50, extendNum 5, cost 10 gives
			// {"50","55","10"} for shortage and {"50","10","55"} for confirm.
			dialog = sceneDialogBox(
				"errorShatageMinoForExpandRoom",
				new DialogBoxBase.OnFinish(DialogDelegate),
				"shortage",
				new string[]{UserData.MaxMonster.ToString(), (UserData.MaxMonster + extendNum).ToString(), extendCost.ToString()});
		}
		// 充分にある場合
		else
		{
			dialog = sceneDialogBox(
				"doYouExpandRoom",
				new DialogBoxBase.OnFinish(DialogDelegate),
				"confirm",
				new string[]{UserData.MaxMonster.ToString(), extendCost.ToString(), (UserData.MaxMonster + extendNum).ToString()});
		}
		phase = Phase.WaitInput_e;
	}

		// 結果ダイアログ作成
	private void CreateResultDialog()
	{
		Debug.Log("モンスターストック数が" + UserData.MaxMonster + "個に拡張されました。");
		// Reports the cost and the new maximum, which the success callback has already written to
		// UserData.
		dialog = sceneDialogBox(
			"RoomExpandDone",
			new DialogBoxBase.OnFinish(this.DialogDelegate), null,
			new string[]{this.extendCost.ToString(), UserData.MaxMonster.ToString()});
		phase = Phase.WaitInput_e;
	}

	// ダイアログコールバック
	private void DialogDelegate(DialogBoxBase instance, string key, int idx)
	{
		// Button 0 on "need_point" reloads user data through GetUserData, and any other button-0
		// press exits. Other buttons proceed on "confirm", leave for purchase on "shortage", and
		// exit otherwise.
		dialog = null;
		if (idx == 0)
		{
			if(key == "need_point")
			{
				GetUserData.Param	__param = new GetUserData.Param();
				__param.AddRequest(GetUserData.Request.UserData_e);
				this.entrySubScene<GetUserData>(__param);
			}
			else
			{
				phase = Phase.Exit_e;
			}
		}
		else
		{
			switch(key)
			{
			// 拡張してよいか確認
			case "confirm" :
				phase = Phase.ExtendMaxMonster_e;
				break;
			// クリスタルを持って来いと言われたら、クリスタル購入
			case "shortage" :
				mainMenuEnabled(true);
				sceneExit(new SceneBase.EndResult(END_RESULT_TO_BUY_MINO));
				break;
			default :
				phase = Phase.Exit_e;
				break;
			}
		}
	}

	private void ExtendMaxMonster()
	{
		Debug.Log("ExtendStock::ExtendMaxMonster");
		sceneEnterServerAccess();
		uint currentMax = UserData.MaxMonster;
		// Clamps the request to the room left: max 198 with limit 200 sends 2, and max 100 sends
		// 5.
		if(currentMax + 5 > monsterLimit)
		{
			extendNum = monsterLimit - currentMax;
		}
		else
		{
			extendNum = 5;
		}
		// The delegate is reassigned before each post because both requests share one packet.
		packet.Delegate = new PacketBase.DelegateMethod( ExtendMaxMonsterDelegate );
		packet.InitPacket();
		packet.SetParam("extension_count", extendNum.ToString());
		packet.post(API_NAME_BUY_EXTENSION, false, false, null, false);
		phase = Phase.WaitExtendMaxMonster_e;
	}

	private void ExtendMaxMonsterDelegate(PacketBase.Result resultCode, string result_data)
	{
		Debug.Log("ExtendStock::ExtendMaxMonsterDelegate");
		sceneExitServerAccess();
		switch( resultCode )
		{
		case PacketBase.Result.success_e:
			result = packet.Server.JsonDecode<ExtendMaxMonsterResult>( result_data );
			// Writes the new maximum and crystal count to UserData and the status display; the
			// result dialog opens on the next update.
			UserData.MaxMonster = result.maxMonster;
			UserData.ClippedPaidPoint = result.paidPoint;
			userStatus.CrystalMino = result.paidPoint;
			phase = Phase.Result_e;
			break;

		case PacketBase.Result.need_paid_point_e:
			// The "need_point" key makes DialogDelegate refresh user data and then leave for
			// purchase.
			sceneDialogBox(
				"errShortageMino",
				new DialogBoxBase.OnFinish(this.DialogDelegate),
				"need_point", new string[]{string.Empty});
			break;

		case PacketBase.Result.limited_max_monster_e:
			// The "limited" key matches no case in DialogDelegate, so either button exits.
			sceneDialogBox(
				"RoomExpandMax",
				new DialogBoxBase.OnFinish(this.DialogDelegate),
				"limited", new string[]{200.ToString()});
			break;

		default:
			// The sub-scene's ending is handled in EndSubSceneNotify.
			entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
		return;
	}

	private void GetExtendMaxMonsterPaidCost(uint extendNum)
	{
		Debug.Log("ExtendStock::GetExtendMaxMonsterPaidCost");
		sceneEnterServerAccess();
		// The extendNum parameter hides the field of the same name here.
		packet.Delegate = new PacketBase.DelegateMethod( GetExtendMaxMonsterPaidCostDelegate );
		packet.InitPacket();
		packet.SetParam("extension_count", extendNum.ToString());

		packet.post(API_NAME_GET_COST, false, false, null, false);
	}

	private void GetExtendMaxMonsterPaidCostDelegate(PacketBase.Result resultCode, string result_data)
	{
		Debug.Log("ExtendStock::GetExtendMaxMonsterPaidCostDelegate");
		sceneExitServerAccess();
		switch( resultCode )
		{
		case PacketBase.Result.success_e:
			costResult = packet.Server.JsonDecode<GetExtendMaxMonsterPaidCostResult>( result_data );
			// Stores the cost and limit, then the next update opens the confirm dialog.
			extendCost = costResult.paidCost;
			monsterLimit= costResult.limitMaxMonster;
			phase = Phase.CreateDialog_e;
			break;

		case PacketBase.Result.limited_max_monster_e:
			// 結果をデコード
			costResult = packet.Server.JsonDecode<GetExtendMaxMonsterPaidCostResult>( result_data );
			// 最大数が限界なので、値の更新し結果のラストを表示
			monsterLimit = costResult.limitMaxMonster;
			uint __currentMax = UserData.MaxMonster;
			// 拡張後の値が制限値以上の場合はダイアログ再表示
			if (__currentMax >= monsterLimit || __currentMax + 5 <= monsterLimit)
			{
				sceneDialogBox(
					"RoomExpandMax",
					new DialogBoxBase.OnFinish(this.DialogDelegate), 
					null, new string[]{monsterLimit.ToString()});
			}
			else if(__currentMax + 5 > monsterLimit)
			{
				extendNum = monsterLimit - __currentMax;		// ５より少ないので差分を入れて (+5より少ない値になっている物とする)
				GetExtendMaxMonsterPaidCost(extendNum);
			}
			break;

		default:
			entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
		return;
	}

	private void showDialog(Result result)
	{
		// Looks up the dialog key by Result; button 0 exits the scene.
		string key = _resultDialogKey[(int)result];
		sceneDialogBox(
			key,
			new DialogBoxBase.OnFinish(
				delegate(DialogBoxBase instance, string key_param, int buttonIdx)
				{
					if( buttonIdx == 0 )
					{
						this.phase = Phase.Exit_e;
					}
				}
		),
		null, new string[]{string.Empty});
	}

	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		Type __type = endScene.GetType();
		int __code = result.EndCode;

		// Cancel and Return exit; Refreshed first reloads the status display from UserData. A
		// finished GetUserData refreshes the status and leaves for purchase.
		if (__type == typeof(NetworkErrorHandler))
		{
			if (__code == (int)NetworkErrorHandler.EndCode.Cancel_e ||
				__code == (int)NetworkErrorHandler.EndCode.Return_e)
			{
				this.phase = Phase.Exit_e;
			}
			else if(__code == (int)NetworkErrorHandler.EndCode.Refreshed_e)
			{
				this.userStatus.Status = UserData.info;
				this.phase = Phase.Exit_e;
			}
		}
		else if (__type == typeof(GetUserData))
		{
			mainMenuEnabled(true);
			this.userStatus.Status = UserData.info;
			this.sceneExit(new SceneBase.EndResult(END_RESULT_TO_BUY_MINO));
		}
	}

	private void mainMenuEnabled(bool flg)
	{
		// Does nothing when the scene has no ModeQuestMenu.Param; otherwise it toggles the menu
		// buttons and the avatar when present.
		var io = this.getIO<ModeQuestMenu.Param>();
		if(io == null) return;

		if (io.mainMenu != null)
		{
			io.mainMenu.ButtonEnabled = flg;
		}
		if (io.status != null)
		{
			io.status.AvatarEnabled = flg;
		}
	}

	#endregion
}
