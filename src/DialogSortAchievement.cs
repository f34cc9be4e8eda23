/*
 * Runs a sort-selection dialog for the mission list: it labels its six sort buttons from a static
 * table, highlights the frame of the active sort, and reports the user's pick through a finish
 * delegate. A caller sets the delegate and ActiveSortType and calls Open. Clicks are accepted only
 * after the opening tween ends. Either kind of click plays a sound, fires the delegate and starts
 * the closing tween, after which the object destroys itself. A background click reports none_e
 * instead of a sort type.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// ミッションソート用ダイアログクラス
/// </summary>
public class DialogSortAchievement : PrefabWindowBase
{

   /// <summary>
   /// ボタン情報
   /// </summary>
	protected struct ButtonTable
	{
		/// <summary>
		/// Name of the button GameObject under Window. It is matched against the clicked object's
		/// name and against each ImageButton's name when highlighting.
		/// </summary>
		public string name;
		/// <summary>
		/// Text key passed to TxtLib to get the localized button caption.
		/// </summary>
		public string buttonKey;
		public AchievementListView.SortType type;

		public ButtonTable(string n, string bk, AchievementListView.SortType t)
		{
			name = n;
			buttonKey = bk;
			type = t;
		}
	}

	/// <summary>
	/// 終了時のdelegate
	/// </summary>
	public delegate void OnFinish(AchievementListView.SortType sortType);

	/// <summary>
	/// フェーズ
	/// </summary>
	private enum Phase
	{
		/// <summary>
		/// Default value, so a new dialog ignores clicks until Open has run and the opening tween
		/// has finished.
		/// </summary>
		None_e = 0,	// 無し
		Open_e,		// 開き
		Display_e,	// 表示中
		Close_e		// 閉じ
	}

	/// <summary>
	/// ボタン情報テーブル
	/// </summary>
	private static readonly ButtonTable[] buttonTable = {
		new ButtonTable(string.Empty	, string.Empty		, AchievementListView.SortType.none_e),
		new ButtonTable("button_left0"	, "sortDefault"		, AchievementListView.SortType.default_e),
		new ButtonTable("button_left1"	, "sortNew"			, AchievementListView.SortType.new_e),
		new ButtonTable("button_left2"	, "sortClear"		, AchievementListView.SortType.cleared_e),
		new ButtonTable("button_right0"	, "sortDifficulty"	, AchievementListView.SortType.difficulty_e),
		new ButtonTable("button_right1"	, "sortType"		, AchievementListView.SortType.type_e),
		new ButtonTable("button_right2"	, "sortComplete"	, AchievementListView.SortType.completed_e),
	};

	/// <summary>
	/// フェーズ
	/// </summary>
	private Phase _phase;

	/// <summary>
	/// 終了時のdelegate
	/// </summary>
	private OnFinish _delegateFinish = null;

	/// <summary>
	/// タイウィンコントローラ
	/// </summary>
	private TweenController _tweenController;

	/// <summary>
	/// メッセージ管理ルート
	/// </summary>
	private UIMessageRoot _messRoot;

	/// <summary>
	/// アクティブなソートタイプ
	/// </summary>
	private AchievementListView.SortType _sortType;

	/// <summary>
	/// Setting the property stores the type and at once re-highlights the matching button's frame.
	/// Reading it returns the last type set or clicked.
	/// </summary>
	public AchievementListView.SortType ActiveSortType
	{
		get
		{
			return _sortType;
		}
		set
		{
			_sortType = value;

			SetActiveSortType( _sortType);
		}
	}

	//====================================================================================
    //====================================================================================
    /// <summary>
    /// ウィンドウオブジェクト初期化(inspecterで制御)
    /// </summary>
    protected override void awakeWindow()
	{
		Transform tf = transform;

		// タイウィンコントローラをアタッチ
		_tweenController = gameObject.AddComponent<TweenController>();

		// メッセージ管理ルートを生成
		_messRoot = UIMessageManager.BindButtonMessage<ImageButton>( null, gameObject,
			onClickCallback, null, null, null, 0);

		// 背景のコリジョン
		Transform tg = tf.Find("background");
		// Clicking the background collider routes to onClickClose, which cancels without a
		// selection.
		if ( tg != null) {
			UIMessageManager.BindButtonMessage<BoxCollider>( _messRoot, tg.gameObject,
				onClickClose, null, "DialogSortAchievement", "background", 0);
		}

		// 各ボタンの文字
		Transform tgWindow = tf.Find( "Window");
		if ( null != tgWindow)
		{
			// Inside the lambda the parameter named buttonTable is one table entry, not the static
			// array. Entries whose button or 'string' label child is missing are skipped.
			Array.ForEach(
				buttonTable,
				(buttonTable) =>
				{
					Transform tgButton = tgWindow.Find(string.Format("{0}/string", buttonTable.name));
					if (null == tgButton)
					{
						return;
					}
					UILabel label = tgButton.GetComponent<UILabel>();
					if (null == label)
					{
						return;
					}
					label.text = GetButtonName( buttonTable.type);
				});
		}
	}

	/// <summary>
	/// メッセージ受信(ボタンコールバック)
	/// </summary>
	/// <param name="instance">オブジェクト到達先のインスタンス</param>
	/// <param name="obj">引数</param>
	private bool onClickCallback( UIMessage instance, object obj)
	{
		GameObject target = instance.gameObject;

		if ( _phase != Phase.Display_e)
		{	// 表示中以外はコールバックは受け付けない
			return false;
		}

		// The clicked object's name picks the table row. An unknown name gives -1, and the click
		// is ignored.
		int index = getIndexWithButtonName( target.name);
		if ( 0 > index)
		{	// 基本的に起きる事態ではない
			return false;
		}

		// Assigning through the property re-highlights the chosen frame before the delegate sees
		// the new type. Close then sets Close_e, so further clicks during the closing tween are
		// dropped.
		ActiveSortType = buttonTable[ index].type;
		if ( null != _delegateFinish)
		{	// 終わり
			_delegateFinish( ActiveSortType);
		}
		SoundManager.PlaySE( SoundManager.SEID.ok_e);
		Close();

		return false;
	}

	private bool onClickClose( UIMessage instance, object obj)
	{
		if ( _phase != Phase.Display_e)
		{	// 表示中以外はコールバックは受け付けない
			return false;
		}

		if ( null != _delegateFinish)
		{	// 終わり
			// none_e tells the caller that no sort was chosen.
			_delegateFinish( AchievementListView.SortType.none_e);
		}
		SoundManager.PlaySE( SoundManager.SEID.cancel_e);
		Close();

		return false;
	}

	/// <summary>
	/// 開始Tween完了時の処理
	/// </summary>
	/// <param name="tween">終了したTween</param>
	private void OpenFinished( UITweener tween)
	{
		// メッセージ管理ルート有効化
		_messRoot.IsEnabled = true;

		// Only from this point do both click handlers act.
		_phase = Phase.Display_e;
	}

	/// <summary>
	/// 終了Tween完了時の処理
	/// </summary>
	/// <param name="tween">終了したTween</param>
	private void CloseFinished( UITweener tween)
	{
		// The dialog removes its own GameObject once the closing tween finishes, so the instance
		// cannot be used again after Close.
		Destroy( gameObject);
	}

	/// <summary>
	/// ソートタイプによって有効フレームを設定する
	/// </summary>
	/// <param name="type">ソートタイプ</param>
	private void SetActiveSortType( AchievementListView.SortType type)
	{
		// This is -1 when the type is not in the table, and is then treated as entry 0, the none_e
		// row.
		int index = getIndexWithSortType( type);
		ImageButton[] buttons = VersionUtility.GetComponentsInChildren<ImageButton>( gameObject);

		// 見つからない場合は0番にする
		if ( index < 0)
		{
			index = 0;
		}

		foreach ( var button in buttons)
		{
			Transform tf = button.transform.Find("frame");
			// Buttons without a 'frame' child carry no highlight and are skipped.
			if (! tf)
			{
				continue;
			}

			// A button is highlighted when its name equals the selected row's name: its frame
			// widget and every tweener on the frame are enabled, while all other frames are
			// switched off.
			bool isActive = button.name == buttonTable[index].name;

			UIWidget widget = tf.GetComponent<UIWidget>();
			widget.enabled = isActive;

			UITweener[] tweeners = tf.GetComponents<UITweener>();
			foreach ( var tweener in tweeners)
			{
				tweener.enabled = isActive;
			}
		}
	}

	private static int getIndexWithSortType( AchievementListView.SortType type)
	{
		// The first match wins. none_e sits in entry 0, so it maps to index 0.
		return Array.FindIndex(
			buttonTable,
			(table) => table.type == type);
	}

	private static int getIndexWithButtonName( string btnName)
	{
		return Array.FindIndex(
			buttonTable,
			(table) => table.name == btnName);
	}

	/// <summary>
	/// 終了時のdelegate設定
	/// </summary>
	/// <param name="method">終了時のコールバック</param>
	public void SetFinishDelegate( OnFinish method)
	{
		_delegateFinish = method;
	}

	/// <summary>
	/// ウインドウを開く
	/// </summary>
	public void Open()
	{
		// Clicks stay ignored until tween 0 completes and OpenFinished switches to Display_e.
		_phase = Phase.Open_e;

		// 開始Tweenを再生
		_tweenController.StartTween( 0, OpenFinished, false);
	}

	/// <summary>
	/// ウインドウを閉じる
	/// </summary>
	public void Close()
	{
		// Setting Close_e first makes both handlers reject input while the closing tween (index 2)
		// plays.
		_phase = Phase.Close_e;

		// 終了Tweenを再生
		_tweenController.StartTween( 2, CloseFinished, false);

		// メッセージ管理ルート無効化
		_messRoot.IsEnabled = false;
	}

	/// <summary>
	/// ボタン名を返す
	/// </summary>
	/// <param name="sortType">ソートタイプ</param>
	/// <returns>ボタン名</returns>
	public static string GetButtonName( AchievementListView.SortType sortType)
	{
		// A type missing from the table yields an empty caption, with no text lookup.
		int index = getIndexWithSortType( sortType);
		if ( 0 > index)
		{
			return string.Empty;
		}
		return TxtLib.getStringWithEnumWithKey( TxtLib.Lib.AchievementMenuLib, buttonTable[ index].buttonKey);
	}
}
