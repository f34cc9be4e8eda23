/*
 * Fades a UITexture's alpha down to 0 and back up to MaxAlpha in a loop, keeping the red, green
 * and blue set in Awake or through BlinkColor. Each full leg between 0 and 1 takes emissionTime,
 * which is 0.8 s by default. IsHide shows alpha 0 while the fade keeps running underneath.
 */
using UnityEngine;

public class MinoBlink : MonoBehaviour {
    protected UITexture uiTex;          // 点滅対象のテクスチャ
	private	float		timeCount=0;			//時間計測
	protected	float		alphaValue = 1.0f;		//アルファ値
	private	float		emissionTime = 0.8f;	//点滅の時間
	private	bool		mIsAmp=false;
    protected Color blinkColor; // 色  アルファ：　0:透明　 1:不透明
	private	float		maxAlpha =1;		//最大アルファ値
    private bool isHide=false;
	private int skillType = -1;
	
    protected virtual void Awake() {
        uiTex = gameObject.GetComponent<UITexture>();
        if (uiTex != null) {
            //色
            blinkColor = new Color(1.0f, 1.0f, 1.0f, alphaValue);
            uiTex .color = blinkColor;
        }
    }
    //経過時間の計算と画像の濃さの計算
    private void Update() {
        if (uiTex != null) {
            timeCount = timeCount + Time.deltaTime; //経過時間を計算
            if (mIsAmp == true)
            {
                alphaValue = alphaValue + (Time.deltaTime / emissionTime);
                // Overshoot is clamped to MaxAlpha and the direction flips. If MaxAlpha is lowered
                // below the current alpha, alpha drops to it on the next rising frame.
                if (alphaValue > maxAlpha)
                {
                    alphaValue = maxAlpha;
                    mIsAmp = false;
                }

            }
            else
            {
                alphaValue = alphaValue - (Time.deltaTime / emissionTime);
                if (alphaValue < 0)
                {
                    alphaValue = 0;
                    mIsAmp = true;
                }

            }
            if (isHide == false)
            {
                uiTex.color = new Color(blinkColor.r, blinkColor.g, blinkColor.b, alphaValue);
            }
            else
            {
                uiTex.color = new Color(blinkColor.r, blinkColor.g, blinkColor.b, 0);
            }
        }

		
		
    }

	/// <summary>
	/// ブロックの光り具合(0〜1)
	/// </summary>
	public float MaxAlpha
	{
		get {return maxAlpha;}
		// Values above 1 are capped at 1; lower values, negatives included, are stored as given.
		set { maxAlpha = (value <= 1 ? value : 1);}
	}

	public int SkillType
	{
		get {return skillType;}
		set {skillType = value;}
	}

	public bool IsHide
	{
		get {return isHide;}
		set {isHide = value;}
	}

    public Color BlinkColor
    {
        get
        {
            return blinkColor;
        }

        set
        {
            blinkColor = value;
        }
    }
}
