using System;
using UnityEngine;

/// <summary>
/// Shows the time left until a limit date on the UILabel of its object, as HH:MM:SS, and the
/// given text once the time is over. The format gets the time string as {0} and the hours,
/// minutes and seconds as {1} to {3}; a format without {0} is not used.
/// </summary>
public class CountDownRaidTime : MonoBehaviour
{
	protected UILabel _label = null;
	private string _format = string.Empty;
	private string _overText = string.Empty;
	private System.DateTime _limitDate;
	private long _shownSeconds = -1;		// 表示中の残り秒数

	public void Init(string format, string overText, ObneRix.DateTime limitDate)
	{
		_label = GetComponent<UILabel>();
		_format = format ?? string.Empty;
		_overText = overText ?? string.Empty;
		// A missing limit date counts as already over.
		_limitDate = (null != limitDate) ? limitDate.Parse() : System.DateTime.MinValue;
		_shownSeconds = -1;
		enabled = true;
		refresh();
	}

	protected virtual void Update()
	{
		refresh();
	}

	/// <summary>
	/// Called with the time left each time the shown second changes (Zero once it is over).
	/// </summary>
	protected virtual void onChangeTime(TimeSpan remain)
	{
		if (null == _label)
		{
			return;
		}
		if (TimeSpan.Zero >= remain)
		{
			_label.text = _overText;
			return;
		}
		int hours = (int)remain.TotalHours;
		string time = string.Format("{0:00}:{1:00}:{2:00}", hours, remain.Minutes, remain.Seconds);
		_label.text = _format.Contains("{0}") ? string.Format(_format, time, hours, remain.Minutes, remain.Seconds) : time;
	}

	private void refresh()
	{
		TimeSpan remain = _limitDate - ObneRix.DateTime.AdjustUtcNow;
		if (TimeSpan.Zero > remain)
		{
			remain = TimeSpan.Zero;
		}
		long seconds = (long)Math.Ceiling(remain.TotalSeconds);
		if (seconds == _shownSeconds)
		{
			return;
		}
		_shownSeconds = seconds;
		onChangeTime(TimeSpan.FromSeconds(seconds));
		if (0 == seconds)
		{
			// 時間切れ表示のまま止める
			enabled = false;
		}
	}
}
