/*
 * Brings the game's master data up to date through a state machine that UpdateScene drives once
 * per frame. On awake it attaches a PacketBase component and loads every local master table
 * synchronously. It then walks RequestKind in declaration order, posting one API request per kind
 * with the locally held version, and idles in the wait phase until a response delegate runs. On
 * success the matching callback decodes and stores the data, garbage is collected and the next
 * kind is chosen; a same-version answer just moves on, and other results open a
 * NetworkErrorHandler sub scene. After the last kind the scene exits or changes to the scene named
 * by nextScene, and a separate load phase can instead walk LoadKind, starting and polling each
 * table's asynchronous load.
 */
using System;
using System.Collections.Generic;
using ObneRix.Event;
using UnityEngine;

/// <summary>
/// マスターデータを取得するためのクラス.
/// パケットミドルウェアを叩いて、最新のマスターの情報を取得する.
/// </summary>
public class GetMasterData : SceneBase
{
	/// <summary>
	/// Not initialised here, so it starts as load_e, the enum's zero value, until AwakeScene sets
	/// request_e. UpdateScene dispatches on it every frame, and the call helpers set wait_e so that
	/// a request is posted only once.
	/// </summary>
	private Phase phase;

	/// <summary>
	/// Index into LoadKind for the load phase. subLoad increments it after each table, and reaching
	/// End_e hands control to the request phase.
	/// </summary>
	private LoadKind loadKind = LoadKind.Localized_e;
	/// <summary>
	/// Sub-state of the table named by loadKind. It cycles StartLoad, WaitLoad, EndLoad and is
	/// reset to StartLoad before loadKind advances.
	/// </summary>
	private LoadStep loadStep = LoadStep.StartLoad;
	/// <summary>
	/// Selects the API that request() posts next. Only nextKind increments it, and reaching End_e
	/// ends the scene.
	/// </summary>
	private RequestKind reqKind = RequestKind.GetLocalizedText_e;

	// MW: Server API Manager
	private PacketBase serverApi = null;

	/// <summary>
	/// callback関数を格納するdelegate.
	/// 正常時はreturnにtrueを返す.
	/// </summary>
	/// <returns>正常時 true, エラー時 false </returns>
	/// <param name="result_data">Result data.</param>
	private delegate bool ApiCallback(string result_data);
	/// <summary>
	/// Decoder for the pending request. callGetApi, callGetListApi or CheckRaidEvent stores it just
	/// before posting, and the response delegate invokes it. Only one request is in flight at a
	/// time, because the wait phase stops request() from posting again.
	/// </summary>
	private ApiCallback apiCallback = null;

	#region Load Methods
	/// <summary>
	/// Starts one table's asynchronous load. True means the load began and must be polled; false
	/// skips straight to EndLoad.
	/// </summary>
	private delegate bool LoadAsyncDelegate ();
	/// <summary>
	/// Polls one table's load. subLoad keeps waiting while it returns non-zero and moves on at
	/// zero.
	/// </summary>
	private delegate int WaitloadDelegate();

	/// <summary>
	/// マスターデータのロード.
	/// </summary>
	private void load()
	{
		// Called once per frame in the load phase. Each case advances the current table by only
		// one step, so the whole table list takes many frames.
		switch(loadKind){
		case LoadKind.Localized_e:
			this.subLoad(
				delegate() {
					return LocalizedData.InitDataCacheAsync();
				},
				delegate() {
					return LocalizedData.WaitDataCacheAsync();
				});
			break;

		case LoadKind.MonsterData_e:
			this.subLoad(
				delegate() {
					return MonsterData.loadAsync();
				},
				delegate() {
					return MonsterData.waitload();
				});
			break;

		case LoadKind.SkillData_e:
			this.subLoad(
				delegate (){
					return SkillData.loadAsync();
				},
				delegate() {
					return SkillData.waitload();
				});
			break;

		case LoadKind.MonsterLevelUpInfo_e:
			this.subLoad(
				delegate (){
					return MonsterLevelUpInfo.loadAsync();
				},
				delegate() {
					return MonsterLevelUpInfo.waitload();
				});
			break;

		case LoadKind.EvolutionCombineData_e:
			this.subLoad(
				delegate (){
					return EvolutionCombineData.loadAsync();
				},
				delegate() {
					return EvolutionCombineData.waitload();
				});
			break;

		case LoadKind.AvatarData_e:
			this.subLoad(
				delegate (){
					return AvatarData.loadAsync();
				},
				delegate() {
					return AvatarData.waitload();
				});
			break;

		case LoadKind.QuestData_e:
			this.subLoad(
				delegate (){
					return QuestData.InitDataCacheAsync();
				},
				delegate() {
					return QuestData.WaitDataCacheAsync();
				});
			break;
		case LoadKind.GachaTopicMonsterData_e:
			this.subLoad(
				delegate (){
					return GachaTopicMonsterData.loadAsync();
				},
				delegate() {
					return GachaTopicMonsterData.waitload();
				});
			break;
		case LoadKind.SkillAIData_e:
			this.subLoad(
				delegate (){
					return SkillAIList.loadAsync();
				},
				delegate() {
					return SkillAIList.waitload();
				});
			break;
		case LoadKind.EventMonsterBonusData_e:
			this.subLoad(
				delegate (){
					return EventMonsterBonusData.loadAsync();
				},
				delegate() {
					return EventMonsterBonusData.waitload();
				});
			break;
		case LoadKind.QuestMonsterBonusData_e:
			this.subLoad(
				delegate (){
					return QuestMonsterBonusData.loadAsync();
				},
				delegate() {
					return QuestMonsterBonusData.waitload();
				});
			break;
		case LoadKind.MonsterTypeCategoryData_e:
			this.subLoad(
				delegate (){
					return MonsterTypeCategoryData.loadAsync();
				},
				delegate() {
					return MonsterTypeCategoryData.waitload();
				});
			break;
		case LoadKind.TeamSkillConditionData_e:
			this.subLoad(
				delegate (){
					return TeamSkillConditionData.loadAsync();
				},
				delegate() {
					return TeamSkillConditionData.waitload();
				});
			break;
		case LoadKind.BonusParamData_e:
			this.subLoad(
				delegate (){
					return BonusParamData.loadAsync();
				},
				delegate() {
					return BonusParamData.waitload();
				});
			break;
		case LoadKind.EvolutionMaterialViewData_e:
			this.subLoad(
				delegate (){
					return EvolutionMaterialViewData.loadAsync();
				},
				delegate() {
					return EvolutionMaterialViewData.waitload();
				});
			break;
		case LoadKind.MissionUserConditionData_e:
			this.subLoad(
				delegate (){
					return MissionUserConditionData.loadAsync();
				},
				delegate() {
					return MissionUserConditionData.waitload();
				});
			break;
		case LoadKind.EmoticonData_e:
			this.subLoad(
				delegate (){
					return EmoticonData.loadAsync();
				},
				delegate() {
					return EmoticonData.waitload();
				});
			break;
		// All tables are done, and switching the phase here moves the scene on to the server
		// requests.
		case LoadKind.End_e:
			this.phase = Phase.request_e;
			break;
		}
	}

	/// <summary>
	/// 各マスターデータのサブロード.
	/// </summary>
	/// <param name="loadAsyncDelegate">Load async delegate.</param>
	/// <param name="waitloadDelegate">Waitload delegate.</param>
	private void subLoad(LoadAsyncDelegate loadAsyncDelegate, WaitloadDelegate waitloadDelegate)
	{
		// Trace for one table: frame 1 is StartLoad, which calls the start delegate and goes to
		// WaitLoad if it returns true. Frames 2 to n poll until the wait delegate returns 0. The
		// next frame is EndLoad, which resets the step and increments loadKind, e.g. from
		// MonsterData_e to SkillData_e. A table whose start returns false still takes two frames.
		switch(this.loadStep){
		case LoadStep.StartLoad:
			if(loadAsyncDelegate()){
				this.loadStep = LoadStep.WaitLoad;
			} else {
				this.loadStep = LoadStep.EndLoad;
			}
			break;

		case LoadStep.WaitLoad:
			// Non-zero means still loading, so nothing changes and the same table is polled again
			// next frame.
			if(waitloadDelegate() != 0){
				
			} else {
				this.loadStep = LoadStep.EndLoad;
			}
			break;

		case LoadStep.EndLoad:
			// The step is reset before loadKind moves on, so the next table begins at StartLoad.
			this.loadStep = LoadStep.StartLoad;
			++this.loadKind;
			break;
		}
	}
	#endregion // Load Methods

	/// <summary>
	/// 処理状態の遷移のための状態.
	/// </summary>
	protected enum Phase
	{
		/// <summary>
		/// The zero value, and therefore the value the phase field holds before AwakeScene runs.
		/// </summary>
		load_e,
		request_e,
		wait_e,
		exit_e		// 終了
	}

	/// <summary>
	/// 読み込むファイルの種類.
	/// </summary>
	private enum LoadKind
	{
		/// <summary>
		/// ++loadKind consumes these values in declaration order, so this order is the load order
		/// and End_e must stay last.
		/// </summary>
		Localized_e = 0,
		MonsterData_e,
		SkillData_e,
		MonsterLevelUpInfo_e,
		EvolutionCombineData_e,
		AvatarData_e,
		QuestData_e,
		GachaTopicMonsterData_e,
		SkillAIData_e,
		EventMonsterBonusData_e,
		QuestMonsterBonusData_e,
		MonsterTypeCategoryData_e,
		TeamSkillConditionData_e,
		BonusParamData_e,
		EvolutionMaterialViewData_e,
		MissionUserConditionData_e,
		EmoticonData_e,
		End_e,
	}

	/// <summary>
	/// 読み込み処理のステップ.
	/// </summary>
	private enum LoadStep
	{
		StartLoad = 0,
		WaitLoad,
		EndLoad,
	}
	
	/// <summary>
	/// 要求の種類.
	/// </summary>
	protected enum RequestKind
	{
		/// <summary>
		/// Requests are posted in this declaration order because nextKind only increments, and
		/// End_e must remain last since reaching it sets the exit phase. GetGachaList_e,
		/// GetAchievementMissionList_e and CheckRaidEvent_e have no matching LoadKind entry.
		/// </summary>
		GetLocalizedText_e = 0,
		GetMonsterList_e,
		GetSkillList_e,
		GetMonsterLvUpExpList_e,
		GetEvolutionCombineList_e,
		GetAvatarList_e,
		GetQuestList_e,
		GetGachaList_e,
		GetGachaTopicMonsterList_e,
		GetSkillAIData_e,
		GetEventMonsterBonusData_e,
		GetQuestMonsterBonusData_e,
		GetMonsterTypeCategoryList_e,
		GetTeamSkillConditionList_e,
		GetBonusParamList_e,
		GetEvolutionMaterialViewList_e,
		GetAchievementMissionList_e,
		GetMissionUserConditionList_e,
		GetEmoticonList_e,
		CheckRaidEvent_e,
		End_e
	}

	/// <summary>
	/// Argument a caller can hand over on scene change. StartScene copies nextScene from it, and
	/// the field defaults to the quest mode scene.
	/// </summary>
	public class SceneParam {
		public string nextScene = GetMasterData.NEXT_MODEQUEST;
	}
	
	/// <summary>
	/// 要求の種類毎の次のステップを決める関数.
	/// </summary>
	protected virtual void nextKind() {
		// Example: from CheckRaidEvent_e the increment yields End_e, so the phase becomes exit_e.
		// From any earlier kind it becomes request_e, and the next frame posts the following API.
		// Derived classes may override this to change the sequence.
		++this.reqKind;
		this.phase = (this.reqKind == RequestKind.End_e) ? Phase.exit_e : Phase.request_e;
	}

	/// <summary>
	/// ゴミ回収.
	/// </summary>
	protected void gabageCollection(){
		// The second Collect reclaims objects whose finalizers ran during
		// WaitForPendingFinalizers, which the first pass could only queue for finalization.
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();
	}

	/// <summary>
	/// 要求の種類に応じてAPIを発行する処理.
	/// </summary>
	private void request()
	{
		// Runs every frame while the phase is request_e. Every branch except a skipped raid check
		// switches the phase to wait_e through its call helper, so no request is posted twice.
		switch(this.reqKind){
		case RequestKind.GetLocalizedText_e:
			// Localized text and quests send a list parameter built by their own CreateAPIParam
			// rather than a single version.
			this.callGetListApi("GetLocalizedTextList", LocalizedData.CreateAPIParam()
			                , new ApiCallback(localizedTextCallback));
			break;
		
		case RequestKind.GetMonsterList_e:
			// Each table sends its locally held version. The server may answer same_version_e,
			// which commonDelegate treats as nothing to update.
			this.callGetApi("GetMonsterList", MonsterData.Version
			                , new ApiCallback(monsterListCallback));
			break;

		case RequestKind.GetSkillList_e:
			this.callGetApi("GetSkillList", SkillData.Version
			                , new ApiCallback(skillListCallback));
			break;

		case RequestKind.GetMonsterLvUpExpList_e:
			callGetApi("GetMonsterLevelUpExpList", MonsterLevelUpInfo.Version, new ApiCallback(monsterLvUpExpListCallback));	// 2014/07/29 変更
			break;
		
		case RequestKind.GetEvolutionCombineList_e:
			callGetApi("GetEvolutionCombineList", EvolutionCombineData.Version, new ApiCallback(evolutionCombineListCallback));	// 2014/07/29 変更
			break;
		
		case RequestKind.GetAvatarList_e:
			this.callGetApi("GetAvatarList", AvatarData.Version
			                , new ApiCallback(avatarListCallback));
			break;

		case RequestKind.GetQuestList_e:
			callGetListApi("GetQuestList", QuestData.CreateAPIParam(), new ApiCallback(questListCallback));
			break;
		case RequestKind.GetGachaList_e:
			this.callGetApi("GetGachaList", GachaList.Version
			                , new ApiCallback(this.getGachaListCallback));
			break;
		
		case RequestKind.GetGachaTopicMonsterList_e:
			this.callGetApi("GetGachaTopicMonsterList", GachaTopicMonsterData.Version
			                , new ApiCallback(this.gachaTopicMonsterListCallback));
			break;
		case RequestKind.GetSkillAIData_e:
			this.callGetApi("GetSkillAIList", SkillAIList.Version
			                , new ApiCallback(this.getSkillAIListCallback));
			break;
		case RequestKind.GetEventMonsterBonusData_e:
			this.callGetApi("GetEventMonsterBonusList", EventMonsterBonusData.Version
			                , new ApiCallback(this.getEventMonsterBonusListCallback));
			break;
		case RequestKind.GetQuestMonsterBonusData_e:
			this.callGetApi("GetQuestMonsterBonusList", QuestMonsterBonusData.Version
			                , new ApiCallback(this.getQuestMonsterBonusListCallback));
			break;
		case RequestKind.GetMonsterTypeCategoryList_e:
			this.callGetApi("GetMonsterTypeCategoryList", MonsterTypeCategoryData.Version
			                , new ApiCallback(this.getMonsterTypeCategoryListCallback));
			break;
		case RequestKind.GetTeamSkillConditionList_e:
			this.callGetApi("GetTeamSkillConditionList", TeamSkillConditionData.Version
			                , new ApiCallback(this.getTeamSkillConditionListCallback));
			break;
		case RequestKind.GetBonusParamList_e:
			this.callGetApi("GetBonusParamList", BonusParamData.Version
			                , new ApiCallback(this.getBonusParamListCallback));
			break;
		case RequestKind.GetEvolutionMaterialViewList_e:
			this.callGetApi("GetEvolutionMaterialViewList", EvolutionMaterialViewData.Version
				, new ApiCallback(this.getEvolutionMaterialViewListCallback));
			break;
		case RequestKind.GetAchievementMissionList_e:
		{
			// One request covers two tables: with versions A and B, the parameter is
			// achievementMission@A*managementPrize@B.
			string list = string.Format("{0}@{1}*{2}@{3}"
				, "achievementMission", AchievementInfo.Version
				, "managementPrize", ManagementPrize.Version);
			this.callGetApi("GetAchievementMissionList", list
				, new ApiCallback(getAchievementMissionListCallback));
		}
			break;
		case RequestKind.GetMissionUserConditionList_e:
			this.callGetApi("GetMissionUserConditionList", MissionUserConditionData.Version
				, new ApiCallback(this.getMissionUserConditionListCallback));
			break;
		case RequestKind.GetEmoticonList_e:
			this.callGetApi("GetEmoticonList", EmoticonData.Version
				, new ApiCallback(this.emoticonListCallback));
			break;
		case RequestKind.CheckRaidEvent_e:
			// The check is posted only while this flag is true. Otherwise the kind is skipped at
			// once, without entering the wait phase. checkRaidEventDelegate clears the flag on
			// most outcomes.
			if(SystemData.State._notCallCheckRaidEvent){
				this.CheckRaidEvent(new ApiCallback(checkRaidEventCallback));
			} else {
				nextKind();
			}
			break;
		}
	}

	#region Scene Override Methods
	protected override void AwakeScene(){
		// MW: serverAPIを用意しておく
		this.serverApi = this.gameObject.AddComponent<PacketBase>();
		this.serverApi.Delegate = (PacketBase.DelegateMethod)this.commonDelegate;

		// 事前にすべてのマスターデータをロードしておく
		LoadMasterDatas();

		// Master tables are loaded first, so each request reads the Version values after the local
		// loads have run. Starting in request_e means the load phase is not entered from here.
		this.phase = Phase.request_e;
	}

	// シーン切り替え時に引数を取る方法が用意されているので利用する
	protected override void StartScene()
	{
		// Without a parameter, the scene continues to the quest mode scene after updating.
		SceneParam param = this.getIO<SceneParam> ();
		if (param != null) {
			nextScene = param.nextScene;
		} else {
			nextScene = NEXT_MODEQUEST;
		}
	}

	protected override void UpdateScene()
	{
		switch(this.phase){
		case Phase.load_e:	// マスターデータのロード
			this.load();
			break;

		case Phase.request_e:		// 処理要求
			this.request();
			break;

		case Phase.wait_e:	// 待ち
			break;

		case Phase.exit_e:	// 終了
			// An empty name or NEXT_NONE ends this scene with code 0 instead of changing scene.
			// Otherwise the scene's own input object is passed on to the next scene.
			if (string.IsNullOrEmpty(nextScene) || nextScene.Equals(NEXT_NONE))
			{
				this.sceneExit(new SceneBase.EndResult(0));
			}
			else
			{
				this.sceneChange(nextScene, true, this.getIO<object>());
			}
			break;
		}
	}

	protected override void DestroyScene(){
	}
	#endregion // Scene Override Methods

	#region Master Datas
	/// <summary>
	/// Loads every master table from local storage synchronously, one after another. Being public
	/// and static, it can be called without an instance of this scene.
	/// </summary>
	public static void LoadMasterDatas()
	{
		// 共通部分
		LocalizedData.Initialize ();
		LocalizedData.InitDataCache ();

		MonsterData.load();			// モンスターデータのロード
		SkillData.load();				// スキルデータのロード
		MonsterLevelUpInfo.load();		// 経験値データのロード
		EvolutionCombineData.load();	// 進化合成情報データのロード
		AvatarData.load();				// アバターデータのロード
		
		// クエストはDLL化したローカライズの仕様を利用しているため、
		// 上記のLocalizedData共通ホルダーにデータ移行する。
		// そのため、繰り返しデータの移行元をクリアしたのち、InitDataCacheする。
		QuestData.InitDataCache();			// クエストデータのロード

		//ガチャ情報(ホルダー名からして、マスターデータに分類するものではない気もするが)
		GachaList.Load();	
		//TopicMonsters情報
		GachaTopicMonsterData.load();

		SkillAIList.load();			// スキルAIデータのロード
		EventMonsterBonusData.load();				// ブーストイベント対象モンスターデータのロード
		QuestMonsterBonusData.load();				// クエストボーナス対象モンスターデータのロード
		
		MonsterTypeCategoryData.load();				// モンスター種別カテゴリーデータのロード
		TeamSkillConditionData.load();				// 関連スキル成立条件データのロード
		BonusParamData.load();						// ブーストかけ合わせ時倍率データのロード
		EvolutionMaterialViewData.load();			// 進化素材表示データのロード
		AchievementInfo.LoadData();					// 実績ミッション表情報データのロード
		ManagementPrize.LoadData();					// 運営報酬情報データのロード
        MissionUserConditionData.load();            // ミッション達成条件データのロード

        // モンスターチームの表示色
        TeamTotalPower.InitFontColorBorder();
        // エモーティコン画像設定情報
		EmoticonData.load();	
	}
	#endregion // Master Datas

	#region loadKeys
	/// <summary>
	/// サーバーから取得したKeyに対応するローカルのバージョンを返す
	/// </summary>
	/// <returns>The local version from server key.</returns>
	/// <param name="key">Key.</param>
	/// <param name="id">Identifier.</param>
	public static string getLocalVersionFromServerKey(string key, int id){
		// Maps a key sent by the server to the version the client holds for that table. id selects
		// the localized text version and the SESSION_INFO slot. Unknown keys, and SESSION_INFO
		// with an id other than 0, 1 or 2, return null.
		string ret = null;

		switch(key){
		case "AVATAR_LIST":
			ret = AvatarData.Version;
			break;
		case "EVOLUTION_MATERIAL_VIEW_LIST":
			ret = EvolutionMaterialViewData.Version;
			break;
		case "EVO_COMBINE_LIST":
			ret = EvolutionCombineData.Version;
			break;
		case "GACHA_LIST":
			ret = GachaList.Version;
			break;
		case "GACHA_TOPIC_MONSTER_LIST":
			ret = GachaTopicMonsterData.Version;
			break;
		case "LOCALIZED_TEXT_LIST":
			ret = LocalizedData.GetVersion (id, false);
			break;
		case "MONSTER_LEVEL_UP_LIST":
			ret = MonsterLevelUpInfo.Version;
			break;
		case "MONSTER_LIST":
			ret = MonsterData.Version;
			break;
		case "EVENT_MONSTER_BONUS_LIST":
			ret = EventMonsterBonusData.Version;
			break;
		case "QUEST_MONSTER_BONUS_LIST":
			ret = QuestMonsterBonusData.Version;
			break;
		case "SESSION_INFO":
			SystemData.VersionInfo si = SystemData.Version;
			switch(id){
			case 0:
				ret = si.session_info0;
				break;
			case 1:
				ret = si.session_info1;
				break;
			case 2:
				ret = si.session_info2;
				break;
			}
			break;
		case "SKILL_AI_LIST":
			ret = SkillAIList.Version;
			break;
		case "SKILL_LIST":
			ret = SkillData.Version;
			break;
		case "MONSTER_TYPE_CATEGORY_LIST":
			ret = MonsterTypeCategoryData.Version;
			break;
		case "TEAM_SKILL_CONDITION_LIST":
			ret = TeamSkillConditionData.Version;
			break;
		case "BONUS_PARAM_LIST":
			ret = BonusParamData.Version;
			break;
		case "ACHIEVEMENT_MISSION_LIST":
			ret = AchievementInfo.Version;
			break;
		case "MANAGEMENT_PRIZE_LIST":
			ret = ManagementPrize.Version;
			break;
        case "MISSION_USER_CONDITION_LIST":
            ret = MissionUserConditionData.Version;
            break;
        case "EMOTICON_LIST":
            ret = EmoticonData.Version;
            break;
		default:
			break;
		}

		return ret;
	}

	private bool localizedTextCallback(string result_data){
		LocalizedData.Category.DataList data = this.serverApi.Server.JsonDecode<LocalizedData.Category.DataList>(result_data);
		LocalizedData.SetLocalizedDataList(data);
		LocalizedData.EndDataCache(NEXT_MODEQUEST == nextScene); // 最初のシーンがクエスト選択の場合は、必要なものだけを取出す
	    {
	        // The colour borders are set up again after the localized list has been replaced, as
	        // LoadMasterDatas also does after its loads.
	        TeamTotalPower.InitFontColorBorder();
	    }
		return true;
	}
	
	private bool monsterListCallback(string result_data){
		// Like the other table callbacks below, it decodes the JSON body into the table's data
		// type and passes it to InitData with true. It returns true unconditionally, so a success
		// response always advances to the next kind.
		MonsterData.List data = this.serverApi.Server.JsonDecode<MonsterData.List>(result_data);
		MonsterData.InitData (data, true);
		return true;
	}

	private bool skillListCallback(string result_data)
	{
		SkillData.Data data = this.serverApi.Server.JsonDecode<SkillData.Data>(result_data);
		SkillData.InitData(data, true);
		return true;
	}

	private bool monsterLvUpExpListCallback(string result_data)
	{
		MonsterLevelUpInfo.Data data = this.serverApi.Server.JsonDecode<MonsterLevelUpInfo.Data>(result_data);
		MonsterLevelUpInfo.InitData(data, true);
		return true;
	}

	private bool evolutionCombineListCallback(string result_data)
	{
		EvolutionCombineData.List data = this.serverApi.Server.JsonDecode<EvolutionCombineData.List>(result_data);
		EvolutionCombineData.InitData(data, true);
		return true;
	}

	private bool avatarListCallback(string result_data)
	{
		AvatarData.Data data = this.serverApi.Server.JsonDecode<AvatarData.Data>(result_data);
		AvatarData.InitData(data, true);
		return true;
	}

	private bool questListCallback(string result_data)
	{
		QuestData.DataList data = this.serverApi.Server.JsonDecode<QuestData.DataList>(result_data);
		// Quest data goes through the same set-then-EndDataCache pair as localized text instead of
		// InitData.
		QuestData.SetQuestDataList(data);
		QuestData.EndDataCache ();
		return true;
	}
	
	private bool getGachaListCallback(string result_data){
		GachaList.Data data = this.serverApi.Server.JsonDecode<GachaList.Data>(result_data);
		// The gacha list is saved explicitly after InitData, unlike the other tables here, and its
		// InitData takes no flag.
		GachaList.InitData(data);
		GachaList.Save();
		return true;
	}
	
	private bool gachaTopicMonsterListCallback(string result_data)
	{
		GachaTopicMonsterData.Data data = this.serverApi.Server.JsonDecode<GachaTopicMonsterData.Data>(result_data);
		GachaTopicMonsterData.InitData(data);
		return true;
	}

	private bool getSkillAIListCallback(string result_data)
	{
		SkillAIList.List data = this.serverApi.Server.JsonDecode<SkillAIList.List>(result_data);
		SkillAIList.InitData (data, true);
		return true;
	}

	private bool getEventMonsterBonusListCallback(string result_data)
	{
		EventMonsterBonusData.Data data = this.serverApi.Server.JsonDecode<EventMonsterBonusData.Data>(result_data);
		EventMonsterBonusData.InitData(data, true);
		return true;
	}

	private bool getQuestMonsterBonusListCallback(string result_data)
	{
		QuestMonsterBonusData.Data data = this.serverApi.Server.JsonDecode<QuestMonsterBonusData.Data>(result_data);
		QuestMonsterBonusData.InitData(data, true);
		return true;
	}

	private bool getMonsterTypeCategoryListCallback(string result_data)
	{
		MonsterTypeCategoryData.Data data = this.serverApi.Server.JsonDecode<MonsterTypeCategoryData.Data>(result_data);
		MonsterTypeCategoryData.InitData(data, true);
		return true;
	}

	private bool getTeamSkillConditionListCallback(string result_data)
	{
		TeamSkillConditionData.Data data = this.serverApi.Server.JsonDecode<TeamSkillConditionData.Data>(result_data);
		TeamSkillConditionData.InitData (data, true);
		return true;
	}

	private bool checkRaidEventCallback(string result_data)
	{
		// Nothing is decoded. Returning true lets checkRaidEventDelegate advance to the next kind.
		return true;
	}

	private bool getBonusParamListCallback(string result_data)
	{
		BonusParamData.Data data = this.serverApi.Server.JsonDecode<BonusParamData.Data>(result_data);
		BonusParamData.InitData(data, true);
		return true;
	}
	
	private bool getEvolutionMaterialViewListCallback(string result_data)
	{
		EvolutionMaterialViewData.Data data = this.serverApi.Server.JsonDecode<EvolutionMaterialViewData.Data>(result_data);
		EvolutionMaterialViewData.InitData(data, true);
		return true;
	}

	private bool getAchievementMissionListCallback(string result_data)
	{
		// 1. merge 取得したJson
		// 2. 実績をチェック AchievementInfo.InitMissionList
		// 3. 運営報酬をチェック ManagementPrize.InitPrizeInfoList

		string notModified = "same_version";

		// The same_version marker is compared for each part, so one half can update while the
		// other reports no change. A null decode result leaves both tables untouched and still
		// returns true.
		GetAchievementMissionList data = this.serverApi.Server.JsonDecode<GetAchievementMissionList>(result_data);
		if(data != null){
			// 実績ミッション
			if( data.achievementMission != null && notModified != data.achievementMission.info ) {
				AchievementInfo.InitMissionList(data.achievementMission, true);
			}
			// 運営報酬
			if( data.managementPrize != null && notModified != data.managementPrize.info ){
				ManagementPrize.InitPrizeInfoList(data.managementPrize, true);
			}
		}
		return true;
	}

    private bool getMissionUserConditionListCallback(string result_data)
    {
        MissionUserConditionData.Data data = this.serverApi.Server.JsonDecode<MissionUserConditionData.Data>(result_data);
        MissionUserConditionData.InitData(data, true);
        return true;
    }

    private bool emoticonListCallback(string result_data)
    {
        EmoticonData.Data data = serverApi.Server.JsonDecode<EmoticonData.Data>(result_data);
        EmoticonData.InitData(data, true);
        return true;
    }

	/// <summary>
	/// サーバーAPI共通のDelegate.
	/// resultCodeにより、処理を変更する.
	/// </summary>
	/// <param name="resultCode">Result code.</param>
	/// <param name="result_data">Result data.</param>
	private void commonDelegate(PacketBase.Result resultCode, string result_data){
		// Response handler for every request except the raid check. success_e decodes through
		// apiCallback, collects garbage, then calls nextKind. same_version_e has nothing to
		// decode, so it only calls nextKind. Any other code opens NetworkErrorHandler with the
		// shared PacketBase while the phase stays wait_e.
		switch(resultCode){
		case PacketBase.Result.success_e:	// success
			// The kind advances only when the callback returns true.
			if(this.apiCallback(result_data)){
				this.gabageCollection();
				this.nextKind();
			}
			break;

		case PacketBase.Result.same_version_e:
			this.nextKind();
			break;
		
		default:
			this.entrySubScene<NetworkErrorHandler>(this.serverApi);
			break;
			
		}
	}

	private void checkRaidEventDelegate(PacketBase.Result resultCode, string result_data){
		// Success, no event, event not found, boss encounter, invalid state and check interval all
		// clear the flag and advance, so request() will not post the check again while the flag
		// stays cleared. same_version_e advances but leaves the flag set.
		switch(resultCode){
		case PacketBase.Result.success_e:	// success
			SystemData.State._notCallCheckRaidEvent = false;
			if(this.apiCallback(result_data)){
				this.nextKind();
			}
			break;
		
		case PacketBase.Result.no_event_e:
		case PacketBase.Result.event_not_found_e:
		case PacketBase.Result.boss_encount_e:
			SystemData.State._notCallCheckRaidEvent = false;
			this.nextKind();
			break;
		
		case PacketBase.Result.same_version_e:
			this.nextKind();
			break;
		
		case PacketBase.Result.invalid_state_e:
		case PacketBase.Result.check_interval_e:
		{
			SystemData.State._notCallCheckRaidEvent = false;
			this.nextKind();
			break;
		}

		case PacketBase.Result.network_error_e:
		case PacketBase.Result.unknown_error_e:
			// When checkValidIgnoreErrorTime(600) is true, the error is passed over, the flag
			// cleared and the kind advanced. Otherwise a dialog is shown and the scene is resumed
			// when it closes. Button 0 opens the network error handler; any other button calls
			// updateValidIgnoreErrorTime, clears the flag and advances.
			if (EventErrorTimer.checkValidIgnoreErrorTime(600))
			{
				SystemData.State._notCallCheckRaidEvent = false;
				this.nextKind();
			}
			else
			{
				this.sceneDialogBox(
					"confirmContinueEventError", new DialogBoxBase.OnFinish(delegate(DialogBoxBase dlg, string key, int buttonIdx)
						{
							this.sceneResume();
							if (buttonIdx == 0)
							{
								this.entrySubScene<NetworkErrorHandler>(this.serverApi);
							}
							else
							{
								EventErrorTimer.updateValidIgnoreErrorTime();
								SystemData.State._notCallCheckRaidEvent = false;
								this.nextKind();
							}
						})
					);
			}
			break;
		
		default:
			this.entrySubScene<NetworkErrorHandler>(this.serverApi);
			break;
			
		}
	}
	#endregion // loadKeys

	protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
	{
		// Only NetworkErrorHandler results are handled: -1 restarts from the Boot scene, 5 ends
		// this scene and passes the handler's result on, and any other code does nothing here.
		Type endType = endScene.GetType ();
		int resultCode = result.EndCode;

		if (endType == typeof(NetworkErrorHandler))
		{
			if (resultCode == -1)
			{
				this.sceneChange("Boot", true);
			}
			else if (resultCode == 5)
			{
				sceneExit(result);
			}
		}
	}

	/// <summary>
	/// Exposes the request position to derived classes. Setting it changes which API request()
	/// posts next.
	/// </summary>
	protected RequestKind ReqKind
	{
		get { return this.reqKind; }
		set { this.reqKind = value; }
	}

	/// <summary>
	/// Setting request_e makes the next frame post the current kind, and setting load_e starts the
	/// table load walk at the current loadKind.
	/// </summary>
	protected Phase CurrentPhase
	{
		get { return this.phase; }
		set { this.phase = value; }
	}

	/// <summary>
	/// Compared by value with nextScene when exiting. NEXT_MODEQUEST also selects the argument
	/// passed to EndDataCache in localizedTextCallback.
	/// </summary>
	public static string NEXT_NONE = "Next_None";
	public static string NEXT_MODEQUEST = "ModeQuest";

	/// <summary>
	/// Null until StartScene sets it. An empty or NEXT_NONE value makes the exit phase end the
	/// scene instead of changing it.
	/// </summary>
	protected string nextScene = null;

	// リスエストAPI関数群
	
	/// <summary>
	/// GET API 発行.
	/// </summary>
	/// <param name="apiName">Name.</param>
	/// <param name="version">Version.</param>
	/// <param name="method">Method.</param>
	private void callGetApi(string apiName, string version, ApiCallback method){
		// The delegate is assigned again on every call because CheckRaidEvent swaps in
		// checkRaidEventDelegate on the same component. apiCallback is set before posting, so it
		// is ready when the response arrives.
		this.apiCallback = method;
		this.serverApi.Delegate = (PacketBase.DelegateMethod)this.commonDelegate;
		this.serverApi.InitPacket ( );
		this.serverApi.SetParam("version", version );
		// Setting wait_e after posting stops request() from posting again on the next frame, and
		// the response delegate moves the phase on.
		this.serverApi.post(apiName,true, true);
		this.phase = Phase.wait_e;
	}

	/// <summary>
	/// Same as callGetApi except that the body carries a list parameter instead of a version.
	/// </summary>
	private void callGetListApi(string apiName, string list, ApiCallback method)
	{
		this.apiCallback = method;
		this.serverApi.Delegate = (PacketBase.DelegateMethod)this.commonDelegate;
		this.serverApi.InitPacket ( );
		this.serverApi.SetParam("list", list);
		this.serverApi.post(apiName,true, true);
		this.phase = Phase.wait_e;
	}

	private void CheckRaidEvent(ApiCallback method)
	{
		this.apiCallback = method;
		// Switches the shared component to the raid delegate, which callGetApi and callGetListApi
		// later replace with commonDelegate. No parameter is set, and post is called with both
		// flags false.
		this.serverApi.Delegate = (PacketBase.DelegateMethod)this.checkRaidEventDelegate;
		this.serverApi.InitPacket ( );
		this.serverApi.post("CheckRaidEvent", false, false);
		this.phase = Phase.wait_e;
	}
}
