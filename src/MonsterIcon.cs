/*
 * Packs monster and avatar icons into one texture made at runtime, then wraps it in a new material
 * and UIAtlas on the same GameObject. Each Initialize overload builds its list of ids and makes
 * sure _texture exists. It then copies every icon through copyIcon and bitBlt into a four-column
 * grid of 96-pixel cells, and postProcess uploads the pixels and registers the sprites in grid
 * order. OnDestroy frees the texture and material this object creates.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// モンスターアイコンのセットアップからテクスチャの加工を担う
/// </summary>
public class MonsterIcon : MonoBehaviour
{
	//定数
	const TextureFormat _format = TextureFormat.RGB24;
	//大きく作って使用時に適切なサイズに調整する
	const int _iconMipLevel = 0;
	/// <summary>
	/// Every icon cell has this size in both source and destination. With the default 1024 texture,
	/// rows 0 to 9 fit, so indexes 0 to 39.
	/// </summary>
	const int _iconWidth = 96;
	const int _iconHeight = 96;
	const int _defaultTexSize = 1024;
	
	//フィールド
	UIAtlas _atlas;
	public Material _material;
	/// <summary>
	/// Public so a texture can be assigned beforehand. Initialize only creates one when this is
	/// null, and CreateTexture can be called first to choose another size.
	/// </summary>
	public Texture2D _texture;
	
	//プロパティ
	public UIAtlas Atlas{ get{ return _atlas; } }
	public Texture2D Texture{ get{ return _texture; } }
	public Material Material{ get{ return _material; } }
	
	//メソッド
	public Texture2D Initialize (UIAtlas[] atlas, uint helperMonsterId)
	{
		var deckIds			 = UserData.GetDeck(-1); //可能ならデッキから
		var deckMonsters	 = UserMonsterData.GetMonsters(deckIds);

		var sprites = new List<UIAtlas.Sprite>();
		
		if (_texture == null)
		{	//無ければ標準で大きさを用意する
			CreateTexture(_defaultTexSize, _defaultTexSize);
		}
		
		UIAtlas.Sprite spr;
		int i = 0;
		// Cell 0 always holds the icon for id 0, before the deck monsters. Null deck entries are
		// skipped without using a cell, and the helper takes the next cell.
		spr = copyIcon(atlas, 0, i++);
		sprites.Add(spr);
		
		foreach (var t in deckMonsters)
		{
			if (t == null)
				continue;
			spr = copyIcon(atlas, t.monsterId, i++);
			sprites.Add(spr);
		}

		spr = copyIcon(atlas, helperMonsterId, i++);
		sprites.Add(spr);
		
		postProcess(sprites);
		return _texture;
	}

	public Texture2D Initialize (UIAtlas[] atlas, uint[] monsterIds)
	{
		var sprites = new List<UIAtlas.Sprite>();
		
		UIAtlas.Sprite spr;
		int i = 0;

		if (_texture == null)
		{	//無ければ標準で大きさを用意する
			CreateTexture(_defaultTexSize, _defaultTexSize);
		}

		foreach (var t in monsterIds)
		{
			spr = copyIcon(atlas, t, i++);
			sprites.Add(spr);
		}

		postProcess(sprites);
		return _texture;
	}
	
	public Texture2D Initialize(UIAtlas[] monsAtlas, UIAtlas[] avatarAtlas, uint[] monsterIds, uint[] avatarIds)
	{
		var sprites = new List<UIAtlas.Sprite>();
		UIAtlas.Sprite spr = null;
		
		int i = 0;
		
		if (_texture == null)
		{	//無ければ標準で大きさを用意する
			CreateTexture(_defaultTexSize, _defaultTexSize);
		}
		
		foreach (uint t in monsterIds)
		{
			spr = copyIcon(monsAtlas, t, i++);
			sprites.Add(spr);
		}
		foreach (uint t in avatarIds)
		{
			spr = copyIcon(avatarAtlas, t, i++);
			// Renamed so an avatar does not share a sprite name with the monster of the same id;
			// for example, avatar 5 becomes A_0005 beside monster 0005.
			spr.name = "A_" + t.ToString("0000");
			sprites.Add(spr);
		}

		postProcess(sprites);
		return _texture;
	}

	public void CreateTexture(int width, int height)
	{
		_texture = new Texture2D(width, height, _format, false);
	}
	
	UIAtlas.Sprite copyIcon(UIAtlas[] atlas, uint id, int index)
	{
		var sprKey = id.ToString("0000");
		// Atlas pages hold 100 ids each. Id 123 gives key 0123 on atlas[1], and index 5 lands at
		// dx 96, dy 96.
		int atlasId = (int)id / 100; //100段階ページ
		var spr = atlas[atlasId].GetSprite(sprKey);
		var rct = spr.outer;
		
		int dx = (index % 4) * _iconWidth;
		int dy = (index / 4) * _iconHeight;
		
		var tex = atlas[atlasId].texture as Texture2D;
		rct = bitBlt(tex, (int)rct.x, (int)rct.y, _texture, dx, dy);
		
		return new UIAtlas.Sprite(){name = id.ToString("0000"), outer = rct};
	}
	
	Rect bitBlt(Texture2D src, int sx, int sy, Texture2D dst, int dx, int dy)
	{
		var rct = new Rect(dx, dy, _iconWidth, _iconHeight);
		int hSrc = src.height, hDst = dst.height;

		// Sprite rects count y from the top but GetPixels counts from the bottom, so y is flipped:
		// sy 96 on a 1024-high source reads from y 832.
		var pixels = src.GetPixels(sx, hSrc - (sy + _iconHeight), _iconWidth, _iconHeight, _iconMipLevel);
		dst.SetPixels(dx, hDst - (dy + _iconHeight), _iconWidth, _iconHeight, pixels, _iconMipLevel);
		
		return rct;
	}
	
	void postProcess(List<UIAtlas.Sprite> sprlist)
	{
		// The second argument keeps the texture readable after upload, so later GetPixels or
		// SetPixels on it still work.
		_texture.Apply(false, false);	//テクスチャ設定を確定させる
		_material = new Material(Shader.Find("Unlit/Transparent Colored"));		//テクスチャを設定する
		_material.SetTexture("_MainTex", _texture);
		
		_atlas = gameObject.AddComponent<UIAtlas>();
		_atlas.spriteMaterial = _material;
		_atlas.spriteList = sprlist;
	}
	
	//テクスチャは消しておかないと駄目そう（使ったMaterialも）
	void OnDestroy()
	{
		// Textures and materials created at runtime are not freed when the GameObject goes, so
		// both are destroyed explicitly.
		GameObject.Destroy(_material);
		GameObject.Destroy(_texture);
	}
}
