/*
 * Abstract base for shop item view models that keeps the shop table entry and ID and builds the
 * price texts. For CNY items, a store price string from ServiceProviderManager is preferred,
 * falling back to the table's price description. Other currencies use a localised format with the
 * currency icon name. OnStoreInitCompleted and LanguageChanged re-notify the price properties once
 * store prices or a new language are available.
 */
using Gravity;
using Gravity.DOB;
using Gravity.DataBinding;
using Gravity.Platform;
using System;

public abstract class ShopItemModel : BindableObject
{
	protected string paymentFormatText;

	private ICommand buyCommand;

	private ShopItemData nestedShopItemData;

	private int shopItemID;

	public ShopItemData NestedShopItemData => nestedShopItemData;

	public ShopType ItemShopType => nestedShopItemData.Type;

	public int ShopItemID => shopItemID;

	public string CostCurrencyName => PlayerCharacter.ConvertMoneyTypeToIconName(nestedShopItemData.Currency);

	public virtual string CostCurrencyCount
	{
		get
		{
			ServiceProviderManager instance = ServiceProviderManager.Instance;
			// When the provider is missing or returns an empty string, PriceDesc is shown instead,
			// so the table price appears before store prices load.
			if (instance != null && nestedShopItemData.Currency == CurrencyType.CNY)
			{
				string localizedPriceString = instance.GetLocalizedPriceString(nestedShopItemData.ProductID);
				if (string.IsNullOrEmpty(localizedPriceString))
				{
					return nestedShopItemData.PriceDesc.ToString();
				}
				return localizedPriceString;
			}
			return nestedShopItemData.PriceDesc.ToString();
		}
	}

	public virtual bool IsDiscount => nestedShopItemData.IsDiscount;

	public virtual float Discount => 1f;

	public virtual string PaymentFormat
	{
		get
		{
			string text = Localization.Instance.Get(964);
			string localizedCurrencySymbol = PlayerCharacter.GetLocalizedCurrencySymbol();
			ServiceProviderManager instance = ServiceProviderManager.Instance;
			// There are three cases. A CNY item with a store string returns that string as is. A
			// CNY item without one fills the localised CNY format with the currency symbol and
			// PriceDesc. Any other currency fills paymentFormatText with the currency icon name
			// and count.
			if (instance != null && nestedShopItemData.Currency == CurrencyType.CNY)
			{
				string localizedPriceString = instance.GetLocalizedPriceString(nestedShopItemData.ProductID);
				if (!string.IsNullOrEmpty(localizedPriceString))
				{
					return localizedPriceString;
				}
				return string.Format(text, localizedCurrencySymbol, CostCurrencyCount);
			}
			if (nestedShopItemData.Currency == CurrencyType.CNY)
			{
				return string.Format(text, localizedCurrencySymbol, CostCurrencyCount);
			}
			return string.Format(paymentFormatText, CostCurrencyName, CostCurrencyCount);
		}
	}

	public ICommand BuyCommand
	{
		get
		{
			return buyCommand;
		}
		set
		{
			SetProperty(ref buyCommand, value, "BuyCommand");
		}
	}

	public ShopItemModel(int shopItemID, ShopItemData shopItemData)
	{
		this.shopItemID = shopItemID;
		nestedShopItemData = shopItemData;
		paymentFormatText = Localization.Instance.Get(963);
	}

	public void OnStoreInitCompleted()
	{
		NotifyPropertyChanged("CostCurrencyCount");
		NotifyPropertyChanged("PaymentFormat");
	}

	public virtual void LanguageChanged()
	{
		NotifyPropertyChanged("PaymentFormat");
		NotifyPropertyChanged("CostCurrencyCount");
	}

	public virtual void NotifyOwnerChanged()
	{
	}
}
