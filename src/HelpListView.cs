/*
 * On awake, loads the help tree container only when no instance exists yet, then names the list;
 * repositionItem lays items out with a fixed 120 cell height.
 */
using UnityEngine;

public class HelpListView : ListViewBase {

	const int cellHeight = 120;

	public void repositionItem(){
		repositionItem(cellHeight);
	}

	void loadHelpList(){
		if (BaseTreeContainer<HelpContainer>.GetInstance () == null){
			BaseTreeContainer<HelpContainer>.Initialize ();
			BaseTreeContainer<HelpContainer>.InitializeWithPackFile ();
		}
	}

	protected override void listHandleAwake ()
	{
		loadHelpList ();

		this.listView.name = "HelpListView";
	}
	
	protected override void listHandleUpdate ()
	{
	}
	
	protected override void listHandleDestroy ()
	{
	}


}
