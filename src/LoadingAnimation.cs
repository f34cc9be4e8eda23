using UnityEngine;

public class LoadingAnimation : MonoBehaviour
{
	private string animName;
	private uint frame;
	
	// Use this for initialization
	void Awake ()
	{
		this.animName = this.animation.clip.name;
		this.frame = 0;
	}
	
	// Use this for initialization
	void Start ()
	{
		this.animation.Play( this.animName );
		// Speed zero stops the clip advancing by itself; time is driven only from AnimUpdate.
		this.animation[this.animName].speed = 0.0f;
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	void FixedUpdate ()
	{
		this.AnimUpdate();
	}
	
	// 手動アニメーション更新
	private void AnimUpdate()
	{
		this.frame ++;
		// One step per fixed update, at 30 frames per second of clip time: frame 15 samples at 0.5
		// s, whatever the physics rate.
		this.animation[this.animName].time = this.frame / 30.0f;
		this.animation.Sample();
	}
}
