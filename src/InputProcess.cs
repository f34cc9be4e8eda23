/*
 * Tracks touches that begin on the inputArea collider and keeps per-finger state for subclasses.
 * Each Update runs processInput, which drops entries released in the previous frame, calls the
 * inputPreProcess hook, turns current touches into press or release updates through procPress and
 * procRelease, refreshes TouchCount and calls the inputPostProcess hook. Positions are kept in
 * this transform's local space, and nothing runs until initComponent has found a camera for this
 * object's layer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// オリジナルUI入力制御
/// </summary>
public class InputProcess : ComponentBase
{
	/// <summary>
	/// pos and delta are in this transform's local space, screenPos in screen pixels; ray is set
	/// only once the finger is available.
	/// </summary>
	protected class FingerInfo
	{
		public int					fingerId	= 0;
		public Vector2				screenPos	= Vector2.zero;
		public Vector2				pos			= Vector2.zero;
		public Vector2				delta		= Vector2.zero;
		public Ray					ray			= new Ray();
		public bool					isPress		= false;
		public bool					isAvailable	= false;
		public bool					dragStarted	= false;
	}
	
	const float mouseDragThreshold = 4f;
	const float touchDragThreshold = 4f;
	
	/// <summary>Tap有効範囲</summary>
	public Collider				inputArea;
	/// <summary>cache</summary>
	protected Transform			cachedTrs;
	private Camera				cachedCam	= null;
	
	#region accessor
	/// <summary>
	/// One entry per finger id; an entry whose isPress is false is removed at the start of the next
	/// processInput.
	/// </summary>
	private List<FingerInfo>	fingerList	= new List<FingerInfo>(10);
	private int					touchCount	= 0;
	public int					TouchCount	{ get { return touchCount; } }
	public virtual bool			IsTouchAny
	{
		get
		{
			foreach(FingerInfo f in fingerList)
			{
				if(f.isPress)
				{
					return true;
				}
			}
			return false;
		}
	}
	#endregion
	
	#region private - util
	protected FingerInfo getFingerAtId( int fId )
	{
		FingerInfo find =
			fingerList.Find( ( FingerInfo f ) => fId == f.fingerId );
		
		return find;
	}
	protected FingerInfo getFingerAtIndex( int index )
	{
		if ( index < 0 || fingerList.Count <= index ) {
			return null;
		}
		return fingerList[ index ];
	}
	/// <summary>
	/// Returns the first finger whose touch began on inputArea, or null.
	/// </summary>
	protected FingerInfo getFingerAtFirst()
	{
		FingerInfo find = fingerList.Find( ( FingerInfo f ) => f.isAvailable );
		
		return find; 
	}
	#endregion
	
	#region public function
	//! Awake/Initialize.
	protected override void initComponent()
	{
		cachedTrs	= transform;
		// LayerからCameraを補完
		UICamera ui	= UICamera.FindCameraForLayer( gameObject.layer );
		// With no UICamera for the layer the camera stays null, and processInput and
		// checkIntersectCollider then return at once.
		cachedCam	= ( null != ui ) ? ui.cachedCamera : null;
		postInitComponent();
	}
	
	//! ここまでの入力を判定して結果を取得
	private void Update()
	{
		processInput();
	}

	//! 派生用初期化
	protected virtual void postInitComponent()
	{}
	//! 派生用入力前処理
	protected virtual void inputPreProcess()
	{}
	//! 派生用入力後処理
	protected virtual void inputPostProcess()
	{}

	//! 入力收集
	protected void processInput()
	{
		if( null == inputArea ||
			null == cachedTrs ||
			null == cachedCam ) {
			return;
		}
		
		// 離してるFingerInfoは削除
		{
			FingerInfo finger;
			// Walks backwards so RemoveAt does not shift entries not yet visited.
			for(int i=fingerList.Count-1 ; i >= 0 ; --i)
			{
				finger = fingerList[i];
				
				if( false == finger.isPress )
				{
					fingerList.RemoveAt( i );
				}
			}
		}
		
		inputPreProcess();
		
		processTouch();
		// Counts every entry, including those whose first raycast missed inputArea and so are not
		// pressed.
		touchCount = fingerList.Count;
		
		inputPostProcess();
	}
	
	//-----------------------------------------------------
	// input util
	//-----------------------------------------------------
	//! 対象が点に接触しているか
	protected Collider checkIntersectCollider( FingerInfo finger, Collider[] checkList )
	{
		if( null == inputArea ||
			null == cachedTrs ||
			null == cachedCam ) {
			return null;
		}
		
		if( null == finger || null == checkList )
		{
			return null;
		}
		
		RaycastHit info;
		// Returns the first collider in array order hit by the finger's last stored ray, so the
		// order of checkList decides which one wins.
		foreach(Collider col in checkList)
		{
			if(	col.Raycast(
				finger.ray,
				out info,
				float.PositiveInfinity ) )
			{
				return col;
			}
		}
		
		return null;
	}
	#endregion
	
	#region private function
	/// <summary>マウス入力の生成とRay/タッチ判定</summary>
	private void processMouse( )
	{
		bool					isPress		= Input.GetMouseButtonDown( 0 );
		bool					isRelease	= Input.GetMouseButtonUp( 0 );

		if(		isPress
			||	null != getFingerAtId( 0 )
		)
		{
			procPress( 0, Input.mousePosition, mouseDragThreshold );
		}

		if( isRelease )
		{
			procRelease( 0 );
		}
	}
	
	/// <summary>タッチ入力の生成とRay/タッチ判定</summary>
	private void processTouch()
	{
		int CntTouch = Input.touchCount;
		if ( 0 >= CntTouch ) {
			return;
		}
		
		for ( int iFinger = 0 ; iFinger < CntTouch ; ++iFinger ) {
			Touch rSource = Input.GetTouch( iFinger );
			
			bool isPress =
				TouchPhase.Began == rSource.phase
				|| TouchPhase.Moved == rSource.phase
				|| TouchPhase.Stationary == rSource.phase;
			
			bool isRelease =
				TouchPhase.Canceled == rSource.phase;
			
			bool isEnd =
				TouchPhase.Ended == rSource.phase;
			
			if( isPress )
			{
				procPress( rSource.fingerId, (Vector3)rSource.position, touchDragThreshold );
			}

			if( isRelease || isEnd )
			{
				procRelease( rSource.fingerId );
			}
		}
	}
	
	//
	private bool procPress( int fingerId, Vector3 pos, float dragThreshold )
	{
		Ray ray =
			cachedCam.ScreenPointToRay(
				pos
			);

		FingerInfo newFinger	= getFingerAtId( fingerId );
		RaycastHit info;
		// Takes the ray origin on the camera's near plane into this transform's local space; the
		// cast to Vector2 drops z.
		Vector2 viewPos			= (Vector2)cachedTrs.InverseTransformPoint(
									ray.GetPoint(0f)
								);
		
		if ( null == newFinger ) 
		{	// down情報生成
			newFinger			= new FingerInfo();
			newFinger.fingerId	= fingerId;
			newFinger.screenPos	= (Vector2)pos;
			newFinger.pos		= viewPos;
			fingerList.Add( newFinger );
			
			// A new entry is kept even on a miss, with isPress false, so it is dropped next frame
			// and a still-held touch is tested again as new.
			if( false == Physics.Raycast(
							ray,
							out	info,
							1000.0f ) )
			{
				return false;
			}
			
			if ( info.collider != inputArea ) {
				return false;
			}
			
			newFinger.ray		= ray;
			newFinger.isPress	= true;
			newFinger.isAvailable	= true;
		}
		else
		{	// 継続情報
			// Fingers that began outside inputArea are never updated.
			if ( newFinger.isAvailable ) {
				newFinger.delta		= viewPos - newFinger.pos;
				newFinger.screenPos	= (Vector2)pos;
				newFinger.pos		= viewPos;
				newFinger.ray		= ray;
				
				// 指定ドラッグ距離を超えるか
				float sqLen = newFinger.delta.magnitude;
				// Compares the movement of this one frame, not the total since the press: a local
				// delta of (3, 4) has length 5, above the threshold of 4, so dragging starts and
				// that frame's delta is reported as zero.
				if ( false == newFinger.dragStarted
					 && dragThreshold < sqLen )
				{
					newFinger.dragStarted = true;
					// 最初だけ差分は無視する仕様で
					newFinger.delta = Vector2.zero;
				}
			}
		}
		
		return true;
	}
	
	//
	private void procRelease( int fingerId )
	{
		FingerInfo release				= getFingerAtId( fingerId );

		if ( null != release ) {
			release.isPress		= false;
		}
	}
	#endregion

	#region MonoBehaviour Methods
	/// <summary>
	/// Forgets all fingers so no press survives re-enabling.
	/// </summary>
	void OnDisable()
	{
		touchCount = 0;
		fingerList.Clear();
	}
	#endregion
}
