/*
 * Drives the AI for the current piece. It gets reachable placements from an AIMoveGenerator, has a
 * pluggable AIIMoveEvaluator score them, and ranks or refreshes the list kept in mMovePathList.
 * For what-if questions it temporarily swaps in the hold piece or each other piece type, scores
 * their moves, then restores the original piece and queue. The evaluator starts out null, so
 * SetMoveEvaluator must run before any method that uses it.
 */
using System;
using System.Collections.Generic;

using DRASANEX.ObnerixAI;

namespace DRASANEX.ObnerixCore
{
	public class AIMoveSearcher
	{
		public AIMoveSearcher(ObnerixCore currentState)
		{
			mCurrentState		= currentState;
			mAIMoveEvaluator	= null;

			mMoveGenerator	= new AIMoveGenerator(currentState);
			mPlayerEvaluator= new AIPlayerEvaluator(currentState);

			mMovePathList	= new List <AIMovePath>();
			mBackupQueue	= new Queue<sTetriminoInfo>();
		}
		
		virtual public void Destruct()
		{
		}

		public List <AIMovePath> GetMovePathList()
		{
			return mMovePathList;
		}

		public void Generate()
		{
			mMoveGenerator.GenerateMoves(mMovePathList);
		}

		/// <summary>
		/// Refreshes the kept list without adding entries. A kept move that has a placement match
		/// is replaced by the fresh one only when their key counts differ, and it keeps its old
		/// score. A kept move with no match is marked invalid.
		/// </summary>
		public void Update()
		{
			List <AIMovePath> tempList = new List<AIMovePath>();
			mMoveGenerator.GenerateMoves(tempList);

			List <AIMovePath> aiList = GetMovePathList();
			for (int i = 0; i < aiList.Count; ++i)
			{
				bool found = false;
				for (int j = 0; j < tempList.Count; ++j)
				{
					if (aiList[i].DoesPathMatch(tempList[j]))
					{
						found = true;

						int pathSize_I = aiList[i].GetPathActionSize();
						int pathSize_J = tempList[j].GetPathActionSize();
						
						if (pathSize_I != pathSize_J)
						{
							float value = aiList[i].mValue;
							aiList[i] = tempList[j];
							aiList[i].mValue = value;
						}
						break;
					}
				}
				
				if (!found)
				{
					aiList[i].mIsValid = false;
				}
			}
		}

		public void Sort()
		{
			// Sort uses CompareTo, and Reverse flips the result. The list then runs from fewest
			// selections to most, and within a tie from highest value down, then highest initial
			// index first.
			mMovePathList.Sort();
			mMovePathList.Reverse();
		}

		public void Calibrate(int recycleCount, int moveId, AIMovePath selectedMove)
		{
			mAIMoveEvaluator.Calibrate(mMovePathList, recycleCount, moveId, selectedMove);
		}
		
		public string GetAIMessage()
		{
			return mAIMoveEvaluator.GetAIMessage();
		}

		public bool IsHoldABetterOption()
		{
			bool isHold = false;
			if (mCurrentState.GetHold().CanHold())
			{
				if (PushHoldMove())
				{
					List <AIMovePath> holdMovePathList = new List <AIMovePath>();
					mMoveGenerator.GenerateMoves(holdMovePathList);
					mAIMoveEvaluator.Evaluate(holdMovePathList);

					// Starting at float.MinValue with >= counts every score; an empty list leaves
					// float.MinValue.
					float holdMoveValue = float.MinValue;
					foreach (AIMovePath holdMove in holdMovePathList)
					{
						if (holdMove.mValue >= holdMoveValue)
						{
							holdMoveValue = holdMove.mValue;
						}
					}

					float currentMoveValue = float.MinValue;
					foreach (AIMovePath currentMove in mMovePathList)
					{
						if (currentMove.mValue >= currentMoveValue)
						{
							currentMoveValue = currentMove.mValue;
						}
					}

					// The comparison is strict, so an equal best score keeps the current piece.
					// The current scores come from mMovePathList, so it should already have been
					// evaluated.
					isHold = (holdMoveValue > currentMoveValue);
					PopHoldMove();
				}
			}
			return isHold;
		}

		public void Evaluate()
		{
			mAIMoveEvaluator.Evaluate(mMovePathList);
		}

		public TetriminoId.Type FindBestFitTetrimino()
		{
			sTetriminoInfo currentTetriminoInfo	= mCurrentState.GetTetriminoManager().GetTetriminoInfo();

			TetriminoId.Type returnType	= TetriminoId.Type.typeInvalid;
			float currentBestValue			= float.MinValue;

			List <AIMovePath> list = new List <AIMovePath>();

			// Tries the first seven types except the current one. Each type is installed with the
			// same steps as the restore below, and mMovePathList is not touched.
			for (TetriminoId.Type type = TetriminoId.Type.first; (int)type < 7; ++type)
			{
				if (currentTetriminoInfo.tetriminoType == type)
				{
					continue;
				}

				sTetriminoInfo tetriminoInfo	= new sTetriminoInfo();
				tetriminoInfo.tetriminoType		= type;
				
				mCurrentState.GetTetriminoManager().GetCurrentTetrimino(false).Reset();
				mCurrentState.GetTetriminoManager().SetTetriminoInfo(tetriminoInfo);

				if (mCurrentState.GetTetriminoManager().CanSpawn(Orientation.Type.first))
				{
					mCurrentState.GetTetriminoManager().Initialize(MinoFactory.Create(tetriminoInfo, Orientation.Type.first));
					mCurrentState.GetTetriminoManager().Translate(Orientation.Type.south, 1);
					mMoveGenerator.GenerateMoves(list);
					mAIMoveEvaluator.Evaluate(list);

					foreach (AIMovePath path in list)
					{
						// Because of >=, a later type wins a tie. The result is typeInvalid when
						// no type spawns or produces a move.
						if (path.mValue >= currentBestValue)
						{
							currentBestValue = path.mValue;
							returnType = type;
						}
					}
				}
			}

			// restore
			mCurrentState.GetTetriminoManager().GetCurrentTetrimino(false).Reset();
			mCurrentState.GetTetriminoManager().SetTetriminoInfo(currentTetriminoInfo);
			mCurrentState.GetTetriminoManager().Initialize(MinoFactory.Create(currentTetriminoInfo, Orientation.Type.first));
			mCurrentState.GetTetriminoManager().Translate(Orientation.Type.south, 1);

			return returnType;
		}

		public void Reset()
		{
			mMoveGenerator.Reset(null);
		}
		
		public void SetMoveEvaluator(AIIMoveEvaluator aiMoveEvaluator)
		{
			mAIMoveEvaluator = aiMoveEvaluator;
		}
	
		/// <summary>
		/// Saves the current and hold piece info and copies the whole upcoming queue into
		/// mBackupQueue, so that PopHoldMove can undo the swap.
		/// </summary>
		protected bool PushHoldMove()
		{
			mBackupTetriminoInfo		= mCurrentState.GetTetriminoManager().GetTetriminoInfo();
			mBackupHoldTetriminoInfo	= mCurrentState.GetHold().GetTetriminoInfo();

			sTetriminoInfo newTetriminoInfo = mBackupHoldTetriminoInfo;
			
			bool isHoldEmpty	= false;

			// The backup queue is created in the constructor.
			QueueIterator<sTetriminoInfo> itr = TetriminoQueue.NewIterator(mCurrentState.GetQueue());
			// typeInvalid means the hold is empty. The next queued piece is swapped in instead,
			// and it is still backed up so the copy stays complete.
			if (newTetriminoInfo.tetriminoType == TetriminoId.Type.typeInvalid)
			{
				isHoldEmpty			= true;
				newTetriminoInfo	= itr.GetNext();
				mBackupQueue.Enqueue(newTetriminoInfo);
			}

			while (itr.HasNext())
			{
				mBackupQueue.Enqueue(itr.GetNext());
			}
			itr = null;

			mCurrentState.GetTetriminoManager().GetCurrentTetrimino(false).Reset();
			mCurrentState.GetTetriminoManager().SetTetriminoInfo(newTetriminoInfo);
			// On success, the old piece goes into the hold, and an empty hold also removes the
			// queue entry that just became current. On failure, the copy is discarded and the
			// original piece is reinstalled.
			if (mCurrentState.GetTetriminoManager().CanSpawn(Orientation.Type.first))
			{
				mCurrentState.GetHold().SetTetriminoInfo(mBackupTetriminoInfo);

				if (isHoldEmpty)
				{
					mCurrentState.GetQueue().ForceDequeue();
				}
			
				mCurrentState.GetTetriminoManager().Initialize(MinoFactory.Create(newTetriminoInfo, Orientation.Type.first));
				mCurrentState.GetTetriminoManager().Translate(Orientation.Type.south, 1);
				return true;
			}
			else
			{
				while (!mBackupQueue.IsEmpty())
				{
					mBackupQueue.Dequeue();
				}

				mCurrentState.GetTetriminoManager().GetCurrentTetrimino(false).Reset();
				mCurrentState.GetTetriminoManager().SetTetriminoInfo(mBackupTetriminoInfo);

				mCurrentState.GetTetriminoManager().Initialize(MinoFactory.Create(mBackupTetriminoInfo, Orientation.Type.first));
				mCurrentState.GetTetriminoManager().Translate(Orientation.Type.south, 1);
			}
			return false;
		}

		protected void PopHoldMove()
		{
			mCurrentState.GetHold().SetTetriminoInfo(mBackupHoldTetriminoInfo);

			sTetriminoInfo tetriminoInfo;
			// Empties the live queue until it yields a type that IsValid rejects, then refills it
			// from the copy. Only follows a PushHoldMove that returned true.
			do
			{
				tetriminoInfo = mCurrentState.GetQueue().ForceDequeue();
			}
			while (TetriminoId.IsValid(tetriminoInfo.tetriminoType));

			while (!mBackupQueue.IsEmpty())
			{
				tetriminoInfo = mBackupQueue.Dequeue();
				mCurrentState.GetQueue().ForceEnqueue(tetriminoInfo);
			}

			mCurrentState.GetTetriminoManager().GetCurrentTetrimino(false).Reset();
			mCurrentState.GetTetriminoManager().SetTetriminoInfo(mBackupTetriminoInfo);

			mCurrentState.GetTetriminoManager().Initialize(MinoFactory.Create(mBackupTetriminoInfo, Orientation.Type.first));
			mCurrentState.GetTetriminoManager().Translate(Orientation.Type.south, 1);
		}

		protected sTetriminoInfo mBackupTetriminoInfo;
		protected sTetriminoInfo mBackupHoldTetriminoInfo;
		protected Queue<sTetriminoInfo> mBackupQueue;
		protected ObnerixCore mCurrentState;
		protected List <AIMovePath> mMovePathList;
		protected AIIMoveEvaluator mAIMoveEvaluator;
		protected AIMoveGenerator mMoveGenerator;
		protected AIPlayerEvaluator mPlayerEvaluator;
	}
}
