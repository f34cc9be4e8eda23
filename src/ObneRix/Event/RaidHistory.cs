/*
 * Shows the player's raid boss history. On scene start it posts GetRaidHistoryList for the current
 * raid id, and when the reply arrives it fills a boss list view, shows the banner and sets the
 * ticker. The phase field gates the title bar buttons, which act only while the list is displayed.
 * Each action eases the list out, then either opens a sub scene (event information, or a boss's
 * participant list) or, for the back button, waits for the ease-out tween before leaving the menu.
 * Returning from either sub scene eases the list back in.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ObneRix;
using ObneRix.Event;

namespace ObneRix.Event {
	public class RaidHistory : EventBase {
		private const string TITLE_NAME = "title_event";

		private enum Phase {
			connect_e = 0,
			dispList_e,
			dispRaidInformation_e,
			dispParticipant_e,
			exit_e,
		}
		private Phase phase = Phase.connect_e;

		private RaidBossListView blView;
		private PacketBase packet;
		private Raid.RaidEventList raidEventList;
		private Raid.RaidHistoryList historyList;

		private const string TICKER_HISTORY = "raidHistory";
		/// <summary>
		/// Maps ticker keys to how their parameter is filled. It is built lazily on first use and
		/// shared by all instances.
		/// </summary>
		private static Dictionary<string, int> tickerParamType = null;

		public RaidHistory() : base() {
		}
		
		protected override void eventStartScene() {
			listItemPrefab = loadRaidPrefab( "RaidBoss_Information" );

			packet = base.gameObject.AddComponent<PacketBase>();
			// getRaidHistoryListDelegate, set here, receives the reply of the post made at the end
			// of this method.
			packet.Delegate = getRaidHistoryListDelegate;

			enterTitleBar( TITLE_NAME, true, true, titleButtonDelegate );
			ModeQuestMenu.titleBar.SetButtonString( MenuTitleBar.Button.right_e, MenuTitleBar.Kind.detail_e );

			blView = initListView<RaidBossListView>();
			raidEventList = Raid.GetRaidEventList();

			// Title buttons stay disabled until the history reply arrives, so no transition can
			// start before the list exists.
			ModeQuestMenu.titleBar.SetButtonEnable( false, false );

			// A cached banner is used directly. Otherwise a GetBanner sub scene fetches it, and
			// EndSubSceneNotify applies it later.
			if(!string.IsNullOrEmpty(raidEventList.bannerHistory)) {
				Banner banner = getBanner(raidEventList.bannerHistory);
				if(banner != null) {
					setBanner(banner);
				} else {
					GetBanner.Param param = new GetBanner.Param();
					param.filename = raidEventList.bannerHistory;
					param.path = "/banner_raid";
					entrySubScene<GetBanner>(param);
				}
			} else {
				setBanner(null);
			}

			sceneEnterServerAccess();

			packet.InitPacket();
			packet.SetParam("raid_id", raidEventList.raidId);
			packet.post("GetRaidHistoryList");

			ModeQuestMenu.ticker.setMessage( string.Empty );

			phase = Phase.connect_e;
		}

		protected override void eventUpdateScene() {
			switch(phase) {
			case Phase.connect_e:
				break;

			case Phase.dispList_e:
				blView.listItemUpdate();
				break;

			case Phase.dispRaidInformation_e:
				break;

			case Phase.dispParticipant_e:
				break;

			case Phase.exit_e: 
				if(blView.IsTweening) {
					break;
				}
				menuExit( new SceneBase.EndResult(0) );
				break;
			}
		}

		protected override void EndSubSceneNotify( SceneBase endScene, SceneBase.EndResult result )  {
			System.Type endSceneType = endScene.GetType();
			if(endSceneType == typeof(GetBanner))
			{
				Banner banner = getBannerHandler(result);
				setBanner(banner);
				// If the banner arrives before the history reply, it is only stored here; the
				// reply handler shows it when the list appears.
				if(phase == Phase.dispList_e) {
					showBanner(true);
				}
			} 
			else
			{
				if(endSceneType == typeof(RaidEventInformation))
				{
					transitionRaidBossList(true);
				}
				else if(endSceneType == typeof(ObneRix.Event.Participant))
				{
					transitionRaidBossList(true);
				}

				// This also runs when other sub scenes end, such as the network error handler;
				// before any successful reply the ticker count is "0".
				setTickerMessage(TICKER_HISTORY);
			}
		}

		protected override bool titleButtonDelegate( MenuTitleBar.Button buttonSide ) {
			bool playSE = false;
			switch(buttonSide) {
			case MenuTitleBar.Button.left_e:
				{
					// Acts only from the list phase, so taps during a transition or before the
					// reply do nothing.
					if(phase == Phase.dispList_e) {
						easeDir = EaseDirection.backward_e;
						easeOutListView(blView);
						// eventUpdateScene calls menuExit once the list view is no longer
						// tweening.
						phase = Phase.exit_e;
					}
				}
				break;
			
			case MenuTitleBar.Button.right_e:
				{
					if(phase == Phase.dispList_e) {
						transitionEventInformation();
					}
				}
				break;
			}
			return playSE;
		}

		private bool raidBossSelectDelegate( UIMessage instance, ListViewItem item ) {
			RaidBossListItem bossItem = item as RaidBossListItem;
			Raid.RaidBossInfo info = bossItem.Info;
			transitionParticipantList(info);

			SoundManager.PlaySE( SoundManager.SEID.ok_e, 1f, 1f, 0f );
			return true;
		}

		private void getRaidHistoryListDelegate( PacketBase.Result resultCode, string result_data )  {
			// Buttons are re-enabled and server access is closed on every result, success or
			// failure.
			ModeQuestMenu.titleBar.SetButtonEnable( true, true );
			sceneExitServerAccess();
			switch( resultCode ) {
			case PacketBase.Result.success_e:
				historyList = packet.Server.JsonDecode<Raid.RaidHistoryList>(result_data);
				makeHistoryList(blView, historyList, 0);
				easeInListView(blView);
				showBanner(true);
				setTickerMessage(TICKER_HISTORY);
				
				phase = Phase.dispList_e;
				break;

			default:
				// On failure the phase stays connect_e, so the title buttons, though enabled, do
				// nothing.
				entrySubScene<NetworkErrorHandler>( packet );
				break;
			}
		}

		private void transitionEventInformation() {
			easeDir = EaseDirection.forward_e;
			easeOutListView(blView);

			EventInfo eventInfo = Raid.GetEventInfo();
			entrySubScene<RaidEventInformation>(new EventInformationBase.InfoParam(eventInfo, EventInformationBase.MenuId.information_e));

			phase = Phase.dispRaidInformation_e;
		}

		/// <summary>
		/// isBack picks the ease direction. All UI and both title buttons are re-enabled and the
		/// right button label is restored, so the list is interactive again.
		/// </summary>
		private void transitionRaidBossList(bool isBack) {
			easeDir = isBack ? EaseDirection.backward_e : EaseDirection.forward_e;
			easeInListView(blView);

			showBanner(true);

			allUIEnabled(true);

			ModeQuestMenu.titleBar.SetButtonEnable( true, true );
			ModeQuestMenu.titleBar.SetButtonString( MenuTitleBar.Button.right_e, MenuTitleBar.Kind.detail_e );

			phase = Phase.dispList_e;
		}

		private void transitionParticipantList(Raid.RaidBossInfo bossInfo) {
			easeDir = EaseDirection.forward_e;
			easeOutListView(blView);

			// The banner stays hidden while the participant sub scene is open;
			// transitionRaidBossList shows it again.
			showBanner(false);

			Participant.ParticipantParam param = new Participant.ParticipantParam();
			param.raidId = raidEventList.raidId;
			param.bossInfo = bossInfo;
			entrySubScene<Participant>(param);

			phase = Phase.dispParticipant_e;
		}

		private void setTickerMessage(string key) {
			string p0 = string.Empty;
			if(key != null) {
				if(tickerParamType == null) { 
					tickerParamType = new Dictionary<string, int>(){ {TICKER_HISTORY, 0} };
				}
				int paramType;
				// Keys without an entry keep an empty parameter. Type 0 fills it with
				// raidBossMaxNum, so 12 gives "12", or "0" while historyList is still null.
				if(tickerParamType.TryGetValue(key, out paramType)) {
					switch(paramType) {
					case 0:
						uint num = (historyList == null) ? 0 : historyList.raidBossMaxNum;
						p0 = num.ToString();
						break;
					}
				}
			}

			ModeQuestMenu.ticker.setMessage( key, p0 );
		}

		private void makeHistoryList(RaidBossListView listView, Raid.RaidHistoryList list, int mode) {
			// リストの作成.
			if(list != null) {
				// The predicate given to makeListWithArray is true for a boss whose remaining time
				// is zero or whose HP is 0.
				EventBase.JudgeDelegate<Raid.RaidBossInfo> judgeDelegate = delegate(Raid.RaidBossInfo info) {
					return info.RemainTime == TimeSpan.Zero || info.restHp == 0;
				};
				makeListWithArray<RaidBossListItemInfo, Raid.RaidBossInfo>( listView, list.raidBossList, judgeDelegate );

				// 作成するリストアイテムの指定
				listView.setListViewRange( createRaidBossListItem );
			}

			// リストに何も無ければダイアログ表示用のフラグをセット
			if(list == null || listView.ItemInfoCount == 0) {
				// Shown both when no list was decoded and when it produced no items.
				sceneDialogBox( "raidHistoryNotFound" );
			}
		}

		private RaidBossListItem createRaidBossListItem( EventListViewBase listView ) {
			// Items are named by the current item count padded to three digits, so the item
			// created when ItemCount is 7 gets "007".
			RaidBossListItem item = listView.createItem<RaidBossListItem>( listView.ItemCount.ToString("000"), listItemPrefab );
			// 決定時のハンドル登録
			item.ClickDelegate = raidBossSelectDelegate;
			return item;
		}
	}
}
