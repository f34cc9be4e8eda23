/*
 * Runs a debug screen for trying battle particle effects on battle characters. It builds a button
 * layout, lets the user pick up to two effect prefabs through a selection dialog, and plays them
 * with their sound effects on chosen heroes or enemies. A character button clears that side's old
 * effects, restarts the chosen motion on the targeted models, registers the effects' sounds and
 * records the click time. UpdateScene creates the pending effects once a 0.4-second delay has
 * passed and advances every live effect each frame. The phase field gates input: character clicks
 * act only in Idle_e, while Dialog_e waits for the dialog callback.
 */
using UnityEngine;
using System;

/// <summary>
/// The scene hooks come from DebugTestSelectBase; StartScene reads the UI that AwakeScene builds,
/// so AwakeScene's work must be done first. The member counts of five size every per-character
/// array, and slot i of a hero or enemy array refers to the same character index that is passed to
/// battle.
/// </summary>
public class DebugResourceTest2EffectSelect : DebugTestSelectBase
{
    protected const int m_nHeroMembers = 5; // 主人公プレイヤーパーティの最大人数
    protected const int m_nEnemyMembers = 5; // 戦闘中の最大出現数
	/// <summary>
	/// Folder prefix handed to ResourceManager.CreateObject together with a filename taken from
	/// EffectPlayer.pfbInfoTable, so every selectable prefab is loaded from this one folder.
	/// </summary>
	private const string EFFECT_PATH = "test_Effects/Battle/Prefabs/Particle/";
	/// <summary>
	/// Example: the second effect on hero 2 is registered at sound index 2 + 10 = 12, and on enemy
	/// 2 at 2 + 4 + 10 = 16, apart from the first effect's indexes 2 and 6.
	/// </summary>
	private const int SECOND_EFFECT_SE_INDEX_OFFSET = 10;//二つめのエフェクトのSE格納Indexオフセット

    /// <summary>
    /// These four indexes point into m_debugUIParts: entry 30 is EffectName1Txt, 31 EffectDesc1Txt,
    /// 34 EffectName2Txt and 35 EffectDesc2Txt. updateEffectLebel reads the entry's name to find
    /// the label, so adding or removing layout entries ahead of them makes it write to other
    /// objects.
    /// </summary>
    private const int partsItemIndex_EffectName1 = 30;//エフェクト１ラベル
	private const int partsItemIndex_EffectWithSE1 = 31;//エフェクト１ラベル２非表示化用
    private const int partsItemIndex_EffectName2 = 34;//エフェクト２ラベル
	private const int partsItemIndex_EffectWithSE2 = 35;//エフェクト２ラベル２非表示化用

	/// <summary>
	/// Label texts written by updateEffectLebel; "without SE" is also the initial text of both
	/// description labels in the layout.
	/// </summary>
	private const string _Nothing = "Nothing";
	private const string _EffectWithSE_withOut = "without SE";
	private const string _EffectWithSE_withSE = "with SE";

    /// <summary>
    /// Layout fed to UILayoutBuilder in CreateUI; each button's last string matches a handler
    /// method of this class by name, and the built objects are found later under "uiOffset/" by
    /// their first string. The five PlayerBtn and five EnemyBtn entries share one handler each and
    /// are told apart by the digit ending their names, so those names must keep the PlayerBtnN and
    /// EnemyBtnN form with N from 0 to 4.
    /// </summary>
    private static readonly UILayoutBuilder.UIPartsItem[] m_debugUIParts = new UILayoutBuilder.UIPartsItem[]
    {
        new UILayoutBuilder.UIPartsText("MotionSelect", (float)10.0, (float)315.0, (float)40.5, 1, Color.white, "モーション選択 : "),
        new UILayoutBuilder.UIPartsButton("IdleBtn", (float)260.0, (float)300.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickIdle"), 
        new UILayoutBuilder.UIPartsText("IdleTxt", (float)295.0, (float)310.0, (float)40.5, 1, Color.white, "Idle"), 
        new UILayoutBuilder.UIPartsButton("WalkBtn", (float)385.0, (float)300.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickWalk"), 
        new UILayoutBuilder.UIPartsText("WalkTxt", (float)415.0, (float)310.0, (float)40.5, 1, Color.white, "Walk"), 
        new UILayoutBuilder.UIPartsButton("FrontStepBtn", (float)510.0, (float)300.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickNone"), 
        new UILayoutBuilder.UIPartsText("FrontStepTxt", (float)535.0, (float)310.0, (float)40.5, 1, Color.gray, "None"), 
        new UILayoutBuilder.UIPartsButton("BackStepBtn", (float)12.0, (float)365.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickNone"), 
        new UILayoutBuilder.UIPartsText("BackStepTxt", (float)37.0, (float)375.0, (float)40.5, 1, Color.gray, "None"), 
        new UILayoutBuilder.UIPartsButton("Attack1Btn", (float)135.0, (float)365.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickAttack1"), 
        new UILayoutBuilder.UIPartsText("Attack1Txt", (float)147.0, (float)375.0, (float)40.5, 1, Color.white, "Attack1"), 
        new UILayoutBuilder.UIPartsButton("Attack3Btn", (float)260.0, (float)365.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickAttack3"), 
        new UILayoutBuilder.UIPartsText("Attack3Txt", (float)272.0, (float)375.0, (float)40.5, 1, Color.white, "Attack3"), 
        new UILayoutBuilder.UIPartsButton("Damage1Btn", (float)385.0, (float)365.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickDamage1"), 
        new UILayoutBuilder.UIPartsText("Damage1Txt", (float)389.0, (float)375.0, (float)40.5, 1, Color.white, "Damage1"), 
        new UILayoutBuilder.UIPartsButton("Damage3Btn", (float)510.0, (float)365.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickNone"), 
        new UILayoutBuilder.UIPartsText("Damage3Txt", (float)535.0, (float)375.0, (float)40.5, 1, Color.gray, "None"), 
        new UILayoutBuilder.UIPartsButton("WinBtn", (float)12.0, (float)430.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickWin"), 
        new UILayoutBuilder.UIPartsText("WinTxt", (float)46.0, (float)440.0, (float)40.5, 1, Color.white, "Win"), 
        new UILayoutBuilder.UIPartsButton("WinLoopBtn", (float)135.0, (float)430.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickWinLoop"), 
        new UILayoutBuilder.UIPartsText("WinLoopTxt", (float)140.0, (float)440.0, (float)40.5, 1, Color.white, "WinLoop"), 
        new UILayoutBuilder.UIPartsButton("DeathBtn", (float)260.0, (float)430.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickDeath"), 
        new UILayoutBuilder.UIPartsText("DeathTxt", (float)282.0, (float)440.0, (float)40.5, 1, Color.white, "Death"), 
        new UILayoutBuilder.UIPartsButton("AccentBtn", (float)385.0, (float)430.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickNone"), 
        new UILayoutBuilder.UIPartsText("AccentTxt", (float)410.0, (float)440.0, (float)40.5, 1, Color.gray, "None"),
        new UILayoutBuilder.UIPartsButton("Reserve0Btn", (float)510.0, (float)430.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickNone"), 
        new UILayoutBuilder.UIPartsText("Reserve0Txt", (float)535.0, (float)440.0, (float)40.5, 1, Color.gray, "None"),

		new UILayoutBuilder.UIPartsText("EffectSelect", (float)10.0, (float)525.0, (float)40.5, 1, Color.white, "エフェクト選択 : "),
		new UILayoutBuilder.UIPartsButton("Effect1Btn", (float)260.0, (float)510.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickEffect1"), 
		new UILayoutBuilder.UIPartsText("Effect1Txt", (float)275.0, (float)520.0, (float)40.5, 1, Color.white, "Effect1"), 
        new UILayoutBuilder.UIPartsText("EffectName1Txt", (float)385.0, (float)510.0, (float)40.5, 1, new Color(1f,1f,0f), "Effect name hoge hoge 1"), 
        new UILayoutBuilder.UIPartsText("EffectDesc1Txt", (float)385.0, (float)545.0, (float)40.5, 1, new Color(0.5f,1f,1f), "without SE"),

		new UILayoutBuilder.UIPartsButton("Effect2Btn", (float)260.0, (float)575.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickEffect2"), 
		new UILayoutBuilder.UIPartsText("Effect2Txt", (float)275.0, (float)585.0, (float)40.5, 1, Color.white, "Effect2"), 
		new UILayoutBuilder.UIPartsText("EffectName2Txt", (float)385.0, (float)575.0, (float)40.5, 1, new Color(1f,1f,0f), "Effect name hoge hoge 2"), 
		new UILayoutBuilder.UIPartsText("EffectDesc2Txt", (float)385.0, (float)610.0, (float)40.5, 1, new Color(0.5f,1f,1f), "without SE"),

        new UILayoutBuilder.UIPartsText("PlayMotion", (float)45.0, (float)680.0, (float)40.5, 1, Color.white, "再生 : "),
		new UILayoutBuilder.UIPartsButton("FireBtnP", (float)135.0, (float)655.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickPlayerAll"), 
		new UILayoutBuilder.UIPartsText("FireTxtP", (float)136.0, (float)665.0, (float)40.5, 1, Color.white, "Player All"), 
		new UILayoutBuilder.UIPartsButton("FireBtnE", (float)260.0, (float)655.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickEnemyAll"), 
		new UILayoutBuilder.UIPartsText("FireTxtE", (float)261.0, (float)665.0, (float)40.5, 1, Color.white, "Enemy All"), 
		new UILayoutBuilder.UIPartsButton("FireBtnE", (float)385.0, (float)655.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickCharAll"), 
		new UILayoutBuilder.UIPartsText("FireTxtE", (float)395.0, (float)665.0, (float)40.5, 1, Color.white, "Char All"),

        new UILayoutBuilder.UIPartsButton("PlayerBtn0", (float)12.0, (float)720.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickPlayer"), 
        new UILayoutBuilder.UIPartsText("PlayerTxt0", (float)26.0, (float)730.0, (float)40.5, 1, Color.white, "Player1"), 
        new UILayoutBuilder.UIPartsButton("PlayerBtn1", (float)135.0, (float)720.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickPlayer"), 
        new UILayoutBuilder.UIPartsText("PlayerTxt1", (float)149.0, (float)730.0, (float)40.5, 1, Color.white, "Player2"), 
        new UILayoutBuilder.UIPartsButton("PlayerBtn2", (float)260.0, (float)720.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickPlayer"), 
        new UILayoutBuilder.UIPartsText("PlayerTxt2", (float)274.0, (float)730.0, (float)40.5, 1, Color.white, "Player3"), 
        new UILayoutBuilder.UIPartsButton("PlayerBtn3", (float)385.0, (float)720.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickPlayer"), 
        new UILayoutBuilder.UIPartsText("PlayerTxt3", (float)399.0, (float)730.0, (float)40.5, 1, Color.white, "Player4"), 
        new UILayoutBuilder.UIPartsButton("PlayerBtn4", (float)510.0, (float)720.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickPlayer"),
        new UILayoutBuilder.UIPartsText("PlayerTxt4", (float)522.0, (float)730.0, (float)40.5, 1, Color.white, "Friend"),

        new UILayoutBuilder.UIPartsButton("EnemyBtn0", (float)12.0, (float)785.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickEnemy"), 
        new UILayoutBuilder.UIPartsText("EnemyTxt0", (float)26.0, (float)795.0, (float)40.5, 1, Color.white, "Enemy1"), 
        new UILayoutBuilder.UIPartsButton("EnemyBtn1", (float)135.0, (float)785.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickEnemy"), 
        new UILayoutBuilder.UIPartsText("EnemyTxt1", (float)149.0, (float)795.0, (float)40.5, 1, Color.white, "Enemy2"), 
        new UILayoutBuilder.UIPartsButton("EnemyBtn2", (float)260.0, (float)785.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickEnemy"), 
        new UILayoutBuilder.UIPartsText("EnemyTxt2", (float)274.0, (float)795.0, (float)40.5, 1, Color.white, "Enemy3"), 
        new UILayoutBuilder.UIPartsButton("EnemyBtn3", (float)385.0, (float)785.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickEnemy"), 
        new UILayoutBuilder.UIPartsText("EnemyTxt3", (float)399.0, (float)795.0, (float)40.5, 1, Color.white, "Enemy4"), 
        new UILayoutBuilder.UIPartsButton("EnemyBtn4", (float)510.0, (float)785.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickEnemy"), 
        new UILayoutBuilder.UIPartsText("EnemyTxt4", (float)522.0, (float)795.0, (float)40.5, 1, Color.white, "Enemy5"),

        new UILayoutBuilder.UIPartsButton("BackBtn1", (float)12.0, (float)870.0, (float)50.0, 1, 0, "btn03", "btn04", "OnClickBack"), 
        new UILayoutBuilder.UIPartsText("BackTxt1", (float)47.0, (float)880.0, (float)40.5, 1, Color.white, "戻る")
    };

    /// <summary>
    /// Max_e counts the atlases and sizes m_tbleAtlas; only Tex01_e is loaded.
    /// </summary>
    private enum Atlas
    {
        Tex01_e = 0,
        Max_e
    }

    /// <summary>
    /// Idle_e lets character and back clicks act and lets UpdateScene drive effects; Dialog_e is
    /// set while the effect selection dialog is open and blocks both until
    /// fnEffectSelectDialogResult or DialogOnClick returns to Idle_e.
    /// </summary>
    public enum Phase
    {
        Stop_e  = 0,
        Idle_e,
        Dialog_e
    }

    private UIAtlas[] m_tbleAtlas = new UIAtlas[(int)Atlas.Max_e];
    /// <summary>
    /// Visibility chosen by SetVisibleBtn, kept so showObject can restore the per-character buttons
    /// after the dialog hid the whole layout; null until SetVisibleBtn runs.
    /// </summary>
    private bool[]         tblbHero;
    private bool[]         tblbEnemy;

    /// <summary>
    /// Motion replayed on the targeted models at each character click; changing it alone does not
    /// touch models already animating.
    /// </summary>
    private Resource.Motion.Battle.ID eMotionBattleID = Resource.Motion.Battle.ID.Idle_e;

    public  Phase                      phase;
    private GameObject                 ui;
    private GameObject                 offset;
    private GameObject                 parent;
    /// <summary>
    /// Source of the hero and enemy MonsterModel instances; it is assigned from outside this class
    /// and must be set before any character button is pressed.
    /// </summary>
    public  DebugResourceTest2Battle   battle;
    public  DebugResourceTest2Result   result;
    private GameObject[]               heroBtn;
    private GameObject[]               heroTxt;
    private GameObject[]               enemyBtn;
    private GameObject[]               enemyTxt;

	/// <summary>
	/// Prefab indexes into EffectPlayer.pfbInfoTable for the two effect slots, written by
	/// fnEffectSelectDialogResult. -1 means nothing chosen; every play, sound and label check
	/// requires a value above 0, so an index of 0 is stored but handled as no effect.
	/// </summary>
	private int							effectPrefabID1 = -1;
	private int							effectPrefabID2 = -1;

	/// <summary>
	/// Each flag says whether UpdateScene should create that effect slot for that side at the next
	/// fire; the arrays hold the created EffectPlayer per character slot, null where none is live.
	/// </summary>
	private bool						m_bEffectPlayerHero1 = false;
	private EffectPlayer[]				effectPlayerHero1 = new EffectPlayer[m_nHeroMembers];
	private bool						m_bEffectPlayerHero2 = false;
	private EffectPlayer[]				effectPlayerHero2 = new EffectPlayer[m_nHeroMembers];

	private bool						m_bEffectPlayerEnemy1 = false;
	private EffectPlayer[]				effectPlayerEnemy1 = new EffectPlayer[m_nEnemyMembers];
	private bool						m_bEffectPlayerEnemy2 = false;
	private EffectPlayer[]				effectPlayerEnemy2 = new EffectPlayer[m_nEnemyMembers];

	/// <summary>
	/// False while a click's effects wait to be created; UpdateScene sets it back to true after
	/// creating them, so each click creates effects only once. Starting as true keeps the scene
	/// from creating anything before the first click.
	/// </summary>
	private bool						m_bDrawEffect = true;

	/// <summary>
	/// Added in AwakeScene; the click handlers register each effect's sound with it.
	/// </summary>
	protected BattleSeManager			seManager;

    /// <summary>
    /// Models targeted by the latest click; UpdateScene creates effects only for non-null slots, so
    /// clearing a side's array before a click limits effects to the chosen characters.
    /// </summary>
    private MonsterModel[]   m_modelHero     = new MonsterModel[m_nHeroMembers]; // 主人公プレイヤーパーティの最大人数
    private MonsterModel[]   m_modelEnemy    = new MonsterModel[m_nEnemyMembers]; // 戦闘中の最大出現数

    /// <summary>
    /// Selection dialog component; it reports its choice through effectPrefabID and
    /// tragetEffectIndex, read back in fnEffectSelectDialogResult.
    /// </summary>
    private DebugResourceTest2EffectSelectDialog dlgEffectSelect;

    protected override void AwakeScene()
    {
        // The atlas must be loaded before CreateUI, since the layout builder receives m_tbleAtlas.
        m_tbleAtlas[(int)Atlas.Tex01_e] = SceneBase._resMng.LoadAtlas("DebugTex01");

        CreateUI();

		//エフェクトシーン側にSE追加分
		seManager = this.gameObject.AddComponent<BattleSeManager>();
    
        // From here on character clicks are accepted.
        phase = Phase.Idle_e;
    }

    protected override void StartScene()
    {
        // getIO supplies the object that OnClickBack later sends its message to.
        parent = this.getIO<GameObject>();
        // Paints the default Idle_e motion label red at start; needs the ui built in AwakeScene.
        setMotionBattleIDButtonColor();
    }

	/// <summary>
	/// Timer for delayed effect creation: a click stores Time.time in m_fStartTime and sets
	/// m_fFireTime to 0.4, and UpdateScene compares the elapsed time with it. Example: a click at
	/// 10.0 and a frame at 10.3 give 0.3, which waits; a frame at 10.45 gives 0.45, which fires.
	/// </summary>
	private float m_fStartTime = 0.0f;
	private float m_fElapsedTime = 0.0f;
	private float m_fFireTime = 0.0f;

    /// <summary>
    /// Only Idle_e has work: creating pending effects once their delay passes, then advancing all
    /// live effects.
    /// </summary>
    protected override void UpdateScene()
    {
        switch (phase)
        {
        case Phase.Idle_e: // エフェクトの確認＆SEの再生を行う
			// Recomputed every Idle frame even when nothing is pending; it only matters while
			// m_bDrawEffect is false.
			m_fElapsedTime = Time.time - m_fStartTime;

			if (m_fElapsedTime >= m_fFireTime) {   // ボタンを押してから 0.4f 後に再生
				// Creation happens once per click: this check passes only after a click cleared
				// m_bDrawEffect.
				if (!m_bDrawEffect ) {
					if (m_bEffectPlayerHero1 == true) {
						for (int i = 0; i < m_nHeroMembers; i++) {
							// Skips slots that already hold an effect or have no targeted model; a
							// click clears its side's effects first, so each targeted character
							// receives one fresh instance.
							if (effectPlayerHero1[i] == null && m_modelHero[i] != null) {
								effectPlayerHero1[i] = createEffect (EFFECT_PATH,
									EffectPlayer.pfbInfoTable [effectPrefabID1].filename,
									m_modelHero [i]);
							}
						}
					}
					// The second slot uses the same models with effectPrefabID2, so one character
					// can carry both effects at once.
					if (m_bEffectPlayerHero2 == true) {
						for (int i = 0; i < m_nHeroMembers; i++) {
							if (effectPlayerHero2[i] == null && m_modelHero[i] != null) {
								effectPlayerHero2[i] = createEffect (EFFECT_PATH,
									EffectPlayer.pfbInfoTable [effectPrefabID2].filename,
									m_modelHero [i]);
							}
						}
					}
					// Enemy creation mirrors the hero loops; createEffect flips the offset for
					// enemy models.
					if (m_bEffectPlayerEnemy1 == true) {
						for (int i = 0; i < m_nEnemyMembers; i++) {
							if (effectPlayerEnemy1[i] == null && m_modelEnemy[i] != null) {
								effectPlayerEnemy1[i] = createEffect (EFFECT_PATH,
									EffectPlayer.pfbInfoTable [effectPrefabID1].filename,
									m_modelEnemy [i]);
							}
						}
					}
					if (m_bEffectPlayerEnemy2 == true) {
						for (int i = 0; i < m_nEnemyMembers; i++) {
							if (effectPlayerEnemy2[i] == null && m_modelEnemy[i] != null) {
								effectPlayerEnemy2[i] = createEffect (EFFECT_PATH,
									EffectPlayer.pfbInfoTable [effectPrefabID2].filename,
									m_modelEnemy [i]);
							}
						}
					}
					// Marks the pending click as handled so later frames only advance existing
					// effects.
					m_bDrawEffect = true;
				}
			}

			// Every live effect is advanced each Idle frame, including effects left from earlier
			// clicks on the other side; in Dialog_e nothing advances.
			for (int i=0; i < m_nHeroMembers; i++) {
				if (effectPlayerHero1 [i] != null) {
					effectPlayerHero1 [i].UpdateEffect ();
				}
				if (effectPlayerHero2 [i] != null) {
					effectPlayerHero2 [i].UpdateEffect ();
				}
			}
			for (int i=0; i < m_nEnemyMembers; i++) {
				if (effectPlayerEnemy1 [i] != null) {
					effectPlayerEnemy1 [i].UpdateEffect ();
				}
				if (effectPlayerEnemy2 [i] != null) {
					effectPlayerEnemy2 [i].UpdateEffect ();
				}
			}
            break;

        // The return to Idle_e comes from fnEffectSelectDialogResult or DialogOnClick.
        case Phase.Dialog_e: // ダイアログ処理の終了待ち
            break;
        }
    }

    protected override void DestroyScene()
    {
		// Effect objects are released through ResourceManager, which created them in createEffect,
		// and the slots are nulled as well.
		for (int i = 0; i < m_nHeroMembers; i++) {
			if (effectPlayerHero1 [i] != null) {
				Singleton<ResourceManager>.GetInstance ().DestroyObject (effectPlayerHero1 [i].gameObject);
				effectPlayerHero1 [i] = null;
			}
			if (effectPlayerHero2 [i] != null) {
				Singleton<ResourceManager>.GetInstance ().DestroyObject (effectPlayerHero2 [i].gameObject);
				effectPlayerHero2 [i] = null;
			}
		}
		for (int i = 0; i < m_nEnemyMembers; i++) {
			if (effectPlayerEnemy1 [i] != null) {
				Singleton<ResourceManager>.GetInstance ().DestroyObject (effectPlayerEnemy1 [i].gameObject);
				effectPlayerEnemy1 [i] = null;
			}
			if (effectPlayerEnemy2 [i] != null) {
				Singleton<ResourceManager>.GetInstance ().DestroyObject (effectPlayerEnemy2 [i].gameObject);
				effectPlayerEnemy2 [i] = null;
			}
		}

		// The UI root is a plain GameObject from UILayoutBuilder and is destroyed directly.
		if (ui != null) {
            GameObject.Destroy(ui);
        }
    }

    private void CreateUI()
    {
        var builder = new UILayoutBuilder();
        // The layout is built under this scene's GameObject; all later lookups start from its
        // "uiOffset" child.
        ui = builder.buildUILayout(m_debugUIParts, m_tbleAtlas, this.gameObject);
        // offset is the container hidden while the dialog is open.
        offset = ui.transform.Find("uiOffset").gameObject;

        heroBtn  = new GameObject[5];
        heroTxt  = new GameObject[5];
        enemyBtn = new GameObject[5];
        enemyTxt = new GameObject[5];

        // The count of five matches the five PlayerBtn and EnemyBtn entries in m_debugUIParts;
        // Find returns null for a missing name, so renaming a layout entry makes this loop throw.
        for(int i = 0; i < 5; i++)
        {
            heroBtn[i]  = ui.transform.Find("uiOffset/" + "PlayerBtn"  + i).gameObject;
            heroTxt[i]  = ui.transform.Find("uiOffset/" + "PlayerTxt"  + i).gameObject;
            enemyBtn[i] = ui.transform.Find("uiOffset/" + "EnemyBtn" + i).gameObject;
            enemyTxt[i] = ui.transform.Find("uiOffset/" + "EnemyTxt" + i).gameObject;
        }

        // Name and description labels of both effect slots are scaled to 16; these are the labels
        // updateEffectLebel rewrites.
        var labelDesc1 = ui.transform.Find("uiOffset/EffectDesc1Txt").GetComponent<UILabel>();
        labelDesc1.transform.localScale = new Vector3( 16f, 16f, 1f );
        var labelName1 = ui.transform.Find("uiOffset/EffectName1Txt").GetComponent<UILabel>();
        labelName1.transform.localScale = new Vector3( 16f, 16f, 1f );
        var labelDesc2 = ui.transform.Find("uiOffset/EffectDesc2Txt").GetComponent<UILabel>();
        labelDesc2.transform.localScale = new Vector3( 16f, 16f, 1f );
        var labelName2 = ui.transform.Find("uiOffset/EffectName2Txt").GetComponent<UILabel>();
        labelName2.transform.localScale = new Vector3( 16f, 16f, 1f );

        // The dialog shares this UI and atlas and calls fnEffectSelectDialogResult when it closes.
        dlgEffectSelect = this.gameObject.AddComponent<DebugResourceTest2EffectSelectDialog>();
        dlgEffectSelect.Init(ui, m_tbleAtlas[(int)Atlas.Tex01_e], SceneBase._guiMng,
                               new DebugResourceTest2EffectSelectDialog.ButtonDelegate(fnEffectSelectDialogResult) );
    }

    private void hideObject()
    {
        // Hides the whole layout, character buttons included, while the dialog is shown.
        VersionUtility.SetActive(offset, false);
    }

    private void showObject()
    {
        // Turning the container back on alone would not restore the per-character state, so the
        // loops reapply the SetVisibleBtn choices; tblbHero and tblbEnemy must already exist.
        VersionUtility.SetActive(offset, true); 

        for(int i = 0; i < tblbHero.Length; i++)
        {
            if(tblbHero[i] == true)
            {
                VersionUtility.SetActive(heroBtn[i],  true);
                VersionUtility.SetActive(heroTxt[i],  true);
            }
            else
            {
                VersionUtility.SetActive(heroBtn[i],  false);
                VersionUtility.SetActive(heroTxt[i],  false);
            }
        }
        for(int i = 0; i < tblbEnemy.Length; i++)
        {
            if(tblbEnemy[i] == true)
            {
                VersionUtility.SetActive(enemyBtn[i], true);
                VersionUtility.SetActive(enemyTxt[i], true);
            }
            else
            {
                VersionUtility.SetActive(enemyBtn[i], false);
                VersionUtility.SetActive(enemyTxt[i], false);
            }
        }
    }
        
    public void SetVisibleBtn(int[] hero, int[] enemy)
    {
        // An entry of zero hides that character's button and label, any other value shows it.
        // Example: hero {1,1,0,0,1} shows Player1, Player2 and Friend. Each array may hold at most
        // five entries, the number of buttons CreateUI found.
        tblbHero  = new bool[hero.Length];
        tblbEnemy = new bool[enemy.Length];

        for(int i = 0; i < hero.Length; i++)
        {
            if(hero[i] == 0)
            {
                VersionUtility.SetActive(heroBtn[i],  false);
                VersionUtility.SetActive(heroTxt[i],  false);
                tblbHero[i] = false;
            }
            else
            {
                VersionUtility.SetActive(heroBtn[i],  true);
                VersionUtility.SetActive(heroTxt[i],  true);
                tblbHero[i] = true;
            }
        }

        for(int i = 0; i < enemy.Length; i++)
        {
            if(enemy[i] == 0)
            {
                VersionUtility.SetActive(enemyBtn[i], false);
                VersionUtility.SetActive(enemyTxt[i], false);
                tblbEnemy[i] = false;
            }
            else
            {
                VersionUtility.SetActive(enemyBtn[i], true);
                VersionUtility.SetActive(enemyTxt[i], true);
                tblbEnemy[i] = true;
            }
        }
    }

    public void SetVisibleOther(bool flag)
    {

    }

    public override void TestEnd()
    {
        // Hands control back to this screen by resetting to Idle_e.
        phase = Phase.Idle_e;
    }

    /*
     * 内部ボタンイベント処理
     */
    // エフェクト確認用キャラ選択
    // プレイヤー
    private void OnClickPlayer(GameObject obj)
    {
        if (phase != Phase.Idle_e) {
            return;
        }

        // The digit after the nine characters of "PlayerBtn" is the character index: "PlayerBtn3"
        // gives 3.
        int idx = int.Parse(obj.name.Substring(9));
		// Only hero effects are removed; enemy effects from an earlier click keep running and are
		// still advanced.
		for (int i = 0; i < m_nHeroMembers; i++) {
			if (effectPlayerHero1 [i] != null) {
				Singleton<ResourceManager>.GetInstance ().DestroyObject (effectPlayerHero1 [i].gameObject);
				effectPlayerHero1 [i] = null;
			}
			if (effectPlayerHero2 [i] != null) {
				Singleton<ResourceManager>.GetInstance ().DestroyObject (effectPlayerHero2 [i].gameObject);
				effectPlayerHero2 [i] = null;
			}
		}

		// Enemy flags are cleared so the pending fire creates hero effects only.
		m_bEffectPlayerHero1 = ( effectPrefabID1 > 0 ) ? true : false;
		m_bEffectPlayerHero2 = ( effectPrefabID2 > 0 ) ? true : false;
		m_bEffectPlayerEnemy1 = false;
		m_bEffectPlayerEnemy2 = false;

		// A prefab whose filename maps to no sound leaves its SE ID at none_e, and nothing is
		// registered for it.
		SoundManager.SEID seID1 = SoundManager.SEID.none_e;
		SoundManager.SEID seID2 = SoundManager.SEID.none_e;
		if (effectPrefabID1 > 0) {
			seID1 = EffectPlayer.GetSeID(EffectPlayer.pfbInfoTable [effectPrefabID1].filename);
		}
		if (effectPrefabID2 > 0) {
			seID2 = EffectPlayer.GetSeID(EffectPlayer.pfbInfoTable [effectPrefabID2].filename);
		}

		if (seID1 !=  SoundManager.SEID.none_e) {
			// The sound delay is 0.4 plus the SE's own timing, 0.4 being the wait before
			// UpdateScene creates the effect; the third argument is 0 for heroes and 1 for enemies
			// throughout this class.
			seManager.Regist (seID1, 0.4f + seManager.GetTiming (seID1), 0, idx);
		}
		if (seID2 != SoundManager.SEID.none_e) {
			seManager.Regist (seID2, 0.4f + seManager.GetTiming (seID2), 0, idx + SECOND_EFFECT_SE_INDEX_OFFSET);
		}

		// Only the clicked hero stays targeted, so the fire creates effects on that one character.
		for (int i = 0; i < m_nHeroMembers; i++) {
			m_modelHero [i] = null;
		}
        MonsterModel model = battle.GetHeroMonsterModel(idx);
            model.StopAnimation();
            // The animation index passed is one less than the selected motion ID's integer value;
            // every handler uses the same conversion.
            model.PlayAnimation((int)eMotionBattleID - 1);
        m_modelHero[idx] = model;
		// Arms the fire: UpdateScene creates the effects once 0.4 seconds have passed since
		// m_fStartTime.
		m_fFireTime = 0.4f;
		m_bDrawEffect = false;
		m_fStartTime = Time.time;
    }
    // エネミー
    private void OnClickEnemy(GameObject obj)
    {
        if (phase != Phase.Idle_e) {
            return;
        }

        // "EnemyBtn" is eight characters long, so "EnemyBtn2" gives 2.
        int idx = int.Parse(obj.name.Substring(8));
		for (int i = 0; i < m_nEnemyMembers; i++) {
			if (effectPlayerEnemy1 [i] != null) {
				Singleton<ResourceManager>.GetInstance ().DestroyObject (effectPlayerEnemy1 [i].gameObject);
				effectPlayerEnemy1 [i] = null;
			}
			if (effectPlayerEnemy2 [i] != null) {
				Singleton<ResourceManager>.GetInstance ().DestroyObject (effectPlayerEnemy2 [i].gameObject);
				effectPlayerEnemy2 [i] = null;
			}
		}

		m_bEffectPlayerHero1 = false;
		m_bEffectPlayerHero2 = false;
		m_bEffectPlayerEnemy1 = ( effectPrefabID1 > 0 ) ? true : false;
		m_bEffectPlayerEnemy2 = ( effectPrefabID2 > 0 ) ? true : false;


		SoundManager.SEID seID1 = SoundManager.SEID.none_e;
		SoundManager.SEID seID2 = SoundManager.SEID.none_e;
		if (effectPrefabID1 > 0) {
			seID1 = EffectPlayer.GetSeID(EffectPlayer.pfbInfoTable [effectPrefabID1].filename);
		}
		if (effectPrefabID2 > 0) {
			seID2 = EffectPlayer.GetSeID(EffectPlayer.pfbInfoTable [effectPrefabID2].filename);
		}
		if (seID1 !=  SoundManager.SEID.none_e) {
			// Enemy sound indexes are offset by 4: enemy 2 registers at 6, and at 16 for the
			// second effect.
			seManager.Regist (seID1, 0.4f + seManager.GetTiming (seID1), 1, idx + 4);
		}
		if (seID2 != SoundManager.SEID.none_e) {
			seManager.Regist (seID2, 0.4f + seManager.GetTiming (seID2), 1, idx + 4 + SECOND_EFFECT_SE_INDEX_OFFSET);
		}

		for (int i = 0; i < m_nEnemyMembers; i++) {
			m_modelEnemy [i] = null;
		}
		MonsterModel model = battle.GetEnemyMonsterModel(idx);
			model.StopAnimation();
			model.PlayAnimation((int)eMotionBattleID - 1);
		m_modelEnemy[idx] = model;
		m_fFireTime = 0.4f;
		m_bDrawEffect = false;
		m_fStartTime = Time.time;  
    }
    // 全員
    private void OnClickPlayerAll(GameObject obj)
    {
        if (phase != Phase.Idle_e) {
            return;
        }

		for (int i = 0; i < m_nHeroMembers; i++) {
			if (effectPlayerHero1 [i] != null) {
				Singleton<ResourceManager>.GetInstance ().DestroyObject (effectPlayerHero1 [i].gameObject);
				effectPlayerHero1 [i] = null;
			}
			if (effectPlayerHero2 [i] != null) {
				Singleton<ResourceManager>.GetInstance ().DestroyObject (effectPlayerHero2 [i].gameObject);
				effectPlayerHero2 [i] = null;
			}
		}

		m_bEffectPlayerHero1 = ( effectPrefabID1 > 0 ) ? true : false;
		m_bEffectPlayerHero2 = ( effectPrefabID2 > 0 ) ? true : false;
		m_bEffectPlayerEnemy1 = false;
		m_bEffectPlayerEnemy2 = false;
		
		// Heroes the battle does not return stay null, so only existing members get motion,
		// effects and sounds.
		for (int i = 0; i < m_nHeroMembers; i++) {
			m_modelHero [i] = null;
	        MonsterModel model = battle.GetHeroMonsterModel(i);
	        if(model != null) {
	            model.StopAnimation();
	            model.PlayAnimation((int)eMotionBattleID - 1);
	            m_modelHero[i] = model;
	        }
		}


		SoundManager.SEID seID1 = SoundManager.SEID.none_e;
		SoundManager.SEID seID2 = SoundManager.SEID.none_e;
		if (effectPrefabID1 > 0) {
			seID1 = EffectPlayer.GetSeID(EffectPlayer.pfbInfoTable [effectPrefabID1].filename);
		}
		if (effectPrefabID2 > 0) {
			seID2 = EffectPlayer.GetSeID(EffectPlayer.pfbInfoTable [effectPrefabID2].filename);
		}
		// Sounds are registered after the models are collected, so a missing hero gets no sound.
		for (int i = 0; i < m_nHeroMembers; i++) {
			if (m_modelHero [i] != null) {
				if (seID1 != SoundManager.SEID.none_e) {
					seManager.Regist (seID1, 0.4f + seManager.GetTiming (seID1), 0, i);
				}
				if (seID2 !=  SoundManager.SEID.none_e) {
					seManager.Regist (seID2, 0.4f + seManager.GetTiming (seID2), 0, i + SECOND_EFFECT_SE_INDEX_OFFSET);
				}
			}
		}

		m_fFireTime = 0.4f;
		m_bDrawEffect = false;
		m_fStartTime = Time.time;
    }

    private void OnClickEnemyAll(GameObject obj)
    {
        if (phase != Phase.Idle_e) {
            return;
        }

		for (int i = 0; i < m_nEnemyMembers; i++) {
			if (effectPlayerEnemy1 [i] != null) {
				Singleton<ResourceManager>.GetInstance ().DestroyObject (effectPlayerEnemy1 [i].gameObject);
				effectPlayerEnemy1 [i] = null;
			}
			if (effectPlayerEnemy2 [i] != null) {
				Singleton<ResourceManager>.GetInstance ().DestroyObject (effectPlayerEnemy2 [i].gameObject);
				effectPlayerEnemy2 [i] = null;
			}
		}

		m_bEffectPlayerHero1 = false;
		m_bEffectPlayerHero2 = false;
		m_bEffectPlayerEnemy1 = ( effectPrefabID1 > 0 ) ? true : false;
		m_bEffectPlayerEnemy2 = ( effectPrefabID2 > 0 ) ? true : false;

		SoundManager.SEID seID1 = SoundManager.SEID.none_e;
		SoundManager.SEID seID2 = SoundManager.SEID.none_e;
		if (effectPrefabID1 > 0) {
			seID1 = EffectPlayer.GetSeID(EffectPlayer.pfbInfoTable [effectPrefabID1].filename);
		}
		if (effectPrefabID2 > 0) {
			seID2 = EffectPlayer.GetSeID(EffectPlayer.pfbInfoTable [effectPrefabID2].filename);
		}
		// Enemy presence is checked against battle directly here, before m_modelEnemy is refilled
		// below.
		for (int i = 0; i < m_nEnemyMembers; i++) {
			if (battle.GetEnemyMonsterModel (i) != null) {
				if (seID1 != SoundManager.SEID.none_e) {
					seManager.Regist (seID1, 0.4f + seManager.GetTiming (seID1), 1, i + 4);
				}
				if (seID2 != SoundManager.SEID.none_e) {
					seManager.Regist (seID2, 0.4f + seManager.GetTiming (seID2), 1, i + 4 + SECOND_EFFECT_SE_INDEX_OFFSET);
				}
			}
		}

		for (int i = 0; i < m_nEnemyMembers; i++) {
			m_modelEnemy [i] = null;
			MonsterModel model = battle.GetEnemyMonsterModel (i);
			if (model != null) {
				model.StopAnimation ();
				model.PlayAnimation ((int)eMotionBattleID - 1);
				m_modelEnemy [i] = model;
			}
		}

		m_fFireTime = 0.4f;
		m_bDrawEffect = false;
		m_fStartTime = Time.time;
    }

    private void OnClickCharAll(GameObject obj)
    {
        if (phase != Phase.Idle_e) {
            return;
        }

		for (int i = 0; i < m_nHeroMembers; i++) {
			if (effectPlayerHero1 [i] != null) {
				Singleton<ResourceManager>.GetInstance ().DestroyObject (effectPlayerHero1 [i].gameObject);
				effectPlayerHero1 [i] = null;
			}
			if (effectPlayerHero2 [i] != null) {
				Singleton<ResourceManager>.GetInstance ().DestroyObject (effectPlayerHero2 [i].gameObject);
				effectPlayerHero2 [i] = null;
			}
		}

		for (int i = 0; i < m_nEnemyMembers; i++) {
			if (effectPlayerEnemy1 [i] != null) {
				Singleton<ResourceManager>.GetInstance ().DestroyObject (effectPlayerEnemy1 [i].gameObject);
				effectPlayerEnemy1 [i] = null;
			}
			if (effectPlayerEnemy2 [i] != null) {
				Singleton<ResourceManager>.GetInstance ().DestroyObject (effectPlayerEnemy2 [i].gameObject);
				effectPlayerEnemy2 [i] = null;
			}
		}

		m_bEffectPlayerHero1 = ( effectPrefabID1 > 0 ) ? true : false;
		m_bEffectPlayerHero2 = ( effectPrefabID2 > 0 ) ? true : false;
		// Enemy flags copy the hero flags, so both sides play the same effect slots.
		m_bEffectPlayerEnemy1 = m_bEffectPlayerHero1;
		m_bEffectPlayerEnemy2 = m_bEffectPlayerHero2;
		
		SoundManager.SEID seID1 = SoundManager.SEID.none_e;
		SoundManager.SEID seID2 = SoundManager.SEID.none_e;
		if (effectPrefabID1 > 0) {
			seID1 = EffectPlayer.GetSeID(EffectPlayer.pfbInfoTable [effectPrefabID1].filename);
		}
		if (effectPrefabID2 > 0) {
			seID2 = EffectPlayer.GetSeID(EffectPlayer.pfbInfoTable [effectPrefabID2].filename);
		}
		// Sound registration for both sides: heroes use indexes i and i + 10, enemies i + 4 and i
		// + 14.
		for (int i = 0; i < m_nHeroMembers; i++) {
			if (battle.GetHeroMonsterModel (i) != null) {
				if (seID1 !=  SoundManager.SEID.none_e) {
					seManager.Regist (seID1, 0.4f + seManager.GetTiming (seID1), 0, i);
				}
				if (seID2 !=  SoundManager.SEID.none_e) {
					seManager.Regist (seID2, 0.4f + seManager.GetTiming (seID2), 0, i + SECOND_EFFECT_SE_INDEX_OFFSET);
				}
			}
		}
		for (int i = 0; i < m_nEnemyMembers; i++) {
			if (battle.GetEnemyMonsterModel (i) != null) {
				if (seID1 !=  SoundManager.SEID.none_e) {
					seManager.Regist (seID1, 0.4f + seManager.GetTiming (seID1), 1, i + 4);
				}
				if (seID2 !=  SoundManager.SEID.none_e) {
					seManager.Regist (seID2, 0.4f + seManager.GetTiming (seID2), 1, i + 4 + SECOND_EFFECT_SE_INDEX_OFFSET);
				}
			}
		}

		for (int i = 0; i < m_nHeroMembers; i++) {
			m_modelHero [i] = null;
	        MonsterModel model = battle.GetHeroMonsterModel(i);
	        if(model != null)
	        {
	            model.StopAnimation();
	            model.PlayAnimation((int)eMotionBattleID - 1);
	            m_modelHero[i] = model;
	        }
		}
		for (int i = 0; i < m_nEnemyMembers; i++) {
			m_modelEnemy [i] = null;
	        MonsterModel model = battle.GetEnemyMonsterModel(i);
	        if(model != null) {
	            model.StopAnimation();
	            model.PlayAnimation((int)eMotionBattleID - 1);
	            m_modelEnemy[i] = model;
	        }
		}
		m_fFireTime = 0.4f;
		m_bDrawEffect = false;
		m_fStartTime = Time.time;
    }

    // モーション選択
    private void OnClickIdle() 
    {
        // Motion handlers only record the choice and recolor the labels; the motion is applied at
        // the next character click.
        eMotionBattleID = Resource.Motion.Battle.ID.Idle_e;
        setMotionBattleIDButtonColor();
    }
    private void OnClickWalk()  
    {
        eMotionBattleID = Resource.Motion.Battle.ID.Walk_e;
        setMotionBattleIDButtonColor();
    }
    private void OnClickFrontStep()
    {
        eMotionBattleID = Resource.Motion.Battle.ID.FrontStep_e;
        setMotionBattleIDButtonColor();
    }
    private void OnClickBackStep()
    {
        eMotionBattleID = Resource.Motion.Battle.ID.BackStep_e;
        setMotionBattleIDButtonColor();
    }
    private void OnClickAttack1()
    {
        eMotionBattleID = Resource.Motion.Battle.ID.Attack1_e;
        setMotionBattleIDButtonColor();
    }
    private void OnClickAttack3()
    {
        eMotionBattleID = Resource.Motion.Battle.ID.Attack3_e;
        setMotionBattleIDButtonColor();
    }
    private void OnClickDamage1()
    {
        eMotionBattleID = Resource.Motion.Battle.ID.Damage1_e;
        setMotionBattleIDButtonColor();
    }
    private void OnClickDamage3()
    {
        eMotionBattleID = Resource.Motion.Battle.ID.Damage3_e;
        setMotionBattleIDButtonColor();
    }
    private void OnClickWin()
    {
        eMotionBattleID = Resource.Motion.Battle.ID.Win_e;
        setMotionBattleIDButtonColor();
    }
    private void OnClickWinLoop()
    {
        eMotionBattleID = Resource.Motion.Battle.ID.WinLoop_e;
        setMotionBattleIDButtonColor();
    }
    private void OnClickDeath()
    {
        eMotionBattleID = Resource.Motion.Battle.ID.Death_e;
        setMotionBattleIDButtonColor();
    }
    private void OnClickAccent()
    {
        eMotionBattleID = Resource.Motion.Battle.ID.Accent_e;
        setMotionBattleIDButtonColor();
    }

    // 再生エフェクト選択
    private void fnEffectSelectDialogResult(bool bResult)
    {
        // A negative effectPrefabID counts as no selection and leaves both slots unchanged;
        // bResult is not read.
        if ( dlgEffectSelect.effectPrefabID >= 0 ) {
            // Slot 1 or 2 was set by OnClickEffect1 or OnClickEffect2 before the dialog opened;
            // any other value logs an error and pauses the editor through Debug.Break.
            switch ( dlgEffectSelect.tragetEffectIndex ) {
            case 1:
                effectPrefabID1 = dlgEffectSelect.effectPrefabID;
                break;
            case 2:
                effectPrefabID2 = dlgEffectSelect.effectPrefabID;
                break;
            default:
                Debug.LogError( "不明なインデックス( " + dlgEffectSelect.tragetEffectIndex + " )を検出しました。" );
                Debug.Break();
                break;
            }
            // Labels are refreshed only on a selection; effects already playing keep the old
            // prefab until the next character click.
            updateEffectLebel();
        }
        // Restores the layout and returns to Idle_e whether or not a selection was made.
        showObject();
        phase = Phase.Idle_e;
    }

	private void OnClickEffect1()
	{
        // The layout stays hidden while the dialog shows; Dialog_e then blocks character clicks
        // and pauses effect updates.
        hideObject();
		dlgEffectSelect.tragetEffectIndex = 1;
		dlgEffectSelect.CreateDialog();
		phase = Phase.Dialog_e;

	}

	private void OnClickEffect2()
	{
        hideObject();
		dlgEffectSelect.tragetEffectIndex = 2;
		dlgEffectSelect.CreateDialog();
		phase = Phase.Dialog_e;
	}

    private void OnClickNone()
    {
    }

    private void OnClickBack()
    {
        // Back acts only in Idle_e, so it is ignored while the dialog is open; the message goes to
        // the object StartScene fetched.
        switch(phase)
        {
        case Phase.Idle_e:
            parent.SendMessage("BackSelectMonster");
            break;
        }
    }

    protected void DialogOnClick(DialogBoxBase instance, string key, int buttonIdx)
    {
        // Another path back to Idle_e.
        phase = Phase.Idle_e;
    }

	protected EffectPlayer createEffect( string path,  string effectName, MonsterModel model )
	{
		// Created inactive on layer 9 and initialised before any correction data is read from it.
		GameObject obj = Singleton<ResourceManager>.GetInstance().CreateObject( path, effectName );
		sceneSetLayer( obj,  9 );
		VersionUtility.SetActive( obj, false );

		EffectPlayer ep = obj.GetComponent<EffectPlayer>();
		ep.Init();

		// The per-model correction offset scales with the model. Example: offset (0.5, 1, 0) with
		// MonsterScale 2 gives (1, 2, 0); for an enemy the code below turns it into (-1, 2, 0).
		Vector3 pos = ep.GetCorrectionPosition( model.ID, model.SkelID ) * model.MonsterScale;
		Vector3 rot = ep.GetCorrectionRotation( model.ID, model.SkelID );
		// Enemy effects mirror the hero placement: x of the offset and y and z of the rotation are
		// negated.
		if( MonsterModelData.PartyGroup.Enemy_e == model.Group ){
			pos.x = -pos.x;
			rot.y = -rot.y;
			rot.z = -rot.z;
		}

		// particlePlay's result is not checked; the EffectPlayer is returned and stored even when
		// no case matched.
		particlePlay(ep,model,pos,rot);
		return ep;
	}

	/// <summary>
	/// Starts ep at the placement its type calls for on the model, adding pos and angle; returns
	/// true when it played and false for an unhandled type.
	/// </summary>
	public bool particlePlay( EffectPlayer ep, MonsterModel model, Vector3 pos, Vector3 angle )
	{
		Debug.Log(ep.name + " : " + ep.IsClingFlg(model.ID, model.SkelID)  );
		// Clinging effects attach to the model through ChangeCling and are repositioned there; pos
		// and angle are not used on this path.
		if(ep.IsClingFlg(model.ID, model.SkelID))
		{
			ep.Stop();
			ep.ChangeCling(EffectPlayer.State.Cling_e, model, model.ID, model.SkelID);
			ep.ClingReposition();
			ep.Play();

			return true;
		}

		EffectPlayer.Type type = ep.GetType(model.ID, model.SkelID);

		switch(type)
		{
		// Body-part types start from the model's facing and the position GetPositionByType gives
		// for that type, then apply the offset and rotation.
		case EffectPlayer.Type.Root_e:
		case EffectPlayer.Type.Center_e:
		case EffectPlayer.Type.Hip_e:
		case EffectPlayer.Type.Breast_e:
		case EffectPlayer.Type.Hand_R_e:
			ep.Stop();
			ep.SetRotate(Quaternion.LookRotation(model.GetForward()));
			ep.SetPosition(model.GetPositionByType(type));
			ep.Translate(pos);
			ep.Rotate(angle);
			ep.Play();
			return true;

		// World effects get only the offset and rotation, with no base position or facing from the
		// model.
		case EffectPlayer.Type.World:
			ep.Stop();
			ep.Translate(pos);
			ep.Rotate(angle);
			ep.Play();
			return true;
		}
		// Other types are never played, and false is returned.
		return false;
	}

	private void setMotionBattleIDButtonColor()
	{
		// Labels are looked up by name on each call; all twelve must exist in the layout.
		UILabel labelIdle      = ui.transform.Find("uiOffset/IdleTxt"     ).GetComponent<UILabel>();
		UILabel labelWalk      = ui.transform.Find("uiOffset/WalkTxt"     ).GetComponent<UILabel>();
		UILabel labelFrontStep = ui.transform.Find("uiOffset/FrontStepTxt").GetComponent<UILabel>();
		UILabel labelBackStep  = ui.transform.Find("uiOffset/BackStepTxt" ).GetComponent<UILabel>();
		UILabel labelAttack1   = ui.transform.Find("uiOffset/Attack1Txt"  ).GetComponent<UILabel>();
		UILabel labelAttack3   = ui.transform.Find("uiOffset/Attack3Txt"  ).GetComponent<UILabel>();
		UILabel labelDamage1   = ui.transform.Find("uiOffset/Damage1Txt"  ).GetComponent<UILabel>();
		UILabel labelDamage3   = ui.transform.Find("uiOffset/Damage3Txt"  ).GetComponent<UILabel>();
		UILabel labelWin       = ui.transform.Find("uiOffset/WinTxt"      ).GetComponent<UILabel>();
		UILabel labelWinLoop   = ui.transform.Find("uiOffset/WinLoopTxt"  ).GetComponent<UILabel>();
		UILabel labelDeath     = ui.transform.Find("uiOffset/DeathTxt"    ).GetComponent<UILabel>();
		UILabel labelAccent    = ui.transform.Find("uiOffset/AccentTxt"   ).GetComponent<UILabel>();

		// The selected motion turns red; the others return to their layout colours, white for most
		// and gray for the four whose layout text is None.
		switch ( eMotionBattleID ) {
		case Resource.Motion.Battle.ID.Idle_e:
			labelIdle.color      = Color.red;
			labelWalk.color      = Color.white;
			labelFrontStep.color = Color.gray;
			labelBackStep.color  = Color.gray;
			labelAttack1.color   = Color.white;
			labelAttack3.color   = Color.white;
			labelDamage1.color   = Color.white;
			labelDamage3.color   = Color.gray;
			labelWin.color       = Color.white;
			labelWinLoop.color   = Color.white;
			labelDeath.color     = Color.white;
			labelAccent.color    = Color.gray;
			break;
		case Resource.Motion.Battle.ID.Walk_e:
			labelIdle.color      = Color.white;
			labelWalk.color      = Color.red;
			labelFrontStep.color = Color.gray;
			labelBackStep.color  = Color.gray;
			labelAttack1.color   = Color.white;
			labelAttack3.color   = Color.white;
			labelDamage1.color   = Color.white;
			labelDamage3.color   = Color.gray;
			labelWin.color       = Color.white;
			labelWinLoop.color   = Color.white;
			labelDeath.color     = Color.white;
			labelAccent.color    = Color.gray;
			break;
		case Resource.Motion.Battle.ID.FrontStep_e:
			labelIdle.color      = Color.white;
			labelWalk.color      = Color.white;
			labelFrontStep.color = Color.red;
			labelBackStep.color  = Color.gray;
			labelAttack1.color   = Color.white;
			labelAttack3.color   = Color.white;
			labelDamage1.color   = Color.white;
			labelDamage3.color   = Color.gray;
			labelWin.color       = Color.white;
			labelWinLoop.color   = Color.white;
			labelDeath.color     = Color.white;
			labelAccent.color    = Color.gray;
			break;
		case Resource.Motion.Battle.ID.BackStep_e:
			labelIdle.color      = Color.white;
			labelWalk.color      = Color.white;
			labelFrontStep.color = Color.gray;
			labelBackStep.color  = Color.red;
			labelAttack1.color   = Color.white;
			labelAttack3.color   = Color.white;
			labelDamage1.color   = Color.white;
			labelDamage3.color   = Color.gray;
			labelWin.color       = Color.white;
			labelWinLoop.color   = Color.white;
			labelDeath.color     = Color.white;
			labelAccent.color    = Color.gray;
			break;
		case Resource.Motion.Battle.ID.Attack1_e:
			labelIdle.color      = Color.white;
			labelWalk.color      = Color.white;
			labelFrontStep.color = Color.gray;
			labelBackStep.color  = Color.gray;
			labelAttack1.color   = Color.red;
			labelAttack3.color   = Color.white;
			labelDamage1.color   = Color.white;
			labelDamage3.color   = Color.gray;
			labelWin.color       = Color.white;
			labelWinLoop.color   = Color.white;
			labelDeath.color     = Color.white;
			labelAccent.color    = Color.gray;
			break;
		case Resource.Motion.Battle.ID.Attack3_e:
			labelIdle.color      = Color.white;
			labelWalk.color      = Color.white;
			labelFrontStep.color = Color.gray;
			labelBackStep.color  = Color.gray;
			labelAttack1.color   = Color.white;
			labelAttack3.color   = Color.red;
			labelDamage1.color   = Color.white;
			labelDamage3.color   = Color.gray;
			labelWin.color       = Color.white;
			labelWinLoop.color   = Color.white;
			labelDeath.color     = Color.white;
			labelAccent.color    = Color.gray;
			break;
		case Resource.Motion.Battle.ID.Damage1_e:
			labelIdle.color      = Color.white;
			labelWalk.color      = Color.white;
			labelFrontStep.color = Color.gray;
			labelBackStep.color  = Color.gray;
			labelAttack1.color   = Color.white;
			labelAttack3.color   = Color.white;
			labelDamage1.color   = Color.red;
			labelDamage3.color   = Color.gray;
			labelWin.color       = Color.white;
			labelWinLoop.color   = Color.white;
			labelDeath.color     = Color.white;
			labelAccent.color    = Color.gray;
			break;
		case Resource.Motion.Battle.ID.Damage3_e:
			labelIdle.color      = Color.white;
			labelWalk.color      = Color.white;
			labelFrontStep.color = Color.gray;
			labelBackStep.color  = Color.gray;
			labelAttack1.color   = Color.white;
			labelAttack3.color   = Color.white;
			labelDamage1.color   = Color.white;
			labelDamage3.color   = Color.red;
			labelWin.color       = Color.white;
			labelWinLoop.color   = Color.white;
			labelDeath.color     = Color.white;
			labelAccent.color    = Color.gray;
			break;
		case Resource.Motion.Battle.ID.Win_e:
			labelIdle.color      = Color.white;
			labelWalk.color      = Color.white;
			labelFrontStep.color = Color.gray;
			labelBackStep.color  = Color.gray;
			labelAttack1.color   = Color.white;
			labelAttack3.color   = Color.white;
			labelDamage1.color   = Color.white;
			labelDamage3.color   = Color.gray;
			labelWin.color       = Color.red;
			labelWinLoop.color   = Color.white;
			labelDeath.color     = Color.white;
			labelAccent.color    = Color.gray;
			break;
		case Resource.Motion.Battle.ID.WinLoop_e:
			labelIdle.color      = Color.white;
			labelWalk.color      = Color.white;
			labelFrontStep.color = Color.gray;
			labelBackStep.color  = Color.gray;
			labelAttack1.color   = Color.white;
			labelAttack3.color   = Color.white;
			labelDamage1.color   = Color.white;
			labelDamage3.color   = Color.gray;
			labelWin.color       = Color.white;
			labelWinLoop.color   = Color.red;
			labelDeath.color     = Color.white;
			labelAccent.color    = Color.gray;
			break;
		case Resource.Motion.Battle.ID.Death_e:
			labelIdle.color      = Color.white;
			labelWalk.color      = Color.white;
			labelFrontStep.color = Color.gray;
			labelBackStep.color  = Color.gray;
			labelAttack1.color   = Color.white;
			labelAttack3.color   = Color.white;
			labelDamage1.color   = Color.white;
			labelDamage3.color   = Color.gray;
			labelWin.color       = Color.white;
			labelWinLoop.color   = Color.white;
			labelDeath.color     = Color.red;
			labelAccent.color    = Color.gray;
			break;
		case Resource.Motion.Battle.ID.Accent_e:
			labelIdle.color      = Color.white;
			labelWalk.color      = Color.white;
			labelFrontStep.color = Color.gray;
			labelBackStep.color  = Color.gray;
			labelAttack1.color   = Color.white;
			labelAttack3.color   = Color.white;
			labelDamage1.color   = Color.white;
			labelDamage3.color   = Color.gray;
			labelWin.color       = Color.white;
			labelWinLoop.color   = Color.white;
			labelDeath.color     = Color.white;
			labelAccent.color    = Color.red;
			break;
		// An ID outside the twelve listed logs an error and pauses the editor.
		default:
			Debug.LogError( "不明なモーション ID( " + eMotionBattleID + " )を検出しました。" );
			Debug.Break();
			break;
		}
	}

	/// <summary>
	/// Rewrites the two name and two description labels from the current prefab IDs; called after
	/// each dialog selection.
	/// </summary>
	private void updateEffectLebel()
	{
		string name;
		UILabel label;
		SoundManager.SEID seID_1;
		SoundManager.SEID seID_2;

		// Values of 0 or -1 take the else branch, showing "Nothing" and "without SE".
		if ( effectPrefabID1 > 0 ) {
			// The name label shows the prefab filename, and the description says whether GetSeID
			// maps that filename to a sound.
			name = EffectPlayer.pfbInfoTable[effectPrefabID1].filename;
			label = ui.transform.Find("uiOffset/" + m_debugUIParts[partsItemIndex_EffectName1].name).GetComponent<UILabel>();
			label.text = name;
			seID_1 = EffectPlayer.GetSeID ( name );
			label = ui.transform.Find("uiOffset/" + m_debugUIParts[partsItemIndex_EffectWithSE1].name).GetComponent<UILabel>();
			if ( seID_1 != SoundManager.SEID.none_e ) {
				label.text = _EffectWithSE_withSE;
			} else {
				label.text = _EffectWithSE_withOut;
			}
		} else {
			label = ui.transform.Find("uiOffset/" + m_debugUIParts[partsItemIndex_EffectName1].name).GetComponent<UILabel>();
			label.text = _Nothing;
			label = ui.transform.Find("uiOffset/" + m_debugUIParts[partsItemIndex_EffectWithSE1].name).GetComponent<UILabel>();
			label.text = _EffectWithSE_withOut;
		}

		if ( effectPrefabID2 > 0 ) {
			name = EffectPlayer.pfbInfoTable[effectPrefabID2].filename;
			label = ui.transform.Find("uiOffset/" + m_debugUIParts[partsItemIndex_EffectName2].name).GetComponent<UILabel>();
			label.text = name;
			seID_2 = EffectPlayer.GetSeID ( name );
			label = ui.transform.Find("uiOffset/" + m_debugUIParts[partsItemIndex_EffectWithSE2].name).GetComponent<UILabel>();
			if ( seID_2 != SoundManager.SEID.none_e ) {
				label.text = _EffectWithSE_withSE;
			} else {
				label.text = _EffectWithSE_withOut;
			}
		} else {
			label = ui.transform.Find("uiOffset/" + m_debugUIParts[partsItemIndex_EffectName2].name).GetComponent<UILabel>();
			label.text = _Nothing;
			label = ui.transform.Find("uiOffset/" + m_debugUIParts[partsItemIndex_EffectWithSE2].name).GetComponent<UILabel>();
			label.text = _EffectWithSE_withOut;
		}
	}
}
