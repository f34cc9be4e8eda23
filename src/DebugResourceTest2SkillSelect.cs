/*
 * Runs a debug skill test screen. It offers five hero and five enemy slot buttons, a skill value
 * dialog and fire, back, condition-clear and random-flag buttons. In Idle_e the slot buttons pick
 * the caster. Fire checks the dialog's skill value against the skill table, the effect data and
 * the battle, runs the skill, hides the controls and waits in Skill_e. TestEnd then moves to
 * SkillResult_e, where slot buttons show that monster in the result view. Back or SkillResultEnd
 * restores the controls. The parent object is told to remove the result view or go back to monster
 * selection through SendMessage.
 */
using System;
using UnityEngine;

public class DebugResourceTest2SkillSelect : DebugTestSelectBase
{
	/// <summary>
	/// Handlers act only in Idle_e or SkillResult_e, so Dialog_e and Skill_e block slot, fire and
	/// back input until DialogOnClick or TestEnd changes the phase.
	/// </summary>
	public DebugResourceTest2SkillSelect.Phase phase;

	private UIAtlas[] m_tbleAtlas = new UIAtlas[1];

	private GameObject ui;

	private GameObject parent;

	/// <summary>
	/// battle and result are public and are not assigned in this class; both must be set before any
	/// button is clicked.
	/// </summary>
	public DebugResourceTest2Battle battle;

	public DebugResourceTest2Result result;

	/// <summary>
	/// Loaded from a prefab in AwakeScene and used by OnClickFire to check that a skill's effect
	/// data exists.
	/// </summary>
	private BattleSkillData skillPerData;

	private MonsterModelData.PartyGroup group;

	/// <summary>
	/// Slot of the chosen caster. It starts at 0, matching the initial "Player1" caption in the
	/// parts table.
	/// </summary>
	private int modelNum;

	/// <summary>
	/// The skill value last read from the dialog; SkillResultEnd reopens the dialog with it so the
	/// next test starts from the same value.
	/// </summary>
	private int tmpInput;

	private UILabel modelName;

	private UILabel skillName;

	private UILabel skillWraning;

	private UILabel[] idLabel;

	private GameObject[] heroBtn;

	private GameObject[] heroTxt;

	private GameObject[] enemyBtn;

	private GameObject[] enemyTxt;

	private GameObject condiClearBtn;

	private GameObject condiClearTxt;

	private GameObject ranFlgBtn;

	private GameObject ranFlgTxt;

	private UILabel ranFlg;

	private DebugSkillDialog skillDialog;

	/// <summary>
	/// Each button name carries its slot index after a fixed prefix that OnClickPlayer and
	/// OnClickEnemy cut off by length, so the prefixes must keep their lengths. The last string of
	/// each button entry names its click handler.
	/// </summary>
	private static readonly UILayoutBuilder.UIPartsItem[] m_debugUIParts = new UILayoutBuilder.UIPartsItem[]
	{
		new UILayoutBuilder.UIPartsButton("PlayerBtn0", 12f, 300f, 50f, 1, 0, "btn03", "btn04", "OnClickPlayer"),
		new UILayoutBuilder.UIPartsText("PlayerTxt0", 26f, 310f, 40.5f, 1, Color.white, "Player1"),
		new UILayoutBuilder.UIPartsButton("PlayerBtn1", 135f, 300f, 50f, 1, 0, "btn03", "btn04", "OnClickPlayer"),
		new UILayoutBuilder.UIPartsText("PlayerTxt1", 149f, 310f, 40.5f, 1, Color.white, "Player2"),
		new UILayoutBuilder.UIPartsButton("PlayerBtn2", 260f, 300f, 50f, 1, 0, "btn03", "btn04", "OnClickPlayer"),
		new UILayoutBuilder.UIPartsText("PlayerTxt2", 274f, 310f, 40.5f, 1, Color.white, "Player3"),
		new UILayoutBuilder.UIPartsButton("PlayerBtn3", 385f, 300f, 50f, 1, 0, "btn03", "btn04", "OnClickPlayer"),
		new UILayoutBuilder.UIPartsText("PlayerTxt3", 399f, 310f, 40.5f, 1, Color.white, "Player4"),
		new UILayoutBuilder.UIPartsButton("PlayerBtn4", 510f, 300f, 50f, 1, 0, "btn03", "btn04", "OnClickPlayer"),
		new UILayoutBuilder.UIPartsText("PlayerTxt4", 522f, 310f, 40.5f, 1, Color.white, "Friend"),
		new UILayoutBuilder.UIPartsButton("EnemyBtn0", 12f, 365f, 50f, 1, 0, "btn03", "btn04", "OnClickEnemy"),
		new UILayoutBuilder.UIPartsText("EnemyTxt0", 26f, 375f, 40.5f, 1, Color.white, "Enemy1"),
		new UILayoutBuilder.UIPartsButton("EnemyBtn1", 135f, 365f, 50f, 1, 0, "btn03", "btn04", "OnClickEnemy"),
		new UILayoutBuilder.UIPartsText("EnemyTxt1", 149f, 375f, 40.5f, 1, Color.white, "Enemy2"),
		new UILayoutBuilder.UIPartsButton("EnemyBtn2", 260f, 365f, 50f, 1, 0, "btn03", "btn04", "OnClickEnemy"),
		new UILayoutBuilder.UIPartsText("EnemyTxt2", 274f, 375f, 40.5f, 1, Color.white, "Enemy3"),
		new UILayoutBuilder.UIPartsButton("EnemyBtn3", 385f, 365f, 50f, 1, 0, "btn03", "btn04", "OnClickEnemy"),
		new UILayoutBuilder.UIPartsText("EnemyTxt3", 399f, 375f, 40.5f, 1, Color.white, "Enemy4"),
		new UILayoutBuilder.UIPartsButton("EnemyBtn4", 510f, 365f, 50f, 1, 0, "btn03", "btn04", "OnClickEnemy"),
		new UILayoutBuilder.UIPartsText("EnemyTxt4", 522f, 375f, 40.5f, 1, Color.white, "Enemy5"),
		new UILayoutBuilder.UIPartsText("ModelName", 320f, 450f, 40.5f, 1, Color.white, "スキル発動者 Player1"),
		new UILayoutBuilder.UIPartsButton("FireBtn1", 510f, 800f, 50f, 1, 0, "btn03", "btn04", "OnClickFire"),
		new UILayoutBuilder.UIPartsText("FireTxt1", 545f, 810f, 40.5f, 1, Color.white, "発動"),
		new UILayoutBuilder.UIPartsButton("BackBtn1", 12f, 800f, 50f, 1, 0, "btn03", "btn04", "OnClickBack"),
		new UILayoutBuilder.UIPartsText("BackTxt1", 47f, 810f, 40.5f, 1, Color.white, "戻る"),
		new UILayoutBuilder.UIPartsButton("ConditionClearBtn", 152f, 800f, 50f, 1, 0, "btn03", "btn04", "OnClickConditionClear"),
		new UILayoutBuilder.UIPartsText("ConditionClearTxt", 172f, 810f, 40.5f, 1, Color.white, "クリア"),
		new UILayoutBuilder.UIPartsButton("RandomFlgBtn", 292f, 800f, 50f, 1, 0, "btn03", "btn04", "OnClickRandomFlg"),
		new UILayoutBuilder.UIPartsText("RandomFlgTxt", 350f, 825f, 40.5f, 1, Color.white, "ON")
	};

	protected override void AwakeScene()
	{
		this.m_tbleAtlas[0] = SceneBase._resMng.LoadAtlas("DebugTex01");
		GameObject gameObject = SceneBase._resMng.LoadObject("Sample/", "BattleSkillData") as GameObject;
		this.skillPerData = gameObject.GetComponent<BattleSkillData>();
		this.CreateUI();
		this.phase = DebugResourceTest2SkillSelect.Phase.Load_e;
	}

	protected override void StartScene()
	{
		// The parent receives the RemoveResult and BackSelectMonster messages.
		this.parent = base.getIO<GameObject>();
	}

	protected override void UpdateScene()
	{
		DebugResourceTest2SkillSelect.Phase phase = this.phase;
		if (phase != DebugResourceTest2SkillSelect.Phase.Load_e)
		{
			if (phase == DebugResourceTest2SkillSelect.Phase.Idle_e)
			{
			}
		}
		else
		{
			this.phase = DebugResourceTest2SkillSelect.Phase.Idle_e;
		}
	}

	protected override void DestroyScene()
	{
		if (this.ui != null)
		{
			UnityEngine.Object.Destroy(this.ui);
		}
	}

	private void CreateUI()
	{
		UILayoutBuilder uILayoutBuilder = new UILayoutBuilder();
		this.ui = uILayoutBuilder.buildUILayout(DebugResourceTest2SkillSelect.m_debugUIParts, this.m_tbleAtlas, base.gameObject);
		this.modelName = this.ui.transform.Find("uiOffset/ModelName").gameObject.GetComponent<UILabel>();
		this.modelName.pivot = UIWidget.Pivot.Center;
		// Five slots each for heroes and enemies, matching PlayerBtn0-4 and EnemyBtn0-4 in the
		// parts table.
		this.heroBtn = new GameObject[5];
		this.heroTxt = new GameObject[5];
		this.enemyBtn = new GameObject[5];
		this.enemyTxt = new GameObject[5];
		for (int i = 0; i < 5; i++)
		{
			this.heroBtn[i] = this.ui.transform.Find("uiOffset/PlayerBtn" + i).gameObject;
			this.heroTxt[i] = this.ui.transform.Find("uiOffset/PlayerTxt" + i).gameObject;
			this.enemyBtn[i] = this.ui.transform.Find("uiOffset/EnemyBtn" + i).gameObject;
			this.enemyTxt[i] = this.ui.transform.Find("uiOffset/EnemyTxt" + i).gameObject;
		}
		this.condiClearBtn = this.ui.transform.Find("uiOffset/ConditionClearBtn").gameObject;
		this.condiClearTxt = this.ui.transform.Find("uiOffset/ConditionClearTxt").gameObject;
		this.ranFlgBtn = this.ui.transform.Find("uiOffset/RandomFlgBtn").gameObject;
		this.ranFlgTxt = this.ui.transform.Find("uiOffset/RandomFlgTxt").gameObject;
		this.ranFlg = this.ui.transform.Find("uiOffset/RandomFlgTxt").GetComponent<UILabel>();
		this.ranFlg.pivot = UIWidget.Pivot.Center;
		// The dialog is built inside the layout and opened with 1, the same call SkillResultEnd
		// later makes with the last fired value.
		this.skillDialog = base.gameObject.AddComponent<DebugSkillDialog>();
		this.skillDialog.Init(this.ui, this.m_tbleAtlas[0], SceneBase._guiMng);
		this.skillDialog.CreateDialog(1);
	}

	private void SetNumber(int tmp)
	{
		int num = tmp;
		for (int i = this.idLabel.Length - 1; i >= 0; i--)
		{
			this.idLabel[i].text = (num % 10).ToString();
			num /= 10;
		}
		SkillData.Info skill = SkillData.GetSkill(tmp);
		if (skill != null)
		{
			this.skillName.text = "スキル名: " + skill.Name;
			if ((skill.useFlag & 4) != 0)
			{
				VersionUtility.SetActive(this.skillWraning.gameObject, true);
			}
			else
			{
				VersionUtility.SetActive(this.skillWraning.gameObject, false);
			}
		}
		else
		{
			VersionUtility.SetActive(this.skillWraning.gameObject, false);
			this.skillName.text = "なし";
		}
	}

	/// <summary>
	/// An entry of 0 hides that slot's button and caption, and any other value shows them. Arrays
	/// longer than five run past the cached arrays and throw, while shorter ones leave the later
	/// slots as they were.
	/// </summary>
	public void SetVisibleBtn(int[] hero, int[] enemy)
	{
		for (int i = 0; i < hero.Length; i++)
		{
			if (hero[i] == 0)
			{
				VersionUtility.SetActive(this.heroBtn[i], false);
				VersionUtility.SetActive(this.heroTxt[i], false);
			}
			else
			{
				VersionUtility.SetActive(this.heroBtn[i], true);
				VersionUtility.SetActive(this.heroTxt[i], true);
			}
		}
		for (int j = 0; j < enemy.Length; j++)
		{
			if (enemy[j] == 0)
			{
				VersionUtility.SetActive(this.enemyBtn[j], false);
				VersionUtility.SetActive(this.enemyTxt[j], false);
			}
			else
			{
				VersionUtility.SetActive(this.enemyBtn[j], true);
				VersionUtility.SetActive(this.enemyTxt[j], true);
			}
		}
	}

	/// <summary>
	/// The clear and random-flag controls are shown or hidden together, and they are hidden while a
	/// skill runs.
	/// </summary>
	public void SetVisibleOther(bool flag)
	{
		VersionUtility.SetActive(this.condiClearBtn, flag);
		VersionUtility.SetActive(this.condiClearTxt, flag);
		VersionUtility.SetActive(this.ranFlgBtn, flag);
		VersionUtility.SetActive(this.ranFlgTxt, flag);
	}

	/// <summary>
	/// In Idle_e, picks a hero as caster. In SkillResult_e, shows that hero in the result view.
	/// "PlayerBtn" is nine characters, so "PlayerBtn3" gives slot 3, captioned Player4.
	/// </summary>
	private void OnClickPlayer(GameObject obj)
	{
		if (this.phase == DebugResourceTest2SkillSelect.Phase.SkillResult_e)
		{
			this.result.VisiblePlayer(int.Parse(obj.name.Substring(9)));
		}
		else if (this.phase == DebugResourceTest2SkillSelect.Phase.Idle_e)
		{
			this.group = MonsterModelData.PartyGroup.Hero_e;
			this.modelNum = int.Parse(obj.name.Substring(9));
			this.modelName.text = "スキル発動者 Player" + (this.modelNum + 1);
		}
	}

	/// <summary>
	/// "EnemyBtn" is eight characters, so "EnemyBtn0" gives slot 0, captioned Enemy1.
	/// </summary>
	private void OnClickEnemy(GameObject obj)
	{
		if (this.phase == DebugResourceTest2SkillSelect.Phase.SkillResult_e)
		{
			this.result.VisibleEnemy(int.Parse(obj.name.Substring(8)));
		}
		else if (this.phase == DebugResourceTest2SkillSelect.Phase.Idle_e)
		{
			this.group = MonsterModelData.PartyGroup.Enemy_e;
			this.modelNum = int.Parse(obj.name.Substring(8));
			this.modelName.text = "スキル発動者 Enemy" + (this.modelNum + 1);
		}
	}

	private void OnClickFire(GameObject obj)
	{
		// From SkillResult_e, first asks the parent to remove the result view and then falls
		// through to fire again, so a new test can start without pressing Back.
		if (this.phase == DebugResourceTest2SkillSelect.Phase.SkillResult_e)
		{
			this.parent.SendMessage("RemoveResult");
		}
		else if (this.phase != DebugResourceTest2SkillSelect.Phase.Idle_e)
		{
			return;
		}
		this.tmpInput = this.skillDialog.GetValue();
		SkillData.Info skill = SkillData.GetSkill(this.tmpInput);
		// Needs both a known skill and effect data for its veffect; a missing skill or missing
		// effect data opens an error dialog and sets Dialog_e.
		if (skill != null && this.skillPerData.CheckData(skill.veffect))
		{
			if (this.battle.DebugCheckUseSkill(this.group, this.modelNum))
			{
				// On every fire, recovery runs before the skill, and the controls are hidden only
				// after the skill is started.
				this.battle.DebugRecovery();
				this.battle.DebugDoSkill(this.group, this.modelNum, this.tmpInput);
				this.skillDialog.RemoveDialog();
				this.SetVisibleOther(false);
				VersionUtility.SetActive(this.modelName.gameObject, false);
				// Skill_e lasts until TestEnd is called.
				this.phase = DebugResourceTest2SkillSelect.Phase.Skill_e;
			}
			else
			{
				this.phase = DebugResourceTest2SkillSelect.Phase.Dialog_e;
				this.sceneDialogBox("errMonsterDoesNotSet", new DialogBoxBase.OnFinish(this.DialogOnClick), null, new string[0]);
			}
		}
		else
		{
			this.phase = DebugResourceTest2SkillSelect.Phase.Dialog_e;
			this.sceneDialogBox("errEffectDataDoesntExist", new DialogBoxBase.OnFinish(this.DialogOnClick), null, new string[]
			{
				string.Empty
			});
		}
	}

	/// <summary>
	/// There is no phase check here, but the button is hidden during a skill by
	/// SetVisibleOther(false).
	/// </summary>
	public void OnClickConditionClear()
	{
		this.battle.DebugConditionClear();
	}

	public void OnClickRandomFlg()
	{
		// The flag is read back after toggling so the label matches the battle's state.
		this.battle.DebugChangeRandomFlg();
		if (this.battle.GetRandomFlg())
		{
			this.ranFlg.text = "ON";
		}
		else
		{
			this.ranFlg.text = "OFF";
		}
	}

	/// <summary>
	/// After this, slot clicks go to the result view, and fire or back leave the result.
	/// </summary>
	public override void TestEnd()
	{
		this.phase = DebugResourceTest2SkillSelect.Phase.SkillResult_e;
	}

	/// <summary>
	/// Undoes what OnClickFire hid, reopens the dialog with the last fired value and returns to
	/// Idle_e.
	/// </summary>
	public void SkillResultEnd()
	{
		this.skillDialog.CreateDialog(this.tmpInput);
		this.SetVisibleOther(true);
		VersionUtility.SetActive(this.modelName.gameObject, true);
		this.phase = DebugResourceTest2SkillSelect.Phase.Idle_e;
	}

	/// <summary>
	/// In Idle_e, sends the parent back to monster selection. In SkillResult_e, restores the
	/// controls and removes the result view. Other phases ignore the click.
	/// </summary>
	private void OnClickBack()
	{
		DebugResourceTest2SkillSelect.Phase phase = this.phase;
		if (phase != DebugResourceTest2SkillSelect.Phase.Idle_e)
		{
			if (phase == DebugResourceTest2SkillSelect.Phase.SkillResult_e)
			{
				this.SkillResultEnd();
				this.parent.SendMessage("RemoveResult");
			}
		}
		else
		{
			this.parent.SendMessage("BackSelectMonster");
		}
	}

	/// <summary>
	/// Any dialog button returns to Idle_e, which lets the slot and fire buttons respond again.
	/// </summary>
	protected void DialogOnClick(DialogBoxBase instance, string key, int buttonIdx)
	{
		this.phase = DebugResourceTest2SkillSelect.Phase.Idle_e;
	}

	private enum Atlas
	{
		Tex01_e,
		Max_e
	}

	public enum Phase
	{
		Stop_e,
		Load_e,
		Idle_e,
		Dialog_e,
		Skill_e,
		SkillResult_e,
		Exit_e
	}
}
