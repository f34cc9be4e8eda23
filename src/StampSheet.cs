/*
 * Builds and runs a login-bonus stamp card with one cell per entry, five per row. InitStampSheet
 * drops any previous sheet and loads the base prefab, which it gets from the resource manager
 * fetched in initComponent. It stretches the background, places a random message, clones rows, and
 * then attaches a monster or normal cell to each slot in order. Newly acquired stamps get
 * staggered start delays. The caller then ticks UpdateSheet each frame; it does nothing until
 * every cell is available, and it returns true once all stamps have finished.
 */
using UnityEngine;
using System;

public class StampSheet : ComponentBase{
  public struct CellInfo{
    public int		type;
    public int		id;
    public int		quantity;
    public bool		isAcquired;
    public bool		isNew;
  };

  const int		MAX_COLUMN		=  5;
  const float		LINE_SPAN		= 124.0f;
  const float		STAMP_START_SEC	= 0.5f;
  const float		STAMP_DELAY_SEC	= 0.5f;

  ResourceManager	resMng;

  StampCellBase[]	stampCellList;
  int			maxStamp;
  int			numStamp;
  int			numStampLine;
  Transform		stampBase;

  UILabel		messageLabel;
  readonly string[]	MESSAGE_KEY_TABLE = { "BonusStampMessage1", "BonusStampMessage2", "BonusStampMessage3" };

  public StampSheet(){}

  public void InitStampSheet(CellInfo[] ci){
    if( null == ci ) return;

    if( null != stampBase ){
      UnityEngine.Object.Destroy(stampBase.gameObject);
      stampBase = null;
    }

    maxStamp = ci.Length;
    numStamp = 0;
    // This is ceiling division: 7 entries give (7+4)/5 = 2 lines, 5 give 1, and 0 give 0.
    numStampLine = (maxStamp + (MAX_COLUMN -1)) / MAX_COLUMN;
    Transform[] stampNode;
    stampBase = createStampSheet(numStampLine, ci, out stampNode);
    stampCellList = new StampCellBase[maxStamp];

    // If building fails, the list stays all null, so IsAvailableCell and UpdateSheet both report
    // true at once.
    if( null == stampBase || null == stampNode ) return;

    int numNode = stampNode.Length;
    // The delay grows only after a new cell, so successive new stamps start 0.5 s apart: 0.5 s,
    // then 1.0 s.
    float delay = STAMP_START_SEC;
    for(int i=0; i<numNode; ++i){
      if( null == stampNode[i] ) continue;
      // Rows always hold five slots, so 7 entries on 2 rows leave 3 spare slots, which are hidden.
      if( maxStamp <= i ){
	VersionUtility.SetActive(stampNode[i].gameObject, false);
	continue;
      }

      StampCellBase cell = initStampCell(stampNode[i], ref ci[i], ref delay);
      // Stamp numbers are shown starting from 1.
      if( null != cell ) cell.SetNumber(i+1);
      stampCellList[i] = cell;
      // This counts already-acquired entries, including ones whose cell could not be created.
      numStamp += (ci[i].isAcquired)? 1 : 0;
    }
  }
  public bool UpdateSheet(float dt){
    if( null == stampCellList )			return true;
    // While any cell is still loading, no cell is advanced.
    if( !IsAvailableCell() )			return false;

    bool ret = true;
    foreach(StampCellBase stamp_cell in stampCellList){
      if( null == stamp_cell ) continue;
      stamp_cell.UpdateNode(dt);

      // Every non-null cell must be complete for the sheet to report finished.
      if( !stamp_cell.IsStampComplete() ) ret = false;
    }
    return ret;
  }
  public void Reset(){
    foreach(StampCellBase stamp_cell in stampCellList){
      if( null == stamp_cell ) continue;
      stamp_cell.ResetStamp();
    }
  }
  public bool IsAvailableCell(){
    if( null == stampCellList ) return false;

    foreach(StampCellBase cell in stampCellList){
      if( (cell != null) && !cell.IsAvailable() ) return false;
    }
    return true;
  }
  public void ShowMessage(bool sw){
    if( null == messageLabel ) return;

    messageLabel.enabled = sw;
  }
  private Transform createStampSheet(int numLine, CellInfo[] ci, out Transform[] stampNode){
    // One row adds no height, and each extra row adds 124: three rows stretch by 248.
    float addHeight = (numLine - 1) * LINE_SPAN;
    stampNode = null;

    GameObject sheetBase = resMng.CreateObject("Prefabs/UI/", "Stamp/StampBase");
    if( null == sheetBase ) return null;
    Transform ret = sheetBase.transform;

    ret.parent        = transform;
    ret.localPosition = Vector3.zero;
    ret.localScale    = Vector3.one;

    adjustBackground(ret, addHeight);
    setMessage(ret, ci, addHeight);
    Transform[] stampLine = initStampLine(ret, numLine);
    stampNode = initStampNode(stampLine);

    return ret;
  }
  private void adjustBackground(Transform root, float addHeight){
    Transform t = root.Find("Background");
    if( null == t ) return;
    UISlicedSprite	sprite = t.gameObject.GetComponentInChildren<UISlicedSprite>();
    if( null == sprite ) return;

    t = sprite.transform;

    Vector3 	size = t.localScale;
    size.y += addHeight;
    t.localScale = size;
  }
  private void setMessage(Transform root, CellInfo[] ci, float addHeight){
    Transform t = root.Find("message");
    if( null == t ) return;
    messageLabel = t.gameObject.GetComponent<UILabel>();
    if( null == messageLabel ) return;

    // The message is picked at random from the three keys in the table.
    int 	r = UnityEngine.Random.Range(0, MESSAGE_KEY_TABLE.Length);
    int		n = ci.Length;

    string txt_key = MESSAGE_KEY_TABLE[r];
    string base_txt;

    base_txt = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.LoginBonusLib, txt_key);
    string bonus_name = string.Empty;
    if( 0 < n ){
      // The reward name comes from the last entry's type. The template receives the entry count as
      // {0} and that name as {1}.
      txt_key = LoginBonusInfo.BonusType.GetTxtLibKey(ci[n-1].type);
      if( !string.IsNullOrEmpty(txt_key) ){
	bonus_name = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.LoginBonusLib, txt_key);
      }
    }
    messageLabel.text = string.Format(base_txt, n, bonus_name);
    
    Vector3 pos = t.localPosition;
    // The message drops by half the added height: three rows move it down 124.
    pos.y -= addHeight * 0.5f;
    t.localPosition = pos;
  }
  private Transform[] initStampLine(Transform root, int numLine){
    Transform[] ret = new Transform[numLine];
    int	num = 0;
    if(null == root || 0>= numLine) return null;

    Transform t = root.Find("StampLine");
    if( null == t ) return null;

    ret[num++] = t;
    Vector3 pos = t.localPosition;

    // Clones of the template row are placed 124 below one another under the same parent.
    while( num < numLine ){
      Transform tmp = UnityEngine.Object.Instantiate(t) as Transform;
      pos.y -= LINE_SPAN;
      tmp.name = t.name;
      tmp.parent = t.parent;
      tmp.localPosition = pos;
      tmp.localScale = Vector3.one;
      ret[num++] = tmp;
    }

    // pos.y now holds the last row's height, so shifting by minus half of it centres the block.
    // With the template at 0 and three rows, 0, -124 and -248 become 124, 0 and -124.
    float offset_y = pos.y * -0.5f;
    for(int i=0; i<numLine; ++i){
      pos = ret[i].localPosition;
      pos.y += offset_y;
      ret[i].localPosition = pos;
    }
    return ret;
  }
  private Transform[] initStampNode(Transform[] lines){
    int	num = 0;
    Transform[] ret =null;
    if( null == lines || 0 >= lines.Length ) return null;

    // Slots are listed row by row and by child index within a row, matching the order of the
    // CellInfo entries.
    ret = new Transform[lines.Length * MAX_COLUMN];
    foreach(Transform line in lines){
      for(int i=0; i<5; ++i){
	Transform t = line.GetChild(i);
	if( null == t ) continue;
	ret[num++] = t;
      }
    }
    return ret;
  }
  private StampCellBase initStampCell(Transform node, ref CellInfo ci, ref float delay){
    GameObject obj = node.gameObject;
    StampCellBase.CellType	type;
    StampCellBase	ret;

    // Only MONSTER gets the monster cell; every other known type uses the icon-and-count cell.
    switch( ci.type ){
    case LoginBonusInfo.BonusType.EXPAND:
      type = StampCellBase.CellType.expand_e;
      ret  = addComponent<StampCellNormal>(obj);
      break;

    case LoginBonusInfo.BonusType.MONSTER:
      type = StampCellBase.CellType.monster_e;
      ret  = addComponent<StampCellMonster>(obj);
      break;
      
    case LoginBonusInfo.BonusType.GOLD:
      type = StampCellBase.CellType.gold_e;
      ret  = addComponent<StampCellNormal>(obj);
      break;

    case LoginBonusInfo.BonusType.PAID_PT:
      type = StampCellBase.CellType.paidPt_e;
      ret  = addComponent<StampCellNormal>(obj);
      break;

    case LoginBonusInfo.BonusType.FREE_PT:
      type = StampCellBase.CellType.freePt_e;
      ret  = addComponent<StampCellNormal>(obj);
      break;

    case LoginBonusInfo.BonusType.GACHA_MEDAL:
      type = StampCellBase.CellType.medal_e;
      ret  = addComponent<StampCellNormal>(obj);
      break;

    case LoginBonusInfo.BonusType.TICKET:
      type = StampCellBase.CellType.ticket_e;
      ret  = addComponent<StampCellNormal>(obj);
      break;

    // An unknown type yields no cell, so that slot stays visible but empty and null in the list.
    default:
      type = StampCellBase.CellType.none_e;
      ret = null;
      Debug.LogError("unsupported cell type:{0}", ci.type);
      break;
    }
    if( null == ret ) return null;
    // The delay is set before the info and flags are applied. Acquired and new are separate flags,
    // and only new ones push later stamps back.
    ret.SetupStamp(delay);
    ret.SetCellInfo(type, ci.id, ci.quantity);
    if( ci.isAcquired ) ret.SetAcquired();
    if( ci.isNew ){
      ret.SetNewAcquire();
      delay += STAMP_DELAY_SEC;
    }
    return ret;
  }
  protected override void initComponent(){
    resMng = Singleton<ResourceManager>.GetInstance();
    // The puzzle sound effects loaded here are released again in destroyComponent.
    SoundManager.LoadPuzzleSE();
  }
  protected override void destroyComponent(){
    SoundManager.ReleasePuzzleSE();
  }
}
