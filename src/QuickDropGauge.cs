/*
 * Fills a left and a right gauge sprite from one 0–1 value, and shows their glow sprites only when
 * the gauge is full. InitializeObject must run first: it fills both sprite arrays by child name
 * and hides the glows, and SetQuickDropCount then writes to those arrays.
 */
using UnityEngine;

/// <summary>
/// レアドロップ時のスキン付き
/// </summary>
public class QuickDropGauge : InitializedObjectBase
{
	/// <summary>
	/// 変数の数で描画が変わるためconstとしている
	/// </summary>
	private const int OBJ_MAX = 2;

	/// <summary>
	/// ゲージ（左）
	/// </summary>
	private const int LEFT = 0;

	/// <summary>
	/// ゲージ（右）
	/// </summary>
	private const int RIGHT = 1;

	/// <summary>
	/// ゲージ数上限
	/// </summary>
	private const float MAX_COUNT = 1.0f;

	/// <summary>
	/// ゲージ
	/// </summary>
	private UIFilledSprite[] gaugeSprite = new UIFilledSprite[OBJ_MAX];

	/// <summary>
	/// グロー
	/// </summary>
	private UISprite[] glowSprite = new UISprite[OBJ_MAX];

	/// <summary>
	/// 初期化時に呼ばれる
	/// </summary>
	protected override void InitializeObject()
	{
		string[] gaugeObjName = new string[OBJ_MAX] { "gauge_left", "gauge_right" };
		string[] glowObjName = new string[OBJ_MAX] { "glow_left", "glow_right" };

		for (int i = 0; i < gaugeObjName.Length; i++)
		{
			gaugeSprite[i] = gameObject.transform.Find(gaugeObjName[i]).GetComponent<UIFilledSprite>();
		}

		for (int i = 0; i < glowObjName.Length; i++)
		{
			glowSprite[i] = gameObject.transform.Find(glowObjName[i]).GetComponent<UISprite>();
			// Glows start hidden, and only SetQuickDropCount turns them back on.
			VersionUtility.SetActive(glowSprite[i].gameObject, false);
		}
		return;
	}

	/// <summary>
	/// ゲージ更新
	/// </summary>
	/// <param name="count"></param>
	public void SetQuickDropCount( float count )
	{
		for (int i = 0; i < gaugeSprite.Length; i++)
		{
			gaugeSprite[i].fillAmount = Mathf.Clamp(count, 0f, MAX_COUNT);
		}

		bool flg = false;

		// This compares the unclamped value, so 1.0 lights the glows, while 1.3 fills the gauge
		// fully but leaves them off.
		if (count == MAX_COUNT)
		{
			flg = true;
		}

		for (int i = 0; i < glowSprite.Length; i++)
		{
			VersionUtility.SetActive(glowSprite[i].gameObject, flg);
		}
		return;
	}
}
