/*
 * Leaves the leader board mode at once. AwakeScene eases in a layout that createLayoutUI leaves
 * empty, and StartScene sets the system menu status to change back to its top menu.
 */
using UnityEngine;

public class SystemMenuLeaderBoard : ModeQuestMenu
{
	#region public enum
	// =================================================
	// public enum
	// =================================================
	public enum EAtlas
	{
		NewInfo_e,
		Atlas_Max_e
	}
	#endregion

	private GameObject m_oUIOffset;
	private GameObject m_oUILayout;

	// =================================================
	// implements
	// =================================================
	protected override void AwakeScene()
	{
		createLayoutUI();
		easeInUI();
	}

	protected override void StartScene()
	{
		// アセットは全て来ているので、ゲーム側から設定して一つ前のシーンに戻す
		SystemMenu.StatusParam	dmpp	=	this.getIO<SystemMenu.StatusParam>();
		// Only the target mode is set; the status's phase field is left as it is.
		dmpp.m_eChangeTo	=	(SystemMenu.ESystemMenuMode.MenuTop_e);
	}
	
	protected override void UpdateScene()
	{
	}
	
	protected override void DestroyScene()
	{
	}
	
	private void createLayoutUI()
	{
	}
}
