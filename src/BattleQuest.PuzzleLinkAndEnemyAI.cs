/*
 * Connects the battle scene to the falling-block puzzle and runs enemy skill selection.
 * recieveFromObnerixMain takes the puzzle's events (piece locks, line clears, stock releases, turn
 * ends, pauses, skill taps) and turns them into hero attacks, turn counting and battle state
 * changes. sendBattleScene carries results back the other way. Enemy skills run in two steps: one
 * of the lottery methods fills mEnemySkillUseModels, then DoEnemySkillStart or DoEnemySkillCancel
 * empties it. SetResumeData rebuilds HP, conditions, combos and the random generator from saved
 * battle data, so it must run after the models exist.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DRASANEX.ObnerixCore;

public partial class BattleQuest : SceneBase
{
	/// <summary>
	/// Dispatches one puzzle event. Returns false only for a LineFix_e that is refused or does not
	/// move on to the hero phase, or for a skill tap that does not open the dialog. Every other
	/// handled event returns true.
	/// </summary>
	protected virtual bool recieveFromObnerixMain(ObnerixMain.SendParam param)
	{
		switch(param.type) {
		case ObnerixMain.PuzzleSendType.LockCurrentTetrimino_e :
			HealMinoDrop((ObnerixBase.BlockType)param.attr);
			// The piece-glory attack runs only while hero condition 2 is active, and it is aimed
			// at the turn after the current one.
			if(heroCondition.CheckCondition(2)) {
				DoHeroAttack_MinoGlory((ObnerixBase.BlockType)param.userData, pazzleTurnCount+1);
			}
			mMiracleCombo.OnLockCurrentTetrimino();
			break;
		case ObnerixMain.PuzzleSendType.LineComplete_e :
			DoHeroAttack(param, pazzleTurnCount+1);
			PlayLineCompleteHero(param.count);
			break;
		case ObnerixMain.PuzzleSendType.StockRelease_e :
			recieveFromObnerixMainStockRelease(param);
			break;
		case ObnerixMain.PuzzleSendType.BlockFill_e :
			DoDamageTopOut();
			break;
		case ObnerixMain.PuzzleSendType.LineFix_e :
			// A nonzero userData, or a skill performance still playing, refuses the turn end
			// before any counter changes. Neither pazzleTurnCount nor the conditions advance in
			// that case.
			int v = param.userData;
			if(v != 0 || CheckSkillPerformance()){
				return false;
			}
            // The miracle combo's line-fix result is added to the stock release multiplier before
            // the turn counters move.
            mStackReleaseMagni += mMiracleCombo.OnLineFix();
			for(int i = 0; i < enemyModel.Length; i++){
				enemyModel[i].IsDeadTurn = false;
			}
			++pazzleTurnCount;
			heroCondition.AddTurn();
			enemyCondition.AddTurn();
			UpdateSkillTime();
			// stackPassageTurn counts consecutive turn ends with lines still in stock and drops to
			// 0 as soon as the stock is empty.
			if(sceneObnerixMain.getLineStockCount() > 0) {
				++stackPassageTurn;
			}
			else {
                stackPassageTurn = 0;
            }
			// During a battle performance, pending model attacks are cancelled on an attack turn.
			// Conditions are then released for the turns battleTurnCount fell behind, and it is
			// set to one below the puzzle turn. Example: puzzle 5, battle 2 releases 2 turns and
			// sets battle to 4.
			if(CheckBattlePerformance()){
				if(CheckAttackTurn(pazzleTurnCount)) {
					CancelModelsAttackData();
					CancelEffectMotion();
				}
				ReleaseCondition(pazzleTurnCount - battleTurnCount - 1);
				battleTurnCount = pazzleTurnCount - 1;
			}
			// The state moves to the hero phase only when a next turn is due and no stock
			// performance is playing. That is the only LineFix_e path that returns true.
			if(CheckNextTurn()) {
				if(!CheckStackPerformance()) {
					State = Battle.BattleHero_e;
					return true;
				}
			}
			return false;
		case ObnerixMain.PuzzleSendType.Skill_e :
			return recieveFromObnerixMainProcessSkill(param.count);
		case ObnerixMain.PuzzleSendType.Pause_e :
			// Animations are fetched again on each pause event. attr 1 freezes every character
			// animation, and any other value resumes them.
			charaAnims = VersionUtility.GetComponentsInChildren< Animation >(modelsParent);
            if (param.attr == 1) {
				foreach(Animation anim in charaAnims){
					anim.enabled = false;
				}
			} else {
                foreach (Animation anim in charaAnims) {
                    anim.enabled = true;
                }
			}
			break;
		case ObnerixMain.PuzzleSendType.EnemyAttackCutInEnd_e :
			State = Battle.BattleEnemyAttack_e;
			break;
		case ObnerixMain.PuzzleSendType.EnterFalling_e :
			// The falling phase is force-saved only when no enemy holds AI data with a nonzero
			// skill id.
			if(!CheckUseAIInfoNotAttack()) {
				sceneModeObnerixQuest.SaveForceRegist(BattleInfo.BattlePhase.EnterFalling_e);
			}
			isEnterFalling = true;
			break;
		case ObnerixMain.PuzzleSendType.TargetEnemy_e :
            touchTargetEnemy(param.attr, param.count);
			break;
		case ObnerixMain.PuzzleSendType.TimeUpNoStack_e :
            EnemyAttackSetUp();
			sceneModeObnerixQuest.SaveForceRegist(BattleInfo.BattlePhase.EnterFalling_e);
			break;
		case ObnerixMain.PuzzleSendType.TimeUpWifi_e :
			// attr 1 turns the repeating warning on, and any other value turns it off.
			bool v2 = param.attr == 1;
			ActivateWarningRepeat(v2);
			break;
		}
		return true;
	}
    /// <summary>
    /// Maps the tapped party post to a hero slot and opens the confirm dialog for that hero's
    /// skill. It refuses an unknown post, a running skill or stock performance, or a missing skill
    /// record.
    /// </summary>
    protected virtual bool recieveFromObnerixMainProcessSkill(int index) {
        skillUseSlot = GetHeroIDByPostTag(index);
		if(skillUseSlot == -1) {
			return false;
		}
		if(CheckSkillPerformance() || CheckStackPerformance()) {
			return false;
		}
		SkillData.Info skill = SkillData.GetSkill(heroModel[skillUseSlot].SkillID);
		if(skill == null) {
			return false;
		}
		OpenSkillConfirmDialog(skill);
		return true;
	}
	/// <summary>
	/// Starts a stock release. It catches the battle up to the puzzle turn, releasing the
	/// conditions for the turns that lag covered, and drops pending attacks. It then records the
	/// release parameters and updates the statistics counters.
	/// </summary>
	protected virtual void recieveFromObnerixMainStockRelease(ObnerixMain.SendParam param)
	{
		State = Battle.BattleStackBefore_e;
		ReleaseCondition(pazzleTurnCount - battleTurnCount);
		CancelModelsAttackData();
		CancelEffectMotion();
		battleTurnCount = pazzleTurnCount;
		stackCount = param.count;
		attrAtkCount = 0;
		List< int > listAttr = new List< int >();
		// One attacking hero per three stocked lines, rounded up: 7 lines gives (7+2)/3 = 3.
		// attrAtkCount counts the distinct attributes among those first heroes, stopping at the
		// party size.
		int StackAtkCount = (stackCount+2) / 3;
		for(int i=0; i<StackAtkCount; ++i){
			if(i>=heroModel.Length) {break;}
			if(!listAttr.Contains((int)heroModel[i].Attr)){
				++attrAtkCount;
				listAttr.Add((int)heroModel[i].Attr);
			}
		}
        autoStackRelease = param.userData;
		stackAttr = param.attr;
		stackAttackRate = param.rate;
        stackBonusValue = param.bonus;
		mStackReleaseCount = 0;
		// The per-release slot and index lists are emptied so the new release starts with no
		// leftover entries.
		if(mStackSlotList != null) {
			mStackSlotList.Clear();
		}
		if(mStackIndexList != null) {
			mStackIndexList.Clear();
		}
		SetReinforcementsAttackData();
		// Rates are scaled to percent and combined with the three combo totals. Example: rate 1.5
		// and bonus 0.2 give 170, plus the combo rates, then rounded.
		var totalObnerixBonus = Mathf.Round((stackAttackRate + stackBonusValue)*100+mMiracleCombo.TotalRate+mAggressiveCombo.TotalRate+mTetriBonusCombo.TotalRate);
		KPIManager.GetInstance().UpdateMaxValue("highestObnerixBonus", (int)totalObnerixBonus);
		KPIManager.GetInstance().CountUp("totalStackRelease");
		KPIManager.GetInstance().SumValue("totalStackLine", stackCount);
		KPIManager.GetInstance().SumValue("totalObnerixBonus", (int)totalObnerixBonus);
		AchievementCountManager.GetInstance().SumValue("line", stackCount);
	}
	/// <summary>
	/// Finds the hero slot for a party post. A Friend_e request first looks for a hero whose
	/// PostTag is Friend_e, then any tag falls through to a plain match. Returns -1 when no hero
	/// matches.
	/// </summary>
	protected virtual int GetHeroIDByPostTag(int tag)
	{
		if(tag == (int)MonsterModel.PartyPost.Friend_e) {
			for(int i=0; i<heroModel.Length; ++i) {
				if(heroModel[i].PostTag == MonsterModel.PartyPost.Friend_e) {
					return i;
				}
			}
		}
		for(int i=0; i<heroModel.Length; ++i){
			if((int)heroModel[i].PostTag == tag){
				return i;
			}
		}
		return -1;
	}
	public void setObnerixMain(ObnerixMain scene)
	{
		sceneObnerixMain = scene;
	}
	public virtual void setQuestParam(QuestParam param)
	{
		questParam = param;
		questData = questParam.QuestMonsterList;
		treasureInfo.SetQuestData(questData);
	}
	protected void sendBattleScene(BattleSendType type)
	{
		sendBattleScene(type, 0,0,0);
	}
	protected void sendBattleScene(BattleSendType type, int attr)
	{
		sendBattleScene(type, attr, 0,0);
	}
	/// <summary>
	/// Does nothing in debug mode. Otherwise it packs the arguments and calls recieveBattleQuest on
	/// the puzzle scene through sendMessage.
	/// </summary>
	protected void sendBattleScene(BattleSendType type, int attr, int count, float power = 0)
	{
		if(isDebug) return;
		string func = "recieveBattleQuest";
		SendParam param = new SendParam();
		param.type = type;
		param.attr = attr;
		param.count = count;
		param.power = power;
		this.sendMessage<bool, SendParam>(func, sceneObnerixMain, param);
	}
	public void SendSignal(ModeObnerixQuest.Signal signal)
	{
		// Animations are re-enabled first, so a signal also undoes any pause set through Pause_e.
		charaAnims = VersionUtility.GetComponentsInChildren< Animation >(modelsParent);
		foreach(Animation anim in charaAnims){
			anim.enabled = true;
		}
		switch(signal){
		case ModeObnerixQuest.Signal.HeroLose_e :
			sendBattleScene(BattleSendType.HeroLose_e);
			break;
		case ModeObnerixQuest.Signal.QuestClear_e :
			sendBattleScene(BattleSendType.QuestClear_e);
			break;
		case ModeObnerixQuest.Signal.NextStart_e:
			sendBattleScene(BattleSendType.NextStart_e);
			// Starting the next stage unpauses the battle and plays the opening camera and model
			// animations, index 1.
			isPause = false;
			isBattle = true;
			PlayCameraAnim(1);
			PlayModelsAnim(1);
			FadeInEnemyBalloon();
			BossWaningSetActive (false);
			break;
		}
	}
	/// <summary>
	/// Stock attacks are allowed only while an original enemy is alive and the battle is idle.
	/// </summary>
	public bool CheckUseStackAttack()
	{
		if(!CheckEnemyAliveOriginal()){
			return false;
		}
		if(State == Battle.Idle_e)
			return true;
		return false;
	}
	public virtual void setModeObnerixQuest(ModeObnerixQuest scene)
	{
		sceneModeObnerixQuest = scene;
	}
	/// <summary>
	/// Arms the revival sequence. heroRevivalProcess then advances it frame by frame from Init_e
	/// with a zeroed phase timer.
	/// </summary>
	public virtual void changeHeroRevival()
	{
		State = Battle.HeroRevival_e;
		heroRevivalPhase = HeroRevivalPhase.Init_e;
		phaseTime = 0.0f;
	}
	protected virtual void InitHeroRevival()
	{
		HideEnemyBalloon();
		PlayCameraAnim(3);
		PlayModelsAnim(3);
		WinHero();
		State = Battle.HeroRevivalWait_e;
	}
	/// <summary>
	/// Revival steps: Init_e places the camera at a fixed pose and starts the win pose. HeroPose_e
	/// adds frame time until 2 seconds pass, then restores the battle camera, continues the hero,
	/// returns to Idle_e and tells the mode scene that revival ended.
	/// </summary>
	void heroRevivalProcess()
	{
		Transform trans;
		switch(heroRevivalPhase){
		case HeroRevivalPhase.Init_e :
			heroRevivalPhase = HeroRevivalPhase.HeroPose_e;
			phaseTime = 0.0f;
			trans = mainCamera.gameObject.transform;
			trans.position = new Vector3(-1.183442f,-0.04655964f,-31.78587f);
			trans.eulerAngles = new Vector3(343.0302f,326.8464f,-0.00000044632f);
			WinHero();
			break;
		case HeroRevivalPhase.HeroPose_e :
			phaseTime += Time.deltaTime;
			if(phaseTime >= 2.0f){
				trans = mainCamera.gameObject.transform;
				trans.position = new Vector3(3.0f,21.57196f,-64.5238f);
				trans.eulerAngles = new Vector3(13.0f,0,0);
				RevivalHeroContinue();
				State = Battle.Idle_e;
				sceneModeObnerixQuest.heroRevivalEnd();
			}
			break;
		}
	}
    public void initTutorial() {
		
	}
	public void nextTutorial() {
		State = Battle.VictoryEnd_e;
	}
	/// <summary>
	/// Returns null when no hero holds the post; otherwise it returns that hero's skill record,
	/// which may itself be null.
	/// </summary>
	public virtual SkillData.Info GetHeroSkillDataInfo(int id) {
		int index = GetHeroIDByPostTag(id);
		if(index == -1) {
			return null;
		}
		return SkillData.GetSkill(heroModel[index].SkillID);
	}
	protected virtual void resetHeroTotalDamage() {
		heroTotalDamage = 0;
	}
	/// <summary>
	/// Adds to the running damage total and also sums the same amount into the totalDamageFromEnemy
	/// statistic.
	/// </summary>
	protected void addHeroTotalDamage(ulong dmg) {
		heroTotalDamage += dmg;
        KPIManager.GetInstance().SumValue("totalDamageFromEnemy", dmg); 
	}
	protected ulong HeroTotalDamage {
		get {
			return heroTotalDamage;
		}
	}
	/// <summary>
	/// Builds the order in which enemies are tried for skills. Empty slots hold -1. Without the
	/// random option the order is plain slot order. With it, each position is swapped 10 times with
	/// a later position drawn from RandomGenerator, and -1 entries move along with the rest.
	/// </summary>
	protected virtual int[] makeLotteryEnemySkillList()
	{
		int[] list = new int[enemyModel.Length];
		int[] lotteryList = new int[enemyModel.Length];
		if(_config.isEnemySkillOrderRandom)
		{
			for(int i=0; i<enemyModel.Length; ++i)
			{
				if(enemyModel[i] == null)
				{
					list[i] = -1;
				}
				else
				{
					list[i] = i;
				}
			}
			for(int i=0;i<list.Length-1;++i)
			{
				for(int k=0;k<10;++k)
				{
					int temp = list[i];
					int rank = RandomGenerator.Range(i+1, list.Length);
			        list[i] = list[rank];
			        list[rank] = temp;
				}
			}
		}
		else
		{
			for(int i=0; i<enemyModel.Length; ++i)
			{
				if(enemyModel[i] == null)
				{
					lotteryList[i] = -1;
				}
				else
				{
					lotteryList[i] = i;
				}
			}
		}
		return _config.isEnemySkillOrderRandom ? list : lotteryList;
	}
	/// <summary>
	/// Queues the enemies that will use a skill. It goes through the built order, skipping empty,
	/// dead and not-ready enemies and those that lose the AI lottery. An enemy that passes the
	/// lottery but fails the start check has its AI id cleared. Returns whether anything was
	/// queued.
	/// </summary>
	protected virtual bool LotteryEnemySkill()
	{
		int[] list = makeLotteryEnemySkillList();
		mEnemySkillUseModels.Clear();
		for(int i=0; i<list.Length; ++i)
		{
			int slot = list[i];
			if(slot == -1)
			{
				continue;
			}
			MonsterModel model = enemyModel[slot];
			if(!model.IsAliveOriginal()) {
				continue;
			}
			if(!model.CheckEnemyAttack()) {
				continue;
			}
			// monsters is indexed by the same slot as enemyModel.
			QuestMonsterData.Monster qmd = monsters[slot];
			if(!testEnemySkillConditions(model, qmd))
			{
				continue;
			}
			if(checkEnemySkillStart(MonsterModelData.PartyGroup.Enemy_e, model, true)){
				mEnemySkillUseModels.Add(model);
			} else {
				model.ClearAIUniqID();
			}
		}
		return (mEnemySkillUseModels.Count == 0) ? false : true;
	}
	/// <summary>
	/// In debug builds a non-empty configured group id replaces the model's act id, and the 100%
	/// option switches to the debug lottery.
	/// </summary>
	protected virtual bool testEnemySkillConditions(MonsterModel model, QuestMonsterData.Monster questMonsterData)
	{
		string actId = model.AiActId;
		if(Debug.isDebugBuild) {
			Configure config = AccessInstance<Configure>.access();
			actId = (config.useEnemyAIGroupNum != string.Empty) ? config.useEnemyAIGroupNum : model.AiActId;
			if(config.useEnemySkill100Per) {
				return model.LotteryAiForDebug(actId);
			}
		}
		return model.LotteryAi(actId);
	}
	/// <summary>
	/// Tries queued enemies from the front until one skill starts, so at most one skill starts per
	/// call. Failed or dead entries are dropped on the way, and failed ones get a restarted
	/// countdown and a cleared AI id. Entries behind the successful one stay queued for a later
	/// call.
	/// </summary>
	public virtual bool DoEnemySkillStart() {
		bool isResult = false;
		while(mEnemySkillUseModels.Count > 0) {
			MonsterModel model = mEnemySkillUseModels[0];
			if(model != null && model.IsAliveOriginal()) {
				if(DoSkillStart(MonsterModelData.PartyGroup.Enemy_e, model)){
					model.AddUseActCount();
					ObnerixCoreMessaging.GetServer().MessageSend(1091, null);
					model.AttackCountStart(getAttackDelayTime());
					model.SetAttackCountDisp();
					mEnemySkillUseModels.Remove(model);
					isResult = true;
					break;
				} else {
					model.AttackCountStart(getAttackDelayTime());
					model.SetAttackCountDisp();
					model.ClearAIUniqID();
					mEnemySkillUseModels.Remove(model);
				}
			} else {
				mEnemySkillUseModels.Remove(model);
			}
		}
		return isResult;
	}
	public bool IsEnemySkill()
	{
		return (skillGroup == MonsterModelData.PartyGroup.Enemy_e) ? true : false;
	}
	/// <summary>
	/// When a preemptive skill starts, both condition sets have SkipUpdateAll(false) applied and
	/// the puzzle scene is notified.
	/// </summary>
	public bool DoEnemyPreemptiveSkillStart()
	{
		bool ret = DoEnemySkillStart();
		if(ret) {
			heroCondition.SkipUpdateAll(false);
			enemyCondition.SkipUpdateAll(false);
			sendBattleScene(BattleSendType.EnemyPreemptiveSkillStart_e);
		}
		return ret;
	}
	/// <summary>
	/// Restarts the attack countdown of every living queued enemy and clears its AI id, then
	/// empties the queue.
	/// </summary>
	protected virtual void DoEnemySkillCancel()
	{
		foreach(MonsterModel model in mEnemySkillUseModels) {
			if(model != null && model.IsAliveOriginal()){
				model.AttackCountStart(getAttackDelayTime());
				model.SetAttackCountDisp();
				model.ClearAIUniqID();
			}
		}
		mEnemySkillUseModels.Clear();
	}
	public void ClearEnemySkillUseList()
	{
		mEnemySkillUseModels.Clear();
	}
	/// <summary>
	/// Sums OriginalHP over all enemy models and compares it with the starting raid HP.
	/// </summary>
	public uint GetRaidBattleDamage()
	{
		uint hp = 0;
		uint damage = 0;
		if(enemyModel == null)
		{
			return 0;
		}
		foreach(MonsterModel model in enemyModel)
		{
			hp += model.OriginalHP;
		}
		// If the current total HP is above the starting raid HP, zero is reported as damage.
		// Otherwise the damage is the difference, for example a start of 1000 and 700
		// left gives 300. Enemy models are assumed non-null here.
		if(startRaidBossHp < hp)
		{
			damage = 0;
		}
		else
		{
			damage = startRaidBossHp - hp;
		}	
		if(Debug.isDebugBuild && _config.isShowConsole)
		{
			Debug.Log("RaidBattleDamage:" + startRaidBossHp + ", " + hp + ":" + damage);
		}
		return damage;
	}
	public void DoEnemyEscape() {
		foreach(MonsterModel model in enemyModel) {
			if(model != null) {
				model.DoEscape();
			}
		}
	}
	/// <summary>
	/// Plays the line-complete animation on up to lineCount heroes, walking from the last slot
	/// backwards and skipping friends. Example: 2 lines and only the last hero plays means the next
	/// non-friend hero is tried for the second.
	/// </summary>
	protected virtual void PlayLineCompleteHero(int lineCount) {
		int count = lineCount;
		for(int i = heroModel.Length - 1; i >= 0 && count > 0; --i) {
			if(heroModel[i] == null || heroModel[i].IsFriend()) {
				continue;
			}
			if(heroModel[i].DoLineCompleteAnim()) {
				--count;
			}
		}
	}
	/// <summary>
	/// Lists the posts that take part in a stock attack. The row of StackTable for lineCount
	/// (clamped to the last row) caps the count at the main hero count. The friend post goes first
	/// when the main hero count exceeds the non-friend count and lineCount is at least 13. Slots 0,
	/// 1, … fill the remaining entries.
	/// </summary>
	public int[] GetHeroStackMember(int lineCount) {
        int count = GetMainHeroCount();
        bool noFriend = count - GetHeroCountNotFriend() > 0;
        bool isAddFriend = noFriend && !(13 > lineCount);
        int index = (lineCount - 1 >= StackTable.Length) ? StackTable.Length - 1 : lineCount - 1;
        int arrayCount = Mathf.Min(StackTable[index].Length, count);
        int[] result;
        result = new int[arrayCount];
        index = 0;
        if(isAddFriend) {
            result[index++] = (int)MonsterModel.PartyPost.Friend_e;
        }
        int start = 0;
        while(index < arrayCount) {
            result[index++] = start;
            ++start;
        }
        if(Debug.isDebugBuild && _config.isShowConsole) {
            Debug.Log("AttackCount:" + arrayCount);
            foreach(var item in result) {
                Debug.Log(item);
            }
        }
        return result;
    }
    /// <summary>
    /// Restores the battle from saved data. hp_blue is the HP already lost: max 5000 with 3200
    /// saved subtracts 1800 from the gauge and counter and leaves HeroHP at 3200.
    /// </summary>
    public void SetResumeData(BattleInfo.Data data) {
		uint hp = GetHeroTotalMaxHp();
		uint hp_blue = (data.heroHp > hp) ? hp : hp - data.heroHp;
		bool setDeadTurn = false;
		MonsterModel.TmpMonsterStatus mData;
		SkillData.Info skill = null;
		HeroHP = hp - hp_blue;
		heroHpGuage.SubValue(hp_blue);
		heroHpCounter.SubValue(hp_blue);
		for(int i = 0; i < data.enemy.Length; ++i) {
			if(i >= enemyModel.Length) {
				Debug.LogError("Length of 'data.enemy' and 'enemyModel' do not match.");
				break;
			}
			setDeadTurn = false;
			mData = data.enemy[i];
			hp = enemyModel[i].OriginalHP;
			hp_blue = (mData.original > hp) ? hp : hp - mData.original;
			// A saved remaining HP of 0 makes hp_blue equal to the full HP, so the enemy is
			// restored as killed. Damaged enemies get the loss applied and their attack wait
			// restored.
			if(hp == hp_blue) {
				// In the Win_e phase, enemies killed that turn keep the dead-turn flag and drop no
				// treasure. In the other phases, all except the two clear phases may recreate a
				// treasure box.
				if(data.phase == BattleInfo.BattlePhase.Win_e) {
					if(mData.isDeadTurn) {
						setDeadTurn = true;
					} else {
						if(CheckTreasure(enemyModel[i].Slot)) {
							CreateTreasureBox(enemyModel[i].transform.position, enemyModel[i].GetForward());
						}
					}
				} else if(data.phase != BattleInfo.BattlePhase.Clear_e
						&& data.phase != BattleInfo.BattlePhase.ScenarioClear_e) {
					if(CheckTreasure(enemyModel[i].Slot)) {
						CreateTreasureBox(enemyModel[i].transform.position, enemyModel[i].GetForward());
					}
				}
				enemyModel[i].Kill(setDeadTurn);
				enemyModel[i].IsDeadTurn = setDeadTurn;
			} else {
				DoDamageEnemySubHitPoint(enemyModel[i], (ulong)hp_blue, (ulong)hp_blue, false, 0, -1, -1, false);
				enemyModel[i].AttackWait = mData.nowAtkTime;
				enemyModel[i].AttackWaitDisp = mData.nowAtkTime;
			}
			enemyModel[i].SetSkillTimeEx(mData.sTime, mData.sTimeBase, mData.useSkillCount);
			enemyModel[i].UseActCount = mData.useActCount;
			enemyModel[i].AtkNum = mData.atkNum;
		}
		AllEnemyHp = GetAllEnemyHpFromResumeData(data);
		// The first saved starting raid HP is used. In a raid battle with none saved, the current
		// total enemy HP is used instead.
		if(data.startRaidBossHp != null && 0 < data.startRaidBossHp.Length) {
			startRaidBossHp = data.startRaidBossHp[0];
		}
		else if(IsRaidBattle) {
			Debug.LogError("Empty startRaidBossHp");
			startRaidBossHp = AllEnemyHp;
		}
		SetEnemyHpBar();
		for(int i = 0; i < heroModel.Length; ++i) {
			// data.hero is read by the same index as heroModel. The friend hero's skill frame is
			// the Rearguard1_e frame.
			mData = data.hero[i];
			skill = SkillData.GetSkill(mData.skillIdUse);
			int index = (int)((heroModel[i].PostTag == MonsterModel.PartyPost.Friend_e)
								? MonsterModel.PartyPost.Rearguard1_e
								: heroModel[i].PostTag);
			monsterFrame[index].SetTime(mData.sTime);
			if(skill != null) {
				monsterFrame[index].SetSkillIcon(skill.skillIcon);
			}
			if(heroModel[i].SkillTime <= 0.0f) {
				monsterFrame[index].IsSE = true;
			}
		}
		heroCondition = data.heroCon;
		heroLeader = data.heroLCon;
		enemyCondition = data.enemyCon;
		enemyLeader = data.enemyLCon;
		buffParent.SetHeroIconByBattle(heroCondition);
		buffParent.SetEnemyIconByBattle(enemyCondition);
		treasureInfo.SetTreasureInfo(data.coin, data.treasure, data.maxstep, data.step);
		mStackReleaseMagni = data.stackMagni;
		// Missing combo data gives fresh default combos instead of null.
		if(data.miracleCmb != null) {
			mMiracleCombo = new MiracleCombo(data.miracleCmb.combo, data.miracleCmb.rate);
		}
		else {
			mMiracleCombo = new MiracleCombo();
		}
		if(data.aggressiveCmb != null) {
			mAggressiveCombo = new AggressiveCombo(data.aggressiveCmb.combo, data.aggressiveCmb.rate);
		}
		else {
			mAggressiveCombo = new AggressiveCombo();
		}
		if(data.tetribonusCmb != null) {
			mTetriBonusCombo = new ObnerixBonusCombo(data.tetribonusCmb.combo, data.tetribonusCmb.rate);
		}
		else {
			mTetriBonusCombo = new ObnerixBonusCombo();
		}
		stackPassageTurn = data.stackPassageTurn;
		if(data.attackTarget > 0) {
			SetTargetEnemy(data.attackTarget);
		}
		AttackTarget = data.attackTarget;
		// The saved random generator is restored so that later lotteries continue from the saved
		// random sequence.
		RandomGenerator.RandomInstance = data.randomManager;
		deadState = data.deadState;
	}
	/// <summary>
	/// Sums the saved HP of non-null enemy entries. Returns 0 for null data or a null enemy array.
	/// </summary>
	protected virtual uint GetAllEnemyHpFromResumeData(BattleInfo.Data data)
	{
		uint result = 0;
		if(data == null || data.enemy == null) {
			return result;
		}
		for(int i=0; i<data.enemy.Length; ++i) {
			if(data.enemy[i] != null) {
				result += data.enemy[i].hp;
			}
		}
		return result;
	}
	/// <summary>
	/// True only when every hero, reinforcement, cooperative-skill model and enemy has finished
	/// loading. Null reinforcement lists and null coop entries are skipped.
	/// </summary>
	protected bool CheckLoadedMonster()
	{
		foreach(MonsterModel model in heroModel) {
			if(!model.IsLoaded) {
				return false;
			}
		}
		if(reinforcementsModel != null) {
			foreach(MonsterModel model in reinforcementsModel) {
				if(!model.IsLoaded) {
					return false;
				}
			}
		}
		foreach(MonsterModel[] items in coopSkillModelList) {
			if(items != null) {
				foreach(MonsterModel model in items) {
					if(!model.IsLoaded) {
						return false;
					}
				}
			}
		}
		foreach(MonsterModel model in enemyModel) {
			if(!model.IsLoaded) {
				return false;
			}
		}
		return true;
	}
	public void ClearAutoReleaseFlg()
	{
		autoStackRelease = 0;
	}
	/// <summary>
	/// True when any enemy holds an AI id other than -1.
	/// </summary>
	public bool CheckUseAIInfo()
	{
		if(enemyModel == null)
		{
			return false;
		}
		foreach(MonsterModel model in enemyModel)
		{
			if(model.AiUniqID != -1){
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Like CheckUseAIInfo, but counts only AI data with a nonzero skill id.
	/// </summary>
	public virtual bool CheckUseAIInfoNotAttack()
	{
		SkillAIList.Info aiInfo = null;
		if(enemyModel == null)
		{
			return false;
		}
		foreach(MonsterModel model in enemyModel)
		{
			if(model.AiUniqID == -1){
				continue;
			}
			aiInfo = SkillAIList.GetAIDataByID(model.AiUniqID);
			if(aiInfo.skillId != 0) {
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Counts only AI data of type 1 with a nonzero skill id.
	/// </summary>
	public virtual bool CheckUsePreemptiveAIInfo()
	{
		SkillAIList.Info aiInfo = null;
		if(enemyModel == null)
		{
			return false;
		}
		foreach(MonsterModel model in enemyModel)
		{
			if(model.AiUniqID == -1){
				continue;
			}
			aiInfo = SkillAIList.GetAIDataByID(model.AiUniqID);
			if(aiInfo.type == 1 && aiInfo.skillId != 0) {
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Each enemy draws a preemptive AI. The draw is then cancelled by any heroLeader condition 76
	/// entry that matches the skill's first effect type, or has exParam1 0, when its 1–100 lot is
	/// at or below power. Example: power 30 cancels on a lot of 30 or less. Returns whether any AI
	/// id remains.
	/// </summary>
	public virtual bool LotteryAiPreemptive()
	{
		if(enemyModel == null)
		{
			return false;
		}
		TeamCondition.Condition[] condition = heroLeader.GetConditionInfo(76);
		bindPreemptiveEnemyList.Clear();
		foreach(MonsterModel model in enemyModel)
		{
			model.LotteryAiPreemptive();
			if(model.AiUniqID == -1){
				continue;
			}
			SkillAIList.Info aiInfo = SkillAIList.GetAIDataByID(model.AiUniqID);
			int enemySkillEffectType = -1;
			if(aiInfo.skillId > 0) {
				SkillData.Info skillData = SkillData.GetSkill(aiInfo.skillId);
				if(skillData != null) {
					enemySkillEffectType = skillData.effectType1;
				}
			}
			for(int i=0; i<condition.Length; ++i) {
				// A lot is drawn for every entry, even one that does not match, so each entry
				// advances the random sequence.
				uint lot = (uint)RandomGenerator.Range(1, 100);
				if(enemySkillEffectType == condition[i].exParam1 || condition[i].exParam1 == 0) {
					if(lot <= condition[i].power) {
						model.ClearAIUniqID();
						bindPreemptiveEnemyList.Add(model.Slot);
						break;
					}
				}
			}
		}
		return CheckUseAIInfo();
	}
	/// <summary>
	/// Queues preemptive skills. Each enemy with usable AI data gets its SkillID set from that
	/// data; it is queued if the start check passes and has its AI id cleared if not.
	/// </summary>
	public void SetPreemptiveEnemySkill()
	{
		mEnemySkillUseModels.Clear();
		if(_config.isShowConsole) 
		{
			Debug.Log("SetPreemptiveEnemySkill");
		}
		for(int i=0; i<enemyModel.Length; ++i)
		{
			MonsterModel model = enemyModel[i];
			SkillAIList.Info aiInfo = SkillAIList.GetAIDataByID(model.AiUniqID);
			if(model.AiUniqID == -1 || aiInfo == null || aiInfo.skillId <= 0 ) {
				continue;
			}
			model.SkillID = aiInfo.skillId;
	
			if(!checkEnemySkillStart(MonsterModelData.PartyGroup.Enemy_e, model, true))
			{
				if(_config.isShowConsole)
				{
					Debug.Log("先制攻撃なし:" + model.name);
				}
				model.ClearAIUniqID();
			}
			else
			{
				mEnemySkillUseModels.Add(model);
			}
		}
	}
	public void ClearEnemyAIInfo()
	{
		if(enemyModel == null)
		{
			return;
		}
		foreach(MonsterModel model in enemyModel)
		{
			model.ClearAIUniqID();
		}
	}
	/// <summary>
	/// Rolls the condition 77 entries of the model's side against the model's skill effect type,
	/// using the same lot rule as LotteryAiPreemptive. A null model, or no entries, gives false.
	/// </summary>
	public bool IsBindSkill(MonsterModelData.PartyGroup group, MonsterModel model) {
		if(model == null) {
			return false;
		}
		TeamCondition.Condition[] condition;
		if(group == MonsterModelData.PartyGroup.Hero_e) {
			condition = heroCondition.GetConditionInfo(77);
		}
		else {
			condition = enemyCondition.GetConditionInfo(77);
		}
		SkillData.Info skillData = SkillData.GetSkill(model.SkillID);
		int modelSkillEffectType = -1;
		bool isResult = false;
		if(skillData != null) {
			modelSkillEffectType = skillData.effectType1;
		}
		for(int i=0; i<condition.Length; ++i) {
			uint lot = (uint)RandomGenerator.Range(1, 100);
			if(modelSkillEffectType == condition[i].exParam1 || condition[i].exParam1 == 0) {
				if(lot <= condition[i].power) {
					isResult = true;
					break;
				}
			}
		}
		return isResult;
	}
	/// <summary>
	/// Shows the popup once per enemy whose preemptive skill was cancelled, only while idle. The
	/// list is then cleared so the popup does not repeat.
	/// </summary>
	protected void BindPreemptiveEnemyPopup()
	{
		if(State != Battle.Idle_e || bindPreemptiveEnemyList.Count == 0)
		{
			return;
		}
		Localization loc = Localization.instance;
		foreach(MonsterModel model in enemyModel) 
		{
			if(bindPreemptiveEnemyList.Contains(model.Slot))
			{
				PopupEnemyText((loc.Get("BindPreemptive")),model, true);
			}
		}
		bindPreemptiveEnemyList.Clear();
	}
	/// <summary>
	/// Sums monster hpMax per attribute over all quest stages and returns the attribute with the
	/// largest total, or -1 when there is no quest data or no monster. On a tie, the attribute the
	/// dictionary enumerates first wins.
	/// </summary>
	public int getAttributeFromQuestMaxHp()
	{
		if(questParam == null) { return -1; }
		if(questData == null) { return -1; }
		Dictionary<uint,int> attrDict = new Dictionary<uint,int>();
		QuestMonsterData.Monster[] targetMonster = null;
		int stageI,targetI;
		for(stageI = 0; stageI<questParam.StageNum; ++stageI)
		{
			targetMonster = questData.getMonsterList(stageI);
			if(targetMonster == null || targetMonster.Length == 0) { continue; }
			for(targetI = 0; targetI<targetMonster.Length; ++targetI)
			{
				MonsterData.Info monsterInfo = MonsterData.GetMonster(targetMonster[targetI].monsterId);
				if(monsterInfo == null) { continue; }
				int attrHp = 0;
				if(attrDict.TryGetValue(monsterInfo.attribute, out attrHp))
				{
					attrDict[monsterInfo.attribute] = attrHp + monsterInfo.hpMax;
				}
				else
				{
					attrDict.Add(monsterInfo.attribute, monsterInfo.hpMax);
				}
			}
		}
		int targetAttribute = -1;
		int maxHp = -1;
		foreach(KeyValuePair<uint,int> kvp in attrDict)
		{
			if(kvp.Value > maxHp)
			{
				maxHp = kvp.Value;
				targetAttribute = (int)kvp.Key;
			}
		}
		return targetAttribute;
	}
	/// <summary>
	/// Empty hooks that subclasses may override. In this class they do nothing.
	/// </summary>
	protected virtual void ProcessWiFi()
	{
	}
	public virtual void RecievePenaltyMino(int playerId, int pMino) {
	}
	public virtual void SendPenaltyMino(int playerId, int pMino) {
	}
	public virtual void ExecPenaltyMino(int pMino) {
	}
	public virtual void ClearPenaltyMino(int playerId) {
	}
	public virtual void ChangeTargetPenaltyMino(int target) {
	}
	protected virtual void CreateHeroSkillBalloon()
	{
	}
    /// <summary>
    /// Damage after protection, never below 1. Example: 500 against 200 gives 300, and 100 against
    /// 150 gives 1.
    /// </summary>
    protected virtual ulong GetIncomingDamage(ulong damage, ulong protection)
    {
        return damage <= protection ? 1 : (ulong)(((float)(damage - protection) < 1) ? 1 : damage - protection);
    }
    /// <summary>
    /// Debug stock trigger. debugStackAttr 1–7 maps to attribute 0–6. isStack is cleared even when
    /// a performance blocks the run, so each trigger acts at most once.
    /// </summary>
    private void DebugDoStack()
    {
        if(Debug.isDebugBuild && isStack && 1 <= debugStack && 1 <= debugStackAttr && debugStackAttr <= 7)
        {
            if(!CheckStackPerformance() && !CheckSkillPerformance())
            {
                stackCount = debugStack;
                stackAttr = debugStackAttr - 1;
                heroList = GetHeroStackMember(debugStack);
                conCamera.StackCameraStart(stackCount, heroList);
                HideEnemyBalloon();
            }
            isStack = false;
        }
    }
    /// <summary>
    /// In debug builds, the first skill-icon error found on any frame switches the battle to
    /// Error_e and opens a dialog whose callback does nothing.
    /// </summary>
    private bool DebugErrorCheck()
    {
        if(!Debug.isDebugBuild)
        {
            return false;
        }
        MonsterFrameBattle.ErrorCode error = DebugCheckSkillFireIcon();
        if(error != MonsterFrameBattle.ErrorCode.None_e)
        {
            State = Battle.Error_e;
            sceneDialogBox("errBattleDataSkillFireIcon", DebugErrorDelegate, null, new string[0]);
            return true;
        }
        return false;
    }
    private MonsterFrameBattle.ErrorCode DebugCheckSkillFireIcon()
    {
        foreach(MonsterFrameBattle frame in monsterFrame)
        {
            if(frame.Error != MonsterFrameBattle.ErrorCode.None_e)
            {
                return frame.Error;
            }
        }
        return MonsterFrameBattle.ErrorCode.None_e;
    }
    public void DebugErrorDelegate(DialogBoxBase instance, string key, int buttonIdx)
    {
        //nop
    }
}
