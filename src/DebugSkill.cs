/*
 * Runs a debug skill-test scene by swapping sub-scenes in and out of this object. On the first
 * update after AwakeScene it creates the battle sub-scene and the monster-selection sub-scene, and
 * links them to each other. DoSkillTest replaces the monster selection with the skill selection
 * once the battle is ready. BackSelectMonster reverses that swap and refills the selection from
 * the battle's current values. ShowTestResult and RemoveResult add and drop the result panel.
 * DestroyScene removes whichever sub-scenes are still held, so every removal elsewhere also clears
 * its field.
 */
using UnityEngine;

public class DebugSkill : DebugTestBase
{
    public enum Phase{
        Stop_e = 0,
        Load_e,
        Idle_e,
        Exit_e
    }
    /// <summary>
    /// Holds Stop_e until AwakeScene sets Load_e; UpdateScene moves it to Idle_e after one pass, so
    /// the Load_e setup runs only once.
    /// </summary>
    private Phase phase;

    private DebugSkillBattle battle;                        //バトルクラス
    private DebugMonsterSelect monsterSelect;       //モンスター選択クラス
    private DebugSkillSelect skillSelect;           //攻撃設定クラス
    private DebugSkillResult skillResult;           //テスト結果クラス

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
            case Phase.Load_e:
                //バトルシーンの生成
                battle = entrySubScene<DebugSkillBattle>(base.gameObject);
                battle._parent = this;
                battle.LoadBattle();

                //モンスター選択クラスの生成
                monsterSelect = entrySubScene<DebugMonsterSelect>(base.gameObject);
                // The battle and the selection refer to each other in both directions;
                // BackSelectMonster repeats this wiring whenever it recreates the selection.
                battle._receiverSelect = monsterSelect;
                monsterSelect.receiver = battle;

                phase = Phase.Idle_e;
                break;
            case Phase.Idle_e:
                break;
        }
    }

    protected override void DestroyScene()
    {
        // Only sub-scenes still referenced are removed; fields cleared after an earlier removal
        // are skipped here.
        if( battle != null )
        {
            removeSubScene( battle );
        }

        if( monsterSelect != null )
        {
            removeSubScene( monsterSelect );
        }
        if( skillSelect != null )
        {
            removeSubScene( skillSelect );
        }
        if( skillResult != null )
        {
            removeSubScene( skillResult );
        }
    }

    protected void DialogOnClick( DialogBoxBase instance, string key, int buttonIdx )
    {

    }

    //スキルテスト開始処理
    private void DoSkillTest()
    {
        //敵モンスターか味方モンスターのリーダーが設定されているか
        if( battle.CheckReady() == true)
        {
            //モンスター情報の取得
            int[] heroLeader = monsterSelect.GetHeroLeader();
            // Leaders and levels must be read before the selection sub-scene is removed a few
            // steps below.
            int[] enemyLeader = monsterSelect.GetEnemyLeader();

            int[] heroLevel = monsterSelect.GetHeroLevel();
            int[] enemyLevel = monsterSelect.GetEnemyLevel();

            //設定を受け取ったら、モンスター選択クラを削除
            removeSubScene( monsterSelect );
            // Clearing the field keeps DestroyScene from removing the same sub-scene a second
            // time.
            monsterSelect = null;

            //攻撃選択クラスの生成
            skillSelect = entrySubScene<DebugSkillSelect>(base.gameObject);
            skillSelect.battle = battle;
            battle._testSelect = skillSelect;
            //スキルを選ぶためのモンスターボタンの生成と
            //モンスターのアイコンを生成
            int[] heroID = battle.GetHeroID();
            int[] enemyID = battle.GetEnemyID();

            // Builds one ID list with heroes in slots 0–4 and enemies in slots 5–9; for example,
            // enemyID[2] lands in monsterID[7]. The loop copies exactly five entries per side.
            uint[] monsterID = new uint[heroID.Length + enemyID.Length];
            for( int i = 0; i < 5; i++ )
            {
                monsterID[i] = (uint)heroID[i];
                monsterID[5 + i] = (uint)enemyID[i];
            }
            skillSelect.SetVisibleBtn( heroID, enemyID );

            battle.LoadIcon( monsterID );

            //モンスターのステータス情報をセット
            battle.SetMonsterStatus( heroLevel, enemyLevel,heroLeader, enemyLeader );
        }
        else
        {
            // If the battle is not ready, the selection stays in place and a dialog keyed
            // "appointmentSetEnemyAndFriend" is shown; its click handler, DialogOnClick, does
            // nothing.
            sceneDialogBox("appointmentSetEnemyAndFriend", DialogOnClick);
        }
    }

    //選択に戻る
    private void BackSelectMonster()
    {
        removeSubScene( skillSelect );
        skillSelect = null;

        monsterSelect = entrySubScene<DebugMonsterSelect>(base.gameObject);
        monsterSelect.receiver = battle;
        battle._receiverSelect = monsterSelect;

        // The new selection is refilled with the battle's current IDs, levels and background, so
        // the earlier choices reappear.
        monsterSelect.SetMonsterID( battle.GetHeroID(), battle.GetEnemyID() );
        monsterSelect.SetMonsterLevel( battle.GetHeroLevel(), battle.GetEnemyLevel() );
        monsterSelect.SetBackGroundID( battle.GetBGID() );
    }

    //結果を消去
    public void RemoveResult()
    {
        removeSubScene( skillResult );
        // Clearing the field lets DestroyScene skip the result panel once it has been removed.
        skillResult = null;
    }

    //結果画面を生成
    public override void ShowTestResult()
    {
        // The result panel is created under the battle object rather than this one, and is handed
        // to the skill selection so that it can reach the panel.
        skillResult = entrySubScene<DebugSkillResult>( battle );

        skillSelect.result = skillResult;
    }

}
