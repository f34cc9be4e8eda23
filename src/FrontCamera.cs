using UnityEngine;

public class FrontCamera  : MonoBehaviour {
	Camera frontcamera=null;
	
	void Awake () {
		frontcamera=this.gameObject.GetComponent<Camera>();
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	void FixedUpdate () {
		// Renders the camera manually at the fixed-update rate in addition to the normal render.
		frontcamera.Render();
	}
} 
