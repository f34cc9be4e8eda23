/*
 * Configures a piece on the shared Tetrimino base whose pattern rows each place four points on one
 * line. The constructor copies the pattern coordinates and eight rotation offset tables into
 * inherited arrays, then sets which neighbours each of the four minos is attached to. The base
 * constructor runs first and supplies mMinos and the target arrays. Every copy here therefore
 * assumes at least four pattern rows of eight values, ten entries per offset table and four minos;
 * smaller arrays would make the indexers throw.
 */
using System.Collections.ObjectModel;

namespace DRASANEX.ObnerixCore
{
	public class ITetrimino : Tetrimino
	{
		public ITetrimino( Matrix matrix ) : base( matrix )
		{
			//Pattern coordinates
			int[,] pattern = new int[,]
			{
				{  0,  0,  1,  0,  2,  0,  3,  0 },
				{  0,  0,  0, -1,  0, -2,  0, -3 },
				{  0,  0, -1,  0, -2,  0, -3,  0 },
				{  0,  0,  0,  1,  0,  2,  0,  3 }
			};
			
			// Each row holds four coordinate pairs starting at 0, 0, and each later row applies
			// (x, y) → (y, -x) to the one before. The line therefore points along +x, -y, -x and
			// +y in turn.
			for ( int i = 0; i < 4; i++ )
			{
				for ( int j = 0; j < 8; j++ )
				{
					mPatternOffsets[ i, j ] = pattern[ i, j ];
				}
			}
			
			//Offset table
			ReadOnlyCollection<int> northToEastOffsets = new ReadOnlyCollection<int>( new int[ 10 ] { 2, 1, 0, 1, 3, 1, 0, 0, 3, 3 } );
			// Each reverse table is the element-wise negation of its forward partner; for example,
			// eastToNorth negates northToEast. For this piece northToWest also equals eastToSouth,
			// eastToNorth equals southToWest, southToEast equals westToNorth and westToSouth
			// equals northToEast, so changing one value means updating its partners to keep these
			// relations.
			ReadOnlyCollection<int> northToWestOffsets = new ReadOnlyCollection<int>( new int[ 10 ] { 1,-2, 0,-2, 3,-2, 0, 0, 3,-3 } );
			ReadOnlyCollection<int> eastToNorthOffsets = new ReadOnlyCollection<int>( new int[ 10 ] {-2,-1, 0,-1,-3,-1, 0, 0,-3,-3 } );
			ReadOnlyCollection<int> eastToSouthOffsets = new ReadOnlyCollection<int>( new int[ 10 ] { 1,-2, 0,-2, 3,-2, 0, 0, 3,-3 } );
			ReadOnlyCollection<int> southToEastOffsets = new ReadOnlyCollection<int>( new int[ 10 ] {-1, 2, 0, 2,-3, 2, 0, 0,-3, 3 } );
			ReadOnlyCollection<int> southToWestOffsets = new ReadOnlyCollection<int>( new int[ 10 ] {-2,-1, 0,-1,-3,-1, 0, 0,-3,-3 } );
			ReadOnlyCollection<int> westToNorthOffsets = new ReadOnlyCollection<int>( new int[ 10 ] {-1, 2, 0, 2,-3, 2, 0, 0,-3, 3 } );
			ReadOnlyCollection<int> westToSouthOffsets = new ReadOnlyCollection<int>( new int[ 10 ] { 2, 1, 0, 1, 3, 1, 0, 0, 3, 3 } );
			
			// Copies element by element into the inherited arrays, which must hold at least ten
			// entries each.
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

			// Runs after the tables are filled and touches only mMinos, which the base constructor
			// has already created.
			UpdateAttachments();
		}

		~ITetrimino()
		{
		}

		/// <summary>
		/// Mino one, not mino zero, is the pivot for this piece, unlike J and L, which use mino
		/// two.
		/// </summary>
		public override Tetrimino.MinoID GetPivotMino()
		{
			return MinoID.minoIDOne;
		}
		
		/// <summary>
		/// Links the four minos into an east-west chain: each east flag on minos 0 to 2 is matched
		/// by a west flag on the next mino, so each end mino has one link. The same eight Type
		/// values are written for every mino, so no earlier flag survives a call.
		/// </summary>
		protected override void UpdateAttachments()
		{
			//Update attachments
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.first,          false );
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.east,            true );
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.south,          false );
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.west,           false );
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.northEast,      false );
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.southEast,      false );
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.southWest,      false );
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.orientationCount, false );
			
			mMinos[ 1 ].SetAttached( GroupNeighbours.Type.first,          false );
			mMinos[ 1 ].SetAttached( GroupNeighbours.Type.east,            true );
			mMinos[ 1 ].SetAttached( GroupNeighbours.Type.south,          false );
			mMinos[ 1 ].SetAttached( GroupNeighbours.Type.west,            true );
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
			mMinos[ 2 ].SetAttached( GroupNeighbours.Type.orientationCount, false );
			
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
