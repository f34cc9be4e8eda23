/*
 * Shows one helper entry: its avatar, its leader monster, its nickname and its level. awakeWindow
 * creates the avatar and monster frames and finds the two labels. Each assignment to HelperInfo
 * then pushes the new data into every part that exists.
 */
using UnityEngine;

/// <summary>
/// ヘルパー１件を表示するフレームクラス。
/// ヘルパー検索、フレンドヘルパー一覧、フレンド検索で
/// ヘルパーを表示するときに使用します。
/// </summary>
public class HelperFrame : PrefabWindowBase
{
	private AvatarFrame _avatarFrame;
	private MonsterFrame _monsterFrame;
	private HelperData.Info _helperInfo;
	private UILabel _nameLabel;
	private UILabel _rankLabel;

	protected override void awakeWindow( )
	{
		GUIManager gui = Singleton<GUIManager>.GetInstance();
		
		Transform trans = gameObject.transform;

		_avatarFrame = gui.CreateAvatarFrame(trans, trans.Find("avatar"));
		// The avatar is display only here, so its button is turned off.
		_avatarFrame.ActiveButton = false;

		// デフォルトでヘルパーモード
		_monsterFrame = gui.CreateMonsterFrame<MonsterFrame>(trans, trans.Find("monster"));
		// Set once here; every helper this frame shows uses helper view mode.
		_monsterFrame.FrameViewMode = MonsterFrame.ViewMode.helper_e;

		_nameLabel = getWidget<UILabel>("name");
		_rankLabel = getWidget<UILabel>("rank");
	}

	public HelperData.Info HelperInfo
	{
		get
		{
			return _helperInfo;
		}

		set
		{
			_helperInfo = value;

			if (_nameLabel != null)
			{
				_nameLabel.text = _helperInfo.nickname;
			}

			if(_rankLabel != null)
			{
				_rankLabel.text = _helperInfo.level.ToString();
			}

			if (_monsterFrame != null)
			{
				_monsterFrame.Info = _helperInfo.leader;
			}

			if (_avatarFrame != null)
			{
				_avatarFrame.AvatarId = _helperInfo.avatarId;
				// Marked as a favorite only when type equals 1; any other type clears the mark.
				_avatarFrame.MyFavorite = (_helperInfo.type == 1);
			}
		}
	}
}
