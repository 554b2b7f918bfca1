/*
 * Adds an ad-view quota to a currency shop item. The remaining count is the configured view limit
 * minus the views in the current AdsPowerUpItem message, which starts as a local one with zero
 * views until SetAdsMessage supplies another.
 */
using Gravity;
using Gravity.DOB;

public class AdShopCurrencyItemModel : ShopCurrencyItemModel, IAdShopItemModel
{
	private AdsPowerUpItem nestMsg;

	private AdsPowerUpItemData nestAdsData;

	private bool canBuyItem;

	public string AdsPowerUpID => nestAdsData.AdsPowerUpID;

	public int AdViewCount => nestMsg.AdViewCount;

	public int RemainAdCount => nestAdsData.viewAdCount - AdViewCount;

	/// <summary>
	/// Reading this also caches the result that CanBuyItem returns. For example, a limit of 5 with
	/// 5 views gives 0 remaining, so both become false.
	/// </summary>
	public bool EnableAdIcon => canBuyItem = (RemainAdCount > 0);

	public AdShopCurrencyItemModel(int shopItemID, ShopItemData shopItemData, CurrencyItemData itemData)
		: base(shopItemID, shopItemData, itemData)
	{
		nestMsg = new AdsPowerUpItem();
		nestMsg.ItemID = shopItemData.AdsPowerUpID;
		nestMsg.AdViewCount = 0;
		nestAdsData = GameDataSet.Instance.GetAdsPowerUpData(shopItemData.AdsPowerUpID);
	}

	public void SetAdsMessage(AdsPowerUpItem msg)
	{
		nestMsg = msg;
		nestMsg.PropertyChanged += nestMsg_PropertyChanged;
		NotifyAllPropertiesChanged();
	}

	private void nestMsg_PropertyChanged(object arg1, string arg2)
	{
		NotifyPropertyChanged("AdViewCount");
		NotifyPropertyChanged("RemainAdCount");
		NotifyPropertyChanged("EnableAdIcon");
	}

	public bool CanBuyItem()
	{
		return canBuyItem;
	}
}
