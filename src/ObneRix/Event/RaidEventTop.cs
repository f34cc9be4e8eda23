/*
 * Drives the raid event top screen. It builds the boss list, the optional raid gauge and the
 * player info window, and it routes the player into boss detail, event information or history, or
 * back out of the menu. initializeEventTop reads the entry parameters and the cached event list.
 * createHomeUI lays out the gauge, window and list, and startSelectEvent fills the list, first
 * refetching from the server when Raid reports the cached list as stale. Choosing a boss goes
 * through transitionRaidBossInformation into the RaidBossDetail sub-scene, and endSubSceneNotify
 * maps that scene's end code to a return to the list or an exit. selectRaidBossInfo, transParam
 * and useGuts carry state between these steps and end up in the exit result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ObneRix.Event;

namespace ObneRix.Event
{
	public class RaidEventTop : EventTopBase
	{
		/// <summary>
		/// Vertical space reserved for the gauge: initRaidGauge returns it, and createHomeUI pushes
		/// the info window and the list down by this amount.
		/// </summary>
		private const float RAID_GAUGE_HEIGHT = 59f;
		private const float BOSS_LIST_TOP_MARGIN = 20f;
		private const float BOSS_LIST_BOTTOM_MARGIN = 52f;
		private const float BOSS_LIST_VIEW_OFFSET_Z = 60f;
		
		/// <summary>
		/// Stamina to spend. It is copied from the boss detail result when that scene ends with
		/// code 1, and exitEventTop passes it on in RaidTopReturn.
		/// </summary>
		private uint useGuts = 1;
		private readonly Vector3 MESSAGE_POS = new Vector3(0f, 0f, -10f);
		private readonly Vector3 RAID_GAUGE_POS = new Vector3(0f, 267f, -50f);		// RAIDゲージの表示位置
		
		/// <summary>
		/// Set to selectBoss_e when the list is shown and to dispBossInformation_e when boss detail
		/// opens; processSelectEvent takes no per-phase action.
		/// </summary>
		private SelectPhase phase;								// 進捗
		private UILabel			infoLabel = null;
		private Raid_Event_MyInformation infoWindow = null;		// Raid_Event_MyInformationのインスタンス
		private RaidGaugeController raidGaugeController = null;	// ゲージを制御するクラス
		private Raid.RaidBossInfo selectRaidBossInfo = null;
		// イベント情報
		private Raid.RaidEventList raidEventList = null;
		/// <summary>
		/// Battle return data from the entry parameters. It supplies the boss for the
		/// back-to-detail transition and decides whether the lose dialog appears; it is cleared
		/// once the lose dialog's first button is handled.
		/// </summary>
		private Raid.TransitionParam transParam = null;

		private bool isFinishDiscovererOnly = false;			// 発見かつ討伐プレイヤーのみ戦闘可能か
		private bool isRewardFinisherOnly = false;				// 報酬を受け取れる討伐プレイヤーか

		protected override bool IsInSession
		{
			get
			{
				return (null != raidEventList && raidEventList.IsInSession);
			}
		}

		protected override int TotalRanking
		{
			get
			{
				// Reads 0 when no list is loaded, and startEventInformation treats 0 as inside the
				// all-players ranking range.
				return (null != raidEventList) ? raidEventList.ranking : 0;
			}
		}

		protected override float ListViewOffsetZ
		{
			get
			{
				return BOSS_LIST_VIEW_OFFSET_Z;
			}
		}

		///////////////////////////////////////////////////////////////////////////
		// Unity関連

		protected override void initializeEventTop()
		{
			// param may be null; then no boss is preselected and no transition data is kept.
			RaidTopParam param = getIO<RaidTopParam>();

			Raid.ResetBondsAttenuate();

			// イベントリストの作成
			listItemPrefab = loadRaidPrefab("RaidBoss_Information");
			elView = this.initListView<RaidBossListView>();
			raidEventList = Raid.GetRaidEventList();

			if(null != param)
			{
				selectRaidBossInfo = param.selectedBoss;
				transParam = param.transParam as Raid.TransitionParam;
			}

			// Outside the session a preselected boss is dropped, so startTransition's
			// BossInfomation_e branch finds no boss and returns false.
			if(false == IsInSession)
			{
				selectRaidBossInfo = null;
			}

			// Both flags come from the event list's extra parameters and stay false when no list
			// is cached.
			isFinishDiscovererOnly = null != raidEventList && raidEventList.IsContainsExParam("DISCOVERER_IS_FINISHER");
			isRewardFinisherOnly = null != raidEventList && raidEventList.IsContainsExParam("REWARD_FINISHER_ONLY");
		}

		protected override void startEventTop()
		{
			// The first raid tutorial is only offered once at least one boss exists.
			if(null != raidEventList && 0 < raidEventList.raidBossNum)
			{
				// チュートリアル表示
				showTutorialDialog(Raid.Tutorial.event_e);
			}
		}
		/// <summary>終了の時に呼ばれる</summary>
		protected override void exitEventTop()
		{
			RaidTopReturn endResult = new RaidTopReturn(0);
			endResult.selectedBoss = selectRaidBossInfo;
			endResult.useGuts = useGuts;
			menuExit(endResult);
		}

		/// <summary>トランジション開始時のイベント</summary>
		protected override bool startTransition(EventTransitionParam.MenuId menuId)
		{
			// The method returns true only when it has started a boss detail transition for the
			// given menu id.
			bool isReady = false;

			if(EventTransitionParam.MenuId.BossInfomation_e == menuId)
			{
				if(null != selectRaidBossInfo)
				{
					// Bossカードの表示に移行
					transitionRaidBossInformation(selectRaidBossInfo);
					isReady = true;
				}
			}
			else if(null != transParam)
			{
				// ボス詳細へ戻る
				if(EventTransitionParam.MenuId.BackToBossDetail_e == menuId)
				{
					selectRaidBossInfo = transParam.raidBossInfo;
					transitionRaidBossInformation(selectRaidBossInfo);
					isReady = true;
				}
			}
			return isReady;
		}

		protected override void processSelectEvent()
		{
			switch(phase)
			{
			case SelectPhase.selectBoss_e:
				break;
			case SelectPhase.dispBossInformation_e:
				break;
			}
		}

		/// <summary>
		///	サブシーン終了時の通知
		/// </summary>
		protected override bool endSubSceneNotify(
			SceneBase endScene, SceneBase.EndResult result)
		{
			// Only a RaidBossDetail ending with a RaidBossReturn is handled; any other scene or
			// result type returns false.
			Type resultType = endScene.GetType();
			if(resultType == typeof(RaidBossDetail))
			{
				RaidBossDetail.RaidBossReturn bossInfo
					= result as RaidBossDetail.RaidBossReturn;
				if(null != bossInfo)
				{
					// End code 0 returns to the boss list, and 1 exits through exitEventTop with
					// the chosen stamina. Codes 2 and 3 leave at once with return codes 1 and 2.
					// Any other code changes nothing but is still reported as handled.
					if(0 == bossInfo.EndCode)
					{
						transitionSelectEvent(true);
					}
					else if(1 == bossInfo.EndCode)
					{
						useGuts = bossInfo.useGuts;
						setPhase(Phase.exit_e);
					}
					else if(2 == bossInfo.EndCode)
					{
						menuExit(new RaidTopReturn(1));
					}
					else if(3 == bossInfo.EndCode)
					{
						menuExit(new RaidTopReturn(2));
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Each element is skipped while it has not been created yet.
		/// </summary>
		protected override void setMultiAspect()
		{
			// myInfomationの配置
			if(null != infoWindow)
			{
				SceneBase._screen.setMultiAspectTop(infoWindow.gameObject);
			}

			// 戦績表の配置
			if(null != historyButton)
			{
				SceneBase._screen.setMultiAspectBottom(historyButton.go);
			}

			// ゲージの配置
			if(null != raidGaugeController)
			{
				raidGaugeController.SetOffsetY(SceneBase._screen.offsetY);
			}
		}

		// ===================================================================
		protected override void createHomeUI()
		{
			// This stays empty unless the event is a boss event, so the empty-list label then
			// shows no text.
			string noDataMessage = string.Empty;
			float offsetY = 0f;

			if(null != eventInfo && eventInfo.isEventType_Boss())
			{
				// 戦績表
				createHistoryButton();

				noDataMessage = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "raidTopBossNotFound");
			}

			// RAIDゲージの表示
			offsetY = initRaidGauge();

			// 背景
			GameObject windowObj = loadEventUI(EventPrefab.GetEventTop(), _uiTop);

			// The window starts hidden; startSelectEvent shows it, and showEventTopUI toggles it
			// through Hide rather than deactivating the object.
			infoWindow = windowObj.AddComponent<Raid_Event_MyInformation>();
			infoWindow.SetInfo(raidEventList, eventInfo);
			infoWindow.Hide = true;

			// オフセット分ずらす
			setOffsetY(windowObj, -offsetY);

			// Worked example: with the 59 gauge height and a window Height of 100, offsetY becomes
			// 160, so the list moves down and shrinks by 160.
			offsetY += (infoWindow.Height + 1f);

			Vector3 listViewOffsetPos = elView.Position;
			Vector4 clipRange = elView.ClipRange;

			// ずらした分だけ ListView の枠を狭める
			float height = clipRange.w - offsetY;
			listViewOffsetPos.y = listViewOffsetPos.y - offsetY;
			// The new centre puts the clip's top edge one unit above the list origin. For example,
			// a 600 clip height shrunk by 160 gives w 440 and y -219.
			clipRange.y = height * -0.5f + 1f;
			clipRange.w = height;

			elView.Position = listViewOffsetPos;
			elView.ClipRange = clipRange;
			elView.MarginTopPos = BOSS_LIST_TOP_MARGIN;
			elView.MarginBottomPos = BOSS_LIST_BOTTOM_MARGIN;
			
			adjustListViewScrollBar(elView, 0.8f);

			// The label is created once and reused if the home UI is built again. It starts
			// hidden, and startSelectEvent enables it only when the list has no items.
			if(null == infoLabel)
			{
				infoLabel = SceneBase._guiMng.CreateLabel(
					"raidTopMessage", _uiTop, MESSAGE_POS, noDataMessage, UIWidget.Pivot.Center);
			}
			infoLabel.text = noDataMessage;
			infoLabel.enabled = false;

			setMultiAspect();
		}

		protected override void showEventTopUI(bool isShow)
		{
			if(null != historyButton)
			{
				VersionUtility.SetActive(historyButton.go, isShow);
			}

			if(null != infoLabel)
			{
				VersionUtility.SetActive(infoLabel.gameObject, isShow);
			}

			if(null != raidGaugeController)
			{
				VersionUtility.SetActive(raidGaugeController.gameObject, isShow);
			}

			if(null != infoWindow)
			{
				// ここで VersionUtility.SetActive を設定してしまうとコンポーネントが無効化されてしまって Awake 処理が走らなくなる
				infoWindow.Hide = !isShow;
			}
		}

		// ===================================================================
		/// <summary>インスタンスの指定オフセット移動</summary>
		private void setOffsetY(GameObject go, float offsetY)
		{
			if(null == go)
			{
				return;
			}

			Transform trans = go.transform;
			Vector3 pos = trans.localPosition;
			pos.y += offsetY;
			trans.localPosition = pos;
		}

		///////////////////////////////////////////////////////////////////////////
		// 通信関連

		/// <summary>サーバーから、再取得</summary>
		protected override void startGetEventList()
		{
			// The reply arrives in getRaidEventListDelegate; until then the phase is
			// getEventList_e.
			sceneEnterServerAccess();

			packet.Delegate = getRaidEventListDelegate;
			packet.InitPacket();
			packet.post("GetRaidEventList");

			setPhase(Phase.getEventList_e);
		}
		/// <summary>
		/// 通信結果
		/// </summary>
		private void getRaidEventListDelegate(PacketBase.Result resultCode, string result_data)
		{
			sceneExitServerAccess();

			// The cached list is dropped before the result is checked. After a failed request
			// raidEventList stays null, so IsInSession and TotalRanking read as no event.
			raidEventList = null;
		
			switch(resultCode)
			{
				case PacketBase.Result.success_e:
					break;
				default:
					entrySubScene<NetworkErrorHandler>(packet);
					return;
			}

			// listの更新
			raidEventList = packet.Server.JsonDecode<Raid.RaidEventList>(result_data);

			// The decoded list goes to Raid, and to the info window if one exists, before the list
			// screen is rebuilt.
			Raid.SetRaidEventList(raidEventList, eventInfo);

			if(null != infoWindow)
			{
				infoWindow.SetInfo(raidEventList, eventInfo);
			}

			// The back flag for the rebuild is true when the screen was easing backward.
			transitionSelectEvent(EventBase.EaseDirection.backward_e == easeDir);
		}
		/// <summary>イベント情報</summary>
		protected override void startEventInformation(bool isToRanking)
		{
			EventInformationBase.MenuId id = EventInformationBase.MenuId.information_e;
			// ランク圏外すぎるとランキングが取れないので、
			// サーバーで定義しているランキング範囲に制限をかける
			if(isToRanking)
			{
				// Worked example: a ranking of 150 or a negative ranking opens the friend ranking,
				// while 0 through 100 opens the all-players ranking.
				if(0 > TotalRanking || 100 < TotalRanking)
				{
					id = EventInformationBase.MenuId.rankingFriend_e;
				}
				else
				{
					id = EventInformationBase.MenuId.rankingAll_e;
				}
			}
			entrySubScene<RaidEventInformation>(
				new EventInformationBase.InfoParam(eventInfo, id));
		}

		/// <summary>ボス選択戦闘</summary>
		protected override bool startSelectEvent(bool isBack)
		{
			// 開始時間をすぎた
			if(Raid.IsNeedUpdateRaidEventList())
			{
				startGetEventList();
				return false;
			}

			if(null != infoWindow)
			{
				infoWindow.Hide = false;
			}

			if(null != eventInfo && eventInfo.isEventType_Boss())
			{
				// Only boss events fill the list.
				makeRaidBossList(elView, raidEventList, 0);
			}

			easeInListView(elView);
			// Returning to the list clears the selection, so exitEventTop reports no boss unless
			// one is chosen again.
			selectRaidBossInfo = null;

			if(null != infoLabel)
			{
				// リストに１つも要素がない
				infoLabel.enabled = (0 == elView.ItemInfoCount);
			}

			phase = SelectPhase.selectBoss_e;

			ModeQuestMenu.ticker.setMessage("raidTop");
			return true;
		}
		/// <summary>戦績</summary>
		protected override void startEventHistory()
		{
			entrySubScene<RaidHistory>();
		}

		private void transitionRaidBossInformation(Raid.RaidBossInfo info)
		{
			// 詳細表示が中断された時にイベントトップを開く可能性がある。
			// このままでは、ListとDetailが重なるので
			// 待機中のイベントを直接終了するようにする。
			if(!IsInSession)
			{
				transitionEventInformation(false);
				return;	// 本来transitionSelectEvent(false)が起こるのでreturn
			}
			
			// The selection is stored before the null check, so a null info also clears it.
			selectRaidBossInfo = info;
			if(null == info)
			{
				transitionSelectEvent(false);
				return;
			}
			// The list, top UI and banner are hidden before the detail sub-scene is entered.
			easeDir = EventBase.EaseDirection.forward_e;
			easeOutListView(elView);
			showEventTopUI(false);
			showBanner(false);
			
			// 負けたクエスト情報取り出し
			if(null != transParam)
			{
				// A transParam result of 0 or 2 opens the lose dialog; any other result skips it.
				if(0 == transParam.result
				|| 2 == transParam.result)
				{
					createLoseDialog(info, transParam);
				}
			}

			// チュートリアル表示
			int minute = raidEventList.staminaRecoverTime / 60;
			// staminaRecoverTime goes through integer division by 60, so 330 gives "5", which
			// fills the mission tutorial text.
			showTutorialDialog(Raid.Tutorial.mission_e, minute.ToString());

			RaidBossDetail.RaidBossParam param = new RaidBossDetail.RaidBossParam();
			param.selectedBoss = info;

			entrySubScene<RaidBossDetail>(param);

			phase = SelectPhase.dispBossInformation_e;
		}
		
		/// <summary>バナーの更新</summary>
		private void updateBanner()
		{
			// Outside the session the banner is left unchanged. A banner found by
			// EventBase.getBanner is applied directly; otherwise the GetBanner sub-scene is
			// entered for the file under /banner_raid. An empty name clears the banner.
			if(null == raidEventList
			|| false == raidEventList.IsInSession)
			{
				return;
			}

			// バナーの設定
			if(!String.IsNullOrEmpty(raidEventList.bannerTop))
			{
				EventBase.Banner banner = null;
				banner = EventBase.getBanner(raidEventList.bannerTop);
				if(null != banner)
				{
					setBanner(banner);
				}
				else
				{
					GetBanner.Param param = new GetBanner.Param();
					param.filename = raidEventList.bannerTop;
					param.path = "/banner_raid";
					entrySubScene<GetBanner>(param);
				}
			}
			else
			{
				setBanner(null);
			}
		}

		/// <summary>ゲージ部分の生成</summary>
		private float initRaidGauge()
		{
			// Non-boss events get no gauge and an offset of 0, so the window and list stay where
			// they are.
			if(null == eventInfo || !eventInfo.isEventType_Boss())
			{
				return 0f;
			}

			string path = "RaidGaugeGutsOnly";
			// USE_COMBO selects the RaidGauge prefab instead of RaidGaugeGutsOnly.
			if(null != raidEventList && raidEventList.IsContainsExParam("USE_COMBO"))
			{
				path = "RaidGauge";
			}
			GameObject obj = loadRaidUI(path);
			if(null == obj)
			{
				return 0f;
			}
			obj.transform.localPosition = RAID_GAUGE_POS;
			raidGaugeController = obj.AddComponent<RaidGaugeController>();
			raidGaugeController.CallInitialize();
			raidGaugeController.InitGaugeController(raidEventList);

			// The gauge is created inactive, and showEventTopUI activates it.
			VersionUtility.SetActive(obj, false);

			// The fixed height is returned even though the gauge starts hidden, so the layout
			// keeps room for it.
			return RAID_GAUGE_HEIGHT;
		}
		
		/// <summary>負けたときのダイアログ</summary>
		private void createLoseDialog(Raid.RaidBossInfo info, Raid.TransitionParam param)
		{
			// The lose tutorial shows at most once, ahead of the lose dialog.
			showTutorialDialog(Raid.Tutorial.lose_e);

			DialogBase dlg = sceneDialogBox("raidLose", loseDialogDelegate, null, string.Empty);
			GameObject addObj = dlg.AdditionalObject;
			// The battle info panel is added only when the dialog provides an additional object.
			AdditionalRaidLose addWin = null == addObj ? null : addObj.AddComponent<AdditionalRaidLose>();
			if(null != addWin)
			{
				addWin.SetBattleInfo(info, param, isRewardFinisherOnly);
			}
		}
		private void loseDialogDelegate(DialogBoxBase instance, string key, int buttonIdx)
		{
			// For button 0 with helpCall 1, a confirmation dialog opens, and either answer is
			// posted to RequestRaidHelper with UI input disabled until the reply. transParam is
			// cleared in both branches of button 0, so the same loss is not handled again.
			if(0 == buttonIdx)
			{
				// 救助依頼可能
				if(1 == transParam.helpCall)
				{
					sceneDialogBox("confirmRequestRaidHelper", (_dlg, _mes, _idx) =>
					{
						// 救助依頼する(request=1)、依頼しない(request=0)
						int request = (_idx == 1) ? 1 : 0;

						sceneEnterServerAccess();

						packet.Delegate = apiNameRequestRaidHelperDelegate;
						packet.InitPacket();
						packet.SetParam("raid_boss_real_id", selectRaidBossInfo.raidBossRealId);
						packet.SetParam("request", request);
						packet.post("RequestRaidHelper");

						allUIEnabled(false);
					}, string.Empty);
				}
				else
				{
					// isBattle is cleared here directly, or after the helper reply when a request
					// is posted.
					NetworkErrorHandler.isBattle = false;
				}
				transParam = null;	// 戦闘ハンドリング済みに
			}
			else
			{
				NetworkErrorHandler.isBattle = false;
			}
		}
		private void apiNameRequestRaidHelperDelegate(PacketBase.Result resultCode, string result_data)
		{
			sceneExitServerAccess();

			// リザルトコードとキーのマッピング情報
			Dictionary<PacketBase.Result, string> resultText = new Dictionary<PacketBase.Result, string>();
			// Result codes found in this map replace the result dialog's main text; success_e has
			// no entry, so its dialog keeps its own text.
			resultText.Add(PacketBase.Result.helper_not_found_e, "errMsgHelperNotFound");
			resultText.Add(PacketBase.Result.helper_selected_e, "errMsgAlreadyHelpCall");
			resultText.Add(PacketBase.Result.no_event_e, "errMsgNoEvent");
			resultText.Add(PacketBase.Result.boss_not_found_e, "noBattle");
			resultText.Add(PacketBase.Result.end_battle_hunted_e, "errMsgAlreadyEndBattle");
			resultText.Add(PacketBase.Result.end_battle_timeout_e, "errMsgTimeoutEndBattle");
			resultText.Add(PacketBase.Result.not_discoverer_e, "errRequestRaidHelperBase");
			
			switch(resultCode)
			{
				// Each of these results decodes the reply, adds any combo bonus to the cached
				// list, and opens a result dialog that re-enables UI when closed.
				case PacketBase.Result.helper_selected_e:		// 既に依頼済み.
				case PacketBase.Result.helper_not_found_e:		// 依頼したボスの取得に失敗.
				case PacketBase.Result.not_discoverer_e:		// 発見プレイヤーではない場合、エラー
				case PacketBase.Result.boss_not_found_e:		// ボス情報取得に失敗.
				case PacketBase.Result.end_battle_hunted_e:		// ボス既に討伐済
				case PacketBase.Result.end_battle_timeout_e:	// 遅れて送信してきた
				case PacketBase.Result.success_e:				// エラーなし
				case PacketBase.Result.no_event_e:				// イベント終了済
				{
					// api処理成功
					Raid.RequestRaidHelperResult result = packet.Server.JsonDecode<Raid.RequestRaidHelperResult>(result_data);
					string gainPoint = string.Empty;
					// api処理成功かつ、救助依頼成功の場合のみ値が取れる(エラーの場合、値は空になる)
					int raidComboBonus = (null != result) ? result.raidComboAddValue : 0;
					// Worked example: a decoded bonus of 3 adds 3 to raidComboAddValue and picks
					// the with-bonds dialog showing "3". A bonus of 0 or a null result picks the
					// base dialog with an empty point string.
					if(0 < raidComboBonus)
					{
						if(null != raidEventList)
						{
							raidEventList.raidComboAddValue += raidComboBonus;
						}
						gainPoint = raidComboBonus.ToString();
					}
					// 回収値がない場合は依頼失敗ダイアログ
					string dlgKey = ( 0 >= raidComboBonus ) ? "resultRequestRaidHelperBase" : "resultRequestRaidHelperWithBonds";
					DialogBase dlg = sceneDialogBox(dlgKey, (_dlg, _key, _buttonIdx) =>
					{
						// UI操作を有効に戻す
						allUIEnabled(true);
					}, string.Empty, gainPoint);
					// 表示するメッセージ
					string addMessage = null;
					if(resultText.TryGetValue(resultCode, out addMessage))
					{
						dlg.SetMainText(addMessage, string.Empty);
					}
					break;
				}
				// No dialog is shown for this code; UI input is only re-enabled.
				case PacketBase.Result.no_request_e:			// 依頼がない.
				{
					// 依頼しなかった
					allUIEnabled(true);
					break;
				}
				default:
				{
					// 不明なエラー. ネットワークエラー
					allUIEnabled(true);
					entrySubScene<NetworkErrorHandler>(packet);
					break;
				}
			}
			// 戦闘強制終了状態の解除. IsBattle==trueの場合、強制終了させられなくなる
			NetworkErrorHandler.isBattle = false;
		}

		/// <summary>リスト選択</summary>
		private bool raidBossSelectDelegate(UIMessage instance, ListViewItem item)
		{
			// A boss opens only if Raid.CheckSelectRaidBoss passes and, when only the
			// discoverer-finisher may fight, the boss has CanBattle. Failing that rule shows an
			// error dialog that re-enables the list, whatever the check returned. Otherwise the
			// end reason is shown and the list is refetched.
			RaidBossListItem raidItem = item as RaidBossListItem;
			Raid.RaidBossInfo bossInfo = raidItem.Info;
			// 発見かつ討伐プレイヤーのみ戦闘可能な場合、参加可能フラグをチェック
			bool isOk = (false == isFinishDiscovererOnly || bossInfo.CanBattle);
			
			EndCheckReason endReason;
			if(Raid.CheckSelectRaidBoss(bossInfo, out endReason) && true == isOk)
			{
				transitionRaidBossInformation(bossInfo);
			}
			else
			{
				if(false == isOk)
				{
					sceneDialogBox("errMsgFinishDiscovererOnly", (dlg, key, buttonIdx) =>
					{
						elView.EventEnabled = true;
						allUIEnabled(true);
					});
					return true;
				}
				// ここに来た時点で終了済み.
				showEndEventDialog(endReason, null);
				// 表示をリフレッシュします。
				startGetEventList();
			}
			// The OK sound plays both when a boss opens and when an ended boss is reported, but
			// not for the discoverer-only error.
			SoundManager.PlaySE(SoundManager.SEID.ok_e, 1f, 1f, 0f);
			return true;
		}

		private void makeRaidBossList(
			EventListViewBase listView,
			Raid.RaidEventList list,
			int mode)
		{
			if(null != list)
			{
				// 有効な要素のみリストに表示
				JudgeDelegate<Raid.RaidBossInfo> del = delegate(Raid.RaidBossInfo info)
				{
					// Only bosses with time left and a restHp other than zero are listed.
					return (TimeSpan.Zero < info.RemainTime && info.restHp != 0);
				};
				if(null != (listView as RaidBossListView))
				{
					// 発見かつ討伐可能プレイヤーのみ振る舞いによるソート
					(listView as RaidBossListView).sortMode = list.IsContainsExParam("DISCOVERER_IS_FINISHER") ?
						RaidBossListView.SortMode.byDiscovererFinish_e : RaidBossListView.SortMode.byDiscoverDateTime_e;
				}

				// Item infos are built from the filtered array, then setListViewRange creates the
				// visible items through createRaidBossListItem.
				makeListWithArray<RaidBossListItemInfo, Raid.RaidBossInfo>(
					listView, list.raidBossList, del);
				listView.setListViewRange(
					new EventListViewBase.CreateListItem(createRaidBossListItem));
			}
		}
		/// <summary>item生成</summary>
		private RaidBossListItem createRaidBossListItem(EventListViewBase listView)
		{
			// Items are named by the current ItemCount padded to three digits; for example, 7
			// gives "007".
			RaidBossListItem item = listView.createItem<RaidBossListItem>(
				listView.ItemCount.ToString("000"), listItemPrefab);
			item.ClickDelegate = raidBossSelectDelegate;
			return item;
		}

		/// <summary>チュートリアルの表示</summary>
		private void showTutorialDialog(Raid.Tutorial tutorialType, params string[] optionText)
		{
			// Each tutorial kind shows once. A kind already set in the stored state returns at
			// once; otherwise event, mission and lose store bit 0, 1 or 2 and open their dialog,
			// and the info is written back.
			SystemData.TutorialInfo tuto = SystemData.Tutorial;
			Raid.Tutorial state = (Raid.Tutorial)tuto.raid;
			if((state & tutorialType) != 0)
			{
				return;
			}

			if((tutorialType & Raid.Tutorial.event_e) != 0)
			{
				tuto.raid = (int)state | 1 << 0;
				sceneDialogBox("tutorialRaidStep1", null, null, optionText);
			}
			else if((tutorialType & Raid.Tutorial.mission_e) != 0)
			{
				tuto.raid = (int)state | 1 << 1;
				sceneDialogBox("tutorialRaidStep2", null, null, optionText);
			}
			else if((tutorialType & Raid.Tutorial.lose_e) != 0)
			{
				tuto.raid = (int)state | 1 << 2;
				sceneDialogBox("tutorialRaidStep3", null, null, optionText);
			}
			SystemData.Tutorial = tuto;
		}

		///////////////////////////////////////////////////////////////////////////
		// パラメータ

		/// <summary>フェーズ</summary>
		private enum SelectPhase : int
		{
			/// <summary>ボス選択中</summary>
			selectBoss_e = 0,
			/// <summary>情報表示中</summary>
			dispBossInformation_e = 1,
		}

		/// <summary>RAIDイベントトップページに入る際に渡してくる情報EventTopBase.EventTopParamを継承しています</summary>
		public class RaidTopParam : EventTopBase.EventTopParam
		{
			/// <summary>選択中のボス</summary>
			public Raid.RaidBossInfo selectedBoss = null;
		}
		/// <summary>RAIDイベントトップページから遷移する際に渡してくる情報SceneBase.EndResultを継承しています</summary>
		public class RaidTopReturn : SceneBase.EndResult
		{
			public Raid.RaidBossInfo selectedBoss = null;
			/// <summary>
			/// Defaults to 1, the same as the screen's own useGuts.
			/// </summary>
			public uint useGuts = 1;
			public RaidTopReturn(int code) : base(code) {}
		}
	}

}
