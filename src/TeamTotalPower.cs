using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// チーム総合力. The power of a team is the sum of its monsters' attack, defense and HP, plus
/// their passive skills, plus the leader skills applied to the team sum, plus the user's base
/// HP. The value for the team in use is kept scrambled in memory.
/// </summary>
public static class TeamTotalPower
{
	/// <summary>
	/// 総合力計算用のステータス
	/// </summary>
	public struct PowerInfo
	{
		public double attack;
		public double defense;
		public double hitPoint;
	}

	/// <summary>
	/// Text that lists the label colours: "power:RRGGBB" pairs separated by ',', in rising order of
	/// power. A power reaching a border takes its colour.
	/// </summary>
	private const string COLOR_BORDER_KEY = "totalPowerColorBorder";

	private static readonly SecureValueMove<int> _sec_totalPower = new SecureValueMove<int>(() => { return SecureKey.TeamTotalPower_SVK; }, 0);
	private static List<KeyValuePair<int, Color>> _colorBorder = new List<KeyValuePair<int, Color>>();

	/// <summary>
	/// サーバーが保持している総合力で初期化
	/// </summary>
	public static void InitTotalPower(int totalPower)
	{
		_sec_totalPower.Value = totalPower;
	}

	/// <summary>
	/// 現在のチームの総合力. A value altered in memory reads as 0.
	/// </summary>
	public static int GetCurrentTotalPower()
	{
		return _sec_totalPower.IsValidValue() ? _sec_totalPower.Value : 0;
	}

	/// <summary>
	/// Recalculates the power of team deckIdx (-1: the team in use) and keeps it.
	/// </summary>
	/// <returns>true when the value changed, so the server has to be told.</returns>
	public static bool UpdateTotalPower(int deckIdx = -1)
	{
		ulong[] deck = UserData.GetDeck(deckIdx);
		UserMonsterData.Info[] infos = new UserMonsterData.Info[deck.Length];
		for (int i = 0; i < deck.Length; i++)
		{
			infos[i] = (0 != deck[i]) ? UserMonsterData.GetMonster(deck[i]) : null;
		}

		UserData.Info user = UserData.info;
		int totalPower = CalcDeckTotalPower(infos, (null != user) ? user.hpBase : 0);
		if (totalPower == GetCurrentTotalPower())
		{
			return false;
		}
		_sec_totalPower.Value = totalPower;
		return true;
	}

	/// <summary>
	/// Power of a team given as its slots: [0] is the leader, then the other main monsters and
	/// the sub monsters. Empty slots are null.
	/// </summary>
	public static int CalcDeckTotalPower(UserMonsterData.Info[] infos, uint hpBase)
	{
		if (null == infos)
		{
			return (int)hpBase;
		}

		PowerInfo team = new PowerInfo();
		PowerInfo result = new PowerInfo();
		foreach (UserMonsterData.Info info in infos)
		{
			if (null == info)
			{
				continue;
			}
			PowerInfo unit = new PowerInfo();
			unit.attack = info.attack;
			unit.defense = info.defense;
			unit.hitPoint = info.hp;

			add(ref team, ref unit);
			add(ref result, ref unit);
			TotalPower_Skill.ApplyPassiveSkill(info, ref unit, ref result);
		}

		// リーダースキルはチーム全体の基本力に掛かる
		List<SkillData.Info> skillList = TotalPower_Skill.GetLeaderSkillList(infos);
		TotalPower_Skill.ApplyLeaderSkill(skillList, infos.Length > 0 ? infos[0] : null, ref team, ref result);

		double total = result.attack + result.defense + result.hitPoint + hpBase;
		if (total <= 0.0)
		{
			return 0;
		}
		return (total >= int.MaxValue) ? int.MaxValue : (int)total;
	}

	/// <summary>
	/// 総合力をカンマ区切りで表示し、境界値に応じた色を付ける
	/// </summary>
	public static void SetLabelTotalPower(UILabel label, int totalPower)
	{
		if (null == label)
		{
			return;
		}
		label.text = string.Format("{0:#,0}", totalPower);
		label.color = GetFontColor(totalPower);
	}

	/// <summary>
	/// Reads the colour borders from the text table. Called after the master data and again after
	/// the server texts have replaced it.
	/// </summary>
	public static void InitFontColorBorder()
	{
		List<KeyValuePair<int, Color>> list = new List<KeyValuePair<int, Color>>();
		string src = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.UserStatusLib, COLOR_BORDER_KEY);
		if (!string.IsNullOrEmpty(src))
		{
			foreach (string item in src.Split(','))
			{
				string[] pair = item.Trim().Split(':');
				int border;
				uint rgb;
				if (2 != pair.Length || !int.TryParse(pair[0], out border)
					|| !uint.TryParse(pair[1], System.Globalization.NumberStyles.HexNumber, null, out rgb))
				{
					Debug.LogWarning("TeamTotalPower: bad color border \"" + item + "\"");
					continue;
				}
				Color color = new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f, 1f);
				list.Add(new KeyValuePair<int, Color>(border, color));
			}
			list.Sort((a, b) => a.Key.CompareTo(b.Key));
		}
		_colorBorder = list;
	}

	/// <summary>
	/// 境界値に応じた文字色(境界値未満は白)
	/// </summary>
	private static Color GetFontColor(int totalPower)
	{
		Color color = Color.white;
		foreach (KeyValuePair<int, Color> border in _colorBorder)
		{
			if (totalPower < border.Key)
			{
				break;
			}
			color = border.Value;
		}
		return color;
	}

	public static void UpdateSecurity()
	{
		_sec_totalPower.UpdateSecurity();
	}

	private static void add(ref PowerInfo dst, ref PowerInfo src)
	{
		dst.attack += src.attack;
		dst.defense += src.defense;
		dst.hitPoint += src.hitPoint;
	}
}
