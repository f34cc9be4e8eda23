/*
 * Caches the ImageButton component on init and exposes it through the Button property.
 */
using UnityEngine;



public class OptionButtonForWiFi : ComponentBase
{
	override protected void initComponent()
	{
		_imageButton = GetComponent<ImageButton>();
	}
	
	public ImageButton Button { get { return _imageButton; } }
	ImageButton _imageButton;
}
