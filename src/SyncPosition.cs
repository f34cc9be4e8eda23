/*
 * Each frame, while the source object is itself active, mirrors its local x onto this object's
 * local x, keeping this object's own y and z.
 */
using UnityEngine;

public class SyncPosition : MonoBehaviour
{
    public GameObject originalSyncGameObject;
    public SyncTyep type;

    private void Update()
    {
        if (null != this.originalSyncGameObject && originalSyncGameObject.activeSelf)
        {
            Vector3 localPosition = this.originalSyncGameObject.transform.localPosition;
            Vector3 vector3 = base.transform.localPosition;
            switch (this.type)
            {
                // Example: a source at x 120 puts this object at x -120; any other type leaves the
                // position unchanged.
                case SyncTyep.X_symmetry:
                    vector3.x = -localPosition.x;
                    break;
                default:
                    break;
            }
            base.transform.localPosition = vector3;
        }
    }

    public enum SyncTyep
    {
        X_symmetry
    }
}
