/*
 * Describes a package for sale: category flags, icon, name, description, whether it can be bought
 * again, an optional validity window, and the Reward list it contains.
 */
using System;
using System.Collections.Generic;
using Gravity.ExcelSerializer;

namespace Gravity.DOB
{
	public class PackageItemData : IItemData {
		[DisplayName("分类")]
		public PackageCategoryFlag ItemCategory;
		[DisplayName("图标名")]
		public string IconName;
		[DisplayName("物品名")]
		public string Name;
		[DisplayName("描述")]
		public string Description;
		[DisplayName("是否可重复购买")]
		public bool IsRepeatBuy;
		/// <summary>
		/// Says whether the Period window is in use.
		/// </summary>
		[DisplayName("是否使用有效期")]
		public bool EnablePeriod;
		[DisplayName("有效期")]
		public ValidityPeriod Period;
		
		public List<Reward> Data;

		public class ValidityPeriod
		{
			public DateTime StartDate;
			public DateTime EndDate;
		}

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
