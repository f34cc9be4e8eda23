/*
 * Base for sort dialogs: a subclass supplies a table of button names and sort types, and this
 * class binds click handlers, tweens the dialog open and closed, and reports the choice through a
 * delegate. Open plays tween group 0, and only when it finishes does OpenFinished enable input and
 * enter Display_e; both handlers ignore clicks in any other phase. A sort button sets
 * ActiveSortType, passes that type to the delegate and closes the dialog. A background click
 * passes none_e as a cancel. Close plays group 2, disables input and destroys the GameObject when
 * the tween ends.
 */
using UnityEngine;
using System ;

public abstract class DialogSortBase : PrefabWindowBase
{
	public delegate void OnFinish( MonsterListView.SortType sortType );

	enum Phase
	{
		None_e,
		Open_e,
		Display_e,
		Close_e,
	}
	
	protected struct ButtonTable
	{
		public string name ;
		public MonsterListView.SortType type;
		public ButtonTable( string n, MonsterListView.SortType t )
		{ 
			name = n ;
			type = t;
		}
	}
	
	protected abstract ButtonTable[] getButtonTable();
	
	private MonsterListView.SortType _sortType = MonsterListView.SortType.getDate_e;
	private Phase				_phase ;
	private OnFinish			_delegateFinish ;
	private TweenController		_tweenController;
	private ButtonTable[]		_buttonTable;
	private UIMessageRoot       _messRoot;

	/**
	 * 初期表示SortTypeを設定
	 */
	public MonsterListView.SortType ActiveSortType
	{
		set {
			_sortType = value;
			SetActiveSortType( _sortType );
		}
		
		get {
			return _sortType ;
		}
	}
	
	protected override void awakeWindow()
	{
		_tweenController = gameObject.AddComponent<TweenController>();
		
		// One handler serves every ImageButton under this object; onClickCallback ignores buttons
		// whose names are not in the table.
		_messRoot = UIMessageManager.BindButtonMessage<ImageButton>( null, gameObject, onClickCallback );
		
		_buttonTable = getButtonTable();
		
		//背景押下でキャンセル扱いのダイアログ閉じるように//
		Transform background = gameObject.transform.Find("background");
		if( background != null )
		{
			UIMessageManager.BindButtonMessage<BoxCollider>( _messRoot, background.gameObject, onClickClose, null, "DialogSortBase", "background", 0 );			
		}
	}
	
	
	private bool onClickCallback( UIMessage instance, object obj )
	{
		GameObject gobj = instance.gameObject;

		if( _phase != Phase.Display_e )
		{
			return false ;				// フェイズが違うので、関係なし
		}

		int index = getIndexWithButtonName( gobj.name );
		
		if( index < 0 )
		{
			return false ;
		}
		
		// Setting the property also moves the highlight frame before the delegate runs.
		ActiveSortType = _buttonTable[ index ].type; 
		
		if( _delegateFinish != null ) { _delegateFinish(ActiveSortType) ; }
		
		SoundManager.PlaySE(SoundManager.SEID.ok_e, 1.0f, 1.0f, 0f);
		Close();
		return false ;
	}

	private bool onClickClose( UIMessage instance, object obj )
	{
		if( _phase != Phase.Display_e )
		{
			return false ;				// フェイズが違うので、関係なし
		}

		if( _delegateFinish != null ) { _delegateFinish(MonsterListView.SortType.none_e) ; }
		
		SoundManager.PlaySE(SoundManager.SEID.cancel_e, 1.0f, 1.0f, 0f);
		Close();
		return false ;
	}
	
	void OpenFinished( UITweener tween )
	{
		_messRoot.IsEnabled = true;

		_phase = Phase.Display_e ;
	}

	void CloseFinished( UITweener tween )
	{
		Destroy( gameObject ) ;
	}
	
	void SetActiveSortType( MonsterListView.SortType type )
	{
		int index = getIndexWithSortType( type );
		ImageButton[] btnObj = VersionUtility.GetComponentsInChildren<ImageButton>(gameObject);
		// A type missing from the table falls back to the first entry, so the first button is
		// highlighted. This relies on _buttonTable having been filled in awakeWindow.
		if( index < 0 ) { index = 0 ; }
		foreach( var obj in btnObj)
		{
			var frame = obj.transform.Find("frame");
			if(frame)
			{
				// Only the button whose name matches the chosen entry gets its frame widget and
				// frame tweens enabled; all other frames are disabled.
				bool val = obj.name == _buttonTable[index].name;
				UIWidget wd = frame.GetComponent<UIWidget>();
				wd.enabled = val;
				UITweener[] wt = frame.GetComponents<UITweener>();
				foreach(var wti in wt)
				{
					wti.enabled = val;
				}
			}
		}
	}
	
	int getIndexWithSortType( MonsterListView.SortType type )
	{
		// Returns -1 when no entry matches; with duplicate entries, the first match wins.
		return Array.FindIndex( _buttonTable, ( ButtonTable table ) => { return table.type == type; } );
	}
	
	int getIndexWithButtonName( string btnName )
	{
		return Array.FindIndex( _buttonTable, ( ButtonTable table ) => { return table.name == btnName; } );
	}
	
	/**
	 * ソートの完了通知コールバック設定
	 */
	public void SetFinishDelegate( OnFinish method )
	{
		_delegateFinish = method ;
	}

	/**
	 * ソートダイアログ開く
	 */
	public void Open()
	{
		_phase = Phase.Open_e ;

		_tweenController.StartTween(0, new UITweener.OnFinished(OpenFinished) );
	}
	
	/**
	 * ソートダイアログ閉じる
	 */
	public void Close()
	{
		_phase = Phase.Close_e ;

		_tweenController.StartTween(2, new UITweener.OnFinished(CloseFinished) );
		
		// Input is disabled at once, and Close_e blocks the handlers, so a second click during the
		// close tween has no effect.
		_messRoot.IsEnabled = false;
	}
}
