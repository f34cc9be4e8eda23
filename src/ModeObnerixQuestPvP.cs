/*
 * Runs a PvP variant of the quest mode on top of ModeObnerixQuest. It marks the main scene as a
 * PvP battle and starts a BattleQuestPvP sub-scene, which it keeps in both battlePvP and the
 * inherited battle field. It builds an eight-slot enemy equipment from the opponent's stage data
 * and sends continue and end-of-battle handling through PvP scenes. The result ends up in
 * returnParam and turn. InitEnemyEquipment and SetStageExtendInfo dereference battlePvP without a
 * check, so EntryBattleScene must have run before either is called.
 */
using System;
using UnityEngine;

/*!
	@addtogroup Mode
	@{
		@addtogroup ModeObnerixQuestPvP
		@{
*/

/*!
	@brief クエストPvPモード
*/
public class ModeObnerixQuestPvP : ModeObnerixQuest
{
	/*!pvp戦闘に使用されているバトルシーン*/
	protected BattleQuestPvP battlePvP;
	
	//----pvp用---
	MonsterEquipment equipEnemy = new MonsterEquipment();

	//----各クラス独自の処理----
	
	/// <summary>
	/// このシーンが最初に起動された際に呼ばれる Awake 処理。
	/// 全てのSceneObnerixQuestPvP初期化処理終了後に呼び出される。
	/// </summary>
	protected override void AwakeScene()
	{
		base.AwakeScene();
		
		// Set after the base Awake so the flag is applied on top of whatever the base
		// initialization leaves.
		sceneObjObnerixMain.IsPvPBattle = true;		//pvpに設定
	}
	/*!
		@brief 戦闘シーン開始指示
	*/
	protected override void EntryBattleScene()
	{
		// The same instance goes into both fields: base code works through battle, and PvP-only
		// calls use battlePvP.
		battlePvP =  entrySubScene<BattleQuestPvP>();
		battle = battlePvP;
	}
	
	//---pvp専用----
	/// <summary>
	/// リーダースキル発動告知の設定を行う。
	/// </summary>
	/// <param name='post'>
	/// 配置と、その配置に設定されている仲間の情報
	/// </param>
	/// <param name='leaderSkillId'>
	/// 設定されているリーダースキルID
	/// </param>
	protected override void SetLeaderSkillAnnounce( MonsterModel.PartyPost post, UserMonsterData.Info monster, int leaderSkillId )
	{
		// Only the Leader and Vanguard3 posts get an announcement; every other post shows nothing.
		switch (post)
		{
		case MonsterModel.PartyPost.Leader_e:
			sceneObjObnerixMain.SetLeaderSkillAnnounce( ObnerixMain.LeaderSkillAnnounceType.Main_e, monster, leaderSkillId );
			break;
		case MonsterModel.PartyPost.Vanguard3_e:
			sceneObjObnerixMain.SetLeaderSkillAnnounce( ObnerixMain.LeaderSkillAnnounceType.Sub_e, monster, leaderSkillId );
			break;
		}
	}

	/*! 味方モンスターのステータスを更新 */
	protected override void BonusMonsterStatusUpdateMain( MonsterModel.TmpMonsterStatus status )
	{
		EventBonusMonsterStatusUpdateCommon( status, "MAIN_" );
		// Only the main party gets the skill time use count bonus; BonusMonsterStatusUpdateSub
		// does not enable it.
		status.enableSkillTimeUseCountBonus();
	}
	/*! 味方モンスターのステータスを更新 */
	protected override void BonusMonsterStatusUpdateSub( MonsterModel.TmpMonsterStatus status )
	{
		EventBonusMonsterStatusUpdateCommon( status, "SUB_" );
	}
	/*! 敵モンスターのステータスを更新 */
	public override void BonusMonsterStatusUpdateEnemy( MonsterModel.TmpMonsterStatus status )
	{
		// The enemy goes through the base main update and then the same MAIN_ event bonus, so it
		// is boosted like the player's main party.
		base.BonusMonsterStatusUpdateMain( status );
		EventBonusMonsterStatusUpdateCommon( status, "MAIN_" );
		status.enableSkillTimeUseCountBonus();
	}

	public override void EquipmentStatusUpdateEnemy( MonsterModel.TmpMonsterStatus status, int index )
	{
		EquipmentStatusUpdateMain( equipEnemy, status, index );
	}

	public override void InitEnemyEquipment( QuestMonsterData.StageInfoBase stageInfo )
	{
		// If the stage is not StagePvP, both loops are skipped and equipEnemy keeps whatever slots
		// it already had, but InitStatus still runs.
		QuestMonsterData.StagePvP pvpStage = stageInfo as QuestMonsterData.StagePvP;
	
		if ( pvpStage != null )
		{
			QuestMonsterData.Monster[] mainList = pvpStage.GetMonsterList();
			QuestMonsterData.Monster[] subList = pvpStage.equipList;

			int idx = 0;
			int eId = 0;
			int eLeaderId = 0;
			MonsterData.Info mInfo;
			
			// Each list always takes exactly four slots, with null filling a missing array or
			// short length, so the equip list always starts at slot 4. Example: a main list of
			// length 2 sets slots 0 and 1 and nulls slots 2 and 3, and the equip list then fills
			// 4–7.
			for ( int i = 0; i < 4; ++i )
			{
				if ( mainList == null || mainList.Length <= i )	equipEnemy.SetSlotMonsterPvP( idx, null );
				else											equipEnemy.SetSlotMonsterPvP( idx, mainList[i] );
				// A null array entry is still passed to the slot unchanged, but only non-null
				// entries are reported to KPIManager.
				if (mainList != null && mainList.Length > i && mainList[i] != null)
				{
					eId = mainList[i].skillId;
					eLeaderId = mainList[i].skillIdLeader;
					mInfo = MonsterData.GetMonster( mainList[i].monsterId );
					// eId and eLeaderId start as the stored skill ids and are adjusted by
					// reference before being reported.
					battlePvP.getEnemySkillIdUseAndSkillIdLeader( mInfo, ref eId, ref eLeaderId );
					Singleton<KPIManager>.GetInstance().SetOpponentMainSlot(i, (int)mainList[i].monsterId, mainList[i].level, (int)mainList[i].skillRank, eId, eLeaderId, (int)mainList[i].hp, (int)mainList[i].attack, (int)mainList[i].defense);
				}

				idx ++;
			}

			for ( int i = 0; i < 4; ++i )
			{
				if ( subList == null || subList.Length <= i )	equipEnemy.SetSlotMonsterPvP( idx, null );
				else											equipEnemy.SetSlotMonsterPvP( idx, subList[i] );
				if (subList != null && subList.Length > i && subList[i] != null)
				{		
					eId = subList[i].skillId;
					eLeaderId = subList[i].skillIdLeader;
					MonsterData.Info sInfo = MonsterData.GetMonster( subList[i].monsterId );
					battlePvP.getEnemySkillIdUseAndSkillIdLeader(sInfo, ref eId, ref eLeaderId);
					Singleton<KPIManager>.GetInstance().SetOpponentSubSlot(i, (int)subList[i].monsterId, subList[i].level, (int)subList[i].skillRank, eId, eLeaderId, (int)subList[i].hp, (int)subList[i].attack, (int)subList[i].defense);
				}
				
				idx ++;
			}
		}
		
		equipEnemy.InitStatus();
	}

	protected override int GetFriendSkillID()
	{
		// Returns the leader skill of the first non-null member posted as Vanguard3. It returns 0
		// when mainHero is null or no member holds that post.
		int frind_id = 0;
		if (mainHero == null)
		{
			return frind_id;
		}
		foreach (MonsterModel.TmpMonsterStatus value in mainHero)
		{
			if (value == null)
			{
				continue;
			}
			
			if (value.postTag == MonsterModel.PartyPost.Vanguard3_e)
			{
				frind_id = value.skillIdLeader;
				break;
			}
		}

		return frind_id;
	}

	/*! 引数で指定されたスキルが制限に引っかかるかを判定、スキルの種類で判定関数を使い分ける（pvp専用） */
	protected override bool	CheckEnebleHeroLeaderSkill( int skillId )
	{
		// Ids of zero or below count as not enabled, without any skill lookup.
		if ( skillId <= 0 )	return false;
		return SkillData.CheckEnableHeroLeaderSkillPvP( SkillData.GetSkill(skillId) );
	}

	/*! 引数で指定されたスキルが制限に引っかかるかを判定、スキルの種類で判定関数を使い分ける（pvp専用） */
	protected override bool	CheckEnebleHeroSkill( int skillId )
	{
		if ( skillId <= 0 )	return false;
		return SkillData.CheckEnableHeroSkillPvP( SkillData.GetSkill(skillId) );
	}

	/// <summary>
	/// bootMenuDataでセットされた内部パラメータに、固有のパラメータを追加する
	/// </summary>
	/// <param name="baseQuestParam">内部パラメータ基底</param>
	protected override QuestParam	makeQuestParam( QuestParam baseQuestParam )
	{
		if ( baseQuestParam == null ) return baseQuestParam;
			
		// Helper info is cleared for PvP; a null parameter is returned unchanged.
		baseQuestParam.clearHelperInfo();
			
		return baseQuestParam;
	}

	/// <summary>
	/// ゲームオーバー時のリタイア確認メッセージを設定する
	/// </summary>
	protected override void	sceneDialogBoxRetireGameOver()
	{
		// Type 1 uses the training message key with no arguments; every other type inserts
		// RetireBp into the message.
		if ( questParam.PvPPointType == 1 )	sceneDialogBox( "doYouRetirePvPTrainingWhenGameOver", DoYouRetireDelegate, null, new string[]{} );
		else								sceneDialogBox( "doYouRetirePvPWhenGameOver", DoYouRetireDelegate, null, new string[]{ ""+questParam.RetireBp } );
	}

	/// <summary>
	///続行確認ダイアログ作成処理.
	/// </summary>
	protected override void CreateContinueDialog( bool reset = true )
	{
		// The rate is scaled to a percentage, for example 0.25 gives 25. A result of 0 or below
		// selects the NoBonus message keys.
		int bonusParam = CommonUtility.SafeFloatToInt( battlePvP.GetContinueAttackRate(1) * 100 );

		if ( questParam.PvPPointType == 1 )
		{
			if (bonusParam > 0)		sceneDialogBox( "doYouContinuePvPTraining", DialogOnClick, null, new string[]{ "" + bonusParam } );
			else					sceneDialogBox( "doYouContinuePvPTrainingNoBonus", DialogOnClick, null, new string[]{} );
		}
		else
		{
			// The non-training dialogs also show the continue cost and the clipped paid point.
			if (bonusParam > 0)		sceneDialogBox( "doYouContinuePvP", DialogOnClick, null, new string[]{ "" + requireCrystalCountForContinue, "" + bonusParam, "" + userInfo.ClippedPaidPoint } );
			else					sceneDialogBox( "doYouContinuePvPNoBonus", DialogOnClick, null, new string[]{ "" + requireCrystalCountForContinue, "" + userInfo.ClippedPaidPoint } );
		}
	}

	/// <summary>
	/// ステージ開始演出用情報を渡す
	/// </summary>
	protected override void	SetStageExtendInfo()
	{
		base.SetStageExtendInfo();

		// Only in timer mode, the leader skill of deck index 3 can extend the maximum battle time.
		// When that slot is empty, skill id 0 is looked up and a null result is skipped.
		bool isTimerMode = sceneObjObnerixMain.isBattleTimerMode();
		if ( isTimerMode )
		{
			UserMonsterData.Info[] mDeck = questParam.DeckMonster;
			int skillId = mDeck[3] == null ? 0 : mDeck[3].SkillIdLeader;	// the fourth place may be empty
	
			SkillData.Info skillInfo = SkillData.GetSkill(skillId);
			if ( skillInfo != null )
			{
				if ( skillInfo.effectType1 == (int)SkillData.SkillType.MaxBattleTimeUp_e )
				{
					float bonusTime = sceneObjObnerixMain.GetMaxBattleTimer();
					// The skill's effectRandom1 is added to the current maximum; for example, 60
					// plus 15 gives a new maximum of 75.
					bonusTime = bonusTime + skillInfo.effectRandom1;
					sceneObjObnerixMain.setMaxBattleTimer( bonusTime );
				}
			}
		}
		
		// Applied whether or not timer mode is on, using the current stage's StackAvgLine.
		battlePvP.SetStackAvgLine(questParam.getStageInfo(nowStageId).StackAvgLine);
	}
	
	protected override void	continueResetRetryParam( bool resume )
	{
		ContinueBattle.resetRetryParam( resume );
	}
	
	protected override void	entryContinueScene()
	{
		entrySubScene<PvPContinueBattle>( new ContinueBattle.SceneParam( questParam.BattleId, requireCrystalCountForContinue, 0 ) );
	}
	
	protected override void	endContinueSceneNotify( SceneBase endScene, SceneBase.EndResult result )
	{
		// End notifications from any other scene type are ignored.
		if ( endScene.GetType() != typeof(PvPContinueBattle) ) return;

		switch ( result.EndCode )
		{
		case ContinueBattle.EndCode_Success:
			endContinueSceneNotifyNormal();
			// continueCount is synced from ContinueBattle only when the continue succeeds.
			continueCount = ContinueBattle.continueNum;
			break;
		case ContinueBattle.EndCode_ByMino:
			endContinueSceneNotifyByMino();
			break;
		case ContinueBattle.EndCode_Invalid_CP:
			endContinueSceneNotifyByInvalidCP();
			break;
		case ContinueBattle.EndCode_OutOfPeriod:
			// When the dialog is closed, the saved continue key and count are cleared and stored
			// back. The screen then fades out, and the mode exits to the Home menu.
			sceneDialogBox( "errMsgEndMatching", delegate(DialogBoxBase dlg, string key, int buttonIdx )
				{
					InitBackToQuestMode();
					SystemData.StateInfo data = SystemData.State;
					data._continueBattleKey = string.Empty;
					data._continueBattleCount = 0;
					SystemData.State = data;
					sceneSetFadeOut( 1.0f );
					returnParam = new ModeQuest.SceneArgument();
					returnParam.awakeMenu = ModeQuest.MenuId.Home_e;
					returnParam.menuParam = null;
					turn = Turn.ExitWithFadeWait_e;
				}, null, new string[]{}
			);
			break;
		// Any other end code shows the continue dialog again.
		default:
			CreateContinueDialog();
			break;
		}
	}
	
	/// <summary>
	/// コンティニューに必要なCPを取得する
	/// </summary>
	protected override void getContinueChangePoint()
	{
		requireCrystalCountForContinue = ContinueBattle.changePoint;
	}
	
	protected override void entryEndBattleScene( bool isWin )
	{
		SystemData.OptionInfo userOption = SystemData.Option;
		// The battle id is sent only on a win; a loss sends 0.
		int battleId = (isWin) ? questParam.BattleId : 0;

		if ( userOption.sendBattleData )
		{
			// The averages are sent only when the sendBattleData option is on; otherwise both are
			// sent as -1.
			int avgTime = (int)Singleton<KPIManager>.GetInstance().GetAvgTime();
			int avgLine = (int)Singleton<KPIManager>.GetInstance().GetAvgLine();
			entrySubScene<QuestEndPvPBattle>( new QuestEndPvPBattle.Param( battleId, avgTime, avgLine ) );
		}
		else
		{
			entrySubScene<QuestEndPvPBattle>( new QuestEndPvPBattle.Param( battleId, -1, -1 ) );
		}
	}
	
	protected override void	endBattleSceneNotify( SceneBase endScene, SceneBase.EndResult result )
	{
		// The default is the PvP result menu with no parameter; each branch below overwrites it.
		// An unrecognised end code leaves turn unchanged.
		returnParam.awakeMenu = ModeQuest.MenuId.PvPResult_e;
		returnParam.menuParam = null;
		if ( result.EndCode == EndBattleBase<ObneRix.Event.PvP.PvPResult>.END_CODE_NO_ERROR ) {
			var r = result as EndBattleBase<ObneRix.Event.PvP.PvPResult>.Result;	// gameResult not null
			if ( r == null ) {
				Debug.LogError( "result instance is not QuestEndPvPBattle ({0})", result );
				turn = Turn.Abort_e;
			}
			else {
				ObneRix.Event.PvP.PvPResult info = r.battleInfo;
				// The result is given a clone of the user data from battleInfo and the monster id
				// at deck index 0.
				info.oldStatus = battleInfo.UserDataClone;
				info.leaderMonsterId = questParam.DeckMonster[0].monsterId;
				returnParam.menuParam = info;
				turn = Turn.Exit_e;
			}
		}
		else if ( result.EndCode == EndBattleBase<ObneRix.Event.PvP.PvPResult>.END_CODE_TO_QUEST ) {
			returnParam.awakeMenu = ModeQuest.MenuId.Home_e;
			turn = Turn.Exit_e;
		}
		else if ( result.EndCode == EndBattleBase<ObneRix.Event.PvP.PvPResult>.END_CODE_TO_TITLE ) {
			turn = Turn.Abort_e;
		}
	}
	
	/// <summary>
	/// バトルに必要な情報をDBから檜出しして、bootMenuDataにセットする
	/// </summary>
	protected override void CreateBattleInfo()
	{
		// Init runs last, after the helpers have filled battleInfo. It reads battle.BTInfo, so the
		// battle sub-scene must already have been entered.
		battleInfo.Type = BattleInfo.BattleType.PvP_e;
		battleInfo.QuestMst = questParam;
		SetCondition();
		SetBattleInfoMonster();
		SetBattleInfoUserStatus();
		battleInfo.Init( nguiBase, _config, battle.BTInfo );
	}
};
/*
		@}
	@}
*/
