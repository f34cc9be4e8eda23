/*
 * Lists, for every owned monster, each normal evolution recipe it can start, and marks each recipe
 * as fully usable, base-only, material-only or disabled. It then hands a chosen recipe to a
 * MonsterEvolution sub-scene, or shows the before or after form in a MonsterDisplay sub-scene.
 * UpdateScene drives a phase machine. The first update groups owned monsters by monsterId, fills
 * the list view for the selected tab and switches to Display_e. Three list views, one per tab, are
 * created up front, and each is filled only the first time its tab is shown. Item clicks act only
 * in Display_e; they ease the list out, and the ease-out callback or EndSubSceneNotify moves the
 * phase on.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MonsterEvolutionList : ModeQuestMenu
{
    // Member =========================================================
	private const float				TAB_BUTTON_HEIGHT		= 52f;
	// Object =========================================================
    private Phase					_phase					= Phase.waitMakeScene_e;
    /// <summary>
    /// Set when a recipe is chosen; DestroyScene exits it if it is still alive.
    /// </summary>
    private MonsterEvolution        _monsterEvolution		= null;
    /// <summary>
    /// The four item prefabs are loaded in AwakeScene. The per-recipe createListItem overload picks
    /// one of them by ItemType, while the pooled overload always uses this normal prefab.
    /// </summary>
    private UnityEngine.Object      _listItemNormalPrefab	= null;
    private UnityEngine.Object      _listItemBaseOnlyPrefab = null;
    private UnityEngine.Object      _listItemDisablePrefab	= null;
    private UnityEngine.Object      _listItemMaterialOnlyPrefab	= null;
	/// <summary>
	/// Created in easeOutFinishDelegate and exited by backClick or DestroyScene.
	/// </summary>
	private MonsterDisplay			_monsDispScene			= null;
	/// <summary>
	/// Monster for the detail view; before/afterMonsterDetailReq store it, and it is read once the
	/// list has finished easing out.
	/// </summary>
	private UserMonsterData.Info	_monsterInfo			= null;
	/// <summary>
	/// Indexed by ViewType, so that each tab (all, favorite, in-deck) keeps its own view and items.
	/// </summary>
	private EvolutionListView[]		elViewList				= new EvolutionListView[(int)ViewType.viewMax_e];
	/// <summary>
	/// True once the matching view has been filled; buildEvolutionItemList then only rescrolls and
	/// eases it in instead of rebuilding.
	/// </summary>
	private bool[]					elViewListCreated		= new bool[(int)ViewType.viewMax_e];
	/// <summary>
	/// The view of the current tab, set by setViewActive; every list operation goes through it.
	/// </summary>
	private EvolutionListView		elView					= null;
	/// <summary>
	/// No method here assigns it, so lists slide in from x 640 to 0 and out toward -640.
	/// </summary>
	private EaseDirection			easeDir					= EaseDirection.forward_e;
	/// <summary>
	/// monsterId to owned monsters of that id. Each list is sorted deck members first, then
	/// favorites, then by ascending exp.
	/// </summary>
	private Dictionary<uint, List<UserMonsterData.Info>> _referenceDictionaryMonster = null;
	/// <summary>
	/// The dictionary keys sorted ascending, which gives the list a fixed monsterId order that the
	/// Dictionary's own enumeration does not promise.
	/// </summary>
	private List<uint> _referenceDictionaryMonsterKeys	= null;
    /// <summary>
    /// Scratch buffer for IsDeckMonster, overwritten with each deck in turn.
    /// </summary>
    private ulong[]                 _deckInfo = null;
	private GameObject					tabBtnGo			= null;
	/// <summary>
	/// Holds "all", "favorite" or "indeck". It is static, so the chosen tab survives when the scene
	/// is left and entered again.
	/// </summary>
	static private string				s_selectTabName		= "all";
	private ToggleButtonGroup			tabButtons			= null;
    // Class ==========================================================
    public enum EaseDirection
    {
        forward_e,
        backward_e,
    };
	/// <summary>
	/// The values index elViewList and elViewListCreated, and viewMax_e (3) is their length.
	/// </summary>
	private enum ViewType  : int
	{
		viewAll_e = 0,
		viewFavorite_e,
		viewInDeck_e,
		viewMax_e
	};
    private enum Phase : int
    {
        waitMakeScene_e = 0,
        Display_e,
		EvolutionDetail_e,
		beforeMonsterDisplay_e,
		afterMonsterDisplay_e,
        MonsterSell_e,
        Exit_e,
        Abort_e,
    };
    /// <summary>
    /// Compared with SystemData.Tutorial.evolution to decide which tutorial dialog is still due.
    /// </summary>
    private enum Tutorial : int
    {
        Step0 = 0,
        Step1,
    };
    // 終了コード (MonsterEvolution からの値, MonsterTop へ返す値)
    private enum EndStatus : int
    {
        MonsterSell = -1,   // 売却へ
        Ok = 0,             // 一覧へ戻る
        Cancel = 1,         // 一覧を閉じる
    };
    // SceneBase ======================================================
    protected override void AwakeScene()
    {
        _listItemNormalPrefab           = Singleton<GUIManager>.GetInstance().LoadUI("monster/monster_evolution_all");
        _listItemBaseOnlyPrefab         = Singleton<GUIManager>.GetInstance().LoadUI("monster/monster_evolution_baseonly");
        _listItemDisablePrefab          = Singleton<GUIManager>.GetInstance().LoadUI("monster/monster_evolution_disable");
        _listItemMaterialOnlyPrefab     = Singleton<GUIManager>.GetInstance().LoadUI("monster/monster_evolution_materialonly");
		// Created only once and only cleared later, so the same collections are reused on each
		// rebuild.
		if(_referenceDictionaryMonster == null)
		{
			_referenceDictionaryMonster		= new Dictionary<uint,List<UserMonsterData.Info>>();
		}
		if(_referenceDictionaryMonsterKeys == null)
		{
			_referenceDictionaryMonsterKeys	= new List<uint>();
		}

        // Builds all three list views and the tab buttons before the scene starts updating.
        createUI();
        easeInUI();
    }

    protected override void StartScene()
    {
        initTitleBar();
        // Menu and avatar stay disabled until a list finishes easing in and homeEventEnable turns
        // them back on.
        ModeQuestMenu.mainMenu.ButtonEnabled = false;
        ModeQuestMenu.userStatus.AvatarEnabled = false;
    }

    protected override void UpdateScene()
    {
        switch (_phase)
        {
            case Phase.waitMakeScene_e:
                // Runs on the first update only, because makeEvolutionList leaves the phase at
                // Display_e.
                makeEvolutionList();
            break;

            case Phase.Display_e:
                // Called every frame while the list is shown.
                elView.listItemUpdate();
            break;

			// アイテム所持数が足らなくなったので、進化所持数へ強制遷移
            case Phase.MonsterSell_e:
                menuExit(new SceneBase.EndResult((int)EndStatus.MonsterSell));
            break;

            case Phase.Exit_e:
                menuExit(new SceneBase.EndResult((int)EndStatus.Ok));
            break;

            case Phase.Abort_e:
                // Waits for the scene fade to end before changing to Boot.
                if (sceneIsFadeEnd() != true)
    	        	break;
                sceneChange("Boot", true);
            break;
        }
    }

    protected override void DestroyScene()
    {
		if(_referenceDictionaryMonster != null)
		{
			_referenceDictionaryMonster.Clear();
		}
        if (_monsDispScene)
        {
            _monsDispScene.Exit();
            _monsDispScene = null;
        }
        if (_monsterEvolution)
        {
            _monsterEvolution.Exit();
            _monsterEvolution = null;
        }
    }

    protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
    {
        // MonsterSell moves on to selling, Ok restores the title bar and the list, and Cancel
        // exits. A null result or any other code leaves the phase at EvolutionDetail_e.
        if (endScene.GetType() == typeof(MonsterEvolution))
        {
            if (result != null)
            {
                switch (result.EndCode)
                {
					// アイテム所持数超える
					case (int)EndStatus.MonsterSell:
						_phase = Phase.MonsterSell_e;
					break;

                    case (int)EndStatus.Ok:
                        initTitleBar();
                        easeInListView(elView);
                        _phase = Phase.Display_e;
                    break;

                    case (int)EndStatus.Cancel:
                        _phase = Phase.Exit_e;
                    break;
                }
            }
        }
		// もんすた詳細から帰ってきた場合
        else if (endScene.GetType() == typeof(MonsterDisplay))
        {
			// The list eased out before the detail opened, so it is eased back in here.
			easeInListView(elView);
            _phase = Phase.Display_e;
        }
		// 結果が不正の場合、終了させる
		else
		{
            // Any other sub-scene that ends closes the list.
            _phase = Phase.Exit_e;
		}
    }

    private void makeReferenceDictionaryMonster()
    {
		// Both collections are cleared first, so a rebuild never mixes in earlier entries.
		_referenceDictionaryMonster.Clear();
		_referenceDictionaryMonsterKeys.Clear();
		// With no monsters both collections stay empty, and buildEvolutionItemList then creates no
		// items.
		if(UserMonsterData.NumMonsters == 0)
		{
			return;
		}
		UserMonsterData.Info[]	monsinfos	= UserMonsterData.GetMonsters();


		// Builds one list per monsterId. For example, three owned monsters with ids 7, 7 and 9
		// give key 7 holding two entries and key 9 holding one.
		foreach(UserMonsterData.Info minfo in monsinfos)
		{
			// 辞書登録されているようならリストを取り出して、リストに要素を追加
			if(_referenceDictionaryMonster.ContainsKey(minfo.monsterId))
			{
				_referenceDictionaryMonster[minfo.monsterId].Add(minfo);
			}
			// 未登録状態ならリストを新品で作成して、要素を追加
			else 
			{
				_referenceDictionaryMonster.Add(minfo.monsterId, new List<UserMonsterData.Info>());
				_referenceDictionaryMonster[minfo.monsterId].Add(minfo);
			}
		}
		// 最後にMonsID, 子Monsの並び替え
		{
			foreach(List<UserMonsterData.Info> list in _referenceDictionaryMonster.Values)
			{
				// Comparer: a deck member sorts before a non-member, and two deck members tie.
				// Among non-members a favorite comes first, and if neither is a favorite the lower
				// exp goes first. Each comparison can scan every deck through IsDeckMonster.
				// List.Sort is not stable, so tied entries may swap.
				list.Sort(delegate(UserMonsterData.Info x, UserMonsterData.Info y) 
				{
					if(IsDeckMonster(x) && IsDeckMonster(y)) return 0;
					if(IsDeckMonster(x)) return -1;
					if(IsDeckMonster(y)) return 1;
					if(IsFavoriteMonster(x) && IsFavoriteMonster(y)) return 0;
					if(IsFavoriteMonster(x)) return -1;
					if(IsFavoriteMonster(y)) return 1;
					return x.exp.CompareTo(y.exp);
				} );
			}

			// Dictionaryの配列をソート対象の Listへ登録
			foreach(uint id in _referenceDictionaryMonster.Keys)
			{
				_referenceDictionaryMonsterKeys.Add(id);
			}
			// Monster ID順に並び変え
			_referenceDictionaryMonsterKeys.Sort();
		}
    }

    private void buildEvolutionItemList()
    {
		// Selects the view for the current tab and hides the other two.
		ViewType	viewType = setViewActive(true);

		// Already built: it only resets the scroll and eases in again, reusing the items created
		// earlier.
		if(elViewListCreated[(int)viewType])
		{
			elView.ScrollPosition = Vector3.zero;
			easeInListView(elView);
			return;
		}
		// Set before filling, so an empty dictionary also marks the view as built.
		elViewListCreated[(int)viewType] = true;

		elView.removeItemInfoAll();
		if(_referenceDictionaryMonster.Count == 0)
		{
			return;
		}

		// Only the in-deck tab filter in createListItemInfo reads this.
		Dictionary<ulong, int>	allDeckIdDic = UserData.GetAllDeckIdDictionary();
		foreach(uint key in _referenceDictionaryMonsterKeys)
		{
			if(_referenceDictionaryMonster.ContainsKey(key))
			{
				foreach(UserMonsterData.Info minfo in _referenceDictionaryMonster[key])
				{
					// Each call adds one item info per recipe of the monster and may add none
					// because of the tab filter.
					createListItemInfo(minfo, allDeckIdDic);
				}
			}
		}
        // 上下マージンを作成
        MarginListItem mInfo = elView.createMarginTop<MarginListItem>("Top");
        mInfo = elView.createMarginBottom<MarginListItem>("Bottom");
        mInfo.widgetScale = new Vector3(50f, 0f, 1f);
        elView.MarginTopPos = TAB_BUTTON_HEIGHT;
        // Infos are sorted and positioned before list items are attached to them.
        elView.execInfoSort();
        elView.repositionItem();
        elView.ResetListItems();

		// アイテムを作成
		foreach(EvolutionListItemInfo evolutionListItemInfo in elView.getItemInfos())
		{
			// Null infos are skipped, so every created list item gets data.
			if(evolutionListItemInfo == null) continue;
			// 新規作成のため空白検索不要
			createListItem(evolutionListItemInfo, false);
		}
        // A newly built list always opens scrolled to the top.
        elView.ScrollPosition = Vector3.zero;
        easeInListView(elView);
    }

    private void makeEvolutionList()
    {
		// 進化所持数を辞書変数に一纏めにする
		makeReferenceDictionaryMonster();
		// リストビューの作成
		buildEvolutionItemList();
        // The phase is set first so that showTutorialDialog sees Display_e and can show the step 1
        // dialog.
        _phase = Phase.Display_e;
        showTutorialDialog();
    }

	// デッキに編成されているかどうか判断する
    private bool IsDeckMonster(UserMonsterData.Info minfo)
    {
        // A null monster returns false. Otherwise every deck is scanned, and each ulong entry is
        // cast to uint and compared with minfo.id.
        if (minfo != null)
        {
            int deckMaxNum = UserData.DeckMaxNum;
            for(int deckNo = 0; deckNo < deckMaxNum ; ++deckNo )
            {
                _deckInfo = UserData.GetDeck(deckNo);
                foreach (ulong deck in _deckInfo)
                {
                    uint deckMonsterId = (uint)deck;
                    if (deckMonsterId == minfo.id)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }
	// キープ(ブックマーク)されているかどうか判断する
    private bool IsFavoriteMonster(UserMonsterData.Info minfo)
    {
        // No null check: the callers pass non-null entries.
        return minfo.favorite;
    }

	// 進化に必要なMaterialリストを作る
    private List<UserMonsterData.Info> createMaterialList(UserMonsterData.Info minfo, EvolutionCombineData.Info einfo)
    {
        // For each of up to five material slots, this picks one owned monster of the required id,
        // in the order of that id's sorted list. It skips the base monster itself and any monster
        // already picked for an earlier slot. If nothing is found, the slot holds null. Example:
        // two slots both need id 7 and the owner has A and B of id 7, so the slots get A and B;
        // with only A, the second slot is null.
        uint materialMonsterId;
        List<UserMonsterData.Info> materialList = new List<UserMonsterData.Info>();
        UserMonsterData.Info materialItem;

		for(int no = 0 ; no < 5 ; ++no)
		{
            materialItem = null;
            switch (no)
            {
                case 0: materialMonsterId = einfo.materialMonster_1Id; break;
                case 1: materialMonsterId = einfo.materialMonster_2Id; break;
                case 2: materialMonsterId = einfo.materialMonster_3Id; break;
                case 3: materialMonsterId = einfo.materialMonster_4Id; break;
                case 4: materialMonsterId = einfo.materialMonster_5Id; break;

                default: materialMonsterId = 0; break;
            }
            // 素材のMonsItemIDがない場合はbreakで抜ける
            if( materialMonsterId == (uint)0 )
            {
                // The first zero id ends the loop, so the list length equals the number of
                // non-zero slots before it.
                break;
            }

            // 素材の形態がある場合
            if(_referenceDictionaryMonster.ContainsKey(materialMonsterId) == true)
            {
                // 素材の形態のリストを取得する
                List<UserMonsterData.Info> materialMonsterInfo = _referenceDictionaryMonster[materialMonsterId];
				// リストの全要素を調べる
				for(int i = 0;i < materialMonsterInfo.Count; ++i)
				{
                    // 同モンスまたはエサの場合はスルーする
                    if (materialMonsterInfo[i].id == minfo.id)
                    {
                        // The base monster cannot be its own material.
                        continue;
                    }

                    // Find returns null when this monster is not already in the list; the obj null
                    // guard is needed because earlier slots may hold null.
                    if( materialList.Find( delegate(UserMonsterData.Info obj)
                    {
                        return obj != null ? obj.id == materialMonsterInfo[i].id : false;
                    } ) == null )
                    {
                        materialItem = materialMonsterInfo[i];
                        break;
                    }
				}
            }
            // 素材が見つからなかった場合はnull登録としてmaterialListに足して終了
            materialList.Add(materialItem);
        }
        return materialList;
    }

	// 進化パーツの作成
    private void createListItem(UserMonsterData.Info minfo)
    {
        EvolutionListItem   item;
        EvolutionCombineData.Info[]	einfos = EvolutionCombineData.GetInfos(EvolutionCombineData.Type.Normal_e, minfo.monsterId);

		if(einfos != null)
		{
			foreach(EvolutionCombineData.Info einfo in einfos)
			{
				item = null;
				if(einfo != null)
				{
                    List<UserMonsterData.Info> materialList = createMaterialList(minfo, einfo);

                    // The base monster has reached the level the recipe needs.
                    bool isEnableMain = einfo.level <= minfo.level;      // 素材の形態条件を満たしている場合
                    // True only if every slot was found and is neither in a deck nor a favorite.
                    // TrueForAll on an empty list is true, so a recipe with no material slots
                    // counts as satisfied.
                    bool isEnableMaterial = materialList.TrueForAll( delegate(UserMonsterData.Info obj)
                    {
                        return obj != null ? (!IsDeckMonster(obj) && !IsFavoriteMonster(obj)) : false;   // フォルダ編成されている、またはお気に入りされている場合は選択不可
                    } );

                    // Both checks give Enable_e, base level alone gives BeforeOnly_e, materials
                    // alone give AfterOnly_e, and neither gives Disable_e.
                    EvolutionListItem.ItemType itemType = EvolutionListItem.ItemType.Disable_e;
                    if( isEnableMain == true && isEnableMaterial == true )
                    {
                        itemType = EvolutionListItem.ItemType.Enable_e;
                    }
                    else if (isEnableMain == true)
                    {
                        itemType = EvolutionListItem.ItemType.BeforeOnly_e;
                    }
                    else if (isEnableMaterial == true)
                    {
                        itemType = EvolutionListItem.ItemType.AfterOnly_e;
                    }

                    switch (itemType)
                    {
                        case EvolutionListItem.ItemType.Disable_e:
						    // Every recipe of one monster uses the same item name, minfo.id.
						    item = elView.createItem<EvolutionListItem>(minfo.id.ToString(), _listItemDisablePrefab);
                            break;
                        case EvolutionListItem.ItemType.BeforeOnly_e:
                            item = elView.createItem<EvolutionListItem>(minfo.id.ToString(), _listItemBaseOnlyPrefab);
                            break;
                        case EvolutionListItem.ItemType.AfterOnly_e:
                            item = elView.createItem<EvolutionListItem>(minfo.id.ToString(), _listItemMaterialOnlyPrefab);
                            break;
                        case EvolutionListItem.ItemType.Enable_e:
                            item = elView.createItem<EvolutionListItem>(minfo.id.ToString(), _listItemNormalPrefab);
                            break;
                    }

				    if(item != null)
				    {
                        // The item keeps the material list built above, so choosing it later
                        // passes these exact monsters to MonsterEvolution.
                        item.MaterialInfo = materialList;       // 情報登録
					    item.BeforeInfo = minfo;
					    item.AfterInfo = MonsterData.GetMonster(einfo.evoMonsterId);
					    item.EvolutionCombineDataInfo = einfo;
                        item.ItemViewType = itemType;
					    item.ClickDelegate = selectItemDelegate;
					    item.SelectBefore = beforeSelectMonsterDelegate;
					    item.SelectAfter = afterSelectMonsterDelegate;
				    }
				}
			}
		}
    }

    // リストビューに機能変更アイテムの作成
    private void createListItem(EvolutionListItemInfo iteminfo, bool findEmpty)
    {
        if (iteminfo == null)
        {
            return;
        }
        // These MonsterFrame flags are on only while the item is created and are switched off
        // again afterward.
        MonsterFrame.EventEnabled = true;
        MonsterFrame.QuestEnabled = true;
        // When findEmpty is false, reuse is skipped and a new item is always attempted;
        // buildEvolutionItemList passes false.
        EvolutionListItem item = (findEmpty == false) ? null : elView.getEmptyListItem();
        // If CheckListItemNum is false and no empty item was found, the info is not attached to
        // any item.
        if (item == null && elView.CheckListItemNum() == true)
        {
            // Items are named by the running count in three digits, e.g. count 7 gives "007".
            item = elView.createItem<EvolutionListItem>(elView.ItemCount.ToString("000"), _listItemNormalPrefab);
			item.ClickDelegate = selectItemDelegate;
            item.SelectBefore = beforeSelectMonsterDelegate;
            item.SelectAfter = afterSelectMonsterDelegate;
        }
        MonsterFrame.EventEnabled = false;
        MonsterFrame.QuestEnabled = false;
        if (item != null)
        {
            item.ItemInfo = iteminfo;
        }
    }

    // リストビューに登録する情報アイテム
	private void createListItemInfo(UserMonsterData.Info minfo, Dictionary<ulong, int> allDeckIdDic)
	{
		// キープ（ブックマーク）一覧表示
		if(isSelectTabFavorite())
		{
			// Favorite tab: any monster that is not a favorite is dropped before its recipes are
			// looked at.
			if(IsFavoriteMonster(minfo) == false)
			return;
		}
		// デッキ設定一覧表示
		else if(isSelectTabInDeck())
		{
			// In-deck tab: any monster whose id is missing from the dictionary of all deck ids is
			// dropped.
			if(allDeckIdDic.ContainsKey(minfo.id) == false) return;
		}

        EvolutionListItemInfo   evolutionListItem;
        EvolutionCombineData.Info[]	einfos = EvolutionCombineData.GetInfos(EvolutionCombineData.Type.Normal_e, minfo.monsterId);
        ulong[] deckInfo = UserData.GetDeck(-1);
        int iDeckInfo;
        int deckInfoLength = deckInfo.Length;
        // After each search this stays -1 unless minfo.id appears in the deck array fetched above.
        int deckIndex = -1;


        // No recipes for this monsterId means no infos are added.
        if (einfos == null)
        {
            return;
        }
        foreach (EvolutionCombineData.Info einfo in einfos)
        {
            evolutionListItem = null;
            if (einfo == null)
            {
                continue;
            }

            // The usability rules below match the other createListItem overload, so both agree on
            // ItemType.
            List<UserMonsterData.Info> materialList = createMaterialList(minfo, einfo);

            bool isEnableMain = einfo.level <= minfo.level;      // 素材の形態条件を満たしている場合
            bool isEnableMaterial = materialList.TrueForAll( delegate(UserMonsterData.Info obj)
            {
                return obj != null ? (!IsDeckMonster(obj) && !IsFavoriteMonster(obj)) : false;   // フォルダ編成されている、またはお気に入りされている場合は選択不可
            } );

            EvolutionListItem.ItemType itemType = EvolutionListItem.ItemType.Disable_e;
            if (isEnableMain == true && isEnableMaterial == true)
            {
                itemType = EvolutionListItem.ItemType.Enable_e;
            }
            else if (isEnableMain == true)
            {
                itemType = EvolutionListItem.ItemType.BeforeOnly_e;
            }
            else if (isEnableMaterial == true)
            {
                itemType = EvolutionListItem.ItemType.AfterOnly_e;
            }


            // Names join the current info count and the monster id, e.g. count 12 and id 345 give
            // "012_345", so that recipes of one monster get distinct names.
            evolutionListItem = elView.createItemInfo<EvolutionListItemInfo>(
                                                        elView.ItemInfoCount.ToString("000_") + minfo.id.ToString());
            if (evolutionListItem == null)
            {
                continue;
            }
            deckIndex = -1;
            // deckIndex becomes the first position of minfo.id in that deck array.
            for (iDeckInfo = 0; iDeckInfo < deckInfoLength; iDeckInfo++)
            {
                if (deckInfo[iDeckInfo] == minfo.id)
                {
                    deckIndex = iDeckInfo;
                    break;
                }
            }
            evolutionListItem.AssginDeck	= UserData.IsAssignDeckMonster(minfo.id);
            evolutionListItem.DeckIndex     = deckIndex;
            evolutionListItem.ItemType      = itemType;
            evolutionListItem.MaterialInfo  = materialList;
            evolutionListItem.BeforeInfo    = minfo;
            evolutionListItem.AfterInfo     = MonsterData.GetMonster(einfo.evoMonsterId);
            evolutionListItem.EvolutionCombineDataInfo = einfo;
        }
    }



    /// <summary>
    /// Each dialog appears at most once, because the saved evolution step is raised and written
    /// back before it is shown. Step 0 in Display_e shows step 1, and step 1 in EvolutionDetail_e
    /// shows step 2.
    /// </summary>
    private void showTutorialDialog()
    {
        SystemData.TutorialInfo sysTutorial = SystemData.Tutorial;
        switch (_phase)
        {
			case Phase.Display_e:
                if (sysTutorial.evolution == (int)Tutorial.Step0)
                {
                    sysTutorial.evolution++;
                    SystemData.Tutorial = sysTutorial;
                    sceneDialogBox("tutorialEvolutionStep1", tutorialDelegate);
                }
			break;
			
            case Phase.EvolutionDetail_e:
                if (sysTutorial.evolution == (int)Tutorial.Step1)
                {
                    sysTutorial.evolution++;
                    SystemData.Tutorial = sysTutorial;
                    sceneDialogBox("tutorialEvolutionStep2", tutorialDelegate);
                }
			break;
			
			default: break;
        }
    }
    // タイトルボタンデリゲート
    private bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
    {
        // Unknown buttons return false.
        bool    ret = false;
        switch(buttonSide)
        {
            case MenuTitleBar.Button.left_e:
                ret = backClick();
                break;

            case MenuTitleBar.Button.right_e:
                ret = decideClick();
                break;
        }

        return ret;
    }

    // 進化ボタンを押したときのデリゲート
    private bool selectItemDelegate(UIMessage instance, ListViewItem item)
    {
        // Clicks during easing or while a sub-scene is open are ignored.
        if (_phase != Phase.Display_e)
        {
            return false;
        }
        EvolutionListItem itemInfo = item as EvolutionListItem;
        Debug.Log("selectItemDelegate");
		// The tab buttons are hidden while the recipe detail is open; easeInListView shows them
		// again.
		VersionUtility.SetActiveSelf(tabBtnGo, false);

        // The recipe, base monster and material list stored on the item are passed to the
        // sub-scene before the list eases out.
        _monsterEvolution = entrySubScene<MonsterEvolution>(getIO<ModeQuestMenu.Param>());
        _monsterEvolution.setInfo(itemInfo.EvolutionCombineDataInfo, itemInfo.BeforeInfo,  itemInfo.MaterialInfo);
        _monsterEvolution.Parent = _uiTrs;
        SoundManager.PlaySE(SoundManager.SEID.ok_e);

        easeOutListView(elView);
        // The phase is set before showTutorialDialog so that the step 2 dialog can show.
        _phase = Phase.EvolutionDetail_e;
        showTutorialDialog();
        return true;
    }

    protected override void setMultiAspect()
    {
        // The tab buttons are anchored to the top of the screen for the current aspect ratio.
        SceneBase._screen.setMultiAspectTop(tabBtnGo);
    }

    // 進化前のMonsID部分が押された場合のデリゲート登録
    private bool beforeSelectMonsterDelegate(UIMessage instance, ListViewItem item)
    {
        // Same guard as selectItemDelegate: only Display_e accepts taps.
        if (_phase != Phase.Display_e)
        {
            return false;
        }
		VersionUtility.SetActiveSelf(tabBtnGo, false);

        EvolutionListItem itemInfo = item as EvolutionListItem;
        UserMonsterData.Info info = itemInfo.BeforeInfo;
			
		beforeMonsterDetailReq( info );
		// Same title bar call as afterSelectMonsterDelegate.
		ModeQuestMenu.titleBar.SetButtonEnable(true, false);
		return true;
    }

    // 進化後のMonsID部分が押された場合のデリゲート登録
    private bool afterSelectMonsterDelegate(UIMessage instance, ListViewItem item)
    {
        if (_phase != Phase.Display_e)
        {
            return false;
        }
		VersionUtility.SetActiveSelf(tabBtnGo, false);

        EvolutionListItem itemInfo = item as EvolutionListItem;
        UserMonsterData.Info bInfo = itemInfo.BeforeInfo;
        // A copy of the base monster, changed into the evolved id at level 1 with zero exp, gives
        // a preview of the result without touching the owned data.
        UserMonsterData.Info info = new UserMonsterData.Info(bInfo);
        info.monsterId = itemInfo.EvolutionCombineDataInfo.evoMonsterId;
        info.level = 1;
        info.exp = 0;
        // UserMonsterData.infの場合、スキルレベルは-1(起動スキル) しか設定されていない場合があるので、
        // 現在のスキルがレアスキル起動なのかどうか( 最終スキルLvとTable上の最終スキルレベルを比較 ) 見て設定する.
        info.SkillUseID = bInfo.skillIdUse != -1 ? SkillData.GetRareUpSkill(bInfo.skillIdUse) : -1;
        // Reinitialized after the id and level changes, so that derived values follow the new
        // monsterId.
        UserMonsterData.InitMonsterInfo(info);
        afterMonsterDetailReq( info );
		ModeQuestMenu.titleBar.SetButtonEnable(true, false);
        return true;
    }

	// お気に入りタブが選択されているかどうか判断する
	private bool isSelectTabFavorite()
	{
		// The tab names match the strings that clickTabButtonHandler accepts.
		return "favorite" == s_selectTabName;
	}
	// デッキ設定タブが選択されているかどうか判断する
	private bool isSelectTabInDeck()
	{
		return "indeck" == s_selectTabName;
	}

	// 一覧表示順変更タブが操作された場合
	private bool clickTabButtonHandler(string name)
	{
		// 既に選択中のタブが操作された場合
		if(s_selectTabName == name)	return false;
		// 不正なタブが操作された場合
		if("all" != name
			&& "favorite" != name
			&& "indeck" != name)	return false;
		// 選択タブの切り替え反映
		s_selectTabName = name;
		// The highlight changes before the rebuild, so the new tab appears selected at once.
		tabButtons.ChangeCurrent(name);
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		// リストビューの作成
		buildEvolutionItemList();
		// Returns false on every path.
		return false;
	}

	// リストビューインアニメ
    private void easeInListView(ListViewBase listView)
    {
        // Forward slides from x 640 to 0 and backward from -640 to 0, keeping the current y.
        Vector3 listPos = listView.listTransform.localPosition;
        Vector3 startPos;
        Vector3 endPos;
        if (easeDir == EaseDirection.forward_e)
        {
            startPos = new Vector3(640, listPos.y, 0);
            endPos = startPos + new Vector3(-640, 0, 0);
        }
        else
        {
            startPos = new Vector3(-640, listPos.y, 0);
            endPos = startPos + new Vector3(640, 0, 0);
        }
        listView.ClipRange = listView.Panel.clipRange;
        // The duration is scaled by FPS/60; at 30 FPS, for example, it becomes half of _easeTime.
        listView.easeIn(startPos, endPos, _easeTime * (SceneBase._config.FPS / 60f), easeInFinishDelegate);
        // Every ease-in also shows and enables the tab buttons again and restores the highlight of
        // the stored tab.
        VersionUtility.SetActiveSelf(tabBtnGo, true);
		tabButtons.isButtonEnabled = true;
		tabButtons.ChangeCurrent(s_selectTabName);
    }
	// リストビューアウトアニメ
    private void easeOutListView(ListViewBase listView)
    {
        Vector3 listPos = listView.listTransform.localPosition;
        Vector3 startPos;
        if (easeDir == EaseDirection.forward_e)
        {
            startPos = new Vector3(-640, listPos.y, 0);
        }
        else
        {
            startPos = new Vector3(640, listPos.y, 0);
        }
        // Forward slides out toward x -640 and backward toward 640.
        listView.easeOut(startPos, _easeTime * (SceneBase._config.FPS / 60f), easeOutFinishDelegate);
    }
	// リストビューイン終了デリゲート
    private void easeInFinishDelegate(ListViewBase listView)
    {
        // Menu, avatar and back button become usable only after the list is fully on screen.
        homeEventEnable();
    }
	// リストビューアウト終了デリゲート
    private void easeOutFinishDelegate(ListViewBase listView)
    {
        // Only the detail phases open MonsterDisplay here; in EvolutionDetail_e the
        // MonsterEvolution sub-scene already exists.
        if (_phase == Phase.beforeMonsterDisplay_e || _phase == Phase.afterMonsterDisplay_e)
        {
            // 進化前後の表示の場合は、詳細に"戻る"ボタンを表示する
            _monsDispScene = entrySubScene<MonsterDisplay>(
                new MonsterDisplay.Param(_monsterInfo, true, (int)MonsterDisplay.outEffect.upper_e, null, 0, true));
        }
    }

    private void tutorialDelegate(DialogBoxBase instance, string key, int idx)
    {
    }

    /// <summary>
    /// In Display_e, back exits the list. In a detail phase it closes MonsterDisplay and shows the
    /// main menu again, without changing the phase; EndSubSceneNotify sets Display_e when a
    /// MonsterDisplay sub-scene ends.
    /// </summary>
    private bool backClick()
    {
        switch (_phase)
        {
            case Phase.Display_e:
                _phase = Phase.Exit_e;
                break;
			case Phase.beforeMonsterDisplay_e:
			case Phase.afterMonsterDisplay_e:
                if (_monsDispScene)
                {
                    _monsDispScene.Exit();
                    _monsDispScene = null;
                }
                ModeQuestMenu.mainMenu.Hide = false;
                break;
        }
        // Always reports the click as handled.
        return true;
    }

    // 決定ボタンを押した時のデリゲート登録
    private bool decideClick()
    {
        // The right button does nothing here.
        return false;
    }

	// 表示順変更設定によって、リストビューを表示停止/表示
	private ViewType setViewActive(bool invisibleUnactive)
	{
		// Falls back to the all view for any tab name other than favorite or indeck.
		ViewType	viewType = ViewType.viewAll_e;
		// 一覧表示順がお気に入り(キープ)のリストビュー取得
		if(isSelectTabFavorite())
			viewType = ViewType.viewFavorite_e;
		// 一覧表示順がデッキ配置のリストビュー取得
		else if(isSelectTabInDeck())
			viewType = ViewType.viewInDeck_e;
		elView = elViewList[(int)viewType];
		// 選択されたリストビュー表示切り替え
		elView.IsVisible = true;
		elView.EventEnabled = true;
		VersionUtility.SetActiveSelf(elView.Panel.gameObject, true);

		// バックグラウンドのリストビュー表示切り替え
		if(invisibleUnactive)
		{
			// Views other than the selected one are hidden, lose input and have their panel
			// deactivated.
			for(int i = 0;i < (int)ViewType.viewMax_e; ++i)
			{
				if((int)viewType == i) continue;
				EvolutionListView	backGroundListView = elViewList[i];
				backGroundListView.IsVisible = false;
				backGroundListView.EventEnabled = false;
				VersionUtility.SetActiveSelf(backGroundListView.Panel.gameObject, false);
			}
		}
		return viewType;
	}

    private void createUI()
    {
        createEvolutionListView();

		// The tab buttons call clickTabButtonHandler and start on the stored tab.
		tabBtnGo = loadUI("Combinetabbutton");
		sceneAddObject(_uiTop, tabBtnGo);
		tabBtnGo.layer = 8;
		tabButtons = tabBtnGo.GetComponent<ToggleButtonGroup>();
		tabButtons.BindMessage(tabBtnGo);
		tabButtons.ClickHandler = clickTabButtonHandler;
		tabButtons.ChangeCurrent(s_selectTabName);

		setMultiAspect();
    }

    private void createEvolutionListView()
    {
        for (int i = 0; i < elViewList.Length; ++i)
        {
            // Views start disabled and unfilled; the first build fills only the view of the
            // current tab.
            elViewList[i] = createListView<EvolutionListView>(0);
			elViewListCreated[i] = false;
			elViewList[i].enabled = false;
            elViewList[i].setEvolutionListViewRange();
        }
        for (int i = 0; i < elViewListCreated.Length; ++i)
        {
            elViewListCreated[i] = false;
        }
		// Picks the view for the stored tab without hiding the others.
		setViewActive(false);
    }

    private void initTitleBar()
    {
        // The left and right buttons start disabled; homeEventEnable enables the left one after
        // easing in.
        initTitleBar(MonsterTop.TitleSpriteName(MonsterTop.EditMode.EvolutionCombine_e), titleButtonDelegate);
        ModeQuestMenu.titleBar.SetButtonEnable(false, false);
        ModeQuestMenu.ticker.setMessage("selectMonsterEvolution");
    }
    private void beforeMonsterDetailReq(UserMonsterData.Info minfo)
    {
        // A null monster is ignored, and the phase and list stay as they were.
        if (minfo != null)
        {
            _monsterInfo = minfo;
            ModeQuestMenu.mainMenu.Hide = true;
            _phase = Phase.beforeMonsterDisplay_e;
            easeOutListView(elView);
        }
    }
    private void afterMonsterDetailReq(UserMonsterData.Info minfo)
    {
        // Same flow as beforeMonsterDetailReq, but with the phase that marks the evolved preview.
        if (minfo != null)
        {
            _monsterInfo = minfo;
            ModeQuestMenu.mainMenu.Hide = true;
            _phase = Phase.afterMonsterDisplay_e;
            easeOutListView(elView);
        }
    }

    private void homeEventEnable()
    {
        // Re-enables only the left (back) title button.
        ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, true);
        ModeQuestMenu.mainMenu.ButtonEnabled = true;
        ModeQuestMenu.userStatus.AvatarEnabled = true;
    }

	// もんすた進化一覧からキャンセルが押された場合、もんすた詳細イージングアウト実行
	public override bool DefaultCancel()
    {
        // In EvolutionDetail_e, cancel goes to the MonsterEvolution sub-scene and is reported as
        // handled; every other phase uses the base behaviour.
        switch (_phase)
        {
            case Phase.EvolutionDetail_e:
                if (null != _monsterEvolution)
                {
                    _monsterEvolution.DefaultCancel();
                }
                return true;
        }

        return base.DefaultCancel();
    }
}
