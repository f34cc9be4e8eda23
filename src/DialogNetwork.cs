/*
 * Download dialog whose slider follows ServerApi.wwwProgress every frame. It looks for the
 * ServerApi in Awake and keeps searching in Update until one is found.
 */
using UnityEngine;

public class DialogNetwork : DialogDownload
{
	ServerApi _ServerApi;
	
	protected new void Awake() {
		base.Awake();
		
		_ServerApi=(ServerApi)FindObjectOfType(typeof(ServerApi));
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if(null == _ServerApi) {
			_ServerApi=(ServerApi)FindObjectOfType(typeof(ServerApi));
		}
		
		if(	_ServerApi != null && _slider != null) {
			_slider.sliderValue = _ServerApi.wwwProgress ;
			// Any nonzero progress shows the bar again after it was hidden with
			// setActiveProgress(false).
			if( _slider.sliderValue != 0f &&
			    _activeProgress == false) {
				setActiveProgress(true);
			}
		}
	}
	
	void OnDialog() {
	}
}
