/*
 * A three-step state machine in Update sends a simulated tap press through UIMessageManager on one
 * frame and the matching release on the next, passing the listed button names to be ignored. The
 * GUI buttons only set the flags that this machine reads, so input is never sent from OnGUI
 * directly.
 */
using UnityEngine;

/// <summary>
/// メッセージを全デリゲートに同時発行するテスト
/// </summary>
public class DebugSameTimeInput : DebugBase
{
	public bool isFire = false;
	public bool isAutoFire = false;
	public int step = 0;


	private static readonly string[] ignoreButtonNames =
	{
		"button_home",
		"button_quest",
		"button_monster",
		"button_gacha",
		"button_shop",
		"button_friend",
		"button_system",
		"AvatarFrame",
	};

	private void Update()
	{
		// Step 2 clears isFire but leaves isAutoFire set, so auto mode keeps repeating press and
		// release every two frames.
		switch(step)
		{
		case 0:
			if(isFire || isAutoFire)
			{
				step = 1;
			}
			break;
		
		case 1:
			fire(true);
			step = 2;
			break;

		case 2:
			fire(false);
			isFire = false;
			step = 0;
			break;
		}
	}

	private void fire(bool isPress)
	{
		Singleton<UIMessageManager>.GetInstance().DebugBroadcastTap(isPress, ignoreButtonNames);
	}

	// Draw the UI
	private void OnGUI()
	{
		float x = Screen.width - 100;
		float y = 10;

		Rect r = new Rect(x, 0, 100, 200);
		GUI.BeginGroup(r, "DebugInput");
		{
			r.Set(0, y, 96, 32);
			if(GUI.Button(r, isAutoFire ? "End" : "Start"))
			{
				isAutoFire = !isAutoFire;
			}

			r.y += 40;
			if(GUI.RepeatButton(r, "Repeat"))
			{
				isFire = true;
			}

			r.y += 40;
			if(GUI.Button(r, "OneShot"))
			{
				isFire = true;
			}

			r.y += 40;
		}
		GUI.EndGroup();
	}
}
