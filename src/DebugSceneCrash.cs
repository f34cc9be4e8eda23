using UnityEngine;

public class DebugSceneCrash : DebugBase
{
	public DebugSceneCrash() 
	{
	}
	// Use this for initialization
	void Start () 
	{
        // Flags the scene to raise a test exception.
        SceneBase.setDebugRaiseExceptionType("Scene");
	}
	
	// Update is called once per frame
	void Update () 
	{
        // The flag is already set in Start, so the object removes itself on its first frame.
        Destroy( gameObject );
	}
}
