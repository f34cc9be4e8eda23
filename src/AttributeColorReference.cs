/*
 * Copies a color onto every sprite in spriteReflect, picked by matching spriteReference's
 * spriteName against the ColorData table. Start and Update poll that name every frame, in the
 * editor as well, and ChangeColor acts only when the name differs from the last one it saw.
 */
using UnityEngine;
using System;

//UISpriteのspriteNameを参照し、色の反映を行うスクリプト
[ExecuteInEditMode]
public class AttributeColorReference : MonoBehaviour {
	public UISprite 		  spriteReference;
	public UISprite[] 		  spriteReflect;
	public ColorData[]		  listData;
	
	private string oldSpriteName;

	void Awake()
	{
	}

	void Start()
	{
		if(spriteReference != null)
		{
			ChangeColor(spriteReference.spriteName);
		}
	}

	void Update()
	{
		if(spriteReference != null)
		{
			ChangeColor(spriteReference.spriteName);
		}
	}

	//色情報データ
	[System.Serializable] 
	public class ColorData
	{
		public ColorData()
		{
			spriteName = string.Empty;
			color      = Color.white;
		}

		public string spriteName;
		public Color  color;
	};

	//色変更実行
	public void ChangeColor(string spriteName)
	{
		if(spriteReflect != null && listData != null && spriteName != oldSpriteName)
		{
			// The name is cached before the lookup, so a name with no table entry is not searched
			// again until the name changes.
			oldSpriteName = spriteName;
			
			ColorData colorData = Array.Find<ColorData>(listData, obj => obj.spriteName == spriteName);
			if(colorData != null)
			{
				Array.ForEach(spriteReflect, obj => obj.color = colorData.color );
			}
		}
	}
}
