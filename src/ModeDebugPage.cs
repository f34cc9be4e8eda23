/*
 * Top debug scene. It loads its atlas, builds an exit button, and hosts one debug sub-scene at a
 * time chosen through ChangePhase. When any sub-scene other than the menu ends, phase returns to
 * Load_e and the menu opens again. The exit button fades the scene out and then switches to
 * ModeQuest.
 */
using UnityEngine;

using static ObneRix.Event.Raid;
using ObneRix.Event;

/*シーンクラス*/
public class ModeDebugPage : SceneBase {
  public class Param
  {
    public GameObject parent = null;
  };

  private enum Atlas : int {
    Tex01_e,
    Max_e
  }

  /// <summary>
  /// Indexed by the Atlas enum and handed to UILayoutBuilder.
  /// </summary>
  private UIAtlas[] m_tbleAtlas = new UIAtlas[ (int)Atlas.Max_e ];

  public enum Phase : int {
    Stop_e,
    Load_e,
    FadeIn_e,
    Menu_e,
	DebugTest_e,
    FadeOut_e,
	Exit_e
  }
  public enum Page : int {
    Menu_e,
    SkillPage_e,
    ResourceTest2Page_e,
	RaidbossEncounter_e,
  }
  private Phase phase;
  private SceneBase subScene;
  
  private GameObject ui;

  /// <summary>
  /// "OnClickExit" binds the button to the method of that name.
  /// </summary>
  private static readonly UILayoutBuilder.UIPartsItem[] m_debugUIParts =
  {
    new UILayoutBuilder.UIPartsButton( "ExitBtn", 510f, 870f, 1f, AlignX.Left, AlignY.Top, "btn03", "btn04", "OnClickExit" ),
    new UILayoutBuilder.UIPartsText( "ExitText", 545f, 880f, 0.5f, AlignX.Left, Color.red, "終了" ),

  };
  
  protected override void AwakeScene()
  {
    // あらかじめUIのテクスチャをロードしておく
    m_tbleAtlas[(int)Atlas.Tex01_e] = _resMng.LoadAtlas( "DebugTex01" );
    
    // UIを生成
    CreateUI();

    phase = Phase.Load_e;

  }

  protected override void DestroyScene()
  {
    // どんな理由であれ、UIを破棄
    if( ui != null )
    {
      Destroy(ui);
    }
  }

  protected override void StartScene() { }
  
  protected override void UpdateScene() {
    switch(phase) {
    // Load_e opens the menu right away, so it is also how ended sub-scenes return to the menu.
    case Phase.Load_e:
  
      ChangePhase(Page.Menu_e);
  
      break;
    case Phase.FadeOut_e:
      if( sceneIsFadeEnd()){
        phase = Phase.Exit_e;
      }
      
      break;
    // Removes the current sub-scene before switching to ModeQuest with the home menu.
    case Phase.Exit_e:
      if( subScene != null ) {
        removeSubScene( subScene );
      }

      // クエスト(さんすう)シーンへ遷移する
      ModeQuest.SceneArgument args = new ModeQuest.SceneArgument();
      args.awakeMenu = ModeQuest.MenuId.Home_e;	// 遷移時の初期メニューをフィールドメインメニューに設定
      args.menuParam = null;


      sceneChange("ModeQuest", true, args);
      
      break;
    }
  }

  /*ボタン作るよ*/
  private void CreateUI()
  {
    UILayoutBuilder uilb = new UILayoutBuilder();
    ui = uilb.buildUILayout( m_debugUIParts, m_tbleAtlas, gameObject );
  }


  /// <summary>
  /// The current sub-scene is removed first, so only one runs at a time.
  /// </summary>
  public void ChangePhase(Page p) {
    if( subScene != null ) {
      removeSubScene( subScene );
    }
    
  
    switch(p) {
    case Page.Menu_e:
      {
      	Param param = new Param();
      	param.parent = this.gameObject;
        subScene = this.entrySubScene<DebugMenu>(param);
      }
      phase = Phase.Menu_e;
      break;
    case Page.SkillPage_e:
      {
      	Param param = new Param();
      	param.parent = this.gameObject;
      	subScene = this.entrySubScene<DebugSkill>(param);
      }
      phase = Phase.DebugTest_e;
      break;
    case Page.ResourceTest2Page_e:
      {
      	Param param = new Param();
      	param.parent = this.gameObject;
      	subScene = this.entrySubScene<DebugResourceTest2>(param);
      }
      phase = Phase.DebugTest_e;
      break;

      //レイドボスの出現デモ確認用
      case Page.RaidbossEncounter_e:
		{
			//ダミーのレイド情報を作成する
			uint	userPoint	= 123456789;
			// Dummy data: the two reward thresholds are 50000 below and 7777 above the user point,
			// that is 123406789 and 123464566.
			CheckRaidEventInfo	checkRaidEventInfo	= new CheckRaidEventInfo
			{
				eventType				= 1,
				point					= 123456,
				bonusPoint				= 789,
				totalPoint				= (int)userPoint,
				scoreRewardInfoNum		= 2,
				scoreRewardInfoList		= new RewardInfo[]
				{
					new RewardInfo(){needPoint = userPoint - 50000}
					,new RewardInfo(){needPoint = userPoint + 7777}
				}
			};

			//UI用にGUIのオブジェクトを渡しておいて
			DebugRaidBossEncounter.Param	param	= new DebugRaidBossEncounter.Param( checkRaidEventInfo, _nguiTop.transform);
			//デバッグシーンへ遷移
			subScene	= entrySubScene< DebugRaidBossEncounter>( param);
		}
		phase = Phase.DebugTest_e;
		break;
    }
  }

  //*******************
  // ボタンのイベントリスナ
  //*******************
  private void OnClickExit(GameObject item)
  {
      sceneSetFadeOut( 1.0f );
      phase = Phase.FadeOut_e;
  }

  /// <summary>
  /// An ending DebugMenu leaves phase unchanged. Any other sub-scene sets Load_e, which reopens the
  /// menu.
  /// </summary>
  protected override void EndSubSceneNotify( SceneBase endScene, SceneBase.EndResult result )
  {
    System.Type t = endScene.GetType();
    if( t != typeof ( DebugMenu ) ) {
      phase = Phase.Load_e;
    }
  }
};
