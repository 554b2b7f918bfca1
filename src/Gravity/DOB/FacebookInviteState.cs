/*
 * Facebook invite state, either Normal or in a CountDown.
 */
namespace Gravity.DOB
{
    public enum FacebookInviteState
    {
        Normal,
        CountDown,
    }
}
