/*
 * Wraps a button GameObject and its message binding. SetPrefab must run first, because every other
 * member uses Model. It binds with no handler, and setting Delegate binds again with the handler
 * and keeps the returned root. EventEnabled does nothing until Delegate has been set.
 */
using UnityEngine;

// ボタン (SlideButtonを纏めたクラス)
public class SummonSlideButton
{
	public GameObject Model { get; set; }

	//-----------------------------------------------------
	protected UIMessageRoot	messRoot	= null;
	public UIMessage.EventHandler Delegate {
		set{ messRoot = UIMessageManager.BindButtonMessage<ImageButton>(null, Model, value); }
	}
	//-----------------------------------------------------
	public bool EventEnabled {
		set{ if( null != messRoot ) messRoot.IsEnabled = value; }
	}
	
	//-----------------------------------------------------
	public void SetPrefab(GameObject obj) {
		
		Model = obj;
		// The binding returned here is not kept, so EventEnabled cannot affect it.
		UIMessageManager.BindButtonMessage<ImageButton>(null, Model, null);
	}
	
	//-----------------------------------------------------
	public void SetVisible(bool flg) {
		VersionUtility.SetActive(Model, flg);
	}
	
	//-----------------------------------------------------
	public void SetScale(Vector3 scale) {
		Model.transform.localScale = scale;
	}
	
	//-----------------------------------------------------
	public void SetPosition(Vector3 pos) {
		Model.transform.localPosition = pos;
	}
	
	//-----------------------------------------------------
	public void Destroy() {
		
		if( null != Model ) {
			GameObject.Destroy(Model);
		}
	}
}
