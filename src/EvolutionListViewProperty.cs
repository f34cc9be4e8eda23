/*
 * Holds the cell height and margin that EvolutionListView reads from its prefab.
 */
using UnityEngine;

public class EvolutionListViewProperty : MonoBehaviour {

	public int _cellMargin;
	public int _cellHeight = 140;
}
