using UnityEngine;

/// <summary>	内部に別の描画を持つ項目の情報を設定する	</summary>
public abstract class RaidListItemInfoBase : ListItemInfo
{
	/// <summary>	情報名	</summary>
	public abstract string InfoName{ get;}

	/// <summary>	描画するデータを保持する	</summary>
	protected object itemInfo = null;
	
	/// <summary>	描画するデータを保持する	</summary>
	public object ItemInfo 
	{
		get{ return itemInfo; }
		set
		{
			itemInfo = value;
			// itemName is refreshed on every assignment, so it always matches the subclass's
			// InfoName.
			itemName = InfoName;
		}
	}

	/// <summary>	保持しているデータを指定の型で取得する	</summary>
	public T GetInfo<T>() where T : class
	{
		return itemInfo as T;
	}

	/// <summary>	現在座標にOffset追加	</summary>
	public void AddOffsetY( float yOffset )
	{
		// This changes only the stored position. A row already bound picks it up the next time its
		// ItemInfo is set.
		localPosition.y += yOffset;
	}
}
