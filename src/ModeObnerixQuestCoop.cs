/*
 * Runs one cooperative quest battle in which several players share a battle over Photon PUN,
 * keeping one CoopPartyInfo per player in partyDataList. That dictionary is kept sorted by player
 * id, and many methods treat its enumeration position as the player's hero index in the battle.
 * Each Send method hands data to battlePUN as a network command, and its paired method without the
 * prefix applies the same data to the local entries, the battle and the main screen. On the host,
 * UpdateScene issues the commands that disconnected players would have sent, so the shared phase
 * cycle can still advance. A single monitoring timer watches whether every connected player
 * reaches or leaves one PhotonPhase in time; when it expires, the host drops remote players who
 * lag and a client disconnects itself.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ModeObnerixQuestCoop : ModeObnerixQuest
{
	/// <summary>
	/// Per-player entry in partyDataList. A fresh instance is built from the user's own data and
	/// sent in SendMyPartyDataRequest; status, phase, stack and skill fields are then updated as
	/// commands arrive.
	/// </summary>
	[System.Serializable]
	public class CoopPartyInfo
	{
		/// <summary>
		/// Alive_e means the player is fighting, WaitContinue_e means a continue dialog is pending,
		/// and Watch_e means the player only spectates. Transitions are broadcast through
		/// SendPlayerModeChange and applied in ChangePlayerMode.
		/// </summary>
		public enum PlayerStatus
		{
			Alive_e = 0,
			WaitContinue_e = 1,
			Watch_e = 2
		}

		public string gameuserId;

		public string nickname;

		/// <summary>
		/// Element 0 is what PartyLeaderInfo and PartyLeaderList report as the leader.
		/// </summary>
		public MonsterModel.TmpMonsterStatus[] monsterData;

		/// <summary>
		/// Holds -1 when no skill is stocked. SetSkillStock sets it, and both ClearSkillStock and
		/// StartCoopHeroSkill put it back to -1.
		/// </summary>
		public int skillUseSlot;

		public PlayerStatus playerStatus;

		public bool isConnected;

		public PhotonPhase photonPhase;

		public float stackReleaseMagni;

		/// <summary>
		/// Holds -1 when no stack data has arrived this turn. SetStackData counts the entries that
		/// differ from -1, HeroAttackMember treats values above 0 as attacking, and ClearStackData
		/// resets every entry to -1.
		/// </summary>
		public int stackCount = -1;

		/// <summary>
		/// Written by SetAttackTarget and not read in this class.
		/// </summary>
		public int attackTarget;

		/// <summary>
		/// Starts every per-turn field at its "nothing yet" value and the phase at WaitPartyInfo_e.
		/// CheckPartyInfo later moves everyone to Move_e.
		/// </summary>
		public CoopPartyInfo(string id, string name, MonsterModel.TmpMonsterStatus[] monsterDataList)
		{
			gameuserId = id;
			nickname = name;
			monsterData = monsterDataList;
			skillUseSlot = -1;
			playerStatus = PlayerStatus.Alive_e;
			isConnected = true;
			photonPhase = PhotonPhase.WaitPartyInfo_e;
			stackCount = -1;
		}
	}

	/// <summary>
	/// Per-player synchronisation phase. A turn roughly runs WaitPartyInfo_e to Move_e (stage
	/// load), to WaitPreemptiveSkillCheck_e, to Idle_e (SetTurnEnd), to WaitStackData_e, to
	/// StackEffect_e, to WaitAttackMode_e, to WaitSkillCheck_e. From there it goes to
	/// SkillHeroEffect_e or SkillEnemyEffect_e, then SkillAsync_e, then Battle_e. Invalid_e is what
	/// the getters return for an unknown player, and AbendPhoton sets WaitDialog_e.
	/// </summary>
	public enum PhotonPhase
	{
		WaitPartyInfo_e = 0,
		Move_e = 1,
		Idle_e = 2,
		WaitStackData_e = 3,
		StackEffect_e = 4,
		WaitAttackMode_e = 5,
		WaitSkillCheck_e = 6,
		WaitPreemptiveSkillCheck_e = 7,
		SkillHeroEffect_e = 8,
		SkillEnemyEffect_e = 9,
		SkillAsync_e = 10,
		Battle_e = 11,
		Invalid_e = 12,
		WaitDialog_e = 13
	}

	/// <summary>
	/// Snapshot of hero and enemy HP that the host sends through SendHostBattleData.
	/// AsyncHostBattleData passes it to the battle to apply.
	/// </summary>
	[System.Serializable]
	public class AsyncBattleData
	{
		public List<uint> heroHPList;

		public List<uint> enemyHPList;

		/// <summary>
		/// A fresh instance carries two empty lists rather than null ones.
		/// </summary>
		public AsyncBattleData()
		{
			heroHPList = new List<uint>();
			enemyHPList = new List<uint>();
		}
	}

	protected const int AUTO_STACK_LINE = 1;

	protected const float AUTO_STACK_TIME = 4f;

	protected const float AUTO_STACK_INTERVAL = 1.6f;

	protected const float ADD_SUB_STATUS_RATE = 0.5f;

	private const int QUEST_END_PLAYER_NUM_MAX = 4;

	private const float MONITORING_TIMER_HOST = 5f;

	private const float MONITORING_TIMER_CLIENT = 10f;

	private const float MONITORING_TIMER_INIT_DELAY = 5f;

	private const float MONITORING_TIMER_EFFECT_DELAY = 5f;

	protected PUNManager punMng;

	protected PUN pun;

	protected BattlePUNObject battlePUN;

	/// <summary>
	/// Keyed by Photon player id. SetMyPartyData rebuilds it in ascending key order, and
	/// GetCoopPartyInfoFromIndex, GetPlayerPosition, CheckDisconnected, SetAutoStackData,
	/// HeroAttackMember and entryEndBattleScene all rely on enumeration following that order to
	/// match hero indexes.
	/// </summary>
	protected Dictionary<int, CoopPartyInfo> partyDataList;

	/// <summary>
	/// Counts arrival notices in SetWaitAttackMode and EndCoop*SkillEffect against playerMax. It
	/// goes back to 0 when the count is reached and in ClearStackData, so the wait-attack rounds
	/// and the skill-effect rounds share this one counter.
	/// </summary>
	protected int waitingCount;

	/// <summary>
	/// Copied from questParam in SetLoadParam. The continues still left are continueLimitNum -
	/// continueCount.
	/// </summary>
	protected int continueLimitNum;

	/// <summary>
	/// Dialog currently opened by the continue flow; CloseContinueDialog closes it.
	/// </summary>
	protected DialogBase dialogContinue;

	/// <summary>
	/// Party size taken in CheckPartyInfo once all entries have arrived. It is not lowered when
	/// someone disconnects, because the host keeps issuing that player's commands and so the counts
	/// can still reach it.
	/// </summary>
	protected int playerMax;

	/// <summary>
	/// Seconds since the last SetTurnEnd, advanced in UpdateScene. SetAutoStackData waits until it
	/// reaches 4 seconds for a disconnected living hero, or 1.6 seconds for a dead or watching one.
	/// </summary>
	protected float aiTimer;

	/// <summary>
	/// The other matched players, built once in StartScene and handed to the result screen as
	/// partyMember.
	/// </summary>
	protected HelperData.Info[] helperList;

	/// <summary>
	/// Last seed received through SetRandomSeed; the host broadcasts a new one at every SetTurnEnd.
	/// </summary>
	protected int staticRandomSeed;

	/// <summary>
	/// Balloons keyed by party position, created once by createEmoticonList.
	/// </summary>
	protected Dictionary<int, EmoticonBalloon> emoticonList;

	protected bool isContinueDialogOpen;

	/// <summary>
	/// Phase watched by the monitoring timer.
	/// </summary>
	protected PhotonPhase monitoringPhotonPhase;

	/// <summary>
	/// Seconds left before monitoring declares a timeout; 0 or below means no watch is running.
	/// </summary>
	protected float monitoringTimer;

	/// <summary>
	/// When true, the watch ends once every connected player is in monitoringPhotonPhase. When
	/// false, it ends once no connected player is still in it.
	/// </summary>
	protected bool isMonitoringEquals;

	/// <summary>
	/// Set when the WaitPartyInfo_e watch times out. This lets AsyncPhoton and CheckPartyInfo stop
	/// waiting, and CheckPartyInfo then aborts the quest.
	/// </summary>
	protected bool isMonitoringInitError;

	/// <summary>
	/// Returns false until battlePUN exists.
	/// </summary>
	public bool IsMine
	{
		get
		{
			if (battlePUN != null)
			{
				return battlePUN.IsMine;
			}
			return false;
		}
	}

	/// <summary>
	/// Maps player id to that player's first monster, skipping entries with no monsters. Returns
	/// null before partyDataList exists.
	/// </summary>
	public Dictionary<int, MonsterModel.TmpMonsterStatus> PartyLeaderInfo
	{
		get
		{
			if (partyDataList == null)
			{
				return null;
			}
			Dictionary<int, MonsterModel.TmpMonsterStatus> dictionary = new Dictionary<int, MonsterModel.TmpMonsterStatus>();
			foreach (KeyValuePair<int, CoopPartyInfo> partyData in partyDataList)
			{
				if (partyData.Value != null && partyData.Value.monsterData != null && partyData.Value.monsterData.Length != 0)
				{
					dictionary.Add(partyData.Key, partyData.Value.monsterData[0]);
				}
			}
			return dictionary;
		}
	}

	/// <summary>
	/// Leaders in party order, so list index equals party position only when no entry is skipped
	/// for lacking monsters.
	/// </summary>
	public List<MonsterModel.TmpMonsterStatus> PartyLeaderList
	{
		get
		{
			if (partyDataList == null)
			{
				return null;
			}
			List<MonsterModel.TmpMonsterStatus> list = new List<MonsterModel.TmpMonsterStatus>();
			foreach (CoopPartyInfo v in partyDataList.Values)
			{
				if (v != null && v.monsterData != null && v.monsterData.Length != 0)
				{
					list.Add(v.monsterData[0]);
				}
			}
			return list;
		}
	}

	public List<MonsterModel.TmpMonsterStatus[]> PartyMonsterList
	{
		get
		{
			if (partyDataList == null)
			{
				return null;
			}
			List<MonsterModel.TmpMonsterStatus[]> list = new List<MonsterModel.TmpMonsterStatus[]>();
			foreach (CoopPartyInfo v in partyDataList.Values)
			{
				if (v != null && v.monsterData != null)
				{
					list.Add(v.monsterData);
				}
			}
			return list;
		}
	}

	public MonsterModel.TmpMonsterStatus[] MyPartyMonsterList
	{
		get
		{
			if (GetMyPartyInfo() == null)
			{
				return null;
			}
			return GetMyPartyInfo().monsterData;
		}
	}

	/// <summary>
	/// Reports true when there is no PUN object, so play without a network takes the host paths.
	/// </summary>
	public bool IsHost
	{
		get
		{
			if (pun != null)
			{
				return pun.IsHost;
			}
			return true;
		}
	}

	/// <summary>
	/// Returns -1 without battlePUN, and GetMyPartyInfo then finds no entry unless a key of -1
	/// exists.
	/// </summary>
	public int PlayerID
	{
		get
		{
			if (battlePUN != null)
			{
				return battlePUN.PlayerID;
			}
			return -1;
		}
	}

	public int PlayerPosition => getPlayerPosition();

	public int getPlayerPosition()
	{
		return getPlayerPosition(PlayerID);
	}

	/// <summary>
	/// Walks the sorted keys and counts the ones before playerId. With keys {3,7,12}, id 7 gives 1.
	/// An unknown id such as 5 runs num up to 3, which equals Count, so the method returns 0, the
	/// same as the first player's position.
	/// </summary>
	public int getPlayerPosition(int playerId)
	{
		if (battlePUN != null && partyDataList != null)
		{
			int num = 0;
			foreach (KeyValuePair<int, CoopPartyInfo> partyData in partyDataList)
			{
				if (partyData.Key == playerId)
				{
					break;
				}
				num++;
			}
			if (num < partyDataList.Count)
			{
				return num;
			}
			return 0;
		}
		return 0;
	}

	public bool IsWatchMode
	{
		get
		{
			CoopPartyInfo myPartyInfo = GetMyPartyInfo();
			if (myPartyInfo == null)
			{
				return false;
			}
			return myPartyInfo.playerStatus == CoopPartyInfo.PlayerStatus.Watch_e;
		}
	}

	/// <summary>
	/// With an empty dictionary the loop never runs and the result is true. A null entry makes it
	/// false.
	/// </summary>
	public bool IsWatchModeAllPlayer
	{
		get
		{
			if (partyDataList == null)
			{
				return false;
			}
			bool result = true;
			foreach (CoopPartyInfo value in partyDataList.Values)
			{
				if (value == null || (value != null && value.playerStatus != CoopPartyInfo.PlayerStatus.Watch_e))
				{
					result = false;
					break;
				}
			}
			return result;
		}
	}

	/// <summary>
	/// True only when no entry is Alive_e, that is, everyone is watching or deciding whether to
	/// continue.
	/// </summary>
	public bool IsWatchOrContinueModeAllPlayer
	{
		get
		{
			if (partyDataList == null)
			{
				return false;
			}
			bool result = true;
			foreach (CoopPartyInfo value in partyDataList.Values)
			{
				if (value == null || (value != null && value.playerStatus == CoopPartyInfo.PlayerStatus.Alive_e))
				{
					result = false;
					break;
				}
			}
			return result;
		}
	}

	/// <summary>
	/// True once no entry remains in Move_e. The host checks this in CheckStageStart before
	/// starting the stage.
	/// </summary>
	public bool IsMovedStageAllPlayer
	{
		get
		{
			if (partyDataList == null)
			{
				return false;
			}
			bool result = true;
			foreach (CoopPartyInfo value in partyDataList.Values)
			{
				if (value == null || (value != null && value.photonPhase == PhotonPhase.Move_e))
				{
					result = false;
					break;
				}
			}
			return result;
		}
	}

	public bool IsIdle
	{
		get
		{
			CoopPartyInfo myPartyInfo = GetMyPartyInfo();
			if (myPartyInfo == null)
			{
				return false;
			}
			return myPartyInfo.photonPhase == PhotonPhase.Idle_e;
		}
	}

	public bool IsAliveMode
	{
		get
		{
			CoopPartyInfo myPartyInfo = GetMyPartyInfo();
			if (myPartyInfo == null)
			{
				return false;
			}
			return myPartyInfo.playerStatus == CoopPartyInfo.PlayerStatus.Alive_e;
		}
	}

	public bool IsWaitContinueMode
	{
		get
		{
			CoopPartyInfo myPartyInfo = GetMyPartyInfo();
			if (myPartyInfo == null)
			{
				return false;
			}
			return myPartyInfo.playerStatus == CoopPartyInfo.PlayerStatus.WaitContinue_e;
		}
	}

	/// <summary>
	/// True only when every entry is in SkillAsync_e; an empty dictionary also yields true.
	/// </summary>
	public bool IsSkillAsyncAllPlayer
	{
		get
		{
			if (partyDataList == null)
			{
				return false;
			}
			foreach (CoopPartyInfo value in partyDataList.Values)
			{
				if (value == null || (value != null && value.photonPhase != PhotonPhase.SkillAsync_e))
				{
					return false;
				}
			}
			return true;
		}
	}

	public int RandomSeed => staticRandomSeed;

	public bool IsPreemptiveSkill => turn == Turn.EnemyPreemptiveAttack_e;

	/// <summary>
	/// Creates the party dictionary before StartScene and the network callbacks can add to it.
	/// </summary>
	protected override void AwakeScene()
	{
		base.AwakeScene();
		partyDataList = new Dictionary<int, CoopPartyInfo>();
	}

	/// <summary>
	/// Attaches to the PUN session and creates this player's BattlePUNObject. If that fails, it
	/// builds an offline one-player room instead so the same networked code paths still run. The
	/// order inside that fallback matters: old objects are destroyed, offline mode is enabled, a
	/// room is created, and only then are the matching and battle objects instantiated.
	/// </summary>
	protected override void StartScene()
	{
		punMng = SingletonGO<PUNManager>.GetInstance();
		pun = punMng.GetPUN();
		if (null != pun)
		{
			battlePUN = pun.instantiateWithComponent<BattlePUNObject>();
		}
		if (null == battlePUN)
		{
			if (null == pun)
			{
				punMng.Setup();
				pun = punMng.GetPUN();
				if (null == pun)
				{
					AbendPhoton();
					return;
				}
			}
			pun.destoryAll();
			PhotonNetwork.offlineMode = true;
			PhotonNetwork.CreateRoom(null);
			pun.instantiate<MatchingPUNObject>();
			battlePUN = pun.instantiateWithComponent<BattlePUNObject>();
			if (null == battlePUN)
			{
				AbendPhoton();
				return;
			}
		}
		// Gives every battle network object, including remote players' objects, a reference back
		// to this scene.
		List<BattlePUNObject> serializeObjectListByClassType = pun.getSerializeObjectListByClassType<BattlePUNObject>();
		if (serializeObjectListByClassType != null)
		{
			foreach (BattlePUNObject item in serializeObjectListByClassType)
			{
				item.ModeObnerixQuest = this;
			}
		}
		createHelperList();
		turn = Turn.AsyncPhoton_e;
		// Watches until every connected player has an entry and is in WaitPartyInfo_e, with 5
		// extra seconds. Without bonus parameters this gives the host 5 + 5 = 10 seconds and a
		// client 10 + 5 = 15 seconds.
		startMonitoring(PhotonPhase.WaitPartyInfo_e, true, 5f);
	}

	/// <summary>
	/// Turns each other matched player into a HelperData.Info, skipping null data and the local
	/// user. The type is 1 when the player's id appears in the scene's friend name list and 2
	/// otherwise.
	/// </summary>
	private void createHelperList()
	{
		ModeObnerixQuest.SceneParam sceneParam = getIO<ModeObnerixQuest.SceneParam>();
		List<QuestDeckCheckViewCoop.FriendUserNameData> friendUserNameList = sceneParam.friendUserNameList;
		List<HelperData.Info> list = new List<HelperData.Info>();
		List<MatchingPUNObject> serializeObjectListByClassType = pun.getSerializeObjectListByClassType<MatchingPUNObject>();
		foreach (MatchingPUNObject item in serializeObjectListByClassType)
		{
			FriendData.Info matchingUserData = item.MatchingUserData;
			if (matchingUserData == null || UserData.info.gameuserId == matchingUserData.gameuserId)
			{
				continue;
			}
			HelperData.Info info = new HelperData.Info();
			info.gameuserId = matchingUserData.gameuserId;
			info.nickname = matchingUserData.nickname;
			info.avatarId = (uint)matchingUserData.avatarId;
			info.viewUserUid = matchingUserData.viewUserUid;
			info.level = matchingUserData.level;
			info.totalPower = matchingUserData.totalPower;
			info.leader = new UserMonsterData.Info(matchingUserData.leader);
			info.lastLoginDate = matchingUserData.lastLoginDate;
			bool flag = false;
			if (friendUserNameList != null)
			{
				foreach (QuestDeckCheckViewCoop.FriendUserNameData item2 in friendUserNameList)
				{
					if (item2.gameuserId == matchingUserData.gameuserId)
					{
						flag = true;
						break;
					}
				}
			}
			info.type = (uint)((!flag) ? 2 : 1);
			list.Add(info);
		}
		helperList = list.ToArray();
	}

	/// <summary>
	/// Runs once, from QuestStartFinishedEvent. It places one balloon per hero model at the hero's
	/// 2D position, shifted 10 units right and 40 units up. It adds the per-index extra height only
	/// when PLAYER_ADD_MARGIN_Y has an entry for that index.
	/// </summary>
	private void createEmoticonList()
	{
		if (emoticonList != null)
		{
			return;
		}
		emoticonList = new Dictionary<int, EmoticonBalloon>();
		MonsterModel[] heroModel = battle.HeroModel;
		if (heroModel == null)
		{
			return;
		}
		for (int i = 0; i < heroModel.Length; i++)
		{
			GameObject gameObject = SceneBase._guiMng.InstantiateUI("emoticon/CommentBalloon", nguiBase.transform);
			Vector3 heroPosBy2D = ((BattleQuestCoop)battle).getHeroPosBy2D(i);
			heroPosBy2D.x += 10f;
			float num = 0f;
			if (EmoticonBalloon.PLAYER_ADD_MARGIN_Y.Length > i)
			{
				num = EmoticonBalloon.PLAYER_ADD_MARGIN_Y[i];
			}
			heroPosBy2D.y += 40f + num;
			heroPosBy2D.z = 0f;
			gameObject.transform.localPosition = heroPosBy2D;
			EmoticonBalloon componentInChildren = gameObject.GetComponentInChildren<EmoticonBalloon>();
			emoticonList.Add(i, componentInChildren);
		}
	}

	protected override void UpdateScene()
	{
		base.UpdateScene();
		CheckDisconnected();
		monitoringUpdate();
		if (IsHost && !IsWatchModeAllPlayer && ((BattleQuestCoop)battle).CheckEnemyAliveOriginal())
		{
			SetAutoMoveStage();
			SetAutoStackData();
			SetAutoStackEffect();
			SetAutoSkillEffect();
		}
		// Until this player's own entry arrives the method returns here, so aiTimer does not
		// advance before that.
		CoopPartyInfo myPartyInfo = GetMyPartyInfo();
		if (myPartyInfo == null)
		{
			return;
		}
		// Keeps polling for the full party while this player is still waiting; LoadStageData moves
		// everyone to Move_e, which ends the polling.
		if (myPartyInfo.photonPhase == PhotonPhase.WaitPartyInfo_e)
		{
			CheckPartyInfo();
		}
		aiTimer += Time.deltaTime;
	}

	protected override void DestroyScene()
	{
		base.DestroyScene();
		if (punMng != null)
		{
			punMng.Cleanup();
		}
	}

	/// <summary>
	/// Moves on to InitParam once there are at least as many battle objects as joined players, or
	/// once the party-info watch has timed out. Until then it returns without acting. A null object
	/// list aborts the quest.
	/// </summary>
	protected override void AsyncPhoton()
	{
		List<BattlePUNObject> serializeObjectListByClassType = pun.getSerializeObjectListByClassType<BattlePUNObject>();
		if (serializeObjectListByClassType == null)
		{
			AbendPhoton();
		}
		else if (isMonitoringInitError || pun.JoinedPlayerNum <= serializeObjectListByClassType.Count)
		{
			InitParam();
		}
	}

	/// <summary>
	/// Marks this player as stuck in a dialog, tears down the PUN session, sets turn to
	/// WaitDialog_e and shows a disconnect error. The dialog's callback sends the player to the
	/// stamina recovery scene.
	/// </summary>
	private void AbendPhoton()
	{
		CoopPartyInfo myPartyInfo = GetMyPartyInfo();
		if (myPartyInfo != null)
		{
			myPartyInfo.photonPhase = PhotonPhase.WaitDialog_e;
		}
		SingletonGO<PUNManager>.GetInstance().Cleanup();
		turn = Turn.WaitDialog_e;
		sceneDialogBox("errPartyMemberDisconnected", delegate
		{
			entryRecoveryStamina();
		}, string.Empty, string.Empty);
	}

	/// <summary>
	/// Compares party entries against the ids that still have a BattlePUNObject. A missing player
	/// is flagged as disconnected, and once hero models exist that player is switched to Watch_e if
	/// their hero at the same position is already dead. num tracks the party position and is
	/// advanced on every path so it stays aligned with hero indexes.
	/// </summary>
	private void CheckDisconnected()
	{
		List<BattlePUNObject> serializeObjectListByClassType = pun.getSerializeObjectListByClassType<BattlePUNObject>();
		if (serializeObjectListByClassType == null || partyDataList == null)
		{
			return;
		}
		List<int> list = new List<int>();
		foreach (BattlePUNObject item in serializeObjectListByClassType)
		{
			list.Add(item.PlayerID);
		}
		int num = 0;
		foreach (KeyValuePair<int, CoopPartyInfo> partyData in partyDataList)
		{
			if (list.Contains(partyData.Key))
			{
				num++;
				continue;
			}
			if (partyData.Value != null)
			{
				partyData.Value.isConnected = false;
				if (battle.HeroModel == null)
				{
					num++;
					continue;
				}
				if (partyData.Value.playerStatus != CoopPartyInfo.PlayerStatus.Watch_e && !((BattleQuestCoop)(object)battle).CheckHeroAliveOriginalFromIndex(num))
				{
					partyData.Value.playerStatus = CoopPartyInfo.PlayerStatus.Watch_e;
				}
			}
			num++;
		}
	}

	/// <summary>
	/// Walks the values in key order; an index outside the party returns null.
	/// </summary>
	public CoopPartyInfo GetCoopPartyInfoFromIndex(int index)
	{
		if (partyDataList == null)
		{
			return null;
		}
		CoopPartyInfo result = null;
		int num = 0;
		foreach (CoopPartyInfo value in partyDataList.Values)
		{
			if (index == num)
			{
				result = value;
				break;
			}
			num++;
		}
		return result;
	}

	public CoopPartyInfo GetCoopPartyInfoFromId(int id)
	{
		if (partyDataList == null)
		{
			return null;
		}
		CoopPartyInfo result = null;
		if (partyDataList.ContainsKey(id))
		{
			result = partyDataList[id];
		}
		return result;
	}

	public CoopPartyInfo GetMyPartyInfo()
	{
		if (partyDataList == null)
		{
			return null;
		}
		CoopPartyInfo result = null;
		if (partyDataList.ContainsKey(PlayerID))
		{
			result = partyDataList[PlayerID];
		}
		return result;
	}

	/// <summary>
	/// Unlike the id and all-player setters, this one does not re-run checkEndMonitoring.
	/// </summary>
	public void SetPhotonPhaseFromIndex(int index, PhotonPhase phase)
	{
		CoopPartyInfo coopPartyInfoFromIndex = GetCoopPartyInfoFromIndex(index);
		if (coopPartyInfoFromIndex != null)
		{
			coopPartyInfoFromIndex.photonPhase = phase;
		}
	}

	public PhotonPhase GetPhotonPhaseFromIndex(int index)
	{
		CoopPartyInfo coopPartyInfoFromIndex = GetCoopPartyInfoFromIndex(index);
		if (coopPartyInfoFromIndex != null)
		{
			return coopPartyInfoFromIndex.photonPhase;
		}
		return PhotonPhase.Invalid_e;
	}

	/// <summary>
	/// Re-checks the monitoring condition after every change, so a watch can end as soon as the
	/// last player reaches or leaves the watched phase.
	/// </summary>
	public void SetPhotonPhaseFromId(int id, PhotonPhase phase)
	{
		CoopPartyInfo coopPartyInfoFromId = GetCoopPartyInfoFromId(id);
		if (coopPartyInfoFromId != null)
		{
			coopPartyInfoFromId.photonPhase = phase;
		}
		checkEndMonitoring();
	}

	public PhotonPhase GetPhotonPhaseFromId(int id)
	{
		CoopPartyInfo coopPartyInfoFromId = GetCoopPartyInfoFromId(id);
		if (coopPartyInfoFromId != null)
		{
			return coopPartyInfoFromId.photonPhase;
		}
		return PhotonPhase.Invalid_e;
	}

	/// <summary>
	/// Sets the phase for everyone and then re-checks monitoring once.
	/// </summary>
	public void SetPhotonPhaseAllPlayer(PhotonPhase phase)
	{
		if (partyDataList == null)
		{
			return;
		}
		foreach (CoopPartyInfo value in partyDataList.Values)
		{
			value.photonPhase = phase;
		}
		checkEndMonitoring();
	}

	/// <summary>
	/// Builds the quest parameters from the scene input and enters the GetQuestScenario sub-scene,
	/// with turn set to LoadText_e.
	/// </summary>
	protected void InitParam()
	{
		ModeObnerixQuest.SceneParam sceneParam = getIO<ModeObnerixQuest.SceneParam>();
		questParam = makeQuestParam(sceneParam.param);
		userInfo = UserData.GetStatus();
		battle.setQuestParam(QuestParam);
		entrySubScene<GetQuestScenario>(new GetQuestScenario.GetParam(questParam.QuestId, false));
		turn = Turn.LoadText_e;
	}

	/// <summary>
	/// Puts deck monsters into equipment slots in deck order, initialises status and loads the
	/// team. It then enters WaitPartyInit_e and broadcasts this player's party. Without battlePUN
	/// it aborts instead.
	/// </summary>
	protected override void Loading()
	{
		tmpData = GetQuestMonsterData();
		if (questParam != null)
		{
			UserMonsterData.Info[] deckMonster = questParam.DeckMonster;
			if (deckMonster != null)
			{
				int i = 0;
				for (int num = deckMonster.Length; i < num; i++)
				{
					equipment.SetSlotMonster(i, deckMonster[i]);
				}
			}
		}
		equipment.InitStatus();
		LoadTeam();
		if (battlePUN != null)
		{
			turn = Turn.WaitPartyInit_e;
			SendMyPartyDataRequest();
		}
		else
		{
			AbendPhoton();
		}
	}

	/// <summary>
	/// Runs from CheckPartyInfo once every party is known. It pushes stage and hero data into the
	/// battle, starts loading it as a coroutine and sets turn to LoadWait_e.
	/// </summary>
	private void LoadStageData()
	{
		battle.SetStageData(stageCount);
		battleInfo.StageID = nowStageId;
		battleInfo.NextStageID = nextStageId;
		Singleton<KPIManager>.GetInstance().SetValue("stageId", nowStageId);
		battle.SetHeroData(mainHero, 0u, 0u, 0u);
		battle.SetSubHeroData(subHero);
		battle.SetReinforcementsHeroData(reinforcementsHero);
		SetStageExtendInfo();
		StartCoroutine(battle.LoadBattle(obnerixAtlas, questParam.StartStage.BgId));
		turn = Turn.LoadWait_e;
	}

	/// <summary>
	/// Adds half of the attack, defense and max HP of heroes 1 to 3 onto hero 0, since num stays 0;
	/// index 0 and indexes of 4 or more are skipped. For example, mainHero[1].attack of 200 adds
	/// 100 to the leader. The HP bonus is also added to mstMaxHp, hp and original, so the leader
	/// starts at full HP.
	/// </summary>
	protected override void LoadTeam_HeroFriend()
	{
		base.LoadTeam_HeroFriend();
		int num = 0;
		for (int i = 0; i < mainHero.Length; i++)
		{
			switch (i)
			{
			default:
				continue;
			case 1:
			case 2:
			case 3:
				break;
			}
			mainHero[num].attack += (uint)CommonUtility.SafeFloatToInt((float)mainHero[i].attack * ADD_SUB_STATUS_RATE);
			mainHero[num].defense += (uint)CommonUtility.SafeFloatToInt((float)mainHero[i].defense * ADD_SUB_STATUS_RATE);
			uint num2 = (uint)CommonUtility.SafeFloatToInt((float)mainHero[i].maxHp * ADD_SUB_STATUS_RATE);
			mainHero[num].maxHp += num2;
			mainHero[num].mstMaxHp += num2;
			mainHero[num].hp += num2;
			mainHero[num].original += num2;
		}
	}

	protected override void SetLoadParam()
	{
		base.SetLoadParam();
		continueLimitNum = questParam.ContinueLimitNum;
	}

	protected override void EntryBattleScene()
	{
		battle = entrySubScene<BattleQuestCoop>();
	}

	protected override void EntryObnerixScene()
	{
		sceneObjObnerixMain = entrySubScene<ObnerixMainCoop>();
	}

	/// <summary>
	/// Marks the battle info as co-op and saves it.
	/// </summary>
	protected override void CreateBattleInfo()
	{
		battleInfo.Type = BattleInfo.BattleType.coop_e;
		battleInfo.InitCoop(nguiBase, SceneBase._config);
		Save();
	}

	/// <summary>
	/// Overridden with an empty body, so this step of the base flow does nothing in co-op.
	/// </summary>
	protected override void SetCondition()
	{
	}

	/// <summary>
	/// Overridden with an empty body, so this step of the base flow does nothing in co-op.
	/// </summary>
	protected override void SetBattleInfoMonster()
	{
	}

	/// <summary>
	/// Overridden with an empty body, so this step of the base flow does nothing in co-op.
	/// </summary>
	protected override void updateBattleInfo()
	{
	}

	/// <summary>
	/// Only clears necessarySave, so nothing is registered for saving in co-op.
	/// </summary>
	public override void SaveRegist(BattleInfo.BattlePhase bp)
	{
		necessarySave = false;
	}

	public override void SaveForceRegist(BattleInfo.BattlePhase bp)
	{
		necessarySave = false;
	}

	/// <summary>
	/// Always reports that there is nothing to save.
	/// </summary>
	public override bool SaveCheck()
	{
		return false;
	}

	/// <summary>
	/// Decides what an idle battle turns into, branching first on CheckPartyAliveOriginal. The
	/// quest counts as cleared when enemies are down and StageNum == stageCount + 1; for example,
	/// StageNum 3 with stageCount 2 is the last stage. When the hero check fails, the outcome
	/// depends on this player's status: an alive player starts dying, a player waiting to continue
	/// reopens the dialog, and if everyone is watching the quest is retired.
	/// </summary>
	protected override void ProcessBattleStateIdle()
	{
		if (isReserveFadeInEnemyBalloon)
		{
			((BattleQuestCoop)(object)battle).FadeInEnemyBalloon();
			isReserveFadeInEnemyBalloon = false;
		}
		// Nothing is decided while waiting for the stage to start.
		if (turn == Turn.WaitStageStart_e)
		{
			return;
		}
		if (!battle.CheckPartyAliveOriginal())
		{
			if (!battle.CheckEnemyAliveOriginal() && questParam.StageNum == stageCount + 1)
			{
				battle.SetEnemyDieMode();
				entryMonsterLibraly();
				battle.SendSignal(Signal.QuestClear_e);
				((BattleQuestCoop)(object)battle).SendAsyncHostData();
			}
			else if (!battle.CheckHeroAliveOriginal())
			{
				if (IsAliveMode)
				{
					battle.state = BattleQuest.Battle.HeroDieBefore_e;
					turn = Turn.HeroDieBefore_e;
					battle.SendSignal(Signal.HeroLose_e);
					((BattleQuestCoop)(object)battle).SendAsyncHostData();
				}
				else if (IsWaitContinueMode && !isContinueDialogOpen)
				{
					CreateContinueDialog();
				}
				else if (IsWatchModeAllPlayer)
				{
					RequestRetire();
					battle.State = BattleQuest.Battle.Stop_e;
				}
			}
		}
		else if (!battle.CheckHeroAliveOriginal())
		{
			if (IsAliveMode)
			{
				battle.state = BattleQuest.Battle.HeroDieBefore_e;
				turn = Turn.HeroDieBefore_e;
				((ObnerixMainCoop)(object)sceneObjObnerixMain).BattleTimerPlay();
				battle.SendSignal(Signal.HeroLose_e);
				((BattleQuestCoop)(object)battle).SendAsyncHostData();
			}
			if (!battle.CheckEnemyAliveOriginal())
			{
				((BattleQuestCoop)(object)battle).SendAsyncHostData();
				((ObnerixMainCoop)(object)sceneObjObnerixMain).AsyncPause();
				battle.SetEnemyDieMode();
				if (questParam.StageNum == stageCount + 1)
				{
					entryMonsterLibraly();
					battle.SendSignal(Signal.QuestClear_e);
				}
			}
		}
		else
		{
			// Everyone is alive, so only an enemy wipe changes anything here.
			if (battle.CheckEnemyAliveOriginal())
			{
				return;
			}
			((BattleQuestCoop)(object)battle).SendAsyncHostData();
			((ObnerixMainCoop)(object)sceneObjObnerixMain).AsyncPause();
			battle.SetEnemyDieMode();
			if (questParam.StageNum == stageCount + 1)
			{
				entryMonsterLibraly();
				battle.SendSignal(Signal.QuestClear_e);
			}
		}
	}

	/// <summary>
	/// Waits up to 10 seconds for the hero to be down and for all heroes to be idle or dead, then
	/// forces the move to HeroDie_e and logs an error. With no saved continue key it opens the
	/// continue dialog; otherwise it goes straight to the continue scene.
	/// </summary>
	protected override void ProcessHeroDieBefore()
	{
		waitDieTimeoutTimer += Time.deltaTime;
		if (10f > waitDieTimeoutTimer)
		{
			if (battle.CheckHeroAlive())
			{
				return;
			}
			if (!((BattleQuestCoop)(object)battle).CheckHeroIdleOrDie())
			{
				return;
			}
		}
		else
		{
			Debug.LogError("HeroDieBefore Timeout");
		}
		waitDieTimeoutTimer = 0f;
		turn = Turn.HeroDie_e;
		battle.ChangeHeroDie();
		SystemData.StateInfo state = SystemData.State;
		if (state._continueBattleKey == null || state._continueBattleKey == string.Empty)
		{
			CreateContinueDialog();
		}
		else
		{
			entryContinueScene();
		}
		SoundManager.PlayJingle(SoundManager.JingleID.lose_e, true);
	}

	/// <summary>
	/// With continues left and enough paid points, it broadcasts WaitContinue_e and shows the
	/// remaining count; for example, a limit of 3 with 1 used shows 2. With too few points it
	/// switches to Watch_e and shows the cost dialog unless everyone is already watching. With no
	/// continues left it goes straight to Watch_e. The reset flag is passed to StartContinueTimer,
	/// and SetTurnEnd passes false when it reopens the dialog.
	/// </summary>
	protected override void CreateContinueDialog(bool reset = true)
	{
		if (continueLimitNum - continueCount > 0)
		{
			uint clippedPaidPoint = userInfo.ClippedPaidPoint;
			if ((long)clippedPaidPoint >= (long)requireCrystalCountForContinue)
			{
				SendPlayerModeChange(PlayerID, CoopPartyInfo.PlayerStatus.WaitContinue_e);
				dialogContinue = sceneDialogBox("doYouContinueWithRequireCountWithCurrentCountCoop", ContinueOnClick, null, requireCrystalCountForContinue.ToString(), (continueLimitNum - continueCount).ToString(), clippedPaidPoint.ToString());
				// Hides the dialog's own background, because the black screen set next covers the
				// battle instead.
				dialogContinue.transform.Find("background").GetComponent<UISprite>().enabled = false;
				sceneObjObnerixMain.SetBlackScreen(flag: true);
				(sceneObjObnerixMain as ObnerixMainCoop).StartContinueTimer(reset);
			}
			else
			{
				SendPlayerModeChange(PlayerID, CoopPartyInfo.PlayerStatus.Watch_e);
				if (IsWatchModeAllPlayer)
				{
					return;
				}
				dialogContinue = sceneDialogBox("continueCostShortCoop", ContinueCostShortCoopDelegate, null, clippedPaidPoint.ToString(), requireCrystalCountForContinue.ToString());
				dialogContinue.transform.Find("background").GetComponent<UISprite>().enabled = false;
				sceneObjObnerixMain.SetBlackScreen(flag: true);
			}
			isContinueDialogOpen = true;
		}
		else
		{
			SendPlayerModeChange(PlayerID, CoopPartyInfo.PlayerStatus.Watch_e);
			openDialogContinueImpossibleCoop();
		}
	}

	/// <summary>
	/// Skipped when everyone is watching, since retiring is then handled elsewhere.
	/// </summary>
	private void openDialogContinueImpossibleCoop()
	{
		if (!IsWatchModeAllPlayer)
		{
			dialogContinue = sceneDialogBox("continueImpossibleCoop", ContinueImpossibleCoopDelegate);
			dialogContinue.transform.Find("background").GetComponent<UISprite>().enabled = false;
			sceneObjObnerixMain.SetBlackScreen(flag: true);
			isContinueDialogOpen = true;
		}
	}

	/// <summary>
	/// Stops the continue countdown and the battle timer before entering the purchase scene.
	/// </summary>
	protected override void entryContinueScene()
	{
		(sceneObjObnerixMain as ObnerixMainCoop).EndContinueTimer();
		((ObnerixMainCoop)(object)sceneObjObnerixMain).BattleTimerPause();
		entrySubScene<ContinueBattle>(new ContinueBattle.SceneParam(questParam.BattleId, requireCrystalCountForContinue, 1));
	}

	/// <summary>
	/// Button 0 retires at once. Any other button retires only if all players are watching;
	/// otherwise the player stays as a spectator.
	/// </summary>
	protected void ContinueImpossibleCoopDelegate(DialogBoxBase instance, string key, int buttonIdx)
	{
		if (buttonIdx == 0)
		{
			RequestRetire();
			battle.State = BattleQuest.Battle.Stop_e;
		}
		else if (IsWatchModeAllPlayer)
		{
			RequestRetire();
			battle.State = BattleQuest.Battle.Stop_e;
		}
	}

	/// <summary>
	/// Same rule as the impossible-continue dialog: button 0 retires, and other buttons retire only
	/// when everyone is watching.
	/// </summary>
	protected void ContinueCostShortCoopDelegate(DialogBoxBase instance, string key, int buttonIdx)
	{
		if (buttonIdx == 0)
		{
			RequestRetire();
			battle.State = BattleQuest.Battle.Stop_e;
		}
		else if (IsWatchModeAllPlayer)
		{
			RequestRetire();
			battle.State = BattleQuest.Battle.Stop_e;
		}
	}

	/// <summary>
	/// Giving up turns this player into a spectator. The quest is retired only when that leaves no
	/// one playing.
	/// </summary>
	protected override void sceneDialogBoxRetireGameOver()
	{
		SendPlayerModeChange(PlayerID, CoopPartyInfo.PlayerStatus.Watch_e);
		(sceneObjObnerixMain as ObnerixMainCoop).EndContinueTimer();
		if (IsWatchModeAllPlayer)
		{
			RequestRetire();
			battle.State = BattleQuest.Battle.Stop_e;
		}
	}

	/// <summary>
	/// Called when the continue countdown runs out. It treats the player as giving up and fades out
	/// to game over when no one is still playing.
	/// </summary>
	public void TimeOutContinue()
	{
		CloseContinueDialog();
		SendPlayerModeChange(PlayerID, CoopPartyInfo.PlayerStatus.Watch_e);
		if (IsWatchModeAllPlayer)
		{
			sceneSetFadeOut(1f);
			turn = Turn.FadeOutGameOver_e;
		}
	}

	public void CloseContinueDialog()
	{
		if (null != dialogContinue)
		{
			dialogContinue.Close(true, 0.15f, false);
			isContinueDialogOpen = false;
		}
		(sceneObjObnerixMain as ObnerixMainCoop).EndContinueTimer();
	}

	/// <summary>
	/// Gives each user 1 on a win when their position's HP is above 0, and 0 otherwise; teamResult
	/// becomes 1 if any user got 1. For example, a win with HPs [120, 0, 35] yields 1, 0, 1 and a
	/// teamResult of 1. The battle id is passed on only when the local result is 1.
	/// </summary>
	protected override void entryEndBattleScene(bool isWin)
	{
		CoopEndBattle.CoopInfo coopInfo = new CoopEndBattle.CoopInfo();
		List<KeyValuePair<string, int>> list = new List<KeyValuePair<string, int>>();
		BattleQuestCoop battleQuestCoop = (BattleQuestCoop)(object)battle;
		coopInfo.teamResult = 0;
		if (partyDataList != null)
		{
			int num = 0;
			foreach (CoopPartyInfo value in partyDataList.Values)
			{
				int num2 = ((!isWin || battleQuestCoop.GetPartyHp(num) <= 0) ? 0 : 1);
				KeyValuePair<string, int> item = new KeyValuePair<string, int>(value.gameuserId, num2);
				list.Add(item);
				if (num2 != 0)
				{
					coopInfo.teamResult = 1;
				}
				num++;
			}
		}
		int num3 = ((isWin && ((BattleQuestCoop)(object)battle).CheckHeroAliveOriginal()) ? 1 : 0);
		coopInfo.result = num3;
		coopInfo.userResult = list.ToArray();
		entrySubScene<CoopEndBattle>(new CoopEndBattle.EndParam((num3 == 1) ? questParam.BattleId : 0, coopInfo));
	}

	/// <summary>
	/// Handles two end scenes. After stamina recovery, code 0 builds a result with no rewards and
	/// isAlive false. After the normal end battle, code 0 copies rewards and sets isAlive from this
	/// player's HP. In both, -2 returns to quest selection and -1 aborts.
	/// </summary>
	protected override void endBattleSceneNotify(SceneBase endScene, EndResult result)
	{
		System.Type type = endScene.GetType();
		if (type == typeof(QuestCoopQuestRecoveryStamina))
		{
			if (result.EndCode == 0)
			{
				EndBattleBase<QuestCoopQuestRecoveryStamina.EndBattle>.Result result2 = result as EndBattleBase<QuestCoopQuestRecoveryStamina.EndBattle>.Result;
				ResultCoop.InParam inParam = new ResultCoop.InParam();
				if (result2 == null)
				{
					Debug.LogError("result instance is not QuestEndBattle ({0})", result);
					turn = Turn.Abort_e;
					return;
				}
				inParam.oldStatus = userInfo;
				inParam.quest = questParam.QuestInfo;
				inParam.mission = questParam.MissionInfo;
				if (result2.battleInfo != null)
				{
					inParam.newStatus = result2.battleInfo.status;
				}
				inParam.partyMember = helperList;
				inParam.isAlive = false;
				returnParam.menuParam = inParam;
				turn = Turn.Exit_e;
			}
			else if (result.EndCode == -2)
			{
				// Replaces returnParam entirely, dropping whatever menu was set before.
				returnParam = new ModeQuest.SceneArgument();
				returnParam.awakeMenu = ModeQuest.MenuId.Quest_e;
				returnParam.menuParam = null;
				UserQuestData.QuestSelectAutoTransition = true;
				turn = Turn.Exit_e;
			}
			else if (result.EndCode == -1)
			{
				turn = Turn.Abort_e;
			}
			return;
		}
		// Sets the co-op result menu first; the -2 branch below overwrites it.
		returnParam.awakeMenu = ModeQuest.MenuId.CoopResult_e;
		returnParam.menuParam = null;
		if (result.EndCode == 0)
		{
			EndBattleBase<QuestEndBattle.EndBattle>.Result result3 = result as EndBattleBase<QuestEndBattle.EndBattle>.Result;
			ResultCoop.InParam inParam2 = new ResultCoop.InParam();
			if (result3 == null)
			{
				Debug.LogError("result instance is not QuestEndBattle ({0})", result);
				turn = Turn.Abort_e;
				return;
			}
			inParam2.oldStatus = userInfo;
			inParam2.quest = questParam.QuestInfo;
			inParam2.mission = questParam.MissionInfo;
			if (result3.battleInfo != null)
			{
				inParam2.isMaxFriend = result3.battleInfo.isMaxFriend;
				inParam2.newStatus = result3.battleInfo.status;
				inParam2.getExp = result3.battleInfo.getExp;
				inParam2.getMoney = result3.battleInfo.getMoney;
				inParam2.getPaidPoint = result3.battleInfo.getPaidPoint;
				inParam2.getMonsNum = result3.battleInfo.monsterNum;
				inParam2.getMonsList = result3.battleInfo.monsterList;
			}
			inParam2.partyMember = helperList;
			bool isAlive = false;
			if (null != battle)
			{
				isAlive = ((BattleQuestCoop)(object)battle).GetPartyHp(PlayerPosition) != 0;
			}
			inParam2.isAlive = isAlive;
			returnParam.menuParam = inParam2;
			turn = Turn.Exit_e;
		}
		else if (result.EndCode == -2)
		{
			returnParam = new ModeQuest.SceneArgument();
			returnParam.awakeMenu = ModeQuest.MenuId.Quest_e;
			returnParam.menuParam = null;
			UserQuestData.QuestSelectAutoTransition = true;
			turn = Turn.Exit_e;
		}
		else if (result.EndCode == -1)
		{
			turn = Turn.Abort_e;
		}
	}

	/// <summary>
	/// On a successful purchase (code 0), it clears the saved continue key, broadcasts Alive_e,
	/// takes the new continue count and resumes the timers. Code 5 shows that no continue is
	/// possible, and any code not handled reopens the continue dialog.
	/// </summary>
	protected override void endContinueSceneNotify(SceneBase endScene, EndResult result)
	{
		System.Type type = endScene.GetType();
		if (type == typeof(ContinueBattle))
		{
			switch (result.EndCode)
			{
			case 0:
			{
				SystemData.StateInfo state = SystemData.State;
				state._continueBattleKey = string.Empty;
				state._continueBattleCount = 0;
				SystemData.State = state;
				endContinueSceneNotifyNormal();
				SendPlayerModeChange(PlayerID, CoopPartyInfo.PlayerStatus.Alive_e);
				continueCount = ContinueBattle.continueNum;
				((ObnerixMainCoop)(object)sceneObjObnerixMain).BattleTimerPlay();
				((ObnerixMainCoop)(object)sceneObjObnerixMain).AsyncUnPause();
				break;
			}
			case 2:
				endContinueSceneNotifyByMino();
				break;
			case 3:
				endContinueSceneNotifyByInvalidCP();
				break;
			case 5:
				openDialogContinueImpossibleCoop();
				break;
			default:
				CreateContinueDialog();
				break;
			}
		}
	}

	public override void DoQuestClear()
	{
		base.DoQuestClear();
		((ObnerixMainCoop)(object)sceneObjObnerixMain).BattleTimerPause();
	}

	/// <summary>
	/// A skill id of 0 or below means no skill.
	/// </summary>
	protected override bool CheckEnebleHeroLeaderSkill(int skillId)
	{
		if (skillId <= 0)
		{
			return false;
		}
		return SkillData.CheckEnableHeroSkillCoop(SkillData.GetSkill(skillId));
	}

	protected override bool CheckEnebleHeroSkill(int skillId)
	{
		if (skillId <= 0)
		{
			return false;
		}
		return SkillData.CheckEnableHeroSkillCoop(SkillData.GetSkill(skillId));
	}

	/// <summary>
	/// Clients start right away, while the host waits until no player is still in Move_e. Clearing
	/// the stack data here ensures the first turn starts with every stackCount at -1.
	/// </summary>
	protected override void CheckStageStart()
	{
		if (!IsHost || IsMovedStageAllPlayer)
		{
			turn = Turn.EnemyPreemptiveAttack_e;
			ClearStackData();
			((ObnerixMainCoop)(object)sceneObjObnerixMain).SetEnableCoopWaiteMode(enable: false);
			battle.State = BattleQuest.Battle.CoopPreemptiveSkillCheck_e;
		}
	}

	/// <summary>
	/// Signals this player's readiness for the preemptive skill check and watches until no
	/// connected player is left in Move_e. The first stage, where isNextStart is false, gets 5
	/// extra seconds. It always returns false.
	/// </summary>
	public override bool PreemptiveAI(bool isNextStart)
	{
		if (isNextStart)
		{
			battle.SendSignal(Signal.NextStart_e);
		}
		turn = Turn.WaitStageStart_e;
		((ObnerixMainCoop)(object)sceneObjObnerixMain).AsyncPause();
		battle.BossWaningSetActive(flg: false);
		((BattleQuestCoop)(object)battle).SetPreemptiveEnemySkill();
		battlePUN.SetWaitPreemptiveSkill_CMD(PlayerID);
		float addTimer;
		if (isNextStart)
		{
			addTimer = 0f;
		}
		else
		{
			addTimer = 5f;
		}
		startMonitoring(PhotonPhase.Move_e, equals: false, addTimer);
		return false;
	}

	public void SetWaitPreemptiveSkill(int id)
	{
		SetPhotonPhaseFromId(id, PhotonPhase.WaitPreemptiveSkillCheck_e);
	}

	/// <summary>
	/// Sends this user's id, nickname and mainHero array as a new party entry for all players.
	/// </summary>
	protected void SendMyPartyDataRequest()
	{
		if (mainHero != null || mainHero.Length > 0)
		{
			CoopPartyInfo v = new CoopPartyInfo(UserData.info.gameuserId, UserData.info.nickname, mainHero);
			battlePUN.SetLeaderMonster_CMD(v);
		}
	}

	/// <summary>
	/// Adds the entry only if the id is new, then rebuilds the dictionary in ascending id order so
	/// positions match hero indexes. For example, keys {2, 9} plus 5 become {2, 5, 9}, which moves
	/// player 9 to position 2. A duplicate id is ignored, but CheckPartyInfo still runs.
	/// </summary>
	public void SetMyPartyData(int id, CoopPartyInfo data)
	{
		if (partyDataList != null && !partyDataList.ContainsKey(id))
		{
			partyDataList.Add(id, data);
			Dictionary<int, CoopPartyInfo> dictionary = new Dictionary<int, CoopPartyInfo>();
			foreach (KeyValuePair<int, CoopPartyInfo> item in from x in partyDataList
				orderby x.Key
				select x)
			{
				dictionary.Add(item.Key, item.Value);
			}
			partyDataList.Clear();
			partyDataList = dictionary;
		}
		CheckPartyInfo();
	}

	/// <summary>
	/// Acts once entries cover every matching object, or once the party-info watch has timed out.
	/// It then fixes playerMax and aborts if the watch timed out or fewer players remain than at
	/// start; for example, 3 at start and 2 entries aborts. Otherwise it stops monitoring, moves
	/// everyone to Move_e and loads the stage.
	/// </summary>
	private void CheckPartyInfo()
	{
		List<MatchingPUNObject> serializeObjectListByClassType = pun.getSerializeObjectListByClassType<MatchingPUNObject>();
		if (serializeObjectListByClassType != null && (isMonitoringInitError || partyDataList.Count >= serializeObjectListByClassType.Count))
		{
			playerMax = partyDataList.Count;
			ModeObnerixQuest.SceneParam sceneParam = getIO<ModeObnerixQuest.SceneParam>();
			int coopPlayerCountAtStart = sceneParam.coopPlayerCountAtStart;
			if (isMonitoringInitError || coopPlayerCountAtStart > playerMax)
			{
				AbendPhoton();
				return;
			}
			endMonitoring();
			SetPhotonPhaseAllPlayer(PhotonPhase.Move_e);
			LoadStageData();
		}
	}

	/// <summary>
	/// Resets the saved continue state and opens stamina recovery. endBattleSceneNotify handles the
	/// result.
	/// </summary>
	protected void entryRecoveryStamina()
	{
		returnParam = new ModeQuest.SceneArgument();
		returnParam.awakeMenu = ModeQuest.MenuId.Quest_e;
		UserQuestData.QuestSelectAutoTransition = true;
		SystemData.StateInfo state = SystemData.State;
		state._continueBattleKey = string.Empty;
		state._continueBattleCount = 0;
		SystemData.State = state;
		entrySubScene<QuestCoopQuestRecoveryStamina>(new QuestCoopQuestRecoveryStamina.Param(questParam.BattleId));
		turn = Turn.WaitDialog_e;
	}

	public void SendStackDataRequest(int stackCount, float pazzleBonus)
	{
		battlePUN.SetStackData_CMD(PlayerID, stackCount, pazzleBonus);
	}

	/// <summary>
	/// Stores the data and moves that player to StackEffect_e. Once every player has reported, the
	/// main screen is told when the data is this player's own or when this player is watching.
	/// Before that, only this player's own data reaches the main screen, and only while not
	/// watching. For example, with playerMax 3 and two reports, another player's data triggers
	/// nothing.
	/// </summary>
	public void SetStackData(int id, int stackCount, float stackReleaseMagni)
	{
		CoopPartyInfo coopPartyInfoFromId = GetCoopPartyInfoFromId(id);
		if (coopPartyInfoFromId == null)
		{
			return;
		}
		coopPartyInfoFromId.stackCount = stackCount;
		coopPartyInfoFromId.stackReleaseMagni = stackReleaseMagni;
		SetPhotonPhaseFromId(id, PhotonPhase.StackEffect_e);
		int num = 0;
		if (partyDataList != null)
		{
			foreach (int key in partyDataList.Keys)
			{
				if (partyDataList[key].stackCount != -1)
				{
					num++;
				}
			}
		}
		if (num >= playerMax)
		{
			if (id == PlayerID || IsWatchMode)
			{
				((ObnerixMainCoop)(object)sceneObjObnerixMain).SetStackData();
			}
		}
		else if (id == PlayerID && !IsWatchMode)
		{
			((ObnerixMainCoop)(object)sceneObjObnerixMain).SetStackData();
		}
	}

	private void SetAutoMoveStage()
	{
		foreach (KeyValuePair<int, CoopPartyInfo> partyData in partyDataList)
		{
			if (partyData.Value == null)
			{
				continue;
			}
			if (!partyData.Value.isConnected && partyData.Value.photonPhase == PhotonPhase.Move_e)
			{
				SetPhotonPhaseFromId(partyData.Key, PhotonPhase.WaitPreemptiveSkillCheck_e);
				battlePUN.SetWaitPreemptiveSkill_CMD(partyData.Key);
			}
		}
	}

	private void SetAutoStackData()
	{
		if (((BattleQuestCoop)(object)battle).state != BattleQuest.Battle.Idle_e)
		{
			return;
		}
		int num = 0;
		foreach (KeyValuePair<int, CoopPartyInfo> partyData in partyDataList)
		{
			if (partyData.Value == null)
			{
				continue;
			}
			if (((BattleQuestCoop)(object)battle).CheckHeroAliveOriginalFromIndex(num))
			{
				if (!partyData.Value.isConnected && partyData.Value.photonPhase == PhotonPhase.Idle_e && aiTimer >= 4f)
				{
					SetPhotonPhaseFromId(partyData.Key, PhotonPhase.WaitStackData_e);
					battlePUN.SetStackData_CMD(partyData.Key, 1, 0f);
				}
			}
			else if ((!partyData.Value.isConnected || partyData.Value.playerStatus == CoopPartyInfo.PlayerStatus.Watch_e) && partyData.Value.photonPhase == PhotonPhase.Idle_e && aiTimer >= 1.6f)
			{
				SetPhotonPhaseFromId(partyData.Key, PhotonPhase.WaitStackData_e);
				battlePUN.SetStackData_CMD(partyData.Key, 0, 0f);
			}
			num++;
		}
	}

	/// <summary>
	/// Resets every stackCount to -1 and waitingCount to 0 for a new round.
	/// </summary>
	private void ClearStackData()
	{
		if (partyDataList == null)
		{
			return;
		}
		foreach (CoopPartyInfo value in partyDataList.Values)
		{
			value.stackCount = -1;
		}
		waitingCount = 0;
	}

	public void SendWaitAttackMode()
	{
		battlePUN.SetWaitAttackMode_CMD(PlayerID);
	}

	/// <summary>
	/// Counts players reaching WaitAttackMode_e. When the count hits playerMax (the third of 3, for
	/// example), it moves everyone to WaitSkillCheck_e and restarts the count. The main screen
	/// learns whether everyone has arrived and whether the sender was this player.
	/// </summary>
	public void SetWaitAttackMode(int id)
	{
		List<BattlePUNObject> serializeObjectListByClassType = pun.getSerializeObjectListByClassType<BattlePUNObject>();
		if (serializeObjectListByClassType != null)
		{
			waitingCount++;
			SetPhotonPhaseFromId(id, PhotonPhase.WaitAttackMode_e);
			bool flag = waitingCount >= playerMax;
			if (flag)
			{
				SetPhotonPhaseAllPlayer(PhotonPhase.WaitSkillCheck_e);
				waitingCount = 0;
			}
			((ObnerixMainCoop)(object)sceneObjObnerixMain).WaitAttackEffectRecieve(flag, id == PlayerID);
		}
	}

	private void SetAutoStackEffect()
	{
		foreach (KeyValuePair<int, CoopPartyInfo> partyData in partyDataList)
		{
			if (partyData.Value == null)
			{
				continue;
			}
			if (!partyData.Value.isConnected && partyData.Value.photonPhase == PhotonPhase.StackEffect_e)
			{
				battlePUN.SetWaitAttackMode_CMD(partyData.Key);
				SetPhotonPhaseFromId(partyData.Key, PhotonPhase.WaitAttackMode_e);
			}
		}
	}

	/// <summary>
	/// This and the following Send methods only forward their arguments to battlePUN. Their paired
	/// methods pass the received data to the battle or main screen unchanged.
	/// </summary>
	public void SendStackDamage(int enemyIndex, ulong damage, ulong preDamage, ulong retAddDmg, int attackerIndex)
	{
		battlePUN.SetStackDamage_CMD(enemyIndex, damage, preDamage, retAddDmg, attackerIndex);
	}

	public void SetStackDamage(int enemyIndex, ulong damage, ulong preDamage, ulong retAddDmg, int attackerIndex)
	{
		((BattleQuestCoop)(object)battle).ExecStackDamageRecieve(enemyIndex, damage, preDamage, retAddDmg, attackerIndex);
	}

	public void SendNextAttack()
	{
		battlePUN.NextAttack_CMD();
	}

	public void NextAttack()
	{
		((BattleQuestCoop)(object)battle).NextAttackRecieve();
		((ObnerixMainCoop)(object)sceneObjObnerixMain).FinishAsyncStackDamage();
	}

	public void SendHeroBattleAttackEnemy(MonsterModelData.AttackDataForCoopList aData)
	{
		battlePUN.SetHeroBattleAttackEnemy_CMD(aData);
	}

	public void SetHeroBattleAttackEnemy(MonsterModelData.AttackDataForCoopList aData)
	{
		((BattleQuestCoop)(object)battle).DoBattleAtackEnemyRecieve(aData);
	}

	/// <summary>
	/// Resets the turn timer and stack data, and the host broadcasts a seed in the range 0 to
	/// 9999999. A player still deciding whether to continue while enemies live has the dialog
	/// reopened without resetting the timer. Everyone then returns to Idle_e.
	/// </summary>
	public void SetTurnEnd()
	{
		aiTimer = 0f;
		ClearStackData();
		if (IsHost)
		{
			battlePUN.SetBattleRandomSeed_CMD(Random.Range(0, 10000000));
		}
		if (((BattleQuestCoop)(object)battle).CheckEnemyAliveOriginal() && IsWaitContinueMode)
		{
			CreateContinueDialog(reset: false);
			if (battle.CheckPartyAliveOriginal())
			{
				((ObnerixMainCoop)(object)sceneObjObnerixMain).BattleTimerPlay();
			}
			else
			{
				((ObnerixMainCoop)(object)sceneObjObnerixMain).BattleTimerPause();
			}
			((ObnerixMainCoop)(object)sceneObjObnerixMain).AsyncPause();
		}
		SetPhotonPhaseAllPlayer(PhotonPhase.Idle_e);
	}

	public void SetRandomSeed(int seed)
	{
		staticRandomSeed = seed;
	}

	public void SendTopOutDamage(ulong damage)
	{
		battlePUN.SetTopOutDamage_CMD(PlayerPosition, damage);
	}

	public void SetTopOutDamage(int index, ulong damage)
	{
		((BattleQuestCoop)(object)battle).DoDamageTopOutRecieve(index, damage);
	}

	public void SendPlayLineComplete()
	{
		battlePUN.SetPlayLineComplete_CMD(PlayerPosition);
	}

	public void SetPlayLineComplete(int index)
	{
		((BattleQuestCoop)(object)battle).DoPlayLineComplete(index);
	}

	public void SendRevival()
	{
		battlePUN.SetRevival_CMD(PlayerPosition);
	}

	public void SetRevival(int index)
	{
		((BattleQuestCoop)(object)battle).RevivalHeroContinueRecieve(index);
		((BattleQuestCoop)(object)battle).SetName(index, BattleQuestCoop.NameType.Revival_e);
		((BattleQuestCoop)(object)battle).SendAsyncHostData();
	}

	/// <summary>
	/// Updates this player's own entry at once, so checks that follow right away (such as
	/// IsWatchModeAllPlayer in CreateContinueDialog) already see the new status. Other players'
	/// entries change only through ChangePlayerMode.
	/// </summary>
	public void SendPlayerModeChange(int id, CoopPartyInfo.PlayerStatus status)
	{
		if (id == PlayerID)
		{
			CoopPartyInfo myPartyInfo = GetMyPartyInfo();
			if (myPartyInfo != null)
			{
				myPartyInfo.playerStatus = status;
			}
		}
		battlePUN.SetBattlePlayerStatus_CMD(id, (int)status);
	}

	/// <summary>
	/// Applies a received status and updates that position's name label and skill balloon. The
	/// battle timer pauses when no one is alive and otherwise plays for a player who is deciding
	/// whether to continue. For the local player, watching while others still play shows the pause
	/// button.
	/// </summary>
	public void ChangePlayerMode(int id, int status)
	{
		CoopPartyInfo coopPartyInfoFromId = GetCoopPartyInfoFromId(id);
		if (coopPartyInfoFromId != null)
		{
			coopPartyInfoFromId.playerStatus = (CoopPartyInfo.PlayerStatus)status;
		}
		int playerPosition = GetPlayerPosition(id);
		switch ((CoopPartyInfo.PlayerStatus)status)
		{
		case CoopPartyInfo.PlayerStatus.WaitContinue_e:
			((BattleQuestCoop)(object)battle).SetName(playerPosition, BattleQuestCoop.NameType.Die_e);
			((BattleQuestCoop)(object)battle).SetSkillBalloonVisible(GetPlayerPosition(id), flg: false);
			((BattleQuestCoop)(object)battle).SendAsyncHostData();
			break;
		case CoopPartyInfo.PlayerStatus.Watch_e:
			((BattleQuestCoop)(object)battle).SetName(playerPosition, BattleQuestCoop.NameType.ImpossibleContinue_e);
			((BattleQuestCoop)(object)battle).ClearSkillBalloon(GetPlayerPosition(id));
			((BattleQuestCoop)(object)battle).SendAsyncHostData();
			break;
		}
		if (IsWatchOrContinueModeAllPlayer)
		{
			((ObnerixMainCoop)(object)sceneObjObnerixMain).BattleTimerPause();
		}
		else if (IsWaitContinueMode)
		{
			((ObnerixMainCoop)(object)sceneObjObnerixMain).BattleTimerPlay();
		}
		if (id == PlayerID)
		{
			if (IsWatchMode && !IsWatchModeAllPlayer)
			{
				((ObnerixMainCoop)(object)sceneObjObnerixMain).PauseButtonSetVisible(flg: true);
				((ObnerixMainCoop)(object)sceneObjObnerixMain).BattleTimerPause();
			}
			else
			{
				((ObnerixMainCoop)(object)sceneObjObnerixMain).SetEnableCoopWatchMode(enable: false);
			}
		}
	}

	public void SendSkillStock(int slot)
	{
		battlePUN.SetSkillStock_CMD(PlayerID, slot);
	}

	public void SetSkillStock(int id, int slot)
	{
		CoopPartyInfo coopPartyInfoFromId = GetCoopPartyInfoFromId(id);
		if (coopPartyInfoFromId != null)
		{
			coopPartyInfoFromId.skillUseSlot = slot;
			((BattleQuestCoop)(object)battle).SetSkillStock(GetPlayerPosition(id), slot);
		}
	}

	public void SendClearSkillStock()
	{
		battlePUN.ClearSkillStock_CMD(PlayerID);
	}

	public void ClearSkillStock(int id)
	{
		CoopPartyInfo coopPartyInfoFromId = GetCoopPartyInfoFromId(id);
		if (coopPartyInfoFromId != null)
		{
			coopPartyInfoFromId.skillUseSlot = -1;
			((BattleQuestCoop)(object)battle).ClearSkillStock(GetPlayerPosition(id));
		}
	}

	public int GetMySkillStock()
	{
		if (GetMyPartyInfo() == null)
		{
			return -1;
		}
		return GetMyPartyInfo().skillUseSlot;
	}

	/// <summary>
	/// Maps party position to stocked slot, using -1 for null entries.
	/// </summary>
	public Dictionary<int, int> GetCoopSkillSlotList()
	{
		if (partyDataList == null)
		{
			return null;
		}
		int num = 0;
		Dictionary<int, int> dictionary = new Dictionary<int, int>();
		foreach (CoopPartyInfo value in partyDataList.Values)
		{
			if (value != null)
			{
				dictionary.Add(num, value.skillUseSlot);
			}
			else
			{
				dictionary.Add(num, -1);
			}
			num++;
		}
		return dictionary;
	}

	public void SendStartCoopHeroSkill(int index, int slot)
	{
		battlePUN.StartCoopHeroSkill_CMD(index, slot);
	}

	/// <summary>
	/// Consumes the stocked slot and moves everyone into SkillHeroEffect_e before the battle plays
	/// the skill.
	/// </summary>
	public void StartCoopHeroSkill(int index, int slot)
	{
		CoopPartyInfo coopPartyInfoFromIndex = GetCoopPartyInfoFromIndex(index);
		if (coopPartyInfoFromIndex != null)
		{
			coopPartyInfoFromIndex.skillUseSlot = -1;
			SetPhotonPhaseAllPlayer(PhotonPhase.SkillHeroEffect_e);
			((BattleQuestCoop)(object)battle).StartCoopHeroSkillReceive(index, slot);
		}
	}

	public void SendStartCoopEnemySkill(int index, int skillId)
	{
		battlePUN.StartCoopEnemySkill_CMD(index, skillId);
	}

	public void StartCoopEnemySkill(int index, int skillId)
	{
		SetPhotonPhaseAllPlayer(PhotonPhase.SkillEnemyEffect_e);
		((BattleQuestCoop)(object)battle).StartCoopEnemySkillReceive(index, skillId);
	}

	public void SendCancelCoopEnemySkill(int index)
	{
		battlePUN.CancelCoopEnemySkill_CMD(index);
	}

	public void CancelCoopEnemySkill(int index)
	{
		((BattleQuestCoop)(object)battle).CancelCoopEnemySkillReceive(index);
	}

	/// <summary>
	/// After reporting, it watches until every connected player reaches SkillAsync_e.
	/// </summary>
	public void SendEndCoopHeroSkillEffect()
	{
		battlePUN.EndCoopHeroSkillEffect_CMD(PlayerID);
		startMonitoring(PhotonPhase.SkillAsync_e, equals: true);
	}

	/// <summary>
	/// Counts reports. When all playerMax have arrived, it ends the effect in the battle and
	/// switches the watch to wait until everyone leaves SkillAsync_e.
	/// </summary>
	public void EndCoopHeroSkillEffect(int id)
	{
		waitingCount++;
		SetPhotonPhaseFromId(id, PhotonPhase.SkillAsync_e);
		bool flag = waitingCount >= playerMax;
		if (flag)
		{
			SetPhotonPhaseAllPlayer(PhotonPhase.SkillAsync_e);
			((BattleQuestCoop)(object)battle).EndCoopHeroSkillEffect();
			waitingCount = 0;
			startMonitoring(PhotonPhase.SkillAsync_e, equals: false);
		}
	}

	public void SendEndCoopEnemySkillEffect()
	{
		battlePUN.EndCoopEnemySkillEffect_CMD(PlayerID);
		startMonitoring(PhotonPhase.SkillAsync_e, equals: true);
	}

	/// <summary>
	/// Same counting as the hero version, ending the enemy skill effect instead.
	/// </summary>
	public void EndCoopEnemySkillEffect(int id)
	{
		waitingCount++;
		SetPhotonPhaseFromId(id, PhotonPhase.SkillAsync_e);
		bool flag = waitingCount >= playerMax;
		if (flag)
		{
			SetPhotonPhaseAllPlayer(PhotonPhase.SkillAsync_e);
			((BattleQuestCoop)(object)battle).EndCoopEnemySkillEffect();
			waitingCount = 0;
			startMonitoring(PhotonPhase.SkillAsync_e, equals: false);
		}
	}

	private void SetAutoSkillEffect()
	{
		foreach (KeyValuePair<int, CoopPartyInfo> partyData in partyDataList)
		{
			CoopPartyInfo value = partyData.Value;
			if (value != null)
			{
				if (!value.isConnected && value.photonPhase == PhotonPhase.SkillHeroEffect_e)
				{
					battlePUN.EndCoopHeroSkillEffect_CMD(partyData.Key);
					SetPhotonPhaseFromId(partyData.Key, PhotonPhase.SkillAsync_e);
				}
				else if (!value.isConnected && value.photonPhase == PhotonPhase.SkillEnemyEffect_e)
				{
					battlePUN.EndCoopEnemySkillEffect_CMD(partyData.Key);
					SetPhotonPhaseFromId(partyData.Key, PhotonPhase.SkillAsync_e);
				}
			}
		}
	}

	public void SendEndCoopHeroSkillAsync()
	{
		battlePUN.EndCoopHeroSkillAsync_CMD();
	}

	/// <summary>
	/// After the hero skill sync, players go back to WaitSkillCheck_e.
	/// </summary>
	public void EndCoopHeroSkillAsync()
	{
		SetPhotonPhaseAllPlayer(PhotonPhase.WaitSkillCheck_e);
		((BattleQuestCoop)(object)battle).EndCoopHeroSkillAsync();
	}

	public void SendEndCoopEnemySkillAsync()
	{
		battlePUN.EndCoopEnemySkillAsync_CMD();
	}

	/// <summary>
	/// After the enemy skill sync, play moves into Battle_e.
	/// </summary>
	public void EndCoopEnemySkillAsync()
	{
		SetPhotonPhaseAllPlayer(PhotonPhase.Battle_e);
		((BattleQuestCoop)(object)battle).EndCoopEnemySkillAsync();
	}

	public void SendEndCoopEnemyNoSkill()
	{
		battlePUN.EndCoopEnemyNoSkill_CMD();
	}

	/// <summary>
	/// Without an enemy skill the round ends and everyone returns to Idle_e.
	/// </summary>
	public void EndCoopEnemyNoSkill()
	{
		((BattleQuestCoop)(object)battle).EndCoopEnemyNoSkill();
		SetPhotonPhaseAllPlayer(PhotonPhase.Idle_e);
	}

	public void SendEndCoopHeroSkill()
	{
		battlePUN.EndCoopHeroSkill_CMD();
	}

	public void EndCoopHeroSkill()
	{
		SetPhotonPhaseAllPlayer(PhotonPhase.Battle_e);
		((BattleQuestCoop)(object)battle).EndCoopHeroSkill();
	}

	public void SendSkillRecoveryHero(ulong recovery, int index)
	{
		battlePUN.SkillRecoveryHero_CMD(recovery, index);
	}

	public void SkillRecoveryHero(ulong recovery, int index)
	{
		((BattleQuestCoop)(object)battle).DoSkillRecoveryHeroRecieve(recovery, index);
	}

	public void SendSkillRecoveryEnemy(ulong recovery, int index)
	{
		battlePUN.SkillRecoveryEnemy_CMD(recovery, index);
	}

	public void SkillRecoveryEnemy(ulong recovery, int index)
	{
		((BattleQuestCoop)(object)battle).DoSkillRecoveryEnemyRecieve(recovery, index);
	}

	public void SendSkillDamageHero(int index, ulong damage, ulong preDamage, bool isMotion)
	{
		battlePUN.SkillDamageHero_CMD(index, damage, preDamage, isMotion);
	}

	public void SkillDamageHero(int index, ulong damage, ulong preDamage, bool isMotion)
	{
		((BattleQuestCoop)(object)battle).DoSkillDamageHeroRecieve(index, damage, preDamage, isMotion);
	}

	public void SendSkillDamageEnemy(int index, ulong damage, ulong preDamage, bool waitFlag, int skillUserIndex = -1)
	{
		battlePUN.SkillDamageEnemy_CMD(index, damage, preDamage, waitFlag, skillUserIndex);
	}

	public void SkillDamageEnemy(int index, ulong damage, ulong preDamage, bool waitFlag, int skillUserIndex)
	{
		((BattleQuestCoop)(object)battle).DoSkillDamageEnemyRecieve(index, damage, preDamage, waitFlag, skillUserIndex);
	}

	public void SendDoDamageEnemyOriginal(int index, ulong damage)
	{
		battlePUN.DamageEnemyOriginal_CMD(index, damage);
	}

	public void DamageEnemyOriginal(int index, ulong damage)
	{
		((BattleQuestCoop)(object)battle).DoDamageEnemyOriginalRecieve(index, damage);
	}

	public void SendSkillDelayRateMax(float delay, int playerIndex, int modelIndex)
	{
		battlePUN.SkillDelayRateMax_CMD(delay, playerIndex, modelIndex);
	}

	public void SkillDelayRateMax(float delay, int playerIndex, int modelIndex)
	{
		((BattleQuestCoop)(object)battle).SkillDelayRateMaxRecieve(delay, playerIndex, modelIndex);
	}

	public void SendSkillDelayConst(float delay, int playerIndex, int modelIndex)
	{
		battlePUN.SkillDelayConst_CMD(delay, playerIndex, modelIndex);
	}

	public void SkillDelayConst(float delay, int playerIndex, int modelIndex)
	{
		((BattleQuestCoop)(object)battle).SkillDelayConstRecieve(delay, playerIndex, modelIndex);
	}

	public void SendChengeStatus(bool isHero, SkillData.Info info, int convertType, bool skipUpdate)
	{
		battlePUN.ChengeStatusBuff_CMD(isHero, info, convertType, skipUpdate);
	}

	public void ChengeStatusBuff(bool isHero, SkillData.Info info, int convertType, bool skipUpdate)
	{
		((BattleQuestCoop)(object)battle).ChangeStatusRecieve(isHero, info, convertType, skipUpdate);
	}

	public void SendPazzleSkill(int attr, SkillData.Info info)
	{
		battlePUN.PazzleSkillNotify_CMD(attr, info);
	}

	public void PazzleSkillNotify(int attr, SkillData.Info info)
	{
		((BattleQuestCoop)(object)battle).PazzleSkillRecieve(attr, info);
	}

	public void SendDeleteCondition(int convertType)
	{
		battlePUN.DeleteCondition_CMD(convertType);
	}

	public void DeleteCondition(int convertType)
	{
		((BattleQuestCoop)(object)battle).DeleteConditionRecieve(convertType);
	}

	public void SendAddAttackDelay(bool result, int index)
	{
		battlePUN.AddAttackDelay_CMD(result, index);
	}

	public void AddAttackDelay(bool result, int index)
	{
		((BattleQuestCoop)(object)battle).DoAttackDelayRecieve(result, index);
	}

	public void SendStartAttackDelay(int index, int delay, bool visible)
	{
		battlePUN.StartAttackDelay_CMD(index, delay, visible);
	}

	public void StartAttackDelay(int index, int delay, bool visible)
	{
		((BattleQuestCoop)(object)battle).StartAttackDelayRecieve(index, delay, visible);
	}

	public void SendSkillNamePopup(string skillName, int popupCount, int skipPopupCount)
	{
		battlePUN.SkillNamePopup_CMD(skillName, popupCount, skipPopupCount);
	}

	public void SkillNamePopup(string skillName, int popupCount, int skipPopupCount)
	{
		((BattleQuestCoop)(object)battle).DoSkillPopupRecieve(skillName, popupCount, skipPopupCount);
	}

	public void SendTextPopup(string message)
	{
		battlePUN.TextPopup_CMD(message);
	}

	public void TextPopup(string message)
	{
		((BattleQuestCoop)(object)battle).TextPopupRecieve(message);
	}

	/// <summary>
	/// Same lookup as getPlayerPosition: it returns the position in id order and 0 for an unknown
	/// id.
	/// </summary>
	public int GetPlayerPosition(int id)
	{
		if (battlePUN != null && partyDataList != null)
		{
			int num = 0;
			foreach (KeyValuePair<int, CoopPartyInfo> partyData in partyDataList)
			{
				if (partyData.Key == id)
				{
					break;
				}
				num++;
			}
			if (num < partyDataList.Count)
			{
				return num;
			}
			return 0;
		}
		return 0;
	}

	/// <summary>
	/// Closes the pause and continue dialogs and hides the pause button before the base retire
	/// runs.
	/// </summary>
	public override void RequestRetire()
	{
		((ObnerixMainCoop)(object)sceneObjObnerixMain).ClosePauseDialog();
		CloseContinueDialog();
		((ObnerixMainCoop)(object)sceneObjObnerixMain).PauseButtonSetVisible(flg: false);
		base.RequestRetire();
	}

	/// <summary>
	/// Returns the positions whose stackCount is above 0. For example, counts {-1, 2, 0} give [1].
	/// </summary>
	public int[] HeroAttackMember()
	{
		List<int> list = new List<int>();
		int num = 0;
		foreach (int key in partyDataList.Keys)
		{
			CoopPartyInfo coopPartyInfo = partyDataList[key];
			if (coopPartyInfo.stackCount > 0)
			{
				list.Add(num);
			}
			num++;
		}
		return list.ToArray();
	}

	public void SendSetAttackTarget(int attackTarget)
	{
		battlePUN.SetAttackTarget_CMD(attackTarget);
	}

	public void SetAttackTarget(int id, int attackTarget)
	{
		CoopPartyInfo coopPartyInfoFromId = GetCoopPartyInfoFromId(id);
		if (coopPartyInfoFromId != null)
		{
			coopPartyInfoFromId.attackTarget = attackTarget;
		}
	}

	/// <summary>
	/// Sends everyone back to Move_e for the next stage with cleared stacks.
	/// </summary>
	protected override void NextStart()
	{
		((ObnerixMainCoop)(object)sceneObjObnerixMain).SetEnableCoopWaiteMode(enable: false);
		SetPhotonPhaseAllPlayer(PhotonPhase.Move_e);
		ClearStackData();
	}

	public void SendHostBattleData(AsyncBattleData hostBattleData)
	{
		battlePUN.AsyncHostBattleData_CMD(hostBattleData);
	}

	/// <summary>
	/// Applies the host's HP snapshot. If that leaves no enemy alive, it ends the stage, or clears
	/// the quest on the last stage, and hides the stack camera and player names.
	/// </summary>
	public void AsyncHostBattleData(AsyncBattleData hostBattleData)
	{
		((BattleQuestCoop)(object)battle).AsyncHostBattleData(hostBattleData);
		if (!((BattleQuestCoop)(object)battle).CheckEnemyAliveOriginal())
		{
			((ObnerixMainCoop)(object)sceneObjObnerixMain).AsyncPause();
			battle.SetEnemyDieMode();
			if (questParam.StageNum == stageCount + 1)
			{
				entryMonsterLibraly();
				battle.SendSignal(Signal.QuestClear_e);
			}
			((ObnerixMainCoop)(object)sceneObjObnerixMain).StopStackCamera();
			((ObnerixMainCoop)(object)sceneObjObnerixMain).HidePlayerName();
		}
	}

	/// <summary>
	/// Button 0 gives up, with the outcome depending on turn. Button 1 opens the purchase scene
	/// only while this player's phase is Idle_e.
	/// </summary>
	protected void ContinueOnClick(DialogBoxBase instance, string key, int buttonIdx)
	{
		if (buttonIdx == 0)
		{
			switch (turn)
			{
			case Turn.HeroDie_e:
				sceneDialogBoxRetireGameOver();
				break;
			case Turn.Quest_Clear_End_e:
				sceneSetFadeOut(1f);
				turn = Turn.FadeOutClear_e;
				break;
			case Turn.EscapeEnemy_e:
				sceneSetFadeOut(1f);
				turn = Turn.FadeOutGameOver_e;
				break;
			default:
				sceneSetFadeOut(1f);
				turn = Turn.FadeOutGameOver_e;
				break;
			}
		}
		else if (buttonIdx == 1 && IsIdle)
		{
			entryContinueScene();
		}
	}

	/// <summary>
	/// Starts the next stage only after both the camera and the model animations have finished.
	/// </summary>
	protected override void WaitNextStart()
	{
		if (battle.IsCameraAnimEnd() && battle.IsModelsAnimEnd())
		{
			DoNextStart();
		}
	}

	/// <summary>
	/// Shows the skill balloons again before the base next-start runs.
	/// </summary>
	public override void DoNextStart()
	{
		((BattleQuestCoop)(object)battle).SetSkillBalloonVisible(flg: true);
		base.DoNextStart();
	}

	public override void DoQuestEnd()
	{
		base.DoQuestEnd();
		((BattleQuestCoop)(object)battle).setQuestEndHeroHPPosition();
		setQuestEndEmoticonPosition();
	}

	/// <summary>
	/// On losing an online session, it rebuilds an offline room as StartScene does. It keeps the
	/// old player id, so partyDataList keys still find this player's entry, and then re-links the
	/// new object to this scene.
	/// </summary>
	public void OnDisconnectedFromPhoton()
	{
		if (!PhotonNetwork.offlineMode && null != battlePUN)
		{
			int playerID = battlePUN.PlayerID;
			pun.destoryAll();
			PhotonNetwork.offlineMode = true;
			PhotonNetwork.CreateRoom(null);
			pun.instantiate<MatchingPUNObject>();
			battlePUN = pun.instantiateWithComponent<BattlePUNObject>();
			battlePUN.setPlayerID(playerID);
			battlePUN.ModeObnerixQuest = this;
			((BattleQuestCoop)(object)battle).OnDisconnected();
		}
	}

	/// <summary>
	/// Reacts only when this client has become the new master.
	/// </summary>
	public void OnMasterClientSwitched(PhotonPlayer newMasterClient)
	{
		if (newMasterClient.ID == PhotonNetwork.player.ID)
		{
			((BattleQuestCoop)(object)battle).OnDisconnected();
		}
	}

	/// <summary>
	/// Maps the sender's id to a party position; an unknown id falls back to position 0.
	/// </summary>
	public void setEmoticon(int playerId, string message, int frameType, uint size)
	{
		if (emoticonList != null)
		{
			EmoticonBalloon value = null;
			int num = getPlayerPosition(playerId);
			if (emoticonList.TryGetValue(num, out value))
			{
				value.fadeIn(message, frameType, size);
			}
		}
	}

	public void SendEmoticon(string message, int frameType, uint size)
	{
		battlePUN.SendEmoticon_CMD(message, frameType, size);
	}

	public void EmoticonPause()
	{
		if (emoticonList != null)
		{
			foreach (EmoticonBalloon value in emoticonList.Values)
			{
				value.pause();
			}
		}
	}

	public void EmoticonRestart()
	{
		if (emoticonList != null)
		{
			foreach (EmoticonBalloon value in emoticonList.Values)
			{
				value.restart();
			}
		}
	}

	public void EmoticonReset(bool isPause)
	{
		if (emoticonList != null)
		{
			foreach (EmoticonBalloon value in emoticonList.Values)
			{
				value.reset(isPause);
			}
		}
	}

	/// <summary>
	/// Moves the balloons above the heroes for the quest end screen, 130 units up for even indexes
	/// and 80 for odd ones. Index 0 is left-pivoted when there are at least 3 heroes and index 3 is
	/// right-pivoted; the rest stay centred.
	/// </summary>
	public void setQuestEndEmoticonPosition()
	{
		if (emoticonList == null)
		{
			return;
		}
		MonsterModel[] heroModel = battle.HeroModel;
		for (int i = 0; i < heroModel.Length; i++)
		{
			EmoticonBalloon value = null;
			if (!emoticonList.TryGetValue(i, out value))
			{
				continue;
			}
			Vector3 heroPosBy2D = ((BattleQuestCoop)(object)battle).getHeroPosBy2D(i);
			if (i % 2 == 0)
			{
				heroPosBy2D.y += 130f;
			}
			else
			{
				heroPosBy2D.y += 80f;
			}
			heroPosBy2D.z = 0f;
			value.transform.localPosition = heroPosBy2D;
			value.setFrameArrow(EmoticonBalloon.FrameArrow.Bottom_e);
			if (heroModel.Length >= 3 && i == 0)
			{
				value.setFramePivot(EmoticonBalloon.FramePivot.Left_e);
			}
			else if (i + 1 == 4)
			{
				value.setFramePivot(EmoticonBalloon.FramePivot.Right_e);
			}
			else
			{
				value.setFramePivot(EmoticonBalloon.FramePivot.Center_e);
			}
			SceneBase._screen.setMultiAspectChildTop(value.gameObject);
		}
		((ObnerixMainCoop)(object)sceneObjObnerixMain).EmoticonReset(isPause: false);
	}

	protected override void QuestStartFinishedEvent()
	{
		createEmoticonList();
	}

	/// <summary>
	/// Counts the watch down. On expiry in an online session, it lists connected players who failed
	/// the condition: in equals mode, those not in the phase; otherwise, those still in it. For
	/// example, while waiting for SkillAsync_e, a player still in SkillHeroEffect_e is listed. The
	/// host then closes each listed remote player's connection, while a client disconnects itself
	/// on every expiry.
	/// </summary>
	private void monitoringUpdate()
	{
		if (0f >= monitoringTimer)
		{
			return;
		}
		monitoringTimer -= Time.deltaTime;
		if (0f < monitoringTimer)
		{
			return;
		}
		monitoringTimer = 0f;
		if (null == pun || PhotonNetwork.offlineMode)
		{
			return;
		}
		List<int> list = new List<int>();
		foreach (KeyValuePair<int, CoopPartyInfo> partyData in partyDataList)
		{
			if (partyData.Value == null || !partyData.Value.isConnected || (isMonitoringEquals && partyData.Value.photonPhase == monitoringPhotonPhase) || (!isMonitoringEquals && partyData.Value.photonPhase != monitoringPhotonPhase))
			{
				continue;
			}
			list.Add(partyData.Key);
		}
		// During party setup, battle objects with no entry also count as laggards, and the
		// init-error flag lets setup stop waiting.
		if (monitoringPhotonPhase == PhotonPhase.WaitPartyInfo_e)
		{
			List<BattlePUNObject> serializeObjectListByClassType = pun.getSerializeObjectListByClassType<BattlePUNObject>();
			foreach (BattlePUNObject item in serializeObjectListByClassType)
			{
				if (!partyDataList.ContainsKey(item.PlayerID))
				{
					list.Add(item.PlayerID);
				}
			}
			isMonitoringInitError = true;
		}
		// The local player is never dropped by its own check.
		list.Remove(pun.NetUniqueID);
		if (pun.IsHost)
		{
			foreach (int item2 in list)
			{
				BattlePUNObject serializeObjectByClassTypeWithPlayerID = pun.getSerializeObjectByClassTypeWithPlayerID<BattlePUNObject>(item2);
				if (!(null == serializeObjectByClassTypeWithPlayerID) && !serializeObjectByClassTypeWithPlayerID.isMine)
				{
					serializeObjectByClassTypeWithPlayerID.closeConnection_CMD();
					serializeObjectByClassTypeWithPlayerID.destroyNotification_CMD();
				}
			}
		}
		else
		{
			pun.Disconnect(DisconnectCause.DisconnectByKick);
		}
	}

	/// <summary>
	/// Replaces any running watch, logging a warning. It sets the timer to the base time plus
	/// addTimer, then checks at once in case the condition already holds.
	/// </summary>
	private void startMonitoring(PhotonPhase photonPhase, bool equals, float addTimer = 0f)
	{
		if (0f < monitoringTimer)
		{
			Debug.LogWarning("startMonitoring Started[old: " + monitoringPhotonPhase.ToString() + "] [new: " + photonPhase.ToString() + "]");
		}
		monitoringPhotonPhase = photonPhase;
		isMonitoringEquals = equals;
		float num = getInitMonitoringTimer();
		monitoringTimer = num + addTimer;
		checkEndMonitoring();
	}

	/// <summary>
	/// A client gets 10 seconds and the host 5, unless a bonus parameter supplies the value for
	/// that role.
	/// </summary>
	private float getInitMonitoringTimer()
	{
		float result = 10f;
		BonusParamData.Info bonusParamDataMaxFParam = BonusParamData.GetBonusParamDataMaxFParam1(BonusParamData.BonusType.MonitoringTimerClient_e);
		if (bonusParamDataMaxFParam != null)
		{
			result = bonusParamDataMaxFParam.fParam1;
		}
		if (null != pun && pun.IsHost)
		{
			result = 5f;
			bonusParamDataMaxFParam = BonusParamData.GetBonusParamDataMaxFParam1(BonusParamData.BonusType.MonitoringTimerHost_e);
			if (bonusParamDataMaxFParam != null)
			{
				result = bonusParamDataMaxFParam.fParam1;
			}
		}
		return result;
	}

	private void endMonitoring()
	{
		monitoringTimer = 0f;
	}

	/// <summary>
	/// Stops the watch once every connected player meets the condition; disconnected and null
	/// entries are ignored. During party setup, it first requires every battle object to have an
	/// entry. When a client's Move_e watch ends, a new watch starts at once and runs until everyone
	/// has left WaitPreemptiveSkillCheck_e.
	/// </summary>
	private void checkEndMonitoring()
	{
		if (0f >= monitoringTimer || null == pun)
		{
			return;
		}
		if (monitoringPhotonPhase == PhotonPhase.WaitPartyInfo_e)
		{
			List<BattlePUNObject> serializeObjectListByClassType = pun.getSerializeObjectListByClassType<BattlePUNObject>();
			if (serializeObjectListByClassType.Count > partyDataList.Count)
			{
				return;
			}
		}
		foreach (KeyValuePair<int, CoopPartyInfo> partyData in partyDataList)
		{
			if (partyData.Value == null || !partyData.Value.isConnected)
			{
				continue;
			}
			if (isMonitoringEquals)
			{
				if (partyData.Value.photonPhase != monitoringPhotonPhase)
				{
					return;
				}
			}
			else if (partyData.Value.photonPhase == monitoringPhotonPhase)
			{
				return;
			}
		}
		monitoringTimer = 0f;
		if (!pun.IsHost && monitoringPhotonPhase == PhotonPhase.Move_e)
		{
			startMonitoring(PhotonPhase.WaitPreemptiveSkillCheck_e, equals: false);
		}
	}

	/// <summary>
	/// Starts a watch only when none is running: it waits for every player to reach
	/// WaitAttackMode_e, with 5 extra seconds.
	/// </summary>
	public void timeupProcessEvent()
	{
		if (0f >= monitoringTimer)
		{
			startMonitoring(PhotonPhase.WaitAttackMode_e, equals: true, 5f);
		}
	}
}
