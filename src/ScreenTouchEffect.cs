/*
 * Shows a particle effect that follows a touch or left mouse press, and tracks press, release, tap
 * and drag state for other code to query. The effect object is built by ChangeEffect, which finds
 * the instance on the Configure object; until then UserInput does nothing. Each Update calls
 * UserInput, which reads TouchInput or ClickInput, shifts the previous and current hit flags,
 * records the first press position, moves the effect and applies a show or hide queued on the
 * prior call. IsFirstInput, IsEndInput and IsTapInput read the flags as the last UserInput call
 * left them, so their result holds until the next call.
 */
using UnityEngine;

public class ScreenTouchEffect : MonoBehaviour {
	
	public enum EffectMode
	{
		Star = 0,
		Obnerix
	};
	
	private const string MONSDISP_EFFECT_PATH = "test_Effects/Cmn/Prefabs/Particle/";
	/// <summary>
	/// Distance in screen pixels between the first press position and the current one at which a
	/// mouse press counts as moved; touch input sets isMoved on any Moved phase without this test.
	/// </summary>
	public const float MOVED_DISTANCE = 10.0f;		// タップ位置が移動したのと判定する距離
	private const float EFX_POS_Z = -1;	
	/// <summary>
	/// preHit and nowHit hold the hit result of the previous and the latest UserInput call;
	/// together they define the first-input, end-input and tap edges.
	/// </summary>
	private bool preHit = false;
	private bool nowHit = false;
	private bool isPressed = false;	// 押したかどうか
	private bool isMoved = false;		// タップ位置が移動しているかどうか
	/// <summary>
	/// Screen and world position captured on the call where a press begins; ClickInput measures
	/// drag distance from fTouchScreenPos.
	/// </summary>
	private Vector3 fTouchScreenPos = new Vector3(0, 0, 0);
	private Vector3 fTouchWorldPos = new Vector3(0, 0, 0);
	
	private Vector3 touchScreenPos = new Vector3(0, 0, 0);
	private Vector3 touchWorldPos = new Vector3(0, 0, 0);
	public bool isEnable = true;	// エフェクトを表示するかどうか	
	public bool isTouch = true;		// タップ入力を使うか(isTouchがfalseの場合、タップエフェクトではなくクリック・エフェクトになる)
	/// <summary>
	/// Static, so the last mode chosen is shared by every instance.
	/// </summary>
	private static EffectMode modeEffect = EffectMode.Star;
	private GameObject screenEffect = null;
	private Camera currentUICamera = null;
	private enum NextShowFlag{
		NONE_e,
		SHOW_e,
		HIDE_e
	}
	
	/// <summary>
	/// A show or hide decided on one UserInput call and applied on the next, after the effect has
	/// already been moved to the touch point.
	/// </summary>
	private NextShowFlag nextShowFlag = NextShowFlag.NONE_e;

	// Use this for initialization
	void Start () {
		Initialize();
	}
	
	// Update is called once per frame
	void Update () {
		if(!isEnable)
		{
			return;
		}
		UserInput(currentUICamera, 0);
	}
	
	/// <summary>
	/// 初期化
	/// </summary>
	public void Initialize()
	{
		// 入力をうける座標変換カメラ
		GameObject cameraObj = GameObject.Find("UI_Root/Camera");
		if (cameraObj != null)
		{
			currentUICamera = cameraObj.GetComponent<Camera>();
		}
	}
	
	// 親をエフェクトの枠
	private void sceneAddObject( GameObject parent, GameObject obj )
    {
        // A null parent falls back to this object's root transform.
        Transform parentTransform = ( parent != null ) ? parent.transform : this.transform.root;
        obj.transform.parent = parentTransform;		
		// Replaces only the top object's layer with this component's root layer; when called from
		// ChangeEffectFunc the children keep the layer set just before.
		obj.layer = transform.root.gameObject.layer;
    }
	/// <summary>
	/// ユーザのタッチ・クリック入力
	/// </summary>
	/// <param name="camera">UI用RayCast対象</param>
	public void UserInput(Camera camera, int mask=-1)
	{
		// Without a camera (Initialize found none) or an effect (none built yet, or creation
		// failed), no input is read and the hit flags stay as they were.
		if( (null == camera) || (null == screenEffect) )
		{
			return ;
		}
		
		bool isHit;
		if(!isTouch)
		{
			isHit = ClickInput(camera, mask);
		}
		else
		{
			isHit = TouchInput(camera, mask);
		}
		
		// The shift happens after reading input, so TouchInput and ClickInput still see the older
		// preHit.
		preHit = nowHit;
		nowHit = isHit;
		
		// On the press edge the start position is frozen and the drag flag cleared, so a new
		// gesture never inherits the last one's movement.
		if( IsFirstInput() )
		{
			fTouchScreenPos = touchScreenPos;
			fTouchWorldPos = touchWorldPos;
			this.isMoved = false;
		}

		if(isHit)
		{
			// Only x and y follow the touch; z is pinned to EFX_POS_Z.
			screenEffect.transform.position = new Vector3(touchWorldPos.x, touchWorldPos.y, EFX_POS_Z);
		}
		
		// Applies the flag set by the previous call. Example: a press detected on call N queues
		// SHOW_e; on call N+1 the effect, already moved on N, is activated and starts emitting.
		if(nextShowFlag != NextShowFlag.NONE_e)
		{
			//エフェクトが出現・消滅するかのチェック
			// next show
			if(nextShowFlag == NextShowFlag.SHOW_e)
			{
				VersionUtility.SetActive(screenEffect, true);
				SetEnableEffect(screenEffect, true);
			}
			
			// next hide
			else
			{
				// Hiding only stops emission; the object stays active, so particles already
				// emitted can finish.
				SetEnableEffect(screenEffect, false);
			}
			
			nextShowFlag = NextShowFlag.NONE_e;
		}
		
		// With no change in hit state nothing is queued, so a press held over many frames queues
		// SHOW_e once.
		if(preHit == isHit)
		{
			return;
		}
		nextShowFlag = isHit ? NextShowFlag.SHOW_e : NextShowFlag.HIDE_e;

	}
	
	/// <summary>
	/// タッチ入力を取得する
	/// </summary>
	private bool TouchInput(Camera camera, int mask)
	{		
		// タッチはモバイル実機で発生
		if( Input.touchCount > 0 )
		{
			// Only the first touch is read; further fingers are ignored.
			Touch touch = Input.GetTouch( 0 );
        	if (touch.phase == TouchPhase.Began)
			{
				touchScreenPos = touch.position;
				touchWorldPos = camera.ScreenToWorldPoint(touch.position);
				isPressed = true;
		    }
			if (touch.phase == TouchPhase.Ended)
			{
                isPressed = false;
            }
			// タッチ位置が移動
			if (touch.phase == TouchPhase.Moved)
			{
                touchScreenPos = touch.position;
				touchWorldPos = camera.ScreenToWorldPoint(touch.position);
				isMoved = true;
				isPressed = true;	// 移動中は押されている
            }
		}
		
		// With no touch present the last isPressed value is returned, so the press lasts until an
		// Ended phase is seen.
		return isPressed;
	}
	
	/// <summary>
	/// クリック入力を取得する
	/// </summary>
	private bool ClickInput(Camera camera, LayerMask mask)
	{	
		// マウス・クリック(PC上では)
		// MouseButton(0) は左クリックに抱負
		if (Input.GetMouseButton(0) == true)
		{
			touchScreenPos = Input.mousePosition;
			touchWorldPos = camera.ScreenToWorldPoint(Input.mousePosition);
			// マウスが移動しているかを判定
			if(!isMoved && preHit)	// プレスした初めの1フレーム以外でチェック
			{
				// preHit still holds its value from before UserInput shifts it, so this test
				// starts only after the first press calls, once fTouchScreenPos has been recorded.
				// Example: start at (100,100) and current at (106,108) give distance 10 and mark
				// the press as moved.
				if(Vector3.Distance(fTouchScreenPos, touchScreenPos) >= MOVED_DISTANCE)
				{
					isMoved = true;
				}
			}
			
			return true;
		}
		return false;
	}
	
	/** 入力 */
	public bool IsFirstInput()
	{
		return preHit == false && nowHit == true ;
	}
	
	/** 入力 */
	public bool IsEndInput()
	{
		return preHit == true && nowHit == false ;
	}
	
	
	/// <summary>
	/// 何もタッチせずに離したかどうか
	/// </summary>
	/// <returns>true:そうだ</returns>
	public bool IsTapInput()
	{
		// True only on the release call of a press that never counted as moved.
		return ( preHit == true && nowHit == false && isMoved == false );
	}
	
	/// <summary>
	/// スクリーン上でのタッチ座標
	/// </summary>
	/// <returns>スクリーン座標</returns>
	public Vector3 GetTouchScreenPos()
	{
		return touchScreenPos;
	}
	
	/// <summary>
	/// ワールド座標上でのタッチ座標
	/// </summary>
	/// <returns>ワールド座標</returns>
	public Vector3 GetTouchWorldPos()
	{
		return touchWorldPos;
	}
	
	/// <summary>
	/// 最初にタッチした座標(スクリーン上)
	/// </summary>
	/// <returns>スクリーン座標</returns>
	public Vector3 GetScreenFirstTouchPos()
	{
		return fTouchScreenPos;
	}
	
	/// <summary>
	/// 最初にタッチした座標(ワールド上)
	/// </summary>
	/// <returns>ワールド座標</returns>
	public Vector3 GetScreenFirstTouchWorldPos()
	{
		return fTouchWorldPos;
	}
	
	/// <summary>
	/// 特殊な領域にあるかどうか
	/// </summary>
	/// <param name="camera">Raypointカメラ</param>
	/// <param name="touchPos">スクリーン上座標</param>
	/// <param name="mask">レイマスク</param>
	/// <returns></returns>
	public GameObject IsTouchIgnoreArea(Camera camera, Vector3 touchPos, int mask)
	{
		// Casts up to 300 world units from the camera through the screen point and returns the
		// first hit collider's object under mask, or null.
		Ray ray = camera.ScreenPointToRay(touchPos);
		RaycastHit hitInfo;
		if (Physics.Raycast(ray, out hitInfo, 300.0f, mask))
		{
			return hitInfo.collider.gameObject;
		}
		return null;
	}
	
	/// <summary>
	/// エフェクトの表示を有効にするかどうか
	/// </summary>
	/// <param name="enable">1=有効</param>
	public void SetEnable(bool enable)
	{
		isEnable = enable;
		// Disabling clears all press state so the next enable starts from no press; enabling alone
		// does not activate the effect, which waits for the next SHOW_e.
		if(!enable)
		{
			preHit = false;
			nowHit = false;
			isPressed = false;
			isMoved = false;
			if( (screenEffect != null) )
			{
				VersionUtility.SetActive(screenEffect, false);
			}
		}
	}
	
	/// <summary>
	/// エフェクトをタップする。実体処理
	/// </summary>
	private void ChangeEffectFunc(EffectMode mode)
	{
		ResourceManager rm = Singleton<ResourceManager>.GetInstance();
		GameObject root = Singleton<GUIManager>.GetInstance().NGUITop;
		// Both managers are needed; if either is missing the current effect is kept unchanged.
		if( (rm != null) && (root != null) )
		{
			// The old effect is deactivated and destroyed before the new one is created, so each
			// instance holds one effect at most.
			if(screenEffect != null)
			{
				VersionUtility.SetActive(screenEffect, false);
				Destroy(screenEffect);
				screenEffect = null;
			}
			modeEffect = mode;
			// A mode without a case leaves screenEffect null, which stops UserInput.
			switch(modeEffect)
			{
				case EffectMode.Star:
				{
					screenEffect = rm.CreateObject(MONSDISP_EFFECT_PATH, "eff_tf01_001_01");
					break;
				}
				case EffectMode.Obnerix:
				{
					screenEffect = rm.CreateObject(MONSDISP_EFFECT_PATH, "eff_tf03_001_01");
					break;
				}
			}
			
			if( screenEffect != null )
			{
				// Layer 12 is applied to the whole tree before parenting; sceneAddObject then
				// overwrites the top object's layer.
				SetLayerInChildren(screenEffect, 12);
				sceneAddObject(root, screenEffect);
				screenEffect.transform.localPosition = new Vector3(0, 0, EFX_POS_Z);
				// Starts inactive; UserInput activates it on the next SHOW_e.
				VersionUtility.SetActive(screenEffect, false);
			}
		}
	}
	
	/// <summary>
	/// パーティクルエフェクトの再生ON/OFF
	/// </summary>
	/// <param name="obj">ゲームオブジェクト</param>
	/// <param name="enable">有効にするかどうか</param>
	private void SetEnableEffect(GameObject effect, bool enable)
	{		
        if( effect != null )
		{
            
            // Emission is switched on every particle system under the effect, skipping null
            // entries.
            ParticleSystem[] particles = VersionUtility.GetComponentsInChildren<ParticleSystem>(effect.transform);
			if (particles != null)
			{
				foreach (ParticleSystem ps_child in particles)
				{
					if (ps_child != null)
					{
		                ps_child.enableEmission = enable;
			        }
				}
			}
		}
    }
	/// <summary>
	/// 自分とその子の全ゲームオブジェクトのレイヤーを指定したレイヤーに設定する
	/// </summary>
	/// <param name="gameObject">もととなるゲームオブジェクト</param>
	/// <param name="layerIndex">指定レイヤーのIndex</param>
	private void SetLayerInChildren(GameObject gameObject, int layerIndex)
	{
		if(gameObject != null)
		{
			Transform[] listComp = VersionUtility.GetComponentsInChildren<Transform>(gameObject);
			
			foreach(Transform comp in listComp)
			{
				if(comp && comp.gameObject)
				{
					comp.gameObject.layer = layerIndex;
				}				
			}
			// The root object is set again after the loop.
			gameObject.layer = layerIndex;
		}
	}
	/// <summary>
	/// エフェクトをタップする
	/// </summary>
	/// <param name="mode">エフェクトの種類</param>
	public static void ChangeEffect(EffectMode mode)
	{
		// If Configure or its ScreenTouchEffect component is absent, the call does nothing.
		Configure configure = AccessInstance<Configure>.access();
		ScreenTouchEffect stEffect = null;
		if( configure != null )
		{
			stEffect = configure.GetComponent<ScreenTouchEffect>();
			if( stEffect != null )
			{
				stEffect.ChangeEffectFunc(mode);
			}
		}
	}
}
