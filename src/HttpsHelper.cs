/*
 * Supplies key bytes for HTTPS connections. It returns null on the production server or any server
 * not listed here; otherwise it Base64-decodes each listed string and passes it through
 * PackUtility.cryptDataFromKey.
 */
using UnityEngine;


public class HttpsHelper {
	
	
	public static byte[][] getHttpsPublicKeysBytes(){


		
		// 本番サーバーだったら無視.
		
		Configure config = AccessInstance<Configure>.access();
		
		// 証明書チェックありの場合
		if ( config.isProductServerURL() )	return null;	// 本番環境の場合は証明書チェック有での通信となる。
		
		string[] strs;
		if ( "test.game-server.example" == config.serverURL ){							// QA

			
			strs = new string[1]{
				"yqN30DkHdYCUzlYV+LXO6fdPWG0AP0LtOlGZqkxSE74t0fPZftusrRBjGZ6omAMSELC7a/nUkJjjKCY2" +
					"tNeBQt8iF37rpzt6MJL9a/KR1N9bvWYyoya4z9V6D0ASiplxzKcV0ogXv1STiqL/Nz1S2ZnIZOUveLkt" +
					"c2v1F/sK3PDkSkICHDPUPxQbCnfoRHLOnyoAq3wgyKPvUHoySqKUc+K7",
			};										// ローカルで取得したAndroid、iOSのローカル証明書を使用
		}
		else	return null;
		
		// One output slot per listed string, filled in list order. Each decoded buffer is given to
		// cryptDataFromKey over its full length before it is stored.
		byte[][] bytes = new byte[strs.Length][];
		int idx = 0;
		foreach( string str in strs ) {
			byte[] key = System.Convert.FromBase64String(str);
			PackUtility.cryptDataFromKey(false, key, 0, key.Length, "YOUR_SSL_KEY_PASSPHRASE", true );
			bytes[idx++] = key;
		}
		return bytes;
	}
}
