/*
 * Returns a named TextAsset from the loaded bundle, or null when no bundle is loaded or the asset
 * is missing or of another type.
 */
using UnityEngine;

// テキストリソース用
public class TextResource : AssetBundleResource
{
	public TextResource()
	{
	}

	// テキストファイル呼び出し
	public TextAsset loadText(string assetName)
	{
		var obj = loadAsset<TextAsset>(assetName);
		
		return obj;
	}
}
