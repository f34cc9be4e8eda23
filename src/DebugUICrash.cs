using UnityEngine;

public class DebugUICrash : DebugBase
{
    public DebugUICrash() 
	{
	}
	// Use this for initialization
	void Start () 
	{
        // Same as the scene crash switch, but for the UI exception type.
        SceneBase.setDebugRaiseExceptionType("UI");
	}
	
	// Update is called once per frame
	void Update () 
	{
    }
}
