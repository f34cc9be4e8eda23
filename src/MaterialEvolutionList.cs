/*
 * Lets the player evolve a monster by combining it with the material monsters its recipe requires.
 * Tapping a list entry reads the first recipe for that monster, searches the player's owned
 * monsters for a usable base and materials, and shows either a confirm dialog or a detail-only
 * dialog. On confirm, the request is posted to the server. A successful reply updates money and
 * moves the phase to ExecuteSetup_e. UpdateScene then plays the combine animation sub-scene, and
 * its finish callback leads to the result dialog, which applies the evolved stats and removes the
 * consumed materials. The fields phase, baseMonster, materials, evolutionInfo and serverResult are
 * shared across these steps, so a selection must succeed before serverAccess, createShowTime or
 * createResult read them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MaterialEvolutionList : MonsterSubMenu {

	//=========================================================================
	// define
	private const           string  apiName	=   "EvolutionCombineMonster";

	public static readonly  string	MATERIAL_COLOR				=	"[00FF00]";
	//=========================================================================
	
    public enum Phase {
        SelectMonster_e = 0,
        ServerAccess_e,
        Evolution_e,
        Confirm_e,
        ExecuteSetup_e,
        Execute_e,
        Result_e,
        ResultWait_e,
        MonsterSell_e,
        Exit_e,
		Abort_e,
    }
    

	//=========================================================================
	// member
    private Phase                           phase;
    /// <summary>
    /// Created once in AwakeScene and reused for every request. EndSubSceneNotify reads its result
    /// after a GetUserData refresh to decide whether to rebuild the list.
    /// </summary>
    private PacketBase                      packet;
    /// <summary>
    /// Extra material items placed above the list by createSpecialMaterial; setListViewVisible
    /// shows and hides them together with the list.
    /// </summary>
    private List<MonsterListItem>           specialMaterialList;
    /// <summary>
    /// Chosen base monster. It is set together with materials and evolutionInfo by
    /// setEvolutionInfo, and all three are nulled by clearEvolutionInfo before each new selection.
    /// </summary>
    private UserMonsterData.Info            baseMonster;
    private List<UserMonsterData.Info>      materials;
    private EvolutionCombineData.Info       evolutionInfo;
    /// <summary>
    /// Animation sub-scene created in createShowTime and destroyed in onFinish.
    /// </summary>
    private MonsterCombineShowTime          monsShowTime;
    /// <summary>
    /// Decoded success reply kept from evolutionCombineDelegate until createResult applies it.
    /// </summary>
    private object                          serverResult;
	//=========================================================================

	public void onInitScean() {
        setCommonViewVisible(false);
	}

    /// <summary>
    /// Finish callback of the show-time sub-scene. It restores the common view, destroys the
    /// animation object, and switches to Result_e so the next frame runs createResult.
    /// </summary>
    public void onFinish()
    {
        setCommonViewVisible(true);

        UnityEngine.Object.Destroy(monsShowTime.gameObject);

        phase = Phase.Result_e;
    }

    protected override void AwakeScene()
    {
        // The packet and its delegate must exist before any click can reach serverAccess.
        packet = gameObject.AddComponent<PacketBase>();
        packet.Delegate = evolutionCombineDelegate;

		createUI();
	}
	
	protected override void StartScene()
	{
        initTitleBar(MonsterTop.TitleSpriteName(MonsterTop.EditMode.MaterialCombine_e), titleButtonDelegate, true, false);

        // Sets up the title bar, main menu, avatar and ticker, then enters SelectMonster_e.
        toSelectMonster();
	}
	
	protected override void UpdateScene()
	{
		switch(phase) {
		case Phase.SelectMonster_e:
            mlView.listItemUpdate();
            break;

        case Phase.MonsterSell_e:
            // Reached after MonsterEvolution ends with code -1; leaves the menu with end code -1.
            menuExit(new EndResult(-1));
            break;

		case Phase.ExecuteSetup_e:
			// createShowTime switches to Execute_e, so the sub-scene is created on one frame only.
			createShowTime();
			break;
		
		case Phase.Execute_e:
			break;

        case Phase.Result_e:
            // createResult switches to ResultWait_e, so the result dialog is built once; its
            // button delegate continues the flow.
            createResult();
			break;

        case Phase.ResultWait_e:
			break;

		case Phase.Exit_e:
			menuExit(new EndResult(0));
			break;

		case Phase.Abort_e:
			// Waits for the scene fade to finish before loading the Boot scene.
			if(sceneIsFadeEnd()) {
				sceneChange ("Boot", true);
			}
			break;
		}
	}
	
	protected override void DestroyScene()
	{	
		cleanup();
	}

    /// <summary>
    /// Routes the end of each child sub-scene by its type: MonsterEvolution, NetworkErrorHandler or
    /// GetUserData.
    /// </summary>
    protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
    {
        Type procSceneType = endScene.GetType();
        int endCode = result.EndCode;


        if (procSceneType == typeof(MonsterEvolution))
        {
            if (result != null)
            {
                switch (result.EndCode)
                {
                    // -1 schedules the exit through MonsterSell_e, 0 restores the title bar, and 1
                    // schedules a normal exit through Exit_e.
                    case -1:
                        phase = Phase.MonsterSell_e;
                        break;

                    case 0:
                        initTitleBar(MonsterTop.TitleSpriteName(MonsterTop.EditMode.MaterialCombine_e), titleButtonDelegate, true, false);
                        break;

                    case 1:
                        phase = Phase.Exit_e;
                        break;
                }
            }
        }

        else if (procSceneType == typeof(NetworkErrorHandler))
        {
            // From the error handler, -1 leaves the menu, while 2 re-enables the UI, refreshes the
            // status bar and returns to selection.
            if (endCode == -1)
            {
                menuExit(new EndResult(0));
                allUIEnabled(true);
            }
            else if (endCode == 2)
            {
                allUIEnabled(true);
                ModeQuestMenu.userStatus.Status = UserData.info;
                phase = Phase.SelectMonster_e;
            }
        }

        else if (procSceneType == typeof(GetUserData))
        {
            // GetUserData has refreshed user and monster data. After a shortage reply, still held
            // in packet.result, the list is rebuilt from the new data and selection starts again.
            ModeQuestMenu.userStatus.Status = UserData.info;

            if (packet.result == PacketBase.Result.need_money_e ||
                packet.result == PacketBase.Result.need_monster_e ||
                packet.result == PacketBase.Result.need_monster_level_e)
            {
                allUIEnabled(true);

                reloadMaterialList();

                setListViewVisible(true);

                toSelectMonster();
            }
        }
    }


	//=========================================================================
	protected override bool clickInMonsterListView(UIMessage instance, ListViewItem item)
	{
		MonsterListItem monItem = item as MonsterListItem;
		UserMonsterData.Info baseMon = monItem.MonsterInfo;

        EvolutionCombineData.Info[] wkEvoInfos;
        wkEvoInfos = EvolutionCombineData.GetInfosOfEvoMonsterId(EvolutionCombineData.Type.EvolutionMaterial_e, baseMon.monsterId);

        if (wkEvoInfos == null || wkEvoInfos.Length <= 0)
        {
			return false;
		}

        string wkMaterialText       = string.Empty;
        string wkMonsterText        = string.Empty;
        // Material counts keyed by monster id, with the base species included; it drives both the
        // dialog text and the icons.
        Dictionary<uint, uint> wkMaterialList = getNeedMaterial(wkEvoInfos[0]);

        // no deta.
		if(wkMaterialList == null || wkMaterialList.Count <= 0) {
			return false;
		}

		wkMaterialText	=	getNeedMaterialWord(wkMaterialList);
        wkMonsterText   = LocalizedData.GetText(LocalizedData.Category.MonsterName, baseMon.monsterId.ToString());

        // Set evolution information 
        clearEvolutionInfo();
        setEvolutionInfo(wkEvoInfos[0]);

        DialogBase wkDialog;

        // If the conditions are met
        if (checkEvolutionCombine() == true)
        {
            // If the amount is enough
            if (wkEvoInfos[0].money <= (long)UserData.Money)
            {
                // The two dialogs take their arguments in different orders: confirm gets
                // materials, cost, name; detail gets name, materials, cost.
                wkDialog = sceneDialogBox("MaterialCombineConfirm", materialCombineConfirmDelegate, string.Empty, new string[] { wkMaterialText, wkEvoInfos[0].money.ToString(), wkMonsterText });
            }
            // If the amount is not enough
            else
            {
                wkDialog = sceneDialogBox("MaterialCombineDetail", materialCombineDetailDelegate, string.Empty, new string[] { wkMonsterText, wkMaterialText, wkEvoInfos[0].money.ToString() });
            }
        }
        // Where conditions are not met
        else
        {
            wkDialog = sceneDialogBox("MaterialCombineDetail", materialCombineDetailDelegate, string.Empty, new string[] { wkMonsterText, wkMaterialText, wkEvoInfos[0].money.ToString() });
        }


        // Monster icon display
        List<UserMonsterData.Info> wkMonsters   = new List<UserMonsterData.Info>();
        wkMonsters.Clear();

        foreach (uint wkMonsterID in wkMaterialList.Keys)
        {
            wkMonsters.Add(new UserMonsterData.Info { monsterId = wkMonsterID, mstData = MonsterData.GetMonster(wkMonsterID) });
        }

        setMonsterIcon(wkDialog, wkMonsters);


        // The list stays hidden while the dialog is open; each dialog delegate shows it again.
        setListViewVisible(false);

		return false;
	}

    /// <summary>
    /// Special items play the ok sound themselves, then share the normal click handling.
    /// </summary>
    protected bool clickInSpecialMonsterListView(UIMessage instance, ListViewItem item)
    {
        SoundManager.PlaySE(SoundManager.SEID.ok_e);
        return clickInMonsterListView(instance, item);
    }
	//=========================================================================
	private bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
	{
		bool ret = false;

		checkAndDestroySortDialog();
		
		switch(buttonSide) {
		case MenuTitleBar.Button.left_e:
            menuExit(new EndResult(0));
			break;
		}
		
		return ret;
	}

    /// <summary>
    /// Button 0 cancels back to the list. Button 1 sends the combine request, turning off the
    /// dialog's own sound so that ok_e plays instead.
    /// </summary>
    private void materialCombineConfirmDelegate(DialogBoxBase instance, string key, int buttonIdx)
    {
        switch (buttonIdx)
        {
            case 0:
                allUIEnabled(true);
                setListViewVisible(true);
                break;

            case 1:

                instance.IsPlaySE = false;
                SoundManager.PlaySE(SoundManager.SEID.ok_e);

                // Requests tools process
                serverAccess();

                setListViewVisible(false);

                // Overwrites the ServerAccess_e that serverAccess just set. Nothing runs per frame
                // until the server reply arrives.
                phase = Phase.Evolution_e;
                break;
        }
    }


    /// <summary>
    /// The detail dialog only informs, so its single button just restores the list.
    /// </summary>
    private void materialCombineDetailDelegate(DialogBoxBase instance, string key, int buttonIdx)
    {
        switch (buttonIdx)
        {
            case 0:
                allUIEnabled(true);
                setListViewVisible(true);
                break;
        }
    }

    /// <summary>
    /// After a combine, the owned monsters have changed: materials were removed and the base
    /// evolved. The list is therefore rebuilt before returning to selection.
    /// </summary>
    private void materialCombineResultDelegate(DialogBoxBase instance, string key, int buttonIdx)
    {
        switch (buttonIdx)
        {
            case 0:
                allUIEnabled(true);
                reloadMaterialList();
                setListViewVisible(true);

                toSelectMonster();

                break;
        }
    }

    /// <summary>
    /// The key comes from the sceneDialogBox calls in evolutionCombineDelegate. A refresh through
    /// GetUserData returns in EndSubSceneNotify, which rebuilds the list.
    /// </summary>
    private void errDialogDelegate(DialogBoxBase instance, string key, int buttonIdx)
    {

        GetUserData.Param param = new GetUserData.Param();

        switch (key)
        {
            case "need_coin":

                // If pressed cancel
                if (buttonIdx == 1)
                {
                    menuExit(new EndResult(-1));
                }
                // Get player data
                else
                {
                    param.AddRequest(GetUserData.Request.UserData_e);
                    param.AddRequest(GetUserData.Request.UserMonsterData_e);

                    entrySubScene<GetUserData>(param);
                }
                break;

            case "need_monster":
            case "need_monster_level":

                // Retrieve player data, for if you press the ok button
                if (buttonIdx == 0)
                {
                    param.AddRequest(GetUserData.Request.UserData_e);
                    param.AddRequest(GetUserData.Request.UserMonsterData_e);

                    entrySubScene<GetUserData>(param);
                }
                break;
        }
    }

	// Tools server access
    private void evolutionCombineDelegate(PacketBase.Result resultCode, String result_data)
    {
        sceneExitServerAccess();

		switch(resultCode) {
        case PacketBase.Result.success_e:

            try {
                // Any exception while decoding or applying the reply is logged, pauses the editor
                // through Debug.Break, and leaves the menu with the retry code so user data is
                // fetched again.
                MonsterEvolution.EvolutionCombineMonster wkCombine = packet.Server.JsonDecode<MonsterEvolution.EvolutionCombineMonster>(result_data);

                serverResult = wkCombine;

                // Registers the evolved species against the base monster's id and updates the
                // monster button's badge with the new-monster count.
                UserMonsterData.CheckAddedNewMonster(baseMonster.id, wkCombine.evo_monster_id);
                ModeQuestMenu.mainMenu.setBadgeNumber(MainMenu.Button.button_monster, SystemData.State._newHaveMonsterNum);

                // Money is overwritten with the server's value rather than reduced locally.
                UserData.Money = wkCombine.money;

                ModeQuestMenu.userStatus.Status = UserData.info;

                phase = Phase.ExecuteSetup_e;
            }
            catch(Exception exception) {
                Debug.LogError(exception);
                Debug.Break();

                // game data acquisition retry
                menuExit(new EndResult(MonsterTop.EndResult_RetryGetUser));
            }
			break;

        // Each shortage result opens its own dialog; the key passed here selects the branch in
        // errDialogDelegate.
        case PacketBase.Result.need_money_e:
            sceneDialogBox("doYouSellMonster", errDialogDelegate, "need_coin", new string[] { string.Empty });
            break;

        case PacketBase.Result.need_monster_e:
            sceneDialogBox("needMaterialMonster", errDialogDelegate, "need_monster", new string[] { string.Empty });
            break;

        case PacketBase.Result.need_monster_level_e:
            sceneDialogBox("errMesShortageMonsterLevel", errDialogDelegate, "need_monster_level", new string[] { string.Empty });
            break;

		default:
			// All other results go to NetworkErrorHandler, whose end code comes back through
			// EndSubSceneNotify.
			entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
    }

    private void createUI()
    {
        UserMonsterData.resetMonsterIdCounterDict();

        // The last argument is false here and true in reloadMaterialList.
        createMonsterListView(MonsterListItem.ItemPrefabType.Material, false, false, true, false);

        createSpecialMaterial();

        setMultiAspect();
    }

    /// <summary>
    /// Builds one clickable item for each special material entry and spreads the items evenly
    /// across the top. Any earlier items are reset first, and nothing is built when the data
    /// returns null.
    /// </summary>
    private void createSpecialMaterial()
    {
        EvolutionMaterialViewData.Info[] wkMaterials;
        wkMaterials = EvolutionMaterialViewData.GetEvolutionMaterialViewList(EvolutionMaterialViewData.Type.Special_e);

        // have none.
        if (wkMaterials == null)
            return;


        // Clear item.
        if (specialMaterialList != null)
        {
            foreach (MonsterListItem item in specialMaterialList)
            {
                item.ResetItem();
            }
        }


        specialMaterialList = new List<MonsterListItem>();

        int wkIdx = 1;
        int wkLen = wkMaterials.Length;

        foreach (EvolutionMaterialViewData.Info wkMaterial in wkMaterials)
        {
            MonsterListItemInfo wkItemInfo  = new MonsterListItemInfo();

            wkItemInfo.Initialize();
            wkItemInfo.itemName = wkMaterial.monsterId.ToString();
            wkItemInfo.Info     = new UserMonsterData.Info { monsterId = (uint)wkMaterial.monsterId, mstData = MonsterData.GetMonster((uint)wkMaterial.monsterId) };


            // The 640-unit width is split into wkLen + 1 gaps centred on zero. With 3 items the
            // gap is 160, giving x = -160, 0 and 160; with 1 item x = 0.
            float wkX = (640f / (wkLen + 1) * wkIdx) - 320f;

            wkItemInfo.LocalPosition = new Vector3(wkX, 180f, 0f);

            GameObject wkObj = UnityEngine.Object.Instantiate(MonsterListItem.GetPrefab(MonsterListItem.ItemPrefabType.Material)) as GameObject;
            // Names the object by its id padded to three digits, e.g. 7 becomes "007".
            wkObj.name = wkMaterial.monsterId.ToString("000");

            Singleton<GUIManager>.GetInstance().SetParent(mlView.Parent.gameObject, wkObj);


            MonsterListItem item = wkObj.AddComponent<MonsterListItem>();

            item.ViewMode = MonsterListItem.GetViewMode(MonsterListItem.ItemPrefabType.Material);
            item.CallInitialize();
            item.ItemInfo = wkItemInfo;

            // Clicks are wired only when the list has an event root; otherwise the items are
            // display-only.
            if (mlView.EventRoot != null)
            {
                mlView.EventRoot.AddMessage(VersionUtility.GetComponentsInChildren<UIMessage>(item));

                item.ClickDelegate      = clickInSpecialMonsterListView;
                item.LongPressDelegate  = null;
            }


            specialMaterialList.Add(item);


            wkIdx++;
        }
    }

    /// <summary>
    /// Fills the dialog's "grid" child with monster icons, adding the AdditionalMonsterSell
    /// component if it is missing. Without a grid, nothing is shown.
    /// </summary>
    private void setMonsterIcon(DialogBase dialog, List<UserMonsterData.Info> mList)
    {
        Transform wkGridTom = dialog.AdditionalObject.transform.Find("grid");

        if (wkGridTom)
        {
            AdditionalMonsterSell mView = wkGridTom.GetComponent<AdditionalMonsterSell>();

            if (!mView)
            {
                mView = wkGridTom.gameObject.AddComponent<AdditionalMonsterSell>();
            }

            mView.setMonster(mList.ToArray());
        }
    }

    /// <summary>
    /// Returns to list selection: re-enables the title bar's left button, the main menu and the
    /// avatar, and resets the ticker message.
    /// </summary>
    private void toSelectMonster()
    {
        ModeQuestMenu.titleBar.SetButtonVisible(true, false);
        ModeQuestMenu.mainMenu.ButtonEnabled = true;
        ModeQuestMenu.userStatus.AvatarEnabled = true;

        ModeQuestMenu.ticker.setMessage("materialEvolutionList");

        phase = Phase.SelectMonster_e;
    }

    private void reloadMaterialList()
    {
        // Existing views are torn down before the list and special items are rebuilt from current
        // data.
        cleanup();

        createMonsterListView(MonsterListItem.ItemPrefabType.Material, false, false, true, true);
        createSpecialMaterial();
    }

    /// <summary>
    /// Starts the combine animation with the chosen base and materials. The menus are disabled for
    /// its duration and re-enabled later by toSelectMonster.
    /// </summary>
    protected void createShowTime()
    {
        ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);
        SoundManager.PlaySE(SoundManager.SEID.decide_e);

        monsShowTime = entrySubScene<MonsterCombineShowTime>(new MonsterCombineShowTime.Param(baseMonster, materials.ToArray(), onInitScean));
        monsShowTime.SetFinishDelegate(onFinish);
        monsShowTime.SetZoomModelInfo(2f, 4f);

        ModeQuestMenu.titleBar.SetButtonEnable(false);
        ModeQuestMenu.mainMenu.ButtonEnabled = false;
        ModeQuestMenu.userStatus.AvatarEnabled = false;

        phase = Phase.Execute_e;
    }

    /// <summary>
    /// When the server reply is present, the evolved id, level, exp and skills are written into
    /// baseMonster and the species is marked as discovered. The materials are then removed and the
    /// result dialog shows the new species.
    /// </summary>
    private void createResult()
    {
        if (serverResult is MonsterEvolution.EvolutionCombineMonster)
        {
            MonsterEvolution.EvolutionCombineMonster wkEvolutionData = serverResult as MonsterEvolution.EvolutionCombineMonster;

            baseMonster.monsterId           = wkEvolutionData.evo_monster_id;
            baseMonster.level               = wkEvolutionData.evo_monster_data_level;
			baseMonster.exp =			        wkEvolutionData.evo_monster_data_exp;		
            baseMonster.skillIdLeader       = wkEvolutionData.evo_monster_data_skill_id_leader;
            baseMonster.SkillUseID          = wkEvolutionData.evo_monster_data_skill_id_use;
            baseMonster.skillLvUse          = wkEvolutionData.evo_monster_data_skill_lv_use;
            baseMonster.skillExpUse         = (uint)wkEvolutionData.evo_monster_data_skill_exp_use;

            MonsterLibraryDiscoveryFlagLocal.SetFlag(baseMonster.monsterId);
        }

        UserMonsterData.InitMonsterInfo(baseMonster);

		// Removal uses the materials chosen by setEvolutionInfo, so these must not be cleared
		// before this point.
		removeMaterialMonster();

        setWhiteFadeIn();
        SoundManager.PlayJingle(SoundManager.JingleID.result_combine_e);

		DialogBase wkDialog = sceneDialogBox("MaterialCombineResult", materialCombineResultDelegate, string.Empty, new string[] { LocalizedData.GetText(LocalizedData.Category.MonsterName, baseMonster.monsterId.ToString()) });
		
		List<UserMonsterData.Info> wkMonster = new List<UserMonsterData.Info>();
		wkMonster.Clear();

        wkMonster.Add(new UserMonsterData.Info { monsterId = baseMonster.monsterId, mstData = MonsterData.GetMonster(baseMonster.monsterId) });

		setMonsterIcon(wkDialog, wkMonster);

        phase = Phase.ResultWait_e;
    }

	/// <summary>
	/// Removes each chosen material from the owned monsters by its unique id.
	/// </summary>
	private void removeMaterialMonster()
	{
		foreach (UserMonsterData.Info wkMon in materials)
		{
			UserMonsterData.RemoveMonster(wkMon.id);
		}
	}


	/// <summary>
	/// Merges the base species (count 1) and up to six material slots into counts per id, skipping
	/// ids of 0. Example: base 10, slot1 = 20 ×2, slot2 = 10 ×1 gives {10: 2, 20: 2}. A null info
	/// gives an empty map.
	/// </summary>
	private Dictionary<uint, uint> getNeedMaterial(EvolutionCombineData.Info info)
	{
		Dictionary<uint, uint>	ret	=	new Dictionary<uint, uint>();
		ret.Clear();
		
		if(info == null) {
			return ret;
		}

		// Fused monster adds monsterID set does not exist.
		ret.Add(info.monsterId, 1);
		
		
		// Additional material monsters
		if(info.materialMonster_1Id > 0) {
			if(ret.ContainsKey(info.materialMonster_1Id) == true) {
				ret[info.materialMonster_1Id]	+=	info.materialMonster_1Num;
			}
			else {
				ret.Add(info.materialMonster_1Id, info.materialMonster_1Num);
			}
		}
		if(info.materialMonster_2Id > 0) {
			if(ret.ContainsKey(info.materialMonster_2Id) == true) {
				ret[info.materialMonster_2Id]	+=	info.materialMonster_2Num;
			}
			else {
				ret.Add(info.materialMonster_2Id, info.materialMonster_2Num);
			}
		}
		if(info.materialMonster_3Id > 0) {
			if(ret.ContainsKey(info.materialMonster_3Id) == true) {
				ret[info.materialMonster_3Id]	+=	info.materialMonster_3Num;
			}
			else {
				ret.Add(info.materialMonster_3Id, info.materialMonster_3Num);
			}
		}
		if(info.materialMonster_4Id > 0) {
			if(ret.ContainsKey(info.materialMonster_4Id) == true) {
				ret[info.materialMonster_4Id]	+=	info.materialMonster_4Num;
			}
			else {
				ret.Add(info.materialMonster_4Id, info.materialMonster_4Num);
			}
		}
		if(info.materialMonster_5Id > 0) {
			if(ret.ContainsKey(info.materialMonster_5Id) == true) {
				ret[info.materialMonster_5Id]	+=	info.materialMonster_5Num;
			}
			else {
				ret.Add(info.materialMonster_5Id, info.materialMonster_5Num);
			}
		}
		if(info.materialMonster_6Id > 0) {
			if(ret.ContainsKey(info.materialMonster_6Id) == true) {
				ret[info.materialMonster_6Id]	+=	info.materialMonster_6Num;
			}
			else {
				ret.Add(info.materialMonster_6Id, info.materialMonster_6Num);
			}
		}

		return ret;
	}

	/// <summary>
	/// Resets the selection so that a failed search cannot leave stale data behind.
	/// </summary>
	private void clearEvolutionInfo()
	{
		baseMonster		=	null;
		materials		=	null;
		evolutionInfo	=	null;
	}

	// Whether it is possible to fuse
	private bool setEvolutionInfo(EvolutionCombineData.Info eInfo)
	{
		// Get possessed monster
		UserMonsterData.Info[]	wkMonsters		=	UserMonsterData.GetMonsters();
		if(wkMonsters == null || wkMonsters.Length <= 0) {
			return false;
		}
		
		// Construction of fusion material information list
		List<EvolutionCombineData.MaterialInfo> wkMaterialList	=	EvolutionCombineData.createMaterialMonsterList(eInfo);
		if(wkMaterialList == null || wkMaterialList.Count <= 0) {
			return false;
		}
		
		bool		flag			=	true;
		
		// Determine whether monster fusion
		for(int i=0;i<wkMonsters.Length;i++) {
			UserMonsterData.Info	wkBaseMon		=	null;
			
			// Main monster determination
			flag	=	false;
			if(wkMonsters[i].monsterId != eInfo.monsterId
			||  wkMonsters[i].favorite							// Favorites
			|| (wkMonsters[i].level < eInfo.level)				// level should be greater than or equal to
			|| UserData.CheckDeckAssign(wkMonsters[i].id)) {
				continue;
			}
			
			// it was becked up baseMon candidate
			flag    =   true;
			wkBaseMon		=	wkMonsters[i];
			
			
			// Chosen ids: index 0 is the base, and the rest are materials in the order they were
			// picked.
			List<ulong>		wkMatIds	=	new List<ulong>();
			wkMatIds.Clear();

			// Get the material gods
			wkMatIds.Add(wkBaseMon.id);
			
			// Fusion material determination
			foreach(EvolutionCombineData.MaterialInfo wkMat in wkMaterialList) {
				int		wkMaterialNum	=	0;
				// Re-queried for each requirement with the chosen ids excluded, so one monster
				// cannot fill two requirements. Example: needing 20 ×2 while owning 101
				// (favorite), 102 and 103 picks 102 and 103.
				UserMonsterData.Info[]	wkMonster	=	UserMonsterData.GetMonsterWithoutIds(wkMatIds.ToArray());	
				for(int j = 0; j < wkMonster.Length; j++) {				
					// Same ID is impossible to synthesize
					if(wkMonster[j].monsterId != wkMat.id
					|| wkMonster[j].favorite							// Favorites
					|| UserData.CheckDeckAssign(wkMonster[j].id)) {
						continue;
					}
					
          			wkMaterialNum++;
					wkMatIds.Add(wkMonster[j].id);
					
					// When enough
					if(wkMaterialNum >= (int)wkMat.num) {
						break;
					}
				}
				
				// Planned stock shortage
				if(wkMaterialNum < (int)wkMat.num) {
					flag = false;
					break;
				}
			}

			// When possible, according to the information gods evolutionary
			if(flag == true) {
				evolutionInfo		=	eInfo;
				baseMonster			=	UserMonsterData.GetMonster(wkMatIds[0]);
				materials			=	new List<UserMonsterData.Info>();
				materials.Clear();



				// Drops the base id so that materials holds only the monsters to be consumed.
				wkMatIds.RemoveAt(0);

				foreach(ulong wkMatId in wkMatIds) {
					materials.Add(UserMonsterData.GetMonster(wkMatId));
				}
			}
			
			// If you can fuse, exit the evolution monster determination processing
			if(flag == true) {
				break;
			}
		}
		
		return flag;
	}

	/// <summary>
	/// True only when a base and at least one material were found.
	/// </summary>
	private bool checkEvolutionCombine()
	{
		if(baseMonster != null && materials != null && materials.Count > 0) {
			return true;
		}
		
		return false;
	}

    /// <summary>
    /// One line per entry in the form "name x count", each followed by a newline; a null map gives
    /// an empty string.
    /// </summary>
    private string getNeedMaterialWord(Dictionary<uint, uint> materialList)
	{
		string	ret	=	string.Empty;

		if(materialList == null) {
			return ret;
		}

        foreach (KeyValuePair<uint, uint> pair in materialList)
        {
            ret += LocalizedData.GetText(LocalizedData.Category.MonsterName, pair.Key.ToString()) + " x " + pair.Value + "\n";
		}
				
		return ret;
	}

    /// <summary>
    /// Sends the base id, the material ids joined by "*" (e.g. 102 and 103 become "102*103"), and
    /// the recipe id. The UI is disabled first so nothing can be tapped until a reply arrives.
    /// </summary>
    private void serverAccess()
	{
        string[] wkmIds = new string[materials.Count];
        int wkIdCounter = 0;

        allUIEnabled(false);

        foreach (UserMonsterData.Info wkMaterial in materials)
        {
            wkmIds[wkIdCounter++] = wkMaterial.id.ToString();
        }

        string wkmIdsArray = string.Join("*", wkmIds);

		sceneEnterServerAccess();
		
		//Ready to send information
		packet.InitPacket();
		
		//Set request parameters
		packet.SetParam("base_id", baseMonster.id.ToString());
		packet.SetParam("ids", wkmIdsArray);
		packet.SetParam("combine_info_id", evolutionInfo.evolutionCombineInfoId);
		
		//Transmits the packet
		packet.post(apiName, false, false);
		packet.Delegate = evolutionCombineDelegate;
		
		phase = Phase.ServerAccess_e;
	}


	// List-View
	private void setListViewVisible(bool flg)
	{
		if(mlView != null) {
			mlView.IsVisible = flg;
		}
		
        if (specialMaterialList != null)
        {
            foreach (MonsterListItem item in specialMaterialList)
            {
                VersionUtility.SetActive(item.gameObject, flg);
            }
        }
	}
	

	// UIcontrol
	private void allUIEnabled(bool flg)
	{
		// ItemList
		if(mlView != null) {
			mlView.EventEnabled = flg;
		}
		
		// TitleBar
		if(ModeQuestMenu.titleBar != null) {
			if(ModeQuestMenu.titleBar.IsButtonVisible(MenuTitleBar.Button.left_e)) {
				ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, flg);
			}
			if(ModeQuestMenu.titleBar.IsButtonVisible(MenuTitleBar.Button.right_e)) {
				ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, flg);
			}
		}
		
		// MainMenu
		if(ModeQuestMenu.mainMenu != null) {
			ModeQuestMenu.mainMenu.ButtonEnabled = flg;
		}
		
		// UserState
		if(ModeQuestMenu.userStatus != null) {
			ModeQuestMenu.userStatus.AvatarEnabled = flg;
		}
	}

	/// <summary>
	/// During the animation, cancel is forwarded to the show-time sub-scene and reported as
	/// handled; in other phases the base behaviour applies.
	/// </summary>
	public override bool DefaultCancel()
	{
		switch (phase)
		{
		case Phase.Execute_e:
        	if(null != monsShowTime) {
				monsShowTime.DefaultCancel();
        	}
			return true;
		}
		return base.DefaultCancel();
	}
    /// <summary>
    /// Applies the top-anchored aspect adjustment to the list's parent only when both exist.
    /// </summary>
    protected override void setMultiAspect()
    {
        if (null != mlView && null != mlView.Parent)
        {
            _screen.setMultiAspectTop(mlView.Parent.gameObject);
        }
    }
}
