using UnityEngine;

namespace DRASANEX.ObnerixQuest
{
	/// <summary>
	/// The puzzle field's layout in the NGUI space of the screen (640x960, centre origin): the
	/// size of one cell and the centre of the top-left cell of each field type. These are the
	/// values ObnerixMain.MatrixSizeSetting lays the field out with (44-pixel cells scaled by the
	/// field type, top-left corner at (144, 333), or (144, 308) for the narrow field).
	/// </summary>
	public static class QuestSetting
	{
		private const float GRID_SIZE = 44.0f;
		private const float GRID_ADJUST_NARROW = 1.33f;
		private const float GRID_ADJUST_WIDE = 0.665f;
		private const float GRID_LEFT_X = 144.0f;
		private const float GRID_TOP_Y = 333.0f;
		private const float GRID_TOP_Y_NARROW = 308.0f;
		private const float SCREEN_CENTER_X = 320.0f;
		private const float SCREEN_CENTER_Y = 480.0f;

		public static Vector2 GetGridScale_Narrow()
		{
			return new Vector2(GRID_SIZE * GRID_ADJUST_NARROW, GRID_SIZE * GRID_ADJUST_NARROW);
		}

		public static Vector2 GetGridScale_Normal()
		{
			return new Vector2(GRID_SIZE, GRID_SIZE);
		}

		public static Vector2 GetGridScale_Wide()
		{
			return new Vector2(GRID_SIZE * GRID_ADJUST_WIDE, GRID_SIZE * GRID_ADJUST_WIDE);
		}

		/// <summary>
		/// Centre of the top-left cell of a field with the given cell size (normal and wide).
		/// </summary>
		public static Vector2 GetGridPos(Vector2 gridScale)
		{
			return GetCellCenter(GRID_LEFT_X, GRID_TOP_Y, gridScale);
		}

		/// <summary>
		/// Centre of the top-left cell of the narrow field.
		/// </summary>
		public static Vector2 GetGridPos_Narrow(Vector2 gridScale)
		{
			return GetCellCenter(GRID_LEFT_X, GRID_TOP_Y_NARROW, gridScale);
		}

		private static Vector2 GetCellCenter(float left, float top, Vector2 gridScale)
		{
			return new Vector2(left - SCREEN_CENTER_X + gridScale.x / 2, -(top - SCREEN_CENTER_Y) - gridScale.y / 2);
		}
	}
}
