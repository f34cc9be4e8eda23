using UnityEngine;


public class DebugSound : DebugBase
{
    public DebugSound() 
	{
	}
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}

	private void OnGUI()
	{
		// --------------------------------------------
		// ボタン配置開始
		int x = 50;
		// Each button sits 20 pixels below the previous one, matching its 20-pixel height.
		int y = 100;

		if( GUI.Button(new Rect(x, y, 100, 20), "State Play") ) 
		{
			// The state is passed as a plain string, so it must match the text SoundManager
			// expects.
			SoundManager.ChangePlayerState( "Play" );
		}
		y += 20;
		
		if( GUI.Button(new Rect(x, y, 100, 20), "State Stop") ) 
		{
			SoundManager.ChangePlayerState( "Stop" );
		}
		y += 20;
		
	}
}
