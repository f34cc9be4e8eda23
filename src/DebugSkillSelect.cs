/*
 * Drives a debug scene that fires one skill from a chosen unit and shows the outcome. AwakeScene
 * loads the atlas and skill data and builds the UI from the static parts table. After that, the
 * phase field gates every click: Load_e becomes Idle_e on the first update, and Idle_e accepts
 * caster selection and firing. A successful fire moves to Skill_e, TestEnd moves to SkillResult_e,
 * and SkillResultEnd or the closing of an error dialog returns to Idle_e. The public battle and
 * result fields must be assigned from outside before clicks reach them, and the parent object from
 * getIO receives the RemoveResult and BackSelectMonster messages.
 */
using System;
public class DebugSkillSelect : DebugTestSelectBase
{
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

	private enum Atlas
	{
		Tex01_e,

		Max_e
	}

	/// <summary>
	/// Each button carries the name of a click handler of this class, and CreateUI finds parts by
	/// these names under uiOffset. The player and enemy handlers also parse the slot number from
	/// the name after the PlayerBtn or EnemyBtn prefix, so renaming a part must keep all three in
	/// step. RandomFlgTxt starts as ON.
	/// </summary>
	private static readonly UILayoutBuilder.UIPartsItem[] m_debugUIParts = new UILayoutBuilder.UIPartsItem[]
	{
		new UILayoutBuilder.UIPartsButton("PlayerBtn0", 12f, 300f, 50f, 1, 0, "btn03", "btn04", "OnClickPlayer"),
		new UILayoutBuilder.UIPartsText("PlayerTxt0", 26f, 310f, 40.5f, 1, UnityEngine.Color.white, "Player1"),
		new UILayoutBuilder.UIPartsButton("PlayerBtn1", 135f, 300f, 50f, 1, 0, "btn03", "btn04", "OnClickPlayer"),
		new UILayoutBuilder.UIPartsText("PlayerTxt1", 149f, 310f, 40.5f, 1, UnityEngine.Color.white, "Player2"),
		new UILayoutBuilder.UIPartsButton("PlayerBtn2", 260f, 300f, 50f, 1, 0, "btn03", "btn04", "OnClickPlayer"),
		new UILayoutBuilder.UIPartsText("PlayerTxt2", 274f, 310f, 40.5f, 1, UnityEngine.Color.white, "Player3"),
		new UILayoutBuilder.UIPartsButton("PlayerBtn3", 385f, 300f, 50f, 1, 0, "btn03", "btn04", "OnClickPlayer"),
		new UILayoutBuilder.UIPartsText("PlayerTxt3", 399f, 310f, 40.5f, 1, UnityEngine.Color.white, "Player4"),
		new UILayoutBuilder.UIPartsButton("PlayerBtn4", 510f, 300f, 50f, 1, 0, "btn03", "btn04", "OnClickPlayer"),
		new UILayoutBuilder.UIPartsText("PlayerTxt4", 522f, 310f, 40.5f, 1, UnityEngine.Color.white, "Friend"),

		new UILayoutBuilder.UIPartsButton("EnemyBtn0", 12f, 365f, 50f, 1, 0, "btn03", "btn04", "OnClickEnemy"),
		new UILayoutBuilder.UIPartsText("EnemyTxt0", 26f, 375f, 40.5f, 1, UnityEngine.Color.white, "Enemy1"),
		new UILayoutBuilder.UIPartsButton("EnemyBtn1", 135f, 365f, 50f, 1, 0, "btn03", "btn04", "OnClickEnemy"),
		new UILayoutBuilder.UIPartsText("EnemyTxt1", 149f, 375f, 40.5f, 1, UnityEngine.Color.white, "Enemy2"),
		new UILayoutBuilder.UIPartsButton("EnemyBtn2", 260f, 365f, 50f, 1, 0, "btn03", "btn04", "OnClickEnemy"),
		new UILayoutBuilder.UIPartsText("EnemyTxt2", 274f, 375f, 40.5f, 1, UnityEngine.Color.white, "Enemy3"),
		new UILayoutBuilder.UIPartsButton("EnemyBtn3", 385f, 365f, 50f, 1, 0, "btn03", "btn04", "OnClickEnemy"),
		new UILayoutBuilder.UIPartsText("EnemyTxt3", 399f, 375f, 40.5f, 1, UnityEngine.Color.white, "Enemy4"),
		new UILayoutBuilder.UIPartsButton("EnemyBtn4", 510f, 365f, 50f, 1, 0, "btn03", "btn04", "OnClickEnemy"),
		new UILayoutBuilder.UIPartsText("EnemyTxt4", 522f, 375f, 40.5f, 1, UnityEngine.Color.white, "Enemy5"),

		new UILayoutBuilder.UIPartsText("ModelName", 320f, 450f, 40.5f, 1, UnityEngine.Color.white, "スキル発動者 Player1"),

		new UILayoutBuilder.UIPartsButton("FireBtn1", 510f, 800f, 50f, 1, 0, "btn03", "btn04", "OnClickFire"),
		new UILayoutBuilder.UIPartsText("FireTxt1", 545f, 810f, 40.5f, 1, UnityEngine.Color.white, "発動"),
		new UILayoutBuilder.UIPartsButton("BackBtn1", 12f, 800f, 50f, 1, 0, "btn03", "btn04", "OnClickBack"),
		new UILayoutBuilder.UIPartsText("BackTxt1", 47f, 810f, 40.5f, 1, UnityEngine.Color.white, "戻る"),

		new UILayoutBuilder.UIPartsButton("ConditionClearBtn", 152f, 800f, 50f, 1, 0, "btn03", "btn04", "OnClickConditionClear"),
		new UILayoutBuilder.UIPartsText("ConditionClearTxt", 172f, 810f, 40.5f, 1, UnityEngine.Color.white, "クリア"),

		new UILayoutBuilder.UIPartsButton("RandomFlgBtn", 292f, 800f, 50f, 1, 0, "btn03", "btn04", "OnClickRandomFlg"),
		new UILayoutBuilder.UIPartsText("RandomFlgTxt", 350f, 825f, 40.5f, 1, UnityEngine.Color.white, "ON")
	};

	/// <summary>
	/// Indexed by the Atlas enum; its length of 1 matches Max_e.
	/// </summary>
	private UIAtlas[] m_tbleAtlas = new UIAtlas[1];

	public DebugSkillSelect.Phase phase;

	private UnityEngine.GameObject ui;
	private UnityEngine.GameObject parent;

	public DebugSkillBattle battle;
	public DebugSkillResult result;

	/// <summary>
	/// Loaded once in AwakeScene and used by OnClickFire to check the chosen skill's veffect value
	/// before firing.
	/// </summary>
	private BattleSkillData skillPerData;

	/// <summary>
	/// group and modelNum identify the caster picked with the player or enemy buttons and are
	/// passed to battle when firing.
	/// </summary>
	private MonsterModelData.PartyGroup group;
	private int modelNum;

	/// <summary>
	/// Keeps the last skill ID read from the dialog so SkillResultEnd can reopen the dialog with
	/// it.
	/// </summary>
	private int tmpInput;

	private UILabel modelName;
	private UILabel skillName;
	private UILabel skillWraning;

	private UILabel[] idLabel;

	private UnityEngine.GameObject[] heroBtn;
	private UnityEngine.GameObject[] heroTxt;

	private UnityEngine.GameObject[] enemyBtn;
	private UnityEngine.GameObject[] enemyTxt;

	private UnityEngine.GameObject condiClearBtn;
	private UnityEngine.GameObject condiClearTxt;

	private UnityEngine.GameObject ranFlgBtn;
	private UnityEngine.GameObject ranFlgTxt;
	private UILabel ranFlg;

	private DebugSkillDialog skillDialog;
	
	protected override void AwakeScene()
	{
		// The atlas and data are loaded before CreateUI, which hands the atlas table to the layout
		// builder and the dialog.
		m_tbleAtlas[(int)DebugSkillSelect.Atlas.Tex01_e] = (UIAtlas)SceneBase._resMng.LoadAtlas("DebugTex01");

		UnityEngine.GameObject obj = SceneBase._resMng.LoadObject("Sample/", "BattleSkillData") as UnityEngine.GameObject;
		this.skillPerData = obj.GetComponent<BattleSkillData>();
		
		this.CreateUI();
		this.phase = DebugSkillSelect.Phase.Load_e;
	}

	protected override void StartScene()
	{
		this.parent = this.getIO<UnityEngine.GameObject>();
	}

	protected override void UpdateScene()
	{
		switch (this.phase)
		{
			case DebugSkillSelect.Phase.Load_e:
				this.phase = DebugSkillSelect.Phase.Idle_e;
				break;

			case DebugSkillSelect.Phase.Idle_e:
				break;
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
		UILayoutBuilder uiLayout = new UILayoutBuilder();
		// The returned root is kept so DestroyScene can remove the whole layout.
		this.ui = uiLayout.buildUILayout(DebugSkillSelect.m_debugUIParts, this.m_tbleAtlas, this.gameObject);

		// モデル名
		this.modelName = this.ui.transform.Find("uiOffset/ModelName").gameObject.GetComponent<UILabel>();
		this.modelName.pivot = UIWidget.Pivot.Center;

		// ボタンを取得する
		this.heroBtn = new UnityEngine.GameObject[5];
		this.heroTxt = new UnityEngine.GameObject[5];

		this.enemyBtn = new UnityEngine.GameObject[5];
		this.enemyTxt = new UnityEngine.GameObject[5];

		// Each array holds five slots, matching PlayerBtn0 to PlayerBtn4 and EnemyBtn0 to
		// EnemyBtn4; Find returns null for a missing name, and .gameObject then throws.
		for (int i = 0; i < 5; i++)
		{
			this.heroBtn[i] = this.ui.transform.Find("uiOffset/PlayerBtn" + i).gameObject;
			this.heroTxt[i] = this.ui.transform.Find("uiOffset/PlayerTxt" + i).gameObject;

			this.enemyBtn[i] = this.ui.transform.Find("uiOffset/EnemyBtn" + i).gameObject;
			this.enemyTxt[i] = this.ui.transform.Find("uiOffset/EnemyTxt" + i).gameObject;
		}

		// 条件クリア
		this.condiClearBtn = this.ui.transform.Find("uiOffset/ConditionClearBtn").gameObject;
		this.condiClearTxt = this.ui.transform.Find("uiOffset/ConditionClearTxt").gameObject;

		this.ranFlgBtn = this.ui.transform.Find("uiOffset/RandomFlgBtn").gameObject;
		this.ranFlgTxt = this.ui.transform.Find("uiOffset/RandomFlgTxt").gameObject;
		// The same RandomFlgTxt part is kept both as an object for showing and hiding and as a
		// label whose text OnClickRandomFlg rewrites.
		this.ranFlg = this.ui.transform.Find("uiOffset/RandomFlgTxt").GetComponent<UILabel>();
		this.ranFlg.pivot = UIWidget.Pivot.Center;

		this.skillDialog = this.gameObject.AddComponent<DebugSkillDialog>();
		this.skillDialog.Init(this.ui, this.m_tbleAtlas[(int)DebugSkillSelect.Atlas.Tex01_e], SceneBase._guiMng);
		// The skill ID dialog starts at 1 and is recreated with the last fired ID in
		// SkillResultEnd.
		this.skillDialog.CreateDialog(1);
	}

	private void SetNumber(int tmp)
	{
		int num = tmp;
		// Writes tmp digit by digit from the rightmost label, one digit per label. With three
		// labels, 42 shows as 0 4 2 and 1234 as 2 3 4, dropping digits that do not fit.
		int i = this.idLabel.Length - 1;
		while (0 <= i)
		{
			this.idLabel[i].text = (num % 10).ToString();
			num /= 10;
			i--;
		}

		int id = tmp;
		SkillData.Info info = SkillData.GetSkill(id);
		if (info != null)
		{
			this.skillName.text = "スキル名: " + info.Name;

			// Bit 0x04 of useFlag decides whether the warning label shows; an unknown skill hides
			// it and shows a placeholder name.
			if ((info.useFlag & 0x04) != 0)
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

	public void SetVisibleBtn(int[] hero, int[] enemy)
	{
		// マスターのボタンの表示非表示
		for (int i = 0; i < hero.Length; i++)
		{
			// A zero entry hides a slot's button and text, and any other value shows them; each
			// array may hold at most five entries, the number of slots.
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

		// 敵のボタンの表示非表示
		for (int i = 0; i < enemy.Length; i++)
		{
			if (enemy[i] == 0)
			{
				VersionUtility.SetActive(this.enemyBtn[i], false);
				VersionUtility.SetActive(this.enemyTxt[i], false);
			}
			else
			{
				VersionUtility.SetActive(this.enemyBtn[i], true);
				VersionUtility.SetActive(this.enemyTxt[i], true);
			}
		}
	}

	public void SetVisibleOther(bool flag)
	{
		// These controls are hidden while a skill plays and shown again by SkillResultEnd.
		VersionUtility.SetActive(this.condiClearBtn, flag);
		VersionUtility.SetActive(this.condiClearTxt, flag);
		
		VersionUtility.SetActive(this.ranFlgBtn, flag);
		VersionUtility.SetActive(this.ranFlgTxt, flag);
	}


	// ---------- ボタン処理 ----------
	// プレイヤーボタン
	private void OnClickPlayer(UnityEngine.GameObject obj)
	{
		// In the result view the button passes its slot to the result object instead of picking a
		// caster.
		if (this.phase == DebugSkillSelect.Phase.SkillResult_e)
		{
			this.result.VisiblePlayer(int.Parse(obj.name.Substring(9)));
			return;
		}

		if (this.phase != DebugSkillSelect.Phase.Idle_e) return;

		this.group = MonsterModelData.PartyGroup.Hero_e;
		// Substring(9) drops the nine letters of PlayerBtn, so PlayerBtn3 gives slot 3, shown
		// one-based as Player4.
		this.modelNum = int.Parse(obj.name.Substring(9));

		this.modelName.text = "スキル発動者 Player" + (this.modelNum + 1);
	}

	// エネミーボタン
	private void OnClickEnemy(UnityEngine.GameObject obj)
	{
		if (this.phase == DebugSkillSelect.Phase.SkillResult_e)
		{
			this.result.VisibleEnemy(int.Parse(obj.name.Substring(8)));
			return;
		}

		if (this.phase != DebugSkillSelect.Phase.Idle_e) return;

		this.group = MonsterModelData.PartyGroup.Enemy_e;
		// Same scheme with the eight letters of EnemyBtn: EnemyBtn0 gives slot 0, shown as Enemy1.
		this.modelNum = int.Parse(obj.name.Substring(8));

		this.modelName.text = "スキル発動者 Enemy" + (this.modelNum + 1);
	}

	// 発動
	private void OnClickFire(UnityEngine.GameObject obj)
	{
		// From the result view, firing first asks the parent to remove the result and then fires
		// again without passing through Idle_e; in any other phase except Idle_e the click is
		// ignored.
		if (this.phase == DebugSkillSelect.Phase.SkillResult_e)
		{
			this.parent.SendMessage("RemoveResult");
		}
		else
		{
			if (this.phase != DebugSkillSelect.Phase.Idle_e) return;
		}

		// スキルIDを取得
		this.tmpInput = this.skillDialog.GetValue();
		SkillData.Info info = SkillData.GetSkill(this.tmpInput);

		// The skill must exist and pass skillPerData.CheckData, and the caster must pass
		// DebugCheckUseSkill. Either failure opens an error dialog in Dialog_e, and closing it
		// returns to Idle_e with the caster selection kept.
		if (info != null && this.skillPerData.CheckData(info.veffect) == true)
		{
			if (this.battle.DebugCheckUseSkill(this.group, this.modelNum) == true)
			{
				// DebugRecovery runs before DebugDoSkill on each fire; the dialog, side controls
				// and caster label are then hidden until SkillResultEnd brings them back.
				this.battle.DebugRecovery();
				this.battle.DebugDoSkill(this.group, this.modelNum, this.tmpInput);

				this.skillDialog.RemoveDialog();
				this.SetVisibleOther(false);
				VersionUtility.SetActive(this.modelName.gameObject, false);

				this.phase = DebugSkillSelect.Phase.Skill_e;
			}
			else
			{
				// ダイアログ表示 (はじめから選びなおし)
				this.phase = DebugSkillSelect.Phase.Dialog_e;
				this.sceneDialogBox("errMonsterDoesNotSet", new DialogBoxBase.OnFinish(this.DialogOnClick), null, new string[0]);
			}
		}
		else
		{
			// ダイアログ表示 (選びなおし)
			this.phase = DebugSkillSelect.Phase.Dialog_e;
			this.sceneDialogBox("errEffectDataDoesntExist", new DialogBoxBase.OnFinish(this.DialogOnClick), null, new string[]{ string.Empty });
		}
	}

	// 発動条件クリア
	public void OnClickConditionClear()
	{
		// Not gated by phase, so it acts in any state; battle must already be assigned.
		this.battle.DebugConditionClear();
	}

	// ランダム
	public void OnClickRandomFlg()
	{
		this.battle.DebugChangeRandomFlg();

		// The label reads the flag back from battle after the toggle, so it follows the battle's
		// state instead of flipping on its own.
		if (this.battle.GetRandomFlg() == true)
		{
			this.ranFlg.text = "ON";
		}
		else
		{
			this.ranFlg.text = "OFF";
		}
	}


	// ---------- スキル発動停止時に呼ばれる関数 ----------
	public override void TestEnd()
	{
		// From SkillResult_e, the player and enemy buttons act on the result view, and Fire or
		// Back leave it.
		this.phase = DebugSkillSelect.Phase.SkillResult_e;
	}

	public void SkillResultEnd()
	{
		// Restores what OnClickFire hid and reopens the dialog with the last ID before accepting
		// input again.
		this.skillDialog.CreateDialog(this.tmpInput);
		this.SetVisibleOther(true);
		VersionUtility.SetActive(this.modelName.gameObject, true);
		this.phase = DebugSkillSelect.Phase.Idle_e;
	}

	// ---------- 戻る ----------
	private void OnClickBack()
	{
		Debug.Log("ああああ " + this.phase);
		// Idle_e goes back to monster selection through the parent, and SkillResult_e restores the
		// selection UI before asking the parent to remove the result; other phases ignore the
		// button.
		switch (this.phase)
		{
			case DebugSkillSelect.Phase.Idle_e:
				this.parent.SendMessage("BackSelectMonster");
				break;

			case DebugSkillSelect.Phase.SkillResult_e:
				this.SkillResultEnd();
				this.parent.SendMessage("RemoveResult");
				break;
		}
	}
	// ---------- ダイアログ ----------
	protected void DialogOnClick(DialogBoxBase instance, string key, int buttonIdx)
	{
		// Any button of an error dialog returns the scene to Idle_e.
		this.phase = DebugSkillSelect.Phase.Idle_e;
	}
}
