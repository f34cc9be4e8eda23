using UnityEngine;

/// <summary>
/// ステータスパネル
/// スタミナ、攻撃、防御、HPとゲージがくっついたやつ.
/// </summary>
public class StatusPanel : PrefabWindowBase
{
	/// <summary>
	/// 表示モード
	/// 総合
	/// </summary>
	public enum ViewMode
	{
		/// <summary>
		/// Each mode chooses the label captions and the numbers shown in the attack and defence
		/// labels.
		/// </summary>
		Total_e,		// 総合
		Attack_e,		// 攻撃力（隠しパラメータを含む）
		Defence_e,		// 防御力（隠しパラメータを含む）
	};

	// ===========================================================
	// Private fields
	
	private uint mMainAttack;			// 攻撃力
	private uint mMainDefence;			// 防御力
	
	private uint mSubAttack;			// 隠し攻撃力
	private uint mSubDefence;			// 隠し防御力

	// ===========================================================
	// Public methods

	/// <summary>
	/// 手持ち分の攻撃
	/// </summary>
	public uint Attack
	{
		set
		{
			mMainAttack = value;
		}
		get
		{
			return mMainAttack;
		}
	}

	/// <summary>
	/// 手持ち分防御
	/// </summary>
	public uint Deffence
	{
		set
		{
			mMainDefence = value;
		}
		get
		{
			return mMainDefence;
		}
	}

	/// <summary>
	/// 隠し分の攻撃
	/// </summary>
	public uint SubAttack
	{
		set
		{
			mSubAttack = value;
		}
		get
		{
			return mSubAttack;
		}
	}

	/// <summary>
	/// 隠し分防御
	/// </summary>
	public uint SubDefence
	{
		set
		{
			mSubDefence = value;
		}
		get
		{
			return mSubDefence;
		}
	}

	/// <summary>
	/// 総合攻撃
	/// </summary>
	public uint TotalAttack
	{
		get
		{
			// uint addition; a sum above uint.MaxValue wraps around.
			return mMainAttack + mSubAttack;
		}
	}
	
	/// <summary>
	/// 総合防御
	/// </summary>
	public uint TotalDefence
	{
		get
		{
			return mMainDefence + mSubDefence;
		}
	}
	
	/// <summary>
	/// 表示モードを変更
	/// </summary>
	/// <param name='mode'>
	/// Mode.
	/// </param>
	public void SetViewMode(ViewMode mode)
	{
		// The labels are used without null checks, so the prefab must contain all four widgets.
		var labelData = this.getWidget<UILabel>("attack");				// 攻撃力の数値
		var labelDefance = this.getWidget<UILabel>("difence");			// 防御力の数値
		var label1 = this.getWidget<UILabel>("string_atack");			// 攻撃力＋の表記
		var label2 = this.getWidget<UILabel>("string_defense");			// 防御力＋の表記
		
        Localization locInstance = Localization.instance;

		switch(mode)
		{
		case ViewMode.Total_e:
            label1.text = locInstance.Get("Attack");
			labelData.text = TotalAttack.ToString();
            label2.text = locInstance.Get("Defence");
		    labelDefance.text = TotalDefence.ToString();
		    break;
		case ViewMode.Attack_e:
			label1.text = locInstance.Get("Sword");
			labelData.text = mMainAttack.ToString();
			label2.text = locInstance.Get("Defence");
			// In Attack mode the defence label shows the hidden attack bonus as "+n" instead of a
			// defence value.
			labelDefance.text = "+" + mSubAttack;
			break;
		case ViewMode.Defence_e:
			label1.text = locInstance.Get("Sheld");
			labelData.text = mMainDefence.ToString();
			label2.text = locInstance.Get("Increase");
			labelDefance.text = "+" + mSubDefence;
			break;
		}
	}
}
