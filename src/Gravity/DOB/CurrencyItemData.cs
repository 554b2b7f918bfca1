/*
 * Describes one currency entry: which currency and how much of it, an extra-bonus text, and an
 * icon, name and description, plus its IItemData type and ID.
 */
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{
	public class CurrencyItemData : IItemData
	{
		[DisplayName("货币类型")]
		public CurrencyType CurrencyType;
		[DisplayName("货币数量")]
		public int Amount;
      	/// <summary>
      	/// Extra is free text, not an int like Amount.
      	/// </summary>
      	[DisplayName("额外赠送")]
      	public string Extra;
		[DisplayName("图标名")]
		public string IconName;
		[DisplayName("物品名")]
		public string Name;
		[DisplayName("描述")]
		public string Description;

		#region IItemData implementation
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
