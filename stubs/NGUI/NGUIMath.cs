// Stand-in for NGUI's NGUIMath: the bounds of widgets and the rect conversion the game and this replacement call.
using UnityEngine;

/// <summary>
/// Gives the bounds, in root's local space, of every widget under a transform (inactive ones
/// included) from each widget's four corners, and turns texture-coordinate rects into pixel rects
/// with y flipped.
/// </summary>
public static class NGUIMath
{
	/// <summary>Bounds of all widgets under child (child included), in root's local space.</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child)
	{
		UIWidget[] widgets = child.GetComponentsInChildren<UIWidget>(true);
		if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);

		Vector3 vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		for (int i = 0; i < widgets.Length; ++i)
		{
			UIWidget w = widgets[i];
			Vector2 size = w.relativeSize;
			Vector2 offset = w.pivotOffset;
			Transform toWorld = w.cachedTransform;
			float x = (offset.x + 0.5f) * size.x;
			float y = (offset.y - 0.5f) * size.y;
			size *= 0.5f;

			for (int c = 0; c < 4; ++c)
			{
				float cx = (c == 0 || c == 1) ? x - size.x : x + size.x;
				float cy = (c == 0 || c == 3) ? y - size.y : y + size.y;
				Vector3 v = root.InverseTransformPoint(toWorld.TransformPoint(new Vector3(cx, cy, 0f)));
				vMax = Vector3.Max(v, vMax);
				vMin = Vector3.Min(v, vMin);
			}
		}
		Bounds b = new Bounds(vMin, Vector3.zero);
		b.Encapsulate(vMax);
		return b;
	}

	/// <summary>Texture coordinates to pixels.</summary>
	public static Rect ConvertToPixels(Rect rect, int width, int height, bool round)
	{
		Rect final = rect;
		if (round)
		{
			final.xMin = Mathf.RoundToInt(rect.xMin * width);
			final.xMax = Mathf.RoundToInt(rect.xMax * width);
			final.yMin = Mathf.RoundToInt((1f - rect.yMax) * height);
			final.yMax = Mathf.RoundToInt((1f - rect.yMin) * height);
		}
		else
		{
			final.xMin = rect.xMin * width;
			final.xMax = rect.xMax * width;
			final.yMin = (1f - rect.yMax) * height;
			final.yMax = (1f - rect.yMin) * height;
		}
		return final;
	}
}
