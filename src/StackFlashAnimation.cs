/*
 * Tints a UISprite so that green and blue swing out of phase over time while red stays at 1 and
 * alpha is kept. Flash strength and speed scale with the height set in UpdateSize, measured
 * against a block size of 44. UpdateSize also stretches and places the object, and it shortens an
 * attached TweenAlpha's duration for taller flashes.
 */
using UnityEngine;

public class StackFlashAnimation : MonoBehaviour {

    TweenAlpha tween;
    UISprite sprite;
    float timeElapsed;
    static float BLOCK_SIZE = 44.0f;


    float flashSize = BLOCK_SIZE;


    public void Awake()
    {
        tween = this.gameObject.GetComponent<TweenAlpha>();
        sprite = this.gameObject.GetComponent<UISprite>();
    }

	public void Update () {

        if (sprite)
        {

            timeElapsed += Time.deltaTime;

            // For a size of 88 (two blocks), Amp = 2/30 ≈ 0.067 and Period = 0.7 - 2/15 ≈ 0.567.
            // Amp reaches its cap of 0.4 at 12 blocks, and Period reaches its floor of 0.1 at 9
            // blocks.
            float Amp = Mathf.Clamp(flashSize / BLOCK_SIZE / 30.0f, 0, 0.4f);
            float Period = Mathf.Clamp(0.7f - flashSize / BLOCK_SIZE / 15.0f, 0.1f, 0.7f);
            float R = 1.0f;
            float G = 1.0f - Mathf.Cos(timeElapsed / Period) * Amp;
            float B = 1.0f - Mathf.Sin(timeElapsed / Period) * Amp;
            
            sprite.color = new Color(R, G, B, sprite.color.a);
            
        }

	}


    public void UpdateSize(float size, float offset)
    {
        flashSize = size;
        transform.localScale = new Vector3(transform.localScale.x, size, transform.localScale.z);
        transform.localPosition = new Vector3(0, offset, 0);


        if (tween)
        {
            // Duration falls by 1/30 per block of height, for example 0.7 - 2/30 ≈ 0.633 for two
            // blocks, and stays within 0.1..0.7.
            tween.duration = Mathf.Clamp(0.7f - size / BLOCK_SIZE / 30.0f, 0.1f, 0.7f);
        }
        


    }


}
