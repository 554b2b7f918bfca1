/*
 * An achievement's state, either still Active or already Completed.
 */
namespace Gravity.DOB
{
    public enum AchievementState
    {
        Active,
        Completed,
    }
}
