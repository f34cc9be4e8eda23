/*
 * Fetches home-screen data from the server as a sub-scene, one step per phase: home info, the
 * gacha list when the cached copy is at least ten minutes old, user quest data when due, a
 * one-time retry-gacha check, and the team's total power. Each server call pauses the scene and
 * posts through one shared PacketBase. On success, commonDelegate runs the stored step callback
 * and resumes; on failure it starts a NetworkErrorHandler sub-scene. Most steps advance the phase
 * before the reply arrives, so resuming continues at the next step. The scene exits with the
 * decoded home info, a retry flag and a result code.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// ログインでホーム画面情報取得
/// </summary>
public class GetHomeInfo : SceneBase
{
    public class ReturnParam : SceneBase.EndResult
    {
        public ObneRix.DataStream.ServerData.HomeInfo homeInfo;
        /// <summary>
        /// True when the retry-gacha check reported success_e. HomeTop then shows a dialog leading
        /// to the summon menu.
        /// </summary>
        public bool isRetry;
        public ReturnParam(ObneRix.DataStream.ServerData.HomeInfo hi, bool flg, int code)
            : base(code)
        {
            homeInfo = hi;
            isRetry = flg;
        }
    }

    public const int END_CODE_NONE = 0;
    public const int END_CODE_ERROR = -1;
    /// <summary>
    /// Minimum age, in seconds, of the cached gacha list before it is requested again.
    /// </summary>
    private const int UPDATE_INTERVAL_SEC = 600;

    /// <summary>
    /// Starts at getHomeInfo_e, the enum's first value, so a new scene begins with the home info
    /// request.
    /// </summary>
    private Phase phase;

    private PacketBase serverApi;
    private ApiCallback apiCallback;

    private int returnCode;
    private ObneRix.DataStream.ServerData.HomeInfo homeInfo;
    private bool isRetry;

    /// <summary>
    /// This flag is static and is cleared as soon as a retry-gacha reply arrives, whatever the
    /// result. Later GetHomeInfo instances then skip the check.
    /// </summary>
    private static bool isExecuteRetry = true;
    /// <summary>
    /// MinValue makes the first interval check exceed 600 seconds, so the first run requests the
    /// list.
    /// </summary>
    private static DateTime lastUpdateGachaList = DateTime.MinValue;

    protected override void AwakeScene()
    {
        serverApi = this.gameObject.AddComponent<PacketBase>();
        serverApi.DelegateResult = commonDelegate;
    }

    protected override void StartScene()
    {
    }

    protected override void UpdateScene()
    {
        switch (phase)
        {
        case Phase.getHomeInfo_e:
            getHomeInfo();
            break;
        case Phase.getGachaList_e:
            getGachaList();
            break;
        case Phase.getUserData_e:
            getUserData();
            break;
        case Phase.getRetryGacha_e:
            // The phase advances right after the post, so when the callback resumes the scene it
            // continues with setTotalPower_e.
            if (isExecuteRetry) {
                getRetryGacha();
            }
            ++phase;
            break;
        case Phase.setTotalPower_e:
            setTeamTotalPower();
            break;
        case Phase.exit_e:
            sceneExit(new ReturnParam(homeInfo, isRetry, returnCode));
            break;
        default:
            break;
        }
    }

    protected override void DestroyScene()
    {
    }

    protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
    {
        var type = endScene.GetType();
        var endCode = result.EndCode;

        // GetUserData only needs the paused scene resumed, because its phase was already advanced.
        if (typeof(GetUserData) == type)
        {
            sceneResume();
        }
        else if (typeof(NetworkErrorHandler) == type && endCode == END_CODE_ERROR)
        {
            // A NetworkErrorHandler ending with -1 aborts the sequence and exits with
            // END_CODE_ERROR.
            exitPhase(END_CODE_ERROR);
        }
    }

    #region Api Call

    private delegate void ApiCallback(ServerAccess.Result result);

    private void getHomeInfo()
    {
        // provider_id is sent as the string "2" through makeParam.
        callGetApi("GetHomeInfo", getHomeInfoCallback, makeParam("provider_id", 2));
        ++phase;
    }

    private void getHomeInfoCallback(ServerAccess.Result result)
    {
        // A null decode leaves every global untouched, but commonDelegate still resumes the scene
        // and the null homeInfo is carried to the exit.
        homeInfo = serverApi.Server.JsonDecode<ObneRix.DataStream.ServerData.HomeInfo>(result.result_data);

        if (homeInfo == null)
        {
            return;
        }

        if (homeInfo.achievementUserData != null)
        {
            AchievementData.SetAchievementMissionData(homeInfo.achievementUserData);
        }

        if (homeInfo.saleInfo != null)
        {
            ObneRix.DataStream.ServerData.Shop.ShopSaleInfo.SetSaleInfo(homeInfo.saleInfo);
        }

        // The event id is cleared first, so a reply without eventInfo leaves no stale event set.
        EventMonsterBonusData.clearEventId();

        if (homeInfo.eventInfo != null)
        {
            EventMonsterBonusData.setEventId(homeInfo.eventInfo.eventId);
        }

        if (null != homeInfo.nowDate)
        {
            ObneRix.DateTime.ServerDate = homeInfo.nowDate;
        }
    }

    private void getGachaList()
    {
        // Example: a list fetched 300 seconds ago gives 300 < 600, so the request is skipped; the
        // phase still advances.
        if (isNeedUpdate(lastUpdateGachaList, UPDATE_INTERVAL_SEC))
        {
            callGetApi("GetGachaList", getGachaListCallback, makeParam("version", GachaList.Version));
        }
        ++phase;
    }

    private void getGachaListCallback(ServerAccess.Result result)
    {
        var responseGachaList = serverApi.Server.JsonDecode<GachaList.Data>(result.result_data);
        GachaList.InitData(responseGachaList);
        GachaList.Save();

        // The timestamp is set only on the success path. A failed request keeps the old timestamp,
        // and the next run asks again.
        lastUpdateGachaList = ObneRix.DateTime.AdjustUtcNow;
    }

    private void getUserData()
    {
        var param = new GetUserData.Param();
        if (UserQuestData.CheckUpdateTime())
        {
            param.AddRequest(GetUserData.Request.UserQuestData_e);
        }

        // The sub-scene is entered and the scene paused only when a request flag was added;
        // otherwise this step does nothing.
        if (param.Flag != 0)
        {
            this.entrySubScene<GetUserData>(param);
            scenePause();
        }
        ++phase;
    }

    private void getRetryGacha()
    {
        // This replaces the handler installed by callGetApi, because this reply needs the
        // no_retry_e case. callGetApi restores commonDelegate on its next call.
        serverApi.DelegateResult = getRetryGachaCallback;
        serverApi.InitPacket();
        serverApi.post("GetRetryGacha", false, false, null);
        scenePause();
    }

    private void getRetryGachaCallback(PacketBase.Result resultCode, ServerAccess.Result result)
    {
        isExecuteRetry = false;

        switch (resultCode)
        {
            case PacketBase.Result.success_e:
                // success_e means a retry is available, which is reported to the caller through
                // isRetry.
                isRetry = true;
                sceneResume();
                break;
            case PacketBase.Result.no_retry_e:
                isRetry = false;
                sceneResume();
                break;
            default:
                this.entrySubScene<NetworkErrorHandler>(serverApi);
                break;
        }
    }

    private void setTeamTotalPower()
    {
        // The phase advances only when UpdateTotalPower returns false. After a true result, the
        // value is posted with an empty callback and this step runs again on resume.
        if ( TeamTotalPower.UpdateTotalPower())
        {
            callGetApi( 
                "SetTotalPower",
                (result) => { }, 
                makeParam("total_power", TeamTotalPower.GetCurrentTotalPower()));
        }
        else
        {
            ++phase;
        }
    }

    private void callGetApi(string apiName, ApiCallback method, params KeyValuePair<string, string>[] args)
    {
        this.apiCallback = method;
        // Reset on every call because getRetryGacha swaps in its own handler.
        serverApi.DelegateResult = commonDelegate;
        serverApi.InitPacket();

        if (args != null)
        {
            foreach (var it in args)
            {
                serverApi.SetParam(it.Key, it.Value);
            }
        }

        serverApi.post(apiName, false, false, null);
        scenePause();
    }

    private void commonDelegate(PacketBase.Result resultCode, ServerAccess.Result result)
    {
        switch (resultCode)
        {
            case PacketBase.Result.success_e:
                // The step callback runs before resuming, so the data it stores is in place when
                // the next phase executes.
                apiCallback(result);
                sceneResume();
                break;
            default:
                // The scene stays paused, and EndSubSceneNotify handles the error handler's end
                // code.
                this.entrySubScene<NetworkErrorHandler>(serverApi);
                break;
        }
    }
    #endregion

    private void exitPhase(int endCode)
    {
        // Resumes the scene paused by the failed call so that UpdateScene can reach exit_e.
        sceneResume();
        this.returnCode = endCode;
        this.phase = Phase.exit_e;
    }

    private bool isNeedUpdate(DateTime lastUpdate, int intervalSec)
    {
        return (ObneRix.DateTime.AdjustUtcNow - lastUpdate).TotalSeconds >= intervalSec;
    }

    private KeyValuePair<string, string> makeParam(string key, int value)
    {
        return makeParam(key, value.ToString());
    }

    private KeyValuePair<string, string> makeParam(string key, string value)
    {
        return new KeyValuePair<string, string>(key, value);
    }

    private enum Phase
    {
        getHomeInfo_e,
        getGachaList_e,
        getUserData_e,
        getRetryGacha_e,
        setTotalPower_e,
        exit_e
    }
}
