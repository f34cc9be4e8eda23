/*
 * Holds the inspector-set cell margin that the mail list reads from its prefab.
 */
using UnityEngine;

public class MailListViewProperty : MonoBehaviour {
	public  int 		_cellMargin;

	void Awake () {
	}
}
