/*
 * Builds the animation clip tables for the skeleton set through SkelId, one array per motion
 * category; clip names end in 0000 because the ID passed is 0.
 */
using UnityEngine;

// アニメーションリソース
public sealed class MotionResource : AssetBundleResource
{
	// スケルトンid
	private MonsterModelData.Skeleton skelId;
	
	
	public MotionResource()
	{
	}
	
	// オブジェクト作成
	public AnimationClip[][] createObject()
	{
		// Indexed by category value; SkelId must be set before this runs, or the enum's default
		// value is used.
		var resultMotion = new AnimationClip[ (int)Resource.Motion.Category.Max_e ][];

		// アニメーションの生成
		for(Resource.Motion.Category actId = Resource.Motion.Category.Battle_e;
			actId < Resource.Motion.Category.Max_e;
			actId++)
		{
			var anim = loadAnimData(actId, skelId, 0);

			resultMotion[ (int)actId ] = anim;
		}
		
		return resultMotion;
	}

	//ゲッター/セッター

	// SkelIdを取得
	public MonsterModelData.Skeleton SkelId
	{
		get { return skelId; }
		set { skelId = value; }
	}
}
