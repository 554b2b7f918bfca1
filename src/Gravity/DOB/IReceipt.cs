namespace Gravity.DOB
{
    /// <summary>
    /// A store receipt.
    /// </summary>
    public interface IReceipt
    {
        string ProductID { get; }
    }
}
