/*
 * Runs the same step chain as the camera, for the boss position clips, with the first AnimFormat
 * index always 1. Play(c) starts at step c, and Update advances through MAX, then clears the step
 * and sets IsEnd. PlayEndFrame jumps straight to the last frame of step MAX. checkMasterScale is a
 * per-index flag table read by IsMasterScale.
 */
using UnityEngine;
using ObneRix;

public class RaidbossEncountPos : MonoBehaviour {
	
	private const string AnimFormat = "Raid_Pos_{0:00}_{1:00}";
	private const int MAX = 2;
	private const float FADE_TIMING = 1f;

	private Animation anim;
	private string animName = string.Empty;
	/// <summary>
	/// 0 means idle; Update advances the chain only while this is nonzero.
	/// </summary>
	private int count;
	
	private bool isEnd;
	/// <summary>
	/// Public, so its nine entries can be set in the Unity inspector; all start false.
	/// </summary>
	public bool[] checkMasterScale = new bool[9];

	public bool IsEnd
	{
		get { return isEnd; }
	}
	
	public bool IsPlay
	{
		get { return (count <= MAX); }
	}

	/// <summary>
	/// 1秒前にフェードアウト開始
	/// </summary>
	public bool IsFadeoutTime
	{
		get
		{
			if( isEnd ) { return true; }
			if( count == MAX )
			{
				if( anim[animName].length - FADE_TIMING <= anim[animName].time)	{ return true; }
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
			if( ! anim.IsPlaying(animName) )
			{
				// For example, Play(1) runs Raid_Pos_01_01 and then Raid_Pos_01_02; the next stop
				// pushes count to 3 and ends the chain.
				count ++;
				if( ! IsPlay )
				{
					count = 0;
					animName = string.Empty;
					isEnd = true;
				}
				else { Play( count ); }
			}
		}
	}

	//初期化.
	public void Init()
	{
		anim = GetComponent<Animation>();
		if( null == anim )
		{
			Debug.LogWarning( "not found script" );
		}
	}

	/// <summary>
	/// アニメーションを再生する
	/// </summary>
	/// <param name="c">何番目のアニメーションか</param>
	public void Play( int c )
	{
		//スキル毎のタイミング.
		string animeNameFormatted = string.Format( AnimFormat, 1, c );
		if( null == anim ) { return; }
		if( ObneRix.Utility.ExistsAnim( anim, animeNameFormatted ) )
		{
			animName = animeNameFormatted;
			count = c;
			anim.Play( animName );
			isEnd = false;
		}
	}
	
	/// <summary>
	/// アニメーションの最終フレームへ移動する。
	/// </summary>
	public void PlayEndFrame()
	{
		string animeNameFormatted = string.Format( AnimFormat, 1, MAX );
		if( null == anim ) { return; }
		if( ObneRix.Utility.ExistsAnim( anim, animeNameFormatted ) )
		{
			animName = animeNameFormatted;
			count = MAX;
			anim.Play( animName );
			anim[animName].time = anim[animName].length;
			anim.Sample();
			isEnd = true;
		}
	}

	public bool IsMasterScale( int skl )
	{
		// Negative or out-of-range indices read as false instead of throwing.
		if( skl < 0 || checkMasterScale.Length <= skl ) { return false; }
		return checkMasterScale[skl];
	}
}
