/*
 * Serializable records for early-clear bonuses: each info has an id, a received flag, a start and
 * end time, a first and a remaining count, and two ticker texts, and the data wraps a count with
 * the list.
 */
using System;
using ObneRix.DataStream.ServerData;

/// <summary>
///	早解きボーナス
/// </summary>
public static class EarlyClearBonus
{
	[System.Serializable]//ボーナスINFO
	public class EarlyClearBonusInfo
	{
		public int                  		  bonusId;
		public bool              	    	receiveBonus;
		public ObneRix.DateTime              startDate;
		public ObneRix.DateTime              endDate; 
		public int                  	    firstNum;
		public int                   		nowCount;//残数
		public string                       tickerTextBeing;
		public string                       tickerTextEnd;
	}

	[System.Serializable] //ボーナス
	public class EarlyClearBonusData
	{
		public int             			earlyClearBonusNum;
		public EarlyClearBonusInfo[]		earlyClearBonusList;
	}
}
