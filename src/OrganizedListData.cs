/*
 * Layout values set in the inspector for a grid list: start position, item offset, items per line,
 * recycled lines and an icon flag.
 */
using UnityEngine;

using ObneRix;

public class OrganizedListData : MonoBehaviour
{
	// ===========================================================
	// publicデータ

	public Vector2 ListStartPos;	// 表示開始位置
	public Vector2 NextItemOffset;	// 一つアイテムが進むごとの指定X、Y
	public int maxPerLine;			// 一列ごとの最大個数
	public int recyclingLineNum;	// リサイクリングする行数
	
	public bool iconDraw;			// アイコン表示
}
