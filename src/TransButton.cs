/*
 * Makes its GameObject into a touch button. Awake picks up any existing BoxCollider and binds
 * button messages with no handler, the Delegate setter binds again with the given handler, and
 * createCollision or SetSizeCollision shape the trigger box that receives touches.
 */
using UnityEngine;

public class TransButton : MonoBehaviour {

	protected BoxCollider box = null;
	protected UIMessage.EventHandler btnDelegate = null;

	//-------------------------------------------------------------------------
	// ゲッタ
	//-------------------------------------------------------------------------
	public UIMessage.EventHandler Delegate
	{
		get
		{
			return btnDelegate;
		}
		set
		{
			UIMessageManager.BindButtonMessage<BoxCollider>(null, this.gameObject, value);
			btnDelegate = value;
		}
	}

	public BoxCollider Collider
	{
		get
		{
			return box;
		}
	}

	//-------------------------------------------------------------------------
	// イベント
	//-------------------------------------------------------------------------
	void Awake()
	{
		box = this.gameObject.GetComponent<BoxCollider>();
		// Binds with no handler at startup; assigning Delegate later binds again with one.
		UIMessageManager.BindButtonMessage<BoxCollider>(null, this.gameObject);
	}

	//-------------------------------------------------------------------------
	// ボタン作成
	//-------------------------------------------------------------------------
	public void CreateBtn( int width, int height )
	{
		createCollision(width, height, UIWidget.Pivot.Center);
	}

	//-------------------------------------------------------------------------
	// ボタン表示切り替え
	//-------------------------------------------------------------------------
	public void SetVisible( bool flg )
	{
		VersionUtility.SetActive( this.gameObject, flg );
	}

	//-------------------------------------------------------------------------
	// ボタンのコリジョン範囲変更
	//-------------------------------------------------------------------------
	public void SetSizeCollision( int width, int height, UIWidget.Pivot pivot  ){
		// Needs a box from Awake or createCollision. Only the Center and TopLeft pivots set the
		// center; any other pivot logs an error and keeps the previous center.
		box.size = new Vector3( width, height, 0);

		switch(pivot)
		{
		case UIWidget.Pivot.Center:
			box.center = Vector3.zero;
			break;
		case UIWidget.Pivot.TopLeft:
			// Halves use integer division: width 100 and height 41 give center (50, -20), so odd
			// sizes round toward zero.
			box.center = new Vector3( width/2, -height/2, 0);
			break;
		default:
			Debug.LogError("createCollision() unsupported Pivot: " + pivot.ToString());
			break;
		}
	}

	//-------------------------------------------------------------------------
	// ボタンのコリジョン設定
	//-------------------------------------------------------------------------
	public BoxCollider createCollision(
		int width, int height, UIWidget.Pivot pivot )
	{
		if(box != null){
			// Any previous collider, including one found in Awake, is destroyed and replaced by a
			// new trigger box.
			Destroy(box);
		}

		if(this.gameObject == null){
			return null;
		}

		box = this.gameObject.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3( width, height, 0);

		switch(pivot)
		{
		case UIWidget.Pivot.Center:
			box.center = Vector3.zero;
			break;
		case UIWidget.Pivot.TopLeft:
			box.center = new Vector3( width/2, -height/2, 0);
			break;
		default:
			// An unsupported pivot still returns the new box, with its default center.
			Debug.LogError("createCollision() unsupported Pivot: " + pivot.ToString());
			break;
		}

		return box;
	}
}
