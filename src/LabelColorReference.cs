/*
 * Recolors a set of labels to follow the sprite shown by spriteReference, also in edit mode. When
 * the sprite name changes, the first listData entry with that name supplies the text color and the
 * effect color for every label.
 */
using UnityEngine;
using System;

[AddComponentMenu("ObneRix/UI/LabelColorReference")]
[ExecuteInEditMode]
public class LabelColorReference : MonoBehaviour
{
	[Serializable]
	public class ColorData
	{
		public string spriteName;
		public Color color;
		public Color outLineColor;
		
		public ColorData()
		{
			spriteName		= string.Empty;
			color			= new Color( 1.0f, 1.0f, 1.0f, 1.0f );
			outLineColor	= new Color( 0.0f, 0.0f, 0.0f, 1.0f );
		}
	}
	
	public UISprite			spriteReference;
	public UILabel[]		labelReflect;
	
	public	ColorData[]		listData;
	
	private string			oldSpriteName;
	
	// Use this for initialization
	void Awake ()
	{
		
	}
	
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		if( null != spriteReference &&
			null != labelReflect &&
			null != listData &&
			spriteReference.spriteName != oldSpriteName )
		{
			// Stored before the lookup, so a name with no matching entry leaves the labels
			// unchanged and is not retried until the name changes again.
			oldSpriteName = spriteReference.spriteName;
			
			ColorData colorData = Array.Find( listData, (ColorData obj)=>
			{
				return obj.spriteName == spriteReference.spriteName;
			} );
			
			if( null != colorData )
			{
				Array.ForEach( labelReflect, (UILabel obj)=>
				{
					obj.color = colorData.color;
					// 影色忘れやすいので
					obj.effectColor = colorData.outLineColor;
				} );
				
			}
		}
	}
}
