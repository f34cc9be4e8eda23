/*
 * Coordinates every UIMessageRoot. It keeps the registered roots, blocks input on all of them for
 * 0.3 seconds after a handler reports an event, and re-enables queued roots in its next Update.
 * BindButtonMessage attaches UIMessage components and handlers under a GameObject, and can
 * register a button as a cancel target that CallCancel later invokes by position in the cancel
 * order. The cancel registrations and the global disable timer are static, so they outlive any one
 * manager and are removed only by ClearCancel or UnregisterCancel. A debug helper sends press or
 * release messages to every available button in random order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UIメッセージマネージャ
/// </summary>
public class UIMessageManager : Singleton<UIMessageManager>
						  , SingletonInterface
{
	#region
	
	/// <summary>
	/// The number of seconds input stays blocked after HandleEventNotify or CancemEvent, and after
	/// setGlobalDisableTimer(true).
	/// </summary>
	private const float INPUT_INTERVAL = 0.3f;	// 操作を受け付けない期間
	private List<UIMessageRoot> _msgRoots;		// UIメッセージルート
	/// <summary>
	/// Roots queued by EntryEnableMessageRoot. Update enables them and then empties the list.
	/// </summary>
	private List<UIMessageRoot> _enableList;	// 復帰予約しているUIメッセージルート
	private float _disabledTime = 0.0f;			// UI受付停止時間
	/// <summary>
	/// Time.time when the global block started, or 0 when it is off. Shared by every instance.
	/// </summary>
	private static float _globalDisabledTime = 0.0f;	// グローバル

	/// <summary>
	/// キャンセルキー用パラメーター
	/// </summary>
	private class CancelParam {
		public UIMessage _message = null;
		public UIMessage.EventHandler _eventHandler = null;
		public CancelParam( UIMessage message, UIMessage.EventHandler eventHandler ) {
			_message = message;
			_eventHandler = eventHandler;
		}
	}
	/// <summary>
	/// The cancel target for each cancel id. A later bind with the same id replaces the target but
	/// keeps the id's place in _cancelIdOrderList.
	/// </summary>
	private static Dictionary<string,CancelParam> _cancelParamMap = new Dictionary<string, CancelParam>();
	/// <summary>
	/// The order in which CallCancel tries cancel ids. Each id appears at most once, because it is
	/// only inserted when it is new to the map.
	/// </summary>
	private static List<string> _cancelIdOrderList = new List<string>();
	#endregion

	//============================================================================
	/// <summary>
	/// 操作ボタンのメッセージ登録
	/// </summary>
	/// <param name="root">ルート</param>
	/// <param name="ui">操作ボタン</param>
	/// <param name="onClick">クリック時のハンドラ</param>
	/// <param name="onLongPress">長押し時のハンドラ</param>
	/// <returns>ルート</returns>
	//============================================================================
	public static UIMessageRoot BindButtonMessage<T>( UIMessageRoot root,
	                                                  GameObject ui,
	                                                  UIMessage.EventHandler onClick = null,
	                                                  UIMessage.EventHandler onLongPress = null,
	                                                  string cancelId = null,
	                                                  string cancelMessageName = null,
	                                                  int cancelOrder=0 ) where T : Component
	{
		// Same as BindButtonMessageSub with no drag handler.
		return BindButtonMessageSub<T>( root, ui, onClick,
		                               onLongPress, null,
		                               cancelId, cancelMessageName, cancelOrder );
	}
	
	//============================================================================
	/// <summary>
	/// 操作ボタンのメッセージ登録(サブ初期化)
	/// </summary>
	/// <param name="root">ルート</param>
	/// <param name="ui">操作ボタン</param>
	/// <param name="onClick">クリック時のハンドラ</param>
	/// <param name="onLongPress">長押し時のハンドラ</param>
	/// <param name="onDrag">ドラッグ操作時のハンドラ</param>
	/// <returns>ルート</returns>
	//============================================================================
	public static UIMessageRoot BindButtonMessageSub<T>( UIMessageRoot root,
	                                                     GameObject ui,
	                                                     UIMessage.EventHandler onClick = null,
	                                                     UIMessage.EventHandler onLongPress = null,
	                                                     UIMessage.EventHandler onDrag = null,
	                                                     string cancelId = null,
	                                                     string cancelMessageName = null,
	                                                     int cancelOrder=0 ) where T : Component
	{
		// 検索対象のコンポーネントを取得
		var comps = VersionUtility.GetComponentsInChildren<T>( ui );
		
		// イベントルートは必ずある前提
		if (null == root)
		{
			// Without a root, one is taken from ui or added and initialized there, so every bound
			// message ends up under some root.
			root = ui.GetComponent<UIMessageRoot>();
			if( null == root ) {
				root = ui.AddComponent<UIMessageRoot>() as UIMessageRoot;
				root.CallInitialize();
			}
		}
		
		foreach( var e in comps )
		{
			GameObject child = e.gameObject;
			UIMessage msg = child.GetComponent<UIMessage>();
			if (null == msg)
			{
				// A new UIMessage is initialized at once, so its handler table exists before
				// SetEventHandler below.
				msg = child.AddComponent<UIMessage>() as UIMessage;
				msg.CallInitialize();
			}
			
			// Cancel registration needs an onClick handler, both cancel arguments, and a message
			// whose GameObject name equals cancelMessageName. The click handler then becomes the
			// cancel action.
			if( onClick != null ) {
				msg.SetEventHandler( UIMessage.Event.OnClick, onClick );
				
				if( cancelId != null && cancelMessageName != null ) {
					if( cancelMessageName == msg.name ) {
						if( !_cancelParamMap.ContainsKey(cancelId) ) {
							// A negative order appends the id. Otherwise the id is inserted at
							// that index, which must not exceed the list's current count. The
							// default of 0 puts the newest id first, so CallCancel tries it first.
							if( cancelOrder < 0 ) {
								_cancelIdOrderList.Add( cancelId );
							} else {
								_cancelIdOrderList.Insert( cancelOrder, cancelId );
							}
						}
						_cancelParamMap[cancelId] = new CancelParam( msg, onClick );
					}
				}
			}
			if( onLongPress != null ) {
				msg.SetEventHandler( UIMessage.Event.OnLongPress, onLongPress );
			}
			if( onDrag != null ) {
				msg.SetEventHandler( UIMessage.Event.OnDrag, onDrag );
			}
			// AddMessage ignores messages already in the root, so rebinding only replaces
			// handlers. Null handler arguments leave existing handlers in place.
			root.AddMessage( msg );
		}
		
		return root;
	}
	
	//============================================================================
	/// <summary>
	/// UI受付停止
	/// </summary>
	//============================================================================
	public void HandleEventNotify( UIMessage message )
	{
		// Any handler that returns true blocks input for INPUT_INTERVAL and disables every root at
		// once.
		_disabledTime = INPUT_INTERVAL;
		BroadcastDisabled();
	}

	//============================================================================
	/// <summary>
	/// UIルートの受付復帰
	/// 次フレーム最初のメッセージマネージャUpdateで有効化する
	/// </summary>
	/// <param name="root">有効化するUIルート</param>
	//============================================================================
	public void EntryEnableMessageRoot( UIMessageRoot root )
	{
		// Only registered roots can be queued. Duplicates are ignored, so Update enables each root
		// once.
		if (false == _msgRoots.Contains(root))
		{
			Debug.LogError( "UIMessageManager:{0} is not found", root.name );
			return;
		}
		
		// 重複登録を防ぐ
		if (_enableList.Contains(root))
		{
			return;
		}
		
		_enableList.Add(root);
	}
	
	//============================================================================
	/// <summary>
	/// UIルートの受付復帰登録から外す
	/// </summary>
	/// <param name="root">UIルート</param>
	/// <param name="remove">削除の有無</param>
	//============================================================================
	public void RemoveEnableMessageRoot( UIMessageRoot root, bool remove=false )
	{
		// 不正確渡しチェック
		if (_msgRoots.Contains(root) == false)
		{
			Debug.LogError( "UIMessageManager:{0} is not found", root.name );
			return;
		}
		
		// Without remove, the queued entry stays and only a warning is logged, so the next Update
		// still enables the root. SetEnabled(false) passes remove to drop the entry.
		if (!_enableList.Contains(root))
		{
			return;
		}
		
		if (remove)
		{
			_enableList.Remove(root);
		}
		else
		{
			Debug.LogWarning( "RemoveEnableMessageRoot name:{0}", root.name );
		}
	}
	
	//============================================================================
	/// <summary>
	/// UIルートの操作停止
	/// </summary>
	//============================================================================
	public void BroadcastDisabled()
	{
		// Each root is disabled through its IsEnabled setter, which calls RemoveEnableMessageRoot
		// without remove.
		_msgRoots.ForEach((root) =>
		{
			root.IsEnabled = false;
		});
	}

	//============================================================================
	/// <summary>
	/// UIルートの登録
	/// </summary>
	/// <param name="root"></param>
	//============================================================================
	public void AddMessageRoot( UIMessageRoot root )
	{
		if (_msgRoots.Contains(root))
		{
			Debug.LogWarning( "UIMessageManager:{0} is already exists", root.name );
			return;
		}
		_msgRoots.Add( root );
	}

	//============================================================================
	/// <summary>
	/// UIルートの解除
	/// </summary>
	/// <param name="root"></param>
	//============================================================================
	public void RemoveMessageRoot( UIMessageRoot root )
	{
		if (false == _msgRoots.Contains(root))
		{
			Debug.LogWarning( "UIMessageManager:{0} is not found", root.name );
			return;
		}

		// Removing any queued entry as well keeps Update from enabling a root that is no longer
		// tracked.
		if (_enableList.Contains(root))
		{
			_enableList.Remove(root);
		}
		
		_msgRoots.Remove( root );
	}

	//============================================================================
	/// <summary>
	/// UIメッセージルートの取得
	/// </summary>
	/// <param name="rootName">名前</param>
	/// <returns>UIメッセージルート（検索失敗はnull）</returns>
	//============================================================================
	public UIMessageRoot GetMessageRoot( string rootName )
	{
		// Returns the first registered root whose GameObject name matches, or null if none does.
		var msgRoot = _msgRoots.Find(obj => obj.name == rootName);
		return msgRoot;
	}
	
	//============================================================================
	/// <summary>
	/// 操作状態初期化
	/// </summary>
	//============================================================================
	public void CancemEvent()
	{
		// Each root sends Cancel to its messages and clears their press state; input is then
		// blocked for INPUT_INTERVAL.
		_msgRoots.ForEach((root) =>
		{
			root.CancelEvent();
		});
		_disabledTime = INPUT_INTERVAL;
	}

	//============================================================================
	/// <summary>
	/// 操作受付中か
	/// </summary>
	/// <returns>true : 受付中</returns>
	//============================================================================
	public bool IsEnabledInput { get {
		// Update clamps _disabledTime to exactly 0, which this equality needs. Input is also
		// blocked while the global timer runs.
		return _disabledTime == 0.0f && !checkValidGlobalDisableTimer();
	}}
	
	/// <summary>
	/// DisableTimerが有効か。更新はしない
	/// </summary>
	/// <returns>true なら無効化タイマー有効</returns>
	protected static bool checkValidGlobalDisableTimer() {
		if (_globalDisabledTime == 0.0f)
		{
			return false;
		}// 0で停止させる用。UIで10分とかで停止するわけないので特例として扱う。
		
		// For example, a global block started at Time.time 10.0 holds input until Time.time passes
		// 10.3.
		return (_globalDisabledTime + INPUT_INTERVAL) > Time.time;
	}

	//============================================================================
	/// <summary>
	/// 送信可能な全メッセージへデバッグ用の押下/解放をランダムな順番で送ります
	/// </summary>
	/// <param name="isPress">true : 押下</param>
	/// <param name="ignoreList">除外するメッセージ名</param>
	//============================================================================
	public void DebugBroadcastTap( bool isPress, string [] ignoreList ) {
		// 大変嫌だがマージする
		List<UIMessage> messageLists = new List<UIMessage>(50);
		// Merges every root's message list into one list, so the shuffle covers all buttons.
		foreach (UIMessageRoot root in this._msgRoots) {
			messageLists.AddRange (root._messList);
		}
		
		// 順番をシャッフルする
		int n = messageLists.Count;
		int k = 0;
		UIMessage []shufflelist = new UIMessage[n];
		// Places messages from the end of the list into random empty slots, drawing again whenever
		// a slot is taken. The loop ends once each of the n messages has its own slot.
		while (n > 0) {
			k = UnityEngine.Random.Range (0, shufflelist.Length);
			while (shufflelist[k] != null){
				k = UnityEngine.Random.Range (0, shufflelist.Length);}
			--n;
			shufflelist[k] = messageLists[n];
		}
		
		foreach (UIMessage msg in shufflelist)
		{
			if (null == msg) {
				continue;
			}
			// Messages whose name appears in ignoreList are skipped. A null list skips none.
			if( ignoreList != null && System.Array.Exists( ignoreList, name => name == msg.name ) ) {
				continue;
			}
			if (this.isAvailableMessage(msg)) {
				// Sent through SendMessage, so the message's OnPress runs as if the button were
				// touched. RequireReceiver logs an error if nothing receives it.
				msg.gameObject.SendMessage( "OnPress", isPress, SendMessageOptions.RequireReceiver );
			}
		}
	}
	
	// メッセージが送信可能かどうか
	private bool isAvailableMessage(UIMessage msg) {
		if (null == msg) {
			return false;
		}
		GameObject target = msg.gameObject;
		Transform trans = msg.transform;
		// A message counts only if its GameObject is active and both its collider and its
		// component are enabled.
		if (!VersionUtility.IsActive (target) || !msg.collider.enabled || !msg.enabled) {
			return false;
		}
		Vector3 scale = trans.localScale;
		// A scale whose x times y is not above float.Epsilon counts as invisible, for example a
		// button scaled to 0 on either axis.
		if (float.Epsilon >= (scale.x * scale.y)) {
			return false;
		}
		return true;
	}

	//============================================================================
	/// <summary>
	/// 初期化
	/// </summary>
	//============================================================================
	public override void Awake()
	{
		// Both lists are created here, so the other instance methods need Awake to have run first.
		_msgRoots = new List<UIMessageRoot>();
		_enableList = new List<UIMessageRoot>();
	}
	//============================================================================
	/// <summary>
	/// アップデート
	/// </summary>
	//============================================================================
	public override void Update()
	{
		// 非受付時間の減算
		if (_disabledTime > 0.0f)
		{
			// Counts down by frame time and clamps at 0, since IsEnabledInput tests for exactly 0.
			_disabledTime -= Time.deltaTime;
			
			if (_disabledTime < 0.0f)
			{
				_disabledTime = 0.0f;
			}
		}
		
		// 復帰待ちルートの復帰処理
		_enableList.ForEach(root =>
		{
			// Queued roots are re-enabled through the plain enabled flag rather than IsEnabled, so
			// this does not queue them again.
			root.enabled = true;
		});
		_enableList.Clear();
	}
	//============================================================================
	/// <summary>
	/// 解放処理
	/// </summary>
	//============================================================================
	public override void Destruct()
	{
		_msgRoots.ForEach((node) =>
		{
			// Each root component is destroyed before the list is cleared and set to null.
			GameObject.Destroy(node);
		});
		_msgRoots.Clear();
		_msgRoots = null;
	}

	//----------------------------------------------------------------
	// Debugコマンドからキャンセルボタン呼び出し
	//----------------------------------------------------------------
	/// <summary>
	/// キャンセルイベント発生
	/// </summary>
	/// <returns>なんらかの解除を行ってたらtrue</returns>
	public static bool CallCancel() {
		
		if( _cancelIdOrderList.Count == 0 ) {
			return false;
		}
		
		// Ids are tried in list order. The first one whose message still exists and is enabled has
		// its click handler run with a null param, and no other handler runs. A destroyed message
		// compares equal to null under Unity's object equality, so it is skipped.
		foreach( var cancelId in _cancelIdOrderList ) {
			CancelParam param = _cancelParamMap[cancelId];
			if( null == param._message ) {
				//登録から抜けていると思う
				continue;
			} else if( !param._message.IsEnabled ) {
				continue;
			}
			param._eventHandler( param._message, null );
			return true;
		}
		return false;
	}

	//----------------------------------------------------------------
	// Cancel操作のクリア(シーンの引数スタック対策)
	//----------------------------------------------------------------
	/// <summary>
	/// キャンセルボタン呼び出し用の登録をすべてクリアする。
	/// シーンNoの変更時に呼び出してください
	/// </summary>
	public static void ClearCancel() {
		// Both static collections are cleared together, so every id in the order list always has a
		// map entry, which CallCancel's indexer needs.
		_cancelParamMap.Clear();
		_cancelIdOrderList.Clear();
	}
	//----------------------------------------------------------------
	// Cancel操作の解除
	//----------------------------------------------------------------
	/// <summary>
	/// 登録済みのキャンセルを解除する
	/// </summary>
	public static bool UnregisterCancel( string cancelId ) {
		if( !_cancelParamMap.ContainsKey(cancelId) ) {
			// 登録されていないので問題なし
			return false;
		}
		// The id is removed from both collections, for the same reason.
		_cancelParamMap.Remove( cancelId );
		_cancelIdOrderList.Remove( cancelId );
		return true;
	}
	
	//----------------------------------------------------------------
	// グローバル禁止タイマー
	//----------------------------------------------------------------
	public static void setGlobalDisableTimer( bool enable ) {
		// True starts a block of INPUT_INTERVAL from the current time; false turns the block off.
		_globalDisabledTime = enable ? Time.time : 0.0f;
	}
}
