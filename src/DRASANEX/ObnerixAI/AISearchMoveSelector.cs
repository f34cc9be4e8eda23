/*
 * Wraps an alpha-beta search over AI states. ResetState builds a root AIState from the game state
 * and invalidates the selected path. Search expands up to a node budget, FindBestMove picks the
 * strongest root child, and PlayBestMove advances the search into that child, so the calls are
 * meant in that order.
 */
using System;
using System.Collections.Generic;
using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixAI
{
	public sealed class AISearchMoveSelector : SimpleSingletonFromEA <AISearchMoveSelector>
	{
		public AISearchMoveSelector()
		{
		}

		public AISearchMoveSelector(ObnerixCore.ObnerixCore currentState)
		{
			mCurrentState = currentState;
			mState = null;
			mSelectedMovePath.mIsValid = false; 
		}

		public void Destruct()
		{
			mSearchSpace.SetRoot(null);

			if (mState != null)
			{
				mState = null;
			}
		}

		public void ResetState()
		{
			if (mState != null)
			{
				mState = null;
			}

			mState = new AIState(mCurrentState);
			mSearchSpace.SetRoot(mState);

			mSelectedMovePath.mIsValid = false; 
		}

		public bool Search(uint maxNumberOfNodesToEvaluate)
		{
			// When no root has been set, the search reports that it has ended, so a caller polling
			// until true stops at once.
			bool searchEnded = true;
			if (mState != null)
			{
				searchEnded = mSearchSpace.Evaluate(maxNumberOfNodesToEvaluate);
			}
			return searchEnded;
		}

		public void FindBestMove()
		{
			if (mState != null)
			{
				List <AISearchNode> moves = new List <AISearchNode>((int)Constant.Type.kMaxChildCount);
				ushort numberOfChildren = (ushort)mState.GenerateAllMoves(moves);

				uint bestMoveIndex		= 0;
				// Root children sit at node indices 1 upward, so move i is read from node i + 1.
				int bestMoveValue		= mSearchSpace.GetConstNode(1).mValue;
				uint bestMoveExplored	= mSearchSpace.GetConstNode(1).mExploredNodes;
				for (ushort i_move = 1; i_move < numberOfChildren; ++i_move)
				{
					int moveValue			= mSearchSpace.GetConstNode(i_move + 1u).mValue;
					uint moveExploredNodes	= mSearchSpace.GetConstNode(i_move + 1u).mExploredNodes;

					// A higher value wins, and a tie goes to more explored nodes. For example,
					// values 5, 7, 7 with 10, 3, 9 explored nodes select index 2.
					if (	bestMoveValue < moveValue ||
							((bestMoveValue == moveValue) && (bestMoveExplored < moveExploredNodes)))
					{
						bestMoveIndex		= i_move;
						bestMoveValue		= moveValue;
						bestMoveExplored	= moveExploredNodes;
					}
				}

				mSelectedMovePath					= mState.mMoves[(int)bestMoveIndex];
				// PlayBestMove reads this index to advance to the same child. AIMovePath is a
				// class, so these writes also change the entry in mState.mMoves.
				mSelectedMovePath.mInitialOrderIndex= (int)bestMoveIndex;
				mSelectedMovePath.mValue			= (float)bestMoveValue;
			}
		}

		public string GetAIMessage()
		{
			string aiMsg = string.Empty;
			
			return aiMsg;
		}

		public void PlayBestMove()
		{
			mSearchSpace.AdvanceToChild((ushort)mSelectedMovePath.mInitialOrderIndex);
		}

		public AIMovePath GetMovePath()
		{
			return mSelectedMovePath;
		}

		public bool IsHoldABetterOption()
		{
			return mSelectedMovePath.mIsHolding;
		}

		protected readonly ObnerixCore.ObnerixCore mCurrentState;
		protected AIState mState;
		protected AIMovePath mSelectedMovePath = new AIMovePath();
		protected AlphaBetaSearchSpace mSearchSpace = new AlphaBetaSearchSpace();
	}
}
