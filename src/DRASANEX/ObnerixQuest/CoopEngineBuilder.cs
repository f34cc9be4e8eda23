/*
 * Builds a fully wired co-op engine. It creates the engine, then the matrix, tetrimino manager,
 * gravity, random-fed bag, skill manager, queue, hold, scoring, timer, AI selectors and falling
 * state, and assigns each to the engine. The order matters because later parts take earlier ones
 * as arguments: the queue needs the bag and the skill manager, and gravity reads the matrix size.
 * CreateEngine is virtual so that a subclass can supply another QuestEngine while the same wiring
 * is reused.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DRASANEX.ObnerixCore;
using DRASANEX.ObnerixAI;

namespace DRASANEX.ObnerixQuest
{
	public class CoopEngineBuilder
	{
		public CoopEngineBuilder() { }

		protected virtual QuestEngine CreateEngine()
		{
			return new CoopEngine();
		}

		public virtual ObnerixEngine Build(GameSession gameSession, int columns, int rows, int numberOfCoins, bool arePowerUpFree)
		{
			QuestEngine aEngine = CreateEngine();

			// The matrix gets twice the requested rows. For example, 28 becomes 56, and gravity
			// below reads this doubled count.
			QuestMatrix aMatrix = new QuestMatrix(columns, (2 * rows));
			aEngine.Matrix = aMatrix;

			QuestTetriminoManager aTetriminoManager = new QuestTetriminoManager(aMatrix);
			aEngine.TetriminoManager = aTetriminoManager;

			IGravityImpl gravityImpl = GravityFactory.Create(gameSession.GetGravity(), aMatrix.GetNumColumns(), aMatrix.GetNumRows());
			aEngine.Gravity.SetImpl(gravityImpl);

			// The TetriminoBag gets the engine's own random source, so the engine must construct
			// ObnerixRandom before the builder runs.
			aEngine.TetriminoBag = new TetriminoBag(aEngine.ObnerixRandom, TetriminoId.Type.typeM);

			PuzzleSkillManager aPuzzleSkillManager = new PuzzleSkillManager(aEngine);
			// The skill manager is initialized before the queue receives it.
			aPuzzleSkillManager.Initialize();
			aEngine.PuzzleSkillManager = aPuzzleSkillManager;

			// The queue uses the shared quest queue length of 3.
			QuestTetriminoQueue aQueue = new QuestTetriminoQueue(aEngine.TetriminoBag, QuestConstants.kQueueTetriminoCount, aEngine.PuzzleSkillManager);
			aEngine.Queue = aQueue;

			TetriminoHold aHold = new TetriminoHold();
			aEngine.Hold = aHold;

			ObnerixEndOfGame aEndOfGame = new ObnerixMarathonEndLess();
			ObnerixGoalSystem aGoalSystem = new ObnerixVariableMode();
			ObnerixLineGoal aLineGoal = new MarathonLineGoal(aEndOfGame, aGoalSystem, gameSession.GetStartingLevel());
			GameStatistics gameStatistics = new MarathonGameStatistics();
			// The flag passed is the inverse of one-input control.
			ObnerixScore aScore = ObnerixScore.Build(aLineGoal, gameStatistics, !gameSession.IsUsingOneInputControl(), true, true);
			aEngine.ScoreSystem = aScore;

			aEngine.ObnerixTimer = new ObnerixTimer(ObnerixCoreMessage.Id.eIdTimerTick, 1000);
			aEngine.AIMoveSelector = new AISimpleMoveSelector(aEngine);
			aEngine.AISearchMoveSelector = new AISearchMoveSelector(aEngine);

			bool canTetriminoFall = true;
			// Falling can only be switched off in debug builds, and only when a Configure instance
			// exists with isStopFallingMino set.
			if (Debug.isDebugBuild)
			{
				Configure config = AccessInstance<Configure>.access();
				if (null != config && config.isStopFallingMino)
				{
					canTetriminoFall = false;
				}
			}

			// The falling state implementation follows the session's control scheme. Both kinds
			// get the same fall flag.
			if (gameSession.IsUsingOneInputControl())
			{
				aEngine.FallingState = new OneInputControlFallingState(aEngine, canTetriminoFall);
			}
			else
			{
				aEngine.FallingState = new GenericFallingState(aEngine, canTetriminoFall);
			}

			return aEngine;
		}
	}
}
