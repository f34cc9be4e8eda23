/*
 * Fetches the server time on creation and passes it to ObneRix.DateTime, keeping an interrupt
 * dialog on screen for at least DISP_DIALOG_SECONDS. AwakeScene posts at once. A success stores
 * the JSON and moves to the dialog phase; UpdateScene closes the dialog once the timer passes, and
 * the dialog's destroy callback moves the scene to the exit phase. There, nowDate is decoded and
 * given to ExitUpdate, which pairs with the EnterUpdate call before each post, and the scene exits
 * with 0. Failures close the dialog and open NetworkErrorHandler, whose retry code restarts the
 * request.
 */
using System;
using UnityEngine;

public class GetServerTime : SceneBase
{
	private const string apiName = "GetServerTime";

	private const float	DISP_DIALOG_SECONDS	= 2.0f;

	private enum Phase
	{
		access_e	= 0, 
		dialog_e,
		exit_e,
	}

	[Serializable]
	private class Result
	{
		public ObneRix.DateTime	nowDate	= null;
	}

	/// <summary>
	/// Starts as access_e, the enum's first member, and stays there until a reply arrives.
	/// </summary>
	private Phase phase;



	/// <summary>
	/// サーバーアクセス処理.
	/// </summary>
	private PacketBase packet;

	/// <summary>
	/// Dialog.
	/// </summary>
	private DialogBoxBase dialog;

	/// <summary>
	/// Dialog表示時間.
	/// </summary>
	private float dialogTime;

	/// <summary>
	/// 返却データ.
	/// </summary>
	private string json;

	/// <summary>
	/// エラー.
	/// </summary>
	private bool isError;

	/// <summary>
	/// リクエストカウント数.
	/// </summary>
	private static int requestedCounter = 0;



	/// <summary>
	/// アワーク初期化.
	/// </summary>
	protected override void AwakeScene()
	{
		packet = gameObject.AddComponent<PacketBase>();
		packet.Delegate = serverResponce;

		serverAccess();
	}



	/// <summary>
	/// 更新.
	/// </summary>
	protected override void UpdateScene()
	{
		dialogTime += Time.deltaTime;

		switch (phase)
		{
		case Phase.access_e:
			break;

		case Phase.dialog_e:
			// Dialog表示待機時間終了.
			if (dialog == null)
			{
				// A dialog that is already gone sends the scene straight to exit.
				phase = Phase.exit_e;
			}
			// The dialog stays up until 2 seconds after the request: a reply at 0.5 s waits
			// another 1.5 s, while a reply at 3 s closes it on the first update.
			if (dialogTime < DISP_DIALOG_SECONDS)
			{
				break;
			}
			if (dialog != null)
			{ 
				sceneDialogClose(dialog);
				dialog = null;
			}
			break;

		case Phase.exit_e:
			// json is set only by a successful reply.
			if (json != null)
			{
				Result	ret	= packet.Server.JsonDecode<Result>(json);
				ObneRix.DateTime.ExitUpdate(ret.nowDate);
			}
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
	/// サーバー要求.
	/// </summary>
	private void serverAccess()
	{
		// Each attempt, retries included, opens a new dialog and resets the timer and the error
		// flag.
		dialog							= sceneDialogBoxInterrupt(apiName);
		dialog.DestroyDelegate		= dlgDestroyDelegate;
		// The timer is reset here, so the minimum display time counts from the request rather than
		// from the reply.
		dialogTime						= 0.0f;
		isError							= false;

		ObneRix.DateTime.EnterUpdate();
		packet.InitPacket();
		packet.post(apiName);

		phase							= Phase.access_e;
	}



	/// <summary>
	/// サーバーレスポンス.
	/// </summary>
	/// <param name="resultCode">結果コード</param>
	private void serverResponce(PacketBase.Result resultCode, string result_data)
	{
		switch (resultCode)
		{
		case PacketBase.Result.success_e:	// 正常受信.
			json				= result_data;
			phase				= Phase.dialog_e;
			// The counter is static, so it counts successful replies across every instance of this
			// scene.
			requestedCounter++;
			break;

		default:
			// 例外処理.
			isError				= true;
			// isError is set first so that the destroy callback from this close does not move the
			// scene to exit.
			if (dialog != null)
			{ 
				dialog.Close(true, 0.15f);
				dialog = null;
			}
		    entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
	}



	/// <summary>
	/// 子シーン終了コール.
	/// </summary>
	/// <param name="endScene">終了したシーンオブジェクト</param>
	/// <param name="result">終了結果</param>
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		Type endSceneType = endScene.GetType();	// 終了したシーンのタイプ検索用

		if (endSceneType == typeof(NetworkErrorHandler))
		{
			switch (result.EndCode)
			{
			// Only end code 1 retries; this method leaves the phase unchanged for any other code.
			case 1:		// リトライ.
				serverAccess();
				break;
			}
		}
	}



	/// <summary>
	/// Dialog破棄通知.
	/// </summary>
	/// <param name="instance">インスタンス</param>
	private void dlgDestroyDelegate(DialogBoxBase instance)
	{
		if (isError == false)
		{
			if (instance != null)
			{ 
				sceneDidDialogDestroy(instance);
			}
			// Reached when the dialog is destroyed after a success, which ends the wait in the
			// dialog phase.
			phase = Phase.exit_e;
		}
	}



	/// <summary>
	/// リクエストカウント数を取得.
	/// </summary>
	/// <returns>リクエストカウント数</returns>
	public static int getRequestedCounter()
	{
		return requestedCounter;
	}
}
