/*
 * Base hit area holding a key code that starts as KeyCode.None; its own IsInside reports false
 * until a subclass overrides it.
 */
using UnityEngine;

namespace DRASANEX.GameFoundation
{
	public class Zone
	{
		protected KeyCode mKey;
		public Zone()
		{
			mKey = KeyCode.None;
		}

		public virtual bool IsInside(int x, int y)
		{
			return false;
		}

		public KeyCode GetKey()
		{
			return mKey;
		}

		public void SetKey(KeyCode key)
		{
			mKey = key;
		}
	}
}
