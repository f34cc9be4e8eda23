/*
 * Shows a four-digit number picker with an up and a down button per digit, and calls back its
 * owner on decide or cancel. Init stores the parent, atlas, GUI manager and both callbacks, and
 * must run before CreateDialog. CreateDialog builds the background, buttons and digit labels, then
 * shows the given value. Each up or down press changes tmpInput by a power of ten, clamped to
 * 0-9999, and redraws the digits. Decide and cancel destroy the dialog first and then invoke the
 * callback; tmpInput survives this, so GetValue still returns the chosen number.
 */
using UnityEngine;

public class DebugNumberDialog : MonoBehaviour {

	GameObject parent;
	UIAtlas atlas;
	GUIManager guiMng;
	GameObject dialog;
	UISlicedSprite bg;
	UILabel[] idLabel;
	/// <summary>
	/// The value being edited; it is kept after RemoveDialog so the decide callback can read it.
	/// </summary>
	int tmpInput;

	public delegate void ButtonDelegate ();
	ButtonDelegate decide;
	ButtonDelegate cancel;

	public void Init( GameObject parent, UIAtlas atlas, GUIManager guiMng, ButtonDelegate decide, ButtonDelegate cancel ){

		this.parent = parent;
		this.atlas = atlas;
		this.decide = decide;
		this.cancel = cancel;
		this.guiMng = guiMng;
	}

	public void CreateDialog( int id ){
		dialog = guiMng.CreateObject( "NumberDialog", parent );
		
		bg = guiMng.CreateSprite<UISlicedSprite>("DialogBack", dialog, atlas, "Background", new Vector3(0f,0f,50f), UIWidget.Pivot.Center );
		bg.depth = -1;
		bg.transform.localPosition = new Vector3(0f,0f,50f);
		bg.transform.localScale = new Vector3(480f,320f,1.0f );


		CreateButton();

		CreateLabel();

		SetValue( id );
	}

	public void RemoveDialog(){

		if( bg != null ){
			GameObject.Destroy( bg.gameObject );
		}
		if( idLabel != null ){
			for( int i = 0; i < idLabel.Length; i++ ){
				GameObject.Destroy( idLabel[i].gameObject );
				idLabel[i] = null;
			}
			idLabel = null;
		}

		if( dialog != null ){
			GameObject.Destroy( dialog );
		}
	}

	public int GetValue(){
		return tmpInput;
	}

	public void SetValue( int id ){
		tmpInput = id;
		SetDialogNumber( tmpInput );
	}

	void CreateButton(){
		GameObject go;
		// Button i changes the 10^i digit. With x = 125 - i*100, Up0 and Down0 sit on the right,
		// above and below the ones-digit label. Each button names its handler by string.
		for( int i = 0; i < 4 ; i++ ){
			go = guiMng.CreateButton("Up"+i, dialog, this.gameObject, "TouchUp", atlas, "btn05", "btn07", "" );
			go.transform.localPosition = new Vector3(125-(i*100),145,5);
			go = guiMng.CreateButton("Down"+i, dialog, this.gameObject, "TouchDown", atlas, "btn06", "btn08", "" );
			go.transform.localPosition = new Vector3(125-(i*100),20,5);
		}
		go = guiMng.CreateButton("DecideBtn", dialog, this.gameObject, "DecideNumber", atlas, "btn03", "btn04", "" );
		go.transform.localPosition = new Vector3(-200,-100,10);
		guiMng.CreateLabel("DicideTxt", dialog, new Vector3(-200+35,-100-10,5), "決定", UIWidget.Pivot.TopLeft );
		go = guiMng.CreateButton("CancelBtn", dialog, this.gameObject, "CancelNumber", atlas, "btn03", "btn04", "" );
		go.transform.localPosition = new Vector3(100,-100,10);
		guiMng.CreateLabel("CancelTxt", dialog, new Vector3(100,-100-10,5), "キャンセル", UIWidget.Pivot.TopLeft );
	}

	void CreateLabel(){
		idLabel = new UILabel[4];
		for( int i = 0; i < idLabel.Length; i++ ){
			// Label i shows digit i counted from the right, in the same column as button i.
			idLabel[i] = guiMng.CreateLabel( "DialogID"+i, dialog, new Vector3(138-(i*100),86,5), "0", UIWidget.Pivot.TopLeft );
			idLabel[i].transform.localScale = new Vector3(60,60,1);
		}

	}
	

	/// <summary>
	/// "Up2" from index 2 gives 2, so p is 100. The sum is capped, so 9950 + 100 gives 9999 rather
	/// than wrapping.
	/// </summary>
	void TouchUp( GameObject obj ){
		int v = int.Parse(obj.name.Substring( 2 ));
		int p = 1 ;
		for(int i = 0; i < v; i++){
			p *= 10 ;
		}
		tmpInput += p;
		if( 10000 <= tmpInput ){
			tmpInput = 9999;
		}
		SetDialogNumber( tmpInput );
	}

	/// <summary>
	/// "Down" is four characters, so "Down3" gives p = 1000; results below 0 clamp to 0.
	/// </summary>
	void TouchDown( GameObject obj ){
		int v = int.Parse(obj.name.Substring( 4 ));
		int p = 1 ;
		for( int i = 0; i < v; i++ ){
			p *= 10 ;
		}
		tmpInput -= p;
		if( tmpInput < 0 ){
			tmpInput = 0;
		}
		SetDialogNumber( tmpInput );
	}

	void SetDialogNumber( int tmp){
		int c = tmp;

		// Writes the lowest digit first: 1234 gives labels "4", "3", "2", "1". Digits beyond the
		// fourth are not shown.
		for( int i = 0; i < idLabel.Length; i++){
			idLabel[i].text = (c%10).ToString();
			c = c/10;
		}
	}

	/// <summary>
	/// RemoveDialog runs before the callback, so the dialog is already gone when the callback runs,
	/// but GetValue still returns tmpInput.
	/// </summary>
	void DecideNumber(){
		RemoveDialog();
		decide();
	}
	void CancelNumber(){
		RemoveDialog();
		cancel();
	}
}
