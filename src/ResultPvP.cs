/*
 * Shows the result screen for PvP event battles. It relies on ResultEventBase phases for the win
 * animation, score counting, reward dialog and title bar. StartScene takes the PvPResult out of
 * the option field of the ModeQuestMenu parameter and copies gold, exp, battle points, rewards and
 * the monster to show into base fields. It then builds the win UI whether the battle was won or
 * lost; only the animation name differs. The right button finishes with the Continue end code,
 * unless the reward dialog already set Retry.
 */
using ObneRix;
using ObneRix.Event;
using static ObneRix.Event.PvP;

/// <summary>
/// PVPリザルト処理
/// </summary>
public class ResultPvP : ResultEventBase
{
	/// <summary>
	/// Joined to each label object name to form TxtLib keys, for example "pvpResult" + "GetScore".
	/// </summary>
	private const string TXTLIB_PREFIX = "pvpResult";

	/// <summary>
	/// The order matches r_LabelObjectNames. The first three entries are counted bonus rows,
	/// GetBattlePoint_e and NextScore_e are handed to the base score labels, and LabelMax_e (5)
	/// sizes the label array.
	/// </summary>
	private enum ScoreLabelId
	{
		GetRankingPoint_e = 0,
		NowRankingPoint_e,
		MonsterBonus_e,
		GetBattlePoint_e,
		NextScore_e,
		LabelMax_e,
        BonusMax_e = GetBattlePoint_e,
	}
	
	private readonly string[] r_LabelObjectNames =
	{
		"GetRankingPoint",
		"NowRankingPoint",
		"MonsterBonus",
		"GetScore",
		"NextScore"
	};
	
	/// <summary>
	/// Equals 3, the number of bonus rows counted before the battle point total.
	/// </summary>
	private const int BONUS_MAX = (int)ScoreLabelId.BonusMax_e;

	/// <summary>
	/// 終了コード (Result.getEndCode / setEndCode の値)
	/// </summary>
	private static class EndCode
	{
		public const int Retry_e	= (int)ObneRix.Event.EventTransitionParam.MenuId.checkInEvent_e;	// イベント確認をやり直す(報酬ダイアログで設定される)
		public const int Continue_e	= END_CODE_TO_PVP;	// PvPイベントへ続ける
	}

	private ObneRix.Event.PvP.PvPResult pvpResult;

	protected override void StartScene()
	{
		ModeQuestMenu.Param topParam = this.getIO<ModeQuestMenu.Param>();
		ModeQuest.SceneArgument schoolBattleParam = topParam.option as ModeQuest.SceneArgument;
		ObneRix.Event.PvP.PvPResult param = schoolBattleParam.menuParam as ObneRix.Event.PvP.PvPResult;
		
		pvpResult = param;

		initResultData(param);

		initTitleBar("title_questlist", titleButtonDelegate, false, false);
		ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.left_e, MenuTitleBar.Kind.back_e);
		ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.next_e);
		createResultUI();

		disableMenu();
	}

	private void initResultData(ObneRix.Event.PvP.PvPResult param)
	{
		initResultData(
			param.oldStatus,
			param.status,
			param.getMoney,
			param.getExp);
		
		// 入手バトルポイント
		getScore = param.getBattlePoint;
		// スコア報酬情報
		scoreRewardInfoList = param.scoreRewardInfoList;
		// 報酬あり
		isReward = (scoreRewardInfoList != null) && (scoreRewardInfoList.Length > 1);
		// 積み上げ済みのスコア
		prevTotalScore = param.PrevTotalScore;

		// A positive leader id from the server wins. Otherwise the first monster of the current
		// deck is used, and if the deck is empty or that monster is not found, showMonsterId keeps
		// its earlier value.
		if (param.leaderMonsterId > 0)
		{
			showMonsterId = param.leaderMonsterId;
		}
		else
		{
			ulong[] myDeck = UserData.GetDeck(-1);
			if ((myDeck != null) && (0 < myDeck.Length))
			{
				UserMonsterData.Info leaderMonsterInfo = UserMonsterData.GetMonster(myDeck[0]);
				if (null != leaderMonsterInfo)
				{
					showMonsterId = leaderMonsterInfo.monsterId;
				}
			}
		}

		isBattleWin = param.isWin;
		// The win UI is built in both cases; only the animation chosen here tells a win from a
		// loss.
		playAnimName = param.isWin ? r_WinAnimName : r_DeadAnimName;
	}
	
	// 遷移命令情報を作る
	private ObneRix.Event.PvP.TransitionParam createTransParam(ObneRix.Event.EventTransitionParam.MenuId menuId, int resultCode)
	{
		// Only menuId is filled on the PvP parameter.
		ObneRix.Event.PvP.TransitionParam rtn = new ObneRix.Event.PvP.TransitionParam();
		rtn.menuId = menuId;
		return rtn;
	}

	protected override void endResultFriendRequest() {
		// After the friend request the screen returns to finishing the animation phase rather than
		// taking the base handling.
		finishAnimPhase();
	}

	protected override void createResultUI()
	{
		if (isReward)
		{
			// The ticker message is set only when there is a reward; the win UI is built either
			// way.
			ModeQuestMenu.ticker.setMessage("raidWin");
		}

		createWinUI(ObneRix.Event.PvP.GetGUIPath("PvPResult"));
		
		setPhase(Phase.WinAnim_e);
	}

	protected override void createUniqueWinUI(UnityEngine.Transform root)
	{
		// スコア詳細
		UnityEngine.Transform score = root.Find("Score");
		int labelNum = r_LabelObjectNames.Length;
		scoreLabelList = new UILabel[(int)ScoreLabelId.LabelMax_e];
		// A missing child leaves a null entry in the array. A headline is replaced only when
		// TxtLib returns non-empty text; otherwise the prefab's text is kept.
		for ( int i = 0; i < labelNum; i++) {
			UnityEngine.Transform instance = score.Find(r_LabelObjectNames[i]);
			if (null == instance)
			{
				continue;
			}
			scoreLabelList[i] = findComponent<UILabel>(instance, "point");

			UILabel headLabel = findComponent<UILabel>(instance, "headline");
			
			string txtLibKey = string.Format("{0}{1}", TXTLIB_PREFIX, r_LabelObjectNames[i]);
			string txtLibHeadLabel = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, txtLibKey);
			if ((null != headLabel) && !string.IsNullOrEmpty(txtLibHeadLabel))
			{
				headLabel.text = txtLibHeadLabel;
			}
		}
		scoreLabelGetScore = scoreLabelList[(int)ScoreLabelId.GetBattlePoint_e];
		scoreLabelNextScore = scoreLabelList[(int)ScoreLabelId.NextScore_e];
	}

	// ボーナスのカウント開始
	protected override bool initBonusCount()
	{
		createBonusCount(BONUS_MAX);
		currentBonus = 0;

		// The starting total is the new total minus the gain: a total of 1200 with a gain of 30
		// counts up from 1170 to 1200, without a plus sign.
		int nowRankingPoint = pvpResult.totalRankingPoint - pvpResult.getRankingPoint;

		setBonusValue((int)ScoreLabelId.GetRankingPoint_e, 0, pvpResult.getRankingPoint, true);
		setBonusValue((int)ScoreLabelId.MonsterBonus_e, 0, pvpResult.getBonusBattlePoint, true);
		setBonusValue((int)ScoreLabelId.NowRankingPoint_e, nowRankingPoint, pvpResult.totalRankingPoint, false);
		
		for (int i = 0; i < BONUS_MAX; i++) {
			int val = bonusValues[i].initial;
			string fStr = bonusValues[i].isShowPlus ? "+" : string.Empty;
			// Initial label text gets "+" only where isShowPlus is set and the value is not
			// negative, giving for example "+0" and "1170".
			scoreLabelList[i].text = string.Format("{0}{1}", val < 0 ? string.Empty : fStr, val);
		}
		
		// Skips the leading rows whose bonusValues value is 0; if the first is 0 and the second is
		// not, currentBonus becomes 1. When all three are 0 this returns false and no counting is
		// done.
		for (int i = 0; i < BONUS_MAX; i++) {
			if (0 != bonusValues[i].value) {
				break;
			}
			else {
				currentBonus++;
			}
		}
		return currentBonus < BONUS_MAX;
	}

	protected override void createRewardDialog()
	{
		DialogBase rewardDialog = sceneDialogBox("getRaidReward", rewardDialogDelegate, null, string.Empty);
		if ( null != rewardDialog ) {
			// Button index 1 is marked as the cancel button.
			rewardDialog.SetCancelIndex(1);
		}
		string[] msgParams = new string[] {string.Empty, string.Empty};
		if (isBattleWin)
		{
			string txtRankingPoint = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "unitOfRankingPoint");
			OpponentInfo opponent = (null == pvpResult) ? null : pvpResult.opponentData;
			msgParams[0] = (null == opponent) ? string.Empty : string.Format("{0} {1}{2}", opponent.nickname, opponent.rankingPoint, txtRankingPoint);
		}
		
		msgParams[1] = createScoreRewardText("battlePointReward");
		
		EventUtility.setupRewardDialog(rewardDialog);
		rewardDialog.SetMainText(isBattleWin ? "pvpRewardWin" : "pvpRewardLose", msgParams);
	}
	
	protected override ObneRix.Event.EventTransitionParam titleButtonLeft()
	{
		return createTransParam(ObneRix.Event.EventTransitionParam.MenuId.BackToEventTop_e, 0);
	}

	protected override bool titleButtonRightFinish()
	{
		transParam = createTransParam(ObneRix.Event.EventTransitionParam.MenuId.ToEventRanking_e, 0);
		// Keeps a Retry code set by the reward dialog, so only other codes are replaced with
		// Continue_e.
		if(getEndCode() != (int)EndCode.Retry_e) {
			setEndCode(EndCode.Continue_e);
		}
		setPhase(Phase.Exit_e);
		return true;
	}
}
