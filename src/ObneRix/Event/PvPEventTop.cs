/*
 * Runs the PvP event's top screen, which fetches the event list from the server and shows a player
 * info window, a banner image and a scrolling arena list. pvpEventList holds the shared state: the
 * server response replaces it, and IsInSession, TotalRanking, the info window, the banner and the
 * arena list all read it. Tapping an arena checks it and pushes the PvPSelectOpponent sub-scene.
 * That sub-scene's result comes back through endSubSceneNotify, and a chosen opponent makes the
 * top screen exit with the arena and opponent. The banner is fetched through a GetBanner sub-scene
 * only when its file name changes, and its result returns through the same notify method.
 */
using UnityEngine;

namespace ObneRix.Event
{
    public class PvPEventTop : EventTopBase
    {
        /// <summary>
        /// Top and bottom margins handed to the arena list view in createHomeUI.
        /// </summary>
        private const float ARENA_LIST_TOP_MARGIN = 10.0f;
        private const float ARENA_LIST_BOTTOM_MARGIN = 70.0f;

        /// <summary>
        /// Input to this screen; selectedArenaId is looked up in the cached event list by
        /// initializeEventTop to restore a previous arena choice.
        /// </summary>
        public new class PvPTopParam : EventTopBase.EventTopParam
        {
            public string selectedArenaId;
        }

        /// <summary>
        /// Result passed to menuExit: code 0 from exitEventTop carries the chosen arena and
        /// opponent, code 1 from the notice back button carries neither.
        /// </summary>
        public new class PvPTopReturn : SceneBase.EndResult
        {
            public PvP.PvPArenaInfo selectedArena;
            public PvP.OpponentInfo opponentInfo;

            public PvPTopReturn(int code)
                : base(code)
            {
                selectedArena = null;
                opponentInfo = null;
            }
        }

        /// <summary>
        /// Set to selectOpponent_e only when the opponent sub-scene is pushed; processSelectEvent
        /// takes no action in either phase.
        /// </summary>
        private enum SelectPhase
        {
            selectArena_e,
            selectOpponent_e
        }

        //イベントの進行状況
        private SelectPhase phase;

        /// <summary>
        /// PvPイベント情報。通信エラーなどでデータがなければ初期値のまま
        /// </summary>
        private PvP_Event_MyInformation infoWindow = null;
        private PvP.PvPArenaInfo selectArenaInfo = null;
        private PvP.OpponentInfo selectOpponentInfo = null;
        private PvP.PvPEventList pvpEventList = null;
        private EventPrefab.ImageObject eventTopImage;
        /// <summary>
        /// File name of the texture now shown, compared with pictureTop so an unchanged banner is
        /// not fetched again.
        /// </summary>
        private string currentImageName;

        //----------------------------------
        protected override bool IsInSession
        {
            get
            {
                // False while no list has been loaded or after a failed fetch cleared it.
                return pvpEventList != null
                    && pvpEventList.IsInSession;
            }
        }

        protected override int TotalRanking
        {
            get
            {
                // Falls back to 0 with no list, which startEventInformation treats as inside its 0
                // to 100 band.
                return pvpEventList == null ? 0 : pvpEventList.ranking;
            }
        }

        //------------------------------------
        protected override void initializeEventTop()
        {
            // The input may be null when the screen is entered without a previous selection.
            PvPTopParam inData = getIO<PvPTopParam>();

            listItemPrefab = loadPvPPrefab("ArenaList");
            elView = initListView<PvPArenaListView>();

            // Uses the list cached through PvP.SetPvPEventList on an earlier visit, so a returning
            // screen can resolve the arena id before any new fetch.
            pvpEventList = PvP.GetPvPEventList();

            if (pvpEventList != null
                && inData != null)
            {
                // Left null when either the cached list or the input is missing.
                selectArenaInfo = pvpEventList.GetArenaInfo(inData.selectedArenaId);
            }
        }

        protected override void startEventTop()
        {
            // Returns at once if the list is not loaded yet; the fetch callback calls
            // getEventTopImage again once data arrives.
            getEventTopImage();
        }

        protected override void exitEventTop()
        {
            // Code 0 marks a normal exit, and the return carries whatever arena and opponent were
            // chosen, which may be null.
            PvPTopReturn retData = new PvPTopReturn(0);

            retData.selectedArena = selectArenaInfo;
            retData.opponentInfo = selectOpponentInfo;

            menuExit(retData);
        }

        protected override bool startTransition(EventTransitionParam.MenuId menuId)
        {
            /* Nop */
            return false;
        }

        protected override void processSelectEvent()
        {
            switch (phase)
            {
                case SelectPhase.selectArena_e:
                    /* Do Nothing */
                    break;

                case SelectPhase.selectOpponent_e:
                    /* Do Nothing */
                    break;
            }
        }

        protected override bool endSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
        {
            // Sub-scenes are told apart by exact runtime type, and a true return means the result
            // was handled here.
            System.Type subType = endScene.GetType();
            int endCode = result.EndCode;
            bool ret = false;

            if (typeof(GetBanner) == subType)
            {
                getEventTopImageProc(result);
                ret = true;
            }
            else if (typeof(PvPSelectOpponent) == subType)
            {
                // The cast yields null for any other result type, in which case the earlier
                // opponent choice is kept.
                PvPSelectOpponent.Output output = result as PvPSelectOpponent.Output;

                if (output != null)
                {
                    selectOpponentInfo = output.opponentInfo;
                }

                switch (endCode)
                {
                    // Back from opponent selection redisplays the arena list using the backward
                    // transition.
                    case 0:
                        //対戦相手選択画面 戻るボタン
                        transitionSelectEvent(true);
                        break;

                    // Confirm with no opponent returns to the arena list instead of leaving the
                    // top screen.
                    case 1:
                        //決定ボタン
                        if (output.opponentInfo == null)
                        {
                            transitionSelectEvent(true);
                        }
                        else
                        {
                            transitionExitTop();
                        }
                        break;

                    // Leaves the event top directly with code 1 and no selection, bypassing
                    // exitEventTop.
                    case 2:
                        //イベントお知らせ戻るボタン
                        menuExit(new PvPTopReturn(1));
                        break;
                }

                ret = true;
            }

            return ret;
        }

        protected override void setMultiAspect()
        {
            if (null != infoWindow)
            {
                // Anchors the info window to the top edge and the history button to the bottom;
                // createHomeUI calls this after both may exist.
                SceneBase._screen.setMultiAspectTop(infoWindow.gameObject);
            }

            if (historyButton != null)
            {
                SceneBase._screen.setMultiAspectBottom(historyButton.go);
            }
        }

        //-------------画面生成
        protected override void createHomeUI()
        {
            GameObject go;

            // Vertical space taken by the info window plus 1, by which the list is moved down and
            // its clip area shortened.
            float infoWindowPos = 0.0f;

            go = loadEventUI(EventPrefab.GetEventTop(), _uiTop);

            infoWindow = go.AddComponent<PvP_Event_MyInformation>();
            // Kept hidden until startSelectEvent shows it with the list.
            infoWindow.Hide = true;
            infoWindow.SetInfo(pvpEventList, eventInfo);
            infoWindowPos += infoWindow.Height + 1f;

            {
                Vector3 lbPos = elView.Position;
                Vector4 clipRange = elView.ClipRange;
                // Example: clip height 600 and window height 100 give infoWindowPos 101, visible
                // height 499, clip centre y -248.5 and the list moved down 101.
                float visibleHeight = clipRange.w - infoWindowPos;

                lbPos.y -= infoWindowPos;

                clipRange.y = (visibleHeight * -0.5f) + 1f;
                clipRange.w = visibleHeight;

                elView.Position = lbPos;
                elView.ClipRange = clipRange;
                elView.MarginTopPos = ARENA_LIST_TOP_MARGIN;
                elView.MarginBottomPos = ARENA_LIST_BOTTOM_MARGIN;

                adjustListViewScrollBar(elView, 0.8f);
            }

            go = loadEventUI(EventPrefab.GetImageObject(), null);
            eventTopImage = new EventPrefab.ImageObject(go);
            // Placed at the bottom of the event area with a bottom pivot so the banner grows
            // upward from there.
            eventTopImage.position = new Vector3(0, EventAreaTop - EventAreaHeight, 30f);
            eventTopImage.pivot = UIWidget.Pivot.Bottom;
            setMultiAspect();
        }

        protected override void showEventTopUI(bool isShow)
        {
            if (historyButton != null)
            {
                VersionUtility.SetActive(historyButton.go, isShow);
            }

            if (eventTopImage != null)
            {
                VersionUtility.SetActive(eventTopImage.go, isShow);
            }

            if (null != infoWindow)
            {
                infoWindow.Hide = !isShow;
            }
        }

        //---------- 通信
        protected override void startGetEventList()
        {
            sceneEnterServerAccess();

            // The delegate is set before posting so the reply reaches getPvPEventListDelegate.
            packet.Delegate = getPvPEventListDelegate;
            packet.InitPacket();
            packet.post("GetPvPEventList");

            setPhase(Phase.getEventList_e);
        }

        private void getPvPEventListDelegate(PacketBase.Result resultCode, string result_data)
        {
            sceneExitServerAccess();

            // Cleared first so any outcome other than success leaves no stale list, making
            // IsInSession false and TotalRanking 0.
            pvpEventList = null;

            switch (resultCode)
            {
                case PacketBase.Result.success_e:
                    pvpEventList = packet.Server.JsonDecode<PvP.PvPEventList>(result_data);
                    // Stored with eventInfo through PvP.SetPvPEventList; initializeEventTop reads
                    // it back through PvP.GetPvPEventList.
                    PvP.SetPvPEventList(pvpEventList, eventInfo);

                    if (infoWindow != null)
                    {
                        infoWindow.SetInfo(pvpEventList, eventInfo);
                    }

                    //データ更新に伴ってイベントの画像のURLもかわるかもしれないので。
                    getEventTopImage();

                    // Passes true when the screen is being returned to, so the list eases in with
                    // the backward direction.
                    transitionSelectEvent(easeDir == EaseDirection.backward_e);
                    break;

                case PacketBase.Result.no_event_e:
                    // With no event the stored list is null, yet the selection screen is still
                    // entered.
                    PvP.SetPvPEventList(pvpEventList, eventInfo);
                    transitionSelectEvent(easeDir == EaseDirection.backward_e);
                    break;

                default:
                    // Any other result is handed with the packet to NetworkErrorHandler.
                    entrySubScene<NetworkErrorHandler>(packet);
                    break;
            }
        }

        //------- シーン移行時の処理
        //イベント情報・ランキング情報画面遷移処理
        protected override void startEventInformation(bool isToRanking)
        {
            EventInformationBase.MenuId menuId = EventInformationBase.MenuId.information_e;

            if (isToRanking == true)
            {
                // Ranks outside 0 to 100 open the friend ranking: 150 or -1 give rankingFriend_e,
                // while 37 or 0 give rankingAll_e.
                if (TotalRanking < 0
                    || 100 < TotalRanking)
                {
                    menuId = EventInformationBase.MenuId.rankingFriend_e;
                }
                else
                {
                    menuId = EventInformationBase.MenuId.rankingAll_e;
                }
            }

            entrySubScene<Event.PvPEventInformation>(new EventInformationBase.InfoParam(eventInfo, menuId));
        }

        protected override bool startSelectEvent(bool isBack)
        {
            // When a refresh is needed it starts the fetch and returns false; the fetch callback
            // calls transitionSelectEvent, which comes back here with fresh data.
            if (PvP.IsNeedUpdatePvPEventList() == true)
            {
                startGetEventList();
                return false;
            }

            if (null != infoWindow)
            {
                infoWindow.Hide = false;
            }

            if (eventInfo != null
                && eventInfo.isEventType_PvP() == true)
            {
                // The arena list is built only for events of PvP type, yet the list view eases in
                // regardless.
                makeArenaList(elView, pvpEventList);
            }

            easeInListView(elView);

            // Any earlier arena choice is dropped each time the list is shown.
            selectArenaInfo = null;

            //ティッカーメッセージを設定
            ModeQuestMenu.ticker.setMessage("pvpTop");

            return true;
        }

        protected override void startEventHistory()
        {
        }

        //----------
        private void transitionOpponentSelect(PvP.PvPArenaInfo info)
        {
            // An event that has already ended sends the player to the event information screen
            // instead of opponent selection.
            if (pvpEventList.IsInSession == false)
            {
                /* 終了してた */
                transitionEventInformation(false);
                return;
            }

            selectArenaInfo = info;

            // A null arena counts as a cancel and redisplays the list with the forward transition.
            if (info == null)
            {
                /* 選択キャンセル */
                transitionSelectEvent(isBack:false);
                return;
            }

            // Hides the list and top UI before pushing PvPSelectOpponent with the arena as its
            // parameter.
            easeDir = EaseDirection.forward_e;

            easeOutListView(elView);
            showEventTopUI(false);

            entrySubScene<PvPSelectOpponent>(info);
            phase = SelectPhase.selectOpponent_e;
        }

        private void getEventTopImage()
        {
            // Skips when no list is loaded or the banner name is unchanged.
            if (pvpEventList == null || currentImageName == pvpEventList.pictureTop)
            {
                return;
            }

            // Skips while a banner download is already running; a later call picks up any newer
            // name.
            if (getSubScene<GetBanner>() != null)
            {
                return;
            }

            // An empty name clears the banner instead of requesting a file.
            if (string.IsNullOrEmpty(pvpEventList.pictureTop))
            {
                eventTopImage.texture = null;
                currentImageName = null;
            }
            else
            {
                GetBanner.Param param = new GetBanner.Param();
                param.path = "/pvp/image";
                param.filename = pvpEventList.pictureTop;

                entrySubScene<GetBanner>(param);
            }
        }

        private void getEventTopImageProc(SceneBase.EndResult result)
        {
            GetBanner.Result retData = result as GetBanner.Result;
            // A failed download (EndCode not 0) keeps the old texture and name, so the next
            // getEventTopImage tries again.
            if (retData == null || eventTopImage == null)
            {
                return;
            }

            if (retData.EndCode != 0)
            {
                return;
            }
            eventTopImage.texture = retData.Texture;
            currentImageName = retData.Filename;
        }

        private void makeArenaList(EventListViewBase listView, PvP.PvPEventList info)
        {
            if (null != info)
            {
                // The filter accepts every arena, so the whole arenaList is listed.
                EventBase.JudgeDelegate<PvP.PvPArenaInfo> judge =
                    delegate(PvP.PvPArenaInfo pi)
                    {
                        return true;
                    };

                makeListWithArray<PvPArenaListItemInfo, PvP.PvPArenaInfo>(listView, info.arenaList, judge);

                // createArenaListItem is the factory the list view uses to create rows.
                listView.setListViewRange(createArenaListItem);
            }
        }

        private PvPArenaListItem createArenaListItem(EventListViewBase listView)
        {
            PvPArenaListItem item;

            // Rows are named by the running item count padded to three digits, for example 7
            // becomes "007".
            item = listView.createItem<PvPArenaListItem>(listView.ItemCount.ToString("000"), listItemPrefab);
            item.ClickDelegate = arenaSelectCallback;

            return item;
        }

        private bool arenaSelectCallback(UIMessage instance, ListViewItem item)
        {
            PvPArenaListItem arenaItem = item as PvPArenaListItem;
            PvP.PvPArenaInfo arenaInfo = arenaItem.Info;

            EndCheckReason endCheckReason;

            // A failed check means the arena data is out of date, so the list is fetched again;
            // the reason is not read, and the sound and true return happen either way.
            if (PvP.CheckSelectArena(arenaInfo, out endCheckReason) == true)
            {
                transitionOpponentSelect(arenaInfo);
            }
            else
            {
                //アリーナ情報が古いので情報取得処理
                startGetEventList();
            }

            SoundManager.PlaySE(SoundManager.SEID.ok_e);

            return true;
        }
    }
}
