/*
 * Turns touches inside a rectangle in this object's local space into drag and flick callbacks.
 * Each frame, Update runs processTouch, which keeps a FingerInfo per touch id and marks a touch as
 * pressed only if it began inside InputRect. A drag starts once the movement in one frame exceeds
 * DragThreshold, and a flick is marked when the movement in the final frame exceeds
 * TouchFlickThreshold. With exactly one touch, the drag delegate receives that frame's delta. When
 * the touch count drops from one to zero, a flick is classified into one of four directions and
 * sent to the flick delegate.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuInput : MonoBehaviour {
	
	/// <summary>
	/// This is per-touch state. pressed is set only for touches that began inside the input area,
	/// and movement is tracked only while pressed is true.
	/// </summary>
	private class FingerInfo
	{
		public Vector2 touchStartPos;
		public Vector2 touchEndPos;
		public Vector2 lastTouchPos;
		public Vector2 delta;
		public bool isFlicked = false;
		public bool pressed = false;
		public bool dragStarted = false;
	}
	public delegate void DelegateDraged(Vector2 delta);
	public delegate void DelegateFlicked(Direction dir);

	public enum Direction
	{
		None_e = -1,
		Right_e = 0,
		Up_e, 
		Left_e, 
		Down_e,
	}
	
	const float		DragThreshold			= 4f;
	const float 	MouseFlickThreshold		= 50f;
	const float		TouchFlickThreshold		= 100f;
	/// <summary>
	/// Each direction accepts angles within 30 degrees of its base angle. This leaves 30-degree
	/// gaps around each diagonal, such as 30 to 60, where no flick is reported.
	/// </summary>
	const float		BorderDegree 			= 30; 		// 境界（切り捨て角度
	const float     UpBaseDegree			= 90;
	const float		LeftBaseDegree			= 180;
	const float		DownBaseDegree			= 270;

	private int lastTouchCount 				= 0;
	private DelegateFlicked flickDelegate	= null;
	private DelegateDraged dragDelegate		= null;

	// 入力領域
	// タッチ中の指の情報
	private Dictionary< int, FingerInfo > fingers 	= new Dictionary< int, FingerInfo >();
	private Vector2 lastTouchPos = Vector2.zero;
	/// <summary>
	/// Its x and y are subtracted from local positions in convertLocalCoordinate. checkInputArea
	/// then treats the area as width by height, centred on the resulting origin.
	/// </summary>
	private Rect	mInputArea = new Rect(0, 0, 1, 1);
	
	public DelegateFlicked OnFlicked {
		set{
			flickDelegate = value;
		}
		get{
			return flickDelegate;
		}
	}

	public DelegateDraged OnDraged {
		set{
			dragDelegate = value;
		}
		get {
			return dragDelegate;
		}
	}
	
	public Rect InputRect {
		set{
			mInputArea.Set(value.x, value.y, value.width, value.height);
		}
		get{
			return mInputArea;
		}
	}
	
	/// <summary>
	/// The entry is created on first use, so any id read here exists afterwards. Entries are
	/// removed only by removeFinger or when the whole dictionary is cleared.
	/// </summary>
	FingerInfo getFinger(int fid)
	{
		if( !fingers.ContainsKey(fid) ) {
			fingers.Add( fid, new FingerInfo() );
		}
		
		return fingers[fid];
	}
	
	void removeFinger(int id)
	{
		if( fingers.ContainsKey(id) )
			fingers.Remove( id );
	}
	
	void Update()
	{
		//--------------------------
		// タッチの取得
		//--------------------------
		processTouch();
	}

	void OnDisable()
	{
		fingers.Clear();
	}

	// マウス入力
	private void processMouse(){
		FingerInfo finger = getFinger(0);
		
		bool	keyBegan   = Input.GetMouseButtonDown(0);
		bool	keyEnded   = Input.GetMouseButtonUp(0);
		Vector2 touchPos   = convertLocalCoordinate(Input.mousePosition);
		
		if( keyBegan ) {
			if( checkInputArea(ref touchPos) ) {
				finger.pressed = true;
				finger.touchStartPos = touchPos;	
			}	
			finger.delta = Vector2.zero;
		}
		else if( finger.pressed )
		{
			finger.touchEndPos = touchPos;
			Vector2 delta = touchPos - lastTouchPos;
			finger.delta = delta;
			
			float magnitude = delta.magnitude;	
			
			float angle = Mathf.Atan2(delta.y, delta.x);
			float degree = angle * (360.0f / (2 * Mathf.PI));
			if( degree < 0 ) {
				degree += 360;
			}
			
			if( !finger.dragStarted && DragThreshold < magnitude ) {
				finger.dragStarted = true;
				finger.delta = Vector2.zero;
			}
			
			// ドラッグ中
			if( finger.dragStarted && dragDelegate != null ) {
				dragDelegate(finger.delta);
			}
			
			// 受付終了フリック
			if( keyEnded && (  MouseFlickThreshold < magnitude )  && flickDelegate != null) {
				Direction dir = Direction.None_e;
				if( (degree >= (360 - BorderDegree) && degree < 360) || ( degree >= 0 && degree <= BorderDegree ) ) {
					dir = Direction.Right_e;
				}
				else if( degree >= (UpBaseDegree - BorderDegree) && degree <= UpBaseDegree + BorderDegree ) {
					dir = Direction.Up_e;
				}
				else if( degree >= (LeftBaseDegree - BorderDegree) && degree <= LeftBaseDegree + BorderDegree ) {
					dir = Direction.Left_e;
				}
				else if( degree >= (DownBaseDegree - BorderDegree) && degree <= DownBaseDegree + BorderDegree ) {
					dir = Direction.Down_e;
				}
				
				if( dir != Direction.None_e && flickDelegate != null) {
					flickDelegate(dir);
				}
				
			}
			
		}
		
		lastTouchPos = touchPos;
		
		if( keyEnded ) {
			removeFinger( 0 );
		}
		
	}
	
	// タッチ入力
	private void processTouch()
	{
		int touchCount = Input.touchCount;
		for(int ii=0; ii<touchCount; ++ii)
		{
			Touch touch	= Input.GetTouch(ii);
			Vector2 touchPos = convertLocalCoordinate( touch.position );
			
			int fingerId 			= touch.fingerId;
			FingerInfo finger 		= getFinger( fingerId );
			
			bool	touchBegan   	= (touch.phase == TouchPhase.Began);
			bool	touchEnded   	= (touch.phase == TouchPhase.Ended);
			bool	touchCanceled   = (touch.phase == TouchPhase.Canceled);
			
			if( touchBegan ) {
				// A touch that begins outside the area is never pressed, so it produces neither a
				// drag nor a flick, although its entry is still created.
				if( checkInputArea(ref touchPos) ) {
					finger.pressed = true;
					finger.touchStartPos = touchPos;
				}
	            finger.isFlicked = false;
				finger.delta = Vector2.zero;
			}
			else if( finger.pressed )
			{
				finger.touchEndPos = touchPos;
				// The delta is the movement since the previous frame, not since the start, so the
				// flick threshold is measured on the last frame's movement only.
				Vector2 delta = touchPos - finger.lastTouchPos;
				finger.delta = delta;
				float magnitude = delta.magnitude;
				
				if( ! finger.dragStarted && DragThreshold < magnitude ) {
					finger.dragStarted = true;
					// The delta is zeroed on the frame the drag starts, so the first drag callback
					// carries no movement.
					finger.delta = Vector2.zero;
				}
				
				// フリック判定
	            if(  touchEnded && ( TouchFlickThreshold < magnitude ) ) {
					finger.isFlicked = true;
	            }
			}
			
			// Ended or cancelled touches are reset but kept in the dictionary, so isFlicked
			// survives until the end-of-touch check below reads it.
			if( touchEnded || touchCanceled ) {
				
				finger.pressed 		= false;
				
				finger.dragStarted = false;
				finger.delta = Vector2.zero;
			}
			finger.lastTouchPos = touchPos;
		}

		// A drag is reported only for single-finger input. With two or more touches, no drag
		// callback runs.
		if( touchCount == 1 ) {
			int fingerId 			= Input.GetTouch(0).fingerId;
			FingerInfo finger = getFinger(fingerId);
			if( finger.dragStarted && dragDelegate != null ) {
				dragDelegate(finger.delta);
			}
		}

		// タッチ終了の処理
		if( lastTouchCount == 1 && touchCount == 0 ) {
			// This uses the entry stored under finger id 0.
			FingerInfo finger = getFinger(0);
			if( finger.isFlicked ) {
				if( flickDelegate != null ) {
					Direction dir = Direction.None_e;
					// The direction uses the whole movement from the start position to the end
					// position. Atan2 gives radians in -π..π, which are converted to degrees and
					// shifted into 0..360. For example, delta (0,-50) gives -90, then 270, which
					// is Down. Delta (10,10) gives 45, which falls in no band, so no callback
					// runs.
					Vector2 delta = finger.touchEndPos - finger.touchStartPos;
					
					float angle = Mathf.Atan2(delta.y, delta.x);
					float degree = angle * (360.0f / (2 * Mathf.PI));
					if( degree < 0 ) {
						degree += 360;
					}
					
					if( (degree >= (360 - BorderDegree) && degree < 360) || ( degree >= 0 && degree <= BorderDegree ) ) {
						dir = Direction.Right_e;
					}
					else if( degree >= (UpBaseDegree - BorderDegree) && degree <= UpBaseDegree + BorderDegree ) {
						dir = Direction.Up_e;
					}
					else if( degree >= (LeftBaseDegree - BorderDegree) && degree <= LeftBaseDegree + BorderDegree ) {
						dir = Direction.Left_e;
					}
					else if( degree >= (DownBaseDegree - BorderDegree) && degree <= DownBaseDegree + BorderDegree ) {
						dir = Direction.Down_e;
					}
					
					if( dir != Direction.None_e && flickDelegate != null) {
						flickDelegate(dir);
					}
				}
					
				finger.isFlicked = false;
			}
		}
		
		lastTouchCount = touchCount;
	}
	
	private Vector2 convertLocalCoordinate(Vector2 spos)
	{	
		// The screen position is mapped through the current UI camera into world space and then
		// into this transform's local space, so InputRect is measured in local units.
		var camera = UICamera.currentCamera;
	    var mousePos = camera.ScreenToWorldPoint((Vector3)spos) ;
		var localPos = transform.worldToLocalMatrix.MultiplyPoint3x4(mousePos);
		
		localPos.x -= this.mInputArea.x;
		localPos.y -= this.mInputArea.y;
		
		return (Vector2)localPos;
	}
	
	/// <summary>
	/// Edges are excluded. With a 200 by 100 area, x must lie strictly between -100 and 100 and y
	/// strictly between -50 and 50. pos is passed by ref but is not changed.
	/// </summary>
	private bool checkInputArea(ref Vector2 pos)
	{
		float width		= mInputArea.width * 0.5f;
		float height	= mInputArea.height * 0.5f;

		return -width < pos.x && pos.x < width && -height < pos.y && pos.y < height;
	}
	
	// 取りこぼしのチェック
	public void ClearInput()
	{
		fingers.Clear();
		// Resetting the count stops a stale one-touch count from triggering the end-of-touch flick
		// check on the next frame that has no touches.
		lastTouchCount = 0;
	}

}
