/*
 * Runs a short server-driven flow that spends paid points to refill stamina. On wake it asks the
 * server for the cost, then shows a confirmation dialog with the current stamina and that cost,
 * and on approval posts the recovery request. Each reply comes back through the one PacketBase,
 * whose delegate is swapped before every post. Each outcome either opens another dialog, starts a
 * GetUserData or NetworkErrorHandler sub-scene, or ends the scene with a Result cast to int. On
 * success, UserData and the optional UserStatus found in the calling scene are updated from the
 * server reply.
 */
using UnityEngine;
using ObneRix;
using ObneRix.DataStream;

public class RecoveryStamina : SceneBase
{
	//リザルトコード
	public enum Result
	{
		none_e = 0,			//何もしない
		need_paidpoint_e = 1,//ミノが足りない
		recovery_e = 2,		//要求が成功
		no_need_e = 3,		//要求する必要が無い
		invalid_session_key_e = 4,
		api_maintenance_e = 5,	//APIメンテフラグ
		error_e = 6,		//エラー
		recovery_by_item_e = 7,	//ゲージ回復薬で回復した
		timeover_e = 8		//時間切れ
	}

	//内部データ

	//対応フェーズ
	enum Phase
	{
		WaitGetPaidCost_e = 0,				//ミノ消費量取得
		WaitInput_e = 1,					//ユーザー入力枠
		WaitRecoveryStamina_e = 2,			//要求結果待ち枠
	}

	//パケット
	private PacketBase packet;
	//フェーズ
	private Phase phase;
	//回復に必要なミノの数
	private uint cost;
	//アクセスする側で保持しているユーザーの各ステータス値
	private UserStatus userStatus;
	//設置されるダイアログ
	private DialogBase dialog;

	/// <summary>
	/// Holds the last decoded recovery reply and is read only inside BuyRecoveryStaminaDelegate.
	/// </summary>
	private RecoveryStaminaResult result;
	private GetRecoveryStaminaPaidCostResult costResult;

	//スタミナ回復要求結果に関するjsonデータ
	[System.Serializable]
	private class RecoveryStaminaResult
	{
		public uint nowStamina;
		public uint paidPoint;
		public uint recoveryStamina;
		public uint paidCost;//今回使用したミノ
		public DateTime lastUpdateStaminaDate;//最終回復日時
	}

	//スタミナ回復に必要なミノを取得の要求結果に関するjsonデータ
	[System.Serializable]
	private class GetRecoveryStaminaPaidCostResult
	{
		public uint maxStamina;
		public uint paidCost;
	}


	/// <summary>
	/// The packet component must exist before GetRecoveryStaminaPaidCost posts through it.
	/// userStatus stays null when no object named status exists, and every later use checks for
	/// that.
	/// </summary>
	protected override void AwakeScene()
	{
		//パケットベース取得
		packet = this.gameObject.AddComponent<PacketBase>();

		//ミノ消費量取得
		GetRecoveryStaminaPaidCost();

		//ユーザーのステータスを要求したシーンから取得
		GameObject obj = GameObject.Find( "status" );
		if( obj != null ) userStatus = obj.GetComponent<UserStatus>();
	}

	protected override void UpdateScene()
	{
		// The phase is only recorded and no case acts on it, so progress is driven entirely by
		// packet and dialog callbacks.
		switch( phase ) {
		case Phase.WaitGetPaidCost_e:		//使用するミノの取得待ち時
			break;
		case Phase.WaitInput_e:				//決定待ち時
			break;
		case Phase.WaitRecoveryStamina_e:	//スタミナ回復要求送信待ち時
			break;
		}
	}

	/// <summary>
	/// Each dialog delegate clears dialog once the user answers, so this only closes a dialog that
	/// is still open when the scene is destroyed.
	/// </summary>
	protected override void DestroyScene()
	{
		//問答ダイアログのクローズ
		if( dialog != null ) {
			dialog.Close( true, 0.15f, false );	//このシーン終了前にダイアログが終了出来なかった場合の対応
			dialog = null;
		}
	}

	//確認ダイアログを出す
	private void CreateConfirmDialog()
	{
		// The dialog's two arguments are the current stamina from UserData and the server cost;
		// cost stays 0 if the cost reply decoded to null.
		dialog = sceneDialogBox( "doYouHeal", ConfirmDialogDelegate, null, new string[]{ UserData.NowStamina.ToString(), cost.ToString() } );

		//入力待ち時へ
		phase = Phase.WaitInput_e;
	}
	//確認ダイアログのデリゲート
	private void ConfirmDialogDelegate( DialogBoxBase instance, string key, int idx )
	{
		dialog = null;

		// Button index 0 cancels with none_e, and any other index goes on to spend points.
		if( idx == 0 ) {
			toExit( Result.none_e );
		} else {
			BuyRecoveryStamina();
		}
	}

	//「本当に回復したかったの？」との旨を告げるダイアログのデリゲート
	private void DidNotConsumeDialogDelegate( DialogBoxBase instance, string key, int idx )
	{
		// Any button ends the scene with no_need_e; both the cost query and the purchase reply
		// open this dialog when stamina is already full.
		toExit( Result.no_need_e );
	}

	//結果ダイアログを出す
	private void CreateResultDialog()
	{
		dialog = sceneDialogBox( "fullHeal", ResultDialogDelegate, null, new string[]{ cost.ToString() } );

		//入力待ち時へ
		phase = Phase.WaitInput_e;
	}
	//結果ダイアログのデリゲート
	private void ResultDialogDelegate( DialogBoxBase instance, string key, int idx )
	{
		dialog = null;

		// Only index 0 ends the scene with recovery_e.
		if( idx == 0 ) {
			toExit( Result.recovery_e );
		}
	}

	//スタミナ回復要求
	private void BuyRecoveryStamina()
	{
		Debug.Log("RecoveryStamina::BuyRecoveryStamina");
		// Each enter here is paired with sceneExitServerAccess at the top of the reply delegate.
		sceneEnterServerAccess();

		//イベント用
		packet.Delegate = BuyRecoveryStaminaDelegate;
		// The delegate is replaced before InitPacket and post, so this reply reaches
		// BuyRecoveryStaminaDelegate instead of the cost handler that was set earlier on the same
		// packet.
		packet.InitPacket();

		packet.post( "BuyRecoveryStamina", false );
		phase = Phase.WaitRecoveryStamina_e;
	}
	//スタミナ回復要求デリゲート
	private void BuyRecoveryStaminaDelegate( PacketBase.Result resultCode, string result_data )
	{
		Debug.Log("RecoveryStamina::BuyRecoveryStaminaDelegate");
		//アクセス終了
		sceneExitServerAccess();

		//要求結果に対して
		switch(resultCode) {
		case PacketBase.Result.success_e:	//成功
			//jsonをデコード
			result = packet.Server.JsonDecode<RecoveryStaminaResult>( result_data );
			//必要情報だけ更新
			UserData.LastUpdateStaminaDate = result.lastUpdateStaminaDate;
			// Stamina, paid points and the last update date come straight from the server reply.
			UserData.NowStamina = result.nowStamina;
			UserData.ClippedPaidPoint = result.paidPoint;

			//消費ミノ数をユーザーステータスに適用
			if( userStatus != null ) userStatus.CrystalMino = result.paidPoint;
			
			//スタミナ最大回復時通知を解除
			LocalNotificationHelper.CancelLocalNotification( "StaminaMax" );

			//通知ダイアログを出す
			CreateResultDialog();
			break;
		case PacketBase.Result.no_need_e:
			//スタミナ最大につき回復出来ない
			//再要求を防ぐためにここでデータを無理やり更新する
			UserData.LastUpdateStaminaDate = null;
			UserData.NowStamina = UserData.MaxStamina;

			//スタミナ最大回復時通知を解除
			LocalNotificationHelper.CancelLocalNotification( "StaminaMax" );

			//サーバーで検出された場合は、ローカルでも「スタミナ最大につき意味ないよ？」と通知してあげなければならない
			sceneDialogBox( "DidNotConsumeCrystalSinceFullStamina", DidNotConsumeDialogDelegate, null, new string[]{ string.Empty } );
			break;
		case PacketBase.Result.need_paid_point_e:	//失敗に対する対応
			//データが狂っているのでデータ取得を要求し強制更新
			var param = new GetUserData.Param();
			param.AddRequest( GetUserData.Request.UserData_e );
			entrySubScene<GetUserData>( param );
			break;
		default:
			//その他のエラーは致命的
			entrySubScene< NetworkErrorHandler >( packet );
			break;
		}	//switch(resultCode)
	}

	private void GetRecoveryStaminaPaidCost()
	{
		Debug.Log("RecoveryStamina::GetRecoveryStaminaPaidCost");
		//アクセス開始
		sceneEnterServerAccess();

		//イベント用
		packet.Delegate = GetRecoveryStaminaPaidCostDelegate;
		packet.InitPacket();

		//要求
		packet.post( "GetRecoveryStaminaPaidCost", false );
		//フェーズ変更
		phase = Phase.WaitGetPaidCost_e;
	}

	private void GetRecoveryStaminaPaidCostDelegate( PacketBase.Result resultCode, string result_data )
	{
		Debug.Log("RecoveryStamina::GetRecoveryStaminaPaidCostDelegate");
		//アクセス終了
		sceneExitServerAccess();

		//要求結果に対して
		switch(resultCode) {
		case PacketBase.Result.success_e:	//成功
			//jsonをデコード
			costResult = packet.Server.JsonDecode<GetRecoveryStaminaPaidCostResult>( result_data );
			//jsonから値を取り出し保持
			if (costResult != null) cost = costResult.paidCost;

			//確認ダイアログを出す
			CreateConfirmDialog();
			break;
		case PacketBase.Result.no_need_e:
			//スタミナ最大につき回復出来ない

			//サーバーで検出された場合は、ローカルでも「スタミナ最大につき意味ないよ？」と通知してあげなければならない
			sceneDialogBox( "DidNotConsumeCrystalSinceFullStamina", DidNotConsumeDialogDelegate, null, new string[]{ string.Empty } );
			break;
		case PacketBase.Result.need_paid_point_e:	//失敗に対する対応
			//データが狂っているのでデータ取得を要求し強制更新
			var param = new GetUserData.Param();
			param.AddRequest( GetUserData.Request.UserData_e );
			entrySubScene<GetUserData>( param );
			break;
		default:
			//その他のエラーは致命的
			entrySubScene<NetworkErrorHandler>( packet );
			break;
		}	//switch(resultCode)
	}	//GetRecoveryStaminaPaidCostDelegate()

	//サブシーンから戻ってきた時に呼ばれる
	protected override void EndSubSceneNotify( SceneBase endScene, SceneBase.EndResult result )
	{
		// GetUserData is started here only for need_paid_point_e replies, which is why its return
		// always ends with need_paidpoint_e.
		System.Type type = endScene.GetType();
		int endCode = result.EndCode;

		// End code -1 maps to recovery_e, 2 to invalid_session_key_e and 3 to api_maintenance_e;
		// any other code leaves the scene running without exiting.
		if( type == typeof( NetworkErrorHandler ) ) {
			/*リトライにより回復出来たようなのでシーン終了*/
			//リトライで復帰
			if( endCode == -1 )
			{
				toExit( Result.recovery_e );
				return;
			}
			else if( endCode == 2 )
			{
				toExit( Result.invalid_session_key_e );
				return;
			}
			else if( endCode == 3 )	//APIメンテフラグ
			{
				toExit( Result.api_maintenance_e );
				return;
			}
		}
		else if( type == typeof( GetUserData ) ) {
			/*データを更新したのでミノ不足の結果をもって終了*/
			toExit( Result.need_paidpoint_e );
		}
	}

	//シーン終了する
	private void toExit( Result endCode )
	{
		sceneExit(new EndResult((int)endCode));
	}
}
