/*
 * Runs the quest mode for a networked match played from the WiFi lobby. It swaps in the WiFi
 * battle and puzzle subscenes and holds the quest start behind a host/client ready handshake that
 * has a 30-second timeout. On each update it checks the network layer, and the first error seen
 * outside the ignored turns moves it to an error-exit turn. After play ends, dialog clicks advance
 * a chain of turns: the end-battle subscene, the result dialog, one achievement dialog per click,
 * an optional induction dialog, then lobby exit and fade-out to nextSceneName. Saving is disabled:
 * the save overrides return false or only clear the save flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//-------------------------------------------------------
//WiFi対戦用ModeObnerixQuest
//-------------------------------------------------------
public class ModeObnerixQuestWiFi : ModeObnerixQuest
{
	//ホスト側が他プレイヤーの授受を待っている時間！
	private const float startWaitTimeOut = 30F;

	/// <summary>
	/// Dialog keys passed to sceneDialogBox; DialogOnClick ignores the key and picks its step from
	/// the current turn.
	/// </summary>
	protected const string DLG_KEY_WIFI_BATTLE_RESULT = "resultWiFiPlay";
	protected const string DLG_KEY_WIFI_PRACTICE_RETIRE = "retireWiFiPractice";
	protected const string DLG_KEY_WIFI_PRACTICE_END = "endWiFiPractice";
	protected const string DLG_KEY_ERROR_WIFI_EXIT_BATTLE = "errWiFiExitBattle";
	protected const string DLG_KEY_WIFI_ACHIEVEMENT = "achievementWiFiBattle";
	protected const string DLG_KEY_INDUCTION_TO_MAIN = "inductionFromWiFiToMain";
	protected const string DLG_KEY_CONFIRM_END_LOBBY = "confirmEndWiFiLobby";
	protected const string DLG_KEY_CONFIRM_EXIT_LOBBY = "confirmExitWiFiLobby";
	protected const string DLG_KEY_END_LOBBY = "endWiFiLobby";
	protected const int DEFAULT_INDUCTION_MEDAL_COUNT = 10;

	/// <summary>
	/// Found by object name in AwakeScene and stays null if that object is absent;
	/// destroyMultiLobby sets it back to null.
	/// </summary>
	private MultiPlayLobby multiLobby = null;

	//ネットワークエラーが起こった時はtrue
	private bool isFindWiFiError = false;

	//対戦終了後にインスタンス化されるバトルに持たせるデータ
	private MultiPvPEndBattle.AchievementInfo[] getAchievementData;

	//実績情報表示のためのコルーチン
	private System.Collections.IEnumerator currentAchievement;

	/// <summary>
	/// Set from the battle result; while true the induction dialog is offered, and any button other
	/// than 1 on that dialog clears it.
	/// </summary>
	private bool doPublicity;

	//現在参加しているルーム名
	private string lobbyName = null;

	//他プレイヤーに準備ができた事を送るまでのタイマ
	private float sendReadyTimer = 0f;

	//ゲーム開始時の参加している人数
	private int startPlayerNum = 0;

	//最初から自分がホストである場合はこのフラグを使う。
	private bool makedMine = false;

	//次のシーン名
	private string nextSceneName = "ModeWiFi";

	//受け渡しデータ作成！
	public class Param
	{
		/// <summary>
		/// Delivered through getIO in StartScene, where it replaces questParam before the battle
		/// receives it.
		/// </summary>
		public QuestParam param;
	};

	//終了時のシーンを切り替える用
	private string toMainSceneName = "GetMasterData";

	//ホスト側が他プレイヤーの授受を待っている時間のタイマ
	float startWaitTimeOutTimer = startWaitTimeOut;

	/// <summary>エラー表示しないターンリストリスト</summary>
	protected readonly Turn[] ignoreErrorTurnList =
	{
		Turn.Quest_Clear_End_e,
		Turn.ExitWithFadeWait_e,
		Turn.Exit_e,
		Turn.Abort_e,
		Turn.ToTitle_e,
		Turn.ToTitleWait_e,
		Turn.WiFiBattleResult_e,
		Turn.WiFiBattleErrorExit_e
	};

	//-------------------------------------------------------
	//シーン読み込み直後に一度だけ呼ばれる(Awakeコルーチン化可)
	//-------------------------------------------------------
	protected override void AwakeScene()
	{
		//メインの前の処理
		base.AwakeScene();

		//ロビー情報の取得
		GameObject lobbyObj = GameObject.Find("MPLobby");
		// With no lobby object, every lobby step below is skipped and lobbyName and startPlayerNum
		// keep their defaults.
		if(lobbyObj != null)
		{
			multiLobby = lobbyObj.GetComponent<MultiPlayLobby>();
		}

		if(null != multiLobby)
		{
			MultiPlayLobby.LobbyData joinedData = multiLobby.GetJoinedLobbyData();
			if(joinedData != null)
			{
				// lobbyName is set only when a lobby has been joined; later dialogs pass it as
				// their replacement text.
				lobbyName = WiFiSceneBase.createRoomName(joinedData.lobbyId);
			}

			// Player count at scene load; entryEndBattleScene passes this value, not the count at
			// match end.
			startPlayerNum = multiLobby.GetPlayerCount();
		}

		// Reset on each load so the first client update sends ready at once, the host wait starts
		// from the full 30 seconds, and the MakeMine step in ProcessQuestStart can run again.
		sendReadyTimer = 0f;
		startWaitTimeOutTimer = startWaitTimeOut;
		makedMine = false;
	}

	//-------------------------------------------------------
	//!シーンロードの処理の直前に一度だけ呼ばれる
	//-------------------------------------------------------
	protected override void StartScene()
	{
		// getIO is expected to return a Param here; its quest parameter later supplies the start
		// stage background in Loading.
		Param param = getIO<Param>();
		
		questParam = param.param;
		battle.setQuestParam(QuestParam);

		Debug.Log("ModeObnerixQuest start");
		// Cleared so UpdateScene shows the network error dialog at most once in this scene.
		isFindWiFiError = false;
	}

	//-------------------------------------------------------
	//!戦闘シーンをサブシーン追加
	//-------------------------------------------------------
	protected override void EntryBattleScene()
	{
		// BattleQuestWiFi replaces the base battle subscene; the rest of the class reaches it
		// through the battle field.
		battle = entrySubScene<BattleQuestWiFi>();
	}

	//-------------------------------------------------------
	//!テトリスシーンをサブシーン追加
	//-------------------------------------------------------
	protected override void EntryObnerixScene()
	{
		sceneObjObnerixMain = entrySubScene<ObnerixMainWiFi>();
	}

	//-------------------------------------------------------
	//!復帰時の特殊パラメータのリセット
	//-------------------------------------------------------
	protected override void continueResetRetryParam(bool resume)
	{
	}

	/// <summary>シーンのupdate</summary>
	protected override void UpdateScene()
	{
		// The base update runs first, so turn handlers may already have changed turn before the
		// error check below.
		base.UpdateScene();

		// Solo practice with a lobby skips the network error check entirely.
		if(null != multiLobby && NetWiFiObjectUtil.GetSoloMode())
		{
			return;
		}

		//エラー処理
		if(isIgnoreErrorCheckTurn(turn))
		{
			return;
		}

		// Both a network error and another player's app pause count. isFindWiFiError limits the
		// dialog, the pause and the object cleanup to one run.
		if(NetWiFiObjectUtil.IsError() || NetWiFiObjectUtil.IsAppPauseOther())
		{
			if(!isFindWiFiError)
			{
				sceneDialogBox(DLG_KEY_ERROR_WIFI_EXIT_BATTLE, DialogOnClick);
				
				// This is an exact type match, so a subclass of ObnerixMainWiFi is not paused here.
				if(sceneObjObnerixMain.GetType() == typeof(ObnerixMainWiFi))
				{
					((ObnerixMainWiFi)sceneObjObnerixMain).WiFiErrorPause();

				}
				// This turn is in the ignored list, so later updates skip the check; the dialog's
				// OK button then reaches the WiFiBattleErrorExit_e case in DialogOnClick, which
				// leaves the lobby and fades out.
				turn = Turn.WiFiBattleErrorExit_e;

				//すべてのオブジェクトを削除
				NetWiFiObjectUtil.DeleteAll();

				isFindWiFiError = true;
			}
		}
	}

	//-------------------------------------------------------
	//!読み込みの処理
	//-------------------------------------------------------
	protected override void Loading()
	{
		//データの作成
		tmpData = GetQuestMonsterData();
		
		//装備情報読み込み
		LoadTeam();
		
		battle.SetStageData(stageCount);
		battleInfo.StageID = nowStageId;
		battleInfo.NextStageID = nextStageId;

		//ステージIDをクラッシュレポートに書き込む
		Singleton<KPIManager>.GetInstance().SetValue( "stageId", nowStageId );
		
		//パーティーデータを経由しない
		
		//hero
		battle.SetHeroData(mainHero, 0, 0, 0);
		
		// subHero
		battle.SetSubHeroData(subHero);

		//巨大化ボーナス取得
		SetStageExtendInfo();

		//バトルロード
		StartCoroutine(battle.LoadBattle(obnerixAtlas, questParam.StartStage.BgId));
		
		// LoadWait_e returns control to the base turn loop while the LoadBattle coroutine runs.
		turn = Turn.LoadWait_e;
	}

	/// <summary>ダイアログのボタンをクリックしたときのコールバック</summary>
	/// <param name="instance">ダイアログのオブジェクト</param>
	/// <param name="key">ダイアログのキー</param>
	/// <param name="buttonIdx">ボタンのインデックス</param>
	protected override void DialogOnClick(DialogBoxBase instance, string key, int buttonIdx)
	{
		// Only button index 0 advances the flow; the other indices do nothing here.
		if(buttonIdx == 0)
		{
			switch(turn)
			{
			//勇者が死んだとき。
			//勇者が死んだとき、ボスが勇者を倒しきる前にクリアしたような時はこの処理は来ない
			case Turn.HeroDie_e:
				// Hero death goes straight to fade-out without the result dialogs.
				sceneSetFadeOut(1.0f);
				turn = Turn.ExitWithFadeWait_e;
				break;

			//クエストクリアした
			case Turn.Quest_Clear_End_e:
			//勇者が死ぬ前
			case Turn.HeroDieBefore_e:
			// Quest clear, the pre-death wait and watch mode all end the match. Rank 1 counts as a
			// win, so rank 2 of 3 gives isWin false. The end-battle subscene reports back through
			// EndSubSceneNotify, which shows the result dialog.
			case Turn.WiFiWatchMode_e:
				ObnerixMainWiFi tsmw = sceneObjObnerixMain as ObnerixMainWiFi;

				//WiFi対戦終了:WiFiの結果ダイアログを表示してから終了させる
				bool isWin = (1 == tsmw.Rank);
				entryEndBattleScene(isWin);
				turn = Turn.WiFiBattleResult_e;
				break;

			// Each click in this turn shows the next remaining achievement, then the induction
			// dialog. Only after both return false does the mode leave.
			case Turn.WiFiBattleResult_e:
				//実績の獲得があれば表示させる。
				bool isAchievement = createCurrentAchievementDialog();
				if(isAchievement) break;

				bool isInduction = createInductionDialog();
				if(isInduction) break;

				// Solo practice just leaves the lobby. In a match where the host has left, a
				// host-ended dialog is shown under the error-exit turn, so its OK button leaves
				// through the case below.
				if(NetWiFiObjectUtil.GetSoloMode())
				{
					if(null != multiLobby)
					{
						multiLobby.ExitLobby();
					}
				}
				else
				{
					//ホストが退出した場合
					if(multiLobby != null && multiLobby.isHostExitLobby)
					{
						//ホスト退出したというダイアログを表示して終了
						multiLobby.ExitLobby();
						sceneDialogBox(DLG_KEY_END_LOBBY, DialogOnClick, null, lobbyName ?? string.Empty);
						turn = Turn.WiFiBattleErrorExit_e;
						break;
					}
				}

				sceneSetFadeOut(1.0f);
				turn = Turn.ExitWithFadeWait_e;

				break;

			// Reached after the network-error or host-left dialog.
			case Turn.WiFiBattleErrorExit_e:
				if(null != multiLobby)
				{
					multiLobby.ExitLobby();
				}
				sceneSetFadeOut(1.0f);
				turn = Turn.ExitWithFadeWait_e;
				break;

			// Any other turn, such as the Tips dialog turn before the end is reached, fades out
			// and exits.
			default:
				sceneSetFadeOut(1.0f);
				turn = Turn.ExitWithFadeWait_e;
				break;
			}		
		}
	}

	/// <summary>WiFi対戦終了ダイアログ</summary>
	/// <param name="totalGameNum">ゲーム総数</param>
	/// <param name="winGameNum">勝利ゲーム数</param>
	public void CreateWiFiBattleResultDialog(int totalGameNum, int winGameNum)
	{
		//テトリスメインを取得
		ObnerixMainWiFi tsmw = sceneObjObnerixMain as ObnerixMainWiFi;

		//送る文字列を作る
		string[] str;
		// Solo practice shows only the GetTotalDropMino count, using a separate dialog key on
		// retire; the win and game counts are not used.
		if(NetWiFiObjectUtil.GetSoloMode())
		{
			if(tsmw.IsRetire)
			{
				//リタイヤ時にはリタイヤのダイアログ
				sceneDialogBox(DLG_KEY_WIFI_PRACTICE_RETIRE, DialogOnClick, null, tsmw.GetTotalDropMino().ToString());
			}
			else
			{
				sceneDialogBox(DLG_KEY_WIFI_PRACTICE_END, DialogOnClick, null, tsmw.GetTotalDropMino().ToString());
			}
		}
		else
		{
			// Rank, wins and total games in that order; for example rank 1 with 3 wins out of 5
			// gives {"1","3","5"}.
			str = new string[]{tsmw.Rank.ToString(), winGameNum.ToString(), totalGameNum.ToString()};

			sceneDialogBox(DLG_KEY_WIFI_BATTLE_RESULT, DialogOnClick, null, str);
		}
	}

	/// <summary>
	/// クエストクリアー
	/// </summary>
	public override void DoQuestEnd()
	{
		// Marks this player as being at the result stage in the lobby before the Tips dialog
		// opens.
		if(null != multiLobby)
		{
			multiLobby.UpdateMyPlayerState(MultiPlayLobby.PlayerState.GameResult_e);
		}

		//Tips表示
		string str = GenerateTips();

		// turn is set to Quest_Clear_End_e below before any click can arrive, so clicking this
		// Tips dialog starts the end-battle subscene.
		var obj = sceneDialogBox("Tips", DialogOnClick, null, str);
		// Expects the dialog to have a child named background with a UISprite.
		var back = obj.transform.Find("background").GetComponent<UISprite>();
		back.enabled = false;


		//エンド用のBGMに切り替えて
		//戦闘をクリア結果に変更して
		battle.ChangeQuestEnd();
		turn = Turn.Quest_Clear_End_e;
	}

	/// <summary>クエスト開始</summary>
	protected override void ProcessQuestStart()
	{
		//フェードイン待ち
		if(sceneIsFadeEnd() == false)
		{
			return;
		}

		//ソロ練習じゃないなら自分たちがホストを譲られる側か、譲る側の判定	
		if(NetWiFiObjectUtil.GetSoloMode() == false)
		{
			//譲られる側
			if(null != multiLobby && !multiLobby.isHost)
			{
				//ホストの情報が取れたなら作る
				if(!NetWiFiObjectUtil.hostExists())
				{
					// A non-host waits here each frame until the host's network object exists.
					return;
				}
				// MakeMine runs once per scene because makedMine is reset in AwakeScene. This
				// frame ends after it, so the countdown starts on the next frame.
				if(!makedMine)
				{
					makedMine = true;
					NetWiFiObjectUtil.MakeMine();
					//送る
					return;
				}
			}

			// Both sides count down the 30-second wait while the handshake is pending; at 60 fps
			// it reaches zero after about 1800 frames and sets the find-error flag.
			startWaitTimeOutTimer -= Time.deltaTime;

			if(startWaitTimeOutTimer <= 0.0f)
			{
				NetWiFiObjectUtil.SetFindError(true);
				return;
			}
		}

		//複数人プレイの場合は通信待ち
		if( multiLobby != null && multiLobby.GetPlayerCount() > 1 )
		{
			//ホスト側の場合
			if( NetWiFiObjectUtil.IsHost() )
			{
				// The host sends start only when every client reports ready; until then this
				// method returns each frame.
				bool isReady = NetWiFiObjectUtil.IsReadyClientAll();
				
				//スタートコマンドの送信
				if(isReady)
				{
					NetWiFiObjectUtil.SendStart();
				}
				else
				{
					return;
				}
			}
			//クライアント側の場合
			else
			{
				// A client resends ready every 0.5 seconds until the start command arrives. The
				// timer starts at 0, so the first send happens on the first pass.
				sendReadyTimer -= Time.deltaTime;
				if(!NetWiFiObjectUtil.IsStart())
				{
					if(sendReadyTimer <= 0f)
					{
						NetWiFiObjectUtil.SendReady();
						sendReadyTimer = 0.5f;
					}
					return;
				}
			}
		}

		// The base quest start runs only once the handshake has passed, or straight away when
		// there is one player.
		base.ProcessQuestStart();

		//ソロ練習
		if( ( multiLobby != null && NetWiFiObjectUtil.GetSoloMode() ) || multiLobby.GetPlayerCount() <= 1 )
		{
			//相手と戦わないので相手モデル表示しない
			battle.HideEnemyModel();
		}

		// Runs after the base start, followed by switching this player's lobby state to
		// GamePlay_e.
		NetWiFiObjectUtil.BattleStartErrorCheck();
		multiLobby.UpdateMyPlayerState(MultiPlayLobby.PlayerState.GamePlay_e);
	}

	/// <summary>勇者死んだ前</summary>
	protected override void ProcessHeroDieBefore()
	{
		// waitDieTimeoutTimer builds up across frames. Under 10 seconds the method waits until the
		// hero is neither alive nor out of idle; after that it forces the change and logs an
		// error.
		waitDieTimeoutTimer += Time.deltaTime;
		
		//勇者死亡待ち強制解除用のタイムアウト時間
		if(10f > waitDieTimeoutTimer)
		{
			//勇者出現中または死亡中なら待つ
			if( battle.CheckHeroAlive() == true )
			{
				return;
			}
			
			//勇者待機モーション中でなければ待つ
			if( battle.CheckHeroIdle() == false )
			{
				return;
			}
		}
		else
		{
			Debug.LogError("HeroDieBefore Timeout");
		}


		
		// Reset so a later wait starts from zero.
		waitDieTimeoutTimer = 0f;
		battle.state = BattleQuest.Battle.HeroDie_e;
		battle.ChangeHeroDie();

		// Watch mode is entered only from a turn outside the ignored list, so after quest clear
		// turn stays Quest_Clear_End_e.
		var ignoreError = isIgnoreErrorCheckTurn(turn);
		if(ignoreError == false)
		{
			turn = Turn.WiFiWatchMode_e;
		}

		SoundManager.PlayJingle(SoundManager.JingleID.lose_e, false);
	}

	/// <summary>勇者が負けたとき</summary>
	protected override void ProcessLoseBattle()
	{
		Debug.LogError("ModeObnerixQuestWiFi.ProcessLoseBattle");
	}

	/// <summary>戦闘終了シーンの呼出</summary>
	/// <param name="isWin">勝ってたらtrue</param>
	protected override void entryEndBattleScene(bool isWin)
	{
		// Stays true until EndSubSceneNotify sees the end-battle subscene finish.
		NetworkErrorHandler.isBattle = true;

		ObnerixMainWiFi tsmw = sceneObjObnerixMain as ObnerixMainWiFi;
		entrySubScene<MultiPvPEndBattle>
			(
				new MultiPvPEndBattle.Param
					(
						isWin
						, startPlayerNum
						, tsmw.GetTotalDropMino()
					)
			);
	}

	/// <summary>子シーンが返事をしやがれしてきた</summary>
	/// <param name="endScene">こいつだれ？</param>
	/// <param name="result">えんりざると？</param>
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		//シーンごとに処理分け分け
		base.EndSubSceneNotify(endScene, result);

		Type sceneType = endScene.GetType();

		int endCode = result.EndCode;

		//対戦終了ならここにくる
		if(sceneType == typeof(MultiPvPEndBattle))
		{
			NetworkErrorHandler.isBattle = false;

			//正常終了
			switch(endCode)
			{
			// Any other end code, or a missing result or battle info, goes straight to Exit_e
			// without a dialog.
			case EndBattleBase<MultiPvPEndBattle.ResponseData>.END_CODE_NO_ERROR:

				EndBattleBase<MultiPvPEndBattle.ResponseData>.Result battleResult = result as EndBattleBase<MultiPvPEndBattle.ResponseData>.Result;

				if (battleResult == null || battleResult.battleInfo == null)
                {
                    turn = Turn.Exit_e;
                    break;
                }

				//勝敗の取得
				int winCount	= battleResult.battleInfo.winCount;
				int loseCount	= battleResult.battleInfo.loseCount;

				//実績
				getAchievementData	= battleResult.battleInfo.achievedDataList;
				// createCurrentAchievementDialog advances this enumerator one step for each
				// result-dialog click.
				currentAchievement	= (getAchievementData != null) ? getAchievementData.GetEnumerator() : null;

				//Ads公開可能か否か
				doPublicity = 0 < battleResult.battleInfo.doPublicity;

				//終了ダイアログを表示
				CreateWiFiBattleResultDialog(winCount + loseCount, winCount);
				
				break;
	      		
			default:
				turn = Turn.Exit_e;
				break;
			}
		}
	}

	/// <summary>ティップス生成処理</summary>
	/// <remarks>ティップスを生成しない場合はstring.Empty</remarks>
	protected override string GenerateTips()
	{
		// Picks a random index in [0, cnt); with cnt 4 this gives 0 to 3. An empty library returns
		// an empty string.
		int cnt = TxtLib.GetCountWith(TxtLib.Lib.WifiTipsLib);
		if(cnt <= 0)
		{
			return string.Empty;
		}

		int rand = UnityEngine.Random.Range(0, cnt);
		return TxtLib.getTipsStringWithEnumWithKey(TxtLib.Lib.WifiTipsLib, rand);
	}

	/// <summary>ルームに戻る時の処理</summary>
	/// <param name="nextMenu">遷移先のメニューenum</param>
	/// <param name="param">次画面へ渡すパラメーターオブジェクト</param>
	protected override void ProcessExit(string nextMenu, ModeQuest.SceneArgument param = null)
	{
		//黒フェードを消す
		SetTouchScreenEffect(true);

		//ソロ練習を消す
		NetWiFiObjectUtil.SetSoloMode(false);

		//ルームに戻ってからまた選択してね
		sceneChange(nextSceneName, true, param);
	}

	//-------------------------------------------------------
	//! 成功時にセーブする
	//-------------------------------------------------------
	public override bool Save()
	{
		// Saving is disabled in this mode. SaveCheck also returns false, and the register
		// overrides only clear necessarySave.
		return false;
	}

	//-------------------------------------------------------
	//! BattleInfo更新
	//-------------------------------------------------------
	protected override void updateBattleInfo()
	{
		//更新なし
	}

	//-------------------------------------------------------
	//! セーブ登録しない
	//-------------------------------------------------------
	public override void SaveRegist(BattleInfo.BattlePhase bp)
	{
		//セーブ必要フラグ消去
		necessarySave = false;
	}

	//-------------------------------------------------------
	//! セーブ登録しない
	//-------------------------------------------------------
	public override void SaveForceRegist(BattleInfo.BattlePhase bp)
	{
		//セーブ不要フラグ消去
		necessarySave = false;
	}
	
	//-------------------------------------------------------
	//! セーブチェック(常にfalse)
	//-------------------------------------------------------
	public override bool SaveCheck()
	{
		return false;
	}

	/// <summary>現在の実績情報でダイアログを作成。実績があったかどうかを返す。</summary>
	/// <returns>実績があったかどうか</returns>
	private bool createCurrentAchievementDialog()
	{
		// Returns false when there is no enumerator or it is exhausted, which lets the caller move
		// on to the induction dialog.
		if (null == currentAchievement ||
			false == currentAchievement.MoveNext())
		{
			return false;
		}
		// An entry that is not an AchievementInfo also returns false for this click.
		MultiPvPEndBattle.AchievementInfo info = currentAchievement.Current as MultiPvPEndBattle.AchievementInfo;
		if (info == null)
		{
			return false;
		}

		// Placeholder values for TextConvert to substitute into the localized description.
		Dictionary<string, string> replaceDict = new Dictionary<string, string>();
		replaceDict["type"]			 = info.type.ToString();
		replaceDict["clear_condition"] = info.clearCondition.ToString();
		replaceDict["prize_medal"]	 = info.prizeMedal.ToString();

		// 実績条件IDがnullだった場合は、実績IDで代替する
		string uiTextId	= info.conditionId ?? info.achievementId.ToString();
		string uiText	= LocalizedData.GetText(LocalizedData.Category.AchievementDesc, uiTextId);
		string text		= TextConvert.Convert(uiText, replaceDict);

		//終了ダイアログを表示
		sceneDialogBox(DLG_KEY_WIFI_ACHIEVEMENT, DialogOnClick, null, text ?? string.Empty);
		return true;
	}

	/// <summary>誘導ダイアログを作成</summary>
	/// <returns>誘導ダイアログを作成したか</returns>
	private bool createInductionDialog()
	{
		//文字列取得
		string message = LocalizedData.GetText(LocalizedData.Category.Common, "wifi_induction_to_main");
		
		//誘導しない場合は終了
		if(!doPublicity)
		{
			return false;
		}

		// Button 1 opens the leave-room confirmation, with end-room wording for the host and exit
		// wording otherwise. With no joined lobby that dialog is skipped and treated as yes. Any
		// other button clears doPublicity and re-enters DialogOnClick; the result turn is still
		// set, so the flow goes on toward leaving.
		var dialog = sceneDialogBox(DLG_KEY_INDUCTION_TO_MAIN, delegate (DialogBoxBase dlg, string key, int idx) { 
			if(idx == 1)
			{
				MultiPlayLobby.LobbyData joinedData = multiLobby.GetJoinedLobbyData();

				//ルーム削除
				string key2 = multiLobby.isHost == false ? DLG_KEY_CONFIRM_EXIT_LOBBY : DLG_KEY_CONFIRM_END_LOBBY;
				if(joinedData == null)
				{
					confirmExitRoomDialogDelegate(null, string.Empty, 1);
					return;
				}
				sceneDialogBox(key2, confirmExitRoomDialogDelegate, null, lobbyName);
			}
			else
			{
				//ボタンを二度と表示しないようにする
				doPublicity = false;
				DialogOnClick(dlg, key, idx);
			}
                }, null, message);

		if(null == dialog)
		{
			return false;
		}

		// Moves the text panel to local y 50 when that child exists.
		var trans = dialog.transform.Find("DialogPanel/TextPanel");
		if(null != trans)
		{
			//テキスト位置を調整
			var piv = trans.localPosition;
			piv.y = 50;
			trans.localPosition = piv;
		}
			
		return true;
	}

	/// <summary>ルーム削除確認ダイアログのコールバック</summary>
	/// <param name="dlg">ダイアログインスタンス</param>
	/// <param name="key">押された選択肢のキー</param>
	/// <param name="idx">押された選択肢のインデックス(1:yes)</param>
	private void confirmExitRoomDialogDelegate(DialogBoxBase dlg, string key, int idx)
	{
		//yes
		if(idx == 1)
		{
			// Leaves and destroys the lobby object and the server instance. It then exits to the
			// main scene with the summon menu as the awake menu; ProcessExit reads nextSceneName.
			multiLobby.ExitLobby();
			destroyMultiLobby();
			MultiPlayLobby.DestroyTNServerInstance("_Server");

			//召喚画面に戻る
			returnParam = new ModeQuest.SceneArgument ();
			returnParam.awakeMenu = ModeQuest.MenuId.Summon_e;
			returnParam.menuParam = null;

			sceneSetFadeOut(1.0f);

			//メインに戻る
			nextSceneName = toMainSceneName;

			turn = Turn.ExitWithFadeWait_e;

						
		}
		else
		{	//「いいえ」
			// Any other button falls back to DialogOnClick for the current turn.
			DialogOnClick(dlg, key, idx);
		}
	}

	/// <summary>LobbyJoin Destroy</summary>
	private void destroyMultiLobby()
	{
		if(null != multiLobby)
		{
			GameObject.Destroy(multiLobby.gameObject);
			multiLobby = null;
		}
	}

	/// <summary>IgnoreErrorなTurnか</summary>
	/// <param name="t">チェックするTurn</param>
	/// <returns>チェックしない場合はtrue</returns>
	private bool isIgnoreErrorCheckTurn(Turn t)
	{
		// Linear scan of the fixed list; the scan order does not affect the result.
		for(int i = ignoreErrorTurnList.Length - 1; 0 <= i; --i)
		{
			if(ignoreErrorTurnList[i] == t)
			{
				return true;
			}
		}

		//特殊条件: ObnerixMainWiFiのゲームセットならスルー
		var tmw = sceneObjObnerixMain as ObnerixMainWiFi;
		// Watch mode is also ignored once the puzzle game has ended, so errors after game set are
		// not reported.
		if(null != tmw && tmw.IsGameSet && t == Turn.WiFiWatchMode_e)
		{
			return true;
		}

		return false;
	}
}
