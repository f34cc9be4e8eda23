/*
 * Raid participant list scene: on start it posts a GetParticipantList request for the given raid
 * and boss, and once the reply arrives it fills a list view and eases it in. A Phase field drives
 * the flow: connect_e waits for the server callback, display_e updates list items each frame, and
 * exit_e waits for the list tween to finish before restoring the saved title and leaving the menu.
 * Tapping an avatar opens a friend detail panel built from the participant data, tapping a monster
 * opens a MonsterDisplay sub-scene, and the left title button closes either one and returns to the
 * list.
 */
using UnityEngine;

namespace ObneRix.Quest
{
    /// <summary>
    /// 参加者一覧シーン.
    /// </summary>
    public class Participant : RaidBase
    {
        /// <summary>
        /// パラメタ情報.
        /// </summary>
        public class ParticipantParam
        {
            /// <summary>
            /// レイドID.
            /// </summary>
            public string raidId;

            /// <summary>
            /// レイドボス情報.
            /// </summary>
            public ObneRix.Event.Raid.RaidBossInfo bossInfo;
        }

        #region member variables

        /// <summary>
        /// 状態.
        /// </summary>
        private enum Phase
        {
            /// <summary>
            /// Waiting for the participant list reply; title buttons are ignored in this phase.
            /// </summary>
            connect_e,
            display_e,
            /// <summary>
            /// UpdateScene has no case for this phase or dispFriendMonster_e, so nothing runs per
            /// frame until the left title button returns to display_e.
            /// </summary>
            dispFriendDetail_e,
            dispFriendMonster_e,
            exit_e,
        }

        /// <summary>
        /// Title key set while this scene is active; the title shown before it is saved in
        /// prevTitle and restored on exit.
        /// </summary>
        private const string TITLE_NAME = "title_entrylist";

        /// <summary>
        /// 状態.
        /// </summary>
        private Phase phase;

        /// <summary>
        /// リストビュー.
        /// </summary>
        private RaidListViewBase plView;

        /// <summary>
        /// パーティシペイター情報.
        /// </summary>
        ObneRix.Event.Raid.ParticipantList partList;

        /// <summary>
        /// 通信用.
        /// </summary>
        PacketBase packet;

        /// <summary>
        /// タイトル保存用.
        /// </summary>
        string prevTitle;

        /// <summary>
        /// モンスター 表示シーン.
        /// </summary>
        MonsterDisplay monsDispScene;

        /// <summary>
        /// Detail panel created by friendSelectAvatarDelegate and destroyed by the left title
        /// button.
        /// </summary>
        GameObject friendDetail;

        TweenController tweenCtrl;

        /// <summary>
        /// End position given to the detail panel's TweenPosition, 60 units below the origin on the
        /// y axis.
        /// </summary>
        readonly Vector3 FRIEND_DETAIL_POS = new Vector3(0,-60,0);

        #endregion member variables

        #region public/protected methods

        protected override void AwakeScene()
        {
            listItemPrefab = SceneBase._guiMng.LoadUI("Raid/RaidParticipant_Information");
            // One PacketBase component serves the request; its Delegate and parameters are set in
            // StartScene.
            packet = gameObject.AddComponent<PacketBase>();
            plView = initListView<ParticipantListView>();
        }

        protected override void StartScene()
        {
            Participant.ParticipantParam inParam = getIO<Participant.ParticipantParam>();
            // Without parameters there is nothing to request, so the scene goes straight to exit_e
            // and leaves on a later update.
            if (inParam == null)
            {
                phase = Phase.exit_e;
                return;
            }

            RaidBase.EndCheckReason reason;
            // The ticker shows the list message when the selected boss passes checkSelectRaidBoss
            // and the history message otherwise.
            if (checkSelectRaidBoss(inParam.bossInfo, out reason))
            {
                ModeQuestMenu.ticker.setMessage("raidParticipantList");
            }
            else
            {
                ModeQuestMenu.ticker.setMessage("raidParticipantHistory");
            }

            // Saved before initTitleBar changes the title, so the exit path can put it back.
            prevTitle = ModeQuestMenu.titleBar.Title;
            initTitleBar(TITLE_NAME, new MenuTitleBar.OnClick(titleButtonDelegate));
            ModeQuestMenu.titleBar.SetButtonEnable(true, false);
            ModeQuestMenu.mainMenu.ButtonEnabled = true;

            // サーバーアクセス許可
            sceneEnterServerAccess();

            // パーティ取得
            packet.InitPacket();
            // The reply arrives in getParticipantListDelegate, which is what moves the phase on
            // from connect_e.
            packet.Delegate = getParticipantListDelegate;
            packet.SetParam("raid_id", inParam.raidId);
            packet.SetParam("raid_boss_real_id", inParam.bossInfo.raidBossRealId);
            packet.post("GetParticipantList", false, false);

            phase = Phase.connect_e;
        }

        protected override void UpdateScene()
        {
            switch (phase)
            {
                case Phase.connect_e:
                    // 通信終了待ち
                    break;
                case Phase.display_e:
                    plView.listItemUpdate();
                    break;
                case Phase.exit_e:
                    // Exit waits until the list's ease-out tween ends, so the title is restored
                    // and menuExit called only after the animation.
                    if (plView.IsTweening)
                    {
                        break;
                    }
                    // prevTitle stays null when StartScene returned early for missing parameters,
                    // leaving the title untouched.
                    if (prevTitle != null)
                    {
                        ModeQuestMenu.titleBar.Title = prevTitle;
                    }
                    menuExit(new EndResult(0));
                    break;
            }
        }

        protected override void DestroyScene()
        {
            listItemPrefab = null;
        }

        protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
        {
            System.Type type = endScene.GetType();
            int selectIndex = result.EndCode;

            if (type == typeof(NetworkErrorHandler))
            {
                // ネットワーク通信エラー
                if (selectIndex == 0)
                {
                }
            }
        }

        private bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
        {
            bool result = false;
            // Clicks are refused with false while the request is pending or any dialog is open.
            if (phase == Phase.connect_e || sceneDialogCount() > 0) return (false);

            switch (buttonSide)
            {
                case MenuTitleBar.Button.left_e:
                    easeDir = EaseDirection.backward_e;
                    // From the detail panel or the monster sub-scene, the left button tears down
                    // whichever is open and eases the list back in instead of leaving the scene.
                    if (phase == Phase.dispFriendDetail_e || phase == Phase.dispFriendMonster_e)
                    {
                        if (monsDispScene != null)
                        {
                            monsDispScene.Exit();
                        }
                        monsDispScene = null;

                        if (friendDetail != null)
                        {
                            GameObject.Destroy(friendDetail);
                        }
                        friendDetail = null;

                        allUIEnabled(true);
                        easeInListView(plView);
                        phase = Phase.display_e;

                    }
                    else
                    {
                        // From the list itself the left button eases the list out backward and
                        // sets exit_e; UpdateScene completes the exit once the tween ends.
                        easeOutListView(plView);
                        phase = Phase.exit_e;
                    }
                        result = true;
                    break;
                case MenuTitleBar.Button.right_e:
                    // The right button eases the list out forward and sets exit_e whatever the
                    // current phase.
                    easeDir = EaseDirection.forward_e;
                    easeOutListView(plView);
                    phase = Phase.exit_e;
                    result = true;
                    break;
            }
            return (result);
        }


        private void getParticipantListDelegate(PacketBase.Result resultCode, string result_data)
        {
            // Server access is released first, on both success and failure.
            sceneExitServerAccess();

            switch (resultCode)
            {
                case PacketBase.Result.success_e:
                    // 通信が成功
                    partList = packet.Server.JsonDecode<ObneRix.Event.Raid.ParticipantList>(result_data);
                    makeParticipantList(plView, partList, 0);

                    easeInListView(plView);
                    phase = Phase.display_e;
                    break;
                default:
                    // 通信が失敗
                    entrySubScene<NetworkErrorHandler>(packet);
                    break;
            }
        }

        /// <summary>
        /// 友人リストアバター選択.
        /// </summary>
        protected override bool friendSelectAvatarDelegate(UIMessage instance, ListViewItem item)
        {
            ParticipantListItem pitem = item as ParticipantListItem;
            ObneRix.Event.Raid.ParticipantInfo pinfo = pitem.Info;
            FriendData.Info info = createFriendDataFromParticipantInfo(pinfo);

            // Selections are accepted only in display_e, so at most one detail panel or monster
            // view opens at a time.
            if (phase != Phase.display_e) return (false);

            GameObject obj = loadUI("FriendListDetail");
            Transform tr = obj.transform;

            // Kept so the left title button can destroy the panel later.
            friendDetail = obj;

            // アバター 詳細.
            tr = obj.transform.Find("avatar");
            FriendAvatarDetailWindow avatarDetail = tr.gameObject.AddComponent<FriendAvatarDetailWindow>();
            avatarDetail.Info = info;

            // モンスター 詳細.
            tr = obj.transform.Find("monster_detail");
            FriendMonsterDetailWindow monsDetail = tr.gameObject.AddComponent<FriendMonsterDetailWindow>();
            monsDetail.Info = info;
            // The monster window's "detail" child is hidden when present, as are the panel's left
            // and right buttons below.
            Transform subTr = tr.Find("detail");
            if (subTr != null) {
                VersionUtility.SetActive(subTr.gameObject, false);
            }

            // 左ボタン
            tr = obj.transform.Find("left_button");
            VersionUtility.SetActive(tr.gameObject, false);

            // 右ボタン
            tr = obj.transform.Find("right_button");
            VersionUtility.SetActive(tr.gameObject, false);

            // アニメーション.
            tweenCtrl = obj.AddComponent<TweenController>();
            // The end point is overridden only when the panel has a TweenPosition keyed
            // "FriendListDetail"; otherwise StartTween uses the tween's own values.
            TweenPosition tween = tweenCtrl.GetTweener<TweenPosition>("FriendListDetail");
            if (tween != null)
            {
                tween.to = FRIEND_DETAIL_POS;
            }
            tweenCtrl.StartTween(0);

            // The list eases out forward behind the panel while UI stays enabled, so the title
            // buttons can still close it.
            easeDir = EaseDirection.forward_e;
            easeOutListView(plView);
            allUIEnabled(true);

            phase = Phase.dispFriendDetail_e;
            return (true);
        }

        /// <summary>
        /// 友人リストモンスター選択.
        /// </summary>
        protected override bool friendSelectMonsterDelegate(UIMessage instance, ListViewItem item)
        {
            ParticipantListItem pit = item as ParticipantListItem;
            ObneRix.Event.Raid.ParticipantInfo pinfo = pit.Info;

            if (phase != Phase.display_e) return (false);

            transitionMonsterDisplay(pinfo);

            return (true);
        }

        /// <summary>
        /// モンスター画面への遷移.
        /// </summary>
        void transitionMonsterDisplay(ObneRix.Event.Raid.ParticipantInfo pinfo)
        {
            easeDir = EaseDirection.forward_e;

            easeOutListView(plView);
            // The sub-scene shows the participant's leader monster; the returned scene is kept so
            // the left button can call Exit on it.
            monsDispScene = entrySubScene<MonsterDisplay>(
                new MonsterDisplay.Param(
                        pinfo.leader,
                        true,
                        0,
                        null,
                        0,
                        true)
                );
            // Enables the left title button so the user can return from the monster view.
            ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, true);

            phase = Phase.dispFriendMonster_e;
        }

        FriendData.Info createFriendDataFromParticipantInfo(ObneRix.Event.Raid.ParticipantInfo pinfo)
        {
            // Builds the FriendData shape the friend detail windows take, copying the leader's
            // fields with casts; UserMonsterData.InitMonsterInfo then runs on that leader before
            // it is attached.
            FriendData.Info info = new FriendData.Info();
            FriendData.MonsterInfo leader = new FriendData.MonsterInfo();
            UserMonsterData.Info ownLeader = pinfo.leader;

            leader.monsterId = (int)ownLeader.monsterId;
            leader.level = (uint)ownLeader.level;
            leader.exp = (uint)ownLeader.exp;
            leader.skillIdLeader = 	ownLeader.skillIdLeader;
            leader.skillIdUse =	ownLeader.SkillUseID;
            leader.skillLvUse =	(int)ownLeader.skillLvUse;
            UserMonsterData.InitMonsterInfo(leader);

            info.nickname = pinfo.nickname;
            info.avatarId = pinfo.avatarId;
            info.level = (uint)pinfo.level;
            info.leader = leader;

            return (info);
        }
        #endregion public/protected methods
	}
}
