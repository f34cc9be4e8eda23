/*
 * Base for an event list row that is built once and then refilled with different data. AwakeItem
 * looks up the background and name widgets, swaps marker nodes for avatar and monster frames and
 * then calls postAwakeItem for the subclass. Assigning ItemInfo links row and info both ways and
 * calls updateItemContents, which subclasses implement by reading data through getInfo. Long
 * presses on either frame are routed by widget name to the SelectAvatar or SelectMonster handler.
 */
using UnityEngine;
using System;

/// <summary>
/// イベントリストアイテム基底クラス
/// </summary>
public abstract class EventListItemBase : ListViewItem
{
	// コンポーネント
	protected UISprite		baseSpr;
	protected UILabel		nameLabel;
	protected AvatarFrame	avatarFrame;
	protected MonsterFrame	monsterFrame;
	protected EventHandler avatarSelDelegate;		// アバター選択時のデリゲート
	protected EventHandler monsterSelDelegate;		// モンスター選択時のデリゲート

	/* -----------------------
	 * アイテム初期化
	 * -----------------------
	 */
	protected override void AwakeItem()
	{
		// アイテムドラックの設定
		this.createDragObject();

		// 名前ラベルの設定
		this.baseSpr = this.findComponent<UISprite>( "background" );
 
		this.nameLabel = this.findComponent<UILabel>( "name" );

		// アバターの生成
		this.avatarFrame = this.createAvatarFrame( "PlayerFrame_node" );
		if ( null != this.avatarFrame ) {
			this.avatarFrame.ActiveButton = this.AvatarFrameDefaultEnabled;
		}

		// モンスターの生成
		MonsterFrame.EventEnabled = true;
		this.monsterFrame = this.createMonsterFrame( "MonsterFrame_node" );
		if ( null != this.monsterFrame ) {
			this.monsterFrame.FrameViewMode = this.DefaultViewMode;
			this.monsterFrame.ActiveButton = this.MonsterFrameDefaultEnabled;
		}
		// The static flag is held true only around the monster frame's creation and reset here.
		MonsterFrame.EventEnabled = false;

		// Runs last, so subclass setup sees every component found above; each may be null when its
		// node is missing.
		this.postAwakeItem();
	}

	protected abstract void postAwakeItem();

	protected virtual bool AvatarFrameDefaultEnabled
	{
		get { return( true ); }
	}

	protected virtual bool MonsterFrameDefaultEnabled
	{
		get { return( true ); }
	}

	protected virtual MonsterFrame.ViewMode DefaultViewMode
	{
		get { return( MonsterFrame.ViewMode.helper_e ); }
	}

	/* -----------------------
	 * アイテム更新
	 * -----------------------
	 */
	protected override void UpdateItem()
	{
	}

	/* -----------------------
	 * 描画ウィジットの取得
	 * -----------------------
	 */
	public override UIWidget VisibleWidget
	{
		get { return baseSpr; }
	}

	/* -----------------------
	 * アイテム削除
	 * -----------------------
	 */
	protected override void DestroyItem()
	{

	}

	/* -----------------------
	 * アイテム情報の設定
	 * -----------------------
	 */
	public ListItemInfo	ItemInfo
	{
		get { return( this.itemInfo ); }
		set {
			// Clears the old info's back reference first, so it no longer points at a row now
			// showing other data.
			if ( this.itemInfo != null ) {
				this.itemInfo.ListItem = null;
			}

			this.itemInfo = value;

			if ( this.itemInfo != null ) {
				this.itemInfo.ListItem = this;
				// A row holding info is marked not recyclable and moved to the position stored in
				// the info; updateItemContents below also runs for null.
				this.CanBeRecycled = false;
				this.transform.localPosition = this.itemInfo.LocalPosition;
			}

			this.updateItemContents();
		}
	}

	/// <summary>アバター選択時のデリゲート設定</summary>
	public EventHandler SelectAvatar
	{
		get { return( this.avatarSelDelegate ); }
		set { this.avatarSelDelegate = value; }
	}

	/// <summary>モンスター選択時のデリゲート設定</summary>
	public EventHandler SelectMonster
	{
		get { return( this.monsterSelDelegate ); }
		set { this.monsterSelDelegate = value; }
	}

	protected T getInfo<T>() where T : class, new()
	{
		// The cast only succeeds when the info was built for exactly this T; otherwise null is
		// returned.
		EventListItemInfoBase<T> item = this.itemInfo as EventListItemInfoBase<T>;

		return( ( item == null ) ? null : item.ItemInfo );
	}

	protected void setInfo<T>( T info ) where T : class, new()
	{
		EventListItemInfoBase<T> item = this.itemInfo as EventListItemInfoBase<T>;

		if ( item != null ) {
			item.ItemInfo = info;
		}

		this.updateItemContents();
	}

	protected abstract void updateItemContents();

	/** アバター生成 */
	protected AvatarFrame createAvatarFrame( string nodeName )
	{
		Transform avatarNode = this.transform.Find( nodeName );
		AvatarFrame avatar = null;

		if ( avatarNode != null ) {
			// ノードの位置にフレームを生成
			avatar = GUIManager.GetInstance().CreateAvatarFrame( this.transform, avatarNode );

			// イベント関連処理
			if ( avatar != null ) {
				GameObject avatarGo = avatar.gameObject;
				// UIDragPanelContents lets drags that start on the frame scroll the enclosing
				// panel.
				avatarGo.AddComponent<UIDragPanelContents>();
			}

			// The marker node only fixes where the frame goes and is removed once the frame is
			// built; a missing node returns null.
			UnityEngine.Object.Destroy( avatarNode.gameObject );
		}

		return( avatar );
	}

	/** モンスター大枠Aフレーム生成 */
	protected MonsterFrame createMonsterFrame( string nodeName )
	{
		Transform monsterNode = this.transform.Find( nodeName );
		MonsterFrame monster = null;

		if ( monsterNode != null ) {
			monster = GUIManager.GetInstance().CreateMonsterFrame<MonsterFrame>( this.transform, monsterNode );

			// イベント関連処理
			if ( monster != null ) {
				GameObject monsterGo = monster.gameObject;
				monsterGo.AddComponent<UIDragPanelContents>();
			}

			UnityEngine.Object.Destroy( monsterNode.gameObject );
		}

		return( monster );
	}

	/// <summary>ラベル設定</summary>
	protected void setNameLabel( string text, float width = 0f )
	{
		this.setLabel( this.nameLabel, text, width );
	}

	/// <summary>ラベル設定</summary>
	protected void setLabel( UILabel label, string text, float width = 0f )
	{
		if ( null != label ) {
			label.text = text;

			if ( width > 0 ) {
				ObneRix.Utility.AdjustTextWidth( label, width );
			}
		}
	}

	/// <summary>サムネイルの更新</summary>
	protected bool setSpriteName( UISprite sprite, string spriteName )
	{
		if ( null == sprite ) {
			return( false );
		}

		// An unknown sprite name hides the sprite; enabled is not set back to true when a later
		// name is found.
		if ( sprite.atlas.GetSprite( spriteName ) == null ) {
			sprite.enabled = false;
			return( false );
		}

		sprite.spriteName = spriteName;

		return( true );
	}

	/// <summary>「,」区切りの数字設定</summary>
	protected void setLabelCommaSeparated<T>( UILabel label , T num, int width, string addString = null )
	{
		ObneRix.Utility.SetLabelCommaSeparatedNumString( label , num , width, addString );
	}

	// 長押しイベント
	protected virtual bool itemLongPressDelegate( UIMessage instance, object obj )
	{
		EventHandler eventHandler = null;
		bool result = false;

		// Frames are told apart by the pressed widget's GameObject name; any other name returns
		// false, and the confirm sound plays whenever a handler ran.
		if ( "AvatarFrame" == instance.name ) {
			eventHandler = this.avatarSelDelegate;
		} else if ( "MonsterFrame" == instance.name ) {
			eventHandler = this.monsterSelDelegate;
		}

		// ユニット選択時の関数を実行
		if ( null != eventHandler ) {
			result = eventHandler( instance, this );
			SoundManager.PlaySE( SoundManager.SEID.ok_e, 1f, 1f, 0f );	// 決定SE
		}

		return( result );
	}
}
