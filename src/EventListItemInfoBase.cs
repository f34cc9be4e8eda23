/*
 * Holds one typed data object for a list row; assigning it refreshes the row name from InfoName
 * and runs a hook, and AddOffsetY shifts the stored position.
 */
using UnityEngine;

/// <summary>
/// イベントリストアイテム表示情報の基底クラス
/// </summary>
public abstract class EventListItemInfoBase<T> : ListItemInfo where T : class, new()
{
	protected T itemInfo = null;

	public abstract string InfoName{
		get;
	}

	public T ItemInfo {
		get{ return( this.itemInfo ); }
		set{
			this.itemInfo = value;
			this.itemName = this.InfoName;
			this.setItemInfoCallback();
		}
	}

	protected virtual void setItemInfoCallback(){}

	/// <summary>YOffset加算</summary>
	public void AddOffsetY( float yOffset ){
		this.localPosition.y += yOffset;
	}
}
