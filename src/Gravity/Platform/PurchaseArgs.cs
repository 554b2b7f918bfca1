namespace Gravity.Platform
{
    /// <summary>
    /// A purchase request and, from the store, its result; expireTime is set for subscriptions.
    /// </summary>
    public class PurchaseArgs
    {
        public string productID;
        public string expireTime;
    }
}
