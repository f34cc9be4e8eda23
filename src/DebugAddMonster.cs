/*
 * Posts a fixed number of DebugAddMonster requests to the server, one at a time, then ends the
 * scene. UpdateScene builds and posts one request while step is 0 and moves step to 1, where it
 * waits. addMonsDelegate is registered as the ServerApi callback in AwakeScene. It logs the
 * response, counts it in addCnt, and either sets step back to 0 for the next request or exits once
 * addCnt reaches the AddParam count. Because step starts at its default of 0, the first frame
 * already posts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// モンスターを追加する
/// </summary>
public class DebugAddMonster : SceneBase
{
	/// <summary>
	/// 追加時に使用する情報を設定するクラス
	/// </summary>
	public class AddParam
	{
		/// <summary>
		/// 追加数
		/// </summary>
		public int addNum = 4;
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public AddParam()
		{
		}
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public AddParam( int num )
		{
			addNum = num;
		}
		
	}

	/// <summary> マスタに登録されているモンスターIDの配列。</summary>
	private static uint[] _monsterIds = new uint[]{
		24,
		31,
		44,
		81
	};
	/// <summary>追加時に使用するスキルIDの配列です。</summary>
	private static uint[] _skillIdTbl = new uint[]{
		1,
		171,
		351,
		391,
	};
	/// <summary>モンスターIDの一覧です。</summary>
	private static uint[] _monsterIds2 = new uint[]{
		1,	2,	3,	4,	5,	6,	7,	8,	9,	10,	11,	12,	13,	14,	15,	16,	17,	18,	19,	20,	21,	22,	23,	24,	25,	
		26,	27,	28,	29,	30,	31,	32,	33,	34,	35,	36,	37,	38,	39,	40,	41,	42,	43,	44,	45,	46,	47,	48,	49,	50,	
		51,	52,	53,	54,	55,	56,	57,	58,	59,	60,	61,	62,	63,	64,	65,	66,	67,	68,	69,	70,	71,	72,	73,	74,	75,	
		76,	77,	78,	79,	80,	81,	82,	83,	84,	85,	86,	87,	88,	89,	90,	91,	92,	93,	94,	95,	96,	97,	98,	99,	100,	
		101,	102,	103,	104,	105,	106,	107,	108,	109,	110,	111,	112,	113,	114,	115,	116,	117,	118,	119,	120,	121,	122,	123,	124,	125,	
		126,	127,	128,	129,	130,	131,	132,	133,	134,	135,	136,	137,	138,	139,	140,	141,	142,	143,	144,	145,	146,	147,	148,	149,	150,	
		151,	152,	153,	154,	155,	156,	157,	158,	159,	160,	161,	162,	163,	164,	165,	166,	167,	168,	169,	170,	171,	172,	173,	174,	175,	
		176,	177,	178,	179,	180,	181,	182,	183,	184,	185,	186,	187,	188,	189,	190,	191,	192,	193,	194,	195,	196,	197,	198,	199,	200,	
		201,	202,	203,	204,	205,	206,	207,	208,	209,	210,	211,	212,	213,	214,	215,	216,	217,	218,	219,	220,	221,	222,	223,	224,	225,	
		226,	227,	228,	229,	230,	231
	};
	
	/// <summary>処理ステップ</summary>
	private int step;

	/// <summary>追加カウンタ</summary>
	private int addCnt;

	/// <summary>サーバーとの通信を行うインスタンスです。</summary>
	private ServerApi serverApi;

	/// <summary>初期化処理を行います。</summary>
	protected override void AwakeScene()
	{
		addCnt = 0;
		// 通信
		serverApi = gameObject.AddComponent<ServerApi>();
		// The callback is set before any post, so every response reaches addMonsDelegate.
		serverApi.Callback = addMonsDelegate;
	}
	
	/// <summary>更新</summary>
	protected override void UpdateScene()
	{
		KeyValuePair<String,String>[] paramAry = new KeyValuePair<String,String>[7];

		switch( step )
		{
		case 0: // モンスタ・スキルを追加
			SystemData.AccountInfo userInfo = SystemData.Account;

			int len = _monsterIds.Length;
			int slen = _skillIdTbl.Length;
			paramAry[0] = new KeyValuePair<string, string>("gameuser_id", userInfo.gameuser_id);

			// The first len requests take monster IDs in table order and later ones pick at
			// random; with the default count of 4 and four table entries, requests 0 to 3 use the
			// entries in order and none is random.
			int idx = this.addCnt >= len ? UnityEngine.Random.Range(0, len) : addCnt;
			uint monsterId = _monsterIds[idx];
			paramAry[1] = new KeyValuePair<string, string>("param0", "monsterId@"+monsterId);
			// Unity's integer Random.Range excludes the upper bound, so level and skill level fall
			// in 1 to 9 and the skill experience below in 1 to 99.
			paramAry[2] = new KeyValuePair<string, string>("param1", "level@"+UnityEngine.Random.Range(1, 10));
			// The leader skill is always random, while the use skill below follows the same
			// order-then-random rule as the monster ID.
			idx = UnityEngine.Random.Range(0, slen);
			uint lSkillId = _skillIdTbl[idx];
			paramAry[3] = new KeyValuePair<string, string>("param2", "skillIdLeader@"+lSkillId);
			idx = this.addCnt >= slen ? UnityEngine.Random.Range(0, slen) : addCnt;
			uint eSkillId = _skillIdTbl[idx];
			paramAry[4] = new KeyValuePair<string, string>("param3", "skillIdUse@"+eSkillId);
			paramAry[5] = new KeyValuePair<string, string>("param4", "skillLvUse@"+UnityEngine.Random.Range(1, 10));
			paramAry[6] = new KeyValuePair<string, string>("param5", "skillExpUse@"+UnityEngine.Random.Range(1, 100));

			serverApi.post<ServerAccess.Result>("DebugAddMonster", paramAry);
			++step;
			break;

		case 1: // 追加中
			break;
		}
	}
	
	/// <summary>破棄</summary>
	protected override void DestroyScene()
	{
	}

	/// <summary>モンスタ追加の、通信からのデリゲート関数です。</summary>
	/// <param name="responce">レスポンス情報を含む何か</param>
	private void addMonsDelegate( ServerAccess.Result responce )
	{
		DebugAddMonster.AddParam ma = getIO<DebugAddMonster.AddParam>();
		Debug.Log(responce.result_info);
		Debug.Log(responce.result_data);
		Debug.Log(responce.error_info);
		// Every response is counted, whatever its error_info, so a failed post still uses up one
		// of the addNum requests.
		this.addCnt++;
		if (this.addCnt < ma.addNum)
		{
			this.step = 0;
		}
		else
		{
			sceneExit(new EndResult());
		}
	}

	public static uint[] _MonsterIds {
		get {
			// Exposes the full ID list, which this class's own requests do not use; they draw only
			// from _monsterIds.
			return _monsterIds2;
		}
	}

}
