/*
 * Runs a debug scene where a user picks up to five hero and five enemy monsters by ID and level,
 * plus a background, and passes each choice to a DebugBattle receiver. AwakeScene loads the atlas,
 * allocates the per-slot arrays and builds the UI from the static parts table; each button entry
 * in that table names its click handler by string. A slot click hides the main UI, opens the
 * shared monster dialog, and records the side in phase and the slot in select. The dialog's
 * decide, remove and cancel callbacks then read those two fields to update the matching arrays,
 * refresh every label row and show the UI again. The test buttons forward messages to the
 * GameObject obtained in StartScene, so StartScene must run before they are used.
 */
using UnityEngine;

public class DebugMonsterSelect : SceneBase
{
	/// <summary>
	/// Indexes m_tbleAtlas; Max_e is the count, so an entry added before it grows the array
	/// automatically.
	/// </summary>
	enum Atlas {
		Tex01_e,
		Max_e,
	}

    /// <summary>
    /// Scene state. Load_e lasts one frame. DialogHero_e and DialogEnemy_e tell SetMonster and
    /// RemoveMonsterID which side select refers to. DialogMonster_e is set after a successful pick,
    /// and DialogBG_e marks the background dialog.
    /// </summary>
    public enum Phase : int
    {
        Stop_e = 0,
        Load_e,
        Idle_e,
		DialogHero_e,
		DialogEnemy_e,
		DialogMonster_e,
		DialogBG_e,
        Exit_e,
    }

	public Phase phase;
	UIAtlas[] m_tbleAtlas= new UIAtlas[(int)Atlas.Max_e];
	/// <summary>
	/// Layout table for UILayoutBuilder, and its node names are load-bearing. CreateUI finds labels
	/// by "uiOffset/"+name, and OnClickPlayer and OnClickEnemy parse the slot number from the text
	/// after "PlayerBtn" and "EnemyBtn". The last string of each button is the method called on
	/// click. BackgroundID text must keep its six-character "ID:bg_" prefix, because
	/// OnClickBackground parses from index 6.
	/// </summary>
	static readonly UILayoutBuilder.UIPartsItem[] m_debugUIParts = new UILayoutBuilder.UIPartsItem[] {
        new UILayoutBuilder.UIPartsButton("PlayerBtn0",10,300,50,1, 0,"btn03","btn04", "OnClickPlayer"),
        new UILayoutBuilder.UIPartsText("PlayerTxt0",24,310,20.5f,1, Color.white,"Player1"),
		new UILayoutBuilder.UIPartsButton("PlayerBtn1",10,400,50,1, 0,"btn03","btn04", "OnClickPlayer"),
		new UILayoutBuilder.UIPartsText("PlayerTxt1",24,410,20.5f,1, Color.white,"Player2"),
		new UILayoutBuilder.UIPartsButton("PlayerBtn2",10,500,50,1, 0,"btn03","btn04", "OnClickPlayer"),
		new UILayoutBuilder.UIPartsText("PlayerTxt2",24,510,20.5f,1, Color.white,"Player3"),
		new UILayoutBuilder.UIPartsButton("PlayerBtn3",10,600,50,1, 0,"btn03","btn04", "OnClickPlayer"),
		new UILayoutBuilder.UIPartsText("PlayerTxt3",24,610,20.5f,1, Color.white,"Player4"),
		new UILayoutBuilder.UIPartsButton("PlayerBtn4",10,700,50,1, 0,"btn03","btn04", "OnClickPlayer"),
		new UILayoutBuilder.UIPartsText("PlayerTxt4",24,710,20.5f,1, Color.white,"Friend"),

		new UILayoutBuilder.UIPartsButton("EnemyBtn0",330,300,50,1, 0,"btn03","btn04", "OnClickEnemy"),
        new UILayoutBuilder.UIPartsText("EnemyTxt0",340,310,20.5f,1, Color.white,"Enemy1"),
		new UILayoutBuilder.UIPartsButton("EnemyBtn1",330,400,50,1, 0,"btn03","btn04", "OnClickEnemy"),
		new UILayoutBuilder.UIPartsText("EnemyTxt1",340,410,20.5f,1, Color.white,"Enemy2"),
		new UILayoutBuilder.UIPartsButton("EnemyBtn2",330,500,50,1, 0,"btn03","btn04", "OnClickEnemy"),
		new UILayoutBuilder.UIPartsText("EnemyTxt2",340,510,20.5f,1, Color.white,"Enemy3"),
		new UILayoutBuilder.UIPartsButton("EnemyBtn3",330,600,50,1, 0,"btn03","btn04", "OnClickEnemy"),
		new UILayoutBuilder.UIPartsText("EnemyTxt3",340,610,20.5f,1, Color.white,"Enemy4"),
		new UILayoutBuilder.UIPartsButton("EnemyBtn4",330,700,50,1, 0,"btn03","btn04", "OnClickEnemy"),
		new UILayoutBuilder.UIPartsText("EnemyTxt4",340,710,20.5f,1, Color.white,"Enemy5"),

		new UILayoutBuilder.UIPartsButton("BackgroundBtn",10,800,50,1, 0,"btn03","btn04", "OnClickBackground"),
		new UILayoutBuilder.UIPartsText("BackgroundTxt",30,810,20.5f,1, Color.white,"背景ID"),

        new UILayoutBuilder.UIPartsButton("DecideBtn",260,800,50,1, 0,"btn03","btn04", "OnClickDecide"),
        new UILayoutBuilder.UIPartsText("DecideTxt",285,810,20.5f,1, Color.gray, "スキル"),
		new UILayoutBuilder.UIPartsButton("MotionBtn",385,800,50,1, 0,"btn03","btn04", "OnClickMotion"),
        new UILayoutBuilder.UIPartsText("MotionTxt",388,810,20.5f,1, Color.yellow, "モーション"),
        new UILayoutBuilder.UIPartsButton("EffectBtn",510,800,50,1,0,"btn03","btn04", "OnClickEffect"),
		new UILayoutBuilder.UIPartsText("EffectTxt",513,810,20.5f,1, Color.yellow, "エフェクト"),
		new UILayoutBuilder.UIPartsButton("EffectBtn",260,870,50,1,0,"btn03","btn04", "OnClickSpecific"),
		new UILayoutBuilder.UIPartsText("EffectTxt",295,880,20.5f,1, Color.yellow, "固有"),

        new UILayoutBuilder.UIPartsText("PlayerID0",128,300,20.5f,1, Color.white,"ID:0000"),
        new UILayoutBuilder.UIPartsText("PlayerID1",128,400,20.5f,1, Color.white,"ID:0000"),
		new UILayoutBuilder.UIPartsText("PlayerID2",128,500,20.5f,1, Color.white,"ID:0000"),
		new UILayoutBuilder.UIPartsText("PlayerID3",128,600,20.5f,1, Color.white,"ID:0000"),
		new UILayoutBuilder.UIPartsText("PlayerID4",128,700,20.5f,1, Color.white,"ID:0000"),
		new UILayoutBuilder.UIPartsText("EnemyID0",448,300,20.5f,1, Color.white,"ID:0000"),
        new UILayoutBuilder.UIPartsText("EnemyID1",448,400,20.5f,1, Color.white,"ID:0000"),
		new UILayoutBuilder.UIPartsText("EnemyID2",448,500,20.5f,1, Color.white,"ID:0000"),
		new UILayoutBuilder.UIPartsText("EnemyID3",448,600,20.5f,1, Color.white,"ID:0000"),
		new UILayoutBuilder.UIPartsText("EnemyID4",448,700,20.5f,1, Color.white,"ID:0000"),

		new UILayoutBuilder.UIPartsText("PlayerName0",128,335,20.5f,1, Color.white,"なし"),
		new UILayoutBuilder.UIPartsText("PlayerName1",128,435,20.5f,1, Color.white,"なし"),
		new UILayoutBuilder.UIPartsText("PlayerName2",128,535,20.5f,1, Color.white,"なし"),
		new UILayoutBuilder.UIPartsText("PlayerName3",128,635,20.5f,1, Color.white,"なし"),
		new UILayoutBuilder.UIPartsText("PlayerName4",128,735,20.5f,1, Color.white,"なし"),
		new UILayoutBuilder.UIPartsText("EnemyName0",448,335,20.5f,1, Color.white,"なし"),
		new UILayoutBuilder.UIPartsText("EnemyName1",448,435,20.5f,1, Color.white,"なし"),
		new UILayoutBuilder.UIPartsText("EnemyName2",448,535,20.5f,1, Color.white,"なし"),
		new UILayoutBuilder.UIPartsText("EnemyName3",448,635,20.5f,1, Color.white,"なし"),
		new UILayoutBuilder.UIPartsText("EnemyName4",448,735,20.5f,1, Color.white,"なし"),

		new UILayoutBuilder.UIPartsText("BackgroundID",128,800,20.5f,1, Color.white,"ID:bg_001"),

		new UILayoutBuilder.UIPartsText("PlayerLeader0",128,351,20.5f,1, Color.white,""),
		new UILayoutBuilder.UIPartsText("PlayerLeader1",128,451,20.5f,1, Color.white,""),
		new UILayoutBuilder.UIPartsText("PlayerLeader2",128,551,20.5f,1, Color.white,""),
		new UILayoutBuilder.UIPartsText("PlayerLeader3",128,651,20.5f,1, Color.white,""),
		new UILayoutBuilder.UIPartsText("PlayerLeader4",128,751,20.5f,1, Color.white,""),
		new UILayoutBuilder.UIPartsText("EnemyLeader0",448,351,20.5f,1, Color.white,""),
		new UILayoutBuilder.UIPartsText("EnemyLeader1",448,451,20.5f,1, Color.white,""),
		new UILayoutBuilder.UIPartsText("EnemyLeader2",448,551,20.5f,1, Color.white,""),
		new UILayoutBuilder.UIPartsText("EnemyLeader3",448,651,20.5f,1, Color.white,""),
		new UILayoutBuilder.UIPartsText("EnemyLeader4",448,751,20.5f,1, Color.white,""),

		new UILayoutBuilder.UIPartsText("PlayerStatus0",128,365,20.5f,1, new Color(0.5f,1.0f,1.0f),""),
		new UILayoutBuilder.UIPartsText("PlayerStatus1",128,450,20.5f,1, new Color(0.5f,1.0f,1.0f),""),
		new UILayoutBuilder.UIPartsText("PlayerStatus2",128,550,20.5f,1, new Color(0.5f,1.0f,1.0f),""),
		new UILayoutBuilder.UIPartsText("PlayerStatus3",128,650,20.5f,1, new Color(0.5f,1.0f,1.0f),""),
		new UILayoutBuilder.UIPartsText("PlayerStatus4",128,765,20.5f,1, new Color(0.5f,1.0f,1.0f),""),
		new UILayoutBuilder.UIPartsText("EnemyStatus0",448,350,20.5f,1, new Color(0.5f,1.0f,1.0f),""),
		new UILayoutBuilder.UIPartsText("EnemyStatus1",448,450,20.5f,1, new Color(0.5f,1.0f,1.0f),""),
		new UILayoutBuilder.UIPartsText("EnemyStatus2",448,550,20.5f,1, new Color(0.5f,1.0f,1.0f),""),
		new UILayoutBuilder.UIPartsText("EnemyStatus3",448,650,20.5f,1, new Color(0.5f,1.0f,1.0f),""),
		new UILayoutBuilder.UIPartsText("EnemyStatus4",448,750,20.5f,1, new Color(0.5f,1.0f,1.0f),"")
 
	};
	/// <summary>
	/// Root returned by the layout builder; destroyed in DestroyScene.
	/// </summary>
	GameObject ui;
	/// <summary>
	/// The "uiOffset" child that holds all layout parts; it is deactivated while a dialog is open.
	/// </summary>
	GameObject offset;
	public DebugBattle receiver;
	GameObject parent;
	/// <summary>
	/// heroId through enemyLevel hold five slots each, with index 0-4 matching the numeric suffix
	/// of the layout names. An ID of 0, or one not found in MonsterData, shows as an empty slot.
	/// </summary>
	int[] heroId;
	int[] enemyId;
	int[] heroLeader;
	int[] enemyLeader;
	int[] heroLevel;
	int[] enemyLevel;
	UILabel[] heroNameLabel;
	UILabel[] enemyNameLabel;
	UILabel[] heroIdLabel;
	UILabel[] enemyIdLabel;
	UILabel[] heroLeaderLabel;
	UILabel[] enemyLeaderLabel;
	UILabel[] heroStatusLabel;
	UILabel[] enemyStatusLabel;
	UILabel bgTxt;
	/// <summary>
	/// tmpInput holds the ID of the slot being edited. select is that slot's index, read by
	/// SetMonster and RemoveMonsterID after the dialog returns.
	/// </summary>
	int tmpInput, select;
	DebugNumberDialog numberDialog;
	DebugMonsterDialog monsterDialog;

	// Use this for initialization
	protected override void AwakeScene()
	{

		// Must come before CreateUI, which passes this atlas to the layout builder and to both
		// dialogs.
		m_tbleAtlas[(int)Atlas.Tex01_e] = _resMng.LoadAtlas("DebugTex01");


		heroId = new int[5];
		enemyId = new int[5];
		heroLeader = new int[5];
		enemyLeader = new int[5];
		heroLevel = new int[5];
		enemyLevel = new int[5];

		CreateUI();
        
        // Held for one frame; UpdateScene then moves it to Idle_e.
        this.phase = Phase.Load_e;
    }

	// Use this for initialization
	protected override void StartScene()
	{
		// Target of the SendMessage calls from the test buttons; a click before this runs would
		// use a null parent.
		parent = getIO<GameObject>();

		return;
		
	}

	// Update is called once per frame
	protected override void UpdateScene()
	{
        // Only Load_e does work here; dialog phases change only through click handlers and dialog
        // callbacks.
        switch( this.phase ){
        case Phase.Load_e:
			phase = Phase.Idle_e;
            break;
		case Phase.Idle_e:
			break;
        }
    }

	protected override void DestroyScene()
	{
		if(ui != null){
			GameObject.Destroy(ui);
		}
    }

	/// <summary>
	/// Builds the layout, caches each slot's label components, and creates the two dialog
	/// components with this scene's methods as their callbacks.
	/// </summary>
	void CreateUI(){

		UILayoutBuilder menu= new UILayoutBuilder();
		
		ui = menu.buildUILayout(m_debugUIParts,m_tbleAtlas,this.gameObject);
		offset = ui.transform.Find("uiOffset").gameObject;


		heroNameLabel = new UILabel[5];
		enemyNameLabel = new UILabel[5];
		heroIdLabel = new UILabel[5];
		enemyIdLabel = new UILabel[5];
		heroLeaderLabel = new UILabel[5];
		enemyLeaderLabel = new UILabel[5];
		heroStatusLabel = new UILabel[5];
		enemyStatusLabel = new UILabel[5];

		// Each Find depends on the exact names in m_debugUIParts; if a part is renamed, Find
		// returns null and the GetComponent call throws. Name, leader and status labels are
		// rescaled to 16, while ID labels keep the builder's scale.
		for( int i = 0; i < 5; i++){
			heroNameLabel[i] = ui.transform.Find("uiOffset/PlayerName"+i).GetComponent<UILabel>();
			enemyNameLabel[i] = ui.transform.Find("uiOffset/EnemyName"+i).GetComponent<UILabel>();
			heroNameLabel[i].transform.localScale = new Vector3(16,16,1.0f);
			enemyNameLabel[i].transform.localScale = new Vector3(16,16,1.0f);
			heroIdLabel[i] = ui.transform.Find("uiOffset/PlayerID"+i).GetComponent<UILabel>();
			enemyIdLabel[i] = ui.transform.Find("uiOffset/EnemyID"+i).GetComponent<UILabel>();
			heroLeaderLabel[i] = ui.transform.Find("uiOffset/PlayerLeader"+i).GetComponent<UILabel>();
			enemyLeaderLabel[i] = ui.transform.Find("uiOffset/EnemyLeader"+i).GetComponent<UILabel>();
			heroLeaderLabel[i].transform.localScale = new Vector3(16,16,1.0f);
			enemyLeaderLabel[i].transform.localScale = new Vector3(16,16,1.0f);
			heroStatusLabel[i] = ui.transform.Find("uiOffset/PlayerStatus"+i).GetComponent<UILabel>();
			enemyStatusLabel[i] = ui.transform.Find("uiOffset/EnemyStatus"+i).GetComponent<UILabel>();
			heroStatusLabel[i].transform.localScale = new Vector3(16,16,1.0f);
			enemyStatusLabel[i].transform.localScale = new Vector3(16,16,1.0f);
		}
		bgTxt = ui.transform.Find("uiOffset/BackgroundID").GetComponent<UILabel>();

		// The number dialog serves only the background; DecideBackground reads its value after the
		// dialog closes.
		numberDialog = gameObject.AddComponent<DebugNumberDialog>();
		numberDialog.Init( ui, m_tbleAtlas[(int)Atlas.Tex01_e], _guiMng, DecideBackground, Cancel );

		monsterDialog = gameObject.AddComponent<DebugMonsterDialog>();
		// The monster dialog is shared by all ten slots; select and phase are set before
		// CreateDialog to say which slot it edits.
		monsterDialog.Init( ui, m_tbleAtlas[(int)Atlas.Tex01_e], _guiMng, DecideMonsterID, RemoveMonsterID, Cancel );

	}


	/// <summary>
	/// Substring(9) skips "PlayerBtn", so "PlayerBtn3" gives slot 3. The main UI is hidden before
	/// the dialog opens with that slot's current ID and level.
	/// </summary>
	void OnClickPlayer( GameObject obj ){
		int i = int.Parse(obj.name.Substring( 9 ));
		tmpInput = heroId[i];
		select = i;
		HideObject();
		monsterDialog.CreateDialog(tmpInput,heroLevel[i] );
		this.phase = Phase.DialogHero_e;
	}

	/// <summary>
	/// "EnemyBtn" is 8 characters, so "EnemyBtn0" gives slot 0.
	/// </summary>
	void OnClickEnemy( GameObject obj ){
		int i = int.Parse(obj.name.Substring( 8 ));
		tmpInput = enemyId[i];
		select = i;
		HideObject();
		monsterDialog.CreateDialog(tmpInput,enemyLevel[i] );
		this.phase = Phase.DialogEnemy_e;
	}

	void OnClickBackground( GameObject obj ){
		HideObject();
		// Parses the current label: "ID:bg_001" from index 6 is "001", so the dialog opens at 1.
		numberDialog.CreateDialog( int.Parse(bgTxt.text.Substring( 6 ) ) );
		this.phase = Phase.DialogBG_e;
	}

	/// <summary>
	/// Checks the ID against MonsterData before storing it. On an unknown ID the slot is left
	/// unchanged, the error dialog is shown and the phase stays as it was.
	/// </summary>
	void SetMonster( int id ,int level){
		MonsterData.Info info = MonsterData.GetMonster( (uint)id );

		if( info != null ){
			// Any phase other than DialogHero_e writes to the enemy side.
			if( this.phase == Phase.DialogHero_e ){
				heroId[select] = id;
				heroLevel[select] = level;
			}else{
				enemyId[select] = id;
				enemyLevel[select] = level;
			}
			// All four label sets are refreshed, because name, leader and status all depend on the
			// ID and level.
			SetIdLabel();
			SetMonsterNameLabel();
			SetLeaderLabel();
			SetStatusLabel();
			// Sends both full ID arrays, not only the changed slot.
			receiver.DebugLoadMonster( heroId, enemyId );
			this.phase = Phase.DialogMonster_e;
		}else{
			sceneDialogBox( "errMonsterDidNotExist", DialogOnClick, null, new string[]{ "" } );
		}
	}

	/// <summary>
	/// Stores the caller's arrays themselves, not copies, so later slot edits here write into them.
	/// Levels are untouched; name and status labels use the current level arrays.
	/// </summary>
	public void SetMonsterID(int[] hero, int[] enemy){
		heroId = hero;
		enemyId = enemy;
		SetIdLabel();
		SetMonsterNameLabel();
		SetLeaderLabel();
		SetStatusLabel();
	}

	/// <summary>
	/// Also stores the caller's arrays by reference; IDs are untouched, and every label set is
	/// rebuilt from the new levels.
	/// </summary>
	public void SetMonsterLevel(int[] hero, int[] enemy){
		heroLevel = hero;
		enemyLevel = enemy;
		SetIdLabel();
		SetMonsterNameLabel();
		SetLeaderLabel();
		SetStatusLabel();
	}

	/// <summary>
	/// Only relabels; unlike SetBackground, it neither shows the UI nor notifies the receiver.
	/// </summary>
	public void SetBackGroundID(string id){
		bgTxt.text = "ID:"+id;
	}

	/// <summary>
	/// Called after the number dialog closes, so the main UI is shown again before the receiver
	/// loads the background.
	/// </summary>
	void SetBackground( string bgid ){
		VersionUtility.SetActive( offset, true );
		receiver.DebugLoadBackground( bgid );
		bgTxt.text = "ID:"+bgid;
	}


	void SetIdLabel(){
		for( int i = 0; i < 5; i++ ){
			// "0000" pads to four digits, so 42 becomes "ID:0042"; larger values print in full.
			heroIdLabel[i].text = "ID:"+heroId[i].ToString("0000");
			enemyIdLabel[i].text = "ID:"+enemyId[i].ToString("0000");
		}
	}

	/// <summary>
	/// A slot whose ID has no MonsterData entry, including 0, gets the same placeholder text the
	/// layout starts with.
	/// </summary>
	void SetMonsterNameLabel(){
		for( int i = 0; i < 5; i++ ){
			MonsterData.Info info =MonsterData.GetMonster( (uint)heroId[i] ); 
			if( info != null ){
				heroNameLabel[i].text = info.Name +" Lv:"+heroLevel[i];
			}else{
				heroNameLabel[i].text = "なし";
			}
			info =MonsterData.GetMonster( (uint)enemyId[i] ); 
			if( info != null ){
				enemyNameLabel[i].text = info.Name +" Lv:"+enemyLevel[i];
			}else{
				enemyNameLabel[i].text = "なし";
			}
		}
	}

	/// <summary>
	/// Only hero slots 0 and 4 get a leader skill; other hero slots and all enemy slots keep their
	/// leader value and label. If the skill ID is non-zero but SkillData has no entry, the label
	/// keeps its previous text.
	/// </summary>
	void SetLeaderLabel(){
		int[] heroIndex = new int[]{0,4};
		for( int i = 0; i < heroIndex.Length; i++ ){
			MonsterData.Info info =MonsterData.GetMonster( (uint)heroId[heroIndex[i]] ); 
			if( info != null ){
				heroLeader[heroIndex[i]] = info.skillIdLeader;
				if(heroLeader[heroIndex[i]] != 0){
					SkillData.Info skillInfo = SkillData.GetSkill( heroLeader[heroIndex[i]] );
					if( skillInfo != null){
						heroLeaderLabel[heroIndex[i]].text = skillInfo.Name;
					}
				}else{
					heroLeaderLabel[heroIndex[i]].text = "";
				}
			}else{
				heroLeader[heroIndex[i]] = 0;
				heroLeaderLabel[heroIndex[i]].text = "";
			}
		}
	}

	/// <summary>
	/// These getters return the internal arrays themselves, so the caller sees later edits and can
	/// change them.
	/// </summary>
	public int[] GetHeroLeader(){
		return heroLeader;
	}

	public int[] GetEnemyLeader(){
		return enemyLeader;
	}

	public int[] GetHeroLevel(){
		return heroLevel;
	}

	public int[] GetEnemyLevel(){
		return enemyLevel;
	}

	/// <summary>
	/// Loops over each ID array's length rather than a fixed 5, so arrays passed to SetMonsterID or
	/// UpdateID decide how many rows are written. The matching level array must be at least that
	/// long. Every stat getter receives 0 as its second argument.
	/// </summary>
	void SetStatusLabel(){
		for( int i = 0; i < heroId.Length; i++){
			MonsterData.Info info = MonsterData.GetMonster( (uint)heroId[i] ); 
			if( info != null ){
				heroStatusLabel[i].text = "HP:"+info.getHitPoint( heroLevel[i], 0 )
					+"\n攻撃力:"+info.getAttackPoint( heroLevel[i], 0 )
					+" 防御力:"+info.getDefensePoint( heroLevel[i], 0 )+"\n";
			}else{
				heroStatusLabel[i].text = "";
			}
		}
		for( int i = 0; i < enemyId.Length; i++){
			MonsterData.Info info =MonsterData.GetMonster( (uint)enemyId[i] ); 
			if( info != null ){
				enemyStatusLabel[i].text = "HP:"+info.getHitPoint( enemyLevel[i], 0 )
					+"\n攻撃力:"+info.getAttackPoint( enemyLevel[i], 0 )
					+" 防御力:"+info.getDefensePoint( enemyLevel[i], 0 )+"\n";
			}else{
				enemyStatusLabel[i].text = "";
			}
		}
	}

	/// <summary>
	/// Same effect as SetMonsterID: the caller's arrays are kept by reference and every label set
	/// is rebuilt.
	/// </summary>
	public void UpdateID(int[] hero,int[] enemy){
		heroId = hero;
		enemyId = enemy;

		SetIdLabel();
		SetMonsterNameLabel();
		SetLeaderLabel();
		SetStatusLabel();
	}

	/// <summary>
	/// Hides every layout part at once by deactivating their common parent; each dialog exit path
	/// turns it back on.
	/// </summary>
	void HideObject(){
		VersionUtility.SetActive( offset, false );
	}

	/// <summary>
	/// Each test button forwards a fixed message name to parent, where the receiving method is
	/// looked up by name at run time.
	/// </summary>
	void OnClickDecide(){
		parent.SendMessage("DoSkillTest");
	}

	void OnClickMotion(){
		parent.SendMessage("DoMotionTest");
	}

	void OnClickEffect(){
		parent.SendMessage("DoEffectTest");
	}

	void OnClickSpecific(){
		parent.SendMessage("DoSpecificTest");
	}

	/// <summary>
	/// Monster dialog decide callback; the UI is shown again whether or not SetMonster accepted the
	/// ID.
	/// </summary>
	void DecideMonsterID(){
		SetMonster(monsterDialog.GetIDValue(),monsterDialog.GetLevelValue());
		VersionUtility.SetActive( offset, true );
	}

	/// <summary>
	/// Acts only while a slot dialog is open. It clears the ID to 0 but keeps the level, so the
	/// slot then shows as empty.
	/// </summary>
	void RemoveMonsterID(){
		if( this.phase == Phase.DialogHero_e || this.phase == Phase.DialogEnemy_e ){
			if( this.phase == Phase.DialogHero_e ){
				heroId[select] = 0;
			}else{
				enemyId[select] = 0;
			}
			SetIdLabel();
			SetMonsterNameLabel();
			SetLeaderLabel();
			SetStatusLabel();
			receiver.DebugLoadMonster( heroId, enemyId );
			VersionUtility.SetActive( offset, true );
			this.phase = Phase.Idle_e;
		}
	}

	/// <summary>
	/// Pads to three digits: 7 gives "bg_007", while 1234 gives "bg_1234".
	/// </summary>
	void DecideBackground(){
		SetBackground( "bg_"+numberDialog.GetValue().ToString("000") );
	}

	/// <summary>
	/// Shared cancel callback for both dialogs; it restores the UI and returns to idle from any
	/// dialog phase.
	/// </summary>
	void Cancel(){
		VersionUtility.SetActive( offset, true );
		this.phase = Phase.Idle_e;
	}

	
	/// <summary>
	/// Callback for the error dialog raised by SetMonster; it takes no action.
	/// </summary>
	protected void DialogOnClick( DialogBoxBase instance, string key, int buttonIdx){
		
	}


	/// <summary>
	/// Public way back to Idle_e, for example after SetMonster has left the phase at
	/// DialogMonster_e.
	/// </summary>
	public void LoadEnd(){
		this.phase = Phase.Idle_e;
	}


}
