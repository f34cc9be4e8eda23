/*
 * Base class for area-type puzzle skills. At construction it caches a grid scale and a grid origin
 * for each of three layouts (narrow, normal, wide), all taken from QuestSetting. The narrow origin
 * comes from its own QuestSetting call, while normal and wide share GetGridPos, each with its own
 * scale. The helpers below use these cached values to turn a column and row into a position.
 */
using UnityEngine;
using static DRASANEX.ObnerixCommon.ObnerixUtils;
using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixQuest
{
	public abstract class PuzzleSkillAreaBase : PuzzleSkillBase
	{
        protected const int mNormalColumns = 8;
        protected const int mNormalRows = 14;
        protected const int mNarrowColumns = 6;
        protected const int mNarrowRows = 11;
        protected const int mWideColumns = 12;
        protected const int mWideRows = 21;
		protected Vector2 gridScale_Narrow;
		protected Vector2 gridScale_Normal;
		protected Vector2 gridScale_Wide;
		protected Vector2 gridPos_Narrow;
		protected Vector2 gridPos_Normal;
		protected Vector2 gridPos_Wide;

        public PuzzleSkillAreaBase(int type, int id, int attribute, QuestEngine engine) : base(type, id, attribute, engine) {
			gridScale_Narrow = QuestSetting.GetGridScale_Narrow();
			gridScale_Normal = QuestSetting.GetGridScale_Normal();
			gridScale_Wide = QuestSetting.GetGridScale_Wide();
			gridPos_Narrow = QuestSetting.GetGridPos_Narrow(gridScale_Narrow);
			gridPos_Normal = QuestSetting.GetGridPos(gridScale_Normal);
			gridPos_Wide = QuestSetting.GetGridPos(gridScale_Wide);
        }

		/// <summary>
		/// x grows by one scale step per column from the origin, and y falls one step per row,
		/// counted from row 1. For example, origin (10,100), scale (5,5), column 2 and row 3 give
		/// (20,90). calcEndPos uses the same formula.
		/// </summary>
		public Vector2 calcStartPos(Vector2 gridPosFrom, Vector2 gridScaleFrom, int col, int row)
        {
            return new Vector2(gridPosFrom.x + (col) * gridScaleFrom.x, gridPosFrom.y - (row - 1) * gridScaleFrom.y);
        }
        public Vector2 calcEndPos(Vector2 gridPosTo, Vector2 gridScaleTo, int col, int row)
        {
            return new Vector2(gridPosTo.x + (col) * gridScaleTo.x, gridPosTo.y - (row - 1) * gridScaleTo.y);
        }

        protected class BackupMinoColor
        {
            public BackupMinoColor(int color, int col, int row)
            {
                this.color = color;
                this.col = col;
                this.row = row;
            }
            public int color;
            public int col;
            public int row;
        }
        protected delegate void _SetupMinoSprite(MinoSpriteManager.MinoSpriteData md, int col, int row);
    }
}
