/*
 * Describes one collectible fragment: its icon, name, description, unlock text and effect color
 * key, plus its IItemData type and ID.
 */
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{
	public class FragmentItemData : IItemData
	{
		[DisplayName("图标名")]
		public string IconName;
		[DisplayName("收集物名称")]
		public string Name;
		[DisplayName("收集物描述")]
		public string Description;
		[DisplayName("解锁描述")]
		public string UnlockDesc;
		[DisplayName("FxColorKey")]
		public string FxColorKey;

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
