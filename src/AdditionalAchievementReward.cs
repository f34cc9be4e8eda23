using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Content of the mission detail dialog: the mission name, its condition and progress, its
/// rewards, and the buttons that AchievementTop adds. A click on a button is passed on with the
/// mission, after the dialog has been told to close.
/// </summary>
public class AdditionalAchievementReward : PrefabWindowBase
{
	public delegate void ButtonDelegate(GameObject button, AchievementInfo.Mission mission);

	private const string BUTTON_PREFAB = "Dialoges/DialogButton";
	private const string REWARD_LABEL_FORMAT = "reward{0}";		// 報酬ラベル名 reward0, reward1 ...
	private const float BUTTON_BOTTOM_OFFSET_Y = 80.0f;

	private AchievementInfo.Mission _mission = null;
	private int _status = 0;
	private List<GameObject> _buttons = new List<GameObject>();
	private UIMessageRoot _messRoot = null;

	private UILabel _titleLabel = null;
	private UILabel _conditionLabel = null;
	private UILabel _progressLabel = null;
	private UILabel _notReceivedLabel = null;

	public DialogBase AttachDialog { get; set; }
	public ButtonDelegate OnClick { get; set; }

	/// <summary>
	/// 表示するミッションと状態の設定
	/// </summary>
	public void SetMission(uint achievementId, int status)
	{
		_mission = AchievementInfo.GetMission(achievementId);
		_status = status;
		if (null == _mission)
		{
			return;
		}

		if (null != _titleLabel)
		{
			_titleLabel.text = AchievementInfo.CreateMissionNameWithDifficulty(_mission);
		}
		if (null != _conditionLabel)
		{
			_conditionLabel.text = AchievementInfo.CreateMissionDescription(_mission);
		}
		if (null != _progressLabel)
		{
			// Cleared or received missions show the full count, like the list does.
			int val = AchievementData.StatusIsClear(status) || AchievementData.StatusIsReceived(status)
				? _mission.clearCondition : AchievementData.GetValue(_mission.type, _mission.subType);
			val = Mathf.Clamp(val, 0, _mission.clearCondition);
			_progressLabel.text = string.Format("{0}/{1}", val, _mission.clearCondition);
		}
	}

	/// <summary>
	/// Writes one reward a label (reward0, reward1 ...); labels without a reward are hidden.
	/// notReceived shows the note that a requested reward was not granted.
	/// </summary>
	public void SetRewardData(ManagementPrize.PrizeData[] prizeData, bool notReceived = false)
	{
		int count = (null != prizeData) ? prizeData.Length : 0;
		for (int i = 0; ; i++)
		{
			UILabel label = getWidget<UILabel>(string.Format(REWARD_LABEL_FORMAT, i));
			if (null == label)
			{
				break;
			}
			string text = (i < count && null != prizeData[i]) ? makePrizeText(prizeData[i]) : string.Empty;
			label.text = text;
			label.enabled = !string.IsNullOrEmpty(text);
		}
		if (null != _notReceivedLabel)
		{
			_notReceivedLabel.enabled = notReceived;
		}
	}

	/// <summary>
	/// ボタン追加(配置はRepositionButtonで行う)
	/// </summary>
	public void AddButton(DialogBase.ButtonInfo info)
	{
		if (null == info)
		{
			return;
		}
		Object prefab = Singleton<GUIManager>.GetInstance().LoadUI(BUTTON_PREFAB);
		GameObject obj = (null != prefab) ? Instantiate(prefab) as GameObject : null;
		if (null == obj)
		{
			return;
		}
		obj.name = string.IsNullOrEmpty(info.name) ? string.Format("button{0:00}", _buttons.Count) : info.name;
		obj.transform.parent = transform;
		obj.transform.localScale = Vector3.one;
		obj.transform.localPosition = Vector3.zero;

		ImageButton button = obj.GetComponent<ImageButton>();
		if (null != button)
		{
			bool red = (DialogBase.ButtonType.Red == info.type || DialogBase.ButtonType.FullRed == info.type);
			button.disableSprite = red ? "button_red_normal" : "button_blue_normal";
			button.normalSprite = red ? "button_red_normal" : "button_blue_normal";
			button.pressedSprite = red ? "button_red_active" : "button_blue_active";
		}
		UILabel text = obj.GetComponentInChildren<UILabel>();
		if (null != text)
		{
			text.text = DialogBase.GetButtonText(info.textKey);
		}

		if (null == _messRoot)
		{
			_messRoot = gameObject.AddComponent<UIMessageRoot>();
			_messRoot.CallInitialize();
			_messRoot.IsEnabled = true;
		}
		UIMessage message = obj.AddComponent<UIMessage>();
		message.CallInitialize();
		message.SetEventHandler(UIMessage.Event.OnClick, onClickButton);
		_messRoot.AddMessage(message);

		_buttons.Add(obj);
	}

	/// <summary>
	/// Lays the buttons side by side at the bottom of a frame of the given width, each in an
	/// equal share of it.
	/// </summary>
	public void RepositionButton(float frameWidth)
	{
		int count = _buttons.Count;
		if (0 == count)
		{
			return;
		}
		float slot = frameWidth / count;
		Vector3 frameSize = (null != AttachDialog) ? AttachDialog.FrameSize : Vector3.zero;
		Vector3 pos = new Vector3((slot - frameWidth) * 0.5f, BUTTON_BOTTOM_OFFSET_Y - frameSize.y * 0.5f, -1.0f);
		foreach (GameObject obj in _buttons)
		{
			obj.transform.localPosition = pos;
			pos.x += slot;
		}
	}

	/// <summary>
	/// 指定名のボタンの位置(このオブジェクト基準)
	/// </summary>
	public bool GetButtonPosition(string buttonName, ref Vector3 pos)
	{
		GameObject obj = _buttons.Find(b => null != b && b.name == buttonName);
		if (null == obj)
		{
			return false;
		}
		pos = obj.transform.localPosition;
		return true;
	}

	protected override void awakeWindow()
	{
		_titleLabel = getWidget<UILabel>("title");
		_conditionLabel = getWidget<UILabel>("condition");
		_progressLabel = getWidget<UILabel>("progress");
		_notReceivedLabel = getWidget<UILabel>("not_received");
		if (null != _notReceivedLabel)
		{
			_notReceivedLabel.enabled = false;
		}
	}

	protected override void destroyWindow()
	{
		_buttons.Clear();
		OnClick = null;
	}

	private bool onClickButton(UIMessage instance, object obj)
	{
		if (null != AttachDialog)
		{
			AttachDialog.Close(true, 0.15f);
		}
		if (null != OnClick)
		{
			OnClick(instance.gameObject, _mission);
		}
		return true;
	}

	private static string makePrizeText(ManagementPrize.PrizeData prize)
	{
		switch (prize.type)
		{
		case ManagementPrize.PRIZE_TYPE_MONSTER:
			return string.Format("{0} Lv{1}", LocalizedData.GetText(100, prize.monsterId.ToString(), false), prize.level);
		case ManagementPrize.PRIZE_TYPE_TICKET:
			return GachaList.GetGachaTicketNameWithUnitCount(prize.ticketId, (int)prize.point);
		default:
			// Points and gold: the amount in the format of its type, e.g. "rewardFormat_3".
			string format = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.AchievementMenuLib, "rewardFormat_" + prize.type);
			return string.IsNullOrEmpty(format) ? string.Format("{0:#,0}", prize.point) : string.Format(format, prize.point);
		}
	}
}
