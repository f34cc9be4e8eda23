/*
 * Shows the final PvP check before a battle, with the player's deck on one side and the opponent's
 * deck on the other. The player can switch the shown deck with numbered buttons or a flick, tap a
 * monster to open MonsterDisplay, or tap the opponent's avatar to slide in the opponent detail.
 * eventUpdateScene drives a phase state machine and does nothing while the deck or opponent tween
 * runs. Start first checks stamina, which may open RecoveryStamina. If the shown deck differs from
 * the saved one, it sends SetDeck, and only once both steps pass does the screen exit with
 * END_CODE_START through menuExit.
 */
using System;
using UnityEngine;

namespace ObneRix.Event
{
    public class PvPQuestDeckCheck : EventBase
    {
        /// <summary>
        /// Both members must be non-null, or the scene goes straight to exit with the back code.
        /// </summary>
        public new class InputParam
        {
            public PvP.PvPArenaInfo arenaInfo;
            public PvP.OpponentInfo opponentInfo;
        }

        /// <summary>
        /// End codes handed to menuExit: back, start the battle, or go buy mino.
        /// </summary>
        public const int END_CODE_BACK = 0;
        public const int END_CODE_START = 1;
        public const int END_CODE_TO_BUY_MINO = 2;

        /// <summary>
        /// Each start phase acts once in eventUpdateScene and then moves on to a waiting or display
        /// phase; startCheck_e has no update action and holds the scene while a check is pending.
        /// </summary>
        private enum Phase
        {
            startDeckSelection_e,
            waitEaseIn_e,
            deckSelection_e,
            startMonsterDetail_e,
            dispMonsterDetail_e,
            startOpponentDetail_e,
            dispOpponentDetail_e,
            startCheck_e,
            exit_e
        }

        //
        // 定数
        //

        // ナンバリングボタンが入力エリアから飛び出る挙動を制御する定数群
        private readonly Rect inputRect = new Rect(0.0f, 12.0f, 640.0f, 500.0f);

        // ロード時のノード名
        private const string NODE_NAME_DECK_MYSELF = "deck_myself";
        /// <summary>
        /// Child node names looked up under the loaded prefab root.
        /// </summary>
        private const string NODE_NAME_DECK_OPPONENT = "deck_opponent";
        private const string NODE_NAME_BUTTON_ROOT = "button_group";

        // 相手の詳細へ移動するときのトゥイーンの始終位置
        private readonly Vector3 OPPONENT_DETAIL_FROM_POS = new Vector3(640.0f, -60.0f, 0.0f);

        //
        // フィールド 
        //

        private Phase phase;

        /// <summary>
        /// Created at the end of eventStartScene and used only for the SetDeck request.
        /// </summary>
        private PacketBase packet;

        /// <summary>
        /// One-based deck number, kept between 1 and DeckMaxNum; compared with UserData.DeckNo to
        /// decide whether SetDeck must be sent.
        /// </summary>
        private uint currentDeckNo;

        /// <summary>
        /// Indexed by zero-based deck and then slot; each value is a monster id looked up through
        /// UserMonsterData.GetMonster.
        /// </summary>
        private ulong[][] userDeckInfo;

        private PvP.PvPArenaInfo arenaInfo = null;
        private PvP.OpponentInfo opponentInfo = null;
        private FriendData.Info dispOpponentInfo = null;

        private UserMonsterData.Info dispMonsterInfo = null;
        private MonsterDisplay dispMonsterScene = null;

        /// <summary>
        /// Each flag is set when a tween starts and cleared by that tween's completion delegate;
        /// the update loop and Bye wait until both are clear.
        /// </summary>
        private bool isDeckTween;
        private bool isFriendTween;

        /// <summary>
        /// Set by toExit and handed to menuExit in exit_e; it is still 0 (back) when the input is
        /// missing.
        /// </summary>
        int returnCode;

        // 画面要素
        private GameObject prefabRoot;
        /// <summary>
        /// Resting position recorded before any tween, used as the target when the deck UI eases
        /// back in.
        /// </summary>
        private Vector3 prefabFirstPos;
        private PvPDeckCheck deckMySelf;
        private PvPDeckCheck deckOpponent;
        private DeckToggleButtonGroup buttonGroup;
        private MenuInput menuInput;
        private GameObject friendDetail;

        //----------------------------------------
        // イベント
        protected override void eventStartScene()
        {
            InputParam data = getIO<InputParam>();

            // The current deck and all decks are read before the input is checked.
            setCurrentDeckIdx(UserData.DeckNo);
            userDeckInfo = UserData.GetAllDeck();

            if (data == null)
            {
                phase = Phase.exit_e;
                return;
            }

            arenaInfo = data.arenaInfo;
            opponentInfo = data.opponentInfo;

            // A missing arena or opponent also exits with code 0.
            if (arenaInfo == null
                || opponentInfo == null)
            {
                /* エラー or タイムオーバー */
                phase = Phase.exit_e;
                return;
            }

            // The order matters: createHomeUI creates deckMySelf and deckOpponent, and the setters
            // after it do nothing while those are null.
            createHomeUI();

            createOpponentInfoUI();

            //デッキの内容設定
            setUserDeckInfo();
            setOpponentDeckInfo();

            //ティッカーメッセージを設定
            ModeQuestMenu.ticker.setMessage("pvpFinalConfirmation");

            enterTitleBar("title_event", true, true);
            ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.start_e);

            packet = gameObject.AddComponent<PacketBase>();
            phase = Phase.startDeckSelection_e;
        }

        //----------------------------------------
        // メニュー更新処理
        protected override void eventUpdateScene()
        {
            // While tweening, no phase runs and the button group is not repositioned.
            if (isTweening() == true)
            {
                return;
            }

            switch (phase)
            {
                // Starts the deck ease-in; waitEaseIn_e then runs only after the tween ends,
                // enabling input and entering deckSelection_e.
                case Phase.startDeckSelection_e:
                    toDeckSelection();
                    break;

                case Phase.waitEaseIn_e:
                    uiEnabled(true);
                    phase = Phase.deckSelection_e;
                    break;

                case Phase.deckSelection_e:
                    break;

                case Phase.startMonsterDetail_e:
                    toMonsterDetail();
                    break;

                case Phase.dispMonsterDetail_e:
                    break;

                case Phase.startOpponentDetail_e:
                    toOpponentDetail();
                    break;

                case Phase.dispOpponentDetail_e:
                    break;

                case Phase.exit_e:
                    menuExit(new EndResult(returnCode));
                    break;
            }
            if (null != buttonGroup)
            {
			    // Repositions the number buttons on every frame without a tween.
			    buttonGroup.updatePos();
            }
        }

        //----------------------------------------
        // 退場
        public override bool Exit()
        {
            // Both ease-outs start here, and Bye reports completion once their tweens have
            // finished.
            easeOutDeckUI();
            easeOutOpponentUI();
            return true;
        }

        //----------------------------------------
        public override bool Bye()
        {
            //呼ぼれたらreturn trueが戻り値
            return !isTweening();
        }

        //----------------------------------------
        public override void easeOutUI()
        {
            easeOutDeckUI();
            easeOutOpponentUI();
        }

        //----------------------------------------
        protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
        {
            int code = result.EndCode;

            // Only stamina recovery results are handled; other sub-scene endings are ignored.
            if (endScene is RecoveryStamina)
            {
                switch ((RecoveryStamina.Result)code)
                {
                    case RecoveryStamina.Result.none_e:
                        startSelection();
                        break;

                    case RecoveryStamina.Result.need_paidpoint_e:
                        // Not enough paid points: after the dialog the status bar is refreshed and
                        // the scene exits with the buy code.
                        sceneDialogBox(
                            "errShortageMino",
                            (dlg, key, buttonIdx) =>
                            {
                                ModeQuestMenu.userStatus.Status = UserData.info;
                                toExit(END_CODE_TO_BUY_MINO);        //買ってね
                            },
                            null,
                            string.Empty);
                        break;

                    case RecoveryStamina.Result.recovery_by_item_e:
                    case RecoveryStamina.Result.recovery_e:
                        // After recovery, toExit runs checkStartPvPBattle again, so stamina and
                        // the deck change are checked a second time.
                        toExit(END_CODE_START);
                        break;
                    
                    case RecoveryStamina.Result.error_e:
                        //通信エラー
                        sceneDialogBox(
                            "networkNotReachability",
                            (dlg, key, buttonIdx) =>
                            {
                                ModeQuestMenu.userStatus.Status = UserData.info;
                                startSelection();
                            },
                            null,
                            string.Empty);
                        break;

                    case RecoveryStamina.Result.timeover_e:
                        startSelection();
                        break;
                }
            }
        }

        //---- override function
        protected override bool titleButtonLeft()
        {
            // Always returns true: from monster detail it closes the display and eases the deck
            // back in, from opponent detail it slides that view out and restarts deck selection,
            // and from any other phase it exits with the back code.
            bool ret = false;

            switch (phase)
            {
                case Phase.dispMonsterDetail_e:
                    if (null != dispMonsterScene)
                    {
                        dispMonsterScene.Exit();
                    }
                    dispMonsterScene = null;
                    toDeckSelection();
                    ret = true;
                    break;

                case Phase.dispOpponentDetail_e:
                    easeOutOpponentUI();
                    phase = Phase.startDeckSelection_e;
                    ret = true;
                    break;

                case Phase.startOpponentDetail_e:
                default:
                    toExit(END_CODE_BACK);
                    ret = true;
                    break;
            }
            return ret;
        }

        protected override bool titleButtonRight()
        {
            bool ret = false;
            
            //デッキ選択状態以外でスタートボタン押されたら無視！
            if (phase == Phase.deckSelection_e)
            {
                toExit(END_CODE_START);
                ret = true;
            }
            return ret;
        }

        //========================================
        // Create Scene

        //----------------------------------------
        // 必要な構成部品生成
        private void createHomeUI()
        {
            //一番上の要素のロード
            prefabRoot = loadPvPUI("PvPDeckCheck");
            // If the prefab fails to load, the deck UI, buttons and flick input are never created.
            if (null == prefabRoot)
            {
                return;
            }

            Transform root = prefabRoot.transform;
            prefabFirstPos = root.localPosition;
	        initDeckUI(root);
            initButton(root);
            initMenuInput(root);

            setMultiAspect();
        }

        private void createOpponentInfoUI()
        {
            if (opponentInfo == null)
            {
                return;
            }

            // Builds the opponent's profile from its first deck monster, name, avatar and level.
            FriendData.Info friendInfo = createFriendDataInfo(
                    opponentInfo.deckInfo.deck1,
                    opponentInfo.nickname,
                    opponentInfo.avatarId,
                    opponentInfo.level);

            friendDetail = createFriendInformation(friendInfo);

            if (null != friendDetail)
            {
                // Starts off-screen at OPPONENT_DETAIL_FROM_POS; easeInOpponentUI tweens it from
                // there to PvP.OPPONENT_DETAIL_POS.
                friendDetail.transform.localPosition = OPPONENT_DETAIL_FROM_POS;
            }
        }

        //----------------------------------------
        private void initDeckUI(Transform root)
        {
            GameObject go;
            Transform tr;
            Vector3 offset = new Vector3(0.0f, 0.0f, 0.0f);

            if (null != ModeQuestMenu.commonView)
            {
                // The VS image is added only when the game area has room: height 700 leaves 86 (at
                // least 64), so the offset becomes 32; height 660 leaves 46, so there is no VS and
                // no offset.
                if (ModeQuestMenu.commonView.GameAreaBounds.size.y - 614f >= 64f)
                {
                    offset.y = 32f;
                    go = loadPvPUI("VS");
                    if (null != go)
                    {
                        sceneSetUIParent(root, go.transform);
                    }
                }
            }

            // Playerの構成要素
            tr = root.Find(NODE_NAME_DECK_MYSELF);

            if (null != tr)
            {
                go = tr.gameObject;
                deckMySelf = go.AddComponent<PvPDeckCheck>();
                // Player info comes from UserData and the ranking point; the final flag is false
                // here and true for the opponent.
                deckMySelf.SetUserInfo(UserData.NickName, UserData.AvatarId, PvP.GetRankingPoint(), false);

                // ボタンにする
                createButtonMessage<ImageButton>(go);
		        // Both deck nodes share onDeckIconClicked, which tells them apart by the frame
		        // component on the clicked object.
		        setEventHandler(go, UIMessage.Event.OnClick, onDeckIconClicked);

                Vector3 _pos = tr.localPosition;
                // The player's deck moves down by the offset and the opponent's moves up by it,
                // pulling the two apart around the VS image.
                tr.localPosition = _pos - offset;
            }

            tr = root.Find(NODE_NAME_DECK_OPPONENT);

            if (null != tr && opponentInfo != null)
            {
                go = tr.gameObject;
                deckOpponent = go.AddComponent<PvPDeckCheck>();
                deckOpponent.SetUserInfo(
                    opponentInfo.nickname,
                    (uint)opponentInfo.avatarId,
                    opponentInfo.rankingPoint,
                    true);

                // ボタンにする
                createButtonMessage<ImageButton>(go);
		        setEventHandler(go, UIMessage.Event.OnClick, onDeckIconClicked);

                Vector3 _pos = tr.localPosition;
                tr.localPosition = _pos + offset;
            }
        }
        //----------------------------------------
        private void initButton(Transform root)
        {
            // Zero-based index of the deck shown at start.
            uint cd = getCurrentDeckIdx();

            // NumberButtonGroupインスタンス
            Transform tr = root.Find(NODE_NAME_BUTTON_ROOT);
            buttonGroup = tr.GetComponent<DeckToggleButtonGroup>();
            if (null != buttonGroup)
            {
                buttonGroup.ClickHandler = onClickNumberBtn;
                // Highlights the button for the current deck before the group is bound and
                // initialised.
                buttonGroup.ChangeCurrent(DeckToggleButtonGroup.NumBtnName[cd]);
                buttonGroup.BindMessage(tr.gameObject);
                buttonGroup.InitializeMoveHandler();
                buttonGroup.InitializeUI((int)cd);

                ToggleButtonWithAttribute button;
                for(int i=0; i < DeckToggleButtonGroup.NumBtnName.Length; i++)
                {
                    button = buttonGroup.GetToggleButton(DeckToggleButtonGroup.NumBtnName[i]) as ToggleButtonWithAttribute;
                    if (null == button)
                    {
                        continue;
                    }

                    // Each button shows the attributes of the first four monsters of the deck at
                    // the same position; a slot with no monster keeps its current look.
                    for (int j = 0; j < 4; ++j)
                    {
                        UserMonsterData.Info monsterInfo = UserMonsterData.GetMonster(userDeckInfo[i][j]);
                        if (null != monsterInfo)
                        {
                            button.SetAttribute(j, monsterInfo.mstData.attribute);
                        }
                    }
                }
            }
        }

        //----------------------------------------
        private void easeInDeckUI()
        {
            if (null == prefabRoot)
            {
                return;
            }

            //処理開始宣言
            isDeckTween = true;

            //いったん画面外に待避
            prefabRoot.transform.localPosition = new Vector3(0.0f, -960.0f, 0.0f);

            //移動させたい座標値と移動方法を指定する
            sceneTweenPosition(prefabRoot, prefabFirstPos, UITweener.Method.EaseIn,
                
                //終了時に呼び出されるdelegate
                delegate(UITweener tweener)
                {
                    //処理終了宣言
                    isDeckTween = false;
                });
        }

        //----------------------------------------
        private void easeOutDeckUI()
        {
            if (null == prefabRoot)
            {
                return;
            }

            isDeckTween = true;

            sceneTweenPosition(prefabRoot, new Vector3(0.0f, -960.0f, 0.0f), UITweener.Method.EaseOut,
                delegate(UITweener tweener)
                {
                    isDeckTween = false;
                });
        }

        //----------------------------------------
        private void easeInOpponentUI()
        {
            isFriendTween = true;

            // The fourth argument chooses direction: true moves the detail in to
            // OPPONENT_DETAIL_POS, false moves it back out to the start position.
            setTweenController(friendDetail, OPPONENT_DETAIL_FROM_POS, PvP.OPPONENT_DETAIL_POS, true,
                delegate(UITweener tweener)
                {
                    isFriendTween = false;
                });
        }

        //----------------------------------------
        private void easeOutOpponentUI()
        {
            isFriendTween = true;
            setTweenController(friendDetail, OPPONENT_DETAIL_FROM_POS, PvP.OPPONENT_DETAIL_POS, false,
                delegate(UITweener tweener)
                {
                    isFriendTween = false;
                });
        }

        //----------------------------------------
        // トゥイーン実行中判定
        private bool isTweening()
        {
            return isDeckTween || isFriendTween;
        }

        //----------------------------------------
        // メニューハードウェア全体の有効状態を決める
        private void uiEnabled(bool sw)
        {
            // Toggles the number buttons and flick input together, then the touch guard for the
            // whole menu.
            buttonGroup.isButtonEnabled = sw;
            menuInput.enabled = sw;
            
            if (null != buttonGroup)
            {
                buttonGroup.setButtonEnabled(sw);
            }

            //TouchGuardでメニュー全体の入力を切る
            allUIEnabled(sw);
        }

        //----------------------------------------
        // パラメータ処理メソッド

        //----------------------------------------
        // 現在表示中のデッキ番号取得
        private uint getCurrentDeckIdx()
        {
            // Clamps to 1..DeckMaxNum and subtracts 1: with DeckMaxNum 5, number 7 gives 4 and 0
            // gives 0.
            int deckIdx = Mathf.Clamp((int)currentDeckNo, 1, UserData.DeckMaxNum);
            return (uint)(deckIdx - 1);
        }

        //----------------------------------------
        // 現在表示中のデッキ番号を所持数以内の値に丸める
        private void setCurrentDeckIdx(uint idx)
        {
            // Takes a one-based deck number despite its name; for example 0 becomes 1.
            currentDeckNo = (uint)Mathf.Clamp((float)idx, 1.0f, (float)UserData.DeckMaxNum);
        }

        //----------------------------------------
        // ユーザーデッキ情報
        private void setUserDeckInfo()
        {
            uint currentIdx;
            ulong[] monsters;
            uint size;
            uint i;

            if (null == deckMySelf)
            {
                return;
            }

            currentIdx = getCurrentDeckIdx();
            monsters = userDeckInfo[currentIdx];
            // Caps the slots at four, so a longer deck array shows only its first four monsters.
            size = (uint)(monsters.Length <= 4 ? monsters.Length : 4);

            // The team name uses the one-based deck number.
            deckMySelf.SetTeamName(getTeamName(currentIdx + 1));

            for (i = 0; i < size; ++i)
            {
                deckMySelf.SetDeck((int)i, UserMonsterData.GetMonster(monsters[i]));
            }
        }

        //----------------------------------------
        // 対戦相手デッキ情報
        private void setOpponentDeckInfo()
        {
            if (null == deckOpponent || opponentInfo == null)
            {
                return;
            }

            // The opponent's four slots are filled from deck1 to deck4 in order.
            deckOpponent.SetDeck(0, opponentInfo.deckInfo.deck1);
            deckOpponent.SetDeck(1, opponentInfo.deckInfo.deck2);
            deckOpponent.SetDeck(2, opponentInfo.deckInfo.deck3);
            deckOpponent.SetDeck(3, opponentInfo.deckInfo.deck4);
        }

        //----------------------------------------
        // 表示中のデッキ変更
        private void changeDeck(uint deckNo)
        {
            // Takes a one-based number; clamps it, moves the button highlight and redraws the
            // player's deck.
            setCurrentDeckIdx(deckNo);
            buttonGroup.ChangeCurrent(DeckToggleButtonGroup.NumBtnName[getCurrentDeckIdx()]);
            setUserDeckInfo();
        }

        //----------------------------------------
        // イベントハンドラ

        //----------------------------------------
        private bool onDeckIconClicked(UIMessage instance, object obj)
        {
            GameObject icon = (instance as Component).gameObject;
            MonsterFrame mstFrame = icon.GetComponent<MonsterFrame>();
            AvatarFrame avtFrame = icon.GetComponent<AvatarFrame>();
            bool ret = false;

            if (null == mstFrame && null == avtFrame)
            {
                // どちらでもない
                return false;
            }

            // A monster frame with data opens monster detail, and an avatar frame opens opponent
            // detail. Either way the deck eases out first, and the update loop waits for that
            // tween before calling toMonsterDetail or toOpponentDetail.
            if (null != mstFrame && null != mstFrame.Info)
            {
                phase = Phase.startMonsterDetail_e;
                dispMonsterInfo = mstFrame.Info;
                ret = true;
                easeOutDeckUI();
            }
            else if (null != avtFrame)
            {
                phase = Phase.startOpponentDetail_e;
                ret = true;
                easeOutDeckUI();
            }

            // The sound plays even when the clicked frame had nothing to show.
            SoundManager.PlaySE(SoundManager.SEID.ok_e);

            return ret;
        }

        //----------------------------------------
        private void changeBtnAttr(int btnIdx, int iconIdx, uint attr)
        {
            if (btnIdx < 0 || btnIdx >= DeckToggleButtonGroup.NumBtnName.Length)
            {
                return;
            }
        }

        //----------------------------------------
        // ナンバリングボタンが押されたとき
        private bool onClickNumberBtn(string name)
        {
            // Maps the button name to its position; an unknown name returns false with no change.
            int idx = Array.FindIndex(
                DeckToggleButtonGroup.NumBtnName,
                n => n == name);

            if (idx < 0)
            {
                return false;
            }

            uiEnabled(true);

            SoundManager.PlaySE(SoundManager.SEID.ok_e);

            // Position plus 1 because changeDeck expects a one-based number; the handler returns
            // false in both paths.
            changeDeck((uint)(idx + 1));
            buttonGroup.ResetMoveValue();

            return false;
        }

        //----------------------------------------
        private void initMenuInput(Transform root)
        {
            menuInput = root.gameObject.AddComponent<MenuInput>();
            menuInput.OnFlicked = onFlickInput;
            // Flicks are only picked up inside inputRect.
            menuInput.InputRect = inputRect;
        }

        //----------------------------------------
        /// <summary>
        /// デッキ編成画面のフリック入力ハンドラ
        /// </summary>
        /// <param name="dir">フリック方向 Left_e or RIght_e</param>
        private void onFlickInput(MenuInput.Direction dir)
        {
            // Wraps around: with DeckMaxNum 5, left from index 0 gives -1 and then 4, and right
            // from 4 gives 5 and then 0. Any other direction reapplies the same deck.
            int wk = (int)getCurrentDeckIdx();

            if (dir == MenuInput.Direction.Left_e)
            {
                wk--;
            }
            else if (MenuInput.Direction.Right_e == dir)
            {
                wk++;
            }

            if (0 > wk)
            {
                wk = UserData.DeckMaxNum - 1;
            }
            else if (wk >= UserData.DeckMaxNum)
            {
                wk = 0;
            }

            changeDeck((uint)(wk + 1));
        }

        // -----------------------------------------
        private string getTeamName(uint no)
        {
            Localization lcl = Localization.instance;
            // Appends the number to the localized "Team" text, for example the prefix followed by
            // "3".
            return lcl.Get("Team") + no;
        }

        //----------------------------------------
        private void toDeckSelection()
        {
            ModeQuestMenu.titleBar.SetButtonVisible(true, true);
            easeInDeckUI();
            // waitEaseIn_e enables input only after the ease-in tween has finished.
            phase = Phase.waitEaseIn_e;
        }

        //----------------------------------------
        private bool toOpponentDetail()
        {
            // The second flag is false here, unlike toDeckSelection, and input stays enabled so
            // the back button works in the detail view.
            ModeQuestMenu.titleBar.SetButtonVisible(true, false);
            easeOutDeckUI();
            easeInOpponentUI();
            uiEnabled(true);
            phase = Phase.dispOpponentDetail_e;
            return true;
        }

        //----------------------------------------
        private void toMonsterDetail()
        {
            // Clears any pending flick so it is not acted on while the monster display is open.
            menuInput.ClearInput();

            ModeQuestMenu.titleBar.SetButtonVisible(true, false);

            dispMonsterScene = entrySubScene<MonsterDisplay>(
	            new MonsterDisplay.Param(
	                dispMonsterInfo,
	                true,
	                0,
		            null,
	                0,
	                true,
                    0,
                    false));

            phase = Phase.dispMonsterDetail_e;
        }

        //----------------------------------------
        // 退場
        private void toExit(int endCode)
        {
            // For start, the scene enters startCheck_e before the checks. If a check stops the
            // exit, the phase stays there until a dialog, RecoveryStamina or the SetDeck reply
            // calls startSelection or toExit again.
            if (endCode == END_CODE_START)
            {
                /* 対戦相手を取得済み && デッキの変更があったらデッキセットAPIを投げる */
                phase = Phase.startCheck_e;

                if (false == checkStartPvPBattle())
                {
                    /* 処理中断 */
                    return;
                }
            }

            // Starts the ease-out and records the code; exit_e runs once the tweens end, because
            // updates pause until then.
            easeOutUI();
            returnCode = endCode;
            phase = Phase.exit_e;
        }

        /// <summary>
        /// Returns to selection without an ease-in, since the deck UI is still on screen.
        /// </summary>
        private void startSelection()
        {
            uiEnabled(true);
            phase = Phase.deckSelection_e;
        }

        protected override void setMultiAspect()
        {
            if (null != buttonGroup)
            {
                SceneBase._screen.setMultiAspectBottom(buttonGroup.gameObject);
            }
        }

        private bool checkStartPvPBattle()
        {
            // Not enough stamina: if need exceeds max(MaxStamina, NowStamina), recovery cannot
            // help. For example, need 30 with now 20 and max 50 gives the cancel/OK message, while
            // need 60 with max 50 gives the close message.
            if (arenaInfo.needStamina > UserData.NowStamina)
            {
                /* スタミナが足りません */
                string msg;

                if (arenaInfo.needStamina > Mathf.Max(UserData.MaxStamina, (float)UserData.NowStamina))
                {
                    msg = "errPvPNotStartCauseNoStaminaClose";
                }
                else
                {
                    msg = "errPvPNotStartCauseNoStaminaCancelOK";
                }

                sceneDialogBox(
                    msg,
                    needStaminaDelegate);
                return false;
            }

            // A changed deck is saved first; the success callback runs toExit(END_CODE_START)
            // again after UserData.SetCurrentDeck.
            if (currentDeckNo != UserData.DeckNo)
            {
                /* デッキ変えてたら先にデッキ変更のAPIだ */
                sendSetDeckApi(currentDeckNo);
                return false;
            }

            return true;
        }

        private void needStaminaDelegate(DialogBoxBase instance, string key, int idx)
        {
            // Button index 1 opens stamina recovery, and any other button returns to deck
            // selection.
            if (idx == 1)
            {
                entrySubScene<RecoveryStamina>();
            }
            else
            {
                startSelection();
            }
        }

        //----------------------------------------
        // デッキ変更API

        private void sendSetDeckApi(uint deckNo)
        {
            int maxDeck = UserData.DeckMaxNum;

            if (deckNo < 1 || (maxDeck == 1 && deckNo > maxDeck))
            {
                deckNo = 1;
            }

            // The index passed is zero-based, and the resulting total power is sent with the deck
            // number.
            TeamTotalPower.UpdateTotalPower((int)deckNo - 1);

            packet.InitPacket();
            packet.Delegate = setDeckAPIResultDelegate;

            packet.SetParam("deck_no", deckNo);
            //パラメータ追加
            packet.SetParam("total_power", TeamTotalPower.GetCurrentTotalPower());
            
            packet.post("SetDeck");

            sceneEnterServerAccess();
            // Input stays off during the request; startSelection turns it back on after an error
            // dialog.
            uiEnabled(false);
        }

        private void setDeckAPIResultDelegate(PacketBase.Result resultCode, string result_data)
        {
            sceneExitServerAccess();

            switch (resultCode)
            {
                case PacketBase.Result.success_e:
                    UserData.SetCurrentDeck(currentDeckNo);
                    toExit(END_CODE_START);
                    break;

                // The server rejected the deck as not found or out of range, so a dialog is shown
                // and selection resumes.
                case PacketBase.Result.not_found_e:
                case PacketBase.Result.out_of_range_e:
                    sceneDialogBox(
                        "errConsistencyFailure",
                        delegate(DialogBoxBase dlg, string key, int buttonIdx)
                        {
                            startSelection();
                        },
                        string.Empty,
                        string.Empty);
                    break;

                default:
                    // Any other result is handed with the packet to NetworkErrorHandler.
                    entrySubScene<NetworkErrorHandler>(packet);
                    break;
            }
        }
    }
}
