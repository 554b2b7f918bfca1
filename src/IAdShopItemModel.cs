/*
 * A contract for a shop item that takes an ad message and reports whether it can be bought.
 */
using Gravity.DOB;

public interface IAdShopItemModel
{
    void SetAdsMessage(AdsPowerUpItem msg);
    bool CanBuyItem();
}
