/*
 * Holds the setup of one battle: its category, battle id, quest and mission info, helpers,
 * reinforcements, enemy data, deck, continue values and, for PvP, arena and opponent details. One
 * of initParam, initRaidParam or initPvPParam fills it. initParam builds the Stage array from the
 * mission's stage list. The raid and PvP versions generate stages from the monster data through
 * _initEventStageInfo, using a factory delegate for each stage kind. Stage lookups by id or index
 * fall back to a new dummy Stage when nothing matches.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ObneRix;

/// <summary>
/// クエスト関連情報拡張コンテナクラス
/// </summary>
[Serializable]
public class QuestParam : Lib.SerializationBase {
    /// <summary>
    /// Per-stage settings: ids, background, BGM, time limit and optional mino area options; its
    /// fields are only assigned inside this class.
    /// </summary>
    [Serializable]
    public class Stage : Lib.SerializationBase {
        /// <summary>
        /// Keys looked up in the dictionary decoded from the option string; the reset key's text is
        /// RESET_MINO.
        /// </summary>
        protected const string MINO_AREA = "MINO_AREA";
        protected const string RESET_AREA = "RESET_MINO";
        protected string stageId;
        protected string bgId;
        protected string nextStageId;
        protected int bgmId;
        protected int battleTimeLimit;
        /// <summary>
        /// Stays empty unless the option string carries a MINO_AREA entry.
        /// </summary>
        protected string minoAreaData = string.Empty;
        protected int stackAvgLine;
        protected bool resetMinoArea;

		public Stage() {
		}

		public Stage( SerializationInfo info, StreamingContext context ) : base( info, context ) {
		}

		/// <summary>
		/// Stage built with an option string and a stack line of 0.
		/// </summary>
		public Stage( string stgId, string bId, string nStgId, int bgmid, int bTime, string exParam = "" ) {
			setParam( stgId, bId, nStgId, bgmid, bTime, 0, exParam );
		}

		/// <summary>
		/// Stage built with a stack line but no options, so the mino fields keep their defaults.
		/// </summary>
		public Stage( string stgId, string bId, string nStgId, int bgmid, int bTime, int sLine ) {
			setParam( stgId, bId, nStgId, bgmid, bTime, sLine, string.Empty );
		}

		public string StageId {
			get { return stageId; }
		}

		public string BgId {
			get { return bgId; }
		}

		public string NextStageId {
			get { return nextStageId; }
		}

		public int BgmId {
			get { return bgmId; }
		}

		public int BattleTimeLimit {
			get { return battleTimeLimit; }
		}

		public int StackAvgLine {
			get { return stackAvgLine; }
		}

		public string MinoAreaData {
			get { return minoAreaData; }
		}

		/// <summary>
		/// ミノエリアをリセットするかどうかを設定します.
		/// </summary>
		/// <value><c>true</c> リセットする; otherwise, <c>false</c>.</value>
		public bool ResetMinoArea {
			get { return resetMinoArea; }
		}

		/// <summary>
		/// Core fields are assigned before the option string is examined, so a null string or a
		/// null decode result still leaves them set. The string is decoded with '|' and '=' as
		/// separators. The mino fields change only when their key is present.
		/// </summary>
		protected void setParam( string stgId, string bId, string nStgId, int bgmid, int bTime, int sLine, string exParam ) {
			stageId = stgId;
			bgId = bId;
			nextStageId = nStgId;
			bgmId = bgmid;
			battleTimeLimit = bTime;
			stackAvgLine = sLine;

			if( exParam == null ) return;
			Dictionary<string, string> dict = CommonUtility.decodeGeneralStrOptionParam( exParam, '|', '=' );
			if( dict == null ) return;

			// 有意味なパラメータ
			// ミノエリア
			if( dict.ContainsKey( MINO_AREA ) ) {
				minoAreaData = dict[ MINO_AREA ];
			}

			// ミノエリアリセット
			if( dict.ContainsKey( RESET_AREA ) ) {
				// Only the exact value "1" turns reset on; "0", "true" or an empty value all give
				// false.
				if( dict[ RESET_AREA ] == "1" ) resetMinoArea = true;
				else resetMinoArea = false;
			}
		}

        protected override void Initialize() {
			setParam( string.Empty, string.Empty, string.Empty, 1, 0, 0, string.Empty );
        }

        /// <summary>
        /// Maps a serialized "info" entry of type MissionData.StageInfo onto the fields and ignores
        /// other unknown entries. A null value falls back to the dummy stage; otherwise the mino
        /// options are reset and stackAvgLine is left untouched.
        /// </summary>
        protected override void unknownField(SerializationEntry entry) {
            if (entry.Name == "info" && entry.ObjectType == typeof(MissionData.StageInfo)) {
                var v = entry.Value as MissionData.StageInfo;
                if (v == null) {
                    initDummy();
                } else {
                    stageId = v.stageId;
                    bgId = v.bgId;
                    nextStageId = v.nextStageId;
                    bgmId = v.bgmId;
                    battleTimeLimit = v.battleTimeLimit;
                    minoAreaData = string.Empty;
                    resetMinoArea = false;
                }
            }
        }

        /// <summary>
        /// Fallback stage used when lookups fail; it logs an error each time it is used, and uses
        /// background BG_001 and BGM 1.
        /// </summary>
        public void initDummy() {
            Debug.LogError("Dummy was used!!!");
            stageId = string.Empty;
            bgId = "BG_001";
            nextStageId = string.Empty;
            bgmId = 1;
            battleTimeLimit = 0;
            stackAvgLine = 0;
            minoAreaData = string.Empty;
            resetMinoArea = false;
        }

    }
    
    /// <summary>
    /// ステージ作成デリゲート
    /// </summary>
    private delegate Stage createStageDelegate<T>( string stageId, string nextStageId, T sinfo ) where T : QuestMonsterData.StageInfoBase;

	/// <summary>
	/// Zero-padded to two digits: index 0 gives event_00 and index 12 gives event_12, while index
	/// 100 gives event_100.
	/// </summary>
	private const string _eventStageIdFormat = "event_{0:00}";

	int				_battleId;
	QuestCategory	_category;
    QuestData.Info _questInfo;
    MissionData.Info _missionInfo;
    Stage[]			_stageInfo;
    HelperData.Info _helperInfo;
	HelperData.Info[] _reinforcements;
	UserMonsterData.Info _helperMonster;
    QuestMonsterData _monsterData;
    int _continuePoint;
    int _continueLimitNum;
    UserMonsterData.Info[] _deckMonster;
    /// <summary>
    /// Only initParam sets this.
    /// </summary>
    bool _isPointEvent;

	/// <summary>
	/// These three are only assigned by initPvPParam; initParam and initRaidParam leave them
	/// unchanged.
	/// </summary>
	ObneRix.Event.PvP.PvPArenaInfo	_pvpArenaInfo;
	ObneRix.Event.PvP.OpponentInfo	_pvpOpponentInfo;
	int						_retireBp;

	

    public QuestParam(SerializationInfo info, StreamingContext context)
        : base(info, context) { }
    public QuestParam() { }

	/// <summary>
	/// 対戦形式取得.
	/// </summary>
	public QuestCategory Category {
		get { return _category; }
	}

	/// <summary>
	/// 対戦面ID取得（ミッション＠ストーリーの場合はクエストID、エリミネーションチャレンジの場合はミッションID）.
	/// </summary>
	public string QuestId {
		get {
			return _missionInfo == null ? null : _missionInfo.questId;
		}
	}

	/// <summary>
	/// 対戦面IDを取得（ミッション＠ストーリーの場合はミッションID、エリミネーションチャレンジの場合はnull）.
	/// </summary>
	public string MissionId {
		get {
			return _missionInfo == null ? null : _missionInfo.missionId;
		}
	}

	/// <summary>
	/// バトルIDを取得（ミッション＠ストーリー・エリチャレ用途）.
	/// </summary>
	public int BattleId {
		get { return _battleId; }
	}

	/// <summary>
	/// Takes the smaller count when both sources exist: 5 monster stages and a mission stageNum of
	/// 3 give 3. With only one source it uses that source, and with neither it gives 0.
	/// </summary>
	public int StageNum {
		get {
			if( _missionInfo != null && _monsterData!= null ) {
				return Mathf.Min( _monsterData.StageCount, _missionInfo.stageNum );

			} else if( _monsterData != null && _missionInfo == null ) {
				return _monsterData.StageCount;
				
			} else if( _missionInfo != null && _monsterData == null ) {
				return _missionInfo.stageNum;
				
			} else {
				return 0;
			}
		}
	}

	/// <summary>
	/// Without mission info this returns the first built stage directly, so at least one stage must
	/// exist. With mission info it looks up startStageId and gets a dummy stage when that id is
	/// absent.
	/// </summary>
	public Stage StartStage {
		get {
			if( _missionInfo == null ) {
				return _stageInfo[ 0 ];
			}

			return getStageInfo( _missionInfo.startStageId );
		}
	}

	public QuestData.Info QuestInfo{
		get{ return _questInfo ;}
	}

	public MissionData.Info MissionInfo {
		get { return _missionInfo; }
	}

	public HelperData.Info HelperInfo {
		get { return _helperInfo; }
	}

	public HelperData.Info[] Reinforcements {
		get { return _reinforcements; }
	}

	public int ReinforcementsCount {
		get { return _reinforcements == null ? 0 : _reinforcements.Length; }
	}

	public bool IsPointEvent {
		get { return _isPointEvent; }
	}

    /// <summary>
    /// Returns the helper's leader, or null when no helper is set.
    /// </summary>
    public UserMonsterData.Info FriendMonsterInfo{
        get{
            if( _helperInfo == null )
                return null;
            return ( _helperInfo.leader == null ) ? null : _helperInfo.leader;
        }
    }

    public QuestMonsterData QuestMonsterList{
        get{ return _monsterData; }
    }

    public int ContinuePoint{
        get{ return _continuePoint; }
    }

    public int ContinueLimitNum{
        get{ return _continueLimitNum; }
    }

    public UserMonsterData.Info[] DeckMonster{
        get{ return _deckMonster; }
    }
  
	public string ArenaName {
		get { return _pvpArenaInfo == null ? string.Empty : _pvpArenaInfo.Name; }
	}

	/// <summary>
	/// Without arena info the damage rates default to 1, the continue attack rate to 0 and the
	/// point type to 0.
	/// </summary>
	public float DmgRate {
		get { return _pvpArenaInfo == null ? 1f : _pvpArenaInfo.dmgRate; }
	}

	public float DmgRateOpponent {
		get { return _pvpArenaInfo == null ? 1f : _pvpArenaInfo.dmgRateOpponent; }
	}

	public float ContinueAtkRate {
		get { return _pvpArenaInfo == null ? 0f : _pvpArenaInfo.continueAtkRate; }
	}

	public int PvPPointType {
		get { return _pvpArenaInfo == null ? 0 : _pvpArenaInfo.pointType; }
	}

	public int RetireBp {
		get { return _retireBp; }
	}

	public string OpponentNickname {
		get { return _pvpOpponentInfo == null ? string.Empty : _pvpOpponentInfo.nickname; }
	}

	public int OpponentRank {
		get { return _pvpOpponentInfo == null ? 0 : _pvpOpponentInfo.level; }
	}

	public long OpponentRankingPoint {
		get { return _pvpOpponentInfo == null ? 0 : _pvpOpponentInfo.rankingPoint; }
	}

    /// <summary>
    /// 指定IDのステージ情報を取得します.
    /// </summary>
    public Stage getStageInfo(string stageId) {
        // Array.Find returns the first match, so with duplicate ids the earlier stage wins. A null
        // _stageInfo makes it throw, so an init method must have built the array first.
        Stage sinfo = Array.Find(_stageInfo, (Stage stage) => { return stage.StageId == stageId; });
		if( sinfo == null ) {
			sinfo = new Stage();
            sinfo.initDummy();
		}

		return sinfo;
    }

	/// <summary>
	/// Only the upper bound is checked, so the index must be non-negative. An index past the end,
	/// or a null slot, yields a dummy stage.
	/// </summary>
	public Stage getStageInfo( int index ) {
		Stage sinfo = null;
		if( index < _stageInfo.Length ) {
			sinfo = _stageInfo[ index ];
		}

		if( sinfo == null ) {
			sinfo = new Stage();
			sinfo.initDummy();
		}
		
		return sinfo;
	}

	/// <summary>
	/// ステージの数を取得します.
	/// </summary>
	public int StageCount {
		// Counts the stages actually built, which can be fewer than StageNum reports.
		get {
			if( _stageInfo == null ) {
				return 0;
			}

			return _stageInfo.Length;
		}
	}
    
	/// <summary>
	/// クエストパラメータを設定します（ミッション＠ストーリー用途）.
	/// </summary>
	public void initParam(
		int						battleId,
		QuestCategory			category,
		QuestData.Info			qinfo,
		MissionData.Info		minfo,
		HelperData.Info			hinfo,
		QuestMonsterData		qMons,
		int						cPoint,
		UserMonsterData.Info[]	uinfo,
		int						cLimit,
		bool					isPointEvent = false ) {
			
		// minfo must be non-null because its stageList is read below. Reinforcements are cleared
		// for this mode.
		_battleId = battleId;
		_category = category;
        _questInfo = qinfo;
		_missionInfo = minfo;
		_helperInfo = hinfo;
		_reinforcements = null;
        _monsterData = qMons;
        _continuePoint = cPoint;
        _deckMonster = uinfo;
        _continueLimitNum = cLimit;
		_isPointEvent = isPointEvent;

        // Stages are rebuilt only when both the stage list and the monster data exist; otherwise
        // _stageInfo keeps its earlier value. The loop expects stageList to hold at least num
        // entries.
        if( _missionInfo.stageList != null && qMons != null ){
            //紐付いてるミッション情報のStageInfo要素数と
            //実際に必要なMonsterListの要素数と少ない方を配列のサイズとして
            int num = Mathf.Min( qMons.StageCount, _missionInfo.stageNum );
			_stageInfo = new Stage[ num ];
            for( int i=0; i<num; i++ ) {
				MissionData.StageInfo s_info = _missionInfo.stageList[ i ];
                _stageInfo[ i ] = new Stage(
					s_info.stageId,
					s_info.bgId,
					s_info.nextStageId,
					s_info.bgmId,
					s_info.battleTimeLimit,
					s_info.exParam );
            }
        }
	}

	/// <summary>
	/// レイドクエストパラメータを設定します.
	/// </summary>
	public void initRaidParam(
		int						battleId,
		HelperData.Info			hinfo,
		HelperData.Info[]		rinfo,
		QuestMonsterData		qMons,
		UserMonsterData.Info[]	uinfo ) {
		
		_battleId = battleId;
		// Raids always use category Event_e with no quest or mission info, so StartStage falls
		// back to the first generated stage.
		_category = QuestCategory.Event_e;
		_questInfo = null;
		_missionInfo = null;
		_helperInfo = hinfo;
		_reinforcements = rinfo;
		_monsterData = qMons;
		_continuePoint = 0;
		_deckMonster = uinfo;

		// Raid stages get no option string, so their mino fields keep their defaults.
		_initEventStageInfo( qMons, ( string stageId, string nextStageId, QuestMonsterData.StageRaid sInfo ) => {
			return new Stage(
				stageId,
				sInfo.bgId,
				nextStageId,
				sInfo.bgmId,
				sInfo.battleTimeLimit );
		} );
	}

	/// <summary>
	/// PvPクエストパラメータを設定します.
	/// </summary>
	public void initPvPParam(
		int						battleId,
		QuestCategory			category,
		QuestMonsterData		qMons,
		int						cPoint,
		UserMonsterData.Info[]	uinfo,
		ObneRix.Event.PvP.PvPArenaInfo	ainfo,
		ObneRix.Event.PvP.OpponentInfo	oinfo,
		int						retireBp ) {

		_battleId = battleId;
		_category = category;
		_questInfo = null;
		_missionInfo = null;
		_helperInfo = null;
		_reinforcements = null;
		_monsterData = qMons;
		_continuePoint = cPoint;
		_deckMonster = uinfo;
		_pvpArenaInfo = ainfo;
		_pvpOpponentInfo = oinfo;
		_retireBp = retireBp;

		// Uses the stack-line constructor, so BattleTimeLimit holds stackAvgTime and StackAvgLine
		// holds stackAvgLine.
		_initEventStageInfo( qMons, ( string stageId, string nextStageId, QuestMonsterData.StagePvP sInfo ) => {
			return new Stage(
				stageId,
				sInfo.bgId,
				nextStageId,
				sInfo.bgmId,
				sInfo.stackAvgTime,
				sInfo.stackAvgLine );
		} );
	}

	/// <summary>
	/// A null qMons leaves _stageInfo untouched. Otherwise the array is replaced by one of
	/// StageCount entries, and a missing stage info becomes a new T set up by initDummy. Stages
	/// chain by generated ids: with 3 stages, event_00 leads to event_01, event_01 to event_02, and
	/// event_02 has a null next id.
	/// </summary>
	void _initEventStageInfo<T>( QuestMonsterData qMons, createStageDelegate<T> csd ) where T : QuestMonsterData.StageInfoBase, new() {
		if( qMons == null ) { return; }

		string stageId;
		string nextStageId;
		
		var num = qMons.StageCount;
		_stageInfo = new Stage[ num ];

		for( var i = 0; i < num; i++ ) {
			var sInfo = qMons.getStageInfo<T>( i );
			if( sInfo == null ) { 
                sInfo = new T();
                sInfo.initDummy();
			}
			
			stageId = string.Format( _eventStageIdFormat, i );
			// A null next id marks the last stage.
			nextStageId = ( i + 1 == num ) ? null : string.Format( _eventStageIdFormat, i + 1 );
			
			_stageInfo[ i ] = csd( stageId, nextStageId, sInfo );
		}
	}

	/// <summary>
	/// ヘルパー情報をクリアします.
	/// </summary>
	public void clearHelperInfo() {
		// After this, FriendMonsterInfo returns null.
		_helperInfo = null;
	}

	protected override void Initialize() {
	}
}
