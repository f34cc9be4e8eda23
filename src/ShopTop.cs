/*
 * Runs the shop's top menu scene. It builds the menu UI, fetches sale info through a GetCampaign
 * sub-scene, then waits for input and opens BuyMino or ExtendStock sub-scenes. UpdateScene steps
 * through the phases GetShopTopData, MenuIn, WaitInput and Return. EndSubSceneNotify resumes the
 * scene after the sale fetch and routes each sub-scene's end code. The menu field holds the chosen
 * submenu and is shared by StartScene, onMenuClick and createSubScene. setTitleBar reloads the
 * news cache that the title bar's news button and the announce window read.
 */
using System;
using UnityEngine;
using ObneRix.DataStream.ServerData.Shop;

public class ShopTop : ModeQuestMenu
{
	// submenu param
	public class SubParam
	{
		public Menu initialMenu;
		public SubParam(Menu menu = Menu.None_e)
		{
			this.initialMenu = menu;
		}
	}

	// menu define
	public enum Menu
	{
		None_e = 0,
		BuyMino_e,
		ExtendStock_e,
		ChangeSkillCoin_e,
		Announce_e,
	}

	// フェーズ
	private enum Phase
	{
		GetShopTopData_e = 0,
		MenuIn_e,
		WaitInput_e,
		Return_e,
	}

	private string topUIName = "ShopTop";

	// メンバ変数
	private GameObject topMenu = null;
	/// <summary>
	/// Starts at GetShopTopData_e, so the first UpdateScene requests sale info.
	/// </summary>
	private Phase phase = Phase.GetShopTopData_e;
	/// <summary>
	/// None_e means the top list is showing. On end code -1 this value becomes the exit code.
	/// </summary>
	private Menu menu = Menu.None_e;

	private UILabel legalMessage = null;				//警告メッセージ文言用
	/// <summary>
	/// Filled by setTitleBar. StartScene reads it only after calling setTitleBar.
	/// </summary>
	private SystemMenuNewInfoDataCache.NewInfoCache newInfoCache = null;		//おしらせ示すテキスト

	/// <summary>
	/// Only "buy_mino" and "extend_stock" map to a menu. Null, empty or any other string, such as
	/// "change_skill_coin", gives None_e.
	/// </summary>
	public static ShopTop.Menu GetMenuFromString(string menu)
	{
		if (string.IsNullOrEmpty(menu))
		{
			return ShopTop.Menu.None_e;
		}

		switch (menu)
		{
			case "buy_mino": return ShopTop.Menu.BuyMino_e;
			case "extend_stock": return ShopTop.Menu.ExtendStock_e;
		}

		return ShopTop.Menu.None_e;
	}

	// Use this for initialization
	protected override void AwakeScene()
	{
		// 起動時のUIは項目選択から始まる
		this.createMenuUI(this.topUIName);
		// The default branch of EndSubSceneNotify repeats the same y of -1.5, so keep the two in
		// step.
		Vector3 pos = this._uiTrs.position;
		pos.y = -1.5f;
		this._uiTrs.position = pos;
		this.hideMenu("change_skill_coin", false);
		this.hideMenu("badge_sale", false);

		// 項目選択開始
		this.menu = Menu.None_e;
	}

	// Use this for start
	protected override void StartScene()
	{
		// タイトル
		this.setTitleBar("title_shop");

		ModeQuestMenu.Param param = this.getIO<ModeQuestMenu.Param>();
		// If option is null or of another type, sub_param is null and the top menu opens normally.
		SubParam sub_param = param.option as SubParam;

		if (sub_param != null)
		{
			// Announce_e opens the news window instead of a submenu. It is reset to None_e so that
			// it fires only once.
			if (sub_param.initialMenu == Menu.Announce_e)
			{
				// お知らせ表示
				sub_param.initialMenu = Menu.None_e;

				if (this.newInfoCache != null)
				{
					this.createAnnounceWindow(this.newInfoCache._newsLog);
				}
			}
			else
			{
				// サブメニューへ移行
				this.menu = sub_param.initialMenu;
				// createSubScene hides the top menu. For None_e it returns false and changes
				// nothing.
				this.createSubScene();
			}
		}

		// システムチケットメッセージ更新
		ModeQuestMenu.ticker.setMessage("shop");
	}

	// Update is called once per frame
	protected override void UpdateScene()
	{
		switch (this.phase)
		{
			// The phase stays here until EndSubSceneNotify gets the GetCampaign result, calls
			// sceneResume and moves to MenuIn_e.
			case Phase.GetShopTopData_e:
				{
					// セール情報更新
					GetCampaign.Param param = new GetCampaign.Param(new GetCampaign.Request[] { });
					param.AddRequest(GetCampaign.Request.ShopSaleInfo_e);
					this.entrySubScene<GetCampaign>(param);
					scenePause();
					break;
				}
			case Phase.MenuIn_e:
				// Input stays disabled until the ease-in tween finishes.
				if (this.IsTween == true)
				{
					break;
				}
				this.allUIEnabled(true);	// アバター復活
				this.phase = Phase.WaitInput_e;
				break;

			case Phase.WaitInput_e:
				break;

			case Phase.Return_e:
				// Waits for the ease-out started by the home button, then exits with None_e.
				if (this.IsTween == true)
				{
					break;
				}

				menuExit(new SceneBase.EndResult((int)Menu.None_e));
				break;
		}
	}

	protected override void DestroyScene()
	{
		base.DestroyScene();

		// Turns back on the button animation that setTitleBar switches off when news exists.
		titleBar.ButtonAnimationEnabled = true;
	}

	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		Type type = endScene.GetType();

		if (typeof(GetCampaign) == type)
		{
			initSaleInfo();
			sceneResume();

			// When StartScene has already opened a sub-scene, the top menu stays hidden and does
			// not ease in.
			if (this.menu == Menu.None_e)
			{
				easeInUI();
			}

			phase = Phase.MenuIn_e;
		}
		else if (typeof(ImageDialogConverter) == type)
		{
			// おしらせウインドウ
			if (this.createAnnounceDialog(result as ImageDialogConverter.Result) == false)
			{
				// The UI is re-enabled here only when no dialog was created. Otherwise
				// OnCloseAnnounceDialog re-enables it when the dialog closes.
				this.allUIEnabled(true);	// アバター復活
			}
		}
		else
		{
			playMainMenuBGM();

			// End code -1 leaves the shop and reports the current menu. Code 9 switches to buying.
			// Any other code restores the top menu and fetches sale data again.
			switch (result.EndCode)
			{
				case -1:
					this.menuExit(new SceneBase.EndResult((int)this.menu));
					break;

				case 9:
					this.menu = Menu.BuyMino_e;
					this.createSubScene();
					break;

				default:
					// 表示等を戻す
					this.setTitleBar("title_shop");
					if (this.topMenu != null)
					{
						Vector3 pos = this._uiTrs.position;
						pos.y = -1.5f;
						this._uiTrs.position = pos;
						VersionUtility.SetActive(this.topMenu, true);
						this.hideMenu("change_skill_coin", false);
						this.hideMenu("badge_sale", false);
						this.initSaleInfo();
					}

					this.menu = Menu.None_e;
					// Returning to GetShopTopData_e reloads the sale info, and the GetCampaign
					// result then eases the menu in again.
					this.phase = Phase.GetShopTopData_e;
					break;
			}
		}
	}

	// UIメニュー生成
	private void createMenuUI(string name)
	{
		if (this.topMenu != null)
		{
			// Any earlier instance is destroyed first, so only one menu UI exists.
			GameObject.Destroy(this.topMenu);
		}
		this.topMenu = this.loadUI(name);

		// 警告メッセージ文言取得
		this.legalMessage = this.findComponent<UILabel>(this.topMenu.transform, "legal/string");

		// The legal label starts empty and hidden until initSaleInfo finds a message.
		if (this.legalMessage != null)
		{
			this.legalMessage.text = string.Empty;
			this.hideMenu("legal", false);
		}

		this.createButtonMessage<ImageButton>(this.topMenu);

		// Every click under topMenu is routed to onMenuClick.
		this.setEventHandler(this.topMenu, UIMessage.Event.OnClick, this.onMenuClick);
		this.setMultiAspect();
	}

	void initSaleInfo()
	{
		SaleInfo saleInfo = ShopSaleInfo.GetSaleInfo();
		ProductExData[] saleList = ShopSaleInfo.GetAvailableSaleList();

		// With no sale, both the badge and the legal text are hidden, and the badge number is not
		// updated.
		if (saleInfo == null)
		{
			// セールが無い
			this.hideMenu("badge_sale", false);
			this.hideMenu("legal", false);
			return;
		}

		// 警告表示のトグル
		if (string.IsNullOrEmpty(saleInfo.message) == false)
		{
			this.legalMessage.text = saleInfo.message;
			this.hideMenu("legal", true);
		}
		else
		{
			this.hideMenu("legal", false);
		}

		// メニューロゴのトグル
		if (saleList != null)
		{
			// A non-null list shows the badge, even if the list is empty.
			this.hideMenu("badge_sale", true);
		}
		else
		{
			this.hideMenu("badge_sale", false);
		}

		ModeQuestMenu.mainMenu.updateBadgeNumber();
	}

	// サブシーン生成
	// @return true：生成した, false：生成不要
	private bool createSubScene()
	{
		bool success = false;
		if (this.menu == Menu.None_e)
		{
			return success;
		}
		// Hides the top list for every submenu except None_e, which returned above.
		VersionUtility.SetActive(this.topMenu, false);

		// タイトルバーにボタンが複数つく時があるのでいったん切る
		titleBar.SetButtonVisible(false, false);
		titleBar.ButtonAnimationEnabled = true;

		switch (this.menu)
		{
			case Menu.BuyMino_e:
				// ミノ購入は共通パラメータ
				ModeQuestMenu.userStatus.Hide = false;
				// BuyMino reuses this scene's own IO parameter.
				this.entrySubScene<BuyMino>(this.getIO<Param>());
				SoundManager.PlaySE(SoundManager.SEID.ok_e);
				success = true;
				break;

			case Menu.ExtendStock_e:
				// ストック枠拡張は共通パラメータ
				this.entrySubScene<ExtendStock>(this.getIO<Param>());
				SoundManager.PlaySE(SoundManager.SEID.decide_e);
				success = true;
				break;

			case Menu.ChangeSkillCoin_e:
				success = true;
				break;
		}

		return success;
	}

	// メニューを消す
	private void hideMenu(string path, bool isShow)
	{
		// The path is relative to topMenu, and a missing child is ignored. isShow set to true
		// shows the child.
		Transform trs = this.topMenu.transform.Find(path);

		if (null != trs)
		{
			VersionUtility.SetActive(trs.gameObject, isShow);
		}
	}

	// タイトルバーを生成（おしらせボタン実装）
	private void setTitleBar(string titleName)
	{
		// 念のためnewInfoCacheの読み込みはここでも行う
		if (SystemMenuNewInfoDataCache.LoadData(SystemMenuNewInfoDataCache.NewsMenuId.Shop_e))
		{
			this.newInfoCache = SystemMenuNewInfoDataCache.getNewInfoCache(5); //データチェック済みな状態の、自クラス固有のキャッシュを取得
		}
		else
		{
			this.newInfoCache = new SystemMenuNewInfoDataCache.NewInfoCache();
			// The new empty cache is also stored in the shared static field.
			SystemMenuNewInfoDataCache.newInfoCache = this.newInfoCache;
		}

		this.newInfoCache = GetNews.UpdateNewsInfo(this.newInfoCache, SystemMenuNewInfoDataCache.NewsMenuId.Shop_e);

		// When news exists, the title bar gets the news button on the right with button animation
		// off.
		if ((this.newInfoCache._newsLog != null) && (this.newInfoCache._newsLog.Length > 0))
		{
			this.initTitleBar(titleName, titleButtonDelegate, true, true);
			titleBar.ButtonAnimationEnabled = false;
			titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.news_e);
		}
		else
		{
			this.initTitleBar(titleName, titleButtonDelegate, true, false);
		}

		titleBar.SetButtonString(MenuTitleBar.Button.left_e, MenuTitleBar.Kind.home_e);
	}

	private void createAnnounceWindow(string message)
	{
		ImageDialogConverter.Param param = new ImageDialogConverter.Param();
		param.originalText = message;

		this.entrySubScene<ImageDialogConverter>(param);
	}

	// メニュー選択時
	private bool onMenuClick(UIMessage instance, object obj)
	{
		GameObject target = instance.gameObject;
		// The clicked object's name picks the menu. An unmatched name keeps the current value,
		// normally None_e, so createSubScene returns false.
		string name = target.name;

		switch (name)
		{
			// ミノ購入
			case "buy_mino":
				this.menu = Menu.BuyMino_e;
				break;

			// ストック枠拡張
			case "extend_stock":
				this.menu = Menu.ExtendStock_e;
				break;

			// スキルコイン変更を追加
			case "change_skill_coin":
				this.menu = Menu.ChangeSkillCoin_e;
				break;
		}

		return this.createSubScene();
    }

	// @return 処理したか
	private bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
	{
		bool ret = false;

		switch (buttonSide)
		{
			case MenuTitleBar.Button.left_e:
				// Home is ignored outside WaitInput_e, for example during the sale fetch or the
				// ease-in.
				if (this.phase != Phase.WaitInput_e)
				{
					break;
				}

				this.easeOutUI();
				this.phase = Phase.Return_e;
				ret = true;
				break;

			case MenuTitleBar.Button.right_e:
				// With no cache, the window shows the localized "AnnounceError" text, or an empty
				// string when Localization has no instance.
				if (this.newInfoCache != null)
				{
					this.createAnnounceWindow(this.newInfoCache._newsLog);
				}
				else
				{
					Localization local = Localization.instance;
					string message = string.Empty;

					if (local != null)
					{
						message = local.Get("AnnounceError");
					}

					this.createAnnounceWindow(message);
				}
				ret = true;
				break;
		}

		return ret;
	}

	// いろんなUI全有効/無効
	private void allUIEnabled(bool flg)
	{
		if (null != this.topMenu)
		{
			this.enabledEvent(this.topMenu, flg);
		}

		if (null != ModeQuestMenu.mainMenu)
		{
			mainMenu.ButtonEnabled = flg;
		}

		if (null != ModeQuestMenu.userStatus)
		{
			ModeQuestMenu.userStatus.AvatarEnabled = flg;
		}

		if (null != ModeQuestMenu.titleBar)
		{
			// Only buttons that are visible have their enabled state changed.
			if (true == titleBar.IsButtonVisible(MenuTitleBar.Button.left_e))
			{
				titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, flg);
			}

			if (true == titleBar.IsButtonVisible(MenuTitleBar.Button.right_e))
			{
				titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, flg);
			}
		}
	}

	protected override void OnCloseAnnounceDialog(UIMessage instance, object obj)
	{
		this.allUIEnabled(true);

		// Restores the top menu after the news dialog, applying the same resets as the default
		// branch of EndSubSceneNotify.
		VersionUtility.SetActive(this.topMenu, true);
		this.hideMenu("change_skill_coin", false);
		this.hideMenu("badge_sale", false);

		this.initSaleInfo();

		this.enabledEvent(this.topMenu, true);
	}

	// マルチアスペ対応
	protected override void setMultiAspect()
	{
		SceneBase._screen.setMultiAspectTop(this.topMenu);
	}
}
