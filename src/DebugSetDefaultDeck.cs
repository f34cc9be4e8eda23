/*
 * On awake it posts deck1 to deck4 with values 1 to 4 to the deck API and shows the server wait. A
 * success ends the scene with result 0, and any other result re-sends the packet.
 */
using UnityEngine;

public class DebugSetDefaultDeck : SceneBase {

	private PacketBase packet;

	protected override void AwakeScene()
	{
		//パケットの設定
		packet = gameObject.AddComponent<PacketBase>();
		packet.Delegate = this.postDelegate;

		//DB生成
		sendDeck ();
	}

	//起動パケット
	private void sendDeck ()
	{
		packet.InitPacket();
		for (uint i = 1; i <= 4; ++i) {
			packet.SetParam (string.Format ("deck{0}", i), i);
		}
		packet.post(UserData.apiDeck, false, false);

		//通信ウェイトを出す
		sceneEnterServerAccess();
	}

	private void postDelegate( PacketBase.Result resultCode, string result_data)
	{
		//通信ウェイトを消す
		sceneExitServerAccess();

		switch(resultCode)
		{
		case PacketBase.Result.success_e:
			sceneExit(new SceneBase.EndResult(0));
			break;
		default:
			packet.retry();
			break;
		}

		return;
	}
}
