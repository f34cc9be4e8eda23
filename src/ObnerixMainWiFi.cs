/*
 * Runs the WiFi multiplayer version of the puzzle battle scene on top of ObnerixMain. It builds a
 * WiFiEngine and finds the MPLobby object; then each frame UpdateWiFiProcess reads ranks from
 * NetWiFiObjectUtil to decide win, loss or watch mode, and which rank badges to show over the
 * monster frames. Pausing, retiring, time-up and network errors all freeze the engine, hide the
 * timer and set isPause. ChangeGameResultWait and CheckGameSet share isGameSet and fixRank, so a
 * result is fixed only once. Penalty block callbacks forward to the battle quest and toggle one
 * white blink overlay over the play area, and solo mode or a missing lobby skips all rank logic.
 */
using System;
using UnityEngine;
using DRASANEX.ObnerixCore;
using DRASANEX.ObnerixQuest;

public class ObnerixMainWiFi : ObnerixMain {
	// WiFi対戦表示最大値
	private const int	MAX_RANK_DISP			= 3;

	// 背景ブラー
	private readonly Vector3 BG_MASK_POS			= new Vector3(253,-385,40);

	// 発光エリアスケール
	private readonly Vector3 blinkArea			= new Vector3(350, 620, 1);
	/// <summary>
	/// Scale and local position given to the white blink overlay when CreatePuzzleAreaBlink parents
	/// it under nguiPanel.
	/// </summary>
	private readonly Vector3 blinkPosition		= new Vector3(0, -160, 0);

	// ゲームセット判定
	public bool IsGameSet
	{
		get
		{
			// Once true it never returns to false: every other assignment sets true, and
			// CheckGameSet only clears it inside its own tentative check while it was already
			// false.
			return isGameSet;
		}
	}

	public bool IsRetire
	{
		get
		{
			return isRetire;
		}
	}

	// 確定着順
	public int Rank
	{
		get
		{
			// Rank fixed for this player: 1 on a win, 2 on a loss, 3 or more on entering watch
			// mode, and 0 until one of these happens.
			return fixRank;
		}
	}

	// prefab
	private GameObject	stringWin		= null;			// 勝ちテクスト
	private GameObject	stringLose		= null;			// 負けテクスト
	/// <summary>
	/// Single blink overlay instance; null while none is showing, which CreatePuzzleAreaBlink uses
	/// to avoid stacking a second one.
	/// </summary>
	private GameObject	puzzleBlink		= null;			// 発光


	// 着順表示
	private UIPanel		rankRoot		= null;
	private UISprite[]	rankDisp		= null;
	/// <summary>
	/// Grey backing sprites for ranks 2 and 3; slot 0 stays null because the 1st-place badge gets
	/// no backing.
	/// </summary>
	private UISprite[]	rankDispLose	= null;

	// ロビー
	private MultiPlayLobby	multiLobby	= null;
	/// <summary>
	/// Rank seen on the previous CheckGameSet call, so the win branch runs only on the call where
	/// the rank changes.
	/// </summary>
	private int			preRank			= 0;
	private int			fixRank			= 0;

	// ゲームセット判定
	private bool		isGameSet		= false;

	// リタイア判定
	private bool		isRetire		= false;

	// 観戦確認ダイアログ
	private DialogBase	watchDialog		= null;

	// テクスチャロード
	public override void LoadObnerixMain(UIAtlas atlas)
	{
		base.LoadObnerixMain(atlas);

		// 勝敗テクスト
		if(stringWin == null){
			// The win and lose texts are created once, parented to nguiPanel on layer 8 and hidden
			// until CheckGameSet or ChangeGameResultWait activates them; the null checks keep a
			// repeated load from making duplicates.
			stringWin = SceneBase._resMng.CreateObject("Prefabs/UI/", "Battle/BattleWin");
			sceneAddObject(nguiPanel,stringWin);
			stringWin.layer = 8;
			stringWin.transform.localPosition = new Vector3(0,72,-36);
			stringWin.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			VersionUtility.SetActive( stringWin, false);
		}

		if(stringLose == null){
			stringLose = SceneBase._resMng.CreateObject("Prefabs/UI/", "Battle/BattleLose");
			sceneAddObject(nguiPanel,stringLose);
			stringLose.layer = 8;
			stringLose.transform.localPosition = new Vector3(0,320,-36);
			stringLose.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			SceneBase._screen.setMultiAspectTop( stringLose );
			VersionUtility.SetActive( stringLose, false);
		}

		// ブラー
		SceneBase._guiMng.CreateSprite<UISprite>("WiFi_bg_mask",
									   nguiPanel,
									   atlas,
									   "WiFi_bg_mask",
									   	BG_MASK_POS,
									   	UIWidget.Pivot.Center);

		// 着順表示
		CreateRankDisp(atlas);
	}

	// エンジン生成
	protected override void BuildEngine() 
	{
		// エンジン
		WiFiEngineBuilder engine_builder = new WiFiEngineBuilder();
		mEngine = engine_builder.Build(mGameSession, 10, 18, 0, false);

		// 自分ソロ判定
		bool iswatch = NetWiFiObjectUtil.GetSoloMode();
		NetWiFiObjectUtil.SetSoloMode(iswatch);

		// マルチロビー矢所得
		GameObject lobbyobj = GameObject.Find("MPLobby");
		// MPLobby may be absent; multiLobby then stays null, and CheckGameSet,
		// CheckChangeRankDisp, ChangeGameResultWait and ChangeWatchMode skip their rank handling.
		if(lobbyobj != null){
			multiLobby = lobbyobj.GetComponent<MultiPlayLobby>();
		}
		if(null != multiLobby && multiLobby.isHost){
			NetWiFiObjectUtil.MakeMine();
		}

		// 最大行と最大列を指定する
		MatrixSizeSetting(FieldType.WiFi);
	}

	protected override void CreateCharacterIconView()
	{
		iconView = new WiFiCharactorIconView( this, null, null );
		iconView.Initialize();
	}


	// ボタン表示/非表示
	public override void PauseButtonSetVisible(bool flg)
	{
		GameObject buttons = (nguiPanel.transform.Find("pauseButton").gameObject);
		// The pause button follows flg only in solo mode; in a real match it stays hidden whatever
		// flg says, and the option button and attribute diagram are hidden in every mode.
		if(true == NetWiFiObjectUtil.GetSoloMode()){
			VersionUtility.SetActive( buttons, flg );
		}
		else{
			VersionUtility.SetActive( buttons, false );
		}
		if(pauseMenuOptionButton != null){
			VersionUtility.SetActive( pauseMenuOptionButton, false );
		}
		if(attributeDiagram != null){
			VersionUtility.SetActive( attributeDiagram.gameObject, false );
		}
	}

	//-------------------------------------------------------------------------
	// ゲーム側で使用するポーズ処理：通話モード
	//-------------------------------------------------------------------------
	protected override void TouchPauseButtonIn(bool gotoRetire)
	{
		// Keeps a second pause menu from opening while one is already up.
		if(isPause == true){
			return;
		}

		// Pausing is accepted only while a piece is falling or locking; in any other engine state
		// the touch is ignored.
		if(mEngine.GetState() == ObnerixCore.State.stateFalling ||
		   mEngine.GetState() == ObnerixCore.State.stateLock )
		{
			dropEnable = false;

			// ポーズ表示
			isPause = true;
			battleProgress.CountDown = 0;
			battleProgress.Black = true;
			battleTimer.SetVisible( false );
			battleTimer.Pause( false );
			VersionUtility.SetActive( pauseLabel, true );
			// 敵送信中止
			if(false == isAttackPause){
				mEngine.HandleGameAction(1094u , 0);
			}

			// リリース出来るピースをクリア
			ClearStockReleasableIcon();

			// クリア一旦停止
			sendBattleScene(PuzzleSendType.Pause_e, 1);

			// ポーズメニューを開く
			DialogBase dialog = sceneDialogBox("pauseWiFiPractice", new DialogBoxBase.OnFinish(PauseMenuDelegate));
			dialog.SetCancelIndex(-1);

			// AVG
			Singleton<KPIManager> .GetInstance().SetAvgAdjust(true);
			ResetTouchState(true);
		}
	}

	//-------------------------------------------------------------------------
	// ゲーム側で使用するポーズメニュー
	//-------------------------------------------------------------------------
	protected override void PauseMenuDelegate(DialogBoxBase instance, string key, int buttonIdx)
	{
		// つづける
		if(buttonIdx == 0){
			// エフェクトのみ更新
			if(isPauseCount == false && isPause == true ){
				// Resume runs once per pause, guarded by isPauseCount; isPause is left true here
				// and the timer stays hidden.
				isPauseCount = true;
				battleTimer.SetVisible( false );
				battleTimer.Pause( false );
				VersionUtility.SetActive( pauseLabel, false );

				battleProgress.CountDown = 0;
			}

			// AVG
			Singleton<KPIManager> .GetInstance().SetAvgAdjust(false);

			return;
		}

		// ワイファイを終了する
		if(buttonIdx == 1){
			// 負け相当
			ChangeGameResultWait();
			battleProgress.Background = true;
			isGameSet = true;
			isRetire = true;

			// AVG
			Singleton<KPIManager> .GetInstance().SetAvgAdjust(false);
		}
	}

	//-------------------------------------------------------------------------
	// クイックドロップアイコン移動処理無し
	//-------------------------------------------------------------------------
	protected override void UpdateQuickDrop(float time){}
	protected override void AddQuickDrop(float quickDropCount, float fx, float fy){}

	// トップアウトダメージレート
	public override float TopoutDamageRate
	{
		get
		{
			// Fixed multiplier for top-out damage in WiFi matches, replacing the base value.
			return 5.0f;
		}
	}

	// 開始演出処理
	protected override void UpdateScene()
	{
		// 通常処理
		base.UpdateScene();

		// 負け判定
		if(mEngine.GetState() == ObnerixCore.State.stateGameOver && false == NetWiFiObjectUtil.IsMineLose()){
			// IsMineLose is checked first, so SendLose is issued only while the network side
			// reports no loss for this player.
			NetWiFiObjectUtil.SendLose();
		}

		// ロビーの制限時間を反映する
		if(false == NetWiFiObjectUtil.IsLimitInfinity())
		{
			// The lobby's time limit is pushed into the timer on every frame unless the lobby set
			// no limit.
			battleTimer.SetTimer(NetWiFiObjectUtil.GetLimitTime());
		}
	}

	// 終了処理
	protected override void DestroyScene()
	{
		// WiFiオブジェクトの削除
		NetWiFiObjectUtil.DeleteAll();
		// Network objects are removed before this class's UI objects are destroyed, and base
		// cleanup runs last.
		NetWiFiObjectUtil.Clear();

		if(stringWin != null){
			UnityEngine.Object.Destroy(stringWin);
		}
		stringWin = null;

		if(stringLose != null){
			UnityEngine.Object.Destroy(stringLose);
		}
		stringLose = null;

		// 着順表示
		DestroyRankDisp();

		// 通常
		base.DestroyScene();
	}

	//-------------------------------------------------------------------------
	// プログレスタイマーの制御
	//-------------------------------------------------------------------------
	protected override void UpdateWiFiProcess()
	{
		// ゲームセット判定
		CheckGameSet();

		// 着順表示切り替わり
		CheckChangeRankDisp();
	}

	//-------------------------------------------------------------------------
	// テクニック表示
	//-------------------------------------------------------------------------
	protected override void PutTechnique(techBonus no, ref ObnerixBase.DropData drop)
	{
		// 相手用メッセージ
		NetWiFiObjectUtil.TechniqueForWatch((int)no);

		// 自分用表示
		base.PutTechnique(no, ref drop);
	}

	// 観戦ボタンから呼び出される
	public void PutTechniqueCall(int no)
	{
		ObnerixBase.DropData drop = new ObnerixBase.DropData();
		// Calls the override rather than the base, so a technique triggered from the watch button
		// is also forwarded to watchers; the new DropData holds default values.
		PutTechnique((techBonus)no, ref drop);
	}

	//-------------------------------------------------------------------------
	// ゲームセット判定
	//-------------------------------------------------------------------------
	void CheckGameSet()
	{
		// There is no rank tracking without a lobby or in solo mode.
		if(null == multiLobby || true == NetWiFiObjectUtil.GetSoloMode()){
			return;
		}

		int rank = NetWiFiObjectUtil.GetRank( multiLobby.GetMyPlayerID() );

		// 1位なので勝ち確定
		if(rank != preRank && isGameSet == false){
			if(rank == 1){
				fixRank = rank;
				ChangeGameResultWait();
				battleProgress.Background = true;
				isGameSet = true;
				VersionUtility.SetActive( stringWin, true );
				sceneModeObnerixQuest.DoQuestClear();
				ClearPuzzleAreaBlink();
			}
		}

		// 参加全員終了が発生したので観戦可能
		if(rank >= 3 && isGameSet == false){
			isGameSet = true;
			for(int i=0; i<multiLobby.GetPlayerCount(); i++)
			{
				if(i == multiLobby.GetMyPlayerID()){
					continue;
				}

				if(NetWiFiObjectUtil.GetRank(i) == 0){
					isGameSet = false;
				}
			}
			if(isGameSet == true){
				if(null != watchDialog){
					// Closes the watch-mode dialog that ChangeGameResultWait opened, if there is
					// one.
					watchDialog.Close( true, 0.15f, false);
				}
				sceneModeObnerixQuest.DoQuestEnd();
				ClearPuzzleAreaBlink();
			}
		}

		preRank = rank;
	}

	//-------------------------------------------------------------------------
	// ゲーム側で使用するゲーム結果待ちに移るイベント
	//-------------------------------------------------------------------------
	protected override void ChangeGameResultWait()
	{
		// ロックアウト時のポーズ判定
		// ポーズ表示
		if(isPause == false && false == IsTutorial() ){
			// Freezes play once; this is skipped when already paused or in the tutorial, and
			// message 1070 goes to the core messaging server as in WiFiErrorPause.
			isPause       = true;
			dropEnable    = false;
			battleTimer.SetVisible( false );
			battleTimer.Pause( false );
			mEngine.HandleGameAction(1095u , 0);
			DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1070, null);
			ResetTouchState(true);
		}

		// Without a lobby, or in solo mode, the quest simply ends with no rank result.
		if(null == multiLobby || true == NetWiFiObjectUtil.GetSoloMode()){
			sceneModeObnerixQuest.DoQuestEnd();
			ClearPuzzleAreaBlink();
			return;
		}
		int rank = NetWiFiObjectUtil.GetRank( multiLobby.GetMyPlayerID() );
		// Rank 2 is a fixed loss. Rank 3 or worse enters watch mode, which keeps the dialog in
		// watchDialog and leaves isGameSet for CheckGameSet to set once all others finish. Rank 0
		// or 1 gets only the pause above.
		if(rank == 2){
			fixRank = rank;
			battleProgress.Background = true;
			isGameSet = true;
			VersionUtility.SetActive( stringLose, true );
			sceneModeObnerixQuest.DoQuestEnd();
			ClearPuzzleAreaBlink();
		}
		// 観戦モード
		else if(rank >= 3){
			fixRank = rank;

			// 観戦したダイアログ表示
			watchDialog = sceneDialogBox("aboutWiFiWatchMode", null);

			VersionUtility.SetActive( stringLose, true );

			// バトルクエスト側を終了させる
			sceneBattleQuest.ClearTargetEnemy(false);

			// 観戦メッセージ送信
			sendBattleScene(PuzzleSendType.TimeUpWifi_e, 0);
			ClearPuzzleAreaBlink();
		}
	}

	//-------------------------------------------------------------------------
	// 観戦モード相手指定
	//-------------------------------------------------------------------------
	public void ChangeWatchMode(int touchNum)
	{
		if(null == multiLobby){
			return;
		}
		int myID = multiLobby.GetMyPlayerID();

		// ゲームオーバーならさしかえする
		if(NetWiFiObjectUtil.GetRank(myID) == 0){
			// Only a player who already has a rank may switch the watch target.
			return;
		}

		// 相手の番号を列挙
		// 自分周りぐるぐるチェック
		int enemyID = 0;
		// touchNum counts opponents only and skips this player's own ID; for example, with 4
		// players and myID 1, touchNum 0, 1 and 2 select IDs 0, 2 and 3. A touchNum past the last
		// opponent selects nothing.
		int count   = 0;
		for(; enemyID < multiLobby.GetPlayerCount(); enemyID++)
		{
			if(enemyID == myID){
				continue;
			}

			if(touchNum == count){
				NetWiFiObjectUtil.SetWatch(enemyID);
				break;
			}
			count++;
		}
	}

	// お邪魔ブロック受信
	protected override void RecievePenaltyMino(int playerId, int pMino)
	{
		// 発光
		CreatePuzzleAreaBlink();

		// モンスター処理
		if(sceneBattleQuest != null) {
			sceneBattleQuest.RecievePenaltyMino(playerId, pMino);
		}
	}
	// お邪魔ブロック送信
	protected override void SendPenaltyMino(int playerId, int pMino)
	{
		// モンスター処理
		if(sceneBattleQuest != null) {
			sceneBattleQuest.SendPenaltyMino(playerId, pMino);
		}
	}
	// お邪魔ブロック計算
	protected override void ExecPenaltyMino(int pMino)
	{
		// 発光停止
		if(isTimeUp == false){
			// After time is up the blink is left on, since TimeupProcess uses the same overlay.
			ClearPuzzleAreaBlink();
		}

		// モンスター処理
		if(sceneBattleQuest != null) {
			sceneBattleQuest.ExecPenaltyMino(pMino);
		}
	}
	// お邪魔ブロック減産
	protected override void ClearPenaltyMino(int playerId)
	{
		// モンスター処理
		if(sceneBattleQuest != null) {
			sceneBattleQuest.ClearPenaltyMino(playerId);
		}
	}
	// 攻撃対象変更
	protected override void ChangeTargetPenaltyMino(int target)
	{
		// モンスター処理
		if(sceneBattleQuest != null) {
			sceneBattleQuest.ChangeTargetPenaltyMino(target);
		}
	}
	// お邪魔回避
	protected override void OffsetPenaltyMino()
	{
		// 発光停止
		if(isTimeUp == false){
			ClearPuzzleAreaBlink();
		}
	}

	// TimeUp
	protected override void TimeupProcess(System.Object pMessage)
	{
		// テトリス発光
		if( isTimeUp == false ){
			// isTimeUp starts the blink only once and, from then on, keeps the penalty handlers
			// from clearing it.
			isTimeUp = true;
			CreatePuzzleAreaBlink();
		}

		// Without the battle quest, the timer is left running and no time-up message is sent.
		if( SceneBattleQuest == null ){
			return;
		}

		// タイマー止める
		battleTimer.ResetTimer();
		battleTimer.Pause( false );

		sendBattleScene(PuzzleSendType.TimeUpWifi_e, 1);
	}

	void OnApplicationPause(bool isPause)
	{
		// The isPause parameter hides the field of the same name. Solo play pauses locally; in a
		// match, going to the background calls SendAppPause and returning calls
		// SetAppPauseOther(true).
		if(NetWiFiObjectUtil.GetSoloMode() == true){
			PauseApplication( isPause );
			return;
		}

		if(isPause == true){
			NetWiFiObjectUtil.SendAppPause();
		}else{
			NetWiFiObjectUtil.SetAppPauseOther( true );
		}
	}

	//-------------------------------------------------------------------------
	// WiFi状態異常による強制的にポーズ状態にする
	//-------------------------------------------------------------------------
	public void WiFiErrorPause()
	{
		// リリース出来るピースをクリア
		ClearStockReleasableIcon();
		
		// クリア一旦停止
		if(sceneBattleQuest != null){
			sendBattleScene(PuzzleSendType.Pause_e, 1);
		}

		// ポーズ表示
		battleProgress.Black = true;
		battleProgress.Background = true;
		battleProgress.OffBattleCount();

		isPause = true;
		battleProgress.CountDown = 0;
		// Unlike the menu pause, this resets isPauseCount and opens no dialog.
		isPauseCount = false;
		dropEnable    = false;
		battleTimer.SetVisible( false );
		battleTimer.Pause( false );
		mEngine.HandleGameAction(1095u , 0);
		// WIFIエラーなのでシーン側ではなくネットワーク側にポーズコマンドを送らないと同期が取れない
		DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1070, null);
		ResetTouchState(true);
	}

	//-------------------------------------------------------------------------
	// 戦闘エリア発光
	//-------------------------------------------------------------------------
	private void CreatePuzzleAreaBlink()
	{
		// Only one overlay exists at a time; repeated penalty receipts keep the existing one.
		if(null != puzzleBlink){
			return;
		}

		// If CreateEffect returns null, nothing else is set and puzzleBlink stays null, so the
		// next call tries again.
		puzzleBlink = CreateEffect("Sample/", "WhiteTexture", Vector3.zero, true, false, false );
		if( puzzleBlink != null )
		{
			puzzleBlink.transform.parent = nguiPanel.transform;
			puzzleBlink.name = "PuzzleAreaBlink";
			puzzleBlink.transform.localScale = blinkArea;
			puzzleBlink.transform.localPosition = blinkPosition;
			PuzzleAreaBlink com = puzzleBlink.AddComponent<PuzzleAreaBlink>();
			if(null != com){
				com.MaxAlpha = 0.8f;
			}
		}
	}

	//-------------------------------------------------------------------------
	// 戦闘エリア発光消す
	//-------------------------------------------------------------------------
	private void ClearPuzzleAreaBlink()
	{
		if(null != puzzleBlink){
			UnityEngine.Object.Destroy(puzzleBlink);
		}
		// Reset to null even when nothing was destroyed, so CreatePuzzleAreaBlink can build a new
		// one.
		puzzleBlink = null;
	}

	//-------------------------------------------------------------------------
	// 着順表示作成
	//-------------------------------------------------------------------------
	void CreateRankDisp(UIAtlas atlas)
	{
		GUIManager gui = Singleton<GUIManager>.GetInstance();

		// ルート
		rankRoot = gui.CreatePanel("rank_root", Singleton<GUIManager>.GetInstance().NGUITop);
		// Badges live on their own panel under NGUITop, not under nguiPanel, and are positioned
		// later from monster frame positions.
		rankRoot.transform.localPosition = new Vector3(0,0,-20);

		// 画像
		string[] RANK_NAMES	= {"WiFi_1st", "WiFi_2nd", "WiFi_3rd"};
		rankDisp = new UISprite[MAX_RANK_DISP];
		rankDispLose = new UISprite[MAX_RANK_DISP];
		for(int i=0; i<rankDisp.Length; i++){
			// Array index i holds rank i+1; for example, index 1 is the 2nd-place badge named
			// rank_2.
			int rank = i+1;
			rankDisp[i] = Singleton<GUIManager>.GetInstance().CreateSprite<UISprite>("rank_" + rank,
																		   rankRoot.gameObject,
																		   atlas,
																		   RANK_NAMES[i],
																		   new Vector3(0,0,50),
																		   UIWidget.Pivot.Center);
			// Depth 4 against the backing's depth 2 keeps the badge drawn above its grey backing.
			rankDisp[i].depth = 4;
			VersionUtility.SetActive(rankDisp[i].gameObject,false);

			// 白抜
			if(rank != 1){
				rankDispLose[i] = Singleton<GUIManager>.GetInstance().CreateSprite<UISprite>("rank_lose_" + rank, 
																				   rankRoot.gameObject,
																				   atlas,
																				   "ButtonHold_disable",
																				   new Vector3(0,0,50),
																				   UIWidget.Pivot.Center);
				rankDispLose[i].depth = 2;
				rankDispLose[i].gameObject.transform.localScale = new Vector3(110,100,1);
				VersionUtility.SetActive(rankDispLose[i].gameObject,false);
			}
		}
	}

	//-------------------------------------------------------------------------
	// 着順表示切り替え
	//-------------------------------------------------------------------------
	void ChangeRankDisp(int index, int rank, bool flag = true)
	{
		if(rank > MAX_RANK_DISP){ 	// 4位は表示しない
			return;
		}


		// ランク表示番号に変換
		int rankdisp = rank - 1;

		// Callers pass only nonzero ranks, and ranks above 3 return above, so the index is 0 to 2.
		// Returning when the badge already has the requested state means the per-frame calls from
		// CheckChangeRankDisp position each badge only once.
		if(VersionUtility.IsActive(rankDisp[rankdisp].gameObject) == flag){ // 同じなら処理しない
			return;
		}

		// アクティブ化
		VersionUtility.SetActive(rankDisp[rankdisp].gameObject, flag);

		// 場所設定
		Vector3 pos = sceneBattleQuest.GetMonsterFramePosition(index);
		// index is a monster frame slot, not a player ID; the badge takes that frame's x and y.
		rankDisp[rankdisp].transform.localPosition = new Vector3(pos.x, pos.y, 0);

		// 白抜ランキング
		if(rank > 1 && rankDispLose[rankdisp] != null){
			VersionUtility.SetActive(rankDispLose[rankdisp].gameObject, flag);
			rankDispLose[rankdisp].transform.localPosition = new Vector3(pos.x, pos.y, 5);
		}
	}

	//-------------------------------------------------------------------------
	// 着順表示切り替わり確認
	//-------------------------------------------------------------------------
	void CheckChangeRankDisp()
	{
		if(null == multiLobby || true == NetWiFiObjectUtil.GetSoloMode()){
			return;
		}
		int myID = multiLobby.GetMyPlayerID();

		// count is the frame slot for each opponent in player-ID order, skipping this player. It
		// advances even for unranked opponents, so slots stay fixed; for example, 3 players with
		// myID 0 put IDs 1 and 2 in slots 0 and 1.
		int count = 0;
		for(int i=0; i<multiLobby.GetPlayerCount(); i++)
		{
			// 自分は省く
			if(i == myID){
				continue;
			}

			// 着順入ってたら表示
			int rank = NetWiFiObjectUtil.GetRank(i);
			if(rank != 0){
				ChangeRankDisp(count, rank);
			}
			count++;
		}

		// 対戦数が満杯になっていなければ自分も確認
		if(count < sceneBattleQuest.GetMonsterFrameCount())
		{
			// 自分順位
			int rank = NetWiFiObjectUtil.GetRank(myID);
			// This player's own badge uses the slot after all opponents, and only when the battle
			// quest has more frames than opponents; for example, 2 opponents and 3 frames put it
			// in slot 2.
			if(rank != 0){
				ChangeRankDisp(count, rank);
			}
		}
	}
	
	//-------------------------------------------------------------------------
	// 着順表示破棄
	//-------------------------------------------------------------------------
	void DestroyRankDisp()
	{
		// Each array slot is destroyed and cleared one by one; null slots, such as
		// rankDispLose[0], are skipped.
		if(rankDisp != null){
			for(int i=0; i<rankDisp.Length; i++){
				if(rankDisp[i] != null){
					UnityEngine.Object.Destroy(rankDisp[i].gameObject);
					rankDisp[i] = null;
				}
			}
			rankDisp = null;
		}
		if(rankDispLose != null){
			for(int i=0; i<rankDispLose.Length; i++){
				if(rankDispLose[i] != null){
					UnityEngine.Object.Destroy(rankDispLose[i].gameObject);
					rankDispLose[i] = null;
				}
			}
			rankDispLose = null;
		}
		if(rankRoot != null){
			UnityEngine.Object.Destroy(rankRoot.gameObject);
		}
	}

	//-------------------------------------------------------------------------
	// 自分の投下ミノ数を取得する
	//-------------------------------------------------------------------------
	public int GetTotalDropMino()
	{
		// Relies on mEngine being the WiFiEngine built in BuildEngine.
		WiFiEngine engine = mEngine as WiFiEngine;
		return engine.GetTotalDropMino();
	}

	//-------------------------------------------------------------------------
	// タイムアップシーン対応
	//-------------------------------------------------------------------------
	public override bool DefaultCancel()
	{
		return false;
	}
}
