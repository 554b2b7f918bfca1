/*
 * Performs weighted gacha draws. Gachabox keeps an entry list with its config and, when built,
 * writes running weight totals into each entry. DrawItem then maps a roll from 0 to TotalWeight
 * minus 1 onto the entry whose range holds it.
 */
using System.Collections.Generic;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{
	public class GachaboxConfig
	{
		public GachaboxType ItemType;
		public int StarNumber;
		public Payment ItemPayment;
	}

	public class GachaboxEntry
	{
		[DisplayName("物品类型")]
		public ItemType ItemType;
		[DisplayName("物品ID")]
		public string ItemID;
		[DisplayName("物品数量")]
		public int Amount;
		[DisplayName("抽奖权重")]
		public int Weight;
		
		internal int TotalWeight;
	}

	public class Gachabox
	{
		public Gachabox(List<GachaboxEntry> list, GachaboxConfig config)
		{
			entryList = list;
			this.config = config;
			totalWeight = 0;

			// Mutates the shared entries: weights 5, 3 and 2 give totals 5, 8 and 10. Building a
			// second box from the same list overwrites those totals.
			foreach(GachaboxEntry entry in entryList)
			{
				totalWeight += entry.Weight;
				entry.TotalWeight = totalWeight;
			}
		}

		public List<GachaboxEntry> EntryList
		{
			get
			{
				return entryList;
			}
		}

		public GachaboxConfig Config
		{
			get
			{
				return config;
			}
		}

		public int TotalWeight
		{
			get
			{
				return totalWeight;
			}
		}

		/// <summary>
		/// With totals 5, 8 and 10, a roll of 5 picks the second entry, and a roll of 10 or more
		/// returns null.
		/// </summary>
		public GachaboxEntry DrawItem(int frequency)
		{
			foreach (GachaboxEntry entry in entryList)
			{
				if(frequency < entry.TotalWeight)
				{
					return entry;
				}
			}
			return null;
		}

		private List<GachaboxEntry> entryList;
		private GachaboxConfig config;
		private int totalWeight;
	}

	public class RandomGachaboxEntry
	{
		public string EntryItemID;
		public Reward RewardItem;
	}
}
