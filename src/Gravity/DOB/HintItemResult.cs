/*
 * Outcome of a hint item operation: success, a bad amount, or too few items.
 */
namespace Gravity.DOB
{
    public enum HintItemResult
    {
        Success,
        InvalidAmount,
        NotEnough,
    }
}
