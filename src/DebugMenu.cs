/*
 * Debug menu scene that builds a column of buttons from a static layout table and, when a button
 * is pressed, asks a receiver object to switch to the matching debug page. AwakeScene loads the
 * atlas and builds the UI. StartScene then takes the receiver from the scene parameters, and the
 * handlers forward the chosen page with SendMessage, so they depend on StartScene having run.
 */
using UnityEngine;

/// <summary>デバックメニュー</summary>
public class DebugMenu : SceneBase{
	public enum Phase{
		Stop_e,
		Idle_e,
		Exit_e,
	}

	private enum Atlas{
		Tex01_e,

        Max_e
	}

	private Phase		phase		= Phase.Idle_e;
	/// <summary>
	/// Sized by Atlas.Max_e, so each Atlas entry placed before Max_e gets a slot; AwakeScene fills
	/// slot 0 with DebugTex01.
	/// </summary>
	private UIAtlas[]	m_tbleAtlas	= new UIAtlas[(int)Atlas.Max_e];

	private GameObject	ui			= null;
	/// <summary>
	/// Set in StartScene from ModeDebugPage.Param.parent; every page handler sends its message to
	/// this object.
	/// </summary>
	public GameObject	receiver	= null;

	// レイアウト作成用パーツリスト
	static readonly UILayoutBuilder.UIPartsItem[]	m_debugUIParts = new UILayoutBuilder.UIPartsItem[] {

		new UILayoutBuilder.UIPartsButton ("SkillTestBtn",	118f,	 30f, 1.0f, 1,0, 
			"btn01", "btn02", "ShowSkillPage"),
		new UILayoutBuilder.UIPartsText ("SkillTestTxt",	245f,	 68f, 0.5f, 1, Color.white, "スキル演出確認"),

        new UILayoutBuilder.UIPartsButton("SkillTestBtn",   118f,    150f, 1.0f, 1, 0,
            "btn01", "btn02", "ShowResourceTest2"),
        new UILayoutBuilder.UIPartsText("SkillTestTxt",     190f,    188f, 0.5f, 1, Color.white, "リソース確認ツール ver.2"),

        new UILayoutBuilder.UIPartsButton ("SkillTestBtn",	118f,	270f, 1.0f, 1,0, 
			"btn01", "btn02", "ShowRaidbossEncounter"),
        new UILayoutBuilder.UIPartsText ("SkillTestTxt",	245f,	308f, 0.5f, 1, Color.white, "レイドボス登場演出"),

        new UILayoutBuilder.UIPartsButton ("SkillTestBtn",	118f,	390f, 1.0f, 1,0, 
			"btn01", "btn02", "ShowTest"),
		new UILayoutBuilder.UIPartsText ("SkillTestTxt",	245f,	428f, 0.5f, 1, Color.gray, "テスト(未実装)"),

		new UILayoutBuilder.UIPartsButton ("SkillTestBtn",	118f,	512f, 1.0f, 1,0, 
			"btn01", "btn02", "ShowTest"),
		new UILayoutBuilder.UIPartsText ("SkillTestTxt",	245f,	548f, 0.5f, 1, Color.gray, "テスト(未実装)"),
	};

	/// <summary>Awake相当の処理はここに記述します</summary>
	protected override void AwakeScene (){
		m_tbleAtlas[(int)Atlas.Tex01_e]	= _resMng.LoadAtlas ("DebugTex01");

		CreateUI ();

		phase = Phase.Idle_e;
	}

	/// <summary>Start相当の処理はここに記述します</summary>
	protected override void StartScene (){
		ModeDebugPage.Param	param	= getIO<ModeDebugPage.Param>();
		receiver = param.parent;
	}
	
	/// <summary>Update相当の処理はここに記述します</summary>
	protected override void UpdateScene (){
		switch( phase){
		case Phase.Idle_e:
		break;
		}
	}

	/// <summary>廃棄時の処理はここに記述します</summary>
	protected override void DestroyScene (){
		// Only the root returned by the layout builder is destroyed here.
		if( ui != null){
			Destroy( ui);
		}
	}

	private void CreateUI(){
		UILayoutBuilder	builder	= new UILayoutBuilder();
		// Passes the part table and the atlases to the builder and keeps the returned root so
		// DestroyScene can remove it; the last string of each button entry matches a handler name
		// in this class.
		ui = builder.buildUILayout(m_debugUIParts, m_tbleAtlas, this.gameObject);
	}

	private void ShowSkillPage() {

		Debug.Log (receiver.name);
		// SendMessage calls ChangePhase with the page value on every component of the receiver,
		// and Unity logs an error if no component has that method.
		receiver.SendMessage ("ChangePhase", ModeDebugPage.Page.SkillPage_e); 		
	}

	private void ShowTest() {

	}

    private void ShowResourceTest2()
    {
        receiver.SendMessage("ChangePhase", ModeDebugPage.Page.ResourceTest2Page_e);
    }

    private void ShowRaidbossEncounter()
    {
        receiver.SendMessage("ChangePhase", ModeDebugPage.Page.RaidbossEncounter_e);
    }
}
