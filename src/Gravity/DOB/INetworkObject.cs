namespace Gravity.DOB
{
    /// <summary>
    /// Marks an inventory item.
    /// </summary>
    public interface INetworkObject
    {
    }
}
