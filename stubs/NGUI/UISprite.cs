// Stand-in for NGUI's UISprite: a widget showing one sprite of an atlas by name; keeps the atlas and sprite name, nothing is drawn.
using UnityEngine;

public class UISprite : UIWidget
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;

	protected UIAtlas.Sprite mSprite;

	/// <summary>Atlas the sprite comes from.</summary>
	public UIAtlas atlas
	{
		get { return mAtlas; }
		set
		{
			if (mAtlas != value)
			{
				mAtlas = value;
				mSprite = null;
				mChanged = true;
			}
		}
	}

	/// <summary>Name of the sprite within the atlas.</summary>
	public string spriteName
	{
		get { return mSpriteName; }
		set
		{
			if (mSpriteName != value)
			{
				mSpriteName = value;
				mSprite = null;
				mChanged = true;
			}
		}
	}

	/// <summary>The atlas entry for spriteName (null without an atlas or when the name is not in it).</summary>
	public UIAtlas.Sprite sprite
	{
		get
		{
			if (mSprite == null && mAtlas != null && !string.IsNullOrEmpty(mSpriteName))
			{
				mSprite = mAtlas.GetSprite(mSpriteName);
			}
			return mSprite;
		}
	}

	public override Material material
	{
		get { return (mAtlas != null) ? mAtlas.spriteMaterial : base.material; }
		set { base.material = value; }
	}

	/// <summary>Sets the size to the sprite's pixel size.</summary>
	public override void MakePixelPerfect()
	{
		UIAtlas.Sprite sp = sprite;
		if (sp != null)
		{
			Rect outer = sp.outer;
			if (mAtlas.coordinates == UIAtlas.Coordinates.TexCoords)
			{
				Texture tex = mAtlas.texture;
				if (tex != null) outer = NGUIMath.ConvertToPixels(outer, tex.width, tex.height, true);
			}
			float pixelSize = mAtlas.pixelSize;
			Vector3 scale = cachedTransform.localScale;
			scale.x = Mathf.RoundToInt(outer.width * pixelSize);
			scale.y = Mathf.RoundToInt(outer.height * pixelSize);
			scale.z = 1f;
			cachedTransform.localScale = scale;
		}
		base.MakePixelPerfect();
	}
}
