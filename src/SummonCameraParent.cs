/*
 * Drives a single fixed clip, "Take 001", on the Animation component of the same GameObject. Play
 * selects and starts that clip, and every other call (pause, resume, frame seek and speed) acts on
 * it through the stored clip name. Awake caches the Animation and sets the remembered speed to 1.
 * Play must be called before Pause, Resum, SetTime, GetFrame, GetSpeed or SetSpeed, because until
 * then the stored name is empty. Frame numbers convert to seconds at a fixed 30 per second.
 */
using UnityEngine;

public class SummonCameraParent : MonoBehaviour
{
	/*================================================================================================*/
	public const string PATHNAME_TAKE001 = "Take 001";
	
	
	/*================================================================================================*/
	Animation _anim;
	/// <summary>
	/// Empty until Play runs; every indexer lookup below uses this name to find the clip's state.
	/// </summary>
	string _animName = string.Empty;
	/// <summary>
	/// Speed that Resum puts back. Pause saves the clip's current speed here, and SetSpeed
	/// overwrites it.
	/// </summary>
	float _speed;
	
	
	/*================================================================================================*/
	void Awake()
	{
		_anim = GetComponent<Animation>();
		_speed = 1.0f;
	}
	
	/*------------------------------------------------------------------------------------------------*/
	void Update()
	{
	}
	
	
	/*================================================================================================*/
	public bool IsAnimEnd()
	{
		// The end is read only as "not playing", so this is also true before Play and after Stop.
		return !IsPlay();
	}
	
	/*------------------------------------------------------------------------------------------------*/
	public void Play()
	{
		_animName = PATHNAME_TAKE001;
		_anim.Play(_animName);
	}

	/*------------------------------------------------------------------------------------------------*/
	public void Stop()
	{
		_anim.Stop();
	}
	
	/*------------------------------------------------------------------------------------------------*/
	public void Pause()
	{
		// Saving the speed before zeroing it lets Resum restore a custom speed. For example, 0.5
		// set by SetSpeed is 0.5 again after Pause and then Resum.
		_speed = _anim[_animName].speed;
		_anim[_animName].speed = 0.0f;
	}
	
	/*------------------------------------------------------------------------------------------------*/
	public void Resum()
	{
		 _anim[_animName].speed = _speed;
	}
	
	/*------------------------------------------------------------------------------------------------*/
	public bool IsPlay()
	{
		return _anim.IsPlaying(_animName);
	}

	/*------------------------------------------------------------------------------------------------*/
	const float FPS = 30.0f;
	public void SetTime(int frame)
	{
		// Frame 45 becomes 45 / 30 = 1.5 seconds.
		_anim[_animName].time = frame / FPS;
	}

	// 無駄に割り算が発生しないよう、とりあえずフレーム番号で.
	/*------------------------------------------------------------------------------------------------*/
	public int GetFrame()
	{
		// The cast truncates: a time of 1.49 s gives 44.7, which is returned as 44.
		return (int)(_anim[_animName].time * FPS);
	}

	/*------------------------------------------------------------------------------------------------*/
	public float GetSpeed()
	{
		return _anim[_animName].speed;
	}
	
	/*------------------------------------------------------------------------------------------------*/
	public void SetSpeed(float speed)
	{
		_speed = speed;
		// Both the live clip and the remembered value change, so a later Pause and Resum keeps
		// this speed.
		_anim[_animName].speed = _speed;
	}
}
