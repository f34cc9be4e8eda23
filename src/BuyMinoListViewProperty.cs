using UnityEngine;

/// <summary>
/// Holds the row margin, set in the prefab, that the list view adds to the cell height.
/// </summary>
public class BuyMinoListViewProperty : MonoBehaviour {

	public int _cellMargin = 0;

	// Use this for initialization
	void Awake () {
	
	}

}
