/*
 * Turns mouse and touch input into drag, wheel and pinch events and sends each one by method name
 * to the EventReceiver object through SendMessage. Screen positions go through the layer's UI
 * camera into this object's local space, measured from the center of InputRect. A finger counts as
 * pressed only if it goes down inside that rect. Per-finger state is kept in a dictionary keyed by
 * finger id, and the drag-threshold and pinch logic read it across frames.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class QuestMapInput : InitializedObjectBase {
  private class FingerInfo {
    public Vector2 pos;
    public Vector2 delta;
    public bool dragStarted;
    public bool pressed;
    /// <summary>
    /// A new entry counts as just begun, so a finger first seen in the middle of a touch is treated
    /// as a fresh press. This happens, for example, after OnDisable has cleared the table.
    /// </summary>
    public bool touchBegan = true;
  }
 
  private enum PinchState {
    none_e,
    doing_e,
  }

  public GameObject EventReceiver {
    get {
      return this.target;
    }
    set {
      this.target = value;
    }
  }

  public Rect InputRect {
    get {
      return this.inputArea;
    }
    set {
      this.inputArea.Set(value.x, value.y, value.width, value.height);
    }
  }

  private FingerInfo getFinger(int fid) {

    FingerInfo finger;
    if(!this.fingers.TryGetValue(fid, out finger)) {
      finger = new FingerInfo();
      this.fingers.Add(fid, finger);
    }
    return finger;

  }

  private void removeFinger(int id) {
    
    if(this.fingers.ContainsKey(id)) {
      this.fingers.Remove(id);
    }

  }

  private void processMouse() {

    Vector2 pos;

    // A wheel movement is reported on its own, and the button state is not processed that frame.
    float wheel = Input.GetAxis("Mouse ScrollWheel");
    if (wheel != 0.0f) {
      this.notify("scrollWheel", wheel);
      return;
    }

    var finger = this.getFinger(0);
    bool began = Input.GetMouseButtonDown(0);
    bool ended = Input.GetMouseButtonUp(0);

    finger.touchBegan = false;

    if (!this.convertLocalCoordinate(Input.mousePosition, out pos)) {
      return;
    }

    if (began) {
      if (this.checkInputArea(ref pos)) {
        finger.pressed = true;
      }

      finger.pos = pos;
      finger.delta = Vector2.zero;
    }
    else if (finger.pressed) {
      finger.pos = pos;
      // The mouse delta is measured against lastTouchPos, which is updated at the end of every
      // frame that gets past the camera check.
      finger.delta = finger.pos - this.lastTouchPos;

      var distance = finger.delta.magnitude;
      // The first move beyond 4 units only starts the drag. The delta is zeroed so the jump built
      // up before then is not sent as a scroll.
      if (!finger.dragStarted && MouseDragThreshold < distance) {
        finger.dragStarted = true;
        finger.delta = Vector2.zero;
      }
    
      if (finger.dragStarted) {
        this.notify("scrollEventHandler", finger.delta);
      }
    }

    this.lastTouchPos = finger.pos;

    if (ended) {
      this.removeFinger(0);
    }
  }

  private void processTouch() {
    FingerInfo finger = null;
    int id;
    
    int touchCount = Input.touchCount;
    string method = null;
    System.Object param = null;

    for (int i=0 ; i<touchCount ; i++) {
      Touch touch = Input.GetTouch(i);

      Vector2 pos;
      if (!this.convertLocalCoordinate(touch.position, out pos)) {
        continue;
      }

      id = touch.fingerId;
      finger = this.getFinger(id);

      // touchBegan can still be true here only for an entry that getFinger has just created, so an
      // unknown finger id is handled as a new press whatever its phase.
      bool began = touch.phase == TouchPhase.Began || finger.touchBegan;
      bool ended = touch.phase == TouchPhase.Ended;
      bool canceled = touch.phase == TouchPhase.Canceled;

      finger.touchBegan = false;

      if (began) {
        if (this.checkInputArea(ref pos)) {
          finger.pressed = true;
        }

        finger.pos = pos;
        finger.delta = Vector2.zero;
      }
      else if (finger.pressed) {
        finger.delta = pos - finger.pos;
        finger.pos = pos;

        var distance = finger.delta.magnitude;
        if (!finger.dragStarted && TouchDragThreshold < distance) {
          finger.dragStarted = true;
          finger.delta = Vector2.zero;
        }
      }

      if (ended || canceled) {
        this.removeFinger(id);
      }

      finger = null;
    }
    
    // Only the first touch drives scrolling, and its delta is its position change since the
    // previous frame.
    if (touchCount == 1) {
      // タッチ開始時の場合はdeltaとpinchDistanceを計算できない
      Touch touch = Input.GetTouch(0);
      id = touch.fingerId;
      // If that touch ended this frame, its entry was removed in the loop. getFinger then makes a
      // fresh entry with dragStarted false, so nothing is sent.
      finger = this.getFinger(id);

      if (finger.dragStarted) {
        method = "scrollEventHandler";
        param = finger.delta;
      }
    }
    else if (2 <= touchCount) {
      Touch touch = Input.GetTouch(0);
      id = touch.fingerId;
      FingerInfo finger1 = this.getFinger(id);

      // touchBegan is still true here only when the loop skipped this touch because the camera
      // lookup failed. The new entry is dropped and no pinch event is sent this frame.
      if (finger1.touchBegan) {
        this.removeFinger(id);
        return;
      }

      id = Input.GetTouch(1).fingerId;
      FingerInfo finger2 = this.getFinger(id);
    
      if (finger2.touchBegan) {
        this.removeFinger(id);
        return;
      }

      // The pinch distance is measured between the two finger positions in local units. The first
      // two-finger frame sends pinchStart, and later frames send pinch.
      var touchLen = finger1.pos-finger2.pos;
      this.pinchDistance = touchLen.magnitude;
      param = this.pinchDistance;

      switch (this.pinchState) {
      case PinchState.none_e:
        method = "pinchStartEventHandler";
        this.pinchState = PinchState.doing_e;
        break;
      case PinchState.doing_e:
        method = "pinchEventHandler";
        break;
      }
    }

    // Ending a pinch replaces any scroll chosen above, so one-finger scrolling starts again on the
    // next frame.
    if (touchCount < 2) {
      if (this.pinchState == PinchState.doing_e) {
        method = "pinchEndEventHandler";
        param = this.pinchDistance;
        this.pinchState = PinchState.none_e;
      }
    }
    
    if (method != null) {
      this.notify(method, param);
    }
  }

  private void notify(string method, System.Object param) {
    if (null != this.target && null != method) {
      this.target.SendMessage(method, param, SendMessageOptions.DontRequireReceiver);
    }
  }

  private bool convertLocalCoordinate(Vector2 spos, out Vector2 lpos) {

    var uiCamera = UICamera.FindCameraForLayer(this.gameObject.layer);

    lpos.x = float.NaN;
    lpos.y = float.NaN;

    if (null == uiCamera) {
      return false;
    }
    
    var camera = uiCamera.cachedCamera;
    if(null == camera) {
      return false;
    }

    lpos = this.transform.worldToLocalMatrix.MultiplyPoint3x4(camera.ScreenToWorldPoint(spos));

    // After this offset the rect's x and y act as the origin, so checkInputArea treats the rect as
    // centered on that point.
    lpos.x -= this.inputArea.x;
    lpos.y -= this.inputArea.y;

    return true;
  }

  private bool checkInputArea(ref Vector2 pos) {

    var hw = this.inputArea.width * 0.5f;
    var hh = this.inputArea.height * 0.5f;

    // The comparisons are strict, so a press exactly on an edge is outside. Example: a width of
    // 100 accepts x in the open range (-50, 50).
    return (-hw < pos.x && pos.x < hw && -hh < pos.y && pos.y < hh);
  }

  protected override void InitializeObject() {
    this.lastTouchPos = Vector2.zero;
  }

  private void Update () {
    this.processTouch();
  }

  private void OnEnable () {
  }

  private void OnDisable () {
    // Dropping the finger state here means touches still held when the object is enabled again are
    // seen as new presses.
    this.fingers.Clear();
  }

  private const float MouseDragThreshold = 4.0f;
  private const float TouchDragThreshold = 4.0f;

  private Rect inputArea = new Rect(0, 0, 1, 1);
  private Dictionary<int, FingerInfo> fingers=new Dictionary<int, FingerInfo>();
  private Vector2 lastTouchPos;

  private PinchState pinchState;
  private float pinchDistance;

  private GameObject target;
}
