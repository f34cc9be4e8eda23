/*
 * Base for move evaluators that score candidate placements of the current piece using one decision
 * tree per piece type and orientation. LoadAllTrees goes through every type and orientation pair
 * and skips any pair that the overwrite methods redirect to another pair. LoadTree reads each
 * remaining tree from a binary TextAsset into the list at TREECONTEXTINDEX. Evaluate passes every
 * AIMovePath, together with the current tetrimino, to the subclass's EvaluateMove. The mass-center
 * helpers give integer averages of a move's four mino cells.
 */
namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// AIBaseDecisionTreeMoveEvaluator.
	/// decision tree ベースの評価ロジックに使用するクラスです.
	/// Evaluatorごとに、ここから派生させて使用すると良い.
	/// </summary>
	public abstract class AIBaseDecisionTreeMoveEvaluator : AIIMoveEvaluator
	{
		protected enum eConstants
		{
			kTetriminoIdOffset = 3,
		};

		protected ObnerixCore mState;
		protected int[,] mMinoCoords = new int[4,2];


		public AIBaseDecisionTreeMoveEvaluator(ObnerixCore currentState)
		{
			mState = currentState;
		}
		
		/// <summary>
		/// Each orientation takes a block of numTypes entries. Type value 2 with orientation value
		/// 1 gives index 2 + numTypes.
		/// </summary>
		public static int TREECONTEXTINDEX(TetriminoId.Type type, Orientation.Type orient) 
		{ 
			return (int)type + ((int)orient * (int)TetriminoId.Type.numTypes); 
		}
		
		/// <summary>
		/// Destruct this instance.
		/// </summary>
		public virtual void Destruct()
		{
		}

		/// <summary>
		/// すべての木構造をロードします.
		/// </summary>
		/// <param name="trees">Trees.</param>
		/// <param name="filePath">読み込むファイルの場所.</param>
		public void LoadAllTrees(System.Collections.Generic.List<AIDecisionTree> trees, string filePath)
		{
			for(TetriminoId.Type type = TetriminoId.Type.first; type < TetriminoId.Type.numTypes; ++type)
			{
				for(Orientation.Type orient = Orientation.Type.first; orient < Orientation.Type.numOrientations; ++orient)
				{
					// AIファイル生成用。このifを抜いて、PassGenerator.csを実行すると、AIデータが生成される。
					if(orient != GetOverwrittenOrientation(type, orient) || type != GetOverwrittenType(type, orient))
						continue;
					
					// The asset path is filePath followed by the piece letter and then the
					// orientation letter.
					string treePath = filePath + ObnerixCoreUtils.GetTetriminoLetter(type) +ObnerixCoreUtils.GetOrientationLetter(orient);
					
					LoadTree(trees, type, orient, treePath);
				}
			}
		}
		
		/// <summary>
		/// AIの解析式を返す.
		/// デバッグ用です.
		/// </summary>
		public virtual string GetAIMessage()
		{
			return string.Empty;
		}
		
		
		/// <summary>
		/// 引数のMoveに設定されている採点を返します.
		/// この採点順に実際にブロックを並べます.
		/// </summary>
		public void Evaluate( System.Collections.Generic.List<DRASANEX.ObnerixAI.AIMovePath> movePathList )
		{
			EvaluateMoves(movePathList);
		}
		
		/// <summary>
		/// Does nothing by default. Subclasses may override it to adjust after a move is chosen.
		/// </summary>
		public virtual void Calibrate(System.Collections.Generic.List<DRASANEX.ObnerixAI.AIMovePath> movePathList, int recycleCount, int moveId, DRASANEX.ObnerixAI.AIMovePath selectedMove)
		{
		}

		
		protected abstract void EvaluateMove(DRASANEX.ObnerixAI.AIMovePath move, Tetrimino tetrimino);
		protected abstract string GetFileDirectory();
		protected abstract void SetGameData( DRASANEX.ObnerixCore.TetriminoId.Type type, DRASANEX.ObnerixAI.AIMovePath move);
		protected abstract int[] GetData();
		protected abstract int GetDataSize();

		/// <summary>
		/// 木データを読み込みます..
		/// </summary>
		/// <param name="trees">Trees.</param>
		/// <param name="treePath">木データの場所.</param>
		protected void LoadTree(System.Collections.Generic.List<AIDecisionTree> trees, TetriminoId.Type type, Orientation.Type orient, string treePath)
		{
			// The list must already hold a tree at this index. If the asset is missing, the tree
			// is left as it was.
			AIDecisionTree tree = trees[TREECONTEXTINDEX(type, orient)];
			string path = treePath;
			UnityEngine.TextAsset binAsset = Singleton<ResourceManager>.GetInstance().LoadTextAsset(path);
			
			if (binAsset != null)
			{
				System.IO.MemoryStream stream= new System.IO.MemoryStream(binAsset.bytes);
				System.IO.BinaryReader rdr = new System.IO.BinaryReader(stream);
				// The node count is the byte length divided by AINode.GetSize(), and any bytes
				// left over at the end are ignored. GetSize must equal the bytes read per node:
				// one Int32, one Single and ten UInt32.
				int numBytes = (int)rdr.BaseStream.Length;
				AINode temp = new AINode();
				
				int nodeSize = AINode.GetSize();
				int numNodesLoaded = (int)(numBytes / nodeSize);
				
				int idx = 0;
				
				for (int i = 0; i < numNodesLoaded; i++)
				{
					// Nodes are numbered from 0 in file order, so the child values read below
					// refer to these positions.
					AINode node = new AINode(idx++);
					node.SetDataIndex(rdr.ReadInt32());
					node.SetNodeScore(rdr.ReadSingle());
					
					for (int ci = 0; ci < 10; ci++)
					{
						uint childIndex = rdr.ReadUInt32();
						node.SetChild(ci, childIndex);
					}
					
					tree.AddNode(node);
				}
			}
		}


		protected void EvaluateMoves( System.Collections.Generic.List<DRASANEX.ObnerixAI.AIMovePath> movePathList )
		{
			// With no current piece, no move is scored.
			Tetrimino currentTetrimino = mState.GetConstTetriminoManager().GetCurrentTetrimino( false );
			
			if( currentTetrimino==null )
				return;

			foreach( DRASANEX.ObnerixAI.AIMovePath move in movePathList )
			{
				EvaluateMove( move, currentTetrimino );
			}
		}
		
		/// <summary>
		/// ミノの回転と位置を指定して、その回転と位置で配置した時のブロックの重心のＸ座標を返します.
		/// </summary>
		/// <returns>The mass center X.</returns>
		/// <param name="move">Move.</param>
		protected int GetMassCenterFloorX(DRASANEX.ObnerixAI.AIMovePath move)
		{
			TetriminoId.Type type = mState.GetConstTetriminoManager().GetTetriminoType();
			
			// ミノごとに特別な処理が必要
			
			bool requiresTempAdjustment = (type == TetriminoId.Type.typeS && (move.mOrientation == Orientation.Type.north || move.mOrientation == Orientation.Type.south));
			
			// S in north or south starts the sum at -1. For example, columns 3, 4, 4 and 5 sum to
			// 16, giving 4, or 15 / 4 = 3 with the adjustment. C# integer division truncates
			// toward zero.
			int initialXCoord = (requiresTempAdjustment == true ? -1 : 0);
			
			int massCenterX = initialXCoord;
			for(Tetrimino.MinoID i = Tetrimino.MinoID.minoIDRoot; i < Tetrimino.MinoID.minoIDCount; ++i)
			{
				int[] minoCoords = new int[2];
				mState.GetConstTetriminoManager().GetCurrentTetrimino(false).GetPatternOffset(move.mOrientation, i, minoCoords);
				massCenterX += move.mPositionColumn + minoCoords[0];
			}
			
			massCenterX /= 4;
			
			return massCenterX;
		}


		protected int GetMassCenterFloorY(DRASANEX.ObnerixAI.AIMovePath move)
		{
			// The sum always starts at -1. For example, rows 10, 10, 11 and 11 give 41 / 4 = 10.
			int massCenterY = -1;
			for(Tetrimino.MinoID i = Tetrimino.MinoID.minoIDRoot; i < Tetrimino.MinoID.minoIDCount; ++i)
			{
				int[] minoCoords = new int[2];
				mState.GetConstTetriminoManager().GetCurrentTetrimino(false).GetPatternOffset(move.mOrientation, i, minoCoords);
				massCenterY += move.mPositionRow + minoCoords[1];
			}
			
			massCenterY /= 4;
			
			return massCenterY;
		}

		
		/// <summary>
		/// Z and J always flip, T flips only when west, and every other type does not.
		/// </summary>
		protected bool IsFlipHorizontally(TetriminoId.Type type, Orientation.Type orient)
		{
			bool flipHorz = false;

			switch( type )
			{
			case TetriminoId.Type.typeZ:
				flipHorz = true;
				break;
			case TetriminoId.Type.typeT:
				flipHorz = (orient == Orientation.Type.west );
				break;
			case TetriminoId.Type.typeJ:
				flipHorz = true;
				break;
			}

			return flipHorz;
		}
		
		protected Orientation.Type GetOverwrittenOrientation(TetriminoId.Type type, Orientation.Type orient)
		{
			Orientation.Type newOrient = orient;
			
			switch( type )
			{
			case TetriminoId.Type.typeO:
				newOrient = Orientation.Type.north;
				break;
			case TetriminoId.Type.typeZ:
			case TetriminoId.Type.typeS:
			case TetriminoId.Type.typeI:
				if( orient == Orientation.Type.south )
				{
					newOrient =  Orientation.Type.north;
				}
				else if( orient == Orientation.Type.west )
				{
					newOrient = Orientation.Type.east;
				}
				break;
			case TetriminoId.Type.typeT:
				if( orient == Orientation.Type.west )
				{
					newOrient = Orientation.Type.east;
				}
				break;
			case TetriminoId.Type.typeJ:
				if( orient == Orientation.Type.east )
				{
					newOrient = Orientation.Type.west;
				}
				else if( orient == Orientation.Type.west )
				{
					newOrient = Orientation.Type.east;
				}
				break;
			case TetriminoId.Type.typeKana:
			case TetriminoId.Type.numTypes:
				break;
			}
			
			return newOrient;
		}
		
		/// <summary>
		/// Z is stored under S, and J under TetriminoId.Type.first. Combined with the orientation
		/// map, this is why LoadAllTrees skips some pairs.
		/// </summary>
		protected TetriminoId.Type GetOverwrittenType(TetriminoId.Type type, Orientation.Type orient)
		{
			TetriminoId.Type newType = type;
			
			switch( type )
			{
			case TetriminoId.Type.typeZ:
				newType = TetriminoId.Type.typeS;
				break;
			case TetriminoId.Type.typeJ:
				newType = TetriminoId.Type.first;
				break;
			default:
				break;
			}
			
			return newType;
		}
	}
}
