/*
 * Delays camera shakes and fires each one once. Regist shakes at once for a zero delay and
 * otherwise queues the shake. UpdateShake, called each frame, adds Time.deltaTime to every queued
 * shake, and once a shake's elapsed time passes its delay it calls ShakeCamera and removes it.
 * IsPause freezes all the countdowns.
 */
using UnityEngine;
using System.Collections.Generic;
/**
 * バトルシーンの画面揺れ用マネージャ
 */
public class BattleShakeManager {

	private class Shake {
		public float time;			// 揺れ時間
		public float shakeWidth;	// 揺れ幅
		public float length;		// 計算用
		public float countTime;		// 経過時間



		public Shake(float time, float shakeWidth, float length) {
			this.time = time;
			this.shakeWidth = shakeWidth;
			this.length = length;
			this.countTime = 0;
		}//public Shake()

	}//private class Shake {

	private List<Shake> shakeList = new List<Shake>();

	private float deltaTime;

	public bool IsPause   {get;set;}

	public ControledCamera ShakeCamera { get; set; }

	public void UpdateShake()
	{
		if( IsPause ){
			return;			// ポーズ中
		}//

		deltaTime = Time.deltaTime;
		// Walking backwards lets RemoveAt drop an entry without skipping the next one.
		for(int i=shakeList.Count-1;0<=i;i--){
			shakeList[i].countTime += deltaTime;
			if( shakeList[i].time < shakeList[i].countTime ){
				ShakeCamera.CameraShake(shakeList[i].shakeWidth, shakeList[i].length);
				shakeList.RemoveAt(i);
			}//if
		}//for
	}//

	public void DestroyShake()
	{
	}//

	public void Regist(float time, float shakeWidth, float length)
	{
		// Only an exact zero shakes immediately; any positive delay waits for UpdateShake.
		if( time == 0 ){
			ShakeCamera.CameraShake(shakeWidth, length);
			return;
		}

		Shake shake = new Shake(time, shakeWidth, length);
		shakeList.Add(shake);

	}

	public void ShakeEnd()
	{
		shakeList.Clear();
		ShakeCamera.CameraShakeEnd();
	}

	public void Clear()
	{
		shakeList.Clear();
	}


}//public class BattleShakeManager
