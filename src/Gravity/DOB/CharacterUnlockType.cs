/*
 * How a character is unlocked, with values fixed from 0 to 3.
 */
namespace Gravity.DOB
{
    public enum CharacterUnlockType
    {
        Unlock = 0,
        PlayAD = 1,
        BuyPackage = 2,
        DailyReward = 3,
    }
}
