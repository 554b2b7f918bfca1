namespace Gravity.DOB
{
    /// <summary>
    /// CNY is a store purchase.
    /// </summary>
    public enum CurrencyType
    {
        Gold = 0,
        Diamond = 1,
        CNY = 2,
    }
}
