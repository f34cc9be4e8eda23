/*
 * Shows help as a navigable tree of lists. AwakeScene builds the help tree from the XML bundle,
 * and StartScene fills one reusable list view with a button for each entry at the root. Choosing
 * an entry does one of three things: it opens a help window, it opens a URL, or it slides the
 * current list out and rebuilds the view with the chosen subtree. The left title button walks back
 * up through each tree's parent. The phase field decides which clicks are accepted while tweens
 * and windows run. listPosDic keeps a parent list's scroll position so that returning to it
 * restores that position.
 */
using UnityEngine;
using System.Collections.Generic;

public class SystemMenuHelp : ModeQuestMenu
{
	// =================================================
	// define
	// =================================================
	private const string XML_PATH = "BundleFiles/HelpTree_default";
	private const string XML_PACK_NAME = "HelpTree_default";

	// =================================================
	// variable
	// =================================================
	private Object listItemPrefab;
	/// <summary>
	/// Current step of the state machine. helpSelectDelegate only reacts in HelpTop_e or HelpSub_e,
	/// and backClick only in those two and HelpWindow_e.
	/// </summary>
	private Phase phase = Phase.waitHelpTop_e;
	private HelpListView hlView;
	/// <summary>
	/// The tree currently shown. nextTree holds the target only while a slide-out tween is pending,
	/// and both finish callbacks clear it.
	/// </summary>
	private BaseTreeContainer<HelpContainer>.TreeList nowTree;
	private BaseTreeContainer<HelpContainer>.TreeList nextTree;
	private EaseDirection easeDir;
	private HelpWindow helpWindow;
	
	/// <summary>
	/// Saved scroll offset and clip range of a parent list, keyed by that list. An entry is added
	/// when descending into a subtree and removed when the parent is shown again.
	/// </summary>
	private	Dictionary<BaseTreeContainer<HelpContainer>.TreeList, ListViewPos>	listPosDic =	new	Dictionary<BaseTreeContainer<HelpContainer>.TreeList, ListViewPos>(); 

	#region public classes
	// =================================================
	// public classes
	// =================================================
	public class ListViewPos
	{
		/// <summary>
		/// AwakeScene overwrites these defaults from the game area bounds. Because they are static,
		/// every ListViewPos created afterwards picks them up, including through the parameterless
		/// constructor.
		/// </summary>
		public static Vector3 DefaultLocalPosition = Vector3.zero;
		public static Vector4 DefaultClipRange = Vector4.zero;

		public Vector3	localPosition;
		public Vector4	clipRange;
		
		public ListViewPos()
		{
			this.localPosition	=	DefaultLocalPosition;
			this.clipRange		=	DefaultClipRange;
		}
		public ListViewPos( Vector3 pos, Vector4 range )
		{
			this.localPosition	=	pos;
			this.clipRange		=	range;
		}
	}

	public class InParam
	{
		public ModeQuestMenu.Param				mTopInfo;
		public SystemMenu.StatusParam			mStatusParam;

		public InParam( ModeQuestMenu.Param topInfo, SystemMenu.StatusParam statusParam, int dummy = 0 )
		{
			mTopInfo		= topInfo;
			mStatusParam	= statusParam;
		}
	}
	#endregion

	#region public enum
	// =================================================
	// public enum
	// =================================================
	public enum EaseDirection
	{
		forward_e,
		backward_e
	}

	public enum Phase
	{
		waitHelpTop_e,

		HelpTop_e,

		waitHelpSub_e,
		HelpSub_e,

		waitHelpWindow_e,
		HelpWindow_e,

		Exit_e
	}
	#endregion

	// =================================================
	// implements
	// =================================================
	protected override void AwakeScene()
	{
		// スクリプト起動時に一度しか呼ばない処理
		listItemPrefab = Singleton<GUIManager>.GetInstance().LoadUI("Help/HelpButton");

		// listView
		Bounds BaseArea = commonView.GameAreaBounds;
		Vector3 baseCenter = BaseArea.center;
		// The list origin sits at the top edge of the game area, and the clip rectangle covers the
		// whole area below it. For example, center (0,0) and size (600,800) give position (0,400)
		// and clip range (0,-399,600,800).
		ListViewPos.DefaultLocalPosition = new Vector3(baseCenter.x,BaseArea.center.y + BaseArea.extents.y);
		ListViewPos.DefaultClipRange = new Vector4(0.0f, -BaseArea.extents.y + 1.0f, BaseArea.size.x, BaseArea.size.y);
		createHelpListView();

		// ヘルプ情報をXMLから構築
		HelpContainer.ClearInitialize(XML_PATH, XML_PACK_NAME);
	}

	protected override void StartScene()
	{
		// タイトルバー
		initTitleBar();

		// 一番最初のヘルプリスト
		nowTree = HelpContainer.GetTree();
		// No saved position is passed, so the root list keeps the layout that repositionItem gives
		// it.
		makeHelpList(nowTree);

		phase = Phase.waitHelpTop_e;
	}
	
	protected override void UpdateScene()
	{
		// 毎フレーム呼ぶ処理
		switch(phase)
		{
			// Waiting phases move to their idle phase one frame later. waitHelpWindow_e is not
			// handled here; openFinishedHelpWindow advances it instead.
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
				break;
		}
	}
	
	protected override void DestroyScene()
	{
		// スクリプト終了時に呼ぶ処理
		if(helpWindow)
		{
			// A help window that is still open when the scene ends is closed along with it.
			helpWindow.Close();
		}
	}

	/// <summary>
	/// Routes title bar clicks: left goes back, and right goes to decideClick, which always returns
	/// false.
	/// </summary>
	private bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
	{
		bool ret = false;

		switch(buttonSide)
		{
		case MenuTitleBar.Button.left_e:
			ret = backClick();
			break;

		case MenuTitleBar.Button.right_e:
			ret = decideClick();
			break;
		}

		return ret;
	}

	private bool helpSelectDelegate(UIMessage instance, ListViewItem item)
	{
		if(phase != Phase.HelpTop_e && phase != Phase.HelpSub_e)
			return false;

		// Items come from makeHelpList, which creates only HelpListItem instances, each carrying
		// its TreeSub.
		HelpListItem hlItem = item as HelpListItem;
		HelpContainer.TreeSub treeSub = hlItem.TreeSub;

		easeDir = EaseDirection.forward_e;
		switch(treeSub.type)
		{
		case HelpContainer.SubType.window:
			// If no container instance exists, the phase stays unchanged and nothing opens.
			if( BaseTreeContainer<HelpContainer>.GetInstance() != null)
			{
				helpWindow = BaseTreeContainer<HelpContainer>.GetInstance().CreateHelpWindow(treeSub,
															new HelpWindow.OnFinished(openFinishedHelpWindow),
															new HelpWindow.OnFinished(closeFinishedHelpWindow),
															this);
				phase = Phase.waitHelpWindow_e;
			}
			break;

		case HelpContainer.SubType.tree:
			if(treeSub.subTree != null)
			{
				// The new list is built only when the slide-out finishes, in outFinishedDelegate.
				nextTree = treeSub.subTree;
				easeDir = EaseDirection.forward_e;
				easeOutListView(hlView, new ListViewBase.TweenFinished(outFinishedDelegate));
				SoundManager.PlaySE(SoundManager.SEID.ok_e);
				phase = Phase.waitHelpSub_e;
			}
			break;

		case HelpContainer.SubType.web:
			if(treeSub.key != string.Empty)
			{
				Application.OpenURL(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.UrlLib, treeSub.key));
			}
			else
			{
				Debug.LogWarning("helpKey is Blank!!");
			}
			// No tween or window callback follows a web entry, so input is re-enabled here
			// directly.
			allUIEnabled(true);
			break;
		}

		// Returns true whenever the phase allowed the click, even if no branch acted.
		return true;
	}

	private void outFinishedDelegate(ListViewBase instance)
	{
		if (nextTree != null)
		{
			// 戻り時復帰用に現在の座標、clipRangeを記録
			if( !listPosDic.ContainsKey( nowTree ) )
			{
				listPosDic.Add( nowTree, new ListViewPos( hlView.listTransform.localPosition, hlView.Panel.clipRange ) );
			}

			// 新しいリスト作成
			makeHelpList(nextTree, new ListViewPos());
			
			phase = Phase.HelpSub_e;
			nowTree = nextTree;
		}
		nextTree = null;

		allUIEnabled(true);
	}

	private void outFinishedDelegateForBackClick(ListViewBase instance)
	{
		nextTree = nowTree.parent;
		if (nextTree != null)
		{
			// 戻り時復帰用に取得しておいた座標、clipRangeがあったら復帰
			if( listPosDic.ContainsKey( nextTree ) )
			{
				// The parent's saved position is used once and then dropped, so a later visit to
				// that list starts from the default.
				makeHelpList(nextTree, listPosDic[ nextTree ]);
				listPosDic.Remove( nextTree );
			}
			else
			{
				makeHelpList(nextTree, new ListViewPos());
			}
			nowTree = nextTree;

			// Reaching the root returns to HelpTop_e, so the next back click leaves the help
			// screen.
			if(nowTree.parent == null)
			{
				phase = Phase.HelpTop_e;
			}
			else
			{
				phase = Phase.HelpSub_e;
			}
		}
		nextTree = null;

		allUIEnabled(true);
	}

	private void openFinishedHelpWindow(HelpWindow window)
	{
		phase = Phase.HelpWindow_e;
	}
	private void closeFinishedHelpWindow(HelpWindow window)
	{
		// The phase restored after a window closes depends on whether the current list is the
		// root.
		if(nowTree.parent == null)
		{
			phase = Phase.HelpTop_e;
		}
		else
		{
			phase = Phase.HelpSub_e;
		}

		allUIEnabled(true);
	}

	private bool backClick()
	{
		bool	res	=	false;
		switch( this.phase )
		{
		case Phase.HelpTop_e:
		case Phase.HelpSub_e:
			// At the root, back does not tween. It asks the owning system menu, through the shared
			// status parameter, to switch to its top menu.
			if(nowTree.parent == null)
			{
				SystemMenu.StatusParam sp = this.getIO<InParam>().mStatusParam;
				sp.m_eChangeTo = SystemMenu.ESystemMenuMode.MenuTop_e;
				sp.m_eModePhase = SystemMenu.EModePhase.MenuChange_e;
			}
			else
			{
				easeDir = EaseDirection.backward_e;
				easeOutListView(hlView, new ListViewBase.TweenFinished(outFinishedDelegateForBackClick));
			}

			res = true;
			break;

		case Phase.HelpWindow_e:
			// Inside a window, back closes it, and the close result becomes this click's result.
			res = helpWindow.CloseWindow();
			break;
		}

		return	res;
	}
	private bool decideClick()
	{
		return false;
	}

	#region initialize
	private void initTitleBar()
	{
		// Hooks titleButtonDelegate onto the title bar passed in through InParam, so getIO must
		// return an InParam here.
		this.getIO<InParam>().mTopInfo.titleBar.OnClickHandler = new MenuTitleBar.OnClick(titleButtonDelegate);
	}
	#endregion

	#region MakeHelpList
	private void createHelpListView()
	{
		// The ease duration is set before the view is created; the easing methods later scale it
		// by frame rate.
		_easeTime = 0.3f;
		hlView = createListView<HelpListView>(0.0f);
		if(hlView)
			hlView.enabled = false;
	}

	private void makeHelpList(BaseTreeContainer<HelpContainer>.TreeList helpList, ListViewPos viewPos = null)
	{
		if(helpList == null) return;

		// Clears the previous items before adding one item per subList entry, so the same view is
		// reused for every level.
		hlView.removeItemAll();

		HelpListItem hlItem;
		foreach(HelpContainer.TreeSub treeSub in helpList.subList)
		{
			hlItem = hlView.createItem<HelpListItem>(treeSub.subTitle, listItemPrefab);
			hlItem.ClickDelegate = new ListViewItem.EventHandler(helpSelectDelegate);
			hlItem.TreeSub = treeSub;
		}

		MarginListItem topMargin = hlView.createMarginTop<MarginListItem>("Top");
		MarginListItem bottomMargin = hlView.createMarginBottom<MarginListItem>("Bottom");
		bottomMargin.widgetScale = new Vector3(50.0f,50.0f,1.0f);

		hlView.repositionItem();

		// 座標記録用データがあればそれにあわせる
		if( viewPos != null )
		{
			// Applied after layout, so a restored list reappears at the offset it had when it was
			// left.
			hlView.listTransform.localPosition = viewPos.localPosition;
			hlView.Panel.clipRange = viewPos.clipRange;
		}

		easeInListView(hlView);
	}
	#endregion

	#region easing
	private void easeInListView(ListViewBase listView)
	{
		listView.DragPanel.UpdateScrollbars(true);	// CT_5413対策
		listView.DragPanel.RestrictWithinBounds(true);

		Vector3 listViewLocal = listView.listTransform.localPosition;
		Vector3 startVector, endVector;
		if(easeDir == EaseDirection.forward_e)
		{
			// Forward slides in from x=640 to 0, and backward from -640 to 0. The current y is
			// kept so that a restored scroll offset is preserved.
			startVector = new Vector3(640.0f,listViewLocal.y, 0.0f);
			endVector = startVector + new Vector3(-640.0f, 0.0f);
		}
		else
		{
			startVector = new Vector3(-640.0f, listViewLocal.y, 0.0f);
			endVector = startVector + new Vector3(640.0f, 0.0f);
		}

		listView.ClipRange = listView.Panel.clipRange;
		// The duration is _easeTime scaled by the configured FPS over 60. With 0.3 and 30 FPS, the
		// tween takes 0.15.
		listView.easeIn(startVector, endVector, _easeTime * (SceneBase._config.FPS / 60.0f), new ListViewBase.TweenFinished(easeInFinishDelegate));
	}

	private void easeOutListView(ListViewBase listView, ListViewBase.TweenFinished finishDelegate)
	{
		Vector3 listViewLocal = listView.listTransform.localPosition;
		Vector3 endorVector;
		if(easeDir == EaseDirection.forward_e)
		{
			// Slides out toward the side opposite the incoming list: left for forward, right for
			// backward.
			endorVector = new Vector3(-640.0f, listViewLocal.y, 0.0f);
		}
		else
		{
			endorVector = new Vector3(640.0f, listViewLocal.y, 0.0f);
		}
		listView.easeOut(endorVector, _easeTime * (SceneBase._config.FPS / 60.0f), finishDelegate);
	}

	private void easeInFinishDelegate(ListViewBase listView)
	{
		// Input is re-enabled once the new list has finished sliding in.
		allUIEnabled(true);
	}
	#endregion
	#region sonata virtual_touch対策
	private	void	allUIEnabled(bool sw)
	{
		// Each target is null-checked, so this can run before InParam or its title bar, menu or
		// status exist.
		if(null != hlView)
			hlView.EventEnabled = sw;

		SystemMenuHelp.InParam	inp	=	getIO<SystemMenuHelp.InParam>();
		if (inp==null) {return;}

		ModeQuestMenu.Param		para	=	inp.mTopInfo;
		if (para == null) { return; }
		

		if(null != para.titleBar)
			para.titleBar.SetButtonEnable(sw, false);
		if(null != para.mainMenu)
			para.mainMenu.ButtonEnabled = sw;
		if(null != para.status)
			para.status.AvatarEnabled = sw;
	}
	#endregion

	public T outer_EntrySubScene<T>() where T : SceneBase
	{
		// Exposes the protected entrySubScene to code outside this class.
		return entrySubScene<T>();
	}
	
}
