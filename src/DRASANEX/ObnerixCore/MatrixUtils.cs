/*
 * Static helpers over a Matrix grid of Mino cells: moving and clearing cells, bounds-checked
 * reads, scans that find the highest or lowest occupied rows and columns, and a classification of
 * empty cells by which sides are closed. Row indexes grow upward, with row 0 scanned as the bottom
 * and row+1 as the cell above. The two GroupMatrix helpers keep attachment links symmetric: when
 * they clear a mino's link in one direction, they also clear the neighbour's link in the inverse
 * direction. Several scans rely on MatrixAnalyser.AnalyseRow to judge whether a row is empty or
 * matches the stock pattern.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace DRASANEX.ObnerixCore
{
public class MatrixUtils
{
	/// <summary>
	/// Result of GetMatrixCellGapType; gapNone is an alias with the same value as Unenclosed, so
	/// the two compare equal.
	/// </summary>
	public enum MatrixCellGapType
	{
		Unenclosed,
		gapNone = Unenclosed,	// 穴ではない
		AllSides,
		LRSides,
		LeftSide,
		RightSide,
		LowerSide,
	} ;

	//********************************************************* Tetrimino Matrices

	public static void MoveMino(Matrix matrix, int fromCol, int fromRow, int toCol, int toRow)
	{
		// Order matters: the source is cleared before the target is written, so moving a cell onto
		// itself keeps its mino; any mino already at the target is overwritten.
		Mino target = matrix.GetAt(fromCol, fromRow);
		matrix.SetAt(null, fromCol, fromRow);			
		matrix.SetAt(target, toCol, toRow);				
	}

	//---------------------------------------------------------------------- Direction Utils

	public static int GetRelativeCol(int col, Orientation.Type dir)
	{
		// Only east and west shift the column, by +1 and -1; every other orientation returns col
		// unchanged, and no bounds check is made.
		switch(dir)
		{
		case Orientation.Type.east:
		{
			col += 1;
		}
		break;

		case Orientation.Type.west:
		{
			col -= 1;
		}
		break;			
		}

		return col;
	}

	public static int GetRelativeRow(int row, Orientation.Type dir)
	{
		// Only first (+1) and south (-1) shift the row; all other orientations return row
		// unchanged.
		switch(dir)
		{
		case Orientation.Type.first:
		{
			row += 1;
		}
		break;
			
		case Orientation.Type.south:
		{
			row -= 1;
		}
		break;			
		}
		
		return row;
	}


	//********************************************************** Mino Matrices

	public static Mino GetMino(Matrix matrix, int col, int row)
	{
		// Out-of-range coordinates yield null instead of reaching GetAt, so callers can probe
		// neighbours at the edges; an empty cell also yields null, so the two cases look alike.
		if( col < 0 || col >= matrix.GetNumColumns() || row < 0 || row >= matrix.GetNumRows() )
		{
			return null ;
		}
		else
		{
			return matrix.GetAt(col, row);
		}
	}


	//---------------------------------------------------------- GroupMatrix

	public static void DetachMinoInAllDirection(GroupMatrix matrix, Mino mino, int col, int row)
	{
		// Walks the eight GroupNeighbours.Type values from first. For each attached side it finds
		// the neighbour and clears that neighbour's link back to this mino; it then clears this
		// mino's own link in that direction whether or not it was set.
		for(GroupNeighbours.Type direction = GroupNeighbours.Type.first; (int)direction < 8; ++direction)
		{
			bool bIsAttached = mino.IsAttached(direction);
			if(bIsAttached)
			{			
				int colTarget = col;
				int rowTarget = row;
				GroupNeighbours.Type dirInverse = GroupNeighbours.Type.first;
				
				// Each case gives the neighbour's offset and the direction pointing back; e.g.
				// southWest targets (col-1,row-1) and clears its northEast link. The
				// orientationCount value is handled as the (col-1,row+1) neighbour, paired with
				// southEast.
				switch(direction)
				{
				case GroupNeighbours.Type.first:
					{
						rowTarget += 1;
						dirInverse = GroupNeighbours.Type.south;
						break;
					}
					
				case GroupNeighbours.Type.northEast:
					{
						rowTarget += 1;
						colTarget += 1;
						dirInverse = GroupNeighbours.Type.southWest;
						break;
					}
					
				case GroupNeighbours.Type.east:
					{
						colTarget += 1;
						dirInverse = GroupNeighbours.Type.west;
						break;
					}
					
				case GroupNeighbours.Type.southEast:
					{
						rowTarget -= 1;
						colTarget += 1;
						dirInverse = GroupNeighbours.Type.orientationCount;
						break;
					}
					
				case GroupNeighbours.Type.south:
					{
						rowTarget -= 1;
						dirInverse = GroupNeighbours.Type.first;
						break;
					}
					
				case GroupNeighbours.Type.southWest:
					{
						rowTarget -= 1;
						colTarget -= 1;
						dirInverse = GroupNeighbours.Type.northEast;
						break;
					}
					
				case GroupNeighbours.Type.west:
					{
						colTarget -= 1;
						dirInverse = GroupNeighbours.Type.east;
						break;
					}
					
				case GroupNeighbours.Type.orientationCount:
					{
						rowTarget += 1;
						colTarget -= 1;
						dirInverse = GroupNeighbours.Type.southEast;
						break;
					}
				}
				
				// Links that point outside the grid are dropped without touching any neighbour.
				if(rowTarget>=0 && rowTarget < matrix.GetNumRows() && colTarget>=0 && colTarget < matrix.GetNumColumns())
				{
					Mino minoTarget = matrix.GetAt(colTarget, rowTarget);
					if(minoTarget != null)
					{
						minoTarget.SetAttached(dirInverse, false);

						// check group
						bool bGroupNeighbourNotEmpty = false;
						// Only the first four enum values are checked; if the neighbour has no
						// link left among them, BreakRegularMinoFromGroup splits it from its
						// group.
						for(GroupNeighbours.Type neighbourDirection = GroupNeighbours.Type.first; (int)neighbourDirection < 4; ++neighbourDirection)
						{
							bGroupNeighbourNotEmpty = minoTarget.IsAttached(neighbourDirection);
							if(bGroupNeighbourNotEmpty)
							{
								break;
							}
						}
						
						// break
						if(!bGroupNeighbourNotEmpty)
						{
							matrix.BreakRegularMinoFromGroup(minoTarget, colTarget, rowTarget);
						}
					}
				}
			}
			mino.SetAttached(direction, false);
		}
	}

	/// <summary>
	/// Clears one side together with its two adjacent directions: e.g. east also clears northEast
	/// and southEast, and northEast clears first and east. Unlike DetachMinoInAllDirection, it
	/// never calls BreakRegularMinoFromGroup, and links that are not set are left untouched.
	/// </summary>
	public static void DetachMinoInSpecificDirection(GroupMatrix matrix, Mino mino, int col, int row, GroupNeighbours.Type direction)
	{
		List<GroupNeighbours.Type> directions = new List<GroupNeighbours.Type>();
		switch(direction)
		{
		case GroupNeighbours.Type.first :
			directions.Add(GroupNeighbours.Type.first);
			directions.Add(GroupNeighbours.Type.orientationCount);
			directions.Add(GroupNeighbours.Type.northEast);
			break;
			
		case GroupNeighbours.Type.south :
			directions.Add(GroupNeighbours.Type.south);
			directions.Add(GroupNeighbours.Type.southWest);
			directions.Add(GroupNeighbours.Type.southEast);
			break;
			
		case GroupNeighbours.Type.east :
			directions.Add(GroupNeighbours.Type.east);
			directions.Add(GroupNeighbours.Type.northEast);
			directions.Add(GroupNeighbours.Type.southEast);
			break;
			
		case GroupNeighbours.Type.west :
			directions.Add(GroupNeighbours.Type.west);
			directions.Add(GroupNeighbours.Type.orientationCount);
			directions.Add(GroupNeighbours.Type.southWest);
			break;
			
		case GroupNeighbours.Type.northEast :
			directions.Add(GroupNeighbours.Type.northEast);
			directions.Add(GroupNeighbours.Type.first);
			directions.Add(GroupNeighbours.Type.east);
			break;

		case GroupNeighbours.Type.southEast :			
			directions.Add(GroupNeighbours.Type.southEast);
			directions.Add(GroupNeighbours.Type.south);
			directions.Add(GroupNeighbours.Type.east);
			break;

		case GroupNeighbours.Type.orientationCount :
			directions.Add(GroupNeighbours.Type.orientationCount);
			directions.Add(GroupNeighbours.Type.first);
			directions.Add(GroupNeighbours.Type.west);
			break;
			
		case GroupNeighbours.Type.southWest :
			directions.Add(GroupNeighbours.Type.southWest);
			directions.Add(GroupNeighbours.Type.south);
			directions.Add(GroupNeighbours.Type.west);
			break;
			
		}
		
		for(int i=0; i<directions.Count; ++i)
		{
			GroupNeighbours.Type dir = directions[i];
			bool bIsAttached = mino.IsAttached(dir);
			if(bIsAttached)
			{			
				int colTarget = col;
				int rowTarget = row;
				GroupNeighbours.Type dirInverse = GroupNeighbours.Type.first;
				
				switch(dir)
				{
				case GroupNeighbours.Type.first:
					{
						rowTarget += 1;
						dirInverse = GroupNeighbours.Type.south;
						break;
					}
					
				case GroupNeighbours.Type.northEast:
					{
						rowTarget += 1;
						colTarget += 1;
						dirInverse = GroupNeighbours.Type.southWest;
						break;
					}
					
				case GroupNeighbours.Type.east:
					{
						colTarget += 1;
						dirInverse = GroupNeighbours.Type.west;
						break;
					}
					
				case GroupNeighbours.Type.southEast:
					{
						rowTarget -= 1;
						colTarget += 1;
						dirInverse = GroupNeighbours.Type.orientationCount;
						break;
					}
					
				case GroupNeighbours.Type.south:
					{
						rowTarget -= 1;
						dirInverse = GroupNeighbours.Type.first;
						break;
					}
					
				case GroupNeighbours.Type.southWest:
					{
						rowTarget -= 1;
						colTarget -= 1;
						dirInverse = GroupNeighbours.Type.northEast;
						break;
					}
					
				case GroupNeighbours.Type.west:
					{
						colTarget -= 1;
						dirInverse = GroupNeighbours.Type.east;
						break;
					}
					
				case GroupNeighbours.Type.orientationCount:
					{
						rowTarget += 1;
						colTarget -= 1;
						dirInverse = GroupNeighbours.Type.southEast;
						break;
					}
				}
				
				// GetMino does the bounds check here, so an out-of-grid neighbour comes back null
				// and only this mino's own link is cleared.
				Mino minoTarget = GetMino(matrix, colTarget, rowTarget);
				if(minoTarget != null)
				{						
					minoTarget.SetAttached(dirInverse, false);
				}

				mino.SetAttached(dir, false);
			}
		}

	}

	//---------------------------------------------------------- Row of minos

	public static int GetNbAvailableCellsInRowUpToColumn( Matrix matrix, int row, int columnEnd )
	{
		// Counts available cells in columns 0 to columnEnd-1; columnEnd itself is excluded, and a
		// value of 0 or less gives 0.
		int itsCount = 0 ;

		for( int columnCont = 0; columnCont < columnEnd; ++ columnCont )
		{
			if( matrix.IsCellAvailable( columnCont, row ) )
			{
				++ itsCount ;
			}
		}

		return itsCount ;
	}

	//---------------------------------------------------------- Column of minos



	public static int GetColumnPositionOfNextAvailableCellInRow( Matrix matrix, int row, int columnBegin )
	{
		int			columnMax = matrix.GetNumColumns() ;

		for( int columnCont = columnBegin; columnCont < columnMax; ++ columnCont )
		{
			if( matrix.IsCellAvailable( columnCont, row ) )
			{
				return columnCont ;
			}
		}

		// Returns the column count as a not-found marker, one past the last valid index; a
		// columnBegin at or beyond the width also ends here.
		return matrix.GetNumColumns() ;
	}




	/// <summary>
	/// Scans from the highest row down and returns the first occupied row, or -1 for an empty
	/// column; e.g. minos at rows 0 and 3 give 3. The column index is not bounds-checked.
	/// </summary>
	public static int GetTopMinoRowInTargetColumn(Matrix matrix, int columnIndex)
	{
		for(int iRow=matrix.GetNumRows()-1; iRow >= 0; --iRow)
		{
			Mino mino = matrix.GetAt(columnIndex, iRow);
			if(mino != null)
			{
				return iRow;
			}
		}
		return -1;
	}



	//---------------------------------------------------------- Matrix
	
	public static int GetTopMinoRow(Matrix matrix)
	{
		int			rowCount = matrix.GetNumRows() ;

		for(int iRow=rowCount-1; iRow >= 0; --iRow)
		{
			// The first row from the top that AnalyseRow does not judge empty is the answer; -1
			// means every row matched the empty pattern.
			if( ! MatrixAnalyser.AnalyseRow(matrix, iRow, MatrixAnalyser.RowPattern.rowPatternEmpty) )
			{
				return iRow;
			}
		}

		return -1;
	}


	public static int GetBottomMinoRow(Matrix matrix)
	{
		int			rowMax = matrix.GetNumRows() ;

		// Only the lower half is searched, using integer division: 21 rows give rowMax 10, so rows
		// 0 to 9 are checked.
		rowMax /= 2 ;

		for(int iRow=0; iRow < rowMax; ++iRow)
		{
			// A row counts only if it is neither empty nor of the stock pattern; if none
			// qualifies, rowMax itself is returned, not -1.
			if(! MatrixAnalyser.AnalyseRow(matrix, iRow, MatrixAnalyser.RowPattern.rowPatternEmpty) && !MatrixAnalyser.AnalyseRow(matrix, iRow, MatrixAnalyser.RowPattern.rowPatternStock) )
			{
				return iRow;
			}
		}

		return rowMax;
	}

	public static int GetBottomMinoColumn(Matrix matrix)
	{
		int indexTargetCol = 0;
		// Starting at the row count lets any column's top row replace it, including -1 for an
		// empty column; strict < keeps the leftmost column on ties, so the first empty column wins
		// if there is one.
		int minRow = matrix.GetNumRows();
		for(int col =0; col< matrix.GetNumColumns(); ++col)
		{
			int row = GetTopMinoRowInTargetColumn(matrix, col);
			if(row < minRow)
			{
				indexTargetCol = col;
				minRow = row;
			}
		}

		return indexTargetCol;
	}
	
	
	public static int GetTopMinoColumn(Matrix matrix)
	{
		int indexTargetCol = 0;
		// Starting at -1 means an all-empty matrix returns column 0; strict > keeps the leftmost
		// of equally tall columns.
		int maxRow = -1;
		for(int col =0; col< matrix.GetNumColumns(); ++col)
		{
			int row = GetTopMinoRowInTargetColumn(matrix, col);
			if(row > maxRow)
			{
				indexTargetCol = col;
				maxRow = row;
			}
		}
		
		return indexTargetCol;
	}

	public static int GetMinoNumInTargetRow(Matrix matrix, int rowIndex)
	{
		
		int minoNum =0;		
		// Counts non-null cells across the row; cell availability plays no part here.
		for(int col=0; col < matrix.GetNumColumns(); ++col)
		{
			Mino mino = matrix.GetAt(col, rowIndex);
			if(mino != null)
			{
				++minoNum;
			}
		}

		return minoNum;
	}


	// vérifie qu'un minos peut tomber (il n'y a pas de mino ou d'indisponibilité en dessous de lui)
	public static bool CanMinoFall(Matrix matrix, int col, int row)
	{		
		// Row 0 can never fall; otherwise the cell below must hold no mino and be available.
		// GetMino returns null for row -1, and the row check short-circuits before IsCellAvailable
		// would be asked about it.
		Mino mino = matrix.GetAt(col, row);
		Mino minoTarget = GetMino(matrix, col, row-1);
		return ( row >= 1 && (minoTarget == null && matrix.IsCellAvailable(col, row-1)));
	}

	//rowStackLine			l’index de la ligne des blocs stationnaires en partant du bas
	public static int GetTopStackLineRow(Matrix matrix){
		int			itsTopStackLine = -1;
		int tmpRowCount = matrix.GetNumRows();
		// Counts up from row 0 and stops at the first row that does not match the stock pattern,
		// so stock rows above a gap are ignored: stock at rows 0, 1 and 3 returns 1, and -1 is
		// returned if row 0 is not stock.
		for(int iCont=0; iCont<tmpRowCount; iCont++){
			if( MatrixAnalyser.AnalyseRow(matrix, iCont, MatrixAnalyser.RowPattern.rowPatternStock) ){
				itsTopStackLine = iCont;
			} else {
				break;
			}
		}

		return itsTopStackLine;
	}

	public static void ClearMinoLineTargetColumn(Matrix matrix, int columnIndex)
	{
		for(int iCont=matrix.GetNumRows()-1; iCont>=0; --iCont)
		{
			matrix.SetAt(null, columnIndex, iCont);
		}
	}

	public static void ClearMinoLineTargetRow(Matrix matrix, int rowIndex)
	{
		for(int iCont=matrix.GetNumColumns()-1; iCont>=0; --iCont)
		{
			matrix.SetAt(null, iCont, rowIndex);
		}
	}

	public static MatrixCellGapType GetMatrixCellGapType(Matrix matrix, int columnIndex, int rowIndex)
	{
		MatrixCellGapType gapType = MatrixCellGapType.Unenclosed;
		// A null matrix, an unavailable cell, or a cell above its column's top mino is reported as
		// Unenclosed.
		if( matrix == null || !matrix.IsCellAvailable(columnIndex, rowIndex) )
		{
			return gapType;
		}
		
		if( GetTopMinoRowInTargetColumn(matrix, columnIndex) < rowIndex )
		{
			return gapType;
		}
		
		bool	top = false;
		bool	left = false;
		bool	right = false;
		bool	bottom = false;
					
		// Each neighbour, including ones past the edge, is judged only by IsCellAvailable; a side
		// counts as closed when that call returns false.
		if( matrix.IsCellAvailable(columnIndex, rowIndex+1) )
		{
			top = true;
		}
		
		if( matrix.IsCellAvailable(columnIndex-1, rowIndex) )
		{
			left = true;
		}
		
		if( matrix.IsCellAvailable(columnIndex+1, rowIndex) )
		{
			right = true;
		}
		
		if( matrix.IsCellAvailable(columnIndex, rowIndex-1) )
		{
			bottom = true;
		}
		
		// Checks run from most to least closed, and the first match wins: with left and bottom
		// closed and right open the result is LeftSide, because left is tested before bottom; with
		// only the top closed, it falls through to Unenclosed.
		if(!top && !left && !right && !bottom)
		{
			gapType = MatrixCellGapType.AllSides;
		}
		else if( !left && !right )
		{
			gapType = MatrixCellGapType.LRSides;
		}
		else if( !left )
		{
			gapType = MatrixCellGapType.LeftSide;
		}
		else if( !right )
		{
			gapType = MatrixCellGapType.RightSide;
		}
		else if( !bottom )
		{
			gapType = MatrixCellGapType.LowerSide;
		}
		
		return gapType;
	}
}

}
