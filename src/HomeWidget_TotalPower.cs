/*
 * Shows the team's total power on the home screen. initialize loads the widget prefab, finds the
 * caption and number labels, sets the localized caption, stores its width and hides the widget.
 * Each UpdateWidget call goes through UpdateTotalPower, which keeps the widget hidden while either
 * label is missing. Otherwise it rewrites the number and re-centres both labels only when the
 * total differs from the last reading, then shows the widget.
 */
using UnityEngine;

/// <summary>
/// ホームでのWidgetTotalPowerクラス.
/// </summary>
public class HomeWidget_TotalPower : HomeWidget
{
	// ----------------------------------------
	// 定数

	// ローカライズキー.
	private const string LOCALIZE_KEY = "TotalPower";

	// プレハブ名.
	private const string PREFAB_NAME = "WidgetTotalPower";

	// ================================================================================
	// 変数

	// 前回の戦力値.
	private int prevTotalPower = 0;
	
	// UILABEL.
	private UILabel labelTotalPowerStr;
	/// <summary>
	/// Starts at 0, so a first reading of 0 leaves the number label and label positions as the
	/// prefab set them.
	/// </summary>
	private UILabel labelTotalPowerNum;
	/// <summary>
	/// Measured once in initialize and reused by every centering pass; stays 0 if the caption label
	/// was not found.
	/// </summary>
	private float totalPowerStrWidth = 0f;
	
	// ================================================================================
	// 実装

	/// <summary>
	/// ウィジェット更新.
	/// </summary>
	public override void UpdateWidget()
	{
		UpdateTotalPower();
	}
	

	/// <summary>
	/// トータルパワー更新.
	/// </summary>
	public void UpdateTotalPower()
	{
		// Both labels stay null when the prefab failed to load, so the widget never becomes
		// visible in that case.
		if( null == labelTotalPowerStr || null == labelTotalPowerNum )
		{
			// Checking activeSelf first means ShowWidget(false) runs only while the object is
			// still active.
			if( gameObject.activeSelf )
			{
				// 未初期化なら非表示
				ShowWidget(false);
			}
			return;
		}
		int totalPow = TeamTotalPower.GetCurrentTotalPower();
		if( totalPow != this.prevTotalPower )
		{
			// 変更がある場合だけ表示更新.
			TeamTotalPower.SetLabelTotalPower(labelTotalPowerNum, totalPow);
			centeringLabel();
		}
		// Stored on every call, so the next update compares against this reading.
		this.prevTotalPower = totalPow;
		
		if( false == gameObject.activeSelf )
		{
			// まだ非表示なら表示
			ShowWidget(true);
		}
	}
	

	/// <summary>
	/// 初期化.
	/// </summary>
	protected override void initialize()
	{
		// 配置.
		GameObject baseObj = loadHomeUI(PREFAB_NAME, null);
		// Returning here leaves both labels null, which UpdateTotalPower treats as uninitialized.
		if( null == baseObj )
		{
			return;
		}
		
		Transform trans = baseObj.transform;
		this.labelTotalPowerStr = getLabelWidget(trans, "string_total");
		this.labelTotalPowerNum = getLabelWidget(trans, "totalpower");
		
		if( null != this.labelTotalPowerStr )
		{
			Localization loc = Localization.instance;
			// Without a Localization instance the caption is empty, and its measured width then
			// feeds into centering.
			this.labelTotalPowerStr.text = (null != loc) ? loc.Get(LOCALIZE_KEY) : string.Empty;
			totalPowerStrWidth = ObneRix.Utility.GetTextWidth(this.labelTotalPowerStr);
		}
		
		// 起動時は非表示.
		ShowWidget(false);
	}
	
	/// <summary>
	/// マルチアス比対応.
	/// </summary>
	protected override void setMultiAspect()
	{
		screenSetting.setMultiAspectBottom(gameObject);
	}

	/// <summary>
	/// UILabelウィジェット取得.
	/// </summary>
	/// <returns>The label widget.</returns>
	/// <param name="root">Root.</param>
	/// <param name="path">Path.</param>
	private UILabel getLabelWidget(Transform root, string path)
	{
		// A null root or a missing child yields null rather than throwing, and callers null-check
		// the result.
		Transform trans = (null != root) ? root.Find(path) : null;
		UILabel label = (null != trans) ? trans.GetComponent<UILabel>() : null;
		return label;
	}
	
	/// <summary>
	/// 文字のセンタリング.
	/// </summary>
	private void centeringLabel()
	{
		float numWidth = ObneRix.Utility.GetTextWidth(this.labelTotalPowerNum);
		// Example: caption width 100 and number width 60 give centerX 80 and shiftX 20, so both
		// labels are placed at x = 20.
		float centerX = (totalPowerStrWidth + numWidth) * 0.5f;
		float shiftX = centerX - numWidth;
		
		setLabelPosX(this.labelTotalPowerStr, shiftX);
		setLabelPosX(this.labelTotalPowerNum, shiftX);
	}
	

	/// <summary>
	/// Xポジション設定.
	/// </summary>
	/// <param name="label">Label.</param>
	/// <param name="x">X.</param>
	private void setLabelPosX(UILabel label, float x)
	{
		if( null != label )
		{
			Vector3 lp = label.cachedTransform.localPosition;
			lp.x = x;
			label.cachedTransform.localPosition = lp;
		}
	}
}
