using UnityEngine;

public class ClockNeedle : MonoBehaviour {

	public float _turnSpeed = 0;

	// Use this for initialization
	void Start () {
		// Each needle starts at a random angle so that several needles do not move in step.
		VersionUtility.Rotate(transform, Vector3.forward, Random.value*360);
	}
	
	// Update is called once per frame
	void Update () {

		VersionUtility.Rotate(transform, Vector3.forward, _turnSpeed * Time.deltaTime);
	}
}
