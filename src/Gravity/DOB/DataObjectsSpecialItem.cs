/*
 * Describes special inventory items, tagged None or GachaboxB, with a name, a bag description and
 * a description. An ExtraValue carries an int and a float for item-specific numbers. Each item
 * also has its IItemData type and ID.
 */
using Gravity.ExcelSerializer;
using Newtonsoft.Json;

namespace Gravity.DOB
{
	public class SpecialItemData : IItemData
	{
		public enum Category
		{
			None,
			GachaboxB,
		}

		public Category ItemCategory;
		public string IconName;
		[DisplayName("名字")]
		public string Name;
		[DisplayName("背包描述")]
		public string BagDescription;
		[DisplayName("描述")]
		public string Description;
		[DisplayName("附加信息")]
		public ExtraValue ExtraInfo;
		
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

	public class ExtraValue
	{
		public int IntValue;
		public float FloatValue;
	}
}
