/*
 * Scores one candidate placement as a weighted sum of board features. EvaluateMove has SetGameData
 * refill the shared mData record for the current piece type and move, then combines completed
 * rows, blocked cells, neighbours, edges and a placement bonus. Because mData is reset on each
 * call, the two calls are not reentrant. The enums define player types and a fixed game-data
 * layout.
 */
using UnityEngine;
using System; // For Convert class.
using System.IO; // For File class.
using System.Collections.Generic; // For List class.
using DRASANEX.ObnerixAI;

namespace DRASANEX.ObnerixCore
{   
    public class AISimpleDecisionTreeMoveEvaluator : AIBaseDecisionTreeMoveEvaluator
    {
        readonly float[] mProbabilityOfPlayerType = new float[(int)ePlayerTypes.kPlayerTypeCount];
        readonly AIDecisionTree[] mDecisionTree = new AIDecisionTree[(int)ePlayerTypes.kPlayerTypeCount];
		
		#region Constants and enumerations
		enum eGameDataPosition
		{
			kGameDataPositionFirst = 0,
			kGameDataPositionEmpty = kGameDataPositionFirst, 
			kGameDataPositionHoldTetriminoId,
			kGameDataPositionNextTetriminoIdFirst,
			/// <summary>
			/// With a queue length of 3, the layout is 0 empty, 1 hold, 2 to 4 queue, and 5 to 68
			/// an 8 by 8 surroundings box, 69 entries in all.
			/// </summary>
			kGameDataPositionNextTetriminoIdLast = kGameDataPositionNextTetriminoIdFirst + (int)eConstants.kQueueLength - 1,
			kGameDataPositionMinoSurroundingsFirst,
			kGameDataPositionMinoSurroundingsLast = kGameDataPositionMinoSurroundingsFirst + ((int)eConstants.kAIParamTetriminoSurroundHalfBoxSizeY * 2) * ((int)eConstants.kAIParamTetriminoSurroundHalfBoxSizeX * 2) - 1,
			kGameDataPositionCount = kGameDataPositionMinoSurroundingsLast + 1,
		};
		
		enum eConstants
		{
		    kVersion = 3,
			kQueueLength = 3,
			kAIParamTetriminoSurroundHalfBoxSizeX = 4,
			kAIParamTetriminoSurroundHalfBoxSizeY = 4,
		}
		
		enum ePlayerTypes
		{
			kPlayerLowStack = 0,
			kPlayerObnerix,
			kPlayerTspin,
			kPlayerZTstack,
			kPlayerTypeCount,
		}
		
		enum eMinoAIType
		{
			kEmptyId = 2,
			kFullId,
			kTetriminoId,
		};
		#endregion
		
        private AISimpleMoveData mData;
		
		#region Initialization methods
		public AISimpleDecisionTreeMoveEvaluator(ObnerixCore currentState) : base(currentState)
		{
            mData = new AISimpleMoveData();
		}
		
        public override void Destruct()
		{
            // After this mData is null, so no move may be evaluated.
            mData = null;
		}
		
		public void LoadAllTrees(List<AIDecisionTree> trees, string filePath)
		{

		}
		
		void ResetPlayerAPriori()
		{
			// The four priors add up to 1.
			mProbabilityOfPlayerType[(int)ePlayerTypes.kPlayerLowStack] = 0.45f;
			mProbabilityOfPlayerType[(int)ePlayerTypes.kPlayerObnerix] = 0.45f;
			mProbabilityOfPlayerType[(int)ePlayerTypes.kPlayerTspin] = 0.05f;
			mProbabilityOfPlayerType[(int)ePlayerTypes.kPlayerZTstack] = 0.05f;
		}
		#endregion
		#region Data access methods
		public string GetAIMessage()
		{
			return string.Empty;
		}

        public void Calibrate(List<AIMovePath> movePathList, int recycleCount, int moveId, AIMovePath move)
        {
        }
		
		protected override string GetFileDirectory()
		{
			return string.Empty;
		}
		
		#endregion
		
		#region AIBaseMoveEvaluator virtual methods
		protected override void EvaluateMove(AIMovePath move, Tetrimino tetrimino)
		{
			TetriminoId.Type type = mState.GetConstTetriminoManager().GetTetriminoType();
			SetGameData(type, move);
			// Weights fall from 0.1 per completed row to 0.0001 for idealPos. One row, one blocked
			// cell, five neighbour minos and two edges give 0.1 + 0.024 + 0.005 + 0.0005 = 0.1295.
			move.mValue = 0.1f  * mData.numRowsToComplete 
						+ 0.003f * (float)(9 - mData.numSpacesBlocked) 
						+ 0.001f * mData.numNeighborMinos
						+ 0.00025f * mData.numNeighborEdges
						+ 0.0001f  * mData.idealPos;
		}
		
		protected override void SetGameData(TetriminoId.Type type, AIMovePath move)
		{
			mData.Reset();
		    // When the move counts as mirrored, the recorded hold and next types swap Z with S and
		    // J with L.
		    bool flip = IsFlipHorizontally(type, move.mOrientation);
			
			// With no valid current piece, every feature keeps its reset value.
			if (TetriminoId.IsValid(mState.GetConstTetriminoManager().GetTetriminoType()))
			{
			    TetriminoId.Type holdType = mState.GetHold().GetTetriminoType();
			    if (flip)
			    {
			        switch (holdType)
			        {
			            case TetriminoId.Type.typeZ: holdType = TetriminoId.Type.typeS; break;
			            case TetriminoId.Type.typeS: holdType = TetriminoId.Type.typeZ; break;
			            case TetriminoId.Type.typeJ: holdType = TetriminoId.Type.typeL; break;
			            case TetriminoId.Type.typeL: holdType = TetriminoId.Type.typeJ; break;
			        }
			    }
                mData.holdType = (int)holdType;
				QueueIterator<sTetriminoInfo> it = TetriminoQueue.NewIterator(mState.GetQueue());
				// Only the first queued type is recorded; an empty queue records typeInvalid.
				for (int i = 0; i < 1; ++i)
				{
				    TetriminoId.Type queueType = it.HasNext() ? it.GetNext().tetriminoType : TetriminoId.Type.typeInvalid;
                    if (flip)
                    {
                        switch (queueType)
                        {
                            case TetriminoId.Type.typeZ: queueType = TetriminoId.Type.typeS; break;
                            case TetriminoId.Type.typeS: queueType = TetriminoId.Type.typeZ; break;
                            case TetriminoId.Type.typeJ: queueType = TetriminoId.Type.typeL; break;
                            case TetriminoId.Type.typeL: queueType = TetriminoId.Type.typeJ; break;
                        }
                    }
                    mData.queueType = (int)queueType;
				}
				int massCenterFloorY = GetMassCenterFloorY(move);
				// Checks the five rows from two below to two above the row GetMassCenterFloorY
				// returns. A row counts as completed when each available cell in it is covered by
				// one of the piece's four minos.
				for (int i = -2; i <= 2; ++i)
				{
					int k = massCenterFloorY + i;
					if (!mState.GetConstMatrix().IsValidRowIndex(k)) continue;
                    bool linecounts = true;
					for (int j = 0; j < mState.GetConstMatrix().GetNumColumns(); ++j)
					{
						if (mState.GetConstMatrix().IsCellAvailable(j, k))
						{
							bool found = false;
							for (Tetrimino.MinoID e = Tetrimino.MinoID.minoIDRoot; e < Tetrimino.MinoID.count; ++e)
							{
								int[] pattern = new int[2];
								mState.GetConstTetriminoManager().GetCurrentTetrimino(false).GetPatternOffset(move.mOrientation, e, pattern);
								if (j == move.mPositionColumn + pattern[0] && k == move.mPositionRow + pattern[1])
								{
									found = true;
									break;
								}
							}
							if (!found) 
								{ linecounts = false; break; }
						}
					}
					if (linecounts) ++mData.numRowsToComplete;
				}
				
				// For each mino, an unavailable cell to the left, right or below counts as a
				// neighbour mino when its index is on the board and as an edge otherwise; above,
				// only on-board unavailable cells count.
				for (Tetrimino.MinoID m = Tetrimino.MinoID.minoIDRoot; m < Tetrimino.MinoID.count; ++m)
				{
					int[] offset = new int[2];
					mState.GetConstTetriminoManager().GetCurrentTetrimino(false).GetPatternOffset(move.mOrientation, m, offset);
					int posx = move.mPositionColumn + offset[0];
					int posy = move.mPositionRow + offset[1];
					if (!mState.GetConstMatrix().IsCellAvailable(posx + 1, posy))
					{
					    if (mState.GetConstMatrix().IsValidColumnIndex(posx + 1)) ++mData.numNeighborMinos;
					    else ++mData.numNeighborEdges;
					}
					if (!mState.GetConstMatrix().IsCellAvailable(posx - 1, posy))
                    {
					    if (mState.GetConstMatrix().IsValidColumnIndex(posx - 1)) ++mData.numNeighborMinos;
					    else ++mData.numNeighborEdges;
                    }
					if (!mState.GetConstMatrix().IsCellAvailable(posx, posy + 1) && mState.GetConstMatrix().IsValidRowIndex(posy + 1)) ++mData.numNeighborMinos;
					if (!mState.GetConstMatrix().IsCellAvailable(posx, posy - 1))
                    {
					    if (mState.GetConstMatrix().IsValidRowIndex(posy - 1)) ++mData.numNeighborMinos;
					    else ++mData.numNeighborEdges;
                    }
					else
					{
						// An empty cell below the mino that is not one of the piece's own cells is
						// a blocked space; a mino on row 0 never adds one here.
						bool found = false;
						if (posy <= 0) found = true;
						else {
							for (Tetrimino.MinoID e = Tetrimino.MinoID.minoIDRoot; e < Tetrimino.MinoID.count; ++e)
							{
								int[] pattern = new int[2];
								mState.GetConstTetriminoManager().GetCurrentTetrimino(false).GetPatternOffset(move.mOrientation, e, pattern);
								if (posx == move.mPositionColumn + pattern[0] && (posy - 1) == move.mPositionRow + pattern[1])
								{
									found = true;
									break;
								}
							}
						}
						if (!found) 
						{
							++mData.numSpacesBlocked;
						    // Up to three further available cells below add to the blocked count,
						    // stopping at the first one that is not available.
						    for (int u = -2; u > -5; --u)
						    {
						        if (mState.GetConstMatrix().IsValidRowIndex(posy - u))
						        {
						            if (mState.GetConstMatrix().IsCellAvailable(posx, posy + u)) ++mData.numSpacesBlocked;
						            else break;
						        }
						        else break;
						    }
						}
					}
				}
				mData.idealPos = Convert.ToInt32(false);
				switch (type)
				{
                    case TetriminoId.Type.typeI:
                    {
                        if (move.mOrientation == Orientation.Type.east || move.mOrientation == Orientation.Type.west)
						    mData.idealPos = 3;
					    break;
                    }
          		}
			}
		}
		
		protected override int[] GetData()
		{
			return null;
		}
		
		protected override int GetDataSize()
		{
			return 0;
		}
		
		#endregion

	}
}
