/*
 * Header panel showing the player's name, coins, paid points, rank, experience bar and stamina.
 * Setting Status copies a user record into the widgets. updateWindow refreshes the stamina
 * countdown on every update from the values held in UserData. awakeWindow must run first, because
 * it finds the labels and sliders and creates the avatar frame that the setters write to.
 */
using UnityEngine;
using System;
using System.Text;


public class UserStatus : PrefabWindowBase
{
	
	UILabel         _countdown;
    UILabel         _nextExp;
	AvatarFrame		_avatarFrame;
	UISlider		_expBar;
	UISlider		_staminaBar;
	UILabel			_staminaLabel;
	public readonly Vector3 _iconOffset = new Vector3(0.0f, 0.0f, 10.0f);
	/// <summary>
	/// Last avatar id shown. It starts at 0, so assigning 0 first leaves the frame untouched.
	/// </summary>
	uint			_avatarId = 0;
    string          _localizedRemainTime;
    string          _localizedNextExp;

	public bool AvatarEnabled {
		set{
		}
	}

	public override bool Hide{
		get{
			return !VersionUtility.IsActiveSelf(gameObject);
		}
		set{ 
			// Hiding also sets the avatar frame's object active or inactive, alongside the window.
			VersionUtility.SetActiveSelf(gameObject, !value);
			VersionUtility.SetActive(_avatarFrame.gameObject, !value);
		}
	}

	public UserData.Info Status {
		set {
			// A record without a nickname clears the name and leaves every other field as it was.
			if (value.nickname == null) {
				getWidget<UILabel>("name").text = string.Empty;
			return;
			}
			getWidget<UILabel>("name").text = value.nickname;
			Money = value.money;
			// Experience is measured against the level stored in UserData, not the level in this
			// record.
			Exp = value.exp;
			Level = value.level;
            CrystalMino = value.paidPoint;
			setStamina(value.nowStamina, value.maxStamina);
			AvatarId = value.avatarId;
            updateCountDown();
		}
	}

	public uint Money {
		// Coins are capped at 99999999 for display.
		set{ getWidget<UILabel>("coin").text = ((value >= 99999999u) ? 99999999u : value).ToString(); }
	}
    
    public uint CrystalMino
    {
        set { 
            // Paid points are capped at 999999 for display.
            uint CrystalMinoToDisplay = (value <= 999999u) ? value : 999999u;
            getWidget<UILabel>("crystalmino").text = CrystalMinoToDisplay.ToString(); }
    }

	public uint Level {
		set{ getWidget<UILabel>("rank").text = value.ToString(); }
	}

	public uint Exp {
		set{ setExp(UserData.Level, value); }
	}

	public uint AvatarId {
		set{
			// The same id skips reassigning the frame.
			if(value == _avatarId)
				return;
			_avatarFrame.AvatarId = value;
			_avatarId = value;
		}
	}

	protected override void awakeWindow()
	{
		_countdown = getWidget<UILabel>("countdown");
		if(_countdown != null) {
			_countdown.text = string.Empty;
		}
        _nextExp = getWidget<UILabel>("next_exp");
        if (_nextExp != null)
        {
            _nextExp.text = string.Empty;
        }

		Transform _coreAvatarTrs = _windowRoot.transform.Find("avatar");
		_avatarFrame = Singleton<GUIManager>.GetInstance().CreateAvatarFrame(_coreAvatarTrs, _coreAvatarTrs.Find("avatar_icon"));

		_avatarFrame.ActiveButton = false;

		_expBar     = findObject<UISlider>("bar_exp");

        _staminaBar = findObject<UISlider>("bar_stamina");
		_staminaLabel = getWidget<UILabel>("compare");
        _localizedRemainTime = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.UserStatusLib, "staminaRecoveryRemainWithTime");
        _localizedNextExp = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.UserStatusLib, "nextExp");
	}

	protected override void updateWindow()
	{
		updateCountDown();
	}

	protected override void destroyWindow()
	{
	    if (_avatarFrame != null)
	    {
	        Destroy(_avatarFrame.gameObject);
	    }
	}

	public void setExp(uint level, uint exp)
	{
        uint nextExp = UserData.CalcNextLevelExp(level);

        // The bar shows exp over the level's next threshold, clamped to 0..1; 150 of 200 gives
        // 0.75, and the label then shows 50 remaining.
        _expBar.sliderValue = Mathf.Clamp01((float)exp / (float)(nextExp));
        if (null != _nextExp && _localizedNextExp != null)
        {
            int calcExp;
            // At or past the threshold the remaining amount shows 0 instead of a negative number.
            if (nextExp <= exp)
            {
                calcExp = 0;
            }
            else
            {
                calcExp = (int)(nextExp - exp);
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(_localizedNextExp, calcExp);

            _nextExp.text = sb.ToString();
        }
	}

	public void subStamina(uint subStamina)
	{
		uint nowStamina = UserData.NowStamina;
		uint maxStamina = UserData.MaxStamina;
		nowStamina -= subStamina;
		UserData.NowStamina = nowStamina;
		UserData.RefreshLastUpdateStaminaDate();
		setStamina(nowStamina, maxStamina);
	}

	private void updateCountDown() 
	{
		if(_countdown == null) {
			return;
		}
		StringBuilder sb = new StringBuilder();
		uint recoveryCnt;
		uint nowStamina  = UserData.NowStamina;
		uint maxStamina  = UserData.MaxStamina;

		TimeSpan recoveryInterval;
		TimeSpan recoveryTime;
		// Countdown text is written only when calcRecoveryStamina returns false; otherwise the
		// label is emptied. A positive recovery time is appended as minutes:seconds, so 3 minutes
		// 5 seconds gives " (03:05)".
		if ( !UserData.info.calcRecoveryStamina(out recoveryCnt, out recoveryInterval, out recoveryTime) )
		{
		    sb.AppendFormat(_localizedRemainTime, recoveryInterval.ToString());
		    if(recoveryTime > TimeSpan.Zero) 
		    {
		        sb.AppendFormat(" ({0:00}:{1:00})",recoveryTime.Minutes, recoveryTime.Seconds);
		    }
		}
		// Stamina label and bar are refreshed from UserData on every countdown pass.
		setStamina(nowStamina, maxStamina);

		_countdown.text = sb.ToString();
	}


	private void setStamina(uint nowStamina, uint maxStamina)
	{
		// A zero maximum leaves the label and bar untouched instead of dividing by zero.
		if(maxStamina == 0) {
			return;
		}
		_staminaLabel.text = string.Format ("{0}/{1}", nowStamina, maxStamina);
		// For example, 30 of 120 fills a quarter of the bar.
		_staminaBar.sliderValue = nowStamina / (float)maxStamina;
	}

	public void setStaminaVisible(bool visible)
	{
		// Only the label is hidden; the stamina bar stays visible.
		_staminaLabel.enabled = visible;
	}
}
