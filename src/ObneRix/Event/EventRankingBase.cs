/*
 * Drives an event ranking screen as a phase state machine that eventUpdateScene advances each
 * frame. SetRankingMode eases the list out; then getRankingList either reuses a cached list
 * younger than 60 seconds or posts the mode's API and waits in connect_e for
 * getRankingListDelegate. A successful response is sorted and passed to transitionRankingList,
 * which rebuilds the rows, updates the banner and eases the list back in before rows update in
 * dispList_e. Tapping a row eases the list out and opens a MonsterDisplay sub scene; when that
 * scene ends, EndSubSceneNotify eases the list back in. Subclasses supply the two API names and
 * may add request parameters in setApiParam.
 */
using UnityEngine;
using System;

//=====================================================================================
// class EventRankingBase
//=====================================================================================
namespace ObneRix.Event
{
    /// <summary>
    /// Subclasses provide ApiNameRankingAll and ApiNameRankingFriend; everything else about
    /// fetching, caching and display is handled here.
    /// </summary>
    public abstract class EventRankingBase : EventBase
    {
//  public　
        public enum RankingMode : int
        {
            /// <summary>
            /// Values double as indices into modeInfo, whose size comes from the enum's value
            /// count, so they must stay contiguous from 0; none_e has no API and ends any fetch in
            /// nop_e.
            /// </summary>
            none_e = 0,
            all_e,
            friend_e,
        }
        public delegate void OnTransitionMonsterDisplay();
//  protected
        protected class ModeInfo
        {
            /// <summary>
            /// Null for none_e, which makes getRankingList stop in nop_e instead of posting.
            /// </summary>
            public string apiName = null;
            /// <summary>
            /// While empty, updateBanner starts no banner download, and EndSubSceneNotify only
            /// accepts a banner whose filename equals this value.
            /// </summary>
            public string bannerName = string.Empty;
            /// <summary>
            /// Cached decoded response; together with lastUpdateList it decides whether
            /// getRankingList can skip the request.
            /// </summary>
            public RankingList rankingList = null;
            /// <summary>
            /// Sent as the mid_rank parameter with every request for this mode; starts at -1.
            /// </summary>
            public int lastGetMidRank = -1;
            /// <summary>
            /// Only read when rankingList is non-null, so the MinValue start never reaches the age
            /// check.
            /// </summary>
            public System.DateTime lastUpdateList = System.DateTime.MinValue;
            public TimeSpan updateInterval = TimeSpan.Zero;

            public ModeInfo(string _apiName, TimeSpan _interval)
            {
                apiName = _apiName;
                updateInterval = _interval;
            }
        }
        /// <summary>
        /// Read once in eventEntryScene to build modeInfo.
        /// </summary>
        protected abstract string ApiNameRankingAll { get; }
        protected abstract string ApiNameRankingFriend { get; }
        /// <summary>
        /// Built in eventEntryScene; every access indexes it with (int)rankingMode.
        /// </summary>
        protected ModeInfo[] modeInfo = null;
//  private
        //===============================================
        // 演出フェイズ
        //===============================================
        enum Phase : int
        {
            /// <summary>
            /// connect_e waits for the response. Each wait phase waits for the rlView tween to
            /// finish before acting, and exit_e ends the scene after the ease-out.
            /// </summary>
            nop_e = 0,
            connect_e,
            waitDispList_e,
            dispList_e,
            waitDispMonster_e,
            dispMonster_e,
            waitEaseOut_e,
            exit_e,
        }
        /// <summary>
        /// Compared with seconds since lastUpdateList: a list fetched 45 seconds ago is reused, and
        /// one 60 seconds or older is fetched again.
        /// </summary>
        const int LIST_UPDATE_INTERVAL = 60;            // 60秒
        const float UI_MARGIN_SIZE_Y = 97.0f;           // リストビュー端のマージン
        Phase phase = Phase.nop_e;
        RankingMode rankingMode = RankingMode.none_e;
        EventRankingListView rlView = null;
        MonsterDisplay monsDispScene = null;
        PacketBase packet = null;
        /// <summary>
        /// True from transitionMonsterDisplay until the MonsterDisplay end notification arrives.
        /// </summary>
        bool isViewMonsterDisplay = false;
        /// <summary>
        /// Optional callback invoked right after the monster display sub scene is entered.
        /// </summary>
        OnTransitionMonsterDisplay transitonMonster = null;
        /// <summary>
        /// Set when a row is tapped, and consumed once the list has finished easing out in
        /// waitDispMonster_e.
        /// </summary>
        RankingUser selectUser = null;

    //=====================================================================================
    // public
    //=====================================================================================
        //-------------------------------------------------------
        // Setters and Getters
        //-------------------------------------------------------
        public bool IsViewMonsterDisplay { get { return isViewMonsterDisplay; } }
        public OnTransitionMonsterDisplay OnTransitionMonster {
            set { transitonMonster = value; }
        }
        /// <summary>
        /// Dereferences rlView, which exists only after eventEntryScene has run.
        /// </summary>
        public bool IsTweening { get { return rlView.IsTweening; } }

        //-------------------------------------------------------
        // ランキングモードを設定
        //-------------------------------------------------------
        public bool SetRankingMode(RankingMode mode)
        {
            // Refused while a request is in flight or any dialog is open, leaving the current mode
            // untouched.
            if (phase == Phase.connect_e || sceneDialogCount() > 0) {
                // いかなる通信中もランキングモードを切り替えることは禁止
                return false;
            }
            rankingMode = mode;
            switch (mode)
            {
              case RankingMode.none_e:
                break;
              case RankingMode.all_e:
                break;
              case RankingMode.friend_e:
                // Only friend mode sets the ticker here; all mode sets it later in createRankingUI
                // from the aggregation date.
                ModeQuestMenu.ticker.setMessage("eventRankingModeFriend");
                break;
              default:
                return false;
            }
            // After this ease-out finishes, waitEaseOut_e calls getRankingList for the new mode;
            // for none_e that ends in nop_e.
            easeDir = EaseDirection.forward_e;
            easeOutListView(rlView);
            phase = Phase.waitEaseOut_e;
            return true;
        }

        public bool ExitFromInfomation()
        {
            // Only allowed while the list is shown; once the ease-out ends, exit_e calls menuExit
            // with result 0.
            if (phase != Phase.dispList_e)
                return false;

            if (phase != Phase.exit_e) {
                easeOutListView(rlView);
                phase = Phase.exit_e;
            }
            return true;
        }
        //------------------------------------------
        // ランキングシーン終了通知
        //------------------------------------------
        public void ExitMonsterDisplay()
        {
            // Ignored unless the monster display is active; the list is eased back in by
            // EndSubSceneNotify when the MonsterDisplay scene ends, not here.
            if (phase != Phase.dispMonster_e) {
                return;
            }
            if (monsDispScene != null) {
                monsDispScene.Exit();
                monsDispScene = null;
            }
        }
        //-------------------------------------------------------
        // オフセット指定
        //-------------------------------------------------------
        public void SetOffset(float offset)
        {
            rlView.MarginTopPos = offset;
        }

    //=====================================================================================
    // EventBase
    //=====================================================================================
        //-------------------------------------------------------
        // eventStart
        //-------------------------------------------------------
        protected override void eventEntryScene()
        {
            // This prefab is used by createRankingListItem for every row.
            listItemPrefab = loadEventPrefab(EventPrefab.GetRankingList());
            // PacketBase準備
            packet = gameObject.AddComponent<PacketBase>();

            // ランキング設定
            modeInfo = new ModeInfo[Enum.GetValues(typeof(RankingMode)).Length];
            // none_e gets no API and a maximum interval; the two real modes get their subclass API
            // names.
            modeInfo[(int)RankingMode.none_e] = new ModeInfo(null, TimeSpan.MaxValue);
            modeInfo[(int)RankingMode.all_e] = new ModeInfo(ApiNameRankingAll, TimeSpan.Zero);
            modeInfo[(int)RankingMode.friend_e] = new ModeInfo(ApiNameRankingFriend, TimeSpan.Zero);

            // フレンド情報取得
            var account = SystemData.Account;
            // Static, so all ranking items compare against the same logged-in user id.
            EventRankingListItem.GameuserId = account.gameuser_id;

            //--------------------------------------------------------------
            // リストビュー作成
            //--------------------------------------------------------------
            rlView = this.initListView<EventRankingListView>();
            // Margins start at zero size.
            rlView.SetMarginSize(0, 0);
            //--------------------------------------------------------------
            // ここまででランキングUI作成完了
            //--------------------------------------------------------------
        }

        //-------------------------------------------------------
        // eventUpdate
        //-------------------------------------------------------
        protected override void eventUpdateScene()
        {
            switch (phase)
            {
              case Phase.nop_e:
                break;
              case Phase.connect_e:
                // connect待ち
                break;
              // This phase sets no ticker or rows; it only waits for rlView to stop tweening and
              // then moves to dispList_e.
              case Phase.waitDispList_e:
                // リストビュー演出待ち
                if (rlView.IsTweening) {
                    break;
                }
                phase = Phase.dispList_e;
                break;
              // Rows are updated every frame only in this phase, so scrolling and recycling pause
              // during transitions.
              case Phase.dispList_e:
                // ランキング表示
                rlView.listItemUpdate();
                break;
              case Phase.waitDispMonster_e:
                if (rlView.IsTweening) {
                    break;
                }
                // transitionMonsterDisplay moves the phase to dispMonster_e, so the sub scene is
                // entered only once.
                transitionMonsterDisplay(selectUser);
                break;
              case Phase.waitEaseOut_e:
                if (rlView.IsTweening) {
                    break;
                }
                // getRankingList always leaves this phase itself (connect_e, nop_e, or
                // waitDispList_e through transitionRankingList), so it runs once per mode change.
                getRankingList();
                break;
              case Phase.exit_e:
                if( rlView.IsTweening) {    // ListViewアニメーション終了を待ちます
                    break;
                }
                menuExit(new SceneBase.EndResult(0));
                break;
            }
        }

        //-------------------------------------------------------
        // EndSubSceneNotify
        //-------------------------------------------------------
        protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
        {
            var sceneType = endScene.GetType();

            // A downloaded banner is shown only if its filename matches the current mode's
            // bannerName, so a download started for another mode is not shown.
            if (sceneType == typeof(GetBanner)) {
                GetBanner.Result pr = result as GetBanner.Result;
                Banner banner = getBannerHandler(result);
                if (pr != null && pr.Filename == modeInfo[(int)rankingMode].bannerName) {
                    setBanner(banner);
                    showBanner(true);
                }
            } else if (sceneType == typeof(MonsterDisplay)) {
                // Returning from the monster display plays the list animation backward and waits
                // for it before rows update again.
                isViewMonsterDisplay = false;
                // リストビューのアニメーションを逆に再生
                easeDir = EaseDirection.backward_e;
                easeInListView(rlView);
                phase = Phase.waitDispList_e;
            }
        }

        //-------------------------------------------------------
        // ランキングリスト取得
        //-------------------------------------------------------
        protected virtual void getRankingListDelegate(PacketBase.Result resultCode, string result_data)
        {
            // Server access is closed before any branch, including the none_e early return.
            sceneExitServerAccess();
            // A response that arrives while the mode is none_e is dropped.
            if (rankingMode == RankingMode.none_e) {
                phase = Phase.nop_e;
                return;
            }
            ModeInfo mi = modeInfo[(int)rankingMode];
            // The cache is cleared and timestamped even on failure, so after an error rankingList
            // is null and the next getRankingList posts again.
            mi.rankingList = null;
            mi.lastUpdateList = DateTime.AdjustUtcNow;
            switch (resultCode) {
              case PacketBase.Result.success_e:
                mi.rankingList = packet.Server.JsonDecode<RankingList>(result_data);
                // Sorts ascending by rank, breaking ties by ascending spaceHeight: (rank 3, height
                // 5) comes before (rank 3, height 9), which comes before (rank 4, height 0).
                Array.Sort( mi.rankingList.userRankingList, (left, right)
                                    => (left.rank != right.rank)
                                        ? left.rank - right.rank
                                        : left.spaceHeight - right.spaceHeight);
                transitionRankingList(mi);
                break;
              case PacketBase.Result.no_event_e:
                // イベントが無い
                this.sceneDialogBox("errMsgNoEvent", null, "not event",
                    ApiErrorCodeFactory.GetErrorCode(packet.latestApiName, packet.result));
                // Moves to waitDispList_e without rebuilding, so the view keeps whatever rows it
                // already had.
                phase = Phase.waitDispList_e;
                break;
              default:
                {
                    object[] parm = new object[]  { packet };                       // パケットを渡す
                    // Other results go to NetworkErrorHandler with the packet, and the phase stays
                    // connect_e, so SetRankingMode keeps refusing.
                    this.entrySubScene<NetworkErrorHandler>(parm);
                }
                break;
            }
        }
        void getRankingList()
        {
            ModeInfo mi = modeInfo[(int)rankingMode];
            // Reached for none_e, whose apiName is null.
            if (string.IsNullOrEmpty(mi.apiName)) {
                phase = Phase.nop_e;
                return;
            }
            if (mi.rankingList != null) {
                var deltaTime = DateTime.AdjustUtcNow - mi.lastUpdateList;
                // For example, 30 seconds since the last fetch gives 60 > 30, so the cached list
                // is shown without a request.
                if (LIST_UPDATE_INTERVAL > deltaTime.TotalSeconds) {
                    transitionRankingList(mi);
                    return;
                }
            }
            // ネットワーク処理開始
            sceneEnterServerAccess();
            // The packet is reset, then given its callback and mid_rank; setApiParam runs last so
            // subclasses can add more parameters before posting.
            packet.InitPacket();
            packet.Delegate = getRankingListDelegate;
            packet.SetParam("mid_rank", mi.lastGetMidRank);
            setApiParam(packet);
            packet.post(mi.apiName, false, false, null);
            // connect_e blocks mode changes until getRankingListDelegate runs.
            phase = Phase.connect_e;
        }
        protected virtual void setApiParam(PacketBase p)
        {
        }

    //=====================================================================================
    // private
    //=====================================================================================

        //------------------------------------------
        // ランキング作成
        //------------------------------------------
        void createRankingUI(RankingList list)
        {
            // A null list leaves the view and the scroll position unchanged.
            if (list == null) {
                return;
            }
            // スクロールバーを先頭に移動
            rlView.ScrollPosition = Vector3.zero;

            //ランキングリストの作成
            makeRankingList(rlView, list, 0);
            // In friend mode the user's own entry is moved to the first row.
            if (rankingMode == RankingMode.friend_e) {
                // 自分のIDと同じユーザーを取り出して先頭に挿入
                var gameuserId = SystemData.Account.gameuser_id;
                var mine = Array.Find(list.userRankingList, (user)=>{
                    return gameuserId == user.gameuserId;
                });
                if (mine != null) {
                    // The existing info keyed by the user id is removed before a new one is
                    // inserted at index 0, so the user appears once; repositionItem then lays the
                    // rows out again.
                    rlView.removeItemInfo(gameuserId);
                    var itemInfo = rlView.createItemInfoInsert<EventRankingListItemInfo>(gameuserId, 0);
                    itemInfo.ItemInfo = mine;
                    rlView.repositionItem();
                }
            } else {
                // ランキング集計日時からテキストボックスの変更
                var aggDate = list.rankAggregateDate;
                string msgKey = string.Empty;
                string msgArg = null;
                // A missing aggregation date selects the before-aggregation message with no
                // argument.
                if (aggDate != null) {
                    System.DateTime d = aggDate.Parse();
                    System.DateTime l = d.ToLocalTime();
                    msgKey = "eventRankingModeAll";
                    // The aggregation time is converted to local time and formatted as month/day
                    // hour:minute for the ticker.
                    msgArg = l.ToString("MM/dd HH:mm");
                } else {
                    msgKey = "eventRankingBeforeAggregation";
                }
                ModeQuestMenu.ticker.setMessage(msgKey, msgArg);

                // リストの先頭と、最後にマージンを追加
                rlView.InsertMargin();
                rlView.MoveToCenterWithGameuserId(SystemData.Account.gameuser_id);
            }
        }

        void updateBanner()
        {
            ModeInfo mi = modeInfo[(int)rankingMode];

            //現在のバナーと異なる場合はバナーの更新
            Banner curBanner = getBanner(mi.bannerName);
            setBanner(curBanner);
            if (null != curBanner) {
                showBanner(true);
            } else if (!string.IsNullOrEmpty(mi.bannerName)) {
                GetBanner.Param bannerParam = new GetBanner.Param();   // バナー情報
                bannerParam.filename = mi.bannerName;
                bannerParam.path = "/banner_raid";
                object[] parmBanner = new object[] {
                    bannerParam
                };                                              //パラメータを渡す
                this.entrySubScene<GetBanner>(parmBanner);
            }
        }

        //------------------------------------------
        // ランキングリストの作成
        //------------------------------------------
        void makeRankingList(EventListViewBase listView, RankingList list, int mode)
        {
            if (list != null)
            {
	            // Accepts every user, so each entry in userRankingList becomes an item info.
	            JudgeDelegate<RankingUser> judge = (info)=>{
	                return true;
	            };
	            // Fills the item infos first; setListViewRange then sizes the view and supplies
	            // the factory that creates rows on demand.
	            this.makeListWithArray<EventRankingListItemInfo, RankingUser>(listView, list.userRankingList, judge);
	
	            // リストビューの設定
	            listView.setListViewRange(createRankingListItem);
            }

            // A dialog is shown when the list is null or produced no item infos.
            if (list == null || listView.ItemInfoCount == 0) {
                this.sceneDialogBox("raidRankingNotFound");
            }
        }

        //------------------------------------------
        // ランキングリストアイテムを作成
        //------------------------------------------
        EventRankingListItem createRankingListItem(EventListViewBase listView)
        {
            // Item names are the current item count zero-padded to three digits, e.g. 7 gives
            // "007".
            EventRankingListItem tmpItem = listView.createItem<EventRankingListItem>(
                                                        listView.ItemCount.ToString("000"), listItemPrefab);
            // Every created row routes its monster selection to friendSelectMonsterDelegate.
            tmpItem.SelectMonster = friendSelectMonsterDelegate;

            return tmpItem;
        }

        //--------------------------------------------------------------
        // フレンドランキングでモンスターを再生
        //--------------------------------------------------------------
        bool friendSelectMonsterDelegate(UIMessage instance, ListViewItem item)
        {
            EventRankingListItem eItem = item as EventRankingListItem;
            // Taps are ignored and report false unless the list is fully shown.
            if (phase != Phase.dispList_e) {
                return false;
            }

            // Kept until waitDispMonster_e sees the ease-out finish and passes it to
            // transitionMonsterDisplay.
            selectUser = eItem.Info;

            easeDir = EaseDirection.forward_e;
            easeOutListView(rlView);
            phase = Phase.waitDispMonster_e;
            return true;
        }
        void transitionMonsterDisplay(RankingUser info)
        {
            object[] parM = new object[] {
                new MonsterDisplay.Param(info.leader, true, 0, null, 0, true, 0, false)
            };
            monsDispScene = this.entrySubScene<MonsterDisplay>(parM);
            // The title bar's left button is enabled while the monster display is up.
            ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, true);
            isViewMonsterDisplay = true;

            phase = Phase.dispMonster_e;
            if (transitonMonster != null) {
                transitonMonster();
            }
        }
        //------------------------------------------
        // ランキング情報の更新
        //------------------------------------------
        void transitionRankingList(ModeInfo mi)
        {
            // Used for both fresh and cached lists: rows are rebuilt, the banner is updated, and
            // the list eases in backward before waitDispList_e.
            createRankingUI(mi.rankingList);
            updateBanner();
            easeDir = EaseDirection.backward_e;
            easeInListView(rlView);
            phase = Phase.waitDispList_e;
        }

    }
}
