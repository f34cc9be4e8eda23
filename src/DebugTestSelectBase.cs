/*
 * Scene base for debug test selectors with empty lifecycle hooks and an overridable TestEnd.
 */
using UnityEngine;

public class DebugTestSelectBase : SceneBase
{
  protected override void AwakeScene()
  {
  }
  
  protected override void StartScene()
  {
  }
  
  protected override void UpdateScene()
  {
  }

  protected override void DestroyScene()
  {
  }

  public virtual void TestEnd()
  {
  }
}
