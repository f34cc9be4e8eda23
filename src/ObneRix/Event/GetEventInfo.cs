/*
 * Runs a frame-polled fetch of the current event and, for raids, an optional boss encounter,
 * leaving a result for callers to poll. StartGetEventInfo arms the Phase machine, UpdateScene
 * advances it each frame, and each packet delegate picks the next phase, all on one shared
 * PacketBase. After GetEventInfo succeeds, a PvP event fetches the PvP list, while other valid
 * types run CheckRaidEvent then GetRaidEventList, and a reported encounter plays RaidbossEncounter
 * and then a dialog. CheckGetEventInfo returns a result only when the phase is idle again.
 * Event_MyInformation is a window whose Hide toggles its own UIPanel.
 */
using System;
using ObneRix.Event;
using UnityEngine;

namespace ObneRix.Event
{
    /**************************************************************************/

    public class GetEventInfo : ModeQuestMenu
    {
        /// <summary>
        /// End codes reported through EventResult.endCode; END_CODE_PROCESSING marks a fetch still
        /// running and is set by StartGetEventInfo.
        /// </summary>
        public const int END_CODE_PROCESSING    = -1;
        public const int END_CODE_NO_EVENT      = 0;
        public const int END_CODE_NO_UPDATE     = 1;
        public const int END_CODE_NOW_RAID      = 2;
        public const int END_CODE_NOW_PVP       = 3;
        public const int END_CODE_TO_EVENT      = 10;
        public const int END_CODE_NET_ERROR     = 99;
        /// <summary>
        /// Minimum age, in seconds, of the cached eventInfo before getEventInfo asks the server
        /// again; e.g. a request 10 seconds after the last success ends at once with
        /// END_CODE_NO_UPDATE.
        /// </summary>
        private const int GET_INTERVAL_SECONDS  = 30;

        /// <summary>
        /// Number of extra CheckRaidEvent posts allowed when the server answers boss_encount_e
        /// before the raid path moves on to GetRaidEventList.
        /// </summary>
        private const int MAX_RETRY_CHECK_RAID_EVENT = 1;
        /// <summary>
        /// Sub-scene that DefaultCancel forwards to; it is set to the RaidbossEncounter scene and
        /// cleared when that scene ends.
        /// </summary>
        private SceneBase cancalableScene = null;
        private Phase phase = Phase.idle_e;
        /// <summary>
        /// Single packet component reused by every request; each step overwrites its Delegate
        /// before posting, so a reply goes to whichever delegate was set last.
        /// </summary>
        private PacketBase packet = null;
        private int endCode = END_CODE_PROCESSING;

        /// <summary>
        /// Static, like eventInfo, so the cache and its timestamp are shared by every instance;
        /// ClearEventInfo resets it to MinValue, which makes the next age check exceed the
        /// interval.
        /// </summary>
        private static System.DateTime lastUpdateEvent  = System.DateTime.MinValue;
        /// <summary>
        /// Result of the latest CheckRaidEvent reply; its encount value and raid boss list decide
        /// whether the boss appearance and its dialog run.
        /// </summary>
        private Raid.CheckRaidEventInfo checkRaidEventInfo = null;
        private int checkRaidEventCount = 0;
        private static EventInfo    eventInfo           = null;
        private Raid.RaidEventList  raidEventList       = null;
        private PvP.PvPEventList    pvpEventList        = null;

        private AppearancePhase appearPhase = AppearancePhase.start_e;

        /// <summary>
        /// Snapshot handed to callers by CheckGetEventInfo: the end code plus references to the
        /// cached event info and lists as they stand at that moment.
        /// </summary>
        public class EventResult
        {
            public int endCode;
            public EventInfo eventInfo;
            public Raid.RaidEventList raidEventList;
            public PvP.PvPEventList pvpEventList;
            public EventResult(int code)
            {
                endCode = code;
            }
        }

        /// <summary>
        /// Sub-steps of the boss appearance: fade out, start RaidbossEncounter, wait for it to end,
        /// wait for the fade in, then show the dialog; animationEnd_e does nothing while the dialog
        /// is open.
        /// </summary>
        private enum AppearancePhase
        {
            start_e,
            beforeAnimation_e,
            animation_e,
            afterAnimation_e,
            animationEnd_e,
        }

        /// <summary>
        /// Steps of the fetch; the two wait phases have no case in UpdateScene, so the machine
        /// stays put until a packet delegate or sub-scene moves it on.
        /// </summary>
        private enum Phase
        {
            idle_e,
            getEventInfo_e,
            waitGetEventInfo_e,
            getCurrentEventList_e,
            waitGetCurrentEventList_e,
            afterGetEventList_e,
            bossAppearance_e,
        }

        /// <summary>
        /// Drops the cached data so the next getEventInfo posts a request; called when a network
        /// error is confirmed in EndSubSceneNotify.
        /// </summary>
        public void ClearEventInfo()
        {
            eventInfo = null;
            raidEventList = null;
            pvpEventList = null;
            lastUpdateEvent = System.DateTime.MinValue;
        }

        /// <summary>
        /// Arms a new fetch; the request itself is posted on the next UpdateScene frame, and the
        /// end code reads as processing until a step finishes.
        /// </summary>
        public void StartGetEventInfo(bool isShowAccessDialog)
        {
            // 準備開始時の演出用に、非通信ブロックメニューを出しておく。
            if (isShowAccessDialog)
            {
                sceneEnterServerAccess();
            }

            endCode = END_CODE_PROCESSING;
            phase = Phase.getEventInfo_e;
        }

        /// <summary>
        /// Polling point for callers: returns null while any phase other than idle is active, so a
        /// non-null result means the last fetch has finished. Before any fetch the result carries
        /// END_CODE_NO_EVENT from EntryScene.
        /// </summary>
        public EventResult CheckGetEventInfo()
        {
            EventResult ret = null;

            if (Phase.idle_e == phase)
            {
                EventResult result = new EventResult(endCode);
                result.eventInfo = eventInfo;
                result.raidEventList = raidEventList;
                result.pvpEventList = pvpEventList;

                ret = result;
            }

            return ret;
        }

        /// <summary>
        /// Starts idle with the lists already held by Raid and PvP, and adds the PacketBase that
        /// all requests share; StartGetEventInfo must come after this.
        /// </summary>
        protected override void EntryScene()
        {
            endCode = END_CODE_NO_EVENT;
            raidEventList = Raid.GetRaidEventList();
            pvpEventList = PvP.GetPvPEventList();
            packet = gameObject.AddComponent<PacketBase>();
            phase = Phase.idle_e;
        }

        protected override void UpdateScene()
        {
            switch (phase)
            {
            case Phase.idle_e:
                break;

            case Phase.getEventInfo_e:
                getEventInfo();
                break;

            case Phase.getCurrentEventList_e:
                getCurrentEventList();
                break;

            case Phase.afterGetEventList_e:
                afterGetEventList();
                break;

            case Phase.bossAppearance_e:
                raidBossAppearanceProc();
                break;
            }
        }

        protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
        {
            // This local shadows the endCode field, hence this.endCode when the error result is
            // recorded below.
            int endCode = result.EndCode;

            if (endScene is NetworkErrorHandler)
            {
                // Only a handler end code equal to END_CODE_PROCESSING or END_CODE_NOW_PVP
                // abandons the fetch; other codes leave the phase as it was.
                if (END_CODE_PROCESSING == endCode ||
                    END_CODE_NOW_PVP == endCode
                   )
                {
                    // The battle flag is cleared only when the machine was waiting on a request.
                    if (Phase.waitGetEventInfo_e == phase ||
                        Phase.waitGetCurrentEventList_e == phase
                       )
                    {
                        NetworkErrorHandler.isBattle = false;
                    }
                    ClearEventInfo();

                    sceneExitServerAccess();
                    this.endCode = END_CODE_NET_ERROR;
                    phase = Phase.idle_e;
                }
            }
            else if (endScene is RaidbossEncounter)
            {
                // RaidbossEncounter ended: restore the common views, let raidBossAppearanceProc
                // continue with afterAnimation_e, and fade back in; the dialog waits for that
                // fade.
                setCommonViewHide(false);
                appearPhase = AppearancePhase.afterAnimation_e;
                setBlackFadeIn(0.5f);

                // エネミーボスの場合はBGMが変わるので、クエスト用BGMに戻しておく
                SoundManager.PlayBGM(SoundManager.BGMID.ModeQuest_e, true);
            }
            if(endScene == cancalableScene)
            {
                cancalableScene = null;
            }
        }

        /// <summary>
        /// Returns true only while the encounter scene is active, after passing the cancel on to
        /// it.
        /// </summary>
        public override bool DefaultCancel()
        {
            if (null != cancalableScene)
            {
                cancalableScene.DefaultCancel();
                return true;
            }
            
            return false;
        }
        #region Phase

        private void getEventInfo()
        {
            // Cached info younger than GET_INTERVAL_SECONDS is reused without a request; with
            // eventInfo null the age is ignored and a request is always posted.
            System.DateTime now = DateTime.AdjustUtcNow;
            TimeSpan spanTime = now - lastUpdateEvent;
            if (eventInfo != null && spanTime.TotalSeconds < GET_INTERVAL_SECONDS)
            {
                endGetProc(END_CODE_NO_UPDATE);
                return;
            }

            Debug.Log("]]] GetEventInfo [[[");
            packet.Delegate = getEventInfoDelegate;
            packet.InitPacket();
            packet.post("GetEventInfo", false, false, null, false);
            phase = Phase.waitGetEventInfo_e;
            // Resets the raid check retry count and check result so each fetch gets its own.
            checkRaidEventCount = 0;
            checkRaidEventInfo = null;
        }

        void getEventInfoDelegate(PacketBase.Result resultCode, string result_data)
        {
            // A fresh EventInfo with a cleared type replaces the cached one before the reply is
            // read, and EventMonsterBonusData's id is cleared too, so only a decoded success
            // carries event data forward.
            eventInfo = new EventInfo();
            eventInfo.clearEventType();
            EventMonsterBonusData.clearEventId();

            switch (resultCode)
            {
            case PacketBase.Result.success_e:
                eventInfo = packet.Server.JsonDecode<EventInfo>(result_data);
                if (eventInfo != null)
                {
                    eventInfo.optimize();
                    // Only a decoded success refreshes the timestamp that the cache check in
                    // getEventInfo measures against.
                    lastUpdateEvent = DateTime.AdjustUtcNow;
                    phase = Phase.getCurrentEventList_e;
                }
                else
                {
                    endGetProc(END_CODE_NO_EVENT);
                }
                break;
            case PacketBase.Result.no_event_e:
                endGetProc(END_CODE_NO_EVENT);
                break;
            case PacketBase.Result.network_error_e:
            case PacketBase.Result.unknown_error_e:
                eventErrorCommonProcess();
                break;
            default:
                endGetProc(END_CODE_NET_ERROR);
                break;
            }
        }

        /// <summary>
        /// Last request of the raid path; its delegate sets END_CODE_NOW_RAID and hands over to
        /// afterGetEventList.
        /// </summary>
        private void getRaidEventList()
        {
            Debug.Log("]]] GetRaidEventList [[[");
            packet.Delegate = getRaidEventListDelegate;
            packet.InitPacket();
            packet.post("GetRaidEventList", false, false, null, false);
        }

        void getRaidEventListDelegate(PacketBase.Result resultCode, string result_data)
        {
            switch (resultCode)
            {
            case PacketBase.Result.network_error_e:
            case PacketBase.Result.unknown_error_e:
                eventErrorCommonProcess();
                break;
            case PacketBase.Result.user_not_found_e:
            case PacketBase.Result.boss_not_found_e:
            case PacketBase.Result.event_not_found_e:
                endGetProc(END_CODE_NO_EVENT);
                break;
            case PacketBase.Result.success_e:
                // The list is kept here and also passed to Raid.SetRaidEventList together with the
                // current eventInfo.
                raidEventList = packet.Server.JsonDecode<Raid.RaidEventList>(result_data);
                Raid.SetRaidEventList(raidEventList, eventInfo);
                endCode = END_CODE_NOW_RAID;
                phase = Phase.afterGetEventList_e;
                break;
            default:
                endGetProc(END_CODE_NET_ERROR);
                break;
            }
        }

        /// <summary>
        /// Posted before GetRaidEventList on the raid path; its reply may repeat the check, skip
        /// ahead to the list, or end the fetch.
        /// </summary>
        private void checkRaidEvent()
        {
            Debug.Log("]]] CheckRaidEvent [[[");
            packet.Delegate = checkRaidEventDelegate;
            packet.InitPacket();
            packet.post("CheckRaidEvent", false, false, null, false);
        }

        private void checkRaidEventDelegate(PacketBase.Result resultCode, string result_data)
        {
            switch (resultCode)
            {
            case PacketBase.Result.boss_encount_e:
                // エンカウントしたら場所チェックパラメータを入れたい!
                if (MAX_RETRY_CHECK_RAID_EVENT > checkRaidEventCount)
                {
                    // Counts this retry: with the limit of 1, a first encounter reply at count 0
                    // reposts and sets 1, and a second one at count 1 goes on to getRaidEventList.
                    checkRaidEventCount++;
                    checkRaidEvent();
                }
                else
                {
                    getRaidEventList();
                }
                break;

            case PacketBase.Result.no_event_e:
            case PacketBase.Result.event_not_found_e:
                endGetProc(END_CODE_NO_EVENT);
                break;

            case PacketBase.Result.check_interval_e:
                // 最終更新時刻を超えていない場合、チェックする必要はないのでそのままイベント取得
                getRaidEventList();
                break;

            case PacketBase.Result.success_e:
                // Kept for afterGetEventList and the boss appearance, which read encount,
                // eventType and raidBossList from it.
                checkRaidEventInfo = packet.Server.JsonDecode<Raid.CheckRaidEventInfo>(result_data);
                getRaidEventList();
                break;
            case PacketBase.Result.network_error_e:
            case PacketBase.Result.unknown_error_e:
                eventErrorCommonProcess();
                break;

            default:
                endGetProc(END_CODE_NET_ERROR);
                break;
            }
        }

        /// <summary>
        /// Runs once per frame in bossAppearance_e; each case advances appearPhase only when its
        /// wait is over, and animation_e idles until EndSubSceneNotify moves it on.
        /// </summary>
        private void raidBossAppearanceProc()
        {
            switch (appearPhase)
            {
            case AppearancePhase.start_e:
                sceneExitServerAccess();
                setBlackFadeOut(0.5f);
                appearPhase = AppearancePhase.beforeAnimation_e;
                break;

            case AppearancePhase.beforeAnimation_e:
                if (sceneIsBlackFadeEnd())
                {
                    entryBossAppearance(checkRaidEventInfo);
                    appearPhase = AppearancePhase.animation_e;
                }
                break;

            case AppearancePhase.animation_e:
                break;

            case AppearancePhase.afterAnimation_e:
                if (sceneIsBlackFadeEnd())
                {
                    // Without a boss event type or boss list, no dialog opens and the fetch ends
                    // as a current raid.
                    if ((EventCommon.isEventType_Boss(checkRaidEventInfo.eventType))
                     && (null != checkRaidEventInfo.raidBossList)
                    )
                    {
                        //bossCommingWithBossName={0}がやってきた！
                        sceneDialogBox(
                            "bossCommingWithBossName",
                            (DialogBoxBase dlg, string key, int idx) =>
                            {
                                endGetProc((0 != idx) ? END_CODE_TO_EVENT : END_CODE_NOW_RAID);
                            },
                            null, 
                            checkRaidEventInfo.raidBossList[0].BossName
                        );
                    }
                    else
                    {
                        endGetProc(END_CODE_NOW_RAID);
                    }

                    // Parks the sub-machine so the dialog is opened once; phase stays
                    // bossAppearance_e until endGetProc sets idle.
                    appearPhase = AppearancePhase.animationEnd_e;
                }
                break;
            }
        }

        /// <summary>
        /// Starts the encounter scene with the check result and hides the common views and title
        /// bar buttons; EndSubSceneNotify shows the common views again when the scene ends.
        /// </summary>
        private void entryBossAppearance(Raid.CheckRaidEventInfo checkRaidEventInfo)
        {
            cancalableScene = entrySubScene<RaidbossEncounter>(new RaidbossEncounter.Param(checkRaidEventInfo, _uiTrs));

            // ステータス非表示
            setCommonViewHide(true);
            if (null != titleBar)
            {
                titleBar.SetButtonVisible(false, false);
            }
        }

        private void getPvPEventList()
        {
            packet.Delegate = getPvPEventListDelegate;
            packet.InitPacket();
            packet.post("GetPvPEventList", false, false, null, false);
        }

        void getPvPEventListDelegate(PacketBase.Result resultCode, string result_data)
        {
            // The server access display is closed on every reply, before the result is examined.
            sceneExitServerAccess();
            switch (resultCode)
            {
            case PacketBase.Result.network_error_e:
            case PacketBase.Result.unknown_error_e:
                eventErrorCommonProcess();
                break;
            case PacketBase.Result.user_not_found_e:
            case PacketBase.Result.event_not_found_e:
                endGetProc(END_CODE_NO_EVENT);
                break;
            case PacketBase.Result.success_e:
                pvpEventList = packet.Server.JsonDecode<PvP.PvPEventList>(result_data);
                PvP.SetPvPEventList(pvpEventList, eventInfo);
                endCode = END_CODE_NOW_PVP;
                phase = Phase.afterGetEventList_e;
                break;
            default:
                endGetProc(END_CODE_NET_ERROR);
                break;
            }
        }

        /// <summary>
        /// Chooses the follow-up request by event type: PvP goes to GetPvPEventList, any other
        /// valid type to CheckRaidEvent; a missing or invalid event ends with END_CODE_NO_EVENT.
        /// </summary>
        private void getCurrentEventList()
        {
            if (null != eventInfo && eventInfo.isEventType_Valid())
            {
                if (eventInfo.isEventType_PvP())
                {
                    getPvPEventList();
                }
                else
                {
                    checkRaidEvent();
                }
                phase = Phase.waitGetCurrentEventList_e;
            }
            else
            {
                endGetProc(END_CODE_NO_EVENT);
            }
        }

        /// <summary>
        /// Reached after a raid or PvP list arrives; endCode was already set by that delegate and
        /// is kept.
        /// </summary>
        private void afterGetEventList()
        {
            sceneExitServerAccess();

            // checkRaidEventInfo is cleared when each request starts, so only this fetch's check
            // can trigger the boss appearance.
            if ((null != checkRaidEventInfo) && (0 != checkRaidEventInfo.encount))
            {
                // A nonzero encount plays the boss appearance before the fetch is reported as
                // finished.
                phase = Phase.bossAppearance_e;
                appearPhase = AppearancePhase.start_e;
            }
            else
            {
                phase = Phase.idle_e;
            }
        }

        /// <summary>
        /// Common finish: records the code and closes the server access display. A network error
        /// opens NetworkErrorHandler with the failed packet and leaves the phase unchanged, so
        /// callers keep getting null until the handler's end is processed; every other code
        /// finishes at once.
        /// </summary>
        private void endGetProc(int code)
        {
            endCode = code;

            sceneExitServerAccess();

            if (code == END_CODE_NET_ERROR)
            {
                entrySubScene<NetworkErrorHandler>(packet);
            }
            else
            {
                phase = Phase.idle_e;
            }
        }
        #endregion

        /// <summary>
        /// Shared handler for network and unknown errors on every request. While
        /// EventErrorTimer.checkValidIgnoreErrorTime(600) holds, the error is treated as no event
        /// without asking; otherwise a retry dialog decides.
        /// </summary>
        void eventErrorCommonProcess()
        {
            if (EventErrorTimer.checkValidIgnoreErrorTime(600))
            {
                endGetProc(END_CODE_NO_EVENT);
                return;
            }
            sceneExitServerAccess();
            //confirmContinueEventError=イベント情報取得時に通信エラー\nリトライしますか？
            sceneDialogBox(
                "confirmContinueEventError",
                (DialogBoxBase dlg, string key, int btnIdx) =>
                {
                    sceneResume();
                    // Button 0 routes to NetworkErrorHandler through END_CODE_NET_ERROR; any other
                    // button gives up as no event and calls updateValidIgnoreErrorTime, which
                    // feeds the check above.
                    if (0 == btnIdx)
                    {
                        endGetProc(END_CODE_NET_ERROR);
                    }
                    else
                    {
                        endGetProc(END_CODE_NO_EVENT);
                        EventErrorTimer.updateValidIgnoreErrorTime();
                    }
                },
                null
            );
        }

        /// <summary>
        /// Shows or hides each shared view that exists; used around the boss encounter.
        /// </summary>
        void setCommonViewHide( bool isHide )
        {
            if( null != userStatus ) userStatus.Hide    = isHide;
            if( null != titleBar )   titleBar.Hide      = isHide;
            if( null != ticker )     ticker.Hide        = isHide;
            if( null != mainMenu )   mainMenu.Hide      = isHide;
        }
    }

    /**************************************************************************/

    public class Event_MyInformation : PrefabWindowBase
    {
        /// <summary>
        /// Backed by the UIPanel added in awakeWindow: hidden means the panel is missing or
        /// disabled, and setting Hide without a panel does nothing.
        /// </summary>
        public override bool Hide
        {
            get
            {
                return ((null == panel) || (false == panel.enabled));
            }
            set
            {
                if (null != panel)
                {
                    panel.enabled = (false == value);
                }
            }
        }

        /// <summary>
        /// Uses the background sprite's vertical scale as the window height, or 0 when no
        /// background widget exists.
        /// </summary>
        public float Height
        {
            get
            {
                UISlicedSprite background = getWidget<UISlicedSprite>("background");
                if (null == background)
                {
                    return 0.0f;
                }

                return background.transform.localScale.y;
            }
        }

        protected const string INVALID_VALUE = "-";
        protected const string LabelName_CountTop     = "count_top";
        protected const string LabelName_CountCenter  = "count_center";
        protected const string LabelName_CountBottom  = "count_bottom";
        protected const string LabelName_CountRank    = "count_rank";
        protected const string LabelName_StringTop    = "string_top";
        protected const string LabelName_StringCenter = "string_center";
        protected const string LabelName_StringBottom = "string_bottom";
        protected const string LabelName_StringRank   = "string_rank";

        private UIPanel panel;

        protected override void awakeWindow()
        {
            gameObject.layer = 8;
            panel = gameObject.AddComponent<UIPanel>();
        }

        protected override void updateWindow()
        {
        }
    }

    /**************************************************************************/
}
