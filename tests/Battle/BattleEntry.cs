// Test scene: does what QuestTop does to start a story quest battle (the data it needs, StartBattle, then the battle scene).
using ObneRix;
using QuestElem;

namespace Tests.Battle
{
	/// <summary>
	/// Each sub-scene it starts reports back to EndSubSceneNotify, which picks the next step by the
	/// type of the scene that ended. The steps therefore run strictly in order: master data, player
	/// data, the quest's mission list, QuestStartBattle, then the battle itself.
	/// </summary>
	public class BattleEntry : SceneBase
	{
		public const string QuestId = "Q0001";
		/// <summary>
		/// Both MissionData calls look this up together with QuestId, so it has to name a mission
		/// of that quest.
		/// </summary>
		public const string MissionId = "Q0001_M01";

		protected override void AwakeScene()
		{
			GetMasterData.SceneParam param = new GetMasterData.SceneParam();
			param.nextScene = GetMasterData.NEXT_NONE;
			entrySubScene<GetMasterData>(param);
		}

		protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
		{
			if (endScene is GetMasterData)
			{
				// the player's data, as ModeQuest and QuestTop fetch it
				GetUserData.Param param = new GetUserData.Param();
				param.AddRequest(GetUserData.Request.UserData_e);
				param.AddRequest(GetUserData.Request.UserMonsterData_e);
				param.AddRequest(GetUserData.Request.UserQuestData_e);
				entrySubScene<GetUserData>(param);
			}
			else if (endScene is GetUserData)
			{
				// the quest's missions, as the mission list fetches them
				PacketBase packet = gameObject.AddComponent<PacketBase>();
				// This is set before post is called. On the response it first stores the missions
				// under QuestId, because MissionData.getMissionInfo, both here and in StartBattle,
				// reads them back from there.
				packet.Delegate = (code, data) =>
				{
					MissionData.setData(QuestId, packet.Server.JsonDecode<MissionData.Data>(data));
					QuestStartBattle.Param start = new QuestStartBattle.Param();
					start.selQuest = QuestData.getQuestInfo(QuestId);
					start.selMission = MissionData.getMissionInfo(QuestId, MissionId);
					entrySubScene<QuestStartBattle>(start);
				};
				packet.DelegateResult = null;
				packet.InitPacket();
				packet.SetParam("version", string.Empty);
				packet.SetParam("quest_id", QuestId);
				packet.post("GetMissionList", false, false, null, false);
			}
			else if (endScene is QuestStartBattle && 0 == result.EndCode)
			{
				StartBattle(((StartBattleBase.Result)result).battleInfo as QuestStartBattle.StartBattle);
			}
		}

		// QuestTop's start of a normal battle (no helper, no event)
		private void StartBattle(QuestStartBattle.StartBattle startBattle)
		{
			UserData.BattleId = startBattle.battleId;
			QuestMonsterData questMonsData = new QuestMonsterData();
			questMonsData.initData(startBattle.stageList);
			QuestParam questParam = new QuestParam();
			questParam.initParam(startBattle.battleId, (QuestCategory)QuestData.getCategory(QuestId), QuestData.getQuestInfo(QuestId),
				MissionData.getMissionInfo(QuestId, MissionId), null, questMonsData, startBattle.continuePoint,
				UserMonsterData.GetMonsters(UserData.GetDeck(-1)), startBattle.continueLimitNum, false);
			BattleInfo.CreateTmpData(BattleInfo.BattleType.normal_e, UserData.GetStatus(), questParam);
			BattleInfo.Save();
			NetworkErrorHandler.isBattle = true;
			SceneBase._config.DropTimer = 600;
			ModeObnerixQuest.SceneParam obnerixParam = new ModeObnerixQuest.SceneParam();
			obnerixParam.param = BattleInfo.Param;
			sceneChange("ModeObnerixQuest", true, obnerixParam);
			SystemData.clearStartBattleInfo(false);
		}
	}
}
