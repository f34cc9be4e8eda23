/*
 * Calls PluginInterface.ReleaseRemoteNotification once at Start, and again each time the yellow
 * on-screen button is pressed.
 */
using UnityEngine;

public class DebugReleaseRemoteNotification : DebugBase
{
	public DebugReleaseRemoteNotification() 
	{
	}
	// Use this for initialization
	private void Start()
	{
		releaseRemoteNotification();
	}

	// Update is called once per frame
	private void Update()
	{
	}

	private void releaseRemoteNotification()
	{
		PluginInterface.ReleaseRemoteNotification();
	}

	private void OnGUI()
	{
		// The button is placed 300 pixels from the right edge and 180 pixels from the bottom.
		float x = Screen.width - 300;
		float y = Screen.height - 180;
		GUI.color = Color.yellow;
		if (GUI.Button(new Rect(x, y, 200, 40), "ReleaseRemoteNotification"))
		{
			releaseRemoteNotification();
		}
	}
}
