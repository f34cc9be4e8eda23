/*
 * Holds raid event client state and the data shapes exchanged with the server for it. Serializable
 * classes carry event lists, bosses, participants and battle results, and derive values such as
 * remaining time, projected stamina (guts) and decaying combo (bonds). Static state centres on the
 * current RaidEventList and EventInfo, set together by SetRaidEventList, which also stamps the
 * time that IsNeedUpdateRaidEventList measures. The stamina helpers act on that list, so it should
 * be set first. The combo decay rate is read lazily from bonus data once and cached until
 * ResetBondsAttenuate.
 */
namespace ObneRix.Event
{
	public static class Raid
	{
		public const string apiNameCheckRaidEvent = "CheckRaidEvent";
		public const string apiNameGetRaidEventList = "GetRaidEventList";
		public const string apiNameGetEventInfo = "GetEventInfo";
		public const string apiNameGetParticipantList = "GetParticipantList";
		public const string apiNameGetRaidHistoryList = "GetRaidHistoryList";
		public const string apiNameStartRaidBattle = "StartRaidBattle";
		public const string apiNameEndRaidBattle = "EndRaidBattle";
		public const string apiNameGetAllRanking = "GetRaidAllRanking";
		public const string apiNameGetFriendRanking = "GetRaidFriendRanking";
		public const string apiNameRequestRaidHelper = "RequestRaidHelper";

		/// <summary>
		/// Prefab names, turned into resource paths by GetGUIPath.
		/// </summary>
		public const string prefabNameBossList = "RaidBoss_Information";
		public const string prefabNameParticipantList = "RaidParticipant_Information";
		public const string prefabNameBossDetail = "RaidMission_Information";
		public const string prefabNameBossResult = "RaidBoss_Result";
		public const string prefabNameRaidGauge = "RaidGauge";
		public const string prefabNameRaidGaugeGutsOnly = "RaidGaugeGutsOnly";
		public const string prefabNameIconGuts = "IconGuts";
		public const string prefabNameIconBonds = "IconBonds";

		public const string AWS_IMAGE_PATH = "/banner_raid";

		/// <summary>
		/// Keys looked up in RaidEventList.exParam through GetExParamValue and IsContainsExParam.
		/// </summary>
		public const string EX_PARAM_KEY_FORCE_ENCOUNT = "FORCE_ENCOUNT";
		public const string EX_PARAM_KEY_DISCOVERER_IS_FINISHER = "DISCOVERER_IS_FINISHER";
		public const string EX_PARAM_KEY_REWARD_FINISHER_ONLY = "REWARD_FINISHER_ONLY";
		public const string EX_PARAM_KEY_USE_COMBO = "USE_COMBO";

		/// <summary>
		/// Styling that createNameLabel applies to each boss name label: effect offset, effect
		/// colour and local scale.
		/// </summary>
		public static readonly UnityEngine.Vector2 QUESTNAME_DISTANCE = new UnityEngine.Vector2( 2f, 2f );
		public static readonly UnityEngine.Color QUESTNAME_EFFECTCOLOR = new UnityEngine.Color( 0.5372549f, 0.40784314f, 0.17254902f );
		public static readonly UnityEngine.Vector3 QUESTNAME_FONTSIZE = new UnityEngine.Vector3( 22f, 22f, 1f );

		public const uint MAX_GUTS = 10;
		public const uint FULL_GUTS_USE = 3;
		public const uint FULL_GUTS_ATTACK_MAGNI = 4;
		/// <summary>
		/// MAX_BONDS caps raidComboValue in AddRaidComboValue; BONDS_UNIT is the divisor in
		/// GetReinforceCount.
		/// </summary>
		public const int MAX_BONDS = 500;
		public const int BONDS_UNIT = 100;
		public const int BONDS_GAUGE_NUM = 5;
		public const int BONDS_GAUGE_STEP = 5;
		/// <summary>
		/// Default combo decay of 10 points per 5 * 60 = 300 seconds, used when no positive bonus
		/// values override them.
		/// </summary>
		private const int BONDS_ATTENUATE_SEC = 5 * 60;
		private const int BONDS_ATTENUATE_VAL = 10;

		/// <summary>
		/// Cache filled by initBondsAttenuate on first use and cleared by ResetBondsAttenuate.
		/// </summary>
		private static bool _bondsAttenuateInit = false;
		private static int _bondsAttenuateValue = BONDS_ATTENUATE_VAL;
		private static int _bondsAttenuateSeconds = BONDS_ATTENUATE_SEC;

		/// <summary>
		/// Seconds that must pass after SetRaidEventList before IsNeedUpdateRaidEventList reports
		/// true.
		/// </summary>
		private const int LIST_UPDATE_INTERVAL = 30;

		private static System.Collections.Generic.List<uint>	encountMonsterId = new System.Collections.Generic.List<uint>();
		private static RaidEventList	_raidEventList = null;
		private static EventInfo		_eventInfo = null;
		/// <summary>
		/// Starts at MinValue so IsNeedUpdateRaidEventList returns true until the first
		/// SetRaidEventList.
		/// </summary>
		private static System.DateTime	_lastUpdateList = System.DateTime.MinValue;

		[System.FlagsAttribute]
		public enum Tutorial : int
		{
			none_e = 0x00,
			event_e = 0x01,
			mission_e = 0x02,
			lose_e = 0x04,
		}

		[System.SerializableAttribute]
		public class RaidBossInfo
		{
			public ulong			raidBossRealId;
			public int				bossNameId;
			public string			bossName = string.Empty;
			public uint				monsterId;
			public uint				maxHp;
			public uint				restHp;
			public uint				level;
			public uint				useStamina;
			public int				battleCount;
			public uint				flag;
			public string			userName = string.Empty;
			public DateTime			limitDate;
			public DateTime			startDate;
			public int				escapeTime;
			public RewardInfo		rewardInfo;
			public bool				participateFlag = true;

			public string BossName {
				get { return LocalizedData.GetText(700, this.bossNameId.ToString()); }
			}

			/// <summary>
			/// Parsed limitDate minus the adjusted current time, floored at zero, so an expired
			/// boss gives Zero rather than a negative span; e.g. a limit of 10:00 checked at 10:05
			/// gives Zero. A null limitDate gives MaxValue.
			/// </summary>
			public System.TimeSpan RemainTime {
				get { 
					var remainTime = null == this.limitDate ? System.TimeSpan.MaxValue : this.limitDate.Parse() - DateTime.AdjustUtcNow;
					return remainTime > System.TimeSpan.Zero ? remainTime : System.TimeSpan.Zero;
				}
			}

			/// <summary>
			/// True only for a live boss (time left and restHp above 0) whose discoverer bit is
			/// set, with no battles yet and the AlreadyPlayed bit clear. Assigning true sets
			/// AlreadyPlayed, so the getter then returns false; assigning false clears it.
			/// </summary>
			public bool IsNeedPlayAnimation {
				get { 
					Raid.ParticipantFlags flag = (Raid.ParticipantFlags)this.flag;
					if( System.TimeSpan.Zero >= this.RemainTime || 0 == this.restHp )	return false;
					if( false == this.IsDiscoverer ) return false;
					if( 0 < this.battleCount ) return false;
					if( 0 != ( flag & Raid.ParticipantFlags.AlreadyPlayed_e ) ) return false;
					return true;
				}
				set {
					Raid.ParticipantFlags flag = (Raid.ParticipantFlags)this.flag;
					if( true == value ) {
						flag |= Raid.ParticipantFlags.AlreadyPlayed_e;
					} else {
						flag &= ~Raid.ParticipantFlags.AlreadyPlayed_e;
					}
					this.flag = (uint)flag;
				}
			}

			/// <summary>
			/// Bit 0 of flag, the same bit as ParticipantFlags.Discoverer_e.
			/// </summary>
			public bool IsDiscoverer {
				get {
					return ( 1 == ( this.flag & 0x01 ) ) ? true : false;
				}
			}

			/// <summary>
			/// The discoverer may always battle; anyone else needs restHp of at least 2, so at
			/// restHp 1 only the discoverer can.
			/// </summary>
			public bool CanBattle {
				get { return this.IsDiscoverer || 1 < this.restHp; }
			}
		}

		[System.SerializableAttribute]
		public class RaidBossList
		{
			public int		eventCount;
			public int		newEventCount;
			public int		raidBossNum;
			public RaidBossInfo[]	raidBossList;
		}

		[System.SerializableAttribute]
		public class RaidEventList
		{
			public string		raidId;
			public DateTime		endBattleDate;
			public int			raidBossNum;
			public RaidBossInfo[]	raidBossList;
			public uint			eventStamina;
			public uint			maxEventStamina;
			public DateTime		lastUpdateEventStaminaDate;
			public int			staminaRecoverTime;
			public string		exParam;
	        public int			raidComboValue;
	        public DateTime		raidComboDate;
			public int			raidComboAddValue;
	        public uint			subdueCount;
	        public uint			subduePoint;
	        public int			ranking;
			public uint			monsterId = 1;

			public string		pictureInfo = string.Empty;
			public string		bannerTop = string.Empty;
			public string		bannerHistory = string.Empty;
			public string		bannerDetail = string.Empty;
			public string		bannerEventPage = string.Empty;
			public string		bannerRankingAll = string.Empty;
			public string		bannerRankingFriend = string.Empty;
			public int			eventCount;
			public int			newEventCount;
			public RewardInfo	scoreRewardInfo;

			public ButtonInfo[]	buttonInfo;

			public bool IsInSession {
				get { return null != this.endBattleDate && DateTime.AdjustUtcNow < this.endBattleDate.Parse(); } 
			}
		
			/// <summary>
			/// Projects stamina from whole recovery periods since lastUpdateEventStaminaDate,
			/// capped at maxEventStamina, and outputs the wait until the next point, or zero once
			/// the cap is reached. E.g. stamina 2, max 5, period 600 s, 1500 s elapsed: 2 points
			/// recovered, result 4, remain 600 - 300 = 300 s. staminaRecoverTime must be non-zero
			/// or the division throws.
			/// </summary>
			public uint CalcRemainingGutsToRecovery( out System.TimeSpan remain )
			{
				System.TimeSpan dt = DateTime.AdjustUtcNow - this.lastUpdateEventStaminaDate.Parse();
				int sec = (int)dt.TotalSeconds;
				uint recoverGuts = (uint)( sec / this.staminaRecoverTime );
				uint gutsResult = this.eventStamina + recoverGuts;
				remain = System.TimeSpan.Zero;
				if( this.maxEventStamina < gutsResult ) gutsResult = this.maxEventStamina;
				if( this.eventStamina + recoverGuts < this.maxEventStamina ) {
					remain = System.TimeSpan.FromSeconds( this.staminaRecoverTime - ( sec % this.staminaRecoverTime ) );
				}
				return gutsResult;
			}

			/// <summary>
			/// Decay is the number of whole attenuation periods since raidComboDate times the
			/// per-period value; negative elapsed time counts as 0. With the defaults, 660 s
			/// elapsed gives 660 / 300 = 2 periods, so 20.
			/// </summary>
			public int CalcAttenuateComboValue()
			{
				if( null == this.raidComboDate ) {
					return 0;
				}

				initBondsAttenuate();

				System.TimeSpan dt = DateTime.AdjustUtcNow - this.raidComboDate.Parse();
				int sec = (int)dt.TotalSeconds;
				int step = UnityEngine.Mathf.Max( 0, sec ) / _bondsAttenuateSeconds;
				if( 0 > step ) step = 0;
				return step * _bondsAttenuateValue;
			}

			/// <summary>
			/// Stored combo minus current decay, floored at 0, e.g. 150 - 20 = 130.
			/// </summary>
			public int CalcNowComboPercent()
			{
				return UnityEngine.Mathf.Max( 0, this.raidComboValue - this.CalcAttenuateComboValue() );
			}

	        /// <summary>
	        /// The step is clamped to -3..3, added to raidComboValue capped at MAX_BONDS with no
	        /// lower bound, and subtracted from raidComboAddValue floored at 0. E.g. delta 5 with
	        /// value 499 and addValue 2 gives work 3, value 500, addValue 0.
	        /// </summary>
	        public void AddRaidComboValue( int delta )
				{
				int work = 0 < delta ? UnityEngine.Mathf.Min( 3, delta ) : UnityEngine.Mathf.Max( -3, delta );
				this.raidComboValue = UnityEngine.Mathf.Min( this.raidComboValue + work, Raid.MAX_BONDS );
				this.raidComboAddValue = UnityEngine.Mathf.Max( this.raidComboAddValue - work, 0 );
			}

			/// <summary>
			/// Counts bosses with time left and HP above 0, the same test CheckSelectRaidBoss
			/// applies; a null list gives 0. Unlike GetAvailableBossCount, this filters rather than
			/// returning raidBossNum.
			/// </summary>
			public int GetAvailableBossNum()
			{
				int count = 0;
				if( null != this.raidBossList ) {
					foreach( var info in this.raidBossList ) {
						if( System.TimeSpan.Zero >= info.RemainTime || 0 == info.restHp ) continue;
						++count;
					}
				}
				return count;
			}

			/// <summary>
			/// exParam is decoded on every call with '|' and '=' as separators; an empty or null
			/// key returns false with a null value.
			/// </summary>
			public bool GetExParamValue( string key, out string value )
			{
				if( string.IsNullOrEmpty( key ) ) {
					value = null;
					return false;
				}
				System.Collections.Generic.Dictionary<string, string> kvp = CommonUtility.decodeGeneralStrOptionParam( this.exParam, '|', '=' );
				return kvp.TryGetValue( key, out value );
			}

			/// <summary>
			/// Reports only whether the key is present; its value is discarded.
			/// </summary>
			public bool IsContainsExParam( string key )
			{
				string s;
				return this.GetExParamValue( key, out s );
			}

			// Any index outside buttonInfo gives null instead of throwing.
			public ButtonInfo GetButtonInfo( int buttonIdx )
			{
				if( null == this.buttonInfo || 0 > buttonIdx || this.buttonInfo.Length <= buttonIdx ) {
					return null;
				}
				return this.buttonInfo[ buttonIdx ];
			}
		}

		[System.SerializableAttribute]
		public class CheckRaidEventInfo
		{
			public int encount;
			public string raidId;
			public DateTime endBattleDate;
			public uint eventStamina;
			public uint maxEventStamina;
			public uint staminaRecoverTime;
			public DateTime lastUpdateEventStaminaDate;
			public int raidBossNum;
			public RaidBossInfo[] raidBossList;
			public int point;
			public int bonusPoint;
			public int totalPoint;
			public uint scoreRewardInfoNum;
			public RewardInfo[] scoreRewardInfoList;
			public int eventType;
			public string bgId;
		}
	
		/// <summary>
		/// Bits 0 to 2 match the masks 1, 2 and 4 tested by RaidResult.IsDiscoverer, IsMVP and
		/// IsFinisher; AlreadyPlayed_e is the bit RaidBossInfo.IsNeedPlayAnimation sets and clears.
		/// </summary>
		[System.FlagsAttribute]
		public enum ParticipantFlags : uint
		{
			None_e			= 0x00000000,	//!< なし
			Discoverer_e	= (1 << 0),		//!< 発見者
			MVP_e			= (1 << 1),		//!< MVP
			FINISHER_e		= (1 << 2),		//!< フィニッシャー
			AlreadyPlayed_e	= (1 << 30),
		}

		[System.SerializableAttribute]
		public class ParticipantInfo
		{
			public string		gameuserId;
			public ulong		raidBossRealId;
			public int			status;
			public int			battleCount;
			public ulong		totalDamage;
			public string		nickname;
			public int			avatarId;
			public int			level;
			public UserMonsterData.Info	leader;
			public uint			flag;
			public DateTime		createDate;
			public DateTime		lastLoginDate;
		}

		[System.SerializableAttribute]
		public class ParticipantList
		{
			public int participantNum;
			public ParticipantInfo[] participantList;
		}

		[System.SerializableAttribute]
		public class ScoreInfo
		{
			public uint	getScore;
			public uint	totalScore;
			public uint	discoverScore;
			public uint	mvpScore;
			public uint	finisherScore;
			public uint	joinScore;
			public uint	monsterBonusScore;

			/// <summary>
			/// True when the five component scores add up to getScore, e.g. 100 + 0 + 50 + 20 + 30
			/// = 200 matches getScore 200. The sum is uint, so it wraps on overflow.
			/// </summary>
			public bool IsIntegrity
			{
				get
				{
					uint s =
						this.discoverScore +
						this.mvpScore +
						this.finisherScore +
						this.joinScore +
						this.monsterBonusScore;
					return s == this.getScore;
				}
			}

			/// <summary>
			/// Total before this battle; as uint arithmetic, a getScore larger than totalScore
			/// wraps to a large value.
			/// </summary>
			public uint PrevTotalScore
			{
				get { return this.totalScore - this.getScore; }
			}
		}

		[System.SerializableAttribute]
		public class RaidResult
		{
			public int result;
			public UserData.Info oldStatus;
			public UserData.Info status;
			public HelperData.Info helper;
			public int helpCall;
			public uint helperNum;
			public uint damage;
			public RaidBossInfo raidBossInfo;
			public uint getExp;
			public uint scoreRewardInfoNum;
			public RewardInfo[] scoreRewardInfoList;
			public RewardInfo damageRewardInfo;
			public RewardInfo finishRewardInfo;
			public ScoreInfo scoreInfo;
			public int flag;
			public int damageRemaining;
			public int damageRewardTextFlag;
			public int isMaxFriend;
			public string exRate;
	        public int raidComboAddValue;
			public string eventId;
			public LoseType loseType;

			/// <summary>
			/// flag uses the ParticipantFlags layout: bit 1 MVP, bit 0 discoverer, bit 2 finisher.
			/// </summary>
			public bool IsMVP {
				get { return 2 == ( this.flag & 2 ) ? true : false; }
			}

			public bool IsDiscoverer {
				get { return 1 == ( this.flag & 1 ) ? true : false; }
			}

			public bool IsFinisher {
				get { return 4 == ( this.flag & 4 ) ? true : false; }
			}

			public string BossName {
				get { return null != this.raidBossInfo ? LocalizedData.GetText(700, this.raidBossInfo.bossNameId.ToString()) : string.Empty; }
			}
			/// <summary>
			/// Appends " Lv" and the level, e.g. level 30 gives "&lt;name&gt; Lv30".
			/// </summary>
			public string BossNameWithLv {
				get { return null != this.raidBossInfo ? LocalizedData.GetText(700, this.raidBossInfo.bossNameId.ToString()) + " Lv" + this.raidBossInfo.level : string.Empty; }
			}

			/// <summary>
			/// The score accessors return 0 without scoreInfo and cast the uint fields to int.
			/// </summary>
			public int GetScore {
				get { return null != this.scoreInfo ? (int)this.scoreInfo.getScore : 0; }
			}
			public int TotalScore {
				get { return null != this.scoreInfo ? (int)this.scoreInfo.totalScore : 0; }
			}
			public int PrevTotalScore {
				get { return null != this.scoreInfo ? (int)this.scoreInfo.PrevTotalScore : 0; }
			}
			/// <summary>
			/// Gold earned as new money minus old, e.g. 1500 - 1000 = 500; returns 0 when either
			/// status is missing or the new money is 0. The subtraction is uint.
			/// </summary>
			public uint GetGold()
			{
				if( null == this.oldStatus || null == this.status ) return 0;
				if( 0 == this.status.money ) return 0;
				return this.status.money - this.oldStatus.money;
			}

			public int DiscoverScore
			{
				get { return null != this.scoreInfo ? (int)this.scoreInfo.discoverScore : 0; }
			}
			public int ParticipantScore
			{
				get { return null != this.scoreInfo ? (int)this.scoreInfo.joinScore : 0; }
			}
			public int MvpScore
			{
				get { return null != this.scoreInfo ? (int)this.scoreInfo.mvpScore : 0; }
			}
			public int MonsterBonusScore
			{
				get { return null != this.scoreInfo ? (int)this.scoreInfo.monsterBonusScore : 0; }
			}
		}

		[System.SerializableAttribute]
		public class SelectRaidHelperResult
		{
			public int helperNum;
		}

		[System.SerializableAttribute]
		public class RequestRaidHelperResult
		{
			public int helperNum;
	        public int raidComboAddValue;
		}

		public class TransitionParam : EventTransitionParam
		{			
			public int			result = -1;
			public int			helpCall;
			public uint			damage;
			public RaidBossInfo	raidBossInfo;
			public RewardInfo	damageRewardInfo;
			public int			damageRemaining;
			public int			damageRewardTextFlag;
			public uint			getExp;
			public uint			getGold;
			public uint			getScore;
			public uint			getMonsterBonusScore;
			public bool			isEnableMonsterBonus;
			public LoseType		loseType;
		}

		public class RaidHistoryList
		{
			public string		raidId;
			public uint			raidBossMaxNum;
			public uint			raidBossNum;
			public RaidBossInfo[ ]	raidBossList;
		}

		public enum LoseType
		{
			NormalLose_e = 0,
			Retire_e = 1,
			EscapeTimeUp_e = 2,
			EscapeHp1_e = 3,
		}

		/// <summary>
		/// E.g. prefabNameRaidGauge gives "Event/Raid/RaidGauge".
		/// </summary>
		public static string GetGUIPath( string prefabName )
		{
			return string.Format( "Event/Raid/{0}", prefabName );
		}

		/// <summary>
		/// Bonds divided by BONDS_UNIT, clamped to 0..4: 350 gives 3, 500 gives 5 clamped to 4, and
		/// negative values give 0.
		/// </summary>
		public static int GetReinforceCount( int bonds )
		{
			return UnityEngine.Mathf.Clamp( bonds / Raid.BONDS_UNIT, 0, 4 );
		}

		/// <summary>
		/// Restores the defaults and clears the cache flag, so the next CalcAttenuateComboValue
		/// re-reads bonus data.
		/// </summary>
		public static void ResetBondsAttenuate()
		{
			_bondsAttenuateInit = false;
			_bondsAttenuateValue = BONDS_ATTENUATE_VAL;
			_bondsAttenuateSeconds = BONDS_ATTENUATE_SEC;
		}

		/// <summary>
		/// Uses the first entry of the time-filtered ComboGaugeAttenuate bonus list: iParam1 as
		/// points per period and iParam2 as minutes, e.g. iParam2 3 gives 180 seconds. A
		/// non-positive parameter, or no entry, falls back to the default.
		/// </summary>
		private static void initBondsAttenuate()
		{
			if( false == _bondsAttenuateInit ) {
				System.Collections.Generic.List<BonusParamData.Info> list = BonusParamData.GetBonusListWithTimeFilter( BonusParamData.BonusType.ComboGaugeAttenuate_e );
				BonusParamData.Info bonus = null;
				if( null != list && 0 < list.Count ) bonus = list[0];
				if( null != bonus ) {
					_bondsAttenuateValue = ( 0 < bonus.iParam1 ) ? bonus.iParam1 : BONDS_ATTENUATE_VAL;
					_bondsAttenuateSeconds = ( 0 < bonus.iParam2 ) ? bonus.iParam2 * 60 : BONDS_ATTENUATE_SEC;
				} else {
					_bondsAttenuateValue = BONDS_ATTENUATE_VAL;
					_bondsAttenuateSeconds = BONDS_ATTENUATE_SEC;
				}
				_bondsAttenuateInit = true;
			}
		}

		public static RaidEventList GetRaidEventList()
		{
			return _raidEventList;
		}

		public static EventInfo GetEventInfo()
		{
			return _eventInfo;
		}

		/// <summary>
		/// The update time is stamped and the event monster bonus id cleared even for a null list;
		/// only a non-null list sets the bonus id to its raidId.
		/// </summary>
		public static void SetRaidEventList(RaidEventList list, EventInfo eventInfo)
		{
			_raidEventList = list;
			_lastUpdateList = DateTime.AdjustUtcNow;
			_eventInfo = eventInfo;

			EventMonsterBonusData.clearEventId();
			if (null == list) {
				return;
			}
			EventMonsterBonusData.setEventId(list.raidId);
		}
		
		public static bool IsNeedUpdateRaidEventList()
		{
			System.TimeSpan dt = DateTime.AdjustUtcNow - _lastUpdateList;
			return LIST_UPDATE_INTERVAL < dt.TotalSeconds;
		}
	
		/// <summary>
		/// Returns the projected stamina including recovery, or 0 with no list; the time to the
		/// next point is discarded.
		/// </summary>
		public static uint GetNowEventStamina()
		{
			uint result = 0;
			if( null != _raidEventList ) {
				System.TimeSpan remain;
				result = _raidEventList.CalcRemainingGutsToRecovery( out remain );
			}
			return result;
		}

		/// <summary>
		/// Only eventStamina changes; recovery is still counted from the old
		/// lastUpdateEventStaminaDate until RefreshLastUpdateEventStaminaDate restamps it.
		/// </summary>
		public static void SetEventStamina( uint stamina )
		{
			if( null != _raidEventList ) _raidEventList.eventStamina = stamina;
		}

		/// <summary>
		/// Needs a non-null _raidEventList. Writes the adjusted current time as text in "yyyy-MM-dd
		/// HH:mm:ss" form into the date field, creating the date object if absent.
		/// </summary>
		public static void RefreshLastUpdateEventStaminaDate()
		{
			if(_raidEventList.lastUpdateEventStaminaDate == null)
			{
				_raidEventList.lastUpdateEventStaminaDate = new DateTime();
			}
			
			_raidEventList.lastUpdateEventStaminaDate.date = DateTime.AdjustUtcNow.ToString( "yyyy-MM-dd HH:mm:ss" );
		}
		
		/// <summary>
		/// Returns the server-sent raidBossNum unfiltered, or 0 with no list.
		/// </summary>
		public static int GetAvailableBossCount()
		{
			return  null == _raidEventList ? 0 : _raidEventList.raidBossNum;
		}
	
		public static bool IsEncountMonsterId( uint monsterId )
		{
			return encountMonsterId.Contains( monsterId );
		}
	
		/// <summary>
		/// Adds the id once; IsEncountMonsterId searches the list linearly.
		/// </summary>
		public static void SetEncountMonsterId( uint monsterId )
		{
			if( false == IsEncountMonsterId( monsterId ) ) {
				encountMonsterId.Add( monsterId );
			}
		}

		/// <summary>
		/// Time is checked before HP, so an expired boss with 0 HP reports timeout_e; a null boss
		/// also reports timeout_e. Returns true only when no reason was set.
		/// </summary>
		public static bool CheckSelectRaidBoss( RaidBossInfo bossInfo, out EndCheckReason reason )
		{
			reason = EndCheckReason.none_e;
			System.TimeSpan remainTime;
			uint restHp;
			if( null != bossInfo ) {
				remainTime = bossInfo.RemainTime;
				restHp = bossInfo.restHp;
			} else {
				remainTime = System.TimeSpan.Zero;
				restHp = 0;
			}
			if( System.TimeSpan.Zero >= remainTime ) {
				reason = EndCheckReason.timeout_e;
			} else if ( 0 == restHp ) {
				reason = EndCheckReason.finished_e;
			}
			return ( EndCheckReason.none_e == reason );
		}

		/// <summary>
		/// Returns null if GUIManager created no label; otherwise applies the QUESTNAME effect and
		/// scale.
		/// </summary>
		private static UILabel createNameLabel( UnityEngine.GameObject go, string text, UIWidget.Pivot pivot )
		{
			UILabel label = Singleton< GUIManager >.GetInstance().CreateLabel( go, text, pivot );
			if( null != label ) {
				label.effectDistance = Raid.QUESTNAME_DISTANCE;
				label.effectColor = Raid.QUESTNAME_EFFECTCOLOR;
				label.transform.localScale = Raid.QUESTNAME_FONTSIZE;
			}
			return label;
		}

		/// <summary>
		/// Needs child objects "boss_name" and "raidboss_find_base". The balloon x-scale becomes
		/// the label's text width plus 20, capped at 180, e.g. width 100 gives 120; if no label is
		/// made it stays 180. The label text is fitted to 170.
		/// </summary>
		public static UILabel createRaidNameIcon( UnityEngine.Transform trans, string text )
		{
			if( null == trans ) {
				return null;
			}
			UnityEngine.Transform nameSlot = trans.Find("boss_name");
			if( null == nameSlot ) {
				return null;
			}
			float maxWidth = 180.0f;
			float width = maxWidth;
			var label = createNameLabel( nameSlot.gameObject, text, UIWidget.Pivot.Center );
			if( null != label ) {
				width = Utility.GetTextWidth(label) + 20;
				if( maxWidth < width ) width = maxWidth;
				label.transform.localPosition = nameSlot.localPosition;
				Utility.AdjustTextWidth(label, maxWidth - 10f);
			}
			UnityEngine.Transform balloon = trans.Find("raidboss_find_base");
			if( null != balloon ) {
				UnityEngine.Vector3 scale = balloon.transform.localScale;
				scale.x = width;
				balloon.transform.localScale = scale;
			}
			return label;
		}

	}
}
