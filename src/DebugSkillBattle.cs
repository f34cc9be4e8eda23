/*
 * Specializes DebugBattle for the skill test, but each override here only forwards to the base
 * implementation, so its behaviour matches DebugBattle.
 */
using UnityEngine;

public class DebugSkillBattle : DebugBattle
{
    protected override void AwakeScene()
    {
        base.AwakeScene();
    }

    protected override void StartScene()
    {
        base.StartScene();
    }

    // Update is called once per frame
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
