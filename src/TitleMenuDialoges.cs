/*
 * Handles title-menu button clicks. The button's name picks a dialog key and, for privacy and
 * terms, a URL from TxtLib. A non-empty URL opens in the browser instead of a dialog. Otherwise
 * the GUIManager, fetched once into a static field, opens the dialog for the key.
 */
using UnityEngine;

public class TitleMenuDialoges : MonoBehaviour {
	
	private static GUIManager _guiMng;
	private string url = "";

	private static void initGUIMng(){
		_guiMng = Singleton<GUIManager>.GetInstance();

	}
	
	public void OnClickButton(GameObject go) {

		if(_guiMng == null)
		initGUIMng ();

		Debug.Log ("OnClick");
		string key;
		switch(go.name) {
		case "DialogOfCopyRight":
			key = "Copyright";
			url = string.Empty;
			break;
		case "DialogOfPrivacy":
			key = "PrivacyPolicy";
			url = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.UrlLib, "UrlPrivacy");
			break;
		case "DialogOfRule":
			key = "UsePolicy";
			url = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.UrlLib, "UrlTerms");
			break;
		case "DialogOfCredit":
		// Any unknown button name falls through to the credit dialog.
		default:
			key = "Credit";
			url = string.Empty;
			break;
		}
		if (!string.IsNullOrEmpty(url))
		{
			Application.OpenURL(url);
			return;
		}
		DialogBase d = _guiMng.CreateDialog(key);
		d.Open(0.15f);
	}
}
