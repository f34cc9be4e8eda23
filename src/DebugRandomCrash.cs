/*
 * Turns on SceneBase's random debug exceptions at start, then destroys its own GameObject on the
 * first Update.
 */
using System;

public class DebugRandomCrash : DebugBase
{
	private void Start()
	{
		SceneBase.setRandomDebugRaiseException(true);
	}

	private void Update()
	{
		UnityEngine.Object.Destroy(gameObject);
	}
}
