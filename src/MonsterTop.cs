/*
 * Runs the monster menu scene. It fetches the user's monster list from the server, shows menu
 * entries built from a tree, and opens the matching sub scene when an entry is chosen or when a
 * SubParam in the scene's Param names an initial mode. UpdateScene steps a Phase state machine:
 * the server callback calls initScene, and the list's ease-in ends in easeInFinishDelegate. That
 * delegate opens the news dialog, opens the initial sub scene, or re-enables the UI.
 * EndSubSceneNotify handles sub scenes ending: code 0 returns to the list, code 1 retries, and -1
 * from the network error handler leads to Boot.
 */
using System.Collections.Generic;
using UnityEngine;


public class MonsterTop : ModeQuestMenu
{
	/// <summary>
	/// Carried in Param.option. initialMode selects the sub scene opened once the list has eased
	/// in; Announce_e opens the news dialog instead of a sub scene.
	/// </summary>
	public class SubParam
	{
		public EditMode initialMode;
		public string title;

		public SubParam(EditMode mode = EditMode.None_e)
		{
			initialMode = mode;
		}

		public SubParam(string spriteName, EditMode mode = EditMode.None_e)
		{
			title = spriteName;
			initialMode = mode;
		}
	}

	public class ListViewPos
	{
		public Vector3 localPosition;
		public Vector4 clipRange;

		public ListViewPos()
		{
			localPosition = new Vector3(0, 18, 0);
			clipRange = new Vector4(0, -53, 640, 620);
		}

		public ListViewPos(Vector3 pos, Vector4 range)
		{
			localPosition = pos;
			clipRange = range;
		}
	}

	/// <summary>
	/// None_e means the top list is active. Every other value except Announce_e maps to one sub
	/// scene in createSubScene, and the integer value doubles as the end code in the retry phase.
	/// </summary>
	public enum EditMode
	{
		None_e = 0,
		Formation_e,
		Combine_e,
		EvolutionCombine_e,
		MaterialCombine_e,
		Sell_e,
		Library_e,
		Announce_e
	}

	/// <summary>
	/// Normal flow is getMonsterReq_e, then waitMonsterReq_e, then waitEaseIn_e (set by initScene),
	/// then execute_e.
	/// </summary>
	private enum Phase
	{
		getMonsterReq_e = 0,
		waitMonsterReq_e,
		waitEaseIn_e,
		execute_e,
		retryGetUserDataReq_e,
		retryWaitUserDataReq_e,
		return_e,
		toTitle_e,
		exit_e,
	}
	Phase phase;
	EditMode editMode;

	/// <summary>
	/// A sub scene ending with this code puts the scene into the retry phase.
	/// </summary>
	public static int EndResult_RetryGetUser = 1;

	ModeQuestMenu curScene;
	SystemMenuNewInfoDataCache.NewInfoCache newInfoCache;
	Object listItemPrefab;
	SystemMenuListView topMenu;
	BaseTreeContainer<SystemMenuContainer>.TreeList nowTree;
	PacketBase packet;

	static public string TitleSpriteName(EditMode mode)
	{
		switch (mode) {
		default:
		case EditMode.None_e:
			return "title_monster";
		case EditMode.Formation_e:
			return "title_team_build";
		case EditMode.Combine_e:
			return "title_composition";
		case EditMode.EvolutionCombine_e:
			return "title_evolution";
		case EditMode.MaterialCombine_e:
			return "title_evolved_material";
		case EditMode.Sell_e:
			return "title_monster_sale";
		case EditMode.Library_e:
			return "title_monster_room";
		}
	}

	/// <summary>
	/// Null, empty or unrecognized strings give None_e. The string for Library_e here is room,
	/// whereas menu items use library.
	/// </summary>
	static public EditMode GetEditModeFromString(string mode)
	{
		if (string.IsNullOrEmpty(mode)) {
			return EditMode.None_e;
		}
		switch (mode) {
		default:
			break;
		case "formation":
			return EditMode.Formation_e;
		case "combine":
			return EditMode.Combine_e;
		case "evolutionCombine":
			return EditMode.EvolutionCombine_e;
		case "materialCombine":
			return EditMode.MaterialCombine_e;
		case "sell":
			return EditMode.Sell_e;
		case "room":
			return EditMode.Library_e;
		}
		return EditMode.None_e;
	}

	protected override void AwakeScene()
	{
		listItemPrefab = Singleton<GUIManager>.GetInstance().LoadUI("SystemMenu/SystemMenuButton");
	
		createSystemMenuListView();

		// Resets the shared menu tree that initScene later reads through GetTree.
		SystemMenuContainer.ClearInitialize("BundleFiles/MonsterMenuTree_default","MonsterMenuTree_default");

		QuestMonsterBonusData.clearQuestId();
		QuestMonsterBonusData.setQuestId(string.Empty);

		packet = gameObject.AddComponent<PacketBase>();
	}

	protected override void StartScene()
	{
		ModeQuestMenu.Param param = getIO<ModeQuestMenu.Param>();
		SubParam subParam = param.option as SubParam;
		// The main BGM starts here only without a SubParam or for Announce_e. An initial sub scene
		// instead gets the sub menu BGM from createSubScene.
		if (subParam != null && subParam.initialMode != EditMode.Announce_e) {
			setTitleBar(TitleSpriteName(subParam.initialMode));
		}
		else {
			setTitleBar("title_monster");
			playMainMenuBGM();
		}
	}

	protected override void UpdateScene()
	{
		switch(phase) {
		case Phase.getMonsterReq_e:
			// getUserMonsterDataReq switches the phase to waitMonsterReq_e, so the request is
			// posted once.
			getUserMonsterDataReq();
			break;
		case Phase.waitMonsterReq_e:
			break;
		case Phase.waitEaseIn_e:
			// easeInFinishDelegate may already have set execute_e; otherwise the phase advances
			// here once the tween stops.
			if (topMenu.IsTweening) {
				break;
			}
			phase = Phase.execute_e;
			break;
		case Phase.execute_e:
			break;
		case Phase.retryGetUserDataReq_e:
			// Exits with the current edit mode as end code (Sell_e gives 5), then stays in the
			// wait phase.
			menuExit(new SceneBase.EndResult((int)editMode));
			phase = Phase.retryWaitUserDataReq_e;
			break;
		case Phase.retryWaitUserDataReq_e:
			break;
		case Phase.return_e:
			// Waits for the ease-out started by the left title button before exiting with code 0.
			if (topMenu.IsTweening) {
				break;
			}
			menuExit(new SceneBase.EndResult(0));
			break;
		case Phase.toTitle_e:
			sceneSetFadeOut(1.0f);
			phase = Phase.exit_e;
			break;
		case Phase.exit_e:
			if (sceneIsFadeEnd() != true) {
				break;
			}
			sceneChange("Boot");
			break;
		}
	}

	protected override void DestroyScene()
	{
		base.DestroyScene();

		listItemPrefab = null;

		// setTitleBar turns button animation off when news exists, so it is switched back on here.
		ModeQuestMenu.titleBar.ButtonAnimationEnabled = true;
	}

	protected override void EndSubSceneNotify(SceneBase endScene,SceneBase.EndResult result)
	{
		var typeScene = endScene.GetType();
		int endCode = result.EndCode;
		if (typeScene == typeof(NetworkErrorHandler)) {
			// Only code -1 from the network error handler is acted on; it sends the scene to the
			// title.
			if (endCode == -1) {
				phase = Phase.toTitle_e;
			}
		}
		else if (typeScene == typeof(ImageDialogConverter)) {
			var dialogResult = result as ImageDialogConverter.Result;
			// When createAnnounceDialog returns false, the UI that was disabled for the
			// announcement is enabled again here.
			if (createAnnounceDialog(dialogResult, 1) == false) {
				allUIEnabled(true);
			}

		}
		else if (endCode == 0) {
			// Code 0 means a sub scene returned to this menu. BGM, title, edit mode and the list
			// are restored, and the new-item icons and ticker are refreshed.
			playMainMenuBGM();
			allUIEnabled(true);
			setTitleBar("title_monster");
			editMode = EditMode.None_e;
			easeInListView(topMenu, EaseDirection.backward_e, easeInFinishDelegate);
			updateNewState();
			setTicker();
		}
		else if (endCode == EndResult_RetryGetUser) {
			phase = Phase.retryGetUserDataReq_e;
		}
		else if (result.EndCode != -100 && result.EndCode != -101) {
			// Any other code except -100 and -101 from the combine, evolution or material sub
			// scenes opens the sell sub scene; for example, code 2 from MonsterCombine.
			if (typeScene == typeof(MonsterCombine)
				|| typeScene == typeof(MonsterEvolutionList)
				|| typeScene == typeof(MaterialEvolutionList)) {
				editMode = EditMode.Sell_e;
				curScene = createSubScene();
			}
		}
	}

	void setTitleBar(string titleName)
	{
		// Uses the cached monster-menu news if it loads; otherwise it installs a new empty cache
		// globally. In both cases GetNews.UpdateNewsInfo refreshes it.
		if (SystemMenuNewInfoDataCache.LoadData(SystemMenuNewInfoDataCache.NewsMenuId.Monster_e) == true) {
			newInfoCache = SystemMenuNewInfoDataCache.getNewInfoCache(3);
		} else {
			newInfoCache = new SystemMenuNewInfoDataCache.NewInfoCache ();
			SystemMenuNewInfoDataCache.newInfoCache = newInfoCache;
		}
		newInfoCache = GetNews.UpdateNewsInfo (newInfoCache,SystemMenuNewInfoDataCache.NewsMenuId.Monster_e);
		if (newInfoCache._newsLog != null && newInfoCache._newsLog.Length > 0) {
			// With news present, the right button becomes the news button. It starts disabled and
			// is enabled later by allUIEnabled(true), because it is visible.
			initTitleBar(titleName, titleButtonDelegate, true, true);
			ModeQuestMenu.titleBar.ButtonAnimationEnabled = false;
			ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.news_e);
			ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);
		}
		else {
			initTitleBar(titleName, titleButtonDelegate, true, false);
		}
		ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.left_e, MenuTitleBar.Kind.home_e);
	}

	void setTicker()
	{
		ModeQuestMenu.ticker.setMessage("monsterMenu");
	}

	void initScene()
	{
		// Called from the successful server callback. With a SubParam the list starts hidden, and
		// easeInFinishDelegate decides what to show.
		ModeQuestMenu.Param param = getIO<ModeQuestMenu.Param>();
		SubParam subParam = param.option as SubParam;
		nowTree = SystemMenuContainer.GetTree();
		makeSystemMenuList(nowTree);

		editMode = EditMode.None_e;
		if (subParam != null) {
			topMenu.IsVisible = false;

		}
		updateNewState();
		setTicker();
		phase = Phase.waitEaseIn_e;
	}

	private void createSystemMenuListView()
	{
		_easeTime = 0.3f;

		topMenu = createListView<SystemMenuListView>(0.0f);
		if (topMenu) {
			topMenu.enabled = false;
		}
	}
	
	private void makeSystemMenuList(BaseTreeContainer<SystemMenuContainer>.TreeList menuList, ListViewPos viewPos = null)
	{
		if (menuList == null) {
			return;
		}

		// Existing items are removed first, so building from another tree replaces the list. Each
		// tree entry becomes one item wired to menuSelectDelegate, and its TreeSub is kept for
		// lookup by button name.
		topMenu.removeItemAll();
		SystemMenuListItem item;
		foreach (SystemMenuContainer.TreeSub sub in menuList.subList) {
			item = topMenu.createItem<SystemMenuListItem>(sub.subTitle, listItemPrefab);
			item.ClickDelegate = menuSelectDelegate;
			item.TreeSub = sub;
		}

		MarginListItem margin = topMenu.createMarginTop<MarginListItem>("Top");
		margin = topMenu.createMarginBottom<MarginListItem>("Bottom");
		margin.widgetScale = new Vector3(50.0f, 10.0f, 1.0f);

		topMenu.repositionItem();

		if (viewPos != null) {
			topMenu.listTransform.localPosition = viewPos.localPosition;
			topMenu.Panel.clipRange = viewPos.clipRange;
		}

		easeInListView(topMenu, EaseDirection.forward_e, easeInFinishDelegate);
	}

	private void easeInFinishDelegate(ListViewBase listView)
	{
		ModeQuestMenu.Param param = getIO<ModeQuestMenu.Param>();
		SubParam subParam = param.option as SubParam;
		// Announce_e is reset to None_e, and param.option is cleared after a sub scene opens.
		// Later ease-ins, such as the return with code 0, therefore only re-enable the UI.
		if (subParam != null && subParam.initialMode != EditMode.None_e) {
			if (subParam.initialMode == EditMode.Announce_e) {
				subParam.initialMode = EditMode.None_e;
				if(newInfoCache != null){
					allUIEnabled(false);
					createAnnounceWindow(newInfoCache._newsLog);
				}else{
					allUIEnabled(true);
				}
			}
			else {
				allUIEnabled(false);
				editMode = subParam.initialMode;
				curScene = createSubScene();
				phase = Phase.execute_e;
				param.option = null;
			}
		}
		else {
			allUIEnabled(true);
		}
	}

	void updateNewState()
	{
		SystemData.StateInfo state = SystemData.State;
		ListViewItem[] itemAll = topMenu.getItemAll();
		if (itemAll != null) {
			SystemMenuListItem item;
			foreach (ListViewItem listItem in itemAll) {
				item = (SystemMenuListItem)listItem;
				// The library icon follows the new-monster flag. The material icon shows until
				// menuSelectDelegate sets the evolution-material flag. Every item is cast to
				// SystemMenuListItem, matching what makeSystemMenuList creates.
				if (item.TreeSub.button == "library") {
					item.BookIcon = state._newHaveMonster;
				}
				else if (item.TreeSub.button == "materialCombine") {
					item.BookIcon = !state._newEvolutionMaterial;
				}
			}
		}
	}

	ModeQuestMenu createSubScene()
	{
		ModeQuestMenu subScene = null;
		topMenu.IsVisible = false;
		ModeQuestMenu.titleBar.SetButtonVisible(false, false);

		ModeQuestMenu.titleBar.ButtonAnimationEnabled = true;

		// Entering sell, combine, evolution or library clears the new-monster flag, its count and
		// the main menu badge; formation and material evolution leave them. The state is read,
		// changed and written back through SystemData.State.
		if (editMode == EditMode.Sell_e || editMode == EditMode.Combine_e || editMode == EditMode.EvolutionCombine_e || editMode == EditMode.Library_e) {
			SystemData.StateInfo state = SystemData.State;
			state._newHaveMonster = false;
			state._newHaveMonsterNum = 0;
			ModeQuestMenu.mainMenu.setBadgeNumber(MainMenu.Button.button_monster, 0);
			SystemData.State = state;
		}

		// Each mode shows the user status and enters its sub scene with this scene's Param. None_e
		// and Announce_e create nothing and return null, although the BGM still changes.
		switch(editMode)
		{
		case EditMode.Formation_e:
			ModeQuestMenu.userStatus.Hide = false;
			subScene = entrySubScene<MonsterEdit>(getIO<ModeQuestMenu.Param>());
			break;
		case EditMode.Combine_e:
			ModeQuestMenu.userStatus.Hide = false;
			subScene = entrySubScene<MonsterCombine>(getIO<ModeQuestMenu.Param>());
			break;
		case EditMode.EvolutionCombine_e:
			ModeQuestMenu.userStatus.Hide = false;
			subScene = entrySubScene<MonsterEvolutionList>(getIO<ModeQuestMenu.Param>());
			break;
		case EditMode.MaterialCombine_e:
			ModeQuestMenu.userStatus.Hide = false;
			subScene = entrySubScene<MaterialEvolutionList>(getIO<ModeQuestMenu.Param>());
			break;
		case EditMode.Sell_e:
			ModeQuestMenu.userStatus.Hide = false;
			subScene = entrySubScene<MonsterSell>(getIO<ModeQuestMenu.Param>());
			break;
		case EditMode.Library_e:
			ModeQuestMenu.userStatus.Hide = false;
			subScene = entrySubScene<MonsterLibrary>(getIO<ModeQuestMenu.Param>());
			break;
		default:
			break;
		}

		if(subScene != null) {
			// Sub scenes hang under this scene's UI transform; easeOutUI moves them to its parent.
			subScene.Parent = _uiTrs;
		}

		playSubMenuBGM();

		return subScene;
	}

	void getUserMonsterDataReq()
	{
		// The callback is set before posting. sceneEnterServerAccess is paired with
		// sceneExitServerAccess at the start of the callback.
		packet.DelegateResult = getUserMonsterDataDelegate;
		packet.InitPacket();
		packet.post(UserMonsterData.apiName);
		sceneEnterServerAccess();

		phase = Phase.waitMonsterReq_e;
	}

	void createAnnounceWindow(string message)
	{
		ImageDialogConverter.Param param = new ImageDialogConverter.Param();
		param.originalText = message;
		entrySubScene<ImageDialogConverter>(param);
	}

	void allUIEnabled(bool flg,bool force=false)
	{
		// The common view is shown when enabling but not hidden when disabling. Title buttons are
		// toggled only when visible.
		if (flg) {
			setCommonViewVisible(flg);
		}

		if (ModeQuestMenu.mainMenu != null) {
			ModeQuestMenu.mainMenu.ButtonEnabled = flg;
		}
		if (ModeQuestMenu.userStatus != null) {
			ModeQuestMenu.userStatus.AvatarEnabled = flg;
		}
		if (topMenu != null) {
			topMenu.IsVisible = flg;
		}
		if (ModeQuestMenu.titleBar != null) {
			if (ModeQuestMenu.titleBar.IsButtonVisible(MenuTitleBar.Button.left_e) == true) {
				ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, flg);
			}
			if (ModeQuestMenu.titleBar.IsButtonVisible(MenuTitleBar.Button.right_e) == true) {
				ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, flg);
			}
		}

		if(!flg || force){return;}
		if(editMode == EditMode.Sell_e){return;}
	}

	void getUserMonsterDataDelegate(PacketBase.Result resultCode, ServerAccess.Result result)
	{
		sceneExitServerAccess();

		switch (resultCode) {
		case PacketBase.Result.success_e: {
				// On success, the decoded list is stored with the session key before initScene
				// builds the menu. Any failure opens NetworkErrorHandler, whose -1 result is
				// handled in EndSubSceneNotify.
				UserMonsterData.List userList = packet.Server.JsonDecode<UserMonsterData.List>(result.result_data);
				UserMonsterData.SetMonsterData(userList, result.session_key);
				initScene();
			}
			break;
		default:
			entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
	}
	
	bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
	{
		bool execFlg = false;
		switch(buttonSide){
		case MenuTitleBar.Button.left_e:
			// Home acts only while the top list is active. It eases the list out, and the return
			// phase exits after the tween.
			if (phase == Phase.execute_e && editMode == EditMode.None_e) {
				easeOutListView(topMenu, EaseDirection.backward_e);
				phase = Phase.return_e;
				execFlg = true;
			}
			break;
		case MenuTitleBar.Button.right_e:
			// Opens the news log, or the localized AnnounceError text when no cache exists. The
			// text stays empty without a Localization instance.
			if (newInfoCache != null) {
				createAnnounceWindow(newInfoCache._newsLog);

			}
			else {
				Localization loc = Localization.instance;
				string errorMessage = string.Empty;
				if (loc != null) {
					errorMessage = loc.Get("AnnounceError");
				}

				createAnnounceWindow(errorMessage);
			}

			execFlg = true;

			break;
		}
		return execFlg;
	}
		
	bool menuSelectDelegate(UIMessage instance,ListViewItem item)
	{
		SystemMenuListItem smli = item as SystemMenuListItem;
		SystemMenuContainer.TreeSub sub = smli.TreeSub;

		bool execFlg = true;
		// Maps the item's button name to an edit mode. Unknown names open nothing but still play
		// the confirm sound.
		switch(sub.button)
		{
		case "formation":
			editMode = EditMode.Formation_e;
			break;
		case "combine":
			editMode = EditMode.Combine_e;
			break;
		case "evolutionCombine":
			editMode = EditMode.EvolutionCombine_e;
			break;
		case "materialCombine":
			editMode = EditMode.MaterialCombine_e;
			SystemData.StateInfo state = SystemData.State;
			// Marks the evolution-material news as seen, which hides that item's icon in
			// updateNewState.
			state._newEvolutionMaterial = true;
			SystemData.State = state;
			break;
		case "sell":
			editMode = EditMode.Sell_e;
			break;
		case "library":
			editMode = EditMode.Library_e;
			break;
		default:
			execFlg = false;
			break;
		}

		if (execFlg) {
		
			// Any running sub scene is removed before the new one is created.
			if (curScene != null) {
				removeSubScene(curScene);
			}
			curScene = createSubScene();
			topMenu.IsVisible = false;
			
		}

		SoundManager.PlaySE(SoundManager.SEID.ok_e);

		return false;
	}

	public override void easeOutUI()
	{
		base.easeOutUI();

		if (null != curScene) {
			// The sub scene is moved out of this scene's UI transform before it eases out on its
			// own.
			curScene.Parent = _uiTrs.parent;
			curScene.easeOutUI();
		}
	}

	override protected void OnCloseAnnounceDialog(UIMessage instance, object obj)
	{
		allUIEnabled(true);
	}

	public override bool DefaultCancel()
	{
		// Cancel goes to the active sub scene first and falls back to the base behaviour when
		// there is none.
		if (null != curScene) {
			return curScene.DefaultCancel();
		}
		return base.DefaultCancel();
	}
}
