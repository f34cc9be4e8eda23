/*
 * Shows a player card with name, rank, avatar, leader monster and total power, taken from one of
 * four sources: mail, friend, search result or helper. Each source has its own setter, and all of
 * them fill the same widgets. awakeWindow binds the widgets, creates avatar and monster frames in
 * place of their icon textures and registers long-press handlers on both frames. Callers attach
 * actions with SetAvatarButtonDelegate and SetMonsterButtonDelegate, which send the press back
 * with the caller's key and this card. awakeWindow must run before any setter, because setters
 * skip labels and frames that are still null.
 */
using UnityEngine;

public class AdditionalSender : PrefabWindowBase
{
	private FriendData.MailInfo		mInfo = null;
	public  FriendData.MailInfo		MailInfo
	{
		get { return mInfo; }
		set
		{
			mInfo = value;

			// The sender is looked up among friends. When found, the friend's data is shown, and
			// fInfo, which FriendInfo returns, is replaced by it.
			fInfo = FriendData.GetFriend(mInfo.gameuserId);
			if (fInfo != null)
			{
				if (nameLabel)
				{
					nameLabel.text = fInfo.nickname;
				}
				if (rankLabel)
				{
					rankLabel.text = string.Format("{0}", fInfo.level);
				}
				if(avatarFrame)
				{
					avatarFrame.AvatarId = (uint)fInfo.avatarId;
				}
				if(monsterFrame)
				{
					MonsterData.Info monster = fInfo.leader.mstData;
					if (monster != null)
					{
						monsterFrame.MonsterInfo = monster;
					}
				}
				TeamTotalPower.SetLabelTotalPower(totalPowerLabel, fInfo.totalPower);
			}
			else
			{
				// The path for a sender who is not a friend uses the mail's own fields and leaves
				// the total power label unchanged.
				if (nameLabel)
				{
					nameLabel.text = mInfo.nickname;
				}
				if (rankLabel)
				{
					rankLabel.text = string.Format("{0}", mInfo.level);
				}
				if(avatarFrame)
				{
					avatarFrame.AvatarId = mInfo.avatarId;
				}
				if(monsterFrame)
				{
					MonsterData.Info monster = MonsterData.GetMonster(mInfo.monsterId);
					if (monster != null)
					{
						monsterFrame.MonsterInfo = monster;
					}
				}
			}

		}
	}
	
	private FriendData.Info	fInfo = null;
	public FriendData.Info FriendInfo
	{
		get { return fInfo; }
		set
		{
			fInfo = value;
			if (nameLabel)
			{
				nameLabel.text = fInfo.nickname;
			}
			if (rankLabel)
			{
				rankLabel.text = string.Format("{0}", fInfo.level);
			}
			if (avatarFrame)
			{
				avatarFrame.AvatarId = (uint)fInfo.avatarId;
			}
			if (monsterFrame)
			{
				MonsterData.Info monster = fInfo.leader.mstData;
				if( monster != null)
				{
					monsterFrame.MonsterInfo = monster;
					// The friend, search and helper setters also show the leader's arousal against
					// the monster's maximum.
					monsterFrame.SetArousal((int)fInfo.leader.arousal,monster.arousalMax);
				}
			}
			TeamTotalPower.SetLabelTotalPower(totalPowerLabel, fInfo.totalPower);
		}
	}
	
	private FriendData.SearchResult sInfo = null;
	public FriendData.SearchResult SearchResultInfo
	{
		get { return sInfo; }
		set
		{
			sInfo = value;
			if (nameLabel)
			{
				nameLabel.text = sInfo.nickname;
			}
			if (rankLabel)
			{
				rankLabel.text = string.Format("{0}", sInfo.level);
			}
			if (avatarFrame)
			{
				avatarFrame.AvatarId = (uint)sInfo.avatarId;
			}
			if (monsterFrame)
			{
				MonsterData.Info monster = sInfo.leader.mstData;
				if( monster != null)
				{
					monsterFrame.MonsterInfo = monster;
					monsterFrame.SetArousal((int)sInfo.leader.arousal,monster.arousalMax);
				}
			}
			TeamTotalPower.SetLabelTotalPower(totalPowerLabel, sInfo.totalPower);
		}
	}

	private HelperData.Info hInfo = null;
	public HelperData.Info	HelperInfo
	{
		get { return hInfo; }
		set
		{
			hInfo = value;
			if (nameLabel)
			{
				nameLabel.text = hInfo.nickname;
			}
			if (rankLabel)
			{
				rankLabel.text = string.Format("{0}", hInfo.level);
			}
			if (avatarFrame)
			{
				avatarFrame.AvatarId = hInfo.avatarId;
			}
			// Unlike the other setters, this one accepts a helper without a leader and leaves the
			// monster frame as it was.
			if (monsterFrame && hInfo.leader != null)
			{
				MonsterData.Info monster = hInfo.leader.mstData;
				if( monster != null)
				{
					monsterFrame.MonsterInfo = monster;
					monsterFrame.SetArousal(hInfo.leader.arousal,monster.arousalMax);
				}
			}
			TeamTotalPower.SetLabelTotalPower(totalPowerLabel, hInfo.totalPower);
		}
	}

	/// <summary>
	/// Turns input for the messages registered on the message root, the two frames' long presses,
	/// on or off.
	/// </summary>
	public bool		EnabledMessage
	{
		set {
			if(messRoot != null){
				messRoot.IsEnabled = value;
			}
		}
	}

	/// <summary>
	/// Receives the touched message, the key given at registration and this card; the bool it
	/// returns becomes the press result.
	/// </summary>
	public delegate bool	OnAdditionalButton(UIMessage instance, string key, AdditionalSender additional);
	private OnAdditionalButton	OnAvatarButton    = null;
	private string				OnAvatarButtonKey = null;
	private OnAdditionalButton	OnMonsterButton   = null;
	private string				OnMonsterButtonKey= null;
	
	private AvatarFrame		avatarFrame    = null;
	private MonsterFrame	monsterFrame   = null;
	private UILabel			nameLabel      = null;
	private UILabel			rankLabel      = null;
	private UILabel			totalPowerLabel= null;
	private GameObject		totalPowerNode = null;
	private UITexture		avatarUITexture= null;
	private UITexture		monsterUITexture = null;
	private UIMessageRoot   messRoot = null;

	protected override void awakeWindow()
	{
		nameLabel      = this.getWidget<UILabel>("sender_name");
		rankLabel      = this.getWidget<UILabel>("rank");
		totalPowerLabel  = this.getWidget<UILabel>("totalpower");
		avatarUITexture= this.getWidget<UITexture>("avatar_icon");
		monsterUITexture = this.getWidget<UITexture>("monster_icon");

		var totalWidget = this.getWidget<UILabel>("string_total");
		if (null != totalWidget)
		{
			totalWidget.text = Localization.instance.Get( "TotalPower" );
		}
		// The message root is created before the frames because both frame messages are added to
		// it.
		messRoot = this.gameObject.AddComponent<UIMessageRoot>();
		messRoot.CallInitialize();
		
		// アバター
		avatarFrame = GUIManager.GetInstance().CreateAvatarFrameForDialog(avatarUITexture.transform.parent, avatarUITexture.transform);
		var uimessActF = avatarFrame.gameObject.AddComponent<UIMessage>();
		uimessActF.CallInitialize();
		uimessActF.SetEventHandler(UIMessage.Event.OnLongPress, AvatarButtonDelegate);
		messRoot.AddMessage(uimessActF);
		avatarFrame.ActiveButton = false;
		
		// モンスター
		monsterFrame = GUIManager.GetInstance().CreateMonsterFrameForDialog(monsterUITexture.transform.parent, monsterUITexture.transform);
		var uimessActF2 = monsterFrame.gameObject.AddComponent<UIMessage>();
		uimessActF2.CallInitialize();
		uimessActF2.SetEventHandler(UIMessage.Event.OnLongPress, MonsterButtonDelegate);
		messRoot.AddMessage(uimessActF2);
		monsterFrame.ActiveButton = false;

		// The icon textures only give the frames their parent and position, so they are hidden
		// once the frames exist.
		avatarUITexture.enabled = false;
		monsterUITexture.enabled = false;
	}
	protected override void startWindow()
	{
	}

	protected override void updateWindow()
	{
	}
	protected override void destroyWindow()
	{
	}

    void OnEnable()
    {
    }



	//------------------------------------------------------
	// Private.
	//------------------------------------------------------

	//!< ボタンデリゲートを設定。
	public	void	SetAvatarButtonDelegate(OnAdditionalButton buttonDelegate, string key)
	{
		OnAvatarButton     = buttonDelegate;
		OnAvatarButtonKey  = key;
		if (avatarFrame)
		{
			// The frame's button is active only while a handler is registered, so passing null
			// turns it off.
			avatarFrame.ActiveButton = (OnAvatarButton != null);
		}
	}

	public	void	SetMonsterButtonDelegate(OnAdditionalButton buttonDelegate, string key)
	{
		OnMonsterButton     = buttonDelegate;
		OnMonsterButtonKey  = key;
		if (monsterFrame)
		{
			monsterFrame.ActiveButton = (OnMonsterButton != null);
		}
	}

	private bool	AvatarButtonDelegate(UIMessage instance, object obj)
	{
		// Without a registered handler the press returns false.
		bool		result = false;
		if (OnAvatarButton != null)
		{
			result = OnAvatarButton(instance, OnAvatarButtonKey, this);
		}
		return	result;
	}

	private bool	MonsterButtonDelegate(UIMessage instance, object obj)
	{
		bool		result = false;
		if (OnMonsterButton != null)
		{
			result = OnMonsterButton(instance, OnMonsterButtonKey, this);
		}
		return	result;
	}
}
