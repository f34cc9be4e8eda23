/*
 * A list view whose only override, the destroy hook, does nothing.
 */
using UnityEngine;

public class OptionSettingListView : ListViewBase {

	protected override void listHandleDestroy ()
	{
	}
}
