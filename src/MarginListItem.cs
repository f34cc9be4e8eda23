/// <summary>
/// Serves as a list item whose visible widget is a UISprite added to its own game object in
/// AwakeItem, alongside a unit box collider; widgetScale reads and writes that sprite's local
/// scale.
/// </summary>
public class MarginListItem : ListViewItem {
    // Default sprite
    private UISprite baseSprite = null;

    // Constructor - doesn't serve any real purpose
    public MarginListItem() {
    }
    
    public override UIWidget VisibleWidget {
        get { return baseSprite; }
    }

    public UnityEngine.Vector3 widgetScale {
        get {
            return baseSprite == null ? UnityEngine.Vector3.zero : baseSprite.cachedTransform.localScale;
        }

        set {
            if(baseSprite != null) {
                baseSprite.cachedTransform.localScale = value;
            }
        }
    }
    
    protected override void AwakeItem() {
        UnityEngine.BoxCollider boxCollider = createCollision(1, 1, UIWidget.Pivot.Center);
        boxCollider.center = new UnityEngine.Vector3(0.0f, 0f - 0.50f, 0.0f);
        baseSprite = base.gameObject.AddComponent<UISprite>();
        // Must run after AddComponent: while baseSprite is null, the setter silently does nothing
        // and the getter returns zero.
        widgetScale = new UnityEngine.Vector3(20.0f, 20.0f, 1.0f);
    }


    protected override void DestroyItem()
    {
    }
}
