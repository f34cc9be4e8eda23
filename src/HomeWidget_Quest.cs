/*
 * Quest button with rotating info text anchored to the bottom of the screen. InitQuestInfo keeps
 * only "quest" entries sorted by viewOrder and shows the first one in its period. It then shows
 * the badge when a new, playable special quest exists and requests the banners. UpdateWidget
 * advances to the next entry once the current one's viewSeconds have passed.
 */
using UnityEngine;
using ObneRix;
using ObneRix.DataStream.ServerData.Home;

/// <summary>
/// クエストフォーム画面
/// </summary>
public class HomeWidget_Quest : HomeWidget_ButtonWithBannerBase
{
	private const int SUB_TEXT_LIMIT_WIDTH = 220;
	private const string PREFAB_NAME_BUTTON = "WidgetQuest";
	protected override string PrefabName { get { return PREFAB_NAME_BUTTON; } }
	protected override int SubTextLimitWidth { get { return SUB_TEXT_LIMIT_WIDTH; } }
	private const string BUTTON_TYPE = "quest";

	private Badge badge;

	public HomeWidget_Quest() { }

	/// <summary>
	/// 初回時にサーバーから受け取ったボタン情報を元に初期化処理行う
	/// </summary>
	/// <param name="biArray">ボタン情報</param>
	public void InitQuestInfo(ButtonInfo[] biArray)
	{
		// Filtering must come before nextSubText; nowInfoIndex is not reset, so a repeat call
		// continues from the previous index.
		this.filterButtonInfo(biArray, BUTTON_TYPE, buttonInfoList);
		this.nextSubText();

		initQuestInfo();
	}

	/// <summary>
	/// ボタンの処理
	/// クエストに遷移する
	/// </summary>
	/// <param name="instance"></param>
	/// <param name="param"></param>
	/// <returns></returns>
	protected override bool buttonClickCallback(UIMessage instance, object param)
	{
		transitionModeQuest(ModeQuest.MenuId.Quest_e, null);
		return true;
	}

	/// <summary>
	/// ボタンオブジェクト生成時の処理
	/// バッジを作成し、生成したボタンオブジェクトに入れる
	/// </summary>
	/// <param name="button"></param>
	protected override void initButtonCallback(GameObject button)
	{
		// The base finds the banner texture and labels before the badge is added.
		base.initButtonCallback(button);

		this.badge = this.getBadge(button, "Badge");
		if (null != this.badge)
		{
			this.badge.enabled = false;
		}
	}

	protected override void setMultiAspect()
	{
		screenSetting.setMultiAspectBottom(gameObject);
	}

	/// <summary>
	/// 表示秒数を過ぎたら次のテキストに切り替える
	/// </summary>
	public override void UpdateWidget()
	{
		// Nothing rotates when no entry is in its period.
		if (0 > this.nowInfoIndex || this.buttonInfoList.Count <= this.nowInfoIndex)
		{
			return;
		}

		var bi = this.buttonInfoList[this.nowInfoIndex];
		this.nowInfoSec += Time.deltaTime;
		// Elapsed time is truncated to whole seconds: with viewSeconds 3, 2.9 s gives 2 and the
		// entry stays, while 3.0 s switches it. A viewSeconds of 0 or less switches on every
		// update.
		if ((int)this.nowInfoSec < bi.viewSeconds)
		{
			return;
		}

		this.nextSubText();
	}

	#region private
	/// <summary>
	/// お知らせボタンの初期化
	/// 特別クエストの判定
	/// バナーリスト作成
	/// </summary>
	private void initQuestInfo()
	{
		if (null != badge)
		{
			badge.enabled = this.checkSpecialQuest();
		}

		AddGetBannerList();
	}

	/// <summary>
	/// 自分が遊べる特別クエストが存在するかチェック
	/// </summary>
	/// <returns></returns>
	private bool checkSpecialQuest()
	{
		// Returns true at the first special quest that is both playable and not yet tried.
		var qiArray = QuestData.getQuestList((int)QuestCategory.Special_e);
		if (null == qiArray)
		{
			return false;
		}

		foreach (var qi in qiArray)
		{
			// 挑戦可能なものを抽出
			if (!UserQuestData.IsQuestEnable(qi.questId))
			{
				continue;
			}
			// 新規挑戦していないものを抽出
			if (!UserQuestData.IsNewQuest(qi.questId))
			{
				continue;
			}
			return true;
		}

		return false;
	}
	#endregion
}
