namespace Gravity.DOB
{
    /// <summary>
    /// The bit that a save document sets in its dirty flags when one of its properties changes.
    /// </summary>
    public enum enumMessageKey
    {
        Hint,
        Step,
        Still,
        Diamond,
        ActivityValue,
        SelectedCharacter,
        RateGameFlag,
        FatherPackageTime,
        SelectedPet,
        PaymentState,
        FreeRewardState,
        FacebookState,
        CharacterItems,
        FragmentItems,
        CardItems,
        AdsPowerUpItems,
        PetItems,
        LevelChapterStates,
        LevelPageStates,
        LevelStates,
        AchievementMissions,
        AdItemStates,
        Achievements,
        SubscriptionItems,
        DailyMissions,
        ActivityMissions,
        EndlessLevelStates,
        EndlessMissions,
        DailyLevelStates,
        UnlockedLevelChapters,
        UnlockedLevels,
        LevelStarAmount,
    }
}
