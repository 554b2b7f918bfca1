/*
 * Outcome of buying an item: success, or why the purchase was refused.
 */
namespace Gravity.DOB
{
    public enum InventoryResult
    {
        Success,
        InvalidItemID,
        InvalidItemType,
        InvalidPayment,
        AlreadyBought,
        NotEnoughGold,
        NotEnoughRuble,
        PurchaseFailed,
    }
}
