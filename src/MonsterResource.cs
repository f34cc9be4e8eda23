/*
 * Instantiates a monster prefab from the asset named main and builds its per-category animation
 * clip tables, using the number after the first four characters of UniqueId as the motion ID.
 */
using UnityEngine;
using System.Text;

// モンスター用のリソース
public sealed class MonsterResource : AssetBundleResource
{
	
	public MonsterResource()
	{
	}
	
	// オブジェクト作成
	public GameObject createObject()
	{

		// メッシュから生成
		StringBuilder strBuilder = new StringBuilder();
		// No placeholders in the format, so the asset name is always main.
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
	
	public AnimationClip[][] loadUniqueMotion(MonsterModelData.Skeleton skelId)
	{
		var resultMotion = new AnimationClip[ (int)Resource.Motion.Category.Max_e ][];
		
		// UniqueId is the file name given to loadEntry; e.g. four leading characters then 0012
		// gives 12. Substring throws on names shorter than four characters and Parse on
		// non-digits.
		uint uid = System.UInt32.Parse(UniqueId.Substring(4));
		
		
		for(Resource.Motion.Category actId = Resource.Motion.Category.Battle_e;
			actId < Resource.Motion.Category.Max_e;
			actId++)
		{
			// Categories loadAnimData does not handle leave null entries.
			resultMotion[ (int)actId ] = loadAnimData(actId, skelId, uid);
		}
		return resultMotion;
	}
}
