/*
 * Battle sub-scene for the resource test; each override forwards straight to DebugBattle.
 */
using UnityEngine;
//
//	リソース確認2 戦闘用クラス
//

public class DebugResourceTest2Battle : DebugBattle
{
  protected override void AwakeScene()
  {
		base.AwakeScene();
	}
	
  protected override void StartScene()
  {
 		base.StartScene();
  }
  
  protected override void UpdateScene()
  {
		base.UpdateScene();
  }

  protected override void DestroyScene()
  {
    base.DestroyScene();
  }

  protected override void SkillEnd()
  {
    base.SkillEnd();
  }

}
