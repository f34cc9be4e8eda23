/*
 * Scene base for debug tests with empty lifecycle hooks and an overridable ShowTestResult.
 */
using UnityEngine;

public class DebugTestBase : SceneBase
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

  public virtual void ShowTestResult()
  {
  }
}
