/*
 * Groups the UIMessage components of one UI and acts as their shared on/off switch. Each message
 * checks IsEnabled before firing, and reports through HandleEventNotify when a handler wants input
 * blocked. A single static UIMessageManager, set by SetMessageManager, serves every root. Roots
 * initialized after it is set register with it, and with no manager a root still works but without
 * queued re-enabling or input blocking. Destroying a root destroys its messages and unregisters
 * it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using UMSGMGR = UIMessageManager;

/// <summary>
/// UIメッセージルートクラス
/// </summary>
public class UIMessageRoot : InitializedObjectBase
{
	/// <summary>
	/// Public so that UIMessageManager.DebugBroadcastTap can read it. AddMessage and DeleteMessage
	/// keep each message's Root in step with this list.
	/// </summary>
	public List<UIMessage> _messList = new List<UIMessage>();

	/// <summary>
	/// Static, so every root shares one manager. It is null until SetMessageManager is called.
	/// </summary>
	private static UMSGMGR	_messMng = null;	// UIメッセージマネージャ

	//============================================================================
	/// <summary>
	/// 有効状態の変更
	/// UIMessageManagerからも有効化が可能
	/// </summary>
	/// <param name="sw">true : 有効化</param>
	//============================================================================
	public bool IsEnabled
	{
		get
		{
			return GetEnabled();
		}
		
		set
		{
			// The flag changes at once. Enabling also queues the root, which the manager enables
			// again on its next Update. Disabling calls RemoveEnableMessageRoot without remove, so
			// an earlier queued entry stays.
			base.enabled = value;
			if (_messMng == null) {
				return;
			}
			if (base.enabled)
			{// 再開の場合
				_messMng.EntryEnableMessageRoot(this);
			}
			else
			{// 禁止にする場合
				_messMng.RemoveEnableMessageRoot(this);
			}
		}
	}
	
	//============================================================================
	/// <summary>
	/// 有効状態の取得
	/// </summary>
	//============================================================================
	public bool GetEnabled()
	{
		// 親により無効化されているか調べる
		if (false == VersionUtility.IsActive(gameObject))
		{
			return false;
		}
		
		// Reports false while the manager blocks input, so events are dropped during
		// INPUT_INTERVAL even when the component is enabled.
		if (_messMng != null && !_messMng.IsEnabledInput) {
			return false;
		}
		
		return this.enabled;
	}
	
	//============================================================================
	/// <summary>
	/// 有効状態の設定
	/// </summary>
	/// <param name="sw">true : 有効化</param>
	//============================================================================
	public void SetEnabled( bool sw )
	{
		// Disabling takes effect immediately and drops any queued re-enable. Enabling only queues
		// the root, so it becomes enabled on the manager's next Update. Without a manager, nothing
		// happens at all.
		if (_messMng != null)
		{
			// 有効化の場合は復帰予約をUIMessageManagerに通知
			if (sw)
			{
				_messMng.EntryEnableMessageRoot(this);
			}
			else
			{
				enabled = sw;
				_messMng.RemoveEnableMessageRoot(this, true);
			}
		}
	}

	//============================================================================
	/// <summary>
	/// イベント発生
	/// </summary>
	/// <param name="message">発生についたオブジェクト</param>
	//============================================================================
	public void HandleEventNotify( UIMessage message )
	{
		if (_messMng != null)
		{
			_messMng.HandleEventNotify( message );
		}
	}
	
	//============================================================================
	/// <summary>
	/// メッセージ取得
	/// </summary>
	/// <param name="path">名前</param>
	//============================================================================
	public UIMessage GetMessage( string path )
	{
		// Returns the first message whose name equals path. path must not be null.
		return _messList.Find( message => path.Equals( message.name ) );
	}
	
	//============================================================================
	/// <summary>
	/// メッセージをリストに追加
	/// </summary>
	/// <param name="message">ボタン</param>
	//============================================================================
	public void AddMessage( UIMessage message )
	{
		if (_messList.Contains(message))
		{
			return;
		}
		// Setting Root lets the message pass its events through this root.
		message.Root = this;
		_messList.Add(message);
	}

	//============================================================================
	/// <summary>
	/// メッセージをリストに追加
	/// </summary>
	/// <param name="messages">ボタン</param>
	//============================================================================
	public void AddMessage( UIMessage[] messages )
	{
		foreach( UIMessage message in messages )
		{
			AddMessage( message );
		}
	}
	
	//============================================================================
	/// <summary>
	/// メッセージ削除
	/// </summary>
	/// <param name="message">ボタン</param>
	//============================================================================
	public void DeleteMessage( UIMessage message )
	{
		if (_messList.Contains(message))
		{
			// Clearing Root makes the message drop all events until it is added to a root again.
			message.Root = null;
			_messList.Remove(message);
		}
	}

	//============================================================================
	/// <summary>
	/// メッセージ削除
	/// </summary>
	//============================================================================
	public void DeleteMessageAll()
	{
		_messList.ForEach((message) =>
		{
			message.Root = null;
		});
		_messList.Clear();
	}
	
	//============================================================================
	/// <summary>
	/// イベントハンドラ設定
	/// </summary>
	/// <param name="kind">イベント種別</param>
	/// <param name="method">コールバック</param>
	//============================================================================
	public void SetEventHandler( UIMessage.Event kind, UIMessage.EventHandler method )
	{
		// Sets the same handler on every message now in the list. Messages added later do not get
		// it.
		_messList.ForEach(message =>
		{
			message.SetEventHandler( kind, method );
		});
	}

	//============================================================================
	/// <summary>
	/// キャンセルイベント発行
	/// </summary>
	//============================================================================
	public void CancelEvent()
	{
		_messList.ForEach(message =>
		{
			message.CancelEvent();
		});
	}

	/// <summary>
	/// メッセージマネージャ設定
	/// </summary>
	/// <param name="mng">UIMessageManager</param>
	public static void SetMessageManager(UIMessageManager mng)
	{
		_messMng = mng;
	}

	protected override void InitializeObject()
	{
		// Registration depends on SetMessageManager having been called before this root is
		// initialized. A root initialized earlier is never tracked by the manager.
		if (_messMng != null) {
			_messMng.AddMessageRoot( this );
		}
	}

	//============================================================================
	/// <summary>
	/// 解放時処理
	/// </summary>
	//============================================================================
	private void OnDestroy()
	{
		_messList.ForEach((msg) =>
		{
			// Root is cleared before Destroy so that each message's OnDestroy skips DeleteMessage
			// on this root, whose list is set to null below.
			msg.Root = null;
			Destroy(msg);
		});
		_messList.Clear();
		_messList = null;
		
		if (_messMng != null) {
			// Also removes the root from the manager's re-enable queue.
			_messMng.RemoveMessageRoot( this );
		}
	}
}
