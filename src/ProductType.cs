/// <summary>
/// Classifies products as Consumable, NonConsumable or Subscription, numbered from zero.
/// </summary>
public enum ProductType
{
    Consumable = 0,
    NonConsumable = 1,
    Subscription = 2,
}
