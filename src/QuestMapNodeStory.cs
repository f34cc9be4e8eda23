/*
 * Runs one story-quest node on the quest map. SetQuest reads the quest's unlock state, cleared
 * state and end time, prepares an event-name icon when the event info is valid for this quest, and
 * can build bonus badge icons from the quest's extra parameter. updateNode rotates the badge icons
 * every 1.5 seconds and, for quests with an end time, switches the name label between the quest
 * name and a remaining-time text every 3 seconds. Badge and arrow prefabs come from a static cache
 * that PreloadQuestMapNode fills and UnloadQuestMapNode clears.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class QuestMapNodeStory : QuestMapNode
{
	private const string QuestMapPath = "Prefabs/UI/Questmap_icons/";
	private const float NEXT_DISP_TIME = 3f; // QuestName
	private const float BADGE_DISP_TIME = 1.5f; // QuestBadge
	
	private const string ARROW_PREFAB = "QuestMapArrow";
	
	/// <summary>
	/// The event-name icon and every badge icon share this local position, so they sit on the same
	/// spot and displayBadge shows only one at a time.
	/// </summary>
	private static readonly Vector3 BADGE_ICON_POS = new Vector3(-40f, -40f, -5f);
	
	public QuestMapNodeStory nextQuest;
	public QuestMapNodeStory prevQuest;
	public GameObject nextRoute;
	public GameObject prevRoute;
	
	protected QuestBadge badge;
	protected QuestName questName;
	protected bool isUnlock;
	protected bool isCleared;
	protected UILabel questNameLabel;
	protected ObneRix.Event.EventInfo eventInfo;
	protected bool validEventInfo;
	protected string duringEventText;

	/// <summary>
	/// MaxValue means the quest has no end time; any earlier value turns on the name/remaining-time
	/// switching.
	/// </summary>
	protected DateTime endDateTime = DateTime.MaxValue;
	
	protected string questId;
	protected QuestIconResource iconResource;
	protected GameObject eventNameIcon;

	public bool IsUnlock {
		get {
			return this.isUnlock;
		}
	}

	public QuestData.Info QuestInfo {
		get { return this.GetNodeInfo<QuestData.Info>(); }
	}
	public string QuestId {
		get {
			var info = this.GetNodeInfo<QuestData.Info>();
			return (null == info) ? null : info.questId;
		}
	}
	public string MapId {
		get {
			var info = this.GetNodeInfo<QuestData.Info>();
			return (null == info) ? null : info.mapId;
		}
	}

	/// <summary>
	/// Reads the questId field, so SetQuest sets questId before it calls setupEventInfo.
	/// </summary>
	protected bool checkValidEventInfo(){
		if(this.eventInfo == null){
			return false;
		}
		return this.eventInfo.checkValidEventInfo( questId );
	}

	public void SetQuest(QuestData.Info qInfo, bool isShowBadge, ObneRix.Event.EventInfo eventInfo, QuestIconResource iconResource)
	{
		this.nodeInfo = qInfo;

		string exParam;
		// Besides the unlock flag, this fills endDateTime and returns exParam, the encoded bonus
		// list that initQuestBadge decodes.
		this.isUnlock = UserQuestData.IsQuestEnable(qInfo.questId, out this.endDateTime, out exParam);
		this.isCleared = UserQuestData.IsQuestCleared(qInfo.questId);
		this.Enabled = this.isUnlock;

		this.eventInfo = eventInfo;
		this.questId = qInfo.questId;
		this.iconResource = iconResource;
		// Must run before initQuestBadge, which checks eventNameIcon to decide whether a badge
		// object is needed at all.
		this.setupEventInfo();

		if(isShowBadge){
			this.initQuestBadge(exParam);
		}

		// questName is created only for quests with an end time; displayName returns early while
		// it is null.
		if(DateTime.MaxValue > this.endDateTime) {
			this.questName = new QuestName();
		}
	}

	/// <summary>
	/// Any earlier icon is destroyed first, so repeated calls through refreshNode leave only one
	/// icon. The text uses the key for this event type and falls back to the plain key. The new
	/// icon starts hidden, and displayBadge shows it in turn.
	/// </summary>
	private void setupEventInfo(){
		// 仮の合わない情報を削除
		if(null != this.eventNameIcon) {
			GameObject.Destroy(this.eventNameIcon);
			this.eventNameIcon = null;
		}

		//クエストの復刻情報処理
		if(this.eventInfo != null){
			this.validEventInfo = this.checkValidEventInfo();
			if(this.validEventInfo){
				//クエスト名リストに表示する復刻テキストの準備(状態が変わりうるので此処で)
				this.duringEventText = TxtLib.getStringWithEnumWithKeyPriority(
						TxtLib.Lib.QuestMenuLib,
						 "duringEvent" + "_" + this.eventInfo.getEventTypeString(),
						 "duringEvent" );
			}
		}else{
			this.validEventInfo = false;
		}

		//イベント情報アイコンの生成
		if(this.validEventInfo){
			this.eventNameIcon = this.iconResource.createIcon("raidname");
			if(null != this.eventNameIcon) {
				ObneRix.Event.Raid.createRaidNameIcon(this.eventNameIcon.transform, this.duringEventText);

				// The local scale is saved and restored because reparenting a Unity transform
				// keeps its world scale, which can change the local scale.
				var scale = this.eventNameIcon.transform.localScale;
				this.eventNameIcon.transform.parent = this.transform;
				this.eventNameIcon.transform.localPosition = BADGE_ICON_POS;
				this.eventNameIcon.transform.localScale = scale;
				VersionUtility.SetActiveSelf(this.eventNameIcon, false);
			}
		}
	}

	public override void refreshNode(){
		setupEventInfo();
	}

	public void SetQuestLabel(UILabel label)
	{
		this.questNameLabel = label;
	}
	
	/// <summary>
	/// Returns without making an arrow when the prefab was never cached (this is logged) or when it
	/// was cached as null.
	/// </summary>
	public void SetArrow()
	{
		GameObject prefab;
		if (!prefabObject.TryGetValue(ARROW_PREFAB, out prefab)) {
			Debug.LogError("{0} was not loaded", ARROW_PREFAB);
			return ;
		}
		if (null == prefab) {
			return ;
		}
		
		GameObject arrow = Instantiate(prefab) as GameObject;
		Transform trans = arrow.transform;
		trans.parent = this.transform;
		trans.localScale = prefab.transform.localScale;
		trans.localRotation = prefab.transform.localRotation;
		trans.localPosition = prefab.transform.localPosition;
	}

	/// <summary>
	/// Each BonusType name becomes the cache key, and these keys match the exParam keys that
	/// initQuestBadge looks up. BONUS_PREFAB is indexed by the enum value, so the two must stay in
	/// the same order. Keys that are already cached are not loaded again.
	/// </summary>
	public static void PreloadQuestMapNode()
	{
		ResourceManager instance = Singleton<ResourceManager>.GetInstance();
		foreach(BonusType b in Enum.GetValues(typeof(BonusType))) {
			if ((int)b >= BONUS_PREFAB.Length) {
				Debug.LogError("{0} not supported", b.ToString());
				continue ;
			}
			string key, fileName;
			key = b.ToString();
			fileName = BONUS_PREFAB[(int)b];
			if (!prefabObject.ContainsKey(key)) {
				prefabObject.Add(key, instance.LoadObject(QuestMapPath, fileName) as GameObject);
			}
		}
		if (!prefabObject.ContainsKey(ARROW_PREFAB)) {
			prefabObject.Add(ARROW_PREFAB, instance.LoadObject(QuestMapPath, ARROW_PREFAB) as GameObject);
		}
	}
	
	public static void UnloadQuestMapNode()
	{
		prefabObject.Clear();
	}

	/// <summary>
	/// Returns null if the arrow prefab was not preloaded or was loaded as null.
	/// </summary>
	public static QuestMapArrowSetting GetArrowSetting()
	{
		GameObject prefab;
		if (prefabObject.TryGetValue(ARROW_PREFAB, out prefab)
		    && prefab != null) {
			return prefab.GetComponent<QuestMapArrowSetting>();
		}
		return null;
	}

	/// <summary>
	/// With no event icon and no exParam, badge stays null. With only an event icon, badge exists
	/// but its icons stay null, so displayBadge cycles just that icon. TEXT and BANNER pairs get no
	/// icon, and keys missing from the cache are skipped.
	/// </summary>
	private void initQuestBadge(string exParam)
	{
		int index = 0;
		GameObject badgeIcon = null;
		if(null == this.eventNameIcon &&
			string.IsNullOrEmpty(exParam)) {
			return ;
		}
		this.badge = new QuestBadge();
		if(string.IsNullOrEmpty(exParam)) {
			return ;
		}

		this.badge.param = ObneRix.Utility.DecodeStringParam(exParam);
		this.badge.icons = new GameObject[this.badge.param.Length];

		Transform trans;
		GameObject prefab;
		UILabel iconLabel;
		float value;
		bool rt;
		foreach(KeyValuePair<string, string> pair in this.badge.param) {
			//ここでやるのどうかとおもう。ドロップとボード違うんじゃない？数値違うだけだから確かに同じでいいか
			if("TEXT" == pair.Key || "BANNER" == pair.Key){
				continue;
			}
			if(!prefabObject.TryGetValue(pair.Key, out prefab)) {
				Debug.LogError("not found prefab = {0}", pair.Key);
				continue;
			}
			badgeIcon = Instantiate(prefab) as GameObject;
			trans = badgeIcon.transform;
			trans.parent = this.transform;
			trans.localScale = Vector3.one;
			trans.localPosition = BADGE_ICON_POS;
			trans = trans.Find("Label");
			if(null == trans) {
				Destroy(badgeIcon);
				continue;
			}
			iconLabel = trans.gameObject.GetComponent<UILabel>();
			if(null == iconLabel) {
				Destroy(badgeIcon);
				continue;
			}
			value = 0f;
			// For DROP, only the part before the first '&' is parsed. Any key not listed here
			// fails, and its icon is destroyed.
			switch(pair.Key){
			case "DROP":
				string[] votes = pair.Value.Split('&');
				rt = float.TryParse(votes[0], out value);
				break;
			case "STAMINA":
			case "MONEY":
			case "EXP":
				rt = float.TryParse(pair.Value, out value);
				break;
			default:
				rt = false;
				break;
			}
			if(!rt) {
				Debug.LogError("exParam error:{0} => {1}", pair.Key, pair.Value);
				Destroy(badgeIcon);
				continue;
			}
			// Parameters are hundredths. For example, 150 becomes 1.5 and is shown as "1.5", and
			// 200 becomes 2 and is shown as "2".
			value /= 100f;
			//端数があれば小数第一位までの表記、なければ整数表記
			iconLabel.text = ((0<(value%1)) ? value.ToString("#0.#") : value.ToString("##"));
			// Slots in icons stay null when a pair is skipped or fails to parse; index only advances
			// for badges that were kept, and icons is trimmed to index after the loop.
			this.badge.icons[index++] = badgeIcon;
			VersionUtility.SetActiveSelf(badgeIcon, false);
		}
		// Trims icons to the badges that were kept, so displayBadge counts only those.
		Array.Resize(ref this.badge.icons, index);
	}

	// Badge
	private void displayBadge()
	{
		// A dispIndex of -1 means nothing is shown yet: the first call shows icon 0 at once, and
		// later calls advance only after 1.5 s have built up. The event-name icon is added as the
		// last slot only when duringEventText is set. For example, two badges plus the event icon
		// give a total of 3, and the index cycles 0, 1, 2, 0, hiding the previous icon and showing
		// the next.
		if(null == this.badge) {
			return ;
		}
		if(0 <= this.badge.dispIndex) {
			if(!this.updateTime(ref this.badge.dispTime, BADGE_DISP_TIME)) {
				return ;
			}
		}
		int total = (null != this.badge.icons) ? this.badge.icons.Length : 0;
		bool isActiveEventNameIcon;
		if(null != this.eventNameIcon &&
			!string.IsNullOrEmpty(this.duringEventText)){	//これが表示されて無い状態はつかわない
			total++;
			isActiveEventNameIcon = true;
		}else{
			isActiveEventNameIcon = false;
		}
		if(0 >= total) {
			return ;
		}
		//複写元に要素を足すと参照先のQuestIconResourceの内容も破壊するのでコピーをとる
		var icons = new GameObject[total];
		if(null != this.badge.icons){
			Array.Copy(this.badge.icons, icons, this.badge.icons.Length);
		}
		if(isActiveEventNameIcon){
			icons[total-1] = this.eventNameIcon;
		}

		GameObject prevIcon;
		if(0 <= this.badge.dispIndex &&
		   total > this.badge.dispIndex) {
			prevIcon = icons[this.badge.dispIndex];
		} else {
			prevIcon = null;
		}
		if(0 <= this.badge.dispIndex) {
			this.badge.dispIndex = (this.badge.dispIndex + 1) % total;
		} else {
			this.badge.dispIndex = 0;
		}
		GameObject nextIcon = icons[this.badge.dispIndex];
		if(prevIcon != nextIcon) {
			if(null != prevIcon) {
				VersionUtility.SetActiveSelf(prevIcon, false);
			}
			VersionUtility.SetActiveSelf(nextIcon, true);
		} else if(!VersionUtility.IsActiveSelf(nextIcon)) {
			VersionUtility.SetActiveSelf(nextIcon, true);
		}
	}
	
	// QuestName
	private void displayName()
	{
		// names holds the quest name and, when there is an end time, the remaining-time text, so
		// index is 1 or 2. The first call shows the name at once. After that the label changes
		// only every 3 s, so the time text on screen is the one computed at the moment of the
		// switch.
		if(null == this.questNameLabel || null == this.questName) {
			return ;
		}
		string[] names = new string[2];
		int index = 0;
		names[index++] = this.QuestInfo.Name;
		if(DateTime.MaxValue != endDateTime) {
			names[index++] = this.convertRemain(endDateTime);
		}
		if(0 <= this.questName.dispIndex) {
			if(!this.updateTime(ref this.questName.dispTime, NEXT_DISP_TIME)) {
				return ;
			}
			this.questName.dispIndex = (this.questName.dispIndex + 1) % index;
		} else {
			this.questName.dispIndex = 0;
		}
		this.questNameLabel.text = names[this.questName.dispIndex];
	}
	
	/// <summary>
	/// Subtracts the period instead of resetting, so time left over carries into the next period.
	/// For example, 3.02 s built up against 3 s leaves 0.02.
	/// </summary>
	private bool updateTime(ref float nowTime, float dispTime)
	{
		nowTime += Time.deltaTime;
		if(nowTime >= dispTime) {
			nowTime -= dispTime;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Uses the largest non-zero unit. For example, 2 days 5 h shows the day text with 2, and 3 h
	/// 20 m shows hours and minutes. Under a minute it shows the end-soon text, and a negative span
	/// shows time over. A positive span below one whole second matches no branch and gives an empty
	/// string.
	/// </summary>
	private string convertRemain(DateTime endTime)
	{
		TimeSpan time = endTime 
							- ObneRix.DateTime.AdjustUtcNow;
		if(0 < time.Days) {
			return string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.QuestMenuLib, "timeRemainWithDay"), time.Days);
		} else if(0 < time.Hours) {
			return string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.QuestMenuLib, "timeRemainWithHourWithMinute"), time.Hours, time.Minutes);
		} else if(0 < time.Minutes) {
			return string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.QuestMenuLib, "timeRemainWithMinute"), time.Minutes);
		} else if(0 < time.Seconds) {
			return string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.QuestMenuLib, "timeRemainEndSoon"));
		} else if(0 > time.TotalSeconds) {
			return string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.QuestMenuLib, "timeOver"));
		}
		return string.Empty;
	}
	
	protected override void awakeNode()
	{
	}
	
	protected override void updateNode()
	{
		this.displayBadge();
		this.displayName();
	}
	
	/// <summary>
	/// Destroys the icons this node created and nulls badge, so displayBadge returns at once on any
	/// later call.
	/// </summary>
	protected override void destroyNode()
	{
		if(null != this.eventNameIcon) {
			GameObject.Destroy(this.eventNameIcon);
			this.eventNameIcon = null;
		}
		if(null != this.badge && null != this.badge.icons) {
			foreach(GameObject icon in this.badge.icons) {
				if(null != icon) {
					Destroy(icon);
				}
			}
			this.badge.param = null;
			this.badge.icons = null;
		}
		this.badge = null;
	}

	private enum BonusType
	{
		DROP,
		STAMINA,
		MONEY,
		EXP,
	}

	/// <summary>
	/// Shared by all nodes. Keys are the BonusType names plus the arrow prefab name, and a failed
	/// load is stored as null.
	/// </summary>
	private static Dictionary<string, GameObject> prefabObject = new Dictionary<string, GameObject>();
	private static readonly string[] BONUS_PREFAB = new string[] {
		"bonus_drops",
		"bonus_stamina",
		"bonus_coins",
		"bonus_exp"
	};
	
	protected class QuestName
	{
		public float dispTime;
		/// <summary>
		/// -1 marks that nothing has been displayed yet, which makes the first display happen
		/// without waiting.
		/// </summary>
		public int dispIndex = -1;
	}
	
	protected class QuestBadge
	{
		/// <summary>
		/// The decoded exParam pairs. icons holds only the badges that were kept, in display order.
		/// </summary>
		public KeyValuePair<string, string>[] param;
		public float dispTime;
		public int dispIndex = -1;
		public GameObject[] icons;
	}
}
