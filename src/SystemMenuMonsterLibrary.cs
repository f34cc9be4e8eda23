//////////////////////////////////////////////////
/// SystemMenuMonsterLibrary.cs
/// 選択したモンスターの外観を見る
//////////////////////////////////////////////////

using UnityEngine;

// モンスター図鑑
public class SystemMenuMonsterLibrary : ModeQuestMenu
{
	public class InParam
	{
		public ModeQuestMenu.Param	mTopInfo;
		public SystemMenu.StatusParam	mStatusParam;
		
		// 引き継ぐデータを設定する
		public InParam(ModeQuestMenu.Param topInfo, SystemMenu.StatusParam statusParam, int dummy = 0)
		{
			mTopInfo		= topInfo;
			mStatusParam	= statusParam;
		}
	}

	public enum Phase
	{
		UpdateList_e,
		DownloadMosterData_e,
		WaitDownloadMosterData_e,
		SelectHome_e,
		DispMonster_e,		// モンスター表示
		FadeOut_e,			// シーン遷移
		FadeOutWait_e,		// シーン遷移終了まち
	};

	// ***********************************************************************
	//  フィールド
	// ***********************************************************************

	// 通信関連
	PacketBase packet;

	// 全フェーズ共通で使用
	Phase					phase;				// 現在のフェーズ
	GameObject				selectHome;			// ラベル名
	
	// ソートダイアログ
	GameObject				sortDialogGO;		// ソートダイアログ
	readonly static string[] _sortBtnName =
	{
		"sortByGetDate",     // sortByGetDate
		"sortByAttribute",   // sortByAttribute
		"sortByHP",          // sortByHP
		"sortByNumber",      // sortByNumber
		"sortByAttack",      // sortByAttack
		"sortByDefense",     // sortByDefense
		"sortByCost",        // sortByCost
		"sortByRare",        // sortByRare
	};
	
	// モンスター武器ステータスの詳細表示
	MonsterListView			mlView;
	MonsterDisplay			dispMonster;
	UILabel					sortButton;				// 左ボタン切り替えに伴うレイアウト
	UILabel					leftButtonString;		// 左下説明部の文言
	UILabel					sortOrderButton;		// 昇降順ボタン切り替えに伴うレイアウト
	UISprite				leftButtonBackground;	// 左ボタンの背景
	UILabel					monsterNum;				// 取得している所持モンスター数
	UserMonsterData.Info	monsInfoForDetail;

	// ***********************************************************************
	//  メソッド
	// ***********************************************************************
	
	// ***********************************************
	// protected関数
	// ***********************************************
	
	protected override void AwakeScene()
	{
		// The PacketBase component is kept so that a Login sub-scene ending can call
		// packet.retry() in EndSubSceneNotify.
		packet = gameObject.AddComponent<PacketBase>();
		
		// Order matters here: initSortButton reads sortButton, which createUI sets, and mlView,
		// which createMonsterListView sets. setMultiAspect also needs selectHome, so it runs last.
		createUI();
		createMonsterListView();
		initSortButton();
		
		// The first UpdateScene frame calls toSelectBaseMonster, which shows the list, fills in
		// the count label and moves to SelectHome_e.
		phase = Phase.UpdateList_e;
		
		// アスペクト比を求めて微調整する
		setMultiAspect();
	}
	
	/// <summary>
	/// The title bar handler is set here, in StartScene, after AwakeScene has built the UI.
	/// </summary>
	protected override void StartScene()
	{
		// タイトルバー初期化
		initTitleBar();
	}
	
	//
	bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
	{
		// The left button maps to backClick and the right button to decideClick, which returns
		// false. Any other button value also returns false.
		bool ret = false;
		switch(buttonSide)
		{
		case MenuTitleBar.Button.left_e:	ret = backClick();    break;
		case MenuTitleBar.Button.right_e:	ret = decideClick();  break;
		}
		return ret;
	}
	
	// 戻る
	bool backClick()
	{
		bool ret = false;
		
		switch(phase)
		{
		// While the detail view is open, back only exits and forgets the MonsterDisplay. The phase
		// is not changed here.
		case Phase.DispMonster_e:
			if(dispMonster != null)
			{
				dispMonster.Exit();
				dispMonster = null;
			}

			ret = true;
			break;
		default:
			{
				// On any other phase, MenuChange_e is set. Together with m_eChangeTo = MenuTop_e
				// from initTitleBar, this asks the parent SystemMenu to switch to the menu top.
				SystemMenu.StatusParam _sp = getIO<InParam>().mStatusParam;
				_sp.m_eModePhase = SystemMenu.EModePhase.MenuChange_e;
				ret = true;
			}
			break;
		}
		
		return ret;
	}
	
	// 決定
	bool decideClick()
	{
		return false;
	}
	
	// 左上のボタンを初期化する
	void initTitleBar()
	{
		// titleButtonDelegate becomes the shared title bar's click handler for as long as this
		// scene is active.
		getIO<InParam>().mTopInfo.titleBar.OnClickHandler = titleButtonDelegate;
		
		SystemMenu.StatusParam _sp = getIO<InParam>().mStatusParam;
		_sp.m_eChangeTo = SystemMenu.ESystemMenuMode.MenuTop_e;
	}
	
	/// <summary>
	/// Each frame runs the work for the current phase. The normal loop is SelectHome_e, then
	/// DownloadMosterData_e after an item tap, then DispMonster_e, and back to SelectHome_e when
	/// MonsterDisplay ends.
	/// </summary>
	protected override void UpdateScene()
	{
		switch(phase)
		{
		case Phase.UpdateList_e:			// リスト更新
			toSelectBaseMonster();
			break;
		case Phase.DownloadMosterData_e:		// モンスターデータインスタンス
			downloadMonsterData();
			break;
		case Phase.WaitDownloadMosterData_e:	// モンスターデータインスタンス
			break;
		case Phase.SelectHome_e:			// 選択ホーム
			// The list view only gets its per-frame item update while the selection screen is
			// showing.
			mlView.listItemUpdate();
			break;
		case Phase.DispMonster_e:
			// UIの進行度チェック
			if(null != sortDialogGO)
			{
				Destroy(sortDialogGO);
				sortDialogGO = null;
			}
			break;
		case Phase.FadeOut_e:				// シーン遷移
			// The fade is started once and the phase moves on straight away, so the next frames
			// only poll for the end of the fade before loading "Boot".
			sceneSetFadeOut(1.0f);
			phase = Phase.FadeOutWait_e;
			break;
		case Phase.FadeOutWait_e:			// シーン遷移終了まち
			if(sceneIsFadeEnd())
			{
				sceneChange("Boot", true);
			}
			break;
		}
	}
	
	/// <summary>
	/// Runs the same cleanup as the DispMonster_e and back paths, so the sort dialog and the
	/// MonsterDisplay do not outlive the scene.
	/// </summary>
	protected override void DestroyScene()
	{
		if(null != sortDialogGO)
		{
			Destroy(sortDialogGO);
			sortDialogGO = null;
		}
		
		if(dispMonster != null)
		{
			dispMonster.Exit();
			dispMonster = null;
		}
	}
	
	// シーンに必要なUI一式を生成する
	void createUI()
	{
		// 背景
		selectHome = loadUI("monster_select");
		
		// 情報取得
		sortButton			= this.findComponent<UILabel>(selectHome.transform, "button_sort/Label");
		// All lookups are paths relative to the loaded "monster_select" root.
		leftButtonString	= this.findComponent<UILabel>(selectHome.transform, "button_left/Label");
		sortOrderButton		= this.findComponent<UILabel>(selectHome.transform, "button_sort_order/Label");
		leftButtonBackground= this.findComponent<UISprite>(selectHome.transform, "button_left/Background");
		
		// モンスター数表示初期化
		monsterNum			= this.findComponent<UILabel>(selectHome.transform, "Label");
		// This is a placeholder until toSelectBaseMonster writes the real "shown/total" count.
		monsterNum.text		= "-/-";
		
		
		// せっかくなので必要のないコントロールしておく
		leftButtonString.enabled = false;
		leftButtonBackground.enabled = false;
		
		// Button messages are attached to the whole selectHome tree. Clicks then arrive at
		// selectButtonDelegate, which tells buttons apart by object name.
		createButtonMessage<ImageButton>(selectHome);
		setEventHandler(selectHome, UIMessage.Event.OnClick, selectButtonDelegate);
	}
	
	// サブシーンシーン終了通知
	// シーン終了時に被呼び出し。
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		// A Login end retries the pending packet. A MonsterDisplay end returns to the list, which
		// re-shows it, re-enables events and refreshes the count.
		System.Type scene_type = endScene.GetType();
		if (scene_type == typeof(Login))
		{
			packet.retry();
		}
		else if (scene_type == typeof(MonsterDisplay))
		{
			toSelectBaseMonster();
		}
	}
	
	// ***********************************************
	// メソッド
	// ***********************************************
	
	// モンスターデータインスタンス
	void downloadMonsterData()
	{
		// 選択ホーム非表示
		setSelectVisible(false);
		
		// モンスターのインスタンス
		monsInfoForDetail.skillIdLeader = 0; // 図鑑は「リーダースキル無し」で表示
		// The skill in use, its level and its experience are all cleared along with the leader
		// skill, so the detail view has no skill state from the owned monster.
		monsInfoForDetail.skillIdUse    = 0;
		monsInfoForDetail.skillLvUse    = 0;
		monsInfoForDetail.skillExpUse   = 0;
		
		// The phase changes before the sub-scene is entered, so the following frames take the
		// DispMonster_e branch.
		phase = Phase.DispMonster_e;

		// ダイアログ破棄
		if(null != sortDialogGO)
		{
			Destroy(sortDialogGO);
			sortDialogGO = null;
		}
		
		// The master data is passed together with its own limitLv, cast to uint, as the level
		// argument.
		dispMonster = this.entrySubScene<MonsterDisplay>(
			new MonsterDisplay.Param(
				monsInfoForDetail.mstData, 
				true, 
				(uint)monsInfoForDetail.mstData.limitLv, 
				true,
                0,
				null,
				0,
				true, 
				0));
		
		// タイトルバーのボタンを有効化
		getIO<InParam>().mTopInfo.titleBar.SetButtonEnable(true, false);
		
	}
	
	// モンスター一覧取得(作成)リスト
	void createMonsterListView()
	{
		// The list starts in Library_e mode.
		mlView = this.createListView<MonsterListView>(10);
		mlView.Mode = MonsterListView.ListMode.Library_e;
		
		// Skill sort is not allowed in the library, so a stored skill_e falls back to number
		// order.
		if(mlView.sort == MonsterListView.SortType.skill_e)
		{
			mlView.sort = MonsterListView.SortType.number_e;
		}
		
		// Any stored sort whose int value is above 8 is also reset to number_e. For example, a
		// saved value of 9 becomes number_e.
		if(8 < (int)mlView.sort)	{	mlView.sort = MonsterListView.SortType.number_e;	}
		
		// The same delegate is registered for both item events, so either one opens the detail
		// view.
		mlView.SetEventHandler(selectItemDelegate, selectItemDelegate, true, true);	// 項目タッチ登録
		mlView.ItemPrefabType = MonsterListItem.ItemPrefabType.TypeA;
		
		// This fills the list before initSortButton reads mlView.sort and mlView.ModeS.
		mlView.UpdateList();
	}
	
	// ソート用ボタンの初期化
	void initSortButton()
	{
        // The sort type is mapped to an index into _sortBtnName, which picks the localized label.
        // For example, rare_e gives 7 and "sortByRare". skill_e and unknown values both use index
        // 3, the number-order label.
        if (sortButton)
        {
            // 文章の変更
            int sortIdx = 0;
            switch (mlView.sort)
            {
                case MonsterListView.SortType.getDate_e: sortIdx = 0; break;	// 取得順
                case MonsterListView.SortType.attribute_e: sortIdx = 1; break;	// 属性順
                case MonsterListView.SortType.hp_e: sortIdx = 2; break;	// HP順
                case MonsterListView.SortType.number_e: sortIdx = 3; break;	// 番号順
                case MonsterListView.SortType.attack_e: sortIdx = 4; break;	// ATK順
                case MonsterListView.SortType.defense_e: sortIdx = 5; break;	// DEF順
                case MonsterListView.SortType.cost_e: sortIdx = 6; break;	// COST順
                case MonsterListView.SortType.rare_e: sortIdx = 7; break;	// レア順
                case MonsterListView.SortType.skill_e: sortIdx = 3; break;      // スキルソート時は番号順の表記に
                default:
                    Debug.LogError("不明なソートタイプ( " + mlView.sort + " )を検出しました。");
                    sortIdx = 3;    // 念のため番号順表記
                    break;
            }

            // This is also called after each sort dialog result, so the label always matches
            // mlView.sort.
            sortButton.text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.SystemMenuLib, _sortBtnName[sortIdx]);
        }

        // ソート順
        setButtonSortOrder(mlView.ModeS);
    }
	
	// 選択
	bool selectButtonDelegate(UIMessage instance, object obj)
	{
		//処理切り替え
		if (instance.name.Equals("button_sort"))
		{
			// ソートダイアログに遷移
			GameObject uiDialogObj = SceneBase._guiMng.InstantiateUI("DialogSort_z", SceneBase._uiSysRoot.transform);
			
			SoundManager.PlaySE(SoundManager.SEID.ok_e);

			// Only one sort dialog is kept: a previous one is destroyed before the new one is
			// stored.
			if(null != sortDialogGO)
			{
				Destroy(sortDialogGO);
			}
			sortDialogGO = uiDialogObj;

			DialogSortBase _dialogSrt = uiDialogObj.AddComponent<DialogSort_z>();
			_dialogSrt.SetFinishDelegate(sortDialogDelegate);
			// The dialog opens with the current sort type preselected. Its result comes back
			// through sortDialogDelegate.
			_dialogSrt.ActiveSortType = mlView.sort;
			_dialogSrt.Open();

			return true;
		}
		else if (instance.name.Equals("button_sort_order"))
		{
			// The sort order button toggles ascending or descending, updating both the label and
			// mlView.ModeS, and then re-sorts the list in place.
			SoundManager.PlaySE(SoundManager.SEID.ok_e);
			//ソート変更
			chengeSortMode(mlView.ModeS);
			mlView.execSort();
			return false;
		}
		
		return false;
	}
	
	// ソートダイアログ
	void sortDialogDelegate(MonsterListView.SortType sort)
	{
		// The reference is dropped first, so the DispMonster_e and DestroyScene cleanup will not
		// destroy this dialog object.
		sortDialogGO = null;
		
		// none_e means no choice was made. The sort is left unchanged, and only the UI is
		// re-enabled below.
		if(sort != MonsterListView.SortType.none_e)
		{
			mlView.sort = sort;
			
			bool isSortOk = true;
			//ソート
			switch(mlView.sort)
			{
			// skill_e is turned into number_e before sorting, in line with the rule in
			// createMonsterListView.
			case MonsterListView.SortType.skill_e:		mlView.sort = MonsterListView.SortType.number_e;	break;	// カードの所持数は、リストの仕様の都合、常に「All」のみなので「スキル順」は不可
			case MonsterListView.SortType.getDate_e:	/* ソートOK */break;
			case MonsterListView.SortType.attribute_e:	/* ソートOK */break;
			case MonsterListView.SortType.hp_e:		/* ソートOK */break;
			case MonsterListView.SortType.number_e:		/* ソートOK */break;
			case MonsterListView.SortType.attack_e:		/* ソートOK */break;
			case MonsterListView.SortType.defense_e:	/* ソートOK */break;
			case MonsterListView.SortType.cost_e:		/* ソートOK */break;
			case MonsterListView.SortType.rare_e:		/* ソートOK */break;
                default:
                    Debug.LogError("不明なソートタイプ( " + mlView.sort + " )を検出しました。");
                    // An unknown type skips execSort, but initSortButton still runs and shows the
                    // number-order label.
                    isSortOk = false;
                    break;
			}
			//ソート実行
			if(isSortOk)
			{
				mlView.execSort();
			}
			
			initSortButton();
		}
		// UI input is re-enabled whatever the dialog result was.
		allUIEnabled(true);
	}
	
	// モンスターアイテム
	bool selectItemDelegate(UIMessage instance, ListViewItem item)
	{
		// The item's info is read before the null check. Items without master data are ignored and
		// return false.
		MonsterListItem list_item = item as MonsterListItem;
		UserMonsterData.Info	minfo = list_item.MonsterInfo;
		
		bool ret = false;
		
		if (minfo.mstData == null) { return false; }
		
		MonsterListItemInfo _item_info = list_item.ItemInfo;
		// A disabled item is not opened. An item with no ItemInfo at all is treated as enabled.
		if (_item_info != null && !_item_info.IsEnabled) { return false; }
		
		// モンスターベースで移動
		toMonsterDetail(minfo);
		ret = true;
		
		return ret;
	}
	
	// ベースモンスター選択に戻る
	void toSelectBaseMonster()
	{
		// The list, its events and the shared menu UI are restored before the phase returns to
		// SelectHome_e.
		setSelectVisible(true);
		enabledEvent(selectHome, true);
		enableCommonViewUI(true);

		// リスト更新
		if(mlView.Mode != MonsterListView.ListMode.Library_e)
		{
			mlView.Mode = MonsterListView.ListMode.Library_e;
			mlView.UpdateList();
		}
		
		// 取得しているモンスター数の表示
		monsterNum.text = string.Format("{0}/{1}", mlView.ShowItemCount, mlView.MonsterNum);

		phase = Phase.SelectHome_e;
	}
	
	// モンスター詳細表示へ
	void toMonsterDetail(UserMonsterData.Info minfo)
	{
		// The detail view is not opened here. The info is stored, and downloadMonsterData opens it
		// on the next UpdateScene frame.
		monsInfoForDetail = minfo;
		
		enableCommonViewUI(true);

		phase = Phase.DownloadMosterData_e;
	}
	
	// 選択ホーム表示切り替え
	void setSelectVisible(bool sw)
	{
		VersionUtility.SetActive(selectHome, sw);

		// The list view's visibility follows the selection screen, so both are hidden while a
		// monster is displayed.
		mlView.IsVisible = sw;
	}
	
	// クエストメニュー共通UIの更新
	void enableCommonViewUI(bool sw)
	{
		// This sets the enabled state of the shared title bar buttons, the main menu buttons and
		// the status avatar.
		getIO<InParam>().mTopInfo.titleBar.SetButtonEnable(sw, false);
		getIO<InParam>().mTopInfo.mainMenu.ButtonEnabled = sw;
		getIO<InParam>().mTopInfo.status.AvatarEnabled = sw;
	}
	
	// UI全体の有効/無効切り替え
	void allUIEnabled(bool sw)
	{
		// List item events, selection screen events and the shared menu UI are all switched
		// together.
		mlView.EventEnabled = sw;
		enabledEvent(selectHome, sw);
		
		enableCommonViewUI(sw);
	}
	
	protected override void setMultiAspect()
	{
		SceneBase._screen.setMultiAspectTop(selectHome);
	}
		
	// ソートボタンの説明文言を切り替える(keyは共通辞書を見る)
	protected void setButtonSortOrder(MonsterListView.SortMode m)
	{
		// This writes mlView.ModeS as well as the label key, so the list order and the button text
		// cannot disagree. Any other mode changes neither, but Localize still runs.
		UILocalize _loc = sortOrderButton.GetComponent<UILocalize>();
		
		switch(m)
		{
		case MonsterListView.SortMode.ascending_e:	mlView.ModeS = MonsterListView.SortMode.ascending_e;	_loc.key = "SortOrderAsc";	break;
		case MonsterListView.SortMode.descending_e:	mlView.ModeS = MonsterListView.SortMode.descending_e;	_loc.key = "SortOrderDesc";	break;
		}
		
		// ローカライズ文章を見直す
		_loc.Localize();
	}
	
	// モンスターソートタイプを設定する
	protected void chengeSortMode(MonsterListView.SortMode m)
	{
		// This toggles based on the current mlView.ModeS: ascending becomes descending, and
		// anything else becomes ascending. The caller must then run execSort to reorder the list.
		if(MonsterListView.SortMode.ascending_e == mlView.ModeS)
		{
			setButtonSortOrder(MonsterListView.SortMode.descending_e);
		}
		else
		{
			setButtonSortOrder(MonsterListView.SortMode.ascending_e);
		}
	}
}
