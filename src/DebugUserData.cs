/*
 * Draws the user's nickname and an experience line in 18-point text at the top-left whenever
 * UserData.info is set, and draws nothing otherwise.
 */
using UnityEngine;

public class DebugUserData : DebugBase
{
    public DebugUserData()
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
        UserData.Info userinfo = UserData.info;
        if (userinfo != null)
        {
            GUIStyle guiStyle = new GUIStyle();
            guiStyle.fontSize = 18;

            showRoundColor(new Rect(0, 0, 300, guiStyle.fontSize), userinfo.nickname, guiStyle);
            // The offset of 18 matches the font size, so this line sits directly below the
            // nickname.
            showRoundColor(new Rect(0, 18, 300, guiStyle.fontSize), "Exp: " + userinfo.exp + " / " + UserData.CalcNextLevelExp(userinfo.level), guiStyle);
        }
	}
}
