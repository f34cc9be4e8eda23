/*
 * Serves as the base for list rows that a list view positions and recycles. InitializeObject adds
 * a UIMessage to the item's own object and picks up any BoxCollider already there, then calls the
 * subclass's AwakeItem. Unity's Start, Update and OnDestroy forward to StartItem, UpdateItem and
 * DestroyItem. Click and long-press events from the UIMessage pass through private adapters that
 * call the item-level handlers, giving them this item instead of the raw object argument.
 * CheckRange marks an item recyclable when its local Y lies outside a band.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public abstract class ListViewItem : InitializedObjectBase
{
	/// <summary>
	/// The handler receives the item itself, and its return value is passed back to the UIMessage
	/// that raised the event.
	/// </summary>
	public delegate bool EventHandler( UIMessage instance, ListViewItem item );
	
	protected				ListViewBase		listView;
	protected				ListItemInfo		itemInfo;
	protected				string				itemInfoName;
	
	protected				BoxCollider			box;
	protected				UIMessage			message;
	
	/// <summary>
	/// Only CheckRange writes this, through the protected setter.
	/// </summary>
	protected				bool				canBeRecycled;
	
	protected				ListViewItem.EventHandler		onClickHandler;
	protected				ListViewItem.EventHandler		onLongPressHandler;

	
	
	protected abstract void AwakeItem();
	protected abstract void DestroyItem();
	public abstract UIWidget VisibleWidget{ get; }
	
	protected virtual void StartItem() {}
	protected virtual void UpdateItem() {}
	

	public void SetDrag( GameObject target ,Vector3 dir)
	{
	}

	/// <summary>
	/// Uses strict comparisons on local Y, so an item exactly on a bound counts as visible. For
	/// example, with top 100 and bottom -400, Y values of 150 or -450 become recyclable, while 100
	/// and -400 stay in use.
	/// </summary>
	public void CheckRange( float rangeTop, float rangeBottom )
	{
		float itemY = base.transform.localPosition.y;
		if ( itemY < rangeBottom ) {
			CanBeRecycled = true;	// 表示範囲の下
			return;
		}
		if ( itemY > rangeTop ) {
			CanBeRecycled = true;	// 表示範囲の上
			return;
		}
		CanBeRecycled = false;
	}

	public virtual void ResetItem()
	{
		itemInfo			= null;
	}

	/// <summary>
	/// Stores the handler and registers the matching private adapter on the message, so
	/// InitializeObject must have created the message first. Event kinds other than click and
	/// long-press are ignored.
	/// </summary>
	protected void SetEventHandler( UIMessage.Event kind, ListViewItem.EventHandler method )
	{
		switch ( kind ) {
		case UIMessage.Event.OnClick:
			onClickHandler = method;
			message.SetEventHandler( UIMessage.Event.OnClick, onClickDelegate );
			break;
		case UIMessage.Event.OnLongPress:
			onLongPressHandler = method;
			message.SetEventHandler( UIMessage.Event.OnLongPress, onLongPressDelegate );
			break;
		}
	}

	/// <summary>
	/// Assigning through these setters also rewires the UIMessage, not just the stored field.
	/// </summary>
	public ListViewItem.EventHandler ClickDelegate		{ get { return onClickHandler; }		set { SetEventHandler( UIMessage.Event.OnClick, value ); } }
	public ListViewItem.EventHandler LongPressDelegate	{ get { return onLongPressHandler; }	set { SetEventHandler( UIMessage.Event.OnLongPress, value ); } }

	public BoxCollider Collider{ get { return box; } }
	public UIMessage Message{ get { return message; } }
	public ListViewBase ListView { get { return listView; } set { listView = value; } }

	public bool CanBeRecycled
	{
		get { return canBeRecycled; }
		protected set { canBeRecycled = value; }
	}

	public bool haveItemInfo			{ get { return itemInfo != null; } }
	
	
	// Item Controller Methods
	//----------------------------------------------------------------------
	protected BoxCollider createCollision( int width, int height, UIWidget.Pivot pivot )
	{
		// Destroys the earlier collider so the item keeps only the box made here.
		if ( box != null ) {
			Destroy( box );
		}
		
		box = gameObject.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3( width, height, 0.0f );
		
		// TopLeft shifts the center so the box extends right and down from the pivot. For example,
		// 200x80 gives a center of (100,-40). Other pivots log an error and keep the collider's
		// default center.
		switch ( pivot ) {
		case UIWidget.Pivot.Center:		box.center = Vector3.zero;							break;
		case UIWidget.Pivot.TopLeft:	box.center = new Vector3( width/2, -height/2, 0.0f );break;
		default:		Debug.LogError( "createCollision() unsupported Pivot: " + pivot.ToString() );		break;
		}
		return box;
	}

	protected UIDragPanelContents createDragObject()
	{
        UIDragPanelContents panel = gameObject.AddComponent<UIDragPanelContents>();
		return panel;
	}
	
	/// <summary>
	/// Returns the root's new panel first, then one panel per other object carrying T. Existing
	/// panels on those objects are reused, and the root is skipped if the search returns it.
	/// </summary>
	protected List<UIDragPanelContents> createDragObject<T>() where T : Component
	{
        UIDragPanelContents panel = gameObject.AddComponent<UIDragPanelContents>();
		List<UIDragPanelContents> panels = new List<UIDragPanelContents>();
		panels.Add( panel );
		
		T[]	children = VersionUtility.GetComponentsInChildren<T>( gameObject );
		
		foreach ( T child in children ) {

            GameObject go = child.gameObject;
			if ( go == this.gameObject ) {	// if clone original.
				continue;
			}

            panel = go.GetComponent<UIDragPanelContents>();
            if(panel == null)   panel = go.AddComponent<UIDragPanelContents>();
            panels.Add(panel);
		}
		
		return panels;
	}
	
	protected T findComponent<T>( string name ) where T : UIWidget
	{
		Transform tr = gameObject.transform.Find( name );
		T component = null;
		if ( tr != null ) {
			component = tr.gameObject.GetComponent<T>();
		}
		return component;
	}
	
	/// <summary>
	/// Adds a new UIMessage to every object under go that carries T, all sharing the same handlers,
	/// so the array length equals the number of objects found. longPressHandler may be null.
	/// </summary>
	protected UIMessage[] createButtonMessage<T>( GameObject go, UIMessage.EventHandler clickHandler, UIMessage.EventHandler longPressHandler = null ) where T : Component
	{
		T[] children = VersionUtility.GetComponentsInChildren<T>( go );
		
		UIMessage[] appends = new UIMessage[children.Length];
		int append_index = 0;
		foreach ( T child in children ) {
			UIMessage msg = child.gameObject.AddComponent<UIMessage>();
			msg.CallInitialize();
			msg.SetEventHandler( UIMessage.Event.OnClick, clickHandler );
			msg.SetEventHandler( UIMessage.Event.OnLongPress, longPressHandler );
			
			appends[append_index++] = msg;
	    }
		
		return appends;
	}
	
	/// <summary>
	/// Returns false when no handler is set. The obj argument is ignored and this item is passed
	/// instead.
	/// </summary>
	private bool onClickDelegate( UIMessage instance, object obj )
	{
		bool ret = false;
		if ( onClickHandler != null ) {
			ret = onClickHandler( instance, this );
		}
		
		return ret;
	}

	private bool onLongPressDelegate( UIMessage instance, object obj )
	{
		bool ret = false;
		if ( onLongPressHandler != null ) {
			ret = onLongPressHandler( instance, this );
		}
		return ret;
	}

	
	// UnityEngine.MonoBehaviour Methods
	//----------------------------------------------------------------------
	protected override void InitializeObject ()
	{
		// The collider may be null here until createCollision runs. The message is created before
		// AwakeItem so subclasses can register handlers there.
		box     = this.gameObject.GetComponent<BoxCollider>();
		message = this.gameObject.AddComponent<UIMessage>();
		message.CallInitialize();

		AwakeItem();
	}

	void Start()
	{
		StartItem();
	}
		
	void Update()
	{
		UpdateItem();	
	}

	void OnDestroy()
	{
		DestroyItem();
	}
}
