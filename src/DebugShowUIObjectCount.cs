/*
 * Shows the total number of descendants under the object named UI_Root, which is looked up once in
 * Start, or "Not found" if it is missing. The root itself is not counted.
 */
using UnityEngine;

public class DebugShowUIObjectCount : DebugBase
{
    private GameObject	_uiRoot = null;

    public DebugShowUIObjectCount() 
	{
	}
	
	// Use this for initialization
	void Start () 
	{
        _uiRoot = GameObject.Find( "UI_Root" );
    }

    // UIオブジェクト数取得ハンドラ
    int GetChildCountRecursively( Transform transform )
    {
        // Adds the direct children to each child's own descendant count. For example, a root with
        // two children, one of which has three children, gives 2 + 3 = 5.
        int childCount = VersionUtility.GetChildCount( transform );
        int count = childCount;
        for( int i = 0; i < childCount; i++ )
        {
            Transform child = transform.GetChild( i );
            count += GetChildCountRecursively( child );
        }
        return count;
    }

	private void OnGUI()
	{
        string childCount;
        if ( null == _uiRoot )
        {
            childCount = "Not found";
        }
        else
        {
            childCount = GetChildCountRecursively( _uiRoot.transform ).ToString();
        }

        showRoundColor( new Rect(10, 100, 100, 20 ), "UI Objects:" + childCount, null );
    }
}
