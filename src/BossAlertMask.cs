/*
 * Wraps one full-screen fade plane made by GUIManager and animates its material alpha. CreateMask
 * must run first and leaves the plane fully opaque with no fade in progress. The setFade overloads
 * set the start alpha, target alpha and duration. Update must then be called each frame to advance
 * the fade, and isFadeEnd reports completion.
 */
using UnityEngine;

public class BossAlertMask
{
	/// <summary>
	/// Holds the plane, its renderer and a cached color whose alpha is rewritten on each step.
	/// </summary>
	private class Fader
	{
		public GameObject plane;
		public Renderer render;
		public Color color;
		public float srcAlpha;
		public float dstAlpha;
		public float progress;
		public float procTime;
		public float fadeTime;
	}
	private Fader fader = new Fader();

	public BossAlertMask()
	{
	}
	
	public void CreateMask( GameObject parent, Color color )
	{
		// The plane is 320 by 480, centred on the parent.
		GameObject obj = Singleton<GUIManager>.GetInstance().CreateFade( parent, color, Vector3.zero, new Vector3(320f,480f,0f) );
		
		fader.plane = obj;
		fader.render = obj.GetComponent<Renderer>();
		fader.color = fader.render.material.color;
		fader.srcAlpha = 1f;
		fader.dstAlpha = 0f;
		// A progress of 1 means idle, so Update does nothing until setFade starts a fade.
		fader.progress = 1f;
		fader.procTime = 0f;
		fader.fadeTime = 0f;
		VersionUtility.SetActive( fader.plane, true );
	}
	
	public void Update()
	{
		if( VersionUtility.IsActive( fader.plane ) && fader.progress < 1f )
		{
			fader.procTime += Time.deltaTime;
			fader.progress = Mathf.Min( fader.procTime / fader.fadeTime, 1f );
			fader.color.a = Mathf.Lerp( fader.srcAlpha, fader.dstAlpha, fader.progress );
			fader.render.material.color = fader.color;
			// The plane is hidden once the fade finishes, unless the target alpha is
			// non-zero.
			VersionUtility.SetActive( fader.plane, !isFadeEnd() || 0f < fader.dstAlpha );
		}
	}
	
	public void Destroy()
	{
		Object.Destroy( fader.plane );
	}
	
	/// <summary>
	/// Fades from the current cached alpha, so a new fade continues smoothly from wherever the last
	/// one stopped.
	/// </summary>
	public void setFade( float targetAlpha, float fadetime )
	{
		setFade( fader.color.a, targetAlpha, fadetime );
	}
	
	public void setFade( float startAlpha, float targetAlpha, float fadetime )
	{
		fader.srcAlpha = startAlpha;
		fader.dstAlpha = targetAlpha;
		
		// A duration of zero or less applies the target alpha at once. This keeps Update from
		// dividing procTime by a zero fadeTime.
		fader.progress = ( 0f < fadetime )? 0f : 1f;
		fader.procTime = 0f;
		fader.fadeTime = fadetime;
		if( fadetime <= 0f )
		{
			fader.progress = 1f;
			fader.color.a = targetAlpha;
			fader.render.material.color = fader.color;
		}
		VersionUtility.SetActive( fader.plane, true );
	}
	
	public void setFade( float startAlpha, float endAlpha, float fadetime, Vector3 pos, Vector2 scale )
	{
		fader.plane.transform.localPosition = pos;
		// The given scale is halved. For example, (640, 960) becomes (320, 480), with z set to 0
		// by the Vector2 conversion.
		fader.plane.transform.localScale    = scale / 2f;
		setFade( startAlpha, endAlpha, fadetime );
	}
	
	public bool isFadeEnd()
	{
		return ( 1f <= fader.progress );
	}
	
	public void SetRenderQueue( int queue )
	{
		fader.render.material.renderQueue = queue;
	}
}
