/*
 * Defines an integer and a float 2D coordinate struct, each with component-wise arithmetic and
 * comparison operators, plus a static helper that measures the straight-line distance between two
 * integer coordinates. The structs share no state, and each arithmetic operator builds a new
 * struct instead of changing an operand.
 */
using System;

namespace DRASANEX.ObnerixCommon
{
    //--------------------------------------------------
    //--------------------------------------------------
    //--------------------------------------------------
    public class ObnerixUtils
    {
		/// <summary>
		/// Integer X/Y pair with public mutable fields; as a struct it is copied on assignment, so
		/// changing a copy leaves the original as it was.
		/// </summary>
		public struct Coord2i
		{
			public int mX;
			public int mY;
			
			public Coord2i(int x=0, int y=0)
			{
				mX = x;
				mY = y;
			}
			
			public Coord2i(Coord2i coord)
			{
				mX = coord.mX;
				mY = coord.mY;
			}

			/// <summary>
			/// Length from the origin, truncated toward zero by the int cast: (3,4) gives 5, while
			/// (1,1) gives sqrt 2 = 1.41 and returns 1.
			/// </summary>
			public int GetSize()
			{
				return (int) System.Math.Sqrt( (float)(mX*mX + mY*mY));
			}
			
			public static bool operator == (Coord2i c1, Coord2i c2) { return (c1.mX == c2.mX && c1.mY == c2.mY); }
			public static bool operator != (Coord2i c1, Coord2i c2) { return (c1.mX != c2.mX || c1.mY != c2.mY); }
			/// <summary>
			/// True when either component is larger, so (5,0) &gt; (0,5) and (0,5) &gt; (5,0) both
			/// hold; &lt; works the same way with smaller, so these two do not form a total order.
			/// </summary>
			public static bool operator > (Coord2i c1, Coord2i c2) { return (c1.mY > c2.mY || c1.mX > c2.mX); }
			public static bool operator < (Coord2i c1, Coord2i c2) { return (c1.mY < c2.mY || c1.mX < c2.mX); }
			public static Coord2i operator + (Coord2i c1, Coord2i c2) { return new Coord2i( c1.mX + c2.mX, c1.mY + c2.mY); }
			public static Coord2i operator - (Coord2i c1, Coord2i c2) { return new Coord2i( c1.mX - c2.mX, c1.mY - c2.mY); }
			public static Coord2i operator * (Coord2i c1, Coord2i c2) { return new Coord2i( c1.mX * c2.mX, c1.mY * c2.mY); }
			/// <summary>
			/// Component-wise integer division truncates toward zero and throws
			/// DivideByZeroException if either component of c2 is 0.
			/// </summary>
			public static Coord2i operator / (Coord2i c1, Coord2i c2) { return new Coord2i( c1.mX / c2.mX, c1.mY / c2.mY); }
			public static Coord2i operator * (Coord2i c1, int rhs) { return new Coord2i( c1.mX * rhs, c1.mY * rhs); }
		}

		public struct Coord2f
		{
			public float mX;
			public float mY;
			
			public Coord2f(float x=0.0f, float y=0.0f)
			{
				mX = x;
				mY = y;
			}
			
			public Coord2f(Coord2f coord)
			{
				mX = coord.mX;
				mY = coord.mY;
			}
			
			public static bool operator == (Coord2f c1, Coord2f c2) { return (c1.mX == c2.mX && c1.mY == c2.mY); }
			public static bool operator != (Coord2f c1, Coord2f c2) { return (c1.mX != c2.mX || c1.mY != c2.mY); }
			/// <summary>
			/// Orders by Y first and uses X only to break ties, so (9,1) &lt; (1,2) because 1 &lt;
			/// 2 in Y.
			/// </summary>
			public static bool operator > (Coord2f c1, Coord2f c2) { return (c1.mY > c2.mY || (c1.mY == c2.mY && c1.mX > c2.mX)); }
			public static bool operator < (Coord2f c1, Coord2f c2) { return (c1.mY < c2.mY || (c1.mY == c2.mY && c1.mX < c2.mX)); }
			public static Coord2f operator + (Coord2f c1, Coord2f c2) { return new Coord2f( c1.mX + c2.mX, c1.mY + c2.mY); }
			public static Coord2f operator - (Coord2f c1, Coord2f c2) { return new Coord2f( c1.mX - c2.mX, c1.mY - c2.mY); }
			public static Coord2f operator * (Coord2f c1, Coord2f c2) { return new Coord2f( c1.mX * c2.mX, c1.mY * c2.mY); }
			/// <summary>
			/// Float division by a zero component gives infinity or NaN rather than an exception.
			/// </summary>
			public static Coord2f operator / (Coord2f c1, Coord2f c2) { return new Coord2f( c1.mX / c2.mX, c1.mY / c2.mY); }
			public static Coord2f operator * (Coord2f c1, float rhs) { return new Coord2f( c1.mX * rhs, c1.mY * rhs); }
		}
		

		/// <summary>
		/// Euclidean distance: A (1,2) to B (4,6) gives deltas 3 and 4 and returns 5. The squares
		/// are computed in int before they are widened to double.
		/// </summary>
		static public float GetDistanceBetween(Coord2i A, Coord2i B)
		{
			int deltaX = B.mX - A.mX;
			int deltaY = B.mY - A.mY;
			
			return (float) System.Math.Sqrt((double)(deltaX * deltaX) + (double)(deltaY * deltaY));
		}

    }
}
