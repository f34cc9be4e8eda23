/*
 * Each frame, while the source object is itself active, copies the alpha of the first UIWidget
 * under it onto the first UIWidget under this object.
 */
using UnityEngine;

public class SyncAlpha : MonoBehaviour
{
    public GameObject originalSyncGameObject;
    private UIWidget originalWidget;
    private UIWidget widget;

    private void Awake()
    {
        // Both widgets are found once here, so assigning a different source after Awake has no
        // effect.
        if (null != this.originalSyncGameObject) {
            this.originalWidget = this.originalSyncGameObject.GetComponentInChildren<UIWidget>();
        }
        this.widget = base.GetComponentInChildren<UIWidget>();
    }

    private void Update()
    {
        if (null != this.originalWidget && null != this.widget)
        {
            if (this.originalSyncGameObject.activeSelf)
            {
                this.widget.alpha = this.originalWidget.alpha;
            }
        }
    }
}
