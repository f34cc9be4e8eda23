// Stand-in for NGUI's UISlicedSprite: a nine-sliced sprite; keeps its atlas, sprite name and size, nothing is drawn.
using UnityEngine;

public class UISlicedSprite : UISprite
{
	/// <summary>A sliced sprite keeps its size (never below its borders) and only rounds it and its position.</summary>
	public override void MakePixelPerfect()
	{
		Transform t = cachedTransform;
		Vector3 scale = t.localScale;
		scale.x = Mathf.RoundToInt(scale.x);
		scale.y = Mathf.RoundToInt(scale.y);
		UIAtlas.Sprite sp = sprite;
		if (sp != null)
		{
			scale.x = Mathf.Max(scale.x, Mathf.RoundToInt((sp.outer.width - sp.inner.width) * atlas.pixelSize));
			scale.y = Mathf.Max(scale.y, Mathf.RoundToInt((sp.outer.height - sp.inner.height) * atlas.pixelSize));
		}
		t.localScale = scale;

		Vector3 pos = t.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		pos.z = Mathf.Round(pos.z);
		t.localPosition = pos;
	}
}
