/*
 * Fills a level-up popup from the user data before and after the battle and starts its animations.
 * setUserStatus writes the gain labels, scaling a label when its value rose. It also writes the
 * new maximums, which never show below the old ones, then splits the level gain into tens and ones
 * sprites. For a one-digit gain it shifts the digit group left. The int and uint overloads of
 * setLabel clamp negative differences to zero in different ways.
 */
using UnityEngine;

/// <summary>
/// アニメーションでレベルアップする演出
/// </summary>
public class ResultLevelUp : PrefabWindowBase {
    /// <summary>
    /// Paths are relative to this window. They are used both to find sprites and to find the
    /// Animation components that are played.
    /// </summary>
    const string levelUpBasePath = "rankup_anime/levelup_base";
    const string stringBasePath  = "rankup_anime/string_base";

	/// <summary>
	/// The level before the battle comes from oldLevel rather than oldStat. For example, 12 to 15
	/// gives upLevel 3; if newStat.level is below oldLevel the gain shows as 0.
	/// </summary>
	public void setUserStatus(UserData.Info oldStat, UserData.Info newStat, uint oldLevel) {
		// 最大のスタミナアップ
		setLabel("maxStamina_up", newStat.maxStamina, oldStat.maxStamina);
		// Cost上限アップ
		setLabel("maxCost_up", newStat.deckCost, oldStat.deckCost);
		// フレンド上限アップ
		setLabel("maxFriend_up", newStat.maxFriend, oldStat.maxFriend);

		// 最大スタミナ
		setLabel("maxStamina", newStat.maxStamina <= oldStat.maxStamina ? oldStat.maxStamina : newStat.maxStamina);
		// Cost上限
		setLabel("maxCost", newStat.deckCost <= oldStat.deckCost ? oldStat.deckCost : newStat.deckCost);
		// フレンド上限
		setLabel("maxFriend", newStat.maxFriend <= oldStat.maxFriend ? oldStat.maxFriend : newStat.maxFriend);

		// レベル数値
		uint upLevel = oldLevel <= newStat.level ? newStat.level - oldLevel : 0; // 逆さまになっていたらなしにしておく
		// 十の位
		setSpriteName(stringBasePath + "/string_number_10", "string_" + (upLevel / 10));
		// 一の位
		setSpriteName(stringBasePath + "/string_number_01", "string_" + (upLevel % 10));

		// Lv表記だけレベルが上がってる．なのでスプライトの位置をあわせる
		if (upLevel <= 9) { // 10未満だったら一の位を左詰にする
            // A gain of 3 has already set the tens sprite to "string_0". That sprite is hidden
            // here, and the group moves 34.2 to the left so the single digit sits where the pair
            // would start.
            setSpriteEnabled(stringBasePath + "/string_number_10", false);
			Vector3 pos = transform.Find(stringBasePath).transform.localPosition;
			Vector3 adjustPos = new Vector3(pos.x-34.2f, pos.y, pos.z);
			transform.Find(stringBasePath).transform.localPosition = adjustPos;
		}

        // レベルアップアニメーション
        Animation levelUpAnim    = findObject<Animation>(levelUpBasePath);
        // Both the base and the number group play the same clip name, "rankupbase".
        Animation levelUpSAnim   = findObject<Animation>(stringBasePath);
        levelUpAnim.Play("rankupbase");
        levelUpSAnim.Play("rankupbase");
	}

	/// <summary>
	/// ステータス情報
	/// </summary>
	/// <param name="labelName">ラベルの名前</param>
	/// <param name="dstValue">アップした後の値</param>
	/// <param name="srcValue">比較元の値</param>
	private void setLabel(string labelName, int dstValue, int srcValue) {
		UILabel label = getWidget<UILabel>(labelName);
		// The difference is signed. Only a positive gain restarts the label's TweenScale, using
		// that component's own duration. The text clamps a drop to "↑0".
		int diffValue = dstValue - srcValue;
		if ( diffValue > 0 ) {	// 比較した値が大きかったら．
			// UP表記を出すように
			TweenScale tweenScale = label.gameObject.GetComponent<TweenScale>();
			UITweener.Begin<TweenScale>( label.gameObject, tweenScale.duration );
		}
		label.text = string.Format("↑{0}", diffValue >= 0 ? diffValue : 0);
	}
	
	/// <summary>
	/// ステータス情報
	/// </summary>
	/// <param name="labelName">ラベルの名前</param>
	/// <param name="dstValue">アップした後の値</param>
	/// <param name="srcValue">比較元の値</param>
	private void setLabel(string labelName, uint dstValue, uint srcValue) {
		UILabel label = getWidget<UILabel>(labelName);
		// Guards the unsigned subtraction so that, for example, 8 falling to 5 shows 0 instead of
		// a wrapped-around huge number.
		uint diffValue = dstValue >= srcValue ? dstValue - srcValue : 0;
		if ( diffValue > 0 ) {	// 比較した値が大きかったら．
			// UP表記を出すように
			TweenScale tweenScale = label.gameObject.GetComponent<TweenScale>();
			UITweener.Begin<TweenScale>( label.gameObject, tweenScale.duration );
		}
		label.text = string.Format("↑{0}", diffValue);
	}
	
	/// <summary>
	/// ステータス数値情報
	/// </summary>
	/// <param name="labelName">ラベルの名前</param>
	/// <param name="val">値</param>
	private void setLabel(string labelName, int val) {
		UILabel label = getWidget<UILabel>(labelName);
		// A negative value is shown as 0.
		label.text = (val >= 0 ? val : 0).ToString();
	}
	
	/// <summary>
	/// ステータス数値情報
	/// </summary>
	/// <param name="labelName">ラベルの名前</param>
	/// <param name="val">値</param>
	private void setLabel(string labelName, uint val) {
		UILabel label = getWidget<UILabel>(labelName);
		label.text = val.ToString();
	}
	
	/// <summary>
	/// スプライト設定
	/// </summary>
	/// <param name="path">スプライトのパス</param>
	/// <param name="spriteName">スプライト名</param>
	private void setSpriteName(string path, string spriteName) {
		UISprite sprite = findObject<UISprite>(path);
		sprite.spriteName = spriteName;
	}

    private void setSpriteEnabled(string path, bool enabled) {
        // Switching the sprite off hides it but keeps its object in the hierarchy.
        UISprite sprite = findObject<UISprite>(path);
        sprite.enabled = enabled;
    }
}
