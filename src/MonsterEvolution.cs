#if !UNITY_4_5 && !UNITY_4_6 && !UNITY_4_7
#define USE_OFFICIAL_NGUI
#endif

using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class MonsterEvolution : ModeQuestMenu
{
	//! 進化合成API名
	private const string apiNameEvo = "EvolutionCombineMonster";
	//! 最大素材選択数
	private const int maxSelectItem = 5;
	private const string strSuccsess = "succsess";
	private const string strGreatSuccsess = "great_succsess";
	private const string strSuperGreatSuccsess = "super_great_succsess";
	private const string dlgkey_confirm			= "confirm";
	private const string dlgkey_need_money		= "need_coin";
	private const string dlgkey_confirm_rare	= "confirm_rare";
	private const string dlgkey_combine_miss	= "combine_miss";
	private const string dlgkey_need_monster	= "need_monster";
	private const string dlgkey_need_monster_level = "need_monster_level";
	private const string dlgkey_need_team_cost	= "need_team_cost";
	private const string dlgkey_material_in_deck = "material_in_deck";
	private const string dlgkey_confirm_rare_arousal = "confirm_rare_arousal";

	/// <summary>
	/// メッセージでーブル
	/// </summary>
	public enum DlgMessage
	{
		confirm_e,
		need_coin_e,
		confirm_rare_e,
		need_material_e,
		need_monster_level_e,
		need_team_cost_e,
		material_in_deck_e,
		confirm_rare_arousal_e,
	}
	
	/// <summary>
	/// 合成進行
	/// </summary>
	public enum Phase
	{
		waitDisplay_e,
		Display_e,
		SelectHome_e,
		SelectBase_e,
		SelectMaterial_e,
		Confirm_e,
		ServerAccess_e,
		ExecuteSetup_e,
		Execute_e,
		Result_e,
		ResultWait_e,
		DispMonster_e,
		DispResultMonster_e,
		CheckApiError_e,
		FadeOut_e,
	}
	private Phase phase;
	private PacketBase packet;

	private enum ServerAccessStep
	{
		EvolutionCombine_e, //! 進化合成API
		SetTotalPower_e,
		End_e,
		Error_e,
	}
	private ServerAccessStep serverAccessStep;
	//! サーバーアクセス中
	private bool isServerAccess = false;

	/// <summary>
	/// 親プレハブ
	/// </summary>
	private GameObject combineHome = null;
	/// <summary>
	/// 進化前
	/// </summary>
	private CombineInfo windowBefore = null;
	/// <summary>
	/// 進化後
	/// </summary>
	private CombineInfo windowAfter = null;
	/// <summary>
	/// コイン経験値
	/// </summary>
	private CombineCoinExp windowCoinExp = null;
	/// <summary>
	/// 全選択ボタン
	/// </summary>
	private GameObject buttonAllSelectObject = null;

	//! マスク
	private GameObject mask1Object = null;
	private GameObject mask2Object = null;
	//! マスクフラグ
	private bool mask1Flag = false;
	private bool mask2Flag = false;

	//! エラーマーク
	private GameObject errorLevelObject = null;
	private GameObject errorMaterialObject = null;

	/// <summary>
	/// メッセージデリゲート
	/// </summary>
	private UIMessageRoot messRoot;

	/// <summary>
	/// 進化合成API結果
	/// </summary>
	[System.Serializable]
	public class EvolutionCombineMonster
	{
		public uint evo_monster_id;
		public int evo_monster_data_level;
		public int evo_monster_data_exp;
		public int evo_monster_data_skill_id_leader;
		public int evo_monster_data_skill_id_use;
		public uint evo_monster_data_skill_lv_use;
		public int evo_monster_data_skill_exp_use;
		public uint money;
		public int cost;
		public string delete_monster_ids;
	}

	/// <summary>
	/// 素材用表示オブジェクト格納用クラス
	/// </summary>
	private class MaterialInfo
	{
        public GameObject go;					// 画像オブジェクト
		public MonsterFrame frame;
	}

	/// <summary>
	/// 素材モンスターIDと数
	/// </summary>
	private class MasterMaterialData
	{
		public uint monsterId;
		public uint monsterNum;

		public MasterMaterialData(uint id, uint num)
		{
			monsterId = id;
			monsterNum = num;
		}
	}

	/// <summary>
	/// 素材スロットとの衝突判定を行うために使用
	/// </summary>
	private MaterialInfo materialSlot;
	private MaterialInfo[] materialInfo = new MaterialInfo[maxSelectItem];

	//! モンスター画面
	private MonsterDisplay dispMonster = null;
	//! 合成演出
	private MonsterCombineShowTime monsShowTime = null;

	//! ---共通情報--- 
	//! ベースモンスター
	private UserMonsterData.Info monsFrom;
	//! 進化結果のモンスター
	private UserMonsterData.Info monsTo;
	//! 必要ゴールド
	private int needCoin;
	//! 素材モンスターの情報
	private List<UserMonsterData.Info> materials;
	//! 選択したデータ
	private EvolutionCombineData.Info evolutionInfo;
	//! @brief データの更新前のステータスを保持
	private MonsterDisplay.PreInfo preInfo;
	//! @brief サーバーの結果を保持
	private EvolutionCombineMonster serverResult = null;
	//! @brief サーバーとの通信直後に保持
	private UserMonsterData.Info monsFromSrc = null;
	//! @brief 進化合成の進化が可能
	private bool isEvolutionEnable = false;
	//! 編成中表示プレハブ
	private UnityEngine.Object _underUsePrefab = null;

	/// <summary>
	/// メッセージキャラクターテーブル
	/// </summary>
	private static string[] _dlgKey =
	    {
	        "doYouCompose",								// 確認
	        "doYouSellMonster",							// ゴールド不足
	        "doYouUseMonsterAsMaterial",				// 神以上確認
	        "needMaterialMonster",						// 素材一体不足
	        "errMesShortageMonsterLevel",				// 進化必要Lv満たさず
	        "needTeamCost",					// 育成費上限超過
	        "materialInDeck", // 素材が編成中のモンスター
	        "doYouUseMonsterAsMaterialArousal",		// 神以上＆覚醒済み確認
	    };

	/// <summary>
	/// マスク１状態制御
	/// </summary>
	private bool Mask1
	{
		get
		{
			return mask1Flag;
		}

		set
		{
			mask1Flag = value;

			GUIManager.SetWidgetEnabled<UIWidget>(mask1Object, mask1Flag);

			if (mask1Object != null)
			{
				BoxCollider[] colliders = VersionUtility.GetComponentsInChildren<BoxCollider>(mask1Object);
				if (colliders != null)
				{
					Array.ForEach(colliders, (coll) => { coll.enabled = mask1Flag; });
				}
			}
		}
	}

	/// <summary>
	/// マスク２状態制御
	/// </summary>
	private bool Mask2
	{
		get
		{
			return mask2Flag;
		}

		set
		{
			mask2Flag = value;

			GUIManager.SetWidgetEnabled<UIWidget>(mask2Object, mask2Flag);

			if (mask2Object != null)
			{
				BoxCollider[] colliders = VersionUtility.GetComponentsInChildren<BoxCollider>(mask2Object);
				if (colliders != null)
				{
					Array.ForEach(colliders, (coll) => { coll.enabled = mask2Flag; });
				}
			}
		}
	}

	/// <summary>
	/// Awake Scene
	/// </summary>
	protected override void AwakeScene()
	{
		this.packet = this.gameObject.AddComponent<PacketBase>();
		this.packet.Delegate = this.evolutionCombineDelegate;
		this._underUsePrefab = Singleton<GUIManager>.GetInstance().LoadUI("monster/UnderUse");
		this.createUI();
		this.phase = Phase.waitDisplay_e;
	}

	/// <summary>
	/// Start Scene
	/// </summary>
	protected override void StartScene()
	{
		this.initTitleBar(MonsterTop.TitleSpriteName(MonsterTop.EditMode.EvolutionCombine_e),
						  titleButtonDelegate,
						  true, true);

        ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, isEvolutionEnable);
        ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.composition_e);

        this.windowCoinExp.Coin = 0;
        this.windowCoinExp.Exp = 0;

        this.easeInUI();
	}

	/// <summary>
	/// Update Scene
	/// </summary>
	protected override void UpdateScene()
	{
		switch (this.phase)
		{
			case Phase.waitDisplay_e:
			this.toMainScene();
			break;

			case Phase.Display_e:
			break;

			case Phase.Confirm_e:
			break;

			case Phase.ServerAccess_e:
			this.serverAccessProc();
			break;

			case Phase.ExecuteSetup_e:
			this.createShowTime();
			break;

			case Phase.Execute_e:
			break;

			case Phase.Result_e:
			this.createResult();
			break;

			case Phase.ResultWait_e:
			break;

			case Phase.DispResultMonster_e:
			if (this.dispMonster == null)
			{
				break;
			}
			if (!this.dispMonster.IsTap)
			{
				break;
			}

			this.menuExit(new SceneBase.EndResult(1));
			break;

			case Phase.FadeOut_e:
			if (sceneIsFadeEnd())
			{
				this.sceneChange("Boot", bFadeInStart: true);
			}
			break;
		}
	}

	/// <summary>
	/// Destroy Scene
	/// </summary>
	protected override void DestroyScene()
	{

	}

	/// <summary>
	/// タイトルバーボタンデリゲート
	/// </summary>
	/// <param name="buttonSide">押されたボタンのサイド</param>
	/// <returns>処理完了したかどうか</returns>
	private bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
	{
		bool bComp = false;
		switch (buttonSide)
		{
			case MenuTitleBar.Button.left_e:
			bComp = this.backClick();
			break;
	        case MenuTitleBar.Button.right_e:
	            if (this.phase == Phase.Display_e)
	            {
	                checkCombine();
	                bComp = true;
	            }
	            break;
		}
		return bComp;
	}

	/// <summary>
	/// 進化ベース枠選択デリゲート
	/// </summary>
	/// <param name="instance">UIMessage</param>
	/// <param name="obj">ボタンから渡されてくる値</param>
	/// <returns>true:処理完了,false:スキップ</returns>
	private bool selectBaseSlotDelegate(UIMessage instance, System.Object obj)
	{
		if (this.phase != Phase.Display_e)
		{
			return false;
		}
		UserMonsterData.Info info = this.windowBefore.Info;
		if (info != null)
		{
			this.toMonsterDetail(info);
		}
		return true;
	}

	/// <summary>
	/// 進化素材枠選択デリゲート
	/// </summary>
	/// <param name="instance">UIMessage</param>
	/// <param name="obj">ボタンから渡されてくる値</param>
	/// <returns>true:処理完了,false:スキップ</returns>
	private bool selectMaterialSlotDelegate(UIMessage instance, System.Object obj)
	{
		if (this.phase != Phase.Display_e)
		{
			return false;
		}

		this.materialSlot = null;
		foreach (MaterialInfo info in this.materialInfo)
		{
            if (instance.gameObject == info.go)
			{
				this.materialSlot = info;
				break;
			}
		}
		if (this.materialSlot == null)
		{
			return false;
		}

		bool retVal = false;
		if (this.materialSlot != null && this.materialSlot.frame != null)
		{
			if (this.materialSlot.frame.Info != null)
			{
				toMonsterDetail(this.materialSlot.frame.Info);
				retVal = true;
			}
			else if (this.materialSlot.frame.MonsterInfo != null)
			{
				toMonsterDetail(this.materialSlot.frame.MonsterInfo);
				retVal = true;
			}
		}
		return retVal;
	}

	/// <summary>
	/// 進化後枠選択デリゲート
	/// </summary>
	/// <param name="instance">UIMessage</param>
	/// <param name="obj">ボタンから渡されてくる値</param>
	/// <returns>true:処理完了,false:スキップ</returns>
	private bool selectResultSlotDelegate(UIMessage instance, System.Object obj)
	{
		if (this.phase != Phase.Display_e)
		{
			return false;
		}
		UserMonsterData.Info info = this.windowAfter.Info;
		if (info != null)
		{
			toMonsterDetail(info);
			return true;
		}
		return false;
	}

	/// <summary>
	/// ダイアログデリゲート
	/// </summary>
	/// <param name="instance">DialogBoxBase</param>
	/// <param name="key">コール時のキー</param>
	/// <param name="buttonIdx">押されたボタン</param>
	private void dlgDelegate(DialogBoxBase instance, string key, int buttonIdx)
	{
	    GetUserData.Param param;

		switch (key)
		{
			case dlgkey_confirm:
			if (buttonIdx == 1)
			{
				instance.IsPlaySE = false;
				SoundManager.PlaySE(SoundManager.SEID.decide_e, 1f);
				//! 進化合成
				this.serverAccess();
			}
			else
			{
				this.allUIEnabled(true);
			}
			break;

			case dlgkey_need_money:
			if (buttonIdx == 1)
			{
				this.menuExit(new SceneBase.EndResult(-1));
			}
			else
			{
				this.allUIEnabled(true);
				this.menuExit(new SceneBase.EndResult(1));
			}
			break;

			case dlgkey_confirm_rare_arousal:
			case dlgkey_confirm_rare:
			if (buttonIdx == 1)
			{
				this.serverAccess();
			}
			else
			{
				this.allUIEnabled(true);
			}
			break;

			case dlgkey_combine_miss:
			if (0 == buttonIdx)
			{
				this.menuExit(new SceneBase.EndResult(MonsterTop.EndResult_RetryGetUser));
			}
			break;

			case dlgkey_need_monster:
			case dlgkey_need_monster_level:
			if (buttonIdx == 0)
			{
                param = new GetUserData.Param();
                param.AddRequest(GetUserData.Request.UserData_e);
                param.AddRequest(GetUserData.Request.UserMonsterData_e);
                this.entrySubScene<GetUserData>(param);
			}
			break;

			case dlgkey_need_team_cost:
			case dlgkey_material_in_deck:
			if (buttonIdx == 0)
			{
				this.allUIEnabled(true);
				this.menuExit(new SceneBase.EndResult(0));
			}
			break;

			default:
			this.allUIEnabled(true);
			break;
		}
	}

	/// <summary>
	/// 進化サーバーアクセスデリゲート
	/// </summary>
	/// <param name="resultCode">通信結果</param>
	/// <param name="result_data">バックしたデータ等</param>
	private void evolutionCombineDelegate(PacketBase.Result resultCode, string result_data)
	{
		this.isServerAccess = false;

		switch (resultCode)
		{
			case PacketBase.Result.success_e:
				try
				{
                    EvolutionCombineMonster result
                          = this.packet.Server.JsonDecode<EvolutionCombineMonster>(result_data);
					this.serverResult = result;

                    // NEW付け処理----------------
                    UserMonsterData.CheckAddedNewMonster(monsFrom.id, result.evo_monster_id);
                    mainMenu.setBadgeNumber(MainMenu.Button.button_monster, SystemData.State._newHaveMonsterNum);
                    // --------------------------

					UserData.Money = result.money;

					// 直で UserStatus に渡します。
					ModeQuestMenu.userStatus.Status = UserData.info;

					this.preInfo = new MonsterDisplay.PreInfo(this.monsFrom);
					this.monsFromSrc = new UserMonsterData.Info(this.monsFrom);	// 結果演出用に残しておく

					this.monsFrom.monsterId = result.evo_monster_id;
					this.monsFrom.level = result.evo_monster_data_level;
					this.monsFrom.exp = result.evo_monster_data_exp;
					this.monsFrom.skillIdLeader = result.evo_monster_data_skill_id_leader;
					this.monsFrom.SkillUseID = result.evo_monster_data_skill_id_use;
					this.monsFrom.skillLvUse = result.evo_monster_data_skill_lv_use;
					this.monsFrom.skillExpUse = (uint)result.evo_monster_data_skill_exp_use;
					MonsterLibraryDiscoveryFlagLocal.SetFlag(this.monsFrom.monsterId);

					UserMonsterData.InitMonsterInfo(this.monsFrom);
					this.serverAccessStep = ServerAccessStep.SetTotalPower_e;
				}
				catch (Exception e)
				{
					Debug.LogError(e);
					Debug.Break();

					this.menuExit(new SceneBase.EndResult(MonsterTop.EndResult_RetryGetUser));
				}
			break;

			case PacketBase.Result.need_money_e:
            {
                GetUserData.Param param = new GetUserData.Param();
                param.AddRequest(GetUserData.Request.UserData_e);
                this.entrySubScene<GetUserData>(param);
				this.serverAccessStep = ServerAccessStep.Error_e;
            }
			break;

			case PacketBase.Result.need_monster_e:
			sceneDialogBox(_dlgKey[(int)DlgMessage.need_material_e],
						this.dlgDelegate,
						dlgkey_need_monster, string.Empty);
			this.serverAccessStep = ServerAccessStep.Error_e;
			break;

			case PacketBase.Result.need_monster_level_e:
			sceneDialogBox(_dlgKey[(int)DlgMessage.need_monster_level_e],
						this.dlgDelegate,
						dlgkey_need_monster_level, string.Empty);
			this.serverAccessStep = ServerAccessStep.Error_e;
			break;

			default:
			this.entrySubScene<NetworkErrorHandler>(this.packet);
            this.serverAccessStep = ServerAccessStep.Error_e;
			break;
		}
	}

	/// <summary>
	/// トータルパワー更新サーバーアクセスデリゲート
	/// </summary>
	/// <param name="resultCode">通信結果</param>
	/// <param name="result_data">バックしたデータ等</param>
	private void setTotalPowerDelegate(PacketBase.Result resultCode, string result_data)
	{
		this.isServerAccess = false;

		if (resultCode == PacketBase.Result.success_e) {
            this.serverAccessStep = ServerAccessStep.End_e;
        } else {
			this.entrySubScene<NetworkErrorHandler>(this.packet);
            this.serverAccessStep = ServerAccessStep.Error_e;
        }
    }

	/// <summary>
	/// サブシーン返りシーン
	/// </summary>
	/// <param name="endScene">サブシーン</param>
	/// <param name="result">サブシーン終了時リザルト</param>
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		var t = endScene.GetType();
		var endCode = result.EndCode;

		if (t == typeof(NetworkErrorHandler))
		{
			if (endCode == -1 || endCode == 3)
			{
				this.menuExit(new SceneBase.EndResult(1));
			}
			else if (endCode == 2)
			{
				ModeQuestMenu.userStatus.Status = UserData.info;
				allUIEnabled(true);
				this.menuExit(new SceneBase.EndResult(1));
			}
		}
		else if (t == typeof(GetUserData))
		{
			// 直で UserStatus に渡します。
			ModeQuestMenu.userStatus.Status = UserData.info;

			if (this.packet.result == PacketBase.Result.need_money_e)
			{
				if (UserData.Money < this.needCoin)
				{
					this.allUIEnabled(true);
					this.sceneDialogBox(_dlgKey[(int)DlgMessage.need_coin_e], this.dlgDelegate,
							dlgkey_need_money, string.Empty);
				}
				else
				{
					this.packet.retry();
				}
			}
			else if ((this.packet.result == PacketBase.Result.need_monster_e) ||
					(this.packet.result == PacketBase.Result.need_monster_level_e))
			{
				this.allUIEnabled(true);
				this.menuExit(new SceneBase.EndResult(1));
			}
		}
	}

	/// <summary>
	/// 戻るボタン
	/// </summary>
	/// <returns>戻りステータス</returns>
	private bool backClick()
	{
		switch (this.phase)
		{
			case Phase.DispResultMonster_e:
			this.menuExit(new SceneBase.EndResult(1));
			break;

			case Phase.DispMonster_e:
				if (this.dispMonster != null)
				{
					this.dispMonster.Exit();
					this.dispMonster = null;
				}
	            ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, true);
                ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e,
                                                      this.isEvolutionEnable);
				this.toMainScene();
			break;

			case Phase.SelectBase_e:
			case Phase.SelectMaterial_e:
			this.toMainScene();
			break;

			case Phase.ServerAccess_e:
			break;

			case Phase.Display_e:
			this.menuExit(new SceneBase.EndResult(0));
			break;

			default:
			this.toMainScene();
			break;
		}
		return true;
	}

	/// <summary>
	/// UI生成
	/// </summary>
	private void createUI()
	{
        MonsterFrame.EventEnabled = true;
        MonsterFrame.QuestEnabled = true;

		this.combineHome = loadUI("monster_gousei_main");
		Transform trans = this.combineHome.transform;
		trans.localPosition = new Vector3(0, 0, 15);
		this.windowBefore = trans.Find("WindowBefore").gameObject.AddComponent<CombineInfo>();
		this.windowAfter = trans.Find("WindowAfter").gameObject.AddComponent<CombineInfo>();
		this.windowCoinExp = trans.Find("WindowCoinExp").gameObject.AddComponent<CombineCoinExp>();

		this.windowBefore.SetChangeForm(true);
		this.windowAfter.SetChangeForm(true);

		this.mask1Object = trans.Find("Mask1").gameObject;
		this.mask2Object = trans.Find("Mask2").gameObject;

		this.buttonAllSelectObject = trans.Find("button_allselect").gameObject;
		GUIManager.SetWidgetEnabled<UIWidget>(this.buttonAllSelectObject, false);
		GUIManager.SetColliderEnabled<BoxCollider>(this.buttonAllSelectObject, false);

		this.windowBefore.ActiveButton = true;
		this.windowAfter.ActiveButton = false;

		//! エラーマーク
		this.errorLevelObject = trans.Find("ErrorLevel").gameObject;
		this.errorMaterialObject = trans.Find("ErrorMaterial").gameObject;
		GUIManager.SetWidgetEnabled<UIWidget>(this.errorLevelObject, false);
		GUIManager.SetWidgetEnabled<UIWidget>(this.errorMaterialObject, false);

		//! マスク初期化
		this.Mask1 = false;
		this.Mask2 = false;

		this.messRoot = this.gameObject.AddComponent<UIMessageRoot>();
		this.messRoot.CallInitialize();

		// 進化元
		UIMessageManager.BindButtonMessage<ImageButton>(this.messRoot,
													this.windowBefore.gameObject,
													null,
													this.selectBaseSlotDelegate);

		// 素材
		GameObject parentGameObject = trans.Find("WindowMaterial").gameObject;
		Transform parentTransform = parentGameObject.transform;
		{
			Transform charTransform;
			MaterialInfo materialInfo;
			for (int i = 0; i < maxSelectItem; i++)
			{
				materialInfo = new MaterialInfo();
				charTransform = parentTransform.Find(string.Format("monster{0:00}", i + 1));

				materialInfo.frame = SceneBase._guiMng.CreateMonsterFrame<MonsterFrame>(charTransform.parent, charTransform);
				materialInfo.go = materialInfo.frame.gameObject;

				this.materialInfo[i] = materialInfo;
			}
		}
		UIMessageManager.BindButtonMessage<ImageButton>(this.messRoot, parentGameObject, null, this.selectMaterialSlotDelegate);

		// 結果
		UIMessageManager.BindButtonMessage<ImageButton>(this.messRoot,
		    this.windowAfter.gameObject,
		    null,
		    this.selectResultSlotDelegate);

        MonsterFrame.EventEnabled = false;
        MonsterFrame.QuestEnabled = false;

        // マルチアスペクト対応
        setMultiAspect();
    }

	/// <summary>
	/// 合成演出生成
	/// </summary>
	protected void createShowTime()
	{
        ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);
		SoundManager.PlaySE(SoundManager.SEID.decide_e, 1f);

		monsShowTime = this.entrySubScene<MonsterCombineShowTime>
		    (new MonsterCombineShowTime.Param(monsFromSrc, materials.ToArray(),
			new MonsterCombineShowTime.OnInitScean(onInitScean)));
		monsShowTime.SetFinishDelegate(new MonsterCombineShowTime.OnFinish(onFinish));
		monsShowTime.SetZoomModelInfo(2.0f, 4.0f);

		this.setHomeVisible(false);
		// 戻るボタン消去
        ModeQuestMenu.titleBar.SetButtonEnable(false);
		ModeQuestMenu.mainMenu.ButtonEnabled = false;

        ModeQuestMenu.userStatus.AvatarEnabled = false;

		phase = Phase.Execute_e;
	}

	/// <summary>
	/// 合成演出シーンInitコールバック
	/// </summary>
    public void onInitScean()
    {
		this.setCommonViewVisible(false);
    }

	/// <summary>
	/// 合成演出終了コールバック
	/// </summary>
    public void onFinish()
    {
		this.setCommonViewVisible(true);

		Destroy(this.monsShowTime.gameObject);

		phase = Phase.Result_e;
    }

	/// <summary>
	/// 進化結果表示
	/// </summary>
	private void createResult()
	{
		UserMonsterData.InitMonsterInfo(this.monsFrom);

		this.removeMaterialMonster();

		ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);
        // ボタンは押せなくするが、演出うちきりの時いらなくなる。
		ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, false);

		this.toMonsterResultDetail(this.monsFrom, true);

		this.setWhiteFadeIn(0.5f);
		SoundManager.PlayJingle(SoundManager.JingleID.result_combine_e, true);
        ModeQuestMenu.userStatus.AvatarEnabled = false;
	}

	/// <summary>
	/// 合成チェック
	/// </summary>
	private void checkCombine()
	{
	    string        key = _dlgKey[(int)DlgMessage.confirm_e];
	    string dlgFuncKey = dlgkey_confirm;

	    // ---バグ226(1)対応 余剰スコアに包含されてるか検査---
	    // 素材にサポートモンスターがあるか
	    bool isUsingSupport = false;
	    // 神があるか
	    bool isIncludingRare = false;
	    // アルーブ解放済み神があるか
	    bool isIncludingRareArousal = false;
	    // チーム包含モンスター(素材含む)
	    bool isIncludingTeamMonster = false;
	    // base cost comp
	    bool isOverMaxTeamCost = false;
	    // total new cost
	    int totCost = 0;
	    // plus cost
	    int plusCost = 0;

	    UserMonsterData.Info minfoWork;
	    MonsterData.Info mdataWork;

	    var count = UserData.DeckMaxNum;
	    for (int id = 0; id < count; id++)
	    {
	        ulong[] deck = UserData.GetDeck(id);
	        totCost = 0;
	        plusCost = 0;
	        isUsingSupport = false;

	        for (int index = 0; index < deck.Length; index++)
	        {
	            if (deck[index] > 0)
	            {
	                minfoWork = UserMonsterData.GetMonster(deck[index]);
	                if (minfoWork != null)
	                {
	                    mdataWork = MonsterData.GetMonster(minfoWork.monsterId);
	                    if (mdataWork != null)
	                        totCost += mdataWork.cost;
	                }

	                // base monster is included this team?
	                if (deck[index] == this.monsFrom.id)
	                {
	                    isUsingSupport = true;

	                    // ここで足される最大値算出
	                    plusCost = MonsterData.GetMonster(monsTo.monsterId).cost -
	                        MonsterData.GetMonster(monsFrom.monsterId).cost;
	                }

	                // 素材が、包含されてるか！！
	                foreach (UserMonsterData.Info mons in materials)
	                {
	                    if (mons != null)
	                    {
	                        // 神があるか？
	                        if (mons.mstData.rare >= 3)
	                            isIncludingRare = true;

	                        if (mons.id == deck[index])
	                            isIncludingTeamMonster = true;
	                    }
	                }
	            }
	        }

	        // -チーム包含かどうか、一体でも満たせばいい
	        if (isUsingSupport && UserData.MaxCost < totCost+plusCost)
	        {
	            // overflow!!
	            isOverMaxTeamCost = true;
	            break;
	        }
	    }
	    // ---ここまで---

	    // ###上から処理優先順位###

	    // チーム包含されてる素材を除外したらアウト
	    if (isIncludingTeamMonster)
	    {
	        key         = _dlgKey[(int)DlgMessage.material_in_deck_e];
	        dlgFuncKey = dlgkey_material_in_deck;
	    }
	    else if (isOverMaxTeamCost) // 育成費超えたらアウト
	    {
	        key         = _dlgKey[(int)DlgMessage.need_team_cost_e];
	        dlgFuncKey = dlgkey_need_team_cost;
	    }
	    else if (UserData.Money < this.needCoin) // お金足りなかったらアウト
	    {
	        key         = _dlgKey[(int)DlgMessage.need_coin_e];
	        dlgFuncKey = dlgkey_need_money;
	    }
	    else if (isIncludingRare) // 神があったときの警告
	    {
	        // アルーブ解放済みかどうかで読み分け
	        if (0 < monsFrom.arousal)
	        {
	            key         = _dlgKey[(int)DlgMessage.confirm_rare_arousal_e];
	            dlgFuncKey = dlgkey_confirm_rare_arousal;
	        }
	        else
	        {
	            key         = _dlgKey[(int)DlgMessage.confirm_rare_e];
	            dlgFuncKey = dlgkey_confirm_rare;
	        }
	    }
	    
	    sceneDialogBox(key, dlgDelegate, dlgFuncKey);
	}

	/// <summary>
	/// 合成後のトータルパワー更新チェック
	/// </summary>
	/// <returns>true:サーバアクセス発生/false:発生しない</returns>
	private bool checkTotalPowerUpdate()
	{
		if (monsFrom == null) {
			return false;
		}

		ulong[] deck = UserData.GetDeck(-1);
		bool isPartyMan = false;
		foreach (ulong i in deck) {
			if (i == monsFrom.id) {
				isPartyMan = true;
			}
		}
		if (!isPartyMan) {
			return false;
		}

		return TeamTotalPower.UpdateTotalPower(-1);
	}

    /// <summary>
    /// サーバーアクセス開始
    /// </summary>
    private void serverAccessProc()
    {
        if (this.isServerAccess)
        {
            return;
        }

        switch (this.serverAccessStep)
        {
            case ServerAccessStep.EvolutionCombine_e:
            this.callEvolutionCombine();
            break;

            case ServerAccessStep.SetTotalPower_e:
			if (!checkTotalPowerUpdate()) {
				this.serverAccessStep = ServerAccessStep.End_e;
			} else {
				this.callSetTotalPower();
			}
			break;

            case ServerAccessStep.End_e:
            this.sceneExitServerAccess();
            this.phase = Phase.ExecuteSetup_e;
            break;
        }
    }

    /// <summary>
    /// サーバーアクセス
    /// </summary>
    private void serverAccess()
    {
        this.sceneEnterServerAccess();
        this.allUIEnabled(false);
        this.phase = Phase.ServerAccess_e;
        this.serverAccessStep = ServerAccessStep.EvolutionCombine_e;
    }

    /// <summary>
    /// 進化合成サーバーアクセス
    /// </summary>
    private void callEvolutionCombine()
    {
        string[] ids = new string[this.materials.Count];
        int idx = 0;
        foreach (var info in this.materials)
        {
            ids[idx++] = info.id.ToString();
        }
        string idss = string.Join("*", ids);

        this.packet.InitPacket();
        this.packet.SetParam("base_id", monsFrom.id.ToString());
        this.packet.SetParam("ids", idss);
        this.packet.SetParam("combine_info_id", evolutionInfo.evolutionCombineInfoId);
        this.packet.post(apiNameEvo, false, false, null, false);
        this.packet.Delegate = this.evolutionCombineDelegate;

        this.isServerAccess = true;
    }

	/// <summary>
	/// トータルパワー更新サーバーアクセス
	/// </summary>
	private void callSetTotalPower()
	{
		this.packet.InitPacket();
		this.packet.SetParam("total_power", TeamTotalPower.GetCurrentTotalPower());
		this.packet.post("SetTotalPower", false, false);
		this.packet.Delegate = this.setTotalPowerDelegate;
		this.isServerAccess = true;
	}

	/// <summary>
	/// 情報セット
	/// </summary>
	/// <param name="einfo">選択した進化合成データ</param>
	/// <param name="baseInfo">ベースモンスター情報</param>
	/// <param name="materialsList">素材リスト</param>
	public void setInfo(EvolutionCombineData.Info einfo, UserMonsterData.Info baseInfo, List<UserMonsterData.Info> materialsList)
	{
		this.evolutionInfo = einfo;
		this.materials = materialsList;
	    int max = UserData.DeckMaxNum;

		// 素材モンスターチェック
		bool materialCheck = true;

	    this.isEvolutionEnable = false;
		this.monsFrom = baseInfo;
		this.windowBefore.Info = baseInfo;
		for (int i = 0; i < this.materialInfo.Length; i++)
		{
			uint materialMonsterId;
			switch (i)
			{
				case 0: materialMonsterId = einfo.materialMonster_1Id; break;
				case 1: materialMonsterId = einfo.materialMonster_2Id; break;
				case 2: materialMonsterId = einfo.materialMonster_3Id; break;
				case 3: materialMonsterId = einfo.materialMonster_4Id; break;
				case 4: materialMonsterId = einfo.materialMonster_5Id; break;
				default: materialMonsterId = 0; break;
			}

			if (materialMonsterId > 0 && i < this.materials.Count)
			{
				if (this.materials[i] != null)
				{
					this.materialInfo[i].frame.Info = this.materials[i];
					if (this.materials[i].favorite) {
						this.materialInfo[i].frame.Mask = true;
						this.materialInfo[i].frame.MyFavorite = true;
						materialCheck = false;
					}

                    for (int index = 0; index < max; index++)
                    {
                        ulong[] deck = UserData.GetDeck(index);
                        foreach (ulong ln in deck)
                        {
                            var monsterId = (uint)ln;
                            if (monsterId == materials[i].id)
                            {
                                this.materialInfo[i].frame.Mask = true;
                                GameObject dispUU = UnityEngine.Object.Instantiate(this._underUsePrefab) as GameObject;
                                Vector3 lpos = dispUU.transform.localPosition;
                                Vector3 lscale = dispUU.transform.localScale;
                                dispUU.transform.parent = this.materialInfo[i].frame.transform;
                                dispUU.transform.localPosition = lpos;
                                dispUU.transform.localScale = lscale;
                                materialCheck = false;
                                break;
                            }
                        }
                    }
				}
				else
				{
					this.materialInfo[i].frame.MonsterInfo = MonsterData.GetMonster(materialMonsterId);
					this.materialInfo[i].frame.Mask = true;
					materialCheck = false;
				}
				this.materialInfo[i].frame.FrameViewMode = MonsterFrame.ViewMode.detail_e;
			}
			else
			{
				this.materialInfo[i].frame.FrameViewMode = MonsterFrame.ViewMode.normal_e;
				this.materialInfo[i].frame.Info = null;
			}
		}

		//! 必要レベルチェック
		bool levelCheck = true;
		levelCheck = monsFrom.level >= evolutionInfo.level;
		GUIManager.SetWidgetEnabled<UIWidget>(errorLevelObject, !levelCheck);

		GUIManager.SetWidgetEnabled<UIWidget>(errorMaterialObject, !materialCheck);

		this.isEvolutionEnable = levelCheck ? materialCheck : false;
        ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, this.isEvolutionEnable);
	}

	/// <summary>
	/// ホーム表示設定
	/// </summary>
	/// <param name="sw">表示設定</param>
	private void setHomeVisible(bool sw)
	{
		VersionUtility.SetActive(this.combineHome, sw);
		this.messRoot.IsEnabled = sw;
	}

	/// <summary>
	/// 素材モンスターをユーザーデータから削除
	/// </summary>
	private void removeMaterialMonster()
	{
		foreach (MaterialInfo materialInfo in this.materialInfo)
		{
            if (materialInfo.frame == null || materialInfo.frame.Info == null)
			{
				continue;
			}
			UserMonsterData.RemoveMonster(materialInfo.frame.Info.id);
		}
	}

	/// <summary>
	/// ホーム画面へ遷移
	/// </summary>
	private void toMainScene()
	{
		this.calcEvolutionCombine();
		this.setHomeVisible(true);
		ModeQuestMenu.mainMenu.Hide = false;
		ModeQuestMenu.mainMenu.ButtonEnabled = true;
        ModeQuestMenu.userStatus.AvatarEnabled = true;
		ModeQuestMenu.ticker.setMessage("announceEvolutionAction");
		this.phase = Phase.Display_e;
	}

	/// <summary>
	/// モンスター画面(結果用)
	/// </summary>
	/// <param name="minfo">表示するモンスター</param>
	/// <param name="bAddEffect">演出を付けるかどうか</param>
	private void toMonsterResultDetail(UserMonsterData.Info minfo, bool bAddEffect)
	{
		this.setHomeVisible(false);

		int effectFlag;
		int effectInitSE;

		if (bAddEffect)
		{
			//! エフェクト設定
			if (serverResult != null)
			{
				//! 成功演出
				if (serverResult.evo_monster_data_level < 3)
				{
					//! 進化失敗
					effectFlag = 0;
				}
				else if (serverResult.evo_monster_data_level == 3 || serverResult.evo_monster_data_level == 4)
				{
					//! 進化成功
					effectFlag = 1;
				}
				else if (serverResult.evo_monster_data_level == 5 || serverResult.evo_monster_data_level == 6)
				{
					//! 大成功
					effectFlag = 2;
				}
				else if (serverResult.evo_monster_data_level >= 7)
				{
					//! 超大成功
					effectFlag = 4;
				}
				else
				{
					Debug.LogError("不明なレベル( " + serverResult.evo_monster_data_level + " )を検出しました。");
					Debug.Break();
					effectFlag = 0;
				}

				//! SE設定
				effectInitSE = 1;
			}
			else
			{
				Debug.LogError("合成結果がありません( serverResult == null )。");
				Debug.Break();
				effectFlag = 0;
				effectInitSE = 0;
			}
		}
		else {
			effectFlag = 0;
			effectInitSE = 0;
		}

		ModeQuestMenu.mainMenu.Hide = true;
        ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);
        this.dispMonster = this.entrySubScene<MonsterDisplay>(new MonsterDisplay.Param(minfo, preInfo, true, 0,
					new MonsterDisplay.OnInitComplete(onInitMonsterDispCompleteDelegate), effectFlag,
					/*play_effect*/true, effectInitSE));

		this.phase = Phase.DispResultMonster_e;
	}

	public void onInitMonsterDispCompleteDelegate()
    {
        ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, true);
    }

	/// <summary>
	/// モンスター画面
	/// </summary>
	/// <param name="minfo">表示するモンスター</param>
	private void toMonsterDetail(UserMonsterData.Info minfo)
	{
		this.setHomeVisible(false);
		ModeQuestMenu.mainMenu.Hide = true;
        ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, true);
        ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);
		SoundManager.PlaySE(SoundManager.SEID.ok_e, 1f);
		this.dispMonster = this.entrySubScene<MonsterDisplay>(new MonsterDisplay.Param(minfo, true, 1));
		this.phase = Phase.DispMonster_e;
	}

	/// <summary>
	/// モンスター画面
	/// </summary>
	/// <param name="minfo">表示するモンスター</param>
	private void toMonsterDetail(MonsterData.Info minfo)
	{
		this.setHomeVisible(false);
		ModeQuestMenu.mainMenu.Hide = true;
        ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, true);
        ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);
		SoundManager.PlaySE(SoundManager.SEID.ok_e, 1f);
		this.dispMonster = this.entrySubScene<MonsterDisplay>(new MonsterDisplay.Param(minfo, true, 1));
		this.phase = Phase.DispMonster_e;
	}

	/// <summary>
	/// 進化合成費用算出
	/// </summary>
	private void calcEvolutionCombine()
	{
        this.needCoin = this.evolutionInfo.money;

		// コイン経験値更新
		this.windowCoinExp.Coin = this.needCoin;
		this.windowCoinExp.Exp = 0;

		this.monsTo = new UserMonsterData.Info(this.monsFrom);
		this.monsTo.monsterId = this.evolutionInfo.evoMonsterId;
        this.monsTo.level = this.monsFrom.level;

        MonsterData.Info afterMonster = MonsterData.GetMonster(monsTo.monsterId);
        if (afterMonster != null)
        {
            monsTo.level = Math.Min(monsTo.level, afterMonster.limitLv);
        }
        // 0x0001(bit)フラグがたってない場合はレベルリセット
        if ((0x0001 & this.evolutionInfo.flag) == 0)
        {
            monsTo.level = 1;
        }

        monsTo.exp = 0;
		this.monsTo.SkillUseID = this.monsFrom.skillIdUse != -1 ? SkillData.GetRareUpSkill(this.monsFrom.skillIdUse) : -1;
		UserMonsterData.InitMonsterInfo(this.monsTo);
		this.windowAfter.Info = this.monsTo;
		this.windowAfter.SetDeltaParam(this.monsFrom, false);
	}

	/// <summary>
	/// 全UI切り替え
	/// </summary>
	/// <param name="flg">活性非活性フラグ</param>
	private void allUIEnabled(bool flg)
	{
        ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, flg);
        ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, flg);

		this.windowBefore.ActiveButton = flg;
		this.windowAfter.ActiveButton = flg;
		this.messRoot.IsEnabled = flg;

		Array.ForEach(this.materialInfo, (obj) =>
		{
			if (obj != null && obj.frame != null)
			{
				obj.frame.ActiveButton = flg;
			}
		});

		ModeQuestMenu.mainMenu.ButtonEnabled = flg;

        ModeQuestMenu.userStatus.AvatarEnabled = flg;
	}

	/// <summary>
	/// デフォルトキャンセル
	/// </summary>
	/// <returns>false:キャンセルを拾った場合は処理を行っていない場合</returns>
	public override bool DefaultCancel()
	{
		switch (this.phase)
		{
			case Phase.Execute_e:
			if (null != monsShowTime)
			{
				monsShowTime.DefaultCancel();
			}
			return true;
		}

		return base.DefaultCancel();
	}

	/// <summary>
	/// マルチアスペクト対応
	/// </summary>
	protected override void setMultiAspect()
	{
	}
}
