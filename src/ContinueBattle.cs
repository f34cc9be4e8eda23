/*
 * Scene that asks the server to continue a battle and turns the reply into an end code for the
 * caller. StartScene reads SceneParam and calls request. request posts the continue id, point and
 * limit, and continueBattlePostDelegate handles the reply by exiting, opening a dialog or entering
 * a sub-scene. EndSubSceneNotify and the dialog delegates finish those branches. The continue id
 * is a 32-character random key plus a retry count. Both are static, and the key is saved in
 * SystemData.State so a resumed session can rebuild the same id with a higher count.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System;

public class ContinueBattle : SceneBase
{
	/// <summary>
	/// Values passed to sceneExit. NetworkErrorHandler results are compared against these same
	/// numbers in EndSubSceneNotify.
	/// </summary>
	public const int EndCode_Back = -1;
	public const int EndCode_Success = 0;
	public const int EndCode_ToTitle = 1;
	public const int EndCode_ByMino = 2;
	public const int EndCode_Invalid_CP = 3;
	public const int EndCode_OutOfPeriod = 4;
	public const int EndCode_ContinueLimit = 5;

	public static int retryCount;
	public static int continueNum;

	private static string randStr = string.Empty;
	/// <summary>
	/// The continue point the server reported as valid. It is -1 until an invalid_continue_point
	/// reply arrives.
	/// </summary>
	public static int changePoint = -1;
	
	/// <summary>
	/// When set, the server's result code is replaced by overWriteCode before it is handled.
	/// </summary>
	public bool forceResult;
	public PacketBase.Result overWriteCode;
	
	public const int CONTINUE_TYPE_DEFAULT = 0;
	public const int CONTINUE_TYPE_LIMIT = 1;

	/// <summary>
	/// Shape of the JSON reply, filled by JsonDecode for the success and invalid_continue_point
	/// codes.
	/// </summary>
	private class ContinueBattleResult
	{
	    public uint paidPoint;
	    public uint continuePoint;
	    public int continueNum;
    }
    
	private PacketBase packet;
	private ContinueBattleResult result;

	private int startBattleId = -1;
	
	private int continuePoint = -1;
	
	private int continueLimit = -1;

	protected string apiName="ContinueBattle";

	public class SceneParam
	{
		public int battleId;
		public int continuePoint;
		public int continueLimit;
		public SceneParam( int bId, int cPoint, int cLimit = CONTINUE_TYPE_DEFAULT )
		{
			battleId = bId;
			continuePoint = cPoint;
			continueLimit = cLimit;
		}
	}
	// Use this for initialization
	protected override void AwakeScene ()
	{
		packet = gameObject.AddComponent< PacketBase >();
		packet.Delegate = new PacketBase.DelegateMethod( continueBattlePostDelegate );
	}
	
	protected override void StartScene ()
	{
		var param = getIO<ContinueBattle.SceneParam>();
		startBattleId = param.battleId;
		continuePoint = param.continuePoint;
		continueLimit = param.continueLimit;
		request();
	}
	
	protected override void UpdateScene ()
	{
	}
	
	protected override void DestroyScene()
	{
	}
	
	private void continueBattlePostDelegate( PacketBase.Result resultCode, string result_data )
	{
		// Server-access mode is left first, for every result code.
		sceneExitServerAccess();
		
		if(forceResult){
			resultCode = overWriteCode;
		}
		switch( resultCode ){
		case PacketBase.Result.success_e:
			// After a success, a new random key with retryCount 0 is made, so the next continue
			// sends a new id.
			resetRetryParam();
			result = packet.Server.JsonDecode< ContinueBattleResult >( result_data );
			UserData.ClippedPaidPoint = result.paidPoint;
			continueNum = result.continueNum;
			sceneExit( new SceneBase.EndResult( EndCode_Success ) );
			break;
		case PacketBase.Result.need_point_e:
			// On need_point, user data is refreshed first. When GetUserData ends,
			// EndSubSceneNotify shows the dialog with the updated paid point.
			GetUserData.Param DgetParam = new GetUserData.Param();
			DgetParam.AddRequest( GetUserData.Request.UserData_e );
			entrySubScene<GetUserData>( DgetParam );
			break;
		case PacketBase.Result.no_event_e:
		case PacketBase.Result.end_matching_e:
			NetworkErrorHandler.isBattle = false;
			sceneExit( new SceneBase.EndResult( EndCode_OutOfPeriod ) );			
			break;
		case PacketBase.Result.invalid_continue_point_e:
			result = packet.Server.JsonDecode< ContinueBattleResult >( result_data );
			changePoint = (int)result.continuePoint;
			// Shows the requested point and the server's point. Only button 0 is acted on, by
			// exiting with EndCode_Invalid_CP.
			sceneDialogBox( "changeContinueCrystal", new DialogBoxBase.OnFinish( changeContinuePointDelegate ), "invalid_continue_point", new string[]{ continuePoint.ToString(), changePoint.ToString() } );
			break;
		case PacketBase.Result.continue_limit_e:
			sceneExit( new SceneBase.EndResult( EndCode_ContinueLimit ) );			
			break;
		default:
			// Other codes go to NetworkErrorHandler, whose end code is handled in
			// EndSubSceneNotify.
			entrySubScene< NetworkErrorHandler >( packet );
			break;
		}
	}
	
	private void dialogDelegate( DialogBoxBase instance, string key, int buttonIdx )
	{
		// エラー or Continue中断
		sceneExit( new SceneBase.EndResult( EndCode_Back ) );
	}
	private void buyMinoDialogDelegate( DialogBoxBase instance, string key, int buttonIdx )
	{
		if( buttonIdx == 0 ){
			// ドラゴン購入画面への移行をキャンセル
			sceneExit( new SceneBase.EndResult( EndCode_Back ) );
		} else {
			// ドラゴン購入
			sceneExit( new SceneBase.EndResult( EndCode_ByMino ) );
		}
	}
	private void changeContinuePointDelegate( DialogBoxBase instance, string key, int buttonIdx )
	{
		if( buttonIdx == 0 ){
			sceneExit( new SceneBase.EndResult( EndCode_Invalid_CP ) );
		}
	}
	/// <summary>
	/// Builds the form for the post. session_id is taken from the session and masked in the log,
	/// and other fields are sent as given. kpi_info is compressed by PluginInterface.GZDeflate into
	/// a 4096-byte buffer, then the iRes bytes it returns are encrypted in place with the session
	/// key and Base64-encoded.
	/// </summary>
	private WWWForm CompressDelegate( out string outDebugLog, KeyValuePair< string, string >[] keyValueList, SystemData.SessionInfo session )
	{
		WWWForm form = new WWWForm();
		string log = string.Empty;
		foreach( KeyValuePair< string, string > pair in keyValueList )
		{
			if( pair.Key == "session_id" )
			{
				form.AddField( "session_id", session.session_id );
				log += "session_id : ***, ";
				continue;
			}
			if( pair.Key != "kpi_info" )
			{
				form.AddField( pair.Key, pair.Value );
				log += pair.Key + " : " + pair.Value + ", ";
				continue;
			}
			
			byte[] pResult = new byte[ 4096 ];
			byte[] srcBase = System.Text.Encoding.UTF8.GetBytes( pair.Value );
			
			int iRes = PluginInterface.GZDeflate(
				pResult,
				srcBase,
				srcBase.Length,
				3
			);
			
			PackUtility.cryptDataFromKey( true, pResult, 0, iRes, ServerAccess.SessionKey, true );
			
			string base64 = System.Convert.ToBase64String( pResult, 0, iRes );
			
			form.AddField( pair.Key, base64 );
			log += pair.Key + " : " + base64 + ", ";
		}
		outDebugLog = log;
		return form;
	}
	
	private static string createContinueId()
	{
		// Key and count joined by '*'. For example, key "a1B…" with retryCount 2 gives "a1B…*2".
		return string.Format( "{0}*{1}", randStr, retryCount );
	}

	private static string createRandomString()
	{
		const string CHARS = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
		StringBuilder builder = new StringBuilder( 32 );
		byte[] randomBytes = new byte[ 32 ];
		RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
		rng.GetBytes( randomBytes );
		for ( int i = 0; i < 32 ; i++ )
		{
			// Each random byte is mapped to one of the 62 characters by modulo. For example, byte
			// 200 gives 200 % 62 = 14, which is 'e'.
			builder.Append(CHARS[ randomBytes[ i ] % CHARS.Length ]);
		}
		return builder.ToString();
	}

	public static void resetRetryParam( bool resume = false )
	{
		SystemData.StateInfo state = SystemData.State;
		// A resume with a stored key reuses it and raises the stored count by one, so the server
		// sees the same key with a new suffix. Otherwise a fresh key starts at count 0.
		if( resume && state._continueBattleKey != null && state._continueBattleKey != string.Empty )
		{
			randStr = state._continueBattleKey;
			retryCount = state._continueBattleCount = state._continueBattleCount + 1;
			SystemData.State = state;
		}
		else
		{
			randStr = createRandomString();
			retryCount = 0;
		}
	}

	private void request()
	{
		SystemData.OptionInfo option = SystemData.Option;
		string continueId = createContinueId();
		sceneEnterServerAccess();
		SystemData.StateInfo state = SystemData.State;
		// The key is saved before posting so a resumed session can rebuild the same id.
		state._continueBattleKey = randStr;
		SystemData.State = state;
		packet.InitPacket();
		packet.SetParam( "continue_id", encodeContinueId( continueId, startBattleId ) );
		packet.SetParam( "continue_point", continuePoint );
		packet.SetParam( "continue_limit", continueLimit );
		
		if( option.sendBattleData )
		{
			// kpi_info is added only when the option is on, and it is the only field
			// CompressDelegate compresses.
			packet.SetParam( "kpi_info", Singleton< KPIManager >.GetInstance().GetBattleContinueInfo() );
		}
		if( _config.isShowConsole )
		{
			Singleton< KPIManager >.GetInstance().ShowLog();
		}
		packet.post( apiName, false, false, CompressDelegate, false );
	}
	
	private string encodeContinueId( string continueId, int battleId )
	{
		char[] chars = continueId.ToCharArray();
		byte[] bytes = new byte[ chars.Length ];
		int j = 0;
		foreach( char c in chars )
		{
			// Each char keeps only its low byte. This is exact for the ASCII made by
			// createRandomString and the digits and '*' added by createContinueId.
			bytes[ j++ ] = (byte)c;
		}
		// The bytes are transformed in place by PackUtility.cryptXOR_Signed keyed by battleId
		// before Base64 encoding.
		PackUtility.cryptXOR_Signed( bytes, 0, bytes.Length, battleId );
		return Convert.ToBase64String( bytes );
	}
	
	protected override void EndSubSceneNotify( SceneBase endScene, SceneBase.EndResult result )
	{
		System.Type type = endScene.GetType();
		int subSceneEndCode = result.EndCode;
		
		if( type == typeof( NetworkErrorHandler ) )
		{
			// NetworkErrorHandler ending with -1 or 2 leaves this scene as Back. Ending with 1
			// retries with a count one higher, which is persisted first so a resumed session
			// matches.
			if( subSceneEndCode == EndCode_Back || subSceneEndCode == EndCode_ByMino )
			{
				sceneExit( new SceneBase.EndResult( EndCode_Back ) );
			}
			else if( subSceneEndCode == 1 )
			{
				SystemData.StateInfo state = SystemData.State;
				state._continueBattleCount = retryCount = retryCount + 1;
				SystemData.State = state;
				request();
				return;
			}
		}
		else if( type == typeof( GetUserData ) )
		{
			// ドラゴン購入の確認
			sceneDialogBox( "couldNotContinueCauseShortageCrystal" , new DialogBoxBase.OnFinish( buyMinoDialogDelegate ), "need_point", new string[]{ UserData.ClippedPaidPoint.ToString() } );
		}
	}
}
