/*
 * Shop item view model for a currency pack, wrapping a CurrencyItemData entry. Amounts combine the
 * pack's own amount with an optional bonus entry named by Extra. Name, Description and Owner are
 * localised on each read, so LanguageChanged re-notifies them together with the base price texts.
 */
using Gravity;
using Gravity.DOB;
using Gravity.DataBinding;

public class ShopCurrencyItemModel : ShopItemModel
{
	private CurrencyItemData nestedCurrencyItemData;

	public CurrencyItemData NestedCurrencyItemData => nestedCurrencyItemData;

	public int SellAmount => nestedCurrencyItemData.Amount;

	public int ExtraAmount
	{
		get
		{
			// An empty Extra, or an Extra ID with no data entry, gives no bonus. For example, an
			// amount of 100 with an extra entry of 20 makes AllAmount 120.
			if (string.IsNullOrEmpty(nestedCurrencyItemData.Extra))
			{
				return 0;
			}
			CurrencyItemData currencyItemData = GameDataSet.Instance.GetCurrencyItemData(nestedCurrencyItemData.Extra);
			if (currencyItemData == null)
			{
				return 0;
			}
			return currencyItemData.Amount;
		}
	}

	public string Owner
	{
		get
		{
			// Only diamond packs show the player's current diamond count through the
			// ShopOwner_Desc format; other currencies show an empty string.
			if (nestedCurrencyItemData.CurrencyType == CurrencyType.Diamond)
			{
				string text = "ShopOwner_Desc";
				string text2 = Localization.Instance.Get(text);
				return string.Format(text2, PlayerCharacter.Instance.Diamond);
			}
			return string.Empty;
		}
	}

	public int AllAmount => SellAmount + ExtraAmount;

	public string IconName => nestedCurrencyItemData.IconName;

	public string Name
	{
		get
		{
			string text = nestedCurrencyItemData.Name;
			string text2 = string.Format(Localization.Instance.Get(text), nestedCurrencyItemData.Amount);
			return text2;
		}
	}

	public string Description
	{
		get
		{
			string text = nestedCurrencyItemData.Description;
			string text2 = Localization.Instance.Get(text);
			return text2;
		}
	}

	/// <summary>
	/// True for any non-null Extra, including an empty string, for which ExtraAmount is 0.
	/// </summary>
	public bool IsExtra => nestedCurrencyItemData.Extra != null;

	public ShopCurrencyItemModel(int shopItemID, ShopItemData shopItemData, CurrencyItemData currencyItemData)
		: base(shopItemID, shopItemData)
	{
		nestedCurrencyItemData = currencyItemData;
	}

	public override void LanguageChanged()
	{
		base.LanguageChanged();
		NotifyPropertyChanged("Name");
		NotifyPropertyChanged("Description");
		NotifyOwnerChanged();
	}

	public override void NotifyOwnerChanged()
	{
		NotifyPropertyChanged("Owner");
	}
}
