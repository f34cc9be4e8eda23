/*
 * Keeps a party group's team-skill conditions as a list of Condition entries, each carrying two
 * separately counted states: condition with turn, and pazzleCondi with pazzleTurn. SetTeamSkill
 * builds every combination of the members' monster types, looks up team skill ids for each
 * combination, and passes each distinct id to SetCondition. The full SetCondition either
 * overwrites a lower-ranked entry of the same effect type or appends a new entry. UpdateCondition
 * and AddTurn count down the two turn counters for entries whose turn type matches the drop flag,
 * and Correction copies pazzleTurn back into turn. The remaining members query, toggle or remove
 * entries by code, index or advantage flag.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class TeamSkillCondition : TeamCondition {
    /// <summary>
    /// Set by SetTeamSkill before MonsterTypePerm runs, since the recursion reads each member's
    /// monsterType array from here.
    /// </summary>
    private MonsterModel.TmpMonsterStatus[] mainMonsterList;
    /// <summary>
    /// Expired entries are not removed by the turn updates; their condition or pazzleCondi is set
    /// to 0, and they stay in the list until a delete or Clear call.
    /// </summary>
    public List<Condition> conditionList = new List<Condition>();

	public TeamSkillCondition(MonsterModelData.PartyGroup Group) : base(Group) {
        mMyGroup = Group;
    }

    /// <summary>
    /// Always reports room for another condition, since entries are appended to a growable list.
    /// </summary>
    public override bool CheckSpace() {
        return true;
    }

    /// <summary>
    /// Skill ids are collected without duplicates, in first-seen order, across all type
    /// combinations, so a skill matched by several combinations is registered once.
    /// </summary>
    public void SetTeamSkill(MonsterModel.TmpMonsterStatus[] mainList) {
        // パーテイーの行動全組み合わせのカウント
        mainMonsterList = mainList;

        var typeListAll = new List<int[]>();
        // The recursion fills and returns the same list it is given, so the assignment only
        // matters for the null case checked next.
        typeListAll = MonsterTypePerm(0, null, typeListAll);

        if (typeListAll == null) {
            return;
        }

        var teamSkillIdList = new List<int>();
        foreach (var monsterType in typeListAll) {
            var skillIds = TeamSkillConditionData.GetTeamSkillId(monsterType);
            if (skillIds != null) {
                foreach (var id in skillIds) {
                    if(!teamSkillIdList.Contains(id)) {
                        teamSkillIdList.Add(id);
                    }
                }
            }
        }
        foreach (var skillId in teamSkillIdList) {
            SetCondition(skillId);
        }
    }

    /// <summary>
    /// モンスター属性の組み合わせ
    /// </summary>
    private List<int[]> MonsterTypePerm(int monsterIndex, int[] typeComb, List<int[]> typeList) {
        if (typeList == null) {
            return null;
        }

        if (typeComb == null) {
            typeComb = new int[mainMonsterList.Length];
        }
        
        // Index 0 is always used even when its value is 0, so a member with no types still
        // contributes one slot and every combination stays full length.
        for (var i = 0; i < mainMonsterList[monsterIndex].monsterType.Length; i++) {
            // モンスタータイプがない場合で、i>=1のとき
            if (i > 0 && mainMonsterList[monsterIndex].monsterType[i] == 0) {
                continue;
            }

            // 順列作成
            if (monsterIndex < typeComb.Length) {
                typeComb[monsterIndex] = mainMonsterList[monsterIndex].monsterType[i];
            }

            // メンバー数繰り返したら終わる
            if (monsterIndex + 1 < mainMonsterList.Length) {
                MonsterTypePerm(monsterIndex + 1, typeComb, typeList);
            }
            else if(!typeList.Any(t => t.SequenceEqual(typeComb))) {
                typeList.Add((int[])typeComb.Clone());
          }
        }

        return typeList;
    }


    /// <summary>
    /// flg picks which code is compared: true checks pazzleCondi, false checks condition. A code of
    /// 0 is never reported as present, since expired entries hold 0.
    /// </summary>
    public override bool CheckCondition(int con, bool flg) {
        if (con == 0 || conditionList == null) {
            return false;
        }

        for (int i = 0; i < conditionList.Count; i++) {
            if (flg) {
                var cond = conditionList[i];
                if (cond.pazzleCondi == con) {
                    return true;
                }
            }
            if (!flg) {
                if (conditionList[i].condition == con) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Entries whose pazzleCondi has expired to 0 are ignored, so only live entries of the given
    /// effect type count.
    /// </summary>
    public override bool CheckConditionType(string type) {
        if (conditionList == null) {
            return false;
        }

        for (int i = 0; i < conditionList.Count; i++) {
            var cond = conditionList[i];
            if (cond.pazzleCondi == 0) {
                continue;
            }
            
            if (cond.effectOwType == null) {
                continue;
            }
            if (cond.effectOwType.Equals(type)) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only the first live entry of the given type decides the result; later entries of the same
    /// type are not checked.
    /// </summary>
    public override bool CheckConditionTypeRank(string type, int rank) {
        if (conditionList == null) {
            return false;
        }

        for (int i = 0; i < conditionList.Count; i++) {
            var cond = conditionList[i];
            if (cond.pazzleCondi == 0) {
                continue;
            }
            if (cond.effectOwType == null) {
                continue;
            }
            if (cond.effectOwType.Equals(type)) {
                return !cond.checkRankOverwrite(rank);
            }
        }

        return false;
    }

    /// <summary>
    /// Gives the turn of the first entry with the code, or -1 when no entry matches.
    /// </summary>
    public override int GetRemainingTimeByType(int con) {
        if (conditionList == null) {
            return -1;
        }

        for (int i = 0; i < conditionList.Count; i++) {
            var cond = conditionList[i];
            if (cond.condition == con) {
                return conditionList[i].turn;
            }
        }

        return -1;
    }

    public override float GetPower(int num) {
        if (conditionList == null || num < 0 || num >= conditionList.Count) {
            return 0f;
        }
        return conditionList[num].power;
    }

    /// <summary>
    /// Gives the power of the first entry with the code, enabled or not, or -1 when no entry has
    /// it.
    /// </summary>
    public override float GetPowerByType(int con) {
        if (conditionList == null) {
            return 0f;
        }

        for (int i = 0; i < conditionList.Count; i++) {
            var cond = conditionList[i];
            if (cond.condition == con) {
                return conditionList[i].power;
            }
        }
        return -1f;
    }
    /// <summary>
    /// An index past the end gives a default Condition rather than an error.
    /// </summary>
    public override Condition GetCondition(int num) {
        if (conditionList == null || num >= conditionList.Count) {
            return new Condition();
        }
        return conditionList[num];
    }

    /// <summary>
    /// コンディションタイプから削除
    /// </summary>
public override bool DeleteConditionWithNum(int conditionNo)
{
    bool Deleted = false;

    if (conditionList == null)
    {
        return false;
    }

    if (conditionNo <= 0)
    {
        return false;
    }

        int Count = conditionList.RemoveAll(c => c.condition == conditionNo);
       Deleted = Count > 0 ? true : false;

    return Deleted;
}


    /// <summary>
    /// Removes by list position, so indices of later entries shift down by one.
    /// </summary>
    public override bool DeleteCondition(int num) {
        if (conditionList == null || num >= conditionList.Count) {
            return false;
        }

        conditionList.RemoveAt(num);
        return true;
    }

    /// <summary>
    /// Collects all entries with the code, including disabled ones, as a fresh array.
    /// </summary>
    public override Condition[] GetConditionInfo(int con) {
        if (conditionList == null) {
            return null;
        }
        var filteredList = conditionList.FindAll(c => {
            return c.condition == con;
        });
        return filteredList == null ? new Condition[0] : filteredList.ToArray();
    }

    public override int GetIcon(int num) {
        if (conditionList == null || num >= conditionList.Count) {
            return 0;
        }
        return conditionList[num].icon;
    }

    /// <summary>
    /// Sums only enabled entries with the code. Example: enabled powers 0.5 and 1.0 plus a disabled
    /// 2.0 give 1.5.
    /// </summary>
    public override float GetTotalPower(int con) {
        float tmp = 0.0f;
        if (conditionList == null) {
            return tmp;
        }
        for (int i = 0; i < conditionList.Count; i++) {
            var cond = conditionList[i];
            if (cond.condition == con) {
                var c = conditionList[i];
                if (c.enable) {
                    tmp += conditionList[i].power;
                }
            }
        }
        return tmp;
    }

    /// <summary>
    /// Counts matching entries whether enabled or not, unlike GetTotalPower.
    /// </summary>
    public override uint GetTotalCount(int con) {
        if (conditionList == null) {
            return 0;
        }
        var filteredList = conditionList.FindAll(c => {
            return c.condition == con;
        });
        return (uint)(filteredList == null ? 0 : filteredList.Count);
    }

    /// <summary>
    /// An entry with attr 0 always counts; an entry with a nonzero attr is skipped when
    /// CheckEnableAttr rejects it against the converted attribute flag. Disabled entries are
    /// skipped as in the single-argument overload.
    /// </summary>
    public override float GetTotalPower(int con, uint attr) {
        float tmp = 0.0f;
        if (conditionList == null) {
            return tmp;
        }

        uint obnerixAttr = ObneRixAttr.ConvertAttrToFlg(attr);

        for (int i = 0; i < conditionList.Count; i++) {
            var cond = conditionList[i];
            if (cond.condition == con) {
                // ペットの属性に対応していない属性時
                if (!ObneRixAttr.CheckEnableAttr(obnerixAttr, (uint)conditionList[i].attr)) {
                    var attributes = conditionList[i];
                    if (attributes.attr != 0) {
                        continue;
                    }
                }

                var c = conditionList[i];
                if (c.enable) {
                    tmp += conditionList[i].power;
                }
            }
        }
        return tmp;
    }

    /// <summary>
    /// Changes every entry with the code. The entry is copied out, changed and stored back so the
    /// change lands in the list.
    /// </summary>
    public override void setEnable(int con, bool bValue) {
        if (conditionList == null) {
            return;
        }

        for (int i = 0; i < conditionList.Count; i++) {
            if (conditionList[i].condition == con) {
                var tmp = conditionList[i];
                tmp.enable = bValue;
                conditionList[i] = tmp;
            }
        }
    }

    public int SetCondition(int skillId) {
        
        return 0;
    }

    /// <summary>
    /// コンディション登録
    /// </summary>
    public override int SetCondition(int skillId, int con, int attr, int turn, float power, int icon, 
                                        string effectOwType, int effectOwRank, 
                                        bool advantage, bool turnType, bool skipUpdate = false,
                                        int exParam1 = 0, MonsterModel useMonsterModel = null,
                                        int effectOl = 0) {
        if (conditionList == null) {
            return -1;

        }

        // Looks for the first live entry with the same effect type and a lower rank and replaces
        // all its fields in place. Example: an existing rank 2 entry and a new rank 3 of the same
        // type is overwritten, returning 1; a new rank 1 instead appends.
        var isChanged = false;
        for (var i = 0; i < conditionList.Count; i++) {
            if (0 < conditionList[i].pazzleCondi) {
                if (conditionList[i].effectOwType != null && conditionList[i].effectOwType.Equals(effectOwType)) {
                    if (conditionList[i].effectOwRank < effectOwRank) {
                        Condition newCondition = conditionList[i];
                        newCondition.skillId = skillId;
                        newCondition.condition = con;
                        newCondition.attr = attr;
                        newCondition.pazzleCondi = con;
                        newCondition.turn = turn;
                        newCondition.pazzleTurn = turn;
                        newCondition.power = power;
                        newCondition.effectOwType = effectOwType;
                        newCondition.effectOwRank = effectOwRank;
                        newCondition.icon = icon;
                        newCondition.enable = true;
                        newCondition.advantage = advantage;
                        newCondition.turnType = turnType;
                        newCondition.skipUpdate = skipUpdate;
                        conditionList[i] = newCondition;
                        isChanged = true;
                        break;
                    }
                }
            }
        }
        // An existing entry of the same type with equal or higher rank does not block the append
        // below, so both entries stay in the list.
        if (isChanged) {
            return 1;
        }

        // Both counters start from the same turn and code, then run down separately in
        // UpdateCondition and AddTurn.
        var tmpConditon = new Condition();
        tmpConditon.skillId = skillId;
        tmpConditon.condition = con;
        tmpConditon.attr = attr;
        tmpConditon.pazzleCondi = con;
        tmpConditon.turn = turn;
        tmpConditon.pazzleTurn = turn;
        tmpConditon.power = power;
        tmpConditon.effectOwType = effectOwType;
        tmpConditon.effectOwRank = effectOwRank;
        tmpConditon.icon = icon;
        tmpConditon.enable = true;
        tmpConditon.advantage = advantage;
        tmpConditon.turnType = turnType;
        tmpConditon.skipUpdate = skipUpdate;
        conditionList.Add(tmpConditon);
        return 0;
    }

    /// <summary>
    /// Only enabled entries with a code from 1 to 93 whose CheckTurnType result equals drop are
    /// advanced. Returns true only when a skip flag was used up, not when a turn ran out.
    /// </summary>
    public override bool UpdateCondition(bool drop) {
        if (conditionList == null) {
            return false;
        }
        bool statusChange = false;
        for (int i = 0; i < conditionList.Count; i++) {
            if (!conditionList[i].enable) {
                continue;
            }

            if (0 < conditionList[i].condition && conditionList[i].condition < 94) {
                if (drop == CheckTurnType(conditionList[i].skillId)) {
                    var tmp = conditionList[i];
                    // ターン更新をスキップする場合
                    if (tmp.skipUpdate) {
                        tmp.skipUpdate = false;
                        conditionList[i] = tmp;
                        statusChange = true;
                    }
                    else {
                        tmp.turn = tmp.turn - 1;
                        // Example: turn 1 becomes 0 and the code is set to 0, which the queries
                        // treat as absent.
                        if (tmp.turn <= 0) {
                            tmp.condition = 0;
                        }
                        conditionList[i] = tmp;
                    }
                }
            }
        }
        return statusChange;
    }

    /// <summary>
    /// Runs the pazzleTurn countdown with the same range and turn-type filter as UpdateCondition,
    /// but ignores enable.
    /// </summary>
    public override void AddTurn(bool drop) {
        if (conditionList == null) {
            return;
        }
        for (int i = 0; i < conditionList.Count; i++) {
            var condList = conditionList[i];
            if (0 < condList.pazzleCondi && condList.pazzleCondi < 94) {
                if (drop == CheckTurnType(conditionList[i].skillId)) {
                    // ターン更新をスキップする場合
                    if (conditionList[i].skipUpdate) {
                        continue;
                    }
                    else {
                        var tmp = conditionList[i];
                        tmp.pazzleTurn = tmp.pazzleTurn - 1;
                        // On expiry effectOwType is emptied as well, so the type checks and the
                        // overwrite search in SetCondition no longer match this entry.
                        if (tmp.pazzleTurn == 0) {
                            tmp.pazzleCondi = 0;
                            tmp.effectOwType = string.Empty;
                            conditionList[i] = tmp;
                        }
                        else {
                            conditionList[i] = tmp;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies pazzleTurn into turn for entries with a code from 1 to 93. Stops at the first entry
    /// whose turn is zero or below, clears its code and returns true, so entries after it are not
    /// synced in that call.
    /// </summary>
    public override bool Correction() {
        if (conditionList == null) {
            return false;
        }
        for (int i = 0; i < conditionList.Count; i++) {
            var condList = conditionList[i];
            if (0 < condList.condition && condList.condition < 94) {
                var tmp = conditionList[i];
                tmp.turn = tmp.pazzleTurn;
                if (tmp.turn <= 0) {
                    tmp.condition = 0;
                    conditionList[i] = tmp;
                    return true;
                }
                else {
                    conditionList[i] = tmp;
                }
            }
        }
        return false;
    }


    public override void Clear() {
        if (conditionList != null) {
            conditionList.Clear();
        }
    }


    /// <summary>
    /// Removes by index, like DeleteCondition, but without a range check.
    /// </summary>
    public override void Clear(int num) {
        if (conditionList != null) {
            conditionList.RemoveAt(num);
        }
    }
    
    /// <summary>
    /// Removes every entry flagged advantage, whatever its code or enable state.
    /// </summary>
    public override void DeleteAdvantage() {
        if (conditionList != null) {
            conditionList.RemoveAll(c => {
                return c.advantage;
            });
        }
    }

    /// <summary>
    /// The complement of DeleteAdvantage: removes every entry without the advantage flag.
    /// </summary>
    public override void DeleteDisadvantage() {
        if (conditionList != null) {
            conditionList.RemoveAll(c => {
                return !c.advantage;
            });
        }
    }

    /// <summary>
    /// Skill ids of enabled entries without the advantage flag; the same id appears once per
    /// matching entry.
    /// </summary>
    public override int[] GetDisadvantage() {
        var disadList = new List<int>();
        if (conditionList == null) {
            return disadList.ToArray();
        }
        for (int i = 0; i < conditionList.Count; i++) {
            var condList = conditionList[i];
            if (!condList.enable) {
                continue;
            }
            var condi = conditionList[i];
            if ( !condi.advantage) {
                disadList.Add(conditionList[i].skillId);
            }
        }
        return disadList.ToArray();
    }

    /// <summary>
    /// Entries whose code is 0 and skills with no SkillData record are left out of the log.
    /// </summary>
    public override void DebugShow() {
        Debug.Log("condition show");
        if (conditionList == null) {
            return;
        }
            
        for (int i = 0; i < conditionList.Count; i++) {
            var condList = conditionList[i];
            if (condList.condition == 0) {
                continue;
            }
            var condi = conditionList[i];
            var data = SkillData.GetSkill(condi.skillId);
            if (data != null) {
                Debug.Log(data.Name + " Rare:" + data.rare + " :" + conditionList[i].condition + " :" + conditionList[i].power);
            }
        }
    }

    public TeamSkillCondition CloneTeamSkill() {
        // MemberwiseClone copies references, so the condition array and conditionList are given
        // their own copies.
        var teamSkillCon = (TeamSkillCondition)MemberwiseClone();
        if (condition != null) {
            teamSkillCon.condition = (Condition[]) condition.Clone();
        }
        if (conditionList != null) {
            teamSkillCon.conditionList = new List<Condition>(conditionList);
        }
        // MemberwiseClone copies the mainMonsterList reference, so the clone and the source share
        // that array.
        return teamSkillCon;
    }

}
