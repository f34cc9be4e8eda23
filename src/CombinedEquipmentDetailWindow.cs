/*
 * Fills the detail window for an equipment item chosen in the combine menu from the item assigned
 * to Info. Setting Info builds a pre-combine copy, fills each named label that the layout actually
 * contains, clears the stat-increase displays, and finally asks the base window to refresh its
 * view mode and detail type.
 */
using UnityEngine;


/* ========================================================= ///
/
/ 遺産合成メニュー遺産詳細ウィンドウクラス
/
/ ========================================================= */
public class CombinedEquipmentDetailWindow : CombinedMonsterDetailWindow
{
    public override UserMonsterData.Info Info
    {
        get { return mInfo; }
        set
        {
            mInfo = value;
			
	     	// The level-up record for the current level and master table entry; its exp field is
	     	// used below as the threshold when computing the experience still needed.
	     	MonsterLevelUpInfo.Info lvupInfo = MonsterLevelUpInfo.GetInfo(value.level, value.mstData.monsterLevelUpInfoId);

	        // 判定用に値を操作する
	        iconFrame.Info = mInfo;

			// mBefore is a copy of mInfo whose level and exp are replaced by those of mPreInfo and
			// then passed through UserMonsterData.InitMonsterInfo.
			mBefore = new UserMonsterData.Info(mInfo);
			mBefore.level = mPreInfo.level;
			mBefore.exp = mPreInfo.exp;
			UserMonsterData.InitMonsterInfo(mBefore);

            // Returning here skips every label update and the final view refresh, so the widgets
            // keep whatever they showed before.
            if (mInfo == null || mInfo.mstData == null)
            {
                return;
            }

            // 名前
            setLabel("name", mInfo.Name, 300);
            // 合成コスト
            if (getWidget<UILabel>("cost") != null)
            {
                // Each widget is looked up by name and skipped when absent, so layouts that lack
                // some of these widgets still work.
                getWidget<UILabel>("cost").text = mInfo.mstData.cost.ToString();
            }
            // Lv
            if (getWidget<UILabel>("level") != null)
            {
                getWidget<UILabel>("level").text = string.Format("{0}", mInfo.level);
            }
            // レベルMAX
            if (getWidget<UILabel>("level_max") != null)
            {
                getWidget<UILabel>("level_max").text = string.Format("{0}", mInfo.mstData.limitLv);
            }
            // 次のレベルまで
            if (getWidget<UILabel>("next_level") != null)
            {
                // At or above the cap this shows "-"; otherwise it shows the threshold minus
                // current exp, e.g. threshold 500 and exp 320 give 180.
                getWidget<UILabel>("next_level").text = (mInfo.level >= mInfo.mstData.limitLv) ? "-" : (lvupInfo.exp - value.exp).ToString();
            }

            // 攻撃力
            if (getWidget<UILabel>("attack") != null)
            {
                getWidget<UILabel>("attack").text = mInfo.attack.ToString();
            }
            // 攻撃力増分
            if (getWidget<UILabel>("attack_diff") != null)
            {
                // This window shows only current stats, so each diff label is emptied and its
                // arrow sprite disabled.
                getWidget<UILabel>("attack_diff").text = string.Empty;
            }
            // 攻撃力矢印
            if (getWidget<UISprite>("attack_arrow") != null)
            {
                getWidget<UISprite>("attack_arrow").enabled = false;
            }

            // 防御力
            if (getWidget<UILabel>("defense") != null)
            {
                getWidget<UILabel>("defense").text = mInfo.defense.ToString();
            }
            // 防御力増分
            if (getWidget<UILabel>("defense_diff") != null)
            {
                getWidget<UILabel>("defense_diff").text = string.Empty;
            }
            // 防御力矢印
            if (getWidget<UISprite>("defense_arrow") != null)
            {
                getWidget<UISprite>("defense_arrow").enabled = false;
            }

            // HP
            if (getWidget<UILabel>("hp") != null)
            {
                getWidget<UILabel>("hp").text = mInfo.hp.ToString();
            }
            // HP増分
            if (getWidget<UILabel>("hp_diff") != null)
            {
                getWidget<UILabel>("hp_diff").text = string.Empty;
            }
            // HP矢印
            if (getWidget<UISprite>("hp_arrow") != null)
            {
                getWidget<UISprite>("hp_arrow").enabled = false;
            }

			// 装備スキル説明メッセージ
            if (getWidget<UILabel>("equip_note") != null)
            {
				getWidget<UILabel>("equip_note").text = LocalizedData.GetText(110, mInfo.mstData.monsterId.ToString(), false);
            }

      		// These run last so the view mode and detail type are applied after mInfo, mBefore and
      		// the labels are already set.
      		setViewDataType(_eViewDataType);
      		SetDetailView(mDetailType);
        }
	}
}
