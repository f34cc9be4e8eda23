/*
 * Drives the battle camera. StartCamera fetches the Animation component and starts the opening
 * clip frozen at speed zero, so Resum must be called before the clip advances. Initialize places
 * the viewport in the top part of a given rect and sets the field of view and culling mask.
 */
using UnityEngine;
//--------------------------------------------
//  バトルカメラ
//	寄り引きと回転
//--------------------------------------------
public class BattleCamera : CameraBase {
	public enum DIR{
		UP,DOWN,RIGHT,LEFT,
	}
	public const string ANIM_START1 = "Battle_Camera_Start1";
	private Animation anim;
	
	private readonly float	BATTLE_CAMERA_RECT	= 0.7f;		//カメラの表示割合
	private readonly int	BATTLE_FIELD_VIEW	= 30;		//カメラの視野角
	public BattleCamera(){
	}
	public override void StartCamera(){
		anim = (Animation)this.GetComponent(typeof(Animation));
		anim.Play(ANIM_START1);
		Pause(ANIM_START1);
	}
	public override void UpdateCamera(){
	}
	public void Initialize(Rect viewRect){
		_camera.enabled = false;
		_camera.fieldOfView = BATTLE_FIELD_VIEW;
		if(viewRect.height==1){
			// A full-height rect gives y 0.7 and height 0.3, the top 30 percent of the screen.
			_camera.rect = new Rect(viewRect.x, BATTLE_CAMERA_RECT, viewRect.width, 1-BATTLE_CAMERA_RECT);
		}else{
			// Otherwise the same split is scaled to the rect: y 0 and height 0.5 give y 0.35 and
			// height 0.15.
			_camera.rect = new Rect(viewRect.x,viewRect.y + BATTLE_CAMERA_RECT*viewRect.height,viewRect.width,(1-BATTLE_CAMERA_RECT)*viewRect.height);
		}
		// 512 is bit 9, so only layer 9 is drawn.
		_camera.cullingMask = 512;
		_camera.enabled = true;
	}
	public bool IsAnimEnd(){
		return anim.isPlaying==false;
	}
	//hold:アニメを止める
	public void Pause(string animName){
		//止める
		anim[animName].speed=0.0f;
	}
	//resum:アニメを再会する
	public void Resum(string animName){
		anim[animName].speed=1.0f;
	}
	//回転
	public void SetRotate(Quaternion q){
		this.transform.rotation = q;
	}
	//視野角の変更
	public void SetFieldOfView(float f){
		_camera.fieldOfView = f;
	}
	//デバッグ用移動
	public void DebugMove(DIR dir){
		switch(dir){
		case DIR.UP:
			// Debug moves step 5 units along the camera's own axes.
			_transform.position+=_transform.up*5;
			break;
		case DIR.DOWN:
			_transform.position+=-_transform.up*5;
			break;
		case DIR.RIGHT:
			_transform.position+=_transform.right*5;
			break;
		case DIR.LEFT:
			_transform.position+=-_transform.right*5;
			break;
		}
	}
	//デバッグ用回転
	public void DebugAngle(DIR dir){
		switch(dir){
		case DIR.UP:
			this.transform.Rotate(-10,0,0);
			break;
		case DIR.DOWN:
			this.transform.Rotate(10,0,0);
			break;            
		case DIR.RIGHT:
			this.transform.Rotate(0,10,0);
			break;            
		case DIR.LEFT:
			this.transform.Rotate(0,-10,0);
			break;
		}
	}
}
