using UnityEngine;

/// <summary>
/// ローディングのブロック.
/// </summary>
public class LodingBlock : MonoBehaviour
{
	/// <summary>
	/// ブロック.
	/// </summary>
	public UISprite spriteBlock;

	/// <summary>
	/// スプライト名配列.
	/// </summary>
	public string[] listSpriteName;

	/// <summary>
	/// ランダム変更.
	/// </summary>
	public void RandomSpriteChange()
	{
		// Does nothing without a sprite or with a null or empty name list, so the block keeps its
		// current sprite.
		if( null != spriteBlock && null != listSpriteName && listSpriteName.Length > 0 )
		{
			// Random.Range with int arguments excludes the upper bound, so the index is always
			// valid.
			int index = Random.Range(0, listSpriteName.Length);

			spriteBlock.spriteName = listSpriteName[index];
		}
	}
}
