/*
 * Rectangular hit area: callers set left, top, width and height, then IsInside tests a point
 * against those stored bounds.
 */
using UnityEngine;

namespace DRASANEX.GameFoundation
{
	public class ZoneRect : Zone
	{
		private int mTop;
		private int mLeft;
		private int mWidth;
		private int mHeight;

		public ZoneRect():base()
		{
			mTop	= 0;
			mLeft	= 0;
			mWidth	= 0;
			mHeight	= 0;
		}

		public override bool IsInside(int x, int y)
		{
			// Both edges are inclusive, so left 10 with width 5 accepts x from 10 through 15, six
			// columns; a zero-size rect still matches its corner point.
			return (x >= mLeft && x <= mLeft + mWidth && y >= mTop && y <= mTop + mHeight);
		}

		public void SetTop(int top)
		{
			mTop = top;
		}

		public int GetTop()
		{
			return mTop;
		}

		public void SetLeft(int left)
		{
			mLeft = left;
		}

		public int GetLeft()
		{
			return mLeft;
		}

		public void SetWidth(int width)
		{
			mWidth = width;
		}

		public int GetWidth()
		{
			return mWidth;
		}

		public void SetHeight(int height)
		{
			mHeight = height;
		}

		public int GetHeight()
		{
			return mHeight;
		}
	}
}
