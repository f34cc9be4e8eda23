/*
 * Builds a list of one category's quests sorted by questOrder, counts how many are cleared, and
 * calls a callback for each quest on a chosen map. Later lookups read that list: the first and
 * last quest on a map, the neighbours of a quest id, and access by index. InitQuestList has to run
 * first, and until then every lookup returns null.
 */
using System.Collections.Generic;
using System;
using ObneRix;

public class QuestMapList {

  public delegate void CreateQuestNode(QuestData.Info qInfo);

  public string CurrentMapId {
    get {
      return this.currentMapId;
    }
    set {
      this.currentMapId = value;
    }
  }

  public int ClearCount {
    get {
      return this.clearCount;
    }
  }

  public void InitQuestList(QuestCategory category, string mapId, CreateQuestNode createQuestNodeCallback) {
    
    // The list is cleared before the null check, so a null query leaves an empty list while
    // clearCount keeps its previous value.
    this.questList.Clear();

    var query = QuestData.getQuestList((int)category);

    this.currentMapId = mapId;

    if (null == query) {
      return;
    }

    // Cleared quests are counted across the whole category, not just the current map.
    this.clearCount = 0;
    foreach (var qInfo in query) {
      if (null == qInfo) {
        continue;
      }   
      if (UserQuestData.IsQuestCleared(qInfo.questId)) {
        ++this.clearCount;
      }
    }
    
    // 複数マップで"questOrder"が重複しているのでソートを行います
    Array.Sort<QuestData.Info>(query, (QuestData.Info x, QuestData.Info y)=>{
      // Descending order, so the callback gets this map's quests highest questOrder first.
      // Array.Sort reorders the array returned by getQuestList itself.
      return y.questOrder - x.questOrder;
    });

    foreach (var qInfo in query) {

      if (null == qInfo) {
        continue;
      }

      this.questList.Add(qInfo);

      if (mapId != qInfo.mapId) {
        continue;
      }
    
      createQuestNodeCallback(qInfo);
    }

    // Sorted again in ascending order so index 0 holds the lowest questOrder. The first/last
    // searches and the next/previous neighbours depend on this order.
    this.questList.Sort((QuestData.Info a, QuestData.Info b)=>{
      return a.questOrder-b.questOrder;
    });
  }

  /// <summary>
  /// ワールドマップ上にある先頭のクエスト情報を取得
  /// </summary>
  public QuestData.Info GetFirstQuest(string mapId = null) {
    if (null == mapId) {
      mapId = this.currentMapId;
    }
    if (null == mapId) {
      return null;
    }
    // Returns the quest with the lowest questOrder on the map.
    for (int i=0, length=this.questList.Count ; i<length ; i++) {
      if (mapId != this.questList[i].mapId) {
        continue;
      }
      return this.questList[i];
    }
    return null;
  }

  /// <summary>
  /// ワールドマップ上にある先頭のクエストIDを取得
  /// </summary>
  public string GetFirstQuestId(string mapId = null) {
    var first = this.GetFirstQuest(mapId);
    return null != first ? first.questId : null;
  }

  /// <summary>
  /// ワールドマップ上にある末尾のクエスト情報を取得
  /// </summary>
  public QuestData.Info GetLastQuest(string mapId = null) {
    if (null == mapId) {
      mapId = this.currentMapId;
    }
    if (null == mapId) {
      return null;
    }

    // Scans from the end to find the quest with the highest questOrder on the map.
    for (int i=this.questList.Count-1 ; 0 <= i ; i--) {
      if (mapId != this.questList[i].mapId) {
        continue;
      }
      return this.questList[i];
    }
    return null;
  }
  
  /// <summary>
  /// ワールドマップ上にある末尾のクエストIDを取得
  /// </summary>
  public string GetLastQuestId(string mapId = null) {
    var last = this.GetLastQuest(mapId);
    return null != last ? last.questId : null;
  }

  /// <summary>
  /// ワールドマップ上にある次のクエスト情報を取得
  /// </summary>
  public QuestData.Info GetNextQuest(string questId) {
    return this.getQuestNextOrPrev(questId, 1);
  }
  
  /// <summary>
  /// ワールドマップ上にある前のクエスト情報を取得
  /// </summary>
  public QuestData.Info GetPrevQuest(string questId) {
    return this.getQuestNextOrPrev(questId, -1);
  }
  
  /// <summary>
  /// リストにある情報をインデックス指定で取得
  /// </summary>
  public QuestData.Info GetQuestAtIndex(int index) { 
  
    if (index < 0 || this.questList.Count <= index) {
      return null;
    }

    return this.questList[index];
  }

  /// <summary>
  /// 新規にプレーできるクエストがあるかどうか
  /// </summary>
  public bool IsExistsNotPlayQuestWithCategory(QuestCategory category) {

    var query = QuestData.getQuestList((int)category);

    if (null == query) {
      return false;
    }

    // Returns true at the first quest that is both enabled and new for the user.
    foreach (var info in query) {
      if (!UserQuestData.IsQuestEnable(info.questId)) {
        continue;
      }
      if (!UserQuestData.IsNewQuest(info.questId)) {
        continue;
      }
      return true;
    }

    return false;
  }

  /// <summary>
  /// Neighbours come from the whole category list, so the next quest may be on another map.
  /// Example: with the list A, B, C, GetNextQuest for C's id gives null, and so does an unknown id.
  /// </summary>
  private QuestData.Info getQuestNextOrPrev(string questId, int dir) {
    var qInfo = this.questList.Find((QuestData.Info info) => { return questId == info.questId; });

    if (null == qInfo) {
      return null; 
    }
    int index = this.questList.IndexOf(qInfo) + dir;
    if (index < 0 || this.questList.Count <= index) {
      return null;
    } 

    return this.questList[index];
  }

  private List<QuestData.Info> questList=new List<QuestData.Info>();
  private string currentMapId;
  private int clearCount;
}
