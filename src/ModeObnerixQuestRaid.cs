/*
 * Runs one raid boss battle as a scene. StartScene takes its setup either from a fresh SceneParam
 * or from a saved resume record. UpdateScene is called every frame and first advances a step
 * machine keyed on MainTurn, then reacts to battle.State, then refreshes battleInfo and calls
 * SaveCheck. Every ending (boss escape, retire, hero death) leads to a QuestEndRaidBattle sub
 * scene, and EndSubSceneNotify turns its end code into a return to ModeQuest or Boot. loseType
 * carries the escape or retire reason from DoQuestEnd and RequestRetire into the damage that is
 * reported and into the final result.
 */
using UnityEngine;

public class ModeObnerixQuestRaid : ModeObnerixQuest
{
    //レイドバトルのクエストドロップ失敗を保持
    private ObneRix.Event.Raid.LoseType loseType;

    /// <summary>
    /// Replaced by the sub scene's battleInfo when the player presses OK, then filled in and handed
    /// to ModeQuest as menuParam.
    /// </summary>
    private ObneRix.Event.Raid.RaidResult raidResult = new ObneRix.Event.Raid.RaidResult();

    public ModeObnerixQuestRaid()
    {
    }

	/// <summary>
	/// シーン開始に失敗は無し
	/// </summary>
	protected override void StartScene()
	{
        // 引数を取得
        SceneParam shared = getIO<SceneParam>();
		// A non-null resumeData means the scene restores its quest, user status and guts values
		// from the saved record instead of from the live status.
		if( shared.resumeData != null)
		{
			resumeData = shared.resumeData;
			this.questParam = resumeData.param;
			
			setBlackFadeIn( 0.0f);
			this.userInfo = resumeData.userInfo;
			// A save taken at LoadBefore_e predates quest start, so the battle is set up as if
			// fresh (boss HP from StartRaidBossHP plus a new save), even though resumeData is
			// kept.
			if( resumeData.phase == BattleInfo.BattlePhase.LoadBefore_e)
			{//クエスト始まる前からのレジューム
				isResumeBattle = false;
			}
			else
			{
				isResumeBattle = true;
			}
			battle.Guts = resumeData.guts;
			battle.MaxGuts = resumeData.maxGuts;
			battle.GutsMagni = resumeData.gutsMagni;
			battle.IsFinisher = resumeData.isFinisher;
		}
		else
		{
			this.questParam = shared.param;
			this.userInfo = UserData.GetStatus();
			battle.Guts = shared.guts;
			battle.MaxGuts = shared.maxGuts;
			battle.GutsMagni = shared.gutsMagni;
			battle.IsFinisher = shared.isFinisher;
			
			// Only a fresh start sets the escape timer here; the resume path does not call
			// SetEscapeMode.
			SetEscapeMode(shared.escapeTime);
		}
		//レイドミッションフラグをON
		battle.IsRaidBattle = true;
		
		// IsRaidBattle is switched on before the quest parameters are handed to the battle.
		battle.setQuestParam( this.QuestParam);
	}

	/// <summary>
	/// メイン進行
	/// </summary>
	protected override void UpdateScene()
	{
		// While the debug window is open, the whole frame is skipped, including the battle.State
		// handling, the battleInfo update and SaveCheck.
		if( this.UpdateDebugMode())
		{// デバッグのウインドウ表示注はアップデートしない。
			return;
		}

		switch( MainTurn)
		{
		case Turn.Load_e:
			// SetLoadParam creates the BattleInfo component, which CreateBattleInfo later fills,
			// so this step must come first.
			SetLoadParam();
			MainTurn = Turn.LoadingData;
			break;
			
		case Turn.LoadingData:
			Loading();
			break;
			
		case Turn.LoadWait_e: //ロードが終わるまで待機
			if (battle.IsInit == true)
			{// 戦闘情報初期化終了
				// BGM再生
				SoundManager.PlayBGM(SoundManager.BGMID.BattleEvent_e, true);
				
				if( isResumeBattle == true)
				{// レジュームの時の初期化
					// On resume, the saved boss HP array rebuilds battleInfo before the battle and
					// the on-screen main object load their saved state.
					this.CreateBattleInfo(resumeData.startRaidBossHp, battle.Guts, battle.MaxGuts, battle.GutsMagni, battle.IsFinisher);
					this.battle.SetResumeData( resumeData);
					SetCondition();
					this.sceneObjObnerixMain.Load( resumeData.obnerixInfo);
				}
				else
				{// ２回目以降こっちにはこない
					// The HP array has five slots and only the first holds the boss HP, matching
					// the new uint[5] that CreateBattleInfo uses for null. For example, a
					// StartRaidBossHP of 50000 gives {50000,0,0,0,0}.
					uint[] tmpHp = {
						this.battle.StartRaidBossHP, 0, 0, 0, 0};
					this.CreateBattleInfo(tmpHp, battle.Guts, battle.MaxGuts, battle.GutsMagni, battle.IsFinisher);
					// The saved phase is FirstLoaded_e, so a later resume from this point goes
					// through the FirstLoaded_e branch of ResumeLookAndFeel.
					RandomGenerator.Initialize();
					// ここでセーブ
    				this.SaveRegist( BattleInfo.BattlePhase.FirstLoaded_e);
				}

				// On resume, the saved phase alone decides what is shown and which turn comes
				// next; the fresh path always plays the camera intro.
				if( isResumeBattle == true)
				{// レジュームの時の初期化
					ResumeLookAndFeel( resumeData.phase);
					
				}
				else
				{
					// カメラのアニメスタート
					battle.PlayMoveAnimWithPause();
					battle.ChangeHeroIdle();
					battle.ShowHeroShadow();
					sceneSetFadeIn(1.0f);
					this.MainTurn = Turn.QuestStart_e;
				}
			}
			break;
			
		case Turn.QuestStart_e:
			// Waits for the fade-in started by the intro before placing the models and starting
			// the countdown.
			if( this.sceneIsFadeEnd() == true)
			{
				battle.VisibleHero(false);
				battle.ShowHeroShadow();
				battle.ChangeModelsIdle();
				battle.HideEnemyBalloon();
				battle.ShowEnemyShadow();
				battle.MovePerformanceStart();
				
				//最先制AI抽選
				this.battle.LotteryAiPreemptive();

				//カウントダウン開始
				this.sceneObjObnerixMain.StartCountDown();
				//リーダースキルアナウンス開始
				this.sceneObjObnerixMain.StartLeaderSkillAnnounce();
				this.SetTouchScreenEffect(false);
				MainTurn = Turn.QuestStartWait_e;
			}
			break;

		case Turn.QuestStartWait_e:
			// Battle starts only once the camera animation, the model animations and the main
			// object's IsDropEnable are all done.
			if (battle.IsCameraAnimEnd() && battle.IsModelsAnimEnd() && this.sceneObjObnerixMain.IsDropEnable)
			{
				battle.ChangeStateIdle();
				battle.AttackCountStartAll(false);
				//バトルの開始
				battle.BattleStart();
				
				//バトルターンに流れる
				MainTurn = Turn.Battle_e;

				//////////////////////////////////////////
				// カウントダウンが終わったのち、先制攻撃処理
				//////////////////////////////////////////
				if (this.battle.CheckUsePreemptiveAIInfo()) {
					// If the enemy's preemptive skill starts, turn moves on to
					// EnemyPreemptiveAttack_e right after Battle_e was set; if it does not, the
					// preemptive AI data and the skill list are cleared so they do not linger into
					// normal turns.
					this.battle.BossWaningSetActive(false);
					this.battle.SetPreemptiveEnemySkill();
					if (this.battle.DoEnemyPreemptiveSkillStart()) {
						DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1091, null);
						turn = Turn.EnemyPreemptiveAttack_e;
					}
					else
					{
						this.battle.ClearEnemyAIInfo();
						this.battle.ClearEnemySkillUseList();
					}
				}
				///////////////////////////////////////////
			}
			break;

		// Battle_e does nothing here; battle progress is driven by the battle.State switch below.
		case Turn.Battle_e:
            break;
			
		// MainTurn is no longer Battle_e at this point, so DoQuestEnd takes the base path rather
		// than the boss-escape dialog.
		case Turn.Quest_Clear_Start_e:
			//カメラアニメを待ってからEnd処理へ
			if( battle.IsPlayCameraAnim() == false)
			{
				DoQuestEnd();
			}
			break;
		
		case Turn.Quest_Clear_End_e:
			break;
			
		case Turn.HeroDie_e:
			// After the death animation, a one-second fade-out leads into the game-over step.
			if (battle.CheckHeroDeathAnimEnd() == true)
			{
				sceneSetFadeOut( 1.0f);
				MainTurn = Turn.FadeOutGameOver_e;
			}
			break;
			
		case Turn.FadeOutClear_e:
			if( this.sceneIsFadeEnd() == true)
			{
				// A win reports the damage dealt and the hero HP to KPI, then opens the raid end
				// sub scene.
				returnParam = new ModeQuest.SceneArgument();
				Singleton<KPIManager>.GetInstance().SetValue("battleResult", "Win");
				Singleton<KPIManager>.GetInstance().SetValue("totalHp", (int)this.battle.GetHeroTotalMaxHp());
				Singleton<KPIManager>.GetInstance().SetValue("nowHp", (int)this.battle.HeroHP);
				entrySubScene<QuestEndRaidBattle>(
					new QuestEndRaidBattle.Param(this.questParam.BattleId, BattleInfo.RaidID, false, this.battle.GetRaidBattleDamage(), this.questParam.HelperInfo));
				MainTurn = Turn.EndBattle_e;
			}
			break;
			
		case Turn.FadeOutGameOver_e:
			if( this.sceneIsFadeEnd() == true)
			{
				// The KPI result is Retire if the hero is still alive and Lose otherwise.
				returnParam = new ModeQuest.SceneArgument();

				// レイド敗北のKPIを設定
				if(this.battle.CheckHeroAliveOriginal())
				{
					Singleton<KPIManager>.GetInstance().SetValue("battleResult", "Retire");
				}
				else
				{
					Singleton<KPIManager>.GetInstance().SetValue("battleResult", "Lose");
				}
				Singleton<KPIManager>.GetInstance().SetValue("totalHp", (int)this.battle.GetHeroTotalMaxHp());
				Singleton<KPIManager>.GetInstance().SetValue("nowHp", (int)this.battle.HeroHP);
				// レイドバトルは放置したらバトル中断にしたいので、
				// ゲームオーバーになったら、バトル中断フラグを除去
				var status = SystemData.State;
				// Clearing the continue key and count removes the stored interrupted battle, so a
				// finished raid is not offered for resume.
				status._continueBattleKey = string.Empty;
				status._continueBattleCount = 0;
				SystemData.State = status;

                // A retire reports zero damage; any other loss reports the damage actually dealt.
                if (this.loseType == ObneRix.Event.Raid.LoseType.Retire_e) {
                    entrySubScene<QuestEndRaidBattle>(
						new QuestEndRaidBattle.Param(this.questParam.BattleId, BattleInfo.RaidID, false, 0, this.questParam.HelperInfo));
                } else {
                    entrySubScene<QuestEndRaidBattle>(
						new QuestEndRaidBattle.Param(this.questParam.BattleId, BattleInfo.RaidID, false, this.battle.GetRaidBattleDamage(), this.questParam.HelperInfo));
                }
				MainTurn = Turn.EndBattle_e;
			}
			break;
			
		case Turn.EndBattle_e:
			break;
			
		case Turn.Exit_e:
			SetTouchScreenEffect(true);
			// returnParam was filled by EndSubSceneNotify before this turn was set.
			sceneChange("ModeQuest", true, returnParam);
			break;
			
		case Turn.ToTitle_e:
			// Fades out first, then ToTitleWait_e changes to the Boot scene once the fade ends.
			sceneSetFadeOut(1.0f);
			MainTurn = Turn.ToTitleWait_e;
			break;
			
		case Turn.ToTitleWait_e:
			if( this.sceneIsFadeEnd() == true)
			{
				// タイトルに戻るので、タッチフイルターは無効に
				this.SetTouchScreenEffect( true);
				sceneChange("Boot", true, null);
			}
			break;
			
		case Turn.ToQuest_e:
			// Return to the ModeQuest home menu, with no menu parameter.
			returnParam = new ModeQuest.SceneArgument();
			returnParam.awakeMenu = ModeQuest.MenuId.Home_e;
			returnParam.menuParam = null;
			SetTouchScreenEffect(true);
			sceneChange("ModeQuest", true, returnParam);
			break;
			
		case Turn.ResumeFadeInWait_e:
			// ResumeLookAndFeel started this fade; when it ends, ResumeNextTurn picks the real
			// turn from the saved phase.
			if( this.sceneIsFadeEnd() == true)
			{
				ResumeNextTurn();
				this.SetTouchScreenEffect( false);
			}
			break;

		// 敵先制攻撃
		case Turn.EnemyPreemptiveAttack_e:
			// The preemptive attack is over once the battle is idle and no preemptive AI info
			// remains.
			if (this.battle.State == BattleQuest.Battle.Idle_e && 
				!this.battle.CheckUsePreemptiveAIInfo()) {
				turn = Turn.Battle_e;
			}
			break;
		default:break;
		}
		
		// Runs every frame whatever MainTurn is, reacting to battle state after the turn step
		// above.
		switch (battle.State)
		{
		case BattleQuest.Battle.Idle_e:
            // The flag is set by the Revival_e resume, so the enemy balloon fades in at the first
            // idle frame after revival.
            if (this.isReserveFadeInEnemyBalloon)
            {
                this.battle.FadeInEnemyBalloon();
                this.isReserveFadeInEnemyBalloon = false;
            }
			// Hero dead with the enemy also dead on the last stage counts as a clear; StageNum
			// equal to stageCount + 1 (for example 1 and 0) means the last stage. Any other hero
			// death starts the death sequence.
			if (battle.CheckHeroAliveOriginal() == false) //復活SKILLが未使用であれば
			{
				//通常ミッションの場合クリア扱いにする
				if (! battle.CheckEnemyAliveOriginal() && this.questParam.StageNum == (this.stageCount + 1))
				{
					// With the finisher flag, the enemy plays its death mode and a QuestClear
					// signal is sent; without it, DoQuestEnd is called at once.
					if (battle.IsFinisher == true)
					{//フィニッシャーフラグが立ってたらフィニッシュモードに移行
						battle.SetEnemyDieMode();
						entryMonsterLibraly();
						battle.SendSignal(Signal.QuestClear_e);
					}
					else
					{
						DoQuestEnd();
					}
				}
				else
				{
					// The next frames wait in the HeroDieBefore_e case until the hero is idle and
					// still dead.
					battle.state = BattleQuest.Battle.HeroDieBefore_e;
					MainTurn = Turn.HeroDieBefore_e;
					battle.SendSignal(Signal.HeroLose_e);
				}
			}
			else if (battle.CheckEnemyAliveOriginal() == false) //ここでチェックしているのは、戦闘終了判定、何ターンか忘れたりする対策
			{
				// Enemy dead with the hero alive: a finisher only signals the clear on the last
				// stage, while a non-finisher calls DoQuestEnd, which during Battle_e opens the
				// boss-escape dialog.
				if (battle.IsFinisher == true)
				{//フィニッシャーフラグが立ってたら全アイコン消す
					battle.SetEnemyDieMode();
					if (this.questParam.StageNum == this.stageCount + 1)
					{
						// ユーザー情報を更新
						entryMonsterLibraly();
						battle.SendSignal(Signal.QuestClear_e);
					}
				}
				else
				{
					DoQuestEnd();
				}
			}
			break;
		case BattleQuest.Battle.HeroDieBefore_e:
			// The still-dead check keeps a hero that was revived in the meantime from entering the
			// death state.
			if (battle.CheckHeroIdle() && ! (battle.CheckHeroAlive()))
			{
				battle.state = BattleQuest.Battle.HeroDie_e;
				MainTurn = Turn.HeroDie_e;
				battle.ChangeHeroDie();
				SoundManager.PlayJingle(SoundManager.JingleID.lose_e , false);
			}
			break;
			
		case BattleQuest.Battle.EnemyDieWait_e:	// 敵ＨＰがゼロになって爆発するまで
			break;
			
		case BattleQuest.Battle.Quest_Clear_e:	//クエストクリアを待っている間は更新を止める
			break;
		
		case BattleQuest.Battle.NextQuestLoad_e:
			break;
			
		case BattleQuest.Battle.NextQuestMotionLoad_e:
			break;
			
		case BattleQuest.Battle.NextQuestLoadComp_e:
			break;
			
		case BattleQuest.Battle.VictoryEnd_e:
			// NextStageCheck is overridden to clear at once, so the raid never loads another
			// stage.
			NextStageCheck();
			break;
			
		}
		
		//戦闘情報の更新
		this.battleInfo.UpdateInfo(battle.State, battle.DState, battle.pazzleTurnCount, battle.battleTurnCount,
									battle.HeroHP, battle.AllEnemyHp, battle.StackMagni,
									battle.StackPTurn, battle.AttackTarget,0);

		//セーブ情報の更新
		SaveCheck();

	}//UpdateScene

    /// <summary>
    /// Only the QuestEndRaidBattle sub scene is handled. End code 0 opens the raid result menu, -1
    /// goes to the title, -2 to home, and -3 (quest drop failed) to the battle history. After any
    /// of these, the KPI and achievement data are closed and all battle save data is deleted.
    /// </summary>
    protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
    {
      //バトル終了時
      if( endScene.GetType() == typeof( QuestEndRaidBattle) )
      {
		EndBattleBase<ObneRix.Event.Raid.RaidResult>.Result r = result as EndBattleBase<ObneRix.Event.Raid.RaidResult>.Result;
        if (result.EndCode == 0) // OKを押した場合
        {
			raidResult = r.battleInfo;
			raidResult.oldStatus = UserData.GetStatus();
			raidResult.helper = this.questParam.HelperInfo;
			raidResult.loseType = this.loseType;
			 //脱出までの秒数
			if (raidResult.raidBossInfo != null)
			{
				// Stores the escape timer as an int, converted with SafeFloatToInt.
				raidResult.raidBossInfo.escapeTime = CommonUtility.SafeFloatToInt(sceneObjObnerixMain.getEscapeTimer());
			}

			// クエスト結果リストに移動
			returnParam.awakeMenu = ModeQuest.MenuId.RaidResult_e;
			returnParam.menuParam = raidResult;
			MainTurn = Turn.Exit_e;
		}
		else if (result.EndCode == -1)
		{
			// タイトルに戻る
			MainTurn = Turn.ToTitle_e;
		}
		else if (result.EndCode == -2)
		{
			//再プレイ
			MainTurn = Turn.ToQuest_e;
		}
		else if (result.EndCode == -3)
		{
			// クエストドロップ失敗
			ObneRix.Event.Raid.TransitionParam transitionParam = new ObneRix.Event.Raid.TransitionParam();
			// Stays null when the result or its battleInfo is missing, so the transition carries
			// no boss info.
			ObneRix.Event.Raid.RaidBossInfo raidBossInfo = null;
			if (r != null && r.battleInfo != null)
			{
				raidBossInfo = r.battleInfo.raidBossInfo != null ? r.battleInfo.raidBossInfo : null;
			}
			transitionParam.raidBossInfo = raidBossInfo;
			transitionParam.menuId = ObneRix.Event.EventTransitionParam.MenuId.ToBattleHistory_e;
			returnParam.awakeMenu = ModeQuest.MenuId.Quest_e;
			returnParam.menuParam = transitionParam;
			MainTurn = Turn.Exit_e;
		}

		// KPIを送るエンドバトルを行う
		Singleton<KPIManager>.GetInstance().EndReserveBattleData();

		// 連想カウントを行うエンドバトルを行う
		Singleton<AchievementCountManager>.GetInstance().EndReservePazzleTechniqueInfo();

        //バトルが終わったのでセーブデータ削除
        BattleInfo.AllRemoveSaveData();
      }
    }

	protected override void BonusMonsterStatusUpdateMain(MonsterModel.TmpMonsterStatus status)
	{
		// Same common update as the sub monster, told apart only by the "MAIN_" prefix.
		EventBonusMonsterStatusUpdateCommon(status, "MAIN_");
	}

	protected override void BonusMonsterStatusUpdateSub(MonsterModel.TmpMonsterStatus status)
	{
		// Uses the "SUB_" prefix.
		EventBonusMonsterStatusUpdateCommon(status, "SUB_");
	}

	// ロードデータの設定
	protected override void SetLoadParam()
	{
		// バトル結果保存クラスを作る
		battleInfo = gameObject.AddComponent<BattleInfo>();

		// On resume, stage ids come from the save. stageCount is step - 1, so a saved step of 1
		// gives 0, which keeps the last-stage check StageNum == stageCount + 1 consistent.
		if (isResumeBattle == true)
		{
			this.nowStageId = resumeData.stageId;
			this.nextStageId = resumeData.nextId;
			this.stageCount = resumeData.step -1;
		}
		else
		{
			// ステージIDを取得
			this.nowStageId = questParam.StartStage.StageId;
			this.nextStageId = questParam.StartStage.NextStageId;
			
			// KPI
			Singleton<KPIManager>.GetInstance().SetValue("stageId", this.nowStageId);	// ステージID
		}
	}

	// ガチャ敵の場合の進行
	protected override void NextStageCheck()
	{
		// There is no next raid stage, so victory goes straight to the clear.
		DoQuestClear();
	}

	/// <summary>
	/// fadeout
	/// </summary>
	public override void DoQuestEnd()
	{

		// Outside Battle_e the base end processing applies; during battle, ending means the boss
		// escapes.
		if(this.MainTurn != Turn.Battle_e)
        {
            base.DoQuestEnd();
			return;
		}

        DialogBase d;
        // IsRaidEscape picks the time-out dialog and loss reason, or else the HP one.
        if(this.sceneObjObnerixMain.IsRaidEscape())
        {
            //制限時間超え
            d = sceneDialogBox("RaidEscapeTimeOut", DialogOnClick);
            this.loseType = ObneRix.Event.Raid.LoseType.EscapeTimeUp_e;
        }
        else
        {
            //撤退
            d = sceneDialogBox("RaidEscapeHp1", DialogOnClick);
            this.loseType = ObneRix.Event.Raid.LoseType.EscapeHp1_e;
        }

        //ダイアログ後ろのボードは非表示
        d.transform.Find("background").GetComponent<UISprite>().enabled = false;

		// The boss escape state, enemy escape animation and quest end are set, then turn becomes
		// EscapeEnemy_e.
		this.battle.state = BattleQuest.Battle.BossEscape_e;
		this.battle.DoEnemyEscape();
		this.battle.ChangeQuestEnd();

		//逃げるターンにする
		this.turn = Turn.EscapeEnemy_e;
	}

	/// <summary>
	/// Retiring fades out into the game-over step with loseType Retire_e, which reports zero damage
	/// to the end scene.
	/// </summary>
	public override void RequestRetire()
	{
		//フェードアウト
        sceneSetFadeOut(1.0f);
        this.loseType = ObneRix.Event.Raid.LoseType.Retire_e;
        //ゲームオーバーモードというか、終了モードへ
        turn = Turn.FadeOutGameOver_e;
	}

	/// <summary>
	/// バトル初期化時の処理
	/// </summary>
	protected void CreateBattleInfo( uint[] startHp, uint guts, uint maxGuts, uint gutsMagni, bool isFinisher)
	{
		// The type, quest, condition, monsters and user status are set before InitRaid. A null
		// startHp is passed on as five zero HP values.
		battleInfo.Type = BattleInfo.BattleType.raid_e;
		battleInfo.QuestMst = questParam;
		SetCondition();
		SetBattleInfoMonster();
		SetBattleInfoUserStatus();
		if( startHp == null)
		{
			battleInfo.InitRaid(
				this.nguiBase,
				SceneBase._config,
				battle.BTInfo,
				new uint[5],
				guts,
				maxGuts,
				gutsMagni,
				isFinisher
			);
		}
		else
		{
			battleInfo.InitRaid (
				this.nguiBase,
				SceneBase._config,
				battle.BTInfo,
				startHp,
				guts,
				maxGuts,
				gutsMagni,
				isFinisher
			);
		}
	}

	/// <summary>
	/// レジュームで中断時のバトル開始
	/// </summary>
	protected override void ResumeLookAndFeel(BattleInfo.BattlePhase ps)
	{
		// Each saved phase rebuilds the visible scene. Intro phases replay the camera intro;
		// clear, lose and mid-battle phases fade into ResumeFadeInWait_e; Win_e goes straight back
		// to idle battle.
		switch( ps)
		{
		case BattleInfo.BattlePhase.LoadBefore_e:
			sceneObjObnerixMain.SetBlackScreen( true);

			this.MainTurn = Turn.QuestStart_e;
			break;
		case BattleInfo.BattlePhase.FirstLoaded_e:
		case BattleInfo.BattlePhase.ScenarioIntro_e:

		case BattleInfo.BattlePhase.ScenarioBefore_e:
			sceneObjObnerixMain.SetBlackScreen( true);

			// カメラのアニメスタート
			battle.PlayMoveAnimWithPause();
			battle.ChangeHeroIdle();
			battle.ShowHeroShadow();
			sceneSetFadeIn(1.0f);
			this.MainTurn = Turn.QuestStart_e;
			break;

		case BattleInfo.BattlePhase.ScenarioAfter_e:

		case BattleInfo.BattlePhase.ScenarioClear_e:
		case BattleInfo.BattlePhase.Clear_e:
			{
				battle.HideEnemy();
				battle.PlayIdleAnim();

				sceneObjObnerixMain.PlayEndFrameBlack();

				sceneSetFadeIn(1.0f);
				this.MainTurn = Turn.ResumeFadeInWait_e;
			}
			break;

		case BattleInfo.BattlePhase.Win_e:
			{
				battle.PlayIdleAnim();

				battle.ChangeModelsIdle();
				battle.ShowHeroShadow();
				battle.VisibleEnemyByIsDeadTurn();

				sceneObjObnerixMain.PlayEndFrameBlack();

				sceneSetFadeIn(1.0f);
				this.MainTurn = Turn.Battle_e;
				battle.State = BattleQuest.Battle.Idle_e;
			}
			break;

		case BattleInfo.BattlePhase.Lose_e:
			{
				battle.PlayIdleAnim();

				battle.ChangeModelsIdle();
				battle.ShowShadow();
				battle.ShowEnemyAura();

				sceneSetFadeIn(1.0f);
				battle.State = BattleQuest.Battle.Idle_e;
				this.MainTurn = Turn.ResumeFadeInWait_e;
			}
			break;

		case BattleInfo.BattlePhase.EnterFalling_e:
		case BattleInfo.BattlePhase.EnemyPreemptive_e:
		case BattleInfo.BattlePhase.HeroSkillEnd_e:
			{
				battle.PlayIdleAnim();

				battle.ChangeModelsIdle();
				battle.ShowShadow();
				battle.ShowEnemyAura();

				sceneSetFadeIn(1.0f);
				this.MainTurn = Turn.ResumeFadeInWait_e;
			}
			break;

		default:
			this.MainTurn = Turn.QuestStart_e;
			break;
		}
	}

	protected override void ResumeNextTurn()
	{
		// Phases not listed leave MainTurn unchanged.
		switch ( resumeData.phase)
		{
		case BattleInfo.BattlePhase.ScenarioAfter_e:
			NextStageCheck();
			break;

		case BattleInfo.BattlePhase.ScenarioClear_e:
		case BattleInfo.BattlePhase.Clear_e:
			DoQuestClear();
			this.MainTurn = Turn.Quest_Clear_Start_e;
			break;

		case BattleInfo.BattlePhase.NextLoaded_e:
			this.MainTurn = Turn.NextStart_e;
			break;

		case BattleInfo.BattlePhase.Win_e:
			this.MainTurn = Turn.Battle_e;
			battle.State = BattleQuest.Battle.Idle_e;
			break;

		case BattleInfo.BattlePhase.Lose_e:
            //バトル続きから再開した時は
            //エネミーバルーンフェードイン処理呼ぶ
            this.battle.FadeInEnemyBalloon();
			this.MainTurn = Turn.Battle_e;
			battle.State = BattleQuest.Battle.Idle_e;
			break;

		case BattleInfo.BattlePhase.Revival_e:
			// Enemy balloon fade-in is deferred to the next idle frame after the revival.
			this.battle.changeHeroRevival();
			SoundManager.PlayJingle(SoundManager.JingleID.continue_e , true);
			this.MainTurn = Turn.Revival_e;     //復活演出に、
            this.isReserveFadeInEnemyBalloon = true;
			break;

		case BattleInfo.BattlePhase.EnterFalling_e:
		case BattleInfo.BattlePhase.EnemyPreemptive_e:
		case BattleInfo.BattlePhase.HeroSkillEnd_e:
			this.battle.FadeInEnemyBalloon();
			this.sceneObjObnerixMain.StartCountDown();
			this.MainTurn = Turn.Battle_e;
			battle.State = BattleQuest.Battle.Idle_e;
			break;
		}
	}
	
	/// <summary>
	/// イベント時の制限時間制御。
	/// </summary>
	/// <param name='time'>
	/// Time.
	/// </param>
	protected void SetEscapeMode( int time)
	{
		// The whole-second limit from SceneParam is passed to the main object's timer as a float.
		float tmp = (float)time;
		sceneObjObnerixMain.setEscapeTimer( tmp);
	}

    /// <summary>
    /// Read by StartScene through getIO. A non-null resumeData selects the resume path, and
    /// escapeTime is used only on a fresh start.
    /// </summary>
    public class SceneParam
    {
		public QuestParam param;				//クエストパラメータ
		public BattleInfo.Data resumeData;		//中断バトル情報
		public uint guts;						//ガッツの初期値
		public uint maxGuts;					//ガッツの最大値
        public uint gutsMagni;					//獲得ガッツ倍率
		public int escapeTime;					//制限時間
        public bool isFinisher;                 //フィニッシュアクションフラグ
    }
}
