using System.Collections.ObjectModel;

namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// The S piece. The root is the left mino of the upper pair; the lower pair sits one column
	/// to its left, and the rotation centre is the mino under the root.
	/// </summary>
	public class STetrimino : Tetrimino
	{
		public STetrimino( Matrix matrix ) : base( matrix )
		{
			//Pattern coordinates
			int[,] pattern = new int[,]
			{
				{  0,  0,  1,  0,  0, -1, -1, -1 },
				{  0,  0,  0, -1, -1,  0, -1,  1 },
				{  0,  0, -1,  0,  0,  1,  1,  1 },
				{  0,  0,  0,  1,  1,  0,  1, -1 }
			};

			for ( int i = 0; i < 4; i++ )
			{
				for ( int j = 0; j < 8; j++ )
				{
					mPatternOffsets[ i, j ] = pattern[ i, j ];
				}
			}

			//Offset table
			// The centre of the piece is minoIDTwo (one row under the root in the first
			// orientation). Each table is the root move that keeps that centre in place, plus the
			// five standard kicks (tried in order, y up).
			ReadOnlyCollection<int> northToEastOffsets = new ReadOnlyCollection<int>( new int[ 10 ] {  1, -1,  0, -1,  0,  0,  1, -3,  0, -3 } );
			ReadOnlyCollection<int> northToWestOffsets = new ReadOnlyCollection<int>( new int[ 10 ] { -1, -1,  0, -1,  0,  0, -1, -3,  0, -3 } );
			ReadOnlyCollection<int> eastToNorthOffsets = new ReadOnlyCollection<int>( new int[ 10 ] { -1,  1,  0,  1,  0,  0, -1,  3,  0,  3 } );
			ReadOnlyCollection<int> eastToSouthOffsets = new ReadOnlyCollection<int>( new int[ 10 ] { -1, -1,  0, -1,  0, -2, -1,  1,  0,  1 } );
			ReadOnlyCollection<int> southToEastOffsets = new ReadOnlyCollection<int>( new int[ 10 ] {  1,  1,  0,  1,  0,  2,  1, -1,  0, -1 } );
			ReadOnlyCollection<int> southToWestOffsets = new ReadOnlyCollection<int>( new int[ 10 ] { -1,  1,  0,  1,  0,  2, -1, -1,  0, -1 } );
			ReadOnlyCollection<int> westToNorthOffsets = new ReadOnlyCollection<int>( new int[ 10 ] {  1,  1,  0,  1,  0,  0,  1,  3,  0,  3 } );
			ReadOnlyCollection<int> westToSouthOffsets = new ReadOnlyCollection<int>( new int[ 10 ] {  1, -1,  0, -1,  0, -2,  1,  1,  0,  1 } );

			for ( int i = 0; i < 10; i++ )
			{
				mNorthToEastRootOffsets[ i ] = northToEastOffsets[ i ];
				mNorthToWestRootOffsets[ i ] = northToWestOffsets[ i ];
				mEastToNorthRootOffsets[ i ] = eastToNorthOffsets[ i ];
				mEastToSouthRootOffsets[ i ] = eastToSouthOffsets[ i ];
				mSouthToEastRootOffsets[ i ] = southToEastOffsets[ i ];
				mSouthToWestRootOffsets[ i ] = southToWestOffsets[ i ];
				mWestToNorthRootOffsets[ i ] = westToNorthOffsets[ i ];
				mWestToSouthRootOffsets[ i ] = westToSouthOffsets[ i ];
			}

			UpdateAttachments();
		}

		public override Tetrimino.MinoID GetPivotMino()
		{
			return MinoID.minoIDTwo;
		}

		protected override void UpdateAttachments()
		{
			mMinos[ 0 ].SetAttachedInAllDirection( false );
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.east, true );
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.south, true );
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.southWest, true );
			mMinos[ 1 ].SetAttachedInAllDirection( false );
			mMinos[ 1 ].SetAttached( GroupNeighbours.Type.west, true );
			mMinos[ 1 ].SetAttached( GroupNeighbours.Type.southWest, true );
			mMinos[ 2 ].SetAttachedInAllDirection( false );
			mMinos[ 2 ].SetAttached( GroupNeighbours.Type.first, true );
			mMinos[ 2 ].SetAttached( GroupNeighbours.Type.west, true );
			mMinos[ 2 ].SetAttached( GroupNeighbours.Type.northEast, true );
			mMinos[ 3 ].SetAttachedInAllDirection( false );
			mMinos[ 3 ].SetAttached( GroupNeighbours.Type.east, true );
			mMinos[ 3 ].SetAttached( GroupNeighbours.Type.northEast, true );
		}
	};
}
