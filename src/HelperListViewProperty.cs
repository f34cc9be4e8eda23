/*
 * Holds a cell margin value set on the component.
 */
using UnityEngine;

public class HelperListViewProperty : MonoBehaviour {

    public int   _cellMargin;

    void Awake() {
	
	}
}
