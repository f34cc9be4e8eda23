// Stand-in for NGUI's UIAtlas: holds the atlas material and its list of named sprites (outer/inner rects); nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	/// <summary>One sprite of the atlas.</summary>
	[System.Serializable]
	public class Sprite
	{
		public string name = "Unity Bug";
		public Rect outer = new Rect(0f, 0f, 1f, 1f);
		public Rect inner = new Rect(0f, 0f, 1f, 1f);
	}

	/// <summary>Whether the sprite rects are in pixels or in texture coordinates.</summary>
	public enum Coordinates
	{
		Pixels,
		TexCoords,
	}

	[SerializeField] Material material;
	[SerializeField] List<Sprite> sprites = new List<Sprite>();
	[SerializeField] Coordinates mCoordinates = Coordinates.Pixels;
	[SerializeField] float mPixelSize = 1f;

	public Material spriteMaterial
	{
		get { return material; }
		set { material = value; }
	}

	public List<Sprite> spriteList
	{
		get { return sprites; }
		set { sprites = (value != null) ? value : new List<Sprite>(); }
	}

	/// <summary>The atlas texture (the material's main texture).</summary>
	public Texture texture { get { return (material != null) ? material.mainTexture : null; } }

	public Coordinates coordinates
	{
		get { return mCoordinates; }
		set { mCoordinates = value; }
	}

	public float pixelSize
	{
		get { return mPixelSize; }
		set { mPixelSize = Mathf.Clamp(value, 0.25f, 4f); }
	}

	/// <summary>The sprite of that name, or null.</summary>
	public Sprite GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		for (int i = 0, imax = sprites.Count; i < imax; ++i)
		{
			Sprite s = sprites[i];
			if (s != null && s.name == name) return s;
		}
		return null;
	}

	/// <summary>Names of all sprites, sorted.</summary>
	public List<string> GetListOfSprites()
	{
		List<string> list = new List<string>();
		foreach (Sprite s in sprites)
		{
			if (s != null && !string.IsNullOrEmpty(s.name)) list.Add(s.name);
		}
		list.Sort(System.StringComparer.Ordinal);
		return list;
	}
}
