/*
 * Builds a four-digit skill ID picker: CreateDialog spawns the dialog, an up and a down button per
 * digit and the labels, then SetValue shows the starting ID. Each button press adds or subtracts a
 * power of ten to tmpInput, clamped to 0..9999. SetDialogNumber then rewrites the digit labels and
 * looks the ID up in SkillData for its name and warning. Init must run before CreateDialog, and
 * SetValue needs the labels that CreateDialog makes.
 */
using UnityEngine;

public class DebugResourceTest2Dialog : MonoBehaviour {
	GameObject parent;
	UIAtlas atlas;
	GUIManager guiMng;
	GameObject dialog;
	UILabel[] idLabel;
	UILabel skillName;
	UILabel skillWarning;

	/// <summary>
	/// Current ID shown by the dialog, kept within 0 to 9999 by the button handlers.
	/// </summary>
	int tmpInput;

	public DebugResourceTest2Dialog () { }

	public void Init (GameObject parent, UIAtlas atlas, GUIManager guiMng) {
		this.parent = parent;
		this.atlas = atlas;
		this.guiMng = guiMng;
	}
	
	/**
	 * スキルIDダイアログ呼び出し
	 */
	public void CreateDialog (int id) {
		dialog = guiMng.CreateObject ("SkillDialog", parent);
		
		CreateButton ();
		CreateLabel ();

		SetValue (id);
	}

	/**
	 * スキルIDダイアログ消去
	 */
	public void RemoveDialog () {
		if (idLabel != null) {
			for (int i = 0; i < idLabel.Length; i++) {
				Destroy (idLabel [i].gameObject);
				idLabel [i] = null;
			}
			idLabel = null;
		}
		if (skillName != null) {
			Destroy (skillName.gameObject);
		}
		if (skillWarning != null) {
			Destroy (skillWarning.gameObject);
		}
		if (dialog != null) {
			GameObject.Destroy (dialog);
		}
	}
	
	public int GetValue () {
		return tmpInput;
	}
	
	public void SetValue (int id) {
		tmpInput = id;

		SetDialogNumber (tmpInput);
	}

	/**
	 * ボタン作成
	 */
	void CreateButton () {
		GameObject	btn;

		// Index i is the digit's power of ten: i = 0 sits rightmost at x = 105 and i = 3 at x =
		// -195. The index is carried in the button name for the handlers to parse.
		for (int i = 0; i < 4; i++) {
			btn = guiMng.CreateButton ("Up" + i, dialog, this.gameObject ,"TouchUp", 
				atlas, "btn05", "btn07", "");
			btn.transform.localPosition = new Vector3 (105 - i * 100, 5, 5);
			btn = guiMng.CreateButton ("Down" + i, dialog, this.gameObject ,"TouchDown", 
				atlas, "btn06", "btn08", "");
			btn.transform.localPosition = new Vector3 (105 - i * 100, -125, 5);	
		}
	}

	/**
	 * スキルIDダイアログラベル作成
	 */
	void CreateLabel () {
		idLabel = new UILabel[4];
		for (int i = 0; i < idLabel.Length; i++) {
			idLabel [i] = guiMng.CreateLabel ("DialogID" + i, dialog, 
				new Vector3 (138 - i * 100, -86, 5), "0", UIWidget.Pivot.Center);
			idLabel [i].transform.localScale = new Vector3 (60, 60, 1);
		}
		skillName = guiMng.CreateLabel("SkillName", dialog,
		                             new Vector3(0,-220,40.5f),"なし", UIWidget.Pivot.Center);

		skillWarning = guiMng.CreateLabel("SkillName", dialog,
		                             new Vector3(0,-250,40.5f),"なし", UIWidget.Pivot.Center);
	}

	/**
	 * 上向きのボタンを押した場合
	 */
	void TouchUp (GameObject obj) {
		// "Up2" gives 2, so plus becomes 100; 9950 plus 100 gives 10050, clamped to 9999.
		int num = int.Parse (obj.name.Substring(2));	// 桁数
		
		// 桁数によって値を変える
		int plus = 1;
		for (int j = 0; j < num; j++) {
			plus *= 10;
		}
		tmpInput += plus;
		if (9999 <= tmpInput) {
			tmpInput = 9999;	// 上限
		}

		// テキスト変更
		SetDialogNumber (tmpInput);
	}
	
	/**
	 * 下向きのボタンを押した場合
	 */
	void TouchDown (GameObject obj) {
		// "Down1" gives 1, so plus becomes 10; 5 minus 10 gives -5, clamped to 0.
		int num = int.Parse (obj.name.Substring(4));	// 桁数
		
		// 桁数によって値を変える
		int plus = 1;
		for (int j = 0; j < num; j++) {
			plus *= 10;
		}
		tmpInput -= plus;
		if (tmpInput < 0) {
			tmpInput = 0;	// 下限
		}

		// テキスト変更
		SetDialogNumber (tmpInput);
	}
	
	/**
	 * ダイアログ数値変更
	 */
	void SetDialogNumber (int tmp) {
		int tmpInputNum = tmp;
		// The lowest digit goes to idLabel[0], so 1234 fills the labels with 4, 3, 2, 1.
		for (int i = 0; i < idLabel.Length; i++) {
			idLabel [i].text = (tmpInputNum % 10).ToString ();
			tmpInputNum = tmpInputNum / 10;
		}
		SetSkillName (tmpInput);
	}

	/**
	 * スキル名取得
	 */
	void SetSkillName (int tmp) {
		SkillData.Info skill = SkillData.GetSkill(tmp);
		if (skill != null) {
			skillName.text = "スキル名: " + skill.Name;
			// The warning label shows only when bit value 4 of useFlag is set; an unknown ID hides
			// it and shows なし.
			if ((skill.useFlag & 4) != 0) {
				VersionUtility.SetActive (skillWarning.gameObject, true);
			} else {
				VersionUtility.SetActive (skillWarning.gameObject, false);
			}
		} else {
			VersionUtility.SetActive (skillWarning.gameObject, false);
			skillName.text = "なし";
		}
	}
}
