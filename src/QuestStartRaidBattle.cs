/*
 * Starts a raid battle: startProcess calls startBattleRequest at once. apiSetParam sends the raid
 * id, the boss id, the event stamina to use, a new request GUID and an optional helper. A
 * successful reply is stored as result.battleInfo and the scene exits with success, while
 * NetworkErrorHandler code 3 exits with api_maintenance.
 */
using System;
using System.Runtime.Serialization;
using ObneRix;

public class QuestStartRaidBattle : StartBattleBase
{
    public class Param
    {
        public string raidId;
        public ulong raidBossRealId;
        public uint eventStamina;
        public HelperData.Info helper;
    }

    
    [System.Serializable]
    public class StartRaidBattle : ObneRix.DataStream.ServerData.UserDataBase
    {
        public int battleId;
        public uint nowStamina;
        public uint maxStamina;
        public int stageNum;
        public QuestMonsterData.StageRaid[] stageList;
        public int useStamina;
        public int stamina;

        public StartRaidBattle()
            : base()
        {
        }

        public StartRaidBattle(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    #region override methods

    protected override string startBattleApiName
    {
        get { return "StartRaidBattle"; }
    }

    protected override void startProcess()
    {
        startBattleRequest();
    }

    protected override void apiSetParam(PacketBase packet)
    {
        Param param = this.getIO<Param>();

        // The boss id is stored in UserData before the request is sent.
        UserData.raidBossId = param.raidBossRealId;

        // A new GUID is created on every apiSetParam call, unlike the PvP flow, which keeps one
        // for the whole scene.
        Guid guid = Guid.NewGuid();

        packet.SetParam("raid_id", param.raidId);
        packet.SetParam("raid_boss_real_id", param.raidBossRealId);
        // Stamina and boss id are passed as their numeric types.
        packet.SetParam("use_event_stamina", param.eventStamina);
        packet.SetParam("request_id", guid.ToString());

        if (param.helper != null)
        {
            packet.SetParam("helper_gameuser_id", param.helper.gameuserId);
            if (param.helper.leader != null) MonsterLibraryDiscoveryFlagLocal.SetFlag(param.helper.leader.monsterId);
        }
    }

    protected override bool startBattleHandler(PacketBase.Result resultCode, ServerAccess.Result serverResult)
    {
        bool ret = false;

        switch (resultCode)
        {
            // Deck-related rejections return false with no extra handling here.
            case PacketBase.Result.limited_max_monster_e:
            case PacketBase.Result.need_deck_cost_e:
            case PacketBase.Result.main_slot_equipment_e:
            case PacketBase.Result.sub_slot_monster_e:
            {
                break;
            }

            case PacketBase.Result.success_e:
                ret = true;
                StartRaidBattle startBattle = this.jsonDecode<StartRaidBattle>(serverResult.result_data);
                // DATA不正チェック
                startBattle = startBattle.ConvertDeflate<StartRaidBattle>(serverResult.session_key);

                // A null ConvertDeflate result is handled again as invalid_state_e, which falls to
                // default, while success_e still returns true.
                if (startBattle == null)
                {
                    this.startBattleHandler(PacketBase.Result.invalid_state_e, serverResult);
                    break;
                }

                this.result.battleInfo = startBattle;
                this.exitStartBattle(StartBattleBase.Result.Code.success_e);
                break;

            default:
                break;
        }

        return ret;
    }

    protected override bool endSubSceneHandler(SceneBase endScene, SceneBase.EndResult result)
    {
        var t = endScene.GetType();
        int code = result.EndCode;
        bool ret = false;

        if (t == typeof(NetworkErrorHandler) && code == 3)
        {
            this.exitStartBattle(StartBattleBase.Result.Code.api_maintenance);
            ret = true;
        }

        return ret;
    }

    #endregion // override methods
}
