/*
 * Moves a piece generator's state into and out of a play-info record: Save copies the piece array,
 * index and pick count into it, and Load hands them back through ref parameters.
 */
using System;

namespace DRASANEX.ObnerixCore
{
	public class TetriminoGeneratorData : ITetriminoGeneratorData
	{
		PuzzleData.ObnerixPlayInfo mPlayInfo;

		///////////////////////////////////////////////

		public TetriminoGeneratorData(PuzzleData.ObnerixPlayInfo playInfo)
		{
			mPlayInfo = playInfo;
		}

		///////////////////////////////////////////////

		public virtual void Save(int[] tetriminos, int index, int tetriminoPickedCount)
		{
			if (mPlayInfo == null)
				return;

			if (tetriminos == null)
			{
				// A null array saves as no array with index and count 0.
				mPlayInfo.generator_Tetriminos = null;
				mPlayInfo.generator_Index = 0;
				mPlayInfo.generator_tetriminoPickedCount = 0;
				return;
			}

			
				// A fresh copy keeps later changes to the generator's array out of the saved
				// record.
				mPlayInfo.generator_Tetriminos = new int[tetriminos.Length];
				Array.Copy(tetriminos, mPlayInfo.generator_Tetriminos, tetriminos.Length);
				mPlayInfo.generator_Index = index;
				mPlayInfo.generator_tetriminoPickedCount = tetriminoPickedCount;

		}

		///////////////////////////////////////////////

		public virtual void Load(ref int[] rTetriminos, ref int rIndex, ref int rTetriminoPickedCount)
		{
			if (mPlayInfo == null)
				return;

			if (mPlayInfo.generator_Tetriminos == null)
				return;

			// The ref values stay untouched when there is no record, no saved array or a length
			// mismatch; a null rTetriminos counts as length 0.
			if ((rTetriminos != null ? rTetriminos.Length : 0) != mPlayInfo.generator_Tetriminos.Length)
			{
				return;
			}
			// The caller receives the record's own array, so later picks write into
			// playInfo.generator_Tetriminos until the next Save replaces it.
			rTetriminos = mPlayInfo.generator_Tetriminos;
			rIndex = mPlayInfo.generator_Index;
			rTetriminoPickedCount = mPlayInfo.generator_tetriminoPickedCount;
		}

	}
}
