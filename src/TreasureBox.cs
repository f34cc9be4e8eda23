/*
 * Drives a treasure chest model through appear, idle, loop, damage and white-out phases, using the
 * Animation clips S_Box_motion01_01 and _02 and a tinted material. Init must run first to cache
 * both clip lengths and the material of the child SkinnedMeshRenderer. Appear, LoopStart, Damage
 * and WhiteOut then set the state and zero countTime, and the owner calls UpdateBox each frame to
 * advance the timers and switch states. IsStop reports when the white-out, or ForceEnd, has
 * reached Stop_e.
 */
using UnityEngine;

/// <summary>
/// 宝箱
/// </summary>
public class TreasureBox : MonoBehaviour {
	
	// 宝箱の状態
	public enum State{
		Stop_e = 0,			// 停止中
		Appear1_e,			// 出現
		Appear2_e,			// 出現から待機へ
		Idel_e,				// 待機
		Loop_e,				// 待機から待機へ(ループ)
		Damage_e,			// ダメージ
		GetMotion3D_e,		// 入手演出(3D)
		GetMotion2D_e,		// 入手演出(2D)
		WhiteOut_e			// 画面白飛び演出
	}
	
	#region [プロパティ]
	// 座標
	public Vector3 Pos
	{
		get { return this.transform.position; }
		set { this.transform.position = value; }
	}
	// ローカル座標
	public Vector3 LocalPos
	{
		get { return this.transform.localPosition; }
		set { this.transform.localPosition = value; }
	}
	// 角度
	public Quaternion Angle
	{
		get { return this.transform.rotation; }
		set { this.transform.rotation = value; }
	}
	// スケール
	public Vector3 Scale
	{
		get { return this.transform.localScale; }
		set { this.transform.localScale = value; }
	}
	#endregion
	
	// 状態
	private State	state;
	// アニメーション
	private Animation	anim;
	// 時間をはかる
	private float	countTime;
	
	private const string MOTION_NAME = "S_Box_motion01_";	// アニメーション名
	private const int ANIM_MAX = 2;							// アニメーションの総数
	public const int VIBRATION_01 = 1;						// ビックリアニメーション1
	public const int VIBRATION_02 = 2;						// ビックリアニメーション2
	
	private static Shader shader_Add = null; // 加算合成シェーダー
	private static Shader shader_Outline = null; // シルエットシェーダー

	private Renderer comp = null;
	private Material material = null;
	private Color color = Color.white;
	private float[] animTime = new float[ANIM_MAX];
	public float progress = 0.0f;

	// シェーダー取得
	public static Shader ADD { 
		get { 
			// Shaders are looked up by name on first use and cached in static fields shared by all
			// chests.
			lock(typeof(TreasureBox)){
				if(null == shader_Add){
					shader_Add = Shader.Find("Mobile/solmelix/Character/Outline Add All Color");
				}
				return shader_Add; 
			}
		}
	}

	public static Shader OUTLINE { 
		get { 
			lock(typeof(TreasureBox)){
				if(null == shader_Outline){
					shader_Outline = Shader.Find("Mobile/solmelix/Character/Outline");
				}
				return shader_Outline;
			}
		}
	}
	
	//=========================================================================
	// 初期化
	//=========================================================================
	public void Init()
	{
		// アニメーション取得
		anim = this.GetComponent<Animation>();
		for( int i = 1; i <= ANIM_MAX; i++){
			// ToString("00") pads the number to two digits, so i = 1 reads clip S_Box_motion01_01
			// into animTime[0] and i = 2 reads _02 into animTime[1].
			animTime[i-1] = anim[MOTION_NAME+i.ToString("00")].clip.length;
		}
		
		// 色変化用にマテリアル情報を取得
		if(comp == null){
			// The renderer and its material are looked up only once; WhiteOut repeats the same
			// lookup if Init has not set them.
			comp = this.GetComponentInChildren<SkinnedMeshRenderer>();
			material = comp.material;
		}
	}
	public void Init(Vector3 scale)
	{
		Init();
		this.transform.localScale = scale;
	}
	
	//=========================================================================
	// 更新
	//=========================================================================
	public void UpdateBox()
	{
		countTime += Time.deltaTime;
		switch(state){
		// 出現
		case State.Appear1_e:
			// Once clip 1 has played its full length, clip 2 is cross-faded in and the timing
			// restarts.
			if(countTime >= (animTime[0])){
				CrossFade(2);
				countTime = 0;
				state = State.Appear2_e;
			}
			break;
			
			// 出現から、待機状態へ
		case State.Appear2_e:
			if(countTime < (animTime[1])){
				state = State.Idel_e;
			}
			break;

		// 待機
		case State.Idel_e:
			break;

		// 待機から待機へ(ループ)
		case State.Loop_e:
			// Each time clip 2's length has passed, the clip is queued again behind the current
			// one, so the loop repeats with no end state.
			if(countTime >= (animTime[1])){
				CrossFadeQueued(2);
				countTime = 0;
			}
			break;

		// ダメージから、待機状態へ
		case State.Damage_e:
			if(countTime < (animTime[1])){
				countTime = 0;
				state = State.Idel_e;
			}
			break;

		// 画面白飛び
		case State.WhiteOut_e:
			// Fades from black to white over 0.5 seconds: at countTime 0.25, progress is 0.5 and
			// the color is mid grey; at 0.5 or later, the renderer is hidden and the box stops.
			progress = Mathf.Min(countTime / 0.5f, 1.0f);
			color.r = progress;
			color.g = progress;
			color.b = progress;
			if(null != material){
				material.color = color;
			}
			if(progress >= 1.0f){
				comp.enabled = false;
				state = State.Stop_e;
			}
			break;
		}
	}
	
	//=========================================================================
	// 出現
	//=========================================================================
	public void Appear()
	{
		// Needs Init or WhiteOut to have found the renderer; the box is shown again before the
		// appear clip starts.
		comp.enabled = true;
		PlayAnimation(1);
		state = State.Appear1_e;
		countTime = 0;
	}
	
	//=========================================================================
	// ループ開始
	//=========================================================================
	public void LoopStart()
	{
		comp.enabled = true;
		PlayAnimation(2);
		state = State.Loop_e;
		countTime = 0;
	}
	
	//=========================================================================
	// （→ダメージへ）
	//=========================================================================
	public void Damage()
	{
		// Has no effect unless the box is idle or already taking damage.
		if(state == State.Idel_e)
		{
			CrossFadeQueued(2);
			state = State.Damage_e;
			countTime = 0;
		}
		if(state == State.Damage_e)
		{
			// PlayNow starts clip 2 at once instead of waiting for the current clip.
			CrossFadeQueued(2, QueueMode.PlayNow);
			state = State.Damage_e;
			countTime = 0;
		}
	}
	
	//=========================================================================
	// 画面白飛び
	//=========================================================================
	public void WhiteOut()
	{
		if(comp == null){
			comp = this.GetComponentInChildren<SkinnedMeshRenderer>();
			material = comp.material;
		}
		// Switches the material to the additive outline shader and sets the color to black before
		// the fade begins.
		comp.material.shader = ADD;
		countTime = 0;
		color.r = 0.0f;
		color.g = 0.0f;
		color.b = 0.0f;
		progress = 0.0f;
		material.color = color;
		state = State.WhiteOut_e;
	}

	//=========================================================================
	// 強制消去
	//=========================================================================
	public void ForceEnd()
	{
		// Reuses WhiteOut for the renderer and shader setup, then jumps straight to the finished
		// state with a white color and a hidden renderer.
		WhiteOut();
		state = State.Stop_e;
		progress = 1.0f;
		if(null != material){
			material.color = Color.white;
		}
		if(null != comp){
			comp.enabled = false;
		}
	}
	
	//=========================================================================
	// ブレンドアニメーションの再生
	//=========================================================================
	public void CrossFade(int num)
	{
		anim.CrossFade(MOTION_NAME+num.ToString("00"));
	}
	public void CrossFadeQueued(int num)
	{
		// A fade time of 0 with CompleteOthers makes the clip start only after the clips already
		// playing have finished.
		anim.CrossFadeQueued(MOTION_NAME+num.ToString("00"), 0.0f, QueueMode.CompleteOthers);
	}
	public void CrossFadeQueued(int num, QueueMode mode)
	{
		anim.CrossFadeQueued(MOTION_NAME+num.ToString("00"), 0.0f, mode);
	}
	//=========================================================================
	// アニメーションの再生
	//=========================================================================
	public void PlayAnimation(int num)
	{
		anim.Play(MOTION_NAME+num.ToString("00"));
	}
	//=========================================================================
	// 停止
	//=========================================================================
	public void Stop()
	{
		anim.Stop();
	}

	// layerを設定
	public void SetLayer(int layer)
	{
		foreach(Transform child in VersionUtility.GetComponentsInChildren<Transform>(this))
		{
			child.gameObject.layer = layer;
		}

		this.gameObject.layer = layer;
	}
	
	//=========================================================================
	// 演出が終了しているかどうか。
	//=========================================================================
	public bool IsStop()
	{
		return state == State.Stop_e;
	}

	//=========================================================================
	// 状態取得
	//=========================================================================
	public State BoxState { get{ return state; } }

	// ブラー関係
	public EffectPlayer Shadow { get; set;}
	public ShadowConfig ShadowConfig { get; set; }
}
