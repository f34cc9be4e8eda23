/*
 * Holds the inspector-set cell margin that is read when present rows are repositioned.
 */
using UnityEngine;

public class PresentListViewProperty : MonoBehaviour {
	public  int 		_cellMargin;

	void Awake () {
	}
}
