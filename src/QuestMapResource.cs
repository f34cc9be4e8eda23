/*
 * Instantiates the quest map prefab named by UniqueId, which loadEntry sets to the file name, and
 * re-resolves the shader of every UITexture beneath it by name.
 */
using UnityEngine;

// クエスト用マップリソ−ス
public class QuestMapResource : AssetBundleResource
{
	public QuestMapResource()
	{
	}

	// オブジェクト作成
	public GameObject createObject()
	{
		// uniqIdをマップ名として使う
		if(string.IsNullOrEmpty(UniqueId))
		{
			Debug.LogError("QuestMapResource:Map id is null or empty");
			return null;
		}

		var result = createObject(UniqueId);

		if(result != null)
		{
			result.name = UniqueId;
			bindShader(result);
		}
		
		return result;
	}

	// シェーダー名でシェーダーをバインドする
	private void bindShader(GameObject obj)
	{
		var list = VersionUtility.GetComponentsInChildren<UITexture>(obj);
		foreach(UITexture texItem in list)
		{
			// Shader.Find looks up a shader of the same name at runtime and its result is assigned
			// as is.
			texItem.shader = Shader.Find(texItem.shader.name);
		}
	}
}
