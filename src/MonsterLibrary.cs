/*
 * Runs the monster-list screen where the player toggles a monster's favorite flag or opens its
 * detail view. UpdateScene drives a phase machine: SelectStart_e restores the base list UI and
 * moves to SelectHome_e, where list items are updated every frame. Tapping an item opens a dialog
 * that can cancel, open MonsterDisplay as a sub-scene, or post a favorite toggle to the server.
 * The post callback stores the changed id and switches to FavoriteMonsterUpdate_e, so the next
 * frame writes the flag locally and redraws that item. allUIEnabled turns input off while a dialog
 * or request is pending and back on afterwards.
 */
using UnityEngine;
using System;

public class MonsterLibrary : MonsterSubMenu
{
	public enum Phase {
		SelectStart_e,
		SelectHome_e,
		DispMonster_e,
		WaitFavoriteMonster_e,
		FavoriteMonsterUpdate_e,
	}

	Phase		phase;
	GameObject	selectHome;

	MonsterDisplay dispMonster;

	/// <summary>
	/// Carry a favorite change from the request to the next UpdateScene: bUpdateFavorite is set
	/// before posting, and uUpdateNowId is filled by the server callback.
	/// </summary>
	uint uUpdateNowId = 0;
	bool bUpdateFavorite = false;

	/// <summary>
	/// Reused for every favorite request and handed to NetworkErrorHandler when a request fails.
	/// </summary>
	PacketBase packet = null;

	override protected void AwakeScene()
	{
		// The packet must exist before any tap can reach doRegisterFavoriteMonster.
		packet = this.gameObject.AddComponent<PacketBase>();
		createUI();
		initSortButton();
		// The first UpdateScene call sees SelectStart_e and runs toSelectBaseMonster, which sets
		// up the base UI and moves to SelectHome_e.
		phase = Phase.SelectStart_e;
	}

	override protected void StartScene() {
		initTitleBar(MonsterTop.TitleSpriteName(MonsterTop.EditMode.Library_e), new MenuTitleBar.OnClick(titleButtonDelegate), true);
		ModeQuestMenu.titleBar.SetButtonEnable(true, false);
		ModeQuestMenu.ticker.setMessage("monsterRoom");
	}

	protected override void UpdateScene()
	{
		// Only SelectHome_e refreshes list items each frame; the display and waiting phases do
		// nothing here and only keep the other branches from running.
		switch (phase) {
		case Phase.SelectStart_e:	toSelectBaseMonster();			break;
		case Phase.SelectHome_e:	mlView.listItemUpdate();		break;
		case Phase.DispMonster_e:									break;

		case Phase.WaitFavoriteMonster_e:
			break;

		case Phase.FavoriteMonsterUpdate_e:
			{
				// Writes the value chosen when the request was sent, not one read from the reply,
				// then redraws only that item and returns to the list phase.
				UserMonsterData.Info infoNow = UserMonsterData.GetMonster( uUpdateNowId );
				infoNow.favorite = bUpdateFavorite;

				MonsterListItemInfo tmpInfo = mlView.GetItemWithId( uUpdateNowId );
				tmpInfo.updateViewStatus();

				phase = Phase.SelectHome_e;
			}
			break;
		}
	}
	override protected void DestroyScene()
	{
		cleanup();
	}

	/// <summary>
	/// EndCode -1 re-enables input and returns to the list phase; 2 re-enables input and rebuilds
	/// the list without touching the phase; any other code changes nothing.
	/// </summary>
	override protected void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		switch (result.EndCode)
		{
		case -1:
			allUIEnabled(true);
			phase = Phase.SelectHome_e;
			break;

		case 2:
			allUIEnabled(true);
			mlView.UpdateList();
			break;
		}
	}


	private bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
	{
		bool ret = false;
		switch(buttonSide)
		{
		// The right button goes to decideClick, which always reports the click as unhandled.
		case MenuTitleBar.Button.left_e:	ret = backClick();		break;
		case MenuTitleBar.Button.right_e:	ret = decideClick();	break;
		}
		return ret;
	}

	/// <summary>
	/// Every branch returns true. In SelectHome_e it leaves the screen with EndResult(0). In
	/// DispMonster_e it refreshes the list and assignment marks before closing the detail
	/// sub-scene. Any other phase goes straight back to the base list.
	/// </summary>
	private bool backClick()
	{
		bool isBack = false;
		switch (phase)
		{
		case Phase.SelectHome_e:
			isBack = true;
			menuExit(new SceneBase.EndResult(0));
			break;

		case Phase.DispMonster_e:
			if (dispMonster != null)
			{
				mlView.UpdateList ();
				mlView.SetAssignMonsterMark ();
				dispMonster.Exit();
				dispMonster = null;
			}
			toSelectBaseMonster();
			isBack = true; 
			break;

		default:
			toSelectBaseMonster();
			isBack = true;
			break;
		}

		return isBack;
	}

	private bool decideClick()
	{
		return false;
	}

	protected override void didFinishSortDialog(MonsterListView.SortType sort)
	{
		allUIEnabled(true);
	}

	protected override bool clickInMonsterListView(UIMessage instance, ListViewItem item) {
		MonsterListItem tmpItem = item as MonsterListItem;
		MonsterListItemInfo tmpInfo = tmpItem.ItemInfo;
		UserMonsterData.Info minfo = tmpInfo.Info;

		checkAndDestroySortDialog ();

		// The dialog key depends on the current flag, so the same dialog serves both to register
		// and to cancel a favorite.
		if (minfo.favorite == false) {
			createMonsterDialog (tmpItem, "Okiniiri", new DialogBoxBase.OnFinish (monsterDialogDelegate));
		} else {
			createMonsterDialog (tmpItem, "OkiniiriCancel", new DialogBoxBase.OnFinish (monsterDialogDelegate));
		}

		return true;
	}

	protected override bool longPressInMonsterListView(UIMessage instance, ListViewItem item) {
		MonsterListItem tmpItem = item as MonsterListItem;
		MonsterListItemInfo tmpInfo = tmpItem.ItemInfo;
		UserMonsterData.Info minfo = tmpInfo.Info;
		checkAndDestroySortDialog ();
		// A long press skips the dialog and opens the detail view directly.
		toMonsterDetail (minfo);
		return true;
	}

	private void monsterDialogDelegate(DialogBoxBase instance, string key, int buttonIdx)
	{
		DialogBase db = instance as DialogBase;
		AdditionalMonster am = null;
		if (db) {
			am = db.GetAdditionalControl <AdditionalMonster>();
		}

		// Button 0 only re-enables input. Buttons 1 and 2 need the dialog to be a DialogBase
		// carrying an AdditionalMonster, because am is used without a null check.
		switch( buttonIdx )
		{
		// キャンセル
		case 0:
			allUIEnabled(true);
			break;
			
		// 詳細表示
		case 1:
			toMonsterDetail( am.Monster );
			break;

		// お気に入り登録
		case 2:
			doRegisterFavoriteMonster( am.Monster );
			break;
		}
	}



	/// <summary>
	/// UI作成
	/// </summary>
	private void createUI()
	{
		createMonsterListView(MonsterListItem.ItemPrefabType.TypeB, false, false, true, true);
		selectHome = initMonsterSelectUI();
		setSelectUIButtonVisible(selectHome, false, true);
		// Shows the owned monster count against the user's maximum.
		setMonsterNum( mlView.MonsterNum, (int)UserData.MaxMonster );

		// Marks monsters that are assigned elsewhere, so they can be told apart in the list.
		mlView.SetAssignMonsterMark ();
	}

	/// <summary>
	/// モンスター初期UIに戻す
	/// </summary>
	private void toSelectBaseMonster()
	{
		setSelectVisible(true);
		setSelectUIButtonVisible(selectHome, false, true);

		ModeQuestMenu.titleBar.SetButtonEnable(true, false);
		ModeQuestMenu.mainMenu.ButtonEnabled = true;
		ModeQuestMenu.userStatus.AvatarEnabled = true;
		phase = Phase.SelectHome_e;
	}

	/// <summary>
	/// 詳細表示
	/// </summary>
	private void toMonsterDetail(UserMonsterData.Info minfo)
	{
		// The two-argument overload hides only the selection UI, and mlView.IsVisible is left as
		// it is, unlike setSelectVisible(bool).
		setSelectVisible(selectHome, false);

		ModeQuestMenu.titleBar.SetButtonEnable(true, false);
		dispMonster = entrySubScene<MonsterDisplay>( new MonsterDisplay.Param(minfo, true, 0, null, 0, true, 0, false) );
		// Set right after the sub-scene is created, so MonsterDisplay opens in its favorite mode.
		dispMonster.FavoriteMode = true;
		phase = Phase.DispMonster_e;
	}

	/// <summary>
	/// 表示切り替え
	/// </summary>
	/// <param name="sw">true=ON, false=OFF</param>
	private void setSelectVisible(bool sw)
	{
		setSelectVisible(selectHome, sw);
		mlView.IsVisible = sw;
	}

	private void doRegisterFavoriteMonster( UserMonsterData.Info minfo )
	{
		Debug.Log ("モンスターのお気に入り登録 !!");

		// Requests the opposite of the current flag: a monster with favorite false gives
		// bUpdateFavorite true and posts status "1"; one already favorited posts "0".
		bUpdateFavorite = !minfo.favorite;

		allUIEnabled( false );
		// Paired with sceneExitServerAccess, which is the first step of the callback.
		sceneEnterServerAccess();

		packet.Delegate = new PacketBase.DelegateMethod( registerFavoriteMonsterPostDelegate );
		packet.InitPacket();
		packet.SetParam( "ids", minfo.id.ToString() );
		packet.SetParam( "status", ( bUpdateFavorite ) ? 1.ToString() : 0.ToString() );
		packet.post( UserMonsterData.apiNameRegisterFavoriteMonster );

		// Parks the phase machine until registerFavoriteMonsterPostDelegate moves it on.
		phase = Phase.WaitFavoriteMonster_e;			
	}

	private void registerFavoriteMonsterPostDelegate(PacketBase.Result resultCode, string result_data)
	{
		sceneExitServerAccess();

		switch( resultCode )
		{
		case PacketBase.Result.success_e:
			{
				allUIEnabled( true );

				// A reply that decodes to null is treated as an empty result and just returns to
				// the list phase.
				UserMonsterData.FavoriteMonster favoriteMonster = packet.Server.JsonDecode<UserMonsterData.FavoriteMonster>( result_data );
				if( favoriteMonster == null )
				{
					favoriteMonster = new UserMonsterData.FavoriteMonster();
				}

				// 受け取ったデータから今の進捗の変更
				if (favoriteMonster.changeList != null )
				{
					// changeNum, not the list's length, decides whether a change is applied, and
					// only the first id is used.
					if( favoriteMonster.changeNum > 0 )
					{
						uUpdateNowId = favoriteMonster.changeList[ 0 ];
						phase = Phase.FavoriteMonsterUpdate_e;
					}
					else
					{
						phase = Phase.SelectHome_e;
					}
				}
				else
				{	
					phase = Phase.SelectHome_e;
				}
			}
			break;
		default:
			// On failure input stays disabled and the phase stays WaitFavoriteMonster_e, and the
			// error handler gets the packet.
			this.entrySubScene <NetworkErrorHandler>(this.packet);
			break;
		}
	}	
		
	/// <summary>
	/// ボタンやアイテムのイベントのON/OFF
	/// </summary>
	/// <param name="flg"></param>
	private void allUIEnabled(bool flg)
	{
		// Each shared menu part is checked for null, and a title-bar button is enabled or disabled
		// only while it is visible.
		enabledEvent(selectHome, flg);

		if (ModeQuestMenu.mainMenu != null) { ModeQuestMenu.mainMenu.ButtonEnabled = flg; }
		if (ModeQuestMenu.titleBar != null)
		{
			if (ModeQuestMenu.titleBar.IsButtonVisible(MenuTitleBar.Button.left_e)) { ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, flg); }
			if (ModeQuestMenu.titleBar.IsButtonVisible(MenuTitleBar.Button.right_e)) { ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, flg); }
		}
		if (mlView != null) { mlView.EventEnabled = flg; }
		if (ModeQuestMenu.userStatus != null) { ModeQuestMenu.userStatus.AvatarEnabled = flg; }
	}
}
