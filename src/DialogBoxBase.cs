/*
 * Shared base for dialog windows, holding the finish, cancel and destroy callbacks, the button
 * objects and the UIMessageRoot that delivers their clicks. onClickCallback finds the clicked
 * object's index in _dialogButton. ClickButton reports that index to the finish callback, closes
 * the dialog unless told not to and plays a sound chosen by the button count. The default Open and
 * Close scale the object with a tween; when the close tween ends, tweenFinishDelegate destroys the
 * dialog through the GUI manager if _didFinishDestroy is set. Subclasses hook into awake, update
 * and destroy through AwakeDialog, UpdateDialog and DestroyDialog.
 */
using UnityEngine;
using System;

/// <summary>
/// ダイアログボックスのベース.
/// </summary>
public class DialogBoxBase : PrefabWindowBase
{
	#region member
	/// <summary>
	/// Passed back unchanged to the finish callback so one handler can tell dialogs apart.
	/// </summary>
	protected string		_delegateKey;
	protected OnFinish		_delegateFinish;
	protected OnDestroyed	_delegateDestroy;
	protected OnCancel		_delegateCancel;

	/// <summary>
	/// Button objects in the order their clicks are reported; the array's length also picks the
	/// click sound.
	/// </summary>
	protected GameObject[]	_dialogButton;
	protected UIMessageRoot	_messRoot;

	protected bool		_isEnd;	// 外部から閉じたときに参照されるフラグ、Trueなら何度CloseしようがDialog自体はDestroyしない
	protected bool		_isManualClose;
	/// <summary>
	/// Index that CallCancel clicks. It starts at 0, so cancel presses the first button unless
	/// SetCancelIndex sets another value.
	/// </summary>
	protected int		_setCancelIndex;

	/// <summary>
	/// Read by tweenFinishDelegate; Close and CloseDelay overwrite it from their argument.
	/// </summary>
	protected bool		_didFinishDestroy = true;
	protected bool		_isPlaySE = true;
	protected bool		_isPlayOpenCloseSE = true;
	/// <summary>
	/// When cleared, one button click leaves the dialog open and then sets this back to true.
	/// </summary>
	protected bool		_isCloseDialog = true;

	public DialogBoxBase.OnDestroyed DestroyDelegate {
		get { return _delegateDestroy; }
		set { _delegateDestroy = value; }
	}
	/// <summary>効果音を再生するかどうかを切り替える.
	///  !NOTE:確認ダイヤログ(yes/noとか)は後処理に利用するのでここから操作しない.
	/// </summary>
	public bool IsPlaySE {
		get { return _isPlaySE; }
		set { _isPlaySE = value; }
	}
	public bool IsPlayOpenCloseSE {
		get { return _isPlayOpenCloseSE; }
		set { _isPlayOpenCloseSE = value; }
	}
	// ボタン押したときにダイアログを閉じるか
	public bool IsCloseDialog {
		get{return _isCloseDialog;}
		set{_isCloseDialog = value;}
	}
	#endregion
	#region Accessor
	public bool IsEnd {
		get { return _isEnd;	}
	}
	public bool IsManualClose {
		get{ return _isManualClose;}
		set{_isManualClose = value;}
	}
	#endregion
	#region method
	/// <summary>
	/// 終了フラグをたてます.
	/// </summary>
	protected void SetEnd()
	{
		_isEnd = true;
	}

	/// <summary>
	/// 開く
	/// </summary>
	public virtual void Open(float duration = 0.15f)
	{
		TweenScale tween = UITweener.Begin<TweenScale>(gameObject, duration);
		tween.from = new Vector3(0.01f, 0.01f, 0.01f);
		tween.to = new Vector3(1.0f, 1.0f, 1.0f);
		tween.method = UITweener.Method.EaseIn;

		if( _isPlayOpenCloseSE ) SoundManager.PlaySE( SoundManager.SEID.dialog_e );

		_messRoot.IsEnabled = true;
	}
	
	public virtual void CloseNoEnd(bool didFinishDestroy = true, float duration = 0.15f)
	{
		// Virtual call, so an override of Close in a subclass runs with noEnd set.
		Close(didFinishDestroy, duration, true);
	}
	
	/// <summary>
	/// 閉じる
	/// </summary>
	public virtual void Close(bool didFinishDestroy = true, float duration = 0.15f, bool noEnd = false)
	{
		TweenScale tween = UITweener.Begin<TweenScale>(gameObject, duration);
		tween.from = new Vector3(1.0f, 1.0f, 1.0f);
		tween.to = new Vector3(0.0f, 0.0f, 0.0f);
		tween.method = UITweener.Method.EaseOut;
		// The tween's end decides on destruction through _didFinishDestroy, which is set on the
		// next line.
		tween.onFinished = tweenFinishDelegate;
		_didFinishDestroy = didFinishDestroy;

		if( _isPlayOpenCloseSE ) SoundManager.PlaySE( SoundManager.SEID.cancel_e );

		// Input stops as soon as closing begins.
		_messRoot.IsEnabled = false;

		if( !noEnd ) _isEnd = true;
	}

	/// <summary>
	/// コールバックデリゲートを設定します.
	/// </summary>
	public void SetFinishDelegate(OnFinish method, string key)
	{
		_delegateKey = key;
		_delegateFinish = method;
	}
	public void SetCancelDelegate(OnCancel method)
	{
		_delegateCancel = method;
	}

	/// <summary>
	/// 背景を設定します.
	/// </summary>
	/// <param name="bg"></param>
	protected void setBackground(UISprite bg)
	{
		// Unit-sized box at the centre; its actual size comes from the sprite object's scale.
		BoxCollider	box = bg.gameObject.AddComponent<BoxCollider>();
		box.center = Vector3.zero;
		box.size = new Vector3(1, 1, 0);
	}

	//-------------------------------------------

	/// <summary>
	/// ダイアログ起動時のイベント
	/// </summary>
	protected virtual void AwakeDialog()
	{
	}
	/// <summary>
	/// ダイアログ毎の更新
	/// </summary>
	protected virtual void UpdateDialog()
	{
	}
	/// <summary>
	/// ダイアログ破棄時のイベント
	/// </summary>
	protected virtual void DestroyDialog()
	{
	}
	/// <summary>キャンセルを行います.
	/// </summary>
	public void CallCancel()
	{
		// 終了していたら何もしない.
		if( IsEnd ) return;

		// コールバックの指定があれば.
		if( _delegateCancel != null && _delegateCancel(this) ) return;

		// 指定ボタン位置で動かす.
		if( 0 <= _setCancelIndex )
		{
			// Behaves like a click on that button, including the finish callback, closing and the
			// sound.
			ClickButton( _setCancelIndex );
		}
	}
	/// <summary>ボタンを押したときの処理を行います.
	/// </summary>
	private void ClickButton(int index)
	{
		// Out-of-range indices and dialogs without buttons do nothing, not even the callback.
		if( _dialogButton == null || _dialogButton.Length <= index ) return;

		// The callback runs before the close check, so a callback that sets IsCloseDialog to false
		// or IsManualClose to true keeps this dialog open.
		if( _delegateFinish != null ) _delegateFinish( this, _delegateKey, index );

		if( !_isManualClose )
		{
			if (_isCloseDialog)
			{
                if (null != _messRoot)
                {
                    // Disables the root component itself, not only its IsEnabled flag, before
                    // closing.
                    _messRoot.enabled = false;
                }
				Close(true,0.15f,false);
			}
			else
			{
				_isCloseDialog = true;	// もとに戻しておく
			}
		}
		// Runs even when the dialog stays open.
		playDialogSe( index );
	}
	/// <summary>
	/// ボタン押下時のハンドル
	/// </summary>
	protected bool onClickCallback(UIMessage instance, System.Object obj)
	{
		GameObject goInstance = instance.gameObject;

		// 指定されたボタンと比較
		for( int i = 0; i < _dialogButton.Length; ++i ) {
			// Linear search; a click from an object that is not in the array is ignored.
			if( goInstance == _dialogButton[i] ) {
				ClickButton( i );
				break;
			}
		}

		return false;
	}
	//===============================================================================
	// Tween Method

	protected void tweenFinishDelegate(UITweener tween)
	{
		// ダイアログDestroy.
		if( _didFinishDestroy )
		{
			// When _didFinishDestroy is false nothing happens, and the closed dialog stays in
			// place.
			_guiMng.DestroyDialog(this);
		}
	}

	/// <summary>
	/// 効果音を再生する
	/// Dialogのボタン数に応じて違う効果音を再生するので
	/// Dialog閉じた先で再生しなければならない
	/// </summary>
	/// <param name="idx"></param>
	private void playDialogSe( int idx )
	{
		if( !_isPlaySE ) return;

		switch( _dialogButton.Length )
		{
			case 0:
			break;

			case 1:
				SoundManager.PlaySE( SoundManager.SEID.ok_e );
			break;
			
			case 2:
				// With two buttons, index 0 sounds as OK and index 1 as cancel; any other count of
				// one or more plays OK.
				SoundManager.PlaySE( idx == 0 ? SoundManager.SEID.ok_e : SoundManager.SEID.cancel_e );
			break;
			
			default:
				SoundManager.PlaySE( SoundManager.SEID.ok_e );
			break;
		}
	}

	/// <summary>
	/// DelegateOnFinish
	/// </summary>
	public delegate void OnFinish(DialogBoxBase instance, string key, int buttonIdx);
	/// <summary>
	/// DelegateOnCancel
	/// </summary>
	public delegate bool OnCancel(DialogBoxBase instance);	// falseを返すと通常処理を進める.
	/// <summary>
	/// delegateOnDestory
	/// </summary>
	public delegate void OnDestroyed(DialogBoxBase instance);

	#region override
	/// <summary>
	/// 起動時のイベント.
	/// </summary>
	protected override void awakeWindow()	{	AwakeDialog();	}
	
	/// <summary>
	/// アップデート時のイベント.
	/// </summary>
	protected override void updateWindow()	{	UpdateDialog();	 }
	/// <summary>
	/// 破棄時のイベント.
	/// </summary>
	protected override void destroyWindow()
	{
		DestroyDialog();
		if( _delegateDestroy != null ) _delegateDestroy(this);
	}
	#endregion
	#region LayoutDialog関連の追加メソッド
	/// <summary>
	/// デフォルトで閉じるボタンのIndexを設定する
	/// </summary>
	public void SetCancelIndex( int index )
	{
		// A negative index makes CallCancel do nothing after the cancel callback.
		_setCancelIndex = index;
	}
	#endregion 
	#endregion
}
