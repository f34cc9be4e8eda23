/*
 * Holds the clear user record that one list entry carries until a row is bound to it.
 */
using UnityEngine;

public class ClearUserListItemInfo : ListItemInfo
{

	ClearUserData.Info qInfo;

	public ClearUserData.Info ClearUserInfo
	{
		get{return qInfo;}
		set{qInfo = value;}
	}
}
