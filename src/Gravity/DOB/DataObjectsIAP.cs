/*
 * Defines store products. ProductData maps one product to per-store IDs, a product type, a
 * reference to a shop item, level chapter or subscription, and several prices. IAPData pairs an ID
 * with an item reference.
 */
using Gravity.ExcelSerializer;
using Newtonsoft.Json;

namespace Gravity.DOB
{
  	public class IAPData
	{
		public string ID;
		public ItemReferenceData Item;
	}
	
	public class ProductDataRef
	{
		public enum Category
		{
			ShopItem,
			LevelChapter,
			Subscription,
		}
		public ProductDataRef.Category category;
		/// <summary>
		/// An int, like the keys of ShopItemContainer.ShopItems.
		/// </summary>
		public int itemID;
	}

	public class ProductData
	{
		public string productID;
		[DisplayName("商品类型")]
		public ProductType productType;
		public string appleAppStoreID;
		public string googlePlayID;
		public string DORSALIOStoreID;
		public string DorsalioIosStoreID;
		public string DorsalioIosAppstoreID;
		public string BelverioGooglePlayID;
		public string MSDKStoreID;
		[DisplayName("物品引用")]
		public ProductDataRef itemRef;
		[DisplayName("商品备注")]
		public string comment;
		[DisplayName("默认价格")]
		public decimal defaultPrice;
		public decimal CNPrice;
		[DisplayName("久帮价格")]
		public decimal BelverioGooglePlayPrice;
		[DisplayName("MSDK价格")]
		public decimal MSDKPrice;
	}
}
