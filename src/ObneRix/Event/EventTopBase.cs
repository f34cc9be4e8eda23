/*
 * Abstract base for an event top screen: it owns the phase flow, and subclasses fill it in through
 * abstract and virtual hooks. eventStartScene reads EventTopParam, adds the packet component and
 * calls initializeEventTop. It builds the title bar and home UI according to IsInSession, picks
 * the first transition from the menu id in transParam, and then calls startEventTop. Each
 * transition sets the ease direction, hides or shows UI, calls its start hook and sets the phase.
 * eventUpdateScene updates the list only in selectMain_e and calls exitEventTop once the exit
 * ease-out ends. Sub scene endings arrive through the sealed EndSubSceneNotify, which offers them
 * to endSubSceneNotify first.
 */
using UnityEngine;

namespace ObneRix.Event
{
    public abstract class EventTopBase : EventBase
    {
        //-------------------------------------------------------------------
        //	定数
        //-------------------------------------------------------------------
        private const string TITLE_NAME = "title_event";

        //-------------------------------------------------------------------
        // クラス定義
        //-------------------------------------------------------------------
        //========================================================================
        // Event全体の情報保持
        //========================================================================
        public class EventTopParam
        {
            public EventInfo eventInfo = null;                  // 全体のイベント情報
            public EventTransitionParam transParam = null;      // 他のシーンから戻ってきたときの共通引継ぎ情報
        }

        //-------------------------------------------------------------------
        // 列挙型
        //-------------------------------------------------------------------
        //============================================
        // シーン終了時の戻り値
        //============================================
        public enum EventTopResult : int {
            none_e = 0,						// なにもない戻り値
            toBuyMino_e,					// ミノを買うシーンへ
            toUpdateUserData_e,				// 更新が必要なユーザーデータあり（リストのタイトルを再取得）
        }

        //========================================================================
        // 演出フェイズ
        //========================================================================
        protected enum Phase : int
        {
            /// <summary>
            /// Per frame, only selectMain_e (list update and selection processing) and exit_e
            /// (wait, then exitEventTop) do work; the other phases idle until a transition or sub
            /// scene ending moves on.
            /// </summary>
            getEventList_e = 0,
            selectMain_e,
            dispEventInformation_e,
            dispHistory_e,
            exit_e,
        }

        /// <summary>
        /// Private, so subclasses read it with getPhase and change it with setPhase.
        /// </summary>
        private Phase phase = Phase.getEventList_e;
        /// <summary>
        /// Must be set before selectMain_e or exit_e is reached, or before any transition eases it
        /// out, since those dereference it.
        /// </summary>
        protected EventListViewBase elView = null;
        protected PacketBase packet = null;
        protected EventInfo eventInfo = null;
        /// <summary>
        /// Filled by createHistoryButton; starts hidden.
        /// </summary>
        protected EventBase.Button historyButton = null;

        /// <summary>
        /// initializeEventTop runs after eventInfo and packet are set but before any UI is built;
        /// startEventTop runs last, after the first transition.
        /// </summary>
        protected abstract void initializeEventTop();
        protected abstract void startEventTop();
        protected abstract void exitEventTop();
        /// <summary>
        /// Returning true consumes the ending and skips every default handling step, including the
        /// final UI re-enable.
        /// </summary>
        protected abstract bool endSubSceneNotify(SceneBase endScene, SceneBase.EndResult result);

        /// <summary>
        /// Selects the full screen with title buttons, home UI and select menu, or the
        /// information-only flow.
        /// </summary>
        protected abstract bool IsInSession { get; }

        //-------------------------------------------------------------------
        // EventTopBase.cs : 
        //-------------------------------------------------------------------
        protected virtual bool startTransition(EventTransitionParam.MenuId menuId)
        {
            // The default false makes eventStartScene fall back to the event list for any
            // unhandled menu id.
            return false;
        }
        protected virtual void startGetEventList()
        {
        }
        /// <summary>
        /// Returning false aborts transitionSelectEvent after the ease direction is set but before
        /// UI is shown or the phase changes.
        /// </summary>
        protected virtual bool startSelectEvent(bool isBack)
        {
            return true;
        }
        protected virtual void startEventInformation(bool isToRanking)
        {
        }
        protected virtual void startEventHistory()
        {
        }
        protected virtual void processSelectEvent()
        {
        }
        protected virtual void createHomeUI()
        {
        }
        protected virtual void showEventTopUI(bool isVisible)
        {
        }
        //-------------------------------------------------------------------
        // タイトルバー ボタン処理
        //-------------------------------------------------------------------
        protected virtual void initTitleBar() {
            // The session title bar routes clicks to titleButtonDelegate, and its right button is
            // labeled as detail.
            initTitleBar(TITLE_NAME, titleButtonDelegate, true, true);
            ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.detail_e);
        }
        protected Phase getPhase() { return phase; }
        /// <summary>
        /// Returns the phase that was current before the change.
        /// </summary>
        protected Phase setPhase(Phase next) {
            var current = getPhase();
            phase = next;
            return current;
        }
        protected virtual int TotalRanking { get { return -1; } }

        //------------------------------------------
        // Event開始時の処理
        //------------------------------------------
        protected override void eventStartScene()
        {
            var param = getIO<EventTopParam>();
            // Without the parameter the screen exits at once with result -1 and no UI is built.
            if (param == null) {
                Debug.LogError("EventTopParam is null");
                menuExit(new SceneBase.EndResult(-1));
                return;
            }
            eventInfo = param.eventInfo;
            packet = gameObject.AddComponent<PacketBase>();
            initializeEventTop();

            // Outside a session the title bar gets no click handler, and no home UI is created.
            if (IsInSession) {
                initTitleBar();
                _uiTop.AddComponent<UIPanel>();

                // ポイントと残り時間 UI配置
                createHomeUI();
            } else {
                initTitleBar(TITLE_NAME, null, false, false);
            }

            //--------------------------------------------------------------
            // ここまでで EventTop UI作成完了
            //--------------------------------------------------------------
            EventTransitionParam.MenuId menuId = EventTransitionParam.MenuId.Default_e;
            if (param.transParam != null) {
                menuId = param.transParam.menuId;
            }
            // BackToEventTop_e goes to the event list with forward easing; ToEventRanking_e opens
            // the information page asking for ranking; any id not listed goes to startTransition
            // first, and to the event list if that returns false.
            switch (menuId)
            {
              case EventTransitionParam.MenuId.BackToEventTop_e:
                easeDir = EaseDirection.forward_e;
                transitionGetEventList();
                break;
              case EventTransitionParam.MenuId.ToEventRanking_e:
                transitionEventInformation(true);
                break;
              case EventTransitionParam.MenuId.ToBattleHistory_e:
                transitionHistory();
                break;
              default:
                if (!startTransition(menuId)) {
                    easeDir = EaseDirection.forward_e;
                    transitionGetEventList();
                }
                break;
            }
            startEventTop();
        }

        //------------------------------------------
        // 更新処理
        //------------------------------------------
        protected override void eventUpdateScene()
        {
            switch (phase) {
              case Phase.getEventList_e:
                break;
              case Phase.selectMain_e:
                elView.listItemUpdate();
                processSelectEvent();
                break;
              case Phase.dispEventInformation_e:
                break;
              case Phase.dispHistory_e:
                break;
              case Phase.exit_e:
                // exitEventTop is called only after the list has finished easing out, and is
                // called again each frame while the phase stays exit_e.
                if( elView.IsTweening) {    // ListViewアニメーション終了を待ちます
                    break;
                }
                exitEventTop();
                break;
            }
        }

        //-------------------------------------------------------------------
        // onDestroy
        //-------------------------------------------------------------------
        protected override void eventDestroyScene()
        {
            listItemPrefab = null;
            EventBase.DestroyBannerObject();
        }

        //------------------------------------------
        // SubSceneから各サブシーン終了時の戻り値コールバック
        //------------------------------------------
        protected sealed override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
        {
            var sceneType = endScene.GetType();
            // In session, the title bar handler and both buttons are restored after every sub
            // scene except a banner download.
            if (IsInSession && !(endScene is GetBanner)) {
                ModeQuestMenu.titleBar.OnClickHandler = titleButtonDelegate;
                ModeQuestMenu.titleBar.SetButtonEnable(true, true);
            }
            // The subclass sees the ending first; true returns immediately.
            if (endSubSceneNotify(endScene, result)) {
                return;
            }
            if (sceneType == typeof(GetBanner)) {
                Banner banner = getBannerHandler(result);
                setBanner(banner);
            } else if (endScene is EventInformationBase) {
                // Outside a session there is no select menu, so closing the information page exits
                // the screen.
                if (IsInSession) {
                    transitionSelectEvent(true);
                } else {
                    transitionExitTop();
                }
            } else if (endScene is RaidHistory) {
                transitionSelectEvent(true);
            }

            // Whenever handling leaves the phase at selectMain_e, all UI and the banner are
            // enabled again.
            if (getPhase() == Phase.selectMain_e) {
                allUIEnabled(true);
                showBanner(true);
            }
        }

        //--------------------------------------------------------------
        // ボタンクリックミニールーチン
        //--------------------------------------------------------------
        bool prefabButtonDelegate(UIMessage instance, object param)
        {
            bool hit = false;
            // Buttons are matched by object name, and only the history button is handled.
            switch(instance.name)
            {
              case "Event_Button_History":
                transitionHistory();
                hit = true;
                break;
            }

            // The confirm sound plays only for a handled button.
            if (hit)
            {
                // クリック音再生
                SoundManager.PlaySE(SoundManager.SEID.ok_e);
            }

            return hit;
        }

        protected void createHistoryButton()
        {
            // The button is labeled from the EventLib text key and created inactive, so it stays
            // hidden until something activates it.
            historyButton = createHistoryButton(prefabButtonDelegate);
            if (historyButton != null)
            {
                historyButton.label.text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "buttonTextHistory");
                VersionUtility.SetActive(historyButton.go, false);
            }
        }

        //-------------------------------------------------------------------
        // タイトルバー操作ハンドラ
        //-------------------------------------------------------------------
        //------------------------------------------
        // ボタン左が押された時
        //------------------------------------------
        protected override bool titleButtonLeft()
        {
            bool res = false;
            // The left button works only in selectMain_e, exiting with backward easing; in other
            // phases it reports false.
            switch(getPhase())
            {
              case Phase.selectMain_e:
                easeDir = EaseDirection.backward_e;
                transitionExitTop();
                res = true;
                break;
            }
            return res;
        }
        //------------------------------------------
        // ボタン右が押された時
        //------------------------------------------
        protected override bool titleButtonRight()
        {
            bool res = false;
            switch (getPhase())
            {
              // The right button opens the information page without asking for ranking, and only
              // in selectMain_e.
              case Phase.selectMain_e:
                transitionEventInformation(false);
                res = true;
                break;
            }
            return res;
        }

        //------------------------------------------
        // イベントリスト取得へ移行
        //------------------------------------------
        protected virtual void transitionGetEventList()
        {
            // The start hook runs before the phase is set, and getEventList_e does nothing per
            // frame, so the subclass must move on by itself.
            startGetEventList();
            setPhase(Phase.getEventList_e);
        }
        //------------------------------------------
        // 初期表示へ移行
        //------------------------------------------
        protected virtual void transitionSelectEvent(bool isBack)
        {
            // Outside a session the select menu is replaced by the information page.
            if (!IsInSession) {
                transitionEventInformation(false);
                return;
            }
            // A true isBack plays the easing backward.
            easeDir = (isBack) ? EaseDirection.backward_e : EaseDirection.forward_e;
            if (!startSelectEvent(isBack)) {
                return;
            }
            showEventTopUI(true);
            showBanner(true);
            allUIEnabled(true);
            ModeQuestMenu.titleBar.SetButtonEnable(true, true);
            ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.detail_e);
            setPhase(Phase.selectMain_e);
        }

        //------------------------------------------
        // イベント詳細ページへ移行
        //------------------------------------------
        protected virtual void transitionEventInformation(bool isToRanking)
        {
            showEventTopUI(false);
            // The ranking request is honored only for a ranking-type event: with isToRanking true,
            // a non-ranking event or a null eventInfo still passes false.
            bool isCompatible = (eventInfo != null && eventInfo.isEventType_Ranking()) ? isToRanking : false;
            easeDir = EaseDirection.forward_e;
            easeOutListView(elView);
            startEventInformation(isCompatible);
            setPhase(Phase.dispEventInformation_e);
        }

        //------------------------------------------
        // ヒストリーページへ移行
        //------------------------------------------
        protected virtual void transitionHistory()
        {
            // Outside a session, history is replaced by the information page.
            if (!IsInSession) {
                transitionEventInformation(false);
                return;
            }
            easeDir = EaseDirection.forward_e;
            easeOutListView(elView);
            showEventTopUI(false);
            startEventHistory();
            setPhase(Phase.dispHistory_e);
        }
        //------------------------------------------
        // 終了へ移行
        //------------------------------------------
        protected virtual void transitionExitTop()
        {
            // Title buttons and banner are hidden and the list eases out; eventUpdateScene calls
            // exitEventTop once the tween ends.
            ModeQuestMenu.titleBar.SetButtonVisible(false, false);
            showBanner(false);
            easeOutListView(elView);
            setPhase(Phase.exit_e);
        }
    }
}
