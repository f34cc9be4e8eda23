/*
 * Shows puzzle-screen effects when core messages arrive. The constructor registers for line
 * clears, puzzle skill effects and stock effects. HandleMessage checks each payload's type and
 * calls the matching method. Cell positions come from the main screen's Field_buf grid, indexed
 * [column, row], whose objects give the local positions. Every effect is loaded from the resource
 * manager, placed under a parent, coloured through its widgets, and destroyed after a fixed time.
 */
using System.Collections.Generic;
using UnityEngine;
using DRASANEX.ObnerixCore;
using DRASANEX.ObnerixQuest;

/// <summary>
/// パズル画面のエフェクトView.
/// ライン消し、パズルスキル、ラインストックのエフェクトを、フィールドのマス(Field_buf)の位置に出します.
/// </summary>
public class EffectView : CommonBaseView
{
	// エフェクトのプレハブ
	protected const string EFFECT_PATH				= "Prefabs/Effect/Puzzle/";
	protected const string LINE_CLEAR_EFFECT		= "LineClearEffect";
	protected const string PUZZLE_SKILL_EFFECT		= "PuzzleSkillEffect";
	protected const string LINE_STOCK_EFFECT		= "LineStockEffect";
	// エフェクトを消すまでの時間
	private const float EFFECT_LIFE_TIME			= 1.5f;
	// ラインストックのエフェクトが飛ぶ時間
	private const float LINE_STOCK_MOVE_TIME		= 0.5f;

	protected ObnerixMain mMain;

	/// <summary>
	/// Handlers are added but never removed in this class.
	/// </summary>
	public EffectView(ObnerixMain main) : base(main)
	{
		mMain = main;

		ObnerixCoreMessaging.GetServer().AddHandler(this, (int)ObnerixCoreMessage.Id.eIdLineClearDetected, false);
		ObnerixCoreMessaging.GetServer().AddHandler(this, (int)ObnerixCoreMessage.Id.eIdPuzzleSkillEffect, false);
		ObnerixCoreMessaging.GetServer().AddHandler(this, (int)ObnerixCoreMessage.Id.eIdStockEffectStart, false);
	}

	public override bool HandleMessage(int messageId, object pMessage)
	{
		switch (messageId)
		{
		case (int)ObnerixCoreMessage.Id.eIdLineClearDetected:
			{
				LineClearInfo info = pMessage as LineClearInfo;
				if (null != info)
				{
					LineClearEffect(info);
					// A payload of the wrong type falls through and returns false, so the message
					// counts as unhandled.
					return true;
				}
			}
			break;
		case (int)ObnerixCoreMessage.Id.eIdPuzzleSkillEffect:
			{
				PuzzleSkillEffectInfo info = pMessage as PuzzleSkillEffectInfo;
				if (null != info)
				{
					PuzzleSkillEffect(info);
					return true;
				}
			}
			break;
		case (int)ObnerixCoreMessage.Id.eIdStockEffectStart:
			{
				LineStackInfo info = pMessage as LineStackInfo;
				if (null != info)
				{
					lineStockEffect(info);
					return true;
				}
			}
			break;
		}
		return false;
	}

	/// <summary>
	/// 消えた行ごとに、行の中央へライン消しのエフェクトを出します.
	/// </summary>
	public void LineClearEffect(LineClearInfo info)
	{
		if (null == info || info.IsEmpty())
		{
			return;
		}
		int count = (int)info.GetNumberOfLineCleared();
		for (int i = 0; i < count; i++)
		{
			// マトリクスの行は下から、描画の行は上から数える
			int row = getRows() - 1 - info.GetMatrixLinePositionAt(i);
			ObnerixBase.ObnerixField left = getField(0, row);
			ObnerixBase.ObnerixField right = getField(getColumns() - 1, row);
			if (null == left || null == right)
			{
				continue;
			}
			// Midpoint of the leftmost and rightmost cells of the row, in their shared parent's
			// space, since the effect is parented there.
			Vector3 pos = (left.obj.transform.localPosition + right.obj.transform.localPosition) * 0.5f;
			GameObject effect = createEffect(LINE_CLEAR_EFFECT, left.obj.transform.parent, pos);
			// The piece colour is used as a block type index for getBlockColor; any unlisted value
			// gives white.
			setEffectColor(effect, (int)info.CurrentColor);
		}
	}

	/// <summary>
	/// パズルスキルのエフェクトを、データのマス(x, 上からのy)に出します.
	/// </summary>
	public void PuzzleSkillEffect(PuzzleSkillEffectInfo info)
	{
		if (null == info)
		{
			return;
		}
		List<Vector2> cells = new List<Vector2>();
		// skillData may be a single cell, an array, or a list of cells. Each cell is truncated to
		// whole x,y for lookup.
		if (info.skillData is Vector2)
		{
			cells.Add((Vector2)info.skillData);
		}
		else if (info.skillData is Vector2[])
		{
			cells.AddRange((Vector2[])info.skillData);
		}
		else if (info.skillData is List<Vector2>)
		{
			cells.AddRange((List<Vector2>)info.skillData);
		}
		else
		{
			// マスの指定がなければフィールドの中央
			cells.Add(new Vector2(getColumns() / 2, getRows() / 2));
		}

		foreach (Vector2 cell in cells)
		{
			ObnerixBase.ObnerixField field = getField((int)cell.x, (int)cell.y);
			if (null == field)
			{
				continue;
			}
			createEffect(PUZZLE_SKILL_EFFECT, field.obj.transform.parent, field.obj.transform.localPosition);
		}
	}

	/// <summary>
	/// ラインストックのエフェクトが飛んでいく先(バトル画面の2D座標). 既定はバトル画面の中央.
	/// </summary>
	protected virtual Vector3 getLineStockEffectTarget()
	{
		// x 0 and the vertical middle of the battle field, found as its bottom plus half its
		// height.
		return new Vector3(0f, BattleQuest.battle_bottom_y + BattleQuest.battleField_y * 0.5f, 0f);
	}

	/// <summary>
	/// ストックのアイコンの位置からエフェクトを飛ばします.
	/// </summary>
	private void lineStockEffect(LineStackInfo info)
	{
		// Placed under the top NGUI object; iconPos is taken as a local position there, and a
		// missing top object leaves the effect without a parent.
		Transform parent = (null != SceneBase._nguiTop) ? SceneBase._nguiTop.transform : null;
		GameObject effect = createEffect(LINE_STOCK_EFFECT, parent, info.iconPos);
		if (null == effect)
		{
			return;
		}
		setEffectColor(effect, getAttributeBlockType(info.stackAttribute));
		// The 0.5 s flight ends before the effect's 1.5 s lifetime runs out.
		TweenPosition.Begin(effect, LINE_STOCK_MOVE_TIME, getLineStockEffectTarget());
	}

	private int getColumns()
	{
		return (null != mMain.Field_buf) ? mMain.Field_buf.GetLength(0) : 0;
	}

	private int getRows()
	{
		return (null != mMain.Field_buf) ? mMain.Field_buf.GetLength(1) : 0;
	}

	/// <summary>
	/// 属性(ストックの属性)を、その属性のブロックの色にします.
	/// </summary>
	private static int getAttributeBlockType(int attribute)
	{
		switch ((ObnerixBase.BlockAttribute)attribute)
		{
		case ObnerixBase.BlockAttribute.ORANGE:	return (int)ObnerixBase.BlockType.Orange_e;
		case ObnerixBase.BlockAttribute.BLUE:	return (int)ObnerixBase.BlockType.Blue_e;
		case ObnerixBase.BlockAttribute.RED:	return (int)ObnerixBase.BlockType.Red_e;
		case ObnerixBase.BlockAttribute.GREEN:	return (int)ObnerixBase.BlockType.Green_e;
		case ObnerixBase.BlockAttribute.PURPLE:	return (int)ObnerixBase.BlockType.Purple_e;
		case ObnerixBase.BlockAttribute.YELLOW:	return (int)ObnerixBase.BlockType.Yellow_e;
		}
		// Unknown attributes give -1, which getBlockColor turns into white.
		return -1;
	}

	private ObnerixBase.ObnerixField getField(int x, int y)
	{
		ObnerixBase.ObnerixField[,] buf = mMain.Field_buf;
		if (null == buf || x < 0 || y < 0 || buf.GetLength(0) <= x || buf.GetLength(1) <= y)
		{
			return null;
		}
		ObnerixBase.ObnerixField field = buf[x, y];
		// Cells without a GameObject count as missing, so callers can read field.obj without
		// further checks.
		return (null != field && null != field.obj) ? field : null;
	}

	/// <summary>
	/// エフェクトを作って親の下の位置に置き、時間が経ったら消します.
	/// </summary>
	private GameObject createEffect(string name, Transform parent, Vector3 localPos)
	{
		if (null == SceneBase._resMng)
		{
			return null;
		}
		GameObject effect = SceneBase._resMng.CreateObject(EFFECT_PATH, name);
		if (null == effect)
		{
			return null;
		}
		Transform trs = effect.transform;
		Vector3 scl = trs.localScale;
		// Reparenting keeps the world scale, so the prefab's local scale is saved and restored.
		// Position is set in the parent's space afterwards.
		trs.parent = parent;
		trs.localPosition = localPos;
		trs.localScale = scl;
		if (null != parent)
		{
			// Only the effect's root object takes the parent's layer; children keep the prefab's
			// layers.
			effect.layer = parent.gameObject.layer;
		}
		// Destruction is scheduled at creation, so every effect disappears 1.5 s later whatever
		// happens to it meanwhile.
		Object.Destroy(effect, EFFECT_LIFE_TIME);
		return effect;
	}

	/// <summary>
	/// ブロックの色(Coloring.ID、属性の色)をエフェクトのウィジェットに付けます.
	/// </summary>
	private void setEffectColor(GameObject effect, int colorId)
	{
		if (null == effect)
		{
			return;
		}
		Color color = getBlockColor(colorId);
		foreach (UIWidget widget in VersionUtility.GetComponentsInChildren<UIWidget>(effect))
		{
			// Every UIWidget under the effect gets the same colour.
			widget.color = color;
		}
	}

	private static Color getBlockColor(int colorId)
	{
		switch ((ObnerixBase.BlockType)colorId)
		{
		case ObnerixBase.BlockType.Orange_e:	return new Color(1.0f, 0.5f, 0.0f);
		case ObnerixBase.BlockType.Blue_e:		return Color.blue;
		case ObnerixBase.BlockType.Green_e:		return Color.green;
		case ObnerixBase.BlockType.Red_e:		return Color.red;
		case ObnerixBase.BlockType.Purple_e:	return new Color(0.6f, 0.2f, 0.8f);
		case ObnerixBase.BlockType.Yellow_e:	return Color.yellow;
		case ObnerixBase.BlockType.LightBlue_e:	return Color.cyan;
		}
		return Color.white;
	}
}
