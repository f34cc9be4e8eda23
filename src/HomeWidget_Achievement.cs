/*
 * Drives the achievement button on the home screen: a reward badge, a count badge, and a
 * notification balloon, with a click opening the achievement screen. initButtonCallback looks up
 * the three badges and hides them; InitAchievementInfo then filters the button info, sets the sub
 * text and fills the badges, skipping any badge that was not found. UpdateWidget advances the
 * balloon timer each frame: a new-achievement balloon stays at full alpha for three seconds and
 * fades over half a second, then switches to the daily-unclaimed text or hides.
 */
using UnityEngine;

using ObneRix.DataStream.ServerData.Home;

public class HomeWidget_Achievement : HomeWidget_ButtonWithBannerBase
{
    const float     BALLOON_DISP_SECONDS = 3f;
    const float     BALLOON_FADE_SECONDS = 0.5f;
    const int       SUB_TEXT_LIMIT_WIDTH = 220;

	// 定数
	private const string PREFAB_NAME_BUTTON = "WidgetAchievement";
	private const string BUTTON_TYPE = "achievement";

	// バッジ
	private HomeWidget_ButtonBase.Badge badgeReward;
	private HomeWidget_ButtonBase.Badge badgeCount;
	private HomeWidget_ButtonBase.Badge badgeBalloon;
	/// <summary>
	/// Seconds left for the balloon; zero or less means it is not counting down, whether hidden or
	/// held indefinitely.
	/// </summary>
	private float dispBalloonSec;



	// 実績情報の初期化
	public void InitAchievementInfo(ButtonInfo[] biArray, int prevCount, int nowCount)
	{
		filterButtonInfo(biArray, BUTTON_TYPE, buttonInfoList);
		nextSubText();
		initAchievementInfo(prevCount, nowCount);
	}

	// 画面解像度等に対応する為の関数
	protected override void setMultiAspect()
	{
		HomeWidget.screenSetting.setMultiAspectBottom(gameObject);
	}

	// ほぼ毎フレーム呼ばれる Update 関数の替わり
	public override void UpdateWidget()
	{
		// Nothing updates, balloon included, while the current index is outside the filtered list.
		if (0 > nowInfoIndex || buttonInfoList.Count <= nowInfoIndex)
			return;

		var buttonInfo = buttonInfoList[nowInfoIndex];

		// 通知バルーン表示
		updateBalloon();

		// 時間判定
		nowInfoSec += Time.deltaTime;
		// Compares whole seconds, so with viewSeconds 5 the text advances once nowInfoSec reaches
		// 5.0.
		if ((int)nowInfoSec < buttonInfo.viewSeconds)
			return;

		// [ACD] 表示テキストの更新が必要なら行う
		nextSubText();
	}




	// [ACD] プレファブの名前を得る(継承クラスで実装)
	protected override string PrefabName { get { return PREFAB_NAME_BUTTON; } }

	// [ACD] 副情報の表示テキストの制限幅(継承クラスで実装)
	protected override int SubTextLimitWidth { get { return SUB_TEXT_LIMIT_WIDTH; } }



	// [ボタンコールバック] ボタンのコールバック関数
	protected override bool buttonClickCallback(UIMessage instance, object param)
	{
		// The achievement screen is opened with no parameter.
		return transitionAchievement(null);
	}

	// [ボタンコールバック] 初期化時に呼ばれるコールバック関数
	protected override void initButtonCallback(GameObject button)
	{
		// 基本的な初期化
		base.initButtonCallback(button);

		// 実績関連バッジ
		badgeReward = getBadge(button, "Badge_Left");
		badgeCount = getBadge(button, "Badge_Right");
		badgeBalloon = getBadge(button, "Badge_Balloon");

		if (badgeCount != null)
			badgeCount.enabled = false;
		if (badgeReward != null)
			badgeReward.enabled = false;
		if (badgeBalloon != null)
			badgeBalloon.enabled = false;
	}

	// [ボタンコールバック] 実績情報の更新
	private void initAchievementInfo(int prevCount, int nowCount)
	{
		// The count badge shows new missions plus the current count, e.g. 2 new and 3 current
		// gives 5, and hides at 0.
		int tmpCountNew = AchievementState.GetNewMissionCount();
		int tmpCountAll = tmpCountNew + nowCount;

		// 受取可能
		{
			if (badgeReward != null)
			{
				badgeReward.text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.AchievementMenuLib, "homeBadgeReward");
				badgeReward.enabled = (0 < nowCount);
			}
		}

		// 達成数
		{
			if (badgeCount != null)
			{
				badgeCount.text = tmpCountAll.ToString();
				badgeCount.enabled = (0 < tmpCountAll);
			}
		}

		if (badgeBalloon != null)
		{
			badgeBalloon.text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.AchievementMenuLib, "homeBadgeBalloon");

			// A change since prevCount shows the balloon for 3.5 seconds; otherwise unclaimed
			// daily rewards give a duration of 0, which updateBalloon never counts down, so that
			// balloon stays at full alpha.
			if (prevCount != nowCount)
			{
				// 新規バルーン
				setBalloonText("homeBadgeBalloon", BALLOON_DISP_SECONDS + BALLOON_FADE_SECONDS);
			}
			else if (0 < AchievementData.RewardCountDaily)
			{
				// デイリー未受取
				setBalloonText("homeBadgeBalloonUnreceiveDaily", 0f);
			}
			else
			{
				dispBalloonSec = 0f;
				badgeBalloon.enabled = false;
			}
		}

		// バナー表示
		AddGetBannerList();
	}

	// [ボタンコールバック] 通知バルーンに表示する文言をセット
	private void setBalloonText(string textKey, float dispSec)
	{
		if (badgeBalloon != null)
		{
			badgeBalloon.text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.AchievementMenuLib, textKey);
			badgeBalloon.alpha = 1f;
			badgeBalloon.enabled = true;
			dispBalloonSec = dispSec;
		}
	}

	// [ボタンコールバック] 通知バルーン更新
	private void updateBalloon()
	{
		if (badgeBalloon == null || dispBalloonSec <= 0f)
			return;

		// Clamped at zero so the alpha below never goes negative.
		dispBalloonSec = Mathf.Max(dispBalloonSec - Time.deltaTime, 0f);

		// バルーン表示期間を過ぎたら終了
		if (dispBalloonSec > BALLOON_FADE_SECONDS)
			return;

		// バルーンをフェードアウトさせ消す
		float badgeAlpha = dispBalloonSec / BALLOON_FADE_SECONDS;
		badgeBalloon.alpha = badgeAlpha;

		if (badgeAlpha > 0)
			return;

		// Once faded out, the balloon either switches to the daily text, held with duration 0, or
		// hides.
		if (0 < AchievementData.RewardCountDaily)
		{
			// デイリー未受取の場合は、デイリーの文言をセットして表示を続ける
			setBalloonText("homeBadgeBalloonUnreceiveDaily", 0f);
		}
		else
		{
			badgeBalloon.enabled = false;
		}
	}
}
