/*
 * Prefab component holding a serialized row margin that QuestListView.execSort reads before
 * discarding the instance.
 */
using UnityEngine;
using QuestLib = TxtLib.Lib;

public class QuestListViewProperty : MonoBehaviour
{
    #region SerializeField

    public int _cellMargin;

    #endregion // SerializeField

    #region MonoBehaviour methods

    void Awake()
    {
    }


    #endregion // MonoBehaviour methods
}
