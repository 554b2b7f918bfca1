/*
 * Holds shop entries with price, currency, item reference and a linked product or ad power-up,
 * plus rows that tie an ad view count to a shop item ID.
 */
using System;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{
	public class ShopItemData {
		[DisplayName("商品分类")]
		public ItemType Category;
		[DisplayName("类型")]
		public ShopType Type;
		[DisplayName("货币类型")]
		public CurrencyType Currency;
		[DisplayName("售价")]
		public decimal Price;
		[DisplayName("默认售价($)")]
		public decimal DefaultPrice;
		[DisplayName("是否打折")]
		public bool IsDiscount;
		[DisplayName("物品引用")]
		public ItemReferenceData ItemRef;
		public string ProductID;
		[DisplayName("广告道具ID")]
		public string AdsPowerUpID;

		internal int IntPrice
		{
			get{ 
				// Truncates DefaultPrice toward zero, so 4.99 gives 4; Price is not read.
				return (int)DefaultPrice;
			}
		}

		internal string PriceDesc
		{
			get
			{
				if(Currency==CurrencyType.CNY)
				{
					// CNY shows two decimals, so 6 becomes "6.00". Other currencies round to a
					// whole number, and 0 gives an empty string under the "#" format.
					return DefaultPrice.ToString("0.00");
				}
				else
				{
					return DefaultPrice.ToString("#");
				}
			}
		}
	}


	public class AdsPowerUpItemData
	{
		[DisplayName("广告道具ID")]
		public string AdsPowerUpID;
		[DisplayName("对应的商品ID")]
		public int shopItemID;
		[DisplayName("看广告次数")]
		public int viewAdCount;
	}
}
