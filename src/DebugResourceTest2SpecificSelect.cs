/*
 * A debug screen that plays a chosen performance for each hero and enemy monster model held by the
 * battle object, so its effect and SE can be checked. On a click, the handler stops the model's
 * animation and plays Intro. It reads the effect name for the current performance from
 * MonsterModelData and registers the matching SE with a 0.4 s delay. It then arms a timer that
 * UpdateScene uses to spawn the effect prefabs on those models once. The effect players are then
 * updated every frame. Per-slot arrays (models, prefab IDs, effect players) are shared by the
 * click handlers, UpdateScene and DestroyScene. AwakeScene must build the UI before StartScene
 * reads the battle models and writes the SE labels.
 */
using UnityEngine;

/// <summary>
/// DebugResourceTest2SpecificSelect クラス.
/// 作成日 2012/07/10
/// リソーステスト２シーンの再生を選択する画面
/// </summary>
public class DebugResourceTest2SpecificSelect : DebugTestSelectBase
{

    //--------public変数--------
    public enum Phase : int
	{
        /// <summary>
        /// Only Idle_e is handled in UpdateScene, and every click handler except the performance
        /// selectors returns early in any other phase; nothing in this class assigns Stop_e or
        /// Exit_e.
        /// </summary>
        Stop_e = 0,
        Idle_e,
        Exit_e
	}
    /// <summary>
    /// Public, so other code can change it; TestEnd and DialogOnClick both put it back to Idle_e.
    /// </summary>
    public Phase phase = Phase.Idle_e;

    //--------private変数--------
    private enum Atlas : int
	{
		/// <summary>
		/// Indexes m_tbleAtlas; Max_e is the array length (1), and every layout entry passes
		/// Tex01_e as its atlas index.
		/// </summary>
		Tex01_e = 0,
		Max_e
	}

    /// <summary>
    /// Root object returned by UILayoutBuilder; every lookup in this class goes through the path
    /// "uiOffset/&lt;part name&gt;" beneath it.
    /// </summary>
    private GameObject ui;

    /// <summary>
    /// Set from getIO in StartScene and used only as the receiver of the back message.
    /// </summary>
    private GameObject parent;
    /// <summary>
    /// Must be assigned before StartScene runs, because setSEStatus asks it for every hero and
    /// enemy model at that point.
    /// </summary>
    public DebugResourceTest2Battle battle;
    public DebugResourceTest2Result result;

    /// <summary>
    /// Button and text objects per slot, filled by CreateUI and shown or hidden by SetVisibleBtn;
    /// slot i matches the layout names ending in i.
    /// </summary>
    private GameObject[] heroBtn;
    private GameObject[] heroTxt;
    private GameObject[] enemyBtn;
    private GameObject[] enemyTxt;
    /// <summary>
    /// Filled in AwakeScene before CreateUI, because the layout builder takes this table to resolve
    /// the atlas index of each button.
    /// </summary>
    private UIAtlas[] m_tbleAtlas = new UIAtlas[(int)Atlas.Max_e];

    /// <summary>
    /// Four regular heroes; hero arrays add one extra slot (index 4) for the fifth button, labelled
    /// "Friend" in the layout.
    /// </summary>
    protected const int m_nHeroMembers = 4;
    protected const int m_nEnemyMembers = 5;

    /// <summary>
    /// Chooses which entry of MonsterModelData.performance is read; the effect and SE looked up on
    /// each click depend on it.
    /// </summary>
    private MonsterModelData.Performance ePerformance = MonsterModelData.Performance.Sub1_e;

    /// <summary>
    /// Effect prefab ID per hero slot; -1 means no effect, and a positive value indexes
    /// EffectPlayer.pfbInfoTable for the prefab file name.
    /// </summary>
    private int[] effectPrefabHeroID = new int[m_nHeroMembers + 1];
    private EffectPlayer[] effectPlayerHero = new EffectPlayer[m_nHeroMembers + 1];
    /// <summary>
    /// When true, the next timed spawn in UpdateScene creates effects for the hero slots; each
    /// click handler sets or clears it.
    /// </summary>
    private bool m_bEffectPlayerHero = false;

    /// <summary>
    /// Enemy counterparts of the hero arrays, with five slots and no extra slot.
    /// </summary>
    private int[] effectPrefabEnemyID = new int[m_nEnemyMembers];
    private EffectPlayer[] effectPlayerEnemy = new EffectPlayer[m_nEnemyMembers];
    private bool m_bEffectPlayerEnemy = false;

    protected BattleSeManager seManager;
	
    /// <summary>
    /// Spawn timer: a click stores Time.time here and sets the fire time; UpdateScene measures
    /// elapsed time from it.
    /// </summary>
    private float m_fStartTime = 0.0f;
    private float m_fElapsedTime = 0.0f;
    private float m_fFireTime = 0.0f;
    /// <summary>
    /// False means a spawn is pending; UpdateScene sets it back to true after one spawn, so each
    /// click spawns at most once.
    /// </summary>
    private bool m_bDrawEffect = true;

    /// <summary>
    /// Model chosen for each slot by the last click; a null slot gets no effect in UpdateScene.
    /// </summary>
    private MonsterModel[] m_modelHero = new MonsterModel[m_nHeroMembers + 1];
    private MonsterModel[] m_modelEnemy = new MonsterModel[m_nEnemyMembers];

    /// <summary>
    /// Resource folder passed as the path to ResourceManager.CreateObject; the prefab file name
    /// from pfbInfoTable is appended by that call.
    /// </summary>
    private const string EFFECT_PATH = "test_Effects/Battle/Prefabs/Particle/";

    /// <summary>
    /// Layout table: the part names are used as lookup keys by CreateUI, setSEStatus and
    /// SetVisibleBtn, and OnClickPlayer and OnClickEnemy parse the digits after the button prefix
    /// as the slot index, so renaming a part breaks them. The last string of each button is the
    /// handler method name. Rows sit at y 300 (heroes), 355 (hero SE), 400 (enemies), 455 (enemy
    /// SE), 490 (group buttons) and 800 (back).
    /// </summary>
    private static readonly UILayoutBuilder.UIPartsItem[] m_debugUIParts =
    {
        //Hero Btn
        new UILayoutBuilder.UIPartsButton( "PlayerBtn0"  ,  12, 300,  50, 1, (int)Atlas.Tex01_e, "btn03", "btn04", "OnClickPlayer"  ),
        new UILayoutBuilder.UIPartsText  ( "PlayerTxt0"  ,  26, 310, 40.5f, 1, Color.white, "Player1"       ),
        new UILayoutBuilder.UIPartsButton( "PlayerBtn1"  , 135, 300,  50, 1, (int)Atlas.Tex01_e, "btn03", "btn04", "OnClickPlayer"  ),
        new UILayoutBuilder.UIPartsText  ( "PlayerTxt1"  , 149, 310, 40.5f, 1, Color.white, "Player2"       ),
        new UILayoutBuilder.UIPartsButton( "PlayerBtn2"  , 260, 300,  50, 1, (int)Atlas.Tex01_e, "btn03", "btn04", "OnClickPlayer"  ),
        new UILayoutBuilder.UIPartsText  ( "PlayerTxt2"  , 274, 310, 40.5f , 1, Color.white, "Player3"       ),
        new UILayoutBuilder.UIPartsButton( "PlayerBtn3"  , 385, 300,  50, 1, (int)Atlas.Tex01_e, "btn03", "btn04", "OnClickPlayer"  ),
        new UILayoutBuilder.UIPartsText  ( "PlayerTxt3"  , 399, 310, 40.5f, 1, Color.white, "Player4"       ),
        new UILayoutBuilder.UIPartsButton( "PlayerBtn4"  , 510, 300,  50, 1, (int)Atlas.Tex01_e, "btn03", "btn04", "OnClickPlayer"  ),
        new UILayoutBuilder.UIPartsText  ( "PlayerTxt4"  , 522, 310, 40.5f, 1, Color.white, "Friend"        ),

        new UILayoutBuilder.UIPartsText  ( "Player0SE"   ,  12, 355, 40.5f, 1, new Color (0.5f,1.0f,1.0f), "without SE" ),
        new UILayoutBuilder.UIPartsText  ( "Player1SE"   , 135, 355, 40.5f, 1, new Color (0.5f,1.0f,1.0f), "without SE" ),
        new UILayoutBuilder.UIPartsText  ( "Player2SE"   , 260, 355, 40.5f, 1, new Color (0.5f,1.0f,1.0f), "without SE" ),
        new UILayoutBuilder.UIPartsText  ( "Player3SE"   , 385, 355, 40.5f, 1, new Color (0.5f,1.0f,1.0f), "without SE" ),

        //Enemy Btn
        new UILayoutBuilder.UIPartsButton( "EnemyBtn0"   ,  12, 400,  50, 1, (int)Atlas.Tex01_e, "btn03", "btn04", "OnClickEnemy"   ),
        new UILayoutBuilder.UIPartsText  ( "EnemyTxt0"   ,  26, 410, 40.5f, 1, Color.white, "Enemy1"        ),
        new UILayoutBuilder.UIPartsButton( "EnemyBtn1"   , 135, 400,  50, 1, (int)Atlas.Tex01_e, "btn03", "btn04", "OnClickEnemy"   ),
        new UILayoutBuilder.UIPartsText  ( "EnemyTxt1"   , 149, 410, 40.5f, 1, Color.white, "Enemy2"        ),
        new UILayoutBuilder.UIPartsButton( "EnemyBtn2"   , 260, 400,  50, 1, (int)Atlas.Tex01_e, "btn03", "btn04", "OnClickEnemy"   ),
        new UILayoutBuilder.UIPartsText  ( "EnemyTxt2"   , 274, 410, 40.5f, 1, Color.white, "Enemy3"        ),
        new UILayoutBuilder.UIPartsButton( "EnemyBtn3"   , 385, 400,  50, 1, (int)Atlas.Tex01_e, "btn03", "btn04", "OnClickEnemy"   ),
        new UILayoutBuilder.UIPartsText  ( "EnemyTxt3"   , 399, 410, 40.5f, 1, Color.white, "Enemy4"        ),
        new UILayoutBuilder.UIPartsButton( "EnemyBtn4"   , 510, 400,  50, 1, (int)Atlas.Tex01_e, "btn03", "btn04", "OnClickEnemy"   ),
        new UILayoutBuilder.UIPartsText  ( "EnemyTxt4"   , 522, 410, 40.5f, 1, Color.white, "Enemy5"        ),

        new UILayoutBuilder.UIPartsText  ( "Enemy0SE"    ,  12, 455, 40.5f, 1, new Color (0.5f,1.0f,1.0f), "without SE" ),
        new UILayoutBuilder.UIPartsText  ( "Enemy1SE"    , 135, 455, 40.5f, 1, new Color (0.5f,1.0f,1.0f), "without SE" ),
        new UILayoutBuilder.UIPartsText  ( "Enemy2SE"    , 260, 455, 40.5f, 1, new Color (0.5f,1.0f,1.0f), "without SE" ),
        new UILayoutBuilder.UIPartsText  ( "Enemy3SE"    , 385, 455, 40.5f, 1, new Color (0.5f,1.0f,1.0f), "without SE" ),
        new UILayoutBuilder.UIPartsText  ( "Enemy4SE"    , 510, 455, 40.5f, 1, new Color (0.5f,1.0f,1.0f), "without SE" ),

        new UILayoutBuilder.UIPartsButton( "PAllBtnP"      , 12, 490, 50, 1, (int)Atlas.Tex01_e, "btn03", "btn04", "OnClickPlayerAll" ),
        new UILayoutBuilder.UIPartsText  ( "PAllTxtP"      ,  14, 500, 40.5f, 1, Color.white, "Player All" ),
        new UILayoutBuilder.UIPartsButton( "EAllBtnE"      , 135, 490, 50, 1, (int)Atlas.Tex01_e, "btn03", "btn04", "OnClickEnemyAll" ),
        new UILayoutBuilder.UIPartsText  ( "EAllTxtE"      , 135, 500, 40.5f, 1, Color.white, "Enemy All" ),
        new UILayoutBuilder.UIPartsButton( "CAllBtnE"      , 260, 490, 50, 1, (int)Atlas.Tex01_e, "btn03", "btn04", "OnClickCharAll" ),
        new UILayoutBuilder.UIPartsText  ( "CAllTxtE"      , 270, 500, 40.5f, 1, Color.white, "Char All" ),

        //Back Btn
        new UILayoutBuilder.UIPartsButton( "BackBtn1"    ,  12, 800, 50, 1, (int)Atlas.Tex01_e, "btn03", "btn04", "OnClickBack"    ),
        new UILayoutBuilder.UIPartsText  ( "BackTxt1"    ,  47, 810, 40.5f, 1, Color.white, "戻る"),

    };

    /// <summary>
    /// Prepares the atlas, UI, SE manager and per-slot state once, before StartScene.
    /// </summary>
    protected override void AwakeScene()
	{
		// Must run before CreateUI, since the builder reads m_tbleAtlas while creating buttons.
		m_tbleAtlas[(int)Atlas.Tex01_e] = SceneBase._resMng.LoadAtlas("DebugTex01");
        //debug
        CreateUI();

        // The SE manager is added to this object, so its lifetime follows the scene object.
        seManager = gameObject.AddComponent<BattleSeManager>();
        // Puts every hero slot, including the extra fifth one, into the "nothing selected" state:
        // ID -1, no effect player, no model.
        for (int i = 0; i < m_nHeroMembers + 1; i++)
        {
            effectPrefabHeroID[i] = -1;
            effectPlayerHero[i] = null;
            m_modelHero[i] = null;
        }
        for (int i = 0; i < m_nEnemyMembers; i++)
        {
            effectPrefabEnemyID[i] = -1;
            effectPlayerEnemy[i] = null;
            m_modelEnemy[i] = null;
        }

        // Clicks are accepted only in this phase.
        phase = Phase.Idle_e;
    }

    /// <summary>
    /// Runs after AwakeScene, so ui already exists when the SE labels are written.
    /// </summary>
    protected override void StartScene()
    {
        parent = getIO<GameObject>();
        // Fills the SE labels once from the current performance; later performance changes do not
        // refresh them.
        setSEStatus();
    }

    /// <summary>
    /// Worked example: a click at Time.time 10.0 sets start 10.0, fire time 0.4 and the pending
    /// flag. At 10.2 the elapsed time is 0.2, so no spawn happens. At 10.4 it is 0.4, so effects
    /// spawn and the flag is set, which blocks further spawns.
    /// </summary>
    protected override void UpdateScene()
    {
        switch (phase)
        {
        case Phase.Idle_e:
            m_fElapsedTime = Time.time - m_fStartTime;
            // Both conditions are needed: the delay lines the effect up with the SE registered at
            // 0.4 s, and the flag prevents a second spawn.
            if (m_fElapsedTime >= m_fFireTime && m_bDrawEffect == false)
            {
                if (m_bEffectPlayerHero == true)
                {
                    for (int i = 0; i < m_nHeroMembers + 1; i++)
                    {
                        // A slot spawns only if it has no live effect, holds a model and has a
                        // positive prefab ID; slots left at -1 by an "all" click are skipped here.
                        if (effectPlayerHero[i] == null && m_modelHero[i] != null && effectPrefabHeroID[i] > 0)
                        {
                            effectPlayerHero[i] = createEffect(EFFECT_PATH, EffectPlayer.pfbInfoTable[effectPrefabHeroID[i]].filename, m_modelHero[i]);
                        }
                    }
                }
                if (m_bEffectPlayerEnemy == true)
                {
                    for (int i = 0; i < m_nEnemyMembers; i++)
                    {
                        if (effectPlayerEnemy[i] == null && m_modelEnemy[i] != null && effectPrefabEnemyID[i] > 0)
                        {
                            effectPlayerEnemy[i] = createEffect(EFFECT_PATH, EffectPlayer.pfbInfoTable[effectPrefabEnemyID[i]].filename, m_modelEnemy[i]);
                        }
                    }
                }
                // Set even when both flags were false, so a click with no valid effect does not
                // keep retrying every frame.
                m_bDrawEffect = true;
            }
            // Runs every frame in Idle_e regardless of the timer, so effects left from an earlier
            // click keep updating until a handler or DestroyScene removes them.
            for (int i = 0; i < m_nHeroMembers + 1; i++)
            {
                if (effectPlayerHero[i] != null)
                {
                    effectPlayerHero[i].UpdateEffect();
                }
            }
            for (int i = 0; i < m_nEnemyMembers; i++)
            {
                if (effectPlayerEnemy[i] != null)
                {
                    effectPlayerEnemy[i].UpdateEffect();
                }
            }
            break;
        }
    }

    /// <summary>
    /// Releases the effect objects through ResourceManager, the same manager that created them,
    /// then destroys the UI root.
    /// </summary>
    protected override void DestroyScene()
    {
        for (int i = 0; i < m_nHeroMembers + 1; i++)
        {
            if (effectPlayerHero[i] != null)
            {
                Singleton<ResourceManager>.GetInstance().DestroyObject(effectPlayerHero[i].gameObject);
                effectPlayerHero[i] = null;
            }
        }
        for (int i = 0; i < m_nEnemyMembers; i++)
        {
            if (effectPlayerEnemy[i] != null)
            {
                Singleton<ResourceManager>.GetInstance().DestroyObject(effectPlayerEnemy[i].gameObject);
                effectPlayerEnemy[i] = null;
            }
        }
        if(ui != null)
        {
            Destroy(ui);
        }
    }

    /// <summary>
    /// Builds the layout under this object and caches per-slot button and text objects for
    /// SetVisibleBtn.
    /// </summary>
    private void CreateUI()
    {
        var builder = new UILayoutBuilder();
        //debug
        ui = builder.buildUILayout(m_debugUIParts , m_tbleAtlas , gameObject);

        // All four arrays have five entries; that equals the hero count plus the extra slot and
        // also the enemy count of five.
        heroBtn = new GameObject[m_nHeroMembers + 1];
        heroTxt = new GameObject[m_nHeroMembers + 1];
        enemyBtn = new GameObject[m_nHeroMembers + 1];
        enemyTxt = new GameObject[m_nHeroMembers + 1];

        // Index i runs 0–4, and the layout defines PlayerBtn, PlayerTxt, EnemyBtn and EnemyTxt for
        // each of those five indices.
        for(int i = 0; i < (m_nHeroMembers + 1); ++i)
        {
            heroBtn[i] = ui.transform.Find("uiOffset/PlayerBtn" + i ).gameObject;
            heroTxt[i] = ui.transform.Find("uiOffset/PlayerTxt" + i ).gameObject;
            enemyBtn[i] = ui.transform.Find("uiOffset/EnemyBtn" + i ).gameObject;
            enemyTxt[i] = ui.transform.Find("uiOffset/EnemyTxt" + i ).gameObject;
        }

        // Every SE label gets a scale of 16 in x and y; there is no Player4SE label, matching the
        // extra slot having none.
        var label = ui.transform.Find("uiOffset/Player0SE").GetComponent<UILabel>();
            label.transform.localScale = new Vector3( 16, 16, 1 );
        label = ui.transform.Find("uiOffset/Player1SE").GetComponent<UILabel>();
            label.transform.localScale = new Vector3( 16, 16, 1 );
        label = ui.transform.Find("uiOffset/Player2SE").GetComponent<UILabel>();
            label.transform.localScale = new Vector3( 16, 16, 1 );
        label = ui.transform.Find("uiOffset/Player3SE").GetComponent<UILabel>();
            label.transform.localScale = new Vector3( 16, 16, 1 );

        label = ui.transform.Find("uiOffset/Enemy0SE").GetComponent<UILabel>();
            label.transform.localScale = new Vector3( 16, 16, 1 );
        label = ui.transform.Find("uiOffset/Enemy1SE").GetComponent<UILabel>();
            label.transform.localScale = new Vector3( 16, 16, 1 );        
        label = ui.transform.Find("uiOffset/Enemy2SE").GetComponent<UILabel>();
            label.transform.localScale = new Vector3( 16, 16, 1 );
        label = ui.transform.Find("uiOffset/Enemy3SE").GetComponent<UILabel>();
            label.transform.localScale = new Vector3( 16, 16, 1 );
        label = ui.transform.Find("uiOffset/Enemy4SE").GetComponent<UILabel>();
            label.transform.localScale = new Vector3( 16, 16, 1 );

    }

    /// <summary>
    /// For each slot, asks the battle object for its model and reads the effect name of the current
    /// performance. An effect ID above 0 leads to an SE lookup by the prefab file name. The slot's
    /// label then reads "with SE" or "without SE". A missing model, a non-positive ID or an SE of
    /// none_e gives "without SE".
    /// </summary>
    private void setSEStatus( )
    {
        MonsterModel         model;
        MonsterModelData     data;
        string               effectName;
        int                  effectID;
        // Only read right after GetSeID assigns it in the same pass, so the value left by an
        // earlier slot never decides a label.
        SoundManager.SEID    eSEID  = SoundManager.SEID.none_e;
        bool                 isSE;
        UILabel              label;
        int                  idx;

        // Runs over the four regular heroes only, so the extra slot is never queried and case 4
        // below is never reached from here.
        for( int i = 0; i < m_nHeroMembers; ++i ) {
            isSE  = false;
            model = battle.GetHeroMonsterModel( i );
            if(model != null)
            {
                data       = model.GetComponent<MonsterModelData>();
                effectName = data.performance[ (int) ePerformance ].effectName;

                effectID   = EffectPlayer.GetEffectID( effectName );
                if( effectID > 0 ) {
                    eSEID = EffectPlayer.GetSeID( EffectPlayer.pfbInfoTable[effectID].filename );
                    if( eSEID != SoundManager.SEID.none_e ){
                        isSE   = true;
                    }
                }
            }

            idx = i;
            switch( idx ){
            case 0:
                label = ui.transform.Find("uiOffset/Player0SE").GetComponent<UILabel>();
                label.text  = ( isSE == true ) ? "with SE" : "without SE";
                break;
            case 1:    
                label = ui.transform.Find("uiOffset/Player1SE").GetComponent<UILabel>();
                label.text  = ( isSE == true ) ? "with SE" : "without SE";
                break;
            case 2:
                label = ui.transform.Find("uiOffset/Player2SE").GetComponent<UILabel>();
                label.text  = ( isSE == true ) ? "with SE" : "without SE";
                break;
            case 3:
                label = ui.transform.Find("uiOffset/Player3SE").GetComponent<UILabel>();
                label.text  = ( isSE == true ) ? "with SE" : "without SE";
                break;
            // Deliberately empty: there is no SE label for the extra hero slot.
            case 4:
                break;
            // Log text says an unknown player index was found.
            default:
                Debug.Log( "不明なプレーヤーインデックス( " + idx + " )を検出しました。" );
                break;
            }
        }

        // Covers all five enemies; each has its own SE label, so case 4 writes Enemy4SE.
        for( int i = 0; i < m_nEnemyMembers; ++i ) {
            isSE  = false;
            model = battle.GetEnemyMonsterModel( i );
            if(model != null)
            {
                data       = model.GetComponent<MonsterModelData>();
                effectName = data.performance[ (int) ePerformance ].effectName;

                effectID   = EffectPlayer.GetEffectID( effectName );
                if( effectID > 0 ) {
                    eSEID = EffectPlayer.GetSeID( EffectPlayer.pfbInfoTable[effectID].filename );
                    if( eSEID != SoundManager.SEID.none_e ){
                        isSE   = true;
                    }
                }
            }
            idx = i;
            switch( idx ){
            case 0:
                label = ui.transform.Find("uiOffset/Enemy0SE").GetComponent<UILabel>();
                label.text  = ( isSE == true ) ? "with SE" : "without SE";
                break;
            case 1:    
                label = ui.transform.Find("uiOffset/Enemy1SE").GetComponent<UILabel>();
                label.text  = ( isSE == true ) ? "with SE" : "without SE";
                break;
            case 2:
                label = ui.transform.Find("uiOffset/Enemy2SE").GetComponent<UILabel>();
                label.text  = ( isSE == true ) ? "with SE" : "without SE";
                break;
            case 3:
                label = ui.transform.Find("uiOffset/Enemy3SE").GetComponent<UILabel>();
                label.text  = ( isSE == true ) ? "with SE" : "without SE";
                break;
            case 4:
                label = ui.transform.Find("uiOffset/Enemy4SE").GetComponent<UILabel>();
                label.text  = ( isSE == true ) ? "with SE" : "without SE";
                break;
            default:
                Debug.Log( "不明なプレーヤーインデックス( " + idx + " )を検出しました。" );
                break;
            }
        }

    }

    /// <summary>
    /// A 0 in hero or enemy hides that slot's button, text and SE label; any other value shows
    /// them. Example: hero {1,1,0,0,1} hides slots 2 and 3 and shows the Friend slot. hero needs at
    /// least five entries (the extra slot is read directly below), and neither array may have more
    /// than five, the size of the cached arrays.
    /// </summary>
    public void SetVisibleBtn(int[] hero, int[] enemy)
    {
        UILabel[] label = new UILabel[5];
        label[0] = ui.transform.Find("uiOffset/Player0SE").GetComponent<UILabel>();
        label[1] = ui.transform.Find("uiOffset/Player1SE").GetComponent<UILabel>();
        label[2] = ui.transform.Find("uiOffset/Player2SE").GetComponent<UILabel>();
        label[3] = ui.transform.Find("uiOffset/Player3SE").GetComponent<UILabel>();
        // Null because the extra hero slot has no SE label; the null checks below skip it.
        label[4] = null; 
        for(int i = 0; i < hero.Length; ++i)
        {
            if(hero[i] == 0)
            {
                VersionUtility.SetActive(heroBtn[i], false);
                VersionUtility.SetActive(heroTxt[i], false);
                if(label[i] != null)
                {
                    VersionUtility.SetActive(label[i].gameObject, false);
                }
            }
            else
            {
                VersionUtility.SetActive(heroBtn[i], true);
                VersionUtility.SetActive(heroTxt[i], true);
                if(label[i] != null)
                {
                    VersionUtility.SetActive(label[i].gameObject, true);
                }
            }
        }
        // Reads the extra slot directly; this only hides, so with five entries it repeats what the
        // loop already did.
        if(hero[m_nHeroMembers] == 0)
        {
            VersionUtility.SetActive(heroBtn[m_nHeroMembers], false);
            VersionUtility.SetActive(heroTxt[m_nHeroMembers], false);
            if(label[m_nHeroMembers] != null)
            {
                VersionUtility.SetActive(label[m_nHeroMembers].gameObject, false);
            }
        }
        // The label array is reused for the enemy rows, where all five slots have an SE label.
        label[0] = ui.transform.Find("uiOffset/Enemy0SE").GetComponent<UILabel>();
        label[1] = ui.transform.Find("uiOffset/Enemy1SE").GetComponent<UILabel>();
        label[2] = ui.transform.Find("uiOffset/Enemy2SE").GetComponent<UILabel>();
        label[3] = ui.transform.Find("uiOffset/Enemy3SE").GetComponent<UILabel>();
        label[4] = ui.transform.Find("uiOffset/Enemy4SE").GetComponent<UILabel>();
        for(int i = 0; i < enemy.Length; ++i)
        {
            if(enemy[i] == 0)
            {
                VersionUtility.SetActive(enemyBtn[i], false);
                VersionUtility.SetActive(enemyTxt[i], false);
                if(label[i] != null)
                {
                    VersionUtility.SetActive(label[i].gameObject, false);
                }
            }
            else
            {
                VersionUtility.SetActive(enemyBtn[i], true);
                VersionUtility.SetActive(enemyTxt[i], true);
                if(label[i] != null)
                {
                    VersionUtility.SetActive(label[i].gameObject, true);
                }
            }
        }
    }

    /// <summary>
    /// Returns the screen to Idle_e so clicks are accepted again.
    /// </summary>
    public override void TestEnd()
    {
        phase = Phase.Idle_e;
    }

    /// <summary>
    /// Plays the current performance on one hero. "PlayerBtn3" loses its 9-character prefix and
    /// parses to 3. All hero effects and models are cleared first, so only the clicked hero is
    /// armed for the next spawn.
    /// </summary>
    private void OnClickPlayer(GameObject obj)
    {
        if (phase != Phase.Idle_e)
        {
            return;
        }

        int index = 0;
        index = int.Parse(obj.name.Substring("PlayerBtn".Length));
                
        for (int i = 0; i < m_nHeroMembers + 1; i++)
        {
            if (effectPlayerHero[i] != null)
            {
                Singleton<ResourceManager>.GetInstance().DestroyObject(effectPlayerHero[i].gameObject);
                effectPlayerHero[i] = null;
            }
            effectPrefabHeroID[index] = -1;
        }
        // Clearing every model slot keeps UpdateScene from spawning effects for heroes chosen by
        // earlier clicks.
        for (int i = 0; i < m_nHeroMembers + 1; i++)
        {
            m_modelHero[i] = null;
        }

        // This handler assumes the clicked slot has a model; the next line calls into it without a
        // null check.
        MonsterModel model = battle.GetHeroMonsterModel(index);

        model.StopAnimation();
        // Each supported performance plays the Intro animation; an unknown value logs an error and
        // calls Debug.Break, which pauses play in the Unity editor.
        switch (ePerformance)
        {
        case MonsterModelData.Performance.Attack1_e:
            model.PlayAnimation((int)MonsterModel.AnimeID.Intro);
            break;
        case MonsterModelData.Performance.Attack2_e:
            model.PlayAnimation((int)MonsterModel.AnimeID.Intro);
            break;
        case MonsterModelData.Performance.Sub1_e:
            model.PlayAnimation((int)MonsterModel.AnimeID.Intro);
            break;
        default:
            Debug.LogError("不明な Performance( " + ePerformance + " )を検出しました。");
            Debug.Break();
            break;
        }
        m_modelHero[index] = model;

        MonsterModelData data = model.GetComponent<MonsterModelData>();
        string effectName = data.performance[(int)ePerformance].effectName;
        int effectID = EffectPlayer.GetEffectID(effectName);
        // An ID of 0 is stored as -1, so both count as "no effect", and every later check tests
        // for a value above 0.
        effectPrefabHeroID[index] = (effectID == 0) ? -1 : effectID;

        m_bEffectPlayerHero = (effectPrefabHeroID[index] > 0) ? true : false;
        // Cleared so the coming spawn creates no enemy effects; enemy effects that already exist
        // are not removed and keep updating.
        m_bEffectPlayerEnemy = false;

        SoundManager.SEID seId = SoundManager.SEID.none_e;
        if (effectPrefabHeroID[index] > 0)
        {
            seId = EffectPlayer.GetSeID(EffectPlayer.pfbInfoTable[effectPrefabHeroID[index]].filename);
        }

        if (seId != SoundManager.SEID.none_e)
        {
            // The SE delay is the same 0.4 s as the effect fire time plus the SE's own timing from
            // seManager; 0 and the slot index are passed through unchanged.
            seManager.Regist(seId, 0.4f + seManager.GetTiming(seId), 0, index);
        }
        // With m_fStartTime below, this arms the one-shot spawn in UpdateScene 0.4 s after the
        // click.
        m_fFireTime = 0.4f;

        m_bDrawEffect = false;
        m_fStartTime = Time.time;

    }



    /// <summary>
    /// Enemy version of OnClickPlayer: "EnemyBtn2" parses to 2. Every enemy effect, prefab ID and
    /// model is cleared before the clicked enemy is set up.
    /// </summary>
    private void OnClickEnemy(GameObject obj)
    {
        if (phase != Phase.Idle_e)
        {
            return;
        }

        int index = 0;
        index = int.Parse(obj.name.Substring("EnemyBtn".Length));

        for (int i = 0; i < m_nEnemyMembers; i++)
        {
            if (effectPlayerEnemy[i] != null)
            {
                Singleton<ResourceManager>.GetInstance().DestroyObject(effectPlayerEnemy[i].gameObject);
                effectPlayerEnemy[i] = null;
            }
            effectPrefabEnemyID[i] = -1;
        }
        for (int i = 0; i < m_nEnemyMembers; i++)
        {
            m_modelEnemy[i] = null;
        }

        // Assumes a model exists for the clicked enemy slot, as in the hero handler.
        MonsterModel model = battle.GetEnemyMonsterModel(index);

        model.StopAnimation();
        switch (ePerformance)
        {
        case MonsterModelData.Performance.Attack1_e:
            model.PlayAnimation((int)MonsterModel.AnimeID.Intro);
            break;
        case MonsterModelData.Performance.Attack2_e:
            model.PlayAnimation((int)MonsterModel.AnimeID.Intro);
            break;
        case MonsterModelData.Performance.Sub1_e:
            model.PlayAnimation((int)MonsterModel.AnimeID.Intro);
            break;
        default:
            Debug.LogError("不明な Performance( " + ePerformance + " )を検出しました。");
            Debug.Break();
            break;
        }
        m_modelEnemy[index] = model;

        MonsterModelData data = model.GetComponent<MonsterModelData>();
        string effectName = data.performance[(int)ePerformance].effectName;
        int effectID = EffectPlayer.GetEffectID(effectName);
        // 0 is again turned into -1 so that UpdateScene and the SE lookup below treat it as "no
        // effect".
        effectPrefabEnemyID[index] = (effectID == 0) ? -1 : effectID;

        m_bEffectPlayerHero = false;
        // Hero spawning is turned off for this click; existing hero effects stay alive and keep
        // updating.
        m_bEffectPlayerEnemy = (effectPrefabEnemyID[index] > 0) ? true : false;
        
        SoundManager.SEID seId = SoundManager.SEID.none_e;
        if (effectPrefabEnemyID[index] > 0)
        {
            seId = EffectPlayer.GetSeID(EffectPlayer.pfbInfoTable[effectPrefabEnemyID[index]].filename);
        }

        if (seId != SoundManager.SEID.none_e)
        {
            // Same delay rule as for heroes: 0.4 s plus the SE's own timing.
            seManager.Regist(seId, 0.4f + seManager.GetTiming(seId), 0, index);
        }
        m_fFireTime = 0.4f;

        m_bDrawEffect = false;
        m_fStartTime = Time.time;
    }
    

    /// <summary>
    /// Plays the current performance on all five hero slots at once. Slots without a model are
    /// cleared rather than skipped, so a stale model from an earlier click cannot get an effect.
    /// Enemy spawning is disabled for this round.
    /// </summary>
    private void OnClickPlayerAll(GameObject obj)
    {
        if (phase != Phase.Idle_e)
        {
            return;
        }

        // Both flags start false so the OR inside the loop reflects only this click.
        m_bEffectPlayerHero = false;
        m_bEffectPlayerEnemy = false;

        // Old hero effects are destroyed per slot before that slot is set up again.
        for (int index = 0; index < m_nHeroMembers + 1; index++)
        {
            if (effectPlayerHero[index] != null)
            {
                Singleton<ResourceManager>.GetInstance().DestroyObject(effectPlayerHero[index].gameObject);
                effectPlayerHero[index] = null;
            }

            // Unlike the single-slot handler, a null model is allowed here and handled in the else
            // branch.
            MonsterModel model = battle.GetHeroMonsterModel(index);

            if (model != null)
            {
                model.StopAnimation();
                switch (ePerformance)
                {
                case MonsterModelData.Performance.Attack1_e:
                    model.PlayAnimation((int)MonsterModel.AnimeID.Intro);
                    break;
                case MonsterModelData.Performance.Attack2_e:
                    model.PlayAnimation((int)MonsterModel.AnimeID.Intro);
                    break;
                case MonsterModelData.Performance.Sub1_e:
                    model.PlayAnimation((int)MonsterModel.AnimeID.Intro);
                    break;
                default:
                    Debug.LogError("不明な Performance( " + ePerformance + " )を検出しました。");
                    Debug.Break();
                    break;
                }
                m_modelHero[index] = model;

                MonsterModelData data = model.GetComponent<MonsterModelData>();
                string effectName = data.performance[(int)ePerformance].effectName;
                int effectID = EffectPlayer.GetEffectID(effectName);
                effectPrefabHeroID[index] = (effectID == 0) ? -1 : effectID;

                // The flags are ORed across the loop, so one fighter with a valid effect is enough
                // for Update to spawn effects. Slots whose ID is -1 still hold a model. Update
                // also checks the ID, so those slots are skipped.
                m_bEffectPlayerHero |= (effectPrefabHeroID[index] > 0) ? true : false;

                // SE
                SoundManager.SEID seId = SoundManager.SEID.none_e;
                // The SE is looked up only for a positive prefab ID.
                if (effectPrefabHeroID[index] > 0)
                {
                    seId = EffectPlayer.GetSeID(EffectPlayer.pfbInfoTable[effectPrefabHeroID[index]].filename);
                }

                if (seId != SoundManager.SEID.none_e)
                {
                    // Each hero with an SE gets its own registration with its slot index; all
                    // share the 0.4 s base delay.
                    seManager.Regist(seId, 0.4f + seManager.GetTiming(seId), 0, index);
                }
            }
            else
            {
                // A slot without a model is cleared, so UpdateScene skips it.
                m_modelHero[index] = null;
            }
        }

        // One shared timer for the whole group, so every effect in the group spawns in the same
        // frame.
        m_fFireTime = 0.4f;

        m_bDrawEffect = false;
        m_fStartTime = Time.time;

    }

    /// <summary>
    /// Enemy version of OnClickPlayerAll over the five enemy slots; hero spawning is turned off for
    /// this round.
    /// </summary>
    private void OnClickEnemyAll(GameObject obj)
    {
        if (phase != Phase.Idle_e)
        {
            return;
        }

        m_bEffectPlayerHero = false;
        m_bEffectPlayerEnemy = false;

        for (int index = 0; index < m_nEnemyMembers; index++)
        {
            if (effectPlayerEnemy[index] != null)
            {
                Singleton<ResourceManager>.GetInstance().DestroyObject(effectPlayerEnemy[index].gameObject);
                effectPlayerEnemy[index] = null;
            }

            MonsterModel model = battle.GetEnemyMonsterModel(index);

            if (model != null)
            {
                model.StopAnimation();
                switch (ePerformance)
                {
                case MonsterModelData.Performance.Attack1_e:
                    model.PlayAnimation((int)MonsterModel.AnimeID.Intro);
                    break;
                case MonsterModelData.Performance.Attack2_e:
                    model.PlayAnimation((int)MonsterModel.AnimeID.Intro);
                    break;
                case MonsterModelData.Performance.Sub1_e:
                    model.PlayAnimation((int)MonsterModel.AnimeID.Intro);
                    break;
                default:
                    Debug.LogError("不明な Performance( " + ePerformance + " )を検出しました。");
                    Debug.Break();
                    break;
                }
                m_modelEnemy[index] = model;

                MonsterModelData data = model.GetComponent<MonsterModelData>();
                string effectName = data.performance[(int)ePerformance].effectName;
                int effectID = EffectPlayer.GetEffectID(effectName);
                effectPrefabEnemyID[index] = (effectID == 0) ? -1 : effectID;

                // ORed across the loop, so one enemy with a valid effect is enough to enable the
                // enemy spawn.
                m_bEffectPlayerEnemy |= (effectPrefabEnemyID[index] > 0) ? true : false;

                // SE
                SoundManager.SEID seId = SoundManager.SEID.none_e;
                if (effectPrefabEnemyID[index] > 0)
                {
                    seId = EffectPlayer.GetSeID(EffectPlayer.pfbInfoTable[effectPrefabEnemyID[index]].filename);
                }

                if (seId != SoundManager.SEID.none_e)
                {
                    seManager.Regist(seId, 0.4f + seManager.GetTiming(seId), 0, index);
                }
            }
            else
            {
                // Cleared so a model from an earlier click cannot be used.
                m_modelEnemy[index] = null;
            }
        }

        m_fFireTime = 0.4f;

        m_bDrawEffect = false;
        m_fStartTime = Time.time;

    }

    /// <summary>
    /// Does the work of OnClickPlayerAll and OnClickEnemyAll in one click, so both flags may end up
    /// true and heroes and enemies spawn in the same frame.
    /// </summary>
    private void OnClickCharAll(GameObject obj)
    {
        if (phase != Phase.Idle_e)
        {
            return;
        }

        m_bEffectPlayerHero = false;
        m_bEffectPlayerEnemy = false;

        // The hero pass covers all five slots, including the extra one.
        for (int index = 0; index < m_nHeroMembers + 1; index++)
        {
            if (effectPlayerHero[index] != null)
            {
                Singleton<ResourceManager>.GetInstance().DestroyObject(effectPlayerHero[index].gameObject);
                effectPlayerHero[index] = null;
            }

            MonsterModel model = battle.GetHeroMonsterModel(index);

            if (model != null)
            {
                model.StopAnimation();
                switch (ePerformance)
                {
                case MonsterModelData.Performance.Attack1_e:
                    model.PlayAnimation((int)MonsterModel.AnimeID.Intro);
                    break;
                case MonsterModelData.Performance.Attack2_e:
                    model.PlayAnimation((int)MonsterModel.AnimeID.Intro);
                    break;
                case MonsterModelData.Performance.Sub1_e:
                    model.PlayAnimation((int)MonsterModel.AnimeID.Intro);
                    break;
                default:
                    Debug.LogError("不明な Performance( " + ePerformance + " )を検出しました。");
                    Debug.Break();
                    break;
                }
                m_modelHero[index] = model;

                MonsterModelData data = model.GetComponent<MonsterModelData>();
                string effectName = data.performance[(int)ePerformance].effectName;
                int effectID = EffectPlayer.GetEffectID(effectName);
                effectPrefabHeroID[index] = (effectID == 0) ? -1 : effectID;

                m_bEffectPlayerHero |= (effectPrefabHeroID[index] > 0) ? true : false;

                // SE
                SoundManager.SEID seId = SoundManager.SEID.none_e;
                if (effectPrefabHeroID[index] > 0)
                {
                    seId = EffectPlayer.GetSeID(EffectPlayer.pfbInfoTable[effectPrefabHeroID[index]].filename);
                }

                if (seId != SoundManager.SEID.none_e)
                {
                    seManager.Regist(seId, 0.4f + seManager.GetTiming(seId), 0, index);
                }
            }
            else
            {
                m_modelHero[index] = null;
            }
        }
        
        // The enemy pass runs after the hero pass; both share the timer set at the end.
        for (int index = 0; index < m_nEnemyMembers; index++)
        {
            if (effectPlayerEnemy[index] != null)
            {
                Singleton<ResourceManager>.GetInstance().DestroyObject(effectPlayerEnemy[index].gameObject);
                effectPlayerEnemy[index] = null;
            }

            MonsterModel model = battle.GetEnemyMonsterModel(index);

            if (model != null)
            {
                model.StopAnimation();
                switch (ePerformance)
                {
                case MonsterModelData.Performance.Attack1_e:
                    model.PlayAnimation((int)MonsterModel.AnimeID.Intro);
                    break;
                case MonsterModelData.Performance.Attack2_e:
                    model.PlayAnimation((int)MonsterModel.AnimeID.Intro);
                    break;
                case MonsterModelData.Performance.Sub1_e:
                    model.PlayAnimation((int)MonsterModel.AnimeID.Intro);
                    break;
                default:
                    Debug.LogError("不明な Performance( " + ePerformance + " )を検出しました。");
                    Debug.Break();
                    break;
                }
                m_modelEnemy[index] = model;

                MonsterModelData data = model.GetComponent<MonsterModelData>();
                string effectName = data.performance[(int)ePerformance].effectName;
                int effectID = EffectPlayer.GetEffectID(effectName);
                effectPrefabEnemyID[index] = (effectID == 0) ? -1 : effectID;

                m_bEffectPlayerEnemy |= (effectPrefabEnemyID[index] > 0) ? true : false;

                // SE
                SoundManager.SEID seId = SoundManager.SEID.none_e;
                if (effectPrefabEnemyID[index] > 0)
                {
                    seId = EffectPlayer.GetSeID(EffectPlayer.pfbInfoTable[effectPrefabEnemyID[index]].filename);
                }

                if (seId != SoundManager.SEID.none_e)
                {
                    seManager.Regist(seId, 0.4f + seManager.GetTiming(seId), 0, index);
                }
            }
            else
            {
                m_modelEnemy[index] = null;
            }
        }

        // A single start time for both groups; the SE registrations in both passes use the same
        // 0.4 s base.
        m_fFireTime = 0.4f;

        m_bDrawEffect = false;
        m_fStartTime = Time.time;

    }

    /// <summary>
    /// Changing the performance affects only later clicks; labels written by setSEStatus are not
    /// recalculated.
    /// </summary>
    private void OnClickAttack1()
    {
        ePerformance = MonsterModelData.Performance.Attack1_e;
        setPerformanceButtonColor();
    }

    private void OnClickAttack2()
    {
        ePerformance = MonsterModelData.Performance.Attack2_e;
        setPerformanceButtonColor();
    }

    private void OnClickSub()
    {
        ePerformance = MonsterModelData.Performance.Sub1_e;
        setPerformanceButtonColor();
    }

    /// <summary>
    /// Ignored outside Idle_e; otherwise asks the object from getIO to run BackSelectMonster via
    /// SendMessage.
    /// </summary>
    private void OnClickBack()
    {
        if (phase != Phase.Idle_e)
        {
            return;
        }
        parent.SendMessage("BackSelectMonster");
    }

    /// <summary>
    /// Any dialog button returns the screen to Idle_e; key and buttonIdx are not used.
    /// </summary>
    protected void DialogOnClick(DialogBoxBase instance, string key, int buttonIdx)
    {
        phase = Phase.Idle_e;
    }

    /// <summary>
    /// Creates an effect prefab through ResourceManager, moves it to layer 9 and deactivates it
    /// before Init. It then computes a per-model offset and rotation and positions and plays it via
    /// particlePlay. The offset is scaled by MonsterScale: a correction of (0.2, 1, 0) at scale 2
    /// gives (0.4, 2, 0). For an enemy, x is negated to (-0.4, 2, 0) and the y and z rotation
    /// angles flip sign, mirroring the effect for the opposing side.
    /// </summary>
    protected EffectPlayer createEffect(string path, string effectName, MonsterModel model)
    {
        GameObject parent = Singleton<ResourceManager>.GetInstance().CreateObject(path, effectName);

        sceneSetLayer(parent, 9);

        // 非表示にする（勝手に Awake などされら困る）
        VersionUtility.SetActive(parent, false);

        // コンポーネントを取得
        EffectPlayer ep = parent.GetComponent<EffectPlayer>();

        // 初期化
        ep.Init();

        // パーティクルを再生（位置補正込み）
        Vector3 pos = ep.GetCorrectionPosition(model.ID, model.SkelID) * model.MonsterScale;
        // The rotation correction is not scaled; only the position is.
        Vector3 angle = ep.GetCorrectionRotation(model.ID, model.SkelID);
        if (model.Group == MonsterModelData.PartyGroup.Enemy_e)
        {
            pos.x = -pos.x;
            angle.y = - angle.y;
            angle.z = - angle.z;
        }

        // The bool result is ignored, so the effect player is returned and stored even when
        // particlePlay matched no case.
        particlePlay(ep, model, pos, angle);

        return ep;
    }

    /// <summary>
    /// Returns true after starting the effect and false when the effect has no cling setting and
    /// its type matches none of the cases. A cling effect is switched to the cling state for the
    /// model, repositioned and played, and the type switch is skipped.
    /// </summary>
    public bool particlePlay(EffectPlayer ep, MonsterModel model, Vector3 pos, Vector3 angle)
    {
        // Logs the effect name and its cling setting for this model before the branch uses it.
        Debug.Log(ep.name + " : " + ep.IsClingFlg(model.ID, model.SkelID));
        if (ep.IsClingFlg(model.ID, model.SkelID))
        {
            ep.Stop();
            ep.ChangeCling(EffectPlayer.State.Cling_e, model, model.ID, model.SkelID);
            ep.ClingReposition();
            ep.Play();
            return true;
        }
        // 位置タイプを取得
        EffectPlayer.Type type = ep.GetType(model.ID, model.SkelID);
        switch (type)
        {
            case EffectPlayer.Type.Root_e:
            case EffectPlayer.Type.Center_e:
            case EffectPlayer.Type.Hip_e:
            case EffectPlayer.Type.Breast_e:
            // Body-relative types: the effect is turned to face the model's forward direction and
            // placed at the body position for that type, then shifted by pos and rotated by angle.
            case EffectPlayer.Type.Hand_R_e:
                // 停止
                ep.Stop();

                // 回転
                ep.SetRotate(Quaternion.LookRotation(model.GetForward()));

                // 位置を再設定
                ep.SetPosition(model.GetPositionByType(type));

                // 移動
                ep.Translate(pos);
                // The offset and rotation are applied after the base position is set, so they act
                // on top of the body position rather than being overwritten by it.
                ep.Rotate(angle);

                // 再生
                ep.Play();
                return true;

            // World type ignores the model's position and facing; only the correction offset and
            // rotation are applied before playing.
            case EffectPlayer.Type.World:
                ep.Stop();

                ep.Translate(pos);
                ep.Rotate(angle);

                ep.Play();
                return true;
        }

        // Any other type leaves the effect stopped.
        return false;
    }
    
    /// <summary>
    /// Marks the current performance by colouring its label red and the other two white. It expects
    /// labels named Attack1Txt, Attack2Txt and SubTxt under uiOffset.
    /// </summary>
    private void setPerformanceButtonColor()
    {
        var attack1 = ui.transform.Find("uiOffset/Attack1Txt").GetComponent<UILabel>();
        var attack2 = ui.transform.Find("uiOffset/Attack2Txt").GetComponent<UILabel>();
        var sub1    = ui.transform.Find("uiOffset/SubTxt").GetComponent<UILabel>();

        // A performance outside these three leaves all colours unchanged.
        switch (ePerformance)
        {
        case MonsterModelData.Performance.Attack1_e:
            attack1.color = Color.red;
            attack2.color = Color.white;
            sub1.color    = Color.white;
            break;
        case MonsterModelData.Performance.Attack2_e:
            attack1.color = Color.white;
            attack2.color = Color.red;
            sub1.color    = Color.white;
            break;
        case MonsterModelData.Performance.Sub1_e:
            attack1.color = Color.white;
            attack2.color = Color.white;
            sub1.color    = Color.red;
            break;
        }
    }
}
