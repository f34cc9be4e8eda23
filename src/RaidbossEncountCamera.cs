/*
 * Plays a raid boss encounter camera sequence as a chain of clips named through AnimFormat by
 * skill id and step. Play starts a step. Each time the current clip stops, Update moves to the
 * next step until MAX is passed, then clears the step and sets IsEnd. IsFadeoutTime lets callers
 * start a fade within FADE_TIMING seconds of the last clip's end.
 */
using UnityEngine;
using ObneRix;

public class RaidbossEncountCamera : MonoBehaviour {
	
	private readonly Vector3 DEF_WORLD = new Vector3( 12.46f, 18.69f, 50f );
	private const string AnimFormat = "Raid_Cam_{0:00}_{1:00}";
	private const int MAX = 2;
	private const float FADE_TIMING = 1f;
	
	private int id;
	/// <summary>
	/// Current step. 0 means idle, so Update never advances a chain started at step 0.
	/// </summary>
	private int count;
	
	private Camera cam;
	private Animation anim;
	private string animName = string.Empty;
	private float defFOV = 41;
	
	private bool isEnd;
	
	public bool IsEnd
	{
		get { return isEnd; }
	}
	
	public bool IsPlay
	{
		get { return (count <= MAX); }
	}
	
	public bool IsFadeoutTime
	{
		get
		{
			if( isEnd ) { return true; }
			if( count == MAX )
			{
				// For example, a 3 s final clip reports fade time from 2 s onward.
				if( anim[animName].length-FADE_TIMING <= anim[animName].time ) { return true; }
			}
			return false;
		}
	}
	
	void Awake()
	{
		Init();
	}
	
	// Update is called once per frame
	void Update()
	{
		if( count != 0 )
		{
			if (!anim.IsPlaying(animName))
			{
				// For example, Play(3, 1) plays Raid_Cam_03_01; when it stops, step 2 plays
				// Raid_Cam_03_02, and afterwards step 3 exceeds MAX and the chain ends. If the
				// next clip is missing, the step still advances and the chain ends on the
				// following frame.
				count ++;
				if( ! IsPlay )
				{
					count = 0;
					animName = string.Empty;
					isEnd = true;
				}
				else { Play( id, count ); }
			}
		}
	}
	
	//初期化.
	public void Init()
	{
		Transform cameraTrans = transform.Find("Camera");
		cam = cameraTrans.GetComponent<Camera>();
		anim = GetComponent<Animation>();
		if( cam == null || anim == null )
		{
			Debug.LogWarning( "not found script"  );
			return;
		}
		defFOV = cam.fieldOfView;
	}
	
	public void Play( int skl, int c )
	{
		//スキル毎のタイミング.
		string animeNameFormatted = string.Format( AnimFormat, skl, c );
		if( anim == null ) { return; }
		if( ObneRix.Utility.ExistsAnim( anim, animeNameFormatted ) )
		{
			animName = animeNameFormatted; id = skl; count = c; 
			anim.Play( animName );
			isEnd = false;
		}
	}
	
	public void PlayEndFrame()
	{
		//スキル毎のタイミング.
		string animeNameFormatted = string.Format( AnimFormat, 1, 2 );
		if( anim == null ) { return; }
		if( ObneRix.Utility.ExistsAnim( anim, animeNameFormatted ) )
		{
			animName = animeNameFormatted; count = MAX;
			anim.Play( animName );
			// Jumping to the clip's length and sampling applies its last pose at once. IsEnd is
			// set immediately, so IsFadeoutTime is true right away.
			anim[animName].time = anim[animName].length;
			anim.Sample();
			isEnd = true;
		}
	}
	
	private void adjustFOV()
	{
		cam.fieldOfView = defFOV;
		Vector3 p = cam.ScreenToWorldPoint( new Vector3( Screen.width, Screen.height, 50 ) );
		float angle = p.x / DEF_WORLD.x;
		if( angle < 1f )
		{
			//小さい場合は画角を広げて見切れないようにする.
			cam.fieldOfView = defFOV + defFOV * (1 - angle);
		}
	}
}
