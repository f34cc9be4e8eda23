/*
 * Moves a monster model along a route of quest map nodes, one straight leg per node, turning it to
 * face each leg and switching between walk and idle. MoveWithRoute starts a route, and
 * UpdatePosition must then be called each frame to advance the current leg and start the next one.
 * It also picks an outline or shadow shader from the monster's info and scales the line widths to
 * the screen height.
 */
using System.Collections;
using UnityEngine;

public class QuestMapMonster : Monster2D {

  public UnityEngine.Vector3 Position {
    get {
      return position;
    }
    set {
      this.position = value;
    }
  }

  public bool IsMove {
    get {
      return isMove;
    }
  }

  /// <summary>
  /// This value is a speed multiplier: a leg lasts MOVE_TIME divided by it, so a value of 2 gives
  /// 0.8 / 2 = 0.4 seconds.
  /// </summary>
  public float MoveTime {
    get {
      return this.moveSpeed;
    }
    set {
      this.moveSpeed = value;
    }
  }

  public QuestMapNode Node {
    get {
      return this.stayNode;
    }
    set {
      this.stayNode = value; 
    }
  }

  public void MoveTo(UnityEngine.Vector3 pos) {
    UnityEngine.Vector3 lv = Vector3.zero;
    float rotAngle = 0f;
    int rotFlag = 0;

    this.fromPos = position;
    this.targetPos = pos;
    this.isMove = true;
    this.moveTime = 0f;
    
    lv = this.targetPos - fromPos;
    // The yaw is the angle from +Y to the leg direction, negated for leftward legs. Example: a leg
    // of (-1, 0, 0) gives 90 times -1, so -90.
    rotFlag = (0 > lv.x) ? -1 : 1;
    rotAngle = Vector3.Angle(new Vector3(0,1,0), lv);

    rotAngle *= rotFlag;
  
    if (null != mob) {
      this.mob.LocalRot = Quaternion.Euler(0, rotAngle, 0);
      this.mob.CrossFadeWalk();    
    }
  }
  
  public void MoveWithRoute(QuestMapNode[] route) {

    routePos = route;
    enumRoute = routePos.GetEnumerator();

    // An empty route ends at once, which turns the model to face 180 degrees and plays idle.
    if (null != enumRoute && !this.moveNext(enumRoute)) {
      this.moveEnd();
    }

    return;
  }
  
  public void UpdatePosition() {
    this.move();

    // A new leg starts only after the current leg has finished during this call's move step.
    if (null != this.enumRoute && !this.isMove && !this.moveNext(enumRoute)) {
      this.moveEnd();
    }
  }

  public static float OUTLINE_SIZE=0.005f;

  protected float AdjustOutlineSize(float size) {
    
    if (0.0f == size) {
      return 0.0f;
    }

    if (null == screenSetting) {
      var configure = AccessInstance<Configure>.access();
      if (null == configure) {
        return size;
      }
      screenSetting = configure.GetComponent<ScreenSetting>();

      if (null == screenSetting) {
        return size;
      }
    }

    // The scale is the view height divided by iPhone5Height, clamped to 0.5..1, so smaller screens
    // get thinner lines. Example: a ratio of 0.3 still gives half the size. The ScreenSetting
    // lookup is cached in a static field and tried again on every call until it is found.
    float vYrt = screenSetting.ViewScreenSize.y / screenSetting.iPhone5Height;
    return Mathf.Clamp(vYrt, 0.5f, 1f) * size;
  }

  protected override string NormalShaderName {
    get {
      if (null != this.monsterInfo && this.monsterInfo.isShapeType_QuestMapOutline()) {
        // Reading this property also stores the choice in selectShader, which createModelPostProc
        // reads. If the property has not been read first, selectShader is empty and the default
        // branch runs.
        this.selectShader = SHADER_NAME_OUTLINE;
      } else {
        this.selectShader = SHADER_NAME_SHADOW;
      }

      return this.selectShader;
    }
  }

  protected override float OutlineSize {
    get {
      if (null != this.monsterInfo && this.monsterInfo.isShapeType_QuestMapOutline()) {
        return AdjustOutlineSize(OUTLINE_SIZE);
      }

      return 0.0f;
    }
  }

  protected override void createModelPostProc() {
    mob.SetLayer(10);

    if (null != monsterInfo) {

      string outlineShader = this.selectShader;

      switch (outlineShader) {
      case SHADER_NAME_OUTLINE:
        break;
      
      case SHADER_NAME_SHADOW:
        float shadowAlpha, shadowWidth;
        
        if (this.monsterInfo.isShapeType_QuestMapShadow()) {
          // 円形影はは非表示
          shadowAlpha = 0.0f;
          shadowWidth = 0.0f; 
        } else {
          shadowAlpha = LocalizedData.GetSystemParameterFloat(LocalizedData.SYSTEM_PARAM_KEY_SHADOW_ALPHA, DEFAULT_SHADOW_ALPHA);
          shadowWidth = LocalizedData.GetSystemParameterFloat(LocalizedData.SYSTEM_PARAM_KEY_SHADOW_WIDTH, DEFAULT_SHADOW_WIDTH);
        }

        this.mob.SetMaterialFloat(SHADOW_MATERIAL_ALPHA, shadowAlpha); 
        this.mob.SetMaterialFloat(SHADOW_MATERIAL_WIDTH, AdjustOutlineSize(shadowWidth)); 

        break; 
      
      default:
        Debug.LogWarning("unknown shader name [ {0} ]", this.selectShader);
        break;
      }
    }
  }

  protected override void updateTransform(float dt) {
    var pos = this.position;
    // zOffset is applied only to the transform, so Position keeps the unshifted map position.
    pos.z += zOffset;
    transform.localPosition = pos;
  }

  protected override void updatePostProc(float dt) {
    
    // In debug builds with isAdjustOutline set, the outline is applied again every frame so that
    // changes to OUTLINE_SIZE show at once.
    if (Debug.isDebugBuild && QuestMapMonster.isAdjustOutline && this.monsterInfo.isShapeType_QuestMapOutline()) {
      this.mob.SetMaterialFloat("_Outline", AdjustOutlineSize(QuestMapMonster.OUTLINE_SIZE));
    }

    if (!this.isMove && !this.mob.IsPlayIdle()) {
      this.mob.PlayIdle();
    }
  }
  
  private void move() {
    
    if (this.isMove) {
      this.moveTime += Time.deltaTime * this.moveSpeed;
      // The ratio is capped at 1, so the monster lands exactly on targetPos and isMove becomes
      // false on that frame.
      float lerp = Mathf.Min(this.moveTime/MOVE_TIME, 1f); 
      this.position = Vector3.Lerp(this.fromPos, this.targetPos, Mathf.Min(this.moveTime/MOVE_TIME, 1f));
      this.isMove = (lerp < 1f) ? true : false;
    }
  }

  private bool moveNext(IEnumerator ienum) {
    var ret = false;
    
    if (ienum.MoveNext()) {

      // The monster leaves its previous node and joins the next one when the leg begins, not when
      // it arrives.
      if (null != this.stayNode) {
        this.stayNode.RemoveMobileMonster(this);
        this.stayNode = null;
      }

      var qmln = (QuestMapNode)ienum.Current;

      this.MoveTo(qmln.transform.localPosition);
      ret = true;
      this.stayNode = qmln;
      this.stayNode.EntryMobileMonster(this);
    } 

    return ret;
  }
  
  private void moveEnd() {
    this.enumRoute = null;
    this.routePos = null;

    if (null != this.mob) {
      this.mob.LocalRot = Quaternion.Euler(0f, 180f, 0f);
      this.mob.CrossFadeIdle();
    }
  }

  private void OnDisable() {
    this.routePos = null;
    this.isMove = false;
  }

  private const float DEFAULT_SHADOW_ALPHA = 0.6f;
  private const float DEFAULT_SHADOW_WIDTH = 0.005f;

  private const string SHADOW_MATERIAL_ALPHA = "_ShadowAlpha";
  private const string SHADOW_MATERIAL_WIDTH = "_Width";

  private const float MOVE_TIME = 0.8f;

  private Vector3 position;
  private QuestMapNode[] routePos;

  private Vector3 fromPos;
  private Vector3 targetPos;

  private bool isMove;
  private float moveSpeed = 1f;
  private float moveTime;

  private IEnumerator enumRoute;

  private QuestMapNode stayNode;

  private const string SHADER_NAME_OUTLINE = "Mobile/solmelix/Character/Outline_QuestMap";
  private const string SHADER_NAME_SHADOW = "Mobile/solmelix/Character/QuestMapMonster_Shadow";

  private string selectShader = string.Empty;

  private static ScreenSetting screenSetting; 

  public static bool isAdjustOutline;
}
