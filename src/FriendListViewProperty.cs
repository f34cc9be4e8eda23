/*
 * Holds the inspector-set cell margin that the list views read from the prefab.
 */
using UnityEngine;

public class FriendListViewProperty : MonoBehaviour {
	public  int 		_cellMargin;

	void Awake () {
	}
}
