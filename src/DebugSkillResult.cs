/*
 * Displays one monster's stats and how its skill-test damage was worked out, as a debug panel.
 * AwakeScene loads the atlas and builds the labels from a fixed layout. StartScene fetches the
 * battle through getIO, which VisiblePlayer and VisibleEnemy depend on. Those two methods pick a
 * hero or enemy model by index. They fill status1 with attribute, role markers, HP, attack and
 * defence, status2 with the damage formula, and heroDefence with the party-wide defence breakdown.
 * Which figures appear depends on whether the skill group is Hero or Enemy, and on whether the
 * model is the skill user or a target.
 */
using UnityEngine;

public class DebugSkillResult : SceneBase
{

    enum Atlas
    {
        Tex01_e = 0,
        Max_e
    }

    public enum Phase{
        Stop_e = 0,
        Load_e,
        Idle_e,
        Exit_e
    }
    private Phase phase;

    private DebugSkillBattle battleQuest;
    private GameObject ui;
    private UILabel monsName;
    private UILabel status1;
    private UILabel status2;
    private UILabel heroDefence;

    /// <summary>
    /// A one-slot atlas array indexed by Atlas.Tex01_e and passed to the layout builder.
    /// </summary>
    private UIAtlas[] atlas = new UIAtlas[1];

    /// <summary>
    /// CreateUI finds these parts by name under "uiOffset/", so a renamed entry here must also be
    /// renamed there.
    /// </summary>
    private static readonly UILayoutBuilder.UIPartsItem[] m_debugUIParts =
    {
		new UILayoutBuilder.UIPartsSliced("ResultBG", 0f, 428f, 50f, -1, 0, "Background", 640, 350),
		new UILayoutBuilder.UIPartsText("MonsName", 8f, 430f, 40f, 0, Color.white, "上のボタンで表示したいモンスターを選んでください"),
		new UILayoutBuilder.UIPartsText("ResultStatus1", 8f, 454f, 40f, 0, Color.white, string.Empty),
		new UILayoutBuilder.UIPartsText("ResultStatus2", 8f, 650f, 40f, 0, Color.white, string.Empty),
		new UILayoutBuilder.UIPartsText("ResultHeroDefence",8f,535f,40f,0,Color.white,string.Empty)
	};

    protected override void AwakeScene()
    {
        // The atlas is loaded before CreateUI because the layout builder reads this array.
        atlas[0] = _resMng.LoadAtlas( "DebugTex01" );

        CreateUI();

        phase = Phase.Load_e;
    }
    protected override void StartScene()
    {
        // battleQuest is set here rather than in AwakeScene; the Visible methods and every string
        // builder below dereference it.
        battleQuest = getIO<DebugSkillBattle>();
    }
    protected override void UpdateScene()
    {
        // No loading work is done here; Load_e simply becomes Idle_e on the first update.
        switch( phase ){
            case Phase.Load_e:
                phase = Phase.Idle_e;
                break;
            case Phase.Idle_e:
                break;
        }
    }

    protected override void DestroyScene()
    {
        if(ui != null)
        {
            Destroy( ui );
        }
    }

    private void CreateUI()
    {
		var builder = new UILayoutBuilder();
		ui = builder.buildUILayout( m_debugUIParts, atlas, this.gameObject );

        // Each lookup expects the builder to place the parts under a child named "uiOffset". The
        // scale sets the text size: 24 for most labels, 18 for heroDefence.
        monsName = ui.transform.Find( "uiOffset/MonsName" ).GetComponent<UILabel>();
        monsName.transform.localScale = new Vector3( 24, 24, 1 );

        status1 = ui.transform.Find( "uiOffset/ResultStatus1" ).GetComponent<UILabel>();
        status1.transform.localScale = new Vector3( 24, 24, 1 );
        status2 = ui.transform.Find( "uiOffset/ResultStatus2" ).GetComponent<UILabel>();
        status2.transform.localScale = new Vector3( 24, 24, 1 );

        heroDefence = ui.transform.Find( "uiOffset/ResultHeroDefence" ).GetComponent<UILabel>();
        heroDefence.transform.localScale = new Vector3( 18, 18, 1 );
    }

    public void VisiblePlayer( int num )
    {
        MonsterModel model = battleQuest.GetHeroMonsterModel( num );
        if( model != null )
        {
            // Index 4 is labelled as the friend; indices 0–3 become Player1–Player4, so num 0
            // gives "Player1:". A null model leaves all labels unchanged.
            monsName.text = (num == 4) ? "Friend:" : "Player" + (num + 1) + ":";
            monsName.text += MonsterData.GetMonster( model.ID ).Name;

            SetStatus1Label( model );
        }
    }

    public void VisibleEnemy( int num )
    {
        MonsterModel model = battleQuest.GetEnemyMonsterModel( num );
        if( model != null )
        {
            // Enemies are numbered from 1 in the same way, so num 0 gives "Enemy1:".
            monsName.text = "Enemy" + (num + 1) + ":";
            monsName.text += MonsterData.GetMonster( model.ID ).Name;

            SetStatus1Label( model );
        }
    }

    private void SetStatus1Label( MonsterModel model )
    {
        if( model != null )
        {
            status1.text = "属性:" + ObneRixAttr.GetString( model.Attr );
            if( battleQuest.CheckSkillModel( model ) )
            {
                status1.text += "\nスキル発動者";
            }
            // The model is marked as a target whenever its HP differs from MaxHP.
            if( model.HP != model.MaxHP )
            {
                status1.text += "\n対象者";
            }
            status1.text += "\n" + CreateHPString( model );
            status1.text += "\n" + CreateAttackString( model );
            status1.text += "\n" + CreateDefenceString( model );
            // status2 and heroDefence are replaced on every call, so a view with no damage data
            // clears whatever was shown before.
            status2.text = CreateDamgeString(model);
            heroDefence.text = CreateHeroDefenceString( model );
        }
    }

    private void SetStatus2Label( MonsterModel model )
    {
        if( model != null )
        {
        }
    }

    //HPを表示用に出力
    private string CreateHPString(MonsterModel model)
    {
        // Shows three figures: current HP, MaxHP and MstMaxHP.
        return "HP:" + model.HP + "/" + model.MaxHP + "/" + model.MstMaxHP;
    }

    //攻撃力を表示用に出力
    private string CreateAttackString(MonsterModel model)
    {
        string str = string.Empty;

        switch( model.Group )
        {
            case MonsterModelData.PartyGroup.Hero_e:
                //スキルを使われない場合はダメージ計算をしない
                if( battleQuest.GetSkillGroup() == MonsterModelData.PartyGroup.Hero_e
                    && battleQuest.CheckSkillModel( model ) )
                {
                    //レアリティ込みと、スキルなしの物を表示する形にしておく
                    str = "攻撃力:" + ((uint)((float)model.Attack + ((float)model.Attack * model.damageData.notRanMagni) + model.damageData.addAttack)) + "/"
                        + ((uint)((float)model.Attack + ((float)model.Attack * model.damageData.notLNRMagni) + model.damageData.notLAddAttack)) + "/"
                        + model.Attack;
                }
                else
                {
                    str = "攻撃力:" + model.Attack;
                }
                break;
            case MonsterModelData.PartyGroup.Enemy_e:
                // When heroes hold the skill, an enemy shows its plain attack. Otherwise only the
                // enemy skill user gets the three figures, and any other enemy gets an empty
                // string.
                if( battleQuest.GetSkillGroup() == MonsterModelData.PartyGroup.Hero_e )
                {
                    str = "攻撃力:" + model.Attack;
                }
                else
                {
                    if( battleQuest.CheckSkillModel( model ) )
                    {
                        model.damageData.ShowInfo();
                        str = "攻撃力:" + ((uint)((float)model.Attack + ((float)model.Attack * model.damageData.notRanMagni) + model.damageData.addAttack)) + "/"
                            + ((uint)((float)model.Attack + ((float)model.Attack * model.damageData.notLNRMagni) + model.damageData.notLAddAttack)) + "/"
                            + model.Attack;
                    }
                }
                break;
        }
        return str;
    }

    //防御力を表示用に出力
    private string CreateDefenceString( MonsterModel model )
    {
        string str = string.Empty;
        switch( model.Group )
        {
            case MonsterModelData.PartyGroup.Hero_e:
                // A hero shows its plain defence when heroes hold the skill. When enemies hold it,
                // a targeted hero shows three figures taken from the hero damage data.
                if( battleQuest.GetSkillGroup() == MonsterModelData.PartyGroup.Hero_e )
                {
                    str = "防御力:" + model.Defense;
                }
                else
                {
                    DebugDamageData dmgData = battleQuest.GetHeroDamageData();
                    if( battleQuest.CheckSkillTargetModel( model ) )
                    {
                        // The model name is expected to carry a four-character prefix followed by
                        // its party index; a name ending in "2" reads defenceList[2] and
                        // notLDefenceList[2].
                        int pos = int.Parse( model.name.Substring( 4 ) );
                        str = "防御力:" + dmgData.defenceList[pos] + "/"
                            + dmgData.notLDefenceList[pos] + "/"
                            + model.Defense;
                    }
                    else
                    {
                        str = "防御力:" + model.Defense;
                    }
                }
                break;
            case MonsterModelData.PartyGroup.Enemy_e:
                if( battleQuest.GetSkillGroup() == MonsterModelData.PartyGroup.Hero_e )
                {
                    // When heroes hold the skill, every enemy shows Defense + Defense×addDMagni +
                    // addDefence; for example, 200 + 200×0.1 + 5 = 225. This is followed by the
                    // notL variant and the plain Defense.
                    str = "防御力:" + ((uint)((float)model.Defense + ((float)model.Defense * model.damageData.addDMagni)
                        + model.damageData.addDefence)) + "/"
                            + ((uint)((float)model.Defense + ((float)model.Defense * model.damageData.notLDMagni)
                        + model.damageData.notLAddDefence)) + "/"
                            + model.Defense;
                }
                else if( battleQuest.CheckSkillModel( model ) )
                {
                    str = "防御力:" + model.Defense;
                }
                break;
        }
        return str;
    }

    //味方ディフェンス出力
    private string CreateHeroDefenceString( MonsterModel model )
    {
        // Only heroes facing an enemy skill get this breakdown; every other case returns empty.
        if( model.Group != MonsterModelData.PartyGroup.Hero_e )
        {
            return string.Empty;
        }
        if( battleQuest.GetSkillGroup() == MonsterModelData.PartyGroup.Hero_e )
        {
            return string.Empty;
        }

        string str = string.Empty;
        DebugDamageData dmgData = battleQuest.GetHeroDamageData();

        // Only for a range-type skill, the per-hero defences are summed with the user defence and
        // divided by the monster count. For a list {100, 120}, the line reads "(100+120+ユーザー防御力) ÷
        // モンスター数=" followed by dmgData.defence.
        if( battleQuest.CheckTargetTypeRange() )
        {
            str += "\n味方全体防御力(パッシブあり):\n(";
            for( int n = 0; n < dmgData.defenceList.Length; n++ )
            {
                str += dmgData.defenceList[n];
                if(n == (dmgData.defenceList.Length - 1))
                {
                    str+= "+ユーザー防御力) ÷ モンスター数=" + dmgData.defence;
                }else
                {
                    str += "+";
                }
            }
            // The second block repeats the breakdown from the notL lists and ends with
            // notLDefence.
            str += "\n味方全体防御力(パッシブなし):\n(";
            for( int n = 0; n < dmgData.defenceList.Length; n++ )
            {
                str += dmgData.notLDefenceList[n];
                if( n == (dmgData.notLDefenceList.Length - 1) )
                {
                    str += "+ユーザー防御力) ÷ モンスター数=" + dmgData.notLDefence;
                }
                else
                {
                    str += "+";
                }
            }
        }
        return str;
    }

    //実際にモンスターが受けるダメージを表示用に出力
    private string CreateDamgeString(MonsterModel model)
    {
        string str = string.Empty;

        DebugDamageData dmgData = null;

        // Damage text appears only for a hero hit by an enemy skill, or for a targeted enemy hit
        // by a hero skill; every other case returns an empty string.
        switch( model.Group )
        {
            case MonsterModelData.PartyGroup.Hero_e:
                if( battleQuest.GetSkillGroup() == MonsterModelData.PartyGroup.Enemy_e )
                {
                    dmgData = battleQuest.GetHeroDamageData();
                    // Damage types not listed below leave the string empty.
                    switch( dmgData.damageType )
                    {
                        case 2:
                            // Type 2 prints ((attack + attack×addAMagni) + addAttack −
                            // defence×ran) × 1 × attrMagni, then the result, with ran shown to two
                            // decimals. A second block repeats the formula with the notL values
                            // and ends with notLDamage.
                            str = "((" + dmgData.attack + "+(" + dmgData.attack + "×"
                                + dmgData.addAMagni + ") + "
                                + dmgData.addAttack + ")-("
                                + dmgData.defence + "×" + dmgData.ran.ToString("F2") + "))×"
                                + 1f + "×"
                                + dmgData.attrMagni
                                + "\n=" + dmgData.damage;
                            str += "\n"
                                + "\n" + "((" + dmgData.attack + "+(" + dmgData.attack + "×"
                                + dmgData.notLAMagni + ") + "
                                + dmgData.notLAddAttack + ")-("
                                + dmgData.notLDefence + "×" + dmgData.ran.ToString("F2") + "))×"
                                + 1f + "×"
                                + dmgData.attrMagni
                                + "\n=" + dmgData.notLDamage;
                            break;
                        case 3:
                            // Type 3 ignores defence and shows only attack × attrMagni.
                            str = "(" + dmgData.attack + "×"
                                + dmgData.attrMagni
                                + ")\n="
                                + dmgData.damage;
                            break;
                        case 4:
                            // Type 4 shows the attack value as a percentage, followed by the
                            // damage.
                            str = "(割合" + dmgData.attack + "％)\n=" + dmgData.damage;
                            break;
                    }
                }
                break;
            case MonsterModelData.PartyGroup.Enemy_e:
                if( battleQuest.GetSkillGroup() == MonsterModelData.PartyGroup.Hero_e )
                {
                    if( battleQuest.CheckSkillTargetModel( model ) )
                    {
                        dmgData = model.damageData;
                        switch( dmgData.damageType )
                        {
                            case 2:
                                // On the enemy side, defence is also expanded as defence +
                                // defence×addDMagni + addDefence before it is scaled by ran. The
                                // second block keeps dmgData.defence but swaps in notLDMagni and
                                // notLAddDefence. Type 4 is not handled for enemies.
                                str = "((" + dmgData.attack + "+(" + dmgData.attack + "×"
                                    + dmgData.addAMagni + ") + "
                                    + dmgData.addAttack + ")-("
                                    + dmgData.defence + "+(" + dmgData.defence + "×"
                                    + dmgData.addDMagni + ") + "
                                    + dmgData.addDefence + ")×"
                                    + dmgData.ran.ToString("F2") + ")×"
                                    + 1f + "×"
                                    + dmgData.attrMagni
                                    + "\n=" + dmgData.damage;
                                str += "\n"
                                    + "\n" + "((" + dmgData.attack + "+(" + dmgData.attack + "×"
                                    + dmgData.notLAMagni + ") + "
                                    + dmgData.notLAddAttack + ")-("
                                    + dmgData.defence + "+(" + dmgData.defence + "×"
                                    + dmgData.notLDMagni + ") + "
                                    + dmgData.notLAddDefence + ")×"
                                    + dmgData.ran.ToString("F2") + ")×"
                                    + 1f + "×"
                                    + dmgData.attrMagni
                                    + "\n=" + dmgData.notLDamage;
                                break;
                            case 3:
                                str = "(" + dmgData.attack + "×"
                                    + dmgData.attrMagni
                                    + ")\n="
                                    + dmgData.damage;
                                break;
                        }
                    }
                }
                break;
        }

        return str;
    }
}
