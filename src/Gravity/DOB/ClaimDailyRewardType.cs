/*
 * Ways to claim the daily reward, passed to IServerService.ClaimDailyReward.
 */
namespace Gravity.DOB
{
    public enum ClaimDailyRewardType
    {
        Normal,
        Ads,
        AdsDelay,
    }
}
