/*
 * Defines the O piece for the core's piece system by filling the base class tables.
 * mPatternOffsets holds, for each of the four rotations, four x,y mino offsets from the root. The
 * eight root-offset tables give where the root moves for each rotation step. UpdateAttachments
 * then marks which neighbours each mino is joined to, and GetPivotMino makes the root the pivot,
 * so the other minos are placed around it after each turn.
 */
using System.Collections.ObjectModel;

namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// The O piece: a 2x2 square. The root mino is the one that stays in the top-left corner,
	/// so each turn only moves the root one cell around the square and no kick is tried.
	/// </summary>
	public class OTetrimino : Tetrimino
	{
		public OTetrimino( Matrix matrix ) : base( matrix )
		{
			//Pattern coordinates
			int[,] pattern = new int[,]
			{
				{  0,  0,  1,  0,  1, -1,  0, -1 },
				{  0,  0,  0, -1, -1, -1, -1,  0 },
				{  0,  0, -1,  0, -1,  1,  0,  1 },
				{  0,  0,  0,  1,  1,  1,  1,  0 }
			};

			for ( int i = 0; i < 4; i++ )
			{
				for ( int j = 0; j < 8; j++ )
				{
					mPatternOffsets[ i, j ] = pattern[ i, j ];
				}
			}

			// Every entry keeps the square in place; the root just walks to the next corner.
			ReadOnlyCollection<int> northToEastOffsets = new ReadOnlyCollection<int>( new int[ 10 ] { 1, 0, 1, 0, 1, 0, 1, 0, 1, 0 } );
			ReadOnlyCollection<int> northToWestOffsets = new ReadOnlyCollection<int>( new int[ 10 ] { 0,-1, 0,-1, 0,-1, 0,-1, 0,-1 } );
			ReadOnlyCollection<int> eastToNorthOffsets = new ReadOnlyCollection<int>( new int[ 10 ] {-1, 0,-1, 0,-1, 0,-1, 0,-1, 0 } );
			ReadOnlyCollection<int> eastToSouthOffsets = new ReadOnlyCollection<int>( new int[ 10 ] { 0,-1, 0,-1, 0,-1, 0,-1, 0,-1 } );
			ReadOnlyCollection<int> southToEastOffsets = new ReadOnlyCollection<int>( new int[ 10 ] { 0, 1, 0, 1, 0, 1, 0, 1, 0, 1 } );
			ReadOnlyCollection<int> southToWestOffsets = new ReadOnlyCollection<int>( new int[ 10 ] {-1, 0,-1, 0,-1, 0,-1, 0,-1, 0 } );
			ReadOnlyCollection<int> westToNorthOffsets = new ReadOnlyCollection<int>( new int[ 10 ] { 0, 1, 0, 1, 0, 1, 0, 1, 0, 1 } );
			ReadOnlyCollection<int> westToSouthOffsets = new ReadOnlyCollection<int>( new int[ 10 ] { 1, 0, 1, 0, 1, 0, 1, 0, 1, 0 } );

			// The base tables are filled element by element from these read-only lists; they are
			// not replaced.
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
			// The pivot is the root, whose movement comes from the root-offset tables above, so
			// the square itself never shifts.
			return MinoID.minoIDRoot;
		}

		protected override void UpdateAttachments()
		{
			// North pattern: root top-left, 1 top-right, 2 bottom-right, 3 bottom-left.
			mMinos[ 0 ].SetAttachedInAllDirection( false );
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.east,      true );
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.south,     true );
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.southEast, true );

			mMinos[ 1 ].SetAttachedInAllDirection( false );
			mMinos[ 1 ].SetAttached( GroupNeighbours.Type.west,      true );
			mMinos[ 1 ].SetAttached( GroupNeighbours.Type.south,     true );
			mMinos[ 1 ].SetAttached( GroupNeighbours.Type.southWest, true );

			mMinos[ 2 ].SetAttachedInAllDirection( false );
			mMinos[ 2 ].SetAttached( GroupNeighbours.Type.west,      true );
			mMinos[ 2 ].SetAttached( GroupNeighbours.Type.first,     true );
			mMinos[ 2 ].SetAttached( GroupNeighbours.Type.northWest, true );

			mMinos[ 3 ].SetAttachedInAllDirection( false );
			mMinos[ 3 ].SetAttached( GroupNeighbours.Type.east,      true );
			mMinos[ 3 ].SetAttached( GroupNeighbours.Type.first,     true );
			mMinos[ 3 ].SetAttached( GroupNeighbours.Type.northEast, true );
		}
	};
}
