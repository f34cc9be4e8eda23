namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// Line clears by number of lines; each value is the line count itself (typeFirst is a lock
	/// that clears nothing).
	/// </summary>
	public class LineClearMove
	{
		public enum Type
		{
			typeInvalid = -1,
			typeFirst = 0,
			typeNone = typeFirst,
			typeSingle,
			typeDouble,
			typeTriple,
			typeObnerix,
			typeCount,
		};

		public static bool IsALineClear(Type type)
		{
			return type >= Type.typeSingle;
		}
	}

	/// <summary>
	/// Special moves found when a piece locks after a rotation (T-spin corner rule). invalid is
	/// an ordinary lock, which the score calculator also reads as none.
	/// </summary>
	public class RotationSpecialMove
	{
		public enum Type
		{
			invalid = -1,
			none = invalid,
			first = 0,
			tSpin = first,
			miniTSpin,
			count,
		};
	}

	/// <summary>
	/// Combo state: first after a lock without a clear, bonus while clears follow each other.
	/// </summary>
	public class Combo
	{
		public enum Bonus
		{
			none = -1,
			first = 0,
			bonus,
		};
	}

	/// <summary>
	/// Back-to-back state of the difficult clears (four lines, T-spin clears).
	/// </summary>
	public class BackToBack
	{
		public enum Bonus
		{
			none = -1,
			first = 0,
			bonus,
		};
	}

	/// <summary>
	/// Slots of the marathon statistics table; end is the table size.
	/// </summary>
	public class MarathonStatsEnum
	{
		public enum Id
		{
			first = 0,
			points = first,
			endlessPoints,
			level,
			clearedLines,
			linesFromCascade,
			linesBonusFromTClub,
			backToBack,
			comboCount,
			maxComboStreak,
			numberOfSingle,
			numberOfDouble,
			numberOfTriple,
			numberOfObnerix,
			numberOfMiniTSpin,
			numberOfMiniTSpinAndSingle,
			numberOfTSpin,
			numberOfTSpinAndSingle,
			numberOfTSpinAndDouble,
			numberOfTSpinAndTriple,
			numberOfTotalTSpins,
			gameDurationInSec,
			end,
		};

		public static bool IsValid(Id id)
		{
			return id >= Id.first && id < Id.end;
		}
	}
}
