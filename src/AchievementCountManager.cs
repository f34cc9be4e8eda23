using UnityEngine;
using System;

/// <summary>
/// タスク進捗のカウントの管理
/// </summary>
public class AchievementCountManager : AnalyticsManager<AchievementCountManager>
{
	/// <summary>
	/// アチーブメントテクニック情報
	/// </summary>
	[System.Serializable]
	public class PazzleTechniqueInfo
	{
		public int OBNERIX = 0;			//テトリス
		public int TSPIN = 0;			//T-Spin
		public int MINITSPIN = 0;		//Mini T-Spin
		public int LINE = 0;			//単一ライン消灯
		public int ALLLINE = 0;		//全部消す
		public int REN = 0;				//REN発動
		public int REN1 = 0;			//REN発動1
		public int B2B = 0;				//b2b発動
		public int SKILL = 0;			//スキル発動
	}
	
	public const string OBNERIX = "obnerix";					//テトリス
	public const string TSPIN = "tspin";					//T-Spin
	public const string MINI_TSPIN = "miniTspin";			//Mini T-Spin
	public const string LINE = "line";						//単一ライン消灯
	public const string ALL_LINE = "allLine";				//全部消す
	public const string REN = "ren";						//連続ヒットしてます
	public const string REN1 = "ren1";						//1列発動
	public const string B2B = "b2b";						//b to b 発動中
	public const string SKILL = "skill";					//スキル発動

	private PazzleTechniqueInfo _pazzleTechniqueInfo;


	/// <summary>
	/// 初期化処理
	/// </summary>
	protected override void initialize()
	{
		// Starts each instance with a zeroed counter set, so reads before any Load see zeros
		// rather than null.
		ClearPazzleTechniqueInfo();
	}

	//--------other
	/// <summary>
	/// Determines whether this instance is secure key the specified key.
	/// </summary>
	/// <returns><c>true</c> if this instance is secure key the specified key; otherwise, <c>false</c>.</returns>
	/// <param name="key">Key.</param>
	protected override bool IsSecureKey(string key)
	{
		// Every counter key is treated as secure by the base store.
		return true;
	}

	/// <summary>
	/// 値の型を返す
	/// </summary>
	/// <returns>The type code.</returns>
	protected override System.TypeCode GetTypeCode (string key)
	{
		// All counters are stored as Int32, which matches the (int) casts in
		// SetPazzleTechniqueInfo.
		return System.TypeCode.Int32;
	}

	//データクリア
	private void ClearAllData()
	{
		// Drops both the local snapshot and the base store's values, so the counts restart from
		// zero.
		ClearPazzleTechniqueInfo();
		ClearData();
	}

	//--------Set&Load

	//エンコード情報セット
	private void SetPazzleTechniqueInfo()
	{
		// Load(null) leaves the field null, so it is recreated here before the copy.
		if(_pazzleTechniqueInfo == null)
		{
			_pazzleTechniqueInfo = new PazzleTechniqueInfo();
		}

		_pazzleTechniqueInfo.OBNERIX = GetValue(OBNERIX) != null ? (int)GetValue(OBNERIX) : 0;
		_pazzleTechniqueInfo.TSPIN = GetValue(TSPIN) != null ? (int)GetValue(TSPIN) : 0;
		_pazzleTechniqueInfo.MINITSPIN = GetValue(MINI_TSPIN) != null ? (int)GetValue(MINI_TSPIN) : 0;
		_pazzleTechniqueInfo.LINE = GetValue(LINE) != null ? (int)GetValue(LINE) : 0;
		_pazzleTechniqueInfo.ALLLINE = GetValue(ALL_LINE) != null ? (int)GetValue(ALL_LINE) : 0;
		_pazzleTechniqueInfo.REN = GetValue(REN) != null ? (int)GetValue(REN) : 0;
		_pazzleTechniqueInfo.REN1 = GetValue(REN1) != null ? (int)GetValue(REN1) : 0;
		_pazzleTechniqueInfo.B2B = GetValue(B2B) != null ? (int)GetValue(B2B) : 0;
		_pazzleTechniqueInfo.SKILL = GetValue(SKILL) != null ? (int)GetValue(SKILL) : 0;
	}

	//エンコード情報読み込みからデータセット
	private void LoadAllData()
	{
		if(_pazzleTechniqueInfo == null)
		{
			// A null snapshot writes nothing, so the store keeps whatever values it already had.
			return;
		}

		SetValue(OBNERIX,_pazzleTechniqueInfo.OBNERIX);
		SetValue(TSPIN,_pazzleTechniqueInfo.TSPIN);
		SetValue(MINI_TSPIN,_pazzleTechniqueInfo.MINITSPIN);
		SetValue(LINE,_pazzleTechniqueInfo.LINE);
		SetValue(ALL_LINE,_pazzleTechniqueInfo.ALLLINE);
		SetValue(REN,_pazzleTechniqueInfo.REN);
		SetValue(REN1,_pazzleTechniqueInfo.REN1);
		SetValue(B2B,_pazzleTechniqueInfo.B2B);
		SetValue(SKILL,_pazzleTechniqueInfo.SKILL);
	}

	//-----public関係

	/// <summary>
	/// パズル技進捗情報の開始
	/// </summary>
	public void StartReservePazzleTechniqueInfo()
	{
		// Start and end both reset the counts, so one run's moves never carry into the next.
		ClearAllData();
	}

	/// <summary>
	/// パズル技進捗情報の終了
	/// </summary>
	public void EndReservePazzleTechniqueInfo()
	{
		ClearAllData();
	}

	/// <summary>
	/// アイテム進捗情報のクリア
	/// </summary>
	public void ClearPazzleTechniqueInfo()
	{
		_pazzleTechniqueInfo = new PazzleTechniqueInfo();
	}
	
	/// <summary>
	/// アイテム進捗情報情報のみ返す
	/// </summary>
	/// <returns>The pazzle technique info.</returns>
	public string GetPazzleTechniqueInfo()
	{
		string encode = string.Empty;
		
		//エンコード情報セット
		SetPazzleTechniqueInfo();

		//エンコードして返す
		if(_pazzleTechniqueInfo == null)
		{
			return encode;
		}

		//エンコードしてかえす
		encode = EncodeData(_pazzleTechniqueInfo);

		return encode;
	}

	/// <summary>
	/// アイテム進捗情報情報のみ保存
	/// </summary>
	/// <returns>The pazzle technique info.</returns>
	public PazzleTechniqueInfo SavePazzleTechniqueInfo()
	{
		//エンコード情報セット
		SetPazzleTechniqueInfo();

		//情報を返す
		return _pazzleTechniqueInfo;
	}

	/// <summary>
	/// アイテム進捗情報情報をロード
	/// </summary>
	/// <param name="pazzleTechniqueInfo">Pazzle technique info.</param>
	public void Load(PazzleTechniqueInfo pazzleTechniqueInfo)
	{
		// The caller's object becomes the snapshot and is written into the store.
		_pazzleTechniqueInfo = pazzleTechniqueInfo;
		

		//対象データに流し込む
		LoadAllData();
	}

	/// <summary>
	/// ログの表示
	/// </summary>
	public void ShowLog()
	{
		Debug.Log("************[Achievement Pazzle DATA]************");
		SetPazzleTechniqueInfo();
		if(_pazzleTechniqueInfo != null)
		{
			Debug.Log("OBNERIX:"+_pazzleTechniqueInfo.OBNERIX);
			Debug.Log("TSPIN:"+_pazzleTechniqueInfo.TSPIN);
			Debug.Log("MINITSPIN:"+_pazzleTechniqueInfo.MINITSPIN);
			Debug.Log("LINE:"+_pazzleTechniqueInfo.LINE);
			Debug.Log("ALLLINE:"+_pazzleTechniqueInfo.ALLLINE);
			Debug.Log("REN:"+_pazzleTechniqueInfo.REN);
			Debug.Log("REN1:"+_pazzleTechniqueInfo.REN1);
			Debug.Log("B2B:"+_pazzleTechniqueInfo.B2B);
			Debug.Log("SKILL:"+_pazzleTechniqueInfo.SKILL);
		}
		Debug.Log("**********************************");
	}
}
