using UnityEngine;

/// <summary>
/// メールリスト項目属性.
/// </summary>
[ExecuteInEditMode]
public class MailListItemProperty : MonoBehaviour
{
	/// <summary>
	/// 既読フラグ.
	/// </summary>
	public bool isReaded = false;
	/// <summary>
	/// 背景画像.
	/// </summary>
	public UISprite spriteBackground = null;
	/// <summary>
	/// 既読に使用.
	/// </summary>
	public Color readedColor;
	/// <summary>
	/// 未読に使用.
	/// </summary>
	public Color unreadColor;
	/// <summary>
	/// 切り替え表示画像.
	/// </summary>
	public UISprite spriteButtonIcon = null;
	/// <summary>
	/// 既読表示時に使用する画像スプライト名.
	/// </summary>
	public string readedSpriteName = null;
	/// <summary>
	/// 未読表示時に使用する画像スプライト名.
	/// </summary>
	public string unreadSpriteName = null;

	/// <summary>
	/// 既読.
	/// </summary>
	public bool IsReaded{
		get{ return isReaded; }
		set{
			isReaded = value;
			// The background tint is always updated; the icon changes only when a sprite name is
			// given for that state.
			if( spriteBackground ){
				spriteBackground.color = (isReaded)?(readedColor) : (unreadColor);
			}
			if( spriteButtonIcon ){
				if( isReaded ){
					if( !string.IsNullOrEmpty( readedSpriteName )){
						spriteButtonIcon.spriteName = readedSpriteName;
					}
				}
				else if( !string.IsNullOrEmpty( unreadSpriteName )){
					spriteButtonIcon.spriteName = unreadSpriteName;
				}
				// Runs even when the sprite name was left unchanged, so the icon is resized to its
				// current sprite.
				spriteButtonIcon.MakePixelPerfect();
			}
		}
	}
}
