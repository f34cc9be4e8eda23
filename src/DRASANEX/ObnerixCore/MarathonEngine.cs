using DRASANEX.Messaging;
using UnityEngine;

namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// The marathon variant of the core. Every override defers entirely to the base engine.
	/// </summary>
	public class MarathonEngine : ObnerixCore
	{
		public MarathonEngine() : base()
		{
		}

		// Called by the ObnerixEngine for msg processing.
		public override bool HandleGameAction(uint messageId, object pMessage)
		{	
			bool ret = false;
			return ret || base.HandleGameAction(messageId, pMessage);
		}

		public override bool CanHandleGameAction(uint messageId)
		{	
			bool ret = false;
			return ret || base.CanHandleGameAction(messageId);
		}

		// Given the state, execute proper function.
		protected override State Iterate(int totalTimeMs, int deltaTimeMs)
		{
			return base.Iterate(totalTimeMs, deltaTimeMs);
		}
		
		// Given the state, completion.
		protected override State Completion(int totalTimeMs, int deltaTimeMs)
		{
			return base.Completion(totalTimeMs, deltaTimeMs);
		}
		
		// Given the state, gravity.
		protected override State Gravitation(int totalTimeMs, int deltaTimeMs)
		{
			return base.Gravitation(totalTimeMs, deltaTimeMs);
		}
		
		// Reset to initial state.
		protected override void Reset()
		{
			base.Reset();
		}
	}
	
	public class MarathonEngineBuilder 
	{
		public MarathonEngineBuilder()
		{}
		
		/// <summary>
		/// The number of coins and the free power-ups argument are not used in the build.
		/// </summary>
		public virtual ObnerixEngine Build(GameSession gameSession, int numberOfCoins, bool arePowerUpFree)
		{
			MarathonEngine marathon = new MarathonEngine();
			
			// Grouped matrix, 10 columns by 40 rows. Cascade and normal gravity cast the matrix to
			// GroupMatrix, so a grouped matrix is required.
			Matrix matrix = MatrixFactory.Create(10, 40, true);
			marathon.Matrix = matrix;
			
			// Set up to deploy Tetriminos in the Matrix
			TetriminoManager tetriminoManager = new TetriminoManager(matrix);
			marathon.TetriminoManager = tetriminoManager;
			
			// Set up gravity
			IGravityImpl gravityImpl = GravityFactory.Create(gameSession.GetGravity(), 
			                                         matrix.GetNumColumns(), 
			                                         matrix.GetNumRows());            
			marathon.Gravity.SetImpl(gravityImpl);
			
			// Creating the bag needs the engine's ObnerixRandom, so the bag must exist before the
			// queue that draws from it.
			marathon.TetriminoBag = new TetriminoBag(marathon.ObnerixRandom);
			
			// Set up Tetrimino queue
			TetriminoQueue tetriminoQueue = new TetriminoQueue(marathon.TetriminoBag, 3);
			marathon.Queue = tetriminoQueue;
			
			// TETRIMINO HOLD
			TetriminoHold tetriminoHold = new TetriminoHold();
			marathon.Hold = tetriminoHold;
			
			// Set up termination test
			ObnerixEndOfGame eog = new ObnerixMarathonEndLess();

			// Set up goal system
			ObnerixGoalSystem gs = new ObnerixVariableMode();
			ObnerixLineGoal goal = new MarathonLineGoal(eog, gs, gameSession.GetStartingLevel());
			
			// Set up game statistics
			GameStatistics gs1 = new MarathonGameStatistics();
			// The second argument is the inverse of one-input control, so that flag is true only
			// for generic controls.
			ObnerixScore ts = ObnerixScore.Build(goal, gs1, !gameSession.IsUsingOneInputControl(), true, true);
			marathon.ScoreSystem = ts;

			// Set up the iteration timer
			marathon.ObnerixTimer = new ObnerixTimer(ObnerixCoreMessage.Id.eIdTimerTick,		
            	                                         1000,
            	                                         ObnerixCoreMessage.Id.eIdUndefined,
            	                                         0,
            	                                         0);

			// One-input control also installs the AI move selectors. Generic controls get only the
			// falling state.
			if (gameSession.IsUsingOneInputControl())
			{
				marathon.FallingState = new OneInputControlFallingState(marathon, false);
				marathon.AIMoveSelector = new AIMarathonMoveSelector(marathon);
				marathon.AISearchMoveSelector = new DRASANEX.ObnerixAI.AISearchMoveSelector(marathon);
			}
			else
			{
				marathon.FallingState = new GenericFallingState(marathon, true);
			}
			
			return marathon;
		}
	}
}
