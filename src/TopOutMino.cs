/*
 * Destroys its own object once its local y reaches killZoneLine or falls below it.
 */
using System;
using UnityEngine;
public class TopOutMino : MonoBehaviour
{
	public float killZoneLine = -570f;
	private void Update()
	{
		if (base.transform.localPosition.y > this.killZoneLine)
		{
			return;
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
