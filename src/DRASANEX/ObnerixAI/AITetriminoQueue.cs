/*
 * Produces piece types in shuffled rounds. The array holds every type once, and when a round is
 * used up, PickTetrimino reshuffles it with its own seeded generator and restarts at index 0. A
 * copy made with the copy constructor continues the same sequence independently.
 */
using System;

namespace DRASANEX.ObnerixAI
{
	public class AITetriminoQueue
	{
		protected uint 	mSeed = 0;
		protected int 	mIndex = 7+1;
		protected int[] mTetriminos = new int[(int)ObnerixCore.TetriminoId.Type.typeCount];

		public AITetriminoQueue()
		{
			// default constructor
			mSeed = 0;
			mIndex = (int)ObnerixCore.TetriminoId.Type.typeCount; // we are out of tetriminotypes at first pick!
			for (int i = (int)ObnerixCore.TetriminoId.Type.typeCount - 1; i >= 0; --i)
			{
				mTetriminos[i] = i;
			}
		}
		
		public AITetriminoQueue(AITetriminoQueue rhs)
		{
			// copy constructor
			mSeed = rhs.mSeed;
			mIndex = rhs.mIndex;
			for (int i = (int)ObnerixCore.TetriminoId.Type.typeCount - 1; i >= 0; --i)
			{
				mTetriminos[i] = rhs.mTetriminos[i];
			}
		}
		
		public ObnerixCore.TetriminoId.Type PickTetrimino()
		{
			if (mIndex >= (int) ObnerixCore.TetriminoId.Type.typeCount)
			{	
				// Each slot is swapped with a slot chosen by Rand() modulo typeCount.
				for (int i = 0; i < (int)ObnerixCore.TetriminoId.Type.typeCount; ++i)
				{
					int aux = mTetriminos[i];
					int newRandom = (int)(Rand() % (uint)ObnerixCore.TetriminoId.Type.typeCount);
					mTetriminos[i] = mTetriminos[newRandom];
					mTetriminos[newRandom] = aux;
				}
				mIndex = 0;
			}
			return (ObnerixCore.TetriminoId.Type)mTetriminos[mIndex++];
		}
		#region Getters and setters
		public uint GetSeed()
		{
			return mSeed;
		}
		
		public void SetSeed(uint seed)
		{
			mSeed = seed;
		}
		#endregion
		
		protected uint Rand()
		{
	        // The seed keeps the low 32 bits of the step; the returned value is the part above bit
	        // 32, masked to 31 bits.
	        long a = (mSeed * 214013L + 2531011L);
	        mSeed = (uint)a;
	        return (uint)((a >> 32)&0x7fffffff);
		}
		
	}
}
