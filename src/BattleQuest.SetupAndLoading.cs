/*
 * Runs the battle phases that swap reinforcements for heroes, play the reinforcement attack and
 * its damage, and set up each enemy turn. It also loads and builds the battle scene: camera,
 * background, UI panels, effects and hero, reinforcement and enemy models. Callers first store
 * data with SetQuestData, SetHeroData and SetReinforcementsHeroData. Then the LoadBattle coroutine
 * allocates the model arrays, starts their async loads and ends by setting State to Load_e.
 * CreateHero and CreateEnemy then configure the loaded models and return the effect names they
 * use. The timed phases share countTime as a frame-accumulated timer and reinforcementsCount as a
 * step index, and they advance by assigning State.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


public partial class BattleQuest : SceneBase
{
    //-----------------------------------------------------------------------
    protected void ChangeReinforcementsToHero()
    {
        // With no reinforcements the swap animation is skipped and the enemy turn is set up right
        // away.
        if(reinforcementsModel == null)
        {
            sendBattleScene(BattleSendType.StackEnd_e);
            EnemyAttackSetUp();
            return;
        }

        // countTime builds up across frames, so only one model escapes or comes in per
        // FADE_CHANGE_TIME interval.
        countTime += deltaTime;
        if(countTime < FADE_CHANGE_TIME)
        {
            return;
        }

        countTime = 0.0f;

        // First sub-phase: reinforcementsCount walks through the reinforcements, and each one
        // escapes in turn.
        if(reinforcementsCount < reinforcementsModel.Length)
        {
            reinforcementsModel[reinforcementsCount].DoEscape();
            reinforcementsCount++;
        }
        else if(0 < heroModel.Length)
        {
            // Turns the running counter into a hero index once all reinforcements have escaped.
            // With at most 4 reinforcements it subtracts their count; with more it subtracts 4.
            // Example with 3 reinforcements: counter 3 gives hero 0 and counter 5 gives hero 2.
            int heroIndex = (reinforcementsModel.Length <= 4 ? reinforcementsCount - reinforcementsModel.Length : reinforcementsCount - 4);
            // At most the first four heroes come back in. Once the index reaches the hero count or
            // 4, the phase ends.
            if(heroIndex < heroModel.Length &&
               heroIndex < 4)
            {
                heroModel[heroIndex].DoComeIn();
                reinforcementsCount++;
            }
            else if(CheckEnemyAliveOriginal() == true)
            {
                // The reset makes the next use of reinforcementsCount start again from the first
                // model.
                reinforcementsCount = 0;
                sendBattleScene(BattleSendType.StackEnd_e);
                EnemyAttackSetUp();
            }
            else
            {
                SendWinLose(false);
                State = Battle.TurnEnd_e;
            }
        }
    }

    //-----------------------------------------------------------------------
    protected void AttackMotionReinforcements()
    {
        countTime += deltaTime;
        // Each attack waits REINFORCEMENTS_ATTACK_DELAY and also waits for
        // sceneObnerixMain.IsGravitationOver. reinforcementsCount indexes mReinforcementsSlotList,
        // whose entries are indexes into reinforcementsModel, and the range checks keep that
        // lookup in bounds.
        if(countTime >= REINFORCEMENTS_ATTACK_DELAY &&
           sceneObnerixMain.IsGravitationOver == true &&
           reinforcementsCount < mReinforcementsSlotList.Count &&
           reinforcementsCount >= 0)
        {
            MonsterModel monsterModel = reinforcementsModel[mReinforcementsSlotList[reinforcementsCount]];
            monsterModel.DoBattleAttack();
            // When isSubSe is set, only the first attacker plays its attack SE, so one sound
            // covers the whole volley.
            if(isSubSe == true &&
               reinforcementsCount == 0)
            {
                PlaySE(monsterModel.GetBattleAttackSE(),monsterModel.SubEffectTiming,0,monsterModel.SeIndex);
            }
            reinforcementsCount++;
            countTime = 0.0f;
        }

        // Advances once every listed slot has attacked. An empty slot list advances on the first
        // frame.
        if(reinforcementsCount >= mReinforcementsSlotList.Count)
        {
            State = Battle.ReinforcementsAttackDamage_e;
        }
    }

    //-----------------------------------------------------------------------
    protected void AttackDamageReinforcements()
    {
        countTime += deltaTime;
        // A count above zero means the attack motions ran. Resetting it to 0 after applying damage
        // makes the damage happen once while the state waits for its end delay. With an empty slot
        // list no damage is applied.
        if(countTime >= 0.3f &&
           reinforcementsCount > 0 )
        {
            countTime = 0.0f;
            reinforcementsCount = 0;
            foreach(int slot in mReinforcementsSlotList)
            {
                DoStackReleaseHitDamage(slot,stackCount,reinforcementsModel[slot]);
            }
        }

        // countTime was reset when damage was applied, so the end delay is measured from that
        // moment.
        if(countTime >= REINFORCEMENTS_ATTACK_END_DELAY)
        {
            countTime = 0.0f;
            // Loads the magic SE set before playing magic_charge, then hands over to the fade-out
            // state.
            SoundManager.LoadSkillSE(SoundManager.SkillType.magic_e);
            PlaySE(SoundManager.SEID.magic_charge_e,0.0f,0,0);
            State = Battle.ReinforcementsFadeOut_e;
        }
    }


    //-----------------------------------------------------------------------
    protected virtual void CheckCoopSkill()
    {
    }
    //-----------------------------------------------------------------------
    protected virtual void ChangeHeroToCoopSkillModel()
    {
    }
    //-----------------------------------------------------------------------
    protected virtual void CoopSkillAsyncWait()
    {
    }
    //-----------------------------------------------------------------------
    protected virtual void ChangeCoopSkillModelToHero()
    {
    }
    //-----------------------------------------------------------------------
    protected virtual void CheckCoopPreemptiveSkill()
    {
    }

    //-----------------------------------------------------------------------
    protected virtual void EnemyAttackSetUp()
    {
        // After the escape has finished there is no enemy turn, and the battle goes back to idle.
        if(isFinishEscape == true)
        {
            State = Battle.Idle_e;
            return;
        }

        // Reduces the attack wait of every living enemy by 1.0 using mode 1.
        SubEnemyAttackCount(1,1.0f);
        // The enemy balloon is not shown in debug mode.
        if (isDebug == false) {
            ShowEnemyBalloon();
        }

        // ターン数をインクリメント
        AddEnemyAttackNum();

        // 攻撃するか決定
        LotteryEnemySkill();

        // The enemy attack gets the upcoming turn number before pazzleTurnCount is incremented, so
        // both refer to the same turn.
        DoEnemyAttack(pazzleTurnCount + 1);
        pazzleTurnCount++;

        // If the enemies act, turns that attack or use a skill go through
        // BattleEnemyAttackBefore_e after a notification, and other turns go straight to
        // BattleEnemyAttack_e. If the enemies do not act, the attack ends and the state returns to
        // idle.
        if(CheckNextTurn() == true)
        {
            if(CheckEnemyAttackTurn() == true ||
               CheckEnemyUseSkillTurn() == true)
            {
                sendBattleScene(BattleSendType.EnemyAttack_e);
                State = Battle.BattleEnemyAttackBefore_e;
            }
            else
            {
                State = Battle.BattleEnemyAttack_e;
            }
            heroDelayCount = 0.3f;
            SendWinLose(false);
        }
        else
        {
            sendBattleScene(BattleSendType.AttackEnd_e);
            State = Battle.Idle_e;
            SendWinLose(true);
        }
    }

    //-----------------------------------------------------------------------
    protected virtual void DoEnemyAttack(int turn)
    {
        // cameraMotionCount staggers the attackers. Each one gets an offset of count ×
        // BEGINNER_AUTO_SKILL_EFFECT_SHOW_TIME, so the third attacker starts at 2 × that time.
        // delayCounter and intervalCounter stay 0 for everyone.
        int cameraMotionCount = 0;
        float delayCounter = 0.0f;
        float intervalCounter = 0.0f;

        // Runs from the last enemy to the first, so the stagger starts with the highest index.
        for(int i = enemyModel.Length-1 ; 0 <= i ; --i)
        {
            // Enemies listed in mEnemySkillUseModels get no normal attack in this loop.
            if(mEnemySkillUseModels.IndexOf(enemyModel[i]) >= 0)
            {
                continue;
            }
            if(enemyModel[i].CheckEnemyAttack() == true)
            {
                enemyModel[i].Accumulation(4,-1,1,(cameraMotionCount * BEGINNER_AUTO_SKILL_EFFECT_SHOW_TIME),turn,delayCounter,intervalCounter,1.0f);
                enemyModel[i].AttackCountStart(getAttackDelayTime());
                cameraMotionCount++;
            }
        }
    }

    /// <summary>
    /// Increments the attack count of each enemy whose CheckEnemyAttack is true. EnemyAttackSetUp
    /// calls it before LotteryEnemySkill and DoEnemyAttack.
    /// </summary>
    protected virtual void AddEnemyAttackNum()
    {
        for(int i = enemyModel.Length-1 ; 0 <= i ; --i)
        {
            if(enemyModel[i].CheckEnemyAttack() == true)
            {
                enemyModel[i].AddAtkNum();
            }
        }
    }

    /// <summary>
    /// Releases the attack for the given turn on living, non-friend heroes first and then on
    /// living, non-friend enemies.
    /// </summary>
    private void ReleaseAttack(int turn)
    {
        for(int i = 0 ; i < heroModel.Length ; ++i)
        {
            if(heroModel[i].IsAlive() == true &&
               heroModel[i].IsFriend() == false)
            {
                heroModel[i].ReleaseAttack(turn);
            }
        }

        for(int i = 0 ; i < enemyModel.Length ; ++i)
        {
            if(enemyModel[i].IsAlive() == true &&
               enemyModel[i].IsFriend() == false)
            {
                enemyModel[i].ReleaseAttack(turn);
            }
        }
    }

    /// <summary>
    /// Both cases run the same loop and only pass type through to SubAttackWait. Any type other
    /// than 1 or 2 does nothing.
    /// </summary>
    public void SubEnemyAttackCount(int type,float time)
    {
        int i;

        switch(type)
        {
        case 1:
            for(i = 0 ; i < enemyModel.Length ; ++i)
            {
                if(enemyModel[i].IsAlive() == true)
                {
                    enemyModel[i].SubAttackWait(type,time);
                }
            }
            break;
        case 2:
            for(i = 0 ; i < enemyModel.Length ; ++i)
            {
                if(enemyModel[i].IsAlive() == true)
                {
                    enemyModel[i].SubAttackWait(type,time);
                }
            }
            break;
        }
    }

    /// <summary>
    /// Forwards to SubSkillTime for each living enemy. As in SubEnemyAttackCount, types other than
    /// 1 or 2 are ignored.
    /// </summary>
    public void AddEnemySkillTime(int type,float time)
    {
        int i;
        switch(type)
        {
        case 1:
            for(i = 0 ; i < enemyModel.Length ; ++i)
            {
                if(enemyModel[i].IsAlive() == true)
                {
                    enemyModel[i].SubSkillTime(type,time);
                }
            }
            break;
        case 2:
            for(i = 0 ; i < enemyModel.Length ; ++i)
            {
                if(enemyModel[i].IsAlive() == true)
                {
                    enemyModel[i].SubSkillTime(type,time);
                }
            }
            break;
        }
    }

    //-----------------------------------------------------------------------
    public virtual void BattleStart()
    {
        // Unpauses, marks the battle active, starts camera and model animation 1, shows each
        // enemy's attack count and fades in the balloons.
        isPause = false;
        isBattle = true;

        PlayCameraAnim(1);
        PlayModelsAnim(1);

        for(int i = 0 ; i < enemyModel.Length ;++i){
            enemyModel[i].SetAttackCountDisp();
        }
        FadeInEnemyBalloon();
        sendBattleScene(BattleSendType.BattleStart_e);
    }

    //-----------------------------------------------------------------------
    public virtual void MovePerformanceStart()
    {
        // Resumes the camera and model animations if they are still playing; otherwise it starts
        // clip 2 for each. Heroes then start walking.
        State = Battle.Move_e;

        if(IsPlayCameraAnim() == true)
        {
            ResumCameraAnim();
        }
        else
        {
            PlayCameraAnim(2);
        }

        if(IsPlayModelsAnim() == true)
        {
            ResumModelsAnim();
        }
        else
        {
            PlayModelsAnim(2);
        }

        PlayHeroWalkAnim();
    }

    //-----------------------------------------------------------------------
    protected virtual void ProcessMoving()
    {
    }

    //-----------------------------------------------------------------------
    public virtual void PlayHeroWalkAnim()
    {
        // Friend heroes are skipped and do not play the walk cross-fade.
        for(int i = 0 ; i < heroModel.Length ; ++i)
        {
            if(heroModel[i].IsFriend() == true)
            {
                continue;
            }
            heroModel[i].CrossFadeWalk();
        }
    }

    //-----------------------------------------------------------------------
    public bool IsCameraAnimEnd()
    {
        // The camera animation counts as ended as soon as mayaCamera reports it is not playing.
        return (mayaCamera.IsPlay() == false);
    }

    //-----------------------------------------------------------------------
    public bool IsModelsAnimEnd()
    {
        return modelsParent.IsAnimEnd();
    }

    //-----------------------------------------------------------------------
    protected void checkMonsterList()
    {
        // Ensures monsters is never null or empty and has no null entries, so later code can index
        // it. A missing or empty list is logged and replaced by one dummy monster. Null elements
        // are replaced one by one.
        if (monsters == null || monsters.Length<=0) {
            Debug.LogError("errNotFoundEnemy");	// ダミー
            monsters = new QuestMonsterData.Monster[1] {
                new QuestMonsterData.Monster()
            };
            monsters[0].initDummy();
        } else {
            for(int i = 0 ; i < monsters.Length ; ++i )
            {
                if(monsters[i] == null)
                {
                    monsters[i] = new QuestMonsterData.Monster();
                    monsters[i].initDummy();
                }
            }
        }
    }

    //-----------------------------------------------------------------------
    public void SetQuestData(QuestMonsterData data,int stageNo)
    {
        // Stores the quest data, gives it to treasureInfo, then loads and sanitizes the monster
        // list for the stage.
        currentStageNo = stageNo;
        questData = data;

        treasureInfo.SetQuestData(questData);

        monsters = questData.getMonsterList(stageNo);
        checkMonsterList();
    }

    //-----------------------------------------------------------------------
    public void SetStageData(int stageNo)
    {
        // Switches stage without replacing questData, so SetQuestData must have run first.
        currentStageNo = stageNo;

        monsters = questData.getMonsterList(stageNo);
        checkMonsterList();
    }

    //-----------------------------------------------------------------------
    public void SetHeroData(MonsterModel.TmpMonsterStatus[] heroData)
    {
        // Uses the current user's HP, attack and defense as the team stats.
        SetHeroData(
            heroData,
            UserData.info.getHitPoint(),
            UserData.info.getAttackPoint(),
            UserData.info.getDefensePoint());
    }

    //-----------------------------------------------------------------------
    protected virtual bool checkEnableLeaderSkill(MonsterModel.PartyPost partyPost)
    {
        // Only the leader and friend posts can carry a leader skill.
        return (partyPost == MonsterModel.PartyPost.Leader_e      ||
                partyPost == MonsterModel.PartyPost.Friend_e );
    }

    //-----------------------------------------------------------------------
    protected virtual void SetCommonStatusData(MonsterModel.TmpMonsterStatus[] statusData,TeamCondition teamCondition)
    {
        // リーダースキルを格納
        for (int i = 0; i < statusData.Length; i++)
        {
            // Members that cannot carry a leader skill, or whose skill id is -1 or 0, only get the
            // passive skill check. Only eligible members with a real id add leader effects.
            if (!checkEnableLeaderSkill(statusData[i].postTag))
            {
                // 援護モンスターはリーダースキルがない
                CheckPassiveSkillMonsterModel(statusData[i]);
                continue;
            }
            else if(statusData[i].skillIdLeader == -1 ||
                    statusData[i].skillIdLeader == 0)
            {
                CheckPassiveSkillMonsterModel(statusData[i]);
                continue;
            }

            int id = statusData[i].skillIdLeader;

            // In debug builds the leader's skill id, but not the friend's, can be replaced by the
            // Configure value when it is 0 or more.
            if (Debug.isDebugBuild) {
                if (statusData[i].postTag == MonsterModel.PartyPost.Leader_e)
                {
                    Configure config = AccessInstance<Configure>.access();
                    int getSkillId = config.getSafeDevLeaderSkillId();
                    if (0<=getSkillId) {
                        id = getSkillId;
                    }
                }
            }

            // リーダースキルを追加
            SkillData.Info  skillInfo = SkillData.GetSkill(id);
            // The skill is expanded into its nested skills, and only those passing
            // CheckLearderSkill are merged into teamCondition.
            List<SkillData.Info> aList = getNestSkillList(skillInfo);
            foreach (SkillData.Info nestSkill in aList)
            {
                if ( SkillData.CheckLearderSkill(nestSkill) == false )
                    continue;

                int condition = ConvertSkillTypeToCondition(nestSkill);

                // The effect value is rolled by getSkillEffectRandom1 for the Hero_e party group.
                float value = getSkillEffectRandom1(nestSkill, MonsterModelData.PartyGroup.Hero_e);

                // 大将スロット効果を、統合しておく
                teamCondition.SetCondition(
                    nestSkill.skillId,
                    condition,
                    nestSkill.effectParam1_4,             // 効果対象として、色属性 か存在しない属性です
                    nestSkill.effectParam1_3,             // 効果対象として、属性など
                    value,
                    nestSkill.icon,
                    nestSkill.effectOwType,
                    nestSkill.effectOwRank,
                    CheckSkillAdvantage(nestSkill),
                    SkillData.CheckTurnType(nestSkill),
                    false,
                    nestSkill.effectParam1_1,	// コンボ数
                    null,
                    nestSkill.effectOl);
            }

            // パッシブスキルを追加
            CheckPassiveSkillMonsterModel(statusData[i]);
        }
    }

    //-----------------------------------------------------------------------
    public virtual void SetHeroData(
        MonsterModel.TmpMonsterStatus[] heroData,
        uint uHp,uint uAtk,uint uDef)
    {
        // Must run before LoadBattle, because AllocHeroModel and LoadingHeroMonsterModel size and
        // fill the hero models from tmpHeroData. Leader effects are merged into heroLeader.
        tmpHeroData = heroData;
        
        UserHP = uHp;
        UserAttack = uAtk;
        UserDefense = uDef;

        SetCommonStatusData(tmpHeroData,heroLeader);
    }

    //-----------------------------------------------------------------------
    public virtual void SetEnemyDataStatus(MonsterModel.TmpMonsterStatus[] enemyData)
    {
        // The base version only clears enemyLeader. CreateEnemy calls it with the cloned enemy
        // statuses before computing enemy HP.
        enemyLeader.Clear();
    }

    //-----------------------------------------------------------------------
    protected virtual void SetKPIMainSlotStatus()
    {
        for(int i = 0 ; i < heroModel.Length ; ++i)
        {
            // The recorded slot stats use emptyCondition, so they include heroLeader adjustments
            // but no other condition, truncated to int.
            Singleton<KPIManager>.GetInstance().SetMainSlotHp(i,(int)GetCalcMaxHpAdjust(heroModel[i].MstMaxHP,heroModel[i].Attr,emptyCondition,heroLeader));
            Singleton<KPIManager>.GetInstance().SetMainSlotAttack(i,(int)GetCalcAttackAdjust(heroModel[i].Attack,heroModel[i].Attr,emptyCondition,heroLeader));
            Singleton<KPIManager>.GetInstance().SetMainSlotDefense(i,(int)GetCalcDefenseAdjust(heroModel[i].Defense,heroModel[i].Attr,emptyCondition,heroLeader));
        }
    }

    //-----------------------------------------------------------------------
    protected virtual void SetKPIOpponentMainSlotStatus()
    {
    }

    //-----------------------------------------------------------------------
    public void SetSubHeroData(MonsterModel.TmpMonsterStatus[] subData)
    {
        subMonster = subData;
    }

    //-----------------------------------------------------------------------
    public void SetReinforcementsHeroData(MonsterModel.TmpMonsterStatus[] reinforcementsData)
    {
        tmpReinforcementsHeroData = reinforcementsData;
    }

    //-----------------------------------------------------------------------
    public void SetTeamSkill()
    {
        // Does nothing until both the hero data and the team skill object exist.
        if(tmpHeroData == null ||
           heroTeamSkill == null)
        {
            return;
        }

        heroTeamSkill.SetTeamSkill(tmpHeroData);
    }

    //-----------------------------------------------------------------------
    public IEnumerator LoadBattle(UIAtlas obnerixAtlas, string bgID)
    {
        // Yields once, so the loading work begins on the next frame.
        yield return 0;

        this.obnerixAtlas = obnerixAtlas;
        // atlas[0] supplies the boss warning sprites built below.
        atlas = new UIAtlas[2];
        atlas[0] = _resMng.LoadAtlas("pazzle_pickup");
        atlas[1] = _resMng.LoadAtlas("icon_skill");

        LoadCamera();
        // The background id is lowercased before loading, and bg_999 is loaded separately into
        // bgResMortal.
        this.bgID = bgID.ToLower();
        LoadingBG(this.bgID);
        bgResMortal = assetBundleMng.loadBGResource("bg_999");

        GameObject modelsObj = _resMng.CreateObject("Sample/","ModelsParent");
        modelsObj.transform.parent = transform;
        modelsParent = modelsObj.GetComponent<ModelsParent>();

        GameObject battleSkillDataObj = _resMng.LoadObject("Sample/","BattleSkillData") as GameObject;
        skillPerData = battleSkillDataObj.GetComponent<BattleSkillData>();

        // The model arrays must be allocated before LoadingMonsterModel fills them.
        // reinforcementsModel is only allocated when reinforcement data was set.
        AllocHeroModel();
        if(tmpReinforcementsHeroData != null)
        {
            reinforcementsModel = new MonsterModel[tmpReinforcementsHeroData.Length];
        }

        LoadingMonsterModel(currentStageNo);

        //--- Canvas表示用のGameObject生成 ---//

        // パズル用
        nguiPBase = guiMng.CreatePanel("BattlePBase",_uiSysRoot).gameObject;

        // バトル用(ダメージ系とか)
        nguiBBase = guiMng.CreatePanel("BattleBBase",_uiSysRoot).gameObject;

        // アラート用
        nguiABase= guiMng.CreatePanel("BattleABase",_uiSysRoot).gameObject;

        // All three panels sit at the origin of _uiSysRoot.
        nguiPBase.transform.localPosition= new Vector3(0.0f, 0.0f, (0.0f));
        nguiBBase.transform.localPosition = new Vector3(0.0f, 0.0f, (0.0f));
        nguiABase.transform.localPosition = new Vector3(0.0f, 0.0f, (0.0f));

        nguiBBase.GetComponent<UIPanel>().clipping = UIDrawCall.Clipping.SoftClip;
        // The NGUI clip range is (center x, center y, width, height). With battle_bottom_y 100 and
        // battleField_y 400, the clip is 640 wide and spans y 100 to 500 around center 300.
        nguiBBase.GetComponent<UIPanel>().clipRange = new Vector4(0.0f,battle_bottom_y + battleField_y / 2.0f,640.0f,battleField_y);
        nguiBBase.GetComponent<UIPanel>().clipSoftness = new Vector2(1.0f,1.0f);

        skillFont = _resMng.GetFont(Resource.Font.Type.Mode48_e).font;

        CreateHeroHpBar();
        CreateEnemyHpBar();
        CreateHeroSkillBalloon();

        // Popup Object
        GameObject plMngObj = _resMng.CreateObject("Prefabs/UI/Battle/","PopupLabels");
        plMngObj.transform.parent = nguiBBase.transform;
        plMngObj.transform.localScale = Vector3.one;
        plMngObj.transform.localPosition = Vector3.zero;
        plMng = plMngObj.GetComponent<PopupLabelManager>();
        plMng.Init(mainCamera, _screen.ScreenSize, _screen.designWidth, _screen.designHeight);

        // Five battle monster frames are created under the puzzle panel, starting hidden.
        monsterFrame = new MonsterFrameBattle[5];
        for(int i = 0;i < monsterFrame.Length;i++){
            monsterFrame[i] = guiMng.CreateMonsterFrame<MonsterFrameBattle>(nguiPBase.transform,null);
            monsterFrame[i].AwakeFrame();
            VersionUtility.SetActive(monsterFrame[i].gameObject,false);
        }

        // スキルカットイン
        cutinPrefab = guiMng.InstantiateUI("Battle/SkillCutIn",nguiBBase.transform);
        skillCutin = cutinPrefab.GetComponent<SkillCutIn>();
        skillCutin.Hide();

        // ボス警告
        bossWarning =  guiMng.CreateObject("BossWarning",nguiBBase);
        bossWarning.transform.localPosition = new Vector3(0.0f,0.0f,100.0f);

        // The boss warning uses 6 looping warning sprites and 10 text sprites, and both sets go
        // into one 16-entry sprite array.
        bwwPos = new TweenPosition[6];
        bwsPos = new TweenPosition[10];
        bossWarningSprites = new UISprite[bwwPos.Length + bwsPos.Length];

        // スプライトを作ってリストにして、TweenPostionに登録していく
        UISprite sprite = null;
        int spritesCount = 0;
        for(int i = 0;i < bwwPos.Length;++i){
            // Sprites are named warning00 to warning05; only these tweens are set to loop.
            sprite = guiMng.CreateSprite<UISprite>("warning"+i.ToString("00"),bossWarning.gameObject,atlas[0],"alert_warning",Vector3.zero, UIWidget.Pivot.Center);
            bwwPos[i] = AddTweenPosition(sprite.gameObject,UITweener.Method.Linear);
            bwwPos[i].style = UITweener.Style.Loop;
            bwwPos[i].transform.parent = bossWarning.transform;
            bossWarningSprites[spritesCount] = sprite; spritesCount++;
        }
        for(int i = 0;i < bwsPos.Length;++i){
            // The text sprites use alert_boss_emergence01 to alert_boss_emergence10, numbered from
            // i + 1.
            sprite = guiMng.CreateSprite<UISprite>("warning_str"+i.ToString("00"),bossWarning.gameObject,atlas[0],"alert_boss_emergence"+(i+1).ToString("00"),Vector3.zero, UIWidget.Pivot.Center);
            bwsPos[i] = AddTweenPosition(sprite.gameObject,UITweener.Method.Linear);
            bwsPos[i].transform.parent = bossWarning.transform;
            bossWarningSprites[spritesCount] = sprite; spritesCount++;
        }

        // デフォルトは落とす
        BossWaningSetActive(false);

        //  Effect
        loadEffects.Add(_resMng.LoadObject(SHADOW_EFFECT_PATH,SHADOW_NAME));
        // The effects are appended in a fixed order after the shadow: die smoke, aura, target
        // marker, skill stock.
        loadEffects.Add(_resMng.LoadObject(BATTLE_EFFECT_PATH,DIE_SMOKE_NAME));
        loadEffects.Add(_resMng.LoadObject(BATTLE_EFFECT_PATH,AURA_NAME));
        loadEffects.Add(_resMng.LoadObject(BATTLE_EFFECT_PATH,TARGET_MARKER_NAME));
        loadEffects.Add(_resMng.LoadObject(BATTLE_EFFECT_PATH,SKILL_STOCK_EFFECT));

        loadCountBalloon = _resMng.LoadObject("Prefabs/UI/","CountBalloon");

        MakeEnemyBalloon();

        // アラート用マスク
        alertMask.CreateMask(nguiBBase,Color.black);
        alertMask.setFade(0.0f,0.0f);

        treasureInfo.Camera3D = mainCamera;
        // 宝箱アイテムゲット
        treasureInfo.SetTreasureInfo(SceneBase._guiMng.InstantiateUI("TreasureInfo",nguiPBase.transform));

        // お金取得ポップ
        loadMoneyPop = _resMng.LoadObject("Prefabs/UI/Battle/","GetCoin");

        // バフ、デバフアイコン親生成
        buffParentUI = SceneBase._guiMng.InstantiateUI("Battle/BuffIconParent",nguiBBase.transform);
        buffParent = buffParentUI.GetComponent<BattleBuffParent>();
        buffParent.Clear();

        // Layer 8 is applied to the puzzle and battle panels, but not to the alert panel.
        sceneSetLayer(nguiPBase,8);
        sceneSetLayer(nguiBBase,8);

        // Load_e marks setup as issued. The model loads started above run on their own coroutines.
        State = Battle.Load_e;
    }

    //-----------------------------------------------------------------------
    protected virtual void AllocHeroModel()
    {
        // tmpHeroData must already be set by SetHeroData, because its length sizes the array.
        heroModel = new MonsterModel[tmpHeroData.Length];
    }

    //-----------------------------------------------------------------------
    protected virtual void LoadCamera()
    {
        // カメラのPrefabを読み込み
        GameObject cameraObj = _resMng.CreateObject("Prefabs/Camera/","MayaCamera");
        // The camera prefab is parented to this scene object before its child is looked up.
        sceneAddObject(gameObject,cameraObj);

        // GameObject.Find searches active objects scene-wide by name, so MayaCameraChild must be
        // active when this runs.
        GameObject mcamera = GameObject.Find("MayaCameraChild");
        mayaCamera = mcamera.GetComponent<MayaCamera>();
        mayaCamera.receiver = this.gameObject;
        mayaCamera.Initialize(_screen.ViewRect,_screen.designWidth);

        conCamera = cameraObj.GetComponent<ControledCamera>();

        // Camera shakes are applied through the ControledCamera component of the same prefab.
        shakeManager = new BattleShakeManager();
        shakeManager.ShakeCamera = conCamera;

        mainCamera = cameraObj.transform.Find("Camera").GetComponent<Camera>();
    }

    //-----------------------------------------------------------------------
    protected virtual EnemyBalloon.ColorType GetEnemyBalloonColor()
    {
        // The base balloon color is None_e, and overrides can change it.
        return EnemyBalloon.ColorType.None_e;
    }

    //-----------------------------------------------------------------------
    protected virtual void MakeEnemyBalloon()
    {
        // Fills every slot of the existing enemyBallon array with a hidden, unit-scale balloon
        // instance on layer 8 under the battle panel.
        for(int i=0; i< enemyBallon.Length; i++){
            enemyBallon[i] = new EnemyBalloon();
            enemyBallon[i].BalloonColorType = GetEnemyBalloonColor();
            enemyBallon[i].SetPrefab(_resMng.CreateObject("Prefabs/UI/","CountBalloon"));
            sceneAddObject(nguiBBase,enemyBallon[i].Model);
            sceneSetLayer(enemyBallon[i].Model,8);
            enemyBallon[i].SetScale(Vector3.one);
            enemyBallon[i].SetVisible(false);
        }
    }

    //-----------------------------------------------------------------------
    public void LoadNextQuest(int stageNo)
    {
        // Moving to the next quest keeps the hero models, clears every model's attack data and
        // carries pazzleTurnCount into battleTurnCount.
        isInit = false;

        foreach(MonsterModel model in heroModel)
        {
            model.ClearAttackData();
        }
        foreach(MonsterModel model in enemyModel)
        {
            model.ClearAttackData();
        }
        CorrectionCondition();

        battleTurnCount = pazzleTurnCount;

        // Treasure boxes and the coin pop reference are dropped, then only the enemy models are
        // reloaded for the new stage.
        treasureInfo.DestroyTreasureBox();
        loadTreasure = null;
        loadMoneyPop = null;

        currentStageNo = stageNo;
        LoadingEnemyMonsterModel(stageNo);
        State = Battle.NextQuestLoad_e;
        isBattle = false;
    }

    //-----------------------------------------------------------------------
    private void LoadingMonsterModel(int stageNo)
    {
        // Heroes are loaded before enemies.
        LoadingHeroMonsterModel();

        LoadingEnemyMonsterModel(stageNo);
    }

    //-----------------------------------------------------------------------
    protected virtual void LoadingHeroMonsterModel()
    {
        // Each member gets a new GameObject named Hero{i} or Reinforcements{i} with a MonsterModel
        // whose Load coroutine runs asynchronously. Only heroes get an icon resource.
        uint modelID = 0;
        GameObject robj = null;
        for (int i = 0; i < tmpHeroData.Length; i++)
        {
            robj = new GameObject("Hero" + i);
            sceneAddObject(gameObject,robj);

            // The converted id is used for the icon, while the raw modelID goes to Load.
            modelID = MonsterObjectManager.CreateModelID(tmpHeroData[i].modelID);

            heroModel[i] = robj.AddComponent<MonsterModel>();
            StartCoroutine(heroModel[i].Load(tmpHeroData[i].modelID));
            iconRes.Add(assetBundleMng.loadIconResource(Resource.Icon.Group.monster_e,modelID));
        }

        if(tmpReinforcementsHeroData != null)
        {
            for(int i = 0 ; i < tmpReinforcementsHeroData.Length ; ++i)
            {
                robj = new GameObject("Reinforcements" + i);
                sceneAddObject(gameObject,robj);

                modelID = MonsterObjectManager.CreateModelID(tmpReinforcementsHeroData[i].modelID);

                reinforcementsModel[i] = robj.AddComponent<MonsterModel>();
                StartCoroutine(reinforcementsModel[i].Load(tmpReinforcementsHeroData[i].modelID));
            }
        }
    }

    //-----------------------------------------------------------------------
    private void LoadingEnemyMonsterModel(int stageNo)
    {
        GameObject robj = null;

        // バトル中の敵の数
        enemyCount = GetStageEnemyCount(stageNo);

        // 敵の数だけ回す
        if (enemyModel != null)
        {
            // Existing enemy objects are destroyed before the array is replaced, which is what
            // happens on LoadNextQuest.
            DestroyEnemyObject();
        }
        enemyModel = new MonsterModel[enemyCount];
        for (int i = 0; i < enemyCount; i++)
        {
            robj = new GameObject("Enemy" + i);
            sceneAddObject(gameObject,robj);

            enemyModel[i] = robj.AddComponent<MonsterModel>();
            // Each enemy model is chosen by its index in the current stage.
            StartCoroutine(enemyModel[i].Load(GetStageEnemyModelID(i)));
        }
    }

    //-----------------------------------------------------------------------
    protected void LoadingBG(string[] id)
    {
        // Each id for which CheckLoadingBG returns true is skipped. The other ids are added to
        // bgRes.
        for(int i = 0;i < id.Length;i++){
            if(!CheckLoadingBG(id[i])){
                bgRes.Add(assetBundleMng.loadBGResource(id[i]));
            }
        }
    }

    //-----------------------------------------------------------------------
    protected void LoadingBG(string id)
    {
        // Uses the same CheckLoadingBG guard as the array overload, for a single id.
        if(!CheckLoadingBG(id)){
            bgRes.Add(assetBundleMng.loadBGResource(id));
        }
    }

    //-----------------------------------------------------------------------
    protected GameObject CreateModel(string modelID)
    {
        // Delegates to monsModelMng to get the model object.
        return monsModelMng.GetModelObject(modelID);
    }

    //-----------------------------------------------------------------------
	protected virtual List<string> CreateHero()
	{
		// Collects the union of effect names used by heroes and reinforcements, without
		// duplicates, using a linear IndexOf check.
		List<string> allUsingEffect = new List<string>();

		for (int i = 0; i < heroModel.Length; i++)
		{
            MonsterModel model = heroModel[i];
			sceneAddObject(gameObject,model.gameObject);
			sceneSetLayer(model.gameObject,9);
			model.SetBattleQuest(this);
			model.Initialize2();
			model.Group = MonsterModelData.PartyGroup.Hero_e;
			model.SetStatus(tmpHeroData[i]);
            model.SeIndex = i;
            // Slot and SeIndex follow the hero's array position.
            model.Slot = i;

            model.ModelIndex = i;

			// A friend is flagged, put into the friend state and given SeIndex -1.
			if(model.PostTag == MonsterModel.PartyPost.Friend_e)
			{
				model.isFriend = true;
				model.SetStateFriend();
                model.SeIndex = -1;
			}

			// リゾート時は初期化しない
			if (!sceneModeObnerixQuest.isResumeBattle)
			{
				// Leader skill delays are not reset when a battle is resumed.
				SetSkillDelayLeader(heroLeader, model);
			}

			// 敵とのお見合い
			model.SetActiveObject(false);

			List<string> useEffect = model.GetEffectName();
			foreach (string s in useEffect)
			{
				if (allUsingEffect.IndexOf(s) == -1) allUsingEffect.Add(s);
			}
		}

		// attrCount is the number of distinct attributes in the party. Fire, Fire, Water gives 2.
		attrCount = 0;
		List<int> list = new List<int>();
		foreach (MonsterModel model in heroModel)
		{
			if (!list.Contains((int)model.Attr))
			{
				attrCount++;
				list.Add((int)model.Attr);
			}
		}

        // KPI stats are recorded after every hero's status has been set.
        SetKPIMainSlotStatus();

        DeployMonsterFrame();

		// 必ずInitしてあげる
		if (!sceneModeObnerixQuest.isResumeBattle)
		{
			// Adjusted max HP is only recomputed for a fresh battle. SetHeroHP below always runs.
			for ( int i = 0; i < heroModel.Length; ++i )
			{
                MonsterModel model = heroModel[i];
                model.SetAdjustHP(GetCalcMaxHpAdjust(model.MstMaxHP, model.Attr, heroCondition, heroLeader));
            }
		}
		SetHeroHP();

        // Reinforcements are set up like heroes but skip friend handling, leader delay and HP
        // adjustment. Their Slot and SeIndex also start at 0.
        if(reinforcementsModel != null && tmpReinforcementsHeroData != null)
        {
            for(int i = 0 ; i < reinforcementsModel.Length ; ++i)
            {
                MonsterModel model = reinforcementsModel[i];
                sceneAddObject(gameObject,model.gameObject);
                sceneSetLayer(model.gameObject,9);
                model.SetBattleQuest(this);
                model.Initialize2();
                model.Group = MonsterModelData.PartyGroup.Hero_e;
                model.SetStatus(tmpReinforcementsHeroData[i]);
                model.SeIndex = i;
                model.Slot = i;
                model.ModelIndex = i;

                model.SetActiveObject(false);

                List<string> useEffect = model.GetEffectName();
                foreach(string s in useEffect)
                {
                    if (allUsingEffect.IndexOf(s) == -1)
                    {
                        allUsingEffect.Add(s);
                    }
                }
            }
        }

		return allUsingEffect;
	}

	/// <summary>
	/// Sets the HP counter, the gauge and HeroHP all to the full team max HP.
	/// </summary>
	protected virtual void SetHeroHP()
	{
		// バトル中、使える総HP
		uint heroHp = GetHeroTotalMaxHp();

		heroHpCounter.SetValue(heroHp,heroHp);
		heroHpGuage.SetValue(heroHp,heroHp);
		HeroHP = heroHp;
	}

    //-----------------------------------------------------------------------
    private List<string> CreateEnemy(int stageNo)
    {
        List<string> allUsingEffect = new List<string>();

        // バトル中の敵の数
        enemyCount = GetStageEnemyCount(stageNo);

        // AllEnemyHp is reset here and summed again after the leader adjustments below.
        AllEnemyHp = 0;
        MonsterModel.TmpMonsterStatus[] enemyStatus = new MonsterModel.TmpMonsterStatus[enemyCount];

        // 現在のクエストの全ての敵の装備を初期化
        sceneModeObnerixQuest.InitEnemyEquipment(questData.getMonsterInfo(stageNo));

        // 敵の数だけ回す
        for (int i = 0; i < enemyCount; i++)
        {
            // Each enemy status gets equipment and bonus updates before SetStatus copies it into
            // the model.
            MonsterModel.TmpMonsterStatus data  = GetStageEnemyStatus(i);
 
            // 敵の装備を初期化、装備反映
            sceneModeObnerixQuest.EquipmentStatusUpdateEnemy( data, i );
			sceneModeObnerixQuest.BonusMonsterStatusUpdateEnemy( data );


            MonsterModel model = enemyModel[i];

            sceneAddObject(gameObject,model.gameObject);
            sceneSetLayer(model.gameObject,9);

            model.SetBattleQuest(this);
            model.Initialize2();
            model.Group = MonsterModelData.PartyGroup.Enemy_e;
            model.SetStatus(data);
            // Enemy SE indexes are offset by 4 from the hero indexes.
            model.SeIndex = 4 + i;
            model.ModelIndex = i;

            // Unlike heroes, the enemy slot comes from the stage layout rather than the array
            // index.
            model.Slot = GetStageEnemySlot(i);

            // リゾート時は初期化しない
            if (!sceneModeObnerixQuest.isResumeBattle)
            {
            	SetSkillDelayLeader(enemyLeader, model);
            }

            // 敵とのお見合い
            model.SetActiveObject(false);

            List<string> useEffect = model.GetEffectName();
            foreach (string s in useEffect)
            {
                if (allUsingEffect.IndexOf(s) == -1)
                {
                    allUsingEffect.Add(s);
                }
            }

            // The cloned statuses are passed to SetEnemyDataStatus after the loop.
            enemyStatus[i] = model.CloneStatus();
        }
        // Order matters here. enemyCondition is cleared and enemy buffs removed before
        // SetEnemyDataStatus rebuilds enemyLeader, which the HP loop then reads.
        SetKPIOpponentMainSlotStatus();

        //敵全てのHPの計算
        enemyCondition.Clear();

        // 取得バフ、デバフをクリア
        buffParent.ClearEnemy();

        SetEnemyDataStatus(enemyStatus);

        // モンスターのHPを計算する (リーダースキル、エレメントスキルを含む)
        for (int i = 0; i < enemyCount; i++)
        {
            MonsterModel model = enemyModel[i];
            // Each enemy's HP includes leader effects, and AllEnemyHp is the sum of these adjusted
            // values.
            model.SetAdjustHP(GetCalcMaxHpAdjust(model.MstMaxHP, model.Attr, enemyCondition, enemyLeader));
            AllEnemyHp += model.HP;
        }
        return allUsingEffect;
    }
}
