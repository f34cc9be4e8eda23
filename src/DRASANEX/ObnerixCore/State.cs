/*
 * Wraps an ObnerixCore.State value in a struct with the same names, for code that refers to the
 * states as ObnerixCore.State.xxx. Implicit conversions both ways and the mixed equality operators
 * let either form be assigned to or compared with the other without casts. The static fields are
 * created once and hold one wrapped value for each state.
 */
namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// The core's game state as the quest engine and the puzzle skills name it
	/// (ObnerixCore.State.xxx from DRASANEX.ObnerixQuest). It holds an ObnerixCore.State and
	/// converts to and from it, so both names can be mixed in assignments and comparisons.
	/// </summary>
	public struct State
	{
		/// <summary>
		/// This is the only data, so a copy of the struct is a copy of the state. default(State)
		/// holds the wrapped type's default, which need not be stateInvalid.
		/// </summary>
		private readonly ObnerixCore.State mValue;

		public State(ObnerixCore.State value)
		{
			mValue = value;
		}

		public static readonly State stateGenerate = new State(ObnerixCore.State.stateGenerate);
		public static readonly State stateFalling = new State(ObnerixCore.State.stateFalling);
		public static readonly State stateLock = new State(ObnerixCore.State.stateLock);

		public static readonly State stateIterate = new State(ObnerixCore.State.stateIterate);
		public static readonly State stateEliminate = new State(ObnerixCore.State.stateEliminate);
		public static readonly State stateGravitation = new State(ObnerixCore.State.stateGravitation);
		public static readonly State stateCompletion = new State(ObnerixCore.State.stateCompletion);

		public static readonly State stateIntroduction = new State(ObnerixCore.State.stateIntroduction);
		public static readonly State stateWaiting = new State(ObnerixCore.State.stateWaiting);
		public static readonly State stateReady = new State(ObnerixCore.State.stateReady);
		public static readonly State stateGameOver = new State(ObnerixCore.State.stateGameOver);
		public static readonly State stateCount = new State(ObnerixCore.State.stateCount);

		public static readonly State stateTopOut = new State(ObnerixCore.State.stateTopOut);
		public static readonly State statePause = new State(ObnerixCore.State.statePause);

		public static readonly State statePushLineStack = new State(ObnerixCore.State.statePushLineStack);
		public static readonly State stateReleaseLineStack = new State(ObnerixCore.State.stateReleaseLineStack);

		public static readonly State stateSkillCutIn = new State(ObnerixCore.State.stateSkillCutIn);
		public static readonly State statePuzzleSkill = new State(ObnerixCore.State.statePuzzleSkill);
		public static readonly State stateClear = new State(ObnerixCore.State.stateClear);

		public static readonly State stateInvalid = new State(ObnerixCore.State.stateInvalid);

		public static implicit operator ObnerixCore.State(State state)
		{
			return state.mValue;
		}

		/// <summary>
		/// Because this conversion is implicit, a plain ObnerixCore.State can be passed wherever
		/// this struct is expected.
		/// </summary>
		public static implicit operator State(ObnerixCore.State state)
		{
			return new State(state);
		}

		public static bool operator ==(State a, State b) { return a.mValue == b.mValue; }
		public static bool operator !=(State a, State b) { return a.mValue != b.mValue; }
		/// <summary>
		/// The mixed overloads compare the wrapped value directly, so comparing with either form
		/// gives the same result as comparing two wrapped values.
		/// </summary>
		public static bool operator ==(State a, ObnerixCore.State b) { return a.mValue == b; }
		public static bool operator !=(State a, ObnerixCore.State b) { return a.mValue != b; }
		public static bool operator ==(ObnerixCore.State a, State b) { return a == b.mValue; }
		public static bool operator !=(ObnerixCore.State a, State b) { return a != b.mValue; }

		public override bool Equals(object obj)
		{
			// Boxed values of either type compare by the wrapped value. Anything else, including
			// null, is unequal.
			if (obj is State)
			{
				return ((State)obj).mValue == mValue;
			}
			if (obj is ObnerixCore.State)
			{
				return (ObnerixCore.State)obj == mValue;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Uses the integer of the wrapped value, so two wraps of the same state, which Equals
			// treats as equal, hash alike.
			return (int)mValue;
		}

		public override string ToString()
		{
			// Prints the wrapped value's name, not the struct type's name.
			return mValue.ToString();
		}
	}
}
