/*
 * Keeps a tree of placements in two preallocated buffers of 10000 nodes. The root sits at index 0,
 * each node's children are stored together from mNextIndex, and an mNextIndex of 0 marks a node
 * not yet expanded. Evaluate grows the tree from the shared AIState by repeatedly descending into
 * the best child. AdvanceToChild commits one child's move to that AIState and copies its subtree,
 * compacted, into the other buffer.
 */
using System.Collections.Generic;

namespace DRASANEX.ObnerixAI
{
	public class SearchSize
	{
		public enum Type
		{
		    kSearchNodes = 10000,
		}
	}
	
	public class Buffers
	{
		public enum Type
		{
			firstBuffer = 0,
			secondBuffer,
			bufferCount
		}
	}

	public class AlphaBetaSearchSpace
	{
		private AIState 							mState;
		private uint 								mSearchDepth;
		private uint 								mSearchLimit;
		private int 								mCurrentBuffer;
		private List<List<AISearchNode>> 			mNode;
	    /// <summary>
	    /// Index of the next free node; it starts at 1 because slot 0 is the root.
	    /// </summary>
	    private uint 								mFirstEmptyNode = 1;
		
		public AlphaBetaSearchSpace()
		{
			mNode = new List<List<AISearchNode>>((int)Buffers.Type.bufferCount);
			// Create two buffers
			for (int i = (int)Buffers.Type.firstBuffer; i < (int)Buffers.Type.bufferCount; ++i)
			{
				List<AISearchNode> temp = new List<AISearchNode>((int)SearchSize.Type.kSearchNodes);
				for (int j = 0; j < (int)SearchSize.Type.kSearchNodes; ++j)
				{
					temp.Add(new AISearchNode());
				}
				mNode.Add(temp);
			}
			// SetRoot indexes the buffers, so it can only run after they are filled.
			SetRoot(null); // then initialize it.
		}				
		#region Search functions
		
		public bool Evaluate(uint maxNumberOfNodesToEvaluate)
		{
			mSearchDepth = 0;
			// With mFirstEmptyNode at 9500 and a request of 1000, the limit is capped at 10000.
			mSearchLimit = mFirstEmptyNode + maxNumberOfNodesToEvaluate; // to avoid exceeding mNode's capacity (kSearchNodes)
			if ((int)SearchSize.Type.kSearchNodes < mSearchLimit)
			{
				mSearchLimit = (int)SearchSize.Type.kSearchNodes;
			}
			if (mState != null)
				Evaluate(mNode[mCurrentBuffer], 0, 0, int.MinValue + 1);
			// True when fewer than 128 free nodes are left, the room that one expansion reserves.
			return 128 > (int)SearchSize.Type.kSearchNodes - mFirstEmptyNode;
		}		

		public void AdvanceToChild(ushort childId)
		{
			if (mState != null)
			{
			    List<AISearchNode> nodeList = mNode[mCurrentBuffer];
				// Acts only when the root has been expanded and childId names one of its children.
				if (nodeList[0].mNextIndex != 0 && childId < nodeList[0].mChildCount)
				{
					if (!mState.ApplyMove(nodeList[(int)nodeList[0].mNextIndex + childId]))
					{
					}
					int newBuffer = GetNextBuffer();
				    List<AISearchNode> newBufferNodeList = mNode[newBuffer];
					newBufferNodeList[0] = nodeList[(int)nodeList[0].mNextIndex + childId];
					// Breadth-first copy: each copied node with children gets them appended at
					// lastIndex and its mNextIndex rewritten, so children that sat at old index 40
					// land at 1 upward. Node objects are shared by reference between the buffers.
					int i = 0;
					int lastIndex = 1;
					for (; i < lastIndex; ++i)
					{
						if (newBufferNodeList[i].mNextIndex != 0)
						{
							uint oldNextIndex = newBufferNodeList[i].mNextIndex;
							newBufferNodeList[i].mNextIndex = (uint)lastIndex;
							for (uint j = newBufferNodeList[i].mChildCount, k = 0; k < j; ++k)
							{
								newBufferNodeList[lastIndex++] = nodeList[(int)(oldNextIndex + k)];
							}
						}
					}
					mFirstEmptyNode = (uint)lastIndex;
					mCurrentBuffer = newBuffer;
				}
			}
		}
		#endregion
		#region Getters and Setters
		public bool IsRootSet()
		{
			return null != mState;
		}
		
		public void SetRoot(AIState rootBoard)
		{
			mState = rootBoard;
			mFirstEmptyNode = 1;
			mCurrentBuffer = 0;
			// Marks the root as unexpanded so the next Evaluate generates its children.
			mNode[mCurrentBuffer][0].mNextIndex = 0;
			mNode[mCurrentBuffer][0].mExploredNodes = 1;
		}
		
		public AISearchNode GetConstNode(uint id)
		{
			return mNode[mCurrentBuffer][(int)id];
		}
		
		public AISearchNode GetNode(uint id)
		{
			return mNode[mCurrentBuffer][(int)id];
		}
		
		public bool AreChildrenFitting(uint childCount)
		{
			return childCount <= mSearchLimit - mFirstEmptyNode;
		}
		
		public uint GetSearchDepth()
		{
			return mSearchDepth;
		}
		
		public int GetSearchValue()
		{
			return mNode[mCurrentBuffer][0].mValue;
		}
		
		public uint GetFirstEmptyNode()
		{
			return mFirstEmptyNode;
		}
		#endregion
		#region Helpers
		protected void Evaluate(List<AISearchNode> node, uint currentNode, int depth, int minValueToContinueInvestigating)
		{
			const int initValue = int.MinValue+1;
			// A dead end found deeper scores higher than one found sooner, since trueInit grows
			// with depth.
			int trueInit = initValue + depth;
			if (depth >= (int)mSearchDepth)
			{
				// update how deep we are in the search range
				mSearchDepth = (uint)depth;
				if (depth > 256)
				{
					// if our search reaches overflow return immediately because we assume the game is over.
					node[(int)currentNode].mValue = trueInit;
					return;
				}
			}
			
			if (AreChildrenFitting(128))
			{
				if (node[(int)currentNode].mNextIndex == 0)
				{	// then we havent generated the children, create from game state ("node")
					List<AISearchNode> nodeList = new List<AISearchNode>(128-1+1);
					short mChildCount = (short)mState.GenerateAllMoves(nodeList);
					node[(int)currentNode].mNextIndex = mFirstEmptyNode;
					node[(int)currentNode].mChildCount = (ushort)mChildCount;
					mFirstEmptyNode += (uint)mChildCount; // increase firstEmptyNode index... 
					// Each child is copied into its buffer slot and scored by applying its move,
					// evaluating, then undoing it between BackupState and RestoreState; a move
					// that cannot spawn the next piece scores trueInit.
					for (short i = 0; i < mChildCount; ++i)
					{
						node[(int)node[(int)currentNode].mNextIndex + i] = nodeList[i];
						nodeList[i].mNextIndex = 0;
						nodeList[i].mExploredNodes = 1;
						
						AIStateBackup savedState = new AIStateBackup();
						mState.BackupState(savedState);
						if (mState.ApplyMove(nodeList[i]))
						{
							nodeList[i].mValue = mState.EvalState(depth);
						}
						else
						{
							nodeList[i].mValue = trueInit;
						}
						mState.RemoveMove(nodeList[i]);
						mState.RestoreState(savedState);
					}
				}
				
				// Each pass re-ranks the children and stores the best value and the explored count
				// on this node. It stops when the best value is below the threshold, is at or
				// below noValue, or buffer room runs out. Otherwise it descends into the best
				// child with the threshold raised to the runner-up, so that child is explored
				// until its value drops below the second best.
				while (true)
				{
					short childCount = (short)node[(int)currentNode].mChildCount;
					List<AISearchNode> nodeList = null;
					if (0 >= childCount)
					{
						node[(int)currentNode].mValue = trueInit;
						break;
					}
					
					nodeList = node.GetRange((int)node[(int)currentNode].mNextIndex, childCount);
					short max = 0;
					int bestValue = nodeList[0].mValue;
					const int noValue = -2147483391; // initValue + 256
					int secondBestValue = trueInit;
					uint numExploredNodes = 1;
					
					for (short i = 1; i < childCount; ++i)
					{
						int value = nodeList[i].mValue;
					    
						if (bestValue < value)
						{
							max = i;
							secondBestValue = bestValue;
							bestValue = value;
						}
						else if (secondBestValue < value)
						{
							secondBestValue = value;
						}
						numExploredNodes += nodeList[i].mExploredNodes;
					}
					
					int value2 = nodeList[max].mValue;
					node[(int)currentNode].mValue = value2;
					node[(int)currentNode].mExploredNodes = numExploredNodes;
					
					bool continueSearch = minValueToContinueInvestigating <= value2 && noValue < value2;
					if (!continueSearch || !AreChildrenFitting(128))
					{
						break;
					}
					
					int oldMinValueToContinueInvestigating = minValueToContinueInvestigating;
					if (minValueToContinueInvestigating < secondBestValue)
					{
						minValueToContinueInvestigating = secondBestValue;
					}
					
					AIStateBackup savedState = new AIStateBackup();
					mState.BackupState(savedState);
					if (!mState.ApplyMove(nodeList[max]))
					{
					}
					
					Evaluate(node, (uint)(node[(int)currentNode].mNextIndex + (int)max), depth + 1, minValueToContinueInvestigating);
					
					mState.RemoveMove(nodeList[max]);
					mState.RestoreState(savedState);
					// Restoring the threshold makes the next pass compare against the caller's
					// value rather than this pass's runner-up.
					minValueToContinueInvestigating = oldMinValueToContinueInvestigating;				
				}
			}
		}
		
		protected int GetNextBuffer()
		{
			return ((int)mCurrentBuffer + 1) % (int)Buffers.Type.bufferCount;
		}
		#endregion
	}
}
