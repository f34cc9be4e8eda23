/*
 * Renders one achievement as a scroll-list row: its title, a capped progress count, state badges
 * and one reward slot. The list view assigns an AchievementListItemInfo through ItemInfo, which
 * feeds its StatusData to the StatusData setter. That setter chooses badge states from the status,
 * writes the labels and calls setRewardInfo, which turns the mission's attachData into an icon or
 * a monster frame. A static alpha, advanced once per frame by ProceedAlpha, is copied into each
 * row's flash sprite in UpdateItem, so every flashing row pulses in step.
 */
using UnityEngine;

public class AchievementListItem : ListViewItem
{
	private static float flashAlpha = 0.0f;
	private static float alphaProgress = 0.0f;
	private const int REWARD_ITEM_MAX = 1;
	private const float FLASH_SPEED = 0.75f;
	private const float FLASH_ALPHA_MAX = 0.5f;
	private new static readonly Vector3 MONSTER_FRAME_SCALE = new Vector3(0.75f, 0.75f, 1.0f);

	private AchievementData.StatusData statusData;
	private UISprite baseSpr;
	private UISprite clearSpr;
	private UISprite newSpr;
	private UISprite maskSpr;
	private UISprite flashSpr;
	private UISprite tutorialArrow;
	private UILabel titleLabel;
	private UILabel progressLabel;
	private RewardNode[] reward;
	private MonsterFrame monsterFrame;

	/// <summary>
	/// Advances a phase at FLASH_SPEED cycles per second and maps it to
	/// abs(sin(2π·phase))·FLASH_ALPHA_MAX, which peaks twice per cycle, roughly every 0.67 s.
	/// Example: from phase 0, a deltaTime of 0.5 gives phase 0.375 and alpha abs(sin(0.75π))·0.5 ≈
	/// 0.35.
	/// </summary>
	public static void ProceedAlpha(float deltaTime)
	{
		alphaProgress += deltaTime * FLASH_SPEED;
		if(alphaProgress >= 1.0f)
		{
			-- alphaProgress;
		}
		
		flashAlpha = Mathf.Abs(Mathf.Sin(Mathf.PI * 2.0f * alphaProgress)) * FLASH_ALPHA_MAX;
	}

	protected override void AwakeItem()
	{
		Transform trs = transform;

		createDragObject();

		baseSpr = findComponent<UISprite>("frame/background");
		titleLabel = findComponent<UILabel>("title");
		progressLabel = findComponent<UILabel>("progress");
		clearSpr = findComponent<UISprite>("Badge/Badge_Clear");
		newSpr = findComponent<UISprite>("Badge/Badge_NEW");
		maskSpr = findComponent<UISprite>("mask");
		flashSpr = findComponent<UISprite>("flash");
		tutorialArrow = findComponent<UISprite>("TutorialAllow/Allow");

		// 報酬表示
		reward = new RewardNode[REWARD_ITEM_MAX];
		// Slots are children named pos1, pos2 and so on under reward, and all of them start
		// hidden. A missing slot leaves that entry's trs null, and setRewardInfo then never shows
		// it.
		Transform rewardRoot = trs.Find("reward");
		for(int i = 0; i < REWARD_ITEM_MAX; ++ i)
		{
			Transform rewardTrs = rewardRoot.Find(string.Format("pos{0}", i + 1));
			if(null == rewardTrs)
			{
				continue;
			}

			reward[i].trs = rewardTrs;
			reward[i].sprite = findComponent<UISprite>(rewardTrs, "icon");
			VersionUtility.SetActive(rewardTrs.gameObject, false);
		}

		// イベント
		createButtonMessage<ImageButton>(gameObject, onClickDelegate);
	}

	/// <summary>
	/// The shared alpha is applied only while the flash sprite is enabled, which the StatusData
	/// setter allows only for STATUS_CLEARED rows.
	/// </summary>
	protected override void UpdateItem()
	{
		if(null != flashSpr && flashSpr.enabled)
		{
			Color color = Color.white;
			color.a = flashAlpha;
			flashSpr.color = color;
		}
	}

	protected override void DestroyItem()
	{

	}

	public override UIWidget VisibleWidget
	{
		get
		{
			return baseSpr;
		}
	}

	public bool EnableNew
	{
		set
		{
			if(null != newSpr)
			{
				newSpr.enabled = value;
			}
		}
	}

	public bool EnableClear
	{
		set
		{
			if(null != clearSpr)
			{
				clearSpr.enabled = value;
			}
		}
	}

	public bool EnableArrow
	{
		set
		{
			if (null != tutorialArrow)
			{
				tutorialArrow.enabled = value;
			}
		}
	}

	public AchievementData.StatusData StatusData
	{
		get
		{
			return statusData;
		}
		set
		{
			// A null status, or an id with no mission, returns before any widget changes, so the
			// row keeps its previous content.
			statusData = value;
			if(null == statusData)
			{
				return;
			}

			AchievementInfo.Mission mission = AchievementInfo.GetMission(statusData.achievementId);
			if(null == mission)
			{
				return;
			}

			// Both clear states show the Clear badge and never NEW or the mask; only
			// STATUS_CLEARED also pulses the flash.
			if(statusData.status == AchievementData.STATUS_CLEARED
			   || statusData.status == AchievementData.STATUS_CONDITION_CLEAR)
			{
				clearSpr.enabled = true;
				newSpr.enabled = false;
				maskSpr.enabled = false;
				flashSpr.enabled = (statusData.status == AchievementData.STATUS_CLEARED);
				EnableArrow = false;
			}
			else
			{
				clearSpr.enabled = false;
				newSpr.enabled = AchievementState.IsNewMission(mission.id);
				maskSpr.enabled = (statusData.status == AchievementData.STATUS_RECEIVED);
				flashSpr.enabled = false;
				EnableArrow = false;
			}

			string title = AchievementInfo.CreateMissionNameWithDifficulty(mission);
			setTitleLabel(title);

			// Only an active mission shows its live count; every other status shows the full
			// condition. The cap means a count of 13 against a condition of 10 prints as 10 of 10.
			int val = AchievementData.GetValue(mission.type, mission.subType);
			if(statusData.status != AchievementData.STATUS_CONDITION_ACTIVE)
			{
				val = mission.clearCondition;
			}

			if(val > mission.clearCondition)
			{
				val = mission.clearCondition;
			}
			
			setLabel(progressLabel, string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.AchievementMenuLib, "progressWithValueWithMaxWithString"),
			                                      val,
			                                      mission.clearCondition,
			                                      string.Empty));

			setRewardInfo(mission.attachData);
		}
	}

	public AchievementListItemInfo ItemInfo
	{
		get
		{
			return itemInfo as AchievementListItemInfo;
		}

		set
		{
			// The previous info is detached first, so an info points back to at most this row.
			// CanBeRecycled = false keeps the list view from reusing the row while it is bound.
			if(null != itemInfo)
			{
				itemInfo.ListItem = null;
			}

			itemInfo = value;
			if(null != itemInfo)
			{
				itemInfo.ListItem = this;
				CanBeRecycled = false;

				StatusData = value.StatusData;
				transform.localPosition = itemInfo.LocalPosition;
				// Must come after the StatusData assignment, because that setter turns the arrow
				// off in both branches.
				EnableArrow = value.IsTutorial;
			}
			else
			{
				StatusData = null;
			}
		}
	}

	/// <summary>
	/// attachData is a list of prize ids separated by '*', tried in order. A slot is used only when
	/// a token parses, resolves to prize data of a known type and is drawn. With REWARD_ITEM_MAX at
	/// 1, "7*9" shows prize 7, or prize 9 in the same slot if 7 fails.
	/// </summary>
	private void setRewardInfo(string attachData)
	{
		string[] sprites = (!string.IsNullOrEmpty(attachData)) ? attachData.Split('*') : new string[0];
		if(null == sprites)
		{
			return;
		}

		uint id = 0;
		ManagementPrize.PrizeData data;
		int num = 0;
		foreach(string sprite in sprites)
		{
			if(num >= REWARD_ITEM_MAX)
			{
				break;
			}

			if(string.IsNullOrEmpty(sprite))
			{
				continue;
			}

			Transform trs = reward[num].trs;
			if(null == trs)
			{
				continue;
			}

			if(!uint.TryParse(sprite, out id))
			{
				Debug.LogError("Parse failed : {0}", sprite);
				continue;
			}

			data = ManagementPrize.GetPrizeData(id);
			if(null == data)
			{
				continue;
			}

			switch(data.type)
			{
			case (uint)ManagementPrize.PRIZE_TYPE_PAID_PT		: setRewardIcon(ref reward[num], "icon_mino"); break;
			case (uint)ManagementPrize.PRIZE_TYPE_FREE_PT	: setRewardIcon(ref reward[num], "icon_adpoint"); break;
			case (uint)ManagementPrize.PRIZE_TYPE_GOLD		: setRewardIcon(ref reward[num], "icon_gold"); break;
			case (uint)ManagementPrize.PRIZE_TYPE_MONSTER	: setMonsterFrame(ref reward[num], data.monsterId); break;
			case (uint)ManagementPrize.PRIZE_TYPE_TICKET	:
				Gacha.Ticket ticket = GachaList.GetGachaTicket(data.ticketId);
				setRewardIcon(ref reward[num], Gacha.Ticket.GetMedalIconName(((null != ticket) ? ticket.rarity : (int)Gacha.Ticket.Rarity.RARE)));
				break;
			default:
				Debug.LogError("Unknown prize type:(prizeId:{0}, type:{1})", id, data.type);
				// continue skips both showing the slot and advancing num, so the next token gets
				// this same slot.
				continue;
			}

			VersionUtility.SetActive(reward[num].trs.gameObject, true);
			++ num;
		}

		while(num < REWARD_ITEM_MAX)
		{
			Transform trs = reward[num ++].trs;
			if(null != trs)
			{
				VersionUtility.SetActive(trs.gameObject, false);
			}
		}
	}

	/// <summary>
	/// Replaces the slot's icon with a monster frame parented to the icon's transform. The frame is
	/// built once and cached in node.monsterFrame, which survives only because node is passed by
	/// ref. Without an icon sprite it returns null and shows nothing.
	/// </summary>
	private MonsterFrame setMonsterFrame(ref RewardNode node, uint monsterId)
	{
		Transform parent = (null != node.sprite) ? node.sprite.cachedTransform : null;
		MonsterFrame outFrame = node.monsterFrame;
		if(null != node.sprite)
		{
			VersionUtility.SetActive(node.sprite.gameObject, false);
		}

		if(null == parent)
		{
			return null;
		}

		if(null == outFrame)
		{
			// 初回だけ生成
			outFrame = Singleton<GUIManager>.GetInstance().CreateMonsterFrame<MonsterFrame>(node.trs, parent);
			GameObject frame = outFrame.gameObject;

			// drag otjec化の為にコライダは削除しコンポーネント追加
			if(null != frame.collider)
			{
				Destroy(frame.collider);
			}
			
			frame.AddComponent<UIDragPanelContents>();
			outFrame.ActiveButton = false;
			outFrame.transform.localScale = MONSTER_FRAME_SCALE;

			// 参照用に保持
			node.monsterFrame = outFrame;
		}

		// 表示
		outFrame.MonsterInfo = MonsterData.GetMonster(monsterId);
		VersionUtility.SetActive(outFrame.gameObject, true);
		return outFrame;
	}

	/// <summary>
	/// Does the reverse of setMonsterFrame: it hides any cached monster frame and then shows the
	/// named sprite at native pixel size. An empty name only disables the sprite.
	/// </summary>
	private void setRewardIcon(ref RewardNode node, string spriteName)
	{
		UISprite sprite = node.sprite;
		if(null != node.monsterFrame)
		{
			VersionUtility.SetActive(node.monsterFrame.gameObject, false);
		}

		if(null == sprite)
		{
			return;
		}

		if(string.IsNullOrEmpty(spriteName))
		{
			sprite.enabled = false;
			return;
		}

		sprite.spriteName = spriteName;
		sprite.enabled = true;
		sprite.MakePixelPerfect();
		VersionUtility.SetActive(sprite.gameObject, true);
	}

	private void setTitleLabel(string text, float width = 0.0f)
	{
		setLabel(titleLabel, text, width);
	}

	private void setLabel(UILabel label, string text, float width = 0.0f)
	{
		if(null != label)
		{
			label.text = text;
			if(width > 0.0f)
			{
				ObneRix.Utility.AdjustTextWidth(label, width);
			}
		}
	}

	private T findComponent<T>(Transform root, string path) where T : Component
	{
		if(null == root || string.IsNullOrEmpty(path))
		{
			return (T)null;
		}

		Transform trs = root.Find(path);
		if(null == trs)
		{
			return (T)null;
		}

		return trs.gameObject.GetComponent<T>();
	}

	/// <summary>
	/// Forwards the click with this row as sender and plays the OK sound only if a handler exists.
	/// It returns the handler's consumed flag, or false when there is no handler.
	/// </summary>
	private bool onClickDelegate(UIMessage instance, object obj)
	{
		bool consumed = false;
		if(null == instance)
		{
			return false;
		}

		if(null != onClickHandler)
		{
			consumed = onClickHandler(instance, this);
			SoundManager.PlaySE(SoundManager.SEID.ok_e);
		}

		return consumed;
	}

	/// <summary>
	/// RewardNode is a struct, so the array holds copies. Any helper that stores into a node must
	/// take it by ref to keep the change.
	/// </summary>
	private struct RewardNode
	{
		public Transform trs;
		public UISprite sprite;
		public MonsterFrame monsterFrame;
	}
}
