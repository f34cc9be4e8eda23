/*
 * Groups gacha entries into one series and derives the series-level banner, type and messages from
 * them. AddGacha collects entries and raises order to the largest gachaOrder seen. Sort orders
 * entries by gachaOrder, then gachaId, with nulls last. Each Determine method takes its value from
 * the last matching entry, so calling Sort first makes that the highest-ordered entry.
 */
using System.Collections.Generic;

namespace Gacha
{
	public class Series
	{
		public const uint RARE_GACHA = 0;
		public const uint NORMAL_GACHA = 1;
		public const uint TRADE_GACHA = 2; //交換ガチャ

		public uint seriesId;
		public string bannerFile;
		public string bannerSimpleFile;
		public List<GachaList.Info> gachaList;
		public uint order;
		public uint gachaType;
		public string topMessage;
		public string bottomMessage;

		public Series(uint id)
		{
			seriesId = id;
			bannerFile = string.Empty;
			gachaList = new List<GachaList.Info>();
			order = 0;
			gachaType = 0;
			topMessage = string.Empty;
			bottomMessage = string.Empty;
		}

		public void AddGacha(GachaList.Info gacha)
		{
			if (gacha == null)
				return;

			// order is raised before the duplicate check, so it is updated even when the entry is
			// already in the list.
			if (order < gacha.gachaOrder)
				order = gacha.gachaOrder;

			if (gachaList.Contains(gacha))
				return;

			this.gachaList.Add(gacha);
		}

		public void Sort()
		{
			if (null == this.gachaList)
			{
				return;
			}

			this.gachaList.Sort((a, b) => {
				int result = 0;
				if (this.compareIsNull(a, b, ref result) == false)
				{
					if (a.gachaOrder == b.gachaOrder)
					{
						// Equal gachaOrder falls back to gachaId; for ids 5 and 3 the result is 1,
						// so 3 sorts first. Two non-null entries never compare as 0.
						result = (a.gachaId >= b.gachaId) ? 1: -1;
					}
					else
					{
						result = (a.gachaOrder >= b.gachaOrder) ? 1: -1;
					}
				}
				return result;
			});
		}

		public void DetermineBannerFile()
		{
			this.bannerFile = string.Empty;
			if (null != this.gachaList)
			{
				GachaList.Info tmp;
				// FindLast returns the last entry that has a banner, which after Sort is the one
				// with the highest gachaOrder.
				tmp = this.gachaList.FindLast(i => i != null && !string.IsNullOrEmpty(i.bannerImageFile));
				this.bannerFile = (tmp == null) ? string.Empty : tmp.bannerImageFile;

				tmp = this.gachaList.FindLast(i => i != null && !string.IsNullOrEmpty(i.bannerDetailImageFile));
				// When no entry has a detail image, bannerSimpleFile reuses bannerFile.
				this.bannerSimpleFile = (tmp == null) ? this.bannerFile : tmp.bannerDetailImageFile;
			}
		}

		public void DetermineGachaType()
		{
			this.gachaType = 0;
			if (null != this.gachaList)
			{
				GachaList.Info tmp;
				tmp = this.gachaList.FindLast(i => null != i);
				this.gachaType = (tmp == null) ? 0: tmp.type;
			}
		}

		public void DetermineMessage()
		{
			this.topMessage = string.Empty;
			this.bottomMessage = string.Empty;
			if (null != this.gachaList)
			{
				GachaList.Info tmp;
				tmp = this.gachaList.FindLast(i => i != null && !string.IsNullOrEmpty(i.topMessage));
				this.topMessage = (tmp == null) ? string.Empty : tmp.topMessage;

				tmp = this.gachaList.FindLast(i => i != null && !string.IsNullOrEmpty(i.bottomMessage));
				this.bottomMessage = (tmp == null) ? string.Empty : tmp.bottomMessage;
			}
		}

		/// <summary>
		/// Returns true when either side is null and sets result so that nulls sort after every
		/// non-null entry.
		/// </summary>
		private bool compareIsNull(object a, object b, ref int result)
		{
			if (null == a && null == b)
			{
				result = 0;
				return true;
			}
			if (null == a)
			{
				result = 1;
				return true;
			}
			if (null == b)
			{
				result = -1;
				return true;
			}
			return false;
		}
	}
}
