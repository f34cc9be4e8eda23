/*
 * Holds an in-memory cache of gacha master data, filled by InitData from either the on-disk cache
 * (Load) or a JSON string (Apply). InitData keeps the deserialized Data as the snapshot that Save,
 * Dump and ToJson write back, and stamps the update time. It then rebuilds, in order, the
 * gachaId-keyed Info table with one reward dictionary per gacha, the ticket table and the series
 * table. Info and the lookup methods read these static tables, so they return null or empty
 * results until InitData has run. The debug-only Break methods alter cached entries in place and
 * rebuild the Info and reward tables, but not the ticket or series tables.
 */
using System;
using System.Text;
using System.Collections.Generic; // for Dictionary
using LitJson;
using ObneRix;
using ObneRix.DataStream.ServerData;

public sealed class GachaList : DataCache {
	/// <summary>
	/// Set to the adjusted UTC time by InitData; MinValue, the initial value and the one
	/// ClearUpdateDate restores, makes IsNeedListUpdate true.
	/// </summary>
	private static System.DateTime _lastUpdateDate = System.DateTime.MinValue;
	/// <summary>
	/// Snapshot passed to InitData or rebuilt by the Break methods; Save, Dump and ToJson read it,
	/// not the lookup tables.
	/// </summary>
	private static Data _data = new Data();
	/// <summary>
	/// Keyed by gachaId; when ids repeat, the first Info is kept because AddGachaInfo skips
	/// existing keys.
	/// </summary>
	private static Dictionary<uint, Info> _list = new Dictionary<uint, Info>();

	private static Dictionary<uint, RewardDictionary> _rewardDic = new Dictionary<uint, RewardDictionary>();

	/// <summary>
	/// Keyed by series id, the gachaId modulo 10 to the power NUMBER_OF_SERIES_DIGIT.
	/// </summary>
	private static Dictionary<uint, Gacha.Series> _seriesDic = new Dictionary<uint, Gacha.Series>();
	/// <summary>
	/// Keyed by ticketId; a later ticket with the same id overwrites an earlier one.
	/// </summary>
	private static Dictionary<int, Gacha.Ticket> _ticketDic = new Dictionary<int, Gacha.Ticket>();

	public static string Version {
		get {
			return string.Empty;
		}
	}

	// 更新が必要？
	public static bool IsNeedListUpdate {
		get {
			System.DateTime nowDate = ObneRix.DateTime.AdjustUtcNow;
			// Both times are cut to the whole minute, so this turns true only once the clock is in
			// a later minute than the last InitData. Example: last update 10:15:59 and now
			// 10:16:01 gives 10:15 < 10:16, true; now 10:15:40 gives false.
			System.DateTime lastUpdateDate = new System.DateTime(_lastUpdateDate.Year, _lastUpdateDate.Month, _lastUpdateDate.Day, _lastUpdateDate.Hour, _lastUpdateDate.Minute, 0);
			System.DateTime adjustNowDate = new System.DateTime(nowDate.Year, nowDate.Month, nowDate.Day, nowDate.Hour, nowDate.Minute, 0);
			return (lastUpdateDate < adjustNowDate);
		}
	}

	// ガチャ関連最上位クラス
	[Serializable()]
	public class Data : MasterDataBase {
		/// <summary>
		/// Count as received; nothing here checks it against the gachaList length.
		/// </summary>
		public int gachaNum;
		public Info[] gachaList;

		public int gachaTicketNum;
		public Gacha.Ticket[] gachaTicketInfoList;

		public Data() {} // for Deserializer

		/// <summary>
		/// Serialization constructor; all work is done by MasterDataBase.
		/// </summary>
		public Data(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {
		}

		/// <summary>
		/// Writes only gachaNum and gachaList; when the list is null the gachaList key is left out
		/// and gachaNum has no trailing comma, so the object stays well formed.
		/// </summary>
		public string ToJson() {
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("{");
			if(gachaList == null) {
				stringBuilder.Append("\"gachaNum\":" + gachaNum);
			}
			else {
				stringBuilder.Append("\"gachaNum\":" + gachaNum + ",");
				stringBuilder.Append("\"gachaList\":" + GachaListToJson());
			}
			stringBuilder.Append("}");

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Joins the entries with commas and puts none after the last one; three entries give
		/// [a,b,c] and an empty array gives [].
		/// </summary>
		private string GachaListToJson() {
			if(gachaList == null) {
				return "null";
			}
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("[");
			int max = gachaList.Length;
			for(int i = 0; i < max; i++) {
				stringBuilder.Append(gachaList[i].ToJson());
				if(i != max - 1) {
					stringBuilder.Append(",");
				}
			}
			stringBuilder.Append("]");
			return stringBuilder.ToString();
		}
	}
	
	// ガチャの景品情報のクラス
	[Serializable]
	public class RewardInfo {
		/// <summary>
		/// Values for the int type field; none_e is 0 and the others follow as 1 to 5.
		/// </summary>
		public enum Type {
			none_e = 0,
			paidPoint_e,
			freePoint_e,
			gold_e,
			monster_e,
			ticket_e,
		}
		public int rewardId; // 景品ID
		public int ratio;
		public int type; // 景品タイプ
		public int quantity; // 枚数
		public UserMonsterData.Info monsterInfo; // モンスターデータ
		public int ticketId;

		public RewardInfo() {
		}

		/// <summary>
		/// monsterInfo is written only when present, and quantity takes the trailing comma only in
		/// that case; ticketId is not written.
		/// </summary>
		public string ToJson() {
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("{");
			stringBuilder.Append("\"rewardId\":" + rewardId + ",");
			stringBuilder.Append("\"ratio\":" + ratio + ",");
			stringBuilder.Append("\"type\":" + type + ",");
			if(monsterInfo != null) {
				stringBuilder.Append("\"quantity\":" + quantity + ",");
				stringBuilder.Append("\"monsterInfo\":" + monsterInfo.ToJson() + "");
			}
			else {
				stringBuilder.Append("\"quantity\":" + quantity + "");
			}
			stringBuilder.Append("}");
			return stringBuilder.ToString();
		}
	}

	/// <summary>
	/// One gacha entry as deserialized; its ObneRix.DateTime fields may be null and are checked
	/// before use.
	/// </summary>
	[Serializable]
	public class Info {
		public uint gachaId; // ガチャID
		public string name; // ガチャ名
		public uint type; // ガチャタイプ
		public uint gachaOrder; // 表示順
		public ObneRix.DateTime startDate; // 開始日時
		public ObneRix.DateTime endDate; // 終了日時
		public uint costType; // 現金ガチャかどうか
		public uint cost; // ガチャを引くのに必要な額
		public int ticketId; // 使用券ID
		public uint dischargeNumber; // 放出回数
		public uint rarityRetryMax; // レアリティ再抽選上限回数
		public uint rarityRetryCostType; // レアリティ再抽選に必要なコインタイプ
		public uint skillRetryMax; // スキル再抽選上限回数
		public uint skillRetryCostType; // スキル再抽選に必要なコインタイプ
		public uint attribute; // ガチャ種類を表す
		public string bannerImageFile; // バナー画像ファイル名
		public ObneRix.DateTime createDate; // 作成日時
		public ObneRix.DateTime updateDate; // 更新日時
		public string rewardTableId; // リワード生成テーブルID
		public int rewardMax; // 景品最大数
		public int rewardMin; // 景品最小数
		public int gachaRewardNum; // ガチャリワード件数
		public RewardInfo[] gachaRewardList; // ガチャリワードリスト
		public string salesComment;
		public int topicGroup;
		public bool isDiscount; // ディスカウント中かどうか
		public int userStockCount; // 未出モンスター出現カウント
		public int discountUserCount; // ディスカウントユーザー出現カウント
		public int discountCount;
		public int discountCost; // ディスカウント時の価格
		public int stock;
		public int resetType;
		public string resetTime;
		public string stepGroup; // ステップガチャの場合、グループIDを特定する必要がある
		public uint stepNumber; // ステップガチャの場合、次のガチャのIDを特定する必要がある
		public ObneRix.DateTime limitDate; // ステップガチャの場合、次のガチャを引くまでの期限を知る必要がある

		public int maxRetryCount;
		public int conditionNum;
		public Gacha.ConditionInfo[] conditionList;

		public string bannerDetailImageFile = null; // ガチャ詳細画面のバナー画像ファイル名
		public string topMessage = null;
		public string bottomMessage = null;

		public Info() {
		}

		public string Name {
			get {
				// The stored name acts as the lookup key in the GachaName category.
				return LocalizedData.GetText(LocalizedData.Category.GachaName, this.name, false);
			}
		}

		public Gacha.Ticket GetTicket() {
			// Only ticket-cost gachas have a ticket; the lookup reads _ticketDic, so it finds
			// nothing before InitData has filled it.
			if(this.costType != (uint)GachaList.CostType.gachaTicket_e) {
				return null;
			}
			return GachaList.GetGachaTicket(this.ticketId);
		}

		/// <summary>
		/// With isNowCost true and the gacha on discount, discountCost replaces cost. Example: cost
		/// 300, isDiscount true, discountCost 150 gives 150 in the cost type's unit; isNowCost
		/// false gives 300.
		/// </summary>
		public string GetCostWithUnit(bool isNowCost = true) {
			string cost = string.Empty;
			uint calcCost = this.cost;
			if(isNowCost == true) {
				if(this.isDiscount == true) {
					calcCost = (uint)discountCost;
				}
			}
			// calcCost is unsigned, so only zero takes this branch; the free text is used as is,
			// with no number formatted in.
			if(calcCost <= 0) {
				cost = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.GachaMenuLib, "gachaFreeUnitFormatWithCost");
			}
			else {
				switch((GachaList.CostType)this.costType) {
				case GachaList.CostType.freePoint_e:
					cost = string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.GachaMenuLib, "gachaPtUnitFormatWithCost"), calcCost);
					break;
				case GachaList.CostType.paidPoint_e:
					cost = string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.GachaMenuLib, "gachaCrystalMinoUnitFormatWithCost"), calcCost);
					break;
				case GachaList.CostType.gachaTicket_e:
					// The ticket's own unit format is preferred; the generic ticket format is used
					// when the ticketId is not in the table.
					Gacha.Ticket ticket = GachaList.GetGachaTicket(this.ticketId);
					if(ticket != null) {
						cost = string.Format(ticket.UnitFormat, calcCost);
					}
					else {
						cost = string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.GachaMenuLib, "gachaTicketUnitFormatWithCost"), calcCost);
					}
					break;
				default:
					// A cost type outside CostType shows the bare number with no unit.
					cost = calcCost.ToString();
					break;
				}
			}

			return cost;
		}

		public string TicketName {
			get {
				Gacha.Ticket ticket = this.GetTicket();
				// Returns an empty string rather than null when there is no ticket.
				return (ticket == null) ? (string.Empty) : (ticket.Name);
			}
		}

		/// <summary>
		/// With a conditionList, the first condition valid at nowDate decides: its end time, pulled
		/// back to the gacha's endDate when that is earlier, goes out through endTime together with
		/// its exParam. No valid condition, or an empty list, gives false. Without a conditionList
		/// only startDate and endDate are checked, endTime stays MaxValue and exParam null. On
		/// false, endTime holds whatever the last checked condition wrote.
		/// </summary>
		public bool IsInSession(ref System.DateTime nowDate, out System.DateTime endTime, out string exParam) {
			// A missing endDate counts as no end.
			System.DateTime gachaEndDate = ((endDate == null) ? System.DateTime.MaxValue : endDate.Parse());
			endTime = System.DateTime.MaxValue;
			exParam = null;

			if(this.conditionList != null) {
				foreach(Gacha.ConditionInfo conditionInfo in this.conditionList) {
					if(conditionInfo.IsValidateCondition(nowDate, out endTime)) {
						// Example: condition ends 20:00 and gacha ends 18:00 gives endTime 18:00
						// and true at 17:00, but false at 19:00 even though the condition still
						// holds.
						if(gachaEndDate < endTime) {
							endTime = gachaEndDate;
							if(endTime < nowDate) {
								return false;
							}
						}
						exParam = conditionInfo.exParam;
						return true;
					}
				}
			}
			else {
				// Both bounds are inclusive: nowDate equal to startDate or endDate is still in
				// session.
				if(startDate != null && nowDate < startDate.Parse()) {
					return false;
				}
				else if(endDate != null && endDate.Parse() < nowDate) {
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only the fields appended here are written; costType, ticketId, salesComment, the
		/// discount and condition fields and the message fields are not. Null dates are skipped
		/// together with their comma.
		/// </summary>
		public string ToJson() {
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("{");
			stringBuilder.Append("\"gachaId\":" + gachaId + ",");
			stringBuilder.Append("\"name\":\"" + name + "\",");
			stringBuilder.Append("\"type\":" + type + ",");
			stringBuilder.Append("\"gachaOrder\":" + gachaOrder + ",");
			if(startDate != null) {
				stringBuilder.Append("\"startDate\":" + startDate.ToJson() + ",");
			}
			if(endDate != null) {
				stringBuilder.Append("\"endDate\":" + endDate.ToJson() + ",");
			}
			stringBuilder.Append("\"cost\":" + cost + ",");
			stringBuilder.Append("\"dischargeNumber\":" + dischargeNumber + ",");
			stringBuilder.Append("\"rarityRetryMax\":" + rarityRetryMax + ",");
			stringBuilder.Append("\"rarityRetryCostType\":" + rarityRetryCostType + ",");
			stringBuilder.Append("\"skillRetryMax\":" + skillRetryMax + ",");
			stringBuilder.Append("\"skillRetryCostType\":" + skillRetryCostType + ",");
			stringBuilder.Append("\"attribute\":" + attribute + ",");
			stringBuilder.Append("\"bannerImageFile\":\"" + bannerImageFile + "\",");
			if(createDate != null) {
				stringBuilder.Append("\"createDate\":" + createDate.ToJson() + ",");
			}
			if(updateDate != null) {
				stringBuilder.Append("\"updateDate\":" + updateDate.ToJson() + ",");
			}
			stringBuilder.Append("\"rewardTableId\":\"" + rewardTableId + "\",");
			stringBuilder.Append("\"rewardMax\":" + rewardMax + ",");
			stringBuilder.Append("\"rewardMin\":" + rewardMin + ",");
			// With no reward list gachaRewardNum gets no trailing comma, and the leading comma of
			// the next append keeps the separators right in both branches.
			if(gachaRewardList == null) {
				stringBuilder.Append("\"gachaRewardNum\":" + gachaRewardNum);
			}
			else {
				stringBuilder.Append("\"gachaRewardNum\":" + gachaRewardNum + ",");
				stringBuilder.Append("\"gachaRewardList\":" + RewardListToJson());
			}
			// The topicGroup field is added after the reward fields, separated by commas.
			stringBuilder.AppendFormat(",\"topicGroup\":{0},", topicGroup);
			// A null stepGroup is written as the JSON null literal, otherwise as a quoted string.
			stringBuilder.Append("\"stepGroup\":" + ((stepGroup == null) ? "null" : ("\"" + stepGroup + "\"")) + ",");
			stringBuilder.Append("\"stepNumber\":" + stepNumber);
			// stepNumber has no trailing comma, so the optional limitDate brings its own leading
			// comma.
			if(limitDate != null) {
				stringBuilder.Append(",\"limitDate\":" + limitDate.ToJson());
			}
			stringBuilder.Append("}");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Same comma joining as GachaListToJson, over this gacha's rewards.
		/// </summary>
		private string RewardListToJson() {
			if(gachaRewardList == null) {
				return "null";
			}
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("[");
			int max = gachaRewardList.Length;
			for(int i = 0; i < max; i++) {
				stringBuilder.Append(gachaRewardList[i].ToJson());
				if(i != max - 1) {
					stringBuilder.Append(",");
				}
			}
			stringBuilder.Append("]");
			return stringBuilder.ToString();
		}
	}
	// ガチャ関連のAPI名およびファイル名
	public const string apiName = "GetGachaList";
	/// <summary>
	/// File in the caches directory that Save writes and Load reads.
	/// </summary>
	private const string dataFilename = "GachaList.dat";
	/// <summary>
	/// Load accepts a cached file only when its stored version equals this string, so changing it
	/// makes older cache files fail to load.
	/// </summary>
	private const string _dataVersion = "0.21.21";

	public const int NUMBER_OF_SERIES_DIGIT = 3; //　シリーズを判定する際に使う、ガチャIDの下位桁数。

	public const int GACHA_TICKET_PIECE_ID = 2;

	/// <summary>
	/// Compared with Info.costType after a cast to uint; the values are 0, 1 and 2.
	/// </summary>
	public enum CostType {
		freePoint_e = 0,
		paidPoint_e,
		gachaTicket_e,
	}

	/// <summary>
	/// Builds a new sorted array on each call, but its elements are the cached Info objects, so
	/// changing them changes the cache.
	/// </summary>
	public static GachaList.Info[] GetGachaList() {
		Dictionary<uint, Info>.ValueCollection valueCollection = _list.Values;
		GachaList.Info[] list = new GachaList.Info[valueCollection.Count];
		valueCollection.CopyTo(list, 0);
		Array.Sort(list, CompareMethod);

		return list;
	}

	/// <summary>
	/// Nulls sort last, then ascending gachaOrder, then ascending gachaId. Example: (order 2, id
	/// 5), (order 1, id 9), (order 1, id 3) sort to ids 3, 9, 5.
	/// </summary>
	private static int CompareMethod(GachaList.Info a, GachaList.Info b) {
		if(a == null) {
			if(b == null) {
				return 0;
			}
			else {
				return 1;
			}
		}
		if(b == null) {
			return -1;
		}
		if(a.gachaOrder > b.gachaOrder) {
			return 1;
		}
		else if(a.gachaOrder < b.gachaOrder) {
			return -1;
		}
		else {
			if(a.gachaId > b.gachaId) {
				return 1;
			}
			else if(a.gachaId < b.gachaId) {
				return -1;
			}
			else {
				return 0;
			}
		}
	}

	public static Info GetGachaInfo(uint gachaId) {
		if(_list.ContainsKey(gachaId) == false) {
			return null;
		}
		// Null is returned for an unknown id rather than throwing.
		return _list[gachaId];
	}

	public static uint GetGachaCost(CostType costType) {
		// ガチャの最安値を返す
		uint minCost = uint.MaxValue;
		foreach(Info gacha in _list.Values) {
			if(gacha.costType != (uint)costType) {
				continue;
			}
			// A step gacha counts only at step 0 or 1, so later steps do not lower the minimum.
			if(string.IsNullOrEmpty(gacha.stepGroup) == false) {
				if(1 < gacha.stepNumber) {
					continue;
				}
			}
			if(minCost > gacha.cost) {
				minCost = gacha.cost;
			}
		}
		// uint.MaxValue means no gacha of this cost type qualified.
		return minCost;
	}

	/// <summary>
	/// Unknown ids are ignored; any discountUserCount above zero turns on the discount that
	/// GetCostWithUnit then applies.
	/// </summary>
	public static void SetUserCount(uint gachaId, int userStockCount, int discountUserCount) {
		Info gachaInfo = GetGachaInfo(gachaId);
		if(gachaInfo == null) {
			return;
		}

		gachaInfo.userStockCount = userStockCount;
		gachaInfo.discountUserCount = discountUserCount;
		gachaInfo.isDiscount = (discountUserCount > 0);
	}

	// 指定したガチャの景品すべてを取得する
	public static RewardDictionary GetGachaReward(uint gachaId) {
		RewardDictionary rewardInfo = null;
		// Null for an unknown gacha; a known gacha with no rewards gives an empty dictionary.
		_rewardDic.TryGetValue(gachaId, out rewardInfo);
		return rewardInfo;
	}

	public static RewardInfo GetGachaRewardInfo(uint gachaId, int rewardId) {
		// Two-level lookup: the gacha's reward dictionary first, then the rewardId within it; a
		// miss at either level gives null.
		RewardDictionary reward = GetGachaReward(gachaId);
		if(reward == null) {
			return null;
		}

		RewardInfo rewardInfo = null;
		reward.TryGetValue(rewardId, out rewardInfo);
		return rewardInfo;
	}


	/// <summary>
	/// Maps rewardId to RewardInfo for one gacha; makeRewardDictionary fills it.
	/// </summary>
	public class RewardDictionary : Dictionary<int, RewardInfo> {
		public RewardDictionary() {
		}
	}

	public static Gacha.Series[] GetGachaSeries() {
		// A new array on each call, holding the same Series objects as the cache.
		Gacha.Series[] seriesArray = new Gacha.Series[_seriesDic.Count];
		_seriesDic.Values.CopyTo(seriesArray, 0);

		// Higher order values come first and null entries sort last.
		// Keep the null handling in line with the other two series sorts.
		Array.Sort(seriesArray, (a, b) => {
			if(a == null && b == null) return (0);
			if(b == null) return (-1);
			if(a == null) return (1);
			return (a.order > b.order) ? -1 : ((a.order < b.order) ? 1 : 0);
		} );

		return seriesArray;
	}

	public static Gacha.Series[] GetGachaSeriesWithType(uint type = 0) {
		Gacha.Series[] seriesArray = new Gacha.Series[_seriesDic.Count];
		_seriesDic.Values.CopyTo(seriesArray, 0);

		// Keeps only series whose gachaType equals the argument, 0 by default, then sorts by
		// descending order like GetGachaSeries.
		seriesArray = Array.FindAll(seriesArray, x => x.gachaType == type);

		Array.Sort(seriesArray, (a, b) => {
			if(a == null && b == null) return (0);
			if(b == null) return (-1);
			if(a == null) return (1);
			return (a.order > b.order) ? -1 : ((a.order < b.order) ? 1 : 0);
		} );
		return seriesArray;
	}

	public static Gacha.Series[] GetGachaSeriesWithId(uint id) {
		Gacha.Series[] seriesArray = new Gacha.Series[_seriesDic.Count];
		_seriesDic.Values.CopyTo(seriesArray, 0);

		// Keeps only series whose seriesId equals the argument before sorting.
		seriesArray = Array.FindAll(seriesArray, x => x.seriesId == id);

		Array.Sort(seriesArray, (a, b) => {
			if(a == null && b == null) return (0);
			if(b == null) return (-1);
			if(a == null) return (1);
			return (a.order <= b.order) ? 0 : -1;
		} );
		return seriesArray;
	}

	public static Gacha.Ticket GetGachaTicket(int ticketId) {
		Gacha.Ticket ticket = null;
		// Null when the id is not in the table.
		_ticketDic.TryGetValue(ticketId, out ticket);
		return ticket;
	}

	public static Gacha.Ticket[] GetGachaTicketList() {
		// An empty array when there are no tickets; the order follows dictionary enumeration, not
		// ticketId.
		Gacha.Ticket[] list = new Gacha.Ticket[_ticketDic.Count];
		if(list.Length > 0) {
			_ticketDic.Values.CopyTo(list, 0);
		}
		return list;
	}

	public static string GetGachaTicketName(int ticketId) {
		// Returns null when the ticket is unknown; otherwise the ticket supplies the text.
		Gacha.Ticket ticket = GetGachaTicket(ticketId);
		if(ticket == null) {
			return null;
		}
		return ticket.Name;
	}

	public static string GetGachaTicketNameWithUnitCount(int ticketId, int count) {
		Gacha.Ticket ticket = GetGachaTicket(ticketId);
		if(ticket == null) {
			return null;
		}
		return ticket.GetNameWithUnitCount(count);
	}

	public static string GetGachaTicketNameWithUnitCountWithColor(int ticketId, int count) {
		Gacha.Ticket ticket = GetGachaTicket(ticketId);
		if(ticket == null) {
			return null;
		}
		return ticket.GetNameWithUnitCountWithColor(count);
	}

	public static bool Save() {
		// Saves only the _data snapshot, tagged with _dataVersion; the lookup tables are rebuilt
		// from it on Load.
		return dataSave(dataFilename, _dataVersion, _data, DataCache.TargetDir.LibraryCaches_e, false);
	}

	public static bool Load() {
		SaveData data;
		// Returns false when no cache file is read, when its version differs from _dataVersion, or
		// when the payload does not deserialize to Data; only then is InitData skipped.
		data = dataLoad(dataFilename, DataCache.TargetDir.LibraryCaches_e, 4194304);
		if(data == null) {
			return false;
		}

		GachaList.Data loadData = null;
		if(data.version.Equals(_dataVersion)) {
			loadData = deserialize(data.data) as GachaList.Data;
		}
		if(loadData == null) {
			return false;
		}

		GachaList.InitData(loadData);
		return true;
	}

	/// <summary>
	/// The ConvertDeflate result replaces the argument; if it is null nothing is changed, not even
	/// the update time. Tickets are filled before series because the series build drops ticket
	/// gachas whose ticket cannot be found.
	/// </summary>
	public static void InitData(GachaList.Data data) {
		data = data.ConvertDeflate<Data>();
		if(data == null) {
			return;
		}
		_data = data;
		_lastUpdateDate = ObneRix.DateTime.AdjustUtcNow;
		_list.Clear();
		_rewardDic.Clear();
		if(data.gachaList != null) {
			foreach(GachaList.Info gacha in data.gachaList) {
				AddGachaInfo(gacha);
			}
		}
		initGachaTicketDictionary(data);
		initGachaSeriesDictionary(data);
	}

	/// <summary>
	/// Skips null input and ids already present, so the first entry wins; it does not touch _data
	/// or the series table.
	/// </summary>
	public static void AddGachaInfo(GachaList.Info info) {
		if(info == null) {
			return;
		}
		if(_list.ContainsKey(info.gachaId) == false) {
			_list.Add(info.gachaId, info);
		}
		if(_rewardDic.ContainsKey(info.gachaId) == false) {
			_rewardDic[info.gachaId] = makeRewardDictionary(info);
		}
	}

	/// <summary>
	/// Logs from the _data snapshot, so it can show entries whose duplicate ids were left out of
	/// _list.
	/// </summary>
	public static void Dump() {
		if(_data != null && _data.gachaList != null) {
			foreach(GachaList.Info gacha in _data.gachaList) {
				Debug.Log(string.Format("id:{0}, name;{1}", gacha.gachaId, gacha.name));
			}
		}
	}

	public static void ClearUpdateDate() {
		// Makes IsNeedListUpdate true at the next read.
		_lastUpdateDate = System.DateTime.MinValue;
	}

	/// <summary>
	/// Returns an empty dictionary, never null, when the gacha has no reward list; a repeated
	/// rewardId overwrites the earlier reward.
	/// </summary>
	private static GachaList.RewardDictionary makeRewardDictionary(GachaList.Info gachaInfo) {
		GachaList.RewardDictionary rewardDic = new GachaList.RewardDictionary();
		if(gachaInfo.gachaRewardList != null) {
			foreach(GachaList.RewardInfo info in gachaInfo.gachaRewardList) {
				rewardDic[info.rewardId] = info;
			}
		}
		return rewardDic;
	}

	private static void initGachaSeriesDictionary(GachaList.Data data) {
		uint numOfSeriesDivisor = 1;
		_seriesDic.Clear();
		if(data == null || data.gachaList == null) {
			return;
		}

		// Divisor is 10 to the power NUMBER_OF_SERIES_DIGIT; 3 gives 1000.
		for(int i = 0; i < NUMBER_OF_SERIES_DIGIT; ++i) {
			numOfSeriesDivisor *= 10;
		}
		// Fewer than one digit leaves the divisor at 1, which puts every gacha into series 0.
		if(10 > numOfSeriesDivisor) {
			Debug.LogError("NUMBER_OF_SERIES_DIGIT less than 1 ( {0} )", NUMBER_OF_SERIES_DIGIT);
		}

		foreach(GachaList.Info gacha in data.gachaList) {
			uint gachaId = gacha.gachaId;
			// Example: gachaId 12045 % 1000 gives series 45, so 1045 and 2045 share that series.
			uint seriesId = gachaId % numOfSeriesDivisor;

			// A ticket gacha whose ticket is missing stays in _list but is left out of every
			// series.
			if(gacha.costType == (uint)GachaList.CostType.gachaTicket_e && GetGachaTicket(gacha.ticketId) == null) {
				Debug.LogError("Invalid ticketId : {0}", gacha.ticketId);
				continue;
			}

			Gacha.Series series;
			if(_seriesDic.TryGetValue(seriesId, out series) == false) {
				series = new Gacha.Series(seriesId);
				_seriesDic[seriesId] = series;
			}

			series.AddGacha(gacha);
		}

		// Runs only after every gacha is added, so sorting and the banner, type and message
		// choices see the full series.
		foreach(Gacha.Series series in _seriesDic.Values) {
			if(series == null) {
				continue;
			}
			series.Sort();
			series.DetermineBannerFile();
			series.DetermineGachaType();
			series.DetermineMessage();
		}
	}

	private static void initGachaTicketDictionary(GachaList.Data data) {
		// A later ticket with the same ticketId overwrites the earlier one.
		_ticketDic.Clear();
		if(data == null || data.gachaTicketInfoList == null) {
			return;
		}

		foreach(Gacha.Ticket ticket in data.gachaTicketInfoList) {
			_ticketDic[ticket.ticketId] = ticket;
		}
	}

	#region Test
	// テスト用に全てのデータを規定のルールに従って崩す
	public static void BreakData(Dictionary<string, bool> checkList) {
		// Does nothing for a null or empty checkList or outside a debug build.
		if(checkList == null || (checkList != null && checkList.Count <= 0) || Debug.isDebugBuild == false) {
			return;
		}
		Random rnd = new Random();
		// The sorted copy holds the cached Info objects, so every change below alters cached
		// entries directly.
		GachaList.Info[] list = GetGachaList();
		GachaList.Info l = null;
		int length = list.Length;
		bool input = false;
		for(int listIdx = 0; listIdx < length; listIdx++) {
			l = list[listIdx];
			// A field is altered only when its key is present with value true; a missing key or
			// false leaves it unchanged.
			if(checkList.TryGetValue("gachaId", out input) == true) {
				if(input == true) {
					// Next with bounds 0 and 10000 gives 0 to 9999, since the upper bound is
					// exclusive.
					l.gachaId = (uint)rnd.Next(0, 10000);
				}
			}
			if(checkList.TryGetValue("name", out input) == true) {
				if(input == true) {
					l.name = null;
				}
			}
			if(checkList.TryGetValue("type", out input) == true) {
				if(input == true) {
					l.type = (uint)rnd.Next(0, 10000);
				}
			}
			if(checkList.TryGetValue("startDate", out input) == true) {
				if(input == true) {
					// The replacement date has null date and timezone and timezone_type 0.
					ObneRix.DateTime dateTime = new ObneRix.DateTime();
					dateTime.date = null;
					dateTime.timezone = null;
					dateTime.timezone_type = 0;
					l.startDate = new ObneRix.DateTime(dateTime);
				}
			}
			if(checkList.TryGetValue("endDate", out input) == true) {
				if(input == true) {
					ObneRix.DateTime dateTime = new ObneRix.DateTime();
					dateTime.date = null;
					dateTime.timezone = null;
					dateTime.timezone_type = 0;
					l.endDate = new ObneRix.DateTime(dateTime);
				}
			}
			if(checkList.TryGetValue("costType", out input) == true) {
				if(input == true) {
					l.costType = (uint)rnd.Next(0, 10000);
				}
			}
			if(checkList.TryGetValue("cost", out input) == true) {
				if(input == true) {
					l.cost = (uint)rnd.Next(0, 10000);
				}
			}
			if(checkList.TryGetValue("dischargeNumber", out input) == true) {
				if(input == true) {
					l.dischargeNumber = (uint)rnd.Next(0, 10000);
				}
			}
			if(checkList.TryGetValue("rarityRetryMax", out input) == true) {
				if(input == true) {
					l.rarityRetryMax = (uint)rnd.Next(0, 10000);
				}
			}
			if(checkList.TryGetValue("rarityRetryMax", out input) == true) {
				if(input == true) {
					l.rarityRetryMax = (uint)rnd.Next(0, 10000);
				}
			}
			if(checkList.TryGetValue("rarityRetryCostType", out input) == true) {
				if(input == true) {
					l.rarityRetryCostType = (uint)rnd.Next(0, 10000);
				}
			}
			if(checkList.TryGetValue("rarityRetryMax", out input) == true) {
				if(input == true) {
					l.rarityRetryMax = (uint)rnd.Next(0, 10000);
				}
			}
			if(checkList.TryGetValue("skillRetryMax", out input) == true) {
				if(input == true) {
					l.skillRetryMax = (uint)rnd.Next(0, 10000);
				}
			}
			if(checkList.TryGetValue("skillRetryCostType", out input) == true) {
				if(input == true) {
					l.skillRetryCostType = (uint)rnd.Next(0, 10000);
				}
			}
			if(checkList.TryGetValue("attribute", out input) == true) {
				if(input == true) {
					// Gives 8 to 99.
					l.attribute = (uint)rnd.Next(8, 100);
				}
			}
			if(checkList.TryGetValue("bannerImageFile", out input) == true) {
				if(input == true) {
					l.bannerImageFile = null;
				}
			}
			if(checkList.TryGetValue("rewardTableId", out input) == true) {
				if(input == true) {
					l.rewardTableId = null;
				}
			}
			if(checkList.TryGetValue("rewardMax", out input) == true) {
				if(input == true) {
					// Gives -10000 to 9999.
					l.rewardMax = rnd.Next(-10000, 10000);
				}
			}
			if(checkList.TryGetValue("rewardMin", out input) == true) {
				if(input == true) {
					l.rewardMin = rnd.Next(-10000, 10000);
				}
			}
			if(checkList.TryGetValue("gachaRewardNum", out input) == true) {
				if(input == true) {
					l.gachaRewardNum = rnd.Next(-10000, 10000);
				}
			}
			if(checkList.TryGetValue("stepGroup", out input) == true) {
				if(input == true) {
					l.stepGroup = null;
				}
			}
			if(checkList.TryGetValue("stepNumber", out input) == true) {
				if(input == true) {
					l.stepNumber = (uint)rnd.Next(0, 10000);
				}
			}
		}
		// Rebuilds the snapshot and the Info and reward tables from the altered list; random ids
		// that collide keep the first entry, while tickets, series and the update time stay as
		// they were.
		_data = new GachaList.Data();
		_data.gachaList = list;
		_data.gachaNum = length;
		_list.Clear();
		_rewardDic.Clear();

		foreach(GachaList.Info gacha in list) {
			if(_list.ContainsKey(gacha.gachaId) == false) {
				_list.Add(gacha.gachaId, gacha);
				_rewardDic[gacha.gachaId] = makeRewardDictionary(gacha);
			}
		}
	}

	/// <summary>
	/// Same guard and rebuild as BreakData, applied to every reward of every gacha that has a
	/// reward list.
	/// </summary>
	public static void BreakRewardInfo(Dictionary<string, bool> checkList) {
		if(checkList == null || (checkList != null && checkList.Count <= 0) || Debug.isDebugBuild == false) {
			return;
		}
		Random rnd = new Random();
		GachaList.Info[] list = GetGachaList();
		GachaList.RewardInfo[] rInfo = null;
		GachaList.RewardInfo r = null;
		GachaList.Info l = null;
		int length = list.Length;
		bool input = false;
		for(int listIdx = 0; listIdx < length; listIdx++) {
			l = list[listIdx];
			if(l.gachaRewardList != null) {
				rInfo = l.gachaRewardList;
				int rLength = rInfo.Length;
				for(int rIdx = 0; rIdx < rLength; rIdx++) {
					r = rInfo[rIdx];
					if(checkList.TryGetValue("rewardId", out input) == true) {
						if(input == true) {
							// Random rewardIds can collide inside one gacha; makeRewardDictionary
							// then keeps the later reward.
							r.rewardId = rnd.Next(-10000, 10000);
						}
					}
					if(checkList.TryGetValue("ratio", out input) == true) {
						if(input == true) {
							r.ratio = rnd.Next(-10000, 10000);
						}
					}
					if(checkList.TryGetValue("type", out input) == true) {
						if(input == true) {
							r.type = rnd.Next(-10000, 10000);
						}
					}
					if(checkList.TryGetValue("quantity", out input) == true) {
						if(input == true) {
							r.quantity = rnd.Next(-10000, 10000);
						}
					}
					if(checkList.TryGetValue("monsterInfo", out input) == true) {
						if(input == true) {
							r.monsterInfo = null;
						}
					}
				}
			}
		}
		_data = new GachaList.Data();
		_data.gachaList = list;
		_data.gachaNum = length;
		_list.Clear();
		_rewardDic.Clear();

		foreach(GachaList.Info gacha in list) {
			if(_list.ContainsKey(gacha.gachaId) == false) {
				_list.Add(gacha.gachaId, gacha);
				_rewardDic[gacha.gachaId] = makeRewardDictionary(gacha);
			}
		}
	}
	#endregion

	// Jsonから読み込んで適用
	public static void Apply(string json) {
		// Parsed with LitJson; data without a gachaList leaves the cache unchanged.
		GachaList.Data data = JsonMapper.ToObject<GachaList.Data>(json);
		if(data != null && data.gachaList != null) {
			GachaList.InitData(data);
		}
	}

	// Jsonにして取得
	public static string ToJson() {
		// Serializes the current snapshot through Data.ToJson, an empty string when there is none.
		if(_data == null) {
			return string.Empty;
		}
		return _data.ToJson();
	}
}
