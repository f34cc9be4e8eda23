/*
 * Shows the deck that another user cleared a quest with. StartScene reads the deck entries passed
 * in the menu parameter, builds the formation and user panel from them, fixes a total power figure
 * and enters the deck selection phase. The clear user record must be assigned through
 * ClearUserInfo before StartScene runs, because createUI, the power calculation and
 * getUserHitPoint all read it. A tap on the formation opens the same monster view as a long press.
 * The title bar back button either leaves the screen or returns from that view.
 */
using UnityEngine;
 
public class ClearDeckView : MonsterEdit
{
	/// <summary>
	/// Deck entries taken from the menu parameter. This is null when no parameter or an option of
	/// another type was given; every formation slot then stays empty and the computed power is 0.
	/// </summary>
	ClearDeck.ClearDeckInfo[] deckList;

	private ClearUserData.Info clearUserInfo;
	public ClearUserData.Info ClearUserInfo
	{
		get{ return clearUserInfo; }
		set{ clearUserInfo = value; }
	}

	/// <summary>
	/// Power figure shown on the status panel. StartScene fixes it once, and toSelectDeck reapplies
	/// it each time the panel is refreshed.
	/// </summary>
	private int clearTotalPower = 0;

	override protected void AwakeScene()
	{
	}

	override protected void StartScene()
	{
		ModeQuestMenu.Param param = this.getIO<ModeQuestMenu.Param>();
		// The as cast gives null instead of throwing when option holds a different type.
		deckList = null == param ? null : param.option as ClearDeck.ClearDeckInfo[];

		createUI();

		initTitleBar("title_clear_user", titleButtonDelegate, true, false);

		//バトル前のデッキのステータス計算
		if ((null == clearUserInfo) || (clearUserInfo.totalPower <= 0))
		{
			// Falls back to computing power from the passed deck when there is no record, or when
			// the record's stored power is zero or negative.
			clearTotalPower = calcDeckTotalPower(0);
		}
		else
		{
			clearTotalPower = clearUserInfo.totalPower;
		}

		toSelectDeck();
		easeInUI();
	}


	override protected void UpdateScene()
	{
	}

	//titlebarを押した時の処理
	override protected bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
	{
		bool ret = false;
		// Only the left button is handled; any other side returns false so the caller can deal
		// with it.
		if (MenuTitleBar.Button.left_e == buttonSide)
		{
			switch (phase)
			{
			case Phase.SelectDeck_e:
				AllUIEnabled(true);
				menuExit(new SceneBase.EndResult((int)SceneBase.SceneEndCode.Back_e));
				ret = true;
				break;
			case Phase.DispMonster_e:
				// The monster view is closed and dropped before returning, so the next back press
				// takes the SelectDeck_e branch and leaves the scene.
				if (null != dispMonster)
				{
					dispMonster.Exit();
					dispMonster = null;
				}
				toSelectDeck();
				ret = true;
				break;
			}

		}
		return ret;
	}

	override protected void toSelectDeck()
	{
		setEditVisible(true);
		setSelectVisible(selectHome, false);
		setStatus();
		// Set after setStatus, so clearTotalPower stays the shown value whatever setStatus writes
		// to the panel.
		status.SetTotalPower(clearTotalPower);
		AllUIEnabled(true);
		ModeQuestMenu.ticker.setMessage("clearUser");
		phase = Phase.SelectDeck_e;
	}

	protected override uint getUserHitPoint()
	{
		if (clearUserInfo != null)
		{
			// Hit point base comes from the clear user's record; it is 0 until a record has been
			// assigned.
			return clearUserInfo.hpBase;
		}
		return 0;
	}

	override protected void setCost(int cost, int maxCost)
	{
		status.SetCost(cost);
	}

	/// <summary>
	/// Places each deck entry into an eight-element array by its 1-based slot, so slot 1 goes to
	/// index 0 and slot 8 to index 7. Null entries are skipped, and slot 0 or anything above 8 is
	/// logged and skipped. A later entry with the same slot overwrites the earlier one. The array
	/// and the record's hit point base (0 without a record) are passed to
	/// TeamTotalPower.CalcDeckTotalPower. Returns 0 when there is no deck list.
	/// </summary>
	protected int calcDeckTotalPower(int deckNo)
	{
		if( deckList == null )
		{
			return 0;
		}

		UserMonsterData.Info[] infos = new UserMonsterData.Info[8];

		int idx = 0;
		foreach( ClearDeck.ClearDeckInfo info in deckList )
		{
			if( info == null )
			{
				continue;
			}

			idx = info.slot - 1;
			if( idx < 0 || infos.Length <= idx)
			{
				Debug.LogError("out of range slot : {0}", info.slot);
				continue;
			}

			infos[idx] = info.monsterInfo;
		}

		return TeamTotalPower.CalcDeckTotalPower(infos, (null != clearUserInfo) ? clearUserInfo.hpBase : 0);
	}

	protected override void AllUIEnabled(bool sw)
	{
		ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, sw);
		ModeQuestMenu.mainMenu.ButtonEnabled = sw;
		ModeQuestMenu.userStatus.AvatarEnabled = sw;
		formationMesRoot.IsEnabled = sw;
	}

	protected override void createUI()
	{
		editHome = loadUI("clearDeck");
		Transform widget = editHome.transform;

		CreateFormationUI(widget);

		CreateLeaderSkillUI(widget);

		// クリアユーザー情報設定
		Transform userDataTrans = widget.Find("user_data");
		if (null != userDataTrans)
		{
			ClearUserListItem userDataItem = userDataTrans.gameObject.AddComponent<ClearUserListItem>();
			userDataItem.ClearUserInfo = clearUserInfo;
		}
	}
	/// <summary>
	/// Returns the monster in formation slot 0 whatever deckId is passed, or null when that slot is
	/// empty.
	/// </summary>
	protected override UserMonsterData.Info getUserMonsterInfo(ulong deckId = 0)
	{
		//0番目しかアクセスしないのでダミー情報を渡す。
		if ((deckInfo != null) && (deckInfo[0] != null))
		{
			return deckInfo[0].info;
		}
		return null;
	}

	protected override void CreateFormationUI(Transform root)
	{
		Transform tempTrans = root.Find("monster_formation");
		DeckInfo temp;

		tempTrans = tempTrans.Find("status");
		status = tempTrans.gameObject.AddComponent<EditStatus>();

		CreateStatusPanelUI(root);

		// Index i corresponds to deck slot i+1; the first entry whose slot matches is initialised
		// and used, and a slot without a match stays null.
		for (int i = 0, len = MonsterEdit._deckName.Length; i < len; ++i)
		{
			temp = new DeckInfo();
			tempTrans = root.Find("monster_formation/" + MonsterEdit._deckName[i]);

			temp.info = null;
			if( deckList != null )
			{
				foreach( ClearDeck.ClearDeckInfo info in deckList )
				{
					if( info.slot == (i+1) )
					{
						UserMonsterData.Info monsterInfo = info.monsterInfo;
						UserMonsterData.InitMonsterInfo(monsterInfo);
						temp.info = monsterInfo;
						break;
					}
				}
			}

			// The frame is created from the placeholder under the same parent. It takes the
			// placeholder's name and main flag, and the placeholder is destroyed once the frame
			// exists.
			temp.frame = SceneBase._guiMng.CreateMonsterFrame<MonsterFrame>(tempTrans.parent, tempTrans);

			temp.frame.gameObject.name = MonsterEdit._deckName[i];
			temp.frame.IsMain = MonsterEdit._mainTable[i];
			temp.frame.Info = temp.info;
			temp.frame.FrameViewMode = MonsterFrame.ViewMode.edit_e;
			temp.go = temp.frame.gameObject;

			deckInfo[i] = temp;

			// The equipment panel receives the same monster, or null, for each slot index.
			equipment.SetSlotMonster(i, temp.info);

			Destroy(tempTrans.gameObject);
		}


		formationGo = root.Find("monster_formation").gameObject;
		formationMesRoot = createButtonMessage<ImageButton>(formationGo);
		setEventHandler(formationGo, UIMessage.Event.OnClick, selectDeckClick);
		setEventHandler(formationGo, UIMessage.Event.OnLongPress, selectDeckLongPress);
	}

	protected override bool selectDeckClick(UIMessage instance, object obj)
	{
		// A tap is handled exactly like a long press.
		return selectDeckLongPress(instance, obj);
	}

	override public void easeOutUI()
	{
		base.easeOutUI();
		// Input is disabled after the base ease-out so buttons cannot be pressed while the UI
		// leaves.
		AllUIEnabled(false);
	}
}
