/*
 * Outcome of opening a gachabox: success, or the reason it was refused.
 */
namespace Gravity.DOB
{
    public enum GachaboxResult
    {
        Success,
        InvalidGachaboxType,
        InvalidAmount,
        InvalidItemID,
        NotEnoughGold,
        NotEnoughRuble,
    }
}
