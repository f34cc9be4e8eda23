/*
 * Turns the OnPress, OnDrag and OnCancel callbacks its GameObject receives into press, click,
 * release, long-press, drag and cancel events, each passed to a handler chosen by event kind.
 * OnPress and Update track how long a touch is held, to tell a click from a release and to fire a
 * long press once 0.35 seconds pass. Every event goes through notify, which may catch handler
 * exceptions, and then through _notifyIn, which drops the event unless this component and its
 * UIMessageRoot are both enabled. A handler that returns true makes the root tell its manager to
 * block input. InitializeObject must run before handlers are set, because it creates the handler
 * table.
 */
using System;
using UnityEngine;

/// <summary>
/// UIイベント検出クラス
/// </summary>
[AddComponentMenu("ObneRix/UI/UIMessage")]
public class UIMessage : InitializedObjectBase
{
	/// <summary>
	/// UIイベントハンドラ
	/// </summary>
	/// <param name="instance">イベント発生元</param>
	/// <param name="param">イベント補足情報</param>
	/// <returns>true : 通知済み通知を行う</returns>
	public delegate bool EventHandler(UIMessage instance, System.Object param);

	/// <summary>
	/// イベント定義
	/// </summary>
	public enum Event
	{
		/// <summary>
		/// The values double as indexes into _handler, so they must stay contiguous from 0.
		/// </summary>
		None_e = 0,
		OnPress,			// 押下
		OnRelease,			// 解放
		OnClick,			// シングルクリック
		OnDoubleClick,		// ダブルクリック
		OnLongPress,		// 長押し
		OnDrag,				// ドラッグ
		Cancel,				// キャンセル（戻る）
	}

	/// <summary>タップ/ダブルタップ時間(Unity標準と同じ)</summary>
	private const float _tapTime = 0.5f;
	/// <summary>長押し判定時間</summary>
	private const float _longPressTime = 0.35f;
	/// <summary>イベントハンドラ</summary>
	private EventHandler[] _handler = null;
	/// <summary>イベントルート</summary>
	private UIMessageRoot _root = null;
	/// <summary>最後に発生したイベント</summary>
	private Event _lastEvent = Event.None_e;
	/// <summary>押下フラグ</summary>
	private bool _isPressed = false;
	/// <summary>押下時間</summary>
	private float _nowPressTime = 0.0f;
	/// <summary>押下時間（前フレーム）</summary>
	private float _prevPressTime = 0.0f;
	/// <summary>リリース時間</summary>
	private float _releaseTime = 0.0f;

	/// <summary>
	/// Public, so it can also be set directly. _notifyIn drops every event while it is false, and
	/// OnEnable and OnDisable set it.
	/// </summary>
	public bool _isEnabled = true;

	// 有効フラグとルート
	public UIMessageRoot Root { get { return _root; } set { _root = value; } }
	public bool IsEnabled { get { return _isEnabled; } set { _isEnabled = value; } }

	//============================================================================
	/// <summary>
	/// イベントハンドラ登録
	/// </summary>
	/// <param name="kind">イベント種別</param>
	/// <param name="method">ハンドラ</param>
	//============================================================================
	public void SetEventHandler( Event kind, EventHandler method ) { _handler[ (int)kind ] = method; }
	//============================================================================
	/// <summary>
	/// イベントハンドラ
	/// </summary>
	/// <param name="kind">イベント種別</param>
	/// <returns>ハンドラ</returns>
	//============================================================================
	public EventHandler GetEventHandler( Event kind ) { return _handler[ (int)kind ]; }

	//============================================================================
	/// <summary>
	/// キャンセルイベント発行
	/// ボタンを押して反応途中にキャンセルしたいときに使用する
	/// </summary>
	//============================================================================
	public void CancelEvent() {
		// Cancel is sent before the press state is cleared. Clearing _isPressed stops Update from
		// counting toward a long press.
		notify( Event.Cancel, null );
		_isPressed		= false;
		_nowPressTime	= 0.0f;
		_prevPressTime	= 0.0f;
		_releaseTime	= 0.0f;
	}

	// タップ判定の有無
	protected virtual bool enableTrapException()
	{
		// Returning false lets handler exceptions propagate out of notify instead of being caught
		// and reported.
		return true;
	}

	//============================================================================
	/// <summary>
	/// 通知サブ
	/// </summary>
	/// <param name="kind">イベント種別</param>
	//============================================================================
	private void _notifyIn( Event kind, System.Object param )
	{
		if (_isEnabled == false)
		{
			return;
		}
		
		// A message not yet added to a root has a null _root and never fires. The root's IsEnabled
		// also reports false while the manager blocks input.
		if (_root == null || _root != null && _root.IsEnabled == false)
		{
			return;
		}
		
		EventHandler method = _handler[ (int)kind ];
		
		if (method != null)
		{
			// A true return is passed to the root, which has the manager block input on all roots
			// for INPUT_INTERVAL.
			if (method( this, param ))
			{
				_root.HandleEventNotify( this );
			}
		}
		
		// Recorded even when no handler is set, so click and long-press detection still work for
		// event kinds nobody listens to.
		_lastEvent = kind;
	}

	//============================================================================
	/// <summary>
	/// イベント通知
	/// </summary>
	/// <param name="kind">イベント種別</param>
	//============================================================================
	private void notify( Event kind, System.Object param )
	{
		// With trapping on, an exception from a handler is logged and passed to OnException
		// instead of leaving notify.
		if (enableTrapException())
		{
			try
			{
				_notifyIn(kind, param);
			
				if (Debug.isDebugBuild) {
					// タップ処理例外発生デバッグオプション
					SceneBase.DebugRaiseException("UI");
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Raised Exception!!!"); // 画面表示確認用
				Debug.LogError(ex.ToString());
				OnException( ex );
			}
		}else{
			_notifyIn(kind, param);
			
			if (Debug.isDebugBuild) {
				// タップ処理例外発生デバッグオプション
				SceneBase.DebugRaiseException("UI");
			}
		}
	}

	/// <summary>
	/// 例外発生時のコールバック
	/// 必要であれば仮想関数をオーバーライドして使用する
	/// </summary>
	/// <param name="e"></param>
	protected virtual void OnException( Exception e )
	{
		// デフォルトはエラー通知
		SceneBase.NotifyExceptionToErrorReportScene( e );
	}

	//============================================================================
	/// <summary>
	/// 状態初期化
	/// </summary>
	//============================================================================
	private void initState()
	{
		_lastEvent		= Event.None_e;
		_isEnabled		= true;
		_isPressed		= false;
		_nowPressTime	= 0.0f;
		_prevPressTime	= 0.0f;
		_releaseTime	= 0.0f;
	}

	//============================================================================
	/// <summary>
	/// 初期化
	/// </summary>
	/// <returns></returns>
	//============================================================================
	protected override void InitializeObject()
	{
		// One slot per Event value, eight in all, indexed by (int)kind. SetEventHandler and
		// GetEventHandler rely on this array existing.
		_handler		= new EventHandler[(int)System.Enum.GetValues(typeof(Event)).Length];
	}
	//============================================================================
	/// <summary>
	/// アップデート
	/// </summary>
	//============================================================================
	private void Update()
	{
		float deltaTime = Time.deltaTime;

		if( _isPressed ) {
			_nowPressTime += deltaTime;

			// 長押し判定
			if( _prevPressTime < _longPressTime
				&& _nowPressTime >= _longPressTime
				&& _lastEvent != Event.OnDrag ) {
				// Fires once per press, only on the frame where the held time crosses 0.35
				// seconds, and never after a drag. For example, with frames at 0.30 and then 0.36
				// seconds it fires on the second frame; on the next frame _prevPressTime is 0.36,
				// so it does not fire again.
				notify( Event.OnLongPress, null );
			}
			_prevPressTime = _nowPressTime;
		} else {
			_releaseTime += deltaTime;
		}
	}

	//============================================================================
	/// <summary>
	/// 有効化時処理
	/// </summary>
	//============================================================================
	private void OnEnable()
	{
		// Re-enabling resets the press state, so a touch begun before the component was disabled
		// cannot produce a click.
		initState();
		
		IsEnabled = true;
	}

	//============================================================================
	/// <summary>
	/// 無効化時処理
	/// </summary>
	//============================================================================
	private void OnDisable()
	{
		// Events stop through _isEnabled. The press state is left unchanged until OnEnable resets
		// it.
		IsEnabled = false;
	}

	//============================================================================
	/// <summary>
	/// 破棄時処理
	/// </summary>
	//============================================================================
	private void OnDestroy()
	{
		if (null != _root)
		{
			// Unregisters from the root so that the root's list does not keep a destroyed message.
			_root.DeleteMessage( this );
		}
	}
	// debug表示部分の判定
	private bool checkDebugInput()
	{
		DebugManager dm = SingletonGO<DebugManager>.TestInstance();
		if (null == dm || UICamera.currentTouch == null || null == UICamera.currentCamera)
		{
			return false;
		}
		Vector3 p = UICamera.currentTouch.pos;
		// Flips y against Screen.height, so the point passed to containsDebugInput is measured
		// from the top of the screen.
		p.y = (float)Screen.height - p.y;
		if (dm.containsDebugInput(p))
		{
			return true;
		}
		return false;
	}

	//============================================================================
	// ユーザインターフェース機能
	//============================================================================
	//----------------------------------------------------------------
	// 押下/解放
	//----------------------------------------------------------------
	private void OnPress( bool isPressed ) {
		// この関数自体はコンポーネントが無効でも送られるのでチェックして終わり
		if( !enabled ) return;

		// In debug builds, touches over the debug display are ignored entirely.
		if (Debug.isDebugBuild && checkDebugInput())
		{
			return;
		}

		_isPressed = isPressed;
		if( isPressed ) {
			// Press time restarts at 0 for each press, and Update adds to it while the touch is
			// held.
			_nowPressTime = 0.0f;
			notify( Event.OnPress, null );
		} else {
			// A click needs a release within 0.5 seconds with no other event since the press. A
			// long press or drag changes _lastEvent, so those end in OnRelease. For example, a
			// release after 0.2 seconds gives OnClick, while a release after 0.4 seconds gives
			// OnLongPress and then OnRelease.
			if( _tapTime > _nowPressTime && _lastEvent == Event.OnPress ) {
				notify( Event.OnClick, null );
			} else {
				notify( Event.OnRelease, null );
			}
		}
	}
	//----------------------------------------------------------------
	// ドラッグ
	//----------------------------------------------------------------
	private void OnDrag( Vector2 delta ) {
		// The drag delta is passed as the handler's param. Once OnDrag is recorded in _lastEvent,
		// it blocks a later long press and click.
		notify( Event.OnDrag, delta );
	}
	//----------------------------------------------------------------
	// キャンセル時呼び出し
	//----------------------------------------------------------------
	// 何かトラブルでリリースがもどらなくなったとき
	private void OnCancel( bool isPressed ) {
		// Same reset as CancelEvent. The isPressed argument is ignored.
		CancelEvent();
	}
}
