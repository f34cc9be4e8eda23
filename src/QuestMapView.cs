/*
 * Scrolls and zooms a textured map. Drag deltas become a scroll that keeps coasting, pinch
 * distances become a clamped zoom, and an optional target monster can be followed. UpdatePosition
 * applies the scroll, follows the target and clamps the view to the map edges, and Update then
 * writes the scale and position to the transform. The input handlers do nothing while the
 * component is disabled or while the extra enable callback returns false.
 */
using UnityEngine;

public class QuestMapView : InitializedObjectBase {

  public delegate bool EnableExCallback(QuestMapView questMapView);

  public Rect ViewRect {
    set {
      // x and y set the view center, which Update adds to the transform position. width and height
      // set the view size that bounds scrolling.
      this.mapCenter = new Vector2(value.x, value.y);
      this.mapSize = new Vector2(value.width, value.height);
    }
  }

  public float Scale {
    get {
      return this.mapInfo.scaleNow;
    }
  }

  public Vector2 Position {
    get {
      return this.mapInfo.position;
    }
    set {
      this.mapInfo.position = value;
    }
  }

  public QuestMapMonster LookAtTarget {
    set {
      this.lookAtTarget = value;
    }
  }

  public bool IsAdjustCenter {
    get {
      return this.isAdjustCenter;
    }
    set {
      this.isAdjustCenter = value;
    }
  }
  
  public void CalcScrollLimit() {
    
    float limit;
    
    // The displayed size is the texture's pixels times the scale node's scale times the zoom.
    // Example: a map 2000 wide in a 1000 view allows position.x in [-500, 500], and a map narrower
    // than the view is held at 0.
    var totalWidth = this.mapInfo.texture.width * this.mapInfo.mapScale.x * this.mapInfo.scaleNow;

    if (totalWidth < this.mapSize.x) {
      this.mapInfo.position.x = 0;
    } else {
      limit = (totalWidth - this.mapSize.x) * 0.5f;
      this.mapInfo.position.x = Mathf.Min(Mathf.Max(this.mapInfo.position.x, -limit), limit);
    }

    var totalHeight = this.mapInfo.texture.height * this.mapInfo.mapScale.y * this.mapInfo.scaleNow;

    if (totalHeight < this.mapSize.y) {
      this.mapInfo.position.y = 0;
    } else {
      limit = (totalHeight - this.mapSize.y) * 0.5f;
      this.mapInfo.position.y = Mathf.Min(Mathf.Max(this.mapInfo.position.y, -limit), limit);
    }
  }

  public void AdjustScrollLimit(Vector2 target) {
    Vector3 dir = target - this.mapInfo.position;

    // Keeps the target at least 96 unscaled units inside the view edge and moves at most 16 units
    // per call. Example: dir.x 300 with maxX 200 gives val 100 and a factor of 0.16, so a step of
    // 16; a val of 10 moves the full 10.
    var maxX = (this.mapSize.x * (1.0f / this.mapInfo.scaleNow) * 0.5f) - 96.0f;
    var maxY = (this.mapSize.y * (1.0f / this.mapInfo.scaleNow) * 0.5f) - 96.0f;

    if (Mathf.Abs(dir.x) > maxX) {
      var val = (dir.x > 0.0f) ? dir.x - maxX : dir.x + maxX;
      this.mapInfo.position.x += val * Mathf.Clamp01(16.0f / Mathf.Abs(val));
    }
    if (Mathf.Abs(dir.y) > maxY) {
      var val = (dir.y > 0.0f) ? dir.y - maxY : dir.y + maxY;
      this.mapInfo.position.y += val * Mathf.Clamp01(16.0f / Mathf.Abs(val));
    }
  }

  public void AdjustScrollCenterLimit(Vector2 target) {
    Vector2 nowPos = this.mapInfo.position / this.mapInfo.scaleNow;

    Vector2 ndir = target - nowPos;
    var len = ndir.magnitude;
    // Steps toward the target by 48*pw*pw, where pw is the distance divided by 48 and capped at 1.
    // Example: 24 away steps 12, and 100 away steps 48. Closer than 4.8, it covers the whole
    // remaining distance.
    var pw = Mathf.Clamp01(len / 48.0f);
    ndir.Normalize();
    this.mapInfo.position += ndir * ((pw >= 0.1f) ? 48.0f * pw * pw : len) * this.mapInfo.scaleNow;
  }

  public void SetScaleMinMax(float min, float max) {
    this.scaleMin = min;
    this.scaleMax = max;
  }

  public void UpdatePosition() {
    this.mapInfo.position.x -= this.dragDelta.x;
    this.mapInfo.position.y -= this.dragDelta.y;

    // Each call keeps 85% of the drag delta, so the scroll slows down over time, and the delta is
    // zeroed once it drops below 0.001.
    this.dragDelta.x *= ATTENUATE;
    this.dragDelta.y *= ATTENUATE;

    if (Mathf.Abs(this.dragDelta.x) < THRESHOLD) {
      this.dragDelta.x = 0;
    }

    if (Mathf.Abs(this.dragDelta.y) < THRESHOLD) {
      this.dragDelta.y = 0;
    }

    if (null != this.lookAtTarget && this.isAdjustCenter) {
      this.AdjustScrollCenterLimit(this.lookAtTarget.Position);
    }

    // Clamping runs last so that neither the coasting scroll nor target following can move past
    // the map edges.
    this.CalcScrollLimit();
  }

  public void SetEnableExCallback(EnableExCallback callback) {
    this.enableExCallback = callback;
  }

  private const float ATTENUATE = 0.85f;
  private const float THRESHOLD = 0.001f;

  /// <summary>
  /// MapInfo is a struct stored in a field, so writes such as mapInfo.position.x change the stored
  /// value directly.
  /// </summary>
  private struct MapInfo
  {
    public Texture2D texture;
    public Transform mapTrs;
    public Vector3 mapScale;

    public UITexture drawTex;

    public Vector2 position;

    public float scaleNow;
    public float scaleTmp;
    public Vector3 scale;

    public float pinchDistance;
  }

  private void setScale(float scale) {
    scale = Mathf.Clamp(scale, this.scaleMin, this.scaleMax);
    this.mapInfo.scaleNow = scale;
    this.mapInfo.scale.Set(scale, scale, 1.0f);
  }

  private bool checkEnabled() {

    if (!this.enabled) {
      return false;
    }

    if (null != this.enableExCallback && !this.enableExCallback(this)) {
      return false;
    }

    return true;
  }

  private bool scrollEventHandler(object obj) {
    
    if (!this.checkEnabled()) {
      return false;
    }

    this.dragDelta = (Vector2)obj;
    // A user drag stops following lookAtTarget until IsAdjustCenter is set again.
    this.isAdjustCenter = false;

    return false;
  }

  private void pinchStartEventHandler(object obj) {
    
    if (!this.checkEnabled()) {
      return;
    }

    // The 0.8 factor is applied in both pinch handlers and cancels out in the ratio. The scale at
    // pinch start is the baseline.
    this.mapInfo.pinchDistance = (float)obj * 0.8f;
    this.mapInfo.scaleTmp = this.mapInfo.scaleNow;
  }

  private void pinchEventHandler(object obj) {
    
    if (!this.checkEnabled()) {
      return;
    }

    var dt = (float)obj * 0.8f;
    // Example: a start distance of 100 and a current distance of 150 give 1.5 times the starting
    // scale, clamped to scaleMin..scaleMax (0.5..2 by default).
    this.setScale(this.mapInfo.scaleTmp * (dt / this.mapInfo.pinchDistance));
  }

  protected override void InitializeObject() {
    var scaleNode = this.transform.Find("mapscaleNode");
    
    // An optional mapscaleNode adds its own scale, which CalcScrollLimit includes in the map size.
    if (null == scaleNode) {
      this.mapNode = this.transform.Find("mapNode");
      this.mapInfo.mapScale = Vector3.one;
    } else {
      this.mapNode = scaleNode.Find("mapNode");
      this.mapInfo.mapScale = scaleNode.localScale;
    }

    if (null != this.mapNode) {
      var mapObj = this.mapNode.gameObject;
      this.mapInfo.mapTrs = mapObj.transform;
      this.mapInfo.drawTex = mapObj.GetComponent<UITexture>();
      this.mapInfo.texture = this.mapInfo.drawTex.mainTexture as Texture2D;
      this.mapInfo.drawTex.shader = Shader.Find("Mobile/solmelix/UI/Texture Transparent");
    }
    
    this.mapInfo.scaleNow = 1.0f;
    this.mapInfo.scaleTmp = 1.0f;
    this.mapInfo.scale = Vector3.one;
  }

  private void Update () {
    this.transform.localScale = this.mapInfo.scale;  
    // Position is negated, so a positive position moves the map the opposite way on screen.
    this.transform.localPosition = -this.mapInfo.position + this.mapCenter;
  }

  private void OnDestroy() {
    this.mapInfo.texture = null;
    this.mapInfo.drawTex = null;
  }

  private MapInfo mapInfo = new MapInfo();

  private Transform mapNode;
  private Vector2 mapCenter = Vector2.zero;
  private Vector2 mapSize = Vector2.zero;

  private Vector2 dragDelta = Vector2.zero;

  private float scaleMin = 0.5f;
  private float scaleMax = 2f;

  private QuestMapMonster lookAtTarget;
  private bool isAdjustCenter;
  private EnableExCallback enableExCallback;
}
