/*
 * Plays one fixed animation clip on this object's Animation component and controls its playback.
 * Play sets the clip name that every other method indexes by, so Play must be called first. Frames
 * are converted at 30 per second.
 */
using UnityEngine;

public class SummonModelsParent : MonoBehaviour {
	//#.定数定義.
	public const string POSANIM = "Take 001";
	public const string PATHNAME_MASCOT_POS = "PL1_position";
	public const string PATHNAME_MINO_POS = "Mino_position1";
	public const string PATHNAME_ITEM_POS = "Item_position1";
	//モーションタイプ.
	public enum MotionType{
		None = 0,
		Mascot,
		Mino,
		Item,
	}
	//#.変数定義.
	private Animation		_anim;
	private string			_animName = "";
	
	private float			_speed;

	//#.基本処理.
	void Awake(){
		_anim = this.GetComponent<Animation>();
		_speed = 1.0f;
	}
	

	void Update () {
	}

	public bool IsAnimEnd(){
		return !this.IsPlay();
	}
	public void Play(){
		// Every other playback method reads this clip name.
		_animName = POSANIM;
		_anim.Play(_animName);
	}
	public void Stop(){
		_anim.Stop();
	}
	public void Pause(){
		// Saves the current speed before setting it to zero so that Resum can restore it.
		_speed = _anim[_animName].speed;
		_anim[_animName].speed = 0;
	}
	public void Resum(){
		_anim[_animName].speed = _speed;
	}
	public bool IsPlay()
	{
		return _anim.IsPlaying(_animName);
	}
	public void SetTime(int frame){
		// Converts at 30 frames per second, so frame 45 sets 1.5 seconds.
		_anim[_animName].time = (frame / 30.0f);
	}
	public int GetFrame(){
		// Truncates to a whole frame: 1.52 seconds gives 45.6, which becomes 45.
		return (int)(_anim[_animName].time*30);
	}
	public float GetSpeed() {
		return _anim[_animName].speed;
	}
	public void SetSpeed(float speed){
		_speed = speed;
		_anim[_animName].speed = _speed;
	}
}
