/*
 * Shows a banner texture on the first UITexture under this object, which is bound in
 * InitializeObject. Setting Texture also scales the widget to the texture's pixel size, so a
 * 512x128 image gives a scale of (512, 128, 1); null clears the texture and leaves the scale
 * unchanged.
 */
using UnityEngine;

public class AdditionalGachaBanner : InitializedObjectBase
{
	//===============================================
	// メンバ変数
	//===============================================
	
	private	UITexture banner;
	
	//===============================================
	// アクセサ
	//===============================================
	
	public Texture2D Texture
	{
		set {
			if ( null != banner ) {
				banner.mainTexture = value;
				if ( value != null ) {
					banner.transform.localScale = new Vector3(value.width,value.height,1);
				}
			}
		}
	}
	
	//===============================================
	// InitializedObjectBaseオーバーライド
	//===============================================
	
	protected override void	InitializeObject()
	{
		banner = base.gameObject.GetComponentInChildren<UITexture>();
	}
}
