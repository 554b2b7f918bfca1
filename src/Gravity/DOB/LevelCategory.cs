namespace Gravity.DOB
{
    /// <summary>
    /// 0 is a normal level played by steps; any other value is an auto-move level. The data gives
    /// the values as integers.
    /// </summary>
    public enum LevelCategory
    {
    }
}
