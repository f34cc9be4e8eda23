/*
 * Relays co-op battle events between networked players through Photon RPCs. Each _CMD method sends
 * a named RPC, and the matching [PunRPC] method runs on every client and passes its arguments to
 * the ModeObnerixQuestCoop component found in the scene. The two halves are linked only by the
 * method-name string, so renaming an _RPC method without changing that string stops delivery.
 * Almost every call uses PhotonTargets.AllBuffered, so the sender also runs its own handler and
 * the room keeps the call to replay to clients that join later; emoticons are the only unbuffered
 * event. All handlers share the one modeObnerixQuest reference set in Awake and silently drop
 * events while it is null.
 */
using UnityEngine;

/**
 * @brief バトル通信を行う
 */
public class BattlePUNObject : PUNSerializeObject {

	/// <summary>
	/// Receiver for every incoming RPC. It is null until Awake finds the scene object or the setter
	/// assigns it, and while it is null every _RPC handler returns without doing anything.
	/// </summary>
	private ModeObnerixQuestCoop modeObnerixQuest;

	/**
	 * @brief ModeObnerixQuestCoop
	 */
	public ModeObnerixQuestCoop ModeObnerixQuest {
		// The setter can supply the receiver when the name lookup in Awake found nothing. Events
		// that arrive before that are lost for good, including buffered ones replayed on join,
		// because the handlers discard them instead of queueing them.
		get { return modeObnerixQuest; }
        set { modeObnerixQuest = value; }
	}

	/**
	 * @brief 自分のオブジェクトか判断
	 */
	public bool IsMine {
		// Reads Photon's ownership flag: true only on the client that owns this object's
		// PhotonView. Every _CMD call runs on all clients, so each client that issues a call
		// triggers its own full round of handlers.
		get { return photonView.isMine; }
	}

	/**
	 * @brief 初期化
	 */
	protected override void Awake() {
		// This override replaces the base Awake, so the base initialisation must still be called
		// here before the receiver lookup.
		base.Awake();
        // GameObject.Find matches the exact name and returns active objects only. An inactive or
        // renamed ModeObnerixQuestCoop object therefore leaves the receiver null and turns every
        // handler into a no-op.
        GameObject obj = GameObject.Find("ModeObnerixQuestCoop");
        if(null != obj) {
            // If the object exists but has no ModeObnerixQuestCoop component, GetComponent returns
            // null and the handlers stay disabled in the same way.
            modeObnerixQuest = obj.GetComponent<ModeObnerixQuestCoop>();
        }
	}

	/**
	 * @brief 自分のパーティデータをセットする
	 */
	public void SetLeaderMonster_CMD(ModeObnerixQuestCoop.CoopPartyInfo data) {
		// Sends the party data to all clients, including this one, and buffers it so a player who
		// joins later also receives it. The CoopPartyInfo value travels as an RPC argument, so its
		// type must be one Photon can serialize.
		photonView.RPC("SetLeaderMonster_RPC", PhotonTargets.AllBuffered, data);
	}
	[PunRPC]
	public void SetLeaderMonster_RPC(ModeObnerixQuestCoop.CoopPartyInfo data) {
        // The guard shared by every handler. A missing receiver drops the event on this client
        // only, while other clients still apply it, so their battle states can drift apart.
        if(null == modeObnerixQuest) {
			return;
		}

		// The party is stored under the PlayerID held by this object's copy on the receiving
		// client, not under an id carried in the message. Each player's data therefore lands under
		// the object that sent it.
		modeObnerixQuest.SetMyPartyData(PlayerID, data);
	}

	/**
	 * @brief スタックカウントをセットする
	 */
	public void SetStackData_CMD(int id, int stackCount, float stackReleaseMagni) {
		// Every _CMD below follows this pattern. The first string must equal the [PunRPC] method
		// name, and the arguments must match that method's parameters in count, order and type, or
		// Photon cannot deliver the call.
		photonView.RPC("SetStackData_RPC", PhotonTargets.AllBuffered, id, stackCount, stackReleaseMagni);
	}
	[PunRPC]
	public void SetStackData_RPC(int id, int stackCount, float stackReleaseMagni) {
        if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.SetStackData(id, stackCount, stackReleaseMagni);
	}

	/**
	 * @brief 攻撃待機モードをセットする
	 */
	public void SetWaitAttackMode_CMD(int id) {
		photonView.RPC("SetWaitAttackMode_RPC", PhotonTargets.AllBuffered, id);
	}
	[PunRPC]
	public void SetWaitAttackMode_RPC(int id) {
        if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.SetWaitAttackMode(id);
	}

	/**
	 * @brief ダメージセット
	 */
	public void SetStackDamage_CMD(int enemyIndex, ulong damage, ulong preDamage, ulong retAddDmg, int attackerIndex) {
		// Damage values are worked out by the caller and only relayed here. Every client receives
		// the same numbers instead of computing its own.
		photonView.RPC("SetStackDamage_RPC", PhotonTargets.AllBuffered, enemyIndex, damage, preDamage, retAddDmg, attackerIndex);
	}
	[PunRPC]
	public void SetStackDamage_RPC(int enemyIndex, ulong damage, ulong preDamage, ulong retAddDmg, int attackerIndex) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.SetStackDamage(enemyIndex, damage, preDamage, retAddDmg, attackerIndex);
	}

	/**
	 * @brief 次の攻撃へいく
	 */
	public void NextAttack_CMD() {
		// Carries no arguments. Like the other buffered calls, each use adds one more entry that a
		// late joiner replays in order, so repeated calls build up in the room buffer.
		photonView.RPC("NextAttack_RPC", PhotonTargets.AllBuffered);
	}
	[PunRPC]
	public void NextAttack_RPC() {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.NextAttack();
	}

	/**
	 * @brief 最終的に敵にあたえるダメージを確定
	 */
	public void SetHeroBattleAttackEnemy_CMD(MonsterModelData.AttackDataForCoopList aData) {
		// The attack list is sent as one whole object, so AttackDataForCoopList must be
		// serializable by Photon.
		photonView.RPC("SetHeroBattleAttackEnemy_RPC", PhotonTargets.AllBuffered, aData);
	}
	[PunRPC]
	public void SetHeroBattleAttackEnemy_RPC(MonsterModelData.AttackDataForCoopList aData) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.SetHeroBattleAttackEnemy(aData);
	}

	public void SetTopOutDamage_CMD(int index, ulong damage) {
		// Nothing in this class removes buffered RPCs. This call is therefore replayed to late
		// joiners even after the battle has moved past the state it changed.
		photonView.RPC("SetTopOutDamage_RPC", PhotonTargets.AllBuffered, index, damage);
	}
	[PunRPC]
	public void SetTopOutDamage_RPC(int index, ulong damage) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.SetTopOutDamage(index, damage);
	}

	public void SetPlayLineComplete_CMD(int index) {
		photonView.RPC("SetPlayLineComplete_RPC", PhotonTargets.AllBuffered, index);
	}
	[PunRPC]
	public void SetPlayLineComplete_RPC(int index) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.SetPlayLineComplete(index);
	}

	public void SetRevival_CMD(int index) {
		photonView.RPC("SetRevival_RPC", PhotonTargets.AllBuffered, index);
	}
	[PunRPC]
	public void SetRevival_RPC(int index) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.SetRevival(index);
	}

	/**
	 * @brief バトル用の状態をセットする
	 */
	public void SetBattlePlayerStatus_CMD(int id, int status) {
		// status reaches ChangePlayerMode as a raw int, so the sender and the receivers must agree
		// on what its values mean.
		photonView.RPC("SetBattlePlayerStatus_RPC", PhotonTargets.AllBuffered, id, status);
	}
	[PunRPC]
	public void SetBattlePlayerStatus_RPC(int id, int status) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.ChangePlayerMode(id, status);
	}

	/**
	 * @brief スキルストックをセットする
	 */
	public void SetSkillStock_CMD(int id, int slot) {
		photonView.RPC("SetSkillStock_RPC", PhotonTargets.AllBuffered, id, slot);
	}
	[PunRPC]
	public void SetSkillStock_RPC(int id, int slot) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.SetSkillStock(id, slot);
	}

	/**
	 * @brief キャラのSPスキルを消費する
	 */
	public void ClearSkillStock_CMD(int id) {
		photonView.RPC("ClearSkillStock_RPC", PhotonTargets.AllBuffered, id);
	}
	[PunRPC]
	public void ClearSkillStock_RPC(int id) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.ClearSkillStock(id);
	}

	/**
	 * @brief メンバーのSPスキルを開始する
	 */
	public void StartCoopHeroSkill_CMD(int index, int slot) {
		photonView.RPC("StartCoopHeroSkill_RPC", PhotonTargets.AllBuffered, index, slot);
	}
	[PunRPC]
	public void StartCoopHeroSkill_RPC(int index, int slot) {
		if(null == modeObnerixQuest) {
			return;
		}

		// Each client starts the skill on its own from index and slot, so the skill begins on
		// every screen.
		modeObnerixQuest.StartCoopHeroSkill(index, slot);
	}

	/**
	 * @brief ボスのSPスキルを開始する
	 */
	public void StartCoopEnemySkill_CMD(int index, int skillId) {
		photonView.RPC("StartCoopEnemySkill_RPC", PhotonTargets.AllBuffered, index, skillId);
	}
	[PunRPC]
	public void StartCoopEnemySkill_RPC(int index, int skillId) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.StartCoopEnemySkill(index, skillId);
	}

	/**
	 * @brief 先制SPスキルを終了する
	 */
	public void CancelCoopEnemySkill_CMD(int index) {
		photonView.RPC("CancelCoopEnemySkill_RPC", PhotonTargets.AllBuffered, index);
	}
	[PunRPC]
	public void CancelCoopEnemySkill_RPC(int index) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.CancelCoopEnemySkill(index);
	}

	/**
	 * @brief スキルを終了する
	 */
	public void EndCoopHeroSkillEffect_CMD(int id) {
		photonView.RPC("EndCoopHeroSkillEffect_RPC", PhotonTargets.AllBuffered, id);
	}
	[PunRPC]
	public void EndCoopHeroSkillEffect_RPC(int id) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.EndCoopHeroSkillEffect(id);
	}

	/**
	 * @brief スキルを終了する
	 */
	public void EndCoopEnemySkillEffect_CMD(int id) {
		photonView.RPC("EndCoopEnemySkillEffect_RPC", PhotonTargets.AllBuffered, id);
	}
	[PunRPC]
	public void EndCoopEnemySkillEffect_RPC(int id) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.EndCoopEnemySkillEffect(id);
	}

	/**
	 * @brief スキルを終了する
	 */
	public void EndCoopHeroSkillAsync_CMD() {
		// The Async variants carry no data. They only report the end point, and all clients,
		// including the caller, receive it.
		photonView.RPC("EndCoopHeroSkillAsync_RPC", PhotonTargets.AllBuffered);
	}
	[PunRPC]
	public void EndCoopHeroSkillAsync_RPC() {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.EndCoopHeroSkillAsync();
	}

	/**
	 * @brief スキルを終了する
	 */
	public void EndCoopEnemySkillAsync_CMD() {
		photonView.RPC("EndCoopEnemySkillAsync_RPC", PhotonTargets.AllBuffered);
	}
	[PunRPC]
	public void EndCoopEnemySkillAsync_RPC() {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.EndCoopEnemySkillAsync();
	}

	/**
	 * @brief 先制スキル待ちをセットする
	 */
	public void SetWaitPreemptiveSkill_CMD(int id) {
		photonView.RPC("SetWaitPreemptiveSkill_RPC", PhotonTargets.AllBuffered, id);
	}
	[PunRPC]
	public void SetWaitPreemptiveSkill_RPC(int id) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.SetWaitPreemptiveSkill(id);
	}

	/**
	 * @brief 先制SPスキルなし終了フラグ
	 */
	public void EndCoopEnemyNoSkill_CMD() {
		photonView.RPC("EndCoopEnemyNoSkill_RPC", PhotonTargets.AllBuffered);
	}
	[PunRPC]
	public void EndCoopEnemyNoSkill_RPC() {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.EndCoopEnemyNoSkill();
	}

	/**
	 * @brief 味方のスキル終了
	 */
	public void EndCoopHeroSkill_CMD() {
		photonView.RPC("EndCoopHeroSkill_RPC", PhotonTargets.AllBuffered);
	}
	[PunRPC]
	public void EndCoopHeroSkill_RPC() {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.EndCoopHeroSkill();
	}

	/**
	 * @brief HP回復
	 */
	public void SkillRecoveryHero_CMD(ulong recovery, int index) {
		photonView.RPC("SkillRecoveryHero_RPC", PhotonTargets.AllBuffered, recovery, index);
	}
	[PunRPC]
	public void SkillRecoveryHero_RPC(ulong recovery, int index) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.SkillRecoveryHero(recovery, index);
	}

	/**
	 * @brief 敵のHP回復
	 */
	public void SkillRecoveryEnemy_CMD(ulong recovery, int index) {
		photonView.RPC("SkillRecoveryEnemy_RPC", PhotonTargets.AllBuffered, recovery, index);
	}
	[PunRPC]
	public void SkillRecoveryEnemy_RPC(ulong recovery, int index) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.SkillRecoveryEnemy(recovery, index);
	}

	/**
	 * @brief ダメージ
	 */
	public void SkillDamageHero_CMD(int index, ulong damage, ulong preDamage, bool isMotion) {
		photonView.RPC("SkillDamageHero_RPC", PhotonTargets.AllBuffered, index, damage, preDamage, isMotion);
	}
	[PunRPC]
	public void SkillDamageHero_RPC(int index, ulong damage, ulong preDamage, bool isMotion) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.SkillDamageHero(index, damage, preDamage, isMotion);
	}

	/**
	 * @brief ダメージ(敵)
	 */
	public void SkillDamageEnemy_CMD(int index, ulong damage, ulong preDamage, bool waitFlag, int skillUserIndex) {
		photonView.RPC("SkillDamageEnemy_RPC", PhotonTargets.AllBuffered, index, damage, preDamage, waitFlag, skillUserIndex);
	}
	[PunRPC]
	public void SkillDamageEnemy_RPC(int index, ulong damage, ulong preDamage, bool waitFlag, int skillUserIndex) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.SkillDamageEnemy(index, damage, preDamage, waitFlag, skillUserIndex);
	}

	/**
	 * @brief 固定OriginalDamageSet用ダメージ
	 */
	public void DamageEnemyOriginal_CMD(int index, ulong damage) {
		photonView.RPC("DamageEnemyOriginal_RPC", PhotonTargets.AllBuffered, index, damage);
	}
	[PunRPC]
	public void DamageEnemyOriginal_RPC(int index, ulong damage) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.DamageEnemyOriginal(index, damage);
	}

	/**
	 * @brief ディレイ倍率
	 */
	public void SkillDelayRateMax_CMD(float delay, int playerIndex, int modelIndex) {
		photonView.RPC("SkillDelayRateMax_RPC", PhotonTargets.AllBuffered, delay, playerIndex, modelIndex);
	}
	[PunRPC]
	public void SkillDelayRateMax_RPC(float delay, int playerIndex, int modelIndex) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.SkillDelayRateMax(delay, playerIndex, modelIndex);
	}

	/**
	 * @brief ディレイ固定値
	 */
	public void SkillDelayConst_CMD(float delay, int playerIndex, int modelIndex) {
		photonView.RPC("SkillDelayConst_RPC", PhotonTargets.AllBuffered, delay, playerIndex, modelIndex);
	}
	[PunRPC]
	public void SkillDelayConst_RPC(float delay, int playerIndex, int modelIndex) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.SkillDelayConst(delay, playerIndex, modelIndex);
	}

	/**
	 * @brief 状態異常バフ
	 */
	public void ChengeStatusBuff_CMD(bool isHero, SkillData.Info info, int convertType, bool skipUpdate) {
		// SkillData.Info travels as a whole object. This call and PazzleSkillNotify both rely on
		// Photon being able to serialize it.
		photonView.RPC("ChengeStatusBuff_RPC", PhotonTargets.AllBuffered, isHero, info, convertType, skipUpdate);
	}
	[PunRPC]
	public void ChengeStatusBuff_RPC(bool isHero, SkillData.Info info, int convertType, bool skipUpdate) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.ChengeStatusBuff(isHero, info, convertType, skipUpdate);
	}

	/**
	 * @brief 強制的に消した時の連鎖等バフ通知
	 */
	public void PazzleSkillNotify_CMD(int attr, SkillData.Info info) {
		photonView.RPC("PazzleSkillNotify_RPC", PhotonTargets.AllBuffered, attr, info);
	}
	[PunRPC]
	public void PazzleSkillNotify_RPC(int attr, SkillData.Info info) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.PazzleSkillNotify(attr, info);
	}

	/**
	 * @brief 条件削除
	 */
	public void DeleteCondition_CMD(int convertType) {
		photonView.RPC("DeleteCondition_RPC", PhotonTargets.AllBuffered, convertType);
	}
	[PunRPC]
	public void DeleteCondition_RPC(int convertType) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.DeleteCondition(convertType);
	}

	/**
	 * @brief 攻撃待機値加算
	 */
	public void AddAttackDelay_CMD(bool result, int index) {
		photonView.RPC("AddAttackDelay_RPC", PhotonTargets.AllBuffered, result, index);
	}
	[PunRPC]
	public void AddAttackDelay_RPC(bool result, int index) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.AddAttackDelay(result, index);
	}

	/**
	 * @brief 攻撃待機値開始
	 */
	public void StartAttackDelay_CMD(int index, int delay, bool visible) {
		photonView.RPC("StartAttackDelay_RPC", PhotonTargets.AllBuffered, index, delay, visible);
	}
	[PunRPC]
	public void StartAttackDelay_RPC(int index, int delay, bool visible) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.StartAttackDelay(index, delay, visible);
	}

	/**
	 * @brief SPスキル強制終了前の名前ポップアップ
	 */
	public void SkillNamePopup_CMD(string skillName, int popupCount, int skipPopupCount) {
		// The skill name is sent as text along with the two counts, so every client shows the
		// sender's string.
		photonView.RPC("SkillNamePopup_RPC", PhotonTargets.AllBuffered, skillName, popupCount, skipPopupCount);
	}
	[PunRPC]
	public void SkillNamePopup_RPC(string skillName, int popupCount, int skipPopupCount) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.SkillNamePopup(skillName, popupCount, skipPopupCount);
	}

	/**
	 * @brief テキストポップアップ
	 */
	public void TextPopup_CMD(string message) {
		photonView.RPC("TextPopup_RPC", PhotonTargets.AllBuffered, message);
	}
	[PunRPC]
	public void TextPopup_RPC(string message) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.TextPopup(message);
	}

	/**
	 * @brief 非同期バトルでの対戦相手のバトルデータを設定
	 */
	public void AsyncHostBattleData_CMD(ModeObnerixQuestCoop.AsyncBattleData hostBattleData) {
		// The whole AsyncBattleData is broadcast and buffered, so a player who joins later still
		// receives the host's battle data.
		photonView.RPC("AsyncHostBattleData_RPC", PhotonTargets.AllBuffered, hostBattleData);
	}
	[PunRPC]
	public void AsyncHostBattleData_RPC(ModeObnerixQuestCoop.AsyncBattleData hostBattleData) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.AsyncHostBattleData(hostBattleData);
	}

	public void SetAttackTarget_CMD(int attackTarget) {
		photonView.RPC("SetAttackTarget_RPC", PhotonTargets.AllBuffered, attackTarget);
	}
	[PunRPC]
	public void SetAttackTarget_RPC(int attackTarget) {
		if(null == modeObnerixQuest) {
			return;
		}

		// As in SetLeaderMonster_RPC, the player comes from this object's PlayerID. The target is
		// recorded for the player whose object sent it.
		modeObnerixQuest.SetAttackTarget(PlayerID, attackTarget);
	}

	/**
	 * @brief 乱数のシードをセット
	 */
	public void SetBattleRandomSeed_CMD(int seed) {
		// Buffered so that a client joining later also gets the seed. With one shared seed, every
		// client can draw the same random sequence, as long as they draw in the same order.
		photonView.RPC("SetBattleRandomSeed_RPC", PhotonTargets.AllBuffered, seed);
	}
	[PunRPC]
	public void SetBattleRandomSeed_RPC(int seed) {
		if(null == modeObnerixQuest) {
			return;
		}

		modeObnerixQuest.SetRandomSeed(seed);
	}

	/**
	 * @brief エモーティコン送信
	 */
	public void SendEmoticon_CMD(string message, int frameType, uint size) {
		// Uses PhotonTargets.All instead of AllBuffered. Emoticons reach the clients in the room
		// now, including the sender, but are not kept for late joiners.
		photonView.RPC("SendEmoticon_RPC", PhotonTargets.All, message, frameType, size);
	}
	[PunRPC]
	public void SendEmoticon_RPC(string message, int frameType, uint size) {
		if(null == modeObnerixQuest) {
			return;
		}

		// Reuses this object's PlayerID, so the emoticon appears for the sending player.
		modeObnerixQuest.setEmoticon(PlayerID, message, frameType, size);
	}

	// EOF
}
