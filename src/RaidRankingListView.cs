/*
 * Adds ranking-specific layout to the raid list view. InsertMargin spreads the rows apart by each
 * user's spaceHeight and moves the bottom margin to match. MoveToCenterWithGameuserId then uses
 * FindItemInfoWithGameuserId to find a user's row and scroll it to the middle of the clip area.
 */
using ObneRix.Event;
using UnityEngine;

/// <summary>
/// レイドランキングのリストビューコンポーネント
/// </summary>
public class RaidRankingListView : RaidListViewBase
{
	/// <summary>
	/// ランキングリストのマージン追加
	/// </summary>
	public void InsertMargin()
	{
		int offsetY = 0;

		// スペースの高さ分リストアイテムの位置補正
		foreach (RaidListItemInfoBase info in listItemInfos) {
			if (info == null) {
				continue;
			}

			RankingUser user = info.GetInfo<RankingUser>();
			if (user == null) { continue; }

			// Each row moves by minus the sum of earlier rows' spaceHeight. With heights 10, 20
			// and 5, the rows shift by 0, -10 and -30, and the bottom margin by -35.
			info.AddOffsetY(offsetY);
			offsetY -= user.spaceHeight;
		}

		// 下マージンの位置補正
		if (marginBottom != null) {
			Transform mTrans = marginBottom.transform;
			Vector3 pos = mTrans.localPosition;
			pos.y += offsetY;
			mTrans.localPosition = pos;
		}
	}

	/// <summary>
	/// ゲームユーザーIDのリストアイテムを中央へスクロールする
	/// </summary>
	/// <param name="gameuserId">ゲームユーザーID</param>
	public bool MoveToCenterWithGameuserId(string gameuserId)
	{
		// ゲームユーザーIDのリストアイテムを見つける
		RaidListItemInfoBase itemInfo = FindItemInfoWithGameuserId(gameuserId);
		Vector3 scroll = ScrollPosition;
		if (itemInfo == null || null == DragPanel) {
			return false;
		}

		// Puts the row's position half a clip height from the top. A negative result means the row
		// is too near the start to be centered, so the scroll is left unchanged and false is
		// returned.
		scroll.y = -itemInfo.LocalPosition.y - clipRange.w * 0.5f;

		// 先頭が下にある場合は、移動できない
		if (0f > scroll.y) { return false; }

		// スクロール位置を移動
		ScrollPosition = scroll;
		// After the move, the scrollbars are refreshed and the panel is pulled back inside its
		// content bounds.
		DragPanel.UpdateScrollbars(true);
		DragPanel.RestrictWithinBounds(true);

		return true;
	}

	/// <summary>
	/// ゲームユーザーIDからリストアイテム情報を見つける
	/// </summary>
	/// <param name="gameuserId">ゲームユーザーID</param>
	public RaidListItemInfoBase FindItemInfoWithGameuserId(string gameuserId)
	{
		if (listItemInfos == null) {
			return null;
		}

		// IDが一致するリストアイテム情報を探す
		foreach (RaidListItemInfoBase itemInfo in listItemInfos) {
			RankingUser user = itemInfo.GetInfo<RankingUser>();
			if (user == null) { continue; }

			// The first row whose RankingUser has a matching gameuserId is returned; rows without
			// a RankingUser are skipped.
			if (gameuserId == user.gameuserId) {
				return itemInfo;
			}
		}

		return null;
	}
}
