/*
 * Free reward state, counting down or with the countdown complete.
 */
namespace Gravity.DOB
{
    public enum FreeRewardState
    {
        CountDown,
        CountDownComplete,
    }
}
