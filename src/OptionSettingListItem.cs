/*
 * A list row with no visible widget and empty lifecycle hooks.
 */
using UnityEngine;

public class OptionSettingListItem : ListViewItem
{
	public override UIWidget VisibleWidget
	{
		get { return null; }
	}

	protected override void AwakeItem()
	{
	}

	protected override void DestroyItem()
	{
	}
}
