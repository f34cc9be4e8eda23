/*
 * Keeps device-side achievement state in static storage shared by all callers: a new-flag and the
 * progress value seen when each entry was created, plus the last-seen claimable reward count. Load
 * replaces the in-memory state from a file holding three parallel lists, and Save writes it back
 * in the same layout. Callers create entries with TryCreateState and read or clear flags in
 * memory. Setting LatestRewardCount writes everything to the file.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 実績(アチーブメント)の端末側の状態. 実績ごとの新着マークと、達成し始めたときの値、
/// 前回見た報酬受け取り可能数を端末に保存します.
/// </summary>
public class AchievementState : DataCache
{
	/// <summary>
	/// Version string written with each save.
	/// </summary>
	public const string achievementStateVer = "0.1.0";
	public static string achievementStateFile = "AchievementState.sys";

	/// <summary>
	/// 保存形式.
	/// </summary>
	[Serializable]
	public sealed class State_v010
	{
		public List<uint>	ids				= new List<uint>();		///< 実績ID
		public List<int>	initialValues	= new List<int>();		///< 状態を作ったときの値
		public List<bool>	isNews			= new List<bool>();		///< 新着か
		public int			latestRewardCount;						///< 前回見た報酬受け取り可能数
	}

	/// <summary>
	/// In-memory form of one entry. Instances are mutable, and ClearStateNew changes them in place.
	/// </summary>
	private sealed class StateInfo
	{
		public int	initialValue;
		public bool	isNew;
	}

	private static Dictionary<uint, StateInfo>	_states				= new Dictionary<uint, StateInfo>();
	private static int							_latestRewardCount	= 0;

	/// <summary>
	/// 端末から読み込みます. ファイルがないか読めなければ空の状態.
	/// </summary>
	public static void Load()
	{
		// The state is reset first, so a missing or unreadable file leaves an empty state instead
		// of stale data.
		_states.Clear();
		_latestRewardCount = 0;

		SaveData data = DataCache.dataLoad(achievementStateFile, TargetDir.Document_e);
		if (null == data)
		{
			return;
		}
		State_v010 loadInfo = deserialize(data.data) as State_v010;
		if (null == loadInfo)
		{
			Debug.LogError("unsupport binary version: [ version:{0} ]", data.version);
			return;
		}
		// Only the length of the shortest list is used, so extra items in a longer list are
		// dropped instead of throwing. An id that appears twice keeps its last values.
		int count = Math.Min(loadInfo.ids.Count, Math.Min(loadInfo.initialValues.Count, loadInfo.isNews.Count));
		for (int i = 0; i < count; ++i)
		{
			StateInfo info = new StateInfo();
			info.initialValue = loadInfo.initialValues[i];
			info.isNew = loadInfo.isNews[i];
			_states[loadInfo.ids[i]] = info;
		}
		_latestRewardCount = loadInfo.latestRewardCount;
	}

	/// <summary>
	/// 端末に保存します.
	/// </summary>
	public static bool Save()
	{
		State_v010 saveInfo = new State_v010();
		// All three lists are filled in the same loop, so index i describes the same achievement
		// in each.
		foreach (KeyValuePair<uint, StateInfo> kv in _states)
		{
			saveInfo.ids.Add(kv.Key);
			saveInfo.initialValues.Add(kv.Value.initialValue);
			saveInfo.isNews.Add(kv.Value.isNew);
		}
		saveInfo.latestRewardCount = _latestRewardCount;
		return DataCache.dataSave(achievementStateFile, achievementStateVer, saveInfo, TargetDir.Document_e, false);
	}

	/// <summary>
	/// 状態がなければ新着として作ります(値は作ったときの進捗).
	/// </summary>
	/// <returns>新しく作ったらtrue</returns>
	public static bool TryCreateState(uint achievementId, int value)
	{
		// Existing entries are never overwritten, so the first recorded value and a cleared flag
		// survive later calls.
		if (_states.ContainsKey(achievementId))
		{
			return false;
		}
		StateInfo info = new StateInfo();
		info.initialValue = value;
		info.isNew = true;
		_states[achievementId] = info;
		return true;
	}

	/// <summary>
	/// 状態を作ったときの進捗. 状態がなければ0.
	/// </summary>
	public static int GetInitialValue(uint achievementId)
	{
		StateInfo info;
		// A missing id gives 0, the same result as an entry created with value 0.
		return _states.TryGetValue(achievementId, out info) ? info.initialValue : 0;
	}

	/// <summary>
	/// 新着マークを消します.
	/// </summary>
	public static void ClearStateNew(uint achievementId)
	{
		StateInfo info;
		if (_states.TryGetValue(achievementId, out info))
		{
			// Only memory changes here. The flag reaches the file on the next Save, for example
			// the one the LatestRewardCount setter makes.
			info.isNew = false;
		}
	}

	/// <summary>
	/// 新着の実績か.
	/// </summary>
	public static bool IsNewMission(uint achievementId)
	{
		StateInfo info;
		return _states.TryGetValue(achievementId, out info) && info.isNew;
	}

	/// <summary>
	/// 新着の実績の数.
	/// </summary>
	public static int GetNewMissionCount()
	{
		int count = 0;
		foreach (StateInfo info in _states.Values)
		{
			if (info.isNew)
			{
				++count;
			}
		}
		return count;
	}

	/// <summary>
	/// 前回見た報酬受け取り可能数. 設定すると(新着マークも含めて)保存します.
	/// </summary>
	public static int LatestRewardCount
	{
		get { return _latestRewardCount; }
		set
		{
			// The setter saves even when the value has not changed.
			_latestRewardCount = value;
			Save();
		}
	}
}
