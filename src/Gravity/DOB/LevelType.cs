namespace Gravity.DOB
{
    /// <summary>
    /// The kind of level being played; story levels are NormalLevel.
    /// </summary>
    public enum LevelType
    {
        NormalLevel = 0,
        DailyLevel = 1,
        EndlessLevel = 2,
    }
}
