/// <summary>
/// モンスター・スキルの属性.
/// 属性番号(旧形式): 0=なし 1=地 2=水 3=火 4=風 5=闇 6=光 7=全.
/// 属性フラグ: 属性番号nを 1 &lt;&lt; (n-1) のビットで表し、スキルの対象属性などは複数のビットを持ちます.
/// 相性: 地→水→火→風→地 の順に前の属性が次の属性に強く、闇と光は互いに強い.
/// </summary>
public static class ObneRixAttr
{
	/// <summary>
	/// 属性ごとの演出の番号(属性番号-1). 範囲外は No_field.
	/// </summary>
	public enum PanelTypeIndex
	{
		Ground = 0,
		Water,
		Fire,
		Wind,
		Dark,
		Light,
		No_field,

		Max
	}

	public const uint NONE = 0;
	public const uint GROUND = 1;
	public const uint WATER = 2;
	public const uint FIRE = 3;
	public const uint WIND = 4;
	public const uint DARK = 5;
	public const uint LIGHT = 6;
	public const uint ALL = 7;

	/// <summary> 有利な属性で攻撃したときの倍率 </summary>
	private const float MAGNI_ADVANTAGE = 1.5f;
	/// <summary> 不利な属性で攻撃したときの倍率 </summary>
	private const float MAGNI_DISADVANTAGE = 0.5f;
	/// <summary> 対戦(PvP)で有利な属性の倍率 </summary>
	private const float MAGNI_ADVANTAGE_PVP = 1.25f;
	/// <summary> 対戦(PvP)で不利な属性の倍率 </summary>
	private const float MAGNI_DISADVANTAGE_PVP = 0.75f;

	private static readonly string[] _names = { string.Empty, "地属性", "水属性", "火属性", "風属性", "闇属性", "光属性", "全属性" };
	private static readonly string[] _shortNames = { string.Empty, "地", "水", "火", "風", "闇", "光", "全" };
	private static readonly string[] _iconSpriteNames = {
		string.Empty, "attribute_ground", "attribute_water", "attribute_fire",
		"attribute_wind", "attribute_dark", "attribute_light", "attribute_all" };

	/// <summary>
	/// 属性番号を属性フラグに変換します. なし・範囲外は0.
	/// </summary>
	public static uint ConvertAttrToFlg(uint attr)
	{
		if (attr < GROUND || attr > ALL)
		{
			return 0;
		}
		return 1u << (int)(attr - 1);
	}

	/// <summary>
	/// 属性フラグを属性番号に変換します. 複数のビットがあれば一番下のビットの属性、なければ0.
	/// </summary>
	public static uint ConvertAttrToOld(uint flg)
	{
		for (uint attr = GROUND; attr <= ALL; attr++)
		{
			if (0 != (flg & ConvertAttrToFlg(attr)))
			{
				return attr;
			}
		}
		return NONE;
	}

	/// <summary>
	/// 属性フラグ同士に共通の属性があればtrue.
	/// </summary>
	public static bool CheckEnableAttr(uint flg, uint targetFlg)
	{
		return 0 != (flg & targetFlg);
	}

	/// <summary>
	/// attr(攻撃側)がweak(受ける側)に強い(weakの弱点を突く)ならtrue.
	/// </summary>
	public static bool CheckWeak(uint attr, uint weak)
	{
		switch (attr)
		{
		case GROUND:	return weak == WATER;
		case WATER:		return weak == FIRE;
		case FIRE:		return weak == WIND;
		case WIND:		return weak == GROUND;
		case DARK:		return weak == LIGHT;
		case LIGHT:		return weak == DARK;
		}
		return false;
	}

	/// <summary>
	/// 属性倍率. attr:攻撃者属性 weak:被ダメージ者属性.
	/// </summary>
	public static float GetMagni(uint attr, uint weak)
	{
		return getMagni(attr, weak, MAGNI_ADVANTAGE, MAGNI_DISADVANTAGE);
	}

	/// <summary>
	/// 対戦(PvP)の属性倍率. attr:攻撃者属性 weak:被ダメージ者属性.
	/// </summary>
	public static float GetMagniPvP(uint attr, uint weak)
	{
		return getMagni(attr, weak, MAGNI_ADVANTAGE_PVP, MAGNI_DISADVANTAGE_PVP);
	}

	private static float getMagni(uint attr, uint weak, float advantage, float disadvantage)
	{
		if (CheckWeak(attr, weak))
		{
			return advantage;
		}
		if (CheckWeak(weak, attr))
		{
			return disadvantage;
		}
		return 1f;
	}

	/// <summary>
	/// 属性名("火属性"など). なし・範囲外は空文字.
	/// </summary>
	public static string GetString(uint attr)
	{
		return (attr < _names.Length) ? _names[attr] : string.Empty;
	}

	/// <summary>
	/// 属性名の短縮形("火"など). なし・範囲外は空文字.
	/// </summary>
	public static string GetStringShort(uint attr)
	{
		return (attr < _shortNames.Length) ? _shortNames[attr] : string.Empty;
	}

	/// <summary>
	/// 属性アイコンのスプライト名. なし・範囲外は空文字.
	/// </summary>
	public static string GetAttributeAIconSpriteName(uint attr)
	{
		return (attr < _iconSpriteNames.Length) ? _iconSpriteNames[attr] : string.Empty;
	}
}
