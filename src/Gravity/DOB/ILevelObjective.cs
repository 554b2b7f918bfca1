namespace Gravity.DOB
{
    /// <summary>
    /// An objective in tiers, the current tier completing before the whole.
    /// </summary>
    public interface ILevelObjective
    {
        bool CurrentLevelCompleted { get; }
        void OnCurrentComplete();
    }
}
