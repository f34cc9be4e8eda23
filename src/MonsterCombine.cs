/*
 * Runs the monster combine screen as a per-frame state machine: UpdateScene switches on phase, and
 * the to... methods move between the combine home, base selection, material selection, server
 * access, the show-time sequence and the result display. Chosen materials live in a five-slot
 * materialInfo array that mirrors the checked items of the monster list view. setMaterialSlot
 * rebuilds that array from the list, and calcMonsterCombine derives the coin cost, the gained
 * experience and a preview of the base after combining. Confirming goes through checkCombine's
 * dialog, then serverAccessProc posts CombineMonster and, when needed, SetTotalPower, waiting on
 * isServerAccess until each packet delegate runs. On success the base's data is overwritten in
 * place, the show-time sub scene plays, and createResult deletes the consumed materials before the
 * result display opens.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// モンスター合成
/// </summary>
public class MonsterCombine : MonsterSubMenu
{
	/// <summary>
	/// Angles in degrees about the Z axis, the form that ForceTutorialInfo's r argument turns into
	/// a rotation.
	/// </summary>
	private const float ARROW_ROT_UP = 90f;
	private const float ARROW_ROT_DOWN = 270f;
	private const float ARROW_ROT_LEFT = 180f;
	private const float ARROW_ROT_RIGHT = 0f;
	
	private const string SCENARIO_BASE_MONSTER_KEY = "TutorialCombine3";
	private const string SCENARIO_MATERIAL_MONSTER_KEY = "TutorialCombine4";
	
	// 合成時の合成ボタンが操作可能になるまでの待機カウント(フレーム数)
	private const int WAIT_TIME = 10;
	/// <summary>API名</summary>
	private const string apiName = "CombineMonster";
	/// <summary>合成ベースとして選択できるモンスターの数</summary>
	private const int maxSelectItem = 5;
	/// <summary>成功時、通常の成功時の番号</summary>
	private const string strSuccsess = "succsess";
	/// <summary>成功時、成功率が高い場合の番号</summary>
	private const string strGreatSuccsess = "great_succsess";
	/// <summary>成功時、成功率が非常に高い場合の番号</summary>
	private const string strSuperGreatSuccsess = "super_great_succsess";
	/// <summary>属性ボーナス</summary>
	private const float ATTRIBUTE_BONUS = 1.5f;
	/// <summary>経験値計算時のレベル係数</summary>
	private const float LEVEL_MAGNI = 200;
	/// <summary>経験値計算時のコスト係数</summary>
	private const float COST_MAGNI = 100;
	
	/// <summary>進行状況</summary>
	public enum Phase
	{
		SelectStart_e,			//!< 開始処理中
		SelectHome_Wait_e,		//!< 合成ホーム画面待機中
		SelectHome_e,			//!< 合成ホーム画面
		SelectBase_e,			//!< 合成ベースモンスター選択中
		SelectMaterial_e,		//!< 素材モンスター選択中
		Confirm_e,				//!< 合成確認中
		ServerAccess_e,			//!< サーバー通信中
		Execute_e,				//!< 合成
		Result_e,				//!< 合成結果画面
		DispMonster_e,			//!< モンスター表示
		DispCombineResult_e,	//!< 合成結果の表示

		/// <summary>
		/// No case in UpdateScene handles this phase.
		/// </summary>
		CheckApiError_e,

		FadeOut_e,				//!< フェードアウト
		/// <summary>
		/// UpdateScene waits for the fade here and then opens the ModeQuest scene on its home menu
		/// instead of returning to Boot.
		/// </summary>
		FadeOutTutorial_e,
	}
	
	/// <summary>サーバーアクセスの進行状況</summary>
	private enum ServerAccessStep{
		/// <summary>
		/// serverAccessProc walks these steps in order. The packet delegates set SetTotalPower_e,
		/// End_e or Error_e. Error_e has no case there, so nothing more is posted while it holds,
		/// and progress comes from the error sub scene through EndSubSceneNotify.
		/// </summary>
		CombineMonster_e,
		SetTotalPower_e,
		End_e,
		Error_e,
	}
	
	/// <summary>選択素材モンスターの取り扱い</summary>
	private enum MaterialSelectMode
	{
		/// <summary>
		/// In one_e a slot is filled through the monster dialog, one monster at a time. In batch_e
		/// list taps toggle checks directly, up to maxSelectItem.
		/// </summary>
		one_e = 0,
		batch_e,
	}
	
	private enum Tutorial
	{
		/// <summary>
		/// Stored in SystemData.Tutorial.combine by showTutorialDialog. -1 is written when the
		/// tutorial starts with fewer than maxSelectItem monsters, so a later visit can start it
		/// again.
		/// </summary>
		StepNoMonster = -1,
		Step0	=	0,
		Step1	=	1,
		Step2	=	2,
	}
	
	/// <summary>
	/// UpdateScene switches on this every frame. The to... methods, createShowTime and onFinish are
	/// the places that move it.
	/// </summary>
	private Phase phase = Phase.SelectStart_e;
	/// <summary>
	/// Written by createShowTime and toMonsterDetail. afterResultMonsterDisplay reads it to choose
	/// which screen to reopen.
	/// </summary>
	private Phase oldPhase = Phase.SelectStart_e;	// モンスター決定画面から戻る際に使用する
	
	// サーバー関連
	private PacketBase packet;
	private ServerAccessStep serverAccessStep = ServerAccessStep.CombineMonster_e;
	/// <summary>
	/// Set right after each post and cleared first thing in both packet delegates. While it is true
	/// serverAccessProc returns at once, so each step is posted only once.
	/// </summary>
	private bool isServerAccess = false;	// サーバーにアクセス中なら true
	
	#region メンバ変数
	
	/// <summary>
	/// Slots are built in createUI. setMaterialSlot fills them in the list's check order. An empty
	/// slot has itemInfo null.
	/// </summary>
	private MaterialInfo[] materialInfo = new MaterialInfo[maxSelectItem];
	
	/// <summary>合成画面</summary>
	private GameObject combineHome = null;
	/// <summary>モンスター選択画面</summary>
	private GameObject selectHome = null;
	
	/// <summary>
	/// windowBefore shows the current base, windowAfter the calcMonsterCombine preview, and
	/// windowCoinExp the coin cost and experience gain.
	/// </summary>
	private CombineInfo windowBefore;
	private CombineInfo windowAfter;
	private CombineCoinExp windowCoinExp;
	
	/// <summary>
	/// Switched only through the Mask1 and Mask2 properties, so that the widgets and their
	/// colliders change together.
	/// </summary>
	private GameObject mask1Object = null;
	private GameObject mask2Object = null;
	private bool mask1Flag = true;
	private bool mask2Flag = false;
	/// <summary>
	/// Snapshot of the slot contents taken when batch selection opens and again by
	/// updateListKeepChecked. backClick and the "confirm_destroy_select" dialog re-check these
	/// entries. The title bar's determine button empties it so that the current checks are kept.
	/// </summary>
	private MonsterListItemInfo[] materialInfoTmp = new MonsterListItemInfo[maxSelectItem];
	private UserMonsterData.Info selBaseTmp = null;		// レベル上限モンスターをベースにするか確認中のものを保持する
	
	/// <summary>素材モンスター選択モード</summary>
	private MaterialSelectMode matSelMode = MaterialSelectMode.one_e;
	/// <summary>メッセージ受信ルート</summary>
	private UIMessageRoot	messRoot = null;
	/// <summary>合成画面に戻るまでの待機フレーム数</summary>
	private int waitTime = 0;
	
	/// <summary>ベースモンスター</summary>
	private static ulong baseMonsterId = 0;
	/// <summary>
	/// List view entry for baseMonsterId, looked up again by every setBaseMonster call.
	/// checkCombine and toSelectMaterialMonster read its Info without a null check, so both are
	/// reached only with a base set.
	/// </summary>
	private MonsterListItemInfo	baseMonsterItemInfo = null;
	/// <summary>素材モンスター</summary>
	private MaterialInfo materialSlot = null;
	/// <summary>選択されたモンスターの数</summary>
	private int selectedNum = 0;
	
	/// <summary>
	/// Detail or result sub scene. UpdateScene polls its IsTap in the two display phases.
	/// </summary>
	private MonsterDisplay dispMonster = null;
	/// <summary>
	/// Equals the bAddEffect passed to toMonsterDetail. UpdateScene acts on display taps only while
	/// it is true.
	/// </summary>
	private bool isEndToTap = false;
	private MonsterCombineShowTime monsShowTime = null;
	
	/// <summary>合成を行うモンスターの情報</summary>
	private UserMonsterData.Info monsFrom = null;
	/// <summary>合成によって増減されたモンスターの情報</summary>
	private UserMonsterData.Info monsTo = null;
	
	/// <summary>
	/// Computed by calcMonsterCombine. checkCombine and the GetUserData return path in
	/// EndSubSceneNotify compare it with UserData.Money.
	/// </summary>
	private int needCoin = 0;
	/// <summary>
	/// Built by checkCombine from the checked list. callCombineMonster sends it and createShowTime
	/// passes it to the show-time scene.
	/// </summary>
	private UserMonsterData.Info[] materials;
	
	/// <summary>
	/// Taken in combineDelegate before the server values overwrite monsFrom. It goes to the display
	/// sub scene with the updated base and is cleared in afterResultMonsterDisplay.
	/// </summary>
	private MonsterDisplay.PreInfo preInfo;				// 処理中バックアップ用
	/// <summary>
	/// Non-null only from a successful combine reply until afterResultMonsterDisplay. While it is
	/// set, toMonsterDetail opens CombinedMonsterDisplay instead of MonsterDisplay.
	/// </summary>
	private CombineMonster serverResult = null;			// 処理中バックアップ用
	
	// シナリオ
	private ScenarioTextWindow scenarioWindow = null;
	/// <summary>
	/// Indexed with (int)DlgMessage, so entries and enum members must stay in the same order.
	/// Element 0 is the default key in checkCombine.
	/// </summary>
	private static string[] _dlgKey = { "doYouCompose", "doYouSellMonster", "doYouUseMonsterAsMaterial", "canNotUseMaterial", "doYouComposeArousal", "doYouComposeArousalLevelMax", "doYouComposeArousalNon", "doYouComposeArousalRare", "doYouComposeArousalReverseRare", "doYouComposeArousalLevelMaxRare", "doYouComposeArousalNonRare", "errComposeArousalMonsterCant", "errComposeArousalMonsterWrongRare", "errComposeArousalMonsterLevelMax" };
	public enum DlgMessage
	{
		confirm_e,
		need_coin_e,
		confirm_rare_e,
		can_not_use_material_e,
		arousal,
		arousal_compose_max,
		arousal_compose_non,
		arousal_rare,
		arousal_reverse_rare,
		arousal_compose_max_rare,
		arousal_compose_non_rare,
		arousal_compose_cant,
		arousal_compose_wrong_rare,
		arousal_compose_max_cant,
	}
	
	#endregion
	
	#region プロパティ
	
	// マスク
	private bool Mask1
	{
		get { return this.mask1Flag;}
		// Turns the widgets and every BoxCollider under mask1Object on or off together. With a
		// null object only the flag and the widget call run.
		set
		{
			this.mask1Flag = value;
			GUIManager.SetWidgetEnabled<UIWidget>(this.mask1Object, this.mask1Flag);
			if(this.mask1Object != null)
			{
				var colls = VersionUtility.GetComponentsInChildren<BoxCollider>(this.mask1Object);
				if(colls != null)
				{
					Array.ForEach(colls, coll => coll.enabled = this.mask1Flag);
				}
			}
		}
	}
	private bool Mask2
	{
		get { return this.mask2Flag;}
		// Same as Mask1, applied to mask2Object.
		set
		{
			this.mask2Flag = value;
			GUIManager.SetWidgetEnabled<UIWidget>(this.mask2Object, this.mask2Flag);
			if(this.mask2Object != null)
			{
				var colls = VersionUtility.GetComponentsInChildren<BoxCollider>(this.mask2Object);
				if(colls != null)
				{
					Array.ForEach(colls, coll => coll.enabled = this.mask2Flag);
				}
			}
		}
	}
	#endregion
	/// <summary>
	/// With no base, Mask1 is on and Mask2 off. With a base, Mask1 is off and Mask2 is on only
	/// while selectedNum is 0 or less. Example: a base and two materials gives both masks off.
	/// </summary>
	private void updateMask()
	{
		if(windowBefore.Info != null)
		{
			Mask1 = false;
			Mask2 = (0 >= selectedNum);
		}
		else
		{
			Mask1 = true;
			Mask2 = false;
		}
	}
	// =================================================================
	// 基本処理
	// =================================================================
	
	#region 基本処理
	
	/** コンストラクタ */
	public MonsterCombine()
	{
	}
	
	/**
	 * シーン初期化
	 */
	protected override void AwakeScene()
	{
		// パケットの設定
		packet = gameObject.AddComponent<PacketBase>();
		// Both callCombineMonster and callSetTotalPower reassign this delegate after each post, so
		// the reply goes to the handler for that step.
		packet.Delegate = combineDelegate;
		
		// UI
		createUI();
		//monsList
		createMonsterListView(MonsterListItem.ItemPrefabType.TypeB,true,true,false,true);
		// baseMonsterId is static, so reopening the scene restores the last base. An id of 0 gives
		// no base.
		setBaseMonster(UserMonsterData.GetMonster(baseMonsterId));
		
		initSortButton();
		
        // The first UpdateScene sees SelectStart_e and runs toSelectHome, which is also when the
        // start-of-tutorial check in showTutorialDialog fires.
        phase = Phase.SelectStart_e;
    }
	
	/**
	 * シーン開始
	 */
	protected override void StartScene()
	{
		// タイトル
        initTitleBar(MonsterTop.TitleSpriteName(MonsterTop.EditMode.Combine_e), titleButtonDelegate, true);
        ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.composition_e);
        // Zeroed for the fade-in. toSelectHome recalculates both readouts on the first update.
        windowCoinExp.Coin = 0;
        windowCoinExp.Exp = 0;
        
		// フェードイン
		easeInUI();
	}
	
	/**
	 * 更新
	 */
	protected override void UpdateScene()
	{
		switch(phase)
		{
		case Phase.SelectStart_e:
			toSelectHome();
			break;
		// toSelectHome sets waitTime to WAIT_TIME, so for 10 frames the phase is not SelectHome_e.
		// The title bar's right button runs checkCombine only in SelectHome_e, so this delay keeps
		// it inert right after the screen returns.
		case Phase.SelectHome_Wait_e:
			if(this.waitTime > 0)
			{
				this.waitTime--;
				if(this.waitTime <= 0)
				{
					this.phase = MonsterCombine.Phase.SelectHome_e;
				}
			}
			break;
		case Phase.SelectHome_e:
			// マスクアップデート
			updateMask();
			break;
		case Phase.SelectBase_e:		//!< 合成ベースモンスター選択中
		case Phase.SelectMaterial_e:	//!< 素材モンスター選択中
			// The list needs per-item updates only while it is on screen, which is in the two
			// selection phases.
			mlView.listItemUpdate();
			break;
		case Phase.Confirm_e:		//!< 合成確認中
			break;
		case Phase.ServerAccess_e:	//!< サーバー通信中
			serverAccessProc();
			break;
		case Phase.Execute_e:		//!< 合成
			// 演出中は何もやらない
			break;
		// createResult ends by calling toMonsterDetail, which moves phase to a display phase, so
		// this runs once per combine.
		case Phase.Result_e:		//!< 合成結果
			// モンスター単体表示へ
			createResult();
			break;
		case Phase.DispMonster_e:	//!< モンスター表示
			// A display opened without effects has isEndToTap false and is never closed by a tap
			// here. backClick ends it instead.
			if(!isEndToTap){
				break;
			}
			if(dispMonster == null){
				break;
			}
			if(!dispMonster.IsTap){
				break;
			}
			// 終了処理
			afterResultMonsterDisplay();
			break;
		case Phase.DispCombineResult_e:	// 合成結果の表示
			if(!isEndToTap){
				break;
			}
			if(dispMonster == null){
				break;
			}
			if(!dispMonster.IsTap){
				break;
			}
			
			// This phase is set only in the branch of toMonsterDetail that creates a
			// CombinedMonsterDisplay, so the cast matches. While IsEndResult is false a tap calls
			// DisplayResult. Once it is true the next tap ends the display.
			CombinedMonsterDisplay combineDisp = (CombinedMonsterDisplay)dispMonster;
			if(!combineDisp.IsEndResult){
				combineDisp.DisplayResult();
			}
			else{
				// 終了処理
				afterResultMonsterDisplay();
			}
			break;
		// Both fade phases wait for sceneIsFadeEnd before changing scene, so the change never cuts
		// a fade short.
		case Phase.FadeOut_e:
			if(sceneIsFadeEnd())
			{
				sceneChange("Boot", true);
			}
			break;
		case Phase.FadeOutTutorial_e:
			if(sceneIsFadeEnd())
			{
				var arg = new ModeQuest.SceneArgument();
				arg.awakeMenu = ModeQuest.MenuId.Home_e;
				sceneChange("ModeQuest", true, arg);
			}
			break;
		}
	}
	
	/**
	 * 終了処理
	 */
	protected override void DestroyScene()
	{
		// The scenario window's model is destroyed only when both the window and its model exist.
		// The reference is then dropped before the shared cleanup runs.
		if(scenarioWindow != null && scenarioWindow.Model != null)
		{
			// モデルワールドオブジェクトの破棄
			GameObject.Destroy(scenarioWindow.Model);
			scenarioWindow.Model = null;
			scenarioWindow = null;
		}
		
		cleanup();
	}
	
	/// <summary>
	/// モンスター選択画面の右ボタン押下
	/// </summary>
	/// <returns>他の処理を行わせないなら true</returns>
	protected override bool clickRightButtonInMonsterSelect()
	{
		return base.clickRightButtonInMonsterSelect();
	}
	
	/// <summary>
	/// モンスター選択画面に戻ります
	/// </summary>
	/// <param name="sort">ソート種別</param>
	protected override void didFinishSortDialog(MonsterListView.SortType sort)
	{
		// The selection view, left button, main menu and avatar are restored only when the title
		// bar exists.
		if(ModeQuestMenu.titleBar != null) {
			setSelectVisible(selectHome, true);
			ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, true);
			ModeQuestMenu.mainMenu.ButtonEnabled = true;
			ModeQuestMenu.userStatus.AvatarEnabled = true;
		}
		
		//ソートが終わったら覚醒可能表示を更新
		if (baseMonsterId > 0)
		{
			// Sorting can rebuild the list items, so the markers for materials that can raise the
			// base's arousal are set again.
			this.mlView.SetCanArousal(this.baseMonsterItemInfo.Info);
		}
	}
	
	/// <summary>
	/// モンスターリストへ戻るボタン押下
	/// </summary>
	/// <returns>他の処理を行わせないなら true</returns>
	protected override bool clickLeftButtonInMonsterSelect()
	{
		// Outside the two selection phases it returns false and the base class handling goes on.
		if (phase != Phase.SelectBase_e && phase != Phase.SelectMaterial_e) {
			return false;
		}
		
		SoundManager.PlaySE(SoundManager.SEID.cancel_e);
		if (phase == Phase.SelectBase_e) {
			// ベース選択画面なら、ベースを解除して戻る
			setBaseMonster(null);
		} else if (phase == Phase.SelectMaterial_e) {
			// 素材選択画面なら、選択を解除して戻る（１体ずつ）もしくは、選択していたものを戻す（全てから）
			if (matSelMode == MaterialSelectMode.one_e) {
				// In one_e the slot's monster is unchecked and the count drops by one only if the
				// slot held one. The slot is emptied and forgotten either way.
				if (materialSlot.itemInfo != null) {
					materialSlot.itemInfo.IsChecked = false;
					selectedNum--;
				}
				materialSlot.itemInfo = null;
				materialSlot = null;
			}
			else{
				// In batch mode every check is cleared but the list stays open. Returning false
				// leaves the screen in place.
				uncheckSelectedMonster();
				//選択キャンセルならモンスターを閉じない
				return false;
			}
		}
		// 合成ホーム画面へ戻る
		toSelectHome();
		return true;
	}
	
	/// <summary>
	/// モンスターリスト項目選択
	/// </summary>
	/// <returns>他の処理を行わせないなら true</returns>
	protected override bool clickInMonsterListView(UIMessage instance, ListViewItem item)
	{
		MonsterListItem	mItem = item as MonsterListItem;
		MonsterListItemInfo info = mItem.ItemInfo;
		if(info == null) {
			return false;
		}
		bool haveEvent = false;
		
		// Base selection and one-slot material selection open the monster dialog. A monster that
		// is already checked is ignored.
		if ((phase == Phase.SelectBase_e) || (matSelMode == MaterialSelectMode.one_e)) {
			//既に選択されている
			if(info.IsChecked == true)
			{
				// チェック済み
				return false;
			}
			createMonsterDialog(mItem, "Monster", monsterDialogDelegate);
			haveEvent = true;
		}
		else{
			// A new check is accepted only while fewer than maxSelectItem are checked, and
			// unchecking is always accepted. Example: with 5 checked, only a checked item can be
			// tapped, and that tap lowers selectedNum to 4.
			if(mlView.NumChecked < maxSelectItem || info.IsChecked == true){
				info.IsChecked = !info.IsChecked;
				selectedNum += (info.IsChecked == false) ? -1 : +1;
				// Selection is re-enabled for the list only while under 5 checks. Ids from
				// getNonSelectMaterialList stay excluded.
				mlView.SelectEnableWithIgnore((mlView.NumChecked < 5), getNonSelectMaterialList());
			}
		}
		return haveEvent;
	}
	
	/// <summary>
	/// モンスターリスト項目ロングクリック
	/// </summary>
	/// <returns>他の処理を行わせないなら true</returns>
	protected override bool longPressInMonsterListView(UIMessage instance, ListViewItem item)
	{
		MonsterListItem	mItem = item as MonsterListItem;
		MonsterListItemInfo info = mItem.ItemInfo;
		if(info == null) {
			return false;
		}
		UserMonsterData.Info monster = info.Info;
		
		// モンスター詳細画面へ移行
		toMonsterDetail(monster, false);
		// Opens the detail in any phase, without effects.
		return true;
	}
	
	#endregion
    
	
	// =================================================================
	// デリゲート
	// =================================================================
	
	#region デリゲート
	
	/**
	 * タイトルボタン
	 */
	private bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
	{
		bool haveEvent = false;
		
		// Any open sort dialog is closed before the button is handled.
		checkAndDestroySortDialog();
		switch(buttonSide)
		{
		case MenuTitleBar.Button.left_e:
			haveEvent = backClick();
			break;
		case MenuTitleBar.Button.right_e:
			// In SelectHome_e the right button starts the combine check. toSelectHome shows it
			// only when a base and at least one material are set.
			if (phase == Phase.SelectHome_e) {
				// 確定
				checkCombine();
				haveEvent = true;
			} else if (phase == Phase.SelectMaterial_e) {
				// 選択モンスター解除
				for (int i = 0; i < maxSelectItem; i++) {
					materialInfoTmp[i] = null;
				}
				setMaterialSlot();
				toSelectHome();
				haveEvent = true;
			}
			break;
		}
		
		return haveEvent;
	}
	
	/// <summary>ベースモンスター選択ボタンクリック</summary>
	private bool selectBaseSlotDelegateClick(UIMessage instance, object obj) {
		//ベースモンスターの選択
		toSelectBaseMonster();
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		return true;
	}
	
	/// <summary>ベースモンスター選択ボタンロングプレス</summary>
	private bool selectBaseSlotDelegateLongPress(UIMessage instance, object obj) {
		// A long press on the base icon opens the base's detail only when a base is set.
		UserMonsterData.Info info = windowBefore.Info;
		if (info == null) {
			return false;
		}
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		toMonsterDetail(info, false);
		return true;
	}
	
	/// <summary>素材モンスター選択ボタンクリック</summary>
	private bool selectMaterialSlotDelegateClick(UIMessage instance, object obj) {
		// 素材情報保持
		materialSlot = null;
		// The pressed object is compared with each slot's frame object. With no match, nothing
		// opens.
		foreach(MaterialInfo item in materialInfo){
			if(((Component)instance).gameObject == item.go){
				materialSlot = item;
				break;
			}
		}
		if(materialSlot == null){
			return false;
		}
		
		// 素材モンスター選択画面に遷移
		matSelMode = MaterialSelectMode.one_e;
		// The chosen slot stays in materialSlot. monsterDialogDelegate fills it and
		// clickLeftButtonInMonsterSelect empties it.
		toSelectMaterialMonster();
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		return true;
	}
	
	/// <summary>素材モンスター選択ボタンロングプレス</summary>
	private bool selectMaterialSlotDelegateLongPress(UIMessage instance, object obj) {
		bool result = false;
		
		// Uses the slot currently held in materialSlot and opens the detail only when that slot
		// holds a monster.
		if (materialSlot != null && materialSlot.itemInfo != null) {
			UserMonsterData.Info info = materialSlot.itemInfo.Info;
			if (info != null) {
				// モンスター詳細画面へ移行
				toMonsterDetail(info, false);
				SoundManager.PlaySE(SoundManager.SEID.ok_e);
				result = true;
			}
		}
		return result;
	}
	
	/// <summary>一括選択ボタンクリック</summary>
	private bool selectBatchButtonDelegateClick(UIMessage instance, object obj)
	{
		// 素材モンスター選択画面に遷移
		matSelMode = MaterialSelectMode.batch_e;
		// The current slot contents are copied to materialInfoTmp so that backing out of batch
		// selection can restore them.
		materialSlot = null;
		for (int i = 0; i < maxSelectItem; i++) {
			materialInfoTmp[i] = materialInfo[i].itemInfo;
		}
		toSelectMaterialMonster();
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		return true;
	}
	
	/// <summary>一括選択ボタンロングプレス</summary>
	private bool selectBatchButtonDelegateLongPress(UIMessage instance, object obj)
	{
		bool result = false;
		
		// 素材情報保持
		materialSlot = null;
		// The slot whose frame object is the pressed one is looked up, and the detail opens only
		// if that slot holds a monster.
		foreach(MaterialInfo item in materialInfo){
			if(((Component)instance).gameObject == item.go){
				materialSlot = item;
				break;
			}
		}
		
		if (materialSlot != null && materialSlot != null && materialSlot.itemInfo != null) {
			UserMonsterData.Info info = materialSlot.itemInfo.Info;
			if (info != null) {
				// モンスター詳細画面へ移行
				toMonsterDetail(info, false);
				SoundManager.PlaySE(SoundManager.SEID.ok_e);
				result = true;
			}
		}
		return result;
	}
	
	/// <summary>
	/// 確認ダイアログデリゲート
	/// </summary>
	private void dlgDelegate(DialogBoxBase instance, string key, int buttonIdx) {
		// The keys are the btnKey strings passed to sceneDialogBox. In every case button 1 accepts
		// and any other button declines.
		switch (key) {
		case "confirm":
		case "confirm_arousal":
			if (buttonIdx == 1) {
				// The dialog's own sound is suppressed so that only the decide sound plays when
				// the combine starts.
				instance.IsPlaySE = false;
				SoundManager.PlaySE(SoundManager.SEID.decide_e);
				serverAccess();
			} else {
				toSelectHome();
			}
			break;
		case "err_arousal":
			toSelectHome();
			break;
		case "need_coin":
			if (buttonIdx == 1) {
				// Accepting the coin shortage dialog leaves the menu with end code -1.
				menuExit(new SceneBase.EndResult(-1));
			} else {
				toSelectHome();
			}
			break;
		case "confirm_rare":
			if (buttonIdx == 1) {
				serverAccess();
			} else {
				toSelectHome();
			}
			break;
		case "confirm_level_limit":
			if (buttonIdx == 1) {
				// The base held while the level limit dialog was open is applied. Declining keeps
				// the list open and only re-enables its events.
				setBaseMonster(this.selBaseTmp);
				this.selBaseTmp = null;
				toSelectHome();
			} else {
				monsterSelectEventEnable();
			}
			break;
		case "confirm_destroy_select":
			if (buttonIdx == 1) {
				// Same restore as backClick in material selection: clear every check, then
				// re-check the snapshot and count each restored item.
				uncheckSelectedMonster();
				for (int i = 0; i < maxSelectItem; i++) {
					if (materialInfoTmp[i] != null) {
						materialInfoTmp[i].IsChecked = true;
						selectedNum++;
					}
					materialInfoTmp[i] = null;
				}
				mlView.SelectEnableWithIgnore((mlView.NumChecked < 5), getNonSelectMaterialList());
				toSelectHome();
			} else {
				monsterSelectEventEnable();
			}
			break;
		}
	}
	
	/// <summary>
	/// モンスターダイアログデリゲート
	/// </summary>
	private void monsterDialogDelegate(DialogBoxBase instance, string key, int buttonIdx) {
		DialogBase	dialog = instance as DialogBase;
		AdditionalMonster ad = null;
		if (dialog) {
			// The AdditionalMonster control carries both the monster data and its list entry.
			ad = dialog.GetAdditionalControl<AdditionalMonster>();
		}
		UserMonsterData.Info info = ad.Monster;
		MonsterListItemInfo listInfo = ad.ItemInfo;
		switch (buttonIdx) {
		case 0:
			//やめる
			// モンスター表示を戻す
			setSelectVisible(selectHome, true);
			ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, true);
			ModeQuestMenu.mainMenu.ButtonEnabled = true;
			ModeQuestMenu.userStatus.AvatarEnabled = true;
			break;
		// Button 1 opens the monster's detail. Button 0 only brings the selection view back.
		case 1:	// 詳細へ
			if (ad) {
				toMonsterDetail(ad.Monster, false);
			}
			break;
		case 2:
			// この子にする
			switch (phase) {
			case Phase.SelectBase_e:
				// A base below its level limit is taken at once. At or above the limit, selBaseTmp
				// holds it until the dialog answers. Example: limitLv 50 and level 50 ask first.
				if (info.level < info.mstData.limitLv) {
					setBaseMonster(info);
					toSelectHome();
					break;
				}
				else{
					selBaseTmp = info;
					sceneDialogBox("doYouSelectLevelMaxMonster", dlgDelegate, "confirm_level_limit");
				}
				break;
			case Phase.SelectMaterial_e:
				// A slot that already holds a monster has it unchecked first, so replacing one
				// does not leave two checks for one slot.
				if (materialSlot.itemInfo != null) {
					materialSlot.itemInfo.IsChecked = false;
					materialSlot.itemInfo = null;
				}
				listInfo.IsChecked = true;
				materialSlot.itemInfo = listInfo;
				// The count is taken again from the slots instead of being incremented. Example:
				// two filled slots with one replaced still gives 2.
				selectedNum = 0;
				for (int i = 0; i < maxSelectItem; i++) {
					if (materialInfo[i].itemInfo != null) {
						selectedNum++;
					}
				}
				// Unlike batch mode, every item except the excluded ids is re-enabled here.
				mlView.SelectEnableWithIgnore((true), getNonSelectMaterialList());
				
				toSelectHome();
				break;
			}
			break;
		}
	}
	
	private void combineDelegate(PacketBase.Result resultCode, string result_data)
	{
		// Cleared before anything else, so serverAccessProc can run the next step even when
		// decoding fails.
		isServerAccess = false;
		switch(resultCode)
		{
		case PacketBase.Result.success_e: // 成功通知
			// データの置き換え
			try{
				// The reply's money replaces UserData.Money, and the status panel is refreshed
				// from UserData.info.
				serverResult = packet.Server.JsonDecode<CombineMonster>(result_data);
				UserData.Money = serverResult.money;
				ModeQuestMenu.userStatus.Status = UserData.info;
				
				// 選択エラーの除去
				this.mlView.ClearEnable();
				
				// 処理前のデータをバックアップ
				preInfo = new MonsterDisplay.PreInfo(this.monsFrom);
				// データ更新
				monsFrom.level = serverResult.monsterDataLevel;
				monsFrom.exp = serverResult.monsterDataExp;
				monsFrom.skillLvUse = serverResult.monsterDataSkillLvUse;
				monsFrom.arousal += serverResult.diffArousal;	// 差分で加算する
                UserMonsterData.InitMonsterInfo(monsFrom);	// コスト無効とスキルの強化値変更があるので再計算
				
				// 使用するサーバーアクセスへの遷移
				serverAccessStep = ServerAccessStep.SetTotalPower_e;
			}
			catch(System.Exception excep) {
				// Any exception while decoding or applying the reply is logged, pauses the editor
				// through Debug.Break, and leaves the menu with the retry-user end code.
				Debug.LogError(excep);
				Debug.Break();
				menuExit(new SceneBase.EndResult(MonsterTop.EndResult_RetryGetUser));
			}
			
			break;
		case PacketBase.Result.need_money_e: // お金が無い
			// On a money shortage the user data is fetched again. EndSubSceneNotify then either
			// shows the coin dialog or retries the post.
			GetUserData.Param param = new GetUserData.Param();
			param.AddRequest(GetUserData.Request.UserData_e);
			this.entrySubScene<GetUserData>(param);	// GetUserDataは渡したパラメータを使って次の画面のシーンの初期化を行う
			serverAccessStep = ServerAccessStep.Error_e;
			break;
		default:
			this.entrySubScene<NetworkErrorHandler>(packet);
			serverAccessStep = ServerAccessStep.Error_e;
			break;
		}
	}
	
	/// <summary>
	/// Handles the SetTotalPower reply. Success lets serverAccessProc start the show time, and any
	/// other result goes to the network error handler.
	/// </summary>
	private void setTotalPowerDelegate(PacketBase.Result resultCode, string result_data)
	{
		isServerAccess = false;
		if(resultCode == PacketBase.Result.success_e) {
			// 成功したら演出へ進む
			serverAccessStep = ServerAccessStep.End_e;
		}
		else{
			this.entrySubScene<NetworkErrorHandler>(packet);
			serverAccessStep = ServerAccessStep.Error_e;
		}
	}
	
	#endregion デリゲート
	
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		System.Type type = endScene.GetType();
		int endCode = result.EndCode;
		// Cancel or return from the network error handler leaves the menu with code 0.
		if(type == typeof(NetworkErrorHandler)) {
			if(endCode == (int)NetworkErrorHandler.EndCode.Cancel_e
				|| endCode == (int)NetworkErrorHandler.EndCode.Return_e
			) {
				menuExit(new SceneBase.EndResult(0));
			}
			else if(endCode == (int)NetworkErrorHandler.EndCode.Refreshed_e) {
				// データの初期化
				ModeQuestMenu.userStatus.Status = UserData.info;
				// After a refresh the base is cleared, the slot monsters are taken out of the user
				// data and the list, and home events are re-enabled, since serverAccess turned
				// them off.
				setBaseMonster(null);
				removeMaterialMonster();
				if(mlView != null) {
					mlView.UpdateList();
				}
				
				// 立て直す
				ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, true);
                combineHomeEventEnable(true);
				toSelectHome();
			}
		}
		else if(type == typeof(GetUserData)){
			// GetUserDataは渡したパラメータを使って次の画面のシーンの初期化を行う
			ModeQuestMenu.userStatus.Status = UserData.info;
			// With money still below needCoin the coin dialog opens. Otherwise the last packet is
			// posted again, and its reply goes to whichever delegate was set last.
			if((long)UserData.Money < needCoin) {
				sceneDialogBox(_dlgKey[(int)DlgMessage.need_coin_e], dlgDelegate, "need_coin", string.Empty);
				
			}else{
				// 単純なエラー時はパケットのやり直し
				this.packet.retry();
			}
		}
	}
	
	#region チュートリアル関連処理
	
	/// <summary>
	/// シナリオ用ダイアログボックス表示
	/// </summary>
	/// <param name="dialogKey">ダイアログの種類</param>
	private void sceneDialogBoxTutorial(string dialogKey)
	{
		// tutorialDelegate has an empty body, so the tutorial dialog only closes when answered.
		sceneDialogBox(dialogKey, tutorialDelegate);
	}
	
	/// <summary>
	/// シナリオ用ダイアログボタン押下
	/// </summary>
	/// <param name="key">決定されたカテゴリ</param>
	/// <param name="idx">ボタンインデックス</param>
	private void tutorialDelegate(DialogBoxBase instance, string key, int idx)
	{
	}
	
	#endregion チュートリアル関連処理
	
	/// <summary>
	/// キャンセル
	/// </summary>
	/// <returns>処理を行っていれば true</returns>
	private bool backClick()
	{
		bool ret = false;
		
		switch(phase)
		{
		// During server access nothing happens and false is returned.
		case Phase.ServerAccess_e:	// サーバー通信中
			// なにもできない
			break;
		case Phase.SelectHome_e:
			// 終了処理（シーン終了）
			menuExit(new SceneBase.EndResult(0));
			ret = true;
			break;
		case Phase.SelectBase_e:
			toSelectHome();
			ret = true;
			break;
		// Backing out of material selection clears every check and then re-checks the entries in
		// materialInfoTmp, counting each one, before returning home.
		case Phase.SelectMaterial_e:
			uncheckSelectedMonster();
			for (int i = 0; i < maxSelectItem; i++) {
				if (materialInfoTmp[i] != null) {
					materialInfoTmp[i].IsChecked = true;
					selectedNum++;
				}
				materialInfoTmp[i] = null;
			}
			mlView.SelectEnableWithIgnore((mlView.NumChecked < 5), getNonSelectMaterialList());
			toSelectHome();
			ret = true;
			break;
		// Both display phases are ended the same way, by afterResultMonsterDisplay.
		case Phase.DispMonster_e:
		case Phase.DispCombineResult_e:
			afterResultMonsterDisplay();
			ret = true;
			break;
		}
		return (ret);
	}
	
	// =================================================================
	// UI
	// =================================================================
	
	#region UI
	
	/**
	 * UI生成
	 */
	private void createUI() {
		// ローカルイベントの有効化
		MonsterFrame.EventEnabled = true;
		// These static frame flags are raised only while the frames below are created and are
		// lowered at the end of this method.
		MonsterFrame.QuestEnabled = true;
		
		// モンスター選択画面の初期化
		// 自動でソートされてリスト更新される
		selectHome = initMonsterSelectUI();
		
		// 合成ホーム画面UI取得
		combineHome = loadUI("monster_gousei_main");
		GameObject	obj;
		Transform	wk;
		Transform	home = combineHome.transform;
		
		// Z of 10 places the combine home in depth. X and Y stay at 0.
		home.localPosition = new Vector3(
			0f,
			0f,
			10f
		);
		
		// 各UIの処理
		windowBefore  = home.Find("WindowBefore").gameObject.AddComponent<CombineInfo>();
		windowAfter   = home.Find("WindowAfter").gameObject.AddComponent<CombineInfo>();
		windowCoinExp = home.Find("WindowCoinExp").gameObject.AddComponent<CombineCoinExp>();
		
		mask1Object   = home.Find("Mask1").gameObject;
		mask2Object   = home.Find("Mask2").gameObject;
		
		// コンポーネント取得
		messRoot = gameObject.AddComponent<UIMessageRoot>();
		// メッセージ受信初期化
		messRoot.CallInitialize();
		
		// 全選択ボタン
		obj = home.Find("button_allselect").gameObject;
		// The all-select button and the material window, bound below, both open batch selection.
		UIMessageManager.BindButtonMessage<ImageButton>(messRoot, obj, selectBatchButtonDelegateClick);
		
		// ベースモンスター表示
		windowBefore.ActiveButton = true;
		windowAfter.ActiveButton  = false;
		GUIManager.SetWidgetEnabled<UIWidget>(home.Find("ErrorLevel").gameObject, false);
		GUIManager.SetWidgetEnabled<UIWidget>(home.Find("ErrorMaterial").gameObject, false);
		
		// No base is set yet, so the base area starts unmasked and the material area masked.
		Mask1 = true;
		Mask2 = false;
		
		// The base icon takes both click and long press. The change button takes click only.
		UIMessageManager.BindButtonMessage<ImageButton>(
			messRoot,
			windowBefore.GetMonsterIconGO(),
			selectBaseSlotDelegateClick,
			selectBaseSlotDelegateLongPress
		);
		UIMessageManager.BindButtonMessage<ImageButton>(messRoot, windowBefore.GetChangeButtonGO(), selectBaseSlotDelegateClick);
		
		// 素材モンスター表示
		obj = home.Find("WindowMaterial").gameObject;
		home = obj.transform;
		wk = null;
		// Slot children are found by two-digit names from i + 1. Example: i = 0 looks up
		// "monster01" and i = 4 looks up "monster05".
		for (int i = 0; i < maxSelectItem; i++) {
			MaterialInfo info = new MaterialInfo();
			wk = home.Find(string.Format("monster{0:00}", i + 1));
			// The frame is created under the placeholder's parent at the placeholder, and its
			// object becomes the slot's match target for clicks.
			info.frame = SceneBase._guiMng.CreateMonsterFrame<MonsterFrame>(wk.parent, wk);
			info.go = info.frame.gameObject;
			info.itemInfo = null;
			materialInfo[i] = info;
		}
		UIMessageManager.BindButtonMessage<ImageButton>(messRoot, obj, selectBatchButtonDelegateClick, selectBatchButtonDelegateLongPress);
		setMaterialIcon();
		
		// ローカルイベントの無効化
		MonsterFrame.EventEnabled = false;
		MonsterFrame.QuestEnabled = false;
		
		//マルチモニタ対応するため
		setMultiAspect();
	}
	
	/**
	 * 演出シーンの表示
	 */
	protected void createShowTime() {
		// 合成決定ボタンを無効
		ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);
		// The right button is disabled and both home and list are hidden while the show-time sub
		// scene plays with the updated base and the materials.
		SoundManager.PlaySE(SoundManager.SEID.decide_e);
		monsShowTime = this.entrySubScene<MonsterCombineShowTime>(new MonsterCombineShowTime.Param(
			this.monsFrom, this.materials,
			new MonsterCombineShowTime.OnInitScean(this.onInitScean)
		));
		monsShowTime.SetFinishDelegate(onFinish);
		monsShowTime.SetZoomModelInfo(2f, 4f);
		setHomeVisible(false);
		setSelectVisible(selectHome, false);
		
		oldPhase = phase;		// 保存
		phase = Phase.Execute_e;
	}
	/** シーン初期化コールバック */
	public void onInitScean() {
		// UI処理
		setCommonViewVisible(false);
	}
	/** 終了コールバック */
	public void onFinish() {
		// onFinish restores the common view, destroys the show-time object and hands over to
		// Result_e, where createResult runs.
		setCommonViewVisible(true);
		Destroy(monsShowTime.gameObject);
		this.phase = Phase.Result_e;	// 合成結果へ
	}
	
	private void createResult() {
		// setBaseMonster refills the slots from the list's checks, so removeMaterialMonster can
		// then delete exactly the consumed monsters from the user data and the list.
		setBaseMonster(monsFrom);
		
		UserMonsterData.InitMonsterInfo(monsFrom);
		// 素材モンスターの削除
		removeMaterialMonster();
		// チェックを解除していないけど、表示上の状態にしておく
		baseMonsterItemInfo.updateViewStatus();
		
		// 右ボタンは非表示、左ボタンは無効化
		ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);
		// The right button is hidden and the left disabled so that only a tap on the result
		// display can end it.
		ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, false);
		
		// serverResult is still set here, so this opens the combined result display with effects.
		toMonsterDetail(monsFrom, true);
		
		// ホワイトインしてくる
		setWhiteFadeIn(0.5f);
		
		// SE 作成成功
		SoundManager.PlayJingle(SoundManager.JingleID.result_combine_e);
		
		// 素材情報のクリア
		foreach(MaterialInfo item in materialInfo){
			item.itemInfo = null;
		}
	}
	
	private void afterResultMonsterDisplay() {
		// リフレッシュ
		if(dispMonster != null){
			// The list is rebuilt while keeping checks before the display exits, so consumed
			// monsters vanish and the remaining checks survive.
			this.updateListKeepChecked();
			dispMonster.Exit();
			dispMonster = null;
		}
		
		preInfo = null;
		serverResult = null;
		
		// After a combine, oldPhase is Result_e, because createResult's toMonsterDetail stored it,
		// so the default path returns home. A detail opened from a selection screen returns to
		// that screen.
		switch(this.oldPhase)
		{
		case Phase.SelectBase_e:	//先にベースを変更する画面にもどる
			toSelectBaseMonster();
			break;
		case Phase.SelectMaterial_e:	//まずは素材を選ぶ画面に戻る
			toSelectMaterialMonster();
			break;
		default:
			setMaterialSlot();
			toSelectHome();
			break;
		}
	}
	/// <summary>
	/// リストの再更新(更新前にチェックしていたものはチェック状態を維持する)
	/// </summary>
	private void updateListKeepChecked(){
		// Favorite monsters are dropped from the checks, and selectedNum goes down for each one.
		// The other ids are re-checked in the rebuilt list, and ids no longer present, such as
		// consumed materials, are skipped.
		MonsterListItemInfo[] checkedList = this.mlView.GetCheckedMonster();
		List<ulong> checkIdList = new List<ulong>();
		
		MonsterListItemInfo temp;
		foreach(MonsterListItemInfo wk in checkedList) {
			if(wk.Info.favorite) {
				selectedNum--;
			}
			else{
				checkIdList.Add(wk.Info.id);
			}
		}
		
		this.mlView.UpdateList();
		
		temp = null;
		
		// 新しいリストのアイテムのチェック状態をする
		foreach(ulong id in checkIdList){
			temp = this.mlView.GetItemWithId(id);
			if(temp == null){
				continue;
			}
			temp.IsChecked = true;
		}
		
		// 計算
		setMaterialSlot();
		// The snapshot is refreshed so that a later back from material selection restores these
		// slots.
		for (int i = 0; i < maxSelectItem; i++) {
			materialInfoTmp[i] = materialInfo[i].itemInfo;
		}
	}
	
	/**
	 * 情報の計算
	 */
	private void calcMonsterCombine()
	{
		int	exp = 0,				// 経験値(種別性を含む)
			totalExp = 0,
			totalMaterialExp = 0,	// 素材の累計経験値
			totalArousal = 0;
		bool flag = false;		// 覚醒が上がるかどうか
		bool find = false;
		SkillData.Info skill1 = null;
		SkillData.Info skill2 = null;
		// With no base, coin, experience and the after preview are cleared, and nothing else is
		// computed.
		if (monsFrom == null) {
			needCoin = 0;
			windowAfter.Info = null;
			windowCoinExp.Coin = 0;
			windowCoinExp.Exp = 0;
			return;
		}
		// バックアップ
		if (monsFrom != null) {
			skill1 = SkillData.GetSkill(monsFrom.SkillUseID);
		}
		int monsterNum=0;
		UserMonsterData.Info materialMonsFrom;
		MonsterLevelUpInfo.Info levelUpInfo;
		float attributeBonus;
		foreach (MaterialInfo info in materialInfo) {
			if (info.itemInfo == null) {
				continue;
			}
			
			materialMonsFrom = info.itemInfo.Info;
			monsterNum++;
			
			//属性ボーナス
			attributeBonus = (monsFrom.mstData.attribute != materialMonsFrom.mstData.attribute ? 1.0f : ATTRIBUTE_BONUS);
			
			// A negative combineExp means the value is computed from rarity, level and cost.
			// Otherwise the fixed combineExp is scaled by the attribute multiplier, so 300 with a
			// different attribute stays 300.
			if(materialMonsFrom.mstData.combineExp < 0) {
				
				//レア度補正
				int rareIndex = 0;
				// When bit 4 of specialParam is clear, rare is clamped into 0..RE.Length-1. When
				// it is set, index 0 is used.
				if((materialMonsFrom.mstData.specialParam & 4) == 0){
					rareIndex = Mathf.Min(Mathf.Max(0, materialMonsFrom.mstData.rare), RE.Length-1);
				}
				float rareCoeff = RE[rareIndex];
				
				//レベル補正
				float levelCoeff = materialMonsFrom.level * LEVEL_MAGNI;
				
				//コスト補正
				float costCoeff = materialMonsFrom.mstData.cost * COST_MAGNI;
				
				//計算
				float calcExp = (10.0f * rareCoeff * levelCoeff + costCoeff) * attributeBonus;
				exp = CommonUtility.SafeFloatToInt(calcExp);
			}
			else{
				exp = CommonUtility.SafeFloatToInt(materialMonsFrom.mstData.combineExp * attributeBonus);
			}
			
			// 加算
			totalExp += exp;
			
			// 素材の累計経験値
			levelUpInfo = MonsterLevelUpInfo.GetInfo(materialMonsFrom.level, materialMonsFrom.mstData.monsterLevelUpInfoId);
			if (levelUpInfo != null) {
				// The material's total level experience plus its current exp. This sum feeds only
				// the coin cost.
				totalMaterialExp += (levelUpInfo.total + materialMonsFrom.exp);	// 素材の残り経験値
			}
			
			// スキル合成の計算
			if (!find) {
				SkillData.Info skillInfo = SkillData.GetSkill(this.monsFrom.SkillUseID);
				if(skillInfo != null && monsFrom.skillLvUse < skillInfo.limitLv){
					skill2 = SkillData.GetSkill(materialMonsFrom.SkillUseID);
					if (skill1 != null && skill2 != null && skill1.combineType == skill2.combineType) {
						// カンスト値内
						find = true;
					}
					else if(materialMonsFrom.mstData.SpecialParam_IsAlwaysSkillUp())
					{
						// 常時上昇モンスターならカンスト値内
						find = true;
					}
				}
			}
			// 覚醒
			if (UserMonsterData.checkCanArousal(monsFrom, materialMonsFrom)) {
				// Each material that passes checkCanArousal adds its own arousal plus 1. Example:
				// a material at arousal 2 adds 3.
				totalArousal += (materialMonsFrom.arousal + 1);	// 素材キャラ覚醒値
				flag = true;
			}
		}
		
		// 確定したら補正
		if (totalExp > 0) {
			List<BonusParamData.Info> list = BonusParamData.GetBonusListWithTimeFilter(BonusParamData.BonusType.CombineExp_e);
			float rate = 1.0f;
			int exp2 = 0;
			// The rate is the largest positive fParam1, but never below 1.0. The flat bonus is the
			// largest iParam1, never below 0. Example: 15750 with rates 1.5 and 2.0 and bonuses
			// 100 and 0 gives 31500 + 100 = 31600.
			foreach (BonusParamData.Info info in list) {
				float coeff = 0f < info.fParam1 ? info.fParam1 : 1.0f;
				// キャンペーンによって係数が異なるので、大きい係数か加算のキャンペーンを適用させる
				rate  = Mathf.Max(rate,  coeff);
				exp2 = Mathf.Max(exp2, info.iParam1);	// 経験値の上乗せ
			}
			// 経験値計算
			totalExp = CommonUtility.SafeFloatToInt(totalExp * rate);
			totalExp += exp2;
		}
		
		// 必要コイン
		if (monsFrom == null) {
			needCoin = 0;
		}
		else{
			// Coin is base level × 100 × material count plus 1% of the materials' accumulated
			// experience, scaled by the smallest-fParam1 money bonus when one exists. Example:
			// level 10, 2 materials, 5000 experience gives 2000 + 50 = 2050, and 1025 with a 0.5
			// bonus.
			needCoin = CommonUtility.SafeFloatToInt(monsFrom.level * 100 * monsterNum + totalMaterialExp * 0.01f);
			BonusParamData.Info info = BonusParamData.GetBonusParamDataMinFParam1(BonusParamData.BonusType.CombineMoney_e);
			if(info != null){
				needCoin = CommonUtility.SafeFloatToInt(needCoin * info.fParam1);
			}
		}
		
		// 情報表示
		windowCoinExp.Coin = this.needCoin;
		windowCoinExp.Exp  = totalExp;
		// The coin figure turns red when the player has less money than needCoin.
		windowCoinExp.CoinColor = (needCoin <= (long)UserData.Money) ? Color.white : Color.red;
		
		// 変化後
		monsTo = new UserMonsterData.Info(monsFrom);
		UserMonsterData.InitMonsterInfo(monsTo);
		int remainingExp = monsFrom.exp + totalExp;
		  
		levelUpInfo = MonsterLevelUpInfo.GetInfo( monsTo.level, monsTo.mstData.monsterLevelUpInfoId );
		// Each level costs that level's levelUpInfo.exp, and levels stop at limitLv. Example: exp
		// 0 + 250 with 100 per level climbs two levels and leaves 50. Reaching the limit discards
		// the remainder.
		while (levelUpInfo != null && remainingExp >= levelUpInfo.exp && monsTo.level < monsTo.mstData.limitLv) {
			monsTo.level++;
			remainingExp -= levelUpInfo.exp;
			levelUpInfo = MonsterLevelUpInfo.GetInfo(monsTo.level, monsTo.mstData.monsterLevelUpInfoId);
		}
		if(monsTo.level >= monsTo.mstData.limitLv){
			remainingExp = 0;
		}
		
		monsTo.exp = remainingExp;
		// 覚醒のアップ
		if (monsTo.arousal < monsTo.mstData.arousalMax) {
			monsTo.arousal += totalArousal;
			if (monsTo.arousal >= monsTo.mstData.arousalMax) {
				monsTo.arousal = monsTo.mstData.arousalMax;
			}
		}
		else{
			flag = false;
		}
		UserMonsterData.InitMonsterInfo(monsTo);
		
		windowAfter.Info = monsTo;
		// SetDeltaParam compares the preview with the current base, and find marks whether a skill
		// rise is expected.
		windowAfter.SetDeltaParam(this.monsFrom, find);
		MonsterFrame frame = windowAfter.GetMonsterIconGO().GetComponent<MonsterFrame>();
		frame.SetArousal(monsTo.arousal, monsTo.mstData.arousalMax);
		frame.SetArousalUpEffect(flag);
	}
	
	/// <summary>
	/// 合成
	/// </summary>
	private void checkCombine()
	{
		List<UserMonsterData.Info>	materialsFrom = new List<UserMonsterData.Info>();
		bool rareFlag = false;
		bool arousalNonFlag = false;
		bool arousalFlag = false;
		bool arousalRareFlag = false;
		int todoArousal = 0; //今回くっつけて増える覚醒値
		bool unrealRare = false;
		bool arousalReverseFlag = false;
		string dlgKey = _dlgKey[0];
		string btnKey = "confirm";
		
		MonsterListItemInfo[] check = mlView.GetCheckedMonster();
		string ms_arousalgroup = baseMonsterItemInfo.Info.mstData.GetCombineArousalGroupID();
		
		foreach (MonsterListItemInfo info in check) {
			UserMonsterData.Info item = info.Info;
			// Rare 3 or above marks a rare material, and rare 99 or above marks one that cannot be
			// used.
			if (item.mstData.rare >= 3){ //Diamond以上
				rareFlag = true;
				if(item.mstData.rare>=99){ //あり得ないレアだった場合
					unrealRare = true;
				}
			}
			
			if (item.mstData.SpecialParam_IsAllArousal()) { //all_arousal
				arousalFlag = true;
			} else if (item.mstData.GetArousalRare() != 0) { //何かしら指定がある場合
				arousalFlag = true;
				if(item.mstData.GetArousalRare() != baseMonsterItemInfo.Info.mstData.rare){//指定レアでない
					arousalRareFlag = true;
				}
			}
			
			//覚醒グループが同じもの
			if(ms_arousalgroup != null && item.mstData.GetCombineArousalGroupID()==ms_arousalgroup){
				arousalFlag = true;
				if(item.mstData.monsterId != baseMonsterItemInfo.Info.mstData.monsterId
				   && item.mstData.rare	> baseMonsterItemInfo.Info.mstData.rare){
					arousalReverseFlag = true;
				}
			}
			
			if (item.mstData.monsterId == baseMonsterItemInfo.Info.mstData.monsterId || arousalFlag) {
				// 素材モンスターと基礎モンスター
				arousalNonFlag = true;
				todoArousal += item.arousal + 1;
			}
			
			materialsFrom.Add(item);
		}
		materials = materialsFrom.ToArray();
		
		
		// Order of precedence: unusable rare, then lack of money, then the arousal cases, then
		// plain rare. The first match picks the dialog text and its btnKey.
		if (unrealRare){// 変なレア値だった場合
			dlgKey = _dlgKey[(int)DlgMessage.can_not_use_material_e];
		} else if (UserData.Money < needCoin) { // お金がない
			dlgKey = _dlgKey[(int)DlgMessage.need_coin_e];
			btnKey = "need_coin";
		} else if (arousalNonFlag) { // 覚醒する
			todoArousal += 1;
			// A base that cannot awaken at all, or one already at its arousal cap, gets an error
			// dialog when any material is arousal-type. Same-id materials only get a warning.
			if(baseMonsterItemInfo.Info.mstData.arousalMax==0){ // 覚醒の限界値が０の場合
				if (arousalFlag) {
					dlgKey = _dlgKey[(int)DlgMessage.arousal_compose_cant];
					btnKey = "err_arousal";
				} else if (rareFlag) {
					dlgKey = _dlgKey[(int)DlgMessage.arousal_compose_non_rare];
					btnKey = "confirm_arousal";
				} else {
					dlgKey = _dlgKey[(int)DlgMessage.arousal_compose_non];
					btnKey = "confirm_arousal";
				}
			} else if (baseMonsterItemInfo.Info.arousal >= baseMonsterItemInfo.Info.mstData.arousalMax) { // 覚醒の上限に達してる
				if (arousalFlag) {
					dlgKey = _dlgKey[(int)DlgMessage.arousal_compose_max_cant];
					btnKey = "err_arousal";
				} else if (rareFlag) {
					dlgKey = _dlgKey[(int)DlgMessage.arousal_compose_max_rare];
					btnKey = "confirm_arousal";
				} else {
					dlgKey = _dlgKey[(int)DlgMessage.arousal_compose_max];
					btnKey = "confirm_arousal";
				}
			} else if (arousalRareFlag) { // 指定レアでない
				dlgKey = _dlgKey[(int)DlgMessage.arousal_compose_wrong_rare];
				btnKey = "err_arousal";
			} else {
				if (arousalReverseFlag){// 逆類モンスター
					dlgKey = _dlgKey[(int)DlgMessage.arousal_reverse_rare];
				} else if (rareFlag) { // レア素材
					dlgKey = _dlgKey[(int)DlgMessage.arousal_rare];
				} else {
					dlgKey = _dlgKey[(int)DlgMessage.arousal];
				}
				btnKey = "confirm_arousal";
			}
		} else if (rareFlag) { // レアは入ってる
			dlgKey = _dlgKey[(int)DlgMessage.confirm_rare_e];
			btnKey = "confirm_rare";
		}
		
		// btnKey comes back as the key argument of dlgDelegate, which decides between starting the
		// server access and returning home.
		sceneDialogBox(dlgKey, dlgDelegate, btnKey, string.Empty);
	}
	
	/// <summary>Totalpowerの再計算を行う必要があるかを調べ必要ならtrueを返す。</summary>
	private bool checkTotalPowerUpdate()
	{
		// A recalculation is asked for only when the base's id is among the ids from
		// UserData.GetDeck(-1). The result of TeamTotalPower.UpdateTotalPower(-1) then decides
		// whether SetTotalPower is posted.
		UserMonsterData.Info baseInfo = baseMonsterItemInfo == null ? 
			null : baseMonsterItemInfo.Info;
		
		if(baseInfo == null) {
			return false;
		}
		ulong[] deckIds = UserData.GetDeck(-1);
		bool isTotalPowerCalc = false;
		foreach(var deckId in deckIds) {
			if(deckId == baseInfo.id) {
				isTotalPowerCalc = true;
				break;
			}
		}
		if(!isTotalPowerCalc) {
			return false;
		}

		return TeamTotalPower.UpdateTotalPower(-1);
	}
	
	/**
	 * サーバーアクセス
	 */
	private void serverAccessProc() {
		// Called every frame during ServerAccess_e. A pending request makes it return, so a step
		// posts once and moves on only from its delegate.
		if(isServerAccess) {
			return;
		}
		switch(serverAccessStep)
		{
		case ServerAccessStep.CombineMonster_e:
			callCombineMonster();
			break;
		case ServerAccessStep.SetTotalPower_e:
			// When no recalculation is needed, the SetTotalPower post is skipped and the next
			// frame goes straight to End_e.
			if(!checkTotalPowerUpdate()){
				serverAccessStep = ServerAccessStep.End_e;
			}else{
				callSetTotalPower();
			}
			break;
		case ServerAccessStep.End_e:
			// createShowTime moves phase to Execute_e, so this step runs only once.
			sceneExitServerAccess();
			createShowTime();
			break;
		}
	}
	
	/**
	 * サーバーへのアクセスを開始処理
	 */
	private void serverAccess() {
		// The main menu, avatar, both title buttons and home events are turned off for the
		// duration of the request. toSelectHome or the error handling turns them back on.
		sceneEnterServerAccess();
		ModeQuestMenu.mainMenu.ButtonEnabled = false;
		ModeQuestMenu.userStatus.AvatarEnabled = false;
		ModeQuestMenu.titleBar.SetButtonEnable(false, false);
		combineHomeEventEnable(false);
		phase = Phase.ServerAccess_e;

		serverAccessStep = ServerAccessStep.CombineMonster_e;
	}
	
	/**
	 * 合成実行
	 */
	private void callCombineMonster()
	{
		// Material ids are joined with '*'. Example: ids 12 and 34 send "12*34", and base_id is
		// the base's id.
		string[] ids = new string[materials.Length];
		int i = 0;
		// 素材モンスターの送信
		foreach (UserMonsterData.Info info in materials) {
			ids[i++] = info.id.ToString();
		}
		string idsStr = string.Join("*", ids);
		// パケットセット
		packet.InitPacket();
		packet.SetParam("base_id", monsFrom.id.ToString());
		packet.SetParam("ids", idsStr);
		// API名を入れる
		packet.post(apiName, false, false, null, false);
		packet.Delegate = combineDelegate;
		isServerAccess = true;
	}
	
	/// <summary>
	/// 総合力の送信
	/// </summary>
	private void callSetTotalPower()
	{
		packet.InitPacket();
		// Sends the team total power computed by checkTotalPowerUpdate.
		packet.SetParam("total_power", TeamTotalPower.GetCurrentTotalPower());
		packet.post("SetTotalPower", false, false, null, false);
		packet.Delegate = setTotalPowerDelegate;
		isServerAccess = true;
	}
	
	/**
	 * ベースモンスター設定
	 */
	private void setBaseMonster(UserMonsterData.Info info) {
		// ベース格納
		monsFrom = info;
		
		windowBefore.Info = info;
		// A null base stores id 0, which later checks treat as no base.
		baseMonsterId = info == null ? 0 : info.id;
		baseMonsterItemInfo = mlView.GetMonsterListItem(baseMonsterId);
		
		// A monster chosen as base cannot stay a material. Its slot is emptied and the count drops
		// by one before the slots are rebuilt.
		foreach(MaterialInfo item in materialInfo){
			if (item.itemInfo == null || item.itemInfo.Info == null) {
				continue;
			}
			if (item.itemInfo.Info.id == baseMonsterId) {
				item.itemInfo = null;
				--selectedNum;
			}
		}
		
		setMaterialSlot();
		
		// Every base change recomputes cost, experience and the after preview.
		calcMonsterCombine();
	}
	
	/// <summary>
	/// 素材モンスターのセット
	/// </summary>
	private void setMaterialSlot()
	{
		int num = 0;
		
		// Checked items go into the slots in list order. More than maxSelectItem is logged and cut
		// to the slot count. Each filled slot shows whether it can raise the base's arousal, and
		// the rest are emptied.
		MonsterListItemInfo[] checkedMonsterList = mlView.GetCheckedMonster();
		int checkedLength = checkedMonsterList.Length;
		
		if(checkedLength > materialInfo.Length){
			Debug.LogError("Invalid Size !!!");
			checkedLength = materialInfo.Length;
		}
		
		for(int i = 0; i < checkedLength; i++){
			materialInfo[num].itemInfo = checkedMonsterList[i];
			if(baseMonsterItemInfo != null){
				bool can = UserMonsterData.checkCanArousal(baseMonsterItemInfo.Info, materialInfo[num].itemInfo.Info);
				materialInfo[num].frame.SetCanArousal(can);
			}else{
				materialInfo[num].frame.SetCanArousal(false);
			}
			num++;
		}
		for (int i = num; i < maxSelectItem; i++) {
			materialInfo[i].frame.SetCanArousal(false);
			materialInfo[i].itemInfo = null;
		}
	}
	
	/// <summary>
	/// 素材モンスターアイコン設定
	/// </summary>
	private void setMaterialIcon()
	{
		UserMonsterData.Info finfo;
		foreach(MaterialInfo item in materialInfo){
			// Filled slots use the detail frame mode and empty ones the normal mode. A null Info
			// is passed straight to the frame for empty slots.
			finfo = item.itemInfo != null ? item.itemInfo.Info : null;
			if(finfo != null){
				item.frame.FrameViewMode = MonsterFrame.ViewMode.detail_e;
			}
			else{
				item.frame.FrameViewMode = MonsterFrame.ViewMode.normal_e;
			}
			
			item.frame.Info = finfo;
		}
	}
	
	/// <summary>
	/// 合成ホームUIの表示切替
	/// </summary>
	/// <param name="sw">処理簡略化のためのフラグ操作引数</param>
	private void setHomeVisible(bool sw) {
		// Hiding the home also disables its button messages, so hidden buttons receive no events.
		VersionUtility.SetActive(combineHome, sw);
		combineHomeEventEnable(sw);
	}
	/// <summary>
	/// 合成ホームUIのイベント発火の切替
	/// </summary>
	/// <param name="sw">処理簡略化のためのフラグ操作引数</param>
	private void combineHomeEventEnable(bool sw) {
		messRoot.IsEnabled = sw;
	}
	/// <summary>
	/// モンスター選択UIのイベント発火の切替
	/// </summary>
	private void monsterSelectEventEnable(){
		// Re-enables the list after a declined dialog. The right title button is enabled only if
		// it is currently visible.
		enabledEvent(selectHome, true);
		mlView.EventEnabled = true;
		ModeQuestMenu.mainMenu.ButtonEnabled = true;
		ModeQuestMenu.userStatus.AvatarEnabled = true;
		ModeQuestMenu.titleBar.SetButtonEnable(true, ModeQuestMenu.titleBar.IsButtonVisible(MenuTitleBar.Button.right_e));
	}
	/// <summary>
	/// モンスターリストの選択中モンスターを非選択状態にする
	/// </summary>
	private void uncheckSelectedMonster()	// モンスター削除じゃない
	{
		// Every check is cleared and selectedNum is set to 0 whatever it held. The exclusions from
		// getNonSelectMaterialList still apply.
		MonsterListItemInfo[] checkedList = mlView.GetCheckedMonster();
		if(checkedList == null) {
			return;
		}		
		foreach (MonsterListItemInfo item in checkedList) {
			item.IsChecked = false;
		}
		selectedNum = 0;
		mlView.SelectEnableWithIgnore(true, getNonSelectMaterialList());
	}
	
	/// <summary>
	/// 素材モンスターの削除
	/// </summary>
	private void removeMaterialMonster()
	{
		// Slot monsters are removed from the user data and from the list. The list is re-sorted
		// and its scroll fixed only when at least one was removed.
		bool	removed = false;
		foreach (MaterialInfo info in materialInfo) {
			if (info.itemInfo == null) {
				continue;
			}
			UserMonsterData.RemoveMonster(info.itemInfo.Info.id);
			mlView.removeItemInfo(info.itemInfo);
			info.itemInfo = null;
			removed = true;
		}
		selectedNum = 0;
		if(removed){
			mlView.execSort();
			// スクロールバーの更新
			mlView.DragPanel.UpdateScrollbars(true);
			// ソート後に画面外に移動しているものを位置補正 
			mlView.DragPanel.RestrictWithinBounds(true);
		}
	}
	
	
	/**
	 * 合成ホーム画面に移行
	 */
	private void toSelectHome()
	{
		// flag is true only with a base and at least one filled slot. It drives the second
		// argument of the title bar's visibility and enable calls below.
		bool flag = false;
		
		// 選択ホームで必要な処理フラグ
		if (monsFrom != null) {
			foreach (MaterialInfo info in materialInfo) {
				if (info.itemInfo != null) {
					flag = true;
				}
			}
		}
		
		// ソート画面表示していたら
		checkAndDestroySortDialog();
		
		ModeQuestMenu.titleBar.SetButtonVisible(true, flag);
		ModeQuestMenu.titleBar.SetButtonEnable(true, flag);
		ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.composition_e);
		ModeQuestMenu.mainMenu.ButtonEnabled = true;
		ModeQuestMenu.userStatus.AvatarEnabled = true;
		
        setHomeVisible(true);
		setSelectVisible(selectHome, false);
		
		// Slots are rebuilt before the icons and the calculation, because both read materialInfo.
		setMaterialSlot();
		setMaterialIcon();
		calcMonsterCombine();
		ModeQuestMenu.ticker.setMessage("materialMonstersLimit");
		
		// This runs before phase is set below, so it still sees the phase being left. That is
		// SelectStart_e on first entry, or a selection phase on the way back.
		showTutorialDialog();
        
        // Starts the countdown that UpdateScene uses before phase becomes SelectHome_e.
        waitTime = WAIT_TIME;
        updateMask();
        phase = Phase.SelectHome_Wait_e;
	}
	
	/**
	 * ベースモンスター選択に移行
	 */
	private void toSelectBaseMonster()
	{
		// ソート画面表示していたら
		checkAndDestroySortDialog();
		
        setHomeVisible(false);
		setSelectVisible(selectHome, true);
		ModeQuestMenu.mainMenu.ButtonEnabled = true;
		ModeQuestMenu.userStatus.AvatarEnabled = true;
		// The left button reads "release" here. clickLeftButtonInMonsterSelect clears the base
		// when it is pressed in this phase.
		selLeftButton.text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.MonsterMenuLib, "release");
		ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, true);
		ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);
		mlView.ClearEnable();
		mlView.ClearAllCanArousal();	// ベースを選ぶときは覚醒アイコンを消す
		// Shows the count of monsters in the list against UserData.MaxMonster.
		setMonsterNum(mlView.MonsterNum, (int)UserData.MaxMonster);
		ModeQuestMenu.ticker.setMessage("selectMonsterBase");
		this.phase = Phase.SelectBase_e;
	}
	
	/**
	 * 素材モンスター選択に移行
	 */
	private void toSelectMaterialMonster()
	{
        setHomeVisible(false);
		setSelectVisible(selectHome, true);
		ModeQuestMenu.mainMenu.ButtonEnabled = true;
		ModeQuestMenu.userStatus.AvatarEnabled = true;
		
		// Every item is disabled first, then re-enabled below only while fewer than maxSelectItem
		// are chosen, excluding the base, deck and favorites.
		mlView.SelectEnable(false);
		setMonsterNum(mlView.MonsterNum, (int)UserData.MaxMonster);
		
		// One-slot mode shows "release" with no right button. Batch mode shows "allRelease" and a
		// determine button on the right.
		if(matSelMode == MaterialSelectMode.one_e){
			selLeftButton.text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.MonsterMenuLib, "release");
			ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);
			ModeQuestMenu.ticker.setMessage("selectMonsterMaterial");
		}else{
			selLeftButton.text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.MonsterMenuLib, "allRelease");
			ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, true);
			ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.determine_e);
			ModeQuestMenu.ticker.setMessage("select5MonsterMaterial");
		}
		mlView.SelectEnableWithIgnore((selectedNum < maxSelectItem), getNonSelectMaterialList());
		
		// Marks list items that can raise the base's arousal. This needs baseMonsterItemInfo to be
		// set.
		this.mlView.SetCanArousal(baseMonsterItemInfo.Info);
		phase = Phase.SelectMaterial_e;
	}
	
	/**
	 * モンスター詳細に移行
	 */
	private void toMonsterDetail(UserMonsterData.Info minfo, bool bAddEffect)
	{
		setHomeVisible(false);
		setSelectVisible(selectHome, false);
		
		int flags1;
		int flags2;
		if (bAddEffect) {
			if (serverResult != null) {
				int flagsLocal1 = 0;
				int flagsLocal2 = 0;
				CombineMonster localResult = serverResult;
				
				// 合成成功割合
				if (localResult.successName == strSuccsess) {
					flags2 = 1;
				} else if (localResult.successName == strGreatSuccsess) {
					flagsLocal2 |= 1;
					flags2 = 2;
				} else if (localResult.successName == strSuperGreatSuccsess) {
					flagsLocal2 |= 1;
					flags2 = 4;
				} else {
					Debug.LogError("不明な合成結果( \"" + localResult.successName + "\" ) を検出しました。");
					Debug.Break();
					flags2 = 0;
				}
				// スキルアップ
				if (localResult.diffSkillLvUse > 0) {
					flagsLocal2 |= 2;
					flags2 |= 8;
				}
				
				flags1 = flagsLocal1 | flagsLocal2;
				
			}else{
				Debug.LogError("合成結果がありません( serverResult == null )。");
				Debug.Break();
				flags1 = 0;
				flags2 = 0;
			}
		} else {
			flags1 = 0;
			flags2 = 0;
		}
		
		ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);
		isEndToTap = bAddEffect;
		// When called from createResult this stores Result_e, which sends
		// afterResultMonsterDisplay down its default path to the home screen.
		oldPhase = phase;		// 保存
		// With a server result the combined display opens and the avatar is locked. Otherwise a
		// plain display opens in favorite mode.
		if(serverResult != null)
		{
			dispMonster = this.entrySubScene<CombinedMonsterDisplay>(new MonsterDisplay.Param(
			                minfo,
							preInfo,
			                true,
			                0,
			                onInitMonsterDispCompleteDelegate,
			                flags1,
							true,
							flags2
			            ));
			ModeQuestMenu.userStatus.AvatarEnabled = false;
			phase = Phase.DispCombineResult_e;
		}else{
			dispMonster = this.entrySubScene<MonsterDisplay>(new MonsterDisplay.Param(
			                minfo,
							preInfo,
			                true,
			                0,
			                onInitMonsterDispCompleteDelegate,
			                flags1,
							true,
							flags2
			            ));
			dispMonster.FavoriteMode = true;
			phase = Phase.DispMonster_e;
		}
	}
	
	/**
	 * 素材として選択できないモンスターのIDリストを返す
	 */
	private ulong[] getNonSelectMaterialList()
	{
		// The base, every deck member and every favorite are collected once each. Id 0, which
		// marks an empty deck slot, is then removed.
		ulong[][] deck = UserData.GetAllDeck();
		UserMonsterData.Info[] favoitreMonster = UserMonsterData.GetFavoriteMonster();
		System.Collections.Generic.List<ulong> checkList = new System.Collections.Generic.List<ulong>();
		
		// ベースモンスター
		if(monsFrom != null) {
			checkList.Add(monsFrom.id);
		}
		// デッキモンスター
		for(int i = 0 ; i < deck.Length ; i++){
			for(int j = 0 ; j < deck[i].Length ; j++){
				if(!checkList.Contains(deck[i][j])){
					checkList.Add(deck[i][j]);
				}
			}
		}
		// 保護モンスター
		for(int i = 0 ; i < favoitreMonster.Length ; i++){
			if(!checkList.Contains(favoitreMonster[i].id)){
				checkList.Add(favoitreMonster[i].id);
			}
		}
		
		// 空きを示すIDを除外
		checkList.Remove(0);
		
		return checkList.ToArray();
	}
	
	// チュートリアル用の各種表示処理
	private void showTutorialDialog(){
		SystemData.TutorialInfo	setting = SystemData.Tutorial;
		switch(this.phase)
		{
		case Phase.SelectStart_e:
			// チュートリアルのはじまりです
			if(setting.combine == 0)
			{
				if(mlView.MonsterNum >= maxSelectItem){
					++setting.combine;
					SystemData.Tutorial = setting;
					sceneDialogBoxTutorial("tutorialCombineStep1");
				}else{
					setting.combine = (int)Tutorial.StepNoMonster;
					SystemData.Tutorial = setting;
					sceneDialogBoxTutorial("tutorialCombineStepNoMonster");
				}
			}else if(setting.combine == (int)Tutorial.StepNoMonster){
				if(mlView.MonsterNum >= maxSelectItem){
					setting.combine = (int)Tutorial.Step1;
					SystemData.Tutorial = setting;
					sceneDialogBoxTutorial("tutorialCombineStep1");
				}
			}
			break;
		case Phase.SelectBase_e:
			// Step 1 moves to step 2 on returning from base selection with a base set.
			if(setting.combine == (int)Tutorial.Step1)
			{
				if (baseMonsterId > 0) {
					++setting.combine;
					SystemData.Tutorial = setting;
					sceneDialogBoxTutorial("tutorialCombineStep2");
				}
			}
			break;
		case Phase.SelectMaterial_e:
			// The right button was just enabled by toSelectHome only when a base and a material
			// are set, so step 3 requires both.
			if (setting.combine == (int)Tutorial.Step2 && ModeQuestMenu.titleBar.IsButtonEnable(MenuTitleBar.Button.right_e)) {
				setting.combine++;
				SystemData.Tutorial = setting;
				sceneDialogBoxTutorial("tutorialCombineStep3");
			}
			break;
		}
	}
	
	#endregion UI
	
	// defaultメソッド
	public override bool DefaultCancel() {
		// During the show time, cancel is handed to that sub scene and reported as handled. Every
		// other phase uses the base behaviour.
		switch(phase){
		case Phase.FadeOut_e:
			break;
		case Phase.Execute_e:
			// 演出中は演出側に任せる
			if (null != monsShowTime) {
				monsShowTime.DefaultCancel();
			}
			return true;
		}
		return base.DefaultCancel();
	}
	
	#region only 3D
	/// <summary>
	/// Empty override, so the call at the end of createUI does nothing here.
	/// </summary>
	protected override void setMultiAspect(){
	}
	#endregion
	
	/// <summary>
	/// Places an arrow at a fixed Z of -200. The first constructor takes a Z rotation in degrees,
	/// and the second takes a message key with no rotation.
	/// </summary>
	public class ForceTutorialInfo{
		private const float ARROW_Z = -200f;
		
		public enum PhaseIndex{
			None_e = -1,
			SelectHome_e = 0,
			SelectBase_e,
			SelectMaterial_e,
			DispCombineResult_e,
		}
		public enum SubIndex{
			None_e = -1,
			Init_e = 0,
			Selected_e,
			Combine_e,
			Confirm_e,
		}
		public enum PositionType{
			Normal_e = 0,
			Top_e,
			Bottom_e,
		}
		
		public Vector3 pos;
		public Quaternion rot;
		public PositionType type;
		public string messageKey;
		public ForceTutorialInfo(float x, float y, float r, PositionType t){
			pos = new Vector3(x, y, ARROW_Z);
			rot = Quaternion.Euler(0f, 0f, r);
			type = t;
			messageKey = string.Empty;
		}
		public ForceTutorialInfo(float x, float y, string key, PositionType t){
			pos = new Vector3(x, y, ARROW_Z);
			rot = Quaternion.Euler(0f, 0f, 0f);
			type = t;
			messageKey = key;
		}
	}
	
	public enum ForceTutorial{
		Init_e = 0,
		Start_e,
		End_e,
		QuestStartWait_e,
	}
	
	/// <summary>
	/// Decoded from the CombineMonster reply. combineDelegate reads the level, exp, skill level,
	/// money and arousal difference, and toMonsterDetail reads successName and diffSkillLvUse.
	/// </summary>
	[Serializable()]
	private class CombineMonster {
		public int monsterDataLevel;
		public int monsterDataExp;
		public uint monsterDataSkillLvUse;
		public uint money = 0;
		public int exp = 0;
		public int cost = 0;
		public int diffLevel = 0;			// 上昇したレベル数
		public int diffExp = 0;				// 能力アップ配分となる経験値
		public int diffSkillLvUse = 0;		// 上昇したスキルLv
		public int roundDownExp;
		public float successExpRate;
		public string successName;
		public int isMaterialMonsterSameAttribute = 0;// 属性補正
		public int hpPlus = 0;
		public int atkPlus = 0;
		public int defPlus = 0;
		public int diffHpPlus = 0;
		public int diffAtkPlus = 0;
		public int diffDefPlus = 0;
		public int arousal = 0;
		public int diffArousal = 0;					// 上昇した覚醒値
	}
	
	/// <summary>
	/// go is the frame's own object, which the slot click handlers compare with the pressed
	/// instance.
	/// </summary>
	private class MaterialInfo {
		public GameObject		go;
		public MonsterFrame		frame;
		public MonsterListItemInfo	itemInfo;
	}
	
	#region 変数定義
	/// <summary>
	/// Indexed by the clamped rare in calcMonsterCombine. It has 12 entries, so valid indexes run 0
	/// to 11.
	/// </summary>
	private static readonly float[] RE = new float[] { 1.5f, 0.3f, 0.5f, 1.5f, 1.8f, 2.1f, 2.4f, 2.8f, 3.2f, 5f, 10f, 15f };
	#endregion
}
