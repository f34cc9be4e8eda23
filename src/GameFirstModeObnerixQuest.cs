/*
 * Runs the tutorial quest by using GameFirstBattle as the battle scene and stepping a per-frame
 * turn state machine. The flow is: load data and team, wait for the battle to initialise, play an
 * optional start scenario, count down, fight, move between stages with boss handling, then fade
 * out to ModeQuest. A second switch on battle.State each frame detects enemy defeat, hero death,
 * revival and victory. Every scenario passes through ScenarioText_e, whose end calls EndScenario,
 * which then jumps to ScenarioNextTurn; that field must be set before entering ScenarioText_e.
 */
using UnityEngine;

public class GameFirstModeObnerixQuest : ModeObnerixQuest
{
	/// <summary>
	/// Of these values, only Battle_e changes behaviour in this class, by adding a camera animation
	/// in EndScenario.
	/// </summary>
	public enum TutorialMode
	{
		None_e,
		Obnerix_e,
		Battle_e,
	}
	
	/// <summary>
	/// Scene input read by StartScene through getIO.
	/// </summary>
	public class Param
	{
		public QuestParam param;
		public TutorialMode mode;
	}
	
	public TutorialMode tutorialMode;
	/// <summary>
	/// Refers to the same object as battle, assigned in EntryBattleScene, and is used to reach the
	/// tutorial-only methods.
	/// </summary>
	protected GameFirstBattle gameFirstBattle;
	
	protected override void StartScene() 
	{
		Param p = getIO<Param>();
		questParam = p.param;
		if (p.mode != TutorialMode.None_e)
		{
			tutorialMode = p.mode;
		}
		else
		{
			tutorialMode = TutorialMode.None_e;
		}
		
		// questParam must be assigned before this line, because battle receives it through
		// QuestParam.
		battle.setQuestParam(this.QuestParam);
		
		Debug.Log("ModeObnerixQuest start");
	}
	
	protected override void UpdateScene(){
		switch(turn)
		{
			case Turn.Load_e:
				SetLoadParam();
				turn = Turn.LoadingData;
				
				break;
				
			case Turn.LoadingData:
				// Loads the enemy data for the first stage, index 0.
				tmpData = GetQuestMonsterData();
					
				LoadTeam();
				
				battle.SetQuestData(tmpData,0);
				// LoadTeam fills mainHero, so it must run before the heroes are handed to the
				// battle.
				gameFirstBattle.SetHeroDataGameFirst(mainHero);
				StartCoroutine(battle.LoadBattle(obnerixAtlas,questParam.StartStage.BgId));
				
				// With the debug manager enabled, the whole tutorial is skipped straight to
				// TutorialExit_e once loading has started.
				if(SceneBase._config.EnableDebugManager)
				{
					turn = Turn.TutorialExit_e;
				}
				else
				{
					turn = Turn.LoadWait_e;
				}	
				
				break;
				
			case Turn.LoadWait_e:
				// Polls every frame until the battle is initialised, then picks event or normal
				// battle music.
				if(battle.IsInit == true)
				{
					//BGM
					
					if(questParam.Category != ObneRix.QuestCategory.Event_e)
						SoundManager.PlayBGM(SoundManager.BGMID.BattleNormal_e);
					else
						SoundManager.PlayBGM(SoundManager.BGMID.BattleEvent_e);
					
					battle.PlayCameraAnim( 1 );
					
					battle.ChangeHeroIdle();
					
					//影表示
					battle.ShowHeroShadow();
					
					gameFirstBattle.SetVisibleHeroModel(false);
					
					turn = Turn.QuestStart_e;
					
					//フェード中になってしまったら戦闘処理に移動できないのでフェードは終了させ続ける.
					sceneSetFadeIn(1.0f);
				}
				break;
			
			case Turn.NextStageLoad_e:
				nowStageId = nextStageId;
				// The current stage takes the pending id, and the pending id moves one link along
				// the stage info chain.
				nextStageId = questParam.getStageInfo(nextStageId).NextStageId;
				
				tmpData = GetQuestMonsterData();
				// stageCount is raised before SetQuestData and the LoadNextQuest message, so both
				// see the new stage index.
				stageCount ++;
				battle.SetQuestData(tmpData, stageCount);
				
				battle.SendMessage( "LoadNextQuest" , stageCount );
				
				turn = Turn.NextStageLoadWait_e;
				
				break;
				
			case Turn.NextStageLoadWait_e:
				if(battle.IsInit == true)
				{
					turn = Turn.NextStart_e;
				}
				break;
				
			case Turn.QuestStart_e:
				if(sceneIsFadeEnd() == true)
				{
					battle.ChangeModelsIdle();
					
					//ブロック上下パーセント
					sceneObjObnerixMain.InitBattleTutorial();
					
					gameFirstBattle.SetVisibleHeroModel(false);
					gameFirstBattle.HideEnemyModel();
					
					// Without a start scenario, the countdown and leader skill announcement begin
					// at once. With one, the screen goes black and the scenario plays; EndScenario
					// starts the countdown afterwards for QuestStartWait_e.
					if(!IsScenarioData(questParam.QuestId
					                   , questParam.MissionId 
					                   , nowStageId
					                   , (int)QuestScenarioTable.ScenarioKind.StartScenario))
					{
						sceneObjObnerixMain.StartCountDown();
						sceneObjObnerixMain.StartLeaderSkillAnnounce();
						
						turn = Turn.QuestStartWait_e;
					}
					else
					{
						scenarioData = GetScenarioData(questParam.QuestId
				                   , questParam.MissionId 
				                   , nowStageId
				                   , (int)QuestScenarioTable.ScenarioKind.StartScenario);
						
						sceneObjObnerixMain.SetBlackScreen(true);
						//シナリオ再生
						battle.StartScenario(scenarioData);
						
						ScenarioNextTurn = Turn.QuestStartWait_e;
						
						turn = Turn.ScenarioText_e;
					}
					
					// Touch effects stay off until the exit, where they are turned back on just
					// before the scene change.
					SetTouchScreenEffect(false);
				}
				break;
				
			case Turn.ScenarioText_e:
				if(battle.IsScenario() == false)
				{
					EndScenario();
				}
				break;
			
			case Turn.QuestStartWait_e:
				
				// Runs for a single frame: it sets models idle, hides them again, refreshes enemy
				// attack counts, starts the battle and moves to Battle_e.
				battle.ChangeStateIdle();
				
				gameFirstBattle.SetVisibleHeroModel(false);
				gameFirstBattle.HideEnemyModel();
				//------攻撃ターン回数表示.
				battle.AttackCountStartAll(false);	//敵攻撃ターン回数表示更新.
				
				battle.BattleStart();
				turn = Turn.Battle_e;
				break;
				
			case Turn.NextStart_e:
				
				battle.CountUpStep();
				battle.ChangeModelsIdle();
				
				gameFirstBattle.SetVisibleHeroModel(false);
				
				battle.HideEnemyBalloon();
				
				battle.ObjectReposition();
				
				battle.ShowShadow();


				battle.LotteryAiPreemptive();
				// A stage is the boss stage when StageNum equals stageCount + 1; with 3 stages
				// that is stageCount 2. If the boss stage has a scenario, it is delayed to
				// BossScenarioTextWait_e until the entrance animations finish.
				if((int)questParam.StageNum == stageCount+1 )
				{
					battle.MovePerformanceStart();
					battle.StartBossEmergence();
					//ボスBGMに変更
					SoundManager.PlayBGM(SoundManager.BGMID.BattleBoss_e);
						
					if(!IsScenarioData(questParam.QuestId
					                   , questParam.MissionId 
					                   , nowStageId
					                   , (int)QuestScenarioTable.ScenarioKind.StartScenario))
					{
						sceneObjObnerixMain.StartCountDown();
						turn = Turn.NextStartWait_e;
					}
					else
					{
						sceneObjObnerixMain.SetBlackScreen(true);
						turn = Turn.BossScenarioTextWait_e;
					}
				}
				else
				{
					// On a normal stage, the move performance starts here only when there is no
					// scenario; otherwise EndScenario starts it.
					if(!IsScenarioData(questParam.QuestId
					                   , questParam.MissionId 
					                   , nowStageId
					                   , (int)QuestScenarioTable.ScenarioKind.StartScenario))
					{
						battle.MovePerformanceStart();
						
						sceneObjObnerixMain.StartCountDown();
						turn = Turn.NextStartWait_e;
					}
					else
					{
						scenarioData = GetScenarioData(questParam.QuestId
				                   		, questParam.MissionId 
				                   		, nowStageId
				                   		, (int)QuestScenarioTable.ScenarioKind.StartScenario);
						
						sceneObjObnerixMain.SetBlackScreen(true);
						//シナリオ再生
						battle.StartScenario(scenarioData);
						
						ScenarioNextTurn = Turn.NextStartWait_e;
						
						turn = Turn.ScenarioText_e;
					}
				}
				break;
			
			case Turn.BossScenarioTextWait_e:
				// Stays in this turn until both the camera and the model animations have finished.
				if(false == battle.IsCameraAnimEnd() || false == battle.IsModelsAnimEnd())
				{
					break;
				}
				scenarioData = GetScenarioData(questParam.QuestId
		                   		, questParam.MissionId 
		                   		, nowStageId
		                   		, (int)QuestScenarioTable.ScenarioKind.StartScenario);
				
				battle.ChangeStateIdle();
				//シナリオ再生
				battle.StartScenario(scenarioData);

				// After the boss scenario, EndScenario checks preemptive AI before the battle
				// resumes.
				ScenarioNextTurn = Turn.BossScenarioAfterCountWait_e;
				//ターン移動
				turn = Turn.ScenarioText_e;

				break;
				
			case Turn.NextStartWait_e:
				if(battle.IsCameraAnimEnd() == true && battle.IsModelsAnimEnd() == true)
				{
					
					battle.ChangeStateIdle();
					battle.AttackCountStartAll(false);	//敵攻撃ターン回数表示更新.
					turn = Turn.Battle_e;
					// The turn is set to Battle_e before the signal is sent.
					battle.SendSignal(Signal.NextStart_e);
				}
				break;

			case Turn.Battle_e:
				break;
			
			case Turn.Quest_Clear_Start_e:
				// Once the camera animation stops, the tutorial puzzle ends and the end scenario
				// check follows.
				if(false == battle.IsPlayCameraAnim())
				{
					sceneObjObnerixMain.EndTutorial();
					turn = Turn.TutorialEndScenario_e;
				}
				break;
			
			case Turn.FadeOutClear_e:
				if(sceneIsFadeEnd() == true)
				{
					returnParam = new ModeQuest.SceneArgument();
					returnParam.awakeMenu = ModeQuest.MenuId.Result_e;
					returnParam.menuParam = battleResult;
					turn = Turn.EndBattle_e;
				}
				break;
			
			case Turn.FadeOutGameOver_e:
				if(sceneIsFadeEnd() == true)
				{
					returnParam = new ModeQuest.SceneArgument();
					returnParam.awakeMenu = ModeQuest.MenuId.Home_e;
					returnParam.menuParam = null;
					turn = Turn.EndBattle_e;
				}
				break;
			
			case Turn.EndBattle_e:

				break;
			
			case Turn.TutorialEndScenario_e:
				// With no end scenario the mode exits directly; otherwise the scenario plays and
				// leads to TutorialExit_e.
				if(false == IsScenarioData(questParam.QuestId,
				                   		  questParam.MissionId,
				                   		  nowStageId,
				                   		  (int)QuestScenarioTable.ScenarioKind.EndScenario))
				{
					turn = Turn.TutorialExit_e;
				}
				else
				{
					scenarioData = GetScenarioData(questParam.QuestId
			                   		, questParam.MissionId 
			                   		, nowStageId
			                   		, (int)QuestScenarioTable.ScenarioKind.EndScenario);
					
					sceneObjObnerixMain.SetBlackScreen(true);
					//シナリオ再生
					battle.StartScenario(scenarioData);
					
					ScenarioNextTurn = Turn.TutorialExit_e;
					
					turn = Turn.ScenarioText_e;
				}
				break;
			
			case Turn.TutorialExit_e:
				returnParam = new ModeQuest.SceneArgument();
				returnParam.awakeMenu = ModeQuest.MenuId.Home_e;
				// Returns to the Home menu with the BattleTutorial phase and the first hero's id,
				// so mainHero[0] must exist at this point.
				returnParam.menuParam = new GameFirst.SceneArgument()
				{
					tutorialPhase = GameFirst.Phase.BattleTutorial_e, 
					monsterId = mainHero[0].id
					};
				sceneSetFadeOut(0.5f);
				turn = Turn.Exit_e;
				break;
				
			case Turn.Exit_e:
				if(sceneIsFadeEnd() == true)
				{
					SetTouchScreenEffect(true);
					sceneChange("ModeQuest", true, returnParam);
				}
				break;
			case Turn.BossScenarioAfterCountWait_e:
				// Waits until blocks can fall before refreshing attack counts, clearing the
				// auto-release flag and running preemptive AI.
				if(sceneObjObnerixMain.IsDropEnableFalling)
				{
					battle.AttackCountStartAll(false);	//敵攻撃ターン回数表示更新.
					battle.ClearAutoReleaseFlg();
					PreemptiveAI( true );
					turn = Turn.Battle_e;
				}
				break;
		default:
			break;
		}//turn switch
		
		switch(battle.State)
		{
		case BattleQuest.Battle.Idle_e:
			//何もしない 勝負待ち.
			if(!battle.CheckEnemyAlive())
			{
				battle.SetEnemyDieMode();
				if((int)questParam.StageNum == stageCount+1)
				{
					battle.SendSignal(Signal.QuestClear_e);
				}
				else
				{
					battle.SendSignal(Signal.HeroWin_e);
				}
			}
			else if(!battle.CheckHeroAliveOriginal())
			{
				battle.state = BattleQuest.Battle.HeroDieBefore_e;
				turn = Turn.HeroDieBefore_e;
				battle.SendSignal(Signal.HeroLose_e);
			}
			break;
			
		case BattleQuest.Battle.Move_e:
			break;
		
		//勇者が死んだので死亡モーションまで進める.
		case BattleQuest.Battle.HeroDieBefore_e:
			// The death motion and continue dialog wait until the hero is idle and no longer
			// alive.
			if(battle.CheckHeroIdle() && !battle.CheckHeroAlive())
			{
				battle.state = BattleQuest.Battle.HeroDie_e;
				turn = Turn.HeroDie_e;
				
				battle.ChangeHeroDie();
				sceneDialogBox("doYouContinue", new DialogBoxBase.OnFinish(DialogOnClick), null, new string[0]);
				SoundManager.PlayJingle(SoundManager.JingleID.lose_e, false);
			}
			break;
			
		case BattleQuest.Battle.HeroDie_e:
			break;
		
		case BattleQuest.Battle.HeroRevival_e:
			break;
			
		case BattleQuest.Battle.HeroRevivalWait_e:
			// Revival finishes only after both animations have ended; then the continue blocks are
			// cleared and the turn goes back to Battle_e.
			if(battle.IsCameraAnimEnd() == true && battle.IsModelsAnimEnd() == true)
			{
				battle.RevivalHeroContinue();
				
				//コンティニューブロック消去
				sceneObjObnerixMain.RevivalContinue();
				
				//状態を元に戻す.
				turn = Turn.Battle_e;
				
			}
			break;
			
		case BattleQuest.Battle.Quest_Clear_e:
			break;
			
		case BattleQuest.Battle.EnemyDieWait_e:
			break;
			
		case BattleQuest.Battle.VictoryEnd_e:
			// Runs every frame while the state stays VictoryEnd_e. NextStageCheck is protected by
			// IsNextLoad and by its own IsScenario check, so loads and scenarios are not started
			// twice.
			NextStageCheck();
			break;
			
		case BattleQuest.Battle.Stop_e:
			break;
			
		}
	}
	
	protected override void EntryBattleScene()
	{
		// Both fields point to the same instance, so base-class code and tutorial code share one
		// battle object.
		gameFirstBattle = entrySubScene<GameFirstBattle>();	
		battle = gameFirstBattle;
	}
	
	protected override void NextStageCheck()
	{
		if(IsNextLoad() == true)
		{
			return;
		}
		
		// On the final stage the quest is cleared. Otherwise the next stage loads, either at once
		// or after the end scenario, which starts only if no scenario is already playing.
		if((int)questParam.StageNum == stageCount+1)
		{
			//チュートリアルクリアしたので終了する/クエスト終了に飛ばす
			DoQuestClear();
		}
		else if(!IsScenarioData(questParam.QuestId, questParam.MissionId, nowStageId, (int)QuestScenarioTable.ScenarioKind.EndScenario))
		{
			turn = Turn.NextStageLoad_e;
		}
		else
		{
			if(battle.IsScenario() == false)
			{
				scenarioData = GetScenarioData(questParam.QuestId
		                   		, questParam.MissionId 
		                   		, nowStageId
		                   		, (int)QuestScenarioTable.ScenarioKind.EndScenario);
				
				sceneObjObnerixMain.SetBlackScreen(true);
				//シナリオ再生
				battle.StartScenario(scenarioData);
				
				ScenarioNextTurn = Turn.NextStageLoad_e;
				
				turn = Turn.ScenarioText_e;
			}
		}
	}
	
	public override bool IsTutorial()
	{
		return true;
	}
	
	/// <summary>
	/// Runs the follow-up for the pending turn, then always ends by moving to ScenarioNextTurn.
	/// </summary>
	protected override void EndScenario()
	{
		switch(ScenarioNextTurn)
		{
		case Turn.QuestStart_e :
			//戦いに行かせる moveモーションがあるならそれ。
			battle.PlayMoveAnimWithPause();
			break;
			
		case Turn.QuestStartWait_e:
			if( tutorialMode == TutorialMode.Battle_e )
			{
				battle.PlayCameraAnim(1);
			}
			sceneObjObnerixMain.StartLeaderSkillAnnounce();
			sceneObjObnerixMain.StartCountDown();
			break;
			
		case Turn.NextStartWait_e:
			battle.MovePerformanceStart();
			sceneObjObnerixMain.StartCountDown();
			
			break;
			
		//ボスシナリオ後にPRE確認して表示した後の処理
		case Turn.BossScenarioAfterCountWait_e:
			// If there is no preemptive AI info, the battle resumes at once and the target becomes
			// Battle_e. Otherwise the mode waits in BossScenarioAfterCountWait_e until blocks can
			// fall.
			if(!battle.CheckUsePreemptiveAIInfo())
			{
				battle.AttackCountStartAll(false);	//敵攻撃ターン回数表示更新.
				battle.SendSignal(Signal.NextStart_e);
				ScenarioNextTurn = Turn.Battle_e;
			}
			sceneObjObnerixMain.StartCountDown();
			break;
		
		case Turn.NextStageLoad_e:
			break;
		
		case Turn.Quest_Clear_End_e:
			string tips = GenerateTips();
			DialogBase tipsDialog = sceneDialogBox("Tips", new DialogBoxBase.OnFinish(DialogOnClick), null, new string[]{ tips });
			// Hides the tips dialog's background sprite and marks the quest as cleared in the
			// battle state.
			tipsDialog.transform.Find("background").GetComponent<UISprite>().enabled = false;
			battle.State = BattleQuest.Battle.Quest_Clear_e;
			break;
		
		case Turn.TutorialExit_e:
			break;
		}
		
		turn = ScenarioNextTurn;
	}
	
	public TutorialMode GetTutorialMode()
	{
		return tutorialMode;
	}
	
}
