/*
 * Instantiates a named prefab from a loaded quest icon bundle, returning null when it is absent.
 */
using UnityEngine;

// クエスト用アイコンリソース
public class QuestIconResource : AssetBundleResource
{
	public QuestIconResource()
	{
	}
	// オブジェクトを作成して返す
	public GameObject createIcon( string assetName )
	{
		// アセットバンドルからオブジェクトへ
		var result = createObject( assetName );
		if( null != result )
		{
			result.name = assetName;
		}
		return result;
	}
}
