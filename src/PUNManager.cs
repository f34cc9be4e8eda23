/*
 * Owns the single PUN component. Setup creates it under this object and connects, and Cleanup
 * closes and destroys it, or still disconnects Photon when there is none.
 */
using UnityEngine;

/// <summary>
/// PUNの生成と破棄を管理する
/// Setupで接続を始め、Cleanupで切断して同期オブジェクトを片付ける
/// </summary>
public class PUNManager : SingletonGO<PUNManager>
{
	/// <summary>現在のPUN（未接続ならnull）</summary>
	private PUN pun = null;

	/// <summary>
	/// PUNを取得する
	/// </summary>
	public PUN GetPUN()
	{
		// Unity's equality makes a destroyed PUN compare equal to null, so this drops the stale
		// reference and callers get a real null.
		if (null == pun)
		{
			// 破棄済みの参照は持たない
			pun = null;
		}
		return pun;
	}

	/// <summary>
	/// PUNを生成してマッチングサーバーへの接続を開始する
	/// 既に生成済みの場合は何もしない
	/// </summary>
	public void Setup()
	{
		if (null != GetPUN())
		{
			return;
		}
		GameObject go = new GameObject("PUN");
		go.transform.parent = transform;
		pun = go.AddComponent<PUN>();
		pun.Connect();
	}

	/// <summary>
	/// 切断して同期オブジェクトを全て破棄する
	/// PUNが無い場合もオフラインのルームなどが残らないよう切断する
	/// </summary>
	public void Cleanup()
	{
		PUN target = GetPUN();
		pun = null;
		if (null != target)
		{
			target.Close();
			Destroy(target.gameObject);
			return;
		}
		if (PhotonNetwork.connected || PhotonNetwork.offlineMode)
		{
			PhotonNetwork.Disconnect();
		}
	}
}
