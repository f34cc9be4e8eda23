/*
 * Runs the monster sell screen: it shows a checkable monster list, lets the user pick up to ten
 * monsters, confirms the sale in a dialog, posts the chosen ids to the server and applies the
 * result to user data. Monsters in any deck or marked favorite are made unselectable each time the
 * list is rebuilt. The phase field gates every input handler and decides what UpdateScene does
 * each frame. A rare pick gets an extra confirmation dialog before the normal one. A long press
 * opens a detail subscene, and the left title button returns from it. A failed request goes to a
 * NetworkErrorHandler subscene, whose end code comes back through EndSubSceneNotify.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// モンスター売却
/// </summary>
public class MonsterSell : MonsterSubMenu
{
	private const string apiName = "SellMonster";
	/// <summary>
	/// Selection cap read by isSelectMax; once NumChecked reaches it, the list is told that no
	/// further items may be selected.
	/// </summary>
	private const int maxSelectItem = 10;
	/// <summary>
	/// Step of the sell flow: selection, confirm dialog, waiting for the server, detail view, and
	/// fade-out before switching to the "Boot" scene.
	/// </summary>
	public enum Phase
	{
		SelectMonster_e,
		Confirm_e ,
		WaitServerResponce_e,
		DispMonster_e,
		FadeOut_e,
	}
	private Phase phase;

	/// <summary>
	/// Detail subscene started by toMonsterDetail; toSelectMonster exits it and clears the
	/// reference.
	/// </summary>
	private MonsterDisplay dispMonster;

	/// <summary>
	/// Root of the monster_select UI from initMonsterSelectUI, shown or hidden by setSelectVisible
	/// and event-toggled by allUIEnabled.
	/// </summary>
	private GameObject selectHome;

	/// <summary>
	/// 売却リクエスト・レスポンス
	/// </summary>
	[System.Serializable]
	class SellMonster
	{
		public uint price;	// 売却金額
		public UserMonsterData.List monster;	// 残ったモンスター
	}
	/// <summary>
	/// Single packet component reused for every sale: InitPacket resets it per request, results go
	/// to sellDelegate, and on failure it is handed to the error subscene.
	/// </summary>
	private PacketBase packet = null;

	protected override void AwakeScene()
	{
		packet = gameObject.AddComponent<PacketBase>();
		// The result delegate is wired before any request can be posted.
		packet.DelegateResult = sellDelegate;

		createUI();
		// Must follow createUI, because it reads mlView.sort and sortButtonLabel, which createUI
		// assigns.
		initSortButton();
	}

	protected override void StartScene()
	{
		initTitleBar(MonsterTop.TitleSpriteName(MonsterTop.EditMode.Sell_e), titleButtonDelegate, true, true);
		// The sell button starts disabled and is enabled by UpdateScene only once something is
		// checked.
		ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);
		ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.sell_e);

		toSelectMonster();
	}
	protected override void UpdateScene()
	{
		switch (phase) {
			case Phase.SelectMonster_e:
				// Checked every frame so the sell button follows the selection count; with 0
				// checked it is disabled, with 1 or more it is enabled.
				ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, mlView.NumChecked>0);

				mlView.listItemUpdate();

				break;
			case Phase.FadeOut_e:
				if (sceneIsFadeEnd() == true)
				{
					sceneChange("Boot");
				}
				break;
		}
	}
	protected override void DestroyScene()
	{
		// ViewPrice is set on the MonsterFrame type and was turned on in createUI, so it is turned
		// off again on teardown.
		MonsterFrame.ViewPrice = false;
		cleanup();
	}
	/// <summary>
	/// サブシーン終了
	/// </summary>
	/// <param name="endScene"></param>
	/// <param name="result"></param>
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		System.Type endSceneType = endScene.GetType();

		int Code = result.EndCode;
		if (endSceneType == typeof(NetworkErrorHandler)) {
			// End code -1 leaves the menu; end code 2 restores the UI, refreshes the status and
			// list and returns to selection without sending the request again.
			if (Code == -1) {
				menuExit(new SceneBase.EndResult(0));
				allUIEnabled(true, false);
			} else if (Code == 2) {	// リトライ
				allUIEnabled(true, false);
				ModeQuestMenu.userStatus.Status = UserData.info;
				updateSellList();
				phase = Phase.SelectMonster_e;
			}
		}
	}

	/// <summary>
	/// モンスター選択画面で左ボタンクリック
	/// </summary>
	/// <returns>trueならUI表示状態を変化させる</returns>
	protected override bool clickLeftButtonInMonsterSelect()
	{
		if (phase != Phase.SelectMonster_e) {
			return false;
		}

		// UI操作フラグ
		allUIEnabled(true, false);
		// Unchecks every item and lets all items except deck and favorite monsters be selected
		// again.
		releaseSelectItem();
		SoundManager.PlaySE(SoundManager.SEID.cancel_e);

		return true;
	}
	/// <summary>
	/// モンスター選択中にリストをクリック
	/// </summary>
	/// <param name="instance"></param>
	/// <param name="item"></param>
	/// <returns>trueならUI表示状態を変化させる</returns>
	protected override bool clickInMonsterListView(UIMessage instance, ListViewItem item)
	{
		if (phase != Phase.SelectMonster_e) {
			return false;
		}

		checkAndDestroySortDialog();

		// Toggles the tapped item, then tells the list whether more picks are allowed; with 9
		// checked, checking a 10th makes isSelectMax true, so false is passed.
		MonsterListItem mlItem=item as MonsterListItem;
		// モンスター情報
		MonsterListItemInfo mlItemInfo = mlItem.ItemInfo;

		// 選択中に
		mlItemInfo.IsChecked=!mlItemInfo.IsChecked;

		mlView.SelectEnableWithIgnore( !isSelectMax(), getNonSelectList() );

		allUIEnabled(true, false);

		// Returns false so the caller leaves the UI display state as it is.
		return false;
	}
	/// <summary>
	/// モンスター選択中にリストをロングクリック
	/// </summary>
	/// <param name="instance"></param>
	/// <param name="item"></param>
	/// <returns>trueならUI表示状態を変化させる</returns>
	protected override bool longPressInMonsterListView(UIMessage instance, ListViewItem item)
	{
		MonsterListItem mlItem=item as MonsterListItem;
		MonsterListItemInfo mlItemInfo = mlItem.ItemInfo;
		UserMonsterData.Info minfo = mlItemInfo.Info;

		// Has no phase check; it opens the detail view for the pressed monster.
		toMonsterDetail(minfo);

		return true;
	}

	/// <summary>
	/// ソートダイアログを終了。
	/// </summary>
	/// <param name="sort">選択ソートタイプ。キャンセルの場合はkCanceledの値が入る</param>
	protected override void didFinishSortDialog( MonsterListView.SortType sort )
	{
		// UI is re-enabled whether a sort was chosen or the dialog was cancelled.
		allUIEnabled(true, false);
	}

	/// <summary>
	/// タイトルボタンデリゲート
	/// </summary>
	private bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
	{
		bool result = false;

		checkAndDestroySortDialog();

		switch (buttonSide) {
			case MenuTitleBar.Button.left_e:
				// In the detail view the left button returns to selection and keeps the checks; in
				// any other phase it exits the menu.
				if (phase == Phase.DispMonster_e) {
					// 詳細表示モード
					updateListKeepChecked();
					toSelectMonster();
					result = true;
				}
				else {
					menuExit(new SceneBase.EndResult(0));
				}
				break;
			case MenuTitleBar.Button.right_e:
				// 売却する
				if (phase == Phase.SelectMonster_e && mlView.NumChecked>0) {
					// Disabled before the dialog opens; UpdateScene does not re-enable it, because
					// the phase is no longer SelectMonster_e.
					ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);
					toSellConfirm();
					result = true;
				}
				break;
		}
		return result;
	}
	/// <summary>
	/// 通常売却確認ダイアログ
	/// </summary>
	private void sellDialogDelegate(DialogBoxBase instance, string key, int buttonIdx)
	{
		// The list hidden by toSellConfirm is shown again for both answers.
		mlView.IsVisible = true;

		switch (buttonIdx) {
			case 0:
				// 売却しない
				phase = Phase.SelectMonster_e;
				allUIEnabled(true, false);
				break;
			case 1:
				// 売却実行
				instance.IsPlaySE = false;
				SoundManager.PlaySE(SoundManager.SEID.decide_e);
				sellRequest();
				break;
		}
	}
	/// <summary>
	/// レア売却確認ダイアログ
	/// </summary>
	private void sellDialogRareConfirmDelegate(DialogBoxBase instance, string key, int buttonIdx)
	{
		switch (buttonIdx) {
			case 0:
				// 売却しない
				mlView.IsVisible = true;
				allUIEnabled(true, false);
				phase = Phase.SelectMonster_e;
				break;
			case 1:
				// レアに対する売却最終確認ダイアログ
				toSellConfirm(true);
				break;
		}
	}
	/// <summary>
	/// パケットデリゲート
	/// </summary>
	private void sellDelegate(PacketBase.Result resultCode, ServerAccess.Result result)
	{
		// The server access indicator is removed before either outcome is handled.
		sceneExitServerAccess();

		switch (resultCode) {
			case PacketBase.Result.success_e:
				allUIEnabled(true, false);

				// The response holds the sale price and the monsters that remain; these replace
				// the stored monster data, and the price is added to money, e.g. 1200 + 5000 held
				// = 6200.
				SellMonster data =  packet.Server.JsonDecode<SellMonster>(result.result_data);
				// ユーザーデータ上の該当モンスター削除
				UserMonsterData.SetMonsterData(data.monster, result.session_key);
				// ゴールド手持ち計算
				UserData.Money = data.price + UserData.info.money;
				// ユーザー情報に金額を反映
				ModeQuestMenu.userStatus.Status = UserData.info;

				updateSellList();
				phase = Phase.SelectMonster_e;
				break;
			default:
				// Any failure opens the error subscene; its end code returns through
				// EndSubSceneNotify.
				entrySubScene<NetworkErrorHandler>(packet);
				break;
		}
	}

	/// <summary>
	/// シーンオブジェクトを作成
	/// </summary>
	private void createUI()
	{
		// The event and quest flags are true only while the list is built; ViewPrice stays true
		// until DestroyScene.
		selectHome = initMonsterSelectUI();

		// UI作成
		MonsterFrame.EventEnabled = true;
		MonsterFrame.QuestEnabled = true;
		MonsterFrame.ViewPrice = true;
		createMonsterListView(MonsterListItem.ItemPrefabType.TypeB, true, true, false);
		MonsterFrame.EventEnabled = false;
		MonsterFrame.QuestEnabled = false;

		// Marks deck and favorite monsters as unselectable in the new list.
		updateSellList();
	}
	/// <summary>
	/// モンスター選択状態の切り替え
	/// </summary>
	/// <param name="sw"></param>
	private void setSelectVisible (bool sw) {
		// Unlike the base overload with two arguments, this version does not null-check selectHome
		// or mlView.
		VersionUtility.SetActive(selectHome, sw);
		enabledEvent(selectHome, sw);
		mlView.IsVisible = sw;
	}

	/// <summary>
	/// 売却要求
	/// </summary>
	private void sellRequest()
	{
		// Collects the checked ids and takes each item out of the list at once, so sold monsters
		// vanish before the server answers.
		string[] req = new string[mlView.NumChecked];
		MonsterListItemInfo[] mlInfo = mlView.GetCheckedMonster();
		int cnt=0;
		foreach(MonsterListItemInfo info in mlInfo) {
			req[cnt++] = info.Info.id.ToString();
			// MonsterList上から削除.この瞬間から売却待ち
			mlView.removeItemInfo(info);
		}

		// キャッシュ上の売却リスト削除時に
		if(cnt>0) {
			mlView.execSort();
			mlView.SelectEnableWithIgnore( !isSelectMax(), getNonSelectList() );
		}

		// パース
		string ids = string.Join("*", req);

		// 操作不能
		allUIEnabled(false, false);
		// 通信中表示
		sceneEnterServerAccess();

		packet.InitPacket();
		packet.SetParam("ids", ids);
		// 要求
		packet.post(apiName, false);

		// UpdateScene does nothing in this phase, so the controls stay disabled until sellDelegate
		// runs.
		phase = Phase.WaitServerResponce_e;
	}

	/// <summary>
	/// 売却モンスター選択へ遷移
	/// </summary>
	private void toSelectMonster ()
	{
		// 詳細表示終了
		if(dispMonster != null) {
			dispMonster.Exit();
			dispMonster=null;
		}

		// ボタン操作フラグON
		ModeQuestMenu.titleBar.SetButtonVisible(true, true);
		ModeQuestMenu.mainMenu.ButtonEnabled = true;
		ModeQuestMenu.userStatus.AvatarEnabled = true;

		// メニュー操作フラグON
		setSelectVisible(true);

		ModeQuestMenu.ticker.setMessage("selectMonster");

		// The left button is labelled with the "allRelease" text, matching
		// clickLeftButtonInMonsterSelect, which unchecks everything.
		selLeftButton.text=TxtLib.getStringWithEnumWithKey(TxtLib.Lib.MonsterMenuLib,"allRelease");

		// フェーズ変更
		phase = Phase.SelectMonster_e;
	}
	/// <summary>
	/// Sums the price by level and the tickets by arousal over the checked monsters; e.g. prices
	/// 300 and 500 with tickets 0 and 1 give 800 and 1. If any pick has rare of at least 3 and
	/// isSellDialog is false, the rare confirm dialog is shown; otherwise "MonsterSellArousal" is
	/// used when tickets are above 0 and "MonsterSell" when they are not.
	/// </summary>
	private void toSellConfirm (bool isSellDialog = false)
	{
		List<UserMonsterData.Info> sellMonsterInfos = new List<UserMonsterData.Info>();
		
		MonsterListItemInfo[] checkedMonsters = mlView.GetCheckedMonster();
		string dialogKey		= "MonsterSell";
		DialogBoxBase.OnFinish onFinish	= null;
		string key				= null;
		bool isRare				= false;
		int totalPrice			= 0;
		int totalTicket			= 0;
		
		foreach(var m in checkedMonsters)
		{
			var info = m.Info;
			var mst = info.mstData;
			if(mst.rare >= 3) {
				isRare = true;
			}
			totalPrice += mst.calcPrice(info.level);
			totalTicket += mst.calcPriceTicket(info.arousal);
			sellMonsterInfos.Add(m.Info);
		}

		if (isSellDialog || !isRare)
		{
			if(totalTicket>0) {
				dialogKey = "MonsterSellArousal";
			}
			else {
				dialogKey = "MonsterSell";
			}
			key				= null;
			onFinish		= sellDialogDelegate;
		}else{
			dialogKey		= "doYouSellMonsterConfirm";
			key				= "RareConfirm";
			onFinish		= sellDialogRareConfirmDelegate;
		}
		DialogBase db;
		// The ticket name and count are passed as extra dialog arguments only when some tickets
		// are earned.
		if(totalTicket>0) {
			string ticketName = GachaList.GetGachaTicketName(2);
			db = sceneDialogBox(dialogKey, onFinish, key
			                      , totalPrice.ToString()
				   				  , ticketName
			                      , totalTicket.ToString());
		}
		else {
			db = sceneDialogBox (dialogKey, onFinish, key
			                     , totalPrice.ToString ());
		}
		// If the dialog's extra object has a "grid" child, it gets an AdditionalMonsterSell
		// component, added if missing, holding the selected monsters.
		Transform grid = db.AdditionalObject.transform.Find("grid");
		if (grid)
		{
			var additionalMonsterSell = grid.GetComponent<AdditionalMonsterSell>();
			if(!additionalMonsterSell)
			{
				additionalMonsterSell = grid.gameObject.AddComponent<AdditionalMonsterSell>();
			}

			additionalMonsterSell.setMonster(sellMonsterInfos.ToArray());
		}
		
		// リスト非表示とリストが持つクリックを禁止するために
		mlView.IsVisible = false;
		
		// フェーズ変更
		phase = Phase.Confirm_e;
	}
	/// <summary>
	/// モンスター詳細画面へ遷移
	/// </summary>
	/// <param name="minfo"></param>
	private void toMonsterDetail(UserMonsterData.Info minfo)
	{
		// 戻すボタン操作フラグON
		ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, true);
		// In the detail view only the left button stays in use, as the way back.
		ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);

		// メニュー消滅
		setSelectVisible (false);

		// モンスター詳細起動
		dispMonster = entrySubScene<MonsterDisplay>(new MonsterDisplay.Param(minfo, true));
		dispMonster.FavoriteMode = true;

		// フェーズ変更
		phase = Phase.DispMonster_e;
	}

	/// <summary>
	/// 売却リストの再取得
	/// </summary>
	private void updateSellList()
	{
		// Pending flags are cleared, set for every deck member (disabled and marked as in a deck)
		// and for favorites (disabled), and only take effect at FixAllPending, so this order must
		// be kept.
		mlView.SetPendingClearAll ();
		// 保有数
		setMonsterNum (mlView.MonsterNum, (int)UserData.MaxMonster);

		// パーティ編成中かチェック
		int deckMaxNum=UserData.DeckMaxNum;
		for(int j=0;j<deckMaxNum;j++)
		{
			ulong[] decki = UserData.GetDeck(j);
			foreach(ulong mi in decki) {
				// Deck ids are cast to uint for lookup; ids with no list item are skipped.
				uint miv=(uint)mi;
				MonsterListItemInfo checkMonster = mlView.GetItemWithId(miv);
				if(checkMonster == null) {
					continue;
				}
				// 編成中を設定
				checkMonster.setPending_Enable(false);
				checkMonster.setPending_Deck(true);
			}
		}
		// お気に入りかチェック
		UserMonsterData.Info[] favoriteInfos = UserMonsterData.GetFavoriteMonster();
		foreach(UserMonsterData.Info favInfo in favoriteInfos)
		{
			MonsterListItemInfo checkMonster = mlView.GetItemWithId(favInfo.id);
			if(checkMonster == null) {
				continue;
			}
			// 選択不可を設定
			checkMonster.setPending_Enable(false);
		}
		mlView.FixAllPending();
	}

	/// <summary>
	/// Rebuilds the list after the detail view and checks again every previously checked
	/// non-favorite monster that is still present, then reapplies the cap; favorites are dropped,
	/// since updateSellList makes them unselectable.
	/// </summary>
	private void updateListKeepChecked () {
		// 売却リストの再取得
		MonsterListItemInfo[] checks = mlView.GetCheckedMonster();
		List <ulong> idList = new List <ulong>();
		foreach(MonsterListItemInfo check in checks)
		{
			// お気に入りは売却選択状態にしない
			if (check.Info.favorite == true) {
				continue;
			}
			idList.Add (check.Info.id);
		}

		mlView.UpdateList();
		updateSellList();

		MonsterListItemInfo setData = null;
		// 対象モンスター検索
		foreach (ulong id in idList) {
			setData = mlView.GetItemWithId (id);
			if (setData == null) {
				continue;
			}
			setData.IsChecked = true;
		}

		mlView.SelectEnableWithIgnore( !isSelectMax(), getNonSelectList() );
	}

	private bool isSelectMax() {
		return mlView.NumChecked >= maxSelectItem;
	}

	private void releaseSelectItem()
	{
		MonsterListItemInfo[] mlInfo = mlView.GetCheckedMonster();
		foreach(MonsterListItemInfo info in mlInfo)
		{
			// 選択フラグクリア
			info.IsChecked = false;
		}
		// Passes true because nothing is checked any more.
		mlView.SelectEnableWithIgnore( true, getNonSelectList() );
	}

	/// <summary>
	/// Every monster in every deck is added, and favorites are added only if not already present;
	/// e.g. deck {5,7} and favorites {7,9} give {5,7,9}.
	/// </summary>
	private ulong[] getNonSelectList() {
		uint i;
		// パーティに含まれるモンスター取得
		int max=UserData.DeckMaxNum;
		ulong[] deckMonster;

		// お気に入りモンスター取得
		UserMonsterData.Info[] favoriteMonster = UserMonsterData.GetFavoriteMonster();

		List<ulong> idList = new List <ulong>();
		for(i=0;i<max;i++)
		{
			// Unit毎にモンスター取得
			deckMonster = UserData.GetDeck((int)i);
			// パーティ編成中のモンスターを無効化リスト追加
			idList.AddRange(deckMonster);
		}

		for(i=0; i<favoriteMonster.Length; i++)
		{
			if ( idList.Contains( favoriteMonster[i].id ) == false ) {
				idList.Add( favoriteMonster[i].id );
			}
		}

		return idList.ToArray();
	}

	/// <summary>
	/// Each target is null-checked, and title buttons are touched only if visible. The right button
	/// is changed only when disabling, when force is set or in the detail view; when re-enabled
	/// during selection it is left to UpdateScene, which enables it only when something is checked.
	/// </summary>
	private void allUIEnabled (bool flg, bool force=false) {
		enabledEvent(selectHome, flg);
		if (mlView != null) {
			mlView.EventEnabled = flg;
		}
		if (ModeQuestMenu.mainMenu != null) {
			ModeQuestMenu.mainMenu.ButtonEnabled = flg;
		}
		if (ModeQuestMenu.userStatus != null) {
			ModeQuestMenu.userStatus.AvatarEnabled = flg;
		}
		if (ModeQuestMenu.titleBar == null) {
			return;
		}
		if (ModeQuestMenu.titleBar.IsButtonVisible (MenuTitleBar.Button.left_e)) {
			ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, flg);
		}
		if (ModeQuestMenu.titleBar.IsButtonVisible (MenuTitleBar.Button.right_e)) {
			if (flg == false || force == true || phase == Phase.DispMonster_e ) {
				ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, flg);
			}
		}
	}
}
