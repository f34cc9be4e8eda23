/*
 * Groups a UIFont with a size vector and an offset vector.
 */
using UnityEngine;

namespace Resource.Font
{
	public class Info
	{
		public UIFont font;
		public Vector3 size;
		public Vector2 offset;
	}


}
