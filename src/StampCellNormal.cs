/*
 * Shows a non-monster reward as an icon and a count. initComponent instantiates the item prefab
 * under the cell and keeps its "icon" sprite and "count" label, and SetCellInfo fills whichever of
 * the two was found.
 */
using UnityEngine;

public class StampCellNormal : StampCellBase{
  UILabel	countLabel;
  UISprite	iconSprite;

  public StampCellNormal(){}
  public override void SetCellInfo(CellType type, int id, int quantity){
    string sprite_name = GetIconSpriteName(type, id);
    if( null != iconSprite ){
      // With no icon name for this type and id, the sprite is hidden instead of keeping the
      // prefab's default picture.
      if( string.IsNullOrEmpty(sprite_name) ){
	iconSprite.enabled = false;
      }
      else{
	iconSprite.spriteName = sprite_name;
      }
    }

    if( null != countLabel ) countLabel.text = quantity.ToString();
  }

  protected override void initComponent(){
    GameObject obj = Singleton<GUIManager>.GetInstance().InstantiateUI("Stamp/StampItem", transform);
    // If the prefab fails to load, both references stay null and SetCellInfo quietly does nothing.
    if( null == obj ) return;
    Transform t = obj.transform;

    iconSprite = findObject<UISprite>(t, "icon");
    countLabel = findObject<UILabel> (t, "count");
  }

  protected override void destroyComponent(){}
}
