/*
 * Kinds of advertisement, numbered explicitly from 0 to 22 so each value stays fixed;
 * IServerService.ViewAd takes one.
 */
namespace Gravity.DOB
{
    /// <summary>
    /// The member name is the advertisement item's ID.
    /// </summary>
    public enum AdCategory
    {
        EnterMainMenu = 0,
        ClearLevelFailed = 1,
        ClearLevelSuccess = 2,
        FreeDiamond = 3,
        UnlockLevelNode = 4,
        RewardShopItem = 5,
        FreeChallenge = 6,
        CreditsReward = 7,
        DoubleDailyReward = 8,
        DoubleDailyLevelReward = 9,
        RefreshDailyMission = 10,
        NativeAd = 11,
        RewardedHint = 12,
        RewardedStep = 13,
        RewardedStill = 14,
        StoryGacha = 15,
        /// <summary>
        /// Renaming any member changes the ad item ID it maps to, so spellings such as Avater must
        /// stay as they are.
        /// </summary>
        Avater_SnowMan_3 = 16,
        Avater_SnowMan_6 = 17,
        Avater_SnowMan_7 = 18,
        Avater_SnowMan_9 = 19,
        Avater_SnowMan_12 = 20,
        Avater_SnowMan_13 = 21,
        Avater_SnowMan_14 = 22,
    }
}
