/*
 * Keeps the discovery table in static fields, loading it lazily through
 * MonsterLibraryDiscoveryFlagCache on the first query or update and writing it back later. Each
 * public accessor calls loadOnce first, and changes only set _needSave. The actual write happens
 * in testSave, which the singleton's Update drives each frame and OnApplicationQuit forces. The
 * table also carries a flag telling callers to re-fetch discoveries from the server, and loadOnce
 * raises it whenever loading fails.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// モンスター図鑑発見フラグ.
/// </summary>
public class MonsterLibraryDiscoveryFlagLocal : SingletonGO< MonsterLibraryDiscoveryFlagLocal > {
    /// <summary>
    /// Assigned by loadOnce; every accessor tolerates it being null.
    /// </summary>
    static Dictionary< uint, MonsterLibraryDiscoveryFlagCache.Info > _listDiscoveryFlag;
	static bool _reacquisitionServer;
	/// <summary>
	/// Marks unsaved changes for testSave.
	/// </summary>
	static bool _needSave = false;
	/// <summary>
	/// Set before the load attempt, so a failed load is never retried.
	/// </summary>
	static bool _loaded = false;

	/// <summary>
	/// サーバからの再取得の有無.
	/// </summary>
	/// <returns>サーバからの再取得の有無(trueは再取得必要).</returns>
	static public bool isReacquisitionServer()
	{
		return _reacquisitionServer;
	}

	/// <summary>
	/// サーバからの再取得の有無の設定.
	/// </summary>
	/// <param name="val">サーバからの再取得(trueは再取得必要).</param>
	static public void setReacquisitionServer( bool val )
	{
		// Changes the flag in memory only and does not set _needSave, so it reaches disk with the
		// next change or the forced save on quit.
		_reacquisitionServer = val;
	}

    /// <summary>
    /// フラグ登録.
    /// </summary>
    /// <param name="monsterId">登録するモンスターID.</param>
    static public void SetFlag( uint monsterId ) {

		// Two-step behaviour: an unknown ID is added with resultDisp true, a later call on that ID
		// clears resultDisp to false, and after that calls change nothing and mark no save; e.g.
		// SetFlag(7) twice leaves entry 7 with resultDisp false.
		loadOnce();

        if (_listDiscoveryFlag == null) {
            return;
        }

        if( _listDiscoveryFlag.ContainsKey( monsterId ) )
		{
            if (_listDiscoveryFlag[monsterId].resultDisp == false) {
                return;
            }
            _listDiscoveryFlag[monsterId].resultDisp = false;
		}
		else
		{
			MonsterLibraryDiscoveryFlagCache.Info information = new MonsterLibraryDiscoveryFlagCache.Info();
			information.monsterId = monsterId;
			information.createDate.date = ObneRix.DateTime.AdjustUtcNow.ToString();
			information.resultDisp = true;
            _listDiscoveryFlag.Add(monsterId, information);
		}
		_needSave = true;
	}

    /// <summary>
    /// フラグ登録.
    /// </summary>
    /// <param name="monsterId">登録するモンスターID.</param>
    /// <param name="date">登録日.</param>
    static public void SetFlagEx(uint monsterId, ObneRix.DateTime date)
    {

        // Same steps as SetFlag, but a newly added entry takes the caller's date object instead of
        // the current UTC time.
        loadOnce();

        if (_listDiscoveryFlag == null) {
            return;
        }

        if (_listDiscoveryFlag.ContainsKey(monsterId))
        {
            if (_listDiscoveryFlag[monsterId].resultDisp == false) {
                return;
            }
            _listDiscoveryFlag[monsterId].resultDisp = false;
        }
        else
        {
            MonsterLibraryDiscoveryFlagCache.Info information = new MonsterLibraryDiscoveryFlagCache.Info();
            information.monsterId = monsterId;
            information.createDate = date;
            information.resultDisp = true;
            _listDiscoveryFlag.Add(monsterId, information);
        }
        _needSave = true;
    }

    /// <summary>
    /// Gets the flag info.
    /// </summary>
    /// <returns>The flag info.</returns>
    /// <param name="monsterId">モンスターID.</param>
    static public MonsterLibraryDiscoveryFlagCache.Info GetFlagInfo(uint monsterId)
    {
        loadOnce();
        if (_listDiscoveryFlag == null) {
            return null;
        }
        // Returns the stored Info itself, so edits by the caller change the table but do not set
        // _needSave.
        if( _listDiscoveryFlag.ContainsKey( monsterId ) == false )
		{
            return null;
        }
        return _listDiscoveryFlag[monsterId];
    }

	/// <summary>
	/// 図鑑獲得数を取得.
	/// </summary>
	/// <returns>図鑑獲得数を取得</returns>
	static public int GetAchievementMonsterNum()
    {
		loadOnce();
		if ( _listDiscoveryFlag == null )
		{
            return 0;
		}
		// Counts every stored entry, including those SetResultDisp created for IDs never passed to
		// SetFlag.
		return _listDiscoveryFlag.Count;
	}

    /// <summary>
    /// フラグチェック(リザルト画像).
    /// </summary>
    /// <returns>リザルト画像表示:true 表示済み:false.</returns>
    /// <param name="monsterId">モンスターID.</param>
    static public bool CheckResultDisp(uint monsterId)
    {
		loadOnce();
		if ( _listDiscoveryFlag == null )
		{
			// With no table, or no entry for the ID, the result image is treated as still to be
			// shown.
			return true;
		}

        MonsterLibraryDiscoveryFlagCache.Info information;
        if(_listDiscoveryFlag.TryGetValue(monsterId, out information))
        {
            return information.resultDisp;
        }
		return true;
    }
	
	/// <summary>
    /// フラグ登録(リザルト画像).
    /// </summary>
    /// <param name="monsterId">モンスターID.</param>
	static public void SetResultDisp( uint monsterId )
    {
		// Ends with resultDisp false: an unknown ID is added already marked shown, an entry still
		// true is cleared, and an entry already false is left alone without a save.
		loadOnce();
		if ( _listDiscoveryFlag == null )
		{
			return;
		}
		MonsterLibraryDiscoveryFlagCache.Info information;
		if( !_listDiscoveryFlag.TryGetValue( monsterId, out information ) )
		{
	        information = new MonsterLibraryDiscoveryFlagCache.Info();
            information.monsterId = monsterId;
            information.createDate.date = ObneRix.DateTime.AdjustUtcNow.ToString();
            _listDiscoveryFlag.Add(monsterId, information);
		}
		else
		{
            if (information.resultDisp == false) {
                return;
            }
		}
        information.resultDisp = false;
		_needSave = true;
    }

    /// <summary>
    /// フラグ情報を全削除.
    /// </summary>
    static public void Clear()
    {
		loadOnce();
		if ( _listDiscoveryFlag == null ) {
            return;
        }
		// Marks a save even when the table was already empty.
		_needSave =true;
        _listDiscoveryFlag.Clear();
    }

	#region Monobehavior
	void Update()
	{
		// Polled every frame, so several changes within one frame are written in one save.
		testSave();
	}

	/// <summary>
	/// アプリ終了.
	/// </summary>
	void OnApplicationQuit()
	{
		// Forced, so the table is written on quit even without pending changes, as long as it was
		// loaded.
		testSave( true );
	}
	#endregion

	/// <summary>
	/// 一回だけのロード.
	/// </summary>
	static void loadOnce()
	{
		if ( _loaded )
		{
			return;
		}
		// Set before loading, so an exception or missing file still counts as loaded and later
		// calls do not retry.
		_loaded = true;

        MonsterLibraryDiscoveryFlagCache.MonsterFlagTables monsterFlagTable;
		try
		{
			monsterFlagTable = MonsterLibraryDiscoveryFlagCache.LoadLibrary();
        }
        catch (System.Exception loadException)
        {
            Debug.LogError("MonsterLibrary load " + loadException.ToString());
            monsterFlagTable = null;
        }

		// Null covers a missing file, an unsupported format and a caught exception; the library
		// then starts empty and asks for a re-fetch from the server.
		if( monsterFlagTable == null )
		{
            monsterFlagTable = new MonsterLibraryDiscoveryFlagCache.MonsterFlagTables();
            monsterFlagTable._listDiscoveryFlag = new Dictionary<uint, MonsterLibraryDiscoveryFlagCache.Info>();
			Debug.LogWarning("Invalid MonsterLibraryDiscoveryFlag(Reacquisition Server)");
			_reacquisitionServer = true;
        }
		else
		{
			_reacquisitionServer = monsterFlagTable._reacquisitionServer;
		}
		_listDiscoveryFlag = monsterFlagTable._listDiscoveryFlag;
	}

	/// <summary>
	/// 保存.
	/// </summary>
	/// <param name="force">強制.</param>
	static void testSave( bool force = false )
	{
		if( !force )
		{
			if( !_needSave )
			{
				return;
			}
		}
		// Cleared before the loaded check and the write, so a skipped or failed save is not
		// retried until the next change.
		_needSave = false;
		if ( !_loaded )
		{
			return;
		}
		MonsterLibraryDiscoveryFlagCache.MonsterFlagTables monsterFlagTable = new MonsterLibraryDiscoveryFlagCache.MonsterFlagTables();
		// The live dictionary is handed over, not a copy.
		monsterFlagTable._listDiscoveryFlag = _listDiscoveryFlag;
		monsterFlagTable._reacquisitionServer = _reacquisitionServer;

		try
		{
			MonsterLibraryDiscoveryFlagCache.SaveLibrary( monsterFlagTable );
        }
        catch (System.Exception saveException)
        {
            Debug.LogError("MonsterLibrary save " + saveException.ToString());
        }
    }
}
