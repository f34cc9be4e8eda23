/*
 * Shows a debug readout of one monster after a test battle: its name, attribute, HP, attack and
 * defence lines, damage formulas and a party-wide defence breakdown. The layout is built once in
 * AwakeScene from the static parts table, and the battle object is fetched in StartScene, so
 * VisiblePlayer and VisibleEnemy only work after start. Each of those looks up the model and
 * writes the name label, then SetStatus1Label fills every other label from the Create*String
 * helpers. Those helpers branch on the model's party group and on which group cast the skill.
 */
using System;
using UnityEngine;

public class DebugResourceTest2Result : SceneBase
{
	private DebugResourceTest2Result.Phase phase;

	private DebugResourceTest2Battle battleQuest;

	/// <summary>
	/// One slot, matching the single Tex01_e entry of the Atlas enum; filled in AwakeScene and
	/// handed to the layout builder.
	/// </summary>
	private UIAtlas[] atlas = new UIAtlas[1];

	private GameObject ui;

	private UILabel monsName;

	private UILabel status1;

	private UILabel status2;

	private UILabel heroDefence;

	/// <summary>
	/// Each entry's name must match a child path looked up in CreateUI under "uiOffset/"; renaming
	/// one here but not there makes Find return null and GetComponent throw.
	/// </summary>
	private static readonly UILayoutBuilder.UIPartsItem[] m_debugUIParts = new UILayoutBuilder.UIPartsItem[]
	{
		new UILayoutBuilder.UIPartsSliced("ResultBG", 0f, 428f, 50f, -1, 0, "Background", 640, 350),
		new UILayoutBuilder.UIPartsText("MonsName", 8f, 430f, 40f, 0, Color.white, "上のボタンで表示したいモンスターを選んでください"),
		new UILayoutBuilder.UIPartsText("ResultStatus1", 8f, 454f, 40f, 0, Color.white, string.Empty),
		new UILayoutBuilder.UIPartsText("ResultStatus2", 8f, 650f, 40f, 0, Color.white, string.Empty),
		new UILayoutBuilder.UIPartsText("ResultHeroDefence", 8f, 535f, 40f, 0, Color.white, string.Empty)
	};

	protected override void AwakeScene()
	{
		this.atlas[0] = SceneBase._resMng.LoadAtlas("DebugTex01");
		this.CreateUI();
		// Load_e lasts one frame, because the next UpdateScene switches to Idle_e.
		this.phase = DebugResourceTest2Result.Phase.Load_e;
	}

	protected override void StartScene()
	{
		// Until this runs, battleQuest is null and every Visible* call would throw.
		this.battleQuest = base.getIO<DebugResourceTest2Battle>();
	}

	protected override void UpdateScene()
	{
		DebugResourceTest2Result.Phase phase = this.phase;
		if (phase != DebugResourceTest2Result.Phase.Load_e)
		{
			if (phase == DebugResourceTest2Result.Phase.Idle_e)
			{
			}
		}
		else
		{
			this.phase = DebugResourceTest2Result.Phase.Idle_e;
		}
	}

	protected override void DestroyScene()
	{
		// Destroying the layout root also removes every label child cached in the fields above.
		if (this.ui != null)
		{
			UnityEngine.Object.Destroy(this.ui);
		}
	}

	private void CreateUI()
	{
		UILayoutBuilder uILayoutBuilder = new UILayoutBuilder();
		this.ui = uILayoutBuilder.buildUILayout(DebugResourceTest2Result.m_debugUIParts, this.atlas, base.gameObject);
		this.monsName = this.ui.transform.Find("uiOffset/MonsName").GetComponent<UILabel>();
		// Text labels are scaled to set their glyph size: 24 for the main lines and 18 for the
		// smaller defence breakdown.
		this.monsName.transform.localScale = new Vector3(24f, 24f, 1f);
		this.status1 = this.ui.transform.Find("uiOffset/ResultStatus1").GetComponent<UILabel>();
		this.status1.transform.localScale = new Vector3(24f, 24f, 1f);
		this.status2 = this.ui.transform.Find("uiOffset/ResultStatus2").GetComponent<UILabel>();
		this.status2.transform.localScale = new Vector3(24f, 24f, 1f);
		this.heroDefence = this.ui.transform.Find("uiOffset/ResultHeroDefence").GetComponent<UILabel>();
		this.heroDefence.transform.localScale = new Vector3(18f, 18f, 1f);
	}

	/// <summary>
	/// num is a hero slot index. Slot 4 is labelled as the friend and the others as "Player" plus
	/// num+1, so 0 gives "Player1:". A null model leaves every label unchanged, so the previous
	/// monster's readout stays on screen.
	/// </summary>
	public void VisiblePlayer(int num)
	{
		MonsterModel heroMonsterModel = this.battleQuest.GetHeroMonsterModel(num);
		if (heroMonsterModel != null)
		{
			if (num == 4)
			{
				this.monsName.text = "Friend:";
			}
			else
			{
				this.monsName.text = "Player" + (num + 1) + ":";
			}
			this.monsName.text += MonsterData.GetMonster(heroMonsterModel.ID).Name;
			this.SetStatus1Label(heroMonsterModel);
		}
	}

	/// <summary>
	/// Works like VisiblePlayer for enemies, with no friend slot: num 2 gives "Enemy3:".
	/// </summary>
	public void VisibleEnemy(int num)
	{
		MonsterModel enemyMonsterModel = this.battleQuest.GetEnemyMonsterModel(num);
		if (enemyMonsterModel != null)
		{
			this.monsName.text = "Enemy" + (num + 1) + ":";
			this.monsName.text += MonsterData.GetMonster(enemyMonsterModel.ID).Name;
			this.SetStatus1Label(enemyMonsterModel);
		}
	}

	/// <summary>
	/// status1 becomes newline-separated lines: the attribute, a marker line when the model is the
	/// skill user, another marker when HP differs from MaxHP, then HP, attack and defence. status2
	/// and heroDefence are overwritten too, possibly with empty strings, so no text from an earlier
	/// monster survives.
	/// </summary>
	private void SetStatus1Label(MonsterModel model)
	{
		if (model != null)
		{
			this.status1.text = "属性:" + ObneRixAttr.GetString(model.Attr);
			if (this.battleQuest.CheckSkillModel(model))
			{
				this.status1.text += "\nスキル発動者";
			}
			if (model.HP != model.MaxHP)
			{
				this.status1.text += "\n対象者";
			}
			this.status1.text = this.status1.text + "\n" + this.CreateHPString(model);
			this.status1.text = this.status1.text + "\n" + this.CreateAttackString(model);
			this.status1.text = this.status1.text + "\n" + this.CreateDefenceString(model);
			this.status2.text = this.CreateDamgeString(model);
			this.heroDefence.text = this.CreateHeroDefenceString(model);
		}
	}

	private void SetStatus2Label(MonsterModel model)
	{
		if (model != null)
		{
		}
	}

	/// <summary>
	/// Gives current, max and master max HP, e.g. HP 80, MaxHP 100 and MstMaxHP 120 give
	/// "HP:80/100/120". MstMaxHP is truncated to int first.
	/// </summary>
	private string CreateHPString(MonsterModel model)
	{
		int mstMaxHP = (int)model.MstMaxHP;
		return string.Concat(new object[]
		{
			"HP:",
			model.HP,
			"/",
			model.MaxHP,
			"/",
			mstMaxHP
		});
	}

	/// <summary>
	/// For a skill user, shows three values: attack with notRanMagni and addAttack, attack with
	/// notLNRMagni and notLAddAttack, and raw Attack. With Attack 100, notRanMagni 0.5 and
	/// addAttack 20, the first is (uint)(100+50+20)=170. Other heroes, and enemies when heroes
	/// cast, show raw Attack alone. An enemy that is not the user under an enemy cast gets an empty
	/// string, and so does any group other than hero or enemy.
	/// </summary>
	private string CreateAttackString(MonsterModel model)
	{
		string result = string.Empty;
		MonsterModelData.PartyGroup group = model.Group;
		if (group != MonsterModelData.PartyGroup.Hero_e)
		{
			if (group == MonsterModelData.PartyGroup.Enemy_e)
			{
				if (this.battleQuest.GetSkillGroup() == MonsterModelData.PartyGroup.Hero_e)
				{
					result = "攻撃力:" + model.Attack;
				}
				else if (this.battleQuest.CheckSkillModel(model))
				{
					// ShowInfo runs on the damage data before its multipliers are read for the
					// string.
					model.damageData.ShowInfo();
					result = string.Concat(new object[]
					{
						"攻撃力:",
						(uint)((float)model.Attack + (float)model.Attack * model.damageData.notRanMagni + model.damageData.addAttack),
						"/",
						(uint)((float)model.Attack + (float)model.Attack * model.damageData.notLNRMagni + model.damageData.notLAddAttack),
						"/",
						model.Attack
					});
				}
			}
		}
		else if (this.battleQuest.GetSkillGroup() == MonsterModelData.PartyGroup.Hero_e && this.battleQuest.CheckSkillModel(model))
		{
			result = string.Concat(new object[]
			{
				"攻撃力:",
				(uint)((float)model.Attack + (float)model.Attack * model.damageData.notRanMagni + model.damageData.addAttack),
				"/",
				(uint)((float)model.Attack + (float)model.Attack * model.damageData.notLNRMagni + model.damageData.notLAddAttack),
				"/",
				model.Attack
			});
		}
		else
		{
			result = "攻撃力:" + model.Attack;
		}
		return result;
	}

	/// <summary>
	/// When heroes cast, an enemy shows defence with addDMagni and addDefence, then with the notL
	/// values, then raw Defense. When enemies cast, a hero that is a skill target shows its entries
	/// from the hero damage data lists, and other heroes show raw Defense. An enemy that is not the
	/// user under an enemy cast gets an empty string.
	/// </summary>
	private string CreateDefenceString(MonsterModel model)
	{
		string result = string.Empty;
		MonsterModelData.PartyGroup group = model.Group;
		if (group != MonsterModelData.PartyGroup.Hero_e)
		{
			if (group == MonsterModelData.PartyGroup.Enemy_e)
			{
				if (this.battleQuest.GetSkillGroup() == MonsterModelData.PartyGroup.Hero_e)
				{
					result = string.Concat(new object[]
					{
						"防御力:",
						(uint)((float)model.Defense + (float)model.Defense * model.damageData.addDMagni + model.damageData.addDefence),
						"/",
						(uint)((float)model.Defense + (float)model.Defense * model.damageData.notLDMagni + model.damageData.notLAddDefence),
						"/",
						model.Defense
					});
				}
				else if (this.battleQuest.CheckSkillModel(model))
				{
					result = "防御力:" + model.Defense;
				}
			}
		}
		else if (this.battleQuest.GetSkillGroup() == MonsterModelData.PartyGroup.Hero_e)
		{
			result = "防御力:" + model.Defense;
		}
		else
		{
			DebugDamageData heroDamageData = this.battleQuest.GetHeroDamageData();
			if (this.battleQuest.CheckSkillTargetModel(model))
			{
				// The list index comes from the model's name after its first four characters, so
				// that remainder must parse as an int within the lists' bounds, or Parse or the
				// indexing throws.
				int num = int.Parse(model.name.Substring(4));
				result = string.Concat(new object[]
				{
					"防御力:",
					heroDamageData.defenceList[num],
					"/",
					heroDamageData.notLDefenceList[num],
					"/",
					model.Defense
				});
			}
			else
			{
				result = "防御力:" + model.Defense;
			}
		}
		return result;
	}

	/// <summary>
	/// Has text only for a hero while the other side cast the skill, and only when
	/// CheckTargetTypeRange holds; every other case returns empty.
	/// </summary>
	private string CreateHeroDefenceString(MonsterModel model)
	{
		if (model.Group != MonsterModelData.PartyGroup.Hero_e)
		{
			return string.Empty;
		}
		if (this.battleQuest.GetSkillGroup() == MonsterModelData.PartyGroup.Hero_e)
		{
			return string.Empty;
		}
		string text = string.Empty;
		DebugDamageData heroDamageData = this.battleQuest.GetHeroDamageData();
		// Joins the per-monster defences with "+", then appends a fixed suffix and the combined
		// value. A defenceList of {50,60} with defence 40 gives "(50+60" followed by the suffix
		// and "40". An empty list leaves only the header and the opening parenthesis.
		if (this.battleQuest.CheckTargetTypeRange())
		{
			text += "\n味方全体防御力(パッシブあり):\n(";
			for (int i = 0; i < heroDamageData.defenceList.Length; i++)
			{
				text += heroDamageData.defenceList[i];
				if (i == heroDamageData.defenceList.Length - 1)
				{
					text = text + "+ユーザー防御力) ÷ モンスター数=" + heroDamageData.defence;
				}
				else
				{
					text += "+";
				}
			}
			// Repeats the breakdown with notLDefenceList entries and the notLDefence total.
			text += "\n味方全体防御力(パッシブなし):\n(";
			for (int j = 0; j < heroDamageData.defenceList.Length; j++)
			{
				text += heroDamageData.notLDefenceList[j];
				if (j == heroDamageData.notLDefenceList.Length - 1)
				{
					text = text + "+ユーザー防御力) ÷ モンスター数=" + heroDamageData.notLDefence;
				}
				else
				{
					text += "+";
				}
			}
		}
		return text;
	}

	/// <summary>
	/// Returns two formula blocks separated by a blank line: the first uses the passive values and
	/// ends in damage, the second uses the notL values and ends in notLDamage. ran is printed with
	/// two decimals, so 1.2 shows as "1.20". The hero branch under an enemy cast shows a single
	/// defence term times ran, with no defence multiplier or additive. Any other case returns an
	/// empty string.
	/// </summary>
	private string CreateDamgeString(MonsterModel model)
	{
		string text = string.Empty;
		DebugDamageData debugDamageData = null;
		MonsterModelData.PartyGroup group = model.Group;
		if (group != MonsterModelData.PartyGroup.Hero_e)
		{
			if (group == MonsterModelData.PartyGroup.Enemy_e)
			{
				if (this.battleQuest.GetSkillGroup() == MonsterModelData.PartyGroup.Hero_e && this.battleQuest.CheckSkillTargetModel(model))
				{
					debugDamageData = model.damageData;
					text = string.Concat(new object[]
					{
						"(",
						debugDamageData.attack,
						"+(",
						debugDamageData.attack,
						"×",
						debugDamageData.addAMagni,
						") + ",
						debugDamageData.addAttack,
						")-(",
						debugDamageData.defence,
						"+(",
						debugDamageData.defence,
						"×",
						debugDamageData.addDMagni,
						") + ",
						debugDamageData.addDefence,
						")×",
						debugDamageData.ran.ToString("F2"),
						"\n=",
						debugDamageData.damage
					});
					string str = text;
					text = string.Concat(new object[]
					{
						str,
						"\n\n(",
						debugDamageData.attack,
						"+(",
						debugDamageData.attack,
						"×",
						debugDamageData.notLAMagni,
						") + ",
						debugDamageData.notLAddAttack,
						")-(",
						debugDamageData.defence,
						"+(",
						debugDamageData.defence,
						"×",
						debugDamageData.notLDMagni,
						") + ",
						debugDamageData.notLAddDefence,
						")×",
						debugDamageData.ran.ToString("F2"),
						"\n=",
						debugDamageData.notLDamage
					});
				}
			}
		}
		else if (this.battleQuest.GetSkillGroup() == MonsterModelData.PartyGroup.Enemy_e)
		{
			debugDamageData = this.battleQuest.GetHeroDamageData();
			text = string.Concat(new object[]
			{
				"(",
				debugDamageData.attack,
				"+(",
				debugDamageData.attack,
				"×",
				debugDamageData.addAMagni,
				") + ",
				debugDamageData.addAttack,
				")-(",
				debugDamageData.defence,
				"×",
				debugDamageData.ran.ToString("F2"),
				")\n=",
				debugDamageData.damage
			});
			string str2 = text;
			text = string.Concat(new object[]
			{
				str2,
				"\n\n(",
				debugDamageData.attack,
				"+(",
				debugDamageData.attack,
				"×",
				debugDamageData.notLAMagni,
				") + ",
				debugDamageData.notLAddAttack,
				")-(",
				debugDamageData.notLDefence,
				"×",
				debugDamageData.ran.ToString("F2"),
				")\n=",
				debugDamageData.notLDamage
			});
		}
		return text;
	}

	private enum Atlas
	{
		Tex01_e,
		Max_e
	}

	/// <summary>
	/// Only Load_e and Idle_e are used by this class.
	/// </summary>
	public enum Phase
	{
		Stop_e,
		Load_e,
		Idle_e,
		Exit_e
	}
}
