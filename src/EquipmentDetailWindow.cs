/*
 * Fills an equipment detail view from a UserMonsterData.Info. Assigning Info first updates the
 * icon frame. If master data is present, it then looks up the level-up entry for the current level
 * and writes cost, level, level cap, experience to next level, attack, defense and HP into
 * whichever labels exist. The difference labels and arrows are cleared and then refilled from a
 * comparison with mPreInfo when that is set. The experience slider and description note follow,
 * and the inherited view data type and detail type are reapplied last. Any widget that is not
 * found is skipped.
 */
using UnityEngine;

/// <summary>
/// 装備詳細ウインドウ.
/// </summary>
public class EquipmentDetailWindow : MonsterDetailWindow
{
    /// <summary>
    /// コンストラクタ.
    /// </summary>
    public EquipmentDetailWindow()
        : base()
    {
    }

    /// <summary>
    /// 詳細情報設定
    /// </summary>
    public override UserMonsterData.Info Info
    {
        get
        {
            return mInfo;
        }
        set
        {
            // Stored before the null check, so the getter returns the new value even when it is
            // null or has no master data.
            mInfo = value;

            // アイコン生成
            this.iconFrame.Info = mInfo;

            // With null info or no master data, only the icon frame changes and every label keeps
            // its previous text.
            if (mInfo == null || mInfo.mstData == null)
            {
                return;
            }

            // The entry's exp is the threshold for the current level. It is used both for the
            // remaining experience and as the slider denominator. For example, with a threshold of
            // 500 and value.exp of 200, next_level shows 300 and the slider is 0.4.
            MonsterLevelUpInfo.Info expInfo = MonsterLevelUpInfo.GetInfo(value.level, value.mstData.monsterLevelUpInfoId);

            // 指定箇所にテキストを設定
            this.setLabel("name", mInfo.Name, 300f);        // 名前

            // ***************************** 
            // 詳細情報を更新する.
            // ***************************** 
            if (this.getWidget<UILabel>("cost") != null)         // コスト
            {
                this.getWidget<UILabel>("cost").text = mInfo.mstData.cost.ToString();
            }
            if (this.getWidget<UILabel>("level") != null)        // レベル
            {
                this.getWidget<UILabel>("level").text = string.Format("{0}", mInfo.level);
            }
            if (this.getWidget<UILabel>("level_max") != null)    // レベル(最大値)
            {
                this.getWidget<UILabel>("level_max").text = string.Format("{0}", mInfo.mstData.limitLv);
            }
            if (this.getWidget<UILabel>("next_level") != null)   // 次のレベルまでに必要な経験値
            {
                // At or above limitLv the remaining experience is meaningless, so "-" is shown
                // instead. For example, level 50 with limitLv 50 gives "-".
                this.getWidget<UILabel>("next_level").text = (mInfo.level >= mInfo.mstData.limitLv) ? "-" : (expInfo.exp - value.exp).ToString();
            }
            if (this.getWidget<UILabel>("attack") != null)       // 攻撃力
            {
                this.getWidget<UILabel>("attack").text = mInfo.attack.ToString();
            }
            if (this.getWidget<UILabel>("attack_diff") != null)  // 攻撃力の上昇値
            {
                // Difference text and arrows are reset here, so a comparison from an earlier
                // assignment does not linger when mPreInfo is null.
                this.getWidget<UILabel>("attack_diff").text = string.Empty;
            }
            if (this.getWidget<UISprite>("attack_arrow") != null)// 攻撃力増減用矢印
            {
                this.getWidget<UISprite>("attack_arrow").enabled = false;
            }
            if (this.getWidget<UILabel>("defense") != null)      // 防御力
            {
                this.getWidget<UILabel>("defense").text = mInfo.defense.ToString();
            }
            if (this.getWidget<UILabel>("defense_diff") != null) // 防御力上昇値
            {
                this.getWidget<UILabel>("defense_diff").text = string.Empty;
            }
            if (this.getWidget<UISprite>("defense_arrow") != null)// 防御力増減用矢印
            {
                this.getWidget<UISprite>("defense_arrow").enabled = false;
            }
            if (this.getWidget<UILabel>("hp") != null)           // HP
            {
                this.getWidget<UILabel>("hp").text = mInfo.hp.ToString();
            }
            if (this.getWidget<UILabel>("hp_diff") != null)      // HP上昇値
            {
                this.getWidget<UILabel>("hp_diff").text = string.Empty;
            }
            if (this.getWidget<UISprite>("hp_arrow") != null)    // 体力増減用矢印
            {
                this.getWidget<UISprite>("hp_arrow").enabled = false;
            }

            int arrowType;
            // For each stat, the value SetDiffText returns after comparing the old and new numbers
            // is passed to SetDiffLabel for the matching arrow sprite.
            if (this.mPreInfo != null)
            {
                // 攻撃
                arrowType = SetDiffText("attack_diff", this.mPreInfo.attack, mInfo.attack);
                SetDiffLabel("attack_arrow", arrowType);

                // 防御
                arrowType = SetDiffText("defense_diff", this.mPreInfo.defense, mInfo.defense);
                SetDiffLabel("defense_arrow", arrowType);

                // HP
                arrowType = SetDiffText("hp_diff", this.mPreInfo.hp, mInfo.hp);
                SetDiffLabel("hp_arrow", arrowType);
            }

            UISlider slider = findObject<UISlider>("exp_bar");
            // A zero threshold would divide by zero, so it yields an empty bar instead.
            if (slider != null)
            {
                // 残り経験値ゲージの更新
                slider.sliderValue = expInfo.exp != 0 ? (float)value.exp / (float)expInfo.exp : 0.0f;
            }

            // 説明を加える
            if (getWidget<UILabel>("equip_note") != null)        // 説明
            {
                // The note text is looked up with the master monster id, converted to a string, as
                // its key.
                getWidget<UILabel>("equip_note").text = LocalizedData.GetText(110, mInfo.mstData.monsterId.ToString(), false);
            }
            // The inherited view data type and detail type are reapplied after every field has
            // been refilled.
            this.setViewDataType(this._eViewDataType);
            this.SetDetailView(this.mDetailType);
        }
    }
}
