/*
 * Drives a menu scene that lists missions in a daily or a normal mode, lets the player sort them,
 * open a detail dialog and claim rewards. UpdateScene runs a state machine: it fetches mission and
 * prize definitions by packet, then user achievement data through a GetUserData sub-scene, then
 * rebuilds and eases in the list, then waits for input. List clicks, title-bar buttons and dialog
 * callbacks only set phase or subPhase, and the next UpdateScene call acts on them. Claiming posts
 * AcceptAchievementMission, applies the returned prizes to user data and reopens the dialog.
 * Leaving stores an end code and link parameter, waits for tweens and dialogs, and returns them in
 * a Return.
 */
using System;
using UnityEngine;
using ObneRix.Event;

/// <summary>
/// Control moves through the phase and subPhase fields rather than direct calls, so most callbacks
/// here only change state and let the next UpdateScene call act.
/// </summary>
public class AchievementTop : ModeQuestMenu
{
	/// <summary>
	/// Returned through Return when the left title button leaves the scene while input is awaited.
	/// </summary>
	public const int END_CODE_BACK = 0;
	/// <summary>
	/// Returned only when the challenge button is pressed on a mission with a non-empty linkParam,
	/// which travels along as the Return's link parameter.
	/// </summary>
	public const int END_CODE_CHALLENGE = 1;

	/// <summary>
	/// Compared with the info field of each section of the mission-list response; a match keeps the
	/// locally loaded data for that section.
	/// </summary>
	const string RESULT_SAME_VERSION = "same_version";

	/// <summary>
	/// Prefabs load as "Achievement/&lt;name&gt;", for example "Achievement/AchievementSort".
	/// </summary>
	const string PREFAB_PATH = "Achievement";
	const string PREFAB_NAME_LIST_ITEM = "AchievementMission";
	const string PREFAB_NAME_SORT_BUTTON = "AchievementSort";
	const string PREFAB_NAME_SORT_WINDOW = "AchievementSortWindow";
	/// <summary>
	/// Each button name also serves as its text key, and rewardDialogDelegate matches the clicked
	/// GameObject's name against these constants.
	/// </summary>
	const string DLG_BUTTON_CLOSE = "close";
	const string DLG_BUTTON_REFRESH = "refresh";
	const string DLG_BUTTON_EXPLAIN = "explain";
	const string DLG_BUTTON_CHALLENGE = "challenge";
	const string DLG_BUTTON_RECEIVE = "achievementReceive";

	// Private Members
	PacketBase packet			= null;
	/// <summary>
	/// StartScene resets this again through refreshAchievementList, so the first update begins the
	/// server fetch.
	/// </summary>
	Phase phase					= Phase.getAchievement_e;
	/// <summary>
	/// Advanced by adding one from three places: getAchievementProc, the mission-list callback and
	/// EndSubSceneNotify; the enum order therefore defines the fetch sequence.
	/// </summary>
	GetPhase getPhase			= GetPhase.getList_e;

	/// <summary>
	/// Read only while phase is execute_e.
	/// </summary>
	SubPhase subPhase			= SubPhase.waitInput_e;
	SortButton sortButton		= new SortButton();

	/// <summary>
	/// Stored by exitAchievement and packed into the Return when the exit phase finishes.
	/// </summary>
	int retCode					= 0;
	string retParam				= string.Empty;
	/// <summary>
	/// The fetch's finish step does nothing while this is null, so the scene stays in the fetch
	/// phase until SetEventInfo has been called.
	/// </summary>
	EventInfo eventInfo			= null;

	/// <summary>
	/// Identifier of the clicked mission; startSelectMission resets it to 0, and the detail dialog,
	/// help text and announce title all read it.
	/// </summary>
	UInt32 selAchievementId		= 0;
	/// <summary>
	/// Set after a successful claim so that closing the dialog re-fetches the list instead of
	/// returning straight to selection; cleared by refreshAchievementList.
	/// </summary>
	bool isNeedRefresh			= false;
	/// <summary>
	/// Loaded once and shared by every list item that createAchievementListItem builds.
	/// </summary>
	UnityEngine.Object listItemPrefab	= null;

	AchievementListView achievementListView = null;
	/// <summary>
	/// Indexed by casting listMode to int; saved before a mode switch or refresh and restored in
	/// the refresh phase.
	/// </summary>
	Vector3[] listScrollPos				= null;					// 各リストの最終スクロール位置
	AchievementListView.ListMode listMode = AchievementListView.ListMode.daily_e;	// 表示モード
	/// <summary>
	/// Static, so the chosen sort carries over to later instances of this scene.
	/// </summary>
	static AchievementListView.SortType sortType = AchievementListView.SortType.default_e;	// 表示タイプ
	GameObject tutorialArrow	= null;
	/// <summary>
	/// Added to the challenge button's position so the arrow sits 64 units above it and 10 units
	/// nearer on z.
	/// </summary>
	Vector3 tutorialArrowOffset		= new Vector3(0.0f, 64.0f, -10.0f);
	Quaternion tutorialArrowRotation = Quaternion.Euler(0.0f, 0.0f, 270.0f);
	/// <summary>
	/// Checked on the first completed fetch only, then cleared, so later refreshes keep whatever
	/// mode the player picked.
	/// </summary>
	bool isDailyActiveCheck			= true;					// デイリーは進行中が無ければ通常へ切り替え

	public enum TutorialPhase
	{
		start_e	= 0,
		missionDetail_e,
		missionChallenge_e,
		missionClear_e,
		missionRecieve_e,
		end_e,
	}

	/// <summary>
	/// Carries the mission's link parameter next to the end code.
	/// </summary>
	public class Return : SceneBase.EndResult
	{
		public string linkParam;

		public Return(string link, int code) : base(code)
		{
			linkParam = link;
		}
	}

	/// <summary>
	/// A null argument yields a new EventInfo with clearEventType applied, so the fetch's finish
	/// step can proceed either way.
	/// </summary>
	public void SetEventInfo(EventInfo ei)
	{
		if (null == ei)
		{
			eventInfo = new EventInfo();

			eventInfo.clearEventType();
		}
		else
		{
			eventInfo = ei;
		}
	}

	//! シーン開始処理
	protected override void EntryScene()
	{
		// パケット
		packet = gameObject.AddComponent<PacketBase>();

		// 管理構造体初期化
		AchievementInfo.LoadData();
		ManagementPrize.LoadData();

		// タイトルバー
		initTitleBar("title_mission", titleButtonDelegate);

		// With listMode still daily_e, the right button is labelled for the total list.
		setTitleButtonRight();
		titleBar.SetButtonString(MenuTitleBar.Button.left_e, MenuTitleBar.Kind.home_e);
		titleBar.ButtonAnimationEnabled = false;
		showTitleBar(true);

		setTickerMessage();

		// リスト位置初期化
		int num = System.Enum.GetValues(typeof(AchievementListView.ListMode)).Length;
		// One saved scroll position per ListMode value, each starting at zero.
		listScrollPos = new Vector3[num];

		for(int i=0; i<num; i++)
		{
			listScrollPos[i] = Vector3.zero;
		}
	}

	//! シーン主処理開始
	protected override void StartScene()
	{
		// ソートボタン
		createSortButton();

		// リスト生成
		createAchievementList();

		// Needs sortButton.go from createSortButton, and adjustListViewArea needs the list view
		// from createAchievementList, so this order matters.
		setMultiAspect();
		adjustListViewArea();

		// リストを持ってきて表示
		refreshAchievementList();
	}

	//! シーン主処理
	protected override void UpdateScene()
	{
		// accept_e has no case, so nothing runs here while a claim request is pending; its
		// response callback moves the phase on.
		switch(phase)
		{
		case Phase.getAchievement_e:
			getAchievementProc();
			break;

		case Phase.refresh_e:
			// Restores the scroll position saved for the current mode before the rebuild.
			achievementListView.ScrollPosition = listScrollPos[(int)listMode];
			achievementListView.RefreshListView(listMode, sortType);
			setSortNumber();
			easeInListView(achievementListView, EaseDirection.forward_e);

			phase = Phase.easeIn_e;
			break;

		case Phase.easeIn_e:
			achievementListView.listItemUpdate();

			// Input stays blocked until the ease-in tween ends.
			if(achievementListView.IsTweening)
			{
				break;
			}

			startSelectMission();
			break;

		case Phase.execute_e:
			achievementListView.listItemUpdate();

			switch(subPhase)
			{
			case SubPhase.waitInput_e:
				break;

			// In its dialog branch showDialog calls scenePause and leaves subPhase as
			// showDialog_e; the dialog callbacks bring it back to waitInput_e through
			// startSelectMission.
			case SubPhase.showDialog_e:
				showDialog(selAchievementId);
				break;

			case SubPhase.showHelp_e:
				showHelp(selAchievementId);
				break;

			case SubPhase.showSortDialog_e:
				showSortDialog();
				break;
			}
			break;

		case Phase.exit_e:
			// Leaves only after the ease-out started by exitAchievement and every open scene
			// dialog have finished.
			if(true == IsTween || 0 < sceneDialogCount())
			{
				break;
			}

			// チュートリアル終了
			SystemData.TutorialInfo tutorial = SystemData.Tutorial;
			// A forceMission value of 2 is turned back into 1 before leaving, the same change the
			// close button makes.
			if(2 == tutorial.forceMission)
			{
				tutorial.forceMission = 1;
				SystemData.Tutorial = tutorial;
			}

			menuExit(new Return(retParam, retCode));
			break;
		}
	}

	//! シーン主処理終了
	protected override void DestroyScene()
	{
		// Records the current reward count as the latest seen value on the way out.
		AchievementState.LatestRewardCount = AchievementData.RewardCount;

		if(null != tutorialArrow)
		{
			UnityEngine.Object.Destroy(tutorialArrow);
		}
		tutorialArrow = null;
	}

	//! サブシーン終了通知
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		// サーバからステータスをもらった
		if(null != endScene as GetUserData)
		{
			// ステップ進める
			getPhase = getPhase + 1;
		}
		// 報酬獲得のお知らせをもらった
		else if(null != endScene as ImageDialogConverter)
		{
			// Runs when the help text from showHelp has been converted; with no result there is
			// nothing to show, so selection resumes.
			if(false == createAnnounceDialog(result as ImageDialogConverter.Result))
			{
				startSelectMission();
			}
		}
	}

	//! マルチアスペクトにコールバック
	protected override void setMultiAspect()
	{
		// Lets the multi-aspect layout place the sort button.
		_screen.setMultiAspectTop(sortButton.go);
	}

	//! 選択開始
	void startSelectMission()
	{
		// Clearing the selection, resetting both phases and re-enabling the UI together make this
		// the common return point after every dialog.
		selAchievementId = 0;

		phase = Phase.execute_e;
		subPhase = SubPhase.waitInput_e;

		sceneResume();
		allUIEnabled(true);
	}

	//! 実績詳細ダイアログ表示
	void showDialog(UInt32 achievementId)
	{
		// Status decides the action: 101 claims at once with mode 0; 1, 2 and 100 open the detail
		// dialog; any other value re-fetches the list.
		AchievementInfo.Mission mission = AchievementInfo.GetMission(achievementId);
		if(null == mission)
		{
			startSelectMission();
			return;
		}

		int status = AchievementData.GetStatus(mission.id);
		switch(status)
		{
		case 101:
			callAcceptAchievementMission(mission.id, 0);
			break;

		case 1:
		case 2:
		case 100:
			ManagementPrize.PrizeData[] prizeData = ManagementPrize.GetPrizeData(mission.attachData);
			AdditionalAchievementReward additionalObj = createAchievementDialog(mission.id, status, rewardDialogDelegate, rewardDialogCancelDelegate);
			Vector3 buttonPos = Vector3.zero;

			if(null != additionalObj)
			{
				additionalObj.SetRewardData(prizeData);

				// The arrow is placed only when the dialog has a challenge button, and
				// setTutorialArrow further limits it to forceMission 2.
				if(additionalObj.GetButtonPosition(DLG_BUTTON_CHALLENGE, ref buttonPos))
				{
					buttonPos += tutorialArrowOffset;
					setTutorialArrow(additionalObj.transform, buttonPos);
				}
			}
			scenePause();
			break;

		default:
			refreshAchievementList();
			break;
		}
	}

	//! 実績説明表示表示
	void showHelp(UInt32 achievementId)
	{
		AchievementInfo.Mission mission = AchievementInfo.GetMission(achievementId);
		if(null == mission)
		{
			startSelectMission();
			return;
		}

		// The converted text comes back through EndSubSceneNotify, which opens it as a banner
		// window.
		string text = AchievementInfo.CreateMissionExplain(mission);
		ImageDialogConverter.Param param = new ImageDialogConverter.Param();
		param.originalText = text;
		entrySubScene<ImageDialogConverter>(param);
		scenePause();
	}

	//! ソートダイアログ表示
	void showSortDialog()
	{
		GameObject windowObj = loadAchievementUI(PREFAB_NAME_SORT_WINDOW);
		if(null == windowObj)
		{
			return;
		}

		DialogSortAchievement window = windowObj.AddComponent<DialogSortAchievement>();

		window.SetFinishDelegate(sortDialogDelegate);
		window.ActiveSortType = sortType;
		window.Open();

		scenePause();

		// The previous sort window, if any, is destroyed so that only one stays referenced.
		if(null != sortButton.dialogGO)
		{
			UnityEngine.Object.Destroy(sortButton.dialogGO);
		}
		sortButton.dialogGO = windowObj;
	}

	//! 終了
	void exitAchievement(int code, string param = null)
	{
		// param defaults to null, so the back button yields a Return whose linkParam is null.
		retCode = code;
		retParam = param;

		phase = Phase.exit_e;
		// Starts the UI ease-out that the exit phase waits on.
		easeOutUI();

		sceneResume();
	}

	//! タイトルボタンコールバック
	bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
	{
		// Returns true only when the press leaves the scene or switches the list mode.
		bool result = false;

		switch(buttonSide)
		{
		case MenuTitleBar.Button.left_e:
			if(phase == Phase.execute_e)
			{
				switch(subPhase)
				{
				case SubPhase.waitInput_e:
					exitAchievement(END_CODE_BACK);
					result = true;
					break;

				case SubPhase.showHelp_e:
					// While help is shown, the left button closes it the same way the announce
					// dialog's own buttons would.
					announceDialogDelegate(null, null);
					break;
				}
			}
			break;

		case MenuTitleBar.Button.right_e:
			if(phase == Phase.execute_e)
			{
				// Saves the scroll position of the mode being left so that switching back restores
				// it.
				listScrollPos[(int)listMode] = achievementListView.ScrollPosition;

				switch(listMode)
				{
				case AchievementListView.ListMode.daily_e:
					setListMode(AchievementListView.ListMode.normal_e);
					break;

				case AchievementListView.ListMode.normal_e:
					setListMode(AchievementListView.ListMode.daily_e);
					break;

				default:
					// Any other mode returns at once, without the refresh that follows a switch.
					return false;	// 終了
				}
				phase = Phase.refresh_e;
				result = true;
			}
			break;
		}

		return result;
	}

	//! ダイアログコールバック
	void rewardDialogDelegate(GameObject button, AchievementInfo.Mission mission)
	{
		// The clicked button's name picks the action, matching the DLG_BUTTON constants.
		string name = null == button.name ? string.Empty : button.name;
		SystemData.TutorialInfo tutorial = SystemData.Tutorial;

		switch (name)
		{
		// Close re-fetches after a successful claim, otherwise goes back to selection;
		// forceMission 2 is reset to 1.
		case DLG_BUTTON_CLOSE:
			if (isNeedRefresh)
			{
				refreshAchievementList();
			}
			else
			{
				startSelectMission();
			}

			// 「いかに正確にタイマーぼしゅうを進められるかな？」のところでミッションのチュートリアルをスキップできてしまうのを修正
			if (tutorial.forceMission == 2)
			{
				tutorial.forceMission = 1;
				SystemData.Tutorial = tutorial;
			}
			break;

		case DLG_BUTTON_CHALLENGE:
			// Without a link parameter the scene stays, but forceMission 2 still moves to 3.
			if (null != mission && !string.IsNullOrEmpty(mission.linkParam))
			{
				exitAchievement(END_CODE_CHALLENGE, mission.linkParam);
			}

			if (tutorial.forceMission == 2)
			{
				tutorial.forceMission = 3;
				SystemData.Tutorial = tutorial;
			}
			break;

		case DLG_BUTTON_EXPLAIN:
			// ダイアログ消えてタイトルの詳細解説を表示する
			sceneResume();
			// selAchievementId is kept, so showHelp and later OnCloseAnnounceDialog work on the
			// same mission.
			subPhase = SubPhase.showHelp_e;
			break;

		case DLG_BUTTON_RECEIVE:
			// 受け取ります
			callAcceptAchievementMission(mission.id, 1);
			// Mode 1 requests the claim; the response callback opens a new dialog.
			break;

		// Unknown buttons behave exactly like close.
		default:
			if (isNeedRefresh)
			{
				refreshAchievementList();
			}
			else
			{
				startSelectMission();
			}

			if (tutorial.forceMission == 2)
			{
				tutorial.forceMission = 1;
				SystemData.Tutorial = tutorial;
			}
			break;
		}
	}

	//! ダイアログキャンセルコールバック
	bool rewardDialogCancelDelegate(DialogBoxBase instance)
	{
		// Cancel closes the dialog and follows close's path, minus the tutorial change.
		instance.Close(true, 0.15f);
		if(isNeedRefresh)
		{
			refreshAchievementList();
		}
		else
		{
			startSelectMission();
		}

		return true;
	}

	//! リストクリックコールバック
	bool listClickDelegate(UIMessage instance, ListViewItem item)
	{
		// Items that are not AchievementListItem, or have no status, return false and select
		// nothing.
		AchievementListItem achItem = item as AchievementListItem;
		AchievementData.StatusData status = (null != achItem) ? achItem.StatusData : null;
		if(null == status)
		{
			return false;
		}

		selAchievementId = status.achievementId;

		// The dialog opens on the next UpdateScene call, not here.
		subPhase = SubPhase.showDialog_e;

		// Clears the new mark both on the item and in the stored state.
		achItem.EnableNew = false;
		AchievementState.ClearStateNew(selAchievementId);

		// For a tutorial item forceMission moves 1 to 2 or 3 to 5; other values are written back
		// unchanged.
		if(null != achItem.ItemInfo && true == achItem.ItemInfo.IsTutorial)
		{
			SystemData.TutorialInfo tutorial = SystemData.Tutorial;
			if(1 == tutorial.forceMission)
			{
				tutorial.forceMission = 2;
			}
			else if(3 == tutorial.forceMission)
			{
				tutorial.forceMission = 5;
			}
			SystemData.Tutorial = tutorial;
		}

		return true;
	}

	//! アナウンスダイアログ終了コールバック
	protected override void OnCloseAnnounceDialog(UIMessage instance, object obj)
	{
		// Closing the help banner reopens the detail dialog for the same mission.
		subPhase = SubPhase.showDialog_e;
		sceneResume();
	}

	bool sortButtonDelegate(UIMessage instance, object obj)
	{
		// The sort window opens on the next UpdateScene call.
		subPhase = SubPhase.showSortDialog_e;
		return true;
	}

	void sortDialogDelegate(AchievementListView.SortType sort)
	{
		// A cancel (none_e) or the current sort changes nothing. The dialog always returns to
		// selection.
		if(sortType != sort
			&& AchievementListView.SortType.none_e != sort)
		{
			sortType = sort;

			// Re-sorts the data already held, without a server fetch or a scroll reset.
			achievementListView.RefreshListView(listMode, sortType);	
			setSortNumber();

			if(sortButton.buttonLabel)
			{
				sortButton.buttonLabel.text = DialogSortAchievement.GetButtonName(sortType);
			}
		}

		startSelectMission();
		sceneResume();
	}

	//! 強制ミッションチュートリアル判定
	bool isForceMissionTutorial()
	{
		SystemData.TutorialInfo tutorial = SystemData.Tutorial;
		if(2 == tutorial.forceMission)
		{
			return true;
		}

		return false;
	}

	//! 矢印チュートリアル設定
	void setTutorialArrow(Transform parent, Vector3 pos)
	{
		// Only forceMission 2 shows the arrow.
		if(false == isForceMissionTutorial())
		{
			return;
		}

		// Any earlier arrow is destroyed first, so at most one exists.
		if(null != tutorialArrow)
		{
			UnityEngine.Object.Destroy(tutorialArrow);
		}

		tutorialArrow = _guiMng.InstantiateUI("Tutorial/TutorialAllow", parent);
		if(null == tutorialArrow)
		{
			return;
		}

		sceneSetLayer(tutorialArrow, 11);
		tutorialArrow.transform.localPosition = pos;
		tutorialArrow.transform.localRotation = tutorialArrowRotation;
	}

	// 実績ダイアログ生成
	AdditionalAchievementReward createAchievementDialog(UInt32 achievementId
	, int status
	, AdditionalAchievementReward.ButtonDelegate onButtonClick
	, DialogBoxBase.OnCancel onCancel
	)
	{
		// Returns null when the mission, the dialog or its additional object is missing;
		// showDialog still pauses in that case.
		AchievementInfo.Mission mission = AchievementInfo.GetMission(achievementId);
		if(null == mission)
		{
			return null;
		}

		DialogBase dialogBase	= sceneDialogBox("AchievementInfo");
		
		if(null == dialogBase)
		{
			return null;
		}
		// The cancel delegate is attached before the additional object is checked, so it is set
		// even when null is returned.
		dialogBase.SetCancelDelegate(onCancel);

		GameObject obj = dialogBase.AdditionalObject;
		if(null == obj)
		{
			return null;
		}
		AdditionalAchievementReward achievement = obj.AddComponent<AdditionalAchievementReward>();
		achievement.CallInitialize();
		achievement.SetMission(achievementId, status);
		achievement.AttachDialog = dialogBase;
		achievement.OnClick = onButtonClick;

		// 閉じるボタン
		DialogBase.ButtonInfo buttonInfo = createButtonInfo(DLG_BUTTON_CLOSE, DLG_BUTTON_CLOSE, DialogBase.ButtonType.Blue);
		// Close is added first on every dialog, then the optional buttons follow.
		achievement.AddButton(buttonInfo);

		// 「くわしく」ボタン
		if(false == string.IsNullOrEmpty(mission.explanatId))
		{
			buttonInfo = createButtonInfo(DLG_BUTTON_EXPLAIN, DLG_BUTTON_EXPLAIN, DialogBase.ButtonType.Blue);
			achievement.AddButton(buttonInfo);
		}

		// 「まだクリアしてないよー」状態なら
		if(false == AchievementData.StatusIsReceived(status))
		{
			if(true == AchievementData.StatusIsClear(status))
			{
				// 「もらいます」ボタン
				buttonInfo = createButtonInfo(DLG_BUTTON_RECEIVE, DLG_BUTTON_RECEIVE, DialogBase.ButtonType.Blue);
				achievement.AddButton(buttonInfo);
			}
			else if (false == string.IsNullOrEmpty(mission.linkParam))
			{
				// 「挑戦する」ボタン
				buttonInfo = createButtonInfo(DLG_BUTTON_CHALLENGE, DLG_BUTTON_CHALLENGE, DialogBase.ButtonType.Blue);
				achievement.AddButton(buttonInfo);
			}
		}

		// 再配置
		Vector3 size = dialogBase.FrameSize;
		// Buttons are laid out across the dialog frame's width.
		achievement.RepositionButton(size.x);

		return achievement;
	}
	
	// ボタン情報作成
	DialogBase.ButtonInfo createButtonInfo(string buttonName, string textKey, DialogBase.ButtonType buttonType = DialogBase.ButtonType.Blue)
	{
		// Every caller here passes the same string as name and text key.
		DialogBase.ButtonInfo buttonInfo = new DialogBase.ButtonInfo();
		buttonInfo.type		= buttonType;
		buttonInfo.name		= buttonName;
		buttonInfo.textKey	= textKey;

		return buttonInfo;
	}

	// アナウンスダイアログ
	protected override bool createAnnounceDialog(ImageDialogConverter.Result convertResult, int buttonNum = 1)
	{
		// A false result makes EndSubSceneNotify return to selection.
		if(null == convertResult)
		{
			return false;
		}

		bannerWindow = BannerWindow.CreateBannerWindow("News", convertResult.elementList, null, null, buttonNum);
		bannerWindow.Delegate = announceDialogDelegate;

		AchievementInfo.Mission mission = AchievementInfo.GetMission(selAchievementId);
		// The banner title is the name of the mission selected in the list.
		bannerWindow.SetTitleString(AchievementInfo.CreateMissionName(mission));

		return true;
	}

	// ソートボタン作成
	void createSortButton()
	{
		// If the prefab is missing, sortButton.go stays null, and allUIEnabled skips it.
		GameObject obj = loadAchievementUI(PREFAB_NAME_SORT_BUTTON);
		if(null == obj)
		{
			return;
		}
		Transform trans = obj.transform;

		createButtonMessage<ImageButton>(obj);
		setEventHandler(obj, UIMessage.Event.OnClick, sortButtonDelegate);

		sortButton.go = obj;
		sortButton.buttonLabel = findComponent<UILabel>(trans, "button_sort/Label");
		sortButton.numberLabel = findComponent<UILabel>(trans, "Label");
		// The label starts from the static sortType, so a sort chosen earlier shows on re-entry.
		sortButton.ButtonName = DialogSortAchievement.GetButtonName(sortType);
	}

	// プレハブ読み込み
	protected GameObject loadAchievementUI(string prefabName, Transform parent = null)
	{
		string loadName = string.Format("{0}/{1}", PREFAB_PATH, prefabName);
		// Parents to _uiTrs when no parent is given; a load failure only logs and returns null.
		GameObject obj = _guiMng.InstantiateUI(loadName, parent ?? _uiTrs);

		if(null == obj)
		{
			Debug.LogError("loadAchievementPrefab:{0} is not found", loadName);
		}

		return obj;
	}

	// リストモード設定
	protected void setListMode(AchievementListView.ListMode mode)
	{
		// Also relabels the title button and ticker to fit the new mode; the list itself updates
		// in the refresh phase.
		listMode = mode;

		setTitleButtonRight();
		setTickerMessage();
	}

	// タイトルボタン設定
	protected void setTitleButtonRight()
	{
		// The right button names the other mode: total while daily is shown, daily otherwise.
		titleBar.SetButtonString(MenuTitleBar.Button.right_e, (AchievementListView.ListMode.daily_e == listMode) ? MenuTitleBar.Kind.total_e : MenuTitleBar.Kind.daily_e);
	}
	
	// ティッカー設定
	protected void setTickerMessage()
	{
		string message = (AchievementListView.ListMode.daily_e == listMode) ? "achievementDaily" : "achievementTotal";
		ticker.setMessage(message);
	}

	// ソートボタンの数字を設定
	void setSortNumber()
	{
		if(null == sortButton.numberLabel)
		{
			return;
		}

		// Stays -1 for sort types not listed below, shown as "-".
		int count = -1;

		switch(sortType)
		{
		case AchievementListView.SortType.default_e:		count = achievementListView.ActiveCount;		break;
		case AchievementListView.SortType.new_e:			count = achievementListView.NewCount;			break;
		case AchievementListView.SortType.cleared_e:		count = achievementListView.ClearCount;			break;
		case AchievementListView.SortType.completed_e:		count = achievementListView.ReceivedCount;		break;
		case AchievementListView.SortType.progressUp_e:		count = achievementListView.ProgressZeroCount;	break;
		case AchievementListView.SortType.progressDown_e:	count = achievementListView.ProgressNotZeroCount;	break;
		}

		// Example: ActiveCount 3 out of ItemInfoCount 10 shows "3/10".
		sortButton.numberLabel.text = string.Format("{0}/{1}", ((count >= 0) ? count.ToString() : "-"), achievementListView.ItemInfoCount);
	}

	// UI有効設定
	void allUIEnabled(bool sw)
	{
		// The same flag drives the title buttons, main menu, avatar, list events and sort button.
		titleBar.SetButtonEnable(sw, sw);
		mainMenu.ButtonEnabled = sw;
		userStatus.AvatarEnabled = sw;

		if(null != achievementListView)
			achievementListView.EventEnabled = sw;
		if(null != sortButton.go)
			enabledEvent(sortButton.go, sw);
	}

	// リスト作成
	void createAchievementList()
	{
		listItemPrefab = _guiMng.LoadUI(string.Format("{0}/{1}", PREFAB_PATH, PREFAB_NAME_LIST_ITEM));
		achievementListView = createListView<AchievementListView>(0.0f);
		// The list view builds its items through createAchievementListItem.
		achievementListView.setListViewRange(createAchievementListItem);
		achievementListView.createMarginTop<MarginListItem>("Top");
		achievementListView.createMarginBottom<MarginListItem>("Bottom");
	}

	// リスト領域生成
	AchievementListItem createAchievementListItem(AchievementListView listView)
	{
		// Items are named by their index in three digits, for example 7 becomes "007".
		AchievementListItem item = listView.createItem<AchievementListItem>(listView.ItemCount.ToString("000"), listItemPrefab);
		item.ClickDelegate = listClickDelegate;

		return item;
	}

	// 各種エリア設定
	void adjustListViewArea()
	{
		Bounds gameArea = commonView.GameAreaBounds;

		Vector3		areaPos		= new Vector3(gameArea.center.x, gameArea.center.y, 0.0f);
		Vector3		areaSize	= new Vector3(gameArea.size.x, gameArea.size.y, 1.0f);
		Vector2		slipRange	= new Vector2(1.0f, 1.0f);

		areaSize.y						= areaSize.y;
		// Half the game-area height less the 1-unit softness; for a height of 800 this gives 399,
		// which both lifts the list and offsets its clip range back down.
		float halfheight = areaSize.y * 0.5f - slipRange.y;

		achievementListView.Position	= areaPos + new Vector3(0.0f, halfheight, -1.0f);
		achievementListView.ClipRange	= new Vector4(0.0f, -halfheight, areaSize.x, areaSize.y);
		achievementListView.Panel.clipSoftness = slipRange;

		achievementListView.SetMarginSizeTop(1.0f, 16.0f);
		achievementListView.SetMarginSizeBottom(1.0f, 16.0f);
	}

	// リスト更新
	void refreshAchievementList()
	{
		// スクロール位置保存
		listScrollPos[(int)listMode] = achievementListView.ScrollPosition;

		// Restarts the fetch from the mission-list request; the scroll position was saved just
		// before.
		isNeedRefresh = false;
		phase = Phase.getAchievement_e;
		getPhase = GetPhase.getList_e;
		sceneResume();
	}

	// ゲッターフェイズ駆動
	void getAchievementProc()
	{
		// Sequence: getList_e posts and waits in getListWait_e until the callback steps on;
		// getData_e starts GetUserData and waits in getDataWait_e until EndSubSceneNotify steps on
		// to finish_e.
		switch(getPhase)
		{
		case GetPhase.getList_e:
			sceneEnterServerAccess();
			getAchievementList();

			getPhase = getPhase + 1;
			break;

		case GetPhase.getData_e:
			getAchievementData();

			getPhase = getPhase + 1;
			break;

		case GetPhase.finish_e:
			// Waits here until SetEventInfo has supplied event data.
			if(null == eventInfo)
			{
				break;
			}

			AchievementData.CheckInvalidStatus(eventInfo);

			sceneExitServerAccess();

			
			// On the first fetch, daily mode stays only when forceMission is 5 and daily active
			// plus reward counts exceed zero; every other case switches to normal.
			if(true == isDailyActiveCheck)
			{
				isDailyActiveCheck = false;

				int count = AchievementData.ActiveCountDaily + AchievementData.RewardCountDaily;

				if(0 == count)
				{
					setListMode(AchievementListView.ListMode.normal_e);
				}
				
				SystemData.TutorialInfo tutorial = SystemData.Tutorial;
				if(5 != tutorial.forceMission)
				{
					setListMode(AchievementListView.ListMode.normal_e);
				}
			}

			// The refresh phase then rebuilds the list for the chosen mode.
			phase = Phase.refresh_e;
			break;
		}
	}

	// 実績リストを受け取る
	void getAchievementList()
	{
		// 取得パラメータ
		string sendVersion = string.Format("achievementMission@{0}*managementPrize@{1}", AchievementInfo.Version, ManagementPrize.Version);

		// The version string has the form
		// "achievementMission@<version>*managementPrize@<version>", built from the two locally
		// loaded versions.
		packet.Delegate = getAchievementListCallback;
		packet.InitPacket();
		packet.SetParam("version", sendVersion);
		packet.post("GetAchievementMissionList", false);
	}

	// 実績リストを受け取る
	void getAchievementListCallback(PacketBase.Result resultCode, string result_data)
	{
		switch(resultCode)
		{
		// Each section is reloaded unless the server marks it as the same version; a null decode
		// reloads nothing but still moves on.
		case PacketBase.Result.success_e:
			GetAchievementMissionList container = packet.Server.JsonDecode<GetAchievementMissionList>(result_data);
			if(null != container)
			{
				if(RESULT_SAME_VERSION != container.achievementMission.info)
				{
					AchievementInfo.InitMissionList(container.achievementMission, true);
				}

				if(RESULT_SAME_VERSION != container.managementPrize.info)
				{
					ManagementPrize.InitPrizeInfoList(container.managementPrize, true);
				}
				
			}

			getPhase = getPhase + 1;
			break;

		case PacketBase.Result.same_version_e:
			getPhase = getPhase + 1;
			break;

		// On any other result getPhase stays at getListWait_e and the network error handler takes
		// over.
		default:
			entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
	}

	// 受け取った実績情報
	void getAchievementData()
	{
		// Requests only the achievement data; its end is noticed in EndSubSceneNotify.
		GetUserData.Param param = new GetUserData.Param();
		param.AddRequest(GetUserData.Request.AchievementData_e);
		
		entrySubScene<GetUserData>(param);
	}

	// 実績受け取り
	bool callAcceptAchievementMission(UInt32 achievementId, int mode)
	{
		// The accept_e phase makes UpdateScene idle until acceptAchievementMissionDelegate
		// answers.
		sceneEnterServerAccess();

		packet.Delegate = acceptAchievementMissionDelegate;
		packet.InitPacket();
		packet.SetParam("achievement_id", achievementId);
		packet.SetParam("reward_mode", mode);
		packet.post("AcceptAchievementMission", false);

		phase = Phase.accept_e;
		sceneResume();

		return true;
	}

	/// <summary>
	/// Shape of the AcceptAchievementMission response, decoded with JsonDecode.
	/// </summary>
	[Serializable]
	public class AcceptAchievementMission
	{
		public UInt32		achievementId;	// 実績ID
		public int			rewardMode;		// 受け取りモード
		public bool			isAccept;		// 受け取りしたか
		public int			prizeNum;		// 受け取りした報酬数
		public string[]		prizeList;		// 受け取りした報酬
	}

	// 獲得処理
	void acceptAchievementMissionDelegate(PacketBase.Result resultCode, string result_data)
	{
		// Server access ends first, before any result is handled.
		sceneExitServerAccess();
		if(resultCode != PacketBase.Result.success_e)
		{
			if(resultCode == PacketBase.Result.invalid_state_e)
			{
				// An invalid-state result shows a dialog whose close re-fetches the list.
				sceneDialogBox("AchievementInvalidState", (dlg, key, buttonIdx) =>
				{
					refreshAchievementList();
				});

				return;
			}
			else
			{
				entrySubScene<NetworkErrorHandler>(packet);
				return;
			}
		}

		AcceptAchievementMission container = packet.Server.JsonDecode<AcceptAchievementMission>(result_data);
		if(null == container)
		{
			refreshAchievementList();
			return;
		}

		// 報酬を受け取り待ちのバージョンなら報酬受取
		AdditionalAchievementReward additionalObj = null;
		ManagementPrize.PrizeData[] prizeData = null;
		// With no prize list in the response, prizes come from the mission's attached data;
		// otherwise each entry is decoded, and empty entries stay null.
		if(null == container.prizeList)
		{
			// 報酬情報は付属データからもらう
			AchievementInfo.Mission mission = AchievementInfo.GetMission(container.achievementId);
			if(null != mission)
			{
				prizeData = ManagementPrize.GetPrizeData(mission.attachData);
			}
		}
		else
		{
			// 報酬情報は返却された情報から作る
			int num = container.prizeList.Length;
			prizeData = new ManagementPrize.PrizeData[num];
			for(int i=0; i<num; i++)
			{
				string jsonPrizeData = container.prizeList[i];

				prizeData[i] = null;
				if(string.IsNullOrEmpty(jsonPrizeData))
				{
					continue;
				}

				prizeData[i] = packet.Server.JsonDecode<ManagementPrize.PrizeData>(jsonPrizeData);
			}
		}

		// Prizes are added to user data only when the server reports the claim as accepted.
		if(true == container.isAccept)
		{
			updateReceivedReward(prizeData);
		}

		isNeedRefresh = true;
		// A response rewardMode of 1 sets status 2, any other value sets status 1, and the new
		// dialog is built for that status.
		bool isReward = (1 == container.rewardMode) ? true : false;
		int status = isReward ? 2 : 1;
		AchievementData.SetStatus(container.achievementId, status);
		
		additionalObj = createAchievementDialog(container.achievementId, status, rewardDialogDelegate, rewardDialogCancelDelegate);

		if(null != additionalObj)
		{
			// The second argument is true only for reward mode without acceptance.
			additionalObj.SetRewardData(prizeData, isReward && (false == container.isAccept));
		}

		phase = Phase.execute_e;
		subPhase = SubPhase.waitInput_e;
	}

	// 受け取った報酬データから実際に受け取る
	void updateReceivedReward(ManagementPrize.PrizeData[] prizeData)
	{
		if(null == prizeData)
		{
			return;
		}

		// Null entries are skipped; types 1 to 3 add point to paid, free or money totals, type 4
		// flags a new monster, type 5 adds to a ticket's stock if the ticket is found.
		foreach(ManagementPrize.PrizeData pd in prizeData)
		{
			if(null == pd)
			{
				continue;
			}

			switch(pd.type)
			{
			case 1:	UserData.ClippedPaidPoint	+= pd.point;		break;
			case 2: UserData.FreePoint		+= pd.point;		break;
			case 3:	UserData.Money				+= pd.point;		break;
			case 4:
				{
					SystemData.StateInfo stateData = SystemData.State;
					stateData._newHaveMonster = true;
					stateData._newHaveMonsterNum++;
					SystemData.State = stateData;

					UserMonsterData.CheckAddedNewMonster(0, pd.monsterId, false);
				}
				break;
			case 5:
				{
					Gacha.Ticket ticket = GachaList.GetGachaTicket(pd.ticketId);
					if(null != ticket)
					{
						ticket.stockCount += (int)pd.point;
					}
				}
				break;

			default:
				Debug.LogError("unknown prize type:{0}", pd.type);
				break;
			}
		}

		// The displayed status and badges are refreshed after the totals change.
		userStatus.Money = UserData.Money;
		userStatus.CrystalMino = UserData.ClippedPaidPoint;

		mainMenu.updateBadgeNumber();
	}

	/// <summary>
	/// Holds the sort button, its open window and both labels; fields stay null when loading fails.
	/// </summary>
	class SortButton
	{
		public GameObject go		= null;
		public GameObject dialogGO	= null;
		public UILabel numberLabel	= null;
		public UILabel buttonLabel	= null;

		/// <summary>
		/// Write-only; ignored when the button label was not found.
		/// </summary>
		public string ButtonName { set { if(null != buttonLabel) buttonLabel.text = value; } }
	}

	/// <summary>
	/// Values must stay in this order, because the fetch steps by adding one.
	/// </summary>
	enum GetPhase
	{
		getList_e					= 0,
		getListWait_e				,
		getData_e					,
		getDataWait_e				,

		finish_e					,
	}

	enum Phase
	{
		getAchievement_e			= 0,
		refresh_e					,
		easeIn_e					,
		execute_e					,
		accept_e					,
		exit_e						,
	}

	enum SubPhase
	{
		waitInput_e					= 0,
		showDialog_e,
		showHelp_e,
		showSortDialog_e,
	}
}
