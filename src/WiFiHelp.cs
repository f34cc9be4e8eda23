/*
 * Runs a help screen that shows a tree of help topics as a scrolling button list and slides lists
 * sideways as the user goes down into a topic or back up. startupScene loads the button prefab,
 * creates the list view, loads the help tree and fills the list from its root. Choosing an item
 * opens a help window, moves into a subtree, or opens a URL. A shared phase value gates input
 * across updateScene, the back button and the animation and window callbacks. A list is rebuilt
 * only after its slide-out finishes, and scroll positions are saved on the way down and restored
 * on the way up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class WiFiHelp : WiFiSceneBase
{
	// 質問リスト関係
	private const int		LIST_OFFSET_Z = 20;
	private		Vector3		defaultListPos = Vector3.zero;
	/// <summary>
	/// Scroll positions of parent lists. One is pushed on each descent and popped on each return,
	/// so a parent list reappears where it was left.
	/// </summary>
	private		Stack<Vector3>	listPosStack = new Stack<Vector3>();

	// シナリオ関係
	private const string	XML_PATH = "BundleFiles/WiFiHelpTree_default";
	private const string	XML_PACK_NAME = "WiFiHelpTree_default";

	/// <summary>
	/// Item selection and back navigation are accepted only in HelpTop_e and HelpSub_e. The wait
	/// phases block input while a slide or a window opening is under way.
	/// </summary>
	public enum Phase
	{
		waitHelpTop_e = 0,
		HelpTop_e,
		waitHelpSub_e,
		HelpSub_e,
		waitHelpWindow_e,
		HelpWindow_e,
		Exit_e,
	}
	private	Phase		phase;

	// UI
	private UnityEngine.Object	listItemPrefab;

	private HelpListView		hlView;
	private HelpWindow			helpWindow;

	// ヘルプの階層
	private BaseTreeContainer<HelpContainer>.TreeList	nowTree;
	/// <summary>
	/// Subtree chosen while the current list slides out; the ease-out callbacks consume it and
	/// reset it to null.
	/// </summary>
	private	BaseTreeContainer<HelpContainer>.TreeList	nextTree;

	/// <summary>
	/// Slide direction for the next ease: forward_e moves lists leftward, backward_e moves them
	/// rightward.
	/// </summary>
	private	WiFiSceneBase.EaseDirection					easeDir;

	protected	override	void startupScene()
	{
		// ローカルリソース読み込み
		listItemPrefab = _guiMng.LoadUI("Help/HelpButton");

		createHelpListView();

		// シナリオ初期化
		HelpContainer.ClearInitialize(XML_PATH, XML_PACK_NAME);
		nowTree = BaseTreeContainer<HelpContainer>.GetTree();

		// 一番まとまりの大きい箇所から選択肢を作る
		makeHelpList(nowTree, defaultListPos);

		setTitleText("wifiHelp"); //"Help(ヘルプ)"

		// ガイダンス初期設定
		setTickerMessage(null);
	}
	protected	override	void	updateScene()
	{
		// waitHelpTop_e and waitHelpSub_e settle into their active phase on the next frame. Exit_e
		// ends the scene with a Back result.
		switch (phase) {
		case Phase.waitHelpTop_e:
			phase = Phase.HelpTop_e;
			break;
		case Phase.HelpTop_e:
			break;
		case Phase.waitHelpSub_e:
			phase = Phase.HelpSub_e;
			break;
		case Phase.HelpSub_e:
			break;
		case Phase.Exit_e:
			exitWithEaseOut(new EndResult(SceneEndCode.Back_e), EaseDirection.backward_e);
			break;
		}
	}
	protected	override	void	exitScene()
	{
		if (helpWindow) {
			helpWindow.Close();
		}
	}

	// □■□■□■ callback delegate 関数群 ■□■□■□

	protected	override	bool	onTitleLeftButtonHandler()
	{
		bool	ret = false;
		switch(phase)
		{
		case Phase.HelpTop_e:
		case Phase.HelpSub_e:
			// At the root, back leaves the scene. Otherwise the list slides out rightward and
			// outFinishedDelegateForBackClick builds the parent list. In the window phase, whether
			// the press counts as handled comes from CloseWindow.
			if (nowTree.parent == null) {
				// 親メニューに戻る
				phase = Phase.Exit_e;
			}
			else {
				easeDir = EaseDirection.backward_e;
				easeOutListView(hlView, outFinishedDelegateForBackClick);
			}
			ret = true;
			break;
		case Phase.HelpWindow_e:
			ret = helpWindow.CloseWindow();
			break;
		}
		return	ret;
	}
	
	// □■□■□■ private member function 群 ■□■□■□

	private void	createHelpListView()
	{
		hlView = createListView<HelpListView>(LIST_OFFSET_Z);
		if (hlView) {
			hlView.enabled = false;
		}
	}

	// ヘルプのツリーから、選択肢リストを作る。
	private void	makeHelpList(BaseTreeContainer<HelpContainer>.TreeList helpList, Vector3 viewPos)
	{
		if (helpList == null) {
			return;
		}

		// Old items are removed first. Each sub entry then becomes a button that keeps its
		// TreeSub, so helpSelectDelegate can act on it.
		hlView.removeItemAll();
		HelpListItem					hlItem;
		HelpContainer.TreeSub			hrTreeSub;
		List<BaseTreeContainer<HelpContainer>.BaseTreeSub>.Enumerator	ie = helpList.subList.GetEnumerator();
		while (ie.MoveNext()) {
			hrTreeSub = (HelpContainer.TreeSub)ie.Current;
			hlItem = hlView.createItem<HelpListItem>(hrTreeSub.subTitle, listItemPrefab);
			hlItem.ClickDelegate = helpSelectDelegate;
			hlItem.TreeSub = hrTreeSub;
		}

		// 質問IDリスト　オブジェクト生成後の処理
		hlView.createMarginTop<MarginListItem>("Top");
		hlView.createMarginBottom<MarginListItem>("Bottom");
		hlView.repositionItem();

		// 表示箇所の設定
		hlView.ScrollPosition = viewPos;

		easeInListView(hlView);
	}
	// ListViewのイーズインの設定
	private void	easeInListView(ListViewBase listView)
	{
		// スクロールビューのスクロールバー
		listView.DragPanel.UpdateScrollbars(true);
		listView.DragPanel.RestrictWithinBounds(true);

		// イーズイン
		Vector3	pos = listView.listTransform.localPosition;
		Vector3	fromPos;
		Vector3 toPos;

		// Forward: the list slides from x=640 to x=0. Backward: it slides from x=-640 to x=0. The
		// duration passed is _easeTime scaled by FPS/60, so at 30 FPS half of _easeTime is passed.
		if (easeDir == EaseDirection.forward_e) {
			fromPos = new Vector3(640f, pos.y, pos.z);
			toPos = fromPos + new Vector3(-640f, 0f, 0f);
		}
		else {
			fromPos = new Vector3(-640f, pos.y, pos.z);
			toPos = fromPos + new Vector3(640f, 0f, 0f);
		}

		// クリップ範囲を設定
		listView.ClipRange = listView.Panel.clipRange;

		listView.easeIn(fromPos, toPos, _easeTime * (_config.FPS / 60f), easeInFinishDelegate);

		return;
	}
	// ListViewのイーズアウトの設定
	private void	easeOutListView(ListViewBase listView, ListViewBase.TweenFinished finishDelegate)
	{
		// イーズアウト
		Vector3	pos = listView.listTransform.localPosition;
		Vector3	toPos;

		// The outgoing list leaves on the side opposite the incoming one. Forward exits to x=-640
		// while the next list enters from x=640.
		if (easeDir == EaseDirection.forward_e) {
			toPos = new Vector3(-640f, pos.y, pos.z);
		}
		else {
			toPos = new Vector3(640f, pos.y, pos.z);
		}

		listView.easeOut(toPos, _easeTime * (_config.FPS / 60f), finishDelegate);

		return;
	}

	// リスト遷移終了
	private void	easeInFinishDelegate(ListViewBase listView)
	{
		// Input focus comes back only once the slide-in completes.
		getInputFocus();
	}

	// 選択肢が押された時に呼び出される
	private bool	helpSelectDelegate(UIMessage instance, ListViewItem item)
	{
		// ボタン連打対応
		if (phase != Phase.HelpTop_e && phase != Phase.HelpSub_e) {
			return	false;
		}

		HelpListItem	hlItem = item as	HelpListItem;
		HelpContainer.TreeSub		tSub = hlItem.TreeSub;

		easeDir = EaseDirection.forward_e;

		// window waits in waitHelpWindow_e until openFinishedHelpWindow runs. tree stores nextTree
		// and slides out, and outFinishedDelegate builds the new list. web opens the URL found by
		// key and stays on the same list.
		switch (tSub.type)
		{
		case HelpContainer.SubType.window:
			if (BaseTreeContainer<HelpContainer>.GetInstance() != null) {
				helpWindow = BaseTreeContainer<HelpContainer>.GetInstance().CreateHelpWindow(tSub, openFinishedHelpWindow, closeFinishedHelpWindow, this);
				phase = Phase.waitHelpWindow_e;
			}
			break;
		case HelpContainer.SubType.tree:
			if (tSub.subTree != null) {
				this.nextTree = tSub.subTree;
	
				easeDir = EaseDirection.forward_e;
				easeOutListView(hlView, outFinishedDelegate);
				SoundManager.PlaySE(SoundManager.SEID.ok_e);
				phase = Phase.waitHelpSub_e;
			}
			break;
		case HelpContainer.SubType.web:
			// url取得
			if (tSub.key != String.Empty) {
				Application.OpenURL(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.UrlLib, tSub.key));
			}
			else {
				Debug.LogWarning("helpKey is Blank!!");
			}
			getInputFocus();
			break;
		}
		return	true;
	}

	// リストを削除
	private void	outFinishedDelegate(ListViewBase instance)
	{
		// The current scroll position is pushed before makeHelpList overwrites it. With no
		// nextTree, only input focus is restored.
		if (nextTree != null) {
			// 前のリスト表示位置をスタックに保存しておく
			listPosStack.Push(hlView.ScrollPosition);
			
			// 新しいリスト作成
			makeHelpList(this.nextTree, defaultListPos);

			// 状態遷移
			phase = Phase.HelpSub_e;

			nowTree = nextTree;
			nextTree = null;
		}
		getInputFocus();
	}
	private void	outFinishedDelegateForBackClick(ListViewBase instance)
	{
		// The saved position is popped if one exists, otherwise the default is used. The phase
		// becomes HelpTop_e once the parent is the root.
		nextTree = nowTree.parent;
		if (nextTree != null) {
			// 新しいリスト作成
			makeHelpList(this.nextTree, listPosStack.Count <= 0 ? defaultListPos : listPosStack.Pop());
	
			nowTree = nextTree;
			nextTree = null;
			
			if (nowTree.parent == null) {
				phase = Phase.HelpTop_e;
			}
			else {
				// 状態遷移
				phase = Phase.HelpSub_e;
			}
		}
		getInputFocus();
	}

	// ヘルプウィンドウのオープン・クローズ完了
	private void	openFinishedHelpWindow(HelpWindow window)
	{
		phase = Phase.HelpWindow_e;
	}
	private void	closeFinishedHelpWindow(HelpWindow window)
	{
		// After a window closes, the phase goes back to the one that matches the list still shown:
		// top-level or sub.
		if (nowTree.parent == null) {
			phase = Phase.HelpTop_e;
		}
		else {
			phase = Phase.HelpSub_e;
		}
		getInputFocus();
	}
}
