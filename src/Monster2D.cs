/*
 * Shows a monster model as a child of this object. Setting MonsterId looks up the data and starts
 * a coroutine that builds a MonsterObjectBase, waits for it to load, then parents, scales, rotates
 * and shades it. Update acts only once a model is loaded. It swaps between two shaders by the
 * model's alpha, advances a fade started by FadeTo, and turns renderers off or on when alpha
 * crosses zero. Virtual hooks let subclasses act around loading, each frame and on destroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Monster2D : InitializedObjectBase
{
	//-----------------------------------------
	protected MonsterData.Info	monsterInfo = null;
	protected Vector3			scale = Vector3.one;				//!< スケール
	protected MonsterObjectBase	mob = null;
	protected float				zOffset = 0.0f;						//!< Ｚ軸調整
	protected Shader			normalShader = null;
	protected Shader			transShader = null;
	
	private bool				isLoading = false;

	private struct Fader {
		public float	time;
		public float	duration;
		public float	src;
		public float	dst;
	}

	/// <summary>
	/// Holds one timed alpha fade from src to dst. Update advances it while time is below duration.
	/// </summary>
	private Fader		fader = new Fader();
	
	
	//-----------------------------------------
	public Monster2D(){}
	
	public uint MonsterId
	{
		get { return monsterInfo == null ? 0 : monsterInfo.monsterId; }
		set {
			// Zero removes the current model. Any other id is looked up, and a model is loaded
			// only if data is found.
			if ( value == 0 ) {
				releaseResource();
			} else {
				monsterInfo = MonsterData.GetMonster( value );
				if ( monsterInfo != null ) {
					loadResource();
				}
			}
		}
	}
	
	public float ZOffset
	{
		get { return zOffset; }
		set { zOffset = value; }
	}
	
	public Vector3 Scale
	{
		get { return scale; }
		set {
			scale = value;
			if ( mob != null ) {
				// The final scale is this value times the monster's own scale.
				mob.LocalScale = scale * (monsterInfo != null ? monsterInfo.scale : 1.0f);
			}
		}
	}
	
	public Bounds LocalBounds
	{
		get { return mob.Bounds; }
	}

	public bool IsLoadComplete()
	{
		// Stays false from the start of loadProc until its hooks have finished.
		return isLoading == false;
	}

	public void FadeTo( float alpha, float duration=0.0f )
	{
		if ( mob == null )
			return;

		Color orgColor = mob.GetColor();
		fader.time = 0.0f;
		fader.duration = duration;
		fader.src = orgColor.a;
		fader.dst = alpha;
		// A zero duration applies the alpha at once and leaves the timer idle.
		if ( duration == 0.0f ) {
			orgColor.a = alpha;
			mob.SetColor( orgColor );
		}
	}

	protected virtual string NormalShaderName {
		get { return "Mobile/solmelix/Character/Outline_QuestMap"; }
	}
	
	protected virtual string TransparentShaderName {
		get { return "Mobile/solmelix/Character/Outline Transparent QuestMap"; }
	}
	
	protected virtual float OutlineSize {
		get { return 0.2f; }
	}

	protected virtual void loadPreProc(){}
	protected virtual void loadPostProc(){}
	protected virtual void updateTransform( float dt ){}
	protected virtual void updatePostProc( float dt ){}
	protected virtual void createModelPostProc() {}
	protected virtual void destroyProc(){}

	
	protected override void InitializeObject()
	{
		fader.time		= 0.0f;
		fader.duration	= 0.0f;
		fader.src		= 0.0f;
		fader.dst		= 0.0f;
		
		normalShader = Shader.Find( NormalShaderName );
		transShader = Shader.Find( TransparentShaderName );
	}
	
	protected void loadResource()
	{
		// Releasing first keeps at most one model under this object.
		releaseResource();
		StartCoroutine( loadProc() );
	}

	protected void releaseResource()
	{
		if ( mob != null ) {
			GameObject.Destroy(mob.gameObject);
			mob = null;
		}
	}
	
	private IEnumerator loadProc()
	{
		isLoading = true;
		
		loadPreProc();
			
		mob = new GameObject().AddComponent<MonsterObjectBase>();
		StartCoroutine( mob.Load( monsterInfo.modelId ) );
		// Polls once per frame. An errored load still ends here, but no model setup runs.
		while ( mob.IsLoaded == false ) {
			yield return null;
		}
		
		if ( ! mob.IsError ) {
			createModel();
			mob.CrossFadeIdle();
		}
		
		loadPostProc();
		isLoading = false;
	}

	private void createModel()
	{
		mob.transform.parent	= this.transform;
		mob.LocalPos			= Vector3.zero;
		mob.LocalScale			= scale * monsterInfo.scale;
		// Turns the model 180 degrees about Y.
		mob.LocalRot			= Quaternion.Euler(0.0f,180.0f,0.0f);
		mob.SetLayer( gameObject.layer );
		if ( normalShader != null )
		{
			mob.SetShader( normalShader );
			mob.SetMaterialFloat( "_Outline", OutlineSize );
		}
		createModelPostProc();
	}
	
	//-----------------------------------------
	void Update()
	{
		if (mob == null || isLoading || !mob.IsLoaded )
			return;

		float dt = Time.deltaTime;

		updateTransform( dt );
		
		Color orgColor = mob.GetColor();
		// The alpha before this frame's fade, compared afterward to detect a crossing of zero.
		float orgAlpha = orgColor.a;
		
		// transparent shader
		Shader	currentShader = orgColor.a < 1.0f ? transShader : normalShader;
		// Any alpha below one uses the transparent shader.
		if ( mob.GetShader() != currentShader ) {
			mob.SetShader( currentShader );
		}

		// fader update
		if ( fader.time < fader.duration ) {
			// Example: src 1, dst 0, duration 0.5, dt 0.1 gives time 0.1 and alpha 0.8.
			fader.time = Mathf.Clamp( fader.time + dt, 0f, fader.duration );
			orgColor.a = Mathf.Lerp( fader.src, fader.dst, fader.time / fader.duration  );
			mob.SetColor( orgColor );
		}

		// Toggles renderers only when alpha crosses zero this frame, not on every frame.
		if ( orgColor.a <= 0f ) {
			if ( orgAlpha > 0.0f ) {
				mob.SetRendererEnable( false );
			}
		} else if ( orgAlpha <= 0.0f ) {
			mob.SetRendererEnable( true );
		}
		

		updatePostProc( dt );
		
	}
	
	void OnDestroy()
	{
		// Destroys the model before the subclass's destroyProc runs.
		releaseResource();
		normalShader = null;
		transShader = null;
		destroyProc();
	}
}
