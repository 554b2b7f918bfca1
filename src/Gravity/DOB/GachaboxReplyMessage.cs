/*
 * Carries one gachabox reply item; GetItemRef builds a new ItemReferenceData from its type and id
 * and leaves Amount out.
 */
using Lidgren.Network;

namespace Gravity.DOB
{
	public class GachaboxReplyMessage
	{
		public ItemType ItemType;
		public string ItemID;
		public int Amount;
		
		public ItemReferenceData GetItemRef()
		{
			return new ItemReferenceData(this.ItemType, this.ItemID);
		}
	}
}
