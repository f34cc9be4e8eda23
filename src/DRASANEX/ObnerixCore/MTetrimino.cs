namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// The M piece: a single mino. All four minos share the root cell, so the piece turns in
	/// place without kicks; MinoCoordsIterator yields the cell once, so one mino is locked.
	/// </summary>
	public class MTetrimino : Tetrimino
	{
		public MTetrimino( Matrix matrix ) : base( matrix )
		{
			for ( int i = 0; i < 4; i++ )
			{
				for ( int j = 0; j < 8; j++ )
				{
					mPatternOffsets[ i, j ] = 0;
				}
			}

			for ( int i = 0; i < 10; i++ )
			{
				mNorthToEastRootOffsets[ i ] = 0;
				mNorthToWestRootOffsets[ i ] = 0;
				mEastToNorthRootOffsets[ i ] = 0;
				mEastToSouthRootOffsets[ i ] = 0;
				mSouthToEastRootOffsets[ i ] = 0;
				mSouthToWestRootOffsets[ i ] = 0;
				mWestToNorthRootOffsets[ i ] = 0;
				mWestToSouthRootOffsets[ i ] = 0;
			}

			UpdateAttachments();
		}

		public override Tetrimino.MinoID GetPivotMino()
		{
			return MinoID.minoIDRoot;
		}

		protected override void UpdateAttachments()
		{
			for ( int i = 0; i < 4; i++ )
			{
				mMinos[ i ].SetAttachedInAllDirection( false );
			}
		}
	};
}
