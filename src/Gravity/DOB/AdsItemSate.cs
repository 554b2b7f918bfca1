/*
 * An ad item's state: CountDown, CountDownComplete or Finish.
 */
namespace Gravity.DOB
{
    public enum AdsItemSate
    {
        CountDown,
        CountDownComplete,
        Finish,
    }
}
