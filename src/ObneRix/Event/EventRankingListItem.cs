/*
 * Binds one RankingUser record to a row of the event ranking list: name, rank text, score, avatar,
 * leader monster and team total power. postAwakeItem must run first, because it looks up the
 * labels and sprites by fixed child paths and hides the plate and both status icons.
 * updateItemContents then fills them in. The static GameuserId value is shared by every row and
 * marks the current player's row with a "you" plate and icon. The Rank setter, called last,
 * recolors the plate and shows a medal icon for ranks 1 to 3.
 */
namespace ObneRix.Event
{
    /// <summary>
    /// イベントランキングリスト アイテム
    /// </summary>
    public class EventRankingListItem : EventListItemBase
    {
        /// <summary>
        /// Slots in statusSpr: up_e holds the "you" icon, down_e holds the rank medal, and max_e is
        /// the slot count.
        /// </summary>
        private enum StatusPos
        {
            up_e = 0,
            down_e,
            max_e,
        }

        private UILabel totalPowerLabel;
        private UILabel rankingLabel;
        private UILabel scoreLabel;
        private UILabel scoreLabelString;
        private UISprite plateSpr;
        private UISprite[] statusSpr = new UISprite[(int)StatusPos.max_e];
        private RankingUser userInfo;
        /// <summary>
        /// Static, so one value serves every row. It must be set through GameuserId before rows
        /// update for the own-row highlight to be chosen.
        /// </summary>
        private static string my_gameuserId;

        protected override bool AvatarFrameDefaultEnabled
        {
            get { return false; }
        }

        protected override void postAwakeItem()
        {
            UILabel totalTitle = findComponent<UILabel>("totalpower/string_total");
            if (null != totalTitle)
            {
                totalTitle.text = Localization.instance.Get("TotalPower");
            }

            // ラベル初期化
            totalPowerLabel = findComponent<UILabel>("totalpower/totalpower");
            rankingLabel    = findComponent<UILabel>("rank");
            scoreLabel      = findComponent<UILabel>("score");
            scoreLabelString = findComponent<UILabel>("string_score");
            plateSpr        = findComponent<UISprite>("rank_base");
            // The plate stays hidden until updateItemContents finds the player's own row or a
            // top-three rank.
            plateSpr.enabled = false;

            for (int i = 0; i < (int)StatusPos.max_e; i++)
            {
                // For i = 0 and 1 this finds the children icon_status1 and icon_status2.
                UISprite tempSpr = findComponent<UISprite>(string.Format("icon_status{0}", i + 1));
                tempSpr.enabled = false;
                statusSpr[i] = tempSpr;
            }
            // Slot 0 always shows the "you" icon. Slot 1's sprite is chosen later by Rank.
            statusSpr[0].spriteName = "icon_you";

            // アイテム全体のメッセージ登録
            createButtonMessage<ImageButton>(gameObject, null, itemLongPressDelegate);
        }

        protected override void updateItemContents()
        {
            // With no record, the row keeps whatever it showed before.
            userInfo = getInfo<RankingUser>();
            if (userInfo == null)
            {
                return;
            }

            // Prepares the leader monster data before it is handed to monsterFrame below.
            UserMonsterData.InitMonsterInfo(userInfo.leader);

            // ユーザー名
            if (nameLabel != null)
            {
                nameLabel.text = userInfo.nickname;
            }

            // 順位
            if (rankingLabel != null)
            {
                // ランキング外
                if (userInfo.rank < 0)
                {
                    // A negative rank means the user is outside the ranking. The localized
                    // template gets 10 as its argument, and the label is then fitted to a width of
                    // 246.
                    rankingLabel.text = string.Format(
                        TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "outOfRange"),
                        10);
                    Utility.AdjustTextWidth(rankingLabel, 246.0f);
                }
                else
                {
                    string rankUnit = Localization.instance.Get("UnitOfRank");
                    // The rank number, a width limit of 246 and the localized rank unit all go to
                    // the shared number formatter.
                    Utility.SetLabelCommaSeparatedNumString<int>(rankingLabel, userInfo.rank, 246, rankUnit);
                }
            }

            // スコア
            if (scoreLabel != null)
            {
                Utility.SetLabelCommaSeparatedNumString<int>(scoreLabel, userInfo.point, 246);
                scoreLabelString.enabled = true;
            }

            // アバターフレーム
            if (avatarFrame != null)
            {
                avatarFrame.AvatarId = (uint)userInfo.avatarId;
            }

            // モンスターフレーム
            if (monsterFrame != null)
            {
                monsterFrame.Info = userInfo.leader;
            }

            // This runs before Rank is set. For the player's own row in first to third place, Rank
            // later replaces "color_you" with the medal color, while the "you" icon stays visible.
            if (userInfo.gameuserId == my_gameuserId)
            {
                plateSpr.spriteName = "color_you";
                plateSpr.enabled = true;
                statusSpr[(int)StatusPos.up_e].enabled = true;
            }
            else
            {
                plateSpr.enabled = false;
                statusSpr[(int)StatusPos.up_e].enabled = false;
            }

            // For example, an own row with rank 2 ends with plate "color_2nd", the "you" icon and
            // the "icon_2nd" medal all shown.
            Rank = userInfo.rank;

            // チームトータルパワー
            TeamTotalPower.SetLabelTotalPower(totalPowerLabel, userInfo.totalPower);
        }

        public static string GameuserId
        {
            set { my_gameuserId = value; }
        }

        public RankingUser Info
        {
            get { return getInfo<RankingUser>(); }
            set { setInfo<RankingUser>(value); }
        }

        public override UIWidget VisibleWidget
        {
            get { return baseSpr; }
        }

        public int Rank
        {
            // The setter is write-only and does nothing until postAwakeItem has found plateSpr.
            set
            {
                if (plateSpr != null)
                {
                    UISprite sprRank = statusSpr[(int)StatusPos.down_e];
                    bool setRank = false;
                    switch(value)
                    {
                        case 1:
                            plateSpr.spriteName = "color_1st";
                            sprRank.spriteName = "icon_1st";
                            setRank = true;
                            break;
                        case 2:
                            plateSpr.spriteName = "color_2nd";
                            sprRank.spriteName = "icon_2nd";
                            setRank = true;
                            break;
                        case 3:
                            plateSpr.spriteName = "color_3rd";
                            sprRank.spriteName = "icon_3rd";
                            setRank = true;
                            break;
                        // For rank 0, negative ranks and ranks above 3, only the medal is hidden.
                        // The plate keeps the state chosen by the own-row check.
                        default:
                            sprRank.enabled = false;
                            break;
                    }

                    if (setRank == true)
                    {
                        plateSpr.enabled = true;
                        sprRank.enabled = true;
                    }
                }
            }
        }
    }
}
