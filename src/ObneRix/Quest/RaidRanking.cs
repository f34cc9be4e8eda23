/*
 * Runs a raid ranking scene whose phase field, stepped in UpdateScene, drives a list view through
 * ease-out, server fetch, ease-in and display. SetRankingMode eases the list out, and
 * getRankingList then either reuses that mode's cached list if it is less than
 * LIST_UPDATE_INTERVAL seconds old or posts the mode's API. In that second case
 * getRankingListDelegate decodes and sorts the reply before transitionRankingList builds the rows
 * and banner and eases them back in. Picking a row eases the list out and opens a MonsterDisplay
 * sub-scene, and EndSubSceneNotify eases the list back in when that sub-scene ends. Per-mode API
 * names, banners and cached lists live in modeInfo, indexed by RankingMode and created in
 * AwakeScene. Because of that, SetRaidEventList and SetRankingMode depend on AwakeScene having
 * run.
 */
using System;
using UnityEngine;
using ObneRix.Event;
using static ObneRix.Event.Raid;

namespace ObneRix.Quest
{
	/// <summary>
	/// ソシャゲレイド報酬メニュー
	/// レイドランキング
	/// </summary>
	public class RaidRanking : RaidBase
	{
		/// <summary>
		/// ランキングリストの更新間隔 秒
		/// </summary>
		private const int LIST_UPDATE_INTERVAL = 60;

		/// <summary>
		/// ランキングリストの上下マージンサイズ
		/// </summary>
		private const float UI_MARGIN_SIZE_Y = 97f;

		/// <summary>
		/// リストアイテムのプレハブ名
		/// </summary>
		private const string RANKING_LIST_PREFAB = "RaidRank_Information";

		/// <summary>
		/// シーンのフェーズ
		/// </summary>
		private enum Phase
		{
			/// <summary>
			/// 待機
			/// </summary>
			nop_e,

			/// <summary>
			/// ランキングサーバー通信中
			/// </summary>
			connect_e,

			/// <summary>
			/// ランキングリスト表示待ち
			/// </summary>
			waitDispList_e,

			/// <summary>
			/// ランキング表示
			/// </summary>
			dispList_e,

			/// <summary>
			/// モンスター表示待ち
			/// </summary>
			waitDispMonster_e,

			/// <summary>
			/// モンスター表示
			/// </summary>
			dispMonster_e,

			/// <summary>
			/// リストを隠している
			/// </summary>
			waitEaseOut_e,

			/// <summary>
			/// ランキング画面終了
			/// </summary>
			exit_e,
		}

		/// <summary>
		/// ランキングモード
		/// </summary>
		public enum RankingMode
		{
			/// <summary>
			/// モード未設定
			/// </summary>
			none_e,

			/// <summary>
			/// 全体ランキングモード
			/// </summary>
			all_e,

			/// <summary>
			/// フレンドランキングモード
			/// </summary>
			friend_e,
		}

		/// <summary>
		/// ランキングモデ用の情報構造体
		/// </summary>
		private class ModeInfo
		{
			/// <summary>
			/// APIコマンド名
			/// </summary>
			public string apiName;

			/// <summary>
			/// バナーファイル名
			/// </summary>
			public string bannerName = string.Empty;

			/// <summary>
			/// ランキングリスト
			/// </summary>
			public RankingList rankingList = null;

			/// <summary>
			/// 最後に取得した中央ランク
			/// </summary>
			public int lastGetMidRank = -1;

			/// <summary>
			/// 最後に取得したタイミング
			/// </summary>
			public System.DateTime lastUpdateList = System.DateTime.MinValue;

			/// <summary>
			/// 更新間隔
			/// </summary>
			public TimeSpan updateInterval = TimeSpan.Zero;

			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="_apiName">API名</param>
			/// <param name="_interval">更新間隔</param>
			public ModeInfo(string _apiName, TimeSpan _interval)
			{
				// The interval is stored per mode, but the cache check in getRankingList uses
				// LIST_UPDATE_INTERVAL.
				apiName = _apiName;
				updateInterval = _interval;
			}
		}

		/// <summary>
		/// 敵モンスター情報表示への直前に呼ばれる
		/// </summary>
		public delegate void OnTransitionMonsterDisplay();


		// シーンのフェーズ
		private Phase				phase;

		// ランキングのモード
		private RankingMode			rankingMode;

		// レイドイベントリスト
		private RaidEventList		raidEventList;

		// モードごとのバナー、ランキング情報
		private ModeInfo[]			modeInfo;

		// レイドランキングリストビュー
		private RaidRankingListView	rlView;

		// モンスター情報表示UI
		private MonsterDisplay		monsDispScene;

		// 通信用
		private PacketBase			packet;

		// モンスター情報表示の準備をしたか
		private bool				isViewMonsterDisplay = false;

		// モンスター情報表示へ遷移直前に呼ばれるデリゲート
		private OnTransitionMonsterDisplay transitonMonster = null;

		// 選択したランキングユーザー
		private RankingUser			selectUser = null;


		/// <summary>
		/// モンスター情報表示の準備をしたか
		/// </summary>
		public bool IsViewMonsterDisplay
		{
			get { return isViewMonsterDisplay; }
		}

		/// <summary>
		/// モンスター情報表示へ遷移直前に呼ばれるデリゲート
		/// </summary>
		public OnTransitionMonsterDisplay OnTransitionMonster
		{
			set { transitonMonster = value; }
		}

		/// <summary>
		/// リストビューの演出フラグ
		/// </summary>
		public bool IsTweening
		{
			// rlView is created in AwakeScene, so reading this earlier throws.
			get { return rlView.IsTweening; }
		}

		/// <summary>
		/// ランキングモードの変更
		/// </summary>
		/// <param name="mode">新しいランキングモード</param>
		public bool SetRankingMode(RankingMode mode)
		{
			// A false return while a request is in flight or a dialog is open means the mode and
			// phase are left as they were.
			if (phase == Phase.connect_e || sceneDialogCount() > 0) {
				return false;
			}

			// モード別の情報を切り替える
			rankingMode = mode;
			// none_e still runs the ease-out; getRankingList then finds no API name and drops to
			// nop_e.
			switch (mode) {
			case RankingMode.none_e:
				break;

			case RankingMode.all_e:
				break;

			case RankingMode.friend_e:
				ModeQuestMenu.ticker.setMessage("raidRankingModeFriend");
				break;

			default:
				return false;
			}

			// 演出してリスト更新
			easeDir = EaseDirection.forward_e;
			// The fetch waits until the ease-out tween ends, which UpdateScene checks in
			// waitEaseOut_e.
			easeOutListView(rlView);
			phase = Phase.waitEaseOut_e;

			return true;
		}

		/// <summary>
		/// イベントリストの設定
		/// </summary>
		/// <param name="list">イベントリスト</param>
		public void SetRaidEventList(RaidEventList list)
		{
			raidEventList = list;
			if (list != null) {
				// Indexes modeInfo, so this must come after AwakeScene; a null list keeps the
				// previous banner names.
				modeInfo[(int)RankingMode.all_e].bannerName    = list.bannerRankingAll;
				modeInfo[(int)RankingMode.friend_e].bannerName = list.bannerRankingFriend;
			}
		}

		/// <summary>
		/// ランキング情報から離脱
		/// </summary>
		public void ExitFromInfomation()
		{
			// Repeated calls while already exiting are ignored; UpdateScene calls menuExit once
			// the ease-out finishes.
			if (phase != Phase.exit_e) {
				easeOutListView(rlView);
				phase = Phase.exit_e;
			}
		}

		/// <summary>
		/// モンスター情報表示から離脱
		/// </summary>
		public void ExitMonsterDisplay()
		{
			// Only acts while the monster display is showing. When that sub-scene ends,
			// EndSubSceneNotify restores the list.
			if (phase != Phase.dispMonster_e) {
				return;
			}
			if (monsDispScene != null) {
				monsDispScene.Exit();
				monsDispScene = null;
			}
		}

		/// <summary>
		/// ビューポートのオフセット位置をセット
		/// </summary>
		/// <param name="offset">オフセット値</param>
		public void SetOffset(float offset)
		{
			rlView.MarginTopPos = offset;
		}


		/// <summary>
		/// 構築
		/// </summary>
		protected override void AwakeScene()
		{
			listItemPrefab = _guiMng.LoadUI(string.Format("Raid/{0}", RANKING_LIST_PREFAB));

			packet = gameObject.AddComponent<PacketBase>();

				// モードごとの設定情報
				modeInfo = new ModeInfo[Enum.GetValues(typeof(RankingMode)).Length];
				// The array is sized by the enum's member count so that (int)mode indexes it.
				// none_e has no API name, which getRankingList treats as nothing to fetch.
				modeInfo[(int)RankingMode.none_e]   = new ModeInfo(null,                  TimeSpan.MaxValue);
				modeInfo[(int)RankingMode.all_e]    = new ModeInfo("GetRaidAllRanking",   TimeSpan.Zero);
				modeInfo[(int)RankingMode.friend_e] = new ModeInfo("GetRaidFriendRanking",TimeSpan.Zero);

			SystemData.AccountInfo info = SystemData.Account;
			// Stored statically on RankingListItem, so every row can compare itself with the
			// signed-in user.
			RankingListItem.GameuserId	= info.gameuser_id;

			// リストビューを作成
			rlView = initListView<RaidRankingListView>();
			rlView.SetMarginSize(0f, 0f);
		}


		/// <summary>
		/// 開始時更新
		/// </summary>
		protected override void StartScene()
		{
		}

		/// <summary>
		/// シーン更新
		/// </summary>
		protected override void UpdateScene()
		{
			// connect_e waits for getRankingListDelegate to change the phase; the wait phases each
			// hold until rlView stops tweening.
			switch(phase) {
				case Phase.nop_e:
					break;

				case Phase.connect_e:
					break;

				case Phase.waitDispList_e:
					if (rlView.IsTweening) {
						break;
					}

					// ランキングリストのアイテム表示待ち
					phase = Phase.dispList_e;
					break;

				// Row updates run every frame only while the list is interactive, which is also
				// the only phase in which a row can be selected.
				case Phase.dispList_e:
					// ランキングリスト 表示中
					rlView.listItemUpdate();
					break;

				// selectUser was set by friendSelectMonsterDelegate just before the ease-out
				// began.
				case Phase.waitDispMonster_e:
					if (rlView.IsTweening) {
						break;
					}

					// 敵モンスター情報表示
					transitionMonsterDisplay(selectUser);
					break;

				case Phase.waitEaseOut_e:
					if (rlView.IsTweening) {
						break;
					}

					// getRankingList sets the next phase, either connect_e for a request or
					// waitDispList_e for a cached list.
					getRankingList();
					break;

				case Phase.exit_e:
					if (rlView.IsTweening) {
						break;
					}

					// シーン終了
					menuExit(new EndResult(0));
					break;
			}
		}

		/// <summary>
		/// 終了時更新
		/// </summary>
		protected override void DestroyScene()
		{
			// 使用していたリソースを解放
			listItemPrefab = null;
		}

		/// <summary>
		/// サブシーン終了時の通知
		/// </summary>
		/// <param name="endScene">終了したサブシーン</param>
		/// <param name="result">サブシーンの結果</param>
		protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
		{
			// A finished banner load is shown only if its filename still matches the current
			// mode's banner, so a load that ends after a mode switch is not displayed.
			System.Type type = endScene.GetType();
			if (type == typeof(GetBanner)) {
				GetBanner.Result r = result as GetBanner.Result;
				Banner data = getBannerHandler(result);
				if (r != null && r.Filename == modeInfo[(int)rankingMode].bannerName) {
					setBanner(data);
					showBanner(true);
				}
			}
			else if (type == typeof(MonsterDisplay)) {
				// モンスター情報表示から帰還
				isViewMonsterDisplay = false;
				// Coming back from the monster display restarts the ease-in, and the list becomes
				// interactive again via waitDispList_e.
				easeDir = EaseDirection.backward_e;
				easeInListView(rlView);
				phase = Phase.waitDispList_e;
			}
		}

		/// <summary>
		/// レイドサーバーからランキング情報を受け取った場合のコールバック
		/// </summary>
		/// <param name="resultCode">通信結果</param>
		/// <param name="result_data">返ってきたJSON</param>
		private void getRankingListDelegate(PacketBase.Result resultCode, string result_data)
		{
			// Ends the server-access state before any early return, so the scene never stays
			// marked as connecting.
			sceneExitServerAccess();

			if (rankingMode == RankingMode.none_e) {
				phase = Phase.nop_e;
				return;
			}

			ModeInfo mi = modeInfo[(int)rankingMode];
			// The cache is cleared and re-stamped before the result is checked, so after a failure
			// getRankingList sees no cached list and requests again.
			mi.rankingList = null;
			mi.lastUpdateList = DateTime.AdjustUtcNow;

			// Any result other than success_e opens the network error sub-scene and leaves the
			// phase at connect_e.
			switch (resultCode) {
				// 成功
				case PacketBase.Result.success_e:
					// サーバーから返ってきたJSONからクエストの情報を取得する
					mi.rankingList = packet.Server.JsonDecode<RankingList>(result_data);
					// Sorts by rank ascending, with ties broken by spaceHeight ascending. For
					// example, (2,h5),(1,h0),(2,h3) becomes (1,h0),(2,h3),(2,h5).
					Array.Sort(mi.rankingList.userRankingList, delegate(RankingUser left, RankingUser right)
					{
						return (left.rank == right.rank) ? (left.spaceHeight - right.spaceHeight) : left.rank - right.rank;
					});

					// ランキングサーバーから返ってきたデータからランキングリストを作成
					transitionRankingList(mi);
					break;

				// 失敗
				default:
					// エラー画面
					entrySubScene<NetworkErrorHandler>(packet);
					break;
			}
		}

		/// <summary>
		/// サーバーからランキングの取得
		/// </summary>
		private void getRankingList()
		{
			ModeInfo mi = modeInfo[(int)rankingMode];
			// Modes without an API name, which here is only none_e, go idle instead of posting.
			if (string.IsNullOrEmpty(mi.apiName)) {
				phase = Phase.nop_e;
				return;
			}

			// キャッシュが存在して、キャッシュの保持時間以内はリストを更新しない
			if (mi.rankingList != null)
			{
				// Age of the cached list. A list fetched 45 seconds ago is reused, while one 60
				// seconds or older is requested again.
				TimeSpan ts = DateTime.AdjustUtcNow - mi.lastUpdateList;

				if (LIST_UPDATE_INTERVAL > ts.TotalSeconds) {
					transitionRankingList(mi);
					return;
				}
			}

			// ランキングコマンドの雛形をサーバーに送る
			sceneEnterServerAccess();
			// The packet is reset before new parameters and a callback are set, so values from a
			// previous request do not carry over.
			packet.InitPacket();
			// 通信結果のコールバックをセットして、ランキングコマンドを投げる
			packet.Delegate = getRankingListDelegate;
			packet.SetParam("raid_id",		raidEventList.raidId);
			packet.SetParam("mid_rank",		mi.lastGetMidRank);
			packet.post(mi.apiName, false, false, null, false);

			// コール待ちにする
			phase = Phase.connect_e;
		}

		/// <summary>
		/// ランキングリストを作って表示
		/// </summary>
		/// <param name="list">ランキングモードの情報</param>
		private void createRankingUI(RankingList list)
		{
			// A null list leaves the view as it was; the banner update and ease-in in
			// transitionRankingList still run.
			if (list == null) {
				return;
			}

			rlView.ScrollPosition = Vector3.zero;
			makeRankingList(rlView, list, 0);

			// フレンドランキングの場合はヘッダ追加
			if (rankingMode == RankingMode.friend_e) {
				// In friend mode the user's own entry is removed from its place and reinserted at
				// index 0 as a header row.
				string gameuserId = SystemData.Account.gameuser_id;

				RankingUser user = Array.Find(list.userRankingList, delegate(RankingUser match)
				{
					return gameuserId == match.gameuserId;
				});
				if (user != null) {
					rlView.removeItemInfo(gameuserId);
					RankingListItemInfo headerInfo = rlView.createItemInfoInsert<RankingListItemInfo>(gameuserId, 0);
					headerInfo.ItemInfo = user;
					rlView.repositionItem();
				}
			} else {
				// ランキング集計タイムスタンプ
				DateTime rankAggregateDate = list.rankAggregateDate;
				string message	= string.Empty;
				string paramDate= null;

				// Without an aggregation timestamp, the ticker gets the before-aggregation message
				// with a null date parameter.
				if (rankAggregateDate != null) {
					System.DateTime dt    = (System.DateTime)rankAggregateDate.Parse();
					System.DateTime local = dt.ToLocalTime();
					message = "raidRankingModeAll";
					paramDate = local.ToString("MM/dd HH:mm");
				} else {
					message = "raidRankingBeforeAggregation";
				}
				ModeQuestMenu.ticker.setMessage(message, paramDate);

				// 下のマージンを追加して、ユーザー名を中央に移動
				rlView.InsertMargin();
				// InsertMargin lays out the spacing before the centering, so the scroll target
				// uses the final row positions.
				rlView.MoveToCenterWithGameuserId(SystemData.Account.gameuser_id);
			}
		}

		/// <summary>
		/// バナー情報の更新
		/// </summary>
		private void updateBanner()
		{
			ModeInfo mi = modeInfo[(int)rankingMode];

			// バナーを準備
			Banner data = getBanner(mi.bannerName);
			// setBanner runs even with null data; a missing banner is then loaded through
			// GetBanner, and EndSubSceneNotify shows it if the mode still matches.
			setBanner(data);
			if (data != null) {
				// バナー表示
				showBanner(true);
			} else if (!string.IsNullOrEmpty(mi.bannerName)) {
				// バナーがロードされていないのでロードする
				entrySubScene<GetBanner>(new GetBanner.Param() { filename = mi.bannerName, path = "/banner_raid" });
			}
		}

		/// <summary>
		/// リスト項目を選択
		/// </summary>
		/// <param name="instance">イベントエントリー用UIMessage</param>
		/// <param name="item">選択項目</param>
		protected override bool friendSelectMonsterDelegate(UIMessage instance, ListViewItem item)
		{
			RankingListItem rankingListItem = item as RankingListItem;

			// 何処選択したかをチェック 
			if (phase != Phase.dispList_e) {
				// Selections outside dispList_e are ignored, which also blocks a second selection
				// during the ease-out.
				return false;
			}

			// This assumes the item is a RankingListItem; any other type makes the cast null and
			// this line throws.
			selectUser = rankingListItem.Info;

			// UIを隠して遷移
			easeDir = EaseDirection.forward_e;
			easeOutListView(rlView);
			phase = Phase.waitDispMonster_e;

			return true;
		}

		/// <summary>
		/// モンスター情報表示へ遷移
		/// </summary>
		/// <param name="info">選択モンスター</param>
		private void transitionMonsterDisplay(RankingUser info)
		{
			// The sub-scene is kept so ExitMonsterDisplay can close it, and the title bar's left
			// button is enabled for leaving it.
			monsDispScene = entrySubScene<MonsterDisplay>(new MonsterDisplay.Param(info.leader, true));
			ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, true);

			isViewMonsterDisplay = true;
			phase = Phase.dispMonster_e;

			// The optional callback runs after the phase is already dispMonster_e.
			if (transitonMonster != null) {
				transitonMonster();
			}
		}

		/// <summary>
		/// ランキングリスト表示へ遷移
		/// </summary>
		/// <param name="mi">ランキングモード情報</param>
		private void transitionRankingList(ModeInfo mi)
		{
			// ランキングリストのビューを作成する
			createRankingUI(mi.rankingList);
			updateBanner();

			// 一覧画面をフェードインする
			easeDir = EaseDirection.backward_e;
			// Eases in even when createRankingUI left the view unchanged, and UpdateScene moves to
			// dispList_e once the tween ends.
			easeInListView(rlView);

			// 一覧待ちフェーズ
			phase = Phase.waitDispList_e;
		}
	}
}
