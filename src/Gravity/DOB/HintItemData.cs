/*
 * Describes a hint item bundle: which power-up type and how many, with an icon, a name and a
 * description, plus its IItemData type and ID.
 */
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{
	public class HintItemData : IItemData
	{
		[DisplayName("道具类型")]
		public PowerUpType PropType;
		[DisplayName("数量")]
		public int Amount;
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
