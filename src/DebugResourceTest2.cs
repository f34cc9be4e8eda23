/*
 * Debug scene that runs a battle sub-scene alongside one selector sub-scene at a time. On its
 * first update it creates the battle and a monster selector and links them to each other. The
 * Do*Test methods swap the monster selector for a skill, motion, effect or specific selector once
 * the battle reports it is ready. BackSelectMonster reverses that swap and refills the new monster
 * selector from the battle's state. ShowTestResult attaches a result sub-scene to whichever
 * selector is active, and DestroyScene removes every sub-scene still held.
 */
using UnityEngine;

//
// リソース確認2
//
public class DebugResourceTest2 : DebugTestBase
{
  /// <summary>
  /// UpdateScene handles only Load_e and Idle_e.
  /// </summary>
  public enum Phase : int
  {
    Stop_e = 0, // 停止
    
    Load_e,   // ロード
    
    Idle_e, //IDLE
    Exit_e,
  };
  private Phase phase;
	
  private DebugResourceTest2Battle         _battle;
  private DebugMonsterSelect              _monsterSelect;
  private DebugResourceTest2SkillSelect    _skillSelect;
  private DebugResourceTest2EffectSelect   _effectSelect;
  private DebugResourceTest2MotionSelect   _motionSelect;
  private DebugResourceTest2SpecificSelect _specificSelect;
  /// <summary>
  /// Created by ShowTestResult and removed by RemoveResult or DestroyScene.
  /// </summary>
  private DebugResourceTest2Result _resourceTest2Result;

  protected override void AwakeScene()
  {
    phase = Phase.Load_e;
  }

  protected override void StartScene()
  {
  }

  protected override void UpdateScene()
  {
    switch( phase ){
    // Runs once. The battle is created first so that the monster selector can be linked to it in
    // both directions.
    case Phase.Load_e:
      _battle         = entrySubScene<DebugResourceTest2Battle>( gameObject);
      _battle._parent = this;
      _battle.LoadBattle();
			
      _monsterSelect       = entrySubScene<DebugMonsterSelect>( gameObject);
      _battle._receiverSelect = _monsterSelect;
      _monsterSelect.receiver = _battle;
      phase = Phase.Idle_e;
      break;
    case Phase.Idle_e:
      break;
    }
  }

  /// <summary>
  /// Removes each sub-scene that is still set and clears its field.
  /// </summary>
  protected override void DestroyScene()
  {
    if( _battle != null )
    {
      removeSubScene( _battle);
      _battle = null;
    }
    if( _monsterSelect != null )
    {
      removeSubScene( _monsterSelect);
      _monsterSelect = null;
    }
    if( _skillSelect != null )
    {
      removeSubScene( _skillSelect);
      _skillSelect = null;
    }
    if( _effectSelect != null )
    {
      removeSubScene( _effectSelect);
      _effectSelect = null;
    }
    if( _motionSelect != null)
    {
      removeSubScene( _motionSelect);
      _motionSelect = null;
    }
    if( _specificSelect != null)
    {
      removeSubScene( _specificSelect);
      _specificSelect = null;
    }
    if( _resourceTest2Result != null)
    {
      removeSubScene( _resourceTest2Result);
      _resourceTest2Result = null;
    }
  }

  /// <summary>
  /// Callback passed to sceneDialogBox; it does nothing with the button pressed.
  /// </summary>
  protected void DialogOnClick( DialogBoxBase instance, string key, int buttonIdx)
  {
  }

  /// <summary>
  /// Leaders and levels are read before the monster selector is removed, because the selector is
  /// gone after that.
  /// </summary>
  private void DoSkillTest()
  {
    if( _battle.CheckReady() )
    {
      int[] heroLeader    = _monsterSelect.GetHeroLeader();
      int[] enemyLeader   = _monsterSelect.GetEnemyLeader();
      int[] heroLevel     = _monsterSelect.GetHeroLevel();
      int[] enemyLevel    = _monsterSelect.GetEnemyLevel();

      removeSubScene( _monsterSelect);
      _monsterSelect = null;
      _skillSelect = entrySubScene<DebugResourceTest2SkillSelect>( gameObject);
      _skillSelect.battle = _battle;
      _battle._testSelect = _skillSelect;
      int i;
      int[] heroID  = _battle.GetHeroID();
      int[] enemyID = _battle.GetEnemyID();
 
      // IDs 0 to 4 are filled from heroID and IDs 5 to 9 from enemyID, so icons load heroes first.
      uint[] ids = new uint[heroID.Length + enemyID.Length];
      for( i = 0; i < 5; i ++ )
    	{
        ids[i]  = (uint)heroID[i];
      }
      for( i = 0; i < 5; i ++ )
    	{
        ids[5 + i]  = (uint)enemyID[i];
      }
      _skillSelect.SetVisibleBtn( heroID, enemyID );
      _battle.LoadIcon(ids);
      _battle.SetMonsterStatus( heroLevel, enemyLevel, heroLeader, enemyLeader);
    }else{
      // Shown when the battle is not yet ready; no selector is swapped.
      sceneDialogBox("appointmentSetEnemyAndFriend", DialogOnClick);
    }
  }
	
  /// <summary>
  /// Same sequence as DoSkillTest, but it sets up the motion selector.
  /// </summary>
  private void DoMotionTest()
  {
    if( _battle.CheckReady() )
    {
	    int[] heroLeader    = _monsterSelect.GetHeroLeader();
	    int[] enemyLeader   = _monsterSelect.GetEnemyLeader();
	    int[] heroLevel     = _monsterSelect.GetHeroLevel();
	    int[] enemyLevel    = _monsterSelect.GetEnemyLevel();
	   
	    removeSubScene( _monsterSelect);
	    _monsterSelect    = null;
      _motionSelect     = entrySubScene<DebugResourceTest2MotionSelect>( gameObject);
      _motionSelect.battle = _battle;
      _battle._testSelect = _motionSelect;
	    int i;
	    int[] heroID  = _battle.GetHeroID();
	    int[] enemyID = _battle.GetEnemyID();
	    
	    uint[] ids = new uint[heroID.Length + enemyID.Length];
	    for( i = 0; i < 5; i ++ )
	    {
	      ids[i]  = (uint)heroID[i];
	    }
	    for( i = 0; i < 5; i ++ )
	    {
	      ids[5 + i]  = (uint)enemyID[i];
	    }
	    _motionSelect.SetVisibleBtn( heroID, enemyID );
	    _battle.LoadIcon(ids);
      _battle.SetMonsterStatus( heroLevel, enemyLevel, heroLeader, enemyLeader);
    }else{
      sceneDialogBox("appointmentSetEnemyAndFriend", DialogOnClick);
    }
  }
	
  /// <summary>
  /// Same sequence as DoSkillTest, but it sets up the effect selector.
  /// </summary>
  private void DoEffectTest()
  {
    if( _battle.CheckReady() )
    {
      int[] heroLeader    = _monsterSelect.GetHeroLeader();
      int[] enemyLeader   = _monsterSelect.GetEnemyLeader();
      int[] heroLevel     = _monsterSelect.GetHeroLevel();
      int[] enemyLevel    = _monsterSelect.GetEnemyLevel();
     
      removeSubScene( _monsterSelect);
      _monsterSelect    = null;
      _effectSelect     = entrySubScene<DebugResourceTest2EffectSelect>( gameObject);
      _effectSelect.battle = _battle;
      _battle._testSelect = _effectSelect;
      int i;
      int[] heroID  = _battle.GetHeroID();
      int[] enemyID = _battle.GetEnemyID();
      
      uint[] ids = new uint[heroID.Length + enemyID.Length];
      for( i = 0; i < 5; i ++ )
      {
        ids[i]  = (uint)heroID[i];
      }
      for( i = 0; i < 5; i ++ )
      {
        ids[5 + i]  = (uint)enemyID[i];
      }
      _effectSelect.SetVisibleBtn( heroID, enemyID );
      _battle.LoadIcon(ids);
      _battle.SetMonsterStatus( heroLevel, enemyLevel, heroLeader, enemyLeader);
    }else{
      sceneDialogBox("appointmentSetEnemyAndFriend", DialogOnClick);
    }
  }
	
  /// <summary>
  /// Same sequence as DoSkillTest, but it sets up the specific selector.
  /// </summary>
  private void DoSpecificTest()
  {
	if( _battle.CheckReady() )
	{
      int[] heroLeader    = _monsterSelect.GetHeroLeader();
      int[] enemyLeader   = _monsterSelect.GetEnemyLeader();
      int[] heroLevel     = _monsterSelect.GetHeroLevel();
      int[] enemyLevel    = _monsterSelect.GetEnemyLevel();

      removeSubScene( _monsterSelect);
      _monsterSelect      = null;
      _specificSelect     = entrySubScene<DebugResourceTest2SpecificSelect>( gameObject);
      _specificSelect.battle = _battle;
      _battle._testSelect = _specificSelect;
      int i;
      int[] heroID  = _battle.GetHeroID();
      int[] enemyID = _battle.GetEnemyID();
     
      uint[] ids = new uint[heroID.Length + enemyID.Length];
      for( i = 0; i < 5; i ++ )
      {
        ids[i]  = (uint)heroID[i];
      }
      for( i = 0; i < 5; i ++ )
      {
        ids[5 + i]  = (uint)enemyID[i];
      }
      _specificSelect.SetVisibleBtn( heroID, enemyID );
      _battle.LoadIcon(ids);
      _battle.SetMonsterStatus( heroLevel, enemyLevel, heroLeader, enemyLeader);
	}else{
      sceneDialogBox("appointmentSetEnemyAndFriend", DialogOnClick);
	}
  }
	
  /// <summary>
  /// Removes any test selector and rebuilds the monster selector. It restores the IDs, levels and
  /// background from the battle so earlier choices are kept.
  /// </summary>
  private void BackSelectMonster()
  {
    if( _skillSelect != null )
    {
      removeSubScene( _skillSelect);
      _skillSelect = null;
    }
    if( _effectSelect != null )
    {
      removeSubScene( _effectSelect);
      _effectSelect = null;
    }
    if( _motionSelect != null)
    {
      removeSubScene( _motionSelect);
      _motionSelect = null;
    }
    if( _specificSelect != null)
    {
      removeSubScene( _specificSelect);
      _specificSelect = null;
    }
    _monsterSelect          = entrySubScene<DebugMonsterSelect>( gameObject);
    _monsterSelect.receiver = _battle;
    _battle._receiverSelect = _monsterSelect;
    _monsterSelect.SetMonsterID( _battle.GetHeroID(), _battle.GetEnemyID());
    _monsterSelect.SetMonsterLevel( _battle.GetHeroLevel(), _battle.GetEnemyLevel());
    _monsterSelect.SetBackGroundID( _battle.GetBGID());
  }

  public void RemoveResult()
  {
		if( _resourceTest2Result != null )
		{
			removeSubScene( _resourceTest2Result);
			_resourceTest2Result = null;
		}
  }

  /// <summary>
  /// The result sub-scene is created under the battle. The selectors are checked in the order
  /// skill, effect, motion, specific, and the first non-null one receives the result. If none is
  /// set, an error is logged and the editor is paused with Debug.Break.
  /// </summary>
  public override void ShowTestResult()
  {
		_resourceTest2Result = entrySubScene<DebugResourceTest2Result>( _battle);
		
		if( _skillSelect != null )
		{
  		_skillSelect.result = _resourceTest2Result;
		}
		else
		if( _effectSelect != null )
		{
			_effectSelect.result = _resourceTest2Result;
		}
		else
		if( _motionSelect != null )
		{
			_motionSelect.result = _resourceTest2Result;
		}
		else
		if( _specificSelect != null )
		{
			_specificSelect.result = _resourceTest2Result;
		}
		else
		{
			Debug.LogError("セレクタが存在しません。");
			Debug.Break();
		}
  }
}
