/*
 * Runs matchmaking for the co-op deck check screen after the player confirms a deck. While mPhase
 * is Matching_e, UpdateScene advances a private Step state machine every frame. The Photon
 * callbacks (OnJoinedRoom, OnUpdatedFriendList and the failure handlers) move it on from the
 * waiting steps that no update branch handles. Free mode tries random rooms group by group and
 * creates a room if none answers; friend-only mode joins a friend's room or, after a reconnect and
 * an online check, creates its own. The PUNManager singleton owns the connection, so most entry
 * points fetch punMng and pun again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class QuestDeckCheckViewCoop : QuestDeckCheckView
{
    /// <summary>
    /// Input read through getIO. modeType picks the free or friend-only flow, and quest and mission
    /// supply the room identifiers. friendUserNameList is read only in friend-only mode.
    /// </summary>
    public class SubParam
    {
        public QuestData.Info quest = null;
        public MissionData.Info mission = null;
        public MatchingPUNObject.ModeType modeType;
        public List<FriendUserNameData> friendUserNameList = null;
    }

    [Serializable]
    public class FriendUserNameData
    {
        public string gameuserId = null;
        public int totalPower = 0;
    }

    [Serializable]
    public class FriendUserNameList
    {
        public FriendUserNameData[] friendUserList = null;
    }

    /// <summary>
    /// Steps with no case in updateFreeMatching or updateFriendMatching are pure waits. They change
    /// only when a Photon callback, a dialog or a failure handler sets step.
    /// </summary>
    private enum Step
    {
        JoinRoom_e,
        JoinRoomWating_e,
        CreateRoom_e,
        CreateWating_e,
        FindFriends_e,
        FindFriendsWating_e,
        Dialog_e,
        DisconnectWaiting_e,
        ReconnectWaiting_e,
        RequestOnlineCheck_e,
        OnlineCheck_e,
    }

    private const int TIMEOUT_SECONDS_END = 6;        ///< 終盤でも立っていたら作成する待機秒数
    private const int TIMEOUT_SECONDS = 1;            ///< ルームに参加しに行く待機秒数
    private const int DISCONNECT_WAIT_SECONDS = 5;    ///< 連続接続試行時間

    /// <summary>
    /// The current matching step. nextStep holds the step that reconnect resumes once the lobby is
    /// joined again.
    /// </summary>
    Step step = Step.JoinRoom_e;
    Step nextStep = Step.JoinRoom_e;
    /// <summary>
    /// Time of the last random join request, compared with the timeout in freeJoinRoomWating.
    /// </summary>
    System.DateTime joinRoomTime = ObneRix.DateTime.AdjustUtcNow;
    PUNManager punMng = null;
    PUN pun = null;
    /// <summary>
    /// Matching groups used in free mode, walked by groupIndex from the last entry down to 0.
    /// </summary>
    List<int> groupList = null;
    int groupIndex = 0;
    /// <summary>
    /// Result of the friend lookup and the scan position in it. friendIndex is left past the last
    /// friend tried, so a failed join goes on with the next one.
    /// </summary>
    List<FriendInfo> friendList = null;
    int friendIndex = 0;
    /// <summary>
    /// Passed to createFriendOnlyRoom and raised each time room creation fails because the game id
    /// already exists.
    /// </summary>
    int retryCount = 0;
    /// <summary>
    /// Friend ids in lookup order, filled once in toStartExit.
    /// </summary>
    List<string> friendNameList = new List<string>();
    /// <summary>
    /// Set when the player closes the dialog shown after the host leaves. EndSubSceneNotify then
    /// leaves the scene instead of easing the deck view back in.
    /// </summary>
    bool masterPlayerDisconnected = false;
    /// <summary>
    /// Start of the pause before a reconnect, read by disconnectWaiting.
    /// </summary>
    System.DateTime reconnectTime = ObneRix.DateTime.AdjustUtcNow;

    /// <summary>
    /// Back from this screen. If no room is joined, the connection is dropped and the scene exits
    /// to co-op room mode at once. Inside a room a confirmation dialog is shown, and the host of a
    /// friend-only room gets a dialog of its own.
    /// </summary>
    protected override void toBackExit()
    {
        punMng = SingletonGO<PUNManager>.GetInstance();
        pun = punMng.GetPUN();

        // マッチングサーバーに接続していない場合はスキップ
        if (null == pun || !pun.IsJoinedRoom)
        {
            toCoopRoomMode();
            return;
        }

        string dialogKey = "confirmPhotonDisconnect";
        SubParam prm = getIO<SubParam>();
        if (prm.modeType == MatchingPUNObject.ModeType.FriendOnly_e
            && pun.IsHost)
        {
            dialogKey = "confirmPhotonDisconnectMasterPlayer";
        }
        
        sceneDialogBox(dialogKey, delegate(DialogBoxBase instance, string key, int buttonIdx)
        {
            // Button 1 confirms: the connection is cleaned up and the left title button is
            // replayed, so the back handling runs again. Any other button only re-enables the UI.
            if (buttonIdx == 1)
            {
                punMng.Cleanup();

                OnClickTitleButton(MenuTitleBar.Button.left_e);
            }
            else
            {
                AllUIEnabled(true);
            }
        });
    }

    /// <summary>
    /// The matching steps run before the base update on every frame in which the phase is
    /// Matching_e.
    /// </summary>
    protected override void UpdateScene()
    {
        SubParam prm = getIO<SubParam>();
        switch (mPhase)
        {
            case Phase.Matching_e:
                if (prm.modeType == MatchingPUNObject.ModeType.FriendOnly_e)
                {
                    updateFriendMatching();
                }
                else {
                    updateFreeMatching();
                }
                break;
        }
        base.UpdateScene();
    }

    /// <summary>
    /// In free mode JoinRoom_e and JoinRoomWating_e repeat once per group, then CreateRoom_e leads
    /// to CreateWating_e. The disconnect and reconnect steps are reached only through reconnect.
    /// </summary>
    private void updateFreeMatching()
    {
        switch (step)
        {
            case Step.JoinRoom_e:
                freeJoinRoom();
                break;
            case Step.JoinRoomWating_e:
                freeJoinRoomWating();
                break;
            case Step.CreateRoom_e:
                freeCreateRoom();
                break;
            case Step.DisconnectWaiting_e:
                disconnectWaiting();
                break;
            case Step.ReconnectWaiting_e:
                reconnectWaiting();
                break;
        }
    }

    /// <summary>
    /// In friend-only mode FindFriends_e comes first, then JoinRoom_e once the friend list arrives.
    /// If no friend room is usable, reconnect leads to RequestOnlineCheck_e and, once the player
    /// reads as online, to CreateRoom_e.
    /// </summary>
    private void updateFriendMatching()
    {
        switch (step)
        {
            case Step.FindFriends_e:
                findFriends();
                break;
            case Step.JoinRoom_e:
                friendOnlyJoinRoom();
                break;
            case Step.CreateRoom_e:
                friendOnlyCreateRoom();
                break;
            case Step.RequestOnlineCheck_e:
                requestOnlineCheck();
                break;
            case Step.DisconnectWaiting_e:
                disconnectWaiting();
                break;
            case Step.ReconnectWaiting_e:
                reconnectWaiting();
                break;
        }
    }

    /// <summary>
    /// Confirm. If a room is already joined, the scene exits straight to the matching room. Without
    /// a PUN object the manager is set up, and if that still yields none the network error subscene
    /// takes over. If a PUN object exists but no room is joined, no setup is done. A full monster
    /// box stops here with a dialog; otherwise matching starts in the step chosen for the mode.
    /// </summary>
    protected override void toStartExit()
    {
        punMng = SingletonGO<PUNManager>.GetInstance();
        pun = punMng.GetPUN();

        // マッチングサーバー接続済みの場合はスキップ
        if (null != pun)
        {
            if (pun.IsJoinedRoom)
            {
                toMatchingCoopRoom();
                return;
            }
        }
        // 初期化を行う
        else
        {
            punMng.Setup();
            pun = punMng.GetPUN();
            if (null == pun)
            {
                entrySubScene<NetworkErrorHandler>();
                return;
            }
        }
        if (UserMonsterData.NumMonsters > UserData.MaxMonster)
        {
            sceneDialogBox("MonsterFullQuest", monsterFullDialogDelegate);
            return;
        }
        SubParam prm = getIO<SubParam>();
        mPhase = Phase.Matching_e;
        if (prm.modeType == MatchingPUNObject.ModeType.FriendOnly_e)
        {
            // 合計戦闘力の差分が少ない順にソートする
            List<FriendUserNameData> list = new List<FriendUserNameData>(prm.friendUserNameList);
            // Sort example: with own power 1000, friends at 1200 and 950 are 200 and 50 away, so
            // the friend at 950 is looked up first.
            int totalPower = TeamTotalPower.GetCurrentTotalPower();
            list.Sort((FriendUserNameData friend1, FriendUserNameData friend2) =>
            {
                return (Mathf.Abs(friend1.totalPower - totalPower) - (Mathf.Abs(friend2.totalPower - totalPower)));
            });
            list.ForEach(delegate(FriendUserNameData friend)
            {
                friendNameList.Add(friend.gameuserId);
            });
            sceneEnterServerAccess();
            step = Step.FindFriends_e;
        }
        else
        {
            sceneEnterServerAccess();
            groupList = MatchingPUNObject.getMatchingGroupList(TeamTotalPower.GetCurrentTotalPower(), prm.mission.matchingAdjustValue);
            // With three groups the join attempts go to index 2, then 1, then 0.
            groupIndex = groupList.Count - 1;
            step = Step.JoinRoom_e;
        }
    }

    /// <summary>
    /// Drops the connection and exits with ToCoopRoomMode_e.
    /// </summary>
    private void toCoopRoomMode()
    {
        punMng.Cleanup();

        easeOutUI();
        mResult = Result.ToCoopRoomMode_e;
        mPhase = Phase.Exit_e;
    }

    /// <summary>
    /// Exits to the matching room and keeps the connection.
    /// </summary>
    private void toMatchingCoopRoom()
    {
        easeOutUI();
        mResult = Result.ToMatchingCoopRoom_e;
        mPhase = QuestDeckCheckView.Phase.Exit_e;
    }

    /// <summary>
    /// Also the retry point after a failed random join: OnPhotonJoinRoomFailed returns here with
    /// groupIndex unchanged.
    /// </summary>
    private void freeJoinRoom()
    {
        // ロビーに参加していない場合はスキップ
        if (!pun.IsJoinedLobby)
        {
            return;
        }

        SubParam prm = getIO<SubParam>();
        QuestData.Info quest = prm.quest;
        MissionData.Info mission = prm.mission;

        // 戦闘力の差分が大きいマッチンググループから参加していく
        ExitGames.Client.Photon.Hashtable roomFilter = MatchingPUNObject.createCustomRoomProperties(MatchingPUNObject.ModeType.Free_e, quest.questId, mission.missionId, groupIndex, groupList[groupIndex]);
        // The reply arrives through OnJoinedRoom or OnPhotonJoinRoomFailed, while
        // freeJoinRoomWating runs its timer alongside.
        pun.JoinRandomRoom(roomFilter);

        joinRoomTime = ObneRix.DateTime.AdjustUtcNow;
        
        step = Step.JoinRoomWating_e;
    }

    /// <summary>
    /// Elapsed time is compared in whole seconds because the cast truncates it, so a 1-second wait
    /// ends once a full second has passed. Index 0 gets TIMEOUT_SECONDS_END instead. Example with
    /// three groups: indexes 2 and 1 each get one second and index 0 gets six, then groupIndex
    /// reaches -1 and a room is created.
    /// </summary>
    private void freeJoinRoomWating()
    {
        // タイムアウト判定
        int timeoutSecond = 0;
        if (groupIndex == 0)
        {
            timeoutSecond = TIMEOUT_SECONDS_END;
        }
        else
        {
            timeoutSecond = TIMEOUT_SECONDS;
        }
        TimeSpan waitingTime = ObneRix.DateTime.AdjustUtcNow - joinRoomTime;
        int waitSecond = (int)waitingTime.TotalSeconds;
        // タイムアウトしていなかったらスキップ
        if (timeoutSecond > waitSecond)
        {
            return;
        }

        // 参加できるルームがなかったらワンランク下のレンジで参加を試みる
        groupIndex--;
        if (0 > groupIndex)
        {
            // 参加できるルームがなかったら新規に作る
            step = Step.CreateRoom_e;
        }
        else
        {
            // 参加しに行く
            step = Step.JoinRoom_e;
        }
    }

    private void freeCreateRoom()
    {
        // ロビーに参加していない場合はスキップ
        if (!pun.IsJoinedLobby)
        {
            return;
        }

        SubParam prm = getIO<SubParam>();
        QuestData.Info quest = prm.quest;
        MissionData.Info mission = prm.mission;

        int maxPlayer = mission.maxPlayer;
        // The whole groupList is passed here, whereas the join filter uses a single group.
        // CreateWating_e then waits for OnJoinedRoom or OnPhotonCreateRoomFailed.
        MatchingPUNObject.createFreeRoom(pun, maxPlayer, quest.questId, mission.missionId, groupList);

        step = Step.CreateWating_e;
    }

    /// <summary>
    /// Waits DISCONNECT_WAIT_SECONDS after reconnect dropped the connection, then sets the manager
    /// up again and takes pun from it afresh.
    /// </summary>
    private void disconnectWaiting()
    {
        // 再接続を試行するまでの待機
        TimeSpan waitingTime = ObneRix.DateTime.AdjustUtcNow - reconnectTime;
        if (DISCONNECT_WAIT_SECONDS > (int)waitingTime.TotalSeconds)
        {
            return;
        }

        punMng.Setup();
        pun = punMng.GetPUN();

        step = Step.ReconnectWaiting_e;
    }

    /// <summary>
    /// Resumes at nextStep once the new connection is in the lobby, ending the server-access state
    /// that reconnect entered.
    /// </summary>
    private void reconnectWaiting()
    {
        // ロビーに参加していない場合はスキップ
        if (!pun.IsJoinedLobby)
        {
            return;
        }

        sceneExitServerAccess();
        step = nextStep;
    }

    private void toWaitInput()
    {
        AllUIEnabled(true);
        mPhase = QuestDeckCheckView.Phase.WaitInput_e;
    }

    /// <summary>
    /// While the monster display is up (DispMonster_e), input is not restored here;
    /// EndSubSceneNotify eases the UI back in when the display closes.
    /// </summary>
    private void toWaitInputCheck()
    {
        if (mPhase == Phase.DispMonster_e)
        {
            return;
        }
        toWaitInput();
    }

    private void findFriends()
    {
        // ロビーに参加していない場合はスキップ
        if (!pun.IsJoinedLobby)
        {
            return;
        }

        // The reply arrives through OnUpdatedFriendList, which stores the list, resets friendIndex
        // and moves to JoinRoom_e.
        pun.findFriends(friendNameList.ToArray());
        step = Step.FindFriendsWating_e;
    }

    /// <summary>
    /// Uses the list from the last lookup. A missing or empty list, or no suitable friend from
    /// friendIndex onward, leads to a reconnect followed by an online check.
    /// </summary>
    private void friendOnlyJoinRoom()
    {
        // ロビーに参加していない場合はスキップ
        if (!pun.IsJoinedLobby)
        {
            return;
        }
        // フレンドがいない場合はフレンドリストを取得しに行く
        if (null == friendList || 0 >= friendList.Count)
        {
            reconnect(Step.RequestOnlineCheck_e);
            return;
        }

        SubParam prm = getIO<SubParam>();
        QuestData.Info quest = prm.quest;
        MissionData.Info mission = prm.mission;

        // フレンドリストの中から参加可能なフレンドを探す
        FriendInfo findedFriend = null;
        for (; friendIndex < friendList.Count; friendIndex++)
        {
            FriendInfo friend = friendList[friendIndex];
            // 部屋に参加していない
            if (!friend.IsInRoom)
            {
                continue;
            }
            // A friend's room qualifies when its name begins with the name built for this quest,
            // this mission and that friend with retry value 0. This is a prefix test, not an exact
            // match.
            string roomName = MatchingPUNObject.createFriendOnlyRoomName(quest.questId, mission.missionId, friend.Name, 0);
            // 指定のフレンド参加募集部屋に参加していない
            if (!friend.Room.StartsWith(roomName))
            {
                continue;
            }
            findedFriend = friend;
            // Steps past the chosen friend, because break skips the loop's own increment. A failed
            // join then resumes with the next entry.
            friendIndex++;
            break;
        }
        // 全滅した場合は再接続を試行する
        if (null != findedFriend)
        {
            pun.JoinRoom(findedFriend.Room);
            step = Step.JoinRoomWating_e;
        }
        else
        {
            reconnect(Step.RequestOnlineCheck_e);
            return;
        }
    }

    private void friendOnlyCreateRoom()
    {
        // ロビーに参加していない場合はスキップ
        if (!pun.IsJoinedLobby)
        {
            return;
        }

        SubParam prm = getIO<SubParam>();
        QuestData.Info quest = prm.quest;
        MissionData.Info mission = prm.mission;

        int maxPlayer = mission.maxPlayer;
        // OnPhotonCreateRoomFailed raises retryCount on a name clash before this step runs again.
        MatchingPUNObject.createFriendOnlyRoom(pun, maxPlayer, quest.questId, mission.missionId, retryCount);

        step = Step.CreateWating_e;
    }

    /// <summary>
    /// step is switched first so that the friend-list reply is routed to onlineCheck. If the
    /// request cannot be sent, the error dialog replaces the step with Dialog_e.
    /// </summary>
    private void requestOnlineCheck()
    {
        step = Step.OnlineCheck_e;
        // Looks up the local player's own name; the entry that comes back tells whether this
        // client reads as online.
        if (!pun.findFriends(new string[] { PhotonNetwork.playerName }))
        {
            photonFailedToConnectDialog();
        }
    }

    /// <summary>
    /// An empty reply counts as offline. Offline repeats the reconnect and the check; online moves
    /// on to room creation.
    /// </summary>
    private void onlineCheck()
    {
        bool isOnline = true;
        List<FriendInfo> friendList = pun.getFriend();
        if (null == friendList || 0 >= friendList.Count)
        {
            isOnline = false;
        }
        else
        {
            isOnline = friendList[0].IsOnline;
        }
        if (isOnline)
        {
            // 部屋を作成しに行く
            step = Step.CreateRoom_e;
        }
        else
        {
            // オフライン状態の場合はオフラインでなくなるまでチェックする
            reconnect(Step.RequestOnlineCheck_e);
        }
    }

    private void photonFailedToConnectDialog()
    {
        goWaitInputCheckDialog("errPhotonFailedToConnect");
    }

    private void connectionFailDialog()
    {
        goWaitInputCheckDialog("errPhotonConnectionFail");
    }

    private void connectionFailMaxCcuReachedDialog()
    {
        goWaitInputCheckDialog("errPhotonConnectionFailMaxCcuReached");
    }

    /// <summary>
    /// Shared error path: drops the connection, ends server access and parks matching on Dialog_e,
    /// which no update branch handles. Closing the dialog returns to input unless the monster
    /// display is open.
    /// </summary>
    private void goWaitInputCheckDialog(string dialogKey)
    {
        punMng = SingletonGO<PUNManager>.GetInstance();
        punMng.Cleanup();

        sceneExitServerAccess();
        step = Step.Dialog_e;
        sceneDialogBox(dialogKey, delegate(DialogBoxBase instance, string key, int buttonIdx)
        {
            toWaitInputCheck();
        });
    }

    /// <summary>
    /// Index 0 resumes the scene; indexes 1 to 3 leave the menu with end codes 2 to 4.
    /// </summary>
    private void monsterFullDialogDelegate(DialogBoxBase instance, string key, int idx)
    {
        switch (idx)
        {
            case 0: // key : "back"
                {
                    sceneResume();
                    toWaitInputCheck();
                    break;
                }
            case 1: // key : "shortcut"
                {
                    menuExit(new SceneBase.EndResult(2));
                    break;
                }
            case 2: // key : "shop"
                {
                    menuExit(new SceneBase.EndResult(3));
                    break;
                }
            case 3: // key : "holding"
                {
                    menuExit(new SceneBase.EndResult(4));
                    break;
                }
        }
    }

    /// <summary>
    /// Used by friend-only matching. It drops the connection and parks on DisconnectWaiting_e;
    /// after the wait the connection is set up again and matching continues at next.
    /// </summary>
    private void reconnect(Step next)
    {
        nextStep = next;
        punMng.Cleanup();
        reconnectTime = ObneRix.DateTime.AdjustUtcNow;
        sceneEnterServerAccess();
        step = Step.DisconnectWaiting_e;
    }

    /// <summary>
    /// After the base sends the deck, the local MatchingPUNObject, if connected and present,
    /// refreshes its matching user data.
    /// </summary>
    protected override void SendSetDeckApi(uint deckNo)
    {
        base.SendSetDeckApi(deckNo);

        punMng = SingletonGO<PUNManager>.GetInstance();
        pun = punMng.GetPUN();

        if (null != pun)
        {
            MatchingPUNObject mpun = pun.getMySerializeObjectByClassType<MatchingPUNObject>();
            if (null != mpun)
            {
                mpun.setMatchingUserData();
            }
        }
    }
    
    /// <summary>
    /// While a room is joined the main menu stays disabled whatever sw asks for.
    /// </summary>
    protected override void setMainMenuButtonEnabled(bool sw)
    {
        if (null == punMng)
        {
            punMng = SingletonGO<PUNManager>.GetInstance();
        }
        if (null == pun)
        {
            pun = punMng.GetPUN();
        }

        if (null != pun && pun.IsJoinedRoom)
        {
            ModeQuestMenu.mainMenu.ButtonEnabled = false;
        }
        else
        {
            ModeQuestMenu.mainMenu.ButtonEnabled = sw;
        }
    }

    /// <summary>
    /// The back button is hidden while a room is joined. Nothing here makes it visible again
    /// otherwise.
    /// </summary>
    protected override void SetTitleBarString()
    {
        ModeQuestMenu.titleBar.Title = "title_coop_deck_check";
        ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.left_e, MenuTitleBar.Kind.back_e);
        ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.determine_e);

        bool isConnect = false;
        punMng = SingletonGO<PUNManager>.GetInstance();
        pun = punMng.GetPUN();
        if (null != pun)
        {
            isConnect = pun.IsJoinedRoom;
        }
        if (isConnect)
        {
            ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.left_e, false);
        }
    }

    /// <summary>
    /// The beginner assist dialog is never shown on this screen.
    /// </summary>
    protected override bool checkShowBeginnerAssistDialog()
    {
        return false;
    }

    /// <summary>
    /// When the monster display closes, the title buttons are restored, with back shown only
    /// outside a room. If the host left meanwhile, the scene exits with end code 7; otherwise the
    /// UI eases in again.
    /// </summary>
    protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
    {
        Type t = endScene.GetType();
        if (t == typeof(MonsterDisplay))
        {
            bool isConnect = false;
            punMng = SingletonGO<PUNManager>.GetInstance();
            pun = punMng.GetPUN();
            if (null != pun)
            {
                isConnect = pun.IsJoinedRoom;
            }
            ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.left_e, !isConnect);
            ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, true);
            if (masterPlayerDisconnected)
            {
                sceneExit(new SceneBase.EndResult(7));
            }
            else
            {
                easeInUI();
                mPhase = QuestDeckCheckView.Phase.WaitEaseIn_e;
            }
        }
    }

    /// <summary>
    /// Both joining and creating end here: the MatchingPUNObject is instantiated in the room,
    /// server access ends and the scene exits to the matching room.
    /// </summary>
    public void OnJoinedRoom()
    {
        pun.instantiate<MatchingPUNObject>();
        sceneExitServerAccess();
        toMatchingCoopRoom();
    }

    /// <summary>
    /// One callback serves two lookups. During OnlineCheck_e it carries the player's own status;
    /// otherwise it carries the friend list and restarts the scan at index 0.
    /// </summary>
    public void OnUpdatedFriendList()
    {
        if (step == Step.OnlineCheck_e)
        {
            onlineCheck();
        }
        else
        {
            friendList = pun.getFriend();
            friendIndex = 0;
            step = Step.JoinRoom_e;
        }
    }

    /// <summary>
    /// The error code arrives as a short in codeAndMsg[0]. In friend-only mode a clash on the game
    /// id retries creation with retryCount one higher. Any code other than the capacity limit shows
    /// the connection-fail dialog.
    /// </summary>
    public void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
        SubParam prm = getIO<SubParam>();
        short errorCode = (short)codeAndMsg[0];
        if (errorCode == ErrorCode.MaxCcuReached)
        {
            connectionFailMaxCcuReachedDialog();
        }
        else if (errorCode == ErrorCode.GameIdAlreadyExists && prm.modeType == MatchingPUNObject.ModeType.FriendOnly_e)
        {
            retryCount++;
            step = Step.CreateRoom_e;
        }
        else
        {
            connectionFailDialog();
        }
    }

    /// <summary>
    /// Apart from the capacity limit, a failed join returns to JoinRoom_e. Free mode then retries
    /// the same groupIndex and friend-only mode tries the next friend.
    /// </summary>
    public void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        short errorCode = (short)codeAndMsg[0];
        if (errorCode == ErrorCode.MaxCcuReached)
        {
            connectionFailMaxCcuReachedDialog();
        }
        else
        {
            sceneExitServerAccess();
            step = Step.JoinRoom_e;
        }
    }

    public void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        if (cause == DisconnectCause.MaxCcuReached)
        {
            connectionFailMaxCcuReachedDialog();
        }
        else
        {
            photonFailedToConnectDialog();
        }
    }

    public void OnConnectionFail(DisconnectCause cause)
    {
        if (cause == DisconnectCause.MaxCcuReached)
        {
            connectionFailMaxCcuReachedDialog();
        }
        else
        {
            connectionFailDialog();
        }
    }

    /// <summary>
    /// Acts only in friend-only mode and only when a local MatchingPUNObject exists. The connection
    /// is dropped at once; after the dialog the flag is set and the back action is replayed.
    /// </summary>
    public void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        punMng = SingletonGO<PUNManager>.GetInstance();
        pun = punMng.GetPUN();
        if (null == pun)
        {
            return;
        }

        MatchingPUNObject mpun = pun.getMySerializeObjectByClassType<MatchingPUNObject>();
        if (null == mpun)
        {
            return;
        }
        if (mpun.Mode != MatchingPUNObject.ModeType.FriendOnly_e)
        {
            return;
        }
        sceneExitServerAccess();
        punMng.Cleanup();
        step = Step.Dialog_e;
        sceneDialogBox("errMasterPlayerDisconnected", delegate(DialogBoxBase instance, string key, int buttonIdx)
        {
            masterPlayerDisconnected = true;
            OnClickTitleButton(MenuTitleBar.Button.left_e);
        });
    }

    /// <summary>
    /// Assist is turned off after the base has built the UI.
    /// </summary>
    protected override void CreateUI()
    {
        base.CreateUI();
        SetActiveAssist(false);
    }
}
