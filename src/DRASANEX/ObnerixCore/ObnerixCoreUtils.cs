/*
 * Converts tetrimino types and orientations into single letters and measures how close two placed
 * tetriminos come. The letter helpers log a Unity warning and return '?' for any value they do not
 * list.
 */
using System;
using DRASANEX.ObnerixCommon;

namespace DRASANEX.ObnerixCore
{
    //--------------------------------------------------
    //--------------------------------------------------
    //--------------------------------------------------
    public class ObnerixCoreUtils
    {
		/// <summary>
		/// TetriminoId.Type.first maps to 'L'; typeInvalid gives '-', which is distinct from the
		/// '?' used for unlisted values.
		/// </summary>
		static public char GetTetriminoLetter(TetriminoId.Type type) 
		{
			switch(type)
			{
			case TetriminoId.Type.typeO: return 'O'; 
			case TetriminoId.Type.typeI: return 'I';
			case TetriminoId.Type.typeT: return 'T';
			case TetriminoId.Type.first: return 'L';
			case TetriminoId.Type.typeJ: return 'J';
			case TetriminoId.Type.typeS: return 'S';
			case TetriminoId.Type.typeZ: return 'Z';
			case TetriminoId.Type.typeInvalid: return '-';
				default:
				UnityEngine.Debug.LogWarning("ObnerixUtils::GetTetriminoLetter : Unknown type");
				return '?';
			}
		}

		/// <summary>
		/// Orientation.Type.first maps to 'N'.
		/// </summary>
		static public char GetOrientationLetter(Orientation.Type type) 
		{
			switch(type)
			{
			case Orientation.Type.first: return 'N'; 
			case Orientation.Type.east: return 'E';
			case Orientation.Type.south: return 'S';
			case Orientation.Type.west: return 'W';
			default:
				UnityEngine.Debug.LogWarning("ObnerixUtils::GetOrientationLetter : Unknown type");
				return '?';
			}
		}

		// returnes minimal distance between 2 tetriminos in their actual orientations
		static public float GetDistanceBetweenTetriminos( Tetrimino tetrimino1, ObnerixCommon.ObnerixUtils.Coord2i root1, Orientation.Type orientation1, Tetrimino tetrimino2, ObnerixCommon.ObnerixUtils.Coord2i root2, Orientation.Type orientation2)
		{
			// Stays at float.MaxValue and is returned unchanged if the MinoID range is empty.
			float distance = float.MaxValue;

			// Both buffers are reused across iterations; GetPatternOffset fills index 0 with the X
			// offset and index 1 with the Y offset, as the sums below use them.
			int[] offsetPos1 = new int[2];
			int[] offsetPos2 = new int[2];
			// Compares every mino of the first piece with every mino of the second and keeps the
			// smallest distance: root (0,0) with offset (1,0) against root (3,4) with offset (0,0)
			// gives a = -2, b = -4 and sqrt(20) = 4.47. Overlapping cells give 0.
			for(Tetrimino.MinoID mino1 = Tetrimino.MinoID.minoIDRoot; mino1 < Tetrimino.MinoID.minoCount; ++mino1)
			{
				tetrimino1.GetPatternOffset(orientation1, mino1, offsetPos1);
				for(Tetrimino.MinoID mino2 = Tetrimino.MinoID.minoIDRoot; mino2 < Tetrimino.MinoID.minoCount; ++mino2)
				{
					tetrimino2.GetPatternOffset(orientation2, mino2, offsetPos2);
					
					float a = (root1.mX + offsetPos1[0]) - (root2.mX + offsetPos2[0]);
					float b = (root1.mY + offsetPos1[1]) - (root2.mY + offsetPos2[1]);
					float tmpDist =  (float) System.Math.Sqrt(a*a + b*b);
					if(tmpDist < distance)
					{
						distance = tmpDist;
					}
				}
			}

			return distance;
		}


    }
}
