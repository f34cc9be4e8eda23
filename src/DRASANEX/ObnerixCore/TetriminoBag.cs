/*
 * Deals piece types from a shuffled bag: each round hands out every type from 0 to mTypeCount - 1
 * once, then reshuffles. Reset refills the bag in order and forces a shuffle on the next pick;
 * Save and Load pass the bag, its position and the pick count through ITetriminoGeneratorData.
 */
namespace DRASANEX.ObnerixCore
{
	public class TetriminoBag : ITetriminoGenerator
	{
		protected ObnerixRandom mObnerixRandom;
		protected int mIndex;
		protected int mTetriminoPickedCount;
		protected int mTypeCount;
		/// <summary>
		/// Eight slots, so the type count must not exceed 8.
		/// </summary>
		protected int[] mTetriminos = new int[8];

		public TetriminoBag(ObnerixRandom obnerixRandom)
		{
			mTypeCount = 7;
			mObnerixRandom = obnerixRandom;
			Reset();
		}

		public TetriminoBag(ObnerixRandom obnerixRandom, TetriminoId.Type typeCount)
		{
			mTypeCount = (int)typeCount;
			mObnerixRandom = obnerixRandom;
			Reset();
		}

		public virtual TetriminoId.Type PickTetrimino()
		{
			// One swap pass reshuffles the previous round's order in place, each slot trading with
			// the one at Rand() % mTypeCount.
			if (mIndex >= mTypeCount)
			{
				int index, tmp, tmpIndex;

				for (index = 0; index < mTypeCount; ++index)
				{
					tmp = mTetriminos[index];
					tmpIndex = (int)mObnerixRandom.Rand() % mTypeCount;
					mTetriminos[index] = mTetriminos[tmpIndex];
					mTetriminos[tmpIndex] = tmp;
				}

				mIndex = 0;
			}

			++mTetriminoPickedCount;
			return (TetriminoId.Type)mTetriminos[mIndex++];
		}

		public virtual void Reset()
		{
			// Setting mIndex to mTypeCount makes the first pick shuffle; with 7 types, picks 1 to
			// 7 deal one round and pick 8 reshuffles.
			mIndex = mTypeCount;
			mTetriminoPickedCount = 0;
			for (int i = 0; i < mTypeCount; ++i)
			{
				mTetriminos[i] = i;
			}
		}

		public virtual int GetTetriminoPickedCount()
		{
			return mTetriminoPickedCount;
		}

		public virtual void Save(ITetriminoGeneratorData dataInterface)
		{
			dataInterface.Save(mTetriminos, mIndex, mTetriminoPickedCount);
		}

		public virtual void Load(ITetriminoGeneratorData dataInterface)
		{
			dataInterface.Load(ref mTetriminos, ref mIndex, ref mTetriminoPickedCount);
		}
	}
}
