/*
 * Drives a Unity Animation by sampling clips by hand instead of playing them. Each frame it
 * advances a time counter, samples the current clip at that time, and applies the recorded
 * position and rotation. Clip names are built from a type and a step number, and a type with more
 * steps in MOTION_NUM moves on to the next step when the current clip reaches its end.
 */
using UnityEngine;

public class ModelsParent : MonoBehaviour {

	public const string MODELS_PATH = "Event_Pos_";

	public const int TYPE_IDLE		= 1;
	public const int TYPE_MOVE		= 2;
	public const int TYPE_REVIVAL	= 3;
	public const int TYPE_WIN		= 4;
	public const int TYPE_SKILL		= 5;

	/// <summary>
	/// Steps per type, indexed by type minus 1. Only type 2 (TYPE_MOVE) has two steps, so its clips
	/// run _01 then _02.
	/// </summary>
	readonly int[][] MOTION_NUM = new int[][] {
		new int[] {1},
		new int[] {1, 2},
		new int[] {1},
		new int[] {1},
		new int[] {1}
	};

	private Animation anim;

	private string animName = string.Empty;
	private int type = 0;
	private int num = 1;

	private Vector3 samplePos = Vector3.zero;
	private Quaternion sampleRot = Quaternion.identity;

	private bool isPause = false;

	private float countTime = 0f;
	private float maxTime = 0f; 

	public Vector3 Pos {
		get {
			return this.samplePos;
		}
	}

	public Quaternion Rot {
		get {
			return this.sampleRot;
		}
	}

	public int Type {
		get { return this.type; }
	}


	// Use this for initialization
	void Awake () {

		this.anim = this.GetComponent<Animation>();
	}
	
	// Update is called once per frame
	void Update () {
		if(this.isPause) {
			return;
		}

		this.countTime += Time.deltaTime;
		if(this.maxTime < this.countTime) {
			this.countTime = this.maxTime; 
		}

		if(!string.IsNullOrEmpty(this.animName)) {
			// Sample
			this.Sample();


			this.transform.position = this.Pos;
			this.transform.rotation = this.Rot;
		}

		// Exact equality works here because countTime is clamped to maxTime above.
		if(this.type != 0 && this.countTime == this.maxTime) {
			if(this.num < MOTION_NUM[this.type - 1].Length) {
				// Next
				this.num += 1;
				this.Play(this.type, this.num);
			}
		}
	}

	public bool IsAnimEnd() {
		return !this.IsPlay();
	}

	public void Play(int _type) {
		this.isPause = false;

		this.type = _type;
		this.num = 1;
		// For example, type 2 gives Event_Pos_02_01.
		this.animName = MODELS_PATH + _type.ToString("00") + "_01";

		this.SampleStart();

	}
	public void Play(int _type, int _num) {
		this.isPause = false;

		this.type = _type;
		this.num = _num;
		this.animName = MODELS_PATH + this.type.ToString("00") + "_" + this.num.ToString("00");

		this.SampleStart();
	}

	public void Pause() {
		this.isPause = true;
	}
	public void Resum() {
		this.isPause = false;
	}
	public bool IsPlay() {
		if(this.type == 0) {
			return false;
		}

		// Counts as playing while steps remain or the last clip has not reached its length; type 0
		// means nothing has started.
		if(this.num < MOTION_NUM[this.type - 1].Length) {
			return true;
		}

		if(this.countTime < this.maxTime) {
			return true;
		}

		return false;
	}

	public void SetTime(int frame) {
		// Frames are converted at 30 per second, so frame 45 gives 1.5 seconds.
		this.countTime = frame / 30.0f;
		this.anim[this.animName].time = this.countTime;
	}

	// sample
	private void SampleStart() {
		this.countTime = 0f;
		this.maxTime = this.anim[this.animName].length;

		this.Sample();
	}

	/// <summary>
	/// The clip is enabled only for the sample and disabled again afterwards; the sampled pose is
	/// read back from this transform.
	/// </summary>
	private void Sample() {
		this.anim[this.animName].time = this.countTime;
		this.anim[this.animName].weight = 1f;
		this.anim[this.animName].enabled = true;
		this.anim.Sample();

		this.samplePos = this.transform.position;
		this.sampleRot = this.transform.rotation;

		this.anim[this.animName].enabled = false;
	}
}
