namespace Gravity.DOB
{
    public enum AdsItemSate
    {
        Normal,
        CountDown,
        CountDownComplete,
        Finish,
    }
}
