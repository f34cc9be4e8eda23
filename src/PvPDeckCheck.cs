/*
 * Window that shows a PvP deck check: up to four monster frames, an avatar frame, the leader skill
 * of slot 0, and the player's nickname, team name and ranking point. awakeWindow replaces
 * placeholder nodes under icon_node and the root with frames built by the GUI manager and destroys
 * the placeholders, so the setters rely on it having run. Monsters that cannot take a main slot
 * are outlined in red.
 */
using UnityEngine;

using ObneRix.Event;           // EventInfo

public class PvPDeckCheck : PrefabWindowBase
{
#region // @Definitions

    /// <summary>
    /// Size of the initial frame array; initMonsterFrame replaces it with one sized to
    /// monsterNodeName, which also holds four names.
    /// </summary>
    private const int MAX_DECK_NUM = 4;

    private const string iconNodePath = "icon_node";
    
    private const string skillNodeName = "skill_node";

    private const string userInfoNodeName = "user_info_node";
    private const string nicknameNodeName = "nickname";
    private const string teamNameNodeName = "team_name";
    private const string rankingPointNodeName = "ranking_point";
    private const string rankingPointUnitNodeName = "ranking_point_unit";
    private const string avatarNodeName = "avatar";

    private AvatarFrame avatarFrame;
    private SkillDetailWindow skillInfo;

    private static readonly string[] monsterNodeName = {
        "main_0",
        "main_1",
        "main_2",
        "main_3",
    };
    private MonsterFrame[]  monsterFrame = new MonsterFrame[MAX_DECK_NUM];

#endregion // @Definitions

#region // @Public Methods

    /// <summary>
    /// Ignores null monsters and slot indexes outside the frame array. Only slot 0 drives the
    /// leader skill panel; later slots return after setting their frame.
    /// </summary>
    public void SetDeck(int slotIdx, UserMonsterData.Info monster)
    {
        if (monster == null || monsterFrame == null)
        {
            return;
        }
        if (slotIdx < 0 || monsterFrame.Length <= slotIdx)
        {
            return;
        }
        monsterFrame[slotIdx].Info = monster;
        if (!monster.mstData.SpecialParam_IsAvailableMainSlot())
        {
            monsterFrame[slotIdx].SetFrameEffect(true, Color.red);
        }

        if (slotIdx > 0)
        {
            return;
        }

        if (null != skillInfo)
        {
            skillInfo.Info = SkillData.GetSkill(monster.SkillIdLeader);
        }

    }

    /// <summary>
    /// Returns before touching any label when the avatar frame was not built, so nickname and
    /// ranking point stay unset in that case.
    /// </summary>
    public void SetUserInfo(string nickname, uint avatarId, long rp, bool isButtonActive)
    {
        if (null == avatarFrame)
        {
            return;
        }
        avatarFrame.AvatarId = avatarId;
        avatarFrame.ActiveButton = isButtonActive;
        setLabel(nicknameNodeName, nickname);
        setLabel(rankingPointNodeName, rp.ToString());
    }

    public void SetTeamName(string teamName)
    {
        setLabel(teamNameNodeName, teamName);
    }

#endregion // @Public Methods

#region // @Private Methods

    protected override void awakeWindow()
    {
        Transform rootTrans = transform;
        Transform iconTrans = findObject<Transform>(iconNodePath);
        if (null != iconTrans)
        {
            initMonsterFrame(iconTrans);
            initAvatarFrame(iconTrans);
        }

        initSkillDetail(rootTrans);

        initUserInfo(rootTrans);
    }

    private void initMonsterFrame(Transform root)
    {
        int setIdx = 0;
        // EventEnabled is a static switch turned on only while these frames are created and off
        // again afterwards.
        MonsterFrame.EventEnabled = true;
        monsterFrame = new MonsterFrame[monsterNodeName.Length];
        foreach (string nodeName in monsterNodeName)
        {
            var trans = root.Find(nodeName);
            if (null != trans)
            {
                var frame = _guiMng.CreateMonsterFrame<MonsterFrame>(root, trans);
                frame.FrameViewMode = MonsterFrame.ViewMode.edit_e;
                // Frames are packed by setIdx, not by node position: if main_1 is missing, main_2
                // goes to index 1 and the last entry stays null.
                monsterFrame[setIdx++] = frame;
                Destroy(trans.gameObject);
            }
        }
        MonsterFrame.EventEnabled = false;
    }

    private void initAvatarFrame(Transform root)
    {
        var trans = root.Find(avatarNodeName);
        if(null == trans)
        {
            return;
        }
        avatarFrame = _guiMng.CreateAvatarFrame(root, trans);
        Destroy(trans.gameObject);
    }

    private void initSkillDetail(Transform root)
    {
        var trans = root.Find(skillNodeName);
        skillInfo = _guiMng.CreateSkillDetail(root, trans);
        skillInfo.LabelTitle = SkillDetailWindow.LEADER_SKILL_LABEL_NAME;
        Destroy(trans.gameObject);
    }

    private void initUserInfo(Transform root)
    {
        setLabel(rankingPointUnitNodeName, TxtLib.getStringWithEnumWithKey(
            TxtLib.Lib.EventLib, "unitOfRankingPoint")
        );
    }

#endregion // @Private Methods
}
