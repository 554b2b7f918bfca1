namespace Gravity.DOB
{
    /// <summary>
    /// Locked is 0, so a state created without a value reads as locked.
    /// </summary>
    public enum LevelUnlockState
    {
        Locked = 0,
        Unlock = 1,
        UnlockDone = 2,
    }
}
