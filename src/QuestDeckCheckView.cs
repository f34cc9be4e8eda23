/*
 * Runs the pre-battle confirmation screen for a quest or raid. It shows the chosen deck's four
 * main monsters, the helper leader, the leader and helper skills, the team total power, and the
 * mission's stamina, battle count and conditions. The player can switch decks with the number
 * buttons or by flicking, and can open any monster's details. AwakeScene captures the saved deck
 * and options, and StartScene builds the title bar, the labels and the deck frames. After that,
 * mPhase decides which input is accepted, and tween-finish callbacks move it forward. The start
 * button runs checks in a fixed order and may post SetDeck to the server before exiting with a
 * Result that the caller reads as an int.
 */
using System.Collections.Generic;
using UnityEngine;
using ObneRix;
public class QuestDeckCheckView : ModeQuestMenu
{
    /// <summary>
    /// Scene state machine. Title-bar clicks act only in WaitInput_e and DispMonster_e, and tween
    /// completion acts only in WaitEaseIn_e, ReadyDispMonster_e and Exit_e. The other values mainly
    /// block input while a dialog, a request or the detail view is active.
    /// </summary>
    protected enum Phase
    {
        WaitEaseIn_e,
        Tutorial_e,
        WaitInput_e,
        ReadyDispMonster_e,
        DispMonster_e,
        SetDeck_e,
        ShowDialog_e,
        Exit_e,
        Matching_e
    }
    /// <summary>
    /// Exit outcome. tweenFinishDelegate casts it to int for EndResult, so the order of these
    /// values is what the caller receives.
    /// </summary>
    public enum Result
    {
        StartBattle_e,
        ToSelectHelper_e,
        ToSellMoster_e,
        ToCombine_e,
        ToSlotExtend_e,
        ToTeamEdit_e,
        ToQuest_e,
        ToCoopRoomMode_e,
        ToMatchingCoopRoom_e,
    }

    /// <summary>
    /// Quest_e shows the mission name, stamina and stage count. Raid_e shows RaidBossName, the guts
    /// cost and a single battle, and turns on the event display on the deck frames.
    /// </summary>
    public enum ViewMode
    {
        Quest_e,
        Raid_e,
    }

    private enum Tutorial
    {
        Step0,
    }


    /// <summary>
    /// Says which text the title label shows while it alternates between the mission name and the
    /// condition text on shorter screens.
    /// </summary>
    private enum Disp
    {
        missionName_e,
        condition_e
    }


    //UI
    private DeckToggleButtonGroup mNumberBtnGroup;
    /// <summary>
    /// Set while the monster detail sub-scene is open. The back button exits it and then clears
    /// this field.
    /// </summary>
    private MonsterDisplay mDispMonster;

    /// <summary>
    /// The scene starts by waiting for the ease-in tween. tweenFinishDelegate moves it to
    /// Tutorial_e, and UpdateScene then moves it to WaitInput_e.
    /// </summary>
    protected Phase mPhase = Phase.WaitEaseIn_e;
    protected Result mResult;
    /// <summary>
    /// Frames for the four main slots, filled by CreateDeckUI. Slots 4 to 7 of a deck are sub slots
    /// and are never shown here.
    /// </summary>
    private MonsterFrame[] mDeckMonsters = new MonsterFrame[4];
    private MonsterFrame mHelperMonster;
    private SkillDetailWindow mLeaderSkillInfo;
    private SkillDetailWindow mHelperSkillInfo;
    private UserMonsterData.Info mSelMonsterinfo = null;
    /// <summary>
    /// Deck number counted from 1, as UserData.DeckNo is. Array lookups use GetCurrentDeckIdx or
    /// subtract 1.
    /// </summary>
    uint mCurrentDeckNo = 1;
    private GameObject mPrefabGO = null;
    private GameObject mMonsterParentGO = null;
    private UIMessageRoot mMonsterMesRoot = null;
    private UILabel mTeamLabel = null;
    /// <summary>
    /// Records that the opened detail view belongs to the helper, so the back button can restore
    /// the confirm or event title.
    /// </summary>
    bool mbHelperClickFlg = false;
    protected PacketBase mPacket = null;
    private MenuInput mMenuInput = null;
    string mRaidBossName = string.Empty;
    private HelperData.Info mHelpData = null;
    private QuestData.Info mSelQuest = null;
    private MissionData.Info mSelMission = null;
    private ObneRix.Event.EventInfo mSelEvent = null;
    private ViewMode mViewMode = ViewMode.Quest_e;
    /// <summary>
    /// Working options. The assist toggle changes them, and DestroyScene writes them back to
    /// SystemData.Option.
    /// </summary>
    private SystemData.OptionInfo m_oOption= null;
    private UIMessageRoot mAssistMesRoot;

    private const string r_BtnParentName = "button_group";
    private const string r_DeckName = "deck";
    private const string r_MonsterObjName = "monsters";
    /// <summary>
    /// Names of the four placeholder objects under the monsters node, in main-slot order.
    /// CreateDeckUI replaces each one with a real frame.
    /// </summary>
    private readonly string[] r_FrameName = new string[] { "main_0", "main_1", "main_2", "main_3" };
    private const string r_HelperFrameName = "helper";
    private const string r_skillObjName = "skillInfo";
    private const string r_helperSkillObjName = "helperSkill";
    private const string r_leaderSkillObjName = "leaderSkill";
    private const string r_questInfoGoName = "quest_info";
    private const string r_TeamLabelName = "teamLabel";
    private const string r_TitleEvent = "title_event";
    private const string r_TitleHelper = "title_helper";
    private const string r_TitleConfirm = "title_quest_comfirm";

    private const string r_BeginnerAssist = "assist";
    private const string r_BeginnerAssistSpriteOn = "assist_on";
    private const string r_BeginnerAssistSpriteOff = "assist_off";
    /// <summary>
    /// Area that accepts flicks for deck switching. setMultiAspect widens it vertically for taller
    /// screens.
    /// </summary>
    Rect mInputRect = new Rect(0, 12, 640, 500);
    /// <summary>
    /// True when the screen is too short for a separate condition label. The condition text then
    /// takes turns with the mission name in titleLabel.
    /// </summary>
    private bool mConditionTurn;
    /// <summary>
    /// Seconds since the title last switched text. The text switches after 1.5 s and the counter
    /// resets.
    /// </summary>
    private float _time;
    private Disp disp;
    private UILabel titleLabel;
    private UILabel conditionLabel;
    private UILabel labelTotalPowerStr;
    private UILabel labelTotalPowerNum;
    /// <summary>
    /// Width of the localized "TotalPower" text, measured once. centeringLabel uses it to center
    /// the string and the number together.
    /// </summary>
    private float totalPowerStrWidth;
    private string mTitleTxt = string.Empty;
    private string mConditionTxt = string.Empty;
    /// <summary>
    /// Shared list of failed condition ids. setConditionTxt clears it and the check methods add to
    /// it, and getConditionName uses it to build the condition text.
    /// </summary>
    private List<string> errIds = new List<string>();

    /// <summary>ヘルパー情報</summary>
    public HelperData.Info HelperInfo
    {
        get
        {
            return mHelpData;
        }
        set
        {
            mHelpData = value;
        }
    }

    /// <summary>クエスト情報</summary>
    public QuestData.Info QuestInfo
    {
        get
        {
            return mSelQuest;
        }
        set
        {
            mSelQuest = value;
        }
    }

    /// <summary>ミッション情報</summary>
    public MissionData.Info MissionInfo
    {
        get
        {
            return mSelMission;
        }
        set
        {
            mSelMission = value;
        }
    }

    /// <summary>イベント情報</summary>
    public ObneRix.Event.EventInfo EventInfo
    {
        get
        {
            return mSelEvent;
        }
        set
        {
            mSelEvent = value;
        }
    }

    /// <summary>
    /// Shown as the title in Raid_e mode. Like the other properties here, it must be set before
    /// StartScene, because the title bar and labels are built from these values only once.
    /// </summary>
    public string RaidBossName
    {
        get
        {
            return mRaidBossName;
        }
        set
        {
            mRaidBossName = value;
        }
    }

    public ViewMode Mode
    {
        get
        {
            return mViewMode;
        }
        set
        {
            mViewMode = value;
        }
    }
    /// <summary>
    /// Guts cost shown in place of stamina in Raid_e mode, 1 unless the caller sets it.
    /// </summary>
    private uint mUseGuts = 1;
    public uint UseGuts{
        get{
            return mUseGuts;
        }
        set{
            mUseGuts = value;
        }
    }

    /// <summary>
    /// Runs before StartScene. It reads the saved deck number and the screen shape that later steps
    /// rely on, and adds the PacketBase used for the SetDeck request.
    /// </summary>
    protected override void AwakeScene()
    {
        mCurrentDeckNo = UserData.DeckNo;
        mPacket = gameObject.AddComponent<PacketBase>();
        mSelMonsterinfo = null;
        m_oOption       = SystemData.Option;
        mConditionTurn  = isConditionTurn();
        disp = Disp.missionName_e;
    }
    /// <summary>
    /// Order matters. CreateUI must create the frames and the button group before InitializeUI
    /// fills them, and easeInUI disables input until the tween finishes.
    /// </summary>
    protected override void StartScene()
    {
        InitializeTitleBar();
        CreateUI();
        InitializeUI();
        easeInUI();
        mPhase = Phase.WaitEaseIn_e;
    }
    /// <summary>
    /// Called every frame. Only the tutorial and input phases do work here.
    /// </summary>
    protected override void UpdateScene()
    {
        switch(mPhase)
        {
        // While the quest-confirm tutorial step is still Step0, the phase stays in Tutorial_e, so
        // the title buttons do nothing. Once the step has moved on, the one-time assist dialog may
        // show and input opens.
        case Phase.Tutorial_e:
            {
                SystemData.TutorialInfo tutorialInfo = SystemData.Tutorial;
                if (tutorialInfo.questConfirm != (int)Tutorial.Step0)
                {
                    showBeginnerAssistDialog();
                    mPhase = Phase.WaitInput_e;
                }
            }
            break;
        case Phase.WaitInput_e:
            // Applies only when mConditionTurn is set and there is condition text. Example: after
            // the 1.5 s mark passes, the mission name becomes the condition text, and the next
            // switch shows the name again.
            if (mConditionTurn && null != titleLabel) {
                if (!string.IsNullOrEmpty(mConditionTxt)) {
                    _time += Time.deltaTime;
                    if (1.5f < _time) {
                        switch (disp) {
                        case Disp.missionName_e:    disp = Disp.condition_e;
                            titleLabel.text = mConditionTxt;
                            break;
                        case Disp.condition_e:      disp = Disp.missionName_e;
                            titleLabel.text = mTitleTxt;
                            break;
                        }
                        // Each switch changes the text length, so the label is fit again to the
                        // 640-unit width.
                        Utility.AdjustTextWidth(titleLabel, 640.0f);
                        _time = 0f;
                    }
                }
            }
            break;
        }
        // Keeps the deck button group's position animation running in every phase.
        mNumberBtnGroup.updatePos();
    }
    /// <summary>
    /// Restores shared state when the scene closes.
    /// </summary>
    protected override void DestroyScene()
    {
        // Saves the assist toggle made on this screen.
        SystemData.Option = m_oOption;
        if (mPrefabGO != null)
        {
            _guiMng.DestroyUI(mPrefabGO);
            mPrefabGO = null;
        }
        // Recomputes total power for the saved deck, using DeckNo minus 1 as the index. Browsing
        // to another deck without confirming does not leave that deck's power as the current one.
        TeamTotalPower.UpdateTotalPower((int)UserData.DeckNo - 1);
    }
    /// <summary>
    /// Every ease-in starts with input disabled. tweenFinishDelegate turns it back on when the
    /// phase is WaitEaseIn_e.
    /// </summary>
    public override void easeInUI()
    {
        base.easeInUI();
        AllUIEnabled(false);
    }
    public override void easeOutUI()
    {
        base.easeOutUI();
        AllUIEnabled(false);
    }
    /// <summary>
    /// Uses the finished tween to move the phase on: open input after ease-in, open the monster
    /// detail after ease-out, or leave the scene with mResult.
    /// </summary>
    protected override void tweenFinishDelegate(UITweener tweener)
    {
        base.tweenFinishDelegate(tweener);
        switch (mPhase)
        {
        case Phase.WaitEaseIn_e:
            AllUIEnabled(true);
            mPhase = Phase.Tutorial_e;
            break;
        case Phase.ReadyDispMonster_e:
            ShowMonsterDetail();
            break;
        case Phase.Exit_e:
            sceneExit(new EndResult((int)mResult));
            break;
        }
    }
    /// <summary>
    /// Builds the screen from the prefab. The mission label comes first because setConditionTxt
    /// fills errIds, and CreateDeckUI then reuses that list for the helper check.
    /// </summary>
    protected virtual void CreateUI()
    {
        //フレーム
        mPrefabGO = loadUI("Quest/QuestDeckCheck");
        Transform tr = mPrefabGO.transform;
        //フリック検出
        mMenuInput = mPrefabGO.gameObject.AddComponent<MenuInput>();
        mMenuInput.OnFlicked = OnFlickInput;
        mMenuInput.InputRect = mInputRect;
        //プレイ中のクエスト情報
        CreateMissionLabel(tr);
        // Index counted from 0 that selects the highlighted number button.
        uint deckIdx = GetCurrentDeckIdx();
        //デッキトグル
        Transform tr_btnPrarent = tr.Find(r_BtnParentName);
        mNumberBtnGroup = tr_btnPrarent.gameObject.GetComponent<DeckToggleButtonGroup>();
        mNumberBtnGroup.ClickHandler = OnClickNumberBtn;
        // NumBtnName is indexed by deck index. Example: deck 2 gives index 1, so the second button
        // starts selected.
        mNumberBtnGroup.ChangeCurrent(DeckToggleButtonGroup.NumBtnName[deckIdx]);
        mNumberBtnGroup.BindMessage(tr_btnPrarent.gameObject);
        mNumberBtnGroup.InitializeMoveHandler();
        Transform beginnerAssistTr = tr.Find(r_BeginnerAssist);
        mAssistMesRoot = this.createButtonMessage<BoxCollider>(beginnerAssistTr.gameObject);
        setEventHandler(beginnerAssistTr.gameObject, UIMessage.Event.OnClick, this.onBeginnerAssistClick);
        // Sets the assist sprite to on or off from the current option before any click.
        updateBeginnerAssist(beginnerAssistTr.gameObject);
        //デッキ
        CreateDeckUI(tr);
        //マルチアス対応
        setMultiAspect();
    }
    /// <summary>
    /// Shows or hides the assist button. It searches the prefab again on each call, so it needs
    /// CreateUI to have run first.
    /// </summary>
    protected void SetActiveAssist(bool flg){
        Transform tr = mPrefabGO.transform;
        Transform beginnerAssistTr = tr.Find(r_BeginnerAssist);
        NGUITools.SetActive(beginnerAssistTr.gameObject, flg);
    }
    /// <summary>
    /// Decides from the view size whether condition text must share the title label. It returns
    /// false when the Configure or ScreenSetting component cannot be found.
    /// </summary>
    bool isConditionTurn() {
        Configure config = AccessInstance<Configure>.access();
        if (null == config) {
            return false;
        }
        ScreenSetting screen = config.GetComponent<ScreenSetting>();
        if (null == screen) {
            return false;
        }
        // Height over width minus 1.5. Example: 640x960 gives 1.5, a ratio of 0, so the result is
        // true. 640x1136 gives about 1.775, a ratio of about 0.275, so the result is false. Any
        // aspect up to 1.6 shares the label.
        float ratio = (screen.viewScreenSize.y / screen.viewScreenSize.x) - 1.5f;
        return 0.1f >= ratio;
    }

    /// <summary>
    /// お助けAIボタン押下時、アシスト
    /// </summary>
    private bool onBeginnerAssistClick(UIMessage instance, object obj)
    {
        // Flips the working option, updates the sprite to match, and plays the confirm sound. The
        // change reaches SystemData only in DestroyScene.
        m_oOption.beginnerAssist = !m_oOption.beginnerAssist;
        GameObject go = instance.gameObject;
        updateBeginnerAssist(go);
        SoundManager.PlaySE(SoundManager.SEID.ok_e);
        return false;
    }
    /// <summary>
    /// Picks the assist_on or assist_off sprite from the first UISprite among the button's
    /// children.
    /// </summary>
    private void updateBeginnerAssist(GameObject beginnerAssist)
    {
        UISprite sprite = beginnerAssist.GetComponentInChildren<UISprite>();
        if (m_oOption.beginnerAssist)
        {
            sprite.spriteName = r_BeginnerAssistSpriteOn;
        }
        else
        {
            sprite.spriteName = r_BeginnerAssistSpriteOff;
        }
    }
    /// <summary>
    /// Fills the quest_info header. In Quest_e mode nothing is filled unless both the mission and
    /// the quest are set, and each label is skipped if its component is missing.
    /// </summary>
    private void CreateMissionLabel(Transform root)
    {
        Transform tr = root.Find(r_questInfoGoName);
        Transform title = tr.Find("title");
        Transform sp = tr.Find("staminaPanel");
        Transform bp = tr.Find("battlePanel");
        Transform con = tr.Find("condition");
        Transform snum = sp.Find("staminaNum");
        Transform sstr = sp.Find("string_stamina");
        Transform bnum = bp.Find("battleNum");

        titleLabel = title.gameObject.GetComponent<UILabel>();
        UILabel staminaNum = snum.gameObject.GetComponent<UILabel>();
        UILabel staminaStr = sstr.gameObject.GetComponent<UILabel>();
        UILabel battleNum = bnum.gameObject.GetComponent<UILabel>();
        conditionLabel = con.gameObject.GetComponent<UILabel>();

        Localization loc = Localization.instance;

        if(mViewMode == ViewMode.Quest_e)
        {
            if ((mSelMission != null) && (mSelQuest != null))
            {
                if (titleLabel != null) {
                    string questStr = string.Empty;
                    if (!string.IsNullOrEmpty(mSelQuest.Name)) {
                        // Removes the two-character sequence backslash-n from the quest name, so
                        // the name stays on one line next to the mission name.
                        questStr = mSelQuest.Name.Replace("\\n", string.Empty);
                    }
                    // Title is the quest name, a full-width space, then the mission name looked up
                    // by quest id and mission id.
                    mTitleTxt = string.Format("{0}　{1}", questStr, mSelMission.getNameFromQuestMission(mSelQuest.questId, mSelMission.missionId));
                    titleLabel.text = mTitleTxt;
                    Utility.AdjustTextWidth(titleLabel, 640.0f);
                    setConditionTxt();
                }
                if(staminaStr != null)
                {
                    staminaStr.text = loc.Get("StaminaLabel");
                }
                if(staminaNum != null)
                {
                    // Stamina comes from UserQuestData, given the quest id and the mission's base
                    // requirement, rather than from the base value directly.
                    int requireStamina = (int)UserQuestData.GetRequireStamina(mSelMission.questId, mSelMission.requireStamina);
                    staminaNum.text = requireStamina.ToString();
                }
                if (battleNum != null)
                {
                    battleNum.text = mSelMission.stageNum.ToString();
                }
            }
        }
        else{
            // Raid mode: boss name as title, the Guts label with mUseGuts as the cost, and a
            // battle count fixed at 1.
            if( titleLabel != null ){
                titleLabel.text = mRaidBossName;
            }
            if(staminaStr != null){
                staminaStr.text = loc.Get("Guts");
            }
            if(staminaNum != null){
                staminaNum.text = mUseGuts.ToString();
            }
            if(battleNum != null){
                battleNum.text = "1";
            }
        }
    }

    /// <summary>
    /// Rebuilds the condition text for the current deck and helper. It clears the condition label
    /// first and returns with nothing shown when no mission is set.
    /// </summary>
    private void setConditionTxt() {
        if (null != conditionLabel) {
            conditionLabel.text = string.Empty;
        }
        if (null == mSelMission) {
            return;
        }

        if (null == errIds) {
            errIds = new List<string>();
        }
        // Reuses the same list, so ids from an earlier deck do not carry into the new text.
        errIds.Clear();

        // Both checks are called only for the ids they add to errIds. Their true or false results
        // are not used here.
        checkUserCondition();
        checkHelperCondition();

        mConditionTxt = MissionUserConditionData.getConditionName(mSelMission.userConditionId, errIds);

        // On taller screens the condition text gets its own label, fitted to 640 units.
        if (null != conditionLabel && !mConditionTurn) {
            conditionLabel.text = mConditionTxt;
            Utility.AdjustTextWidth(conditionLabel, 640.0f);
        }

        // On shorter screens the title shows the new text right away only if it is currently in
        // its condition turn. Otherwise the next switch in UpdateScene picks it up.
        if (null != titleLabel && mConditionTurn) {
            switch (disp) {
            case Disp.condition_e:  titleLabel.text = mConditionTxt; break;
            }
        }
    }

    /// <summary>
    /// Creates the four main-slot frames and the helper frame from placeholder objects, marks rule
    /// breakers with a red frame effect, and binds click handling on the whole monsters node.
    /// </summary>
    private void CreateDeckUI(Transform root)
    {
        int deckCount = mDeckMonsters.Length;
        // The first four entries of the deck returned by GetDeck(-1) fill the frames. InitializeUI
        // then sets them again from DeckList for the selected deck.
        ulong[] userDeck = UserData.GetDeck(-1);
        UserMonsterData.Info[] minfos = UserMonsterData.GetMonsters(userDeck);

        Transform tr = root.Find(r_DeckName);
        Transform trTeamLabel = tr.Find(r_TeamLabelName);
        mTeamLabel = trTeamLabel.gameObject.GetComponent<UILabel>();
        mTeamLabel.text = GetTeamName(mCurrentDeckNo);

        // Raid mode always turns on the event display. Quest mode turns it on only when the event
        // is valid and applies to this quest.
        bool eventDisp = false;
        bool questDisp = true;
        if(mViewMode == ViewMode.Raid_e)
        {
            eventDisp = true;
            questDisp = false;
        }
        else if (mSelEvent != null && mSelQuest != null && mSelEvent.isEventType_Valid())
        {
            eventDisp = mSelEvent.checkValidEventInfo(mSelQuest.questId);
        }
        CreateTotalPowerUI(tr.Find("totalpower"));
        // These static flags are on while the four deck frames are created. They are cleared
        // before the helper frame is created, so the helper frame and any later frame get neither
        // display.
        MonsterFrame.EventEnabled = eventDisp;
        MonsterFrame.QuestEnabled = questDisp;

        Transform monTr = tr.Find(r_MonsterObjName);
        for (int i = 0; i < deckCount; i++)
        {
            // Each placeholder passes its parent and transform to CreateMonsterFrame. It is then
            // destroyed so that only the new frame remains under that name.
            Transform frameObj = monTr.Find(r_FrameName[i]);
            mDeckMonsters[i] = _guiMng.CreateMonsterFrame<MonsterFrame>(frameObj.parent, frameObj);
            mDeckMonsters[i].Info = minfos[i];
            mDeckMonsters[i].name = r_FrameName[i];
            mDeckMonsters[i].FrameViewMode = MonsterFrame.ViewMode.edit_e;
            GameObject.Destroy(frameObj.gameObject);
        }
        Transform helperObj = monTr.Find(r_HelperFrameName);
        mHelperMonster = _guiMng.CreateMonsterFrame<MonsterFrame>(helperObj.parent, helperObj);
        mHelperMonster.name = r_HelperFrameName;
        mHelperMonster.FrameViewMode = MonsterFrame.ViewMode.edit_e;
        MonsterFrame.EventEnabled = false;
        MonsterFrame.QuestEnabled = false;

        if (mHelpData != null && mHelperMonster != null)
        {
            mHelperMonster.Info = mHelpData.leader;
            if(!checkHelperLeader()){
                mHelperMonster.SetFrameEffect(true, Color.red);
            }
            // The helper gets a red frame when its leader cannot take a main slot. It also gets
            // one when it fails checkCondition for both flag values, which adds any failing ids to
            // errIds.
            if (mSelMission != null && !MissionUserConditionData.checkCondition(mSelMission.userConditionId, mHelpData.leader, ref errIds, true) && !MissionUserConditionData.checkCondition(mSelMission.userConditionId, mHelpData.leader, ref errIds, false)) {
                mHelperMonster.SetFrameEffect(true, Color.red);
            }
        }
        else
        {
            mHelperMonster.Info = null;
        }
        GameObject.Destroy(helperObj.gameObject);
        // Needs mDeckMonsters[0] to already hold its Info, which the loop above sets.
        CreateSkillDetailUI(tr, mHelpData);
        //モンスター選択表示
        mMonsterParentGO = monTr.gameObject;
        // One message root covers every frame under the monsters node. OnDeckIconClicked tells
        // them apart by object name and MonsterFrame component.
        mMonsterMesRoot = UIMessageManager.BindButtonMessage<ImageButton>(null, mMonsterParentGO, this.OnDeckIconClicked);
    }

    /// <summary>
    /// スキル情報表示生成
    /// </summary>
    private void CreateSkillDetailUI(Transform root, HelperData.Info info)
    {
        // Adds a SkillDetailWindow to the leaderSkill object and to the helperSkill object, and
        // sets their titles.
        Transform tr = root.Find(r_skillObjName);

        Transform leaderTr = tr.Find(r_leaderSkillObjName);
        mLeaderSkillInfo = leaderTr.gameObject.AddComponent<SkillDetailWindow>();
        mLeaderSkillInfo.name = r_leaderSkillObjName;
        mLeaderSkillInfo.LabelTitle = SkillDetailWindow.LEADER_SKILL_LABEL_NAME;
        Transform helperTr = tr.Find(r_helperSkillObjName);
        mHelperSkillInfo = helperTr.gameObject.AddComponent<SkillDetailWindow>();
        mHelperSkillInfo.name = r_helperSkillObjName;
        mHelperSkillInfo.LabelTitle = SkillDetailWindow.HELPER_SKILL_LABEL_NAME;
        // A leader skill is shown only when slot 0 holds a monster that may sit in a main slot.
        // Otherwise the window keeps no Info.
        if (mLeaderSkillInfo != null && mDeckMonsters[0].Info != null && mDeckMonsters[0].Info.mstData.SpecialParam_IsAvailableMainSlot())
        {
            mLeaderSkillInfo.Info = SkillData.GetSkill(mDeckMonsters[0].Info.SkillIdLeader);
        }
        // A helper skill is shown only when checkHelperLeader passes. It returns true when there
        // is no leader, but the info != null test has already excluded a missing helper.
        if(info != null && mHelperSkillInfo != null && checkHelperLeader())
        {
            mHelperSkillInfo.Info = SkillData.GetSkill(info.leader.SkillIdLeader);
        }
    }

    /// <summary>
    /// Sets up the total power labels. A missing root returns at once, and a missing child leaves
    /// its label null, which later code checks for.
    /// </summary>
    private void CreateTotalPowerUI(Transform root)
    {
        if (null == root) {
            return;
        }
        Transform tr = root.Find("string_total");
        labelTotalPowerStr  =   null != tr ? tr.GetComponent<UILabel>() : null;
        tr = root.Find("totalpower");
        labelTotalPowerNum  =   null != tr ? tr.GetComponent<UILabel>() : null;
        if (null != labelTotalPowerStr) {
            Localization loc = Localization.instance;
            labelTotalPowerStr.text = null != loc ? loc.Get("TotalPower") : string.Empty;
            // Measured once, because the localized text does not change. Only the number's width
            // is measured again in centeringLabel.
            totalPowerStrWidth = Utility.GetTextWidth(labelTotalPowerStr);
        }
        // Shows the power that TeamTotalPower currently holds. changeDeck recomputes it when the
        // deck changes.
        TeamTotalPower.SetLabelTotalPower(labelTotalPowerNum, TeamTotalPower.GetCurrentTotalPower());
        centeringLabel();
    }

    /// <summary>
    /// Colors each deck button by the attributes of that deck's first four monsters, then fills the
    /// main frames for the selected deck and marks rule breakers.
    /// </summary>
    private void InitializeUI()
    {
        UserData.DeckInfo[] deckList = UserData.DeckList;
        int deckMaxNum = UserData.DeckMaxNum;
        for (int deckNo = 0; deckNo < deckMaxNum; ++deckNo)
        {
            //モンスター
            UserMonsterData.Info info1 = UserMonsterData.GetMonster(deckList[deckNo].deck1);
            UserMonsterData.Info info2 = UserMonsterData.GetMonster(deckList[deckNo].deck2);
            UserMonsterData.Info info3 = UserMonsterData.GetMonster(deckList[deckNo].deck3);
            UserMonsterData.Info info4 = UserMonsterData.GetMonster(deckList[deckNo].deck4);

            // Empty slots are skipped, so their icon keeps its default look.
            if (info1 != null)
            {
                ChangeBtnAttr(deckNo, 0, info1.mstData.attribute);
            }
            if (info2 != null)
            {
                ChangeBtnAttr(deckNo, 1, info2.mstData.attribute);
            }
            if (info3 != null)
            {
                ChangeBtnAttr(deckNo, 2, info3.mstData.attribute);
            }
            if (info4 != null)
            {
                ChangeBtnAttr(deckNo, 3, info4.mstData.attribute);
            }
        }

        // GetCurrentDeckIdx returns 0 for a bad saved number, so the DeckList lookup below stays
        // in range.
        int deckIndex = (int)GetCurrentDeckIdx();
        mNumberBtnGroup.InitializeUI(deckIndex);
        UserMonsterData.Info mainInfo1 = UserMonsterData.GetMonster(deckList[deckIndex].deck1);
        UserMonsterData.Info mainInfo2 = UserMonsterData.GetMonster(deckList[deckIndex].deck2);
        UserMonsterData.Info mainInfo3 = UserMonsterData.GetMonster(deckList[deckIndex].deck3);
        UserMonsterData.Info mainInfo4 = UserMonsterData.GetMonster(deckList[deckIndex].deck4);
        mDeckMonsters[0].Info = mainInfo1;
        mDeckMonsters[0].FrameViewMode = MonsterFrame.ViewMode.edit_e;
        mDeckMonsters[1].Info = mainInfo2;
        mDeckMonsters[1].FrameViewMode = MonsterFrame.ViewMode.edit_e;
        mDeckMonsters[2].Info = mainInfo3;
        mDeckMonsters[2].FrameViewMode = MonsterFrame.ViewMode.edit_e;
        mDeckMonsters[3].Info = mainInfo4;
        mDeckMonsters[3].FrameViewMode = MonsterFrame.ViewMode.edit_e;

        // Red frames are applied only after every slot has its Info. Both checks read the frames,
        // not the deck data.
        checkDeckMain();
        setDeckMainCondition();
    }

    /// <summary>
    /// Sets the attribute icon at iconIdx on deck button btnIdx, counted from 0. An out-of-range
    /// index, or a button that is not a ToggleButtonWithAttribute, changes nothing.
    /// </summary>
    private void ChangeBtnAttr(int btnIdx, int iconIdx, uint attr)
    {
        int max = UserData.DeckMaxNum;
        if (btnIdx < 0 || btnIdx >= max)
        {
            return;
        }
        ToggleButtonWithAttribute btn = mNumberBtnGroup.GetToggleButton(DeckToggleButtonGroup.NumBtnName[btnIdx]) as ToggleButtonWithAttribute;
        if (btn != null)
        {
            btn.SetAttribute(iconIdx, attr);
        }
    }

    /// <summary>
    /// デッキ変更
    /// </summary>
    private void changeDeck(int deckNo)
    {
        // Shows deck deckNo, counted from 0. Out-of-range values fall back to the first deck, and
        // callers must set mCurrentDeckNo first, because the condition checks read it.
        int max = UserData.DeckMaxNum;
        if (deckNo < 0 || deckNo >= max)
        {
            deckNo = 0;
        }
        
        // Total power is recomputed and the label re-centered before the frames change, since the
        // number's width changes.
        TeamTotalPower.UpdateTotalPower(deckNo);
        TeamTotalPower.SetLabelTotalPower(labelTotalPowerNum, TeamTotalPower.GetCurrentTotalPower());
        centeringLabel();
        
        UserMonsterData.Info mainInfo1 = UserMonsterData.GetMonster(UserData.DeckList[deckNo].deck1);
        UserMonsterData.Info mainInfo2 = UserMonsterData.GetMonster(UserData.DeckList[deckNo].deck2);
        UserMonsterData.Info mainInfo3 = UserMonsterData.GetMonster(UserData.DeckList[deckNo].deck3);
        UserMonsterData.Info mainInfo4 = UserMonsterData.GetMonster(UserData.DeckList[deckNo].deck4);
        mDeckMonsters[0].Info = mainInfo1;
        mDeckMonsters[1].Info = mainInfo2;
        mDeckMonsters[2].Info = mainInfo3;
        mDeckMonsters[3].Info = mainInfo4;

        checkDeckMain();
        setDeckMainCondition();
        // The slot and condition checks above only read the frames. setConditionTxt reads the deck
        // data, clears errIds and rebuilds the condition text.
        setConditionTxt();
        if (mLeaderSkillInfo != null)
        {
            // Clears the leader skill when slot 0 is empty or cannot take a main slot, so the
            // skill of the previous deck is not left on screen.
            mLeaderSkillInfo.Info = (mDeckMonsters[0].Info != null && mDeckMonsters[0].Info.mstData.SpecialParam_IsAvailableMainSlot()) ? SkillData.GetSkill(mDeckMonsters[0].Info.SkillIdLeader) : null;
        }
    }

    /// <summary>
    /// Returns false when any filled main frame holds a monster that cannot take a main slot, and
    /// marks every such frame red. Empty frames pass.
    /// </summary>
    private bool checkDeckMain()
    {
        bool ret = true;
        foreach (MonsterFrame item in mDeckMonsters)
        {
            UserMonsterData.Info mainInfo = item.Info;
            if (mainInfo != null && !mainInfo.mstData.SpecialParam_IsAvailableMainSlot())
            {
                item.SetFrameEffect(true, Color.red);
                ret = false;
            }
        }
        return ret;
    }

    /// <summary>
    /// Marks red each main frame whose monster fails the mission's checkCondition for both flag
    /// values. Failing ids go into errIds. Nothing happens when no mission is set.
    /// </summary>
    private void setDeckMainCondition() {
        foreach (MonsterFrame item in mDeckMonsters) {
            if (null != mSelMission && null != item
                && !MissionUserConditionData.checkCondition(mSelMission.userConditionId, item.Info, ref errIds, true)
                && !MissionUserConditionData.checkCondition(mSelMission.userConditionId, item.Info, ref errIds, false)) {
                
                item.SetFrameEffect(true, Color.red);
            }
        }
    }

    /// <summary>
    /// Checks the sub slots of the selected deck. Empty entries are skipped, and the first monster
    /// that cannot take a sub slot returns false.
    /// </summary>
    private bool checkDeckSub()
    {
        ulong[] userDeck = UserData.GetDeck((int)mCurrentDeckNo - 1);
        // Slots 0 to 3 are main slots, so the scan starts at index 4 and goes to the end of the
        // deck.
        for (int i = 4; i < userDeck.Length; i++)
        {
            UserMonsterData.Info info = UserMonsterData.GetMonster(userDeck[i]);
            if (info == null)
            {
                continue;
            }
            if (!info.mstData.SpecialParam_IsAvailableSubSlot())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// With no helper or no leader this returns true, so a missing helper never blocks the start.
    /// </summary>
    private bool checkHelperLeader()
    {
        if (mHelpData == null || mHelpData.leader == null)
        {
            return true;
        }
        return mHelpData.leader.mstData.SpecialParam_IsAvailableMainSlot();
    }

    /// <summary>
    /// Every monster in the selected deck, main and sub slots, must pass checkCondition with the
    /// flag true. Failures add to errIds but do not stop the scan, so all failing ids are
    /// collected.
    /// </summary>
    private bool checkUserCondition()
    {
        if (null == mSelMission)
        {
            return true;
        }

        ulong[] userDeck = UserData.GetDeck((int)mCurrentDeckNo - 1);
        List<UserMonsterData.Info> deck = new List<UserMonsterData.Info>();
        bool ret = true;
        for (int i = 0; i < userDeck.Length; i++)
        {
            UserMonsterData.Info info = UserMonsterData.GetMonster(userDeck[i]);
            if (null == info)
            {
                continue;
            }   
            deck.Add(info);
            if (!MissionUserConditionData.checkCondition(mSelMission.userConditionId, info, ref errIds, true))
            {
                ret = false;
            }
        }
        // The combined rule runs only when at least one monster was found. An empty deck passes as
        // far as this rule is concerned.
        if (deck.Count > 0 && !MissionUserConditionData.checkTotalCondition(mSelMission.userConditionId, deck.ToArray(), ref errIds))
        {
            ret = false;
        }
        return ret;
    }

    /// <summary>
    /// Only the helper's leader is checked, with the flag true. A missing helper, leader or mission
    /// passes.
    /// </summary>
    private bool checkHelperCondition()
    {
        if (null == mHelpData || null == mHelpData.leader || null == mSelMission)
        {
            return true;
        }
        return MissionUserConditionData.checkCondition(mSelMission.userConditionId, mHelpData.leader, ref errIds, true);
    }

    /// <summary>
    /// Sets the title by mode, routes both title buttons to OnClickTitleButton, and shows both
    /// buttons before their text is set.
    /// </summary>
    private void InitializeTitleBar()
    {
        if(mViewMode == ViewMode.Quest_e){
            titleBar.Title = r_TitleConfirm;
        }
        else{
            titleBar.Title = r_TitleEvent;
        }
        titleBar.OnClickHandler = OnClickTitleButton;
        titleBar.SetButtonVisible(MenuTitleBar.Button.left_e, true);
        titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, true);

        SetTitleBarString();
    }

    /// <summary>
    /// Left is back and right is start. Subclasses can override the labels.
    /// </summary>
    protected virtual void SetTitleBarString()
    {
        titleBar.SetButtonString(MenuTitleBar.Button.left_e, MenuTitleBar.Kind.back_e);
        titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.start_e);
    }

    /// <summary>
    /// デッキ変更ボタン押下
    /// </summary>
    /// <returns>ボタンカラー変更制御（押下側で制御するためfalse返却）</returns>
    private bool OnClickNumberBtn(string name)
    {
        // Looks up the clicked button's index in NumBtnName. A name that is not found leaves the
        // index at 0, which selects deck 1.
        int max = DeckToggleButtonGroup.NumBtnName.Length;
        int deckNo = 0;
        for (int i = 0; i < max; i++)
        {
            if (name == DeckToggleButtonGroup.NumBtnName[i])
            {
                deckNo = i;
                break;
            }
        }
        // Stores the deck number counted from 1 before changeDeck, because changeDeck's condition
        // checks read mCurrentDeckNo.
        mCurrentDeckNo = (uint)(deckNo + 1);
        mTeamLabel.text = GetTeamName(mCurrentDeckNo);
        AllUIEnabled(true);
        SoundManager.PlaySE(SoundManager.SEID.ok_e);
        changeDeck(deckNo);
        // Clears the button group's drag offset after a switch.
        mNumberBtnGroup.ResetMoveValue();
        return false;
    }

    /// <summary>
    /// Flicks step through decks and wrap around, by simulating a number-button click and then
    /// moving the highlight.
    /// </summary>
    private void OnFlickInput(MenuInput.Direction dir)
    {
        uint deckIdx;
        if (dir == MenuInput.Direction.Left_e)
        {
            // Going left from deck 1 wraps to the last index. Otherwise mCurrentDeckNo minus 2 is
            // the index of the previous deck. Example: deck 3 gives index 1, which is deck 2.
            if (mCurrentDeckNo == 1)
            {
                deckIdx = (uint)(UserData.DeckMaxNum - 1);
            }
            else
            {
                deckIdx = mCurrentDeckNo - 2;
            }
            OnClickNumberBtn(DeckToggleButtonGroup.NumBtnName[deckIdx]);
            mNumberBtnGroup.ChangeCurrent(DeckToggleButtonGroup.NumBtnName[deckIdx]);
        }
        else if (dir == MenuInput.Direction.Right_e)
        {
            // Going right from the last deck wraps to index 0. Otherwise mCurrentDeckNo is already
            // the index of the next deck. Example: with four decks, deck 4 gives index 0 and deck
            // 2 gives index 2.
            if (mCurrentDeckNo + 1 > UserData.DeckMaxNum)
            {
                deckIdx = 0;
            }
            else
            {
                deckIdx = mCurrentDeckNo;
            }
            OnClickNumberBtn(DeckToggleButtonGroup.NumBtnName[deckIdx]);
            mNumberBtnGroup.ChangeCurrent(DeckToggleButtonGroup.NumBtnName[deckIdx]);
        }
    }

    /// <summary>
    /// Handles the back and start buttons based on the phase. Clicks in any other phase are
    /// ignored.
    /// </summary>
    protected bool OnClickTitleButton(MenuTitleBar.Button buttonSide)
    {
        bool ret = true;
        switch (buttonSide)
        {
        case MenuTitleBar.Button.left_e:
            // Back from the deck view exits the scene. Back from the detail view only closes it,
            // and EndSubSceneNotify then eases the deck view back in.
            if (mPhase == Phase.WaitInput_e)
            {
                toBackExit();
            }
            else if (mPhase == Phase.DispMonster_e)
            {
                // Brings back the title that was replaced by the helper title when the helper
                // frame was opened.
                if (mbHelperClickFlg)
                {
                    mbHelperClickFlg = false;
                    if(mViewMode == ViewMode.Quest_e){
                        titleBar.Title = r_TitleConfirm;
                    }
                    else{
                        titleBar.Title = r_TitleEvent;
                    }
                }
                if (mDispMonster != null)
                {
                    mDispMonster.Exit();
                    mDispMonster = null;
                }
            }
            break;
        case MenuTitleBar.Button.right_e:
            // The start checks run in a fixed order, and the first failure shows its dialog and
            // stops. Slot and helper leader failures exit to team edit or helper selection. A
            // condition failure on the user side keeps the player here.
            if (mPhase == Phase.WaitInput_e)
            {
                // A failed cost check is the only case that disables input and enters ShowDialog_e
                // before the dialog. The dialog's callback reopens input, and this case returns
                // false.
                if (!UserData.CheckCost((int)mCurrentDeckNo))
                {
                    sceneDialogBox("errMsgNeedDeckCost", delegate(DialogBoxBase instance, string key, int buttonIdx)
                        {
                            AllUIEnabled(true);
                            mPhase = Phase.WaitInput_e;
                        }, string.Empty, new string[] { string.Empty });
                    AllUIEnabled(false);
                    mPhase = Phase.ShowDialog_e;
                    return false;
                }

                // The following checks read the saved deck data through mCurrentDeckNo, apart from
                // checkDeckMain, which reads the frames on screen.
                if (!checkDeckMain())
                {
                    sceneDialogBox("errMainSlotEquipmentInQuest",
                        delegate(DialogBoxBase dlg, string key, int idx)
                        {
                            easeOutUI();
                            mResult = Result.ToTeamEdit_e;
                            mPhase = Phase.Exit_e;
                        }, string.Empty, new string[] { string.Empty });
                }
                else if (!checkDeckSub())
                {
                    sceneDialogBox("errSubSlotMonsterInQuest",
                        delegate(DialogBoxBase dlg, string key, int idx)
                        {
                            easeOutUI();
                            mResult = Result.ToTeamEdit_e;
                            mPhase = Phase.Exit_e;
                        }, string.Empty, new string[] { string.Empty });
                }
                else if (!checkHelperLeader())
                {
                    sceneDialogBox("errMainHelperEquipmentInQuest",
                        delegate(DialogBoxBase dlg, string key, int idx)
                        {
                            easeOutUI();
                            mResult = Result.ToSelectHelper_e;
                            mPhase = Phase.Exit_e;
                        }, string.Empty, new string[] { string.Empty });
                }
                else if (!checkUserCondition())
                {
                    // Keeps the player on this screen so that another deck can be chosen. The
                    // dialog callback returns the phase to WaitInput_e.
                    sceneDialogBox("errUserConditionInQuest",
                        delegate(DialogBoxBase dlg, string key, int idx)
                        {
                            AllUIEnabled(true);
                            mPhase = Phase.WaitInput_e;
                        }, string.Empty, new string[] { string.Empty });
                }
                else if (!checkHelperCondition())
                {
                    sceneDialogBox("errHelperConditionInQuest",
                        delegate(DialogBoxBase dlg, string key, int idx)
                        {
                            easeOutUI();
                            mResult = Result.ToSelectHelper_e;
                            mPhase = Phase.Exit_e;
                        }, string.Empty, new string[] { string.Empty });
                }
                else if (mCurrentDeckNo != UserData.DeckNo)
                {
                    // A deck that differs from the saved one must be stored on the server first.
                    // SetDeckAPIResultDelegate starts the battle when that succeeds.
                    SendSetDeckApi(mCurrentDeckNo);
                }
                else
                {
                    toStartExit();
                }
            }
            break;
        }
        return ret;
    }

    /// <summary>
    /// Back leads to helper selection. The exit happens when the ease-out tween finishes.
    /// Subclasses can change the target.
    /// </summary>
    protected virtual void toBackExit()
    {
        easeOutUI();
        mResult = Result.ToSelectHelper_e;
        mPhase = Phase.Exit_e;
    }
    /// <summary>
    /// Sets the battle-start result. tweenFinishDelegate calls sceneExit once the ease-out
    /// finishes.
    /// </summary>
    protected virtual void toStartExit()
    {
        easeOutUI();
        mResult = Result.StartBattle_e;
        mPhase = Phase.Exit_e;
    }

    /// <summary>
    /// Opens a monster's details. A frame with no monster does nothing, and the helper frame also
    /// switches the title to the helper title.
    /// </summary>
    private bool OnDeckIconClicked(UIMessage instance, object obj)
    {
        GameObject go = instance.gameObject;
        MonsterFrame frame = go.GetComponent<MonsterFrame>();
        if (frame != null)
        {
            if (frame.Info == null)
            {
                return false;
            }
        }
        // Uses the object's name to spot the helper frame, which CreateDeckUI named after the
        // helper placeholder.
        if (go.name == r_HelperFrameName)
        {
            mbHelperClickFlg = true;
            titleBar.Title = r_TitleHelper;
        }
        SoundManager.PlaySE(SoundManager.SEID.ok_e);
        // The detail view opens only after the ease-out tween finishes, through
        // tweenFinishDelegate calling ShowMonsterDetail.
        mPhase = Phase.ReadyDispMonster_e;
        mSelMonsterinfo = frame.Info;
        easeOutUI();
        return true;
    }

    /// <summary>
    /// Clears any pending flick, keeps only the left button visible for going back, and starts the
    /// MonsterDisplay sub-scene with the chosen monster.
    /// </summary>
    void ShowMonsterDetail()
    {
        mMenuInput.ClearInput();
        titleBar.SetButtonVisible(true, false);
        mDispMonster = this.entrySubScene<MonsterDisplay>(new MonsterDisplay.Param(mSelMonsterinfo, true));
        mPhase = Phase.DispMonster_e;
    }

    /// <summary>
    /// Example: with a localized "Team" of "Team", deck 2 gives "Team2", with no separator added.
    /// </summary>
    private string GetTeamName(uint no)
    {
        Localization loc = Localization.instance;
        return loc.Get("Team") + no;
    }

    /// <summary>
    /// Posts SetDeck with the deck number and the current total power. The phase and disabled input
    /// keep the player from doing anything until the reply arrives.
    /// </summary>
    protected virtual void SendSetDeckApi(uint deckNo)
    {
        int max = UserData.DeckMaxNum;
        // A deck number below 1 becomes 1. When only one deck exists, any number above 1 also
        // becomes 1.
        if (deckNo < 1 || (max == 1 && deckNo > max))
        {
            deckNo = 1;
        }
        // Points the reply to SetDeckAPIResultDelegate before posting.
        mPacket.InitPacket();
        mPacket.Delegate = SetDeckAPIResultDelegate;
        mPacket.SetParam("deck_no", deckNo);
        mPacket.SetParam("total_power", TeamTotalPower.GetCurrentTotalPower());
        mPacket.post("SetDeck", false, false);
        sceneEnterServerAccess();
        AllUIEnabled(false);
        mPhase = Phase.SetDeck_e;
    }

    /// <summary>
    /// 表示で使っているUserDataのデッキ情報を現在選択されているデッキ情報で更新
    /// </summary>
    private void UpdateCurrentDeckInfo()
    {
        // Copies all eight slot ids, four main and four sub, of the selected deck into UserData's
        // current deck.
        uint deckIdx = GetCurrentDeckIdx();
        ulong[] mids = new ulong[8];
        mids[0] = UserData.DeckList[deckIdx].deck1;
        mids[1] = UserData.DeckList[deckIdx].deck2;
        mids[2] = UserData.DeckList[deckIdx].deck3;
        mids[3] = UserData.DeckList[deckIdx].deck4;
        mids[4] = UserData.DeckList[deckIdx].deck5;
        mids[5] = UserData.DeckList[deckIdx].deck6;
        mids[6] = UserData.DeckList[deckIdx].deck7;
        mids[7] = UserData.DeckList[deckIdx].deck8;
        UserData.SetCurrentDeck(mids);
    }

    /// <summary>
    /// Handles the SetDeck reply and ends the server-access state that SendSetDeckApi started.
    /// </summary>
    void SetDeckAPIResultDelegate(PacketBase.Result resultCode, string result_data)
    {
        sceneExitServerAccess();
        switch (resultCode)
        {
        // Only on success is the new deck saved to UserData and the battle started.
        case PacketBase.Result.success_e:
            UserData.DeckNo = mCurrentDeckNo;
            UpdateCurrentDeckInfo();
            toStartExit();
            break;
        // Both of these results show the consistency error dialog and keep the player on this
        // screen.
        case PacketBase.Result.not_found_e:
        case PacketBase.Result.out_of_range_e:
            sceneDialogBox("errConsistencyFailure",
                delegate(DialogBoxBase dlg, string key, int buttonIdx)
                {
                    // After a consistency error the phase returns to input and the UI is enabled
                    // again.
                    AllUIEnabled(true);
                    mPhase = Phase.WaitInput_e;
                }, string.Empty, new string[] { string.Empty });
            break;
        // Any other result passes the packet to NetworkErrorHandler, and the phase stays
        // SetDeck_e.
        default:
            entrySubScene<NetworkErrorHandler>(mPacket);
            break;
        }
    }

    /// <summary>
    /// Turns on or off every input on this screen together: title buttons, avatar, main menu,
    /// monster frames, deck buttons, flicks and the assist button. Hidden title buttons are left
    /// untouched.
    /// </summary>
    protected void AllUIEnabled(bool sw)
    {
        if (titleBar.IsButtonVisible(MenuTitleBar.Button.left_e))
        {
            titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, sw);
        }
        if (titleBar.IsButtonVisible(MenuTitleBar.Button.right_e))
        {
            titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, sw);
        }
        userStatus.AvatarEnabled = sw;
        setMainMenuButtonEnabled(sw);
        mMonsterMesRoot.IsEnabled = sw;
        mNumberBtnGroup.isButtonEnabled = sw;
        mMenuInput.enabled = sw;
        mAssistMesRoot.IsEnabled = sw;

        if (null != mNumberBtnGroup) {
            mNumberBtnGroup.setButtonEnabled(sw);
        }
    }

    /// <summary>
    /// Separate and virtual so that a subclass can handle the main menu in its own way.
    /// </summary>
    protected virtual void setMainMenuButtonEnabled(bool sw)
    {
        mainMenu.ButtonEnabled = sw;
    }

    /// <summary>
    /// Turns the deck number counted from 1 into an array index. It returns 0 when there is a
    /// single deck, or when the number is 0 or beyond the deck count. Example: deck 3 of 4 gives
    /// index 2.
    /// </summary>
    uint GetCurrentDeckIdx()
    {
        int max = UserData.DeckMaxNum;
        if (max == 1 || mCurrentDeckNo == 0 || mCurrentDeckNo > max)
        {
            return 0;
        }
        return mCurrentDeckNo - 1;
    }

    /// <summary>
    /// Shows the quest deck tutorial dialog once. The counter is raised and saved before the dialog
    /// opens, so the next check returns false.
    /// </summary>
    private void showBeginnerAssistDialog()
    {
        SystemData.TutorialInfo tutorialInfo = SystemData.Tutorial;
        if (checkShowBeginnerAssistDialog())
        {
            tutorialInfo.questDeckCheck++;
            SystemData.Tutorial = tutorialInfo;
            sceneDialogBox("tutorialQuestDeckCheck", this.tutorialDelegate);
        }
    }
    /// <summary>
    /// The dialog is due only when the counter is still 0. Subclasses can change this rule.
    /// </summary>
    protected virtual bool checkShowBeginnerAssistDialog()
    {
        SystemData.TutorialInfo tutorialInfo = SystemData.Tutorial;
        return tutorialInfo.questDeckCheck == 0;
    }

    void tutorialDelegate(DialogBoxBase instance, string key, int idx)
    {
    }

    /// <summary>
    /// Returning from the monster detail view shows both title buttons again and replays the
    /// ease-in. That passes back through Tutorial_e before input opens.
    /// </summary>
    protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
    {
        System.Type type = endScene.GetType();
        if (type == typeof(MonsterDisplay))
        {
            titleBar.SetButtonVisible(true, true);
            easeInUI();
            mPhase = Phase.WaitEaseIn_e;
        }
    }
    /// <summary>
    /// Adjusts the layout for the screen aspect: it widens the flick area and pins the deck buttons
    /// to the bottom.
    /// </summary>
    protected override void setMultiAspect()
    {
        // Stretches the rect by offsetY on both sides. Example: an offset of 44 turns (0, 12, 640,
        // 500) into a y of -32 and a height of 588.
        mInputRect.y        -=  _screen.offsetY;
        mInputRect.height   +=  _screen.offsetY * 2;
        if (null != mMenuInput) {
            mMenuInput.InputRect = mInputRect;
        }
        if (null != mPrefabGO) {
            Transform tr = mPrefabGO.transform.Find(r_BtnParentName);
            if (null != tr) {
                _screen.setMultiAspectBottom(tr.gameObject);
            }
        }
    }

    /// <summary>
    /// Gives both labels the same x. Example: a text width of 100 and a number width of 60 give
    /// half of 160, which is 80, minus 60, which is 20.
    /// </summary>
    private void centeringLabel() {
        float totalPowerWidth   = Utility.GetTextWidth(labelTotalPowerNum);
        float strWidth = (totalPowerStrWidth + totalPowerWidth) * 0.5f;
        float posX = strWidth - totalPowerWidth;
        setLabelPosX(labelTotalPowerStr,posX);
        setLabelPosX(labelTotalPowerNum,posX);
    }

    /// <summary>
    /// A null label is skipped. Only the local x changes, and y and z are kept.
    /// </summary>
    void setLabelPosX(UILabel label, float x) {
        if (null != label) {
            Vector3 pos = label.cachedTransform.localPosition;
            pos.x = x;
            label.cachedTransform.localPosition = pos;
        }
    }
}
