/*
 * List view for the system menu whose items are laid out 120 units apart. The view names itself on
 * awake, and destroyView removes its packet and then its server object.
 */
using UnityEngine;

public class SystemMenuListView : ListViewBase
{
	private const int cellHeight = 120;
	
	#region create
	public void repositionItem()
	{
		repositionItem(cellHeight);
	}
	
	/// <summary>
	/// Lists the view destroy.
	/// </summary>
	public void destroyView()
	{
		destroyPacket();
		
		// 自分自身のゲームオブジェクト消去
		GameObject.Destroy(Server);
	}
	
	private void loadSystemMenuList()
	{
	}
	#endregion
	
	#region ListView inherits
	protected override void listHandleAwake()
	{
		loadSystemMenuList();
		listView.name = "SystemMenuListView";
	}
	
	protected override void listHandleUpdate()
	{
	}
	
	protected override void listHandleDestroy()
	{
	}
#endregion

}
