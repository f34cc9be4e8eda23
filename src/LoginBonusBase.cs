/*
 * Holds the shared logic for login bonus screens. It applies a received reward to the local user
 * data, collects "next bonus" rewards into a BonusDialogData, and builds the bonus dialog from
 * that data. It also turns reward entries into stamp sheet cells and creates the sheet. A dialog
 * is built in a fixed order: the main text is set, then the first, second and monster reward rows
 * are filled. The rows that got content are ORed into a layout value, and adjustLayout then moves
 * the rows to match that combination.
 */
using UnityEngine;
using System.Collections.Generic;

public class LoginBonusBase : ModeQuestMenu
{
    #region Declaraion

    /**	タイトルシート関連定義	*/
    const string PATH_FIRST = "bonus_first";
    const string PATH_SECOND = "bonus_second";
    const string PATH_MONSTER = "bonus_monster";

    /**	モンスター所持数ダイアログ関連定義	*/
    const int MONSTER_ICON_X = 114;
    /// <summary>
    /// Icons sit 114 units apart, and the row is shifted left by 57 for each icon after the first,
    /// which keeps the row centred around x = 0 (see setBonusMonster).
    /// </summary>
    const int MONSTER_ICON_ADJUST_W = 57;
    const int MONSTER_ICON_Y = -48;

    /**	モンスター配置情報（ダイアログ）定義	*/
    const int MONSTER_NAME_Y = -134;
    /// <summary>
    /// For each displayed monster, the name label and its backing strip move down by 16, and the
    /// strip grows 42 units taller; these values are only applied when two or more monsters are
    /// shown.
    /// </summary>
    const int MONSTER_NAME_ADJUST_H = -16;
    const int MONSTER_NAMEBASE_Y = -135;
    const int MONSTER_NAMEBASE_W = 418;
    const int MONSTER_NAMEBASE_H = 3;
    const int MONSTER_NAMEBASE_ADJUST_H = 42;

    /**	報酬種別ビット	*/
    protected const int BONUS_FIRST  = 0x01;
    /// <summary>
    /// createBonusDialog ORs these bits together, and the result is cast directly to DialogLayout,
    /// so each bit combination must match the member with the same numeric value.
    /// </summary>
    protected const int BONUS_SECOND = 0x02;
    protected const int BONUS_MONSTER = 0x04;

    /**	モンスター表示数	*/
    protected const int MONSTER_MAX = 5;

    /** 報酬を出力するキー */
    protected readonly string[] bonusTypeKey = new string[7]
    {
        LoginBonusInfo.BonusType.GetTxtLibKey(LoginBonusInfo.BonusType.EXPAND),
        LoginBonusInfo.BonusType.GetTxtLibKey(LoginBonusInfo.BonusType.MONSTER),
        LoginBonusInfo.BonusType.GetTxtLibKey(LoginBonusInfo.BonusType.GOLD),
        LoginBonusInfo.BonusType.GetTxtLibKey(LoginBonusInfo.BonusType.PAID_PT),
        LoginBonusInfo.BonusType.GetTxtLibKey(LoginBonusInfo.BonusType.FREE_PT),
        LoginBonusInfo.BonusType.GetTxtLibKey(LoginBonusInfo.BonusType.GACHA_MEDAL),
        LoginBonusInfo.BonusType.GetTxtLibKey(LoginBonusInfo.BonusType.TICKET)
    };

    /**	ダイアログのレイアウト	*/
    [System.Flags]
    protected enum DialogLayout
    {
        /// <summary>
        /// The members are plain sequential values 0..7, not powers of two, yet each one equals the
        /// OR of the BONUS_ bits it describes: for example, Layout5_e = 5 = BONUS_FIRST |
        /// BONUS_MONSTER.
        /// </summary>
        None_e,
        Layout1_e,	// 報酬1
        Layout2_e,	// 報酬2
        Layout3_e,	// 報酬1と報酬2
        Layout4_e,	// 報酬3
        Layout5_e,	// 報酬1と報酬3
        Layout6_e,	// 報酬2と報酬3
        Layout7_e,	// 報酬1と報酬2と報酬3
    }

    /**	次回の報酬ダイアログ情報	*/
    protected class BonusDialogData
    {
        /// <summary>
        /// Only PAID_PT rewards fill the first key/value pair. EXPAND, GOLD, FREE_PT, TICKET and
        /// GACHA_MEDAL all write the second pair, so a later entry of these types overwrites an
        /// earlier one. Monster entries are appended to the list, and a pair left empty causes its
        /// row to be hidden.
        /// </summary>
        public string			dialogFirstKey = string.Empty;
        public string			dialogSecondKey = string.Empty;
        public string			dialogFirstValue = string.Empty;
        public string			dialogSecondValue = string.Empty;
        public List<MonsterData.Info>	dialogMonsterInfo = new List<MonsterData.Info>();
        public string			dialogMainText = string.Empty;
        public string			dialogDoneText = string.Empty;
    };

    #endregion     // Declaraion
    #region Base Process

    /** ゲーム内の値を更新する
    */
    protected void updateBonusData(LoginBonusInfo.BonusData bd)
    {
        // Adds the reward to the locally held user data so it matches the server without a
        // refetch. The int count is cast to uint before the addition. GACHA_MEDAL, TICKET and any
        // unlisted type leave the data unchanged.
        switch (bd.type) {
            case LoginBonusInfo.BonusType.EXPAND:
                UserData.MaxMonster += (uint)bd.count;
                break;

            case LoginBonusInfo.BonusType.MONSTER:
                if (bd.monster == null) {
                    break;
                }
                foreach (LoginBonusInfo.Monster m in bd.monster) {
                    // A monster without a uid cannot be registered as an owned monster, so it is
                    // skipped while the rest of the list is still added.
                    if (string.IsNullOrEmpty(m.uid)) {
                        continue;
                    }
                    UserMonsterData.Info info = new UserMonsterData.Info();
                    info.id = m.id;
                    info.uid = m.uid;
                    info.monsterId = (uint)m.monsterId;
                    UserMonsterData.AddMonsterData(info);
                }
                break;

            case LoginBonusInfo.BonusType.GOLD:
                UserData.info.money += (uint)bd.count;
                break;

            case LoginBonusInfo.BonusType.PAID_PT:
                UserData.info.paidPoint += (uint)bd.count;
                break;

            case LoginBonusInfo.BonusType.FREE_PT:
                UserData.info.freePoint += (uint)bd.count;
                break;

            case LoginBonusInfo.BonusType.GACHA_MEDAL:
                break;

            case LoginBonusInfo.BonusType.TICKET:
                break;
        }
    }

    /** ダイアログ作成
    */
    protected DialogBase createBonusDialog(string dialogKey, DialogBoxBase.OnFinish finishDelegate, BonusDialogData bdd)
    {
        DialogBase dialog = sceneDialogBox(dialogKey, finishDelegate, null, new string[] { string.Empty });
        if (null == dialog || bdd == null) {
            return null;
        }

        GameObject work = dialog.AdditionalObject;
        if (null != work) {
            Transform abt_root = work.transform;
            sceneSetLayer(work, work.layer);

            UILabel label = findComponent<UILabel>(abt_root, "string1");
            if (null != label) {
                label.text = bdd.dialogMainText;
            }

            // The rows must be filled before adjustLayout runs, because the layout bits come from
            // their return values. For example, a paid point reward plus monsters gives 1 | 4 = 5,
            // which selects Layout5_e; a row with no content returns false and contributes no bit.
            int layout = 0;
            if (setBonusText(abt_root, PATH_FIRST, bdd.dialogFirstKey, bdd.dialogFirstValue)) {
                layout |= BONUS_FIRST;
            }
            if (setBonusText(abt_root, PATH_SECOND, bdd.dialogSecondKey, bdd.dialogSecondValue)) {
                layout |= BONUS_SECOND;
            }
            if (setBonusMonster(abt_root, PATH_MONSTER, bdd.dialogMonsterInfo)) {
                layout |= BONUS_MONSTER;
            }

            // The full list count is passed on, including any null entries; adjustLayout clamps it
            // to MONSTER_MAX only in the monster-only layout.
            if (bdd.dialogMonsterInfo != null) {
                adjustLayout(abt_root, layout, bdd.dialogMonsterInfo.Count);
            } else {
                adjustLayout(abt_root, layout);
            }

            label = findComponent<UILabel>(abt_root, "string4");
            if (null != label) {
                label.text = bdd.dialogDoneText;
            }
        }

        return dialog;
    }

    /** ダイアログデータを設定する
    */
    protected void setBonusDialogData(BonusDialogData bdd, LoginBonusInfo.BonusData bd)
    {
        // Sorts one reward entry into the dialog data. Calling this for every entry of a bonus
        // merges them into the same BonusDialogData, and a null argument makes the call do
        // nothing.
        if (bd == null || bdd == null) {
            return;
        }
        switch (bd.type) {
            case LoginBonusInfo.BonusType.EXPAND:
            case LoginBonusInfo.BonusType.GOLD:
            case LoginBonusInfo.BonusType.FREE_PT:
            case LoginBonusInfo.BonusType.TICKET:
                // bonusTypeKey stores the text key of each type in type-code order starting at
                // EXPAND, so type - 1 is the index: EXPAND (1) reads index 0 and TICKET (7) reads
                // index 6.
                bdd.dialogSecondKey = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.LoginBonusLib, bonusTypeKey[bd.type-1]);
                bdd.dialogSecondValue = bd.count.ToString();
                break;

            case LoginBonusInfo.BonusType.PAID_PT:
                bdd.dialogFirstKey = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.LoginBonusLib, bonusTypeKey[bd.type-1]);
                bdd.dialogFirstValue = bd.count.ToString();
                break;

            case LoginBonusInfo.BonusType.GACHA_MEDAL:
                // A medal reward shows the ticket's own name when its id resolves through
                // GachaList; otherwise it falls back to the generic medal text.
                Gacha.Ticket ticket = null;
                int cnt = bd.count;
                if (bd.ticket != null) {
                    ticket = GachaList.GetGachaTicket(bd.ticket.ticketId);
                }
                string typeStr;
                if (ticket != null) {
                    typeStr = ticket.Name;
                } else {
                    typeStr = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.LoginBonusLib, bonusTypeKey[bd.type-1]);
                }
                bdd.dialogSecondKey = typeStr;
                bdd.dialogSecondValue = cnt.ToString();
                break;

            case LoginBonusInfo.BonusType.MONSTER:
                // Each monster id is looked up and appended as it is, so repeated MONSTER rewards
                // add up. setBonusMonster later ignores any null entries.
                if (bdd.dialogMonsterInfo != null && bd.monster != null) {
                    foreach (LoginBonusInfo.Monster m in bd.monster) {
                        MonsterData.Info info = MonsterData.GetMonster((uint)m.monsterId);
                        bdd.dialogMonsterInfo.Add(info);
                    }
                }
                break;
        }
    }

    /** モンスター以外の情報をダイアログに設定
    */
    protected bool setBonusText(Transform root, string objectName, string bonusKey, string bonusValue)
    {
        // Fills the "key" and "value" labels under the named child node. It returns true only when
        // the node exists and both strings are non-empty; if the node exists but a string is
        // empty, the node is deactivated so no blank row is shown.
        Transform bonusRoot = (null != root) ? root.Find(objectName) : null;
        if (null == bonusRoot) {
            return false;
        }
        if (string.IsNullOrEmpty(bonusKey) || string.IsNullOrEmpty(bonusValue)) {
            if (null != bonusRoot) {
                VersionUtility.SetActive(bonusRoot.gameObject, false);
            }
            return false;
        }

        UILabel label = findComponent<UILabel>(bonusRoot, "key");
        if (null != label) {
            label.text = bonusKey;
        }
        label = findComponent<UILabel>(bonusRoot, "value");
        if (null != label) {
            label.text = bonusValue;
        }

        return true;
    }

    /** モンスターをダイアログに設定
     * @return モンスター表示でtrue
     */
    protected bool setBonusMonster(Transform root, string objectName, List<MonsterData.Info> bonusMonsterInfoList)
    {
        // Shows up to MONSTER_MAX monsters under the named node: it centres the icons, lists the
        // names one per line, attaches a monster frame to each icon and hides unused icons. It
        // returns false, and hides the node, when no non-null monster is in the list.
        Transform monsterRoot = (null != root) ? root.Find(objectName) : null;
        bool ret = false;
        if (null == monsterRoot || bonusMonsterInfoList == null) {
            return false;
        }

        UILabel label;

        // The icon slots are children named "icon0" to "icon4". A slot that is missing stays null
        // and is skipped everywhere below.
        Transform[] icon = new Transform[MONSTER_MAX];
        for (int i = 0; i < icon.Length; i++) {
            icon[i] = monsterRoot.Find("icon" + i);
        }

        // アイコンの位置をずらす
        if (bonusMonsterInfoList.Count > 0) {
            // Only as many icons as there are monsters are centred, capped at 5. For example, with
            // 3 monsters x = 114*i - 57*2 gives -114, 0 and 114; with 1 monster it gives 0.
            int icon_num = (bonusMonsterInfoList.Count > icon.Length)? icon.Length : bonusMonsterInfoList.Count;
            for (int i = 0; i < icon_num; ++ i) {
                if (icon[i] != null) {
                    icon[i].localPosition = new UnityEngine.Vector3(MONSTER_ICON_X * i - MONSTER_ICON_ADJUST_W * (icon_num - 1), MONSTER_ICON_Y, -1);
                }
            }
        }

        int cnt = 0;
        // cnt advances for null entries too, so a null entry uses up an icon slot and counts
        // toward the limit of 5. Names are joined with newlines, and the first shown name replaces
        // any previous label text.
        foreach (MonsterData.Info info in bonusMonsterInfoList) {
            if (cnt >= MONSTER_MAX) {
                break;
            }
            if (info != null) {
                label = findComponent<UILabel>(monsterRoot, "name");
                if (null != label) {
                    if (cnt == 0) {
                        label.text = info.Name;
                    } else {
                        label.text = label.text + "\n" + info.Name;
                    }
                }

                // The frame is created under the slot's parent and anchored to that slot; its
                // button is turned off, so the icon only displays the monster.
                if (cnt < icon.Length && icon[cnt] != null) {
                    MonsterFrame frame =
                        Singleton<GUIManager>.GetInstance().CreateMonsterFrameForDialog(icon[cnt].parent, icon[cnt]);
                    frame.ActiveButton = false;
                    frame.MonsterInfo = info;
                }

                ret = true;
            }
            cnt ++;
        }

        if (!ret) {
            VersionUtility.SetActive(monsterRoot.gameObject, false);
            return false;
        } else {
            // With 3 monsters the name label moves to y = -134 - 48 = -182 and its strip to -183,
            // and the strip's height scale becomes 3 + 42 * 3 = 129, giving room for three lines.
            if (cnt > 1) {
                // モンスター表示数が2以上の場合はモンスター名の帯の位置をずらす
                Transform name = monsterRoot.Find("name");
                Transform nameBase = monsterRoot.Find("name_base");
                if (name != null && nameBase != null) {
                    name.localPosition = new UnityEngine.Vector3(0, MONSTER_NAME_Y + MONSTER_NAME_ADJUST_H * cnt, -1);
                    nameBase.localPosition = new UnityEngine.Vector3(0, MONSTER_NAMEBASE_Y + MONSTER_NAME_ADJUST_H * cnt, -1);
                    nameBase.localScale = new UnityEngine.Vector3(MONSTER_NAMEBASE_W, MONSTER_NAMEBASE_H + MONSTER_NAMEBASE_ADJUST_H * cnt, 1);
                }
            }
        }

        // Slots from cnt onward received no monster and are deactivated. For example, 2 monsters
        // hide icon2 to icon4.
        for (; cnt < icon.Length; cnt++) {
            if (icon[cnt] != null) {
                VersionUtility.SetActive(icon[cnt].gameObject, false);
            }
        }

        return true;
    }

    /** ダイアログレイアウト設定
    */
    protected void adjustLayout(Transform root, int layout, int monsterNum=0)
    {
        // Moves the reward rows to fixed positions for each row combination. root must be non-null
        // here, since Find is called on it directly. Rows that were not selected are left where
        // they are.
        Transform bonusFirstRoot = root.Find(PATH_FIRST);
        Transform bonusSecondRoot = root.Find(PATH_SECOND);
        Transform bonusMonsterRoot = root.Find(PATH_MONSTER);
        switch ((DialogLayout)layout) {
            case DialogLayout.None_e:       // 報酬なし
                break;

            case DialogLayout.Layout1_e:    // 報酬1あり
                if (null != bonusFirstRoot) {
                    bonusFirstRoot.localPosition = new UnityEngine.Vector3(0, -120, 0);
                }
                break;

            case DialogLayout.Layout2_e:    // 報酬2あり
                if (null != bonusSecondRoot) {
                    bonusSecondRoot.localPosition = new UnityEngine.Vector3(0, -74, 0);
                }
                break;

            case DialogLayout.Layout3_e:    // 報酬1、報酬2あり
                if (null != bonusFirstRoot) {
                    bonusFirstRoot.localPosition = new UnityEngine.Vector3(0, -97, 0);
                }
                if (null != bonusSecondRoot) {
                    bonusSecondRoot.localPosition = new UnityEngine.Vector3(0, -97, 0);
                }
                break;

            case DialogLayout.Layout4_e:    // 報酬3あり
                if (monsterNum > 0 && null != bonusMonsterRoot) {
                    // The monster-only layout places the row at y = 42 + 18 * n, where n is
                    // clamped to 5: for example, 2 monsters give 78, and 7 monsters count as 5 and
                    // give 132.
                    int numVal = (monsterNum > MONSTER_MAX)? MONSTER_MAX : monsterNum;
                    bonusMonsterRoot.localPosition = new UnityEngine.Vector3(0,
                        MONSTER_NAMEBASE_ADJUST_H + 18 * numVal, 0);
                }
                break;

            case DialogLayout.Layout5_e:    // 報酬1、報酬3あり
                if (null != bonusFirstRoot) {
                    bonusFirstRoot.localPosition = new UnityEngine.Vector3(0, -23, 0);
                }
                // The monster row is moved, and its names hidden, only when there are two or more
                // monsters; a single monster keeps its prefab position and its name.
                if (monsterNum > 1 && null != bonusMonsterRoot) {
                    // モンスター表示の位置がずれるため、調整
                    bonusMonsterRoot.localPosition = new UnityEngine.Vector3(0, -36, 0);
                    // モンスター所持数が複数の場合はモンスター名表示を非表示にする
                    setVisibleMonsterName(bonusMonsterRoot, false);
                }
                break;

            case DialogLayout.Layout6_e:    // 報酬2、報酬3あり
                if (null != bonusSecondRoot) {
                    bonusSecondRoot.localPosition = new UnityEngine.Vector3(0, 23, 0);
                }
                if (monsterNum > 1 && null != bonusMonsterRoot) {
                    // モンスター表示の位置がずれるため、調整
                    bonusMonsterRoot.localPosition = new UnityEngine.Vector3(0, -36, 0);
                    // モンスター所持数が複数の場合はモンスター名表示を非表示にする
                    setVisibleMonsterName(bonusMonsterRoot, false);
                }
                break;

            case DialogLayout.Layout7_e:    // 報酬1、報酬2、報酬3あり
                // When all three rows are shown, the first and second rows stay at their prefab
                // positions and only a multi-monster row is moved.
                if (monsterNum > 1 && null != bonusMonsterRoot) {
                    // モンスター表示の位置がずれるため、調整
                    bonusMonsterRoot.localPosition = new UnityEngine.Vector3(0, -42, 0);
                    // モンスター所持数が複数の場合はモンスター名表示を非表示にする
                    setVisibleMonsterName(bonusMonsterRoot, false);
                }
                break;
        }
    }

    /** モンスター名表示の表示/非表示
    */
    private void setVisibleMonsterName(Transform root, bool visible)
    {
        // The name label and its backing strip are toggled together, and only when both exist, so
        // one is never shown without the other.
        Transform name = root.Find("name");
        Transform nameBase = root.Find("name_base");
        if (name != null && nameBase != null) {
            VersionUtility.SetActive(name.gameObject, visible);
            VersionUtility.SetActive(nameBase.gameObject, visible);
        }
    }

    /** スタンプシートのセル情報をセットする
    */
    protected void initStampCellInfo(ref StampSheet.CellInfo ci, LoginBonusInfo.BonusData bd, bool isAcquired, bool isNew)
    {
        // Writes through ref into the caller's cell. The id is taken from the first monster if
        // there is one, otherwise from the ticket; if there is neither, ci.id keeps its previous
        // value.
        ci.type = bd.type;
        if (bd.monster != null && bd.monster.Length > 0) {
            ci.id = bd.monster[0].monsterId;
        } else if (bd.ticket != null) {
            ci.id = bd.ticket.ticketId;
        }
        ci.quantity = bd.count;
        ci.isAcquired = isAcquired;
        ci.isNew = isNew;
    }

    /** スタンプシート作成
    */
    protected StampSheet createStampSheet(StampSheet.CellInfo[] ci)
    {
        // A null cell array returns null without creating anything, and callers treat that as
        // having no sheet. Otherwise a "LoginStampSheet" object is created under _uiTop and given
        // a StampSheet component initialised with the cells.
        if (ci == null) {
            return null;
        }
        GameObject obj = SceneBase._guiMng.CreateObject("LoginStampSheet", _uiTop);
        StampSheet sheet = obj.AddComponent<StampSheet>();
        sheet.InitStampSheet(ci);

        return sheet;
    }

    #endregion     // Base Process
}
