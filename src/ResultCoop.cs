/*
 * Runs the co-op result screen. It reads the party and a survival flag from the scene's input
 * data, and when that flag is false it shows a participation-reward presentation instead of the
 * normal reward setup. StartScene must run first, because it fills isClearReward and partyMember,
 * which initGetMonster and ToFriendRequest read. Each ToFriendRequest offers the next party member
 * who is not yet a friend. When a ResultFriendRequest sub-scene ends, ToFriendRequest is called
 * again, so requests move through the party one member at a time.
 */
using UnityEngine;

//CO-OP参加報酬クラス
public class ResultCoop : Result
{
	//================================================================================
	//enum
	//================================================================================

	//================================================================================
	//Const(定数定義)
	//================================================================================

	//================================================================================
	//Static(静的メンバ)
	//================================================================================

	//================================================================================
	//Mamber(メンバ)
	//================================================================================

	// 入力データ
	ResultCoop.InParam resultParam;

	/// <summary>パーティメンバー</summary>
	HelperData.Info[]	partyMember;

	/// <summary>報酬を手に入れたかどうか</summary>
	bool				isClearReward;

	/// <summary>
	/// Cursor into partyMember that persists across ToFriendRequest calls. getNotFriend advances it
	/// past every entry it examines, so no member is offered twice.
	/// </summary>
	int					requestIndex;//フレンドリクエストで表示する助っ人のインデックス

	public class InParam : Result.Data
	{
		public HelperData.Info[]	partyMember;	// パーティメンバー
		public bool					isAlive;		// MVP生きてるか
	};

	//================================================================================
	//Script(処理)
	//================================================================================
	protected override void StartScene()
	{
		base.StartScene();

		resultParam = this.getParamData<ResultCoop.InParam>();
		// Without input data the fields keep their defaults, so isClearReward is false and
		// partyMember is null.
		if(null == resultParam)	{ return; }

		isClearReward = resultParam.isAlive;
		partyMember = resultParam.partyMember;

		//報酬がない時はタイトルを参加賞に
		if(isClearReward == false)
		{
			ModeQuestMenu.titleBar.Title = "title_participation_reward";
		}
	}

	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		// リクエストの後処理

		if(endScene is ResultFriendRequest)
		{
			ToFriendRequest();
		}
		else
		{
			base.EndSubSceneNotify(endScene, result);
		}
	}

	protected override void initGetMonster()
	{
		// With no clear reward, the monster node is shown and the base reward setup is skipped.
		// The message then depends only on whether any exp or money was earned.
		if(isClearReward == false)
		{
			setMonsterNodeVisible(true);

			if(null != messageLabel)
			{
				messageLabel.enabled = true;

				// 経験値かお金を得ていたら
				if(0 < getExp || 0 < getMoney)
				{
					// 参加を称える文言を表示
					messageLabel.text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.ResultMenuLib, "messageOfParticipationReward");
				}
				// 何も得ていなければ
				else
				{
					messageLabel.text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.ResultMenuLib, "messageOfNoReward");
				}
			}
		}
		else
		{
			base.initGetMonster();
		}
	}

	protected override void ToFriendRequest()
	{
		// フレンドリクエスト用の助っ人を抽出
		tookHelper = getNotFriend(ref requestIndex, partyMember);

		base.ToFriendRequest();
	}

	protected override void RaidDialogDelegate(DialogBoxBase instance, string key, int idx)
	{
		base.RaidDialogDelegate(instance, key, idx);
	}

	protected override void EntryResultFriendRequestScene()
	{
		// リザルト・フレンドリクエスト共通処理
		friendRequestScene = entrySubScene<ResultFriendRequestCoop>(new ResultFriendRequest.Param(getIO<ModeQuestMenu.Param>(), tookHelper));
	}

	protected bool checkAlreadyFriend(HelperData.Info target)
	{
		if(null == target)
		{
			return false;
		}
		else
		{
			return (uint)HelperData.FriendType.Friend_e == target.type;
		}
	}

	/// <summary>
	/// Scans from index and returns the first entry that is not a friend, leaving index just past
	/// it. A null entry counts as not a friend and is returned. If every remaining entry is a
	/// friend, the last one examined is returned; if index is already at the end, the result is
	/// null.
	/// </summary>
	protected HelperData.Info getNotFriend(ref int index, HelperData.Info[] helperArray)
	{
		if(null == helperArray)
		{
			return null;
		}

		HelperData.Info retHelper = null;

		while(index < helperArray.Length)
		{
			retHelper = helperArray[index++];
			if(!checkAlreadyFriend(retHelper))
			{
				//すでに自分とフレンドではないキャラを助っ人として渡す
				break;
			}
		}

		return retHelper;
	}
}
