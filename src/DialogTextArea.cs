/*
 * Resizes the BoxCollider on this object to the UIPanel's clip range every LateUpdate, so the
 * touch area follows the visible scroll region.
 */
using UnityEngine;

public class DialogTextArea : MonoBehaviour {

	private UIPanel mPanel;

	private void Awake() 
	{
		mPanel = GetComponent<UIPanel>();
	}

	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

	/**
	 * スクロール機能用で、コリジョンをUIPanelのサイズを常に受け取りたいため、更新処理後に実行して欲しい
	 */
	private void LateUpdate() 
	{
		UpdateBoxCollider();
	}
	
	/**
	 * コリジョンの自動調整
	 */
	private void UpdateBoxCollider()
	{
		BoxCollider collider = this.collider as BoxCollider;
		if(collider != null && mPanel != null)
		{
			// clipRange holds the center in x and y and the size in z and w; for example,
			// (0,10,300,400) gives center (0,10,0) and size (300,400,0).
			Vector4 aDrawRegion = mPanel.clipRange;
			collider.center = new Vector3(aDrawRegion.x, aDrawRegion.y);
			collider.size = new Vector3(aDrawRegion.z, aDrawRegion.w);
		}
	}
}
