/*
 * Builds a debug dialog for picking an effect: a background sprite, a prompt label and a scrolling
 * list with one entry per row of EffectPlayer.pfbInfoTable. Init must run before CreateDialog,
 * since CreateDialog uses the stored parent, atlas and GUI manager. Picking an entry stores its
 * table index in effectPrefabID, tears the dialog down through RemoveDialog and then calls the
 * result callback with true.
 */
using UnityEngine;

public class DebugResourceTest2EffectSelectDialog : MonoBehaviour {
	private GameObject parent;
	private UIAtlas atlas;
	private GUIManager guiMng;
	private GameObject dialog;
	private UISlicedSprite bg;
	private UILabel monsName;
	private UILabel hpLabel;
	private UILabel attackLabel;
	private UILabel defenceLabel;
	private int tmpID;
	private int tmpLevel;
	private MonsterData.Info info;
	private DebugTextListView flView;

	private int _tragetEffectIndex;
	private int _effectPrefabID = -1;
	private ButtonDelegate _fnResult;

	#region Public Methods

	public void Init( GameObject parent, UIAtlas atlas, GUIManager guiMng, ButtonDelegate fnResult ) {
		this.parent = parent;
		this.atlas = atlas;
		this.guiMng = guiMng;

		_fnResult = fnResult;
	}

	public void CreateDialog() {
		dialog = guiMng.CreateObject("MonsterDialog", parent);

		bg = guiMng.CreateSprite<UISlicedSprite>( "DialogBack", dialog, atlas, "Background", new Vector3(0, -110, 350), UIWidget.Pivot.Center);
		bg.depth = -1;
		bg.transform.localScale = new Vector3(550, 560, 1);

		// Reset on each opening so that -1 means no effect has been picked yet; a pick from an
		// earlier opening does not carry over.
		_effectPrefabID = -1;
		CreateLabel();

		// The list view must exist and the item prefab must be loaded before makeFriendList fills
		// the list.
		createListView();
		makeFriendList();
	}

	public void RemoveDialog() {
		if (bg != null) Destroy( bg.gameObject);
		if (monsName != null) Destroy( monsName.gameObject);
		if (dialog != null) Destroy( dialog);
		if (flView != null)
		{
			Destroy(flView);
		}
		bg = null;
		monsName = null;
		dialog = null;
	}

	#endregion

	#region Property

	public int tragetEffectIndex {
		get { return _tragetEffectIndex; }
		set { _tragetEffectIndex = value; }
	}

	public int effectPrefabID {
		get { return _effectPrefabID; }
	}

	#endregion

	void createListView()
	{
		prefab = Singleton<GUIManager>.GetInstance().LoadUI("QuestSimple");

		GameObject tmp = Singleton<GUIManager>.GetInstance().CreateObject( "uiTop_" + GetType().FullName, null );
		flView = gameObject.AddComponent< DebugTextListView >();
		if( flView )
		{
			flView.Parent = tmp.transform;
			flView.Position = new Vector3(0, 128, 0);
			flView.ClipRange = new Vector4(0, -240, 640, 480);
			flView.enabled = false;
		}
	}

	void makeFriendList()
	{
		flView.removeItemAll();

		DebugTextListItem item;
        for (int i = 0; i < EffectPlayer.pfbInfoTable.Length; i++)
        {
            // The item ID equals the table index, so picking the row with i = 2 later yields
            // effectPrefabID 2. Row 0 is shown as "(Nothing)" rather than its filename.
            item = flView.createItem<DebugTextListItem>(i.ToString(), prefab);
            item.fnOnSelect = onSelectEffectItem;
            item.ID = i;
            if (i == 0)
            {
                item.LabelName = "(Nothing)";
            }
            else
            {
                item.LabelName = EffectPlayer.pfbInfoTable[i].filename;
            }
            item.transform.localScale = new Vector3(0.75f, 0.75f, 1);
        }
		
		MarginListItem mItem = flView.createMarginTop< MarginListItem >("Top");
		// mItem is reassigned here, so the scale set below applies to the bottom margin only.
		mItem = flView.createMarginBottom< MarginListItem >("Bottom");
		mItem.widgetScale = new Vector3(50, 50, 1);
		
		flView.repositionItem( );
	}


	void onSelectEffectItem( ListViewItem item )
	{
		DebugTextListItem effectItem = (DebugTextListItem)item;

		_effectPrefabID = effectItem.ID;
		// RemoveDialog does not touch _effectPrefabID, so the picked index survives teardown and
		// can be read from inside the callback.
		RemoveDialog();

		_fnResult( true );
	}

	void CreateLabel(){
		guiMng.CreateLabel( "MonsterID", dialog, new Vector3(-242,150,5), "エフェクトを選択してください。", UIWidget.Pivot.TopLeft);
	}

	public delegate void ButtonDelegate( bool bResult );
	UnityEngine.Object prefab;

}
