/*
 * Base for synchronized objects. Each registers with the current PUN through PUNManager on Awake,
 * retries every Update until one exists, and unregisters on destroy, which keeps PUN's lookup list
 * current. It also derives a player ID and gates the host and owner commands.
 */
using UnityEngine;

/// <summary>
/// PUNで同期するオブジェクトの基底
/// 生成時にPUNへ登録され、PlayerIDや所有者の判定、切断・破棄の通知を持つ
/// </summary>
public class PUNSerializeObject : Photon.MonoBehaviour
{
	/// <summary>登録先のPUN</summary>
	protected PUN _pun = null;

	/// <summary>
	/// 上書きしたプレイヤーID（-1なら所有者のIDを使う）
	/// オフラインへ切り替えた後も元のIDでパーティ情報を引けるようにする
	/// </summary>
	private int playerID = -1;

	protected virtual void Awake()
	{
		attachPUN();
	}

	protected virtual void Update()
	{
		// PUNが作り直された場合は登録し直す
		if (null == _pun)
		{
			// Also covers an Awake that ran before Setup created the PUN.
			attachPUN();
		}
	}

	protected virtual void OnDestroy()
	{
		if (null != _pun)
		{
			_pun.removeSerializeObject(this);
		}
		_pun = null;
	}

	private void attachPUN()
	{
		if (!SingletonGO<PUNManager>.IsInstance())
		{
			return;
		}
		_pun = SingletonGO<PUNManager>.GetInstance().GetPUN();
		if (null != _pun)
		{
			_pun.addSerializeObject(this);
		}
	}

	/// <summary>
	/// 自分のオブジェクトか
	/// </summary>
	public bool isMine
	{
		get { return null != photonView && photonView.isMine; }
	}

	/// <summary>
	/// プレイヤーID（PhotonPlayer.ID）
	/// </summary>
	public int PlayerID
	{
		get
		{
			// Any value of 0 or more wins, so setPlayerID(-1) returns to the owner's ID. With no
			// view the result is -1.
			if (0 <= playerID)
			{
				return playerID;
			}
			return (null != photonView) ? photonView.ownerId : -1;
		}
	}

	/// <summary>
	/// プレイヤーIDを上書きする
	/// </summary>
	public void setPlayerID(int id)
	{
		playerID = id;
	}

	/// <summary>
	/// 所有者のプレイヤー名
	/// </summary>
	public string Name
	{
		get
		{
			if (null == photonView || null == photonView.owner)
			{
				return string.Empty;
			}
			return photonView.owner.name;
		}
	}

	/// <summary>
	/// このオブジェクトの所有者をルームから外す（ホストのみ）
	/// </summary>
	public void closeConnection_CMD()
	{
		// Only the host may close a connection, and never for its own object.
		if (!PhotonNetwork.isMasterClient || isMine || null == photonView)
		{
			return;
		}
		PhotonPlayer owner = photonView.owner;
		if (null != owner)
		{
			PhotonNetwork.CloseConnection(owner);
		}
	}

	/// <summary>
	/// 全員の画面からこのオブジェクトを消す（所有者かホストのみ）
	/// </summary>
	public void destroyNotification_CMD()
	{
		if (null == photonView)
		{
			return;
		}
		if (isMine || PhotonNetwork.isMasterClient)
		{
			PhotonNetwork.Destroy(gameObject);
		}
	}
}
