using System;
using ObneRix.Event;

/// <summary>
/// Raid boss countdown that also names, on a second label, the reward still to be had before
/// the limit (the discoverer's reward). The label is left alone when there is no reward, when it
/// has been granted, and once the time is over.
/// </summary>
public class CountDownRaidTimeWithReward : CountDownRaidTime
{
	private RewardInfo _rewardInfo = null;
	private UILabel _textLabel = null;

	public void Init(string format, string overText, ObneRix.DateTime limitDate, RewardInfo rewardInfo, UILabel textLabel)
	{
		_rewardInfo = rewardInfo;
		_textLabel = textLabel;
		Init(format, overText, limitDate);
	}

	protected override void onChangeTime(TimeSpan remain)
	{
		base.onChangeTime(remain);
		if (null == _textLabel || null == _rewardInfo || _rewardInfo.IsGranted || TimeSpan.Zero >= remain)
		{
			return;
		}
		string rewardName = _rewardInfo.GetRewardName();
		if (!string.IsNullOrEmpty(rewardName) && _textLabel.text != rewardName)
		{
			_textLabel.text = rewardName;
		}
	}
}
