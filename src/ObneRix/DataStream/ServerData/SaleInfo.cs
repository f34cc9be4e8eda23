/*
 * Holds a shop sale's message, a product count and an array of product entries, marked
 * serializable.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace ObneRix.DataStream.ServerData
{
	namespace Shop
	{
		[Serializable]
		public class SaleInfo
		{
			public string		message;
			public int			saleProductNum;
			public ProductExData[]	saleProductList;
		}
	}
}
