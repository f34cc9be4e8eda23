/*
 * Copies this object's world position into worldPos once per frame.
 */
using UnityEngine;

public class PositionComponent : MonoBehaviour
{
	public Vector3 worldPos;
	void Update ()
	{
		worldPos = transform.position;
	}
}
