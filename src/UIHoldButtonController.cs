using UnityEngine;

public class UIHoldButtonController : MonoBehaviour {
	/// <summary>
	/// Holds an int even though the comment reads as a flag; other code decides its meaning.
	/// </summary>
	public int storedMino = 0;  // ホールドするブロックを一時的に保存しているか

	// Use this for initialization
	void Start () {	
	}
	
	// Update is called once per frame
	void Update () {	
	}
}
