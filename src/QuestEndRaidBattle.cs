/*
 * Finishes a raid battle. apiSetParam encodes the damage and the helper monster into tokens and
 * adds the raid id. endBattleHandler decodes the RaidResult for a success reply and for the three
 * ended-battle replies. It either exits at once or after a dialog whose key selects a normal exit
 * or END_CODE_TO_RAID_HISTORY. raidId is kept from the request so the result can be tagged with
 * it.
 */
using UnityEngine;
using System;
using static ObneRix.Event.Raid;

public class QuestEndRaidBattle : EndBattleBase<RaidResult>
{
    public const int END_CODE_TO_RAID_HISTORY = -3;

    private const string DLG_ALREADY_END_BATTLE = "errMsgAlreadyEndBattle";
    private const string DLG_TIMEOUT_END_BATTLE = "errMsgTimeoutEndBattle";
    private const string DLG_KEY_NO_ERROR = "";
    private const string DLG_KEY_TO_HISTORY = "keyToHistory";
    protected override string ApiName { get { return "EndRaidBattle"; } }

    private RaidResult battleInfo = null;
    private string raidId = null;
    
    #region Overrides
    /// <summary>
    /// Without a Param nothing is added to the packet. The damage, cast to int, and the helper
    /// leader's monster id are each encoded together with battleId.
    /// </summary>
    protected override void apiSetParam(PacketBase packet)
    {
        Param raidParam = getIO<Param>();
        int monsterId = 0;

        if (raidParam == null)
        {
            return;
        }

        packet.SetParam("battle_result", encodeBattleResultToken(battleId, (int)raidParam.damageValue));

        if (raidParam.helperData != null && raidParam.helperData.leader != null)
        {
            monsterId = (int)raidParam.helperData.leader.monsterId;
            packet.SetParam("helper_monster_id", encodeBattleResultToken(battleId, monsterId));
        }

        this.raidId = raidParam.raidId;
        packet.SetParam("raid_id", raidId == null ? string.Empty : raidId);
    }
    
    protected override bool endBattleHandler(PacketBase.Result resultCode, string result_data)
    {
        string txt = string.Empty;

        // Set before the switch, so every reply, no_event_e included, sets it.
        SystemData.State._notCallCheckRaidEvent = true;

        switch (resultCode)
        {
            case PacketBase.Result.no_event_e:
                // The only result left uncaught; it also returns before the raidId tagging below.
                return false;
            case PacketBase.Result.success_e:
                battleInfo = jsonDecode<RaidResult>(result_data);
                exitEndBattle(battleInfo, 0);
                break;
            case PacketBase.Result.end_battle_hunted_e:
                battleInfo = jsonDecode<RaidResult>(result_data);
                // The hunted case uses DLG_KEY_NO_ERROR, so the battle still exits with code 0
                // after the dialog. The timeout and end_battle_e cases use DLG_KEY_TO_HISTORY and
                // exit to the raid history.
                sceneDialogBox(DLG_ALREADY_END_BATTLE, errDelegate, DLG_KEY_NO_ERROR);
                break;
            case PacketBase.Result.end_battle_timeout_e:
                battleInfo = jsonDecode<RaidResult>(result_data);
                sceneDialogBox(DLG_TIMEOUT_END_BATTLE, errDelegate, DLG_KEY_TO_HISTORY);
                break;
            case PacketBase.Result.end_battle_e:
                battleInfo = jsonDecode<RaidResult>(result_data);
                txt = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogMainLib, "alreadyGetScoreAndReward");
                sceneDialogBox(DLG_ALREADY_END_BATTLE, errDelegate, DLG_KEY_TO_HISTORY, txt);
                break;
            default:
                defaultNetworkErrorHandler();
                break;
        }

        // Runs after the switch, so in the dialog cases eventId is set before the player closes
        // the dialog.
        if (battleInfo != null)
        {
            battleInfo.eventId = raidId;
        }

        return true;
    }
    #endregion

    /// <summary>
    /// Only button 0 acts. It clears isBattle, and the key given when the dialog opened selects
    /// exit code 0 or END_CODE_TO_RAID_HISTORY.
    /// </summary>
    void errDelegate(DialogBoxBase dlg, string key, int buttonIdx)
    {
        if (0 == buttonIdx)
        {
            NetworkErrorHandler.isBattle = false;

            switch (key)
            {
                case DLG_KEY_NO_ERROR:
                    this.exitEndBattle(battleInfo, 0);
                    return;
                case DLG_KEY_TO_HISTORY:
                    break;
                default:
                    break;
            }

            exitEndBattle(battleInfo, QuestEndRaidBattle.END_CODE_TO_RAID_HISTORY);
        }
    }

    #region Privates
    /// <summary>
    /// Unlike the normal quest end, only end code -1 is caught here.
    /// </summary>
    protected override bool endSubSceneHandler(SceneBase endScene, SceneBase.EndResult result)
    {
        Type subType = endScene.GetType();
        int endCode = result.EndCode;
        bool isProcessDone = false;

        if ((subType == typeof(NetworkErrorHandler)) && (endCode == -1))
        {
            NetworkErrorHandler.isBattle = false;

            exitEndBattle(null, -2);
            isProcessDone = true;
        }
        return isProcessDone;
    }

    /// <summary>
    /// Writes a random mask, battleId and the value as three little-endian ints into 12 bytes. The
    /// int overload of Random.Range excludes its upper bound, so the mask lies between 1 and
    /// int.MaxValue - 1 and is never zero. cryptXOR_Signed then processes the block with maskVal,
    /// and the bytes are sent as Base64.
    /// </summary>
    private string encodeBattleResultToken(int battleId, int damage)
    {
        int maskVal = UnityEngine.Random.Range(1, int.MaxValue);
        byte[] hashArray = new byte[12];

        PackUtility.setBytesFromInt_LE(hashArray, 0, maskVal);
        PackUtility.setBytesFromInt_LE(hashArray, 4, battleId);
        PackUtility.setBytesFromInt_LE(hashArray, 8, damage);

        PackUtility.cryptXOR_Signed(hashArray, 4, 8, maskVal);

        return Convert.ToBase64String(hashArray);
    }
    #endregion

    /// <summary>
    /// Values read by apiSetParam; damageValue is sent cast to int.
    /// </summary>
    public class Param : ParamBase
    {
        public string raidId;
        public bool isCancel;
        public uint damageValue;
        public HelperData.Info helperData;

        public Param() : base() { }
        public Param(int bid, string rId, bool iscancel, uint damage, HelperData.Info helper) : base(bid)
        {
            raidId = rId;
            isCancel = iscancel;
            damageValue = damage;
            helperData = helper;
        }
    }
}
