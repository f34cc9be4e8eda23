/*
 * Shakes its own transform along x or y around the position saved in Start. It first runs one sine
 * cycle of amplitude firstPower over firstSwingTime seconds, then a six-cycles-per-second sine
 * whose amplitude is multiplied by freqAttenuate on each frame.
 */
using UnityEngine;


public class Swing : MonoBehaviour {
	
	public enum Direction
	{
		Horizontal_e,	// 横
		Vertical_e		// 縦
	};
	
	public Direction direction;
	
	public Transform target = null;
	private Vector3 savePos;
	public float firstPower = 1.0f;
	public float firstSwingTime = 0.2f;
	public float freqAttenuate = 0.8f;
	public float playTime = 1.0f;
	
	private float frequency = 0.0f;
	private float progressTime = 0.0f;
	
	//　最初の値を保存
	void Start()
	{
		target = this.gameObject.transform;
		savePos = target.localPosition;
	}
	
	void Update(){
		Vector3 pos = savePos;
		progressTime += Time.deltaTime;
		
		float value = Mathf.Sin(Mathf.PI * progressTime);
		if(progressTime < firstSwingTime)
		{
			value = Mathf.Sin(2.0f * Mathf.PI *( progressTime / firstSwingTime))*firstPower;
		}
		else
		{
			firstPower *= freqAttenuate;
			// Example: with freqAttenuate 0.8, ten frames past firstSwingTime the amplitude is
			// firstPower times about 0.107.
			value = Mathf.Sin(2.0f * Mathf.PI *( progressTime - firstSwingTime)*6.0f)*firstPower;
		}
		switch(direction)
		{
		case Direction.Horizontal_e:
			pos.x += value;
			break;
		case Direction.Vertical_e:
			pos.y += value;
			break;
		}
		
		target.localPosition = pos;
	}
}
