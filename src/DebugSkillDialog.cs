/*
 * Provides a four-digit number picker for choosing a skill ID. Init must run first to supply the
 * parent, atlas and GUI manager. CreateDialog then builds the dialog, four up/down button pairs
 * and four digit labels, and shows the starting ID. Each button press changes tmpInput by a power
 * of ten, redraws the digits and looks the skill up to show its name. GetValue returns the current
 * number, and RemoveDialog destroys the created objects.
 */
using UnityEngine;

public class DebugSkillDialog : MonoBehaviour
{
    private GameObject parent;
    private UIAtlas atlas;

    private GUIManager guiMng;

    private GameObject dialog;
    private UILabel[] idLabel;
    private UILabel skillName;
    private UILabel skillWarning;

    /// <summary>
    /// The number being edited. The touch handlers keep it within 0–9999, while SetValue stores
    /// whatever it is given.
    /// </summary>
    private int tmpInput;

    public void Init( GameObject parent, UIAtlas atlas, GUIManager guiMng )
    {
        this.parent = parent;
        this.atlas = atlas;
        this.guiMng = guiMng;
    }

    public void CreateDialog( int id )
    {
        dialog = guiMng.CreateObject( "SkillDialog", parent );

        CreateButton();
        CreateLabel();
        SetValue( id );
    }
    /// <summary>
    /// Each part is null-checked, so this can run before CreateDialog.
    /// </summary>
    public void RemoveDialog()
    {
        if(idLabel != null)
        {
            for( int i = 0; i < idLabel.Length; i++ )
            {
                Destroy( idLabel[i].gameObject );
                idLabel[i] = null;
            }

            idLabel = null;
        }


        if(skillName != null)
        {
            Destroy( skillName.gameObject );
        }

        if(skillWarning != null)
        {
            Destroy( skillWarning.gameObject );
        }

        if( dialog != null )
        {
            Destroy( dialog );
        }
    }

    public int GetValue()
    {
        return tmpInput;
    }

    public void SetValue( int id )
    {
        tmpInput = id;

        SetDialogNumber( tmpInput );
    }

    //ボタン生成
    private void CreateButton()
    {
        GameObject obj;

        // Pair i controls digit i, counted from the ones place. The digit index is appended to the
        // button name and parsed back in TouchUp and TouchDown. Columns step 100 units to the
        // left, from x=105 for ones to x=-195 for thousands.
        for( int i = 0; i < 4; i++ )
        {
            obj = guiMng.CreateButton( "Up" + i, dialog, this.gameObject, "TouchUp", atlas, "btn05", "btn07", string.Empty );
            obj.transform.localPosition = new Vector3( 105 - (i * 100),5,5 );

            obj = guiMng.CreateButton( "Down" + i, dialog, this.gameObject, "TouchDown", atlas, "btn06", "btn08", string.Empty );
            obj.transform.localPosition = new Vector3( 105 - (i * 100), -125, 5 );
        }
    }

    //テキスト生成
    private void CreateLabel()
    {
        idLabel = new UILabel[4];
        for( int i = 0; i < idLabel.Length; i++ )
        {
            idLabel[i] = guiMng.CreateLabel( "DialogID" + i, dialog, new Vector3( 138 - (i * 100), -86, 5 ), "0" );
            idLabel[i].transform.localScale = new Vector3( 60, 60, 1 );
        }

        skillName = guiMng.CreateLabel( "SkillName", dialog, new Vector3( 0, -220, 40.5f ), "なし" );
        skillWarning = guiMng.CreateLabel( "SkillName", dialog, new Vector3( 0, -250, 40.5f ), "なし" );
    }

    //上ボタンを押した時の処理
    private void TouchUp( GameObject obj )
    {
        // "Up" is two characters, so the rest of the name is the digit index; for "Up2", pos is 2
        // and tmp becomes 100.
        int pos = int.Parse( obj.name.Substring( 2 ) );

        int tmp = 1;
        for( int i = 0; i < pos; i++ )
        {
            tmp *= 10;
        }

        tmpInput += tmp;

        // Overflow clamps instead of wrapping; for example, 9950 + 100 = 10050 becomes 9999.
        if( 10000 <= tmpInput )
        {
            tmpInput = 9999;
        }

        SetDialogNumber( tmpInput );
    }
    //下ボタンを押した時の処理
    private void TouchDown( GameObject obj )
    {
        // "Down" is four characters, so Substring(4) gives the digit index.
        int pos = int.Parse( obj.name.Substring( 4 ) );

        int tmp = 1;

        for( int i = 0; i < pos; i++ )
        {
            tmp *= 10;
        }

        tmpInput -= tmp;

        // Underflow clamps to zero; for example, 30 − 100 becomes 0.
        if( tmpInput < 0 )
        {
            tmpInput = 0;
        }

        SetDialogNumber( tmpInput );
    }

    //スキルIDを戻してスキルの名前を取得
    private void SetDialogNumber( int tmp )
    {

        int input = tmp;

        // Label 0 gets the ones digit and label 3 the thousands digit, drawn leftmost at x=-162;
        // for example, 1234 gives "4", "3", "2", "1". Digits above the thousands place are
        // dropped.
        for( int i = 0; i < idLabel.Length; i++ )
        {
            idLabel[i].text = (input % 10).ToString();

            input /= 10;
        }

        SetSkillName( tmpInput );
    }

    private void SetSkillName( int tmp )
    {
        // An unknown ID shows "なし" and hides the warning. For a known skill, the warning label is
        // visible only when bit value 4 is set in useFlag.
        SkillData.Info skill = SkillData.GetSkill( tmp );

        if(skill != null)
        {
            skillName.text = "スキル名: " + skill.Name;
            if( (skill.useFlag & 4) != 0 )
            {
                VersionUtility.SetActive( skillWarning.gameObject, true );
            }
            else
            {
                VersionUtility.SetActive( skillWarning.gameObject, false );
            }
        }
        else
        {
            VersionUtility.SetActive( skillWarning.gameObject, false );
            skillName.text = "なし";
        }
    }
}
