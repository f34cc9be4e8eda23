/*
 * Configures a piece on the shared Tetrimino base. The constructor copies four rows of pattern
 * coordinates and eight rotation offset tables into inherited arrays, then sets each mino's
 * neighbour attachments, with mino two as the pivot. The base constructor must already have built
 * mMinos and the target arrays, with room for four rows of eight pattern values, ten entries per
 * table and four minos. UpdateAttachments is called last, so it sees the finished tables.
 */
using System.Collections.ObjectModel;

namespace DRASANEX.ObnerixCore
{
	public class JTetrimino : Tetrimino
	{
		public JTetrimino( Matrix matrix ) : base( matrix )
		{ 
			//Pattern coordinates
			int[,] pattern = new int[,]
			{
				{  0,  0,  0, -1,  1, -1,  2, -1 },
				{  0,  0, -1,  0, -1, -1, -1, -2 },
				{  0,  0,  0,  1, -1,  1, -2,  1 },
				{  0,  0,  1,  0,  1,  1,  1,  2 }
			};
			
			// Row 0 holds three points with second component -1 and first components 0 to 2, next
			// to the 0, 0 origin. Each later row applies (x, y) → (y, -x) to the one before, so
			// the origin stays fixed while the shape turns a quarter step per row.
			for ( int i = 0; i < 4; i++ )
			{
				for ( int j = 0; j < 8; j++ )
				{
					mPatternOffsets[ i, j ] = pattern[ i, j ];
				}
			}
			
			//Offset table
			ReadOnlyCollection<int> northToEastOffsets = new ReadOnlyCollection<int>( new int[ 10 ] { 2, 0, 1, 0, 1, 1,  2,-2, 1,-2 } );
			// Each reverse table negates its forward partner element by element: northToEast
			// starts 2, 0 and eastToNorth starts -2, 0, and the same holds for northToWest and
			// westToNorth, eastToSouth and southToEast, and southToWest and westToSouth. An edit
			// to one table needs the matching edit to its partner.
			ReadOnlyCollection<int> northToWestOffsets = new ReadOnlyCollection<int>( new int[ 10 ] { 0,-2, 1,-2, 1,-1,  0,-4, 1,-4 } );
			ReadOnlyCollection<int> eastToNorthOffsets = new ReadOnlyCollection<int>( new int[ 10 ] {-2, 0,-1, 0,-1,-1, -2, 2,-1, 2 } );
			ReadOnlyCollection<int> eastToSouthOffsets = new ReadOnlyCollection<int>( new int[ 10 ] { 0,-2, 1,-2, 1,-3,  0, 0, 1, 0 } );
			ReadOnlyCollection<int> southToEastOffsets = new ReadOnlyCollection<int>( new int[ 10 ] { 0, 2,-1, 2,-1, 3,  0, 0,-1, 0 } );
			ReadOnlyCollection<int> southToWestOffsets = new ReadOnlyCollection<int>( new int[ 10 ] {-2, 0,-1, 0,-1, 1, -2,-2,-1,-2 } );
			ReadOnlyCollection<int> westToNorthOffsets = new ReadOnlyCollection<int>( new int[ 10 ] { 0, 2,-1, 2,-1, 1,  0, 4,-1, 4 } );
			ReadOnlyCollection<int> westToSouthOffsets = new ReadOnlyCollection<int>( new int[ 10 ] { 2, 0, 1, 0, 1,-1,  2, 2, 1, 2 } );
			
			// Copies each value into the inherited arrays, which must hold at least ten entries or
			// the indexer throws.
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

			// Called after all tables are copied; it relies only on mMinos from the base
			// constructor.
			UpdateAttachments();
		}

		~JTetrimino()
		{
		}
		
		/// <summary>
		/// Mino two is the pivot, as in the L piece.
		/// </summary>
		public override Tetrimino.MinoID GetPivotMino()
		{
			return MinoID.minoIDTwo;
		}
		
		/// <summary>
		/// Minos 1 to 3 form an east-west chain: mino 1's east flag pairs with mino 2's west flag,
		/// and mino 2's east flag with mino 3's west flag. Mino 0 is flagged on south and
		/// southEast, mino 1 also carries first, and mino 2 also carries orientationCount. Every
		/// mino has the same eight Type values written, so each call replaces the flags fully.
		/// </summary>
		protected override void UpdateAttachments()
		{
			//Update attachments
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.first,          false );
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.east,           false );
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.south,           true );
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.west,           false );
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.northEast,      false );
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.southEast,       true );
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.southWest,      false );
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.orientationCount, false );
			
			mMinos[ 1 ].SetAttached( GroupNeighbours.Type.first,           true );
			mMinos[ 1 ].SetAttached( GroupNeighbours.Type.east,            true );
			mMinos[ 1 ].SetAttached( GroupNeighbours.Type.south,          false );
			mMinos[ 1 ].SetAttached( GroupNeighbours.Type.west,           false );
			mMinos[ 1 ].SetAttached( GroupNeighbours.Type.northEast,      false );
			mMinos[ 1 ].SetAttached( GroupNeighbours.Type.southEast,      false );
			mMinos[ 1 ].SetAttached( GroupNeighbours.Type.southWest,      false );
			mMinos[ 1 ].SetAttached( GroupNeighbours.Type.orientationCount, false );
			
			mMinos[ 2 ].SetAttached( GroupNeighbours.Type.first,          false );
			mMinos[ 2 ].SetAttached( GroupNeighbours.Type.east,            true );
			mMinos[ 2 ].SetAttached( GroupNeighbours.Type.south,          false );
			mMinos[ 2 ].SetAttached( GroupNeighbours.Type.west,            true );
			mMinos[ 2 ].SetAttached( GroupNeighbours.Type.northEast,      false );
			mMinos[ 2 ].SetAttached( GroupNeighbours.Type.southEast,      false );
			mMinos[ 2 ].SetAttached( GroupNeighbours.Type.southWest,      false );
			mMinos[ 2 ].SetAttached( GroupNeighbours.Type.orientationCount, true );
			
			mMinos[ 3 ].SetAttached( GroupNeighbours.Type.first,          false );
			mMinos[ 3 ].SetAttached( GroupNeighbours.Type.east,           false );
			mMinos[ 3 ].SetAttached( GroupNeighbours.Type.south,          false );
			mMinos[ 3 ].SetAttached( GroupNeighbours.Type.west,            true );
			mMinos[ 3 ].SetAttached( GroupNeighbours.Type.northEast,      false );
			mMinos[ 3 ].SetAttached( GroupNeighbours.Type.southEast,      false );
			mMinos[ 3 ].SetAttached( GroupNeighbours.Type.southWest,      false );
			mMinos[ 3 ].SetAttached( GroupNeighbours.Type.orientationCount, false );
		}
	};
}
