/*
 * Keeps a static in-memory cache of the user's owned monsters, keyed by owned id. SetMonsterData
 * fills it from a session-key deflated server response, and Apply fills it from plain JSON.
 * AddMonsterData and RemoveMonster change single entries. Every stored Info first passes through
 * InitMonsterInfo, which attaches master data and computes attack, defense and hp from level and
 * arousal; Info then derives names, skill IDs, scaled stats and equipment effects from those
 * fields. Two per-master-id count dictionaries are built lazily and must be reset whenever the
 * cache changes. The class also builds the library list from all master monsters plus discovery
 * flags, and serializes the cache back to JSON.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using ObneRix;
using LitJson;

/// <summary>
/// モンスターデータレスポンス
/// </summary>
public static class UserMonsterData
{
	/// <summary>
	/// One owned monster. Server fields are deserialized directly, while attack, defense, hp and
	/// mstData are only valid after InitMonsterInfo has run on the instance.
	/// </summary>
	[System.Serializable]
	public class Info
	{
		public ulong id;									// 所有モンスターID (グローバル)
		public string uid;								// ユーザーID
		public uint monsterId;						// モンスターマスター上のID
		public int level;								// レベル
		public int exp;									// 経験値
		/// <summary>
		/// A value of -1 here or in skillIdUse means "use the master's skill"; the SkillIdLeader
		/// and SkillUseID properties resolve it.
		/// </summary>
		public int skillIdLeader;						// リーダースキル
		public int skillIdUse;							// 使用可能スキル
		public uint skillLvUse;							// Lv.
		public uint skillExpUse;						// 経験値
		public int hpPlus = 0;							// HP加算値
		public int atkPlus = 0;							// 攻撃力加算値
		public int defPlus = 0;							// 防御力加算値
		public int arousal;								// 覚醒回数
		public bool favorite;							// 殿堂入り
		public ObneRix.DateTime createDate;				// 作成日付
		/// <summary>
		/// Stays null until InitMonsterInfo runs; Name and the equipment methods read it.
		/// </summary>
		public MonsterData.Info mstData;				// マスターデータ
		public uint attack;								// 攻撃力
		public uint defense;							// 防御力
		public uint hp;									// HP
		public bool disableInfo;						// モンスター図鑑で未入手のモンスターの情報

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public Info()
		{
			disableInfo = false;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="from">生成元の情報</param>
		public Info(Info from)
		{
			// A null source leaves every field at its type default.
			if (from == null) {
				return;
			}

			this.id = from.id;
			this.uid = from.uid;
			this.monsterId = from.monsterId;
			this.level = from.level;
			this.exp = from.exp;
			this.skillIdLeader = from.skillIdLeader;
			this.skillIdUse = from.skillIdUse;
			this.skillLvUse = from.skillLvUse;
			this.skillExpUse = from.skillExpUse;
			this.favorite = from.favorite;
			// A new ObneRix.DateTime is constructed from the source date instead of reusing the
			// reference, whereas mstData on the next line is the same object as the source's.
			this.createDate = new ObneRix.DateTime(from.createDate);
			this.mstData = from.mstData;
			this.attack = from.attack;
			this.defense = from.defense;
			this.hp = from.hp;
			this.arousal = from.arousal;
			this.disableInfo = from.disableInfo;
		}

		/// <summary>
		/// Builds a non-owned view of a friend's monster: owned id 0, empty uid, skillExpUse 0,
		/// createDate null. Master data and stats are taken as the friend record holds them, so
		/// InitMonsterInfo(FriendData.MonsterInfo) must already have filled them for them to be
		/// meaningful.
		/// </summary>
		public Info(/* readonly */ FriendData.MonsterInfo src) 
		{
			if (src == null) {
				return;
			}

			this.mstData			= src.mstData;
			{
				this.id				= 0;
				this.uid			= string.Empty;
				this.monsterId		= (uint)src.monsterId;
				this.level			= (int)src.level;
				this.exp			= (int)src.exp;
				this.attack			= src.attack;
				this.defense		= src.defense;
				this.hp				= src.hp;
				this.skillIdLeader	= src.skillIdLeader;
				this.skillIdUse		= src.skillIdUse;
				this.skillLvUse		= (uint)src.skillLvUse;
				this.skillExpUse	= 0;
				this.arousal		= (int)src.arousal;
				this.disableInfo	= false;
			}
		}

		/// <summary>
		/// モンスターが持ってるスキルを返す
		/// モンスターが持ってるスキルがない場合はマスターのスキルを返す
		/// </summary>
		/// <returns>The skill I.</returns>
		public int SkillUseID {
			get {
				// -1 falls back to the master skill when the master exists and has a positive id,
				// otherwise 0; any other negative value is clamped to 0. Example: skillIdUse -1
				// with master 12 gives 12; -5 gives 0; 7 gives 7.
				if(skillIdUse == -1){
					if(mstData != null && mstData.skillIdUse > 0){
						return mstData.skillIdUse;
					}else{
						return 0;
					}
				}
				return ( skillIdUse < 0 ) ? 0 : skillIdUse;
			}

			// Stores the raw value, so assigning -1 restores the master fallback.
			set {
				skillIdUse = value;
			}
		}

		/// <summary>
		/// モンスターが持ってるスキルを返す
		/// モンスターが持ってるスキルがない場合はマスターのスキルを返す
		/// </summary>
		/// <returns>The skill I.</returns>
		public int SkillIdLeader {
			get {
				// Same resolution as SkillUseID: for example -1 with master leader skill 0 gives
				// 0, and -3 gives 0.
				if(skillIdLeader == -1){
					if(mstData != null && mstData.skillIdLeader > 0){
						return mstData.skillIdLeader;
					}else{
						return 0;
					}
				}
				return ( skillIdLeader < 0 ) ? 0 : skillIdLeader;
			}
			
			set {
				skillIdLeader = value;
			}
		}

		/// <summary>
		/// 名前を取得する
		/// </summary>
		/// <returns>The name I.</returns>
		public string Name {
			get {
				// Dereferences mstData without a check; InitMonsterInfo substitutes an empty
				// master record when lookup fails, so this only throws on instances that never
				// went through it.
				return mstData.Name + MonsterData.GetArousalString(arousal);
			}
		}

		/// <summary>
		/// HPを算出する
		/// </summary>
		/// <returns>The HP.</returns>
		public uint getMainHP(float addMagni=0f)
		{
			// MainHPMagni is 1, so hp 100 with addMagni 0.25 gives calcParam(100, 1, 0.25) = 125.
			return calcParam(hp, UserMonsterData.MainHPMagni, addMagni);
		}
		/// <summary>
		/// 攻撃力を算出する
		/// </summary>
		/// <returns>The attack.</returns>
		public uint getMainAttack(float addMagni=0f)
		{
			return calcParam(attack, UserMonsterData.MainAttackMagni, addMagni);
		}
		/// <summary>
		/// 防御力を算出する
		/// </summary>
		/// <returns>The defence.</returns>
		public uint getMainDefence(float addMagni=0f)
		{
			return calcParam(defense, UserMonsterData.MainDefenceMagni, addMagni);
		}
		/// <summary>
		/// サブHPを算出する
		/// </summary>
		/// <returns>The HP.</returns>
		public uint getSubHP(float addMagni=0f)
		{
			// The sub-stat getters return 0 whatever addMagni is.
			return 0;
		}
		/// <summary>
		/// サブ攻撃力を算出する
		/// </summary>
		/// <returns>The attack.</returns>
		public uint getSubAttack(float addMagni=0f)
		{
			return 0;
		}
		/// <summary>
		/// サブ防御力を算出する
		/// </summary>
		/// <returns>The defence.</returns>
		public uint getSubDefence(float addMagni=0f)
		{
			return 0;
		}

		/// <summary>
		/// 武具の効果を取得する(属性による変動あり)
		/// </summary>
		/// <returns><c>true</c>, if equip effect was checked, <c>false</c> otherwise.</returns>
		/// <param name="atk">Atk.</param>
		/// <param name="def">Def.</param>
		/// <param name="_hp">Hp.</param>
		/// <param name="addMagni">Add magni.</param>
		public bool getEquipEffectTypeA(Info wearers, out uint atk, out uint def, out uint _hp, float addMagni=0f)
		{
			// checkEquipEffect zeroes all three outputs first, so a false return leaves atk, def
			// and _hp at 0.
			if(!checkEquipEffect(out atk, out def, out _hp)){
				return false;
			}

			// 装着モンスターによる倍率
			float magni = this.getEquipMagnification(wearers);
			// Example: attack 200 worn by a same-attribute monster gives calcParam(200, 1.5, 0) =
			// 300.
			atk	= calcParam(attack, magni, addMagni);
			def	= calcParam(defense, magni, addMagni);
			_hp	= calcParam(hp, magni, addMagni);

			return true;
		}
		/// <summary>
		/// 武具の効果を取得する(指定モンスターにより加算や倍加がされる)
		/// </summary>
		/// <returns><c>true</c>, if equip effect was checked, <c>false</c> otherwise.</returns>
		/// <param name="atk">Atk.</param>
		/// <param name="def">Def.</param>
		/// <param name="_hp">Hp.</param>
		/// <param name="addMagni">Add magni.</param>
		public bool getEquipEffectTypeC(Info wearers, out uint atk, out uint def, out uint _hp, out float sTime, float addMagni=0f)
		{
			// Assigned before any early return so every path sets the out parameter; callers read
			// 0 on failure.
			sTime = 0.0f;

			if(!checkEquipEffect(out atk, out def, out _hp)){
				return false;
			}
			// This effect applies only when the master lists boost monster ids and the wearer's
			// master monsterId, not its owned id, is among them.
			if (mstData.equipBoostMonsterIds == null) {
				return false;
			}
			if(wearers == null){
				return false;
			}

			if(Array.Exists<uint>(mstData.equipBoostMonsterIds, id => id == wearers.monsterId) == false){
				return false;
			}
			// equipBoostStatus is decoded into a key/value dictionary using '|' and '=' as
			// separators; only the keys atk, def, hp and skill are read.
			Dictionary<string, string> effects = CommonUtility.decodeGeneralStrOptionParam( mstData.equipBoostStatus, '|','=' );
			string val;
			// uint.TryParse writes 0 on a parse failure, and a missing key keeps the 0 from
			// checkEquipEffect. These values are used as-is, without magnification or addMagni.
			if( effects.TryGetValue( "atk", out val ) ){
				uint.TryParse( val, out atk );
			}
			if( effects.TryGetValue( "def", out val ) ){
				uint.TryParse( val, out def );
			}
			if( effects.TryGetValue( "hp", out val ) ){
				uint.TryParse( val, out _hp );
			}
			if( effects.TryGetValue( "skill", out val ) ){
				float.TryParse( val, out sTime );
			}

			return true;
		}

		/// <summary>
		/// 武具の効果を取得する(新、旧の効果を加算して返す)
		/// </summary>
		/// <param name="wearers"></param>
		/// <param name="atkRet"></param>
		/// <param name="defRet"></param>
		/// <param name="hpRet"></param>
		/// <param name="addMagni"></param>
		/// <returns>スキル時間の最大値</returns>
		public float getEquipEffect(Info wearers, out uint atkRet, out uint defRet, out uint hpRet, float addMagni = 0f){
			// Adds the attribute-scaled effect (TypeA) and the boost-list effect (TypeC). Example:
			// TypeA attack 300 plus TypeC attack 100 gives atkRet 400. Only TypeC supplies the
			// returned skill time.
			atkRet = 0;
			defRet = 0;
			hpRet = 0;
			uint atk;
			uint def;
			uint hp;
			if (this.getEquipEffectTypeA(wearers, out atk, out def, out hp, 0f)){
				atkRet = atkRet + atk;
				defRet = defRet + def;
				hpRet = hpRet + hp;
			}
			float sTime;
			// TypeC assigns sTime on every path, so the value returned below is 0 when TypeC does
			// not apply.
			if (this.getEquipEffectTypeC(wearers, out atk, out def, out hp, out sTime, 0f)){
				atkRet = atkRet + atk;
				defRet = defRet + def;
				hpRet = hpRet + hp;
			}
			return sTime;
		}

		/// <summary>
		/// 装備加速を取得する
		/// </summary>
		/// <returns>The equip haste.</returns>
		/// <param name="wearers">Wearers.</param>
		public float getEquipHaste(Info wearers){
			uint atk;
			uint def;
			uint hp;
			float sTime;
			// Reads only the TypeC skill time; the stat outputs are discarded.
			if (this.getEquipEffectTypeC(wearers, out atk, out def, out hp, out sTime, 0f)){
				return sTime;
			}else{
				return 0.0f;
			}
		}
		
		/// <summary>
		/// パラメーター値を小数点第３位で切り捨て、整数に切り上げて返す
		/// </summary>
		/// <returns>The param.</returns>
		/// <param name="value">Value.</param>
		private uint calcParam(uint value, float def, float add)
		{
			// The product value × (def + add) goes through Utility.ToRoundDown with 2 digits, then
			// Utility.CustomCeil, and the result is cast to uint. The summary describes truncation
			// past two decimals then rounding up, for example 101 × 0.5 = 50.5 giving 51.
			double calcVal = Utility.ToRoundDown( ((float)value) * (def + add), 2);

			return (uint)Utility.CustomCeil((float)calcVal);

		}

		/// <summary>
		/// 武具の効果が有効かを調べる
		/// </summary>
		/// <returns><c>true</c>, if equip effect was checked, <c>false</c> otherwise.</returns>
		/// <param name="atk">Atk.</param>
		/// <param name="def">Def.</param>
		/// <param name="_hp">Hp.</param>
		private bool checkEquipEffect(out uint atk, out uint def, out uint _hp)
		{
			atk = 0;
			def = 0;
			_hp = 0;
			
			// The effect is invalid without master data, or when the master's special parameter
			// marks equipment as having no effect.
			if(mstData == null) {
				return false;
			}
			if(mstData.SpecialParam_IsEquipmentNoEffect() == true) {
				return false;
			}

			return true;

		}

		/// <summary>
		/// 着用モンスターの属性から倍率を算出
		/// </summary>
		/// <returns>The equip magnification.</returns>
		/// <param name="wearers">Wearers.</param>
		private float getEquipMagnification(Info wearers)
		{
			if (wearers == null) {
				return 0f;
			}

			if (wearers.mstData == null || this.mstData == null) {
				return 0f;
			}
			
			float magni = 0f;
			// Same attribute is tested before weakness, so a same-attribute pair always gets 1.5.
			if(wearers.mstData.attribute == this.mstData.attribute){
				// 同一属性は3/2倍
				magni = 1.5f;
			}else if(ObneRixAttr.CheckWeak(mstData.attribute, wearers.mstData.attribute)){
				// マスター属性が着用者属性に弱い場合は1/2倍
				magni = 0.5f;
			}else{
				// それ以外は等倍
				magni = 1f;
			}

			return magni;

		}
		/// <summary>
		/// Writes a fixed subset of fields: hpPlus, atkPlus, defPlus, arousal and disableInfo are
		/// not emitted, and createDate and mstData are skipped when null. hp is last with no
		/// trailing comma, so any field added must keep that comma layout valid.
		/// </summary>
		public string ToJson()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("{");
			sb.Append("\"id\":" + this.id + ",");
			sb.Append("\"uid\":\"" + this.uid + "\",");
			sb.Append("\"monsterId\":" + this.monsterId + ",");
			sb.Append("\"level\":" + this.level + ",");
			sb.Append("\"exp\":" + this.exp + ",");
			sb.Append("\"skillIdLeader\":" + this.skillIdLeader + ",");
			sb.Append("\"skillIdUse\":" + this.skillIdUse + ",");
			sb.Append("\"skillLvUse\":" + this.skillLvUse + ",");
			sb.Append("\"skillExpUse\":" + this.skillExpUse + ",");
			// Written as literal true/false because concatenating a C# bool produces
			// "True"/"False", which is not JSON.
			if(this.favorite == true) {
				sb.Append("\"favorite\":true,");
			}
			else {
				sb.Append("\"favorite\":false,");
			}
			if(this.createDate != null) {
				sb.Append("\"createDate\":" + this.createDate.ToJson() + ",");
			}
			if(this.mstData != null) {
				// mstData is serialized by LitJson's JsonMapper.
				sb.Append("\"mstData\":" + JsonMapper.ToJson(this.mstData) + ",");
			}
			sb.Append("\"attack\":" + this.attack + ",");
			sb.Append("\"defense\":" + this.defense + ",");
			sb.Append("\"hp\":" + this.hp);
			sb.Append("}");

			return sb.ToString();
		}
	}

	/// <summary>
	/// Server response holding the owned monster array; its serialization constructor forwards to
	/// UserDataBase.
	/// </summary>
	[System.Serializable]
	public class List : ObneRix.DataStream.ServerData.UserDataBase
	{
		public int monsterNum;						// モンスター所有数
		public Info[] monsterList;					// モンスター所有情報

		public List()
		{
		}

		public List(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// マッチ用Json出力
		/// </summary>
		/// <returns>json文字列</returns>
		public string ToJson()
		{
			// monsterNum is written as stored, not recomputed from the array length.
			StringBuilder sb = new StringBuilder();

			sb.Append("{");

			//オブジェクトはnullの場合出力しない
			if(this.monsterList == null) {
				// The comma is only emitted when monsterList follows, keeping the object valid.
				sb.Append("\"monsterNum\":" + this.monsterNum);
			}
			else {
				sb.Append("\"monsterNum\":" + this.monsterNum + ",");
				sb.Append("\"monsterList\":" + this.MonsterListToJson());
			}

			sb.Append("}");

			return sb.ToString();
		}

		/// <summary>
		/// マッチ用MonsterList出力
		/// </summary>
		/// <returns>json文字列</returns>
		private string MonsterListToJson()
		{
			//nullの場合出力
			if(this.monsterList == null) {
				return "null";
			}

			// Elements are joined with commas and no trailing separator; each element's ToJson is
			// called directly, so a null entry throws.
			int cnt = this.monsterList.Length;
			StringBuilder sb = new StringBuilder();
			
			sb.Append("[");

			for(int i = 0;i < cnt;i++) {
				sb.Append(this.monsterList[i].ToJson());

				//セパレーター
				if(i != (cnt - 1)) {
					sb.Append(",");
				}
			}
			
			sb.Append("]");
			
			return sb.ToString();
		}
	}

	/// <summary>
	/// One discovered library entry from the server, applied through SetMonsterLibraryFromServer.
	/// </summary>
	[System.Serializable]
	public class LibraryInfo
	{
		public uint id;									// 図鑑リストID (グローバル)
		public uint monsterId;							// モンスターマスター上のID
		public ObneRix.DateTime createDate;				// 作成日付
		public bool disableInfo;						// モンスター図鑑で未入手のモンスターの情報

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public LibraryInfo()
		{
			disableInfo = false;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="from">生成元の情報</param>
		public LibraryInfo(LibraryInfo from)
		{
			// A null source leaves the defaults.
			if (from == null) {
				return;
			}

			this.monsterId = from.monsterId;
			this.createDate = new ObneRix.DateTime(from.createDate);
			this.disableInfo = from.disableInfo;
		}
	}
	[System.Serializable]
	public class Library
	{
		public int achievementMonsterNum;			//	モンスター図鑑達成済みのモンスター数
		public LibraryInfo[] achievementMonsterList;	//達成済みモンスターリスト
	}
	[System.Serializable]
	public class FavoriteMonster
	{
		public int changeNum;
		public uint[] changeList;
	}

	public static readonly string	apiName							= "GetMonsterData";
	public static readonly string	apiNameAchievementMonsterData	= "GetAchievementMonsterData";
	public static readonly string	apiNameRegisterFavoriteMonster	= "RegisterFavoriteMonster";
	/// <summary>
	/// Main cache keyed by owned id (Info.id); the static constructor creates it before any member
	/// runs.
	/// </summary>
	private static Dictionary<ulong, Info> _data = null;
	/// <summary>
	/// All three main factors are 1, so the main stats differ from the raw stats only by
	/// calcParam's rounding.
	/// </summary>
	public static readonly float	MainHPMagni			= 1f;
	public static readonly float	MainAttackMagni		= 1f;
	public static readonly float	MainDefenceMagni	= 1f;
	public static readonly float	SubMonsterMagni		= 0.3f;
	/// <summary>
	/// checkForceCombineTutorial looks up owned id 1 as the base and owned id 5 as the material,
	/// and matches the material's master id against the list below.
	/// </summary>
	public static readonly uint		ForceCombineTutorialBaseId = 1;
	public static readonly uint		ForceCombineTutorialMaterialId = 5;	//5番はマジックドカ缶の所有者
	public static readonly uint[]	ForceCombineTutorialMaterialMonsterIdList = new uint[]{ 18, 19, 20, 21, 22, 23 };
	/// <summary>
	/// Lazily built counts keyed by master monsterId; null means it must be rebuilt. The second one
	/// excludes favorites and deck members.
	/// </summary>
	private static Dictionary<uint, int> _monsterIdCounterDict = null;
	private static Dictionary<uint, int> _monsterIdCounterDictCombine = null;

	static UserMonsterData()
	{
		_data		= new Dictionary<ulong, Info>();
	}

	/// <summary>
	/// モンスター情報を取得する
	/// </summary>
	/// <returns>The monster.</returns>
	/// <param name="id">Identifier.</param>
	public static Info GetMonster(ulong id) 
	{ 
		// Returns null for an unknown id.
		Info ret = null;

		if ( _data.ContainsKey(id) ) {
			ret = _data[id];
		}

		return ret;
	}

	/// <summary>
	/// モンスター情報を取得する
	/// </summary>
	/// <returns>The monster.</returns>
	public static Info[] GetMonsters()
	{
		// Copies the cached references into a new array in dictionary enumeration order; changes
		// to the returned Info objects affect the cache.
		Dictionary<ulong, Info>.ValueCollection values = _data.Values;
		
		Info[] array = new Info[values.Count];
		values.CopyTo(array, 0);

		return array;
	}

	/// <summary>
	/// 指定したモンスターのデータを取得する
	/// </summary>
	/// <returns>The monsters.</returns>
	/// <param name="ids">Ids.</param>
	public static Info[] GetMonsters( ulong[] ids )
	{
		// The result has the same length as ids, with null wherever an id is not owned.
		Info[] array = new Info[ids.Length];

		for( int i = 0; i < ids.Length; ++i ) {
			array[i] = GetMonster( ids[i] );
		}

		return array;
	}

	/// <summary>
	/// 指定したモンスター以外のデータを取得する
	/// </summary>
	/// <returns>The monsters.</returns>
	/// <param name="ids">Ids.</param>
	public static Info[] GetMonsterWithoutIds( ulong[] ids )
	{
		// Works on a copy of the cache, so removing ids never alters _data.
		Dictionary<ulong, Info> new_data = new Dictionary<ulong, Info>( _data );

		foreach(uint id in ids){
			new_data.Remove( id );
		}

		//取得
		Dictionary<ulong, Info>.ValueCollection values = new_data.Values;
		
		Info[] array = new Info[values.Count];
		values.CopyTo(array, 0);
		
		return array;
	}

	/// <summary>
	/// 指定したモンスターのデータを取得する
	/// </summary>
	/// <returns>The monsters.</returns>
	/// <param name="ids">Ids.</param>
	public static Info[] GetMonsterWithIds( ulong[] ids )
	{
		// Keeps the order of ids, includes duplicates as often as they appear, and returns null
		// rather than an empty array when nothing matches.
		List<Info> list = new List<Info>();
		
		for(int i = 0, cnt = ids.Length; i < cnt; ++i) {
			//ユーザーが所持しているカードのIDを検索
			if(UserMonsterData._data.ContainsKey(ids[i])) {
				list.Add(UserMonsterData._data[ids[i]]);
			}
		}
		
		//見つからない場合はnullを返す
		if(list.Count == 0) {
			return null;
		}

		return list.ToArray();
	}

	/// <summary>
	/// お気に入りの種別を取得する
	/// </summary>
	/// <returns>The favorite monster.</returns>
	public static Info[] GetFavoriteMonster()
	{
		// Returns an empty array when no monster is marked favorite.
		List<Info> list = new List<Info>();

		foreach(KeyValuePair<ulong, Info> kvp in _data){
			if (kvp.Value.favorite) {
				list.Add(kvp.Value);
			}
		}

		return list.ToArray();
	}

	/// <summary>
	/// b is the base and m the material. A material that is the same owned monster or is a favorite
	/// is rejected, as is a base with arousalMax 0 or already at its maximum. Otherwise any one of
	/// these allows it: the material arouses everything, its arousal rarity equals the base rarity,
	/// both share a non-null combine group, or both have the same master id and rarity.
	/// </summary>
	public static bool checkCanArousal(Info b, Info m){
		if (b.id == m.id) {
			return false;
		}
		if (m.favorite) {
			return false;
		}
		// Example: base arousal 3 with arousalMax 3 is rejected before any material rule is
		// checked.
		if (b.mstData.arousalMax == 0 || b.arousal >= b.mstData.arousalMax) {
			return false;
		}
		if (m.mstData.SpecialParam_IsAllArousal()) {
			return true;
		}
		int rare = m.mstData.GetArousalRare();
		// A rarity of 0 means the material has no rarity rule.
		if (rare != 0 && b.mstData.rare == rare) {
			return true;
		}
		// A null group on the base skips this rule, so two null groups never match.
		if (b.mstData.GetCombineArousalGroupID() != null && b.mstData.GetCombineArousalGroupID() == m.mstData.GetCombineArousalGroupID()) {
			return true;
		}
		if (b.mstData.monsterId == m.mstData.monsterId && b.mstData.rare == m.mstData.rare) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the arousal count unchanged.
	/// </summary>
	public static int GetArousalAfterEvolution( int a ) {
		return a;
	}

	/// <summary>
	/// 指定したスロットに装備可能なモンスターからなるリストを返す。
	/// </summary>
    /// <param name="isMain">メインスロットに装備可能な。</param>
    /// <param name="isSub">サブスロットに装備可能な。</param>
	public static Info[] GetMonstersWithSlot( bool isMain, bool isSub )
	{
		// The main-slot test runs first, so a monster eligible for both slots is added only once;
		// entries without master data are skipped.
		List<Info> slotMonsters = new List<Info>( _data.Count );

		foreach( Info info in _data.Values ) {
			if( info == null || info.mstData == null ) { continue; }
			if( isMain && info.mstData.SpecialParam_IsAvailableMainSlot() ) {
				slotMonsters.Add( info );
			} else if( isSub && info.mstData.SpecialParam_IsAvailableSubSlot() ) {
				slotMonsters.Add( info );
			}
		}

		return slotMonsters.ToArray();
	}

	/// <summary>
	/// モンスターをリストから取り除く
	/// </summary>
	/// <param name="id">Identifier.</param>
	public static void RemoveMonster(ulong id) 
	{ 
		// The count caches are reset only when something was actually removed.
		if ( _data.ContainsKey(id) ) {
			_data.Remove(id);
			resetMonsterIdCounterDict();
		}
	}

	//---------------------------------------------------------------
	// 一つのモンスターの初期化
	public static void InitMonsterInfo( Info info ) {
		// Looks up master data by monsterId and derives attack, defense and hp from level and
		// arousal. When lookup fails it logs an error and substitutes an empty master record so
		// later reads of mstData do not hit null; the stats then keep their previous values.
		if( info == null )
		{
			return;
		}

		info.mstData = MonsterData.GetMonster(info.monsterId);
		if ( info.mstData != null ) {
			info.attack	= info.mstData.getAttackPoint(info.level, info.arousal);
			info.defense = info.mstData.getDefensePoint(info.level, info.arousal);
			info.hp = info.mstData.getHitPoint(info.level, info.arousal);
		} else {
			Debug.LogError("Monster data is not found( ID = " + info.monsterId + " ).");
			info.mstData = new MonsterData.Info();
		}
	}

	//---------------------------------------------------------------
	// 一つのモンスターの初期化
	public static void InitMonsterInfo( FriendData.MonsterInfo info ) {

		// Same derivation for a friend's monster, without a null check on info and without logging
		// when the master is missing.
		info.mstData = MonsterData.GetMonster((uint)info.monsterId);
		if ( info.mstData != null ) {
			info.attack	= info.mstData.getAttackPoint( (int)info.level, (int)info.arousal);
			info.defense = info.mstData.getDefensePoint( (int)info.level, (int)info.arousal);
			info.hp = info.mstData.getHitPoint( (int)info.level, (int)info.arousal);
		} else {
			info.mstData = new MonsterData.Info();
		}
	}
	
	//---------------------------------------------------------------
	// モンスターの情報を解析する
	public static void SetMonsterData(List monsList, string session_key, bool bEntryLibrary = true)
	{
		// Decodes the deflated payload with the session key. A null result returns before the
		// cache is cleared, so existing data stays intact.
		monsList = monsList.ConvertDeflate<List>(session_key);

		if(monsList == null) {
			return;
		}

		//なぜかすでにデータを持っていてゲームが落ちていたため、
		//念のためクリアする
		_data.Clear();

		//モンスターの持ち数が変わる可能性があるので、キーは再計算などが必要
		resetMonsterIdCounterDict();

		// Reached after the cache was cleared, so a response without a list leaves the user with
		// no monsters cached.
		if(monsList.monsterList == null) {
			return;
		}

		// モンスター情報
		foreach(Info info in monsList.monsterList) {

			//-----------------------------
			// マスターデータを先に設定
			InitMonsterInfo( info );
			
			// Dictionary.Add throws on a duplicate owned id, which would stop the loop with the
			// cache only partly filled.
			_data.Add( info.id, info );

			// Passing bEntryLibrary as false skips setting the library discovery flag.
			if( bEntryLibrary )
			{
				// モンスター図鑑に登録
				MonsterLibraryDiscoveryFlagLocal.SetFlag( info.monsterId );
			}
		}

		
	}
	
	/// <summary>
	/// An id that is already cached is ignored. Otherwise the order is: initialize, insert,
	/// invalidate the counts, then flag the monster as discovered.
	/// </summary>
	public static void AddMonsterData(UserMonsterData.Info addInfo){
		if(_data.ContainsKey(addInfo.id) == false){
			//-----------------------------
			// マスターデータを先に設定
			InitMonsterInfo( addInfo );
			
			_data.Add(addInfo.id, addInfo);

			//モンスターの持ち数が変わるので、キーは再計算などが必要
			resetMonsterIdCounterDict();

			//	モンスター図鑑にも登録
			MonsterLibraryDiscoveryFlagLocal.SetFlag( addInfo.monsterId );
		}
	}

	/// <summary>
	/// 所持モンスター数を返す
	/// </summary>
	public static int NumMonsters
	{
		get{
			// Number of cached owned monsters.
			return _data.Count;
		}
	}
	//---------------------------------------------------------------
	// SDK 初期起動時の発見済みリスト設定
	public static void	SetMonsterLibraryFromServer( Library monsLibrary )
	{
		// A null library is ignored; a null achievementMonsterList would throw on Length.
		if( monsLibrary == null )
		{
			return;
		}

		for( int i = 0, cnt = monsLibrary.achievementMonsterList.Length; i < cnt; ++i )
		{
			LibraryInfo rLibraryInfo	= monsLibrary.achievementMonsterList[i];
			
			// Records discovery with the server's date rather than the current time.
			MonsterLibraryDiscoveryFlagLocal.SetFlagEx( rLibraryInfo.monsterId, rLibraryInfo.createDate );
		}
	}

//---------------------------------------------------------------
	// 図鑑用のモンスター情報を取得
	// モンスターの情報から、発見の有無で情報を書き換える
	public static Info[] GetMonsterLibrary()
	{
		//	取得用の配列生成
		MonsterData.Info[] mstDataList = MonsterData.GetAllMonsters();
		// Sized for every master entry, filled compactly through nInfoNum, then trimmed at the
		// end.
		Info[] listData = new  Info[ mstDataList.Length ];
		int nInfoNum = 0;

		//未発見モンスターの獲得時間表示用
		uint longHourTime	= 0;
		// Gives each undiscovered entry a distinct time on 2001-01-01, increasing one second per
		// entry: the first gets 00:00:00, the second 00:00:01, and the 61st 00:01:00.
		uint longMinute		= 0;
		uint longSeconds	= 0;
		
		//	生成ループ
		foreach( MonsterData.Info rMstData in mstDataList )
		{
			if( rMstData == null )
			{
				continue;
			}

			//不明表示設定がオフならば次へ
			if(rMstData.invisibleType1 == 1){
				continue;	
			}

			//	未発見ならば次へ
			MonsterLibraryDiscoveryFlagCache.Info detectionFlagInfo = MonsterLibraryDiscoveryFlagLocal.GetFlagInfo( rMstData.monsterId ) ;
			if( detectionFlagInfo== null)
			{
				//不明設定がオフならば表示しない為次へ
				if(rMstData.invisibleType1 == 2){
					continue;	
				}
			}

			//生成
			listData[ nInfoNum ] = new Info();

			//	取得した情報を追加		(所持している前提の情報はそんな感じで入れておく)
			{
				// Placeholder owned fields: owned id 0, level set to the master's limitLv, skill
				// level and use skill both 1, leader skill taken from the master.
				listData[ nInfoNum ].id					= 0;
				listData[ nInfoNum ].monsterId			= rMstData.monsterId;

				listData[ nInfoNum ].level				= rMstData.limitLv;
				listData[ nInfoNum ].skillIdLeader		= rMstData.skillIdLeader;
				listData[ nInfoNum ].skillLvUse			= 1;
				listData[ nInfoNum ].skillIdUse 		= 1;
			}

			//未発見モンスターはここで時間取得
			if(detectionFlagInfo != null){
				//見つかってる物は獲得時間表示(発見フラグの獲得時間)
				listData[ nInfoNum ].createDate	= detectionFlagInfo.createDate;
				listData[ nInfoNum ].disableInfo = false;
			}else{
				//見つかっていない物は2001-01-01 00:00:00から始める
				string dateStr = string.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}", 2001, 1, 1, longHourTime, longMinute, longSeconds);
				// The date is set by assigning the formatted string to its date field.
				ObneRix.DateTime date = new ObneRix.DateTime();
				date.date = dateStr;
				
				listData[ nInfoNum ].createDate = date;
				listData[ nInfoNum ].disableInfo = true;
				
				//1秒増加(日付不要なため)
				++longSeconds;
				//ロングモンスターとか何個あるか知らないので念のため判定
				if(longSeconds == 60){
					// Seconds carry into minutes and minutes into hours.
					longSeconds = 0;
					++longMinute;
				}
				if(longMinute == 60){
					longMinute = 0;
					++longHourTime;
				}
				//あるとは思わないけど、念のため増えすぎた場合検知できるように
				if(longHourTime == 24){
					// Reached after 86400 undiscovered entries; it logs and calls Debug.Break,
					// which pauses the editor player, and the loop continues.
					Debug.LogError("オーバーフロー");
					Debug.Break();
				}
			}

			// Attaches master data found by monsterId; if that lookup fails the entry gets an
			// empty master record. The level-based stats computed here are replaced just below.
			InitMonsterInfo( listData[ nInfoNum ] );
			//マスター情報とる前にnullになってたので再取得
			if(listData[ nInfoNum ].mstData == null){
				listData[ nInfoNum ].mstData = rMstData;
			}
			
			//	各モンスター固有
			listData[ nInfoNum ].hp					= (uint)rMstData.hpMax;
			listData[ nInfoNum ].attack				= (uint)rMstData.atkMax;
			listData[ nInfoNum ].defense			= (uint)rMstData.defMax;
			
			++nInfoNum;
		}

		// Copies only the nInfoNum filled slots.
		Info[] ret = new  Info[ nInfoNum ];	
		Array.Copy( listData, ret, nInfoNum );
		return ret;
	}

	/// <summary>
	/// モンスター検知して計算
	/// バトル、リザルト用に情報を返す
	/// </summary>
	/// <returns>The added new monster.</returns>
	public static int CheckAddedNewMonster( ulong id, uint monsterId, bool bCheckID = true )
	{
		// Reads SystemData.State, updates its new-monster and discovery flags, and assigns it back
		// before returning. The result has bit 1 set when the monster counts as newly obtained and
		// bit 2 when bNewMstLearn is set.
		SystemData.StateInfo sysInfo = SystemData.State;

		bool bNewMstLevelup = false;
		bool bNewMstLearn = false;
		int ret = 0;
		
		if( bCheckID )
		{
			//所持モンスターチェック
			bNewMstLevelup = _data.ContainsKey(id) ? false : true;
			// These flags only go from false to true, so once set they stay set across calls.
			if( !sysInfo._newHaveMonster )
			{
				sysInfo._newHaveMonster = bNewMstLevelup;
			}
			
			if( !bNewMstLevelup )
			{
				//使ったのはレベルアップ使用モンスターか
				if( _data[id].mstData.monsterId != monsterId )
				{
					bNewMstLevelup = true;
					++(sysInfo._newHaveMonsterNum);
				}
				else
				{
					bNewMstLevelup = false;
				}
				
				if( !sysInfo._newHaveMonster )
				{
					sysInfo._newHaveMonster = bNewMstLevelup;
				}
				
			}
			else
			{
				++(sysInfo._newHaveMonsterNum);
			}
		}

		{
			// Discovery is flagged only when it is not already flagged, the monster has no library
			// flag yet, and its master exists with invisibleType1 other than 1.
			MonsterLibraryDiscoveryFlagCache.Info detectionFlagInfo = MonsterLibraryDiscoveryFlagLocal.GetFlagInfo( monsterId ) ;
			//図鑑発見モンスター操作
			if( !sysInfo._newDiscoveryMonster && detectionFlagInfo == null )
			{
				//マスター情報取れなかったら来たらバグ
				MonsterData.Info mstData = MonsterData.GetMonster( monsterId ) ;
				
				if( mstData != null )
				{
					//不明状態のモンスターはマスター側でチェック
					if( mstData.invisibleType1 != 1 )
					{
						sysInfo._newDiscoveryMonster = true;
					}
				}
			}
		}

		//状態を保存
		SystemData.State = sysInfo;

		//リザルトで使用
		if(bNewMstLevelup){
			ret |= 1;
		}
		if(bNewMstLearn){
			ret |= 2;
		}
		
		return ret;
	}
	
	//---------------------------------------------------------------
	// モンスターの情報を解析する
	public static void Apply( /* readonly */ string json ) 
	{
		// Unlike SetMonsterData, a null list returns before clearing, so the cache is kept, and no
		// discovery flags are set.
		List monsList = JsonMapper.ToObject<List>(json);
		if(monsList == null) {
			return;
		}
		if(monsList.monsterList == null) {
			return;
		}

		_data.Clear();
		resetMonsterIdCounterDict();

		// モンスター情報
		foreach(Info info in monsList.monsterList) {
			InitMonsterInfo( info );
			// A duplicate owned id throws here, the same as in SetMonsterData.
			_data.Add(info.id, info);
		}
	}

	//---------------------------------------------------------------
	// 
	public static string	ToJson()
	{
		if( _data == null ) 
		{
			return string.Empty;
		}

		// Wraps the cache in a List with monsterNum set to its count; entries come out in
		// dictionary enumeration order.
		List monsList = new List();
		int cnt = _data.Count;
		monsList.monsterNum = cnt;
		monsList.monsterList = new Info[ cnt ];
		
		Dictionary<ulong, Info>.ValueCollection kValues = _data.Values;
		kValues.CopyTo( monsList.monsterList, 0 );

		return monsList.ToJson();
	}

	/// <summary>
	/// True only when owned id 1 is at level 1 and owned id 5 has a master id in 18–23. Example:
	/// owned id 5 with monsterId 20 passes.
	/// </summary>
	public static bool checkForceCombineTutorial()
	{
		if( _data == null ) {
			return false;
		}
		Info info = null;
		//IDが１のモンスターがいるか
		if(_data.TryGetValue(ForceCombineTutorialBaseId, out info) == false) {
			return false;
		}
		//レベルが１か
		if(info.level != 1) {
			return false;
		}
		//IDが５のモンスターがいるか	
		if(_data.TryGetValue(ForceCombineTutorialMaterialId, out info) == false) {
			return false;
		}
		//マジッククインはいるか
		int idx = Array.IndexOf<uint>( ForceCombineTutorialMaterialMonsterIdList, info.monsterId );
		if(idx == -1)
		{
			return false;
		}
		
		return true;
	}

	//---------------------------------------------------------------
	//モンスターIDとモンスターの数の辞書を取得する
	//進化、合成ではお気に入りと、デッキに編成中のモンスターをkeyから排除する
	public static Dictionary<uint, int> getMonsterIdCounterDict(bool combineMode = false){
		// combineMode selects which cache is used. The new dictionary is stored in the cache
		// before it is filled, so it fills in place. The cached instance itself is returned, so
		// callers must copy it before changing it. Example: three monsters with master id 7, one
		// of them a favorite, gives {7:3} normally and {7:2} in combine mode.
		Dictionary<uint, int> ret = new Dictionary<uint, int>();
		if(combineMode){
			if(_monsterIdCounterDictCombine != null){
				return _monsterIdCounterDictCombine;
			}
			_monsterIdCounterDictCombine = ret;
		}else{
			if(_monsterIdCounterDict != null){
				return _monsterIdCounterDict;
			}		
			_monsterIdCounterDict = ret;
		}
		uint monsterId = 0;
		foreach(Info monster in _data.Values){
			monsterId = monster.monsterId;
			// Nothing here resets the combine cache when favorites or deck assignments change;
			// resetMonsterIdCounterDict must be called for those changes to show.
			if(combineMode){
				//お気に入りはスキップ
				if(monster.favorite){
					continue;
				}
				//デッキ編成中はスキップ
				if(UserData.CheckDeckAssign(monster.id)){
					continue;
				}
			}
			if(ret.ContainsKey(monsterId) == true){
				++ret[monsterId];
			}else{
				ret.Add(monsterId, 1);
			}
		}
		return ret;
	}
	
	//モンスターIDとモンスターの数の辞書の保存値をリセットする
	public static void resetMonsterIdCounterDict(){
		// Both caches are rebuilt on their next request.
		_monsterIdCounterDict = null;
		_monsterIdCounterDictCombine = null;
	}

	//進化合成出来るかどうかチェックする
	public static bool	cehckEvolutionCombine(EvolutionCombineData.Type type, uint monsterId)
	{
		// Returns true as soon as any one recipe for this monster can be paid from non-favorite
		// monsters outside the deck.
		EvolutionCombineData.Info[] evoConbInfo = EvolutionCombineData.GetInfosOfEvoMonsterId(type, monsterId);
		if(evoConbInfo == null){
			return false;
		}
		
		Dictionary<uint, int> monstersIdCounter = getMonsterIdCounterDict(true);
		bool enougthMaterial = false;
		foreach(EvolutionCombineData.Info tmpEvoConbInfo in evoConbInfo){
			// Recipes without a material list are skipped.
			if(tmpEvoConbInfo.materialMonsterList == null){
				continue;
			}
			enougthMaterial = true;
			List<EvolutionCombineData.MaterialInfo> materials 
				= new List<EvolutionCombineData.MaterialInfo>( tmpEvoConbInfo.materialMonsterList );
			// The recipe's own monsterId is added as one more required unit. Example: materials
			// {A:2} with base B need at least A×2 and B×1.
			materials.Add( new EvolutionCombineData.MaterialInfo(tmpEvoConbInfo.monsterId, 1 ) );
			// Copied for each recipe so subtractions neither carry into the next recipe nor touch
			// the cache. Because counts are subtracted, an id that is both base and material must
			// be owned once for each use.
			Dictionary<uint, int> holdMonstersIdCounter 
				= new Dictionary<uint, int>(monstersIdCounter);
			foreach (EvolutionCombineData.MaterialInfo tmpMaterial in materials){
				if(holdMonstersIdCounter.ContainsKey(tmpMaterial.id) == false){
					enougthMaterial = false;
					break;
				}
				if( holdMonstersIdCounter[tmpMaterial.id] < tmpMaterial.num){
					enougthMaterial = false;
					break;
				}
				// num is cast to int for the subtraction.
				holdMonstersIdCounter[tmpMaterial.id] -= (int)tmpMaterial.num;
			}
			if(enougthMaterial == true){
				return true;
			}
		}
		return false;
	}
}
