/*
 * Turns a press and release on the stock rows into a stack attack. The press stores its screen Y.
 * On release, the flick setting measures how far the pointer moved up, and the tap setting checks
 * that the release still lands on the rows. Either way, the attack is sent only if the battle
 * scene says one may be used now.
 */
using UnityEngine;
using DRASANEX.ObnerixApp;
using DRASANEX.ObnerixQuest;

/// <summary>
/// フィールドの下にたまったストックの段を解放する操作.
/// 設定がタップ解放なら段をタップ、フリック解放なら段から上へはじくと、エンジンに解放(AttackStackAttack1)を伝えます.
/// </summary>
public class StackReleaseView : ClickableView
{
	// フリックと見なす上への移動量(基準の解像度で)
	private const int FLICK_DISTANCE = 50;

	private int mDownY;

	public StackReleaseView(ObnerixBase main) : base(main)
	{
	}

	/// <summary> 画面座標(x, y)がストックの段の上か </summary>
	protected override bool IsPointerHittingView(int x, int y)
	{
		int lines = mBase.getLineStockCount();
		if (lines <= 0)
		{
			return false;
		}
		Vector3 point = UICamera.currentCamera.ScreenToWorldPoint(new Vector3(x, y));
		Vector3 pos = CommonUtility.ConvertWorldToBaseScreenPos(point);	// 左下が原点
		Rect fieldRect = mBase.GetFieldSize();
		// The hit area spans the field's width and rises from the field's bottom edge by one
		// GridDrawHeight per stocked row. For example, 2 rows of height 40 cover yMin to yMin +
		// 80.
		return pos.x >= fieldRect.xMin && pos.x < fieldRect.xMax &&
			pos.y >= fieldRect.yMin && pos.y < fieldRect.yMin + lines * mBase.GridDrawHeight;
	}

	public override bool OnPointerDown(int x, int y)
	{
		mDownY = y;
		return base.OnPointerDown(x, y);
	}

	public override bool OnPointerUp(int x, int y)
	{
		if (!viewTouched)
		{
			return false;
		}
		viewTouched = false;
		if (SystemData.Option.flickStackRelease)
		{
			// Only vertical travel counts, and the release may end off the rows. With a resolution
			// factor of 2, the 50 becomes 100 screen pixels upward.
			if (y - mDownY >= (int)(FLICK_DISTANCE * RuntimeFeatureSet.Get().GetDeviceHeightResolutionFactor()))
			{
				ReleaseStack();
			}
		}
		else if (IsPointerHittingView(x, y))
		{
			ReleaseStack();
		}
		return true;
	}

	private void ReleaseStack()
	{
		// the stock goes to the attack only while the battle waits for one (as at time up)
		if (null != mBase.Engine && ((ObnerixMain)mBase).SceneBattleQuest.CheckUseStackAttack())
		{
			mBase.Engine.HandleGameAction((uint)ObnerixSkillMessage.AttackStackAttack1, null);
		}
	}
}
