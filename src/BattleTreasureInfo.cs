/*
 * Runs a treasure box's pickup animation as a state machine that the caller advances by calling
 * UpdateTreasure every frame. Setup comes first: SetQuestData, then SetTreasureInfo (it reads
 * questData.StageCount), then SetTreasureBox to arm Idle. Move starts the 3D phase, an arc across
 * the world toward the point behind a fixed 2D screen position. The box is then reparented under
 * Parent2D and shrinks toward a fixed target, after which one treasure is added and the box is
 * destroyed. A short count-up wait follows, and then End_e, which IsEnd reports. The state,
 * procTime and progress fields are shared by all phases, and each phase resets the timers when it
 * hands over.
 */
using System.Xml.Serialization;
using UnityEngine;

public class BattleTreasureInfo
{
	/// <summary>
	/// Peak height of the 3D arc. Its y is 10*sin(progress*3.14), so it is about 10 at progress 0.5
	/// and near 0 at both ends.
	/// </summary>
	private const float Y_VELOCITY = 10f;
	/// <summary>
	/// Duration in seconds of the 3D phase and, separately, of the 2D phase.
	/// </summary>
	private const float MOVE_TIME = 0.5f;

	public GameObject UI{ get; set; }
	private QuestMonsterData questData;
	private TreasureBox treasureBox;
	private TreasureInfo treasureInfo;
	private bool isTreasure;
	public bool IsTreasure { get{ return isTreasure; } }
	public Camera Camera3D{ get; set; }
	public GameObject Parent3D{ get; set; }
	public GameObject Parent2D{ get; set; }
	public bool IsVictory{ get; set; }
	
	private State state;
	/// <summary>
	/// Used as the depth when B2D_P_FROM is converted to a world point, and as the z given to the
	/// info UI in SetTreasureInfo.
	/// </summary>
	private readonly float B3D_FROM_Z = 48f;
	private readonly Vector3 B3D_A_TO = new Vector3( 0f, 240f, 0f );
	/// <summary>
	/// The B2D_* values are local coordinates, rotation and scale under Parent2D for the 2D phase.
	/// </summary>
	private readonly Vector3 B2D_P_FROM = new Vector3( 222f, 214f, -41f );
	private readonly Vector3 B2D_P_TO = new Vector3( 218f, -385f, -41f );
	private readonly Vector3 B2D_ANGLE = new Vector3( 13f, 222f, 19f );
	private readonly Vector3 B2D_S_FROM = new Vector3( 12f, 12f, 12f );
	private readonly Vector3 B2D_S_TO = new Vector3( 4f, 4f, 4f );
	
	private Vector3 from_p;
	private Vector3 to_p;
	private Vector3 from_a;
	private float procTime;
	private float progress;
	private ScreenSetting screen;
	/// <summary>
	/// Start of the 2D lerp. It is recomputed from the box's world position at the hand-off, so the
	/// box does not jump when it is reparented.
	/// </summary>
	private Vector3 calc_B2D_P_FROM;
	
	/// <summary>
	/// The screen field stays null when no Configure object exists, and B2dSFrom then returns the
	/// unscaled start size.
	/// </summary>
	public BattleTreasureInfo()
	{
		GameObject configObj = AccessInstance< Configure >.accessGO();
		if( configObj != null )
		{
			screen = configObj.GetComponent< ScreenSetting >();
		}
	}
	
	/// <summary>
	/// Moves the shadow together with the box. It requires SetTreasureBox to have been called.
	/// </summary>
	public Vector3 BoxPos 
	{ 
		set
		{
			treasureBox.Pos = value;
			treasureBox.Shadow.SetPosition( value );
		}
	}
	
	/// <summary>
	/// The value is a look direction, not Euler angles.
	/// </summary>
	public Vector3 BoxAngle
	{
		set
		{
			treasureBox.Angle = Quaternion.LookRotation( value );
		}
	}
	
	/// <summary>
	/// Scales the start size by (ScreenSize.y + 2*offsetY) / ScreenSize.y. For example, with a
	/// height of 960 and offsetY of 40 the factor is 1040/960, so 12 becomes 13.
	/// </summary>
	public Vector3 B2dSFrom
	{
		get
		{
			Vector3 retVal = this.B2D_S_FROM;
			if( this.screen != null && this.screen.offsetY > 0 )
			{
				if( 0 < this.screen.ScreenSize.y )
				{
					float targetHeight = this.screen.ScreenSize.y + (this.screen.offsetY * 2);
					retVal.x = retVal.x * (targetHeight / this.screen.ScreenSize.y);
					retVal.y = retVal.y * (targetHeight / this.screen.ScreenSize.y);
					retVal.z = retVal.z * (targetHeight / this.screen.ScreenSize.y);
				}
			}
			return retVal;
		}
	}
	
	public uint Coin { get{ return treasureInfo.Coin; } }
	public uint Treasure { get{ return treasureInfo.Treasure; } }
	public int MaxStep { get{ return treasureInfo.MaxStep; } }
	public int Step { get{ return treasureInfo.Step; } }

	public void UpdateTreasure()
	{
		// procTime grows in every state, so each phase resets it to 0 when it begins.
		procTime += Time.deltaTime;
		if( treasureBox != null )
		{
			treasureBox.UpdateBox();
		}
		switch( state )
		{
		case State.Move3D_e:
			Update3D();
			break;
		case State.Move2D_e:
			Update2D();
			break;
		case State.CountUp_e:
			UpdateCountUp();
			break;
		}
	}
	
	public bool IsEnd()
	{
		return state == State.End_e && 0f <= procTime;
	}
	
	/// <summary>
	/// Calling Move from any state other than Idle or Stop, or with no box, goes straight to End_e,
	/// so the caller's IsEnd check finishes at once instead of waiting.
	/// </summary>
	public void Move()
	{
		if( state != State.Idel_e && state != State.Stop_e )
		{
			state = State.End_e;
			return;
		}
		if( !isTreasure )
		{
			state = State.End_e;
			return;
		}
		if( treasureBox == null )
		{
			state = State.End_e;
			return;
		}
		state = State.Move3D_e;
		
		from_p = treasureBox.transform.localPosition;
		if( !CommonUtility.ConvertNGUIPosToWorld( out to_p, B2D_P_FROM, B3D_FROM_Z, screen, Camera3D ) )
		{
			// Fallback when the NGUI conversion fails: B2D_P_FROM is treated as a point in the 3D
			// camera's local space.
			to_p = Camera3D.transform.TransformPoint( B2D_P_FROM );
		}
		
		from_a = treasureBox.transform.localRotation.eulerAngles;
		procTime = 0f;
		progress = 0f;
		// The shadow fades out at the start of the move.
		treasureBox.ShadowConfig.DoFadeOut();
	}
	
	/// <summary>
	/// True when the bootySlot of this stage's monster matches the given slot.
	/// </summary>
	public bool CheckTreasure( int bootySlot, int currentStageNo )
	{
		if( questData.getMonsterInfo( currentStageNo ).bootySlot == bootySlot )
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	public void SetQuestData( QuestMonsterData data )
	{
		questData = data;
	}
	
	/// <summary>
	/// Arms the state machine: Idle plus isTreasure are what let Move start the animation.
	/// </summary>
	public void SetTreasureBox( TreasureBox box )
	{
		treasureBox = box;
		state = State.Idel_e;
		isTreasure = true;
	}
	
	/// <summary>
	/// Needs SetQuestData first because MaxStep is taken from questData.StageCount.
	/// </summary>
	public void SetTreasureInfo( GameObject obj )
	{
		UI = obj;
		treasureInfo = obj.GetComponent< TreasureInfo >();
		treasureInfo.MaxStep = questData.StageCount;
		Transform myTrans = treasureInfo.transform;
		Vector3 localPos = myTrans.localPosition;
		localPos.z = B3D_FROM_Z;
		myTrans.localPosition = localPos;
	}
	
	public void SetVisibleBox( bool flg )
	{
		if( treasureBox == null ) return;
		VersionUtility.SetActive( treasureBox.gameObject, flg );
		VersionUtility.SetActive( treasureBox.Shadow.gameObject, flg );
	}
	public void SetVisibleInfo( bool flg )
	{
		if( null == treasureInfo ) return;
		treasureInfo.IsVisible = flg;
	}
	
	public void CountUpMoney( uint value )
	{
		if( treasureInfo != null )
		{
			treasureInfo.AddMoney( value );
		}
	}
	
	public void CountUpStep()
	{
		if( treasureInfo != null )
		{
			treasureInfo.AddStep( 1 );
		}
	}

	public void SetTreasureInfo( uint c, uint t, int ms, int s )
	{
		treasureInfo.SetValue( c,t,ms, s );	
	}
	
	public void PlayTreasureBoxDamage()
	{
		if( treasureBox == null ) return;
		treasureBox.Damage();
	}
	
	/// <summary>
	/// Clears every reference and parks the machine in Stop_e. A later Move then ends immediately,
	/// because isTreasure is false.
	/// </summary>
	public void DestroyTreasure()
	{
		DestroyTreasureBox();
		isTreasure = false;
		questData = null;
		treasureBox = null;
		treasureInfo = null;
		state = State.Stop_e;
	}
	
	/// <summary>
	/// Removes only the box and leaves treasureInfo in place, so the 2D phase can still add the
	/// count after the box is gone.
	/// </summary>
	public void DestroyTreasureBox()
	{
		if( treasureBox != null )
		{
			Object.Destroy( treasureBox.gameObject );
			treasureBox = null;
			isTreasure = false;
		}
	}
	
	private void Update3D()
	{
		progress = Mathf.Min( procTime / MOVE_TIME, 1f );
		// x and z are lerped, but y follows the arc instead of to_p.y, so the box lands near y =
		// 0. The shadow stays on the ground at y = 0 under it.
		treasureBox.Pos = new Vector3( Mathf.Lerp( from_p.x, to_p.x, progress ),
													 Y_VELOCITY * Mathf.Sin( progress * 3.14f ),
													 Mathf.Lerp( from_p.z, to_p.z, progress )  );
		treasureBox.Angle = Quaternion.Euler( from_a.x,
												Mathf.Lerp( from_a.y, B3D_A_TO.y, progress ),
												from_a.z );
												
		treasureBox.Shadow.SetPosition( new Vector3( Mathf.Lerp( from_p.x, to_p.x, progress ),
											    								0f,
											    								Mathf.Lerp( from_p.z, to_p.z, progress ) ) );
		treasureBox.ShadowConfig.ShadowUpdate();
        							    								
		// Looks one frame ahead, so the hand-off happens on the last frame before MOVE_TIME is
		// reached. For example, procTime 0.48 plus deltaTime 0.02 gives 0.5/0.5 = 1, so the switch
		// happens now.
		float check_time = ( procTime + Time.deltaTime ) / MOVE_TIME;
		if( 1f <= check_time )
		{
			// Maps the box's current world position into NGUI coordinates so the 2D phase starts
			// where the box appears on screen. If that fails, the fixed B2D_P_FROM is used.
			if( !CommonUtility.ConvertWorldPosToNGUI( out calc_B2D_P_FROM, treasureBox.transform.position, B2D_P_FROM.z, screen, Camera3D ) )
			{
				calc_B2D_P_FROM = B2D_P_FROM;
			}
			procTime = 0f;
			progress = 0f;
			// Moves the box to layer 8 and under Parent2D. From this point LocalPos and Scale are
			// in the 2D parent's space, and the shadow is switched off.
			treasureBox.SetLayer( 8 );
			treasureBox.transform.parent = Parent2D.transform;
			treasureBox.LocalPos = calc_B2D_P_FROM;
			treasureBox.Angle = Quaternion.Euler( B2D_ANGLE );
			treasureBox.Scale = B2dSFrom;
			treasureBox.Shadow.NoneActive();
			treasureBox.Shadow.SetState( EffectPlayer.State.None_e );
			state = State.Move2D_e;
		}
	}
	
	private void Update2D()
	{
		progress = Mathf.Min( procTime / MOVE_TIME, 1f );
		treasureBox.LocalPos = new Vector3( Mathf.Lerp( calc_B2D_P_FROM.x, B2D_P_TO.x, progress ),
														 Mathf.Lerp( calc_B2D_P_FROM.y, B2D_P_TO.y, progress ),
														 Mathf.Lerp( calc_B2D_P_FROM.z, B2D_P_TO.z, progress ) );
		// B2dSFrom is read again on every frame, so a change to the screen offset mid-phase shifts
		// the start scale of the lerp.
		treasureBox.Scale = new Vector3( Mathf.Lerp( B2dSFrom.x, B2D_S_TO.x, progress ),
															Mathf.Lerp( B2dSFrom.y, B2D_S_TO.y, progress ),
															Mathf.Lerp( B2dSFrom.z, B2D_S_TO.z, progress ) );
		// When progress reaches 1, one treasure is counted, the box is destroyed, and the count-up
		// wait begins with procTime back at 0.
		if( 1f <= progress )
		{
			procTime = 0f;
				treasureInfo.AddTreasure( 1 );
				DestroyTreasureBox();
			state = State.CountUp_e;
		}
	}
	
	private void UpdateCountUp()
	{
		// Stays in CountUp_e for just over 0.8 seconds before End_e lets IsEnd return true.
		if( 0.8f < procTime )
		{
			state = State.End_e;
		}
	}
	
	public enum State
	{
		Stop_e,
		Idel_e,
		Move3D_e,
		Move2D_e,
		CountUp_e,
		End_e,
	}
}
