using UnityEngine;

/// <summary>
/// The player's tap on a screen that waits for one (the login bonus stamp sheet).
/// </summary>
public class PlayerObnerixInput : MonoBehaviour
{
	/// <summary>
	/// True in the frame a tap (touch or left click) is released, when cam draws the given
	/// layer.
	/// </summary>
	public bool UserInput(Camera cam, int layer)
	{
		if (cam == null || (cam.cullingMask & (1 << layer)) == 0)
		{
			return false;
		}

		for (int i = 0; i < Input.touchCount; i++)
		{
			TouchPhase phase = Input.GetTouch(i).phase;
			if (phase == TouchPhase.Ended)
			{
				return true;
			}
		}
		return Input.GetMouseButtonUp(0);
	}
}
