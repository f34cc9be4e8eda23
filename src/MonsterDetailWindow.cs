/*
 * Shows one owned monster in a detail window. Setting Info fills the name, cost, level, exp, stats
 * and both skill panels from the monster record, its level-up entry and the skill data. The stat
 * diff labels and arrows are cleared first. They are then filled against PreInfo, or, when PreInfo
 * is null, against the stats plus EquipInfo, so either one has to be set before Info to show. The
 * skill and leader-skill rarity rows are rebuilt from cloned star sprites on every refresh, and
 * Update switches the skill readout between skill level and turns every 1.5 seconds through
 * setViewDataType.
 */
using UnityEngine;

public class MonsterDetailWindow : PrefabWindowBase
{
	public virtual UserMonsterData.Info Info
	{
		get
		{
			return this.mInfo;
		}
		set
		{
			this.mInfo = value;
			// The icon frame gets the value even when it is null or has no master data; in that
			// case the return below leaves every label with its previous text.
			this.iconFrame.Info = this.mInfo;
			if (this.mInfo == null || this.mInfo.mstData == null)
			{
				return;
			}
			// This entry's exp threshold drives both the next_level text and the exp bar further
			// down.
			MonsterLevelUpInfo.Info levelUpInfo = MonsterLevelUpInfo.GetInfo(value.level, value.mstData.monsterLevelUpInfoId);
			this.iconFrame.MyFavorite = this.mInfo.favorite;
			this.setLabel("name", this.mInfo.Name, 300f);
			if (this.getWidget<UILabel>("cost") != null)
			{
				this.getWidget<UILabel>("cost").text = this.mInfo.mstData.cost.ToString();
			}
			if (this.getWidget<UILabel>("level") != null)
			{
				this.getWidget<UILabel>("level").text = string.Format("{0}", this.mInfo.level);
			}
			if (this.getWidget<UILabel>("level_max") != null)
			{
				this.getWidget<UILabel>("level_max").text = string.Format("{0}", this.mInfo.mstData.limitLv);
			}
			if (this.getWidget<UILabel>("next_level") != null)
			{
				// At or above the level cap this shows "-". Otherwise it shows the exp still
				// needed: with a threshold of 500 and 320 held it shows 180.
				this.getWidget<UILabel>("next_level").text = ((this.mInfo.level >= this.mInfo.mstData.limitLv) ? "-" : (levelUpInfo.exp - value.exp).ToString());
			}
			if (this.getWidget<UILabel>("attack") != null)
			{
				this.getWidget<UILabel>("attack").text = this.mInfo.attack.ToString();
			}
			if (this.getWidget<UILabel>("attack_diff") != null)
			{
				// The diff texts and arrows are reset here, so a previous monster's diff does not
				// stay on screen when neither PreInfo nor EquipInfo applies.
				this.getWidget<UILabel>("attack_diff").text = string.Empty;
			}
			if (this.getWidget<UISprite>("attack_arrow") != null)
			{
				this.getWidget<UISprite>("attack_arrow").enabled = false;
			}
			if (this.getWidget<UILabel>("defense") != null)
			{
				this.getWidget<UILabel>("defense").text = this.mInfo.defense.ToString();
			}
			if (this.getWidget<UILabel>("defense_diff") != null)
			{
				this.getWidget<UILabel>("defense_diff").text = string.Empty;
			}
			if (this.getWidget<UISprite>("defense_arrow") != null)
			{
				this.getWidget<UISprite>("defense_arrow").enabled = false;
			}
			if (this.getWidget<UILabel>("hp") != null)
			{
				this.getWidget<UILabel>("hp").text = this.mInfo.hp.ToString();
			}
			if (this.getWidget<UILabel>("hp_diff") != null)
			{
				this.getWidget<UILabel>("hp_diff").text = string.Empty;
			}
			if (this.getWidget<UISprite>("hp_arrow") != null)
			{
				this.getWidget<UISprite>("hp_arrow").enabled = false;
			}
			// PreInfo takes precedence: the earlier stats are the base and the current stats are
			// the target, so a drop shows a down arrow.
			if (this.mPreInfo != null)
			{
				int diff = this.SetDiffText("attack_diff", this.mPreInfo.attack, this.mInfo.attack);
				this.SetDiffLabel("attack_arrow", diff);
				diff = this.SetDiffText("defense_diff", this.mPreInfo.defense, this.mInfo.defense);
				this.SetDiffLabel("defense_arrow", diff);
				diff = this.SetDiffText("hp_diff", this.mPreInfo.hp, this.mInfo.hp);
				this.SetDiffLabel("hp_arrow", diff);
			}
			else if (this.EquipInfo != null)
			{
				MonsterDetailWindow.EquipEffectInfo equipInfo = this.EquipInfo;
				// With equipment, the current stat is the base and the stat plus the equipment
				// bonus is the target, so the diff shown is the bonus itself.
				this.SetDiffLabel("attack_arrow", this.SetDiffText("attack_diff", this.mInfo.attack, this.mInfo.attack + equipInfo.attack));
				this.SetDiffLabel("defense_arrow", this.SetDiffText("defense_diff", this.mInfo.defense, this.mInfo.defense + equipInfo.defense));
				this.SetDiffLabel("hp_arrow", this.SetDiffText("hp_diff", this.mInfo.hp, this.mInfo.hp + equipInfo.hp));
			}
			UISlider expBar = this.findObject<UISlider>("exp_bar");
			if (expBar != null)
			{
				// The bar fill is held exp over the threshold, for example 320/500 = 0.64. A zero
				// threshold gives an empty bar instead of a division by zero.
				expBar.sliderValue = ((levelUpInfo.exp != 0) ? ((float)value.exp / (float)levelUpInfo.exp) : 0f);
			}
			SkillData.Info skill = SkillData.GetSkill(this.mInfo.SkillUseID);
			if (skill != null)
			{
				this.setSkillRarity(skill.rare);
				if (this.getWidget<UILabel>("skill_name") != null)
				{
					this.getWidget<UILabel>("skill_name").text = skill.Name;
				}
				if (this.getWidget<UILabel>("skill_note") != null)
				{
					this.getWidget<UILabel>("skill_note").text = SkillInfoText.CreateSkillInfoText(skill);
				}
			}
			else
			{
				Debug.LogWarning("スキル情報がないため、何も表示されません。");
				if (this.getWidget<UILabel>("skill_name") != null)
				{
					this.getWidget<UILabel>("skill_name").text = string.Empty;
				}
				if (this.getWidget<UILabel>("skill_note") != null)
				{
					this.getWidget<UILabel>("skill_note").text = string.Empty;
				}
			}
			// Redraws the skill-level or turn readout for the new monster, keeping whichever mode
			// the Update cycle is currently on.
			this.setViewDataType(this._eViewDataType);
			skill = SkillData.GetSkill(this.mInfo.SkillIdLeader);
			if (skill != null)
			{
				this.setLeaderSkillRarity(skill.rare);
				if (this.getWidget<UILabel>("leader_skill_name") != null)
				{
					this.getWidget<UILabel>("leader_skill_name").text = skill.Name;
				}
				if (this.getWidget<UILabel>("leader_skill_note") != null)
				{
					this.getWidget<UILabel>("leader_skill_note").text = SkillInfoText.CreateSkillInfoText(skill);
				}
			}
			else
			{
				Debug.LogWarning("リーダースキル情報がないため、何も表示されません。");
				if (this.getWidget<UILabel>("leader_skill_name") != null)
				{
					this.getWidget<UILabel>("leader_skill_name").text = string.Empty;
				}
				if (this.getWidget<UILabel>("leader_skill_note") != null)
				{
					this.getWidget<UILabel>("leader_skill_note").text = string.Empty;
				}
			}
			// Runs after both note texts are set. Passing 0 means each label's own lineWidth is
			// used as the limit.
			this.adjustTextWidth(this.getWidget<UILabel>("skill_note"), 0f);
			this.adjustTextWidth(this.getWidget<UILabel>("leader_skill_note"), 0f);
			this.SetDetailView(this.mDetailType);
		}
	}

	public MonsterDisplay.PreInfo PreInfo
	{
		get
		{
			return this.mPreInfo;
		}
		set
		{
			this.mPreInfo = value;
		}
	}

	public MonsterDetailWindow.DetailType DetailViewType
	{
		get
		{
			return this.mDetailType;
		}
		set
		{
			this.mDetailType = value;
			this.SetDetailView(this.mDetailType);
		}
	}

	public MonsterDetailWindow.EquipEffectInfo EquipInfo { get; set; }

	public MonsterFrame IconFrame
	{
		get
		{
			return this.iconFrame;
		}
		set
		{
			this.iconFrame = value;
		}
	}

	protected override void awakeWindow()
	{
		this.mUpDownColor = base.gameObject.GetComponent<UpDownColor>();
		Transform frameTrans = this._windowRoot.Find("MonsterFrame");
		// The frame is built at the position of the prefab's "MonsterFrame" child and is set to
		// the non-clickable detail view mode.
		this.iconFrame = Singleton<GUIManager>.GetInstance().CreateMonsterFrame<MonsterFrame>(this._windowRoot, frameTrans);
		this.iconFrame.FrameViewMode = MonsterFrame.ViewMode.detail_e;
		this.iconFrame.ActiveButton = false;
		// These empty containers hold the star sprites of each rarity row, so the whole row can be
		// thrown away on the next rebuild.
		this.skillRarityObject = Singleton<GUIManager>.GetInstance().CreateObject("skillRarityObject", base.gameObject);
		this.leaderSkillRarityObject = Singleton<GUIManager>.GetInstance().CreateObject("leaderSkillRarityObject", base.gameObject);
		this.skillRarity1Sprite = this.getWidget<UISprite>("skill_rare1");
		this.skillRarity5Sprite = this.getWidget<UISprite>("skill_rare5");
		this.leaderSkillRarity1Sprite = this.getWidget<UISprite>("leader_skill_rare1");
		this.leaderSkillRarity5Sprite = this.getWidget<UISprite>("leader_skill_rare5");
		// The prefab positions of the template stars are saved as the start of the row layout. The
		// stars stay hidden until a rarity is set.
		if (this.skillRarity1Sprite)
		{
			this.skillRare1DefaultPos = this.skillRarity1Sprite.transform.localPosition;
			this.skillRarity1Sprite.enabled = false;
		}
		if (this.skillRarity5Sprite)
		{
			this.skillRare5DefaultPos = this.skillRarity5Sprite.transform.localPosition;
			this.skillRarity5Sprite.enabled = false;
		}
		if (this.leaderSkillRarity1Sprite)
		{
			this.leaderSkillRare1DefaultPos = this.leaderSkillRarity1Sprite.transform.localPosition;
			this.leaderSkillRarity1Sprite.enabled = false;
		}
		if (this.leaderSkillRarity5Sprite)
		{
			this.leaderSkillRare5DefaultPos = this.leaderSkillRarity5Sprite.transform.localPosition;
			this.leaderSkillRarity5Sprite.enabled = false;
		}
		GameObject configObject = AccessInstance<Configure>.accessGO();
		if (configObject != null)
		{
			ScreenSetting screenSetting = configObject.GetComponent<ScreenSetting>();
			// A positive screen offset moves the whole window down by that many units; zero or
			// negative leaves it in place.
			if (screenSetting != null && screenSetting.offsetY > 0)
			{
				this._windowRoot.localPosition = new Vector3(this._windowRoot.localPosition.x, this._windowRoot.localPosition.y - screenSetting.offsetY, this._windowRoot.localPosition.z);
			}
		}
		// The readout cycle starts at skill level, and _time marks the start of the first 1.5
		// second interval.
		this._eViewDataType = MonsterDetailWindow.ViewDataType.SkillLv_e;
		this.setViewDataType(MonsterDetailWindow.ViewDataType.SkillLv_e);
		this._time = Time.time;
	}

	/// <summary>
	/// Draws the skill rarity as one 5-star sprite per full five, followed by one 1-star sprite per
	/// remainder. For example, rare 7 gives one 5-star and two 1-stars. Each star sits 0.7 of the
	/// previous sprite's x scale to the right, so the stars overlap. The missing-template check
	/// returns early and leaves the old row unchanged.
	/// </summary>
	protected void setSkillRarity(int rare)
	{
		if (!this.skillRarity5Sprite || !this.skillRarity1Sprite)
		{
			return;
		}
		int rare5Count = rare / 5;
		int rare1Count = rare % 5;
		Vector3 offset = Vector3.zero;
		float rare1Width = this.skillRarity1Sprite.transform.localScale.x;
		float rare5Width = this.skillRarity5Sprite.transform.localScale.x;
		// If the container already holds sprites from an earlier call, the two templates are first
		// moved back under the window, so destroying the container removes only the old clones. A
		// new empty container then takes its place.
		if (0 < VersionUtility.GetChildCount(this.skillRarityObject.transform))
		{
			Singleton<GUIManager>.GetInstance().SetParent(base.gameObject, this.skillRarity1Sprite.gameObject);
			Singleton<GUIManager>.GetInstance().SetParent(base.gameObject, this.skillRarity5Sprite.gameObject);
			UnityEngine.Object.Destroy(this.skillRarityObject);
			this.skillRarityObject = Singleton<GUIManager>.GetInstance().CreateObject("skillRarityObject", base.gameObject);
		}
		this.skillRarityObject.transform.localPosition = Vector3.zero;
		this.skillRarity1Sprite.enabled = false;
		this.skillRarity5Sprite.enabled = false;
		Singleton<GUIManager>.GetInstance().SetParent(this.skillRarityObject, this.skillRarity1Sprite.gameObject);
		Singleton<GUIManager>.GetInstance().SetParent(this.skillRarityObject, this.skillRarity5Sprite.gameObject);
		// The template star itself is the first star of its kind, and the loop clones it for each
		// further one. When a count is zero, that template stays hidden.
		if (0 < rare5Count)
		{
			this.skillRarity5Sprite.enabled = true;
			this.skillRarity5Sprite.transform.localPosition = this.skillRare5DefaultPos + offset;
			offset.x += rare5Width * 0.7f;
			for (int i = 1; i < rare5Count; i++)
			{
				UISprite star = UnityEngine.Object.Instantiate(this.skillRarity5Sprite) as UISprite;
				Singleton<GUIManager>.GetInstance().SetParent(this.skillRarityObject, star.gameObject);
				star.transform.localPosition = this.skillRare5DefaultPos + offset;
				offset.x += rare5Width * 0.7f;
			}
		}
		if (0 < rare1Count)
		{
			this.skillRarity1Sprite.enabled = true;
			// The 1-stars start at their own default position plus the offset left by the 5-stars,
			// so they continue the row after them.
			this.skillRarity1Sprite.transform.localPosition = this.skillRare1DefaultPos + offset;
			offset.x += rare1Width * 0.7f;
			for (int j = 1; j < rare1Count; j++)
			{
				UISprite star2 = UnityEngine.Object.Instantiate(this.skillRarity1Sprite) as UISprite;
				Singleton<GUIManager>.GetInstance().SetParent(this.skillRarityObject, star2.gameObject);
				star2.transform.localPosition = this.skillRare1DefaultPos + offset;
				offset.x += rare1Width * 0.7f;
			}
		}
	}

	/// <summary>
	/// Does the same as setSkillRarity for the leader skill, using its own templates, container and
	/// default positions.
	/// </summary>
	protected void setLeaderSkillRarity(int rare)
	{
		if (!this.leaderSkillRarity5Sprite || !this.leaderSkillRarity1Sprite)
		{
			return;
		}
		int rare5Count = rare / 5;
		int rare1Count = rare % 5;
		Vector3 offset = Vector3.zero;
		float rare1Width = this.leaderSkillRarity1Sprite.transform.localScale.x;
		float rare5Width = this.leaderSkillRarity5Sprite.transform.localScale.x;
		if (0 < VersionUtility.GetChildCount(this.leaderSkillRarityObject.transform))
		{
			Singleton<GUIManager>.GetInstance().SetParent(base.gameObject, this.leaderSkillRarity1Sprite.gameObject);
			Singleton<GUIManager>.GetInstance().SetParent(base.gameObject, this.leaderSkillRarity5Sprite.gameObject);
			UnityEngine.Object.Destroy(this.leaderSkillRarityObject);
			this.leaderSkillRarityObject = Singleton<GUIManager>.GetInstance().CreateObject("leaderSkillRarityObject", base.gameObject);
		}
		this.leaderSkillRarityObject.transform.localPosition = Vector3.zero;
		this.leaderSkillRarity1Sprite.enabled = false;
		this.leaderSkillRarity5Sprite.enabled = false;
		Singleton<GUIManager>.GetInstance().SetParent(this.leaderSkillRarityObject, this.leaderSkillRarity1Sprite.gameObject);
		Singleton<GUIManager>.GetInstance().SetParent(this.leaderSkillRarityObject, this.leaderSkillRarity5Sprite.gameObject);
		if (0 < rare5Count)
		{
			this.leaderSkillRarity5Sprite.enabled = true;
			this.leaderSkillRarity5Sprite.transform.localPosition = this.leaderSkillRare5DefaultPos + offset;
			offset.x += rare5Width * 0.7f;
			for (int i = 1; i < rare5Count; i++)
			{
				UISprite star = UnityEngine.Object.Instantiate(this.leaderSkillRarity5Sprite) as UISprite;
				Singleton<GUIManager>.GetInstance().SetParent(this.leaderSkillRarityObject, star.gameObject);
				star.transform.localPosition = this.leaderSkillRare5DefaultPos + offset;
				offset.x += rare5Width * 0.7f;
			}
		}
		if (0 < rare1Count)
		{
			this.leaderSkillRarity1Sprite.enabled = true;
			this.leaderSkillRarity1Sprite.transform.localPosition = this.leaderSkillRare1DefaultPos + offset;
			offset.x += rare1Width * 0.7f;
			for (int j = 1; j < rare1Count; j++)
			{
				UISprite star2 = UnityEngine.Object.Instantiate(this.leaderSkillRarity1Sprite) as UISprite;
				Singleton<GUIManager>.GetInstance().SetParent(this.leaderSkillRarityObject, star2.gameObject);
				star2.transform.localPosition = this.leaderSkillRare1DefaultPos + offset;
				offset.x += rare1Width * 0.7f;
			}
		}
	}

	protected int SetDiffText(string widgetName, uint fromValue, uint toValue)
	{
		// The subtraction is done in uint and then cast. In the default unchecked context a drop
		// wraps to a negative int: from 120 to 100 gives -20.
		int diff = (int)(toValue - fromValue);
		// A zero diff leaves the label's text and color unchanged; the Info setter has already
		// cleared the text.
		if (0 < diff)
		{
			// Only the magnitude is written. The direction is shown by the UpDownColor colors,
			// when that component is present, and by the arrow.
			this.getWidget<UILabel>(widgetName).text = string.Format("{0}", Mathf.Abs(diff));
			if (this.mUpDownColor)
			{
				this.getWidget<UILabel>(widgetName).color = this.mUpDownColor.UpColor;
			}
		}
		else if (0 > diff)
		{
			this.getWidget<UILabel>(widgetName).text = string.Format("{0}", Mathf.Abs(diff));
			if (this.mUpDownColor)
			{
				this.getWidget<UILabel>(widgetName).color = this.mUpDownColor.DownColor;
			}
		}
		return diff;
	}

	protected void SetDiffLabel(string widgetName, int diff)
	{
		// The arrow is shown pointing up or down for a gain or a loss, and hidden when the diff is
		// zero.
		if (0 < diff)
		{
			this.getWidget<UISprite>(widgetName).enabled = true;
			this.getWidget<UISprite>(widgetName).spriteName = "arrow_up";
		}
		else if (0 > diff)
		{
			this.getWidget<UISprite>(widgetName).enabled = true;
			this.getWidget<UISprite>(widgetName).spriteName = "arrow_down";
		}
		else
		{
			this.getWidget<UISprite>(widgetName).enabled = false;
		}
	}

	protected void SetDetailView(MonsterDetailWindow.DetailType viewType)
	{
		switch (viewType)
		{
		case MonsterDetailWindow.DetailType.normal_e:
			break;
		case MonsterDetailWindow.DetailType.friend_e:
			break;
		case MonsterDetailWindow.DetailType.conbine_e:
			break;
		case MonsterDetailWindow.DetailType.simple_e:
			break;
		}
	}

	protected void adjustTextWidth(UILabel label, float width = 0f)
	{
		// A null label is ignored. A width of zero or less falls back to the label's lineWidth,
		// and if that is also zero or less nothing is adjusted.
		if (null == label)
		{
			return;
		}
		if (0f >= width)
		{
			if (0f >= label.lineWidth)
			{
				return;
			}
			width = label.lineWidth;
		}
		ObneRix.Utility.AdjustTextWidth(label, width);
	}

	private void Update()
	{
		// Once more than 1.5 seconds have passed, the readout advances to the next mode, wrapping
		// from the last mode back to skill level, and the timer restarts.
		float now = Time.time;
		if (now - this._time > 1.5f)
		{
			this._eViewDataType++;
			if (this._eViewDataType == MonsterDetailWindow.ViewDataType.max_e)
			{
				this._eViewDataType = MonsterDetailWindow.ViewDataType.SkillLv_e;
			}
			this.setViewDataType(this._eViewDataType);
			this._time = now;
		}
	}

	protected void setViewDataType(MonsterDetailWindow.ViewDataType eViewDataType)
	{
		// Without Info nothing changes. Without skill data the matching caption is still switched,
		// but the skill_level label is emptied.
		string text = string.Empty;
		if (this.mInfo == null)
		{
			return;
		}
		SkillData.Info skill = SkillData.GetSkill(this.mInfo.SkillUseID);
		if (skill == null)
		{
			Debug.LogWarning("スキル情報がないため、何も表示されません。");
		}
		UISprite sprite;
		switch (eViewDataType)
		{
		case MonsterDetailWindow.ViewDataType.SkillLv_e:
			sprite = this.getWidget<UISprite>("text_turn");
			if (sprite != null)
			{
				VersionUtility.SetActive(sprite.gameObject, false);
			}
			// Only one of the two captions, "text_skill_Lv" or "text_turn", is active at a time.
			// It labels the shared skill_level value.
			sprite = this.getWidget<UISprite>("text_skill_Lv");
			if (sprite != null)
			{
				VersionUtility.SetActive(sprite.gameObject, true);
			}
			if (skill != null)
			{
				// This shows the current skill level over the skill's maximum, for example "3/10".
				text = string.Format("{0}/{1}", this.mInfo.skillLvUse, skill.limitLv);
			}
			break;
		case MonsterDetailWindow.ViewDataType.Turn_e:
			sprite = this.getWidget<UISprite>("text_skill_Lv");
			if (sprite != null)
			{
				VersionUtility.SetActive(sprite.gameObject, false);
			}
			sprite = this.getWidget<UISprite>("text_turn");
			if (sprite != null)
			{
				VersionUtility.SetActive(sprite.gameObject, true);
			}
			if (skill != null)
			{
				// The value from CalcSkillTimeMax for this skill at this skill level is truncated
				// to a whole number of turns.
				int turn = (int)ModeObnerixQuest.CalcSkillTimeMax(skill, this.mInfo.skillLvUse);
				text = turn.ToString();
			}
			break;
		default:
			text = string.Empty;
			Debug.LogError("不明なデータタイプ(" + eViewDataType + ")を検出しました。");
			// Debug.Break pauses play in the editor after the error is logged.
			Debug.Break();
			break;
		}
		UILabel label = this.getWidget<UILabel>("skill_level");
		if (label != null)
		{
			label.text = text;
		}
		// The mode is stored so that Update moves on from the one just shown.
		this._eViewDataType = eViewDataType;
	}

	protected MonsterDetailWindow.DetailType mDetailType;

	protected UserMonsterData.Info mInfo;

	protected MonsterDisplay.PreInfo mPreInfo;

	protected MonsterFrame iconFrame;

	protected UpDownColor mUpDownColor;

	private UISprite skillRarity1Sprite;

	private UISprite skillRarity5Sprite;

	/// <summary>
	/// This container is replaced each time the row is rebuilt; the two template sprites are
	/// parented into it.
	/// </summary>
	private GameObject skillRarityObject;

	private Vector3 skillRare1DefaultPos;

	private Vector3 skillRare5DefaultPos;

	private UISprite leaderSkillRarity1Sprite;

	private UISprite leaderSkillRarity5Sprite;

	private GameObject leaderSkillRarityObject;

	private Vector3 leaderSkillRare1DefaultPos;

	private Vector3 leaderSkillRare5DefaultPos;

	/// <summary>
	/// This is the readout mode currently shown, advanced by Update.
	/// </summary>
	protected MonsterDetailWindow.ViewDataType _eViewDataType;

	/// <summary>
	/// This is the Time.time at which the current readout mode started.
	/// </summary>
	protected float _time;

	/// <summary>
	/// Holds the equipment bonuses that the Info setter adds to the monster's stats when no PreInfo
	/// is set.
	/// </summary>
	public class EquipEffectInfo
	{
		public uint hp;

		public uint attack;

		public uint defense;
	}

	public enum DetailType
	{
		normal_e,
		friend_e,
		conbine_e,
		simple_e
	}

	/// <summary>
	/// max_e only marks the end of the cycle: Update wraps back to SkillLv_e when it reaches this
	/// value.
	/// </summary>
	protected enum ViewDataType
	{
		SkillLv_e,
		Turn_e,
		max_e
	}
}
