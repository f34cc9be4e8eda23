/*
 * Runs an event battle's result screen as two nested state machines. resultPhase selects what
 * UpdateScene does each frame, and winAnimPhase steps the win presentation from the monster motion
 * through gold, exp, bonus and score count-ups to a treasure box and reward dialog. Progress
 * between steps comes from title-bar buttons, dialog callbacks and sub-scene endings routed
 * through EndSubSceneNotify, so many phases only idle until one of these arrives. createWinUI must
 * run before the animation, because it binds the labels, panels and MonsterDisplay that later
 * steps use. Derived classes plug in through the empty virtual hooks for extra UI, bonus setup,
 * reward dialogs and button handling. A raid check can lead to a fade-out, boss encounter and
 * fade-in before Exit_e hands the transition to menuExit.
 */
using UnityEngine;

public class ResultEventBase : Result
{
	//================================================================================
	//enum
	//================================================================================
	protected enum Phase
	{
		Init_e,
		WinAnim_e,			// 勝利アニメ
		FriendRequest_e,	// フレンドリクエスト
		WaitInput_e,		// 入力待ち
		checkRaidEvent_e,	// レイドイベント確認中
		appearanceFadeOut_e,// ボスエンカウント演出のためのフェードアウト
		raidBossAnimtion_e,	// レイドボスアニメーション中
		afterAnimationFadein_e,	// ボスエンカウント演出後のフェードイン
		raidDialog_e,		// レイドダイアログ表示中
		Exit_e
	}
	/// <summary>
	/// updateWinAnim moves from MonsterDisplay_e to Animation_e, then through the gold and exp
	/// count-ups to WaitInput_e, which pauses for the right title-bar button. titleButtonDelegate
	/// then enters CountBonus_e, ShowTreasureBox_e or Finish_e.
	/// </summary>
	protected enum WinAnimPhase
	{
		MonsterDisplay_e,	// モンスター表示
		EffectLoadWait_e,	// 紙吹雪のロード待ち(0.5秒でCreateされなかったら表示する)
		Animation_e,		// アニメーション
		CountUpGold_e,		// お金が昇る
		CountUpExp_e,		// 経験値が昇る
		WaitInput_e,		// 入力待ち
		CountBonus_e,		// ボーナスが増える
		CountScore_e,		// スコアが昇る
		ShowTreasureBox_e,	// 宝箱見せる
		ShowRewardDialog_e,	// 報酬ダイアログ表示
		Finish_e,			// 終了
	}
	//================================================================================
	//Const(定数定義)
	//================================================================================
	// Asset
	readonly Vector3		r_BoxPosition = new Vector3(0.0f, -300.0f, -80.0f);
	readonly Vector3		r_BoxScale	  = new Vector3(28.0f, 28.0f, 28.0f);		// モンスター32つ分
	/// <summary>
	/// Motion names are looked up by enum index in MonsterObjectBase's table. EntryScene makes the
	/// DOWN motion the default playAnimName, which is the motion updateWinAnim plays.
	/// </summary>
	protected readonly string		r_WinAnimName = MonsterObjectBase.motion_nameb[(int)MonsterObjectBase.Motion_b.BATTLE_END_WIN];
	protected readonly string		r_DeadAnimName = MonsterObjectBase.motion_nameb[(int)MonsterObjectBase.Motion_b.DOWN];

	//================================================================================
	//Static(静的メンバ)
	//================================================================================

	//================================================================================
	//Mamber(メンバ)
	//================================================================================
	// state
	Phase					resultPhase;
	/// <summary>
	/// Whether countScore still updates the remaining-to-next-reward label. initScoreCount resets
	/// it, and countScore clears it once the last reward threshold is passed.
	/// </summary>
	bool					isCountNextScore = true;

	// 宝箱
	TreasureBox				treasureBox;
	EffectPlayer			shineEffect;		// 箱の周りのエフェクト

	// 画面構成
	GameObject				rewardObj;
	WinAnimPhase			winAnimPhase;
	GameObject				labelObj;			// "勝利！"	"STAGE CLEAR!"
	Animation				labelAnim;			// 		"Stage Clear!"
	GameObject				scoreObj;			// "クリアまで" の親
	protected int					getScore;			// 取得スコア
	int						nextScore;			// あと『？』点
	/// <summary>
	/// Score already used up by earlier reward thresholds during the count. countScore subtracts it
	/// from the counted value so the remaining figure restarts at each new reward.
	/// </summary>
	int						diffScore;			// 現在の報酬までに必要だったスコア
	int						currentScoreIdx;	// 報酬インデックス
	GameObject				maskObj;
	GameObject				boxObj;
	protected bool					isReward;			// 報酬があるかないか
	protected string					playAnimName;		// 敗戦アニメ名
	protected UILabel[]				scoreLabelList;		// 集計ラベルのリスト
	protected UILabel 				scoreLabelGetScore;	// 取得スコア
	protected UILabel 				scoreLabelNextScore;// あと『？』点
	/// <summary>
	/// createWinUI creates a MonsterDisplay only when this is nonzero.
	/// </summary>
	protected uint					showMonsterId = 1;			// 表示モンスターID(紙吹雪チェック用に保持)

	// bonus count
	BonusCountPhase			bonusPhase;
	protected int					currentBonus;
	protected BonusCount[]			bonusValues;

	// score reward
	protected ObneRix.Event.RewardInfo[]		scoreRewardInfoList;

	//MVP情報
	protected int			prevTotalScore;	// 今回の報酬に必要なポイント
	/// <summary>
	/// checkFriendRequest treats the value 1 as the friend limit being reached and skips the
	/// request.
	/// </summary>
	protected int			isMaxFriend;

	/// <summary>
	/// Chooses between the clear and lose labels in createWinUI, and decides whether updateWinAnim
	/// adds the paper effect.
	/// </summary>
	protected bool			isBattleWin;		// データ引継ぎ用。バトル勝利かどうか

	/// <summary>
	/// One bonus row, counted from initial to value. countBonus skips rows where the two are equal,
	/// and isShowPlus puts a plus sign before non-negative values.
	/// </summary>
	protected struct BonusCount
	{
		public int				initial;
		public int				value;
		public bool				isShowPlus;
	}
	private enum BonusCountPhase
	{
		Init_e,		// 初期化
		Count_e,	// カウント
		Finish_e,	// 終了
	}

	//================================================================================
	//Script(処理)
	//================================================================================

	protected void setPhase(Phase nextPhase)
	{
		resultPhase = nextPhase;
	}

	protected void disableMenu()
	{
		ModeQuestMenu.mainMenu.ButtonEnabled = false;
		ModeQuestMenu.userStatus.AvatarEnabled = false;
	}

	/// <summary>
	/// Must be called before setBonusValue, which ignores writes while bonusValues is null. Each
	/// row starts at 0 to 0 with the plus sign on, so an untouched row is skipped during counting.
	/// </summary>
	protected void createBonusCount(int maxBonusCount)
	{
		bonusValues = new BonusCount[maxBonusCount];
		for(int i = 0; i < maxBonusCount; i++)
		{
			bonusValues[i].initial = 0;
			bonusValues[i].value = 0;
			bonusValues[i].isShowPlus = true;
		}
	}

	/// <summary>
	/// A null array or out-of-range idx is silently ignored; the array never grows.
	/// </summary>
	protected void setBonusValue(int idx, int initial, int value, bool isShowPlus = true)
	{
		if(null == bonusValues)
		{
			return;
		}

		if(idx < 0 || bonusValues.Length <= idx)
		{
			return;
		}

		bonusValues[idx].initial = initial;
		bonusValues[idx].value = value;
		bonusValues[idx].isShowPlus = isShowPlus;
	}

	/// <summary>
	/// True as soon as any monster in the current list has a positive main or sub bonus rate. A
	/// null list gives false.
	/// </summary>
	protected bool isEnableMonsterBonus()
	{
		EventMonsterBonusData.Info[] info = EventMonsterBonusData.GetCurrentMonsterList();
		if(null != info)
		{
			foreach (EventMonsterBonusData.Info monster in info)
			{
				if(0.0f < monster.mainBonusRate || 0.0f < monster.subBonusRate)
				{
					return true;
				}
			}
		}
		return false;
	}

	protected sealed override void EntryScene()
	{
		playAnimName = r_DeadAnimName;
	}

	protected override void UpdateScene()
	{
		// Only WinAnim_e, the two fade phases and Exit_e do work here. The other phases wait for a
		// button, dialog, network or sub-scene callback to change resultPhase.
		switch(resultPhase)
		{
		case Phase.WinAnim_e:
			updateWinAnim();
			break;

		case Phase.FriendRequest_e:
			// friend idle
			break;

		case Phase.WaitInput_e:
			// input idle
			break;

		case Phase.checkRaidEvent_e:
			// Raidイベント確認中
			break;

		case Phase.appearanceFadeOut_e:
			// After the black fade-out completes, the result display is hidden and the boss
			// encounter starts. raidBossAnimtion_e then waits for the RaidbossEncounter sub-scene
			// to end in EndSubSceneNotify.
			if(sceneIsBlackFadeEnd())
			{
				// 表示オフ
				setActiveResultDisp(false);
				// ボスがエンカウントしたよー演出
				startBossAppearance(checkRaidEventInfo);
				setPhase(Phase.raidBossAnimtion_e);
			}
			break;

		case Phase.raidBossAnimtion_e:
			break;

		case Phase.afterAnimationFadein_e:
			// Uses the first boss of checkRaidEventInfo, so its raidBossList needs at least one
			// entry by this point.
			if(sceneIsBlackFadeEnd())
			{
				// 状態を遷移し直す
				createRaidTransitionParam(checkRaidEventInfo.raidBossList[0]);

				// ここで勝利メニュー上のExit用のendCodeを設定
				setEndCode((int)ObneRix.Event.EventTransitionParam.MenuId.BackToBossDetail_e);
				setPhase(Phase.Exit_e);
			}
			break;

		case Phase.raidDialog_e:
			// update tap idle
			break;

		case Phase.Exit_e:
			// モンスターを終了させる
			if(null != monsterDisp)
			{
				monsterDisp.Exit();
				monsterDisp = null;
			}
			// isBattle is cleared unless the transition goes back to a boss detail, which
			// transParam marks with BackToBossDetail_e.
			if( transParam == null || transParam.menuId != ObneRix.Event.EventTransitionParam.MenuId.BackToBossDetail_e )
			{
				NetworkErrorHandler.isBattle = false;
			}

			menuExit(new Result.TransitionResult(transParam, getEndCode()));	// EndScene
			break;
		}
	}

	/// <summary>
	/// Releases the box, shine effect, effect base and monster in case the scene ends before
	/// openBox or Exit_e has released them.
	/// </summary>
	protected override void DestroyScene()
	{
		// 宝箱を破棄
		if(null != treasureBox)
		{
			destroyUI(treasureBox.gameObject);
			treasureBox = null;
		}
		if(null != shineEffect)
		{
			destroyUI(shineEffect.gameObject);
			shineEffect = null;
		}

		// エフェクトを破棄
		if(null != shineObj)
		{
			GameObject.Destroy(shineObj);
		}

		// モンスターを破棄
		if(null != monsterDisp)
		{
			monsterDisp.Exit();
			monsterDisp = null;
		}
	}

	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		// Branches compare the exact runtime type, so a subclass of one of these scenes matches no
		// branch and is ignored.
		System.Type sceneType = endScene.GetType();

		int resultCode = result.EndCode;

		// モンスターのExitは終わった
		if(sceneType == typeof(MonsterDisplay))
		{
			setPhase(Phase.Exit_e);
		}
		else if(sceneType == typeof(NetworkErrorHandler))
		{
			// Only the end code -1 from the network error handler ends the result screen; other
			// codes keep the current phase.
			if(-1 == resultCode)
			{
				setPhase(Phase.Exit_e);
			}
		}
		else if(sceneType == typeof(ResultFriendRequest))
		{
			// Restores what InitFriendRequest hid and hands the title bar back to this class
			// before choosing the next step.
			setActiveResultDisp(true);
			disableMenu();
			setTitleBarDelegate(titleButtonDelegate);

			// フレンドリクエストの遷移
			// もし次にボス情報に繋がるかも知れないなら遷移する。
			// ResultFriendRequest上でrequestしているのでここでもう一度チェックしにいく
			endResultFriendRequest();
		}
		else if(true == (sceneType == typeof(RaidbossEncounter)))
		{
			// Restores the menu bars, fades back in over 0.5 and replays the quest BGM.
			// afterAnimationFadein_e then waits for the fade to finish before exiting.
			ModeQuestMenu.userStatus.Hide = false;
			ModeQuestMenu.titleBar.Hide = false;
			ModeQuestMenu.ticker.Hide = false;
			ModeQuestMenu.mainMenu.Hide = false;
			setBlackFadeIn( 0.5f );

			SoundManager.PlayBGM(SoundManager.BGMID.ModeQuest_e, true);

			setPhase(Phase.afterAnimationFadein_e);

			// ボスエンカウントシーンののEndCodeをセットしておく。
			if(-1 != resultCode)
			{
				// An end code of -1 keeps whatever end code was already set.
				setEndCode(resultCode);
			}
		}
	}

	/// <summary>
	/// In the shown flow, the end code equals checkInEvent_e only after button 0 in
	/// rewardDialogDelegate. In that case the raid check replaces the normal finish.
	/// </summary>
	virtual protected void endResultFriendRequest()
	{
		// 勝利・敗北のみ遷移を調べる
		if( getEndCode() == (int)ObneRix.Event.EventTransitionParam.MenuId.checkInEvent_e )
		{
			// 表示がオフになっているはずなので、チェック後にもどる
			CheckRaidEvent();
		}
		else
		{
			finishAnimPhase();
		}
	}

	/// <summary>
	/// Puts both state machines in their waiting states and enables the right button, so the next
	/// right tap reaches titleButtonRightFinish.
	/// </summary>
	protected void finishAnimPhase()
	{
		setPhase(Phase.WaitInput_e);
		ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, true);
		winAnimPhase = WinAnimPhase.Finish_e;
	}

	void setActiveResultDisp(bool active)
	{
		// モンスターの表示も消す
		if(null != monsterDisp && null != monsterDisp.gameObject)
		{
			VersionUtility.SetActive(monsterDisp.gameObject, active);
		}

		// パネル全体を消す
		if(null != resultObj)
		{
			VersionUtility.SetActive(resultObj, active);
		}
	}

	/// <summary>
	/// Returns early when the prefab does not load, leaving every binding unset.
	/// </summary>
	protected void createWinUI(string prefabPath)
	{
		// 背景パネル読み込み
		resultObj = loadUI(prefabPath);
		if(null == resultObj)
		{
			// 読み込み失敗
			return;
		}

		Transform resultTrans = resultObj.transform;

		Transform findObj;

		// 演出類(挙動上、１つだけ入る)
		GameObject labelClearObj = null;
		GameObject labelLoseObj = null;
		Animation labelClearAnim = null;
		Animation labelLoseAnim = null;

		// wavemode対応 stageclear表記対応
		findObj = resultTrans.Find("LabelAnim");
		if(null != findObj)
		{
			labelClearObj = findObj.gameObject;
			labelClearAnim = labelClearObj.GetComponent<Animation>();
		}

		findObj = resultTrans.Find("LabelAnim_lose");
		if(null != findObj)
		{
			labelLoseObj = findObj.gameObject;
			labelLoseAnim = labelLoseObj.GetComponent<Animation>();
		}

		// 勝利時はLabelAnim、敗北時はLabelAnim_loseがあればそちらを使う
		if(true == isBattleWin)
		{
			labelObj = labelClearObj;
			labelAnim = labelClearAnim;
		}
		else
		{
			// On a loss the lose label is preferred, falling back to the clear label when the
			// prefab has none.
			labelObj = (labelLoseObj != null)? labelLoseObj : labelClearObj;
			labelAnim = (labelLoseAnim != null)? labelLoseAnim : labelClearAnim;
		}

		// reward
		findObj = resultTrans.Find("Reward");
		// Reward, LevelUp, Score, Mask and TreasureBox are dereferenced without a check, so the
		// prefab must contain each of them.
		rewardObj = findObj.gameObject;

		// goldとexp
		text[ (int)Label.gold_e ] = findComponent<UILabel>(findObj, "GoldV");
		text[ (int)Label.exp_e ] = findComponent<UILabel>(findObj, "ExpV");

		// level up
		findObj = resultTrans.Find("LevelUp");
		levelUpObj = findObj.gameObject;
		resultLvUp = levelUpObj.AddComponent<ResultLevelUp>();

		// score
		findObj = resultTrans.Find("Score");
		// scoreObj is bound before createUniqueWinUI runs, so a derived class can search under it
		// there.
		scoreObj = findObj.gameObject;

		// 派生クラスの処理
		createUniqueWinUI(resultTrans);

		findObj = resultTrans.Find("Mask");
		maskObj = findObj.gameObject;

		findObj = resultTrans.Find("TreasureBox");
		boxObj = findObj.gameObject;

		// Every panel starts hidden; updateWinAnim and titleButtonDelegate reveal them step by
		// step.
		VersionUtility.SetActive(labelClearObj, false);
		if(null != labelLoseObj)
		{
			VersionUtility.SetActive(labelLoseObj, false);
		}
		VersionUtility.SetActive(rewardObj, false);
		VersionUtility.SetActive(levelUpObj, false);
		VersionUtility.SetActive(scoreObj, false);
		VersionUtility.SetActive(maskObj, false);

		// モンスターの為のエフェクトの台
		shineObj = SceneBase._guiMng.CreateObject("shineObj", SceneBase._uiSysRoot);

		// モンスターを作成
		if(showMonsterId != 0)
		{
			// Controls are disabled, so the monster only plays the motions updateWinAnim requests.
			// When this sub-scene ends, EndSubSceneNotify moves to Exit_e.
			MonsterDisplay.Param monsterParam = new MonsterDisplay.Param( showMonsterId, false, 0, null );
			// gachaMode
			monsterParam.isGacha = true;
			monsterDisp = entrySubScene<MonsterDisplay>( monsterParam );
			// 操作不可にする
			monsterDisp.IsControlEnabled = false;
		}
	}

	//派生クラスの演出UIの追加ここで
	virtual protected void createUniqueWinUI(Transform root)
	{
	}

	//指定された名前のスコアオブジェクトを有効・無効にする
	protected void setScoreObjectVisible(string objName, bool isVisible)
	{
		// Does nothing when scoreObj or the named child is missing.
		Transform findObj = (scoreObj != null) ? scoreObj.transform.Find(objName) : null;
		if(findObj != null)
		{
			VersionUtility.SetActive(findObj.gameObject, isVisible);
		}
	}


	virtual protected void postWinAnimCallback(WinAnimPhase winPhase)
	{
	}

	void updateWinAnim()
	{
		switch(winAnimPhase)
		{
		case WinAnimPhase.MonsterDisplay_e:
		{
			// モンスター表示中の為待機
			if(null != monsterDisp && true == monsterDisp.IsFade)
			{
				return;
			}

			// Once the monster fade ends, the motion, the win-only paper effect and the result
			// label start together, and Animation_e waits for all of them.
			monsterDisp.playAnim(playAnimName);
			if(isBattleWin)
			{
				monsterDisp.CreatePaperEffect( 7 );
			}

			VersionUtility.SetActive(labelObj, true);
			labelAnim.Play();
			winAnimPhase = WinAnimPhase.Animation_e;
		}
		break;

		case WinAnimPhase.Animation_e:
		{
			// アニメーション中の為更新
			if(labelAnim.isPlaying || (null != monsterDisp && monsterDisp.isPlayingAnim(playAnimName)))
			{
				return;
			}

			// The label animation and monster motion have both finished, so the reward panel
			// appears and gold counts up from 0 toward getMoney.
			VersionUtility.SetActive(maskObj, true);
			VersionUtility.SetActive(rewardObj, true);

			countValue.init(0, getMoney, getMoney == 0 ? 0 : 1.5f);
			winAnimPhase = WinAnimPhase.CountUpGold_e;

			// 末尾を派生クラスで処理
			postWinAnimCallback(WinAnimPhase.Animation_e);
		}
		break;

		case WinAnimPhase.CountUpGold_e:
		{
			if(countUpGold())
			{
				countValue.init(0, getExp, getExp == 0 ? 0 : 1.5f);
				winAnimPhase = WinAnimPhase.CountUpExp_e;

				// 末尾を派生クラスで処理
				postWinAnimCallback(WinAnimPhase.CountUpGold_e);
			}
		}
		break;

		case WinAnimPhase.CountUpExp_e:
		{
			// When exp finishes counting, the new money and exp reach the status bar only if
			// positive, so a zero never overwrites the shown values.
			if(countUpExp())
			{
				// ユーザーステータスに結果を反映
				if(newStatus.money > 0)
				{
					ModeQuestMenu.userStatus.Money = newStatus.money;
				}
				if(newStatus.exp > 0)
				{
					ModeQuestMenu.userStatus.Exp = newStatus.exp;
				}

				if(isLevelUp)
				{
					initLevelup();
				}

				ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, true);
				ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.next_e);

				// 入力待ちへ
				winAnimPhase = WinAnimPhase.WaitInput_e;
				// Both machines now wait; titleButtonDelegate or DefaultCancel moves on when the
				// right button is tapped.
				setPhase(Phase.WaitInput_e);

				// 末尾を派生クラスで処理
				postWinAnimCallback(WinAnimPhase.CountUpExp_e);
			}
		}
		break;

		case WinAnimPhase.WaitInput_e:
			// 次へ押した時に呼ばれる titleButtonDelegate 待ち
			break;

		case WinAnimPhase.CountBonus_e:
			if(countBonus())
			{
				// Runs right after the bonuses so the score count-up in CountScore_e starts from
				// 0.
				initScoreCount();
				winAnimPhase = WinAnimPhase.CountScore_e;

				// 末尾を派生クラスで処理
				postWinAnimCallback(WinAnimPhase.CountBonus_e);
			}
			break;

		case WinAnimPhase.CountScore_e:
			if(countScore())
			{
				// With a reward the box opens first and the CountScore_e callback is not sent.
				// Without one, the screen finishes and the callback runs.
				if(isReward)
				{
					VersionUtility.SetActive(shineEffect.gameObject, true);
					shineEffect.Play();
					treasureBox.WhiteOut();
					winAnimPhase = WinAnimPhase.ShowTreasureBox_e;
				}
				else
				{
					// 宝箱が出ない場合
					finishAnimPhase();

					// 末尾を派生クラスで処理
					postWinAnimCallback(WinAnimPhase.CountScore_e);
				}
			}
			break;

		case WinAnimPhase.ShowTreasureBox_e:
			// ShowRewardDialog_e then stays idle until rewardDialogDelegate moves the state on.
			if(openBox())
			{
				createRewardDialog();
				winAnimPhase = WinAnimPhase.ShowRewardDialog_e;

				// 末尾を派生クラスで処理
				postWinAnimCallback(WinAnimPhase.ShowTreasureBox_e);
			}
			break;

		case WinAnimPhase.ShowRewardDialog_e:
			// ダイアログ開いて指定ボタン押すまで待機
			break;

		case WinAnimPhase.Finish_e:
			// 各結果の動きが終了したらボタン押すまで待機
			break;
		}
	}

	/// <summary>
	/// Shows the level-up panel with the old and new status and plays the level-up jingle.
	/// </summary>
	protected override void initLevelup()
	{
		// UI
		VersionUtility.SetActive(levelUpObj, true);
		resultLvUp.setUserStatus(oldStatus, newStatus, _oldLevel);

		// SE
		// ベルSE
		SoundManager.PlayJingle(SoundManager.JingleID.lv_up_e, true);
	}

	/// <summary>
	/// The hidden display is restored in EndSubSceneNotify when the ResultFriendRequest sub-scene
	/// ends.
	/// </summary>
	protected void InitFriendRequest()
	{
		// Resultの表示を消す
		setActiveResultDisp(false);

		this.entrySubScene<ResultFriendRequest>(new ResultFriendRequest.Param(getIO<ModeQuestMenu.Param>(), tookHelper));
	}

	/// <summary>
	/// A request is offered only when isMaxFriend is not 1, tookHelper is set, and tookHelper is
	/// not already a friend.
	/// </summary>
	protected bool checkFriendRequest()//フレンドリクエストを出す必要があるかの確認
	{
		if(isMaxFriend == 1) { return false; }

		if(tookHelper != null && tookHelper.type != (uint)HelperData.FriendType.Friend_e)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// The default reports no bonuses, which makes titleButtonDelegate mark the bonus count
	/// finished. An override that returns true must first have filled bonusValues and a matching
	/// scoreLabelList.
	/// </summary>
	virtual protected bool initBonusCount()
	{
		return false;
	}
	/// <summary>
	/// Each row spends one Init_e frame starting its count and then Count_e frames running it.
	/// Returns true only once every row is done.
	/// </summary>
	private bool countBonus()
	{
		switch(bonusPhase)
		{
		case BonusCountPhase.Init_e:
			countValue.init(bonusValues[currentBonus].initial, bonusValues[currentBonus].value, 2.0f);
			bonusPhase = BonusCountPhase.Count_e;

			//ここでnextのスコアを表示する
			if(scoreRewardInfoList != null)
			{
				// Shows the points still needed for the first reward, clamped at 0. With needPoint
				// 1000 and prevTotalScore 300 it shows 700; with prevTotalScore 1200 it shows 0.
				if(scoreRewardInfoList.Length >= 1)
				{
					int currentScore = (int)scoreRewardInfoList[0].needPoint;	// 到達した報酬のスコア

					// 報酬取得数が一つでもあればスコアから引いて次の報酬表示
					int nextScore = currentScore - prevTotalScore;				// 残り必要なスコア
					nextScore = Mathf.Max( 0, nextScore );						// １つも取得していない場合は減らさない

					scoreLabelNextScore.text = nextScore.ToString();			// 次の報酬
				}
			}
			break;

		case BonusCountPhase.Count_e:
		{
			// scoreLabelList is indexed in step with bonusValues.
			int value = ObneRix.Event.EventUtility.CountValueLerp( ref countValue, UnityEngine.Time.deltaTime);

			// Negative values print their own minus sign instead of the plus.
			string frontText = (bonusValues[currentBonus].isShowPlus == true)? "+" : string.Empty;
			scoreLabelList[currentBonus].text = string.Format("{0}{1}", value < 0 ? string.Empty : frontText, value);

			if(true == countValue.isEnd())
			{
				// After a row ends, the rows whose value equals initial are skipped. With rows
				// (0,50), (0,0), (0,20), the second is passed over and the third is counted next.
				currentBonus++;
				// 表示しないモンスターボーナスをスキップ
				int iMax = (null == bonusValues)? 0 : bonusValues.Length;
				for(int i = currentBonus; i < iMax; i++)
				{
					if(bonusValues[i].value != bonusValues[i].initial)
					{
						break;
					}
					++currentBonus;
				}

				if(currentBonus >= iMax)
				{
					bonusPhase = BonusCountPhase.Finish_e;
				}
				else
				{
					bonusPhase = BonusCountPhase.Init_e;
				}
			}
		}
			break;

		case BonusCountPhase.Finish_e:
			break;
		}

		return bonusPhase == BonusCountPhase.Finish_e;
	}

	/// <summary>
	/// Without the next-score label, only the total is counted. With rewards, the remaining figure
	/// starts at needPoint[0] minus prevTotalScore, which is not clamped here as it is in
	/// countBonus. Without rewards, the label is fixed at 0.
	/// </summary>
	private void initScoreCount()
	{
		if(null == scoreLabelNextScore)
		{
			isCountNextScore = false;
			return;
		}

		if(scoreRewardInfoList != null)
		{
			if(scoreRewardInfoList.Length >= 1)
			{
				int currentScore = (int)scoreRewardInfoList[0].needPoint;	// 到達した報酬のスコア

				// 報酬取得数が一つでもあればスコアから引いて次の報酬表示
				diffScore = 0;
				nextScore = currentScore - prevTotalScore;				// 残り必要なスコア
				currentScoreIdx = 0;

				countValue.init(0, getScore, 4.0f);

				isCountNextScore = true;
			}
			else
			{
				countValue.init(0, getScore, 4.0f);
				scoreLabelNextScore.text = "0";	// 次の報酬
				isCountNextScore = false;
			}
		}
		else
		{
			countValue.init(0, getScore, 4.0f);
			scoreLabelNextScore.text = "0";	// 次の報酬
			isCountNextScore = false;
		}
	}
	/// <summary>
	/// Returns true at once when either label is missing, which skips the score step.
	/// </summary>
	private bool countScore()
	{
		if(null == scoreLabelGetScore || null == scoreLabelNextScore)
		{
			return true;
		}

		// スコア
		ObneRix.Event.EventUtility.CountValueCount( ref countValue, UnityEngine.Time.deltaTime);

		// スコア表示
		int value = countValue.value;
		scoreLabelGetScore.text = value.ToString();

		// 必要スコア表示
		if(isCountNextScore && scoreRewardInfoList != null)
		{
			// Remaining points are nextScore minus the part of the counted value that belongs to
			// the current reward. Example with needPoint 1000 and 2500, prevTotalScore 300 and
			// getScore 1500: nextScore is 700. At value 700 it hits 0, so currentScoreIdx becomes
			// 1, diffScore 700 and nextScore 1500. At value 1500 it shows 1500 - 800 = 700.
			int currentNextScore = Mathf.Clamp(nextScore - (value - diffScore), 0, nextScore);

			if(currentNextScore <= 0)	//次まで0であれば次の報酬があるので計算する
			{
				//報酬数を増やす
				currentScoreIdx++;

				// At most one threshold is crossed per frame; a larger jump is worked through over
				// the following frames.
				int rewardMax = scoreRewardInfoList.Length;

				if(currentScoreIdx >= rewardMax)
				{
					// Once the last reward is reached, only the total keeps counting until
					// countValue finishes.
					isCountNextScore = false;
					scoreLabelNextScore.text = "0";
					return countValue.isEnd();//その後の報酬がなければカウントダウンを終了する
				}

				//スコア増加分を計算
				int currentScore = (int)scoreRewardInfoList[currentScoreIdx - 1].needPoint;	// 最後に表示した報酬スコア
				int nextCurrentScore = (int)scoreRewardInfoList[currentScoreIdx].needPoint;	// 次に表示する報酬スコア

				//報酬数が増えることでスコアは０に戻る　しかしスコアの上昇はそのまま続いているので
				//何点増えたか記録しておき　減算する
					//これまで増加したスコアを記録しておく
				diffScore += nextScore;

				// 次の必要スコアを計算する
				nextScore = nextCurrentScore - currentScore;				// 残り必要なスコア
				currentNextScore = nextScore;
			}

			scoreLabelNextScore.text = currentNextScore.ToString();
		}

		return countValue.isEnd();
	}

	/// <summary>
	/// rare indexes Resource.TreasureBox.TABLE, and titleButtonDelegate passes 1. The box is
	/// parented under boxObj and given pos, BoxRot and r_BoxScale before the shine effect is made.
	/// </summary>
	private void initTreasureBox(int rare, Vector3 pos)
	{
		GameObject obj = SceneBase._resMng.CreateObject("Prefabs/Object/SenrihinBox/",
												   Resource.TreasureBox.TABLE[rare]);

		treasureBox = obj.GetComponent<TreasureBox>();
		treasureBox.name = "TreasureBox";

		treasureBox.Init();
		sceneAddObject(boxObj, treasureBox.gameObject);
		sceneSetLayer(treasureBox.gameObject, 8);
		treasureBox.LocalPos = pos;
		treasureBox.Angle = Quaternion.Euler(BoxRot);
		treasureBox.Scale = r_BoxScale;			// モンスター32つ分

		createShineEffect(pos);
	}

	private void createShineEffect(Vector3 pos)
	{
		shineEffect = SceneBase._resMng.CreateObject("test_Effects/Cmn/Prefabs/Particle/",
													 "eff_rs01_001_01").GetComponent<EffectPlayer>();
		shineEffect.Init();
		sceneAddObject(boxObj, shineEffect.gameObject);
		sceneSetLayer(shineEffect.gameObject, 8);
		// Placed at the box position with a -10.25 z offset. It stays stopped and hidden until the
		// score count ends, or until titleButtonDelegate jumps straight to the box.
		shineEffect.transform.localPosition = pos + new Vector3(0.0f, 0.0f, -10.25f);
		shineEffect.Stop();
		VersionUtility.SetActive(shineEffect.gameObject, false);
	}

	/// <summary>
	/// Called each frame in ShowTreasureBox_e. Once the box reports it has stopped, the box, shine
	/// effect and effect base are destroyed and true is returned.
	/// </summary>
	protected override bool openBox()
	{
		// 宝箱演出の完了待ち
		treasureBox.UpdateBox();

		// エフェクトを止めて 宝箱も消し、
		// エフェクトの台とモンスターを破棄する
		// エフェクトの台は子のエフェクトも一緒に消える
		if(shineEffect != null && treasureBox.IsStop())
		{
			if(null != treasureBox)
			{
				destroyUI(treasureBox.gameObject);
				treasureBox = null;
			}

			if(null != shineEffect)
			{
				destroyUI(shineEffect.gameObject);
				shineEffect = null;
			}

			if(null != shineObj)
			{
				GameObject.Destroy(shineObj);
			}

			return true;
		}
		return false;
	}

	virtual protected void createRewardDialog()
	{
	}

	/// <summary>
	/// Fills the text-library template's {0} with the reward name, or with an empty string for a
	/// null reward.
	/// </summary>
	protected string createRewardText(ObneRix.Event.RewardInfo info, string txtLibKey)
	{
		return string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogMainLib, txtLibKey),
							 (info == null) ? string.Empty : info.GetRewardName());
	}

	/// <summary>
	/// Starts with a blank line, then adds one entry per granted reward, each followed by a blank
	/// line. A null list gives an empty string.
	/// </summary>
	protected string createScoreRewardText(string rewardKey)
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();

		if(scoreRewardInfoList != null)
		{
			int i;
			int n = scoreRewardInfoList.Length;

			sb.Append("\n\n");

			for(i = 0; i < n; i++)
			{
				ObneRix.Event.RewardInfo info = scoreRewardInfoList[i];
				if(info.IsGranted)
				{
					sb.AppendFormat("{0}\n\n", createRewardText(info, rewardKey));
				}
			}
		}
		return sb.ToString();
	}

	virtual protected void rewardDialogDelegate(DialogBoxBase instance, string key, int buttonIdx)
	{
		// Button 0 sets checkInEvent_e, which endResultFriendRequest turns into a raid check once
		// a friend request closes.
		if(buttonIdx == 0)
		{
			// イベント確認へ
			setEndCode((int)ObneRix.Event.EventTransitionParam.MenuId.checkInEvent_e);
		}

		// フレンドリクエスト?
		if(checkFriendRequest())
		{
			// Finish_e is set first so a right tap after the friend request reaches
			// titleButtonRightFinish.
			winAnimPhase = WinAnimPhase.Finish_e;	// for next anim
			setPhase(Phase.FriendRequest_e);
			InitFriendRequest();
		}
		else
		{
			finishAnimPhase();
		}
	}

	virtual protected ObneRix.Event.EventTransitionParam titleButtonLeft()
	{
		return null;
	}

	virtual protected bool titleButtonRightWaitInput()
	{
		return false;
	}

	virtual protected bool titleButtonRightFinish()
	{
		return false;
	}

	/// <summary>
	/// Returns true when the tap was handled. The left button always exits, using the transition a
	/// derived titleButtonLeft builds.
	/// </summary>
	protected override bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
	{
		bool ret = false;

		switch(buttonSide)
		{
		case MenuTitleBar.Button.left_e:
			transParam = titleButtonLeft();
			setPhase(Phase.Exit_e);
			ret = true;
			break;
		case MenuTitleBar.Button.right_e:
			if(winAnimPhase == WinAnimPhase.WaitInput_e)
			{
				ret = true;
				ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);
				VersionUtility.SetActive(rewardObj, false);
				VersionUtility.SetActive(levelUpObj, false);

				// A derived class that returns true takes over here, and the score panel, box and
				// counts are not started.
				if(true == titleButtonRightWaitInput())
				{
					break;
				}

				// スコア表示
				VersionUtility.SetActive(scoreObj, true);

				// The box is built before the counts so that CountScore_e, or the direct path
				// below, can play its shine and white-out.
				if(true == isReward)
				{
					// 箱も作っとく
					initTreasureBox(1, r_BoxPosition);
				}

				// スコアがあるか
				if(0 != getScore)
				{
					//ゼロでなくてもボーナスが０の時がある（月またぎなどかな？）
					if(initBonusCount() == false)
					{
						// A score with no bonus rows goes straight to the score count, since
						// countBonus returns true when bonusPhase is Finish_e.
						bonusPhase = BonusCountPhase.Finish_e;
					}

					setPhase(Phase.WinAnim_e);
					winAnimPhase = WinAnimPhase.CountBonus_e;
				}
				// 報酬がある時
				else if(isReward)
				{
					// No score but a reward: both counts are skipped and the box opens directly.
					VersionUtility.SetActive(shineEffect.gameObject, true);
					shineEffect.Play();
					treasureBox.WhiteOut();
					setPhase(Phase.WinAnim_e);
					winAnimPhase = WinAnimPhase.ShowTreasureBox_e;
				}
				else
				{
					finishAnimPhase();
				}
			}
			else if(winAnimPhase == WinAnimPhase.Finish_e)
			{
				ret = titleButtonRightFinish();
			}
			break;
		}

		return ret;
	}

	protected override void CheckRaidEvent()
	{
		base.CheckRaidEvent();
		// checkRaidEvent_e idles until CheckRaidEventDelegate arrives.
		setPhase(Phase.checkRaidEvent_e);
	}
	protected override void CheckRaidEventDelegate(PacketBase.Result resultCode, string result_data)
	{
		base.CheckRaidEventDelegate(resultCode, result_data);
		// set返し
		setPhase(Phase.Exit_e);

		// The base call may set the base class's own phase field, which is separate from
		// resultPhase, to its appearance fade-out; this copies that choice across. Otherwise the
		// screen exits.
		if(getEndCode() != (int)ObneRix.Event.EventTransitionParam.MenuId.checkInEvent_e)
		{
			// ボスエンカウントだったなら演出
			if(phase == Result.Phase.appearanceFadeOut_e)
			{
				setPhase(Phase.appearanceFadeOut_e);
			}
		}
		else
		{
			// On checkInEvent_e the pending black fade-out is cancelled and the screen still
			// exits.
			disableBlackFadeOut();
		}
	}
	protected override void RaidDialogDelegate(DialogBoxBase instance, string key, int idx)
	{
		// After the raid dialog the screen always exits.
		base.RaidDialogDelegate(instance, key, idx);

		// set返し
		setPhase(Phase.Exit_e);
	}

	/// <summary>
	/// In WaitInput_e the cancel key acts as the right button. The cancel is reported as consumed
	/// in every phase.
	/// </summary>
	public override bool DefaultCancel()
	{
		switch(resultPhase)
		{
		case Phase.WaitInput_e:
			// なんでもButton
			titleButtonDelegate(MenuTitleBar.Button.right_e);
			break;
		}
		return true;
	}
}
