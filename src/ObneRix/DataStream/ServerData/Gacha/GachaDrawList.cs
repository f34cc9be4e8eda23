/*
 * Serializable records listing the monsters a gacha can yield, each with an ID and a rate where
 * 1.0 means 100%, plus a flag for whether the rates are shown.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace ObneRix.DataStream.ServerData.Gacha
{
	/// <summary>
	/// ガチャの排出モンスター一覧データクラス
	/// </summary>
	[Serializable]
	public class GachaDrawList
	{
		public int isViewDrawRate;		// 確率表示フラグ (0: 非表示, 1: 表示)
		public DrawInfo[] drawList;		// 排出モンスター情報リスト
		public int drawNum;				// 排出モンスター情報リストの要素数
	};

	/// <summary>
	/// ガチャの排出モンスター情報
	/// </summary>
	[Serializable]
	public class DrawInfo
	{
		public uint monsterId;				// モンスターID
		public float rate;					// 排出率 (1.0 = 100%)
	};
}
