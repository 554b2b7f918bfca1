/*
 * Describes one pet: its enum value, icon and asset names, display name and purchase Payment, plus
 * its IItemData type and ID.
 */
using Gravity.ExcelSerializer;
using Newtonsoft.Json;

namespace Gravity.DOB
{
	public class PetItemData : IItemData
	{
		public PetEnum Pet;
		[DisplayName("图标名")]
		public string IconName;
		[DisplayName("资源名")]
		public string AssetName;
		[DisplayName("角色名")]
		public string Name;
		[DisplayName("购买方式")]
		public Payment Payment;
		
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
