/*
 * Runs once at startup: initialises the platform plugin, creates the "Instance" object, attaches a
 * SceneController and MasterDataBreaker to the Configure object, loads firstScene, then destroys
 * itself.
 */
using UnityEngine;

public class Bootstrap : MonoBehaviour
{
	public string firstScene;

	public Instance instance;

	private void Awake()
	{
		PluginInterface.Awake();
		PluginInterface.SetImmersiveSticky();
		GameObject gameObject = new GameObject("Instance");
		gameObject.AddComponent<Instance>();
		SceneController sceneController = AccessInstance<Configure>.accessGO().AddComponent<SceneController>();
		AccessInstance<Configure>.accessGO().AddComponent<MasterDataBreaker>();
		sceneController.LoadScene(firstScene);
		Object.Destroy(base.gameObject);
	}
}
