using UnityEngine;

/// <summary>
/// ListInfoItemデータクラス
/// </summary>
/// ===============================================
public class ListItemInfo 
{
	// name.
	public string itemName;

	/// <summary>
	/// ListViewを取得
	/// </summary>
	protected ListViewBase listView;

	/// <summary>
	/// ListItem
	/// </summary>
	protected ListViewItem listItem;

	/// <summary>
	/// LocalPosition
	/// </summary>
	protected Vector3 localPosition;



	/// <summary>
	/// 初期化処理
	/// </summary>
	public virtual void Initialize(){}


	/// <summary>
	/// ListViewを取得 & 設定
	/// </summary>
	public ListViewBase ListView
	{
		get{ return listView;     }
		set{ listView = value;    }
	}


	/// <summary>
	/// listItem
	/// </summary>
	public ListViewItem ListItem
	{
		get{ return listItem;     }
		set{ listItem = value;    }
	}


	/// <summary>
	/// このアイテムのローカル座標を取得 & 設定
	/// </summary>
	public Vector3 LocalPosition
	{
		get{ return localPosition;     }
		set{ localPosition = value;    }
	}



	/// <summary>
	/// アイテムが場外か場内かの判定
	/// </summary>
	public bool IsRange(float rangeTop, float rangeBottom)
	{
		// Only the y coordinate is tested, and both limits are inclusive.
		float py = localPosition.y;

		// rangeBottom is expected below rangeTop; if they are swapped, every position reads as out
		// of range.
		if( py < rangeBottom ){ return false; }
		if( py > rangeTop    ){ return false; }

		return true;
	}


	/// <summary>
	/// このアイテムのプレハブを初期化する
	/// </summary>
	public virtual void ResetItemInfo()
	{
		// Lets the on-screen item clear itself before the link is dropped; with no item only the
		// reference is cleared.
		if( listItem != null ){
			listItem.ResetItem();
		}

		listItem = null;
	}
}
