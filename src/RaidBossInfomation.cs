/*
 * Fills a raid boss panel. awakeWindow looks up the prefab's child widgets and builds a boss-style
 * monster icon at the "MonsterFrame_node" child. SetInfo then fills the icon, name, level and HP
 * from a Raid.RaidBossInfo. Every widget is optional: a missing child leaves that part untouched.
 * setHP turns remaining and maximum HP into a bar width and a label with grouped digits, and
 * shrinks the label when it is long.
 */
using UnityEngine;
using ObneRix.Event;

/// <summary>
/// レイドボスの情報(アイコン、名前、レベル、残りHP)を表示するパネル.
/// GUIManager.CreateRaidBossInfoでプレハブに付けられ、討伐失敗のダイアログなどで使われます.
/// </summary>
public class RaidBossInfomation : PrefabWindowBase
{
	/// <summary>
	/// This is the x scale of a full bar; the remaining HP sets the bar to a fraction of this
	/// width.
	/// </summary>
	private const	float	HP_BAR_WIDTH			= 104.0f;
	/// <summary>
	/// A label longer than this many characters is rescaled to HP_LABEL_SCALE_BASE divided by its
	/// length.
	/// </summary>
	private const	int		HP_LABEL_ADJUST_BORDER	= 9;
	private const	float	HP_LABEL_SCALE_BASE		= 216.0f;


	private MonsterFrame		monsterFrame	= null;
	private UILabel				bossNameLabel	= null;
	private UILabel				levelLabel		= null;
	private UILabel				hpLabel			= null;
	private UISlicedSprite		hpBar			= null;
	private Vector3				hpBarScale		= Vector3.one;

	protected override void awakeWindow()
	{
		Transform trs = transform;
		// モンスターのアイコンはノードの位置に作る
		Transform node = trs.Find("MonsterFrame_node");
		if (null != node)
		{
			monsterFrame = Singleton<GUIManager>.GetInstance().CreateMonsterFrame<MonsterFrame>(trs, node);
			monsterFrame.FrameViewMode = MonsterFrame.ViewMode.boss_e;
			monsterFrame.ActiveButton = false;
		}

		bossNameLabel	= getWidget<UILabel>("Boss_name");
		levelLabel		= getWidget<UILabel>("level");
		hpLabel			= getWidget<UILabel>("hp");
		hpBar			= getWidget<UISlicedSprite>("hpbar");
		if (null != hpBar)
		{
			// 幅(x)だけを変えるので、プレハブのスケールを覚えておく
			hpBarScale = hpBar.transform.localScale;
		}
	}

	/// <summary>
	/// ボス情報を表示します.
	/// </summary>
	public void SetInfo(Raid.RaidBossInfo info)
	{
		// CallInitialize runs before the null check, so a call with null still initializes the
		// window but changes no widget.
		CallInitialize();
		if (null == info)
		{
			return;
		}

		if (null != monsterFrame)
		{
			// If the monster id is unknown, the frame keeps the monster it already shows but still
			// gets the new level.
			MonsterData.Info monsterInfo = MonsterData.GetMonster(info.monsterId);
			if (null != monsterInfo)
			{
				monsterFrame.MonsterInfo = monsterInfo;
			}
			monsterFrame.Level = (int)info.level;
		}

		if (null != bossNameLabel)
		{
			bossNameLabel.text = info.BossName;
		}
		if (null != levelLabel)
		{
			levelLabel.text = "Lv " + info.level;
		}
		setHP(info.restHp, info.maxHp);
	}

	private void setHP(uint rest, uint max)
	{
		if (null != hpBar)
		{
			// 最大が0なら空のバー
			hpBarScale.x = (0 >= max || 0 >= rest) ? 0.0f : Mathf.Clamp01(rest / (float)max) * HP_BAR_WIDTH;
			hpBar.transform.localScale = hpBarScale;
		}
		if (null != hpLabel)
		{
			// "#,0" groups thousands and prints 0 for zero, so 1234567 becomes "1,234,567".
			hpLabel.text = string.Format("{0:#,0}", rest);
			// 長い数字は横幅に収まるように縮める
			if (hpLabel.text.Length > HP_LABEL_ADJUST_BORDER)
			{
				// Example: "1,234,567,890" has 13 characters, so x and y are scaled by 216 / 13 ≈
				// 16.6. A label of 9 or fewer characters keeps whatever scale it already has.
				float scale = HP_LABEL_SCALE_BASE / hpLabel.text.Length;
				hpLabel.transform.localScale = new Vector3(scale, scale, 1.0f);
			}
		}
	}
}
