using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixQuest
{
	/// <summary>
	/// Tetrimino manager of the quest matrix, whose upper half is the hidden spawn area. The
	/// skyline follows the matrix size, so it moves with the field skills' resizes.
	/// </summary>
	public class QuestTetriminoManager : TetriminoManager
	{
		public QuestTetriminoManager(Matrix matrix) : base(matrix)
		{
		}

		/// <summary>
		/// One row above the first hidden row; Generate moves the new piece down one row.
		/// </summary>
		public override int GetSpawnRow()
		{
			return GetVisibleRows() + 1;
		}

		public override bool IsRowAboveSkyline(int row)
		{
			return (row >= GetVisibleRows());
		}

		private int GetVisibleRows()
		{
			QuestMatrix questMatrix = mMatrix as QuestMatrix;
			return (questMatrix != null) ? questMatrix.GetNumVisibleRows() : mMatrix.GetNumRows() / 2;
		}
	}
}
