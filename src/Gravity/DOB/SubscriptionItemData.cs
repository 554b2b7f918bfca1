/*
 * A subscription product: an int product reference, a store product ID, an item ID, and the
 * rewards it grants.
 */
using System.Collections.Generic;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{
	public class SubscriptionItemData
	{
		public int ProductItemRef;
		public string ProductID;

		[DisplayName("奖励列表")]
		public List<Reward> RewardList;

		public string ItemID {
			get;
			set;
		}
	}
}
