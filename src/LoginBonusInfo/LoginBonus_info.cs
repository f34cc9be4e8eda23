/*
 * Defines the login bonus reward type codes and the serializable classes that the server's login
 * bonus response is JSON-decoded into. Bonus_info is the root object: it holds the login counters,
 * the current and next bonuses grouped by type, and the stamp prize list.
 */
namespace LoginBonusInfo
{
    /**	報酬種別	*/
    public static class BonusType
    {
        public const int EXPAND = 1;
        public const int MONSTER = 2;
        public const int GOLD = 3;
        public const int PAID_PT = 4;
        public const int FREE_PT = 5;
        public const int GACHA_MEDAL = 6;
        public const int TICKET = 7;

        /// <summary>
        /// The array is indexed directly by type code, so slot 0 is unused and the array needs
        /// TICKET + 1 entries in code order.
        /// </summary>
        private static readonly string[] _txtKey = new string[]
        {
            string.Empty,
            "BonusAsWarehouse",
            string.Empty,
            "BonusAsGold",
            "BonusAsCrystal",
            "BonusAsFriendPoint",
            "BonusAsGachaMedal",
            "BonusAsTicket"
        };

        /** 報酬種別からテキストキーを取得 */
        public static string GetTxtLibKey(int bonusType)
        {
            // A code outside 1..7 returns null instead of indexing past the array.
            if (bonusType <= 0 || TICKET < bonusType) {
                return null;
            }
            return _txtKey[bonusType];
        }
    }

    [System.Serializable]
    public class Monster
    {
        public int monsterId;
        public ulong id;
        public string uid = string.Empty;
    }

    [System.Serializable]
    public class Medal
    {
        public int ticketId;
        public string nameId = string.Empty;
    }

    [System.Serializable]
    public class BonusData
    {
        public int type;
        public int count;
        public Monster[] monster;
        public Medal ticket;
    }

    [System.Serializable]
    public class Bonus
    {
        /// <summary>
        /// The login bonus screen uses this value as an index: 1 for the total login bonus and 2
        /// for the continuous login bonus.
        /// </summary>
        public int type;
        public BonusData[] list;
        public int afterDays;
    }

    [System.Serializable]
    public class Bonus_info
    {
        public int totalLoginCount;
        public int continueLoginCount;
        /// <summary>
        /// This many leading stamp prizes are marked as already acquired on the sheet.
        /// </summary>
        public int loginStampCount;
        public int loginStampGetCount;
        public Bonus[] bonus;
        public BonusData[] loginStampPrizeList;
        public Bonus[] nextBonus;
    }

    [System.Serializable]
    public class FriendshipPoint
    {
        public int friendHelperCount;
        public int freeHelperCount;
        public int freePoint;
    }
}
