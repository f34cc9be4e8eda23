// Stand-in for NGUI's UITexture: a widget showing a whole texture; keeps texture, shader and uv rect, nothing is drawn.
using UnityEngine;

public class UITexture : UIWidget
{
	[SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);
	[SerializeField] Shader mShader;

	/// <summary>Part of the texture shown, in UV coordinates.</summary>
	public Rect uvRect
	{
		get { return mRect; }
		set { if (mRect != value) { mRect = value; mChanged = true; } }
	}

	/// <summary>Shader of the widget's material (the material's own, else a plain one).</summary>
	public Shader shader
	{
		get
		{
			if (mShader == null)
			{
				Material mat = material;
				if (mat != null) mShader = mat.shader;
				if (mShader == null) mShader = Shader.Find("Unlit/Texture");
			}
			return mShader;
		}
		set
		{
			if (mShader != value)
			{
				mShader = value;
				Material mat = material;
				if (mat != null) mat.shader = value;
				mChanged = true;
			}
		}
	}

	public override Texture mainTexture
	{
		get
		{
			if (mTex != null) return mTex;
			Material mat = material;
			return (mat != null) ? mat.mainTexture : null;
		}
		set
		{
			if (mTex != value)
			{
				mTex = value;
				mChanged = true;
			}
		}
	}

	/// <summary>Sets the size to the texture's pixel size.</summary>
	public override void MakePixelPerfect()
	{
		Texture tex = mainTexture;
		if (tex != null)
		{
			Vector3 scale = cachedTransform.localScale;
			scale.x = tex.width * uvRect.width;
			scale.y = tex.height * uvRect.height;
			scale.z = 1f;
			cachedTransform.localScale = scale;
		}
		base.MakePixelPerfect();
	}
}
