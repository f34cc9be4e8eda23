/*
 * Drives the home screen. It builds a set of home widgets, fetches server data through a
 * GetHomeInfo sub-scene, lays out the widgets from the reply, and then updates them every frame
 * until a menu transition is requested. The phases run from the data request, through waiting for
 * the team widget to load, to execution and finally exit, where the chosen menu and parameter go
 * back to the quest menu. Widgets call back through IHomeTop to leave the screen, open the
 * AchievementTop sub-scene, toggle input and queue banner downloads. A forced mission tutorial
 * shows an arrow and records its stage in SystemData.Tutorial.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using ObneRix.DataStream.ServerData;
using ObneRix.Event;


/// <summary>
/// @brief ホーム画面
/// </summary>
public class HomeTop : ModeQuestMenu, IHomeTop
{
    /// <summary>
    /// End code that AchievementTop returns for a plain close. Any other code means it asked to
    /// follow a link.
    /// </summary>
    public const int END_CODE_NORMAL = 0;
    /// <summary>
    /// Horizontal step added to the next widget position for each optional widget (event raid,
    /// gacha) that is present.
    /// </summary>
    const float nextWidgetPositionOffsetX = 135f;

    /// <summary>
    /// Filled in creation order by createHomeWidget. Updating, input toggling and teardown all walk
    /// it in that order.
    /// </summary>
    private List<HomeWidget> widgetList = new List<HomeWidget>();
    private Phase phase;
    /// <summary>
    /// Null until exitHome sets it; in that case the exit phase falls back to the quest menu.
    /// </summary>
    private ModeQuest.ReturnParam retParam;

    private UIPanel homePanel;
    private HomeInfo homeInfo;
    private HomeWidget_Quest widgetQuest;
    private HomeWidget_Achievement widgetAchievement;
    private HomeWidget_Gacha widgetGacha;
    private HomeWidget_Mail widgetMail;
    private HomeWidget_Team widgetTeam;
    private HomeWidget_Banner widgetBanner;
    private HomeWidget_EventRaid widgetEventRaid;
    private HomeWidget_System widgetSystem;
    private HomeWidget_TotalPower widgetTotalPower;

    /// <summary>
    /// Banner file names accumulated here are sent together in one GetBanner request. The list is
    /// null until first set.
    /// </summary>
    private List<string> bannerNameList;
    private GameObject tutorialArrow;
    private Vector3 tutorialArrowPosition = new Vector3(60, -55, -50);
    private Quaternion tutorialArrowRotation = Quaternion.Euler(0, 0, 300);

	/// <summary>
	/// Start position for the event raid, gacha and mail widgets before any offsets are added.
	/// </summary>
	private readonly Vector3 widgetDefaultPosition = new Vector3( -250, 310, 0);

    UIPanel IHomeTop.GetPanel()
    {
        return homePanel;
    }

    bool IHomeTop.TransitionModeQuest(ModeQuest.MenuId toMenuId, object toParam)
    {
        // Always accepted: it only records the target and switches to exit_e, so the screen is
        // left on the next update.
        exitHome(toMenuId, toParam);
        return true;
    }

    bool IHomeTop.TransitionAchievement(object toParam)
    {
        // Opening is refused before home data and widgets are ready, and while an AchievementTop
        // is already running.
        if (phase != Phase.execute_e)
        {
            return false;
        }

        if (getSubScene<AchievementTop>() != null)
        {
            return false;
        }

        // チームウィジェットを非アクティブにする
        widgetTeam.ShowWidget(false);

        VersionUtility.SetActive(_uiTop, false);
        var sceneAchievement = entrySubScene<AchievementTop>(toParam);
        // While a GetHomeInfo request is in flight, the event info is not set here;
        // onGetHomeInfoEnd passes the fresh event info to AchievementTop when the reply arrives.
        if (sceneAchievement != null && getSubScene<GetHomeInfo>() == null)
        {
            sceneAchievement.SetEventInfo(homeInfo == null ? null : homeInfo.eventInfo);
        }

        // Entering missions during the forced tutorial moves stage 0 to 1 and hides the arrow.
        if (isForceMissionTutorial())
        {
            SystemData.TutorialInfo tutorialInfo = SystemData.Tutorial;
            if (tutorialInfo.forceMission == 0)
            {
                tutorialInfo.forceMission = 1;
                SystemData.Tutorial = tutorialInfo;
            }
            setTutorialArrow(false);
        }

        return true;
    }

    void IHomeTop.AllUIEnabled(bool sw)
    {
        allUIEnabled(sw);
    }

    void IHomeTop.GetBanner(string[] bannerNames)
    {
        // Null is treated as an empty list. The GetBanner request then carries every name
        // accumulated so far, not only these.
        if (bannerNames == null)
        {
            bannerNames = new string[0];
        }
        ((IHomeTop)this).AddGetBannerList(bannerNames);

        var param = new GetBanner.Param();
        param.filenames = bannerNameList.ToArray();
        entrySubScene<GetBanner>(param);
    }

    void IHomeTop.SetGetBannerList(string[] bannerNames)
    {
        if (bannerNames == null)
        {
            bannerNames = new string[0];
        }
        // Replaces the accumulated list. onGetHomeInfoEnd calls this with null to start from an
        // empty list.
        bannerNameList = new List<string>(bannerNames);
    }

    void IHomeTop.AddGetBannerList(string[] bannerNames)
    {
        if (bannerNames == null)
        {
            bannerNames = new string[0];
        }
        // The first addition creates the list; later ones append, duplicates included.
        if (bannerNameList == null)
        {
            ((IHomeTop)this).SetGetBannerList(bannerNames);
        }
        else
        {
            bannerNameList.AddRange(bannerNames);
        }
    }

    protected override void EntryScene()
    {
        homePanel = _uiTop.AddComponent<UIPanel>();
        HomeWidget.InitHomeWidgetSystem(_commonView);

        initTitleBarWithHide("title_empty", null, false, false, true);
        // Widgets start with input off until the first data load completes.
        createHomeLayout();
    }

    protected override void StartScene()
    {
        PUNManager punManager = SingletonGO<PUNManager>.GetInstance();
        punManager.Cleanup();

        phase = Phase.getHomeInfo_e;
    }

    protected override void UpdateScene()
    {
        switch (phase)
        {
            case Phase.getHomeInfo_e:
                getHomeInfo();
                // The reply arrives later through EndSubSceneNotify. This next phase only waits
                // for the team widget.
                phase = Phase.waitWidgetLoad_e;
                break;
            case Phase.waitWidgetLoad_e:
                // Only the team widget's load state gates the move to execute_e.
                if (syncWidget())
                {
                    widgetQuest.ShowWidget(true);
					widgetAchievement.ShowWidget( true);
                    setTutorialArrow(true);
                    allUIEnabled(true);
                    phase = Phase.execute_e;
                }
                break;
            case Phase.execute_e:
                updateWidget();
                break;
            case Phase.exit_e:
                if (retParam == null)
                {
                    // With no target recorded, the screen leaves for the quest menu with code 0.
                    retParam = new ModeQuest.ReturnParam(ModeQuest.MenuId.Quest_e, null, 0);
                }
                menuExit(retParam);
                break;
        }
    }

    protected override void DestroyScene()
    {
        if (tutorialArrow != null)
        {
            // The arrow is created lazily and belongs to this scene, so it is destroyed here along
            // with the widget system.
            UnityEngine.Object.Destroy(tutorialArrow);
        }
        tutorialArrow = null;

        HomeWidget.ExitHomeWidgetSystem();
    }

    protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
    {
        var type = endScene.GetType();
        int endCode = result.EndCode;

        if (typeof(GetHomeInfo) == type)
        {
            // ホーム画面情報取得
            var getHomeInfoResult = result as GetHomeInfo.ReturnParam;
            // A result of another type yields a null homeInfo. onGetHomeInfoEnd still refreshes
            // the menu badges in that case.
            homeInfo = getHomeInfoResult == null ? null : getHomeInfoResult.homeInfo;

            onGetHomeInfoEnd(homeInfo);

            if (getHomeInfoResult != null && getHomeInfoResult.isRetry)
            {
                // The dialog's only button leads to the summon menu.
                this.sceneDialogBox("RetrySummonHome", (dlg, key, buttonIdx) =>
                {
                    exitHome(ModeQuest.MenuId.Summon_e, null);
                }, null, new string[] { string.Empty });
            }
        }
        else if(typeof(AchievementTop) == type)
        {
            AchievementTop.Return linkParam = result as AchievementTop.Return;

			initTitleBar("title_empty", null, false, false);
            if (linkParam != null)
            {
                // A non-normal end code means AchievementTop asked to follow a link string. If the
                // string cannot be parsed, the home menu is reloaded instead.
                if (endCode != END_CODE_NORMAL)
                {
                    var param = ModeQuest.GetChangeMenuParamFromString(linkParam.linkParam);
                    if (param != null)
                    {
                        exitHome(param.awakeMenu, param.menuParam);
                    }
                    else
                    {
                        exitHome(ModeQuest.MenuId.Home_e, null);
                    }
                }
                else
                {
                    // On a plain close, the team widget and the UI hidden when missions opened are
                    // restored, and home info is fetched again.
                    showTitleBar(false);
                    widgetTeam.ShowWidget(true);
                    VersionUtility.SetActive(_uiTop, true);
                    phase = Phase.getHomeInfo_e;
                }
            }
        }
        else if(typeof(GetBanner) == type)
        {
            // The same banner result goes to the banner, quest and achievement widgets.
            var banner = result as GetBanner.Result;
            widgetBanner.SetBanner(banner);
            widgetQuest.SetBanner(banner);
            widgetAchievement.SetBanner(banner);
        }
    }

    public override bool Exit()
    {
        // Entries that compare equal to null are skipped so that teardown continues past them.
        widgetList.ForEach((widget) =>
        {
            if (null == widget)
            {
                return;
            }
            widget.DestructWidget();
        });

        return true;
    }


    public override bool isRecallSameMenu()
    {
        // Reports a same-menu recall while missions are open.
        return getSubScene<AchievementTop>() != null;
    }

    public override bool OnPauseHandler(bool isPause)
    {
        // With missions open, pause handling is left to the base class. Otherwise, returning to
        // the foreground refreshes home info, and getHomeInfo skips that if a request is already
        // running.
        if (getSubScene<AchievementTop>() != null)
        {
            return base.OnPauseHandler(isPause);
        }

        if (isPause == false)
        {
            getHomeInfo();
        }

        return true;
    }

    #region Layout
    private void createHomeLayout()
    {
        widgetQuest = createHomeWidget<HomeWidget_Quest>();
        widgetAchievement = createHomeWidget<HomeWidget_Achievement>();
        widgetGacha = createHomeWidget<HomeWidget_Gacha>();
        widgetMail = createHomeWidget<HomeWidget_Mail>();
        widgetTeam = createHomeWidget<HomeWidget_Team>();
        widgetBanner = createHomeWidget<HomeWidget_Banner>();
        widgetEventRaid = createHomeWidget<HomeWidget_EventRaid>();
        widgetSystem = createHomeWidget<HomeWidget_System>();
        widgetTotalPower = createHomeWidget<HomeWidget_TotalPower>();

        allUIEnabled(false);
    }

    private T createHomeWidget<T>()
        where T : HomeWidget
    {
        // The GameObject is created by the widget type's full name under _uiTop, and a component
        // of that type is attached. Only a non-null component is initialized with this screen and
        // registered.
        var obj = _guiMng.CreateObject(typeof(T).FullName, _uiTop);
        T t = obj.AddComponent<T>();

        if (null != t)
        {
            t.InitWidget(this);
            widgetList.Add(t);
        }

        return t;
    }

    private bool syncWidget()
    {
        if (!widgetTeam.IsLoadEnd()) {
            return false;
        }

        return true;
    }

    private void updateWidget()
    {
        widgetList.ForEach((widget) =>
        {
            if (null == widget || !widget.IsWidgetActive())
            {
                return;
            }
            widget.UpdateWidget();
        });
    }

    private void allUIEnabled(bool sw)
    {
        widgetList.ForEach((widget) =>
        {
            // Widgets whose component is disabled keep their input state. The header menu buttons
            // and the avatar follow sw as well.
            if (null == widget || !widget.enabled)
            {
                return;
            }
            widget.SetInputEnabled(sw);
        });

        mainMenu.ButtonEnabled = sw;
        userStatus.AvatarEnabled = sw;
    }
    #endregion

    private void getHomeInfo()
    {
        // At most one GetHomeInfo runs at a time, and repeated triggers while one is active are
        // ignored.
        if (this.getSubScene<GetHomeInfo>() != null)
        {
            return;
        }

        this.entrySubScene<GetHomeInfo>();
    }

    private void onGetHomeInfoEnd(HomeInfo hInfo)
    {
        EventInfo eventInfo = null;

        // ヘッダー移動ボタン、ユーザーステータスの更新
        mainMenu.updateBadgeNumber();

        // Without data, only the menu badges are refreshed, and AchievementTop receives a null
        // event.
        if (hInfo != null)
        {
            AchievementData.CheckInvalidStatus(hInfo.eventInfo);

            var basePosition = widgetDefaultPosition;
            // イベントの有無に応じて、各ウィジェットの配置位置をずらす
            var existEvent = widgetEventRaid.InitEventRaidInfo(hInfo.eventInfo, basePosition);
            // Example: with both an event and a gacha present, the mail widget ends at x = -250 +
            // 135 + 135 = 20; with neither, it stays at -250.
            if (existEvent)
            {
                basePosition = new Vector3(basePosition.x + nextWidgetPositionOffsetX, basePosition.y, basePosition.z);
            }

            var existGacha = widgetGacha.InitGachaInfo(basePosition);
            if (existGacha)
            {
                basePosition = new Vector3(basePosition.x + nextWidgetPositionOffsetX, basePosition.y, basePosition.z);
            }

            // 画像・説明文はシーケンス的に後半に集約してるので、クリア
            (this as IHomeTop).SetGetBannerList(null);

            widgetMail.InitMailInfo(basePosition);
            widgetQuest.InitQuestInfo(hInfo.buttonInfo);
            // The widget receives the stored previous reward count together with the current one.
            // The stored count is overwritten with the current one only afterwards.
            widgetAchievement.InitAchievementInfo(hInfo.buttonInfo, AchievementState.LatestRewardCount, AchievementData.RewardCount);
            widgetBanner.InitBannerInfo(hInfo.bannerInfo);
            widgetSystem.InitSystemInfo();
            widgetTotalPower.UpdateTotalPower();

            AchievementState.LatestRewardCount = AchievementData.RewardCount;
            eventInfo = hInfo.eventInfo;
        }

        var achievementTopScene = this.getSubScene<AchievementTop>();
        if (achievementTopScene != null)
        {
            achievementTopScene.SetEventInfo(eventInfo);
        }
    }

    private void exitHome(ModeQuest.MenuId toMenuId, object toParam)
    {
        retParam = new ModeQuest.ReturnParam(toMenuId, toParam, END_CODE_NORMAL);
        phase = Phase.exit_e;
    }

    private bool isForceMissionTutorial()
    {
        // Returns true in stage 0. In stage 1 or 3 it returns true only when RewardCountNormal is
        // above zero, and then writes stage 3. Example: stage 1 with RewardCountNormal 2 becomes
        // stage 3 and returns true; stage 2 returns false.
        SystemData.TutorialInfo tutorialInfo = SystemData.Tutorial;
        if (tutorialInfo.forceMission == 0)
        {
            return true;
        }

        if (tutorialInfo.forceMission == 0 || tutorialInfo.forceMission == 1 || tutorialInfo.forceMission == 3)
        {
            if (AchievementData.RewardCountNormal > 0)
            {
                tutorialInfo.forceMission = 3;
                SystemData.Tutorial = tutorialInfo;
                return true;
            }
        }

        return false;
    }

    private void setTutorialArrow(bool enable)
    {
        // Outside the tutorial the arrow is hidden even when enable is true.
        if (isForceMissionTutorial() == false)
        {
            enable = false;
        }

        // The arrow is built on the first call whatever enable is; after that it is only shown or
        // hidden.
        if (tutorialArrow == null)
        {
            // 矢印生成
            tutorialArrow = _resMng.CreateObject("Prefabs/UI/", "Tutorial/TutorialAllow");
            sceneAddObject(_nguiTop, tutorialArrow);
            tutorialArrow.layer = 8;
            tutorialArrow.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            tutorialArrow.transform.localPosition = tutorialArrowPosition;
            tutorialArrow.transform.localRotation = tutorialArrowRotation;
            _screen.setMultiAspectBottom(tutorialArrow);

        }

        VersionUtility.SetActive(tutorialArrow, enable);
    }

    private enum Phase
    {
        getHomeInfo_e,
        waitWidgetLoad_e,
        execute_e,
        exit_e
    }
}
