using DRASANEX.ObnerixCore;

/// <summary>
/// 猛攻コンボ: the leader's AGGRESSIVE condition; the streak goes on while each line fix clears
/// two lines or more, and any smaller clear ends it.
/// </summary>
public class AggressiveCombo : LineClearCombo
{
	public AggressiveCombo()
	{
		mSkillId = TeamCondition.AGGRESSIVE;
	}

	public AggressiveCombo(int combo, float rate)
	{
		mSkillId = TeamCondition.AGGRESSIVE;
		mCombo = combo;
		mTotalRate = rate;
	}

	protected override bool isContinueCombo( int numClearLine )
	{
		return ( 2 <= numClearLine );
	}

} // class AggressiveCombo
