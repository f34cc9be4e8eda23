/*
 * Debug scene panel that picks a battle motion and plays it on hero and enemy models held by the
 * battle object. AwakeScene builds the UI from the static part table. Named children are then
 * found by their "uiOffset/..." paths to show or hide per-slot buttons and to recolour the motion
 * labels. Choosing a motion only stores eMotionBattleID and highlights its label; the play buttons
 * then stop each targeted model's animation and start that motion. The play and back handlers do
 * nothing unless phase is Idle_e, which AwakeScene, TestEnd and DialogOnClick set.
 */
using Resource;
using UnityEngine;

public class DebugResourceTest2MotionSelect : DebugTestSelectBase
{
    public enum Phase
    {
        Stop_e,
        Idle_e,
        Exit_e
    }

    private enum Atlas
    {
        Tex01_e = 0,

        Max_e
    }

	/// <summary>
	/// Public so other objects can read or set it; any value other than Idle_e makes the play and
	/// back buttons ignore clicks.
	/// </summary>
	public DebugResourceTest2MotionSelect.Phase phase;

	GameObject			ui = null;
	GameObject			parent;
	/// <summary>
	/// Must be assigned before any play button is used, because the play handlers call it without a
	/// null check.
	/// </summary>
	public DebugResourceTest2Battle	battle;
	public DebugResourceTest2Result result;

	/// <summary>
	/// Slot index parsed from the name of the last clicked player or enemy button.
	/// </summary>
	int modelNum;
	/// <summary>
	/// Sized by Atlas.Max_e, so it holds one entry per Atlas value. AwakeScene fills the Tex01_e
	/// slot before the layout is built.
	/// </summary>
	UIAtlas[] m_tbleAtlas = new UIAtlas[(int) Atlas.Max_e];

	/// <summary>
	/// Each button entry names its handler by a string that matches a method below, such as
	/// OnClickIdle, so renaming a handler means updating its string here too. The PlayerBtn and
	/// EnemyBtn names end in the slot digit that OnClickPlayer and OnClickEnemy parse. Gray text
	/// marks the buttons wired to OnClickNone.
	/// </summary>
	static readonly UILayoutBuilder.UIPartsItem[] m_debugUIParts = {
		new UILayoutBuilder.UIPartsText(   "MotionSelect", 10, 315, 40.5f,  1, Color.white, "モーション選択 : " ),
		new UILayoutBuilder.UIPartsButton( "IdleBtn",      260, 300, 50, 1, 0, "btn03", "btn04", "OnClickIdle" ),
		new UILayoutBuilder.UIPartsText(   "IdleTxt",      295, 310, 40.5f,  1, Color.white, "Idle" ),
		new UILayoutBuilder.UIPartsButton( "WalkBtn",      385, 300, 50, 1, 0, "btn03", "btn04", "OnClickWalk" ),
		new UILayoutBuilder.UIPartsText(   "WalkTxt",      415, 310, 40.5f,  1, Color.white, "Walk" ),
		new UILayoutBuilder.UIPartsButton( "FrontStepBtn", 510, 300, 50, 1, 0, "btn03", "btn04", "OnClickNone" ),
		new UILayoutBuilder.UIPartsText(   "FrontStepTxt", 535, 310, 40.5f,  1, Color.gray,  "None" ),
		new UILayoutBuilder.UIPartsButton( "BackStepBtn",  12, 365, 50, 1, 0, "btn03", "btn04", "OnClickNone" ),
		new UILayoutBuilder.UIPartsText(   "BackStepTxt",  37, 375, 40.5f,  1, Color.gray,  "None" ),
		new UILayoutBuilder.UIPartsButton( "Attack1Btn",   135, 365, 50, 1, 0, "btn03", "btn04", "OnClickAttack1" ),
		new UILayoutBuilder.UIPartsText(   "Attack1Txt",   147, 375, 40.5f,  1, Color.white, "Attack1" ),
		new UILayoutBuilder.UIPartsButton( "Attack3Btn",   260, 365, 50, 1, 0, "btn03", "btn04", "OnClickAttack3" ),
		new UILayoutBuilder.UIPartsText(   "Attack3Txt",   272, 375, 40.5f,  1, Color.white, "Attack3" ),
		new UILayoutBuilder.UIPartsButton( "Damage1Btn",   385, 365, 50, 1, 0, "btn03", "btn04", "OnClickDamage1" ),
		new UILayoutBuilder.UIPartsText(   "Damage1Txt",   389, 375, 40.5f,  1, Color.white, "Damage1" ),
		new UILayoutBuilder.UIPartsButton( "Damage3Btn",   510, 365, 50, 1, 0, "btn03", "btn04", "OnClickNone" ),
		new UILayoutBuilder.UIPartsText(   "Damage3Txt",   535, 375, 40.5f,  1, Color.gray,  "None" ),
		new UILayoutBuilder.UIPartsButton( "WinBtn",       12, 430, 50, 1, 0, "btn03", "btn04", "OnClickWin" ),
		new UILayoutBuilder.UIPartsText(   "WinTxt",       46, 440, 40.5f,  1, Color.white, "Win" ),
		new UILayoutBuilder.UIPartsButton( "WinLoopBtn",   135, 430, 50, 1, 0, "btn03", "btn04", "OnClickWinLoop" ),
		new UILayoutBuilder.UIPartsText(   "WinLoopTxt",   140, 440, 40.5f,  1, Color.white, "WinLoop" ),
		new UILayoutBuilder.UIPartsButton( "DeathBtn",     260, 430, 50, 1, 0, "btn03", "btn04", "OnClickDeath" ),
		new UILayoutBuilder.UIPartsText(   "DeathTxt",     282, 440, 40.5f,  1, Color.white, "Death" ),
		new UILayoutBuilder.UIPartsButton( "AccentBtn",    385, 430, 50, 1, 0, "btn03", "btn04", "OnClickNone" ),
		new UILayoutBuilder.UIPartsText(   "AccentTxt",    410, 440, 40.5f,  1, Color.gray,  "None" ),
		new UILayoutBuilder.UIPartsButton( "Reserve0Btn",  510, 430, 50, 1, 0, "btn03", "btn04", "OnClickNone" ),
		new UILayoutBuilder.UIPartsText(   "Reserve0Txt",  535, 440, 40.5f,  1, Color.gray,  "None" ),
		new UILayoutBuilder.UIPartsText(   "PlayMotion",    45, 535, 40.5f,  1, Color.white, "再生 : " ),
        new UILayoutBuilder.UIPartsButton( "FireBtnP",      135, 505, 50, 1, 0, "btn03", "btn04", "OnClickPlayerAll" ),
		new UILayoutBuilder.UIPartsText(   "FireTxtP",      136, 515, 40.5f,  1, Color.white, "Player All" ),
		new UILayoutBuilder.UIPartsButton( "FireBtnE",      260, 505, 50, 1, 0, "btn03", "btn04", "OnClickEnemyAll" ),
		new UILayoutBuilder.UIPartsText(   "FireTxtE",      261, 515, 40.5f,  1, Color.white, "Enemy All" ),
		new UILayoutBuilder.UIPartsButton( "FireBtnE",      385, 505, 50, 1, 0, "btn03", "btn04", "OnClickCharAll" ),
		new UILayoutBuilder.UIPartsText(   "FireTxtE",      395, 515, 40.5f,  1, Color.white, "Char All" ),
		new UILayoutBuilder.UIPartsButton( "PlayerBtn0",   12, 570, 50, 1, 0, "btn03", "btn04", "OnClickPlayer" ),
		new UILayoutBuilder.UIPartsText(   "PlayerTxt0",   26, 580, 40.5f,  1, Color.white, "Player1" ),
		new UILayoutBuilder.UIPartsButton( "PlayerBtn1",   135, 570, 50, 1, 0, "btn03", "btn04", "OnClickPlayer" ),
		new UILayoutBuilder.UIPartsText(   "PlayerTxt1",   149, 580, 40.5f,  1, Color.white, "Player2" ),
		new UILayoutBuilder.UIPartsButton( "PlayerBtn2",   260, 570, 50, 1, 0, "btn03", "btn04", "OnClickPlayer" ),
		new UILayoutBuilder.UIPartsText(   "PlayerTxt2",   274, 580, 40.5f,  1, Color.white, "Player3" ),
		new UILayoutBuilder.UIPartsButton( "PlayerBtn3",   385, 570, 50, 1, 0, "btn03", "btn04", "OnClickPlayer" ),
		new UILayoutBuilder.UIPartsText(   "PlayerTxt3",   399, 580, 40.5f,  1, Color.white, "Player4" ),
		new UILayoutBuilder.UIPartsButton( "PlayerBtn4",   510, 570, 50, 1, 0, "btn03", "btn04", "OnClickPlayer" ),
		new UILayoutBuilder.UIPartsText(   "PlayerTxt4",   522, 580, 40.5f,  1, Color.white, "Friend" ),
		new UILayoutBuilder.UIPartsButton( "EnemyBtn0",    12, 635, 50, 1, 0, "btn03", "btn04", "OnClickEnemy" ),
		new UILayoutBuilder.UIPartsText(   "EnemyTxt0",    26, 645, 40.5f,  1, Color.white, "Enemy1" ),
		new UILayoutBuilder.UIPartsButton( "EnemyBtn1",    135, 635, 50, 1, 0, "btn03", "btn04", "OnClickEnemy" ),
		new UILayoutBuilder.UIPartsText(   "EnemyTxt1",    149, 645, 40.5f,  1, Color.white, "Enemy2" ),
		new UILayoutBuilder.UIPartsButton( "EnemyBtn2",    260, 635, 50, 1, 0, "btn03", "btn04", "OnClickEnemy" ),
		new UILayoutBuilder.UIPartsText(   "EnemyTxt2",    274, 645, 40.5f,  1, Color.white, "Enemy3" ),
		new UILayoutBuilder.UIPartsButton( "EnemyBtn3",    385, 635, 50, 1, 0, "btn03", "btn04", "OnClickEnemy" ),
		new UILayoutBuilder.UIPartsText(   "EnemyTxt3",    399, 645, 40.5f,  1, Color.white, "Enemy4" ),
		new UILayoutBuilder.UIPartsButton( "EnemyBtn4",    510, 635, 50, 1, 0, "btn03", "btn04", "OnClickEnemy" ),
		new UILayoutBuilder.UIPartsText(   "EnemyTxt4",    522, 645, 40.5f,  1, Color.white, "Enemy5" ),
		new UILayoutBuilder.UIPartsButton( "BackBtn1",     12, 800, 50, 1, 0, "btn03", "btn04", "OnClickBack" ),
		new UILayoutBuilder.UIPartsText(   "BackTxt1",     47, 810, 40.5f,  1, Color.white, "戻る" ),
	};

	/// <summary>
	/// Motion set by the motion buttons. It starts at Idle, so the highlight applied in StartScene
	/// matches a real selection.
	/// </summary>
	Resource.Motion.Battle.ID eMotionBattleID = Resource.Motion.Battle.ID.Idle_e;

	/// <summary>
	/// Hero arrays hold 5 slots, PlayerBtn0 to PlayerBtn4 including the Friend button; enemy arrays
	/// hold m_nEnemyMembers slots.
	/// </summary>
	GameObject[]	heroBtn;
	GameObject[]	heroTxt;
	GameObject[]	enemyBtn;
	GameObject[]	enemyTxt;

	protected override void AwakeScene()
    {
        // The atlas must be loaded before CreateUI, because the layout builder receives the atlas
        // table.
        m_tbleAtlas[(int)Atlas.Tex01_e] = SceneBase._resMng.LoadAtlas("DebugTex01");
        CreateUI();

		phase = Phase.Idle_e;
    }
    
    protected override void StartScene()
    {
        // Holds the object that OnClickBack sends its message to.
        parent = this.getIO<GameObject>();
		// Runs after AwakeScene has built the UI, since the colour pass looks up labels under ui.
		setMotionBattleIDButtonColor();
    }
    
    /// <summary>
    /// Nothing runs per frame; all work happens in the click handlers.
    /// </summary>
    protected override void UpdateScene()
    {
    }

	protected override void DestroyScene()
	{
		// Destroying the layout root also removes every button and label that CreateUI found under
		// it.
		if (ui != null) {
			GameObject.Destroy(ui);
		}
	}

	private void CreateUI()
    {
		int		i;
		UILayoutBuilder uiLayoutBuilder = new UILayoutBuilder();
		// The child lookups below depend on the builder placing each part under a "uiOffset" child
		// of the returned root, named as in m_debugUIParts.
		ui = uiLayoutBuilder.buildUILayout( m_debugUIParts, m_tbleAtlas, gameObject );

		heroBtn = new GameObject[5];
		heroTxt = new GameObject[5];
		enemyBtn = new GameObject[m_nEnemyMembers];
		enemyTxt = new GameObject[m_nEnemyMembers];

		// The bound 5 matches the PlayerBtn0 to PlayerBtn4 entries. If a name is missing from the
		// table, Find returns null and the .gameObject access throws.
		for (i = 0; i < 5; i++) {
			heroBtn[i] = ui.transform.Find("uiOffset/PlayerBtn" + i).gameObject;
			heroTxt[i] = ui.transform.Find("uiOffset/PlayerTxt" + i).gameObject;
		}
		for (i = 0; i < m_nEnemyMembers; i++) {
			enemyBtn[i] = ui.transform.Find("uiOffset/EnemyBtn" + i).gameObject;
			enemyTxt[i] = ui.transform.Find("uiOffset/EnemyTxt" + i).gameObject;
		}
    }

    /// <summary>
    /// Shows or hides each slot's button and label: a 0 entry hides the slot and any other value
    /// shows it. For example, hero {1,1,0,0,0} leaves only Player1 and Player2 visible. Slots
    /// beyond the array lengths keep their current state, and arrays longer than 5 would index past
    /// the button arrays.
    /// </summary>
    public void SetVisibleBtn( int[] hero, int[] enemy )
    {
		int		i;
		for (i = 0; i < hero.Length; i++) {
			if (hero[i] == 0) {
				VersionUtility.SetActive(heroBtn[i], false);
				VersionUtility.SetActive(heroTxt[i], false);
			} else {
				VersionUtility.SetActive(heroBtn[i], true);
				VersionUtility.SetActive(heroTxt[i], true);
			}
		}
		for (i = 0; i < enemy.Length; i++) {
			if (enemy[i] == 0) {
				VersionUtility.SetActive(enemyBtn[i], false);
				VersionUtility.SetActive(enemyTxt[i], false);
			} else {
				VersionUtility.SetActive(enemyBtn[i], true);
				VersionUtility.SetActive(enemyTxt[i], true);
			}
		}
    }

	/// <summary>
	/// Count used by Player All, which covers hero slots 0 to 3, so the Friend slot 4 is played
	/// only by its own button.
	/// </summary>
	protected const int m_nHeroMembers = 4;

	protected const int m_nEnemyMembers = 5;

	/// <summary>
	/// Ends a test run by returning to Idle_e, so the buttons accept clicks again.
	/// </summary>
	public override void TestEnd() {
		phase = Phase.Idle_e;
	}

	void OnClickPlayer( GameObject obj ) {
		if( Phase.Idle_e != phase ) return;

		// "PlayerBtn" is 9 characters long, so Substring(9) on "PlayerBtn3" gives "3" and slot 3.
		// A button name without a trailing number makes int.Parse throw.
		modelNum = int.Parse(obj.name.Substring(9));
		// The slot must hold a model, because the result is used without a null check.
		MonsterModel model = battle.GetHeroMonsterModel( modelNum );
		model.StopAnimation();
		// Each play handler passes the motion ID's integer value minus one, so any change to that
		// offset must be made in all five handlers.
		model.PlayAnimation( ((int)eMotionBattleID) - 1);
	}

	void OnClickEnemy( GameObject obj ) {
		if( Phase.Idle_e != phase ) return;

		// "EnemyBtn" is 8 characters long, so "EnemyBtn4" parses to slot 4.
		modelNum = int.Parse(obj.name.Substring(8));
		MonsterModel model = battle.GetEnemyMonsterModel( modelNum );
		model.StopAnimation();
		model.PlayAnimation( ((int)eMotionBattleID) - 1);
	}

	void OnClickPlayerAll( GameObject obj ) {
		MonsterModel[] models = new MonsterModel[m_nHeroMembers];

		// Slots whose model is null are skipped, so a party of fewer than 4 heroes plays without
		// error.
		if( Phase.Idle_e != phase ) return;

		for (int i = 0; i < m_nHeroMembers; i++) {
        	models[i] = battle.GetHeroMonsterModel( i );
			if (models[i] != null) {
				models[i].StopAnimation();
				models[i].PlayAnimation( ((int)eMotionBattleID) - 1);
			}
		}
	}

	void OnClickEnemyAll( GameObject obj ) {
		MonsterModel[] models = new MonsterModel[5];

		// Plays enemy slots 0 to 4; the bound 5 equals m_nEnemyMembers.
		if( Phase.Idle_e != phase ) return;

		for (int i = 0; i < 5; i++) {
        	models[i] = battle.GetEnemyMonsterModel( i );
			if (models[i] != null) {
				models[i].StopAnimation();
				models[i].PlayAnimation( ((int)eMotionBattleID) - 1);
			}
		}
	}

	/// <summary>
	/// Slots 0 to 3 hold heroes and 4 to 8 hold enemies 0 to 4, giving 9 in total; empty slots
	/// are skipped, as in the per-side handlers.
	/// </summary>
	void OnClickCharAll( GameObject obj ) {
		MonsterModel[] models = new MonsterModel[9];

		if( Phase.Idle_e != phase ) return;

		for (int i = 0; i < 4; i++) {
        	models[i] = battle.GetHeroMonsterModel( i );
			if (models[i] != null) {
				models[i].StopAnimation();
				models[i].PlayAnimation( ((int)eMotionBattleID) - 1);
			}
		}
		for (int i = 4; i < 9; i++) {
			// i - 4 maps array slots 4 to 8 back to enemy indices 0 to 4; for example, i = 6
			// fetches enemy 2.
			models[i] = battle.GetEnemyMonsterModel( i-4 );
			if (models[i] != null) {
				models[i].StopAnimation();
				models[i].PlayAnimation( ((int)eMotionBattleID) - 1);
			}
		}
	}

	/// <summary>
	/// The selection handlers only change the stored motion and recolour the labels. They ignore
	/// phase, so a motion can be chosen at any time and takes effect on the next play click.
	/// </summary>
	void OnClickIdle(){
		eMotionBattleID = Resource.Motion.Battle.ID.Idle_e;
		setMotionBattleIDButtonColor();
	}

	void OnClickWalk(){
		eMotionBattleID = Resource.Motion.Battle.ID.Walk_e;
		setMotionBattleIDButtonColor();
	}

	void OnClickFrontStep(){
		eMotionBattleID = Resource.Motion.Battle.ID.FrontStep_e;
		setMotionBattleIDButtonColor();
	}

	void OnClickBackStep(){
		eMotionBattleID = Resource.Motion.Battle.ID.BackStep_e;
		setMotionBattleIDButtonColor();
	}

	void OnClickAttack1(){
		eMotionBattleID = Resource.Motion.Battle.ID.Attack1_e;
		setMotionBattleIDButtonColor();
	}

	void OnClickAttack3(){
		eMotionBattleID = Resource.Motion.Battle.ID.Attack3_e;
		setMotionBattleIDButtonColor();
	}

	void OnClickDamage1(){
		eMotionBattleID = Resource.Motion.Battle.ID.Damage1_e;
		setMotionBattleIDButtonColor();
	}

	void OnClickDamage3(){
		eMotionBattleID = Resource.Motion.Battle.ID.Damage3_e;
		setMotionBattleIDButtonColor();
	}

	void OnClickWin(){
		eMotionBattleID = Resource.Motion.Battle.ID.Win_e;
		setMotionBattleIDButtonColor();
	}

	void OnClickWinLoop(){
		eMotionBattleID = Resource.Motion.Battle.ID.WinLoop_e;
		setMotionBattleIDButtonColor();
	}

	void OnClickDeath(){
		eMotionBattleID = Resource.Motion.Battle.ID.Death_e;
		setMotionBattleIDButtonColor();
	}

	void OnClickAccent(){
		eMotionBattleID = Resource.Motion.Battle.ID.Accent_e;
		setMotionBattleIDButtonColor();
	}

	/// <summary>
	/// Target of the buttons labelled None in the part table; clicking them changes nothing.
	/// </summary>
	void OnClickNone(){
	}

	/// <summary>
	/// SendMessage calls BackSelectMonster on the components of the object stored in StartScene.
	/// With the default options, Unity logs an error if none of them has such a method.
	/// </summary>
	void OnClickBack() {
		if( Phase.Idle_e != phase ) return;

		parent.SendMessage("BackSelectMonster");
	}

	#region DialogOnClickInterface

	/// <summary>
	/// Any dialog button, whatever its key or index, returns the panel to Idle_e.
	/// </summary>
	protected void DialogOnClick( DialogBoxBase instance, string key, int buttonIdx )
	{
		phase = Phase.Idle_e;
	}

	#endregion

	/// <summary>
	/// Looks up all twelve motion labels on each call. It sets the selected label red and the rest
	/// white, except the four labelled None (FrontStep, BackStep, Damage3, Accent), which stay gray
	/// unless selected.
	/// </summary>
	void setMotionBattleIDButtonColor(){
		UILabel	idleTxt = ui.transform.Find("uiOffset/IdleTxt").GetComponent<UILabel>();
		UILabel	walkTxt = ui.transform.Find("uiOffset/WalkTxt").GetComponent<UILabel>();
		UILabel	frontStepTxt = ui.transform.Find("uiOffset/FrontStepTxt").GetComponent<UILabel>();
		UILabel	backStepTxt = ui.transform.Find("uiOffset/BackStepTxt").GetComponent<UILabel>();
		UILabel	attack1Txt = ui.transform.Find("uiOffset/Attack1Txt").GetComponent<UILabel>();
		UILabel	attack3Txt = ui.transform.Find("uiOffset/Attack3Txt").GetComponent<UILabel>();
		UILabel	damage1Txt = ui.transform.Find("uiOffset/Damage1Txt").GetComponent<UILabel>();
		UILabel	damage3Txt = ui.transform.Find("uiOffset/Damage3Txt").GetComponent<UILabel>();
		UILabel	winTxt = ui.transform.Find("uiOffset/WinTxt").GetComponent<UILabel>();
		UILabel	winLoopTxt = ui.transform.Find("uiOffset/WinLoopTxt").GetComponent<UILabel>();
		UILabel	deathTxt = ui.transform.Find("uiOffset/DeathTxt").GetComponent<UILabel>();
		UILabel	accentTxt = ui.transform.Find("uiOffset/AccentTxt").GetComponent<UILabel>();
		// Each case sets the full colour set, so no label keeps a stale highlight. A new motion ID
		// needs its own case here, or it reaches the default branch.
		switch(eMotionBattleID){
		case Resource.Motion.Battle.ID.Idle_e:
			idleTxt.color = Color.red;
			walkTxt.color = Color.white;
			frontStepTxt.color = Color.gray;
			backStepTxt.color = Color.gray;
        	attack1Txt.color = Color.white;
			attack3Txt.color = Color.white;
			damage1Txt.color = Color.white;
			damage3Txt.color = Color.gray;
			winTxt.color = Color.white;
			winLoopTxt.color = Color.white;
			deathTxt.color = Color.white;
			accentTxt.color = Color.gray;
			break;
		case Resource.Motion.Battle.ID.Walk_e:
			idleTxt.color = Color.white;
			walkTxt.color = Color.red;
			frontStepTxt.color = Color.gray;
			backStepTxt.color = Color.gray;
        	attack1Txt.color = Color.white;
			attack3Txt.color = Color.white;
			damage1Txt.color = Color.white;
			damage3Txt.color = Color.gray;
			winTxt.color = Color.white;
			winLoopTxt.color = Color.white;
			deathTxt.color = Color.white;
			accentTxt.color = Color.gray;
			break;
		case Resource.Motion.Battle.ID.FrontStep_e:
			idleTxt.color = Color.white;
			walkTxt.color = Color.white;
			frontStepTxt.color = Color.red;
			backStepTxt.color = Color.gray;
        	attack1Txt.color = Color.white;
			attack3Txt.color = Color.white;
			damage1Txt.color = Color.white;
			damage3Txt.color = Color.gray;
			winTxt.color = Color.white;
			winLoopTxt.color = Color.white;
			deathTxt.color = Color.white;
			accentTxt.color = Color.gray;
			break;
		case Resource.Motion.Battle.ID.BackStep_e:
			idleTxt.color = Color.white;
			walkTxt.color = Color.white;
			frontStepTxt.color = Color.gray;
			backStepTxt.color = Color.red;
        	attack1Txt.color = Color.white;
			attack3Txt.color = Color.white;
			damage1Txt.color = Color.white;
			damage3Txt.color = Color.gray;
			winTxt.color = Color.white;
			winLoopTxt.color = Color.white;
			deathTxt.color = Color.white;
			accentTxt.color = Color.gray;
			break;
		case Resource.Motion.Battle.ID.Attack1_e:
			idleTxt.color = Color.white;
			walkTxt.color = Color.white;
			frontStepTxt.color = Color.gray;
			backStepTxt.color = Color.gray;
        	attack1Txt.color = Color.red;
			attack3Txt.color = Color.white;
			damage1Txt.color = Color.white;
			damage3Txt.color = Color.gray;
			winTxt.color = Color.white;
			winLoopTxt.color = Color.white;
			deathTxt.color = Color.white;
			accentTxt.color = Color.gray;
			break;
		case Resource.Motion.Battle.ID.Attack3_e:
			idleTxt.color = Color.white;
			walkTxt.color = Color.white;
			frontStepTxt.color = Color.gray;
			backStepTxt.color = Color.gray;
        	attack1Txt.color = Color.white;
			attack3Txt.color = Color.red;
			damage1Txt.color = Color.white;
			damage3Txt.color = Color.gray;
			winTxt.color = Color.white;
			winLoopTxt.color = Color.white;
			deathTxt.color = Color.white;
			accentTxt.color = Color.gray;
			break;
		case Resource.Motion.Battle.ID.Damage1_e:
			idleTxt.color = Color.white;
			walkTxt.color = Color.white;
			frontStepTxt.color = Color.gray;
			backStepTxt.color = Color.gray;
        	attack1Txt.color = Color.white;
			attack3Txt.color = Color.white;
			damage1Txt.color = Color.red;
			damage3Txt.color = Color.gray;
			winTxt.color = Color.white;
			winLoopTxt.color = Color.white;
			deathTxt.color = Color.white;
			accentTxt.color = Color.gray;
			break;
		case Resource.Motion.Battle.ID.Damage3_e:
			idleTxt.color = Color.white;
			walkTxt.color = Color.white;
			frontStepTxt.color = Color.gray;
			backStepTxt.color = Color.gray;
        	attack1Txt.color = Color.white;
			attack3Txt.color = Color.white;
			damage1Txt.color = Color.white;
			damage3Txt.color = Color.red;
			winTxt.color = Color.white;
			winLoopTxt.color = Color.white;
			deathTxt.color = Color.white;
			accentTxt.color = Color.gray;
			break;
		case Resource.Motion.Battle.ID.Win_e:
			idleTxt.color = Color.white;
			walkTxt.color = Color.white;
			frontStepTxt.color = Color.gray;
			backStepTxt.color = Color.gray;
        	attack1Txt.color = Color.white;
			attack3Txt.color = Color.white;
			damage1Txt.color = Color.white;
			damage3Txt.color = Color.gray;
			winTxt.color = Color.red;
			winLoopTxt.color = Color.white;
			deathTxt.color = Color.white;
			accentTxt.color = Color.gray;
			break;
		case Resource.Motion.Battle.ID.WinLoop_e:
			idleTxt.color = Color.white;
			walkTxt.color = Color.white;
			frontStepTxt.color = Color.gray;
			backStepTxt.color = Color.gray;
        	attack1Txt.color = Color.white;
			attack3Txt.color = Color.white;
			damage1Txt.color = Color.white;
			damage3Txt.color = Color.gray;
			winTxt.color = Color.white;
			winLoopTxt.color = Color.red;
			deathTxt.color = Color.white;
			accentTxt.color = Color.gray;
			break;
		case Resource.Motion.Battle.ID.Death_e:
			idleTxt.color = Color.white;
			walkTxt.color = Color.white;
			frontStepTxt.color = Color.gray;
			backStepTxt.color = Color.gray;
        	attack1Txt.color = Color.white;
			attack3Txt.color = Color.white;
			damage1Txt.color = Color.white;
			damage3Txt.color = Color.gray;
			winTxt.color = Color.white;
			winLoopTxt.color = Color.white;
			deathTxt.color = Color.red;
			accentTxt.color = Color.gray;
			break;
		case Resource.Motion.Battle.ID.Accent_e:
			idleTxt.color = Color.white;
			walkTxt.color = Color.white;
			frontStepTxt.color = Color.gray;
			backStepTxt.color = Color.gray;
        	attack1Txt.color = Color.white;
			attack3Txt.color = Color.white;
			damage1Txt.color = Color.white;
			damage3Txt.color = Color.gray;
			winTxt.color = Color.white;
			winLoopTxt.color = Color.white;
			deathTxt.color = Color.white;
			accentTxt.color = Color.red;
			break;
		default:
			// An ID with no case logs an error, and Debug.Break pauses the editor; the labels keep
			// their previous colours.
			Debug.LogError( "不明なモーション ID( "+eMotionBattleID+" )を検出しました。" );
			Debug.Break();
			break;
		}
	}
}
