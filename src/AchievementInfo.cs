/*
 * Keeps achievement mission master data in a static dictionary keyed by mission id and builds
 * localized texts from it. InitMissionList takes a server list, optionally caches it to disk
 * first, unpacks it with ConvertDeflate and rebuilds the dictionary. LoadData reads the cache
 * instead and, only when its saved version matches _dataVersion, feeds it through InitMissionList
 * without saving again. The Create* methods fill a placeholder dictionary from a mission and hand
 * it to createLocalizeText, which looks up a template and substitutes the values.
 */
using System.Collections.Generic;
[System.Serializable]
public class GetAchievementMissionList
{
	public AchievementInfo.MissionList		achievementMission;
	public ManagementPrize.PrizeInfoList	managementPrize;
}

public sealed class AchievementInfo : DataCache
{
	/// <summary>
	/// Type_IsDaily treats a type as daily when 10000000 &lt;= type &lt; 19999999, so the end value
	/// itself is not daily.
	/// </summary>
	public const int TYPE_DAILY_START = 10000000;
	public const int TYPE_DAILY_END = 19999999;

	/// <summary>
	/// Masks tested against Mission.flag; one mission can carry several bits, e.g. flag 0x3 is both
	/// quest and raid.
	/// </summary>
	public const uint FLAG_QUEST = 0x00000001;
	public const uint FLAG_RAID = 0x00000002;
	public const uint FLAG_PvP = 0x00000004;
	public const uint FLAG_RESERVED00 = 0x00000008;

	[System.Serializable]
	public class Mission
	{
		public uint		id;				//!< アチーブメント: ID
		public int		type;			//!< アチーブメント: 種類
		public int		subType;		//!< アチーブメント: 種類 (サブタイプ)
		public string	addInfo;		//!< アチーブメント: 追加情報
		public int		clearCondition;	//!< アチーブメント: クリア条件
		public uint		flag;			//!< アチーブメント: フラグ
		public int		difficulty;		//!< アチーブメント: 難易度
		public int		order;			//!< アチーブメント: 表示順序
		public string	linkParam;		//!< アチーブメント: リンク先パラメータ
		public string	attachData;		//!< アチーブメント: 添付情報
		public string	nameId;			//!< 名称: ID
		public string	conditionId;	//!< 条件: ID
		public string	explanatId;		//!< 説明: ID

		public bool Flag_IsQuest()
		{
			return ( 0 != ( this.flag & FLAG_QUEST ) );
		}

		public bool Flag_IsRaid()
		{
			return ( 0 != ( this.flag & FLAG_RAID ) );
		}

		public bool Flag_IsPvP()
		{
			return ( 0 != ( this.flag & FLAG_PvP ) );
		}

		public bool Type_IsDaily()
		{
			return ( TYPE_DAILY_START <= this.type && this.type < TYPE_DAILY_END );
		}

		/// <summary>
		/// Looks up key "difficulty_N" in text category 1400, e.g. difficulty 2 gives
		/// "difficulty_2".
		/// </summary>
		public string GetDifficultyName()
		{
			return LocalizedData.GetText( 1400, string.Format( "difficulty_{0}", this.difficulty ), true );
		}
	}
	
	[System.Serializable]
	public class MissionList : ObneRix.DataStream.ServerData.MasterDataBase
	{
		public string			info;			//!< アチーブメント情報: 説明
		public int				dataNum;		//!< アチーブメント: データ数
		public Mission[]		dataList;

		public MissionList()
		{
		}

		public MissionList( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context )
		{
		}
	}

	private const string _filename = "AchievementInfo.dat";
	/// <summary>
	/// InitMissionList saves with this version, and LoadData accepts a cached file only when its
	/// version equals it.
	/// </summary>
	private const string _dataVersion = "0.17.17";
	private static string _version = string.Empty;
	private static Dictionary<uint, Mission> _data = new Dictionary<uint, Mission>();

	public static Mission GetMission( uint id )
	{
		if( false == _data.ContainsKey( id ) )	return null;
		return _data[ id ];
	}

	/// <summary>
	/// Values come out in dictionary enumeration order; they are not sorted by Mission.order.
	/// </summary>
	public static Mission[] GetAllMission()
	{
		Mission[] ret;
		ret = new Mission[ _data.Count ];
		_data.Values.CopyTo( ret, 0 );
		return ret;
	}

	/// <summary>
	/// Fills the placeholder keys type, sub_type, clear_condition and add_info. A passed refDic is
	/// cleared and returned as the result; a null mission returns null and leaves refDic untouched.
	/// </summary>
	public static Dictionary<string, string> CreateTextDictionary( Mission mission, Dictionary<string, string> refDic = null )
	{
		var kvp = refDic ?? new Dictionary<string, string>( 8 );
		if( null == mission ) {
			return null;
		}
		kvp.Clear();
		kvp[ "type" ] = mission.type.ToString();
		kvp[ "sub_type" ] = mission.subType.ToString();
		kvp[ "clear_condition" ] = mission.clearCondition.ToString();
		kvp[ "add_info" ] = mission.addInfo;
		return kvp;
	}

	/// <summary>
	/// The difficulty name is joined directly in front of the mission name, with no separator.
	/// </summary>
	public static string CreateMissionNameWithDifficulty( Mission mission, Dictionary<string, string> refDic = null)
	{
		Dictionary<string, string> dic = CreateTextDictionary( mission, refDic );
		if( null == dic || null == mission ) {
			return null;
		}
		return mission.GetDifficultyName() + createLocalizeText( 1400, mission.id, mission.nameId, dic );
	}

	public static string CreateMissionName( Mission mission, Dictionary<string, string> refDic = null)
	{
		Dictionary<string, string> dic = CreateTextDictionary( mission, refDic );
		if( null == dic || null == mission ) {
			return null;
		}
		return createLocalizeText( 1400, mission.id, mission.nameId, dic );
	}
	
	public static string CreateMissionDescription( Mission mission, Dictionary<string, string> refDic = null )
	{
		Dictionary<string, string> dic = CreateTextDictionary( mission, refDic );
		if( null == dic || null == mission ) {
			return null;
		}
		return createLocalizeText( 1410, mission.id, mission.conditionId, dic );
	}

	public static string CreateMissionExplain( Mission mission, Dictionary<string, string> refDic = null )
	{
		Dictionary<string, string> dic = CreateTextDictionary( mission, refDic );
		if( null == dic || null == mission ) {
			return null;
		}
		return createLocalizeText( 1420, mission.id, mission.explanatId, dic );
	}

	/// <summary>
	/// The list is saved in the form it arrived in, before ConvertDeflate; LoadData passes bSave
	/// false so reloading from the cache does not write it again.
	/// </summary>
	public static void InitMissionList( MissionList list, bool bSave = true )
	{
		if( null == list ) {
			return;
		}

		// ここに来た時点で、サーバからきた情報はセーブするように
		if( bSave ) dataSave( _filename, _dataVersion, list, TargetDir.LibraryCaches_e, false );

		// データの展開
		list = list.ConvertDeflate< MissionList >();

		// 展開したものを処理用に展開するように
		_version = list.version;
		// The dictionary is rebuilt from scratch; for a repeated id the first mission is kept and
		// later ones are only logged.
		_data.Clear();
		foreach( Mission itemMission in list.dataList ) {
			if( _data.ContainsKey(itemMission.id) ) {
				Debug.LogError( "Achievement: id {0} is already", itemMission.id );
			} else {
				_data.Add( itemMission.id, itemMission );
			}
		}
	}
	
	/// <summary>
	/// Version is reset first, so after any failed load Version stays empty while _data keeps what
	/// it held before. The size argument is 4 * 1024 * 1024 = 4194304.
	/// </summary>
	public static bool LoadData()
	{
		SaveData saveData;
		MissionList work = null;
		_version = string.Empty;
		saveData = dataLoad( _filename, TargetDir.LibraryCaches_e, 4 * 1024 * 1024 );
		if( null == saveData ) return false;
		if( saveData.version.Equals( _dataVersion ) ) {
			work = deserialize( saveData.data ) as MissionList;
		}
		if( null == work ) return false;
		InitMissionList( work, false );
		return true;
	}
	
	/// <summary>
	/// Uses textId as the key, or the mission id as text when textId is null or empty, e.g. id 42
	/// with no nameId looks up "42". The template found goes through TextConvert.Convert with the
	/// placeholder dictionary.
	/// </summary>
	private static string createLocalizeText( int category, uint achievementId, string textId, Dictionary<string, string> dic )
	{
		if( null == dic || 0 == achievementId ) {
			return string.Empty;
		}
		string id = ( !string.IsNullOrEmpty( textId ) ) ? textId : achievementId.ToString();
		string orgText = LocalizedData.GetText( category, id );
		if( string.IsNullOrEmpty( orgText ) ) {
			return string.Empty;
		}
		return TextConvert.Convert( orgText, dic );
	}

	public static string Version {
		get {
			return _version;
		}
	}
}
