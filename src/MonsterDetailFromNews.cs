/*
 * Shows one monster's detail page, opened with a SubParam that carries the monster id and the menu
 * it came from. StartScene checks the parameter and the monster's master data, then opens a
 * MonsterDisplay sub-scene. The title bar's back button closes that display and maps the parent
 * menu type to a ReturnMenu code for menuExit. From QuestTop with a non-empty stringParam1, it
 * exits with an Output that carries that string.
 */
using System;
using UnityEngine;

public class MonsterDetailFromNews : ModeQuestMenu
{
	protected override void
	AwakeScene() {}

	protected override void
	StartScene()
	{
		setTitleBar();
		// Exits to home if the parameter is missing, the option is not a SubParam, the id is zero,
		// or the monster is unknown.
		ModeQuestMenu.Param p = getIO<ModeQuestMenu.Param>();
		if (p == null)
		{
			menuExit(new SceneBase.EndResult((int)ReturnMenu.toHome_e));
			return;
		}
		subparam = p.option as SubParam;
		if (subparam == null || subparam.monsterId <= 0u)
		{
			menuExit(new SceneBase.EndResult((int)ReturnMenu.toHome_e));
			return;
		}
		uint monsterId = subparam.monsterId;
		MonsterData.Info monsterInfo = MonsterData.GetMonster(monsterId);
		if (monsterInfo == null)
		{
			menuExit(new SceneBase.EndResult((int)ReturnMenu.toHome_e));
			return;
		}
		
		// Builds a preview entry at the monster's level cap with maximum attack, defense and HP,
		// and skill level 1.
		dispMonster = entrySubScene<MonsterDisplay>(
			new MonsterDisplay.Param(
				new UserMonsterData.Info{ monsterId = monsterId,
					mstData = monsterInfo,
					level = monsterInfo.limitLv,
					skillIdLeader = monsterInfo.skillIdLeader,
					skillIdUse = monsterInfo.skillIdUse,
					skillLvUse = 1,
					attack = (uint)monsterInfo.atkMax,
					defense = (uint)monsterInfo.defMax,
					hp = (uint)monsterInfo.hpMax,
				}, true));
	}
	
	protected override void
	DestroyScene() {}

	protected override void
	UpdateScene() {}

	protected virtual void setTitleBar()
	{
		initTitleBar("title_monster", titleButtonDelegate, true, false);
		ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.left_e,
			MenuTitleBar.Kind.back_e);
	}
	
	protected virtual bool titleButtonDelegate(MenuTitleBar.Button buttonSide) {
		switch (buttonSide)
		{
			case MenuTitleBar.Button.left_e:
				ReturnParentMenu();
				break;
		}
		// Both title buttons are disabled after any press, including presses the switch ignores.
		ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, false);
		ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);
		return true;
	}
	
	private void ReturnParentMenu()
	{
		if(dispMonster != null)
		{
			dispMonster.Exit();
			dispMonster = null;
		}
		
		// A null parent, or a type not matched below, falls back to toHome_e.
		ReturnMenu returncode = ReturnMenu.toHome_e;
		if (subparam.parentMenu != null)
		{
			if (subparam.parentMenu == typeof(LoginBonus))
			{
				returncode = ReturnMenu.toLoginBonus_e;
			}
			else if (subparam.parentMenu == typeof(QuestTop))
			{
				// An empty stringParam1 means a normal quest; otherwise the flag is set and the
				// string is passed on to the special quest menu.
				if (string.IsNullOrEmpty(subparam.stringParam1))
				{
					returncode = ReturnMenu.toNormalQuest_e;
				}
				else
				{
					UserQuestData.QuestSelectAutoTransition = true;
					returncode = ReturnMenu.toSpecialQuest_e;
					menuExit(new Output((int)returncode, subparam.stringParam1));
					// The early return keeps the plain EndResult below from being sent as a second
					// exit.
					return;
				}
			}
			else if (subparam.parentMenu == typeof(MonsterTop))
			{
				returncode = ReturnMenu.toMonster_e;
			}
			else if (subparam.parentMenu == typeof(SummonGachaSelect_ScrollView))
			{
				returncode = ReturnMenu.toGacha_e;
			}
			else if (subparam.parentMenu == typeof(ShopTop))
			{
				returncode = ReturnMenu.toShop_e;
			}
			else if (subparam.parentMenu == typeof(FriendTop))
			{
				returncode = ReturnMenu.toFriend_e;
			}
			else if (subparam.parentMenu == typeof(SystemMenuNewInfo))
			{
				returncode = ReturnMenu.toSystemNews_e;
			}
			else if (subparam.parentMenu == typeof(SystemMenuTop))
			{
				returncode = ReturnMenu.toSystemAnnounce_e;
			}
		}
		menuExit(new SceneBase.EndResult((int)returncode));
	}
	
	private void setUIEnabled()
	{
		// The null checks skip whichever of these shared UI parts is absent.
		if (ModeQuestMenu.userStatus != null)
		{
			ModeQuestMenu.userStatus.AvatarEnabled = false;
		}
		if (ModeQuestMenu.mainMenu != null)
		{
			ModeQuestMenu.mainMenu.ButtonEnabled = true;
		}
	}

	// スクリーンパラメータ.
	public class SubParam
	{
		public uint monsterId;
		public Type parentMenu = null;
		public string stringParam1 = string.Empty;
		public string stringParam2 = string.Empty;
		
		public SubParam() {}
		public SubParam(string id, Type menu = null)
		{
			// uint.Parse throws on text that is not a non-negative number that fits in a uint; "0"
			// parses, but StartScene rejects it.
			monsterId = uint.Parse(id);
			parentMenu = menu;
		}
	}
	
	/// <summary>
	/// Values are cast to int as end-result codes, so their order sets the codes, with toHome_e as
	/// 0.
	/// </summary>
	public enum ReturnMenu
	{
		toHome_e, // ホーム
		toLoginBonus_e, // ログインボーナス
		toNormalQuest_e, // 通常クエスト
		toSpecialQuest_e, // 特殊クエスト
		toMonster_e, // 管理画面
		toGacha_e, // ガチャ
		toShop_e, // ショップ
		toFriend_e, // フレンド
		toSystemNews_e, // お知らせ
		toSystemAnnounce_e, // 運営からのお知らせ
	}
	
	public class Output : SceneBase.EndResult
	{
		public string stringParam1 = string.Empty;
		public string stringParam2 = string.Empty;
		
		public Output(int code, string param1 = "", string param2 = "") : base(code)
		{
			stringParam1 = param1;
			stringParam2 = param2;
		}
	}

	private MonsterDisplay dispMonster;
	private SubParam subparam;
}
