/*
 * Holds one banner-window element; the constructor routes its data string into text, url or
 * monsterId according to the element type.
 */
using UnityEngine;

public class BannerWindowData
{
	public ElementType	type;
	public Texture2D	bunner;
	public uint			monsterId;
	public string		text	= string.Empty;
	public string		url		= string.Empty;

	public BannerWindowData(ElementType eType, string data, string param = "")
	{
		type = eType;
		switch (type)
		{
			case ElementType.text_e:
				text = data;
				break;
			case ElementType.banner_e:
				url = data;
				text = param;
				break;
			case ElementType.monsterIcon_e:
				text = data;
				// On a failed parse, TryParse leaves monsterId at 0 and the error is only logged.
				if (!uint.TryParse(data, out monsterId))
				{
					Debug.LogError("�����X�^�[�A�C�R�����͎��s : " + data);
				}
				break;
		}
	}

	public enum ElementType
	{
		none_e = 0,
		text_e,
		banner_e,
		monsterIcon_e,
	}
}
