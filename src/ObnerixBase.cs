/*
 * Base scene for the block puzzle. It holds the quest engine, the size and position of the drawn
 * grid, and the sprite buffers for the field, falling piece, ghost, hold, queue and drop
 * candidates. Subclasses set positions and sizes, hand in buffers through the SetBase methods and
 * then build the engine. RedrawMatrix copies the engine's matrix and current piece into the
 * buffers. Engine rows count from the bottom and drawn rows from the top, so every row goes
 * through MatrixRowToDrawRow. Piece shapes come from one static 4x4 table per type and rotation,
 * built from the engine's tetriminos together with the offsets needed to place them.
 */
using System.Collections.Generic;
using UnityEngine;
using DRASANEX.ObnerixCore;
using DRASANEX.ObnerixQuest;

/// <summary>
/// The base of the puzzle scene (ObnerixMain): the quest engine and its controller, the
/// drawing data of the field, the falling piece, the ghost, the queue and the hold.
/// </summary>
public class ObnerixBase : SceneBase
{
	/// <summary>
	/// Block colours as the battle receives them (the values of Coloring.ID).
	/// </summary>
	public enum BlockType
	{
		/// <summary>
		/// Each value equals its Coloring.ID, so a colour cast from either enum gives the same int.
		/// </summary>
		Orange_e = Coloring.ID.orange,
		Blue_e = Coloring.ID.darkBlue,
		Green_e = Coloring.ID.green,
		Red_e = Coloring.ID.red,
		Purple_e = Coloring.ID.purple,
		Yellow_e = Coloring.ID.yellow,
		LightBlue_e = Coloring.ID.lightBlue,
	}

	/// <summary>
	/// The monster attribute each block colour stands for (MonsterData.Attribute's values);
	/// IT is the block without attribute.
	/// </summary>
	public enum BlockAttribute
	{
		IT = MonsterData.Attribute.dummy_e,
		ORANGE = MonsterData.Attribute.earth_e,
		BLUE = MonsterData.Attribute.water_e,
		RED = MonsterData.Attribute.fire_e,
		GREEN = MonsterData.Attribute.wind_e,
		PURPLE = MonsterData.Attribute.dark_e,
		YELLOW = MonsterData.Attribute.light_e,
	}

	/// <summary>
	/// One cell of a drawn block buffer: its object and sprite on the screen.
	/// </summary>
	public class ObnerixField
	{
		public GameObject obj;
		public UISprite sprite;
		public int x;
		public int y;
		/// <summary>
		/// -1 means an empty cell; SetFieldColor hides the object for any negative colour.
		/// </summary>
		public int color = -1;
	}

	/// <summary>
	/// The falling piece as it is drawn: type, rotation, top-left cell (x, y), centre cell
	/// (x_c, y_c) and the quick drop value it landed with.
	/// </summary>
	public class DropData
	{
		/// <summary>
		/// type -1 marks no piece; drawDrop then clears every cell of its buffer.
		/// </summary>
		public int type = -1;
		public int rot;
		public int x;
		public int y;
		public int x_c;
		public int y_c;
		public float quick;
		public int color = -1;

		/// <summary>
		/// Copies every field by value; other must not be null.
		/// </summary>
		public void CopyFrom(DropData other)
		{
			type = other.type;
			rot = other.rot;
			x = other.x;
			y = other.y;
			x_c = other.x_c;
			y_c = other.y_c;
			quick = other.quick;
			color = other.color;
		}
	}

	/// <summary>
	/// A piece of the queue as it is drawn.
	/// </summary>
	public class NextDrop
	{
		public int type = -1;
		public int rot;
	}

	/// <summary>
	/// The held piece as it is drawn; type -1 is an empty hold.
	/// </summary>
	public class HoldData
	{
		public int type = -1;
		public int rot;
		public int color = -1;
	}

	// ブロックの色の数(Coloring.IDの色)
	protected const int BLOCK_COLOR_COUNT = 7;
	// 通常フィールドの列数と行数(見える部分)
	protected const int DEFAULT_COLUMNS = 8;
	protected const int DEFAULT_ROWS = 14;
	// 画面(640x960)の中心
	protected const float SCREEN_CENTER_X = 320.0f;
	protected const float SCREEN_CENTER_Y = 480.0f;

	// ブロックの色ごとのスプライト名(Coloring.IDの順)
	protected static readonly string[] BLOCK_SPRITE_NAMES =
	{
		"BlockOrange", "BlockBlue", "BlockGreen", "BlockRed", "BlockPurple", "BlockYellow", "BlockSkyBlue",
	};
	protected const string BLOCK_SPRITE_EMPTY = "BlockGray";

	protected QuestEngine mEngine;
	protected IGameActionReceiver mController;
	protected GameSession mGameSession;
	/// <summary>
	/// BuildEngine sizes the engine from these two; SetBaseFieldBuf overwrites them with the
	/// buffer's size.
	/// </summary>
	protected int mColumns = DEFAULT_COLUMNS;
	protected int mRows = DEFAULT_ROWS;

	protected HoldData mHoldData = new HoldData();

	public HoldData CurrentHoldData { get { return mHoldData; } }

	// ブロックを置く親(パズル画面のパネル)とアトラス
	protected GameObject nguiPanel;
	protected UIAtlas mAtlas;

	// グリッド: 左上の位置(640x960の画面で下向きが正)と1マスの大きさ
	protected float mGridLeftX;
	protected float mGridTopY;
	protected float mGridDrawWidth = 44.0f;
	protected float mGridDrawHeight = 44.0f;
	protected float mGridAdjust = 1.0f;
	// 枠の太さと、枠の外側の幅と高さ
	protected float mFrameWidth;
	protected float mFrameSideWidth;
	protected float mFrameBottomHeight;

	// 描画バッファ: フィールド[列,行](行0が上)、落下中、ゴースト、ホールド、NEXT、落下候補
	protected ObnerixField[,] mFieldBuffer;
	protected int mFieldBufWidth;
	protected int mFieldBufHeight;
	protected ObnerixField[,] mDropBuffer;
	protected ObnerixField[,] mShadowBuffer;
	protected ObnerixField[,] mHoldBuffer;
	protected System.Collections.ArrayList mNextDropBufArray = new System.Collections.ArrayList();
	protected List<ObnerixField[,]> mDropCandidateBufArray = new List<ObnerixField[,]>();
	protected int mDropCandidateBufCount;

	// フィールドに作ったブロックのオブジェクト(破棄用)と、使い終わって消すのを待つオブジェクト
	protected List<GameObject> fieldObjectArray = new List<GameObject>();
	protected List<GameObject> fieldObjectCacheArray = new List<GameObject>();

	// テトリミノの形[種類][回転, y, x] (0より大きいマスがブロック)
	protected List<int[,,]> mBlockDataGen = sBlockDataGen;
	/// <summary>
	/// Static fields initialise in textual order: this call fills mBlockOriginX and mBlockOriginY,
	/// which have no initialiser and so keep those values.
	/// </summary>
	private static readonly List<int[,,]> sBlockDataGen = BuildBlockDataGen();

	// 描画中の落下ミノ、ゴースト、着地した位置
	protected DropData dropData = new DropData();
	protected DropData dropShadow = new DropData();
	protected DropData dropGround = new DropData();

	// 小さいブロック(NEXT、ホールド)の大きさと位置(NGUIのローカル座標、上が正).
	// NEXTは1つ目が右上で、2つ目からは下に並ぶので、1つ分の高さは負
	protected int mSmallBlockDrawWidth = 20;
	protected int mSmallBlockDrawHeight = 20;
	protected int mNextDrawPosX = 253;
	protected int mNextDrawPosY = 330;
	protected int mNextDrawHeight = -70;
	protected Vector2 mHoldMinoDrawPosition = new Vector2(-30.0f, 20.0f);

	public QuestEngine Engine { get { return mEngine; } }
	public int Columns { get { return mColumns; } }
	public int Rows { get { return mRows; } }
	public float GridDrawWidth { get { return mGridDrawWidth; } }
	public float GridDrawHeight { get { return mGridDrawHeight; } }
	public ObnerixField[,] Field_buf { get { return mFieldBuffer; } }
	public ObnerixField[,] Hold_buf { get { return mHoldBuffer; } }
	public System.Collections.ArrayList NextDropBufArray { get { return mNextDropBufArray; } }
	public DropData CurrentDropData { get { return dropData; } }
	public List<int[,,]> BlockDataGen { get { return mBlockDataGen; } }
	public int SmallBlockDrawWidth { get { return mSmallBlockDrawWidth; } }
	public int SmallBlockDrawHeight { get { return mSmallBlockDrawHeight; } }
	public int NextDrawPosX { get { return mNextDrawPosX; } }
	public int NextDrawPosY { get { return mNextDrawPosY; } }
	public int NextDrawHeight { get { return mNextDrawHeight; } }
	public Vector2 HoldMinoDrawPosition { get { return mHoldMinoDrawPosition; } }

	/// <summary>
	/// テトリミノの形の表を、エンジンのテトリミノ(基準ミノからのずれ)から作ります.
	/// 回転ごとに、いちばん左の列といちばん上の行が4x4の枠の左上に来るように置き、
	/// 基準ミノから枠の左上までのずれを mBlockOriginX / mBlockOriginY に残します.
	/// </summary>
	private static List<int[,,]> BuildBlockDataGen()
	{
		List<int[,,]> list = new List<int[,,]>();
		Matrix matrix = new Matrix(4, 4);
		int[] offset = new int[2];
		int typeCount = (int)TetriminoId.Type.typeCount;
		mBlockOriginX = new int[typeCount, 4];
		mBlockOriginY = new int[typeCount, 4];
		for (int type = 0; type < typeCount; ++type)
		{
			Tetrimino tetrimino = TetriminoFactory.Create((TetriminoId.Type)type, matrix);
			int[,,] blocks = new int[4, 4, 4];
			for (int rot = 0; rot < 4; ++rot)
			{
				int minX = int.MaxValue;
				int maxY = int.MinValue;
				for (int id = 0; id < (int)Tetrimino.MinoID.minoIDCount; ++id)
				{
					// The first pass finds the leftmost column and the highest row of the four
					// minos; in these offsets y grows upward.
					tetrimino.GetPatternOffset((Orientation.Type)rot, (Tetrimino.MinoID)id, offset);
					minX = Mathf.Min(minX, offset[0]);
					maxY = Mathf.Max(maxY, offset[1]);
				}
				mBlockOriginX[type, rot] = minX;
				mBlockOriginY[type, rot] = maxY;
				for (int id = 0; id < (int)Tetrimino.MinoID.minoIDCount; ++id)
				{
					tetrimino.GetPatternOffset((Orientation.Type)rot, (Tetrimino.MinoID)id, offset);
					int x = offset[0] - minX;
					// y is flipped so the highest mino lands in row 0. Example: offsets x {-1, 0,
					// 1, 0} and y {0, 0, 0, 1} give minX -1 and maxY 1, so the cells (x, y) are
					// (0,1), (1,1), (2,1) and (1,0).
					int y = maxY - offset[1];
					if (0 <= x && x < 4 && 0 <= y && y < 4)
					{
						// type + 1 keeps type 0 above zero, because drawing treats only values
						// above 0 as filled; offsets outside the 4x4 box are dropped.
						blocks[rot, y, x] = type + 1;
					}
				}
			}
			list.Add(blocks);
		}
		return list;
	}

	// 基準ミノ(エンジンの列, 行)から形の枠の左上(列, 行)までのずれ[種類, 回転]
	protected static int[,] mBlockOriginX;
	protected static int[,] mBlockOriginY;

	#region grid

	protected void SetBaseGridPosition(float leftX, float topY)
	{
		mGridLeftX = leftX;
		mGridTopY = topY;
	}

	protected void SetBaseGridSize(float width, float height)
	{
		mGridDrawWidth = width;
		mGridDrawHeight = height;
	}

	protected void SetBaseFrameSize(float frame, float side, float bottom)
	{
		mFrameWidth = frame;
		mFrameSideWidth = side;
		mFrameBottomHeight = bottom;
	}

	/// <summary>
	/// フィールドの範囲(画面の左下が原点、上向きが正の640x960座標).
	/// </summary>
	public Rect GetFieldSize()
	{
		float width = mFieldBufWidth * mGridDrawWidth;
		float height = mFieldBufHeight * mGridDrawHeight;
		// Flips y to a bottom-left origin. Example: top 100 and 14 rows of 44 give height 616, so
		// y = 960 - 716 = 244.
		return new Rect(mGridLeftX, SCREEN_CENTER_Y * 2.0f - (mGridTopY + height), width, height);
	}

	// マス(列x, 行y: 行0が上)の中心のNGUIのローカル座標
	protected Vector3 GetGridLocalPosition(float x, float y, float z)
	{
		float posx = x * mGridDrawWidth + mGridLeftX;
		float posy = y * mGridDrawHeight + mGridTopY;
		// Example: cell (0, 0) with left 144, top 100 and 44-unit cells gives (144 - 320 + 22, 380
		// - 22) = (-154, 358).
		return new Vector3(posx - SCREEN_CENTER_X + mGridDrawWidth / 2, -(posy - SCREEN_CENTER_Y) - mGridDrawHeight / 2, z);
	}

	// エンジンの行(0が下)を描画の行(0が上)にする
	protected int MatrixRowToDrawRow(int row)
	{
		// Falls back to mRows before a field buffer is set. Example: height 14 maps engine row 0
		// to draw row 13 and row 13 to draw row 0; the mapping is its own inverse.
		return (mFieldBufHeight > 0 ? mFieldBufHeight : mRows) - 1 - row;
	}

	#endregion

	#region draw buffers

	/// <summary>
	/// 描画バッファの1マスを作ります(ブロック1つのスプライト). zposは奥行き、colは最初の色(-1で消す).
	/// </summary>
	protected ObnerixField initObnerixField(int x, int y, int zpos, int col)
	{
		return CreateFieldCell(x, y, zpos, col, mGridDrawWidth, mGridDrawHeight, GetGridLocalPosition(x, y, -zpos));
	}

	/// <summary>
	/// 小さいブロック(NEXT、ホールド)の1マスを作ります.
	/// </summary>
	protected ObnerixField initObnerixFieldSmall(int x, int y, int zpos, int col)
	{
		Vector3 pos = new Vector3(x * mSmallBlockDrawWidth, -y * mSmallBlockDrawHeight, -zpos);
		return CreateFieldCell(x, y, zpos, col, mSmallBlockDrawWidth, mSmallBlockDrawHeight, pos);
	}

	private ObnerixField CreateFieldCell(int x, int y, int zpos, int col, float width, float height, Vector3 pos)
	{
		ObnerixField field = new ObnerixField();
		field.x = x;
		field.y = y;
		field.color = col;
		// Without a panel or GUI manager the cell gets no object, and SetFieldColor then only
		// records its colour.
		if (null != nguiPanel && null != SceneBase._guiMng)
		{
			UISprite sprite = SceneBase._guiMng.CreateSprite<UISprite>("block_" + x + "_" + y, nguiPanel, mAtlas, GetBlockSpriteName(col), pos, UIWidget.Pivot.Center);
			if (null != sprite)
			{
				field.sprite = sprite;
				field.obj = sprite.gameObject;
				// The cell size is applied as the sprite's local scale.
				field.obj.transform.localScale = new Vector3(width, height, 1.0f);
				field.obj.layer = 8;
				field.obj.AddComponent<ObnerixFieldAliveObject>();
				// A cell starts hidden when col is negative.
				VersionUtility.SetActive(field.obj, col >= 0);
				// Tracked so that DestroyFieldObjectArray can remove every created block.
				fieldObjectArray.Add(field.obj);
			}
		}
		return field;
	}

	protected static string GetBlockSpriteName(int color)
	{
		return (0 <= color && color < BLOCK_SPRITE_NAMES.Length) ? BLOCK_SPRITE_NAMES[color] : BLOCK_SPRITE_EMPTY;
	}

	/// <summary>
	/// 1マスの色を変えます(-1で消す). 表示は色が変わった時だけ書き換えます.
	/// </summary>
	protected static void SetFieldColor(ObnerixField field, int color)
	{
		if (null == field)
		{
			return;
		}
		// The colour is stored before the object check, so a cell without an object still keeps
		// the value.
		field.color = color;
		if (null == field.obj)
		{
			return;
		}
		bool visible = color >= 0;
		if (VersionUtility.IsActive(field.obj) != visible)
		{
			VersionUtility.SetActive(field.obj, visible);
		}
		// The sprite name is left as it is when hiding, so showing the cell again in the same
		// colour needs no change.
		if (visible && null != field.sprite)
		{
			string name = GetBlockSpriteName(color);
			if (field.sprite.spriteName != name)
			{
				field.sprite.spriteName = name;
			}
		}
	}

	protected static void SetFieldPosition(ObnerixField field, Vector3 pos)
	{
		if (null != field && null != field.obj)
		{
			field.obj.transform.localPosition = pos;
		}
	}

	protected void SetSpriteDepth(ObnerixField[,] buf, int depth)
	{
		if (null == buf)
		{
			return;
		}
		// foreach over a 2D array visits every cell, null entries included.
		foreach (ObnerixField field in buf)
		{
			if (null != field && null != field.sprite)
			{
				field.sprite.depth = depth;
			}
		}
	}

	protected void SetBaseFieldBuf(int width, int height, ObnerixField[,] buf)
	{
		mFieldBufWidth = width;
		mFieldBufHeight = height;
		// The buffer's size also becomes mColumns and mRows, which BuildEngine uses, so the buffer
		// has to be set first when the engine must match it.
		mColumns = width;
		mRows = height;
		mFieldBuffer = buf;
	}

	protected void SetBaseDropBuf(ObnerixField[,] buf)
	{
		mDropBuffer = buf;
	}

	protected void SetBaseShadowBuf(ObnerixField[,] buf)
	{
		mShadowBuffer = buf;
	}

	protected void SetBaseHoldBuf(ObnerixField[,] buf)
	{
		mHoldBuffer = buf;
	}

	protected void SetBaseDropCandidateBufArray(int count, List<ObnerixField[,]> list)
	{
		mDropCandidateBufCount = count;
		mDropCandidateBufArray = list;
	}

	protected void ClearBaseFieldBuf()
	{
		// Only the references are dropped; the block objects stay in fieldObjectArray until
		// DestroyFieldObjectArray. With the height back at 0, MatrixRowToDrawRow uses mRows.
		mFieldBuffer = null;
		mFieldBufWidth = 0;
		mFieldBufHeight = 0;
	}

	protected void ClearBaseDropBuf()
	{
		mDropBuffer = null;
	}

	protected void ClearBaseShadowBuf()
	{
		mShadowBuffer = null;
	}

	protected void ClearBaseDropCandidateBufArray()
	{
		// A new list replaces the old one, so a list handed in through
		// SetBaseDropCandidateBufArray is left as it was.
		mDropCandidateBufArray = new List<ObnerixField[,]>();
		mDropCandidateBufCount = 0;
	}

	/// <summary>
	/// リストのオブジェクトをすべて破棄して、リストを空にします.
	/// </summary>
	protected void DestroyFieldObjectArray(List<GameObject> list)
	{
		if (null == list)
		{
			return;
		}
		foreach (GameObject obj in list)
		{
			if (null != obj)
			{
				UnityEngine.Object.Destroy(obj);
			}
		}
		list.Clear();
	}

	/// <summary>
	/// 描画バッファのマスをすべて消します.
	/// </summary>
	public void clearDrop(ObnerixField[,] buf)
	{
		if (null == buf)
		{
			return;
		}
		foreach (ObnerixField field in buf)
		{
			SetFieldColor(field, -1);
		}
	}

	/// <summary>
	/// 小さいブロックでテトリミノを描きます. (x, y)は枠の左上のマスのローカル座標です.
	/// </summary>
	public void drawDropSmall(ObnerixField[,] buf, int type, int rot, int x, int y, int color)
	{
		if (null == buf)
		{
			return;
		}
		// An unknown type or rotation leaves blocks null or filled false, which clears all 16
		// cells.
		int[,,] blocks = (0 <= type && type < mBlockDataGen.Count) ? mBlockDataGen[type] : null;
		for (int py = 0; py < 4; ++py)
		{
			for (int px = 0; px < 4; ++px)
			{
				bool filled = null != blocks && 0 <= rot && rot < 4 && blocks[rot, py, px] > 0;
				changeDropSmall(buf, x, y, px, py, filled ? color : -1);
			}
		}
	}

	/// <summary>
	/// 小さいブロックの1マス(px, py)を、枠の左上(x, y)からの位置に置いて色を変えます(-1で消す).
	/// </summary>
	public void changeDropSmall(ObnerixField[,] buf, int x, int y, int px, int py, int color)
	{
		if (null == buf || px < 0 || py < 0 || px >= buf.GetLength(0) || py >= buf.GetLength(1))
		{
			return;
		}
		// Buffers are indexed [column, row], matching the 4x4 box's px and py.
		ObnerixField field = buf[px, py];
		if (null != field && null != field.obj)
		{
			float z = field.obj.transform.localPosition.z;
			// NGUI y grows upward, so lower rows subtract; the cell keeps its own z.
			SetFieldPosition(field, new Vector3(x + px * mSmallBlockDrawWidth, y - py * mSmallBlockDrawHeight, z));
		}
		SetFieldColor(field, color);
	}

	/// <summary>
	/// 4x4の描画バッファにテトリミノを描きます(フィールドのマスの位置).
	/// </summary>
	protected void drawDrop(ObnerixField[,] buf, DropData drop, int color)
	{
		if (null == buf)
		{
			return;
		}
		int[,,] blocks = (null != drop && 0 <= drop.type && drop.type < mBlockDataGen.Count) ? mBlockDataGen[drop.type] : null;
		for (int py = 0; py < 4; ++py)
		{
			for (int px = 0; px < 4; ++px)
			{
				ObnerixField field = buf[px, py];
				// Cells above the field top (drop.y + py below 0) stay hidden; for example, a
				// piece whose box starts at draw row -1 shows only rows 1 to 3 of its box.
				bool filled = null != blocks && 0 <= drop.rot && drop.rot < 4 && blocks[drop.rot, py, px] > 0
					&& drop.y + py >= 0;
				// Only filled cells are moved; empty ones are just hidden.
				if (filled && null != field && null != field.obj)
				{
					float z = field.obj.transform.localPosition.z;
					SetFieldPosition(field, GetGridLocalPosition(drop.x + px, drop.y + py, z));
				}
				SetFieldColor(field, filled ? color : -1);
			}
		}
	}

	/// <summary>
	/// エンジンの盤面をフィールドの描画バッファに写します.
	/// </summary>
	protected void drawField()
	{
		if (null == mEngine || null == mFieldBuffer || null == mEngine.Matrix)
		{
			return;
		}
		Matrix matrix = mEngine.Matrix;
		// Buffer columns beyond the engine's matrix, and draw rows that map outside it, stay
		// empty.
		int columns = Mathf.Min(mFieldBufWidth, matrix.GetNumColumns());
		for (int y = 0; y < mFieldBufHeight; ++y)
		{
			int row = MatrixRowToDrawRow(y);
			for (int x = 0; x < mFieldBufWidth; ++x)
			{
				int color = -1;
				if (x < columns && 0 <= row && row < matrix.GetNumRows())
				{
					Mino mino = matrix.GetAt(x, row);
					if (null != mino)
					{
						// 色の無いミノは灰色のブロック
						color = (int)mino.GetColor();
						if (color < 0 || color >= BLOCK_COLOR_COUNT)
						{
							color = BLOCK_COLOR_COUNT;
						}
					}
				}
				SetFieldColor(mFieldBuffer[x, y], color);
			}
		}
	}

	/// <summary>
	/// 落下中のテトリミノとゴーストを、エンジンから描画データ(dropData, dropShadow)にして描きます.
	/// </summary>
	protected void drawCurrentTetrimino()
	{
		Tetrimino tetrimino = (null != mEngine && null != mEngine.TetriminoManager) ? mEngine.TetriminoManager.GetCurrentTetrimino(false) : null;
		if (null == tetrimino)
		{
			// With no current piece, both data objects and both buffers are cleared so that no
			// stale blocks remain.
			dropData.type = -1;
			dropShadow.type = -1;
			clearDrop(mDropBuffer);
			clearDrop(mShadowBuffer);
			return;
		}
		int type = (int)mEngine.TetriminoManager.GetTetriminoType();
		int rot = (int)tetrimino.GetOrientation();
		int color = (int)tetrimino.GetColor();
		if (type < 0 || type >= mBlockDataGen.Count || rot < 0 || rot >= 4)
		{
			// An out-of-range type or rotation returns without touching the last drawing.
			return;
		}
		int rootCol = tetrimino.GetMinoCol(Tetrimino.MinoID.minoIDRoot);
		int rootRow = tetrimino.GetMinoRow(Tetrimino.MinoID.minoIDRoot);
		SetDropData(dropData, type, rot, rootCol, rootRow, color);

		// ゴースト: 同じ形を落下地点まで下げた位置
		int[] coords = new int[(int)Tetrimino.MinoID.minoIDCount * 2];
		tetrimino.GetGhostMinoCoords(coords);
		// coords holds (column, row) pairs per mino id; only the root's row is taken, and the
		// column stays that of the falling piece.
		int ghostRootRow = coords[(int)Tetrimino.MinoID.minoIDRoot * 2 + 1];
		SetDropData(dropShadow, type, rot, rootCol, ghostRootRow, color);

		drawDrop(mDropBuffer, dropData, color);
		// dropShadow is updated even while the shadow is hidden; only its drawing is skipped.
		if (mShadowVisible)
		{
			drawDrop(mShadowBuffer, dropShadow, color);
		}
	}

	protected void SetDropData(DropData drop, int type, int rot, int rootCol, int rootRow, int color)
	{
		drop.type = type;
		drop.rot = rot;
		drop.color = color;
		// Example: a root at column 3, row 10 with origin offsets -1 and 1 on a 14-row field gives
		// x 2, y = 13 - 11 = 2, x_c 3 and y_c = 13 - 10 = 3.
		drop.x = rootCol + mBlockOriginX[type, rot];
		drop.y = MatrixRowToDrawRow(rootRow + mBlockOriginY[type, rot]);
		drop.x_c = rootCol;
		drop.y_c = MatrixRowToDrawRow(rootRow);
	}

	#endregion

	#region matrix view

	// フィールドの表示(盤面のマス)を出すか: 裏(盤面)と表(落下中のミノ、ゴースト)
	private bool mFieldBackVisible = true;
	private bool mFieldFrontVisible = true;

	/// <summary>
	/// 盤面と落下中のミノを描き直します(MatrixViewから、盤面が変わった時).
	/// </summary>
	public void RedrawMatrix()
	{
		// Each half is drawn only while its flag is on, so a hidden half stays cleared across
		// redraws.
		if (mFieldBackVisible)
		{
			drawField();
		}
		if (mFieldFrontVisible)
		{
			drawCurrentTetrimino();
		}
	}

	/// <summary>
	/// フィールドの1マスの色を直接変えます(行0が上. -1で消す).
	/// </summary>
	public void changeField(int x, int y, int color)
	{
		// Uses draw coordinates and ignores cells out of range; while the back is visible, the
		// next drawField overwrites the cell.
		if (null == mFieldBuffer || x < 0 || y < 0 || x >= mFieldBufWidth || y >= mFieldBufHeight)
		{
			return;
		}
		SetFieldColor(mFieldBuffer[x, y], color);
	}

	/// <summary>
	/// 盤面(裏)を出すか消すか.
	/// </summary>
	public void SetFieldBackVisible(bool visible)
	{
		// The flag is stored even without a buffer and takes effect on the next RedrawMatrix.
		mFieldBackVisible = visible;
		if (null == mFieldBuffer)
		{
			return;
		}
		if (visible)
		{
			drawField();
		}
		else
		{
			clearDrop(mFieldBuffer);
		}
	}

	/// <summary>
	/// 落下中のミノとゴースト(表)を出すか消すか.
	/// </summary>
	public void SetFieldFrontVisible(bool visible)
	{
		mFieldFrontVisible = visible;
		if (visible)
		{
			drawCurrentTetrimino();
		}
		else
		{
			clearDrop(mDropBuffer);
			clearDrop(mShadowBuffer);
		}
	}

	/// <summary>
	/// ゴースト(落下地点の影)を出すか. ワンタッチ操作では落下候補を出すので影は出しません.
	/// </summary>
	public void SetShadowVisible(bool visible)
	{
		mShadowVisible = visible;
		// Turning the shadow on does not redraw it; it appears at the next drawCurrentTetrimino.
		if (!visible)
		{
			clearDrop(mShadowBuffer);
		}
	}
	/// <summary>
	/// Starts as true, so the ghost is drawn until SetShadowVisible(false).
	/// </summary>
	private bool mShadowVisible = true;

	#endregion

	/// <summary>
	/// Builds the engine of a quest: the same pieces as a co-op engine's, driven by this scene.
	/// </summary>
	protected virtual void BuildEngine()
	{
		QuestEngineBuilder builder = new QuestEngineBuilder();
		// Uses mColumns and mRows as they stand at the time of the call; the built engine is cast
		// to QuestEngine.
		mEngine = (QuestEngine)builder.Build(mGameSession, mColumns, mRows, 0, false);
	}

	public DRASANEX.ObnerixCore.ObnerixCore.State getEngineState()
	{
		// Returns stateInvalid before the engine is built.
		return (mEngine != null) ? mEngine.GetState() : DRASANEX.ObnerixCore.ObnerixCore.State.stateInvalid;
	}

	public PuzzleSkillManager getPuzzleSkillManager()
	{
		return (mEngine != null) ? mEngine.PuzzleSkillManager : null;
	}

	public int getLineStockCount()
	{
		// The engine's matrix is read as a QuestMatrix; the count is 0 before the engine is built.
		return (mEngine != null) ? ((QuestMatrix)mEngine.Matrix).LineCount : 0;
	}
}
