/*
 * Shows the result screen for raid battles on top of ResultEventBase, choosing the flow from the
 * raid result code. Continue and lose skip the win UI: they go either to the friend request or
 * straight back to boss details. Win and already won show the win UI with four counted bonus rows.
 * initResultData works out MVP visibility from the exRate string and sets the reward flag from
 * score, damage or finish rewards. The right button in the waiting phase continues to the reward,
 * friend request or finish only when the result is already won.
 */
using UnityEngine;
using ObneRix;
using ObneRix.Event;
using static ObneRix.Event.Raid;

public class ResultRaid : ResultEventBase {
	// レスポンスコード
	public const int RESULT_CONTINUE				= 0;
	public const int RESULT_WIN						= 1;
	public const int RESULT_LOSE					= 2;
	public const int RESULT_ALREADY_WON				= 3;

	/// <summary>
	/// The order matches r_LabelObjectNames: four bonus rows, then GetScore and NextScore.
	/// BonusMax_e equals 4.
	/// </summary>
	private enum ScoreLabelId {
		Discover_e = 0,
		Join_e,
		Mvp_e,
		MonsterBonus_e,
		GetScore_e,
		NextScore_e,
		LabelMax_e,
		BonusMax_e = GetScore_e,
	}
	
	// スコア付加ボーナス種別数
	private const int BONUS_MAX = (int)ScoreLabelId.BonusMax_e;

	private RaidResult raidResult;

	private bool enableMVP = true;
	private UISprite mvpIcon;
	private UISprite discoverIcon;
	private UILabel labelBonds;
	private bool enableBonus;
	private int getBondsValue;
	
	private readonly string[] r_LabelObjectNames =
	{
		"Discover",
		"Join",
		"MVP",
		"MonsterBonus",
		"GetScore",
		"NextScore"
	};

	protected override void StartScene() {
		ModeQuestMenu.Param	topParam = this.getIO<ModeQuestMenu.Param>();
		ModeQuest.SceneArgument schoolBattleParam = topParam.option as ModeQuest.SceneArgument;
		ObneRix.Event.Raid.RaidResult param = schoolBattleParam.menuParam as ObneRix.Event.Raid.RaidResult;

		raidResult = param;

		initResultData(param);
		initTitleBar("title_questlist", titleButtonDelegate, false, false);
		ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.left_e, MenuTitleBar.Kind.back_e);
		ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.next_e);
		createResultUI();

		disableMenu();
	}

	private void initResultData(ObneRix.Event.Raid.RaidResult param) {
		// Sets the event id before any other result data is read.
		EventMonsterBonusData.setEventId(param.eventId);

		initResultData(
			param.oldStatus,
			param.status,
			(int)param.GetGold(),
			(int)param.getExp);
		
		isMaxFriend = param.isMaxFriend;

		// Already won also counts as a win.
		isBattleWin = (param.result == RESULT_WIN) || (RESULT_ALREADY_WON == param.result);

		// 活用率に0以上が入っていたら，貢献ボーナスが無くてもボーナスがついたことになる．
		System.Collections.Generic.Dictionary<string, string> exRateValueList = CommonUtility.decodeGeneralStrOptionParam(param.exRate, '|', '=');
		string valueStr = null;
		float value = 0.0f;
		exRateValueList.TryGetValue("mvp", out valueStr);
		if ( ! string.IsNullOrEmpty(valueStr) ){
			float.TryParse(valueStr, out value);
		}
		enableMVP = (0.0f < value) || ((null == param.scoreInfo) || (0 != param.scoreInfo.mvpScore));

		// Bonusが有効か精査が必要
		enableBonus = isEnableMonsterBonus();

		// コンボポイントを加算されたかどうか？
		getBondsValue = param.raidComboAddValue;

		// 入手スコア
		getScore = param.GetScore;

		// サポートフレンド
		tookHelper = param.helper;
		// スコア報酬情報
		scoreRewardInfoList = param.scoreRewardInfoList;
		// 報酬あり.
		if ( ( ( scoreRewardInfoList != null ) && ( scoreRewardInfoList.Length > 1 ) ) ||
		( ( raidResult.damageRewardInfo != null ) || ( raidResult.finishRewardInfo != null ) ) ) {
			// Only ever set to true here, so an earlier true value is kept.
			isReward = true;
		}
		// 積み上げ済みのスコア
		prevTotalScore = param.PrevTotalScore;
		// Falls back to monster id 1 when there is no boss information.
		showMonsterId = (null == param.raidBossInfo) ? 1 : param.raidBossInfo.monsterId;
	}
	
	// 遷移命令情報を作る.
	private ObneRix.Event.Raid.TransitionParam createTransParam(ObneRix.Event.EventTransitionParam.MenuId menuId, int resultCode) {
		// The battle details are copied only for the continue and lose codes. The calls in this
		// file pass RESULT_CONTINUE for boss details and RESULT_WIN for ranking, so the ranking
		// parameter carries only menuId and result.
		ObneRix.Event.Raid.TransitionParam rtn = new ObneRix.Event.Raid.TransitionParam();
		rtn.menuId = menuId;
		rtn.result = resultCode;
		// 戻る等の場合のみ
		if( resultCode == RESULT_CONTINUE || resultCode == RESULT_LOSE ) {
			rtn.isEnableMonsterBonus = enableBonus;
			rtn.helpCall = raidResult.helpCall;
			rtn.raidBossInfo = raidResult.raidBossInfo;
			rtn.damage = raidResult.damage;
			rtn.damageRewardInfo = raidResult.damageRewardInfo;
			rtn.damageRewardTextFlag = raidResult.damageRewardTextFlag;
			rtn.damageRemaining = raidResult.damageRemaining;
			rtn.getExp = raidResult.getExp;
			rtn.getGold = raidResult.GetGold();
			rtn.getScore = (uint)raidResult.GetScore;
			rtn.getMonsterBonusScore = (uint)raidResult.MonsterBonusScore;
			rtn.loseType = raidResult.loseType;
		}
		return rtn;
	}

	protected override void endResultFriendRequest() {
		int code = raidResult.result;
		// Continue and lose leave from the friend request back to boss details with the survival
		// ticker. Wins take the base handling.
		if( code == RESULT_CONTINUE || code == RESULT_LOSE ) {
			// 敗北.
			transParam = createTransParam(ObneRix.Event.EventTransitionParam.MenuId.BackToBossDetail_e, RESULT_CONTINUE);
			ModeQuestMenu.ticker.setMessage("raidBossSurvival");
			setPhase(Phase.Exit_e);
		} else {
			base.endResultFriendRequest();
		}
	}

	protected override void createResultUI() {
		switch(raidResult.result) {
		case RESULT_CONTINUE:	// 戦闘終了.
		case RESULT_LOSE:	// 敗北時.
			// These outcomes never show the win UI: either the friend request opens or the scene
			// exits to boss details at once.
			if(checkFriendRequest()) {
				// フレンド申請画面.
				InitFriendRequest();
				setPhase(Phase.FriendRequest_e);
			} else {
				transParam = createTransParam(ObneRix.Event.EventTransitionParam.MenuId.BackToBossDetail_e, RESULT_CONTINUE);
				ModeQuestMenu.ticker.setMessage("raidBossSurvival");
				setPhase(Phase.Exit_e);
			}
			break;
		case RESULT_WIN:
		case RESULT_ALREADY_WON:
			ModeQuestMenu.ticker.setMessage("raidWin");
			createWinUI(ObneRix.Event.Raid.GetGUIPath("RaidResultWin"));
			setPhase(Phase.WinAnim_e);
			break;
		}
	}
	
	protected override void createUniqueWinUI(UnityEngine.Transform root) {
		// スコア詳細
		UnityEngine.Transform score = root.Find("Score");
		int labelNum = r_LabelObjectNames.Length;
		scoreLabelList = new UILabel[(int)ScoreLabelId.LabelMax_e];
		// Each named child is looked up without a null check, and its "point" label fills the slot
		// at the same index.
		for ( int i = 0; i < labelNum; i++) {
			UnityEngine.Transform instance = score.Find(r_LabelObjectNames[i]);
			scoreLabelList[i] = findComponent<UILabel>(instance, "point");
		}
		scoreLabelGetScore = scoreLabelList[(int)ScoreLabelId.GetScore_e];
		scoreLabelNextScore = scoreLabelList[(int)ScoreLabelId.NextScore_e];
		
		// 貢献賞と参加賞のアイコン.
		discoverIcon = findComponent<UISprite>(score, "Icon_discover");
		mvpIcon = findComponent<UISprite>(score, "Icon_mvp");
		labelBonds = findComponent<UILabel>(score, "Label_bonds");
		// Hides the monster bonus and MVP rows when they do not apply.
		setScoreObjectVisible(r_LabelObjectNames[(int)ScoreLabelId.MonsterBonus_e], enableBonus);
		setScoreObjectVisible(r_LabelObjectNames[(int)ScoreLabelId.Mvp_e], enableMVP);
	}

	protected override void postWinAnimCallback(WinAnimPhase winPhase) {
		// The bonds text appears only at the count-score or treasure-box step, and only when combo
		// points were gained.
		if(winPhase == WinAnimPhase.CountScore_e || winPhase == WinAnimPhase.ShowTreasureBox_e) {
			// コンボポイントを取得してらラベル.
			if(labelBonds != null && getBondsValue > 0) {
				labelBonds.text = string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "raidBondsUpWithRate"), getBondsValue);
			}
		}
	}

	// ボーナスのカウント開始
	protected override bool initBonusCount() {
		createBonusCount((int)ScoreLabelId.BonusMax_e);
		currentBonus = 0;

		// 貢献賞
		setBonusValue((int)ScoreLabelId.Discover_e, 0, raidResult.DiscoverScore, true);

		// 参加賞
		setBonusValue((int)ScoreLabelId.Join_e, 0, raidResult.ParticipantScore, true);

		// MVP賞
		setBonusValue((int)ScoreLabelId.Mvp_e, 0, raidResult.MvpScore, true);

		// モンスターボーナス
		setBonusValue((int)ScoreLabelId.MonsterBonus_e, 0, raidResult.MonsterBonusScore, true);

		
		// Every bonus row starts at "+0", whatever value it will count to.
		for (int i = 0; i < (int)ScoreLabelId.BonusMax_e; i++) {
			scoreLabelList[i].text = "+0";
		}
		
		// Skips leading bonus rows with a zero value. It returns false when all four are zero.
		for (int i = 0; i < (int)ScoreLabelId.BonusMax_e; i++) {
			if (0 != bonusValues[i].value) {
				break;
			}
			else {
				currentBonus++;
			}
		}

		return currentBonus < (int)ScoreLabelId.BonusMax_e;
	}
	
	protected override void createRewardDialog() {
		DialogBase rewardDialog = sceneDialogBox("getRaidReward", rewardDialogDelegate, null, string.Empty);
		if ( null != rewardDialog ) {
			rewardDialog.SetCancelIndex(1);
		}

		// The second parameter collects damage, finish and score reward texts in that order,
		// skipping the reward parts that are null.
		string[] msgParams = new string[ 2 ];

		msgParams[ 0 ] = raidResult.BossNameWithLv;
		msgParams[ 1 ] = string.Empty;
		if(raidResult.damageRewardInfo != null) {
			msgParams[1] += createRewardText(raidResult.damageRewardInfo, "damageReward");
		}
		if(raidResult.finishRewardInfo != null) {
			msgParams[1] += createRewardText(raidResult.finishRewardInfo, "finishReward");
		}
		msgParams[1] += createScoreRewardText("scoreReward");

		EventUtility.setupRewardDialog(rewardDialog);
		rewardDialog.SetMainText("raidRewardMain", msgParams);
	}
	
	protected override ObneRix.Event.EventTransitionParam titleButtonLeft() {
		// Boss details only for continue or lose. Win, already won and a missing result return
		// null.
		if(raidResult != null) {
			switch(raidResult.result) {
				case RESULT_CONTINUE:
				case RESULT_LOSE:
					// ボス詳細.
					return createTransParam(ObneRix.Event.EventTransitionParam.MenuId.BackToBossDetail_e, RESULT_CONTINUE);
				case RESULT_WIN:
					break;
			}
		}
		return null;
	}

	protected override bool titleButtonRightWaitInput() {
		// The discover and MVP icons are hidden whenever their award was not earned, before the
		// result code is checked.
		if(raidResult.IsDiscoverer == false) {
			if(discoverIcon != null) {
				VersionUtility.SetActive(discoverIcon.gameObject, false);
			}
		}
		if(raidResult.IsMVP == false) {
			if(mvpIcon != null) {
				VersionUtility.SetActive(mvpIcon.gameObject, false);
			}
		}
		// Returning false for every result except already won leaves the button to the base
		// handling.
		if(raidResult.result != RESULT_ALREADY_WON) {
			return false;
		}
		
		if(isReward) {
			// 報酬あり.
			createRewardDialog();
		} else if(checkFriendRequest() == true) {
			// フレンド申請画面.
			InitFriendRequest();
			setPhase(Phase.FriendRequest_e);
		} else {
			titleButtonRightFinish();
		}
		return true;
	}

	protected override bool titleButtonRightFinish() {
		// 次の画面の侵行
		transParam = createTransParam(ObneRix.Event.EventTransitionParam.MenuId.ToEventRanking_e, RESULT_WIN);
		CheckRaidEvent();
		return true;
	}
}
