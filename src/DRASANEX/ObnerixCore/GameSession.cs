/*
 * Holds the settings of one game session as plain values behind paired getters and setters, with
 * no checks or side effects. The constructor's defaults are an invalid game type and gravity, no
 * players, starting level 1, one-input control on, no save file and not started. The marathon
 * builder reads the gravity, starting level and input mode from it. ResetSavedGame and
 * HasASavedFile are virtual hooks that do nothing or return false here, and InitializeStrategy
 * ignores its argument.
 */
namespace DRASANEX.ObnerixCore
{
	public class GameSession
	{
		public GameSession()
		{
			this.mGameType      = GameType.Variant.eVariantInvalid;
			this.mPlayerCount   = 0;
			this.mGravity       = GravityId.Type.invalid;
			this.mState         = GameSessionState.Id.first;
			this.mStartingLevel = 1;
			this.mIsUsingOneInputControl = true;
			this.mIsUsingSaveFile = false;
			this.mHasGameSessionStarted = false;
		}

		#region Virtual
		/// <summary>
		/// Empty in this class; a subclass override supplies the saved-game behaviour.
		/// </summary>
		public virtual void ResetSavedGame()
		{
		}
		#endregion;

		/// <summary>
		/// Does nothing, and the file name, null by default, is ignored.
		/// </summary>
		public void InitializeStrategy(string fileName = null)
		{
		}
		
		public void SetGameType(GameType.Variant type)
		{
			this.mGameType = type;
		}
		
		public GameType.Variant GetGameType()
		{
			return this.mGameType;
		}
		
		public void SetPlayerCount(int playerCount)
		{
			this.mPlayerCount = playerCount;
		}
		
		public int GetPlayerCount()
		{
			return this.mPlayerCount;
		}
		
		public void SetGravity(GravityId.Type gravity)
		{
			this.mGravity = gravity;
		}
		
		public GravityId.Type GetGravity()
		{
			return this.mGravity;
		}
		
		public void SetState(GameSessionState.Id state)
		{
			this.mState = state;
		}
		
		public GameSessionState.Id GetState()
		{
			return this.mState;
		}
		
		public void SetStartingLevel(int startingLevel)
		{
			this.mStartingLevel = startingLevel;
		}
		
		public int GetStartingLevel()
		{
			return this.mStartingLevel;
		}
		
		public void SetIsUsingOneInputControl(bool usingOneInputControls)
		{
			this.mIsUsingOneInputControl = usingOneInputControls;
		}
		
		public bool IsUsingOneInputControl()
		{
			return this.mIsUsingOneInputControl;
		}
		
		public void SetCurrentGameLoadedFromSaveFile(bool usingSaveFile)
		{
			this.mIsUsingSaveFile = usingSaveFile;
		}
		
		public bool IsCurrentGameLoadedFromSaveFile()
		{
			return this.mIsUsingSaveFile;
		}

		/// <summary>
		/// Always false in this class, so without an override no saved file is ever reported.
		/// </summary>
		public virtual bool HasASavedFile()
		{
			return false;
		}
		
		public void SetHasGameSessionStarted(bool hasGameSessionStarted)
		{
			this.mHasGameSessionStarted = hasGameSessionStarted;
		}
		
		public bool HasGameSessionStarted()
		{
			return this.mHasGameSessionStarted;
		}

		private GameType.Variant mGameType;
		private int mPlayerCount;
		private GravityId.Type mGravity;
		private GameSessionState.Id mState;
		private int mStartingLevel;
		private bool mIsUsingOneInputControl;
		private bool mIsUsingSaveFile;
		private bool mHasGameSessionStarted;
	}
}
