/// <summary>
/// Analytics event struct naming a bought product, plus two shared read-only strings.
/// </summary>
public struct BuyItemEvent
{
    public static readonly string BuyItem = "Buy_";
    public static readonly string ExchangeItem = "Exchange_";
    public string productName;
}
