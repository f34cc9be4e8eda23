/*
 * Starts a player-versus-player battle. startProcess fixes a request GUID, reusing param.requestId
 * when one is given, and then calls startBattleRequest. apiSetParam sends the arena, the opponent
 * and that GUID, and records the same three values in SystemData. Listed rejections clear the
 * recorded values, and a missing opponent or arena exits with its own code. Success builds a
 * single stage from the opponent's deck before exiting, and NetworkErrorHandler code 3 exits with
 * api_maintenance.
 */
using System;
using System.Runtime.Serialization;
using ObneRix;
using static ObneRix.Event.PvP;

public class QuestStartPvPBattle : StartBattleBase
{
    public class Param
    {
        public string arenaId;
        public string opponentId;
        public string requestId;
    }

    [System.Serializable]
    public class StartPvPBattle : ObneRix.DataStream.ServerData.UserDataBase
    {
        public int battleId;
        public OpponentInfo opponentData;
        public PvPArenaInfo arenaInfo;
        public uint nowStamina;
        public uint maxStamina;
        public int continuePoint;
        public ObneRix.DateTime lastUpdateStaminaDate;
        public int retireBp;
        public int stageNum;
        public QuestMonsterData.Info[] stageList;

        public StartPvPBattle()
            : base()
        {
        }

        public StartPvPBattle(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    #region private member
    /// <summary>
    /// Set once in startProcess, so every apiSetParam call sends the same value.
    /// </summary>
    System.Guid guidValue = Guid.Empty;
    #endregion

    #region override methods

    protected override string startBattleApiName
    {
        get { return "StartPvPBattle"; }
    }

    protected override void startProcess()
    {
        Param param = this.getIO<Param>();

        // new Guid throws when requestId is not a valid GUID string.
        guidValue = string.IsNullOrEmpty(param.requestId) ? Guid.NewGuid() : new Guid(param.requestId);

        startBattleRequest();
    }

    protected override void apiSetParam(PacketBase packet)
    {
        Param param = this.getIO<Param>();
        string requestIdStr = guidValue.ToString();

        packet.SetParam("arena_id", param.arenaId);
        packet.SetParam("opponent_id", param.opponentId);
        packet.SetParam("request_id", requestIdStr);

        // Recorded before the request is sent, and reset to nulls by the rejection codes in
        // startBattleHandler.
        SystemData.setPvPRequestInfo(requestIdStr, param.arenaId, param.opponentId);
    }

    protected override bool startBattleHandler(PacketBase.Result resultCode, ServerAccess.Result serverResult)
    {
        bool ret = false;

        switch (resultCode)
        {
            // These rejections clear the recorded request info but still return false.
            case PacketBase.Result.limited_max_monster_e:
            case PacketBase.Result.need_deck_cost_e:
            case PacketBase.Result.main_slot_equipment_e:
            case PacketBase.Result.sub_slot_monster_e:
            case PacketBase.Result.need_stamina_e:
            case PacketBase.Result.invalid_param_e:
            case PacketBase.Result.no_event_e:
            case PacketBase.Result.end_matching_e:
            {
                SystemData.setPvPRequestInfo(null, null, null);
                break;
            }
            
            case PacketBase.Result.opponent_not_found_e:
            {
                this.exitStartBattle(StartBattleBase.Result.Code.opponent_not_found_e);
                SystemData.setPvPRequestInfo(null, null, null);
                ret = true;
                break;
            }
            case PacketBase.Result.arena_info_not_found_e:
            {
                this.exitStartBattle(StartBattleBase.Result.Code.arena_info_not_found_e);
                SystemData.setPvPRequestInfo(null, null, null);
                ret = true;
                break;       
            }

            case PacketBase.Result.success_e:
                ret = true;
                // A null ConvertDeflate result is handled again as invalid_state_e, which falls to
                // default, while success_e still returns true.
                StartPvPBattle startBattle = this.jsonDecode<StartPvPBattle>(serverResult.result_data);

                // DATA不正チェック
                startBattle = startBattle.ConvertDeflate<StartPvPBattle>(serverResult.session_key);

                if (startBattle == null)
                {
                    this.startBattleHandler(PacketBase.Result.invalid_state_e, serverResult);
                    break;
                }

                makeStageList(startBattle);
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

    /// <summary>
    /// Builds exactly one StagePvP whose background is arenaInfo.bgId, or "bg_001" when that is
    /// missing or empty. Without opponent data the stage keeps only its background, and stageNum
    /// becomes 1.
    /// </summary>
    private void makeStageList(StartPvPBattle spb)
    {
        QuestMonsterData.Info[] stageList = new QuestMonsterData.Info[1];

        PvPArenaInfo  arenaInfo = spb.arenaInfo;
        string bg = (arenaInfo != null && !string.IsNullOrEmpty(arenaInfo.bgId)) ? arenaInfo.bgId : "bg_001";

        for (int i = 0, max = stageList.Length; i < max; i++)
        {
            QuestMonsterData.StagePvP info = new QuestMonsterData.StagePvP();
            info.bgId = bg;

            OpponentInfo oi = spb.opponentData;
            if (oi != null)
            {
                info.stackAvgTime = oi.stackAvgTime;
                info.stackAvgLine = oi.stackAvgLine;
                // Deck slots 0 to 3 become monsters and slots 4 to 7 become equipment; monsterNum
                // is the array length, 4, including empty slots.
                info.monsterList = createMonsterList(oi, 0, 4);
                info.equipList = createMonsterList(oi, 4, 4);
                info.monsterNum = info.monsterList.Length;
            }
            
            stageList[i] = info;
        }

        spb.stageNum = stageList.Length;
        spb.stageList = stageList;
    }

    /// <summary>
    /// Returns slotMax entries in which empty deck slots stay null. Each filled slot gets a 1-based
    /// position, so offset 4 with i 0 reads deck slot 4 as position 1.
    /// </summary>
    private QuestMonsterData.Monster[] createMonsterList(OpponentInfo oi, int offset, int slotMax)
    {
        if (oi == null) return null;

        var retList = new QuestMonsterData.Monster[slotMax];
 
        for(int i = 0; i < slotMax; i++)
        {
            UserMonsterData.Info item = oi.deckInfo.GetSlot(i + offset);

            if (item == null)
            {
                continue;
            }

            UserMonsterData.InitMonsterInfo(item);

            retList[i] = new QuestMonsterData.Monster(i + 1, item);
        }

        return retList;
    }
    #endregion // override methods
}
