/*
 * Holds the cell margin that MissionListView reads from an instantiated prefab.
 */
using UnityEngine;

public class MissionListViewProperty : MonoBehaviour {
	
	public int _cellMargin;
	
	void Awake () {
	}
	
}
