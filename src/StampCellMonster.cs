/*
 * Shows a monster reward inside a stamp cell. initComponent builds a monster frame under the cell,
 * and SetCellInfo fills that frame in material view with its button turned off and hides the
 * cell's background sprite. The cell counts as available only once the frame reports itself
 * available.
 */
using UnityEngine;

public class StampCellMonster : StampCellBase{

  MonsterFrame	monsterFrame;

  public StampCellMonster(){}
  public override void SetCellInfo(CellType type, int id, int quantity){
    // Only monster cells are accepted. Any other type logs an error and leaves the frame unfilled.
    if( type != CellType.monster_e ){
      Debug.LogError("CellType is not monster:{0}", type.ToString());
      return;
    }
    monsterFrame.FrameViewMode = MonsterFrame.ViewMode.material_e;
    monsterFrame.MonsterInfo = MonsterData.GetMonster((uint)id);
    monsterFrame.ActiveButton = false;

    UISprite sp = findObject<UISprite>(transform, "background");
    if( null != sp ) sp.enabled = false;
  }
  public override bool IsAvailable(){
    // initComponent may not have run yet, so a missing frame counts as not ready instead of
    // throwing.
    if( null == monsterFrame ){
      Debug.LogError("monsterFrame is null");
      return false;
    }
    return monsterFrame.IsAvailable;
  }
  protected override void initComponent(){
    monsterFrame = Singleton<GUIManager>.GetInstance().CreateMonsterFrame<MonsterFrame>(transform, null);
  }
  protected override void destroyComponent(){}
}
