/*
 * Plays a single clip, "Take 001", on the Animation component of the same GameObject, with play,
 * stop, pause and resume controls and seeking by frame. Awake caches the component and sets a
 * default speed of 1. Play must run before Pause, Resum, SetTime, GetFrame or GetSpeed, because
 * those look up the clip by _animName, which starts empty. Pause and Resum share _speed to hold
 * and restore the clip speed. Frames convert to and from seconds at 30 frames per second.
 */
using UnityEngine;

public class Gacha10EffectParent : MonoBehaviour
{
	public const string POSANIM = "Take 001";
	public const int NUMEFFECTS = 10;	// エフェクト個数定義

	// 50Xガチャ実装 遷移位置チェック用
	public float EF1_position = 110f;
	public float EF2_position = 112f;
	public float EF3_position = 114f;
	public float EF4_position = 116f;
	public float EF5_position = 118f;
	public float EF6_position = 120f;
	public float EF7_position = 122f;
	public float EF8_position = 124f;
	public float EF9_position = 126f;
	public float EF10_position = 128f;

	private Animation _anim;
	/// <summary>
	/// Speed that Resum restores. Awake sets it to 1; Pause and SetSpeed overwrite it.
	/// </summary>
	private float _speed;
	private string _animName = string.Empty;

	// エフェクト配下のアイテム位置取得用
	private static readonly string EFFECT_ITEM_POS_01 = "g10_EF1/top/EF1_rotate/EF1_position";
	private static readonly string EFFECT_ITEM_POS_02 = "g10_EF2/top 2/EF2_rotate/EF2_position";
	private static readonly string EFFECT_ITEM_POS_03 = "g10_EF3/top 3/EF3_rotate/EF3_position";
	private static readonly string EFFECT_ITEM_POS_04 = "g10_EF4/top 4/EF4_rotate/EF4_position";
	private static readonly string EFFECT_ITEM_POS_05 = "g10_EF5/top 5/EF5_rotate/EF5_position";
	private static readonly string EFFECT_ITEM_POS_06 = "g10_EF6/top 6/EF6_rotate/EF6_position";
	private static readonly string EFFECT_ITEM_POS_07 = "g10_EF7/top 7/EF7_rotate/EF7_position";
	private static readonly string EFFECT_ITEM_POS_08 = "g10_EF8/top 8/EF8_rotate/EF8_position";
	private static readonly string EFFECT_ITEM_POS_09 = "g10_EF9/top 9/EF9_rotate/EF9_position";
	private static readonly string EFFECT_ITEM_POS_10 = "g10_EF10/top 1/EF10_rotate/EF10_position";

	/// <summary>
	/// Index i holds the child path for effect i+1, in the same order as EFFECT_ITEM_POS_01 to _10.
	/// </summary>
	public static readonly string[] _effectsItemPosName = { EFFECT_ITEM_POS_01, EFFECT_ITEM_POS_02, EFFECT_ITEM_POS_03, EFFECT_ITEM_POS_04, EFFECT_ITEM_POS_05, EFFECT_ITEM_POS_06, EFFECT_ITEM_POS_07, EFFECT_ITEM_POS_08, EFFECT_ITEM_POS_09, EFFECT_ITEM_POS_10 };

	void Awake()
	{
		this._anim = this.GetComponent<Animation>();
		this._speed = 1.0f;
	}

	void Update()
	{
	}

	public bool IsAnimEnd()
	{
		return !this.IsPlay();
	}

	public void Play()
	{
		this._animName = POSANIM;
		this._anim.Play(this._animName);
	}

	public void Stop()
	{
		this._anim.Stop();
	}

	public void Pause()
	{
		// A second Pause before Resum would store 0 here, so the next Resum would leave the clip
		// stopped.
		this._speed = this._anim[this._animName].speed;
		this._anim[this._animName].speed = 0.0f;
	}

	public void Resum()
	{
		this._anim[this._animName].speed = this._speed;
	}

	public bool IsPlay()
	{
		return this._anim.IsPlaying(this._animName);
	}

	public void SetTime(int frame)
	{
		// Converts frames to seconds at 30 per second: frame 45 gives 1.5 s.
		this._anim[this._animName].time = (float)frame / 30.0f;
	}

	public int GetFrame()
	{
		// The cast truncates: at 1.49 s, 1.49 × 30 = 44.7 gives frame 44.
		return (int)(this._anim[this._animName].time * 30.0f);
	}

	public float GetSpeed()
	{
		return this._anim[this._animName].speed;
	}

	public void SetSpeed(float speed)
	{
		// Also updates the value Resum restores, and sets the clip speed at once, so calling it
		// while paused resumes playback.
		this._speed = speed;
		this._anim[this._animName].speed = this._speed;
	}
}
