/*
 * Drives a camera's transform from Animation clips that are sampled by hand rather than played
 * back. Each Update advances countTime, clamps it to the current clip's length, poses the object
 * at that time and stores the result in Pos and Rot. A sequence is a run of numbered parts, and
 * when one part ends with more remaining, Update starts the next through the same Play,
 * PlaySkillMotion or PlayMagicOne path that began it. Part counts come from MOTION_NUM for plain
 * types, from the table built in Awake for skills, and from the passed array for magic.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Maya用カメラ.
/// </summary>
public class MayaCamera : MonoBehaviour
{
	// Constants
	public const string CAM_PATH			= "Event_Cam_";
	public const string MAGIC_H_FIRE_NAME	= "Event_Cam_Magic_1_01";
	public const string MAGIC_E_FIRE_NAME	= "Event_Cam_Magic_2_01";
	public const int TYPE_IDLE				= 1;
	public const int TYPE_MOVE				= 2;
	public const int TYPE_REVIVAL			= 3;
	public const int TYPE_WIN				= 4;

	public Camera mainCamera = null;



	// Motion数
	private readonly int[][] MOTION_NUM = new int[][]
	{
		 new int[]{1}				 //IDLE
		,new int[]{1,2}				//MOVE
		,new int[]{1}				//REVIVAL
		,new int[]{1,2,3}				//WIN
	};

	private Animation			anim			= null;		// Animation Component
	public GameObject			receiver;
	private readonly float		BATTLE_CAMERA_RECT	= 0.7f;	// バトルカメラの描画率.(描画開始位置)
	private readonly int		BATTLE_FIELD_VIEW	= 30;	// バトルフィールド画角.
	
	
	private bool				isSkill			= false;
	private int					justice			= 0;
	private int					skl				= 0;
	private int					type			= 0;
	private int					num				= 1;			// エフェクト生成対象(n個目のMotion)
	private int					maxNum			= 1;			// 最大数(Motion数)
	private string				animName		= string.Empty;
	private string[]			magicAnimName	= null;
	private Vector3				samplePos		= Vector3.zero;
	private Quaternion			sampleRot		= Quaternion.identity;
	private bool				isPlayMagic		= false;
	private bool				isPause			= false;
	/// <summary>
	/// Seconds into the current clip; Update clamps it to maxTime so the exact equality tests there
	/// can fire.
	/// </summary>
	private float				countTime		= 0f;
	private float				maxTime			= 0f;



	// スキルモーション格納テーブル
	private Hashtable table = new Hashtable();
	/// <summary>
	/// Thirty-six counts, one per key built in Awake; all are 2, so every skill runs two parts.
	/// </summary>
	private int[] maxTable = new int[]
	{
		2, 2, 2, 2, 2, 2, 2, 2, 2, // 1,1,1～3
		2, 2, 2, 2, 2, 2, 2, 2, 2, // 1,2,1～3
		2, 2, 2, 2, 2, 2, 2, 2, 2, // 2,1,1～3
		2, 2, 2, 2, 2, 2, 2, 2, 2  // 2,2,1～3
	};

	// 初期化
	private void Awake()
	{
		anim = GetComponent<Animation>();

		for(int i=1; i<=2; ++i)
		{
			for(int j=1; j<=2; ++j)
			{
				for(int k=1; k<=9; ++k)
				{
					// The key is i, j and k as two digits, the form the three-argument
					// CreateSkillMotionName builds; for example i=1, j=2, k=3 gives "1203" and
					// index 0+9+2=11.
					table.Add(i.ToString()+j.ToString()+k.ToString("00"), maxTable[(i-1)*18 + (j-1)*9 + (k-1)]);
				}
			}
		}
	}

	// 毎フレーム更新.
	private void Update()
	{
		if (isPause) return;

		countTime += Time.deltaTime;
		if (countTime > maxTime) countTime = maxTime;
		if (false == string.IsNullOrEmpty(animName))
		{
			Sample();
		}

		// type is 0 during magic, so this branch only chains plain and skill sequences; the called
		// method resets countTime to 0, so it fires once per part.
		if (type != 0 && countTime == maxTime && num < maxNum)
		{
			++num;
			if (!isSkill)
				Play(type, num);
			else
				PlaySkillMotion(justice, type, skl, num);
		}
		
		// For magic, num is an array index; the test num+1 < maxNum stops on the last element,
		// index maxNum-1.
		if (isPlayMagic && countTime == maxTime && num + 1 < maxNum)
		{
			++num;
			this.PlayMagicOne( magicAnimName[num], num);
		}
	}

	/// <summary>
	/// 初期化.
	/// viewRectから自動でinit.
	/// </summary>
	/// <param name="viewRect">The rect.</param>
	public void Initialize( Rect viewRect, float screen_w)
	{
		// The camera stays disabled while its rect is reworked and is enabled again at the end of
		// each path.
		mainCamera.enabled = false;
		mainCamera.fieldOfView = BATTLE_FIELD_VIEW;

		// バトルカメラ.
		if( viewRect.height == 1f )
			mainCamera.rect = new Rect( viewRect.x, BATTLE_CAMERA_RECT, viewRect.width, 1f - BATTLE_CAMERA_RECT );

		// バトルPLAYERカメラ.
		else
		{
			// Reached for any viewRect height other than 1; without a ScreenSetting the rect is
			// left unchanged and only the mask and enable are applied.
			GameObject configure = AccessInstance<Configure>.accessGO();
			ScreenSetting setting = configure != null ? configure.GetComponent<ScreenSetting>() : null;

			if (setting == null)
			{
				mainCamera.cullingMask = ( 1 << 9 );
				mainCamera.enabled = true;
				return;
			}
			int offsetY = setting.offsetY;
			
			// 戦闘カメラ.
			mainCamera.fieldOfView = BATTLE_FIELD_VIEW * ( BattleQuest.battleField_y + offsetY ) / BattleQuest.battleField_y;
			BattleQuest.battleField_y = 288 + offsetY;
			// Share of screen height the battle field takes, anchored to the top edge; a zero
			// denominator falls back to 0.3.
			float rate = ( BattleQuest.battleField_y / ( setting.ScreenSize.y + offsetY ) );
			if (setting.ScreenSize.y + offsetY == 0)
				rate = 1f - BATTLE_CAMERA_RECT;
			mainCamera.rect = new Rect( viewRect.x, 1f - rate, viewRect.width, rate );
			
			float y = mainCamera.rect.y;
			float h = mainCamera.rect.height;
			float max = y + h;
			// Both rect edges are pulled toward the screen centre 0.5 by this ratio; with ratio
			// 0.8, y 0.6 becomes 0.58, top 1.0 becomes 0.9, height 0.32.
			float ratio = (float)(setting.ScreenSize.y + offsetY * 2f) / (float)(setting.ScreenSize.y + offsetY * 2f + setting.iPhone5OffsetY * 2f);
			y = (y - 0.5f) * ratio + 0.5f;
			max = (max - 0.5f) * ratio + 0.5f;
			h = max - y;
			mainCamera.rect = new Rect(mainCamera.rect.x, y, mainCamera.rect.width, h);
		}	
		// Renders only objects on layer 9.
		mainCamera.cullingMask = ( 1 << 9 );
		mainCamera.enabled = true;
	}

	/// <summary>
	/// 一時停止.
	/// </summary>
	public void Pause()
	{
		isPause = true;
	}
	
	/// <summary>
	/// 再開.
	/// </summary>
	public void Resum()
	{
		isPause = false;
	}
	
	/// <summary>
	/// 再生位置の設定.
	/// </summary>
	public void SetTime( int frame)
	{
		// Assumes 30 frames per second; the next Sample resets the time from countTime, so
		// countTime must be set too for the position to hold.
		anim[animName].time = frame / 30f;
	}

	/// <summary>
	/// とりあえずIdle再生.
	/// </summary>
	public void Play( int _type )
	{
		isPause = false;
		isSkill = false;
		isPlayMagic = false;
		this.type = _type;
		this.num = 1;
		animName = CAM_PATH + _type.ToString("00") + "_01";
		maxNum = MOTION_NUM[type-1].Length;
		SampleStart();
	}

	/// <summary>
	/// Plays the.
	/// </summary>
	public void Play( int _type, int _num)
	{
		isPause = false;
		isSkill = false;
		isPlayMagic = false;
		this.type = _type;
		this.num = _num;
		animName = CAM_PATH + type.ToString("00") + "_" + num.ToString("00");
		maxNum = MOTION_NUM[type-1].Length;
		SampleStart();
	}

	// 再生.
	public void PlaySkillMotion( int _justice, int _type, int _skl )
	{
		isPause = false;
		isSkill = true;
		isPlayMagic = false;
		// justice is set to 1 whatever _justice is passed, so only the 1xx keys and clips are
		// reached.
		justice = 1;
		this.type = _type;
		this.skl = _skl;
		this.num = 1;
		animName = CreateSkillMotionName(justice, _type, _skl, 1);
		// A key outside the table unboxes null and throws.
		maxNum = (int)table[CreateSkillMotionName(justice, _type, _skl)];
		SampleStart();
	}

	/// <summary>
	/// 再生.
	/// </summary>
	public void PlaySkillMotionByFrame( int _justice, int _type, int _skl, int frame )
	{
		isPause = false;
		isSkill = true;
		isPlayMagic = false;
		justice = 1;
		this.type = _type;
		this.skl = _skl;
		this.num = 1;
		animName = CreateSkillMotionName(justice, _type, _skl, 1);
		maxNum = (int)table[CreateSkillMotionName(justice, _type, _skl)];
		SampleStart();
		// Must follow SampleStart, which resets countTime to 0; the next Update samples from this
		// frame.
		countTime = frame / 30f;
		SetTime( frame );
	}

	/// <summary>
	/// Plays the skill motion.
	/// </summary>
	/// <param name="_justice">正義属性</param>
	/// <param name="_type">射程タイプ</param>
	/// <param name="_skl">スキル番号</param>
	/// <param name="_num">n番目のモーション</param>
	public void PlaySkillMotion( int _justice, int _type, int _skl, int _num)
	{
		isPause = false;
		isSkill = true;
		isPlayMagic = false;
		justice = 1;
		this.type = _type;
		this.skl = _skl;
		this.num = _num;
		animName = CreateSkillMotionName(justice, _type, _skl, _num);
		maxNum = (int)table[CreateSkillMotionName(justice, _type, _skl)];
		SampleStart();

		// Entering the second part notifies receiver through SendMessage.
		if (this.num == 2)
			receiver.SendMessage("VisibleModelsOfMagic");
	}

	public void PlayMagic( string[] table )
	{
		// Starts at index 1, as Play and PlaySkillMotion start at part 1, not at the num another
		// motion left.
		PlayMagic( table, 1 );
	}

	/// <summary>
	/// Plaies the magic.
	/// </summary>
	public void PlayMagic( string[] table, int num )
	{
		isPause = false;
		isSkill = false;
		isPlayMagic = true;
		justice = 0;
		type = 0;
		skl = 0;
		this.num = num;
		this.magicAnimName = table;
		// num indexes the array directly, so entries before the starting index are never played.
		animName = magicAnimName[num];
		maxNum = magicAnimName.Length;
		SampleStart();

		// Fires when the last array entry starts.
		if (this.num == maxNum - 1)
			receiver.SendMessage("VisibleModelsOfMagic");
	}
	
	/// <summary>
	/// 魔法の. カメラモーションを1つパスできる.
	/// </summary>
	/// <param name="name">モーション名.</param>
	/// <param name="num">n番目のモーション.Max回数に種別誤差がでる為、hashから参照出来ない、よって引数で取る.</param>
	public void PlayMagicOne( string name, int num )
	{
		// Keeps maxNum and magicAnimName from the last PlayMagic call, which must have run first.
		isPause = false;
		isSkill = false;
		isPlayMagic = true;
		justice = 0;
		type = 0;
		skl = 0;
		this.num = num;
		animName = name;
		SampleStart();

		if (this.num == maxNum - 1)
			receiver.SendMessage("VisibleModelsOfMagic");
	}

	string GetSkillMotionName()
	{
		// Builds the current skill name from fields, without the CAM_PATH prefix.
		return justice.ToString() + type.ToString() + skl.ToString("00") + "_" + num.ToString("00");
	}

	string CreateSkillMotionName( int _justice, int _type, int _skl )
	{
		return _justice.ToString() + _type.ToString() + _skl.ToString("00");
	}

	public string CreateSkillMotionName( int _justice, int _type, int _skl, int _num )
	{
		return CAM_PATH + _justice.ToString() + _type.ToString() + _skl.ToString("00") + "_" + _num.ToString("00");
	}

	/// <summary>
	/// 再生中か.
	/// </summary>
	public bool IsPlay()
	{
		// True while parts remain or the current clip has not reached its end.
		if (num < maxNum)
			return true;
		else if (countTime < maxTime)
			return true;
		else
			return false;
	}
	
	/// <summary>
	/// 再生中か(番号チェック).
	/// </summary>
	public bool IsPlay(int type, int check)
	{
		// type is not checked; true only when the current part equals check and its clip is still
		// running.
		if(num != check) return false;
		if (false == countTime < maxTime) return false;
		return IsPlay();
	}

	/// <summary>
	/// Maya側で指定した番号のオブジェクトの回転と座標をモデルに受け渡し.
	/// </summary>
	/// <param name="vec3">Vec3.</param>
	public void SetPosition( Vector3 vec3 )
	{
		transform.position = vec3;
	}

	public void SetRotate ( Quaternion q )
	{
		transform.rotation = q;
	}

	public void SetFieldOfView(float f)
	{
		mainCamera.fieldOfView = f;
	}
	public Vector3 Pos
	{
		get { return samplePos; }
	}
	
	public Quaternion Rot
	{
		get { return sampleRot; }
	}


	/// <summary>
	/// カメラ離したノードを更新.
	/// </summary>
	void Sample()
	{
		// Full weight at countTime, then a single Sample poses the transform before the pose is
		// read back.
		anim[ animName ].time 	 = countTime;
		anim[ animName ].weight	 = 1f;
		anim[ animName ].enabled = true;
		anim.Sample();
		samplePos = this.transform.position;
		sampleRot = this.transform.rotation;
		// Disabled again so the Animation component does not advance the clip on its own.
		anim[ animName ].enabled = false;
	}
	
	/// <summary>
	/// サンプリング開始.
	/// </summary>
	void SampleStart()
	{
		countTime = 0f;
		// maxTime is the clip length; sampling at once puts the camera at the first pose on this
		// same frame.
		maxTime = anim[ animName ].length;
		Sample();
	}
}
