using UnityEngine;

/// <summary>
/// クエスト＞ワールドマップの矢印のパスの制御などの設定をするクラスです
/// </summary>
[AddComponentMenu("ObneRix/Quest/Map/QuestMapArrowSetting")]
public class QuestMapArrowSetting : MonoBehaviour {
	/// <summary>
	/// ワールドマップ制限クエストクリア数
	/// </summary>
	public int maxQuestClearCount = 10;
}
