/*
 * Home button for the gacha that is shown only when at least one draw is available, with that
 * count on its badge. For each gacha inside its session, InitGachaInfo adds discountUserCount when
 * the gacha is discounted and userStockCount when it is positive. For example, one discounted
 * gacha with 2 and another with stock 3 give 5 and a badge of "5", while 150 would show "99+". A
 * click opens summon mode.
 */
using UnityEngine;
using ObneRix;

/// <summary>
/// ガチャフォーム画面
/// </summary>
public class HomeWidget_Gacha : HomeWidget_ButtonBase
{
	private const string PREFAB_NAME_BUTTON = "WidgetGacha";
	protected override string PrefabName { get { return PREFAB_NAME_BUTTON; } }

	private Badge badge;

	public HomeWidget_Gacha() { }

	/// <summary>
	/// ガチャボタン情報の初期化処理
	/// ガチャ情報から表示判定処理 
	/// </summary>
	/// <param name="pos">表示座標</param>
	/// <returns>表示有無</returns>
	public bool InitGachaInfo(Vector3 pos)
	{
		var gachaList = GachaList.GetGachaList();
		var show = false;

		// No gacha data hides the button; the badge is left unchanged.
		if (null == gachaList || 0 >= gachaList.Length)
		{
			ShowWidget(show);
			return show;
		}

		var now = DateTime.AdjustUtcNow;
		var drawableCount = 0;
		foreach (var gi in gachaList)
		{
			// Gachas outside their session add nothing.
			if (!DateTime.IsInSession(now, gi.startDate, gi.endDate))
			{
				continue;
			}

			if (gi.isDiscount)
			{
				drawableCount += gi.discountUserCount;
			}
			if (0 < gi.userStockCount)
			{
				drawableCount += gi.userStockCount;
			}
		}

		show = (0 < drawableCount);
		ShowWidget(show);

		if (show)
		{
			SetPosition(pos);
		}
		if (null != this.badge)
		{
			// Set even when the button is hidden.
			this.badge.text = (drawableCount <= 99) ? drawableCount.ToString() : "99+";
		}

		return show;
	}

	/// <summary>
	/// ボタンの処理
	/// ガチャに遷移する
	/// </summary>
	/// <param name="instance"></param>
	/// <param name="param"></param>
	/// <returns></returns>
	protected override bool buttonClickCallback(UIMessage instance, object param)
	{
		// Returns true whatever the transition returns.
		transitionModeQuest(ModeQuest.MenuId.Summon_e, null);
		return true;
	}

	/// <summary>
	/// ボタンオブジェクト生成時の処理
	/// バッジを作成し、生成したボタンオブジェクトに入れる
	/// </summary>
	/// <param name="button"></param>
	protected override void initButtonCallback(GameObject button)
	{
		this.badge = this.getBadge(button, "Badge");
		if (null == this.badge)
		{
			return;
		}
		this.badge.enabled = true;
	}

	protected override void setMultiAspect()
	{
		screenSetting.setMultiAspectTop(gameObject);
	}
}
