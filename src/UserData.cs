/*
 * Keeps the signed-in player's profile as one shared Info held in a SecureMove, filled by InitData
 * from the server's JSON, and exposes it through static accessors and deck helpers. Deck slots
 * live in two places: eight flat fields for the deck in use and deckList for saved decks, which
 * GetDeck reads by zero-based index while SetCurrentDeck(uint) and GetMonsterId take one-based
 * numbers. Stamina is stored as a count plus a timestamp, and NowStamina adds the points regained
 * since that timestamp on every read without storing them. InitData must run before the deck
 * members, because a fresh Info has no deckList.
 */
using System;
using System.Runtime.Serialization;
using System.Linq;
using UnityEngine;
using LitJson;
using ObneRix.DataStream;
using ObneRix.DataStream.ServerData;

/// <summary>ユーザーデータ.</summary>
public static class UserData
{
    public static readonly string apiName = "GetUserData"; //!< ユーザーデータのリクエスト名.
    public static readonly string apiDeck = "ChangeDeck"; //!< デッキ情報のリクエスト名.

    /// <summary>
    /// These raid and gacha values are static fields apart from the secured Info, so InitData never
    /// resets them and they do not pass through SecureMove.
    /// </summary>
    public static uint _raidBossHp = 0; //!< レイドボスのHP.
    public static ulong _raidBossId = 0; //!< レイドボスのID.
    public static string _gachaNewsId = string.Empty; //!< ガチャのお知らせID.

    /// <summary>拡張ユーザーデータ情報.</summary>
    [Serializable()]
    public class Info : UserDataBase, ICloneable
    {
        /// <summary>
        /// Per-level growth used by calcStatus, and only when the matching base value is zero.
        /// </summary>
        private const uint atkUpConst = 5; //!< LvのUpごとの攻撃力上昇値.
        private const uint defUpConst = 5; //!< LvのUpごとの防御力上昇値.
        private const uint hpUpConst = 5; //!< LvのUpごとのHP上昇値.

        public DeckInfo[] deckList; //!< デッキ情報.

        public string gameuserId; //!< ゲームユーザーID.
        public string nickname; //!< ニックネーム.
        public string viewUserUid; //!< viewUserUID.
        public uint avatarId; //!< アバター.
        public int battleId; //!< バトル中かどうか、今実施しているバトルの戦闘ID.
        public uint level; //!< プレイヤのLEVEL.
        public uint exp; //!< 経験値(テクニカルポイント).
        public uint money; //!< バトルコイン.

        public uint nowStamina; //!< 現在のスタミナ値.
        public uint maxStamina; //!< 最大スタミナ値.

        public ObneRix.DateTime lastUpdateStaminaDate; //!< 最後にゲーム内で回復状態をチェックした日時.
        public ObneRix.DateTime lastCheckPaidInfoDate; //!< 最後に有償ポイントのデータを鯖に問い合わせた日時.

        public uint freePoint; //!< プロジェクトポイント（無償）.
        public uint paidPoint; //!< プロジェクトポイント（有償）.
        /// <summary>
        /// Seconds per stamina point; it must stay above zero because calcRecoveryStamina divides
        /// by it.
        /// </summary>
        public int healSecPerStamina = 300; //!< １回復させるのにかかる時間（秒）.

        public uint numFriend; //!< 現在の登録済フレンド人数.
        public uint maxFriend; //!< 超えられないフレンド人数の最大.
        public uint maxMonster; //!< テレコインの所持数上限.

        /// <summary>
        /// A nonzero base replaces the level formula entirely in the matching get method; zero
        /// means the formula is used.
        /// </summary>
        public uint atkBase; //!< 合成が入ったりしてLvupしなないけど、基礎攻撃力は上がるみたいな場合.
        public uint defBase; //!< 合成が入ったりしてLvupしなないけど、基礎防御力は上がるみたいな場合.
        public uint hpBase; //!< 合成が入ったりしてLvupしなないけど、基礎HPは上がるみたいな場合.

        public int deckCost; //!< デッキコスト合計.
        public int totalPower; //!< チーム力の合計値.

        /// <summary>
        /// Slots of the deck currently in use; SetCurrentDeck writes them and GetDeck(-1) reads
        /// them, separately from the saved copies in deckList.
        /// </summary>
        public ulong deck1; //!< デッキ1番目の子分.
        public ulong deck2; //!< デッキ2番目の子分.
        public ulong deck3; //!< デッキ3番目の子分.
        public ulong deck4; //!< デッキ4番目の子分.
        public ulong deck5; //!< デッキ５番目の子分.
        public ulong deck6; //!< デッキ6番目の子分.
        public ulong deck7; //!< デッキ7番目の子分.
        public ulong deck8; //!< デッキ8番目の子分.

        /// <summary>
        /// One-based number of the saved deck in use, as written by SetCurrentDeck(uint) and read
        /// by GetMonsterId when it gets a negative deck number.
        /// </summary>
        public uint deckNo; //!< 今どのデッキを使ってるか?

        public ObneRix.DateTime nowDate; //!< サーバ側の時間.

        public string initClientVersion; //!< ユーザー作成時のアプリバージョン.

        public Info()
        {
        }

        public Info(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The getter caps at 999999, but the setter stores the raw value, so after writing
        /// 1,200,000 the getter reads 999999 while paidPoint still holds 1,200,000.
        /// </summary>
        public uint ClippedPaidPoint //!< 有償ポイントの値を999,999で切ったもの.
        {
            get { return (uint)((paidPoint > 999999) ? 999999 : paidPoint); }
            set { paidPoint = value; }
        }

        /// <summary>
        /// With atkBase 0 and level 10 this gives 50 + (10 - 1) * 5 = 95; with atkBase 120 it gives
        /// 120 at any level.
        /// </summary>
        public uint getAttackPoint() //!< 攻撃力の合計を導き出せるメソッド.
        {
            return atkBase > 0 ? atkBase : calcStatus (50, atkUpConst);
        }

        public uint getDefensePoint() //!< 防御力の合計を導き出せるメソッド.
        {
            return defBase > 0 ? defBase : calcStatus (50, defUpConst);
        }

        public uint getHitPoint() //!< HPの合計を導き出せるメソッド.
        {
            return hpBase > 0 ? hpBase : calcStatus (50, hpUpConst);
        }

        //! スタミナ回復チェックメソッド.
        /**スタミナを回復させられるかどうかを判定し、結果をboolで返却する.
         * @param recovery 回復可能スタミナ値.
         * @param remainTime 次のスタミナ回復までにかかる時間.
         * @param remainOneTime 次の１人回復するまでにかかる時間.
         */
        public bool calcRecoveryStamina (out uint recovery, out TimeSpan remainTime, out TimeSpan remainOneTime)
        {
            // Returns true when there is no timestamp yet or the time to refill has already
            // passed, and false while stamina is still refilling; outputs start at zero so early
            // returns leave the remaining times empty.
            recovery = 0;
            remainTime = TimeSpan.Zero;
            remainOneTime = TimeSpan.Zero;

            // Without a timestamp nothing can be counted, so recovery stays 0 and the caller gets
            // the same true as when stamina is full.
            if (lastUpdateStaminaDate == null || string.IsNullOrEmpty (lastUpdateStaminaDate.date)) {
                return true;
            }

            // If nowStamina is at or above maxStamina nothing is missing, so the Min below caps
            // recovery at zero.
            uint CalcOfNeccessaryStamina = (this.nowStamina < this.maxStamina) ? this.maxStamina - this.nowStamina : 0;
            // The parsed timestamp is the base that elapsed time, full time and next-point time
            // are all measured from.
            var lastUpdatedDate = lastUpdateStaminaDate.Parse ();

            //max時間を算出.
            System.DateTime MaxOfNeccessToAdvance = lastUpdatedDate.AddSeconds (CalcOfNeccessaryStamina * healSecPerStamina);

            //現在の時間を取得.
            System.DateTime now = ObneRix.DateTime.AdjustUtcNow;

            //現在時刻 - 最終更新時刻.
            TimeSpan timeSpan = now - lastUpdatedDate;
            // Only whole seconds count. Example: max 100, stamina 90, 300 s per point, 700 s
            // elapsed gives 10 missing, recovery 700 / 300 = 2, full at base + 3000 s so
            // remainTime is 2300 s (00:38:20), next point at base + 900 s so remainOneTime is 200
            // s (00:03:20).
            int nowPassedSeconds = (int)timeSpan.TotalSeconds;

            int recoveryFutureStamina = nowPassedSeconds / healSecPerStamina;
            // A base time in the future makes elapsed seconds negative; the clamp keeps recovery
            // from going below zero.
            if (0 > recoveryFutureStamina) {
                recoveryFutureStamina = 0;
            }

            // Capping at the missing amount keeps NowStamina from pushing a below-max stamina past
            // maxStamina.
            recovery = (uint)Mathf.Min (recoveryFutureStamina, (int)CalcOfNeccessaryStamina);

            //スタミナ最大までの残り時間.
            timeSpan = MaxOfNeccessToAdvance - now;
            // Once the full time is reached, recovery already equals the missing amount and both
            // remaining times stay zero.
            if (timeSpan.TotalSeconds <= 0) {
                return true;
            }
            remainTime = convertToDateFormat (timeSpan);

            //1人回復までの予測時間を算出.
            if (recovery + 1 < CalcOfNeccessaryStamina) {
                // Reached only when at least two points are still to come; when the next point is
                // the last one, remainOneTime stays zero and remainTime already covers it.
                System.DateTime OneManDate = lastUpdatedDate.AddSeconds ((recovery + 1) * healSecPerStamina);
                timeSpan = OneManDate - now;
                if (timeSpan.TotalSeconds > 0) {
                    remainOneTime = convertToDateFormat (timeSpan);
                }
            }

            // false means stamina is still below full and remainTime has been set.
            return false;
        }

        private uint calcStatus (uint baseValue, uint constant) //!< ステータス計算メソッド.
        {
            // Level 1 gives exactly baseValue; each level above adds constant once.
            return baseValue + (level - 1) * constant;
        }

        private TimeSpan convertToDateFormat (TimeSpan span) //!< timeSpan型への変換メソッド.
        {
            int second, minute, hour;

            int day = span.Days;
            hour = span.Hours;
            minute = span.Minutes;
            second = span.Seconds;
            // Rebuilding the span through text keeps days, hours, minutes and seconds and drops
            // fractions of a second, e.g. 2300.7 s becomes 00:38:20; spans of a day or more use
            // the d.hh:mm:ss form.
            string timeSpanString = (day > 0) ? (string.Format ("{0}.{1:00}:{2:00}:{3:00}", day, hour, minute, second)) : (string.Format ("{0:00}:{1:00}:{2:00}", hour, minute, second));
            return TimeSpan.Parse (timeSpanString);
        }
        
        //! デッキ情報取得メソッド.
        /**
         * デッキ情報の取得を受け持つ.
         * @param deckId デッキ番号.
         * @return 取得したデッキ情報.
         */
        public ulong[] GetDeck(int deckId = -1)
        {
            // Always eight slots, matching deck1 to deck8 and MAX_DECK_MONSTER.
            ulong[] deck = new ulong[8];
            var num = UserData.DeckMaxNum;
            // The bound is the shared profile's deckList length via UserData.DeckMaxNum, so -1 or
            // any index past the saved decks returns the flat current-deck fields instead of
            // throwing.
            if (deckId < 0 || deckId >= num)
            {
                deck[0] = this.deck1;
                deck[1] = this.deck2;
                deck[2] = this.deck3;
                deck[3] = this.deck4;
                deck[4] = this.deck5;
                deck[5] = this.deck6;
                deck[6] = this.deck7;
                deck[7] = this.deck8;
            }
            else
            {
                // Here deckId is zero-based, so 0 is the first saved deck, unlike the one-based
                // deckNo.
                deck[0] = this.deckList[deckId].deck1;
                deck[1] = this.deckList[deckId].deck2;
                deck[2] = this.deckList[deckId].deck3;
                deck[3] = this.deckList[deckId].deck4;
                deck[4] = this.deckList[deckId].deck5;
                deck[5] = this.deckList[deckId].deck6;
                deck[6] = this.deckList[deckId].deck7;
                deck[7] = this.deckList[deckId].deck8;
            }
            return deck;
        }

        //! 値複製インタフェース実装.
        /**クラスのコピーを実現する.
         * @return コピーしたクラス.
         */
        public object Clone()
        {
            // Shallow copy: value fields are duplicated, but reference fields such as deckList
            // point to the same objects, so editing a saved deck through a copy changes the shared
            // profile too.
            return this.MemberwiseClone ();
        }

        //! viewUserUIDのフォーマット化メソッド.
        /**viewUserUIDの加工を行い、結果を返却する.
        　* @return 加工して結果.
        　*/
        public string getFormatViewUserUid()
        {
            string formatedUID = this.viewUserUid;
            if (12 <= formatedUID.Length) {
                // Inserting at 8 before 4 keeps the second position valid, since inserting at 4
                // first would shift the later characters; e.g. "ABCDEFGHIJKL" becomes
                // "ABCD-EFGH-IJKL". Strings shorter than 12 come back unchanged.
                formatedUID = formatedUID.Insert(8, "-");
                formatedUID = formatedUID.Insert(4, "-");
            }
            return formatedUID;
        }
    }

    //! 各デッキの詳細.
    [Serializable()]
    public class DeckInfo
    {
        /// <summary>
        /// One saved deck as held in deckList; deckNo comes with the server data and no helper in
        /// this class reads it.
        /// </summary>
        public uint deckNo; //!< デッキ番号.
        public ulong deck1; //!< デッキ1人目.
        public ulong deck2; //!< デッキ2人目.
        public ulong deck3; //!< デッキ3人目.
        public ulong deck4; //!< デッキ4人目.
        public ulong deck5; //!< デッキ5人目.
        public ulong deck6; //!< デッキ6人目.
        public ulong deck7; //!< デッキ7人目.
        public ulong deck8; //!< デッキ8人目.
    }

    public const string STAMINA_NOTIFICATION_KEY = "StaminaMax"; //!< ローカル通知キー.

    public const int MAX_MAIN_MONSTER = 4; //!< 編成時にアサインできるメイントレコーダーの最大数.
    public const int MAX_EQUIP_MONSTER = 4; //!< 編成時にアサインできるサブトルコーダーの最大数.
    /// <summary>
    /// Eight, which is why every deck array and the deck1 to deck8 fields have eight slots.
    /// </summary>
    public const int MAX_DECK_MONSTER = MAX_MAIN_MONSTER + MAX_EQUIP_MONSTER; //!< 編成時にアサインできるテルコの最大数.

    /// <summary>
    /// Every static accessor goes through Value; InitData replaces the whole Info, so references
    /// taken earlier from info or GetStatus keep pointing at the old object.
    /// </summary>
    private static SecureMove<UserData.Info> _sec_info; //!< ゲーム中のユーザー情報.

    static UserData()
    {
        // Starts with an empty Info so plain accessors can be read before InitData; deck members
        // still need InitData because deckList is unset.
        _sec_info = new SecureMove<UserData.Info> (new UserData.Info ());
        _sec_info.Value = new UserData.Info ();
    }

    /// <summary>
    /// The property and the public field _raidBossId are the same value, so a write through either
    /// is seen by both.
    /// </summary>
    public static ulong raidBossId //!< レイドボスのID.
    {
        get {
            return _raidBossId;
        }
        set {
            _raidBossId = value;
        }
    }

    public static Info info //!< ユーザー情報.
    {
        get { 
            // Returns the live object, not a copy; GetStatus gives a detached shallow copy.
            return _sec_info.Value;
        }
    }

    public static uint AvatarId //!< アバター画像ID.
    {
        get { return _sec_info.Value.avatarId; }
        set { _sec_info.Value.avatarId = value; }
    }

    public static string NickName //!< ニックネーム.
    {
        get { return _sec_info.Value.nickname; }
        set { _sec_info.Value.nickname = value; }
    }

    public static uint Money //!< ゲーム内マネー(バトルコイン).
    {
        get { return _sec_info.Value.money; }
        // Writes are capped at 99,999,999, e.g. 100,000,050 is stored as 99,999,999.
        set { _sec_info.Value.money = (value >= 99999999) ? 99999999 : value; }
    }

    public static uint FreePoint //!< プロジェクトポイント(無償).
    {
        get { return _sec_info.Value.freePoint; }
        set { _sec_info.Value.freePoint = value; }
    }

    public static uint ClippedPaidPoint //!< プロジェクトポイント(有償).
    {
        // Reads the capped figure but writes paidPoint uncapped, as Info.ClippedPaidPoint does.
        get { return _sec_info.Value.ClippedPaidPoint; }
        set { _sec_info.Value.ClippedPaidPoint = value; }
    }

    public static uint Level //!< プレイヤのLEVEL.
    {
        get { return _sec_info.Value.level; }
    }

    public static uint Exp //!< プレイヤの現時点でのEXP値.
    {
        get { return _sec_info.Value.exp; }
    }

    public static uint DeckNo //!< 編成中の現デッキ番号.
    {
        get { return _sec_info.Value.deckNo; }
        set { _sec_info.Value.deckNo = value; }
    }

    public static int DeckMaxNum //!< 編成デッキの配置可能数.
    {
        // Number of saved decks; it bounds GetDeck indexes and is the upper clamp for one-based
        // deck numbers.
        get { return _sec_info.Value.deckList.Length; }
    }

    public static DeckInfo[] DeckList //!< 編成リスト数.
    {
        get { return _sec_info.Value.deckList; }
    }

    public static uint NowStamina //!< プレイヤの所持スタミナ情報.
    {
        get {
            uint recoveryNum;
            TimeSpan remain, remainTime;
            // Computed on every read and never stored: stored 90 with 2 points regained reads as
            // 92 while nowStamina stays 90. After writing a new value,
            // RefreshLastUpdateStaminaDate must also run, or time counted before the write is
            // added again on the next read.
            _sec_info.Value.calcRecoveryStamina (out recoveryNum, out remain, out remainTime);
            return _sec_info.Value.nowStamina + recoveryNum;
        }
        set { _sec_info.Value.nowStamina = value; }
    }

    public static uint MaxStamina //!< プレイヤの所持できるスタミナ最大数.
    {
        get { return _sec_info.Value.maxStamina; }
        set { _sec_info.Value.maxStamina = value; }
    }

    public static ObneRix.DateTime LastUpdateStaminaDate //!< プレイヤの最終更新日(回復フラグ切替の際に使用)
    {
        get { return _sec_info.Value.lastUpdateStaminaDate; }
        set { _sec_info.Value.lastUpdateStaminaDate = value; }
    }

    public static int MaxCost //!< デッキ総コスト上限数.
    {
        // The cost ceiling that CheckCost compares against, taken from deckCost.
        get { return _sec_info.Value.deckCost; }
    }

    public static uint MaxMonster //!< 所持できるトレコーダー数.
    {
        get { return _sec_info.Value.maxMonster; }
        set { _sec_info.Value.maxMonster = value; }
    }

    public static uint NumFriend //!< プレイヤの持つフレンド人数.
    {
        get { return _sec_info.Value.numFriend; }
    }

    public static uint MaxFriend //!< 持てるフレンド人数の上限.
    {
        get { return _sec_info.Value.maxFriend; }
    }

    public static int BattleId //!< 挑戦中のバトルID.
    {
        get { return _sec_info.Value.battleId; }
        set { _sec_info.Value.battleId = value;	}
    }

    public static int HealSecPerStamina //!< 1回復させるために必要なスタミナ秒数.
    {
        get { return _sec_info.Value.healSecPerStamina; }
    }

    public static int TeamTotalPower //!< チーム力の合計値を算出.
    {
        get { return _sec_info.Value.totalPower; }
    }

    public static Info GetStatus() //!< ユーザー情報返却メソッド.
    {
        // Shallow copy via Info.Clone, so deckList and other references stay shared with the live
        // profile.
        var tmp = _sec_info.Value.Clone();
        return tmp as Info;
    }

    public static uint CalcNextLevelExp (uint level) //!< 経験値算出メソッド.
    {
        // Computes 46 + 5000 * (level * 0.035)^1.8, truncated: level 10 gives 0.35^1.8 ≈ 0.1511,
        // times 5000 ≈ 755.6, plus 46 ≈ 801.6, returned as 801; level 0 gives 46.
        double baseEx = level * 0.035;
        double LvPlusEx = Math.Pow (baseEx, 1.8);
        double raisingamount = (5000.0 * LvPlusEx);
        uint nextRate = (uint)(46.0 + (raisingamount));
        return nextRate;
    }

    public static ulong[][] GetAllDeck() //!< デッキ情報取得メソッド.
    {
        // One copied array per saved deck, indexed the same way as GetDeck, each holding eight
        // slots.
        ulong[][] allDeck = new ulong[DeckMaxNum][];
        ulong[] deck = null;
        for (int i = 0; i < DeckMaxNum; ++i) {
            deck = GetDeck (i);
            allDeck [i] = new ulong[deck.Length];
            for (int j = 0; j < allDeck [i].Length; ++j) {
                allDeck [i] [j] = deck [j];
            }
        }
        return allDeck;
    }

    public static System.Collections.Generic.Dictionary<ulong, int> GetAllDeckIdDictionary() //!< デッキ番号取得メソッド.
    {
        var pAllDeckId = new System.Collections.Generic.Dictionary<ulong, int> ();
        ulong[][] allDeckId = GetAllDeck ();
        for (int i = 0; i < allDeckId.Length; ++i) {
            var datachecker = allDeckId[i];
            for (int j = 0; j < datachecker.Length; ++j) {
                ulong deckDatachecker = datachecker [j];
                // Each distinct id from every slot of every saved deck is added once; the int
                // values are always 0, so the dictionary serves as a set for key lookups.
                if (!pAllDeckId.ContainsKey (deckDatachecker)) {
                    pAllDeckId.Add (deckDatachecker, 0);
                }
            }
        }
        return pAllDeckId;
    }

    public static ulong[] GetDeck(int deckId = -1) //!< デッキ取得メソッド.
    {
        // Forwards to the live profile, with the same zero-based index and -1 rule.
        return _sec_info.Value.GetDeck (deckId);
    }

    //! 編成後のデッキ返却メソッド.
    /** 編成されたデッキの情報をセットし、結果をboolで返却する.
     * @param deck 編成したデッキ情報.
     * @return 差があったかどうかの結果.
     */
    public static bool SetCurrentDeck(ulong[] deck)
    {
        // The old slots are read before the overwrite so the comparison below sees the previous
        // deck.
        ulong[] oldDeck = GetDeck(-1);

        bool ret = false;

        // deck needs at least eight entries; only the flat current-deck fields change, the saved
        // copies in deckList do not.
        _sec_info.Value.deck1 = deck[0];
        _sec_info.Value.deck2 = deck[1];
        _sec_info.Value.deck3 = deck[2];
        _sec_info.Value.deck4 = deck[3];
        _sec_info.Value.deck5 = deck[4];
        _sec_info.Value.deck6 = deck[5];
        _sec_info.Value.deck7 = deck[6];
        _sec_info.Value.deck8 = deck[7];

        // Returns true at the first slot that differs; an identical deck returns false.
        for (int i = 0, max = deck.Length; i < max; ++i) {
            if (deck[i] == oldDeck[i]) {
                continue;
            }
            ret = true;
            break;
        }

        return ret;
    }

    public static bool SetCurrentDeck (uint deckNo)
    {
        // One-based and clamped: with three saved decks, 0 becomes 1 and 5 becomes 3, so the
        // stored DeckNo is always an existing deck number.
        deckNo = (uint)Mathf.Clamp ((int)deckNo, 1, DeckMaxNum);
        DeckInfo info = DeckList [deckNo - 1];
        ulong[] deck = new ulong[UserData.MAX_DECK_MONSTER];
        deck [0] = info.deck1;
        deck [1] = info.deck2;
        deck [2] = info.deck3;
        deck [3] = info.deck4;
        deck [4] = info.deck5;
        deck [5] = info.deck6;
        deck [6] = info.deck7;
        deck [7] = info.deck8;
        // DeckNo is set before the slots are written, and the result only reports whether the
        // current slots changed.
        DeckNo = deckNo;

        return SetCurrentDeck (deck);
    }

    public static ulong GetMonsterId(int deckNo, int deckPos) //!< デッキ情報から各IDを算出し、返却するメソッド.
    {
        ulong monsterId = 0;
        // A negative deck number means the deck in use, read from deckNo.
        if (deckNo < 0) {
            deckNo = (int)_sec_info.Value.deckNo;
        }
        // deckNo is one-based and becomes an index after clamping, so 0 and 1 both map to index 0;
        // deckPos is a zero-based slot clamped to 0..7.
        deckNo = Mathf.Clamp (deckNo, 1, DeckMaxNum) - 1;
        deckPos = Mathf.Clamp (deckPos, 0, MAX_DECK_MONSTER - 1);
        // Reads the saved copy in deckList, not the flat current-deck fields, so the two can
        // differ after SetCurrentDeck(ulong[]).
        DeckInfo info = _sec_info.Value.deckList [deckNo];
        switch (deckPos) {
        case 0:
            monsterId = info.deck1;
            break;
        case 1:
            monsterId = info.deck2;
            break;
        case 2:
            monsterId = info.deck3;
            break;
        case 3:
            monsterId = info.deck4;
            break;
        case 4:
            monsterId = info.deck5;
            break;
        case 5:
            monsterId = info.deck6;
            break;
        case 6:
            monsterId = info.deck7;
            break;
        case 7:
            monsterId = info.deck8;
            break;
        }
        return monsterId;
    }

    public static void RefreshLastUpdateStaminaDate() //!< スタミナ情報を更新するメソッド.
    {
        if (_sec_info.Value.lastUpdateStaminaDate == null) {
            _sec_info.Value.lastUpdateStaminaDate = new ObneRix.DateTime ();
        }

        // Stamps the current adjusted UTC time as text, making it the new base for
        // calcRecoveryStamina; a date object is created first when none exists.
        _sec_info.Value.lastUpdateStaminaDate.date = ObneRix.DateTime.AdjustUtcNow.ToString ("yyyy-MM-dd HH:mm:ss");
    }

    public static void InitData(string json, string session_key) //!< ゲームユーザーデータを初期化するメソッド.
    {
        try {
            // LitJson fills a new Info from the JSON, then ConvertDeflate with the session key
            // produces the Info that is kept.
            _sec_info.Value  = JsonMapper.ToObject<Info>(json);
            _sec_info.Value = _sec_info.Value.ConvertDeflate<Info> (session_key);

            //! 旧形式のデッキ情報との互換のため.
            if ((_sec_info.Value.deckList == null) || (_sec_info.Value.deckList.Length == 0)) {
                // Data without deckList gets a single saved deck copied from the flat fields, so
                // DeckMaxNum is at least 1 after a successful load.
                _sec_info.Value.deckList = new DeckInfo[1];
                _sec_info.Value.deckList [0] = new DeckInfo ();
                _sec_info.Value.deckList [0].deck1 = _sec_info.Value.deck1;
                _sec_info.Value.deckList [0].deck2 = _sec_info.Value.deck2;
                _sec_info.Value.deckList [0].deck3 = _sec_info.Value.deck3;
                _sec_info.Value.deckList [0].deck4 = _sec_info.Value.deck4;
                _sec_info.Value.deckList [0].deck5 = _sec_info.Value.deck5;
                _sec_info.Value.deckList [0].deck6 = _sec_info.Value.deck6;
                _sec_info.Value.deckList [0].deck7 = _sec_info.Value.deck7;
                _sec_info.Value.deckList [0].deck8 = _sec_info.Value.deck8;
            }
        }
        catch(Exception e){
            // Any failure in parsing or conversion leaves an empty Info, with no deckList, in
            // place of the old data.
            Debug.LogError (e.ToString());
            _sec_info.Value = new Info ();
        }
        finally {
            // Runs on success and failure alike, so ServerDate always follows the nowDate of
            // whichever Info was stored.
            ObneRix.DateTime.ServerDate = _sec_info.Value.nowDate;
        }
    }

    public static bool IsAssignDeckMonster(ulong id) //!< デッキ編成されているかを確認するメソッド.
    {
        // Searches every saved deck and stops at the first match; the flat current-deck fields are
        // not searched.
        ulong[][] allDeck = GetAllDeck ();
        for (int i = 0; i < allDeck.Length; ++i) {
            for (int j = 0; j < allDeck [i].Length; ++j) {
                if (allDeck [i] [j] != id) {
                    continue;
                }
                return true;
            }
        }
        return false;
    }

    public static bool CheckDeckAssign(ulong id) //!< デッキ内に自身のIDがはいってるかどうかのチェックメソッド.
    {
        bool bFinded = false;

        // Same search as IsAssignDeckMonster, done with GetDeck per deck instead of GetAllDeck.
        for (int i = 0, max = UserData.DeckMaxNum; i < max; ++i) {
            var deck = UserData.GetDeck (i);

            foreach (var tuneId in deck) {
                if (tuneId != id) continue;
                bFinded = true;
                break;
            }

            if (bFinded) {
                break;
            }
        }

        return bFinded;
    }

    public static bool CheckCost(int deckId = -1) //!< デッキのコスト合計が上限内かどうかのチェックメソッド.
    {
        ulong[] deck;
        // Any index outside the saved decks, including the default -1, checks the current deck.
        if ((deckId >= 0) && (deckId < DeckMaxNum)) {
            deck = GetDeck (deckId);
        } else {
            deck = GetDeck (-1);
        }

        int i, max = deck.Length;
        UserMonsterData.Info userMonsterData = null;
        int current = 0;
        int addValue = 0;
        for (i = 0; i < max; ++i) {
            // A slot whose monster is not found, or has no master data, adds 0.
            userMonsterData = UserMonsterData.GetMonster (deck [i]);
            if (null != userMonsterData) {
                addValue = (userMonsterData.mstData == null) ? (0) : (userMonsterData.mstData.cost);
                current += addValue;
            }
        }

        // Equal passes: costs 10 and 12 against a MaxCost of 22 return true.
        return MaxCost >= current;
    }

    public static void UpdateSecurity() //!< セキュリティ情報を更新するメソッド.
    {
        // Delegates to the SecureMove that holds the profile.
        _sec_info.UpdateSecurity();
    }
}
