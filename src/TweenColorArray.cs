/*
 * A tweener that lerps between from and to by the tween factor and writes the result to every
 * UIWidget under this object, inactive ones included. The widget array is filled lazily by Find
 * and reused until Begin clears it.
 */
using UnityEngine;

/// <summary>
/// 子のウィジェットすべての色をまとめてトゥイーンします(TweenColorの複数版).
/// 対象はトゥイーン開始時に集め直します.
/// </summary>
public class TweenColorArray : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	UIWidget[] mWidgets;

	void Find()
	{
		if (null == mWidgets)
		{
			mWidgets = GetComponentsInChildren<UIWidget>(true);
		}
	}

	/// <summary>
	/// 色. 取得は先頭のウィジェットの色、設定はすべてのウィジェットへ.
	/// </summary>
	public Color color
	{
		get
		{
			Find();
			for (int i = 0; i < mWidgets.Length; ++i)
			{
				if (null != mWidgets[i])
				{
					return mWidgets[i].color;
				}
			}
			// This is reached when there are no widgets or every cached entry has been destroyed.
			return Color.black;
		}
		set
		{
			Find();
			for (int i = 0; i < mWidgets.Length; ++i)
			{
				if (null != mWidgets[i])
				{
					mWidgets[i].color = value;
				}
			}
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		color = Color.Lerp(from, to, factor);
	}

	/// <summary>
	/// fromの色からtoの色へ、durationの時間でトゥイーンを開始します.
	/// </summary>
	public static TweenColorArray Begin(GameObject go, float duration, Color from, Color to)
	{
		TweenColorArray comp = UITweener.Begin<TweenColorArray>(go, duration);
		// 途中で増えたウィジェットも対象にする
		comp.mWidgets = null;
		comp.from = from;
		comp.to = to;
		// Applies the from colour at once. A zero or negative duration then jumps to the end
		// colour and disables the component.
		comp.Sample(0f, false);
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
