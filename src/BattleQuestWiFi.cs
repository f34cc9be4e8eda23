/*
 * Runs a Wi-Fi versus battle in which each opponent's HP gauge shows the penalty minos sent by
 * that player, up to a maximum of 4. StartScene finds the lobby. SetEnemyHpBar and
 * DeployMonsterFrame then walk the lobby players in ID order and skip the local player, giving
 * each opponent a compact enemy index; getEnemySlotFromPlayerId uses the same mapping. Network
 * callbacks update the gauges and play attack motions. SendPenaltyMino only queues an opponent's
 * hurt motion in enemyDamageMotionList, and ProcessWiFi counts that queue down each frame and
 * plays it. With no lobby, solo mode or a single player, one dummy gauge is shown instead.
 */
using UnityEngine;
using System.Collections.Generic;
using player = MultiPlayLobby.LobbyPlayerData;

// Wifiバトル仕様充填クエスト
public class BattleQuestWiFi : BattleQuest {

	// ペナルティミノゲージ MAX値
	const int PENALTY_MINO_GAUGE_MAX = 4;
	// ダメージモーション再生までのウェイト
	const float DAMAGE_MOTION_WAIT = 0.8f;
	// 被ダメSE閾値
	const int DAMAGE_S = 2;
	/// <summary>
	/// PlayPenaltyMinoDamageSE picks the small sound for 1 to 2 lines, the medium one for 3 to 4
	/// and the large one for 5 or more.
	/// </summary>
	const int DAMAGE_M = 4;

	// ロビーインスタンス
	MultiPlayLobby multiLobby;
	// プレイヤーアバターの位置
	readonly Vector3 MY_PLAYER_AVATAR_POS = new Vector3(253, -430, 40);
	// 敵ダメージモーション管理データ
	List<DamageMotionData> enemyDamageMotionList = new List<DamageMotionData>();

	public BattleQuestWiFi() {
	}//public BattleQuestWiFi()

    /// <summary>
    /// If no "MPLobby" object exists, multiLobby stays null, and every later null check then takes
    /// the solo or dummy path.
    /// </summary>
    override protected void StartScene() {
        base.StartScene();
		GameObject lo = GameObject.Find("MPLobby");
		if (lo != null) {
			multiLobby = lo.GetComponent<MultiPlayLobby>();			
		} //if
		// SetEnemyHpBar only appends, so this clear keeps entries from an earlier start out of the
		// list.
		enemyDamageMotionList.Clear();
    }//override protected void StartScene()

    override protected void CreateHeroHpBar() {
		base.CreateHeroHpBar();
		heroHpCounter.SetVisible(false);
    }

    /// <summary>
    /// Gauge, model and motion entry share one enemy index, while the colour comes from the lobby
    /// ID. For example, with 3 players and my ID 1, player 0 gets index 0 and player 2 gets index
    /// 1.
    /// </summary>
    override protected void SetEnemyHpBar() {
		if (multiLobby == null || NetWiFiObjectUtil.GetSoloMode() || multiLobby.GetPlayerCount() <= 1) {
			SetDummyEnemyHpBar();
			return;
		}
		int mypID = multiLobby.GetMyPlayerID();
		
		// 敵対象のHPゲージ設定（敵数分）
		enemyHpMng.ChangeGuages(multiLobby.GetPlayerCount() -1, sceneObnerixMain.GRID_TOP_Y_OFFSET);
		int enemyListIndex = 0;
		for (int i=0; i<multiLobby.GetPlayerCount(); i++) {
			if (i == mypID) {
				continue; // 自分以外
			}
			enemyHpMng.SetValue(enemyListIndex, (uint)0, (uint)enemyModel[enemyListIndex].MaxHP, enemyModel[enemyListIndex].Slot, GetPlayerColor(i));
			enemyDamageMotionList.Add(new DamageMotionData(enemyListIndex));
			enemyListIndex++;
		}
		SetTargetEnemyArea(enemyCount);
    }//override protected void SetEnemyHpbar()
	
	/// <summary>
	/// Shows one gauge at 0 of 4, in player 0's colour, so the layout still has a target area when
	/// there are no real opponents.
	/// </summary>
	void SetDummyEnemyHpBar() {
		enemyHpMng.ChangeGuages(1, sceneObnerixMain.GRID_TOP_Y_OFFSET);
		enemyHpMng.SetValue(0, (uint)0, (uint)PENALTY_MINO_GAUGE_MAX, 1, GetPlayerColor(0));
		SetTargetEnemyArea(1);
	}
	
	/// <summary>
	/// Uses the same fallback test as SetEnemyHpBar, so the enemy model is hidden exactly when the
	/// dummy gauge is shown.
	/// </summary>
	override public void BattleStart()
	{
		base.BattleStart();
		if (multiLobby == null || NetWiFiObjectUtil.GetSoloMode() ||
			multiLobby.GetPlayerCount() <= 1) {
				HideEnemyModel();		
		}
	}//

    /// <summary>
    /// Gives every stage enemy an HP equal to the penalty gauge maximum.
    /// </summary>
    override protected MonsterModel.TmpMonsterStatus GetStageEnemyStatus(int num) {
        MonsterModel.TmpMonsterStatus tmp = base.GetStageEnemyStatus(num);
		tmp.SetHP((uint)PENALTY_MINO_GAUGE_MAX);
		return tmp;
    }//

    /// <summary>
    /// First hides and disables every frame, stacking them 256 units apart below the grid offset;
    /// for example frame 1 sits at y = -278 - GRID_TOP_Y_OFFSET. Opponents then fill frames in
    /// lobby order, and the next free frame is moved to show the local player's avatar. With no
    /// lobby, the early return leaves every frame hidden and treasureInfo untouched.
    /// </summary>
    override protected void DeployMonsterFrame() {
		for (int i=0; i<monsterFrame.Length; i++) {
			monsterFrame[i].transform.localPosition = new Vector3(-252, -22-256*i - sceneObnerixMain.GRID_TOP_Y_OFFSET, 40);
			monsterFrame[i].SetIdAndAttribute(-1, 0);
			monsterFrame[i].Check = false;
			monsterFrame[i].SetFillAmount(0.0f);
			monsterFrame[i].Hide = true;
			monsterFrame[i].ActiveButton = false; // タッチ禁止
		}
		if (multiLobby == null) {
			return;
		}
		int mypID = multiLobby.GetMyPlayerID();
		int pCount = multiLobby.GetPlayerCount();
		player p;
		int index = 0;
		for (int i=0; i<pCount; i++) {
			if (i == mypID) {
				continue; // 自分以外
			}
			p = multiLobby.GetPlayerData(i);
			monsterFrame[index].SetIdFromAvatar(p.avatarId, GetPlayerColor(i));
			monsterFrame[index].Hide = false;
			index++;
		}
		if (monsterFrame.Length > index) {
			MonsterFrameBattle mfb = monsterFrame[index++];
			player mydata = multiLobby.GetPlayerData(mypID);
			mfb.Hide = false;
			mfb.transform.localPosition = MY_PLAYER_AVATAR_POS;
			mfb.SetIdFromAvatar(MultiPlayLobby.mydata.avatarId, GetPlayerColor(mypID));
		}
		if (treasureInfo != null) {
			treasureInfo.SetVisibleInfo(false);
		}
    }//

	/// <summary>
	/// Parents the hero to the first hero position, resets it, moves it to x = -20 at 1.2 scale and
	/// deactivates every enemy model. It does nothing if there is no hero model.
	/// </summary>
	public override void QuestClearReposition() {
		if (heroModel[0] == null) {
			return;
		}
		Transform heroParent = modelsParent.transform.Find(HERO_POS_NAME[0]);
		heroModel[0].SetParent(heroParent);
		heroModel[0].ResetTransform();
		heroModel[0].SetDefaultScale(new UnityEngine.Vector3(heroModel[0].MonsterScale, heroModel[0].MonsterScale, heroModel[0].MonsterScale));
		Vector3 hpos = heroModel[0].LocalPos; hpos.x = -20;
		heroModel[0].LocalPos = hpos;
		heroModel[0].LocalScale = new Vector3(1.2f, 1.2f, 1.2f);
		for (int i=0; i<enemyModel.Length; i++) {
			if (enemyModel[i] != null) {
				enemyModel[i].SetActiveObject(false);
			}
		}
    }//

    /// <summary>
    /// Lobby IDs 0, 1 and 2 map to colour codes 3, 2 and 6; any other ID gets 0.
    /// </summary>
    private uint GetPlayerColor(int player)
    {
        uint wifiColor = 0;
        switch (player)
        {
            case 0: wifiColor = 3; break;
            case 1: wifiColor = 2; break;
            case 2: wifiColor = 6; break;
        }
        return wifiColor;
    }

	/// <summary>
	/// Touches do not change the target here; in this class the target cursor is set from
	/// ChangeTargetPenaltyMino.
	/// </summary>
	override protected void touchTargetEnemy(int touchType, int touchArea) {
		return;
	}
	
	override protected void UpdateSkillTime() {
		return;
	}

	override public void PopupHeroDamage(ulong damage, ulong preDamage, string addMessage = "") {
	}

    override public void PopupHeroDamage(ulong damage, ulong preDamage, MonsterModel model, string addMessage = "") {
	}

	override public void PopupHeroRecovery(ulong recovery, MonsterModel model = null) {
		return;
	}

	override public void PopupEnemyDamage(ulong damage) {
		return;
	}

	override public void PopupEnemyDamage(ulong damage, ulong preDamage, MonsterModel model, bool waitFlag = true) {
		return;
	}
	
	override public void PopupEnemyDamage(ulong damage, ulong preDamage, MonsterModel model, string addMsg , bool waitFlag = true) {
		return;
	}

	override public void PopupEnemyRecovery(ulong recovery) {
		return;
	}

	override public void PopupEnemyRecovery(ulong recovery, MonsterModel model, bool waitFlag = true) {
		return;
	}

	/// <summary>
	/// Repositions models before camera and model animation 4 starts, and loads each confetti
	/// effect before playing it. State is set only after the effects, mask fade and warning
	/// shutdown have been issued.
	/// </summary>
	override public void ChangeQuestClear() {
		QuestClearReposition();
		PlayCameraAnim(4);
		PlayModelsAnim(4);
		heroModel[0].ChangeWin(true);
		
		LoadEffect(COMMON_EFFECT_PATH, CONFETTI4_NAME);
		LoadEffect(COMMON_EFFECT_PATH, CONFETTI5_NAME);
		LoadEffect(COMMON_EFFECT_PATH, CONFETTI6_NAME);
		
		PlayEffect(COMMON_EFFECT_PATH, CONFETTI4_NAME, nguiABase, new Vector3(0, 100, -20), 8, false);
		PlayEffect(COMMON_EFFECT_PATH, CONFETTI5_NAME, nguiABase, new Vector3(0, 100, -20), 8, false);
		PlayEffect(COMMON_EFFECT_PATH, CONFETTI6_NAME, nguiABase, new Vector3(0, 100, -20), 8, false);
		alertMask.SetRenderQueue(3000);
		alertMask.setFade(0, 0.5f, 0.5f, new Vector3(0, -144f, 0), new Vector2(640, 672));
		ActivateWarningRepeat(false);
		ClearTargetEnemy(false);

		State = Battle.Quest_Clear_e;
	}//

	/// <summary>
	/// Unlike ChangeQuestClear, this stops only the warnings and the target cursor and leaves State
	/// unchanged.
	/// </summary>
	override public void ChangeQuestEnd() {
		ActivateWarningRepeat(false);
		ClearTargetEnemy(false);
		return;
	}//

	override protected void PlayLineCompleteHero(int lineCount) {
		return;
	}

	// フレーム毎処理
	protected override void ProcessWiFi() {		
		// Lobby IDs are walked as in SetEnemyHpBar so that enemyListIndex lines up with
		// enemyModel. Once the game is set, or an index has no model, the loop skips without
		// advancing, so no die motion starts.
		if (multiLobby == null || NetWiFiObjectUtil.GetSoloMode() 
			|| enemyModel == null) {
			return;
		}
		// This is null when the scene is not a ObnerixMainWiFi; in that case the game-set check is
		// skipped.
		ObnerixMainWiFi obnerixWiFi = sceneObnerixMain as ObnerixMainWiFi;
		
		int mypID = multiLobby.GetMyPlayerID();
		int enemyListIndex = 0;
		for (int i=0; i<multiLobby.GetPlayerCount(); i++) {
			if (i == mypID) {
				continue; // 自分以外
			}
			if (enemyListIndex >= enemyModel.Length || enemyModel[enemyListIndex] == null ||
				(obnerixWiFi != null && obnerixWiFi.IsGameSet) ) {
					continue;
			}
			
			// A rank above 1 counts as knocked out. Only models that still report alive start the
			// die motion.
			if (NetWiFiObjectUtil.GetRank(i) > 1 && 
				enemyModel[enemyListIndex].IsAlive()) {
					enemyModel[enemyListIndex].PlayBasicDie();
			}
			enemyListIndex++;
		}

		// Entries with sendLine 0 are idle. A pending entry loses deltaTime each frame, and when
		// it reaches 0 it plays a sound sized by sendLine (3 lines give the medium sound) and the
		// hurt motion, then clears itself.
		foreach (DamageMotionData d in enemyDamageMotionList) {
			if (d.sendLine <= 0) {
				continue;
			}
			d.time -= deltaTime;
			if (d.time > 0) {
				continue;
			}
			if (d.modelIndex < enemyModel.Length && 
				enemyModel[d.modelIndex] != null) {
					PlayPenaltyMinoDamageSE(d.sendLine, BattleSeManager.CATEGORY_ENEMY, enemyModel[d.modelIndex]);
					enemyModel[d.modelIndex].DoDamageMotion();
			}
			d.Clear();
		}
	}//

    // ペナルティミノ受信
	override public void RecievePenaltyMino(int playerId, int pMino) {
		// Sets the attacker's gauge to pMino by adding the difference; for example, gauge 1 and
		// pMino 3 give diff 2, which makes the gauge 3.
		int modelIndex = getEnemySlotFromPlayerId(playerId);
		if (enemyModel[modelIndex] != null) {
			enemyModel[modelIndex].DoBattleAttack();
			PlaySE(enemyModel[modelIndex].GetBattleAttackSE(), enemyModel[modelIndex].SubEffectTiming, BattleSeManager.CATEGORY_ENEMY, enemyModel[modelIndex].SeIndex);
			int diff = pMino - (int)enemyHpMng.GetValue(enemyModel[modelIndex].Slot);
			enemyHpMng.AddValue(enemyModel[modelIndex].Slot, (ulong)diff);
		}
	}//
	
	// ペナルティミノ送信
	override public void SendPenaltyMino(int playerId, int pMino) {
		// The hero's attack plays at once. The target's hurt motion waits DAMAGE_MOTION_WAIT
		// seconds, and a second send before it fires restarts the wait and replaces the line
		// count.
		int attackSlot = getEnemySlotFromPlayerId(playerId);
		heroModel[0].DoBattleAttack();
		PlaySE(heroModel[0].GetBattleAttackSE(), heroModel[0].SubEffectTiming, BattleSeManager.CATEGORY_HERO, heroModel[0].SeIndex);
		if (enemyModel[attackSlot] != null && pMino > 0) {
			DamageMotionData d = enemyDamageMotionList.Find(p => p.modelIndex == attackSlot);
			if (d != null) {
				d.time = DAMAGE_MOTION_WAIT;
				d.sendLine = pMino; // 送るMINO数をキュー（待たないといけないため）
			}
		}
	}//
	
	// ペナルティミノが来る
	override public void ExecPenaltyMino(int pMino) {
		// ペナルティMINOがきた自分HP減る!
		heroModel[0].DoDamageMotion();
		// The local player's hurt motion and sound play at once, not through the delay queue.
		PlayPenaltyMinoDamageSE(pMino, BattleSeManager.CATEGORY_HERO, heroModel[0]);
	}//
	
	// ペナルティミノHPゲージが0になる
	override public void ClearPenaltyMino(int playerId) {
		// Subtracts the full gauge maximum of 4.
		int modelIndex = getEnemySlotFromPlayerId(playerId);
		if (enemyModel[modelIndex] != null) {
			enemyHpMng.SubValue(enemyModel[modelIndex].Slot, PENALTY_MINO_GAUGE_MAX);
		}
	}//
	
	// 敵の攻撃対象プレイヤーを変更する
	override public void ChangeTargetPenaltyMino(int target) {
		// With no real opponents there is no target cursor to move.
		if (multiLobby == null || NetWiFiObjectUtil.GetSoloMode() 
			|| multiLobby.GetPlayerCount() <= 1) {
				return;
		}
		SetTargetEnemy(target+1); // 敵にターゲットカーソルをセット
	}//
	
	/// <summary>
	/// Counts the opponents that come before playerId, skipping the local player. For example, with
	/// my ID 1, playerId 2 gives 1. The count stops growing once it reaches enemyModel.Length.
	/// </summary>
	private int getEnemySlotFromPlayerId(int playerId) {
		if (multiLobby == null || NetWiFiObjectUtil.GetSoloMode() 
			|| enemyModel == null) {
				return 0; // 常に敵[0]を返すダミー
		}
		int ret = 0;
		int mypID = multiLobby.GetMyPlayerID();
		for (int i=0; i<multiLobby.GetPlayerCount(); i++) {
			if (i == mypID || ret >= enemyModel.Length) {
				continue; // 自分以外
			}
			if (i == playerId) {
				break;
			}
			ret++;
		}
		return ret;
	}//
	
	// ペナルティミノ被ダメSE
	private void PlayPenaltyMinoDamageSE(int damage, int category, MonsterModel model) {
		// A damage of zero or less plays no sound.
		if (damage <= 0) {
			return;
		}
		else if (damage <= DAMAGE_S) {
			PlaySE(SoundManager.SEID.damage_S_e,0,category, model.SeIndex);
		}
		else if (damage <= DAMAGE_M) {
			PlaySE(SoundManager.SEID.damage_M_e,0,category, model.SeIndex);
		}
		else {
			PlaySE(SoundManager.SEID.damage_L_e,0,category, model.SeIndex);
		}
	}//

	/// <summary>
	/// One entry exists per opponent, and modelIndex stays fixed. A sendLine above 0 marks a
	/// pending hurt motion whose countdown is held in time.
	/// </summary>
	private class DamageMotionData {
		public float time = 0;
		public int sendLine = 0;
		public int modelIndex = -1;
		public DamageMotionData(int id) {
			modelIndex = id;
			time = 0;
			sendLine = 0;
		}
		public void Clear() {
			time = 0;
			sendLine = 0;
		}
	}

}//public class BattleQuestWiFi
