/*
 * Tracks a run of consecutive line clears and turns it into a capped, accumulated bonus rate. Each
 * clear goes through updateCombo, and subclasses decide through isContinueCombo which clears
 * extend the run. The base isContinueCombo returns false, so a plain instance breaks the run on
 * every call. Combo and TotalRate persist between calls until a miss or OnFailed resets both.
 */
using DRASANEX.ObnerixCore;


public class LineClearCombo
{
	public const int MAX_COMBO = 9999;
	protected int			mSkillId;
	protected int			mCombo;
	protected float			mTotalRate;
	protected int			ACHIEVEMENT_BORDER = 4;

	public LineClearCombo()
	{
		reset();
	}


	protected static readonly float[] POWER_RATE = new float[]{ 0, 3, 5, 7, 10, 15, 20, 25, 30 };


	/// <summary>
	/// Returns 0 when the run continues, and -2 when it continues but the leader condition fails;
	/// the count has already gone up in that case. Returns -1 on a miss, putting the lost TotalRate
	/// in outFaildRate before resetting.
	/// </summary>
	public virtual int updateCombo( TeamCondition leader, int numClearLine, out float outRate, out float outFaildRate )
	{
		outRate			= 0;
		outFaildRate	= 0;

		if ( isContinueCombo(numClearLine) ) {
			OnSuccess();

			if ( !(leader.CheckCondition(SkillId, true)) ) {
				return -2;
			}

			float rate = 0;
			// NowCombo is one less than the count, so the first clear of a run adds nothing.
			// Example: on the third clear NowCombo is 2, the table gives 5, and a power of 2 adds
			// 10. NowCombo values past 8 reuse 30.
			if ( 0 < NowCombo ) {
				if ( NowCombo <= POWER_RATE.GetUpperBound(0) )
				{
					rate = POWER_RATE[NowCombo];
				}
				else {
					rate = POWER_RATE[POWER_RATE.GetUpperBound(0)];
				}

				float power = leader.GetTotalPower(SkillId);
				Debug.Log("LineClearCombo Combo=%d, rate=%f, TotalPower=%f", NowCombo, rate, power, (rate * power));
				rate *= power;

				mTotalRate += rate;

				if ( MAX_COMBO < mTotalRate ) {
					mTotalRate = MAX_COMBO;
				}

				rate = TotalRate / 100;
				outRate = rate;
			}

			return 0;
		}


		outFaildRate = TotalRate;
		OnFailed();

		return -1;
	}


	public virtual void OnFailed()
	{
		reset();
	}


	protected virtual bool isContinueCombo( int numClearLine ) { return false; }


	protected virtual void OnSuccess()
	{
		add(1);
	}


	protected void add( int value )
	{
		mCombo += value;
	}


	protected virtual void reset()
	{
		mCombo = 0;
		mTotalRate = 0;
	}


	//***************************

	public int SkillId {
		get { return mSkillId; }
	}

	public int Combo {
		get { return mCombo; }
	}

	public float TotalRate {
		get { return mTotalRate; }
	}

	public int NowCombo {
		get { return (mCombo - 1); }
	}

	public BattleInfo.LineComboData transformLineComboData()
	{
		BattleInfo.LineComboData ret = new BattleInfo.LineComboData();

		ret.skillId	= this.SkillId;
		ret.combo	= this.Combo;
		ret.rate	= this.TotalRate;

		return ret;
	}

} // class LineClearCombo

public class MiracleCombo : LineClearCombo
{
	private bool			mbFlag;


	public MiracleCombo()
	{
		mSkillId = 59;
	}

	public MiracleCombo(int combo, float rate)
	{
		mSkillId = 59;
		mCombo = combo;
		mTotalRate = rate;
	}

	public void OnLockCurrentTetrimino()
	{
		mbFlag = false;
	}

	/// <summary>
	/// Pays out TotalRate and resets when nothing has set the flag since OnLockCurrentTetrimino
	/// cleared it; otherwise returns 0.
	/// </summary>
	public float OnLineFix()
	{
		float addNum = 0;

		if ( !mbFlag )
		{
			addNum = TotalRate;
			OnFailed();
		}

		return addNum;
	}

	protected override bool isContinueCombo( int numClearLine )
	{
		return ( 1 <= numClearLine );
	}

	protected override void OnSuccess()
	{
		base.OnSuccess();
		mbFlag = true;

		// Counts the achievement on the fifth consecutive clear, when NowCombo equals 4.
		if ( NowCombo == ACHIEVEMENT_BORDER ) {
			AchievementCountManager.GetInstance().CountUp( "ren" );
		}
	}

	protected override void reset()
	{
		base.reset();
		mbFlag = false;
	}
} // class MiracleCombo
