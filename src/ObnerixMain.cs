/*
 * Sets up and drives a falling-block puzzle battle screen. It sizes the field grid for each field
 * type and loads preset blocks into the engine's matrix from an encoded string. It switches the
 * pause and black-screen states, and it runs short-lived popups (technique banners, quick-drop
 * rate and combo messages) held in fixed five-slot arrays. UpdateScene drives each frame: it ages
 * and releases popups, advances timers, then, outside the tutorial, reads input, runs
 * mEngine.Process with elapsed milliseconds and places the quick-drop glow sprites. dropEnable and
 * isPause are shared flags: the screen-state methods set them, and the timer, input and gauge
 * updates read them. PutTechnique and AddSkillComboMsg index their slot arrays without a null
 * check, so InitTechnique and InitQuickDrop must run before them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DRASANEX.ObnerixCore;
using DRASANEX.ObnerixQuest;

// テトリスのメイン
public partial class ObnerixMain : ObnerixBase, DRASANEX.Messaging.IHandler
{
	// ミノのサイズを変更
	public void MatrixSizeSetting(ObnerixMain.FieldType type)
	{
		// Existing buffers and field objects are cleared and destroyed before anything is rebuilt,
		// so calling this again with another type replaces the grid instead of adding to it.
		ClearBaseFieldBuf();
		ClearBaseDropBuf();
		ClearBaseShadowBuf();
		ClearBaseDropCandidateBufArray();
		DestroyFieldObjectArray(fieldObjectArray);
		DestroyFieldObjectArray(fieldObjectCacheArray);
		
		int width;
		int height;
		// Each type picks a scale factor, a cell count and a base position: Narrow is 6x11, Normal
		// 8x14, WiFi 10x18 and Wide 12x21. Any unlisted value falls through to the Normal
		// settings.
		switch(type)
		{
		case ObnerixMain.FieldType.Narrow:
			mGridAdjust = 1.33f;
			width  = 6;
			height = 11;
			SetBaseGridPosition(144, 308);
			topOutController.ChangeToNewField(TopOutController.FieldState.NARROW);
			if(minoSpriteManager != null) minoSpriteManager.SetFieldSize(MinoSpriteManager.FieldSize.NARROW);
			break;
		case ObnerixMain.FieldType.Wide:
			mGridAdjust = 0.665f;
			width  = 12;
			height = 21;
			SetBaseGridPosition(144, 333);
			topOutController.ChangeToNewField(TopOutController.FieldState.WIDE);
			if(minoSpriteManager != null) minoSpriteManager.SetFieldSize(MinoSpriteManager.FieldSize.WIDE);
			break;
		case ObnerixMain.FieldType.WiFi:
			mGridAdjust = 0.8f;
			width  = 10;
			height = 18;
			SetBaseGridPosition(144, 315);
			topOutController.ChangeToNewField(TopOutController.FieldState.WIFI);
			if(minoSpriteManager != null) minoSpriteManager.SetFieldSize(MinoSpriteManager.FieldSize.WIFI);
			break;
		case ObnerixMain.FieldType.Normal:
		default:
			mGridAdjust = 1.0f;
			width  = 8;
			height = 14;
			SetBaseGridPosition(144, 333);
			topOutController.ChangeToNewField(TopOutController.FieldState.NORMAL);
			if(minoSpriteManager != null) minoSpriteManager.SetFieldSize(MinoSpriteManager.FieldSize.NORMAL);
			break;
		}
		// Cell and frame sizes scale from a 44-unit cell. For example, Narrow gives 44 × 1.33 =
		// 58.52 and Wide gives 44 × 0.665 = 29.26, so fields with more columns use smaller cells.
		SetBaseGridSize(44 * mGridAdjust, 44 * mGridAdjust);
		SetBaseFrameSize(4 * mGridAdjust, 40 * mGridAdjust, 40 * mGridAdjust);
		
		// オブジェクト作成、初期化
		ObnerixField[,] drop = initDrop(0, 0);
		// The falling piece's 4x4 buffer uses colour 0 and zpos 0 and gets sprite depth 5. The
		// shadow buffer is built with colour 7 and zpos 1 and is emptied with clearDrop before
		// use.
		SetSpriteDepth(drop, 5);
		SetBaseDropBuf(drop);
		SetBaseShadowBuf(initDrop(7, 1));

		clearDrop(mShadowBuffer);
		

		// The field buffer is indexed [x, y] with x as the column, and every cell is created with
		// zpos 1 and colour 0.
		ObnerixField[,] fb = new ObnerixField[width, height];
		for(int y=0 ; y<height ; ++y)
		{
			for(int x=0 ; x<width ; ++x)
			{
				fb[x, y] = initObnerixField(x, y, 1, 0);
			}
		}
		SetBaseFieldBuf(width, height, fb);
		
		// 落下地点対応の配列を作る。
		this.dropCandidateArray = new List<DropCandidate>();

		List<ObnerixField[,]> dropCandidateBufferList = new List<ObnerixField[,]>();
		
		// Five candidate buffers are built, which matches the count of 5 passed to
		// SetBaseDropCandidateBufArray below; the two numbers must change together.
		for(int i = 0; i < 5; i++)
		{
			// 配列の数だけ適当な色で作る。
			ObnerixField[,] buffer = initDrop(7, 1);
			clearDrop(buffer);
			dropCandidateBufferList.Add(buffer);
		}
		
		SetBaseDropCandidateBufArray(5, dropCandidateBufferList);
	}

	// データセッティング
	public void SetMinoData(string minoAreaData, bool initMinoArea = false)
	{
		// A null string leaves the matrix and engine untouched.
		if(minoAreaData == null)
		{
			return;
		}
		
		// Entries are separated by '#' and each key is split from its value by ':'. The key
		// encodes a cell position and the value a block type.
		Dictionary<string, string> minoPointTable = CommonUtility.decodeGeneralStrOptionParam(minoAreaData, '#', ':');
		
		if(minoPointTable == null)
		{
			return;
		}
		
		// Without initMinoArea the matrix is not reset, so the new blocks are added on top of what
		// is already there.
		if(initMinoArea)
		{
			QuestMatrix matrix = (QuestMatrix)mEngine.Matrix;
			matrix.Reset();
		}
		
		// Entries whose row is less than the matrix's LineCount are skipped by the check below.
		int minLine = ((QuestMatrix)mEngine.Matrix).LineCount;
		
		foreach( KeyValuePair<string, string> kvp in minoPointTable )
		{
			// The key packs both coordinates as y × EFFECT_BASE_VALUE + x. For a base B, key 12·B
			// + 3 gives x = 3 and y = 12. A non-numeric key or value makes int.Parse throw.
			int x = int.Parse(kvp.Key) % EFFECT_BASE_VALUE;
			int y = int.Parse(kvp.Key) / EFFECT_BASE_VALUE;
			
			int type = int.Parse(kvp.Value);
			
			// Only types 0 to 6 are placed; any other value is ignored without error.
			if(type <= 6 && type >= 0 && y >= minLine)
			{
				sTetriminoInfo info = new sTetriminoInfo { tetriminoType = (TetriminoId.Type)type };
				Mino mino = MinoFactory.Create(info, Orientation.Type.first);
				QuestMatrix matrix = (QuestMatrix)mEngine.Matrix;
				matrix.SetAt(mino, x, y);
			}
		}
		
		// After placement the engine rebuilds its stack and returns to the falling state. In
		// one-touch mode it also sends message 1108 and regenerates the falling state's variables.
		mEngine.UpdateStack();
		mEngine.ReturnToFallingState();
		if(SystemMenuOptionSetting.TouchMode.OneTouch == mEngine.TouchMode)
		{
			ObnerixCoreMessaging.GetServer().MessageSend(1108, null);
			OneInputControlFallingState state = mEngine.FallingState as OneInputControlFallingState;
			if(null != state) state.RegenerateStateVariables();
		}
		
		// Touch input and soft-drop state are reset after the matrix changes, once the engine has
		// returned to the falling state.
		mQuestObnerixInput.TouchControllerReset();
		
		mEngine.ResetSoftDropState();
		((QuestMatrix)mEngine.Matrix).NotifyObservers(10);
	}
	
	// ゲーム開始
	private void StartGame()
	{
		// A hold type and colour of -1 mark the hold slot as empty. The engine is then started
		// with game action 1098.
		lineStockAttr = 0;
		mHoldData.type  = -1;
		mHoldData.rot   = 0;
		mHoldData.color = -1;
		isTimeUp        = false;
		
		mEngine.HandleGameAction(1098u, null);
	}

	// 次ステージ
	protected virtual void DoNextStart()
	{
		// Dropping is re-enabled and the cache refreshed before the engine resets for the next
		// stage. The pause button is shown only outside the tutorial.
		dropEnable = true;
		RefreshCache(true);
		if (!IsTutorial())
		{	//チュートリアルはここで表示しない
			PauseButtonSetVisible(true);
		}

		mEngine.ResetForNextStage();

		StockReleasableIconDisp();
	}

	// カウントダウン開始
	public void StartCountDown()
	{
		// The countdown stops dropping, pauses, and turns on both the black overlay and the
		// background.
		dropEnable = false;
		isPause = true;
		
		battleProgress.Black      = true;
		battleProgress.Background = true;
		
		isPauseCount = true;
		battleProgress.CountDown = 0;
		
		battleTimer.SetVisible(false);
		battleTimer.Pause(false);

		// stageCount is shown plus one, so a zero-based count of 0 displays as stage 1 of
		// StageNum.
		battleProgress.SetBattleCount(sceneModeObnerixQuest.stageCount + 1, sceneModeObnerixQuest.QuestParam.StageNum);
	}
	
	
	
	// 画面暗転
	public void SetBlackScreen(bool flag)
	{
		// dropEnable and isPause are set as opposites here: blacking out pauses the game and stops
		// drops, and clearing the black screen does the reverse.
		dropEnable = !flag;
		isPause    = flag;
		
		battleProgress.Black = flag;
		battleProgress.Background = flag;

		if(!flag)
		{
			// 画面暗転 -> 表示へ遷移した際に落下を再開する
			EnginePauseAction();
			// A Pause_e message with all-zero arguments is sent to the battle scene only when the
			// screen is uncovered.
			sendBattleScene(PuzzleSendType.Pause_e, 0, 0, 0f, 0, 0f);
		}
	}
	
	// 背景表示
	public void SetBackground(bool flag)
	{
		battleProgress.Background = flag;
	}
	
	// 終了色
	public void PlayEndFrameBlackScreen()
	{
		// Dropping stops and the game pauses, then both end-frame effects play. PlayEndFrameBlack
		// below plays only the background one.
		dropEnable = false;
		isPause    = true;
		battleProgress.onEndFrameBackground();
		battleProgress.onEndFrameBlack();
	}
	
	// 終了色(黒背景)
	public void PlayEndFrameBlack()
	{
		dropEnable = false;
		isPause    = true;
		battleProgress.onEndFrameBackground();
	}

	/// <summary>
	/// Dropping stops, the black overlay and pause button are hidden, the background is shown, and
	/// the stock icon and timer are hidden. isPause is left unchanged. The message id is then
	/// passed to mController as a uint; unchecked lets a negative id wrap instead of throwing.
	/// </summary>
	protected virtual void ChangeSkillMode(int messageId, System.Object pMessage)
	{
		dropEnable = false;
		battleProgress.Black = false;
		PauseButtonSetVisible(false);
		battleProgress.Background = true;
		SetActiveStockReleasableIcon(false);
		
		battleTimer.SetVisible(false);
		battleTimer.Pause(false);
		
		mController.HandleGameAction(unchecked((uint)messageId), pMessage);
	}
	
	// リーダースキルアナウンス開始
	public void StartLeaderSkillAnnounce()
	{		
		// The root is activated first. Each non-null announce is then shown only if it holds skill
		// info, and the root animation plays last.
		VersionUtility.SetActive(leaderSkillAnnounceRoot, true);
	
		foreach( LeaderSkillAnnounce announce in leaderSkillAnnounceList )
		{
			if( announce == null )
				continue;
			
			VersionUtility.SetActive(announce.gameObject, announce.IsHaveSkillInfo);
		}
		
		
		leaderSkillAnnounceRoot.animation.Play();
	}
	
	// リーダースキルアナウンス表示情報初期化
	public void SetLeaderSkillAnnounce(LeaderSkillAnnounceType type, UserMonsterData.Info minfo, int leaderSkillId)
	{
		// The list is indexed by the enum's integer value, and a null entry makes the call do
		// nothing.
		LeaderSkillAnnounce announce = leaderSkillAnnounceList[(int)type];
		if(announce == null )
		{
			return;
		}
				
		announce.SetLeaderSkillAnnounce(minfo, leaderSkillId);
		
		// The announce is hidden after setup; StartLeaderSkillAnnounce later decides whether it is
		// shown.
		VersionUtility.SetActive(announce.gameObject, false);
	}
	
	// 重心を算出する
	private Vector3 getGravityPoint(ref DropData drop)
	{
		// This fallback position is one cell right of drop.x. It is used when the type or rotation
		// is out of range.
		float posx = (drop.x + 1) * GridDrawWidth + mGridLeftX;;
		float posy = (drop.y    ) * GridDrawHeight + mGridTopY;
		if(0 <= drop.type && drop.type < mBlockDataGen.Count)
		{
			int[,,] blocks = mBlockDataGen[drop.type];
			if( 0 <= drop.rot && drop.rot < 4 )
			{
				// The loops find the bounding box of template cells with a type above 0. If the
				// template has no such cells, l_x stays 4 and r_x stays 0.
				int l_x = 4, r_x = 0;
				int t_y = 4, b_y = 0;
				for( int y = 0 ; y < 4 ; ++y )
				{
					for( int x = 0 ; x < 4 ; ++x )
					{
						int type = blocks[drop.rot, y, x];
						if( type <= 0 )
							continue;
						if( x < l_x )
							l_x = x;
						if( x > r_x )
							r_x = x;
						if( y < t_y )
							t_y = y;
						if( y > b_y )
							b_y = y;
					}
				}
				int width = r_x - l_x;
				int height = b_y - t_y;
				// The centre uses integer division. For a row of four cells, l_x = 0 and r_x = 3
				// give width 3 and x_center 0 + 1 = 1. For an empty template, width is -4 and the
				// centre is 4 - 2 = 2.
				int x_center = l_x + width/2;
				int y_center = t_y + height/2;
				posx = (drop.x + x_center) * GridDrawWidth + mGridLeftX;
				posy = (drop.y + y_center) * GridDrawHeight + mGridTopY;
			}
		}
		// Grid pixels are turned into panel coordinates by subtracting 320 from x and flipping y
		// around 480. A half cell is then added so the point sits at a cell centre.
		return new Vector3(posx - 320.0f + GridDrawWidth/2, -(posy - 480.0f) - GridDrawHeight/2, 0.0f);
	}

	// 技システム初期化
	private bool InitTechnique()
	{
		// Five empty technique slots are created together with a fresh dropGround.
		dropGround = new ObnerixBase.DropData();
		technique = new QuickDropData[5];
		if (technique != null) {
			for (int i = 0; i < 5; i++) {
				technique[i] = new QuickDropData();
			}
		} else {
			return false;
		}
		return true;
	}
	
	// 試合終了時、終了色表示時に技の演出が表示したままになるのでそれを消している
	// 消し方はResorceManagerのReleaseObjectで削除する処理
	private void ReleaseTechnique()
	{
		// After this the array is null, so PutTechnique cannot be used again until InitTechnique
		// runs.
		if (technique != null) {
			for (int i = 0; i < 5; i++)
			{
				if (technique[i].obj != null) {
					_resMng.ReleaseObject(technique[i].obj);
					technique[i].obj = null;
				}
				technique[i] = null;
			}
			technique = null;
		}
	}
	
	// 技のメッセージ更新処理
	private void UpdateTechnique(float fElapsed)
	{
		if (technique != null) {
			for (int i = 0; i < 5; i++) {
				if (technique[i].obj != null) {
					// 一定時間がたったら演出削除し技IDを初期化
					technique[i].time -= fElapsed;
					// Slots start with time 1.0, so a banner is released after about one second of
					// elapsed time, which frees its slot for PutTechnique.
					if (technique[i].time < 0.0f) {
						_resMng.ReleaseObject(technique[i].obj);
						technique[i].obj  = null;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Returns true only for the six listed bonuses: the mini T-spin single and double, the T-spin
	/// single, double and triple, and Obnerix. The plain miniTSpin and tSpin, AllClear and every
	/// BackToBack value return false.
	/// </summary>
	private bool isB2BState( techBonus bonus )
	{
		if( bonus == techBonus.miniTSpinSingle		||
		    bonus == techBonus.miniTSpinDouble		||
		    bonus == techBonus.tSpinSingle			||
		    bonus == techBonus.tSpinDouble			||
		    bonus == techBonus.tSpinTriple			||
		    bonus == techBonus.Obnerix )
			return true;
		
		return false;
	}
	
	// 技を生成する
	protected virtual void PutTechnique(techBonus no, ref DropData drop)
	{
		// The first slot with no object is used. If all five are busy, no banner appears and
		// bonusCount is not incremented.
		int index = -1;
		for (int i = 0; i < 5; i++) {
			if (null == technique[i].obj) {
				index = i;
				break;
			} 
		}
		
		if (0 <= index) {
			GameObject newTechnique = null;
			// Each case loads its prefab and increments its counter. BackToBack cases also
			// increment the base technique's counter; for example, BackToBack_TSpinDouble
			// increments indices 13 and 5. An unlisted value leaves the object null and only logs
			// an error.
			switch(no) {
			case techBonus.miniTSpin:				//ミニT-SPIN
				newTechnique = _resMng.CreateObject("Prefabs/UI/Battle/", "Tech_MiniT-Spin");
				bonusCount[0]++;
				break;
			case techBonus.miniTSpinSingle:			//ミニT-SPIN SINGLE
				newTechnique = _resMng.CreateObject("Prefabs/UI/Battle/", "Tech_MiniT-Spin_Single");
				bonusCount[1]++;
				break;
			case techBonus.miniTSpinDouble:			//ミニT-SPIN DOUBLE
				newTechnique = _resMng.CreateObject("Prefabs/UI/Battle/", "Tech_MiniT-Spin_Double");
				bonusCount[2]++;
				break;
			case techBonus.tSpin:					//T-SPIN
				newTechnique = _resMng.CreateObject("Prefabs/UI/Battle/", "Tech_T-Spin");
				bonusCount[3]++;
				break;
			case techBonus.tSpinSingle:				//T-SPIN SINGLE
				newTechnique = _resMng.CreateObject("Prefabs/UI/Battle/", "Tech_T-Spin_Single");
				bonusCount[4]++;
				break;
			case techBonus.tSpinDouble:				//T-SPIN DOUBLE
				newTechnique = _resMng.CreateObject("Prefabs/UI/Battle/", "Tech_T-Spin_Double");
				bonusCount[5]++;
				break;
			case techBonus.tSpinTriple:				//T-SPIN TRIPLE
				newTechnique = _resMng.CreateObject("Prefabs/UI/Battle/", "Tech_T-Spin_Triple");
				bonusCount[6]++;
				break;
			case techBonus.Obnerix:					//テトリス
				newTechnique = _resMng.CreateObject("Prefabs/UI/Battle/", "Tech_ObneRix");
				bonusCount[7]++;
				break;
			case techBonus.BackToBack_Obnerix:		//BACKTOBACK テトリス
				newTechnique = _resMng.CreateObject("Prefabs/UI/Battle/", "Tech_BtoB_Obnerix");
				bonusCount[9]++;
				bonusCount[7]++;
				break;
			case techBonus.BackToBack_MiniTSpinSingle:		// BACKTOBACK MINITSPINSINGLE
				newTechnique = _resMng.CreateObject("Prefabs/UI/Battle/", "Tech_BtoB_MiniT-Spin_Single");
				bonusCount[10]++;
				bonusCount[1]++;
				break;
			case techBonus.BackToBack_MiniTSpinDouble:		//BACKTOBACK MINITSPINDOUBLE
				newTechnique = _resMng.CreateObject("Prefabs/UI/Battle/", "Tech_BtoB_MiniT-Spin_Double");
				bonusCount[11]++;
				bonusCount[2]++;
				break;
			case techBonus.BackToBack_TSpinSingle:	//BACKTOBACK TSPINSINGLE
				newTechnique = _resMng.CreateObject("Prefabs/UI/Battle/", "Tech_BtoB_T-Spin_Single");
				bonusCount[12]++;
				bonusCount[4]++;
				break;
			case techBonus.BackToBack_TSpinDouble:	//BACKTOBACK TSPINDOUBLE
				newTechnique = _resMng.CreateObject("Prefabs/UI/Battle/", "Tech_BtoB_T-Spin_Double");
				bonusCount[13]++;
				bonusCount[5]++;
				break;
			case techBonus.BackToBack_TSpinTriple:	//BACKTOBACK TSPINTRIPLE
				newTechnique = _resMng.CreateObject("Prefabs/UI/Battle/", "Tech_BtoB_T-Spin_Triple");
				bonusCount[14]++;
				bonusCount[6]++;
				break;
			case techBonus.AllClear:				//オールクリア
				newTechnique = _resMng.CreateObject("Prefabs/UI/Battle/", "Tech_All-Clear");
				bonusCount[8]++;
				break;
			}
			technique[index].obj = newTechnique;
			
			if(technique[index].obj != null)
			{
				//計算する距離の初期化
				float pos_x = 0.0f;
				// Because index is the first free slot, every earlier slot is occupied, so slot
				// index-1 holds an object here.
				if( index > 0 )
				{
					GameObject prev_technique = technique[index - 1].obj;
					Transform trs_object = prev_technique.transform;
					Transform trs_msg    = trs_object.Find("string1");
					UILabel label_msg    = trs_msg.gameObject.GetComponent<UILabel>() as UILabel;
					if( label_msg != null )
					{
						label_msg.MakePixelPerfect();
						// pos_x holds the previous label's height (relativeSize.y × scale.y), not
						// a horizontal distance.
						pos_x = label_msg.relativeSize.y * label_msg.transform.localScale.y;
					}
				}
				
				Vector3 pos = puzzleBonusPosition;
				// Banners shown in the same frame stack downward. With a label height of 30, the
				// third one (chain_technique 2) moves down 2 × (30 + BONUS_Y_MARGIN).
				pos.y -= (chain_technique * (pos_x + BONUS_Y_MARGIN));
				
				technique[index].time	  = 1.0f;
				Transform trs			  = technique[index].obj.transform;
				// The prefab's scale is read before sceneAddObject and written back after it, so
				// it keeps its own size under nguiPanel.
				Vector3   scale			  = trs.localScale;
				sceneAddObject(nguiPanel, technique[index].obj);
				technique[index].obj.layer = 8;
				technique[index].obj.transform.localScale = scale;
				
				TweenPosition tween = technique[index].obj.GetComponent<TweenPosition>() as TweenPosition;
				// Both tween endpoints are shifted by the same offset, so the prefab's animation
				// plays relative to the banner's position.
				tween.from += pos;
				tween.to += pos;
				technique[index].obj.transform.localPosition = pos;
				chain_technique++;
			}
			else {
				Debug.LogError("object is null.");
			}
		}
	}
	
	// クイックドロップ更新処理
	protected virtual void UpdateQuickDrop(float time)
	{
		if (quick_drop != null) {
			for (int i = 0; i < 5; i++) {
				if (quick_drop[i].obj != null) {
					quick_drop[i].time -= time;
					// count rises by one on each call. AddSkillComboMsg reads it to find popups
					// created within the last few frames.
					quick_drop[i].count++;
					if (quick_drop[i].time < 0.0f) {
						_resMng.ReleaseObject(quick_drop[i].obj);
						quick_drop[i].obj  = null;
						quick_drop[i].count = 0;
					}
				}
			}
		}
		// The gauge's quick-drop count is refreshed only while the game is not paused.
		if (!isPause) {
			qdg.SetQuickDropCount(GetQuickDropCount());
		}
	}
	
	// クイックドロップ初期化
	private bool InitQuickDrop()
	{
		// Five popup slots are created. The glow sprites below are created once, parked at z -10
		// and hidden until UpdateQuickDropGrow places them.
		quick_drop = new QuickDropData[5];
		if (quick_drop != null) {
			for (int i = 0; i < 5; i++) {
				quick_drop[i] = new QuickDropData();
			}
		} else {
			return false;
		}
		quick_drop_grow = new GameObject[MAX_QUICKDROP_GROW_OBJECT];
		if (quick_drop_grow != null) {
			for (int i = 0; i < MAX_QUICKDROP_GROW_OBJECT; i++) {
				quick_drop_grow[i] = _resMng.CreateObject("Prefabs/UI/Battle/", "QuickDropGrow");
				if (quick_drop_grow[i] != null) {
					Transform trs = quick_drop_grow[i].transform;
					Vector3   scale = trs.localScale;
					Vector3 pos    = new Vector3(0.0f, 0.0f, -10.0f);
					sceneAddObject(nguiPanel, quick_drop_grow[i]);
					quick_drop_grow[i].layer = 8;
					quick_drop_grow[i].transform.localScale = scale;
					quick_drop_grow[i].transform.localPosition    = pos;
					VersionUtility.SetActive(quick_drop_grow[i], false);
				}
			}
		} else {
			return false;
		}

		// No quick-drop popup is pending after initialisation.
		quick_drop_info_flag = false;
		quick_drop_info = new ObnerixBase.DropData();
		if (quick_drop_info == null) {
			return false;
		}
		return true;
	}

	// 試合終了時、終了色表示時にクイックドロップの演出が表示したままになるのでそれを消している
	// 消し方はResorceManagerのReleaseObjectで削除する処理
	private void ReleaseQuickDrop()
	{
		if (quick_drop != null) {
			for (int i = 0; i < 5; i++)
			{
				if (quick_drop[i].obj != null) {
					_resMng.ReleaseObject(quick_drop[i].obj);
					quick_drop[i].obj = null;
				}
				quick_drop[i] = null;
			}
			quick_drop = null;
		}
		
		if (quick_drop_grow != null) {
			for (int i = 0; i < MAX_QUICKDROP_GROW_OBJECT; i++) {
				if (quick_drop_grow[i] != null) {
					_resMng.ReleaseObject(quick_drop_grow[i]);
					quick_drop_grow[i] = null;
				}
			}
			quick_drop_grow = null;
		}
		// The pending info is dropped too, so a quick drop recorded before release never produces
		// a popup.
		quick_drop_info = null;
		quick_drop_info_flag = false;
	}
	
	private void SetQuickDrop(ObnerixBase.DropData drop, float count)
	{
		// The drop's position, centre, rotation and type are copied, and quick is set to count.
		// The raised flag is consumed by UpdateQuickDropGrow, which creates the popup.
		if (quick_drop_info != null) {
			quick_drop_info_flag = true;
			quick_drop_info.x	 = drop.x;
			quick_drop_info.y	 = drop.y;
			quick_drop_info.x_c	 = drop.x_c;
			quick_drop_info.y_c	 = drop.y_c;
			quick_drop_info.rot	 = drop.rot;
			quick_drop_info.type = drop.type;
			quick_drop_info.quick = count;
		}
	}

	// ドロップカウントレート
	private float GetQuickDropRate(float count)
	{
		// The rate runs from 1.0 to 1.5. A count of 0.5 gives 1.25, and any count of 1 or more
		// gives 1.5.
		return(1.0f + Mathf.Clamp(count, 0.0f, 1.0f) * 0.5f);
	}

	// クイックドロップを生成する
	protected virtual void AddQuickDrop(float quickDropCount, float fx, float fy)
	{
		// A non-positive count, or released arrays, shows nothing.
		if (0.0f < quickDropCount && quick_drop != null) {
			int index = -1;
			for (int i = 0; i < 5; i++) {
				if (null == quick_drop[i].obj) {
					index = i;
					break;
				}
			}
			
			// When all five slots are busy the popup is dropped; these slots are shared with
			// AddSkillComboMsg.
			if (0 <= index) {
				quick_drop[index].obj = _resMng.CreateObject("Prefabs/UI/Battle/", "QuickDrop");
				if (quick_drop[index].obj != null) {
					quick_drop[index].time  = 1.0f;
					Transform trs      = quick_drop[index].obj.transform;
					Vector3   scale    = trs.localScale;
					Vector3   position = new Vector3(fx, fy, -10.0f);
					sceneAddObject(nguiPanel, quick_drop[index].obj);
					quick_drop[index].obj.layer = 8;
					quick_drop[index].obj.transform.localScale    = scale;
					quick_drop[index].count = 0;
					TweenPosition tween = quick_drop[index].obj.GetComponent<TweenPosition>() as TweenPosition;
					tween.from += position;
					tween.to += position;
					quick_drop[index].obj.transform.localPosition = position;
					
					UILabel[] label 	= VersionUtility.GetComponentsInChildren<UILabel>(quick_drop[index].obj);	//1つ目にレート(%)
					// The label shows the bonus above 100%. A count of 0.5 gives floor(125 - 100)
					// = 25%, and the maximum is 50%.
					int label_no = Mathf.FloorToInt(GetQuickDropRate(quickDropCount) * 100.0f - 100.0f);
					label[0].text  = label_no + "%";									//レート計算
				}
			}
		}
	}
	
	// 一致メッセージを追加
	public void AddSkillComboMsg(int Count, float fAtkRate, float fx, float fy, int type)
	{		
		// A Count of zero or less shows nothing.
		if(0 < Count) {
			int index = -1;
			int yplus = 0;
			for (int i = 0; i < 5; i++) {
				if (null == quick_drop[i].obj ) {
					index = i;
					break;
				}
			}
			// Only live popups with count 2 or less are counted, meaning ones created within the
			// last few UpdateQuickDrop calls. The free slot has no object, so it is not counted.
			for (int i = 0; i < 5; i++) {
				if( quick_drop[i].obj && quick_drop[i].count <= 2 ){		//演出中の数をカウント
					yplus++;
				}
			}
			
			if (0 <= index) {
				quick_drop[index].time = 1.0f;
				
				// Type 0 uses the Aggressive prefab and any other value uses Miracle.
				if (type == 0) {
					//アグレッシブ(技)
					quick_drop[index].obj = _resMng.CreateObject("Prefabs/UI/Battle/", "Aggressive");
				} else {
					//奇跡(技)
					quick_drop[index].obj = _resMng.CreateObject("Prefabs/UI/Battle/", "Miracle");
				}
				
				if (yplus > 0) {
					// Each recent popup moves the new one 56 units lower; two recent popups give
					// fy - 112.
					fy -= (56 * yplus );		//演出が入っている場合はずらす
				}
				
				if (quick_drop[index].obj != null) {
					UILabel[] label 	= VersionUtility.GetComponentsInChildren<UILabel>(quick_drop[index].obj);	//1つ目に枠一致数、2つ目にレート(%)
					int label_no = (int)fAtkRate;
					// The rate is truncated to an integer and capped for display, so 12345.6 shows
					// as 9999%.
					if(label_no >= 10000) label_no = 9999;	//表示限界にあわせて制限
					label[0].text  = Count.ToString();									//枠の一致数
					label[1].text  = label_no + "%";									//レート計算
					Transform trs      = quick_drop[index].obj.transform;
					Vector3   scale    = trs.localScale;
					Vector3   position = new Vector3(fx, fy, -10.0f);
					sceneAddObject(nguiPanel, quick_drop[index].obj);
					quick_drop[index].obj.layer = 8;
					quick_drop[index].obj.transform.localScale    = scale;
					quick_drop[index].count = 0;
					TweenPosition tween = quick_drop[index].obj.GetComponent<TweenPosition>() as TweenPosition;
					tween.from += position;
					tween.to += position;
					quick_drop[index].obj.transform.localPosition = position;
				}
			}
		}
	}
	
	// 落下開始位置
	public Vector3 getDropMessagePos()
	{
		// Uses the same formula as getGravityPoint's fallback, applied to the current dropData's x
		// and y.
		float posx = (dropData.x + 1) * GridDrawWidth + mGridLeftX;;
		float posy = (dropData.y    ) * GridDrawHeight + mGridTopY;
		return new Vector3(posx - 320.0f + GridDrawWidth/2, -(posy - 480.0f) - GridDrawHeight/2, 0.0f);
	}
	
	// 落下開始位置
	public Vector3 getDropCenterPos()
	{
		// Like getDropMessagePos, but uses the drop's centre coordinates x_c and y_c.
		float posx = (dropData.x_c + 1) * GridDrawWidth + mGridLeftX;;
		float posy = (dropData.y_c    ) * GridDrawHeight + mGridTopY;
		return new Vector3(posx - 320.0f + GridDrawWidth/2, -(posy - 480.0f) - GridDrawHeight/2, 0.0f);
	}
	
	// クイックドロップの表現更新
	private void UpdateQuickDropGrow()
	{
		// During the iterate state without auto release, the drop is recorded as dropGround. A
		// quick value is stored only if no popup is already pending.
		if (mEngine.GetState() == ObnerixCore.State.stateIterate && !mEngine.IsAutoRelease)
		{
			dropGround = dropData;
			if (dropData.quick > 0.0f && !quick_drop_info_flag) {
				SetQuickDrop(dropData, dropData.quick);
			}
		}
		// A pending quick drop turns into exactly one popup at the drop position, and then the
		// flag is cleared.
		if (quick_drop_info_flag) {
			quick_drop_info_flag = false;
			Vector3 pos = getDropMessagePos();
			AddQuickDrop(quick_drop_info.quick, pos.x, pos.y);
		}

		if (quick_drop_grow != null) {
			// Glow sprites are placed only while the engine is in quick drop and falling; in every
			// other case all of them are hidden.
			if (mEngine.IsQuickDrop)
			{
					if(mEngine.GetState() == ObnerixCore.State.stateFalling)
					{
						int index = 0;
						if( 0 <= dropData.type && dropData.type < mBlockDataGen.Count )
						{
							int[,,] blocks = mBlockDataGen[dropData.type];
							if( 0 <= dropData.rot && dropData.rot < 4 )
							{
								for( int y = 0 ; y < 4 ; ++y )
								{
									// 差し込む場所が他のミノにあたった時、ゴースト部分をはみ出して出さないようにする
									for(int x = 0 ; x < 4 ; ++x)
									{
										// Each filled template cell takes the next glow sprite.
										// Cells beyond MAX_QUICKDROP_GROW_OBJECT get none.
										if( index < MAX_QUICKDROP_GROW_OBJECT )
										{
											int type = blocks[dropData.rot, y, x];
											if( type <= 0 )
												continue;
											float posx = (dropData.x + x) * mGridDrawWidth + mGridLeftX;
											float posy = (dropData.y + y) * mGridDrawHeight + mGridTopY;
											// The z value from initialisation is kept, and the
											// sprite is scaled to one cell.
											Vector3 pos = new Vector3(posx - 320.0f + mGridDrawWidth/2, -(posy - 480.0f) - mGridDrawHeight/2, quick_drop_grow[index].transform.localPosition.z);
											quick_drop_grow[index].transform.localPosition    = pos;
											quick_drop_grow[index].transform.localScale = new Vector3(mGridDrawWidth, mGridDrawHeight, 1.0f);
											VersionUtility.SetActive(quick_drop_grow[index], true);
											UISprite sprite = quick_drop_grow[index].GetComponent<UISprite>() as UISprite;
											// Cells at or below row 0 glow white, while cells
											// above the field top (negative rows) are tinted
											// black.
											if( dropData.y + y >= 0 )
											{
												sprite.color = new Color(1.0f, 1.0f, 1.0f);
											}
											else
											{
												sprite.color = new Color(0.0f, 0.0f, 0.0f);
											}
											index++;
										}
									}
								}
							}
						}
					}
					else
					{
						for (int i = 0; i < MAX_QUICKDROP_GROW_OBJECT; i++) {
							VersionUtility.SetActive(quick_drop_grow[i], false);
						}
					}
				}
				else
				{
					for (int i = 0; i < MAX_QUICKDROP_GROW_OBJECT; i++) {
							VersionUtility.SetActive(quick_drop_grow[i], false);
						}
				}
		}
	}
	
	// バトルタイマー更新
	protected virtual void UpdateBattleTimer(float time)
	{
		// The battle timer advances only while unpaused and dropping is enabled, so countdowns,
		// black screens and skill mode freeze it.
		if (battleTimer != null && !isPause && dropEnable) {
			battleTimer.Update(time);
		}
	}
	
	// 残り時間による強敵出現処理
	protected virtual void UpdateContinueTimer(float time)
	{
	}
	
	/// <summary>
	/// This method is empty here. UpdateScene calls it once per frame, so an override runs every
	/// frame.
	/// </summary>
	protected virtual void UpdateWiFiProcess()
	{
	}
	
	// テトリスのメイン処理
	protected override void StartScene()
	{
		Debug.Log("ObnerixMain start");
	}	
	
	// 更新
	protected override void UpdateScene()
	{
		// In debug builds a waiting debug dialog skips the whole frame, including engine
		// processing.
		if(	Debug.isDebugBuild && null != sceneModeObnerixQuest && sceneModeObnerixQuest.isDebugDialogWait() ) return;

		if(minoSpriteManager != null) minoSpriteManager.Update();

		effectCache.UpdateAndReleaseDeadObject();

		// Popups age before the engine runs, so objects released this frame free their slots for
		// new ones created during Process.
		PauseCount();
		
		// 技システムの更新
		UpdateTechnique(Time.deltaTime);
		
		// クイックドロップの更新
		UpdateQuickDrop(Time.deltaTime);
		UpdateBonusLabel(Time.deltaTime);
		
		// バトルタイマー更新
		UpdateBattleTimer(Time.deltaTime);
		UpdateContinueTimer(Time.deltaTime);
		
		UpdateCycleEffect(Time.deltaTime);
		UpdateWiFiProcess();
		
		// プレイ時間を加算。
		if(mEngine != null && sceneBattleQuest != null && mEngine.GetState() == ObnerixCore.State.stateFalling && sceneBattleQuest.State == BattleQuest.Battle.Idle_e)
		{
			// Play time accumulates only while a piece is falling and the battle scene is idle.
			Singleton<KPIManager>.GetInstance().SumValue("obnerixPlayTime", Time.deltaTime);
		}
		
		// バトルモードのときとシステムが異なるのでチュートリアルモードを弾く
		if(!IsTutorial())
		{
			// ドロップグロウゲージ
			// ピースが下に着地してからクイックタイム値へ反映させて、タイム値が0になった時、本当のクイックドロップゲージも0になる
			if (dropEnable) {
				// The gauge eases toward 1 - QuickDropCounter, clamped to 0..1, with a lerp factor
				// of deltaTime × BONUS_LABEL_VIEW_TIME, and only while dropping is enabled.
				float fValue = Mathf.Clamp(1.0f - mEngine.QuickDropCounter, 0.0f, 1.0f); 
				quickDropGauge = Mathf.Lerp(quickDropGauge, fValue, Time.deltaTime * BONUS_LABEL_VIEW_TIME);
			}
			
			// 入力処理
			InputUpdate();
			
			// 更新
			int elapsed = (int)(Time.deltaTime * 1000.0f);

			mEngine.Process(0, elapsed);
			// The glow update runs after Process so it reads the state this frame's processing
			// produced.
			UpdateQuickDropGrow();
			
			// The banner stack offset resets after processing, so banners created in the next
			// frame start at the base position.
			chain_technique = 0;
			
			((QuestMatrix)mEngine.Matrix).UpdateStackColor();
		}
		else
		{
			// The tutorial skips InputUpdate and the glow update and forces the gauge count to 0.
			UpdateTutorial();
			qdg.SetQuickDropCount(0.0f);
			int elapsed = (int)(Time.deltaTime * 1000.0f);

			mEngine.Process(0, elapsed);
			((QuestMatrix)mEngine.Matrix).UpdateStackColor();
		}
		
		// 固有設定オプション表示時
		if(null != pauseMenuOption && VersionUtility.IsActive(pauseMenuOption) && null != bgmStringUILabel)
		{
			// The label is recoloured only when the BGM setting changes. It turns red when
			// disabled and returns to its stored colours when enabled.
			int enabledBGM = SoundManager.enabledPlayableBGM ? 1 : 0;
			if(lastEnabledBGM != enabledBGM) 
			{
				lastEnabledBGM = enabledBGM;
				
				if(enabledBGM == 1)
				{
					bgmStringUILabel.color = bgmStringUILabel_color;
					bgmStringUILabel.effectColor = bgmStringUILabel_effectColor;
				}
				else
				{
					bgmStringUILabel.color = Color.red;
					bgmStringUILabel.effectColor = new Color(100.0f / 256.0f, 60.0f / 256.0f, 60.0f / 256.0f);
				}
			}
		}

	
	}
	
	// 入力チェック
	protected virtual void InputUpdate()
	{
		// Without battleProgress, the black-screen state passed to input is false.
		var black = false;
		if(null != battleProgress)
		{
			black = battleProgress.Black;
		}
		mQuestObnerixInput.Update(dropEnable, isPause, black);
	}

	// [4,4]のブロックを作成
	private ObnerixField[,] initDrop(int col = 0, int zpos = 1)
	{
		// The 4x4 buffer is indexed [x, y]. initObnerixField takes zpos before col, the reverse of
		// this method's parameter order.
		ObnerixField[,] drop = new ObnerixField[4, 4];
		for(int y=0 ; y<4 ; ++y)
		{
			for(int x=0 ; x<4 ; ++x)
			{
				drop[x, y] = initObnerixField(x, y, zpos, col);
			}
		}
		return drop;
	}

	// [4,4]のブロックを作成
	private ObnerixField[,] initDropSmall(int col = 0, int zpos = 1)
	{
		// Same layout as initDrop, but each cell comes from initObnerixFieldSmall.
		ObnerixField[,] drop = new ObnerixField[4, 4];
		for(int y=0 ; y<4 ; ++y)
		{
			for(int x=0 ; x<4 ; ++x)
			{
				drop[x, y] = initObnerixFieldSmall(x, y, zpos, col);
			}
		}
		return drop;
	}
}
