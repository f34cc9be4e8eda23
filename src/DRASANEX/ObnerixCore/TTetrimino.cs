using System.Collections.ObjectModel;

namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// The T piece. The root is the nub; the three-mino bar lies under it with the rotation centre
	/// (minoIDTwo) in its middle, so the T points to the root's side.
	/// </summary>
	public class TTetrimino : Tetrimino
	{
		public TTetrimino( Matrix matrix ) : base( matrix )
		{
			//Pattern coordinates
			int[,] pattern = new int[,]
			{
				{  0,  0, -1, -1,  0, -1,  1, -1 },
				{  0,  0, -1,  1, -1,  0, -1, -1 },
				{  0,  0,  1,  1,  0,  1, -1,  1 },
				{  0,  0,  1, -1,  1,  0,  1,  1 }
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
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.south, true );
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.southWest, true );
			mMinos[ 0 ].SetAttached( GroupNeighbours.Type.southEast, true );
			mMinos[ 1 ].SetAttachedInAllDirection( false );
			mMinos[ 1 ].SetAttached( GroupNeighbours.Type.east, true );
			mMinos[ 1 ].SetAttached( GroupNeighbours.Type.northEast, true );
			mMinos[ 2 ].SetAttachedInAllDirection( false );
			mMinos[ 2 ].SetAttached( GroupNeighbours.Type.first, true );
			mMinos[ 2 ].SetAttached( GroupNeighbours.Type.east, true );
			mMinos[ 2 ].SetAttached( GroupNeighbours.Type.west, true );
			mMinos[ 3 ].SetAttachedInAllDirection( false );
			mMinos[ 3 ].SetAttached( GroupNeighbours.Type.west, true );
			mMinos[ 3 ].SetAttached( GroupNeighbours.Type.northWest, true );
		}

		/// <summary>
		/// T-spin by the corner rule: the last action was a rotation and three of the four cells
		/// diagonal to the centre are walls or filled. Both cells on the side the T points to
		/// filled (or the last kick used) makes a full T-spin, otherwise a mini.
		/// </summary>
		protected override RotationSpecialMove.Type FindRotationSpecialMove()
		{
			if (mLastPerformedAction != Action.actionRotation)
			{
				return RotationSpecialMove.Type.invalid;
			}

			int centerCol = GetMinoCol(GetPivotMino());
			int centerRow = GetMinoRow(GetPivotMino());

			bool northWest = !mMatrix.IsCellAvailable(centerCol - 1, centerRow + 1);
			bool northEast = !mMatrix.IsCellAvailable(centerCol + 1, centerRow + 1);
			bool southEast = !mMatrix.IsCellAvailable(centerCol + 1, centerRow - 1);
			bool southWest = !mMatrix.IsCellAvailable(centerCol - 1, centerRow - 1);

			int filledCorners = (northWest ? 1 : 0) + (northEast ? 1 : 0) + (southEast ? 1 : 0) + (southWest ? 1 : 0);
			if (filledCorners < 3)
			{
				return RotationSpecialMove.Type.invalid;
			}

			bool frontFilled = false;
			switch (GetOrientation())
			{
				case Orientation.Type.first:
					frontFilled = northWest && northEast;
					break;
				case Orientation.Type.east:
					frontFilled = northEast && southEast;
					break;
				case Orientation.Type.south:
					frontFilled = southEast && southWest;
					break;
				case Orientation.Type.west:
					frontFilled = southWest && northWest;
					break;
			}

			return (frontFilled || mIsRotation5Used) ? RotationSpecialMove.Type.tSpin : RotationSpecialMove.Type.miniTSpin;
		}
	};
}
