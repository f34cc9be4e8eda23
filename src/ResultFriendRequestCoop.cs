/// <summary>
/// フレンド申請のダイアログ名を変更したもの.
/// </summary>
public class ResultFriendRequestCoop: ResultFriendRequest {

	/// <summary>
	/// アウェイク.
	/// </summary>
	protected override void AwakeScene() {
		// Set before base.AwakeScene and well before the first update, which builds the dialog
		// from this name.
		dialogFriendName = "DialogFriendCheckAtBattleResultCoop";
		base.AwakeScene();
	}
}
