/*
 * A scene that restores event stamina in exchange for paid currency, using two server calls.
 * AwakeScene posts GetRecoveryEventStaminaPaidCost. On success the player confirms the price in a
 * dialog, and "yes" posts BuyRecoveryEventStamina with that price. The purchase delegate branches
 * on the result code: a changed price is confirmed again at the new cost, success stores the new
 * paid points, too little currency runs GetUserData, and other errors go to NetworkErrorHandler.
 * EndSubSceneNotify turns those sub-scenes' endings into a Result, and every exit passes through
 * toExit.
 */
using UnityEngine;

public class RecoveryGuts : SceneBase
{
    /// <summary>
    /// Shape of the JSON returned by the cost request.
    /// </summary>
    [System.Serializable]
    private class GetRecoveryGutsPaidCostResult
    {
        public uint paidCost;
        public GetRecoveryGutsPaidCostResult() {}
    }
    /// <summary>
    /// Shape of the JSON returned by the purchase request. paidCost is read when the server rejects
    /// the price, and status is read on success.
    /// </summary>
    [System.Serializable]
    private class RecoveryGutsResult
    {
        public uint paidCost;
        public uint eventStamina;
        public uint maxEventStamina;
        public UserData.Info status;

        public RecoveryGutsResult() {}
    }

    /// <summary>
    /// Records which request or dialog is pending. UpdateScene branches on it but takes no action
    /// in any case.
    /// </summary>
    private enum Phase
    {
        WaitGetPaidCost_e = 0,
        WaitInput_e,
        WaitRecoveryGuts_e,
    }

    private PacketBase packet;
    private Phase phase;
    private uint cost;
    private uint changeCost;
    private ObneRix.Event.Raid.RaidEventList raidEventList;
    private UserStatus userStatus;
    private GetRecoveryGutsPaidCostResult costResult;
    private RecoveryGutsResult result;

    /// <summary>
    /// End codes reported to the parent scene through toExit.
    /// </summary>
    public enum Result
    {
        none_e = 0,                     // 回復しなかった
        need_paidpoint_e,               // 有償石購入.
        recovery_e,                     // 行動力回復.
        no_need_e,                      // 回復する必要はありません
        invalid_session_key_e,          // 無効なセッションキー.
        api_maintenance_e,              // サーバーメンテナンス中.
        error_e,                        // エラー
    }

    protected override void AwakeScene()
    {
        // A single packet component carries both requests, and each request installs its own
        // delegate before posting.
        packet = this.gameObject.AddComponent<PacketBase>();

        // The cost request starts in AwakeScene. Its success dialog reads raidEventList, which
        // StartScene fills.
        GetRecoveryGutsPaidCost();

        // The status display is found by the object name "status" and stays null if no such object
        // exists.
        GameObject ugs_obj = GameObject.Find("status");
        if (ugs_obj != null)
        {
            userStatus = ugs_obj.GetComponent<UserStatus>();
        }
    }
    protected override void StartScene()
    {
        raidEventList = getIO<ObneRix.Event.Raid.RaidEventList>();
        if(raidEventList == null)
        {
            // Without the event list input, the scene ends at once with error_e.
            toExit(Result.error_e);
        }
    }
    protected override void UpdateScene()
    {
        switch(phase)
        {
            case Phase.WaitGetPaidCost_e:
                break;
            case Phase.WaitInput_e:
                break;
            case Phase.WaitRecoveryGuts_e:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// 回復にかかるコストを取得
    /// </summary>
    private void GetRecoveryGutsPaidCost()
    {
        // Server access is entered here and left in GetRecoveryGutsPaidCostDelegate.
        sceneEnterServerAccess();
        packet.Delegate = GetRecoveryGutsPaidCostDelegate;
        packet.InitPacket();
        packet.post("GetRecoveryEventStaminaPaidCost", false/*use_appli_cache*/, false/*append skey*/, null/*over write url*/, false/*use_hash */);

        phase = Phase.WaitGetPaidCost_e;
    }
    private void GetRecoveryGutsPaidCostDelegate(PacketBase.Result resultCode, string result_data)
    {
        sceneExitServerAccess();
        switch (resultCode)
        {
            case PacketBase.Result.success_e:
                costResult = packet.Server.JsonDecode<GetRecoveryGutsPaidCostResult>(result_data);
                // If decoding yields null, cost keeps its earlier value (0 at first), and the
                // dialog still shows current stamina and that cost.
                if(costResult != null) { cost = costResult.paidCost; }

                // 確認ダイアログ表示
                sceneDialogBox("doYouRecoverTheGuts", ConfirmDialogDelegate, null, new string[] { raidEventList.eventStamina.ToString(), cost.ToString() });
                phase = Phase.WaitInput_e;
                break;
            case PacketBase.Result.no_event_e:
                // When no event is running, any button on this dialog ends the scene with none_e.
                sceneDialogBox(
                    "errMsgNoEvent",
                    (instance, key, idx) =>
                    {
                        toExit(Result.none_e);
                    },
                    string.Empty);
                break;
            default:
                // 共通エラー ハンドリング用のサブシーンを呼ぶ.
                entrySubScene<NetworkErrorHandler>(packet);
                break;
        }
    }
    private void ConfirmDialogDelegate(DialogBoxBase instance, string key, int idx)
    {
        // Any index other than 0 goes on to the purchase.
        if (idx == 0)
        {
            // いいえ
            toExit(Result.none_e);
        }
        else
        {
            // はい
            BuyRecoveryGuts();
        }
    }

    /// <summary>
    /// 回復処理
    /// </summary>
    private void BuyRecoveryGuts()
    {
        sceneEnterServerAccess();
        packet.Delegate = BuyRecoveryGutsDelegate;
        packet.InitPacket();
        // The price the player confirmed goes with the request. An invalid_paid_cost reply carries
        // the server's current price instead.
        packet.SetParam("paid_cost", cost);
        packet.post("BuyRecoveryEventStamina", false/*use_appli_cache*/, false/*append skey*/, null/*over write url*/, false/*use_hash */);

        phase = Phase.WaitRecoveryGuts_e;
    }
    private void BuyRecoveryGutsDelegate(PacketBase.Result resultCode, string result_data)
    {
        sceneExitServerAccess();
        switch (resultCode)
        {
            // Stamina is already full, so the dialog closes the scene with no_need_e.
            case PacketBase.Result.max_event_stamina_e:
                sceneDialogBox(
                    "fullRecoveredTheGutsAlready",
                    fullRecoveredTheGutsAlreadyDialogDelegate,
                    null,
                    new string[] { string.Empty });
                break;
            case PacketBase.Result.invalid_paid_cost_e:
                result = packet.Server.JsonDecode<RecoveryGutsResult>(result_data);
                // For example, if the player confirmed 5 and the server now asks 10, the dialog
                // shows 5 and 10. On close, cost becomes 10 and the confirmation dialog appears
                // again, so this loop repeats until the player buys or declines.
                changeCost = result.paidCost;
                sceneDialogBox(
                    "changeContinueCrystal",
                    (instance, key, idx) =>
                    {
                        cost = changeCost;
                        // 確認ダイアログ表示
                        sceneDialogBox("doYouRecoverTheGuts", ConfirmDialogDelegate, null, new string[] { raidEventList.eventStamina.ToString(), cost.ToString() });
                        phase = Phase.WaitInput_e;
                    },
                    string.Empty,
                    new string[] {
                        cost.ToString(),
                        changeCost.ToString() });
                break;
            case PacketBase.Result.success_e:
                result = packet.Server.JsonDecode<RecoveryGutsResult>(result_data);
                // The returned paid point balance updates both the stored user value and the
                // on-screen status display.
                UserData.ClippedPaidPoint = result.status.paidPoint;
                userStatus.CrystalMino = result.status.paidPoint;

                // Only button index 0 on this dialog ends the scene with recovery_e.
                sceneDialogBox("fullRecoverTheGuts", ResultDialogDelegate, null, new string[] { cost.ToString() });
                phase = Phase.WaitInput_e;
                break;
            case PacketBase.Result.need_paid_point_e:
            {
                // Too little currency: GetUserData refreshes the user data, and its end is
                // reported as need_paidpoint_e in EndSubSceneNotify.
                var param = new GetUserData.Param();
                param.AddRequest(GetUserData.Request.UserData_e);
                entrySubScene<GetUserData>(param);
            }
                break;
            case PacketBase.Result.no_event_e:
                sceneDialogBox(
                    "errMsgNoEvent",
                    (instance, key, idx) =>
                    {
                        toExit(Result.none_e);
                    },
                    string.Empty);
                break;
            default:
                // 共通エラー ハンドリング用のサブシーンを呼ぶ.
                entrySubScene<NetworkErrorHandler>(packet);
                break;
        }
    }
    private void ResultDialogDelegate(DialogBoxBase instance, string key, int idx)
    {
        // Other indexes leave the scene open.
        if (idx == 0)
        {
            toExit(Result.recovery_e);
        }
    }

    /// <summary>
    /// すでに回復済み
    /// </summary>
    /// <param name="instance"></param>
    /// <param name="key"></param>
    /// <param name="idx"></param>
    private void fullRecoveredTheGutsAlreadyDialogDelegate(DialogBoxBase instance, string key, int idx)
    {
        toExit(Result.no_need_e);
    }

    protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
    {
        // NetworkErrorHandler endings map as follows: Refreshed to recovery_e, Return to
        // invalid_session_key_e, ApiMaintenance to api_maintenance_e. Any other code leaves the
        // scene running.
        System.Type endSceneType = endScene.GetType();
        int endCode = result.EndCode;

        if (endSceneType == typeof(NetworkErrorHandler))
        {
            if (endCode == (int)NetworkErrorHandler.EndCode.Refreshed_e)
            {
                toExit(Result.recovery_e);
            }
            else if (endCode == (int)NetworkErrorHandler.EndCode.Return_e)
            {
                toExit(Result.invalid_session_key_e);
            }
            else if (endCode == (int)NetworkErrorHandler.EndCode.ApiMaintenance_e)
            {
                toExit(Result.api_maintenance_e);
            }
        }
        else if (endSceneType == typeof(GetUserData))
        {
            toExit(Result.need_paidpoint_e);
        }
    }

    private void toExit(Result endCode)
    {
        // The enum value becomes the integer end code the parent reads.
        sceneExit(new EndResult((int)endCode));
    }
}
