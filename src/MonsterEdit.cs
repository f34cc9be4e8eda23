/*
 * Runs the deck editing screen as a phase machine. editDeck holds the deck's monster IDs, copied
 * from UserData on wake, and DeckInfo shows each slot as a frame. Taps move between the slot view,
 * monster selection and the monster detail. setSlotMonster edits editDeck, refreshes the frames
 * and marks the screen changed, which registers it with the parent ModeQuest. Leaving through the
 * back button, or through ModeQuest calling DestroyEditFormationDialog, goes through onEditDialog:
 * a cost check, a post in sendChangeDeck, and then either applyDeck or NetworkErrorHandler.
 * finishEdit then lets ModeQuest branch or exits back.
 */
using UnityEngine;

/// <summary>
/// モンスター編成画面.
/// 使用中のデッキの8枠(メイン4、装備4)を表示し、枠をタップするとモンスター一覧から選び直し、
/// 長押しで詳細を表示します. 変更は戻るときにサーバへ保存(ChangeDeck)します.
/// 変更があるあいだはModeQuestに登録し、メインメニューが押されたらDestroyEditFormationDialogで保存して移ります.
/// </summary>
public class MonsterEdit : MonsterSubMenu
{
	/// <summary>
	/// 画面の状態.
	/// </summary>
	protected enum Phase
	{
		None_e,
		SelectDeck_e,		///< 編成の表示(枠の選択)
		SelectMonster_e,	///< 枠に入れるモンスターの選択
		DispMonster_e,		///< モンスターの詳細
		SendDeck_e,			///< 保存中
		ToTitle_e,			///< タイトルへ戻る(フェード中)
		Exit_e,				///< 終了
	}

	/// <summary>
	/// 編成の1枠.
	/// </summary>
	public class DeckInfo
	{
		public UserMonsterData.Info	info;	///< 枠のモンスター(空きはnull)
		public MonsterFrame			frame;	///< 表示
		public GameObject			go;		///< 表示のオブジェクト(名前は_deckName)
	}

	/// <summary> 枠のノード名(デッキの並び: メイン0～3、装備0～3) </summary>
	public static readonly string[] _deckName =
	{
		"main_monster1",
		"main_monster2",
		"main_monster3",
		"main_monster4",
		"sub_monster1",
		"sub_monster2",
		"sub_monster3",
		"sub_monster4",
	};

	/// <summary> 枠がメインか(特攻表示の区別) </summary>
	public static readonly bool[] _mainTable =
	{
		true, true, true, true,
		false, false, false, false,
	};

	// リーダーの枠
	private const int LEADER_SLOT = 0;
	// 編成を保存するか聞くダイアログのボタン(0 戻らない、1 保存する)
	private const int EDIT_DIALOG_CANCEL = 0;
	/// <summary>
	/// Button index that onEditDialog treats as save. Any other index cancels.
	/// </summary>
	private const int EDIT_DIALOG_SAVE = 1;

	protected Phase					phase				= Phase.None_e;
	protected DeckInfo[]			deckInfo			= new DeckInfo[UserData.MAX_DECK_MONSTER];
	protected MonsterEquipment		equipment			= new MonsterEquipment();
	protected GameObject			editHome			= null;		///< 編成のUI
	protected GameObject			selectHome			= null;		///< モンスター選択のUI
	protected GameObject			formationGo			= null;		///< 枠のボタンの親
	protected UIMessageRoot			formationMesRoot	= null;
	protected EditStatus			status				= null;		///< コスト・総合力
	protected StatusPanel			statusPanel			= null;		///< 攻撃・防御
	protected SkillDetailWindow		leaderSkill			= null;		///< リーダースキル
	protected MonsterDisplay		dispMonster			= null;		///< 詳細表示のサブシーン

	private PacketBase				packet				= null;
	private uint					deckNo				= 1;		///< 編集中のデッキ番号(1から)
	/// <summary>
	/// Monster IDs by slot, in _deckName order. A 0 marks an empty slot.
	/// </summary>
	private ulong[]					editDeck			= new ulong[UserData.MAX_DECK_MONSTER];
	private int						selectSlot			= -1;		///< 選び直している枠
	private bool					isChanged			= false;	///< 保存していない変更がある
	private bool					isBranchAfterSave	= false;	///< 保存後にメインメニューの選択先へ移る
	private DialogBase				editDialog			= null;		///< 保存するか聞くダイアログ

	#region シーン
	protected override void AwakeScene()
	{
		// A PacketBase of its own on this object carries the deck post, and its replies go to
		// changeDeckDelegate.
		packet = gameObject.AddComponent<PacketBase>();
		packet.Delegate = changeDeckDelegate;

		deckNo = UserData.DeckNo;
		ulong[] deck = UserData.GetDeck(-1);
		for (int i = 0; i < editDeck.Length; i++)
		{
			// Entries the stored deck lacks become 0. For example, a deck of length 6 leaves slots
			// 6 and 7 empty.
			editDeck[i] = (null != deck && i < deck.Length) ? deck[i] : 0;
		}
	}

	protected override void StartScene()
	{
		createUI();
		initTitleBar("title_monster_edit", titleButtonDelegate, true, false);
		toSelectDeck();
		easeInUI();
	}

	protected override void UpdateScene()
	{
		// The scene waits for the fade-out to end before changing to "Boot".
		if (Phase.ToTitle_e == phase && sceneIsFadeEnd())
		{
			phase = Phase.Exit_e;
			sceneChange("Boot");
		}
	}

	protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
	{
		// Only the network error sub-scene's end is handled here. Ends of other sub-scenes, such
		// as the monster display, are ignored.
		if (!(endScene is NetworkErrorHandler))
		{
			return;
		}
		switch (result.EndCode)
		{
		case 0:
			// 送り直し中(結果はchangeDeckDelegateへ)
			sceneEnterServerAccess();
			break;
		case -1:
			// タイトルへ戻る
			sceneSetFadeOut(1.0f);
			phase = Phase.ToTitle_e;
			break;
		default:
			// 保存をやめて編成に戻る
			isBranchAfterSave = false;
			toSelectDeck();
			break;
		}
	}

	protected override void DestroyScene()
	{
		// Unregisters before cleanup, so ModeQuest stops calling into this screen.
		setEditRegist(false);
		cleanup();
		base.DestroyScene();
	}
	#endregion

	#region UI
	/// <summary>
	/// 編成とモンスター選択のUIを作ります.
	/// </summary>
	protected virtual void createUI()
	{
		editHome = loadUI("monsterEdit");
		Transform widget = editHome.transform;

		CreateFormationUI(widget);
		CreateLeaderSkillUI(widget);

		selectHome = initMonsterSelectUI();
		selLeftButton.text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.MonsterMenuLib, "release");
		// The selection UI is built now but hidden until a slot is tapped.
		createMonsterListView(MonsterListItem.ItemPrefabType.Default, true, false);
		initSortButton();
		setMonsterNum(mlView.MonsterNum, (int)UserData.MaxMonster);
		setSelectVisible(selectHome, false);
	}

	/// <summary>
	/// 8枠のモンスターフレームと状態の表示を作ります.
	/// </summary>
	protected virtual void CreateFormationUI(Transform root)
	{
		Transform formation = root.Find("monster_formation");
		if (null == formation)
		{
			return;
		}
		Transform statusTrs = formation.Find("status");
		if (null != statusTrs)
		{
			status = statusTrs.gameObject.AddComponent<EditStatus>();
		}
		CreateStatusPanelUI(root);

		// Each placeholder node named in _deckName is replaced by a frame with the same name. The
		// placeholder is destroyed, and getSlotIndex later maps a tapped frame back to its slot by
		// that name.
		for (int i = 0, len = _deckName.Length; i < len; ++i)
		{
			DeckInfo temp = new DeckInfo();
			Transform slotTrans = formation.Find(_deckName[i]);
			temp.info = getUserMonsterInfo(editDeck[i]);
			temp.frame = SceneBase._guiMng.CreateMonsterFrame<MonsterFrame>(formation, slotTrans);
			temp.frame.gameObject.name = _deckName[i];
			temp.frame.IsMain = _mainTable[i];
			temp.frame.Info = temp.info;
			temp.frame.FrameViewMode = MonsterFrame.ViewMode.edit_e;
			temp.go = temp.frame.gameObject;
			deckInfo[i] = temp;

			// The equipment gets each slot's monster as the frames are built.
			equipment.SetSlotMonster(i, temp.info);

			if (null != slotTrans)
			{
				Destroy(slotTrans.gameObject);
			}
		}

		formationGo = formation.gameObject;
		// One message root and one pair of handlers on the formation object serve all eight frame
		// buttons.
		formationMesRoot = createButtonMessage<ImageButton>(formationGo);
		setEventHandler(formationGo, UIMessage.Event.OnClick, selectDeckClick);
		setEventHandler(formationGo, UIMessage.Event.OnLongPress, selectDeckLongPress);
	}

	/// <summary>
	/// 攻撃・防御のパネルを付けます(あれば).
	/// </summary>
	protected void CreateStatusPanelUI(Transform root)
	{
		Transform panel = root.Find("monster_formation/status_panel");
		if (null != panel)
		{
			statusPanel = panel.gameObject.AddComponent<StatusPanel>();
		}
	}

	/// <summary>
	/// リーダースキルの表示を作ります(ノードがあれば).
	/// </summary>
	protected void CreateLeaderSkillUI(Transform root)
	{
		Transform node = root.Find("skill_node");
		if (null == node)
		{
			return;
		}
		leaderSkill = SceneBase._guiMng.CreateSkillDetail(root, node);
		if (null != leaderSkill)
		{
			leaderSkill.LabelTitle = SkillDetailWindow.LEADER_SKILL_LABEL_NAME;
		}
	}

	/// <summary> 編成のUIの表示切り替え </summary>
	protected void setEditVisible(bool sw)
	{
		if (null != editHome)
		{
			VersionUtility.SetActive(editHome, sw);
		}
		if (null != formationGo)
		{
			enabledEvent(formationGo, sw);
		}
	}

	/// <summary> 操作の有効無効 </summary>
	protected virtual void AllUIEnabled(bool sw)
	{
		// Switches the shared ModeQuestMenu title bar, main menu and avatar along with the
		// formation buttons.
		ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, sw);
		ModeQuestMenu.mainMenu.ButtonEnabled = sw;
		ModeQuestMenu.userStatus.AvatarEnabled = sw;
		if (null != formationMesRoot)
		{
			formationMesRoot.IsEnabled = sw;
		}
	}
	#endregion

	#region 編成の表示
	/// <summary>
	/// 編成の表示(枠の選択)へ.
	/// </summary>
	protected virtual void toSelectDeck()
	{
		setEditVisible(true);
		setSelectVisible(selectHome, false);
		setStatus();
		AllUIEnabled(true);
		ModeQuestMenu.ticker.setMessage("monsterEdit");
		// No slot is being re-picked while the slot view shows.
		selectSlot = -1;
		phase = Phase.SelectDeck_e;
	}

	/// <summary>
	/// コスト・総合力・HP・攻撃・防御・リーダースキルを表示し直します.
	/// </summary>
	protected void setStatus()
	{
		// Cost sums all slots, while HP, attack and defence use only the first MAX_MAIN_MONSTER
		// slots. Example: costs 10, 12, empty, 8 in main and 5 in a sub slot give 35.
		UserMonsterData.Info[] infos = new UserMonsterData.Info[deckInfo.Length];
		int cost = 0;
		for (int i = 0; i < deckInfo.Length; i++)
		{
			infos[i] = (null != deckInfo[i]) ? deckInfo[i].info : null;
			equipment.SetSlotMonster(i, infos[i]);
			if (null != infos[i] && null != infos[i].mstData)
			{
				cost += infos[i].mstData.cost;
			}
		}
		// Runs after every slot is set, so the per-slot effect values below reflect the whole
		// deck.
		equipment.InitStatus();

		uint hp = getUserHitPoint();
		uint attack = 0;
		uint defense = 0;
		uint subAttack = 0;
		uint subDefense = 0;
		for (int i = 0; i < UserData.MAX_MAIN_MONSTER; i++)
		{
			if (null == infos[i])
			{
				continue;
			}
			// HP starts from the player's base HP and adds each main monster's HP plus its slot's
			// equipment HP effect.
			hp += infos[i].getMainHP() + equipment.GetHPEffectAt(i);
			attack += infos[i].getMainAttack();
			defense += infos[i].getMainDefence();
			subAttack += equipment.GetAttackEffectAt(i);
			subDefense += equipment.GetDefenseEffectAt(i);
		}

		setCost(cost, UserData.MaxCost);
		if (null != status)
		{
			status.TotalHP = hp;
			status.SetTotalPower(TeamTotalPower.CalcDeckTotalPower(infos, getUserHitPoint()));
		}
		if (null != statusPanel)
		{
			statusPanel.Attack = attack;
			statusPanel.Deffence = defense;
			statusPanel.SubAttack = subAttack;
			statusPanel.SubDefence = subDefense;
			statusPanel.SetViewMode(StatusPanel.ViewMode.Total_e);
		}
		if (null != leaderSkill)
		{
			// The leader skill comes from slot 0. An empty slot clears the display.
			UserMonsterData.Info leader = getUserMonsterInfo(editDeck[LEADER_SLOT]);
			leaderSkill.Info = (null != leader) ? SkillData.GetSkill(leader.skillIdLeader) : null;
		}
	}

	/// <summary> プレイヤーの基礎HP </summary>
	protected virtual uint getUserHitPoint()
	{
		UserData.Info user = UserData.GetStatus();
		return (null != user) ? user.hpBase : 0;
	}

	/// <summary> コストの表示 </summary>
	protected virtual void setCost(int cost, int maxCost)
	{
		if (null != status)
		{
			status.SetCost(cost, maxCost);
		}
	}

	/// <summary> 所持モンスターの情報(IDが0ならnull) </summary>
	protected virtual UserMonsterData.Info getUserMonsterInfo(ulong deckId = 0)
	{
		// ID 0 means an empty slot and is never looked up.
		return (0 != deckId) ? UserMonsterData.GetMonster(deckId) : null;
	}

	/// <summary> 枠の名前から枠の番号(なければ-1) </summary>
	private int getSlotIndex(string name)
	{
		for (int i = 0; i < _deckName.Length; i++)
		{
			if (_deckName[i] == name)
			{
				return i;
			}
		}
		return -1;
	}
	#endregion

	#region 操作
	/// <summary>
	/// 枠のタップ: その枠に入れるモンスターを選びます.
	/// </summary>
	protected virtual bool selectDeckClick(UIMessage instance, object obj)
	{
		// Taps are ignored outside the slot view and while any dialog is open.
		if (Phase.SelectDeck_e != phase || 0 < sceneDialogCount())
		{
			return false;
		}
		int slot = getSlotIndex(instance.gameObject.name);
		if (slot < 0)
		{
			return false;
		}
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		toSelectMonster(slot);
		return true;
	}

	/// <summary>
	/// 枠の長押し: 枠のモンスターの詳細を表示します.
	/// </summary>
	protected bool selectDeckLongPress(UIMessage instance, object obj)
	{
		if (Phase.SelectDeck_e != phase || 0 < sceneDialogCount())
		{
			return false;
		}
		int slot = getSlotIndex(instance.gameObject.name);
		// Long presses on empty slots do nothing.
		if (slot < 0 || null == deckInfo[slot] || null == deckInfo[slot].info)
		{
			return false;
		}
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		toDispMonster(deckInfo[slot].info);
		return true;
	}

	/// <summary>
	/// タイトルバーの戻る.
	/// </summary>
	protected virtual bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
	{
		if (MenuTitleBar.Button.left_e != buttonSide || 0 < sceneDialogCount())
		{
			return false;
		}
		switch (phase)
		{
		case Phase.SelectDeck_e:
			// Unsaved changes ask first. Otherwise the screen leaves at once.
			if (isChanged)
			{
				openEditDialog();
			}
			else
			{
				toExit();
			}
			return true;
		case Phase.SelectMonster_e:
			toSelectDeck();
			return true;
		case Phase.DispMonster_e:
			if (null != dispMonster)
			{
				// The detail sub-scene is closed and forgotten before returning to the slot view.
				dispMonster.Exit();
				dispMonster = null;
			}
			toSelectDeck();
			return true;
		}
		return false;
	}

	/// <summary>
	/// 枠に入れるモンスターの選択へ.
	/// </summary>
	private void toSelectMonster(int slot)
	{
		selectSlot = slot;
		setEditVisible(false);
		setSelectVisible(selectHome, true);
		if (null != selectHome)
		{
			// リーダー枠は外せない
			setSelectUIButtonVisible(selectHome, LEADER_SLOT != slot, true);
		}
		ModeQuestMenu.ticker.setMessage("selectMonster");
		phase = Phase.SelectMonster_e;
	}

	/// <summary>
	/// モンスターの詳細へ.
	/// </summary>
	private void toDispMonster(UserMonsterData.Info info)
	{
		setEditVisible(false);
		setSelectVisible(selectHome, false);
		// The back button stays disabled while the detail sub-scene opens.
		ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, false);
		dispMonster = entrySubScene<MonsterDisplay>(new MonsterDisplay.Param(info, true, 0, onInitMonsterDispCompleteDelegate));
		phase = Phase.DispMonster_e;
	}

	/// <summary>
	/// 一覧のタップ: 選んでいる枠に入れます(すでに編成にいれば枠を入れ替え).
	/// </summary>
	protected override bool clickInMonsterListView(UIMessage instance, ListViewItem item)
	{
		if (Phase.SelectMonster_e != phase)
		{
			return false;
		}
		MonsterListItem listItem = item as MonsterListItem;
		MonsterListItemInfo itemInfo = (null != listItem) ? listItem.ItemInfo : null;
		if (null == itemInfo || null == itemInfo.Info)
		{
			return false;
		}
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		// The tapped monster goes into the chosen slot, then the screen returns to the slot view,
		// which recomputes the status.
		setSlotMonster(selectSlot, itemInfo.Info.id);
		toSelectDeck();
		return true;
	}

	/// <summary>
	/// 一覧の長押し: 詳細を表示します.
	/// </summary>
	protected override bool longPressInMonsterListView(UIMessage instance, ListViewItem item)
	{
		MonsterListItem listItem = item as MonsterListItem;
		MonsterListItemInfo itemInfo = (null != listItem) ? listItem.ItemInfo : null;
		if (null == itemInfo || null == itemInfo.Info)
		{
			return false;
		}
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		toDispMonster(itemInfo.Info);
		return true;
	}

	/// <summary>
	/// 選択画面の左ボタン: 選んでいる枠を空にします(リーダー以外).
	/// </summary>
	protected override bool clickLeftButtonInMonsterSelect()
	{
		// The leader slot cannot be cleared.
		if (Phase.SelectMonster_e != phase || LEADER_SLOT == selectSlot)
		{
			return false;
		}
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		setSlotMonster(selectSlot, 0);
		toSelectDeck();
		return true;
	}

	/// <summary>
	/// ソートダイアログの終了: ソートボタンで止めた選択画面の操作を戻します.
	/// </summary>
	protected override void didFinishSortDialog(MonsterListView.SortType sort)
	{
		// Restores the selection UI and the input that the sort button turned off.
		setSelectVisible(selectHome, true);
		AllUIEnabled(true);
	}

	/// <summary>
	/// 枠にモンスターを入れます(0で空に). 同じモンスターが他の枠にいれば、そこへ今の枠のモンスターを入れます.
	/// </summary>
	private void setSlotMonster(int slot, ulong id)
	{
		// Example: editDeck [A,B,C,...], slot 2 and id A. A is found in slot 0, and since prev C
		// is not 0, slot 0 gets C and slot 2 gets A: a swap. If the target slot was empty and A is
		// in the leader slot, nothing changes.
		if (slot < 0 || editDeck.Length <= slot)
		{
			return;
		}
		ulong prev = editDeck[slot];
		// Choosing the monster already in the slot is a no-op and does not mark the deck changed.
		if (prev == id)
		{
			return;
		}
		if (0 != id)
		{
			for (int i = 0; i < editDeck.Length; i++)
			{
				if (i != slot && editDeck[i] == id)
				{
					// リーダー枠を空にはしない
					if (LEADER_SLOT == i && 0 == prev)
					{
						return;
					}
					// When prev is 0 and the other slot is not the leader, the monster moves and
					// leaves that slot empty.
					editDeck[i] = prev;
					updateSlot(i);
				}
			}
		}
		editDeck[slot] = id;
		updateSlot(slot);
		setChanged(true);
	}

	private void updateSlot(int slot)
	{
		DeckInfo temp = deckInfo[slot];
		if (null == temp)
		{
			return;
		}
		// Re-reads the info from editDeck, then updates the frame and equipment to match.
		temp.info = getUserMonsterInfo(editDeck[slot]);
		if (null != temp.frame)
		{
			temp.frame.Info = temp.info;
		}
		equipment.SetSlotMonster(slot, temp.info);
	}
	#endregion

	#region 保存と終了
	/// <summary>
	/// 変更の有無. 変更があるあいだはメインメニューの移動をこの画面が受けます.
	/// </summary>
	private void setChanged(bool changed)
	{
		isChanged = changed;
		// While the screen has unsaved changes, it stays registered with ModeQuest.
		setEditRegist(changed);
	}

	private void setEditRegist(bool regist)
	{
		ModeQuest modeQuest = getParentScene<ModeQuest>();
		if (null == modeQuest)
		{
			return;
		}
		if (regist)
		{
			modeQuest.MonsterEditScene = this;
		}
		else if (modeQuest.MonsterEditScene == this)
		{
			modeQuest.MonsterEditScene = null;
		}
	}

	/// <summary>
	/// 編成を保存するか聞くダイアログ.
	/// </summary>
	private void openEditDialog()
	{
		// If no dialog could be opened, the change is saved at once.
		editDialog = sceneDialogBox("editFormationSave", editDialogDelegate);
		if (null == editDialog)
		{
			// 聞けないときはそのまま保存する
			onEditDialog(EDIT_DIALOG_SAVE);
		}
	}

	private void editDialogDelegate(DialogBoxBase instance, string key, int buttonIdx)
	{
		// DestroyEditFormationDialogで閉じたダイアログの通知は受けない
		if (null == editDialog || (DialogBoxBase)editDialog != instance)
		{
			return;
		}
		editDialog = null;
		onEditDialog(buttonIdx);
	}

	/// <summary>
	/// 残っている編成のダイアログを閉じ、そのボタンを押したことにします.
	/// メインメニューが押されたときにModeQuestから呼ばれ、保存の後でその選択先へ移ります.
	/// </summary>
	public void DestroyEditFormationDialog(int buttonIdx)
	{
		// While a save is in flight, the branch is only recorded for finishEdit. On the way to the
		// title or exit it is cleared.
		if (Phase.SendDeck_e == phase || Phase.ToTitle_e == phase || Phase.Exit_e == phase)
		{
			// 保存中なら終わってから移る
			isBranchAfterSave = (Phase.SendDeck_e == phase);
			return;
		}
		if (null != editDialog)
		{
			// The field is cleared before closing, so editDialogDelegate ignores this dialog's
			// callback.
			DialogBase dialog = editDialog;
			editDialog = null;
			dialog.Close(true, 0.0f, false);
		}
		isBranchAfterSave = true;
		onEditDialog(buttonIdx);
	}

	private void onEditDialog(int buttonIdx)
	{
		// Any button other than save, such as cancel (0), keeps editing and drops a pending
		// branch.
		if (EDIT_DIALOG_SAVE != buttonIdx)
		{
			isBranchAfterSave = false;
			return;
		}
		// Nothing changed, so the screen finishes without contacting the server.
		if (!isChanged)
		{
			finishEdit();
			return;
		}
		if (!checkCost())
		{
			if (isBranchAfterSave)
			{
				// 保存できない編成は捨てて移る
				setChanged(false);
				finishEdit();
				return;
			}
			// From the back button, an over-cost deck shows an error and stays in editing.
			sceneDialogBox("errMsgNeedDeckCost");
			return;
		}
		sendChangeDeck();
	}

	/// <summary> コストが上限内か </summary>
	private bool checkCost()
	{
		int cost = 0;
		foreach (DeckInfo temp in deckInfo)
		{
			if (null != temp && null != temp.info && null != temp.info.mstData)
			{
				cost += temp.info.mstData.cost;
			}
		}
		// A cost equal to MaxCost is allowed.
		return cost <= UserData.MaxCost;
	}

	/// <summary>
	/// 編成をサーバへ送ります.
	/// </summary>
	private void sendChangeDeck()
	{
		packet.InitPacket();
		// Sends deck_no, then deck1 to deck8 numbered from 1. For example, editDeck[0] is sent as
		// "deck1".
		packet.SetParam("deck_no", deckNo);
		for (int i = 0; i < editDeck.Length; i++)
		{
			packet.SetParam(string.Format("deck{0}", i + 1), editDeck[i]);
		}
		packet.post(UserData.apiDeck, false, false);
		sceneEnterServerAccess();
		// Input stays off until changeDeckDelegate gets the reply.
		AllUIEnabled(false);
		phase = Phase.SendDeck_e;
	}

	private void changeDeckDelegate(PacketBase.Result resultCode, string result_data)
	{
		// Leaves the server-access state on every result before branching.
		sceneExitServerAccess();
		switch (resultCode)
		{
		case PacketBase.Result.success_e:
			applyDeck();
			setChanged(false);
			finishEdit();
			break;
		default:
			// 続きはEndSubSceneNotifyで
			entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
	}

	/// <summary>
	/// 保存した編成をユーザーデータへ反映します.
	/// </summary>
	private void applyDeck()
	{
		UserData.DeckInfo[] list = UserData.DeckList;
		// deckNo counts from 1, so deck 2 updates list[1]. Out-of-range or missing entries are
		// skipped.
		if (null != list && 0 < deckNo && deckNo <= list.Length && null != list[deckNo - 1])
		{
			UserData.DeckInfo info = list[deckNo - 1];
			info.deck1 = editDeck[0];
			info.deck2 = editDeck[1];
			info.deck3 = editDeck[2];
			info.deck4 = editDeck[3];
			info.deck5 = editDeck[4];
			info.deck6 = editDeck[5];
			info.deck7 = editDeck[6];
			info.deck8 = editDeck[7];
		}
		if (deckNo == UserData.DeckNo)
		{
			// A copy is stored, so later edits to editDeck do not change the current deck in
			// UserData.
			UserData.SetCurrentDeck((ulong[])editDeck.Clone());
		}
		TeamTotalPower.UpdateTotalPower();
	}

	/// <summary>
	/// 編集を終えます: メインメニューからならその選択先へ、戻るなら前の画面へ.
	/// </summary>
	private void finishEdit()
	{
		// The flag is cleared before branching. Without a parent ModeQuest, the screen falls back
		// to a normal exit.
		if (isBranchAfterSave)
		{
			isBranchAfterSave = false;
			ModeQuest modeQuest = getParentScene<ModeQuest>();
			if (null != modeQuest)
			{
				modeQuest.ModeBranchFromDialog();
				return;
			}
		}
		toExit();
	}

	private void toExit()
	{
		// The Exit phase makes the title button and slot handlers ignore input from here on.
		phase = Phase.Exit_e;
		AllUIEnabled(false);
		menuExit(new SceneBase.EndResult((int)SceneBase.SceneEndCode.Back_e));
	}
	#endregion
}
