/*
 * An error-message table: debug builds return the lookup key itself, and release builds read the
 * stored text, throwing KeyNotFoundException for a missing key.
 */
using UnityEngine;

#region XMLエラー用のクラス
public class XMLErrorNumContainer : XMLPlistContainer
{
    public XMLErrorNumContainer() : base()
    {
    }

	public override                     string  this[ string key ] {
		get {
			return Debug.isDebugBuild ? key : lib[ key ];
		}
	}

	public string this[ string apiName, string result_info ] {
		get {	
			// apiName "login" with result_info "3" looks up "login_3".
			return this[ apiName + "_" + result_info ];
		}
	}
}
#endregion
