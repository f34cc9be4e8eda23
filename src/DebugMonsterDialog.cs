/*
 * Builds a debug dialog for choosing a monster ID and level digit by digit, and shows the chosen
 * monster's name, HP, attack and defence. Init must run first to supply the parent object, atlas,
 * GUI manager and the decide, remove and cancel callbacks used by CreateDialog and the buttons.
 * Each digit button changes tmpID or tmpLevel by a power of ten, clamps the result and redraws
 * four digit labels; a new ID also looks up the monster info the status labels are computed from.
 * The bottom buttons tear the dialog down and then call their callback.
 */
using UnityEngine;

public class DebugMonsterDialog:MonoBehaviour{

	private GameObject		dialog;
	private UISlicedSprite	bg;

	private UILabel[]		idLabel;
	private UILabel[]		levelLabel;
	private UILabel			monsName;
	private UILabel			hpLabel;
	private UILabel			attackLabel;
	private UILabel			defenceLabel;
	private int				tmpID;
	private int				tmpLevel;

	private GameObject		parent;
	private UIAtlas			atlas;
	private GUIManager		guiMng;
	/// <summary>
	/// Looked up again on every ID change; it is null when the ID has no monster, and then
	/// CalcStatus and the level cap are both skipped.
	/// </summary>
	private MonsterData.Info info;

	public delegate void	ButtonDelegate();
	private ButtonDelegate	decide;
	private ButtonDelegate	remove;
	private ButtonDelegate	cancel;

	public void Init( GameObject parent, UIAtlas atlas, GUIManager guiMng, ButtonDelegate decide,
	                 ButtonDelegate remove, ButtonDelegate cancel){
		this.parent		= parent;
		this.atlas		= atlas;
		this.guiMng		= guiMng;
		this.decide		= decide;
		this.remove		= remove;
		this.cancel		= cancel;
	}

	public void CreateDialog( int id, int level){
		dialog = guiMng.CreateObject ("MonsterDialog", parent);
		
		bg = guiMng.CreateSprite<UISlicedSprite> ("DialogBack", dialog, atlas, "Background",
		                                          new Vector3 (0, 0, 50), UIWidget.Pivot.Center);
		bg.depth = -1;
		bg.transform.localPosition = new Vector3 (0, -110, 50);
		bg.transform.localScale = new Vector3 (500, 560, 1);
		
		// The labels must exist before SetIDValue and SetLevelValue run, because those methods
		// write into the digit labels.
		CreateButton ();
		CreateLabel ();
		SetIDValue (id);
		SetLevelValue (level);				
	}

	public void RemoveDialog(){
		// Destroys the background, digit labels, name label and dialog root, then clears those
		// references; the null checks let it run again with nothing left to destroy.
		if (bg != null)	Destroy (bg.gameObject);
		if (idLabel != null)
			for (int i = 0; i < idLabel.Length; i++) {
				Destroy (idLabel [i].gameObject);
				idLabel [i] = null;
			}
		if (levelLabel != null)
			for (int i = 0; i < levelLabel.Length; i++) {
				Destroy (levelLabel [i].gameObject);
				levelLabel [i] = null;
			}
		if (monsName != null)	Destroy (monsName.gameObject);
		if (dialog != null)		Destroy (dialog);

		bg			= null;
		idLabel		= null;
		levelLabel	= null;
		monsName	= null;
		dialog		= null;
	}

	public int GetIDValue(){
		return tmpID;
	}

	public void SetIDValue( int id){
		// Non-positive IDs fall back to 1. There is no upper clamp here, so 12345 is kept as the
		// value but only 2345 is shown.
		if (0 < id)
			tmpID = id;
		else
			tmpID = 1;
		SetIDNumber (tmpID);
	}

	public int GetLevelValue(){
		return tmpLevel;
	}

	public void SetLevelValue( int level){
		// Non-positive levels fall back to 1; limitLv is applied only in TouchLevelUp, not here.
		if (0 < level)
			tmpLevel = level;
		else
			tmpLevel = 1;
		SetLevelNumber (tmpLevel);
	}

	private void CreateButton(){
		GameObject obj;
		// Column i edits the digit worth 10^i, and i is appended to each button name so the touch
		// handlers can read it back. Button x = 195 - 90i lines up with digit label i at 205 -
		// 90i.
		for (int i = 0; i < 4; i++) {
			obj = guiMng.CreateButton ("IDUp"+i, dialog, this.gameObject, "TouchIDUp", atlas, "btn05","btn07","");
			obj.transform.localPosition = new Vector3 (195 - (i * 90), 145, 5);
			obj.transform.localScale = new Vector3 (0.8f,0.8f,0.8f);
			obj = guiMng.CreateButton ("IDDown"+i, dialog, this.gameObject, "TouchIDDown", atlas, "btn06", "btn08", "");
			obj.transform.localPosition = new Vector3 (195 - (i * 90), 50, 5);
			obj.transform.localScale = new Vector3 (0.8f,0.8f,0.8f);
			
			obj = guiMng.CreateButton ("LevelUp"+i, dialog, this.gameObject, "TouchLevelUp", atlas, "btn05","btn07","");
			obj.transform.localPosition = new Vector3 (195 - (i * 90), -20, 5);
			obj.transform.localScale = new Vector3 (0.8f,0.8f,0.8f);
			obj = guiMng.CreateButton ("LevelDown"+i, dialog, this.gameObject, "TouchLevelDown", atlas, "btn06", "btn08", "");
			obj.transform.localPosition = new Vector3 (195 - (i * 90), -115, 5);
			obj.transform.localScale = new Vector3 (0.8f,0.8f,0.8f);
		}
		
		obj = guiMng.CreateButton ("DecideBtn", dialog, this.gameObject, "DecideMonID", atlas, "btn03", "btn04", "");
		obj.transform.localPosition = new Vector3 (-200, -320, 10);
		guiMng.CreateLabel ("DicideTxt", dialog, new Vector3 (-165, -330, 5), "決定", UIWidget.Pivot.TopLeft);
		
		obj = guiMng.CreateButton ("RemoveBtn", dialog, this.gameObject, "RemoveMonID", atlas, "btn03", "btn04", "");
		obj.transform.localPosition = new Vector3 (-50, -320, 10);
		guiMng.CreateLabel ("RemoveTxt", dialog, new Vector3 (-25, -330, 5), "はずす", UIWidget.Pivot.TopLeft);
		
		obj = guiMng.CreateButton ("CancelBtn", dialog, this.gameObject, "CancelMonID", atlas, "btn03", "btn04", "");
		obj.transform.localPosition = new Vector3 (100, -320, 10);
		guiMng.CreateLabel ("CancelTxt", dialog, new Vector3 (100, -330, 5), "キャンセル", UIWidget.Pivot.TopLeft);
		
	}

	private void CreateLabel(){
		idLabel = new UILabel[4];
		levelLabel = new UILabel[4];
		for (int i = 0; i < idLabel.Length; i++) {
			idLabel [i] = guiMng.CreateLabel ("DialogID" + i, dialog, new Vector3 (205 - (i * 90), 100, 5), "0", UIWidget.Pivot.TopLeft);
			idLabel [i].transform.localScale = new Vector3 (48, 48, 1); 
			levelLabel [i] = guiMng.CreateLabel ("DialogLevel" + i, dialog, new Vector3 (205 - (i * 90), -65, 5), "0", UIWidget.Pivot.TopLeft);
			levelLabel [i].transform.localScale = new Vector3 (48, 48, 1); 
		}
		guiMng.CreateLabel ("MonsterID", dialog, new Vector3 (-242, 90, 5), "モンスターID", UIWidget.Pivot.TopLeft);
		guiMng.CreateLabel ("MonsterLevel", dialog, new Vector3 (-242, -77, 5), "レベル", UIWidget.Pivot.TopLeft);
		
		monsName = guiMng.CreateLabel ("MonsterName", dialog, new Vector3 (0, -185, 5), "", UIWidget.Pivot.Center);
		monsName.transform.localScale = new Vector3 (29, 29, 1);
		
		hpLabel = guiMng.CreateLabel ("HPLabel", dialog, new Vector3 (-165, -230, 5), "HP:00000", UIWidget.Pivot.TopLeft);
		attackLabel = guiMng.CreateLabel ("AttackLabel", dialog, new Vector3 (40, -210, 5), "攻撃力:0000", UIWidget.Pivot.TopLeft);
		defenceLabel = guiMng.CreateLabel ("DefenceLabel", dialog, new Vector3 (40, -245, 5), "防御力:0000", UIWidget.Pivot.TopLeft);
	}

	private void TouchIDUp( GameObject obj){
		// obj is the pressed button. Dropping the four-character IDUp prefix leaves the column
		// index; for example, IDUp2 gives 2 and a step of 100.
		int level = int.Parse (obj.name.Substring (4));
		int tmpNum = 1;
		
		for (int i = 0; i < level; i++)
			tmpNum *= 10;
		
		tmpID += tmpNum;
		// Four digit labels can show at most 9999, so larger results are capped there.
		if (10000 <= tmpID)
			tmpID = 9999;
		
		SetIDNumber (tmpID);
	}

	private void TouchIDDown( GameObject obj){
		// IDDown is six characters long, so IDDown1 gives 1 and a step of 10; results below 1 are
		// raised to 1.
		int level = int.Parse (obj.name.Substring (6));
		int tmpNum = 1;
		
		for (int i = 0; i < level; i++)
			tmpNum *= 10;
		
		tmpID -= tmpNum;
		if (tmpID < 1)
			tmpID = 1;
		
		SetIDNumber (tmpID);
	}

	private void TouchLevelDown( GameObject obj){
		// LevelDown is nine characters long; the level never drops below 1.
		int level = int.Parse (obj.name.Substring (9));
		int tmpNum = 1;
		
		for (int i = 0; i < level; i++)
			tmpNum *= 10;
		
		tmpLevel -= tmpNum;
		if (tmpLevel < 1)
			tmpLevel = 1;
		
		SetLevelNumber (tmpLevel);
	}

	private void TouchLevelUp( GameObject obj){
		// LevelUp is seven characters long. The level is capped at the monster's limitLv only when
		// info exists; without info there is no upper bound.
		int level = int.Parse (obj.name.Substring (7));
		int tmpNum = 1;
		
		for (int i = 0; i < level; i++)
			tmpNum *= 10;
		
		tmpLevel += tmpNum;
		if (info != null && info.limitLv < tmpLevel)
			tmpLevel = info.limitLv;
		
		SetLevelNumber (tmpLevel);
	}

	private void SetIDNumber( int tmp){
		int tmpNum = tmp;

		for (int i = 0; i < idLabel.Length; i++) {
			// Fills the labels starting from the ones digit, so index 0 is the rightmost label;
			// 1234 gives 4, 3, 2, 1, and digits above the fourth are not shown.
			idLabel [i].text = (tmpNum % 10).ToString ();
			tmpNum /= 10;		
		}

        // Re-reading the info on every ID change keeps the name and stats in step with the ID.
        info = MonsterData.GetMonster((uint)tmp);

		if (info != null) {
			monsName.text = info.Name;
			
		} 
		else {
			monsName.text = "なし";
		}
		CalcStatus ();		
	}

	private void SetLevelNumber( int tmp){
		int tmpNum = tmp;
		
		for (int i = 0; i < levelLabel.Length; i++) {
			levelLabel [i].text = (tmpNum % 10).ToString ();
			tmpNum /= 10;		
		}
		
		CalcStatus ();
	}

	private void CalcStatus(){
		// Without info or a positive level, the stat labels keep their previous text.
		if (info == null || tmpLevel <= 0)
			return;

		hpLabel.text =		"HP:" + info.getHitPoint(tmpLevel,0);
		attackLabel.text =	"攻撃力:" + info.getAttackPoint(tmpLevel,0);
		defenceLabel.text =	"防御力:" + info.getDefensePoint(tmpLevel,0);
	}

	//button func
	private void DecideMonID(){

		// Teardown runs before the callback, but tmpID and tmpLevel are not cleared, so the
		// callback can still read them through GetIDValue and GetLevelValue.
		RemoveDialog ();
		decide ();
	}

	private void RemoveMonID(){
		RemoveDialog ();
		remove();
	}

	private void CancelMonID(){
		RemoveDialog ();
		cancel ();
	}
}
