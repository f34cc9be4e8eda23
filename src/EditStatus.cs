using System;

using UnityEngine;

/// <summary>
/// 強さ画面.
/// </summary>
public class EditStatus : PrefabWindowBase
{
	// ===========================================================
	// Public properties

	/// <summary>
	/// 強さの合計
	/// </summary>
	public UInt32 TotalHP { 
		// Write-only; it only updates the "totalhp" label and keeps no value.
		set
		{
			UILabel uiLabel = this.getWidget<UILabel>("totalhp");
			if(null != uiLabel)
				uiLabel.text = value.ToString();
		}
	}

	// ===========================================================
	// Public methods

	/// <summary>
	/// コストをセットする
	/// </summary>
	/// <param name="cost">現在のコスト</param>
	/// <param name="maxCost">最大コスト</param>
	public void SetCost(int cost, int maxCost)
	{
		var uiLabel = this.getWidget<UILabel>("cost");
		if(null != uiLabel)
		{
			uiLabel.text = string.Format("{0}/{1}", cost, maxCost);
            // Turns red when the team cost goes over the limit; equal to the limit stays white.
            uiLabel.color = cost <= maxCost ? Color.white : Color.red;
		}
	}
	
	/// <summary>
	/// コストをセットする
	/// </summary>
	/// <param name="cost">現在のコスト</param>
	public void SetCost(int cost)
	{
		// This overload shows no maximum and always resets the colour to white, clearing any
		// earlier over-cost red.
		var uiLabel = this.getWidget<UILabel>("cost");
		if(null != uiLabel)
		{
			uiLabel.text = cost.ToString();
            uiLabel.color = Color.white;
		}
	}
	
	/// <summary>
	/// トータルパワーをセットする
	/// </summary>
	/// <param name="totalPower">変更したいパワー値</param>
	public void SetTotalPower( int totalPower )
	{
		var uiLabel = this.getWidget<UILabel>("totalpower");
		TeamTotalPower.SetLabelTotalPower( uiLabel, totalPower );
	}
}
