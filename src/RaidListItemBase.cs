/*
 * Abstract list row that displays the payload of a RaidListItemInfoBase. Assigning ItemInfo links
 * the info and the row both ways, marks the row as in use, passes the payload to the subclass
 * through SetInfo and moves the row to the info's position. Subclasses build avatar and monster
 * frames at named placeholder nodes and expose selection callbacks through SelectAvatar and
 * SelectMonster.
 */
using UnityEngine;

/// <summary>	内部に別の描画を持つ項目	</summary>
public abstract class RaidListItemBase : ListViewItem
{
	/// <summary>	情報の設定	</summary>
	/// <param name="info">	設定するデータ	</param>
	public abstract void SetInfo( object info );

	/// <summary>	情報の取得	</summary>
	public abstract object GetInfo();

	/// <summary>
	/// Backing fields for SelectAvatar and SelectMonster; they stay null until a caller assigns
	/// them.
	/// </summary>
	protected ListViewItem.EventHandler avatarSelDelegate = null;
	protected ListViewItem.EventHandler monsterSelDelegate = null;
	
	/// <summary>	ListItemInfoBaseからItemInfoを設定　座標を合わせる	</summary>
	public new RaidListItemInfoBase ItemInfo
	{
		// Returns null when the stored info is not a RaidListItemInfoBase.
		get{ return itemInfo as RaidListItemInfoBase; }
		set
		{
			// Unlinks the previous info first so it no longer points at this row.
			if( itemInfo != null )
				itemInfo.ListItem = null;

			itemInfo = value;

			if( itemInfo != null )
			{
				itemInfo.ListItem = this;
				// RaidListViewBase reuses only rows whose CanBeRecycled is true, so this row stays
				// bound to its info.
				CanBeRecycled = false;
				RaidListItemInfoBase raidInfo = itemInfo as RaidListItemInfoBase;
				// Passes the wrapped payload rather than the info object itself.
				SetInfo( raidInfo == null ? null : raidInfo.ItemInfo );

				transform.localPosition = itemInfo.LocalPosition;		// 設定した情報から座標移動
			}
			else
			{
				// A null assignment clears the display but does not reset CanBeRecycled.
				SetInfo( null );
			}
		}
	}
	
	/// <summary>	アバターフレームを押したら通知を流す	</summary>
	public ListViewItem.EventHandler SelectAvatar 
	{
		get{ return avatarSelDelegate; }
		set{ avatarSelDelegate = value; }
	}

	/// <summary>	モンスターフレームを押したら通知を流す	</summary>
	public ListViewItem.EventHandler SelectMonster 
	{
		get{ return monsterSelDelegate; }
		set{ monsterSelDelegate = value; }
	}

	/// <summary>	アバターフレームの作成	</summary>
	/// <param name="nodeName">	対象のプレハブ内の作成位置	</param>
	protected AvatarFrame createAvatarFrame( string nodeName )
	{
		Transform parent = transform.Find( nodeName );
		AvatarFrame avatarFrame = null;
		
		if( parent != null )
		{
			// The frame is created at the placeholder node and given UIDragPanelContents so drags
			// on it still scroll the list; the placeholder is destroyed even if creation fails,
			// and a missing node returns null.
			avatarFrame = Singleton<GUIManager>.GetInstance().CreateAvatarFrame( transform, parent );
			if( avatarFrame != null )
			{
				avatarFrame.gameObject.AddComponent <UIDragPanelContents>();
			}
			Object.Destroy( parent.gameObject );
		}
		
		return avatarFrame;
	}

	/// <summary>	モンスターフレームの作成	</summary>
	/// <param name="nodeName">	対象のプレハブ内の作成位置	</param>
	protected MonsterFrame createMonsterFrame( string nodeName )
	{
		Transform parent = transform.Find( nodeName );
		MonsterFrame monsterFrame = null;
		
		if( parent != null )
		{
			// Same pattern as createAvatarFrame, for a monster frame.
			monsterFrame = Singleton<GUIManager>.GetInstance().CreateMonsterFrame<MonsterFrame>( transform, parent );
			if( monsterFrame != null )
			{
				monsterFrame.gameObject.AddComponent<UIDragPanelContents>();
			}
			Object.Destroy( parent.gameObject );
		}
		
		return monsterFrame;
	}
}
