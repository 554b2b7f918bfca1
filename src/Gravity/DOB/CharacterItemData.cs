/*
 * Describes one character entry: which character it is, its icon and asset names, display name,
 * unlock type, ad item ID and purchase Payment.
 */
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{
	public class CharacterItemData : IItemData
	{
		public CharacterEnum Character;
		[DisplayName("图标名")]
		public string IconName;
		[DisplayName("资源名")]
		public string AssetName;
		[DisplayName("角色名")]
		public string Name;
		[DisplayName("解锁方式")]
		public CharacterUnlockType CharacterUnlockType;
		[DisplayName("广告ID")]
		public string AdItemID;
		[DisplayName("购买方式")]
		public Payment Payment;
		
		#region IItemData implementation
		/// <summary>
		/// ItemType and ItemID are settable auto-properties that satisfy IItemData.
		/// </summary>
		public ItemType ItemType {
			get;
			set;
		}
		public string ItemID {
			get;
			set;
		}
		#endregion
	}
}
