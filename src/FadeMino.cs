/*
 * Plays a fade by enabling groups of child UITweeners: group 0 fades out and group 2 fades in.
 * FadeOutPlay activates the object and ends in Blindfold, leaving the screen covered. FadeInPlay
 * ends in None and deactivates the object. Each start hooks OnTweenFinished to one tween of the
 * group, which sets IsFinished and calls the caller's callback. If the group has no tween, the
 * callback runs at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class FadeMino : MonoBehaviour {

	public enum Phase
	{
		None,
		FadeOut,
		Blindfold,
		FadeIn,
	} ;
	
	public delegate void OnFinished( GameObject gobj );
	
	private Phase				_phase ;
	private OnFinished			_onFinished; 
	
	private bool			  	_isFinished = true;
	public  bool				IsFinished { get{ return _isFinished; } }
	
	private List<UITweener>   	_listTween = new List<UITweener>();
	
	
	void Awake()
	{
		_listTween.AddRange( VersionUtility.GetComponentsInChildren<UITweener>( gameObject ) );
		// Sorted by delay plus duration, longest first, so StartTween hooks the callback to the
		// longest tween of a group and it fires when the group ends; for example, 0.2+0.5 sorts
		// before 0+0.3.
		_listTween.Sort( ( UITweener a, UITweener b ) => { return (a.delay + a.duration) < (b.delay + b.duration) ? 1 : (a.delay + a.duration) > (b.delay + b.duration) ? -1 : 0; });
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/**
	 * タグ指定でチューン開始
	 */
	private bool StartTween( int groupNo, UITweener.OnFinished onFinished = null )
	{
		bool bSuccess = false;

		if( onFinished != null )
		{
			UITweener findTween = _listTween.Find( ( UITweener obj ) => { return obj.tweenGroup == groupNo; } );
		
			if( findTween != null )
			{
				findTween.onFinished = onFinished;
				bSuccess = true;
			}
		}
		else
		{
			bSuccess = true;
		}

		if( bSuccess )
		{
			bSuccess = false;
			_listTween.ForEach( ( UITweener obj ) =>
			{
				switch(obj.tweenGroup)
				{
				// Groups 0 to 2 are all disabled first, so only the requested group runs; tweens
				// in other groups are left as they are.
				case 0: case 1: case 2:
					obj.enabled = false;
					break;
				}
				if( obj.tweenGroup == groupNo )
				{
					obj.enabled = true;
					obj.Reset();
					bSuccess = true;
				}
			} );
		}
		return bSuccess ;
	}

	/**
	 * トゥイーン完了コールバック
	 */
	void OnTweenFinished( UITweener tween  )
	{
		_isFinished = true;
		
		if( _onFinished != null ) { _onFinished( gameObject ) ; }

		switch( _phase )
		{
		case Phase.FadeOut:
			_phase = Phase.Blindfold ;
			break ;

		case Phase.FadeIn:
			_phase = Phase.None ;
			VersionUtility.SetActive( gameObject, false );
			break ;
		}
	}
	
	/**
	 * フェードアウト開始
	 */
	public void FadeOutPlay( OnFinished onFinished = null )
	{
		VersionUtility.SetActive( gameObject, true );
		_onFinished = onFinished;

		// Fails only when group 0 has no tween; the phase then stays None and the callback runs at
		// once, so the caller is not left waiting.
		if( StartTween(0, OnTweenFinished) )
		{
			_phase = Phase.FadeOut ;
			_isFinished = false;
		}
		else
		{
			_phase = Phase.None ;
			_isFinished = true;
			
			if( _onFinished != null ) { _onFinished( gameObject ) ; }
		}
	}
	
	/**
	 * フェードイン開始
	 */
	public void FadeInPlay( OnFinished onFinished = null )
	{
		VersionUtility.SetActive( gameObject, true );
		_onFinished = onFinished;
		if( StartTween(2, OnTweenFinished) )
		{
			_phase = Phase.FadeIn ;
			_isFinished = false ;
		}
		else
		{
			_phase = Phase.None ;
			_isFinished = true;
			VersionUtility.SetActive( gameObject, false );
			
			if( _onFinished != null ) { _onFinished( gameObject ); }
		}
	}
}
