/*
 * Runs the battle scene's per-frame loop and tears the scene down. Each frame, UpdateScene
 * refreshes the secured values, drives model, gauge and effect animation while not paused, and
 * then advances the battle state machine by one step. A normal turn goes hero attack, enemy
 * attack, then condition handling; the stack chain goes enemy attack, enemy skill, regeneration,
 * poison, and then turn end. Skill, reinforcement and co-op branches hand off to helper methods
 * that set the next State themselves. DestroyScene releases models, bundles and UI, and then nulls
 * the shared fields. The small Check* helpers report whether heroes or enemies are alive, idle or
 * stopped, and the state machine branches on their answers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class BattleQuest : SceneBase {
	protected override void UpdateScene(){
		// Secured values are refreshed before anything else reads them this frame.
		foreach(ISecureBase value in _secureValueList) {
			value.UpdateSecurity();
		}

		// The frame delta is cached once, so every timer below advances by the same amount.
		deltaTime = Time.deltaTime;

		Singleton<KPIManager>.GetInstance().SumValue("battleTime", deltaTime);

		if(!isPause){
			// Hp変更時
			if(HeroHP != heroHpOld){
				// The old value is cached so the percentage is sent only when HP actually changes.
				// The percentage uses unsigned integer math, so it truncates: 999 HP of 1000 sends
				// 99.
				heroHpOld = HeroHP;
				uint percentHp = HeroHP*100 / GetHeroTotalMaxHp();
				sendBattleScene(BattleSendType.HeroPercentHp_e, (int)percentHp);
			}

			//連鎖中だと何もしない
			if(isBattle){
				// Enemy attack and skill timers run only while neither a skill nor a stack
				// performance is playing, which freezes the enemy countdowns during those effects.
				if(CheckSkillPerformance() == false && CheckStackPerformance() == false){
					//通常攻撃カウント計算
					SubEnemyAttackCount(2, deltaTime);

					//スキル使用のカウント
					AddEnemySkillTime(2,deltaTime);
				}
			}

			// Model and UI animation runs only after loading has built the models; before that,
			// the arrays may not be filled.
			if(IsInit){
				// 主人公
				for(int i = 0; i < heroModel.Length; i++){
					if(heroModel[i] != null){
						heroModel[i].UpdateModel();
					}
				}

				// ヒーローHPキャラ表示回転
				HeroHPUpdate();

				// 援軍
				if(reinforcementsModel != null){
					for(int i = 0; i < reinforcementsModel.Length; i++){
						if(reinforcementsModel[i] != null){
							reinforcementsModel[i].UpdateModel();
						}
					}
				}

				// 合体スキル
				foreach(MonsterModel[] models in coopSkillModelList){
					if(models != null){
						for(int i = 0; i < models.Length; i++){
							if(models[i] != null){
								models[i].UpdateModel();
							}
						}
					}
				}

				//敵モデル表示回転
				for(int i = 0; i < enemyModel.Length; i++) {
                    if (enemyModel[i] != null) {
				        enemyModel[i].UpdateModel();
                    }
                }

				//敵HP表示回転
				enemyHpMng.UpdateGuage();

				//モンスターフレームアニメーション設定
				for(int i = 0; i < monsterFrame.Length; i++){
					// A full gauge turns emission on. IsSE keeps the charge sound from playing
					// again every frame while the gauge stays full; it is not cleared here.
					monsterFrame[i].UpdateSkillGuage();
					if(monsterFrame[i].IsMax()) {
						monsterFrame[i].Emission = true;
						if(monsterFrame[i].IsSE == false){
							monsterFrame[i].IsSE = true;
							int index = monsterFrame[i].GetSeIndex();
							PlaySE(SoundManager.SEID.skill_charge_e,0.0f,0,index);
						}
					}
					else {
						monsterFrame[i].Emission = false;
					}
				}

				// ラベル数字用
				plMng.UpdateMng();

				alertMask.Update();

				//スタック共通処理
				RotateStackMonsters();

				// ボスアテンション共通処理
				BossWarningUpdate();

				// 初心者救済スキル
				BeginnerAutoSkillEffectUpdate();
			}

			//エフェクトリスト再生
			PlayAttackDataList();

			//エフェクトキャッシュの更新
			effectCache.UpdateAndReleaseDeadObject();

			// Effect playback and the shake manager are updated even when IsInit is false, but
			// never while paused.
			if (shakeManager != null) {
				shakeManager.UpdateShake();
			}
		}

		// This flag holds the result of UpdateCondition, which is passed on to the condition
		// icons.
		bool bResult = false;

		//バトル状態処理

		switch(state){
		//ロード
		case Battle.Load_e:
			//Atlasをロード
			if(CheckLoadedMonster() == true) {
				// Heroes and enemies are created only once both the monster assets and the
				// background report loaded, so this case is retried every frame until both are
				// ready.
				if(CheckLoadBG() == true) {
					//主人公、敵を作成
					List<string> assetNameList = CreateHero();
					// The hero asset names are kept in heroEffect so that later stages can reload
					// them without creating the heroes again.
					heroEffect = assetNameList.ToArray();
					assetNameList.AddRange(CreateEnemy(currentStageNo));
					LoadBattleEffects(assetNameList);

					//ステータスを作る
					CreateBG();

					//スキル表示系
					InitBattle();

					//敵HP設定
					SetEnemyHpBar();

					// 初心者吹き出し演出
					LoadBeginnerAutoSkillEffect();
					
					// レイドボスのHPを保存しておく
					startRaidBossHp = AllEnemyHp;
					if(Debug.isDebugBuild && SceneBase._config.isShowConsole) {
						Debug.Log("startBossHp:" + startRaidBossHp);
					}

					// The state advances to LoadComp_e only when DebugErrorCheck returns false;
					// otherwise it stays in Load_e.
					if(DebugErrorCheck() == false){
						isInit = true;
						State = Battle.LoadComp_e;
					}
				}
			}
			break;
		case Battle.LoadMotion_e:
			break;
		case Battle.NextQuestLoad_e:
			// This loads the next stage's enemies while keeping the current heroes. The new enemy
			// assets are added to the hero effects, and then the camera and model animations are
			// started and paused right away.
			if(CheckLoadedMonster() == true) {

				List<string> assetNameList = new List<string>();
				assetNameList.AddRange(heroEffect);
				assetNameList.AddRange(CreateEnemy(currentStageNo));				
				CheckNextEffect(assetNameList);
				// エフェクトロード
				LoadBattleEffects(assetNameList);
				SetEnemyHpBar();

				//カメラ移動
				PlayCameraAnim(2);					// ENEMY
				PauseCameraAnim();

				//モデル移動
				PlayModelsAnim(2);					// ENEMY
				PauseModelsAnim();

				isInit = true;
				// Clearing the target means no enemy is selected when the next stage begins.
				AttackTarget = 0;
				State = Battle.NextQuestLoadComp_e;
			}
			break;
		case Battle.NextQuestMotionLoad_e:
			break;
		//操作可能
		case Battle.Idle_e:
			// The beginner auto-skill fires once, on the first Idle frame where input-driven
			// skills are allowed, and then the flag is cleared.
			if(isEnterFalling && sceneObnerixMain.CanUseSkillForInput()) {
				UseBeginnerAutoSkill();
				isEnterFalling = false;
			}
			BindPreemptiveEnemyPopup();
			break;
		case Battle.Move_e:
			ProcessMoving();
			break;
		case Battle.HeroDieBefore_e:
			break;
		case Battle.HeroDie_e:
			// 敵のスキルを一旦キャンセルする
			if(0 < mEnemySkillUseModels.Count){
				DoEnemySkillCancel();
			}
			break;
		case Battle.EnemyDieWait_e:
			if(CheckEnemyStop()){
				InitVictory();	// ステートManageで止める
			}
			break;
		case Battle.VictoryBefore_e:
			countTime += deltaTime;
			// With a treasure the wait is 0.5 s; without one, it is 1.0 s before moving to
			// Victory_e.
			if(0.5f < countTime){
				if(treasureInfo.IsTreasure == true){
					State = Battle.Victory_e;
					treasureInfo.Move();
				}
				else {
					if(1.0f < countTime) {
						State = Battle.Victory_e;
						treasureInfo.Move();
					}
				}
			}
			break;
		case Battle.Victory_e:
			if(treasureInfo.IsEnd()){
				State = Battle.VictoryEnd_e;
			}
			break;
		//クエストクリア　(全世代生存状態)
		case Battle.Quest_Clear_e:
			break;
		//バトル開始前ヒーロー演出
		case Battle.BattleHero_e:
			//0.5秒時間をおいて演出
			heroDelayCount -= deltaTime;
			if(heroDelayCount <= 0.0f){
				State = Battle.BattleEnemy_e;
				// The hero attack begins after a 0.5 s delay. Its returned last-hit time sets how
				// long the end-wait states will wait, and the enemy delay timer is armed for the
				// next state.
				lastHitTime = StartHeroAttack(battleTurnCount+1);
				enemyDelayCount = ENEMY_ATTACK_DELAY;
				SendWinLose(false);
			}
			break;
		//バトル開始前エネミー演出
		case Battle.BattleEnemy_e:
			//時間をおいて演出
			enemyDelayCount -= deltaTime;
			// The enemy attack starts when the delay runs out, or right away if no enemy has a
			// turn or an escape is finishing.
			if(enemyDelayCount < 0.0f || CheckEnemyAttackTurn() == false || isFinishEscape == true){
				float enemyLastHitTime = StartEnemyAttack(battleTurnCount+1);
				if(0.0f < enemyLastHitTime){
					// The hero's last-hit time is shifted back by the delay that has already
					// passed, and the later of the two finish times is kept. For example, a hero
					// time of 2.0 with a delay D and an enemy time of 1.2 gives max(2.0 − D, 1.2).
					lastHitTime -= ENEMY_ATTACK_DELAY;
				}
				lastHitTime = Mathf.Max(lastHitTime, enemyLastHitTime);
				State = Battle.BattleCondition_e;
				SendWinLose(false);
			}
			break;
		//エネミー攻撃
		case Battle.BattleEnemyAttack_e:
			
			// This starts the stack chain. The enemy attack here counts as its own turn, and if
			// the party is already down, the state at which it died is recorded.
			lastHitTime = StartEnemyAttack(battleTurnCount+1);
			countTime = 0.0f;
			battleTurnCount++;
			if(CheckPartyAliveOriginal() == false)
			{
				deadState = State;
			}
			SendWinLose(false);
			State = Battle.BattleStackAttackEndWait_e;

			break;
		//バトルコンディションを設定
		case Battle.BattleCondition_e:
			//エネミー演出が終了する前にエネミー演出になる可能性がある
			if((CheckHeroAttack(battleTurnCount+1) == true) && CheckEnemyAlive() && CheckPartyAliveOriginal()){
				State = Battle.BattleHero_e;
				heroDelayCount = 0.5f;
			}
			else {
				bResult = UpdateCondition(true);
				UpdateCondiIcon(1,true,bResult);
				battleTurnCount++;
				State = Battle.BattleAttackEndWait_e;
				//エネミー演出が終了する前にエネミー演出になる可能性がある
				if(CheckNextTurn() && CheckEnemyAlive() && CheckPartyAliveOriginal()){
					State = Battle.BattleHero_e;
				}

				if(lastHitTime <= 0.0f){
					State = Battle.Idle_e;
					sendBattleScene(BattleSendType.AttackEnd_e);
					SendWinLose(true);
				}
				countTime = 0.0f;
			}
			break;
		//バトル終了時にエフェクトが終了するまで時間待ち
		case Battle.BattleAttackEndWait_e:
			countTime += deltaTime;
			// This waits for the last hit plus 0.5 s of margin. For example, with lastHitTime 1.2
			// it moves on once countTime passes 1.7.
			if(lastHitTime + 0.5f < countTime){
				State = Battle.Idle_e;
				sendBattleScene(BattleSendType.AttackEnd_e);
			}
			break;
		case Battle.BattleStackAttackEndWait_e:
			countTime += deltaTime;
			if(lastHitTime + 0.5f < countTime){
				// A surviving party goes on to enemy skills; otherwise the death state is recorded
				// and SetStateInHeroDie decides what follows.
				if(CheckPartyAliveOriginal()){
					State = Battle.BattleEnemySkill_e;
				}
				else{
					deadState = State;
					SetStateInHeroDie();
					SendWinLose (true);
				}
			}
			break;
		//スタックエネミー回復
		case Battle.BattleStackRegenerationH_e:
			// The regeneration and poison states each run once and step straight to the next: hero
			// regeneration, enemy regeneration, hero poison, then enemy poison.
			ConditionRegenerationHero();
			State = Battle.BattleStackRegenerationE_e;
			break;
		//スタックエネミー回復
		case Battle.BattleStackRegenerationE_e:
			ConditionRegenerationEnemy();
			State = Battle.BattleStackPoisonH_e;
			break;
		//スタックヒーロー毒
		case Battle.BattleStackPoisonH_e:
			// Hero poison can end the battle, so the party is checked again before enemy poison
			// runs.
			ConditionPoisonHero(true);
			if(CheckPartyAliveOriginal()){
				State = Battle.BattleStackPoisonE_e;
			}
			else{
				deadState = State;
				SetStateInHeroDie();
				SendWinLose (true);
			}
			break;

		//スタックエネミー毒 
		case Battle.BattleStackPoisonE_e:
			ConditionPoisonEnemy(true);
			if(CheckEnemyAliveOriginal()) {
				//TurnEndにする
				State = Battle.TurnEnd_e;
			}
			else {
				//TurnEndにする
				State = Battle.TurnEnd_e;
				SendWinLose(false);
			}
			break;

		//エネミーのスキルを一旦行う
		case Battle.BattleEnemySkill_e:
			// When no enemy skill starts, the stack build begins. Otherwise the state is expected
			// to change from inside the skill handling.
			if(!DoEnemySkillStart())
			{
				//スタックビルド開始
				State = Battle.BattleStackRegenerationH_e;
			}
			break;

		// ターン終了処理
		case Battle.TurnEnd_e:
			ProcessTurnEnd();
			break;

		//スタック演出前
		case Battle.BattleStackBefore_e:
			CheckStackFriendMonster();
			break;
		//スタック演出中
		case Battle.BattleStack_e:
			countTime += deltaTime;

			CheckStackFriendMonster();
			// Release waits until countTime reaches stackTime and then until the gravitation flag
			// is set or twice the stack count in seconds has passed. For example, a stack count of
			// 3 allows up to 6 s.
			if(stackTime <= countTime){
				if(sceneObnerixMain.IsGravitationOver ||
					stackCount * 2 < countTime){
					//まだ攻撃する回数があるか調べる
					if(mStackSlotList.Count > mStackReleaseCount){
						// Each queued slot's damage is released against the hero model at that
						// slot. Both lists must have an entry at mStackReleaseCount for the loop
						// to continue.
						while(mStackSlotList.Count > mStackReleaseCount && 
							mStackIndexList.Count > mStackReleaseCount){
							int damageIndex = mStackSlotList[mStackReleaseCount];
							DoStackReleaseHitDamage(mStackIndexList[mStackReleaseCount],
								stackCount,
								heroModel[damageIndex],
								true);
						}

						// stackTime is raised after each release, so the next release has to wait
						// for later in countTime.
						stackTime++;
						SendWinLose(false);
						State = Battle.BattleStackInterval_e;
					}
				}
			}
			break;
		case Battle.BattleStackInterval_e:
			//遷移中にモンスターたちがガタガタしてしまうのでココで毎フレーム回転している
			CheckStackFriendMonster();

			//スタック後のカメラが移動している間は待つ
			if(!sceneObnerixMain.sceneControledCamera.IsStackCamera){
				//ここで次の攻撃を決める
				mStackReleaseMagni = 0.0f;
				//コンボ数リセット
				comboCount = 0;
				mTetriBonusCombo.OnFailed();
				stackPassageTurn = 0;

				// Reinforcements attack only when slots are queued and an enemy is still alive.
				// Otherwise the stack ends and the enemy attack is set up.
				if(0 < mReinforcementsSlotList.Count && CheckEnemyAlive()){
					//援軍攻撃開始
					ReinforcementsAttackSetUp();
				}
				else{
					//スタック解放終了
					sendBattleScene(BattleSendType.StackEnd_e);
					//エネミー攻撃開始
					EnemyAttackSetUp();
				}
			}
			break;
		//エネミー攻撃前
		case Battle.BattleEnemyAttackBefore_e:
			CheckStackFriendMonster();
            break;
		//ヒーロー復活 戦闘不能復活
		case Battle.HeroRevival_e:
			InitHeroRevival();
			break;
		case Battle.HeroRevivalWait_e:
			break;
		//チェイン攻撃開始
		case Battle.SkillCutIn_e:
			if(alertMask.isFadeEnd()){
				SkillCutInEnd();
			}
			break;
		//スキル攻撃中
		case Battle.SkillFight_e:
		case Battle.SkillShooting_e:
		case Battle.SkillMagic_e:
			// The label manager is cancelled every frame during a skill attack. SkillBack runs
			// once countTime passes skillEndTime.
			if(plMng != null){
				plMng.Cancel();
			}

			countTime += deltaTime;
			if(skillEndTime < countTime){
				SkillBack();
			}
			break;
		//チェイン攻撃間隔
		case Battle.SkillInterval_e:
			break;
		//チェイン攻撃終了
		case Battle.SkillBack_e:
			if(alertMask.isFadeEnd()){
				SkillBackEnd();
			}
			break;
		case Battle.SkillBackEnd_e:
			DoSkillEnd();
			break;

		// スキルのパズル演出が終わっているかどうか
		case Battle.SkillPazzleProcWait_e:
			// This waits until the puzzle area allows skills and no enemy skill starts, and then
			// drops the queued enemy skill users before the stack build begins.
			if(sceneObnerixMain.CanUseSkillForPazzleArea() && 
				!DoEnemySkillStart())
			{
				if(SceneBase._config.isShowConsole) {
					Debug.LogWarning("skill pazzle proc wait");
				}
				mEnemySkillUseModels.Clear();

				//スタックビルド開始
				State = Battle.BattleStackRegenerationH_e;
			}
			break;
		
		////// 援軍 //////
		// フェードイン
		case Battle.ReinforcementsFadeIn_e:
			ChangeHeroToReinforcements();
			break;
		// 援軍攻撃演出
		case Battle.ReinforcementsAttackMotion_e:
			AttackMotionReinforcements();
			break;
		// 援軍攻撃ダメージ
		case Battle.ReinforcementsAttackDamage_e:
			AttackDamageReinforcements();
			break;
		// フェードアウト
		case Battle.ReinforcementsFadeOut_e:
			ChangeReinforcementsToHero();
			break;
			
		////// 合体スキル //////
		case Battle.CoopSkillCheck_e:
			CheckCoopSkill();
			break;

		case Battle.CoopSkillModelIn_e:
			ChangeHeroToCoopSkillModel();
			break;
		case Battle.CoopSkillAsync_e:
			CoopSkillAsyncWait();
			break;
		case Battle.CoopSkillModelOut_e:
			ChangeCoopSkillModelToHero();
			break;

		////// 先制の合体スキル //////
		case Battle.CoopPreemptiveSkillCheck_e:		// 戦闘前確認
			CheckCoopPreemptiveSkill();
			break;
		}

		// ワイファイ率処理
		ProcessWiFi();

		// 吹き出し処理
		if(enemyModel != null){
			UpdateBalloon();

			//選択しているキャラが死んだら別の敵に移る
			if(AttackTarget > 0 && 
				AttackTarget <= enemyModel.Length && 
				enemyModel[AttackTarget-1].IsAliveOriginal() == false){
				SetTargetEnemy(AttackTarget, false);
			}
		}

		// 宝箱
		if(treasureInfo != null){
			treasureInfo.UpdateTreasure();
		}

		// In debug builds, setting isAttack simulates one puzzle attack with a count of 1 and
		// attribute 1. It bumps pazzleTurnCount the same way a real puzzle turn does and then
		// jumps to the hero attack.
		if(Debug.isDebugBuild && isAttack == true){
			if(!CheckStackPerformance () && !CheckSkillPerformance ()) {
				//攻撃
				ObnerixMain.SendParam sendParam = new ObnerixMain.SendParam();
				sendParam.count = 1;
				sendParam.attr = 1;
				pazzleTurnCount++;
				DoHeroAttack(sendParam, pazzleTurnCount, true);
				State = Battle.BattleHero_e;
			}
			isAttack = false;
		}

		DebugDoStack();
	}
protected virtual void HeroHPUpdate(){
		// The HP counter and the gauge are stepped together so that the number and the bar animate
		// in sync.
		heroHpCounter.CountUpdate();
		heroHpGuage.GuageUpdate();
	}
protected virtual void SetStateInHeroDie(){
		// By default a dead party simply returns to Idle; overrides can send it to a different
		// death flow.
		State = Battle.Idle_e;
	}
protected virtual void ProcessHeroBarDamage(MonsterModel target, ulong damage, ulong preDamage, string message){
		// The same damage is taken off both the counter and the gauge before the damage popup is
		// shown.
		heroHpCounter.SubValue(damage);
		heroHpGuage.SubValue(damage);

		PopupHeroDamage(damage, preDamage, target, message);
	}
	protected override void DestroyScene(){

		SoundManager.StopBGM();

		// カメラ
		if(mayaCamera != null){
			SceneBase._resMng.DestroyObject(mayaCamera.gameObject);
		}

		// 背景オブジェクト
		if(bgStage != null){
			// Lists are walked from the end and each slot is nulled after it is destroyed or
			// released, so a second pass finds nothing to free.
			for(int i = bgStage.Count - 1; i >= 0; i--){
				if(bgStage[i] != null){
					GameObject.Destroy(bgStage[i]);
					bgStage[i] = null;
				}
			}
		}

		// バンドル
		if(bgRes != null){
			for(int i = bgRes.Count - 1; i >= 0; i--){
				if(bgRes[i] != null){
					assetBundleMng.releaseAssetBundle(bgRes[i]);
					bgRes[i] = null;
				}
			}
		}

		if(bgMortal != null){
			GameObject.Destroy(bgMortal);
			// The mortal background and its bundle are released as a pair, and both references are
			// cleared.
			if(bgResMortal != null){
				assetBundleMng.releaseAssetBundle(bgResMortal);
			}
			bgMortal = null;
			bgResMortal = null;
		}

		// 光
		if(simpleLight != null){
			GameObject.Destroy(simpleLight);
		}

		// モンスター
		if(heroModel != null){
			for(int i = 0; i < heroModel.Length; i++){
				if(heroModel[i] != null){
					// The character object is removed before the wrapper GameObject is destroyed.
					heroModel[i].RemoveChrObject();
					GameObject.Destroy(heroModel[i].gameObject);
					heroModel[i] = null;
				}
			}
		}

		if(reinforcementsModel != null){
			for(int i = 0; i < reinforcementsModel.Length; i++){
				if(reinforcementsModel[i] != null){
					reinforcementsModel[i].RemoveChrObject();
					GameObject.Destroy(reinforcementsModel[i].gameObject);
					reinforcementsModel[i] = null;
				}
			}
		}

		foreach(MonsterModel[] models in coopSkillModelList){
			if(models != null){
				for(int i = 0; i < models.Length; i++){
					if(models[i] != null){
						models[i].RemoveChrObject();
						GameObject.Destroy(models[i].gameObject);
						models[i] = null;
					}
				}
			}
		}

		DestroyEnemyObject();

		if(modelsParent != null){
			GameObject.Destroy(modelsParent.gameObject);
		}

		//アイコン画像解放
		for(int i = iconRes.Count - 1; 0 <= i; i--){
			// Icon bundles are released in reverse order; the list itself is kept, but its slots
			// are nulled.
			assetBundleMng.releaseAssetBundle(iconRes[i]);
			iconRes[i] = null;
		}

		// effectsXXのエフェクトリスト
		if(loadEffects != null && loadEffects.Count != 0){
			loadEffects.Clear();
		}

		//エフェクトリソース解放
		effectCache.releaseEffectMap();

		if(modelsParent != null){
			GameObject.Destroy(modelsParent.gameObject);
		}

		// 横棒
		if(hpBack != null){
			GameObject.Destroy(hpBack);
			hpBack = null;
		}

		// 円
		if(hpCenter != null){
			GameObject.Destroy(hpCenter);
			hpCenter = null;
		}

		//ヒーロー表示用HPラベル
		if(heroHpCounter != null){
			GameObject.Destroy(heroHpCounter.gameObject);
			heroHpCounter = null;
		}

		//ヒーローゲージ
		if(heroHpGuage != null){
			heroHpGuage.DestroyGuage();
			heroHpGuage = null;
		}

		//ヒーローHP円ゲージ
		if(heroHpBack != null){
			GameObject.Destroy(heroHpBack.gameObject);
			heroHpBack = null;
		}

		//敵ゲージ
		if(enemyHpMng != null){
			enemyHpMng.DestroyGuage();
			enemyHpMng = null;
		}

		// MonsterFrame
		if(monsterFrame != null){
			for(int i = 0; i < monsterFrame.Length; i++){
				if(monsterFrame[i] != null){
					GameObject.Destroy(monsterFrame[i].gameObject);
				}
			}
		}
		// The frame cache is cleared along with the frames that were destroyed above.
		monsterFrameCache.Clear();

		// バトルカットイン
		if(cutinPrefab != null){
			SceneBase._guiMng.DestroyUI(cutinPrefab);
		}

		// ボスアテンション
		if(bossWarning != null){
			bwwPos = null;
			bwsPos = null;
			GameObject.Destroy(bossWarning);
			bossWarning = null;
		}

		// 吹き出し
		if(enemyBallon != null){
			for(int i = 0; i < enemyBallon.Length; i++){
				if(enemyBallon[i] != null){
					enemyBallon[i].Destroy();
					enemyBallon[i] = null;
				}
			}
			enemyBallon = null;
		}
		
		// 初心者救済スキル
		if( null != beginnerAutoSkillEffect )
		{
			GameObject.Destroy(beginnerAutoSkillEffect);
			beginnerAutoSkillEffect = null;
		}
		beginnerAutoSkillEffectSprite = null;

		if(nguiPBase != null){
			GameObject.Destroy(nguiPBase);
		}
		if(nguiBBase != null){
			GameObject.Destroy(nguiBBase);
		}
		if(nguiABase != null){
			GameObject.Destroy(nguiABase);
		}

		// 宝箱親
		if(treasureInfo != null){
			DestroyTreasureBox();
			treasureInfo = null;
		}

		//ラベル表示
		if(heroHpLabelUI != null){
			SceneBase._guiMng.DestroyUI(heroHpLabelUI);
			heroHpLabelUI = null;
		}

		//クエストクリアUI
		if(clearUI != null){
			SceneBase._guiMng.DestroyUI(clearUI);
			clearUI = null;
		}

		if(plMng != null){
			plMng.DestroyLabels();
			GameObject.Destroy(plMng.gameObject);
		}

		skillPerData = null;
		loadCountBalloon = null;

		if(obnerixAtlas != null){
			obnerixAtlas = null;
		}

		// The shared references are cleared at the end, so any later access finds null rather than
		// destroyed objects.
		mayaCamera					= null;
		conCamera					= null;
		bgStage						= null;
		bgRes						= null;
		simpleLight					= null;
		heroModel					= null;
		reinforcementsModel			= null;
		enemyModel					= null;
		heroHpCounter				= null;
		heroHpGuage					= null;
		enemyHpMng					= null;
		loadEffects					= null;
		nguiPBase					= null;
		skillFont					= null;
		monsterFrame				= null;
		plMng						= null;
		sceneModeObnerixQuest		= null;
	}

	/// <summary>
	/// This destroys each enemy model and its character object, and then drops the array itself. It
	/// does nothing when enemyModel is already null.
	/// </summary>
	private void DestroyEnemyObject()
	{
		//敵モデル削除
		if(enemyModel != null) {
			for(int i = 0; i < enemyModel.Length; ++i) {
				if(enemyModel[i] != null){
					enemyModel[i].RemoveChrObject();
					GameObject.Destroy(enemyModel[i].gameObject);
					enemyModel[i] = null;
				}
			}
			enemyModel = null;
		}
	}
 	public void ChangeModelsIdle(){
		ChangeHeroIdle();
		ChangeEnemyIdle();
	}
	/// <summary>
	/// Friend models are hidden, and every other hero is shown and cross-faded into its idle pose.
	/// </summary>
	public virtual void ChangeHeroIdle(){
		foreach(MonsterModel hero in heroModel) {
			if(hero == null){
				continue;
			}
			if(hero.IsFriend()){
				hero.SetActiveObject(false);
			}
			else {
				hero.SetActiveObject(true);
				hero.SetStateIdle(false);//Change
				hero.CrossFadeIdle();		//Change
			}
		}
	}
	/// <summary>
	/// Friends and enemies that are no longer alive are hidden; the rest return to idle.
	/// </summary>
	public void ChangeEnemyIdle(){
		foreach(MonsterModel enemy in enemyModel) {
			if(enemy == null){
				continue;
			}
			if(enemy.IsFriend() || !enemy.IsAliveOriginal()){
				enemy.SetActiveObject(false);
			}
			else {
				enemy.SetActiveObject(true);
				enemy.SetStateIdle(false);	//Change
				enemy.CrossFadeIdle();		//Change
			}
		}
	}

	// 汎用
	public void ChangeStateIdle(){
		State = Battle.Idle_e;
		ChangeModelsIdle();
	}
	/// <summary>
	/// Every non-friend hero plays its death animation. Every slot in heroModel must be non-null
	/// here.
	/// </summary>
	public virtual void ChangeHeroDie(){
		
		for(int i = 0; i < heroModel.Length; i++){
			if(!heroModel[i].IsFriend()) {
				heroModel[i].PlayBasicDie();
			}
		}
	}
	/// <summary>
	/// Survivors are moved into the win layout, the win camera and model animations play, and then
	/// the clear sign, three confetti effects and the fade mask are shown before the state is set
	/// to Quest_Clear_e.
	/// </summary>
	public virtual void ChangeQuestClear(){
		//残り移動
		QuestClearReposition();

		//カメラ移動
		PlayCameraAnim(4);					// WIN

		//モデル移動
		PlayModelsAnim(4);					// WIN
		for(int i = 0; i < heroModel.Length; i++){
			if(heroModel[i].IsFriend()) {
				continue;
			}
			heroModel[i].ChangeWin(true);
		}

		// Clear看板
		clearUI = SceneBase._guiMng.InstantiateUI("Clear", nguiABase.transform);
		LoadEffect(COMMON_EFFECT_PATH, CONFETTI4_NAME);
		LoadEffect(COMMON_EFFECT_PATH, CONFETTI5_NAME);
		LoadEffect(COMMON_EFFECT_PATH, CONFETTI6_NAME);
		PlayEffect(COMMON_EFFECT_PATH, CONFETTI4_NAME, nguiABase, new Vector3(0.0f, 100.0f, -20.0f), 8, false);
		PlayEffect(COMMON_EFFECT_PATH, CONFETTI5_NAME, nguiABase, new Vector3(0.0f, 100.0f, -20.0f), 8, false);
		PlayEffect(COMMON_EFFECT_PATH, CONFETTI6_NAME, nguiABase, new Vector3(0.0f, 100.0f, -20.0f), 8, false);

		alertMask.SetRenderQueue(3000);
		alertMask.setFade(0.0f, 0.5f, 0.5f, 
			new Vector3(0.0f, -144.0f, 0.0f),
			new Vector2(640.0f, 672.0f)
		);

		State = Battle.Quest_Clear_e;
	}

	/// <summary>
	/// Non-friend heroes are placed on position slots chosen by their count. For example, two
	/// heroes take slots 1 and 2, and three take slots 0 to 2, in heroModel order. The count must
	/// be between 1 and 4 for the pattern lookup.
	/// </summary>
	public virtual void QuestClearReposition(){

		Transform parent = null;
		int heroCount = GetHeroCountNotFriend();
		int setCount = 0;

		int[][] heroPosPattern = 
			{
				new int[]{1},
				new int[]{1,2},
				new int[]{0,1,2},
				new int[]{0,1,2,3}
			};

				
		for(int i = 0; i < heroModel.Length; i++){
			if(heroModel[i] == null || heroModel[i].IsFriend()) {
				continue;
			}
			parent = modelsParent.transform.Find( HERO_POS_NAME[heroPosPattern[heroCount-1][setCount]]);
			heroModel[i].SetParent(parent);
			heroModel[i].ResetTransform();
			heroModel[i].SetDefaultScale( new Vector3( heroModel[i].MonsterScale,
													heroModel[i].MonsterScale,
													heroModel[i].MonsterScale));
			setCount++;
		}
	}

	public void ChangeHeroStartWait(){

		// Only the first four hero slots are touched, and each of them must be non-null.
		for(int i = 0; i < 4; i++){
			heroModel[i].ChangeStartWait();
		}
	}

	public virtual void ChangeQuestEnd(){
	}

	/// <summary>
	/// Attack countdowns start only for enemies that are idle, unless bForce is set, in which case
	/// every enemy restarts.
	/// </summary>
	public virtual void AttackCountStartAll(bool bForce = false){
		for(int i = 0; i < enemyModel.Length; i++){
			if(enemyModel[i].STATE == MonsterModel.State.Idel_e || bForce){
				enemyModel[i].AttackCountStart(getAttackDelayTime());
				enemyModel[i].SetAttackCountDisp();
			}
		}
	}
	/// <summary>
	/// An escape that is finishing counts as no enemies being alive. Otherwise, the first living
	/// enemy returns true.
	/// </summary>
	public virtual bool CheckEnemyAlive(){
		if(isFinishEscape){
			return false;
		}
		for(int i = 0; i < enemyModel.Length; i++){
			if(enemyModel[i].IsAlive() == true){
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// This is the same check based on IsAliveOriginal. It also returns false when the enemy array
	/// is null.
	/// </summary>
	public virtual bool CheckEnemyAliveOriginal(){
		if(isFinishEscape || enemyModel == null){
			return false;
		}
		for(int i = 0; i < enemyModel.Length; i++){
			if(enemyModel[i].IsAliveOriginal() == true){
				return true;
			}
		}
		return false;
	}

	//敵モンスター達のアニメーションが終わっているかを取得
	public bool CheckEnemyStop(){
		// Friend models are ignored, and any other enemy that is still moving means the enemies
		// have not stopped.
		for(int i = 0; i < enemyModel.Length; i++){
			if(!enemyModel[i].IsStop() && 
				!enemyModel[i].IsFriend()){
				return false;
			}
		}
		return true;
	}
	public virtual void SetEnemyDieMode(){
		// This writes the state field directly rather than going through the State property that
		// is used elsewhere.
		state = Battle.EnemyDieWait_e;
	}
	public bool CheckHeroAlive(){
		// Liveness is read from the HP counter display, whereas CheckHeroAliveOriginal reads
		// HeroHP itself.
		return heroHpCounter.IsAlive();
	}

	public virtual bool CheckHeroAliveOriginal(){
		return 0 < HeroHP;
	}

	public virtual bool CheckPartyAliveOriginal()
	{
		//ヒーローだけの判定
		return CheckHeroAliveOriginal();
	}
	//ヒーロー達がアイドル状態かを取得
	public virtual bool CheckHeroIdle(){
		// This is true when every hero is idle, stopped or a friend. An empty array also yields
		// true.
		for(int i = 0; i < heroModel.Length; i++){
			if((heroModel[i].IsIdle() == true) ||
				(heroModel[i].IsStop() == true) ||
				(heroModel[i].IsFriend() == true)){
				continue;
			}
			return false;
		}
		return true;
	}
	public bool CheckHeroDeathAnimEnd(){
		for(int i = 0; i < heroModel.Length; i++){
			if(heroModel[i].IsPlayDeath()){
				return false;
			}
		}
		return true;
	}

	//死んでいるキャラも含めたすべてのキャラの再生が終わっている
	public bool CheckStartWaitAll(){
		// Stopped and friend heroes are skipped, so dead heroes do not block the check. Every
		// enemy must also pass CheckEnemyStartWait.
		for(int i = 0; i < heroModel.Length; i++){
			if(heroModel[i].IsStop() || heroModel[i].IsFriend()){
				continue;
			}
			if(!heroModel[i].IsStartWait()){
				return false;
			}
		}
		if(!CheckEnemyStartWait()){
			return false;
		}
		return true;
	}

	//エネミー達がアイドル状態かを取得
	public bool CheckEnemyIdle(){
		for(int i = 0; i < enemyModel.Length; i++){
			if((enemyModel[i].IsIdle() == true) ||
				(enemyModel[i].IsStop() == true) ||
				(enemyModel[i].IsFriend() == true)){
				continue;
			}
			return false;
		}
		return true;
	}

	public bool CheckEnemyStartWait(){
		for(int i = 0; i < enemyModel.Length; i++){
			if(!enemyModel[i].IsStartWait()){
				// An enemy that is not in start-wait is skipped only when it is both stopped and a
				// friend.
				if(enemyModel[i].IsStop() && enemyModel[i].IsFriend()){
					continue;
				}
				return false;
			}
		}
		return true;
	}
	//次の攻撃を始められるか
	protected bool CheckNextTurn(){
		// The counts differ when the puzzle side has started a turn that the battle has not yet
		// played.
		if(pazzleTurnCount != battleTurnCount){
			return true;
		}
		return false;
	}
}
