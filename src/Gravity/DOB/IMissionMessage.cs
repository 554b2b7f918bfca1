/*
 * A mission's progress as a message carries it: numeric ID, current value and state.
 */
namespace Gravity.DOB
{
    public interface IMissionMessage
    {
        int MissionID { get; set; }
        int CurrentValue { get; set; }
        MissionState State { get; set; }
    }
}
