/*
 * Maps touches on a column of five skill icons to skill requests. IsPointerHittingView turns the
 * screen point into base-screen coordinates and stores the icon index in mTouchIcon.
 * OnPointerClick later reads that stored index, so it relies on the hit test having run on the
 * same release. It sends a Skill_e request only when an icon was hit and the main object allows
 * skill input.
 */
using UnityEngine;

/**
 * キャラアイコングループView.
 * 画面左のモンスターフレームの列で、タッチしたモンスターのスキルを使います.
 */
public class CharactorIconView : ClickableView
{
	// アイコンの数
	protected const int ICON_NUM = 5;
	// アイコン列の左右(設計画面の座標)
	private const float ICON_LEFT = 18.0f;
	private const float ICON_RIGHT = 118.0f;
	// 先頭のアイコンの上端とアイコンの間隔(GRID_TOP_Y_OFFSETの分だけ下がる)
	private const float ICON_TOP = 451.0f;
	private const float ICON_HEIGHT = 101.0f;

	private ObnerixMain mMain;

	/// <summary> 最後にタッチしたアイコンの番号(-1はなし) </summary>
	protected int mTouchIcon;

	public CharactorIconView(ObnerixMain main, DRASANEX.ObnerixCore.TetriminoHold hold, GameObject obj)
		: base(main)
	{
		mMain = main;
		mTouchIcon = -1;
	}

	protected override bool IsPointerHittingView(int x, int y)
	{
		Vector3 v3 = UICamera.currentCamera.ScreenToWorldPoint(new Vector3(x, y));
		Vector3 pos = ConvertWorldToBaseScreenPos(v3);

		// タッチしたアイコンを覚えておき、OnPointerClickで使う
		mTouchIcon = checkTouchIcon(pos);
		return mTouchIcon != -1;
	}

	/**
	 * タッチしたモンスターのスキルを使う.
	 */
	public override void OnPointerClick()
	{
		if (mTouchIcon < 0 || !mMain.CanUseSkillForInput())
		{
			return;
		}
		mMain.sendBattleScene(ObnerixMain.PuzzleSendType.Skill_e, 0, mTouchIcon, 0, 0, 0);
	}

	/**
	 * 座標のアイコンの番号を返す(なければ-1).
	 */
	protected virtual int checkTouchIcon(Vector3 pos)
	{
		if (pos.x < ICON_LEFT || ICON_RIGHT < pos.x)
		{
			return -1;
		}
		// Icon i spans [451 + offset + 101i, 552 + offset + 101i). With a zero offset, y = 600
		// falls in icon 1, and y of 956 or more matches no icon.
		float top = ICON_TOP + mMain.GRID_TOP_Y_OFFSET;
		for (int i = 0; i < ICON_NUM; ++i)
		{
			if (top <= pos.y && pos.y < top + ICON_HEIGHT)
			{
				return i;
			}
			top += ICON_HEIGHT;
		}
		return -1;
	}
}
