/*
 * Fades this object's UITexture from opaque to clear over emissionTime seconds, then deactivates
 * the object. Reset restarts the fade and reactivates the object.
 */
using UnityEngine;

public class MinoEmission : MonoBehaviour
{
	// Use this for initialization
	void Awake()
	{
		uiTex = this.gameObject.GetComponent <UITexture> ();
		
		if (uiTex != null)		{	uiTex.color	= new Color( 1f,  1f,  1f,  1f);	}
	}		

	public void Reset()
	{
		timeCount			= 0;

		alphaValue			= 1;

		VersionUtility.SetActive(this.gameObject, true);
	}

	// Update is called once per frame
	void Update()
	{
		// Once the object is deactivated at the end of the fade, nothing runs until Reset
		// reactivates it.
		if (VersionUtility.IsActive(this.gameObject) == false)	return;
		
		if (uiTex != null)
		{
			timeCount += Time.deltaTime;
			// With emissionTime 0.5, alpha falls by 2 per second, so a 0.1 s frame lowers it by
			// 0.2.
			alphaValue -= Time.deltaTime / emissionTime; //emissionTime秒で100%
			uiTex.color	= new Color( 1f,  1f,  1f,  alphaValue);
		
		
			if(timeCount >=emissionTime)
				{ VersionUtility.SetActive(this.gameObject, false); }
		}
		
		
	}
	
	private UITexture uiTex;
	private float timeCount;
	private float alphaValue= 1;
	private float emissionTime = 0.5f; //0.5秒で表示終了
}
