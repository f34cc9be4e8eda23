/// <summary>
/// コンティニュー・リタイア確認ダイアログのボタン番号 (DialogBoxBase.OnFinish の buttonIdx).
/// 0番が「はい」(あきらめる・戻る側), 1番が「いいえ」.
/// </summary>
public enum DialogOnClickButtonID
{
	YES = 0,
	NO = 1,
}
