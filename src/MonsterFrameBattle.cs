/*
 * Battle-screen frame that shows how close the bound MonsterModel's skill is to being ready, as a
 * fill gauge plus either a skill icon or a remaining-turn count. AwakeFrame fetches the gauge and
 * resets the state, and InitSkillGauge binds a model and picks its icon. SetTime, SubTime and
 * Clear change the model's skill time, then refresh the gauge and the icon or label, in that
 * order. isSE records whether the ready sound has played and is cleared on rebinding and on Clear,
 * and icon data problems go into Error instead of being thrown.
 */
using UnityEngine;

/**
 * 戦闘画面のモンスターフレーム.
 * 味方モンスター(MonsterModel)のスキルの溜まり具合をゲージとターン数で表示し、
 * ターン経過でスキル時間を進めます.
 */
public class MonsterFrameBattle : MonsterFrame
{
	/**
	 * データチェックのエラー.
	 */
	public enum ErrorCode
	{
		None_e,						//!< エラーなし.
		InvalidSkillIcon_e,			//!< スキルアイコンの番号が範囲外.
		SkillIconNotFound_e,		//!< スキルアイコンがアトラスにない.
	}

	// スキルアイコンのスプライト名(2桁のアイコン番号を付ける)
	const string SKILL_ICON_FORMAT = "small_bg_{0:00}";
	/// <summary>
	/// Ids above this would not fit the two-digit sprite name, so SetSkillIcon rejects them.
	/// </summary>
	const int SKILL_ICON_MAX = 99;

	MonsterModel		model			= null;					//!< 表示しているモンスター.
	UIFilledSprite		gauge			= null;					//!< スキルゲージ.
	int					skillIconId		= 0;					//!< スキルアイコンの番号(0はなし).
	bool				isSE			= false;				//!< スキルが溜まった音を鳴らしたか.
	bool				isTurnLabel		= true;					//!< 残りターン数を表示するか.
	ErrorCode			error			= ErrorCode.None_e;		//!< データチェックの結果.

	/**
	 *	戦闘用の初期化(生成直後、非表示にする前に呼ぶ).
	 */
	public void AwakeFrame()
	{
		CallInitialize();
		gauge = getWidget<UIFilledSprite>("SkillGauge");
		model = null;
		skillIconId = 0;
		isSE = false;
		error = ErrorCode.None_e;
		FrameViewMode = ViewMode.battle_e;
	}

	/**
	 *	モンスターを結び付けてゲージを初期化する.
	 */
	public void InitSkillGauge(MonsterModel monsterModel)
	{
		model = monsterModel;
		isSE = false;
		if(null != model) {
			SkillData.Info skill = SkillData.GetSkill(model.SkillID);
			if(null != skill) {
				// The icon is changed only when the skill record is found.
				SetSkillIcon(skill.skillIcon);
			}
		}
		UpdateSkillGuage();
		SkillIconSwitching();
	}

	/**
	 *	結び付いているモンスターのモデル名(なければnull).
	 */
	public string GetModelName()
	{
		return (null != model) ? model.name : null;
	}

	/**
	 *	ゲージの量を直接設定する.
	 */
	public void SetFillAmount(float amount)
	{
		if(null == gauge) {
			// The gauge is fetched lazily, so this also works if it is called before AwakeFrame.
			gauge = getWidget<UIFilledSprite>("SkillGauge");
		}
		if(gauge) {
			gauge.fillAmount = Mathf.Clamp01(amount);
		}
	}

	/**
	 *	スキル時間からゲージを更新する(毎フレーム).
	 */
	public void UpdateSkillGuage()
	{
		// A monster without a skill timer always shows an empty gauge.
		if(null == model || !model.IsSkillTimeMax) {
			SetFillAmount(0.0f);
			return;
		}
		float max = model.CalcSkillTimeMax();
		// Guards the division below: with a non-positive maximum, the gauge is simply full or
		// empty depending on IsSkillMax.
		if(max <= 0.0f) {
			SetFillAmount(model.IsSkillMax() ? 1.0f : 0.0f);
			return;
		}
		// The fill rises as SkillTime counts down; for example, a max of 4 and a SkillTime of 1
		// give 1 - 0.25 = 0.75.
		SetFillAmount(1.0f - model.SkillTime / max);
	}

	/**
	 *	スキルが溜まっているか.
	 */
	public bool IsMax()
	{
		return null != model && model.IsSkillMax();
	}

	/**
	 *	スキルが溜まった音を鳴らしたか.
	 */
	public bool IsSE
	{
		get { return isSE; }
		set { isSE = value; }
	}

	/**
	 *	スキルが溜まった音の再生チャンネル.
	 */
	public int GetSeIndex()
	{
		return (null != model) ? model.SeIndex : 0;
	}

	/**
	 *	スキル時間を設定する(中断からの再開).
	 */
	public void SetTime(float time)
	{
		if(null == model) {
			return;
		}
		model.SetSkillTime(time);
		UpdateSkillGuage();
		SkillIconSwitching();
	}

	/**
	 *	ターン経過でスキル時間を進める.
	 */
	public void SubTime(float delta)
	{
		if(null == model) {
			return;
		}
		model.SubSkillTime(delta);
		UpdateSkillGuage();
		SkillIconSwitching();
	}

	/**
	 *	スキルの使用回数を数える.
	 */
	public void AddUseSkillCount(MonsterModel monsterModel)
	{
		// Only the bound model is counted; passing any other model does nothing.
		if(null == model || model != monsterModel) {
			return;
		}
		model.AddUseSkillCount();
	}

	/**
	 *	スキルを使ったのでスキル時間を戻す.
	 *	@return		このフレームのモンスターならtrue.
	 */
	public bool Clear(MonsterModel monsterModel)
	{
		if(null == model || model != monsterModel) {
			return false;
		}
		model.ResetSkillTime();
		isSE = false;
		Emission = false;
		UpdateSkillGuage();
		SkillIconSwitching();
		return true;
	}

	/**
	 *	スキルアイコンを設定する.
	 */
	public void SetSkillIcon(int iconId)
	{
		skillIconId = iconId;
		// An out-of-range id is recorded as an error and reset to 0, so the icon stays hidden and
		// spriteName is left unchanged.
		if(iconId < 0 || SKILL_ICON_MAX < iconId) {
			error = ErrorCode.InvalidSkillIcon_e;
			skillIconId = 0;
			return;
		}
		if(null == skillIcon) {
			return;
		}
		skillIcon.spriteName = string.Format(SKILL_ICON_FORMAT, iconId);
		// アトラスがあるのにスプライトがなければデータの誤り
		if(0 < iconId && null != skillIcon.atlas && null == skillIcon.sprite) {
			error = ErrorCode.SkillIconNotFound_e;
		}
	}

	/**
	 *	スキルが溜まっていればアイコン、溜まっていなければ残りターン数を表示する.
	 */
	public void SkillIconSwitching()
	{
		bool hasTimer = null != model && model.IsSkillTimeMax;
		bool ready = IsMax();
		if(skillIcon) {
			// The icon shows only when the skill is ready and a positive icon id is set.
			skillIcon.enabled = ready && 0 < skillIconId;
		}
		if(turnLabel) {
			// The turn label shows only while a timer is counting down. Its text is still updated
			// when hidden, so it is correct once shown; a SkillTime of 2.3 displays "3".
			turnLabel.enabled = isTurnLabel && hasTimer && !ready;
			if(hasTimer) {
				turnLabel.text = Mathf.CeilToInt(model.SkillTime).ToString();
			}
		}
	}

	/**
	 *	残りターン数の表示を切り替える.
	 */
	public void SetVisibleTurnLabel(bool visible)
	{
		isTurnLabel = visible;
		SkillIconSwitching();
	}

	/**
	 *	データチェックの結果.
	 */
	public ErrorCode Error
	{
		get { return error; }
	}

	/**
	 *	フレームを隠す.
	 */
	public bool Hide
	{
		get { return !gameObject.activeSelf; }
		// Setting Hide to true deactivates the frame's GameObject.
		set { VersionUtility.SetActive(gameObject, !value); }
	}
}
