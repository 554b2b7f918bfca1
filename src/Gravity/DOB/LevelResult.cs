/*
 * Outcome of a level request: Success, or why it was refused, from bad IDs and locks to too few
 * stars, too few challenges, too little currency or a failed ad.
 */
namespace Gravity.DOB
{
    public enum LevelResult
    {
        Success,
        InvalidLevelID,
        InvalidPageID,
        InvalidChapterID,
        LockedLevel,
        LockedLevelChapter,
        ALreadyUnlockLevel,
        ALreadyUnlockPage,
        NotStarted,
        NotEnoughStarNumber,
        NotEnoughChallengeCount,
        NotEnoughGold,
        NotEnoughRuble,
        PlayAdNotReady,
        PlayAdUnlockFailed,
        PurchaseFailed,
    }
}
