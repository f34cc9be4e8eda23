namespace DRASANEX.ObnerixCore
{
	public class ObnerixConstants
    {
	/*
	* CONSTANTS
	*==============
	*/
	
	// Obnerix constants.
	public const int kInvalidMinoGroupId = -1;
	public const int kInvalidMinoAdditionalInfo = -1;

	/// <summary>
	/// Per-table constants below; Rules hardcodes matching values instead of reading these.
	/// </summary>
	public const bool kUseBlitzScoring = true;

	public const int kObnerixPlayerCountMin = 1;
	public const int kObnerixPlayerCountMax = 5;

	
	public const int kObnerixInvalidStartingLevel = -1;
	public const int kObnerixStartLevel 				= 1;
	public const int kObnerixLastLevelToShowBanner	= 10;
	public const int kObnerixMaxLevelAvailableMarathonWithEndless = 16;
    public enum MinoInfoType {
		eMinoInfoTypeInvalid = -1,
		eMinoInfoTypeFirst = 0,
		eMinoInfoTypeMagic = eMinoInfoTypeFirst,
		eMinoInfoTypePowerUp,
		eMinoInfoTypeAnim,
		eMinoInfoTypeCount
	};

	/// <summary>
	/// The combo bonus and the back-to-back value are both 50 points.
	/// </summary>
	public const int   kComboBonus                    = 50; // B2B=50
	public const int   kObnerixPlusClearLinePoints     = 50;
	public const int	kMarathonSingleGoalPoints		= 1;	// 1
	public const int	kMarathonDoubleGoalPoints		= 3;	// 3
	public const int	kMarathonTripleGoalPoints		= 5;	// 5
	public const int	kMarathonObnerixGoalPoints		= 8;	// 8

	// New T-Spin scoring that includes allow n lines clear instead of one until goal in marathon reached
	// Level up is now based on line clear count and each type of t-spin value nbline cleared towards goal
	public const int	kMarathonTSpinNoLineGoalPoints		= 4; // 4
	public const int	kMarathonTSpinSingleLineGoalPoints	= 8; // 8
	public const int	kMarathonTSpinDoubleLineGoalPoints	= 12; // 12
	public const int	kMarathonTSpinTripleLineGoalPoints	= 16;// 16


	/// <summary>
	/// Rules.GetMarathonNumLinesToClear uses the same factor of 5 per level, so level 3 needs 15
	/// goal points.
	/// </summary>
	public const int	kMarathonVariableLinesToClearPerLevel	= 5;//5
	public const int	kMarathonFixedLinesToClearPerLevel		= 10;
	public const int	kMarathonMaxComboGoalPoints				= 5;//5
	public const int	kMarathonSpecialComboCount				= 10;
	public const int	kMarathonSpecialComboCountGoalPoints	= 4;

	public const int	kLastMarathonStartingLevelPlayed		= 1;
	
	public const int	kQueueTetriminoCount = 3;

	/// <summary>
	/// Gravity is stepped in 100 ms ticks.
	/// </summary>
	public const int	kGravityDeltaTimeMs = 100;

	/// <summary>
	/// Rows from 20 up to 39 lie above the skyline and are hidden.
	/// </summary>
	public const int	kRegularMatrixTotalRows = 40;
	public const int	kRegularMatrixTotalColumns = 10;

	public const int	kOneTouchOverlapLimit = 1;

	public const int	kMinoInTetrimino = 4;
	public const int	kMinoInLastAddedArray = 4;


	/// <summary>
	/// Core message ids start from 1000.
	/// </summary>
	public const int	kFirstObnerixCoreMessage = 1000;

	/// <summary>
	/// Replay size: 3600 events × 4 bytes = 14400 bytes, plus a 4-byte seed.
	/// </summary>
	public const int	kMaxReplayEvents = 3600; // Max number of events per replay
	public const int	kSizeOfReplayEvent = 4;	// size in bytes of each replay events
	public const int	kSizeOfReplaySeed = 4; // size in bytes of the sequence RNM



	// Matrix visible area
	public const int	kRegularMatrixVisibleRows = 20;
	public const int	kRegularMatrixVisibleColumns = 10;


	// Marathon : Line Clear limits per move
	public const int kMaxMarathonLineClear = 4;

	// Time to alert the player when he has only one input to select position 
	public const int kOneInputRemainingTimeToSelectPositionAlertMs = 2000;

	// Markov settings
    public const float kAIStepSizePercent = 0.4f;
    public const float kPlayerLowStackAPriori = 0.45f;
    public const float kPlayerObnerixAPriori = 0.45f;
    public const float kPlayerTspinAPriori = 0.05f;
    public const float kPlayerZTstackAPriori = 0.05f;
    public const float kPlayerMinimumLowStack = 0.05f;
    public const float kPlayerMinimumObnerix = 0;
    public const float kPlayerMinimumTspin = 0;
    public const float kPlayerMinimumZTstack = 0;

    };
}
