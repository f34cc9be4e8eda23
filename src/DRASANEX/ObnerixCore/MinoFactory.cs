/*
 * Builds a new Mino for one piece cell. Its color is chosen from the tetrimino type, and the
 * orientation and the extra info fields are copied from the tetrimino info.
 */
namespace DRASANEX.ObnerixCore
{
	public class MinoFactory
	{
		public MinoFactory()
		{
		}
						
		public static Mino Create(sTetriminoInfo tetriminoInfo, Orientation.Type o)
		{		
			Coloring.ID pColor = Coloring.ID.invalid;
			// Each listed type has a fixed color, typeM takes the color stored in the info, and a
			// type with no case leaves the color invalid.
			switch (tetriminoInfo.tetriminoType)	
			{
			case TetriminoId.Type.typeO:
				pColor = Coloring.ID.yellow;
				break;
			case TetriminoId.Type.typeI:
				pColor = Coloring.ID.lightBlue;
				break;
			case TetriminoId.Type.typeT:
				pColor = Coloring.ID.purple;
				break;
			case TetriminoId.Type.first:
				pColor = Coloring.ID.first;
				break;
			case TetriminoId.Type.typeJ:
				pColor = Coloring.ID.darkBlue;
				break;
			case TetriminoId.Type.typeS:
				pColor = Coloring.ID.green;
				break;
			case TetriminoId.Type.typeZ:
				pColor = Coloring.ID.red;
				break;
			case TetriminoId.Type.typeM:
				{
					pColor = (Coloring.ID)tetriminoInfo.color;
				}
				break;
			}
			
			Mino pMino = new Mino();
			pMino.SetColor(pColor);
			pMino.SetOrientation(o);
			pMino.SetAdditionalInfo(tetriminoInfo.additionalInfo);
			pMino.SetInfoType(tetriminoInfo.infoType);
			pMino.SetInfoTypeId(tetriminoInfo.infoTypeId);
			return pMino;
		}
	}
}
