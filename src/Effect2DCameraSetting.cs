/*
 * On Start, adjusts the Camera/Anchor child through the ScreenSetting on this object and sets the
 * child camera's viewport rect to ScreenSetting.ViewRect.
 */
using UnityEngine;

public class Effect2DCameraSetting : MonoBehaviour {

	private ScreenSetting sc;
    private GameObject anchor;
    private Camera mainCamera;

	// Use this for initialization
	void Start () {
		sc = gameObject.GetComponent<ScreenSetting>();
        anchor = transform.Find("Camera/Anchor").gameObject;
        sc.adjustAnchor( anchor );

		mainCamera = gameObject.transform.Find("Camera").GetComponent<Camera>();
		
        if (mainCamera != null)
        {
            mainCamera.rect = new Rect(sc.ViewRect);
        }
	}
} 
