namespace Gravity.DOB
{
    /// <summary>
    /// The value is the star count.
    /// </summary>
    public enum LevelStarNumber
    {
        None = 0,
        One = 1,
        Two = 2,
        Three = 3,
    }
}
