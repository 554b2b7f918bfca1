/*
 * Result codes for gift operations; no member is named in code.
 */
namespace Gravity.DOB
{
    public enum GiftResult
    {
    }
}
