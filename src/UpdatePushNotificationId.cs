/*
 * Sends the device's push notification ID, its type and its locale to the server, then ends the
 * scene. With no push ID it exits without sending. A success or empty reply also exits, while
 * other results open NetworkErrorHandler, whose end codes -1 and 3 exit and whose other codes
 * leave the scene waiting.
 */
using UnityEngine;

public class UpdatePushNotificationId : SceneBase {
	
	protected PacketBase packet;
	
	protected override void StartScene() {
		packet = gameObject.AddComponent<PacketBase>();
		request();
	}
	
	protected override void DestroyScene() {
		sceneExitServerAccess();
	}
	
	protected void request(){
		string locale_iso639, push_id, push_id_type;
		packet.makePushNotificationId( out push_id, out push_id_type, out locale_iso639 );
		if ( string.IsNullOrEmpty(push_id) ){
			requestExit();
			return;
		}
		sceneEnterServerAccess();
		packet.Delegate = resultDelegate;
		packet.InitPacket();
		packet.SetParam("push_id",push_id);
		packet.SetParam("push_id_type",push_id_type);
		packet.SetParam("locale_iso639",locale_iso639);
		packet.post("UpdatePushNotificationId");
	}
	
	protected void requestExit() {
		sceneExit( new EndResult());
	}
	
	private void resultDelegate( PacketBase.Result resultCode, string result_data )
	{
		// The server-access mode entered in request is left before the result is handled, and
		// DestroyScene leaves it as well.
		sceneExitServerAccess();
		switch( resultCode )
		{
		case PacketBase.Result.success_e:			// 完了
		case PacketBase.Result.empty_e:			// データなし
			requestExit();
			break;
			
		default:
			entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
	}
	
	protected override void EndSubSceneNotify(SceneBase endScene, EndResult result) {
		System.Type stype = endScene.GetType();
		if ( stype == typeof(NetworkErrorHandler) ) {
			int connectType = result.EndCode;
			if( connectType == -1 ||			//再度アクセス
				connectType == 3 ){				//タイトルへ
				requestExit();
			}
		} else {
			requestExit();
		}
	}
}
