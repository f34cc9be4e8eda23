// Stand-in for NGUI's TweenColor: tweens the colour of the object's widget (on it or below it), else of its renderer's material, from `from` to `to`.
using UnityEngine;

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	UIWidget mWidget;
	Material mMat;
	bool mLooked;

	void Find()
	{
		if (mLooked && (mWidget != null || mMat != null)) return;
		mLooked = true;
		mWidget = GetComponentInChildren<UIWidget>();
		if (mWidget == null)
		{
			Renderer ren = GetComponent<Renderer>();
			if (ren != null) mMat = ren.material;
		}
	}

	/// <summary>Colour of the widget or material.</summary>
	public Color color
	{
		get
		{
			Find();
			if (mWidget != null) return mWidget.color;
			if (mMat != null) return mMat.color;
			return Color.black;
		}
		set
		{
			Find();
			if (mWidget != null) mWidget.color = value;
			else if (mMat != null) mMat.color = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		color = Color.Lerp(from, to, factor);
	}
}
