/*
 * Shows one skill stock slot: an empty frame sprite when nothing is held, or a stock frame plus a
 * monster frame when a skill is stocked. initComponent finds the two sprites, and SetMonsterFrame
 * supplies and places the monster frame. SetSkillStock and ClearSkillStock switch between the two
 * looks.
 */
using UnityEngine;

public class SkillStockUI : ComponentBase
{
	private UISprite emptyFrameSprite;
	private UISprite stockFrameSprite;
	private MonsterFrameBattle stockMonsterFrame = null;

    // public

    // スキルストックにスキルを登録する
	public void SetSkillStock( uint monsterId )
	{
		// Does nothing, sprites included, until SetMonsterFrame has supplied a frame.
		if( null==stockMonsterFrame ) {
			return;
		}

		// 枠
		if( null != this.emptyFrameSprite ) {
			emptyFrameSprite.enabled = false;
		}
		
		if( null != this.stockFrameSprite ) {
			stockFrameSprite.enabled = true;
		}

		// モンスター
        VersionUtility.SetActive(stockMonsterFrame.gameObject, true);
		stockMonsterFrame.MonsterId = monsterId;

		// エフェクトの再生
		stockMonsterFrame.PlayAnimSkillStock();
    }

    // スキルストックからスキルを削除する
	public void ClearSkillStock()
	{
		if( null != this.emptyFrameSprite ) {
			emptyFrameSprite.enabled = true;
		}

		if( null != this.stockFrameSprite ) {
			this.stockFrameSprite.enabled = false;
		}

		if( null != this.stockMonsterFrame ) {
			// Monster id 0 blanks the frame before it is hidden.
			this.stockMonsterFrame.MonsterId = 0;
			VersionUtility.SetActive(this.stockMonsterFrame.gameObject, false);
		}
    }

	// mfbをこのスキルストックの子に納める
	public void SetMonsterFrame( MonsterFrameBattle mfb )
	{
		stockMonsterFrame = mfb;
		if( null == mfb ) {
			return;
		}

		// モンスターフレーム
		this.stockMonsterFrame.SetIdAndAttribute(-1, 0, 0, 0);
		this.stockMonsterFrame.Check = false;
		this.stockMonsterFrame.SetFillAmount(0);

		// ノードを探してそれに置く
		Transform nodeChara = this.transform.Find("Node_Chara");
		// Without a Node_Chara child the frame is kept but neither reparented nor moved.
		if( null == nodeChara ) {
			return;
		}
		Transform tr = mfb.transform;
		this.addChild(tr);
		tr.localPosition = nodeChara.localPosition;
    }

	// ComponentBaseのメソッド

	protected override void initComponent()
	{
		Transform mt = this.transform;

		// 枠画像
		emptyFrameSprite = this.findObject<UISprite>( mt, "Sprite_Base00" );
		stockFrameSprite = this.findObject<UISprite>( mt, "Sprite_Base01" );
	}

	protected override void destroyComponent()
	{
	}
}
