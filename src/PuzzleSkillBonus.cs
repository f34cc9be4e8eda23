/*
 * On each frame, reads the total bonus percent from ObnerixMain and shows it in the label as an
 * attack multiplier, or clears the label when the bonus is zero or less.
 */
using UnityEngine;
public class PuzzleSkillBonus : MonoBehaviour
{
	private ObnerixMain _obnerixMain;
	public int _attackBonus;
	private UILabel _label;
	private void Start()
	{
		this._label = base.gameObject.GetComponent<UILabel>();
	}
	private void Update()
	{
		this._obnerixMain = ObnerixMainAccessor.Main;
		if (this._obnerixMain != null)
		{
			// When no ObnerixMain exists the last known bonus is kept and shown.
			this._attackBonus = this._obnerixMain.GetTotalBonusPercent();
		}
		if (this._attackBonus > 0)
		{
			// Example: a bonus of 25 gives 25 / 100 + 1 = 1.25, formatted as "1.25".
			this._label.text = "攻撃力 x" + ((float)this._attackBonus / 100f + 1f).ToString(".00") + "倍";
		}
		else
		{
			this._label.text = string.Empty;
		}
	}
}
