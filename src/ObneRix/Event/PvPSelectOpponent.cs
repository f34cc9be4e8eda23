/*
 * Lets the player pick a PvP opponent: it fetches the matching list, or reuses a static copy
 * fetched less than 60 seconds earlier, fills the list view and waits for input. Tapping an
 * opponent opens the deck-check sub-scene, whose end code returns to the list, starts the battle
 * or leaves for the purchase screen; avatar and monster taps open detail views that the left title
 * button closes. Exiting waits for the list tween, then reports the return code and, only for a
 * battle start, the chosen opponent.
 */
using System;
using static ObneRix.Event.PvP;
using UnityEngine;

namespace ObneRix.Event {
	public class PvPSelectOpponent : EventBase {
		public const  int    END_CODE_BACK        = 0;		//相手選びに戻る
		public const  int    END_CODE_START       = 1;		//裏向きランキングに戻る
		public const  int    END_CODE_TO_BUY_MINO = 2;		//裏向きランキングに戻る(緊急事態にミノ販売画面に移動する)

		private const string TITLE_NAME           = "title_event";
		private const int    UPDATE_INTERVAL      = 60;	//60秒に一回更新チェックを行う

		private enum Phase {
			getMatchingList_e,
			startSelectOpponent_e,
			selectOpponent_e,
			dispFriendDetail_e,
			dispFriendMonster_e,
			exit_e
		}

		//結果通知
		public class Output : EndResult {
			/// <summary>
			/// Set only when the scene ends with END_CODE_START, since toExit clears the selection
			/// for other codes.
			/// </summary>
			public OpponentInfo opponentInfo = null;
			public Output(int code) : base(code) {}
		}

		//-----------------------------------
		//個別データ
		private static MatchingList lastGetMatchingList  = null;	//下のデータとペアで参照すること
		/// <summary>
		/// MinValue marks no fetch yet, which makes the next age check exceed the interval and
		/// reload.
		/// </summary>
		private static System.DateTime lastUpdateMatchingListDate = System.DateTime.MinValue;

		//-----------------------------------
		//メンバー

		private Phase phase = Phase.getMatchingList_e;
		private PacketBase packet = null;
		private OpponentInfo selectOpponentInfo = null;
		private MonsterDisplay monsDispScene;
		private GameObject friendDetail = null;
		/// <summary>
		/// Passed out in Output when the exit phase completes.
		/// </summary>
		private int returnCode = END_CODE_BACK;

		//=============================================================
		//初期化
		protected override void eventStartScene() {
			//一部トランジション
			easeDir = EaseDirection.forward_e;

			//一覧用の設定
			listItemPrefab = loadPvPPrefab("OpponentList");	//どうせ一つだから

			packet = base.gameObject.AddComponent<PacketBase>();

			//リストビュー
			initListView<OpponentListView>();

			enterTitleBar(TITLE_NAME, true, false);

			ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.decide_e);

			// Either shows the cached list or posts a request; both paths end in toSelectOpponent
			// on success.
			getPvPMatchingList();
		}


		//アップデート
		protected override void eventUpdateScene() {
			switch(phase) {
			case Phase.getMatchingList_e:
				//何もしない
			break;

			// A one-frame step: UI input is re-enabled here and the list updates from the next
			// frame.
			case Phase.startSelectOpponent_e:
				allUIEnabled(true);
				phase = Phase.selectOpponent_e;
			break;

			case Phase.selectOpponent_e:
				sceneListView.listItemUpdate();
			break;

			case Phase.exit_e:
				// Waits until the list has finished easing out before ending the scene.
				if(sceneListView != null && sceneListView.IsTweening) {
					break;
				}

				Output io = new Output(returnCode);
				io.opponentInfo = selectOpponentInfo;
				menuExit(io);	//自分で終了する
			break;
			}
		}


		protected override void EndSubSceneNotify(SceneBase endScene, EndResult result) {
			Type subSceneType = endScene.GetType();
			int endCode = result.EndCode;
			if(subSceneType == typeof(PvPQuestDeckCheck)) {
				switch(endCode) {
				case 0:	//戻る
					easeDir = EaseDirection.backward_e;
					// Back from deck check, the list eases in again without refetching.
					toSelectOpponent();
				break;

				case 1:
					// Clearing the cache after starting a battle forces a fresh list the next time
					// this scene opens.
					clearMatchingList();
					//戦闘開始
					toExit(END_CODE_START);
				break;

				case 2:	//ミノ販売画面へ
					toExit(END_CODE_TO_BUY_MINO);
				break;
				}
			}
		}

		protected override bool titleButtonLeft() {
			bool ret = false;
			// Left is accepted only in the detail, monster and list phases; elsewhere it returns
			// false.
			switch(phase) {
			case Phase.dispFriendDetail_e:
			case Phase.dispFriendMonster_e:
				if(monsDispScene != null) {
					monsDispScene.Exit();
				}
				monsDispScene = null;
				if(friendDetail != null) {
					Destroy(friendDetail);
				}
				friendDetail = null;

				toSelectOpponent();
				ret = true;
				break;
			case Phase.selectOpponent_e:
				easeDir = EaseDirection.backward_e;
				easeOutListView(sceneListView);
				toExit(END_CODE_BACK);
				ret = true;
				break;
			}
			return ret;
		}

		private void clearMatchingList() {
			lastUpdateMatchingListDate = System.DateTime.MinValue;
			lastGetMatchingList        = null;
		}

		private void getPvPMatchingList() {
			// Age of the cached list: fetched 30 seconds ago means reuse, 60 or more means reload.
			TimeSpan ts = DateTime.AdjustUtcNow - lastUpdateMatchingListDate;

			bool isReLoad     = ts.TotalSeconds >= UPDATE_INTERVAL;
			bool isUserRefresh = false;

			//リストデータが結合しない限りそのまま使い回す
			if(lastGetMatchingList != null && isReLoad == false) {
				makeOpponentList(sceneListView, lastGetMatchingList);
				toSelectOpponent();
				return;
			}

			sceneEnterServerAccess();
			packet.Delegate = getPvPMatchingListDelegate;
			packet.InitPacket();
			if(isUserRefresh) {
				packet.SetParam("refresh", 1);
			}
			packet.post("GetPvPMatchingList", false);
			// Stays in the waiting phase until the response handler moves on.
			phase = Phase.getMatchingList_e;
		}

		private void getPvPMatchingListDelegate(PacketBase.Result resultCode, string result_data) {
			sceneExitServerAccess();

			switch(resultCode) {
			case PacketBase.Result.success_e:
				lastGetMatchingList = packet.Server.JsonDecode<MatchingList>(result_data);
				if(lastGetMatchingList != null && lastGetMatchingList.matchingList != null) {
					foreach(var param in lastGetMatchingList.matchingList) {
						// Each of the four decks of every opponent is initialised before the list
						// is built from them.
						UserMonsterData.InitMonsterInfo(param.deckInfo.deck1);
						UserMonsterData.InitMonsterInfo(param.deckInfo.deck2);
						UserMonsterData.InitMonsterInfo(param.deckInfo.deck3);
						UserMonsterData.InitMonsterInfo(param.deckInfo.deck4);
					}
				}
				makeOpponentList(sceneListView, lastGetMatchingList);
				// The time stamp is set only on success, so a failed or not-found fetch leaves the
				// previous age.
				lastUpdateMatchingListDate = DateTime.AdjustUtcNow;

				toSelectOpponent();
				break;

			case PacketBase.Result.opponent_not_found_e:
				sceneDialogBox("pvpOpponentNotFound",
								(dlg, key, buttonIdx) => {
									toExit(END_CODE_BACK);
								});
				break;

			default:
				entrySubScene<NetworkErrorHandler>(packet);
				break;
			}
		}

		private void toSelectOpponent() {
			ModeQuestMenu.ticker.setMessage("pvpOpponentList");
			easeInListView(sceneListView);
			// Sets the start phase so the next update re-enables the UI.
			phase = Phase.startSelectOpponent_e;
		}

		private void toMonsterDisplay(OpponentInfo oinfo) {
			easeDir = EaseDirection.forward_e;
			easeOutListView(sceneListView);
			// Shows the opponent's first deck.
			monsDispScene = entrySubScene<MonsterDisplay>(new MonsterDisplay.Param(oinfo.deckInfo.deck1, true));
			ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, true);
			phase = Phase.dispFriendMonster_e;
		}

		//-----------------------------------
		//対戦相手の一覧を作る
		private void makeOpponentList(EventListViewBase listView, MatchingList list) {
			if(list != null) {
				// Accepts every opponent in the list.
				EventBase.JudgeDelegate<PvP.OpponentInfo> pe = delegate(PvP.OpponentInfo pmi) {
					return true;
				};

				makeListWithArray<OpponentListItemInfo, OpponentInfo>(listView, list.matchingList, pe);
				//アイテムを作るAPIを渡す
				listView.setListViewRange(createOpponentListItem);
			}
		}


		private OpponentListItem createOpponentListItem(EventListViewBase listView) {
			// Item names are the running item count padded to three digits.
			OpponentListItem opponentListItem = listView.createItem<OpponentListItem>(listView.ItemCount.ToString("000"), listItemPrefab);
			opponentListItem.ClickDelegate = opponentSelectCallback;
			opponentListItem.SelectAvatar  = friendSelectAvatarDelegate;
			opponentListItem.SelectMonster = friendSelectMonsterDelegate;
			return opponentListItem;
		}

		//-----------------------------------
		//リストアイテム内からのリクエスト
		//-----------------------------------
		private bool opponentSelectCallback(UIMessage instance, ListViewItem item) {
			OpponentListItem opponentListItem = item as OpponentListItem;

			selectOpponentInfo =  opponentListItem.Info;
			SoundManager.PlaySE(SoundManager.SEID.ok_e);
			// The sound plays before the null check, so a tap on an item without info still plays
			// it.
			if(selectOpponentInfo == null) {
				return false;
			}

			easeDir = EaseDirection.forward_e;
			easeOutListView(sceneListView);

			PvPQuestDeckCheck.InputParam io = new PvPQuestDeckCheck.InputParam();
			// The arena info comes from this scene's own input and is forwarded with the chosen
			// opponent.
			io.arenaInfo    = getIO<PvPArenaInfo>();
			io.opponentInfo = selectOpponentInfo;
			entrySubScene<PvPQuestDeckCheck>(io);

			return true;
		}

		private bool friendSelectAvatarDelegate(UIMessage instance, ListViewItem item) {
			OpponentListItem opponentListItem = item as OpponentListItem;

			OpponentInfo param = opponentListItem.Info;
			// Built from the tapped item before the phase check, so the item must carry Info even
			// when the tap is rejected.
			FriendData.Info fdi = createFriendDataInfo(param.deckInfo.deck1, param.nickname, param.avatarId, param.level);
			if(phase != Phase.selectOpponent_e) {
				return false;
			}

			friendDetail = showFriendInformation(fdi, PvP.OPPONENT_DETAIL_POS);

			easeDir = EaseDirection.forward_e;
			easeOutListView(sceneListView);
			allUIEnabled(true);
			phase = Phase.dispFriendDetail_e;

			return true;
		}

		private bool friendSelectMonsterDelegate(UIMessage instance, ListViewItem item) {
			OpponentListItem opponentListItem = item as OpponentListItem;

			OpponentInfo param = opponentListItem.Info;
			// Monster taps count only while the list is active.
			if(phase != Phase.selectOpponent_e) {
				return false;
			}
			toMonsterDisplay(param);
			return true;
		}
		//---------------------------------
		//終了
		private void toExit(int retCode) {
			// Only a battle start keeps the chosen opponent for Output.
			if(retCode != END_CODE_START) {
				selectOpponentInfo = null;
			}
			returnCode = retCode;
			phase = Phase.exit_e;
		}
	}	//class PvPSelectOpponent
}	//namespace ObneRix.Event
