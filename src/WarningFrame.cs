/*
 * Styles a warning frame from a count. A count of n copies pattern[n-1]'s color, active flag and
 * alpha-tween settings onto the sprite and its TweenAlpha. A count of 0 or less, or one beyond the
 * list, hides the object. init must run first to fetch both components.
 */
using System.Collections.Generic;
using UnityEngine;

public class WarningFrame : MonoBehaviour
{

	public UISprite FrameSpr;

	/// <summary>
	/// Serializable, so the pattern entries can be edited in the Inspector.
	/// </summary>
	[System.Serializable]
	public class AdvancedTweenAlpha
	{
		public Color color;
		public float delay;
		public float duration;
		public bool steeperCurves;
		public float from;
		public float to;
		public bool inUse = true;
	}
	public List<AdvancedTweenAlpha> pattern = new List<AdvancedTweenAlpha>();

	int warnCount
	{
		set
		{
			warnCount = value;
		}
	}

	int currentCount;

	TweenAlpha tweenInterface;

	public void init()
	{
		FrameSpr = GetComponent<UISprite>();
		tweenInterface = GetComponent<TweenAlpha>();

		if (tweenInterface == null)
		{
			Debug.LogError("tween Interface is null");
		}
	}
	public void UpdateWarningFrame(int aCount)
	{
		int count = aCount;

		//カウント値が前回の表示数と同じであれば何もせず返す
		if (currentCount == count)
		{
			return;
		}

		//パターンデータのカウント
		if (pattern.Count < 1)
		{
			return;
		}

		// An empty pattern list returns before this line, so the count is not recorded.
		currentCount = count;

		//新しく受けた攻撃カウント数が0以下で現在画像表示中であれば消す
		if (0 < count)
		{
			// Counts start at 1, so count 2 selects pattern[1].
			count--;
			if (pattern.Count > count)
			{
				//パターンデータの内容を入れ直す
				if (pattern[count] == null)
				{
					Debug.LogWarning("warning");
				}
				FrameSpr.color = pattern[count].color;
				VersionUtility.SetActive(this.gameObject, pattern[count].inUse);

				if (pattern[count] == null)
				{
					Debug.LogError("pattern is null" + count);
				}

				if (tweenInterface == null)
				{
					Debug.LogError("Interface is null" + count);
				}
				tweenInterface.delay = pattern[count].delay;
				tweenInterface.duration = pattern[count].duration;
				tweenInterface.steeperCurves = pattern[count].steeperCurves;
				tweenInterface.from = pattern[count].from;
				tweenInterface.to = pattern[count].to;
			}
			else
			{
				VersionUtility.SetActive(this.gameObject, false);
			}
		}
		else
		{
			VersionUtility.SetActive(this.gameObject, false);
		}
	}
}
