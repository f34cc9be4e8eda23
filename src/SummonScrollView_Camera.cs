/*
 * Exposes the orthographic size and aspect of a child camera named "CameraUI", which initComponent
 * finds once, along with this object's local position. Both getters return 0 when the camera was
 * not found or after destroyComponent has cleared it.
 */
using UnityEngine;

public class SummonScrollView_Camera : ComponentBase
{
	/*================================================================================================*/
	private Camera cameraUI = null;
	
	
	/*================================================================================================*/
	public Vector3 Position
	{
		get { return transform.localPosition; }
		set { transform.localPosition = value; }
	}
	
	
	/*================================================================================================*/
	public float GetOrthoSize()
	{
		return (cameraUI != null) ? cameraUI.orthographicSize : 0.0f;
	}
	
	/*------------------------------------------------------------------------------------------------*/
	public float GetAspectRatio()
	{
		return (cameraUI != null) ? cameraUI.aspect : 0.0f;
	}
	
	
	/*================================================================================================*/
	protected override void initComponent()
	{
		// Renames the host object on init, so it goes by this name whatever it was instantiated
		// as.
		gameObject.name = "ScrollViewCamera";
		
		// The camera is looked up by name under this transform and cached.
		cameraUI = findObject<Camera>(transform, "CameraUI");
	}
	
	/*------------------------------------------------------------------------------------------------*/
	protected override void destroyComponent()
	{
		cameraUI = null;
	}
	
}
