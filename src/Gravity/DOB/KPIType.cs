/*
 * Events that objectives count, passed with a value to IObjective.ReceiveEvent. Values are set
 * explicitly from 0 to 38 so each stays stable.
 */
namespace Gravity.DOB
{
    /// <summary>
    /// None means no task.
    /// </summary>
    public enum KPIType
    {
        None = 0,
        CollectCount = 1,
        StepCount = 2,
        Activity = 3,
        LoginDays = 4,
        BuySomeItem = 5,
        BuySomeHintItem = 6,
        BuySomeStepItem = 7,
        BuySomeHourglassItem = 8,
        UseHintCount = 9,
        UseStepCount = 10,
        UseHourglassCount = 11,
        UseDiamondCount = 12,
        CollectDiamondCount = 13,
        CollectAvaterCount = 14,
        GetRoleCount = 15,
        CollectCardCount = 16,
        CollectFragmentCount = 17,
        CollectLevelStar = 18,
        /// <summary>
        /// The A, B and C variants of CollectAllCard and CollectAllFragment are separate events,
        /// numbered 19 to 24.
        /// </summary>
        CollectAllCardA = 19,
        CollectAllCardB = 20,
        CollectAllCardC = 21,
        CollectAllFragmentA = 22,
        CollectAllFragmentB = 23,
        CollectAllFragmentC = 24,
        /// <summary>
        /// Endless completions are split by difficulty: 25 Easy, 26 Normal, 27 Hard, in
        /// EndlessDifficulty's order.
        /// </summary>
        CompleteEasyEndlessLevel = 25,
        CompleteNormalEndlessLevel = 26,
        CompleteHardEndlessLevel = 27,
        DoneAchievementTaskCount = 28,
        DoneDailyMissionCount = 29,
        DoneSomeOneStoryLevel = 30,
        DoneStoryLevelCount = 31,
        DoneThreeStarCount = 32,
        FailLevelCount = 33,
        FinishLevelCount = 34,
        FullStarFinishPageCount = 35,
        ReadSomeStory = 36,
        TotalLevelStarCount = 37,
        UnlockSomeBook = 38,
    }
}
