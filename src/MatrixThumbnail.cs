/*
 * Draws a small copy of a puzzle grid from text snapshots and mirrors it into the main game view
 * while watching. InitMatrixThumbnail builds one background quad plus seven hidden block quads per
 * cell, all sharing one material. SetMatrixDraw and SetTetriminoDraw parse strings into mColBuf
 * and mTetriminoBuf, and DrawMatrix and DrawTetrimino then show the matching quads. When mWatching
 * is set, those draws and the drop, line-clear and technique calls are also forwarded to
 * mObnerixMain's views. DeleteMatrixThumbnail releases the meshes and objects and clears the
 * buffers, so InitMatrixThumbnail must run before any other call.
 */
using System;
using System.Text;
using UnityEngine;

public class MatrixThumbnail
{
	private const int ThumbBlockDrawWidth = 11;

	private const int ThumbBlockDrawHeight = 8;

	private const int mMatNum = 7;

	private UIAtlas mObnerixAtlas;

	private ObnerixMain mObnerixMain;

	private int mColumns;

	private int mRows;

	/// <summary>
	/// Settled colors indexed [column, row]; -1 marks an empty cell, and 0 to 6 select a block
	/// sprite.
	/// </summary>
	private int[,] mColBuf;

	/// <summary>
	/// Four x,y pairs for the falling piece, stored as x0,y0,x1,y1 and so on; -1 coordinates fall
	/// outside the grid, so setMinoColor ignores them.
	/// </summary>
	private int[] mTetriminoBuf;

	private bool mWatching;

	private GameObject mMeshRoot;

	private Material mAtlasMat;

	private GameObject mBackMesh;

	/// <summary>
	/// Seven layers of cols*rows quads, one layer per color, at index x + y*cols + color*cols*rows;
	/// with 10 columns and 20 rows, color 2 at (3,4) is 3 + 40 + 400 = 443.
	/// </summary>
	private GameObject[] mBlockMesh;

	/// <summary>
	/// Current piece color, or -1 when the last piece string was too short, in which case
	/// DrawTetrimino draws nothing.
	/// </summary>
	private int mTetriminoColor = -1;

	/// <summary>
	/// Keeps the last parsed piece color even after mTetriminoColor is reset, so DrawLineClear can
	/// still use it.
	/// </summary>
	private int mTetriminoLastColor = -1;

	private bool mLose;

	public MatrixThumbnail()
	{
	}

	public bool IsLose()
	{
		return mLose;
	}

	public bool IsWatching()
	{
		return mWatching;
	}

	public void InitMatrixThumbnail(UIAtlas atlas, ObnerixMain tetrismain, int playerid)
	{
		mLose = false;
		mObnerixAtlas = atlas;
		mObnerixMain = tetrismain;
		mColumns = mObnerixMain.Columns;
		mRows = mObnerixMain.Rows;
		// Every quad shares this one material, so SetLose can gray out the whole thumbnail by
		// swapping a single shader.
		mAtlasMat = new Material(Shader.Find("Mobile/solmelix/UI/Texture"));
		mAtlasMat.mainTexture = mObnerixAtlas.texture;
		mColBuf = new int[mColumns, mRows];
		for (int i = 0; i < mRows; i++)
		{
			for (int j = 0; j < mColumns; j++)
			{
				mColBuf[j, i] = -1;
			}
		}
		mTetriminoBuf = new int[8];
		for (int k = 0; k < 4; k++)
		{
			mTetriminoBuf[k * 2] = -1;
			mTetriminoBuf[k * 2 + 1] = -1;
		}
		mMeshRoot = new GameObject();
		mMeshRoot.name = "MatrixThumbnail";
		Singleton<GUIManager>.GetInstance().SetParent(null, mMeshRoot);
		UIAtlas.Sprite sprite = mObnerixAtlas.GetSprite("BackGround");
		// The background UVs use a sub-rectangle inset from the BackGround sprite's outer rect; V
		// is flipped with 1 minus the value because the atlas rect measures from the top.
		float u = (sprite.outer.xMin + 144f) / (float)mObnerixAtlas.texture.width;
		float v = 1f - (sprite.outer.yMax - 102f) / (float)mObnerixAtlas.texture.height;
		float u2 = (sprite.outer.xMax - 145f) / (float)mObnerixAtlas.texture.width;
		float v2 = 1f - (sprite.outer.yMin + 11f) / (float)mObnerixAtlas.texture.height;
		mBackMesh = CreateSimpleMesh(mAtlasMat, u, v, u2, v2);
		mBackMesh.renderer.castShadows = false;
		mBackMesh.renderer.receiveShadows = false;
		mBackMesh.transform.parent = mMeshRoot.transform;
		// z = 2 places the background behind the block quads, which sit at z = 1.
		mBackMesh.transform.localPosition = new Vector3(0f, 0f, 2f);
		mBackMesh.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
		// A unit quad scaled to the whole grid, at 11 by 8 units per cell, the same size as each
		// block quad.
		mBackMesh.transform.localScale = new Vector3(11 * mColumns, 8 * mRows, 1f);
		mBackMesh.layer = 8;
		mBlockMesh = new GameObject[7 * mColumns * mRows];
		string[] array = new string[7] { "BlockOrange", "BlockBlue", "BlockRed", "BlockGreen", "BlockPurple", "BlockYellow", "BlockSkyBlue" };
		for (int l = 0; l < 7; l++)
		{
			for (int m = 0; m < mRows; m++)
			{
				for (int n = 0; n < mColumns; n++)
				{
					// Cell centers are offset so the grid is centered on mMeshRoot; with 10
					// columns, column 0 sits at -55 + 5 = -50 and column 9 at 49, and row 0 gets
					// the lowest y.
					int num = -(mColumns * 11) / 2 + 5;
					int num2 = -(mRows * 8) / 2 + 4;
					num += n * 11;
					num2 += m * 8;
					UIAtlas.Sprite sprite2 = mObnerixAtlas.GetSprite(array[l]);
					float u3 = (float)sprite2.outer.xMin / (float)mObnerixAtlas.texture.width;
					float v3 = 1f - (float)sprite2.outer.yMax / (float)mObnerixAtlas.texture.height;
					float u4 = (float)sprite2.outer.xMax / (float)mObnerixAtlas.texture.width;
					float v4 = 1f - (float)sprite2.outer.yMin / (float)mObnerixAtlas.texture.height;
					GameObject gameObject = CreateSimpleMesh(mAtlasMat, u3, v3, u4, v4);
					gameObject.renderer.castShadows = false;
					gameObject.renderer.receiveShadows = false;
					gameObject.transform.parent = mMeshRoot.transform;
					gameObject.transform.localPosition = new Vector3(num, num2, 1f);
					gameObject.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
					gameObject.transform.localScale = new Vector3(11f, 8f, 1f);
					gameObject.layer = 8;
					mBlockMesh[n + m * mColumns + l * mColumns * mRows] = gameObject;
					// Each quad starts hidden; setMinoColor turns on at most one color layer per
					// cell.
					VersionUtility.SetActive(gameObject, false);
				}
			}
		}
	}

	public void SetLose(bool flg)
	{
		if (flg)
		{
			mAtlasMat.shader = Shader.Find("Mobile/solmelix/UI/Texture Grayscale");
		}
		else
		{
			mAtlasMat.shader = Shader.Find("Mobile/solmelix/UI/Texture");
		}
		mLose = flg;
	}

	public void SetPosition(int x, int y)
	{
		mMeshRoot.transform.localPosition = new Vector3(x, y, 40f);
	}

	public void SetActive(bool flg)
	{
		VersionUtility.SetActive(mMeshRoot, flg);
	}

	/// <summary>
	/// Safe to call more than once, because each object is checked for null before it is destroyed.
	/// </summary>
	public void DeleteMatrixThumbnail()
	{
		if (mBackMesh != null)
		{
			// The Mesh made in CreateSimpleMesh is a separate Unity object, so it is destroyed on
			// its own before its GameObject.
			DestroyMeshOf(mBackMesh);
			UnityEngine.Object.Destroy(mBackMesh);
			mBackMesh = null;
		}
		if (mBlockMesh != null)
		{
			for (int i = 0; i < 7; i++)
			{
				for (int j = 0; j < mRows; j++)
				{
					for (int k = 0; k < mColumns; k++)
					{
						DestroyMeshOf(mBlockMesh[k + j * mColumns + i * mColumns * mRows]);
						UnityEngine.Object.Destroy(mBlockMesh[k + j * mColumns + i * mColumns * mRows]);
						mBlockMesh[k + j * mColumns + i * mColumns * mRows] = null;
					}
				}
			}
			mBlockMesh = null;
		}
		if (mMeshRoot != null)
		{
			UnityEngine.Object.Destroy(mMeshRoot);
			mMeshRoot = null;
		}
		mAtlasMat = null;
		mColBuf = null;
		mTetriminoColor = (mTetriminoLastColor = -1);
		mTetriminoBuf = null;
		mObnerixMain = null;
	}

	public void SetWatching(bool flg)
	{
		mWatching = flg;
		if (flg)
		{
			// Starting to watch pushes the current buffered grid and piece into the main view at
			// once, so it does not wait for the next snapshot.
			MatrixView matrixView = mObnerixMain.MatrixView;
			matrixView.Update(7);
			DrawMatrix();
			DrawTetrimino();
		}
	}

	/// <summary>
	/// Hides all seven color layers of the cell, then shows only the one for col; any col outside 0
	/// to 6, such as -1, leaves the cell empty, and coordinates outside the grid are ignored.
	/// </summary>
	public void setMinoColor(int x, int y, int col)
	{
		if (x < 0 || x >= mColumns || y < 0 || y >= mRows)
		{
			return;
		}
		VersionUtility.SetActive(mBlockMesh[x + y * mColumns + 0 * mColumns * mRows], false);
		VersionUtility.SetActive(mBlockMesh[x + y * mColumns + 1 * mColumns * mRows], false);
		VersionUtility.SetActive(mBlockMesh[x + y * mColumns + 2 * mColumns * mRows], false);
		VersionUtility.SetActive(mBlockMesh[x + y * mColumns + 3 * mColumns * mRows], false);
		VersionUtility.SetActive(mBlockMesh[x + y * mColumns + 4 * mColumns * mRows], false);
		VersionUtility.SetActive(mBlockMesh[x + y * mColumns + 5 * mColumns * mRows], false);
		VersionUtility.SetActive(mBlockMesh[x + y * mColumns + 6 * mColumns * mRows], false);
		if (col >= 0 && col < 7)
		{
			VersionUtility.SetActive(mBlockMesh[x + y * mColumns + col * mColumns * mRows], true);
		}
	}

	/// <summary>
	/// Expects one ASCII character per cell, row by row; strings shorter than cols*rows are ignored
	/// and the old buffer stays.
	/// </summary>
	public void SetMatrixDraw(string matrixdraw)
	{
		byte[] bytes = Encoding.ASCII.GetBytes(matrixdraw);
		if (bytes != null && bytes.Length >= mColumns * mRows)
		{
			int num = 0;
			for (int i = 0; i < mRows; i++)
			{
				for (int j = 0; j < mColumns; j++)
				{
					// Bytes at or below '.' mean empty; other characters are shifted by '0', so
					// '3' becomes color 3.
					if (bytes[num] <= 46)
					{
						mColBuf[j, i] = -1;
					}
					else
					{
						mColBuf[j, i] = bytes[num] - 48;
					}
					num++;
				}
			}
		}
	}

	/// <summary>
	/// Always updates the thumbnail quads; only when watching are the same colors also written into
	/// the main MatrixView.
	/// </summary>
	public void DrawMatrix()
	{
		for (int i = 0; i < mRows; i++)
		{
			for (int j = 0; j < mColumns; j++)
			{
				setMinoColor(j, i, mColBuf[j, i]);
			}
		}
		if (!mWatching)
		{
			return;
		}
		for (int k = 0; k < mRows; k++)
		{
			for (int l = 0; l < mColumns; l++)
			{
				MatrixSet(l, k, mColBuf[l, k]);
			}
		}
	}

	/// <summary>
	/// Expects at least nine comma fields: a color, then four x,y pairs, so "3,4,0,5,0,4,1,5,1" is
	/// color 3 at (4,0), (5,0), (4,1) and (5,1).
	/// </summary>
	public void SetTetriminoDraw(string minodraw)
	{
		int num = 9;
		string[] array = minodraw.Split(',');
		if (array.Length >= num)
		{
			int result = 0;
			int result2 = 0;
			int result3 = 0;
			try
			{
				result = int.Parse(array[0]);
			}
			catch (Exception)
			{
				// If a field fails to parse, the method returns without changing the color; pairs
				// stored earlier in the loop stay in the buffer.
				return;
			}
			for (int i = 0; i < 4; i++)
			{
				try
				{
					result2 = int.Parse(array[1 + i * 2]);
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					result3 = int.Parse(array[1 + i * 2 + 1]);
				}
				catch (Exception)
				{
					return;
				}
				mTetriminoBuf[i * 2] = result2;
				mTetriminoBuf[i * 2 + 1] = result3;
			}
			mTetriminoLastColor = result;
			mTetriminoColor = result;
		}
		else
		{
			// Only mTetriminoColor is cleared, so mTetriminoLastColor still holds the previous
			// piece's color for line-clear effects.
			mTetriminoColor = -1;
		}
	}

	public void DrawTetrimino()
	{
		if (mTetriminoColor < 0)
		{
			return;
		}
		for (int i = 0; i < 4; i++)
		{
			int x = mTetriminoBuf[i * 2];
			int y = mTetriminoBuf[i * 2 + 1];
			setMinoColor(x, y, mTetriminoColor);
		}
		if (!mWatching)
		{
			return;
		}
		for (int j = 0; j < 4; j++)
		{
			int x2 = mTetriminoBuf[j * 2];
			int y2 = mTetriminoBuf[j * 2 + 1];
			MatrixSet(x2, y2, mTetriminoColor);
		}
	}

	/// <summary>
	/// Reads x,y pairs and plays one skill effect per pair, with y flipped against the main view's
	/// row count.
	/// </summary>
	public void DrawTetriminoDrop(string minodrop)
	{
		if (!mWatching)
		{
			return;
		}
		string[] array = minodrop.Split(',');
		int num = array.Length;
		for (int i = 0; i < num; i++)
		{
			int result = 0;
			int result2 = 0;
			try
			{
				// The loop stops at the first field that is missing or not an integer, because the
				// read throws and the catch breaks out.
				result = int.Parse(array[i * 2]);
			}
			catch (Exception)
			{
				break;
			}
			try
			{
				result2 = int.Parse(array[i * 2 + 1]);
			}
			catch (Exception)
			{
				break;
			}
			DRASANEX.ObnerixQuest.PuzzleSkillEffectInfo puzzleSkillEffectInfo = new DRASANEX.ObnerixQuest.PuzzleSkillEffectInfo();
			puzzleSkillEffectInfo.skillData = new Vector2(result, mObnerixMain.Rows - result2);
			puzzleSkillEffectInfo.skillType = 1;
			mObnerixMain.EffectView.PuzzleSkillEffect(puzzleSkillEffectInfo);
		}
	}

	public void DrawLineClear(string lineclear)
	{
		if (!mWatching)
		{
			return;
		}
		string[] array = lineclear.Split(',');
		int num = array.Length;
		if (num >= 1)
		{
			DRASANEX.ObnerixCore.LineClearInfo lineClearInfo = new DRASANEX.ObnerixCore.LineClearInfo();
			int result = 0;
			lineClearInfo.CurrentColor = (DRASANEX.ObnerixCore.Coloring.ID)mTetriminoLastColor;
			for (int i = 0; i < num - 1; i++)
			{
				try
				{
					result = int.Parse(array[i]);
				}
				catch (Exception)
				{
					return;
				}
				lineClearInfo.AddLineCleared(result);
			}
			mObnerixMain.EffectView.LineClearEffect(lineClearInfo);
		}
	}

	public void DrawTechnique(int no)
	{
		if (mWatching)
		{
			((ObnerixMainWiFi)(object)mObnerixMain).PutTechniqueCall(no);
		}
	}

	/// <summary>
	/// Flips the row, because thumbnail row 0 maps to the main view's row mRows - 1.
	/// </summary>
	private void MatrixSet(int x, int y, int color)
	{
		MatrixView matrixView = mObnerixMain.MatrixView;
		matrixView.changeField(x, mRows - 1 - y, color);
	}

	private void DestroyMeshOf(GameObject obj)
	{
		if (obj != null)
		{
			MeshFilter meshFilter = obj.GetComponent<MeshFilter>();
			if (meshFilter != null && meshFilter.sharedMesh != null)
			{
				UnityEngine.Object.Destroy(meshFilter.sharedMesh);
			}
		}
	}

	/// <summary>
	/// Builds a unit quad centered on the origin, sized later through the transform; the top
	/// vertices take v1 and the bottom ones v0, so the callers' flipped V values map the sprite
	/// upright.
	/// </summary>
	private GameObject CreateSimpleMesh(Material mat, float u0, float v0, float u1, float v1)
	{
		GameObject gameObject = new GameObject("SimplePlane");
		MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
		meshRenderer.material = mat;
		MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
		meshFilter.mesh = new Mesh();
		Mesh sharedMesh = meshFilter.sharedMesh;
		sharedMesh.name = "CustomPanel";
		Vector3[] vertices = new Vector3[4]
		{
			new Vector3(-0.5f, 0.5f),
			new Vector3(0.5f, 0.5f),
			new Vector3(0.5f, -0.5f),
			new Vector3(-0.5f, -0.5f)
		};
		int[] triangles = new int[6] { 0, 1, 2, 2, 3, 0 };
		Vector2[] uv = new Vector2[4]
		{
			new Vector2(u0, v1),
			new Vector2(u1, v1),
			new Vector2(u1, v0),
			new Vector2(u0, v0)
		};
		sharedMesh.vertices = vertices;
		sharedMesh.triangles = triangles;
		sharedMesh.uv = uv;
		sharedMesh.RecalculateNormals();
		sharedMesh.RecalculateBounds();
		sharedMesh.Optimize();
		return gameObject;
	}
}
