using System;
using System.Text.RegularExpressions;

using UnityEngine;

/// <summary>
/// 起動シーン.
/// </summary>
public class Boot : SceneBase
{
	/// <summary>
	/// Pack-file id read by updateTitleImage. When no data exists under it, the title background
	/// falls back to the saved material.
	/// </summary>
	private const string REPLACE_TITLE_IMAGE_KEY = "ReplaceTitleImage";

	/// <summary>
	/// 接続先URLファイルの各行のインデックス.
	/// </summary>
	private enum ConnectURLIndex
	{
		/// <summary>
		/// Each value is the zero-based line of the connect file parsed in setConnectURL. Max_e
		/// sizes the array of lines, so any line after the fourth is ignored.
		/// </summary>
		ServerURL_e = 0,
		DownloadURL_e,
		DownloadSecondaryURL_e,
		VersionURL_e,
		Max_e
	}

	/// <summary>
	/// シーンの進行状態.
	/// </summary>
	private enum Turn
	{
		/// <summary>
		/// States handled by UpdateScene. The states whose case is empty (WaitAgree_e,
		/// WaitBattleLoad_e, WaitTakeOver_e, WaitExit_e, WaitQuitHapping_e) only wait for a
		/// callback, a coroutine or a sub-scene end to move turn on.
		/// </summary>
		First_e = 0,
		CopyRight_e,
		CopyRightDisp_e,
		CopyRightFadeWait_e,
		CheckSubData_e,
		CheckSaveData_e,
		ResumeSubDataError_e,
		ResumeGameError_e,
		ResumeGameErrorCoop_e,
		GetMasterDataError_e,
		UpdateCheckResume_e,
		GetMasterDataResume_e,
		Authorize_e,
		Title_e,
		TitleEnd_e,
		WaitAgree_e,
		UpdateCheck_e,
		InputWait_e,
		WaitBattleLoad_e,
		WaitFade_e,
		WaitTakeOver_e,
		WaitExit_e,
		Exit_e,
		AppQuit_e,
		WaitReboot_e,
		Reboot_e,
		QuitHapping_e,
		WaitQuitHapping_e
	}

	/// <summary>
	/// Targets chosen by OnMenuClick: nextSceneQuest for the TapToStart button and nextSceneWiFi
	/// for StartToWiFi.
	/// </summary>
	private const string nextSceneQuest = "GetMasterData";
	private const string nextSceneWiFi = "GetMasterDataForWiFi";
	private readonly System.Collections.Generic.List<string> copyRightResIdList = new System.Collections.Generic.List<string>(){
		"Copyright"
	};
	private int copyRightResIndex = 0;
	/// <summary>
	/// Seconds each splash stays on screen, counted in curDispTime from Time.deltaTime.
	/// </summary>
	private const float dispTime = 3.0f;
	private float curDispTime = 0.0f;
	private UIPanel dispPanel;
	private GameObject dispImage;
	private GameObject modelChangeObj;
	private GameObject menu;
	private const float fadeInTime = 1;
	private const float fadeOutTime = 1;
	/// <summary>
	/// 48 MiB, which is 50,331,648 bytes. First_e stops with a dialog when the smaller of the two
	/// free-space readings is below this.
	/// </summary>
	private const ulong needStorageFreeSpace = 48 * 1024 * 1024;
	private Turn turn;
	/// <summary>
	/// Turn restored by dialogDelegate when a dialog that uses it closes.
	/// </summary>
	private Turn dlgRetTurn = Turn.CopyRight_e;
	private string nextScene;
	private object nextParam;
	private UIMessageRoot messRoot;
	TweenController tweenController;
	private GameObject version;
	/// <summary>
	/// needCopyRight, needCheckSaveData and isColdBoot are instance fields, so they start false on
	/// each load of this scene. They are set true only in the first AwakeScene of the process,
	/// which is guarded by the static isFirstInit.
	/// </summary>
	private bool needCopyRight;
	private bool needCheckSaveData;
	private DialogBase dialogTerms;
	private AdditionalTerms additionalTerms;
	private Transform sideBar;
	private UIInput modelChangeInputId;
	private string inputId = string.Empty;
	private UIInput modelChangeInputPw;
	private string inputPw = string.Empty;
	/// <summary>
	/// Static, so it survives Boot being reloaded by Reboot_e. Only the first awakening in the
	/// process runs the one-time setup.
	/// </summary>
	private static bool isFirstInit;
	private bool isColdBoot;
	private DialogBase updateDialog;
	/// <summary>
	/// Counts UpdateCheck runs in the resume path. Once it exceeds GET_MASTER_DATA_LIMIT,
	/// EndSubSceneNotify switches to GetMasterDataError_e; only the reconnect button resets it.
	/// </summary>
	private int getMasterDataCount = 0;
	private const int GET_MASTER_DATA_LIMIT = 5;
	/// <summary>
	/// Seconds elapsed in AppQuit_e after the fade ends. The app quits once this passes 1.
	/// </summary>
	private float appQuitFrameTimer;
	/// <summary>
	/// Number of screen corners touched in the right order by checkDebugProcess_DebugCommand. It
	/// resets to 0 on a wrong touch or after the fourth corner.
	/// </summary>
	private int enableDebugManagerCounter = 0;

	/// <summary>
	/// 差し替えのタイトル背景テクスチャ
	/// </summary>
	private Texture2D replaceTitleTexture;

	/// <summary>
	/// 差し替えのタイトル背景マテリアル
	/// </summary>
	private Material replaceTitleMaterial;

	/// <summary>
	/// 目印として最後に読み込んだ背景画像のMD5を覚えておく
	/// </summary>
	private string replaceTitleMD5 = string.Empty;

	/// <summary>
	/// 差し替え前のタイトル背景マテリアル
	/// </summary>
	private Material originalTitleMaterial;

	/// <summary>
	/// Created lazily by checkDebugProcess_ShowServerType and shown only while a touch is held near
	/// the bottom-left corner.
	/// </summary>
	private UILabel debugShowServerTypeLabel;

	private GameObject debugShowServerTypeRoot;

	/// <summary>
	/// Static, so a value set before a reload of this scene is seen by the next AwakeScene, which
	/// then sets needCheckSaveData.
	/// </summary>
	private static bool enableCheckingSaveData;

	/// <summary>
	/// セーブデータのチェックを行うことを許可あるいは黙認するかどうか.
	/// </summary>
	/// <value>true/false</value>
	public static bool EnableCheckingSaveData
	{
		get { return Boot.enableCheckingSaveData; }
		set { Boot.enableCheckingSaveData = value; }
	}

	/// <summary>
	/// シーン開始.
	/// </summary>
	protected override void AwakeScene()
	{
		// One-time setup per process. Later loads of Boot skip it.
		if (!isFirstInit)
		{
			if (Debug.isDebugBuild)
			{
				PluginInterface.ClearShowWhenLockedFlags();
			}

			PluginInterface.UncaughtException();

			TxtLib.init();

			var loc = Localization.instance;
			loc.currentLanguage = "Japanese";

			// 常設SSL証明設定
			PluginInterface.VerifySSL(_config.serverURL, HttpsHelper.getHttpsPublicKeysBytes(), _config.isEnableSSLCheck, !_config.isEnableSSLRootCheck);

			// These flags make the first run show the splash, check saved battle data and allow
			// the cache and error-report prompts, which run only on a cold boot.
			isFirstInit = true;
			needCopyRight = true;
			needCheckSaveData = true;
			isColdBoot = true;

			LocalNotificationHelper.ResetLocalNotifications();

			NetworkErrorHandler.isBattle = false;

			AchievementState.Load();
		}
		else if (NetworkErrorHandler.isBattle)
		{
			// A reload of Boot while isBattle is still set goes straight to QuitHapping_e, which
			// hands over to ModeExitApp. The rest of the setup is skipped.
			this.turn = Turn.QuitHapping_e;
			return;
		}

		NetworkErrorHandler.isInvalidVersion = false;

		MasterDataManager.ClearDummyUsed();

		Singleton<FileManager>.GetInstance().checkCleanupTmp();

		// Re-arms the save-data check when the flag was left set, as UpdateCheckResume_e and
		// GetMasterDataResume_e do before their sub-scenes.
		if (EnableCheckingSaveData)
		{
			needCheckSaveData = true;
		}

		UIMessageManager.ClearCancel();

		SingletonGO<AssetBundleManager>.GetInstance().ReleaseAll(true);

		// This panel becomes the parent of the menu, the title background, the version label and
		// the model-change button created later.
		this.dispPanel = _guiMng.CreatePanel("title");

		this.menu = _guiMng.InstantiateUI("TitleMenu", this.dispPanel.gameObject.transform);
		tweenController = this.menu.AddComponent<TweenController>();
		tweenController.StartTween(1);

		// Colliders under the Outside object are disabled while this scene runs and re-enabled in
		// DestroyScene.
		this.sideBar = _uiSysRoot.transform.Find("Outside");
		if (this.sideBar != null)
		{
			var boxs = VersionUtility.GetComponentsInChildren<BoxCollider>(this.sideBar);
			Array.ForEach(boxs, box => box.enabled = false);
		}

		// The menu stays hidden until UpdateCheck ends on the title path, where EndSubSceneNotify
		// shows it and binds its buttons.
		VersionUtility.SetActive(this.menu, false);

		UserQuestData.ClearLastUpdate();
		AchievementData.ClearLastUpdate();

		// Runs over several frames, so the connect URLs in _config may be replaced after
		// AwakeScene has returned.
		this.StartCoroutine(setConnectURL());

		string ChekingPackage = PluginInterface.GetBundleId();
		// Remote notifications are set up only when the bundle id equals an entry of
		// validPushList, and the loop stops at the first match.
		foreach (string PushPackage in ObneRix.Constant.validPushList)
		{
			if (ChekingPackage == PushPackage)
			{
				PluginInterface.SetupRemoteNotification();
				break;
			}
		}

		if (this.needCopyRight)
		{
			this.setBlackFadeOut(0);
		}

		SystemData.clearVersionInfo();
	}

	/// <summary>
	/// シーン開始.
	/// </summary>
	protected override void StartScene()
	{
	}

	/// <summary>
	/// Called every frame in InputWait_e and runs both hidden debug gestures.
	/// </summary>
	private void checkDebugProcess()
	{
		this.checkDebugProcess_ShowServerType();
		this.checkDebugProcess_DebugCommand();
	}

	private void checkDebugProcess_ShowServerType()
	{
		// Nothing is shown against the product server or when there is no account.
		if (_config.isProductServerURL())
		{
			return;
		}

		if (null == SystemData.Account)
		{
			return;
		}

		// The id must split on '_' into at least three parts, and the label shows the second one,
		// so an id shaped a_b_c shows b.
		string strGameUserId = SystemData.Account.gameuser_id;
		string[] strArrayId = strGameUserId.Split('_');
		if (3 > strArrayId.Length)
		{
			return;
		}

		bool bTouch = false;
		Vector2 pos;
		if (0 < Input.touchCount)
		{
			var touch = Input.GetTouch(0);
			pos = touch.position;
			bTouch = true;
		}
		else
		{
			pos = new Vector2();
		}

		// The touch counts only inside a 60-pixel square at the bottom-left, since screen
		// positions grow from that corner: a touch at (30, 40) shows the label and one at (30, 80)
		// hides it.
		if (bTouch)
		{
			float posMax = 60;
			if (posMax < pos.x || posMax < pos.y)
			{
				bTouch = false;
			}
		}

		if (!bTouch)
		{
			if (null != this.debugShowServerTypeLabel && VersionUtility.IsActiveSelf(this.debugShowServerTypeLabel.gameObject))
			{
				VersionUtility.SetActiveSelf(this.debugShowServerTypeLabel.gameObject, false);
			}
			return;
		}

		GUIManager guiMng = Singleton<GUIManager>.GetInstance();
		ResourceManager rm = Singleton<ResourceManager>.GetInstance();

		// The label and its root are built once and are then only toggled on and off.
		if (null == this.debugShowServerTypeLabel)
		{
			if (null == this.debugShowServerTypeRoot)
			{
				this.debugShowServerTypeRoot = guiMng.CreateObject("DebugShowSeverType");
			}

			Transform trans = this.debugShowServerTypeRoot.transform;
			// The label position is the point at minus aspect horizontally and minus 0.8
			// vertically, mapped through the parent's world-to-local matrix. Then x is clamped to
			// no less than -320, and y is lowered by iPhone5OffsetY when that is positive.
			float aspect = (float)Screen.width / Screen.height;
			Vector3 labelPos = trans.parent.worldToLocalMatrix * (Vector4)new Vector3(-1 * aspect, -0.8f, 0);
			labelPos.z = -200;
			if (-320 > labelPos.x)
			{
				labelPos.x = -320;

			}

			if (0 < _screen.iPhone5OffsetY)
			{
				labelPos.y = labelPos.y - _screen.iPhone5OffsetY;
			}

			this.debugShowServerTypeLabel = guiMng.CreateLabel("Type", this.debugShowServerTypeRoot, labelPos, null, UIWidget.Pivot.TopLeft);
			this.debugShowServerTypeLabel.font = rm.LoadUIFont("Font/Seurat28pt dialog");
			this.debugShowServerTypeLabel.text = strArrayId[1];
		}

		if (!VersionUtility.IsActiveSelf(this.debugShowServerTypeLabel.gameObject))
		{
			VersionUtility.SetActiveSelf(this.debugShowServerTypeLabel.gameObject, true);
		}
	}

	private void checkDebugProcess_DebugCommand()
	{
		// Needs both the config flag and a debug build.
		if (!_config.EnableDebugCommand || !Debug.isDebugBuild)
		{
			return;
		}

		if (0 >= Input.touchCount)
		{
			return;
		}

		var touch = Input.GetTouch(0);
		// Only the frame in which a touch begins counts, so a held finger moves the counter on
		// once.
		if (TouchPhase.Began != touch.phase)
		{
			return;
		}
		Vector2 pos = touch.position;

		float width = Screen.width;
		float height = Screen.height;
		float px = 60;
		// Min and max corners, in pairs, of 60-pixel squares in the required order: top-left,
		// top-right, bottom-left, bottom-right. Entry counter*2 is the min and counter*2+1 the max
		// of the square expected next.
		var minMaxList = new Vector2[]{
		new Vector2(0, height - px), new Vector2(px, height), // left top
		new Vector2(width - px, height - px), new Vector2(width, height), // right top
		new Vector2(0, 0), new Vector2(px, px), // left bottom
		new Vector2(width - px, 0), new Vector2(width, px), // right bottom
	};

		// Guards the index: with 8 entries the counter must stay below 4.
		if (minMaxList.Length <= this.enableDebugManagerCounter * 2)
		{
			this.enableDebugManagerCounter = 0;
			return;
		}

		Vector2 min = minMaxList[this.enableDebugManagerCounter * 2];
		Vector2 max = minMaxList[this.enableDebugManagerCounter * 2 + 1];
		// A touch outside the expected square restarts the sequence, so touching top-left and then
		// bottom-left leaves the counter at 0.
		if (pos.x < min.x || pos.y < min.y || pos.x > max.x || pos.y > max.y)
		{
			this.enableDebugManagerCounter = 0;
			return;
		}

		++this.enableDebugManagerCounter;
		// After the fourth correct corner the counter is 4, and 4*2 equals the 8 entries. The
		// debug manager is then enabled and counting starts over.
		if (minMaxList.Length <= this.enableDebugManagerCounter * 2)
		{
			_config.EnableDebugManager = true;
			this.enableDebugManagerCounter = 0;
		}
	}

	/// <summary>
	/// シーン更新.
	/// </summary>
	protected override void UpdateScene()
	{
		// Each case handles one state per frame. The states that call scenePause and open a
		// sub-scene or dialog rely on a callback or on EndSubSceneNotify to set the next turn.
		switch (this.turn)
		{
			case Turn.First_e:
				{
					ulong externalStorage = PluginInterface.GetStorageFreeSpace(PluginInterface.GetFilesDirPath());
					ulong internalStorage = PluginInterface.GetStorageFreeSpace(UnityEngine.Application.persistentDataPath);
					// Takes the smaller of the two readings, so both storage locations must have
					// room.
					ulong freeSpace = externalStorage > internalStorage ? internalStorage : externalStorage;

					// turn is left at First_e, so the check runs again once the dialog callback
					// resumes the scene.
					if (freeSpace < needStorageFreeSpace)
					{ //容量不足.
						this.scenePause();

						this.sceneDialogBox("needStorageFreeSpace", delegate(DialogBoxBase dlg, string k, int buttonIdx)
						{
							this.sceneResume();
						}, null);

						break;
					}

					// While a cache prompt is open, turn stays First_e. Each answer clears its
					// preference key, so the next pass shows the next pending prompt or moves on.
					if (this.checkClearCache())
					{ //キャッシュのクリア処理に入った
						break;
					}

					// Pack setup is loaded only after the storage and cache checks let the boot go
					// on.
					string[] ids = { "FG2C2HPDL4T0FPI9" };
					Singleton<PackFileManager>.GetInstance().loadSetupFromSandbox("4BM9QPZX61NKW5UL", ids);

					// Does not change turn. When a report prompt is shown, the scene stays paused
					// until it is answered.
					this.checkErrorReport();

					// Order of priority: the splash first, then saved battle data, then straight
					// to authorization.
					if (this.needCopyRight)
					{
						this.turn = Turn.CopyRight_e;
					}
					else if (this.needCheckSaveData)
					{
						this.turn = Turn.CheckSubData_e;
					}
					else
					{
						this.turn = Turn.Authorize_e;
					}
				}
				break;

			case Turn.CopyRight_e:
				this.setBlackFadeIn(fadeInTime);
				this.dispImage = _guiMng.InstantiateUI(this.copyRightResIdList[this.copyRightResIndex], _uiSysRoot.transform);
				this.curDispTime = 0;
				this.turn = Turn.CopyRightDisp_e;
				break;
			case Turn.CopyRightDisp_e:
				this.curDispTime += Time.deltaTime;
				// With dispTime at 3, the fade-out starts on the first frame at which the summed
				// delta reaches 3 seconds.
				if (this.curDispTime >= dispTime)
				{
					this.turn = Turn.CopyRightFadeWait_e;
					this.setBlackFadeOut(fadeOutTime);
				}
				break;
			case Turn.CopyRightFadeWait_e:
				// The prefab is destroyed only after the fade-out ends, so it is never removed
				// while it is visible.
				if (this.sceneIsBlackFadeEnd())
				{
					Destroy(this.dispImage);
					this.copyRightResIndex++;

					if (this.copyRightResIdList.Count > this.copyRightResIndex)
					{
						this.turn = Turn.CopyRight_e;
					}
					else
					{
						this.turn = needCheckSaveData ? Turn.CheckSubData_e : Turn.Authorize_e;
					}
				}
				break;
			case Turn.CheckSubData_e:
				{
					// The flag is cleared as soon as the check starts, so a later reload repeats
					// the check only if a resume path sets the flag again.
					EnableCheckingSaveData = false;

					// Sub data that is left over and not marked for loading makes the player
					// choose. DialogExistsSubDataOnClick either deletes it or sets IsLoadSub and
					// returns to CheckSaveData_e.
					if (BattleInfo.ExistsSubData() && !BattleInfo.IsLoadSub)
					{ //サブデータがのこっていたらロード中断.
						this.turn = Turn.ResumeSubDataError_e;
					}
					else
					{
						this.turn = Turn.CheckSaveData_e;
					}
				}
				break;
			case Turn.CheckSaveData_e:
				// After a successful load, main data that is not sub data must also be renamed. If
				// the rename fails, the data is cleared and the resume error dialog follows.
				if (BattleInfo.Load())
				{
					bool reloadError = !BattleInfo.IsLoadSub && !BattleInfo.Rename();
					if (reloadError)
					{
						BattleInfo.Clear();
						this.turn = Turn.ResumeGameError_e;
					}
					else
					{
						// Text tables are refreshed from pack files before ResumeBattle starts.
						// isBattle stays set, so a reload of Boot on this path goes to
						// QuitHapping_e.
						this.updateTxtLib();
						NetworkErrorHandler.isBattle = true;
						this.showOutside();
						this.entrySubScene<ResumeBattle>();
						BattleInfo.ChangeLoadSubData(false);
						this.turn = Turn.WaitBattleLoad_e;
					}
				}
				else
				{
					// AppVersion_e goes through UpdateCheck and GetMasterData before the load is
					// tried again. NotFound_e and unknown codes skip the resume, and DontUse_e,
					// DataVesion_e and LoadLimit_e show the resume error dialog.
					switch (BattleInfo.Error)
					{
						case BattleInfo.ErrorCode.AppVersion_e:
							this.turn = Turn.UpdateCheckResume_e;
							break;
						case BattleInfo.ErrorCode.NotFound_e:
							this.turn = Turn.Authorize_e;
							break;
						case BattleInfo.ErrorCode.DontUse_e:
						case BattleInfo.ErrorCode.DataVesion_e:
							this.turn = Turn.ResumeGameError_e;
							break;
						case BattleInfo.ErrorCode.LoadLimit_e:
							this.turn = Turn.ResumeGameError_e;
							break;
						default:
							this.turn = Turn.Authorize_e;
							break;
					}
				}
				break;
			case Turn.ResumeSubDataError_e:
				{
					// turn is not changed here; the button callback of the dialog sets it.
					DialogBase dialog = this.sceneDialogBox("existsSubDataError", this.DialogExistsSubDataOnClick, null);
					if (null != dialog)
					{
						dialog.SetCancelIndex(-1);
					}

					this.scenePause();
				}
				break;
			case Turn.ResumeGameError_e:
				{
					DialogBase dialog = this.sceneDialogBox("resumeGameError", this.DialogResumeGameErrorOnClick, null);
					if (null != dialog)
					{
						dialog.SetCancelIndex(-1);
					}

					this.scenePause();
				}
				break;
			case Turn.ResumeGameErrorCoop_e:
				{
					DialogBase dialog = this.sceneDialogBox("resumeGameErrorCoop", this.DialogResumeGameErrorOnClick, null);
					if (null != dialog)
					{
						dialog.SetCancelIndex(-1);
					}

					this.scenePause();
				}
				break;
			case Turn.GetMasterDataError_e:
				{
					DialogBase dialog = this.sceneDialogBox("getMasterDataError", this.DialogGetMasterDataErrorOnClick, null);
					if (null != dialog)
					{
						dialog.SetCancelIndex(-1);
					}

					this.scenePause();
				}
				break;
			case Turn.UpdateCheckResume_e:
				{
					// Set before the sub-scene starts, so a reload of Boot during it still repeats
					// the save-data check. CheckSubData_e clears the flag again.
					EnableCheckingSaveData = true;
					this.entrySubScene<UpdateCheck>();
					this.scenePause();  //アップデートチェック.
				}
				break;
			case Turn.GetMasterDataResume_e:
				{
					EnableCheckingSaveData = true;
					GetMasterData.SceneParam sceneParam = new GetMasterData.SceneParam();
					sceneParam.nextScene = GetMasterData.NEXT_NONE;
					this.entrySubScene<GetMasterData>(sceneParam);
					this.scenePause();
				}
				break;
			case Turn.Authorize_e:
				// CheckSubData_e should already have cleared the flag. Arriving here with it still
				// set is logged, and the flag is cleared.
				if (EnableCheckingSaveData)
				{
					Debug.LogError("Authorize CheckingSaveData");
					EnableCheckingSaveData = false;
				}
				this.entrySubScene<AuthorizeAccount>();
				this.scenePause();
				break;
			case Turn.Title_e:
				this.showOutside();
				if (null != this.dispPanel)
				{
					this.dispImage = _guiMng.InstantiateUI("Title_background", this.dispPanel.gameObject.transform);
					this.sceneSetUIParent(this.dispPanel.gameObject.transform, this.dispImage.transform);
				}
				// After the splash the screen is still black, so the title uses the black fade-in;
				// otherwise it uses the normal scene fade.
				if (this.needCopyRight)
				{
					this.setBlackFadeIn(fadeInTime);
				}
				else
				{
					this.sceneSetFadeIn(fadeInTime);
				}
				SoundManager.PlayBGM(SoundManager.BGMID.Title_e);

				this.turn = Turn.TitleEnd_e;
				break;
			case Turn.TitleEnd_e:
				{
					//背景のテクスチャ差し替え
					this.updateTitleImage();

					// If the terms are not yet agreed, the terms dialog opens and the state waits.
					// DialogTermsCallback moves to UpdateCheck_e on agreement.
					SystemData.StateInfo state = SystemData.State;
					if (!state._termsOfServiceAgree)
					{
						this.dialogTerms = this.sceneDialogBox("termsOfService");

						this.additionalTerms = this.dialogTerms.CreateAdditionalControl<AdditionalTerms>();
						this.additionalTerms.Delegate = this.DialogTermsCallback;

						turn = Turn.WaitAgree_e;
					}
					else
					{
						turn = Turn.UpdateCheck_e;
					}
				}
				break;
			case Turn.WaitAgree_e:
				break;
			case Turn.UpdateCheck_e:
				this.entrySubScene<UpdateCheck>();
				this.scenePause();  //アップデートチェック.
				break;
			case Turn.InputWait_e:
				// Runs while the title menu waits for input. Any leftover save-check flag or black
				// fade-out is logged and cleared.
				this.checkDebugProcess();
				if (EnableCheckingSaveData)
				{
					Debug.LogError("InputWait_e CheckingSaveData");
					EnableCheckingSaveData = false;
				}
				if (this.isActiveBlackFadeOut())
				{
					Debug.LogError("InputWait_e ActiveBlackFadeOut");
					disableBlackFadeOut();
				}
				break;
			case Turn.WaitBattleLoad_e:
				break;
			case Turn.WaitFade_e:
				// ExitCoroutine removes the title over about 0.3 seconds and then sets Exit_e.
				if (this.sceneIsFadeEnd())
				{
					this.StartCoroutine(this.ExitCoroutine());
					this.turn = Turn.WaitExit_e;    //決まった後の入力を受け付けないようにしておく.
				}
				break;
			case Turn.WaitTakeOver_e:
				break;
			case Turn.WaitExit_e:
				break;
			case Turn.Exit_e:
				// nextScene and nextParam were set by OnMenuClick or by the ResumeBattle branch of
				// EndSubSceneNotify.
				sceneChange(this.nextScene, true, this.nextParam);
				break;
			case Turn.AppQuit_e:
				// Quitting waits for the fade started by GotoAppQuit to finish and then for more
				// than one further second.
				if (this.sceneIsFadeEnd())
				{
					this.appQuitFrameTimer += Time.deltaTime;
					if (1.0f < this.appQuitFrameTimer)
					{
						Application.Quit();
					}
				}
				break;
			case Turn.WaitReboot_e:
				{
					if (!this.sceneIsFadeEnd())
					{
						break;
					}

					this.turn = Turn.Reboot_e;
				}
				break;
			case Turn.Reboot_e:
				// Reloads this scene. isFirstInit is already true, so the one-time setup and the
				// splash are skipped.
				sceneChange("Boot", true);
				break;
			case Turn.QuitHapping_e:
				// sceneChange is called once, and the state then moves to an empty wait state.
				ModeExitApp.setDialogKey("quitAppHapping");
				this.sceneChange("ModeExitApp", true);
				this.turn = Turn.WaitQuitHapping_e;
				break;
			case Turn.WaitQuitHapping_e:
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// MD5を取る
	/// </summary>
	/// <returns>MD5</returns>
	/// <param name="bytes">Bytes.</param>
	private string makeMD5(byte[] bytes)
	{
		// Used only to compare downloaded image bytes with the last image applied to the title.
		return PluginInterface.CalcMD5(bytes);
	}

	/// <summary>
	/// サーバーに保存されている背景画像の更新有無を確認して任意で取得した背景画像で差し替える
	/// </summary>
	private void updateTitleImage()
	{
		// Needs the background that Title_e creates; before that, nothing is done.
		if (null == this.dispImage)
		{
			return;
		}

		byte[] imageByte = Singleton<PackFileManager>.GetInstance().getDataFromFileId(Boot.REPLACE_TITLE_IMAGE_KEY);

		// With no data, every sprite gets originalTitleMaterial back, if one was saved.
		if (imageByte == null)
		{
			// サーバには画像が保存されていないので戻す
			if (this.originalTitleMaterial != null)
			{
				foreach (UISprite currentTitleBackground in this.dispImage.transform.GetComponentsInChildren<UISprite>())
				{
					currentTitleBackground.material = this.originalTitleMaterial;
				}
			}

			return;
		}

		// サーバーから取得したタイトルのMD5を取得
		string getTitleMD5 = makeMD5(imageByte);

		// A matching hash means the sprites already use this image, so no texture is built.
		if(this.replaceTitleMD5 == getTitleMD5)
		{
			// 差し替えの必要がないので何もしない
			return;
		}

		// 背景画像
		Texture2D loadTexture2D = new Texture2D(8, 8, TextureFormat.ARGB32, false);

		// LoadImage resizes the 8x8 placeholder to the decoded image. A false result leaves any
		// earlier replacement in place.
		if (!loadTexture2D.LoadImage(imageByte))
		{
			// 様々な理由で壊れた画像で取得する場合が想定されるため壊れた画像だと検知できれば読み込んだ背景は破棄する
			Destroy(loadTexture2D);
			return;
		}

		// The previous material and texture are destroyed only after the new image has decoded.
		if (this.replaceTitleMaterial != null)
		{
			Destroy(this.replaceTitleMaterial);
			this.replaceTitleMaterial = null;
		}

		if (this.replaceTitleTexture != null)
		{
			Destroy(this.replaceTitleTexture);
			this.replaceTitleTexture = null;
		}

		// The first sprite supplies the shader and the value kept in originalTitleMaterial, and
		// every sprite then shares the one new material.
		foreach (UISprite currentTitleBackground in this.dispImage.transform.GetComponentsInChildren<UISprite>())
		{
			if (this.replaceTitleMaterial == null)
			{
				// A sprite with no material gives a null shader.
				this.replaceTitleMaterial = new Material(currentTitleBackground.material != null ? currentTitleBackground.material.shader : null);
				this.replaceTitleMD5 = getTitleMD5;
				// テクスチャを差し替える
				this.replaceTitleMaterial.mainTexture = this.replaceTitleTexture = loadTexture2D;
				this.originalTitleMaterial = currentTitleBackground.material;
			}

			// テクスチャは１枚しかないので複数のマテリアルは不要。よって各スプライトに対して１枚のマテリアルを使いまわす
			currentTitleBackground.material = this.replaceTitleMaterial;
		}
	}

	/// <summary>
	/// シーン終了時コールバック.
	/// </summary>
	protected override void DestroyScene()
	{
		// Releases what this scene created, whether or not ExitCoroutine already did. Each field
		// is checked, so anything already released is skipped.
		if (null != this.dispImage)
		{
			Destroy(this.dispImage);
			this.dispImage = null;
		}
		if (null != this.modelChangeObj)
		{
			Destroy(this.modelChangeObj);
			this.modelChangeObj = null;
		}

		if (null != this.menu)
		{
			Destroy(this.menu);
			this.menu = null;
		}
		if (null != this.dispPanel && null != this.dispPanel.gameObject)
		{
			Destroy(this.dispPanel.gameObject);
		}
		// Restores the Outside colliders that AwakeScene disabled.
		if (this.sideBar != null)
		{
			var boxs = VersionUtility.GetComponentsInChildren<BoxCollider>(this.sideBar.gameObject);
			Array.ForEach(boxs, box => box.enabled = true);
		}

		// The replacement material and texture were created in code, so they are destroyed here.
		// Clearing the hash makes the next load apply the image again.
		if (this.replaceTitleMaterial != null)
		{
			Destroy(this.replaceTitleMaterial);
			this.replaceTitleMaterial = null;
		}

		if (this.replaceTitleTexture != null)
		{
			Destroy(this.replaceTitleTexture);
			this.replaceTitleTexture = null;
		}

		this.replaceTitleMD5 = string.Empty;
	}

	private System.Collections.IEnumerator ExitCoroutine()
	{
		// Removes the title in three steps with 0.1 seconds between them: the background and
		// model-change button, then the menu, then the panel. Exit_e is set after the last step.
		if (this.dispImage != null)
		{
			Destroy(this.dispImage);
			this.dispImage = null;
		}
		if (this.modelChangeObj != null)
		{
			Destroy(this.modelChangeObj);
			this.modelChangeObj = null;
		}
		yield return new WaitForSeconds(0.1f);

		if (this.menu != null)
		{
			Destroy(this.menu);
			this.menu = null;
		}
		yield return new WaitForSeconds(0.1f);

		if (this.dispPanel != null && this.dispPanel.gameObject != null)
		{
			Destroy(this.dispPanel.gameObject);
		}
		yield return new WaitForSeconds(0.1f);

		this.turn = Turn.Exit_e;
	}

	protected override void PauseApplication(bool isPause)
	{
		// On return to the app, the menu's message root is re-enabled if one is bound.
		if (!isPause && null != this.messRoot)
		{
			this.messRoot.IsEnabled = true;
		}
	}

	/// <summary>
	/// 再開
	/// </summary>
	private void GotoGetMasterDataResume()
	{
		// Marks a battle as in progress so that a reload goes to QuitHapping_e, and clears the two
		// session strings. UpdateScene starts GetMasterData on its next frame.
		NetworkErrorHandler.isBattle = true;

		this.sceneSetFadeOut(1.0f);
		SystemData.Version.session_info1 = string.Empty;
		SystemData.Version.session_info2 = string.Empty;

		turn = Turn.GetMasterDataResume_e;
	}

	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		// Dispatches on the type of the finished sub-scene. Each branch resumes the scene where
		// needed and sets the next turn.
		System.Type endSceneType = endScene.GetType();
		var resultCode = result.EndCode;
		if (endSceneType == typeof(UpdateCheck))
		{ //UpdateCheck 終了.
			this.sceneResume();
			this.updateTxtLib();
			this.updateTitleImage();

			// In the resume path each UpdateCheck end counts as an attempt. With a limit of 5, the
			// sixth end shows the error dialog instead of fetching master data again.
			if (this.turn == Turn.UpdateCheckResume_e)
			{ //再開.
				++this.getMasterDataCount;
				if (GET_MASTER_DATA_LIMIT < this.getMasterDataCount)
				{
					this.turn = Turn.GetMasterDataError_e;
					return;
				}
				GotoGetMasterDataResume();
			}
			else
			{ //タイトル画面起動.
				if (null != this.menu)
				{
					VersionUtility.SetActive(this.menu, true);
				}

				// The version label goes to the top-left: the point at minus aspect and 1 is
				// mapped through the parent's world-to-local matrix. Then x is clamped to -320 or
				// more, and y is lowered by iPhone5OffsetY.
				this.version = _guiMng.InstantiateUI("ObneRixVersion", this.dispPanel.gameObject.transform);
				UILabel uiLabel = this.version.GetComponent<UILabel>();
				if (null != uiLabel)
				{
					uiLabel.text = "Ver:" + PluginInterface.GetAppVersion();
					Transform trans = uiLabel.transform;
					float aspect = (float)Screen.width / Screen.height;
					Vector3 pos = trans.parent.worldToLocalMatrix * (Vector4)new Vector3(-1 * aspect, 1, 0);
					pos.z = -100;
					if (-320 > pos.x)
					{
						pos.x = -320;

					}

					if (0 < _screen.iPhone5OffsetY)
					{
						pos.y = pos.y - _screen.iPhone5OffsetY;
					}

					trans.localPosition = pos;
				}

				if (null != this.menu)
				{
					this.messRoot = UIMessageManager.BindButtonMessage<ImageButton>(null, menu, OnMenuClick, null);
				}
				SystemData.StateInfo state = SystemData.State;
				SystemData.TutorialInfo tutorial = SystemData.Tutorial;
				// The model-change button is offered only before the tutorial reaches BattleWin_e
				// and while no model change is marked as done.
				if (tutorial.tutorialPhase < (int)SystemData.TutorialPhase.BattleWin_e && !state._modelChangeDone)
				{
					this.modelChangeObj = _guiMng.InstantiateUI("ModelChangeButton4Title", this.dispPanel.gameObject.transform);
					if (null != this.modelChangeObj)
					{
						this.sceneSetUIParent(this.dispPanel.gameObject.transform, this.modelChangeObj.transform);
						UIMessageManager.BindButtonMessage<ImageButton>(this.messRoot, this.modelChangeObj, OnMenuClick, null);
					}
				}
				// モデルチェンジミス対策
				if (state._noModelChange)
				{
					// _noModelChange is still set when the input dialog was last left without a
					// cancel or a finished result. The notice is shown and the flag is cleared and
					// saved.
					this.sceneDialogBox("ModelChangeMiss", MenuDialogDelegate);
					state._noModelChange = false;
					SystemData.State = state;
				}

				CommonUtility.ClearAllIdleTimerDisabled();
				UIPanel.ClearCacheAll();

				this.turn = Turn.InputWait_e;
			}
		}
		else if (endSceneType == typeof(AuthorizeAccount))
		{ //AuthorizeAccount 終了
			// Only Success_e and InvalidVersion_e move on to the title. Every other code, listed
			// or not, retries authorization.
			switch (result.EndCode)
			{
				case(int)SceneBase.ResultCode.Restart_e: //認証リトライ.
					this.sceneResume();
					this.turn = Turn.Authorize_e;
					break;
				case(int)SceneBase.ResultCode.AccountNotFoundClient_e:
				case(int)SceneBase.ResultCode.AccountNotFoundServer_e:
				case(int)SceneBase.ResultCode.LoginCodeAlreadyUsed_e:
					// アカウント情報がない、紐付け後の初回登録
					this.sceneResume();
					this.turn = Turn.Authorize_e;
					break;
				case(int)SceneBase.ResultCode.Success_e: //認証成功
					Debug.Log("AuthorizeAccount ok");
					this.turn = Turn.Title_e;
					this.sceneResume();
					break;
				case(int)SceneBase.ResultCode.InvalidVersion_e: //認証エラー
					Debug.LogWarning("invalid version! skip authorize");
					this.turn = Turn.Title_e;
					this.sceneResume();
					break;
				default:
					this.sceneResume();
					this.turn = Turn.Authorize_e;
					break;
			}
		}
		else if (endSceneType == typeof(ResumeBattle))
		{ //ResumeBattle 終了.
			// normal_e and PvP_e both use ModeObnerixQuest.SceneParam, and raid_e uses its own;
			// each sets DropTimer to 600 and a target scene. coop_e is cleared and leads to an
			// error dialog. Any other type leaves nextScene and nextParam unchanged before the
			// fade.
			BattleInfo.Data info = BattleInfo.GetData();
			if (info.battleType == BattleInfo.BattleType.normal_e)
			{
				ModeObnerixQuest.SceneParam param = new ModeObnerixQuest.SceneParam();
				param.param = null;
				param.resumeData = BattleInfo.GetData();

				SceneBase._config.DropTimer = 600;

				this.nextScene = "ModeObnerixQuest";
				this.nextParam = param;
			}
			else if (info.battleType == BattleInfo.BattleType.raid_e)
			{
				ModeObnerixQuestRaid.SceneParam param = new ModeObnerixQuestRaid.SceneParam();
				param.param = null;
				param.resumeData = BattleInfo.GetData();

				SceneBase._config.DropTimer = 600;

				this.nextScene = "ModeObnerixQuestRaid";
				this.nextParam = param;
			}
			else if (info.battleType == BattleInfo.BattleType.PvP_e)
			{
				ModeObnerixQuest.SceneParam param = new ModeObnerixQuest.SceneParam();
				param.param = null;
				param.resumeData = BattleInfo.GetData();

				SceneBase._config.DropTimer = 600;

				this.nextScene = "ModeObnerixQuestPvP";
				this.nextParam = param;
			}
			else if (info.battleType == BattleInfo.BattleType.coop_e)
			{
				BattleInfo.Clear();
				SystemData.clearStartBattleInfo();
				this.turn = Turn.ResumeGameErrorCoop_e;
				return;
			}
			this.sceneSetFadeOut(1.0f);
			this.turn = Turn.WaitFade_e;
		}
		else if (endSceneType == typeof(GetMasterData))
		{ //GetMasterData
			this.sceneResume();
			// Result code 5 or any negative code retries through UpdateCheckResume_e. Otherwise
			// the session info is recorded, the data saved, and the save check repeated from
			// CheckSubData_e.
			if (5 == (int)resultCode || 0 > (int)resultCode)
			{ //再取得.
				this.turn = Turn.UpdateCheckResume_e;
			}
			else
			{
				BattleInfo.SetLatestSessionInfo();

				BattleInfo.SaveNotCountClear();
				BattleInfo.ChangeLoadSubData(false);

				this.turn = Turn.CheckSubData_e;
			}
		}
		else if (endSceneType == typeof(SearchUserFromUid))
		{ //SearchUserFromUid サーバー通信終わり
			switch (result.EndCode)
			{
				case(int)SceneBase.ResultCode.BackPressed_e:
				case(int)SceneBase.ResultCode.Restart_e:
					// 通信切断
					this.sceneDialogBox("errMesEndTakeOverNotFound", this.ModelChangeErrorDialogDelegate);
					break;
				case(int)SceneBase.ResultCode.Success_e:
					// A success result is cast to SearchUserFromUid.Result. If a user was found,
					// the confirm dialog opens and setConfirmDialogParts fills it.
					var miResult = result as SearchUserFromUid.Result;
					if (miResult.userInfo != null)
					{
						//モデルチェンジ確認画面を表示する.
						var dialog = this.sceneDialogBox("ModelChangeTitleConfirm", this.ModelChangeConfirmDialogDelegate);
						this.setConfirmDialogParts(dialog, miResult.userInfo);
					}
					else
					{
						this.sceneDialogBox("errMesEndTakeOverNotFound", this.ModelChangeErrorDialogDelegate);
					}
					break;
				default:
					// Success_e以外の場合
					SystemData.StateInfo state = SystemData.State;
					state._noModelChange = false;
					SystemData.State = state;
					break;
			}
		}
		else if (endSceneType == typeof(EndTakeOver))
		{ //EndTakeOver サーバー通信終わり
			SystemData.StateInfo state = SystemData.State;

			// Set first, so every branch except COMPLETE returns to the title input state.
			this.turn = Turn.InputWait_e;
			switch (result.EndCode)
			{
				case(int)SceneBase.ResultCode.Restart_e:
					{ // 通信切断
						this.sceneDialogBox("errMesEndTakeOverNotFound", this.ModelChangeErrorDialogDelegate);
					}
					break;
				case(int)EndTakeOver.TakeOverError.EXCEPTIONAL_AND_RETRY:
					{ // モデルチェンジコード入力エラー
						// The entered id is looked up again through SearchUserFromUid, which leads
						// back to the confirm dialog.
						this.entrySubScene<SearchUserFromUid>(new SearchUserFromUid.Param(this.inputId));
					}
					break;
				case(int)EndTakeOver.TakeOverError.SAME_USER:
					{ // 引き継ぎ先ユーザー=引き継ぎ元ユーザー
						this.sceneDialogBox("errMesEndTakeOverSameUser", this.ModelChangeErrorDialogDelegate);
					}
					break;
				case(int)EndTakeOver.TakeOverError.EXPIRED_ERROR:
					{ // 引き継ぎ期限切れ
						this.sceneDialogBox("errMesEndTakeOverExpiration", this.ModelChangeErrorDialogDelegate);
					}
					break;
				case(int)EndTakeOver.TakeOverError.COMPLETE:
					{
						// After a completed model change, the local discovery flags are cleared
						// and marked to be fetched from the server. The tutorial combine mode is
						// then set and the flags are saved, and the scene fades out and reboots.
						MonsterLibraryDiscoveryFlagLocal.Clear();
						MonsterLibraryDiscoveryFlagLocal.setReacquisitionServer(true);
						
						var tutorial = SystemData.Tutorial;
						tutorial.forceCombine = (int)SystemData.CombineMode.TutorialRe_e;
						SystemData.Tutorial = tutorial;
						
						state._noModelChange = false;
						state._modelChangeDone = true;
						SystemData.State = state;
						this.sceneSetFadeOut(1.0f);
						this.turn = Turn.WaitReboot_e;
					}
					break;
				case(int)EndTakeOver.TakeOverError.LOCK_ERROR:
				case(int)EndTakeOver.TakeOverError.EXCEPTIONAL_AND_RETRY2:
					{ // ロック（コード入力込）
						this.sceneDialogBox("errMesEndTakeOverLock", this.ModelChangeErrorDialogDelegate);
					}
					break;
				case(int)EndTakeOver.TakeOverError.EXCEPTIONAL_AND_RETRY3:
					{ // 引き継ぎボタン押下
						this.sceneDialogBox("errMesEndTakeOverLockCode", this.ModelChangeErrorDialogDelegate);
					}
					break;
				default:
					{
						// それ以外:表示なし
						state._noModelChange = false;
						SystemData.State = state;
					}
					break;
			}
		}
	}

	/// <summary>
	/// 遷移先シーンを背後に表示するフィルターの表示.
	/// </summary>
	private void showOutside()
	{
		// Creates the Outside overlay and its clip sprites only when it is missing, then always
		// enables its panel.
		Transform trans = _uiSysRoot.transform.Find("Outside");
		if (null == trans)
		{
			GameObject obj = _guiMng.InstantiateUI("Outside", _uiSysRoot.transform);
			trans = obj.transform;

			this.addViewClipSprite();
		}

		if (null != trans)
		{
			UIPanel uip = trans.GetComponent<UIPanel>();
			if (null != uip)
			{
				uip.enabled = true;
			}
		}
	}

	/// <summary>
	/// Builds two bars in a panel at z -500 to cover the area outside the game view. A positive
	/// offsetX gives left and right bars that are offsetX wide and full height. Otherwise a
	/// positive iPhone5OffsetY gives top and bottom bars across the full width plus both outside
	/// margins, and with neither the panel stays empty.
	/// </summary>
	private void addViewClipSprite()
	{
		string spriteName = "ViewClip";
		UIPanel panel = _guiMng.CreatePanel(spriteName);
		GameObject obj = panel.gameObject;
		if (null == obj)
		{
			return;
		}

		VersionUtility.SetActive(obj, true);
		obj.layer = 11;

		UIAtlas atlas = _resMng.LoadAtlas("Fade");
		if (null == atlas)
		{
			return;
		}

		// The sprite object names and atlas sprite names are ViewClip_1 for the first bar and
		// ViewClip_2 for the second.
		string nextSpriteName = spriteName + "_";
		int cnt = 1;
		nextSpriteName = nextSpriteName + cnt;
		float panelZ = -500;
		obj.transform.localPosition = new Vector3(0, 0, panelZ);
		float screenWidth = _screen.ScreenSize.x / 2;
		float screenHeight = _screen.ScreenSize.y / 2;
		// 画面左外
		Vector3 posLeft = new Vector3(-screenWidth - _screen.outsideWidth, screenHeight + _screen.offsetY, 0);
		// 画面右外
		Vector3 posRight = new Vector3(screenWidth + _screen.outsideWidth, -screenHeight - _screen.offsetY, 0);
		// 端の揃え位置
		var alignmentLeft = UIWidget.Pivot.BottomLeft;
		var alignmentRight = UIWidget.Pivot.TopRight;
		// 黒味：スプライトを伸ばす
		Vector3 scale = new Vector3(0, 0, 1);
		if (0 < _screen.offsetX)
		{
			scale.x = _screen.offsetX;
			scale.y = _screen.ScreenSize.y;

			// Swapping the pivots makes each bar grow sideways from its corner: TopRight at the
			// top-left corner extends left, and BottomLeft at the bottom-right corner extends
			// right. Without the swap, the bars extend above and below.
			alignmentLeft = UIWidget.Pivot.TopRight;
			alignmentRight = UIWidget.Pivot.BottomLeft;
		}
		else
		{
			if (0 < _screen.iPhone5OffsetY)
			{
				scale.x = _screen.ScreenSize.x + _screen.outsideWidth * 2;
				scale.y = _screen.iPhone5OffsetY;
				posLeft.x = posLeft.x + 1;//微量な隙間建て防止
			}
			else
			{
				return;
			}
		}
		// 画面左
		UISprite sprite = null;
		sprite = _guiMng.CreateSprite<UISprite>(nextSpriteName, obj, atlas, nextSpriteName, posLeft, alignmentLeft);
		sprite.transform.localScale = scale;
		// 画面右
		nextSpriteName = spriteName + "_" + (++cnt);
		sprite = _guiMng.CreateSprite<UISprite>(nextSpriteName, obj, atlas, nextSpriteName, posRight, alignmentRight);
		sprite.transform.localScale = scale;
	}

	private void setConfirmDialogParts(DialogBoxBase dlg, FriendData.SearchResult userInfo)
	{
		// Puts the found user's avatar into the confirm dialog with its button off. The nickname
		// and level are appended to localized prefixes on the labels named userName and userRank.
		var avatarObj = dlg.gameObject.transform.FindChild("DialogPanel/ModelChangeConfirm/avatar");
		if (avatarObj != null)
		{
			var avatar = Singleton<GUIManager>.GetInstance().CreateAvatarFrameForDialog(avatarObj, avatarObj.Find("avatar_icon"));
			avatar.AvatarId = (uint)userInfo.avatarId;
			avatar.ActiveButton = false;
		}

		var labels = VersionUtility.GetComponentsInChildren<UILabel>(dlg.gameObject);
		var loc = Localization.instance;
		if (labels != null)
		{
			for (int i = 0; i < labels.Length; i++)
			{
				switch (labels[i].gameObject.name)
				{
					case "userName":
						labels[i].text = loc.Get("ModelChangeUserName") + userInfo.nickname;
						break;
					case "userRank":
						labels[i].text = loc.Get("ModelChangeUserRank") + userInfo.level;
						break;
				}
			}
		}
	}

	private System.Collections.IEnumerator setConnectURL()
	{
		// An empty connectFileURL leaves _config unchanged.
		if (_config.connectFileURL != string.Empty)
		{
			// The fixed name becomes 0_27_27.txt and is appended to the base URL.
			var fileName = "0.27.27";
			fileName = fileName.Replace(".", "_") + ".txt";
			string connectFilePath = _config.connectFileURL + fileName;
			var www = new WWW(connectFilePath);
			yield return www;

			// A load error or an empty body keeps the current URLs.
			if (www.error != null)
			{
				Debug.Log("ConnectFile LoadError(ConnectURL) " + www.error);
			}
			else if (www.text == string.Empty)
			{
				Debug.Log("ConnectFile Empty");
			}
			else
			{
				string urlData = www.text;

				int startIndex = 0;
				int endIndex = 0;
				var urlList = new string[(int)ConnectURLIndex.Max_e];

				for (int i = 0; i < urlList.Length; i++)
				{
					urlList[i] = string.Empty;
				}

				for (int i = 0; i < urlList.Length; i++)
				{
					// Splits the text by line. IndexOf returns -1 when no newline is left, which
					// is below startIndex, so the rest of the text becomes the last entry and
					// parsing stops. For the text a\r\nb this gives a and then b, and the other
					// two entries stay empty.
					endIndex = urlData.IndexOf("\n", startIndex);
					if (endIndex < startIndex)
					{
						urlList[i] = urlData.Substring(startIndex).Replace("\r", string.Empty)
																  .Replace("\n", string.Empty);
						break;
					}
					else
					{
						urlList[i] = urlData.Substring(startIndex, endIndex - startIndex + 1).Replace("\r", string.Empty)
																							 .Replace("\n", string.Empty);
						endIndex++;
						startIndex = endIndex;
					}
				}

				// Only non-empty entries overwrite config, so a blank or missing line keeps the
				// current value.
				if (urlList[(int)ConnectURLIndex.ServerURL_e] != string.Empty)
				{
					_config.serverURL = urlList[(int)ConnectURLIndex.ServerURL_e];
				}
				if (urlList[(int)ConnectURLIndex.DownloadURL_e] != string.Empty)
				{
					_config.downloadURL = urlList[(int)ConnectURLIndex.DownloadURL_e];
				}
				if (urlList[(int)ConnectURLIndex.DownloadSecondaryURL_e] != string.Empty)
				{
					_config.downloadSecondaryURL = urlList[(int)ConnectURLIndex.DownloadSecondaryURL_e];
				}
				if (urlList[(int)ConnectURLIndex.VersionURL_e] != string.Empty)
				{
					_config.downloadVersionURL = urlList[(int)ConnectURLIndex.VersionURL_e];
				}
			}
		}
		yield return null;
	}

	/// <summary>
	/// 利用規約、プライバシーポリシー表示ダイアログ
	/// <param name="inst">ローカルMessageオブジェクト.</param>
	/// <param name="obj">object.</param>
	/// <return>使用したか否か.</return>
	/// </summary>
	private bool DialogTermsCallback(UIMessage inst, object obj)
	{
		bool retVest = false;
		// Agree saves the consent and moves to UpdateCheck_e. Disagree closes the dialog and shows
		// a notice whose callback reopens the terms; both return true. The link buttons open URLs
		// from UrlLib and return false.
		if (inst.name == "button_agree") //同意.
		{
			sceneDialogClose(this.dialogTerms);

			SystemData.StateInfo state = SystemData.State;
			state._termsOfServiceAgree = true;
			SystemData.State = state;
			turn = Turn.UpdateCheck_e;

			retVest = true;
		}
		else if (inst.name == "button_disagree") //キャンセル.
		{
			sceneDialogClose(this.dialogTerms);

			this.sceneDialogBox("disagree", this.DisagreeDelegate);

			retVest = true;
		}
		else if (inst.name == "button_term") //利用規約へのリンク.
		{
			Application.OpenURL(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.UrlLib, "UrlTerms"));
		}
		else if (inst.name == "button_privacy") //プライバシーポリシーへのリンク.
		{
			Application.OpenURL(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.UrlLib, "UrlPrivacy"));
		}
		else if (inst.name == "button_user") //ユーザーポリシーへのリンク.
		{
			Application.OpenURL(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.UrlLib, "UrlEndUser"));
		}
		return retVest;
	}

	private bool checkClearCache()
	{
		bool checkingClearCache = false;

		// Runs only on a cold boot; on later loads the boot never waits on cache prompts.
		if (!this.isColdBoot)
		{
			return false;
		}

		Instance.setEnableClearAllCacheQuitApp();

		// With no account, every cache is cleared without asking and the three preferences are
		// reset. Returning false lets First_e go on in the same frame.
		if (null == SystemData.Account)
		{ // Setup内で使う 認証なしなら強制ダウンロード
			BattleInfo.AllRemoveSaveData();
			Singleton<FileManager>.GetInstance().cleanupCaches();
			
			MonsterLibraryDiscoveryFlagLocal.setReacquisitionServer(true);
			
			SystemData.clearNewsIds();
			
			PluginInterface.SetPreference_Bool("enable_clear_all_cache", false);
			PluginInterface.SetPreference_Bool("enable_clear_battle_cache", false);
			PluginInterface.SetPreference_Bool("enable_reacquisition_monster_library", false);

			Singleton<FileManager>.GetInstance().CheckClearAllCacheFile(); //都度確認用キャッシュのチェックを行う
			return false;
		}

		// Shared by the three prompts. Button 1 applies the choice that matches key, and in every
		// case the preference named by key is reset, so that prompt does not appear again.
		DialogBoxBase.OnFinish onFinish = delegate(DialogBoxBase instance, string key, int buttonIdx)
			{
				this.sceneResume();
				if (1 == buttonIdx)
				{ // はい.
					switch (key)
					{
						case "enable_clear_all_cache":
							{
								FileManager fileManager = Singleton<FileManager>.GetInstance();
								BattleInfo.AllRemoveSaveData();
								fileManager.cleanupCaches();
								fileManager.cleanupErrorReports();
								fileManager.checkCleanupTmp(0);
								
								MonsterLibraryDiscoveryFlagLocal.setReacquisitionServer(true);
								
								PluginInterface.SetPreference_Bool("enable_clear_battle_cache", false);
								
								MonsterLibraryDiscoveryFlagLocal.setReacquisitionServer(true);
								PluginInterface.SetPreference_Bool("enable_reacquisition_monster_library", false);
								
								SystemData.clearStartBattleInfo();
								SystemData.clearNewsIds();
							}
							break;
						case "enable_clear_battle_cache":
							{
								BattleInfo.AllRemoveSaveData();
								SystemData.clearStartBattleInfo();
							}
							break;
						case "enable_reacquisition_monster_library":
							{
								MonsterLibraryDiscoveryFlagLocal.setReacquisitionServer(true);
							}
							break;
					}
				}
				PluginInterface.SetPreference_Bool(key, false);
			};
		Singleton<FileManager>.GetInstance().CheckClearAllCacheFile(); //都度確認用キャッシュのチェックを行う
		// Each call prompts only the first preference that is set, in this order. The others wait
		// for later passes of First_e.
		if (PluginInterface.GetPreference_Bool("enable_clear_all_cache"))
		{
			this.scenePause();
			this.sceneDialogBox("confirmClearAllCache", onFinish, "enable_clear_all_cache");
			checkingClearCache = true;
		}
		else if (PluginInterface.GetPreference_Bool("enable_clear_battle_cache"))
		{
			this.scenePause();
			this.sceneDialogBox("confirmClearBattleCache", onFinish, "enable_clear_battle_cache");
			checkingClearCache = true;
		}
		else if (PluginInterface.GetPreference_Bool("enable_reacquisition_monster_library"))
		{
			this.scenePause();
			this.sceneDialogBox("confirmReacquisitionMonsterLibraryCache", onFinish, "enable_reacquisition_monster_library");
			checkingClearCache = true;
		}

		return checkingClearCache;
	}

	private void checkErrorReport()
	{
		// Warm boots, and boots with no report file, start exception cleanup at once. Otherwise
		// cleanup starts after the player answers, with the report approved on yes and removed on
		// no.
		if (!this.isColdBoot)
		{
			Singleton<ErrorReportManager>.GetInstance().StartCleanupException();
			return;
		}

		if (!Singleton<FileManager>.GetInstance().CheckErrorReportFileExists())
		{
			Singleton<ErrorReportManager>.GetInstance().StartCleanupException();
			return;
		}

		DialogBoxBase.OnFinish onFinish = delegate(DialogBoxBase instance, string key, int buttonIdx)
			{
				this.sceneResume();
				ErrorReportManager errorReportManager = Singleton<ErrorReportManager>.GetInstance();
				if (1 == buttonIdx)
				{ // はい.
					errorReportManager.ApprovalErrorReportFile();
				}
				else
				{ // いいえ.
					errorReportManager.RemoveErrorReportFile();
				}
				errorReportManager.StartCleanupException();
			};

		this.scenePause();
		this.sceneDialogBox("confirmSendErrorReport", onFinish);
	}

	/// <summary>
	/// ModelChange用
	/// ユーザーIDの入力ダイアログを出す
	/// </summary>
	private void OpenModelChangeInputDialog()
	{
		// The flag is saved as set before the dialog opens. If the flow is left without a result,
		// the next title entry shows the ModelChangeMiss notice.
		SystemData.StateInfo state = SystemData.State;
		// モデルチェンジミス対策
		state._noModelChange = true;
		SystemData.State = state;

		DialogBoxBase dialog = this.sceneDialogBox("ModelChangeTitleInput", this.ModelChangeInputDialogDelegate);
		// Finds the two inputs by object name. Only the id field gets the digits-only submit
		// handler.
		var inputs = VersionUtility.GetComponentsInChildren<UIInput>(dialog.gameObject);
		if (inputs != null)
		{
			for (int i = 0; i < inputs.Length; i++)
			{
				switch (inputs[i].gameObject.name)
				{
					case "InputId":
						this.modelChangeInputId = inputs[i];
						inputs[i].onSubmit = this.OnSubmitModelChangeId;
						break;
					case "InputPw":
						this.modelChangeInputPw = inputs[i];
						break;
				}
			}
		}
	}

	private void dialogDelegate(DialogBoxBase instance, string key, int buttonIdx)
	{
		this.sceneResume();
		this.turn = this.dlgRetTurn;
	}

	private void UpDateDialogDelegate(DialogBoxBase instance, string key, int buttonIdx)
	{
		// Opens the store page for the fixed package id.
		Debug.Log("Open App Store");
		PluginInterface.LaunchAppStore("com.example.puzzlegame");
	}

	/// <summary>
	/// TOPのメニューボタンの動作
	/// </summary>
	/// <param name="instance">UIMessageオブジェクト.</param>
	/// <param name="obj">object.</param>
	/// <return>使用したか否か.</return>
	private bool OnMenuClick(UIMessage instance, object obj)
	{
		// While an invalid version is flagged, any menu press shows the update dialog instead and
		// clears the flag, so the next press is handled normally.
		if (NetworkErrorHandler.isInvalidVersion)
		{
			this.updateDialog = this.sceneDialogBox("updateClient", this.UpDateDialogDelegate, null, string.Empty);
			this.updateDialog.IsManualClose = true;
			NetworkErrorHandler.isInvalidVersion = false;
			return true;
		}
		GameObject obj2 = instance.gameObject;
		string name = obj2.name;
		if (name != null)
		{
			// Both start buttons store a target scene, play the decide sound, fade out and enter
			// WaitFade_e. Returning true marks the message as handled.
			if (name == "TapToStart" || name == "StartToWiFi")
			{
				if ("StartToWiFi" == obj2.name)
				{
					this.nextParam = null;
					this.nextScene = nextSceneWiFi;
					tweenController.StartTween(3);
				}
				else
				{
					ModeQuest.SceneArgument param = new ModeQuest.SceneArgument();
					param.awakeMenu = ModeQuest.MenuId.Home_e;
					param.menuParam = null;
					this.nextParam = param;
					this.nextScene = nextSceneQuest;
					tweenController.StartTween(2);
				}
				SoundManager.PlaySE(SoundManager.SEID.decide_e);
				this.sceneSetFadeOut(1.0f);
				this.turn = Turn.WaitFade_e; //メニュー画面へ移る
				return true;
			}
			if (name == "button_modelChange")
			{
				SoundManager.PlaySE(SoundManager.SEID.ok_e);
				this.OpenModelChangeInputDialog();
				return true;
			}
		}
		// Unknown buttons are logged and reported as unhandled.
		Debug.LogError(obj2.name);
		return false;
	}

	private void DisagreeDelegate(DialogBoxBase instance, string key, int idx)
	{
		// Reopens the terms dialog the same way TitleEnd_e does, so the player cannot pass without
		// agreeing.
		this.dialogTerms = this.sceneDialogBox("termsOfService");

		this.additionalTerms = this.dialogTerms.CreateAdditionalControl<AdditionalTerms>();
		this.additionalTerms.Delegate = this.DialogTermsCallback;
	}

	/// <summary>
	/// 引き継ぎIDを数字のみに制限する.
	/// </summary>
	/// <param name="inputString">Input string.</param>
	public void OnSubmitModelChangeId(string inputString)
	{
		if(this.modelChangeInputId != null)
		{
			// Strips every non-digit from the id field, so 12-34a becomes 1234. It works on the
			// field text, not on the argument.
			this.modelChangeInputId.text = Regex.Replace(this.modelChangeInputId.text, "[^0-9]", "");
		}
	}

	protected void DialogResumeGameErrorOnClick(DialogBoxBase instance, string key, int buttonIdx)
	{
		this.sceneResume();
		// Button 0 deletes the main and sub battle data and goes on to authorization. Button 1
		// retries from CheckSubData_e, first resetting the load count when the load limit caused
		// the error.
		if (0 == buttonIdx)//新規(削除)
		{
			BattleInfo.Remove();
			BattleInfo.DeleteSubData();

			NetworkErrorHandler.isBattle = false;
			this.turn = Turn.Authorize_e;
		}
		else if (1 == buttonIdx)//再読み込み
		{
			this.turn = Turn.CheckSubData_e;
			if (BattleInfo.Error == BattleInfo.ErrorCode.LoadLimit_e)
			{
				BattleInfo.ClearLoadCount();
			}
		}
	}

	protected void DialogGetMasterDataErrorOnClick(DialogBoxBase instance, string key, int buttonIdx)
	{
		this.sceneResume();
		// Button 0 quits the app. Button 1 resets the attempt counter to 0 and starts
		// GetMasterData again.
		if (0 == buttonIdx)//終了
		{
			this.GotoAppQuit();
		}
		else if (1 == buttonIdx)//再接続
		{
			this.getMasterDataCount = 0;
			GotoGetMasterDataResume();
		}
	}

	protected void DialogExistsSubDataOnClick(DialogBoxBase instance, string key, int buttonIdx)
	{
		this.sceneResume();
		// Button 0 deletes the sub data and skips the resume. Button 1 marks the sub data for
		// loading and goes to CheckSaveData_e, where IsLoadSub skips the rename step.
		if (0 == buttonIdx)//遊ばずに進む
		{
			BattleInfo.DeleteSubData();
			this.turn = Turn.Authorize_e;
		}
		else if (1 == buttonIdx)//再開
		{
			BattleInfo.ChangeLoadSubData(true);
			this.turn = Turn.CheckSaveData_e;
		}
	}

	/// <summary>
	/// 通常時ダイアログ用
	/// </summary>
	protected void MenuDialogDelegate(DialogBoxBase dlg, string k, int buttonIdx)
	{
		// messRoot must already be bound, which happens when UpdateCheck ends on the title path.
		this.messRoot.IsEnabled = true;
	}

	/// <summary>
	/// ModelChange用
	/// ユーザーIDの入力画面からのコールバック
	/// </summary>
	protected void ModelChangeInputDialogDelegate(DialogBoxBase dlg, string key, int buttonIdx)
	{
		// Button 0 cancels and clears the model-change flag. Any other button reads, checks and
		// submits the input.
		if (buttonIdx == 0)
		{
			// やめる
			SystemData.StateInfo state = SystemData.State;
			// モデルチェンジミス対策
			state._noModelChange = false;
			SystemData.State = state;

			this.messRoot.IsEnabled = true;
		}
		else
		{
			if (this.modelChangeInputId != null)
			{
				// The values read into inputId and inputPw are kept, so the confirm dialog and a
				// retry through SearchUserFromUid reuse them.
				this.inputId = this.modelChangeInputId.text;
			}
			if (this.modelChangeInputPw != null)
			{
				this.inputPw = this.modelChangeInputPw.text;
			}

			// すすむ
			if (this.inputId == string.Empty || this.inputPw == string.Empty)
			{
				this.sceneDialogBox("ModelChangeTitleNoInput", this.ModelChangeErrorDialogDelegate);
				return;
			}

			// The password must be one or more ASCII letters or digits: ab12 passes, while ab_12
			// shows the mismatch dialog.
			if (!Regex.IsMatch(this.inputPw, "^[a-zA-Z0-9]+$"))
			{
				this.sceneDialogBox("ModelChangeTitleInputMismatch", this.ModelChangeErrorDialogDelegate);
				return;
			}

			// WaitTakeOver_e idles until EndTakeOver ends and EndSubSceneNotify sets InputWait_e
			// or WaitReboot_e.
			this.turn = Turn.WaitTakeOver_e;
			this.entrySubScene<EndTakeOver>(new EndTakeOver.Param(this.inputId, this.inputPw, true));
		}
	}

	/// <summary>
	/// ModelChange用
	/// ユーザー検索確認画面からのコールバック
	/// </summary>
	protected void ModelChangeConfirmDialogDelegate(DialogBoxBase dlg, string key, int buttonIdx)
	{
		// Cancel reopens the input dialog. Confirm submits the same id and password with false as
		// the last argument, where the first submission passed true.
		if (buttonIdx == 0)
		{
			// やめる
			this.OpenModelChangeInputDialog();
		}
		else
		{
			// モデルチェンジ予約処理
			this.entrySubScene<EndTakeOver>(new EndTakeOver.Param(this.inputId, this.inputPw, false));
		}
	}

	/// <summary>
	/// ModelChange用
	/// サーバー処理後のエラーメッセージ用ダイアログ
	/// </summary>
	protected void ModelChangeErrorDialogDelegate(DialogBoxBase dlg, string key, int buttonIdx)
	{
		// エラー時は戻る
		this.OpenModelChangeInputDialog();
	}

	/// <summary>
	/// アプリケーションの終了処理へ移行する
	/// </summary>
	private void GotoAppQuit()
	{
		// Hides the loading object, starts a half-second fade and resets the timer. AppQuit_e
		// quits once the fade ends and one more second has passed.
		this.turn = Turn.AppQuit_e;
		Singleton<GUIManager>.GetInstance().SetEnableLoadingObject(false);
		this.sceneSetFadeOut(0.5f);
		this.appQuitFrameTimer = 0.0f;
	}

	public override bool DefaultCancel()
	{
		// Hands the back action to PluginInterface.GotoHome and returns true to report it handled.
		PluginInterface.GotoHome();
		return true;
	}

	private void updateTxtLib()
	{
		// Reloads the text and dialog tables from pack files. The help container is reloaded only
		// when an instance of it exists.
		TxtLib.initWithPackFile();

		DialogContainer.InitializeWithPackFile();
		if (BaseTreeContainer<HelpContainer>.GetInstance() != null)
		{
			BaseTreeContainer<HelpContainer>.InitializeWithPackFile();
		}
	}
}
