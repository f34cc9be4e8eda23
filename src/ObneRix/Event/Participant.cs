/*
 * Shows the participants of a raid: on start it requests the participant list for the given raid
 * and boss, and the response handler fills the list view and moves to the display phase, while a
 * network failure opens the error handler sub-scene. From the list, an avatar tap shows a
 * friend-detail panel and a monster tap opens a monster display sub-scene. The left title button
 * returns from either view to the list; from the list, it and the right button ease the list out
 * and the scene exits once the tween ends.
 */
using System;
using static ObneRix.Event.Raid;
using UnityEngine;

namespace ObneRix.Event{
	public class Participant:EventBase{
		/// <summary>
		/// Input passed in through getIO; without it the scene exits at once.
		/// </summary>
		public class ParticipantParam{
			public string raidId;
			public RaidBossInfo bossInfo; 
		}

		private const string TITLE_NAME = "title_entrylist";

		private enum Phase{
			connect_e,
			display_e,
			dispFriendDetail_e,
			dispFriendMonster_e,
			exit_e
		}
		/// <summary>
		/// Drives eventUpdateScene and gates which inputs are accepted.
		/// </summary>
		private Phase          phase        = Phase.connect_e;
		private ParticipantListView plView;
		private ParticipantList partList = null;
		private PacketBase     packet       = null;
		private MonsterDisplay monsDispScene;
		private GameObject friendDetail = null;
		private readonly Vector3 FRIEND_DETAIL_POS = new Vector3(0,-60,0);
		protected override void eventStartScene(){
			ParticipantParam param = getIO<ParticipantParam>();
			listItemPrefab = loadRaidPrefab("RaidParticipant_Information");
			packet         = gameObject.AddComponent<PacketBase>();
			plView = initListView<ParticipantListView>();
			// The list view is created before this check, so the exit phase can still test its
			// tween.
			if(param == null){
				phase = Phase.exit_e;
				return;
			}
			EndCheckReason reason;
			// Only the ticker text depends on this check; the request below is sent either way.
			if(Raid.CheckSelectRaidBoss(param.bossInfo, out reason)){
				ModeQuestMenu.ticker.setMessage("raidParticipantList");
			}else{
				ModeQuestMenu.ticker.setMessage("raidParticipantHistory");
			}
			enterTitleBar(TITLE_NAME, true, false,titleButtonDelegate);
			ModeQuestMenu.titleBar.SetButtonEnable(true,false);
			ModeQuestMenu.mainMenu.ButtonEnabled = true;

			sceneEnterServerAccess();
			packet.InitPacket();
			// The delegate is set before post so the response reaches getParticipantListDelegate.
			packet.Delegate = getParticipantListDelegate;
			packet.SetParam("raid_id", param.raidId);
			packet.SetParam("raid_boss_real_id", param.bossInfo.raidBossRealId);
			packet.post("GetParticipantList",false);
			phase = Phase.connect_e;

		}
		
		protected override void eventUpdateScene(){
			switch(phase){
				case Phase.connect_e:
				break;
				case Phase.display_e:
					plView.listItemUpdate();
				break;
				case Phase.exit_e:
					if(plView.IsTweening){
						break;
					}
					menuExit(new EndResult(0));
				break;
			}
		}

		protected override void EndSubSceneNotify(SceneBase endScene, EndResult result){
			Type subSceneType = endScene.GetType();
			int endCode       = result.EndCode;
			if(subSceneType == typeof(NetworkErrorHandler) && endCode == 0){
			}
		}

		protected override bool titleButtonDelegate(MenuTitleBar.Button buttonSide){
			bool ret =false;
			// Title buttons are ignored while waiting for the server or while a dialog is open.
			if(phase == Phase.connect_e || sceneDialogCount() > 0){ //ダイアログ表示中
				return false;
			}
			switch(buttonSide){
			case MenuTitleBar.Button.left_e:
				easeDir = EaseDirection.backward_e;
				// Leaving a detail or monster view tears it down and eases the list back in
				// instead of exiting.
				if(phase == Phase.dispFriendDetail_e || phase == Phase.dispFriendMonster_e){
					if(monsDispScene != null){
						monsDispScene.Exit();
					}
					monsDispScene = null;
					if(friendDetail != null){
						Destroy(friendDetail);
					}
					friendDetail = null;
					allUIEnabled(true);
					easeInListView(plView);
					phase = Phase.display_e;
				}else{
					easeOutListView(plView);
					phase = Phase.exit_e;
				}
				ret = true;
				break;
			case MenuTitleBar.Button.right_e:
				easeDir = EaseDirection.forward_e;
				easeOutListView(plView);
				phase = Phase.exit_e;
				ret = true;
				break;
			}
			return ret;
		}
			
		private void getParticipantListDelegate(PacketBase.Result resultCode, string result_data){
			// Server access is closed on every result before branching.
			sceneExitServerAccess();
			switch(resultCode){
				case PacketBase.Result.success_e:
					partList = packet.Server.JsonDecode<ParticipantList>(result_data);
					makeParticipantList(plView,partList,0);
					easeInListView(plView);
					phase = Phase.display_e;
				break;
				default:
					entrySubScene<NetworkErrorHandler>(packet);
				break;
			}
		}
			
		private bool friendSelectAvatarDelegate(UIMessage instance, ListViewItem item){
			ParticipantListItem participantListItem = item as ParticipantListItem;

			ParticipantInfo param = participantListItem.Info;
			FriendData.Info fdi = createFriendDataInfo(param.leader, param.nickname, param.avatarId, param.level);
			// The friend info is built before this check, so the tapped item must carry Info even
			// when the tap is then rejected.
			if(phase != Phase.display_e){
				return false;
			}
			
			// The panel is kept in friendDetail so the left title button can destroy it.
			friendDetail = showFriendInformation(fdi, FRIEND_DETAIL_POS);
			
			easeDir = EaseDirection.forward_e;
			easeOutListView(plView);
			allUIEnabled(true);
			phase = Phase.dispFriendDetail_e;
			
			return true;
		}
		
		private bool friendSelectMonsterDelegate(UIMessage instance, ListViewItem item){
			ParticipantListItem participantListItem = item as ParticipantListItem;
			
			ParticipantInfo param = participantListItem.Info;
			if(phase != Phase.display_e){
				return false;
			}
			transitionMonsterDisplay(param);
			return true;
		}
		
		private void transitionMonsterDisplay(ParticipantInfo pinfo){
			easeDir = EaseDirection.forward_e;
			easeOutListView(plView);
			monsDispScene = entrySubScene<MonsterDisplay>(new MonsterDisplay.Param(pinfo.leader,true));
			ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, true);
			phase = Phase.dispFriendMonster_e;
		}
		
		protected void makeParticipantList(ParticipantListView listView, ParticipantList list, int mode){
			if(list != null){
				// Accepts every entry, so the list shows all participants.
				EventBase.JudgeDelegate<ParticipantInfo> pe = delegate(ParticipantInfo info) {
					return true;
				};
				makeListWithArray<ParticipantListItemInfo, ParticipantInfo>(listView, list.participantList, pe);
				listView.setListViewRange(createParticipantListItem);
			}
			
			// A missing response or an empty list shows the not-found dialog.
			if(list == null || listView.ItemInfoCount == 0){
				sceneDialogBox("participantFriendNotFound");
			}
		}
		
		private ParticipantListItem createParticipantListItem(EventListViewBase listView){
			// Item names are the current item count padded to three digits, so 7 becomes 007.
			ParticipantListItem participantListItem = listView.createItem<ParticipantListItem>(listView.ItemCount.ToString("000"), listItemPrefab);
			participantListItem.SelectAvatar = friendSelectAvatarDelegate;
			participantListItem.SelectMonster = friendSelectMonsterDelegate;
			return participantListItem;


		}
	}
}
