/*
 * Runs the battle-start flow for normal quests on top of StartBattleBase. When a quest is selected
 * and param.battleId is 0, startProcess first opens GetQuestScenario and then sends the
 * StartBattle request. Otherwise it asks the server for current battle data, which either resumes
 * a running battle or restores ids for a new start request. The request parameters come from
 * questId, missionId and helper, which are set in setupProcess or taken from the server reply.
 * endSubSceneHandler turns the outcomes of QuestEndBattle, NetworkErrorHandler and
 * GetQuestScenario into retries or exit codes.
 */
using UnityEngine;
using System.Runtime.Serialization;
using ObneRix;

public class QuestStartBattle : StartBattleBase
{
    #region public members

    #region define

    public const string apiName = "StartBattle";
    public const string apiNameGetBattleData = "GetBattleData";

    #endregion // define

    /// <summary>
    /// Input read through getIO: selMission supplies the ids and helper, while selQuest and
    /// battleId decide whether the scenario step runs.
    /// </summary>
    public class Param
    {
        public QuestData.Info selQuest;
        public MissionData.Info selMission;
        public HelperData.Info helper;
        public int dropTime;
        public int battleId;
    }
    [System.Serializable]
    public class StartBattle: ObneRix.DataStream.ServerData.UserDataBase
    {
        public int battleId;
        public string questId;
        public string missionId;
        public uint nowStamina;
        public uint maxStamina;
        public int continuePoint;
        public DateTime lastUpdateStaminaDate;
        public int stageNum;
        public QuestMonsterData.Info[] stageList;
        public int continueLimitNum;

        public StartBattle()
            : base()
        {
        }

        public StartBattle(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
           
        }
    }
    #endregion // public members
    

    #region private members

    private string questId = string.Empty;
    private string missionId = string.Empty;
    private HelperData.Info helper = null;
    private PacketBase packet = null;
    
    #endregion // private members
    

    #region override methods

    protected override string startBattleApiName
    {
        get { return apiName; }
    }

    protected override bool isCheckDummyMission
    {
        get { return true; }
    }

    /// <summary>
    /// A quest that cannot be found is checked. The per-quest force flags decide next, with
    /// force-check tested before force-no-check. Otherwise every category except Special_e is
    /// checked.
    /// </summary>
    protected override bool isCheckMonsterOver
    {
        get
        {
            QuestData.Info i = QuestData.getQuestInfo(questId);
            if (i == null) return true;

            if (i.isForceCheckMonsterOver()) return true;
            if (i.isForceNoCheckMonsterOver()) return false;

            return !((int)QuestCategory.Special_e == i.category);
        }
    }

    /// <summary>
    /// Without a selected mission the ids stay empty and helper stays null; getBattleDataDelegate
    /// can fill them later from the server.
    /// </summary>
    protected override void setupProcess()
    {
        QuestStartBattle.Param param = this.getIO<QuestStartBattle.Param>();

        if (param.selMission != null)
        {
            this.questId = param.selMission.questId;
            this.missionId = param.selMission.missionId;
            this.helper = param.helper;
        }
    }

    protected override void startProcess()
    {
        QuestStartBattle.Param param = this.getIO<QuestStartBattle.Param>();
        
        // A selected quest with battleId 0 is a new start, so the scenario is fetched first, and
        // its end code leads to startBattleRequest in endSubSceneHandler.
        if (param != null && param.selQuest != null && param.battleId == 0)
        {
            this.entrySubScene<GetQuestScenario>(new GetQuestScenario.GetParam(param.selQuest.questId, true));
        }
        else
        {
            this.getBattleDataRequest();
        }
    }

    protected override bool endSubSceneHandler(SceneBase endScene, SceneBase.EndResult er)
    {
        var type = endScene.GetType();
        var retCode = er.EndCode;
        bool ret = false;

        // After the recovery EndBattle finishes, the whole scene starts again.
        if (type == typeof(QuestEndBattle))
        {
            Debug.Log("-------- end battle recovery --------");
            this.StartScene();
            ret = true;
        }
        else if(type == typeof(NetworkErrorHandler))
        {
            // Codes -1 and 3 clear the stored start info and exit with an error. Code 1 retries
            // GetBattleData. Code 2 clears the info and exits with update_user_data_e. Any other
            // code is reported as handled with no action.
            if (retCode == -1 || retCode == 3)
            {
                SystemData.clearStartBattleInfo(false);
                this.exitStartBattle(StartBattleBase.Result.Code.error_e);
            }
            else if (retCode == 1)
            {
                this.getBattleDataRequest();
            }
            else if (retCode == 2)
            {
                SystemData.clearStartBattleInfo(false);
                this.exitStartBattle(StartBattleBase.Result.Code.update_user_data_e);
            }
            ret = true;
        }
        else if (type == typeof(GetQuestScenario))
        {
            // Codes 0 and 1 both continue to the start request and -1 exits with an error; other
            // codes are reported as handled with no action.
            switch(retCode)
            {
                case 0:
                case 1:
                    this.startBattleRequest();
                    break;
                case -1:
                    this.exitStartBattle(StartBattleBase.Result.Code.error_e);
                    break;
            }
            ret = true;
        }

        return ret;
    }

    /// <summary>
    /// Only the first call sets _noStartBattleResponse, flags coop quests, writes the state back
    /// and returns false; while that flag stays set, later calls return true.
    /// </summary>
    protected override bool requestPreprocess()
    {
        var state = SystemData.State;

        if (!state._noStartBattleResponse)
        {
            state._noStartBattleResponse = true;

            QuestStartBattle.Param param = this.getIO<QuestStartBattle.Param>();
            if (param != null && param.selQuest != null && param.selQuest.isCoop())
            {
                state._isCoopQuest = true;
            }

            SystemData.State = state;

            return false;
        }

        return true;
    }


    protected override void apiSetParam(PacketBase packet)
    {
        // Without a selected mission or a server reply, the ids go out as empty strings.
        packet.SetParam("quest_id", questId);
        packet.SetParam("mission_id", missionId);
        if (helper != null)
        {
            packet.SetParam("helper_gameuser_id", helper.gameuserId);
            // Choosing a helper also marks that helper's leader monster in the local discovery
            // flags.
            if (helper.leader != null) MonsterLibraryDiscoveryFlagLocal.SetFlag(helper.leader.monsterId);
        }
    }

    private void getBattleDataRequest()
    {
        this.sceneEnterServerAccess();

        // The PacketBase component is added once and reused by later retries.
        if (null == this.packet) this.packet = this.gameObject.AddComponent<PacketBase>();

        // The delegate is assigned before posting so that the reply reaches getBattleDataDelegate.
        this.packet.DelegateResult = this.getBattleDataDelegate;
        this.packet.InitPacket();
        this.packet.post(apiNameGetBattleData, false, false);
    }


    /// <summary>
    /// On success the decoded payload passes through ConvertDeflate with the session key. A null
    /// result is handled as invalid_state_e, although success_e still returns true. Valid data is
    /// stored and followed by a user data request.
    /// </summary>
    protected override bool startBattleHandler(PacketBase.Result resultCode, ServerAccess.Result serverResult)
    {
        bool ret = false;

        switch (resultCode)
        {
            case PacketBase.Result.success_e:
                ret = true;
                StartBattle startBattle = this.jsonDecode<QuestStartBattle.StartBattle>(serverResult.result_data);
                // DATA不正チェック
                startBattle =  startBattle.ConvertDeflate<QuestStartBattle.StartBattle>(serverResult.session_key);

                if(startBattle == null)
                {
                    this.startBattleHandler(PacketBase.Result.invalid_state_e, serverResult);
                    break;
                }

                this.result.battleInfo = startBattle;
                this.getUserDataRequest();
                break;
            case PacketBase.Result.invalid_helper_e:
                // If the server rejects the start but the user is still marked as being in a
                // battle, QuestEndBattle closes that battle, and its end restarts this scene.
                if (UserData.info.battleId != 0)
                {
                    Debug.Log("--------- EndBattle ----------");
                    this.entrySubScene<QuestEndBattle>(new QuestEndBattle.Param());
                    ret = true;
                }
                break;
            case PacketBase.Result.invalid_state_e:
                // バトル開始できないので、とりあえずEndBattleを呼んでみる

                if (UserData.info.battleId != 0)
                {
                    Debug.Log("--------- EndBattle ----------");
                    this.entrySubScene<QuestEndBattle>(new QuestEndBattle.Param());
                    ret = true;
                }
                break;
            default:
                // ローテに入っている可能性のあるものを止める
                SingletonGO<PUNManager>.GetInstance().Cleanup();
                break;
        }
        return ret;
    }


    /// <summary>
    /// Leaves server-access mode first. On success it decodes the reply the same way
    /// startBattleHandler does. A user still in a battle exits straight to success with that data.
    /// Otherwise the ids from the reply and the helper saved in SystemData.State feed a new
    /// startBattleRequest. Failures, including a null decode rerouted as invalid_state_e, open
    /// NetworkErrorHandler with the packet.
    /// </summary>
    private void getBattleDataDelegate(PacketBase.Result resultCode, ServerAccess.Result serverResult)
    {
        this.sceneExitServerAccess();

        switch (resultCode)
        {
            case PacketBase.Result.success_e:

                // バトル状態なら、バトルへ移行
                if (UserData.info.battleId != 0)
                {
                    var startBattle = packet.Server.JsonDecode<QuestStartBattle.StartBattle>(serverResult.result_data);
                    
                    // DATA不正チェック
                    startBattle = startBattle.ConvertDeflate<QuestStartBattle.StartBattle>(serverResult.session_key);

                    if (startBattle == null)
                    {
                        this.getBattleDataDelegate(PacketBase.Result.invalid_state_e, serverResult);
                        return;
                    }

                    this.result.battleInfo = startBattle;
                    this.exitStartBattle(StartBattleBase.Result.Code.success_e);
                }
                else // in_quest
                {
                    var startBattle = packet.Server.JsonDecode<QuestStartBattle.StartBattle>(serverResult.result_data);

                    // DATA不正チェック
                    startBattle = startBattle.ConvertDeflate<QuestStartBattle.StartBattle>(serverResult.session_key);

                    if (startBattle == null)
                    {
                        this.getBattleDataDelegate(PacketBase.Result.invalid_state_e, serverResult);
                        break;
                    }

                    this.questId = startBattle.questId;
                    this.missionId = startBattle.missionId;

                    SystemData.StateInfo state = SystemData.State;
                    this.helper = state._noStartBattleHelper;

                    this.startBattleRequest();
                }
                break;
            default:
                this.entrySubScene<NetworkErrorHandler>(packet);
                break;
        }
    }

    #endregion // override methods
}
