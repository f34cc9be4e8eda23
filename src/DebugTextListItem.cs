/*
 * Represents one clickable row in the debug menu list. AwakeItem removes any UIPanel, finds the
 * background sprite and label, hides the "clear" and "new" markers, and ensures a collider sized
 * from the background. It then registers a click handler that passes this item to fnOnSelect.
 * LabelName reads and writes the label text directly, and ID is plain storage for the caller.
 */
using UnityEngine;

//デバッグ　メニュー項目
public class DebugTextListItem : ListViewItem
{
    //------------------------------------------------------
    //パラメータ
    //------------------------------------------------------
    private UISprite _baseSpr;
    private UILabel _labelName;
    private int _ID;

    //選択時
    private OnSelect _fnOnSelect = null;
    public delegate void OnSelect( ListViewItem item );

    //------------------------------------------------------
    // アクセサ
    //------------------------------------------------------
    public override UIWidget VisibleWidget
    {
        //コリジョン用に、メニューのサイズで取得させる
        get{ 	
            return _baseSpr;
        }
    }

    public string LabelName
    {
        // Works only after AwakeItem has found the "Label" component.
        set{ _labelName.text = value; }
        get{ return _labelName.text; }
    }

    public int ID
    {
        set{ _ID = value; }
        get{ return _ID; }
    }

    public OnSelect fnOnSelect
    {
        set{ _fnOnSelect = value; }
        get{ return _fnOnSelect; }
    }

    //------------------------------------------------------
    // アトラスロード
    //------------------------------------------------------

    [System.Obsolete( "deprecated" )]
    public static void LoadAtlas(){}

    //------------------------------------------------------
    // アイテム生成時の処理
    //------------------------------------------------------
    protected override void AwakeItem()
    {
        // UIPanelがついていると内部的にドローコールがかさむので削除する
        UIPanel item_panel = this.gameObject.GetComponent<UIPanel>();
        if(item_panel != null) Object.Destroy( item_panel );

        //ボックスコライダ取得
        box = this.gameObject.GetComponent<BoxCollider>();

        createDragObject<ImageButton>();

        // GameObject
        _baseSpr = findComponent<UISprite>("Background");
        _labelName = findComponent<UILabel>("Label");
        UISprite sp = findComponent<UISprite>("clear");
        // The "clear" and "new" marker sprites are hidden on every item of this list.
        VersionUtility.SetActive(sp.gameObject, false);
        sp = findComponent<UISprite>("new");
        VersionUtility.SetActive(sp.gameObject, false);

        // A collision is created only when no BoxCollider exists. Its size is the background's
        // localScale truncated to int, so a scale of (600.7, 100) gives 600×100, and it uses the
        // sprite's pivot.
        if( box == null && _baseSpr!=null )
        {
            Vector3 spr_scale = _baseSpr.transform.localScale;
            createCollision( (int)spr_scale.x,(int)spr_scale.y, _baseSpr.pivot );
        }

        //このリストアイテムを押したら、UIMessageを起こす
        createButtonMessage<ImageButton> ( gameObject, itemClickDelegate, null );
    }

    //------------------------------------------------------
    // アイテム破棄時の処理
    //------------------------------------------------------
    protected override void DestroyItem()
    {
    }

    //------------------------------------------------------
    // アイテムをクリックした際の処理
    //------------------------------------------------------
    bool itemClickDelegate( UIMessage instance, object obj )
    {
        // fnOnSelect must be assigned before the item is clicked; it receives this item so the
        // caller can read its ID or LabelName.
        _fnOnSelect( this );

        return false;
    }
    
}
