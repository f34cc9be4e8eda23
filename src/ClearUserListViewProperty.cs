/*
 * Carries the row margin that ClearUserListView adds to its fixed cell height.
 */
using UnityEngine;

public class ClearUserListViewProperty : MonoBehaviour
{
    public int _cellMargin;

    private void Awake()
    { 
    }
}
