namespace Gravity.DOB
{
    /// <summary>
    /// A goal that counts KPI events until it is completed.
    /// </summary>
    public interface IObjective
    {
        object Tag { get; }
        bool Completed { get; }
        void ReceiveEvent(KPIType type, int value);
        void OnComplete();
    }
}
