/*
 * Holds the data one achievement row displays: its mission status record and whether the row shows
 * the tutorial arrow.
 */
using UnityEngine;

public class AchievementListItemInfo : ListItemInfo
{
	private AchievementData.StatusData _statusData = null;
	private bool _isTutorial = false;

	public AchievementData.StatusData StatusData
	{
		get
		{
			return _statusData;
		}
		set
		{
			_statusData = value;
		}
	}

	public bool IsTutorial
	{
		get
		{
			return _isTutorial;
		}
		set
		{
			_isTutorial = value;
		}
	}
}
