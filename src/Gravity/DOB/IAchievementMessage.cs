/*
 * An achievement's progress as a message carries it: ID, current value and state.
 */
namespace Gravity.DOB
{
    public interface IAchievementMessage
    {
        string AchievementID { get; set; }
        int CurrentValue { get; set; }
        AchievementState State { get; set; }
    }
}
