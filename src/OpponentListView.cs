/*
 * Opponent list view that uses EventListViewBase without any overrides.
 */
using UnityEngine;

public class OpponentListView : EventListViewBase
{
#region // @Override Methods

#endregion // @Override Methods

}
