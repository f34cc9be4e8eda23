using UnityEngine;

/// <summary>
/// パズル画面(ObnerixBase)の表示部品の基底.
/// エンジンのメッセージを受け(HandleMessage)、ObnerixMainから更新(Update)されます.
/// ブロックの描画はObnerixBaseの描画バッファ(ObnerixField)を書き換えて行います.
/// </summary>
public abstract class CommonBaseView : DRASANEX.Messaging.IHandler
{
	// エンジンのメッセージ番号の範囲(Releaseで登録を外す範囲)
	private const int MESSAGE_ID_FIRST	= 1000;
	private const int MESSAGE_ID_LAST	= 1199;

	/// <summary> パズル画面 </summary>
	protected ObnerixBase mBase;

	public CommonBaseView(ObnerixBase main)
	{
		mBase = main;
	}

	/// <summary> エンジンのメッセージ. 処理したらtrue(既定は何も処理しない). </summary>
	public virtual bool HandleMessage(int messageId, object pMessage)
	{
		return false;
	}

	/// <summary> ObnerixMainからの更新(paramは更新する部品の種類など). 既定は更新するものなし. </summary>
	public virtual void Update(int param)
	{
	}

	/// <summary> 生成後の初期化 </summary>
	public virtual void Initialize()
	{
	}

	/// <summary>
	/// 破棄. エンジンのメッセージを受けなくなります.
	/// </summary>
	public virtual void Release()
	{
		DRASANEX.ObnerixCore.ObnerixCoreMessaging.CoreServer server = DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer();
		for (int id = MESSAGE_ID_FIRST; id <= MESSAGE_ID_LAST; ++id)
		{
			// 重複登録もあるので、すべて外れるまで
			while (server.IsHandlerRegistered(this, id))
			{
				server.RemoveHandler(this, id);
			}
		}
	}

	/// <summary> ホールド表示の描画バッファ </summary>
	protected ObnerixBase.ObnerixField[,] mHold_buf
	{
		get { return mBase.Hold_buf; }
	}

	/// <summary>
	/// 小さいブロックでテトリミノを描画します(NEXT、ホールド).
	/// </summary>
	/// <param name="buf">描画バッファ(4x4)</param>
	/// <param name="type">テトリミノの種類</param>
	/// <param name="rot">回転</param>
	/// <param name="x">描画位置X</param>
	/// <param name="y">描画位置Y</param>
	/// <param name="color">色</param>
	protected void drawDropSmall(ObnerixBase.ObnerixField[,] buf, int type, int rot, int x, int y, int color)
	{
		if (null == buf)
		{
			return;
		}
		mBase.drawDropSmall(buf, type, rot, x, y, color);
	}

	/// <summary>
	/// 小さいブロックの描画バッファの1マスを書き換えます(色-1で消す).
	/// </summary>
	protected void changeDropSmall(ObnerixBase.ObnerixField[,] buf, int x, int y, int px, int py, int color)
	{
		if (null == buf)
		{
			return;
		}
		mBase.changeDropSmall(buf, x, y, px, py, color);
	}

	/// <summary>
	/// 描画バッファをすべて消します.
	/// </summary>
	protected void clearDrop(ObnerixBase.ObnerixField[,] buf)
	{
		if (null == buf)
		{
			return;
		}
		mBase.clearDrop(buf);
	}

	/// <summary>
	/// ワールド座標を、設計画面(designWidth x designHeight)の左上を原点、下向きをYの正とする座標にします.
	/// </summary>
	protected Vector3 ConvertWorldToBaseScreenPos(Vector3 worldPos)
	{
		Vector3 local = worldPos;
		GameObject root = SceneBase._nguiTop;
		if (null != root)
		{
			local = root.transform.InverseTransformPoint(worldPos);
		}
		float width		= (null != SceneBase._screen) ? SceneBase._screen.designWidth : 640.0f;
		float height	= (null != SceneBase._screen) ? SceneBase._screen.designHeight : 960.0f;
		return new Vector3(local.x + width * 0.5f, height * 0.5f - local.y, local.z);
	}
}
