/*
 * Instantiates the background prefab named main from a loaded bundle, renames the clone to
 * UniqueId and re-resolves its renderer shaders by name.
 */
using UnityEngine;
using System.Text;

// 背景テクスチャリソース
public sealed class BGResource : AssetBundleResource
{
	public BGResource()
	{
	}

	// オブジェクト作成
	public GameObject createObject()
	{
		// BGから生成
		StringBuilder strBuilder = new StringBuilder();
		// The format has no placeholders, so the arguments are ignored and the asset name is
		// always main.
		strBuilder.AppendFormat("main", UniqueId, 1);

		// アセットバンドルからオブジェクトへ
		var result = createObject(strBuilder.ToString());
		
		if(result != null)
		{
			result.name = UniqueId;
			// Assetの開放はここで行ってしまうと、使って無くても作られてしまう
			refreshRendererShader(result);
		}
		
		return result;
	}
}
