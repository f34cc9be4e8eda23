/*
 * Blink variant that starts fully transparent in red, so its first frame flips the fade and it
 * then rises from 0.
 */
using UnityEngine;

public class PuzzleAreaBlink : MinoBlink {
    protected override void Awake() {
        alphaValue = 0;
        uiTex = gameObject.GetComponent<UITexture>();
        if (uiTex != null) {
            //色
            blinkColor = new Color(1.0f, 0, 0, alphaValue);
            uiTex.color = blinkColor;
        }
    }

}
