/*
 * Lists raid bosses returned by the GetRaidHistoryList request for the current raid event.
 * AwakeScene prepares the list view, the title bar and a PacketBase whose callback is
 * getRaidHistoryListDelegate. StartScene sets the banner and posts the request with the raid id.
 * On success the callback fills and eases in the list and moves to dispList_e, the only phase
 * where the title buttons act. Selecting a boss opens Participant and the right button opens
 * RaidInformation; when either ends, the list eases back in. Leaving eases the list out, and the
 * scene exits once that tween stops.
 */
using ObneRix.Event;

namespace ObneRix.Quest
{
    public class RaidHistory : RaidBase
    {
        private const string TITLE_NAME = "title_event";

        private const string TICKER_HISTORY = "raidHistory";

        private enum Phase
        {
            connect_e,
            dispList_e,
            dispRaidInformation_e,
            dispParticipant_e,
            exit_e
        }

        /// <summary>
        /// Input is ignored in connect_e until the server reply has been handled.
        /// </summary>
        private Phase phase = Phase.connect_e;
        private RaidBossListView blView = null;
        private PacketBase packet = null;

        private Event.Raid.RaidEventList raidEventList = null;
        private Event.Raid.RaidHistoryList historyList = null;

        //===================================================================
        //	ABSTRACT
        //===================================================================

        protected override void AwakeScene()
        {
            listItemPrefab = SceneBase._guiMng.LoadUI("Raid/RaidBoss_Information");
            packet = gameObject.AddComponent<PacketBase>();
            packet.Delegate = getRaidHistoryListDelegate;

            initTitleBar(TITLE_NAME, titleButtonDelegate, true, true);
            ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.detail_e);

            blView = initListView<RaidBossListView>();
        }

        protected override void StartScene()
        {
            raidEventList = Event.Raid.GetRaidEventList();

            // Both title buttons stay disabled until getRaidHistoryListDelegate runs.
            ModeQuestMenu.titleBar.SetButtonEnable(false, false);

            // バナーの取得
            if (!string.IsNullOrEmpty(raidEventList.bannerHistory)) {
                // 画像を取得済みならバナー画像セット
                Banner bannerResult = getBanner(raidEventList.bannerHistory);
                if (bannerResult != null) {
                    setBanner(bannerResult);
                } else {
                    // When the banner is not cached yet, GetBanner fetches it and
                    // EndSubSceneNotify sets it when that sub-scene ends.
                    entrySubScene<GetBanner>(
                        new GetBanner.Param { filename = raidEventList.bannerHistory, path = "/banner_raid" }
                        );
                }
            }
            else {
                setBanner(null);
            }

            // The server-access state entered here is left in getRaidHistoryListDelegate on
            // success and on failure alike.
            sceneEnterServerAccess();
            packet.InitPacket();
            packet.SetParam("raid_id", raidEventList.raidId);
            packet.post("GetRaidHistoryList");

            // フッター表示
            ModeQuestMenu.ticker.setMessage("");

            phase = Phase.connect_e;
        }

        protected override void UpdateScene()
        {
            switch( phase ) {
            case Phase.connect_e:
                break;
            case Phase.dispList_e:
                blView.listItemUpdate();
                break;
            case Phase.dispRaidInformation_e:
                break;
            case Phase.dispParticipant_e:
                break;
            case Phase.exit_e:

                // Waits for the ease-out started by the left title button before leaving with end
                // code 0.
                if( blView.IsTweening == true ) {
                    return;
                }

                menuExit( new SceneBase.EndResult(0) );
                break;
            }
        }
        protected override void DestroyScene()
        {
            listItemPrefab = null;
        }

        protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
        {
            System.Type endSceneType = endScene.GetType();
            // The banner can finish loading before or after the list arrives. It is shown here
            // only if the list is already displayed; otherwise the success path of
            // getRaidHistoryListDelegate shows it.
            if(endSceneType == typeof(GetBanner))
            {
                RaidBase.Banner banner = getBannerHandler(result);
                setBanner(banner);

                if (phase == Phase.dispList_e)
                {
                    showBanner(true);
                }
            }
            else{
                // Any other sub-scene ending restores this scene's title bar handler and enables
                // both buttons. Only RaidInformation and Participant bring the list back, each
                // easing it in backward. The ticker is refreshed in every case.
                ModeQuestMenu.titleBar.OnClickHandler = titleButtonDelegate;
                ModeQuestMenu.titleBar.SetButtonEnable(true, true);

                if (endSceneType == typeof(RaidInformation))
                {
                    transitionRaidBossList(true);
                }
                else if (endSceneType == typeof(Participant))
                {
                    transitionRaidBossList(true);
                }
                setTickerMessage(TICKER_HISTORY);
            }
            return;
        }


        /// <summary>
        /// Both sides act only while the list is displayed, so presses during loading, tweens or
        /// sub-scenes are ignored. The method returns false in every case.
        /// </summary>
        private bool titleButtonDelegate( MenuTitleBar.Button buttonSide )
        {
            bool result = false;
            switch( buttonSide ) {
            case MenuTitleBar.Button.left_e:
                if( phase == Phase.dispList_e ) {
                    easeDir = EaseDirection.backward_e;
                    easeOutListView(blView);
                    phase = Phase.exit_e;
                }
                break;

            case MenuTitleBar.Button.right_e:
                if (phase == Phase.dispList_e)
                {
                    transitionEventInformation();
                }
                break;
            }
            return result;
        }

        /// <summary>
        /// Expects item to be a RaidBossListItem, whose Info is passed to Participant.
        /// </summary>
        protected override bool raidBossSelectDelegate(UIMessage instance, ListViewItem item)
        {
            RaidBossListItem selectItem = item as RaidBossListItem;
            Event.Raid.RaidBossInfo bossInfo = selectItem.Info;

            transitionParticipantList(bossInfo);

            SoundManager.PlaySE(SoundManager.SEID.ok_e);
            return true;
        }


        /// <summary>
        /// Buttons are re-enabled before the result is checked, so the left button also works after
        /// an error. On success the decoded history fills the view from index 0. Any other result
        /// enters NetworkErrorHandler, and the phase stays connect_e.
        /// </summary>
        private void getRaidHistoryListDelegate(PacketBase.Result resultCode, string result_data)
        {
            ModeQuestMenu.titleBar.SetButtonEnable(true, true);	// 左ボタン有効化

            sceneExitServerAccess();
            switch (resultCode) {
                case PacketBase.Result.success_e:		// 成功
                historyList = packet.Server.JsonDecode<Event.Raid.RaidHistoryList>(result_data);
                    makeHistoryList(blView, historyList, 0);
                    easeInListView(blView);

                    showBanner(true);
                    setTickerMessage(TICKER_HISTORY);
                    phase = Phase.dispList_e;
                    break;
                default:							// 失敗
                case PacketBase.Result.network_error_e:	// 通信エラー
                    entrySubScene<NetworkErrorHandler>(packet);
                    break;
            }
        }

        /// <summary>
        /// Eases the list out forward and opens RaidInformation; the banner is left as it is.
        /// </summary>
        private void transitionEventInformation()
        {
            easeDir = EaseDirection.forward_e;
            easeOutListView(blView);
            entrySubScene<RaidInformation>();

            phase = Phase.dispRaidInformation_e;
        }


        /// <summary>
        /// isBack only picks the ease direction; both callers here pass true.
        /// </summary>
        private void transitionRaidBossList(bool isBack)
        {
            easeDir = isBack ? EaseDirection.backward_e : EaseDirection.forward_e;
            easeInListView(blView);

            showBanner(true);
            allUIEnabled(true);
            ModeQuestMenu.titleBar.SetButtonEnable(true, true);
            ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.detail_e);

            phase = Phase.dispList_e;
        }

        private void transitionParticipantList(Event.Raid.RaidBossInfo bossInfo)
        {
            easeDir = EaseDirection.forward_e;
            easeOutListView(blView);
            showBanner(false);

            entrySubScene<Participant>(
                new Participant.ParticipantParam { raidId = raidEventList.raidId, bossInfo = bossInfo });
            phase = Phase.dispParticipant_e;
        }

        /// <summary>
        /// Only TICKER_HISTORY gets a parameter: the maximum boss count from the loaded history, or
        /// "0" before any history has arrived. Other keys are sent with an empty parameter.
        /// </summary>
        private void setTickerMessage( string key )
        {
            string param = "";
            switch( key ) {
            case TICKER_HISTORY:
                uint num = (historyList != null) ? historyList.raidBossMaxNum : 0;
                param = num.ToString();
                break;

            }
            ModeQuestMenu.ticker.setMessage(key, param);
        }

    }
}
