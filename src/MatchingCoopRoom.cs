/*
 * Runs the co-op room waiting screen: four player slots, a GO button for the host or a ready
 * toggle for other players, and a ticker line. StartScene takes the PUN connection from PUNManager
 * and stores this scene in the CoopRoom field of every MatchingPUNObject. It then builds the UI
 * and plays an ease-in; input opens only once the connection and room checks pass. The public
 * update, ready and go methods let outside code refresh the screen. Leaving eases out and exits
 * with the chosen Result as the end code, goFixed exits with the player count, and DestroyScene
 * clears CoopRoom again.
 */
using UnityEngine;
using System.Collections.Generic;
using ObneRix;

/// <summary>
/// マッチング：Coopルーム
/// </summary>
public class MatchingCoopRoom : ModeQuestMenu {

	/// <summary>
	/// 入力情報
	/// </summary>
	public class SubParam {
		/// <summary>クエスト情報</summary>
		public QuestData.Info quest;
		/// <summary>ミッション情報</summary>
		public MissionData.Info mission;
		/// <summary>イベント情報</summary>
		public ObneRix.Event.EventInfo eventInfo;
	}

	/// <summary>
	/// 結果
	/// SceneBaseの終了コードで0以外にエラー値が設定される
	/// </summary>
	public enum Result {
		/// <summary>戦闘開始へ</summary>
		StartBattle_e = 0,
		/// <summary>クエストデッキ選択へ</summary>
		QuestDeckCheck_e,
		/// <summary>Coopルームモード選択へ</summary>
		SelectCoopRoomMode_e,
	}

	/// <summary>
	/// 終了結果：ルームマッチング時点のプレイヤー数の渡し用
	/// </summary>
	public class PlayerCountResult : SceneBase.EndResult {
		/// <summary>
		/// Filled from pun.PlayerCount in goFixed, which passes 0 as the error; for example, three
		/// players in the room give PlayerCountResult(0, 3).
		/// </summary>
		public int coopPlayerCountAtStart;
		public PlayerCountResult(int error, int count) : base(error) {
			coopPlayerCountAtStart = count;
		}
	}

	/// <summary>
	/// プレイヤー情報アクセス用メソッド
	/// テスト用なのでハードコーディング
	/// </summary>
	public class PlayerAccessor : MonoBehaviour {
		/// <summary>
		/// Children named "frame", "waiting" and "ready" are found by setUp; item is the
		/// FriendListItem on the frame object and stays null if that child is missing.
		/// </summary>
		private GameObject frameObj;
		private GameObject waitingObj;
		private GameObject readyObj;
		private FriendListItem item;

		/// <summary>
		/// -1 marks a slot with no player bound; reset puts it back.
		/// </summary>
		private int playerId = -1;

		/// <summary>
		/// CreateUI attaches this component with AddComponent, so Awake runs setUp at once and the
		/// child references exist before any display call.
		/// </summary>
		void Awake() {
			setUp();
		}

		/// <summary>プレイヤーID（PhotonPlayer.ID）</summary>
		public int PlayerId {
			get { return playerId; }
			set { playerId = value; }
		}

		/// <summary>
		/// 変数の用意
		/// </summary>
		public void setUp() {
			Transform trans;
			trans = transform.Find("frame");
			if (null != trans) {
				frameObj = trans.gameObject;
				item = frameObj.GetComponent<FriendListItem>();
			}
			trans = transform.Find("waiting");
			if (null != trans) {
				waitingObj = trans.gameObject;
			}
			trans = transform.Find("ready");
			if (null != trans) {
				readyObj = trans.gameObject;
			}
		}
		/// <summary>
		/// リセット
		/// </summary>
		public void reset() {
			// Unbinds the player and returns the slot to its waiting look.
			playerId = -1;
			waiting();
		}

		/// <summary>
		/// Waiting画面を表示する
		/// </summary>
		public void waiting() {
			// Shows the slot and its waiting marker while hiding the player frame and ready icon,
			// so exactly one of waiting or frame is visible.
			VersionUtility.SetActive(gameObject, true);
			VersionUtility.SetActive(waitingObj, true);
			VersionUtility.SetActive(frameObj, false);
			VersionUtility.SetActive(readyObj, false);
		}
		/// <summary>
		/// フレームを表示する
		/// </summary>
		/// <param name="info">プレイヤー情報</param>
		/// <param name="readyFlag">プレイヤーの準備状態</param>
		public void frame(FriendData.Info info = null, bool readyFlag = false) {
			// updateMatchingUserData calls this for every joined player on each refresh, so
			// FriendInfo is reassigned only when the data really differs from what the item
			// already shows.
			VersionUtility.SetActive(gameObject, true);
			if (null != item) {
				if (equalsUserData(item.FriendInfo, info) == false) {
					item.FriendInfo = info;
				}
			}
			VersionUtility.SetActive(frameObj, true);
			// The ready icon follows the player's Ready state and is shown only together with the
			// frame.
			VersionUtility.SetActive(readyObj, readyFlag);
			VersionUtility.SetActive(waitingObj, false);
		}
		/// <summary>
		/// 準備完了状態のアイコンを表示する
		/// </summary>
		/// <param name="readyFlag"></param>
		public void ready(bool readyFlag = false) {
			VersionUtility.SetActive(readyObj, readyFlag);
		}

		/// <summary>
		/// 非表示に設定する
		/// </summary>
		public void hide() {
			// Used for slots whose index is at or above maxPlayer, so the room shows no more slots
			// than it can hold.
			VersionUtility.SetActive(gameObject, false);
		}

		/// <summary>
		/// 第１引数、第２引数のフレーム情報が同一であるか確認する
		/// </summary>
		/// <param name="info1"></param>
		/// <param name="info2"></param>
		/// <returns></returns>
		private bool equalsUserData(FriendData.Info info1, FriendData.Info info2) {
			// Two nulls count as equal and one null as different; otherwise every listed field
			// must match. For example, the same gameuserId with a changed nickname returns false,
			// and frame then reassigns FriendInfo.
			if (null == info1 && null != info2) { return false; }
			if (null != info1 && null == info2) { return false; }
			if (null == info1 && null == info2) { return true; }

			if (info1.gameuserId != info2.gameuserId) { return false; }
			if (info1.viewUserUid !=info2.viewUserUid) { return false; }
			if (info1.nickname != info2.nickname) { return false; }
			if (info1.level != info2.level) { return false; }
			if (info1.avatarId != info2.avatarId) { return false; }
			if (info1.totalPower != info2.totalPower) { return false; }
			// The leader monster is compared field by field rather than by reference.
			if (!equalsMonsterData(info1.leader, info2.leader)) { return false; }
			return true;
		}

		/// <summary>
		/// Uses the same null rules as equalsUserData, then compares each monster field the leader
		/// display depends on.
		/// </summary>
		private bool equalsMonsterData(FriendData.MonsterInfo info1, FriendData.MonsterInfo info2) {
			if (null == info1 && null != info2) { return false; }
			if (null != info1 && null == info2) { return false; }
			if (null == info1 && null == info2) { return true; }

			if (info1.monsterId != info2.monsterId) { return false; }
			if (info1.level != info2.level) { return false; }
			if (info1.exp != info2.exp) { return false; }
			if (info1.skillIdLeader != info2.skillIdLeader) { return false; }
			if (info1.skillIdUse != info2.skillIdUse) { return false; }
			if (info1.skillLvUse != info2.skillLvUse) { return false; }
			if (info1.arousal != info2.arousal) { return false; }
			return true;
		}
	}




	/// <summary>
	/// 現在フェーズの進捗
	/// </summary>
	private enum Phase {
		/// <summary>
		/// StartScene sets WaitEaseIn_e, a successful ease-in sets Main_e, and
		/// toQuestDeckCheckDialog sets Dialog_e.
		/// </summary>
		Init_e,
		WaitEaseIn_e,
		Main_e,
		WaitEaseOut_e,
		Exit_e,
		Dialog_e,
	}

	/// <summary>
	/// ティッカー表示ID
	/// </summary>
	private enum TickerID {
		/// <summary>
		/// Each value is used as an index into TICKER_KEY_LIST, so the order here must match that
		/// array; None_e maps to its empty first entry.
		/// </summary>
		None_e = 0,
		Ready_e,
		ReadyWaiting_e,
		Go_e,
	}

	// =============================================
	private Result result = Result.QuestDeckCheck_e;
	/// <summary>
	/// UpdateScene only switches on this value; the input gates are set by allUIEnabled, not by the
	/// phase.
	/// </summary>
	private Phase phase;
	/// <summary>ルートオブジェクト</summary>
	private GameObject root = null;
	/// <summary>ホスト用ランチャーボタン</summary>
	private GameObject hostButton;
	/// <summary>クライアント用レディボタン</summary>
	private GameObject clientButton;
	/// <summary>クライアント用レディボタンアニメーション</summary>
	private Animation	clientButtonAnimation;
	/// <summary>GOボタン（画像差し替え用）</summary>
	private ImageButton	goButton;
	/// <summary>GOボタンアニメーション</summary>
	private Animation	goButtonAnimation;
	/// <summary>レディボタン（画像・文字列差し替え用）</summary>
	private SingleToggleButton readyButton;
	/// <summary>プレイヤーの状態オブジェクト一覧</summary>
	private readonly string[] PLAYER_OBJ_NAME_LIST = {"player1", "player2", "player3", "player4"};
	/// <summary>
	/// Filled in CreateUI in PLAYER_OBJ_NAME_LIST order, skipping any name not found, so index i is
	/// the i-th slot that exists on screen.
	/// </summary>
	private List<PlayerAccessor> playerAccessorList = new List<PlayerAccessor>();
	/// <summary>イーズアニメーション</summary>
	private EaseInOut easeInOut;
	/// <summary>最大プレイ人数</summary>
	private int maxPlayer;
	/// <summary>最小プレイ人数</summary>
	private int minPlayer;

	/// <summary>
	/// Read once in StartScene; most methods return early when it is null.
	/// </summary>
	private PUN pun;

	/// <summary>GOボタンのメッセージルート</summary>
	private UIMessageRoot goButtonUIMesRoot = null;
	/// <summary>レディボタンのメッセージルート</summary>
	private UIMessageRoot readyButtonUIMesRoot = null;

	/// <summary>ティッカーに表示するメッセージキー</summary>
	private static readonly string[] TICKER_KEY_LIST = {
		string.Empty,
		"coopRoomReady",
		"coopRoomReadyWaiting",
		"coopRoomGo",
	};
	/// <summary>現在のティッカー表示キー</summary>
	private TickerID tickerId = TickerID.None_e;

	/// <summary>クエスト開催中判定フラグ</summary>
	private bool questEnable = true;
	/// <summary>イベント開催中判定フラグ</summary>
	private bool eventEnable = false;

	// ==========================================================
	// シーン制御関係
	protected override void StartScene() {
		// CreateUI reads param.mission.minPlayer without a null check, so the scene needs a
		// mission in its input.
		SubParam param = getIO<SubParam>();

		PUNManager punManager = SingletonGO<PUNManager>.GetInstance();
		pun = punManager.GetPUN();

		setCoopRoomDelegate();

		// eventEnable becomes true only when both event and quest are given, the event type is
		// valid, and the event accepts this quest id; otherwise it stays false.
		if (param.eventInfo != null && param.quest != null) {
			if (param.eventInfo.isEventType_Valid() == true) {
				eventEnable = param.eventInfo.checkValidEventInfo(param.quest.questId);
			}
		}

		// Must run before updateHostStatus and setMultiAspect, because both work on objects under
		// root.
		CreateUI();

		// タイトルバー
		InitializeTitleBar();

		// ボタンの状態を設定
		updateHostStatus();

		// マルチアスペクト対応
		setMultiAspect();

		// Input stays off until OnEaseInFinishedDelegate succeeds; if there is no EaseInOut, that
		// callback never runs and the phase stays WaitEaseIn_e.
		phase = Phase.WaitEaseIn_e;

		if (null != easeInOut) {
			easeInOut.setFinishedDelegate(OnEaseInFinishedDelegate);
			easeInOut.playEaseIn();
		}
	}

	/// <summary>
	/// The Main_e case does no work each frame; screen changes arrive through the public update
	/// methods instead.
	/// </summary>
	protected override void UpdateScene() {
		switch (phase) {
			case Phase.Main_e:
				break;
		}
	}

	/// <summary>
	/// Clears CoopRoom on each matching object so none keeps a reference to this scene, then
	/// destroys the UI root.
	/// </summary>
	protected override void DestroyScene() {
		if (null != pun) {
			List<MatchingPUNObject> list = pun.getSerializeObjectListByClassType<MatchingPUNObject>();
			list.ForEach(delegate(MatchingPUNObject obj) {
				obj.CoopRoom = null;
			});
		}

		if (null != root) {
			GameObject.Destroy(root);
		}
		root = null;
	}

	/// <summary>
	/// The guard makes repeated calls do nothing once the UI exists.
	/// </summary>
	private void CreateUI() {
		if (null != root) {
			return;
		}

		root = SceneBase._guiMng.InstantiateUI("CoopRoom", null);

		easeInOut = root.GetComponent<EaseInOut>();

		Transform trans;
		trans = root.transform.Find("host_button");
		if (null != trans) {
			hostButton = trans.gameObject;
		}
		trans = root.transform.Find("button");
		if (null != trans) {
			clientButton = trans.gameObject;
		}

		foreach (string objStr in PLAYER_OBJ_NAME_LIST) {
			trans = root.transform.Find(objStr);
			if (null == trans) {
				continue;
			}
			// Awake on the new component runs setUp at once, so the accessor is usable as soon as
			// it is listed.
			PlayerAccessor accessor = trans.gameObject.AddComponent<PlayerAccessor>();
			if (null == accessor) {
				continue;
			}
			playerAccessorList.Add(accessor);
		}

		// 最大プレイヤー数
		maxPlayer = getMaxPlayer();
		// The room size is capped at the number of slots; for example, maxPlayers 6 with four
		// slots gives 4. With no room, getMaxPlayer returns 0 and every free slot is hidden.
		if (maxPlayer > playerAccessorList.Count) {
			maxPlayer = playerAccessorList.Count;
		}

		SubParam param = getIO<SubParam>();
		// checkAllReady refuses GO while fewer than this many players are in the room.
		minPlayer = param.mission.minPlayer;

		updateMatchingUserData();
	}

	/// <summary>
	/// ボタン状態制御
	/// </summary>
	private void updateHostStatus() {
		// Host status decides which button is shown. updateAllView calls this again on each
		// refresh, so the null checks make each lookup and message binding happen only once per
		// button.
		bool flag = false;
		if (null != pun) {
			flag = pun.IsHost;
		}

		if (flag) {
			if (null != hostButton) {
				VersionUtility.SetActive(hostButton, true);
				// 参照取得
				if (null == goButton) {
					goButton = hostButton.GetComponentInChildren<ImageButton>();
				}
				if (null == goButtonAnimation) {
					goButtonAnimation = hostButton.GetComponentInChildren<Animation>();
				}
				if (null == goButtonUIMesRoot) {
					// The GO button is bound to goDelegate once, and updateGoButton then sets its
					// first enabled state and ticker.
					goButtonUIMesRoot = UIMessageManager.BindButtonMessage<ImageButton>(null, hostButton, goDelegate);
					// ボタンの状態を設定
					updateGoButton();
				}
			}
			if (null != clientButton) {
				VersionUtility.SetActive(clientButton, false);
			}
		} else {
			if (null != hostButton) {
				VersionUtility.SetActive(hostButton, false);
			}
			if (null != clientButton) {
				VersionUtility.SetActive(clientButton, true);
				// 参照取得
				if (null == clientButtonAnimation) {
					clientButtonAnimation = clientButton.GetComponentInChildren<Animation>();
				}
				if (null == readyButtonUIMesRoot) {
					// readyButton is assigned only in this branch, so for the host it stays null
					// and updateReadyButton returns early.
					readyButtonUIMesRoot = UIMessageManager.BindButtonMessage<ImageButton>(null, clientButton.gameObject, readyDelegate);
					// メッセージ登録処理よりも先にゲッターを用いて取得してしまうとメッセージ処理がなくなる。故にそちらの後に移行。
					readyButton = clientButton.GetComponentInChildren<SingleToggleButton>();
					// ボタンの状態を設定
					updateReadyButton();
				}
			}
		}
	}

	/// <summary>
	/// タイトルバーのセットアップ
	/// </summary>
	private void InitializeTitleBar() {
		// タイトルバーのセットアップ
		initTitleBar("title_coop_room", OnClickTitleButton, true, true);

		// 左ボタンの初期化
		titleBar.SetButtonString(MenuTitleBar.Button.left_e, MenuTitleBar.Kind.exitRoom_e);

		// 右ボタンの初期化
		titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.selectTeam_e);
	}

	/// <summary>
	/// タイトルバー上のボタンクリックコールバック
	/// </summary>
	/// <param name="buttonSide">クリックされた左右のボタン</param>
	/// <returns>処理は続行可能</returns>
	private bool OnClickTitleButton(MenuTitleBar.Button buttonSide) {
		// Always returns true; the real outcome runs through the dialog callback or easeOut.
		bool ret = true;

		// Locks all input first; only the dialog's "no" path turns it back on, while the other
		// paths leave it off through the ease-out.
		allUIEnabled(false);

		// タイトルバーのクリックされたボタンによる分岐
		switch (buttonSide) {
			// タイトルバー左ボタン
			case MenuTitleBar.Button.left_e:
			{
				// A host in a friend-only room gets its own confirmation key.
				string key = "confirmPhotonDisconnect";
				MatchingPUNObject matching = pun.getMySerializeObjectByClassType<MatchingPUNObject>();
				if (null != matching &&
					matching.Mode == MatchingPUNObject.ModeType.FriendOnly_e &&
					pun.IsHost)
				{
					key = "confirmPhotonDisconnectMasterPlayer";
				}

				// buttonIdx 1 is yes: the PUN session is cleaned up before easing out to mode
				// selection. Any other index unlocks the UI again.
				sceneDialogBox(key, delegate(DialogBoxBase instance, string dialogKey, int buttonIdx) {
									// はいを選択
									if (1 == buttonIdx) {
										PUNManager punManager = SingletonGO<PUNManager>.GetInstance();
										punManager.Cleanup();
										easeOut(Result.SelectCoopRoomMode_e);
									} else {
										allUIEnabled(true);
									}
								}, string.Empty, new string[]{string.Empty});
				break;
			}

			// タイトルバー右ボタン
			case MenuTitleBar.Button.right_e:
				// Eases straight out to deck selection without a dialog, keeping input locked.
				this.easeOut(Result.QuestDeckCheck_e);
				break;
		}

		return ret;
	}

	/// <summary>
	/// EOに入る
	/// </summary>
	private void easeOut(Result next) {
		// The finish callback is switched to the exit handler; result is stored before the
		// ease-out can finish and is read there. Without an EaseInOut, no exit happens.
		if (null != easeInOut) {
			easeInOut.setFinishedDelegate(OnEaseOutFinishedDelegate);
			easeInOut.playEaseOut();
		}
		this.result = next;
	}

	/// <summary>
	/// イーズイン終了コールバック
	/// </summary>
	private bool OnEaseInFinishedDelegate() {
		// If the connection or room was lost during the ease-in, an error dialog is shown and
		// Main_e is never reached, so input stays locked.
		if (null == pun || !pun.IsConnected || !pun.IsJoinedRoom) {
			photonNetworkErrorDialog();
			return true;
		}

		// フレンドオンリーのマスタープレイヤー
		if (!checkFriendOnlyMaster()) {
			return true;
		}

		phase = Phase.Main_e;
		allUIEnabled(true);
		return true;
	}

	/// <summary>
	/// イーズアウト終了コールバック
	/// </summary>
	private bool OnEaseOutFinishedDelegate() {
		// The chosen Result becomes the scene's end code as an int.
		sceneExit(new SceneBase.EndResult((int)result));
		return true;
	}

	/// <summary>
	/// ボタンのデリゲート
	/// </summary>
	private bool goDelegate(UIMessage instance, object obj) {
		// Readiness is checked again when GO is pressed; if it no longer holds, the button is
		// disabled and nothing else happens.
		if (!checkAllReady()) {
			setGoButtonEnabled(false);
			return false;
		}

		SoundManager.PlaySE(SoundManager.SEID.ok_e, 1.0f, 1.0f, 0.0f);
		allUIEnabled(false);

		// ルーム情報更新
		Room room = pun.Room;
		if (null != room) {
			// Hides and closes the room so no one else can join after GO.
			room.visible = false;
			room.open = false;
		}
		
		// MemberFixed is set before the friend lookup for this player's own name. A failed request
		// shows the error dialog. OnUpdatedFriendList below ends the server-access screen opened
		// here and sends the go or close commands.
		pun.MemberFixed = true;
		if (!pun.findFriends(new string[]{PhotonNetwork.playerName})) {
			photonNetworkErrorDialog();
			return false;
		}

		// サーバーアクセス画面へ
		sceneEnterServerAccess();
		// Returns false on both paths.
		return false;
	}

	/// <summary>
	/// メンバー確定後の処理
	/// </summary>
	public void goFixed() {
		// Takes PUN from the manager again rather than from the field, and exits with error 0 plus
		// the current player count.
		int playerCount = 0;
		PUN pun = SingletonGO<PUNManager>.GetInstance().GetPUN();
		if (null != pun) {
			playerCount = pun.PlayerCount;
		}
		this.sceneExit(new PlayerCountResult(0, playerCount));
	}

	/// <summary>
	/// Locks input, then asks for the opposite of the button's current pressed state. Input stays
	/// locked until readyFixed unlocks it and syncs the button.
	/// </summary>
	private bool readyDelegate(UIMessage instance, object obj) {
		SoundManager.PlaySE(SoundManager.SEID.ok_e, 1.0f, 1.0f, 0.0f);
		allUIEnabled(false);

		if (null != readyButton) {
			MatchingPUNObject matching = pun.getMySerializeObjectByClassType<MatchingPUNObject>();
			if (null != matching) {
				matching.setReady_CMD(!readyButton.IsPressed);
			}
		}
		return false;
	}

	public void readyFixed() {
		// Unlocks input before updateReadyButton, so the title-bar buttons end up with the enable
		// state that updateReadyButton chooses.
		allUIEnabled(true);

		updateReadyButton();
	}

	/// <summary>
	/// クラス内制御用情報の設定
	/// </summary>
	private void setCoopRoomDelegate() {
		// Stores this scene on every matching object that exists at this point.
		if (null == pun) {
			return;
		}

		List<MatchingPUNObject> list = pun.getSerializeObjectListByClassType<MatchingPUNObject>();
		list.ForEach(delegate(MatchingPUNObject obj) {
			obj.CoopRoom = this;
		});
	}

	/// <summary>全てのビューを更新する</summary>
	public void updateAllView() {
		// Slots first, then the buttons; updateHostStatus comes last and may bind a button, which
		// runs that button's update as well.
		this.updateMatchingUserData();
		this.updateGoButton();
		this.updateReadyButton();
		this.updateHostStatus();
	}
	/// <summary>
	/// プレイヤーの状態を切り替える
	/// </summary>
	public void updateMatchingUserData() {
		if (null == pun) {
			return;
		}
		List<MatchingPUNObject> list = pun.getSerializeObjectListByClassType<MatchingPUNObject>();
		int index = 0;

		// The MonsterFrame static flags carry the quest and event state while the frames are
		// filled, and are reset to false afterwards so they hold these values only during this
		// refresh.
		MonsterFrame.EventEnabled = eventEnable;
		MonsterFrame.QuestEnabled = questEnable;

		list.ForEach(delegate(MatchingPUNObject obj) {
			// Objects beyond the slot count or without user data are skipped without using a slot.
			// For example, with three objects where the second has no data, slots 0 and 1 are
			// filled.
			if (index >= playerAccessorList.Count) {
				return;
			}
			if (null == obj.MatchingUserData) {
				return;
			}

			// プレイヤー情報
			PlayerAccessor accessor = playerAccessorList[index];
			accessor.PlayerId = obj.PlayerID;
			accessor.frame(obj.MatchingUserData, obj.Ready);
			index++;
		});

		// Remaining slots below maxPlayer show waiting and the rest are hidden; for example,
		// maxPlayer 3 with two players leaves slot 2 waiting and slot 3 hidden.
		for (int i = index; i < playerAccessorList.Count; i++) {
			PlayerAccessor accessor = playerAccessorList[i];
			if (maxPlayer <= i) {
				accessor.hide();
			} else {
				accessor.waiting();
			}
		}

		MonsterFrame.EventEnabled = false;
		MonsterFrame.QuestEnabled = false;
	}

	/// <summary>
	/// matchingRoom.updateGoButton()
	/// </summary>
	public void updateGoButton() {
		setGoButtonEnabled(checkAllReady());
	}
	/// <summary>
	/// 全員レディーか否か
	/// </summary>
	private bool checkAllReady() {
		// All three checks must pass. For example, with minPlayer 2, PlayerCount 3 and only two
		// matching objects, this stays false until the third player's object arrives.
		if (null == pun) {
			return false;
		}

		// プレイヤーが足りていないならばfalse
		if (minPlayer > pun.PlayerCount) {
			return false;
		}

		// データが揃っていないならばfalse
		List<MatchingPUNObject> list = pun.getSerializeObjectListByClassType<MatchingPUNObject>();
		if (pun.PlayerCount != list.Count) {
			return false;
		}

		// Readyでない者がいればfalse
		foreach (MatchingPUNObject obj in list) {
			if (!obj.Ready) {
				return false;
			}
		}

		// ここにたどり着けば全員レディーなのでtrue
		return true;
	}
	/// <summary>
	/// GOボタンの有効・無効設定
	/// </summary>
	/// <param name="flag"></param>
	private void setGoButtonEnabled(bool flag) {
		// The ticker is changed only while the host button is active, so a client's ticker is left
		// to updateReadyButton.
		if (VersionUtility.IsActive(hostButton)) {
			if (flag) {
				setTicker(TickerID.Go_e);
			} else {
				setTicker(TickerID.ReadyWaiting_e);
			}
		}

		if (null != goButton) {
			goButton.enabled = flag;
		}
		// Turns off message handling as well as the ImageButton component.
		if (null != goButtonUIMesRoot) {
			goButtonUIMesRoot.IsEnabled = flag;
		}
		if (null != goButtonAnimation) {
			if (flag) {
				goButtonAnimation.Play();
			} else {
				goButtonAnimation.Stop();
			}
		}
	}

	/// <summary>
	/// 準備完了状態だったらボタンをブロック
	/// </summary>
	public void updateReadyButton() {
		// Works only for a client whose ready button is bound and whose own matching object
		// exists.
		if (null == readyButton) {
			return;
		}
		if (null == pun) {
			return;
		}
		MatchingPUNObject matching = pun.getMySerializeObjectByClassType<MatchingPUNObject>();
		if (null == matching) {
			return;
		}

		// The button shows the ready state held by the matching object, not the local press.
		readyButton.setPressed(matching.Ready);

		if (VersionUtility.IsActive(clientButton)) {
			if (matching.Ready) {
				setTicker(TickerID.ReadyWaiting_e);
			} else {
				setTicker(TickerID.Ready_e);
			}
		}

		if (null != clientButtonAnimation) {
			// The animation plays while the player is not ready, which prompts them to press it.
			if (readyButton.IsPressed) {
				clientButtonAnimation.Stop();
			} else {
				clientButtonAnimation.Play();
			}
		}

		// 退避・戻るボタン
		bool flag = !readyButton.IsPressed;
		if (pun.IsHost) {
			flag = true;
		}
		titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, flag);
		titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, flag);
	}

	/// <summary>
	/// 最大プレイ人数を取得する
	/// </summary>
	/// <returns></returns>
	private int getMaxPlayer() {
		// Returns 0 when there is no PUN or room.
		int maxPlayer = 0;
		if (null == pun) {
			return maxPlayer;
		}
		Room room = pun.Room;
		if (null == room) {
			return maxPlayer;
		}
		maxPlayer = room.maxPlayers;
		return maxPlayer;
	}

	/// <summary>
	/// シーン上のボタン類の全ての制御
	/// </summary>
	/// <param name="flag">有効・無効フラグ</param>
	private void allUIEnabled(bool flag) {
		// When unlocking, GO follows goButton.enabled, so restoring input does not enable GO while
		// not everyone is ready.
		if (null != goButtonUIMesRoot) {
			bool buttonFlag = flag;
			if (buttonFlag && null != goButton) {
				buttonFlag = goButton.enabled;
			}
			goButtonUIMesRoot.IsEnabled = buttonFlag;
		}
		if (null != readyButtonUIMesRoot) {
			readyButtonUIMesRoot.IsEnabled = flag;
		}
		// Only visible title-bar buttons are touched.
		if (null != titleBar) {
			if (titleBar.IsButtonVisible(MenuTitleBar.Button.left_e)) {
				titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, flag);
			}
			if (titleBar.IsButtonVisible(MenuTitleBar.Button.right_e)) {
				titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, flag);
			}
		}
	}

	/// <summary>
	/// マルチアスペクト対応
	/// </summary>
	protected override void setMultiAspect() {
		if (null != root) {
			_screen.setMultiAspectChildTop(root);
		}
	}

	/// <summary>
	/// フォトンでネットワークエラーが発生したときのダイアログを表示しCoopルームモード選択へ戻る
	/// </summary>
	private void photonNetworkErrorDialog() {
		toQuestDeckCheckDialog("errPhotonFailedToConnect");
	}

	/// <summary>
	/// マスタープレイヤーが抜けたダイアログを表示しCoopルームモード選択へ戻る
	/// </summary>
	private void masterDisconnectedDialog() {
		toQuestDeckCheckDialog("errMasterPlayerDisconnected");
	}

	/// <summary>
	/// メッセージを表示しCoopルームモード選択へ戻る
	/// </summary>
	private void toQuestDeckCheckDialog(string dialogKey) {
		// The PUN session is cleaned up before the dialog opens; any button then eases out to
		// SelectCoopRoomMode_e.
		phase = Phase.Dialog_e;

		PUNManager punManager = SingletonGO<PUNManager>.GetInstance();
		punManager.Cleanup();

		sceneDialogBox(dialogKey, delegate(DialogBoxBase instance, string key, int buttonIdx) {
							easeOut(Result.SelectCoopRoomMode_e);
						}, string.Empty, new string[]{string.Empty});
	}

	/// <summary>
	/// ティッカーメッセージ切り替え
	/// </summary>
	/// <param name="id"></param>
	private void setTicker(TickerID id) {
		// Skips an unchanged id, so repeated refreshes do not reset the ticker message.
		if (id == tickerId) {
			return;
		}
		ticker.setMessage(TICKER_KEY_LIST[(int)id]);
		tickerId = id;
	}

	/// <summary>
	/// フレンドオンリーでルームを作ったマスター判定
	/// </summary>
	/// <returns>処理を続行可能</returns>
	private bool checkFriendOnlyMaster() {
		// Returns true (continue) whenever data is missing or the room is not friend-only. For a
		// friend-only room, it rebuilds the expected room-name prefix from the room's quest and
		// mission properties and the host object's Name. If the room name does not start with that
		// prefix, the creator is gone, so the master-disconnected dialog is shown and false is
		// returned.
		if (null == pun) {
			return true;
		}
		MatchingPUNObject matching = pun.getHostSerializeObjectByClassType<MatchingPUNObject>();
		if (null == matching) {
			return true;
		}
		// フレンドオンリー
		if (matching.Mode != MatchingPUNObject.ModeType.FriendOnly_e) {
			return true;
		}
		// フレンドオンリーのマスター
		Room room = pun.Room;
		if (null == room) {
			return true;
		}
		ExitGames.Client.Photon.Hashtable props = room.customProperties;
		string questId_str = props[MatchingPUNObject.getPropertiesKey(MatchingPUNObject.CustomRoomPropertiesIndex.questId_e)] as string;
		string missionId_str = props[MatchingPUNObject.getPropertiesKey(MatchingPUNObject.CustomRoomPropertiesIndex.missionId_e)] as string;
		if (room.name.StartsWith(MatchingPUNObject.createFriendOnlyRoomName(questId_str, missionId_str, matching.Name))) {
			return true;
		}
		// 作成したプレイヤーが抜けた場合
		masterDisconnectedDialog();
		return false;
	}

	/// <summary>
	/// In friend-only mode any master switch means the creator left, so the room is ended with a
	/// dialog; other modes ignore it.
	/// </summary>
	public void OnMasterClientSwitched(PhotonPlayer newMasterClient) {
		if (null == pun) {
			return;
		}
		MatchingPUNObject matching = pun.getMySerializeObjectByClassType<MatchingPUNObject>();
		if (null == matching) {
			return;
		}
		if (matching.Mode != MatchingPUNObject.ModeType.FriendOnly_e) {
			return;
		}
		// 作成したプレイヤーがいなくなった
		masterDisconnectedDialog();
	}

	/// <summary>
	/// Closes any server-access screen before the error dialog, so the two are not shown together.
	/// </summary>
	public void OnFailedToConnectToPhoton(DisconnectCause cause) {
		sceneExitServerAccess();
		photonNetworkErrorDialog();
	}

	public void OnConnectionFail(DisconnectCause cause) {
		sceneExitServerAccess();
		photonNetworkErrorDialog();
	}

	public void OnUpdatedFriendList() {
		sceneExitServerAccess();

		// One timestamp is shared by every go command. Players who are not ready are disconnected,
		// and ready players receive go.
		System.DateTime now = ObneRix.DateTime.AdjustUtcNow;
		List<MatchingPUNObject> list = pun.getSerializeObjectListByClassType<MatchingPUNObject>();
		list.ForEach(delegate(MatchingPUNObject obj) {
			if (!obj.Ready) {
				obj.closeConnection_CMD();
			} else {
				obj.go_CMD(now);
			}
		});
	}
}
