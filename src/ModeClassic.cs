/*
 * Classic mode scene that, on waking, switches to the "ModeObnerixClassic" scene and logs a
 * separator line; its other lifecycle hooks are empty.
 */
using UnityEngine;
using ObneRix;

/// <summary>
/// クラシックモード.
/// </summary>
public class ModeClassic : SceneBase
{
		protected override void AwakeScene ()
		{
				sceneChange ("ModeObnerixClassic", true, null);
				Debug.Log("**************************************");
		}

		protected override void StartScene ()
		{
		}
	
		protected override void UpdateScene ()
		{
		}

		protected override void DestroyScene ()
		{
		}
			
		protected override void EndSubSceneNotify (SceneBase endScene, EndResult result)
		{
		}
}
