/*
 * A system menu screen with an empty layout that eases its UI in on awake. On start it reads the
 * parent's StatusParam through getIO and sets its target to MenuTop_e, so the parent's next menu
 * change returns to the top menu. Its update and destroy hooks do nothing.
 */
using UnityEngine;

public class SystemMenuAchievement : ModeQuestMenu 
{
	public enum EAtlas
	{
		NewInfo_e = 0,
		Atlas_Max_e,
	}

	GameObject m_oUIOffset;
	GameObject m_oUILayout;


	#region メンバ関数
	#region AwakeScene
	protected override void AwakeScene()
	{
		this.createLayoutUI();
		easeInUI();
	}
	#endregion

	#region Start
	protected override void StartScene()
	{
		SystemMenu.StatusParam parent = this.getIO<SystemMenu.StatusParam>();

		parent.m_eChangeTo = SystemMenu.ESystemMenuMode.MenuTop_e;
	}
	#endregion

	#region Update
	protected override void UpdateScene()
	{
	}
	#endregion

	#region DestroyScene
	protected override void DestroyScene()
	{
	}
	#endregion
	
	#region createLayoutUI
	void createLayoutUI()
	{
	}
	#endregion
	#endregion
	


}
//-----------------------------------------------------------------------------
// end of file
//-----------------------------------------------------------------------------
