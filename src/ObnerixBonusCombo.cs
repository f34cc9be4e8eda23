/*
 * Combo variant that checks the leader condition before touching the count and extends the run
 * only on a clear of exactly four lines.
 */
using DRASANEX.ObnerixCore;


public class ObnerixBonusCombo : LineClearCombo
{
	public ObnerixBonusCombo()
	{
		mSkillId = 65;
	}

	public ObnerixBonusCombo(int combo, float rate)
	{
		mSkillId = 65;
		mCombo = combo;
		mTotalRate = rate;
	}


	/// <summary>
	/// Each success adds the raw power rather than a table rate, and outRate reports only this
	/// step's power divided by 100. A miss returns -1 without resetting the run or filling
	/// outFaildRate.
	/// </summary>
	public override int updateCombo( TeamCondition leader, int numClearLine, out float outRate, out float outFaildRate )
	{
		outRate			= 0;
		outFaildRate	= 0;

		if ( leader.CheckCondition(SkillId, true) )
		{
			if ( isContinueCombo(numClearLine) ) {
				OnSuccess();

				if ( 0 < mCombo ) {
					float power = leader.GetTotalPower(SkillId);
					Debug.Log("LineClearCombo Combo=%d, TotalPower=%f", mCombo, power);
					mTotalRate += power;

					if ( MAX_COMBO < mTotalRate ) {
						mTotalRate = MAX_COMBO;
					}
					outRate = power / 100;
				}

				return 0;
			}


			return -1;
		}

		return -2;
	}


	protected override bool isContinueCombo( int numClearLine ) 
	{ 
		return (4 == numClearLine) ; 
	}

} // class ObnerixBonusCombo
