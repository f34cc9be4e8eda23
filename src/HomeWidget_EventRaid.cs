/*
 * Home button that opens the event top screen. InitEventRaidInfo shows it only when the event is
 * inside its battle period, has a valid type, and is a boss, point or PvP event; in every other
 * case, including a null event, it hides it. The badge is hidden when created and is not shown
 * anywhere in this file.
 */
using UnityEngine;
using ObneRix;
using ObneRix.Event;

/// <summary>
/// 対戦イベントフォーム画面
/// </summary>
public class HomeWidget_EventRaid : HomeWidget_ButtonBase
{
	private const string PREFAB_NAME_BUTTON = "WidgetEventRaid";

	protected override string PrefabName { get { return PREFAB_NAME_BUTTON; } }

	private Badge badge;

	public HomeWidget_EventRaid() { }

	/// <summary>
	/// ボタンの処理
	/// イベントTOPに遷移する
	/// </summary>
	/// <param name="instance"></param>
	/// <param name="param"></param>
	/// <returns></returns>
	protected override bool buttonClickCallback(UIMessage instance, object param)
	{
		// Quest mode is opened with a parameter that asks for the event top; the transition's
		// result is returned.
		var nextId = ModeQuest.MenuId.Quest_e;
		var evtParam = new EventTransitionParam();
		evtParam.menuId = EventTransitionParam.MenuId.BackToEventTop_e;
		var nextParamObj = (object)evtParam;
		return transitionModeQuest(nextId, nextParamObj);
	}

	/// <summary>
	///ボタンオブジェクト生成時の処理
	///バッジを作成し、生成したボタンオブジェクトに入れる
	/// </summary>
	/// <param name="button"></param>
	protected override void initButtonCallback(GameObject button)
	{
		this.badge = this.getBadge(button, "Badge");
		if (null == this.badge)
		{
			return;
		}
		// The badge exists but stays hidden.
		this.badge.enabled = false;
	}

	protected override void setMultiAspect()
	{
		screenSetting.setMultiAspectTop(gameObject);
	}

	#region public
	/// <summary>
	/// イベント情報からボタンの表示判定を行う
	/// 開催中のボスイベント・ポイントイベント・対戦イベントのとき表示する
	/// </summary>
	/// <param name="ei">イベント情報</param>
	/// <param name="pos">表示座標</param>
	/// <returns>
	/// true    ボタンを表示
	/// false   ボタンを非表示
	/// </returns>
	public bool InitEventRaidInfo(EventInfo ei, Vector3 pos)
	{
		var show = false;
		if (null == ei)
		{
			this.ShowWidget(show);
			return show;
		}

		// Both the period and a valid type must hold before the type is checked.
		if (!ei.checkConditionEventBattlePeriod() || !ei.isEventType_Valid())
		{
			// イベント対象外
			this.ShowWidget(show);
			return show;
		}

		if (ei.isEventType_Boss() ||
			ei.isEventType_Point() ||
			ei.isEventType_PvP())
		{
			// ボスイベント・ポイントイベント・対戦イベントを表示
			show = true;
			this.ShowWidget(show);
			// The position is set only on the path that shows the button.
			this.SetPosition(pos);
			return show;
		}

		// その他のイベントは非表示
		this.ShowWidget(show);
		return show;
	}
	#endregion
}
