/*
 * An item type, ID and amount granted as a reward; it converts to and from ItemReferenceData.
 */
using Gravity.ExcelSerializer;
using Newtonsoft.Json;

namespace Gravity.DOB
{
	public class Reward
	{
		public ItemType ItemType;
		public string ItemID;
		public int Amount;

        public Reward(){}

		public Reward(ItemType itemType, string itemID, int amount)
		{
			this.ItemType = itemType;
			this.ItemID = itemID;
			this.Amount = amount;
		}

		public Reward(ItemReferenceData itemRef, int amount)
		{
			this.ItemType = itemRef.ItemType;
			this.ItemID = itemRef.ItemID;
			this.Amount = amount;
		}

		/// <summary>
		/// Returns a new reference on each call. Compare results with == or Equals, which go by
		/// type and ID.
		/// </summary>
		public ItemReferenceData GetItemRef()
		{
			return new ItemReferenceData(this.ItemType, this.ItemID);
		}
	}
}
