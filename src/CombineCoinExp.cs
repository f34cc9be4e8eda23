/*
 * Writes coin and experience values as text into the labelCoin and labelExp labels, and can tint
 * the coin label.
 */
using UnityEngine;

public class CombineCoinExp : PrefabWindowBase
{
	public int Coin
	{
		set { getWidget<UILabel>( "labelCoin" ).text = value.ToString(); }
	}
	
	public int Exp
	{
		set { getWidget<UILabel>( "labelExp" ).text = value.ToString(); }
	}

	public Color CoinColor
	{
		set { getWidget<UILabel>( "labelCoin" ).color = value; }
	}
}
