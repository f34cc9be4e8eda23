/*
 * Runs the raid event top screen: a boss list, a point and ranking window, guts icons with a
 * recovery countdown, and buttons for battle history and event information. StartScene reads the
 * RaidTopParam from the parent and picks the first screen: the boss list (which may first be
 * fetched from the server), boss detail, event information or history. Each move to another screen
 * hands off to a child scene and sets `phase`. EndSubSceneNotify takes each child's result and
 * routes back to the list, exits, or passes a return code to the parent. The packet component,
 * raidEventList, selectRaidBossInfo and transParam are shared by all of these paths. UpdateScene
 * only does work on the list phase and the exit phase, where it waits for the list tween before
 * calling menuExit.
 */
namespace ObneRix.Quest
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using TransitionParam = ObneRix.Event.Raid.TransitionParam;
    using Tutorial = ObneRix.Event.Raid.Tutorial;
    using Button = MenuTitleBar.Button;

    /// <summary>
    /// イベント(RAID) TOPメニュー.
    /// </summary>
    public class RaidTop : RaidBase
    {
        /// <summary>
        /// Title key given to initTitleBar in StartScene; the title bar is only set up when the
        /// event is in session.
        /// </summary>
        private const string TITLE_NAME = "title_event";
        
        /// <summary>
        /// ガッツのSprite数の上限.
        /// </summary>
        private const uint MAX_GUTS_ICON = 3;

        /// <summary>
        /// レイドボスリストの下のマージン.
        /// </summary>
        private const float BOSS_LIST_BOTTOM_MARGIN = 70;

        /// <summary>
        /// フェーズ.
        /// </summary>
        private Phase phase = Phase.selectBoss_e;

        /// <summary>
        /// ボスListView.
        /// </summary>
        private RaidBossListView blView;

        /// <summary>
        /// 情報表示用のラベル.
        /// </summary>
        private UILabel infoLabel;

        /// <summary>
        /// バトル履歴ボタン.
        /// </summary>
        private RaidBase.Button historyButton;

        /// <summary>
        /// ポイント、ランキング表示用ウインドウ.
        /// </summary>
        private Raid_MyInformation infoWindow;

        /// <summary>
        /// ガッツアイコン.
        /// </summary>
        private UnityEngine.GameObject gutsImage;
        
        /// <summary>
        /// ガッツノード.
        /// </summary>
        private UnityEngine.Transform gutsNode;
        
        /// <summary>
        /// ガッツSpriteコンポーネント.
        /// </summary>
        private UISprite[] gutsSpr = new UISprite[MAX_GUTS_ICON];

        /// <summary>
        /// ガッツ回復の文字列(時間).
        /// </summary>
        private UILabel gutsRecoverLabel1;

        /// <summary>
        /// ガッツ回復の文字列(数値).
        /// </summary>
        private UILabel gutsRecoverLabel2;

        /// <summary>
        /// APIアクセス用.
        /// </summary>
        private PacketBase packet;

        /// <summary>
        /// 選択中のボス情報.
        /// </summary>
        private ObneRix.Event.Raid.RaidBossInfo selectRaidBossInfo;

        /// <summary>
        /// レイドボスリストの情報.
        /// </summary>
        private ObneRix.Event.Raid.RaidEventList raidEventList = null;

        /// <summary>
        /// メニュー遷移のパラメータ.
        /// </summary>
        private ObneRix.Event.Raid.TransitionParam transParam;

        /// <summary>
        /// 消費ガッツ数(子シーンから戻ってくる値).
        /// </summary>
        private uint useGuts = 1;

        /// <summary>
        /// イベント情報.
        /// </summary>
        private ObneRix.Event.EventInfo eventInfo;

        /// <summary>
        /// 情報メッセージ位置.
        /// </summary>
        private readonly UnityEngine.Vector3 MESSAGE_POS = new UnityEngine.Vector3(0.0f, 0.0f, -10.0f);

        /// <summary>
        /// 親メニューに渡すパラメータ.
        /// </summary>
        public class RaidTopParam
        {
            /// <summary>
            /// 選択中のボス情報.
            /// </summary>
            public ObneRix.Event.Raid.RaidBossInfo selectedBoss;

            /// <summary>
            /// 遷移パラメータ.
            /// </summary>
            public ObneRix.Event.Raid.TransitionParam transParam;

            /// <summary>
            /// イベント情報.
            /// </summary>
            public ObneRix.Event.EventInfo eventInfo;
        }

        /// <summary>
        /// 親メニューへのリターンパラメータ.
        /// </summary>
        public class RaidTopReturn : SceneBase.EndResult
        {
            /// <summary>
            /// 終了コード.
            /// </summary>
            public enum Result
            {
                /// <summary>
                /// 通常通り.
                /// </summary>
                none_e = 0,

                /// <summary>
                /// ミノ購入へ.
                /// </summary>
                toBuyMino_e = 1,

                /// <summary>
                /// ユーザー情報更新画面へ.
                /// </summary>
                toUpdateUserData_e = 2,
            }

            /// <summary>
            /// 選択したボスの情報.
            /// </summary>
            public ObneRix.Event.Raid.RaidBossInfo selectedBoss;
            
            /// <summary>
            /// ガッツ消費数.
            /// </summary>
            public uint useGuts = 1;
            
            /// <summary>
            /// コンストラクタ.
            /// </summary>
            /// <param name="code">終了コード.</param>
            public RaidTopReturn(int code) : base(code)
            {
            }
        }

        /// <summary>
        /// フェーズ列挙体.
        /// </summary>
        private enum Phase
        {
            /// <summary>
            /// 選択中.
            /// </summary>
            selectBoss_e,

            /// <summary>
            /// ポイント・ランキング情報表示.
            /// </summary>
            dispRaidInformation_e,

            /// <summary>
            /// ボス情報表示.
            /// </summary>
            dispBossInformation_e,

            /// <summary>
            /// バトル履歴表示.
            /// </summary>
            dispHistory_e,

            /// <summary>
            /// 情報取得.
            /// </summary>
            getRaidBossList_e,

            /// <summary>
            /// 抜け.
            /// </summary>
            exit_e,
        }

        /// <summary>
        /// シーン生成時に1回だけ呼ばれる処理.
        /// </summary>
        protected override void AwakeScene()
        {
            // Item prefab for the boss list; DestroyScene sets it back to null.
            this.listItemPrefab = SceneBase._guiMng.LoadUI("Raid/RaidBoss_Information");

            // Single packet component shared by the GetRaidEventList and RequestRaidHelper calls;
            // its Delegate is set again before each post, so only the most recent request's
            // callback gets results.
            this.packet = this.gameObject.AddComponent<PacketBase> ();

            // Every transition in this scene eases this list view in or out; UpdateScene waits on
            // its tween before exiting.
            this.blView = this.initListView<RaidBossListView> ();
        }

        /// <summary>
        /// シーン表示直前に1回だけ呼ばれる処理.
        /// </summary>
        protected override void StartScene()
        {
            // The fields below are read from param without a null check, so the parent must always
            // pass a RaidTopParam.
            RaidTopParam param = this.getIO<RaidTopParam>();

            // Starts from the stored event list; getRaidEventListDelegate replaces it, and stores
            // the new one, when a fresh response arrives.
            this.raidEventList = ObneRix.Event.Raid.GetRaidEventList();
            this.selectRaidBossInfo = param.selectedBoss;

            //// イベント情報を設定
            this.eventInfo = param.eventInfo;
            
            //// イベント開催中
            if (this.raidEventList.IsInSession) {
                //// タイトルを有効化する.
                this.initTitleBar(TITLE_NAME, this.titleButtonDelegate, true, true);

                //// 説明画面
                ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.detail_e);

                // The home UI is built only while the event is in session, so historyButton,
                // infoWindow, gutsImage and infoLabel can stay null; later methods check for that.
                this.createHomeUI();
            }

            //// チュートリアルダイアログ表示
            if (this.raidEventList != null && 0 < this.raidEventList.raidBossNum) {
                // The event tutorial only appears when the list holds at least one raid boss.
                this.showTutorialDialog(Tutorial.event_e);
            }

            //// 遷移パラメータによって初期設定変更
            if( param.transParam != null )
            {
                // Kept after start: transitionRaidBossInformation reads it to decide on the lose
                // dialog, and loseDialogDelegate clears it once that dialog's first button is
                // pressed.
                this.transParam = param.transParam;
                // The menu id in transParam chooses the first screen. BackToEventTop_e and unknown ids
                // fetch the list going forward.
                if( this.transParam.menuId == TransitionParam.MenuId.BackToEventTop_e )
                {
                    // Forward easing makes the list ease in forward when the fetch returns,
                    // because the callback passes backward_e == easeDir, which is false here.
                    this.easeDir = RaidBase.EaseDirection.forward_e;
                    this.getRaidBossList();
                }
                //// 情報のランキングへ
                else if( this.transParam.menuId == TransitionParam.MenuId.ToEventRanking_e ) {
                    // Asks for the ranking page; transitionEventInformation falls back to the
                    // plain information page when the event is not a ranking type.
                    this.transitionEventInformation( true );
                }
                //// ボス詳細へ戻る
                else if( this.transParam.menuId == TransitionParam.MenuId.BackToBossDetail_e ) {
                    // The boss comes from the transition parameter and overrides
                    // param.selectedBoss.
                    this.selectRaidBossInfo = param.transParam.raidBossInfo;
                    this.transitionRaidBossInformation( this.selectRaidBossInfo );
                }
                //// バトル履歴へ
                else if( this.transParam.menuId == TransitionParam.MenuId.ToBattleHistory_e ) {
                    this.transitionRaidHistory();
                }
                else
                {
                    // Any other menu id is handled the same way as going back to the event top.
                    this.easeDir = RaidBase.EaseDirection.forward_e;
                    this.getRaidBossList();
                }
            }
            else if (this.selectRaidBossInfo == null)
            {
                // With no boss chosen and no transition parameter, the list is fetched before
                // anything is shown.
                this.easeDir = RaidBase.EaseDirection.forward_e;
                this.getRaidBossList();
            }
            else
            {
                // A boss was passed in, so the detail screen opens at once and the list fetch is
                // skipped.
                this.transitionRaidBossInformation( this.selectRaidBossInfo );
            }

            // updateBanner returns at once when the list is missing or the event is out of
            // session.
            this.updateBanner();
        }
        
        /// <summary>
        /// シーンのメイン処理.
        /// </summary>
        protected override void UpdateScene()
        {
            // Only the list phase and the exit phase do work each frame. The other phases wait for
            // a child scene or a server callback to move `phase` on.
            switch (this.phase)
            {
            case Phase.selectBoss_e:
                // The guts countdown and icons refresh every frame, but only while the list is
                // shown.
                this.blView.listItemUpdate();
                this.updateGuts();
                break;
        
            case Phase.dispRaidInformation_e:
                // Do nothing.
                break;
        
            case Phase.dispBossInformation_e:
                // Do nothing.
                break;
        
            case Phase.dispHistory_e:
                // Do nothing.
                break;
        
            // Waiting for the GetRaidEventList response; getRaidEventListDelegate moves the phase
            // on.
            case Phase.getRaidBossList_e:
                // Do nothing.
                break;

            case Phase.exit_e:
                // Waits for the list's ease-out tween to finish before leaving, so the exit
                // animation is not cut off.
                if( blView.IsTweening ) break;

                // Code 0 is none_e. After a battle start this carries the boss chosen in detail
                // and the guts count from RaidBossDetail; after exitRaidTop the boss is null.
                RaidTopReturn ret = new RaidTopReturn(0);
                ret.selectedBoss = selectRaidBossInfo;
                ret.useGuts = useGuts;
                this.menuExit(ret);
                break;
            }
        }

        /// <summary>
        /// シーン破棄時に1回だけ呼ばれる処理.
        /// </summary>
        protected override void DestroyScene()
        {
            // Drops the reference to the prefab loaded in AwakeScene.
            this.listItemPrefab = null;

            // The banner object is managed by RaidBase; it is removed here when the scene is
            // destroyed.
            RaidBase.DestroyBannerObject();
        }
        
        /// <summary>
        /// 子シーンが終了したときの通知.
        /// </summary>
        /// <param name="endScene">終了した子シーン.</param>
        /// <param name="result">終了時引数.</param>
        protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
        {
            // Routing depends on the concrete type of the child scene that just ended.
            Type type = endScene.GetType();
            //// バナー
            if (type == typeof(GetBanner))
            {
                // A GetBanner child ends after the download started in updateBanner, and its
                // result becomes the shown banner.
                RaidBase.Banner banner = getBannerHandler( result );
                this.setBanner(banner);
            }

            //// 各シーン
            else
            { 
                //// タイトル操作を有効化
                if (this.raidEventList != null && this.raidEventList.IsInSession) {
                    // The title handler and buttons are restored only while in session, matching
                    // StartScene, which only sets up the title bar in that case.
                    ModeQuestMenu.titleBar.OnClickHandler = this.titleButtonDelegate;
                    ModeQuestMenu.titleBar.SetButtonEnable(true, true);
                }

                //// ボス詳細
                if (type == typeof(RaidBossDetail))
                {
                    // If the result is not a RaidBossReturn, nothing is routed and the scene stays
                    // in its current phase.
                    RaidBossDetail.RaidBossReturn ret = result as RaidBossDetail.RaidBossReturn;
                    if (null != ret)
                    {
                        switch (ret.EndCode)
                        {
                        case (int)RaidBossDetail.EndCode.back_e:
                            // Back from detail goes to the list with backward easing; a stale list
                            // causes a refetch there.
                            this.transitionRaidBossList( true );
                            break;

                        case (int)RaidBossDetail.EndCode.startBattle_e:
                            //// 親メニューでEntryするため、ガッツを引き継いでreturn
                            useGuts = ret.useGuts;
                            this.phase = Phase.exit_e;
                            break;

                        case (int)RaidBossDetail.EndCode.toBuyMino_e:
                            //// ミノ購入へ.
                            this.menuExit(new RaidTopReturn((int)RaidTopReturn.Result.toBuyMino_e));
                            break;

                        case (int)RaidBossDetail.EndCode.toUpdateUserData_e:
                            this.menuExit(new RaidTopReturn((int)RaidTopReturn.Result.toUpdateUserData_e));
                            break;
                        }
                    }
                }

                //// イベント情報
                else if (type == typeof(RaidInformation))
                {
                    // After the information page, the list is shown again if the event is still
                    // running; otherwise the whole scene ends.
                    if (this.raidEventList.IsInSession)
                    {
                        this.transitionRaidBossList( true );
                    }
                    else
                    {
                        this.exitRaidTop();
                    }
                }

                //// バトル履歴
                else if (type == typeof(RaidHistory))
                {
                    // History always returns to the list; transitionRaidBossList redirects to
                    // information if the event has ended meanwhile.
                    this.transitionRaidBossList( true );
                }
            }

            //// 子シーン終了後にタッチを有効化する.
            if( this.phase == Phase.selectBoss_e ) {
                // Touch and banner come back only if the route above ended on the list; after a
                // refetch or exit the phase differs and they stay as they are.
                this.allUIEnabled( true );
                this.showBanner(true);
            }
        }

        /// <summary>
        /// マルチアスペクト対応.
        /// </summary>
        protected override void setMultiAspect()
        {
            //// historyButton
            if (this.historyButton != null) {
                // Anchors the history button to the screen bottom for different aspect ratios; it
                // exists only for boss events.
                SceneBase._screen.setMultiAspectBottom(this.historyButton.go);
            }

            //// gutsImage
            SceneBase._screen.setMultiAspectBottom(this.gutsImage);
        }

        /// <summary>
        /// タイトル部品操作時コールバック.
        /// </summary>
        /// <param name="buttonSide">利用したボタン.</param>
        /// <returns>ボタン操作成功時は true.</returns>
        private bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
        {
            // Buttons other than left and right return false, and so do presses in any phase other
            // than the list.
            bool returnValue = false;

            switch (buttonSide)
            {
            case MenuTitleBar.Button.left_e:
                returnValue = this.titleButtonLeft();
                break;

            case MenuTitleBar.Button.right_e:
                returnValue = this.titleButtonRight();
                break;
            }

            return returnValue;
        }

        /// <summary>
        /// ボス情報選択時コールバック.
        /// </summary>
        /// <param name="instance">メッセージ送り元.</param>
        /// <param name="item">項目情報.</param>
        /// <returns>メッセージ送り元への処理可否.</returns>
        protected override bool raidBossSelectDelegate(UIMessage instance, ListViewItem item)
        {
            // The list only sends RaidBossListItem entries here; the cast's result is used without
            // a check.
            RaidBossListItem selectedItem = item as RaidBossListItem;
            ObneRix.Event.Raid.RaidBossInfo selectedInfo = selectedItem.Info;
            
            //// RaidBase.EndCheckReason の終了理由にヒットするならエントリ不可
            RaidBase.EndCheckReason reason;
            // When the boss can no longer be entered, a dialog shows the end reason and the list
            // is fetched again so it shows current bosses.
            if ( this.checkSelectRaidBoss(selectedInfo, out reason) ) {
                //// 各ボスの情報へ
                this.transitionRaidBossInformation(selectedInfo);
            }
            else {
                this.showEndRaidDialog(reason, null);
                this.getRaidBossList();
            }

            // The OK sound plays and true is returned whichever branch ran.
            SoundManager.PlaySE(SoundManager.SEID.ok_e);
            return true;
        }
        
        /// <summary>
        /// 汎用ボタンタイトル選択時コールバック.
        /// </summary>
        /// <param name="instance">メッセージ送り元.</param>
        /// <param name="param">パラメータ.</param>
        /// <returns>メッセージ送り元への処理可否.</returns>
        private bool prefabButtonDelegate(UIMessage instance, object param)
        {
            bool success = false;

            // Buttons are told apart by GameObject name; only the history/ranking button is
            // handled, any other name returns false with no sound.
            switch (instance.name)
            {
            case "Raidbutton_record_ranking":
                this.transitionRaidHistory();
                success = true;
                break;
            }
            
            if (success)
            {
                SoundManager.PlaySE(SoundManager.SEID.ok_e);
            }
            
            return success;
        }

        /// <summary>
        /// イベントBOSS一覧情報取得時コールバック.
        /// </summary>
        /// <param name="resultCode">リザルトコード.</param>
        /// <param name="result_data">パケット結果(JSON).</param>
        private void getRaidEventListDelegate(PacketBase.Result resultCode, string result_data)
        {
            //// オプション(波紋演出)を終了
            this.sceneExitServerAccess();

            // Cleared first, so after a failed request raidEventList stays null; the phase is
            // still getRaidBossList_e, so UpdateScene does not touch it while the error handler
            // runs.
            this.raidEventList = null;
            switch (resultCode)
            {
            //// 受信
            case PacketBase.Result.success_e:
                // The decoded list is also stored through SetRaidEventList, which is what
                // GetRaidEventList returns when a later StartScene reads it.
                this.raidEventList = this.packet.Server.JsonDecode<ObneRix.Event.Raid.RaidEventList>(result_data);

                //// RaidEventListを保持.
                ObneRix.Event.Raid.SetRaidEventList(this.raidEventList, this.eventInfo);
                
                if (null != this.infoWindow) {
                    this.infoWindow.SetInfo(this.raidEventList, this.eventInfo);
                }

                this.updateBanner();
                // The easing direction set before the fetch decides the direction here, e.g. after
                // titleButtonLeft or transitionRaidBossList(true), isBack is true.
                this.transitionRaidBossList( (RaidBase.EaseDirection.backward_e == this.easeDir) );
                break;

            //// エラー
            default:
                this.entrySubScene<NetworkErrorHandler>(this.packet);
                break;
            }
        }
       
        /// <summary>
        /// ホーム画面のUI生成.
        /// </summary>
        private void createHomeUI()
        {
            // Only boss events get the history button; it is created hidden and shown by
            // showRaidTopUI(true).
            if( null != this.eventInfo && this.eventInfo.isEventType_Boss() ) {
                // 右下のボタン（バトル履歴）
                this.historyButton = this.createHistoryRankingButton(this.prefabButtonDelegate);
                this.historyButton.label.text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "buttonTextHistory");
                VersionUtility.SetActive( this.historyButton.go, false );
            }
            else {
                this.historyButton = null;
            }

            //// ----- ポイント、ランキング情報
            UnityEngine.GameObject infoObject = this.loadRaidUI("Raid_MyInformation", this.blView.listTransform.gameObject);
            this.infoWindow = infoObject.AddComponent<Raid_MyInformation>();
            this.infoWindow.transform.localPosition = new UnityEngine.Vector3(0.0f, -this.infoWindow.Height * 0.5f);
            this.infoWindow.SetInfo(this.raidEventList,this.eventInfo);
            this.infoWindow.Hide = true;

            //// ボスリストの設定
            this.blView.MarginTopPos = this.infoWindow.Height + 20;
            this.blView.MarginBottomPos = BOSS_LIST_BOTTOM_MARGIN;
            
            //// ガッツアイコンを表示
            this.initGutsIcon();
            // The first fill of the guts display; the image then stays hidden until a list
            // transition calls showRaidTopUI(true).
            this.updateGuts();

            if (null != this.gutsImage)
            {
                VersionUtility.SetActive(this.gutsImage, false);
            }

            //// 「ボスがみつかりませんでした」の文字列
            string message;
            // Non-boss events have no boss list, so their "not found" label text is empty.
            if( null != this.eventInfo && this.eventInfo.isEventType_Boss() ) {
                //// ボスイベントの場合
                message = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "raidTopBossNotFound");
            }
            else {
                //// それ以外のイベントの場合
                message = string.Empty;
            }

            // The label is created once and reused; it starts disabled, and transitionRaidBossList
            // enables it only when the list has no items.
            if (null == this.infoLabel)
            {
                this.infoLabel = SceneBase._guiMng.CreateLabel(
                    "raidTopMessage",
                    this._uiTop,
                    this.MESSAGE_POS,
                    message,
                    UIWidget.Pivot.Center);
            }
            this.infoLabel.text = message;
            this.infoLabel.enabled = false;

            // Runs after the history button and guts image exist, since it positions both.
            this.setMultiAspect();
        }

        #region タイトル操作
        /// <summary>
        /// タイトル操作(左).
        /// </summary>
        /// <returns>処理成功時は true.</returns>
        private bool titleButtonLeft()
        {
            bool returnValue = false;

            // Backward easing is set even when the phase is not the list, so it also affects the
            // next list transition.
            this.easeDir = RaidBase.EaseDirection.backward_e;

            switch (this.phase)
            {
            //// ボス一覧の状態のとき→シーンを終了する.
            case Phase.selectBoss_e:
                // exitRaidTop clears the selected boss, so the parent gets a null boss with code
                // 0.
                this.exitRaidTop();
                returnValue = true;
                break;
            }

            return returnValue;
        }

        /// <summary>
        /// タイトル操作(右).
        /// </summary>
        /// <returns>処理成功時は true.</returns>
        private bool titleButtonRight()
        {
            bool returnValue = false;

            switch (this.phase)
            {
            case Phase.selectBoss_e:
                // false opens the general information page rather than a ranking page.
                this.transitionEventInformation( false );
                returnValue = true;
                break;
            }

            return returnValue;
        }
        #endregion

        #region API通信
        /// <summary>
        /// イベント情報を受信するAPIを呼び出し.
        /// </summary>
        private void getRaidBossList() 
        {
            //// オプション(波紋演出)を呼び出し
            this.sceneEnterServerAccess();

            // The callback is set before InitPacket and post. Setting phase to getRaidBossList_e
            // stops the per-frame list and guts updates until the response arrives.
            this.packet.Delegate = this.getRaidEventListDelegate;
            this.packet.InitPacket();
            this.packet.post("GetRaidEventList", false);
            
            this.phase = Phase.getRaidBossList_e;
        }
        #endregion

        #region 遷移処理
        /// <summary>
        /// イベント情報へ.
        /// </summary>
        /// <param name="isToRanking">ランキング画面に直接遷移するかフラグ.</param>
        private void transitionEventInformation(bool isToRanking)
        {
            // The history button, info label and guts are hidden before the list eases out.
            this.showRaidTopUI( false );
            
            //// イベント情報のタイプによってランキング直接設定を変更
            if( this.eventInfo == null || !this.eventInfo.isEventType_Ranking() )
            {
                // Only ranking-type events may jump straight to a ranking page.
                isToRanking = false;
            }

            this.easeDir = RaidBase.EaseDirection.forward_e;

            this.easeOutListView(blView);
            
            RaidInformation.TransitionParam param = new RaidInformation.TransitionParam();

            //// 順位によってフレンドランキングか全体ランキングに飛ばす
            if ( isToRanking ) {
                // A rank below 0 or above 100 opens the friend ranking, while 0 to 100 opens the
                // overall one; e.g. 50 gives rankingAll_e and 150 or -1 gives rankingFriend_e.
                if ( this.raidEventList.ranking < 0 ||100 < this.raidEventList.ranking ) {
                    param.menuId = RaidInformation.MenuId.rankingFriend_e;
                }
                else {
                    param.menuId = RaidInformation.MenuId.rankingAll_e;
                }
            }
            else {
                param.menuId = RaidInformation.MenuId.information_e;
            }
            // RaidInformation ends back in EndSubSceneNotify, which returns to the list or exits
            // depending on whether the event is in session.
            this.entrySubScene<RaidInformation>(param);
            
            this.phase = Phase.dispRaidInformation_e;
        }

        /// <summary>
        /// ボス一覧へ.
        /// </summary>
        /// <param name="isBack">戻る方向.</param>
        private void transitionRaidBossList(bool isBack)
        {
            //// RaidEventListが終了している場合.
            if ( !this.raidEventList.IsInSession ) {
                // An ended event can't show the list, so the information page is shown instead;
                // the boss detail and history transitions use the same guard.
                this.transitionEventInformation( false );
                return;
            }
            
            // Set before any refetch, so getRaidEventListDelegate can rebuild isBack from easeDir
            // and re-enter this method with the same direction.
            this.easeDir = isBack ? RaidBase.EaseDirection.backward_e : RaidBase.EaseDirection.forward_e;

            //// イベント情報を再取得する必要がある場合(時間経過)
            if (ObneRix.Event.Raid.IsNeedUpdateRaidEventList())
            {
                // When the stored list is too old, the list is fetched again and this method runs
                // again from the callback with the new data.
                this.getRaidBossList();
                return;
            }
            
            //// infoWindowの表示
            if (null != this.infoWindow)
            {
                this.infoWindow.Hide = false;
            }

            //// ボス一覧の生成
            if (null != this.eventInfo && this.eventInfo.isEventType_Boss() )
            {
                // Items are built only for boss events; otherwise the list stays empty and the
                // info label appears with an empty message.
                this.makeRaidBossList( this.blView, this.raidEventList, 0 );
            }
            this.easeInListView(this.blView);

            //// リストの情報なしの文字列の表示切り替え
            if (null != this.infoLabel)
            {
                // The "no boss found" label is visible only when the list has zero items.
                this.infoLabel.enabled = (0 == this.blView.ItemInfoCount);
            }

            this.showRaidTopUI( true );

            this.showBanner( true );
            
            this.allUIEnabled(true);

            ModeQuestMenu.titleBar.SetButtonEnable( true, true );

            //// 説明画面
            ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.detail_e);

            //// RaidTopのTickerに戻す
            ModeQuestMenu.ticker.setMessage("raidTop");
            
            // Returning to the list phase turns the per-frame list and guts updates back on in
            // UpdateScene.
            this.phase = Phase.selectBoss_e;
        }

        /// <summary>
        /// ボス情報.
        /// </summary>
        /// <param name="info">ボス情報（未選択中は null.）.</param>
        private void transitionRaidBossInformation(ObneRix.Event.Raid.RaidBossInfo info)
        {
            //// RaidEventListが終了している場合.
            if( !this.raidEventList.IsInSession ) {
                this.transitionEventInformation( false );
                return;
            }

            // Stored before the null check, so passing null also clears the current selection.
            this.selectRaidBossInfo = info;

            //// ボス未選択時は一覧に戻す
            if ( info == null ) {
                // A null boss goes to the list with forward easing instead of opening detail.
                this.transitionRaidBossList( false );
                return;
            }

            this.easeDir = RaidBase.EaseDirection.forward_e;
            
            //// 現在のリストの除去
            this.easeOutListView(this.blView);
            
            this.showRaidTopUI(false);

            this.showBanner(false);
            
            //// 失敗時のダイアログ表示
            if (this.transParam != null)
            {
                // Only transition results 0 and 2 show the lose dialog. transParam stays set until
                // loseDialogDelegate clears it, so returning to detail before then can show it
                // again.
                if (this.transParam.result == 0 || this.transParam.result == 2)
                {
                    this.createLoseDialog(info, this.transParam);
                }
            }

            //// ミッションチュートリアルダイアログ表示
            int time = this.raidEventList.staminaRecoverTime / 60;
            // Recovery time is divided by 60 in whole numbers for the mission tutorial, e.g. 1800
            // gives "30" and 90 gives "1".
            this.showTutorialDialog(Tutorial.mission_e, time.ToString());

            // The detail child gets only the boss; its end code comes back through
            // EndSubSceneNotify.
            RaidBossDetail.RaidBossParam param = new RaidBossDetail.RaidBossParam();
            param.selectedBoss = info;

            //// 遷移パラメータ
            this.entrySubScene<RaidBossDetail>(param);
            this.phase = Phase.dispBossInformation_e;
        }

        /// <summary>
        /// バトル履歴へ.
        /// </summary>
        private void transitionRaidHistory()
        {
            //// RaidEventListが終了している場合.
            if ( !this.raidEventList.IsInSession ) {
                // Same ended-event guard as the list and boss detail transitions.
                this.transitionEventInformation( false );
                return;
            }

            this.easeDir = RaidBase.EaseDirection.forward_e;
            
            //// 現在のリストの除去.
            this.easeOutListView(this.blView);
            
            this.showRaidTopUI(false);

            // History needs no parameter; when it ends, EndSubSceneNotify goes back to the list.
            this.entrySubScene<RaidHistory>();
            this.phase = Phase.dispHistory_e;
        }
        #endregion

        /// <summary>
        /// シーン終了.
        /// </summary>
        private void exitRaidTop()
        {
            // Banner and list are hidden; UpdateScene's exit phase waits for the list tween before
            // calling menuExit.
            this.showBanner( false );

            this.easeOutListView(this.blView);
            
            // Clears the boss, so a plain exit never returns a boss selection.
            this.selectRaidBossInfo = null;

            this.phase = Phase.exit_e;
        }

        /// <summary>
        /// バナー情報を更新する.
        /// </summary>
        private void updateBanner()
        {
            // No banner is loaded when the list is missing or the event is out of session.
            if( this.raidEventList == null || !this.raidEventList.IsInSession ) return;

            //// バナーがあるならダウンロード
            if (!string.IsNullOrEmpty(this.raidEventList.bannerTop)) {
                // A cached banner is used directly; otherwise a GetBanner child downloads it from
                // /banner_raid, and EndSubSceneNotify applies the result.
                RaidBase.Banner banner = RaidBase.getBanner(this.raidEventList.bannerTop);
                if (banner != null) {
                    this.setBanner(banner);
                }
                else {
                    GetBanner.Param param = new GetBanner.Param();
                    param.filename = this.raidEventList.bannerTop;
                    param.path = "/banner_raid";
                    this.entrySubScene<GetBanner>(param);
                }
            }
            else {
                // An empty bannerTop clears any banner on screen.
                this.setBanner(null);
            }
        }

        /// <summary>
        /// ガッツアイコンを初期化する.
        /// </summary>
        private void initGutsIcon()
        {
            // Guts exist only for boss events; for others gutsImage and all sprites stay null and
            // updateGuts skips them.
            if( this.eventInfo == null || !this.eventInfo.isEventType_Boss() ) {
                return;
            }

            // Loaded with a null parent; each later lookup stops quietly if its node is missing.
            this.gutsImage = this.loadRaidUI("RaidTop_Guts", null);
            if (null == this.gutsImage)
            {
                return;
            }

            //// ガッツアイコンのノード
            this.gutsNode = this.gutsImage.transform.Find("guts");

            if (null == this.gutsNode)
            {
                return;
            }
            
            //// ガッツのSpriteを取得
            for (uint i = 0; i < MAX_GUTS_ICON; ++i)
            {
                // The "00" format with i + 1 gives guts_01, guts_02 and guts_03; a missing child
                // leaves a null entry that updateGuts skips.
                UnityEngine.Transform tr = this.gutsNode.Find(string.Format("guts_{0:00}", i + 1));
                if (null == tr)
                {
                    continue;
                }

                this.gutsSpr[i] = tr.GetComponent<UISprite>();
            }

            //// ガッツ回復の文字列
            UnityEngine.Transform tr2 = this.gutsImage.transform.Find("string_gutsrecovery");
            if (null != tr2)
            {
                this.gutsRecoverLabel1 = tr2.GetComponent<UILabel>();
                // The caption is set once here; the value label beside it is filled each frame by
                // updateGuts.
                this.gutsRecoverLabel1.text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "timeRemainingGutsToRecovery");
            }
            
            tr2 = this.gutsImage.transform.Find("gutsrecovery");
            if (null != tr2)
            {
                this.gutsRecoverLabel2 = tr2.GetComponent<UILabel>();
                this.gutsRecoverLabel2.text = string.Empty;
            }
        }
        
        /// <summary>
        /// ガッツ表示を更新する.
        /// </summary>
        private void updateGuts()
        {
            System.TimeSpan remainingTime;
            // The returned count sets how many icons are lit, and remainingTime drives the
            // countdown; raidEventList is used without a null check, so it must be set whenever
            // the list phase runs.
            uint recoverGutsValue = this.raidEventList.CalcRemainingGutsToRecovery(out remainingTime);
            
            if (null != this.gutsRecoverLabel1 && null != this.gutsRecoverLabel2)
            {
                // While time remains, the value label shows it in TimeSpan's default format; at
                // zero or below, both labels are hidden.
                if (remainingTime > System.TimeSpan.Zero)
                {
                    if ( !this.gutsRecoverLabel1.enabled ) {
                        this.gutsRecoverLabel1.enabled = true;
                    }
                    if ( !this.gutsRecoverLabel2.enabled ) {
                        this.gutsRecoverLabel2.enabled = true;
                    }
                    this.gutsRecoverLabel2.text = remainingTime.ToString();
                }
                else
                {
                    this.gutsRecoverLabel1.enabled = false;
                    this.gutsRecoverLabel2.enabled = false;
                }
            }

            for (uint i = 0; i < MAX_GUTS_ICON; ++i)
            {
                if (null != this.gutsSpr[i])
                {
                    // Icon i is opaque when i + 1 <= the count, e.g. a count of 2 lights the first
                    // two icons and hides the third, 0 hides all, and 3 or more lights all.
                    this.gutsSpr [i].alpha = (i + 1 <= recoverGutsValue) ? 1.0f : 0.0f;
                }
            }
        }
        #region ボス詳細画面遷移時に表示しないUI
        /// <summary>
        /// ボス情報/レイドトップ画面用のUI表示切り替え.
        /// </summary>
        /// <param name="isShow">true で表示.false で非表示.</param>
        private void showRaidTopUI( bool isShow  ) {
            //// バトル履歴
            if( null != this.historyButton ) {
                // Each element is null-checked, since each one exists only for some event types or
                // after createHomeUI has run.
                VersionUtility.SetActive( this.historyButton.go, isShow );
            }
            //// 情報
            if ( null != this.infoLabel ) {
                VersionUtility.SetActive(this.infoLabel.gameObject, isShow );
            }
            //// ガッツ
            if( null != this.gutsImage ) {
                VersionUtility.SetActive(this.gutsImage, isShow );
            }
        }
        #endregion
        #region ボス討伐失敗ダイアログ表示
        /// <summary>
        /// 失敗ダイアログ表示.
        /// </summary>
        /// <param name="info">ボス情報.</param>
        /// <param name="param">TransitionParam.</param>
        private void createLoseDialog(
            ObneRix.Event.Raid.RaidBossInfo info ,
            ObneRix.Event.Raid.TransitionParam param) {

            // The lose tutorial is shown first, then the result dialog is opened.
            this.showTutorialDialog( ObneRix.Event.Raid.Tutorial.lose_e );
            
            // The dialog's button choice goes to loseDialogDelegate, which may send a helper
            // request.
            DialogBase dialog = this.sceneDialogBox(
                "raidLose",
                this.loseDialogDelegate,
                null,
                new string[] { string.Empty });

            // All the dialog's labels and animations are looked up under this RaidLose node.
            UnityEngine.Transform trParent = dialog.transform.Find("DialogPanel/RaidLose");

            //// ダメージ
            UILabel label_damage = this.findComponent<UILabel>( trParent , "string_damage" );
            string strDamages = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogMainLib, "addDamage");
            // The damage from the transition parameter is put into the localized template.
            label_damage.text = string.Format( strDamages , param.damage );

            //// ボス情報追加
            Transform trInfo = trParent.Find( "Info" );
            // The boss widget is built under the Info node and set to layer 11 so it draws with
            // the dialog.
            RaidBossInfomation bossinfo = SceneBase._guiMng.CreateRaidBossInfo( ObneRix.Event.Raid.GetGUIPath("RaidBoss_Information"), trParent , trInfo );
            bossinfo.SetInfo( info );
            this.sceneSetLayer(bossinfo.gameObject , 11);
            
            //// 失敗アニメーション
            Transform trAnim = trParent.Find( "RaidAnime_Lose" );
            UnityEngine.Animation anim = trAnim.GetComponent<UnityEngine.Animation>();

            // Shows the low-HP animation at 30% or less left: restHp 25 of maxHp 100 gives 25 and
            // plays Raid_lose_01, while 40 of 100 hides the animation object.
            if( null != bossinfo )
            {
                //// 残りHPが30%以下だったらRaid_lose_01再生
                double resultRate = (double)info.restHp / info.maxHp * 100.0;
                if (30 >= resultRate) {
                    anim.Play("Raid_lose_01");
                }
                else {
                    VersionUtility.SetActive( trAnim.gameObject, false );
                }
            }

            //// gold
            UILabel label_reward1 = this.findComponent<UILabel>( trParent , "Reward/GoldV" );
            // Gold and experience from the transition parameter are shown as plain numbers.
            label_reward1.text = param.getGold.ToString();

            //// exp
            UILabel label_reward2 = this.findComponent<UILabel>( trParent , "Reward/ExpV" );
            label_reward2.text = param.getExp.ToString();

            //// ダメージ報酬有無
            UILabel label_rewardflg = this.findComponent<UILabel>( trParent , "string_reward" );
            // The reward line stays empty unless damageRewardTextFlag is 1.
            string strRewardFlg = string.Empty;
            //// ダメージ報酬があった場合
            if(param.damageRewardTextFlag == 1) {
                string dmRewStr;
                if(param.damageRewardInfo != null) {
                    // With reward info, the reward's name is shown; without it, the damage still
                    // needed (damageRemaining) is shown.
                    dmRewStr = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogMainLib, "damageReward");
                    strRewardFlg += string.Format( dmRewStr,
                        param.damageRewardInfo.GetRewardName());
                }
                else {
                    dmRewStr = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogMainLib, "notAchieveDamageReward");
                    strRewardFlg += string.Format( dmRewStr , param.damageRemaining );
                }
            }
            label_rewardflg.text = strRewardFlg;
        }

        /// <summary>
        /// 失敗ダイアログへのコールバック関数.
        /// </summary>
        /// <param name="instance">DialogBoxBase.</param>
        /// <param name="key">キー.</param>
        /// <param name="buttonIdx">Index.</param>
        private void loseDialogDelegate(DialogBoxBase instance, string key, int buttonIdx)
        {
            // Only button 0 can lead to a helper request; any other button just resets
            // NetworkErrorHandler.isBattle.
            if(buttonIdx == 0) {

                // helpCall 1 opens a confirmation. Button 1 sends request = 1 and any other button
                // sends 0, along with the selected boss's real id. Touch stays disabled until the
                // result dialog is closed.
                if( this.transParam.helpCall == 1 ) {
                    this.sceneDialogBox("confirmRequestRaidHelper",
                        (dialog, dKey, idx) => {
                            int flg = (idx == 1) ? 1 : 0;

                            //// オプション(波紋演出)を呼び出し.
                            this.sceneEnterServerAccess();

                            this.packet.Delegate = this.apiNameRequestRaidHelperDelegate;
                            this.packet.InitPacket();

                            this.packet.SetParam("raid_boss_real_id", this.selectRaidBossInfo.raidBossRealId);
                            this.packet.SetParam("request", flg);
                            this.packet.post("RequestRaidHelper", false);

                            this.allUIEnabled( false );
                        },
                        string.Empty,
                        new string[] { string.Empty });

                }
                else {
                    // No helper request will be sent, so isBattle is reset here instead of in
                    // apiNameRequestRaidHelperDelegate.
                    NetworkErrorHandler.isBattle = false;
                }

                //// 確認ダイアログ出現後は遷移パラメータは消しておく.
                this.transParam = null;
            }

            else {
                NetworkErrorHandler.isBattle = false;
            }
        }

        /// <summary>
        /// Handles the RequestRaidHelper response. The listed codes share one dialog whose text is
        /// replaced by the mapped key; success_e has no entry, so the dialog keeps its default
        /// text. no_request_e only restores touch, and any other code opens the network error
        /// handler. isBattle is reset for every result.
        /// </summary>
        private void apiNameRequestRaidHelperDelegate(PacketBase.Result resultCode, string result_data) {
            //// オプション(波紋演出)を終了.
            this.sceneExitServerAccess();

            //// 結果ごとのメッセージキー
            Dictionary<PacketBase.Result, string> pResult = new Dictionary<
                PacketBase.Result, string>() {
                    {PacketBase.Result.helper_not_found_e, "errMsgHelperNotFound"},
                    {PacketBase.Result.helper_selected_e, "errMsgAlreadyHelpCall"},
                    {PacketBase.Result.no_event_e, "errMsgNoEvent"},
                    {PacketBase.Result.boss_not_found_e, "noBattle"},
                    {PacketBase.Result.end_battle_hunted_e, "errMsgAlreadyEndBattle"},
                    {PacketBase.Result.end_battle_timeout_e, "errMsgTimeoutEndBattle"},
                    {PacketBase.Result.not_discoverer_e, "errRequestRaidHelperBase"}
            };
            
            switch( resultCode )
            {
            case PacketBase.Result.helper_selected_e:
            case PacketBase.Result.helper_not_found_e:
            case PacketBase.Result.not_discoverer_e:
            case PacketBase.Result.boss_not_found_e:
            case PacketBase.Result.end_battle_hunted_e:
            case PacketBase.Result.end_battle_timeout_e:
            case PacketBase.Result.success_e:
            case PacketBase.Result.no_event_e:
                //// 結果ダイアログは1つにまとめる.
                DialogBase dialogMes = this.sceneDialogBox(
                    "resultRequestRaidHelperBase",
                    (dialog, key, buttonIdx) => {
                        //// タッチ再有効化.
                        this.allUIEnabled( true );
                    },
                    string.Empty,
                    new string[] { string.Empty });

                string reason = null;
                // The main text changes only when the code has a key in the map.
                if(pResult.TryGetValue(resultCode, out reason)) {
                    dialogMes.SetMainText(reason, new string[] { string.Empty });
                }
                break;

            case PacketBase.Result.no_request_e:
                this.allUIEnabled( true );
                break;

            //// その他
            default:
                //// タッチ再有効化.
                this.allUIEnabled( true );
                // Touch is restored before the error handler child is entered.
                this.entrySubScene<NetworkErrorHandler>(this.packet);
                break;
            }
            //// isBattleによるAPI通信の失敗チェックで必須.
            NetworkErrorHandler.isBattle = false;
        }
        #endregion
    }
}
