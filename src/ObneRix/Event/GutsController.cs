/*
 * Shows remaining guts as enabled icons and fades out the ones about to be spent. SetUseGuts sets
 * how many will be spent and restarts the fade timer; each later SetNowGuts call redraws the icons
 * and, while fading, advances the timer by the frame's delta, so the fade only progresses while
 * SetNowGuts keeps being called. IsGutsFadeOutEnd reports when the one-second timer has run out.
 */
using System;
using UnityEngine;

namespace ObneRix.Event
{
	/// <summary>
	/// ゲージ気合コントローラ
	/// </summary>
	[ExecuteInEditMode]
    [AddComponentMenu("ObneRix/Event/Raid/GutsController")]
	public class GutsController : GaugeIconController
	{
		//気合フェードアウト時間
		private const float GUTS_FADE_OUT_TIME = 1.0f;

		private uint          nowStamina;				//現在の気合の残数
		private uint          useStamina;				//無くなる（フェードアウトする）気合の数
		private float         gutsAlphaTime;			//気合アルファタイム
		private bool          isGutsFadeOut;			//気合が使用され、1つ大きい気合アイコンが半透明状態であるフラグ


		/// <summary>
		/// 残り気合数設定
		/// </summary>
		public void SetNowGuts(uint nowGuts) {
			// Counts above the icon count are clamped to it.
			nowStamina = (nowGuts <= maxIcons) ? nowGuts : maxIcons;

			if(iconArray == null) {
				return;
			}

			setDisplayGuts();
		}


		/// <summary>
		/// 使用する気合数設定
		/// </summary>
		public void SetUseGuts(uint useGuts, bool isFadeOut) {
			useStamina = (useGuts <= maxIcons) ? useGuts : maxIcons;

			gutsAlphaTime = 0.0f;
			isGutsFadeOut = isFadeOut;
		}


		/// <summary>
		/// フェードアウト中フラグ
		/// </summary>
		public bool IsGutsFadeOut {
			get {
				return isGutsFadeOut;
			}
		}


		/// <summary>
		/// フェードアウトが終了したかフラグ
		/// </summary>
		public bool IsGutsFadeOutEnd {
			get {
				return gutsAlphaTime >= GUTS_FADE_OUT_TIME;
			}
		}
		

		/// <summary>
		/// 残数どおりのアイコン状態にする
		/// </summary>
		private void setDisplayGuts() {
			float gutsAlpha = calcGutsAlpha();

			IconBase icon;
			for(uint i = 0; i < maxIcons; ++i) {
				icon = iconArray[i];
				icon.enabled = i < nowStamina;

				//減るアイコンだけアルファ下げる
				if(nowStamina - useStamina <= i) {
					icon.alpha = gutsAlpha;
				}
			}
		}


		/// <summary>
		/// なくなる気合のアルファ値を計算する
		/// </summary>
		/// <returns>アルファ値</returns>
		private float calcGutsAlpha() {
			float gutsAlpha;
			if(isGutsFadeOut) {
				gutsAlphaTime += Time.deltaTime;
				if(gutsAlphaTime > GUTS_FADE_OUT_TIME) {
					gutsAlphaTime = GUTS_FADE_OUT_TIME;
				}
				float rate = gutsAlphaTime / GUTS_FADE_OUT_TIME;

				//アルファを1.0～0.0にCos補間する
				gutsAlpha = Mathf.Cos((float)Math.PI * rate * 0.5f);
			}
			else {
				gutsAlpha = 1.0f;
			}

			return gutsAlpha;
		}	//calcGutsAlpha()

	}	//class GutsController
}	//namespace ObneRix.Event
