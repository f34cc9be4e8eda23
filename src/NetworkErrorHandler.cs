/*
 * Handles a failed server request by reading the failed packet's result and API name, showing a
 * matching dialog, and ending the scene with an end code that tells the caller what to do next.
 * EntryScene fetches the PacketBase, StartScene calls CheckApiError, and each dialog's button
 * press is routed by its key through errorDialogDelegate or checkDialogDelegate. Those callbacks
 * either retry the packet and exit with 0, exit with another code, start a Login or GetUserData
 * sub-scene, or set the phase so that UpdateScene fades out to the Boot scene. EndSubSceneNotify
 * picks up after a sub-scene ends and makes the final retry-or-exit choice. The packet, the phase
 * and the open dialog references are shared by all these steps.
 */
using System;

public partial class NetworkErrorHandler : SceneBase
{
	/// <summary>
	/// End codes passed to the parent scene. The sceneExit calls below pass them as literals:
	/// EndResult(0) is END_CODE_EXIT_WITH_RETRY, 1 is END_CODE_RETENSION, 2 is
	/// END_CODE_UPDATE_USER_DATA, 3 is API maintenance, 4 is force-to-title, 5 is resume-battle,
	/// and -1 is go-back.
	/// </summary>
	public const int END_CODE_GO_BACK_PREV_SCENE = -1;

	public const int END_CODE_EXIT_WITH_RETRY = 0;

	public const int END_CODE_RETENSION = 1;

	public const int END_CODE_UPDATE_USER_DATA = 2;

	public const int END_CODE_API_MAINTENANCE = 3;

	public const int END_CODE_FORCE_TO_TITLE = 4;

	public const int END_CODE_RESUME_BATTLE_PREV = 5;

	private const string SUB_DIALOG_KEY_CONFIRM = "confirm";

	private const string SUB_DIALOG_KEY_TO_TITLE = "toTitle";

	/// <summary>
	/// Set to true only on the invalid_version_e path for a Login started from account
	/// authorization, just before exiting with 1. Nothing here resets it.
	/// </summary>
	public static bool isInvalidVersion;

	/// <summary>
	/// Read by isResumeBattleGetMaster, so that master-data API failures count as part of a battle
	/// resume.
	/// </summary>
	public static bool isBattle;

	/// <summary>
	/// The packet whose failure is being handled. It is set in EntryScene and read by every
	/// callback for its result and latestApiName.
	/// </summary>
	private PacketBase _pb;

	/// <summary>
	/// Drives UpdateScene. interval_e runs the maintenance countdown, toTitle_e starts the fade,
	/// and toTitleWait_e waits for the fade before changing scene.
	/// </summary>
	private NetworkErrorHandler.Phase _phase;

	/// <summary>
	/// The "accessing" dialog shown during server maintenance. UpdateScene refreshes its dots and
	/// closes it after 10 seconds.
	/// </summary>
	private DialogBase _accessDialog;

	/// <summary>
	/// Opened with IsManualClose, so a button press does not dismiss it. The "maintenance" callback
	/// closes it explicitly.
	/// </summary>
	private DialogBase _mainteDialog;

	private DialogBase _apiMainteDialog;

	/// <summary>
	/// Seconds spent in interval_e. Reset to 0 both when the countdown starts and when it ends.
	/// </summary>
	private float _accessTimer;

	protected override void AwakeScene()
	{
		// Starts in wait_e so UpdateScene does nothing until CheckApiError or a dialog callback
		// picks a phase.
		this._phase = NetworkErrorHandler.Phase.wait_e;
	}

	protected override void EntryScene()
	{
		// If no packet is found, _pb stays null, CheckApiError only logs, and no dialog is shown.
		this._pb = base.getIO<PacketBase>();
		if (null != this._pb)
		{
			// Paired with exitNetworkErrorHandler in DestroyScene. Both are guarded by the same
			// null check.
			this._pb.enterNetworkErrorHandler();
		}
	}

	protected override void StartScene()
	{
		// Leaves the server-access state before showing dialogs. Every retry path below calls
		// sceneEnterServerAccess again before calling retry.
		base.sceneExitServerAccess();
		this.CheckApiError();
	}

	protected override void DestroyScene()
	{
		if (null != this._pb)
		{
			this._pb.exitNetworkErrorHandler();
		}
	}

	protected override void UpdateScene()
	{
		switch (this._phase)
		{
		case NetworkErrorHandler.Phase.interval_e:
		{
			float deltaTime = UnityEngine.Time.deltaTime;
			string text = string.Empty;
			this._accessTimer += deltaTime;
			// The dot count grows by one every 2 seconds. For example, at 5.0 s the text is "...".
			// The 5-dot branch is reached only between 8 and 10 s, because the branch above
			// already takes 6 to 8 s.
			if (this._accessTimer >= 0f && this._accessTimer < 2f)
			{
				text = ".";
			}
			else if (this._accessTimer >= 2f && this._accessTimer < 4f)
			{
				text = "..";
			}
			else if (this._accessTimer >= 4f && this._accessTimer < 6f)
			{
				text = "...";
			}
			else if (this._accessTimer >= 6f && this._accessTimer < 8f)
			{
				text = "....";
			}
			else if (this._accessTimer >= 6f && this._accessTimer < 10f)
			{
				text = ".....";
			}
			else if (this._accessTimer >= 10f)
			{
				if (this._accessDialog != null)
				{
					this._accessDialog.Close(true, 0.15f, false);
					this._accessDialog = null;
				}
				this._accessTimer = 0f;
				this._phase = NetworkErrorHandler.Phase.wait_e;
				this._mainteDialog = base.sceneDialogBox("maintenance", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "maintenance", new string[]
				{
					string.Empty
				});
				this._mainteDialog.IsManualClose = true;
			}
			// After the 10-second branch _accessDialog is null, so no text update happens on that
			// frame.
			if (this._accessDialog != null)
			{
				this._accessDialog.SetMainText("accessing", new string[]
				{
					text
				});
			}
			break;
		}
		case NetworkErrorHandler.Phase.toTitle_e:
			// The fade is started once. The phase then moves on so that later frames only poll
			// sceneIsFadeEnd.
			base.sceneSetFadeOut(1f);
			this._phase = NetworkErrorHandler.Phase.toTitleWait_e;
			break;
		case NetworkErrorHandler.Phase.toTitleWait_e:
			if (base.sceneIsFadeEnd())
			{
				// Reached only after the 1-second fade has finished. The whole game restarts from
				// the Boot scene.
				base.sceneChange("Boot", true, null);
			}
			break;
		default:
			return;
		}
	}

	private bool isEnableToRetryForPostApi()
	{
		// Returns false when there is no packet. Otherwise APIName decides from the failed API's
		// name whether a POST may be sent again.
		return !(null == this._pb) && APIName.checkRetryableAPI(this._pb.latestApiName);
	}

	private void CheckApiError()
	{
		if (this._pb == null)
		{
			global::Debug.LogError("PacketBase not found");
			return;
		}
		string latestApiName = this._pb.latestApiName;
		// Each dialog below gets a key, such as "timeOut" or "invalidSessionKey". That key, not
		// the message id, chooses the branch in errorDialogDelegate, so different messages can
		// share the same follow-up behaviour.
		switch (this._pb.result)
		{
		case PacketBase.Result.network_error_e:
			// Login, account creation and a master-data fetch during a battle resume get the
			// retry-only variant. Every other API gets a dialog that also offers cancelling.
			if (latestApiName == "Login" || latestApiName == "CreateAccount" || latestApiName == "FixCreateAccount" || this.isResumeBattleGetMaster(latestApiName))
			{
				base.sceneDialogBox("networkErrorRetryOnly", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "networkError", new string[]
				{
					ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
				});
			}
			else
			{
				base.sceneDialogBox("waitMinute", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "networkError", new string[]
				{
					ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
				});
			}
			break;
		case PacketBase.Result.time_out_e:
			if (latestApiName == "Login" || latestApiName == "CreateAccount" || latestApiName == "FixCreateAccount" || this.isResumeBattleGetMaster(latestApiName))
			{
				base.sceneDialogBox("networkTimeOutRetryOnly", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "timeOut", new string[]
				{
					ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
				});
			}
			else
			{
				base.sceneDialogBox("networkTimeOutCancelRetry", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "timeOut", new string[]
				{
					ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
				});
			}
			break;
		case PacketBase.Result.user_not_found_e:
			// Debug builds show a specific message, while release builds show the generic
			// consistency failure. Both share the same key and so the same follow-up.
			if (global::Debug.isDebugBuild)
			{
				base.sceneDialogBox("userNotFound", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "invalidStateError", new string[]
				{
					ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
				});
			}
			else
			{
				base.sceneDialogBox("errConsistencyFailure", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "invalidStateError", new string[]
				{
					ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
				});
			}
			break;
		case PacketBase.Result.invalid_session_e:
			// Runs Login as a sub-scene. On success, EndSubSceneNotify refreshes user data for the
			// packet's LoginApi before retrying.
			global::Debug.Log("execute auto login");
			base.entrySubScene<Login>();
			break;
		case PacketBase.Result.invalid_ip_e:
		{
			global::Debug.Log("execute auto relogin");
			// The same sub-scene as invalid_session_e, but with reloginFlag set and
			// fromAuthlizeAccount cleared.
			Login.Param loginParam = new Login.Param();
			loginParam.fromAuthlizeAccount = false;
			loginParam.reloginFlag = true;
			base.entrySubScene<Login>(loginParam);
			break;
		}
		case PacketBase.Result.invalid_session_key_e:
			// Each listed API gets its own message. All of them use the "invalidSessionKey" key,
			// whose first button starts Login. CreateAccount exits with 1 without a dialog, and
			// any other API goes straight to Login.
			if (latestApiName == "StartRaidBattle")
			{
				base.sceneDialogBox("errStartRaidFailure", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "invalidSessionKey", new string[]
				{
					string.Empty
				});
			}
			else if (latestApiName == "AlphaGacha")
			{
				base.sceneDialogBox("errMesGachaInvalidSessionKey", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "invalidSessionKey", new string[]
				{
					string.Empty
				});
			}
			else if (latestApiName == "BuyRecoveryStamina")
			{
				base.sceneDialogBox("errMesAlreadyRecoveryStamina", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "invalidSessionKey", new string[]
				{
					string.Empty
				});
			}
			else if (latestApiName == "SellMonster")
			{
				base.sceneDialogBox("errMesSellMonsterInvalidSessionKey", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "invalidSessionKey", new string[]
				{
					string.Empty
				});
			}
			else if (latestApiName == "CombineMonster" || latestApiName == "EvolutionCombineMonster")
			{
				base.sceneDialogBox("errMesCombineInvalidSessionKey", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "invalidSessionKey", new string[]
				{
					string.Empty
				});
			}
			else if (latestApiName == "RegisterFavoriteMonster" || latestApiName == "FriendPresent")
			{
				base.sceneDialogBox("commonInvalidSessionKey", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "invalidSessionKey", new string[]
				{
					string.Empty
				});
			}
			else if (latestApiName == "BuyRecoveryEventStamina")
			{
				base.sceneDialogBox("errMesAlreadyRecoveryGuts", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "invalidSessionKey", new string[]
				{
					string.Empty
				});
			}
			else if (latestApiName == "PaymentGoogle")
			{
				base.sceneDialogBox("paymentAppleInvalidSessionKey", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "invalidSessionKey", new string[]
				{
					string.Empty
				});
			}
			else if (latestApiName == "BuyExtensionMaxMonster")
			{
				base.sceneDialogBox("extendMonsterInvalidSessionKey", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "invalidSessionKey", new string[]
				{
					string.Empty
				});
			}
			else if (latestApiName == "CreateAccount")
			{
				base.sceneExit(new SceneBase.EndResult(1));
			}
			else
			{
				base.entrySubScene<Login>();
			}
			break;
		// All four payment-related failures show the same payment-failed dialog, with no error
		// code argument.
		case PacketBase.Result.failed_access_e:
		case PacketBase.Result.invalid_response_e:
		case PacketBase.Result.invalid_status_e:
		case PacketBase.Result.unknown_productid_e:
			base.sceneDialogBox("errMesBuyMinoFailed", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "paymentFaild", new string[]
			{
				string.Empty
			});
			break;
		case PacketBase.Result.invalid_state_e:
			// GetBattleData and PaymentGoogle get their own messages. Every other API shows the
			// consistency failure with its error code.
			if (latestApiName == "GetBattleData")
			{
				base.sceneDialogBox("errMsgInvalidBattleInfo", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "invalidStateError", new string[]
				{
					string.Empty
				});
			}
			else if (latestApiName == "PaymentGoogle")
			{
				base.sceneDialogBox("errMesBuyMinoFailed", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "paymentFaild", new string[]
				{
					string.Empty
				});
			}
			else
			{
				base.sceneDialogBox("errConsistencyFailure", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "invalidStateError", new string[]
				{
					ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
				});
			}
			break;
		case PacketBase.Result.invalid_master_data_e:
		case PacketBase.Result.invalid_monster_data_e:
		case PacketBase.Result.gacha_data_not_found_e:
		case PacketBase.Result.rarity_data_not_found_e:
			if (global::Debug.isDebugBuild)
			{
				base.sceneDialogBox("errMesInvalidMasterData", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "invalid_master_data", new string[]
				{
					ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
				});
			}
			else
			{
				base.sceneDialogBox("errConsistencyFailure", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "invalid_master_data", new string[]
				{
					ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
				});
			}
			break;
		case PacketBase.Result.boss_not_found_e:
			if (global::Debug.isDebugBuild)
			{
				base.sceneDialogBox("bossNotFound", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "invalid_master_data", new string[]
				{
					ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
				});
			}
			else
			{
				base.sceneDialogBox("errConsistencyFailure", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "invalid_master_data", new string[]
				{
					ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
				});
			}
			break;
		case PacketBase.Result.no_battle_e:
			if (global::Debug.isDebugBuild)
			{
				base.sceneDialogBox("noBattle", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "invalid_master_data", new string[]
				{
					ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
				});
			}
			else
			{
				base.sceneDialogBox("errConsistencyFailure", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "invalid_master_data", new string[]
				{
					ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
				});
			}
			break;
		case PacketBase.Result.no_event_e:
			base.sceneDialogBox("errMsgNoEvent", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "not event", new string[]
			{
				ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
			});
			break;
		case PacketBase.Result.end_matching_e:
			base.sceneDialogBox("errMsgEndMatching", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "end_matching", new string[]
			{
				ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
			});
			break;
		case PacketBase.Result.invalid_param_e:
			if (latestApiName == "PaymentGoogle")
			{
				base.sceneDialogBox("errMesBuyMinoFailed", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "paymentFaild", new string[]
				{
					string.Empty
				});
			}
			else
			{
				base.sceneDialogBox("errConsistencyFailure", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "invalidParamError", new string[]
				{
					ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
				});
			}
			break;
		case PacketBase.Result.invalid_event_version_e:
			base.sceneDialogBox("invalidEventVersion", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "invalidParamError", new string[]
			{
				ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
			});
			break;
		case PacketBase.Result.invalid_version_e:
		{
			// A Login started from account authorization sets the static flag and exits with 1. A
			// master-data fetch during a battle resume exits with 5. Everything else asks the user
			// to update and return to the title screen.
			Login parentScene = base.getParentScene<Login>();
			if (latestApiName == "Login" && parentScene != null && parentScene.FromAuthlizeAccount)
			{
				NetworkErrorHandler.isInvalidVersion = true;
				base.sceneExit(new SceneBase.EndResult(1));
			}
			else if (this.isResumeBattleGetMaster(latestApiName))
			{
				base.sceneExit(new SceneBase.EndResult(5));
			}
			else
			{
				base.sceneDialogBox("updateToTitle", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "invalidVersion", new string[]
				{
					string.Empty
				});
			}
			break;
		}
		case PacketBase.Result.lock_e:
			base.sceneDialogBox("errMesIPLock", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "lock", new string[]
			{
				ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
			});
			break;
		case PacketBase.Result.busy_e:
			base.sceneDialogBox("errMsgServerBusy", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "server_busy", new string[]
			{
				ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
			});
			break;
		case PacketBase.Result.maintenance_e:
			// The accessing dialog has no callback. It is closed only by UpdateScene when the
			// interval_e countdown reaches 10 seconds.
			this._accessDialog = base.sceneDialogBox("accessing", null, "maintenance", new string[]
			{
				string.Empty
			});
			this._accessTimer = 0f;
			this._phase = NetworkErrorHandler.Phase.interval_e;
			break;
		case PacketBase.Result.api_maintenance_e:
			this._apiMainteDialog = base.sceneDialogBox("api_maintenance", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "api_maintenance", new string[]
			{
				string.Empty
			});
			// Stays open after a button press. The "api_maintenance" callback closes it before
			// exiting with 3.
			this._apiMainteDialog.IsManualClose = true;
			break;
		case PacketBase.Result.account_lock_e:
			base.sceneDialogBox("errMsgAccountRock", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "account_lock", new string[]
			{
				ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
			});
			break;
		default:
		{
			// Looks up server-defined text in localized table 10200, first by "<api>-<info>" and
			// then by the wildcard "*-<info>". For example, api "SellMonster" with info "E12"
			// tries "SellMonster-E12" and then "*-E12".
			string text = latestApiName + "-" + this._pb.lastResultInfo;
			string text2 = null;
			if (LocalizedData.ContainsText(10200, text))
			{
				text2 = LocalizedData.GetText(10200, text, false);
			}
			else
			{
				text = "*-" + this._pb.lastResultInfo;
				if (LocalizedData.ContainsText(10200, text))
				{
					text2 = LocalizedData.GetText(10200, text, false);
				}
			}
			bool flag = true;
			if (!string.IsNullOrEmpty(text2))
			{
				char[] separator = new char[]
				{
					'@'
				};
				// The text is split on '@'. The part before it is the message and the trimmed part
				// after it names the action. For example, "Server error@Retry" gives the message
				// "Server error" and the action "Retry". Text with no '@' defaults to the "Title"
				// action.
				string[] array = text2.Split(separator);
				string text3;
				if (1 < array.Length)
				{
					text3 = array[1].Trim();
				}
				else
				{
					text3 = "Title";
				}
				string[] array2 = new string[]
				{
					array[0]
				};
				// Each known action picks a dialog layout and an "_ex" key handled in
				// errorDialogDelegate. An unrecognised action leaves flag true, so the generic
				// error dialog below is shown instead.
				switch (text3)
				{
				case "Title":
					base.sceneDialogBox("CommonSmallDialog", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "_exGotoTitle", array2);
					flag = false;
					break;
				case "Retry":
					base.sceneDialogBox("CommonSmallSelectDialog", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "_exRetry", array2);
					flag = false;
					break;
				case "TryRetry":
					base.sceneDialogBox("CommonSmallSelectDialog", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "_exTryRetry", array2);
					flag = false;
					break;
				case "Prev":
					base.sceneDialogBox("CommonSmallDialog", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "_exPrevScene", array2);
					flag = false;
					break;
				case "Continue":
					base.sceneDialogBox("CommonSmallDialog", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "_exContinue", array2);
					flag = false;
					break;
				}
			}
			// Shown when no localized text was found or its action was not recognised. It carries
			// the error code from ApiErrorCodeFactory.
			if (flag)
			{
				base.sceneDialogBox("errLinkDeadWithErrorNum", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "unknownError", new string[]
				{
					ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
				});
			}
			break;
		}
		}
	}

	private void errorDialogDelegate(DialogBoxBase dlg, string key, int buttonIdx)
	{
		// Handles the first-level error dialogs by their key. buttonIdx is the pressed button.
		// Some branches open a second confirmation dialog routed to checkDialogDelegate.
		string latestApiName = this._pb.latestApiName;
		GetUserData.Param param = new GetUserData.Param();
		Login parentScene = null;
		switch (key)
		{
		case "timeOut":
		case "networkError":
			if (buttonIdx == 0)
			{
				// A master-data fetch during a battle resume is retried and exits at once.
				// Otherwise the first button opens an API-specific confirmation, or leaves by an
				// API-specific route.
				if (!this.checkResumeBattleError(latestApiName))
				{
					if (latestApiName == "StartBattle" || latestApiName == "GetBattleData" || latestApiName == "StartPvPBattle")
					{
						base.sceneDialogBox("cancelCheckForStamina", new DialogBoxBase.OnFinish(this.checkDialogDelegate), "confirm", new string[]
						{
							string.Empty
						});
					}
					else if (latestApiName == "StartRaidBattle")
					{
						base.sceneDialogBox("cancelCheckForGuts", new DialogBoxBase.OnFinish(this.checkDialogDelegate), "confirm", new string[]
						{
							string.Empty
						});
					}
					else if (latestApiName == "EndRaidBattle")
					{
						base.sceneDialogBox("errMsgCancelEndRaidBattle", new DialogBoxBase.OnFinish(this.checkDialogDelegate), "confirm", new string[]
						{
							string.Empty
						});
					}
					else if (latestApiName == "AlphaGacha")
					{
						base.sceneDialogBox("errMesGachaYesNo", new DialogBoxBase.OnFinish(this.checkDialogDelegate), "confirm", new string[]
						{
							this.getGachaPointName()
						});
					}
					else if (latestApiName == "GetBattleData")
					{
						base.sceneExit(new SceneBase.EndResult(-1));
					}
					else if (latestApiName == "SellMonster")
					{
						base.sceneDialogBox("errMesCancelSellMonster", new DialogBoxBase.OnFinish(this.checkDialogDelegate), "confirm", new string[]
						{
							string.Empty
						});
					}
					else if (latestApiName == "CombineMonster" || latestApiName == "EvolutionCombineMonster")
					{
						base.sceneDialogBox("errMesCancelCombine", new DialogBoxBase.OnFinish(this.checkDialogDelegate), "confirm", new string[]
						{
							string.Empty
						});
					}
					else if (latestApiName == "ContinueBattle" || latestApiName == "BuyExtensionMaxMonster" || latestApiName == "BuyRecoveryEventStamina" || latestApiName == "BuyRecoveryStamina")
					{
						base.sceneDialogBox("doYouCancelContinue", new DialogBoxBase.OnFinish(this.checkDialogDelegate), "confirm", new string[]
						{
							string.Empty
						});
					}
					else if (latestApiName == "PaymentGoogle")
					{
						base.sceneDialogBox("doYouPaymentSuspend", new DialogBoxBase.OnFinish(this.checkDialogDelegate), "confirm", new string[]
						{
							string.Empty
						});
					}
					else if (latestApiName == "GetPaymentProductList")
					{
						if (base.getParentScene<BuyMinoFromContinue>() != null)
						{
							base.sceneExit(new SceneBase.EndResult(-1));
						}
						else
						{
							this._phase = NetworkErrorHandler.Phase.toTitle_e;
						}
					}
					else if (latestApiName == "Login")
					{
						parentScene = base.getParentScene<Login>();
						if (parentScene != null)
						{
							// For Login, the parent Login scene re-enters server access on the
							// packet's behalf before the packet is retried.
							parentScene.callSceneEnterServerAccess();
						}
						this._pb.retry();
						base.sceneExit(new SceneBase.EndResult(0));
					}
					else if (latestApiName == "CreateAccount" || latestApiName == "FixCreateAccount")
					{
						base.sceneExit(new SceneBase.EndResult(1));
					}
					else
					{
						this._phase = NetworkErrorHandler.Phase.toTitle_e;
					}
				}
			}
			else if (latestApiName == "ContinueBattle" || latestApiName == "CreateAccount" || latestApiName == "GetServerTime")
			{
				base.sceneExit(new SceneBase.EndResult(1));
			}
			else if (latestApiName == "StartBattle" || latestApiName == "StartRaidBattle")
			{
				this.getUserData(latestApiName);
			}
			else
			{
				// The retry pattern used throughout: re-enter server access, resend the packet,
				// then exit with 0 so the caller waits for the resent request.
				base.sceneEnterServerAccess();
				this._pb.retry();
				base.sceneExit(new SceneBase.EndResult(0));
			}
			break;
		case "invalidStateError":
			if (buttonIdx == 0)
			{
				// GetBattleData refreshes user data. When GetUserData ends, EndSubSceneNotify
				// matches none of its named APIs for "GetBattleData", so the scene exits with 2.
				if (latestApiName == "GetBattleData")
				{
					param = new GetUserData.Param();
					param.AddRequest(GetUserData.Request.UserData_e);
					base.entrySubScene<GetUserData>(param);
				}
				else
				{
					this._phase = NetworkErrorHandler.Phase.toTitle_e;
				}
			}
			break;
		case "invalidParamError":
		case "invalid_master_data":
			if (buttonIdx == 0)
			{
				this._phase = NetworkErrorHandler.Phase.toTitle_e;
			}
			break;
		case "not event":
		case "end_matching":
			if (buttonIdx == 0)
			{
				this._phase = NetworkErrorHandler.Phase.toTitle_e;
			}
			break;
		case "paymentFaild":
			// The first button asks whether to suspend payment, through checkDialogDelegate. Any
			// other button retries the payment request.
			if (buttonIdx == 0)
			{
				base.sceneDialogBox("doYouPaymentSuspend", new DialogBoxBase.OnFinish(this.checkDialogDelegate), "confirm", new string[]
				{
					string.Empty
				});
			}
			else
			{
				this._pb.retry();
				base.sceneExit(new SceneBase.EndResult(0));
			}
			break;
		case "invalidSessionKey":
			if (buttonIdx == 0)
			{
				base.entrySubScene<Login>();
			}
			break;
		case "lock":
			if (buttonIdx == 0)
			{
				// The same split as server_busy and maintenance: ContinueBattle, GetServerTime and
				// CreateAccount exit with 1, and other APIs retry.
				if (latestApiName == "ContinueBattle" || latestApiName == "GetServerTime" || latestApiName == "CreateAccount")
				{
					base.sceneExit(new SceneBase.EndResult(1));
				}
				else
				{
					base.sceneEnterServerAccess();
					this._pb.retry();
					base.sceneExit(new SceneBase.EndResult(0));
				}
			}
			break;
		case "server_busy":
			if (buttonIdx == 0)
			{
				if (latestApiName == "ContinueBattle" || latestApiName == "GetServerTime" || latestApiName == "CreateAccount")
				{
					base.sceneExit(new SceneBase.EndResult(1));
				}
				else
				{
					base.sceneEnterServerAccess();
					this._pb.retry();
					base.sceneExit(new SceneBase.EndResult(0));
				}
			}
			break;
		case "maintenance":
			if (buttonIdx == 0)
			{
				// The maintenance dialog was opened with manual close, so it must be closed here
				// before leaving.
				if (this._mainteDialog != null)
				{
					this._mainteDialog.Close(true, 0.15f, false);
					this._mainteDialog = null;
				}
				if (latestApiName == "ContinueBattle" || latestApiName == "GetServerTime" || latestApiName == "CreateAccount")
				{
					base.sceneExit(new SceneBase.EndResult(1));
				}
				else
				{
					base.sceneEnterServerAccess();
					this._pb.retry();
					base.sceneExit(new SceneBase.EndResult(0));
				}
			}
			else
			{
				// Any other button opens the "UrlOfficialCommunity" URL from the text library. The
				// manually closed dialog stays up, so the user can still choose the first button
				// afterwards.
				UnityEngine.Application.OpenURL(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.UrlLib, "UrlOfficialCommunity"));
			}
			break;
		case "api_maintenance":
			if (buttonIdx == 0)
			{
				if (this._apiMainteDialog != null)
				{
					this._apiMainteDialog.Close(true, 0.15f, false);
					this._apiMainteDialog = null;
				}
				base.sceneExit(new SceneBase.EndResult(3));
			}
			else
			{
				UnityEngine.Application.OpenURL(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.UrlLib, "UrlOfficialCommunity"));
			}
			break;
		case "invalidVersion":
			if (buttonIdx == 0)
			{
				if (latestApiName == "CreateAccount")
				{
					base.sceneExit(new SceneBase.EndResult(4));
				}
				else
				{
					this._phase = NetworkErrorHandler.Phase.toTitle_e;
				}
			}
			break;
		case "unknownError":
		case "account_lock":
			// For login and account creation APIs the scene exits with -1 whichever button was
			// pressed. Other APIs go to the title screen only on the first button.
			if (latestApiName == "Login" || latestApiName == "CreateAccount" || latestApiName == "FixCreateAccount")
			{
				base.sceneExit(new SceneBase.EndResult(-1));
			}
			else if (buttonIdx == 0)
			{
				this._phase = NetworkErrorHandler.Phase.toTitle_e;
			}
			break;
		// "_exRetry" returns to the title screen on the first button and retries on the second.
		// "_exTryRetry" below exits with 1 on the first button instead.
		case "_exRetry":
			if (buttonIdx == 0)
			{
				this._phase = NetworkErrorHandler.Phase.toTitle_e;
			}
			else
			{
				base.sceneEnterServerAccess();
				this._pb.retry();
				base.sceneExit(new SceneBase.EndResult(0));
			}
			break;
		case "_exTryRetry":
			if (buttonIdx == 0)
			{
				base.sceneExit(new SceneBase.EndResult(1));
			}
			else
			{
				base.sceneEnterServerAccess();
				this._pb.retry();
				base.sceneExit(new SceneBase.EndResult(0));
			}
			break;
		// The last three "_ex" keys come from single-button dialogs, so they act without checking
		// buttonIdx.
		case "_exGotoTitle":
			this._phase = NetworkErrorHandler.Phase.toTitle_e;
			break;
		case "_exPrevScene":
			base.sceneExit(new SceneBase.EndResult(-1));
			break;
		case "_exContinue":
			base.sceneExit(new SceneBase.EndResult(1));
			break;
		}
	}

	/// <summary>
	/// Handles the confirmation dialogs opened from errorDialogDelegate, plus its own "toTitle"
	/// follow-up.
	/// </summary>
	private void checkDialogDelegate(DialogBoxBase dlg, string key, int buttonIdx)
	{
		string latestApiName = this._pb.latestApiName;
		switch (key)
		{
		case "confirm":
			if (buttonIdx == 0)
			{
				// The first button backs out of cancelling. It reopens the error dialog that fits
				// the packet's current result, or the payment-failed dialog for any other result.
				if (this._pb.result == PacketBase.Result.time_out_e)
				{
					base.sceneDialogBox("networkTimeOutCancelRetry", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "timeOut", new string[]
					{
						ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
					});
				}
				else if (this._pb.result == PacketBase.Result.network_error_e)
				{
					base.sceneDialogBox("waitMinute", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "networkError", new string[]
					{
						ApiErrorCodeFactory.GetErrorCode(latestApiName, this._pb.result)
					});
				}
				else
				{
					base.sceneDialogBox("errMesBuyMinoFailed", new DialogBoxBase.OnFinish(this.errorDialogDelegate), "paymentFaild", new string[]
					{
						string.Empty
					});
				}
			}
			else if (buttonIdx == 1)
			{
				// The second button confirms the cancel. Payments show a suspension notice keyed
				// "toTitle", which is routed back here. Other APIs clear the stored start-battle
				// info and return to the title screen.
				if (latestApiName == "PaymentGoogle")
				{
					base.sceneDialogBox("paymentSuspended", new DialogBoxBase.OnFinish(this.checkDialogDelegate), "toTitle", new string[]
					{
						string.Empty
					});
				}
				else
				{
					SystemData.clearStartBattleInfo(false);
					this._phase = NetworkErrorHandler.Phase.toTitle_e;
				}
			}
			break;
		case "toTitle":
			if (buttonIdx == 0)
			{
				if (latestApiName == "PaymentGoogle")
				{
					// A payment inside BuyMinoFromContinue exits with -1, and one inside BuyMino
					// goes to the title screen. When neither parent scene is found, nothing
					// changes.
					if (base.getParentScene<BuyMinoFromContinue>() != null)
					{
						base.sceneExit(new SceneBase.EndResult(-1));
					}
					else if (base.getParentScene<BuyMino>() != null)
					{
						this._phase = NetworkErrorHandler.Phase.toTitle_e;
					}
				}
				else
				{
					this._phase = NetworkErrorHandler.Phase.toTitle_e;
				}
			}
			break;
		}
	}

	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		Type type = endScene.GetType();
		// The sub-scene's end code is read as a PacketBase.Result, so only success_e counts as a
		// successful Login.
		PacketBase.Result result2 = (PacketBase.Result)result.EndCode;
		string latestApiName = this._pb.latestApiName;
		if (type == typeof(Login))
		{
			PacketBase.Result result3 = result2;
			if (result3 != PacketBase.Result.success_e)
			{
				this._phase = NetworkErrorHandler.Phase.toTitle_e;
			}
			else
			{
				// After an automatic login for a session or IP failure, user data is refreshed for
				// the login API. The packet is retried only once GetUserData ends.
				if (this._pb.result == PacketBase.Result.invalid_session_e || this._pb.result == PacketBase.Result.invalid_ip_e)
				{
					this.getUserData(this._pb.LoginApi);
				}
				else if (!this.getUserData(latestApiName))
				{
					string text = this._pb.checkRequestMethod();
					if (text == "GET")
					{
						if (latestApiName == "GetServerTime")
						{
							base.sceneExit(new SceneBase.EndResult(1));
						}
						else
						{
							base.sceneEnterServerAccess();
							this._pb.retry();
							base.sceneExit(new SceneBase.EndResult(0));
						}
					}
					else if (text == "POST")
					{
						if (this.isEnableToRetryForPostApi())
						{
							base.sceneEnterServerAccess();
							this._pb.retry();
							base.sceneExit(new SceneBase.EndResult(0));
						}
						else
						{
							base.sceneExit(new SceneBase.EndResult(-1));
						}
					}
				}
			}
		}
		else if (type == typeof(GetUserData))
		{
			if (this._pb.result == PacketBase.Result.invalid_session_e || this._pb.result == PacketBase.Result.invalid_ip_e)
			{
				// Lets any component under the root scene object reload user data before the
				// original request is resent. DontRequireReceiver keeps this from failing when no
				// receiver exists.
				base.transform.root.gameObject.SendMessage("updateUserData", UnityEngine.SendMessageOptions.DontRequireReceiver);
				base.sceneEnterServerAccess();
				this._pb.retry();
				base.sceneExit(new SceneBase.EndResult(0));
			}
			else if (this._pb.result == PacketBase.Result.invalid_version_e)
			{
				base.sceneExit(new SceneBase.EndResult(1));
			}
			else if (latestApiName == "StartBattle")
			{
				// After refreshing user data for StartBattle, a non-zero battleId exits with 1
				// without resending. A zero battleId retries.
				if (UserData.info.battleId != 0)
				{
					base.sceneExit(new SceneBase.EndResult(1));
				}
				else
				{
					base.sceneEnterServerAccess();
					this._pb.retry();
					base.sceneExit(new SceneBase.EndResult(0));
				}
			}
			else if (latestApiName == "EndBattle" || latestApiName == "EndRaidBattle" || latestApiName == "StartRaidBattle")
			{
				base.sceneEnterServerAccess();
				this._pb.retry();
				base.sceneExit(new SceneBase.EndResult(0));
			}
			else if (latestApiName == "ContinueBattle")
			{
				base.sceneExit(new SceneBase.EndResult(1));
			}
			else if (latestApiName == "PaymentGoogle")
			{
				// Matches the toTitle handling in checkDialogDelegate: BuyMinoFromContinue exits
				// with -1 and BuyMino exits with 2. When neither parent is found, the scene does
				// not exit here.
				if (base.getParentScene<BuyMinoFromContinue>() != null)
				{
					base.sceneExit(new SceneBase.EndResult(-1));
				}
				else if (base.getParentScene<BuyMino>() != null)
				{
					base.sceneExit(new SceneBase.EndResult(2));
				}
			}
			else
			{
				// Every other API exits with 2, the user-data-update end code.
				base.sceneExit(new SceneBase.EndResult(2));
			}
		}
	}

	/// <summary>
	/// Chooses which user-data requests to refresh after a failure of apiName, then starts
	/// GetUserData. Returns false, without starting anything, for APIs not listed, so callers can
	/// fall back to a plain retry.
	/// </summary>
	private bool getUserData(string apiName)
	{
		GetUserData.Param param = new GetUserData.Param();
		bool flag = true;
		switch (apiName)
		{
		case "StartBattle":
		case "StartRaidBattle":
		case "BuyRecoveryStamina":
		case "ContinueBattle":
		case "BuyRecoveryEventStamina":
		case "PaymentGoogle":
		case "BuyExtensionMaxMonster":
		case "EndBattle":
		case "EndRaidBattle":
		case "Login":
			param.AddRequest(GetUserData.Request.UserData_e);
			break;
		case "RegisterFavoriteMonster":
			param.AddRequest(GetUserData.Request.UserMonsterData_e);
			break;
		case "AlphaGacha":
		case "SellMonster":
		case "CombineMonster":
		case "EvolutionCombineMonster":
			param.AddRequest(GetUserData.Request.UserData_e);
			param.AddRequest(GetUserData.Request.UserMonsterData_e);
			break;
		default:
			flag = false;
			break;
		}
		if (flag)
		{
			base.entrySubScene<GetUserData>(param);
		}
		return flag;
	}

	private string getGachaPointName()
	{
		// Reads the gacha id from the failed request's parameters. uint.Parse throws when the
		// parameter is missing or not a non-negative integer.
		uint gachaID = uint.Parse(this._pb.GetParam("gacha_id"));
		Localization instance = Localization.instance;
		GachaList.Info gachaInfo = GachaList.GetGachaInfo(gachaID);
		string result = string.Empty;
		if (gachaInfo != null)
		{
			// costType 0 and 1 map to localized point names. Any other cost type, or a gacha id
			// with no info, gives an empty string.
			switch (gachaInfo.costType)
			{
			case 0:
				result = instance.Get("TreasurePoint");
				break;
			case 1:
				result = instance.Get("CrystalMino");
				break;
			}
		}
		return result;
	}

	private bool isResumeBattleGetMaster(string apiName)
	{
		SystemData.StateInfo state = SystemData.State;
		// True only for master-data APIs while a battle is running or a start-battle response is
		// still outstanding.
		return (NetworkErrorHandler.isBattle || state._noStartBattleResponse) && APIName.checkGetMasterAPI(apiName);
	}

	private bool checkResumeBattleError(string apiName)
	{
		// Resends the packet and exits with 0 without calling sceneEnterServerAccess first, unlike
		// the other retry paths. Returns true so the caller skips its own handling.
		if (this.isResumeBattleGetMaster(apiName))
		{
			this._pb.retry();
			base.sceneExit(new SceneBase.EndResult(0));
			return true;
		}
		return false;
	}

	private enum Phase
	{
		wait_e,
		interval_e,
		toTitle_e,
		toTitleWait_e
	}
}
